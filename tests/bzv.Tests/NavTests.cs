/*
 * Drives Form1's list view over the test card and the device root, covering order, entering
 * folders, file info, delete and refresh. The sizes checked follow from the App's tree, and each
 * test gets a fresh App and tree.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace bzv.Tests
{
	public class NavTests
	{
		// J2
		[Fact]
		public void BuiltInMemoryListsTheRootLargestFirstWithoutTheCards()
		{
			using (App app = new App())
			{
				app.Form.bInternal_Click(null, EventArgs.Empty);

				// The root shows as "\." and has no folder above it, so Up is disabled.
				Assert.Equal("\\.", app.Nav.tbCurrentDir.Text);
				Assert.False(((MenuItem)App.Get(app.Form, "miUp")).Enabled);
				Assert.Contains("usr", app.Names());
				// Storage cards are folders flagged temporary, which CFolder.Read skips.
				foreach (DirectoryInfo card in FilesAndFoldersServices.GetStorageCards())
					Assert.DoesNotContain(card.Name, app.Names());
				// CItem.CompareTo sorts children largest first.
				for (int i = 1; i < app.List.Count; i++)
					Assert.True(((Item)app.List[i - 1]).Size >= ((Item)app.List[i]).Size);
				Assert.Equal(app.List.Count, app.Nav.lvDirContent.Items.Count);
			}
		}

		// J3
		[Fact]
		public void CardListsItsContentOrSaysItIsGone()
		{
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);

				// no ROM file, no link, largest first
				Assert.Equal(new[] { "video.avi", "docs", "apps", "readonly.doc", ".hidden", "empty" }, app.Names());
				// The docs row is 30000 + 20000 + 5000 = 55000 bytes, and 55000 / 1024 = 53.7 KB.
				Assert.Equal("53.7 KB", app.Nav.lvDirContent.Items[1].SubItems[1].Text);
				// empty comes last at size 0, and its size shows as a bare "0".
				Assert.Equal("0", app.Nav.lvDirContent.Items[5].SubItems[1].Text);
				// FullName turns "/" into "\", so a tree at /tmp/x/card reads \tmp\x\card\.
				Assert.Equal("\\" + app.Tree.Substring(1).Replace('/', '\\') + "\\.", app.Nav.tbCurrentDir.Text);

				app.Answer(DialogResult.OK);
				// A folder that isn't on disk, with its message box answered OK.
				app.BrowseCard(app.Top + "/removed");
				Assert.Equal("Cannot access storage\nDid you remove it ?", app.Messages[0]);
			}
		}

		// J4
		[Fact]
		public void TapEntersAFolderOrSelectsAFileAndUpGoesBack()
		{
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);
				// Kept so the test can check that Up returns to this same object rather than a
				// reread copy.
				CFolder root = app.Current;

				app.Tap("docs");
				Assert.Equal("docs", app.Current.ShortName);
				Assert.EndsWith("\\card\\docs\\.", app.Nav.tbCurrentDir.Text);
				Assert.True(((MenuItem)App.Get(app.Form, "miUp")).Enabled);

				bool told = false;
				// Catches the enabling as it happens, not only the final state.
				app.Nav.bListInfo.EnabledChanged += delegate { told = true; };
				app.Tap("report.txt");
				Assert.EndsWith("\\card\\docs\\.\\report.txt", app.Nav.tbCurrentDir.Text);
				Assert.True(app.Nav.bListInfo.Enabled);
				Assert.True(told);
				Assert.True(app.Nav.bListDelete.Enabled);

				App.Call(app.Form, "miUp_Click", null, EventArgs.Empty);
				Assert.Same(root, app.Current);
				Assert.False(((MenuItem)App.Get(app.Form, "miUp")).Enabled);
				Assert.Equal("video.avi", app.Names()[0]);
			}
		}

		// J8, from the list and from the map
		[Fact]
		public void FileInfoShowsTypeSizeAndAttributesThenCloseGoesBack()
		{
			using (App app = new App())
			{
				// A registry under Top, which App names through COREDLL_REGISTRY, maps .doc to
				// docfile and docfile to "Word Document".
				Directory.CreateDirectory(app.Top + "/registry/HKEY_CLASSES_ROOT/.doc");
				File.WriteAllText(app.Top + "/registry/HKEY_CLASSES_ROOT/.doc/@", "1\ndocfile");
				Directory.CreateDirectory(app.Top + "/registry/HKEY_CLASSES_ROOT/docfile");
				File.WriteAllText(app.Top + "/registry/HKEY_CLASSES_ROOT/docfile/@", "1\nWord Document");
				app.BrowseCard(app.Tree);
				pFileInfo info = (pFileInfo)App.Get(app.Form, "panelFileInfo");

				app.Tap("readonly.doc");
				app.Form.bListInfo_Click(null, EventArgs.Empty);
				Assert.True(info.Visible);
				Assert.Equal("readonly.doc", ((Label)App.Get(info, "lblValFileName")).Text);
				Assert.Equal("Word Document", ((Label)App.Get(info, "lblValType")).Text);
				// 4000 / 1024 = 3.9 KB, followed by the exact byte count.
				Assert.Equal("3.9 KB (4000 bytes)", ((Label)App.Get(info, "lblValSize")).Text);
				Assert.True(((CheckBox)App.Get(info, "cbReadOnly")).Checked);
				Assert.False(((CheckBox)App.Get(info, "cbROM")).Checked);
				app.CloseWindow();
				Assert.False(info.Visible);
				Assert.True(app.Nav.Visible);

				// rom.dll is listed only once ShowFilesInROM is set and the folder is read again.
				app.Settings.ShowFilesInROM(true);
				app.Form.bListRefresh_Click(null, EventArgs.Empty);
				app.Form.bListMap_Click(null, EventArgs.Empty);
				app.TapMap(app.OnMap("rom.dll"));
				// Delete stays off for a file in ROM.
				Assert.False(app.Nav.bMapDelete.Enabled);
				app.Form.bMapInfo_Click(null, EventArgs.Empty);
				Assert.Equal("rom.dll", ((Label)App.Get(info, "lblValFileName")).Text);
				Assert.True(((CheckBox)App.Get(info, "cbROM")).Checked);
				// .dll has no registry entry, so the type is blank.
				Assert.Equal("", ((Label)App.Get(info, "lblValType")).Text);
			}
		}

		// J9 from the list
		[Fact]
		public void DeleteAsksThenRemovesTheFileAndItsSizeOrSaysItCouldNot()
		{
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);
				CFolder root = app.Current;
				app.Answer(DialogResult.Yes);

				app.Tap("readonly.doc");
				app.Form.bListDelete_Click(null, EventArgs.Empty);
				Assert.Equal("Are you sure you want to delete READ-ONLY file 'readonly.doc' ?", app.Messages[0]);
				Assert.False(File.Exists(app.Tree + "/readonly.doc"));
				Assert.DoesNotContain("readonly.doc", app.Names());
				Assert.Equal(5, app.Nav.lvDirContent.Items.Count);
				// 135000 - 4000 = 131000.
				Assert.Equal(131000ul, root.Size);

				app.Tap("docs");
				// chattr +i makes docs immutable, so removing a file inside it fails.
				App.Run("chattr", "+i " + app.Tree + "/docs");		// the disk refuses
				app.Tap("report.txt");
				app.Form.bListDelete_Click(null, EventArgs.Empty);
				Assert.Equal("Are you sure you want to delete 'report.txt' ?", app.Messages[1]);
				Assert.Equal("Could not delete file 'report.txt'", app.Messages[2]);
				Assert.Contains("report.txt", app.Names());
				// A failed delete leaves the list and the sizes as they were.
				Assert.Equal(131000ul, root.Size);
			}
		}

		// J10 from the list
		[Fact]
		public void RefreshRereadsTheDiskAndWalksUpWhenTheFolderIsGone()
		{
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);
				CFolder root = app.Current;
				app.Tap("docs");
				app.Tap("deep");
				app.Write("docs/deep/new.txt", 100000);
				app.Form.bListRefresh_Click(null, EventArgs.Empty);
				// new.txt, at 100000 bytes, now leads deep.
				Assert.Equal("new.txt", app.Names()[0]);
				// 135000 + 100000; Reset adds the change to each folder above.
				Assert.Equal(235000ul, root.Size);
				// docs grew to 155000 and passes video.avi's 60000, since Reset re-sorts each
				// parent.
				Assert.Equal("docs", root.GetChild(0).ShortName);

				Directory.Delete(app.Tree + "/docs/deep", true);
				// deep is gone, so the refresh walks up to docs.
				app.Form.bListRefresh_Click(null, EventArgs.Empty);
				Assert.Equal("docs", app.Current.ShortName);
				Assert.Equal(new[] { "report.txt" }, app.Names());
				App.Call(app.Form, "miUp_Click", null, EventArgs.Empty);
				Assert.Same(root, app.Current);
				// docs is back to 30000, so the root holds 60000 + 30000 + 15000 + 4000 + 1000 =
				// 110000.
				Assert.Equal(110000ul, root.Size);

				app.Answer(DialogResult.OK);
				// rom.dll must lose its immutable flag, or the tree can't be deleted.
				App.Run("chattr", "-i " + app.Tree + "/rom.dll");
				Directory.Delete(app.Tree, true);
				app.Form.bListRefresh_Click(null, EventArgs.Empty);
				// With the card's own folder gone, there is nothing left to walk up to.
				Assert.Equal("Cannot access storage\nExiting...", app.Messages[0]);
			}
		}
	}
}
