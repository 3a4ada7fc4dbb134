using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SharpDX;
using TorraVia.D3D;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Corners;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.Events;
using TorraVia.DataStructures.Network;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Settings;
using TorraVia.DataStructures.URBResource;
using TorraVia.Diagrams.Legend3D;
using TorraVia.Diagrams.Plan;
using TorraVia.Diagrams.Section;
using TorraVia.Diagrams.StreetscapePro;
using TorraVia.PluginManager;
using TorraVia.RenderStructures;
using TorraVia.Shaders;
using TorraVia.Textures;
using TorraVia.Utils;
using Color = System.Drawing.Color;

namespace TorraVia
{
	/// <summary>
	/// The main window: joins the parts of the program around one model.
	/// </summary>
	public class MainForm : Form
	{
		public MainDataStructure mainData;
		public readonly KeyboardDeviceHook keyboard = new KeyboardDeviceHook();
		private readonly TabControl views = new TabControl { Dock = DockStyle.Fill };
		private readonly Panel view3D = new Panel { Dock = DockStyle.Fill };
		private RenderStructure renderStructure;
		private readonly PlanControl planView = new PlanControl { Dock = DockStyle.Fill, DrawingScale = 2 };
		private readonly LegendControl planLegend = new LegendControl { Dock = DockStyle.Right, Width = 160 };
		private readonly SectionControl sectionView = new SectionControl { Dock = DockStyle.Fill };
		// Unthreaded: the streetscape then draws on the window's thread.
		private readonly StreetDiagramControl streetView = new StreetDiagramControl(false, false) { Dock = DockStyle.Fill };
		private readonly Legend3DControl legend3D = new Legend3DControl { Dock = DockStyle.Right, Width = 160 };

		public MainForm(string modelPath)
		{
			Text = "TorraVia";
			Width = 1280;
			Height = 800;

			// The first touch of the plugin manager loads the PlugIns folder beside the exe.
			PluginManagerInstance plugins = PluginManagerInstance.Instance;

			AddView("3D", view3D);
			views.TabPages[0].Controls.Add(legend3D);
			Panel plan = new Panel { Dock = DockStyle.Fill };
			plan.Controls.Add(planView);
			plan.Controls.Add(planLegend);
			AddView("Plan", plan);
			AddView("Section", sectionView);
			AddView("Streetscape", streetView);
			streetView.onVisibleElementsChanged += OnStreetscapeElementsChanged;
			Controls.Add(views);
			KeyPreview = true;
			KeyDown += (s, e) => { SetKey(e.KeyCode, true); keyboard.UpdateNumberString(e.KeyCode); };
			KeyUp += (s, e) => SetKey(e.KeyCode, false);
			view3D.Resize += OnView3DResize;

			Remoting.RemoteObject.DocumentPathReceived += OnDocumentPathReceived;
			OpenModel(modelPath);
		}

		private void AddView(string name, Control view)
		{
			TabPage page = new TabPage(name);
			page.Controls.Add(view);
			views.TabPages.Add(page);
		}

		/// <summary>
		/// Opens the model file at path, or a new model when path is null.
		/// </summary>
		public void OpenModel(string path)
		{
			MainDataStructure opened;
			try { opened = LoadModel(path); }
			catch (Exception e)
			{
				// A file that cannot be read as a model: the user is told, and the window keeps the
				// open model, or opens a new one at the start.
				MessageBox.Show(e.Message, "TorraVia", MessageBoxButtons.OK, MessageBoxIcon.Error);
				if (mainData != null) return;
				opened = new MainDataStructure();
				path = null;
			}
			mainData = opened;
			// A saved model does not hold its derived geometry (route links and corners, block
			// outlines and areas, city item areas): it is rebuilt before the statistics, which the
			// plan's statistic shadings read, and the shading library.
			new NetworkParser().ParseNetwork(mainData.Blocks, mainData.Routes, mainData.Nodes, BlockSettingsDatabase.Instance.DefaultBlocks[0]);
			foreach (RouteData r in mainData.Routes)
				r.GenerateAttributes(mainData.Routes, mainData.Nodes, new CornerCollectionData(), mainData.Settings, true, true, false);
			foreach (BlockData b in mainData.Blocks)
			{
				b.SetOutsideCornerPoints(mainData.Routes);
				b.RecomputeAllVariables(mainData.Routes, mainData.Nodes, mainData.Defaults, true);
			}
			foreach (CityItemData c in mainData.CityItems)
				c.RecomputeAllVariables(mainData.Defaults);
			StatsData.CalculateAllStatsVariables(mainData);
			mainData.shadingLibrary.Initialize(mainData);
			Open3DModel();
			Text = path == null ? "TorraVia" : "TorraVia - " + Path.GetFileName(path);
			RedrawDiagrams();
			FitPlanToModel();
		}

