using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TorraVia.D3D;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.URBResource;
using TorraVia.PluginManager;
using TorraVia.Shaders;
using TorraVia.Textures;
using TorraVia.Utils;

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

		public MainForm(string modelPath)
		{
			Text = "TorraVia";
			Width = 1280;
			Height = 800;

			// The first touch of the plugin manager loads the PlugIns folder beside the exe.
			PluginManagerInstance plugins = PluginManagerInstance.Instance;

			AddView("3D", view3D);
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
			mainData = LoadModel(path);
			Text = path == null ? "TorraVia" : "TorraVia - " + Path.GetFileName(path);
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
			Direct3DDevice.Instance.InitializeGraphics(view3D);
		}

		private void OnView3DResize(object sender, EventArgs e)
		{
			Direct3DDevice d3d = Direct3DDevice.Instance;
			if (d3d.device == null || d3d.IsFullScreen || d3d.ResetSuspended || view3D.ClientSize.Width <= 0 || view3D.ClientSize.Height <= 0)
				return;
			d3d.RefreshPresentParameters(view3D);
			d3d.ResetDevice();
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
