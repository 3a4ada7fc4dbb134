/*
 * Holds an ordered list of advisor conditions and writes or reads it as an
 * AdvisorConditionCollectionData XML element with one child per condition. Copy builds a new
 * condition for each source entry, so the source and target collections share no condition
 * objects.
 */
using System.Collections;
using System.Xml; 

namespace TorraVia.DataStructures.Advisor
{
    public class AdvisorConditionCollectionData : CollectionBase
	{
		
		public AdvisorConditionCollectionData() { }
		 
		#region Starting element

		public new AdvisorConditionData this[ int i ]  {
			get { return (AdvisorConditionData) List[i]; }
			set { List[i] = value; }
		}
		#endregion
		 
		#region List Operations
         
		public void Add(AdvisorConditionData aAdvisorConditionData)
		{
			this.List.Add(aAdvisorConditionData);
		}
         
		public void Insert(int aIndex, AdvisorConditionData aAdvisorConditionData)
		{		
			this.List.Insert(aIndex,aAdvisorConditionData);
		}
         
		public void Remove(AdvisorConditionData aAdvisorConditionData)
		{		
			this.List.Remove(aAdvisorConditionData);
		}
		
		#endregion

		#region Load/Save

		public void Save(XmlTextWriter writer, string aString)
		{
			writer.WriteStartElement("AdvisorConditionCollectionData");
			
			for (int i = 0; i < this.Count; i++) {
				this[i].Save(writer);
			}
			
			writer.WriteEndElement();
		}

		public void Load(XmlReader reader, string aString)
		{
			// Clearing first makes Load replace the current contents instead of appending to them.
			this.Clear();


			AdvisorConditionData tempCondition;

			// The subtree reader stops at the end of this collection element, so conditions after
			// it are not read. Reading it to the end also moves the caller's reader past the
			// element.
			reader = reader.ReadSubtree();

			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					if (reader.Name == "AdvisorConditionData") {
						tempCondition = new AdvisorConditionData();
						tempCondition.Load(reader);
						this.Add(tempCondition);
					}
				}
			}
		}

		#endregion Load/Save

		public static void Copy(AdvisorConditionCollectionData FromAdvisorConditionCollectionData, AdvisorConditionCollectionData ToAdvisorConditionCollectionData) {
			// The target is cleared first, so afterwards it holds copies of exactly the source's
			// conditions, in the same order.
			ToAdvisorConditionCollectionData.Clear();
			
			for (int i = 0; i <= FromAdvisorConditionCollectionData.Count - 1; i++) {

				AdvisorConditionData tempCondition = new AdvisorConditionData();
				AdvisorConditionData.Copy(FromAdvisorConditionCollectionData[i], tempCondition);
				
				ToAdvisorConditionCollectionData.Add(tempCondition);
			}

		}
	}
}
