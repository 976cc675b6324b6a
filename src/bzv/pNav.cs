/*
 * Builds a file-browser panel with two overlapping views over the same area below a read-only path
 * box: a detail list of directory entries and a picture-box map, each with its own row of small
 * icon buttons. Every button click, the list's selection change and the map's paint and mouse-down
 * events are wired to handlers on the owning Form1, so this class only lays out controls and
 * formats text. Build must run before any other member is used, since the child controls are null
 * until then. SetListView and SetMapView switch views and record which one is active for
 * ListView() to report.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using GalleBex;

namespace bzv
{
  public class pNav : Panel, StackablePanel
  {
    /// <summary>
    /// Guards Build so repeated calls never create or wire a second set of controls.
    /// </summary>
    private bool built = false;
    private ResourceManager resources;
    private Settings settings;
    /// <summary>
    /// Stays false until SetListView is first called, so ListView() reports the map view before any
    /// switch.
    /// </summary>
    private bool bListView;

    public Panel pList;
    public PictureBox pbMap;
    public TextBox tbCurrentDir;
    public ListView lvDirContent;
    private ColumnHeader Nom;
    private ColumnHeader Taille;
    private ImageList il;
    private PicturedButton bListMap;
    private PicturedButton bListRefresh;
    public PicturedButton bListInfo;
    public PicturedButton bListDelete;

    private Panel pMap;
    public Bitmap MapBitmap;
    public Bitmap GoInBitmap;

    private PicturedButton bMapList;
    private PicturedButton bMapRefresh;
    public PicturedButton bMapInfo;
    public PicturedButton bMapHide;
    public PicturedButton bMapDelete;

    /// <summary>
    /// Height of each button strip in unscaled pixels; every use multiplies it by the form's hires
    /// factor.
    /// </summary>
    private const int H1 = 24;
    private Form1 parent;

    public pNav(Form1 p, Settings s, ResourceManager r)
    {
      this.parent = p;
      this.resources = r;
      this.settings = s;
    }

    /// <summary>
    /// Creates every child control, loads its images from the resource manager, and sizes
    /// everything from the parent form's current size. The panel starts hidden and is shown through
    /// StackablePanel.
    /// </summary>
    public void Build()
    {
      if (built) return;
      built = true;
      this.tbCurrentDir = new TextBox();
      this.pList = new Panel();
      this.lvDirContent = new ListView();
      this.Nom = new ColumnHeader();
      this.Taille = new ColumnHeader();
      this.il = new ImageList();
      this.bListMap = new PicturedButton((Image)(resources.GetObject("map_view")));
      this.bListRefresh = new PicturedButton((Image)(resources.GetObject("refresh")));
      this.bListInfo = new PicturedButton((Image)(resources.GetObject("file_info")));
      this.bListDelete = new PicturedButton((Image)(resources.GetObject("file_del")));
      this.pMap = new Panel();
      this.pbMap = new PictureBox();
      this.bMapList = new PicturedButton((Image)(resources.GetObject("list_view")));
      this.bMapRefresh = new PicturedButton((Image)(resources.GetObject("refresh")));
      this.bMapInfo = new PicturedButton((Image)(resources.GetObject("file_info")));
      this.bMapHide = new PicturedButton((Image)(resources.GetObject("file_hide")));
      this.bMapDelete = new PicturedButton((Image)(resources.GetObject("file_del")));

      // All pixel offsets below are scaled by this factor; with multi = 2 the path box sits at y =
      // 10 with height 36 and both views start at y = 56.
      int multi = parent.hires;

      this.Parent = parent;
      this.Size = parent.Size;
      this.Visible = false;

      this.tbCurrentDir.Parent = this;
      this.tbCurrentDir.Bounds = new Rectangle(0, 5 * multi, parent.Width, 18*multi);
      this.tbCurrentDir.ReadOnly = true;
      this.tbCurrentDir.Text = "";
      this.tbCurrentDir.Font = parent.Font_7F_Regular;

      this.pList.Parent = this;
      // pList and pMap get identical bounds and overlap; only visibility decides which one the
      // user sees.
      this.pList.Bounds = new Rectangle(0, 28*multi, this.Width, this.Height-27*multi);

      this.lvDirContent.Parent = this.pList;
      this.lvDirContent.Columns.Add(this.Nom);
      this.lvDirContent.Columns.Add(this.Taille);
      this.lvDirContent.HeaderStyle = ColumnHeaderStyle.Nonclickable;
      // Leaves an H1*multi strip at the bottom of pList for the button row.
      this.lvDirContent.Bounds = new Rectangle(0, 0, pList.Width, pList.Height-H1*multi);
      this.lvDirContent.SmallImageList = this.il;
      this.lvDirContent.View = System.Windows.Forms.View.Details;
      this.lvDirContent.SelectedIndexChanged += new EventHandler(parent.lvDirContent_SelectedIndexChanged);

      this.Nom.Text = "Filename";
      // Name column takes the list width minus the 73*multi size column and a further 15*multi;
      // with multi = 1 and a 240-pixel list it is 152 wide.
      this.Nom.Width = lvDirContent.Width - 15*multi - 73*multi;
      this.Taille.Text = "Size";
      this.Taille.TextAlign = HorizontalAlignment.Right;
      this.Taille.Width = 73*multi;

      this.bListMap.Parent = this.pList;
      this.bListMap.Left = 5*multi;
      // Centers the 16*multi button vertically in the H1*multi strip: (24 - 16) * multi / 2 gives
      // an 8-pixel offset when multi = 2.
      this.bListMap.Top = this.lvDirContent.Bottom + (H1 - 16)*multi/2;
      this.bListMap.Width = 16*multi;
      this.bListMap.Height = 16*multi;
      this.bListMap.Click += new EventHandler(parent.bListMap_Click);
      this.bListRefresh.Parent = this.pList;
      this.bListRefresh.Left = 25*multi;
      this.bListRefresh.Top = this.lvDirContent.Bottom + (H1 - 16)*multi/2;
      this.bListRefresh.Width = 16*multi;
      this.bListRefresh.Height = 16*multi;
      this.bListRefresh.Click += new EventHandler(parent.bListRefresh_Click);
      this.bListInfo.Parent = this.pList;
      this.bListInfo.Left = 45*multi;
      this.bListInfo.Top = this.lvDirContent.Bottom + (H1 - 16)*multi/2;
      this.bListInfo.Width = 16*multi;
      this.bListInfo.Height = 16*multi;
      this.bListInfo.Click += new EventHandler(parent.bListInfo_Click);
      this.bListDelete.Parent = this.pList;
      this.bListDelete.Left = 65*multi;
      this.bListDelete.Top = this.lvDirContent.Bottom + (H1 - 16)*multi/2;
      this.bListDelete.Width = 16*multi;
      this.bListDelete.Height = 16*multi;
      this.bListDelete.Click += new EventHandler(parent.bListDelete_Click);

      this.pMap.Parent = this;
      this.pMap.Bounds = new Rectangle(0, 28*multi, this.Width, this.Height-27*multi);

      this.pbMap.Parent = this.pMap;
      // Map picture box leaves the same bottom strip as the list view for its five buttons.
      this.pbMap.Bounds = new Rectangle(0,0,pMap.Width,pMap.Height - H1*multi);
      this.pbMap.Paint += new System.Windows.Forms.PaintEventHandler(parent.pbMap_Paint);
      this.pbMap.MouseDown += new System.Windows.Forms.MouseEventHandler(parent.pbMap_MouseDown);

      this.bMapList.Parent = this.pMap;
      this.bMapList.Left = 5*multi;
      this.bMapList.Top = this.pbMap.Bottom + (H1 - 16)*multi/2;
      this.bMapList.Width = 16*multi;
      this.bMapList.Height = 16*multi;
      this.bMapList.Click += new EventHandler(parent.bMapList_Click);
      this.bMapRefresh.Parent = this.pMap;
      this.bMapRefresh.Left = 25*multi;
      this.bMapRefresh.Top = this.pbMap.Bottom + (H1 - 16)*multi/2;
      this.bMapRefresh.Width = 16*multi;
      this.bMapRefresh.Height = 16*multi;
      this.bMapRefresh.Click += new EventHandler(parent.bMapRefresh_Click);
      this.bMapInfo.Parent = this.pMap;
      this.bMapInfo.Left = 45*multi;
      this.bMapInfo.Top = this.pbMap.Bottom + (H1 - 16)*multi/2;
      this.bMapInfo.Width = 16*multi;
      this.bMapInfo.Height = 16*multi;
      this.bMapInfo.Click += new EventHandler(parent.bMapInfo_Click);
      this.bMapHide.Parent = this.pMap;
      this.bMapHide.Left = 65*multi;
      this.bMapHide.Top = this.pbMap.Bottom + (H1 - 16)*multi/2;
      this.bMapHide.Width = 16*multi;
      this.bMapHide.Height = 16*multi;
      this.bMapHide.Click += new EventHandler(parent.bMapHide_Click);
      this.bMapDelete.Parent = this.pMap;
      this.bMapDelete.Left = 85*multi;
      this.bMapDelete.Top = this.pbMap.Bottom + (H1 - 16)*multi/2;
      this.bMapDelete.Width = 16*multi;
      this.bMapDelete.Height = 16*multi;
      this.bMapDelete.Click += new EventHandler(parent.bMapDelete_Click);
      
      this.GoInBitmap = new Bitmap((Image)(resources.GetObject("GoIn")));
      // Created last because its size comes from pbMap's bounds, which are only set above.
      MapBitmap = new Bitmap(pbMap.Width, pbMap.Height);
    }

    /// <summary>
    /// Applies the list font and icon set for a size name. Each named case loads the folder icon at
    /// index 0 and the file icon at index 1; "Large" reuses the 16-pixel icons of "Medium". Any
    /// other string changes only the font and keeps whatever icons the list already holds.
    /// </summary>
    public void SetFont(string size)
    {
      switch (size)
	    {
        case "Small":
          this.lvDirContent.Font = parent.Font_7F_Regular;
          il.Images.Clear();
          il.Images.Add((Image)(resources.GetObject("dossier12")));
          il.Images.Add((Image)(resources.GetObject("fichier12")));
          il.ImageSize = parent.Size_12_12;
          break;
        case "Medium":
          this.lvDirContent.Font = parent.Font_9F_Regular;
          il.Images.Clear();
          il.Images.Add((Image)(resources.GetObject("dossier16")));
          il.Images.Add((Image)(resources.GetObject("fichier16")));
          il.ImageSize = parent.Size_16_16;
          break;
        case "Large":
          this.lvDirContent.Font = parent.Font_1125F_Regular;
          il.Images.Clear();
          il.Images.Add((Image)(resources.GetObject("dossier16")));
          il.Images.Add((Image)(resources.GetObject("fichier16")));
          il.ImageSize = parent.Size_16_16;
          break;
        default:
          this.lvDirContent.Font = parent.Font_825F_Regular;
          break;
	    }
    }


    /// <summary>
    /// Shows the root folder with a trailing "\." marker, e.g. "\Storage" becomes "\Storage\.", and
    /// a root already ending in a backslash such as "\" becomes "\.".
    /// </summary>
    public void SetTBCurrentDir(CFolder root)
    {
      string L = root.FullName;
      if (!L.EndsWith("\\")) L = L + @"\";
      L = L + @".";
      tbCurrentDir.Text = L;
    }

    /// <summary>
    /// Shows the item's path relative to the root after a ".\" marker. Root "\My Documents" with
    /// item "\My Documents\Pics\a.jpg" gives "\My Documents\.\Pics\a.jpg"; an item whose path does
    /// not start with the root's backslash-ended name is shown by its full name.
    /// </summary>
    public void SetTBCurrentDir(CFolder root, Item itm)
    {
      string root_name = root.FullName;
      if (!root_name.EndsWith("\\")) root_name = root_name + @"\";
      string itm_name = itm.FullName;
      if (itm_name.StartsWith(root_name))
      {
        int root_length = root_name.Length;
        root_name = root_name + @".\";
        root_name = root_name + itm_name.Substring(root_length);
        tbCurrentDir.Text = root_name;
      }
      else
      {
        tbCurrentDir.Text = itm_name;
      }
    }

    /// <summary>
    /// Shows the root with the "\." marker followed by a space and the item's short name, e.g. "\My
    /// Documents\. a.jpg", without checking where the item lies.
    /// </summary>
    public void SetTBCurrentDirFS(CFolder root, Item itm)
    {
      string root_name = root.FullName;
      if (!root_name.EndsWith("\\")) root_name = root_name + @"\";
      root_name = root_name + @".";
      tbCurrentDir.Text = root_name + " " + itm.ShortName;
    }

    /// <summary>
    /// Shows the list and hides the map picture box.
    /// </summary>
    public void SetListView()
    {
      pbMap.Visible = false;
      pList.Visible = true;
      this.bListView = true;
    }

    public void SetMapView()
    {
      pList.Visible = false;
      pbMap.Visible = true;
      this.bListView = false;
    }

    public bool ListView()
    {
      return bListView;
    }

    /// <summary>
    /// StackablePanel is implemented explicitly, so these forward to Panel's own Show and Hide only
    /// when the panel is used through that interface.
    /// </summary>
    void StackablePanel.Show()
    {
        base.Show();
    }
    void StackablePanel.Hide()
    {
        base.Hide();
    }
  }

  public class pGraphicalNav : Panel
  {
    /// <summary>
    /// Empty override means no background is painted; only the panel's Paint output and its
    /// children appear on its surface.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }
  }
}
