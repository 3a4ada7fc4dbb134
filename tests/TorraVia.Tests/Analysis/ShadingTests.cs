/*
 * Shading tests build a small model, run one ShadingLibraryData call, then read the colours,
 * values and labels the call left on blocks, city items and routes, and the entries it wrote into
 * the model's block or route legend. Each test builds a fresh model, so no shading state carries
 * from one test to the next. The custom-variable test is the exception: it adds to the shared
 * CustomData.Instance and empties it again in a finally block. The last test saves the shading
 * library to a temporary file, loads it into a new library and checks that a discrete-range
 * setting survives.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using SharpDX;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Settings;
using Xunit;
using Color = System.Drawing.Color;

namespace TorraVia.Tests.Analysis
{
	public class ShadingTests
	{
		/// <summary>
		/// Only the shading type is set; every other setting keeps its default. Several calls pass
		/// the same object as both the block and the city-item setting.
		/// </summary>
		static BlockShadingSettingsData Shading(BlockShadingSettingsData.BlockShadingTypes type)
		{
			return new BlockShadingSettingsData { BlockShadingType = type };
		}

		/// <summary>
		/// Reducing the legend to its names lets one assert check the whole legend at once, the
		/// order of its entries included.
		/// </summary>
		static List<string> Names(List<SettingsData.LegendEntry> legend)
		{
			return legend.Select(e => e.Name).ToList();
		}

		[Fact]
		public void BlocksAndCityItemsShadeByLandUseStatisticAndLibraryEntry()
		{
			MainDataStructure m = AnalysisModel.HomesParkKiosk(out BlockData homes, out BlockData park, out CityItemData kiosk);
			// The shading calls also take route settings, so the model's own route settings are
			// passed through unchanged.
			RouteShadingSettingsData routes = m.Settings.PlanSettings.RouteShadingSettings;

			BlockShadingSettingsData landUse = Shading(BlockShadingSettingsData.BlockShadingTypes.LandUse);
			ShadingLibraryData.SetBlockCityItemShading(m, landUse, landUse, routes);
			Assert.Equal(Color.Green.ToArgb(), park.statShadingColor.ToArgb());
			// The first entry is the legend heading, followed by one entry for each use the model
			// holds.
			Assert.Equal(new[] { "Blocks & City Items: Land Use", "Dwellings (C3)", "Park", "Shops (A1)" }, Names(m.Settings.BlockLegend));
			// Each use takes its colour from the model's default floors.
			Assert.Equal(m.Defaults.GetDefaultFloorUseColor(FloorData.UseTypes.A1Retail).ToArgb(), m.Settings.BlockLegend.Single(e => e.Name == "Shops (A1)").BackColor.ToArgb());

			BlockShadingSettingsData storeys = Shading(BlockShadingSettingsData.BlockShadingTypes.NoStoreys);
			// Labelling also fills the shading value and colour and rebuilds the legend, which is
			// why the colour below can be matched against the "2" entry.
			ShadingLibraryData.SetBlockCityItemLabels(m, storeys, routes);
			Assert.Equal(2, homes.statShadingValue);
			Assert.Equal("2", homes.statLabelText);
			SettingsData.LegendEntry two = m.Settings.BlockLegend.Single(e => e.Name == "2");
			Assert.Equal(two.BackColor.ToArgb(), homes.statShadingColor.ToArgb());

			// The library's entry for water use set to a gradient from black at 0 to (200, 100, 50) at 20:
			// 50 people at 0.2 a day sit half way.
			ShadingVisualisationSettingsData water = m.shadingLibrary.GetBlockShadingData(Shading(BlockShadingSettingsData.BlockShadingTypes.WaterUse)).shadingVisualisationSettings;
			water.shadingVisualisationType = ShadingVisualisationSettingsData.ShadingVisualisationTypes.GradientTwoColour;
			water.startValue = 0;
			water.startColour = Color.FromArgb(0, 0, 0);
			water.endValue = 20;
			water.endColour = Color.FromArgb(200, 100, 50);
			BlockShadingSettingsData waterUse = Shading(BlockShadingSettingsData.BlockShadingTypes.WaterUse);
			ShadingLibraryData.SetBlockCityItemShading(m, waterUse, waterUse, routes);
			Assert.Equal(10, homes.statShadingValue, 4);
			// Half way along the gradient is 0.5 × (200, 100, 50), which is (100, 50, 25).
			Assert.Equal(Color.FromArgb(100, 50, 25).ToArgb(), homes.statShadingColor.ToArgb());
			SettingsData.LegendEntry gradient = m.Settings.BlockLegend.Single(e => e.isGraduated);
			// The legend shows the range in yearly units, so 20 a day becomes 20 × 365 = 7300,
			// while the block keeps the daily value of 10.
			Assert.Equal(20 * 365, gradient.MaxVal, 6);

			// City items shaded on their own scale: electricity use starts from zero (0 to 5 a day, by year).
			ShadingLibraryData.SetBlockCityItemShading(m, landUse, Shading(BlockShadingSettingsData.BlockShadingTypes.NetElecUse), routes);
			SettingsData.LegendEntry electricity = m.Settings.BlockLegend.Single(e => e.isGraduated);
			Assert.Equal(0, electricity.MinVal);
			Assert.Equal(5 * 365, electricity.MaxVal, 6);
			// The kiosk takes the colour at the top of the 0 to 1825 scale.
			Assert.Equal(electricity.ColorMax.ToArgb(), kiosk.CityItemBlockData.statShadingColor.ToArgb());
		}

		// Labels by a number variable show each block's own value.
		[Fact]
		public void BlocksAreLabelledByACustomNumber()
		{
			MainDataStructure m = AnalysisModel.HomesParkKiosk(out BlockData homes, out BlockData park, out CityItemData kiosk);
			// UserCustomVariables lives on the shared CustomData.Instance singleton. The finally
			// block empties it so other tests never see "Rating".
			CustomVariableDesciptionCollectionData own = CustomData.Instance.UserCustomVariables;
			try
			{
				own.Add(new CustomVariableDesciptionData { Name = "Rating", ID = 7, DataType = CustomVariableDesciptionData.CustomDataTypes.Double });
				// CustomDataChange runs after the variable is added, and the next line relies on
				// it having given the floor a value slot at index 0.
				CustomData.Instance.CustomDataChange(m);
				homes.FloorDataBlock.CustomVariables[0].Value = 12.5;
				StatsData.CalculateAllStatsVariables(m);
				// The variable is chosen by its ID. The 7 here must match the ID given to "Rating"
				// above.
				BlockShadingSettingsData rating = new BlockShadingSettingsData { BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.Custom, isBlockShadingCustomVariableUser = true, BlockShadingCustomVariableID = 7 };
				ShadingLibraryData.SetBlockCityItemLabels(m, rating, m.Settings.PlanSettings.RouteShadingSettings);
				Assert.Equal("12.5", homes.statLabelText);
				// The park's value was never set, and it is labelled "0".
				Assert.Equal("0", park.statLabelText);
			}
			finally
			{
				own.Clear();
			}
		}

		[Fact]
		public void RoutesShadeAndLabelByType()
		{
			MainDataStructure m = AnalysisModel.Square();
			BlockShadingSettingsData landUse = Shading(BlockShadingSettingsData.BlockShadingTypes.LandUse);
			RouteShadingSettingsData byType = new RouteShadingSettingsData { RouteShadingType = RouteShadingSettingsData.RouteShadingTypes.Type };

			// Shading runs before labelling, and the label text is expected to be the type name
			// that the shading put in the legend.
			m.shadingLibrary.SetRouteNodeShading(m, byType, landUse, landUse);
			m.shadingLibrary.SetRouteLabelsFromShading(m, byType, landUse, landUse);

			// Only one type entry follows the heading, so every route of this model is of the same
			// type.
			Assert.Equal(new[] { "Routes: Type", "Small Residential Street" }, Names(m.Settings.RouteLegend));
			foreach (RouteData r in m.Routes)
			{
				Assert.Equal(m.Settings.RouteLegend[1].BackColor.ToArgb(), r.statShadingColor.ToArgb());
				Assert.Equal("Small Residential Street", r.statLabelText);
			}
		}

		[Fact]
		public void ShadingLibrarySavedToAFileLoadsBack()
		{
			MainDataStructure m = AnalysisModel.Square();
			ShadingLibraryData library = m.shadingLibrary;
			int[] counts = { library.blockShadingSettingsTorraVia.Count, library.blockShadingSettingsAppraisal.Count, library.blockShadingSettingsDistance.Count, library.routeShadingSettingsTorraVia.Count };
			// Every list must be non-empty, so the count comparison after loading cannot pass with
			// 0 equal to 0.
			Assert.All(counts, c => Assert.True(c > 0));
			ShadingVisualisationSettingsData storeys = library.GetBlockShadingData(Shading(BlockShadingSettingsData.BlockShadingTypes.NoStoreys)).shadingVisualisationSettings;
			storeys.shadingVisualisationType = ShadingVisualisationSettingsData.ShadingVisualisationTypes.DiscreteRanges;
			// The bounded range covers values from 1 to 3.
			storeys.shadingRanges.Add(new ShadingVisualisationSettingsData.ShadingRangeEntryData { minValue = 1, maxValue = 3, colour = Color.FromArgb(10, 20, 30) });
			// A range left open at the top keeps the largest double as its limit.
			storeys.shadingRanges.Add(new ShadingVisualisationSettingsData.ShadingRangeEntryData { minValue = 3, colour = Color.FromArgb(40, 50, 60) });

			string file = Path.GetTempFileName();
			library.Save(file);
			ShadingLibraryData loaded = new ShadingLibraryData();
			loaded.Load(file);
			// The loaded library is initialised against the model before any lookup is made.
			loaded.Initialize(m);
			File.Delete(file);

			Assert.Equal(counts, new[] { loaded.blockShadingSettingsTorraVia.Count, loaded.blockShadingSettingsAppraisal.Count, loaded.blockShadingSettingsDistance.Count, loaded.routeShadingSettingsTorraVia.Count });
			ShadingVisualisationSettingsData back = loaded.GetBlockShadingData(Shading(BlockShadingSettingsData.BlockShadingTypes.NoStoreys)).shadingVisualisationSettings;
			Assert.Equal(ShadingVisualisationSettingsData.ShadingVisualisationTypes.DiscreteRanges, back.shadingVisualisationType);
			// A value of 2 falls in the 1 to 3 range, and 50 falls in the range that is open at
			// the top.
			Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), back.GetColourFromValue(2, 0, 0).ToArgb());
			Assert.Equal(Color.FromArgb(40, 50, 60).ToArgb(), back.GetColourFromValue(50, 0, 0).ToArgb());
			// The temporary file was deleted above, so loading from the same path must throw.
			Assert.Throws<FileNotFoundException>(() => new ShadingLibraryData().Load(file));
		}
	}
}
