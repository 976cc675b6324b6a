/*
 * Builds the hidden start panel. It has a row for built-in memory, one row per storage card and an
 * Options row, each with a picture button, a name label, a bar and size and free labels. Build
 * reads the storage card list once and creates matching controls in parallel lists. DisplaySizes
 * fills the labels and bars and must run after Build. Button clicks are routed to handlers on the
 * parent Form1.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;

namespace bzv

{
	public class pInitial : Panel, GalleBex.StackablePanel
	{
		private bool built;
		private ResourceManager resources;
		private Settings settings;

		private PicturedButton bInternal;
		private MyProgressBar pInternal;
		private Label lInternal;
		private Label lInternalSize;
		private Label lInternalFree;

		/// <summary>
		/// Parallel lists: index i in lbTemp, lpTemp, llTemp, llTempSize and llFree all belong to
		/// the DirectoryInfo at lTempDI[i], so they must stay the same length and order.
		/// </summary>
		public ArrayList lbTemp;
		public ArrayList lpTemp;
		ArrayList llTemp;
		ArrayList llTempSize;
		ArrayList llFree;
		public ArrayList lTempDI;

		private PicturedButton bOptions;
		private Label lOptions;

		private Form1 parent;

		
		public pInitial(Form1 p, ResourceManager r, Settings s)
		{
			built = false;

			parent = p;
			resources = r;
			settings = s;
		}


		public void Build()
		{
         if (built) return;

			built = true;

			bInternal = new PicturedButton  ((Image) resources.GetObject ("loupe_puce"));
			pInternal = new MyProgressBar ();
			lInternal = new Label();
			lInternalSize = new Label ();
			lInternalFree = new Label ();

			// Read only once, because built blocks later calls; the loop below creates one control
			// set for each entry.
			lTempDI = FilesAndFoldersServices.GetStorageCards ();
			lbTemp = new ArrayList ();
			lpTemp = new ArrayList ();
			llTemp = new ArrayList ();
			llTempSize = new ArrayList ();
			llFree = new ArrayList ();

			for (int i = 0; i < lTempDI.Count; i++) {
				lbTemp.Add (new PicturedButton ((Image) resources.GetObject ("loupe_sd")));
				lpTemp.Add (new MyProgressBar ());
				llTemp.Add (new Label ());
				llTempSize.Add (new Label ());
				llFree.Add (new Label ());
			}

			bOptions = new PicturedButton  ((Image) resources.GetObject("outils"));
			lOptions = new Label();


			int hires = parent.hires;

			Size = parent.Size;
			Visible = false;
			Parent = parent;

			bInternal.Bounds = new Rectangle   (8*hires,  4*hires, 36*hires, 36*hires);
			bInternal.Text = "click";
			bInternal.Parent = this;
			bInternal.Click += new EventHandler(parent.bInternal_Click);

			lInternal.Bounds = new Rectangle  (48*hires,   4*hires, 168*hires, 15*hires);
			lInternal.Text   = "Built-in Memory";
			lInternal.Font = parent.Font_9F_Bold;
			lInternal.Parent = this;

			pInternal.Bounds = new Rectangle  (48*hires,  20*hires,  8*hires, 20*hires);
			pInternal.Parent = this;

			lInternalSize.Bounds = new Rectangle  ( 60*hires,  19*hires, 168*hires, 12*hires);
			lInternalSize.Font = parent.Font_7F_Regular;
			lInternalSize.Parent = this;

			lInternalFree.Bounds = new Rectangle  (60*hires,  31*hires, 168*hires, 12*hires);
			lInternalFree.Font = parent.Font_7F_Regular;		
			lInternalFree.Parent = this;

			for (int i = 0; i < lTempDI.Count; i++) {
				PicturedButton pb = (PicturedButton) lbTemp[i];
				// Card rows are 44 units apart starting at 48; with hires 1, card 1's button sits
				// at y 92 and its bar at y 108.
				pb.Bounds = new Rectangle (8*hires, (48+i*44)*hires, 36*hires, 36*hires);
				pb.Text = "click";
				pb.Parent = this;
				// Every card button shares parent.b_Click; no card index is passed along here.
				pb.Click += new EventHandler (parent.b_Click);
				
				Label l = (Label) llTemp[i];
				l.Bounds = new Rectangle (48*hires, (48+i*44)*hires, 168*hires, 15*hires);
				l.Text = ((System.IO.DirectoryInfo) lTempDI[i]).Name;
				l.Font = parent.Font_9F_Bold;
				l.Parent = this;

				MyProgressBar pr = (MyProgressBar) lpTemp[i];
				pr.Bounds = new Rectangle (48*hires, (64+i*44)*hires, 8*hires, 20*hires);
				pr.Parent = this;
				
				Label s = (Label) llTempSize[i];
				s.Bounds = new Rectangle (60*hires, (63+i*44)*hires, 168*hires, 12*hires);
				s.Font = parent.Font_7F_Regular;
				s.Parent = this;
				
				Label f = (Label) llFree[i];
				f.Bounds = new Rectangle (60*hires, (75+i*44)*hires, 168*hires, 12*hires);
				f.Font = parent.Font_7F_Regular;
				f.Parent = this;
			}

			// Placed just below the last card row; with two cards the button's y is 48+88 = 136
			// units.
			bOptions.Bounds = new Rectangle  (8*hires,  (48+44*lTempDI.Count)*hires, 36*hires, 36*hires);
			bOptions.Text = "click";
			bOptions.Parent = this;
			bOptions.Click += new EventHandler(parent.bOptions_Click);

			lOptions.Bounds = new Rectangle  (48*hires, (56+44*lTempDI.Count)*hires, 168*hires, 32*hires);
			lOptions.Text   = "Options";
			lOptions.Font = parent.Font_9F_Bold;
			lOptions.Parent = this;

			// this.Parent was set to parent above, so this tests whether the form is taller than
			// wide; only then are the two branding labels added, at fixed y 216 and 240 units.
			if (this.Parent.Height > parent.Width) {
				Label proto;
				proto = new Label ();
				proto.Font = new System.Drawing.Font("Bitstream Vera Sans", 15.75F, System.Drawing.FontStyle.Regular);
				proto.ForeColor = System.Drawing.Color.RoyalBlue;
				proto.Location = new System.Drawing.Point (8*hires,216*hires);
				proto.Size = new System.Drawing.Size (200*hires, 24*hires);
				proto.Text = "GalleBex";
				proto.Parent = this;

				proto = new Label ();
				proto.Font = new System.Drawing.Font("Bitstream Vera Sans Mono", 8.25F, System.Drawing.FontStyle.Regular);
				proto.ForeColor = System.Drawing.Color.RoyalBlue;
				proto.Location = new System.Drawing.Point (8*hires,240*hires);
				proto.Size = new System.Drawing.Size (224*hires, 24*hires);
				proto.Text = "Windows Mobile Applications";
				proto.Parent = this;
			}
		}


		/// <summary>
		/// Uses lTempDI and the controls from Build, so it fails if Build has not run. The root
		/// "\\" is measured as built-in memory.
		/// </summary>
		public void DisplaySizes()
		{
			// Mémoire interne
			ulong lSize = 0;
			ulong lFree = 0;
			bool opt = FilesAndFoldersServices.GetSizes  ("\\", ref lSize, ref lFree);
			if (opt) {
				lInternalSize.Text = "Size: "+FormatingServices.SizeToDisplay (settings,lSize);
				lInternalFree.Text = "Free: "+FormatingServices.SizeToDisplay (settings,lFree);
				// The bar shows used space: with 64 MB total and 16 MB free, Maximum is 64 MB and
				// Value is 48 MB.
				pInternal.Maximum = (long) lSize; 
				pInternal.Value   = (long) (lSize - lFree);
			} else {
				// If sizes cannot be read, both labels show "***" and the bar is drawn full at 100
				// of 100.
				lInternalSize.Text   = "***";
				lInternalFree.Text   = "***";
				pInternal.Maximum = 100;
				pInternal.Value = 100;
			}

			// Cartes mémoire
			for (int i = 0; i < lTempDI.Count; i++) {
				// Reset for each card before GetSizes fills them by reference.
				lSize = 0; 
				lFree = 0;
				// Cards are measured at each DirectoryInfo's full path, in the same order as the
				// controls built for them.
				opt = FilesAndFoldersServices.GetSizes (((System.IO.DirectoryInfo) lTempDI[i]).FullName, ref lSize, ref lFree);
				Label s = (Label) llTempSize[i];
				Label f = (Label) llFree[i];
				MyProgressBar pr = (MyProgressBar) lpTemp[i];
				if (opt) {
					s.Text = "Size: "+FormatingServices.SizeToDisplay (settings,lSize);
					f.Text = "Free: "+FormatingServices.SizeToDisplay (settings,lFree);
					pr.Maximum = (long) lSize;
					pr.Value = (long) (lSize - lFree);
				} else {
					s.Text = "***";
					f.Text = "***";
					pr.Maximum = 100;
					pr.Value = 100;
				}
			}
		}
		/// <summary>
		/// Explicit implementation, so calls through GalleBex.StackablePanel reach the inherited
		/// Control.Show.
		/// </summary>
		void GalleBex.StackablePanel.Show ()
		{
			Show();
		}

		void GalleBex.StackablePanel.Hide ()
		{
			Hide();
		}

	}
}
