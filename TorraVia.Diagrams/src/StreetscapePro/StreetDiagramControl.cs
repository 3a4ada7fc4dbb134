/*
 * Renders a route's street diagram onto the control's own surface, either from a background
 * polling thread or at once on the calling thread. Draw copies the caller's route into a private
 * RouteData, sets the diagram's visibility flags from the route (or from fixed values in simple
 * view), and then requests a redraw through isRedrawRequired. In threaded mode that request is
 * only a flag, which StartDrawThread checks every 50 ms while the control exists; otherwise,
 * setting it true paints straight away. Each context-menu toggle keeps the check mark, the diagram
 * flag and the stored route in step, raises onVisibleElementsChanged, and then requests a redraw.
 * The GetImage overloads render into a new or given image on a white background; the Copy menu
 * item uses them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Threading;



using TorraVia.DataStructures.Routes;


namespace TorraVia.Diagrams.StreetscapePro
{
	public class StreetDiagramControl : System.Windows.Forms.Control
		{
		/// <summary>
		/// Private route drawn by every on-screen pass; it stays null until Draw is first called,
		/// and until then it is handed to the diagram as null.
		/// </summary>
		RouteData l_RouteData;
		/// <summary>
		/// Created and started only when threaded mode is chosen in the constructor; its loop ends
		/// on its own once Created turns false.
		/// </summary>
		Thread DrawThread;

		/// <summary>
		/// In threaded mode the setter only stores the flag, which the draw loop picks up and
		/// clears. Otherwise the flag is never stored: setting true paints at once with a fresh
		/// Graphics at the current size, setting false does nothing, and the getter always returns
		/// false.
		/// </summary>
		public bool isRedrawRequired
			{
			get
				{
				return l_isRedrawRequired;
				}
			set
				{
				if (isRunThreaded)
					{
					l_isRedrawRequired = value;
					}
				else if (value)
					{
					using (Graphics g = this.CreateGraphics())
						aStreetDiagram.DrawOffScreen(l_RouteData, g, new Size(this.Width, this.Height));
					}
				}
			}
		bool l_isRedrawRequired;


		/// <summary>
		/// Renderer used by the on-screen passes, GetImage and the menu handlers; its Show flags
		/// decide which elements are drawn.
		/// </summary>
		public StreetDiagram aStreetDiagram;

		ContextMenu aContextMenu;
		MenuItem mnu_copy;
		MenuItem mnu_sep;

		MenuItem mnu_pedestrians;
		MenuItem mnu_vehicles;
		MenuItem mnu_trees;
		MenuItem mnu_trees_shading;

		MenuItem mnu_sep2;
		MenuItem mnu_title;
		MenuItem mnu_crossection;
		MenuItem mnu_ruler;
		MenuItem mnu_topdown;
		MenuItem mnu_scale;


		/// <summary>
		/// Read by the isRedrawRequired setter on every set; the constructor assigns it before
		/// deciding whether to start DrawThread.
		/// </summary>
		public bool isRunThreaded = true;

		/// <summary>
		/// Simple view builds a shorter menu and makes Draw apply a fixed layout instead of the
		/// route's layout flags.
		/// </summary>
		bool l_isSimpleView;


		public StreetDiagramControl(bool isSimpleView, bool isRunInAThread)
			{
			isRunThreaded = isRunInAThread;

			l_isSimpleView = isSimpleView;

			aStreetDiagram = new StreetDiagram();

			// UserPaint together with AllPaintingInWmPaint and Opaque means WinForms never erases
			// the background first, so every pixel comes from the diagram.
			SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
              
			SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);

			SetStyle(System.Windows.Forms.ControlStyles.Opaque, true);
               
			// With ResizeRedraw off, a resize repaints only when a paint message arrives, which
			// raises the redraw flag in OnPaint.
			SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, false);

			SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, false);

			

			SetUpContextMenu();

			// The draw loop runs only while Created is true, so the control is created before the
			// thread starts; otherwise the loop would exit at once.
			CreateControl();

			if (isRunThreaded)
				{


				DrawThread = new Thread(new ThreadStart(StartDrawThread));
				DrawThread.Name = "Draw Thread";

				// Below-normal priority lets the 50 ms polling loop give way to the UI thread.
				DrawThread.Priority = ThreadPriority.BelowNormal;

				DrawThread.Start();
				}

			
			}

		/// <summary>
		/// In simple view only Copy and the four element toggles are created, and they start with
		/// shading off and the others on; the five layout items stay null.
		/// </summary>
		private void SetUpContextMenu()
			{
			this.aContextMenu = new ContextMenu();

		
			mnu_copy = new MenuItem("&Copy");
			mnu_copy.Click += new EventHandler(this.mnu_copy_Click);
			aContextMenu.MenuItems.Add(mnu_copy);

			mnu_sep = new MenuItem("-");
			aContextMenu.MenuItems.Add(mnu_sep);

			mnu_pedestrians = new MenuItem("&Pedestrians");
			mnu_pedestrians.Click += new EventHandler(this.mnu_pedestrians_Click);
			aContextMenu.MenuItems.Add(mnu_pedestrians);

			mnu_vehicles = new MenuItem("&Vehicles");
			mnu_vehicles.Click += new EventHandler(this.mnu_vehicles_Click);
			aContextMenu.MenuItems.Add(mnu_vehicles);

			mnu_trees = new MenuItem("&Trees");
			mnu_trees.Click += new EventHandler(this.mnu_trees_Click);
			aContextMenu.MenuItems.Add(mnu_trees);

			mnu_trees_shading = new MenuItem("&Tree shading");
			mnu_trees_shading.Click += new EventHandler(this.mnu_trees_shading_Click);
			aContextMenu.MenuItems.Add(mnu_trees_shading);


			if (l_isSimpleView == false)
				{
				mnu_sep2 = new MenuItem("-");
				aContextMenu.MenuItems.Add(mnu_sep2);

				mnu_title = new MenuItem("&Title");
				mnu_title.Click += new EventHandler(this.mnu_title_Click);
				aContextMenu.MenuItems.Add(mnu_title);

				mnu_crossection = new MenuItem("Cross-&Section");
				mnu_crossection.Click += new EventHandler(this.mnu_crossection_Click);
				aContextMenu.MenuItems.Add(mnu_crossection);

				mnu_ruler = new MenuItem("&Dimensions");
				mnu_ruler.Click += new EventHandler(this.mnu_ruler_Click);
				aContextMenu.MenuItems.Add(mnu_ruler);

				mnu_topdown = new MenuItem("&Plan");
				mnu_topdown.Click += new EventHandler(this.mnu_topdown_Click);
				aContextMenu.MenuItems.Add(mnu_topdown);

				mnu_scale = new MenuItem("Scale &Bar");
				mnu_scale.Click += new EventHandler(this.mnu_scale_Click);
				aContextMenu.MenuItems.Add(mnu_scale);
				}
			else
				{
				// Each chained assignment gives the check mark and the diagram flag the same
				// value.
				aStreetDiagram.ShowPedestrians = mnu_pedestrians.Checked = true;
				aStreetDiagram.ShowVehicles = mnu_vehicles.Checked = true;
				aStreetDiagram.ShowTrees = mnu_trees.Checked = true;
				aStreetDiagram.ShowTreesShaded = mnu_trees_shading.Checked = false;
				}

			this.ContextMenu = aContextMenu;
			}

		/// <summary>
		/// Copies the diagram's flags onto the check marks. It touches the five layout items, which
		/// are created only outside simple view.
		/// </summary>
		public void UpdateContextMenu()
			{
			this.mnu_scale.Checked = this.aStreetDiagram.ShowScale;
			this.mnu_topdown.Checked = this.aStreetDiagram.ShowTopDown;
			this.mnu_ruler.Checked = this.aStreetDiagram.ShowRuler;
			this.mnu_crossection.Checked = this.aStreetDiagram.ShowCrossSection;
			this.mnu_title.Checked = this.aStreetDiagram.ShowTitle;
			this.mnu_trees_shading.Checked = this.aStreetDiagram.ShowTreesShaded;
			this.mnu_pedestrians.Checked = this.aStreetDiagram.ShowPedestrians;
			this.mnu_vehicles.Checked = this.aStreetDiagram.ShowVehicles;
			this.mnu_trees.Checked = this.aStreetDiagram.ShowTrees;
			}

		private void mnu_copy_Click(object sender, System.EventArgs e)
			{
			// The bitmap matches the client area; passing true keeps it on the clipboard after the
			// application exits.
			Clipboard.SetDataObject(this.GetImage(), true);
			}

		/// <summary>
		/// Every toggle handler follows the same order: flip the check mark, push it into the
		/// diagram and, once Draw has run, into the stored route, notify subscribers, and then
		/// request a redraw.
		/// </summary>
		private void mnu_pedestrians_Click(object sender, System.EventArgs e)
			{
			this.mnu_pedestrians.Checked = !this.mnu_pedestrians.Checked;
			aStreetDiagram.ShowPedestrians = this.mnu_pedestrians.Checked;
			if (this.l_RouteData != null)
				{
				this.l_RouteData.ShowPedestrians = this.mnu_pedestrians.Checked;
				}
			if (onVisibleElementsChanged != null)
				{
				onVisibleElementsChanged();
				}
			this.isRedrawRequired = true;
			}

		private void mnu_vehicles_Click(object sender, System.EventArgs e)
			{
			this.mnu_vehicles.Checked = !this.mnu_vehicles.Checked;
			aStreetDiagram.ShowVehicles = this.mnu_vehicles.Checked;
			if (this.l_RouteData != null)
				{
				this.l_RouteData.ShowVehicles = this.mnu_vehicles.Checked;
				}
			if (onVisibleElementsChanged != null)
				{
				onVisibleElementsChanged();
				}
			this.isRedrawRequired = true;
			}

		private void mnu_trees_Click(object sender, System.EventArgs e)
			{
			this.mnu_trees.Checked = !this.mnu_trees.Checked;
			aStreetDiagram.ShowTrees = this.mnu_trees.Checked;
			if (this.l_RouteData != null)
				{
				this.l_RouteData.ShowTrees = this.mnu_trees.Checked;
				}
			if (onVisibleElementsChanged != null)
				{
				onVisibleElementsChanged();
				}
			this.isRedrawRequired = true;
			}

		private void mnu_trees_shading_Click(object sender, System.EventArgs e)
			{
			this.mnu_trees_shading.Checked = !this.mnu_trees_shading.Checked;
			aStreetDiagram.ShowTreesShaded = this.mnu_trees_shading.Checked;
			if (this.l_RouteData != null)
				{
				this.l_RouteData.ShowTreesShaded = this.mnu_trees_shading.Checked;
				}
			if (onVisibleElementsChanged != null)
				{
				onVisibleElementsChanged();
				}
			this.isRedrawRequired = true;
			}

		private void mnu_title_Click(object sender, System.EventArgs e)
			{
			this.mnu_title.Checked = !this.mnu_title.Checked;
			aStreetDiagram.ShowTitle = this.mnu_title.Checked;
			if (this.l_RouteData != null)
				{
				this.l_RouteData.ShowTitle = this.mnu_title.Checked;
				}
			if (onVisibleElementsChanged != null)
				{
				onVisibleElementsChanged();
				}
			this.isRedrawRequired = true;
			}

		private void mnu_crossection_Click(object sender, System.EventArgs e)
			{
			this.mnu_crossection.Checked = !this.mnu_crossection.Checked;
			aStreetDiagram.ShowCrossSection = this.mnu_crossection.Checked;
			if (this.l_RouteData != null)
				{
				this.l_RouteData.ShowCrossSection = this.mnu_crossection.Checked;
				}
			if (onVisibleElementsChanged != null)
				{
				onVisibleElementsChanged();
				}
			this.isRedrawRequired = true;
			}

		private void mnu_ruler_Click(object sender, System.EventArgs e)
			{
			this.mnu_ruler.Checked = !this.mnu_ruler.Checked;
			aStreetDiagram.ShowRuler = this.mnu_ruler.Checked;
			if (this.l_RouteData != null)
				{
				this.l_RouteData.ShowRuler = this.mnu_ruler.Checked;
				}
			if (onVisibleElementsChanged != null)
				{
				onVisibleElementsChanged();
				}
			this.isRedrawRequired = true;
			}

		private void mnu_topdown_Click(object sender, System.EventArgs e)
			{
			this.mnu_topdown.Checked = !this.mnu_topdown.Checked;
			aStreetDiagram.ShowTopDown = this.mnu_topdown.Checked;
			if (this.l_RouteData != null)
				{
				this.l_RouteData.ShowTopDown = this.mnu_topdown.Checked;
				}
			if (onVisibleElementsChanged != null)
				{
				onVisibleElementsChanged();
				}
			this.isRedrawRequired = true;
			}

		private  void mnu_scale_Click(object sender, System.EventArgs e)
			{
			this.mnu_scale.Checked = !this.mnu_scale.Checked;
			aStreetDiagram.ShowScale = this.mnu_scale.Checked;
			if (this.l_RouteData != null)
				{
				this.l_RouteData.ShowScale = this.mnu_scale.Checked;
				}
			if (onVisibleElementsChanged != null)
				{
				onVisibleElementsChanged();
				}
			this.isRedrawRequired = true;
			}

		/// <summary>
		/// Raised with no arguments after any menu toggle; listeners can read the new flags from
		/// aStreetDiagram.
		/// </summary>
		public delegate void VisibleElementsChanged();
		public event VisibleElementsChanged onVisibleElementsChanged;


		/// <summary>
		/// Copies aRouteData's content into the control's own RouteData, creating that object on
		/// the first call. It then installs the shadings, sets the flags and requests one redraw.
		/// </summary>
		public  void Draw(RouteData aRouteData, ShadingTypeCollection Shadings)
			{
			if (l_RouteData == null)
				{
				l_RouteData = new RouteData();
				}
			RouteData.Copy(aRouteData,l_RouteData);

			aStreetDiagram.Shadings = Shadings;

			// Simple view forces the title and cross-section on and the ruler, plan and scale bar
			// off. It keeps the four element toggles as the user left them and ignores those flags
			// in aRouteData.
			if (this.l_isSimpleView==true)
				{
				aStreetDiagram.ShowTitle = true;
				aStreetDiagram.ShowCrossSection = true;
				aStreetDiagram.ShowRuler = false;
				aStreetDiagram.ShowTopDown = false;
				aStreetDiagram.ShowScale = false;

				aStreetDiagram.ShowPedestrians = mnu_pedestrians.Checked;
				aStreetDiagram.ShowVehicles = mnu_vehicles.Checked;
				aStreetDiagram.ShowTrees = mnu_trees.Checked;
				aStreetDiagram.ShowTreesShaded = mnu_trees_shading.Checked;
				}
			else
				{
				// Full view takes every flag from the route and mirrors it into the menu, so each
				// new route overwrites earlier menu choices.
				aStreetDiagram.ShowTitle = mnu_title.Checked = aRouteData.ShowTitle;
				aStreetDiagram.ShowCrossSection = mnu_crossection.Checked = aRouteData.ShowCrossSection;
				aStreetDiagram.ShowRuler = mnu_ruler.Checked = aRouteData.ShowRuler;
				aStreetDiagram.ShowTopDown = mnu_topdown.Checked = aRouteData.ShowTopDown;
				aStreetDiagram.ShowScale = mnu_scale.Checked = aRouteData.ShowScale;

				aStreetDiagram.ShowPedestrians = mnu_pedestrians.Checked = aRouteData.ShowPedestrians;
				aStreetDiagram.ShowVehicles = mnu_vehicles.Checked = aRouteData.ShowVehicles;
				aStreetDiagram.ShowTrees = mnu_trees.Checked = aRouteData.ShowTrees;
				aStreetDiagram.ShowTreesShaded = mnu_trees_shading.Checked = aRouteData.ShowTreesShaded;
				}

			this.isRedrawRequired = true;
			}

		protected override void OnPaint(PaintEventArgs pe)
			{
			// Paint messages only raise the flag; drawing uses a new Graphics from CreateGraphics
			// rather than pe.Graphics.
			this.isRedrawRequired = true;
			base.OnPaint(pe);
			}

	

		/// <summary>
		/// Polls every 50 ms while the handle exists.
		/// </summary>
		private void StartDrawThread()
			{
			while (this.Created)
				{
				if (this.isRedrawRequired)
					{
					// The flag is cleared before drawing, so a request that arrives during a pass
					// triggers another pass rather than being lost.
					this.isRedrawRequired = false;

					using (Graphics g = this.CreateGraphics())
						aStreetDiagram.DrawOffScreen(l_RouteData, g,new Size(this.Width,this.Height));
					}
				Thread.Sleep(50);
				}
			}

		/// <summary>
		/// The overloads chain: client size, then the stored route, then a new Bitmap, then the
		/// shared drawing routine.
		/// </summary>
		public Image GetImage()
			{
			return GetImage(ClientRectangle.Width,ClientRectangle.Height);
			}

		public Image GetImage(int PixelWidth, int PixelHeight)
			{
			return GetImage(l_RouteData,PixelWidth,PixelHeight);
			}

		/// <summary>
		/// Fills the whole image white, then draws with Draw rather than DrawOffScreen and returns
		/// the same instance it was given. For example, a 400×300 bitmap gets a white fill from 0,0
		/// to 400,300 and is then drawn at Size(400,300).
		/// </summary>
		public Image GetImage(Image anImage, RouteData aRouteData)
			{
			int W  = anImage.Width;
			int H = anImage.Height;

			Graphics g = Graphics.FromImage(anImage);

			g.FillRectangle(new SolidBrush(Color.White),0,0,W,H);

			aStreetDiagram.Draw(aRouteData,g,new Size(W,H));

			g.Dispose();

			return anImage;
			}


		public Image GetImage(RouteData aRouteData, int PixelWidth, int PixelHeight)
			{
			// The caller owns the returned Bitmap. GDI+ rejects zero or negative sizes, such as a
			// zero-sized client area reaching here through GetImage().
			Image anImage= new Bitmap(PixelWidth, PixelHeight);
			return GetImage(anImage,aRouteData);
			}
		}
	
	}
