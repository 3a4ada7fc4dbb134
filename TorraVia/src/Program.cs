using System;
using System.IO;
using System.Windows.Forms;
using TorraVia.Utils;

namespace TorraVia
{
	/// <summary>
	/// The start of the program: opens the main window on a new model, or on the model file named
	/// on the command line. A second start with a file path hands the path to the running window.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string path = args.Length > 0 ? args[0] : null;
			try
			{
				new Remoting.Server().StartServer();
			}
			catch (Exception)
			{
				// Another start serves the channel: hand it the file and end.
				if (path != null)
				{
					Remoting.SendDocumentPath(Path.GetFullPath(path));
					return;
				}
			}
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(path));
		}
	}
}
