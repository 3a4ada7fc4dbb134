/*
 * Checks trip generation and parking on the square model, driven by per-use movement defaults
 * whose rates are set here and then recomputed for the whole scheme. Results are read on the
 * block, the scheme and the single phase, and the block's include flags must remove it from the
 * totals. Further cases cover a B1 mixed-use part with a fixed occupancy, and a 64-block grid
 * whose daily total must match on each of 50 runs.
 */
using System.Linq;
using SharpDX;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using Xunit;

namespace TorraVia.Tests.Analysis
{
	public class MovementTests
	{
		[Fact]
		public void TripsAndParkingFollowTheLandUseRatesAndIncludeFlags()
		{
			MainDataStructure m = AnalysisModel.Square();
			// At 2.5 people a unit, each 10-unit floor holds 25 people, 50 in all.
			m.Defaults.GetDefaultFloorUse(new FloorData { Use = FloorData.UseTypes.C3Residential }).OccupancyNumber = 2.5;
			MovementData c3 = m.Defaults.DefaultMovementFloorData[(int)FloorData.UseTypes.C3Residential];
			c3.TripGenerationDaily = new MovementData.TripGenerationData { isTripUseDefault = false, isTripFixed = false, isTripPerUnits = true, TripPerUnit = 6 };
			// One trip per 10 people: 50 / 10 = 5 in the morning peak.
			c3.TripGenerationAMout = new MovementData.TripGenerationData { isTripUseDefault = false, isTripFixed = false, isTripPerPerson = true, TripPerPerson = 1, TripPerPersonPersons = 10 };
			// 1.5 spaces a unit over 20 units gives 30.
			c3.VehicleParking = new MovementData.ParkingStandardsData { isParkingUseDefault = false, isParkingFixed = false, isParkingPerUnits = true, ParkingPerUnit = 1.5 };

			MovementData.RecomputeTripGeneration(m, true);
			MovementData.RecomputeParking(m, true);

			// Two floors of 10 units and 25 people each: 6 trips a unit a day, 1 per 10 people in the
			// morning peak, 1.5 spaces a unit.
			Assert.Equal(120, m.Blocks[0].Movement.TripGenerationDaily.statsTotalTripNumber, 6);
			// The scheme and its one phase hold the same 120 as the block: 6 trips a unit over 2 x
			// 10 units.
			Assert.Equal(120, m.Movement.TripGenerationDaily.statsTotalTripNumber, 6);
			Assert.Equal(5, m.Movement.TripGenerationAMout.statsTotalTripNumber, 6);
			Assert.Equal(120, m.Phases[0].Movement.TripGenerationDaily.statsTotalTripNumber, 6);
			Assert.Equal(30, m.Movement.VehicleParking.statsParkingRequired, 6);

			// A block left out of the movement totals adds nothing to the scheme.
			m.Blocks[0].Movement.isIncludeTripGeneration = false;
			m.Blocks[0].Movement.isIncludeVehicleParking = false;
			// The flags are read by the recompute, which is run again before the totals are
			// checked.
			MovementData.RecomputeTripGeneration(m, true);
			MovementData.RecomputeParking(m, true);
			Assert.Equal(0, m.Movement.TripGenerationDaily.statsTotalTripNumber);
			Assert.Equal(0, m.Movement.VehicleParking.statsParkingRequired);
		}

		[Fact]
		public void OfficePartOfAFloorMakesItsPerPersonTrips()
		{
			MainDataStructure m = AnalysisModel.Square();
			m.Defaults.DefaultMovementFloorData[(int)FloorData.UseTypes.B1Industrial].TripGenerationDaily =
				new MovementData.TripGenerationData { isTripUseDefault = false, isTripFixed = false, isTripPerPerson = true, TripPerPerson = 2, TripPerPersonPersons = 1 };
			FloorData floor = m.Blocks[0].Floors[0];
			floor.Use = FloorData.UseTypes.B1Industrial;
			// The floor's own use is set to B1 as well; its one mixed-use part states 374 people
			// directly instead of estimating occupancy.
			floor.mixedUseFloors.Add(new FloorData { Use = FloorData.UseTypes.B1Industrial, isOccupancyEstimated = false, OccupancyNumber = 374 });

			MovementData.RecomputeTripGeneration(m, true);

			// 374 B1 office workers at 2 trips a person a day.
			Assert.Equal(748, floor.Movement.TripGenerationDaily.statsTotalTripNumber, 6);
		}

		[Fact]
		public void TripTotalsOfManyBlocksAddUpOnEveryRun()
		{
			// An 8 x 8 grid of 100 m blocks, each 2 x 10 units at 1 trip a unit; blocks are added in parallel.
			Vector3[][] streets = Enumerable.Range(1, 7).SelectMany(i => new[] {
				new[] { new Vector3(i * 100, 0, 0), new Vector3(i * 100, 800, 0) },
				new[] { new Vector3(0, i * 100, 0), new Vector3(800, i * 100, 0) } }).ToArray();
			// Seven north-south and seven east-west streets inside the 800 m ring cut it into 8 x
			// 8 = 64 faces.
			MainDataStructure m = AnalysisModel.Build(new[] { new Vector3(0, 0, 0), new Vector3(800, 0, 0), new Vector3(800, 800, 0), new Vector3(0, 800, 0) }, streets);
			m.Defaults.DefaultMovementFloorData[(int)FloorData.UseTypes.C3Residential].TripGenerationDaily =
				new MovementData.TripGenerationData { isTripUseDefault = false, isTripFixed = false, isTripPerUnits = true, TripPerUnit = 1 };
			Assert.Equal(64, m.Blocks.Count);
			for (int run = 0; run < 50; run++)
			{
				MovementData.RecomputeTripGeneration(m, true);
				// Each run must give exactly 64 x 20 = 1280; a run that lost or doubled a block
				// would show here.
				Assert.Equal(64 * 20, m.Movement.TripGenerationDaily.statsTotalTripNumber);
			}
		}
	}
}
