using System.IO;
using System.Windows.Forms;
using TorraVia.D3D;
using TorraVia.DataStructures;
using TorraVia.DataStructures.URBResource;
using TorraVia.Tests.Analysis;
using Xunit;

namespace TorraVia.Tests.Start
{
	public class MainFormTests
	{
		[Fact]
		public void WindowOpensAModelFileWithItsStatisticsShadingAndDevice()
		{
			MainDataStructure m = AnalysisModel.Square();
			StatsData.CalculateAllStatsVariables(m);
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".urb");
			URBResourceList saved = new URBResourceList();
			saved.Add(new URBResource { type = URBResource.URBResourceType.ImportURBFile, loadedMainData = m });
			saved.Save(file, true);
			try
			{
				using (MainForm form = new MainForm(file))
				{
					form.Show();
					Application.DoEvents();
					MainDataStructure opened = form.mainData;
					// The derived geometry is rebuilt on opening, so the statistics come out as saved.
					Assert.Equal(new[] { m.Stats.statsFootPrint, m.Stats.statsGFA, m.Stats.statsNumberOfUnits, m.Stats.statsEnvelope, m.Stats.statAreaPavement },
						new[] { opened.Stats.statsFootPrint, opened.Stats.statsGFA, opened.Stats.statsNumberOfUnits, opened.Stats.statsEnvelope, opened.Stats.statAreaPavement });
					Assert.NotEmpty(opened.Settings.BlockLegend);
					Assert.NotNull(Direct3DDevice.Instance.device);
					form.Close();
				}
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
