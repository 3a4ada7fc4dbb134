using System.Collections.Generic;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.Routes;
using TorraVia.RenderStructures.Utils;
using TorraVia.Shaders;
using TorraVia.Textures;
using TorraVia.Utils;
using SharpDX;
using SharpDX.Direct3D9;
using Color = System.Drawing.Color;

namespace TorraVia.RenderStructures.Routes
{
    /// <summary>
    /// Meshes of a whole route network: section strips, sidings, node ends and corners, coloured
    /// from the route colour strip. Faces are tagged with their route, node, group and phase IDs so
    /// that HighlightRouteNode can move selected and hidden routes into their own subsets.
    /// </summary>
    public class RouteCollectionObject
    {
        public int BaseAlpha = 255;
        /// <summary>
        /// Alpha of the WhiteSmoke material in subset 3; zero or below sends hidden faces to the
        /// undrawn subset 4.
        /// </summary>
        public int HiddenAlpha = 100;
        public Color boundaryLineColor = Color.Black;
        public Color selectedBoundaryLineColor = Color.Yellow;

        private RenderObjectCollection ROCRoutes = new RenderObjectCollection();
        private List<RouteObject> emptyRoutes = new List<RouteObject>();
        private int nEmptyRoutes;
        private VertexBufferCollectionObject boundaryLines = new VertexBufferCollectionObject();
        private VertexBufferCollectionObject selectedBoundaryLines = new VertexBufferCollectionObject();
        private RouteCollectionData lastRoutes;
        private FloatToByteConverter floatToByteConverter;
        private int MaxFacesPerRO = 1024 * 16 / 3;

        // Face layouts of the builders' output: 4-vertex quads, plain triangle lists, and the
        // 5-vertex road ends (right, right, node, left, left).
        private enum Layout { Quads, Triangles, RoadEnds }

        /// <summary>
        /// Rebuilds every mesh from routes and nodes; called when routes or nodes change. Routes
        /// without sections are drawn as lines by a RouteObject.
        /// </summary>
        public void Update(Device device, MainDataStructure mainData, RouteCollectionData routes, NodeCollectionData nodes)
        {
            lock (typeof(RenderStructure))
            {
                Clear();
                lastRoutes = routes;
                if (routes == null || routes.Count == 0)
                    return;

                Color[] colorStrip = routes.SetColorArray(nodes, mainData.Settings.RouteShading3DSettings.RouteShadingType);

                // Routes are grouped so that no RenderObject holds more than MaxFacesPerRO faces;
                // a larger single route gets one of its own.
                List<RouteData> group = new List<RouteData>();
                int groupFaces = 0, groupVertices = 0;
                foreach (RouteData r in routes)
                {
                    r.GenerateVectors();
                    if (r.Count == 0)
                    {
                        if (nEmptyRoutes == emptyRoutes.Count)
                            emptyRoutes.Add(new RouteObject(BaseAlpha));
                        emptyRoutes[nEmptyRoutes++].GenerateMesh(device, r);
                        continue;
                    }
                    int faces = 12 * r.Count + 12 + r.NCornerCurbTriangles() + r.NCornerOutsideSidingTriangles() + r.NCornerCurbSidingTriangles()
                        + r.CornerLeftFrom.NCornerRoadTriangles() + r.CornerRightFrom.NCornerRoadTriangles() + r.CornerLeftTo.NCornerRoadTriangles() + r.CornerRightTo.NCornerRoadTriangles();
                    if (group.Count > 0 && groupFaces + faces > MaxFacesPerRO)
                    {
                        BuildRenderObject(device, group, groupVertices, colorStrip);
                        group.Clear();
                        groupFaces = groupVertices = 0;
                    }
                    group.Add(r);
                    groupFaces += faces;
                    groupVertices += 5 * faces;
                }
                if (group.Count > 0)
                    BuildRenderObject(device, group, groupVertices, colorStrip);

                UpdateLines(device, boundaryLines, routes, null, boundaryLineColor);
                SetMaterials();
            }
        }

        private void Clear()
        {
            ROCRoutes.ClearAll();
            ROCRoutes.Clear();
            for (int i = 0; i < emptyRoutes.Count; i++)
                emptyRoutes[i].Clear();
            nEmptyRoutes = 0;
            boundaryLines.ClearAll();
            boundaryLines.Clear();
            selectedBoundaryLines.ClearAll();
            selectedBoundaryLines.Clear();
        }

