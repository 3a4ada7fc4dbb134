/*
 * Holds the list of BlockData objects for a scene and answers questions about them. It looks up
 * blocks by ID, picks a block from a view ray or an XY point, builds colour palettes for drawing,
 * saves and loads XML, and totals area, GFA and population. ID lookup uses a sorted key array with
 * a parallel index array that UpdateHashArray rebuilds lazily, whenever the count changes or a
 * cached entry no longer matches, so Add and the indexer setter never touch it directly. Both
 * SetColorArray overloads build one shared palette and write palette indices back into blocks,
 * floors and subdivisions, so drawing code must use the returned array together with those
 * indices. Load relies on NewBlockID, whose counter is static and therefore shared by every
 * instance.
 */
using System;
using System.Xml;

using System.Drawing;
using System.Collections;

using SharpDX;                          // vector  math
using Color = System.Drawing.Color;
using TorraVia.Utils;

using TorraVia.DataStructures.Settings;
using TorraVia.DataStructures.Subdiv;
using System.Collections.Generic;
using System.Linq;
namespace TorraVia.DataStructures.Blocks
{
    #region BlockCollectionData
    /// <summary>
    /// Typed list of BlockData on top of CollectionBase. Add, AddCopy and the indexer all store
    /// through the inner List, and the ID lookup arrays below are derived from that list rather
    /// than updated alongside it.
    /// </summary>
    public class BlockCollectionData : System.Collections.CollectionBase
    {
        #region data
        /// <summary>
        /// Random source used by GetUseColour(BlockData, FloorData, bool) for block types it has no
        /// colour rule for, so such blocks get a different colour on every call.
        /// </summary>
        public System.Random aRandom;	// for default colours

        /// <summary>
        /// Block IDs sorted ascending by UpdateHashArray. After the collection shrinks this array
        /// can be longer than Count, and the spare slots then hold a negative filler value.
        /// </summary>
        private long[] HashKeys = null;
        /// <summary>
        /// Parallel to HashKeys: after sorting, HashIndices[k] is the list position of the block
        /// whose ID is HashKeys[k].
        /// </summary>
        private int[] HashIndices = null;
        /// <summary>
        /// Count at the time the arrays were last built; a lookup that finds Count different from
        /// this rebuilds before searching.
        /// </summary>
        private int NKeys = 0;
        #endregion

        #region private functions

        // _________________________________________________________________________
        public void UpdateHashArray()
        {
            // Rebuilds the lookup arrays from the current list. It locks on the collection itself,
            // so rebuilds started by lookups on different threads run one at a time.
            lock (this)
            {
                // An empty collection drops the key array, and GetBlockFromID and
                // GetBlockIndexFromID then return their not-found values without searching.
                if (Count == 0)
                {
                    NKeys = 0;
                    HashKeys = null;
                    return;
                }

                // Arrays are reallocated only when the list has grown past the size of the last
                // build. Example: built at 10 blocks and shrunk to 7, the length-10 arrays are
                // reused and slots 7 to 9 get the filler.
                if (NKeys < Count)
                {
                    HashKeys = new long[Count];
                    HashIndices = new int[Count];
                }

                // Pairs each ID with its current list position before sorting.
                for (int a = 0; a <= Count - 1; a++)
                {
                    HashKeys[a] = this[a].ID;
                    HashIndices[a] = a;
                }

                // Slots past Count get a negative filler. Both ID lookups reject negative IDs
                // before searching, so a filler slot can never be returned as a match.
                for (int a = Count; a <= HashKeys.Length - 1; a++)
                {
                    HashKeys[a] = -2414;
                }

                // Recorded before sorting so that later lookups can detect growth or shrinkage by
                // comparing it with Count.
                NKeys = Count;

                // Sorts the keys and moves each index along with its key, which makes
                // Array.BinarySearch usable on HashKeys. Example: IDs [50, 20, 35] at positions
                // 0..2 give keys [20, 35, 50] and indices [1, 2, 0].
                System.Array.Sort(HashKeys, HashIndices);
            }
        }

        #endregion
        #region constructor / destructor
        /// <summary>
        /// Creates an empty collection; the lookup arrays stay null until the first ID lookup
        /// builds them.
        /// </summary>
        public BlockCollectionData()
        {
            aRandom = new System.Random();
        }

        #endregion
        #region public properties / methods

        

        // ______________________________________________________________________________
        public int MaxBlockIndex = 1;										// just used for default block names

        #region global methods

        /// <summary>
        /// Replaces the contents of toBlocks with copies of every block in fromBlocks. Each copy is
        /// a new BlockData made through AddCopy, so the two collections never share a BlockData
        /// instance. Passing the same collection as both arguments leaves it empty, because it is
        /// cleared before the loop reads it.
        /// </summary>
        public static void Copy(BlockCollectionData fromBlocks, BlockCollectionData toBlocks)
        {
            toBlocks.ClearAll();
            foreach (BlockData aBlockData in fromBlocks)
            {
                toBlocks.AddCopy(aBlockData);
            }
        }

        /// <summary>
        /// Rewrites every route side whose blockID equals OldID so that it points at NewID, in both
        /// Routes and NewRoutes. The block object itself is left untouched.
        /// </summary>
        public static void ChangeBlockIDinMainData(MainDataStructure mainData, long OldID, long NewID)
        {
            for (int i = 0; i < mainData.Routes.Count; i++)
            {
                // Left and right sides are checked independently, so a route with the same block
                // on both sides has both sides rewritten.
                if (mainData.Routes[i].leftSide.blockID == OldID)
                    mainData.Routes[i].leftSide.blockID = NewID;
                if (mainData.Routes[i].rightSide.blockID == OldID)
                    mainData.Routes[i].rightSide.blockID = NewID;
            }
            for (int i = 0; i < mainData.NewRoutes.Count; i++)
            {
                if (mainData.NewRoutes[i].leftSide.blockID == OldID)
                    mainData.NewRoutes[i].leftSide.blockID = NewID;
                if (mainData.NewRoutes[i].rightSide.blockID == OldID)
                    mainData.NewRoutes[i].rightSide.blockID = NewID;
            }
        }
        #endregion

        #region array methods

        /// <summary>
        /// Default land-use palette, indexed by the enum value obtained through GetHashCode (for an
        /// int-backed enum this is its integer value). GetUseColour(UseTypes, long) falls back to
        /// entry 0 for values past the end.
        /// </summary>
        public Color[] DefaultUseColors = 
        {
            Color.Black, Color.White
        };

        /// <summary>
        /// Indexed the same way, by the block's OpenSpaceType value, when an open-space block uses
        /// its default colour.
        /// </summary>
        public Color[] DefaultOpenSpaceColors = 
        {
            Color.Black, Color.White
        };

        /// <summary>
        /// Returned for Mixed blocks whose colour is default, or when default colours are
        /// requested.
        /// </summary>
        public Color DefaultMixedUseColor = Color.Gray;// for areas that have no uses specified
        #endregion

        #region public methods
        // ______________________________________________________________________________
        public new IEnumerator<BlockData> GetEnumerator() { foreach (BlockData x in List) yield return x; }
        /// <summary>
        /// Casts the stored object back to BlockData. Setting an element does not touch the lookup
        /// arrays; the next ID lookup notices the different ID at that position and rebuilds.
        /// </summary>
        public BlockData this[int i]
        {
            get { return (BlockData)List[i]; }
            set { List[i] = value; }
        }

        // ______________________________________________________________________________
        public void AddCopy(BlockData aBlockData)
        {
            // Stores a fresh BlockData filled by BlockData.Copy rather than the argument, so the
            // caller keeps sole use of the object it passed in.
            BlockData tempBlockData = new BlockData();
            BlockData.Copy(aBlockData, tempBlockData);	// new block makes copy
            List.Add(tempBlockData);
        }
        // ______________________________________________________________________________
        public void Add(BlockData aBlockData)
        {
            // Stores the caller's own instance. The lookup arrays are rebuilt on the next ID
            // lookup because Count no longer equals NKeys.
            this.List.Add(aBlockData);
        }

        // ______________________________________________________________________________
        public void ClearAll()
        {
            // After CollectionBase.Clear, NKeys still holds the old count. The next lookup takes
            // the count-mismatch path, and UpdateHashArray then drops the keys.
            this.Clear();
        }

        // ______________________________________________________________________________
        public Color GetBlockColor()
        {
            return Color.Empty;
        }

