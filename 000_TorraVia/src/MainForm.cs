using System;
using System.IO;
using System.Windows.Forms;
using TorraVia.PluginManager;
using TorraVia.Utils;

namespace TorraVia
{
	/// <summary>
	/// The main window: joins the parts of the program around one model.
	/// </summary>
	public class MainForm : Form
	{
		public MainForm(string modelPath)
		{
			Text = "TorraVia";
			Width = 1280;
			Height = 800;

			// The first touch of the plugin manager loads the PlugIns folder beside the exe.
			PluginManagerInstance plugins = PluginManagerInstance.Instance;

			Remoting.RemoteObject.DocumentPathReceived += OnDocumentPathReceived;
			OpenModel(modelPath);
		}

		/// <summary>
		/// Opens the model file at path, or a new model when path is null.
		/// </summary>
		public void OpenModel(string path)
		{
			Text = path == null ? "TorraVia" : "TorraVia - " + Path.GetFileName(path);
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
			base.OnFormClosed(e);
		}
	}
}
