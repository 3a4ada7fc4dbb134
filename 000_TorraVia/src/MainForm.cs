using System;
using System.Windows.Forms;
using TorraVia.PluginManager;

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
		}
	}
}
