/*
 * Drives the options window of the running program through the App harness, mostly by calling
 * private handlers and reading private controls by name with App.Call and App.Get. Each test works
 * inside its own App, disposed at the end of its using block. Changes made in the window are
 * checked only after CloseWindow, because the program applies them when the window closes. The
 * tests cover display unit and font, free space and ROM files, colour palettes, map lighting with
 * its preview and defaults, and the About link.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GalleBex;
using Xunit;

namespace bzv.Tests
{
	public class OptionsTests
	{
		/// <summary>
		/// Opens the options window the way its menu item does, by calling the form's private click
		/// handler with no sender.
		/// </summary>
		static void Open(App app)
		{
			App.Call(app.Form, "miOptions_Click", null, EventArgs.Empty);
		}

		/// <summary>
		/// Toggles a check box by finding the named control on the options window and calling its
		/// protected OnClick, which flips the box as a user click would.
		/// </summary>
		static void Click(App app, string box)
		{
			App.Call(App.Get(app.Options, box), "OnClick", EventArgs.Empty);
		}

		// J11
		[Fact]
		public void UnitFontAndFreeSpaceApplyWhenOptionsClose()
		{
			using (App app = new App())
			{
				// Lists the card folder given by app.Tree in the navigator first, so the unit and
				// font changes have rows to act on.
				app.BrowseCard(app.Tree);
				Open(app);
				((ComboBox)App.Get(app.Options, "cbUnit")).SelectedItem = "Bytes";
				((ComboBox)App.Get(app.Options, "cbFont")).SelectedItem = "Large";
				// After this toggle, free space shows up as a map item but not as a list entry, as
				// checked below.
				Click(app, "cbFreeSpace");
				app.CloseWindow();

				Assert.True(app.Nav.Visible);
				// With the unit set to Bytes, the size column of the first row shows the raw
				// number, here 60000.
				Assert.Equal("60000", app.Nav.lvDirContent.Items[0].SubItems[1].Text);
				// Assert.Same checks that the list uses the very font object the form holds for
				// Large, not merely an equal font.
				Assert.Same(app.Form.Font_1125F_Regular, app.Nav.lvDirContent.Font);
				Assert.DoesNotContain("Free space", app.Names());

				// Switches to the map, where free space is drawn next to the real items.
				app.Form.bListMap_Click(null, EventArgs.Empty);
				Item free = app.OnMap("Free space");
				// Free space is a map item that is neither a file nor a folder.
				Assert.False(free.IsFile || free.IsFolder);
				app.TapMap(free);
				// Refresh paints at once, before the path box is read.
				app.Nav.pbMap.Refresh();
				Assert.EndsWith("\\card\\. Free space", app.Nav.tbCurrentDir.Text);
				// Hide stays disabled while free space is the current item.
				Assert.False(app.Nav.bMapHide.Enabled);
			}
		}

		// J11: files in ROM are counted in built-in memory once shown; a card is left as it is
		[Fact]
		public void ShowFilesInRomRereadsBuiltInMemoryButNotACard()
		{
			using (App app = new App())
			{
				// Starts at the root of built-in memory and taps each segment of app.Tree in turn;
				// RemoveEmptyEntries keeps a leading or doubled slash from producing an empty tap.
				app.Form.bInternal_Click(null, EventArgs.Empty);
				foreach (string name in app.Tree.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
					app.Tap(name);
				Assert.DoesNotContain("rom.dll", app.Names());

				Open(app);
				Click(app, "cbROM");
				app.CloseWindow();
				Assert.Contains("rom.dll", app.Names());
				// The same tree weighs 137000 here but 135000 on the card below, where rom.dll is
				// not counted.
				Assert.Equal(137000ul, app.Current.Size);
			}
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);
				Open(app);
				Click(app, "cbROM");
				app.CloseWindow();
				Assert.DoesNotContain("rom.dll", app.Names());
				Assert.Equal(135000ul, app.Current.Size);
			}
		}

		// J12
		[Fact]
		public void OnePaletteAtATimeAndThePickedColourReachesSettingsAndMap()
		{
			using (App app = new App())
			{
				// The map is shown before the options window opens, so the picked colours can be
				// checked on it afterwards.
				app.BrowseCard(app.Tree);
				app.Form.bListMap_Click(null, EventArgs.Empty);
				Open(app);
				TabControl tabs = (TabControl)App.Get(app.Options, "tcOptions");
				tabs.SelectedIndex = 1;
				ColorButton folder = app.Options.bColorFolder;
				ColorButton multimedia = app.Options.bColorMultimedia;
				// A left press at (2, 2) lies inside a colour button and opens its palette.
				MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0);

				App.Call(folder, "OnMouseDown", press);
				Assert.True(folder.PaletteVisible);
				// Leaving the colours tab hides the open palette.
				tabs.SelectedIndex = 2;
				Assert.False(folder.PaletteVisible);
				tabs.SelectedIndex = 1;
				App.Call(folder, "OnMouseDown", press);
				// Opening a second palette closes the first, so only one is shown at a time.
				App.Call(multimedia, "OnMouseDown", press);
				Assert.True(multimedia.PaletteVisible);
				Assert.False(folder.PaletteVisible);

				// colour 11 (cyan) is the fifth of the second row
				Control palette = (Control)App.Get(multimedia, "m_ColorPalette");
				// With 20-pixel cells starting at (4, 32), x = 4 + 4*20 + 2 = 86 and y = 32 + 20 +
				// 2 = 54 land 2 pixels inside the fifth column of the second row.
				MouseEventArgs cell = new MouseEventArgs(MouseButtons.Left, 1, 4 + 4 * 20 + 2, 32 + 20 + 2, 0);
				App.Call(palette, "OnMouseDown", cell);
				// A press followed by a release picks the cell; the palette then closes and the
				// index goes into settings.
				App.Call(palette, "OnMouseUp", cell);
				Assert.False(multimedia.PaletteVisible);
				// Indexes run row by row with seven to a row: 1*7 + 4 = 11.
				Assert.Equal(11, app.Settings.ColorMultimedia());
				Assert.Equal(Color.FromArgb(255, 0, 255, 255), AvailableColors.m_lColor[11]);

				// black, the first of the last row, for other files: the map draws it grey
				ColorButton other = app.Options.bColorOther;
				App.Call(other, "OnMouseDown", press);
				palette = (Control)App.Get(other, "m_ColorPalette");
				// x = 4 + 2 = 6 and y = 32 + 5*20 + 2 = 134 fall in the first column of the sixth
				// row, so 5*7 + 0 = 35.
				cell = new MouseEventArgs(MouseButtons.Left, 1, 4 + 2, 32 + 5 * 20 + 2, 0);
				App.Call(palette, "OnMouseDown", cell);
				App.Call(palette, "OnMouseUp", cell);
				Assert.Equal(35, app.Settings.ColorOther());
				app.CloseWindow();

				// Each check reads the pixel at the centre of an item's rectangle on the map.
				int x = 0, y = 0, w = 0, h = 0;
				app.OnMap("video.avi").GetRectangle(ref x, ref y, ref w, ref h);
				Color c = app.Nav.MapBitmap.GetPixel(x + w / 2, y + h / 2);
				// Green must exceed red while green and blue stay within 1 of each other: a cyan
				// hue after cushion shading.
				Assert.True(c.G > c.R && Math.Abs(c.G - c.B) <= 1, c.ToString());
				app.OnMap(".hidden").GetRectangle(ref x, ref y, ref w, ref h);
				c = app.Nav.MapBitmap.GetPixel(x + w / 2, y + h / 2);
				// .hidden counts as another file, so its black is drawn as a grey with equal,
				// non-zero channels.
				Assert.True(c.R > 0 && c.R == c.G && c.G == c.B, c.ToString());
			}
		}

		// J13
		[Fact]
		public void MapOptionsRedrawThePreviewDefaultsRestoreThemAndTheMapFollows()
		{
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);
				app.Form.bListMap_Click(null, EventArgs.Empty);
				Open(app);
				((TabControl)App.Get(app.Options, "tcOptions")).SelectedIndex = 2;
				PictureBox preview = (PictureBox)App.Get(app.Options, "pbPreview");
				Assert.Equal(24, ((TrackBar)App.Get(app.Options, "tbFocus")).Height);		// not over the next one
				preview.Refresh();
				// The preview is copied here because its Image is redrawn in place, and comparing
				// against the same bitmap would always match.
				Bitmap first = new Bitmap(preview.Image);

				((TrackBar)App.Get(app.Options, "tbAmbiance")).Value = 90;
				System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)App.Get(app.Options, "timer1");
				// Moving a track bar starts timer1, which redraws the preview later instead of on
				// every change.
				Assert.True(timer.Enabled);
				// Pumps messages for up to 50 × 20 ms, about one second, so the timer can tick,
				// and stops as soon as the timer turns itself off.
				for (int i = 0; i < 50 && timer.Enabled; i++)
				{
					Thread.Sleep(20);
					Application.DoEvents();
				}
				Assert.False(timer.Enabled);
				Assert.NotEqual(first.GetPixel(2, 2), ((Bitmap)preview.Image).GetPixel(2, 2));

				// A press and release at (70, 20) on the preview move the light source; the
				// settings then hold about (3.09, -2.66), compared to two decimals.
				App.Call(app.Options, "pbPreview_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 70, 20, 0));
				App.Call(app.Options, "pbPreview_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, 70, 20, 0));
				double lx = 0, ly = 0;
				app.Settings.GetLightSource(ref lx, ref ly);
				Assert.Equal(3.09, lx, 2);
				Assert.Equal(-2.66, ly, 2);

				Button defaults = (Button)App.Get(app.Options, "btDefaults");
				// Defaults restores light and ambiance, redraws the preview identical to the first
				// one, and disables itself while every value is at its default.
				App.Call(app.Options, "btDefaults_Click", null, EventArgs.Empty);
				Assert.False(defaults.Enabled);
				Assert.True(app.Settings.IsDefaultLightSource() && app.Settings.IsDefaultAmbientLight());
				Assert.Equal(first.GetPixel(2, 2), ((Bitmap)preview.Image).GetPixel(2, 2));

				((NumericUpDown)App.Get(app.Options, "nudDepth")).Value = 1;
				Assert.True(defaults.Enabled);
				app.CloseWindow();
				// After closing, depth 1 leaves the map with just these five items, in this order.
				Assert.Equal(new[] { "video.avi", "docs", "apps", "readonly.doc", ".hidden" },
					Array.ConvertAll(app.Map.ToArray(), i => ((Item)i).ShortName));
			}
		}

		// J14
		[Fact]
		public void AboutShowsTheVersionAndHandsTheLinkToTheSystem()
		{
			using (App app = new App())
			{
				// About lives on the options window opened here.
				app.Form.bOptions_Click(null, EventArgs.Empty);
				Assert.EndsWith(" 2.0", ((Label)App.Get(app.Options, "labelAbout1")).Text);
				LinkLabel link = (LinkLabel)App.Get(app.Options, "llWeb");

				// Mono first looks the address up on PATH, where a program of that name records
				// that it was started.
				string bin = app.Top + "/bin";
				// The fake program sits under bin at the link text with "//" collapsed to "/", so
				// a lookup of the address on PATH finds it.
				string program = bin + "/" + link.Text.Replace("//", "/");
				Directory.CreateDirectory(Path.GetDirectoryName(program));
				// The script only creates a marker file, which shows that the link was handed on.
				File.WriteAllText(program, "#!/bin/sh\ntouch " + app.Top + "/opened\n");
				App.Run("chmod", "+x " + program);
				string path = Environment.GetEnvironmentVariable("PATH");
				// bin goes in front of PATH, and the finally block puts the old value back for the
				// tests that follow.
				Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
				try
				{
					App.Call(app.Options, "llWeb_Click", link, EventArgs.Empty);
					// The program starts separately, so the loop polls for the marker for up to
					// 100 × 20 ms.
					for (int i = 0; i < 100 && !File.Exists(app.Top + "/opened"); i++)
						Thread.Sleep(20);
					Assert.True(File.Exists(app.Top + "/opened"));
				}
				finally
				{
					Environment.SetEnvironmentVariable("PATH", path);
				}
			}
		}
	}
}
