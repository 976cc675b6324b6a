using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using GalleBex;

namespace bzv
{
	/// <summary>
	/// Draws a tree of items as a squarified treemap into a 24-bit bitmap: each item gets a
	/// rectangle whose area is in proportion to its size, and each leaf is painted in the colour
	/// of its kind, flat or shaded as a cushion.
	/// </summary>
	public class CTreemap
	{
		private Settings settings;

		private Color colorFolder;
		private Color colorApplication;
		private Color colorImage;
		private Color colorArchive;
		private Color colorOffice;
		private Color colorMultimedia;
		private Color colorOther;

		private static string[] applications = { ".exe", ".dll", ".com", ".bat", ".cpl", ".msi", ".ocx", ".sys" };
		private static string[] images = { ".bmp", ".jpg", ".jpeg", ".gif", ".png", ".ico", ".tif", ".tiff" };
		private static string[] archives = { ".zip", ".cab", ".rar", ".7z", ".gz", ".tgz", ".tar", ".arj" };
		private static string[] office = { ".doc", ".txt", ".rtf", ".xls", ".ppt", ".pdf", ".psw", ".pwd", ".pxl", ".htm", ".html" };
		private static string[] multimedia = { ".avi", ".mp3", ".wav", ".wma", ".wmv", ".mid", ".mpg", ".mpeg", ".mp4", ".asf" };

		// the light comes from (lightX, lightY) on the map and this high above it
		private const double LIGHT_Z = 10.0;

		// map settings, read at each Draw
		private int depth;
		private int baseLevel;
		private bool grid;
		private bool cushion;
		private double brightness;
		private double ambient;
		private double focus;
		private double ridgeHeight;
		private double lightX;
		private double lightY;
		private double lightZ;

		// the area being drawn, 3 bytes a pixel (blue, green, red), copied into the bitmap at End
		private byte[] pixels;
		private int originX;
		private int originY;
		private int areaWidth;
		private int areaHeight;

		public CTreemap(Settings settings)
		{
			this.settings = settings;
			SetColorsFromSettings();
		}

		public void SetColorsFromSettings()
		{
			colorFolder = PaletteColor(settings.ColorFolder());
			colorApplication = PaletteColor(settings.ColorApplication());
			colorImage = PaletteColor(settings.ColorImage());
			colorArchive = PaletteColor(settings.ColorArchive());
			colorOffice = PaletteColor(settings.ColorOffice());
			colorMultimedia = PaletteColor(settings.ColorMultimedia());
			colorOther = PaletteColor(settings.ColorOther());
		}

		private static Color PaletteColor(int index)
		{
			return ColorSpace.MakeBright(AvailableColors.m_lColor[index], ColorSpace.PALETTE_BRIGHTNESS);
		}

		/// <summary>
		/// Lays root out in the rectangle and paints it. The leaves drawn are appended to itemList
		/// in drawing order.
		/// </summary>
		public void Draw(BitmapData bd, int x, int y, int width, int height, Item root, int level, ArrayList itemList)
		{
			depth = settings.GetDepth();
			grid = settings.GetGrid();
			cushion = settings.GetCushion();
			brightness = settings.GetBrightness();
			ambient = settings.GetAmbientLight();
			focus = settings.GetFocus();
			ridgeHeight = settings.GetHeight();
			settings.GetLightSource(ref lightX, ref lightY);
			double length = Math.Sqrt(lightX * lightX + lightY * lightY + LIGHT_Z * LIGHT_Z);
			lightX /= length;
			lightY /= length;
			lightZ = LIGHT_Z / length;
			baseLevel = level;

			Begin(bd, x, y, width, height);
			DrawItem(root, x, y, width, height, new double[4], level, itemList);
			End(bd);
		}

		public void DrawFlat(BitmapData bd, int x, int y, int width, int height, Color color)
		{
			Begin(bd, x, y, width, height);
			for (int py = y; py < y + height; py++)
			{
				for (int px = x; px < x + width; px++)
					Put(px, py, color.R, color.G, color.B);
			}
			End(bd);
		}

		/// <summary>
		/// surface holds the cushion's coefficients: x, x squared, y, y squared.
		/// </summary>
		private void DrawItem(Item item, int x, int y, int width, int height, double[] surface, int level, ArrayList itemList)
		{
			item.SetRectangle(x, y, width, height);
			if (width <= 0 || height <= 0)
				return;

			surface = (double[])surface.Clone();
			if (cushion)
			{
				// deeper ridges are lower
				double h = ridgeHeight * Math.Pow(focus, level);
				AddRidge(x, x + width, h, ref surface[0], ref surface[1]);
				AddRidge(y, y + height, h, ref surface[2], ref surface[3]);
			}

			ArrayList children = new ArrayList();
			if (item.IsFolder && (depth == 0 || level - baseLevel < depth))
			{
				for (int i = 0; i < item.ChildrenCount; i++)
				{
					if (item.GetChild(i).Size > 0)
						children.Add(item.GetChild(i));
				}
			}
			if (children.Count == 0)
			{
				PaintLeaf(x, y, width, height, ColorOf(item), surface);
				itemList.Add(item);
				return;
			}
			children.Sort();
			Squarify(children, x, y, width, height, surface, level + 1, itemList);
		}

