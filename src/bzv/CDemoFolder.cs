using System;
using System.Collections;

namespace bzv
{
	/// <summary>
	/// A made-up folder of the Options panel's map preview; its size is its children's.
	/// </summary>
	public class CDemoFolder : CItem
	{
		private string name;

		public CDemoFolder(string name, ArrayList children)
		{
			this.name = name;
			this.children = children;
			foreach (Item i in children)
				size += i.Size;
		}

		public override bool IsFolder { get { return true; } }

		public override string ShortName { get { return name; } }
		public override string FullName { get { return name; } }
	}
}
