/*
 * Finds the closed faces of a network of nodes joined by routes and brings a block or subdiv
 * collection in line with them. Each ParseNetwork overload copies node positions onto routes and
 * builds per-node route lists sorted by angle. TraceWalk then follows, from every node along each
 * of its routes, the next route by angle until it returns to the start. Traces are filtered, given
 * one orientation and cleared of walks that enclose nodes or other walks, then used to drop stale
 * entries and add new ones. All steps share sRoutes, sNodes and Walks, which each call rebuilds.
 */
using System;
using TorraVia.Utils;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Subdiv;


namespace TorraVia.DataStructures.Network
{
    #region NetworkParser Class

    /// <summary>
    /// Every ParseNetwork call overwrites sRoutes, sNodes and Walks, so after a call Walks holds
    /// that call's faces and earlier results are gone.
    /// </summary>
    public class NetworkParser
    {

        #region Public Variables

        public string sDuration;

        #endregion

        #region Private Structs

        /// <summary>
        /// Per-node table built in the same order as the node collection, so an index into sNodes
        /// is also an index into that collection.
        /// </summary>
        public struct NodeInfo
        {
            public long NodeID;
            /// <summary>
            /// IDs of the routes touching this node, sorted by the angle at which each leaves the
            /// node; a route with both ends at this node appears twice.
            /// </summary>
            public long[] RoutesID;
            /// <summary>
            /// Parallel to RoutesID: entry i is the index in sRoutes of the route whose ID is
            /// RoutesID[i].
            /// </summary>
            public int[] RoutesIndex;
        }

        /// <summary>
        /// Per-route copy of a route's ends, held in the same order as the route collection it was
        /// built from.
        /// </summary>
        private struct RouteInfo
        {
            public long RouteID;
            public long fromNodeID;
            public long toNodeID;
            /// <summary>
            /// Indices of the route's ends in the node collection, and so in sNodes; filled by
            /// AssignRoutesNodes or, through GetNodeIndex, by AssignNodes, which gives -1 for an
            /// unknown ID.
            /// </summary>
            public int fromNodeIndex;
            public int toNodeIndex;
            /// <summary>
            /// Angle of the line from the from-node to the to-node as returned by Angles.GetAngle;
            /// AssignRoutesNodes orders the routes around each node by it.
            /// </summary>
            public float theta;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Null when there are no routes; the Assign methods rebuild or reset it on each call.
        /// </summary>
        private RouteInfo[] sRoutes = null;
        private NodeInfo[] sNodes = null;
        /// <summary>
        /// Faces found by the last ParseNetwork call, after reorientation and after nested and
        /// enclosing walks were dropped.
        /// </summary>
        public WalkCollection Walks;

        #endregion

        #region Public Methods

