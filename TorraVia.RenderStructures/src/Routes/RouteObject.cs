/*
 * Builds and draws Direct3D9 meshes for one route. GenerateMesh counts a RouteData's sections by
 * type. It then fills five RenderObjects with vertices and quad index lists: pavement sections,
 * reservation sections, all other sections, side walls and end caps. For a route with no sections,
 * it also builds a line buffer running from the from position to the to position. Render draws
 * either those lines or the five RenderObjects. The constructor must run first: it gives each
 * RenderObject its material and sizes the byte buffer that the three section meshes share in turn.
 */
#region Using directives

using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D9;
using TorraVia.Shaders;
using TorraVia.RenderStructures.Routes;


#endregion


namespace TorraVia.RenderStructures.Routes
{
    /// <summary>
    /// Object containing mesh data for a contiguous line of route.
    /// </summary>
    public class RouteObject
    {
        /// <summary>
        /// RenderObject containing pavement data for this RouteObject.
        /// </summary>
        private RenderObject pavement = null;

        /// <summary>
        /// RenderObject containing road data for this RouteObject.
        /// </summary>
        private RenderObject road = null;

        /// <summary>
        /// RenderObject containing reservation data for this RouteObject.
        /// </summary>
        private RenderObject reservation = null;

        /// <summary>
        /// RenderObject containing capping data for this RouteObject.
        /// </summary>
        private RenderObject capping = null;

        /// <summary>
        /// RenderObject containing unclassified section data for this RouteObject.
        /// </summary>
        private RenderObject unclassified = null;

        /// <summary>
        /// VertexBuffer containing boundary data for this RouteObject, if Normal mode.
        /// </summary>
        private VertexBuffer vbBoundaryNormal = null;

        /// <summary>
        /// Number of boundary lines for this RouteObject, if Normal mode.
        /// </summary>
        private int numberOfBoundaryLinesNormal = 0;


        /// <summary>
        /// The <see cref="Color"/> of boundary lines in Normal mode.  Surrounding sections of different type or differing
        /// values of properties are bordered by boundary lines of this colour.
        /// </summary>
        public Color boundaryLineColorNormal = Color.Black;


        /// <summary>
        /// Used to convert data as floats to bytes efficiently.
        /// </summary>
        private RenderStructures.Utils.FloatToByteConverter floatToByteConverter;


