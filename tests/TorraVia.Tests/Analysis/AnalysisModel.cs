using System.Linq;
using SharpDX;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Corners;
using TorraVia.DataStructures.Network;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;

namespace TorraVia.Tests.Analysis
{
	/// <summary>
	/// Models built as the program builds them: default routes drawn through AddNewRoute, blocks
	/// parsed from the network, route corners and block outlines generated, blocks recomputed.
	/// </summary>
	static class AnalysisModel
	{
		// A ring of default 12 m routes (2.5 + 3.5 + 3.5 + 2.5) through the points, plus the extra
		// routes; every enclosed face becomes a two-storey building of C3 floors with 10 units each.
		public static MainDataStructure Build(Vector3[] ring, params Vector3[][] extraRoutes)
		{
			MainDataStructure m = new MainDataStructure();
			for (int i = 0; i < ring.Length; i++)
				AddRoute(m, ring[i], ring[(i + 1) % ring.Length]);
			foreach (Vector3[] r in extraRoutes)
				AddRoute(m, r[0], r[1]);
			BlockData defaultBlock = new BlockData { NumberOfFloors = 2 };
			for (int f = 0; f < 2; f++)
			{
				defaultBlock.Floors[f].Use = FloorData.UseTypes.C3Residential;
				defaultBlock.Floors[f].NumberOfUnits = 10;
			}
			new NetworkParser().ParseNetwork(m.Blocks, m.Routes, m.Nodes, defaultBlock);
			foreach (RouteData r in m.Routes)
				r.GenerateAttributes(m.Routes, m.Nodes, new CornerCollectionData(), m.Settings, true, true, false);
			foreach (BlockData b in m.Blocks)
				Recompute(m, b);
			return m;
		}

		// One 100 m square: a single block of 88 x 88 m inside the route half-widths.
		public static MainDataStructure Square()
		{
			return Build(new[] { new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(100, 100, 0), new Vector3(0, 100, 0) });
		}

		// Two blocks side by side: homes on the left, a park on the right; a kiosk using 5 kWh a day.
		public static MainDataStructure HomesParkKiosk(out BlockData homes, out BlockData park, out CityItemData kiosk)
		{
			MainDataStructure m = Build(new[] { new Vector3(0, 0, 0), new Vector3(200, 0, 0), new Vector3(200, 100, 0), new Vector3(0, 100, 0) },
				new[] { new Vector3(100, 0, 0), new Vector3(100, 100, 0) });
			homes = m.Blocks.Cast<BlockData>().Single(b => b.Centroid.X < 100);
			park = m.Blocks.Cast<BlockData>().Single(b => b.Centroid.X > 100);
			park.Type = BlockData.BlockTypes.OpenSpace;
			park.OpenSpaceType = BlockData.OpenSpaceTypes.Park;
			Recompute(m, park);
			kiosk = new CityItemData { Name = "Kiosk", Position = new Vector3(50, -20, 0) };
			kiosk.CityItemBlockData.GFA = 20;
			kiosk.CityItemBlockData.MixedUseFloorData.Add(new FloorData { Use = FloorData.UseTypes.A1Retail, MixedBlockPercentage = 1 });
			kiosk.RecomputeAllVariables(m.Defaults);
			m.CityItems.AddNew(kiosk);
			FloorData c3 = m.Defaults.GetDefaultFloorUse(new FloorData { Use = FloorData.UseTypes.C3Residential });
			c3.OccupancyNumber = 2.5;
			c3.ResourceUseType = ResourceUseData.ResourceUseDataType.PerPerson;
			c3.ResourcePerPerson.Water = 0.2f;
			m.Defaults.GetDefaultFloorUse(new FloorData { Use = FloorData.UseTypes.A1Retail }).ResourceTotal.Electrical = 5;
			StatsData.CalculateAllStatsVariables(m);
			return m;
		}

		public static void Recompute(MainDataStructure m, BlockData b)
		{
			b.SetOutsideCornerPoints(m.Routes);
			b.RecomputeAllVariables(m.Routes, m.Nodes, m.Defaults, true);
		}

		static void AddRoute(MainDataStructure m, Vector3 from, Vector3 to)
		{
			RouteData r = new RouteData();
			RouteData.Copy(m.Defaults.DefaultRoute, r);
			r.fromPosition = from;
			r.toPosition = to;
			m.Routes.AddNewRoute(r, m.Nodes, 1.0);
		}
	}
}
