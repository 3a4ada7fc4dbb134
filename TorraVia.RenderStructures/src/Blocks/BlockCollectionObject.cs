using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.RenderStructures.Utils;
using TorraVia.Textures;
using TorraVia.Utils;
using SharpDX;
using SharpDX.Direct3D9;
using System;
using System.Collections.Generic;
using Color = System.Drawing.Color;
using static TorraVia.Utils.Intersections;

namespace TorraVia.RenderStructures.Blocks
{
    /// <summary>
    /// Holds the six batch collections, the marker object, the shared scratch buffer and the
    /// display settings. An instance is rebuilt in place by Update or UpdateBuildingBlocksMesh and
    /// drawn by Render. colorStrip must already be set by Update before UpdateBuildingBlocksMesh is
    /// called on its own. Render objects a builder appends get materials only when SetMaterials
    /// runs afterwards.
    /// </summary>
    public class BlockCollectionObject
    {
        // Changeable class members =========================================================================
        public int alpha = 100;
        /// <summary>
        /// Alpha of material subset 0 while isTransparent is false. While it is true, the alpha
        /// field above is used instead, so the defaults give 255 against 100. Both are on the 0–255
        /// scale SetMaterial passes straight into Color4.
        /// </summary>
        public int BaseAlpha = 255;
        /// <summary>
        /// Alpha of material subset 3, which is always WhiteSmoke. HighlightSelected passes subset
        /// 3 to the render objects as the hidden subset while this is above zero, and 4 when it is
        /// zero or below.
        /// </summary>
        public int HiddenAlpha = 100;
        /// <summary>
        /// When false, UpdateBuildingBlocks sets base and top of every basement level to zero, so
        /// basement walls collapse onto the ground plane. Perimeter walls, building caps and the
        /// markers do not read this flag.
        /// </summary>
        public bool isShowBasements = true;
        /// <summary>
        /// Makes Update return before clearing anything, so the meshes from the previous build stay
        /// in place and keep being drawn.
        /// </summary>
        public bool isSuppress = false;
        /// <summary>
        /// Only gates drawing of the corner markers in Render; UpdateDashedLines still builds them
        /// when this is false.
        /// </summary>
        public bool isDrawDashedLines = true;
        public float DashSpacing = 10;
        //===================================================================================================

        private RenderObjectCollection ROCBlocks;
        /// <summary>
        /// Horizontal caps of Building blocks: roofs, and while floors are exploded the caps on
        /// either side of the gap.
        /// </summary>
        private RenderObjectCollection ROCBlockTops;
        /// <summary>
        /// Outer and courtyard wall strips of PerimeterTerraced and PerimeterMixedUse blocks, one
        /// render object per batch.
        /// </summary>
        private RenderObjectCollection ROCPerimeterBlocks;
        /// <summary>
        /// Roof caps of the two perimeter block types and the courtyard fills at their ground-floor
        /// base.
        /// </summary>
        private RenderObjectCollection ROCPerimeterBlockTops;
        /// <summary>
        /// Top surface and edge walls of OpenSpace blocks.
        /// </summary>
        private RenderObjectCollection ROCOpenSpaces;
        /// <summary>
        /// Pavement bands between outside and pavement corner points, for blocks of any type that
        /// carry both lists.
        /// </summary>
        private RenderObjectCollection ROCSetbacks;

        /// <summary>
        /// Emissive value put in all four channels of material subset 0. Like every colour value in
        /// SetMaterial, it is on a 0–255 scale rather than 0–1.
        /// </summary>
        public int BaseMaterialEmmissivity = 0;

        /// <summary>
        /// Height of the thin band at the foot of each wall level. In perimeter walls, a level no
        /// taller than this gets a flat band instead, since its base and band top are then equal.
        /// </summary>
        private const float FLOOR_SEPARATOR_HEIGHT = 0.1f;

        /// <summary>
        /// Colours for the current shading type, set by Update. Its length is the divisor of every
        /// colour u coordinate, and each batch's texture is generated from it. It is null when
        /// Update found no colours.
        /// </summary>
        private Color[] colorStrip;

        /// <summary>
        /// Triangular-prism markers at building corners spanning the exploded gap. One mesh covers
        /// all buildings, with one subset and a grey material set by SetMaterials.
        /// </summary>
        public RenderObject dashedLines;
        /// <summary>
        /// Number of reduced corners given markers by the last UpdateDashedLines. Render draws the
        /// markers only while this is above zero, so a count of zero hides any mesh left from an
        /// earlier build.
        /// </summary>
        private int nDashedLines;
    
        /// <summary>
        /// Scratch vertex buffer shared by every builder. Each builder writes its batch from vertex
        /// 0 and copies the first count × stride bytes into its mesh before the next batch starts
        /// writing. A batch's vertices must therefore be copied before any further write.
        /// </summary>
        private FloatToByteConverter floatToByteConverter;

        /// <summary>
        /// Triangle index and remainder from Math.DivRem. They are used only inside the cap
        /// builders while recording thresholds, and hold no state between calls.
        /// </summary>
        private int div;
        private int rem;

        // avoid crashes for big buildings/precincts
        private int MaxFacesPerRO = 1024 * 16 / 3;

        /// <summary>
        /// Creates empty collections and the marker object, then applies materials. At this point
        /// that only reaches the marker object, since the collections hold no render objects yet.
        /// Finally sizes the scratch buffer from MaxFacesPerRO, which is 1024 × 16 / 3 = 5461 in
        /// integer arithmetic.
        /// </summary>
        public BlockCollectionObject()
        {
            ROCBlocks = new RenderObjectCollection();
            ROCBlockTops = new RenderObjectCollection();
            ROCPerimeterBlocks = new RenderObjectCollection();
            ROCPerimeterBlockTops = new RenderObjectCollection();
            ROCOpenSpaces = new RenderObjectCollection();
            ROCSetbacks = new RenderObjectCollection();
            dashedLines = new RenderObject();
            // One material and one subset for the markers, and no shadow casting or receiving;
            // SetMaterials fills the material.
            dashedLines.materials = new Material[1];
            dashedLines.isShadowCaster = false;
            dashedLines.isShadowed = false;
            dashedLines.nSubsets = 1;
            SetMaterials();

            // 32 bytes is the stride of CustomVertex.PositionNormalTextured: three floats of
            // position, three of normal, two of texture. The buffer holds 5461 × 3 × 2 = 32,766
            // vertices, i.e. 1,048,512 bytes.
            floatToByteConverter.Bytes = new byte[32 * MaxFacesPerRO * 3 * 2];
        }

        /// <summary>
        /// Empties the marker object and every collection. Update calls this after fetching the
        /// colour strip and before rebuilding. Each builder reuses a render object only at
        /// positions the collection still holds after this.
        /// </summary>
        public void Clear()
        {
            if (dashedLines != null)
                dashedLines.Clear();
            if (ROCBlocks != null)
                ROCBlocks.ClearAll();
            if (ROCBlockTops != null)
                ROCBlockTops.ClearAll();
            if (ROCPerimeterBlocks != null)
                ROCPerimeterBlocks.ClearAll();
            if (ROCPerimeterBlockTops != null)
                ROCPerimeterBlockTops.ClearAll();
            if (ROCOpenSpaces != null)
                ROCOpenSpaces.ClearAll();
            if (ROCSetbacks != null)
                ROCSetbacks.ClearAll();
        }

        /// <summary>
        /// Clears only what UpdateBuildingBlocksMesh rebuilds: building walls, building caps and
        /// the markers. Perimeter, open-space and setback meshes are left as they were.
        /// </summary>
        public void ClearBlocksOnly()
        {
            if (dashedLines != null)
                dashedLines.Clear();
            if (ROCBlocks != null)
                ROCBlocks.ClearAll();
            if (ROCBlockTops != null)
                ROCBlockTops.ClearAll();
        }

        private bool l_isTransparent = false;
        /// <summary>
        /// Setting this re-runs SetMaterials at once, switching subset 0 of every existing render
        /// object between alpha and BaseAlpha.
        /// </summary>
        public bool isTransparent
        {
            set
            {
                l_isTransparent = value;
                SetMaterials();
            }
            get
            {
                return l_isTransparent;
            }
        }

        /// <summary>
        /// Gives every render object in the collection four material subsets based on BaseColor.
        /// Subset 0 has the chosen alpha and BaseMaterialEmmissivity. Subsets 1 and 2 have the same
        /// colours with emissive 40 and 110. Subset 3 is WhiteSmoke with HiddenAlpha. An object
        /// with no materials array first gets one of length four, shadow casting, shadowing and an
        /// extra model emissive of 90. An object that has an array keeps its own flags.
        /// </summary>
        private void SetMaterial(RenderObjectCollection ROC, Color BaseColor, int l_alpha)
        {
            foreach (RenderObject ro in ROC)
            {
                if (ro.materials == null)
                {
                    ro.materials = new Material[4];
                    ro.isShadowCaster = true;
                    ro.isShadowed = true;
                    ro.nSubsets = 4;
                    ro.additionalModelEmmisive = 90;
                }
                ro.materials[0] = new Material();
                // Colour channels go in as the 0–255 byte values of the System.Drawing colour,
                // with the integer alpha beside them; ambient and specular take the same values.
                ro.materials[0].Diffuse = new Color4((float)BaseColor.R, (float)BaseColor.G, (float)BaseColor.B, l_alpha);
                ro.materials[0].Ambient = ro.materials[0].Diffuse;
                ro.materials[0].Specular = ro.materials[0].Diffuse;
                ro.materials[0].Emissive = new Color4(this.BaseMaterialEmmissivity, this.BaseMaterialEmmissivity, this.BaseMaterialEmmissivity, this.BaseMaterialEmmissivity);
                // Subsets 1 and 2 start from subset 0's colours and then get their own emissive
                // strength.
                ro.materials[1] = ro.materials[0];
                ro.materials[1].Emissive = new Color4(40, 40, 40, 40);
                ro.materials[2] = ro.materials[0];
                ro.materials[2].Emissive = new Color4(110, 110, 110, 110);
                ro.materials[3] = new Material();
                ro.materials[3].Diffuse = new Color4((float)Color.WhiteSmoke.R, (float)Color.WhiteSmoke.G, (float)Color.WhiteSmoke.B, (float)HiddenAlpha);
                ro.materials[3].Ambient = ro.materials[3].Diffuse;
                ro.materials[3].Specular = ro.materials[3].Diffuse;
            }
        }

        public void SetMaterials()
        {
            // Subset-0 alpha is alpha while isTransparent is set and BaseAlpha otherwise. Every
            // call re-applies all six collections, so changing either value needs another call to
            // take effect.
            int l_alpha = BaseAlpha; if (l_isTransparent) { l_alpha = alpha; };

            SetMaterial(this.ROCBlocks, Color.WhiteSmoke, l_alpha);
            SetMaterial(this.ROCBlockTops, Color.WhiteSmoke, l_alpha);
            SetMaterial(this.ROCPerimeterBlocks, Color.WhiteSmoke, l_alpha);
            SetMaterial(this.ROCPerimeterBlockTops, Color.WhiteSmoke, l_alpha);
            SetMaterial(this.ROCOpenSpaces, Color.WhiteSmoke, l_alpha);
            SetMaterial(this.ROCSetbacks , Color.WhiteSmoke, l_alpha);

            this.dashedLines.materials[0] = new Material();
            // Markers are grey with alpha 128 whatever isTransparent, alpha or BaseAlpha hold.
            this.dashedLines.materials[0].Diffuse = new Color4((float)Color.Gray.R, (float)Color.Gray.G, (float)Color.Gray.B, 128);
            this.dashedLines.materials[0].Ambient = dashedLines.materials[0].Diffuse;
            this.dashedLines.materials[0].Specular = dashedLines.materials[0].Diffuse;
        }

        /// <summary>
        /// Full rebuild from the block collection. The colour strip is fetched for the current
        /// shading type before the collections are cleared. The builders run in a fixed order, and
        /// SetMaterials comes last. Building geometry is built with progress 1.0, which every
        /// building builder treats as finished, with each exploded level at its final position.
        /// </summary>
        public void Update(Device device, MainDataStructure mainData, TorraVia.DataStructures.Routes.RouteCollectionData routeCollection,BlockCollectionData blockCollection)
        {
            // Suppression returns before Clear, so the meshes from the previous build stay drawn.
            if (isSuppress)
                return;

            colorStrip = blockCollection.SetColorArray(mainData.Settings.BlockShading3DSettings.BlockShadingType);
            this.Clear();

            // A null strip leaves every collection cleared with nothing rebuilt.
            if (colorStrip == null)
                return;
            // Passed to the perimeter, open-space and setback builders. The building builders and
            // the cap builders read colorStrip.Length directly, which gives the same value.
            int NColours = colorStrip.Length;

            UpdatePerimeterBlocks(device, blockCollection, NColours);
            UpdatePerimeterBlockTops(device, blockCollection, NColours);
            UpdateBuildingBlocksMesh(device, blockCollection, 1.0);
            UpdateOpenSpacesMesh(device, blockCollection, NColours);
            UpdateSetbacks(device, blockCollection, NColours);
            // Comes after the builders, so render objects they appended get their four material
            // subsets.
            this.SetMaterials();
        }

