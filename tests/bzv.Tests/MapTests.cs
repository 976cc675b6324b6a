/*
 * Drives Form1's map view over the App's test card and checks layout, drawing order, pop-up,
 * go-in, hide and delete against the tree's known sizes. Each test builds its own App, and
 * disposing it removes the form and the tree on disk.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace bzv.Tests
{
	public class MapTests
	{
		/// <summary>
		/// Sums the rectangles the last Draw gave each item; each product is widened to long so a
		/// large bitmap's total can't overflow Int32.
		/// </summary>
		static long Area(System.Collections.ArrayList items)
		{
			long area = 0;
			foreach (Item i in items)
			{
				int x = 0, y = 0, w = 0, h = 0;
				i.GetRectangle(ref x, ref y, ref w, ref h);
				area += (long)w * h;
			}
			return area;
		}

		// J5
		[Fact]
		public void MapShowsEveryFileInProportionAndListComesBack()
		{
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);
				app.Form.bListMap_Click(null, EventArgs.Empty);

				Assert.True(app.Nav.pbMap.Visible);
				Assert.False(app.Nav.pList.Visible);
				int width = app.Nav.pbMap.Width, height = app.Nav.pbMap.Height;
				// Squarify gives the last row all the breadth left and each row's last item the
				// rest of its length, so rounding leaves no gap and the leaves tile the whole box.
				Assert.Equal((long)width * height, Area(app.Map));
				// Drawing order is largest first and depth first into folders, so docs (55000)
				// yields its files before apps (15000); empty has size 0 and gets no leaf.
				Assert.Equal(new[] { "video.avi", "report.txt", "photo.jpg", "x.zip", "tool.exe", "readonly.doc", ".hidden" },
					Array.ConvertAll(app.Map.ToArray(), i => ((Item)i).ShortName));
				int x = 0, y = 0, w = 0, h = 0;
				app.OnMap("video.avi").GetRectangle(ref x, ref y, ref w, ref h);
				// The shown total is 135000 bytes, with the ROM file and the link left out, so
				// video.avi's 60000 should take about 60/135 of the area.
				Assert.InRange(w * h, width * height * 60 / 135 * 0.97, width * height * 60 / 135 * 1.03);

				Bitmap screen = new Bitmap(width, height);
				using (Graphics g = Graphics.FromImage(screen))
					app.Form.pbMap_Paint(null, new PaintEventArgs(g, new Rectangle(0, 0, width, height)));
				// Painting puts the drawn bitmap on the screen unchanged at its centre.
				Assert.Equal(app.Nav.MapBitmap.GetPixel(width / 2, height / 2), screen.GetPixel(width / 2, height / 2));

				app.Form.bMapList_Click(null, EventArgs.Empty);
				Assert.True(app.Nav.pList.Visible);
				Assert.Equal(6, app.Nav.lvDirContent.Items.Count);
			}
		}

		// J6
		[Fact]
		public void TapShowsThePopUpAndGoInEntersTheFolderTowardsTheFile()
		{
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);
				app.Form.bListMap_Click(null, EventArgs.Empty);

				app.TapMap(app.OnMap("video.avi"));
				Assert.True((bool)App.Get(app.Form, "menuDisplayed"));
				Assert.Equal("video.avi", App.Get(app.Form, "menuString1"));
				// 60000 / 1024 = 58.59, shown with one decimal.
				Assert.Equal("58.6 KB", App.Get(app.Form, "menuString2"));
				// video.avi is a direct child of the current folder, so there is no folder to go
				// into.
				Assert.False((bool)App.Get(app.Form, "GoIn"));
				app.Nav.pbMap.Refresh();
				Assert.EndsWith("\\card\\.\\video.avi", app.Nav.tbCurrentDir.Text);
				Color selected = GalleBex.AvailableColors.m_lColor[app.Settings.ColorSelected()];
				Assert.Equal(255, selected.A);

				// a file two levels down: the go-in box enters docs
				app.TapMap(app.OnMap("photo.jpg"));
				Assert.True((bool)App.Get(app.Form, "GoIn"));
				app.TapMap((int)App.Get(app.Form, "GoInX") + 1, (int)App.Get(app.Form, "GoInY") + 1);
				Assert.Equal("docs", app.Current.ShortName);
				Assert.Equal(new[] { "report.txt", "photo.jpg", "x.zip" },
					Array.ConvertAll(app.Map.ToArray(), i => ((Item)i).ShortName));

				// tapping the pop-up closes it
				app.TapMap(app.OnMap("report.txt"));
				app.TapMap((int)App.Get(app.Form, "menuX") + 1, (int)App.Get(app.Form, "menuY") + 1);
				Assert.False((bool)App.Get(app.Form, "menuDisplayed"));
				Assert.False(app.Nav.bMapHide.Enabled);

				// the map of an empty folder is the folder itself, shown by its full name
				app.Form.bMapList_Click(null, EventArgs.Empty);
				App.Call(app.Form, "miUp_Click", null, EventArgs.Empty);
				app.Tap("empty");
				app.Form.bListMap_Click(null, EventArgs.Empty);
				// A folder with no children is painted by DrawItem as its own only leaf, so any
				// point of the box selects it.
				app.TapMap(10, 10);
				using (Graphics g = Graphics.FromImage(new Bitmap(100, 100)))
					app.Form.pbMap_Paint(null, new PaintEventArgs(g, new Rectangle(0, 0, 100, 100)));
				Assert.EndsWith("\\card\\empty", app.Nav.tbCurrentDir.Text);
			}
		}

		// J7 and J10 from the map
		[Fact]
		public void HiddenItemLeavesItsSpaceToTheOthersUntilANewMap()
		{
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);
				app.Form.bListMap_Click(null, EventArgs.Empty);
				long all = Area(app.Map);

				app.TapMap(app.OnMap("video.avi"));
				app.Form.bMapHide_Click(null, EventArgs.Empty);
				Assert.Null(app.OnMap("video.avi"));
				// The hidden size leaves only the map's copy, so the others grow to fill the same
				// box while the folder keeps 135000.
				Assert.Equal(all, Area(app.Map));
				Assert.Equal(135000ul, app.Current.Size);

				app.Write("more.avi", 10000);
				app.Form.bMapRefresh_Click(null, EventArgs.Empty);
				// Refresh rereads the disk and copies the folder again, which brings the hidden
				// file back beside the new one.
				Assert.NotNull(app.OnMap("video.avi"));
				Assert.NotNull(app.OnMap("more.avi"));
				Assert.Equal(all, Area(app.Map));
			}
		}

		// J9 from the map
		[Fact]
		public void DeleteFromTheMapBlanksTheFileThenTheNextMapLeavesItOut()
		{
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);
				app.Form.bListMap_Click(null, EventArgs.Empty);
				Item tool = app.OnMap("tool.exe");
				int x = 0, y = 0, w = 0, h = 0;
				tool.GetRectangle(ref x, ref y, ref w, ref h);
				app.Answer(DialogResult.Yes);

				app.TapMap(tool);
				app.Form.bMapDelete_Click(null, EventArgs.Empty);
				Assert.Equal("Are you sure you want to delete 'tool.exe' ?", app.Messages[0]);
				Assert.False(File.Exists(app.Tree + "/apps/tool.exe"));
				// The deleted file's rectangle is left black until the next map.
				Assert.Equal(Color.FromArgb(255, 0, 0, 0).ToArgb(), app.Nav.MapBitmap.GetPixel(x + w / 2, y + h / 2).ToArgb());
				// 135000 - 15000 = 120000; DeleteFile takes the size off every folder up to the
				// root.
				Assert.Equal(120000ul, app.Current.Size);

				app.Form.bMapList_Click(null, EventArgs.Empty);
				// apps is now 0 bytes, tying with empty, and CompareTo breaks the tie by name.
				Assert.Equal(new[] { "video.avi", "docs", "readonly.doc", ".hidden", "apps", "empty" }, app.Names());
				Assert.Equal("0", app.Nav.lvDirContent.Items[4].SubItems[1].Text);
				app.Form.bListMap_Click(null, EventArgs.Empty);
				// Children of size 0 are skipped when the map is laid out, so apps and its deleted
				// file get no rectangle.
				Assert.Null(app.OnMap("tool.exe"));
			}
		}
	}
}
