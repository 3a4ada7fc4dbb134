/*
 * UnitService is a process-wide singleton, so each test changes shared state, and Dispose, which
 * xUnit runs after every test in this class, puts the Metric system back. The tests cover
 * conversion by measurement name in both built-in systems, conversion by symbol, unknown names,
 * the change event, and saving and loading a custom system.
 */
using System;
using System.IO;
using TorraVia.Units;
using Xunit;

namespace TorraVia.Tests.Units
{
	public class UnitServiceTests : IDisposable
	{
		private readonly UnitService units = UnitService.Instance;

		public void Dispose()
		{
			units.SetUnitSystem("Metric");
		}

		[Fact]
		public void ConvertsToAndFromSiInBothSystems()
		{
			units.SetUnitSystem("Metric");
			Assert.Equal("m", units.GetCurrentSymbol("Length"));
			Assert.Equal(2.5, units.ConvertFromSI(2.5, "Length"), 9);
			// The LargeArea unit is 10000 SI units, so 25000 reads as 2.5.
			Assert.Equal(2.5, units.ConvertFromSI(25000, "LargeArea"), 9);
			Assert.True(units.isCurrentSystemMetric());
			// A symbol converts by its own unit, whatever the current system.
			Assert.Equal(3.048, units.ConvertToSISymbol(10.0, "ft"), 6);
			Assert.Equal(10.0, units.ConvertFromSISymbol(3.048, "ft"), 6);

			units.SetUnitSystem("Imperial");
			Assert.Equal("ft", units.GetCurrentSymbol("Length"));
			Assert.Equal(10.0, units.ConvertFromSI(3.048, "Length"), 6);
			// CovertToSI is the reverse of ConvertFromSI: 10 ft becomes 3.048.
			Assert.Equal(3.048, units.CovertToSI(10.0, "Length"), 6);
			Assert.False(units.isCurrentSystemMetric());
			Assert.Equal(3.048, units.ConvertToSISymbol(10.0, "ft"), 6);
			Assert.Equal(10.0, units.ConvertFromSISymbol(3.048, "ft"), 6);
		}

		[Fact]
		public void UnknownMeasurementGivesEmptySymbolAndFactorOne()
		{
			// An unknown measurement gives an empty symbol and converts with a factor of 1.
			Assert.Equal("", units.GetCurrentSymbol("None"));
			Assert.Equal(7.0, units.ConvertFromSI(7.0, "Dimensionless"));
		}

		[Fact]
		public void SwitchingSystemRaisesChangeAndUnknownNameThrows()
		{
			int raised = 0;
			UnitService.UnitSystemChanged handler = () => raised++;
			// The handler is removed in finally so later tests on the shared instance do not
			// increment this counter.
			units.onUnitSystemChanged += handler;
			try
			{
				units.SetUnitSystem("Imperial");
				Assert.Equal(1, raised);
				Assert.Equal("Imperial", units.GetCurrentUnitSystem().Name);
				// An unknown system name throws without raising the event, so the count stays at
				// 1.
				Assert.Throws<Exception>(() => units.SetUnitSystem("Martian"));
				Assert.Equal(1, raised);
			}
			finally
			{
				units.onUnitSystemChanged -= handler;
			}
		}

		[Fact]
		public void CustomUnitSystemsAreSavedAndLoadedBack()
		{
			string path = Path.GetTempFileName();
			try
			{
				UnitSystem custom = new UnitSystem("Mixed");
				custom.Add(new UnitMapping("Length", "ft"));
				// The list is cleared before saving so the file holds only "Mixed".
				units.CustomUnitSystems.Clear();
				units.CustomUnitSystems.Add(custom);
				units.Save(path);
				// Clearing before Load means the count afterwards reflects only what the file
				// held.
				units.CustomUnitSystems.Clear();

				units.Load(path);
				Assert.Equal(1, units.CustomUnitSystems.Count);
				units.SetUnitSystem("Mixed");
				Assert.Equal("ft", units.GetCurrentSymbol("Length"));
				// Measurements the file does not name keep the first built-in system's unit.
				Assert.Equal("m²", units.GetCurrentSymbol("SmallArea"));
			}
			finally
			{
				units.CustomUnitSystems.Clear();
				File.Delete(path);
			}
		}
	}
}