        // ______________________________________________________________________________
        public Color GetUseColour(BlockData block)
        {
            // With defaults off, a block that has a custom colour reports that colour instead of
            // its land-use colour.
            return GetUseColour(block, false);
        }

        // ___________________________________________________________________________
        public Color GetUseColour(BlockData block, bool isGetDefaultColour)
        {
            // RULE: block colors take precendence over custom use
            // i.e. only colour a block if its use floor colour has not been set

            // if building
            if (block.Type == BlockData.BlockTypes.PerimeterTerraced || block.Type == BlockData.BlockTypes.Detached)
            {
                // Terraced perimeter and detached blocks use the residential entry of
                // DefaultUseColors when their colour is default or defaults are requested. The
                // non-short-circuit | evaluates both operands but gives the same result as ||.
                if (block.isColorDefault | isGetDefaultColour)
                {
                    return DefaultUseColors[FloorData.UseTypes.C3Residential.GetHashCode()];
                }
                // Otherwise the block's own custom colour is used for the whole block.
                return block.CustomColor;
            }

            // if open space
            if (block.Type == BlockData.BlockTypes.OpenSpace)
            {
                if (block.isColorDefault | isGetDefaultColour)
                {
                    // The default open-space colour depends on the block's OpenSpaceType value.
                    return DefaultOpenSpaceColors[block.OpenSpaceType.GetHashCode()];
                }
                return block.CustomColor;
            }

            // if mixed use
            if (block.Type == BlockData.BlockTypes.Mixed)
            {
                if (block.isColorDefault | isGetDefaultColour)
                {
                    return DefaultMixedUseColor;
                }
                return block.CustomColor;
            }

            // some kind of newly created floor area
            bool isCustomLandUse;
            long customLandUseID;
            bool isResidentialProtected;

            // Remaining types, such as Building and PerimeterMixedUse, take their colour from the
            // use that GetUseType reports, which also reports whether the use is custom and
            // whether it is protected residential.
            FloorData.UseTypes aUse = block.GetUseType(out isCustomLandUse, out customLandUseID, out isResidentialProtected);
            // Color.Empty means there is no block-level colour. Protected residential always
            // returns it, even when defaults are requested.
            if (isResidentialProtected)
                return Color.Empty;


            // A custom land use returns Empty here only when defaults are not requested; with
            // defaults requested it falls through and gets the custom use's library colour below.
            if (isCustomLandUse && !isGetDefaultColour)
                return Color.Empty; // floor will be grabbed instead


            // this will select from default or custom use
            return GetUseColour(aUse, customLandUseID);
        }

        // ___________________________________________________________________________
        public Color GetUseColour(FloorData.UseTypes LandUse, long CustomLandUseID)
        {
            // Resolves a colour for a land use. A custom land use that the library knows takes
            // precedence; otherwise the built-in palette is used.
            bool haveCustom = false;
            // Negative IDs skip the library lookup entirely, and a non-negative ID that the
            // library returns null for also falls back to the palette.
            if (CustomLandUseID >= 0)
                haveCustom = CustomLandUsesLibraryData.Instance.GetLandUseFromID(CustomLandUseID) != null;
            if (haveCustom)
            {
                // The library is queried a second time here; the colour is the FloorColour of the
                // custom use's DefaultFloorData.
                return CustomLandUsesLibraryData.Instance.GetLandUseFromID(CustomLandUseID).DefaultFloorData.FloorColour;
            }
            else
            {
                // The enum value serves as the palette index. Example: with the two-entry
                // DefaultUseColors, a use whose value is 1 gets White, and any value of 2 or more
                // gets entry 0, Black.
                int iIndex = LandUse.GetHashCode();
                if (iIndex <= DefaultUseColors.Length - 1)
                {
                    return DefaultUseColors[iIndex];
                }
                else
                {
                    return DefaultUseColors[0];
                }
            }
        }

        // ___________________________________________________________________________
        public Color GetUseColour(FloorData aFloor)
        {
            // Colours a floor or subdivision from its own Use and CustomLandUseID, without looking
            // at the block.
            return GetUseColour(aFloor.Use, aFloor.CustomLandUseID);
        }

        // ___________________________________________________________________________
        public Color GetUseColour(BlockData aBlock, FloorData aFloor)
        {
            // Same as the three-argument overload with default colours off.
            return GetUseColour(aBlock, aFloor, false);
        }
        // ___________________________________________________________________________
        public Color GetUseColour(BlockData aBlock, FloorData aFloor, bool isGetDefaultColour)
        {
            // Terraced and detached blocks ignore the floor and are coloured as a whole block,
            // following the same rule as GetUseColour(BlockData, bool).
            if (aBlock.Type == BlockData.BlockTypes.PerimeterTerraced || aBlock.Type == BlockData.BlockTypes.Detached)
            {
                if (aBlock.isColorDefault | isGetDefaultColour)
                {
                    return DefaultUseColors[FloorData.UseTypes.C3Residential.GetHashCode()];
                }
                return aBlock.CustomColor;
            }

            // if open space
            if (aBlock.Type == BlockData.BlockTypes.OpenSpace)
            {
                if (aBlock.isColorDefault | isGetDefaultColour)
                {
                    return DefaultOpenSpaceColors[aBlock.OpenSpaceType.GetHashCode()];
                }
                return aBlock.CustomColor;
            }

            // For floor-carrying block types, the floor's own custom colour wins unless defaults
            // are requested. Next comes the use of the first mixed-use floor, and last the floor's
            // own use and custom use ID.
            if (aBlock.Type == BlockData.BlockTypes.Building || aBlock.Type == BlockData.BlockTypes.PerimeterMixedUse || aBlock.Type == BlockData.BlockTypes.Mixed)
            {
                if (aFloor.isCustomColour && !isGetDefaultColour)
                {
                    return aFloor.FloorColour;
                }

                // Only mixedUseFloors[0] decides the colour; later entries are not consulted.
                if (aFloor.mixedUseFloors.Count > 0)
                    return GetUseColour(aFloor.mixedUseFloors[0]);

                return GetUseColour(aFloor);
            }
            // Any type not handled above gets a random colour. Random.Next(255) yields 0..254 for
            // each channel, and each call gives a new colour.
            return Color.FromArgb(aRandom.Next(255), aRandom.Next(255), aRandom.Next(255));
        }

        // ______________________________________________________________________________
        public string GetUniqueBlockName(int iBlockIndex)
        {
            // Builds a display name that tells apart blocks sharing a name. It counts how many
            // blocks at earlier positions (below iBlockIndex) have the same Name.
            int aNameIndex = 0;

            for (int d = 0; d < iBlockIndex; d++)
            {
                // String == compares content, and two null names also count as equal.
                if (this[d].Name == this[iBlockIndex].Name)
                {
                    aNameIndex++;
                }
            }
            string returnName = this[iBlockIndex].Name;
            // A null name becomes empty so that the numeric suffix can still be appended.
            if (returnName == null)
                returnName = "";

            if (aNameIndex > 0)
            {
                // The count is raised by one so the first duplicate shows "(2)". Example: three
                // blocks named "Park" at positions 0, 1 and 2 give "Park", "Park (2)" and "Park
                // (3)".
                aNameIndex++;
                returnName = returnName + " (" + aNameIndex.ToString() + ")";
            }
            return returnName;
        }

        // _____________________________________________________________________________ 
        public bool BlockIDExists(long ID)
        {
            // Goes through the sorted lookup, so it may rebuild the lookup arrays as a side
            // effect. Negative IDs always report false.
            return (GetBlockFromID(ID) != null);
        }

        // _____________________________________________________________________________ 
        public long NewBlockID()
        {
            // Raises the shared static counter until it reaches an ID no block in this collection
            // uses, then returns it; the counter only ever increases. Example: with the counter at
            // N, N+1 taken and N+2 free, it returns N+2 and leaves the counter at N+2.
            do
            {
                BlockCollectionData.maxBlockID++;
            }
            while (BlockIDExists(BlockCollectionData.maxBlockID));

            return BlockCollectionData.maxBlockID;
        }

        // _____________________________________________________________________________ 
        private static long maxBlockID = 300000000;

