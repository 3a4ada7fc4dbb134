/*
 * Pairs a measurement name with the unit symbol a system picks for it.
 */
namespace TorraVia.Units
{
	public class UnitMapping
	{
		public string MeasurementName = "";
		public string UnitName = "";
		public UnitMapping(string measurementname,string unitname)
		{
			MeasurementName =measurementname;
			UnitName=unitname;
		}

	}
}
