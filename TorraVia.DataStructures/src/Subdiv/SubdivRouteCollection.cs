/*
 * Stores the routes that join subdivision nodes, and keeps a sorted index of route IDs that it
 * rebuilds only when needed. A static counter hands out route IDs. Routes can be added directly,
 * as translated copies, or through AddNewRoute. AddNewRoute snaps a drawn segment to nearby nodes
 * and routes, splits routes it crosses or overlaps, and chains the nodes it meets into new routes
 * inside a block. An ID lookup rebuilds the index when the list length differs from the length it
 * was built at, and rebuilds and searches once more on a miss. Other methods pick the route
 * nearest a view ray, set left and right block IDs from a subdivision collection, and save or load
 * routes as XML.
 */
using TorraVia.DataStructures.Blocks;
using TorraVia.Utils;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Xml;

namespace TorraVia.DataStructures.Subdiv
{
    /// <summary>
    /// Inherits List, so Add, Insert, RemoveAt and Clear change the contents without touching the
    /// ID index. Lookups detect only a change in length.
    /// </summary>
    public class SubdivRouteCollection : System.Collections.Generic.List<SubdivRoute>
    {
        /// <summary>
        /// Route IDs sorted ascending, or null when the list is empty. The array can be longer than
        /// Count after routes are removed, and the extra slots hold padding keys.
        /// </summary>
        private long[] HashKeys;
        /// <summary>
        /// Paired with HashKeys after the sort: HashIndices[k] is the list position of the route
        /// whose ID is HashKeys[k].
        /// </summary>
        private int[] HashIndices;
        /// <summary>
        /// Count at the last rebuild. A lookup rebuilds when Count differs from it, so an edit that
        /// keeps the length the same goes unnoticed until the ID check in a lookup fails.
        /// </summary>
        private int NKeys;
        /// <summary>
        /// Static, so every collection shares it. AddRoute(SubdivRoute) and AddCopy raise it to at
        /// least any ID they see, so NewRouteID returns IDs above all of them.
        /// </summary>
        public static long MaxRouteID = 1;
        /// <summary>
        /// Rebuilds the sorted ID index from the current list. New arrays are allocated only when
        /// Count has grown past NKeys; otherwise the old ones are reused.
        /// </summary>
        public void UpdateHashArray()
        {
            lock (this) // lock for .net threadsafty
            {
                // When the list is empty, HashKeys is null, and the lookups return null or -1
                // without searching.
                if (this.Count == 0)
                {
                    this.NKeys = 0;
                    this.HashKeys = null;
                    return;
                }

                // Example: after shrinking from 5 routes to 3, NKeys is 5, which is not below 3,
                // so the length-5 arrays are reused and slots 3 and 4 become padding.
                if (this.NKeys < Count)
                {
                    HashKeys = new long[Count];
                    HashIndices = new int[Count];
                }

                for (int i = 0; i < Count; i++)
                {
                    HashKeys[i] = this[i].ID;
                    HashIndices[i] = i;
                }

                // Unused slots get a fixed padding key so they can be sorted along with the real
                // IDs.
                for (int i = Count; i < HashKeys.Length; i++)
                {
                    HashKeys[i] = -2414L;
                }

                this.NKeys = Count;

                // Array.Sort(keys, items) reorders both arrays by key, so each index stays with
                // its ID. IDs [7,3,5] at positions [0,1,2] become keys [3,5,7] with indices
                // [1,2,0].
                Array.Sort(this.HashKeys, this.HashIndices);
            }
        }

        /// <summary>
        /// Keeps the route's own ID and does not check for duplicates. Adding ID 40 while
        /// MaxRouteID is 12 makes the next NewRouteID return 41.
        /// </summary>
        public long AddRoute(SubdivRoute subdivRoute)
        {
            MaxRouteID = Math.Max(MaxRouteID, subdivRoute.ID);
            Add(subdivRoute);
            return subdivRoute.ID;
        }

        /// <summary>
        /// The new route gets a fresh ID and the two node IDs. Its positions keep whatever values a
        /// new SubdivRoute starts with.
        /// </summary>
        public long AddRoute(long fromNodeID, long toNodeID)
        {
            SubdivRoute sr = new SubdivRoute();
            sr.ID = NewRouteID();
            sr.fromSubdivNodeID = fromNodeID;
            sr.toSubdivNodeID = toNodeID;
            Add(sr);
            return sr.ID;
        }

        /// <summary>
        /// Copies the route data, gives the copy the ID aID, and shifts both endpoints by
        /// TranslationVector. It then adds the copy through AddRoute and returns it.
        /// </summary>
        public SubdivRoute AddCopy(SubdivRoute aRouteData, long aID, Vector3 TranslationVector)
        {
            MaxRouteID = Math.Max(MaxRouteID, aID);
            SubdivRoute sr = new SubdivRoute();
            SubdivRoute.Copy(aRouteData, sr);
            sr.ID = aID;
            sr.fromPosition = Vector3.Add(sr.fromPosition, TranslationVector);
            sr.toPosition = Vector3.Add(sr.toPosition, TranslationVector);
            AddRoute(sr);
            return sr;
        }