        private void BuildRenderObject(Device device, List<RouteData> routes, int maxVertices, Color[] colorStrip)
        {
            if (floatToByteConverter.Bytes == null || floatToByteConverter.Bytes.Length < 32 * maxVertices)
                floatToByteConverter.Bytes = new byte[32 * maxVertices];

            RenderObject ro = new RenderObject();
            List<uint> indices = new List<uint>();
            int iVert = 0, iEnd;

            foreach (RouteData r in routes)
            {
                float uLeft = ColorU(r[0].iColorIndex, colorStrip), uRight = ColorU(r[r.Count - 1].iColorIndex, colorStrip);
                float uFrom = ColorU(r.iColorIndexFromNode, colorStrip), uTo = ColorU(r.iColorIndexToNode, colorStrip);

                // Sections, the wall on the taller of each neighbouring pair, the end walls and the
                // outside walls, as RouteObject.GenerateMesh lays them out.
                int iStart = iVert;
                for (int i = 0; i < r.Count; i++)
                    iVert = Utils.AddSlopedCentralStrip(floatToByteConverter, r, i, ColorU(r[i].iColorIndex, colorStrip), iVert);
                for (int i = 0; i < r.Count - 1; i++)
                {
                    int iTall = r[i].Height > r[i + 1].Height ? i : i + 1;
                    Utils.AddInternalSiding(floatToByteConverter, r, iTall, iTall != i, 1, 1, ColorU(r[iTall].iColorIndex, colorStrip), iVert, out iVert);
                }
                Utils.AddInternalSiding(floatToByteConverter, r, 0, true, 1, 1, uLeft, iVert, out iVert);
                Utils.AddOutsideSiding(floatToByteConverter, r, true, uLeft, iVert, out iVert);
                Utils.AddInternalSiding(floatToByteConverter, r, r.Count - 1, false, 1, 1, uRight, iVert, out iVert);
                Utils.AddOutsideSiding(floatToByteConverter, r, false, uRight, iVert, out iVert);
                AddRun(ro, indices, r, -1, iStart, iVert, Layout.Quads);

                // Node ends: road surface corners and road end pieces, one node at a time.
                for (int end = 0; end < 2; end++)
                {
                    bool isFrom = end == 0;
                    long nodeID = isFrom ? r.fromNodeID : r.toNodeID;
                    float u = isFrom ? uFrom : uTo;
                    iStart = iVert;
                    iVert = Utils.AddRoadSurfaceCorners(floatToByteConverter, r, 1, 1, true, isFrom, !isFrom, u, u, iVert);
                    AddRun(ro, indices, r, nodeID, iStart, iVert, Layout.Triangles);
                    iStart = iVert;
                    iVert = Utils.AddRoadEndBits(floatToByteConverter, r, true, isFrom, !isFrom, u, u, iVert);
                    AddRun(ro, indices, r, nodeID, iStart, iVert, Layout.RoadEnds);
                }

                // Corners, one side at a time; each side writes its from corner, then its to corner.
                for (int side = 0; side < 2; side++)
                {
                    bool isLeft = side == 0;
                    float u = isLeft ? uLeft : uRight;
                    var cFrom = isLeft ? r.CornerLeftFrom : r.CornerRightFrom;

                    iStart = iVert;
                    Utils.AddCurbCorners(floatToByteConverter, r, -1, -1, isLeft, !isLeft, u, u, iVert, out iVert);
                    AddCornerRuns(ro, indices, r, iStart, iStart + 3 * cFrom.NCornerCurbTriangles(), iVert, Layout.Triangles);
                    iStart = iVert;
                    Utils.AddOutsideCornerSiding(floatToByteConverter, r, 1, 1, isLeft, !isLeft, u, u, iVert, out iVert);
                    AddCornerRuns(ro, indices, r, iStart, iStart + 2 * cFrom.NCornerOutsideSidingTriangles(), iVert, Layout.Quads);
                    iStart = iVert;
                    Utils.AddInsideCornerString(floatToByteConverter, r, 1, 1, isLeft, !isLeft, u, u, iVert, out iVert);
                    AddCornerRuns(ro, indices, r, iStart, iStart + 2 * cFrom.NCornerCurbSidingTriangles(), iVert, Layout.Quads);
                }
            }

            if (indices.Count == 0)
                return;

            ro.objectTexture = TextureManager.LoadTextureFromBitmap(Colours.GenerateColorMap(colorStrip), device);
            ro.objectMesh = new CustomMesh(indices.Count / 3, iVert, MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);
            ro.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, iVert * CustomVertex.PositionNormalTextured.StrideSize);
            ro.objectMesh.VertexBuffer.Unlock();
            ro.objectMesh.SetIndices(indices.ToArray(), device);
            ro.objectMesh.ComputeNormals();
            ROCRoutes.Add(ro);
        }

