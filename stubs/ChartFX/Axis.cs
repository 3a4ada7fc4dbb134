// Stand-in for the ChartFX charting library (namespace SoftwareFX.ChartFX), which is not served
// on NuGet. It holds only the axis members that TorraVia.Utils.Charts sets: the range, the step
// and the number of decimals of the labels. It draws nothing.
namespace SoftwareFX.ChartFX
{
	public class Axis
	{
		public double Min { get; set; }
		public double Max { get; set; }
		public double Step { get; set; }
		public AxisLabelsFormat LabelsFormat { get; } = new AxisLabelsFormat();
	}

	/// <summary>The format of an axis' labels (a class, since callers set its members through the property).</summary>
	public class AxisLabelsFormat
	{
		public int Decimals { get; set; }
	}
}
