/*
 * A preview file with a fixed name, extension and size, never read from disk; its short and full
 * names are both the name joined to the extension.
 */
using System;

namespace bzv
{
	/// <summary>
	/// A made-up file of the Options panel's map preview.
	/// </summary>
	public class CDemoFile : CItem
	{
		private string name;
		private string extension;

		public CDemoFile(string name, string extension, UInt64 size)
		{
			this.name = name;
			this.extension = extension;
			this.size = size;
		}

		public override bool IsFile { get { return true; } }

		public override string ShortName { get { return name + extension; } }
		public override string FullName { get { return ShortName; } }
		/// <summary>
		/// Give the extension with its dot, such as ".jpg", since the map's colour lists match
		/// dotted extensions.
		/// </summary>
		public override string Extension { get { return extension; } }
	}
}