		/// <summary>
		/// Rows of items, largest first, each laid along the shorter side of what is left, and
		/// closed when one more item would make its rectangles less square.
		/// </summary>
		private void Squarify(ArrayList items, int x, int y, int width, int height, double[] surface, int level, ArrayList itemList)
		{
			double remaining = 0;
			foreach (Item i in items)
				remaining += i.Size;

			int first = 0;
			while (first < items.Count && width > 0 && height > 0)
			{
				bool column = (width >= height);
				int length = column ? height : width;
				int breadth = column ? width : height;
				double scale = (double)width * height / remaining;

				int last = first;
				double rowSize = 0;
				double worst = double.MaxValue;
				while (last < items.Count)
				{
					double s = rowSize + ((Item)items[last]).Size;
					double w = Worst(((Item)items[first]).Size, ((Item)items[last]).Size, s, length, scale);
					if (last > first && w > worst)
						break;
					worst = w;
					rowSize = s;
					last++;
				}

				int thickness = (last == items.Count) ? breadth : (int)Math.Round(rowSize / remaining * breadth);
				double done = 0;
				int start = 0;
				for (int i = first; i < last; i++)
				{
					done += ((Item)items[i]).Size;
					int end = (i == last - 1) ? length : (int)Math.Round(done / rowSize * length);
					if (column)
						DrawItem((Item)items[i], x, y + start, thickness, end - start, surface, level, itemList);
					else
						DrawItem((Item)items[i], x + start, y, end - start, thickness, surface, level, itemList);
					start = end;
				}

				if (column)
				{
					x += thickness;
					width -= thickness;
				}
				else
				{
					y += thickness;
					height -= thickness;
				}
				remaining -= rowSize;
				first = last;
			}
		}

		/// <summary>
		/// The worst aspect ratio in a row from its largest to its smallest item.
		/// </summary>
		private static double Worst(double largest, double smallest, double rowSize, int length, double scale)
		{
			double thickness = rowSize * scale / length;
			double longest = largest * scale / thickness;
			double shortest = smallest * scale / thickness;
			return Math.Max(Math.Max(longest / thickness, thickness / longest), Math.Max(shortest / thickness, thickness / shortest));
		}

		/// <summary>
		/// Adds a parabolic ridge from x1 to x2 to the surface.
		/// </summary>
		private static void AddRidge(double x1, double x2, double h, ref double s1, ref double s2)
		{
			s1 += 4 * h * (x2 + x1) / (x2 - x1);
			s2 -= 4 * h / (x2 - x1);
		}

		private void PaintLeaf(int x, int y, int width, int height, Color color, double[] surface)
		{
			double factor = brightness / ColorSpace.PALETTE_BRIGHTNESS;
			for (int py = y; py < y + height; py++)
			{
				for (int px = x; px < x + width; px++)
				{
					// the grid is the last column and row of each leaf, left black
					if (grid && (px == x + width - 1 || py == y + height - 1))
						continue;

					double light = 1.0;
					if (cushion)
					{
						double nx = -(2 * surface[1] * (px + 0.5) + surface[0]);
						double ny = -(2 * surface[3] * (py + 0.5) + surface[2]);
						double cos = (nx * lightX + ny * lightY + lightZ) / Math.Sqrt(nx * nx + ny * ny + 1.0);
						light = ambient + (1.0 - ambient) * Math.Max(cos, 0.0);
					}
					int red = (int)(color.R * light * factor);
					int green = (int)(color.G * light * factor);
					int blue = (int)(color.B * light * factor);
					ColorSpace.Normalize(ref red, ref green, ref blue);
					Put(px, py, red, green, blue);
				}
			}
		}

		private Color ColorOf(Item item)
		{
			if (item.IsFolder)
				return colorFolder;
			if (!item.IsFile)
				return colorOther;		// free space

			string extension = item.Extension.ToLower();
			if (Array.IndexOf(applications, extension) >= 0)
				return colorApplication;
			if (Array.IndexOf(images, extension) >= 0)
				return colorImage;
			if (Array.IndexOf(archives, extension) >= 0)
				return colorArchive;
			if (Array.IndexOf(office, extension) >= 0)
				return colorOffice;
			if (Array.IndexOf(multimedia, extension) >= 0)
				return colorMultimedia;
			return colorOther;
		}

		private void Begin(BitmapData bd, int x, int y, int width, int height)
		{
			originX = x;
			originY = y;
			areaWidth = Math.Max(0, Math.Min(width, bd.Width - x));
			areaHeight = Math.Max(0, Math.Min(height, bd.Height - y));
			pixels = new byte[areaWidth * 3 * areaHeight];
		}

		private void Put(int x, int y, int red, int green, int blue)
		{
			x -= originX;
			y -= originY;
			if (x < 0 || y < 0 || x >= areaWidth || y >= areaHeight)
				return;
			int i = (y * areaWidth + x) * 3;
			pixels[i] = (byte)blue;
			pixels[i + 1] = (byte)green;
			pixels[i + 2] = (byte)red;
		}

		private void End(BitmapData bd)
		{
			for (int row = 0; row < areaHeight; row++)
			{
				IntPtr line = new IntPtr(bd.Scan0.ToInt64() + (long)(originY + row) * bd.Stride + originX * 3);
				Marshal.Copy(pixels, row * areaWidth * 3, line, areaWidth * 3);
			}
			pixels = null;
		}
	}
}
