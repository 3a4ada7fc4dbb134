/*
 * Stores closed walks over a node graph. Each walk is a set of parallel arrays of node IDs, node
 * indices and route IDs, read cyclically so that the last node joins back to the first. Instance
 * methods search, reverse and prune the list itself. Static helpers compare walks with each other
 * or with block and subdivision records, run geometric tests in the XY plane, and strip
 * back-and-forth spurs. Equality works on node IDs alone and ignores both the starting point and
 * the direction, whereas the geometric tests read positions through NodesIndex, so those indices
 * must be valid for the node collection passed in. Each geometric helper comes in two overloads,
 * one for NodeCollectionData and one for SubdivNodeCollection, with the same logic.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.VisualStyles;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Blocks;
using TorraVia.Utils;

using SharpDX;
using TorraVia.DataStructures.Subdiv;

namespace TorraVia.DataStructures.Network
{
    /// <summary>
    /// This class contains collection of closed walks (i.e. blocks)
    /// </summary>
    public class WalkCollection : List<WalkCollection.WalkInfo>
    {        
        /// <summary>
        /// One closed walk; entry i of the three arrays describes the same step. Most loops here
        /// use Length rather than the array lengths, so the two must agree.
        /// </summary>
        public struct WalkInfo
        {
            /// <summary>
            /// Node identifiers; WalksEqual, RouteBelongsToWalk and the containment tests compare
            /// walks through these.
            /// </summary>
            public long[] NodesID;
            /// <summary>
            /// Positions of the same nodes inside the node collection passed to the geometric
            /// methods; used to fetch coordinates and, in WalkAIsInsideWalkB, to match nodes
            /// between walks.
            /// </summary>
            public int[] NodesIndex;
            public long[] RoutesID;
            public int  Length;
            /// <summary>
            /// Not read or set by any method here; ReverseWalk and RemoveDeadEnds leave it false on
            /// the walks they build.
            /// </summary>
            public bool isWalkExistsAsBlock;
        }

        /// <summary>
        /// Builds a new walk with all three arrays in reverse order and leaves the input untouched;
        /// for example node IDs [A, B, C] become [C, B, A]. The new arrays are sized by Length, so
        /// entries beyond Length in the input are dropped.
        /// </summary>
        public WalkInfo ReverseWalk(WalkInfo walk)
        {
            WalkInfo reversedWalk = new WalkInfo();
            reversedWalk.Length = walk.Length;
            reversedWalk.NodesID = new long[walk.Length];
            reversedWalk.NodesIndex = new int[walk.Length];
            reversedWalk.RoutesID = new long[walk.Length];

            for (int jj = walk.Length - 1; jj >= 0; jj--)
            {
                reversedWalk.NodesID[jj] = walk.NodesID[walk.Length - 1 - jj];
                reversedWalk.NodesIndex[jj] = walk.NodesIndex[walk.Length - 1 - jj];
                reversedWalk.RoutesID[jj] = walk.RoutesID[walk.Length - 1 - jj];
            }
            return reversedWalk;
        }

        /// <summary>
        /// Out-of-range indices are ignored without any signal to the caller.
        /// </summary>
        public void ReverseSpecificWalk(int WalkIndex)
        {
            if (WalkIndex < 0 || WalkIndex >= this.Count)
                return;

            // The reversed copy must be assigned back because WalkInfo is a struct and the list
            // indexer returns a copy.
            this[WalkIndex] = ReverseWalk(this[WalkIndex]);
        }


        /// <summary>
        /// Takes the signed XY area of the walk's node positions from AreasVolumes.AreaXY and
        /// reports clockwise when it is negative. An empty walk yields area 0 and so false.
        /// </summary>
        public bool isWalkClockwise(WalkInfo aWalk, NodeCollectionData Nodes)
        {
            double totalArea = 0;
            if (aWalk.Length > 0)
            {
                Vector3[] pArray = new Vector3[aWalk.Length];
                for (int i = 0; i < aWalk.Length; i++)
                {
                    pArray[i] = Nodes[aWalk.NodesIndex[i]].Position;
                }
                totalArea = AreasVolumes.AreaXY(pArray);
            }
            if (totalArea < 0) return true;
            return false;
        }

        /// <summary>
        /// Same test as the NodeCollectionData overload, reading positions from a
        /// SubdivNodeCollection.
        /// </summary>
        public bool isWalkClockwise(WalkInfo aWalk, SubdivNodeCollection Nodes)
        {
            double totalArea = 0;
            if (aWalk.Length > 0)
            {
                Vector3[] pArray = new Vector3[aWalk.Length];
                for (int i = 0; i < aWalk.Length; i++)
                {
                    pArray[i] = Nodes[aWalk.NodesIndex[i]].Position;
                }
                totalArea = AreasVolumes.AreaXY(pArray);
            }
            if (totalArea < 0) return true;
            return false;
        }


        /// <summary>
        /// Linear search of this list using WalksEqual, so a walk stored with another starting node
        /// or in the opposite direction still counts as present.
        /// </summary>
        public bool WalkExists(WalkInfo aWalk)
        {
            foreach (WalkInfo walk in this)
            {
                if (WalksEqual(walk, aWalk))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the walk with the largest Length. With ties the earliest one goes, because only
        /// a strictly longer walk replaces the current candidate. An empty list is left unchanged.
        /// </summary>
        public void DiscardLongestWalk()
        {
            // maxLength starts below any possible Length, so the first walk, even one of length 0,
            // becomes the candidate.
            int maxLength = -1;
            int maxIndex = 0;
            if (this.Count == 0) return;
            
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Length > maxLength)
                {
                    maxIndex = i;
                    maxLength = this[i].Length;
                }
            }
            this.RemoveAt(maxIndex);
        }


        /// <summary>
        /// Checks whether any block's ring of node IDs matches the walk, using the comparison that
        /// ignores rotation and direction.
        /// </summary>
        public static bool WalkExists(BlockCollectionData Blocks, WalkInfo aWalk)
        {
            foreach (BlockData bl in Blocks)
            {
                if (WalksEqual(aWalk, bl))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the block overload, over subdivision records.
        /// </summary>
        public static bool WalkExists(SubdivCollectionData SubdivCollection, WalkInfo aWalk)
        {
            foreach (SubdivData bl in SubdivCollection)
            {
                if (WalksEqual(aWalk, bl))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Searches the other way from the static WalkExists: looks in this list for a walk that
        /// matches the given block.
        /// </summary>
        public bool BlockExists(BlockData b)
        {
            for (int i = 0; i < Count; i++)
            {
                if (WalksEqual(this[i], b))
                    return true;
            }
            return false;
        }

        public bool BlockExists(SubdivData b)
        {
            foreach (WalkInfo walk in this)
            {
                if (WalksEqual(walk, b))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps the block's node IDs in a temporary WalkInfo holding only NodesID and Length. The
        /// other arrays stay null, which is enough because the walk-to-walk comparison reads
        /// nothing else.
        /// </summary>
        public static bool WalksEqual(WalkInfo walk1, BlockData b)
        {
            WalkInfo walk2 = new WalkInfo();
            walk2.Length = b.BlockNodesID.Length;
            walk2.NodesID = new long[walk2.Length];
            for (int i = 0; i < walk2.Length; i++)
            {
                walk2.NodesID[i] = b.BlockNodesID[i];
            }

            return WalksEqual(walk1, walk2);
        }

        /// <summary>
        /// Same wrapping for a subdivision's node IDs.
        /// </summary>
        public static bool WalksEqual(WalkInfo walk1, SubdivData b)
        {
            WalkInfo walk2 = new WalkInfo();
            walk2.Length = b.SubdivNodesID.Length;
            walk2.NodesID = new long[walk2.Length];
            for (int i = 0; i < walk2.Length; i++)
            {
                walk2.NodesID[i] = b.SubdivNodesID[i];
            }

            return WalksEqual(walk1, walk2);
        }

        /// <summary>
        /// Decides whether two walks trace the same cycle of node IDs regardless of start and
        /// direction. It locates walk1's first node in walk2, then picks forward or backward
        /// traversal of walk2 depending on which neighbour matches walk1's second node, and
        /// compares the rest step by step with wraparound. Example: for walk1 [1,2,3,4] and walk2
        /// [3,2,1,4], node 1 is at index 2 and its forward neighbour 4 is not 2. walk2 is therefore
        /// read backward from index 1, giving 2, then 3, then 4 after wrapping, so the result is
        /// true.
        /// </summary>
        public static bool WalksEqual(WalkInfo walk1, WalkInfo walk2)
        {
            if (walk1.Length != walk2.Length)
                return false;

            // A single-node walk has no second node to choose a direction from, so its one ID is
            // compared directly.
            if (walk1.Length == 1)
            {
                if (walk1.NodesID[0] == walk2.NodesID[0])
                    return true;
                else
                    return false;
            }

            // jj is declared outside the loop because its final value is the alignment point used
            // below. Only the first occurrence of walk1's first node in walk2 is used for
            // alignment.
            int jj = 0;
            //Find the first node of walk1 inside walk2
            for (; jj < walk2.Length; jj++)
            {
                if (walk2.NodesID[jj] == walk1.NodesID[0])
                    break;
            }

            // When the search runs off the end, jj equals Length and the last element is known not
            // to match, so the result is false. When jj is the last index, the re-check passes and
            // the comparison goes on.
            if (jj >= walk2.Length - 1)
            {
                if (walk2.NodesID[walk2.Length - 1] != walk1.NodesID[0])
                    return false;
            }

            int NextWalk2Index;
            // Forward neighbour of the match, wrapping from the last index to 0.
            if (jj < walk2.Length - 1)
                NextWalk2Index = jj + 1;
            else
                NextWalk2Index = 0;

            // If walk2's forward neighbour equals walk1's second node, the two cycles run in the
            // same direction.
            if (walk2.NodesID[NextWalk2Index] == walk1.NodesID[1])
            {
                for (jj = 1; jj < walk1.Length; jj++)
                {
                    if (walk1.NodesID[jj] != walk2.NodesID[NextWalk2Index])
                        return false;
                    if (NextWalk2Index < walk2.Length - 1)
                        NextWalk2Index++;
                    else
                        NextWalk2Index = 0;
                }
            }
            else
            {
                // Otherwise walk2 is read backward, starting at the element before the match and
                // wrapping from 0 to the last index.
                if (jj == 0)
                    NextWalk2Index = walk2.Length - 1;
                else
                    NextWalk2Index = jj - 1;
                for (jj = 1; jj < walk1.Length; jj++)
                {
                    if (walk1.NodesID[jj] != walk2.NodesID[NextWalk2Index])
                        return false;
                    if (NextWalk2Index == 0)
                        NextWalk2Index = walk2.Length - 1;
                    else
                        NextWalk2Index--;
                }
            }
            // Every node matched along the chosen direction.
            return true;
        }

        /// <summary>
        /// Reports whether any node of the collection that is not itself a vertex of the walk lies
        /// inside it. A bounding box of the walk's vertices first filters candidates cheaply;
        /// membership in NodesIndex is then checked, and only the remaining nodes go to the
        /// ray-parity test. The first hit returns true, and an empty walk returns false.
        /// </summary>
        public static bool NodesInsideWalk(WalkInfo walk, NodeCollectionData nodes)
        {
            if (walk.Length == 0)
                return false;

            float MinX = float.MaxValue, MaxX = float.MinValue, MinY = float.MaxValue, MaxY = float.MinValue;
            for (int jj = 0; jj < walk.Length; jj++)
            {
                // The running bound is moved out by 1 before each comparison, so the final box
                // holds every vertex with a margin that depends on vertex order. The box only
                // pre-filters candidates; PointInsideAWalk makes the decision.
                MinX = Math.Min(MinX - 1, nodes[walk.NodesIndex[jj]].Position.X);
                MaxX = Math.Max(MaxX + 1, nodes[walk.NodesIndex[jj]].Position.X);
                MinY = Math.Min(MinY - 1, nodes[walk.NodesIndex[jj]].Position.Y);
                MaxY = Math.Max(MaxY + 1, nodes[walk.NodesIndex[jj]].Position.Y);
            }

            bool Found = false;

            for (int ii = 0; ii < nodes.Count; ii++)
            {
                // Lower bounds are exclusive and upper bounds inclusive.
                if (nodes[ii].Position.X > MinX && nodes[ii].Position.X <= MaxX && nodes[ii].Position.Y > MinY && nodes[ii].Position.Y <= MaxY)
                {
                    // Found is reset for each candidate; vertices of the walk are skipped because
                    // they lie on its boundary.
                    Found = false;
                    for (int jj = 0; jj <= walk.Length - 1; jj++)
                        if (walk.NodesIndex[jj] == ii)
                        {
                            Found = true;
                            break;
                        }

                    if (!Found)
                    {
                        if (PointInsideAWalk(nodes[ii].Position, walk, nodes))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same algorithm as the NodeCollectionData overload, over subdivision nodes.
        /// </summary>
        public static bool NodesInsideWalk(WalkInfo walk, SubdivNodeCollection nodes)
        {
            if (walk.Length == 0)
                return false;

            float MinX = float.MaxValue, MaxX = float.MinValue, MinY = float.MaxValue, MaxY = float.MinValue;
            for (int jj = 0; jj < walk.Length; jj++)
            {
                MinX = Math.Min(MinX - 1, nodes[walk.NodesIndex[jj]].Position.X);
                MaxX = Math.Max(MaxX + 1, nodes[walk.NodesIndex[jj]].Position.X);
                MinY = Math.Min(MinY - 1, nodes[walk.NodesIndex[jj]].Position.Y);
                MaxY = Math.Max(MaxY + 1, nodes[walk.NodesIndex[jj]].Position.Y);
            }

            bool Found = false;

            for (int ii = 0; ii < nodes.Count; ii++)
            {
                if (nodes[ii].Position.X > MinX && nodes[ii].Position.X <= MaxX && nodes[ii].Position.Y > MinY && nodes[ii].Position.Y <= MaxY)
                {
                    Found = false;
                    for (int jj = 0; jj < walk.Length; jj++)
                        if (walk.NodesIndex[jj] == ii)
                        {
                            Found = true;
                            break;
                        }

                    if (!Found)
                    {
                        if (PointInsideAWalk(nodes[ii].Position, walk, nodes))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether walkA lies within walkB. If some node of A (by ID) is not on B, the
        /// answer is whether that node's position is inside B. If every node is shared, A's edges
        /// are walked: the first edge missing from B decides by testing its midpoint, while a
        /// shared edge must be traversed by B in the same direction as A, otherwise the result is
        /// false. Example: A equal to B gives true; A equal to B reversed fails on its first edge
        /// and gives false.
        /// </summary>
        public static bool WalkAIsInsideWalkB(WalkInfo walkA, WalkInfo walkB, NodeCollectionData nodes)
        {
            // -1 means every node of A also appears in B; otherwise this holds the collection
            // index of the first node that does not.
            int NodeNotBelongingToWalkB = -1;
            for (int ii = 0; ii < walkA.Length; ii++)
            {
                bool nodeBelongsToWalkB = false;
                for (int jj=0; jj<walkB.Length; jj++)
                {
                    if (walkA.NodesID[ii] == walkB.NodesID[jj])
                    {
                        nodeBelongsToWalkB = true;
                        break;
                    }
                }
                if (!nodeBelongsToWalkB)
                {
                    NodeNotBelongingToWalkB = walkA.NodesIndex[ii];
                    break;
                }
            }
            
            // The position of that single node decides the whole answer.
            if (NodeNotBelongingToWalkB >= 0)
            {
                return PointInsideAWalk(nodes[NodeNotBelongingToWalkB].Position, walkB, nodes);
            }
            else
            {
                // jj is the next node of A, wrapping from the last back to 0, so the closing edge
                // is checked too.
                for (int ii=0; ii<walkA.Length; ii++)
                {
                    int jj = ii + 1;
                    if (ii == walkA.Length - 1) jj = 0;

                    if (!RouteBelongsToWalk(walkB, walkA.NodesID[ii], walkA.NodesID[jj]))
                    {
                        // The midpoint is taken in XY with Z set to 0.
                        return PointInsideAWalk(new Vector3(0.5f * (nodes[walkA.NodesIndex[ii]].Position.X + nodes[walkA.NodesIndex[jj]].Position.X),
                                                              0.5f * (nodes[walkA.NodesIndex[ii]].Position.Y + nodes[walkA.NodesIndex[jj]].Position.Y), 0f),
                                                            walkB, nodes);
                    }
                    else
                    {
                        // Finds the first position of this node in B by collection index and
                        // checks that B's next node is A's next node. If the node is not found by
                        // index, the loop ends and the next edge is examined.
                        for (int kk = 0; kk < walkB.Length; kk++)
                        {
                            if (walkB.NodesIndex[kk] == walkA.NodesIndex[ii])
                            {
                                int nextNodeIndex = kk + 1;
                                if (kk == walkB.Length - 1) nextNodeIndex = 0;
                                if (walkB.NodesIndex[nextNodeIndex] == walkA.NodesIndex[jj])
                                    break;
                                else
                                    return false;
                            }
                        }
                    }
                }
            }

            // Reached when no edge produced a decision.
            return true;
        }

        /// <summary>
        /// Same logic as the NodeCollectionData overload, over subdivision nodes.
        /// </summary>
        public static bool WalkAIsInsideWalkB(WalkInfo walkA, WalkInfo walkB, SubdivNodeCollection nodes)
        {
            long NodeNotBelongingToWalkB = -1;
            for (int ii = 0; ii < walkA.Length; ii++)
            {
                bool nodeBelongsToWalkB = false;
                for (int jj = 0; jj < walkB.Length; jj++)
                {
                    if (walkA.NodesID[ii] == walkB.NodesID[jj])
                    {
                        nodeBelongsToWalkB = true;
                        break;
                    }
                }
                if (!nodeBelongsToWalkB)
                {
                    NodeNotBelongingToWalkB = walkA.NodesIndex[ii];
                    break;
                }
            }

            if (NodeNotBelongingToWalkB >= 0)
            {
                return PointInsideAWalk(nodes[NodeNotBelongingToWalkB].Position, walkB, nodes);
            }
            else
            {
                for (int ii = 0; ii < walkA.Length; ii++)
                {
                    int jj = ii + 1;
                    if (ii == walkA.Length - 1) jj = 0;

                    if (!RouteBelongsToWalk(walkB, walkA.NodesID[ii], walkA.NodesID[jj]))
                    {
                        return PointInsideAWalk(new Vector3(0.5f * (nodes[walkA.NodesIndex[ii]].Position.X + nodes[walkA.NodesIndex[jj]].Position.X),
                                                              0.5f * (nodes[walkA.NodesIndex[ii]].Position.Y + nodes[walkA.NodesIndex[jj]].Position.Y), 0f),
                                                            walkB, nodes);
                    }
                    else
                    {
                        for (int kk = 0; kk <= walkB.Length - 1; kk++)
                        {
                            if (walkB.NodesIndex[kk] == walkA.NodesIndex[ii])
                            {
                                int nextNodeIndex = kk + 1;
                                if (kk == walkB.Length - 1) nextNodeIndex = 0;
                                if (walkB.NodesIndex[nextNodeIndex] == walkA.NodesIndex[jj])
                                    break;
                                else
                                    return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// True if the two node IDs are consecutive in the walk in either order, counting the
        /// closing edge from the last node to the first. An empty walk gives false.
        /// </summary>
        static bool RouteBelongsToWalk(WalkInfo walk, long nodeIDFrom, long nodeIDTo)
        {
            int nextNode = 0;
            for (int ii=0; ii<walk.Length; ii++)
            {
                nextNode = ii + 1;
                if (ii == walk.Length - 1) nextNode = 0;

                if ((walk.NodesID[ii] == nodeIDFrom && walk.NodesID[nextNode] == nodeIDTo) ||
                    (walk.NodesID[ii] == nodeIDTo && walk.NodesID[nextNode] == nodeIDFrom))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Aligns walkA with walkB at the edge where B goes from A's first node to A's second in
        /// the same direction. It then steps both walks in parallel with wraparound and returns B's
        /// collection index at the first differing node. The result is -1 when no such edge exists
        /// or no difference turns up within Length(B)+1 steps. Example: for A IDs [1,2,3] and B IDs
        /// [5,1,2,3,4], the edge starts at B index 1 and nodes 1, 2, 3 match; A then wraps to 1
        /// while B reaches 4, so B.NodesIndex[4] is returned.
        /// </summary>
        public static int GetNodeIndexInWalkBOutsideWalkA(WalkInfo walkA, WalkInfo walkB)
        {
            // A's second node is read, so walkA needs at least two nodes.
            long firstAID = walkA.NodesID[0];
            long secondAID = walkA.NodesID[1];
            int foundIndex = -1;
            for (int ii = 0; ii < walkB.Length; ii++)
            {
                int jj = ii + 1;
                if (ii == walkB.Length - 1) jj = 0;
                if (firstAID == walkB.NodesID[ii] && secondAID == walkB.NodesID[jj])
                {
                    foundIndex = ii;
                    break;
                }
            }

            if (foundIndex >= 0)
            {
                int ia = 0;
                int ib = foundIndex;
                for (int ii = 0; ii <= walkB.Length; ii++)
                {
                    if (walkA.NodesID[ia] != walkB.NodesID[ib])
                    {
                        // The result is a node collection index, not a position within walkB.
                        return walkB.NodesIndex[ib];
                    }
                    ia++;
                    if (ia >= walkA.Length) ia = 0;
                    ib++;
                    if (ib >= walkB.Length) ib = 0;
                }
                
            }
            return -1;
        }

        /// <summary>
        /// Even-odd test: a ray from the point in a fixed direction is intersected with every edge
        /// of the walk, and an odd number of crossings means inside. Edge endpoints come through
        /// NodesIndex.
        /// </summary>
        public static bool PointInsideAWalk(Vector3 point, WalkInfo walk, NodeCollectionData nodes)
        {
            int nIntersections = 0;

            for (int ii = 0; ii < walk.Length - 1; ii++)
            {
                if (Intersections.RayIntervalIntersect(point, new Vector3(0.12345f, 0.98765f, 0),
                    nodes[walk.NodesIndex[ii]].Position, nodes[walk.NodesIndex[ii + 1]].Position)) nIntersections++;
            }
            // The closing edge from the last node back to the first.
            if (Intersections.RayIntervalIntersect(point, new Vector3(0.12345f, 0.98765f, 0),
                        nodes[walk.NodesIndex[walk.Length - 1]].Position, nodes[walk.NodesIndex[0]].Position)) nIntersections++;

            // Only the remainder is used: the parity of the crossing count.
            Math.DivRem(nIntersections, 2, out int remainder);
            if (remainder == 0) return false;
            return true;
        }

        /// <summary>
        /// Same test over subdivision nodes.
        /// </summary>
        public static bool PointInsideAWalk(Vector3 point, WalkInfo walk, SubdivNodeCollection nodes)
        {
            int nIntersections = 0;

            for (int ii = 0; ii < walk.Length - 1; ii++)
            {
                if (Intersections.RayIntervalIntersect(point, new Vector3(0.12345f, 0.98765f, 0),
                    nodes[walk.NodesIndex[ii]].Position, nodes[walk.NodesIndex[ii + 1]].Position)) nIntersections++;
            }
            if (Intersections.RayIntervalIntersect(point, new Vector3(0.12345f, 0.98765f, 0),
                        nodes[walk.NodesIndex[walk.Length - 1]].Position, nodes[walk.NodesIndex[0]].Position)) nIntersections++;

            Math.DivRem(nIntersections, 2, out int remainder);
            if (remainder == 0) return false;
            return true;
        }

        /// <summary>
        /// Removes spurs where the walk goes out to a node and straight back, including spurs that
        /// span the end and start of the cyclic sequence, and returns a new walk. Working copies
        /// get two extra slots, and the NodesID copy marks its end with -1 and the slot after it
        /// with -2. Every removal shifts the arrays left or moves the -1 marker. The pass repeats
        /// only after a spur is removed from the middle of the sequence, since removing one spur
        /// can expose another.
        /// </summary>
        public static WalkInfo RemoveDeadEnds(WalkInfo walk)
        {
            long[] walkNodesID = new long[walk.Length + 2];
            int[] walkNodesIndex = new int[walk.Length + 2];
            long[] walkRoutesID = new long[walk.Length + 2];

            Array.Copy(walk.NodesID, walkNodesID, walk.Length);
            Array.Copy(walk.NodesIndex, walkNodesIndex, walk.Length);
            Array.Copy(walk.RoutesID, walkRoutesID, walk.Length);

            // -1 is the end marker the loops look for; -2 fills the next slot so that the
            // two-ahead look-up from the last real node reads a value distinct from -1.
            walkNodesID[walk.Length] = -1;
            walkNodesID[walk.Length + 1] = -2;

            bool thereIsSomethingToBeRemoved = false;
            do
            {
                thereIsSomethingToBeRemoved = false;
                for (int ii = 0; ii < walk.Length; ii++)
                {
                    if (walkNodesID[ii] == -1)
                        break;
                    // ii is the second-to-last node. If it equals the first node, the last node is
                    // a spur reached from it across the wrap; for example [A,B,C,A,X] becomes
                    // [A,B,C] by moving the end marker to ii.
                    if (walkNodesID[ii + 2] == -1)
                    {
                        if (ii > 0 && walkNodesID[ii] == walkNodesID[0])
                        {
                            walkNodesID[ii] = -1;
                            break;
                        }
                    }

                    // ii is the last node. If it equals the second node, the first node is a spur
                    // across the wrap; for example [X,A,B,C,A] becomes [A,B,C] by marking the last
                    // slot and shifting everything left by one. The pass stops here in either
                    // case.
                    if (walkNodesID[ii + 1] == -1)
                    {
                        if (ii > 1 && walkNodesID[1] == walkNodesID[ii])
                        {
                            walkNodesID[ii] = -1;
                            for (int jj = 0; jj <= walk.Length - 1; jj++)
                            {
                                walkNodesID[jj] = walkNodesID[jj + 1];
                                walkNodesIndex[jj] = walkNodesIndex[jj + 1];
                                walkRoutesID[jj] = walkRoutesID[jj + 1];
                            }
                        }

                        break;
                    }

                    // A node equal to the one two steps ahead marks an out-and-back spur. The next
                    // two entries are dropped by shifting the tail left by two, so for example
                    // [A,B,X,B,C] becomes [A,B,C], and another pass is requested.
                    if (walkNodesID[ii] == walkNodesID[ii + 2])
                    {
                        thereIsSomethingToBeRemoved = true;
                        for (int jj = ii + 1; jj <= walk.Length; jj++)
                        {
                            walkNodesID[jj] = walkNodesID[jj + 2];
                            walkNodesIndex[jj] = walkNodesIndex[jj + 2];
                            walkRoutesID[jj] = walkRoutesID[jj + 2];
                            // Copying stops once the end marker has moved into place; slots after
                            // it keep stale values that are never read.
                            if (walkNodesID[jj] == -1)
                                break;
                        }
                    }
                }
            } while (thereIsSomethingToBeRemoved);


            WalkInfo newWalk = new WalkInfo();
            newWalk.Length = 0;

            // The new length is the position of the end marker. A walk of length 0 gives length 0
            // and null arrays.
            for (int ii = 0; ii <= walk.Length; ii++)
            {
                if (walkNodesID[ii] == -1)
                {
                    newWalk.Length = ii;
                    break;
                }
            }

            if (newWalk.Length > 0)
            {
                newWalk.NodesIndex = new int[newWalk.Length];
                newWalk.NodesID = new long[newWalk.Length];
                newWalk.RoutesID = new long[newWalk.Length];
                Array.Copy(walkNodesID, newWalk.NodesID, newWalk.Length);
                Array.Copy(walkNodesIndex, newWalk.NodesIndex, newWalk.Length);
                Array.Copy(walkRoutesID, newWalk.RoutesID, newWalk.Length);
            }
            return newWalk;
        }

        /// <summary>
        /// Builds a text dump listing the walk count and, for each walk, its node IDs joined by
        /// arrows and closed by repeating the first ID. This loop uses NodesID.Length rather than
        /// Length.
        /// </summary>
        public override string ToString()
        {
            string strToRet = "";
            strToRet += ("\r\n==============\r\nWalk Collection Info\r\n");
            strToRet += "Number of Walks: " + this.Count.ToString() + "\r\n";
            foreach (WalkInfo Walk in this)
            {
                strToRet += "Walk of length " + Walk.Length + ": ";
                for (int ii = 0; ii <= Walk.NodesID.Length - 1; ii++)
                {
                    strToRet += Walk.NodesID[ii] + " -> ";
                }
                strToRet += Walk.NodesID[0] + "\r\n";
            }
            return strToRet;
        }

        /// <summary>
        /// Same layout as ToString, but prints each node's Name, looked up by ID in the given
        /// collection.
        /// </summary>
        public string ToString(NodeCollectionData NodeCollection)
        {
            string strToRet = "";
            strToRet += ("\r\n==============\r\nWalk Collection Info\r\n");
            strToRet += "Number of Walks: " + this.Count.ToString() + "\r\n";
            foreach (WalkInfo Walk in this)
            {
                strToRet += "Walk of length " + Walk.Length + ": ";
                for (int ii = 0; ii <= Walk.NodesID.Length - 1; ii++)
                {
                    strToRet += NodeCollection.GetNodeFromID(Walk.NodesID[ii]).Name + " -> ";
                }
                strToRet += NodeCollection.GetNodeFromID(Walk.NodesID[0]).Name + "\r\n";
            }
            return strToRet;
        }
    }
}
