/*
 * Builds and draws Direct3D9 meshes for many simple trees. Each tree is a six-sided tapered trunk
 * with a stack of twelve-sided rings on top that forms an ellipsoidal canopy. Update gathers trees
 * from route sections, standalone tree data and non-building blocks into parallel per-tree arrays.
 * It then splits the trees across RenderObjects so that none holds more than MaxVerticesPerObject
 * vertices. UpdateTreeRenderObject writes each object's vertex bytes, index buffer, colour-map
 * texture and ID threshold lists, and the constructor builds one default tree to capture the
 * vertex normals that later builds reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct3D9;
using TorraVia.Textures;
using System.Drawing;
using TorraVia.RenderStructures.Utils;

using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.Utils;


namespace TorraVia.RenderStructures.RoadObjects
{
    public class TreeCollectionObject
    {
        /// <summary>
        /// Vertex and face counts follow from these three values: with 8, 12 and 6, each tree has
        /// 6*2+8*12+2 = 110 vertices and 6*2+12*7*2+12*2 = 204 triangles. The azimuth tables and
        /// TreeNormals are sized from these values in the constructor, so changing them later
        /// leaves those arrays at the old sizes.
        /// </summary>
        public int NCanopyHeights = 8;
        public int NCanopyAzimuths = 12;
        public int NTrunkAzimuths = 6;

        /// <summary>
        /// When true, Update returns at once and leaves the meshes as they were.
        /// </summary>
        public bool isSuppress;

        /// <summary>
        /// Unit direction vectors around the z axis, with N+1 entries each; the last entry repeats
        /// the first, and the geometry loops read only the first N.
        /// </summary>
        private Vector3[] CanopyAzimuths, TrunkAzimuths;
        private RenderObjectCollection treeRenderObjects;

        private int NFacesPerTree, NVerticesPerTree;
        private int NumberOfFaces, NumberOfVertices;
        private int NColours, NRenderObjects;

        private System.Drawing.Color TrunkColor = System.Drawing.Color.BurlyWood;

        /// <summary>
        /// Parallel per-tree arrays filled by Update and indexed by tree slot, from which
        /// UpdateTreeRenderObject reads a contiguous range. They are reallocated only when more
        /// trees are needed, so they can be longer than the current tree count.
        /// </summary>
        private float[] CanopyWidth, TrunkWidths, Height, TrunkHeights;
        /// <summary>
        /// Indices into ColorArray, which become texture u coordinates of (index + 0.5) / NColours.
        /// </summary>
        private int[] ColorIndex, TrunkColorIndex;
        /// <summary>
        /// IDs copied onto each tree so UpdateTreeRenderObject can record where they change. Route
        /// trees carry TreeID 0, standalone and block trees carry RouteID 0, and block trees use
        /// the block's ID as their TreeID.
        /// </summary>
        private long[] RouteIDPerTree, TreeIDPerTree, GroupIDPerTree, PhaseIDPerTree;
        private int TreesPerRenderObject;

        private Vector3[] Positions;
        /// <summary>
        /// Normals of one default tree, one per vertex in generation order, captured by
        /// ExtractNormals and copied onto every tree, since all trees share the same vertex layout.
        /// </summary>
        private Vector3[] TreeNormals;

        /// <summary>
        /// Colours of the current build; entry 0 is TrunkColor, which Update adds first, and later
        /// colours are appended once each by AddColorToArrayList.
        /// </summary>
        private ArrayList ColorArray;
        /// <summary>
        /// Scratch bytes that vertices are written into before being copied into a vertex buffer in
        /// one block.
        /// </summary>
        private FloatToByteConverter floatToByteConverter;

        public int alpha = 100;   // alpha setting when transparency enabled
        public int BaseAlpha = 255; // normal alpha values
        public int HiddenAlpha = 100;   // alpha setting when hidden via visibility phase group

        // use this to make new render object when we hit this limit:
        private int MaxVerticesPerObject = 30000;

        #region 'Constructors')

        public TreeCollectionObject(Device device)
        {
            CanopyAzimuths = new Vector3[NCanopyAzimuths + 1];
            for (int c = 0; c <= NCanopyAzimuths; c++)
            {
                // Angle c*2π/N; with 12 canopy azimuths the step is 30 degrees, and c = 12 gives
                // the same direction as c = 0.
                CanopyAzimuths[c] = new Vector3((float)Math.Cos(c * Math.PI * 2.0 / NCanopyAzimuths), (float)Math.Sin(c * Math.PI * 2.0 / NCanopyAzimuths), 0);
            }
            TrunkAzimuths = new Vector3[NTrunkAzimuths + 1];
            for (int c = 0; c <= NTrunkAzimuths; c++)
            {
                TrunkAzimuths[c] = new Vector3((float)Math.Cos(c * Math.PI * 2.0 / NTrunkAzimuths), (float)Math.Sin(c * Math.PI * 2.0 / NTrunkAzimuths), 0);
            }

            treeRenderObjects = new RenderObjectCollection();

            // With 30000 vertices this is 1,056,000 bytes, room for 33000 vertices; all the
            // vertices of one render object are staged here.
            this.floatToByteConverter.Bytes = new byte[(int)(32 * this.MaxVerticesPerObject * 1.1)]; //custom vertex is 8 floats, so 32 bytes, 10% buffer

            // Must run after the byte buffer exists, because it builds a tree through Update.
            ExtractNormals(device);
        }

        /// <summary>
        /// Builds one tree from a default TreeData and copies its vertex normals into TreeNormals.
        /// TreeNormals is newly allocated with zeros, so that build writes zero normals and then,
        /// seeing TreeNormals[0].X == 0, asks the mesh to compute normals; those computed values
        /// are what is read back here. The render objects are cleared afterwards.
        /// </summary>
        private void ExtractNormals(Device device)
        {
            NVerticesPerTree = NTrunkAzimuths * 2 + NCanopyHeights * NCanopyAzimuths + 2;

            TreeNormals = new Vector3[NVerticesPerTree];
            Update(device, new TreeData());
            // At construction isVisible is true and isSuppress is false, so Update builds. The
            // Count check covers a build that produced no render object, which would leave
            // TreeNormals all zero.
            if (treeRenderObjects.Count > 0)
            {
                DataStream l_stream = treeRenderObjects[0].objectMesh.VertexBuffer.Lock(0, 0, LockFlags.ReadOnly);
                // Each vertex is 32 bytes, eight floats: position at offset 0, normal at 12 and
                // texture coordinates at 24. Only the vertices of the single tree are read.
                byte[] bytes = new byte[32 * NVerticesPerTree];
                l_stream.Read(bytes, 0, 32 * NVerticesPerTree);
                for (int c = 0; c < NVerticesPerTree; c++)
                {
                    TreeNormals[c].X = BitConverter.ToSingle(bytes, c * 32 + 12); //first 3 floats are position, next 3 are norm
                    TreeNormals[c].Y = BitConverter.ToSingle(bytes, c * 32 + 16);
                    TreeNormals[c].Z = BitConverter.ToSingle(bytes, c * 32 + 20);
                }
                treeRenderObjects[0].objectMesh.VertexBuffer.Unlock();
            }
            treeRenderObjects.Clear();
        }
        #endregion

        private bool l_isTransparent;
        /// <summary>
        /// Setting this reapplies the materials to every existing render object, so the alpha
        /// change takes effect without a rebuild.
        /// </summary>
        public bool isTransparent
        {
            get { return l_isTransparent; }
            set
            {
                l_isTransparent = value;
                for (int i = 0; i < this.treeRenderObjects.Count; i++)
                {
                    this.SetMaterials(this.treeRenderObjects[i]);
                }
            }
        }

        /// <summary>
        /// Call this after changing alpha, BaseAlpha or HiddenAlpha, since those fields are read
        /// only when the materials are set.
        /// </summary>
        public void SetMaterials()
        {
            for (int i = 0; i < this.treeRenderObjects.Count; i++)
            {
                this.SetMaterials(this.treeRenderObjects[i]);
            }
        }

        private bool l_isVisible = true;

        /// <summary>
        /// Pushes the value to each existing render object. While it is false, Update also skips
        /// rebuilding, so data changes made in the meantime appear only after a later Update.
        /// </summary>
        public bool isVisible
        {
            get { return l_isVisible; }
            set
            {
                this.l_isVisible = value;
                for (int i = 0; i < this.treeRenderObjects.Count; i++)
                {
                    this.treeRenderObjects[i].isVisible = value;
                }
            }
        }

        private Vector3 l_Position;
        /// <summary>
        /// Used as the draw position by the three-argument Render overload.
        /// </summary>
        public Vector3 Position
        {
            get { return l_Position; }
            set
            {
                this.l_Position = value;
            }
        }

        /// <summary>
        /// Fills the three materials that InitializeTreeRenderObject allocates. Materials 0 and 1
        /// use the current alpha (alpha when transparent, otherwise BaseAlpha), and material 1 adds
        /// an emissive term. Material 2 uses HiddenAlpha for trees hidden through group or phase
        /// visibility.
        /// </summary>
        private void SetMaterials(RenderObject renderObject)
        {
            int l_nAlpha = 255;
            if ((this.l_isTransparent))
            {
                l_nAlpha = this.alpha;
            }
            else
            {
                l_nAlpha = this.BaseAlpha;
            }

            renderObject.materials[0] = new Material();  // trunk
            renderObject.materials[0].Diffuse = new SharpDX.Color4(System.Drawing.Color.WhiteSmoke.R, System.Drawing.Color.WhiteSmoke.G, System.Drawing.Color.WhiteSmoke.B, l_nAlpha);
            renderObject.materials[0].Ambient = renderObject.materials[0].Diffuse;
            renderObject.materials[0].Specular = renderObject.materials[0].Diffuse;
            // Material is a value type, so this copies material 0, and the emissive change below
            // affects material 1 only.
            renderObject.materials[1] = renderObject.materials[0]; // canopy
            renderObject.materials[1].Emissive = new SharpDX.Color4(50, 50, 50, 50);
            renderObject.materials[2].Diffuse = new SharpDX.Color4(System.Drawing.Color.WhiteSmoke.R, System.Drawing.Color.WhiteSmoke.G, System.Drawing.Color.WhiteSmoke.B, this.HiddenAlpha);
            renderObject.materials[2].Ambient = renderObject.materials[2].Diffuse;
            renderObject.materials[2].Specular = renderObject.materials[2].Diffuse;
        }

        /// <summary>
        /// Wraps a single tree in a new collection and rebuilds from it alone, which replaces
        /// whatever the render objects held before.
        /// </summary>
        public void Update(Device device, TreeData treeData)
        {
            TreeCollectionData l_Collection = new TreeCollectionData();
            l_Collection.Add(treeData);
            this.Update(device, (RouteCollectionData)null, l_Collection, (BlockCollectionData)null);

        }

        public void Update(Device device, TreeCollectionData treeCollection)
        {
            this.Update(device, (RouteCollectionData)null, treeCollection, (BlockCollectionData)null);

        }

        /// <summary>
        /// Counts the trees from all three sources and then disposes the textures of every existing
        /// render object and clears it. Next it fills the per-tree arrays in the order routes,
        /// standalone trees, blocks, and hands consecutive slot ranges to each render object.
        /// RouteCollection and BlockCollection may be null, but TreeCollection is dereferenced
        /// directly.
        /// </summary>
        public void Update(Device device, RouteCollectionData RouteCollection, TreeCollectionData TreeCollection, BlockCollectionData BlockCollection)
        {
            if (!(this.isVisible) || this.isSuppress) return;
            int c = 0;
            int i, l;
            double m, n = 0;
            Vector3 o;


            // The list is rebuilt on every call, so colour indices are valid only for the current
            // build.
            if (ColorArray == null) ColorArray = new ArrayList();
            ColorArray.Clear();
            ColorArray.Add(TrunkColor);

            if (RouteCollection != null)
            {
                // This count sizes the per-tree arrays, so it has to agree with the number of
                // trees that the route placement loop below writes.
                for (int p = 0; p <= RouteCollection.Count - 1; p++)
                {
                    c = c + RouteCollection[p].GetNumberOfTrees();
                }
            }
            c = c + TreeCollection.Count;
            if (BlockCollection != null)
            {
                for (int q = 0; q <= BlockCollection.Count - 1; q++)
                {
                    if (BlockCollection[q].Type != BlockData.BlockTypes.Building)
                    {
                        if (BlockCollection[q].BlockAppearance.isDrawTrees)
                        {
                            c = c + BlockCollection[q].BlockAppearance.TreeLocations.Count;
                        }
                    }
                }
            }

            for (int r = 0; r <= treeRenderObjects.Count - 1; r++)
            {
                // Every existing object is cleared, including any beyond the number needed now, so
                // leftover objects from a larger earlier build stay in the collection but empty.
                if (this.treeRenderObjects[r].objectTexture != null) if (!this.treeRenderObjects[r].objectTexture.IsDisposed) this.treeRenderObjects[r].objectTexture.Dispose();
                treeRenderObjects[r].Clear();
            }

            // With no trees, the cleared objects remain and nothing is built.
            if (c == 0)
            {
                return;
            }

            if ((this.Positions == null) || (this.Positions.Length < c))
            {
                this.Positions = new Vector3[c];
                this.CanopyWidth = new float[c];
                this.TrunkWidths = new float[c];
                this.Height = new float[c];
                this.TrunkHeights = new float[c];
                this.ColorIndex = new int[c];
                this.TrunkColorIndex = new int[c];
                this.RouteIDPerTree = new long[c];
                this.TreeIDPerTree = new long[c];
                this.PhaseIDPerTree = new long[c];
                this.GroupIDPerTree = new long[c];
            }
            l = 0;
            if (RouteCollection != null)
            {
                for (int s = 0; s <= RouteCollection.Count - 1; s++)
                {
                    for (int t = 0; t <= RouteCollection[s].Count - 1; t++)
                    {
                        // Only pavement, reservation and shared sections carry trees.
                        if ((RouteCollection[s][t].Type == RouteSectionData.RouteSectionType.Pavement) || (RouteCollection[s][t].Type == RouteSectionData.RouteSectionType.Reservation) || (RouteCollection[s][t].Type == RouteSectionData.RouteSectionType.Shared))
                        {
                            if (RouteCollection[s][t].TreesEnabled)
                            {
                                // o runs from the route's from-trailoff point to its to-trailoff
                                // point, and trees are spread along it with TreesOffset left clear
                                // at each end. For example, length 100, offset 10 and spacing 20
                                // give m = 80 and n = 4, so four trees.
                                o = Vector3.Subtract(RouteCollection[s].ToTrailoffPoint, RouteCollection[s].FromTrailoffPoint);
                                m = (o.Length() - RouteCollection[s][t].TreesOffset * 2);
                                // A spacing below 1 is treated as 1.
                                n = m / Math.Max(1, RouteCollection[s][t].TreesSpacing);
                                i = (int)Math.Floor(n);
                                // A usable length shorter than one spacing still gets one tree,
                                // while a length of zero or less gets none.
                                if ((i == 0) && (m > 0)) i = 1;
                                if (i == 1)
                                {
                                    //single tree; position down middle of lane/median

                                    Positions[l] = Vector3.Add(RouteCollection[s].FromTrailoffPoint, Vector3.Multiply(o, 0.5f));
                                    // Moves sideways to the middle of section t (XLeft(t) minus
                                    // half the section width) along the route's transverse unit
                                    // vector; the next line raises it by the section height.
                                    Positions[l] += Vector3.Multiply(RouteCollection[s].TransverseUnitVector, (RouteCollection[s].XLeft(t) - RouteCollection[s][t].Width * 0.5f));
                                    Positions[l].Z += RouteCollection[s][t].Height;

                                    CanopyWidth[l] = RouteCollection[s][t].TreesCanopyWidth;
                                    Height[l] = RouteCollection[s][t].TreesHeight;
                                    TrunkHeights[l] = RouteCollection[s][t].TreesTrunkHeight;
                                    TrunkWidths[l] = RouteCollection[s][t].TreesTrunkWidth;
                                    ColorIndex[l] = TreeCollectionObject.AddColorToArrayList(this.ColorArray, RouteCollection[s][t].TreesCanopyColor);
                                    TrunkColorIndex[l] = TreeCollectionObject.AddColorToArrayList(this.ColorArray, RouteCollection[s][t].TreesTrunkColor);
                                    this.RouteIDPerTree[l] = RouteCollection[s].ID;
                                    this.TreeIDPerTree[l] = 0;
                                    this.PhaseIDPerTree[l] = RouteCollection[s].PhaseID;
                                    this.GroupIDPerTree[l] = RouteCollection[s].GroupID;
                                    l++;
                                }
                                if (i > 1)
                                {
                                    //several trees on route section
                                    n = m / (i - 1);
                                    m = o.Length();
                                    // At this point n is the gap between trees and m is the full
                                    // length, so each fraction is (offset + u*gap)/length. In the
                                    // example the gap is 80/3 ≈ 26.7 and the fractions are 0.1,
                                    // 0.367, 0.633 and 0.9, which puts the first and last trees
                                    // exactly TreesOffset from the ends.
                                    for (int u = 0; u <= (i - 1); u++)
                                    {
                                        Positions[l] = Vector3.Add(RouteCollection[s].FromTrailoffPoint, Vector3.Multiply(o, (float)((RouteCollection[s][t].TreesOffset + (u * n)) / m)));
                                        Positions[l] += Vector3.Multiply(RouteCollection[s].TransverseUnitVector, (RouteCollection[s].XLeft(t) - RouteCollection[s][t].Width * 0.5f));
                                        Positions[l].Z += RouteCollection[s][t].Height;

                                        CanopyWidth[l] = RouteCollection[s][t].TreesCanopyWidth;
                                        Height[l] = RouteCollection[s][t].TreesHeight;
                                        TrunkHeights[l] = RouteCollection[s][t].TreesTrunkHeight;
                                        TrunkWidths[l] = RouteCollection[s][t].TreesTrunkWidth;
                                        ColorIndex[l] = TreeCollectionObject.AddColorToArrayList(this.ColorArray, RouteCollection[s][t].TreesCanopyColor);
                                        TrunkColorIndex[l] = TreeCollectionObject.AddColorToArrayList(this.ColorArray, RouteCollection[s][t].TreesTrunkColor);
                                        this.RouteIDPerTree[l] = RouteCollection[s].ID;
                                        this.TreeIDPerTree[l] = 0;
                                        this.GroupIDPerTree[l] = RouteCollection[s].GroupID;
                                        this.PhaseIDPerTree[l] = RouteCollection[s].PhaseID;
                                        l++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Standalone trees use their stored position as it is, with no sideways shift or
            // height offset.
            for (int v = 0; v <= (TreeCollection.Count - 1); v++)
            {
                Positions[l] = TreeCollection[v].Position;
                CanopyWidth[l] = TreeCollection[v].Width;
                TrunkWidths[l] = TreeCollection[v].TrunkWidth;
                Height[l] = TreeCollection[v].Height;
                TrunkHeights[l] = TreeCollection[v].TrunkHeight;
                ColorIndex[l] = TreeCollectionObject.AddColorToArrayList(this.ColorArray, TreeCollection[v].Color);
                TrunkColorIndex[l] = TreeCollectionObject.AddColorToArrayList(this.ColorArray, TreeCollection[v].TrunkColor);
                this.TreeIDPerTree[l] = TreeCollection[v].ID;
                this.RouteIDPerTree[l] = 0;
                this.GroupIDPerTree[l] = TreeCollection[v].GroupID;
                this.PhaseIDPerTree[l] = TreeCollection[v].PhaseID;
                l++;
            }
            if (BlockCollection != null)
            {
                for (int w = 0; w <= BlockCollection.Count - 1; w++)
                {
                    // Uses the same filter as the counting loop above, so the block trees written
                    // here match the ones counted.
                    if (BlockCollection[w].Type != BlockData.BlockTypes.Building)
                    {
                        if (BlockCollection[w].BlockAppearance.isDrawTrees)
                        {
                            for (int x = 0; x <= BlockCollection[w].BlockAppearance.TreeLocations.Count - 1; x++)
                            {
                                Positions[l] = BlockCollection[w].BlockAppearance.TreeLocations[x].Position;
                                CanopyWidth[l] = BlockCollection[w].BlockAppearance.TreeLocations[x].Width;
                                TrunkWidths[l] = BlockCollection[w].BlockAppearance.TreeLocations[x].TrunkWidth;
                                Height[l] = BlockCollection[w].BlockAppearance.TreeLocations[x].Height;
                                TrunkHeights[l] = BlockCollection[w].BlockAppearance.TreeLocations[x].TrunkHeight;
                                ColorIndex[l] = TreeCollectionObject.AddColorToArrayList(this.ColorArray, BlockCollection[w].BlockAppearance.TreeLocations[x].Color);
                                TrunkColorIndex[l] = TreeCollectionObject.AddColorToArrayList(this.ColorArray, BlockCollection[w].BlockAppearance.TreeLocations[x].TrunkColor);
                                this.TreeIDPerTree[l] = BlockCollection[w].ID;
                                this.RouteIDPerTree[l] = 0;
                                GroupIDPerTree[l] = BlockCollection[w].GroupID;
                                this.PhaseIDPerTree[l] = BlockCollection[w].PhaseID;
                                l++;
                            }
                        }
                    }
                }
            }
            // Recomputed on each build from the current shape counts; with the default settings
            // this gives 204 faces per tree.
            this.NFacesPerTree = this.NTrunkAzimuths * 2 + NCanopyAzimuths * (NCanopyHeights - 1) * 2 + NCanopyAzimuths * 2;
            this.NVerticesPerTree = this.NTrunkAzimuths * 2 + NCanopyHeights * NCanopyAzimuths + 2;
            this.NumberOfFaces = c * this.NFacesPerTree;
            this.NumberOfVertices = c * this.NVerticesPerTree;
            this.NColours = ColorArray.Count;
            // Example: 500 trees give 55000 vertices and ceil(55000/30000) = 2 objects.
            // TreesPerRenderObject = 500/2 + 1 = 251, so object 0 gets trees 0 to 250 and object 1
            // gets the remaining 249.
            this.NRenderObjects = (int)(Math.Ceiling((double)NumberOfVertices / MaxVerticesPerObject));
            this.TreesPerRenderObject = c / NRenderObjects + 1;

            for (int y = 0; y < NRenderObjects; y++)
            { //loop over render objects
                // A new object is created only when more are needed than exist; existing objects
                // are reused and rebuilt.
                if (y >= treeRenderObjects.Count)
                {
                    RenderObject z = new RenderObject();
                    InitializeTreeRenderObject(z);
                    treeRenderObjects.Add(z);
                }

                if (y < NRenderObjects - 1)
                {
                    UpdateTreeRenderObject(device, treeRenderObjects[y], y * TreesPerRenderObject, (y + 1) * TreesPerRenderObject - 1);
                }
                else
                { //last one gets leftovers
                    UpdateTreeRenderObject(device, treeRenderObjects[y], y * TreesPerRenderObject, c - 1);
                }
            }

        }

        #region 'LimitBuilding')

        /// <summary>
        /// Allocates three material slots and declares three subsets to match SetMaterials and the
        /// hidden-tree subset passed by HighlightTrees, and marks the object as both casting and
        /// receiving shadows.
        /// </summary>
        private void InitializeTreeRenderObject(RenderObject aRenderObject)
        {
            aRenderObject.materials = new Material[3];
            aRenderObject.isShadowCaster = true;
            aRenderObject.isShadowed = true;
            aRenderObject.nSubsets = (short)3;
            SetMaterials(aRenderObject);
            aRenderObject.isModelEffectOverrideValid = true;

        }

        /// <summary>
        /// Builds one render object from trees iIndexFrom to iIndexTo inclusive. It creates a new
        /// mesh sized for those trees, a fresh colour-map texture, ID threshold lists, vertex bytes
        /// staged in floatToByteConverter and an index buffer. The index offsets assume the fixed
        /// per-tree vertex layout, and an empty range only clears the object.
        /// </summary>
        private void UpdateTreeRenderObject(Device device, RenderObject renderObject, int iIndexFrom, int iIndexTo)
        {
            if (iIndexFrom > iIndexTo)
            {
                renderObject.Clear();
                return;
            }
            int j = iIndexTo - iIndexFrom + 1; //number of trees
            int NumberOfFaces = NFacesPerTree * j;
            int NumberOfVertices = NVerticesPerTree * j;

            renderObject.objectMesh = new CustomMesh(NumberOfFaces, NumberOfVertices, MeshFlags.Managed, VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1, device);

            if (renderObject.objectTexture != null) if (!renderObject.objectTexture.IsDisposed) renderObject.objectTexture.Dispose();
            // The colour map is built from the whole ColorArray, so each object's texture covers
            // every colour. A u of (index + 0.5) / NColours falls in the middle of that colour's
            // column; with 4 colours, index 2 maps to 0.625.
            renderObject.objectTexture = TextureManager.LoadTextureFromBitmap(TorraVia.Utils.Colours.GenerateColorMap(ColorArray), device);
            renderObject.NodeIDThresholds.Clear();
            renderObject.RouteIDThresholds.Clear();
            renderObject.GroupIDThresholds.Clear();
            renderObject.PhaseIDThresholds.Clear();
            // These start at -1 so the first tree of the object records a threshold for each ID,
            // unless that ID is itself -1.
            long l_lastNodeID = -1, l_lastRouteID = -1, l_lastPhaseID = -1, l_lastGroupID = -1;
            int l_nodeVertIndex = 0;
            int l_vIndex = 0; // index of the vertex we are up to in floatToByteConverter.Bytes

            int l_nCurrentNormal = 0;
            for (int s = iIndexFrom; s <= iIndexTo; s++)
            {
                // The normal index restarts for each tree because every tree reuses the same
                // TreeNormals sequence.
                l_nCurrentNormal = 0;

                float l_xTrunk = this.TrunkWidths[s] * 0.5f, l_yTrunk = this.TrunkWidths[s] * 0.5f, l_zTrunkFrom, l_zTrunkTo;
                // The trunk height is clamped between 0 and 99% of the total height. Height 10
                // with TrunkHeight 4 gives a trunk of 4 and a canopy of 6, while TrunkHeight 12
                // gives 9.9 and 0.1.
                float l_zTrunk = Math.Max(0, Math.Min(this.TrunkHeights[s], this.Height[s] * 0.99f));
                float l_zCanopy = this.Height[s] - l_zTrunk; //height of canopy. It extends under the trunk, so hiding the gap between trunk and canopy top
                float l_canopyWidth;
                // With 8 canopy heights this is zCanopy*9/7.5 = 1.2*zCanopy, so the ellipse that
                // sets the ring widths has a vertical semi-axis of 0.6*zCanopy.
                float l_zFix = l_zCanopy * (NCanopyHeights + 1) / (NCanopyHeights - 0.5f); // fix for the reduced width of tree at top of canopy due to the 0.5 canopy height offset from top

                // The ID checks run at every step, but after a tree's first step the IDs already
                // match, so each change is recorded at the tree's first index. That index grows by
                // the same expression as NFacesPerTree, 204 per tree with defaults, so the third
                // tree of an object starts at 408.
                for (;l_nodeVertIndex <= (s-iIndexFrom+1) *(NTrunkAzimuths*2+NCanopyAzimuths*(NCanopyHeights-1)*2+2*NCanopyAzimuths)-1; l_nodeVertIndex ++)
                {
                    
                    if (this.TreeIDPerTree[s] != l_lastNodeID)
                    {
                        l_lastNodeID = this.TreeIDPerTree[s];
                        renderObject.NodeIDThresholds.Add(new RenderObject.AttributeThreshold(l_lastNodeID, l_nodeVertIndex));
                    }
                    if (this.RouteIDPerTree[s] != l_lastRouteID)
                    {
                        l_lastRouteID = this.RouteIDPerTree[s];
                        renderObject.RouteIDThresholds.Add(new RenderObject.AttributeThreshold(l_lastRouteID, l_nodeVertIndex));
                    }
                    if (this.GroupIDPerTree[s] != l_lastGroupID)
                    {
                        l_lastGroupID = this.GroupIDPerTree[s];
                        renderObject.GroupIDThresholds.Add(new RenderObject.AttributeThreshold(l_lastGroupID, l_nodeVertIndex));
                    }
                    if (this.PhaseIDPerTree[s] != l_lastPhaseID)
                    {
                        l_lastPhaseID = this.PhaseIDPerTree[s];
                        renderObject.PhaseIDThresholds.Add(new RenderObject.AttributeThreshold(l_lastPhaseID, l_nodeVertIndex));
                    }
                    
                }
                

                l_xTrunk = this.TrunkWidths[s] * 0.5f;
                l_yTrunk = this.TrunkWidths[s] * 0.5f;
                l_zTrunkFrom = Positions[s].Z;
                l_zTrunkTo = Positions[s].Z + l_zTrunk;



                // The trunk is a ring of bottom/top vertex pairs running from the tree base up to
                // the clamped trunk height, with the top ring at 85% of the bottom radius; v is 0
                // at the bottom and 1 at the top.
                for (int c = 0; c <= NTrunkAzimuths - 1; c++)
                {
                    floatToByteConverter.WritePositionNormalTexturedVertex(l_vIndex,
                    (TrunkAzimuths[c].X * l_xTrunk) + this.Positions[s].X,
                    (TrunkAzimuths[c].Y * l_yTrunk) + this.Positions[s].Y,
                    l_zTrunkFrom,
                    TreeNormals[l_nCurrentNormal].X, TreeNormals[l_nCurrentNormal].Y, TreeNormals[l_nCurrentNormal].Z,
                    (this.TrunkColorIndex[s] + 0.5f) / this.NColours
                    , 0.0f); // left face
                    l_vIndex++;
                    l_nCurrentNormal++;
                    floatToByteConverter.WritePositionNormalTexturedVertex(l_vIndex,
                    (TrunkAzimuths[c].X * l_xTrunk * 0.85f) + this.Positions[s].X,
                    (TrunkAzimuths[c].Y * l_yTrunk * 0.85f) + this.Positions[s].Y,
                    l_zTrunkTo,
                    TreeNormals[l_nCurrentNormal].X, TreeNormals[l_nCurrentNormal].Y, TreeNormals[l_nCurrentNormal].Z,
                    (this.TrunkColorIndex[s] + 0.5f) / this.NColours
                    , 1.0f); // left face
                    l_vIndex++;
                    l_nCurrentNormal++;
                }

                
                // canopy
                for (int c = 0; c <= NCanopyHeights - 1; c++)
                {
                    
                    // This offset h runs from +0.5*zCanopy for ring 0 down to -0.5*zCanopy for the
                    // last ring. The width is half the canopy width scaled by the ellipse, so the
                    // end rings are about 55% of it (sqrt(1 - 0.25/0.36)) and the middle rings are
                    // wider.
                    l_zTrunkFrom = l_zCanopy * 0.5f - l_zCanopy * c / (NCanopyHeights - 1) ;
                    l_canopyWidth = 0.5f * this.CanopyWidth[s] * (float)Math.Sqrt(1 - l_zTrunkFrom * l_zTrunkFrom / (0.25f * l_zFix * l_zFix));
                    // Turns h into an absolute height, which puts ring 0 at the trunk top and the
                    // last ring at the base plus Height.
                    l_zTrunkFrom = l_zCanopy * 0.5f - l_zTrunkFrom + Positions[s].Z + l_zTrunk;
                    for (int d = 0; d <= NCanopyAzimuths - 1; d++)
                    {
                        floatToByteConverter.WritePositionNormalTexturedVertex(l_vIndex,

                        (CanopyAzimuths[d].X * l_canopyWidth) + this.Positions[s].X,
                        (CanopyAzimuths[d].Y * l_canopyWidth) + this.Positions[s].Y,
                        l_zTrunkFrom
                        , TreeNormals[l_nCurrentNormal].X, TreeNormals[l_nCurrentNormal].Y, TreeNormals[l_nCurrentNormal].Z,
                        (this.ColorIndex[s] + 0.5f) / this.NColours
                        , 0.0f); // canopy 
                        l_vIndex++;
                        l_nCurrentNormal++;
                    }
                }

                // Centre vertex at trunk-top height, used to close the lowest canopy ring.
                floatToByteConverter.WritePositionNormalTexturedVertex(l_vIndex, this.Positions[s].X, this.Positions[s].Y, this.Positions[s].Z + l_zTrunk, TreeNormals[l_nCurrentNormal].X, TreeNormals[l_nCurrentNormal].Y, TreeNormals[l_nCurrentNormal].Z, (this.ColorIndex[s] + 0.5f) / this.NColours, 1.0f);
                l_vIndex++;
                l_nCurrentNormal++;
                // Apex vertex, 3% of the canopy height above the last ring, used to close the top.
                floatToByteConverter.WritePositionNormalTexturedVertex(l_vIndex, this.Positions[s].X, this.Positions[s].Y, this.Positions[s].Z + this.Height[s] + l_zCanopy * 0.03f, TreeNormals[l_nCurrentNormal].X, TreeNormals[l_nCurrentNormal].Y, TreeNormals[l_nCurrentNormal].Z, (this.ColorIndex[s] + 0.5f) / this.NColours, 1.0f);

                l_vIndex++;
                l_nCurrentNormal++;
            }

            // set bytes to vertex buffer directly for speed

            DataStream l_stream = renderObject.objectMesh.VertexBuffer.Lock(0, 0, SharpDX.Direct3D9.LockFlags.None);
            // Copies only the bytes written for this object's vertices, 32 per vertex.
            l_stream.Write(floatToByteConverter.Bytes, 0, l_vIndex * 32);
            renderObject.objectMesh.VertexBuffer.Unlock();



            #region 'Build index buffer'

            //  Index buffer
            //  colours are index into texture along x: vertex.colour = {index + 0.5)/ (nColours)
            //  indices run 0-> nColours -1

            UInt32[] g_iIndexBuffer = new UInt32[3 * NumberOfFaces];

           

            // Distance from the start of the last canopy ring back to ring 0: 12*7 = 84 with
            // defaults.
            int l_nCanopyTrunkOffset = this.NCanopyAzimuths * (this.NCanopyHeights - 1);

            int i, k, l;
            for (int s = iIndexFrom; s <= iIndexTo; s++)
            {
                // k is this tree's first vertex within the object (110 per tree) and i its first
                // index (3*204 per tree), both following the write order of the vertex loop above.
                k = (s - iIndexFrom) * (this.NTrunkAzimuths * 2 + this.NCanopyHeights * this.NCanopyAzimuths + 2);
                i = 3 * (s - iIndexFrom) * (this.NTrunkAzimuths * 2 + this.NCanopyAzimuths * (this.NCanopyHeights - 1) * 2 + 2 * NCanopyAzimuths);

                // trunk facets
                for (int c = 0; c <= NTrunkAzimuths - 1; c++)
                {
                    l = c + 1;
                    if (l == this.NTrunkAzimuths) l = 0;
                    // Each trunk quad uses bottom 2c, top 2c+1 and the next azimuth's pair,
                    // wrapping to 0. It forms triangles (bottom c, bottom next, top c) and (bottom
                    // next, top next, top c); Render culls counterclockwise triangles, so this
                    // winding decides which side is drawn.
                    g_iIndexBuffer[i] = (UInt32)(k + c * 2);
                    g_iIndexBuffer[i + 2] = (UInt32)(k + c * 2 + 1);
                    g_iIndexBuffer[i + 1] = (UInt32)(k + l * 2);
                    g_iIndexBuffer[i + 3] = (UInt32)(k + l * 2);
                    g_iIndexBuffer[i + 5] = (UInt32)(k + c * 2 + 1);
                    g_iIndexBuffer[i + 4] = (UInt32)(k + l * 2 + 1);
                    i = i + 6;
                }
                // Skips past the 12 trunk vertices to ring 0 of the canopy.
                k = k + (NTrunkAzimuths) * 2;
                // canopy facets
                for (int c = 0; c <= NCanopyHeights - 2; c++)
                {
                    for (int d = 0; d <= NCanopyAzimuths - 1; d++)
                    {
                        l = d + 1;
                        if (l == NCanopyAzimuths) l = 0;
                        // Joins ring vertex d to the same azimuth one ring up (+NCanopyAzimuths)
                        // and to the next azimuth, wrapping at NCanopyAzimuths, with the same
                        // winding as the trunk.
                        g_iIndexBuffer[i] = (UInt32)(k + d);
                        g_iIndexBuffer[i + 2] = (UInt32)(k + d + NCanopyAzimuths);
                        g_iIndexBuffer[i + 1] = (UInt32)(k + l);
                        g_iIndexBuffer[i + 3] = (UInt32)(k + l);
                        g_iIndexBuffer[i + 5] = (UInt32)(k + d + NCanopyAzimuths);
                        g_iIndexBuffer[i + 4] = (UInt32)(k + l + NCanopyAzimuths);
                        i = i + 6;
                    }
                    // After the seven bands, k points at the start of the last ring, which is the
                    // tree's base vertex plus 96 with defaults.
                    k = k + NCanopyAzimuths;
                }
                //canopy top
                for (int d = 0; d <= NCanopyAzimuths - 1; d++)
                {
                    l = d + 1;
                    if (l == NCanopyAzimuths) l = 0;
                    // k + NCanopyAzimuths is the centre vertex at trunk-top height and k -
                    // l_nCanopyTrunkOffset is ring 0, so this fan closes the bottom of the canopy.
                    g_iIndexBuffer[i] = (UInt32)(k + NCanopyAzimuths);
                    g_iIndexBuffer[i + 1] = (UInt32)(k - l_nCanopyTrunkOffset + l);
                    g_iIndexBuffer[i + 2] = (UInt32)(k - l_nCanopyTrunkOffset + d);
                    i = i + 3;
                }
                // tree top
                for (int d = 0; d <= NCanopyAzimuths - 1; d++)
                {
                    l = d + 1;
                    if (l == NCanopyAzimuths) l = 0;
                    // k + NCanopyAzimuths + 1 is the apex vertex, so this fan closes the last
                    // ring.
                    g_iIndexBuffer[i] = (UInt32)(k + NCanopyAzimuths + 1);
                    g_iIndexBuffer[i + 1] = (UInt32)(k + d);
                    g_iIndexBuffer[i + 2] = (UInt32)(k + l);
                    i = i + 3;
                }

            }
            renderObject.objectMesh.SetIndices(g_iIndexBuffer, device);
            // TreeNormals[0].X is zero in the build made by ExtractNormals, since the array is new
            // then; the normals computed in that build are the ones ExtractNormals reads back.
            if (this.TreeNormals[0].X == 0) renderObject.objectMesh.ComputeNormals();
            #endregion
        }

        /// <summary>
        /// Returns the index of an equal colour already in the list, or appends the colour and
        /// returns its new index. System.Drawing.Color equality also compares names, so a named
        /// colour and the same ARGB value made with FromArgb get separate entries.
        /// </summary>
        private static int AddColorToArrayList(ArrayList colorArray, System.Drawing.Color color)
        {
            for (int c = 0; c <= (colorArray.Count - 1); c++)
            {
                if ((System.Drawing.Color)colorArray[c] == color)
                {
                    return c;
                }
            }
            colorArray.Add(color);
            return colorArray.Count - 1;
        }
        #endregion

        /// <summary>
        /// Collects the IDs to highlight: selected trees and blocks plus highlighted trees as node
        /// IDs, and selected routes as route IDs. It also collects the IDs of groups and phases
        /// whose visibility is off and passes all of these to every render object. They are
        /// compared against the ID thresholds recorded in UpdateTreeRenderObject.
        /// </summary>
        public void HighlightTrees(Device device, MainDataStructure mainData)
        {
            TreeCollectionData TreeCollection = mainData.Trees;
            SelectionData selection = mainData.Selection;
            List<long> routeIDs = new List<long>();
            List<long> NodeIDs = new List<long>();

            for (int c = 0; c < selection.TreeCollection.Count; c++)
            {
                NodeIDs.Add(selection.TreeCollection[c].ID);
            }
            for (int c = 0; c < selection.BlockCollection.Count; c++)
            {
                NodeIDs.Add(selection.BlockCollection[c].ID);
            }
            for (int c = 0; c < TreeCollection.Count; c++)
            {
                if (TreeCollection[c].isHighlighted)
                {
                    NodeIDs.Add(TreeCollection[c].ID);
                }
            }

            for (int c = 0; c < selection.RouteCollection.Count; c++)
            {
                routeIDs.Add(selection.RouteCollection[c].ID);
            }


            List<long> groupHides = new List<long>();
            for (int i = 0; i < mainData.Groups.Count; i++)
            {
                if (!mainData.Groups[i].isVisible)
                {
                    groupHides.Add(mainData.Groups[i].ID);
                }
            }

            List<long> phaseHides = new List<long>();
            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                if (!mainData.Phases[i].isVisible)
                {
                    phaseHides.Add(mainData.Phases[i].ID);
                }
            }

            // Hidden trees use subset 2, the HiddenAlpha material, when HiddenAlpha is positive;
            // otherwise subset 3 is passed.
            short hiddenSubset = this.HiddenAlpha > 0 ? (short)2 : (short)3;
            for (int c = 0; c < treeRenderObjects.Count; c++)
            {
                treeRenderObjects[c].SelectID(device, routeIDs, NodeIDs, null, groupHides, phaseHides, hiddenSubset);
            }
        }

        public void Render(Device device, Effect effect, Matrix viewMatrix)
        {
            this.Render(device, effect, viewMatrix, this.l_Position);
        }
        /// <summary>
        /// Turns on counterclockwise culling while the trees draw, then sets culling to none
        /// afterwards rather than restoring whatever state was there before.
        /// </summary>
        public void Render(Device device, Effect effect, Matrix viewMatrix, Vector3 drawPosition)
        {
            device.SetRenderState(SharpDX.Direct3D9.RenderState.CullMode, (int)Cull.Counterclockwise);
            foreach (RenderObject obj in treeRenderObjects)
            {
                obj.Render(device, effect, viewMatrix, drawPosition);
            }
            device.SetRenderState(SharpDX.Direct3D9.RenderState.CullMode, (int)Cull.None);
        }
    }
}
