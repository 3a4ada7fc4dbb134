/*
 * Describes one subdivision of a floor as a closed loop of node IDs plus its floor data, and
 * derives its roof polygon, area and centroid from a node collection. RoofPolygon and Centroid are
 * not saved, so GenerateGeometry has to run after Load or after nodes move. Until it runs, the
 * point tests return false. The static helpers compare node loops and carry subdivision routes
 * from one floor's data to another's, extending route ends to the target's perimeter.
 */
using System;
using SharpDX;
using TorraVia.DataStructures.Blocks;

namespace TorraVia.DataStructures.Subdiv
{
    public class SubdivData
    {
        public long ID;
        public long[] SubdivNodesID;
        public Vector3[] RoofPolygon;
        public FloorData Data;
        public Vector3 Centroid;
        public long ParentSubdivID = -1;

        public SubdivData()
        {
            Data = new FloorData();
        }

        /// <summary>
        /// Copies into an existing target. Fresh arrays are allocated, so later edits to either
        /// copy's node IDs or polygon stay independent; Vector3 is a struct, so the polygon points
        /// are copied by value. ParentSubdivID is left as it already is on toSubdiv.
        /// </summary>
        public static void Copy(SubdivData fromSubdiv, SubdivData toSubdiv)
        {
            toSubdiv.ID = fromSubdiv.ID;

            FloorData.CopyFloorData(fromSubdiv.Data, toSubdiv.Data);

            if (fromSubdiv.SubdivNodesID != null)
            {
                toSubdiv.SubdivNodesID = new long[fromSubdiv.SubdivNodesID.Length];
                Array.Copy(fromSubdiv.SubdivNodesID, toSubdiv.SubdivNodesID, fromSubdiv.SubdivNodesID.Length);
            }
            else
            {
                toSubdiv.SubdivNodesID = null;
            }

            if (fromSubdiv.RoofPolygon != null)
            {
                toSubdiv.RoofPolygon = new Vector3[fromSubdiv.RoofPolygon.Length];
                Array.Copy(fromSubdiv.RoofPolygon, toSubdiv.RoofPolygon, fromSubdiv.RoofPolygon.Length);
            }
            else
            {
                toSubdiv.RoofPolygon = null;
            }

            toSubdiv.Centroid = fromSubdiv.Centroid;
        }

        /// <summary>
        /// True when both loops hold the same IDs in the same cyclic order from any starting point.
        /// The search starts at the first entry of Subdiv1 equal to Subdiv2[0] and walks both loops
        /// with wraparound. Example: [1, 2, 3] against [2, 3, 1] matches at i = 1 and compares 2,
        /// 3, 1 in turn, giving true. [3, 2, 1] gives false because its order is reversed.
        /// </summary>
        public static bool SubdivNodesIDEqual(SubdivData Subdiv1, SubdivData Subdiv2)
        {
            if (Subdiv1.SubdivNodesID.Length != Subdiv2.SubdivNodesID.Length)
                return false;

            for (int i = 0; i <= Subdiv1.SubdivNodesID.Length - 1; i++)
            {
                if (Subdiv1.SubdivNodesID[i] == Subdiv2.SubdivNodesID[0])
                {
                    int j = i;
                    for (int k = 0; k <= Subdiv2.SubdivNodesID.Length - 1; k++)
                    {
                        if (Subdiv1.SubdivNodesID[j] != Subdiv2.SubdivNodesID[k])
                            return false;

                        j++;
                        if (j == Subdiv2.SubdivNodesID.Length)
                            j = 0;
                    }
                    return true;
                }
            }

            // No entry of Subdiv1 equals the first node of Subdiv2.
            return false;
        }