		/// <summary>
		/// Fits the plan to the screen rectangle of the model's nodes; an empty model keeps the plan
		/// as it is. The plan's size is known once the window is shown.
		/// </summary>
		private void FitPlanToModel()
		{
			if (mainData.Nodes.Count == 0 || !Visible) return;
			PointF[] p = mainData.Nodes.Select(n => new PointF(n.Position.X, n.Position.Y)).ToArray();
			planView.aPlanDiagram.GetTransformMatrix(planView.Size, mainData.Settings).TransformPoints(p);
			planView.ZoomToRectangle(System.Drawing.Rectangle.FromLTRB((int)Math.Floor(p.Min(q => q.X)), (int)Math.Floor(p.Min(q => q.Y)),
				(int)Math.Ceiling(p.Max(q => q.X)), (int)Math.Ceiling(p.Max(q => q.Y))));
		}

		private void RedrawDiagrams()
		{
			// The plan recomputes the shading and fills the legends that the legend control copies.
			planView.RedrawControl(mainData);
			planLegend.RedrawControl(mainData);
			sectionView.ElementSegments = SectionControl.CompileElementSegmentCollection(mainData, out sectionView.Trees);
			Vector3 from = mainData.Settings.SectionSettings.SectionFromPosition, to = mainData.Settings.SectionSettings.SectionToPosition;
			sectionView.DrawingScale = Math.Max(1, sectionView.Width) / Math.Max(1f, Vector3.Distance(from, to));
			sectionView.PointMiddleWorld = (from + to) * 0.5f;
			sectionView.RedrawControl(mainData);
			if (mainData.Routes.Count > 0) streetView.Draw(mainData.Routes[0], mainData.ShadingCollection);
			legend3D.RedrawControl(mainData);
		}

		// The streetscape's menu toggles change only its own copy of the route; they are kept in the
		// model's route.
		private void OnStreetscapeElementsChanged()
		{
			if (mainData.Routes.Count == 0) return;
			RouteData route = mainData.Routes[0];
			StreetDiagram shown = streetView.aStreetDiagram;
			route.ShowTitle = shown.ShowTitle; route.ShowCrossSection = shown.ShowCrossSection; route.ShowRuler = shown.ShowRuler;
			route.ShowTopDown = shown.ShowTopDown; route.ShowScale = shown.ShowScale; route.ShowPedestrians = shown.ShowPedestrians;
			route.ShowVehicles = shown.ShowVehicles; route.ShowTrees = shown.ShowTrees; route.ShowTreesShaded = shown.ShowTreesShaded;
		}

