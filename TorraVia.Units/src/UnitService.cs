/*
 * Holds the unit catalog loaded from an embedded XML resource, as measurements with their units
 * plus built-in unit systems, and keeps an optional list of custom systems. Applying a system sets
 * each mapped measurement's current unit, and the conversion methods then use those current units.
 * Conversions through the current unit fall back to returning the value unchanged when the
 * measurement or its unit is missing. Custom systems are loaded from and saved to a file through
 * UnitSystemCollection, with the first built-in system as their template. The shared Instance is
 * created lazily on first access.
 */
using System;
using System.Collections;
using System.Xml;
using System.Reflection;
using System.Globalization;
using System.Threading;

namespace TorraVia.Units
{
	public class UnitService : CollectionBase
	{
		private const string UNIT_CATALOG="TorraVia.Units.UnitCatalog.xml";
		public MeasurementCollection Measurements;
		public UnitSystemCollection UnitSystems;
		public UnitSystemCollection CustomUnitSystems;
		private static UnitService instance;
		private string l_CurrentUnitSystemName="";

		public delegate void UnitSystemChanged();
		public event UnitSystemChanged onUnitSystemChanged;

		public static UnitService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new UnitService();
				}
				return instance;
			}
		}

		/// <summary>
		/// Loads the catalog before applying anything. When at least one built-in system exists,
		/// the first one becomes active, so CurrentUnit is set for every measurement it maps.
		/// </summary>
		public UnitService()
		{
			Measurements = new MeasurementCollection();
			UnitSystems= new UnitSystemCollection();
			CustomUnitSystems= new UnitSystemCollection();
			LoadEmbeddedData();
			if (UnitSystems.Count>0)
			{
				SetUnitSystem(UnitSystems[0].Name);

			}

		}
		/// <summary>
		/// Searches built-in systems first and custom ones second, so a custom system with a
		/// built-in name is never reached. Mappings naming an unknown measurement are skipped. An
		/// unknown unit name makes that measurement use its first unit.
		/// </summary>
		public void SetUnitSystem(string name)
		{
			foreach (UnitSystem system in UnitSystems )
			{
				if (system.Name == name)
				{
					foreach (UnitMapping mapping in system)
					{
						Measurement m = Measurements.GetMeasurement(mapping.MeasurementName);
						if(m!=null)
						{
							m.SetCurrentUnit(mapping.UnitName);
							
						}
					}
					// The event fires before the stored name changes, so a handler calling
					// GetCurrentUnitSystem still gets the previous system.
					if (onUnitSystemChanged!=null) onUnitSystemChanged();
					l_CurrentUnitSystemName=name;
					return;
				}
			}
			foreach (UnitSystem system in CustomUnitSystems)
			{
				if (system.Name == name)
				{
					foreach (UnitMapping mapping in system)
					{
						Measurement m = Measurements.GetMeasurement(mapping.MeasurementName);
						if(m!=null)
						{
							m.SetCurrentUnit(mapping.UnitName);
							
						}
					}
					if (onUnitSystemChanged!=null) onUnitSystemChanged();
					l_CurrentUnitSystemName=name;
					return;
				}
			}
			throw (new Exception("Unit system " + name + " not found."));
			
		}
		/// <summary>
		/// Renames the active system object, if one is found, and stores the new name so it is
		/// still tracked as current.
		/// </summary>
		public void SetCurrentSystemName(string UnitSystemName)
		{
			UnitSystem aUnitSystem = GetCurrentUnitSystem();
			if (aUnitSystem !=null) aUnitSystem.Name=UnitSystemName;
			l_CurrentUnitSystemName=UnitSystemName;
			
		}
		public UnitSystem GetUnitSystem(string UnitSystemName)
		{
			foreach (UnitSystem s in UnitSystems)
			{
				if (s.Name == UnitSystemName)
				{
					return s;
				}
			}
			foreach (UnitSystem s in CustomUnitSystems)
			{
				if (s.Name == UnitSystemName)
				{
					return s;
				}
			}
			return null;
		}
		public UnitSystem GetCurrentUnitSystem()
		{
				return GetUnitSystem(l_CurrentUnitSystemName);
		}
		///<summary>
		///Find the measurement by name, eg "Distance"
		/// </summary>
		public Measurement GetMeasurement(string MeasurementName)
		{
			foreach (Measurement m in Measurements)
			{
				if (m.Name == MeasurementName)
				{
					return m;
				}
			}
			return null;
		}
		public string GetCurrentSymbol(string MeasurementName)
		{
			Measurement aMeasurement = GetMeasurement(MeasurementName);
			if (aMeasurement!=null)
			{
				return aMeasurement.CurrentUnit.Symbol;
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Converts 1 SI length unit and checks whether the result is a power of ten. For example,
		/// 1000 gives Log10 = 3 and 10^3 = 1000, which is true; 3.28084 truncates to exponent 0,
		/// and 1 ≠ 3.28084 gives false.
		/// </summary>
		public bool isCurrentSystemMetric()
		{
			double d = ConvertFromSI(1,"Length");
			return (Math.Pow(10,(int)Math.Log10(d)))==d;
		}

		public double CovertToSI(double Val, string MeasurementName)
		{
			return CovertToSI(Val,GetMeasurement(MeasurementName));
		}
		/// <summary>
		/// Undoes ConvertFromSI. For a unit with scale 1.8 and offset -459.67, a value of 32 gives
		/// (32 + 459.67) / 1.8 = 273.15.
		/// </summary>
		public double CovertToSI(double Val, Measurement aMeasurement)
		{
			if (aMeasurement!=null && aMeasurement.CurrentUnit!=null)
			{
				return (Val-aMeasurement.CurrentUnit.Offset)/aMeasurement.CurrentUnit.Scale;
			}
			else
			{
				return Val;
			}
		}
		public double ConvertFromSI(double ValSI, string MeasurementName)
		{
			return ConvertFromSI(ValSI,GetMeasurement(MeasurementName));
		}
		public double ConvertFromSI(double ValSI, Measurement aMeasurement)
		{
			if (aMeasurement!=null && aMeasurement.CurrentUnit!=null)
			{
				return ValSI*aMeasurement.CurrentUnit.Scale+aMeasurement.CurrentUnit.Offset;
			}
			else
			{
				return ValSI;
			}
		}
		/// <summary>
		/// The symbol selects the first unit carrying it. The conversion then uses that unit,
		/// not the measurement's current unit.
		/// </summary>
		public double ConvertToSISymbol(double Val, string unitSymbol)
		{
			foreach (Measurement m in Measurements)
			{
				foreach(Unit u in m)
				{
					if(u.Symbol == unitSymbol )
					{
						return (Val-u.Offset)/u.Scale;
					}
				}
			}
			return Val;
		}
		/// <summary>
		/// As in ConvertToSISymbol, the unit carrying the symbol does the conversion.
		/// </summary>
		public double ConvertFromSISymbol(double ValSI, string unitSymbol)
		{
			foreach (Measurement m in Measurements)
			{
				foreach(Unit u in m)
				{
					if(u.Symbol == unitSymbol )
					{
						return ValSI*u.Scale+u.Offset;
					}
				}
			}
			return ValSI;

		}

		private void LoadEmbeddedData()
		{
			// Clears only the built-in systems and measurements; CustomUnitSystems is left as it
			// is.
			UnitSystems.Clear();
			Measurements.Clear();
			Measurement aMeasurement=null;
			UnitSystem aUnitSystem=null;
			
			double scale;
			double offset;
			// Switches to the invariant culture so Double.Parse reads '.' as the decimal separator
			// whatever the user's locale is. The saved culture is restored after reading.
			CultureInfo saveCI = Thread.CurrentThread.CurrentCulture;
			CultureInfo aCI = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = aCI;

			XmlTextReader reader = new XmlTextReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(UNIT_CATALOG));
			while (reader.Read())
			{
				// Element order in the resource matters. Each Unit attaches to the most recent
				// Measurement and each UnitMapping to the most recent UnitSystem, and either one
				// is dropped if no parent has appeared yet.
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "Measurement")
					{
						aMeasurement = new Measurement(reader["name"]);
						Measurements.Add(aMeasurement);
					}
					if (reader.Name == "Unit" && aMeasurement != null)
					{
						// A missing or unparsable scale becomes 1 and a missing or unparsable
						// offset becomes 0, so such a unit converts as identity.
						try
						{
							scale = Double.Parse(reader["scale"]);
						}
						catch
						{
							scale = 1;
						}
						try
						{
							offset = Double.Parse(reader["offset"]);
						}
						catch
						{
							offset = 0;
						}
						// The unit's symbol is taken from the element's "name" attribute.
						aMeasurement.Add(new Unit(reader["name"],scale,offset));
					}
					if (reader.Name == "UnitSystem")
					{
						aUnitSystem = new UnitSystem(reader["name"]);
						UnitSystems.Add(aUnitSystem);
					}

					if (reader.Name == "UnitMapping" && aUnitSystem!=null)
					{
						aUnitSystem.Add(new UnitMapping(reader["MeasurementName"],reader["UnitName"]));
					}
				}
			}
			reader.Close();
			Thread.CurrentThread.CurrentCulture = saveCI;
		}

		/// <summary>
		/// Each custom system starts as a copy of the first built-in system's mappings, which means
		/// UnitSystems must not be empty here.
		/// </summary>
		public void Load(string CustomUnitSystemsPath)
		{
			CustomUnitSystems.Load(CustomUnitSystemsPath,UnitSystems[0]);
		}
		
		public void Save(string CustomUnitSystemsPath)
		{
			CustomUnitSystems.Save(CustomUnitSystemsPath);
		}
	}
	
}
