using SharpDX;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

using System.Xml;
using TorraVia.Utils;
using TorraVia.DataStructures.Blocks;
using TorraVia.Units;
namespace TorraVia.DataStructures.Subdiv
{
    // =====================
    //   SUBDIV NODE DATA
    // =====================

    // A collection of subdivision nodes, the points where subdivision routes connect.
    public class SubdivNodeCollection : CollectionBase
    {
        // Stores the Hashing Key (node ID) for the node list.
        private long[] HashKeys;

        // Stores the collection indexed for the hashed array.
        private int[] HashIndices;

        // Stores the number of Keys to use.
        private int NKeys;

        public SubdivNode this[int i]
        {
            get { return (SubdivNode)List[i]; }
            set { List[i] = value; }
        }

        public SubdivNode this[long i]
        {
            // The long is a list position, not a node ID; it is cast to int, so values beyond int
            // range do not map to a valid position.
            get { return (SubdivNode)List[(int)i]; }
            set { List[(int)i] = value; }
        }

        // Updated the array of hash keys, indexed by node ID.
        public void UpdateHashArray()
        {
            // Lock the SubdivNode Vector for reading and adding nodes.
            lock (this)
            {
                // If Count = 0 clear the array and return.
                if (Count == 0)
                {
                    NKeys = 0;
                    HashKeys = null;
                    return;
                }

                // If count > keys, grow the arrays.
                if (NKeys < Count)
                {
                    // The arrays only grow. After nodes are removed they stay at their old length,
                    // and the extra slots are padded below.
                    HashKeys = new long[Count];
                    HashIndices = new int[Count];
                }

                // Fill the hash array.   
                for (int i = 0; i <= Count - 1; i++)
                {
                    HashKeys[i] = this[i].ID;
                    HashIndices[i] = i;
                }

                // Clear the Hash table to make sure its fully endexed for the hash search.
                for (int i = Count; i <= HashKeys.Length - 1; i++)
                {
                    // Unused slots exist when the arrays were sized for a larger earlier Count.
                    // They get a fixed key so that stale IDs from removed nodes cannot be found.
                    HashKeys[i] = -2414L;
                }


                NKeys = Count;
                // Sorts keys and indices together, so HashIndices[k] stays the list position of
                // the node whose ID is HashKeys[k]. Lookups then binary-search HashKeys and read
                // the matching slot of HashIndices.
                Array.Sort(HashKeys, HashIndices);
            }
        }

        // Sets all the Perimeter Nodes and Perimeter Routes of the SubdivNodeCollection from a TorraVia Block.
        // Clear all the Perimeter stuff and call this anytime the OutsideCornerPoints are regenerated.
        public void SetPerimeterNodesRoutesFromBlock(BlockData aBlockData, SubdivRouteCollection PerimeterRoutes)
        {

            // Both collections are emptied first, so perimeter nodes and routes are always rebuilt
            // together from the outline.
            Clear();
            PerimeterRoutes.Clear();

            if (aBlockData.OutsideCornerPoints == null)
                return;

            // Create Perimeter Nodes at the non parallel corners.
            int nextP, previousP;

            for (int i = 0; i < aBlockData.OutsideCornerPoints.Length; i++)
            {
                // Next point 
                nextP = i + 1; if (nextP > aBlockData.OutsideCornerPoints.Length - 1) nextP = 0;
                previousP = i - 1; if (previousP < 0) previousP = aBlockData.OutsideCornerPoints.Length - 1;

                // Corners whose incoming and outgoing edges are parallel get no node. For example,
                // a square outline with an extra midpoint on one side gives 4 nodes, not 5.
                if (!Intersections.isParallel2D(SharpDX.Vector3.Subtract(aBlockData.OutsideCornerPoints[nextP], aBlockData.OutsideCornerPoints[i]),
                    SharpDX.Vector3.Subtract(aBlockData.OutsideCornerPoints[i], aBlockData.OutsideCornerPoints[previousP]), false))
                {
                    var n = new SubdivNode();
                    n.ID = NewNodeID();
                    n.Position = aBlockData.OutsideCornerPoints[i];
                    n.isPerimeter = true;
                    n.isPerimeterCustom = false;
                    AddNode(n);
                }
            }

            // Create Routes ===================
            SubdivRoute t;
            // Joins consecutive nodes in outline order: n nodes give n-1 routes here, plus the
            // closing route below.
            for (int i = 0; i < this.Count - 1; i++)
            {
                t = new SubdivRoute();
                t.ID = PerimeterRoutes.NewRouteID();
                t.fromPosition = this[i].Position;
                t.fromSubdivNodeID = this[i].ID;
                t.toPosition = this[i + 1].Position;
                t.toSubdivNodeID = this[i + 1].ID;
                t.isPerimeter = true;

                PerimeterRoutes.AddRoute(t);
            }

            // Add a route from the last node to the first.
            if (Count > 0)
            {
                t = new SubdivRoute();
                t.ID = PerimeterRoutes.NewRouteID();
                t.fromPosition = this[Count - 1].Position;
                t.fromSubdivNodeID = this[Count - 1].ID;
                t.toPosition = this[0].Position;
                t.toSubdivNodeID = this[0].ID;
                t.isPerimeter = true;

                PerimeterRoutes.AddRoute(t);
            }
        }