        /// <summary>
        /// Every route endpoint ID must name an existing node, since the GetNodeFromID results are
        /// used at once. Blocks that no longer match a walk are removed, new walks become blocks
        /// copied from defaultBlock, every block's routes and node order are redone, and every
        /// node's Type is reset.
        /// </summary>
        public void ParseNetwork(BlockCollectionData blockCollection, RouteCollectionData routeCollection, NodeCollectionData nodeCollection, BlockData defaultBlock)
        {
            foreach (RouteData route in routeCollection)
            {
                route.fromPosition = nodeCollection.GetNodeFromID(route.fromNodeID).Position;
                route.toPosition = nodeCollection.GetNodeFromID(route.toNodeID).Position;
            }
            // AssignRoutesNodes must come first: UpdateRouteAdjecency and TraceWalk both read the
            // sRoutes and sNodes it builds.
            AssignRoutesNodes(routeCollection, nodeCollection);
            UpdateRouteAdjecency(routeCollection, nodeCollection);

            this.Walks = new WalkCollection();

            // sNodes is null when the network has no nodes or no routes; then no walk is traced
            // and Walks stays empty.
            if (this.sNodes != null)
            {
                for (int c_NodeIndex = 0; c_NodeIndex < this.sNodes.Length; c_NodeIndex++)
                {
                    for (int c_RouteIndex = 0; c_RouteIndex < this.sNodes[c_NodeIndex].RoutesIndex.Length; c_RouteIndex++)
                    {
                        // Every (node, route) pair starts one trace, so the same face can be
                        // reached from several of its corners; WalkExists below keeps only the
                        // first copy.
                        WalkCollection.WalkInfo trace = TraceWalk(c_NodeIndex, this.sNodes[c_NodeIndex].RoutesIndex[c_RouteIndex]);
                        // isValidWalk runs first and rejects an exhausted trace of Length 0; the
                        // Length > 2 test drops walks of one or two nodes, such as a single route
                        // to a dead end traced out and back.
                        if (this.isValidWalk(trace, nodeCollection) && !Walks.WalkExists(trace) && trace.Length > 2)
                        {
                            Walks.Add(trace);
                        }
                    }
                }
            }

            // re-orries all walks.
            for (int i = 0; i < Walks.Count; ++i)
            {
                // Walks flagged by isWalkClockwise are passed to ReverseSpecificWalk so all walks
                // share one winding before the containment tests compare them.
                if (Walks.isWalkClockwise(Walks[i], nodeCollection))
                {
                    Walks.ReverseSpecificWalk(i);
                }
            }

            WalkCollection realWalks = new WalkCollection();
            // iterate[i] marks walk i as kept; it starts false for any walk that has a network
            // node inside it, dropping faces that contain other parts of the network.
            bool[] iterate = new bool[Walks.Count];

            for (int i = 0; i < Walks.Count; ++i)
            { iterate[i] = !WalkCollection.NodesInsideWalk(Walks[i], nodeCollection); }

            for (int i = 0; i < Walks.Count; ++i)
            {
                for (int j = 0; j < Walks.Count; ++j)
                {
                    if (i != j && iterate[i] && iterate[j])
                    {
                        // Walk i is dropped when another still-kept walk j lies inside it.
                        // Example: outer boundary A around inner face B; at i=A, j=B, B is inside
                        // A so A is dropped; at i=B, j=A is skipped because iterate[A] is now
                        // false, so B stays. The result depends on walk order, since a walk
                        // already dropped no longer disqualifies others.
                        if (WalkCollection.WalkAIsInsideWalkB(Walks[j], Walks[i], nodeCollection))
                        {
                            iterate[i] = false;
                            break; // to avoid double negation in this iteration.
                        }
                    }

                    // Stops scanning j once walk i is not kept, including when it was already
                    // dropped before this loop.
                    if (!iterate[i])
                    { break; }
                }
            }
            for (int i = 0; i < Walks.Count; ++i)
            {
                if (iterate[i])
                { realWalks.Add(Walks[i]); }
            }

            // Walks now holds only the kept walks, in their original relative order.
            Walks = new WalkCollection();
            for (int i = 0; i < realWalks.Count; ++i)
            { Walks.Add(realWalks[i]); }

            // Runs only after Walks holds the final faces, because it matches existing blocks
            // against them and creates new blocks from them.
            UnloadToBlockCollection(blockCollection, defaultBlock);

            // Reverse the direction for every clockwise block. 
            for (int i = 0; i < blockCollection.Count; ++i)
            {
                // A temporary WalkInfo built from the block's node IDs, so isWalkClockwise can
                // test the block's winding.
                WalkCollection.WalkInfo blockWalk = new WalkCollection.WalkInfo();
                blockWalk.Length = blockCollection[i].BlockNodesID.Length;
                blockWalk.NodesID = new long[blockWalk.Length];
                blockWalk.NodesIndex = new int[blockWalk.Length];
                blockWalk.RoutesID = new long[blockWalk.Length];

                // Blocks with no route list get one from consecutive node pairs, the last node
                // wrapping to the first: for nodes [5, 8, 9] routes are looked up for 5-8, 8-9 and
                // 9-5. If GetRouteFromNodeID returns null for a pair, reading .ID throws.
                if (blockCollection[i].blockRoutesID == null)
                {
                    blockCollection[i].blockRoutesID = new long[blockCollection[i].BlockNodesID.Length];
                    for (int n = 0; n < blockCollection[i].BlockNodesID.Length; ++n)
                    {
                        blockCollection[i].blockRoutesID[n] = routeCollection.GetRouteFromNodeID(blockCollection[i].BlockNodesID[n], blockCollection[i].BlockNodesID[(n < blockCollection[i].BlockNodesID.Length - 1) ? n + 1 : 0]).ID;
                    }
                }

                for (int n = 0; n < blockWalk.Length; ++n)
                {
                    blockWalk.NodesID[n] = blockCollection[i].BlockNodesID[n];
                    blockWalk.RoutesID[n] = blockCollection[i].blockRoutesID[n];
                    blockWalk.NodesIndex[n] = nodeCollection.GetIndexFromID(blockWalk.NodesID[n]);
                }
                // Reverses both arrays by index; only the node order matters from here, because
                // the loop below looks every route up again from the reversed node pairs and
                // overwrites blockRoutes.
                if (this.Walks.isWalkClockwise(blockWalk, nodeCollection))
                {
                    long[] blockNodes = new long[blockWalk.Length];
                    long[] blockRoutes = new long[blockWalk.Length];

                    for (int n = 0; n < blockWalk.Length; ++n)
                    {
                        blockNodes[n] = blockWalk.NodesID[blockWalk.Length - 1 - n];
                        blockRoutes[n] = blockWalk.RoutesID[blockWalk.Length - 1 - n];
                    }
                    blockCollection[i].BlockNodesID = blockNodes;
                    blockCollection[i].blockRoutesID = blockRoutes;
                }

                for (int j = 0; j < blockCollection[i].BlockNodesID.Length; ++j)
                {
                    // A node ID of zero or less is overwritten with the following node's ID, the
                    // last one wrapping to the first, before the route lookup for the pair.
                    if (blockCollection[i].BlockNodesID[j] <= 0)
                    { blockCollection[i].BlockNodesID[j] = blockCollection[i].BlockNodesID[(j < blockCollection[i].BlockNodesID.Length - 1) ? j + 1 : 0]; }
                    RouteData tempRoute = routeCollection.GetRouteFromNodeID(blockCollection[i].BlockNodesID[j],
                        blockCollection[i].BlockNodesID[(j < blockCollection[i].BlockNodesID.Length - 1) ? j + 1 : 0]);
                    // A pair with no joining route gets route ID 0 rather than failing.
                    if (tempRoute != null)
                    {
                        blockCollection[i].blockRoutesID[j] = tempRoute.ID;
                    }
                    else
                    {
                        blockCollection[i].blockRoutesID[j] = 0;
                    }
                }
            }

            // Assumes sNodes is in the same order as nodeCollection. A null sNodes, as left when
            // there are no routes, counts as degree 0 for every node. Degree 1 gives End, degree 2
            // gives Link, and every other degree, including 0, gives Junction.
            for (int i = 0; i < nodeCollection.Count; ++i)
            {
                nodeCollection[i].Type = "Junction";
                if (sNodes == null)
                { continue; }
                if (sNodes[i].RoutesID.Length == 1)
                { nodeCollection[i].Type = "End"; }
                if (sNodes[i].RoutesID.Length == 2)
                { nodeCollection[i].Type = "Link"; }
            }
        }

