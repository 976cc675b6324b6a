/*
 * Starts the application on Form1 and keeps its display settings as named values under a key in
 * the local-machine hive, reached through the Registry helper. Depth, grid, cushion, brightness,
 * ambient light, focus, light source and height are read once per Settings instance, clamped into
 * range and then cached behind a b_ flag; their setters write through to the registry and refresh
 * the cache. Free space, files in ROM, unit, font and the colour indexes are not cached and are
 * read from the registry on each call. Each access opens the key, or creates it when writing, and
 * closes it once opened.
 */
using System;
using System.Windows.Forms;

using GalleBex;


namespace bzv
{
	static class Program
	{
		/// <summary>
		/// Application.Run blocks while pumping messages until the Form1 instance closes; then Main
		/// returns.
		/// </summary>
		[MTAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}
	}


	/// <summary>
	/// Caches are per instance, so two instances read the registry independently, and a value set
	/// through one is not seen by the other once the other's cache is filled.
	/// </summary>
	public class Settings
	{
		public Settings(String ApplicationName)
		{
			// For an ApplicationName of X the key becomes \SOFTWARE\X\Settings in the
			// local-machine hive.
			registry_key = "\\SOFTWARE\\" + ApplicationName + "\\Settings";

			// All flags start false, so the first Get of each cached setting goes to the registry.
			b_Depth = false;
			b_Cushion = false;
			b_Grid = false;
			b_Brightness = false;
			b_AmbientLight = false;
			b_Focus = false;
			b_LightSource = false;
			b_Height = false;
		}

		//  Depth 

		public int GetDepth()
		{
			// The registry is read only on the first call; a missing value gives d_Depth, and
			// stored values are clamped to 0..100, so 250 becomes 100 and -3 becomes 0.
			if (!b_Depth)
			{
				Depth = GetIntegerParameter(_Depth_);

				if (Depth == Registry.NO_INT_VALUE)
				{
					Depth = d_Depth;
				}
				else if (Depth < 0)
				{
					Depth = 0;
				}
				else if (Depth > 100)
				{
					Depth = 100;
				}

				b_Depth = true;
			}

			return Depth;
		}

		/// <summary>
		/// No clamping here: SetDepth(150) writes 150 and GetDepth then returns 150 from the cache;
		/// only a fresh Settings instance would clamp it to 100 on load.
		/// </summary>
		public void SetDepth(int d)
		{
			SetIntegerParameter(_Depth_, d);
			Depth = d;

			b_Depth = true;
		}

		public bool IsDefaultDepth()
		{
			return (GetDepth() == d_Depth);
		}

		public void ResetDepth()
		{
			SetDepth(d_Depth);
		}

		//  Grid 

		public bool GetGrid()
		{
			// Only the exact strings "true" and "false" are recognised; a missing value gives the
			// default true, while any other text, such as "True" or "1", reads as false.
			if (!b_Grid)
			{
				string s;
				
				s = GetStringParameter(_Grid_);

				if (s == Registry.NO_STRING_VALUE)
				{
					Grid = d_Grid;
				}
				else if (s == _true_)
				{
					Grid = true;
				}
				else if (s == _false_)
				{
					Grid = false;
				}
				else
				{
					Grid = false;
				}

				b_Grid = true;
			}

			return Grid;
		}

		public void SetGrid(bool v)
		{
			// Booleans are stored as the strings "true" or "false" rather than integers, matching
			// what GetGrid parses.
			if (v)
				SetParameter(_Grid_, _true_);
			else
				SetParameter(_Grid_, _false_);

			Grid = v;
			b_Grid = true;
		}

		public bool IsDefaultGrid()
		{
			return (GetGrid() == d_Grid);
		}

		public void ResetGrid()
		{
			SetGrid(d_Grid);
		}

		//  Cushion 

