/*
 * A single name/value pair, stored as two attributes of a CityInformationData element, with a
 * fixed list of suggested names for the name field.
 */
using System;
using System.Xml;
using TorraVia.Utils;

namespace TorraVia.DataStructures.Reporting
{
	/// <summary>
	/// City information field
	/// </summary>
	public class CityInformationData
	{
		public string Name = "";
		public string Value = "";
		/// <summary>
		/// Builds a new array on each call, so a caller can change it without affecting other
		/// callers; one entry comes from GroupData instead of a literal.
		/// </summary>
		public static String [] GetNameFieldChoices()
		{
			return new string[]{	"Checked by",
									"City",
									"Client",
									"Country",
									"Date Completed",
									"Department",
									"Destination",
									"Division",
									"Editor",
									GroupData.NAME_OF_ITEM_SINGULAR,
									"Language",
									"Model Number", 
									"Notes",
									"Owner",
									"Project Number",
									"Project Type",
									"Received From",
									"Recorded By",
									"Reference",
									"Sent To",
									"State",
									"Status",
									"Telephone Number"												
								};
		}
		public void Save(XmlTextWriter writer)
		{
			writer.WriteStartElement("CityInformationData");
			writer.WriteAttributeString("Name",Name);
			writer.WriteAttributeString("Value",Value);
			writer.WriteEndElement();
		}

		/// <summary>
		/// A missing attribute becomes an empty string rather than null, which is the value the
		/// collection's Load compares against when it skips repeated names.
		/// </summary>
		public void Load(XmlReader reader)
		{
			Name = reader["Name"];
			if (Name == null)
			{
				Name = "";
			}
			Value = reader["Value"];
			if (Value == null)
			{
				Value = "";
			}
		}
	}
}
