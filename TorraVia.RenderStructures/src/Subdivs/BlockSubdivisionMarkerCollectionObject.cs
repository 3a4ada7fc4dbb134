/*
 * Builds and draws the subdivision node markers and route lines for the exploded floor of each
 * selected building block. Update walks the block collection three times with the same filter:
 * first it counts nodes and routes, then it fills node positions with highlight and selection
 * flags, then it fills line vertices split into a normal set and a selected set and uploads them
 * into two vertex buffers. A second Update overload takes node and route collections directly at
 * one height. UpdateHighlightedNodes refreshes only the highlight flags between full updates.
 * Render draws one of three tetrahedron markers per node and then the two line lists.
 */
using System;
using SharpDX.Direct3D9;
using SharpDX;
using TorraVia.DataStructures.Subdiv;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;

namespace TorraVia.RenderStructures.Subdivs
{

    public class BlockSubdivisionMarkerCollectionObject
    {
        /// <summary>
        /// positions, isHighlighted and isSelected are parallel arrays indexed by node. nRoutes and
        /// nRoutesSelected are the line counts that match vbRoutes and vbRoutesSelected. Update
        /// writes all of these and Render reads them.
        /// </summary>
        private Vector3[] positions;
        private bool[] isHighlighted;
        private bool[] isSelected;
        private int nRoutes;
        private int nRoutesSelected;
        /// <summary>
        /// The three meshes differ in base size, color and emissiveness. Render picks one per node,
        /// with selection taking priority over highlight.
        /// </summary>
        private BlockSubdivisionMarkerObject marker;
        private BlockSubdivisionMarkerObject markerHighlighted;
        private BlockSubdivisionMarkerObject markerSelected;
        private VertexBuffer vbRoutes;
        private VertexBuffer vbRoutesSelected;
        /// <summary>
        /// Vertex color written into every route line vertex.
        /// </summary>
        private Color lineColor = Color.DarkRed;

        /// <summary>
        /// These are display settings read by Render. With fixed size on, every marker gets
        /// subdivMarkersSize as its scale; otherwise the scale follows camera height.
        /// </summary>
        public bool isSubdivMarkersFixedSize = true;
        public float subdivMarkersSize = 1.0f;
        public Color subdivMarkersColor = Color.Red;


        /// <summary>
        /// Field initializers have already run here, so the markers are built as normal at 1.0 in
        /// red, highlighted at 1.5 in purple, and selected at 2.0 in red and emissive. Later
        /// changes to subdivMarkersSize do not rebuild these meshes.
        /// </summary>
        public BlockSubdivisionMarkerCollectionObject(Device device)
        {
            marker = new BlockSubdivisionMarkerObject(device, subdivMarkersSize,subdivMarkersColor,false);
            markerHighlighted = new BlockSubdivisionMarkerObject(device, subdivMarkersSize*1.5f, Color.Purple, false);
            markerSelected = new BlockSubdivisionMarkerObject(device, subdivMarkersSize * 2.0f, subdivMarkersColor, true);

        }

        /// <summary>
        /// Recolors all three markers, including the highlighted one, so it no longer shows purple
        /// afterward; only the selected marker stays emissive. The stored color is also used for
        /// the selected route lines in Render.
        /// </summary>
        public void SetColor(Color newColor)
        {
            subdivMarkersColor = newColor;
            marker.SetMaterial(newColor, false);
            markerHighlighted.SetMaterial(newColor, false);
            markerSelected.SetMaterial(newColor, true);
        }

