/*
 * A named unit system as an ordered list of measurement-to-unit mappings. It can deep-copy its
 * mappings from another system and write itself as a UnitSystem XML element.
 */
using System.Collections;
namespace TorraVia.Units
{
	public class UnitSystem:CollectionBase
	{
		private string l_Name="";

		public UnitSystem(string name)
		{
			Name=name;
		}

		public void Add(UnitMapping unitmapping)
		{
			List.Add(unitmapping);
		}

		/// <summary>
		/// Clears the target and adds new UnitMapping objects, so later edits to the target's
		/// mappings leave the source unchanged.
		/// </summary>
		public static void Copy(UnitSystem fromUnitSystem, UnitSystem toUnitSystem)
		{
			toUnitSystem.Clear();
			for(int i=0 ; i<=fromUnitSystem.Count-1 ; i++)
			{
				toUnitSystem.Add(new UnitMapping(fromUnitSystem[i].MeasurementName,fromUnitSystem[i].UnitName));
			}
		}

		public string Name
		{
			get
			{
				return l_Name;
				
			}
			set
			{
				l_Name=value;
			}
		}

		public UnitMapping this[int index]
		{
			get {return (UnitMapping) List[index];}
			set {List[index]=value;}
		}

		/// <summary>
		/// Returns the unit name of the first mapping for the measurement, or "" when the
		/// measurement has none.
		/// </summary>
		public string GetSymbol(string MeasurementName)
		{
			for(int i=0; i<=Count-1;i++)
			{
				if (this[i].MeasurementName==MeasurementName)
				{
					return this[i].UnitName;
				}
			}
			return "";
		}
		public UnitMapping GetUnitMapping(string MeasurementName)
		{
			for(int i=0; i<=Count-1;i++)
			{
				if (this[i].MeasurementName==MeasurementName)
				{
					return this[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Writes the system name under a capitalized "Name" attribute, which is the attribute
		/// UnitSystemCollection.Load reads back.
		/// </summary>
		public void Save(System.Xml.XmlTextWriter writer)
		{
			

			writer.WriteStartElement("UnitSystem");
			writer.WriteAttributeString("Name",Name);

			for (int i=0; i<=Count-1;i++)
			{
				writer.WriteStartElement("UnitMapping");
				writer.WriteAttributeString("MeasurementName",this[i].MeasurementName);
				writer.WriteAttributeString("UnitName",this[i].UnitName);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();


		}

	}
}