        /// <summary>
        /// Constructor.
        /// </summary>
        public RouteObject(int alpha)
        {
            // Each of the five RenderObjects gets the same setup: one material, one subset, shadow
            // casting and shadow receiving on, and a colour whose alpha is the constructor
            // argument. Ambient and specular copy the diffuse colour, so all three lighting terms
            // use one colour. Pavement takes 255 for each colour component.
            pavement = new RenderObject();
            pavement.materials = new Material[1];
            pavement.isShadowCaster = true;
            pavement.isShadowed = true;
            pavement.nSubsets = 1;
            pavement.materials[0] = new Material();
            pavement.materials[0].Diffuse = new Color4(255, 255, 255, alpha);
            pavement.materials[0].Ambient = pavement.materials[0].Diffuse;
            pavement.materials[0].Specular = pavement.materials[0].Diffuse;

            // The road object receives the mesh built from every section that is neither Pavement
            // nor Reservation, drawn gray.
            road = new RenderObject();
            road.materials = new Material[1];
            road.isShadowCaster = true;
            road.isShadowed = true;
            road.nSubsets = 1;
            road.materials[0] = new Material();
            road.materials[0].Diffuse = new Color4(Color.Gray.R, Color.Gray.G, Color.Gray.B, alpha);
            road.materials[0].Ambient = road.materials[0].Diffuse;
            road.materials[0].Specular = road.materials[0].Diffuse;

            // The reservation object receives the mesh for Reservation sections, drawn green.
            reservation = new RenderObject();
            reservation.materials = new Material[1];
            reservation.isShadowCaster = true;
            reservation.isShadowed = true;
            reservation.nSubsets = 1;
            reservation.materials[0] = new Material();
            reservation.materials[0].Diffuse = new Color4(Color.Green.R, Color.Green.G, Color.Green.B, alpha);
            reservation.materials[0].Ambient = reservation.materials[0].Diffuse;
            reservation.materials[0].Specular = reservation.materials[0].Diffuse;

            // GenerateMesh puts the siding walls into this object, not any section surface; they
            // are drawn red.
            unclassified = new RenderObject();
            unclassified.materials = new Material[1];
            unclassified.isShadowCaster = true;
            unclassified.isShadowed = true;
            unclassified.nSubsets = 1;
            unclassified.materials[0] = new Material();
            unclassified.materials[0].Diffuse = new Color4(Color.Red.R, Color.Red.G, Color.Red.B, alpha);
            unclassified.materials[0].Ambient = unclassified.materials[0].Diffuse;
            unclassified.materials[0].Specular = unclassified.materials[0].Diffuse;

            // The capping object gets a mesh only when a trailoff length is positive; it is drawn
            // blue.
            capping = new RenderObject();
            capping.materials = new Material[1];
            capping.isShadowCaster = true;
            capping.isShadowed = true;
            capping.nSubsets = 1;
            capping.materials[0] = new Material();
            capping.materials[0].Diffuse = new Color4(Color.Blue.R, Color.Blue.G, Color.Blue.B, alpha);
            capping.materials[0].Ambient = capping.materials[0].Diffuse;
            capping.materials[0].Specular = capping.materials[0].Diffuse;

            // This is the staging buffer for the three section meshes: 10000 * 32 bytes holds
            // 10000 vertices at 32 bytes each (position, normal and one texture pair as eight
            // floats). At 12 vertices per section, 833 sections of one type (9996 vertices) fit.
            floatToByteConverter.Bytes = new byte[10000 * 32];
        }


        /// <summary>
        /// Called to refresh data in response to some event on a <see cref="DataStructures.Routes.RouteData"/> or one of its component
        /// <see cref="DataStructures.Routes.RouteSectionData"/> objects.
        /// </summary>
        /// <param name="device">The SharpDX.Direct3D9.<see cref="Device"/> to be used for rendering.</param>
        /// <param name="routeData"><see cref="DataStructures.Routes.RouteData"/> containing data for this <see cref="RouteObject"/></param>
        public void GenerateMesh(Device device, DataStructures.Routes.RouteData routeData)
        {
            // Every RenderObject is cleared before rebuilding, because the blocks below assign a
            // new mesh only for kinds of geometry that this routeData actually has.
            Clear();

            // These counts size each surface mesh and decide whether it is built at all.
            int nPavementSections = 0;
            int nUnclassedSections = 0;
            int nReservationSections = 0;
            // There is one more boundary than sections: 3 sections have 4. An empty route gives 0,
            // which skips the siding block and leaves the boundary-line path at the end.
            int numberOfVertices = routeData.Count + 1;
            if (routeData.Count == 0)
                numberOfVertices = 0;

            // Any type other than Pavement or Reservation is counted as unclassed, the same filter
            // the road block uses below.
            foreach (DataStructures.Routes.RouteSectionData rsd in routeData)
            {
                if (rsd.Type == DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement)
                    nPavementSections++;
                else if (rsd.Type == DataStructures.Routes.RouteSectionData.RouteSectionType.Reservation)
                    nReservationSections++;
                else
                    nUnclassedSections++;
            }


            // iVert counts vertices written so far. Each block resets it because all three blocks
            // fill floatToByteConverter from its start.
            int iVert = 0;
            if (nPavementSections > 0)
            {
                iVert = 0;
                // Sections are visited in route order, so their strips land in the byte buffer in
                // that order. AddSlopedCentralStrip is handed the current index and returns the
                // next free one.
                for (int i = 0; i < routeData.Count; i++)
                {
                    if (routeData[i].Type == DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement)
                        iVert = Utils.AddSlopedCentralStrip(floatToByteConverter, routeData, i, 0, 0, iVert);
                }

                // The mesh is sized for 3 quads per section at 2 triangles and 4 vertices each.
                // For example, 2 pavement sections give 12 faces and 24 vertices. The index
                // pattern below relies on exactly 12 vertices per section having been written.
                pavement.objectMesh = new CustomMesh(6 * nPavementSections, 12 * nPavementSections, MeshFlags.Managed,
                                              VertexFormat.Normal | VertexFormat.Position | VertexFormat.Texture1, device);

                // Lock(0, 0) maps the whole vertex buffer, and 32 bytes per written vertex are
                // copied from the shared buffer. This copy has to happen before the next block
                // refills the buffer from vertex 0.
                pavement.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, 32 * iVert);
                pavement.objectMesh.VertexBuffer.Unlock();

                // Each quad's vertices 4i..4i+3 become triangles (4i, 4i+2, 4i+1) and (4i, 4i+3,
                // 4i+2), split on the 4i to 4i+2 diagonal. Quad 1, for instance, gives 4,6,5 and
                // 4,7,6, which is 18 indices per section.
                uint[] indices = new uint[18 * nPavementSections];
                for (int i = 0; i < 3 * nPavementSections; i++)
                {
                    indices[6 * i] = (uint)(4 * i);
                    indices[6 * i + 1] = (uint)(4 * i + 2);
                    indices[6 * i + 2] = (uint)(4 * i + 1);
                    indices[6 * i + 3] = (uint)(4 * i);
                    indices[6 * i + 4] = (uint)(4 * i + 3);
                    indices[6 * i + 5] = (uint)(4 * i + 2);
                }

                pavement.objectMesh.SetIndices(indices, device);
                pavement.objectMesh.ComputeNormals();
            }


