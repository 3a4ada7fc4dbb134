/*
 * Keeps a list of custom variable values and keeps it in step with a description collection. Save
 * writes one wrapper element with a child per value. Load rebuilds the list from those children
 * and keeps only the first value for each description ID.
 * UpdateWithCustomVariableDesciptionCollectionData drops values whose description is gone,
 * refreshes the type and name of the ones that match, and appends a new default value for each
 * description without one. This is also how loaded values, which start out typed as Bool, get
 * their real type.
 */
using System.Collections.Generic;
using TorraVia.Utils;

namespace TorraVia.DataStructures.Custom
{
    public class CustomVariableDataCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Clears the destination first, then adds a new instance per source item, so the two
        /// collections share no item objects; passing the same collection as both arguments leaves
        /// it empty.
        /// </summary>
        public static void Copy(CustomVariableDataCollection fromCustomVariableDataCollection, CustomVariableDataCollection toCustomVariableDataCollection)
        {
            toCustomVariableDataCollection.Clear();
            for (int i = 0; i < fromCustomVariableDataCollection.Count; i++)
            {
                var fromCustomVariableData = new CustomVariableData(fromCustomVariableDataCollection[i].VariableDataType, fromCustomVariableDataCollection[i].IDdescription);
                CustomVariableData.Copy(fromCustomVariableDataCollection[i], fromCustomVariableData);
                toCustomVariableDataCollection.Add(fromCustomVariableData);
            }
        }
        public CustomVariableData this[int i]
        {
            get
            {
                return (CustomVariableData)List[i];
            }
            set
            {
                List[i] = value;
            }
        }
        public void Add(CustomVariableData aCustomVariableData)
        {
            List.Add(aCustomVariableData);
        }

        /// <summary>
        /// Children are written in list order.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("CustomVariableDataCollection");
            for (int i = 0; i < Count; i++)
            {
                this[i].Save(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Clears first, so the loaded list replaces the old one rather than merging with it.
        /// </summary>
        public void Load(System.Xml.XmlReader reader)
        {
            Clear();
            // Reading through the subtree keeps the loop from running past this element's end tag.
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "CustomVariableData")
                {
                    // Bool and 0 are placeholders; the ID comes from the XML and the type stays
                    // Bool until the update method sets it from the descriptions.
                    var customVariableData = new CustomVariableData(CustomVariableDesciptionData.CustomDataTypes.Bool, 0);
                    customVariableData.Load(reader);
                    // If several elements share an ID, only the first is kept; each check scans
                    // the list, so loading grows with the square of the count.
                    if (GetCustomVariableDataFromDescriptionID(customVariableData.IDdescription) == null) Add(customVariableData);
                }
            }
        }
        /// <summary>
        /// Linear scan that returns the first match, or null.
        /// </summary>
        public CustomVariableData GetCustomVariableDataFromDescriptionID(long DescriptionID)
        {
            for (int i = 0; i < Count; i++)
            {
                if (DescriptionID == this[i].IDdescription) return this[i];
            }
            return null;
        }
        /// <summary>
        /// Rewrites every value that has OldID, not just the first.
        /// </summary>
        public void ReplaceCustomVariableID(long OldID, long NewID)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].IDdescription == OldID)
                    this[i].IDdescription = NewID;
            }
        }
        
        /// <summary>
        /// Re-syncs this collection against the global user custom variable descriptions.
        /// </summary>
        private void Instance_onCustomDataChange()
        {
            UpdateWithCustomVariableDesciptionCollectionData(CustomData.Instance.UserCustomVariables);
        }
        /// <summary>
        /// Updates CustomVariableDataCollection with changes to CustomVariableDesciptionCollectionData.
        /// </summary>
        /// <param name="aCustomVariableDesciptionCollectionData">The collation of human readable descriptions of the variable types.</param>
        public void UpdateWithCustomVariableDesciptionCollectionData(CustomVariableDesciptionCollectionData aCustomVariableDesciptionCollectionData)
        {
            // The counter is static, so it counts calls across every collection.
            ListenCount++;
            //First see if custom variable values need removing
            bool Change = false;
            // After each RemoveAt the scan restarts, because removal shifts the indices. With
            // value IDs [5, 7, 9] and descriptions [7], the first pass removes 5, the second
            // removes 9, and the third finds nothing and ends.
            do
            {
                Change = false;
                for (int i = 0; i < Count; i++)
                {
                    bool isValueInNew = false;
                    for (int j = 0; j < aCustomVariableDesciptionCollectionData.Count; j++)
                    {
                        if (aCustomVariableDesciptionCollectionData[j].ID == this[i].IDdescription)
                        {
                            isValueInNew = true;
                            break;
                        }
                    }
                    if (!isValueInNew)
                    {
                        List.RemoveAt(i);
                        Change = true;
                        break;
                    }
                }
            }
            while (Change);
            //now see if custom varaible values need adding or changing
            bool ChangeDone = false;
            // Each pass refreshes the matches, appends the first missing description and restarts.
            // With descriptions [7, 8] and values [7], pass one updates 7 and adds 8; pass two
            // only updates, so the loop stops.
            do
            {
                ChangeDone = false;
                for (int i = 0; i < aCustomVariableDesciptionCollectionData.Count; i++)
                {
                    bool isValueInNew = false;
                    for (int j = 0; j < Count; j++)
                    {
                        if (aCustomVariableDesciptionCollectionData[i].ID == this[j].IDdescription)
                        {
                            isValueInNew = true;
                            // The stored fields are kept, so a variable changed from Double to
                            // String shows its old, possibly empty, text value.
                            this[j].VariableDataType = aCustomVariableDesciptionCollectionData[i].DataType;
                            this[j].statDescriptionName = aCustomVariableDesciptionCollectionData[i].Name;
                            break;
                        }
                    }
                    if (!isValueInNew)
                    {
                        // New values start with the default "", false or 0.
                        var customVariableData = new CustomVariableData(aCustomVariableDesciptionCollectionData[i].DataType, aCustomVariableDesciptionCollectionData[i].ID);
                        customVariableData.statDescriptionName = aCustomVariableDesciptionCollectionData[i].Name;
                        Add(customVariableData);
                        ChangeDone = true;
                        break;
                    }
                }
            }
            while (ChangeDone);
        }
        public static int ListenCount = 0;
    }
}
