/*
 * Builds the square model with a tree and a 20 m2 retail kiosk, and sets per-person water,
 * embodied CO2 and CO2-per-resident rates. It then checks the scheme totals of area, GFA, units,
 * population, volume, envelope, routes, trees and resources. A second run must repeat them, and
 * the phases must add up to the scheme.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Corners;
using TorraVia.DataStructures.Network;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;
using Xunit;

namespace TorraVia.Tests.Analysis
{
	public class StatisticsTests
	{
		[Fact]
		public void StatisticsTotalTheBlocksRoutesTreesAndCityItems()
		{
			MainDataStructure m = AnalysisModel.Square();
			FloorData c3 = m.Defaults.GetDefaultFloorUse(new FloorData { Use = FloorData.UseTypes.C3Residential });
			c3.OccupancyNumber = 2.5;
			c3.ResourceUseType = ResourceUseData.ResourceUseDataType.PerPerson;
			c3.ResourcePerPerson.Water = 0.2f;
			c3.ResourceEmbodiedCO2 = 0.5;
			// 20 m2 at 5 m2 a worker is 4 workers, so the population is 50 residents + 4 = 54.
			m.Defaults.GetDefaultFloorUse(new FloorData { Use = FloorData.UseTypes.A1Retail }).OccupancyNumber = 5;
			m.Settings.EnvironmentalSettings.EnviroCO2PerResPerson = 2;
			m.Trees.Add(new TreeData { ID = m.Trees.NewTreeID(), GroupID = m.Groups[0].ID, PhaseID = m.Phases[0].ID });
			CityItemData kiosk = new CityItemData { Name = "Kiosk" };
			kiosk.CityItemBlockData.GFA = 20;
			kiosk.CityItemBlockData.MixedUseFloorData.Add(new FloorData { Use = FloorData.UseTypes.A1Retail, MixedBlockPercentage = 1 });
			kiosk.RecomputeAllVariables(m.Defaults);
			m.CityItems.AddNew(kiosk);

			StatsData.CalculateAllStatsVariables(m);

			StatsData s = m.Stats;
			// Block 88 x 88 m, two 3.5 m storeys of C3 with 10 units each; kiosk 20 m2 of A1 at 5 m2 a worker.
			Assert.Equal(7744 + m.Routes.Cast<RouteData>().Sum(r => (double)r.AreaTotal), s.statsFootPrint, 3);
			Assert.Equal(7744 + 20, s.statsFloorArea, 3);
			// 2 storeys x 7744 + 20 = 15508.
			Assert.Equal(15508, s.statsGFA, 3);
			Assert.Equal(15488, s.statsResGFA, 3);
			Assert.Equal(20, s.statsRetailGFA, 3);
			Assert.Equal(20, s.statsNumberOfUnits, 6);
			Assert.Equal(54, s.statsPopulation, 6);
			Assert.Equal(50, s.statsResPopulation, 6);
			Assert.Equal(7744 * 7, s.statsVolume, 1);
			// Roof of 7744 plus four 88 m walls 7 m high.
			Assert.Equal(7744 + 4 * 88 * 7, s.statsEnvelope, 1);
			Assert.Equal(400, s.statsRouteLength, 3);
			Assert.Equal(400, s.statsVehicleRouteLength, 3);
			// Two 3.5 m lanes on each of four 100 m routes.
			Assert.Equal(4 * 100 * 7, s.statAreaCarriageway, 2);
			Assert.Equal(1, s.statsNumberOfTrees);
			Assert.Equal(0.2 * 50, s.statsResourceUseData.Water, 4);
			// 0.5 per m2 over the 15488 m2 of C3 floors only.
			Assert.Equal(0.5 * 15488, s.statsEmbodiedCO2, 2);
			Assert.Equal(2 * 50, s.statsCO2Emissions, 4);
			// The scheme is the sum of its phases; running again gives the same totals.
			StatsData.CalculateAllStatsVariables(m);
			Assert.Equal(15508, m.Stats.statsGFA, 3);
			Assert.Equal(m.Stats.statsGFA, m.Phases.Cast<PhaseData>().Sum(p => p.Stats.statsGFA), 3);
		}
	}
}
