/*
 * Holds one named advisor folder, with an ID, an enabled flag, two expansion flags and its own
 * condition collection. It is stored as an AdvisorFolderData element whose attributes hold the
 * simple fields and whose child element holds the conditions.
 */
using System.Xml;

namespace TorraVia.DataStructures.Advisor
{
	public class AdvisorFolderData {

		public string Name;
		public bool isEnabled;
		public long ID;
		public AdvisorConditionCollectionData AdvisorConditions;
		public bool isExpanded = true;
		public bool isExpandedAlerts = true;

		public AdvisorFolderData() {
			AdvisorConditions = new AdvisorConditionCollectionData();
		}

		public void Save(XmlTextWriter writer) {
			writer.WriteStartElement("AdvisorFolderData");

			writer.WriteAttributeString("Name", Name);
			// Booleans are written with ToString as True or False, which bool.Parse in Load
			// accepts.
			writer.WriteAttributeString("isEnabled", isEnabled.ToString());
			writer.WriteAttributeString("isExpanded", isExpanded.ToString());
			writer.WriteAttributeString("isExpandedAlerts", isExpandedAlerts.ToString());
			writer.WriteAttributeString("ID", ID.ToString());

			if (AdvisorConditions != null) {
				AdvisorConditions.Save(writer, "AdvisorConditionData");
			}

			writer.WriteEndElement();
		}

		public void Load(XmlReader reader) {
			Name = reader["Name"];
			// isEnabled and ID must be present and well formed, or parsing throws.
			isEnabled = bool.Parse(reader["isEnabled"]);
			ID = long.Parse(reader["ID"]);

			// If either expansion attribute fails to parse, the catch sets isExpanded to true,
			// even if it was read correctly. isExpandedAlerts then keeps its earlier value, which
			// is true for a new folder.
			try {
				isExpanded = bool.Parse(reader["isExpanded"]);
				isExpandedAlerts = bool.Parse(reader["isExpandedAlerts"]);
			} catch {
				isExpanded = true;
			}

			reader = reader.ReadSubtree();

			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					if (reader.Name == "AdvisorConditionCollectionData") {
						AdvisorConditions.Load(reader, "AdvisorConditionData");
					}
				}
			}
		}

		public static void Copy(AdvisorFolderData fromAdvisorFolderData, AdvisorFolderData toAdvisorFolderData) {
			toAdvisorFolderData.Name = fromAdvisorFolderData.Name;
			toAdvisorFolderData.isEnabled = fromAdvisorFolderData.isEnabled;
			toAdvisorFolderData.isExpandedAlerts = fromAdvisorFolderData.isExpandedAlerts;
			toAdvisorFolderData.isExpanded = fromAdvisorFolderData.isExpanded;
			toAdvisorFolderData.ID = fromAdvisorFolderData.ID;

			// Conditions are copied deeply, while the ID is copied unchanged, so the copy carries
			// the same ID as the source.
			AdvisorConditionCollectionData.Copy(fromAdvisorFolderData.AdvisorConditions, toAdvisorFolderData.AdvisorConditions);
		}
	}
}
