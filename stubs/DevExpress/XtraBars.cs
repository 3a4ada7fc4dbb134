// Plain stand-in of the DevExpress UI library (DevExpress.XtraBars): the toolbar types that the
// plugin interfaces name. No member of them is called in the project.
namespace DevExpress.XtraBars
{
	public class Bar
	{
	}

	public class BarItem
	{
	}

	public class BarItems : System.Collections.Generic.List<BarItem>
	{
	}
}