        public void GenerateGeometry(SubdivNodeCollection SubdivNodes)
        {

            GenerateGeometry(SubdivNodes, false);

        }
        /// <summary>
        /// Resolves each node ID to its position to form RoofPolygon, then sets floor area, GFA and
        /// centroid from the XY projection. It then rescales the mixed-use floors to the new GFA.
        /// </summary>
        public void GenerateGeometry(SubdivNodeCollection SubdivNodes, bool isTryCatch)
        {
            // Cleared first, so a loop with fewer than three nodes, or none, ends with no polygon,
            // and the point tests then return false.
            RoofPolygon = null;

            if (SubdivNodesID == null)
                return;

            if (SubdivNodesID.Length < 3)
                return;

            RoofPolygon = new Vector3[SubdivNodesID.Length];

            // In try/catch mode any exception is swallowed. RoofPolygon may then be left partly
            // filled, while area, GFA and centroid keep their previous values.
            if (isTryCatch)
            {
                try
                {
                    for (int i = 0; i < SubdivNodesID.Length; i++)
                    {
                        RoofPolygon[i] = SubdivNodes.GetNodeFromID(SubdivNodesID[i]).Position;
                    }
                    // The absolute value makes the area independent of whether the loop runs
                    // clockwise or counter-clockwise.
                    Data.floorArea = Data.GFA = (float)Math.Abs(Utils.AreasVolumes.AreaXY(RoofPolygon));
                    Centroid = Utils.AreasVolumes.CentroidXY(RoofPolygon);
                }
                catch
                {
                }
            }
            else
            {
                for (int i = 0; i < SubdivNodesID.Length; i++)
                {
                    RoofPolygon[i] = SubdivNodes.GetNodeFromID(SubdivNodesID[i]).Position;

                }

                Data.floorArea = Data.GFA = (float)Math.Abs(Utils.AreasVolumes.AreaXY(RoofPolygon));
                Centroid = Utils.AreasVolumes.CentroidXY(RoofPolygon);
            }
            // Floors with a locked absolute GFA keep their GFA and have their fraction recomputed;
            // the others get their GFA from their fraction. Example: with a total GFA of 1000, a
            // fraction of 0.25 gives 250, and a locked GFA of 300 gives a fraction of 0.3.
            for (int i = 0; i < Data.mixedUseFloors.Count; i++)
            {
                if (Data.mixedUseFloors[i].isMixedFloorGFAAbsoluteLocked)
                {
                    // A zero total GFA leaves the fraction unchanged rather than dividing by zero.
                    if (Data.GFA > 0)
                        Data.mixedUseFloors[i].mixedFloorGFAFraction = Data.mixedUseFloors[i].GFA / Data.GFA;
                }
                else
                {
                    Data.mixedUseFloors[i].GFA = (float)(Data.GFA * Data.mixedUseFloors[i].mixedFloorGFAFraction);
                }
            }
        }


        /// <summary>
        /// Copies the source floor's interior routes into the target floor. Route ends on perimeter
        /// nodes that fall inside the target block are pushed outward onto the target's perimeter
        /// and deleted-route segments.
        /// </summary>
        public static void UpdateSubdivisions(BlockData toBlock, FloorData fromFloorData, FloorData toFloorData)
        {
            int count = 0;
            for (int i = 0; i < toFloorData.SubdivRoutesAll.Count; i++)
            {
                if (toFloorData.SubdivRoutesAll[i].isPerimeter || toFloorData.SubdivRoutesAll[i].isDeletedRoute)
                    count++;
            }
            // Flat segment list in which segment j occupies slots 2j and 2j+1, the form passed to
            // ExtendLineToPolygonIntersection.
            Vector3[] PerimeterRoutes = new Vector3[2 * count];
            int j = 0;
            for (int i = 0; i < toFloorData.SubdivRoutesAll.Count; i++)
            {
                if (toFloorData.SubdivRoutesAll[i].isPerimeter || toFloorData.SubdivRoutesAll[i].isDeletedRoute)
                {
                    PerimeterRoutes[2 * j] = toFloorData.SubdivRoutesAll[i].fromPosition;
                    PerimeterRoutes[2 * j + 1] = toFloorData.SubdivRoutesAll[i].toPosition;
                    j++;
                }
            }

            for (int i = 0; i <= fromFloorData.SubdivRoutesAll.Count - 1; i++)
            {
                // Perimeter routes are skipped. When the target has no perimeter or deleted routes
                // (count is 0), no route is copied.
                if (!fromFloorData.SubdivRoutesAll[i].isPerimeter && count > 0)
                {
                    //scan for perimeter intersections. 
                    Vector3 A = fromFloorData.SubdivRoutesAll[i].fromPosition;
                    Vector3 B = fromFloorData.SubdivRoutesAll[i].toPosition;
                    if (fromFloorData.SubdivNodesAll.GetNodeFromID(fromFloorData.SubdivRoutesAll[i].fromSubdivNodeID).isPerimeter || fromFloorData.SubdivNodesAll.GetNodeFromID(fromFloorData.SubdivRoutesAll[i].fromSubdivNodeID).isPerimeterCustom)
                    {
                        // The direction A minus B points away from the route's other end, so A is
                        // extended outward past its current spot.
                        if (toBlock.PointLiesInside(A))
                            A = Utils.Intersections.ExtendLineToPolygonIntersection(
                                A, Vector3.Subtract(A, B),
                                PerimeterRoutes);
                    }
                    if (fromFloorData.SubdivNodesAll.GetNodeFromID(fromFloorData.SubdivRoutesAll[i].toSubdivNodeID).isPerimeter || fromFloorData.SubdivNodesAll.GetNodeFromID(fromFloorData.SubdivRoutesAll[i].toSubdivNodeID).isPerimeterCustom)
                    {
                        if (toBlock.PointLiesInside(B))
                            B = Utils.Intersections.ExtendLineToPolygonIntersection(
                            B, Vector3.Subtract(B, A),
                            PerimeterRoutes);
                    }

                    // Adds the possibly extended route with tolerance 0.1 and keeps the source
                    // route's left and right block IDs.
                    toFloorData.SubdivRoutesAll.AddNewRoute(toFloorData.SubdivNodesAll, A, B, 0.1f, toBlock,
                        fromFloorData.SubdivRoutesAll[i].leftBlockID, fromFloorData.SubdivRoutesAll[i].rightBlockID);

                }
            }
        }