		public bool GetCushion()
		{
			// Same parsing as GetGrid: a missing value gives the default true, and anything other
			// than "true" gives false.
			if (!b_Cushion)
			{
				string s;
				
				s = GetStringParameter(_Cushion_);

				if (s == Registry.NO_STRING_VALUE)
				{
					Cushion = d_Cushion;
				}
				else if (s == _true_)
				{
					Cushion = true;
				}
				else if (s == _false_)
				{
					Cushion = false;
				}
				else
				{
					Cushion = false;
				}

				b_Cushion = true;
			}

			return Cushion;
		}

		public void SetCushion(bool v)
		{
			if (v)
				SetParameter(_Cushion_, _true_);
			else
				SetParameter(_Cushion_, _false_);

			Cushion = v;
			b_Cushion = true;
		}

		public bool IsDefaultCushion()
		{
			return (GetCushion() == d_Cushion);
		}

		public void ResetCushion()
		{
			SetCushion(d_Cushion);
		}

		//  Brightness 

		public double GetBrightness()
		{
			// Stored as an integer percent and turned into a fraction in 0..1: 85 gives 0.85, 120
			// gives 1, and -5 gives 0. Because division is correctly rounded, 85 / 100.0 is the
			// same double as the literal 0.85, so IsDefaultBrightness can compare exactly.
			if (!b_Brightness)
			{
				int i = GetIntegerParameter(_Brightness_);

				if (i == Registry.NO_INT_VALUE)
				{
					Brightness = d_Brightness;
				}
				else if (i < 0)
				{
					Brightness = 0;
				}
				else if (i > 100)
				{
					Brightness = 1;
				}
				else
				{
					Brightness = i / 100.0;
				}

				b_Brightness = true;
			}

			return Brightness;
		}

		public int GetBrightnessPercent()
		{
			// Rounds rather than truncates because the product can land just under a whole number;
			// 0.29 * 100 is 28.999999999999996, which a plain cast would turn into 28.
			return RoundDouble(GetBrightness() * 100.0);
		}

		public void SetBrightness(double d)
		{
			// Only the rounded percent is persisted, so precision finer than 0.01 lasts only in
			// the cache: SetBrightness(0.856) keeps 0.856 here but stores 86, which a new instance
			// reads back as 0.86. Like the other setters, this one does not clamp.
			SetIntegerParameter(_Brightness_, RoundDouble(d * 100.0));
			Brightness = d;

			b_Brightness = true;
		}

		public void SetBrightnessPercent(int v)
		{
			// A percent of 85 becomes 0.85, and SetBrightness rounds it back to 85 for storage.
			SetBrightness(v / 100.0);
		}

		public bool IsDefaultBrightness()
		{
			return (GetBrightness() == d_Brightness);
		}

		public void ResetBrightness()
		{
			SetBrightness(d_Brightness);
		}

		//  AmbientLight 

		public double GetAmbientLight()
		{
			// Same percent scheme as brightness, with the missing value giving 0.15.
			if (!b_AmbientLight)
			{
				int i = GetIntegerParameter(_AmbientLight_);

				if (i == Registry.NO_INT_VALUE)
				{
					AmbientLight = d_AmbientLight;
				}
				else if (i < 0)
				{
					AmbientLight = 0;
				}
				else if (i > 100)
				{
					AmbientLight = 1;
				}
				else
				{
					AmbientLight = i / 100.0;
				}

				b_AmbientLight = true;
			}

			return AmbientLight;
		}

		public int GetAmbientLightPercent()
		{
			return RoundDouble(GetAmbientLight() * 100.0);
		}

		public void SetAmbientLight(double d)
		{
			SetIntegerParameter(_AmbientLight_, RoundDouble(d * 100.0));
			AmbientLight = d;

			b_AmbientLight = true;
		}

		public void SetAmbientLightPercent(int v)
		{
			SetAmbientLight(v / 100.0);
		}

		public bool IsDefaultAmbientLight()
		{
			return (GetAmbientLight() == d_AmbientLight);
		}

