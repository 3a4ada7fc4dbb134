/*
 * Stores the column layout of one named grid as a typed list of entries, each holding a column
 * name, a visible index and a width. Save writes a GridConfigurationData element with one
 * GridConfigurationEntry child per entry, and Load clears the list and rebuilds it from those
 * children in document order.
 */
using System.Collections;
using System.Xml;

namespace TorraVia.DataStructures.Settings
{
    public class GridConfigurationData : CollectionBase
    {
        /// <summary>
        /// Written by Save but not read by Load, so it keeps whatever value the constructor set.
        /// </summary>
        public string GridName = "";
        public GridConfigurationData(string aGridName)
        {
            GridName = aGridName;
        }
        public GridConfigurationEntry this[int i]
        {
            get { return ((GridConfigurationEntry)List[i]); }
            set { List[i] = value; }
        }       
        public void Add(GridConfigurationEntry aGridConfigurationEntry)
        {
            List.Add(aGridConfigurationEntry);
        }
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("GridConfigurationData");
            writer.WriteAttributeString("GridName", GridName);
            for (int i = 0; i < this.Count; i++)
            {
                writer.WriteStartElement("GridConfigurationEntry");
                writer.WriteAttributeString("ColumnName", this[i].ColumnName);
                writer.WriteAttributeString("VisibleIndex", this[i].VisibleIndex.ToString());
                writer.WriteAttributeString("ColumnWidth", this[i].ColumnWidth.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        public struct GridConfigurationEntry
        {
            public string ColumnName;
            public int VisibleIndex;
            public int ColumnWidth;
            /// <summary>
            /// All three fields are assigned before the struct is returned. int.Parse throws if
            /// either number attribute is missing or not an integer, and neither this method nor
            /// the outer Load catches it.
            /// </summary>
            public static GridConfigurationEntry Load(System.Xml.XmlReader reader)
            {
                GridConfigurationEntry retVal;
                retVal.ColumnName = reader["ColumnName"];
                retVal.VisibleIndex = int.Parse(reader["VisibleIndex"]);
                retVal.ColumnWidth = int.Parse(reader["ColumnWidth"]);
                return retVal;
            }
            public GridConfigurationEntry(string aColumnName, int aVisibleIndex, int aColumnWidth)
            {
                ColumnName = aColumnName;
                VisibleIndex = aVisibleIndex;
                ColumnWidth = aColumnWidth;
            }
        }
        /// <summary>
        /// The list is cleared before reading, so an exception from an entry leaves only the
        /// entries read up to that point. ReadSubtree keeps the loop inside this element.
        /// </summary>
        public void Load(XmlReader reader)
        {
            reader = reader.ReadSubtree();
            this.Clear();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name == "GridConfigurationEntry")
                {
                    this.Add(GridConfigurationEntry.Load(reader));
                }
            }
        }
    }
}
