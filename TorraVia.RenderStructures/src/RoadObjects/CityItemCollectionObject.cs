/*
 * Builds one Direct3D 9 mesh and a colour-map texture containing simple shapes: cuboids, shelters,
 * subway entrances and elliptical cylinders. The shapes come from city items that lack non-empty
 * mesh data, and from the default items of empty meshes placed on blocks that draw 3D models.
 * Update walks the same sources three times in the same order: the first pass sizes the buffers
 * and gives each shape a colour index, the second writes vertices through AddCityItemMeshDataToGS
 * and records ID thresholds at running face offsets, and the third writes indices through
 * AddCityItemMeshDataToIndexBuffer. The passes stay aligned only because they share one filter and
 * identical per-shape counts, so changing a shape's geometry means changing the counting code, the
 * vertex writer and the index writer together. SetMaterials fills three material subsets from the
 * alpha fields, and HighlightSelected gathers selected, highlighted and hidden IDs for SelectID.
 */
using System;

namespace TorraVia.RenderStructures.RoadObjects
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;

    using TorraVia.DataStructures;
    using TorraVia.DataStructures.Blocks;
    using TorraVia.DataStructures.RouteObjects;   
    using TorraVia.DataStructures.Settings;

    using TorraVia.Utils;
    using TorraVia.Textures;

    using Vector3 = SharpDX.Vector3;

    /// <summary>
    /// colorArray and colorIndicesAL are owned here and rebuilt by each Update; objectMesh,
    /// objectTexture, materials and the three ID threshold lists are not declared in this class,
    /// and Update replaces the mesh and texture and clears and refills the threshold lists.
    /// </summary>
    public class CityItemCollectionObject : RenderObject
    {
        #region Variables

        /// <summary>
        /// Cosine table for the cylinder outline, one entry per azimuth step plus a closing entry;
        /// filled once in the constructor and never resized.
        /// </summary>
        private float[] azimuthCosValues;
        /// <summary>
        /// Sine companion to azimuthCosValues, indexed the same way.
        /// </summary>
        private float[] azimuthSinValues;
        /// <summary>
        /// Distinct colours used by the current mesh; after each Update starts, index 0 is always
        /// Black, and a colour's position in this list is the colour index baked into vertex
        /// texture coordinates.
        /// </summary>
        private ArrayList colorArray;
        /// <summary>
        /// One colour index per counted shape, in exactly the order the shapes are written later;
        /// the second pass reads it back in sequence through colorCounter.
        /// </summary>
        private List<int> colorIndicesAL;
        /// <summary>
        /// Backing field for isTransparent; assigning through the property is what triggers
        /// SetMaterials.
        /// </summary>
        private bool l_isTransparent;

        /// <summary>
        /// Segments around each cylinder. The trig tables are sized from this value at construction
        /// and the vertex loops read them at indices up to nCylinderAzimuths - 1, so raising it
        /// afterwards would index past the tables. Every cylinder uses 4 × this many vertices and 4
        /// × this many faces.
        /// </summary>
        public int nCylinderAzimuths = 40;
        /// <summary>
        /// Alpha for materials 0 and 1 while isTransparent is true; it is read only when
        /// SetMaterials runs.
        /// </summary>
        public int alpha = 100;
        /// <summary>
        /// Alpha for materials 0 and 1 while isTransparent is false; it is also read only when
        /// SetMaterials runs.
        /// </summary>
        public int baseAlpha = 255;
        /// <summary>
        /// Alpha of material 2; HighlightSelected also uses it to choose subset 2 when it is above
        /// zero and 3 otherwise.
        /// </summary>
        public int hiddenAlpha = 100;
        #endregion

        #region Constructors

        /// <summary>
        /// Field initializers have already run, so Initialize sees the default alphas. With the
        /// default 40 azimuths the tables get 41 entries spaced 2π/40 (9 degrees) apart, and entry
        /// 40 is the same angle as entry 0.
        /// </summary>
        public CityItemCollectionObject()
        {
            Initialize();
            azimuthCosValues = new float[nCylinderAzimuths + 1];
            azimuthSinValues = new float[nCylinderAzimuths + 1];
            // The bound is inclusive so the closing angle is stored too; the cylinder writers only
            // read up to nCylinderAzimuths - 1.
            for (int i = 0; i <= nCylinderAzimuths; i++)
            {
                azimuthCosValues[i] = (float)Math.Cos(i * 2 * Math.PI / nCylinderAzimuths);
                azimuthSinValues[i] = (float)Math.Sin(i * 2 * Math.PI / nCylinderAzimuths);
            }
        }

        /// <summary>
        /// Allocates three material slots for three subsets, sets the shadow and model-effect
        /// override flags, then fills the materials. The array must exist before SetMaterials,
        /// which writes slots 0 to 2 directly.
        /// </summary>
        private void Initialize()
        {
            this.materials = new SharpDX.Direct3D9.Material[3];
            this.isShadowCaster = true;
            this.isShadowed = true;
            this.nSubsets = 3;
            this.SetMaterials();
            this.isModelEffectOverrideValid = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Setting this rebuilds all three materials at once, so changes to alpha or baseAlpha only
        /// take effect if they are made before the assignment (or before another SetMaterials
        /// call).
        /// </summary>
        public bool isTransparent
        {
            get
            {
                return this.l_isTransparent;
            }
            set
            {
                this.l_isTransparent = value;
                this.SetMaterials();
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Rebuilds the three materials from the current alpha fields. Subset 0 is WhiteSmoke with
        /// alpha or baseAlpha as its Diffuse, Ambient and Specular colour. Subset 1 is the same
        /// plus an emissive term. Subset 2 is DarkGray with hiddenAlpha. Colour components are
        /// passed as 0–255 values straight into Color4.
        /// </summary>
        public void SetMaterials()
        {
            // The starting 255 is always replaced by one of the two branches below.
            int matAlpha = 255;

            if (isTransparent)
            {
                matAlpha = alpha;
            }
            else
            {
                matAlpha = baseAlpha;
            }

            materials[0] = new SharpDX.Direct3D9.Material();
            materials[0].Diffuse = new SharpDX.Color4(
                Color.WhiteSmoke.R,
                Color.WhiteSmoke.G,
                Color.WhiteSmoke.B,
                matAlpha);
            materials[0].Ambient = materials[0].Diffuse;
            materials[0].Specular = materials[0].Diffuse;

            // Material is a struct, so this copies subset 0; setting Emissive next changes only
            // subset 1.
            materials[1] = materials[0];
            materials[1].Emissive = new SharpDX.Color4(50, 50, 50, 50);

            // Slot 2 is not freshly constructed like slot 0, so its fields other than Diffuse,
            // Ambient and Specular keep whatever they held before (zero on the first call).
            materials[2].Diffuse = new SharpDX.Color4(
                Color.DarkGray.R,
                Color.DarkGray.G,
                Color.DarkGray.B,
                this.hiddenAlpha);
            materials[2].Ambient = materials[2].Diffuse;
            materials[2].Specular = materials[2].Diffuse;
        }

        /// <summary>
        /// Builds the mesh for one item only: it wraps the item in a new collection and passes no
        /// blocks. The item is drawn only if it has no non-empty mesh data.
        /// </summary>
        public void Update(
            SharpDX.Direct3D9.Device device,
            CityItemData cityItemData,
            MainDataStructure mainData)
        {
            CityItemCollectionData cityItemCollection = new CityItemCollectionData();
            cityItemCollection.Add(cityItemData);
            Update(device, cityItemCollection, null, mainData);
        }

        /// <summary>
        /// Rebuilds the whole mesh and colour texture on every call. Shapes come first from
        /// cityItemCollection. Then, when blockCollection is not null, they come from each block
        /// with IsDraw3DModels set whose model locations refer to mesh data that exists but is
        /// empty; those use the mesh's DefaultCityItemData as the shape. All three passes below
        /// walk the sources in this order.
        /// </summary>
        public void Update(
            SharpDX.Direct3D9.Device device,
            CityItemCollectionData cityItemCollection,
            BlockCollectionData blockCollection,
            MainDataStructure mainData)
        {
            // The previous colour texture is released first; a new one is created further down
            // only when faceCount ends up above zero.
            if (this.objectTexture != null)
            {
                if (!this.objectTexture.IsDisposed)
                {
                    this.objectTexture.Dispose();
                }
            }

            Clear();

            int faceCount, vertexCount, colourCount;
            // Running face count across all shapes; it is the offset stored in each ID threshold,
            // so each shape's faces start where the previous shape's ended.
            int iIDCounter = 0;

            faceCount = vertexCount = 0;

            // colorArray is kept between calls and only emptied, not reallocated.
            if (this.colorArray == null)
            {
                this.colorArray = new ArrayList();
            }
            this.colorArray.Clear();
            // Black must stay at index 0: the floor of every subway entrance samples colour index
            // 0 directly instead of its own colour.
            this.colorArray.Add(Color.Black);

            if (this.colorIndicesAL == null)
            {
                this.colorIndicesAL = new List<int>();
            }
            this.colorIndicesAL.Clear();
            // Create Color Array and Material Colour Indices for all items
            int shapesCounter = 0;
            // This local shadows the inherited objectMesh field, which is why the built mesh is
            // assigned through this.objectMesh further down.
            CityObjectMeshData objectMesh;
            // First pass: totals vertices and faces and assigns a colour index to each shape,
            // without writing geometry.
            foreach (CityItemData currentItem in cityItemCollection)
            {
                // Only items for which this returns false get a built-in shape; the same test
                // excludes the rest in all three passes.
                if (!currentItem.GetIsNonEmptyMeshDataExists(mainData))
                {
                    if (currentItem.AppearanceType == CityItemData.AppearanceTypes.Cuboid)
                    {
                        // Cuboid: six quads of four vertices each need 24 slots in the vertex
                        // array and make 12 triangles (faces); the per-shape sizes here must
                        // match what AddCityItemMeshDataToGS and AddCityItemMeshDataToIndexBuffer
                        // write.
                        faceCount += 12;
                        vertexCount += 24;
                    }

                    // Shelter: one wall quad and one roof quad, 8 vertices and 4 triangles.
                    if (currentItem.AppearanceType == CityItemData.AppearanceTypes.Shelter)
                    {
                        faceCount += 4;
                        vertexCount += 8;
                    }

                    // Subway entrance: a floor quad and three wall quads, 16 vertices and 8
                    // triangles.
                    if (currentItem.AppearanceType == CityItemData.AppearanceTypes.SubwayEntrance)
                    {
                        faceCount += 8;
                        vertexCount += 16;
                    }

                    // Cylinder: a side band of 2n vertices and 2n triangles plus two caps of n
                    // vertices and n triangles each. With n = 40 that is 160 vertices and 160
                    // faces.
                    if (currentItem.AppearanceType == CityItemData.AppearanceTypes.Cylinder)
                    {
                        faceCount += 2 * this.nCylinderAzimuths + 2 * this.nCylinderAzimuths;
                        vertexCount += 2 * this.nCylinderAzimuths + 2 * this.nCylinderAzimuths;
                    }

                    // With land-use default shading a shape takes its own Color1; otherwise it
                    // takes the shading colour of its block. Either way the colour becomes an
                    // index into colorArray, reusing a slot when an equal colour is already there.
                    if (mainData.Settings.BlockShading3DSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUseDefault)
                    {
                        this.colorIndicesAL.Add(AddColorToArrayList(this.colorArray, currentItem.Color1));
                    }
                    else
                    {
                        this.colorIndicesAL.Add(AddColorToArrayList(
                            this.colorArray,
                            currentItem.CityItemBlockData.statShadingColor));
                    }

                    shapesCounter++;
                }
            }

            // Block models add shapes only when the block draws 3D models and a model location
            // points at mesh data that exists but is empty; non-empty meshes add nothing to this
            // object.
            if (blockCollection != null)
            {
                foreach (BlockData block in blockCollection)
                {
                    if (block.IsDraw3DModels == true)
                    {
                        foreach (BlockAppearanceData.ModelLocationData modelLocationData in
                            block.BlockAppearance.ModelLocations)
                        {
                            if (modelLocationData.GetIsMeshDataExists(mainData) == true)
                            {
                                // Embedded and file meshes live in separate stores and are looked
                                // up by the same MeshID, chosen by isMeshEmbedded.
                                if (modelLocationData.isMeshEmbedded == true)
                                {
                                    objectMesh = mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(
                                        modelLocationData.MeshID);
                                }
                                else
                                {
                                    objectMesh = mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(
                                        modelLocationData.MeshID);
                                }
                                
                                if (objectMesh.isEmpty() == true)
                                {
                                    // Any appearance type outside these four adds no geometry but
                                    // still receives a colour index below. This keeps
                                    // colorIndicesAL aligned with the second pass, which advances
                                    // colorCounter for every empty mesh.
                                    if (objectMesh.DefaultCityItemData.AppearanceType == CityItemData.AppearanceTypes.Cuboid)
                                    {
                                        faceCount += 12;
                                        vertexCount += 24;
                                    }
                                    else if (objectMesh.DefaultCityItemData.AppearanceType == CityItemData.AppearanceTypes.Shelter)
                                    {
                                        faceCount += 4;
                                        vertexCount += 8;
                                    }
                                    else if (objectMesh.DefaultCityItemData.AppearanceType == CityItemData.AppearanceTypes.SubwayEntrance)
                                    {
                                        faceCount += 8;
                                        vertexCount += 16;
                                    }
                                    else if (objectMesh.DefaultCityItemData.AppearanceType == CityItemData.AppearanceTypes.Cylinder)
                                    {
                                        faceCount += 2 * this.nCylinderAzimuths + 2 * this.nCylinderAzimuths;
                                        vertexCount += 2 * this.nCylinderAzimuths + 2 * this.nCylinderAzimuths;
                                    }

                                    // For block models, the non-default shading colour comes from
                                    // the block rather than from the default item.
                                    if (mainData.Settings.BlockShading3DSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUseDefault)
                                    {
                                        this.colorIndicesAL.Add(
                                            AddColorToArrayList(this.colorArray, objectMesh.DefaultCityItemData.Color1));
                                    }
                                    else
                                    {
                                        this.colorIndicesAL.Add(AddColorToArrayList(this.colorArray, block.statShadingColor));
                                    }

                                    shapesCounter++;
                                }
                            }
                        }
                    }
                }
            }

            // Nothing is built when no shape contributed geometry; the texture disposed above is
            // then not replaced.
            if (faceCount > 0 && vertexCount > 0)
            {
                // The second pass consumes this array in order, one entry per shape that passed
                // the first-pass filter, including shapes whose type adds no vertices.
                int[] colorIndices = this.colorIndicesAL.ToArray();
                int colorCounter = 0;

                // Holds the default item's own placement while it is borrowed for a model
                // location.
                float savedOrientation = 0.0f;
                Vector3 savedPosition;

                colourCount = this.colorArray.Count;
                // The colour map is generated from colorArray. Vertices select their colour
                // through U = (index + 0.5) / count, so the nColours passed to the vertex writer
                // must be colorArray.Count as it stands here.
                this.objectTexture = TextureManager.LoadTextureFromBitmap(
                    Colours.GenerateColorMap(this.colorArray), device);

                // The thresholds are rebuilt in the same order as the geometry; each one pairs an
                // ID with the first face index of its shape.
                RouteIDThresholds.Clear();              
                GroupIDThresholds.Clear();
                PhaseIDThresholds.Clear();
                
                // The array is sized by vertexCount, so it has room for every vertex written.
                CustomVertex.PositionNormalTextured[] vertices = new CustomVertex.PositionNormalTextured[vertexCount];
                // Next free slot in vertices; after both loops it equals vertexCount, provided the
                // writer emits exactly the counts the first pass added.
                int iVert = 0;
                // Second pass: same filter and order as the first, now writing vertices and
                // thresholds.
                foreach (CityItemData currentItem in cityItemCollection)
                {
                    if (!currentItem.GetIsNonEmptyMeshDataExists(mainData))
                    {
                        // Example: if the first item is a cuboid and the second a shelter, the
                        // second item's thresholds start at face 12, because the cuboid advanced
                        // iIDCounter by 12.
                        this.RouteIDThresholds.Add(new AttributeThreshold(currentItem.ID, iIDCounter));
                        this.GroupIDThresholds.Add(new AttributeThreshold(currentItem.GroupID, iIDCounter));
                        this.PhaseIDThresholds.Add(new AttributeThreshold(currentItem.PhaseID, iIDCounter));

                        // colorIndices[colorCounter] belongs to this item only because the first
                        // pass visited the same items in the same order and added exactly one
                        // index each.
                        AddCityItemMeshDataToGS(vertices, ref iVert, ref iIDCounter, currentItem, colorIndices[colorCounter], this.colorArray.Count);
                        colorCounter++;
                    }
                }

                if (blockCollection != null)
                {
                    foreach (BlockData block in blockCollection)
                    {
                        if (block.IsDraw3DModels == true)
                        {
                            foreach (BlockAppearanceData.ModelLocationData modelLocationData in
                                block.BlockAppearance.ModelLocations)
                            {
                                if (modelLocationData.GetIsMeshDataExists(mainData) == true)
                                {
                                    if (modelLocationData.isMeshEmbedded == true)
                                    {
                                        objectMesh = mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(
                                            modelLocationData.MeshID);
                                    }
                                    else
                                    {
                                        objectMesh = mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(
                                            modelLocationData.MeshID);
                                    }

                                    if (objectMesh.isEmpty() == true)
                                    {
                                        // Every location that uses this mesh shares its default
                                        // item. Its orientation and position are therefore set to
                                        // this location's values just for the vertex write and
                                        // restored right after, so the next location starts from
                                        // the original values.
                                        savedOrientation = objectMesh.DefaultCityItemData.Orientation;
                                        savedPosition = objectMesh.DefaultCityItemData.Position;

                                        objectMesh.DefaultCityItemData.Orientation = modelLocationData.Orientation;
                                        objectMesh.DefaultCityItemData.Position = modelLocationData.Position;

                                        // Route thresholds use the default item's ID, while group
                                        // and phase IDs come from the owning block.
                                        this.RouteIDThresholds.Add(new AttributeThreshold(
                                            objectMesh.DefaultCityItemData.ID,
                                            iIDCounter));
                                        this.GroupIDThresholds.Add(new AttributeThreshold(
                                            block.GroupID,
                                            iIDCounter));
                                        this.PhaseIDThresholds.Add(new AttributeThreshold(
                                            block.PhaseID,
                                            iIDCounter));

                                        AddCityItemMeshDataToGS(
                                            vertices,
                                            ref iVert,
                                            ref iIDCounter,
                                            objectMesh.DefaultCityItemData,
                                            colorIndices[colorCounter],
                                            this.colorArray.Count);

                                        objectMesh.DefaultCityItemData.Orientation = savedOrientation;
                                        objectMesh.DefaultCityItemData.Position = savedPosition;
                                        colorCounter++;
                                    }
                                }
                            }
                        }
                    }
                }

                // The first-pass totals size the mesh; the format flags name position, normal and
                // one texture coordinate set, the three parts each vertex above is built with.
                this.objectMesh = new CustomMesh(
                    faceCount,
                    vertexCount,
                    SharpDX.Direct3D9.MeshFlags.Managed,
                    SharpDX.Direct3D9.VertexFormat.Position | SharpDX.Direct3D9.VertexFormat.Normal | SharpDX.Direct3D9.VertexFormat.Texture1,
                    device);

                // Write vertices to buffer
                using (SharpDX.DataStream vStream = this.objectMesh.VertexBuffer.Lock(0, 0, 0))
                {
                    // Lock(0, 0, 0) locks the whole buffer, and the vertex array written in one
                    // call has exactly the vertexCount the mesh was created with.
                    vStream.WriteRange(vertices);
                }

                // Unlocked after the using block has disposed the stream.
                this.objectMesh.VertexBuffer.Unlock();

                // Write indices to buffer
                uint[] indices = new uint[3 * faceCount];
                // iIndexCounter walks the index array and iVertexCounter the vertex buffer. After
                // the last shape they must reach 3 × faceCount and vertexCount.
                int iIndexCounter = 0;
                uint iVertexCounter = 0;
                // Third pass: same filter and order again, now writing indices. It indexes the
                // collection directly, where the earlier passes used foreach over the same
                // collection.
                for (int i = 0; i < cityItemCollection.Count; i++)
                {
                    if (!cityItemCollection[i].GetIsNonEmptyMeshDataExists(mainData))
                    {
                        AddCityItemMeshDataToIndexBuffer(indices, cityItemCollection[i], ref iIndexCounter, ref iVertexCounter);
                    }
                }

                if (blockCollection != null)
                {
                    foreach (BlockData block in blockCollection)
                    {
                        if (block.IsDraw3DModels == true)
                        {
                            foreach (BlockAppearanceData.ModelLocationData modelLocationData in
                                block.BlockAppearance.ModelLocations)
                            {
                                if (modelLocationData.GetIsMeshDataExists(mainData) == true)
                                {
                                    if (modelLocationData.isMeshEmbedded == true)
                                    {
                                        objectMesh = mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(
                                            modelLocationData.MeshID);
                                    }
                                    else
                                    {
                                        objectMesh = mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(
                                            modelLocationData.MeshID);
                                    }

                                    if (objectMesh.isEmpty() == true)
                                    {
                                        // Only the default item's appearance type matters for
                                        // indices, so the temporary placement used in the second
                                        // pass is not needed here.
                                        AddCityItemMeshDataToIndexBuffer(
                                            indices,
                                            objectMesh.DefaultCityItemData,
                                            ref iIndexCounter, ref iVertexCounter);
                                    }
                                }
                            }
                        }
                    }
                }

                this.objectMesh.SetIndices(indices, device);
                // Called last, once both vertices and indices are in place; the vertex writer
                // stores (0, 0, 1) as every normal.
                this.objectMesh.ComputeNormals();
            }
        }

        /// <summary>
        /// Appends the triangle indices for one shape, counted from the vertex where that shape's
        /// vertices begin. It assumes the vertex order used by AddCityItemMeshDataToGS. It advances
        /// both counters by the same per-shape amounts that the writer and Update's counting pass
        /// use.
        /// </summary>
        private void AddCityItemMeshDataToIndexBuffer(
            uint[] indices,
            CityItemData cityItemData,
            ref int iIndexCounter,
            ref uint iVertexCounter)
        {                                  
                // Add front, back, left, top and bottom shape of IRF to index buffer
            if (cityItemData.AppearanceType == CityItemData.AppearanceTypes.Cuboid ||
                cityItemData.AppearanceType == CityItemData.AppearanceTypes.Shelter ||
                cityItemData.AppearanceType == CityItemData.AppearanceTypes.SubwayEntrance)
            {
                // Number of four-vertex quads in the shape: 6 for a cuboid, 2 for a shelter, 4 for
                // a subway entrance.
                int nSides = 0;

                if (cityItemData.AppearanceType == CityItemData.AppearanceTypes.Cuboid)
                {
                    nSides = 6;
                }

                if (cityItemData.AppearanceType == CityItemData.AppearanceTypes.Shelter)
                {
                    nSides = 2;
                }

                if (cityItemData.AppearanceType == CityItemData.AppearanceTypes.SubwayEntrance)
                {
                    nSides = 4;
                }

                // Quad v, v+1, v+2, v+3 becomes triangles (v, v+1, v+2) and (v, v+2, v+3).
                // Example: a cuboid starting at vertex 0 writes 0,1,2,0,2,3 then 4,5,6,4,6,7 and
                // so on, ending 24 vertices and 36 indices further on.
                for (int iside = 0; iside <= nSides - 1; iside++)
                {
                    indices[iIndexCounter] = iVertexCounter;
                    indices[iIndexCounter + 1] = iVertexCounter + 1;
                    indices[iIndexCounter + 2] = iVertexCounter + 2;
                    indices[iIndexCounter + 3] = iVertexCounter;
                    indices[iIndexCounter + 4] = iVertexCounter + 2;
                    indices[iIndexCounter + 5] = iVertexCounter + 3;
                    iIndexCounter = iIndexCounter + 6;
                    iVertexCounter = iVertexCounter + 4;
                }
            }
            
            // Add cylindrical shape of IRF to index buffer
            if (cityItemData.AppearanceType == CityItemData.AppearanceTypes.Cylinder)
            {
                // Side band: vertices come in bottom/top pairs per azimuth, so at step i, v is the
                // bottom and v+1 the top of azimuth i, and v+2 and v+3 belong to azimuth i+1. The
                // start is kept so the last segment can close back to azimuth 0.
                uint startOfTopEdgeVertex = iVertexCounter;
                for (int i = 0; i <= nCylinderAzimuths - 1; i++)
                {
                    if (i < nCylinderAzimuths - 1)
                    {
                        indices[iIndexCounter] = iVertexCounter;
                        indices[iIndexCounter + 1] = iVertexCounter + 3;
                        indices[iIndexCounter + 2] = iVertexCounter + 1;
                        indices[iIndexCounter + 3] = iVertexCounter;
                        indices[iIndexCounter + 4] = iVertexCounter + 2;
                        indices[iIndexCounter + 5] = iVertexCounter + 3;
                    }
                    else
                    {
                        // The last segment wraps to the first pair. With n = 40 and the band
                        // starting at vertex 0, it writes 78,1,79 and 78,0,1.
                        indices[iIndexCounter] = iVertexCounter;
                        indices[iIndexCounter + 1] = startOfTopEdgeVertex + 1;
                        indices[iIndexCounter + 2] = iVertexCounter + 1;
                        indices[iIndexCounter + 3] = iVertexCounter;
                        indices[iIndexCounter + 4] = startOfTopEdgeVertex;
                        indices[iIndexCounter + 5] = startOfTopEdgeVertex + 1;
                    }

                    iIndexCounter = iIndexCounter + 6;
                    iVertexCounter = iVertexCounter + 2;
                }

                // Bottom cap: a fan from the first ring vertex across the n bottom-ring vertices
                // that the writer's second loop emits.
                startOfTopEdgeVertex = iVertexCounter;
                for (int i = 0; i <= nCylinderAzimuths - 1; i++)
                {
                    if (i < nCylinderAzimuths - 1)
                    {
                        // At i = 0, v equals the start, so that triangle repeats the start vertex,
                        // and the closing step repeats it too. These two triangles cover no area
                        // but keep the cap at n triangles, matching the 4n face total.
                        indices[iIndexCounter] = startOfTopEdgeVertex;
                        indices[iIndexCounter + 1] = iVertexCounter + 1;
                        indices[iIndexCounter + 2] = iVertexCounter;
                    }
                    else
                    {
                        indices[iIndexCounter] = startOfTopEdgeVertex;
                        indices[iIndexCounter + 1] = startOfTopEdgeVertex;
                        indices[iIndexCounter + 2] = iVertexCounter;
                    }

                    iIndexCounter = iIndexCounter + 3;
                    iVertexCounter = iVertexCounter + 1;
                }

                // Top cap: the same fan over the top ring, with the two outer indices in the
                // opposite order to the bottom cap, which reverses its winding.
                startOfTopEdgeVertex = iVertexCounter;
                for (int i = 0; i <= nCylinderAzimuths - 1; i++)
                {
                    if (i < nCylinderAzimuths - 1)
                    {
                        indices[iIndexCounter] = startOfTopEdgeVertex;
                        indices[iIndexCounter + 1] = iVertexCounter;
                        indices[iIndexCounter + 2] = iVertexCounter + 1;
                    }
                    else
                    {
                        // Closing step of the top fan; like its first step, it repeats the start
                        // vertex.
                        indices[iIndexCounter] = startOfTopEdgeVertex;
                        indices[iIndexCounter + 1] = iVertexCounter;
                        indices[iIndexCounter + 2] = startOfTopEdgeVertex;
                    }

                    iIndexCounter = iIndexCounter + 3;
                    iVertexCounter = iVertexCounter + 1;
                }
            }
        }

        /// <summary>
        /// Writes one shape's vertices at iVert, then advances iVert by the shape's vertex count
        /// and IDCounter by its face count. U = (colorIndex + 0.5) / nColours is the centre of the
        /// colorIndex-th of nColours equal intervals of [0, 1]; for example, index 2 of 5 gives 2.5
        /// / 5 = 0.5. Appearance types other than the four handled write nothing.
        /// </summary>
        private void AddCityItemMeshDataToGS(
            CustomVertex.PositionNormalTextured[] verts,
            ref int iVert,
            ref int IDCounter,
            CityItemData cityItemData,
            int colorIndex,
            int nColours)
        {
            Vector3 vertex1
                , vertex2
                , vertex3
                , vertex4
                , yDirH
                , xDirH;

            if (cityItemData.AppearanceType == CityItemData.AppearanceTypes.Cuboid)
            {
                // Half-width and half-length vectors, turned by the item's orientation in the XY
                // plane; each corner below is the position plus or minus each of them.
                xDirH = Vectors.RotateVectorXY(new Vector3(cityItemData.Width * 0.5f, 0, 0), cityItemData.Orientation, true);
                yDirH = Vectors.RotateVectorXY(new Vector3(0, cityItemData.Length * 0.5f, 0), cityItemData.Orientation, true);

                // Corners go round the rectangle: v1 = P − y − x, v2 = P − y + x, v3 = P + y + x,
                // v4 = P + y − x. Example: P = (10, 10), xDirH = (2, 0) and yDirH = (0, 3) give
                // (8, 7), (12, 7), (12, 13) and (8, 13).
                vertex1 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, -1f), Vector3.Multiply(xDirH, -1f)));
                vertex2 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, -1f), Vector3.Multiply(xDirH, 1f)));
                vertex3 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, 1f), Vector3.Multiply(xDirH, 1f)));
                vertex4 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, 1f), Vector3.Multiply(xDirH, -1f)));

                // Bottom face at the item's Z, with the four vertices in corner order so the index
                // writer's (0,1,2)(0,2,3) split covers the rectangle.
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex1.X,
                    vertex1.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);

                // Top face: the same four corners raised by Height.
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex1.X,
                    vertex1.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);

                // left
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex1.X,
                    vertex1.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex1.X,
                    vertex1.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);

                // right
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);

                // back
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);

                // front
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex1.X,
                    vertex1.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex1.X,
                    vertex1.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);

                // 12 faces for the 24 vertices just written as six quads: bottom, top, then the
                // sides along v1–v2, v2–v3, v3–v4 and v4–v1.
                IDCounter += 12;
            }

            // Shelter: the same corner rectangle as the cuboid, but with a single vertical wall
            // along v2–v3 and a flat roof at Height.
            if (cityItemData.AppearanceType == CityItemData.AppearanceTypes.Shelter)
            {
                xDirH = Vectors.RotateVectorXY(new Vector3(cityItemData.Width * 0.5f, 0, 0), cityItemData.Orientation, true);
                yDirH = Vectors.RotateVectorXY(new Vector3(0, cityItemData.Length * 0.5f, 0), cityItemData.Orientation, true);

                vertex1 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, -1f), Vector3.Multiply(xDirH, -1f)));
                vertex2 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, -1f), Vector3.Multiply(xDirH, 1f)));
                vertex3 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, 1f), Vector3.Multiply(xDirH, 1f)));
                vertex4 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, 1f), Vector3.Multiply(xDirH, -1f)));

                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);

                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);

                // plane 2
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex1.X,
                    vertex1.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);

                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);

                // 4 faces: two quads of four vertices each.
                IDCounter += 4;

            }

            // Subway entrance: a floor quad plus walls along v2–v3, v3–v4 and v4–v1; no wall is
            // written between v1 and v2.
            if (cityItemData.AppearanceType == CityItemData.AppearanceTypes.SubwayEntrance)
            {
                xDirH = Vectors.RotateVectorXY(new Vector3(cityItemData.Width * 0.5f, 0, 0), cityItemData.Orientation, true);
                yDirH = Vectors.RotateVectorXY(new Vector3(0, cityItemData.Length * 0.5f, 0), cityItemData.Orientation, true);

                vertex1 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, -1f), Vector3.Multiply(xDirH, -1f)));
                vertex2 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, -1f), Vector3.Multiply(xDirH, 1f)));
                vertex3 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, 1f), Vector3.Multiply(xDirH, 1f)));
                vertex4 = Vector3.Add(cityItemData.Position, Vector3.Add(Vector3.Multiply(yDirH, 1f), Vector3.Multiply(xDirH, -1f)));

                // The floor's U is 0.5 / nColours, the value for colour index 0, which Update
                // always sets to Black, so every subway floor takes that colour whatever
                // colorIndex says.
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex1.X,
                    vertex1.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    (0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    (0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    (0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    (0.5f) / nColours, 1f);

                // First wall, along v2–v3, using the shape's own colour index.
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);

                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex2.X,
                    vertex2.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);

                // plane 2
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);

                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex3.X,
                    vertex3.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);

                // plane 3
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex1.X,
                    vertex1.Y,
                    cityItemData.Position.Z,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);

                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex1.X,
                    vertex1.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 1f);
                verts[iVert++] = new CustomVertex.PositionNormalTextured(
                    vertex4.X,
                    vertex4.Y,
                    cityItemData.Position.Z + cityItemData.Height,
                    0f, 0f, 1f,
                    ((float)colorIndex + 0.5f) / nColours, 0f);

                // 8 faces: four quads, sixteen vertices.
                IDCounter += 8;

            }

            // Add cylindrical shape of IRF to vertex buffer
            if (cityItemData.AppearanceType == CityItemData.AppearanceTypes.Cylinder)
            {
                // Side band: a bottom and a top vertex per azimuth, in the pair order the index
                // writer expects. X uses Width and Y uses Length as the two diameters, so the
                // outline is an ellipse; Orientation is not applied to cylinders.
                for (int i = 0; i < this.nCylinderAzimuths; i++)
                {
                    verts[iVert++] = new CustomVertex.PositionNormalTextured(
                        cityItemData.Position.X + this.azimuthCosValues[i] * cityItemData.Width * 0.5f,
                        cityItemData.Position.Y + this.azimuthSinValues[i] * cityItemData.Length * 0.5f,
                        cityItemData.Position.Z,
                        0f, 0f, 1f,
                        ((float)colorIndex + 0.5f) / nColours, 0f);
                    verts[iVert++] = new CustomVertex.PositionNormalTextured(
                        cityItemData.Position.X + this.azimuthCosValues[i] * cityItemData.Width * 0.5f,
                        cityItemData.Position.Y + this.azimuthSinValues[i] * cityItemData.Length * 0.5f,
                        cityItemData.Position.Z + cityItemData.Height,
                        0f, 0f, 1f,
                        ((float)colorIndex + 0.5f) / nColours, 1f);
                }

                // Bottom ring for the cap fan, a separate copy of the band's bottom vertices; only
                // the first ring vertex gets V = 1.
                for (int i = 0; i < this.nCylinderAzimuths; i++)
                {
                    verts[iVert++] = new CustomVertex.PositionNormalTextured(
                        cityItemData.Position.X + this.azimuthCosValues[i] * cityItemData.Width * 0.5f,
                        cityItemData.Position.Y + this.azimuthSinValues[i] * cityItemData.Length * 0.5f,
                        cityItemData.Position.Z,
                        0f, 0f, 1f,
                        ((float)colorIndex + 0.5f) / nColours,
                        i != 0 ? 0f : 1f);
                }

                // Top ring, built the same way at the raised height.
                for (int i = 0; i < this.nCylinderAzimuths; i++)
                {
                    verts[iVert++] = new CustomVertex.PositionNormalTextured(
                        cityItemData.Position.X + this.azimuthCosValues[i] * cityItemData.Width * 0.5f,
                        cityItemData.Position.Y + this.azimuthSinValues[i] * cityItemData.Length * 0.5f,
                        cityItemData.Position.Z + cityItemData.Height,
                        0f, 0f, 1f,
                        ((float)colorIndex + 0.5f) / nColours,
                        i != 0 ? 0f : 1f);
                }

                // 4n faces: 2n for the band and n for each cap.
                IDCounter += 4 * this.nCylinderAzimuths;
            }
        }

        /// <summary>
        /// Obtains the index of a colour in a ArrayList of colours.
        /// </summary>
        /// <param name="ColorArray">The ArrayList of colours.</param>
        /// <param name="color">The colour searched for.</param>
        /// <returns>The index of the colour in the ArrayList.</returns>
        private static int AddColorToArrayList(ArrayList ColorArray, Color color)
        {
            // Linear search, so each call costs up to one comparison per stored colour. The
            // equality is System.Drawing.Color's, which also compares whether a colour is named,
            // so a named colour and an ARGB-built one with equal components get separate slots.
            for (int i = 0; i < ColorArray.Count; i++)
            {
                if ((Color)ColorArray[i] == color) return i;
            }
            // Not found: append and return the new last index; for example, 3 when three colours
            // were already stored.
            ColorArray.Add(color);
            return ColorArray.Count - 1;
        }

        #endregion

        /// <summary>
        /// Collects the IDs to select and to hide, then hands them to SelectID. Selected IDs are
        /// the items in the current selection plus every city item flagged as highlighted. Hidden
        /// IDs are those of invisible groups and of invisible phases. These are the same kinds of
        /// ID (item, group, phase) that Update recorded in the thresholds.
        /// </summary>
        public void HighlightSelected(
            SharpDX.Direct3D9.Device device,
            MainDataStructure mainData)
        {
            CityItemCollectionData cityItemCollection = mainData.CityItems;
            SelectionData selection = mainData.Selection;

            // An item that is both selected and highlighted is added twice; the list is not
            // de-duplicated.
            List<Int64> selectedRouteIDs = new List<Int64>();
            for (int i = 0; i < selection.CityItemCollection.Count; i++)
            {
                selectedRouteIDs.Add(selection.CityItemCollection[i].ID);
            }
            for (int i = 0; i < cityItemCollection.Count; i++)
            {
                if (cityItemCollection[i].isHighlighted == true)
                {
                    selectedRouteIDs.Add(cityItemCollection[i].ID);
                }
            }

            List<Int64> hiddenGroupIDs = new List<Int64>();
            for (int i = 0; i < mainData.Groups.Count; i++)
            {
                if (mainData.Groups[i].isVisible == false)
                {
                    hiddenGroupIDs.Add(mainData.Groups[i].ID);
                }
            }

            List<Int64> hiddenPhaseIDs = new List<Int64>();
            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                if (mainData.Phases[i].isVisible == false)
                {
                    hiddenPhaseIDs.Add(mainData.Phases[i].ID);
                }
            }

            // This initial value is overwritten in both branches. Subset 2 is the DarkGray
            // material built with hiddenAlpha; when hiddenAlpha is zero or less, 3 is passed, one
            // past the three subsets set up in Initialize.
            short hiddenSubset = 2;

            if (this.hiddenAlpha > 0)
            {
                hiddenSubset = 2;
            }
            else
            {
                hiddenSubset = 3;
            }

            this.SelectID(
                device,
                selectedRouteIDs,
                null,
                null,
                hiddenGroupIDs,
                hiddenPhaseIDs,
                hiddenSubset);
        }
    }
}
