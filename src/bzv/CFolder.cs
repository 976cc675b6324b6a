using System;
using System.Collections;
using System.IO;

namespace bzv
{
	/// <summary>
	/// A folder of the tree, read from disk with everything below it. Its children are its
	/// subfolders and files, largest first, and its size is theirs added up.
	/// </summary>
	public class CFolder : CItem
	{
		public DirectoryInfo _di;
		private Settings settings;

		public CFolder(DirectoryInfo di, CFolder parent, Settings settings)
		{
			_di = di;
			this.parent = parent;
			this.settings = settings;
			Read();
		}

		public override bool IsFolder { get { return true; } }

		public override string ShortName { get { return _di.Name; } }
		// the device's form: "\" for the root, "\" between names
		public override string FullName { get { return _di.FullName.Replace('/', '\\'); } }

		/// <summary>
		/// Reads the folder again from disk; the sizes of the folders above follow.
		/// </summary>
		public override void Reset()
		{
			UInt64 old = size;
			Read();
			for (CFolder p = (CFolder)parent; p != null; p = (CFolder)p.parent)
			{
				p.size = p.size - old + size;
				p.children.Sort();
			}
		}

		/// <summary>
		/// Takes a deleted file out of this folder; this folder and those above lose its size.
		/// </summary>
		public void DeleteFile(CFile f)
		{
			children.Remove(f);
			for (CFolder p = this; p != null; p = (CFolder)p.parent)
			{
				p.size -= f.Size;
				p.children.Sort();
			}
		}

		/// <summary>
		/// Subfolders read before are read again in place, so that a folder being shown stays
		/// in the tree with its parents.
		/// </summary>
		private void Read()
		{
			Hashtable previous = new Hashtable();
			if (children != null)
			{
				foreach (Item i in children)
				{
					if (i.IsFolder)
						previous[i.ShortName] = i;
				}
			}
			children = new ArrayList();
			size = 0;
			try
			{
				foreach (DirectoryInfo di in _di.GetDirectories())
				{
					// A link would count its folder twice or loop; a storage card is a volume of
					// its own.
					if ((di.Attributes & FileAttributes.ReparsePoint) != 0 ||
						FilesAndFoldersServices.HasAttribute(di.FullName, FilesAndFoldersServices.FILE_ATTRIBUTE_TEMPORARY))
						continue;
					CFolder folder = (CFolder)previous[di.Name];
					if (folder == null)
						folder = new CFolder(di, this, settings);
					else
						folder.Read();
					children.Add(folder);
				}
				foreach (FileInfo fi in _di.GetFiles())
				{
					CFile file;
					try
					{
						file = new CFile(fi, this);
					}
					catch (IOException)
					{
						continue;		// gone since the folder was listed
					}
					if (!file.InROM || settings.ShowFilesInROM())
						children.Add(file);
				}
			}
			catch (Exception)
			{
				children.Clear();		// a folder that can't be read is empty
			}

			if (parent == null && settings.ShowFreeSpace())
			{
				ulong total = 0;
				ulong free = 0;
				if (FilesAndFoldersServices.GetSizes(_di.FullName, ref total, ref free))
					children.Add(new CFreeSpace(this, free));
			}
			foreach (Item i in children)
				size += i.Size;
			children.Sort();
		}
	}
}
