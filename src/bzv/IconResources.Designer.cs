using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace bzv
{
	[DebuggerNonUserCode]
	internal class IconResources
	{
		private static ResourceManager resourceMan;
		private static CultureInfo resourceCulture;

		internal IconResources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager manager = new ResourceManager("bzv.IconResources", typeof(IconResources).Assembly);
					resourceMan = manager;
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		private static Bitmap LoadBitmap(string name)
		{
			object obj = ResourceManager.GetObject(name, resourceCulture);
			return (Bitmap)obj;
		}

		internal static Bitmap DirMap32 { get { return LoadBitmap("DirMap32"); } }
		internal static Bitmap dossier12 { get { return LoadBitmap("dossier12"); } }
		internal static Bitmap dossier16 { get { return LoadBitmap("dossier16"); } }
		internal static Bitmap fichier { get { return LoadBitmap("fichier"); } }
		internal static Bitmap fichier12 { get { return LoadBitmap("fichier12"); } }
		internal static Bitmap fichier16 { get { return LoadBitmap("fichier16"); } }
		internal static Bitmap file_del { get { return LoadBitmap("file_del"); } }
		internal static Bitmap file_hide { get { return LoadBitmap("file_hide"); } }
		internal static Bitmap file_info { get { return LoadBitmap("file_info"); } }
		internal static Bitmap GoIn { get { return LoadBitmap("GoIn"); } }
		internal static Bitmap list_view { get { return LoadBitmap("list_view"); } }
		internal static Bitmap loupe_puce { get { return LoadBitmap("loupe_puce"); } }
		internal static Bitmap loupe_sd { get { return LoadBitmap("loupe_sd"); } }
		internal static Bitmap map_view { get { return LoadBitmap("map_view"); } }
		internal static Bitmap options { get { return LoadBitmap("options"); } }
		internal static Bitmap outils { get { return LoadBitmap("outils"); } }
		internal static Bitmap refresh { get { return LoadBitmap("refresh"); } }
		internal static Bitmap separ { get { return LoadBitmap("separ"); } }
		internal static Bitmap up { get { return LoadBitmap("up"); } }
	}
}
