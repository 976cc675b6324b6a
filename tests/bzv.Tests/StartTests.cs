/*
 * Checks the start screen, the saving of options through the registry, both ways to exit, and the
 * key hashing helpers. The registry tests write under app.Top/registry: a key is a folder and a
 * value is a file inside it. Each test works in its own App, disposed at the end of its block.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using GalleBex;
using Xunit;

namespace bzv.Tests
{
	public class StartTests
	{
		// J1
		[Fact]
		public void StartScreenShowsBuiltInMemoryAndEachCardOrStars()
		{
			using (App app = new App())
			{
				pInitial start = (pInitial)App.Get(app.Form, "panelInitial");
				DriveInfo drive = new DriveInfo("/");
				// The built-in size must be the total size of the root drive, formatted with the
				// same helper and settings.
				Assert.Equal("Size: " + FormatingServices.SizeToDisplay(app.Settings, (ulong)drive.TotalSize),
					((Label)App.Get(start, "lInternalSize")).Text);
				Assert.StartsWith("Free: ", ((Label)App.Get(start, "lInternalFree")).Text);

				// The screen has one label per storage card, in the order GetStorageCards returns
				// them.
				ArrayList cards = FilesAndFoldersServices.GetStorageCards();
				Assert.NotEmpty(cards);
				Assert.Equal(cards.Count, start.lbTemp.Count);
				ArrayList labels = (ArrayList)App.Get(start, "llTemp");
				for (int i = 0; i < cards.Count; i++)
					Assert.Equal(((DirectoryInfo)cards[i]).Name, ((Label)labels[i]).Text);

				// Swapping the first card for a missing folder makes DisplaySizes show "***" for
				// its size.
				start.lTempDI[0] = new DirectoryInfo(app.Top + "/gone");
				start.DisplaySizes();
				Assert.Equal("***", ((Label)((ArrayList)App.Get(start, "llTempSize"))[0]).Text);
			}
		}

		// J15
		[Fact]
		public void OptionsAreKeptInTheRegistryForTheNextStart()
		{
			using (App app = new App())
			{
				app.Form.bOptions_Click(null, EventArgs.Empty);
				((ComboBox)App.Get(app.Options, "cbUnit")).SelectedItem = "KBytes";
				((NumericUpDown)App.Get(app.Options, "nudDepth")).Value = 3;
				app.Options.bColorOther.Value = 12;
				app.CloseWindow();

				// Constructing Settings under the same name reads back what the options window
				// saved when it closed.
				Settings next = new Settings(app.Form.Text);		// the name Form1 keeps them under
				Assert.Equal("KBytes", next.Unit());
				Assert.Equal(3, next.GetDepth());
				Assert.Equal(12, next.ColorOther());
				Assert.Equal(0.85, next.GetBrightness());		// never set: the default
			}
		}

		// J15: the registry as the README says to edit it by hand
		[Fact]
		public void RegistryReadsHandWrittenValuesAndAnswersMissingOnes()
		{
			using (App app = new App())
			{
				Directory.CreateDirectory(app.Top + "/registry/HKEY_CLASSES_ROOT/txtfile");
				// The file named "@" holds the key's unnamed default value, which is read with an
				// empty name.
				File.WriteAllText(app.Top + "/registry/HKEY_CLASSES_ROOT/txtfile/@", "1\nText Document");

				uint k = Registry.OpenKey(Registry.RegistryHive.ClassesRoot, "txtfile");
				Assert.NotEqual(0u, k);
				Assert.Equal("Text Document", Registry.ReadString(k, ""));
				// Missing values give back the NO_STRING_VALUE and NO_INT_VALUE sentinels, and a
				// missing key opens as handle 0.
				Assert.Equal(Registry.NO_STRING_VALUE, Registry.ReadString(k, "missing"));
				Assert.Equal(Registry.NO_INT_VALUE, Registry.ReadInt(k, "missing"));
				Registry.CloseKey(k);
				Assert.Equal(0u, Registry.OpenKey(Registry.RegistryHive.ClassesRoot, ".none"));

				// A key created with a leading backslash is opened without one, and a negative int
				// and a non-ASCII string round-trip through it.
				k = Registry.CreateKey(Registry.RegistryHive.CurrentUser, "\\A\\B");
				Registry.WriteInt(k, "n", -7);
				Registry.WriteString(k, "s", "é");
				Registry.CloseKey(k);
				k = Registry.OpenKey(Registry.RegistryHive.CurrentUser, "A\\B");
				Assert.Equal(-7, Registry.ReadInt(k, "n"));
				Assert.Equal("é", Registry.ReadString(k, "s"));
				Registry.CloseKey(k);
			}
		}

		// J16
		[Fact]
		public void ExitEndsTheProgramFromTheStartAndBrowseScreens()
		{
			using (App app = new App())
			{
				// Exit on the start screen disposes the form; closing the window while browsing
				// does the same.
				App.Call(app.Form, "miExit_Click", null, EventArgs.Empty);
				Assert.True(app.Form.IsDisposed);
			}
			using (App app = new App())
			{
				app.BrowseCard(app.Tree);
				app.CloseWindow();
				Assert.True(app.Form.IsDisposed);
			}
		}

		// J17
		[Fact]
		public void KeyHasherAsWritten()
		{
			// "abc": 7 * (97 + 98 + 99) + 487 = 2545, "02545" xored with the key, in hex
			Assert.Equal("687d676b7e", KeyHasher.ComputeHashKey("ABC"));
			// Decoding the hash of "abc" gives back the number before the xor, padded to five
			// digits with a leading zero.
			Assert.Equal("02545", HexXorCodec.DecodeHex(KeyHasher.ComputeHashKey("abc")));
			// Encoding and then decoding returns the original text.
			Assert.Equal("secret words", HexXorCodec.DecodeHex(HexXorCodec.EncodeHex("secret words")));
		}
	}
}
