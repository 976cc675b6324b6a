/*
 * Provides a swatch control that shows one entry of a fixed colour table and pops up a
 * ColorPalette grid for picking another. ColorButton creates and owns the palette, passes its
 * Value straight through to it, and forwards the palette's ValueChanged and CloseUp events to its
 * own clients. AvailableBrushes builds one SolidBrush per table entry on first use, and both
 * controls paint with these brushes. The selected colour is stored as an index into
 * AvailableColors.m_lColor. ColorSpace offers standalone arithmetic for brightening a colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalleBex
{
	/// <summary>
	/// Calculs sur les couleurs.
	/// </summary>
	public class ColorSpace
	{
		/// <summary>
		/// Target mean of the normalised channels when passed to MakeBright: 0.6 makes r+g+b come
		/// to 1.8 before the result is clamped.
		/// </summary>
		public const double PALETTE_BRIGHTNESS = 0.6; 

		// tweak a color, so that's brighter
		public static Color MakeBright(Color color, double brightness)
		{
			// normalizes the color
			double r = color.R / 255.0;
			double g = color.G / 255.0;
			double b = color.B / 255.0;

			// black has no hue to keep: it is brightened as a grey
			if (r + g + b == 0)
				r = g = b = 1;

			// Scaling by this factor makes r+g+b equal 3*brightness, so the mean channel becomes
			// brightness while the channel ratios, and so the hue, are kept. Example: pure red
			// (1,0,0) with 0.6 gives factor 1.8.
			double factor = 3 * brightness / (r + g + b);
				
			r *= factor; g *= factor; b *= factor;
			// The cast truncates toward zero. In the red example it gives 459, outside the 0..255
			// range that Color.FromArgb accepts, so Normalize must run first.
			int red = (int)(r * 255); 
			int green = (int)(g * 255);
			int blue = (int)(b * 255);

			// Example continued: red's excess is shared out, giving (255,102,102).
			Normalize(ref red, ref green, ref blue);
			return Color.FromArgb(red, green, blue);
		}

		/// <summary>
		/// Only the first channel found above 255 is spread, checking red, then green, then blue;
		/// the method returns after that one call without checking the channels again.
		/// </summary>
		public static void Normalize(ref int red, ref int green, ref int blue)
		{
			if (red > 255) 
			{ 
				DistributeExcess(ref red, ref green, ref blue); 
				return;
			}
			
			if (green > 255) 
			{ 
				DistributeExcess(ref green, ref red, ref blue); 
				return;
			}

			if (blue > 255) 
			{ 
				DistributeExcess(ref blue, ref red, ref green); 
				return;
			}
		}

		/// <summary>
		/// Sets first to 255 and adds half its excess to each of the other two; integer division
		/// drops one from an odd excess. If that pushes one of them past 255, its overflow moves to
		/// the remaining channel, which is then capped. Example: (459,0,0) gives diff 102 and
		/// (255,102,102).
		/// </summary>
		private static void DistributeExcess(ref int first, ref int second, ref int third)
		{
			int diff = (first - 255) / 2;
			first = 255;

			second = second + diff;
			third = third + diff;

			if (second > 255)
			{
				int d = second - 255;
				second = 255;
				third = third + d;
				if (third > 255)
					third = 255;

				return;
			}
			else if (third > 255)
			{
				int d = third - 255;
				third = 255;
				second = second + d;
				if (second > 255)
					second = 255;

				return;
			}

			return;
		}
	}

	/// <summary>
	/// Holds 42 entries in the order ColorPalette's 7-column, 6-row grid draws them, row by row; an
	/// entry's index is the value stored as the selected colour.
	/// </summary>
	public class AvailableColors
	{
		// The values below carry no alpha byte: every colour is made opaque.
		static AvailableColors()
		{
			// Runs before any access to m_lColor, so readers only ever see the opaque entries.
			for (int i = 0; i < m_lColor.Length; i++)
				m_lColor[i] = Color.FromArgb(255, m_lColor[i]);
		}

		public static Color[] m_lColor = new Color[]
			{
				Color.FromArgb(16744576),
				Color.FromArgb(16777088),
				Color.FromArgb(8454016),
				Color.FromArgb(65408),
				Color.FromArgb(8454143),
				Color.FromArgb(33023),
				Color.FromArgb(16711935),
				Color.FromArgb(16711680),
				Color.FromArgb(16776960),
				Color.FromArgb(8453888),
				Color.FromArgb(65344),
				Color.FromArgb(65535),
				Color.FromArgb(32960),
				Color.FromArgb(8421568),
				Color.FromArgb(8405056),
				Color.FromArgb(16744512),
				Color.FromArgb(65280),
				Color.FromArgb(32896),
				Color.FromArgb(16512),
				Color.FromArgb(8421631),
				Color.FromArgb(8388672),
				Color.FromArgb(8388608),
				Color.FromArgb(16744448),
				Color.FromArgb(32768),
				Color.FromArgb(32832),
				Color.FromArgb(255),
				Color.FromArgb(160),
				Color.FromArgb(8388736),
				Color.FromArgb(4194304),
				Color.FromArgb(8404992),
				Color.FromArgb(16384),
				Color.FromArgb(16448),
				Color.FromArgb(128),
				Color.FromArgb(64),
				Color.FromArgb(4194368),
				Color.FromArgb(0),
				Color.FromArgb(8421376),
				Color.FromArgb(8421440),
				Color.FromArgb(8421504),
				Color.FromArgb(4227200),
				Color.FromArgb(12632256),
				Color.FromArgb(4194368)
			};
	}

	/// <summary>
	/// Dessin de brosses pour l'interieur des pages
	/// </summary>
	public class AvailableBrushes
	{
		/// <summary>
		/// Stays 0 until the first GetSolidBrush call, which builds every brush and sets it to 1.
		/// </summary>
		private static int new_done = 0;
		private static SolidBrush[] m_lBrush = new SolidBrush[AvailableColors.m_lColor.Length];

		/// <summary>
		/// Returns a cached brush shared by all callers, so it must not be disposed. The index must
		/// lie in 0..m_lColor.Length-1, or the array access throws IndexOutOfRangeException.
		/// </summary>
		public static SolidBrush GetSolidBrush(int index)
		{
			if (new_done == 0)
			{
				for (int icol = 0; icol < m_lBrush.Length; icol ++)
				{
					m_lBrush[icol] = new SolidBrush(GalleBex.AvailableColors.m_lColor[icol]);
				}
				new_done = 1;
			}

			return m_lBrush[index];
		}
	}

	public class ColorButton : Control
	{
		/// <summary>
		/// Created once and reused; it is added to the top-level control rather than to this one,
		/// so it can be drawn outside the button's bounds.
		/// </summary>
		private ColorPalette m_ColorPalette;
		Bitmap		m_bmp;
		Graphics	m_graphics;
		Pen			m_penFrame;

		// comportement du controle
		public bool PaletteVisible;

		public event EventHandler ValueChanged;
		public event EventHandler CloseUp;

		/// <summary>
		/// Initialisation des propriétés du control
		/// </summary>
		public ColorButton(int hires)
		{
			// hires is the integer scale factor that the palette applies to all its layout
			// constants.
			m_ColorPalette = new ColorPalette(hires);

			m_penFrame = new Pen(SystemColors.WindowFrame);

			// Both palette events are rerouted, so clients subscribe only to this control's
			// CloseUp and ValueChanged.
			m_ColorPalette.CloseUp		+= new EventHandler(this.OnColorPickerCloseUp);
			m_ColorPalette.ValueChanged	+= new EventHandler(this.OnColorPickerValueChanged);
		}

		public int Value
		{
			get
			{
				return m_ColorPalette.Value;
			}
			set
			{
				m_ColorPalette.Value = value;
			}
		}
	
		/// <summary>
		/// Draws into an off-screen bitmap, recreated only when the control's size changes, then
		/// copies it to the screen in one DrawImage call.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// dessine le controle
			if (m_bmp == null || m_bmp.Size != this.Size)
			{
				m_bmp = new Bitmap(this.Width, this.Height);
				m_graphics = Graphics.FromImage(m_bmp);
			}
			m_graphics.Clear(this.BackColor);

			m_graphics.DrawRectangle(m_penFrame, 0, 0, this.Width - 1, this.Height - 1);
			// A Value outside the table, such as -1, leaves only the frame. The fill is inset by
			// one pixel so the frame stays visible.
			if (this.Value >= 0 && this.Value < GalleBex.AvailableColors.m_lColor.Length)
				m_graphics.FillRectangle(
					AvailableBrushes.GetSolidBrush(this.Value),
					1, 1, 
					this.Width - 2, this.Height - 2);

			e.Graphics.DrawImage(m_bmp, 0, 0);
		}

		// Overriden to suppress actual drawing of background
		protected override void OnPaintBackground(PaintEventArgs e)  
		{

		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// affichage du controle flottant

			// affiché à coté du controle
			if (this.m_ColorPalette.Parent == null)
			{
				this.TopLevelControl.Controls.Add(this.m_ColorPalette);
			}
			
			// calcul de la position
			Point pt1 = new Point(this.Right + 1, this.Top);
			Point pt2 = this.Parent.PointToScreen(this.Parent.Location);
			Point pt2bis = this.TopLevelControl.PointToScreen(this.Parent.Location);
			// pt1 starts in the parent's client coordinates. Shifting it by the parent's screen
			// origin minus the top-level control's screen origin converts it to top-level client
			// coordinates, where the palette lives.
			pt1.Offset(pt2.X - pt2bis.X, pt2.Y - pt2bis.Y);

			// Example: a button at Left 180 with Width 20 gives pt1.X 201. If 201+144 overflows
			// the client width, pt1.X becomes 201-166 = 35, so the palette ends at 179, just left
			// of the button.
			if (pt1.X + this.m_ColorPalette.this_Width > this.TopLevelControl.ClientRectangle.Width)
			{
				// affichage "simple" impossible car va deborder de l'ecran

				// affichage à gauche du controle
				pt1.X -= this.Width + this.m_ColorPalette.this_Width + 2;

				// affichage "simple" toujours impossible car déborde à gauche
				if (pt1.X < 0)
				{
					Rectangle rc = this.TopLevelControl.ClientRectangle;

					// affichage à droite de l'écran
					pt1.X = rc.Width - this.m_ColorPalette.this_Width;
				}
			}

			// Pinned so that the palette's bottom edge meets the bottom of the client area.
			if (pt1.Y + this.m_ColorPalette.this_Height > this.TopLevelControl.ClientRectangle.Height)
			{
				// le controle va deborder de l'ecran sur le bas
				pt1.Y = this.TopLevelControl.ClientRectangle.Height - this.m_ColorPalette.this_Height;
			}

			// Passing the inverse of Visible makes each click toggle the palette; the button's
			// colours are copied so the palette matches it.
			m_ColorPalette.Display(
				!m_ColorPalette.Visible,
				pt1.X,
				pt1.Y,
				this.BackColor,
				this.ForeColor);

			if (m_ColorPalette.Visible == false)
			{
				if (this.CloseUp != null)
					this.CloseUp(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Hides the palette without going through Display or the palette's Close, so no CloseUp
		/// event is raised; PaletteVisible is therefore set here by hand.
		/// </summary>
		public void HideColorPalette()
		{
			m_ColorPalette.Hide();
			this.PaletteVisible = false;
		}

		#region ColorPicker events

		/// <summary>
		/// Delegate for the ColorPicker CloseUp event
		/// </summary>
		private void OnColorPickerCloseUp(System.Object sender, System.EventArgs e) 
		{
			// Copies the palette's state after each Display or Close, since both of them raise
			// this event.
			this.PaletteVisible = m_ColorPalette.Visible;

			if (this.CloseUp != null)
				this.CloseUp(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// Delegate for the ColorPicker ValueChanged event
		/// </summary>
		private void OnColorPickerValueChanged(System.Object sender, System.EventArgs e) 
		{
			// Repaints the swatch with the new index before clients are told of the change.
			this.Invalidate();

			if (this.ValueChanged != null)
				this.ValueChanged(this, e);
		}
		#endregion
	}
}
