/*
 * Holds the network's routes as an ordered list and keeps it consistent as routes are added,
 * split, looked up, coloured and saved. Two sorted key arrays back the lookup methods: one is
 * keyed by route ID and one by the sum of a route's two node IDs. The lookups rebuild them
 * whenever the route count no longer matches the count recorded at the last build. AddNewRoute is
 * the main editing path: it snaps the new route's ends to nearby nodes or routes, splits existing
 * routes where it crosses or overlaps them, creates nodes in the shared node collection, and adds
 * the new route as a chain of pieces between the collected nodes. The colour methods build a
 * deduplicated palette and write palette indices back into routes and sections, and Save and Load
 * write and read the collection as one XML element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using TorraVia.Utils;
using System.Drawing;



namespace TorraVia.DataStructures.Routes
{
    /// <summary>
    /// Items live in CollectionBase's inner list and are read back through the typed indexer. Any
    /// change in count leaves the lookup arrays stale until a lookup rebuilds them, while in-place
    /// edits that keep the count are caught only by the lookups' search-again step.
    /// </summary>
    public class RouteCollectionData : System.Collections.CollectionBase
    {
        /// <summary>
        /// Route IDs sorted ascending, paired position by position with HashIndices, which holds
        /// each ID's index in the list; null when the collection was empty at the last build.
        /// </summary>
        private long[] HashKeys;
        private int[] HashIndices;
        /// <summary>
        /// Number of routes at the last UpdateHashArray; lookups compare it with Count to decide
        /// whether to rebuild.
        /// </summary>
        private int NKeys = 0;
        /// <summary>
        /// Same scheme as HashKeys but keyed by fromNodeID + toNodeID, so a route can be found from
        /// its two nodes given in either order.
        /// </summary>
        private long[] HashKeysNodes;
        private int[] HashIndicesNodes;
        /// <summary>
        /// Count recorded at the last UpdateHashArrayNodes, compared with Count by
        /// GetRouteFromNodeID.
        /// </summary>
        private int NKeysNodes = 0;
        /// <summary>
        /// Rebuilds the ID lookup under a lock on the collection by copying each route's ID with
        /// its list index, then sorting both arrays together by ID so Array.BinarySearch can find
        /// an ID and read its index from the same position. Example: IDs [50, 10, 30] give keys
        /// [10, 30, 50] and indices [1, 2, 0].
        /// </summary>
        public void UpdateHashArray()
        {
            lock (this)
            {
                // An empty collection clears the keys, so the lookups return null or -1 without
                // searching.
                if (this.Count == 0)
                {
                    this.NKeys = 0;
                    this.HashKeys = null;
                    return;
                }

                // New arrays are allocated only when the count has grown past the last recorded
                // count; after a shrink the old, longer arrays are reused.
                if (this.NKeys < this.Count)
                {
                    this.HashKeys = new long[this.Count];
                    this.HashIndices = new int[this.Count];
                }

                for (Int32 i = 0; i <= this.Count - 1; i++)
                {
                    this.HashKeys[i] = this[i].ID;
                    this.HashIndices[i] = i;
                }
                // Slots beyond Count, left over from a larger earlier build, get a fixed filler
                // key so the whole array can still be sorted and searched; their paired indices
                // keep old values and are carried along by the sort.
                for (Int32 i = this.Count; i <= this.HashKeys.Length - 1; i++)
                {
                    this.HashKeys[i] = -2414;
                }

                this.NKeys = this.Count;
                // Array.Sort with a second array reorders HashIndices in step with HashKeys, which
                // keeps each key beside its list index.
                Array.Sort(this.HashKeys, this.HashIndices);
            }
        }
        /// <summary>
        /// Builds the node-pair lookup the same way as UpdateHashArray. The key is a sum, so
        /// different pairs can share it (3 + 7 and 4 + 6 both give 10), which is why
        /// GetRouteFromNodeID checks both node IDs after a hit.
        /// </summary>
        public void UpdateHashArrayNodes()
        {
            lock (this)
            {
                if (this.Count == 0)
                {
                    this.NKeysNodes = 0;
                    this.HashKeysNodes = null;
                    return;
                }

                if (this.NKeysNodes < this.Count)
                {
                    this.HashKeysNodes = new long[this.Count];
                    this.HashIndicesNodes = new int[this.Count];
                }

                for (Int32 i = 0; i <= this.Count - 1; i++)
                {
                    this.HashKeysNodes[i] = this[i].fromNodeID + this[i].toNodeID;
                    this.HashIndicesNodes[i] = i;
                }
                for (Int32 i = this.Count; i <= this.HashKeysNodes.Length - 1; i++)
                {
                    this.HashKeysNodes[i] = -2414;
                }

                this.NKeysNodes = this.Count;
                Array.Sort(this.HashKeysNodes, this.HashIndicesNodes);
            }
        }
        /// <summary>
        /// Builds a palette of tree colours for rendering: index 0 is black and 1 is gray, then
        /// each distinct canopy and trunk colour of tree-carrying sections is appended in
        /// first-seen order, and each such section stores its two palette indices. Example: the
        /// first section with a green canopy and brown trunk gets 2 and 3; a later section with a
        /// green canopy reuses 2.
        /// </summary>
        public Color[] SetColorArray()
        {
            ArrayList lstColors = new ArrayList();

            lstColors.Add(Color.Black); //This becomes array item 0.
            lstColors.Add(Color.Gray); //This becomes array item 1.

            for (int i = 0; i <= this.Count - 1; i++)
            {
                for (int j = 0; j <= this[i].Count - 1; j++)
                {
                    if (this[i][j].TreesEnabled)
                    {
                        // Only pavement, reservation and shared sections carry trees; other
                        // section types keep whatever indices they had before.
                        if (this[i][j].Type == RouteSectionData.RouteSectionType.Pavement || 
                            this[i][j].Type == RouteSectionData.RouteSectionType.Reservation ||
                            this[i][j].Type == RouteSectionData.RouteSectionType.Shared)
                        {
                            this[i][j].iColorIndexCanopy = this.AddColorToArrayList(lstColors, this[i][j].TreesCanopyColor);
                            this[i][j].iColorIndexTrunk = this.AddColorToArrayList(lstColors, this[i][j].TreesTrunkColor);
                        }
                    }
                }
            }

            // The ArrayList is copied into a typed array whose order matches the indices already
            // written into the sections.
            Color[] colortemp = new Color[lstColors.Count];

            for (int i = 0; i <= lstColors.Count - 1; i++)
            {
                colortemp[i] = (Color)lstColors[i];
            }

            return colortemp;
        }

        /// <summary>
        /// Returns the index of color in the list, appending it first if absent. The search is
        /// linear and uses Color's == operator, so two colours share an entry only when that
        /// operator calls them equal.
        /// </summary>
        private int AddColorToArrayList(ArrayList ColorArray, Color color)
        {
            for (int i = 0; i <= ColorArray.Count - 1; i++)
            {
                if ((Color)ColorArray[i] == color)
                {
                    return i;
                }
            }
            ColorArray.Add(color);
            return ColorArray.Count - 1;
        }
    
        /// <summary>
        /// Picks the route the view line meets nearest to ViewPosition and returns its index, or -1
        /// with MinDistanceToRoute set to float.MaxValue when none qualifies. Routes with sections
        /// are tested against a plane through their edges, and routes without sections by the
        /// distance from the line to their centreline.
        /// </summary>
        public int ClosestRouteIndex(float ToleranceBoundaryRoute, SharpDX.Vector3 ViewPosition, SharpDX.Vector3 ViewLineDirection, out float MinDistanceToRoute)
        {
            SharpDX.Vector3 vi = new SharpDX.Vector3();
            // Second point on the view line, one direction vector ahead of ViewPosition, as the
            // plane intersection takes two points rather than a direction.
            SharpDX.Vector3 vii = SharpDX.Vector3.Add(ViewPosition, ViewLineDirection);

            float am = 0, ars = 0, at = 0, azs = 0;
            bool flag = false;
            SharpDX.Vector3 dclosest = new SharpDX.Vector3();

            int idxmin = -1;
            // Squared distances are compared throughout; the square root is taken once, on the
            // winner, at the end.
            float distmin = float.MaxValue;
            for (int i = 0; i <= this.Count - 1; i++)
            {
                // Any exception while testing a route is swallowed, so that route is skipped and
                // the search goes on with the next one.
                try
                {
                    if (this[i].Count > 0)
                    {
                        // The plane passes through the from and to points shifted half the route
                        // width along TransverseUnitVector, and through the from point shifted the
                        // other way, so it spans the route's full width. A hit counts only when
                        // am, ars and at are positive, ars and at are below 1, and flag is false.
                        vi = Utils.Intersections.LinePlaneIntersection(ViewPosition, vii, SharpDX.Vector3.Add(this[i].fromPosition, SharpDX.Vector3.Multiply(this[i].TransverseUnitVector, 0.5f * this[i].Width)), SharpDX.Vector3.Add(this[i].toPosition, SharpDX.Vector3.Multiply(this[i].TransverseUnitVector, 0.5f * this[i].Width)), SharpDX.Vector3.Add(this[i].fromPosition, SharpDX.Vector3.Multiply(this[i].TransverseUnitVector, -0.5f * this[i].Width)), out am, out ars, out at, out flag);
                        float dist = SharpDX.Vector3.DistanceSquared(vi, ViewPosition);

                        //Collect the minimum distance only if the intersection is within the errors and the boundaries of the route.
                        if (am > 0 && ars > 0 && at > 0 && ars < 1 && at < 1 && dist < distmin && !flag)
                        {
                            distmin = dist;
                            idxmin = i;
                        }
                    }
                    else //Test distance to a route with no road cross-section with the "ToleranceBoundaryRoute"
                    {
                        // Both centreline ends are raised 0.5 along Z before the test. The route
                        // counts only when the line-to-segment distance is under
                        // ToleranceBoundaryRoute and azs is positive.
                        if (Utils.Distances.LineToLineSectionDistance(ViewPosition, ViewLineDirection, out azs, out vi, SharpDX.Vector3.Add(this[i].fromPosition, new SharpDX.Vector3(0, 0, 0.5f)), SharpDX.Vector3.Add(this[i].toPosition, new SharpDX.Vector3(0, 0, 0.5f)), out dclosest) < ToleranceBoundaryRoute && azs > 0)
                        {

                            float dist = SharpDX.Vector3.DistanceSquared(vi, ViewPosition);

                            //Collect the minimum distance only if the intersection is within the errors and the boundaries of the route.
                            if (dist < distmin)
                            {
                                distmin = dist;
                                idxmin = i;
                            }
                        }
                    }
                }
                catch { }
            }

            if (idxmin >= 0)
                MinDistanceToRoute = (float)Math.Sqrt(distmin);
            else
                MinDistanceToRoute = float.MaxValue;

            return idxmin;
        }

        /// <summary>
        /// Turns the corners at a node where exactly two routes meet into radiused corners sized
        /// from CentrelineRadius; with any other number of routes at the node nothing changes. The
        /// outside radius is the centreline radius plus or minus half the route width, and the curb
        /// radius is moved back by the width of an edge section.
        /// </summary>
        public void SetCentrelineRadius(long NodeID, TorraVia.DataStructures.Nodes.NodeCollectionData Nodes, float CentrelineRadius)
        {
            //Because at the moment we only have a single centreline curvature, we can only apply it to nodes with two routes that are limited to one route section each.
            int nRoutes = 0;
            long ID = -1;

            //First we check that there are exactly two routes at this node.
            float RadiusC = CentrelineRadius;
            ID = -1;
            // Counts routes with either end at NodeID; only a count of two lets the corner update
            // run.
            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (this[i].fromNodeID == NodeID || this[i].toNodeID == NodeID)
                {
                    if (ID == -1)
                        ID = this[i].ID;
                    else
                        ID = this[i].ID;

                    nRoutes++;
                }
            }
            if (nRoutes == 2)
            {

                //Now we have the two routes at the node selected.
                //We then set the outside radius the way they currently appear.
                for (int i = 0; i <= this.Count - 1; i++)
                {
                    if (this[i].fromNodeID == NodeID)
                    {

                        // Width is refreshed before it feeds the radius formulas below.
                        this[i].SetWidthHeight();

                        if (this[i].CornerLeftFrom != null)
                        {
                            if (this[i].Count > 0)
                            {
                                this[i].CornerLeftFrom.CurbType = DataStructures.Corners.CornerData.CornerType.Radiused;
                                this[i].CornerLeftFrom.OutsideType = DataStructures.Corners.CornerData.CornerType.Radiused;

                                // When AngleRH exceeds pi the radii are widened by half the route
                                // width, otherwise narrowed. Example: RadiusC 30, route Width 10
                                // and first section width 3 give outside 35 and curb 32; in the
                                // other case they give outside 25 and curb 28.
                                if (this[i].CornerLeftFrom.AngleRH > Math.PI)
                                {
                                    this[i].CornerLeftFrom.OutsideRadiusInput = RadiusC + this[i].Width * 0.5f;
                                    this[i].CornerLeftFrom.CurbRadiusInput = RadiusC + this[i].Width * 0.5f - this[i][0].Width;
                                }
                                else
                                {
                                    this[i].CornerLeftFrom.OutsideRadiusInput = RadiusC - this[i].Width * 0.5f;
                                    this[i].CornerLeftFrom.CurbRadiusInput = RadiusC - this[i].Width * 0.5f + this[i][0].Width;
                                }
                            }
                        }

                        if (this[i].CornerRightFrom != null)
                        {
                            if (this[i].Count > 0)
                            {
                                this[i].CornerRightFrom.CurbType = DataStructures.Corners.CornerData.CornerType.Radiused;
                                this[i].CornerRightFrom.OutsideType = DataStructures.Corners.CornerData.CornerType.Radiused;



                                // The right corner mirrors the left: the signs are swapped for the
                                // same AngleRH test, and the last section's width is used instead
                                // of the first's.
                                if (this[i].CornerRightFrom.AngleRH > Math.PI)
                                {
                                    this[i].CornerRightFrom.OutsideRadiusInput = RadiusC - this[i].Width * 0.5f;
                                    this[i].CornerRightFrom.CurbRadiusInput = RadiusC - this[i].Width * 0.5f + this[i][this[i].Count - 1].Width;
                                }
                                else
                                {
                                    this[i].CornerRightFrom.OutsideRadiusInput = RadiusC + this[i].Width * 0.5f;
                                    this[i].CornerRightFrom.CurbRadiusInput = RadiusC + this[i].Width * 0.5f - this[i][this[i].Count - 1].Width;
                                }
                            }
                        }
                    }
                    // Like the from end, the to end checks Count > 0 before indexing
                    // this[i][0], and writes a provisional radius of 20 that the branch below
                    // always overwrites.
                    if (this[i].toNodeID == NodeID)
                    {


                        // No SetWidthHeight call is made on this path, so Width is the value last
                        // set on the route.
                        if (this[i].CornerLeftTo != null && this[i].Count > 0)
                        {
                            this[i].CornerLeftTo.CurbType = DataStructures.Corners.CornerData.CornerType.Radiused;
                            this[i].CornerLeftTo.CurbRadiusInput = 20;
                            this[i].CornerLeftTo.OutsideType = DataStructures.Corners.CornerData.CornerType.Radiused;
                            this[i].CornerLeftTo.OutsideRadiusInput = 20;

                            if (this[i].CornerLeftTo.AngleRH > Math.PI)
                            {
                                this[i].CornerLeftTo.OutsideRadiusInput = RadiusC + this[i].Width * 0.5f;
                                this[i].CornerLeftTo.CurbRadiusInput = RadiusC + this[i].Width * 0.5f - this[i][0].Width;
                            }
                            else
                            {
                                this[i].CornerLeftTo.OutsideRadiusInput = RadiusC - this[i].Width * 0.5f;
                                this[i].CornerLeftTo.CurbRadiusInput = RadiusC - this[i].Width * 0.5f + this[i][0].Width;
                            }
                        }

                        if (this[i].CornerRightTo != null && this[i].Count > 0)
                        {
                            this[i].CornerRightTo.CurbType = DataStructures.Corners.CornerData.CornerType.Radiused;
                            this[i].CornerRightTo.CurbRadiusInput = 20;
                            this[i].CornerRightTo.OutsideType = DataStructures.Corners.CornerData.CornerType.Radiused;
                            this[i].CornerRightTo.OutsideRadiusInput = 20;

                            if (this[i].CornerRightTo.AngleRH > Math.PI)
                            {
                                this[i].CornerRightTo.OutsideRadiusInput = RadiusC - this[i].Width * 0.5f;
                                this[i].CornerRightTo.CurbRadiusInput = RadiusC - this[i].Width * 0.5f + this[i][this[i].Count - 1].Width;
                            }
                            else
                            {
                                this[i].CornerRightTo.OutsideRadiusInput = RadiusC + this[i].Width * 0.5f;
                                this[i].CornerRightTo.CurbRadiusInput = RadiusC + this[i].Width * 0.5f - this[i][this[i].Count - 1].Width;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload with no offset and with the chosen end node IDs discarded.
        /// </summary>
        public void AddNewRoute(RouteData NewRoute, TorraVia.DataStructures.Nodes.NodeCollectionData NodeCollection, double SnapRadius)
        {
            AddNewRoute(NewRoute, NodeCollection, SnapRadius, out _, out _);
        }
        /// <summary>
        /// Convenience overload with a zero offset.
        /// </summary>
        public void AddNewRoute(RouteData NewRoute, TorraVia.DataStructures.Nodes.NodeCollectionData NodeCollection, double SnapRadius, out long fromNodeID, out long toNodeID)
        {
            AddNewRoute(NewRoute, NodeCollection, new SharpDX.Vector3(0, 0, 0), SnapRadius, out fromNodeID, out toNodeID);
        }
        /// <summary>
        /// Convenience overload that applies Offset and discards the chosen end node IDs.
        /// </summary>
        public void AddNewRoute(RouteData NewRoute, TorraVia.DataStructures.Nodes.NodeCollectionData NodeCollection, SharpDX.Vector3 Offset, double SnapRadius)
        {
            AddNewRoute(NewRoute, NodeCollection, Offset, SnapRadius, out _, out _);
        }
        /// <summary>
        /// Adds NewRoute, shifted by Offset, to the network. It snaps both ends to nodes or routes
        /// within SnapRadius, splits every existing route it crosses, and splits routes it overlaps
        /// along the same line. It then adds copies of NewRoute between consecutive nodes along its
        /// length. fromNodeID and toNodeID return the end nodes used, or -1 when the route is too
        /// short to add.
        /// </summary>
        public void AddNewRoute(RouteData NewRoute, TorraVia.DataStructures.Nodes.NodeCollectionData NodeCollection, SharpDX.Vector3 Offset, double SnapRadius, out long fromNodeID, out long toNodeID)
        {
            toNodeID = fromNodeID = -1;
            SharpDX.Vector3 fromPos = SharpDX.Vector3.Add(Offset, NewRoute.fromPosition);
            SharpDX.Vector3 toPos = SharpDX.Vector3.Add(Offset, NewRoute.toPosition);
            SharpDX.Vector3 NewVector = SharpDX.Vector3.Subtract(toPos, fromPos);

            // Routes shorter in plan than SnapRadius are rejected before anything changes; both
            // sides are squared, so SnapRadius 2 rejects any plan length under 2.
            if (Distances.LengthSquared2D(NewVector) < SnapRadius * SnapRadius)
                return;

            TorraVia.DataStructures.Nodes.NodeData _node;

            TorraVia.DataStructures.Nodes.NodeData fromNode = null;
            TorraVia.DataStructures.Nodes.NodeData toNode = null;

            long _nodeID;
            RouteData _route;
            RouteData _route2;
            // Nodes met along the new route and their squared distances from fromPos; the arrays
            // are sized for 1000 entries.
            long[] intnodes = new long[1000];
            float[] intnodesdist = new float[1000];
            int ninttemp = 0;
            SharpDX.Vector3 vInt;

            float distanceSquared, distToFrom, distToTo, lineParameter = 0;
            float lineparamfrom = 0;
            float lineparamto;
            float lineParameter1 = 0;
            int nInts = 0;
            // Last route index to test; it grows as routes are split, so the new pieces are tested
            // too.
            int nRouteIterations = this.Count - 1;
            bool isParallel;
            bool bIntersect = false;

            //This bit of code is added to allow backward compatibility to 3.1.2 . Routes created in 3.1.2 will have 
            //their route ID set as -1, and this will cause a problem with splitting. For this reason we fix the Parent
            //Route ID from its current valuie (-1) to its own itself.
            for (int i = 0; i <this.Count; i++)
            {
                if (this[i].ParentRouteID == -1)
                    this[i].ParentRouteID = this[i].ID; 
            }



            //First we snap the ends of the route to any existing route...
            //Check if the 'from' is any existing node or lies on a id
            float distsq = float.MaxValue;
            int snapIndex = -1;
            // The nearest node within SnapRadius in plan wins; Z plays no part in the distance.
            for (int i = 0; i < NodeCollection.Count; i++)
            {
                distanceSquared = Distances.LengthSquared2D(SharpDX.Vector3.Subtract(fromPos, NodeCollection[i].Position));
                if (distanceSquared < SnapRadius * SnapRadius && distanceSquared < distsq)
                {
                    snapIndex = i;
                    distsq = distanceSquared;
                }
            }
            
            if (snapIndex >= 0)
            {
                // Taking the node's exact position lets the later end-node search find this same
                // node again.
                fromPos = NodeCollection[snapIndex].Position;
            }
            else //if none of the nodes is within snap distance then try route snapping
            {
                distsq = float.MaxValue;

                for (int i = 0; i <= this.Count - 1; i++)
                {
                    // lineparamfrom is the fractional position of the closest point along the
                    // segment, used below to place the snapped end.
                    distanceSquared = Distances.PointToLineSegmentDistanceSquared2D(fromPos, this[i].fromPosition, this[i].toPosition, out lineparamfrom); //This should be the most efficient for uniform grids of points.

                    if (distanceSquared < SnapRadius * SnapRadius && distanceSquared < distsq)
                    {
                        lineParameter = lineparamfrom;
                        snapIndex = i;
                        distsq = distanceSquared;
                    }
                }

                if (snapIndex >= 0)
                {
                    // The end moves to fromPosition + t(toPosition - fromPosition), which
                    // interpolates Z along the route as well. Example: a route from (0,0,0) to
                    // (10,0,2) with t 0.4 gives (4,0,0.8).
                    fromPos = SharpDX.Vector3.Add(this[snapIndex].fromPosition, SharpDX.Vector3.Multiply(SharpDX.Vector3.Subtract(this[snapIndex].toPosition, this[snapIndex].fromPosition), lineParameter));
                }
            }

            //Check if the 'to' is any existing node or lies on a route
            snapIndex = -1;
            // The to end repeats the node-then-route snap used for the from end.
            distsq = float.MaxValue;

            for (int i = 0; i <= NodeCollection.Count - 1; i++)
            {
                distanceSquared = Distances.LengthSquared2D(SharpDX.Vector3.Subtract(toPos, NodeCollection[i].Position));
                if (distanceSquared < SnapRadius * SnapRadius && distanceSquared < distsq)
                {
                    snapIndex = i;
                    distsq = distanceSquared;
                }
            }
            if (snapIndex >= 0) { toPos = NodeCollection[snapIndex].Position; }
            else //if none of the nodes is within snap distance then try route snapping
            {
                distsq = float.MaxValue;

                for (int i = 0; i <= this.Count - 1; i++)
                {
                    distanceSquared = Distances.PointToLineSegmentDistanceSquared2D(toPos, this[i].fromPosition, this[i].toPosition, out lineparamfrom); //This should be the most efficient for uniform grids of points.

                    if (distanceSquared < SnapRadius * SnapRadius && distanceSquared < distsq)
                    {
                        lineParameter = lineparamfrom;
                        snapIndex = i;
                        distsq = distanceSquared;
                    }
                }

                if (snapIndex >= 0)
                {
                    toPos = SharpDX.Vector3.Add(this[snapIndex].fromPosition, SharpDX.Vector3.Multiply(SharpDX.Vector3.Subtract(this[snapIndex].toPosition, this[snapIndex].fromPosition), lineParameter));
                }
            }


            //Now test for the intersections the new route has against the others
            //End test is security for the route roling out while iterating that caused infinite loops
            for (int i = 0; i <= nRouteIterations; i++)
            {
                _route = this[i];

                // lineParameter1 is the fractional position along the existing route, used below
                // to interpolate the crossing's height.
                vInt = Intersections.GetIntervalIntersection(
                    fromPos,
                    toPos,
                    _route.fromPosition,
                    _route.toPosition,
                    out bIntersect, out lineParameter1, out lineParameter);

                if (bIntersect) //All possible cases where an intersection anywhere between the ends of the route has been made
                {
                    vInt = new SharpDX.Vector3(vInt.X, vInt.Y, fromPos.Z);
                    // The crossing takes the existing route's height at that point, so a node
                    // placed there sits on the old route.
                    vInt.Z = _route.fromPosition.Z * (1 - lineParameter1) + _route.toPosition.Z * lineParameter1;


                    distToFrom = (float)Math.Sqrt(((vInt.X - _route.fromPosition.X) * (vInt.X - _route.fromPosition.X) + (vInt.Y - _route.fromPosition.Y) * (vInt.Y - _route.fromPosition.Y)));
                    distToTo = (float)Math.Sqrt(((vInt.X - _route.toPosition.X) * (vInt.X - _route.toPosition.X) + (vInt.Y - _route.toPosition.Y) * (vInt.Y - _route.toPosition.Y)));

                    // A crossing within SnapRadius of an end of the existing route reuses that
                    // end's node instead of splitting. When both ends are equally far, neither
                    // branch is taken and the route is split.
                    if (distToFrom < distToTo && distToFrom < SnapRadius)
                    {
                        intnodes[ninttemp] = _route.fromNodeID;
                        intnodesdist[ninttemp] = SharpDX.Vector3.DistanceSquared(_route.fromPosition, fromPos);
                        ninttemp++;
                    }
                    else if (distToFrom > distToTo && distToTo < SnapRadius)
                    {
                        intnodes[ninttemp] = _route.toNodeID;
                        intnodesdist[ninttemp] = SharpDX.Vector3.DistanceSquared(_route.toPosition, fromPos);
                        ninttemp++;
                    }
                    else
                    {
                        // Otherwise the route is split at a new node. Example: an existing route
                        // (0,0)-(10,0) crossed by (5,-5)-(5,5) with SnapRadius 1 becomes
                        // (0,0)-(5,0) plus a copy (5,0)-(10,0), and the new node is recorded with
                        // squared distance 25 from fromPos.
                        _node = new TorraVia.DataStructures.Nodes.NodeData(NodeCollection.NewNodeID(), vInt);
                        _node.GroupID = NewRoute.GroupID;
                        _node.PhaseID = NewRoute.PhaseID;
                        _node.Name = "Node " + NodeCollection.MaxNodeIndex;
                        NodeCollection.MaxNodeIndex++;

                        _nodeID = NodeCollection.AddNode(_node); //This returns the node ID

                        // The copy keeps all the old route's data but gets a new ID, starts at the
                        // new node, keeps the old to end and records the old route as its parent.
                        _route2 = new RouteData(); RouteData.Copy(_route, _route2);
                        _route2.ID = NewRouteID();
                        _route2.fromPosition = vInt;
                        _route2.fromNodeID = _nodeID; //We create the new node from this new point.

                        _route2.toPosition = _route.toPosition; //The new route left to right and right to left references and from and tonode will have the same as the old route.
                        _route2.toNodeID = _route.toNodeID;
                        _route2.ParentRouteID = _route.ID;

                        this.Add(_route2);
                        // The copy was appended at the end, so raising the bound makes this loop
                        // test it as well.
                        nRouteIterations++;

                        // The old route is cut back to end at the new node, so the two pieces
                        // together cover the original length.
                        _route.toPosition = vInt;
                        _route.toNodeID = _nodeID;

                        intnodes[ninttemp] = _nodeID;
                        intnodesdist[ninttemp] = SharpDX.Vector3.DistanceSquared(vInt, fromPos);
                        ninttemp++;
                    }
                }
                // Apart from any crossing, each end of the existing route that lies within
                // SnapRadius of the new line, and between its ends within a small tolerance, is
                // recorded as a node the new route passes through. The same node can be recorded
                // more than once and is deduplicated later.
                distToFrom = Distances.PointToLineDistance(_route.fromPosition, fromPos, NewVector, out lineparamfrom);
                distToTo = Distances.PointToLineDistance(_route.toPosition, fromPos, NewVector, out lineparamto);

                if (lineparamfrom >= -0.00001 && lineparamfrom < 1.00001 && distToFrom < SnapRadius)
                {
                    intnodes[ninttemp] = _route.fromNodeID;
                    intnodesdist[ninttemp] = SharpDX.Vector3.DistanceSquared(_route.fromPosition, fromPos);
                    ninttemp++;
                }
                if (lineparamto > -0.00001 && lineparamto < 1.00001 && distToTo < SnapRadius)
                {
                    intnodes[ninttemp] = _route.toNodeID;
                    intnodesdist[ninttemp] = SharpDX.Vector3.DistanceSquared(_route.toPosition, fromPos);
                    ninttemp++;
                }
            }



            //Now find if a node is within the snap distance. If so, we use that node in the new route creation...
            //Minimum distance to a node...
            float mindistnodefrom = float.MaxValue;
            float mindistnodeto = float.MaxValue;
            double tempdist;

            // After snapping, the nearest node within SnapRadius of each end, measured in plan,
            // becomes that end's node.
            for (int i = 0; i <= NodeCollection.Count - 1; i++)
            {
                tempdist = (NodeCollection[i].Position.X - fromPos.X) * (NodeCollection[i].Position.X - fromPos.X) + (NodeCollection[i].Position.Y - fromPos.Y) * (NodeCollection[i].Position.Y - fromPos.Y);
                if (tempdist < SnapRadius * SnapRadius && tempdist < mindistnodefrom)
                {
                    fromNode = NodeCollection[i];
                    mindistnodefrom = (float)tempdist;
                }

                tempdist = (NodeCollection[i].Position.X - toPos.X) * (NodeCollection[i].Position.X - toPos.X) + (NodeCollection[i].Position.Y - toPos.Y) * (NodeCollection[i].Position.Y - toPos.Y);
                if (tempdist < SnapRadius * SnapRadius && tempdist < mindistnodeto)
                {
                    toNode = NodeCollection[i];
                    mindistnodeto = (float)tempdist;
                }
            }

            //If there was no node that is closer than 'SnapRadius' we create a new node.
            if (fromNode == null)
            {
                // NodeCollection.Add takes the position and returns an ID, which is looked up to
                // get the node object for setting its group and phase.
                fromNode = NodeCollection.GetNodeFromID(NodeCollection.Add(fromPos));
                fromNode.GroupID = NewRoute.GroupID;
                fromNode.PhaseID = NewRoute.PhaseID;
            }
            if (toNode == null)
            {
                toNode = NodeCollection.GetNodeFromID(NodeCollection.Add(toPos));
                toNode.GroupID = NewRoute.GroupID;
                toNode.PhaseID = NewRoute.PhaseID;
            }

            fromNodeID = fromNode.ID;
            toNodeID = toNode.ID;

            //Test for overlapping intersections with existing routes
            for (int i = 0; i <= nRouteIterations; i++)
            {
                // This second pass handles routes lying along the same line, which the crossing
                // test does not split. Routes appended in this pass lie beyond nRouteIterations
                // and are not revisited.
                _route = this[i];

                //We are creating a new route, therefore only need to test overlaps when this new route is parallel with existing route(s).
                isParallel = Intersections.isParallel2D(
                    NewVector,
                    SharpDX.Vector3.Subtract(_route.toPosition, _route.fromPosition));

                // Together, the three parallel tests require the existing route to lie on the same
                // line as the new one, not merely alongside it.
                if (isParallel && Intersections.isParallel2D(SharpDX.Vector3.Subtract(_route.toPosition, toPos), SharpDX.Vector3.Subtract(_route.fromPosition, fromPos)) && Intersections.isParallel2D(NewVector, SharpDX.Vector3.Subtract(_route.fromPosition, fromPos)))
                {
                    lineParameter = Distances.LengthSquared2D(NewVector);

                    // a: the new from end is inside the existing route by PointWithinCircle2D
                    // against its two ends, and farther than SnapRadius from both of them; b is
                    // the same test for the to end.
                    bool a = Distances.PointWithinCircle2D(fromPos, _route.fromPosition, _route.toPosition) &&
                                Distances.LengthSquared2D(SharpDX.Vector3.Subtract(fromPos, _route.fromPosition)) > SnapRadius * SnapRadius + 0.00001 &&
                                Distances.LengthSquared2D(SharpDX.Vector3.Subtract(fromPos, _route.toPosition)) > SnapRadius * SnapRadius + 0.00001;

                    bool b = Distances.PointWithinCircle2D(toPos, _route.fromPosition, _route.toPosition) &&
                                Distances.LengthSquared2D(SharpDX.Vector3.Subtract(toPos, _route.fromPosition)) > SnapRadius * SnapRadius + 0.00001 &&
                                Distances.LengthSquared2D(SharpDX.Vector3.Subtract(toPos, _route.toPosition)) > SnapRadius * SnapRadius + 0.00001;
                    
                    // With only one end inside, the existing route is split at that end's node:
                    // the original keeps the part up to the node and a copy takes the rest.
                    if (a && !b) //From node is within the old route and to node in outside route
                    {
                        _route2 = new RouteData(); 
                        RouteData.Copy(_route, _route2);
                        _route2.ID = NewRouteID();
                        _route2.fromPosition = fromNode.Position;
                        _route2.fromNodeID = fromNode.ID; //We create the new node from this new point.
                        _route2.toPosition = _route.toPosition;
                        _route2.toNodeID = _route.toNodeID;
                        _route2.ParentRouteID = _route.ID;
                        this.Add(_route2);

                        _route.toPosition = fromNode.Position;
                        _route.toNodeID = fromNode.ID;
                    }
                    if (!a && b) //From is on the outside route and to node is within the route
                    {
                        _route2 = new RouteData(); 
                        RouteData.Copy(_route, _route2);
                        _route2.ID = NewRouteID();
                        _route2.fromPosition = toNode.Position;
                        _route2.fromNodeID = toNode.ID;
                        _route2.toPosition = _route.toPosition;
                        _route2.toNodeID = _route.toNodeID;
                        _route2.ParentRouteID = _route.ID;
                        this.Add(_route2);
                        
                        _route.toPosition = toNode.Position;
                        _route.toNodeID = toNode.ID;
                    }
                    // With both ends inside, the existing route is cut into three. Example: for an
                    // existing route (0,0)-(10,0), new route (3,0)-(6,0) and SnapRadius 1, a copy
                    // (3,0)-(6,0) is added; since 3 squared is below 6 squared, a second copy
                    // (6,0)-(10,0) follows, and the original becomes (0,0)-(3,0).
                    if (a && b) //Both between the old route
                    {
                        _route2 = new RouteData(); 
                        RouteData.Copy(_route, _route2);
                        _route2.ID = NewRouteID();
                        _route2.fromPosition = fromNode.Position;
                        _route2.fromNodeID = fromNode.ID;
                        _route2.toPosition = toNode.Position;
                        _route2.toNodeID = toNode.ID;
                        _route2.ParentRouteID = _route.ID;
                        this.Add(_route2);

                        if (Distances.LengthSquared2D(SharpDX.Vector3.Subtract(fromPos, _route.fromPosition)) < Distances.LengthSquared2D(SharpDX.Vector3.Subtract(toPos, _route.fromPosition)))
                        {
                            _route2 = new RouteData(); 
                            RouteData.Copy(_route, _route2);
                            _route2.ID = NewRouteID();
                            _route2.fromPosition = toNode.Position;
                            _route2.fromNodeID = toNode.ID;
                            _route2.toPosition = _route.toPosition;
                            _route2.toNodeID = _route.toNodeID;
                            _route2.ParentRouteID = _route.ID;
                            this.Add(_route2);

                            _route.toPosition = fromNode.Position;
                            _route.toNodeID = fromNode.ID;
                        }
                        else
                        {
                            _route2 = new RouteData(); 
                            RouteData.Copy(_route, _route2);
                            _route2.ID = NewRouteID();
                            _route2.fromPosition = fromNode.Position;
                            _route2.fromNodeID = fromNode.ID;
                            _route2.toPosition = _route.toPosition;
                            _route2.toNodeID = _route.toNodeID;
                            _route2.ParentRouteID = _route.ID;
                            this.Add(_route2);

                            _route.toPosition = toNode.Position;
                            _route.toNodeID = toNode.ID;
                        }

                    }
                }
            }



            // Filters the collected nodes. It drops the two end nodes, which the chain below adds
            // itself, and keeps only the first occurrence of any repeated ID together with its
            // distance.
            float[] tnodedists = new float[intnodes.Length];
            long[] tnodeids = new long[intnodes.Length];
            int newninttemp = 0;
            bool bTemp;
            for (int i = 0; i <= ninttemp - 1; i++)
            {
                if (intnodes[i] != fromNodeID && intnodes[i] != toNodeID)
                {
                    bTemp = false;
                    for (int j = 0; j <= newninttemp - 1; j++)
                    {
                        if (tnodeids[j] == intnodes[i])
                            bTemp = true;
                    }
                    if (bTemp == false)
                    {
                        tnodedists[newninttemp] = intnodesdist[i];
                        tnodeids[newninttemp] = intnodes[i];
                        newninttemp++;
                    }
                }
            }
            intnodesdist = tnodedists;
            intnodes = tnodeids;
            ninttemp = newninttemp;


            //Create routes from the nodes we have collected
            if (ninttemp == 0) //No intersections : simple case
            {   
                //Test if already exists. If so then do not add a new one.

                if (this.GetRouteFromNodeID(fromNode.ID, toNode.ID) == null)
                {
                    // With no nodes in between, one copy of NewRoute joins the two end nodes
                    // unless a route between them already exists in either direction. The copy
                    // gets a fresh ID and takes NewRoute's ID as its parent.
                    _route = this.AddCopy(NewRoute);

                    _route.fromPosition = fromNode.Position;
                    _route.toPosition = toNode.Position;
                    _route.fromNodeID = fromNode.ID;
                    _route.toNodeID = toNode.ID;
                    _route.ParentRouteID = NewRoute.ID;
                }
            }
            else
            {
                // Sorting by squared distance from fromPos puts the nodes in order along the new
                // route. Example: distances [25, 4] with nodes [n1, n2] become [4, 25] and [n2,
                // n1], giving legs from-n2, n2-n1 and n1-to.
                Array.Sort(intnodesdist, intnodes, 0, ninttemp);

                // The arrays were created zero-filled, so entries past ninttemp are zero and the
                // loop stops at the first zero ID.
                for (int i = 0; i <= intnodes.Length - 1; i++)
                {
                    if (intnodes[i] == 0)
                        break;

                    // The first leg from the from node is added only when the first collected node
                    // is farther from fromPos than SnapRadius squared plus 0.5.
                    _node = NodeCollection.GetNodeFromID(intnodes[i]);

                    //Add its own Route
                    if (i == 0 && SharpDX.Vector3.DistanceSquared(_node.Position, fromPos) > SnapRadius * SnapRadius + 0.5)
                    {
                        if (this.GetRouteFromNodeID(fromNode.ID, _node.ID) == null) //Create only if it does not already exist
                        {
                            _route = this.AddCopy(NewRoute);

                            _route.fromNodeID = fromNode.ID;
                            _route.fromPosition = fromNode.Position;
                            _route.toNodeID = _node.ID;
                            _route.toPosition = _node.Position;
                            _route.ParentRouteID = NewRoute.ID;
                        }
                    }
            

                    // Joins this node to the next collected one; like every leg, it is skipped if
                    // a route already joins the pair in either direction.
                    if (intnodes[i + 1] != 0)
                    {
                        if (this.GetRouteFromNodeID(_node.ID, intnodes[i + 1]) == null) //Create only if it does not already exist
                        {
                            _route = this.AddCopy(NewRoute);

                            _route.fromNodeID = _node.ID;
                            _route.fromPosition = _node.Position;
                            _route.toNodeID = intnodes[i + 1];
                            _route.toPosition = NodeCollection.GetNodeFromID(intnodes[i + 1]).Position;
                            _route.ParentRouteID = NewRoute.ID;
                        }
                    }

                    //Add its own Route
                    if (intnodes[i + 1] == 0 && SharpDX.Vector3.DistanceSquared(_node.Position, toPos) > SnapRadius * SnapRadius + 0.5)
                    {
                        // After the last collected node, the final leg to the to node is added
                        // under the same distance margin, measured from toPos.
                        if (this.GetRouteFromNodeID(_node.ID, toNode.ID) == null) //Create only if it does not already exist
                        {
                            _route = this.AddCopy(NewRoute);

                            _route.fromNodeID = _node.ID;
                            _route.fromPosition = _node.Position;
                            _route.toNodeID = toNode.ID;
                            _route.toPosition = toNode.Position;
                            _route.ParentRouteID = NewRoute.ID;
                        }
                    }
                }

            }
        }



        /// <summary>
        /// Hides CollectionBase's untyped enumerator, so foreach over the collection yields
        /// RouteData directly.
        /// </summary>
        public new IEnumerator<RouteData> GetEnumerator() { foreach (RouteData x in List) yield return x; }
        /// <summary>
        /// Typed access to the inner list; reading casts the stored object to RouteData.
        /// </summary>
        public RouteData this[int i]
        {
            get { return (RouteData)this.List[i]; }
            set { this.List[i] = value; }
        }
        public void Add(RouteData aRouteData)
        {
            this.List.Add(aRouteData);
        }
        /// <summary>
        /// Adds a copy of aRouteData under the given ID and returns the copy, so callers edit the
        /// stored object rather than the source. The copy is constructed from the source and then
        /// also passed through RouteData.Copy.
        /// </summary>
        public RouteData AddCopy(RouteData aRouteData, long aID)
        {
            RouteData aNew = new RouteData(aRouteData);
            RouteData.Copy(aRouteData, aNew);
            aNew.ID = aID;
            this.Add(aNew);

            return aNew;

        }
        /// <summary>
        /// Same as the overload above, with a fresh ID taken from NewRouteID.
        /// </summary>
        public RouteData AddCopy(RouteData aRouteData)
        {
            return this.AddCopy(aRouteData, this.NewRouteID());
        }
        public void ClearAll()
        {
            this.Clear();
        }
        /// <summary>
        /// Removes the first list entry that is the same object as aRouteData, compared by
        /// reference; nothing happens when it is absent.
        /// </summary>
        public void RemoveRoute(RouteData aRouteData)
        {
            for(int i =0; i<= this.Count-1; i++)
            {
                if ((object)aRouteData == (object)this[i])
                {
                    this.RemoveAt(i);
                    return;
                }
            }
        }
        /// <summary>
        /// Removes the first route with this ID by a linear scan, without using the sorted lookup;
        /// later duplicates stay.
        /// </summary>
        public void RemoveRoute(long ID)
        {
            for (int i=0; i <= this.Count-1;i++)
            {
                if (ID == this[i].ID)
                {
                    this.RemoveAt(i);
                    return;
                }
            }
        }
        /// <summary>
        /// Builds the palette for route shading and writes indices back, with black at 0, gray at
        /// 1, then distinct colours as first met. In Streetscape mode, only sections whose
        /// AppearanceShading is "Solid" get a section index, and each route end takes its node's
        /// AppearanceColour when the node is found. In every other mode, each route's
        /// statShadingColor is shared by all its sections.
        /// </summary>
        public Color[] SetColorArray(TorraVia.DataStructures.Nodes.NodeCollectionData NodeCollection, Settings.RouteShadingSettingsData.RouteShadingTypes RouteShading)
        {
            ArrayList lstColors = new ArrayList();

            lstColors.Add(Color.Black); //This becomes array item zero.
            lstColors.Add(Color.Gray); //This becomes array item one

            Nodes.NodeData fromNode, toNode;

            if (RouteShading == Settings.RouteShadingSettingsData.RouteShadingTypes.Streetscape)
            {
                for (int i = 0; i < this.Count; i++)
                {
                    for (int j = 0; j < this[i].Count; j++)
                    {
                        if (this[i][j].AppearanceShading == "Solid")
                        {
                            this[i][j].iColorIndex = this.AddColorToArrayList(lstColors, this[i][j].AppearanceColor);
                        }
                    }

                    fromNode = NodeCollection.GetNodeFromID(   this[i].fromNodeID   );
                    toNode = NodeCollection.GetNodeFromID(     this[i].toNodeID     );

                    if (fromNode != null)
                        this[i].iColorIndexFromNode = this.AddColorToArrayList(lstColors, fromNode.AppearanceColour);

                    if (toNode != null)
                        this[i].iColorIndexToNode = this.AddColorToArrayList(lstColors, toNode.AppearanceColour);
                }
            }

            else //We are switching to some form of statistical display
            {
                int iTemp;

                for (int i = 0; i < this.Count; i++)
                {
                    iTemp = this.AddColorToArrayList(lstColors, this[i].statShadingColor);


                    for (int j = 0; j < this[i].Count; j++)
                        this[i][j].iColorIndex = iTemp;

                    // An end whose colour matches the route colour reuses the route's index and
                    // skips the palette search.
                    if (this[i].statShadingColorFromNode != this[i].statShadingColor)
                        this[i].iColorIndexFromNode = this.AddColorToArrayList(lstColors, this[i].statShadingColorFromNode);
                    else
                        this[i].iColorIndexFromNode = iTemp;
                    
                    if (this[i].statShadingColorToNode != this[i].statShadingColor)
                        this[i].iColorIndexToNode = this.AddColorToArrayList(lstColors, this[i].statShadingColorToNode);
                    else
                        this[i].iColorIndexToNode = iTemp;
                }
            }
            Color[] colortemp = new Color[lstColors.Count];

            for (int i = 0; i < lstColors.Count; i++)
            {
                colortemp[i] = (Color)lstColors[i];
            }

            return colortemp;
        }

        /// <summary>
        /// Written as an attribute by Save and restored by Load.
        /// </summary>
        public int MaxRouteIndex = 1;
        /// <summary>
        /// Returns the route's name, suffixed with its occurrence number when earlier routes share
        /// it. Example: three routes all named Main give Main, Main (2) and Main (3) for indices 0,
        /// 1 and 2. A null name becomes an empty string.
        /// </summary>
        public string GetUniqueRouteName(int iRouteIndex)
        {
            int nAppear = 0;
            
            string sResult;
            for (int i = 0; i < iRouteIndex; i++)
            {
                if (this[i].Name == this[iRouteIndex].Name)
                {
                    nAppear++;
                }

            }

            sResult = this[iRouteIndex].Name??"";
            if (nAppear > 0)
            {
                nAppear++;
                sResult = sResult + " (" + nAppear.ToString() +  ")";
            }

            return sResult;
        }

        public bool RouteIDExists(long ID)
        {
            return this.GetRouteFromID(ID) != null;
        }

        /// <summary>
        /// Static, so one counter is shared by every collection in the process and only grows.
        /// </summary>
        static long maxRouteID = 200000000;
        /// <summary>
        /// Advances the shared counter until it reaches an ID not used in this collection, checking
        /// each candidate with GetRouteFromID. Since the counter only grows, an ID once returned is
        /// never returned again by any collection.
        /// </summary>
        public long NewRouteID()
        {
            do
            {
                maxRouteID++;
            }
            while (this.RouteIDExists(maxRouteID));

            return maxRouteID;
        }

        /// <summary>
        /// Looks up a route by ID through the sorted keys, rebuilding them first when the count has
        /// changed. A miss, or a hit whose route no longer carries the ID (for example after IDs
        /// were edited in place), triggers one rebuild and a second search; null is returned if
        /// that also finds nothing.
        /// </summary>
        public RouteData GetRouteFromID(long ID)
        {
            if (this.Count != this.NKeys)
                this.UpdateHashArray();

            if (this.HashKeys != null)
            {
                // Array.BinarySearch returns a negative value when the key is absent.
                int pos = Array.BinarySearch(this.HashKeys, ID);
                if (pos >= 0 && this[this.HashIndices[pos]].ID == ID)
                    return this[this.HashIndices[pos]];


                this.UpdateHashArray();
                pos = Array.BinarySearch(this.HashKeys, ID);
                if (pos >= 0)
                    return this[this.HashIndices[pos]];

                return null;
            }

            return null;
        }
        /// <summary>
        /// Same search and retry as GetRouteFromID, but returns the list index, or -1 when the ID
        /// is not found or the collection is empty.
        /// </summary>
        public int GetRouteIndexFromID(long ID)
        {
            if (this.Count != this.NKeys)
                this.UpdateHashArray();

            if (this.HashKeys != null)
            {
                int pos = Array.BinarySearch(this.HashKeys, ID);
                if (pos >= 0 && this[this.HashIndices[pos]].ID == ID)
                    return this.HashIndices[pos];


                this.UpdateHashArray();
                pos = Array.BinarySearch(this.HashKeys, ID);
                if (pos >= 0)
                    return this.HashIndices[pos];

                return -1;
            }

            return -1;
        }
        /// <summary>
        /// Finds a route joining two nodes in either direction. The sorted sum key narrows the
        /// search, and a hit is accepted only if both node IDs match, since unrelated pairs can
        /// share a sum. After one rebuild and retry, a linear scan over every route settles the
        /// answer.
        /// </summary>
        public RouteData GetRouteFromNodeID(long NodeID1, long NodeID2)
        {
            RouteData routefound = null;
            if (this.Count != this.NKeysNodes)
                this.UpdateHashArrayNodes();

            if (this.HashKeysNodes != null)
            {
                int pos = Array.BinarySearch(this.HashKeysNodes, NodeID1 + NodeID2);
                if (pos >= 0)
                {
                    routefound = this[this.HashIndicesNodes[pos]];

                    if ((routefound.fromNodeID == NodeID1 && routefound.toNodeID == NodeID2) ||
                        (routefound.toNodeID == NodeID1 && routefound.fromNodeID == NodeID2))
                        return routefound;
                }
   

                if (routefound == null)
                {
                    this.UpdateHashArrayNodes();
                    pos = Array.BinarySearch(this.HashKeysNodes, NodeID1 + NodeID2);
                    if (pos >= 0)
                    {
                        routefound = this[this.HashIndicesNodes[pos]];

                        if ((routefound.fromNodeID == NodeID1 && routefound.toNodeID == NodeID2) ||
                            (routefound.toNodeID == NodeID1 && routefound.fromNodeID == NodeID2))
                            return routefound;
                    }
                }
            }
            // Reached whenever the keyed search did not confirm a match, including when the
            // matching sum belonged to another pair, since BinarySearch returns just one of
            // several equal keys.
            foreach (RouteData r in this)
            {
                if ((r.fromNodeID == NodeID1 && r.toNodeID == NodeID2) ||
                        (r.toNodeID == NodeID1 && r.fromNodeID == NodeID2))
                    return r;
            }

            return null;
        }
        /// <summary>
        /// Finds the route between the nodes nearest in plan, within toleranceSQ, to node1 and
        /// node2. It sets isNode1From to whether the route's from end lies within that tolerance of
        /// node1, which tells callers the route's direction relative to the pair.
        /// </summary>
        public RouteData GetRouteFromNodePositions(TorraVia.DataStructures.Nodes.NodeData node1, TorraVia.DataStructures.Nodes.NodeData node2, TorraVia.DataStructures.Nodes.NodeCollectionData nodes, double toleranceSQ, out bool isNode1From)
        {
            //Copes with both needed direction and reverse directions.
            isNode1From = true;
            RouteData routefound = GetRouteFromNodeID(nodes.ClosestNodeIDXY(toleranceSQ, node1.Position), nodes.ClosestNodeIDXY(toleranceSQ, node2.Position));

            if (routefound != null)
            {
                isNode1From = TorraVia.Utils.Distances.LengthSquared2D(SharpDX.Vector3.Subtract(routefound.fromPosition, node1.Position)) < toleranceSQ;
            }

            return routefound;
        }
        /// <summary>
        /// True only when r2 is one of r1's four neighbour references; r2's own references are not
        /// checked, and an unknown ID gives false.
        /// </summary>
        public bool GetCornerExists(long RouteID1, long RouteID2)
        {
            RouteData r1 = this.GetRouteFromID(RouteID1);
            RouteData r2 = this.GetRouteFromID(RouteID2);

            if (r1 == null || r2 == null)
                return false;


            if (r1.fromRouteLeft == r2 || r1.fromRouteRight == r2 || r1.toRouteLeft == r2 || r1.toRouteRight == r2)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Resets every corner linking the two routes from the default node, checking the neighbour
        /// references of both routes in turn; an unknown ID leaves everything unchanged.
        /// </summary>
        public void SetCornerFromDefault(long RouteID1, long RouteID2, Nodes.NodeData DefaultNode)
        {
            RouteData r1 = this.GetRouteFromID(RouteID1);
            RouteData r2 = this.GetRouteFromID(RouteID2);

            if (r1 == null || r2 == null)
                return;

            if (r1.fromRouteLeft == r2)
                r1.CornerLeftFrom.CopyFromDefault(DefaultNode);
            if (r1.fromRouteRight == r2)
                r1.CornerRightFrom.CopyFromDefault(DefaultNode);
            if (r1.toRouteLeft == r2)
                r1.CornerLeftTo.CopyFromDefault(DefaultNode);
            if (r1.toRouteRight == r2)
                r1.CornerRightTo.CopyFromDefault(DefaultNode);

            if (r2.fromRouteLeft == r1)
                r2.CornerLeftFrom.CopyFromDefault(DefaultNode);
            if (r2.fromRouteRight == r1)
                r2.CornerRightFrom.CopyFromDefault(DefaultNode);
            if (r2.toRouteLeft == r1)
                r2.CornerLeftTo.CopyFromDefault(DefaultNode);
            if (r2.toRouteRight == r1)
                r2.CornerRightTo.CopyFromDefault(DefaultNode);

        }

        /// <summary>
        /// Scratch list reused by GetNextAvailableName and cleared at the start of each call.
        /// </summary>
        private List<string> l_NameList = new List<string>();
        /// <summary>
        /// Returns BaseName followed by the smallest number from 1 to 10000 whose name is used
        /// neither here nor in AdditionalCollection, which may be null. Example: with Route 1 and
        /// Route 2 taken, BaseName Route gives Route 3. If all are taken, the last candidate,
        /// numbered 10000, is returned.
        /// </summary>
        public string GetNextAvailableName(string BaseName, RouteCollectionData AdditionalCollection)
        {
            string testname = "";
            l_NameList.Clear();
            for (int i = 0; i < this.Count; i++)
            {
                l_NameList.Add(this[i].Name);
            }
            if(AdditionalCollection != null)
            {
                for (int i = 0; i < AdditionalCollection.Count; i++)
                {
                    l_NameList.Add(AdditionalCollection[i].Name);
                }
            }


            for (int i = 1; i <= 10000; i++)
            {
                testname = BaseName + " " + i.ToString();
                if (!(l_NameList.Contains(testname)))
                    return testname;
            }
            return testname; //We should never get to a situation where we have more than 10,000 new route names to create.
        }
        /// <summary>
        /// Writes one RouteCollectionData element holding MaxRouteIndex as an attribute and each
        /// route's own element in list order; Load reads this layout.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("RouteCollectionData");
            writer.WriteAttributeString("MaxRouteIndex", this.MaxRouteIndex.ToString());
            for (int i = 0; i <= this.Count - 1; i++)
            {
                this[i].Save(writer);
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Replaces the contents with the routes inside the current element. The reader must be on
        /// the RouteCollectionData start element, since MaxRouteIndex is read from its attributes
        /// and int.Parse throws if that attribute is missing.
        /// </summary>
        public void Load(XmlReader reader)
        {
            this.ClearAll();

            this.MaxRouteIndex = int.Parse(reader["MaxRouteIndex"]);

            // ReadSubtree confines reading to this element, so the loop ends at its end tag.
            reader = reader.ReadSubtree();

            while (reader.Read())
            {
                // Elements with any other name in the subtree are passed over.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "RouteData")
                {
                    RouteData newroute = new RouteData();

                    newroute.Load(reader);

                    //Check if there are any conflicts of the route ID that we are utilising...
                    if (this.GetRouteFromID(newroute.ID) != null)
                    {
                        // The replacement ID comes from the shared counter, so it cannot clash
                        // with any route already loaded.
                        newroute.ID = this.NewRouteID();
                    }
                    
                    this.Add(newroute);
                }
            }
        }

    }
}
