using System.Collections;
using System.Xml;

namespace TorraVia.DataStructures.Blocks
{
    /// <summary>Collection of floors in a block.</summary>
    public class FloorCollectionData : CollectionBase
    {
        /// <summary>A maximum floor number to avoid browse unlimited floors.</summary>
        public const int MAXIMUM_FLOOR_NUMBER = 400;

        /// <summary>Access an individual floor in the collection
        /// and add more floors to the block up to 
        ///&lt;b>MAXIMUM_FLOOR_NUMBER&lt;/b>. </summary>
        /// <seealso cref="MAXIMUM_FLOOR_NUMBER"></seealso>
        public new System.Collections.Generic.IEnumerator<FloorData> GetEnumerator() { foreach (FloorData x in List) yield return x; }
        public FloorData this[int i]
        {
            get
            {
                // Reading an index at or past Count appends default floors until that index
                // exists, so a getter can grow the collection. Example: with Count 2, this[5] adds
                // 4 floors (indices 2 to 5). Indices up to MAXIMUM_FLOOR_NUMBER inclusive can grow
                // the collection; a higher index past Count returns null.
                if (i >= Count && i < MAXIMUM_FLOOR_NUMBER + 1)
                {
                    FloorData aFloorData;
                    int num = i - Count + 1;
                    for (int j = 0; j <= num - 1; j++)
                    {
                        aFloorData = new FloorData();
                        aFloorData.Use = FloorData.DefaultUseType;
                        aFloorData.CustomLandUseID = FloorData.DefaultFloorCustomUseID;

                        Add(aFloorData);
                    }
                }
                else if (i >= Count)
                {
                    return null;
                }

                return (FloorData)List[i];
            }
            set
            {
                // The setter never grows the collection, so i must be below Count.
                List[i] = value;
            }
        }

        /// <summary>Add a copy of the floor data in the parameter.</summary>
        /// <param name="aFloorData">A floor data to be copied.</param>
        public void AddCopy(FloorData aFloorData)
        {
            // Stores a new FloorData, so later edits to the argument do not affect the collection.
            FloorData newFloor = new FloorData();
            FloorData.CopyFloorData(aFloorData, newFloor);

            Add(newFloor);
        }

        /// <summary>Add the specified floor data.</summary>
        /// <param name="aFloorData">A floor data.</param>
        public void Add(FloorData aFloorData)
        {
            List.Add(aFloorData);
        }

        /// <summary>Removes all floors in the collection.</summary>
        public void ClearAll()
        {
            Clear();
        }

        /// <summary>Save the floor collection to an XML file.</summary>
        /// <param name="writer">A XML text writer instance.</param>
        /// <param name="nodeName">A xml node name.</param>
        /// <param name="nodeNameFloor">A floor xml node name.</param>
        /// <param name="isMixedUseFloor">Floor can be mixed use.</param>
        public void Save(XmlTextWriter writer, string nodeName, string nodeNameFloor, bool isMixedUseFloor)
        {
            writer.WriteStartElement(nodeName);
            for (int i = 0; i < Count; i++)
            {
                // i is below Count here, so the getter never adds floors while saving.
                this[i].Save(writer, nodeNameFloor, isMixedUseFloor);
            }
            writer.WriteEndElement();
        }

        /// <summary>Load floors from an XML file.</summary>
        /// <param name="reader">A XML reader instance.</param>
        /// <param name="nodeNameFloor">A floor xml node name.</param>
        /// <param name="isMixedUseFloor">Floor can be mixed use.</param>
        public void Load(XmlReader reader, string nodeNameFloor, bool isMixedUseFloor)
        {
            // Existing floors are dropped so the loaded ones replace them.
            Clear();
            // Reads only the current element and its descendants. Matching floor elements at any
            // depth inside it are loaded, and sibling elements are not.
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == nodeNameFloor)
                {
                    FloorData aFloorData = new FloorData();
                    aFloorData.Load(reader, isMixedUseFloor);
                    Add(aFloorData);
                }
            }
        }
    }
}