        /// <summary>
        /// Same as the overload above with a zero translation, so the copy keeps the source
        /// positions.
        /// </summary>
        public SubdivRoute AddCopy(SubdivRoute aRouteData, long aID)
        {
            MaxRouteID = Math.Max(MaxRouteID, aID);
            return AddCopy(aRouteData, aID, new Vector3(0, 0, 0));
        }

        /// <summary>
        /// The copy gets a fresh ID from NewRouteID.
        /// </summary>
        public SubdivRoute AddCopy(SubdivRoute aRouteData)
        {
            return AddCopy(aRouteData, this.NewRouteID());
        }

        /// <summary>
        /// Removes only the first entry that compares equal with ==, and does nothing if none does.
        /// The ID index is rebuilt on the next lookup because Count changed.
        /// </summary>
        public void RemoveRoute(SubdivRoute subdivRoute)
        {
            for (int i = 0; i < Count; i++)
            {
                if (subdivRoute == this[i])
                {
                    RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes only the first route with this ID, by linear scan; missing IDs are ignored.
        /// </summary>
        public void RemoveRoute(long ID)
        {
            for (int i = 0; i < Count; i++)
            {
                if (ID == this[i].ID)
                {
                    RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Each pass removes the first non-perimeter route and starts again from index 0. The loop
        /// ends after a pass that removes nothing, so removing k routes takes k+1 passes.
        /// </summary>
        public void RemoveAllNonPerimeterRoutes()
        {
            bool recurse;

            do
            {
                recurse = false;
                for (int i = 0; i < Count; i++)
                {
                    if (!this[i].isPerimeter)
                    {
                        this.RemoveAt(i);
                        recurse = true;
                        break;
                    }
                }
            } while (recurse);
        }

        /// <summary>
        /// Goes through GetRouteFromID, so it can trigger an index rebuild.
        /// </summary>
        public bool RouteIDExists(long ID)
        {
            return GetRouteFromID(ID) != null;
        }

        /// <summary>
        /// Increments before returning, so with the initial value of 1 the first ID handed out is
        /// 2.
        /// </summary>
        public long NewRouteID()
        {
            MaxRouteID++;
            return MaxRouteID;
        }

        /// <summary>
        /// Finds a route by binary search over the sorted ID index, rebuilding the index first if
        /// the list length has changed since the last build.
        /// </summary>
        public SubdivRoute GetRouteFromID(long ID)
        {
            if (this.Count != this.NKeys)
            {
                UpdateHashArray();
            }

            if (this.HashKeys != null)
            {
                int ind = Array.BinarySearch(this.HashKeys, ID);
                // The ID is compared again because the list can be edited without a change in
                // length, which would leave a stale index pointing at a different route.
                if (ind >= 0 && this[this.HashIndices[ind]].ID == ID)
                {
                    return this[this.HashIndices[ind]];
                }
                else
                {
                    // if we failed, try again after updating the hash array
                    UpdateHashArray();
                    // This search runs on the index rebuilt just above.
                    ind = Array.BinarySearch(this.HashKeys, ID);
                    if (ind >= 0)
                    {
                        return this[this.HashIndices[ind]];
                    }
                    else
                    {
                        // Returns null when the ID is not present even after the rebuild.
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same search as GetRouteFromID, but returns the route's list position, or -1 when it is
        /// not found or the list is empty.
        /// </summary>
        public int GetRouteIndexFromID(long ID)
        {
            if (this.Count != this.NKeys)
            {
                UpdateHashArray();
            }

            if (this.HashKeys != null)
            {
                int ind = Array.BinarySearch(this.HashKeys, ID);
                if (ind >= 0 && this[this.HashIndices[ind]].ID == ID)
                {
                    return this.HashIndices[ind];
                }
                else
                {
                    UpdateHashArray();
                    ind = Array.BinarySearch(this.HashKeys, ID);
                    if (ind >= 0)
                    {
                        return this.HashIndices[ind];
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Direction does not matter: nodes (4,9) match a route from 9 to 4. Linear scan that
        /// returns the first match, or null if none matches.
        /// </summary>
        public SubdivRoute GetRouteFromNodeID(long fromNodeID, long toNodeID)
        {
            foreach (SubdivRoute sr in this)
            {
                if ((fromNodeID == sr.fromSubdivNodeID && toNodeID == sr.toSubdivNodeID) ||
                    (fromNodeID == sr.toSubdivNodeID && toNodeID == sr.fromSubdivNodeID))
                {
                    return sr;
                }
            }
            return null;
        }

        /// <summary>
        /// For each route, looks up the subdivision on the left (flag true) and on the right (flag
        /// false) and stores its ID.
        /// </summary>
        public void SetSubdivAdjecency(SubdivCollectionData Subdivs)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // Both sides are reset first, so a side with no adjacent subdivision ends up -1
                // and never keeps an old ID.
                this[i].leftBlockID = this[i].rightBlockID = -1;

                SubdivData sda = Subdivs.GetSubdivAdjacentToRoute(this[i], true);
                if (sda != null)
                {
                    this[i].leftBlockID = sda.ID;
                }
                sda = Subdivs.GetSubdivAdjacentToRoute(this[i], false);
                if (sda != null)
                {
                    this[i].rightBlockID = sda.ID;
                }
            }
        }

        /// <summary>
        /// Returns the list index of the route nearest the view ray if its distance is below
        /// Tolerance, otherwise -1. An empty list gives float.MaxValue and therefore -1.
        /// </summary>
        public int GetClosestRouteIndex(
            float Tolerance, float Height,
            Vector3 ViewPosition, Vector3 ViewLineDirection)
        {
            long SubdivRouteID;
            Vector3 ClosestPoint;
            float d = this.DistanceToClosestSubdivRoute(Height, ViewPosition, ViewLineDirection, out SubdivRouteID, out ClosestPoint);
            if (d < Tolerance)
            {
                // The nearest route is reported by ID, so it is mapped back to a list index
                // through the ID index.
                return GetRouteIndexFromID(SubdivRouteID);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Flattens each route onto the plane z = Height using its endpoints' X and Y, then
        /// measures from the view line to that section. It returns float.MaxValue with ID -1 when
        /// there are no candidates.
        /// </summary>
        public float DistanceToClosestSubdivRoute(float Height,
            Vector3 ViewPosition, Vector3 ViewLineDirection, out long SubdivRouteID, out Vector3 ClosestPoint)
        {
            SubdivRouteID = -1;
            float ClosestDistance = float.MaxValue;
            ClosestPoint = new Vector3();

            if (this.Count == 0)
            {
                return ClosestDistance;
            }

            Vector3 ActualClosestPoint = new Vector3();
            float d;
            Vector3 LineSectionPoint = new Vector3();
            float TSections = 0f;

            for (int i = 0; i <= Count - 1; i++)
            {
                d = Distances.LineToLineSectionDistance(
                    ViewPosition, ViewLineDirection,
                    out TSections, out LineSectionPoint,
                    new Vector3(this[i].fromPosition.X, this[i].fromPosition.Y, Height),
                    new Vector3(this[i].toPosition.X, this[i].toPosition.Y, Height),
                    out ActualClosestPoint);

                // A route counts only when TSections is positive. Because the test is strict <,
                // ties keep the earlier route.
                if (TSections > 0 && d < ClosestDistance)
                {
                    ClosestDistance = d;
                    ClosestPoint = ActualClosestPoint;
                    SubdivRouteID = this[i].ID;
                }
            }
            return ClosestDistance;
        }

        /// <summary>
        /// Same as the full overload, with -1 for both block IDs of new routes.
        /// </summary>
        public void AddNewRoute(SubdivNodeCollection SubdivNodes,
            Vector3 fromPositionDrawn, Vector3 toPositionDrawn,
            double SnapRadius,
            BlockData aBlock)
        {
            AddNewRoute(SubdivNodes, fromPositionDrawn, toPositionDrawn, SnapRadius, aBlock, -1, -1);
        }

        /// <summary>
        /// Inserts a drawn segment into the route network: it snaps both ends, splits crossed and
        /// overlapping routes, creates or reuses end nodes, and then chains the collected nodes
        /// into new routes inside aBlock. Unused nodes are pruned at the end.
        /// </summary>
        public void AddNewRoute(SubdivNodeCollection SubdivNodes,
            Vector3 fromPositionDrawn, Vector3 toPositionDrawn,
            double SnapRadius,
            BlockData aBlock,
            long leftBlockID, long rightBlockID)
        {
            Vector3 fromPosition = fromPositionDrawn;
            Vector3 toPosition = toPositionDrawn;

            // lineAB comes from the drawn, unsnapped ends. It is used again for the endpoint
            // projections and the parallel tests below.
            Vector3 lineAB = Vector3.Subtract(toPosition, fromPosition);
            // The comparison is squared. With SnapRadius 2, a segment 1.5 long gives 2.25 < 4, so
            // nothing is added.
            if (Distances.LengthSquared2D(lineAB) < SnapRadius * SnapRadius)
            {
                return;
            }

            bool IntersectionIsWithinLines = false;
            SubdivNode snr;
            SubdivNode snrFrom = null;
            SubdivNode snrTo = null;
            long snID1;
            long FromNodeID;
            long ToNodeID;
            SubdivRoute sr;
            SubdivRoute sr2;
            //The node IDs of the intersected lines
            long[] IntersectedNodeIDs = new long[1000];
            float[] DistanceToIntersection = new float[1000];

            float dInt;
            float dFromIntSq;
            float dToIntSq;
            float fromLambda = 0f;
            float toLambda = 0f;

            int NumIntersections = 0;
            // Last route index to examine. It grows when a crossing splits off a new route, so
            // that new far part is examined too.
            int LastSrIndex = Count - 1;

            Vector3 IntersectionPoint;

            // Snap to nodes
            float ClosestDist = float.MaxValue;
            int ClosestIndex = -1;
            // Any node within SnapRadius takes priority over routes, and the nearest such node
            // wins.
            for (int j = 0; j <= SubdivNodes.Count - 1; j++)
            {
                dInt = Distances.LengthSquared2D(Vector3.Subtract(fromPosition, SubdivNodes[j].Position));
                if (dInt < SnapRadius * SnapRadius)
                {
                    if (dInt < ClosestDist)
                    {
                        ClosestDist = dInt;
                        ClosestIndex = j;
                    }
                }
            }

            if (ClosestIndex >= 0)
            {
                fromPosition = SubdivNodes[ClosestIndex].Position;
            }
            else
            {
                // If not, we snap to a route.
                ClosestDist = float.MaxValue;
                float lambda = 0f;
                // Only when no node is close enough is the start snapped to the nearest point on
                // the nearest route within SnapRadius.
                for (int j = 0; j <= Count - 1; j++)
                {
                    dInt = Distances.PointToLineSegmentDistanceSquared2D(fromPosition, this[j].fromPosition, this[j].toPosition, out lambda);
                    if (dInt < SnapRadius * SnapRadius)
                    {
                        if (dInt < ClosestDist)
                        {
                            ClosestDist = dInt;
                            fromLambda = lambda;
                            ClosestIndex = j;
                        }
                    }
                }

                if (ClosestIndex >= 0)
                {
                    // fromLambda is the parameter along route j that
                    // PointToLineSegmentDistanceSquared2D returns, and the start is moved to that
                    // point. For example, a parameter of 0.25 on a route from (0,0) to (8,0) gives
                    // (2,0).
                    fromPosition = Vector3.Add(this[ClosestIndex].fromPosition,
                        Vector3.Multiply(Vector3.Subtract(this[ClosestIndex].toPosition, this[ClosestIndex].fromPosition), fromLambda));
                }
            }

            // Do snap to node/route for to position
            ClosestIndex = -1;
            ClosestDist = float.MaxValue;
            for (int j = 0; j <= SubdivNodes.Count - 1; j++)
            {
                dInt = Distances.LengthSquared2D(Vector3.Subtract(toPosition, SubdivNodes[j].Position));
                if (dInt < SnapRadius * SnapRadius)
                {
                    if (dInt < ClosestDist)
                    {
                        ClosestDist = dInt;
                        ClosestIndex = j;
                    }
                }
            }

            if (ClosestIndex >= 0)
            {
                toPosition = SubdivNodes[ClosestIndex].Position;
            }
            else
            {
                ClosestDist = float.MaxValue;
                float lambda = 0f;
                for (int j = 0; j <= Count - 1; j++)
                {
                    dInt = Distances.PointToLineSegmentDistanceSquared2D(toPosition, this[j].fromPosition, this[j].toPosition, out lambda);
                    if (dInt < SnapRadius * SnapRadius)
                    {
                        if (dInt < ClosestDist)
                        {
                            ClosestDist = dInt;
                            toLambda = lambda;
                            ClosestIndex = j;
                        }
                    }
                }

                if (ClosestIndex >= 0)
                {
                    toPosition = Vector3.Add(this[ClosestIndex].fromPosition,
                        Vector3.Multiply(Vector3.Subtract(this[ClosestIndex].toPosition, this[ClosestIndex].fromPosition), toLambda));
                }
            }

            // Snapping may have taken the height of a node or route, so both ends return to the
            // drawn heights.
            fromPosition.Z = fromPositionDrawn.Z;
            toPosition.Z = toPositionDrawn.Z;

            // add intersecting subdivs
            for (int i = 0; i <= LastSrIndex; i++)
            {
                sr = this[i];
                // IntersectionIsWithinLines reports whether the crossing lies on both segments;
                // only then is it used.
                IntersectionPoint = Intersections.GetIntervalIntersection(fromPosition, toPosition, sr.fromPosition, sr.toPosition, out IntersectionIsWithinLines);
                if (IntersectionIsWithinLines)
                {
                    // The crossing point takes the new segment's start height.
                    IntersectionPoint = new Vector3(IntersectionPoint.X, IntersectionPoint.Y, fromPosition.Z);

                    // Despite the Sq in the names, these are plain distances (square root taken)
                    // and are compared with the unsquared SnapRadius.
                    dFromIntSq = (float)Math.Sqrt((IntersectionPoint.X - sr.fromPosition.X) * (IntersectionPoint.X - sr.fromPosition.X) +
                        (IntersectionPoint.Y - sr.fromPosition.Y) * (IntersectionPoint.Y - sr.fromPosition.Y));

                    dToIntSq = (float)Math.Sqrt((IntersectionPoint.X - sr.toPosition.X) * (IntersectionPoint.X - sr.toPosition.X) +
                        (IntersectionPoint.Y - sr.toPosition.Y) * (IntersectionPoint.Y - sr.toPosition.Y));

                    // if intersection is close to either end of the route, then use that in the node
                    if (dFromIntSq < dToIntSq && dFromIntSq < SnapRadius)
                    {
                        // if the intersection is too close to an existing SubdivNode
                        // Just use the existing node (ADD TO INTERSECTED NODES)
                        IntersectedNodeIDs[NumIntersections] = sr.fromSubdivNodeID;
                        // The stored value is the squared 2D distance from the new segment's
                        // start. It is used only to order nodes along the new line.
                        DistanceToIntersection[NumIntersections] = Distances.LengthSquared2D(Vector3.Subtract(sr.fromPosition, fromPosition));
                        NumIntersections++;
                    }
                    else if (dFromIntSq > dToIntSq && dToIntSq < SnapRadius)
                    {
                        // if the intersection is too close to an existing SubdivNode
                        // use toNode (ADD TO INTERSECTED NODES)
                        IntersectedNodeIDs[NumIntersections] = sr.toSubdivNodeID;
                        DistanceToIntersection[NumIntersections] = Distances.LengthSquared2D(Vector3.Subtract(sr.toPosition, fromPosition));
                        NumIntersections++;
                    }
                    else
                    {
                        // add the new node
                        snr = new SubdivNode();
                        // Reached when the crossing is not within SnapRadius of the nearer route
                        // end. Equal end distances also land here.
                        snr.ID = SubdivNodes.NewNodeID();
                        snr.Position = IntersectionPoint;
                        snr.isPerimeterCustom = sr.isPerimeter;                                     // IMPORTANT! New node stomps on subdivided route!
                        snID1 = SubdivNodes.AddNode(snr);                    // add the node to the collection

                        // split the route
                        // add new route
                        sr2 = new SubdivRoute();
                        // sr2 copies sr's data and runs from the crossing to sr's old end, and sr
                        // is cut back to the crossing. Route (0,0)-(10,0) crossed at (4,0) becomes
                        // (0,0)-(4,0) and (4,0)-(10,0).
                        SubdivRoute.Copy(sr, sr2);

                        sr2.ID = this.NewRouteID();
                        sr2.fromPosition = IntersectionPoint;
                        sr2.fromSubdivNodeID = snID1;
                        sr2.toPosition = sr.toPosition;
                        sr2.toSubdivNodeID = sr.toSubdivNodeID;
                        this.AddRoute(sr2);
                        // sr2 was appended at the end of the list, so raising the bound makes this
                        // loop visit it too.
                        LastSrIndex++;

                        // modify old route
                        sr.toPosition = IntersectionPoint;
                        sr.toSubdivNodeID = snID1;

                        //add to intersected nodes
                        IntersectedNodeIDs[NumIntersections] = snID1;
                        DistanceToIntersection[NumIntersections] = Distances.LengthSquared2D(Vector3.Subtract(IntersectionPoint, fromPosition));
                        NumIntersections++;
                    }
                }

                /*
                 * Check if the projection onto the line lies on the endpoints
                 Add those
                 *
                 */
                // try to snap the ends of the polylines to the sides and route ends
                dFromIntSq = Distances.PointToLineDistance2D(sr.fromPosition, fromPosition, lineAB, out fromLambda);
                // Projects both ends of the route, which may have just been cut, onto the new line
                // through fromPosition along lineAB.
                dToIntSq = Distances.PointToLineDistance2D(sr.toPosition, fromPosition, lineAB, out toLambda);

                // An endpoint is recorded when its projection parameter lies on the segment, with
                // 0.00001 slack, and it is less than SnapRadius from the line.
                if (fromLambda >= -0.00001 && fromLambda < 1.00001 && dFromIntSq < SnapRadius)
                {
                    IntersectedNodeIDs[NumIntersections] = sr.fromSubdivNodeID;
                    DistanceToIntersection[NumIntersections] = Distances.LengthSquared2D(Vector3.Subtract(sr.fromPosition, fromPosition));
                    NumIntersections++;
                }

                if (toLambda > -0.00001 && toLambda < 1.00001 && dToIntSq < SnapRadius)
                {
                    IntersectedNodeIDs[NumIntersections] = sr.toSubdivNodeID;
                    DistanceToIntersection[NumIntersections] = Distances.LengthSquared2D(Vector3.Subtract(sr.toPosition, fromPosition));
                    NumIntersections++;
                }
            }

            // Reset to hold the best squared distances for the end-node search below.
            dFromIntSq = float.MaxValue;
            dToIntSq = float.MaxValue;

            // try to snap to ends of other subprimatives in block.
            for (int i = 0; i <= SubdivNodes.Count - 1; i++)
            {
                // Finds the nearest node within SnapRadius of each snapped end. Nodes created at
                // crossings above are candidates too.
                dInt = (SubdivNodes[i].Position.X - fromPosition.X) * (SubdivNodes[i].Position.X - fromPosition.X) +
                    (SubdivNodes[i].Position.Y - fromPosition.Y) * (SubdivNodes[i].Position.Y - fromPosition.Y);
                if (dInt < SnapRadius * SnapRadius && dInt < dFromIntSq)
                {
                    snrFrom = SubdivNodes[i];
                    dFromIntSq = dInt;
                }
                dInt = (SubdivNodes[i].Position.X - toPosition.X) * (SubdivNodes[i].Position.X - toPosition.X) +
                    (SubdivNodes[i].Position.Y - toPosition.Y) * (SubdivNodes[i].Position.Y - toPosition.Y);
                if (dInt < SnapRadius * SnapRadius && dInt < dToIntSq)
                {
                    snrTo = SubdivNodes[i];
                    dToIntSq = dInt;
                }
            }

            // do we add the new nodes?
            if (snrFrom == null)
            {
                // AddNode(Vector3) returns the new node's ID, which is then turned back into the
                // node.
                snrFrom = SubdivNodes.GetNodeFromID(SubdivNodes.AddNode(fromPosition));
            }

            if (snrTo == null)
            {
                snrTo = SubdivNodes.GetNodeFromID(SubdivNodes.AddNode(toPosition));
            }

            FromNodeID = snrFrom.ID;
            ToNodeID = snrTo.ID;

            // split overlapping parallel lines at the nodes created
            for (int i = 0; i <= LastSrIndex; i++)
            {
                sr = this[i];
                // Three parallel tests: the route and the new line are parallel, the vectors
                // joining matching ends are parallel, and the offset between the two starts lies
                // along the new line. Together they select routes collinear with the new segment.
                if (Intersections.isParallel2D(lineAB, Vector3.Subtract(sr.toPosition, sr.fromPosition)) &&
                    Intersections.isParallel2D(Vector3.Subtract(sr.toPosition, toPosition), Vector3.Subtract(sr.fromPosition, fromPosition)) &&
                    Intersections.isParallel2D(lineAB, Vector3.Subtract(sr.fromPosition, fromPosition)))
                {
                    // An end counts as between only if it passes the PointWithinCircle2D test on
                    // the route's endpoints and is more than SnapRadius (squared plus 0.00001)
                    // from both route ends.
                    bool fromPositionIsBetween = Distances.PointWithinCircle2D(fromPosition, sr.fromPosition, sr.toPosition) &&
                        (Distances.LengthSquared2D(Vector3.Subtract(fromPosition, sr.fromPosition)) > SnapRadius * SnapRadius + 0.00001) &&
                        (Distances.LengthSquared2D(Vector3.Subtract(fromPosition, sr.toPosition)) > SnapRadius * SnapRadius + 0.00001);
                    bool toPositionIsBetween = Distances.PointWithinCircle2D(toPosition, sr.fromPosition, sr.toPosition) &&
                        (Distances.LengthSquared2D(Vector3.Subtract(toPosition, sr.fromPosition)) > SnapRadius * SnapRadius + 0.00001) &&
                        (Distances.LengthSquared2D(Vector3.Subtract(toPosition, sr.toPosition)) > SnapRadius * SnapRadius + 0.00001);

                    // Only the start falls inside this route, so the route is cut at snrFrom and
                    // the far part keeps the old end.
                    if (fromPositionIsBetween && !toPositionIsBetween)
                    {
                        // split the route into two
                        // add the far bit
                        sr2 = new SubdivRoute();
                        SubdivRoute.Copy(sr, sr2);
                        sr2.ID = NewRouteID();
                        sr2.fromPosition = snrFrom.Position;
                        sr2.fromSubdivNodeID = snrFrom.ID;
                        sr2.toPosition = sr.toPosition;
                        sr2.toSubdivNodeID = sr.toSubdivNodeID;
                        AddRoute(sr2);

                        // modify the near bit
                        sr.toPosition = snrFrom.Position;
                        sr.toSubdivNodeID = snrFrom.ID;
                    }
                    // Only the end falls inside, so the route is cut at snrTo instead.
                    if (!fromPositionIsBetween && toPositionIsBetween)
                    {
                        // split the route into two
                        // add the far bit
                        sr2 = new SubdivRoute();
                        SubdivRoute.Copy(sr, sr2);
                        sr2.ID = NewRouteID();
                        sr2.fromPosition = snrTo.Position;
                        sr2.fromSubdivNodeID = snrTo.ID;
                        sr2.toPosition = sr.toPosition;
                        sr2.toSubdivNodeID = sr.toSubdivNodeID;
                        AddRoute(sr2);

                        // modify the near bit
                        sr.toPosition = snrTo.Position;
                        sr.toSubdivNodeID = snrTo.ID;
                    }
                    // Both ends fall inside. Route (0,0)-(10,0) with a new segment (3,0)-(7,0)
                    // becomes 0→3, 3→7 and 7→10.
                    if (fromPositionIsBetween && toPositionIsBetween)
                    {
                        // split the route into three
                        // middle section
                        sr2 = new SubdivRoute();
                        SubdivRoute.Copy(sr, sr2);
                        sr2.ID = NewRouteID();
                        sr2.fromPosition = snrFrom.Position;
                        sr2.fromSubdivNodeID = snrFrom.ID;
                        sr2.toPosition = snrTo.Position;
                        sr2.toSubdivNodeID = snrTo.ID;
                        AddRoute(sr2);

                        // add the far bit
                        sr2 = new SubdivRoute();
                        SubdivRoute.Copy(sr, sr2);
                        // Chooses which new node bounds the far part by which end is nearer the
                        // route's start.
                        if (Distances.LengthSquared2D(Vector3.Subtract(fromPosition, sr.fromPosition)) < Distances.LengthSquared2D(Vector3.Subtract(toPosition, sr.fromPosition)))
                        {
                            sr2.ID = NewRouteID();
                            sr2.fromPosition = snrTo.Position;
                            sr2.fromSubdivNodeID = snrTo.ID;
                            sr2.toPosition = sr.toPosition;
                            sr2.toSubdivNodeID = sr.toSubdivNodeID;
                            AddRoute(sr2);

                            // modify the near bit
                            sr.toPosition = snrFrom.Position;
                            sr.toSubdivNodeID = snrFrom.ID;
                        }
                        else
                        {
                            sr2.ID = NewRouteID();
                            sr2.fromPosition = snrFrom.Position;
                            sr2.fromSubdivNodeID = snrFrom.ID;
                            sr2.toPosition = sr.toPosition;
                            sr2.toSubdivNodeID = sr.toSubdivNodeID;
                            AddRoute(sr2);

                            // modify the near bit
                            sr.toPosition = snrTo.Position;
                            sr.toSubdivNodeID = snrTo.ID;
                        }
                    }
                }
            }

            // Make a new sorted list without duplicates or nodes with id of the start subdiv.

            float[] newdist = new float[IntersectedNodeIDs.Length];
            // Builds new arrays without the end nodes, which are joined separately, and without
            // repeats; each kept node keeps its first distance. Unused slots stay 0, and the
            // chaining loop stops at the first 0.
            long[] newIDs = new long[IntersectedNodeIDs.Length];
            int ii = 0;
            bool RepeatedNodeID;
            for (int i = 0; i <= NumIntersections - 1; i++)
            {
                if (IntersectedNodeIDs[i] != FromNodeID && IntersectedNodeIDs[i] != ToNodeID)
                {
                    RepeatedNodeID = false;
                    // Check for non repeated node ID
                    for (int j = 0; j <= ii - 1; j++)
                    {
                        if (newIDs[j] == IntersectedNodeIDs[i])
                        {
                            RepeatedNodeID = true;
                        }
                    }

                    if (RepeatedNodeID == false)
                    {
                        newdist[ii] = DistanceToIntersection[i];
                        newIDs[ii] = IntersectedNodeIDs[i];
                        ii = ii + 1;
                    }
                }
            }

            DistanceToIntersection = newdist;
            IntersectedNodeIDs = newIDs;
            NumIntersections = ii;

            // A direct route is added only if no route joins the two end nodes in either direction
            // and the block's two-point PointLiesInside check passes.
            if (NumIntersections == 0)
            {
                // Nothing intersected, so connect the end nodes directly
                if (GetRouteFromNodeID(snrFrom.ID, snrTo.ID) == null && aBlock.PointLiesInside(snrFrom.Position, snrTo.Position))
                {
                    sr = new SubdivRoute();
                    sr.ID = NewRouteID();
                    sr.fromPosition = snrFrom.Position;
                    sr.toPosition = snrTo.Position;
                    sr.fromSubdivNodeID = snrFrom.ID;
                    sr.toSubdivNodeID = snrTo.ID;
                    sr.leftBlockID = leftBlockID;
                    sr.rightBlockID = rightBlockID;
                    AddRoute(sr);
                }
            }
            else
            {
                // Sorts the kept nodes by squared distance from the start. Distances 9, 1, 4 for
                // nodes A, B, C give the order B, C, A, so routes follow the new line.
                Array.Sort(DistanceToIntersection, IntersectedNodeIDs, 0, NumIntersections);

                // Stops at the first ID of 0, which marks the end of the kept entries.
                for (int i = 0; i <= IntersectedNodeIDs.Length - 1; i++)
                {
                    if (IntersectedNodeIDs[i] == Convert.ToInt64(0))
                    {
                        break;
                    }

                    snr = SubdivNodes.GetNodeFromID(IntersectedNodeIDs[i]);

                    // The first node is joined to the start node only when it is more than
                    // SnapRadius² + 0.5 away, no route joins them yet, and both block checks pass.
                    if (i == 0)
                    {
                        // Connect the beginning of the line to the first intersected node
                        if (Distances.LengthSquared2D(Vector3.Subtract(snr.Position, fromPosition)) > (SnapRadius * SnapRadius + 0.5) &&
                            GetRouteFromNodeID(snrFrom.ID, snr.ID) == null && aBlock.PointLiesInside(snrFrom.Position, snr.Position))
                        {
                            sr = new SubdivRoute();
                            sr.ID = NewRouteID();
                            sr.fromSubdivNodeID = snrFrom.ID;
                            sr.fromPosition = snrFrom.Position;
                            sr.toSubdivNodeID = snr.ID;
                            sr.toPosition = snr.Position;
                            sr.leftBlockID = leftBlockID;
                            sr.rightBlockID = rightBlockID;
                            // Besides the two-point check, the midpoint with z = 0 must also lie
                            // inside the block.
                            if (aBlock.PointLiesInside(new Vector3(0.5f * (sr.fromPosition.X + sr.toPosition.X), 0.5f * (sr.fromPosition.Y + sr.toPosition.Y), 0)))
                            {
                                AddRoute(sr);
                            }
                        }
                    }

                    // Connect the intersected nodes together
                    if (IntersectedNodeIDs[i + 1] != 0)
                    {
                        // Consecutive nodes are joined when no route joins them yet and the block
                        // checks pass, including the midpoint check below.
                        if (GetRouteFromNodeID(snr.ID, IntersectedNodeIDs[i + 1]) == null &&
                                aBlock.PointLiesInside(snr.Position, SubdivNodes.GetNodeFromID(IntersectedNodeIDs[i + 1]).Position))
                        {
                            sr = new SubdivRoute();
                            sr.ID = NewRouteID();
                            sr.fromSubdivNodeID = snr.ID;
                            sr.fromPosition = snr.Position;
                            sr.toSubdivNodeID = IntersectedNodeIDs[i + 1];
                            sr.toPosition = SubdivNodes.GetNodeFromID(IntersectedNodeIDs[i + 1]).Position;
                            sr.leftBlockID = leftBlockID;
                            sr.rightBlockID = rightBlockID;
                            if (aBlock.PointLiesInside(new Vector3(0.5f * (sr.fromPosition.X + sr.toPosition.X), 0.5f * (sr.fromPosition.Y + sr.toPosition.Y), 0)))
                            {
                                AddRoute(sr);
                            }
                        }
                    }

                    // The last kept node is joined to the end node under the same distance, block
                    // and no-duplicate tests as the start.
                    if (IntersectedNodeIDs[i + 1] == 0 && Distances.LengthSquared2D(Vector3.Subtract(snr.Position, toPosition)) > SnapRadius * SnapRadius + 0.5
                        && aBlock.PointLiesInside(snr.Position, snrTo.Position) && GetRouteFromNodeID(snr.ID, snrTo.ID) == null)
                    {
                        sr = new SubdivRoute();
                        sr.ID = NewRouteID();
                        sr.fromSubdivNodeID = snr.ID;
                        sr.fromPosition = snr.Position;
                        sr.toSubdivNodeID = snrTo.ID;
                        sr.toPosition = snrTo.Position;
                        sr.leftBlockID = leftBlockID;
                        sr.rightBlockID = rightBlockID;
                        if (aBlock.PointLiesInside(new Vector3(0.5f * (sr.fromPosition.X + sr.toPosition.X),
                            0.5f * (sr.fromPosition.Y + sr.toPosition.Y), 0)))
                        {
                            AddRoute(sr);
                        }
                    }
                }
            }
            // Runs last, so the node collection is checked against the final set of added and
            // split routes.
            SubdivNodes.RemoveUnconnectedNodes(this);
        }

        /// <summary>
        /// Writes nothing for an empty collection. Otherwise each route's own Save output is
        /// wrapped in one SubdivRouteCollection element.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            if (this.Count > 0)
            {
                writer.WriteStartElement("SubdivRouteCollection");
                for (int i = 0; i <= Count - 1; i++)
                {
                    this[i].Save(writer);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Replaces the contents with every SubdivRoute element found under the reader's current
        /// element.
        /// </summary>
        public void Load(XmlReader reader)
        {
            Clear();
            // ReadSubtree confines the loop to the current element, so reading stops at its end.
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "SubdivRoute")
                {
                    SubdivRoute sr = new SubdivRoute();
                    sr.Load(reader);
                    // AddRoute keeps the loaded IDs and raises MaxRouteID, so IDs handed out later
                    // do not repeat them.
                    AddRoute(sr);
                }
            }
        }
    }
}