            // The road mesh is built from every section that is neither Pavement nor Reservation,
            // passing 1, 1 to AddSlopedCentralStrip where the other two surface meshes pass 0, 0.
            // Sizing, upload and indexing match the pavement block.
            if (nUnclassedSections > 0)
            {
                iVert = 0;
                for (int i = 0; i < routeData.Count; i++)
                {
                    if (routeData[i].Type != DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement &&
                                                    routeData[i].Type != DataStructures.Routes.RouteSectionData.RouteSectionType.Reservation)
                        iVert = Utils.AddSlopedCentralStrip(floatToByteConverter, routeData, i, 1, 1, iVert);
                }

                road.objectMesh = new CustomMesh(6 * nUnclassedSections, 12 * nUnclassedSections, MeshFlags.Managed,
                                              VertexFormat.Normal | VertexFormat.Position | VertexFormat.Texture1, device);

                road.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, 32 * iVert);
                road.objectMesh.VertexBuffer.Unlock();

                uint[] indices = new uint[18 * nUnclassedSections];
                for (int i = 0; i < 3 * nUnclassedSections; i++)
                {
                    indices[6 * i] = (uint)(4 * i);
                    indices[6 * i + 1] = (uint)(4 * i + 2);
                    indices[6 * i + 2] = (uint)(4 * i + 1);
                    indices[6 * i + 3] = (uint)(4 * i);
                    indices[6 * i + 4] = (uint)(4 * i + 3);
                    indices[6 * i + 5] = (uint)(4 * i + 2);
                }

                road.objectMesh.SetIndices(indices, device);
                road.objectMesh.ComputeNormals();
            }



            // The reservation block repeats the pavement block for Reservation sections. Its index
            // loop bound, written as <= 3n - 1, visits the same 3n quads.
            if (nReservationSections > 0)
            {
                iVert = 0;
                for (int i = 0; i < routeData.Count; i++)
                {
                    if (routeData[i].Type == DataStructures.Routes.RouteSectionData.RouteSectionType.Reservation)
                        iVert = Utils.AddSlopedCentralStrip(floatToByteConverter, routeData, i, 0, 0, iVert);
                }

                reservation.objectMesh = new CustomMesh(6 * nReservationSections, 12 * nReservationSections, MeshFlags.Managed,
                                              VertexFormat.Normal | VertexFormat.Position | VertexFormat.Texture1, device);

                reservation.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, 32 * iVert);
                reservation.objectMesh.VertexBuffer.Unlock();

