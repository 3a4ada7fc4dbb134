/*
 * Keeps a list of subdivisions and finds them by ID through a sorted key array (HashKeys) paired
 * with HashIndices, which maps each sorted key back to its list position. The lookup methods
 * rebuild this index whenever Count differs from NKeys. They rebuild it again when a found entry
 * no longer carries the ID it was found under, so additions, removals and renumbering are picked
 * up lazily. NewSubdivID relies on these lookups to skip IDs already taken. Load rebuilds each
 * subdivision's polygon from the shared node collection as it reads it.
 */
using System;
using SharpDX;
using TorraVia.DataStructures.Blocks;

namespace TorraVia.DataStructures.Subdiv
{
    public class SubdivCollectionData : System.Collections.CollectionBase
    {
        /// <summary>
        /// Static, so every collection in the process shares this one sequential counter, which
        /// only increases.
        /// </summary>
        public static long IDcounter = 600000000;
        public int MaxSubdivIndex;

        //Hash table items
        private long[] HashKeys;
        private int[] HashIndices;
        private int NKeys;
        private const int MaxIDSearch = 100000;

        /// <summary>
        /// Rebuilds the ID index by copying each item's ID and position and then sorting the two
        /// arrays together.
        /// </summary>
        public void UpdateHashArray()
        {
            // Locks on the collection object itself, so callers rebuilding at the same time cannot
            // interleave writes to the shared arrays.
            lock (this)
            {
                if (Count == 0)
                {
                    NKeys = 0;
                    HashKeys = null;
                    return;
                }

                // Arrays are reallocated only when the list has grown past the last indexed size.
                // After removals the older, longer arrays are reused.
                if (NKeys < Count)
                {
                    HashKeys = new long[Count];
                    HashIndices = new int[Count];
                }

                for (int i = 0; i <= Count - 1; i++)
                {
                    HashKeys[i] = this[i].ID;
                    HashIndices[i] = i;
                }

                // Slots past Count in a reused array are overwritten with a fixed negative value,
                // so IDs of removed items no longer appear among the keys.
                for (int i = Count; i <= HashKeys.Length - 1; i++)
                {
                    HashKeys[i] = -2414;
                }

                NKeys = Count;

                // Sorting with a second array reorders HashIndices in step with HashKeys, which
                // lets a binary search on keys yield a list position. Example: IDs [9, 4, 7] give
                // keys [4, 7, 9] and indices [1, 2, 0].
                Array.Sort(HashKeys, HashIndices);
            }
        }

        public SubdivData this[int i]
        {
            get
            {
                return ((SubdivData)List[i]);
            }
            set
            {
                List[i] = value;
            }
        }


        public void Add(SubdivData aSubdivData)
        {
            List.Add(aSubdivData);
        }

        public void AddCopy(SubdivData aSubdivData, Vector3 TranslationVector)
        {
            SubdivData copyData = new SubdivData();

            SubdivData.Copy(aSubdivData, copyData);
            copyData.Centroid += TranslationVector;

            if (copyData.RoofPolygon != null)
            {
                for (int i = 0; i <= copyData.RoofPolygon.Length - 1; i++)
                    copyData.RoofPolygon[i] += TranslationVector;
            }

            Add(copyData);
        }

        public void AddCopy(SubdivData aSubdivData)
        {
            AddCopy(aSubdivData, new Vector3(0, 0, 0));
        }