		public void ResetAmbientLight()
		{
			SetAmbientLight(d_AmbientLight);
		}

		//  Focus 

		public double GetFocus()
		{
			// Same percent scheme as brightness, with the missing value giving 0.9.
			if (!b_Focus)
			{
				int i = GetIntegerParameter(_Focus_);

				if (i == Registry.NO_INT_VALUE)
				{
					Focus = d_Focus;
				}
				else if (i < 0)
				{
					Focus = 0;
				}
				else if (i > 100)
				{
					Focus = 1;
				}
				else
				{
					Focus = i / 100.0;
				}

				b_Focus = true;
			}

			return Focus;
		}

		public int GetFocusPercent()
		{
			return RoundDouble(GetFocus() * 100.0);
		}

		public void SetFocus(double d)
		{
			SetIntegerParameter(_Focus_, RoundDouble(d * 100.0));
			Focus = d;

			b_Focus = true;
		}

		public void SetFocusPercent(int v)
		{
			SetFocus(v / 100.0);
		}

		public bool IsDefaultFocus()
		{
			return (GetFocus() == d_Focus);
		}

		public void ResetFocus()
		{
			SetFocus(d_Focus);
		}

		//  Light Source 

		public void GetLightSource(ref double dX, ref double dY)
		{
			// X and Y share one flag and are loaded together. Each is stored in hundredths and
			// clamped to -400..400, giving coordinates -4..4, so 150 gives 1.5 and -900 gives -4.
			// A missing coordinate falls back to -1 on its own, whatever the other holds.
			if (!b_LightSource)
			{
				int i = GetIntegerParameter(_LightSourceX_);

				if (i == Registry.NO_INT_VALUE)
				{
					LightSourceX = d_LightSourceX;
				}
				else if (i < -400)
				{
					LightSourceX = -4;
				}
				else if (i > 400)
				{
					LightSourceX = 4;
				}
				else
				{
					LightSourceX = i / 100.0;
				}

				i = GetIntegerParameter(_LightSourceY_);

				if (i == Registry.NO_INT_VALUE)
				{
					LightSourceY = d_LightSourceY;
				}
				else if (i < -400)
				{
					LightSourceY = -4;
				}
				else if (i > 400)
				{
					LightSourceY = 4;
				}
				else
				{
					LightSourceY = i / 100.0;
				}

				b_LightSource = true;
			}

			dX = LightSourceX;
			dY = LightSourceY;
		}

		public void SetLightSource(double dX, double dY)
		{
			// Each coordinate goes through RoundDouble, so -1.0 is stored as -100 and -1.234 as
			// -123; the two writes each open and close the key separately.
			SetIntegerParameter(_LightSourceX_, RoundDouble(dX * 100.0));
			LightSourceX = dX;
			SetIntegerParameter(_LightSourceY_, RoundDouble(dY * 100.0));
			LightSourceY = dY;

			b_LightSource = true;
		}

		public bool IsDefaultLightSource()
		{
			// These locals only serve as ref targets; both coordinates must equal -1 exactly.
			double dX = 0;
			double dY = 0;

			GetLightSource(ref dX, ref dY);

			return ((dX == d_LightSourceX) && (dY == d_LightSourceY));
		}

		public void ResetLightSource()
		{
			SetLightSource(d_LightSourceX, d_LightSourceY);
		}

		//  Height 

		public double GetHeight()
		{
			// Same percent scheme as brightness, with the missing value giving 0.4.
			if (!b_Height)
			{
				int i = GetIntegerParameter(_Height_);

				if (i == Registry.NO_INT_VALUE)
				{
					Height = d_Height;
				}
				else if (i < 0)
				{
					Height = 0;
				}
				else if (i > 100)
				{
					Height = 1;
				}
				else
				{
					Height = i / 100.0;
				}

				b_Height = true;
			}

			return Height;
		}