		/// <summary>
		/// The model the window opens: a new one, or the MainData held by the URB resource file at
		/// path (gzip-compressed or plain XML), whose custom data then becomes the current one.
		/// </summary>
		public static MainDataStructure LoadModel(string path)
		{
			if (string.IsNullOrEmpty(path)) return new MainDataStructure();
			bool isZipped;
			using (FileStream s = File.OpenRead(path)) isZipped = s.ReadByte() == 0x1f && s.ReadByte() == 0x8b;
			URBResourceList resources = new URBResourceList();
			resources.Load(path, isZipped);
			URBResource resource = resources.LastOrDefault(r => r.loadedMainData != null);
			if (resource == null) throw new InvalidDataException(path + " holds no model (MainData).");
			CustomData.Copy(resource.loadedCustomData, CustomData.Instance);
			CustomLandUsesLibraryData.Copy(resource.loadedCustomLandUses, CustomLandUsesLibraryData.Instance);
			return resource.loadedMainData;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// The section's scale follows the control's width, known once the window is shown.
			RedrawDiagrams();
			FitPlanToModel();
			if (!Direct3DDevice.Instance.InitializeGraphics(view3D))
				return;
			renderStructure = new RenderStructure(Direct3DDevice.Instance);
			renderStructure.CreateObjects(Direct3DDevice.Instance);
			Open3DModel();
			view3D.Paint += (s, ev) => Render3D();
			Application.Idle += OnIdle;
		}

		// Animations (exploded floors, camera fly-to) advance one frame per idle pass; the empty
		// BeginInvoke brings the next pass.
		private void OnIdle(object sender, EventArgs e)
		{
			if (renderStructure != null && (renderStructure.isAnimating || ViewPoint.Instance.isTransitioning))
			{
				Render3D();
				BeginInvoke((Action)delegate { });
			}
		}

		/// <summary>
		/// A newly opened model: zero point and north on the camera, ground, sky and compass, the
		/// sky texture, then the whole scene.
		/// </summary>
		private void Open3DModel()
		{
			if (renderStructure == null)
				return;
			SharpDX.Direct3D9.Device dev = Direct3DDevice.Instance.device;
			RenderStructure rs = renderStructure;
			SettingsCoordinatesData c = mainData.Settings.CoordinateSettings;
			SettingsSunSkyData sky = mainData.Settings.SunSkySettings;
			ViewPoint.Instance.ZeroPoint = c.ZeroPoint;
			ViewPoint.Instance.ResetViewPoint(c.ZeroPoint, c.NorthAzimuth);
			rs.groundPlane.ZeroPoint = rs.skyBox.ZeroPoint = rs.compassLetters.ZeroPoint = c.ZeroPoint;
			rs.groundPlane.NorthAzimuth = rs.skyBox.NorthAzimuth = rs.compassLetters.NorthAzimuth = c.NorthAzimuth;
			rs.groundPlane.Xdim = c.GroundPlaneWidth;
			rs.groundPlane.Ydim = c.GroundPlaneHeight;
			rs.groundPlane.UpdateGroundPlaneMesh(dev);
			rs.groundPlane.UpdateGridLines(dev);
			TextureManager.Instance.UpdateSkyBoxTexture(dev, sky.SkyIsGradient, sky.DrawCompass, sky.bottomColor, sky.topColor, sky.BackgroundImage);
			Update3DModel(null);
		}

		/// <summary>
		/// Rebuilds the parts of the scene whose flags are raised (all of them for null), then the
		/// selection.
		/// </summary>
		public void Update3DModel(RenderStructureUpdateFlags f)
		{
			if (renderStructure == null)
				return;
			SharpDX.Direct3D9.Device dev = Direct3DDevice.Instance.device;
			RenderStructure rs = renderStructure;
			MainDataStructure m = mainData;
			bool all = f == null || f.isUpdateAllRenderStructures;
			lock (typeof(RenderStructure))
			{
				if (all || f.isUpdateRoutes || f.isUpdateNodes)
					rs.routeCollection.Update(dev, m, m.Routes, m.Nodes);
				if (all || f.isUpdateBlocks || f.isUpdateRoutes)
					rs.blockCollection.Update(dev, m, m.Routes, m.Blocks);
				if (all || f.isUpdateTrees || f.isUpdateRoutes || f.isUpdateBlocks)
					rs.treeCollection.Update(dev, m.Routes, m.Trees, m.Blocks);
				if (all || f.isUpdateCityItems || f.isUpdateBlocks)
				{
					rs.cityItemCollection.Update(dev, m.CityItems, m.Blocks, m);
					rs.cityMeshCollection.Update(dev, m.CityItems, m.Blocks, m.GeneralObjects, m);
				}
				if (all || f.isUpdateGraphicsObjects)
					rs.graphicsCollection.Update(m.GraphicsObjects, dev);
				if (all || f.isUpdateGroundPlaneImages)
					rs.imagePlaneCollection.Update(dev, Color.White, false, m.ImagePlanes);
				if (all || f.isUpdateDXFGroundMaps)
					rs.dxfBaseMapObject.Update(dev, m.DXFBaseMaps);
				rs.HighlightSelected(dev, m);
			}
			if (f != null)
				f.SetToFalse();
			view3D.Invalidate();
		}

