using System;

namespace bzv
{
	/// <summary>
	/// The map's copy of a file, with a rectangle of its own.
	/// </summary>
	public class CProxyFile : CItem
	{
		private CFile of;

		public CProxyFile(CFile of, CProxyFolder parent)
		{
			this.of = of;
			this.parent = parent;
			size = of.Size;
		}

		public CFile GetOf()
		{
			return of;
		}

		public override bool IsFile { get { return true; } }
		public override bool InROM { get { return of.InROM; } }

		public override string ShortName { get { return of.ShortName; } }
		public override string FullName { get { return of.FullName; } }
		public override string Extension { get { return of.Extension; } }
	}
}