		public int GetHeightPercent()
		{
			return RoundDouble(GetHeight() * 100.0);
		}

		public void SetHeight(double d)
		{
			SetIntegerParameter(_Height_, RoundDouble(d * 100.0));
			Height = d;

			b_Height = true;
		}

		public void SetHeightPercent(int v)
		{
			SetHeight(v / 100.0);
		}

		public bool IsDefaultHeight()
		{
			return (GetHeight() == d_Height);
		}

		public void ResetHeight()
		{
			SetHeight(d_Height);
		}

		//  Free Space 

		public bool ShowFreeSpace()
		{
			// Not cached, so the registry is read on every call; empty text, or any text other
			// than "true", gives false.
			string s = GetStringParameter(_ShowFreeSpace_);

			if (s == "")
				return false;
			else
			{
				if (s == _true_)
					return true;
				else
					if (s == _false_)
						return false;
					else return false;
			}
		}

		/// <summary>
		/// This setter overload writes straight to the registry, as there is no cache to update.
		/// </summary>
		public void ShowFreeSpace(bool v)
		{
			if (v)
				SetParameter(_ShowFreeSpace_, _true_);
			else
				SetParameter(_ShowFreeSpace_, _false_);
		}

		//  Files in ROM 

		public bool ShowFilesInROM()
		{
			// Same rule as ShowFreeSpace: only "true" gives true, and the value is read on every
			// call.
			string s = GetStringParameter(_ShowFilesInROM_);

			if (s == "")
				return false;
			else
			{
				if (s == _true_)
					return true;
				else
					if (s == _false_)
						return false;
					else return false;
			}
		}

		public void ShowFilesInROM(bool v)
		{
			if (v)
				SetParameter(_ShowFilesInROM_, _true_);
			else
				SetParameter(_ShowFilesInROM_, _false_);
		}

		// Unit

		public string Unit()
		{
			// Only Bytes, KBytes, MBytes and Auto pass through, case-sensitively; empty text or
			// any other text becomes Auto.
			string s = GetStringParameter(_Unit_);

			if (s == "")
				return "Auto";
			else
			{
				if (s == "Bytes")
					return s;
				else if (s == "KBytes")
					return s;
				else if (s == "MBytes")
					return s;
				else if (s == "Auto")
					return s;
				else
					return "Auto";
			}
		}

		public void Unit(string v)
		{
			// Unrecognised input, null included, is stored as Auto, so this method only ever
			// writes one of the four names.
			if (v == "Bytes")
				SetParameter(_Unit_, v);
			else if (v == "KBytes")
				SetParameter(_Unit_, v);
			else if (v == "MBytes")
				SetParameter(_Unit_, v);
			else if (v == "Auto")
				SetParameter(_Unit_, v);
			else
				SetParameter(_Unit_, "Auto");
		}

		//  Font 

		public string Font()
		{
			// Only Small, Medium and Large pass through; anything else, empty included, becomes
			// Medium.
			string s = GetStringParameter(_Font_);

			if (s == "")
				return "Medium";
			else
			{
				if (s == "Small")
					return s;
				else if (s == "Medium")
					return s;
				else if (s == "Large")
					return s;
				else
					return "Medium";
			}
		}

		public void Font(string v)
		{
			// Unrecognised input is stored as Medium.
			if (v == "Small")
				SetParameter(_Font_, v);
			else if (v == "Medium")
				SetParameter(_Font_, v);
			else if (v == "Large")
				SetParameter(_Font_, v);
			else
				SetParameter(_Font_, "Medium");
		}

		//  Color_Selected 

		public int ColorSelected()
		{
			// The stored number indexes AvailableColors.m_lColor, and anything outside 0..Length-1
			// falls back to index 22, so -1 gives 22. Each colour getter below differs only in its
			// value name and its fallback index, which is not itself checked against Length.
			int i = GetIntegerParameter(_Color_Selected_);

			if ((i < 0) || (i >= AvailableColors.m_lColor.Length))
				i = 22;

			return i;
		}

