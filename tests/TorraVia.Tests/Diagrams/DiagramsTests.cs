/*
 * Diagram tests draw the program's Windows Forms diagram controls into bitmaps and check pixel
 * colours at places worked out from the model. These controls are the plan, the legends, the
 * section, the streetscape, the printed-page preview, the land-use bar and the image placement.
 * Most tests start from BuildModel. Plan points are turned into bitmap pixels with the same
 * transform matrix the plan control draws with, and At reads the pixel nearest each point.
 * ColoursDown reduces one pixel column to its fills, so legends and streetscape sections can be
 * checked in top-to-bottom order. Mouse clicks are simulated by calling the protected
 * Control.OnMouseDown through reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SharpDX;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Corners;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Settings;
using TorraVia.Diagrams.CurrentImage;
using TorraVia.Diagrams.ImagePlacement;
using TorraVia.Diagrams.Legend3D;
using TorraVia.Diagrams.LegendLandUse;
using TorraVia.Diagrams.Plan;
using TorraVia.Diagrams.Section;
using TorraVia.Diagrams.StreetscapePro;
using Xunit;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace TorraVia.Tests.Diagrams
{
	// Runs under xvfb-run: the diagrams are Windows Forms controls drawing with GDI+.
	public class DiagramsTests
	{
		// The model's default route (pavement 2.5, two 3.5 carriageways, pavement 2.5; pavements raised 0.15)
		// from (0,-50) to (0,50), and a building block of the second group on the square (20,20)-(40,40).
		static MainDataStructure BuildModel()
		{
			MainDataStructure md = new MainDataStructure();
			RouteData route = new RouteData();
			// The new route starts as a copy of the model's default route, which supplies the
			// section widths listed above.
			RouteData.Copy(md.Defaults.DefaultRoute, route);
			route.fromPosition = new Vector3(0, -50, 0);
			route.toPosition = new Vector3(0, 50, 0);
			route.GroupID = md.Groups[0].ID;
			route.PhaseID = md.Phases[0].ID;
			md.Routes.AddNewRoute(route, md.Nodes, 1.0);
			md.Routes[0].GenerateAttributes(md.Routes, md.Nodes, new CornerCollectionData(), md.Settings, true, true, false);

			// A fresh block ID is taken before the block joins the collection.
			BlockData block = new BlockData { ID = md.Blocks.NewBlockID(), Name = "Block A", GroupID = md.Groups[1].ID, PhaseID = md.Phases[0].ID };
			block.Floors.Add(new FloorData { Name = "Ground", Use = FloorData.UseTypes.A1Retail });
			block.OutsideCornerPoints = new[] { new Vector3(20, 20, 0), new Vector3(40, 20, 0), new Vector3(40, 40, 0), new Vector3(20, 40, 0) };
			md.Blocks.Add(block);

			// The two groups get distinct colours, so the block's fill can be told apart from the
			// route's fill.
			md.Groups[0].ColorGroup = Color.Blue;
			md.Groups[1].ColorGroup = Color.Orange;
			// The grid is turned off so that grid lines never fall on a sampled pixel.
			md.Settings.PlanSettings.DrawingShowGrid = false;
			return md;
		}

		static void ShadeByGroup(MainDataStructure md)
		{
			// Blocks, city items and routes are all shaded by group, so the legends list group
			// colours.
			md.Settings.PlanSettings.BlockShadingSettings.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.Group;
			md.Settings.PlanSettings.CityItemShadingSettings.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.Group;
			md.Settings.PlanSettings.RouteShadingSettings.RouteShadingType = RouteShadingSettingsData.RouteShadingTypes.Group;
		}

		static Color At(Bitmap bmp, PointF p)
		{
			// Transformed points are fractional and are rounded to the nearest pixel.
			return bmp.GetPixel((int)Math.Round(p.X), (int)Math.Round(p.Y));
		}

		// The fills met going down one pixel column: runs of one colour at least 5 px long, other than white
		// and black (frames; text gives shorter runs).
		static List<int> ColoursDown(Bitmap bmp, int x, int top, int bottom)
		{
			List<int> colours = new List<int>();
			// run counts the pixels of the current colour. When the colour changes, or the last
			// row is reached, a long enough run is recorded and run is reset to 0, and the loop
			// increment brings it back to 1. For example, with rows 0 to 9 red, row 10 black and
			// rows 11 to 14 blue, and a bottom of 15, red is added at y = 9 with a run of 10. The
			// black row is skipped, and blue ends with a run of 4 at the bottom, so it is not
			// added.
			for (int y = top, run = 1; y < bottom; y++, run++)
			{
				int c = bmp.GetPixel(x, y).ToArgb();
				if (y + 1 == bottom || bmp.GetPixel(x, y + 1).ToArgb() != c)
				{
					if (run >= 5 && c != Color.White.ToArgb() && c != Color.Black.ToArgb())
						colours.Add(c);
					run = 0;
				}
			}
			return colours;
		}

		static List<int> LegendSwatchColours(MainDataStructure md)
		{
			// The colours are taken in block-legend then route-legend order, dropping headings and
			// graduated entries, which matches the order the legend controls draw their swatches.
			return md.Settings.BlockLegend.Concat(md.Settings.RouteLegend).Where(e => !e.isTextOnly && !e.isGraduated).Select(e => e.BackColor.ToArgb()).ToList();
		}

		[Fact]
		public void PlanBitmapShowsBlockRouteSectionsAndMarkerWhereTheModelPutsThem()
		{
			MainDataStructure md = BuildModel();
			md.Settings.PlanSettings.BlockShadingSettings.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.Group;
			// Streetscape shading fills each section with its own shading; "Asphalt" is no entry of the collection.
			md.Settings.PlanSettings.RouteShadingSettings.RouteShadingType = RouteShadingSettingsData.RouteShadingTypes.Streetscape;
			md.Routes[0][1].AppearanceColor = Color.Red;
			md.Routes[0][2].AppearanceColor = Color.Green;

			PlanControl plan = new PlanControl { DrawingScale = 4, isShowMarker1 = true, Marker1Position = new PointF(-25, 35) };
			Bitmap bmp = plan.GetBitmap(400, 400, md);

			// The points are a spot inside the block square, the middles of the carriageways at x
			// = 1.75 and x = -1.75, the marker, and a spot 5 units left of the marker. The 12 m
			// route spans x = -6 to 6, so its carriageways are at -3.5 to 0 and 0 to 3.5.
			PointF[] p = { new PointF(25, 35), new PointF(1.75f, 5), new PointF(-1.75f, 5), new PointF(-25, 35), new PointF(-30, 35) };
			// TransformPoints rewrites the array in place, turning plan coordinates into pixels of
			// the 400 × 400 bitmap.
			plan.aPlanDiagram.GetTransformMatrix(new Size(400, 400), md.Settings).TransformPoints(p);
			Assert.Equal(Color.Orange.ToArgb(), At(bmp, p[0]).ToArgb());
			Assert.Equal(Color.Red.ToArgb(), At(bmp, p[1]).ToArgb());
			Assert.Equal(Color.Green.ToArgb(), At(bmp, p[2]).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), At(bmp, p[3]).ToArgb());
			Assert.Equal(Color.White.ToArgb(), At(bmp, p[4]).ToArgb());
		}

		[Fact]
		public void PlanFillsBlocksWithTheirPhaseColourAndDetachedHomesWithTheC3Colour()
		{
			MainDataStructure md = BuildModel();
			// The detached home gets a new phase, using the ID that Phases.Add returns. Its square
			// is (20, -40) to (40, -20), directly below Block A.
			BlockData home = new BlockData { ID = md.Blocks.NewBlockID(), Name = "Block B", Type = BlockData.BlockTypes.Detached, GroupID = md.Groups[0].ID, PhaseID = md.Phases.Add(new PhaseData { ID = md.Phases.NewPhaseID() }) };
			home.Floors.Add(new FloorData { Name = "Ground", Use = FloorData.UseTypes.C3Residential });
			home.OutsideCornerPoints = new[] { new Vector3(20, -40, 0), new Vector3(40, -40, 0), new Vector3(40, -20, 0), new Vector3(20, -20, 0) };
			md.Blocks.Add(home);
			// Phase 0 is Block A's phase and phase 1 is the new phase of Block B.
			md.Phases[0].ColorPhase = Color.Green;
			md.Phases[1].ColorPhase = Color.Red;
			PlanControl plan = new PlanControl { DrawingScale = 4 };
			// Both points are block centres, and they are transformed only once. The later redraws
			// change only the shading, and the test relies on the matrix staying the same.
			PointF[] p = { new PointF(30, 30), new PointF(30, -30) };
			plan.aPlanDiagram.GetTransformMatrix(new Size(400, 400), md.Settings).TransformPoints(p);

			md.Settings.PlanSettings.BlockShadingSettings.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.Phase;
			Bitmap bmp = plan.GetBitmap(400, 400, md);
			Assert.Equal(new[] { Color.Green.ToArgb(), Color.Red.ToArgb() }, p.Select(q => At(bmp, q).ToArgb()));

			md.Settings.PlanSettings.BlockShadingSettings.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.LandUse;
			Color c3 = md.Defaults.GetDefaultFloorUseColor(FloorData.UseTypes.C3Residential);
			Assert.Equal(c3.ToArgb(), At(plan.GetBitmap(400, 400, md), p[1]).ToArgb());
			// The two use colours differ, so the C3 check shows the home took its own use's
			// colour.
			Assert.NotEqual(c3, md.Defaults.GetDefaultFloorUseColor(FloorData.UseTypes.A1Retail));
		}

		// A click on the plan reports the plan point under it, and nothing before there is a plan.
		[Fact]
		public void PlanClickReportsThePlanPoint()
		{
			PlanControl plan = new PlanControl { Size = new Size(400, 400), DrawingScale = 4 };
			List<Point> selected = new List<Point>();
			plan.onPositionSelected += p => selected.Add(p);
			// OnMouseDown is protected on Control, so it is reached by reflection to simulate a
			// click without showing a window.
			MethodInfo mouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
			PointF[] at = { new PointF(30, -30) };

			// The click comes before any model has been drawn, and no position may be reported.
			mouseDown.Invoke(plan, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
			Assert.Empty(selected);
			MainDataStructure md = BuildModel();
			plan.RedrawControl(md);
			// The control's own size is used because click coordinates are in control pixels.
			plan.aPlanDiagram.GetTransformMatrix(plan.Size, md.Settings).TransformPoints(at);
			mouseDown.Invoke(plan, new object[] { new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(at[0].X), (int)Math.Round(at[0].Y), 0) });
			// The event carries a whole-number Point, so the click is reported as the plan point
			// (30, -30).
			Assert.Equal(new[] { new Point(30, -30) }, selected);
		}

		[Fact]
		public void PlanLegendAnd3DLegendListTheEntriesTheShadingProduced()
		{
			MainDataStructure md = BuildModel();
			ShadeByGroup(md);
			md.Settings.PlanSettings.RouteShadingSettings.RouteShadingType = RouteShadingSettingsData.RouteShadingTypes.Phase;
			md.Phases[0].ColorPhase = Color.Green;
			PlanControl plan = new PlanControl { Size = new Size(300, 300), DrawingScale = 2 };
			plan.RedrawControl(md);

			List<int> expected = LegendSwatchColours(md);
			// The expected colours are the two group colours from the block legend, followed by
			// phase 0's colour from the route legend.
			Assert.Equal(new[] { Color.Blue.ToArgb(), Color.Orange.ToArgb(), Color.Green.ToArgb() }, expected);
			// A redraw while the host drags keeps the legends of the last full draw.
			plan.isSuspendDetailedDrawing = true;
			plan.RedrawControl(md);

			LegendControl legend = new LegendControl { Size = new Size(200, 200) };
			legend.RedrawControl(md);
			// The swatches are read down column 7 of the legend, and down column 10 of the 3D
			// legend below.
			Assert.Equal(expected, ColoursDown(legend.GetBitmap(200, 200, md), 7, 0, 200));

			Legend3DControl legend3D = new Legend3DControl { Size = new Size(200, 200) };
			legend3D.RedrawControl(md);
			Assert.Equal(expected, ColoursDown(legend3D.GetBitmap(200, 200, md), 10, 0, 200));
		}

		[Fact]
		public void SectionAcrossTheRouteShowsItsRaisedPavements()
		{
			MainDataStructure md = BuildModel();
			// The section line crosses the route at y = 0, from x = -20 to x = 20.
			md.Settings.SectionSettings.SectionFromPosition = new Vector3(-20, 0, 0);
			md.Settings.SectionSettings.SectionToPosition = new Vector3(20, 0, 0);
			SectionControl section = new SectionControl { Size = new Size(600, 300) };
			// The compile step returns the segments and fills the control's Trees field through
			// the out argument.
			section.ElementSegments = SectionControl.CompileElementSegmentCollection(md, out section.Trees);
			section.DrawingScale = 20;
			section.PointMiddleWorld = new Vector3(0, 0, 0);
			Bitmap bmp = section.GetBitmap(600, 300, md);

			// The profile line is the first dark pixel met going up from below the ground line (300 - 0.3 * 300).
			Func<float, int> profileTop = x =>
			{
				// The scale of 20 with the middle at x = 0 places plan x at pixel 300 + 20x.
				int px = 300 + (int)(x * 20), y = 230;
				while (bmp.GetPixel(px, y).GetBrightness() > 0.5f) y--;
				return y;
			};
			// The four segments are the route's four sections.
			Assert.Equal(4, section.ElementSegments.Count);
			// A point outside the route and a carriageway point show the same height, so the
			// carriageway lies at ground level.
			Assert.Equal(profileTop(-10), profileTop(1.75f));
			// The pavements are raised 0.15 m, which at 20 px per metre is 3 px higher on both
			// sides.
			Assert.Equal(profileTop(1.75f) - 3, profileTop(3.7f));
			Assert.Equal(profileTop(1.75f) - 3, profileTop(-3.7f));

			// A section painted before it is given a model shows its hint.
			using (SectionControl empty = new SectionControl { Size = new Size(300, 200) })
				empty.DrawToBitmap(new Bitmap(300, 200), new Rectangle(0, 0, 300, 200));
		}

		[Fact]
		public void StreetscapeImageShowsTheRouteSectionsInOrder()
		{
			MainDataStructure md = BuildModel();
			RouteData route = md.Routes[0];
			// Every section is set to "Solid" so that each one fills with its plain colour.
			for (int i = 0; i < route.Count; i++)
				route[i].AppearanceShading = "Solid";
			route[1].AppearanceColor = Color.Red;
			route[2].AppearanceColor = Color.Green;

			StreetDiagramControl street = new StreetDiagramControl(false, false);
			street.Draw(route, md.ShadingCollection);
			Bitmap bmp = (Bitmap)street.GetImage(400, 400);

			// 380 px between the margins for the 12 m route.
			Assert.Equal(new[] { Color.Red.ToArgb(), Color.Green.ToArgb() }, ColoursDown(bmp, 10 + (int)(4.25 * 380 / 12), 0, 400).Concat(ColoursDown(bmp, 10 + (int)(7.75 * 380 / 12), 0, 400)));

			// A control collapsed to no width still draws.
			street.Width = 0;
			street.Draw(route, md.ShadingCollection);
		}

		[Fact]
		public void StreetscapeShadowsRepaintABuildingOfUnknownShadingInItsColour()
		{
			MainDataStructure md = BuildModel();
			RouteData route = md.Routes[0];
			route.isShowShadow = true;
			// The left side gets a 3 m deep, 9 m high building whose shading name is not in the
			// collection and whose colour is purple.
			route.leftSide.statBuildingDepth = 3;
			route.leftSide.statBuildingHeight = 9;
			route.leftSide.buildingShading = "Brick";
			route.leftSide.buildingColor = Color.Purple;

			StreetDiagramControl street = new StreetDiagramControl(false, false);
			street.Draw(route, md.ShadingCollection);
			Bitmap bmp = (Bitmap)street.GetImage(400, 400);

			// 380 px between the margins for the 3 m building and the 12 m route.
			Assert.Contains(Color.Purple.ToArgb(), ColoursDown(bmp, 10 + 380 / 10, 0, 400));
		}

		[Fact]
		public void CurrentImagePageShowsThe3DImageWithinTheMargins()
		{
			MainDataStructure md = BuildModel();
			Rectangle bounds = new Rectangle(0, 0, 850, 1100);
			Margins margins = new Margins(100, 100, 100, 100);
			CurrentImageControl page = new CurrentImageControl { Size = new Size(300, 400) };
			Size shotSize = page.aCurrentImageView.GetRequiredPrintBitmapSize(bounds, margins, md);
			Bitmap shot = new Bitmap(shotSize.Width, shotSize.Height);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(shot))
				g.Clear(Color.Red);
			page.aCurrentImageView.CurrentViewBitmap = shot;
			// The paper size and bounds are given in hundredths of an inch, so the 100 margins are
			// 1 in.
			page.RedrawControl(md, new PaperSize("Letter", 850, 1100), bounds, margins, false);
			Bitmap bmp = new Bitmap(300, 400);
			page.DrawToBitmap(bmp, new Rectangle(0, 0, 300, 400));

			// The 280 px wide page sits from x = 10; its 1 in margins are 33 px.
			Assert.Equal(new[] { Color.White.ToArgb(), Color.Red.ToArgb(), Color.Red.ToArgb(), Color.White.ToArgb() }, new[] { 30, 60, 230, 270 }.Select(x => bmp.GetPixel(x, 200).ToArgb()));
		}

		[Fact]
		public void PrintedPlanPageHasTheLegendAndLeavesTheScreenScale()
		{
			MainDataStructure md = BuildModel();
			ShadeByGroup(md);
			md.Settings.PlanSettings.DrawingVisibleTopLeftPosition = new Vector3(50, 50, 0);
			md.Settings.PlanSettings.DrawingVisibleBottomRightPosition = new Vector3(-50, -50, 0);
			PlanControl plan = new PlanControl { DrawingScale = 3 };

			Bitmap page = new Bitmap(850, 1100);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(page))
			{
				g.Clear(Color.White);
				plan.aPlanDiagram.DrawPrint(g, new Rectangle(0, 0, 850, 1100), new Margins(50, 50, 50, 50), md, false);
			}

			// Printing must leave the control's DrawingScale as it was.
			Assert.Equal(3, plan.DrawingScale);
			// The legend is 128 px wide and sits against the right margin, starting at x = 672.
			// Its swatches are read 7 px in, between the top and bottom margins.
			int legendLeft = 850 - 50 - 128;
			Assert.Equal(LegendSwatchColours(md), ColoursDown(page, legendLeft + 7, 50, 1050));
			// The block is searched for on a 10 px grid. i / 100 gives columns 0 to 61 and i % 100
			// gives rows 0 to 99, covering x = 50 to 660 and y = 50 to 1040, all left of the
			// legend.
			Assert.Contains(Enumerable.Range(0, 62 * 100), i => page.GetPixel(50 + i / 100 * 10, 50 + i % 100 * 10).ToArgb() == Color.Orange.ToArgb());
		}

		[Fact]
		public void LandUseLegendBarSplitsTheWidthByTheMixedUseShares()
		{
			BlockData block = new BlockData();
			// Retail takes 25% and industry 50%, and the remaining 25% has no land use. Industry
			// uses its own custom colour instead of the table colour.
			block.MixedUseFloorData.Add(new FloorData { Use = FloorData.UseTypes.A1Retail, MixedBlockPercentage = 0.25 });
			block.MixedUseFloorData.Add(new FloorData { Use = FloorData.UseTypes.B1Industrial, MixedBlockPercentage = 0.5, isCustomColour = true, FloorColour = Color.Red });
			// The table has one colour per use, indexed by the use's value. Every use is silver
			// except retail, which is green.
			Color[] useColours = Enumerable.Repeat(Color.Silver, Enum.GetValues(typeof(FloorData.UseTypes)).Length).ToArray();
			useColours[(int)FloorData.UseTypes.A1Retail] = Color.Green;

			LegendLandUseControl legend = new LegendLandUseControl { Size = new Size(220, 120), ColorNoLandUse = Color.Gray };
			legend.RedrawControl(block, useColours);
			Bitmap bmp = new Bitmap(220, 120);
			legend.DrawToBitmap(bmp, new Rectangle(0, 0, 220, 120));

			// The bar is 200 px wide from x = 10, at the top of the control.
			Assert.Equal(new[] { Color.Green.ToArgb(), Color.Red.ToArgb(), Color.Gray.ToArgb() }, new[] { 35, 110, 185 }.Select(x => bmp.GetPixel(x, 6).ToArgb()));
			Assert.True(legend.DrawnHeight > 3 * 12);
		}

		[Fact]
		public void MarkerPlacementReportsTheClickedImagePixel()
		{
			// A 100 × 50 image at scale 2, centred on (50, 25), fills the 200 × 100 control
			// exactly.
			ImagePlacementControl placement = new ImagePlacementControl { Size = new Size(200, 100), ImageBitmap = new Bitmap(100, 50), DrawingScale = 2 };
			placement.PointMiddleWorld = new PointF(50, 25);
			List<Point> selected = new List<Point>();
			placement.onPositionSelected += p => selected.Add(p);

			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(placement, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 120, 30, 0) });

			// The click at (120, 30) maps to (120 - 100) / 2 + 50 = 60 and (30 - 50) / 2 + 25 =
			// 15.
			Assert.Equal(new[] { new Point(60, 15) }, selected);
		}
	}
}
