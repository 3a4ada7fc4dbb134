/*
 * Measures, on the homes-park-kiosk model, how far a point is from the nearest target of a
 * liveability rule. The target may be a default type, an open-space type, a land use or a named
 * city item. One overload takes a single point; the other weighs a list of points by dwelling
 * counts and also returns the farthest distance. Block shading by distance must store the same
 * figure.
 */
using System.Collections.Generic;
using SharpDX;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Liveability;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Settings;
using Xunit;

namespace TorraVia.Tests.Analysis
{
	public class LiveabilityTests
	{
		[Fact]
		public void DwellingDistancesToLandUsesOpenSpaceAndCityItems()
		{
			// Homes centred at (50, 50), the park from x = 106 to 194, homes from x = 6 to 94, kiosk at (50, -20).
			MainDataStructure m = AnalysisModel.HomesParkKiosk(out BlockData homes, out BlockData park, out CityItemData kiosk);
			LiveabilityDistanceData publicPark = new LiveabilityDistanceData { TargetType = LiveabilityDistanceData.TargetTypes.DefaultType, DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.PublicPark };
			LiveabilityDistanceData anyOpenSpace = new LiveabilityDistanceData { TargetType = LiveabilityDistanceData.TargetTypes.OpenSpace, TargetName = "Any" };
			LiveabilityDistanceData dwellings = new LiveabilityDistanceData { TargetType = LiveabilityDistanceData.TargetTypes.LandUse, TargetName = FloorData.UseTypeToString(FloorData.UseTypes.C3Residential) };
			LiveabilityDistanceData shapes = new LiveabilityDistanceData { TargetType = LiveabilityDistanceData.TargetTypes.CityItem, TargetName = CityItemData.PREDEFINED_SHAPE_NAME };
			LiveabilityDistanceData supermarket = new LiveabilityDistanceData { TargetType = LiveabilityDistanceData.TargetTypes.DefaultType, DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.Supermarket };

			// From the homes' centre at x = 50 to the park's near edge at x = 106 is 56 m.
			Assert.Equal(56, LiveabilityDistanceData.GetDwellingDistance(m, publicPark, homes.Centroid, out double max), 4);
			// The park is the only open-space block, so "Any" finds the same 56 m.
			Assert.Equal(56, LiveabilityDistanceData.GetDwellingDistance(m, anyOpenSpace, homes.Centroid, out max), 4);
			// Reversed: the park's centre at x = 150 is 56 m from the homes' edge at x = 94.
			Assert.Equal(56, LiveabilityDistanceData.GetDwellingDistance(m, dwellings, park.Centroid, out max), 4);
			// Point to point: (50, 50) to the kiosk at (50, -20) is 70 m.
			Assert.Equal(70, LiveabilityDistanceData.GetDwellingDistance(m, shapes, homes.Centroid, out max), 4);
			// The kiosk sells no groceries: no supermarket anywhere.
			Assert.Equal(double.MaxValue, LiveabilityDistanceData.GetDwellingDistance(m, supermarket, homes.Centroid, out max));

			// 10 dwellings 56 m and 5 dwellings 46 m from the park: the dwelling-weighted sum and the farthest.
			LiveabilityDistanceData.GetDwellingDistance(m, publicPark, new List<Vector3> { homes.Centroid, new Vector3(60, 50, 0) }, new List<double> { 10, 5 }, out double weighted, out max);
			// (60, 50) is 46 m from x = 106, so the sum is 560 + 230 = 790.
			Assert.Equal(10 * 56 + 5 * 46, weighted, 3);
			Assert.Equal(56, max, 4);
			LiveabilityDistanceData.GetDwellingDistance(m, supermarket, new List<Vector3> { homes.Centroid }, new List<double> { 10 }, out weighted, out max);
			// With no target anywhere, the weighted sum stays 0 rather than taking the max-value
			// distance.
			Assert.Equal(0, weighted);

			// The distance shading reads the same figure.
			BlockShadingSettingsData toPark = new BlockShadingSettingsData { BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.DistanceTo, BlockShadingDistanceTo = publicPark };
			// The same settings object is passed for both blocks and city items.
			ShadingLibraryData.SetBlockCityItemShading(m, toPark, toPark, m.Settings.PlanSettings.RouteShadingSettings);
			Assert.Equal(56, homes.statShadingValue, 4);
		}
	}
}