		public void ColorSelected(int index)
		{
			// The index is written unchecked; range checking happens only when it is read back.
			SetIntegerParameter(_Color_Selected_, index);
		}

		//  Color_Folder 

		public int ColorFolder()
		{
			int i = GetIntegerParameter(_Color_Folder_);

			if ((i < 0) || (i >= AvailableColors.m_lColor.Length))
				i = 8;

			return i;
		}

		public void ColorFolder(int index)
		{
			SetIntegerParameter(_Color_Folder_, index);
		}

		//  Color_Application 

		public int ColorApplication()
		{
			int i = GetIntegerParameter(_Color_Application_);

			if ((i < 0) || (i >= AvailableColors.m_lColor.Length))
				i = 16;

			return i;
		}

		public void ColorApplication(int index)
		{
			SetIntegerParameter(_Color_Application_, index);
		}

		//  Color_Image 

		public int ColorImage()
		{
			int i = GetIntegerParameter(_Color_Image_);

			if ((i < 0) || (i >= AvailableColors.m_lColor.Length))
				i = 7;

			return i;
		}

		public void ColorImage(int index)
		{
			SetIntegerParameter(_Color_Image_, index);
		}

		//  Color_Archive 

		public int ColorArchive()
		{
			int i = GetIntegerParameter(_Color_Archive_);

			if ((i < 0) || (i >= AvailableColors.m_lColor.Length))
				i = 6;

			return i;
		}

		public void ColorArchive(int index)
		{
			SetIntegerParameter(_Color_Archive_, index);
		}

		//  Color_Office 

		public int ColorOffice()
		{
			int i = GetIntegerParameter(_Color_Office_);

			if ((i < 0) || (i >= AvailableColors.m_lColor.Length))
				i = 25;

			return i;
		}

		public void ColorOffice(int index)
		{
			SetIntegerParameter(_Color_Office_, index);
		}

		//  Color_Multimedia 

		public int ColorMultimedia()
		{
			int i = GetIntegerParameter(_Color_Multimedia_);

			if ((i < 0) || (i >= AvailableColors.m_lColor.Length))
				i = 23;

			return i;
		}

		public void ColorMultimedia(int index)
		{
			SetIntegerParameter(_Color_Multimedia_, index);
		}

		//  Color_Other 

		public int ColorOther()
		{
			int i = GetIntegerParameter(_Color_Other_);

			if ((i < 0) || (i >= AvailableColors.m_lColor.Length))
				i = 38;

			return i;
		}

		public void ColorOther(int index)
		{
			SetIntegerParameter(_Color_Other_, index);
		}

		//  Utility

		private int RoundDouble(double d)
		{
			// Rounds half away from zero: 2.5 gives 3, -2.5 gives -3 (a sign of -1 times
			// (int)3.0), and 84.4 gives 84. The int cast truncates toward zero, which is why the
			// absolute value is rounded and the sign applied afterwards.
			return Math.Sign(d) * (int)(Math.Abs(d) + 0.5);
		}

		/// <summary>
		/// Opens the settings key and creates it when the open returns 0, then writes and closes,
		/// so each setter call is a full open, write and close cycle.
		/// </summary>
		private void SetParameter(string pn, string pv)
		{
			uint k;

			k = Registry.OpenKey(Registry.RegistryHive.LocalMachine, registry_key);  // default key

			if (k == 0)
				k = Registry.CreateKey(Registry.RegistryHive.LocalMachine, registry_key);

			Registry.WriteString(k, pn, pv);

			Registry.CloseKey(k);
		}

		private void SetIntegerParameter(string pn, int pv)
		{
			uint k;

			k = Registry.OpenKey(Registry.RegistryHive.LocalMachine, registry_key);  // default key

			if (k == 0)
				k = Registry.CreateKey(Registry.RegistryHive.LocalMachine, registry_key);

			Registry.WriteInt(k, pn, pv);

			Registry.CloseKey(k);
		}

