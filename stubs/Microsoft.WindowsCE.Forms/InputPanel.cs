// Stand-in for the device's Microsoft.WindowsCE.Forms assembly: only InputPanel.Enabled, which
// bzv and GalleBex set. The device's soft keyboard panel has no counterpart here, so Enabled is
// only kept.
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel : Component
	{
		private bool enabled;

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
	}
}