        // _____________________________________________________________________________ 
        public int GetBlockIndexFromID(long ID)
        {
            // Negative IDs are rejected up front, which also keeps the negative filler slots in
            // HashKeys from ever matching.
            if (ID < 0)
                return -1;

            // A changed count means blocks were added or removed since the last build.
            if (this.Count != NKeys)
            {
                UpdateHashArray();
            }
            if (HashKeys != null)
            {
                // Array.BinarySearch returns a non-negative position on a hit and a negative value
                // otherwise. When IDs are duplicated it may land on any one of them.
                int index = System.Array.BinarySearch(HashKeys, ID);
                // Confirms that the cached position still holds a block with this ID. A block
                // whose ID was edited, or that was replaced through the indexer, fails this check.
                if (index >= 0 && this[HashIndices[index]].ID == ID)
                {
                    return HashIndices[index];
                }
                else
                {
                    // A miss or a stale entry triggers one rebuild and a second search. A hit on
                    // the second search is returned without the ID check, since the arrays were
                    // just rebuilt.
                    UpdateHashArray();

                    index = System.Array.BinarySearch(HashKeys, ID);
                    if (index >= 0)
                    {
                        return HashIndices[index];
                    }
                    {
                        // Still not found after the rebuild, so the ID is not in the collection.
                        return -1;
                    }
                }
            }
            else
            {
                return -1;
            }
        }

