/*
 * Wraps one FileInfo as a leaf of the tree, sized by the file's length and flagged when its
 * attributes mark it as held in ROM.
 */
using System;
using System.IO;

namespace bzv
{
	/// <summary>
	/// A file of the folder tree.
	/// </summary>
	public class CFile : CItem
	{
		public FileInfo _fi;
		private bool inROM;

		public CFile(FileInfo fi, CFolder parent)
		{
			_fi = fi;
			this.parent = parent;
			// fi.Length throws when the file is gone; CFolder.Read catches that and skips the
			// file.
			size = (UInt64)fi.Length;
			// Read once here; CFolder.Read then leaves such files out unless ShowFilesInROM is
			// set.
			inROM = FilesAndFoldersServices.HasAttribute(fi.FullName, FilesAndFoldersServices.FILE_ATTRIBUTE_INROM);
		}

		public override bool IsFile { get { return true; } }
		public override bool InROM { get { return inROM; } }

		public override string ShortName { get { return _fi.Name; } }
		// the device's form, "\" between names
		public override string FullName { get { return _fi.FullName.Replace('/', '\\'); } }
		public override string Extension { get { return _fi.Extension; } }
	}
}
