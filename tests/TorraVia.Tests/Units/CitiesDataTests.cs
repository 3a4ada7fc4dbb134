/*
 * Checks the built-in city table: name list against count, lookup by index and by name, and the
 * fall-back to the first city for an unknown name. Sample entries are checked for their time zone
 * offset and position.
 */
using TorraVia.SunPosition;
using Xunit;

namespace TorraVia.Tests.Units
{
	public class CitiesDataTests
	{
		[Fact]
		public void LooksUpCitiesByNameAndIndexAndFallsBackToTheFirst()
		{
			CitiesData cities = new CitiesData();
			string[] names = cities.GetAllCityNames();
			Assert.Equal(cities.Count, names.Length);
			// The name list and the index follow the same order, so index 10 gives the tenth name.
			Assert.Equal(names[10], cities[10].Name);
			Assert.Equal(cities[10].Latitude, cities[names[10]].Latitude);
			// An unknown name falls back to the table's first entry rather than giving null.
			Assert.Equal("Aachen, Germany", cities["Nowhere, Atlantis"].Name);
		}

		[Fact]
		public void CitiesHaveTheirTimeZoneAndPosition()
		{
			CitiesData cities = new CitiesData();
			Assert.Equal(2, cities["Cape Town, South Africa"].TimeZoneOffset);
			CitiesData.CityInformation manaus = cities["Manaus, Brazil"];
			Assert.Equal(-3.10, manaus.Latitude);
			Assert.Equal(-60.02, manaus.Longitude);
			Assert.Equal(4.61, cities["Bogota, Bolivia"].Latitude);
			Assert.Equal(9, cities["Hiroshima, Japan"].TimeZoneOffset);
			Assert.Equal(3, cities["Riyadh, Saudi Arabia"].TimeZoneOffset);
			Assert.Equal(-6, cities["Saint Louis, USA"].TimeZoneOffset);
			Assert.Equal(3, cities["Mogadishu, Somalia"].TimeZoneOffset);
			Assert.Equal(0, cities["Abidjan, Nigeria"].TimeZoneOffset);
			// These two cities are expected to share one offset, whatever its value.
			Assert.Equal(cities["Moscow, Russia"].TimeZoneOffset, cities["Nizhniy Novgorod, Russia"].TimeZoneOffset);
		}
	}
}
