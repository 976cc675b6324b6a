/*
 * Draws and runs the pop-up colour grid that ColorButton shows: a title bar with a round close
 * button above 7 × 6 swatches, all sized as unscaled constants times the hires factor. OnPaint
 * rebuilds a private bitmap holding the title, the swatches and the outline around the current
 * colour. The hover outline is instead drawn straight to the screen. A press on a swatch starts
 * tracking, moves update the hover outline, and a release over a swatch commits it: UpdateCurColor
 * raises ValueChanged, then Close hides the grid and raises CloseUp.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalleBex
{
	internal class ColorPalette : Control
	{
		private class Const
		{
			// dimensions du controle principal
			public const int ControlWidth = 144;
			/// <summary>
			/// All sizes here are unscaled and every use multiplies them by hires. With hires 1 the
			/// last swatch ends at x 4+6×20+14 = 138 and y 32+5×20+14 = 146, inside the 144 × 152
			/// control.
			/// </summary>
			public const int ControlHeight = 152;

			// dimensions du titre dans le controle flottant
			public const int TitreHeight = 28;

			// titre affiché
			public const string Titre = "Select color";

			// disposition des couleurs
			public const int nbcol_palette = 7;
			/// <summary>
			/// 7 × 6 = 42 cells, one per AvailableColors entry.
			/// </summary>
			public const int nblig_palette = 6;
			public static int x_palette = 4;
			public static int y_palette = 32;
			public static int w_palette = 14;
			public static int h_palette = 14;
			/// <summary>
			/// Cell pitch: a 14-pixel swatch plus a 6-pixel gap, where the two outline rectangles
			/// are drawn.
			/// </summary>
			public static int dx_palette = 20;
			public static int dy_palette = 20;

			// police utilisée pour le titre
			public const string FontName = "Arial";
			public const int FontSize = 9;
		}

		/// <summary>
		/// Integer scale factor used for drawing and for hit-testing alike.
		/// </summary>
		private int hires;

		// dimesnions du control en cours
		private int this_Left;
		private int this_Top;
		/// <summary>
		/// Scaled size, read by ColorButton to fit the palette inside the top-level client area.
		/// </summary>
		public int this_Width;
		public int this_Height;

		// event systeme
		public event EventHandler CloseUp;
		public event EventHandler ValueChanged;

		// objets graphiques
		Bitmap		m_bmp;
		Graphics	m_graphics;
		Pen			m_penFrame;
		Pen			m_penHoverBox;

		// titre de la fenetre
		SolidBrush	m_brushTitreBack;
		SolidBrush	m_brushTitreFront;
		Pen			m_penCroix;

		// colours
		Pen m_penBlack;

		// setion du titre
		Font				m_fontCaption;
		SolidBrush			m_brushCaptionText;

		// objet
		SolidBrush			m_brushBack;
		/// <summary>
		/// Background-coloured pen used to erase a hover outline; Display keeps its colour in step
		/// with BackColor.
		/// </summary>
		Pen					m_penBack;	

		// section fermeture
		Rectangle			m_rcCloseButton = Rectangle.Empty;

		// comportement du controle
		private int m_curColor;
		/// <summary>
		/// Index whose hover outline is on screen, or -1 when there is none.
		/// </summary>
		private int m_hoverColor;
		/// <summary>
		/// True only between a press on a swatch and the next release.
		/// </summary>
		private bool m_captureMouse;

		public int Value
		{
			get
			{
				return m_curColor;
			}
			set
			{
				// Equal values are skipped here; UpdateCurColor would also skip the event but
				// would still repaint.
				if (value != m_curColor)
				{
					UpdateCurColor(value);
				}
			}
		}

		/// <summary>
		/// Initialisation des propriétés du control
		/// </summary>
		public ColorPalette(int hires)
		{
			this.Visible = false;
			this.Location = new Point(0, 0);
			this.hires = hires;
			this.Size = new Size(Const.ControlWidth * hires, Const.ControlHeight * hires);

			this_Width = Const.ControlWidth * hires;
			this_Height = Const.ControlHeight * hires;

			// graphics
			m_bmp = new Bitmap(Const.ControlWidth * hires, Const.ControlHeight * hires);
			m_graphics = Graphics.FromImage(m_bmp);
			m_penFrame = new Pen(SystemColors.WindowFrame);
			m_penHoverBox = new Pen(SystemColors.GrayText);

			// titre de la fenetre
			m_brushTitreBack	= new SolidBrush(SystemColors.ActiveCaption);
			m_brushTitreFront	= new SolidBrush(this.BackColor);
			m_penCroix			= new Pen(SystemColors.ActiveCaption);
			m_penBlack			= new Pen(Color.Black);

			// setion du titre
			m_brushCaptionText = new SolidBrush(SystemColors.ActiveCaptionText);
			m_fontCaption = new Font(Const.FontName, Const.FontSize, FontStyle.Bold);

			// objet
			m_brushBack	= new SolidBrush(this.BackColor);
			m_penBack	= new Pen(this.BackColor);	

			// fermeture
			int delta = 6 * hires;
			int w	= Const.TitreHeight * hires - delta - delta;
			m_rcCloseButton = new Rectangle(
				Const.ControlWidth * hires - Const.TitreHeight * hires + delta,
				delta,
				w, w);
		}

		/// <summary>
		/// When showing, it resets press tracking, adopts the caller's colours and moves the
		/// control before making it visible. In both cases CloseUp is raised afterwards, so
		/// handlers can read the new Visible state.
		/// </summary>
		public void Display(bool visible, int x, int y, Color backColor, Color foreColor)
		{
			if (visible)
			{
				this.m_captureMouse = false;
				this.BackColor	= backColor;
				m_penBack.Color	= backColor;
				this.ForeColor	= foreColor;
				this_Left = x;
				this_Top = y;
				this.Left		= x;
				this.Top		= y;
				this.BringToFront();
				this.Focus();

				this.m_hoverColor = m_curColor;
			}

			this.Visible	= visible;
			if (this.CloseUp != null)
				this.CloseUp(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// Hover outlines drawn by UpdateHoverCell are not part of this image, so the next paint
		/// removes them.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// dessine le controle
			m_graphics.Clear(this.BackColor);
			DrawTitre(m_graphics);
			DrawColors(m_graphics);
			DrawCurSelection(m_graphics);
			m_graphics.DrawRectangle(m_penFrame, 0, 0, Const.ControlWidth * hires - 1, Const.ControlHeight * hires - 1);

			e.Graphics.DrawImage(m_bmp, 0, 0);
		}

		// Overriden to suppress actual drawing of background
		protected override void OnPaintBackground(PaintEventArgs e)  
		{

		}

		private void DrawTitre(Graphics g)
		{
			g.FillRectangle(m_brushTitreBack, 0, 0, Const.ControlWidth * hires, Const.TitreHeight * hires);

			Size sz = g.MeasureString(Const.Titre, m_fontCaption).ToSize();

			int xo = 10 * hires;
			// Centres the caption vertically in the title bar, with a left inset of 10 scaled
			// pixels.
			int yo = (Const.TitreHeight * hires - sz.Height) / 2;
			g.DrawString(
				Const.Titre,
				m_fontCaption,
				m_brushCaptionText,
				xo, yo);

			int delta = 6 * hires;
			g.FillEllipse(m_brushTitreFront, m_rcCloseButton);

			// dessin de la croix
			int x1 = Const.ControlWidth * hires - Const.TitreHeight * hires + delta + 4 * hires;
			int x2 = Const.ControlWidth * hires - delta - 4 * hires;
			int y1 = delta + 4 * hires;
			int y2 = Const.TitreHeight * hires - delta - 4 * hires;
			g.DrawLine(m_penCroix, x1, y1, x2, y2); // anti-slash
			g.DrawLine(m_penCroix, x1, y2, x2, y1); // slash
		}

		private void DrawColors(Graphics g)
		{
			int index = 0;
			int y = Const.y_palette * hires;

			// The index advances row by row, so row i, column j shows entry i×7+j, matching
			// GetColorCellPosition.
			for (int i = 0; i < Const.nblig_palette; i++)
			{
				int x = Const.x_palette * hires;
				for (int j = 0; j < Const.nbcol_palette; j++)
				{
					g.FillRectangle(
						AvailableBrushes.GetSolidBrush(index),
						x, y,
						Const.w_palette * hires, Const.h_palette * hires);
                    
					index++;
					x = x + Const.dx_palette * hires;
				}
				y = y + Const.dy_palette * hires;
			}
		}

		// Returns the index of the color at the current mouse position.
		// -1 means "no color"
		int GetColorIndex(int x, int y)
		{
			if (x < Const.x_palette*hires || y < Const.y_palette*hires)
				return -1;

			// The nested integer divisions equal a single division by dx_palette*hires for these
			// non-negative offsets.
			int ic = (x - Const.x_palette*hires) / Const.dx_palette / hires;
			int il = (y - Const.y_palette*hires) / Const.dy_palette / hires;

			// Rejects points in the gap after a swatch. Example at hires 1: x 60 falls in column
			// 2, whose swatch spans 44..58, so the result is -1.
			if (x > Const.x_palette*hires + ic * Const.dx_palette*hires + Const.w_palette*hires)
				return -1;

			if (y > Const.y_palette*hires + il * Const.dy_palette*hires + Const.h_palette*hires)
				return -1;

			// Example at hires 1: (50,60) gives column 2 and row 1, so index 9.
			return il * Const.nbcol_palette + ic;
		}

		private void DrawCurSelection(Graphics g)
		{
			// An out-of-range value, which the Value setter can store, draws no outline.
			if (m_curColor < 0 || m_curColor >= AvailableColors.m_lColor.Length)
				return;

			Point pt = GetColorCellPosition(m_curColor);

			// Draws two nested outlines, 2 and 1 scaled pixels outside the swatch. For cell 0 at
			// hires 1 they are (2,30,17,17) and (3,31,15,15).
			m_graphics.DrawRectangle(m_penBlack,
				pt.X - 2*hires, pt.Y - 2*hires,
				Const.w_palette*hires + 3*hires, Const.h_palette*hires + 3*hires);

			m_graphics.DrawRectangle(m_penBlack,
				pt.X - 1*hires, pt.Y - 1*hires,
				Const.w_palette*hires + 1*hires, Const.h_palette*hires + 1*hires);
		}

		private void DrawHoverSelection(Graphics g, int index, bool draw)
		{
			if (index < 0 || index >= AvailableColors.m_lColor.Length)
				return;

			Point pt = GetColorCellPosition(index);

			// With draw false the same rectangles are drawn in the background pen, erasing an
			// earlier hover outline without a full repaint.
			g.DrawRectangle(
				((draw == true) ? m_penHoverBox : m_penBack),
				pt.X - 2*hires, pt.Y - 2*hires,
				Const.w_palette*hires + 3*hires, Const.h_palette*hires + 3*hires);

			g.DrawRectangle(
				((draw == true) ? m_penHoverBox : m_penBack),
				pt.X - 1*hires, pt.Y - 1*hires,
				Const.w_palette*hires + 1*hires, Const.h_palette*hires + 1*hires);
		}

		// ****************************************************
		// *** Handling des evenements de la souris
		// ****************************************************

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// position dans la fenetre
			int x = e.X;
			int y = e.Y;

			// clic sur la croix de fermeture ?
			if (m_rcCloseButton.Contains(x, y))
			{
				// suppression de l'affichage
				this.Close();
				return;
			}

			// clic sur la palette ?
			int index_c = GetColorIndex(x, y);
			if (index_c < 0)
				return;

			m_captureMouse = true;
			UpdateHoverCell(index_c);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			// position dans la fenetre
			int x = e.X;
			int y = e.Y;

			// A release ends tracking even over a gap; in that case nothing is committed and the
			// palette stays open.
			if (m_captureMouse)
			{

				m_captureMouse = false;

				int index_c = GetColorIndex(x, y);
				if (index_c < 0 || index_c >= AvailableColors.m_lColor.Length)
					return;

				// mise à jour de l'état du control
				UpdateCurColor(index_c);

				// Runs only after the selection is stored and ValueChanged has fired.
				this.Close();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// Hover follows the pointer only while a press that began on a swatch is held.
			if (this.Visible == false || m_captureMouse == false)
				return;

			// position dans la fenetre
			int x = e.X;
			int y = e.Y;

			UpdateHoverCell(x, y);
		}

		// ***************************************************
		// *** Utilities
		// ***************************************************

		private Point GetColorCellPosition(int index)
		{
			// Reverses the index order of DrawColors: index 9 at hires 1 is column 2, row 1, at
			// (44,52).
			return new Point(
				Const.x_palette*hires + (index % Const.nbcol_palette) * Const.dx_palette*hires,
				Const.y_palette*hires + (index / Const.nbcol_palette) * Const.dy_palette*hires);
		}

		private void UpdateCurColor(int index_c)
		{
			bool changed = (this.m_curColor == index_c) ? false : true;
			this.m_curColor = index_c;
			this.m_hoverColor = this.m_curColor;
			// Update right after Invalidate paints at once, so the new outline is on screen before
			// ValueChanged handlers run; the event fires only if the index really differs.
			this.Invalidate();
			this.Update();

			// event
			if (this.ValueChanged != null)
				if (changed)
					this.ValueChanged(this, System.EventArgs.Empty);
		}

		private void UpdateHoverCell(int x, int y)
		{
			// cellule survolée
			int index = GetColorIndex(x, y);

			this.UpdateHoverCell(index);
		}

		private void UpdateHoverCell(int newIndex)
		{
			// Leaving the grid erases the old outline and clears the hover index.
			// DrawHoverSelection ignores -1, so repeated exits draw nothing.
			if (newIndex < 0 || newIndex >= AvailableColors.m_lColor.Length)
			{
				Graphics g = this.CreateGraphics();
				this.DrawHoverSelection(g, this.m_hoverColor, false);
				g.Dispose();

				this.m_hoverColor = -1;
				return;
			}

			// Pointing at the same cell again redraws nothing.
			if (m_hoverColor != newIndex)
			{
				Graphics g = this.CreateGraphics();

				// on efface l'ancien rectangle de sélection s'il y en avait un
				this.DrawHoverSelection(g, this.m_hoverColor, false);

				// on dessine le nouveau rectangle de sélection
				DrawHoverSelection(g, newIndex, true);

				g.Dispose();

				// mise à jour de l'état interne
				this.m_hoverColor = newIndex;
			}
		}

		/// <summary>
		/// Hides before raising the event, so a handler such as ColorButton's sees Visible as
		/// false.
		/// </summary>
		private void Close()
		{
			this.Hide();

			// event de fermeture
			if (this.CloseUp != null)
				this.CloseUp(this, System.EventArgs.Empty);
		}
	}
}