		/// <summary>
		/// If the key cannot be opened, this returns the Registry.NO_STRING_VALUE sentinel that the
		/// cached getters test to pick their defaults; no handle is open then, so none is closed.
		/// </summary>
		private string GetStringParameter(string pn)
		{
			uint k;
			string s;

			k = Registry.OpenKey(Registry.RegistryHive.LocalMachine, registry_key);  // default key

			if (k == 0)
				return Registry.NO_STRING_VALUE;

			s = Registry.ReadString(k, pn);

			Registry.CloseKey(k);

			return s;
		}

		/// <summary>
		/// Integer counterpart, which returns Registry.NO_INT_VALUE when the key cannot be opened.
		/// </summary>
		private int GetIntegerParameter(string pn)
		{
			uint k;
			int i;

			k = Registry.OpenKey(Registry.RegistryHive.LocalMachine, registry_key);  // default key

			if (k == 0)
				return Registry.NO_INT_VALUE;

			i = Registry.ReadInt(k, pn);

			Registry.CloseKey(k);

			return i;
		}

		private string registry_key;

		/// <summary>
		/// Cached values, each valid only while its b_ flag below is true.
		/// </summary>
		private int Depth;
		private bool Cushion;
		private bool Grid;
		private double Brightness;
		private double AmbientLight;
		private double Focus;
		private double LightSourceX, LightSourceY;
		private double Height;

		/// <summary>
		/// Set on first load or by any Set call and never cleared, so changes that later reach the
		/// registry from elsewhere are not seen by this instance.
		/// </summary>
		private bool b_Depth;
		private bool b_Cushion;
		private bool b_Grid;
		private bool b_Brightness;
		private bool b_AmbientLight;
		private bool b_Focus;
		private bool b_LightSource;
		private bool b_Height;

		private static string _true_ = "true";
		private static string _false_ = "false";

		/// <summary>
		/// These are used when a value is missing and by the Reset and IsDefault methods; the
		/// doubles are fractions, not percents.
		/// </summary>
		private static int d_Depth = 0;   // Depth default value!
		private static bool d_Cushion = true;   // Cushion default value!
		private static bool d_Grid = true;   // Grid default value!
		private static double d_Brightness = 0.85;   // Brightness default value!
		private static double d_AmbientLight = 0.15;   // AmbientLight default value!
		private static double d_Focus = 0.9;   // Focus default value!
		private static double d_LightSourceX = -1.0, d_LightSourceY = -1.0;   // LightSource default values!
		private static double d_Height = 0.4;   // Height default value!

		/// <summary>
		/// Registry value names under registry_key; renaming one leaves values already stored under
		/// the old name unread.
		/// </summary>
		private static string _Depth_ = "Depth";
		private static string _Grid_ = "Grid";
		private static string _Cushion_ = "Cushion";
		private static string _Brightness_ = "Brigthness";
		private static string _AmbientLight_ = "AmbientLight";
		private static string _Focus_ = "Focus";
		private static string _LightSourceX_ = "LightSourceX";
		private static string _LightSourceY_ = "LightSourceY";
		private static string _Height_ = "Height";
		private static string _ShowFreeSpace_ = "ShowFreeSpace";
		private static string _ShowFilesInROM_ = "ShowFilesInROM";

		private static string _Unit_ = "Unit";

		private static string _Font_ = "Font";

		private static string _Color_Selected_ = "Color_Selected";
		private static string _Color_Folder_ = "Color_Folder";
		private static string _Color_Application_ = "Color_Application";
		private static string _Color_Image_ = "Color_Image";
		private static string _Color_Archive_ = "Color_Archive";
		private static string _Color_Office_ = "Color_Office";
		private static string _Color_Multimedia_ = "Color_Multimedia";
		private static string _Color_Other_ = "Color_Other";
	}
}