        // _____________________________________________________________________________
        public BlockData GetBlockFromID(long ID)
        {
            // Same lookup as GetBlockIndexFromID, but it returns the block itself. It gives null
            // for a negative ID, for an empty collection, or for an ID still not found after one
            // rebuild.
            if (ID < 0)
                return null;

            if (this.Count != NKeys)
            {
                UpdateHashArray();
            }
            if (HashKeys != null)
            {
                int index = System.Array.BinarySearch(HashKeys, ID);
                // The ID check guards against a cached position that now holds a different block.
                if (index >= 0 && this[HashIndices[index]].ID == ID)
                {
                    return this[HashIndices[index]];
                }
                else
                {
                    // Rebuild and search again, as in GetBlockIndexFromID.
                    UpdateHashArray();

                    index = System.Array.BinarySearch(HashKeys, ID);
                    if (index >= 0)
                    {
                        return this[HashIndices[index]];
                    }
                    {
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        //_____________________________________________________________________________ 
        public BlockData GetBlockFromNodesID(BlockData aBlock)
        {
            // Linear scan that returns the first block BlockData.BlockNodesIDEqual pairs with
            // aBlock, or null. It does not use the ID lookup.
            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (BlockData.BlockNodesIDEqual(aBlock, this[i]))
                {
                    return this[i];
                }
            }
            return null;
        }


        #region geometry

        // ______________________________________________________________________________
        public Vector3 GetFlatBlockInterceptAsViewed(Vector3 ViewPosition, Vector3 ViewLineDirection, out long BlockID)
        {
            // returns the position of the intercept with the plane 
            // that passes through the mid height of the closest open space floor triangle along that view ray, if there is one. 
            // else returns the origin;

            // null BlockID is -1;
            BlockID = -1;

            // plane below ground surface
            Vector3 InterceptPos;
            float xmin, xmax, ymin, ymax, zmin, zmax;
            foreach (BlockData aBlockData in this)
            {
                // Only Detached, OpenSpace and Mixed blocks are candidates. Blocks are tested in
                // list order and the first triangle hit is returned, so an earlier block wins over
                // a later one even when the later one is nearer the viewer.
                if (aBlockData.Type == BlockData.BlockTypes.Detached ||
                    aBlockData.Type == BlockData.BlockTypes.OpenSpace ||
                    aBlockData.Type == BlockData.BlockTypes.Mixed)
                {
                    // Both the reduced outline and the roof triangles are needed; blocks lacking
                    // either are skipped.
                    if (aBlockData.OutsideCornerPointsRedux != null && aBlockData.TriangulatedRoofPolygon != null)
                    {
                        // do a view ray bounding box check on smaller list first.
                        xmin = ymin = zmin = float.MaxValue;
                        // Bounding box of the reduced outline, used as a quick reject before the
                        // per-triangle test.
                        xmax = ymax = zmax = float.MinValue;
                        Vector3 aPoint;
                        for (int i = 0; i <= aBlockData.OutsideCornerPointsRedux.Length - 1; i++)
                        {
                            aPoint = aBlockData.OutsideCornerPointsRedux[i];
                            xmin = Math.Min(xmin, aPoint.X);
                            ymin = Math.Min(ymin, aPoint.Y);
                            zmin = Math.Min(zmin, aPoint.Z);
                            xmax = Math.Max(xmax, aPoint.X);
                            ymax = Math.Max(ymax, aPoint.Y);
                            zmax = Math.Max(zmax, aPoint.Z);
                        }
                        InterceptPos = ViewLineDirection;
                        // Moves along the ray to the horizontal plane halfway between the
                        // outline's lowest and highest Z. Example: ViewPosition.Z 100, direction Z
                        // -2, outline Z from 0 to 10: the factor is (5 - 100) / -2 = 47.5, so the
                        // point is ViewPosition + 47.5 * direction, at Z 5.
                        InterceptPos = Vector3.Multiply(InterceptPos, ((zmin + zmax) * 0.5f - ViewPosition.Z) / ViewLineDirection.Z);
                        InterceptPos = InterceptPos + ViewPosition;
                        // Only the XY extent is checked. If the plane crossing falls outside the
                        // box, none of the block's triangles are tested.
                        if (InterceptPos.X >= xmin && InterceptPos.Y >= ymin &&
                            InterceptPos.X <= xmax && InterceptPos.Y <= ymax)
                        {
                            Vector3 vA, vB, vC, vCB, vCA, vN;
                            float d, D, dA, dB, dC;

                            // TriangulatedRoofPolygon holds triangles as consecutive vertex
                            // triples. The extra i += 2 plus the loop's i++ advance three vertices
                            // per pass.
                            for (int i = 0; i <= aBlockData.TriangulatedRoofPolygon.Length - 3; i++)
                            {
                                vA = aBlockData.TriangulatedRoofPolygon[i];
                                vB = aBlockData.TriangulatedRoofPolygon[i + 1];
                                vC = aBlockData.TriangulatedRoofPolygon[i + 2];

                                i = i + 2;		// next triangle
                                // Find Normal
                                vCB = Vector3.Subtract(vB, vA);
                                // vCB and vCA are the two edges leaving vA. The test that follows
                                // is the standard determinant-based ray-triangle test, in which D
                                // is the determinant built from the ray direction and these edges.
                                vCA = Vector3.Subtract(vC, vA);
                                vN = Vector3.Cross(ViewLineDirection, vCA);
                                D = Vector3.Dot(vCB, vN);

                                // The sign of D shows which face the ray meets. Flipping the
                                // offset vector and D when D is not positive lets back-facing
                                // triangles count as hits too, and every later comparison is then
                                // made against a positive D.
                                if (D > 0f)
                                {
                                    vCA = Vector3.Subtract(ViewPosition, vA);
                                }
                                else
                                {
                                    vCA = Vector3.Subtract(vA, ViewPosition);
                                    D = -D; // so wont cull triangles facing away - needed on way back
                                }

                                // A near-zero D means the ray is almost parallel to the triangle's
                                // plane, so the triangle is skipped.
                                if (D > .0001f)
                                {

                                    // dA is the first barycentric coordinate scaled by D, so it
                                    // must lie within 0..D.
                                    dA = Vector3.Dot(vCA, vN);
                                    if (dA >= 0 && dA <= D)
                                    {
                                        vN = Vector3.Cross(vCA, vCB);
                                        dB = Vector3.Dot(ViewLineDirection, vN);
                                        // dB is the second scaled coordinate. The ray hits the
                                        // triangle when both are non-negative and their sum is at
                                        // most D.
                                        if (dB >= 0 && dA + dB <= D)
                                        {
                                            // dC divided by D is the multiple of ViewLineDirection
                                            // that reaches the hit point from ViewPosition.
                                            dC = Vector3.Dot(Vector3.Subtract(vC, vA), vN);
                                            dC = dC / D;
                                            dA = dA / D;
                                            dB = dB / D;

                                            BlockID = aBlockData.ID;

                                            // The returned point lies on the triangle itself, not
                                            // on the mid-height plane used for the box test.
                                            InterceptPos = Vector3.Add(ViewPosition, Vector3.Multiply(ViewLineDirection, dC));
                                            return InterceptPos;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // On a miss the origin is returned and BlockID stays -1, so callers should check
            // BlockID rather than the vector.
            return new Vector3(0f, 0f, 0f);
        }
        // ______________________________________________________________________________
        public Vector3 GetFlatBlockInterceptAtXY(float X, float Y, out long BlockID)
        {
            // returns the position of the intercept with the plane 
            // that passes through the mid height of the closest open space floor triangle along that view ray, if there is one. 
            // else returns View Position with Z = 0;

            // null BlockID is -1;
            BlockID = -1;

            // plane below ground surface
            Vector3 InterceptPos;
            bool IsInInternalBlock = false;

            foreach (BlockData aBlockData in this)
            {
                if (aBlockData.Type == BlockData.BlockTypes.Detached ||
                aBlockData.Type == BlockData.BlockTypes.OpenSpace ||
                aBlockData.Type == BlockData.BlockTypes.Mixed)
                {
                    // Each candidate block tests the point itself. The first block in list order
                    // that reports the point inside it wins, and its ID is returned.
                    InterceptPos = aBlockData.GetFlatBlockInterceptAtXY(X, Y, out IsInInternalBlock);
                    if (IsInInternalBlock)
                    {
                        BlockID = aBlockData.ID;
                        return InterceptPos;
                    }
                }
            }
            // When no block claims the point, the input XY comes back at Z 0 and BlockID stays -1.
            return new Vector3(X, Y, 0f);
        }

        // ______________________________________________________________________________
        public int GetClosestBlockIndex(Vector3 ViewPosition, Vector3 ViewLineDirection, double Tolerance, out float DistanceToClosestBlock, bool LimitAtGroundPlane)
        {
            // returns -1 if no block has been selected
            int BlockIndex = -1;
            // Holds a squared distance in the first pass; the final step takes its square root.
            float closestDistance = float.MaxValue;
            float ptDistance, z;
            float DistToLine = 0, DistToLine2 = 0, a = 0;


            // using intercept with block height plane
            Vector3 InterceptPos;
            for (int blockIndex = 0; blockIndex <= this.Count - 1; blockIndex++)
            {
                InterceptPos = ViewLineDirection;
                // First pass: intersect the ray with a horizontal plane at the block's top, and
                // keep the nearest block whose outline contains that point.
                z = this[blockIndex].Height;
                // A Building showing an exploded floor is tested at that floor's top instead. The
                // ExplodedFloorIndex setter leaves Int32.MaxValue unclamped, and that value fails
                // this test, so the full Height is used.
                if (this[blockIndex].Type == BlockData.BlockTypes.Building && this[blockIndex].ExplodedFloorIndex < this[blockIndex].NumberOfFloors)
                {
                    z = this[blockIndex].GetExplodedFloorTopHeight();
                }
                // A horizontal ray never meets the plane, so the block is skipped rather than
                // dividing by zero.
                if (ViewLineDirection.Z != 0)
                {
                    // Example: ViewPosition.Z 50, direction Z -1, block top 20: the factor is (20
                    // - 50) / -1 = 30, giving a point at Z 20.
                    InterceptPos = Vector3.Multiply(InterceptPos, (z - ViewPosition.Z) / ViewLineDirection.Z);
                    InterceptPos = InterceptPos + ViewPosition;

                    ptDistance = Vector3.DistanceSquared(ViewPosition, InterceptPos);
                    // Squared distances rank blocks in the same order as real distances, without
                    // taking a square root.
                    if (this[blockIndex].PointLiesInside(InterceptPos) && ptDistance < closestDistance)
                    {
                        closestDistance = ptDistance;
                        BlockIndex = blockIndex;
                    }
                }
            }

            // The second pass runs only when no block top was hit. It tests each outline edge of
            // every block against the ray.
            if (BlockIndex == -1)
            {
                // next look where we hit the block
                for (int blockIndex = 0; blockIndex <= this.Count - 1; blockIndex++)
                {
                    if (this[blockIndex].OutsideCornerPoints != null)
                    {
                        for (int cornerIndex = 0; cornerIndex <= this[blockIndex].OutsideCornerPoints.Length - 1; cornerIndex++)
                        {
                            int cornerIndexNext = cornerIndex + 1;
                            // The last corner pairs with corner 0, which closes the outline.
                            if (cornerIndex == this[blockIndex].OutsideCornerPoints.Length - 1)
                            {
                                cornerIndexNext = 0;
                            }
                            if (Distances.ViewLineToLineSectionDistance(ViewPosition, ViewLineDirection, this[blockIndex].OutsideCornerPoints[cornerIndex], this[blockIndex].OutsideCornerPoints[cornerIndexNext], out DistToLine, out DistToLine2, out a))
                            {
                                // or intercepts with the panels across the top
                                if (DistToLine < closestDistance)
                                {
                                    // DistToLine2 must be below the block's Height. With
                                    // LimitAtGroundPlane it must also be above 0; without it,
                                    // above the base of the lowest basement, so picks below ground
                                    // are accepted.
                                    if (DistToLine2 < this[blockIndex].Height)
                                    {
                                        if (LimitAtGroundPlane && DistToLine2 > 0 || !LimitAtGroundPlane && this[blockIndex].GetIndexedFloorBaseHeight(-this[blockIndex].NumberOfBasements) < DistToLine2)
                                        {
                                            BlockIndex = blockIndex;
                                            closestDistance = DistToLine;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // If nothing was picked, or the stored distance is zero, the reported distance is 0.
            if (BlockIndex == -1 || closestDistance <= 0)
            {
                DistanceToClosestBlock = 0;
            }
            else
            {
                DistanceToClosestBlock = (float)Math.Sqrt(closestDistance);	// we must return the actual distance
            }
            return BlockIndex;
        }


        // ______________________________________________________________________________
        public long GetBlockIDAtXY(float X, float Y, double MinDistanceMax, out bool isInside, out double MinDistance)
        {
            // Returns the ID of the first block whose outline contains the point, with isInside
            // set. Otherwise it returns the block whose nearest edge is within MinDistanceMax and
            // reports that distance in MinDistance; if there is none, it returns -1 with
            // MinDistance unchanged.
            isInside = false;
            MinDistance = MinDistanceMax;
            float xmin, ymin, xmax, ymax, testdist2, t;
            long BlockID = -1;
            Vector3 here = new Vector3(X, Y, 0);
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].OutsideCornerPoints != null)
                {
                    // Outlines with fewer than three corners cannot enclose an area and are
                    // skipped.
                    if (this[i].OutsideCornerPoints.Length >= 3)
                    {
                        int LHits = 0;
                        xmin = ymin = float.MaxValue;
                        xmax = ymax = float.MinValue;

                        for (int j = 0; j <= this[i].OutsideCornerPoints.Length - 2; j++)
                        {
                            // Even-odd test: counts how many outline edges a ray from the point in
                            // one fixed direction crosses. The closing edge from the last corner
                            // to the first is counted separately below.
                            if (Intersections.RayIntervalIntersect(here, new Vector3(13, 11, 0), this[i].OutsideCornerPoints[j], this[i].OutsideCornerPoints[j + 1], 0))
                            {
                                LHits++;
                            }
                        }
                        if (Intersections.RayIntervalIntersect(here, new Vector3(13, 11, 0), this[i].OutsideCornerPoints[this[i].OutsideCornerPoints.Length - 1], this[i].OutsideCornerPoints[0], 0))
                        {
                            LHits++;
                        }

                        for (int j = 0; j <= this[i].OutsideCornerPoints.Length - 1; j++)
                        {
                            xmin = Math.Min(xmin, this[i].OutsideCornerPoints[j].X);
                            ymin = Math.Min(ymin, this[i].OutsideCornerPoints[j].Y);
                            xmax = Math.Max(xmax, this[i].OutsideCornerPoints[j].X);
                            ymax = Math.Max(ymax, this[i].OutsideCornerPoints[j].Y);

                        }

                        int q, rem;

                        q = Math.DivRem(LHits, 2, out rem);			// if point cuts a side an odd number of times with a ray pointing outwards - point is inside

                        // The first enclosing block in list order is returned at once, replacing
                        // any nearer-edge candidate found earlier.
                        if (rem != 0)
                        {
                            isInside = true;
                            return this[i].ID;			// just return the first ID of the inside
                        }
                        else if (X > xmin - MinDistance && X < xmax + MinDistance && Y > ymin - MinDistance && Y < ymax + MinDistance)
                        {
                            // get the distance - in Units - to the closest line segment
                            testdist2 = float.MaxValue;
                            // Outside blocks are measured only if the point lies within the
                            // outline's box grown by the current MinDistance, which shrinks as
                            // closer blocks are found.
                            Vector3 aCornerPoint;
                            Vector3 aCornerPointNext;

                            // Squared 2D distance from the point to each edge, including the
                            // closing edge.
                            float dummyZ = 0;
                            for (int j = 0; j <= this[i].OutsideCornerPoints.Length - 2; j++)
                            {
                                aCornerPoint = this[i].OutsideCornerPoints[j];
                                aCornerPointNext = this[i].OutsideCornerPoints[j + 1];
                                testdist2 = Math.Min(testdist2, Distances.PointToLineSegmentDistanceSquared2D(here, aCornerPoint, aCornerPointNext, out dummyZ));
                            }
                            aCornerPoint = this[i].OutsideCornerPoints[this[i].OutsideCornerPoints.Length - 1];
                            aCornerPointNext = this[i].OutsideCornerPoints[0];
                            testdist2 = Math.Min(testdist2, Distances.PointToLineSegmentDistanceSquared2D(here, aCornerPoint, aCornerPointNext, out dummyZ));

                            // Squared distance is compared with squared distance. Example: with
                            // MinDistanceMax 5, a block whose nearest edge is 3 away sets
                            // MinDistance to 3, and a later block 4 away is then rejected.
                            if (testdist2 < (MinDistance * MinDistance))
                            {
                                MinDistance = Math.Sqrt(testdist2);
                                BlockID = this[i].ID;
                            }
                        }
                    }
                }
            }
            return BlockID;
        }

        // _____________________________________________________________________________
        public float DistanceToClosestSubdivRoute(Vector3 ViewPosition, Vector3 ViewLineDirection, float NodeSnapDistance, out long BlockID, out Vector3 ClosestPoint)
        {
            // Finds, across Building blocks, the subdivision route on the exploded floor that lies
            // nearest the view ray. It returns that distance, or 0 when it snaps to a route end,
            // and float.MaxValue with BlockID -1 if nothing qualified.
            BlockID = -1;
            float Tolerance = float.MaxValue;
            ClosestPoint = new Vector3(0, 0, 0);
            // An empty collection returns at once, with ClosestPoint at the origin.
            if (Count == 0)
                return Tolerance;

            BlockData aBlock;
            SubdivRouteCollection aSubdivRouteCollection;
            Vector3 ClosestRouteStartPos = Vector3.Zero;
            Vector3 ClosestRouteEndPos = Vector3.Zero;
            SubdivRoute ClosestSubdivRoute = null;
            Vector3 RouteStartPos;
            Vector3 RouteEndPos;
            float DistToLine = 0;
            float FitOnLine;
            Vector3 ptOnViewLine = Vector3.Zero;
            float height;
            Vector3 ptClosestPoint = Vector3.Zero;
            float DistanceToRoute;
            for (int blockIndex = 0; blockIndex <= this.Count - 1; blockIndex++)
            {
                aBlock = this[blockIndex];

                if (aBlock.Type == BlockData.BlockTypes.Building)
                {
                    // Route endpoints are stored in 2D; they are lifted to the top height of the
                    // exploded floor.
                    height = aBlock.GetExplodedFloorTopHeight();
                    aSubdivRouteCollection = aBlock.GetExplodedFloorData().SubdivRoutesAll;
                    for (int SubdivRouteIndex = 0; SubdivRouteIndex <= aSubdivRouteCollection.Count - 1; SubdivRouteIndex++)
                    {
                        RouteStartPos = new Vector3(aSubdivRouteCollection[SubdivRouteIndex].fromPosition.X, aSubdivRouteCollection[SubdivRouteIndex].fromPosition.Y, height);
                        RouteEndPos = new Vector3(aSubdivRouteCollection[SubdivRouteIndex].toPosition.X, aSubdivRouteCollection[SubdivRouteIndex].toPosition.Y, height);

                        DistanceToRoute = Distances.LineToLineSectionDistance(ViewPosition, ViewLineDirection, out DistToLine, out ptOnViewLine, RouteStartPos, RouteEndPos, out ptClosestPoint);
                        // Only candidates whose DistToLine output from LineToLineSectionDistance
                        // is positive are considered.
                        if (DistToLine > 0)
                        {
                            if (DistanceToRoute < Tolerance)
                            {
                                Tolerance = DistanceToRoute;
                                ClosestPoint = ptClosestPoint;
                                BlockID = aBlock.ID;
                                ClosestSubdivRoute = aSubdivRouteCollection[SubdivRouteIndex];
                                ClosestRouteStartPos = RouteStartPos;
                                ClosestRouteEndPos = RouteEndPos;
                            }
                        }
                    }
                }
            }

            // After the search, a route end within NodeSnapDistance of the ray replaces the
            // closest point and makes the returned distance 0.
            if (ClosestSubdivRoute != null)
            {
                // DistToLine and FitOnLine receive the out value for the start and for the end
                // respectively, and each gates its own snap.
                float StartDistToLine = Distances.PointToLineDistance(ClosestRouteStartPos, ViewPosition, ViewLineDirection, out DistToLine);
                float EndDistToLine = Distances.PointToLineDistance(ClosestRouteEndPos, ViewPosition, ViewLineDirection, out FitOnLine);
                if (DistToLine > 0 && StartDistToLine <= EndDistToLine && StartDistToLine < NodeSnapDistance)
                {
                    ClosestPoint = ClosestRouteStartPos;
                    Tolerance = 0;
                }
                // Strict less-than here and less-or-equal above make the two snaps exclusive, so a
                // tie goes to the start.
                if (FitOnLine > 0 && EndDistToLine < StartDistToLine && EndDistToLine < NodeSnapDistance)
                {
                    ClosestPoint = ClosestRouteEndPos;
                    Tolerance = 0;
                }
            }

            return Tolerance;
        }

        #endregion

        #endregion
        #region exploded floors
        // ____________________________________________________________________________

        public int ExplodedFloorIndex
        {
            // Write-only. It applies one floor index to every block, first saving each block's
            // current value in ExplodedFloorIndexPrevious.
            set
            {
                for (int i = 0; i <= Count - 1; i++)
                {
                    this[i].ExplodedFloorIndexPrevious = this[i].ExplodedFloorIndex;
                    this[i].ExplodedFloorIndex = value;
                    // Int32.MaxValue passes through unclamped; any other value is clamped to the
                    // block's floor range. Example: with 5 floors and 2 basements, 10 becomes 4
                    // and -5 becomes -2.
                    if (this[i].ExplodedFloorIndex != Int32.MaxValue)
                    {
                        this[i].ExplodedFloorIndex = Math.Min(this[i].NumberOfFloors - 1, Math.Max(this[i].ExplodedFloorIndex, -this[i].NumberOfBasements));
                    }
                }
            }
        }
        #endregion
        #region color index/array/opengl methods

        // ______________________________________________________________________________
        public Color[] SetColorArray()
        {
            // SetColorArray Returns the color array to be passed to OpenGL as polyline color. updates the
            //	blocks arrays of the colorIndices for 1st floor, middle floors and last floor
            //	it checks these  placed here, so that
            //	If you want these processor intensive routines to run once, only when the colors are changed (or possibly when a new block is added or edited).
            //	you can call this once you changes have been made and divert the DrawBlocks code through a RPU path that just passes theses pre-computed colorarrays and indexes to openGL. 

            // always start with  black - used by street slivers
            // and gray - needed for traffic lamp at 0.0 percent.
            ArrayList colorArray = new ArrayList();
            // Index 0 is Black and index 1 is Gray in every palette. AddColorToArrayList reuses
            // existing entries, so later requests for these exact colours get 0 and 1.
            colorArray.Add(Color.Black);
            colorArray.Add(Color.Gray);

            FloorData aFloor;
            // Detached and OpenSpace blocks get one block-level index. Every other type is
            // coloured floor by floor, from the lowest basement upward.
            for (int blockIndex = 0; blockIndex <= this.Count - 1; blockIndex++)
            {
                // ALL BLOCKS - Open space, low rise, mid-rise, high rise, perimeter - are colored this way

                if (this[blockIndex].Type == BlockData.BlockTypes.Detached || this[blockIndex].Type == BlockData.BlockTypes.OpenSpace)
                {
                    // perimeter residential and open space

                    // set the main color of the block - this color will display for the entire shape
                    this[blockIndex].iColorIndex = AddColorToArrayList(colorArray, GetUseColour(this[blockIndex]));

                    // A default setback reuses the block's main index; otherwise the custom
                    // setback colour gets its own entry.
                    if (this[blockIndex].isColorDefaultSetback)
                    {
                        this[blockIndex].iColorIndexSetback = this[blockIndex].iColorIndex;
                    }
                    else
                    {
                        this[blockIndex].iColorIndexSetback = AddColorToArrayList(colorArray, this[blockIndex].CustomColorSetback);
                    }
                }

                else
                {
                    // low rise, mid rise, high rise (only need to check color of exterior walls in
                    // open space and landuse in buildings)
                    for (int some = 0 - this[blockIndex].NumberOfBasements; some <= this[blockIndex].NumberOfFloors - 1; some++)
                    {
                        aFloor = this[blockIndex].GetIndexedFloorData(some);

                        // A Building floor split into several subdivisions gets one index per
                        // subdivision, and the floor's own iColorIndex is left as it was. Every
                        // other floor gets a single index.
                        if (this[blockIndex].Type == BlockData.BlockTypes.Building && aFloor.Subdivs.Count > 1)
                        {
                            // the block is low rise, mid rise or high rise, but its floor has more than one subdiv
                            // set the color of each subdiv to show the land uses required

                            for (int j = 0; j <= aFloor.Subdivs.Count - 1; j++)
                            {
                                aFloor.Subdivs[j].Data.iColorIndex = AddColorToArrayList(colorArray, GetUseColour(this[blockIndex], aFloor.Subdivs[j].Data));
                            }
                        }
                        else
                        {
                            aFloor.iColorIndex = AddColorToArrayList(colorArray, GetUseColour(this[blockIndex], aFloor));
                        }
                    }
                    // A default interior copies the index of Floors[0], or of Basements[0] when
                    // the block has no floors above ground.
                    if (this[blockIndex].isColorDefaultInterior)
                    {
                        if (this[blockIndex].NumberOfFloors > 0)
                        {
                            this[blockIndex].iColorIndexInterior = this[blockIndex].Floors[0].iColorIndex;
                        }
                        else
                        {
                            this[blockIndex].iColorIndexInterior = this[blockIndex].Basements[0].iColorIndex;
                        }
                    }
                    else
                    {
                        this[blockIndex].iColorIndexInterior = AddColorToArrayList(colorArray, this[blockIndex].CustomColorInterior);
                    }

                    // The default setback follows the same rule as the interior.
                    if (this[blockIndex].isColorDefaultSetback)
                    {
                        if (this[blockIndex].NumberOfFloors > 0)
                        {
                            this[blockIndex].iColorIndexSetback = this[blockIndex].Floors[0].iColorIndex;
                        }
                        else
                        {
                            this[blockIndex].iColorIndexSetback = this[blockIndex].Basements[0].iColorIndex;
                        }
                    }
                    else
                    {
                        this[blockIndex].iColorIndexSetback = AddColorToArrayList(colorArray, this[blockIndex].CustomColorSetback);
                    }
                }
            }


            // have finished collecting colour array
            Color[] outColorArray;

            // return the gray/black to DrawBlocks
            // and transfer all others to an array for pushing back to DrawBlocks
            outColorArray = new Color[colorArray.Count];

            // Copies the ArrayList into a typed array. Entry order is the index order written into
            // the blocks.
            for (int someColor = 0; someColor <= colorArray.Count - 1; someColor++)
            {
                outColorArray[someColor] = (Color)colorArray[someColor];
            }

            return outColorArray;
        }

        // ______________________________________________________________________________
        public Color[] SetColorArray(BlockShadingSettingsData.BlockShadingTypes BlockShadingType)
        {
            // SetColorArray Returns the color array to be passed to OpenGL as polyline color. updates the
            //	blocks arrays of the colorIndices for 1st floor, middle floors and last floor
            //	it checks these  placed here, so that
            //	If you want these processor intensive routines to run once, only when the colors are changed (or possibly when a new block is added or edited).
            //	you can call this once you changes have been made and divert the DrawBlocks code through a RPU path that just passes theses pre-computed colorarrays and indexes to openGL. 

            // always start with  black - used by street slivers
            // and gray - needed for traffic lamp at 0.0 percent.
            ArrayList colorArray = new ArrayList();
            // Same fixed Black and Gray start as the other overload.
            colorArray.Add(Color.Black);
            colorArray.Add(Color.Gray);

            FloorData aFloor;
            // Uses the colours already stored in statShadingColor on blocks, floors and
            // subdivisions instead of working out land-use colours. The shading type decides only
            // whether custom interior and setback colours apply.
            for (int blockIndex = 0; blockIndex < this.Count; blockIndex++)
            {
                // ALL BLOCKS - Open space, low rise, mid-rise, high rise, perimeter - are colored this way

                if (this[blockIndex].Type == BlockData.BlockTypes.Detached || this[blockIndex].Type == BlockData.BlockTypes.OpenSpace || this[blockIndex].Type == BlockData.BlockTypes.Mixed)
                {
                    // perimeter residential, mixed use and open space

                    // set the main color of the block - this color will display for the entire shape
                    this[blockIndex].iColorIndex = AddColorToArrayList(colorArray, this[blockIndex].statShadingColor);

                    // A custom setback colour is honoured only in LandUse shading; every other
                    // shading mode reuses the main index.
                    if (this[blockIndex].isColorDefaultSetback || BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.LandUse)
                    {
                        this[blockIndex].iColorIndexSetback = this[blockIndex].iColorIndex;
                    }
                    else
                    {
                        this[blockIndex].iColorIndexSetback = AddColorToArrayList(colorArray, this[blockIndex].CustomColorSetback);
                    }
                }

                else
                {
                    // low rise, mid rise, high rise (only need to check color of exterior walls in
                    // open space and landuse in buildings)
                    for (int some = 0 - this[blockIndex].NumberOfBasements; some < this[blockIndex].NumberOfFloors; some++)
                    {
                        aFloor = this[blockIndex].GetIndexedFloorData(some);

                        if (this[blockIndex].Type == BlockData.BlockTypes.Building && aFloor.Subdivs.Count > 1)
                        {
                            // the block is low rise, mid rise or high rise, but its floor has more than one subdiv
                            // set the color of each subdiv to show the land uses required

                            for (int j = 0; j <= aFloor.Subdivs.Count - 1; j++)
                            {
                                // Each subdivision's stored shading colour becomes its own palette
                                // entry.
                                aFloor.Subdivs[j].Data.iColorIndex = AddColorToArrayList(colorArray, aFloor.Subdivs[j].Data.statShadingColor);
                            }
                        }
                        else if (this[blockIndex].Type == BlockData.BlockTypes.PerimeterTerraced)
                        {
                            // the block is Residential Terrace
                            // only setting one color per whole block for now
                            aFloor.iColorIndex = AddColorToArrayList(colorArray, this[blockIndex].statShadingColor);
                        }
                        else
                        {
                            // this block has FAR and Use colour options to toggle between
                            aFloor.iColorIndex = AddColorToArrayList(colorArray, aFloor.statShadingColor);
                        }
                    }
                    // set the Interior color depending on the UI 
                    if (this[blockIndex].isColorDefaultInterior || BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.LandUse)
                    {
                        // In non-LandUse shading the interior always follows Floors[0], or
                        // Basements[0] when there are no floors above ground.
                        if (this[blockIndex].NumberOfFloors > 0)
                        {
                            this[blockIndex].iColorIndexInterior = this[blockIndex].Floors[0].iColorIndex;
                        }
                        else
                        {
                            this[blockIndex].iColorIndexInterior = this[blockIndex].Basements[0].iColorIndex;
                        }
                    }
                    else
                    {
                        this[blockIndex].iColorIndexInterior = AddColorToArrayList(colorArray, this[blockIndex].CustomColorInterior);
                    }
                    // set the external color depending on the UI 
                    if (this[blockIndex].isColorDefaultSetback || BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.LandUse)
                    {
                        // set using the first floor colour - no longer set to CRS as this prevents measurement analysis for LandUse
                        if (this[blockIndex].NumberOfFloors > 0)
                        {
                            // The setback starts from Floors[0], or Basements[0] when there are no
                            // floors above ground.
                            aFloor = this[blockIndex].Floors[0];
                        }
                        else
                        {
                            aFloor = this[blockIndex].Basements[0];
                        }
                        this[blockIndex].iColorIndexSetback = aFloor.iColorIndex;

                        // For a Building whose chosen floor has several subdivisions, the setback
                        // instead takes the first subdivision that is a custom land use or not
                        // C3Residential. If none qualifies, the floor's index is kept.
                        if (this[blockIndex].Type == BlockData.BlockTypes.Building && aFloor.Subdivs.Count > 1)
                        {
                            // the block is low rise, mid rise or high rise, but its floor has more than one subdiv
                            // loop around subdivs and select the one with a use other than dwelling
                            for (int j = 0; j <= aFloor.Subdivs.Count - 1; j++)
                            {
                                // can also be isCustomLandUse 
                                if (aFloor.Subdivs[j].Data.isCustomLandUse || aFloor.Subdivs[j].Data.Use != FloorData.UseTypes.C3Residential)
                                {
                                    this[blockIndex].iColorIndexSetback = aFloor.Subdivs[j].Data.iColorIndex;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // leave it as my custom colour
                        this[blockIndex].iColorIndexSetback = AddColorToArrayList(colorArray, this[blockIndex].CustomColorSetback);
                    }
                }
            }


            // have finished collecting colour array
            Color[] outColorArray;

            // return the gray/black to DrawBlocks
            // and transfer all others to an array for pushing back to DrawBlocks
            outColorArray = new Color[colorArray.Count];

            for (int someColor = 0; someColor <= colorArray.Count - 1; someColor++)
            {
                outColorArray[someColor] = (Color)colorArray[someColor];
            }

            return outColorArray;
        }

        // _____________________________________________________________________________

        private int AddColorToArrayList(ArrayList ColorArray, Color aColor)
        {

            // this checks to see whether the color s in in the arraylist.
            // if not, adds that color and returns the index
            for (int iColor = 0; iColor <= ColorArray.Count - 1; iColor++)
            {
                // Returns the index of an equal colour already present, otherwise appends the
                // colour and returns the new last index. Color equality also compares whether a
                // colour is a named one, so Color.Black and the same ARGB made with FromArgb
                // produce two separate entries.
                if ((Color)ColorArray[iColor] == aColor)
                {
                    return iColor;
                }
            }
            ColorArray.Add(aColor);
            return ColorArray.Count - 1;
        }


        #endregion
        #region file handling

        // ______________________________________________________________________________
        public void Save(XmlTextWriter writer)
        {
            // Writes one BlockCollectionData element with MaxBlockIndex as an attribute, then each
            // block's own element inside, in list order. Load reads this same shape back.
            writer.WriteStartElement("BlockCollectionData");

            writer.WriteAttributeString("MaxBlockIndex", MaxBlockIndex.ToString());
            for (int blockIndex = 0; blockIndex < Count; blockIndex++)
            {
                this[blockIndex].Save(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a separate geometry export. For each block it writes the pavement outline, the
        /// building outline and, for perimeter types, the courtyard outlines, converting every
        /// vertex to local coordinates and writing it as "X Y Z" text.
        /// </summary>
        public void SaveExtraGeometry(XmlTextWriter writer, MainDataStructure mainData)
        {
            writer.WriteStartElement("BlockGeometryExtraOutput");
            for (int blockIndex = 0; blockIndex < Count; blockIndex++)
            {
                writer.WriteStartElement("BlockGeometry");
                writer.WriteAttributeString("id", this[blockIndex].ID.ToString());

                Vector3 localVertex;
                // save block outline
                writer.WriteStartElement("BlockOutline");
                // A block without pavement corners still gets an empty BlockOutline element, so
                // every BlockGeometry has the same children.
                if (this[blockIndex].PavementCornerPoints != null)
                {
                    for (int i = 0; i < this[blockIndex].PavementCornerPoints.Length; i++)
                    {
                        writer.WriteStartElement("pos");
                        localVertex = mainData.Settings.CoordinateSettings.GetLocalCoordinatesFromGlobal(this[blockIndex].PavementCornerPoints[i], true);
                        writer.WriteString(localVertex.X.ToString() + " " + localVertex.Y.ToString() + " " + localVertex.Z.ToString());
                        writer.WriteEndElement();
                    }

                    // The first vertex is written again after the loop, so the outline is closed.
                    writer.WriteStartElement("pos");
                    localVertex = mainData.Settings.CoordinateSettings.GetLocalCoordinatesFromGlobal(this[blockIndex].PavementCornerPoints[0], true);
                    writer.WriteString(localVertex.X.ToString() + " " + localVertex.Y.ToString() + " " + localVertex.Z.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // save building outline
                writer.WriteStartElement("BuildingOutline");
                if (this[blockIndex].OutsideCornerPoints != null)
                {
                    for (int i = 0; i < this[blockIndex].OutsideCornerPoints.Length; i++)
                    {
                        writer.WriteStartElement("pos");
                        localVertex = mainData.Settings.CoordinateSettings.GetLocalCoordinatesFromGlobal(this[blockIndex].OutsideCornerPoints[i], true);
                        writer.WriteString(localVertex.X.ToString() + " " + localVertex.Y.ToString() + " " + localVertex.Z.ToString());
                        writer.WriteEndElement();
                    }

                    writer.WriteStartElement("pos");
                    localVertex = mainData.Settings.CoordinateSettings.GetLocalCoordinatesFromGlobal(this[blockIndex].OutsideCornerPoints[0], true);
                    writer.WriteString(localVertex.X.ToString() + " " + localVertex.Y.ToString() + " " + localVertex.Z.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // Courtyard outlines are written only for PerimeterMixedUse and PerimeterTerraced
                // blocks, and null courtyard entries are skipped.
                if (this[blockIndex].Type == BlockData.BlockTypes.PerimeterMixedUse || this[blockIndex].Type == BlockData.BlockTypes.PerimeterTerraced)
                {
                    // save inside outline
                    writer.WriteStartElement("CourtyardOutlines");
                    if (this[blockIndex].InsideCornerPointsArray != null)
                    {

                        for (int i = 0; i < this[blockIndex].InsideCornerPointsArray.Length; i++)
                        {
                            if (this[blockIndex].InsideCornerPointsArray[i] != null)
                            {
                                writer.WriteStartElement("Courtyard");
                                for (int j = 0; j < this[blockIndex].InsideCornerPointsArray[i].Length; j++)
                                {
                                    writer.WriteStartElement("pos");
                                    localVertex = mainData.Settings.CoordinateSettings.GetLocalCoordinatesFromGlobal(this[blockIndex].InsideCornerPointsArray[i][j], true);
                                    writer.WriteString(localVertex.X.ToString() + " " + localVertex.Y.ToString() + " " + localVertex.Z.ToString());
                                    writer.WriteEndElement();
                                }
                                // Repeats the courtyard's first vertex to close it.
                                writer.WriteStartElement("pos");
                                localVertex = mainData.Settings.CoordinateSettings.GetLocalCoordinatesFromGlobal(this[blockIndex].InsideCornerPointsArray[i][0], true);
                                writer.WriteString(localVertex.X.ToString() + " " + localVertex.Y.ToString() + " " + localVertex.Z.ToString());
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                        }
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        // ______________________________________________________________________________
        public void Load(XmlReader reader)
        {
            // Empties the collection before reading, so loading replaces the contents rather than
            // merging.
            ClearAll();
            try
            {
                // A missing or non-numeric MaxBlockIndex attribute makes int.Parse throw, and the
                // value falls back to 1.
                this.MaxBlockIndex = int.Parse(reader["MaxBlockIndex"]);
            }
            catch
            {
                this.MaxBlockIndex = 1;
            }

            // ReadSubtree limits reading to the current element and its descendants, so the loop
            // ends at this collection's end tag.
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "BlockData")
                    {
                        // Each BlockData element becomes a new block that loads itself from the
                        // reader.
                        BlockData tmpBlock = new BlockData();
                        tmpBlock.Load(reader);
                        // An ID already used by a block loaded earlier is replaced with a fresh
                        // one from NewBlockID. The check goes through the ID lookup, which
                        // rebuilds after each Add because the count changed.
                        if (BlockIDExists(tmpBlock.ID))
                        {
                            // recieved an existing ID, get another for this block.
                            tmpBlock.ID = NewBlockID();
                        }
                        Add(tmpBlock);
                    }
                }
            }
        }

        #endregion
        #region list methods

        /// <summary>
        /// Sums BlockArea over every block not flagged isGreenSpace.
        /// </summary>
        public double GetBuiltUpArea()
        {
            // returns the area of blocks that are not 'greenSpace'
            double SumArea = 0;
            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (!this[i].isGreenSpace)
                {
                    SumArea += this[i].BlockArea;
                }
            }
            return SumArea;
        }
        public double GetGreenSpaceArea()
        {
            // With a threshold of 0, blocks whose area is 0 or less are left out, since the test
            // below is strictly greater than.
            return GetGreenSpaceArea(0);
        }
        public double GetGreenSpaceArea(double MinGreenSpaceSize)
        {
            // returns the area within blocks that are not 'urban design blocks'
            double SumArea = 0;
            for (int i = 0; i <= this.Count - 1; i++)
            {
                // Only green-space blocks larger than MinGreenSpaceSize count toward the total.
                if (this[i].isGreenSpace && this[i].BlockArea > MinGreenSpaceSize)
                {
                    SumArea += this[i].BlockArea;
                }
            }
            return SumArea;
        }

        /// <summary>
        /// Building and PerimeterMixedUse blocks are summed per floor from the lowest basement up,
        /// or per subdivision when a floor has more than one. Each part adds either its estimated
        /// occupancy or its fixed OccupancyNumber.
        /// </summary>
        public double GetPopulation(DefaultsData Defaults)
        {
            double result = 0;

            FloorData aFloor;
            for (int blockIndex = 0; blockIndex <= this.Count - 1; blockIndex++)
            {
                if (this[blockIndex].Type == BlockData.BlockTypes.Building || this[blockIndex].Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    for (int floorIndex = -this[blockIndex].NumberOfBasements; floorIndex <= this[blockIndex].NumberOfFloors - 1; floorIndex++)
                    {
                        aFloor = this[blockIndex].GetIndexedFloorData(floorIndex);
                        if (aFloor.Subdivs.Count > 1)
                        {
                            for (int j = 0; j <= aFloor.Subdivs.Count - 1; j++)
                            {
                                if (aFloor.Subdivs[j].Data.isOccupancyEstimated)
                                {
                                    result += aFloor.Subdivs[j].Data.GetEstimatedOccupancy(Defaults);
                                }
                                else
                                {
                                    result += aFloor.Subdivs[j].Data.OccupancyNumber;
                                }
                            }
                        }
                        else
                        {
                            if (aFloor.isOccupancyEstimated)
                            {
                                result += aFloor.GetEstimatedOccupancy(Defaults);
                            }
                            else
                            {
                                result += aFloor.OccupancyNumber;
                            }
                        }
                    }
                }
                else
                {
                    // Other block types are counted once through their FloorDataBlock, with
                    // estimates coming from Defaults.GetEstimatedPopulationODP.
                    if (this[blockIndex].FloorDataBlock.isOccupancyEstimated)
                    {
                        result += Defaults.GetEstimatedPopulationODP(this[blockIndex]);
                    }
                    else
                    {
                        result += this[blockIndex].FloorDataBlock.OccupancyNumber;
                    }
                }
            }

            return result;
        }

        public ResourceUseData GetTotalResourceUse(DefaultsData Defaults)
        {
            // Adds each block's total resource use into one result of the Total type. The
            // per-block and per-area breakdowns returned through the out parameters are discarded.
            ResourceUseData result = new ResourceUseData(ResourceUseData.ResourceUseDataType.Total);
            ResourceUseData AreaAmount, BlockAmount;

            for (int blockIndex = 0; blockIndex <= this.Count - 1; blockIndex++)
            {
                result.Add(this[blockIndex].GetTotalResourceUse(Defaults, out BlockAmount, out AreaAmount));
            }
            return result;
        }

        /// <summary>
        /// Business floor area: space flagged isB1 goes into the return value and other business
        /// space into OtherArea. Floors and subdivisions are read the same way as in GetPopulation.
        /// </summary>
        public double GetOfficeGFA(out double OtherArea)
        {
            double result = 0;
            OtherArea = 0;

            FloorData aFloor;
            for (int blockIndex = 0; blockIndex <= this.Count - 1; blockIndex++)
            {
                if (this[blockIndex].Type == BlockData.BlockTypes.Building || this[blockIndex].Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    for (int floorIndex = -this[blockIndex].NumberOfBasements; floorIndex <= this[blockIndex].NumberOfFloors - 1; floorIndex++)
                    {
                        aFloor = this[blockIndex].GetIndexedFloorData(floorIndex);
                        if (aFloor.Subdivs.Count > 1)
                        {
                            for (int j = 0; j <= aFloor.Subdivs.Count - 1; j++)
                            {
                                if (aFloor.Subdivs[j].Data.isBusiness)
                                {
                                    if (aFloor.Subdivs[j].Data.isB1)
                                    {
                                        result += aFloor.Subdivs[j].Data.GFA;
                                    }
                                    else
                                    {
                                        OtherArea += aFloor.Subdivs[j].Data.GFA;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (aFloor.isBusiness)
                            {
                                if (aFloor.isB1)
                                {
                                    result += aFloor.GFA;
                                }
                                else
                                {
                                    OtherArea += aFloor.GFA;
                                }
                            }
                        }
                    }
                }

                // Mixed blocks are neither of the types above, so counting their MixedUseFloorData
                // here adds nothing twice.
                if (this[blockIndex].Type == BlockData.BlockTypes.Mixed)
                {
                    for (int i = 0; i < this[blockIndex].MixedUseFloorData.Count; i++)
                        if (this[blockIndex].MixedUseFloorData[i].isBusiness)
                        {
                            if (this[blockIndex].MixedUseFloorData[i].isB1)
                            {
                                result += this[blockIndex].MixedUseFloorData[i].GFA;
                            }
                            else
                            {
                                OtherArea += this[blockIndex].MixedUseFloorData[i].GFA;
                            }
                        }
                }
            }
            return result;

        }

        /// <summary>
        /// Retail GFA and unit count, collected the same way as office GFA.
        /// </summary>
        public double GetRetailGFA(out double NumberOfUnits)
        {
            double result = 0;
            NumberOfUnits = 0;

            FloorData aFloor;
            for (int blockIndex = 0; blockIndex <= this.Count - 1; blockIndex++)
            {
                if (this[blockIndex].Type == BlockData.BlockTypes.Building || this[blockIndex].Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    for (int floorIndex = -this[blockIndex].NumberOfBasements; floorIndex <= this[blockIndex].NumberOfFloors - 1; floorIndex++)
                    {
                        aFloor = this[blockIndex].GetIndexedFloorData(floorIndex);
                        if (aFloor.Subdivs.Count > 1)
                        {
                            for (int j = 0; j <= aFloor.Subdivs.Count - 1; j++)
                            {
                                if (aFloor.Subdivs[j].Data.isRetail)
                                {
                                    result += aFloor.Subdivs[j].Data.GFA;
                                    NumberOfUnits += aFloor.Subdivs[j].Data.NumberOfUnits;
                                }
                            }
                        }
                        else
                        {
                            if (aFloor.isRetail)
                            {
                                result += aFloor.GFA;
                                NumberOfUnits += aFloor.NumberOfUnits;
                            }
                        }
                    }
                }

                if (this[blockIndex].Type == BlockData.BlockTypes.Mixed)
                {
                    for (int i = 0; i < this[blockIndex].MixedUseFloorData.Count; i++)
                        if (this[blockIndex].MixedUseFloorData[i].isRetail)
                        {
                            result += this[blockIndex].MixedUseFloorData[i].GFA;
                            NumberOfUnits += this[blockIndex].MixedUseFloorData[i].NumberOfUnits;
                        }
                }
            }

            return result;
        }

        /// <summary>
        /// Floor-carrying types are summed per floor or per subdivision. All other types use the
        /// block's own GFA, and their units are added except for OpenSpace blocks.
        /// </summary>
        public double GetTotalGFA(DefaultsData Defaults, out double NumberOfUnits)
        {
            NumberOfUnits = 0;
            double result = 0;
            FloorData aFloor;
            for (int blockIndex = 0; blockIndex <= this.Count - 1; blockIndex++)
            {
                if (this[blockIndex].Type == BlockData.BlockTypes.Building || this[blockIndex].Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    for (int floorIndex = -this[blockIndex].NumberOfBasements; floorIndex <= this[blockIndex].NumberOfFloors - 1; floorIndex++)
                    {
                        aFloor = this[blockIndex].GetIndexedFloorData(floorIndex);
                        if (aFloor.Subdivs.Count > 1)
                        {
                            for (int j = 0; j <= aFloor.Subdivs.Count - 1; j++)
                            {
                                result += aFloor.Subdivs[j].Data.GFA;
                                NumberOfUnits += aFloor.Subdivs[j].Data.NumberOfUnits;
                            }
                        }
                        else
                        {
                            result += aFloor.GFA;
                            NumberOfUnits += aFloor.NumberOfUnits;
                        }
                    }
                }
                else
                {
                    result += this[blockIndex].GFA;
                    if (this[blockIndex].Type != BlockData.BlockTypes.OpenSpace)
                    {
                        NumberOfUnits += this[blockIndex].NumberOfUnits;
                    }
                }
            }
            return result;
        }
        #endregion
        #endregion
    }

    #endregion
}
