/*
 * Builds a hidden panel that shows details about one file: icon, name, type, folder, size, three
 * timestamps and five attribute boxes. Build creates and places the child controls once.
 * SetFileAttributes then fills them from a FileInfo, so Build must run first or the controls are
 * still null. The file type is looked up in ClassesRoot through two registry keys. The ROM flag
 * comes from a native call, while the other attributes come from FileInfo.Attributes. The
 * StackablePanel methods only forward to the inherited Control.Show and Hide.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;



namespace bzv

{

	public class pFileInfo : Panel, GalleBex.StackablePanel
	{
	
		/// <summary>
		/// Native attribute read used only by SetFileAttributes, which masks the result with
		/// FILE_ATTRIBUTE_INROM to set the ROM box.
		/// </summary>
		[DllImport ("coredll", SetLastError=true)]
		static extern uint GetFileAttributes (string lpFileName);
		const int FILE_ATTRIBUTE_INROM = 0x40;

		/// <summary>
		/// Set by the first Build call so that later calls return at once instead of creating a
		/// second set of controls.
		/// </summary>
		private bool built;
		private ResourceManager resources;
		private Settings settings;

		private PictureBox pbIcon;
		private Label lblValFileName;
		private Panel pSepar1;
		private Label lblType;
		private Label lblValType;
		private Label lblPath;
		private Label lblValPath;
		private Label lblSize;
		private Label lblValSize;
		private Panel pSepar2;
		private Label lblCreated;
		private Label lblValCreated;
		private Label lblModified;
		private Label lblValModified;
		private Label lblAccessed;
		private Label lblValAccessed;
		private Panel pSepar3;
		private Label lblAttributes;
		private CheckBox cbReadOnly;
		private CheckBox cbArchive;
		private CheckBox cbROM;
		private CheckBox cbHidden;
		private CheckBox cbSystem;

		/// <summary>
		/// Supplies the hires scale, the shared fonts and the panel size, and is used to create the
		/// Graphics that measures text.
		/// </summary>
		private Form1 parent;

		
		public pFileInfo(Form1 p, ResourceManager r, Settings s)
		{
			built = false;

			parent = p;
			resources = r;
			settings = s;
		}


		/// <summary>
		/// Every position is written in base units and multiplied by hires. The layout is an icon
		/// and bold name row, separators at y 24, 78 and 132, label and value rows every 16 units,
		/// and two columns of attribute boxes.
		/// </summary>
		public void Build()

		{

         if (built) return;

			built = true;


			pbIcon = new PictureBox ();
			lblValFileName = new Label ();
			pSepar1 = new Panel ();
			lblType = new Label ();
			lblValType = new Label ();
			lblPath = new Label ();
			lblValPath = new Label ();
			lblSize = new Label ();
			lblValSize = new Label ();
			pSepar2 = new Panel ();
			lblCreated = new Label ();
			lblValCreated = new Label ();
			lblModified = new Label ();
			lblValModified = new Label ();
			lblAccessed = new Label ();
			lblValAccessed = new Label ();
			pSepar3 = new Panel ();
			lblAttributes = new Label ();
			cbReadOnly = new CheckBox ();
			cbArchive = new CheckBox ();
			cbROM = new CheckBox ();
			cbHidden = new CheckBox ();
			cbSystem = new CheckBox ();

			// Scale factor for all bounds below; with hires 2 the type caption becomes a rectangle
			// at (16, 56) sized 112 by 32.
			int hires = parent.hires;

			Size = parent.Size;
			// Starts hidden; it appears only when shown through the stack interface.
			Visible = false;
         Parent = parent;

			pbIcon.Bounds =  new Rectangle (40*hires, 4*hires, 16*hires, 16*hires);
			pbIcon.Image = (Image)resources.GetObject ("fichier");
			pbIcon.Parent = this;

			lblValFileName.Bounds = new Rectangle (64*hires, 8*hires, 176*hires, 16*hires);
			lblValFileName.Font = new Font ("Microsoft Sans Serif",8.25f,FontStyle.Bold);
			lblValFileName.Parent = this;

			pSepar1.Bounds = new Rectangle (0, 24*hires, 240*hires, 1*hires);
			pSepar1.BackColor = Color.Black;
			pSepar1.Parent = this;

			lblType.Bounds =  new Rectangle (8*hires, 28*hires, 56*hires, 16*hires);
			lblType.Font = parent.Font_825F_Regular;
			lblType.ForeColor = SystemColors.ActiveCaption;
			lblType.Text = "Type :";
			lblType.TextAlign = ContentAlignment.TopRight;
			lblType.Parent = this;

			lblValType.Bounds = new Rectangle (64*hires, 28*hires, 176*hires, 16*hires);
			lblValType.Font = parent.Font_825F_Regular;
			lblValType.Parent = this;

			lblPath.Bounds = new Rectangle (8*hires, 44*hires, 56*hires, 16*hires);
			lblPath.Font = parent.Font_825F_Regular;
			lblPath.ForeColor = SystemColors.ActiveCaption;
			lblPath.Text = "Path :";
			lblPath.TextAlign = ContentAlignment.TopRight;
			lblPath.Parent = this;

			lblValPath.Bounds = new Rectangle (64*hires, 44*hires, 176*hires, 16*hires);
			lblValPath.Font = parent.Font_825F_Regular;
			lblValPath.Parent = this;

			lblSize.Bounds = new Rectangle (8*hires, 60*hires, 56*hires, 16*hires);
			lblSize.Font = parent.Font_825F_Regular;
			lblSize.ForeColor = SystemColors.ActiveCaption;
			lblSize.Text = "Size :";
			lblSize.TextAlign = ContentAlignment.TopRight;
			lblSize.Parent = this;

			lblValSize.Bounds = new Rectangle (64*hires, 60*hires, 176*hires, 16*hires);
			lblValSize.Font = parent.Font_825F_Regular;
			lblValSize.Parent = this;

			pSepar2.Bounds = new Rectangle (0, 78*hires, 240*hires, 1*hires);
			pSepar2.BackColor = Color.Black;
			pSepar2.Parent = this;

			lblCreated.Bounds = new Rectangle (8*hires, 82*hires, 56*hires, 16*hires);
			lblCreated.Font = parent.Font_825F_Regular;
			lblCreated.ForeColor = SystemColors.ActiveCaption;
			lblCreated.Text = "Created :";
			lblCreated.TextAlign = ContentAlignment.TopRight;
			lblCreated.Parent = this;

			lblValCreated.Bounds = new Rectangle (64*hires, 82*hires, 176*hires, 16*hires);
			lblValCreated.Font = parent.Font_825F_Regular;
			lblValCreated.Parent = this;

			lblModified.Bounds = new Rectangle (8*hires, 98*hires, 56*hires, 16*hires);
			lblModified.Font = parent.Font_825F_Regular;
			lblModified.ForeColor = SystemColors.ActiveCaption;
			lblModified.Text = "Modified :";
			lblModified.TextAlign = ContentAlignment.TopRight;
			lblModified.Parent = this;

			lblValModified.Bounds = new Rectangle (64*hires, 98*hires, 176*hires, 16*hires);
			lblValModified.Font = parent.Font_825F_Regular;
			lblValModified.Parent = this;

			lblAccessed.Bounds = new Rectangle (8*hires, 114*hires, 56*hires, 16*hires);
			lblAccessed.Font = parent.Font_825F_Regular;
			lblAccessed.ForeColor = SystemColors.ActiveCaption;
			lblAccessed.Text = "Accessed :";
			lblAccessed.TextAlign = ContentAlignment.TopRight;
			lblAccessed.Parent = this;

			lblValAccessed.Bounds = new Rectangle (64*hires, 114*hires, 176*hires, 16*hires);
			lblValAccessed.Font = parent.Font_825F_Regular;
			lblValAccessed.Parent = this;

			pSepar3.Bounds = new Rectangle (0, 132*hires, 240*hires, 1*hires);
			pSepar3.BackColor = Color.Black;
			pSepar3.Parent = this;

			lblAttributes.Bounds = new Rectangle (8*hires, 136*hires, 56*hires, 16*hires);
			lblAttributes.Font = parent.Font_825F_Regular;
			lblAttributes.ForeColor = SystemColors.ActiveCaption;
			lblAttributes.Text = "Attributes :";
			lblAttributes.TextAlign = ContentAlignment.TopRight;
			lblAttributes.Parent = this;

			cbReadOnly.Bounds = new Rectangle (64*hires, 136*hires, 80*hires, 16*hires);
			cbReadOnly.Font = parent.Font_825F_Regular;
			cbReadOnly.Text = "Read-only";
			// Disabled so the user cannot toggle them; the boxes only reflect the file's
			// attributes.
			cbReadOnly.Enabled = false;
			cbReadOnly.Parent = this;

			cbArchive.Bounds = new Rectangle (64*hires, 152*hires, 80*hires, 16*hires);
			cbArchive.Font = parent.Font_825F_Regular;
			cbArchive.Text = "Archive";
			cbArchive.Enabled = false;
			cbArchive.Parent = this;

			cbROM.Bounds = new Rectangle (64*hires, 168*hires, 80*hires, 16*hires);
			cbROM.Font = parent.Font_825F_Regular;
			cbROM.Text = "ROM";
			cbROM.Enabled = false;
			cbROM.Parent = this;

			cbHidden.Bounds = new Rectangle (152*hires, 136*hires, 80*hires, 16*hires);
			cbHidden.Font = parent.Font_825F_Regular;
			cbHidden.Text = "Hidden";
			cbHidden.Enabled = false;
			cbHidden.Parent = this;

			cbSystem.Bounds = new Rectangle (152*hires, 152*hires, 80*hires, 16*hires);
			cbSystem.Font = parent.Font_825F_Regular;
			cbSystem.Text = "System";
			cbSystem.Enabled = false;
			cbSystem.Parent = this;
		}

		/// <summary>
		/// Overwrites every value label and box from fi, so the same panel can be reused for each
		/// file displayed.
		/// </summary>
		public void SetFileAttributes(System.IO.FileInfo fi)
		{
			string s;
			string sType;
			uint k1, k2;
			string name = fi.Name;

			// Name
			System.Drawing.Graphics oGraphics = this.parent.CreateGraphics ();
			// Drops one trailing character at a time until the measured text fits the label width,
			// with no ellipsis added. The length check ends the loop on an empty string if even a
			// single character is too wide.
			while (oGraphics.MeasureString (name, this.lblValFileName.Font).Width > this.lblValFileName.Width && name.Length > 0) {
				name = name.Substring (0 , name.Length-1);
			}

			lblValFileName.Text = name;

			// Type de fichier
			lblValType.Text = "";
			// First lookup: the extension's key, such as ".txt", whose default value names a file
			// class. A zero handle means the key could not be opened, and the type stays empty.
			k1 = GalleBex.Registry.OpenKey (GalleBex.Registry.RegistryHive.ClassesRoot, fi.Extension);
			if (k1 != 0) {
				sType = GalleBex.Registry.ReadString (k1, "");
				GalleBex.Registry.CloseKey (k1);
				if (sType != "") {
					// Second lookup: the class key's default value is the text shown; an empty
					// class name or a failed open leaves the label empty.
					k2 = GalleBex.Registry.OpenKey (GalleBex.Registry.RegistryHive.ClassesRoot, sType);
					if (k2 != 0) {
						lblValType.Text = GalleBex.Registry.ReadString (k2, "");
						GalleBex.Registry.CloseKey (k2);
					}
				}
			}
			

			// Chemin
			s = fi.DirectoryName;
			while (oGraphics.MeasureString (s, this.lblValPath.Font).Width > this.lblValPath.Width && s.Length > 0) {
				s = s.Substring (0 , s.Length-1);
			}
			lblValPath.Text = s;
			// Released only after both the name and path loops, since both measure with it.
			oGraphics.Dispose ();


			// Taille
			ulong size;
			// FileInfo.Length is signed; clamping stops a negative value from wrapping to a huge
			// number in the ulong cast, where -1 would become 18446744073709551615.
			if (fi.Length < 0) {
				size = 0;
			} else {
				size = (ulong) fi.Length;
			}
			string ssize = FormatingServices.SizeToDisplay (settings,size);
			// Shows the formatted size followed by the exact count, for example the SizeToDisplay
			// text plus " (1536 bytes)".
			this.lblValSize.Text = ssize+" ("+size.ToString()+" bytes)" ;

			// Dates
			lblValCreated.Text = fi.CreationTime.ToString ();
			lblValModified.Text = fi.LastWriteTime.ToString ();
			lblValAccessed.Text = fi.LastAccessTime.ToString ();
			
			// Attributs
			cbReadOnly.Checked = (((int)fi.Attributes & (int)System.IO.FileAttributes.ReadOnly) > 0);
			cbArchive.Checked = (((int)fi.Attributes & (int)System.IO.FileAttributes.Archive) > 0);
			// The ROM bit is read from the native attributes of the full path rather than from
			// fi.Attributes.
			cbROM.Checked = ((GetFileAttributes (fi.FullName) & FILE_ATTRIBUTE_INROM) != 0);
			cbHidden.Checked = (((int)fi.Attributes & (int)System.IO.FileAttributes.Hidden) > 0);
			cbSystem.Checked = (((int)fi.Attributes & (int)System.IO.FileAttributes.System) > 0);
		}

		/// <summary>
		/// Explicit implementation, so calls through GalleBex.StackablePanel reach the inherited
		/// Control.Show.
		/// </summary>
		void GalleBex.StackablePanel.Show ()
		{
			Show ();
		}

		void GalleBex.StackablePanel.Hide ()
		{
			Hide ();
		}

	}
}
