using System;
using System.Windows.Forms;

namespace TorraVia
{
	/// <summary>
	/// The start of the program: opens the main window on a new model, or on the model file named
	/// on the command line.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
		}
	}
}
