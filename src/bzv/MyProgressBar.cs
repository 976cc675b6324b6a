/*
 * Paints a vertical gauge inside a black and grey frame: a red band from the top whose height is
 * the Value/Maximum share of the inner height, and a green band for the rest. Maximum and Value
 * are plain fields, so callers must Invalidate after changing them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace bzv
{
	/// <summary>
	/// Summary description for MyProgressBar.
	/// </summary>
	public class MyProgressBar : System.Windows.Forms.Control
	{
		public long Maximum;
		public long Value;

		public MyProgressBar()
		{
		}

		/// <summary>
		/// A Value above Maximum is clamped in the field itself during painting.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			using (Pen pen = new Pen(Color.Black)) g.DrawRectangle(pen,
				new Rectangle(0, 0, Width - 1, Height - 1)
				);

			using (Pen pen = new Pen(Color.Gray)) g.DrawRectangle(pen,
				new Rectangle(1, 1, Width - 3, Height - 3)
				);


			// safety last
			if (Value > Maximum)
				Value = Maximum;

			// le stat
			int statHeight = (Maximum > 0) ? (int)((Height - 4) * Value / Maximum) : 0;
			// le rest
			int restHeight = Height - 4 - statHeight;

			// safety again
			if (restHeight < 0)
				restHeight = 0;

			// Example: Height 104, Value 25 and Maximum 100 give statHeight 100×25/100 = 25 and
			// restHeight 75. The product is computed as a long, and Maximum 0 yields no red band.
			using (SolidBrush brush = new SolidBrush(Color.Red)) g.FillRectangle(
				brush, 
				new Rectangle(
				2, 
				2, 
				Width - 4, 
				statHeight
				)
				);


			using (SolidBrush brush = new SolidBrush(Color.Green)) g.FillRectangle(
				brush, 
				new Rectangle(
				2, 
				2 + statHeight, 
				Width - 4, 
				restHeight 
				)
				);
		}
	}
}
