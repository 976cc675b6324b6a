using System;
using System.Collections;

namespace bzv
{
	/// <summary>
	/// The map's copy of a folder and everything below it. Items hidden from the map are taken
	/// out of the copy only; the folder itself is untouched.
	/// </summary>
	public class CProxyFolder : CItem
	{
		private CFolder of;

		public CProxyFolder(CFolder of, CProxyFolder parent)
		{
			this.of = of;
			this.parent = parent;
			Reset();
		}

		public CFolder GetOf()
		{
			return of;
		}

		public override bool IsFolder { get { return true; } }

		public override string ShortName { get { return of.ShortName; } }
		public override string FullName { get { return of.FullName; } }

		/// <summary>
		/// The child's size leaves this proxy and those above, so the next map gives its space
		/// to the others.
		/// </summary>
		public void HideChild(Item child)
		{
			children.Remove(child);
			for (CProxyFolder p = this; p != null; p = (CProxyFolder)p.parent)
				p.size -= child.Size;
		}

		/// <summary>
		/// Copies the folder again, which brings back every hidden item. The free space is
		/// taken as it is.
		/// </summary>
		public override void Reset()
		{
			children = new ArrayList();
			size = of.Size;
			for (int i = 0; i < of.ChildrenCount; i++)
			{
				Item child = of.GetChild(i);
				if (child.IsFolder)
					children.Add(new CProxyFolder((CFolder)child, this));
				else if (child.IsFile)
					children.Add(new CProxyFile((CFile)child, this));
				else
					children.Add(child);
			}
		}
	}
}
