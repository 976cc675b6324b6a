using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace bzv.Tests
{
	/// <summary>
	/// The program's own Form1, shown as Program.Main shows it, with a registry of its own and a
	/// test tree that it browses as a storage card:
	///   video.avi 60000, docs\ (report.txt 30000, deep\ (photo.jpg 20000, deeper\ x.zip 5000)),
	///   apps\ tool.exe 15000, readonly.doc 4000 (read-only), .hidden 1000, rom.dll 2000 (in ROM),
	///   empty\, link (a link to docs).
	/// </summary>
	public class App : IDisposable
	{
		public Form1 Form;
		public string Top;
		public string Tree;
		public ArrayList Messages = new ArrayList();
		private ArrayList answered = new ArrayList();
		private Timer timer;

		public App()
		{
			Top = Path.Combine(Path.GetTempPath(), "bzv-" + Guid.NewGuid().ToString("N"));
			Tree = Top + "/card";
			Environment.SetEnvironmentVariable("COREDLL_REGISTRY", Top + "/registry");
			Write("video.avi", 60000);
			Write("docs/report.txt", 30000);
			Write("docs/deep/photo.jpg", 20000);
			Write("docs/deep/deeper/x.zip", 5000);
			Write("apps/tool.exe", 15000);
			Write("readonly.doc", 4000);
			File.SetAttributes(Tree + "/readonly.doc", FileAttributes.ReadOnly);
			Write(".hidden", 1000);
			Write("rom.dll", 2000);
			Run("chattr", "+i " + Tree + "/rom.dll");
			Directory.CreateDirectory(Tree + "/empty");
			Run("ln", "-s " + Tree + "/docs " + Tree + "/link");

			Form = new Form1();
			Form.Show();
			Application.DoEvents();
		}

		public void Write(string name, int size)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Tree + "/" + name));
			File.WriteAllBytes(Tree + "/" + name, new byte[size]);
		}

		public static void Run(string program, string arguments)
		{
			Process p = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
			p.WaitForExit();
		}

		public static object Get(object o, string field)
		{
			return Find(o, field).GetValue(o);
		}

		public static void Set(object o, string field, object value)
		{
			Find(o, field).SetValue(o, value);
		}

		static FieldInfo Find(object o, string field)
		{
			return o.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
		}

		public static void Call(object o, string method, params object[] arguments)
		{
			o.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, arguments);
		}

		public pNav Nav { get { return (pNav)Get(Form, "panelNav"); } }
		public pOptions Options { get { return (pOptions)Get(Form, "panelOptions"); } }
		public CFolder Current { get { return (CFolder)Get(Form, "_current"); } }
		public Settings Settings { get { return (Settings)Get(Form, "settings"); } }
		public ArrayList List { get { return (ArrayList)Get(Form, "all"); } }
		public ArrayList Map { get { return (ArrayList)Get(Form, "alm"); } }

		/// <summary>
		/// Taps the start screen's row of a storage card whose folder is path.
		/// </summary>
		public void BrowseCard(string path)
		{
			pInitial start = (pInitial)Get(Form, "panelInitial");
			PicturedButton b = new PicturedButton(null);
			start.lTempDI.Add(new DirectoryInfo(path));
			start.lbTemp.Add(b);
			Form.b_Click(b, EventArgs.Empty);
		}

		/// <summary>
		/// Selects the list's row named name, as a tap does.
		/// </summary>
		public void Tap(string name)
		{
			foreach (ListViewItem i in Nav.lvDirContent.Items)
				i.Selected = (i.Text == name);
			Form.lvDirContent_SelectedIndexChanged(null, EventArgs.Empty);
		}

		public string[] Names()
		{
			string[] names = new string[List.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = ((Item)List[i]).ShortName;
			return names;
		}

		/// <summary>
		/// The map's item named name.
		/// </summary>
		public Item OnMap(string name)
		{
			foreach (Item i in Map)
			{
				if (i.ShortName == name)
					return i;
			}
			return null;
		}

		/// <summary>
		/// Taps the middle of an item of the map.
		/// </summary>
		public void TapMap(Item item)
		{
			int x = 0, y = 0, w = 0, h = 0;
			item.GetRectangle(ref x, ref y, ref w, ref h);
			TapMap(x + w / 2, y + h / 2);
		}

		public void TapMap(int x, int y)
		{
			Form.pbMap_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		/// <summary>
		/// From now on, each message box is answered with answer and its text kept in Messages.
		/// </summary>
		public void Answer(DialogResult answer)
		{
			if (timer != null)
				timer.Dispose();
			timer = new Timer();
			timer.Interval = 20;
			timer.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
				{
					if (f.GetType().Name == "MessageBoxForm" && !answered.Contains(f))
					{
						answered.Add(f);
						Messages.Add(Get(f, "msgbox_text"));
						f.DialogResult = answer;
					}
				}
			};
			timer.Start();
		}

		/// <summary>
		/// The window's close button, which is the device's OK.
		/// </summary>
		public void CloseWindow()
		{
			Form.Close();
			Application.DoEvents();
		}

		public void Dispose()
		{
			if (timer != null)
				timer.Dispose();
			if (!Form.IsDisposed)
				Form.Dispose();
			Run("chattr", "-R -i " + Top);
			Run("rm", "-rf " + Top);
		}
	}
}
