/*
 * Describes custom variables: a name, an ID, a data type, the multiple choice entries and a scope.
 * A collection holds these descriptions, looks them up by index, name or ID, and hands out names
 * and IDs that are not yet used. Save writes each description with its scope nested inside it.
 * Load reads the attributes first and then the nested scope from the element's subtree. The
 * collection's Load gives a fresh sequential ID to any description whose ID is already taken, so
 * IDs stay unique within one collection. Copy duplicates the arrays and scope, so source and copy
 * can be edited apart.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TorraVia.Utils;

namespace TorraVia.DataStructures.Custom
{
    public class CustomVariableDesciptionData
    {
        /// <summary>
        /// Load turns the indices 0 to 3 back into members, which relies on these members keeping
        /// their default values of 0, 1, 2 and 3.
        /// </summary>
        public enum CustomDataTypes { Double, StringArray, String, Bool };
        /// <summary>
        /// Also the value left in place when Load finds no member name equal to the DataType
        /// attribute.
        /// </summary>
        public CustomDataTypes DataType = CustomDataTypes.StringArray;

        /// <summary>
        /// Convert the custom variable type into some human readable description.
        /// </summary>
        /// <param name="t">The type to convert</param>
        /// <returns>A human readable description of the type</returns>
        public static string CustomDataTypetoString(CustomDataTypes t)
        {
            // "Number" is also the fallback for a value outside the four members.
            if (t == CustomDataTypes.Bool) return "True / False";
            if (t == CustomDataTypes.Double) return "Number";
            if (t == CustomDataTypes.String) return "Text";
            if (t == CustomDataTypes.StringArray) return "Multiple Choice";
            return "Number";
        }
        /// <summary>
        /// Name - human readable identifier
        /// </summary>
        public string Name;
        /// <summary>
        /// ID - unique ID for this instance
        /// </summary>
        public long ID;
        /// <summary>
        /// The set of human readable choices for a multiple choice variable.
        /// </summary>
        public string[] StringArrayChoices;
        /// <summary>
        /// The default choices for a multiple choice variable.
        /// </summary>
        public string[] DefaultArrayChoices;

        /// <summary>
        /// Determines which instances in the scene graph can use a custom variable.
        /// </summary>
        public CustomVariableScopeData customVariableScopeData = new CustomVariableScopeData();




        /// <summary>
        /// DefaultArrayChoices is not written, so it does not come back from Load.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("CustomVariableDesciptionData");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("DataType", Enum.GetName(typeof(CustomDataTypes), DataType));
            XML.SaveXML("StringArrayChoices", StringArrayChoices, writer);
            customVariableScopeData.Save(writer);
            writer.WriteEndElement();
        }
        public void Load(XmlReader reader)
        {
            Name = reader["Name"];
            // The match is exact and case sensitive: "Double" gives index 0 and Double, while
            // "double" matches nothing.
            for (int statIndex = 0; statIndex < Enum.GetNames(typeof(CustomDataTypes)).Length; statIndex++)
            {
                if (Enum.GetName(typeof(CustomDataTypes), (CustomDataTypes)statIndex) == reader["DataType"]) { DataType = (CustomDataTypes)statIndex; break; }
            }
            StringArrayChoices = XML.LoadXMLStringArray("StringArrayChoices", reader);
            try
            {
                // A missing or bad ID becomes 0; the collection's Load then gives it a new ID if 0
                // is already in use.
                ID = long.Parse(reader["ID"]);
            }
            catch
            {
                ID = 0;
            }
            // Reset comes before the scan, so an element with no scope child ends up with a reset
            // scope rather than the previous one.
            customVariableScopeData.Reset();
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "CustomVariableScopeData")
                {
                    customVariableScopeData.Load(reader);
                }
            }
        }

        /// <summary>
        /// When a source array is null, the destination keeps its current array instead of becoming
        /// null; the scope is copied into the destination's existing scope object.
        /// </summary>
        public static void Copy(CustomVariableDesciptionData fromCustomVariableDesciptionData, CustomVariableDesciptionData toCustomVariableDesciptionData)
        {
            toCustomVariableDesciptionData.DataType = fromCustomVariableDesciptionData.DataType;
            toCustomVariableDesciptionData.Name = fromCustomVariableDesciptionData.Name;
            toCustomVariableDesciptionData.ID = fromCustomVariableDesciptionData.ID;
            if (fromCustomVariableDesciptionData.StringArrayChoices != null)
                toCustomVariableDesciptionData.StringArrayChoices = (string[])fromCustomVariableDesciptionData.StringArrayChoices.Clone();
            if (fromCustomVariableDesciptionData.DefaultArrayChoices != null)
                toCustomVariableDesciptionData.DefaultArrayChoices = (string[])fromCustomVariableDesciptionData.DefaultArrayChoices.Clone();
            CustomVariableScopeData.Copy(fromCustomVariableDesciptionData.customVariableScopeData, toCustomVariableDesciptionData.customVariableScopeData);
        }
    }

    public class CustomVariableDesciptionCollectionData : System.Collections.CollectionBase
    {
        /// <summary>
        /// Clears the destination, then adds a copy of each description.
        /// </summary>
        public static void Copy(CustomVariableDesciptionCollectionData fromCustomVariableDesciptionCollectionData, CustomVariableDesciptionCollectionData toCustomVariableDesciptionCollectionData)
        {
            toCustomVariableDesciptionCollectionData.Clear();
            for (int i = 0; i < fromCustomVariableDesciptionCollectionData.Count; i++)
            {
                CustomVariableDesciptionData fromCustomVariableDesciptionData = new CustomVariableDesciptionData();
                CustomVariableDesciptionData.Copy(fromCustomVariableDesciptionCollectionData[i], fromCustomVariableDesciptionData);
                toCustomVariableDesciptionCollectionData.Add(fromCustomVariableDesciptionData);
            }
        }
        /// <summary>
        /// The typed enumerator hides the one from CollectionBase and is what the foreach lookups
        /// below use.
        /// </summary>
        public new IEnumerator<CustomVariableDesciptionData> GetEnumerator() { foreach (CustomVariableDesciptionData x in List) yield return x; }
        public CustomVariableDesciptionData this[int i]
        {
            get
            {
                return (CustomVariableDesciptionData)List[i];
            }
            set
            {
                List[i] = value;
            }
        }
        /// <summary>
        /// The getter returns the first exact name match or null. The setter only replaces an
        /// existing entry and throws ApplicationException when no entry has that name.
        /// </summary>
        public CustomVariableDesciptionData this[string Name]
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    if (((CustomVariableDesciptionData)List[i]).Name == Name) return (CustomVariableDesciptionData)List[i];
                }
                return null;
            }
            set
            {
                for (int i = 0; i < Count; i++)
                {
                    if (((CustomVariableDesciptionData)List[i]).Name == Name)
                    {
                        List[i] = value;
                        return;
                    }
                }
                throw new System.ApplicationException("Exception in CustomVariableDesciptionData.indexer");
            }
        }
        public void Add(CustomVariableDesciptionData aCustomVariableDesciptionData)
        {
            List.Add(aCustomVariableDesciptionData);
        }

        public void Save(System.Xml.XmlTextWriter writer, string NodeTitle)
        {
            writer.WriteStartElement(NodeTitle);
            for (int i = 0; i < Count; i++)
            {
                this[i].Save(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// With "Speed" and "Speed (2)" taken, returns "Speed (3)". After trying up to "Speed (99)"
        /// it returns BaseName, even though that name is taken.
        /// </summary>
        public string GetNewCustomVariableName(string BaseName)
        {
            if (this[BaseName] == null) return BaseName;
            for (int i = 2; i < 100; i++)
            {
                if (this[BaseName + " (" + i.ToString() + ")"] == null) return BaseName + " (" + i.ToString() + ")";
            }
            return BaseName;
        }


        /// <summary>
        /// Clears the collection and reads each description in turn. If a later description has the
        /// same ID as one already loaded, for example two with ID 5, the later one gets the next
        /// sequential ID, such as 1000000001.
        /// </summary>
        public void Load(XmlReader reader)
        {
            this.Clear();
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "CustomVariableDesciptionData")
                {
                    var customVariableDesciptionData = new CustomVariableDesciptionData();
                    customVariableDesciptionData.Load(reader);
                    if (GetCustomVariableDesciptionDataFromID(customVariableDesciptionData.ID) != null) customVariableDesciptionData.ID = NewCustomVariableDesciptionDataID();
                    Add(customVariableDesciptionData);
                }
            }
        }
        /// <summary>
        /// Checks if a custom variable with a given ID exists in the scene graph. Returns true if the ID exists, otherwise false.
        /// </summary>
        /// <param name="ID">The ID to check for existance in the scene graph.</param>
        /// <returns>True if the ID Exists, false otherwise.</returns>
        public bool CustomVariableDesciptionDataIDExists(long ID)
        {
            return (GetCustomVariableDesciptionDataFromID(ID) != null);
        }


        /// <summary>
        /// Counter for each collection; it only grows, so sequential IDs start above 1000000000 and
        /// never repeat within one instance.
        /// </summary>
        private long maxCustomVariableDesciptionDataID = 1000000000;
        /// <summary>
        /// Returns a unique ID for a custom variable item using an iterative approach.
        /// </summary>
        /// <returns></returns>
        public long NewCustomVariableDesciptionDataID()
        {
            // Increments before checking, so with 1000000001 already present the loop moves on and
            // returns 1000000002.
            do
            {
                maxCustomVariableDesciptionDataID = maxCustomVariableDesciptionDataID + 1;
            }
            while (CustomVariableDesciptionDataIDExists(maxCustomVariableDesciptionDataID));
            return maxCustomVariableDesciptionDataID;
        }
        /// <summary>
        /// Returns a unique ID for a custom variable item using random numbers
        /// </summary>
        /// <param name="AdditionalCustomVariableDesciptionCollectionData"></param>
        /// <returns></returns>
        public long NewCustomVariableDesciptionDataID(CustomVariableDesciptionCollectionData AdditionalCustomVariableDesciptionCollectionData)
        {
            // A new generator seeded with the tick count is built on each call, so two calls in
            // the same tick try the same sequence of candidates.
            Random Generator = new Random(Environment.TickCount);
            long temp = 0;
            // Up to 1001 draws in the range 0 to 999999999, all below the sequential IDs. If every
            // draw is in use, the last one is returned anyway.
            for (int i = 0; i <= 1000; i++)
            {
                // Multiplying NextDouble, which is at least 0 and below 1, by 1000000000 and
                // truncating gives a whole number between 0 and 999999999.
                temp = (long)(1000000000 * Generator.NextDouble());
                if (!CustomVariableDesciptionDataIDExists(temp))
                    if (!AdditionalCustomVariableDesciptionCollectionData.CustomVariableDesciptionDataIDExists(temp))
                        break;
            }
            return temp;
        }
        /// <summary>
        /// Linear scan that returns the first description with this ID, or null.
        /// </summary>
        public CustomVariableDesciptionData GetCustomVariableDesciptionDataFromID(long ID)
        {
            foreach (CustomVariableDesciptionData t in this)
            {
                if (ID == t.ID)
                    return t;
            }
            return null;
        }
        /// <summary>
        /// Same as the name indexer's getter: the first exact match, or null.
        /// </summary>
        public CustomVariableDesciptionData GetCustomVariableDesciptionDataFromName(string aName)
        {
            foreach (CustomVariableDesciptionData t in this)
            {
                if (aName == t.Name)
                    return t;
            }
            return null;
        }
    }
}
