/*
 * Draws a clickable image that moves one pixel right and down while the mouse is held. When the
 * control is disabled, it draws a disabled image, or a gray outline if no disabled image was
 * given. Each handler changes the offset or state and then calls Invalidate so that OnPaint
 * redraws.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace bzv
{
	public class PicturedButton : Control
	{
		Image _image;
		Image _imageDisabled;
		int _X;
		int _Y;

		public PicturedButton(Image i)
		{
			_image = i;
			_imageDisabled = null;
		}
		public PicturedButton(Image i, Image id)
		{
			_image = i;
			_imageDisabled = id;
		}


		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			if(this.Enabled)
			{
				e.Graphics.DrawImage (_image, _X, _Y);
			} 
			else if(_imageDisabled == null)
			{
				// With no disabled image, the outline takes its size from _image, so the normal
				// image is still required here.
				using (Pen pen = new Pen (Color.Gray))
					e.Graphics.DrawRectangle (pen, new Rectangle (_X, _Y, _image.Width, _image.Height));
			}
			else 
			{
				e.Graphics.DrawImage (_imageDisabled, _X, _Y);
			}
		}


		protected override void OnMouseDown (MouseEventArgs e)
		{
			_X = 1;
			_Y = 1;
			Invalidate ();
		}


		protected override void OnMouseUp (MouseEventArgs e)
		{
			_X = 0;
			_Y = 0;
			Invalidate ();
		}


		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			Invalidate ();
		}


	}
}