		/// <summary>
		/// One frame: camera, sun light and flare, animation, labels, the scene, then Present.
		/// </summary>
		private void Render3D()
		{
			if (renderStructure == null)
				return;
			Direct3DDevice d3d = Direct3DDevice.Instance;
			SharpDX.Direct3D9.Device dev = d3d.device;
			RenderStructure rs = renderStructure;
			SettingsSunSkyData sun = mainData.Settings.SunSkySettings;
			lock (typeof(RenderStructure))
			{
				ViewPoint.Instance.UpdatePosition();
				ViewPoint.Instance.UpdateViewPoint(dev);
				// The sun's azimuth runs clockwise from north, and north lies NorthAzimuth degrees
				// from +X.
				double azimuth = (mainData.Settings.CoordinateSettings.NorthAzimuth - sun.SunAzimuth) * Math.PI / 180;
				Lights.Instance.SetDynamicLight(ViewPoint.Instance.GetViewRectangle(dev, 2000, 500), azimuth, sun.SunAltitude * Math.PI / 180);
				Lights.Instance.SetupLights(dev, rs.RedShift);
				Vector3 sunPosition = Vector3.Normalize(Lights.Instance.Position - Lights.Instance.LookAt) * 30000;
				rs.lensFlareObject.sunPosition = sunPosition;
				rs.lensFlareRingsObject.sunPosition = sunPosition;
				if (rs.isAnimating)
					rs.UpdateAnimation(dev, mainData);
				rs.LabelsCollection.Update(mainData, dev, Font, Color.Black);
				TextureManager t = TextureManager.Instance;
				rs.Render(d3d, t.MainRenderTargetSurface, t.MainDepthStencilSurface, t.ShadowsEnabled, t.isUseSSAO);
				dev.Present();
			}
		}

		private void OnView3DResize(object sender, EventArgs e)
		{
			Direct3DDevice d3d = Direct3DDevice.Instance;
			if (d3d.device == null || d3d.IsFullScreen || d3d.ResetSuspended || view3D.ClientSize.Width <= 0 || view3D.ClientSize.Height <= 0)
				return;
			d3d.RefreshPresentParameters(view3D);
			d3d.ResetDevice();
			view3D.Invalidate();
		}

		private void SetKey(Keys key, bool down)
		{
			// Windows Forms reports Shift, Ctrl and Alt without a side; KeyCombination tests the
			// left and right codes.
			keyboard.state[key] = down;
			if (key == Keys.ShiftKey) keyboard.state[Keys.LShiftKey] = down;
			if (key == Keys.ControlKey) keyboard.state[Keys.LControlKey] = down;
			if (key == Keys.Menu) keyboard.state[Keys.LMenu] = down;
		}

		private void OnDocumentPathReceived(string documentPath)
		{
			// Raised on a remoting thread: the model is opened on the window's thread.
			if (IsHandleCreated)
				BeginInvoke((Action)(() => OpenModel(documentPath)));
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Remoting.RemoteObject.DocumentPathReceived -= OnDocumentPathReceived;
			TextureManager.Instance.ReleaseAllTextures();
			ShaderManager.Instance.ReleaseAllShaders();
			Direct3DDevice.Instance.device?.Dispose();
			base.OnFormClosed(e);
		}
	}
}