        /// <summary>
        /// Same face search for subdivisions, without route adjacency, node types or a default
        /// record; subdivs store only node IDs, so only node order is kept and reversed.
        /// </summary>
        public void ParseNetwork(SubdivCollectionData SubdivCollection, SubdivRouteCollection SubdivRoutes, SubdivNodeCollection SubdivNodes)
        {
            for (int i = 0; i < SubdivRoutes.Count; ++i)
            {
                // Each route endpoint ID must name an existing subdiv node for these position
                // lookups.
                SubdivRoutes[i].fromPosition = SubdivNodes.GetNodeFromID(SubdivRoutes[i].fromSubdivNodeID).Position;
                SubdivRoutes[i].toPosition = SubdivNodes.GetNodeFromID(SubdivRoutes[i].toSubdivNodeID).Position;
            }

            // Order matters: AssignNodes looks up route indices in the sRoutes that AssignRoutes
            // builds, then writes the node indices back into sRoutes for TraceWalk to follow.
            AssignRoutes(SubdivRoutes, SubdivNodes);
            AssignNodes(SubdivRoutes, SubdivNodes);

            this.Walks = new WalkCollection();

            if (this.sNodes != null)
            {
                for (int c_NodeIndex = 0; c_NodeIndex < this.sNodes.Length; c_NodeIndex++)
                {
                    for (int c_RouteIndex = 0; c_RouteIndex < this.sNodes[c_NodeIndex].RoutesIndex.Length; c_RouteIndex++)
                    {
                        WalkCollection.WalkInfo trace = TraceWalk(c_NodeIndex, this.sNodes[c_NodeIndex].RoutesIndex[c_RouteIndex]);
                        // Keeps each new valid loop of three or more nodes, as in the block
                        // overload.
                        if (this.isValidWalk(trace, SubdivNodes) && !Walks.WalkExists(trace) && trace.Length > 2)
                        {
                            Walks.Add(trace);
                        }
                    }
                }
            }

            // Walks flagged as clockwise are reversed so all share one winding before containment
            // is tested.
            for (int i = 0; i < Walks.Count; ++i)
            { if (Walks.isWalkClockwise(Walks[i], SubdivNodes)) { Walks.ReverseSpecificWalk(i); } }

            WalkCollection realWalks = new WalkCollection();
            bool[] iterate = new bool[Walks.Count];

            // A walk with any subdiv node inside it starts as not kept.
            for (int i = 0; i <= Walks.Count - 1; ++i)
            { iterate[i] = !(WalkCollection.NodesInsideWalk(Walks[i], SubdivNodes)); }

            for (int i = 0; i <= Walks.Count - 1; ++i)
            {
                for (int j = 0; j <= Walks.Count - 1; ++j)
                {
                    if (i != j && iterate[i] && iterate[j])
                    {
                        // Walk i is dropped when a still-kept walk j lies inside it; here the j
                        // loop keeps running after i is dropped, but the iterate[i] test makes the
                        // remaining passes do nothing.
                        if (WalkCollection.WalkAIsInsideWalkB(Walks[j], Walks[i], SubdivNodes))
                        {
                            iterate[i] = false;
                            break; // to avoid double negation in this iteration.
                        }
                    }
                }
            }
            for (int i = 0; i < Walks.Count; ++i)
            {
                if (iterate[i])
                { realWalks.Add(Walks[i]); }
            }

            Walks = new WalkCollection();
            for (int i = 0; i <= realWalks.Count - 1; ++i)
            { Walks.Add(realWalks[i]); }

            // Removes subdivs that no longer match a walk and adds one per new walk.
            UnloadToSubdivCollection(SubdivCollection);

            for (int i = 0; i < SubdivCollection.Count; ++i)
            {
                WalkCollection.WalkInfo blockWalk = new WalkCollection.WalkInfo();

                blockWalk.Length = SubdivCollection[i].SubdivNodesID.Length;
                blockWalk.NodesID = new long[blockWalk.Length];
                blockWalk.NodesIndex = new int[blockWalk.Length];

                for (int c_wl = 0; c_wl < blockWalk.Length; ++c_wl)
                {
                    blockWalk.NodesID[c_wl] = SubdivCollection[i].SubdivNodesID[c_wl];
                    blockWalk.NodesIndex[c_wl] = SubdivNodes.GetIndexFromID(blockWalk.NodesID[c_wl]);
                }

                // Subdivs hold no route list, so a clockwise one only gets its node ID order
                // reversed; NodesIndex was filled only for this winding test.
                if (Walks.isWalkClockwise(blockWalk, SubdivNodes))
                {
                    long[] blockNodes = new long[blockWalk.Length];
                    for (int c_wl = 0; c_wl < blockWalk.Length; ++c_wl)
                    { blockNodes[c_wl] = blockWalk.NodesID[blockWalk.Length - 1 - c_wl]; }
                    SubdivCollection[i].SubdivNodesID = blockNodes;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Syncs blockCollection with Walks: each block is flagged by whether a walk matches it,
        /// unflagged blocks are removed, and any walk of three or more nodes that matches no block
        /// becomes a new block.
        /// </summary>
        private void UnloadToBlockCollection(BlockCollectionData blockCollection, BlockData defaultBlock)
        {
            foreach (BlockData block in blockCollection)
            { block.isExistsAfterParse = Walks.BlockExists(block); }

            // Each removal restarts the scan from index 0 because RemoveAt shifts later blocks
            // down; the loop ends after a full pass removes nothing, so n blocks can take up to
            // n+1 passes.
            bool doWhile = false;
            do
            {
                doWhile = false;
                for (int i = 0; i < blockCollection.Count; ++i)
                {
                    if (!blockCollection[i].isExistsAfterParse)
                    {
                        blockCollection.RemoveAt(i);
                        doWhile = true;
                        break;
                    }
                }
            } while (doWhile);

            for (int i = 0; i < Walks.Count; ++i)
            {
                // WalkExists checks the current collection, including blocks added earlier in this
                // loop.
                if (Walks[i].Length > 2 && !WalkCollection.WalkExists(blockCollection, Walks[i]))
                {
                    BlockData blockTemp = new BlockData();
                    blockTemp.ID = blockCollection.NewBlockID();
                    blockTemp.BlockNodesID = new long[Walks[i].Length];
                    blockTemp.blockRoutesID = new long[Walks[i].Length];
                    for (int j = 0; j < Walks[i].Length; ++j)
                    {
                        blockTemp.BlockNodesID[j] = Walks[i].NodesID[j];
                        blockTemp.blockRoutesID[j] = Walks[i].RoutesID[j];
                    }
                    blockCollection.Add(blockTemp);

                    // Stats are copied from defaultBlock after the block is added and before the
                    // name is set, so the name assigned next is the last write to Name. The name
                    // uses MaxBlockIndex before it is incremented, giving Block N, Block N+1 and
                    // so on across calls.
                    BlockData.CopyStats(defaultBlock, blockTemp);
                    blockTemp.Name = "Block " + (blockCollection.MaxBlockIndex).ToString();
                    blockCollection.MaxBlockIndex++;
                }
            }
        }

        /// <summary>
        /// Subdiv counterpart of UnloadToBlockCollection, with no existence flag and no default
        /// data to copy.
        /// </summary>
        private void UnloadToSubdivCollection(SubdivCollectionData subdivCollection)
        {
            int BlockColCount = subdivCollection.Count;
            // Makes as many passes as there were subdivs at the start; each pass removes at most
            // the first subdiv matching no walk, and since no more than that many can be removed,
            // every non-matching subdiv is gone after the last pass.
            for (int count = 0; count < BlockColCount; ++count)
            {

                for (int i = 0; i < subdivCollection.Count; ++i)
                {
                    if (!Walks.BlockExists(subdivCollection[i]))
                    {
                        subdivCollection.RemoveAt(i);
                        break;
                    }
                }
            }

            for (int i = 0; i < Walks.Count; ++i)
            {
                // New subdivs copy only the walk's node IDs; route IDs are not kept.
                if (Walks[i].Length > 2 && !WalkCollection.WalkExists(subdivCollection, Walks[i]))
                {
                    SubdivData blockTemp = new SubdivData();
                    blockTemp.ID = subdivCollection.NewSubdivID();
                    blockTemp.SubdivNodesID = new long[Walks[i].Length];
                    for (int j = 0; j < Walks[i].Length; ++j)
                    {
                        blockTemp.SubdivNodesID[j] = Walks[i].NodesID[j];
                    }
                    subdivCollection.Add(blockTemp);
                    // Uses MaxSubdivIndex before incrementing it, so with index 3 the new subdiv
                    // is named Subdiv 3 and the next gets 4.
                    blockTemp.Data.Name = "Subdiv " + subdivCollection.MaxSubdivIndex.ToString();

                    subdivCollection.MaxSubdivIndex++;
                }
            }
        }

        /// <summary>
        /// Linear search of sNodes by node ID; -1 when sNodes is null or the ID is absent.
        /// AssignNodes uses it to fill the route end indices.
        /// </summary>
        private int GetNodeIndex(long nodeID)
        {
            if (sNodes == null)
            { return -1; }
            for (int c = 0; c < sNodes.GetLength(0); c++)
            {
                if (sNodes[c].NodeID == nodeID)
                { return c; }
            }
            return -1;
        }

        /// <summary>
        /// Linear search of sRoutes by route ID, returning the first match, or -1 when sRoutes is
        /// null or has no such ID.
        /// </summary>
        private int GetRouteIndex(long routeID)
        {
            if (sRoutes == null)
            { return -1; }
            for (int c = 0; c < sRoutes.GetLength(0); c++)
            {
                if (sRoutes[c].RouteID == routeID)
                { return c; }
            }
            return -1;
        }

        /// <summary>
        /// Fills sRoutes with each route's ID, end IDs and angle, leaving the end indices at their
        /// default 0 for AssignNodes to fill. An empty route collection sets sRoutes to null; null
        /// arguments leave it unchanged.
        /// </summary>
        private void AssignRoutes(RouteCollectionData routeCollection, NodeCollectionData nodeCollection)
        {
            if (routeCollection == null || nodeCollection == null)
            { return; }
            if (routeCollection.Count == 0)
            {
                sRoutes = null;
                return;
            }
            sRoutes = new RouteInfo[routeCollection.Count];
            for (int i = 0; i < routeCollection.Count; ++i)
            {
                sRoutes[i].RouteID = routeCollection[i].ID;
                sRoutes[i].fromNodeID = routeCollection[i].fromNodeID;
                sRoutes[i].toNodeID = routeCollection[i].toNodeID;

                sRoutes[i].theta = Angles.GetAngle(nodeCollection.GetNodeFromID(sRoutes[i].fromNodeID).Position,
                                                       nodeCollection.GetNodeFromID(sRoutes[i].toNodeID).Position);
            }
        }

        /// <summary>
        /// Builds both tables in one pass: sRoutes with ends resolved to node-collection indices,
        /// then for each node its incident routes sorted by the angle at which they leave that
        /// node. Empty nodes or routes set both tables to null; null arguments leave them as they
        /// were.
        /// </summary>
        private void AssignRoutesNodes(RouteCollectionData routeCollection, NodeCollectionData nodeCollection)
        {

            if (routeCollection == null || nodeCollection == null)
            { return; }
            if (nodeCollection.Count == 0 || routeCollection.Count == 0)
            {
                sNodes = null;
                sRoutes = null;
                return;
            }
            sRoutes = new RouteInfo[routeCollection.Count];
            for (int i = 0; i < routeCollection.Count; ++i)
            {
                sRoutes[i].RouteID = routeCollection[i].ID;
                sRoutes[i].fromNodeID = routeCollection[i].fromNodeID;
                sRoutes[i].toNodeID = routeCollection[i].toNodeID;

                sRoutes[i].fromNodeIndex = nodeCollection.GetIndexFromID(sRoutes[i].fromNodeID);
                sRoutes[i].toNodeIndex = nodeCollection.GetIndexFromID(sRoutes[i].toNodeID);

                sRoutes[i].theta = Angles.GetAngle(nodeCollection[sRoutes[i].fromNodeIndex].Position,
                                                       nodeCollection[sRoutes[i].toNodeIndex].Position);
            }

            int currentNodesCount = -1;
            this.sNodes = new NodeInfo[nodeCollection.Count];
            // Scratch buffers hold at most 100 incident route ends per node; a node with more
            // raises IndexOutOfRangeException.
            int[] currentRoutesIndex = new int[100];
            float[] currentTheta = new float[100];
            for (int c = 0; c < nodeCollection.Count; c++)
            {
                sNodes[c].NodeID = nodeCollection[c].ID;

                // Reset for each node; values past currentNodesCount left from earlier nodes stay
                // in the buffers but lie outside the sorted range and are never read.
                currentNodesCount = -1;
                for (int c_sRoutes = 0; c_sRoutes < sRoutes.Length; c_sRoutes++)
                {
                    RouteInfo currentRoute = sRoutes[c_sRoutes];
                    // first find children, starting from it.
                    if (currentRoute.fromNodeIndex == c)
                    {
                        // A route leaving this node is stored with its own angle.
                        currentNodesCount += 1;
                        currentRoutesIndex[currentNodesCount] = c_sRoutes;
                        currentTheta[currentNodesCount] = currentRoute.theta;
                    }
                    // then parents, ending in it.
                    if (currentRoute.toNodeIndex == c)
                    {
                        currentNodesCount += 1;
                        currentRoutesIndex[currentNodesCount] = c_sRoutes;

                        // A route arriving here is turned round by π so its angle points away from
                        // this node, staying in [0, 2π) when theta starts there. Example: theta
                        // 0.5 becomes about 3.64, and theta 4.0 becomes about 0.86.
                        if (currentRoute.theta >= Math.PI)
                        { currentTheta[currentNodesCount] = currentRoute.theta - (float)Math.PI; }
                        else
                        { currentTheta[currentNodesCount] = currentRoute.theta + (float)Math.PI; }
                    }
                }

                if (currentNodesCount >= 0)
                {
                    // Sorts only the filled entries by angle, moving each route index with its
                    // angle, so the node's routes end up in increasing-angle order.
                    Array.Sort<float, int>(currentTheta, currentRoutesIndex, 0, currentNodesCount + 1);
                    this.sNodes[c].RoutesID = new long[currentNodesCount + 1];
                    this.sNodes[c].RoutesIndex = new int[currentNodesCount + 1];
                    for (int i = 0; i <= currentNodesCount; i++)
                    {
                        this.sNodes[c].RoutesID[i] = this.sRoutes[currentRoutesIndex[i]].RouteID;
                        this.sNodes[c].RoutesIndex[i] = currentRoutesIndex[i];
                    }
                }
                else
                {
                    this.sNodes[c].RoutesID = new long[0];
                    this.sNodes[c].RoutesIndex = new int[0];
                }
            }
        }

        /// <summary>
        /// Builds sNodes by scanning every route for each node and taking each incident route's
        /// angle from this node toward its other end. Expects sRoutes already built, since route
        /// indices come from GetRouteIndex; afterwards it writes node indices into sRoutes.
        /// </summary>
        private void AssignNodes(RouteCollectionData routeCollection, NodeCollectionData nodeCollection)
        {

            if (routeCollection == null || nodeCollection == null)
            { return; }
            if (nodeCollection.Count == 0)
            {
                this.sNodes = null;
                return;
            }

            int currentRouteCount = -1;
            this.sNodes = new NodeInfo[nodeCollection.Count];
            long[] currentRoutesID = new long[100];
            float[] currentTheta = new float[100];
            for (int c = 0; c < nodeCollection.Count; c++)
            {
                this.sNodes[c].NodeID = nodeCollection[c].ID;
                // Cleared for every node so entries from the previous node cannot mix into this
                // node's sort.
                for (int i = 0; i <= 99; i++)
                {
                    currentRoutesID[i] = 0;
                    currentTheta[i] = float.MaxValue;
                }

                currentRouteCount = -1;
                foreach (RouteData route in routeCollection)
                {
                    if (route.fromNodeID == nodeCollection[c].ID)
                    {
                        currentRouteCount += 1;
                        currentRoutesID[currentRouteCount] = route.ID;
                        currentTheta[currentRouteCount] = Angles.GetAngle(nodeCollection.GetNodeFromID(route.fromNodeID).Position,
                                                                          nodeCollection.GetNodeFromID(route.toNodeID).Position);
                    }
                    if (route.toNodeID == nodeCollection[c].ID)
                    {
                        currentRouteCount += 1;
                        currentRoutesID[currentRouteCount] = route.ID;
                        currentTheta[currentRouteCount] = Angles.GetAngle(nodeCollection.GetNodeFromID(route.toNodeID).Position,
                                                                          nodeCollection.GetNodeFromID(route.fromNodeID).Position);
                    }
                }

                // Sorts all 100 slots; real entries land first because unused ones hold
                // float.MaxValue, so the first currentRouteCount + 1 slots are the node's routes
                // in angle order.
                Array.Sort(currentTheta, currentRoutesID); // sorting

                if (currentRouteCount >= 0)
                {
                    sNodes[c].RoutesID = new long[currentRouteCount + 1];
                    sNodes[c].RoutesIndex = new int[currentRouteCount + 1];
                    for (int i = 0; i <= currentRouteCount; i++)
                    {
                        sNodes[c].RoutesID[i] = currentRoutesID[i];
                        sNodes[c].RoutesIndex[i] = GetRouteIndex(currentRoutesID[i]);
                    }
                }
                else
                {
                    sNodes[c].RoutesID = new long[0];
                    sNodes[c].RoutesIndex = new int[0];
                }
            }

            // Resolves each route's end IDs to sNodes indices now that sNodes exists; ends with
            // unknown IDs get -1.
            if (this.sRoutes != null)
            {
                for (int c = 0; c < sRoutes.GetLength(0); c++)
                {
                    sRoutes[c].fromNodeIndex = GetNodeIndex(sRoutes[c].fromNodeID);
                    sRoutes[c].toNodeIndex = GetNodeIndex(sRoutes[c].toNodeID);
                }
            }
        }

        /// <summary>
        /// Subdiv version of AssignRoutes: records IDs, end IDs and angle, and leaves the end
        /// indices for AssignNodes.
        /// </summary>
        private void AssignRoutes(SubdivRouteCollection RouteCollection, SubdivNodeCollection NodeCollection)
        {
            if (RouteCollection == null || NodeCollection == null)
            { return; }
            if (RouteCollection.Count == 0)
            {
                sRoutes = null;
                return;
            }
            sRoutes = new RouteInfo[RouteCollection.Count];
            for (int i = 0; i < RouteCollection.Count; ++i)
            {
                sRoutes[i].RouteID = RouteCollection[i].ID;
                sRoutes[i].fromNodeID = RouteCollection[i].fromSubdivNodeID;
                sRoutes[i].toNodeID = RouteCollection[i].toSubdivNodeID;

                sRoutes[i].theta = Angles.GetAngle(NodeCollection.GetNodeFromID(sRoutes[i].fromNodeID).Position,
                                                       NodeCollection.GetNodeFromID(sRoutes[i].toNodeID).Position);
            }
        }

        /// <summary>
        /// Works like the other AssignNodes overload, except that the scratch buffers are allocated
        /// anew for each node.
        /// </summary>
        private void AssignNodes(SubdivRouteCollection RouteCollection, SubdivNodeCollection NodeCollection)
        {

            if (RouteCollection == null || NodeCollection == null)
            { return; }
            if (NodeCollection.Count == 0)
            {
                sNodes = null;
                return;
            }

            int currentRouteCount = -1;
            sNodes = new NodeInfo[NodeCollection.Count];
            for (int c = 0; c < NodeCollection.Count; c++)
            {
                sNodes[c].NodeID = NodeCollection[c].ID;
                long[] currentRoutesID = new long[100];
                float[] currentTheta = new float[100];

                for (int i = 0; i <= 99; i++)
                {
                    currentRoutesID[i] = 0;
                    currentTheta[i] = float.MaxValue;
                }

                currentRouteCount = -1;
                foreach (SubdivRoute route in RouteCollection)
                {
                    if (route.fromSubdivNodeID == NodeCollection[c].ID)
                    {
                        currentRouteCount += 1;
                        currentRoutesID[currentRouteCount] = route.ID;
                        currentTheta[currentRouteCount] = Angles.GetAngle(NodeCollection.GetNodeFromID(route.fromSubdivNodeID).Position,
                                                                          NodeCollection.GetNodeFromID(route.toSubdivNodeID).Position);
                    }
                    if (route.toSubdivNodeID == NodeCollection[c].ID)
                    {
                        currentRouteCount += 1;
                        currentRoutesID[currentRouteCount] = route.ID;
                        currentTheta[currentRouteCount] = Angles.GetAngle(NodeCollection.GetNodeFromID(route.toSubdivNodeID).Position,
                                                                          NodeCollection.GetNodeFromID(route.fromSubdivNodeID).Position);
                    }
                }

                Array.Sort(currentTheta, currentRoutesID); // sorting

                if (currentRouteCount >= 0)
                {
                    sNodes[c].RoutesID = new long[currentRouteCount + 1];
                    sNodes[c].RoutesIndex = new int[currentRouteCount + 1];
                    for (int i = 0; i <= currentRouteCount; i++)
                    {
                        sNodes[c].RoutesID[i] = currentRoutesID[i];
                        sNodes[c].RoutesIndex[i] = GetRouteIndex(currentRoutesID[i]);
                    }
                }
                else
                {
                    sNodes[c].RoutesID = new long[0];
                    sNodes[c].RoutesIndex = new int[0];
                }
            }

            if (this.sRoutes != null)
            {
                for (int c = 0; c <= sRoutes.GetLength(0) - 1; c++)
                {
                    sRoutes[c].fromNodeIndex = GetNodeIndex(sRoutes[c].fromNodeID);
                    sRoutes[c].toNodeIndex = GetNodeIndex(sRoutes[c].toNodeID);
                }
            }
        }

        /// <summary>
        /// Follows the network from a start node along a start route, at each node taking
        /// GetNextRouteIndex's choice, until it reaches the start node again; entry i holds a node
        /// and the route leaving it. Example: nodes 0, 1, 2 with routes a (0-1), b (1-2), c (2-0);
        /// starting at 0 on a, each two-route node takes its other route, giving nodes [0,1,2],
        /// routes [a,b,c], Length 3.
        /// </summary>
        private WalkCollection.WalkInfo TraceWalk(int StartingNodeIndex, int StartingRouteIndex)
        {
            WalkCollection.WalkInfo walk = new WalkCollection.WalkInfo();

            // A fixed buffer of 1000 slots bounds the trace: slot 0 is the start and at most 998
            // further steps are taken.
            walk.Length = 1000;
            walk.NodesID = new long[walk.Length];
            walk.NodesIndex = new int[walk.Length];
            walk.RoutesID = new long[walk.Length];

            int outNodeIndex = StartingNodeIndex;
            int inCurrentNodeIndex = StartingNodeIndex;
            int outRouteIndex = StartingRouteIndex;
            int inPrevRouteIndex = StartingRouteIndex;
            walk.NodesID[0] = sNodes[StartingNodeIndex].NodeID;
            walk.NodesIndex[0] = StartingNodeIndex;
            walk.RoutesID[0] = sRoutes[StartingRouteIndex].RouteID;
            for (int currentPos = 1; currentPos < (walk.Length - 1); currentPos++)
            {
                // The walk leaves by whichever end of the route is not the node it is standing on,
                // so route direction does not limit travel.
                if (sRoutes[outRouteIndex].fromNodeIndex == inCurrentNodeIndex)
                { outNodeIndex = sRoutes[outRouteIndex].toNodeIndex; }
                else
                { outNodeIndex = sRoutes[outRouteIndex].fromNodeIndex; }

                inCurrentNodeIndex = outNodeIndex;

                // The walk closes on reaching the start node, whichever route brought it there,
                // and returns a copy trimmed to the currentPos entries filled so far.
                if (outNodeIndex == StartingNodeIndex)
                {
                    WalkCollection.WalkInfo deleteEnd = new WalkCollection.WalkInfo();

                    deleteEnd.Length = currentPos;
                    deleteEnd.NodesID = new long[currentPos];
                    deleteEnd.NodesIndex = new int[currentPos];
                    deleteEnd.RoutesID = new long[currentPos];
                    for (int i = 0; i < currentPos; i++)
                    {
                        deleteEnd.NodesID[i] = walk.NodesID[i];
                        deleteEnd.NodesIndex[i] = walk.NodesIndex[i];
                        deleteEnd.RoutesID[i] = walk.RoutesID[i];
                    }
                    return deleteEnd;
                }

                walk.NodesID[currentPos] = sNodes[outNodeIndex].NodeID;
                walk.NodesIndex[currentPos] = outNodeIndex;

                inPrevRouteIndex = outRouteIndex;

                // The route just arrived on decides the next one, so the turn taken depends on the
                // angle order around outNodeIndex.
                outRouteIndex = GetNextRouteIndex(outNodeIndex, inPrevRouteIndex);

                walk.RoutesID[currentPos] = this.sRoutes[outRouteIndex].RouteID;
            }

            // With no return to the start within the buffer, Length 0 marks the trace as failed
            // and the callers' checks reject it.
            walk.Length = 0;
            return walk;
        }

        /// <summary>
        /// Returns the route that follows inRouteIndex in the node's angle-sorted list, wrapping
        /// from last to first. Example: sorted routes [3, 7, 1]; arriving on 7 leaves on 1, and
        /// arriving on 1 leaves on 3.
        /// </summary>
        private int GetNextRouteIndex(int NodeIndex, int inRouteIndex)
        {
            int routeCount = sNodes[NodeIndex].RoutesID.GetLength(0);

            // At a node with a single route the walk goes back along the route it came in on, so
            // spurs are traced out and back.
            if (routeCount <= 1)
            { return inRouteIndex; }

            for (int i = 0; i < routeCount; i++)
            {
                if (this.sNodes[NodeIndex].RoutesIndex[i] == inRouteIndex)
                {
                    if (i == routeCount - 1)
                    {
                        return sNodes[NodeIndex].RoutesIndex[0];
                    }
                    else
                    {
                        return sNodes[NodeIndex].RoutesIndex[i + 1];
                    }
                }
            }
            // Reached only when inRouteIndex is not among the node's routes, meaning sNodes and
            // sRoutes disagree.
            throw new System.SystemException("Invalid route index in GetOutRouteIndex(long NodeIndex, long inRouteIndex)");
        }

        /// <summary>
        /// Rejects failed traces and walks left with two nodes or fewer once RemoveDeadEnds has
        /// run. When that shortens the walk, a node of the full walk lying outside the shortened
        /// one is looked up.
        /// </summary>
        private bool isValidWalk(WalkCollection.WalkInfo walk, NodeCollectionData nodeCollection)
        {
            if (walk.Length == 0)
            { return false; }

            WalkCollection.WalkInfo resizedWalk = TorraVia.DataStructures.Network.WalkCollection.RemoveDeadEnds(walk);
            if (resizedWalk.Length <= 2)
            { return false; }

            if (resizedWalk.Length != walk.Length)
            {
                // check if the parts of walk outside of resizedWalk lie inside resizedWalk
                // this is done by finding a node outside resizedWalk and testing if it lies inside it.
                // if it does the block is discarded.
                int indexIreWB_NIWA = WalkCollection.GetNodeIndexInWalkBOutsideWalkA(resizedWalk, walk);
                // The walk is rejected when such a node is found and PointInsideAWalk reports it
                // outside the shortened walk; it passes when no node is found or the node lies
                // inside.
                if (indexIreWB_NIWA >= 0 && !WalkCollection.PointInsideAWalk(nodeCollection[indexIreWB_NIWA].Position, resizedWalk, nodeCollection))
                { return false; }
            }
            return true;
        }

        /// <summary>
        /// Subdiv version: it calls RemoveDeadEnds without first testing for Length 0 and rejects
        /// only a shortened walk of exactly two nodes; the dangling-part test matches the other
        /// overload.
        /// </summary>
        private bool isValidWalk(WalkCollection.WalkInfo walk, SubdivNodeCollection nodeCollection)
        {
            WalkCollection.WalkInfo resizedWalk = TorraVia.DataStructures.Network.WalkCollection.RemoveDeadEnds(walk);
            if (resizedWalk.Length == 2)
            { return false; }
            if (resizedWalk.Length != walk.Length)
            {
                // check if the parts of walk outside of resizedWalk lie inside resizedWalk
                // this is done by finding a node outside resizedWalk and testing if it lies inside it.
                // if it does the block is discarded.
                long indexIreWB_NIWA = WalkCollection.GetNodeIndexInWalkBOutsideWalkA(resizedWalk, walk);
                if (indexIreWB_NIWA >= 0 && !WalkCollection.PointInsideAWalk(nodeCollection[indexIreWB_NIWA].Position, resizedWalk, nodeCollection))
                { return false; }
            }
            return true;
        }


        /// <summary>
        /// Sets each route's four neighbour links from the angle-sorted route lists at its two
        /// ends; all four are cleared first, and a link stays null when that end node has only this
        /// one route.
        /// </summary>
        private void UpdateRouteAdjecency(RouteCollectionData RouteCollection, NodeCollectionData NodeCollection)
        {
            if (sRoutes == null)
            { return; }

            for (int cr = 0; cr < sRoutes.GetLength(0); cr++)
            {
                RouteData route = RouteCollection.GetRouteFromID(sRoutes[cr].RouteID);
                route.fromRouteLeft = null;
                route.fromRouteRight = null;
                route.toRouteLeft = null;
                route.toRouteRight = null;

                NodeInfo currentNode;
                currentNode = sNodes[sRoutes[cr].fromNodeIndex];
                for (int i = 0; i < currentNode.RoutesIndex.GetLength(0); i++)
                {
                    // At the from end, Right is the next route in angle order and Left the
                    // previous, both wrapping. Example: node list [r2, r5, r9] with this route r5
                    // gives Right r9 and Left r2; for r9, Right wraps to r2.
                    if (currentNode.RoutesIndex[i] == cr && currentNode.RoutesIndex.GetLength(0) > 1)
                    {
                        if (i == currentNode.RoutesIndex.GetLength(0) - 1)
                        { route.fromRouteRight = RouteCollection.GetRouteFromID(currentNode.RoutesID[0]); }
                        else
                        { route.fromRouteRight = RouteCollection.GetRouteFromID(currentNode.RoutesID[i + 1]); }

                        if (i == 0)
                        { route.fromRouteLeft = RouteCollection.GetRouteFromID(currentNode.RoutesID[currentNode.RoutesIndex.GetLength(0) - 1]); }
                        else
                        { route.fromRouteLeft = RouteCollection.GetRouteFromID(currentNode.RoutesID[i - 1]); }
                    }
                }

                currentNode = sNodes[sRoutes[cr].toNodeIndex];
                for (int i = 0; i < currentNode.RoutesIndex.GetLength(0); i++)
                {
                    // At the to end the roles swap: Right is the previous route and Left the next,
                    // wrapping the same way.
                    if (currentNode.RoutesIndex[i] == cr && currentNode.RoutesIndex.GetLength(0) > 1)
                    {
                        if (i == 0)
                        { route.toRouteRight = RouteCollection.GetRouteFromID(currentNode.RoutesID[currentNode.RoutesIndex.GetLength(0) - 1]); }
                        else
                        { route.toRouteRight = RouteCollection.GetRouteFromID(currentNode.RoutesID[i - 1]); }

                        if (i == currentNode.RoutesIndex.GetLength(0) - 1)
                        { route.toRouteLeft = RouteCollection.GetRouteFromID(currentNode.RoutesID[0]); }
                        else
                        { route.toRouteLeft = RouteCollection.GetRouteFromID(currentNode.RoutesID[i + 1]); }
                    }
                }
            }
        }
        #endregion  
    }
    #endregion
}