        /// <summary>
        /// A block contributes only if it is selected, is a building, and its exploded floor index
        /// lies in [-NumberOfBasements, NumberOfFloors); with 2 basements and 5 floors that range
        /// is -2 through 4. The three loops below must apply this same filter and route test in the
        /// same order, because the first loop sizes the arrays that the other two fill by running
        /// index.
        /// </summary>
        public void Update(Device device, BlockCollectionData blockCollection, SelectionData selection)
        {
            //Find number of SubdivNodes;
            int nSubdivNodes = 0;
            // Clearing first means an update that finds no nodes leaves positions null, and Render
            // then draws nothing.
            this.positions = null;
            this.isHighlighted = null;
            this.isSelected = null;
            nRoutes = nRoutesSelected = 0;

            // Routes count as selected only when exactly one block is selected and the route
            // belongs to that block. With several blocks selected, selectedBlockID stays -1 and
            // every route goes to the normal set.
            long selectedBlockID = -1;
            if (selection.BlockCollection.Count == 1)
            {
                selectedBlockID = selection.BlockCollection[0].ID;
            }

            foreach (BlockData block in blockCollection)
            {
                if (selection.BlockCollection.GetBlockFromID(block.ID) != null)
                {
                    if (block.Type == BlockData.BlockTypes.Building)
                    {
                        if (block.ExplodedFloorIndex < block.NumberOfFloors && block.ExplodedFloorIndex >= -block.NumberOfBasements)
                        {
                            FloorData building = block.GetExplodedFloorData();

                            if (building.SubdivNodesAll != null)
                            {
                                nSubdivNodes += building.SubdivNodesAll.Count;
                            }
                            if (building.SubdivRoutesAll != null)
                            {
                                
                                for (int j = 0; j < building.SubdivRoutesAll.Count; j++)
                                {
                                    // This test must match the one in the vertex loop, or the
                                    // vertex arrays sized from these counts would be indexed past
                                    // their end.
                                    if(selection.SubdivRoutes.GetRouteFromID(building.SubdivRoutesAll[j].ID)!=null && selectedBlockID == block.ID)
                                    {
                                        nRoutesSelected++;
                                    }
                                    else
                                    {
                                        nRoutes++;
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }

            if (nSubdivNodes > 0)
            {
                this.positions = new Vector3[nSubdivNodes];
                this.isHighlighted = new bool[nSubdivNodes];
                this.isSelected = new bool[nSubdivNodes];

                int index = 0;
                foreach (BlockData block in blockCollection)
                {
                    if (selection.BlockCollection.GetBlockFromID(block.ID) != null)
                    {
                        if (block.Type == BlockData.BlockTypes.Building)
                        {
                            if (block.ExplodedFloorIndex < block.NumberOfFloors && block.ExplodedFloorIndex >= -block.NumberOfBasements)
                            {
                                FloorData building = block.GetExplodedFloorData();

                                // Nodes are placed at the top height of the exploded floor; only X
                                // and Y come from the node itself.
                                float z = block.GetExplodedFloorTopHeight();

                                if (building.SubdivNodesAll != null)
                                {
                                    for (int j = 0; j < building.SubdivNodesAll.Count; j++)
                                    {
                                        positions[index] = new Vector3(building.SubdivNodesAll[j].Position.X, building.SubdivNodesAll[j].Position.Y, z);
                                        isSelected[index] = false;
                                        isHighlighted[index] = building.SubdivNodesAll[j].isHighlighted;
                                        // A node is selected if any entry of selection.SubdivNodes
                                        // compares == to it. The check is a linear scan for each
                                        // node.
                                        for (int k = 0; k <= selection.SubdivNodes.Count - 1; k++)
                                        {
                                            if (selection.SubdivNodes[k] == building.SubdivNodesAll[j])
                                            {
                                                this.isSelected[index] = true;
                                                break;
                                            }
                                        }
                                        index++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Old buffers are released before new ones are made. A buffer stays null when its
            // count is zero, and Render checks for that.
            if (this.vbRoutes != null) this.vbRoutes.Dispose();
            if (this.vbRoutesSelected != null) this.vbRoutesSelected.Dispose();
            this.vbRoutes = null;
            this.vbRoutesSelected = null;
            CustomVertex.PositionColored[] vertices = null;
            CustomVertex.PositionColored[] verticesSelected = null;
            // Each route takes two vertices, its from end and its to end, so each array holds
            // twice its route count.
            if (nRoutes > 0)
            {
                vertices = new CustomVertex.PositionColored[nRoutes * 2];
            }
            if (nRoutesSelected > 0)
            {
                verticesSelected = new CustomVertex.PositionColored[nRoutesSelected * 2];
            }
            int index2 = 0;
            int indexSelected = 0;

            foreach (BlockData block in blockCollection)
            {
                if (selection.BlockCollection.GetBlockFromID(block.ID) != null)
                {
                    if (block.Type == BlockData.BlockTypes.Building)
                    {
                        if (block.ExplodedFloorIndex < block.NumberOfFloors && block.ExplodedFloorIndex >= -block.NumberOfBasements)
                        {
                            float z = block.GetExplodedFloorTopHeight();

                            FloorData building = block.GetExplodedFloorData();

                            if (building.SubdivRoutesAll != null)
                            {
                                for (int j = 0; j < building.SubdivRoutesAll.Count; j++)
                                {
                                    if (selection.SubdivRoutes.GetRouteFromID(building.SubdivRoutesAll[j].ID) != null && selectedBlockID == block.ID)
                                    {
                                        verticesSelected[indexSelected].Position = new Vector3(building.SubdivRoutesAll[j].fromPosition.X, building.SubdivRoutesAll[j].fromPosition.Y, z + 0.1f);
                                        verticesSelected[indexSelected].Color = (ColorBGRA)(lineColor);

                                        verticesSelected[indexSelected + 1].Position = new Vector3(building.SubdivRoutesAll[j].toPosition.X, building.SubdivRoutesAll[j].toPosition.Y, z + 0.1f);
                                        verticesSelected[indexSelected + 1].Color = (ColorBGRA)(lineColor);
                                        indexSelected = indexSelected + 2;
                                    }
                                    else
                                    {
                                        vertices[index2].Position = new Vector3(building.SubdivRoutesAll[j].fromPosition.X, building.SubdivRoutesAll[j].fromPosition.Y, z + 0.01f);
                                        vertices[index2].Color = (ColorBGRA)(lineColor);

                                        vertices[index2 + 1].Position = new Vector3(building.SubdivRoutesAll[j].toPosition.X, building.SubdivRoutesAll[j].toPosition.Y, z + 0.01f);
                                        vertices[index2 + 1].Color = (ColorBGRA)(lineColor);
                                        index2 = index2 + 2;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (nRoutes > 0)
            {
                // The buffer size is in bytes: vertex count times stride. Lock(0, 0) maps the
                // whole buffer, and the vertices are copied in before Unlock.
                this.vbRoutes = new VertexBuffer(device, nRoutes * 2 * CustomVertex.PositionColored.StrideSize, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Managed);
                using (SharpDX.DataStream verticesStream = vbRoutes.Lock(0, 0, LockFlags.None))
                {
                    verticesStream.WriteRange(vertices);
                }
                vbRoutes.Unlock();
            }
            if (nRoutesSelected > 0)
            {
                this.vbRoutesSelected = new VertexBuffer(device, nRoutesSelected * 2 * CustomVertex.PositionColored.StrideSize, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Managed);
                using (SharpDX.DataStream verticesStream = vbRoutesSelected.Lock(0, 0, LockFlags.None))
                {
                    verticesStream.WriteRange(verticesSelected);
                }
                vbRoutesSelected.Unlock();
            }
        }

        /// <summary>
        /// Replaces node positions and normal route lines from explicit collections, all placed at
        /// the given height. Only positions, nRoutes and vbRoutes are replaced. The flag arrays,
        /// nRoutesSelected and vbRoutesSelected keep what an earlier call left, and Render checks
        /// the flag arrays' length before indexing them.
        /// </summary>
        public void Update(Device device, SubdivNodeCollection subdivNodes, SubdivRouteCollection subdivRoutes, float height)
        {
            int nSubdivNodes = subdivNodes.Count;
            this.nRoutes = subdivRoutes.Count;
            this.positions = null;

            if (nSubdivNodes > 0)
            {
                this.positions = new Vector3[nSubdivNodes];

                for (int i = 0; i < nSubdivNodes; i++)
                {
                    positions[i] = new Vector3(subdivNodes[i].Position.X, subdivNodes[i].Position.Y,height);
                }
            }

            if (this.vbRoutes != null) this.vbRoutes.Dispose();
            this.vbRoutes = null;
            CustomVertex.PositionColored[] vertices = null;
            if (nRoutes > 0)
            {
                vertices = new CustomVertex.PositionColored[nRoutes * 2];
                for (int i = 0; i < nRoutes; i++)
                {
                    // Vertex 2i is the route's from end and 2i+1 is its to end, so route 3 uses
                    // vertices 6 and 7.
                    vertices[2 * i].Position = new Vector3(subdivRoutes[i].fromPosition.X, subdivRoutes[i].fromPosition.Y, height + 0.00f);
                    vertices[2 * i].Color = (ColorBGRA)(lineColor);

                    vertices[2 * i + 1].Position = new Vector3(subdivRoutes[i].toPosition.X, subdivRoutes[i].toPosition.Y, height + 0.00f);
                    vertices[2 * i + 1].Color = (ColorBGRA)(lineColor);
                }
                this.vbRoutes = new VertexBuffer(device, nRoutes * 2 * CustomVertex.PositionColored.StrideSize, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Managed);
                using (SharpDX.DataStream verticesStream = vbRoutes.Lock(0, 0, LockFlags.None))
                {
                    verticesStream.WriteRange(vertices);
                }
                vbRoutes.Unlock();
            }
        }

        /// <summary>
        /// Copies each node's isHighlighted flag into the existing array without rebuilding
        /// anything else, and does nothing before a full Update has built the array. It walks
        /// mainData.Blocks with a filter equivalent to Update's, so flags land on the right
        /// positions only if that list yields the same blocks in the same order as the collection
        /// given to Update. The index stops at the array length.
        /// </summary>
        public void UpdateHighlightedNodes(MainDataStructure mainData)
        {
            if (this.isHighlighted == null)
            {
                return;
            }

            int index = 0;
            for (int i = 0; i < mainData.Blocks.Count; i++)
            {
                if (mainData.Blocks[i].Type == BlockData.BlockTypes.Building)
                {
                    if (mainData.Selection.BlockCollection.GetBlockFromID(mainData.Blocks[i].ID) != null)
                    {
                        if (mainData.Blocks[i].ExplodedFloorIndex >= -mainData.Blocks[i].NumberOfBasements && mainData.Blocks[i].ExplodedFloorIndex < mainData.Blocks[i].NumberOfFloors)
                        {
                            FloorData building = mainData.Blocks[i].GetExplodedFloorData();


                            if (building.SubdivNodesAll != null)
                            {
                                for (int j = 0; j < building.SubdivNodesAll.Count && index < this.isHighlighted.Length; j++)
                                {
                                    this.isHighlighted[index] = building.SubdivNodesAll[j].isHighlighted;
                                    index++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws every node marker, then the normal route lines, then the selected ones. Returning
        /// while positions is null also skips the route lines.
        /// </summary>
        public void Render(Device device, Effect effect, Matrix ViewMatrix)
        {
            if (this.positions == null)
            {
                return;
            }

            // Fixed size clamps the scale to at least 0.001, so a zero or negative setting still
            // gives a tiny marker.
            if (isSubdivMarkersFixedSize)
            {
                marker.scale = markerHighlighted.scale = markerSelected.scale = Math.Max(1e-3f, subdivMarkersSize);
            }

            for (int i = 0; i < positions.Length; i++)
            {
                // A node falls back to the plain marker when the flag arrays are missing or
                // shorter than positions.
                if (isHighlighted != null && this.isSelected != null)
                {
                    if (i < isHighlighted.Length)
                    {
                        if (this.isSelected[i])
                        {
                            if (!isSubdivMarkersFixedSize)
                            {
                                // The scale grows with the vertical gap between the
                                // ViewPoint.Instance position and the node, capped at 3. A camera
                                // 100 units above gives 0.01 + 1.0 = 1.01; one 500 units above
                                // gives 5.01, which is clipped to 3.
                                markerSelected.scale = Math.Min(0.01f + Math.Abs(ViewPoint.Instance.Position.Z - positions[i].Z) * 0.01f, 3.0f);
                            }
                            markerSelected.Render(device, effect, ViewMatrix, positions[i]);
                        }
                        else if (isHighlighted[i])
                        {
                            if (!isSubdivMarkersFixedSize)
                            {
                                markerHighlighted.scale = Math.Min(0.01f + Math.Abs(ViewPoint.Instance.Position.Z - positions[i].Z) * 0.01f, 3.0f);
                            }
                            markerHighlighted.Render(device, effect, ViewMatrix, positions[i]);
                        }
                        else
                        {
                            if (!isSubdivMarkersFixedSize)
                            { 
                                marker.scale = Math.Min(0.01f + Math.Abs(ViewPoint.Instance.Position.Z - positions[i].Z) * 0.01f, 3.0f);
                            }
                            marker.Render(device, effect, ViewMatrix, positions[i]);
                        }
                    }
                    else
                    {
                        if (!isSubdivMarkersFixedSize)
                        {
                            marker.scale = Math.Min(0.01f + Math.Abs(ViewPoint.Instance.Position.Z - positions[i].Z) * 0.01f, 3.0f);
                        }
                        marker.Render(device, effect, ViewMatrix, positions[i]);
                    }
                }
                else
                {
                    if (!isSubdivMarkersFixedSize)
                    {
                        marker.scale = Math.Min(0.01f + Math.Abs(ViewPoint.Instance.Position.Z - positions[i].Z) * 0.01f, 3.0f);
                    }
                    marker.Render(device, effect, ViewMatrix, positions[i]);
                }
            }

            // Normal lines use a black material at the identity world transform, since their
            // vertices already hold world positions. The primitive count is the line count because
            // a line list uses two vertices per line.
            if (this.vbRoutes != null && nRoutes > 0)
            {
                Material material2 = new Material();
                material2.Diffuse = Color.Black;
                material2.Ambient = material2.Diffuse;
                material2.Specular = material2.Diffuse;
                device.Material = material2;
                device.SetTransform(TransformState.World, SharpDX.Matrix.Identity);
                device.VertexFormat = CustomVertex.PositionColored.Format;
                device.SetStreamSource(0, vbRoutes, 0, CustomVertex.PositionColored.StrideSize);
                device.DrawPrimitives(PrimitiveType.LineList, 0, nRoutes);
            }

            // Selected lines use the marker color as an emissive material.
            if (this.vbRoutesSelected != null && nRoutesSelected > 0)
            {
                Material material3 = new Material();
                material3.Diffuse = subdivMarkersColor;
                material3.Ambient = material3.Diffuse;
                material3.Specular = material3.Diffuse;
                material3.Emissive = material3.Diffuse;
                device.Material = material3;
                device.SetTransform(TransformState.World, SharpDX.Matrix.Identity);
                device.VertexFormat = CustomVertex.PositionColored.Format;
                device.SetStreamSource(0, vbRoutesSelected, 0, CustomVertex.PositionColored.StrideSize);
                device.DrawPrimitives(PrimitiveType.LineList, 0, nRoutesSelected);
            }
        }
    }

}