                uint[] indices = new uint[18 * nReservationSections];
                for (int i = 0; i <= 3 * nReservationSections - 1; i++)
                {
                    indices[6 * i] = (uint)(4 * i);
                    indices[6 * i + 1] = (uint)(4 * i + 2);
                    indices[6 * i + 2] = (uint)(4 * i + 1);
                    indices[6 * i + 3] = (uint)(4 * i);
                    indices[6 * i + 4] = (uint)(4 * i + 3);
                    indices[6 * i + 5] = (uint)(4 * i + 2);
                }

                reservation.objectMesh.SetIndices(indices, device);
                reservation.objectMesh.ComputeNormals();
            }


            // Siding needs Count-1 walls between neighbours, one wall at each outer edge and three
            // outer quads per edge: Count+7 = numberOfVertices+6 quads of four vertices. For 3
            // sections that is 2+1+3+1+3 = 10 quads and 40 vertices.
            int nVertsSiding = 4 * (numberOfVertices + 6);
            //numberOfVertices=0 in the case of a zero-length route
            if (numberOfVertices > 0)
            {
                CustomVertex.PositionNormalTextured[] vertsSiding = new CustomVertex.PositionNormalTextured[nVertsSiding];
                iVert = 0;

                // For each neighbouring pair, only the higher section's wall is added. If section
                // i is higher, that is its right-edge wall (XRight(i)); otherwise, including equal
                // heights, it is the left-edge wall of section i+1 (XLeft).
                for (int i = 0; i <= routeData.Count - 2; i++)
                {
                    if (routeData[i].Height > routeData[i + 1].Height)
                        AddInternalSiding(vertsSiding, ref iVert, routeData, i, false);
                    else
                        AddInternalSiding(vertsSiding, ref iVert, routeData, i + 1, true);
                }
                // The left edge of the first section and the right edge of the last each get a
                // wall followed by their three outer quads, left side first. This order fixes
                // where each quad sits in vertsSiding.
                AddInternalSiding(vertsSiding, ref iVert, routeData, 0, true);
                AddOutsideSiding(vertsSiding, ref iVert, routeData, true);
                AddInternalSiding(vertsSiding, ref iVert, routeData, routeData.Count - 1, false);
                AddOutsideSiding(vertsSiding, ref iVert, routeData, false);

                // Faces are two per quad and vertices four per quad: for 3 sections, 20 triangles
                // and 40 vertices.
                unclassified.objectMesh = new CustomMesh(2 * (numberOfVertices + 6), nVertsSiding, MeshFlags.Managed,
                                              VertexFormat.Normal | VertexFormat.Position | VertexFormat.Texture1, device);
                // The struct array is written straight into the buffer; unlike the section meshes,
                // siding does not pass through floatToByteConverter.
                using (DataStream data = unclassified.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None))
                {
                    data.WriteRange(vertsSiding);
                }

                unclassified.objectMesh.VertexBuffer.Unlock();

                // The same quad split as the section meshes is applied over numberOfVertices+6
                // quads: 60 indices for 3 sections.
                uint[] indices = new uint[6 * (numberOfVertices + 6)];
                for (int i = 0; i <= numberOfVertices + 5; i++)
                {
                    indices[6 * i] = (uint)(4 * i);
                    indices[6 * i + 1] = (uint)(4 * i + 2);
                    indices[6 * i + 2] = (uint)(4 * i + 1);
                    indices[6 * i + 3] = (uint)(4 * i);
                    indices[6 * i + 4] = (uint)(4 * i + 3);
                    indices[6 * i + 5] = (uint)(4 * i + 2);
                }

                unclassified.objectMesh.SetIndices(indices, device);
                unclassified.objectMesh.ComputeNormals();
            }


            // Both end caps are built if either trailoff length is positive: two quads, 8 vertices
            // and 4 triangles.
            if (routeData.TrailoffLengthTo > 0 || routeData.TrailoffLengthFrom > 0)
            {
                CustomVertex.PositionNormalTextured[] vertsCapping = new CustomVertex.PositionNormalTextured[8];
                iVert = 0;
                AddCapping(vertsCapping, ref iVert, routeData, true);
                AddCapping(vertsCapping, ref iVert, routeData, false);

                capping.objectMesh = new CustomMesh(4, 8, MeshFlags.Managed,
                                              VertexFormat.Normal | VertexFormat.Position | VertexFormat.Texture1, device);
                using (DataStream data = capping.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None))
                {
                    data.WriteRange(vertsCapping);
                }

                capping.objectMesh.VertexBuffer.Unlock();

                // Capping vertices come in the order position, trail, position2, trail2, a zigzag
                // rather than a loop around the rim. The quad is therefore split on the 0 to 3
                // diagonal: (0,3,1) and (0,2,3), then 4,7,5 and 4,6,7 for the second cap.
                uint[] indices = new uint[12];
                for (int i = 0; i <= 1; i++)
                {
                    indices[6 * i] = (uint)(4 * i);
                    indices[6 * i + 1] = (uint)(4 * i + 3);
                    indices[6 * i + 2] = (uint)(4 * i + 1);
                    indices[6 * i + 3] = (uint)(4 * i);
                    indices[6 * i + 4] = (uint)(4 * i + 2);
                    indices[6 * i + 5] = (uint)(4 * i + 3);
                }

                capping.objectMesh.SetIndices(indices, device);
                capping.objectMesh.ComputeNormals();
            }


            // Every call sets the line count to 0 and disposes any previous line buffer; only an
            // empty route builds a new one. Render checks the count as well as the reference, so a
            // zero count keeps the disposed buffer from being drawn.
            numberOfBoundaryLinesNormal = 0;
            if (vbBoundaryNormal != null) vbBoundaryNormal.Dispose();

            if (routeData.Count == 0)
            {
                if (vbBoundaryNormal != null) vbBoundaryNormal.Dispose();
                // The buffer holds three line segments, six vertices, each segment joining
                // fromPosition to toPosition.
                numberOfBoundaryLinesNormal = 3;

                CustomVertex.PositionOnly[] TransLinearray = new CustomVertex.PositionOnly[numberOfBoundaryLinesNormal * 2];
                int currentLine = 0;
                TransLinearray[currentLine++].Position = new Vector3(routeData.fromPosition.X, routeData.fromPosition.Y, routeData.fromPosition.Z + 0);
                TransLinearray[currentLine++].Position = new Vector3(routeData.toPosition.X, routeData.toPosition.Y, routeData.toPosition.Z + 0);

                TransLinearray[currentLine++].Position = new Vector3(routeData.fromPosition.X, routeData.fromPosition.Y, routeData.fromPosition.Z + 0);
                TransLinearray[currentLine++].Position = new Vector3(routeData.toPosition.X, routeData.toPosition.Y, routeData.toPosition.Z + 0);

                TransLinearray[currentLine++].Position = new Vector3(routeData.fromPosition.X, routeData.fromPosition.Y, routeData.fromPosition.Z + 0);
                TransLinearray[currentLine++].Position = new Vector3(routeData.toPosition.X, routeData.toPosition.Y, routeData.toPosition.Z + 0);

                // The buffer is sized as 6 vertices times the PositionOnly stride, in the Managed
                // pool like the meshes.
                vbBoundaryNormal = new VertexBuffer(device, numberOfBoundaryLinesNormal * 2 * CustomVertex.PositionOnly.StrideSize, Usage.WriteOnly, CustomVertex.PositionOnly.Format, Pool.Managed);
                using (DataStream data = vbBoundaryNormal.Lock(0, 0, LockFlags.None))
                {
                    data.WriteRange(TransLinearray);
                }

                vbBoundaryNormal.Unlock();
            }
        }


        /// <summary>
        /// Clears each of the sub-objects.
        /// </summary>
        public void Clear()
        {
            // Each of the five sub-objects is cleared in turn; a null one is skipped.
            if (pavement != null) pavement.Clear();
            if (road != null) road.Clear();
            if (reservation != null) reservation.Clear();
            if (unclassified != null) unclassified.Clear();
            if (capping != null) capping.Clear();
        }


        /// <summary>
        /// Called to render this <see cref="RouteObject"/> object.
        /// </summary>
        /// <param name="device">The SharpDX.Direct3D9.<see cref="Device"/> to be used for rendering.</param>
        /// <param name="effect">The <see cref="Effect"/> to be used for rendering.</param>
        /// <param name="viewMatrix">The view <see cref="Matrix"/>.</param>
        /// <param name="drawPosition"><see cref="Vector3"/> of position at which to render 3D object.</param>
        public void Render(Device device, Effect effect, Matrix viewMatrix, Vector3 drawPosition)
        {
            // The two branches exclude each other. When boundary lines exist, which is only after
            // an empty route, just those are drawn, and only when the effect is the combined
            // renderer; any other effect draws nothing. Otherwise all five RenderObjects render.
            if (numberOfBoundaryLinesNormal > 0 && vbBoundaryNormal != null)
            {
                if (effect == TorraVia.Shaders.ShaderManager.Instance.EffectCombinedRenderer)
                {
                    // The line colour is applied through a device material. With an identity world
                    // transform the line positions are used as built, and drawPosition and
                    // viewMatrix are not applied in this branch.
                    Material m = new Material();
                    m.Diffuse = boundaryLineColorNormal;
                    m.Ambient = m.Diffuse;
                    m.Specular = m.Diffuse;
                    device.Material = m;
                    device.SetTransform(TransformState.World, Matrix.Identity);
                    Vector4 colorAsVec4 = new Vector4(boundaryLineColorNormal.R / 255f,
                                                          boundaryLineColorNormal.G / 255f,
                                                          boundaryLineColorNormal.B / 255f,
                                                          boundaryLineColorNormal.A / 255f);
                    // A LineList of 3 primitives reads 6 vertices, which is the whole buffer.
                    device.VertexFormat = CustomVertex.PositionOnly.Format;
                    device.SetStreamSource(0, vbBoundaryNormal, 0, CustomVertex.PositionOnly.StrideSize);
                    device.DrawPrimitives(PrimitiveType.LineList, 0, numberOfBoundaryLinesNormal);
                }
            }
            else
            {
                // The parts render in a fixed order: pavement, road, reservation, siding, then
                // capping.
                pavement.Render(device, effect, viewMatrix, drawPosition);
                road.Render(device, effect, viewMatrix, drawPosition);
                reservation.Render(device, effect, viewMatrix, drawPosition);
                unclassified.Render(device, effect, viewMatrix, drawPosition);
                capping.Render(device, effect, viewMatrix, drawPosition);
            }
        }


        #region private methods to compute vertex structures for RouteObject

        #region methods to add siding sections

        /// <summary>
        /// Adds internal siding between 2 defined sections.
        /// </summary>
        /// <param name="verts">Array of <see cref="CustomVertex.PositionNormalTextured"/> to be populated with vertex data.</param>
        /// <param name="iVert">The index of the vertex being populated.</param>
        /// <param name="aRouteData">The <see cref="DataStructures.Routes.RouteData"/> object containing data for this <see cref="RouteObject"/>.</param>
        /// <param name="iSectionIndex">The section index to process.</param>
        /// <param name="isLeft">Is this the left side siding for this section?  If not, the right side siding is added,
        /// i.e. the same from the opposite end.</param>
        private void AddInternalSiding(CustomVertex.PositionNormalTextured[] verts, ref int iVert, DataStructures.Routes.RouteData aRouteData, int iSectionIndex, bool isLeft)
        {
            if (isLeft)
            {
                // Rear corners sit on the trailoff points, offset across the route by the
                // section's left X. Front corners move further along the up-slope direction by the
                // taper length (forward at the from end, backward at the to end) and rise along
                // the slope normal by the section height. The rear, front, front, rear order suits
                // the 0,2,1 / 0,3,2 split.
                Vector3 fromRightrear = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iSectionIndex)));
                Vector3 fromRightfront = Vector3.Add(Vector3.Add(fromRightrear, Vector3.Multiply(aRouteData.UpSlopeUnitVector, aRouteData.TaperLengthFrom)),
                                                                Vector3.Multiply(aRouteData.SlopeNormalVector, aRouteData[iSectionIndex].Height));
                Vector3 toRightrear = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iSectionIndex)));
                Vector3 toRightfront = Vector3.Add(Vector3.Add(toRightrear, Vector3.Multiply(aRouteData.UpSlopeUnitVector, -aRouteData.TaperLengthTo)),
                                                            Vector3.Multiply(aRouteData.SlopeNormalVector, aRouteData[iSectionIndex].Height));

                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRightrear, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRightfront, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRightfront, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRightrear, aRouteData.SlopeNormalVector, 0, 0);
            }
            else
            {
                // This branch matches the left one except that the transverse offset is XRight of
                // the section.
                Vector3 fromRightrear = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iSectionIndex)));
                Vector3 fromRightfront = Vector3.Add(Vector3.Add(fromRightrear, Vector3.Multiply(aRouteData.UpSlopeUnitVector, aRouteData.TaperLengthFrom)),
                                                                Vector3.Multiply(aRouteData.SlopeNormalVector, aRouteData[iSectionIndex].Height));
                Vector3 toRightrear = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iSectionIndex)));
                Vector3 toRightfront = Vector3.Add(Vector3.Add(toRightrear, Vector3.Multiply(aRouteData.UpSlopeUnitVector, -aRouteData.TaperLengthTo)),
                                                            Vector3.Multiply(aRouteData.SlopeNormalVector, aRouteData[iSectionIndex].Height));

                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRightrear, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRightfront, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRightfront, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRightrear, aRouteData.SlopeNormalVector, 0, 0);
            }
        }


        /// <summary>
        /// Adds outside endpoint siding.
        /// </summary>
        /// <param name="verts">Array of <see cref="CustomVertex.PositionNormalTextured"/> to be populated with vertex data.</param>
        /// <param name="iVert">The index of the vertex being populated.</param>
        /// <param name="aRouteData">The <see cref="DataStructures.Routes.RouteData"/> object containing data for this <see cref="RouteObject"/>.</param>
        /// <param name="isLeft">Is this the left siding?  If not, the right side siding is added,
        /// i.e. the same from the opposite end.</param>
        private void AddOutsideSiding(CustomVertex.PositionNormalTextured[] verts, ref int iVert, DataStructures.Routes.RouteData aRouteData, bool isLeft)
        {
            // The left walls use the first section and the right walls use the last.
            int iIndex = 0;
            if (!isLeft)
                iIndex = aRouteData.Count - 1;

            if (isLeft)
            {
                // Four points on the route edge are built: fromPosition, FromTrailoffPoint,
                // ToTrailoffPoint and toPosition, each offset across by the first section's left
                // X. Each point also gets a copy with z set to 0.
                Vector3 fromLeft = Vector3.Add(aRouteData.fromPosition, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iIndex)));
                //Need this to be at z=0
                Vector3 fromLeftOutside = new Vector3(fromLeft.X, fromLeft.Y, 0);
                Vector3 fromRight = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iIndex)));
                Vector3 fromRightOutside = new Vector3(fromRight.X, fromRight.Y, 0);
                Vector3 toRight = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iIndex)));
                Vector3 toRightOutside = new Vector3(toRight.X, toRight.Y, 0);
                Vector3 toLeft = Vector3.Add(aRouteData.toPosition, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iIndex)));
                Vector3 toLeftOutside = new Vector3(toLeft.X, toLeft.Y, 0);

                // Each of the three quads joins points with their z=0 copies: the from end
                // (fromPosition to FromTrailoffPoint), the middle (between trailoff points) and
                // the to end (ToTrailoffPoint to toPosition). A point at z = 2, for example, pairs
                // with its copy at z = 0, making a wall 2 units tall.
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromLeftOutside, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromLeft, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRight, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRightOutside, aRouteData.SlopeNormalVector, 0, 0);

                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRightOutside, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRight, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRight, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRightOutside, aRouteData.SlopeNormalVector, 0, 0);

                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRightOutside, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRight, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toLeft, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toLeftOutside, aRouteData.SlopeNormalVector, 0, 0);
            }
            else
            {
                // The right side repeats the same three quads, offset by XRight of the last
                // section.
                Vector3 fromLeft = Vector3.Add(aRouteData.fromPosition, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iIndex)));
                //Need this to be at z=0
                Vector3 fromLeftOutside = new Vector3(fromLeft.X, fromLeft.Y, 0);
                Vector3 fromRight = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iIndex)));
                Vector3 fromRightOutside = new Vector3(fromRight.X, fromRight.Y, 0);
                Vector3 toRight = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iIndex)));
                Vector3 toRightOutside = new Vector3(toRight.X, toRight.Y, 0);
                Vector3 toLeft = Vector3.Add(aRouteData.toPosition, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iIndex)));
                Vector3 toLeftOutside = new Vector3(toLeft.X, toLeft.Y, 0);

                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromLeftOutside, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromLeft, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRight, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRightOutside, aRouteData.SlopeNormalVector, 0, 0);

                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRightOutside, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(fromRight, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRight, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRightOutside, aRouteData.SlopeNormalVector, 0, 0);

                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRightOutside, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toRight, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toLeft, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(toLeftOutside, aRouteData.SlopeNormalVector, 0, 0);
            }
        }

        #endregion


        /// <summary>
        /// Adds outside endpoint capping.
        /// </summary>
        /// <param name="verts">Array of <see cref="CustomVertex.PositionNormalTextured"/> to be populated with vertex data.</param>
        /// <param name="iVert">The index of the vertex being populated.</param>
        /// <param name="aRouteData">The <see cref="DataStructures.Routes.RouteData"/> object containing data for this <see cref="RouteObject"/>.</param>
        /// <param name="isFrom">Is this the capping for the from end of the route?  If not, the capping for to end is added.</param>
        private void AddCapping(CustomVertex.PositionNormalTextured[] verts, ref int iVert, DataStructures.Routes.RouteData aRouteData, bool isFrom)
        {
            if (isFrom)
            {
                // Corners lie half the route Width to either side of fromPosition and
                // FromTrailoffPoint, so the cap spans the full width between the route end and its
                // trailoff point. A Width of 8, for example, gives offsets of -4 and +4.
                Vector3 position = Vector3.Add(aRouteData.fromPosition, Vector3.Multiply(aRouteData.TransverseUnitVector, -aRouteData.Width / 2));
                Vector3 trail = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, -aRouteData.Width / 2));
                Vector3 position2 = Vector3.Add(aRouteData.fromPosition, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.Width / 2));
                Vector3 trail2 = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.Width / 2));

                verts[iVert++] = new CustomVertex.PositionNormalTextured(position, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(trail, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(position2, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(trail2, aRouteData.SlopeNormalVector, 0, 0);
            }
            else
            {
                // The to-end cap uses the same construction, around toPosition and
                // ToTrailoffPoint.
                Vector3 position = Vector3.Add(aRouteData.toPosition, Vector3.Multiply(aRouteData.TransverseUnitVector, -aRouteData.Width / 2));
                Vector3 trail = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, -aRouteData.Width / 2));
                Vector3 position2 = Vector3.Add(aRouteData.toPosition, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.Width / 2));
                Vector3 trail2 = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.Width / 2));

                verts[iVert++] = new CustomVertex.PositionNormalTextured(position, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(trail, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(position2, aRouteData.SlopeNormalVector, 0, 0);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(trail2, aRouteData.SlopeNormalVector, 0, 0);
            }
        }
        #endregion
    }
}
