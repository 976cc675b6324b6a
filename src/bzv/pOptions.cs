/*
 * Builds and runs an options screen: a tab control with general display options, one colour picker
 * per file category, treemap rendering settings with a live preview, and an about page. Build
 * creates every control once and must run before ReadSettings. ReadSettings copies the stored
 * values into those controls and then clears the change flags. Each control handler writes its new
 * value straight back to the shared Settings object and raises a flag that the host form can read
 * through the accessor methods. The Map tab renders a fixed demo tree into an off-screen bitmap
 * through CTreemap. Slider changes are debounced by a timer, and dragging on the preview moves a
 * light-source marker that is painted over that bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using System.Diagnostics;

using GalleBex;


namespace bzv
{
    //
    //**********************************************************************
    //
    public class pOptions: Panel, StackablePanel
    {
        /////////////////////////////////////////////////////////////////////
        // Gestion panels Attributes
        /////////////////////////////////////////////////////////////////////
        private bool built;
        /// <summary>
        /// Host form. It supplies the panel size, the hires scale, the shared fonts, the version
        /// string and a Graphics object for measuring text.
        /// </summary>
        private   Form1   parent;
        /// <summary>
        /// Used only to look up the separator and icon images by their resource keys.
        /// </summary>
        private  ResourceManager resources;
        /// <summary>
        /// Shared with the CTreemap built in Build, so every value a handler writes here is the
        /// value the preview renders with.
        /// </summary>
        private  Settings settings;
        /// <summary>
        /// Integer scale factor multiplied into every coordinate and size. With 1 the layout uses
        /// base units; with 2 every control is twice as large and twice as far from the origin.
        /// </summary>
        private int hires;

        /////////////////////////////////////////////////////////////////////
        // Dialog Attributes
        /////////////////////////////////////////////////////////////////////
        private TabControl tcOptions;

        private TabPage tpGeneral;
        private TabPage tpList;
        private TabPage tpColors;
        private TabPage tpMap;
        private TabPage tpAbout;

        // Options tabpage
        private Label  lbGeneral3;
        private PictureBox pbSepar2;
        private CheckBox cbROM;
        private CheckBox cbFreeSpace;
        private Label  lbUnit;
        private ComboBox cbUnit;
        private Label  lbFont;
        private ComboBox cbFont;

        // Colors tabpage
        public ColorButton bColorSelected;
        public ColorButton bColorFolder;
        public ColorButton bColorApplication;
        public ColorButton bColorImage;
        public ColorButton bColorArchive;
        public ColorButton bColorOffice;
        public ColorButton bColorMultimedia;
        public ColorButton bColorOther;
        private Label lbColorSelected;
        private Label lbColorFolder;
        private Label lbColorApplication;
        private Label lbColorImage;
        private Label lbColorArchive;
        private Label lbColorOffice;
        private Label lbColorMultimedia;
        private Label lbColorOther;

        // Map tabpage
        private PictureBox pbPreview;
        private Label label1;
        private NumericUpDown nudDepth;
        private CheckBox cbGrid;
        private CheckBox cbCushion;
        private TrackBar tbBrightness;
        private Label label2;
        private Label label3;
        private TrackBar tbAmbiance;
        private Label label4;
        private TrackBar tbFocus;
        private Button btDefaults;
        private Label label5;
        private TrackBar tbHeight;

        /// <summary>
        /// Light-source position on each axis. ReadSettings loads it from settings, and the mouse
        /// handlers keep it clamped to -4..4 before writing it back.
        /// </summary>
        private double lightX;
        private double lightY;
        /// <summary>
        /// Off-screen bitmap the size of the preview. RecomputeTreemapPreview renders into it, and
        /// it is then shown as the PictureBox image.
        /// </summary>
        private Bitmap bm;
        /// <summary>
        /// Used as a one-shot delay, so the preview is redrawn only after slider movement pauses.
        /// </summary>
        private Timer timer1;

        /// <summary>
        /// Demo tree rendered in the preview. It is built once in Build and never changes.
        /// </summary>
        private Item m_root;   // from TreeMap sample
        private CTreemap m_treemap;
        /// <summary>
        /// True while ReadSettings pushes values into the controls, so their change handlers do not
        /// redraw the preview once per control.
        /// </summary>
        private bool SkipDrawTreeMap;

        // about tabpage
        private PictureBox pbIcon;
        private Label labelAbout1;
        private Label labelAbout2;
        private Label labelAbout3;
        private LinkLabel llWeb;
        /// <summary>
        /// Set at build time and by colour changes. The preview Paint handler consumes it and
        /// re-renders the bitmap before drawing the marker.
        /// </summary>
        private bool TreeMapViewToBeRecomputed;

        // updated options
        private bool _modifUnit;
        private bool _modifFont;
        private bool _modifColor;
        private bool _modifMap;
        private bool _modifMapDeep;
        private bool _romChanged;
        private bool _freeSpace;

        // mouse events
        private int oldX;
        private int oldY;
        /// <summary>
        /// True from MouseDown until MouseUp. MouseMove changes the light only while it is set.
        /// </summary>
        private bool captureMouse;

        /// <summary>
        /// Only stores references and copies the scale factor. No control exists until Build runs,
        /// so ReadSettings and the accessors must not be used before then.
        /// </summary>
        public pOptions(Form1  p, ResourceManager r, Settings s)
        {
            built      =false;
            parent     =p;
            resources  =r;
            settings   =s;
            hires      =p.hires;
        }

        /// <summary>
        /// Creates and lays out every control, wires the handlers, and prepares the demo tree and
        /// preview bitmap. It is safe to call repeatedly, because only the first call does any
        /// work.
        /// </summary>
        public  void  Build()
        {
            // The built flag makes later calls return at once, so controls and handlers are never
            // created or attached twice.
            if (built) return; else built = true;

            // The panel fills the host form and starts hidden; the StackablePanel methods at the
            // end of the class show and hide it.
            this.Parent        = parent;
            this.Size          = parent.Size;
            this.Visible       = false;

            tcOptions           = new TabControl();
            tcOptions.Parent    = this;
            tcOptions.SelectedIndex=0;
            // The tab control is made hires pixels taller than the panel.
            tcOptions.Size      = new Size( Width, Height+hires);

            tpGeneral          = new TabPage();
            tpGeneral.Parent    =tcOptions;
            tpGeneral.Text      ="General";

            tpColors           = new TabPage();
            tpColors.Parent    =tcOptions;
            tpColors.Text      ="Colors";

            tpMap              = new TabPage();
            tpMap.Parent       =tcOptions;
            tpMap.Text         ="Map";

            tpAbout            = new TabPage();
            tpAbout.Parent      =tcOptions;
            tpAbout.Text        ="About";

            tpList             = new TabPage();

            lbUnit             = new Label();
            lbUnit.Parent      = tpGeneral;
            lbUnit.Bounds      = new Rectangle( 8*hires, 16*hires, 104*hires, 16*hires);
            lbUnit.Text        ="Units :";
            lbUnit.Font        = parent.Font_825F_Regular;

            cbUnit = new ComboBox();
            cbUnit.Items.Add("Bytes");
            cbUnit.Items.Add("KBytes");
            cbUnit.Items.Add("MBytes");
            cbUnit.Items.Add("Auto");
            cbUnit.Parent      = tpGeneral;
            cbUnit.Bounds      = new Rectangle(112*hires, 12*hires, 120*hires, 20*hires);
            // Default text shown until ReadSettings replaces it with the stored unit.
            cbUnit.Text        = "Auto";
            cbUnit.Font        = parent.Font_825F_Regular;
            // Every unit change is written to settings and flagged, including the change made when
            // ReadSettings loads the stored value.
            cbUnit.SelectedValueChanged += new EventHandler(cbUnit_SelectedValueChanged);

            lbFont             = new Label();
            lbFont.Parent      = tpGeneral;
            lbFont.Bounds      = new Rectangle( 8*hires, 48*hires, 104*hires, 16*hires);
            lbFont.Text        ="Font :";
            lbFont.Font        = parent.Font_825F_Regular;

            cbFont = new ComboBox();
            cbFont.Items.Add("Small");
            cbFont.Items.Add("Medium");
            cbFont.Items.Add("Large");
            cbFont.Parent      = tpGeneral;
            cbFont.Bounds      = new Rectangle(112*hires, 44*hires, 120*hires, 20*hires);
            // Default text shown until ReadSettings loads the stored font choice.
            cbFont.Text        = "Medium";
            cbFont.Font        = parent.Font_825F_Regular;
            cbFont.SelectedValueChanged += new EventHandler(cbFont_SelectedValueChanged);

            lbGeneral3         = new Label();
            lbGeneral3.Parent  = tpGeneral;
            lbGeneral3.Bounds  = new Rectangle( 8*hires, 100*hires, 160*hires, 16*hires);
            lbGeneral3.Text    ="Display options:";
            lbGeneral3.Font    = parent.Font_9F_Bold;
            lbGeneral3.ForeColor = SystemColors.ActiveCaption;

            pbSepar2           = new PictureBox();
            pbSepar2.Parent    = tpGeneral;
            pbSepar2.Bounds    = new Rectangle(0, 116*hires, 240*hires, hires );
            // Thin separator image, one hires unit high, drawn under the heading.
            pbSepar2.Image     = (Image) resources.GetObject("separ");

            cbFreeSpace        = new CheckBox();
            cbFreeSpace.Parent = tpGeneral;
            cbFreeSpace.Bounds = new Rectangle(8*hires, 124*hires, 216*hires, 16*hires );
            cbFreeSpace.Text   = "Show free space at top level";
            cbFreeSpace.Font    = parent.Font_825F_Regular;
            // Each check-state change, whether from the user or from ReadSettings, writes the
            // setting and raises the free-space flag.
            cbFreeSpace.CheckStateChanged += new EventHandler(cbFreeSpace_CheckStateChanged);

            cbROM= new CheckBox();
            cbROM.Parent       = tpGeneral;
            cbROM.Bounds       = new Rectangle( 8*hires, 148*hires, 216*hires, 16*hires);
            cbROM.Text         = "Show files in ROM";
            cbROM.Font         = parent.Font_825F_Regular;
            cbROM.CheckStateChanged += new EventHandler(cbROM_CheckStateChanged);

            // Every colour button follows the same pattern. ValueChanged writes the colour to
            // settings, and CloseUp keeps at most one palette open. Buttons are stacked 20 units
            // apart from y = 8 to y = 148.
            bColorSelected        = new ColorButton(hires);
            bColorSelected.Parent = tpColors;
            bColorSelected.Bounds = new Rectangle(  8*hires,  8*hires, 16*hires, 16*hires);
            bColorSelected.ValueChanged += new EventHandler(bColorSelected_ValueChanged);
            bColorSelected.CloseUp      += new EventHandler(bColorSelected_CloseUp);

            lbColorSelected       = new Label();
            lbColorSelected.Parent= tpColors;
            lbColorSelected.Bounds= new Rectangle( 32*hires, 8*hires, 208*hires, 16*hires);
            lbColorSelected.Text  = "Selected file or folder";
            lbColorSelected.Font    = parent.Font_825F_Regular;

            bColorFolder        = new ColorButton(hires);
            bColorFolder.Parent = tpColors;
            bColorFolder.Bounds = new Rectangle(  8*hires,  28*hires, 16*hires, 16*hires);
            bColorFolder.ValueChanged += new EventHandler(bColorFolder_ValueChanged);
            bColorFolder.CloseUp      += new EventHandler(bColorFolder_CloseUp);

            lbColorFolder       = new Label();
            lbColorFolder.Parent= tpColors;
            lbColorFolder.Bounds= new Rectangle( 32*hires,  28*hires, 208*hires, 16*hires);
            lbColorFolder.Text  = "Folders";
            lbColorFolder.Font    = parent.Font_825F_Regular;

            bColorApplication        = new ColorButton(hires);
            bColorApplication.Parent = tpColors;
            bColorApplication.Bounds = new Rectangle(  8*hires, 48*hires, 16*hires, 16*hires);
            bColorApplication.ValueChanged += new EventHandler(bColorApplication_ValueChanged);
            bColorApplication.CloseUp      += new EventHandler(bColorApplication_CloseUp);

            lbColorApplication       = new Label();
            lbColorApplication.Parent= tpColors;
            lbColorApplication.Bounds= new Rectangle( 32*hires, 48*hires, 208*hires, 16*hires);
            lbColorApplication.Text  = "Applications";
            lbColorApplication.Font    = parent.Font_825F_Regular;

            bColorImage        = new ColorButton(hires);
            bColorImage.Parent = tpColors;
            bColorImage.Bounds = new Rectangle(  8*hires, 68*hires, 16*hires, 16*hires);
            bColorImage.ValueChanged += new EventHandler(bColorImage_ValueChanged);
            bColorImage.CloseUp      += new EventHandler(bColorImage_CloseUp);

            lbColorImage       = new Label();
            lbColorImage.Parent= tpColors;
            lbColorImage.Bounds= new Rectangle( 32*hires, 68*hires, 208*hires, 16*hires);
            lbColorImage.Text  = "Image files";
            lbColorImage.Font    = parent.Font_825F_Regular;

            bColorArchive        = new ColorButton(hires);
            bColorArchive.Parent = tpColors;
            bColorArchive.Bounds = new Rectangle(  8*hires, 88*hires, 16*hires, 16*hires);
            bColorArchive.ValueChanged += new EventHandler(bColorArchive_ValueChanged);
            bColorArchive.CloseUp      += new EventHandler(bColorArchive_CloseUp);

            lbColorArchive       = new Label();
            lbColorArchive.Parent= tpColors;
            lbColorArchive.Bounds= new Rectangle( 32*hires, 88*hires, 208*hires, 16*hires);
            lbColorArchive.Text  = "Archive files";
            lbColorArchive.Font    = parent.Font_825F_Regular;

            bColorOffice        = new ColorButton(hires);
            bColorOffice.Parent = tpColors;
            bColorOffice.Bounds = new Rectangle(  8*hires, 108*hires, 16*hires, 16*hires);
            bColorOffice.ValueChanged += new EventHandler(bColorOffice_ValueChanged);
            bColorOffice.CloseUp      += new EventHandler(bColorOffice_CloseUp);

            lbColorOffice       = new Label();
            lbColorOffice.Parent= tpColors;
            lbColorOffice.Bounds= new Rectangle( 32*hires, 108*hires, 208*hires, 16*hires);
            lbColorOffice.Text  = "Office documents";
            lbColorOffice.Font    = parent.Font_825F_Regular;

            bColorMultimedia        = new ColorButton(hires);
            bColorMultimedia.Parent = tpColors;
            bColorMultimedia.Bounds = new Rectangle(  8*hires, 128*hires, 16*hires, 16*hires);
            bColorMultimedia.ValueChanged += new EventHandler(bColorMultimedia_ValueChanged);
            bColorMultimedia.CloseUp      += new EventHandler(bColorMultimedia_CloseUp);

            lbColorMultimedia       = new Label();
            lbColorMultimedia.Parent= tpColors;
            lbColorMultimedia.Bounds= new Rectangle( 32*hires, 128*hires, 208*hires, 16*hires);
            lbColorMultimedia.Text  = "Multimedia files";
            lbColorMultimedia.Font    = parent.Font_825F_Regular;

            bColorOther        = new ColorButton(hires);
            bColorOther.Parent = tpColors;
            bColorOther.Bounds = new Rectangle(  8*hires, 148*hires, 16*hires, 16*hires);
            bColorOther.ValueChanged += new EventHandler(bColorOther_ValueChanged);
            bColorOther.CloseUp      += new EventHandler(bColorOther_CloseUp);

            lbColorOther       = new Label();
            lbColorOther.Parent= tpColors;
            lbColorOther.Bounds= new Rectangle( 32*hires, 148*hires, 208*hires, 16*hires);
            lbColorOther.Text  = "Other files";
            lbColorOther.Font    = parent.Font_825F_Regular;


            pbPreview          = new PictureBox();
            pbPreview.Parent   = tpMap;
            pbPreview.Location = new Point(8*hires, 8*hires);
            // The preview is 10 by 15 cells of 8 units, which is 80 by 120 at hires 1. The mouse
            // and paint code maps the light position onto this area.
            pbPreview.Size     = new Size( 10*8*hires,15*8*hires);
            pbPreview.Paint   += new PaintEventHandler(pbPreview_Paint);
            pbPreview.MouseMove += new MouseEventHandler(pbPreview_MouseMove);
            pbPreview.MouseUp   += new MouseEventHandler(pbPreview_MouseUp);
            pbPreview.MouseDown += new MouseEventHandler(pbPreview_MouseDown);
            // Forces the first Paint of the preview to render the treemap into the bitmap.
            TreeMapViewToBeRecomputed = true;

            label1             = new Label();
            label1.Parent      = tpMap;
            label1.Location    = new Point(8*10*hires+16*hires, 8*hires);
            label1.Size        = new Size( 4*10*hires, 16*hires);
            label1.Text        = "Depth";
            label1.Font    = parent.Font_825F_Regular;

            nudDepth           = new NumericUpDown();
            nudDepth.Parent    = tpMap;
            nudDepth.Location  = new Point( 8*10*hires+88*hires, 8*hires);
            // The minimum is the control's default of zero, so depth ranges from 0 to 99.
            nudDepth.Maximum   = 99;
            nudDepth.Size      = new Size(  8*hires*8, 10*hires*2 );
            nudDepth.ValueChanged += new EventHandler(nudDepth_ValueChanged);

            cbGrid             = new CheckBox();
            cbGrid.Parent      = tpMap;
            cbGrid.Location    = new Point( 8*10*hires+16*hires,32*hires);
            cbGrid.Size        = new Size( 6*hires*8, 10*hires*2);
            cbGrid.Text        = "Grid";
            cbGrid.Font    = parent.Font_825F_Regular;
            cbGrid.CheckStateChanged += new EventHandler(cbGrid_CheckStateChanged);

            cbCushion          = new CheckBox();
            cbCushion.Parent   = tpMap;
            cbCushion.Location = new Point( 8*10*hires+88*hires,32*hires);
            cbCushion.Size     = new Size( 9*hires*8,10*hires*2);
            cbCushion.Text     = "Cushion";
            cbCushion.Font    = parent.Font_825F_Regular;
            cbCushion.CheckStateChanged += new EventHandler(cbCushion_CheckStateChanged);

            label2             = new Label();
            label2.Parent      = tpMap;
            label2.Location    = new Point( 8*10*hires+16*hires,60*hires);
            label2.Size        = new Size( 8*8*hires,10*hires*2);
            label2.Text        = "Brightness";
            label2.Font    = parent.Font_825F_Regular;

            // All four sliders range over 0..100 as percentages. Brightness starts at 85, ambient
            // at 15, focus at 90, and height at the control default of 0, until ReadSettings loads
            // the stored values.
            tbBrightness       = new TrackBar();
            tbBrightness.Parent = tpMap;
            tbBrightness.AutoSize = false;
            tbBrightness.Location = new Point( 8*10*hires+80*hires,60*hires);
            tbBrightness.Maximum = 100;
            tbBrightness.Size   = new Size( 10*hires*8, 12*hires*2);
            tbBrightness.TickFrequency = 10;
            tbBrightness.Value  = 85;
            tbBrightness.ValueChanged += new EventHandler(tbBrightness_ValueChanged);

            label3             = new Label();
            label3.Parent      = tpMap;
            label3.Location    = new Point( 8*10*hires+16*hires,84*hires);
            label3.Size        = new Size( 8*8*hires,10*hires*2);
            label3.Text        = "Ambiant";
            label3.Font    = parent.Font_825F_Regular;

            tbAmbiance         = new TrackBar();
            tbAmbiance.Parent  = tpMap;
            tbAmbiance.AutoSize = false;
            tbAmbiance.Location= new Point( 8*10*hires+80*hires,84*hires);
            tbAmbiance.Maximum = 100;
            tbAmbiance.Size    = new Size(10*hires*8,12*hires*2);
            tbAmbiance.TickFrequency = 10;
            tbAmbiance.Value   = 15;
            tbAmbiance.ValueChanged += new EventHandler(tbAmbiance_ValueChanged);

            label4             = new Label();
            label4.Parent      = tpMap;
            label4.Location    = new Point( 8*10*hires+16*hires,108*hires);
            label4.Size        = new Size( 6*8*hires,10*hires*2);
            label4.Text        = "Focus";
            label4.Font    = parent.Font_825F_Regular;

            tbFocus            = new TrackBar();
            tbFocus.Parent     = tpMap;
            tbFocus.AutoSize = false;
            tbFocus.Location   = new Point( 8*10*hires+80*hires,108*hires);
            tbFocus.Maximum    = 100;
            tbFocus.Size       = new Size(10*hires*8,12*hires*2);
            tbFocus.TickFrequency = 10;
            tbFocus.Value      = 90;
            tbFocus.ValueChanged += new EventHandler(tbFocus_ValueChanged);

            label5             = new Label();
            label5.Parent      = tpMap;
            label5.Location    = new Point( 8*10*hires+16*hires,132*hires);
            label5.Size        = new Size( 6*8*hires,8*hires*2);
            label5.Text        = "Height";
            label5.Font    = parent.Font_825F_Regular;

            tbHeight           = new TrackBar();
            tbHeight.Parent    = tpMap;
            tbHeight.AutoSize = false;
            tbHeight.Location  = new Point( 8*10*hires+80*hires,132*hires);
            tbHeight.Maximum   = 100;
            tbHeight.Size      = new Size(10*hires*8,12*hires*2);
            tbHeight.TickFrequency = 10;
            tbHeight.ValueChanged += new EventHandler(tbHeight_ValueChanged);

            btDefaults         = new Button();
            btDefaults.Parent  = tpMap;
            btDefaults.Location= new Point( 8*hires, 132*hires);
            btDefaults.Size    = new Size( 10*hires*8,12*hires*2);
            btDefaults.Text    = "Defaults";
            // Resets every map setting and reloads the controls from settings.
            btDefaults.Click   += new EventHandler(btDefaults_Click);

            timer1             = new Timer();
            // Each slider handler restarts this 300 ms countdown, so a continuous drag triggers
            // one redraw, 300 ms after the last movement.
            timer1.Interval    = 300;
            timer1.Tick       += new EventHandler(timer1_Tick);

            // about
            pbIcon             = new PictureBox();
            pbIcon.Parent      = tpAbout;
            pbIcon.Bounds      = new Rectangle(8*hires, 8*hires, 32*hires, 32*hires);
            pbIcon.Image       = (Image) resources.GetObject("DirMap32");

            // Measures the version string in the large bold font, so the title label and the
            // right-aligned label below it get a width that fits it.
            Graphics  g1       = parent.CreateGraphics();
            int width          = (int)g1.MeasureString(parent.bzvVersion, parent.Font_18F_Bold ).Width;
            g1.Dispose();

            labelAbout1        = new Label();
            labelAbout1.Parent  = tpAbout;
            // Ten extra units of width keep the measured text from being clipped.
            labelAbout1.Bounds  = new Rectangle( 48*hires, 8*hires, (width+10)*hires, 32*hires);
            labelAbout1.Font    = parent.Font_18F_Bold;
            labelAbout1.Text    = parent.bzvVersion;

            labelAbout2         = new Label();
            labelAbout2.Parent  = tpAbout;
            labelAbout2.Bounds  = new Rectangle( 48*hires, 40*hires, (width+1)*hires, 16*hires);
            labelAbout2.Font    = parent.Font_825F_Regular;
            labelAbout2.Text    = "GalleBex";
            labelAbout2.TextAlign = ContentAlignment.TopRight;

            labelAbout3         = new Label();
            labelAbout3.Parent  = tpAbout;
            labelAbout3.Bounds  = new Rectangle( 48*hires, 80*hires, 192*hires, 16*hires);
            labelAbout3.Font    = parent.Font_825F_Regular;
            labelAbout3.Text    = "This software is a freeware";

            llWeb             = new LinkLabel();
            llWeb.Parent      = tpAbout;
            llWeb.Bounds      = new Rectangle( 48*hires, 136*hires, 224*hires, 16*hires);
            llWeb.Text        = "http://vendor.example";
            // Clicking the link label hands its text to the shell.
            llWeb.Click      += new EventHandler(llWeb_Click);

            // initialize TreeMap
            m_treemap = new CTreemap(settings);
            m_root    = BuildDemoData();

            // The bitmap is sized to the preview at build time. RecomputeTreemapPreview renders
            // into it and keeps no other target.
            bm                 = new Bitmap(pbPreview.Width, pbPreview.Height);
            SkipDrawTreeMap    = false;
            // Wired last: adding the first tab page raises the event, and its handler needs the colour
            // buttons and the treemap.
            tcOptions.SelectedIndexChanged += new EventHandler(tcOptions_SelectedIndexChanged);
       }

        private void llWeb_Click(object sender, EventArgs e)
        {
            // The link text is the file name and the arguments are empty, so the operating system
            // opens it with its default handler.
            Process.Start( new ProcessStartInfo(llWeb.Text,""));
        }

        /// <summary>
        /// Loads every stored option into the controls. It must follow Build, and it leaves all
        /// change flags cleared.
        /// </summary>
        public  void ReadSettings()
        {
            // Assigning control values below fires their change handlers. Those handlers still
            // write to settings and set flags, but they skip drawing the preview while this is
            // true.
            SkipDrawTreeMap = true;
            cbFreeSpace.Checked      = settings.ShowFreeSpace();
            cbROM.Checked            = settings.ShowFilesInROM();

            cbUnit.Text              = settings.Unit();
            cbFont.Text              = settings.Font();

            bColorSelected.Value     = settings.ColorSelected();
            bColorFolder.Value       = settings.ColorFolder();
            bColorApplication.Value  = settings.ColorApplication();
            bColorImage.Value        = settings.ColorImage();
            bColorArchive.Value      = settings.ColorArchive();
            bColorOffice.Value       = settings.ColorOffice();
            bColorMultimedia.Value   = settings.ColorMultimedia();
            bColorOther.Value        = settings.ColorOther();

            nudDepth.Value           = settings.GetDepth();
            cbGrid.Checked           = settings.GetGrid();
            cbCushion.Checked        = settings.GetCushion();
            tbBrightness.Value       = settings.GetBrightnessPercent();
            tbAmbiance.Value         = settings.GetAmbientLightPercent();
            tbHeight.Value           = settings.GetHeightPercent();
            tbFocus.Value            = settings.GetFocusPercent();
            // Fills the two light coordinates in place. The preview marker is painted from them.
            settings.GetLightSource(ref lightX,ref lightY);

            SkipDrawTreeMap = false;

            // The handlers fired above have just enabled the button, so its state is recomputed
            // here. It stays enabled only when at least one map option differs from its default.
            if (!settings.IsDefaultDepth() || !settings.IsDefaultGrid() || !settings.IsDefaultCushion() ||
                !settings.IsDefaultBrightness() || !settings.IsDefaultAmbientLight() ||
                !settings.IsDefaultHeight() || !settings.IsDefaultFocus()) btDefaults.Enabled=true;
            else      btDefaults.Enabled=false;

            // options flags
            _modifUnit    = false;
            _modifFont    = false;
            _modifColor   = false;
            _modifMap     = false;
            _modifMapDeep = false;
            _romChanged   = false;
            _freeSpace    = false;
        }
        ////////////////////////////////////////////////
        // Options flags
        ////////////////////////////////////////////////
        public bool ModifUnit()    {return _modifUnit;}
        public bool ModifFont()    {return _modifFont;}
        public bool ModifColor()   {return _modifColor;}
        public bool ModifMap()     {return _modifMap;}
        public bool ModifMapDeep() {return _modifMapDeep;}
        public bool RomChanged()   {return _romChanged;}
        public bool FreeSpace()    {return _freeSpace;}

        #region Options Events

        //////////////////////////////////////////////////
        // when selected tab change, we have to
        // close opened lists
        //////////////////////////////////////////////////
        private void tcOptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            HideColorPalettes();
            // Reloads the category colours from settings into the renderer, so the next preview
            // render uses colours picked on the Colors tab.
            m_treemap.SetColorsFromSettings();
        }

        /// <summary>
        /// Closes whichever colour palettes are still open. It is also public, so the host can call
        /// it when the panel is left.
        /// </summary>
        public void HideColorPalettes()
        {
            if (bColorSelected.PaletteVisible)       bColorSelected.HideColorPalette();
            if (bColorFolder.PaletteVisible)         bColorFolder.HideColorPalette();
            if (bColorApplication.PaletteVisible)    bColorApplication.HideColorPalette();
            if (bColorImage.PaletteVisible)          bColorImage.HideColorPalette();
            if (bColorArchive.PaletteVisible)        bColorArchive.HideColorPalette();
            if (bColorOffice.PaletteVisible)         bColorOffice.HideColorPalette();
            if (bColorMultimedia.PaletteVisible)     bColorMultimedia.HideColorPalette();
            if (bColorOther.PaletteVisible)          bColorOther.HideColorPalette();
        }
        #endregion

        /////////////////////////////////////////////////////////////
        // From TreeMAp sample
        /////////////////////////////////////////////////////////////
        #region TreeMap sample
        //
        // build demo data, a tree of demo folders and files
        //
        private Item BuildDemoData()
        {
            System.Collections.ArrayList lst = new System.Collections.ArrayList();
            int nLstLen = 10;
            for (int i=0; i<nLstLen; i++)
            {
                lst.Add( new CDemoFile( "fichier", ".bmp", (ulong) (1+(i*300)) ) );
            }
            System.Collections.ArrayList lst1 = new System.Collections.ArrayList();
            nLstLen = 3;
            for (int i=0; i<nLstLen; i++)
            {
                lst1.Add( new CDemoFile( "fichier", ".exe", (ulong) (500+(i*1800)) ) );
            }

            System.Collections.ArrayList lst11 = new System.Collections.ArrayList();
            nLstLen = 4;
            for (int i=0; i<nLstLen; i++)
            {
                lst11.Add( new CDemoFile( "fichier", ".avi", (ulong) (1+(i*600)) ) );
            }
            lst1.Add( new CDemoFolder( "répertoire", lst11 ) );

            System.Collections.ArrayList lst2 = new System.Collections.ArrayList();
            nLstLen = 20;
            for (int i=0; i<nLstLen; i++)
            {
                lst2.Add( new CDemoFile( "fichier", ".dll", (ulong) (1+(i*8)) ) );
            }
            System.Collections.ArrayList lst3 = new System.Collections.ArrayList();
            lst3.Add( new CDemoFile( "fichier", ".sdf", 10000 ) );
            lst3.Add( new CDemoFolder( "répertoire", lst ) );
            lst3.Add( new CDemoFolder( "répertoire", lst2 ) );
            lst3.Add( new CDemoFile( "fichier", ".txt", 6000 ) );
            lst3.Add( new CDemoFile( "fichier", ".doc", 1500 ) );
            System.Collections.ArrayList lst4 = new System.Collections.ArrayList();
            lst4.Add( new CDemoFolder( "répertoire", lst1 ) );
            lst4.Add( new CDemoFolder( "répertoire", lst3 ) );
            CDemoFolder l = new CDemoFolder("répertoire", lst4);
            return l;
        }
        #endregion

        #region Events
        /// <summary>
        /// Handlers for the General tab. Each writes the control's value to settings at once and
        /// raises its flag; nothing is applied elsewhere until the host reads the flags.
        /// </summary>
        private void cbFreeSpace_CheckStateChanged(object sender, EventArgs e)
        {
            settings.ShowFreeSpace( cbFreeSpace.Checked);
            _freeSpace = true;
        }

        private void cbROM_CheckStateChanged(object sender, EventArgs e)
        {
            settings.ShowFilesInROM( cbROM.Checked);
            _romChanged = true;
        }

        private void cbUnit_SelectedValueChanged(object sender, EventArgs e)
        {
            settings.Unit( cbUnit.Text);
            _modifUnit = true;
        }

        private void cbFont_SelectedValueChanged(object sender, EventArgs e)
        {
            settings.Font( cbFont.Text);
            _modifFont = true;
        }
        #endregion

        #region Color Events
        /// <summary>
        /// Only stores the new colour. It does not mark the preview for recomputation and does not
        /// raise the colour flag.
        /// </summary>
        private void bColorSelected_ValueChanged(object sender, EventArgs e)
        {
            settings.ColorSelected( bColorSelected.Value);
        }

        /// <summary>
        /// The remaining category colours follow one pattern. Each stores the colour, marks the
        /// preview bitmap for re-render on its next Paint, and raises the colour flag.
        /// </summary>
        private void bColorFolder_ValueChanged(object sender, EventArgs e)
        {
            settings.ColorFolder( bColorFolder.Value);
            TreeMapViewToBeRecomputed = true;
            _modifColor = true;
        }

        private void bColorApplication_ValueChanged(object sender, EventArgs e)
        {
            settings.ColorApplication( bColorApplication.Value);
            TreeMapViewToBeRecomputed = true;
            _modifColor = true;
        }

        private void bColorImage_ValueChanged(object sender, EventArgs e)
        {
            settings.ColorImage( bColorImage.Value);
            TreeMapViewToBeRecomputed = true;
            _modifColor = true;
        }

        private void bColorArchive_ValueChanged(object sender, EventArgs e)
        {
            settings.ColorArchive( bColorArchive.Value);
            TreeMapViewToBeRecomputed = true;
            _modifColor = true;
        }

        private void bColorOffice_ValueChanged(object sender, EventArgs e)
        {
            settings.ColorOffice( bColorOffice.Value);
            TreeMapViewToBeRecomputed = true;
            _modifColor = true;
        }

        private void bColorMultimedia_ValueChanged(object sender, EventArgs e)
        {
            settings.ColorMultimedia( bColorMultimedia.Value);
            TreeMapViewToBeRecomputed = true;
            _modifColor = true;
        }

        private void bColorOther_ValueChanged(object sender, EventArgs e)
        {
            settings.ColorOther( bColorOther.Value);
            TreeMapViewToBeRecomputed = true;
            _modifColor = true;
        }

        /// <summary>
        /// When this button's palette is visible after the event, the other seven palettes are
        /// hidden, so only one stays open. The seven handlers that follow do the same for their own
        /// button.
        /// </summary>
        private void bColorSelected_CloseUp(object sender, EventArgs e)
        {
            if ( bColorSelected.PaletteVisible)
            {
                bColorFolder.HideColorPalette();
                bColorApplication.HideColorPalette();
                bColorImage.HideColorPalette();
                bColorArchive.HideColorPalette();
                bColorOffice.HideColorPalette();
                bColorMultimedia.HideColorPalette();
                bColorOther.HideColorPalette();
            }
        }

        private void bColorFolder_CloseUp(object sender, EventArgs e)
        {
            if ( bColorFolder.PaletteVisible)
            {
                bColorSelected.HideColorPalette();
                bColorApplication.HideColorPalette();
                bColorImage.HideColorPalette();
                bColorArchive.HideColorPalette();
                bColorOffice.HideColorPalette();
                bColorMultimedia.HideColorPalette();
                bColorOther.HideColorPalette();
            }
        }

        private void bColorApplication_CloseUp(object sender, EventArgs e)
        {
            if ( bColorApplication.PaletteVisible)
            {
                bColorSelected.HideColorPalette();
                bColorFolder.HideColorPalette();
                bColorImage.HideColorPalette();
                bColorArchive.HideColorPalette();
                bColorOffice.HideColorPalette();
                bColorMultimedia.HideColorPalette();
                bColorOther.HideColorPalette();
            }
        }

        private void bColorImage_CloseUp(object sender, EventArgs e)
        {
            if ( bColorImage.PaletteVisible)
            {
                bColorSelected.HideColorPalette();
                bColorFolder.HideColorPalette();
                bColorApplication.HideColorPalette();
                bColorArchive.HideColorPalette();
                bColorOffice.HideColorPalette();
                bColorMultimedia.HideColorPalette();
                bColorOther.HideColorPalette();
            }
        }

        private void bColorArchive_CloseUp(object sender, EventArgs e)
        {
            if ( bColorArchive.PaletteVisible)
            {
                bColorSelected.HideColorPalette();
                bColorFolder.HideColorPalette();
                bColorApplication.HideColorPalette();
                bColorImage.HideColorPalette();
                bColorOffice.HideColorPalette();
                bColorMultimedia.HideColorPalette();
                bColorOther.HideColorPalette();
            }
        }

        private void bColorOffice_CloseUp(object sender, EventArgs e)
        {
            if ( bColorOffice.PaletteVisible)
            {
                bColorSelected.HideColorPalette();
                bColorFolder.HideColorPalette();
                bColorApplication.HideColorPalette();
                bColorImage.HideColorPalette();
                bColorArchive.HideColorPalette();
                bColorMultimedia.HideColorPalette();
                bColorOther.HideColorPalette();
            }
        }

        private void bColorMultimedia_CloseUp(object sender, EventArgs e)
        {
            if ( bColorMultimedia.PaletteVisible)
            {
                bColorSelected.HideColorPalette();
                bColorFolder.HideColorPalette();
                bColorApplication.HideColorPalette();
                bColorImage.HideColorPalette();
                bColorArchive.HideColorPalette();
                bColorOffice.HideColorPalette();
                bColorOther.HideColorPalette();
            }
        }

        private void bColorOther_CloseUp(object sender, EventArgs e)
        {
            if ( bColorOther.PaletteVisible)
            {
                bColorSelected.HideColorPalette();
                bColorFolder.HideColorPalette();
                bColorApplication.HideColorPalette();
                bColorImage.HideColorPalette();
                bColorArchive.HideColorPalette();
                bColorOffice.HideColorPalette();
                bColorMultimedia.HideColorPalette();
            }
        }
        #endregion

        #region Map events
        /// <summary>
        /// Grid and depth also raise the deep-map flag; cushion and the lighting sliders raise only
        /// the map flag. These checkboxes redraw the preview at once instead of going through the
        /// timer.
        /// </summary>
        private void cbGrid_CheckStateChanged(object sender, EventArgs e)
        {
            settings.SetGrid( cbGrid.Checked);
            btDefaults.Enabled = true;
            _modifMap = true;
            _modifMapDeep = true;
            if (!SkipDrawTreeMap) DrawTreemapPreview();
        }

        private void cbCushion_CheckStateChanged(object sender, EventArgs e)
        {
            settings.SetCushion( cbCushion.Checked);
            btDefaults.Enabled = true;
            _modifMap = true;
            if (!SkipDrawTreeMap) DrawTreemapPreview();
        }

        /// <summary>
        /// NumericUpDown yields a decimal, which is converted to int for settings. Its range of
        /// 0..99 keeps the conversion in range.
        /// </summary>
        private void nudDepth_ValueChanged(object sender, EventArgs e)
        {

            settings.SetDepth( Convert.ToInt32( nudDepth.Value ));
            btDefaults.Enabled = true;
            _modifMap = true;
            _modifMapDeep = true;
            if (!SkipDrawTreeMap) DrawTreemapPreview();
        }

        /// <summary>
        /// Lighting sliders can fire many times in one drag, so they restart the timer instead of
        /// re-rendering on every step.
        /// </summary>
        private void tbBrightness_ValueChanged(object sender, EventArgs e)
        {
            settings.SetBrightnessPercent( tbBrightness.Value);
            btDefaults.Enabled = true;
            _modifMap = true;
            if (!SkipDrawTreeMap)
            {
                // Switching the timer off and on again restarts its 300 ms interval. A run of
                // quick changes therefore yields one Tick after the last of them.
                timer1.Enabled = false;
                timer1.Enabled = true;
            }
        }

        private void tbAmbiance_ValueChanged(object sender, EventArgs e)
        {
            settings.SetAmbientLightPercent( tbAmbiance.Value);
            btDefaults.Enabled = true;
            _modifMap = true;
            if (!SkipDrawTreeMap)
            {
                timer1.Enabled = false;
                timer1.Enabled = true;
            }
        }

        private void tbFocus_ValueChanged(object sender, EventArgs e)
        {
            settings.SetFocusPercent( tbFocus.Value);
            btDefaults.Enabled = true;
            _modifMap = true;
            if (!SkipDrawTreeMap)
            {
                timer1.Enabled = false;
                timer1.Enabled = true;
            }
        }

        private void tbHeight_ValueChanged(object sender, EventArgs e)
        {
            settings.SetHeightPercent( tbHeight.Value);
            btDefaults.Enabled = true;
            _modifMap = true;
            if (!SkipDrawTreeMap)
            {
                timer1.Enabled = false;
                timer1.Enabled = true;
            }
        }

        /// <summary>
        /// RecomputeTreemapPreview disables the timer, so each burst of slider changes produces
        /// exactly one redraw.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!SkipDrawTreeMap) DrawTreemapPreview();
        }

        private void btDefaults_Click(object sender, EventArgs e)
        {
            settings.ResetDepth();
            settings.ResetCushion();
            settings.ResetGrid();

            settings.ResetBrightness();
            settings.ResetAmbientLight();
            settings.ResetFocus();
            settings.ResetLightSource();
            settings.ResetHeight();

            // Reloads every control from the reset settings. This suppresses redraws and clears
            // all flags, which is why the preview is drawn and the flags are raised only
            // afterwards.
            ReadSettings();
            DrawTreemapPreview();
            // Everything is now at its default, so the button is greyed out until the next change.
            btDefaults.Enabled = false;
            _modifMap     = true;
            _modifMapDeep = true;
        }

        #endregion

        #region Mouse Events
        //
        // the preview image is
        //     10 columns width and 15 lines height
        // but the light uses a width and a height
        //    on 0..8 ± 4
        //
        private void pbPreview_MouseDown(object sender, MouseEventArgs e)
        {
            // Starts a drag, and places the light immediately at the pressed point.
            captureMouse = true;
            // One hires unit is taken off each side of the preview, so the mapped range ends at
            // the last pixel.
            int width  = pbPreview.Width  - hires;
            int height = pbPreview.Height - hires;
            // Maps the cursor from the centre of the preview to -4..4. At hires 1, width is 79: X
            // = 60 gives (60 - 39.5) / 79 * 8 ≈ 2.08. X = 80 would give 4.1 and is clamped to 4.
            lightX     = ((e.X - width/2.0)/width) * (8.0);
            if (lightX<-4.0) lightX = -4.0;
            if (lightX> 4.0) lightX =  4.0;
            lightY     = ((e.Y - height/2.0)/height) * (8.0);
            if (lightY<-4.0) lightY = -4.0;
            if (lightY> 4.0) lightY =  4.0;
            settings.SetLightSource( lightX, lightY);
            _modifMap = true;
            btDefaults.Enabled = true;

            // Invalidates the area of the previous marker so it is erased on the next paint.
            pbPreview.Invalidate( new Rectangle( oldX,oldY, 5*hires,5*hires));

            // Inverse of the mapping above, from the light position back to pixels. With lightX ≈
            // 2.08 and width 79 this gives 39 + 20.5 = 59.5, which Convert.ToInt32 rounds to 60.
            // The 5-unit area around that point is invalidated so the marker is painted there.
            int x   = Convert.ToInt32( width/2 + lightX/8 * width );
            int y   = Convert.ToInt32( height/2 + lightY/8 * height );
            pbPreview.Invalidate( new Rectangle( x-2*hires, y-2*hires, 5*hires,5*hires));
        }

        /// <summary>
        /// While dragging, only the marker areas are invalidated; the treemap bitmap is not
        /// re-rendered until the button is released.
        /// </summary>
        private void pbPreview_MouseMove(object sender, MouseEventArgs e)
        {
            if ( captureMouse)
            {
                int width  = pbPreview.Width  - hires;
                int height = pbPreview.Height - hires;
                lightX     = ((e.X - width/2.0)/width) * (8.0);
                if (lightX<-4.0) lightX = -4.0;
                if (lightX> 4.0) lightX =  4.0;
                lightY     = ((e.Y - height/2.0)/height) * (8.0);
                if (lightY<-4.0) lightY = -4.0;
                if (lightY> 4.0) lightY = 4.0;
                settings.SetLightSource( lightX, lightY);
                _modifMap = true;
                btDefaults.Enabled = true;
                pbPreview.Invalidate( new Rectangle( oldX,oldY, 5*hires,5*hires));
                int x   = Convert.ToInt32( width/2 + lightX/8 * width );
                int y   = Convert.ToInt32( height/2 + lightY/8 * height );
                pbPreview.Invalidate( new Rectangle( x-2*hires, y-2*hires, 5*hires,5*hires));
            }
        }
        //
        // 10*8 , 15*8
        //
        private void pbPreview_MouseUp(object sender, MouseEventArgs e)
        {
            if ( captureMouse)
            {
                int width  = pbPreview.Width  - hires;
                int height = pbPreview.Height - hires;
                lightX     = ((e.X - width/2.0)/width) * (8.0);
                if (lightX<-4.0) lightX = -4.0;
                if (lightX> 4.0) lightX =  4.0;
                lightY     = ((e.Y - height/2.0)/height) * (8.0);
                if (lightY<-4.0) lightY = -4.0;
                if (lightY> 4.0) lightY =  4.0;
                settings.SetLightSource( lightX, lightY);
                _modifMap = true;
                btDefaults.Enabled = true;
                DrawTreemapPreview();
                pbPreview.Invalidate( new Rectangle( oldX,oldY, 5*hires,5*hires));
                int x   = Convert.ToInt32( width/2 + lightX/8 * width );
                int y   = Convert.ToInt32( height/2 + lightY/8 * height );
                pbPreview.Invalidate( new Rectangle( x-2*hires, y-2*hires, 5*hires,5*hires));
            }
            // Cleared even when no drag was in progress, so a stray MouseUp cannot leave tracking
            // on.
            captureMouse = false;
        }
        #endregion

        #region Panel paint / Map Preview
        /// <summary>
        /// Runs on every repaint of the preview. It re-renders the bitmap first if it is marked
        /// stale, then draws the light marker on top of the image.
        /// </summary>
        private void pbPreview_Paint(object sender, PaintEventArgs e)
        {
            // Catches colour changes made on the Colors tab, which only mark the bitmap as stale.
            if ( TreeMapViewToBeRecomputed) RecomputeTreemapPreview();

            Pen p  = new Pen(Color.Black);

            int width  = pbPreview.Width  - hires;
            int height = pbPreview.Height - hires;

            // Same light-to-pixel mapping as the mouse handlers. The marker is a 4-unit circle
            // centred on that point.
            int x = Convert.ToInt32( width/2 + lightX/8 * width );
            int y = Convert.ToInt32( height/2 + lightY/8 * height );
            e.Graphics.DrawEllipse(p,x-2*hires,y-2*hires,4*hires,4*hires);
            p.Dispose();

            // The mouse handlers invalidate this corner with a 5-unit area, one unit larger than
            // the circle, so the pen stroke is fully erased.
            oldX  =  x-2*hires;
            oldY  =  y-2*hires;
        }

        /// <summary>
        /// Re-renders the demo tree into the bitmap and assigns the bitmap to the preview.
        /// </summary>
        private void RecomputeTreemapPreview()
        {
            // Cancels any pending debounce Tick, since the render it would trigger happens now.
            timer1.Enabled = false;
            TreeMapViewToBeRecomputed = false;
            // The flag is cleared before this check, so without a bitmap nothing is retried on
            // later paints.
            if (bm==null) return;

            Cursor.Current    = Cursors.WaitCursor;

            // let .NET know we want write rights
            ImageLockMode mode= ImageLockMode.WriteOnly;
            // Locks the whole bitmap as 24-bit RGB for writing. The renderer fills the pixel
            // buffer directly, and UnlockBits below must run to commit those pixels before the
            // bitmap is shown.
            BitmapData    bd  = bm.LockBits( new Rectangle( 0, 0, bm.Width, bm.Height), mode, PixelFormat.Format24bppRgb);
            // level
            int   n           = 0;
            // clickable list
            ArrayList   itemList= new ArrayList();

            // draw the map
            m_treemap.Draw( bd, 0, 0, pbPreview.Width, pbPreview.Height, m_root, n, itemList);
            bm.UnlockBits(bd);

            Cursor.Current    = Cursors.Default;

            // Reassigns the same bitmap so the PictureBox shows the newly rendered pixels. Paint
            // then draws the marker over it.
            pbPreview.Image = bm;
        }

        /// <summary>
        /// Re-renders the bitmap now and invalidates the whole preview, so both the map and the
        /// marker are repainted.
        /// </summary>
        private void DrawTreemapPreview()
        {
            RecomputeTreemapPreview();
            pbPreview.Invalidate();
        }
        #endregion


        #region bzvStackablePanel Interface
        /// <summary>
        /// Explicit StackablePanel implementation. Calling Show or Hide on this resolves to the
        /// Control methods, so each simply forwards.
        /// </summary>
        void StackablePanel.Show()
        {
            this.Show();
        }

        void StackablePanel.Hide()
        {
            this.Hide();
        }
        #endregion

    }
}