        // Clears the highlighted flag of all nodes.
        public void UpdateHighlightedNodesWithDrawingRoute()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].isHighlighted = false;
            }
        }
        // Updates highlighted nodes with new highlighted flag.
        public void UpdateHighlightedNodesWithDrawingRoute(SharpDX.Vector3 fromPosition, SharpDX.Vector3 toPosition, float SnapDistance)
        {
            float LambdaC;
            for (int i = 0; i < Count; i++)
            {
                // Compares squared distances so no square root is taken; the test is in 2D only.
                this[i].isHighlighted =
                    (Distances.PointToLineSegmentDistanceSquared2D(this[i].Position, fromPosition, toPosition, out LambdaC) < (SnapDistance * SnapDistance));
            }
        }

        // Removes unconnected nodes.
        public void RemoveUnconnectedNodes(SubdivRouteCollection RouteCollection)
        {
            bool IsConnected = false;

            bool changeDone = false;
            int previousCount = 0;
            do
            {
                changeDone = false;
                // The inner loop stops at the first removal and the scan restarts, because
                // RemoveNode shifts later indices down.
                previousCount = Count;

                // Iterate through all the nodes.
                for (int i = 0; i <= previousCount - 1; i++)
                {
                    IsConnected = false;

                    // Non connected nodes.
                    for (int r = 0; r <= RouteCollection.Count - 1; r++)
                    {
                        // Search for this node in the route list
                        if ((RouteCollection[r].fromSubdivNodeID == this[i].ID) ||
                            (RouteCollection[r].toSubdivNodeID == this[i].ID))
                        {
                            IsConnected = true;
                            break;
                        }
                    }

                    // If not connected delete it.
                    if (!IsConnected)
                    {
                        RemoveNode(this[i]);
                        changeDone = true;
                        break;
                    }
                }

            } while (changeDone && (Count > 0)); // Until no changes are done or we reach zero.            
        }


        // Gets the index of the node closest to the view line, within the tolerance.
        public int GetClosestNodeIndex(float Tolerance, float Height, SharpDX.Vector3 ViewPosition, SharpDX.Vector3 ViewLineDirection)
        {
            int minIndex = -1;
            float minDist2 = float.MaxValue;

            float z;
            float t;

            for (int i = 0; i <= Count - 1; i++)
            {
                // Distance from line.
                z = Distances.PointToLineDistanceSquared(new Vector3(this[i].Position.X, this[i].Position.Y, Height),
                    ViewPosition, ViewLineDirection, out t);


                // Tolerance
                if (z < (Tolerance * Tolerance) && t > 0)
                {
                    if (z < minDist2)
                    {
                        minDist2 = z;
                        minIndex = i;
                    }
                }
            }

            return minIndex;
        }

        // Gets the index of the node within the tolerance of the view line that is closest to the view origin.
        public int ClosestNodeIndex(float Tolerance, float Height, SharpDX.Vector3 ViewPosition, SharpDX.Vector3 ViewLineDirection)
        {
            int minIndex = -1;
            float minDist = float.MaxValue;

            float dist, t;
            SharpDX.Vector3 v;

            for (int i = 0; i <= Count - 1; i++)
            {
                v = new SharpDX.Vector3(this[i].Position.X, this[i].Position.Y, Height);

                // Distance from line within tolerance.
                if ((Distances.PointToLineDistance(v, ViewPosition,
                    ViewLineDirection, out t) < Tolerance) && t > 0)
                {
                    dist = SharpDX.Vector3.Subtract(v, ViewPosition).Length();
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minIndex = i;
                    }
                }
            }

            return minIndex;
        }

        // Adds a new Subdivision Point
        public long AddNode(SubdivNode subdivNode)
        {
            List.Add(subdivNode);

            // Raises the shared counter so later generated IDs come after this one. For example,
            // adding ID 1000000050 makes the next NewNodeID return at least 1000000051.
            SubdivNodeCollection.maxNodeID = Math.Max(SubdivNodeCollection.maxNodeID, subdivNode.ID);

            return subdivNode.ID;
        }

        // Adds a new Subdivision Point, not linked to any route.
        public long AddNode(Vector3 Position)
        {
            var V = new SubdivNode();
            V.Position = Position;
            V.ID = NewNodeID();
            // Adds directly to the list because NewNodeID has already advanced the counter past
            // the new ID.
            List.Add(V);

            return V.ID;
        }

        // Adds a copy of the node to this collection.
        public long AddCopy(SubdivNode aSubdivNode)
        {
            return AddCopy(aSubdivNode, new Vector3(0, 0, 0));
        }
        // Adds a copy of the node to this collection.
        public long AddCopy(SubdivNode subdivNode, Vector3 TranslationVector)
        {
            var newNode = new SubdivNode();
            // The copy keeps the source node's ID, so copying into the collection that holds the
            // source gives two nodes with one ID.
            SubdivNode.Copy(subdivNode, newNode);

            newNode.Position = newNode.Position + TranslationVector;
            newNode.OriginalPosition = newNode.OriginalPosition + TranslationVector;

            SubdivNodeCollection.maxNodeID = Math.Max(SubdivNodeCollection.maxNodeID, subdivNode.ID);

            return AddNode(newNode);
        }

        // Removes a subdiv node from this collection.
        public void RemoveNode(SubdivNode aSubdivNode)
        {
            for (int i = 0; i <= Count - 1; i++)
                if (aSubdivNode == this[i])
                {
                    RemoveAt(i);
                    return;
                }
        }
        // Removes a subdiv node from this collection.
        public void RemoveNode(long ID)
        {
            for (int i = 0; i <= Count - 1; i++)
                if (ID == this[i].ID)
                {
                    RemoveAt(i);
                    return;
                }
        }

        // Searches for a particular ID
        public bool NodeIDExists(long ID)
        {
            return GetNodeFromID(ID) != null;
        }


        /// <summary>
        /// This counter is static and shared by every collection in the session. It starts above
        /// 1000000000, so generated IDs are always greater than that.
        /// </summary>
        private static long maxNodeID = 1000000000; // UNIQUE ID for the current session.

        public long NewNodeID()
        {
            // Steps past any ID already present in this collection. IDs used only in other
            // collections are skipped only through the shared counter.
            do
            {
                maxNodeID += 1;
            }
            while (NodeIDExists(maxNodeID));

            return maxNodeID;
        }

        // Gets the node with the specified ID.
        public SubdivNode GetNodeFromID(long ID)
        {
            // Make sure the hash array has been updated, if not make it.
            if (Count != NKeys) UpdateHashArray();


            // Call hash table.
            if (HashKeys != null)
            {
                int index = Array.BinarySearch(HashKeys, ID);

                if (index >= 0)
                    if (this[HashIndices[index]].ID == ID)
                        return this[HashIndices[index]];

                // If not found, update the hash table and try again.
                UpdateHashArray();
                index = Array.BinarySearch(HashKeys, ID);
                if (index >= 0)
                    return this[HashIndices[index]];

                return null;
            }
            else
            {
                return null;
            }
        }

        // Gets the Index of a subdiv node from node id.
        public int GetIndexFromID(long ID)
        {
            // Make sure the hash array has been updated, if not make it.
            if (Count != NKeys) UpdateHashArray();

            // Call hash table.
            if (HashKeys != null)
            {
                int index = Array.BinarySearch(HashKeys, ID);

                if (index >= 0)
                    if (this[HashIndices[index]].ID == ID)
                        return HashIndices[index];

                // If not found, update the hash table and try again.
                UpdateHashArray();
                index = Array.BinarySearch(HashKeys, ID);
                if (index >= 0)
                    return HashIndices[index];

                return -1;
            }
            else
            {
                return -1;
            }
        }

        public void Save(XmlTextWriter writer)
        {
            // An empty collection writes no element at all, so a reader must handle the element
            // being absent.
            if (Count > 0)
            {
                writer.WriteStartElement("SubdivNodeCollection");
                {
                    for (int i = 0; i <= Count - 1; i++)
                        this[i].Save(writer);
                }
                writer.WriteEndElement();
            }
        }

        public void Load(XmlReader reader)
        {
            // Loading replaces the current contents rather than merging with them.
            Clear();

            // Reading is limited to the current element's subtree, so sibling elements after it
            // are left to the caller.
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "SubdivNode")
                    {
                        var  aNode = new SubdivNode();
                        aNode.Load(reader);

                        SubdivNodeCollection.maxNodeID = Math.Max(SubdivNodeCollection.maxNodeID, aNode.ID);
                        
                        AddNode(aNode);
                    }
                }
            }
        }

    }

    // A section of a route, only exist between to nodes.
    public class SubdivRoute
    {
        // Ids of the nodes at the start of the route.
        public long fromSubdivNodeID;

        //  Ids of the nodes at the end of the route.
        public long toSubdivNodeID;

        // Position of the start/end node, final position.
        public Vector3 fromPosition;
        public Vector3 toPosition;

        // ID of this root.
        public long ID;

        // Specifies if this is a perimeter route.
        public bool isPerimeter;

        // ID's of the blocks in contact with this route.       
        public long leftBlockID = -1;       
        public long rightBlockID = -1;

        /// <summary>
        /// isDeletedRoute and isSelected are neither copied by Copy nor saved.
        /// </summary>
        public bool isDeletedRoute;
     
        public bool isSelected;

        // Copy from this route to another route.
        public static void Copy(SubdivRoute fromRoute, SubdivRoute toRoute)
        {
            toRoute.fromSubdivNodeID = fromRoute.fromSubdivNodeID;
            toRoute.toSubdivNodeID = fromRoute.toSubdivNodeID;
            toRoute.fromPosition = fromRoute.fromPosition;
            toRoute.toPosition = fromRoute.toPosition;
            toRoute.ID = fromRoute.ID;          
            toRoute.isPerimeter = fromRoute.isPerimeter;
            // Block IDs are copied but not written by Save, so a loaded route keeps its default of
            // -1 for both.
            toRoute.leftBlockID = fromRoute.leftBlockID;
            toRoute.rightBlockID = fromRoute.rightBlockID;
        }

        #region Save & Load =======================================

        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("SubdivRoute");

            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("fromSubdivNodeID", fromSubdivNodeID.ToString());
            writer.WriteAttributeString("toSubdivNodeID", toSubdivNodeID.ToString());        
            writer.WriteAttributeString("isPerimeter", isPerimeter.ToString());

            XML.SaveXML("fromPosition", fromPosition, writer);
            XML.SaveXML("toPosition", toPosition, writer);
            
            writer.WriteEndElement();
        }

        public void Load(XmlReader reader)
        {
            // Every attribute is required. A missing or malformed value makes Parse throw.
            ID = long.Parse(reader["ID"]);
            fromSubdivNodeID = long.Parse(reader["fromSubdivNodeID"]);
            toSubdivNodeID = long.Parse(reader["toSubdivNodeID"]);         
            isPerimeter = bool.Parse(reader["isPerimeter"]);
            fromPosition = XML.LoadXMLVector("fromPosition", reader);
            toPosition = XML.LoadXMLVector("toPosition", reader);
          
        }

        #endregion
    }
}