        /// <summary>
        /// Carries routes into toBlock's floor when toBlock.PointLiesInside accepts their endpoints
        /// in strict mode. If the source floor has no routes, the source block's perimeter routes
        /// are used instead.
        /// </summary>
        public static void UpdateSubdivisionsDelete(BlockData fromBlock, BlockData toBlock, FloorData fromFloorData, FloorData toFloorData)
        {
            SubdivRouteCollection fromList = fromFloorData.SubdivRoutesAll;
            if (fromFloorData.SubdivRoutesAll.Count == 0)
                fromList = fromBlock.SubdivRoutesPerimeter;

            for (int i = 0; i < fromList.Count; i++)
            {
                if (toBlock.PointLiesInside(fromList[i].fromPosition, fromList[i].toPosition, true))
                {
                    // Side IDs: with source subdivisions present, the route's own IDs are kept.
                    // Otherwise perimeter routes get the source block on the left and -1 on the
                    // right, and interior routes get the source block on both sides.
                    if (fromFloorData.Subdivs.Count >= 1)
                        toFloorData.SubdivRoutesAll.AddNewRoute(toFloorData.SubdivNodesAll, fromList[i].fromPosition,
                            fromList[i].toPosition, 0.1f, toBlock,
                            fromList[i].leftBlockID, fromList[i].rightBlockID);
                    else if (fromList[i].isPerimeter)
                        toFloorData.SubdivRoutesAll.AddNewRoute(toFloorData.SubdivNodesAll, fromList[i].fromPosition,
                        fromList[i].toPosition, 0.1f, toBlock,
                        fromBlock.ID, -1);
                    else
                        toFloorData.SubdivRoutesAll.AddNewRoute(toFloorData.SubdivNodesAll, fromList[i].fromPosition,
                        fromList[i].toPosition, 0.1f, toBlock,
                        fromBlock.ID, fromBlock.ID);
                }
            }
        }

        //Subdivision point tests
        public bool PointLiesInside(Vector3 a, Vector3 b)
        {
            return PointLiesInside(a, b, false);
        }
        /// <summary>
        /// Tests the XY midpoint of the segment with Z set to 0. Example: a = (0, 0) and b = (4, 2)
        /// test (2, 1, 0).
        /// </summary>
        public bool PointLiesInside(Vector3 a, Vector3 b, bool isStrict)
        {
            return PointLiesInside(new Vector3(a.X + 0.5f * (b.X - a.X), a.Y + 0.5f * (b.Y - a.Y), 0.0f), isStrict);
        }
        public bool PointLiesInside(Vector3 v)
        {
            return PointLiesInside(v, false);
        }

        //Given point lies within polygon if number of times ray cast out from point intersects polygon is odd
        public bool PointLiesInside(Vector3 v, bool isStrict)
        {
            if (RoofPolygon == null)
                return false;

            if (RoofPolygon.Length < 3)
                return false;

            int polyCorners = 0;
            // Zero in the default mode, 0.01 in strict mode. The value is passed straight to
            // RayIntervalIntersect.
            double EPS = 0;

            if (isStrict)
                EPS = 0.01;

            //array access at edges checks as well
            for (int i = 0; i <= (RoofPolygon.Length - 2); i++)
            {
                // Every edge is tested against a ray from v in the fixed direction (13, 11, 0).
                if (Utils.Intersections.RayIntervalIntersect(v, new Vector3(13, 11, 0),
                    RoofPolygon[i], RoofPolygon[i + 1], EPS))
                    polyCorners++;

            }

            //the edge point n to 0 was not checked in the above sum
            if (Utils.Intersections.RayIntervalIntersect(v, new Vector3(13, 11, 0),
                    RoofPolygon[RoofPolygon.Length - 1], RoofPolygon[0], EPS))
                polyCorners++;

            int remainder;
            Math.DivRem(polyCorners, 2, out remainder);
            // An even number of crossings means the point is outside.
            if (remainder == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Writes only the ID, the node loop and the floor data. Polygon and centroid are rebuilt
        /// from nodes after loading.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("SubdivData");
            writer.WriteAttributeString("ID", ID.ToString());
            Utils.XML.SaveXML("SubdivNodesID", SubdivNodesID, writer);
            Data.Save(writer, "SubdivFloorData", false);
            writer.WriteEndElement();
        }

        public void Load(System.Xml.XmlReader reader)
        {
            // The ID attribute is read before ReadSubtree moves into the element's children.
            ID = long.Parse(reader["ID"]);
            SubdivNodesID = Utils.XML.LoadXMLLongArray("SubdivNodesID", reader);

            System.Xml.XmlReader nodereader = reader.ReadSubtree();
            while (nodereader.Read())
            {
                if ((nodereader.NodeType == System.Xml.XmlNodeType.Element) &&
                    (nodereader.Name == "SubdivFloorData"))
                {
                    Data.Load(nodereader, false);
                }
            }
        }

    }
}