        public void GenerateGeometry(SubdivNodeCollection SubdivNodes)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].GenerateGeometry(SubdivNodes);
            }
        }

        public bool SubdivIDExists(long ID)
        {
            return (GetSubdivFromID(ID) != null);
        }

        /// <summary>
        /// Takes IDs from the shared counter and returns the first one no item uses. Example: with
        /// the counter at 600000000 and items 600000000 and 600000001 present, it returns 600000002
        /// and leaves the counter at 600000003.
        /// </summary>
        public long NewSubdivID()
        {
            //create new ID. Go through all Subdivs, just in case they are not incrementally numbered.

            long newNodeID = 0;
            for (int i = 0; i < MaxIDSearch; i++)
            {
                newNodeID = IDcounter;
                IDcounter++;
                if (!SubdivIDExists(newNodeID))
                    return newNodeID;
            }

            // Reached only after 100000 taken counter values in a row. It then draws up to 101
            // random IDs between 6000000000 and 6100000000.
            Random r = new Random(System.Environment.TickCount + 1000000);

            for (int i = 0; i <= 100; i++)
            {
                newNodeID = (long)(6000000000 + 100000000 * r.NextDouble());
                if (!SubdivIDExists(newNodeID))
                    break;
            }

            // If every random draw collided, the last candidate is returned as it is.
            return newNodeID;
        }
        /// <summary>
        /// Looks up the index built by UpdateHashArray and returns the item or null. An empty
        /// collection leaves HashKeys null and gives null.
        /// </summary>
        public SubdivData GetSubdivFromID(long ID)
        {
            if (Count != NKeys)
                UpdateHashArray();

            if (HashKeys != null)
            {
                int idx = Array.BinarySearch(HashKeys, ID);
                if (idx >= 0)
                {
                    // A key can be stale when an item's ID was changed after indexing. The item's
                    // current ID is therefore checked before the item is returned.
                    if (this[HashIndices[idx]].ID == ID)
                    {
                        return this[HashIndices[idx]];
                    }
                }

                // A miss or a stale hit forces a full rebuild and one more search. That second
                // result is not rechecked, because the index is now fresh.
                UpdateHashArray();

                idx = Array.BinarySearch(HashKeys, ID); // try again
                if (idx >= 0)
                {
                    return this[HashIndices[idx]];
                }
                return null;

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same index lookup as GetSubdivFromID, but returns the list position instead, or -1 when
        /// the ID is absent or the list is empty.
        /// </summary>
        public int GetSubdivIndexFromID(long ID)
        {
            if (Count != NKeys)
                UpdateHashArray();

            if (HashKeys != null)
            {
                int idx = Array.BinarySearch(HashKeys, ID);
                if (idx >= 0)
                {
                    if (this[HashIndices[idx]].ID == ID)
                    {
                        return HashIndices[idx];
                    }
                }

                UpdateHashArray();

                idx = Array.BinarySearch(HashKeys, ID); // try again
                if (idx >= 0)
                {
                    return HashIndices[idx];
                }
                return -1;

            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Linear scan for the first item whose node loop is the same cycle as the given one, in
        /// the sense of SubdivNodesIDEqual.
        /// </summary>
        public SubdivData GetSubdivFromNodesID(SubdivData aSubdivData)
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                if (SubdivData.SubdivNodesIDEqual(aSubdivData, this[i]))
                    return this[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the first item, in list order, whose ID equals either the left or the right
        /// block ID of the route.
        /// </summary>
        public SubdivData GetSubdivFromRoute(SubdivRoute aSubdivRoute)
        {
            foreach (SubdivData aSubdivData in this)
            {
                if ((aSubdivRoute.leftBlockID == aSubdivData.ID) ||
                    (aSubdivRoute.rightBlockID == aSubdivData.ID))
                {
                    return aSubdivData;
                }
            }
            return null;
        }


        /// <summary>
        /// Finds the subdivision whose node loop contains the route's two nodes as consecutive
        /// entries. For the left side the pair is taken in the route's direction; for the right
        /// side it is reversed. Example: loop [5, 8, 9] with a route from 9 to 5 and isLeft true
        /// matches at i = 2, j = 0.
        /// </summary>
        public SubdivData GetSubdivAdjacentToRoute(SubdivRoute aRoute, bool isLeft)
        {
            long fromNode = aRoute.fromSubdivNodeID;
            long toNode = aRoute.toSubdivNodeID;

            if (!isLeft)
            {
                fromNode = aRoute.toSubdivNodeID;
                toNode = aRoute.fromSubdivNodeID;
            }

            int j;
            foreach (SubdivData aSubdivData in this)
            {
                for (int i = 0; i <= aSubdivData.SubdivNodesID.Length - 1; i++)
                {
                    j = i + 1;
                    // The last node pairs with the first, which closes the loop.
                    if (i == aSubdivData.SubdivNodesID.Length - 1)
                        j = 0;

                    if ((aSubdivData.SubdivNodesID[i] == fromNode) &&
                        (aSubdivData.SubdivNodesID[j] == toNode))
                    {
                        return aSubdivData;
                    }
                }
            }
            return null;

        }

        public void Save(System.Xml.XmlTextWriter writer)
        {
            // An empty collection writes no element at all.
            if (Count > 0)
            {
                writer.WriteStartElement("SubdivCollectionData");
                for (int i = 0; i <= Count - 1; i++)
                {
                    this[i].Save(writer);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Replaces the current contents with the SubdivData elements found in the reader's
        /// subtree.
        /// </summary>
        public void Load(System.Xml.XmlReader reader, SubdivNodeCollection SubdivNodesAll)
        {
            Clear();
            System.Xml.XmlReader nodereader = reader.ReadSubtree();
            while (nodereader.Read())
            {
                if ((nodereader.NodeType == System.Xml.XmlNodeType.Element) && (nodereader.Name == "SubdivData"))
                {
                    SubdivData aSubdivData = new SubdivData();
                    aSubdivData.Load(nodereader);
                    // Passing true makes any exception during geometry building be swallowed, so
                    // one unresolved node does not stop the load.
                    aSubdivData.GenerateGeometry(SubdivNodesAll, true);
                    Add(aSubdivData);
                }
            }
        }

    }
}
