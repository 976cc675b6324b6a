using System;
using System.Collections;

namespace bzv
{
	/// <summary>
	/// What every item of the tree keeps: its parent, children, size and the rectangle the
	/// treemap gives it. Items sort largest first.
	/// </summary>
	public abstract class CItem : Item, IComparable
	{
		protected Item parent;
		protected ArrayList children;		// null for an item that has none
		protected UInt64 size;
		private Int32 left, top, width, height;

		public Item Parent { get { return parent; } }

		public virtual bool IsFile { get { return false; } }
		public virtual bool IsFolder { get { return false; } }
		public virtual bool InROM { get { return false; } }

		public abstract string ShortName { get; }
		public abstract string FullName { get; }
		public virtual string Extension { get { return ""; } }

		public void GetRectangle(ref Int32 left, ref Int32 top, ref Int32 width, ref Int32 height)
		{
			left = this.left;
			top = this.top;
			width = this.width;
			height = this.height;
		}

		public void SetRectangle(Int32 left, Int32 top, Int32 width, Int32 height)
		{
			this.left = left;
			this.top = top;
			this.width = width;
			this.height = height;
		}

		public Int32 ChildrenCount { get { return (children == null) ? 0 : children.Count; } }

		public Item GetChild(Int32 c)
		{
			return (Item)children[c];
		}

		public UInt64 Size { get { return size; } }

		/// <summary>
		/// Larger items come first; items of the same size are in name order.
		/// </summary>
		public int CompareTo(Object obj)
		{
			Item other = (Item)obj;
			int c = other.Size.CompareTo(size);
			return (c != 0) ? c : String.Compare(ShortName, other.ShortName);
		}

		public virtual void Reset()
		{
		}
	}
}
