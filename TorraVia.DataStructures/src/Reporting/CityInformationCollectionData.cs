/*
 * Holds an ordered list of CityInformationData entries and moves it to and from XML. Save wraps
 * each entry's own Save in a CityInformationCollectionData element. Load clears the list, then
 * adds each CityInformationData element found under the reader's current element.
 */
using System.Xml;
using System.Collections;

namespace TorraVia.DataStructures.Reporting
{
	/// <summary>
	/// List of user defined City Information Fields.
	/// </summary>
	public class CityInformationCollectionData : System.Collections.CollectionBase
	{
		public CityInformationData this[int i]
		{
			get
			{
				return (CityInformationData) List[i];
			}
			set
			{
				List[i] = value;
			}
		}
		public void Save(XmlTextWriter writer)
		{
			writer.WriteStartElement("CityInformationCollectionData");
			for (int i = 0; i < Count; i++)
			{
				this[i].Save(writer);
			}
			writer.WriteEndElement();
		}
		
		public void Load(XmlReader reader)
		{
			// Reading a subtree keeps the loop inside the current element, so elements after it in
			// the outer document are left for the caller.
			reader = reader.ReadSubtree();
			Clear();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name=="CityInformationData")
				{
					CityInformationData newInfo = new CityInformationData();
					newInfo.Load(reader);		
					bool NameExists = false; //If a value="", then don't add if the name already exists
					// Example: "Client"/"A" followed by "Client"/"" keeps only the first entry,
					// but a second entry with a non-empty value is added even when its name
					// repeats.
					if (newInfo.Value == "")
					{
						for (int i = 0; i < Count; i++)
						{
							if (this[i].Name == newInfo.Name)
							{
								NameExists = true;
							}
						}
					}
					if (!NameExists)
					{
						Add(newInfo);
					}					
				}
			}
		}

		public void Add(CityInformationData aCityInformationData)
		{
			List.Add(aCityInformationData);
		}

	}
}