        /// <summary>
        /// Texture u at the centre of the colour's texel; an unset index takes the gray at 1.
        /// </summary>
        private static float ColorU(int colorIndex, Color[] colorStrip)
        {
            if (colorIndex < 0)
                colorIndex = 1;
            return (colorIndex + 0.5f) / colorStrip.Length;
        }

        private static void AddCornerRuns(RenderObject ro, List<uint> indices, RouteData r, int iStart, int iSplit, int iEnd, Layout layout)
        {
            AddRun(ro, indices, r, r.fromNodeID, iStart, iSplit, layout);
            AddRun(ro, indices, r, r.toNodeID, iSplit, iEnd, layout);
        }

        /// <summary>
        /// Indexes vertices iStart..iEnd by their layout and marks where their faces begin. An empty
        /// run adds no threshold, since SelectID moves past one threshold per face.
        /// </summary>
        private static void AddRun(RenderObject ro, List<uint> indices, RouteData r, long nodeID, int iStart, int iEnd, Layout layout)
        {
            if (iEnd <= iStart)
                return;

            int firstFace = indices.Count / 3;
            ro.RouteIDThresholds.Add(new RenderObject.AttributeThreshold(r.ID, firstFace));
            ro.NodeIDThresholds.Add(new RenderObject.AttributeThreshold(nodeID, firstFace));
            ro.GroupIDThresholds.Add(new RenderObject.AttributeThreshold(r.GroupID, firstFace));
            ro.PhaseIDThresholds.Add(new RenderObject.AttributeThreshold(r.PhaseID, firstFace));

            if (layout == Layout.Triangles)
            {
                for (int i = iStart; i < iEnd; i++)
                    indices.Add((uint)i);
            }
            else if (layout == Layout.Quads)
            {
                for (int b = iStart; b + 3 < iEnd; b += 4)
                    indices.AddRange(new uint[] { (uint)b, (uint)(b + 2), (uint)(b + 1), (uint)b, (uint)(b + 3), (uint)(b + 2) });
            }
            else
            {
                for (int b = iStart; b + 4 < iEnd; b += 5)
                    indices.AddRange(new uint[] { (uint)(b + 1), (uint)(b + 3), (uint)(b + 2) });
            }
        }

        /// <summary>
        /// As BlockCollectionObject: 0 base, 1 and 2 the base with emissive 40 and 110, 3 hidden.
        /// </summary>
        private void SetMaterials()
        {
            foreach (RenderObject ro in ROCRoutes)
            {
                ro.materials = new Material[4];
                ro.isShadowCaster = true;
                ro.isShadowed = true;
                ro.nSubsets = 4;
                ro.materials[0].Diffuse = new Color4(255, 255, 255, BaseAlpha);
                ro.materials[0].Ambient = ro.materials[0].Diffuse;
                ro.materials[0].Specular = ro.materials[0].Diffuse;
                ro.materials[1] = ro.materials[0];
                ro.materials[1].Emissive = new Color4(40, 40, 40, 40);
                ro.materials[2] = ro.materials[0];
                ro.materials[2].Emissive = new Color4(110, 110, 110, 110);
                ro.materials[3].Diffuse = new Color4(Color.WhiteSmoke.R, Color.WhiteSmoke.G, Color.WhiteSmoke.B, HiddenAlpha);
                ro.materials[3].Ambient = ro.materials[3].Diffuse;
                ro.materials[3].Specular = ro.materials[3].Diffuse;
            }
        }

