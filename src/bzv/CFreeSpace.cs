using System;

namespace bzv
{
	/// <summary>
	/// The free space of a volume, one more child of its root folder, for the map.
	/// </summary>
	public class CFreeSpace : CItem
	{
		public CFreeSpace(CFolder parent, UInt64 free)
		{
			this.parent = parent;
			size = free;
		}

		public override string ShortName { get { return "Free space"; } }
		public override string FullName { get { return ShortName; } }
	}
}
