/*
 * Draws small treemaps straight into a 100 by 60 bitmap with CTreemap and checks their pixels: a
 * flat fill at the set brightness, black grid lines, and cushion shading that follows the light
 * source. Light sums the three channels to give a rough brightness for comparing pixels.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using GalleBex;
using Xunit;

namespace bzv.Tests
{
	public class TreemapTests
	{
		static Bitmap Draw(Settings settings, Item root)
		{
			Bitmap bitmap = new Bitmap(100, 60);
			// Draw writes into the locked 24-bit data, so the bitmap must be unlocked before
			// GetPixel is used.
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, 100, 60), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			new CTreemap(settings).Draw(data, 0, 0, 100, 60, root, 0, new ArrayList());
			bitmap.UnlockBits(data);
			return bitmap;
		}

		static int Light(Color c)
		{
			return c.R + c.G + c.B;
		}

		[Fact]
		public void FlatFillsAtTheBrightnessGridLinesAndCushionsLitFromTheLight()
		{
			using (App app = new App())
			{
				Settings settings = app.Settings;
				CDemoFile image = new CDemoFile("a", ".JPG", 3);
				// Sizes 3 and 2 out of 5 split the width of 100 into 60 and 40, so the image file
				// takes x 0 to 59 at full height.
				Item root = new CDemoFolder("r", new ArrayList { image, new CDemoFile("b", ".exe", 2) });
				settings.SetCushion(false);
				settings.SetGrid(false);
				settings.SetBrightnessPercent(70);

				Bitmap flat = Draw(settings, root);
				Color expected = ColorSpace.MakeBright(AvailableColors.m_lColor[settings.ColorImage()], 0.7);
				// (59, 59) is the bottom-right corner of the image's rectangle; without a grid it
				// must match the brightened image colour within 2 per channel.
				Color pixel = flat.GetPixel(59, 59);
				Assert.InRange(pixel.R, expected.R - 2, expected.R + 2);
				Assert.InRange(pixel.G, expected.G - 2, expected.G + 2);
				Assert.InRange(pixel.B, expected.B - 2, expected.B + 2);
				int x = 0, y = 0, w = 0, h = 0;
				image.GetRectangle(ref x, ref y, ref w, ref h);
				Assert.Equal(new[] { 0, 0, 60, 60 }, new[] { x, y, w, h });

				settings.SetGrid(true);
				Bitmap grid = Draw(settings, root);
				// With the grid on, the image's last column (x = 59) and last row (y = 59) are
				// black.
				Assert.Equal(0, Light(grid.GetPixel(59, 30)));
				Assert.Equal(0, Light(grid.GetPixel(30, 59)));
				// The pixel just inside the grid lines keeps the flat colour.
				Assert.Equal(pixel, grid.GetPixel(58, 58));

				settings.SetCushion(true);
				settings.SetLightSource(-1, -1);
				// Drawn alone, the image fills the whole bitmap as one cushion; with the light at
				// (-1, -1), point (40, 20) is brighter than both (60, 40) and the corner (2, 2).
				Bitmap cushion = Draw(settings, image);
				Assert.True(Light(cushion.GetPixel(40, 20)) > Light(cushion.GetPixel(60, 40)));
				Assert.True(Light(cushion.GetPixel(40, 20)) > Light(cushion.GetPixel(2, 2)));
				// Moving the light to (1, 1) reverses the order of (40, 20) and (60, 40).
				settings.SetLightSource(1, 1);
				cushion = Draw(settings, image);
				Assert.True(Light(cushion.GetPixel(40, 20)) < Light(cushion.GetPixel(60, 40)));
			}
		}
	}
}
