// Plain stand-in of the DevExpress UI library (DevExpress.Utils): the appearance settings that a
// plugin toolbar returns and that the track bar carries.
using System.Drawing;

namespace DevExpress.Utils
{
	public class AppearanceObject
	{
		public Color BackColor { get; set; }
		public AppearanceOptions Options { get; } = new AppearanceOptions();
	}

	public class AppearanceOptions
	{
		public bool UseBackColor { get; set; }
	}
}