        /// <summary>
        /// One line along each section edge, from the from end to the to end at the section height,
        /// on the points of AddSlopedCentralStrip. A null ID list takes every route.
        /// </summary>
        private static void UpdateLines(Device device, VertexBufferCollectionObject lines, RouteCollectionData routes, List<long> routeIDs, Color color)
        {
            List<Vector3> points = new List<Vector3>();
            foreach (RouteData r in routes)
            {
                if (r.Count == 0 || (routeIDs != null && !routeIDs.Contains(r.ID)))
                    continue;
                for (int i = 0; i <= r.Count; i++)
                {
                    int iSection = i < r.Count ? i : r.Count - 1;
                    Vector3 offset = Vector3.Multiply(r.TransverseUnitVector, i < r.Count ? r.XLeft(i) : r.XRight(iSection)) + new Vector3(0, 0, r[iSection].Height);
                    points.Add(r.FromTrailoffPoint + offset + Vector3.Multiply(r.UpSlopeUnitVector, r.TaperLengthFrom));
                    points.Add(r.ToTrailoffPoint + offset - Vector3.Multiply(r.UpSlopeUnitVector, r.TaperLengthTo));
                }
            }
            if (points.Count == 0)
                return;

            VertexBuffer vb = new VertexBuffer(device, points.Count * CustomVertex.PositionOnly.StrideSize, Usage.WriteOnly, CustomVertex.PositionOnly.Format, Pool.Managed);
            using (DataStream data = vb.Lock(0, 0, LockFlags.None))
            {
                data.WriteRange(points.ToArray());
            }
            vb.Unlock();
            lines.Add(vb);
            lines.NumberOfLines = new int[] { points.Count / 2 };
            lines.LineColor = new SharpDX.Color(color.R, color.G, color.B, color.A);
        }

        public void Render(Device device, Effect effect, Matrix viewMatrix, Vector3 drawPosition, bool isRenderLines)
        {
            // As CityMeshObject: the outline lines instead of the faces when isRenderLines is set.
            if (isRenderLines)
            {
                RenderBoundaryLines(device, effect, viewMatrix, drawPosition);
            }
            else
            {
                foreach (RenderObject ro in ROCRoutes)
                    ro.Render(device, effect, viewMatrix, drawPosition);
            }
            for (int i = 0; i < nEmptyRoutes; i++)
                emptyRoutes[i].Render(device, effect, viewMatrix, drawPosition);
        }

        public void RenderBoundaryLines(Device device, Effect effect, Matrix viewMatrix, Vector3 drawPosition)
        {
            if (effect != ShaderManager.Instance.EffectCombinedRenderer)
                return;
            boundaryLines.Position = drawPosition;
            boundaryLines.Render(device, effect);
        }

        public void RenderSelectedBoundaryLines(Device device, Effect effect, Matrix viewMatrix)
        {
            if (effect != ShaderManager.Instance.EffectCombinedRenderer)
                return;
            selectedBoundaryLines.Render(device, effect);
        }

        /// <summary>
        /// Selected and highlighted routes and nodes go to subset 1; unselected faces of hidden
        /// groups and phases go to the hidden subset. The selected routes get their own lines.
        /// </summary>
        public void HighlightRouteNode(Device device, NodeCollectionData nodes, RouteCollectionData routes, SelectionData selection, MainDataStructure mainData)
        {
            List<long> selectedRouteIDs = new List<long>();
            foreach (RouteData route in selection.RouteCollection)
                selectedRouteIDs.Add(route.ID);
            foreach (RouteData route in routes)
                if (route.isHighlighted)
                    selectedRouteIDs.Add(route.ID);

            List<long> selectedNodeIDs = new List<long>();
            foreach (NodeData node in selection.NodeCollection)
                selectedNodeIDs.Add(node.ID);
            foreach (NodeData node in nodes)
                if (node.isHighlighted)
                    selectedNodeIDs.Add(node.ID);

            List<long> hiddenGroupIDs = new List<long>();
            foreach (GroupData group in mainData.Groups)
                if (!group.isVisible)
                    hiddenGroupIDs.Add(group.ID);

            List<long> hiddenPhaseIDs = new List<long>();
            foreach (PhaseData phase in mainData.Phases)
                if (!phase.isVisible)
                    hiddenPhaseIDs.Add(phase.ID);

            short hiddenSubset = (short)(HiddenAlpha > 0 ? 3 : 4);
            foreach (RenderObject ro in ROCRoutes)
                ro.SelectID(device, selectedRouteIDs, selectedNodeIDs, null, hiddenGroupIDs, hiddenPhaseIDs, hiddenSubset);

            selectedBoundaryLines.ClearAll();
            selectedBoundaryLines.Clear();
            if (lastRoutes != null && selectedRouteIDs.Count > 0)
                UpdateLines(device, selectedBoundaryLines, lastRoutes, selectedRouteIDs, selectedBoundaryLineColor);
        }
    }
}
