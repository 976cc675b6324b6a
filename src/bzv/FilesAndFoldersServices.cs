using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace bzv
{
	/// <summary>
	/// Volumes and file attributes from coredll.
	/// </summary>
	public class FilesAndFoldersServices
	{
		[DllImport ("coredll", SetLastError=true)]
		static extern uint GetFileAttributes (string lpFileName);

		[DllImport ("coredll", SetLastError=true)]
		static extern bool GetDiskFreeSpaceEx (string lpDirectoryName, out ulong lpFreeBytesAvailableToCaller,
			out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

		internal const uint FILE_ATTRIBUTE_INROM = 0x40;
		// A storage card is a folder flagged temporary.
		internal const uint FILE_ATTRIBUTE_TEMPORARY = 0x100;
		const uint INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF;

		/// <summary>
		/// The folders directly under "\" that are storage cards.
		/// </summary>
		public static ArrayList GetStorageCards()
		{
			ArrayList cards = new ArrayList();
			foreach (DirectoryInfo di in new DirectoryInfo("\\").GetDirectories())
			{
				if (HasAttribute(di.FullName, FILE_ATTRIBUTE_TEMPORARY))
					cards.Add(di);
			}
			return cards;
		}

		internal static bool HasAttribute(string path, uint attribute)
		{
			uint attributes = GetFileAttributes(path);
			return attributes != INVALID_FILE_ATTRIBUTES && (attributes & attribute) != 0;
		}

		/// <summary>
		/// Capacity and free bytes of the volume holding path; false when they can't be read.
		/// </summary>
		public static bool GetSizes(string path, ref ulong size, ref ulong free)
		{
			ulong freeToCaller, total, totalFree;
			if (!GetDiskFreeSpaceEx(path, out freeToCaller, out total, out totalFree))
				return false;
			size = total;
			free = freeToCaller;
			return true;
		}
	}
}
