/*
 * Saves a model to a temporary .urb file, opens it in a shown MainForm and runs checks on the
 * loaded window, deleting the file afterwards even if a check fails. One test compares saved and
 * reopened statistics; the other finds the PlanControl in the control tree and checks that the
 * plan's transform fits the model's nodes inside it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TorraVia.D3D;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.URBResource;
using TorraVia.Diagrams.Plan;
using TorraVia.Tests.Analysis;
using Xunit;
using Vector3 = SharpDX.Vector3;

namespace TorraVia.Tests.Start
{
	public class MainFormTests
	{
		// Saves the model to a .urb file, opens it in a shown main window and hands the window to check.
		static void Open(MainDataStructure m, Action<MainForm> check)
		{
			// A random file name keeps concurrent runs from clashing.
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".urb");
			URBResourceList saved = new URBResourceList();
			// The model is wrapped as an ImportURBFile resource in a one-item list, which is what
			// gets saved.
			saved.Add(new URBResource { type = URBResource.URBResourceType.ImportURBFile, loadedMainData = m });
			saved.Save(file, true);
			try
			{
				using (MainForm form = new MainForm(file))
				{
					form.Show();
					// Pumps queued window messages so the shown form's pending events run before
					// the checks.
					Application.DoEvents();
					check(form);
					form.Close();
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		static T Find<T>(Control c) where T : Control
		{
			// Searches depth-first. It returns the control itself when it is a T, otherwise the
			// first match found among its children in order, or null when none matches.
			return c as T ?? c.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(x => x != null);
		}

		[Fact]
		public void WindowOpensAModelFileWithItsStatisticsShadingAndDevice()
		{
			MainDataStructure m = AnalysisModel.HomesParkKiosk(out BlockData homes, out BlockData park, out CityItemData kiosk);
			Open(m, form =>
			{
				MainDataStructure opened = form.mainData;
				// The derived geometry, the kiosk's floor area among it, is rebuilt on opening, so
				// the statistics come out as saved.
				Assert.Equal(new[] { m.Stats.statsFootPrint, m.Stats.statsGFA, m.Stats.statsNumberOfUnits, m.Stats.statsEnvelope, m.Stats.statAreaPavement },
					new[] { opened.Stats.statsFootPrint, opened.Stats.statsGFA, opened.Stats.statsNumberOfUnits, opened.Stats.statsEnvelope, opened.Stats.statAreaPavement });
				Assert.NotEmpty(opened.Settings.BlockLegend);
				Assert.NotNull(Direct3DDevice.Instance.device);
			});
		}

		[Fact]
		public void PlanOfAnOpenedModelLiesInsideTheControl()
		{
			// A 400×100 rectangle placed far from the origin, so fitting it into the plan needs
			// both a shift and a scale.
			Open(AnalysisModel.Build(new[] { new Vector3(500, 400, 0), new Vector3(900, 400, 0), new Vector3(900, 500, 0), new Vector3(500, 500, 0) }), form =>
			{
				PlanControl plan = Find<PlanControl>(form);
				PointF[] p = form.mainData.Nodes.Select(n => new PointF(n.Position.X, n.Position.Y)).ToArray();
				// TransformPoints rewrites the array in place, turning node positions into control
				// pixels.
				plan.aPlanDiagram.GetTransformMatrix(plan.Size, form.mainData.Settings).TransformPoints(p);
				Assert.All(p, q => Assert.True(q.X >= 0 && q.X <= plan.Width && q.Y >= 0 && q.Y <= plan.Height, q + " outside " + plan.Size));
				// Fitted: the model spans the control's width or height.
				Assert.True(p.Max(q => q.X) - p.Min(q => q.X) > 0.9f * plan.Width || p.Max(q => q.Y) - p.Min(q => q.Y) > 0.9f * plan.Height);
			});
		}
	}
}