        /// <summary>
        /// Builds the wall strips of perimeter blocks in two passes. The first pass keeps blocks of
        /// the two perimeter types that have at least two roof points and groups them into batches
        /// by a face estimate. The second pass writes a ground strip for each outer edge, then one
        /// wall piece per basement and per floor. It does the same for every eligible courtyard
        /// contour. Every four vertices form one quad of two triangles, and both the triangle
        /// counter and the index buffer follow that layout.
        /// </summary>
        private void UpdatePerimeterBlocks(Device device, BlockCollectionData blockCollection, int NColours)
        {
            // One list of blocks per batch. It starts with one empty batch, so the second pass
            // always sees at least one.
            List<List<BlockData>> blocksAllObjects = new List<List<BlockData>> { new List<BlockData>() };

            int MainObjectIndex = 0;
            int nPolygons = 0;

            for (int i = 0; i < blockCollection.Count; i++)
            {
                BlockData block = blockCollection[i];
                if (block.Type == BlockData.BlockTypes.PerimeterTerraced ||
                    block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    if (block.RoofPolygon != null)
                    {
                        if (block.RoofPolygon.Length > 1)
                        {
                            // The estimate per edge is one face for the ground strip plus four per
                            // level. For example, a four-sided block with one basement and three
                            // floors adds 4 × (1 + 4 × 4) = 68.
                            int levels = block.NumberOfBasements + block.NumberOfFloors;

                            nPolygons += block.RoofPolygon.Length * (1 + levels * 4);
                            // Courtyard contours are counted with the same tests the second pass
                            // uses when writing them: at least three points, and not flagged as
                            // joined to the outside. A null flag array lets every such contour
                            // count.
                            if (block.InsideCornerPointsArray != null)
                            {
                                for (int p = 0; p < block.InsideCornerPointsArray.Length; p++)
                                {
                                    if (block.InsideCornerPointsArray[p].Length > 2)
                                    {
                                        if (block.isInsideContourConnectedToOutside == null || !block.isInsideContourConnectedToOutside[p])
                                        {
                                            nPolygons += block.InsideCornerPointsArray[p].Length * (1 + levels * 4);
                                        }
                                    }
                                }
                            }

                            // The block joins the current batch before the check, so the block
                            // that crosses the limit stays in it.
                            blocksAllObjects[MainObjectIndex].Add(block);

                            // Splits once twice the estimate passes 5461, i.e. from an estimate of
                            // 2731. The next block starts a fresh batch, and a split after the
                            // last block leaves an empty batch at the end.
                            if (2 * nPolygons > MaxFacesPerRO)
                            {
                                MainObjectIndex++;
                                nPolygons = 0;
                                blocksAllObjects.Add(new List<BlockData>());
                            }
                        }
                    }
                }
            }

            for (int nmo = 0; nmo < blocksAllObjects.Count; nmo++)
            {
                RenderObject ro;
                // Reuses the render object already at this batch position, otherwise appends a new
                // one. Every batch, empty or not, gets a render object here.
                if (nmo < ROCPerimeterBlocks.Count)
                {
                    ro = ROCPerimeterBlocks[nmo];
                }
                else
                {
                    ro = new RenderObject();
                    ROCPerimeterBlocks.Add(ro);
                }
                // The old texture is disposed even for an empty batch. Such a batch then gets no
                // new texture, thresholds or mesh.
                if (ro.objectTexture != null && !ro.objectTexture.IsDisposed)
                {
                    ro.objectTexture.Dispose();
                }
                if (blocksAllObjects[nmo].Count > 0)
                {
                    // Each batch gets its own colour-map texture generated from the same strip, so
                    // a vertex's u picks the same colour in every batch.
                    ro.objectTexture = TextureManager.LoadTextureFromBitmap(Colours.GenerateColorMap(colorStrip), device);

                    // Thresholds are rebuilt from nothing, because a reused render object still
                    // carries those of the previous build.
                    ro.BlockIDThresholds.Clear();
                    ro.GroupIDThresholds.Clear();
                    ro.PhaseIDThresholds.Clear();
                    ro.FloorIndexThresholds.Clear();

                    // k counts triangles written so far and is the position stored in every
                    // threshold. i counts vertices written into the scratch buffer for this batch.
                    int k = 0;
                    int i = 0;

                    float baseheight;
                    float height;
                    float topheight;
                    int len;
                    uint[] Indices;

                    foreach (BlockData block in blocksAllObjects[nmo])
                    {
                        // Lowest base of the block: the base of basement NumberOfBasements − 1
                        // when there are basements, else the base of floor 0.
                        baseheight = block.FloorBaseHeight(0);
                        if (block.NumberOfBasements > 0) baseheight = block.BasementBaseHeight(block.NumberOfBasements - 1);

                        // Block, group and phase thresholds are recorded once per block, at the
                        // block's first triangle. Floor thresholds are recorded per level further
                        // down.
                        ro.BlockIDThresholds.Add(new RenderObject.AttributeThreshold(block.ID, k));
                        ro.GroupIDThresholds.Add(new RenderObject.AttributeThreshold(block.GroupID, k));
                        ro.PhaseIDThresholds.Add(new RenderObject.AttributeThreshold(block.PhaseID, k));

                        // Walks every outer edge from point j to jp1, with the last point wrapping
                        // to the first, so a closed outline of n points gives n edges.
                        for (int j = 0; j < block.RoofPolygon.Length; j++)
                        {
                            int jp1 = j == block.RoofPolygon.Length - 1 ? 0 : j + 1;
                            // baseheight is reset for every edge because the level loops below
                            // overwrite it.
                            baseheight = block.FloorBaseHeight(0);
                            if (block.NumberOfBasements > 0) baseheight = block.BasementBaseHeight(block.NumberOfBasements - 1);
                            // Ground strip from min(baseheight, 0) up to baseheight, with u = 1.5
                            // / NColours, the centre of strip entry 1, and v from 0 to 1. A block
                            // based at 2.0 gets a strip from 0 to 2. A block based at −3 gets
                            // min(−3, 0) = −3 at both ends, a strip of zero height.
                            floatToByteConverter.WritePositionNormalTexturedVertex(i, new Vector3(block.RoofPolygon[j].X, block.RoofPolygon[j].Y, Math.Min(baseheight, 0)), new Vector3(), 1.5f / NColours, 0.0f); i++;
                            floatToByteConverter.WritePositionNormalTexturedVertex(i, new Vector3(block.RoofPolygon[j].X, block.RoofPolygon[j].Y, baseheight), new Vector3(), 1.5f / NColours, 1.0f); i++;

                            floatToByteConverter.WritePositionNormalTexturedVertex(i, new Vector3(block.RoofPolygon[jp1].X, block.RoofPolygon[jp1].Y, Math.Min(baseheight, 0)), new Vector3(), 1.5f / NColours, 0.0f); i++;
                            floatToByteConverter.WritePositionNormalTexturedVertex(i, new Vector3(block.RoofPolygon[jp1].X, block.RoofPolygon[jp1].Y, baseheight), new Vector3(), 1.5f / NColours, 1.0f); i++;
                            // The four vertices above are one quad, two triangles.
                            k += 2;

                            // add basements index increasing in nearly every cases

                            for (int j2 = block.NumberOfBasements - 1; j2 >= 0; j2--)
                            {
                                // Basement pieces run from the highest basement index down to 0,
                                // then floors from 0 upward. AddFloorWithSeparator writes the
                                // edge's piece for one level and returns the advanced vertex
                                // index, which must replace i.
                                baseheight = block.BasementBaseHeight(j2);
                                topheight = baseheight + block.BasementHeight(j2);
                                // The band top sits 0.1 above the base only when the level is
                                // taller than that; otherwise it equals the base. A level at base
                                // 6.0 with height 3.0 gives base 6.0, band top 6.1 and top 9.0.
                                if (topheight > baseheight + FLOOR_SEPARATOR_HEIGHT)
                                {
                                    height = baseheight + FLOOR_SEPARATOR_HEIGHT;
                                }
                                else
                                {
                                    height = baseheight;
                                }

                                // u selects the level's colour: colour index 4 in a 10-entry strip
                                // gives (4 + 0.5) / 10 = 0.45. The last argument is false for
                                // outer edges and true for courtyard edges.
                                i = Utils.AddFloorWithSeparator(floatToByteConverter, i, block.RoofPolygon[j], block.RoofPolygon[jp1], baseheight, height, topheight, (block.Basements[j2].iColorIndex + 0.5f) / NColours, false);
                                if (block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                                {
                                    // Mixed-use basements are tagged −j2 − 1: basement 0 is −1,
                                    // basement 1 is −2. Terraced blocks tag every basement
                                    // int.MinValue. A threshold goes in for each edge and level,
                                    // at the level's first triangle.
                                    ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(-j2 - 1, k));
                                }
                                else
                                {
                                    ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(int.MinValue, k));
                                }
                                // Each level piece takes four triangle positions, which is what
                                // keeps k equal to the triangle count given the
                                // four-vertices-per-quad index layout.
                                k += 4;
                            }

                            // Floors are tagged with their own index for mixed use and with
                            // int.MaxValue for terraced blocks, so floor tags across a block never
                            // collide with basement tags.
                            for (int j2 = 0; j2 < block.NumberOfFloors; j2++)
                            {
                                baseheight = block.FloorBaseHeight(j2);
                                topheight = baseheight + block.FloorHeight(j2);
                                if (topheight > baseheight + FLOOR_SEPARATOR_HEIGHT)
                                {
                                    height = baseheight + FLOOR_SEPARATOR_HEIGHT;
                                }
                                else
                                {
                                    height = baseheight;
                                }
                                i = Utils.AddFloorWithSeparator(floatToByteConverter, i, block.RoofPolygon[j], block.RoofPolygon[jp1], baseheight, height, topheight, (block.Floors[j2].iColorIndex + 0.5f) / NColours, false);
                                if (block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                                {
                                    ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(j2, k));
                                }
                                else
                                {
                                    ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(int.MaxValue, k));
                                }
                                k += 4;
                            }
                        }

                        // Courtyard contours repeat the outer-edge layout and apply the same two
                        // tests as the first pass. Without this match, the geometry written could
                        // differ from the geometry estimated.
                        if (block.InsideCornerPointsArray != null)
                        {
                            for (int p = 0; p < block.InsideCornerPointsArray.Length; p++)
                            {
                                if (block.InsideCornerPointsArray[p].Length > 2)
                                {
                                    if (block.isInsideContourConnectedToOutside == null || !block.isInsideContourConnectedToOutside[p])
                                    {
                                        for (int j = 0; j < block.InsideCornerPointsArray[p].Length; j++)
                                        {
                                            int jp1 = j == block.InsideCornerPointsArray[p].Length - 1 ? 0 : j + 1;
                                            baseheight = block.FloorBaseHeight(0);
                                            if (block.NumberOfBasements > 0) baseheight = block.BasementBaseHeight(block.NumberOfBasements - 1);

                                            // The ground strip here samples u = 1 / NColours, the
                                            // edge between texels 0 and 1, unlike the 1.5 /
                                            // NColours of outer walls.
                                            floatToByteConverter.WritePositionNormalTexturedVertex(i, new Vector3(block.InsideCornerPointsArray[p][j].X, block.InsideCornerPointsArray[p][j].Y, Math.Min(baseheight, 0)), new Vector3(), 1.0f / NColours, 0.0f); i++;
                                            floatToByteConverter.WritePositionNormalTexturedVertex(i, new Vector3(block.InsideCornerPointsArray[p][j].X, block.InsideCornerPointsArray[p][j].Y, baseheight), new Vector3(), 1.0f / NColours, 1.0f); i++;

                                            floatToByteConverter.WritePositionNormalTexturedVertex(i, new Vector3(block.InsideCornerPointsArray[p][jp1].X, block.InsideCornerPointsArray[p][jp1].Y, Math.Min(baseheight, 0)), new Vector3(), 1.0f / NColours, 0.0f); i++;
                                            floatToByteConverter.WritePositionNormalTexturedVertex(i, new Vector3(block.InsideCornerPointsArray[p][jp1].X, block.InsideCornerPointsArray[p][jp1].Y, baseheight), new Vector3(), 1.0f / NColours, 1.0f); i++;
                                            k += 2;

                                            // add basements index increasing in nearly every cases
                                            for (int j2 = block.NumberOfBasements - 1; j2 >= 0; j2--)
                                            {
                                                baseheight = block.BasementBaseHeight(j2);
                                                topheight = baseheight + block.BasementHeight(j2);
                                                if (topheight > baseheight + FLOOR_SEPARATOR_HEIGHT)
                                                {
                                                    height = baseheight + FLOOR_SEPARATOR_HEIGHT;
                                                }
                                                else
                                                {
                                                    height = baseheight;
                                                }
                                                i = Utils.AddFloorWithSeparator(floatToByteConverter, i, block.InsideCornerPointsArray[p][j], block.InsideCornerPointsArray[p][jp1], baseheight, height, topheight, (block.Basements[j2].iColorIndex + 0.5f) / NColours, true);
                                                if (block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                                                {
                                                    ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(-j2 - 1, k));
                                                }
                                                else
                                                {
                                                    ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(int.MinValue, k));
                                                }
                                                k += 4;
                                            }

                                            for (int j2 = 0; j2 < block.NumberOfFloors; j2++)
                                            {
                                                baseheight = block.FloorBaseHeight(j2);
                                                topheight = baseheight + block.FloorHeight(j2);
                                                if (topheight > baseheight + FLOOR_SEPARATOR_HEIGHT)
                                                {
                                                    height = baseheight + FLOOR_SEPARATOR_HEIGHT;
                                                }
                                                else
                                                {
                                                    height = baseheight;
                                                }
                                                i = Utils.AddFloorWithSeparator(floatToByteConverter, i, block.InsideCornerPointsArray[p][j], block.InsideCornerPointsArray[p][jp1], baseheight, height, topheight, (block.Floors[j2].iColorIndex + 0.5f) / NColours, true);
                                                if (block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                                                {
                                                    ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(j2, k));
                                                }
                                                else
                                                {
                                                    ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(int.MaxValue, k));
                                                }
                                                k += 4;
                                            }
                                        }
                                    }
                                }
                            }
                        }


                    }
                    // Every four vertices form two triangles, so the face count is half the vertex
                    // count. For example, 12 vertices give 6 faces.
                    len = i / 2;
                    ro.objectMesh = new CustomMesh(len, i, MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);
                    // Copies only the first i vertices of the shared scratch buffer into the new
                    // mesh's vertex buffer.
                    ro.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, i * CustomVertex.PositionNormalTextured.StrideSize);
                    ro.objectMesh.VertexBuffer.Unlock();

                    // Quad q uses vertices 4q to 4q + 3 as triangles (4q, 4q+1, 4q+2) and (4q+2,
                    // 4q+1, 4q+3). The loop fills 6 × (len / 2) entries. For i = 12 and len = 6
                    // these are 0,1,2,2,1,3, 4,5,6,6,5,7, 8,9,10,10,9,11.
                    Indices = new uint[6 * len];

                    for (int j = 0; j < len / 2; j++)
                    {
                        Indices[6 * j] = (uint)(4 * j);
                        Indices[6 * j + 1] = (uint)(4 * j + 1);
                        Indices[6 * j + 2] = (uint)(4 * j + 2);
                        Indices[6 * j + 3] = (uint)(4 * j + 2);
                        Indices[6 * j + 4] = (uint)(4 * j + 1);
                        Indices[6 * j + 5] = (uint)(4 * j + 3);
                    }

                    ro.objectMesh.SetIndices(Indices, device);
                    // Normals are computed from the triangles because every wall vertex was
                    // written with a zero normal.
                    ro.objectMesh.ComputeNormals();
                }
            }
        }

        /// <summary>
        /// Builds flat caps for perimeter blocks. Each block gets its roof at block.Height and,
        /// when the ground floor's base is at or above zero, one fill per courtyard contour at that
        /// base height. The first pass triangulates each polygon and appends to six parallel
        /// per-batch lists that must stay aligned index by index. The second pass turns each
        /// non-empty batch into a triangle-list mesh.
        /// </summary>
        private void UpdatePerimeterBlockTops(Device device, BlockCollectionData blockCollection, int NColours)
        {
            List<List<BlockData>> blocksAllObjects = new List<List<BlockData>> { new List<BlockData>() };
            List<int> nPolygonsAllObjects = new List<int> { 0 };
            List<List<float>> heightsAllObjects = new List<List<float>> { new List<float>() };
            List<List<Vector3[]>> roofPolygonsAllObjects = new List<List<Vector3[]>> { new List<Vector3[]>() };
            List<List<int>> colourInidicesAllObjects = new List<List<int>> { new List<int>() };
            List<List<int>> floorIndicesAllObjects = new List<List<int>> { new List<int>() };

            int MainObjectIndex = 0;

            for (int i = 0; i < blockCollection.Count; i++)
            {
                BlockData block = blockCollection[i];
                if (block.Type == BlockData.BlockTypes.PerimeterMixedUse ||
                    block.Type == BlockData.BlockTypes.PerimeterTerraced)
                {
                    // The triangulation is stored on the block itself, replacing whatever an
                    // earlier build put there. A null result leaves the roof out but still lets
                    // courtyard fills be added.
                    block.TriangulatedRoofPolygon = Triangulation.TriangulatePolygon(block.RoofPolygon);
                    if (block.TriangulatedRoofPolygon != null)
                    {
                        // Roof colour comes from the top floor, or from basement 0 when the block
                        // has no floors. For mixed use, the floor tag is that top floor's index,
                        // or −1 for basement 0; for terraced blocks it is int.MaxValue.
                        if (block.NumberOfFloors > 0)
                        {
                            colourInidicesAllObjects[MainObjectIndex].Add(block.Floors[block.NumberOfFloors - 1].iColorIndex);
                            if (block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                            {
                                floorIndicesAllObjects[MainObjectIndex].Add(block.NumberOfFloors - 1);
                            }
                            else
                            {
                                floorIndicesAllObjects[MainObjectIndex].Add(int.MaxValue);
                            }
                        }
                        else
                        {
                            colourInidicesAllObjects[MainObjectIndex].Add(block.Basements[0].iColorIndex);
                            if (block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                            {
                                floorIndicesAllObjects[MainObjectIndex].Add(-1);
                            }
                            else
                            {
                                floorIndicesAllObjects[MainObjectIndex].Add(int.MaxValue);
                            }
                        }
                        heightsAllObjects[MainObjectIndex].Add(block.Height);
                        roofPolygonsAllObjects[MainObjectIndex].Add(block.TriangulatedRoofPolygon);
                        blocksAllObjects[MainObjectIndex].Add(block);
                        // Triangles added are the vertex count divided by three, truncated; a
                        // 12-vertex triangulation adds 4.
                        nPolygonsAllObjects[MainObjectIndex] += (int)(block.TriangulatedRoofPolygon.Length / 3.0);
                    }

                    // Courtyard fills are made only when the ground floor's base is not below
                    // zero. Every contour is triangulated here, without the three-point and
                    // joined-to-outside tests the wall builder applies.
                    if (block.GetIndexedFloorBaseHeight(0) >= 0 && block.InsideCornerPointsArray != null && block.InsideCornerPointsArray.GetLength(0) > 0)
                    {
                        for (int j = 0; j < block.InsideCornerPointsArray.GetLength(0); j++)
                        {
                            Vector3[] roof = Triangulation.TriangulatePolygon(block.InsideCornerPointsArray[j]);
                            if (roof != null)
                            {
                                if (block.NumberOfFloors > 0)
                                {

                                    if (block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                                    {
                                        // A mixed-use courtyard fill is tagged floor 0, or −1 when
                                        // the block has no floors. Terraced fills take
                                        // int.MaxValue.
                                        floorIndicesAllObjects[MainObjectIndex].Add(0);
                                    }
                                    else
                                    {
                                        floorIndicesAllObjects[MainObjectIndex].Add(int.MaxValue);
                                    }
                                }
                                else
                                {
                                    if (block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                                    {
                                        floorIndicesAllObjects[MainObjectIndex].Add(-1);
                                    }
                                    else
                                    {
                                        floorIndicesAllObjects[MainObjectIndex].Add(int.MaxValue);
                                    }
                                }

                                // Fills take the block's interior colour and sit flat at the
                                // ground floor's base height.
                                colourInidicesAllObjects[MainObjectIndex].Add(block.iColorIndexInterior);
                                heightsAllObjects[MainObjectIndex].Add(block.GetIndexedFloorBaseHeight(0));
                                roofPolygonsAllObjects[MainObjectIndex].Add(roof);
                                blocksAllObjects[MainObjectIndex].Add(block);
                                nPolygonsAllObjects[MainObjectIndex] += (int)(roof.Length / 3.0);
                            }
                        }
                    }
                    // Splits after the whole block once the batch passes 5461 triangles. The block
                    // that crosses the limit stays in the batch it filled.
                    if (nPolygonsAllObjects[MainObjectIndex] > MaxFacesPerRO)
                    {
                        MainObjectIndex++;
                        blocksAllObjects.Add(new List<BlockData>());
                        nPolygonsAllObjects.Add(0);
                        heightsAllObjects.Add(new List<float>());
                        roofPolygonsAllObjects.Add(new List<Vector3[]>());
                        colourInidicesAllObjects.Add(new List<int>());
                        floorIndicesAllObjects.Add(new List<int>());
                    }
                }
            }

            // generate buildings
            for (int nmo = 0; nmo < roofPolygonsAllObjects.Count; nmo++)
            {
                // Empty batches are skipped before any render object is fetched. A trailing empty
                // batch therefore adds nothing to the collection here.
                if (nPolygonsAllObjects[nmo] > 0)
                {
                    RenderObject ro;
                    if (nmo < ROCPerimeterBlockTops.Count)
                    {
                        ro = ROCPerimeterBlockTops[nmo];
                    }
                    else
                    {
                        ro = new RenderObject();
                        ROCPerimeterBlockTops.Add(ro);
                    }

                    // Face and vertex counts come from the first-pass total, three vertices per
                    // face.
                    ro.objectMesh = new CustomMesh(nPolygonsAllObjects[nmo], nPolygonsAllObjects[nmo] * 3, MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);
                    if (ro.objectTexture != null && !ro.objectTexture.IsDisposed)
                    {
                        ro.objectTexture.Dispose();
                    }

                    ro.objectTexture = TextureManager.LoadTextureFromBitmap(Colours.GenerateColorMap(colorStrip), device);

                    ro.BlockIDThresholds.Clear();
                    ro.GroupIDThresholds.Clear();
                    ro.PhaseIDThresholds.Clear();
                    ro.FloorIndexThresholds.Clear();

                    // nFigureOut and nFigureIn rise together: both count the vertices written for
                    // this batch.
                    int nFigureOut = 0;
                    int nFigureIn = 0;

                    for (int nRP = 0; nRP < roofPolygonsAllObjects[nmo].Count; nRP++)
                    {
                        Vector3[] triangulatedRoofPolygon = roofPolygonsAllObjects[nmo][nRP];
                        BlockData block = blocksAllObjects[nmo][nRP];
                        // Colour u for this polygon, divided by the full strip length.
                        float colourindex = (float)((colourInidicesAllObjects[nmo][nRP] + 0.5f) / colorStrip.Length);

                        // Thresholds are recorded at triangle index nFigureOut / 3, and only when
                        // the division is exact. After polygons of 6 and 9 vertices, nFigureOut =
                        // 15 gives triangle 5 with remainder 0, so the next polygon's thresholds
                        // point at triangle 5.
                        div = Math.DivRem(nFigureOut, 3, out rem);

                        if (rem == 0)
                        {
                            ro.BlockIDThresholds.Add(new RenderObject.AttributeThreshold(block.ID, div));
                            ro.GroupIDThresholds.Add(new RenderObject.AttributeThreshold(block.GroupID, div));
                            ro.PhaseIDThresholds.Add(new RenderObject.AttributeThreshold(block.PhaseID, div));
                            ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(floorIndicesAllObjects[nmo][nRP], div));
                        }

                        for (int j = 0; j <= triangulatedRoofPolygon.Length - 1; j++)
                        {
                            // Vertices go in reverse order, which reverses each triangle's winding
                            // relative to the triangulation output. All vertices lie flat at the
                            // stored height, with an upward normal and v = 0.5.
                            floatToByteConverter.WritePositionNormalTexturedVertex(nFigureIn, new Vector3(triangulatedRoofPolygon[triangulatedRoofPolygon.Length - 1 - j].X,triangulatedRoofPolygon[triangulatedRoofPolygon.Length - 1 - j].Y, heightsAllObjects[nmo][nRP]), new Vector3(0,0,1), colourindex, 0.5f); nFigureIn++;
                            nFigureOut++;
                        }
                    }

                    // add polygon vertices
                    ro.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, nFigureIn * CustomVertex.PositionNormalTextured.StrideSize);
                    ro.objectMesh.VertexBuffer.Unlock();

                    // add polygon indices
                    uint[] Indices = new uint[nFigureIn];
                    // Vertices are already in drawing order, so the indices are simply 0, 1, 2, …
                    // up to the vertex count.
                    for (uint k = 0; k < nFigureIn; k++)
                    {
                        Indices[k] = k;
                    }
                    ro.objectMesh.SetIndices(Indices, device);
                }
            }
        }

        /// <summary>
        /// Builds open-space blocks as a top surface plus a wall along each outside edge down to z
        /// = 0. A block qualifies with a non-null RoofPolygon, but its surface is triangulated from
        /// OutsideCornerPoints and stored back on the block. Triangles are written as separate
        /// triples of vertices and indexed with their last two vertices swapped.
        /// </summary>
        private void UpdateOpenSpacesMesh(Device device, BlockCollectionData blockCollection, int NColours)
        {
            List<List<BlockData>> blocksAllObjects = new List<List<BlockData>> { new List<BlockData>() };
            List<int> nPolygonsAllObjects = new List<int> { 0 };
            List<int> nVerticesAllObjects = new List<int> { 0 };
            int MainObjectIndex = 0;

            for (int i = 0; i < blockCollection.Count; i++)
            {
                BlockData block = blockCollection[i];
                if (block.Type == BlockData.BlockTypes.OpenSpace)
                {
                    if (block.RoofPolygon != null)
                    {
						// The surface comes from the outside corners. A block whose triangulation
						// returns null adds nothing to the batch.
						block.TriangulatedRoofPolygon = Triangulation.TriangulatePolygon(block.OutsideCornerPoints);
                        if (block.TriangulatedRoofPolygon != null)
                        {
                            // Per block: the surface triangles, plus the outside-corner count,
                            // which later becomes two wall triangles per corner.
                            nPolygonsAllObjects[MainObjectIndex] += (int)(block.TriangulatedRoofPolygon.Length / 3.0);
                            nVerticesAllObjects[MainObjectIndex] += block.OutsideCornerPoints.Length;
                            blocksAllObjects[MainObjectIndex].Add(block);
                        }

                        // The batch limit uses 2 × corners + surface triangles, the block's actual
                        // triangle count. It is checked after each qualifying block, even one
                        // whose triangulation failed.
                        if (2 * nVerticesAllObjects[MainObjectIndex] + nPolygonsAllObjects[MainObjectIndex] > MaxFacesPerRO)
                        {
                            nPolygonsAllObjects.Add(0);
                            nVerticesAllObjects.Add(0);
                            blocksAllObjects.Add(new List<BlockData>());
                            MainObjectIndex++;
                        }
                    }
                }
            }

            for (int nmo = 0; nmo < nPolygonsAllObjects.Count; nmo++)
            {
                RenderObject ro;
                if (nmo < ROCOpenSpaces.Count)
                {
                    ro = ROCOpenSpaces[nmo];
                }
                else
                {
                    ro = new RenderObject();
                    ROCOpenSpaces.Add(ro);
                }

                // Every batch has a render object by now, but only non-empty ones are rebuilt. The
                // floor-index thresholds of open spaces are neither cleared nor written.
                if (nPolygonsAllObjects[nmo] > 0)
                {
                    if (ro.objectTexture != null && !ro.objectTexture.IsDisposed)
                    {
                        ro.objectTexture.Dispose();
                    }

                    ro.objectTexture = TextureManager.LoadTextureFromBitmap(Colours.GenerateColorMap(colorStrip), device);

                    ro.BlockIDThresholds.Clear();
                    ro.GroupIDThresholds.Clear();
                    ro.PhaseIDThresholds.Clear();

                    // k counts triangles written so far and is the threshold position; j counts
                    // vertices.
                    int k = 0;
                    int j = 0;

                    for (int nRP = 0; nRP < blocksAllObjects[nmo].Count; nRP++)
                    {
                        BlockData block = blocksAllObjects[nmo][nRP];
                        float colourindex = (float)((block.iColorIndex + 0.5f) / NColours);
                        // v is fixed at 0.5 for both surface and walls; only u varies with the
                        // block's colour.
                        float colourindexsetbacks = 0.5f;
                        Vector3[] triangulatedRoofPolygon = block.TriangulatedRoofPolygon;

                        ro.BlockIDThresholds.Add(new RenderObject.AttributeThreshold(block.ID, k));
                        ro.GroupIDThresholds.Add(new RenderObject.AttributeThreshold(block.GroupID, k));
                        ro.PhaseIDThresholds.Add(new RenderObject.AttributeThreshold(block.PhaseID, k));

                        if (triangulatedRoofPolygon != null)
                        {
                            // add roof polygon
                            for (int n = 0; n < triangulatedRoofPolygon.Length; n++)
                            {
                                Vector3 normal = new Vector3(0, 0, 1);
                                // A fixed-base open space is drawn flat at FixedBaseLevel with an
                                // upward normal. Otherwise each triangle keeps its own heights and
                                // takes its normal from GetNormalVectorRoof.
                                if (block.isFixedBase)
                                {
									floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(triangulatedRoofPolygon[n].X, triangulatedRoofPolygon[n].Y, block.FixedBaseLevel), normal, colourindex, colourindexsetbacks); j++;
									floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(triangulatedRoofPolygon[n + 1].X, triangulatedRoofPolygon[n + 1].Y, block.FixedBaseLevel), normal, colourindex, colourindexsetbacks); j++;
									floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(triangulatedRoofPolygon[n + 2].X, triangulatedRoofPolygon[n + 2].Y, block.FixedBaseLevel), normal, colourindex, colourindexsetbacks); j++;
								}
                                else
                                {
                                    normal = Vectors.GetNormalVectorRoof(triangulatedRoofPolygon[n], triangulatedRoofPolygon[n + 1], triangulatedRoofPolygon[n + 2]);
                                    floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(triangulatedRoofPolygon[n].X, triangulatedRoofPolygon[n].Y, triangulatedRoofPolygon[n].Z), normal, colourindex, colourindexsetbacks); j++;
                                    floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(triangulatedRoofPolygon[n+1].X, triangulatedRoofPolygon[n+1].Y, triangulatedRoofPolygon[n+1].Z), normal, colourindex, colourindexsetbacks); j++;
                                    floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(triangulatedRoofPolygon[n+2].X, triangulatedRoofPolygon[n+2].Y, triangulatedRoofPolygon[n+2].Z), normal, colourindex, colourindexsetbacks); j++;
                                }
                                // Together with the loop's own n++, this advances three vertices
                                // per triangle.
                                n += 2; // next triangle
                                k++;
                            }

                            // add outside edge polygons
                            for (int n = 0; n < block.OutsideCornerPoints.Length; n++)
                            {
                                // NN is the next corner, wrapping from the last back to 0, so
                                // every edge of the closed outline gets a wall.
                                int NN = n == block.OutsideCornerPoints.Length - 1 ? 0 : n + 1; // next number

                                // Get2DNormal receives the next corner first and the current
                                // corner second; the same normal is given to all six wall
                                // vertices.
                                Vector3 normalvector = Get2DNormal(block.OutsideCornerPoints[NN], block.OutsideCornerPoints[n]);

                                // two triangles, so six triangle vertices in total
                                if(block.isFixedBase)
                                {
									// Two triangles per edge: (n at 0, NN at 0, n at top) and (NN
									// at 0, NN at top, n at top), with top = FixedBaseLevel.
									floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[n].X, block.OutsideCornerPoints[n].Y, 0), normalvector, colourindex, colourindexsetbacks); j++;
									floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[NN].X, block.OutsideCornerPoints[NN].Y, 0), normalvector, colourindex, colourindexsetbacks); j++;
									floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[n].X, block.OutsideCornerPoints[n].Y, block.FixedBaseLevel), normalvector, colourindex, colourindexsetbacks); j++;
									floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[NN].X, block.OutsideCornerPoints[NN].Y, 0), normalvector, colourindex, colourindexsetbacks); j++;
									floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[NN].X, block.OutsideCornerPoints[NN].Y, block.FixedBaseLevel), normalvector, colourindex, colourindexsetbacks); j++;
									floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[n].X, block.OutsideCornerPoints[n].Y, block.FixedBaseLevel), normalvector, colourindex, colourindexsetbacks); j++;
								}
                                else
                                {
                                    // Without a fixed base, the top of each corner is its own Z,
                                    // so the wall follows a sloping surface.
                                    floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[n].X, block.OutsideCornerPoints[n].Y, 0), normalvector, colourindex, colourindexsetbacks); j++;
                                    floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[NN].X, block.OutsideCornerPoints[NN].Y, 0), normalvector, colourindex, colourindexsetbacks); j++;
                                    floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[n].X, block.OutsideCornerPoints[n].Y, block.OutsideCornerPoints[n].Z), normalvector, colourindex, colourindexsetbacks); j++;

                                    floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[NN].X, block.OutsideCornerPoints[NN].Y, 0), normalvector, colourindex, colourindexsetbacks); j++;
                                    floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[NN].X, block.OutsideCornerPoints[NN].Y, block.OutsideCornerPoints[NN].Z), normalvector, colourindex, colourindexsetbacks); j++;
                                    floatToByteConverter.WritePositionNormalTexturedVertex(j, new Vector3(block.OutsideCornerPoints[n].X, block.OutsideCornerPoints[n].Y, block.OutsideCornerPoints[n].Z), normalvector, colourindex, colourindexsetbacks); j++;
                                }
                                // Two wall triangles per edge, matching the 2 × corners in the
                                // first-pass count.
                                k += 2;
                            }
                        }
                    }

                    // Every three vertices form one triangle. A square with a two-triangle surface
                    // writes 6 + 4 × 6 = 30 vertices, giving len = 10.
                    int len = j / 3;

                    ro.objectMesh = new CustomMesh(len, j, MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);
                    ro.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, j * CustomVertex.PositionNormalTextured.StrideSize);
                    ro.objectMesh.VertexBuffer.Unlock();

                    // Triangle t is indexed (3t, 3t+2, 3t+1), reversing the winding each triple
                    // was written with.
                    uint[] Indices = new uint[3 * len];
                    for (int nP = 0; nP < len; nP++)
                    {
                        Indices[3 * nP] = (uint)(3 * nP);
                        Indices[3 * nP + 1] = (uint)(3 * nP + 2);
                        Indices[3 * nP + 2] = (uint)(3 * nP + 1);
                    }

                    ro.objectMesh.SetIndices(Indices, device);
                }
            }
        }

        /// <summary>
        /// Builds the pavement band of every block, of any type, whose outside and pavement corner
        /// lists are both present and of equal length. The two lists are interleaved into a closed
        /// strip, outside point then pavement point for each corner. That strip is then turned into
        /// a triangle list, ordering each triangle's vertices by the sign of AreaXY.
        /// </summary>
        private void UpdateSetbacks(Device device, BlockCollectionData blockCollection, int NColours)
        {
            List<List<BlockData>> blocksAllObjects = new List<List<BlockData>> { new List<BlockData>() };
            List<int> polygonsAllObjects = new List<int> { 0 };
            List<int> verticesAllObjects = new List<int> { 0};
            List<List<Vector3[]>> polygonsAll = new List<List<Vector3[]>> { new List<Vector3[]>() };
            List<List<int>> colourAll = new List<List<int>> { new List<int>() };
            int MainObjectIndex = 0;

            for (int i = 0; i < blockCollection.Count; i++)
            {
                BlockData block = blockCollection[i];
                if (block.OutsideCornerPoints != null && block.PavementCornerPoints != null)
                {
                    if (block.OutsideCornerPoints.Length == block.PavementCornerPoints.Length)
                    {
                        // N corners give (N + 1) × 2 strip points, with the first pair repeated at
                        // the end to close the band; a square has 10 points.
                        Vector3[] pavement = new Vector3[(block.OutsideCornerPoints.Length + 1) * 2];
                        for (int n = 0; n < block.OutsideCornerPoints.Length; n++)
                        {
                            pavement[2 * n] = block.OutsideCornerPoints[n];
                            pavement[2 * n + 1] = block.PavementCornerPoints[n];
                        }

                        pavement[2 * block.OutsideCornerPoints.Length] = block.OutsideCornerPoints[0];
                        pavement[2 * block.OutsideCornerPoints.Length + 1] = block.PavementCornerPoints[0];
                        blocksAllObjects[MainObjectIndex].Add(block);
                        // Triangles are 2N and strip points 2N + 2; a square gives 8 and 10.
                        polygonsAllObjects[MainObjectIndex] += block.OutsideCornerPoints.Length * 2;
                        verticesAllObjects[MainObjectIndex] += (block.OutsideCornerPoints.Length + 1) * 2;

                        polygonsAll[MainObjectIndex].Add(pavement);
                        colourAll[MainObjectIndex].Add(block.iColorIndexSetback);

                        // Splits after the block once the batch passes 5461 triangles, leaving the
                        // crossing block in the full batch.
                        if (polygonsAllObjects[MainObjectIndex] > MaxFacesPerRO)
                        {
                            blocksAllObjects.Add(new List<BlockData>());
                            polygonsAllObjects.Add(0);
                            verticesAllObjects.Add(0);
                            polygonsAll.Add(new List<Vector3[]>());
                            colourAll.Add(new List<int>());
                            MainObjectIndex++;
                        }
                    }
                }
            }

            // Every batch gets a render object, but only those with triangles are rebuilt.
            for (int nmo = 0; nmo < polygonsAllObjects.Count; nmo++)
            {
                RenderObject ro;
                if (nmo < ROCSetbacks.Count)
                {
                    ro = ROCSetbacks[nmo];
                }
                else
                {
                    ro = new RenderObject();
                    ROCSetbacks.Add(ro);
                }

                if (polygonsAllObjects[nmo] > 0)
                {
                    if (ro.objectTexture != null && !ro.objectTexture.IsDisposed)
                    {
                        ro.objectTexture.Dispose();
                    }

                    ro.objectTexture = TextureManager.LoadTextureFromBitmap(Colours.GenerateColorMap(colorStrip), device);

                    ro.BlockIDThresholds.Clear();
                    ro.GroupIDThresholds.Clear();
                    ro.PhaseIDThresholds.Clear();
                    ro.FloorIndexThresholds.Clear();

                    int i = 0;
                    int k = 0;

                    for (int nRP = 0; nRP < blocksAllObjects[nmo].Count; nRP++)
                    {
                        BlockData block = blocksAllObjects[nmo][nRP];

                        Vector3[] triangulatedRoofPolygon = polygonsAll[nmo][nRP];
                        // Colour u from the block's setback colour index over the strip length.
                        float colourindex = (float)((colourAll[nmo][nRP] + 0.5f) / colorStrip.Length);

                        // Thresholds for setbacks are written at the block's first triangle.
                        ro.BlockIDThresholds.Add(new RenderObject.AttributeThreshold(block.ID, k));
                        ro.GroupIDThresholds.Add(new RenderObject.AttributeThreshold(block.GroupID, k));
                        ro.PhaseIDThresholds.Add(new RenderObject.AttributeThreshold(block.PhaseID, k));
                        // k advances by the strip's triangle count, points − 2: 10 − 2 = 8 for a
                        // square.
                        k += triangulatedRoofPolygon.Length - 2;

                        for (int n = 0; n < triangulatedRoofPolygon.Length; n++)
                        {
                            // All pavement vertices sit at z = 0.2 with an upward normal, v = 0.5.
                            floatToByteConverter.WritePositionNormalTexturedVertex(i, new Vector3(triangulatedRoofPolygon[n].X, triangulatedRoofPolygon[n].Y, 0.2f), new Vector3(0, 0, 1), colourindex, 0.5f);
                            i++;
                        }
                    }

                    // Face and vertex counts come from the first pass and match the strip points
                    // written above.
                    ro.objectMesh = new CustomMesh(polygonsAllObjects[nmo], verticesAllObjects[nmo], MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);
                    ro.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, i * CustomVertex.PositionNormalTextured.StrideSize);
                    ro.objectMesh.VertexBuffer.Unlock();

                    // The strip is indexed two points at a time. vindex is the next free index
                    // slot, and pindex is the first point of the current pair in this batch's
                    // vertex order.
                    uint[] Indices = new uint[3 * polygonsAllObjects[nmo]];

                    int vindex = 0;
                    int pindex = 0;
                    for (int nRP = 0; nRP < blocksAllObjects[nmo].Count; nRP++)
                    {
                        Vector3[] triangulatedRoofPolygon = polygonsAll[nmo][nRP];

                        // Pair n makes triangles (n, n+1, n+2) and (n+1, n+2, n+3). The loop stops
                        // below points − 2, so a 10-point strip gives pairs at 0, 2, 4 and 6,
                        // eight triangles.
                        for (int n = 0; n < triangulatedRoofPolygon.Length - 2; n += 2)
                        {
                            // Each triangle is emitted as stored or with two vertices swapped. The
                            // choice depends on whether AreaXY of the stored order is at most
                            // zero, so both triangles of the pair follow the same rule.
                            if (AreasVolumes.AreaXY(new Vector3[] { triangulatedRoofPolygon[n], triangulatedRoofPolygon[n + 1], triangulatedRoofPolygon[n + 2] }) <= 0)
                            {
                                Indices[vindex] = (uint)(pindex);
                                Indices[vindex + 1] = (uint)(pindex + 1);
                                Indices[vindex + 2] = (uint)(pindex + 2);
                            }
                            else
                            {
                                Indices[vindex] = (uint)(pindex);
                                Indices[vindex + 1] = (uint)(pindex + 2);
                                Indices[vindex + 2] = (uint)(pindex + 1);
                            }

                            // The kept order (p+2, p+3, p+1) is a rotation of (p+1, p+2, p+3) and
                            // keeps its winding; the other branch reverses it.
                            if (AreasVolumes.AreaXY(new Vector3[] { triangulatedRoofPolygon[n + 1], triangulatedRoofPolygon[n + 2], triangulatedRoofPolygon[n + 3] }) <= 0)
                            {
                                Indices[vindex + 3] = (uint)(pindex + 2);
                                Indices[vindex + 4] = (uint)(pindex + 3);
                                Indices[vindex + 5] = (uint)(pindex + 1);
                            }
                            else
                            {
                                Indices[vindex + 3] = (uint)(pindex + 2);
                                Indices[vindex + 4] = (uint)(pindex + 1);
                                Indices[vindex + 5] = (uint)(pindex + 3);
                            }
                            vindex += 6;
                            pindex += 2;
                        }
                        // Skips the last two points of the block's strip, which served only as the
                        // tail of the final pair. For 10 points, pindex reaches 8 in the loop and
                        // then 10, the next block's first vertex.
                        pindex += 2;
                    }
                    ro.objectMesh.SetIndices(Indices, device);
                }
            }
        }

        /// <summary>
        /// Rebuilds building walls, building caps and the corner markers for an animation progress
        /// from 0 to 1. Above 0.999, the wall and cap builders treat the explosion as finished. It
        /// relies on colorStrip and the scratch buffer being set up by Update, and render objects
        /// it appends need SetMaterials afterwards.
        /// </summary>
        public void UpdateBuildingBlocksMesh(Device device, BlockCollectionData blockCollection, double animationProgress)
        {
            UpdateBuildingBlocks(device, blockCollection, animationProgress);
            UpdateBuildingBlockTops(device, blockCollection, animationProgress);
            UpdateDashedLines(device, blockCollection, animationProgress);
        }

        /// <summary>
        /// Builds building walls from segments. Each segment is one edge at one level: two
        /// endpoints in surfaceAll and one entry in each other parallel list. A segment later
        /// becomes eight vertices: a separator band 0.1 high at its base and the coloured wall
        /// above it. The first pass picks segments and their heights, and the second writes them
        /// into batch meshes.
        /// </summary>
        private void UpdateBuildingBlocks(Device device, BlockCollectionData blockCollection, double animationProgress)
        {
            // The limit is applied as four triangles per segment: a batch splits when 4 × segments
            // > 5461, i.e. at 1366 segments.
            int MaxVertices = MaxFacesPerRO;
            
            List<int> vertexAllObjectsCount = new List<int> { 0 };
            List<List<float>> heightAll = new List<List<float>> { new List<float>() };
            List<List<float>> topHeightAll = new List<List<float>> { new List<float>() };
            List<List<Vector3>> surfaceAll = new List<List<Vector3>> { new List<Vector3>() };
            List<List<int>> colourAll = new List<List<int>> { new List<int>() };
            List<List<long>> SubdivIDAll = new List<List<long>> { new List<long>() };
            List<List<int>> floorIndexAll = new List<List<int>> { new List<int>() };
            List<List<long>> buildingBlockIDAllObjects = new List<List<long>> { new List<long>() };
            List<List<long>> buildingBlockGroupIDAllObjects = new List<List<long>> { new List<long>() };
            List<List<long>> buildingBlockPhaseIDAllObjects = new List<List<long>> { new List<long>() };

            int MainObjectIndex = 0;

            for (int i = 0; i < blockCollection.Count; i++)
            {
                if (blockCollection[i].Type == BlockData.BlockTypes.Building && blockCollection[i].OutsideCornerPoints != null)
                {
                    // Plinth segments from 0.0001 up to the base of the lowest level, one per
                    // outside edge from the previous corner to the current one. The top never
                    // drops below 0.0001, so a block based at or below ground gets a flat plinth.
                    // They take colour index 1, subdivision 0 and floor tag int.MinValue, and
                    // never trigger a batch split.
                    for (int n = 0; n < blockCollection[i].OutsideCornerPoints.Length; n++)
                    {
						surfaceAll[MainObjectIndex].Add(blockCollection[i].OutsideCornerPoints[n == 0 ? blockCollection[i].OutsideCornerPoints.Length - 1 : n - 1]);
						surfaceAll[MainObjectIndex].Add(blockCollection[i].OutsideCornerPoints[n]);

						heightAll[MainObjectIndex].Add(0.0001f);
                        topHeightAll[MainObjectIndex].Add(Math.Max(0.0001f, blockCollection[i].GetIndexedFloorBaseHeight(-blockCollection[i].NumberOfBasements)));
                        colourAll[MainObjectIndex].Add(1);
                        buildingBlockIDAllObjects[MainObjectIndex].Add(blockCollection[i].ID);
                        buildingBlockGroupIDAllObjects[MainObjectIndex].Add(blockCollection[i].GroupID);
                        buildingBlockPhaseIDAllObjects[MainObjectIndex].Add(blockCollection[i].PhaseID);
                        SubdivIDAll[MainObjectIndex].Add(0);
                        floorIndexAll[MainObjectIndex].Add(int.MinValue);
                        vertexAllObjectsCount[MainObjectIndex]++;
                    }

                    // Levels from −NumberOfBasements to the top floor; negative indices are
                    // basements, so −2 and −1 come before floor 0.
                    for (int n = -blockCollection[i].NumberOfBasements; n <= blockCollection[i].NumberOfFloors - 1; n++)
                    {
                        FloorData fp1 = blockCollection[i].GetIndexedFloorData(n);
                        float cHeight = blockCollection[i].GetIndexedFloorBaseHeight(n);
                        float cHeightT = blockCollection[i].GetIndexedFloorTopHeight(n);
                        // With basements hidden, a basement's base and top both become 0 before
                        // any explosion lift is added.
                        if (n < 0 && !isShowBasements)
                        {
                            cHeight = 0;
                            cHeightT = 0;
                        }

                        // Levels above both exploded indices are lifted by the full
                        // ExplodedHeight. Once finished (progress above 0.999), every level above
                        // ExplodedFloorIndex is lifted.
                        if (n > Math.Max(blockCollection[i].ExplodedFloorIndex, blockCollection[i].ExplodedFloorIndexPrevious) || (animationProgress > 0.999 && n > blockCollection[i].ExplodedFloorIndex))
                        {
                            cHeight += blockCollection[i].ExplodedHeight;
                            cHeightT += blockCollection[i].ExplodedHeight;
                        }

                        // During the animation, levels between the two indices get a partial lift.
                        // Moving up from 1 to 3 with height 10 at progress 0.25, levels 2 and 3
                        // get 0.75 × 10 = 7.5 and sink to 0 as progress nears 1. Moving down from
                        // 3 to 1, they get 2.5 and rise towards 10. In both cases, levels above 3
                        // keep the full 10.
                        if (animationProgress < 0.999)
                        {
                            // Rising, so add 
                            if (blockCollection[i].ExplodedFloorIndex > blockCollection[i].ExplodedFloorIndexPrevious && (n > blockCollection[i].ExplodedFloorIndexPrevious && n <= blockCollection[i].ExplodedFloorIndex))
                            {
                                cHeight += (float)(1.0 - animationProgress) * blockCollection[i].ExplodedHeight;
                                cHeightT += (float)(1.0 - animationProgress) * blockCollection[i].ExplodedHeight;
                            }
                            if (blockCollection[i].ExplodedFloorIndex < blockCollection[i].ExplodedFloorIndexPrevious && (n > blockCollection[i].ExplodedFloorIndex && n <= blockCollection[i].ExplodedFloorIndexPrevious))
                            {
                                cHeight += (float)(animationProgress) * blockCollection[i].ExplodedHeight;
                                cHeightT += (float)(animationProgress) * blockCollection[i].ExplodedHeight;
                            }
                        }
                        
                        // render subdivs
                        if (fp1.Subdivs.Count > 1)
                        {
                            // figure out if there is neutral ground to render
                            bool hasNeutralGround = false;
                            // A subdivision counts as neutral when it has no custom land use (ID
                            // below zero) and its use is None.
                            for (int m = 0; m < fp1.Subdivs.Count; m++)
                            {
                                if (fp1.Subdivs[m].Data.CustomLandUseID < 0 && fp1.Subdivs[m].Data.Use == FloorData.UseTypes.None)
                                {
                                    hasNeutralGround = true;
                                }

                            }

                            // With a neutral subdivision present, every edge of each non-neutral
                            // subdivision's outline is drawn, shared inner edges included; neutral
                            // subdivisions draw nothing. Each edge runs from the previous point to
                            // the current one, wrapping at 0.
                            if (hasNeutralGround)
                            {
                                // render all
                                for (int m = 0; m < fp1.Subdivs.Count; m++)
                                {
                                    if (fp1.Subdivs[m].Data.CustomLandUseID >= 0 || fp1.Subdivs[m].Data.Use != FloorData.UseTypes.None)
                                    {
                                        if (fp1.Subdivs[m].RoofPolygon != null)
                                        {
                                            for (int j2 = 0; j2 < fp1.Subdivs[m].RoofPolygon.Length; j2++)
                                            {
                                                surfaceAll[MainObjectIndex].Add(fp1.Subdivs[m].RoofPolygon[j2 == 0 ? fp1.Subdivs[m].RoofPolygon.Length - 1 : j2 - 1]);
                                                surfaceAll[MainObjectIndex].Add(fp1.Subdivs[m].RoofPolygon[j2]);

                                                colourAll[MainObjectIndex].Add(fp1.Subdivs[m].Data.iColorIndex);
                                                heightAll[MainObjectIndex].Add(cHeight);
                                                topHeightAll[MainObjectIndex].Add(cHeightT);
                                                buildingBlockIDAllObjects[MainObjectIndex].Add(blockCollection[i].ID);
                                                buildingBlockGroupIDAllObjects[MainObjectIndex].Add(blockCollection[i].GroupID);
                                                buildingBlockPhaseIDAllObjects[MainObjectIndex].Add(blockCollection[i].PhaseID);
                                                SubdivIDAll[MainObjectIndex].Add(fp1.Subdivs[m].ID);
                                                floorIndexAll[MainObjectIndex].Add(n);
                                                vertexAllObjectsCount[MainObjectIndex]++;
                                                // The limit is checked after every segment, so one
                                                // block's levels can spread over several batches.
                                                if (4 * vertexAllObjectsCount[MainObjectIndex] > MaxVertices)
                                                {
                                                    vertexAllObjectsCount.Add(0); heightAll.Add(new List<float>()); topHeightAll.Add(new List<float>()); surfaceAll.Add(new List<Vector3>()); colourAll.Add(new List<int>());
                                                    SubdivIDAll.Add(new List<long>());floorIndexAll.Add(new List<int>());
                                                    buildingBlockIDAllObjects.Add(new List<long>());
                                                    buildingBlockGroupIDAllObjects.Add(new List<long>());
                                                    buildingBlockPhaseIDAllObjects.Add(new List<long>());
                                                    MainObjectIndex++;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // render only perimeter
                                for (int m = 0; m <= fp1.SubdivRoutesAll.Count - 1; m++)
                                {
                                    // Without neutral ground, only routes marked as perimeter are
                                    // drawn. Each is coloured and tagged by the subdivision that
                                    // owns the route, or by the first subdivision when none is
                                    // found.
                                    if (fp1.SubdivRoutesAll[m].isPerimeter)
                                    {
                                        surfaceAll[MainObjectIndex].Add(fp1.SubdivRoutesAll[m].fromPosition);
                                        surfaceAll[MainObjectIndex].Add(fp1.SubdivRoutesAll[m].toPosition);

                                        if (fp1.Subdivs.GetSubdivFromRoute(fp1.SubdivRoutesAll[m]) != null)
                                        {
                                            colourAll[MainObjectIndex].Add(fp1.Subdivs.GetSubdivFromRoute(fp1.SubdivRoutesAll[m]).Data.iColorIndex);
                                        }
                                        else
                                        {
                                            colourAll[MainObjectIndex].Add(fp1.Subdivs[0].Data.iColorIndex);
                                        }
                                        heightAll[MainObjectIndex].Add(cHeight);
                                        topHeightAll[MainObjectIndex].Add(cHeightT);
                                        buildingBlockIDAllObjects[MainObjectIndex].Add(blockCollection[i].ID);
                                        buildingBlockGroupIDAllObjects[MainObjectIndex].Add(blockCollection[i].GroupID);
                                        buildingBlockPhaseIDAllObjects[MainObjectIndex].Add(blockCollection[i].PhaseID);

                                        if (fp1.Subdivs.GetSubdivFromRoute(fp1.SubdivRoutesAll[m]) != null)
                                        {
                                            SubdivIDAll[MainObjectIndex].Add(fp1.Subdivs.GetSubdivFromRoute(fp1.SubdivRoutesAll[m]).ID);
                                        }
                                        else
                                        {
                                            SubdivIDAll[MainObjectIndex].Add(fp1.Subdivs[0].ID);
                                        }
                                        floorIndexAll[MainObjectIndex].Add(n);
                                        vertexAllObjectsCount[MainObjectIndex]++;
                                        if (4 * vertexAllObjectsCount[MainObjectIndex] > MaxVertices)
                                        {
                                            vertexAllObjectsCount.Add(0); heightAll.Add(new List<float>()); topHeightAll.Add(new List<float>()); surfaceAll.Add(new List<Vector3>()); colourAll.Add(new List<int>());
                                            SubdivIDAll.Add(new List<long>());
                                            floorIndexAll.Add(new List<int>());
                                            buildingBlockIDAllObjects.Add(new List<long>());
                                            buildingBlockGroupIDAllObjects.Add(new List<long>());
                                            buildingBlockPhaseIDAllObjects.Add(new List<long>());
                                            MainObjectIndex++;
                                        }
                                    }
                                }
                            }
                        }
                        else if (fp1.CustomLandUseID >= 0 || fp1.Use != FloorData.UseTypes.None)
                        {
                            // A floor with at most one subdivision is drawn along the block's
                            // perimeter routes only when it has a custom land use or a use other
                            // than None. Otherwise that level gets no walls.
                            for (int m = 0; m < blockCollection[i].SubdivRoutesPerimeter.Count; m++)
                            {
                                surfaceAll[MainObjectIndex].Add(blockCollection[i].SubdivRoutesPerimeter[m].fromPosition);
                                surfaceAll[MainObjectIndex].Add(blockCollection[i].SubdivRoutesPerimeter[m].toPosition);
                                colourAll[MainObjectIndex].Add(fp1.iColorIndex);
                                heightAll[MainObjectIndex].Add(cHeight);
                                topHeightAll[MainObjectIndex].Add(cHeightT);
                                buildingBlockIDAllObjects[MainObjectIndex].Add(blockCollection[i].ID);
                                buildingBlockGroupIDAllObjects[MainObjectIndex].Add(blockCollection[i].GroupID);
                                buildingBlockPhaseIDAllObjects[MainObjectIndex].Add(blockCollection[i].PhaseID);
                                SubdivIDAll[MainObjectIndex].Add(0);

                                floorIndexAll[MainObjectIndex].Add(n);
                                vertexAllObjectsCount[MainObjectIndex]++;
                                if (4 * vertexAllObjectsCount[MainObjectIndex] > MaxVertices)
                                {
                                    vertexAllObjectsCount.Add(0); heightAll.Add(new List<float>()); topHeightAll.Add(new List<float>()); surfaceAll.Add(new List<Vector3>()); colourAll.Add(new List<int>());
                                    SubdivIDAll.Add(new List<long>());
                                    floorIndexAll.Add(new List<int>());
                                    buildingBlockIDAllObjects.Add(new List<long>());
                                    buildingBlockGroupIDAllObjects.Add(new List<long>());
                                    buildingBlockPhaseIDAllObjects.Add(new List<long>());
                                    MainObjectIndex++;
                                }
                            }
                        }
                    }
                }
            }

            // Generate buildings
            int NColours = colorStrip.Length;
            // Second pass: one mesh per non-empty batch, fetching or appending the render object
            // at the same position.
            for (int nmo = 0; nmo < vertexAllObjectsCount.Count; nmo++)
            {
                if (vertexAllObjectsCount[nmo] > 0)
                {
                    RenderObject ro;
                    if (nmo < ROCBlocks.Count)
                    {
                        ro = ROCBlocks[nmo];
                    }
                    else
                    {
                        ro = new RenderObject();
                        ROCBlocks.Add(ro);
                    }
                    if (ro.objectTexture != null && !ro.objectTexture.IsDisposed)
                    {
                        ro.objectTexture.Dispose();
                    }

                    ro.objectTexture = TextureManager.LoadTextureFromBitmap(Colours.GenerateColorMap(colorStrip), device);

                    ro.BlockIDThresholds.Clear();
                    ro.GroupIDThresholds.Clear();
                    ro.PhaseIDThresholds.Clear();
                    ro.SubdivIDThresholds.Clear();
                    ro.FloorIndexThresholds.Clear();

                    // −1 marks no previous value. A threshold is recorded whenever a segment's ID
                    // differs from the previous segment's, at that segment's first triangle k, so
                    // runs of equal IDs share one threshold.
                    long Last = -1;
                    long LastBlockID = Last;
                    long LastGroupID = Last;
                    long LastPhaseID = Last;
                    long LastSubdivID = Last;
                    long LastFloorIndex = Last;

                    int k = 0;
                    int l = 0;

                    for (int j = 0; j < vertexAllObjectsCount[nmo]; j++)
                    {
                        // Separator band: four vertices from height to height + 0.1 with u = 0,
                        // regardless of the segment's colour.
                        floatToByteConverter.WritePositionNormalTexturedVertex(l, Utils.SetZ(surfaceAll[nmo][2 * j],heightAll[nmo][j]), new Vector3(), 0, 0.5f); l++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(l, Utils.SetZ(surfaceAll[nmo][2 * j],(float)(heightAll[nmo][j] + FLOOR_SEPARATOR_HEIGHT)), new Vector3(), 0, 0.5f); l++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(l, Utils.SetZ(surfaceAll[nmo][2 * j + 1],heightAll[nmo][j]), new Vector3(), 0, 0.5f); l++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(l, Utils.SetZ(surfaceAll[nmo][2 * j + 1],(float)(heightAll[nmo][j] + FLOOR_SEPARATOR_HEIGHT)), new Vector3(), 0, 0.5f); l++;

                        // Wall band: four vertices from height + 0.1 to topHeight, with the
                        // segment's colour u. A segment from 3.0 to 6.0 gives a band from 3.0 to
                        // 3.1 and a wall from 3.1 to 6.0.
                        floatToByteConverter.WritePositionNormalTexturedVertex(l, Utils.SetZ(surfaceAll[nmo][2 * j],(float)(heightAll[nmo][j] + FLOOR_SEPARATOR_HEIGHT)), new Vector3(), (float)((colourAll[nmo][j] + 0.5f) / NColours), 0.5f); l++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(l, Utils.SetZ(surfaceAll[nmo][2 * j],(float)(topHeightAll[nmo][j])), new Vector3(), (float)((colourAll[nmo][j] + 0.5f) / NColours), 0.5f); l++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(l, Utils.SetZ(surfaceAll[nmo][2 * j + 1],(float)(heightAll[nmo][j] + FLOOR_SEPARATOR_HEIGHT)), new Vector3(), (float)((colourAll[nmo][j] + 0.5f) / NColours), 0.5f); l++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(l, Utils.SetZ(surfaceAll[nmo][2 * j + 1],(float)(topHeightAll[nmo][j])), new Vector3(), (float)((colourAll[nmo][j] + 0.5f) / NColours), 0.5f); l++;

                        if (buildingBlockIDAllObjects[nmo][j] != LastBlockID)
                        {
                            LastBlockID = buildingBlockIDAllObjects[nmo][j];
                            ro.BlockIDThresholds.Add(new RenderObject.AttributeThreshold(LastBlockID, k));
                        }
                        if (buildingBlockGroupIDAllObjects[nmo][j] != LastGroupID)
                        {
                            LastGroupID = buildingBlockGroupIDAllObjects[nmo][j];
                            ro.GroupIDThresholds.Add(new RenderObject.AttributeThreshold(LastGroupID, k));
                        }
                        if (buildingBlockPhaseIDAllObjects[nmo][j] != LastPhaseID)
                        {
                            LastPhaseID = buildingBlockPhaseIDAllObjects[nmo][j];
                            ro.PhaseIDThresholds.Add(new RenderObject.AttributeThreshold(LastPhaseID, k));
                        }
                        if (SubdivIDAll[nmo][j] != LastSubdivID)
                        {
                            LastSubdivID = SubdivIDAll[nmo][j];
                            ro.SubdivIDThresholds.Add(new RenderObject.AttributeThreshold(LastSubdivID, k));
                        }
                        if (floorIndexAll[nmo][j] != LastFloorIndex)
                        {
                            LastFloorIndex = floorIndexAll[nmo][j];
                            ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(LastFloorIndex, k));
                        }
                        // Four triangles per segment: two for the band and two for the wall.
                        k += 4;
                    }

                    // k is reused as the face count, half the vertex count: one segment gives 8
                    // vertices, 4 faces and 12 indices.
                    k = l / 2;

                    ro.objectMesh = new CustomMesh(k, l, MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);
                    ro.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, l * CustomVertex.PositionNormalTextured.StrideSize);
                    ro.objectMesh.VertexBuffer.Unlock();

                    uint[] Indices = new uint[3 * k];

                    // Same quad layout as the perimeter walls; here k / 2 quads fill all 3 × k
                    // entries.
                    for (int j = 0; j < k / 2; j++)
                    {
                        Indices[6 * j] = (uint)(4 * j);
                        Indices[6 * j + 1] = (uint)(4 * j + 1);
                        Indices[6 * j + 2] = (uint)(4 * j + 2);
                        Indices[6 * j + 3] = (uint)(4 * j + 2);
                        Indices[6 * j + 4] = (uint)(4 * j + 1);
                        Indices[6 * j + 5] = (uint)(4 * j + 3);
                    }

                    ro.objectMesh.SetIndices(Indices, device);
                    // Normals are computed here because every wall vertex was written with a zero
                    // normal.
                    ro.objectMesh.ComputeNormals();
                }
            }
        }

        /// <summary>
        /// Builds horizontal caps for Building blocks. They cover the roof and, while floors are
        /// exploded, the top of the level below the gap and the underside of the level above it.
        /// Each cap is raised or lowered by the same rules the walls use, so caps and walls move
        /// together. Caps go through AddFloorToArrays into parallel per-batch lists and then into
        /// triangle-list meshes.
        /// </summary>
        private void UpdateBuildingBlockTops(Device device, BlockCollectionData blockCollection, double animationProgress)
        {
            List<List<BlockData>> blocksAllObjects = new List<List<BlockData>> { new List<BlockData>() };
            List<int> nPolygonsAllObjects = new List<int> { 0 };
            List<List<float>> heightsAllObjects = new List<List<float>> { new List<float>() };
            List<List<Vector3[]>> roofPolygonsAllObjects = new List<List<Vector3[]>> { new List<Vector3[]>() };
            List<List<int>> colourInidicesAllObjects = new List<List<int>> { new List<int>() };
            List<List<long>> SubdivIDsAllObjects = new List<List<long>> { new List<long>() };
            List<List<int>> floorIndicesAllObjects = new List<List<int>> { new List<int>() };

            int MainObjectIndex = 0;

            for (int i = 0; i < blockCollection.Count; i++)
            {
                BlockData block = blockCollection[i];
                if (block.Type == BlockData.BlockTypes.Building && block.RoofPolygon != null)
                {
                    // Looks for any level with several subdivisions where one is neutral, and
                    // stops at the first found.
                    bool hasNeutral = false;
                    for (int j = -block.NumberOfBasements; j < block.NumberOfFloors; j++)
                    {
                        FloorData f = block.GetIndexedFloorData(j);
                        if(f.Subdivs.Count > 1)
                        {
                            for (int l = 0; l < f.Subdivs.Count; l++)
                            {
                                if (f.Subdivs[l].Data.CustomLandUseID <0 && f.Subdivs[l].Data.Use == FloorData.UseTypes.None)
                                {
                                    hasNeutral = true;
                                    break;
                                }
                            }
                        }
                        if (hasNeutral)
                            break;
                    }
                    // A finished block with neutral ground gets a cap on top of every level,
                    // lifted by ExplodedHeight above the exploded index. Every one of these is
                    // tagged with ExplodedFloorIndex as its floor index. While animating, such
                    // blocks take the branch below instead.
                    if(hasNeutral && animationProgress > 0.999)
                    {
                        for (int j = -block.NumberOfBasements; j <= block.NumberOfFloors - 1; j++)
                        {
                            float topheight = block.GetIndexedFloorTopHeight(j);
                            if (j > block.ExplodedFloorIndex)
                            {
                                topheight += block.ExplodedHeight;
                            }

                            nPolygonsAllObjects[MainObjectIndex] += AddFloorToArrays(block.GetIndexedFloorData(j), block, block.ExplodedFloorIndex, topheight, roofPolygonsAllObjects[MainObjectIndex], colourInidicesAllObjects[MainObjectIndex], heightsAllObjects[MainObjectIndex], blocksAllObjects[MainObjectIndex], SubdivIDsAllObjects[MainObjectIndex], floorIndicesAllObjects[MainObjectIndex]);
                        }
                        FloorData fb = block.GetIndexedFloorData(-block.NumberOfBasements);
                        // The bottom cap at the lowest level's base uses FillInEmpty, so neutral
                        // subdivisions are capped too, in the setback colour.
                        nPolygonsAllObjects[MainObjectIndex] += AddFloorToArrays(fb, block, block.ExplodedFloorIndex, block.GetIndexedFloorBaseHeight(-block.NumberOfBasements), roofPolygonsAllObjects[MainObjectIndex], colourInidicesAllObjects[MainObjectIndex], heightsAllObjects[MainObjectIndex], blocksAllObjects[MainObjectIndex], SubdivIDsAllObjects[MainObjectIndex], floorIndicesAllObjects[MainObjectIndex], true);
                    }
                    else
                    {
                        // Otherwise a block gets up to five caps: the roof, the tops of the
                        // previous and current exploded floors, and the undersides of the floors
                        // above them.
                        bool renderTop = true;
                        // Roof data is the top floor, or basement 0 when there are no floors. The
                        // roof is lifted by the gap when the top floor lies above the exploded
                        // index.
                        FloorData floordata = block.NumberOfFloors > 0 ? block.Floors[block.NumberOfFloors - 1] : block.Basements[0];
                        float fheight = block.Height;
                        if (block.NumberOfFloors - 1 > block.ExplodedFloorIndex)
                        {
                            fheight += block.ExplodedHeight;
                        }

                        // While animating, the roof is left out when either exploded index has
                        // reached the top floor.
                        if ((animationProgress < 0.999 && block.ExplodedFloorIndexPrevious >= (block.NumberOfFloors - 1))  || 
                            (animationProgress < 0.999 && block.ExplodedFloorIndex >= (block.NumberOfFloors - 1)))
                        {
                            renderTop = false;
                        }
                        if (renderTop)
                        {
                            nPolygonsAllObjects[MainObjectIndex] += AddFloorToArrays(floordata, block, block.NumberOfFloors - 1, fheight, roofPolygonsAllObjects[MainObjectIndex], colourInidicesAllObjects[MainObjectIndex], heightsAllObjects[MainObjectIndex], blocksAllObjects[MainObjectIndex], SubdivIDsAllObjects[MainObjectIndex], floorIndicesAllObjects[MainObjectIndex]);
                        }
                        // While animating with the previous index below the floor count, a cap
                        // goes on top of the previous exploded floor. It is lifted by progress ×
                        // gap when the index is moving down and the top floor lies above one of
                        // the two indices.
                        if (animationProgress < 0.999 && block.ExplodedFloorIndexPrevious < block.NumberOfFloors)
                        {
                            renderTop = true;
                            floordata = block.GetExplodedFloorDataPrevious();
                            fheight = block.GetIndexedFloorTopHeight(block.ExplodedFloorIndexPrevious);
                            if (block.ExplodedFloorIndex < block.ExplodedFloorIndexPrevious)
                            {
                                if (block.NumberOfFloors - 1 > block.ExplodedFloorIndex || block.NumberOfFloors - 1 > block.ExplodedFloorIndexPrevious)
                                {
                                    fheight += (float)animationProgress * block.ExplodedHeight;
                                }
                            }
                            if (renderTop)
                            {
                                nPolygonsAllObjects[MainObjectIndex] += AddFloorToArrays(floordata, block, block.ExplodedFloorIndexPrevious, fheight, roofPolygonsAllObjects[MainObjectIndex], colourInidicesAllObjects[MainObjectIndex], heightsAllObjects[MainObjectIndex], blocksAllObjects[MainObjectIndex], SubdivIDsAllObjects[MainObjectIndex], floorIndicesAllObjects[MainObjectIndex]);
                            }
                        }
                        // The cap on top of the current exploded floor is always added. It is
                        // lifted by (1 − progress) × gap when the index is moving up; progress
                        // 0.25 with a gap of 10 gives 7.5.
                        renderTop = true;
                        floordata = block.GetExplodedFloorData();
                        fheight = block.GetExplodedFloorTopHeight();
                        if (block.ExplodedFloorIndex > block.ExplodedFloorIndexPrevious)
                        {
                            if (block.NumberOfFloors - 1 > block.ExplodedFloorIndex || block.NumberOfFloors - 1 > block.ExplodedFloorIndexPrevious)
                            {
                                fheight += (float)(1.0 - animationProgress) * block.ExplodedHeight;
                            }
                        }
                        if (renderTop)
                        {
                            nPolygonsAllObjects[MainObjectIndex] += AddFloorToArrays(floordata, block, block.ExplodedFloorIndex, fheight, roofPolygonsAllObjects[MainObjectIndex], colourInidicesAllObjects[MainObjectIndex], heightsAllObjects[MainObjectIndex], blocksAllObjects[MainObjectIndex],SubdivIDsAllObjects[MainObjectIndex], floorIndicesAllObjects[MainObjectIndex]);
                        }
                        // Underside of the floor above the exploded one, added only when the
                        // exploded floor is below the top floor. For 10 floors finished at index 4
                        // with a gap of 10, floor 5's data is drawn at floor 4's top + 10. The
                        // roof is also lifted by 10, and floor 4's top cap stays in place.
                        renderTop = true;
                        if (block.ExplodedFloorIndex >= block.NumberOfFloors - 1)
                        {
                            renderTop = false;
                        }
                        fheight = block.GetExplodedFloorTopHeight();
                        // Its height is the exploded floor's top plus the full gap when finished,
                        // when the index is unchanged or when it moves up. When it moves down, the
                        // lift is progress × gap.
                        if (animationProgress >= 0.999)
                        {
                            fheight += block.ExplodedHeight;
                        }
                        else
                        {
                            if (block.ExplodedFloorIndex == block.ExplodedFloorIndexPrevious)
                            {
                                fheight += block.ExplodedHeight;
                            }
                            else
                            {
                                if (block.ExplodedFloorIndex > block.ExplodedFloorIndexPrevious)
                                {
                                    fheight += block.ExplodedHeight;
                                }
                                else
                                {
                                    fheight += (float)(animationProgress * block.ExplodedHeight);
                                }
                            }
                        }
                        if (renderTop)
                        {
                            // Data comes from the floor above ExplodedFloorIndex, while the tag
                            // passed is ExplodedFloorIndexPrevious.
                            floordata = block.GetIndexedFloorData(block.ExplodedFloorIndex + 1);
                            nPolygonsAllObjects[MainObjectIndex] += AddFloorToArrays(floordata, block, block.ExplodedFloorIndexPrevious, fheight, roofPolygonsAllObjects[MainObjectIndex], colourInidicesAllObjects[MainObjectIndex], heightsAllObjects[MainObjectIndex], blocksAllObjects[MainObjectIndex], SubdivIDsAllObjects[MainObjectIndex], floorIndicesAllObjects[MainObjectIndex]);

                        }
                        // While animating, a second underside goes at the base of the floor above
                        // the previous index. It is lifted by the full gap when moving down, or by
                        // (1 − progress) × gap when moving up. It is added only when that previous
                        // floor is below the top floor.
                        if (animationProgress < 0.999)
                        {
                            renderTop = false;
                            fheight = block.GetIndexedFloorBaseHeight(block.ExplodedFloorIndexPrevious + 1);
                            if (block.ExplodedFloorIndex < block.ExplodedFloorIndexPrevious && block.ExplodedFloorIndexPrevious < block.NumberOfFloors - 1)
                            {
                                renderTop = true;
                                fheight += block.ExplodedHeight;
                            }
                            if (block.ExplodedFloorIndex > block.ExplodedFloorIndexPrevious && block.ExplodedFloorIndexPrevious < block.NumberOfFloors - 1)
                            {
                                renderTop = true;
                                fheight += (float)((1.0 - animationProgress) * block.ExplodedHeight);
                            }
                            if (renderTop)
                            {
                                floordata = block.GetIndexedFloorData(block.ExplodedFloorIndexPrevious + 1);
                                nPolygonsAllObjects[MainObjectIndex] += AddFloorToArrays(floordata, block, block.ExplodedFloorIndexPrevious, fheight, roofPolygonsAllObjects[MainObjectIndex], colourInidicesAllObjects[MainObjectIndex], heightsAllObjects[MainObjectIndex], blocksAllObjects[MainObjectIndex], SubdivIDsAllObjects[MainObjectIndex], floorIndicesAllObjects[MainObjectIndex]);
                            }
                        }
                    }
                    // Splits after the whole block once the batch passes 5461 triangles.
                    if (nPolygonsAllObjects[MainObjectIndex] > MaxFacesPerRO)
                    {
                        blocksAllObjects.Add(new List<BlockData>());
                        nPolygonsAllObjects.Add(0);
                        heightsAllObjects.Add(new List<float>());
                        roofPolygonsAllObjects.Add(new List<Vector3[]>());
                        colourInidicesAllObjects.Add(new List<int>());
                        SubdivIDsAllObjects.Add(new List<long>());
                        floorIndicesAllObjects.Add(new List<int>());

                        MainObjectIndex++;
                    }
                }
            }

            // generate buildings
            for (int nmo = 0; nmo < nPolygonsAllObjects.Count; nmo++)
            {
                RenderObject ro;
                if (nmo < ROCBlockTops.Count)
                {
                    ro = ROCBlockTops[nmo];
                }
                else
                {
                    ro = new RenderObject();
                    ROCBlockTops.Add(ro);
                }

                // Every batch gets a render object, but only non-empty ones are rebuilt.
                if (nPolygonsAllObjects[nmo] > 0)
                {
                    if (ro.objectTexture != null && !ro.objectTexture.IsDisposed)
                    {
                        ro.objectTexture.Dispose();
                    }

                    ro.objectTexture = TextureManager.LoadTextureFromBitmap(Colours.GenerateColorMap(colorStrip), device);

                    ro.BlockIDThresholds.Clear();
                    ro.GroupIDThresholds.Clear();
                    ro.PhaseIDThresholds.Clear();
                    ro.FloorIndexThresholds.Clear();
                    ro.SubdivIDThresholds.Clear();

                    int i = 0;
                    int k = 0;

                    for (int j = 0; j < roofPolygonsAllObjects[nmo].Count; j++)
                    {
                        Vector3[] triangulatedRoofPolygon = roofPolygonsAllObjects[nmo][j];
                        BlockData block = blocksAllObjects[nmo][j];

                        // Same triangle-boundary rule as the perimeter caps, with a subdivision
                        // threshold recorded as well.
                        div = Math.DivRem(i, 3, out rem);

                        if (rem == 0)
                        {
                            ro.BlockIDThresholds.Add(new RenderObject.AttributeThreshold(block.ID, div));
                            ro.GroupIDThresholds.Add(new RenderObject.AttributeThreshold(block.GroupID, div));
                            ro.PhaseIDThresholds.Add(new RenderObject.AttributeThreshold(block.PhaseID, div));
                            ro.FloorIndexThresholds.Add(new RenderObject.AttributeThreshold(floorIndicesAllObjects[nmo][j], div));
                            ro.SubdivIDThresholds.Add(new RenderObject.AttributeThreshold(SubdivIDsAllObjects[nmo][j], div));
                        }
                        for (int a = 0; a <= triangulatedRoofPolygon.Length - 1; a++)
                        {
                            // Vertices keep triangulation order with an upward normal. The index
                            // buffer below swaps the last two of each triangle, giving the same
                            // net winding as the reversed vertices of the perimeter caps.
                            floatToByteConverter.WritePositionNormalTexturedVertex(k, new Vector3(triangulatedRoofPolygon[a].X, triangulatedRoofPolygon[a].Y, heightsAllObjects[nmo][j]), new Vector3(0, 0, 1), (float)((colourInidicesAllObjects[nmo][j] + 0.5f) / colorStrip.Length), 0.5f); k++;
                            i++;
                        }
                    }

                    // add polygon vertices
                    int nVert = k;
                    // Face count is the vertex count over three.
                    ro.objectMesh = new CustomMesh(nVert / 3, k, MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);
                    ro.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, k * CustomVertex.PositionNormalTextured.StrideSize);
                    ro.objectMesh.VertexBuffer.Unlock();

                    // add polygon indices
                    uint[] Indices = new uint[3 * (nVert / 3)];
                    for (int j = 0; j < nVert / 3; j++)
                    {
                        Indices[3 * j] = (uint)(3 * j);
                        Indices[3 * j + 1] = (uint)(3 * j + 2);
                        Indices[3 * j + 2] = (uint)(3 * j + 1);
                    }
                    ro.objectMesh.SetIndices(Indices, device);
                }
            }
        }

        /// <summary>
        /// Builds a thin triangular prism at every reduced outside corner of each qualifying
        /// building, spanning the gap between the separated floors. A building qualifies when its
        /// current or previous exploded index lies between the lowest basement and the floor below
        /// the top, inclusive. All prisms go into the one marker mesh, and the count decides
        /// whether Render draws it.
        /// </summary>
        private void UpdateDashedLines(Device device, BlockCollectionData blockCollection, double animationProgress)
        {
            nDashedLines = 0;

            List<BlockData> explodingBuildings = new List<BlockData>();

            foreach (BlockData block in blockCollection)
            {
                if (block.Type == BlockData.BlockTypes.Building)
                {
                    // With 2 basements and 10 floors, an index from −2 to 8 qualifies; 9, the top
                    // floor, or any out-of-range value does not.
                    if ((block.ExplodedFloorIndex >= -block.NumberOfBasements && block.ExplodedFloorIndex < block.NumberOfFloors - 1) ||
                        (block.ExplodedFloorIndexPrevious >= -block.NumberOfBasements && block.ExplodedFloorIndexPrevious < block.NumberOfFloors - 1))
                    {
                        nDashedLines += block.OutsideCornerPointsRedux.Length;
                        explodingBuildings.Add(block);
                    }
                }
            }

            if (nDashedLines > 0)
            {
                float DashWidth = 0.2f;
                int k = 0;

                foreach (BlockData block in explodingBuildings)
                {

                    // Finished: from the top of the exploded floor up by the gap.
                    float baseheight = block.GetExplodedFloorTopHeight();
                    float topheight = baseheight + block.ExplodedHeight;
                    if (animationProgress < 1)
                    {
                        // Opening from no explosion: the column grows from the floor top by
                        // progress × gap. A base of 12, gap 10 and progress 0.5 give a column from
                        // 12 to 17.
                        if (block.ExplodedFloorIndexPrevious < -block.NumberOfBasements || block.ExplodedFloorIndexPrevious >= block.NumberOfFloors - 1)
                        {
                            topheight = (float)(baseheight + block.ExplodedHeight * animationProgress);
                        }
                        else if (block.ExplodedFloorIndex < -block.NumberOfBasements || block.ExplodedFloorIndex >= block.NumberOfFloors - 1)
                        {
                            // Closing to no explosion: the column starts at the previous exploded
                            // floor's top and shrinks by (1 − progress) × gap.
                            baseheight = block.GetIndexedFloorTopHeight(block.ExplodedFloorIndexPrevious);
                            topheight = (float)(baseheight + block.ExplodedHeight * (1.0 - animationProgress));
                        }
                        else
                        {
                            // Moving between two floors: the column runs from the top of the lower
                            // of the two exploded floors to the top of the upper one plus the gap,
                            // covering the floors in motion.
                            if (block.ExplodedFloorIndex > block.ExplodedFloorIndexPrevious)
                            {
                                baseheight = block.GetIndexedFloorTopHeight(block.ExplodedFloorIndexPrevious);
                                topheight = (float)(baseheight + (block.GetExplodedFloorTopHeight() - baseheight) + block.ExplodedHeight);
                            }
                            else
                            {
                                baseheight = block.GetExplodedFloorTopHeight();
                                topheight = baseheight + block.ExplodedHeight + (block.GetIndexedFloorTopHeight(block.ExplodedFloorIndexPrevious) - baseheight);
                            }
                        }
                    }

                    // The three vertical edges sit 0.2 from the corner at 0°, 120° and 240°, using
                    // cos 120° = −0.5 and sin 120° ≈ 0.866. Each edge is a bottom and top vertex
                    // pair, six vertices per corner.
                    for (int j = 0; j < block.OutsideCornerPointsRedux.Length; j++)
                    {
                        Vector3 normalvector = new Vector3(0, 0, -1);
                        floatToByteConverter.WritePositionNormalTexturedVertex(k, new Vector3(block.OutsideCornerPointsRedux[j].X + DashWidth, block.OutsideCornerPointsRedux[j].Y, baseheight), normalvector, 0, 0); k++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(k, new Vector3(block.OutsideCornerPointsRedux[j].X + DashWidth, block.OutsideCornerPointsRedux[j].Y, topheight), normalvector, 0, 0); k++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(k, new Vector3(block.OutsideCornerPointsRedux[j].X - 0.5f * DashWidth, block.OutsideCornerPointsRedux[j].Y + 0.866f * DashWidth, baseheight), normalvector, 0, 0); k++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(k, new Vector3(block.OutsideCornerPointsRedux[j].X - 0.5f * DashWidth, block.OutsideCornerPointsRedux[j].Y + 0.866f * DashWidth, topheight), normalvector, 0, 0); k++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(k, new Vector3(block.OutsideCornerPointsRedux[j].X - 0.5f * DashWidth, block.OutsideCornerPointsRedux[j].Y - 0.866f * DashWidth, baseheight), normalvector, 0, 0); k++;
                        floatToByteConverter.WritePositionNormalTexturedVertex(k, new Vector3(block.OutsideCornerPointsRedux[j].X - 0.5f * DashWidth, block.OutsideCornerPointsRedux[j].Y - 0.866f * DashWidth, topheight), normalvector, 0, 0); k++;
                    }
                }
                // Face and vertex counts are both k, since each corner has six triangles and six
                // vertices.
                dashedLines.objectMesh = new CustomMesh(k, k, MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);
                dashedLines.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).Write(floatToByteConverter.Bytes, 0, k * CustomVertex.PositionNormalTextured.StrideSize);
                dashedLines.objectMesh.VertexBuffer.Unlock();

                // Each corner has three side faces of two triangles each, joining edge pairs
                // (0,1)-(2,3), (2,3)-(4,5) and (4,5)-(0,1), 18 indices in all.
                uint[] Indices = new uint[k * 3];
                for (int i = 0; i < k / 6; i++)
                {
                    Indices[18 * i] = (uint)(6 * i);
                    Indices[18 * i + 1] = (uint)(6 * i + 1);
                    Indices[18 * i + 2] = (uint)(6 * i + 3);
                    Indices[18 * i + 3] = (uint)(6 * i);
                    Indices[18 * i + 4] = (uint)(6 * i + 3);
                    Indices[18 * i + 5] = (uint)(6 * i + 2);

                    Indices[18 * i + 6] = (uint)(6 * i + 2);
                    Indices[18 * i + 7] = (uint)(6 * i + 3);
                    Indices[18 * i + 8] = (uint)(6 * i + 5);
                    Indices[18 * i + 9] = (uint)(6 * i + 2);
                    Indices[18 * i + 10] = (uint)(6 * i + 5);
                    Indices[18 * i + 11] = (uint)(6 * i + 4);

                    Indices[18 * i + 12] = (uint)(6 * i + 4);
                    Indices[18 * i + 13] = (uint)(6 * i + 5);
                    Indices[18 * i + 14] = (uint)(6 * i + 1);
                    Indices[18 * i + 15] = (uint)(6 * i + 4);
                    Indices[18 * i + 16] = (uint)(6 * i + 1);
                    Indices[18 * i + 17] = (uint)(6 * i + 0);
                }
                dashedLines.objectMesh.SetIndices(Indices, device);
                dashedLines.objectMesh.ComputeNormals();
            }
        }

        /// <summary>
        /// Same as the full overload with FillInEmpty false, so neutral subdivisions are skipped.
        /// </summary>
        private int AddFloorToArrays(FloorData floorData, BlockData blockData,int floorIndex, float Height, List<Vector3[]> traingulatedRoof, List<int> colourIndices, List<float> topHeights, List<BlockData> buildingBlocks, List<long> SubdivIDs, List<int> floorIndices)
        {
            return AddFloorToArrays(floorData, blockData, floorIndex, Height, traingulatedRoof, colourIndices, topHeights, buildingBlocks, SubdivIDs, floorIndices, false);
        }
        
        /// <summary>
        /// Appends one floor's cap polygons to the parallel lists and returns the triangles added.
        /// Every list gets one entry per polygon. A floor with several subdivisions adds one
        /// polygon per subdivision that has a land use, or per subdivision of any kind when
        /// FillInEmpty is set. Polygons whose triangulation returns null are skipped in every list,
        /// keeping them aligned.
        /// </summary>
        private int AddFloorToArrays(FloorData floorData, BlockData blockData,int floorIndex, float Height, List<Vector3[]> traingulatedRoof, List<int> colourIndices, List<float> topHeights, List<BlockData> buildingBlocks, List<long> SubdivIDs, List<int> floorIndices, bool FillInEmpty)
        {
            int count = 0;
            if (floorData.Subdivs.Count > 1)
            {
                for (int m = 0; m < floorData.Subdivs.Count; m++)
                {
                    // The non-short-circuit | gives the same result here as ||.
                    if (((floorData.Subdivs[m].Data.CustomLandUseID >= 0 || floorData.Subdivs[m].Data.Use != FloorData.UseTypes.None) | FillInEmpty))
                    {
                        Vector3[] roof = Triangulation.TriangulatePolygon(floorData.Subdivs[m].RoofPolygon);
                        if (roof != null)
                        {
                            traingulatedRoof.Add(roof);
                            if (floorData.Subdivs[m].Data.CustomLandUseID >= 0 || floorData.Subdivs[m].Data.Use != FloorData.UseTypes.None)
                            {
                                colourIndices.Add(floorData.Subdivs[m].Data.iColorIndex);
                            }
                            else
                            {
                                // Neutral subdivisions, reached only with FillInEmpty, take the
                                // block's setback colour.
                                colourIndices.Add(blockData.iColorIndexSetback);
                            }
                            topHeights.Add(Height);
                            buildingBlocks.Add(blockData);
                            SubdivIDs.Add(floorData.Subdivs[m].ID);
                            floorIndices.Add(floorIndex);
                            count += (int)(roof.Length / 3.0);
                        }
                    }
                }
            }
            else
            {
                // A floor with at most one subdivision uses the block's roof outline with the
                // floor's colour and subdivision ID 0, whatever shape the floor has.
                Vector3[] roof = Triangulation.TriangulatePolygon(blockData.RoofPolygon);
                if (roof != null)
                {
                    traingulatedRoof.Add(roof);
                    colourIndices.Add(floorData.iColorIndex);
                    topHeights.Add(Height);
                    buildingBlocks.Add(blockData);
                    SubdivIDs.Add(0);
                    floorIndices.Add(floorIndex);
                    count += (int)(roof.Length / 3.0);
                }
            }
            return count;
        }

        /// <summary>
        /// Draws everything with the identity matrix as the view argument.
        /// </summary>
        public void Render(Device device, Effect effect)
        {
            this.Render(device, effect, Matrix.Identity);
        }

        /// <summary>
        /// Draws batches in a fixed order: building walls, building caps, perimeter walls,
        /// perimeter caps, open spaces, setbacks. The markers come last, only when enabled and
        /// present.
        /// </summary>
        public void Render(Device device, Effect effect, Matrix viewMatrix)
        {
            foreach (RenderObject ro in ROCBlocks)
            {
                ro.Render(device, effect, viewMatrix);
            }
            foreach (RenderObject ro in ROCBlockTops)
            {
                ro.Render(device, effect, viewMatrix);
            }
            foreach (RenderObject ro in ROCPerimeterBlocks)
            {
                ro.Render(device, effect, viewMatrix);
            }
            foreach (RenderObject ro in ROCPerimeterBlockTops)
            {
                ro.Render(device, effect, viewMatrix);
            }
            foreach (RenderObject ro in ROCOpenSpaces)
            {
                ro.Render(device, effect, viewMatrix);
            }
            foreach (RenderObject ro in ROCSetbacks)
            {
                ro.Render(device, effect, viewMatrix);
            }
            if (this.isDrawDashedLines && this.nDashedLines > 0)
            {
                this.dashedLines.Render(device, effect, viewMatrix);
            }
        }

        /// <summary>
        /// Gathers the selected and highlighted block IDs, and the selected floor and subdivision
        /// for a single homogeneous selection. It also gathers the IDs of invisible groups and
        /// phases. These are passed with the hidden-subset index to every render object of the six
        /// collections; the marker object gets nothing.
        /// </summary>
        public void HighlightSelected(Device device, MainDataStructure mainData)
        {
            // A block that is both selected and highlighted appears twice in this list.
            List<long> SelectedIDs = new List<long>();
            foreach(BlockData block in mainData.Selection.BlockCollection)
            {
                SelectedIDs.Add(block.ID);
            }
            foreach (BlockData block in mainData.Blocks)
            {
                if(block.isHighlighted)
                {
                    SelectedIDs.Add(block.ID);
                }
            }

            // The defaults int.MinValue and 0 apply unless exactly one block is selected and the
            // selection is homogeneous. In that case, SelectedFloorIndex and SelectedSubdivID are
            // read from the block found in mainData.Blocks by ID.
            long selectedSubdivID = 0;
            int selectedFloorIndex = int.MinValue;
            if (mainData.Selection.BlockCollection.Count == 1 && mainData.Selection.isHomogeneous)
            {
                selectedFloorIndex = mainData.Blocks.GetBlockFromID(mainData.Selection.BlockCollection[0].ID).SelectedFloorIndex;
                selectedSubdivID = mainData.Blocks.GetBlockFromID(mainData.Selection.BlockCollection[0].ID).SelectedSubdivID;
            }

            List<long> HiddenGroupIDs = new List<long>();
            foreach(GroupData group in mainData.Groups)
            {
                if(!group.isVisible)
                {
                    HiddenGroupIDs.Add(group.ID);
                }
            }

            List<long> HiddenPhaseIDs = new List<long>();
            foreach (PhaseData phase in mainData.Phases)
            {
                if (!phase.isVisible)
                {
                    HiddenPhaseIDs.Add(phase.ID);
                }
            }

            // Subset 3 holds the HiddenAlpha material; when HiddenAlpha is zero or below, the
            // value 4 is passed instead.
            short hiddenSubset;
            if(HiddenAlpha > 0)
            {
                hiddenSubset = 3;
            }
            else
            {
                hiddenSubset = 4;
            }

            foreach (RenderObject ro in ROCBlocks)
            {
                ro.SelectID(device, null, null, SelectedIDs, selectedFloorIndex, selectedSubdivID, HiddenGroupIDs, HiddenPhaseIDs, hiddenSubset);
            }
            foreach (RenderObject ro in ROCBlockTops)
            {
                ro.SelectID(device, null, null, SelectedIDs, selectedFloorIndex, selectedSubdivID, HiddenGroupIDs, HiddenPhaseIDs, hiddenSubset);
            }
            foreach (RenderObject ro in ROCPerimeterBlocks)
            {
                ro.SelectID(device, null, null, SelectedIDs, selectedFloorIndex, selectedSubdivID, HiddenGroupIDs, HiddenPhaseIDs, hiddenSubset);
            }
            foreach (RenderObject ro in ROCPerimeterBlockTops)
            {
                ro.SelectID(device, null, null, SelectedIDs, selectedFloorIndex, selectedSubdivID, HiddenGroupIDs, HiddenPhaseIDs, hiddenSubset);
            }
            foreach (RenderObject ro in ROCOpenSpaces)
            {
                ro.SelectID(device, null, null, SelectedIDs, selectedFloorIndex, selectedSubdivID, HiddenGroupIDs, HiddenPhaseIDs, hiddenSubset);
            }
            foreach (RenderObject ro in ROCSetbacks)
            {
                ro.SelectID(device, null, null, SelectedIDs, selectedFloorIndex, selectedSubdivID, HiddenGroupIDs, HiddenPhaseIDs, hiddenSubset);
            }
        }
    }
}
