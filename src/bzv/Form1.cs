/*
 * Main window of a Windows CE browser that shows one folder's children either as a list with sizes
 * or as a treemap bitmap. A panel stack switches between an initial storage picker, the navigation
 * panel, options and file information, and the numeric id pushed with each panel tells
 * Form1_Closing whether closing means leaving a sub-panel or quitting. Navigation state is _root
 * and _current, plus two parallel item lists: all for list rows and alm for treemap cells, both
 * indexed by the shared al_selected_item. Handlers set rebuildListView or rebuildMapView and then
 * call UpdateDisplay, which rebuilds only the active view when its flag is set. In map view a tap
 * picks the cell under it, and BuildMenu stores a small popup in static fields that pbMap_Paint
 * draws over the bitmap.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using Microsoft.WindowsCE.Forms;

namespace bzv
{
	//Main window
	public class Form1 : Form
	{
		// different panels 
		private const int npNav = 1;
		/// <summary>
		/// Ids pushed with each panel on panelStack and read back by Form1_Closing. Options has two
		/// ids so that leaving it returns either to navigation with changes applied (npOptions) or
		/// to the initial panel (npOptionsFromInitial).
		/// </summary>
		private const int npOptions = 2;
		private const int npOptionsFromInitial = 5;
		private const int npFileInfo = 3;
		private const int npInitial = 4;
		
		
		//Fonts and sizes
		public int hires;				//1 for small screens, 2 for 640x480
		public Font Font_7F_Regular;
		public Font Font_825F_Regular;
		public Font Font_9F_Regular;
		public Font Font_9F_Bold;
		public Font Font_1125F_Regular;
		public Font Font_18F_Bold;
		/// <summary>
		/// Icon sizes are scaled by hires, so 12x12 becomes 24x24 when hires is 2.
		/// </summary>
		public Size Size_12_12;
		public Size Size_16_16;

		//Panel zone
		GalleBex.MyPanelStack panelStack;
		pInitial panelInitial;
		pNav panelNav;					//panel for navigation
		pOptions panelOptions;			//panel for options
		pFileInfo panelFileInfo;		//panel for file information
		
		//needed variables
		ResourceManager resources;		//for resources images and strings
		Settings settings;				//for options
		/// <summary>
		/// Folder chosen on the initial panel, created with a null parent; UpdateDisplay disables
		/// Up when _current is this object.
		/// </summary>
		CFolder _root;					// root folder	
		CFolder _current;				// current folder
		/// <summary>
		/// Proxy tree for the treemap. UpdateMapView rebuilds it from _current, while hiding a
		/// child changes it in place and only redraws.
		/// </summary>
		CProxyFolder _ProxyCurrent;		// proxy root
		
		//For Map View
		CTreemap m_treemap;				// treemap
		
		// for ListView
		ArrayList all;
		/// <summary>
		/// Filled by m_treemap.Draw with the drawn cells, each able to report its rectangle through
		/// GetRectangle.
		/// </summary>
		ArrayList alm;					// for mapview
		/// <summary>
		/// Index into all in list view or into alm in map view; -1 means nothing is selected. Every
		/// handler that rebuilds either list resets it or closes the popup that uses it.
		/// </summary>
		static	int al_selected_item;

		// System
		SolidBrush sbBlack = new SolidBrush(Color.Black);
		SolidBrush sbWhite = new SolidBrush(Color.White);
		SolidBrush sbGray = new SolidBrush(Color.Gray);
		Pen pBlack = new Pen(Color.Black);
		Pen pGray = new Pen(Color.Gray);
		
		//window menu
		MenuItem miUp;					// back to parent
		MenuItem miMenu;				// menu
		MenuItem miOptions;				// options
		MenuItem miExit;				// exit
		public string bzvVersion = "BonsaiView 2.0";		// version
		
		
		//For refresh
		bool rebuildListView = true;	
		bool rebuildMapView = true;		
		
		// For temporary menu
		static bool old_menu;	
		/// <summary>
		/// Snapshot of the previous popup and its item index, kept so BuildMenu can invalidate the
		/// old popup and selection border. It is valid only while alm still holds the same items,
		/// so navigation handlers clear old_menu.
		/// </summary>
		static int old_menuX;		
		static int old_menuY;		
		static int old_menuDeltaX;	
		static int old_menuDeltaY;	
		static int old_selectedItem;
		/// <summary>
		/// Last tap position, reused by BuildMenu and also when Form1_Closing rebuilds the popup
		/// after a unit change.
		/// </summary>
		static int e_X;
		static int e_Y;
		/// <summary>
		/// Current popup rectangle in picture box coordinates and its two text strings.
		/// </summary>
		static bool menuDisplayed = false;
		static int menuX   = 0;
		static int menuY   = 0;
		static int menuDeltaX;
		static int menuDeltaY;
		static string menuString1;
		static string menuString2;
		/// <summary>
		/// offsetX is the second string's offset inside the popup; SeparX is the absolute x of the
		/// gray separator line.
		/// </summary>
		static int offsetX;
		static int SeparX;
		/// <summary>
		/// GoIn says whether the popup ends with a go-in button; GoToNewIndice is the proxy folder
		/// that button opens, and GoInX/GoInY hold its absolute position.
		/// </summary>
		static bool GoIn;
		static CProxyFolder GoToNewIndice;
		static int GoInX;
		static int GoInY;
		static int GoInDeltaX;
		static int GoInDeltaY;
		
		/// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private Microsoft.WindowsCE.Forms.InputPanel ip;
		
		
		//
		// Initialize windows and variables
		//
		public Form1()
		{
			// hires is 2 only when both dimensions exceed 320. For example, 480x640 gives 2, while
			// 240x320 gives 1 because 320 is not greater than 320.
			int width  = this.Width;
			int height = this.Height;
			if( (width > 320) && (height > 320) )
				hires = 2;
			else
				hires = 1;
			
			// Picks the image resource set that matches the resolution chosen above.
			if( hires == 2 ) { 
				resources =  new ResourceManager(typeof(bzv_hires));		// images 640x480 small phones
			} else {
				resources =  new ResourceManager(typeof(IconResources));			// images 320x320 small phones, pocket pc
			}
			Font_7F_Regular      = new Font( "Microsoft Sans Serif", 7.0F, FontStyle.Regular);
			Font_825F_Regular    = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Regular);
			Font_9F_Regular      = new Font( "Microsoft Sans Serif", 9.0F, FontStyle.Regular);
			Font_1125F_Regular   = new Font( "Microsoft Sans Serif", 11.25F, FontStyle.Regular);
			Font_9F_Bold         = new Font( "Century Gothic", 9.0F, FontStyle.Bold);
			Font_18F_Bold        = new Font( "Century Gothic", 18.0F, FontStyle.Bold );
			Size_12_12			 = new System.Drawing.Size( 12 * hires, 12 * hires );
			Size_16_16			 = new System.Drawing.Size( 16 * hires, 16 * hires );
			// InitializeComponent must run first because MyInitializeComponent assigns
			// this.mainMenu1, which is created there; the InputPanel handed to panelStack is the
			// one MyInitializeComponent assigns last.
			InitializeComponent();
			MyInitializeComponent();
			// Settings must exist before the panels and the treemap, since each receives it.
			settings = new Settings("BonsaiView");		// options
			
			// Panels are only constructed here; each is built by its Build call just before it is
			// shown.
			panelStack = new GalleBex.MyPanelStack(ip);
			panelInitial = new pInitial(this, resources, settings); 
			panelNav = new pNav(this, settings, resources);
			panelOptions = new pOptions(this, resources, settings);
			panelFileInfo = new pFileInfo(this, resources, settings);
			
			// The treemap takes its colors from settings; Form1_Closing calls
			// SetColorsFromSettings again after a color change.
			m_treemap = new CTreemap(settings);
			all = new ArrayList();
			alm = new ArrayList();
		}
		
		
		//
		// Data initialisation
		//
		private void MyInitializeComponent() {
			ip               = new Microsoft.WindowsCE.Forms.InputPanel();
			miUp             = new MenuItem();
			miMenu           = new MenuItem();
			miOptions        = new MenuItem();
			miExit           = new MenuItem();
			//
			// Top level menu
			//
			this.Load           += new System.EventHandler(this.Form1_Load);
			this.Closing        += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			//
			// Main
			//
			this.Menu                        = this.mainMenu1;
			this.MinimizeBox                 = false;
			this.Text                        = "BonsaiView";
			//
			// Up
			//
			this.miUp.Text                   = "Up";
			this.miUp.Click 				 += new System.EventHandler(this.miUp_Click);
			//
			// Menu
			//
			this.miMenu.Text                 = "Menu";
			//
			// Options
			//
			this.miOptions.Text              = "Options";
			this.miOptions.Click 			 += new System.EventHandler(this.miOptions_Click);
			//
			// Exit
			//
			this.miExit.Text                 = "Exit";
			this.miExit.Click                += new System.EventHandler(this.miExit_Click);
			
			// main menu
			this.mainMenu1.MenuItems.Add(this.miUp);
			this.mainMenu1.MenuItems.Add(this.miMenu);
			this.miMenu.MenuItems.Add(this.miOptions);
			this.miMenu.MenuItems.Add(this.miExit);
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////////////////////////
		///////				Main																  ////////
		//////////////////////////////////////////////////////////////////////////////////////////////////
		//////////////////////////////////////////////////////////////////////////////////////////////////
		
		//
		//	Main menu event handlers
		//
		private void Form1_Load(object sender, EventArgs e)
		{
			// Starts with an empty menu bar and the initial panel as the only panel on the stack.
			tbHide();
			panelInitial.Build();
			panelInitial.DisplaySizes();
			panelStack.PopAllAndShow(panelInitial, npInitial);
		}


		/// <summary>
		/// Moves one level up; Up is disabled at the root. Clearing old_menu stops BuildMenu from
		/// indexing the new alm with a stale item index.
		/// </summary>
		private void miUp_Click(object sender, EventArgs e)
		{
			
			_current = (CFolder)_current.Parent;
			old_menu = false;
			menuDisplayed = false;
			rebuildListView = true;
			rebuildMapView = true;
			UpdateDisplay();
		}


		/// <summary>
		/// Uses npOptions, so Form1_Closing applies changed settings to the navigation views when
		/// options are closed.
		/// </summary>
		private void miOptions_Click(object sender, EventArgs e)
		{

			Cursor.Current = Cursors.WaitCursor;
			panelOptions.Build();
			panelOptions.ReadSettings();
			panelStack.PushAndShow(panelOptions, npOptions);
			tbHide();
			Cursor.Current = Cursors.Default;
		}


		private void miExit_Click(object sender, EventArgs e)
		{
			// Raises Closing; Form1_Closing decides whether the app really exits.
			Close();
		}


		////////////////////////////////////////////////////////////////////////////////////////////////////
		///// FORM1 handler
		////////////////////////////////////////////////////////////////////////////////////////////////////


		private void Form1_Closing(object sender, CancelEventArgs e)
		{

			// if exit event was from one of the panel return immediately

			if( panelStack.GetAffichageCourant() == npInitial ) {
				// On the initial or navigation panel the close goes ahead and ends the
				// application.
				return;
			}
			if( panelStack.GetAffichageCourant() == npNav ) {
				return;
			}

			// if closing event was generated from Options panel, rebuild if changes
			
			if( panelStack.GetAffichageCourant() == npOptions ) {
				// Options were opened from navigation. The panel is popped and the menu bar
				// restored first, then each changed setting raises the matching rebuild flag
				// before one UpdateDisplay call.
				Cursor.Current = Cursors.WaitCursor;
				panelStack.PopAndShow();
				tbShow();
				
				// A unit change alters size text in list rows and in the popup. If the map is
				// showing a popup, BuildMenu recomputes it at the stored tap position so its width
				// fits the new text.
				if( panelOptions.ModifUnit() ) {
					rebuildListView = true;
					// menu was displayed and treemap invisible
					if( (panelNav.ListView() == false) && menuDisplayed == true ) {
						panelNav.pbMap.Invalidate(new Rectangle(menuX, menuY, menuX+menuDeltaX+1, menuY+menuDeltaY+1));
						BuildMenu();
					}
				}
				if( panelOptions.ModifFont() ) {
					rebuildListView = true;
					
				}
				if( panelOptions.ModifColor() ) {
					// Colors are reloaded into the treemap before the redraw is requested.
					m_treemap.SetColorsFromSettings();
					rebuildMapView = true;
				}
				if( panelOptions.ModifMap() ) {
					rebuildMapView = true;
					
				}
				// Only the popup is cleared here, so its item index is not painted against a
				// changed map.
				if( panelOptions.ModifMapDeep() ) {
					menuDisplayed = false;
					
				}
				// The ROM setting affects sizes only when browsing the device root "\\", so the
				// cached sizes are recomputed only in that case.
				if( panelOptions.RomChanged() ) {
					if( _root.FullName == "\\" ) {
						_root.Reset();				// recalculate sizes
						_current.Reset();
						menuDisplayed = false;		// to avoid menu with old indices
						rebuildListView = true;		// query to build again
						rebuildMapView = true;
					}
				}
				// A free-space change always resets cached sizes and forces both views to rebuild.
				if( panelOptions.FreeSpace() ) {
					_root.Reset();				// recalculate sizes
					_current.Reset();
					menuDisplayed = false;		// to avoid menu with old indices
					rebuildListView = true;		// query to build again
					rebuildMapView = true;
				}
				UpdateDisplay();
				Cursor.Current = Cursors.Default;
				// Cancelling keeps the app running; the close only meant leaving the options
				// panel.
				e.Cancel = true;
				return;
			}
			
			// panelOptions generated an exit event (cancel)...
			if( panelStack.GetAffichageCourant() == npOptionsFromInitial ) {
				// Options opened from the initial panel: pop back and refresh the storage sizes
				// shown there.
				panelStack.PopAndShow();
				panelInitial.DisplaySizes();
				e.Cancel = true;
				return;
			}
				
			
			// if closing event was generated from File Info panel...
			if( panelStack.GetAffichageCourant() == npFileInfo ) {
				// Leaving file info pops back to navigation and restores the menu bar. Any other
				// panel id lets the close proceed.
				panelStack.PopAndShow();
				tbShow();
				e.Cancel = true;
			}
		}	

		//
		//	set some toolbar buttons useful only for files or folders
		//	itm == null means hide all these buttons to avoid clutter
		//
		private void UpdateSomeTBB(Item itm) {
			// null disables all five file and folder buttons in both views.
			if(itm == null) {			// hide all
				panelNav.bMapHide.Enabled         = false;
				panelNav.bListInfo.Enabled		  = false;
				panelNav.bMapInfo.Enabled		  = false;
				panelNav.bListDelete.Enabled	  = false;
				panelNav.bMapDelete.Enabled		  = false;
				return;
			}

			// Files can be hidden and inspected; delete is disabled for files flagged InROM.
			if(itm.IsFile) {
				panelNav.bMapHide.Enabled          = true;			// can "hide" any object
				panelNav.bListInfo.Enabled	       = true;			// info for file...
				panelNav.bMapInfo.Enabled		   = true;
				if( itm.InROM ) {
					panelNav.bListDelete.Enabled   = false;			// cannot delete ROM file, but folder ?
					panelNav.bMapDelete.Enabled	   = false;
				} else {
					panelNav.bListDelete.Enabled   = true;			// can delete
					panelNav.bMapDelete.Enabled	   = true;	
				}
				return;
		 	}
			
		 	// Folders can only be hidden in the map.
		 	if(itm.IsFolder) {
				panelNav.bMapHide.Enabled          = true;			// can "hide" any object
				panelNav.bListInfo.Enabled	       = false;			// info for file...
				panelNav.bMapInfo.Enabled		   = false;
				panelNav.bListDelete.Enabled	   = false;
				panelNav.bMapDelete.Enabled		   = false;
				return;
			}
			// Items that are neither file nor folder get no actions.
			panelNav.bMapHide.Enabled         = false;
			panelNav.bListInfo.Enabled		  = false;
			panelNav.bMapInfo.Enabled		  = false;
			panelNav.bListDelete.Enabled	  = false;
			panelNav.bMapDelete.Enabled		  = false;
		}

		/// <summary>
		/// Switches to map view and clears the popup and the selection; the map is redrawn only if
		/// rebuildMapView was set.
		/// </summary>
		public void bListMap_Click(object sender, EventArgs e)
		{
				menuDisplayed = false;			// erase all trace of menu
				al_selected_item = -1;
				panelNav.SetMapView();
				UpdateDisplay();
				UpdateSomeTBB(null);
		}
		
		public void bListRefresh_Click(object sender, EventArgs e)
		{
			// Climbs from the current folder until one still exists on disk, for example after a
			// storage card is removed. If even the root is gone, _current ends null because the
			// root's parent is null, and the app exits.
			while(_current != null) {
				_current._di.Refresh();
				if( _current._di.Exists == true )
					break;
				_current = (CFolder)_current.Parent;
			}
			if( _current != null ) { 
				menuDisplayed = false;			// erase all trace of menu
				rebuildListView = true;
				rebuildMapView = true;
				_current.Reset();
				UpdateDisplay();
			} else {
				MessageBox.Show("Cannot access storage\nExiting...");
				Application.Exit();
			}
		}
		
		/// <summary>
		/// Relies on UpdateSomeTBB enabling Info only when the selected list item is a file, so
		/// all[al_selected_item] is a CFile.
		/// </summary>
		public void bListInfo_Click(object sender, EventArgs e) {	
			panelFileInfo.Build();
			string fullName = ((CFile)all[al_selected_item]).FullName;		// file path/name
			panelFileInfo.SetFileAttributes(new FileInfo(fullName));
			tbHide();
			panelStack.PushAndShow(panelFileInfo, npFileInfo);
		}
		
		//
		//	Delete selected object
		//
		public void bListDelete_Click(object sender, EventArgs e) {	
			DialogResult R;
			
			CFile f = (CFile)all[al_selected_item];
			// Read-only files get a stronger warning.
			if(((int)f._fi.Attributes & (int)FileAttributes.ReadOnly) > 0) {
				// Button2 makes No the default answer in both prompts.
				R = MessageBox.Show("Are you sure you want to delete READ-ONLY file '"+f.ShortName+"' ?", "Delete File",
				                     MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			} else {
				R = MessageBox.Show("Are you sure you want to delete '"+f.ShortName+"' ?", "Delete File",
				                     MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			}
			if( R == DialogResult.Yes ) {
				Cursor.Current = Cursors.WaitCursor;
				CFolder parent = (CFolder)f.Parent;
				bool deleted = false;
				// Success is judged by refreshing and checking that the file no longer exists. Any
				// exception is swallowed and reported through the failure message below.
				try {
					f._fi.Delete();
					f._fi.Refresh();
					if(f._fi.Exists == false) {
						deleted = true;
					}
				}
				catch(Exception) {
				}
				if(deleted) {
					// The model, all and the ListView rows are updated at the same index so all
					// stays aligned with the visible rows; the map is only flagged for a later
					// rebuild.
					parent.DeleteFile(f);													// update CFolder
					
					//update LISTVIEW
					all.RemoveAt(al_selected_item);
					panelNav.lvDirContent.Items.RemoveAt(al_selected_item);	
					rebuildMapView = true;
					al_selected_item = -1;
					UpdateSomeTBB(null);
					Cursor.Current = Cursors.Default;
				} else {
					Cursor.Current = Cursors.Default;
					MessageBox.Show("Could not delete file '"+f.ShortName+"'", "Error", 
					                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
			}
		}
		
		/// <summary>
		/// Switches to list view and clears every selected row so no stale selection maps to a
		/// wrong index in all.
		/// </summary>
		public void bMapList_Click(object sender, EventArgs e)
		{
				menuDisplayed = false;			// erase all trace of menu
				al_selected_item = -1;
				panelNav.SetListView();
				int n = panelNav.lvDirContent.SelectedIndices.Count;
				for(int i=0; i<n; i++) {
					int ii = (int)panelNav.lvDirContent.SelectedIndices[i];
					panelNav.lvDirContent.Items[ii].Selected = false;
				}
				UpdateDisplay();
				UpdateSomeTBB(null);
		}
		
		/// <summary>
		/// Same climb as bListRefresh_Click: up to the nearest folder that still exists, or exit if
		/// none remains.
		/// </summary>
		public void bMapRefresh_Click(object sender, EventArgs e)
		{
			while(_current != null) {
				_current._di.Refresh();
				if( _current._di.Exists == true )
					break;
				_current = (CFolder)_current.Parent;
			}
			if( _current != null ) { 
				menuDisplayed = false;			// erase all trace of menu
				rebuildListView = true;
				rebuildMapView = true;
				_current.Reset();
				UpdateDisplay();
			} else {
				MessageBox.Show("Cannot access storage\nExiting...");
				Application.Exit();
			}
		}
		
		/// <summary>
		/// The selected map cell comes from alm and is a proxy file here, since Info is enabled
		/// only for files.
		/// </summary>
		public void bMapInfo_Click(object sender, EventArgs e) {	
			panelFileInfo.Build();
			string fullName = ((CProxyFile)alm[al_selected_item]).FullName;		// file path/name
			panelFileInfo.SetFileAttributes(new FileInfo(fullName));
			tbHide();
			panelStack.PushAndShow(panelFileInfo, npFileInfo);
		}
		
		
		/// <summary>
		/// Hiding works only when the parent is a folder proxy. Calling UpdateMapView instead would
		/// rebuild _ProxyCurrent from _current and bring the hidden child back, so only the redraw
		/// is done.
		/// </summary>
		public void bMapHide_Click(object sender, EventArgs e) {	
			Item itm = (Item)alm[al_selected_item];
			Item parent = itm.Parent;
			if(parent.IsFolder) {
				Cursor.Current = Cursors.WaitCursor;
				CProxyFolder proxyParent = (CProxyFolder)parent;
				proxyParent.HideChild(itm);
				old_menu = false;
				menuDisplayed = false;
				UpdateMapViewNoResetHidden();				// no recalculate of the proxy, but only redraw treemap
				Cursor.Current = Cursors.Default;
			}
		}
		
		//
		//	Delete selected object
		//
		public void bMapDelete_Click(object sender, EventArgs e) {	
			// Deletes the real file behind the selected proxy and paints its cell black in place
			// rather than redrawing the whole treemap.
			DialogResult R;
			
			CProxyFile pf = (CProxyFile)alm[al_selected_item];
			CFile f = pf.GetOf();
			if(((int)f._fi.Attributes & (int)FileAttributes.ReadOnly) > 0) {
				R = MessageBox.Show("Are you sure you want to delete READ-ONLY file '"+f.ShortName+"' ?", "Delete File",
				                     MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			} else {
				R = MessageBox.Show("Are you sure you want to delete '"+f.ShortName+"' ?", "Delete File",
				                     MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			}
			if( R == DialogResult.Yes ) {
				Cursor.Current = Cursors.WaitCursor;
				CFolder parent = (CFolder)f.Parent;
				// The cell rectangle is read before deletion, while the proxy still holds it, so
				// the cell can be blacked out afterwards.
				int x = 0;							// file's coordonates
				int y = 0;
				int deltaX = 0;
				int deltaY = 0;
				if(pf != null) {					// just in case user does not select a file, but "." mathcing proxy to a folder
					pf.GetRectangle(ref x, ref y, ref deltaX, ref deltaY);
				}
				bool deleted = false;
				try {
					f._fi.Delete();
					f._fi.Refresh();
					if(f._fi.Exists == false) {
						deleted = true;
					}
				}
				catch(Exception) {
				}
				if(deleted) {
					parent.DeleteFile(f);													// update CFolder
					alm.RemoveAt(al_selected_item);
					old_menu = false;
					menuDisplayed = false;													
					
					// Locks the bitmap read-write, fills the deleted cell, then unlocks before
					// invalidating so the paint handler draws the updated bitmap.
					ImageLockMode mode = ImageLockMode.ReadWrite;
			      	BitmapData bmData = panelNav.MapBitmap.LockBits(new Rectangle(0, 0, panelNav.MapBitmap.Width, panelNav.MapBitmap.Height),
			                                   mode, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			        m_treemap.DrawFlat(bmData, x, y, deltaX, deltaY, Color.Black);
			        panelNav.MapBitmap.UnlockBits(bmData);
			        
			        panelNav.pbMap.Invalidate();
					rebuildMapView = true;													// will not rebuild the mapview, because
																							// navigation to another folder
					rebuildListView = true;
					al_selected_item = -1;
					UpdateSomeTBB(null);
					Cursor.Current = Cursors.Default;
				} else {
					Cursor.Current = Cursors.Default;
					MessageBox.Show("Could not delete file '"+f.ShortName+"'", "Error", 
					                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
			}
		}

		/////////////////////
		// some toolstrips
		/////////////////////
		
		private void tbHide() {
			// Empties the menu bar while options, file info or the initial panel is shown.
			mainMenu1.MenuItems.Clear();
		}
		
		/// <summary>
		/// Restores exactly the Up and Menu items; Options and Exit stay as children of Menu.
		/// </summary>
		private void tbShow() {
			mainMenu1.MenuItems.Clear();
			mainMenu1.MenuItems.Add(this.miUp);
			mainMenu1.MenuItems.Add(this.miMenu);
		}


		////////////////////////////////////////////////////////////////////////////////////
		//	List View - Handlers
		////////////////////////////////////////////////////////////////////////////////////


		public void lvDirContent_SelectedIndexChanged(object sender, EventArgs e)
		{
			// With exactly one selected row, a folder opens at once and a file is shown in the
			// title text with its actions enabled. Zero or several rows clear the selection.
			if( panelNav.lvDirContent.SelectedIndices.Count == 1 ) {		// folder or file
				al_selected_item = (int)panelNav.lvDirContent.SelectedIndices[0];
				Item iem = (Item)all[al_selected_item];
				if(iem.IsFolder) {
					_current = (CFolder)iem;
					rebuildListView = true;
					rebuildMapView = true;
					UpdateDisplay();
					UpdateSomeTBB(null);
				} else if(iem.IsFile) {
					panelNav.SetTBCurrentDir(_current, iem);
					UpdateSomeTBB(iem);
				}
			} else {
				al_selected_item = -1;
				panelNav.SetTBCurrentDir(_current);
				UpdateSomeTBB(null);
			}
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////
		//
		// Update the display according to the mode (ListView or MapView)
		// does not change the "selection status" of items
		//
		//////////////////////////////////////////////////////////////////////////////////////////////////
		
		
		private void UpdateDisplay() {
			// Up is enabled everywhere except at the root. Only the active view is rebuilt; the
			// other keeps its flag until it is shown.
			Cursor.Current = Cursors.WaitCursor;
			if(_current == _root) {			// folder's parent ?
				miUp.Enabled = false;
			} else {
				miUp.Enabled = true;
			}
			if( panelNav.ListView() ) {
				UpdateListView();
			} else {
				UpdateMapView();
			}
			panelNav.SetTBCurrentDir(_current);
			Cursor.Current = Cursors.Default;
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////
		//	List View
		//  Build the lisview if needed
		//////////////////////////////////////////////////////////////////////////////////////////////////
		
		private void UpdateListView() {
			// The rebuild flag lets repeated UpdateDisplay calls skip work when nothing changed.
			if( rebuildListView == false )				// no need to rebuild
				return;
			
			panelNav.lvDirContent.BeginUpdate();
			panelNav.lvDirContent.Items.Clear();
			all.Clear();
			panelNav.SetFont( settings.Font() );
			
			// Children that are neither file nor folder are skipped in both the ListView and all,
			// so row n in the ListView is always all[n].
			int num = _current.ChildrenCount;
			for(int i=0; i<num; i++) {
				Item item = _current.GetChild(i);
				if( item.IsFile || item.IsFolder ) {
					ListViewItem lvi = new ListViewItem(item.ShortName );
					lvi.SubItems.Add( FormatingServices.SizeToDisplay(settings, item.Size) );
					if(item.IsFolder ) {
						// Image index 0 marks folders and 1 marks files in the list's image set.
						lvi.ImageIndex = 0;			// folders
					} else {
						lvi.ImageIndex = 1;			// files
					}
					panelNav.lvDirContent.Items.Add(lvi);
					all.Add( item );
				}
			}
			panelNav.lvDirContent.EndUpdate();
			rebuildListView = false;
		}
		
		//////////////////////////////////////////////////////////////////////////////////////////////////
		//	Map View
		//
		// Build the treemap if needed 
		//////////////////////////////////////////////////////////////////////////////////////////////////
		
				private void UpdateMapView() {
			if( rebuildMapView == false )				// no need to rebuild
				return;
			
			// Building a new proxy from _current discards any children hidden in the previous
			// proxy.
			_ProxyCurrent = null;									// ASAP to allow the garbage collector to free memory
			_ProxyCurrent = new CProxyFolder(_current, null);		// must rebuild the proxy 
			UpdateMapViewNoResetHidden();
		}
		
		//
		// rebuild the treemap with the actual proxy, thus taking into account the
		// hidden elements
		//
		private void UpdateMapViewNoResetHidden() {
			// Draw renders _ProxyCurrent into the whole picture box area of the 24-bit bitmap,
			// starting at item index 0, and refills alm with the drawn cells. The bitmap is
			// unlocked before being assigned as the picture box image.
			ImageLockMode mode = ImageLockMode.WriteOnly;			// write in the navigation bitmap with the treemap
			BitmapData bmData = panelNav.MapBitmap.LockBits(new Rectangle(0, 0, panelNav.MapBitmap.Width, panelNav.MapBitmap.Height),
			                                   mode, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			int index = 0;
			
			alm.Clear();			
			m_treemap.Draw(bmData, 0, 0, panelNav.pbMap.Width, panelNav.pbMap.Height, _ProxyCurrent, index, alm);
			
			panelNav.MapBitmap.UnlockBits(bmData);
			
			panelNav.pbMap.Image = panelNav.MapBitmap;
			Cursor.Current = Cursors.Default;
			
			System.Threading.Thread.Sleep(1); 
			panelNav.pbMap.Invalidate();
			// Cleared only after drawing, so a later UpdateDisplay does not draw again until a
			// handler sets it.
			rebuildMapView = false;
		}
		
		
		
		///////////////////////////////////////////////////////////////////////////////////////////
		//
		//	TreeMap
		//
		///////////////////////////////////////////////////////////////////////////////////////////

		public void pbMap_MouseDown(object sender, MouseEventArgs e)
		{
			// The checks run in this order because the go-in button lies inside the popup
			// rectangle, which BuildMenu widened to hold it. A tap on the button navigates, a tap
			// elsewhere on the popup closes it, and any other tap selects the cell under it.
			if( menuDisplayed == true && GoIn == true && e.X >= GoInX && e.X <= GoInX + GoInDeltaX && e.Y >= GoInY && e.Y <= GoInY + GoInDeltaY ) {
				old_menu = false;
				menuDisplayed = false;	// erase all trace of menu
				// GetOf gives the real folder behind the proxy, which becomes the new current
				// folder.
				_current = GoToNewIndice.GetOf();
				rebuildListView = true;
				rebuildMapView = true;
				UpdateDisplay();
				UpdateSomeTBB(null);
			} else if( menuDisplayed == true && e.X >= menuX && e.X <= menuX + menuDeltaX && e.Y >= menuY && e.Y <= menuY + menuDeltaY ) {
				old_menu = false;
				menuDisplayed = false;	// erase all trace of menu
				Item pf = (Item)alm[al_selected_item];
				int X = 0;
				int Y = 0;
				int deltaX = 0;
				int deltaY = 0;
				pf.GetRectangle(ref X, ref Y, ref deltaX, ref deltaY);
				// The border is invalidated as four strips 2*hires thick, centred on each edge.
				// With hires 2 and rectangle (10,20,30,40), the top strip is (8,18,34,4).
				panelNav.pbMap.Invalidate(new Rectangle(X-hires, Y-hires, deltaX+2*hires, 2*hires));								// erase selected black border
				panelNav.pbMap.Invalidate(new Rectangle(X-hires, Y+deltaY-hires, deltaX+2*hires, 2*hires));
				panelNav.pbMap.Invalidate(new Rectangle(X-hires, Y-hires, 2*hires, deltaY+2*hires));
				panelNav.pbMap.Invalidate(new Rectangle(X+deltaX-hires, Y-hires, 2*hires, deltaY+2*hires));
				panelNav.pbMap.Invalidate(new Rectangle(menuX, menuY, menuDeltaX+hires, menuDeltaY+hires));
				al_selected_item = -1;
				panelNav.pbMap.Invalidate();
				UpdateSomeTBB(null);
			} else {
				if(menuDisplayed == true) {
					menuDisplayed = false;
					// An open popup is saved as the old popup so BuildMenu can erase it and its
					// border when drawing the new one.
					old_selectedItem = al_selected_item;
					old_menuX = menuX;
					old_menuY = menuY;
					old_menuDeltaX = menuDeltaX;
					old_menuDeltaY = menuDeltaY;
					old_menu = true;
					
					al_selected_item = -1;
				}
				e_X = e.X;
				e_Y = e.Y;
				BuildMenu();
			}
		}

		
		public void BuildMenu() {
			// Picks the first cell in alm whose rectangle contains the tap, edges included. If no
			// cell matches, nothing is selected and the popup stays closed.
			int count = alm.Count;
			for(int i=0; i<count; i++) {
				Item iem = (Item)alm[i];
				int X = 0;
				int Y = 0;
				int deltaX = 0;
				int deltaY = 0;
				iem.GetRectangle(ref X, ref Y, ref deltaX, ref deltaY);								// e_X and e_Y are the position of the mouse click
				if( (X <= e_X) && (X + deltaX >= e_X) && (Y <= e_Y) && (Y + deltaY >= e_Y) ) {
					al_selected_item = i;
					menuString1 = iem.ShortName;
					menuString2 = FormatingServices.SizeToDisplay(settings, iem.Size);
					Graphics g = this.CreateGraphics();
					SizeF sz1 = g.MeasureString(menuString1, Font_825F_Regular);
					SizeF sz2 = g.MeasureString(menuString2, Font_825F_Regular);
					g.Dispose();
					
					// Width is both text widths plus 17*hires padding. For text widths 60 and 40
					// with hires 1, the width is 117 and the height 20, so menuX is e_X-58 and
					// menuY is e_Y-17, placing the popup just above the tap.
					menuDeltaX = (int)sz1.Width + (int)sz2.Width + 17*hires;
					menuDeltaY = 20*hires;
					menuX = e_X - menuDeltaX/2;
					menuY = e_Y + 3*hires - menuDeltaY;

					
					// A folder gets a go-in button 18*hires wide at the popup's right end. GoInX
					// and GoInY are offsets inside the popup until clamping is done.
					if(iem.IsFolder) {
						GoToNewIndice = (CProxyFolder)iem;				// remember which folder
						GoInX = menuDeltaX;
						menuDeltaX += 18 * hires;
						GoInY = 2*hires;
						GoInDeltaX	  = panelNav.GoInBitmap.Width;
						GoInDeltaY    = panelNav.GoInBitmap.Height;
						GoIn = true;
					} else if(iem.IsFile) {
						//find indice of father
						CProxyFile pf = (CProxyFile)iem;
						CProxyFolder pfParent = (CProxyFolder)pf.Parent;
						// A file deeper than one level is traced up through proxy parents to the
						// ancestor that sits directly inside _current, so go-in opens one level
						// down. For file A/B/C/f with A current, the walk stops at B's proxy.
						if( pfParent.GetOf() == _current ) {			// find the file in the actual displayed folder
							GoIn = false;
						} else {
							CProxyFolder pfHit = null;
							CProxyFolder pfParcourt = pfParent;
							while( pfParcourt != null ){
								CProxyFolder pfParcourtParent = (CProxyFolder)pfParcourt.Parent;
								if( pfParcourtParent != null && pfParcourtParent.GetOf() == _current ){	// find the father in the actual displayed folder
									pfHit = pfParcourt;
									break;
								}
								pfParcourt = pfParcourtParent;
							}
							if( pfHit != null ) {
								GoToNewIndice = pfHit;
								GoInX = menuDeltaX;
								menuDeltaX += 18 * hires;
								GoInY = 2*hires;
								GoInDeltaX	  = panelNav.GoInBitmap.Width;
								GoInDeltaY    = panelNav.GoInBitmap.Height;
								GoIn = true;
							} else {
								GoIn = false;
							}
						}
					} else {
						GoIn = false;
					}

					// Clamps the popup inside the picture box; on the right and bottom it ends one
					// extra hires short of the edge.
					if(menuX < 0) {
						menuX = 0;
					}
					if(menuY < 0) {
						menuY = 0;
					}
					if(menuX + menuDeltaX >= panelNav.pbMap.ClientRectangle.Width) {
						menuX = panelNav.pbMap.ClientRectangle.Width - menuDeltaX - hires;
					}
					if(menuY + menuDeltaY >= panelNav.pbMap.ClientRectangle.Height) {
						menuY = panelNav.pbMap.ClientRectangle.Height - menuDeltaY - hires;
					}					
					// Go-in offsets become absolute only now, after the popup position is final.
					if( GoIn == true ) {
						GoInX += menuX;
						GoInY += menuY;
					}
					
					
					// The separator and the second string start 8*hires after the first string's
					// width.
					offsetX = (int)sz1.Width + 8*hires;
					SeparX = menuX + offsetX;
					
					menuDisplayed = true;
					
					// old_selectedItem still indexes the same alm here, because handlers that
					// rebuild alm clear old_menu first.
					if(old_menu == true ) {										// erase old menu
						Item old_iem = (Item)alm[old_selectedItem];
						int old_X = 0;
						int old_Y = 0;
						int old_deltaX = 0;
						int old_deltaY = 0;
						old_iem.GetRectangle(ref old_X, ref old_Y, ref old_deltaX, ref old_deltaY);	// erase also old selected border
						panelNav.pbMap.Invalidate(new Rectangle(old_X-hires, old_Y-hires, old_deltaX+2*hires, 2*hires));
						panelNav.pbMap.Invalidate(new Rectangle(old_X-hires, old_Y+old_deltaY-hires, old_deltaX+2*hires, 2*hires));
						panelNav.pbMap.Invalidate(new Rectangle(old_X-hires, old_Y-hires, 2*hires, old_deltaY+2*hires));
						panelNav.pbMap.Invalidate(new Rectangle(old_X+old_deltaX-hires, old_Y-hires, 2*hires, old_deltaY+2*hires));
						panelNav.pbMap.Invalidate(new Rectangle(old_menuX, old_menuY, old_menuDeltaX+hires, old_menuDeltaY+hires));
					}
					panelNav.pbMap.Invalidate(new Rectangle(X-hires, Y-hires, deltaX+2*hires, 2*hires));								// new selected border
					panelNav.pbMap.Invalidate(new Rectangle(X-hires, Y+deltaY-hires, deltaX+2*hires, 2*hires));
					panelNav.pbMap.Invalidate(new Rectangle(X-hires, Y-hires, 2*hires, deltaY+2*hires));
					panelNav.pbMap.Invalidate(new Rectangle(X+deltaX-hires, Y-hires, 2*hires, deltaY+2*hires));
					panelNav.pbMap.Invalidate(new Rectangle(menuX, menuY, menuDeltaX+hires, menuDeltaY+hires));
					// Invalidates the whole picture box after the old and new border and popup
					// regions.
					panelNav.pbMap.Invalidate();												// and menu itself 
					UpdateSomeTBB(iem);
					break;
				}
			}
		}
		
		/////////////////////////////////////////////////////////////////////////
		///////
		///////		List View et TreeMap aspect
		///////
		/////////////////////////////////////////////////////////////////////////

		public void pbMap_Paint(object sender, PaintEventArgs e)
		{
			// Nothing is painted in list view.
			if(panelNav.ListView() == true)
				return;
				
			e.Graphics.DrawImage(panelNav.MapBitmap, 0, 0);	// treemap
			
			if(menuDisplayed == true) {
				Item iem = (Item)alm[al_selected_item];
				int X = 0;
				int Y = 0;
				int deltaX = 0;
				int deltaY = 0;
				iem.GetRectangle(ref X, ref Y, ref deltaX, ref deltaY);
				// The selection border is drawn only when the cell's rectangle has no negative
				// values.
				if( X >= 0 && Y >= 0 && deltaX >= 0 && deltaY >= 0 ) {
					using(Pen pSelected = new Pen(GalleBex.AvailableColors.m_lColor[settings.ColorSelected()]))
						e.Graphics.DrawRectangle(pSelected, new Rectangle(X, Y, deltaX, deltaY));
				}
				e.Graphics.FillRectangle(sbWhite, menuX, menuY, menuDeltaX, menuDeltaY);
				e.Graphics.DrawRectangle(pBlack, menuX, menuY, menuDeltaX, menuDeltaY);
				e.Graphics.DrawLine(pGray, SeparX, menuY+hires, SeparX, menuY + menuDeltaY-hires);
				
				if( GoIn == true ) {
					// draw "goIn" rectangle and image
					e.Graphics.FillRectangle(sbGray, menuX + menuDeltaX - 20 * hires, menuY, 20 * hires, menuDeltaY);
					e.Graphics.DrawRectangle(pBlack, menuX + menuDeltaX - 20 * hires, menuY, 20 * hires, menuDeltaY);
				}
				
				e.Graphics.DrawString( menuString1, Font_825F_Regular, sbBlack, menuX + 5*hires, menuY + 3*hires);
				e.Graphics.DrawString( menuString2, Font_825F_Regular, sbBlack, menuX + 5*hires + offsetX, menuY + 3*hires);
				
				if(GoIn == true ) {
					e.Graphics.DrawImage(panelNav.GoInBitmap, GoInX, GoInY);
				}


				// The title text names the selected item; other entries use the variant with free
				// size.
				if(iem.IsFile||iem.IsFolder) {
					panelNav.SetTBCurrentDir(_current, iem);
				} else {												// no free size for proxyFolders !
					panelNav.SetTBCurrentDirFS(_current, iem);
				}
				
				
			} else {
				UpdateSomeTBB(null);
				panelNav.SetTBCurrentDir(_current);
			}
		}

		/// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
			// Releases only the designer component container; the brushes, pens and fonts created
			// in this class are not disposed here.
			if( disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
        }
				#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			mainMenu1 = new MainMenu();
			ip = new Microsoft.WindowsCE.Forms.InputPanel();
			this.SuspendLayout();
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(638, 455);
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "Form1";
			this.ResumeLayout(false);
		}
		#endregion
		
		/// <summary>
		/// Shared click handler for the initial panel's storage buttons. The sender is matched by
		/// position in lbTemp, and the same position in lTempDI gives its folder.
		/// </summary>
		public
		void b_Click(object sender, EventArgs e) {
			for(int i=0; i<panelInitial.lbTemp.Count; i++) {
				if(sender == (PicturedButton)panelInitial.lbTemp[i]) {
					DirectoryInfo di = (DirectoryInfo)panelInitial.lTempDI[i];
					di.Refresh();
					// The folder is checked again because a card may have been removed since the
					// initial panel was built; if it is missing, the app stays on the initial
					// panel.
					if( di.Exists == true ) {
						_root = new CFolder(di, null, settings);
					 	_current = _root;
						tbShow();
						panelNav.Build();
						panelNav.SetListView();
						UpdateDisplay();
						UpdateSomeTBB(null);
						// The navigation panel replaces the whole stack, so closing from it later
						// ends the application.
						panelStack.PopAllAndShow(panelNav, npNav);
					} else {
						MessageBox.Show("Cannot access storage\nDid you remove it ?");
					}
					return;
				}
			}
		}
		
		/// <summary>
		/// Browses the device root "\\" without the existence check used for storage buttons.
		/// </summary>
		public void bInternal_Click(object sender, EventArgs e) {	
			_root = new CFolder(new DirectoryInfo("\\"), null, settings);
			_current = _root;
			tbShow();
			panelNav.Build();
			panelNav.SetListView();
			UpdateDisplay();
			UpdateSomeTBB(null);
			panelStack.PopAllAndShow(panelNav, npNav);
		}
		
		/// <summary>
		/// Pushed as npOptionsFromInitial, so closing returns to the initial panel and refreshes
		/// its sizes without touching the navigation views.
		/// </summary>
		public void bOptions_Click(object sender, EventArgs e) {	
			Cursor.Current = Cursors.WaitCursor;
			panelOptions.Build();
			panelOptions.ReadSettings();
			panelStack.PushAndShow(panelOptions, npOptionsFromInitial);
			Cursor.Current = Cursors.Default;
		}
		
	}
}
