using System;
using System.Collections.Generic;
using System.Xml;
using SharpDX;
using TorraVia.Utils;
using TorraVia.DataStructures;

namespace TorraVia.DataStructures.Blocks
{
    /// <summary>
    /// Contains data for a block of a plan
    /// </summary>
    public class BlockData
    {
        #region enum...

        /// <summary>
        /// Types of block
        /// </summary>
        public enum BlockTypes
        {
            /// <summary>
            /// Detached or semi-detached residential
            /// </summary>
            Detached,

            /// <summary>
            /// Perimeter terraced residential
            /// </summary>
            PerimeterTerraced,

            /// <summary>
            /// Perimeter mixed-use
            /// </summary>
            PerimeterMixedUse,

            /// <summary>
            /// Individual building
            /// </summary>
            Building,

            /// <summary>
            /// Open space
            /// </summary>
            OpenSpace,

            /// <summary>
            /// Mixed use block
            /// </summary>
            Mixed
        };

        /// <summary>
        /// Open space types
        /// </summary>
        public enum OpenSpaceTypes
        {
            /// <summary>
            /// Water
            /// </summary>
            Water,

            /// <summary>
            /// Public space / hard landscaping
            /// </summary>
            PublicSpace,

            /// <summary>
            /// Playground
            /// </summary>
            Playground,

            /// <summary>
            /// Sports & recreation
            /// </summary>
            Sports,

            /// <summary>
            /// Transport
            /// </summary>
            Transport,

            /// <summary>
            /// Lawn
            /// </summary>
            Lawn,

            /// <summary>
            /// Park
            /// </summary>
            Park,

            /// <summary>
            /// Managed green area
            /// </summary>
            ManagedGreen,

            /// <summary>
            /// Forest & woodland
            /// </summary>
            Forest,

            /// <summary>
            /// Derelict
            /// </summary>
            Derelict,

            /// <summary>
            /// Cemetery
            /// </summary>
            Cemetery,

            /// <summary>
            /// Utilities
            /// </summary>
            Utilities,

            /// <summary>
            /// Car park
            /// </summary>
            CarPark,

            /// <summary>
            /// Waste management
            /// </summary>
            WasteManagement,

            /// <summary>
            /// Other
            /// </summary>
            Other
        };

        #endregion

        #region public variables...

        /// <summary>
        /// Unique identifying number
        /// </summary>
        public long ID;

        /// <summary>
        /// Unique identifying number of parent block
        /// </summary>
        public long ParentBlockID = -1;

        /// <summary>
        /// Name
        /// </summary>
        public string Name = "";

        #region basic block variables

        /// <summary>
        /// Unique identifying number of route defining block
        /// </summary>
        public long[] BlockNodesID;

        /// <summary>
        /// Unique identifying number of route defining block
        /// </summary>
        public long[] blockRoutesID;

        /// <summary>
        /// Block pavement corner points
        /// </summary>
        public Vector3[] PavementCornerPoints;

        /// <summary>
        /// Block outside corner points
        /// </summary>
        public Vector3[] OutsideCornerPoints;

        /// <summary>
        /// Reduced (one vertex per node) block outside corner points
        /// </summary>
        public Vector3[] OutsideCornerPointsRedux;

        /// <summary>
        /// Unique identifying numbers of nodes corresponding to outside corner points
        /// </summary>
        long[] OutsideCornerPointsNodesID;

        /// <summary>
        /// Block inside corner points
        /// </summary>
        public Vector3[][] InsideCornerPointsArray;

        /// <summary>
        /// Blocks inside corner points are connected to the outer contour
        /// </summary>
        public bool[] isInsideContourConnectedToOutside;

        /// <summary>
        /// Block inside corner points for plot model location
        /// </summary>
        public Vector3[][] InsideCornerPointsArrayModels;

        /// <summary>
        /// Block inside corner node ID's for plot model location
        /// </summary>
        public long[][] InsideCornerPointsArrayModelsID;

        /// <summary>
        /// Block inside corner points for plot tree location
        /// </summary>
        public Vector3[][] InsideCornerPointsArrayTrees;

        /// <summary>
        /// Block inside corner points indices to nodes
        /// </summary>
        long[][] InsideCornerPointsNodesID;

        /// <summary>
        /// This city polygon can be used in 3D rendering rendering as the base roof-level outline of the city
        /// </summary>
        public Vector3[] RoofPolygon;

        /// <summary>
        /// Triangulated RoofPolygon
        /// </summary>
        public Vector3[] TriangulatedRoofPolygon;

        /// <summary>
        /// Block centroid
        /// </summary>
        public Vector3 Centroid;

        /// <summary>
        /// Block orientation as the principal axis length of the block shape
        /// </summary>
        public double Orientation;

        /// <summary>
        /// Is block expanded for drawing as annotation block
        /// </summary>
        public bool isExpanded;

        /// <summary>
        /// Is block highlighted
        /// </summary>
        public bool isHighlighted;

        /// <summary>
        /// Is block embedded
        /// </summary>
        public bool isEmbedded;

        /// <summary>
        /// Block embedded so it can be moved with parent block
        /// </summary>
        public long GroupID;

        /// <summary>
        /// Block phase ID
        /// </summary>
        public long PhaseID;

        #endregion

        #region basic block data

        /// <summary>
        /// Block type
        /// </summary>
        public BlockTypes Type;

        /// <summary>
        /// Block depth
        /// </summary>
        public float Depth = 20f;

        /// <summary>
        /// Block depth locked
        /// </summary>
        public bool isDepthLocked = false;

        /// <summary>
        /// Number of floors
        /// </summary>
        public int NumberOfFloors = 1;

        /// <summary>
        /// Gross floor area
        /// </summary>
        public float GFA;

        /// <summary>
        /// Block gross floor area locked
        /// </summary>
        public bool isGFALocked = false;

        /// <summary>
        /// Block gross floor area to block area ratio
        /// </summary>
        public float FloorAreaRatio;

        /// <summary>
        /// Block gross floor area to block area ratio locked
        /// </summary>
        public bool isFloorAreaRatioLocked = false;

        /// <summary>
        /// Is fixed base height set
        /// </summary>
        public bool isFixedBase = false;

        /// <summary>
        /// Fixed base height
        /// </summary>
        public float FixedBaseLevel = 0f;

        /// <summary>
        /// Is max height set
        /// </summary>
        public bool isMaxHeight = false;

        /// <summary>
        /// Max height
        /// </summary>
        public float MaxHeight = 20f;

        /// <summary>
        /// Are block image maps projected onto 3D base
        /// </summary>
        public bool isMapImageOntoBase = false;

        /// <summary>
        /// Number of basements
        /// </summary>
        public int NumberOfBasements = 0;

        /// <summary>
        /// Number of units for for residential block type
        /// </summary>
        public float NumberOfUnits;

        /// <summary>
        /// Number of units locked
        /// </summary>
        public bool isNumberOfUnitsLocked = false;

        /// <summary>
        /// Residential density of units
        /// </summary>
        public float ResidentialDensity;

        /// <summary>
        /// Residential density locked
        /// </summary>
        public bool isResidentialDensityLocked = false;

        /// <summary>
        /// Unit floor area
        /// </summary>
        public float UnitFloorArea = 100f;

        /// <summary>
        /// Unit floor area locked
        /// </summary>
        public bool isUnitFloorAreaLocked = false;

        /// <summary>
        /// Plot size for residential block type
        /// </summary>
        public float PlotSize;

        /// <summary>
        /// Average floor height
        /// </summary>
        public float AverageFloorHeight = 3.5f;

        /// <summary>
        /// Average house width for perimeter block
        /// </summary>
        public float AverageHouseWidth;

        /// <summary>
        /// Number of storeys
        /// </summary>
        public float AverageNumberOfStoreys = 2f;

        /// <summary>
        /// Fraction of habitable rooms
        /// </summary>
        public float HabitableRoomsFraction = 0.7f;

        /// <summary>
        /// Number of habitable rooms
        /// </summary>
        public float HabitableRoomsNumber = 5f;

        /// <summary>
        /// Density of fully habitable rooms per block area
        /// </summary>
        public float HabitableRoomsDensity;

        /// <summary>
        /// Size of fully habitable rooms
        /// </summary>
        public float HabitableRoomsSize;

        /// <summary>
        /// Is color the default one
        /// </summary>
        public bool isColorDefault = true;

        /// <summary>
        /// Custom color
        /// </summary>
        public System.Drawing.Color CustomColor = System.Drawing.Color.Gray;

        /// <summary>
        /// Is color the default one for interiors
        /// </summary>
        public bool isColorDefaultInterior = true;

        /// <summary>
        /// Custom color for interiors
        /// </summary>
        public System.Drawing.Color CustomColorInterior = System.Drawing.Color.Gray;

        /// <summary>
        /// Custom color for setbacks
        /// </summary>
        public System.Drawing.Color CustomColorSetback = System.Drawing.Color.Gray;

        /// <summary>
        /// Is color the default one for setbacks
        /// </summary>
        public bool isColorDefaultSetback = true;

        /// <summary>
        /// Custom color index
        /// </summary>
        public int iColorIndex;

        /// <summary>
        /// Custom color index for interiors
        /// </summary>
        public int iColorIndexInterior;

        /// <summary>
        /// Custom color index for setbacks
        /// </summary>
        public int iColorIndexSetback;

        /// <summary>
        /// Open space type
        /// </summary>
        public OpenSpaceTypes OpenSpaceType = OpenSpaceTypes.PublicSpace;

        /// <summary>
        /// Additional car parking spaces not within car floors
        /// </summary>
        public double ParkingSpacesAdditional;

        #endregion

        #region other basic block variables

        /// <summary>
        /// Block area
        /// </summary>
        public float BlockArea;

        /// <summary>
        /// Floor area of block, sum of floors GFAs, or only ground-level GFA for open-space type
        /// </summary>
        public float FloorArea;

        /// <summary>
        /// Maximum floor area, i.e. not including depth allowance for perimeter block
        /// </summary>
        public float MaxFloorArea;

        /// <summary>
        /// Maximum depth for this block, used for computing max depth scaling factors
        /// </summary>
        public float MaxDepth;

        /// <summary>
        /// Block perimeter length
        /// </summary>
        public float PerimeterLength;

        /// <summary>
        /// Block node points
        /// </summary>
        public Vector3[] NodePoints;

        /// <summary>
        /// Outside route corner left offsets
        /// </summary>
        public float[] LeftOffsets;

        /// <summary>
        /// Outside route corner right offsets
        /// </summary>
        public float[] RightOffsets;

        /// <summary>
        /// Outside route corner widths
        /// </summary>
        public float[] RouteWidths;

        /// <summary>
        /// Left depth of block
        /// </summary>
        public float[] LeftDepths;

        /// <summary>
        /// Right depth of block
        /// </summary>
        public float[] RightDepths;

        #endregion

        #region floor data classes

        /// <summary>
        /// Floor data to be used for all floors
        /// </summary>
        public FloorData FloorDataBlock;

        /// <summary>
        /// Collection of floor data
        /// </summary>
        public FloorCollectionData Floors;

        /// <summary>
        /// Collection of floor data for basements
        /// </summary>
        public FloorCollectionData Basements;

        /// <summary>
        /// Collection of floor data for mixed use blocks
        /// </summary>
        public FloorCollectionData MixedUseFloorData;

        /// <summary>
        /// Index of selected floor
        /// </summary>
        public int SelectedFloorIndex = 0;

        /// <summary>
        /// Unique identifying number of selected subdivision within floor
        /// </summary>
        public long SelectedSubdivID;

        /// <summary>
        /// Collection of subdivision nodes along the perimeter of the block
        /// </summary>
        public Subdiv.SubdivNodeCollection SubdivNodesPerimeter;

        /// <summary>
        /// Collection of subdivision routes along the perimeter of the block
        /// </summary>
        public Subdiv.SubdivRouteCollection SubdivRoutesPerimeter;

        #endregion

        #region block output data...

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultNumberOfUnits;

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultResidentialDensity = true;

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultPlotSize;

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultUnitFloorArea = true;

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultGFA;

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultHabitableRoomsNumber = true;

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultHabitableRoomsDensity;

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultHabitableRoomsSize;

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultBlockDepth = true;

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultFloorAreaRatio;

        /// <summary>
        /// Default block data destination flag
        /// </summary>
        public bool isDefaultWidth = true;

        /// <summary>
        /// Block movement and additional transport infrastructure data
        /// </summary>
        public MovementData Movement;

        /// <summary>
        /// Cost values data for this block
        /// </summary>
        public DataStructures.Appraisal.CostValueItemCollectionData CostsValues;

        /// <summary>
        /// Cost values items default data
        /// </summary>
        public DataStructures.Appraisal.CostValueItemCollectionData DefaultCostsValues;

        /// <summary>
        /// Data for block statistic ids
        /// </summary>
        public StatsData Stats;

        /// <summary>
        /// Active recreation (cycle) parking spaces
        /// </summary>
        public float CycleParkingSpaces = 0f;

        /// <summary>
        /// Standard deviation from average sunlight value
        /// </summary>
        public double statShadingValue = 0d;

        /// <summary>
        /// Block exists after parsing
        /// </summary>
        public bool isExistsAfterParse = false;

        #endregion

        /// <summary>
        /// Block appearance data class
        /// </summary>
        public BlockAppearanceData BlockAppearance;

        /// <summary>
        /// Exploded height between floors
        /// </summary>
        public float ExplodedHeight = 50f;

        /// <summary>
        /// Floor which is selected for exploded drawing, int.MaxValue for no explosion
        /// </summary>
        public int ExplodedFloorIndex = int.MaxValue;

        /// <summary>
        /// Floor which was used for the previous exploded drawing, int.MaxValue for no explosion
        /// </summary>
        public int ExplodedFloorIndexPrevious = int.MaxValue;

        /// <summary>
        /// String label printed obver block statistic measures
        /// </summary>
        public string statLabelText = "";

        /// <summary>
        /// Block shading factor
        /// </summary>
        public string statShadingString = "";

        /// <summary>
        /// Colour of block in shading statistic
        /// </summary>
        public System.Drawing.Color statShadingColor = System.Drawing.Color.White;

        #endregion

        #region constructor...

        /// <summary>
        /// Default constructor
        /// </summary>
        public BlockData()
        {
            Type = BlockTypes.Building;
            FloorDataBlock = new FloorData();
            Floors = new FloorCollectionData();
            Basements = new FloorCollectionData();
            MixedUseFloorData = new FloorCollectionData();
            SubdivNodesPerimeter = new DataStructures.Subdiv.SubdivNodeCollection();
            SubdivRoutesPerimeter = new DataStructures.Subdiv.SubdivRouteCollection();

            //keep last floor name always empty
            if (NumberOfFloors > 0)
                Floors[NumberOfFloors - 1].Name = "";
            if (NumberOfBasements > 0)
                Basements[NumberOfBasements - 1].Name = "";
            Movement = new MovementData();
            CostsValues = new DataStructures.Appraisal.CostValueItemCollectionData();
            DefaultCostsValues = new DataStructures.Appraisal.CostValueItemCollectionData();
            Stats = new StatsData();
            BlockAppearance = new BlockAppearanceData();
        }

        #endregion

        #region getters...

        /// <summary>
        /// X coordinate
        /// </summary>
        public float X
        {
            get { return Centroid.X; }
            set { Centroid.X = value; }
        }

        /// <summary>
        /// Y coordinate
        /// </summary>
        public float Y
        {
            get { return Centroid.Y; }
            set { Centroid.Y = value; }
        }

        /// <summary>
        /// Z coordinate
        /// </summary>
        public float Z
        {
            get { return Centroid.Z; }
            set { Centroid.Z = value; }
        }

        /// <summary>
        /// True if we are showing exlcusive 3D model
        /// </summary>
        public bool IsDraw3DModels
        {
            // Only these block types can draw exclusive 3D models, whatever the appearance flag
            // says.
            get { return (Type == BlockTypes.Detached || Type == BlockTypes.Mixed || Type == BlockTypes.OpenSpace) && BlockAppearance.isDraw3DModels; }
        }

        #endregion

        #region functions...

        /// <summary>
        /// Explode 3D models
        /// </summary>
        public void ExplodeModels(RouteObjects.CityItemCollectionData cityItemCollection)
        {
            // Models are turned into independent city items with new IDs, and 3D model drawing is
            // then switched off so they are not drawn twice.
            if (BlockAppearance.isDraw3DModels)
            {
                //For each model from model locations, create city item data
                for (int i = 0; i < BlockAppearance.ModelLocations.Count; i++)
                {
                    DataStructures.Blocks.BlockAppearanceData.ModelLocationData model = BlockAppearance.ModelLocations[i];
                    RouteObjects.CityItemData cityItem = new RouteObjects.CityItemData();
                    // Item names are the block name plus a 1-based number.
                    cityItem.Name = Name + " " + (i + 1).ToString();
                    cityItem.ID = cityItemCollection.NewCityItemDataID();
                    cityItem.Position = model.Position;
                    cityItem.Orientation = model.Orientation;
                    cityItem.MeshID = model.MeshID;
                    cityItem.isMeshEmbedded = model.isMeshEmbedded;
                    cityItem.isCityItemDefault = false;
                    cityItem.isPredefinedShape = false;
                    cityItem.GroupID = GroupID;
                    cityItem.PhaseID = PhaseID;

                    //Add to city item collection
                    cityItemCollection.Add(cityItem);
                }

                //Set this flag false
                BlockAppearance.isDraw3DModels = false;
            }            
        }

        /// <summary>
        /// Compares two blocks by the length of their outside perimeters
        /// </summary>
        /// <param name="block1">First block to compare</param>
        /// <param name="block2">Second block to compare</param>
        /// <returns>True if perimeter lengths are equal</returns>
        public static bool isBlockGeometryEqual(BlockData block1, BlockData block2)
        {
            if (block1 == null || block2 == null)
                return false;
            if (block1.OutsideCornerPoints == null || block2.OutsideCornerPoints == null)
                return false;
            // Blocks whose perimeter lengths differ by less than 0.01 count as equal, whatever
            // their actual shapes.
            return Math.Abs(block1.GetPerimeterLength() - block2.GetPerimeterLength()) < 0.01;
        }

        /// <summary>
        /// Length of the closed outside perimeter of the block
        /// </summary>
        /// <returns>Perimeter length</returns>
        public float GetPerimeterLength()
        {
            if (OutsideCornerPoints == null)
                return 0;

            float length = 0;
            for (int i = 0; i <= OutsideCornerPoints.Length - 2; i++)
                length += Distances.Length2D(Vector3.Subtract(OutsideCornerPoints[i + 1], OutsideCornerPoints[i]));
            // The closing edge from the last corner back to the first is added.
            length += Distances.Length2D(Vector3.Subtract(OutsideCornerPoints[0], OutsideCornerPoints[OutsideCornerPoints.Length - 1]));
            return length;
        }

        /// <summary>
        /// Returns string for block type
        /// </summary>
        /// <param name="BlockType">BlockTypes type</param>
        /// <returns>String for block type</returns>
        public static string BlockTypeToString(BlockTypes BlockType)
        {
            switch (BlockType)
            {
                case BlockTypes.Building:
                    return "Building";
                case BlockTypes.Detached:
                    return "Semi-detached or Detached Housing";
                case BlockTypes.OpenSpace:
                    return "Open Space";
                case BlockTypes.PerimeterMixedUse:
                    return "Perimeter - mixed use";
                case BlockTypes.PerimeterTerraced:
                    return "Perimeter - terraced housing";
                case BlockTypes.Mixed:
                    return "Mixed-Use Block";
            }
            return "";
        }

        /// <summary>
        /// Returns block type for a given string
        /// </summary>
        /// <param name="s">String</param>
        /// <returns>BlockType</returns>
        public static BlockTypes StringToBlockType(string s)
        {
            // The display text is matched, and unknown text falls back to Building.
            foreach (BlockTypes type in Enum.GetValues(typeof(BlockTypes)))
                if (BlockTypeToString(type) == s)
                    return type;
            return BlockTypes.Building;
        }

        /// <summary>
        /// Open space type to string
        /// </summary>
        /// <param name="OpenSpaceType">Open space type</param>
        /// <returns>String for open space type</returns>
        public static string OpenSpaceTypeToString(OpenSpaceTypes OpenSpaceType)
        {
            switch (OpenSpaceType)
            {
                case OpenSpaceTypes.Water:
                    return "Water";
                case OpenSpaceTypes.PublicSpace:
                    return "Public Space - Hard Landscaping";
                case OpenSpaceTypes.Playground:
                    return "Playground";
                case OpenSpaceTypes.Sports:
                    return "Sports and Recreation";
                case OpenSpaceTypes.Transport:
                    return "Transport use";
                case OpenSpaceTypes.Lawn:
                    return "Lawn";
                case OpenSpaceTypes.Park:
                    return "Park";
                case OpenSpaceTypes.ManagedGreen:
                    return "Managed green area";
                case OpenSpaceTypes.Forest:
                    return "Woodland";
                case OpenSpaceTypes.Derelict:
                    return "Derelict";
                case OpenSpaceTypes.Cemetery:
                    return "Cemetery";
                case OpenSpaceTypes.Utilities:
                    return "Utilities";
                case OpenSpaceTypes.CarPark:
                    return "Car Park";
                case OpenSpaceTypes.WasteManagement:
                    return "Waste Management";
                case OpenSpaceTypes.Other:
                    return "Other";
            }
            return "Other";
        }

        /// <summary>
        /// String to open space type
        /// </summary>
        /// <param name="s">String</param>
        /// <returns>Open space type</returns>
        public static OpenSpaceTypes StringToOpenSpaceType(string s)
        {
            // Unknown text falls back to Other.
            foreach (OpenSpaceTypes type in Enum.GetValues(typeof(OpenSpaceTypes)))
                if (OpenSpaceTypeToString(type) == s)
                    return type;
            return OpenSpaceTypes.Other;
        }

        /// <summary>
        /// Returns whether this block is a UGS studies green space block
        /// </summary>
        public bool isGreenSpace
        {
            get
            {
                // Only these four open-space types count as green space.
                return (Type == BlockTypes.OpenSpace &&
                        (OpenSpaceType == OpenSpaceTypes.Forest || OpenSpaceType == OpenSpaceTypes.Lawn ||
                         OpenSpaceType == OpenSpaceTypes.ManagedGreen || OpenSpaceType == OpenSpaceTypes.Park));
            }
        }

        /// <summary>
        /// Copy function
        /// </summary>
        /// <param name="fromBlock">Block to copy from</param>
        /// <param name="toBlock">Block to copy to</param>
        public static void Copy(BlockData fromBlock, BlockData toBlock)
        {
            if (fromBlock == null)
            {
                toBlock = null;
                return;
            }

            //Assign ID
            toBlock.ID = fromBlock.ID;

            //Assign ID
            toBlock.ParentBlockID = fromBlock.ParentBlockID;

            //block nodes
            if (fromBlock.BlockNodesID == null)
                toBlock.BlockNodesID = null;
            else
            {
                toBlock.BlockNodesID = new long[fromBlock.BlockNodesID.Length];
                Array.Copy(fromBlock.BlockNodesID, toBlock.BlockNodesID, fromBlock.BlockNodesID.Length);
            }

            //Block routes
            if (fromBlock.blockRoutesID == null)
                toBlock.blockRoutesID = null;
            else
            {
                toBlock.blockRoutesID = new long[fromBlock.blockRoutesID.Length];
                Array.Copy(fromBlock.blockRoutesID, toBlock.blockRoutesID, fromBlock.blockRoutesID.Length);
            }

            //OutsideCornerPointsNodesID            
            if (fromBlock.OutsideCornerPointsNodesID == null)
                toBlock.OutsideCornerPointsNodesID = null;
            else
            {
                toBlock.OutsideCornerPointsNodesID = new long[fromBlock.OutsideCornerPointsNodesID.Length];
                Array.Copy(fromBlock.OutsideCornerPointsNodesID, toBlock.OutsideCornerPointsNodesID, fromBlock.OutsideCornerPointsNodesID.Length);
            }

            //outside route corner points
            if (fromBlock.OutsideCornerPoints != null)
            {
                toBlock.OutsideCornerPoints = new Vector3[fromBlock.OutsideCornerPoints.Length];
                Array.Copy(fromBlock.OutsideCornerPoints, toBlock.OutsideCornerPoints, fromBlock.OutsideCornerPoints.Length);
            }
            if (fromBlock.PavementCornerPoints != null)
            {
                toBlock.PavementCornerPoints = new Vector3[fromBlock.PavementCornerPoints.Length];
                Array.Copy(fromBlock.PavementCornerPoints, toBlock.PavementCornerPoints, fromBlock.PavementCornerPoints.Length);
            }

            //copy default stats
            CopyStats(fromBlock, toBlock);

            //Copy cost values
            DataStructures.Appraisal.CostValueItemCollectionData.Copy(fromBlock.CostsValues, toBlock.CostsValues);

            //Copy default costs values of passed block
            DataStructures.Appraisal.CostValueItemCollectionData.Copy(fromBlock.DefaultCostsValues, toBlock.DefaultCostsValues);

            //copy block appearence
            DataStructures.Blocks.BlockAppearanceData.Copy(fromBlock.BlockAppearance, toBlock.BlockAppearance);
        }

        /// <summary>
        /// Copy default stats
        /// </summary>
        /// <param name="fromBlock">Block to copy from</param>
        /// <param name="toBlock">Block to copy to</param>
        public static void CopyStats(BlockData fromBlock, BlockData toBlock)
        {
            CopyStats(fromBlock, toBlock, false);
        }

        /// <summary>
        /// Copy default stats
        /// </summary>
        /// <param name="fromBlock">Block to copy from</param>
        /// <param name="toBlock">Block to copy to</param>
        /// <param name="isCopySubdivData">Also copy subdiv data to block if the "from" is an existing building with subdivs</param>
        public static void CopyStats(BlockData fromBlock, BlockData toBlock, bool isCopySubdivData)
        {
            // A null source or target is ignored, so nothing is partly copied.
            if (fromBlock == null || toBlock == null)
                return;

            //text data
            toBlock.Name = fromBlock.Name;
            toBlock.GroupID = fromBlock.GroupID;
            toBlock.PhaseID = fromBlock.PhaseID;

            //block type
            toBlock.Type = fromBlock.Type;

            //block data
            toBlock.Depth = fromBlock.Depth;
            toBlock.isDepthLocked = fromBlock.isDepthLocked;
            toBlock.NumberOfFloors = fromBlock.NumberOfFloors;
            toBlock.GFA = fromBlock.GFA;
            toBlock.isGFALocked = fromBlock.isGFALocked;
            toBlock.FloorAreaRatio = fromBlock.FloorAreaRatio;
            toBlock.isFloorAreaRatioLocked = fromBlock.isFloorAreaRatioLocked;

            //building height
            toBlock.isFixedBase = fromBlock.isFixedBase;
            toBlock.FixedBaseLevel = fromBlock.FixedBaseLevel;
            toBlock.isMaxHeight = fromBlock.isMaxHeight;
            toBlock.MaxHeight = fromBlock.MaxHeight;

            //basements
            toBlock.NumberOfBasements = fromBlock.NumberOfBasements;
            toBlock.isMapImageOntoBase = fromBlock.isMapImageOntoBase;

            //residential
            toBlock.NumberOfUnits = fromBlock.NumberOfUnits;
            toBlock.isNumberOfUnitsLocked = fromBlock.isNumberOfUnitsLocked;
            toBlock.ResidentialDensity = fromBlock.ResidentialDensity;
            toBlock.isResidentialDensityLocked = fromBlock.isResidentialDensityLocked;
            toBlock.UnitFloorArea = fromBlock.UnitFloorArea;
            toBlock.isUnitFloorAreaLocked = fromBlock.isUnitFloorAreaLocked;
            toBlock.PlotSize = fromBlock.PlotSize;
            toBlock.AverageFloorHeight = fromBlock.AverageFloorHeight;
            toBlock.AverageHouseWidth = fromBlock.AverageHouseWidth;
            toBlock.AverageNumberOfStoreys = fromBlock.AverageNumberOfStoreys;
            toBlock.HabitableRoomsFraction = fromBlock.HabitableRoomsFraction;
            toBlock.HabitableRoomsNumber = fromBlock.HabitableRoomsNumber;
            toBlock.HabitableRoomsDensity = fromBlock.HabitableRoomsDensity;
            toBlock.HabitableRoomsSize = fromBlock.HabitableRoomsSize;

            //Colors
            toBlock.isColorDefault = fromBlock.isColorDefault;
            toBlock.CustomColor = fromBlock.CustomColor;
            toBlock.isColorDefaultInterior = fromBlock.isColorDefaultInterior;
            toBlock.CustomColorInterior = fromBlock.CustomColorInterior;
            toBlock.isColorDefaultSetback = fromBlock.isColorDefaultSetback;
            toBlock.CustomColorSetback = fromBlock.CustomColorSetback;

            //open space
            toBlock.OpenSpaceType = fromBlock.OpenSpaceType;

            //Additional car park spaces
            toBlock.ParkingSpacesAdditional = fromBlock.ParkingSpacesAdditional;

            //copy floor data for all floors
            FloorData.CopyFloorData(fromBlock.FloorDataBlock, toBlock.FloorDataBlock);

            //set floor list
            toBlock.Floors.Clear();
            // The lists are rebuilt with copies, so the two blocks never share floor objects.
            for (int floor = 0; floor < fromBlock.Floors.Count; floor++)
                toBlock.Floors.AddCopy(fromBlock.Floors[floor]);

            //set basement list
            toBlock.Basements.Clear();
            for (int basement = 0; basement < fromBlock.Basements.Count; basement++)
                toBlock.Basements.AddCopy(fromBlock.Basements[basement]);

            //copy mixed use floor data
            toBlock.MixedUseFloorData.Clear();
            for (int mixedUseFloor = 0; mixedUseFloor <= fromBlock.MixedUseFloorData.Count - 1; mixedUseFloor++)
                toBlock.MixedUseFloorData.AddCopy(fromBlock.MixedUseFloorData[mixedUseFloor]);

            //copy output data back to source
            toBlock.ExplodedFloorIndex = fromBlock.ExplodedFloorIndex;
            // The previous index is set equal to the new current one, so no floor change is
            // pending after a copy.
            toBlock.ExplodedFloorIndexPrevious = toBlock.ExplodedFloorIndex;
            toBlock.ExplodedHeight = fromBlock.ExplodedHeight;
            toBlock.SelectedFloorIndex = fromBlock.SelectedFloorIndex;

            //Copy default flags of booleans
            toBlock.isDefaultNumberOfUnits = fromBlock.isDefaultNumberOfUnits;
            toBlock.isDefaultResidentialDensity = fromBlock.isDefaultResidentialDensity;
            toBlock.isDefaultPlotSize = fromBlock.isDefaultPlotSize;
            toBlock.isDefaultUnitFloorArea = fromBlock.isDefaultUnitFloorArea;
            toBlock.isDefaultGFA = fromBlock.isDefaultGFA;
            toBlock.isDefaultHabitableRoomsNumber = fromBlock.isDefaultHabitableRoomsNumber;
            toBlock.isDefaultHabitableRoomsDensity = fromBlock.isDefaultHabitableRoomsDensity;
            toBlock.isDefaultHabitableRoomsSize = fromBlock.isDefaultHabitableRoomsSize;
            toBlock.isDefaultBlockDepth = fromBlock.isDefaultBlockDepth;
            toBlock.isDefaultFloorAreaRatio = fromBlock.isDefaultFloorAreaRatio;
            toBlock.isDefaultWidth = fromBlock.isDefaultWidth;

            //copy cycle parking spaces
            toBlock.CycleParkingSpaces = fromBlock.CycleParkingSpaces;

            //copy movement
            MovementData.Copy(fromBlock.Movement, toBlock.Movement);

            //copy costs values
            DataStructures.Appraisal.CostValueItemCollectionData.Copy(fromBlock.CostsValues, toBlock.CostsValues);

            //copy expanded state
            toBlock.isExpanded = fromBlock.isExpanded;
            toBlock.isEmbedded = fromBlock.isEmbedded;

            //copy block appearence
            BlockAppearanceData.Copy(fromBlock.BlockAppearance, toBlock.BlockAppearance);
        }

        /// <summary>
        /// Copy block stats from a default building type
        /// </summary>
        public static void CopyStatsFromDefault(BlockData defaultBlock, BlockData toBlock, DefaultsData defaults, 
                                                bool isCopyGroupsPhases, DataStructures.Routes.RouteCollectionData routeCollection)
        {
            FloorData floorSource, floorDestination;

            //If calculated block area is zero, just copy data instead of using the defaults calculation
            if (toBlock.BlockArea <= 0)
            {
                CopyStats(defaultBlock, toBlock);
                return;
            }

            //Copy group and phase from default
            if (isCopyGroupsPhases)
            {
                toBlock.GroupID = defaults.DefaultRoute.GroupID;
                toBlock.PhaseID = defaults.DefaultRoute.PhaseID;
            }

            //block data:
            //copy stuff regarding floors
            toBlock.Type = defaultBlock.Type;
            int NumberOfFloors = toBlock.NumberOfFloors = defaultBlock.NumberOfFloors;
            int NumberOfBasements = toBlock.NumberOfBasements = defaultBlock.NumberOfBasements;
            toBlock.AverageFloorHeight = defaultBlock.AverageFloorHeight;
            for (int floor = 0; floor < toBlock.NumberOfFloors; floor++)
                toBlock.Floors[floor].Height = defaultBlock.AverageFloorHeight;
            for (int basement = 0; basement < toBlock.NumberOfBasements; basement++)
                toBlock.Basements[basement].Height = defaultBlock.AverageFloorHeight;

            //copy perimeter custom variables
            if (defaultBlock.Type == BlockTypes.PerimeterMixedUse ||
                defaultBlock.Type == BlockTypes.PerimeterTerraced)
            {
                toBlock.isGFALocked = defaultBlock.isGFALocked;
                toBlock.isFloorAreaRatioLocked = defaultBlock.isFloorAreaRatioLocked;

                //check to see whether to use the defaults to compute the depth
                if (defaultBlock.isDefaultGFA || defaultBlock.isDefaultFloorAreaRatio)
                {
                    //use default to compute the block depth
                    if (defaultBlock.isDefaultGFA)
                    {
                        toBlock.GFA = defaultBlock.GFA;
                        // Whichever of GFA and floor area ratio is the default drives the other.
                        // Example: a GFA of 12000 on 8000 m² gives a ratio of 1.5.
                        toBlock.FloorAreaRatio = defaultBlock.GFA / toBlock.BlockArea;
                    }
                    else
                    {
                        toBlock.FloorAreaRatio = defaultBlock.FloorAreaRatio;
                        toBlock.GFA = defaultBlock.FloorAreaRatio * toBlock.BlockArea;
                    }

                    //compute number of floors such that GFA is correct
                    if ((NumberOfFloors + NumberOfBasements) * toBlock.MaxFloorArea > toBlock.GFA)
                    {
                        //set depth to maximum allowed
                        bool isDepthAbsolute;
                        float Depth = toBlock.GetDepthFromFloorArea(toBlock.GFA / (NumberOfBasements + NumberOfFloors), toBlock.LeftDepths, toBlock.RightDepths, out isDepthAbsolute);
                        toBlock.ChangeBlockDepth(Depth, isDepthAbsolute, routeCollection);
                    }
                    else
                    {
                        //transfer units by increasing number of floors
                        NumberOfFloors = toBlock.NumberOfFloors = (int)Math.Ceiling(toBlock.GFA / toBlock.MaxFloorArea - NumberOfBasements);
                        bool isDepthAbsolute;
                        float Depth = toBlock.GetDepthFromFloorArea(toBlock.GFA / (NumberOfBasements + NumberOfFloors), toBlock.LeftDepths, toBlock.RightDepths, out isDepthAbsolute);
                        toBlock.ChangeBlockDepth(Depth, isDepthAbsolute, routeCollection);
                    }
                    // FloorArea is set to the target share per level rather than read back from
                    // the new geometry.
                    toBlock.FloorArea = toBlock.GFA / (NumberOfBasements + NumberOfFloors);
                }
                else
                {
                    //scale the default block to the new floor area
                    toBlock.Depth = defaultBlock.Depth;
                    // Non-default perimeter blocks keep the default depth, and GFA follows from
                    // the geometry of this block.
                    toBlock.GFA = (float)(toBlock.GetFloorAreaFromDepth(toBlock.LeftDepths, toBlock.RightDepths) * (NumberOfBasements + NumberOfFloors));

                    //Calculate floor area ratio
                    toBlock.FloorAreaRatio = toBlock.GFA / toBlock.BlockArea;
                }
            }

            //copy within detached type
            if (defaultBlock.Type == BlockTypes.Detached)
            {
                //set custom locks from passed block
                toBlock.isNumberOfUnitsLocked = defaultBlock.isNumberOfUnitsLocked;
                toBlock.isResidentialDensityLocked = defaultBlock.isResidentialDensityLocked;
                toBlock.isGFALocked = defaultBlock.isGFALocked;

                toBlock.AverageNumberOfStoreys = defaultBlock.AverageNumberOfStoreys;

                //change number of units based on default
                if (defaultBlock.isDefaultNumberOfUnits)
                {
                    //use default to compute number of units
                    toBlock.NumberOfUnits = defaultBlock.NumberOfUnits;
                    // Density is units per block area. Example: 40 units on 10000 m² give 0.004
                    // per m² and 250 m² plots.
                    toBlock.ResidentialDensity = defaultBlock.NumberOfUnits / toBlock.BlockArea;

                    //Calculate plot size
                    if (toBlock.ResidentialDensity > 0)
                        toBlock.PlotSize = toBlock.BlockArea / defaultBlock.NumberOfUnits;
                    else
                        toBlock.PlotSize = 0;
                }
                else if (defaultBlock.isDefaultResidentialDensity)
                {
                    //use default to compute number of units
                    toBlock.ResidentialDensity = defaultBlock.ResidentialDensity;
                    toBlock.NumberOfUnits = toBlock.BlockArea * toBlock.ResidentialDensity;
                    if (toBlock.ResidentialDensity > 0)
                        toBlock.PlotSize = (float)(1 / toBlock.ResidentialDensity);
                    else
                        toBlock.PlotSize = 0;
                }
                else
                {
                    //use plot size to compute number of units
                    toBlock.PlotSize = defaultBlock.PlotSize;
                    if (toBlock.PlotSize > 0)
                    {
                        toBlock.NumberOfUnits = toBlock.BlockArea / toBlock.PlotSize;
                        toBlock.ResidentialDensity = (float)(toBlock.NumberOfUnits / toBlock.BlockArea);
                    }
                    else
                        toBlock.NumberOfUnits = toBlock.ResidentialDensity = 0;
                }

                //change unit floor area based on default
                if (defaultBlock.isDefaultGFA)
                {
                    //compute unit floor area from GFA
                    toBlock.GFA = defaultBlock.GFA;
                    if (toBlock.NumberOfUnits > 0)
                        toBlock.UnitFloorArea = defaultBlock.GFA / toBlock.NumberOfUnits;
                    else
                        toBlock.UnitFloorArea = 0;
                }
                else
                {
                    //use default to compute unit floor area and GFA
                    toBlock.UnitFloorArea = defaultBlock.UnitFloorArea;
                    toBlock.isUnitFloorAreaLocked = defaultBlock.isUnitFloorAreaLocked;

                    //compute gfa
                    toBlock.GFA = toBlock.UnitFloorArea * toBlock.NumberOfUnits;
                }
            }

            if (defaultBlock.Type == BlockTypes.PerimeterTerraced)
            {
                //set custom locks from passed block
                toBlock.isNumberOfUnitsLocked = defaultBlock.isNumberOfUnitsLocked;
                toBlock.isResidentialDensityLocked = defaultBlock.isResidentialDensityLocked;

                //change number of units based on default
                if (defaultBlock.isDefaultNumberOfUnits)
                {
                    //use default to compute number of units
                    toBlock.NumberOfUnits = defaultBlock.NumberOfUnits;
                    toBlock.ResidentialDensity = defaultBlock.NumberOfUnits / toBlock.BlockArea;

                    //Calculate plot size
                    if (toBlock.NumberOfUnits > 0)
                        toBlock.AverageHouseWidth = toBlock.PerimeterLength / toBlock.NumberOfUnits;
                    else
                        toBlock.AverageHouseWidth = 0;
                }
                else if (defaultBlock.isDefaultResidentialDensity)
                {
                    //use default to compute number of units
                    toBlock.ResidentialDensity = defaultBlock.ResidentialDensity;
                    toBlock.NumberOfUnits = toBlock.BlockArea * toBlock.ResidentialDensity;

                    if (toBlock.NumberOfUnits > 0)
                        toBlock.AverageHouseWidth = toBlock.PerimeterLength / toBlock.NumberOfUnits;
                    else
                        toBlock.AverageHouseWidth = 0;
                }
                else
                {
                    //use plot size to compute number of units
                    toBlock.AverageHouseWidth = defaultBlock.AverageHouseWidth;
                    if (toBlock.AverageHouseWidth > 0)
                    {
                        toBlock.NumberOfUnits = toBlock.PerimeterLength / toBlock.AverageHouseWidth;
                        toBlock.ResidentialDensity = (float)(toBlock.NumberOfUnits / toBlock.BlockArea);
                    }
                    else
                        toBlock.NumberOfUnits = toBlock.ResidentialDensity = 0;
                }
            }

            //Calculate GFA
            toBlock.HabitableRoomsFraction = defaultBlock.HabitableRoomsFraction;
            // GFA here is whatever the type branches above produced; for other types it is the
            // block's existing GFA.
            var tempNFA = toBlock.GFA * toBlock.HabitableRoomsFraction; //Habitable room net floor area

            //change habitable room number based on default
            if (defaultBlock.isDefaultHabitableRoomsNumber)
            {
                //use default to compute habitable rooms density and size
                toBlock.HabitableRoomsNumber = defaultBlock.HabitableRoomsNumber;
                toBlock.HabitableRoomsDensity = toBlock.HabitableRoomsNumber * toBlock.NumberOfUnits / toBlock.BlockArea;
                if (toBlock.HabitableRoomsNumber > 0 && toBlock.NumberOfUnits > 0)
                    toBlock.HabitableRoomsSize = tempNFA / (toBlock.HabitableRoomsNumber * toBlock.NumberOfUnits);
                else
                    toBlock.HabitableRoomsSize = 0;
            }
            else if (defaultBlock.isDefaultHabitableRoomsDensity)
            {
                //use default to compute habitable rooms number and size
                toBlock.HabitableRoomsDensity = defaultBlock.HabitableRoomsDensity;
                if (toBlock.NumberOfUnits > 0 && toBlock.HabitableRoomsDensity > 0)
                {
                    // Rooms per unit come back from the room density. Example: 0.02 × 10000 / 40
                    // gives 5.
                    toBlock.HabitableRoomsNumber = toBlock.HabitableRoomsDensity * toBlock.BlockArea / toBlock.NumberOfUnits;
                    toBlock.HabitableRoomsSize = tempNFA / (toBlock.HabitableRoomsNumber * toBlock.NumberOfUnits);
                }
                else
                    toBlock.HabitableRoomsNumber = toBlock.HabitableRoomsSize = 0;
            }
            else
            {
                //use size to compute number and density of habitable rooms
                toBlock.HabitableRoomsSize = defaultBlock.HabitableRoomsSize;
                if (toBlock.HabitableRoomsSize > 0 && toBlock.NumberOfUnits > 0)
                {
                    toBlock.HabitableRoomsNumber = tempNFA / (toBlock.HabitableRoomsSize * toBlock.NumberOfUnits);
                    toBlock.HabitableRoomsDensity = toBlock.HabitableRoomsNumber * toBlock.NumberOfUnits / toBlock.BlockArea;
                }
                else
                    toBlock.HabitableRoomsNumber = toBlock.HabitableRoomsDensity = 0;
            }

            //copy floor data
            if (defaultBlock.Type == BlockTypes.Building ||
                defaultBlock.Type == BlockTypes.PerimeterMixedUse)
                for (int floorIndex = -defaultBlock.NumberOfBasements; floorIndex <= defaultBlock.NumberOfFloors - 1; floorIndex++)
                {
                    floorSource = defaultBlock.GetIndexedFloorData(floorIndex);
                    floorDestination = toBlock.GetIndexedFloorData(floorIndex);
                    // Subdivisions are rebuilt from this block's perimeter before the default
                    // floor is copied with scaling, so the shape belongs to the new block.
                    floorDestination.Subdivs.Clear();
                    floorDestination.SetSubdivisions(toBlock.SubdivNodesPerimeter);
                    FloorData.CopyFloorDataWithScaling(floorSource, floorDestination, true);
                }

            if (defaultBlock.Type == BlockTypes.Detached ||
                defaultBlock.Type == BlockTypes.PerimeterTerraced ||
                defaultBlock.Type == BlockTypes.OpenSpace)
            {
                toBlock.FloorDataBlock.is24Hour = defaultBlock.FloorDataBlock.is24Hour;
                toBlock.FloorDataBlock.isActivityDefault = defaultBlock.FloorDataBlock.isActivityDefault;
                toBlock.FloorDataBlock.Opening1 = defaultBlock.FloorDataBlock.Opening1;
                toBlock.FloorDataBlock.Opening2 = defaultBlock.FloorDataBlock.Opening2;
                toBlock.FloorDataBlock.Closing1 = defaultBlock.FloorDataBlock.Closing1;
                toBlock.FloorDataBlock.Closing2 = defaultBlock.FloorDataBlock.Closing2;

                toBlock.FloorDataBlock.isOccupancyEstimated = defaultBlock.FloorDataBlock.isOccupancyEstimated;
                toBlock.FloorDataBlock.OccupancyNumber = defaultBlock.FloorDataBlock.OccupancyNumber;
                toBlock.FloorDataBlock.ConservationValue = defaultBlock.FloorDataBlock.ConservationValue;

                //Copy parking spaces
                toBlock.FloorDataBlock.isParkingSpaceNumberSet = defaultBlock.FloorDataBlock.isParkingSpaceNumberSet;
                toBlock.FloorDataBlock.ParkingSpaceAverageArea = defaultBlock.FloorDataBlock.ParkingSpaceAverageArea;
                toBlock.FloorDataBlock.ParkingSpaceNumber = defaultBlock.FloorDataBlock.ParkingSpaceNumber;

                //Copy embedded carbon dioxide data
                toBlock.FloorDataBlock.ResourceEmbodiedCO2 = defaultBlock.FloorDataBlock.ResourceEmbodiedCO2;
                toBlock.FloorDataBlock.ResourceEmbodiedCO2Type = defaultBlock.FloorDataBlock.ResourceEmbodiedCO2Type;
                toBlock.FloorDataBlock.isResourceUseDefault = defaultBlock.FloorDataBlock.isResourceUseDefault;
                ResourceUseData.CopyResourceUseData(defaultBlock.FloorDataBlock.ResourcePerArea, toBlock.FloorDataBlock.ResourcePerArea);
                ResourceUseData.CopyResourceUseData(defaultBlock.FloorDataBlock.ResourcePerPerson, toBlock.FloorDataBlock.ResourcePerPerson);
                ResourceUseData.CopyResourceUseData(defaultBlock.FloorDataBlock.ResourcePerUnit, toBlock.FloorDataBlock.ResourcePerUnit);
                toBlock.FloorDataBlock.ResourceUseDuration = defaultBlock.FloorDataBlock.ResourceUseDuration;
                toBlock.FloorDataBlock.ResourceUseType = defaultBlock.FloorDataBlock.ResourceUseType;
                toBlock.FloorDataBlock.ResourceTotal = ResourceUseData.GetTotalResourceUse(defaults, toBlock, toBlock.FloorDataBlock);

                //Copy environmental rating
                DataStructures.Custom.CustomVariableData.Copy(defaultBlock.FloorDataBlock.EnvironmentalRating, toBlock.FloorDataBlock.EnvironmentalRating);

                //Copy ownership flags
                DataStructures.Custom.CustomVariableData.Copy(defaultBlock.FloorDataBlock.Ownership, toBlock.FloorDataBlock.Ownership);

                //Copy custom variables in block data don't copy default custom variable ID's
                DataStructures.Custom.CustomVariableDataCollection.Copy(defaultBlock.FloorDataBlock.CustomVariables, toBlock.FloorDataBlock.CustomVariables);
            }

            //copy mixed use floor data
            toBlock.MixedUseFloorData.Clear();
            for (int mixedUseFloor = 0; mixedUseFloor <= defaultBlock.MixedUseFloorData.Count - 1; mixedUseFloor++)
                toBlock.MixedUseFloorData.AddCopy(defaultBlock.MixedUseFloorData[mixedUseFloor]);

            if (defaultBlock.Type == BlockTypes.Mixed)
            {
                //copy each floordata entry, overwrite with new values and recompute
                double total = 0;
                for (int floorIndex = 0; floorIndex < defaultBlock.MixedUseFloorData.Count; floorIndex++)
                {
                    floorSource = defaultBlock.MixedUseFloorData[floorIndex];
                    floorDestination = toBlock.MixedUseFloorData[floorIndex];

                    double newMixedBlockPercentage, newMixedBlockGFA;

                    //Compute GFA
                    if (floorSource.isDefaultMixedBlockAreaAbsolute && toBlock.BlockArea > 0)
                        newMixedBlockPercentage = floorSource.MixedBlockAreaAbsolute / toBlock.BlockArea;
                    else
                        newMixedBlockPercentage = floorSource.MixedBlockPercentage;

                    total += newMixedBlockPercentage;

                    //recompute area
                    floorDestination.MixedBlockAreaAbsolute = newMixedBlockPercentage * toBlock.BlockArea;
                    floorDestination.MixedBlockPercentage = newMixedBlockPercentage;

                    if (floorSource.isDefaultMixedBlockGFA)
                        newMixedBlockGFA = floorSource.MixedBlockGFA;
                    else
                        newMixedBlockGFA = floorSource.MixedBlockFloorAreaRatio * floorDestination.MixedBlockAreaAbsolute;

                    //recompute floor area ratio
                    if (floorDestination.MixedBlockAreaAbsolute > 0)
                        floorDestination.MixedBlockFloorAreaRatio = newMixedBlockGFA / floorDestination.MixedBlockAreaAbsolute;

                    //recompute number of storeys
                    floorDestination.MixedBlockPlotRatio = floorSource.MixedBlockPlotRatio;
                    if (floorSource.MixedBlockPlotRatio > 0)
                        floorDestination.MixedBlockNumberOfStoreys = floorDestination.MixedBlockFloorAreaRatio / floorSource.MixedBlockPlotRatio;

                    //update gfa
                    floorDestination.MixedBlockGFA = floorDestination.GFA = (float)newMixedBlockGFA;

                    //move stuff from default floor data
                    floorDestination.isCustomColour = floorSource.isCustomColour;
                    floorDestination.FloorColour = floorSource.FloorColour;
                    floorDestination.Use = floorSource.Use;
                    floorDestination.CustomLandUseID = floorSource.CustomLandUseID;
                    floorDestination.Name = floorSource.Name;
                    floorDestination.Height = floorSource.Height;
                    floorDestination.isNetFloorAreaLocked = floorSource.isNetFloorAreaLocked;
                    floorDestination.isNetFloorAreaPercentLocked = floorSource.isNetFloorAreaPercentLocked;
                    floorDestination.isNumberOfUnitsLocked = floorSource.isNumberOfUnitsLocked;
                    floorDestination.isUnitFloorAreaLocked = floorSource.isUnitFloorAreaLocked;

                    //change numbers based on default
                    if (floorSource.isDefaultNFAAbsolute)
                    {
                        //use default to compute net floor area fraction
                        floorDestination.NetFloorArea = Math.Min(floorSource.NetFloorArea, floorDestination.GFA);
                        // The share is computed from the capped net area.
                        floorDestination.NetFloorAreaPercent = floorDestination.GFA > 0 ? floorDestination.NetFloorArea / floorDestination.GFA : floorSource.NetFloorAreaPercent;
                    }
                    else
                    {
                        //use default to compute net floor area
                        floorDestination.NetFloorAreaPercent = floorSource.NetFloorAreaPercent;
                        floorDestination.NetFloorArea = floorDestination.NetFloorAreaPercent * floorDestination.GFA;
                    }

                    //change unit floor area based on default
                    if (floorSource.isDefaultNumberOfUnits)
                    {
                        //use default to compute number of units
                        floorDestination.NumberOfUnits = floorSource.NumberOfUnits;

                        //Compute unit floor area
                        if (floorSource.NumberOfUnits > 0)
                            floorDestination.UnitFloorArea = floorDestination.NetFloorArea / floorSource.NumberOfUnits;
                        else
                            floorDestination.UnitFloorArea = 0;
                    }
                    else
                    {
                        //use default to compute unit floor area
                        floorDestination.UnitFloorArea = floorSource.UnitFloorArea;

                        //Compute number of units
                        if (floorSource.UnitFloorArea > 0)
                            floorDestination.NumberOfUnits = floorDestination.NetFloorArea / floorDestination.UnitFloorArea;
                        else
                            floorDestination.NumberOfUnits = 0;
                    }

                    //Habitable rooms
                    floorDestination.HabitableFraction = floorSource.HabitableFraction;
                    if (floorSource.isDefaultHabitableRoomsNumber)
                    {
                        //use default to compute habitable rooms size
                        floorDestination.HabitableNumber = floorSource.HabitableNumber;
                        if (floorDestination.HabitableNumber * floorDestination.NumberOfUnits > 0)
                            floorDestination.HabitableSize = floorDestination.NetFloorArea / (floorDestination.HabitableNumber * floorDestination.NumberOfUnits);
                        else
                            floorDestination.HabitableSize = 0;
                    }
                    else
                    {
                        //use default to compute habitable rooms number
                        floorDestination.HabitableSize = floorSource.HabitableSize;
                        if (floorDestination.HabitableSize * floorDestination.NumberOfUnits > 0)
                            floorDestination.HabitableNumber = floorDestination.NetFloorArea / (floorDestination.HabitableSize * floorDestination.NumberOfUnits);
                        else
                            floorDestination.HabitableNumber = 0;
                    }

                    //live-work
                    if (floorSource.isLiveWorkEmploymentAreaLocked)
                        floorDestination.isLiveWorkEmploymentAreaLocked = true;
                    else
                    {
                        floorDestination.isLiveWorkEmploymentAreaLocked = false;
                        if (floorSource.isLiveWorkResidentialAreaLocked)
                            floorDestination.isLiveWorkResidentialAreaLocked = true;
                        else
                            floorDestination.isLiveWorkResidentialAreaLocked = false;
                    }

                    //Compute live work absolute area from percentage
                    if (floorSource.isDefaultLiveWorkResPercent || floorSource.isDefaultLiveWorkEmpPercent)
                    {
                        floorDestination.LiveWorkEmploymentFraction = floorSource.LiveWorkEmploymentFraction;
                        floorDestination.LiveWorkEmploymentArea = floorDestination.LiveWorkEmploymentFraction * floorDestination.NetFloorArea;
                        floorDestination.LiveWorkResidentialArea = floorDestination.NetFloorArea - floorDestination.LiveWorkEmploymentArea;
                    }

                    //Compute live work percentage from absolute area
                    if (floorSource.isDefaultLiveWorkResAbsolute) //Compute from residential area
                    {
                        floorDestination.LiveWorkResidentialArea = Math.Min(floorSource.LiveWorkResidentialArea, floorDestination.NetFloorArea);
                        floorDestination.LiveWorkEmploymentArea = floorDestination.NetFloorArea - floorDestination.LiveWorkResidentialArea;
                        // The employment fraction is taken against the source layer's net area.
                        // When the source has none, the source fraction is kept.
                        if (floorSource.NetFloorArea > 0)
                            floorDestination.LiveWorkEmploymentFraction = floorDestination.LiveWorkEmploymentArea / floorSource.NetFloorArea;
                        else
                            floorDestination.LiveWorkEmploymentFraction = floorSource.LiveWorkEmploymentFraction; //copy from the building
                    }

                    if (floorSource.isDefaultLiveWorkEmpAbsolute) //Compute from employment area
                    {
                        floorDestination.LiveWorkEmploymentArea = Math.Min(floorSource.LiveWorkEmploymentArea, floorDestination.NetFloorArea);
                        floorDestination.LiveWorkResidentialArea = floorDestination.NetFloorArea - floorDestination.LiveWorkEmploymentArea;
                        if (floorSource.NetFloorArea > 0)
                            floorDestination.LiveWorkEmploymentFraction = floorDestination.LiveWorkEmploymentArea / floorSource.NetFloorArea;
                        else
                            floorDestination.LiveWorkEmploymentFraction = floorSource.LiveWorkEmploymentFraction; //copy from the building
                    }

                    //move stuff from floor data
                    floorDestination.is24Hour = floorSource.is24Hour;
                    floorDestination.isActivityDefault = floorSource.isActivityDefault;
                    floorDestination.Opening1 = floorSource.Opening1;
                    floorDestination.Opening2 = floorSource.Opening2;
                    floorDestination.Closing1 = floorSource.Closing1;
                    floorDestination.Closing2 = floorSource.Closing2;

                    floorDestination.isOccupancyEstimated = floorSource.isOccupancyEstimated;
                    floorDestination.OccupancyNumber = floorSource.OccupancyNumber;
                    floorDestination.ConservationValue = floorSource.ConservationValue;

                    floorDestination.RetailType = floorSource.RetailType;
                    floorDestination.BusinessType = floorSource.BusinessType;
                    floorDestination.OtherD1Type = floorSource.OtherD1Type;
                    floorDestination.ResidentialType = floorSource.ResidentialType;
                    floorDestination.LeisureD2Type = floorSource.LeisureD2Type;
                    floorDestination.OtherSuiGenerisType = floorSource.OtherSuiGenerisType;

                    floorDestination.HealthDentists = floorSource.HealthDentists;
                    floorDestination.HealthDoctors = floorSource.HealthDoctors;
                    floorDestination.HealthNumberOfBeds = floorSource.HealthNumberOfBeds;
                    floorDestination.isHealthEmergencyDepartment = floorSource.isHealthEmergencyDepartment;

                    floorDestination.isSchool = floorSource.isSchool;
                    floorDestination.SchoolFromAge = floorSource.SchoolFromAge;
                    floorDestination.SchoolToAge = floorSource.SchoolToAge;
                    floorDestination.SchoolGroupsPerYear = floorSource.SchoolGroupsPerYear;
                    floorDestination.SchoolStudentsPerGroup = floorSource.SchoolStudentsPerGroup;
                    floorDestination.SchoolOtherStudentNumber = floorSource.SchoolOtherStudentNumber;

                    //copy floor data parking spaces
                    floorDestination.isParkingSpaceNumberSet = floorSource.isParkingSpaceNumberSet;
                    floorDestination.ParkingSpaceAverageArea = floorSource.ParkingSpaceAverageArea;
                    floorDestination.ParkingSpaceNumber = floorSource.ParkingSpaceNumber;

                    //Move notes
                    floorDestination.Notes = floorSource.Notes;

                    //copy embodied CO2 if necessary
                    floorDestination.ResourceEmbodiedCO2 = floorSource.ResourceEmbodiedCO2;
                    floorDestination.ResourceEmbodiedCO2Type = floorSource.ResourceEmbodiedCO2Type;
                    floorDestination.isResourceUseDefault = floorSource.isResourceUseDefault;
                    ResourceUseData.CopyResourceUseData(floorSource.ResourcePerArea, floorDestination.ResourcePerArea);
                    ResourceUseData.CopyResourceUseData(floorSource.ResourcePerPerson, floorDestination.ResourcePerPerson);
                    ResourceUseData.CopyResourceUseData(floorSource.ResourcePerUnit, floorDestination.ResourcePerUnit);
                    floorDestination.ResourceUseDuration = floorSource.ResourceUseDuration;
                    floorDestination.ResourceUseType = floorSource.ResourceUseType;
                    floorDestination.ResourceTotal = ResourceUseData.GetTotalResourceUse(defaults, toBlock, floorDestination);

                    //Copy environmental rating
                    DataStructures.Custom.CustomVariableData.Copy(floorSource.EnvironmentalRating, floorDestination.EnvironmentalRating);

                    //Copy ownership flags
                    DataStructures.Custom.CustomVariableData.Copy(floorSource.Ownership, floorDestination.Ownership);

                    //Copy custom variables in block data don't copy default custom variable ID's
                    DataStructures.Custom.CustomVariableDataCollection.Copy(floorSource.CustomVariables, floorDestination.CustomVariables);
                }
            }

            //copy open space land use types
            toBlock.OpenSpaceType = defaultBlock.OpenSpaceType;

            //copy map image to base flag
            toBlock.isMapImageOntoBase = defaultBlock.isMapImageOntoBase;

            //copy building height
            toBlock.isFixedBase = defaultBlock.isFixedBase;
            toBlock.FixedBaseLevel = defaultBlock.FixedBaseLevel;
            toBlock.isMaxHeight = defaultBlock.isMaxHeight;
            toBlock.MaxHeight = defaultBlock.MaxHeight;

            //Colors
            toBlock.isColorDefault = defaultBlock.isColorDefault;
            toBlock.CustomColor = defaultBlock.CustomColor;
            toBlock.isColorDefaultInterior = defaultBlock.isColorDefaultInterior;
            toBlock.CustomColorInterior = defaultBlock.CustomColorInterior;
            toBlock.isColorDefaultSetback = defaultBlock.isColorDefaultSetback;
            toBlock.CustomColorSetback = defaultBlock.CustomColorSetback;

            //copy output variables for citizens and parking in the open space land use
            toBlock.FloorDataBlock.OccupancyNumber = defaultBlock.FloorDataBlock.OccupancyNumber;
            toBlock.FloorDataBlock.isOccupancyEstimated = defaultBlock.FloorDataBlock.isOccupancyEstimated;
            toBlock.ParkingSpacesAdditional = defaultBlock.ParkingSpacesAdditional;

            //copy block appearence
            BlockAppearanceData.Copy(defaultBlock.BlockAppearance, toBlock.BlockAppearance);

            //copy custom variables of block in floor
            DataStructures.Custom.CustomData.CopyCustomParameters(defaultBlock.FloorDataBlock.CustomVariables, toBlock.FloorDataBlock.CustomVariables);

            if (defaultBlock.Type == BlockTypes.Building ||
                defaultBlock.Type == BlockTypes.PerimeterMixedUse)
                for (int floor = -defaultBlock.NumberOfBasements; floor < defaultBlock.NumberOfFloors; floor++)
                    DataStructures.Custom.CustomData.CopyCustomParameters(defaultBlock.GetIndexedFloorData(floor).CustomVariables, toBlock.GetIndexedFloorData(floor).CustomVariables);

            if (defaultBlock.Type == BlockTypes.Mixed)
                for (int mixedUseFloor = 0; mixedUseFloor < defaultBlock.MixedUseFloorData.Count; mixedUseFloor++)
                    DataStructures.Custom.CustomData.CopyCustomParameters(defaultBlock.MixedUseFloorData[mixedUseFloor].CustomVariables, toBlock.MixedUseFloorData[mixedUseFloor].CustomVariables);
        }

        /// <summary>
        /// Block outlines are equal
        /// </summary>
        /// <param name="Block1">First block to compare</param>
        /// <param name="Block2">Second block to compare</param>
        /// <returns>True if blocks are equal</returns>
        public static bool BlockNodesIDEqual(BlockData Block1, BlockData Block2)
        {
            if (Block1.BlockNodesID.Length != Block2.BlockNodesID.Length)
                return false;

            //loop through all points
            for (int Index1 = 0; Index1 <= Block1.BlockNodesID.Length - 1; Index1++)
                if (Block1.BlockNodesID[Index1] == Block2.BlockNodesID[0])
                {
                    int Index1Temp = Index1;
                    for (int Index2 = 0; Index2 <= Block2.BlockNodesID.Length - 1; Index2++)
                    {
                        if (Block1.BlockNodesID[Index1Temp] != Block2.BlockNodesID[Index2])
                            return false;
                        Index1Temp++;
                        if (Index1Temp == Block2.BlockNodesID.Length)
                            Index1Temp = 0;
                    }
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Retrieve block index from floors and subdivisions
        /// </summary>
        /// <param name="Index">Index of floor or subdivision</param>
        /// <returns>Floor or subdivision data</returns>
        public FloorData GetSubdivisionIndexedFloorData(int Index)
        {
            int i = 0;
            foreach (FloorData floorData in GetAllFloorsAndSubdivisions())
            {
                if (i == Index)
                    return floorData;
                i++;
            }
            return null;
        }

        /// <summary>
        /// Get floor index from indexed subdiv index, and also return subdiv index within floor if appropriate
        /// </summary>
        /// <param name="SubdivIndex">Subdiv index</param>
        /// <param name="FloorSubdivIndex">Index of subdiv within its floor</param>
        /// <returns>Floor index subdiv index is in</returns>
        public int GetFloorIndexFromSubdivisionIndex(int SubdivIndex, out int FloorSubdivIndex)
        {
            FloorData TempFloorData;
            int TempIndex = 0;
            FloorSubdivIndex = 0;

            //Loop through subdivisions
            for (int FloorIndex = -NumberOfBasements; FloorIndex <= NumberOfFloors - 1; FloorIndex++)
            {
                TempFloorData = GetIndexedFloorData(FloorIndex);
                if (TempFloorData.Subdivs.Count > 1 && Type == BlockTypes.Building)
                {
                    // Selection indices count each subdivision of a multi-subdivision building
                    // floor, and one slot per other floor, running from the deepest basement
                    // upward.
                    if (TempIndex + TempFloorData.Subdivs.Count > SubdivIndex)
                    {
                        FloorSubdivIndex = SubdivIndex - TempIndex;
                        return FloorIndex;
                    }
                    else
                        TempIndex += TempFloorData.Subdivs.Count;
                }
                else
                {
                    if (SubdivIndex == TempIndex)
                        return FloorIndex;
                    TempIndex++;
                }
            }
            // An index past the end selects the top floor.
            return NumberOfFloors - 1;
        }

        /// <summary>
        /// Get subdivision index from floor index + sub-floor subdivision index 
        /// </summary>
        /// <param name="FloorIndex">Floor index</param>
        /// <param name="SubdivIndex">Subdiv index</param>
        /// <returns>Subdiv index within subdivision list for whole floor</returns>
        public int GetSubdivisionIndexFromFloorIndex(int FloorIndex, int SubdivIndex)
        {
            FloorData TempFloorData;
            int TempIndex = 0;

            //Loop through subdivisions
            for (int i = -NumberOfBasements; i <= NumberOfFloors - 1; i++)
            {
                TempFloorData = GetIndexedFloorData(i);
                if (TempFloorData.Subdivs.Count > 1 && Type == BlockTypes.Building)
                {
                    if (i == FloorIndex)
                        return TempIndex + Math.Min(TempFloorData.Subdivs.Count - 1, Math.Max(0, SubdivIndex));
                    TempIndex += TempFloorData.Subdivs.Count;
                }
                else
                {
                    if (i == FloorIndex)
                        return TempIndex;
                    TempIndex++;
                }
            }
            // An index for a floor that is not found maps to the last slot.
            return TempIndex - 1;
        }

        /// <summary>
        /// Get name of selected floor
        /// </summary>
        /// <param name="FloorNamingSystem">Naming system for floors</param>
        public string GetSelectedFloorName(int FloorNamingSystem)
        {
            string floorName = "";
            if (Type == BlockTypes.Building || Type == BlockTypes.PerimeterTerraced)
            {
                if (SelectedFloorIndex < 0)
                    floorName = Strings.GetBasementStringFromIndex(-SelectedFloorIndex - 1);
                else
                    floorName = Strings.GetFloorStringFromIndex(SelectedFloorIndex, FloorNamingSystem);

                //Subdiv
                FloorData floorData = GetIndexedFloorData(SelectedFloorIndex);
                if (floorData.Subdivs.SubdivIDExists(SelectedSubdivID))
                    floorName += " [" + floorData.Subdivs.GetSubdivFromID(SelectedSubdivID).Data.Name + "]";
            }
            return floorName;
        }

        /// <summary>
        /// Get use type string
        /// </summary>
        /// <returns>Use type string</returns>
        public string GetUseTypeString()
        {
            switch (Type)
            {
                case BlockTypes.PerimeterTerraced:
                case BlockTypes.Detached:
                    return FloorData.UseTypeToString(FloorData.UseTypes.C3Residential);

                case BlockTypes.OpenSpace:
                    return OpenSpaceTypeToString(OpenSpaceType);

                case BlockTypes.Building:
                case BlockTypes.PerimeterMixedUse:
                    bool isCustomColour;
                    long CustomLandUseID;
                    bool isMixedUse;
                    FloorData.UseTypes UseType = GetUseType(out isCustomColour, out CustomLandUseID, out isMixedUse);
                    if (isMixedUse)
                        return "Mixed-Use";
                    else
                    {
                        if (CustomLandUsesLibraryData.Instance.GetLandUseFromID(CustomLandUseID) != null)
                            return CustomLandUsesLibraryData.Instance.GetLandUseFromID(CustomLandUseID).Name;
                        else
                            return FloorData.UseTypeToString(UseType);
                    }

                case BlockTypes.Mixed:
                    return "Mixed-Use Block";
            }
            return "";
        }

        /// <summary>
        /// Check if all floor uses are the same
        /// </summary>
        /// <param name="isCustomColour">Floor data custom colour flag overall</param>
        /// <param name="CustomLandUseID">Custom land use ID of the floors</param>
        /// <param name="isMixedUse">Floor data use differs</param>
        /// <returns>Use type of block</returns>
        public FloorData.UseTypes GetUseType(out bool isCustomColour, out long CustomLandUseID, out bool isMixedUse)
        {
            isCustomColour = false;
            isMixedUse = false;
            CustomLandUseID = -1;
            FloorData.UseTypes UseType = FloorData.UseTypes.A1Retail;
            bool isInit = false;

            if (Type == BlockTypes.Building ||
                Type == BlockTypes.PerimeterMixedUse)
            {
                foreach (FloorData tempFloorData in GetAllFloorsAndSubdivisions())
                {
                    if (!isInit)
                    {
                        CustomLandUseID = tempFloorData.CustomLandUseID;
                        UseType = tempFloorData.Use;
                        isInit = true;
                    }

                    // The first floor or subdivision sets the reference use. Any difference in use
                    // or custom land use reports the block as mixed use.
                    if (UseType != tempFloorData.Use || CustomLandUseID != tempFloorData.CustomLandUseID)
                    {
                        isMixedUse = true;
                        return FloorData.UseTypes.None;
                    }
                    if (tempFloorData.isCustomColour) //Change isCustomColor only if true
                        isCustomColour = true;
                }
            }
            if (isInit)
                return UseType;
            // A block with no floors to inspect is reported as mixed use with use None.
            isMixedUse = true;
            return FloorData.UseTypes.None;
        }

        /// <summary>
        /// Is this block just a dead end, i.e. if we remove the node with this ID
        /// then the block is removed too?
        /// </summary>
        /// <param name="NodeID">Node ID</param>
        /// <returns>True if a dead end, false otherwise</returns>
        private bool isDeadEnd(long NodeID)
        {
            for (int i = 0; i <= BlockNodesID.Length - 1; i++)
                if (BlockNodesID[i] == NodeID)
                {
                    // A node is a dead end when its neighbours in the node ring are the same node,
                    // so the route goes out and comes straight back.
                    if (i == 0)
                        return BlockNodesID[BlockNodesID.Length - 1] == BlockNodesID[1];
                    else if (i == BlockNodesID.Length - 1)
                        return BlockNodesID[BlockNodesID.Length - 2] == BlockNodesID[0];
                    return BlockNodesID[i - 1] == BlockNodesID[i + 1];
                }
            return false;
        }

        /// <summary>
        /// Get building base
        /// </summary>
        /// <returns>Building base</returns>
        public float MinHeight()
        {
            if (isFixedBase)
                return FixedBaseLevel;

            if (OutsideCornerPoints == null)
                return 0;

            if (OutsideCornerPoints.Length == 0)
                return 0;

            // Returns float.MaxValue if every corner is a dead end.
            float MinHeight = float.MaxValue;
            for (int i = 0; i <= OutsideCornerPoints.Length - 1; i++)
                if (!isDeadEnd(OutsideCornerPointsNodesID[i]))
                    MinHeight = Math.Min(MinHeight, OutsideCornerPoints[i].Z);
            return MinHeight;
        }

        /// <summary>
        /// Get the floor base height for a specific floor from the beginning, starting with FloorIndex = 0
        /// </summary>
        /// <param name="FloorIndex">Floor index</param>
        /// <returns>Building base</returns>
        public float FloorBaseHeight(int FloorIndex)
        {
            float BaseHeight = MinHeight();
            if (FloorIndex > 0)
                for (int i = 0; i <= Math.Min(Floors.Count - 1, FloorIndex - 1); i++)
                    BaseHeight += Floors[i].GetHeight();
            return BaseHeight;
        }

        /// <summary>
        /// Get the floor height for a specific floor
        /// </summary>
        /// <param name="FloorIndex">Floor index</param>
        /// <returns>Building base</returns>
        public float FloorHeight(int FloorIndex)
        {
            if (FloorIndex >= 0 && FloorIndex <= Floors.Count - 1)
                return Floors[FloorIndex].GetHeight();
            return 0;
        }

        /// <summary>
        /// Get the basement floor base height for a specific floor from the beginning, starting with BasementIndex = 0
        /// </summary>
        /// <param name="BasementIndex">Basement floor index</param>
        /// <returns>Building base</returns>
        public float BasementBaseHeight(int BasementIndex)
        {
            float BaseHeight = MinHeight();
            if (BasementIndex >= 0)
                for (int i = 0; i <= Math.Min(Basements.Count - 1, BasementIndex); i++)
                    BaseHeight -= Basements[i].GetHeight();
            return BaseHeight;
        }

        /// <summary>
        /// Get the basement floor height for a specific floor 
        /// </summary>
        /// <param name="BasementIndex">Basement floor index</param>
        /// <returns>Building base</returns>
        public float BasementHeight(int BasementIndex)
        {
            if (BasementIndex >= 0 && BasementIndex <= Basements.Count - 1)
                return Basements[BasementIndex].GetHeight();
            return 0;
        }

        /// <summary>
        /// Get floor top height from indexed floor 
        /// </summary>
        /// <param name="Index">Floor index</param>
        /// <returns>Height of floor top</returns>
        public float GetIndexedFloorTopHeight(int Index)
        {
            if (Index < 0)
                return BasementBaseHeight(-Index - 1) + BasementHeight(-Index - 1);
            return FloorBaseHeight(Index) + FloorHeight(Index);
        }

        /// <summary>
        /// Get floor base height from indexed floor 
        /// </summary>
        /// <param name="Index">Floor index</param>
        /// <returns>Height of floor base</returns>
        public float GetIndexedFloorBaseHeight(int Index)
        {
            if (Index < 0)
                return BasementBaseHeight(-Index - 1);
            else
                return FloorBaseHeight(Index);
        }

        /// <summary>
        /// Get floor index from indexed floor or subdiv index
        /// </summary>
        /// <param name="Index">Floor index</param>
        /// <returns>Data for floor or subdivision at that index</returns>
        public FloorData GetIndexedFloorData(int Index)
        {
            if (Index < 0)
                return Basements[-Index - 1];
            else
                return Floors[Index];
        }

        /// <summary>
        /// Height of building
        /// </summary>
        public float Height
        {
            get
            {
                // For building-type blocks this is the top of the highest floor. For other types
                // it is the fixed base level, or 0.
                if (Type == BlockTypes.Building ||
                    Type == BlockTypes.PerimeterTerraced ||
                    Type == BlockTypes.PerimeterMixedUse)
                    return FloorBaseHeight(NumberOfFloors - 1) + FloorHeight(NumberOfFloors - 1);
                else
                {
                    if (isFixedBase)
                        return FixedBaseLevel;
                    else
                        return 0;
                }
            }
        }

        #region Compute floor areas...

        /// <summary>
        /// Compute block area for this block
        /// </summary>
        /// <param name="RouteCollection">Route collection</param>
        /// <returns>Total area of block</returns>
        private float GetBlockArea(DataStructures.Routes.RouteCollectionData RouteCollection)
        {
            int Counter = 0;
            DataStructures.Routes.RouteData routeData = new DataStructures.Routes.RouteData();
            // The buffer allows two corner polygons plus 2 points per corner of each route, which
            // is the largest number AddCornerPoints can write.
            Vector3[] Points = new Vector3[2 * BlockNodesID.Length * (routeData.NumberOfCornerPolygons + 2)];
            Vector3[] untrimmedPoints;

            int i;
            for (i = 0; i < BlockNodesID.Length; i++)
            {
                routeData = RouteCollection.GetRouteFromID(blockRoutesID[i]);

                if (routeData != null)
                {
                    if (routeData.fromNodeID == BlockNodesID[i])
                    {
                        Counter = AddCornerPoints(routeData.CornerLeftFrom.CornerOutsidePoints, Points, Counter, true); //Foot point
                        Counter = AddCornerPoints(routeData.CornerLeftTo.CornerOutsidePoints, Points, Counter, false); //Foot point
                    }
                    else
                    {
                        Counter = AddCornerPoints(routeData.CornerRightTo.CornerOutsidePoints, Points, Counter, true); //Foot point
                        Counter = AddCornerPoints(routeData.CornerRightFrom.CornerOutsidePoints, Points, Counter, false); //Foot point
                    }
                }
            }

            untrimmedPoints = new Vector3[Counter];
            Array.Copy(Points, untrimmedPoints, Counter);

            // The area is taken from the pavement corners, so the result includes the footway out
            // to the pavement edge.
            return AreasVolumes.AreaXY(PavementCornerPoints); //using pavements instead of outside corner points so streets are taken into account
        }

        /// <summary>
        /// Work out various variables relating to block area and floor area
        /// </summary>
        /// <param name="RouteCollection">Route collection</param>
        /// <param name="NodeCollection">Node collection</param>
        public void RecomputeBasicVariables(DataStructures.Routes.RouteCollectionData RouteCollection, DataStructures.Nodes.NodeCollectionData NodeCollection)
        {
            Centroid = AreasVolumes.CentroidXY(OutsideCornerPoints);
            Orientation = AreasVolumes.ComputePrincipalAxisOrientation(OutsideCornerPoints, Centroid);
            BlockArea = GetBlockArea(RouteCollection);
            MaxFloorArea = 0;
            if (OutsideCornerPoints != null)
                MaxFloorArea = AreasVolumes.AreaXY(OutsideCornerPoints);
            FloorArea = MaxFloorArea;
            if (Type == BlockTypes.PerimeterMixedUse || Type == BlockTypes.PerimeterTerraced)
                FloorArea = (float)GetFloorAreaFromDepth(LeftDepths, RightDepths);

            // This sentinel stands in when no outline exists.
            MaxDepth = 100000;
            if (OutsideCornerPoints != null)
            {
                //Loop through corner points
                double MinX, MinY, MaxX, MaxY;
                MinX = MinY = double.MaxValue;
                MaxX = MaxY = double.MinValue;
                for (int i = 0; i <= OutsideCornerPoints.Length - 1; i++)
                {
                    MinX = Math.Min(OutsideCornerPoints[i].X, MinX);
                    MinY = Math.Min(OutsideCornerPoints[i].Y, MinY);
                    MaxX = Math.Max(OutsideCornerPoints[i].X, MaxX);
                    MaxY = Math.Max(OutsideCornerPoints[i].Y, MaxY);
                }
                // MaxDepth is half the shorter bounding-box side. Example: a 120 × 80 box gives
                // 40, the deepest setback before opposite sides meet.
                MaxDepth = (float)Math.Min(Math.Abs(MinX - MaxX), Math.Abs(MinY - MaxY)) / 2f;
            }
        }

        /// <summary>
        /// Iterate through sudbivs AND floors
        /// </summary>
        public System.Collections.Generic.IEnumerable<FloorData> GetAllFloorsAndSubdivisions()
        {
            if (Type == BlockTypes.Building ||
                Type == BlockTypes.PerimeterMixedUse)
                for (int i = -NumberOfBasements; i < NumberOfFloors; i++)
                {
                    FloorData TempFloorData = GetIndexedFloorData(i);
                    // A level with more than one subdivision is listed through its subdivisions
                    // and never as a whole floor. A single subdivision counts as the floor itself.
                    if (TempFloorData.Subdivs.Count > 1)
                    {
                        for (int j = 0; j < TempFloorData.Subdivs.Count; j++)
                            yield return TempFloorData.Subdivs[j].Data;
                    }
                    else
                        yield return TempFloorData;
                }
        }

        /// <summary>
        /// GFA, number of units and also population for this block and all floors depending the type 
        /// of block, and call appraisal subroutines to compute all other variables
        /// </summary>
        /// <param name="RouteCollection">Route collection</param>
        /// <param name="NodeCollection">Node collection</param>
        /// <param name="Defaults">Defaults data</param>
        /// <param name="UpdateBlocks">Update the other parts of surrounding blocks</param>
        public void RecomputeAllVariables(DataStructures.Routes.RouteCollectionData RouteCollection, DataStructures.Nodes.NodeCollectionData NodeCollection, DefaultsData Defaults, bool UpdateBlocks)
        {
            FloorData floorData;

            //Recompute the block area about which we need for all the subdivisions and floors
            RecomputeBasicVariables(RouteCollection, NodeCollection);

            //Set subdivision nodes according to perimeter
            SubdivNodesPerimeter.SetPerimeterNodesRoutesFromBlock(this, SubdivRoutesPerimeter);

            //Check if we are dealing with a built form
            if (Type == BlockTypes.OpenSpace)
                GFA = FloorArea;

            #region GFA and NumberOfUnits recomputing...
            
            if (Type == BlockTypes.PerimeterMixedUse)
            {
                if (isGFALocked || isFloorAreaRatioLocked)
                {
                    if (isFloorAreaRatioLocked)
                        GFA = FloorAreaRatio * BlockArea;

                    //Adjust number of floors to be appropriate if GFA is greater than floor area * levels
                    if ((NumberOfFloors + NumberOfBasements) * MaxFloorArea < GFA)
                        NumberOfFloors = (int)Math.Ceiling(GFA / MaxFloorArea - NumberOfBasements);

                    //Adjust block depth to equal GFA
                    bool isDepthAbsolute;
                    // The depth is then solved so that each level carries GFA / levels.
                    float Depth = GetDepthFromFloorArea(GFA / (NumberOfFloors + NumberOfBasements), LeftDepths, RightDepths, out isDepthAbsolute);
                    ChangeBlockDepth(Depth, isDepthAbsolute, RouteCollection);

                    //Set blocks repath outside etc
                    SetOutsideCornerPoints(RouteCollection);
                    SetInsideCornerPoints(RouteCollection, NodeCollection, UpdateBlocks);

                    //Changing to max depth changes everything, so redo all stuff
                    RecomputeBasicVariables(RouteCollection, NodeCollection);
                }

                // GFA is always rederived from the geometry afterwards, so a locked value is only
                // met to within the solver's tolerance.
                GFA = (NumberOfBasements + NumberOfFloors) * FloorArea;
                FloorAreaRatio = GFA / BlockArea;
            }

            if (Type == BlockTypes.Detached)
            {
                //Set residential density first
                if (isNumberOfUnitsLocked)
                    ResidentialDensity = NumberOfUnits / BlockArea;
                else
                    NumberOfUnits = ResidentialDensity * BlockArea;

                //Then other block variables
                if (!isGFALocked)
                    GFA = NumberOfUnits * UnitFloorArea;
                else if (NumberOfUnits > 0)
                    UnitFloorArea = GFA / NumberOfUnits;
                else
                    UnitFloorArea = 0;
                FloorAreaRatio = GFA / BlockArea;

                //Then habitable room count
                HabitableRoomsDensity = NumberOfUnits * HabitableRoomsNumber / BlockArea;
                if (NumberOfUnits * HabitableRoomsNumber > 0)
                    HabitableRoomsSize = GFA * HabitableRoomsFraction / (NumberOfUnits * HabitableRoomsNumber);
                else
                    HabitableRoomsSize = 0;
            }

            //Constructions of block inside surface
            if (Type == BlockTypes.OpenSpace ||  //Open space block
                Type == BlockTypes.Detached ||  //Sem-detached
                Type == BlockTypes.Mixed ||  //Mixed use
                Type == BlockTypes.PerimeterTerraced ||  //Perimeter block
                Type == BlockTypes.PerimeterMixedUse)
            {
                // The inside contours and basic areas are rebuilt before the roof polygon, because
                // the roof polygon uses both the inside contours and PerimeterLength.
                SetInsideCornerPoints(RouteCollection, NodeCollection, UpdateBlocks);
                RecomputeBasicVariables(RouteCollection, NodeCollection);
                ConstructRoofPolygon(); //recompute after resizing the block
            }

            // Terraced housing is sized along the frontage. House width times unit count equals
            // PerimeterLength, which ConstructRoofPolygon sets just above.
            if (Type == BlockTypes.PerimeterTerraced)
            {
                if (isNumberOfUnitsLocked)
                {
                    ResidentialDensity = NumberOfUnits / BlockArea;
                    if (NumberOfUnits > 0)
                        AverageHouseWidth = PerimeterLength / NumberOfUnits;
                }
                else if (isResidentialDensityLocked)
                {
                    NumberOfUnits = ResidentialDensity * BlockArea;
                    if (NumberOfUnits > 0)
                        AverageHouseWidth = PerimeterLength / NumberOfUnits;
                }
                else
                {
                    if (AverageHouseWidth > 0)
                    {
                        NumberOfUnits = PerimeterLength / AverageHouseWidth;
                        ResidentialDensity = (float)(NumberOfUnits / BlockArea);
                    }
                }

                GFA = (NumberOfBasements + NumberOfFloors) * FloorArea;
                FloorAreaRatio = GFA / BlockArea;

                //Then habitable room count
                HabitableRoomsDensity = NumberOfUnits * HabitableRoomsNumber / BlockArea;
                if (NumberOfUnits * HabitableRoomsNumber > 0)
                    HabitableRoomsSize = GFA * HabitableRoomsFraction / (NumberOfUnits * HabitableRoomsNumber);
                else
                    HabitableRoomsSize = 0;
            }
            else if (Type == BlockTypes.Mixed)
            {
                double PercentAvailable = 0;
                // Shares of the mixed block are accumulated here. PercentAvailable is only summed.
                for (int i = 0; i < MixedUseFloorData.Count; i++)
                {
                    if (!MixedUseFloorData[i].isLandUseNone) //Land use not "None"
                    {
                        //Recompute all relevant floor data variables
                        double newMixedBlockPercentage;
                        double newMixedBlockAreaAbsolute = MixedUseFloorData[i].MixedBlockAreaAbsolute;
                        double newMixedBlockFloorAreaRatio = MixedUseFloorData[i].MixedBlockFloorAreaRatio;
                        double newMixedBlockGFA = MixedUseFloorData[i].MixedBlockGFA;
                        double newMixedBlockPlotRatio = MixedUseFloorData[i].MixedBlockPlotRatio;
                        double newMixedBlockNumberOfStoreys = MixedUseFloorData[i].MixedBlockNumberOfStoreys;

                        //First compute remaining area and then fill
                        if (MixedUseFloorData[i].isMixedBlockAreaLocked && BlockArea > 0)
                            newMixedBlockPercentage = newMixedBlockAreaAbsolute / BlockArea;
                        else
                            newMixedBlockPercentage = MixedUseFloorData[i].MixedBlockPercentage;
                        PercentAvailable += newMixedBlockPercentage;
                        newMixedBlockAreaAbsolute = BlockArea * newMixedBlockPercentage;

                        //Then compute GFA
                        if (MixedUseFloorData[i].isMixedBlockGFALocked && newMixedBlockAreaAbsolute > 0)
                            newMixedBlockFloorAreaRatio = newMixedBlockGFA / newMixedBlockAreaAbsolute;
                        else
                            newMixedBlockGFA = newMixedBlockFloorAreaRatio * newMixedBlockAreaAbsolute;

                        //Finally number of storeys
                        if (newMixedBlockPlotRatio > 0)
                            newMixedBlockNumberOfStoreys = newMixedBlockFloorAreaRatio / newMixedBlockPlotRatio;

                        //Save back
                        MixedUseFloorData[i].GFA = (float)newMixedBlockGFA;
                        MixedUseFloorData[i].MixedBlockPercentage = newMixedBlockPercentage;
                        MixedUseFloorData[i].MixedBlockAreaAbsolute = newMixedBlockAreaAbsolute;
                        MixedUseFloorData[i].MixedBlockFloorAreaRatio = newMixedBlockFloorAreaRatio;
                        MixedUseFloorData[i].MixedBlockGFA = newMixedBlockGFA;
                        MixedUseFloorData[i].MixedBlockPlotRatio = newMixedBlockPlotRatio;
                        MixedUseFloorData[i].MixedBlockNumberOfStoreys = newMixedBlockNumberOfStoreys;
                    }
                }

                //Recompute all variables of mixed use floor data
                for (int i = 0; i < MixedUseFloorData.Count; i++)
                    if (!MixedUseFloorData[i].isLandUseNone) //Land use not "None"
                        RecomputeAllVariables(MixedUseFloorData[i], MixedUseFloorData[i].GetEstimatedOccupancy(Defaults), false);
            }
            #endregion

            if (Type == BlockTypes.Building ||  //Individual building type
                Type == BlockTypes.PerimeterMixedUse)
            {
                for (int floorIndex = -NumberOfBasements; floorIndex < NumberOfFloors; floorIndex++)
                {
                    floorData = GetIndexedFloorData(floorIndex);
                    // Every level of a building takes the block's footprint. Subdivisions use
                    // their own roof polygon areas instead.
                    floorData.floorArea = FloorArea;
                    for (int i = 0; i < floorData.Subdivs.Count; i++) //Recompute subdivs if any
                        floorData.Subdivs[i].Data.floorArea = AreasVolumes.AreaXY(floorData.Subdivs[i].RoofPolygon);
                    // Levels without subdivision nodes yet get the perimeter as their single
                    // subdivision.
                    if (floorData.SubdivNodesAll.Count == 0)
                        floorData.SetSubdivisions(SubdivNodesPerimeter); //First time around
                }

                //Recompute all
                double NFA;
                // GetGFA also creates a default mixed-use layer on any level that lacks one, so it
                // must run before the per-floor recompute below.
                GFA = (float)GetGFA(out NFA);
                Stats.statsNFA = NFA;

                //Set blocks repath outside etc
                if (Type == BlockTypes.Building)
                {
                    SetInsideCornerPoints(RouteCollection, NodeCollection, UpdateBlocks);
                    ConstructRoofPolygon();
                }

                //Then recompute all variables, including setbacks for conservation value etc
                foreach (FloorData tempFloorData in GetAllFloorsAndSubdivisions())
                    RecomputeAllVariables(tempFloorData, tempFloorData.GetEstimatedOccupancy(Defaults));
            }

            //Recompute intensity measures
            if (NumberOfUnits > 0)
                UnitFloorArea = GFA / NumberOfUnits;
            // Plot size is the reciprocal of density. Example: 0.004 units per m² give 250 m².
            if (ResidentialDensity > 0)
                PlotSize = 1 / ResidentialDensity;

            //Always recompute population from FloorDataBlock
            FloorDataBlock.GFA = GFA; //used just to compute resourse use
            FloorDataBlock.NetFloorAreaPercent = 1; //used just to compute resourse use
            FloorDataBlock.NumberOfUnits = NumberOfUnits; //used just to compute resourse use
            RecomputeAllVariables(FloorDataBlock, Defaults.GetEstimatedPopulationODP(this));
        }

        /// <summary>
        /// Recompute all floor variables except environmental factors that pollute the global namespace
        /// </summary>
        /// <param name="aFloorData">Floor data structure</param>
        /// <param name="EstimatedOccupancy">Estimated occupancy of the floor</param>
        public void RecomputeAllVariables(FloorData aFloorData, double EstimatedOccupancy)
        {
            RecomputeAllVariables(aFloorData, EstimatedOccupancy, true);
        }

        /// <summary>
        /// Recompute all floor variables except environmental factors that pollute the global namespace
        /// </summary>
        /// <param name="aFloorData">Floor data structure</param>
        /// <param name="EstimatedOccupancy">Estimated occupancy of the floor</param>
        /// <param name="isKeepNumberOfUnitsConstByDefault">True if number of units remained constant compared to the default unless explicitly changed</param>
        public void RecomputeAllVariables(FloorData aFloorData, double EstimatedOccupancy, bool isKeepNumberOfUnitsConstByDefault)
        {
            // A floor that has mixed-use layers is the sum of those layers. Its own unit count,
            // net area and live-work areas are reset and then accumulated.
            if (aFloorData.mixedUseFloors.Count > 0)
            {
                //Recompute all variables of mixed use floor data
                aFloorData.NumberOfUnits = 0;
                aFloorData.NetFloorArea = 0;
                aFloorData.LiveWorkEmploymentArea = 0;
                aFloorData.LiveWorkResidentialArea = 0;
                for (int i = 0; i < aFloorData.mixedUseFloors.Count; i++)
                {
                    //Recompute anything we can and add relevant values to this floor
                    RecomputeAllVariables(aFloorData.mixedUseFloors[i], EstimatedOccupancy, isKeepNumberOfUnitsConstByDefault);
                    aFloorData.NumberOfUnits += aFloorData.mixedUseFloors[i].NumberOfUnits;
                    aFloorData.NetFloorArea += aFloorData.mixedUseFloors[i].NetFloorArea;
                    aFloorData.LiveWorkEmploymentArea += aFloorData.mixedUseFloors[i].LiveWorkEmploymentArea;
                    aFloorData.LiveWorkResidentialArea += aFloorData.mixedUseFloors[i].LiveWorkResidentialArea;
                    // HabitableSize is added to and never reset here, so it holds a running sum
                    // rather than an average.
                    aFloorData.HabitableSize += aFloorData.mixedUseFloors[i].HabitableSize; //This is summed over all floors for total!
                }
                if (aFloorData.NumberOfUnits > 0)
                    aFloorData.UnitFloorArea = aFloorData.NetFloorArea / aFloorData.NumberOfUnits;
            }
            else
            {
                //Change net floor area and unit floor area
                if (aFloorData.GFA > 0) //divide by zero!
                {
                    // With no locks, net floor area follows GFA. The flag then chooses whether the
                    // unit count or the unit size stays fixed.
                    if(!aFloorData.isNetFloorAreaLocked && !aFloorData.isNetFloorAreaPercentLocked && !aFloorData.isNumberOfUnitsLocked && !aFloorData.isUnitFloorAreaLocked)
                    {
                        if (isKeepNumberOfUnitsConstByDefault)
                        {
                            //Keep number of units const by default
                            aFloorData.NetFloorArea = aFloorData.GFA * aFloorData.NetFloorAreaPercent;
                            if (aFloorData.NumberOfUnits > 0)
                                aFloorData.UnitFloorArea = aFloorData.NetFloorArea / aFloorData.NumberOfUnits;
                            else
                                aFloorData.UnitFloorArea = 0;
                        }
                        //Keep unit floor area const
                        else
                        {
                            aFloorData.NetFloorArea = aFloorData.GFA * aFloorData.NetFloorAreaPercent;
                            if (aFloorData.UnitFloorArea > 0)
                                aFloorData.NumberOfUnits = aFloorData.NetFloorArea / aFloorData.UnitFloorArea;
                            else
                                aFloorData.NumberOfUnits = 0;
                        }
                    }

                    //Use net floor area
                    if (aFloorData.isNetFloorAreaLocked)
                    {
                        // A locked net area is capped at GFA, and the share is derived from it.
                        // Example: 900 of 1000 m² gives 0.9.
                        aFloorData.NetFloorArea = Math.Min(aFloorData.NetFloorArea, aFloorData.GFA);
                        aFloorData.NetFloorAreaPercent = aFloorData.NetFloorArea / aFloorData.GFA;

                        if (!aFloorData.isUnitFloorAreaLocked)
                            aFloorData.UnitFloorArea = aFloorData.NumberOfUnits > 0 ?  aFloorData.NetFloorArea / aFloorData .NumberOfUnits : 0;
                    }

                    if (aFloorData.isNetFloorAreaPercentLocked)
                    {
                        aFloorData.NetFloorArea = (aFloorData.GFA * aFloorData.NetFloorAreaPercent);
                        if (!aFloorData.isUnitFloorAreaLocked)
                            aFloorData.UnitFloorArea = aFloorData.NumberOfUnits > 0 ? aFloorData.NetFloorArea / aFloorData.NumberOfUnits : 0;
                    }

                    if (aFloorData.isNumberOfUnitsLocked)
                    {
                        aFloorData.NetFloorArea = (aFloorData.GFA * aFloorData.NetFloorAreaPercent);
                        if (!aFloorData.isUnitFloorAreaLocked)
                            aFloorData.UnitFloorArea = aFloorData.NumberOfUnits > 0 ? aFloorData.NetFloorArea / aFloorData.NumberOfUnits : 0;
                    }

                    // A locked unit size is checked last, so it wins: the unit count is recomputed
                    // from the net area.
                    if (aFloorData.isUnitFloorAreaLocked)
                    {
                        aFloorData.NetFloorArea = aFloorData.GFA * aFloorData.NetFloorAreaPercent;
                        aFloorData.NumberOfUnits = aFloorData.UnitFloorArea > 0 ? aFloorData.NetFloorArea / aFloorData.UnitFloorArea  : 0;
                    }                    
                }
                else
                {
                    aFloorData.NetFloorArea = 0;
                    aFloorData.UnitFloorArea = 0;
                }

                // Locked employment space takes priority over locked residential space. Either one
                // is capped at the net area, and the remainder goes to the other use.
                if (aFloorData.isLiveWorkEmploymentAreaLocked)
                {
                    aFloorData.LiveWorkEmploymentArea = Math.Min(aFloorData.NetFloorArea, aFloorData.LiveWorkEmploymentArea);
                    if (aFloorData.NetFloorArea > 0)
                        aFloorData.LiveWorkEmploymentFraction = aFloorData.LiveWorkEmploymentArea / aFloorData.NetFloorArea;
                    aFloorData.LiveWorkResidentialArea = aFloorData.NetFloorArea - aFloorData.LiveWorkEmploymentArea;
                }
                else if (aFloorData.isLiveWorkResidentialAreaLocked)
                {
                    aFloorData.LiveWorkResidentialArea = Math.Min(aFloorData.NetFloorArea, aFloorData.LiveWorkResidentialArea);
                    if (aFloorData.NetFloorArea > 0)
                        aFloorData.LiveWorkEmploymentFraction = 1 - aFloorData.LiveWorkResidentialArea / aFloorData.NetFloorArea;
                    aFloorData.LiveWorkEmploymentArea = aFloorData.NetFloorArea - aFloorData.LiveWorkResidentialArea;
                }
                else
                {
                    // An unlocked fraction is clamped to [0,1] before it splits the net area.
                    aFloorData.LiveWorkEmploymentFraction = Math.Max(0, Math.Min(1, aFloorData.LiveWorkEmploymentFraction));
                    aFloorData.LiveWorkEmploymentArea = aFloorData.LiveWorkEmploymentFraction * aFloorData.NetFloorArea;
                    aFloorData.LiveWorkResidentialArea = (1 - aFloorData.LiveWorkEmploymentFraction) * aFloorData.NetFloorArea;
                }                

                //Recompute habitable size if needed
                if (aFloorData.NumberOfUnits * aFloorData.HabitableNumber > 0)
                {
                    // Live-work floors spread habitable rooms over only their residential part.
                    if (aFloorData.isCustomLandUse || aFloorData.Use != FloorData.UseTypes.LiveWork)
                        aFloorData.HabitableSize = aFloorData.NetFloorArea * aFloorData.HabitableFraction / (aFloorData.NumberOfUnits * aFloorData.HabitableNumber);
                    else
                        aFloorData.HabitableSize = aFloorData.LiveWorkResidentialArea * aFloorData.HabitableFraction / (aFloorData.NumberOfUnits * aFloorData.HabitableNumber);
                }

                //Resouse use stuff
                ResourceUseData.UpdateFloorResourceUse(aFloorData, aFloorData.GetResourceUseData(), EstimatedOccupancy);
            }
        }

        #region Gross and net floor area breakdown functions...

        /// <summary>
        /// This function returns the GFA accounting for mixed use floor layers and subdivisions
        /// </summary>
        /// <param name="NFA">Net floor area of entire block</param>
        /// <returns>GFA</returns>
        public double GetGFA(out double NFA)
        {
            double RetailGFA, RetailNFA, ResGFA, ResNFA, B1GFA, B1NFA;
            return GetGFA(out NFA, out RetailGFA, out RetailNFA, out ResGFA, out ResNFA, out B1GFA, out B1NFA);
        }

        /// <summary>
        /// This function returns the GFA accounting for mixed use floor layers and subdivisions
        /// </summary>
        /// <param name="NFA">Net floor area of entire block</param>
        /// <param name="RetailGFA">GFA for retail floors</param>
        /// <param name="RetailNFA">NFA for retail floors</param>
        /// <param name="ResGFA">GFA for residential floors</param>
        /// <param name="ResNFA">NFA for residential floors</param>
        /// <param name="B1GFA">GFA for B1 floors</param>
        /// <param name="B1NFA">NFA for B1 floors</param>
        /// <returns>GFA</returns>
        public double GetGFA(out double NFA, out double RetailGFA, out double RetailNFA, out double ResGFA, out double ResNFA, out double B1GFA, out double B1NFA)
        {
            double TempGFA = 0;
            NFA = RetailGFA = RetailNFA = ResGFA = ResNFA = B1GFA = B1NFA = 0;

            if (Type == BlockTypes.Building ||
                Type == BlockTypes.PerimeterMixedUse ||
                Type == BlockTypes.PerimeterTerraced)
            {
                if (Type == BlockTypes.PerimeterTerraced)
                {
                    // Terraced blocks count the whole floor area on every level as residential GFA
                    // and NFA.
                    ResGFA += (NumberOfBasements + NumberOfFloors) * FloorArea;
                    ResNFA += (NumberOfBasements + NumberOfFloors) * FloorArea;
                    NFA += (NumberOfBasements + NumberOfFloors) * FloorArea;
                    TempGFA += (NumberOfBasements + NumberOfFloors) * FloorArea;
                }
                else
                {
                    //Perimeter mixed use and building
                    foreach (FloorData tempFloorData in GetAllFloorsAndSubdivisions())
                    {
                        // The first call creates a layer that copies the floor, so every level
                        // always has at least one mixed-use layer to sum.
                        if (tempFloorData.mixedUseFloors.Count == 0) //Create mixed use floor if doesn't exist from floor data
                        {
                            FloorData newFloorData = new FloorData();
                            FloorData.CopyFloorData(tempFloorData, newFloorData);
                            tempFloorData.mixedUseFloors.Add(newFloorData);
                        }

                        tempFloorData.GFA = 0; //Accumulator for all mixed use floors
                        foreach (FloorData mixedFloorData in tempFloorData.mixedUseFloors)
                        {
                            // A locked absolute layer GFA sets its share of the level's floor area;
                            // otherwise the GFA follows the share. Example: a share of 0.4 on a
                            // 500 m² floor gives 200 m².
                            if (mixedFloorData.isMixedFloorGFAAbsoluteLocked && tempFloorData.floorArea > 0)
                                mixedFloorData.mixedFloorGFAFraction = mixedFloorData.GFA / tempFloorData.floorArea;
                            else
                                mixedFloorData.GFA = (float)(tempFloorData.floorArea * mixedFloorData.mixedFloorGFAFraction);

                            //Add relevant amounts of GFA for each use at this level
                            tempFloorData.GFA += mixedFloorData.GFA;
                            if (!mixedFloorData.isLandUseNone) //land use not none
                            {
                                // Layers with land use "None" still add to the floor's GFA but not
                                // to the block totals.
                                TempGFA += mixedFloorData.GFA;
                                NFA += mixedFloorData.NetFloorArea;
                            }
                            if (mixedFloorData.isResidential)
                            {
                                ResGFA += mixedFloorData.GFA;
                                ResNFA += mixedFloorData.NetFloorArea;
                            }
                            else if(mixedFloorData.isRetail)
                            {
                                RetailGFA += mixedFloorData.GFA;
                                RetailNFA += mixedFloorData.NetFloorArea;
                            }
                            else if(mixedFloorData.isB1)
                            {
                                B1GFA += mixedFloorData.GFA;
                                B1NFA += mixedFloorData.NetFloorArea;
                            }

                            tempFloorData.Stats.statsGFA = tempFloorData.GFA;
                            tempFloorData.Stats.statsNFA = tempFloorData.NetFloorArea;
                            mixedFloorData.Stats.statsGFA = mixedFloorData.GFA;
                            mixedFloorData.Stats.statsNFA = mixedFloorData.NetFloorArea;
                        }
                    }
                }
            }
            else if (Type == BlockTypes.Detached ||
                     Type == BlockTypes.OpenSpace)
            {
                //Not mixed use but do it anyway
                TempGFA += GFA;
                // Detached and open-space blocks treat all GFA as net.
                NFA += GFA;
                if (Type == BlockTypes.Detached)
                {
                    ResGFA += GFA;
                    ResNFA += NFA;
                }
            }
            else if (Type == BlockTypes.Mixed) //Always a mixed use block
            {
                TempGFA = 0;
                NFA = RetailGFA = RetailNFA = ResGFA = ResNFA = B1GFA = B1NFA = 0;

                for (int i = 0; i <= MixedUseFloorData.Count - 1; i++)
                {
                    if (!MixedUseFloorData[i].isLandUseNone)//Land use not "None"
                    {
                        TempGFA += MixedUseFloorData[i].GFA;
                        NFA += MixedUseFloorData[i].NetFloorArea;
                        if (MixedUseFloorData[i].isResidential)
                        {
                            ResGFA += MixedUseFloorData[i].GFA;
                            ResNFA += MixedUseFloorData[i].NetFloorArea;
                        }

                        if (MixedUseFloorData[i].isRetail)
                        {
                            RetailGFA += MixedUseFloorData[i].GFA;
                            RetailNFA += MixedUseFloorData[i].NetFloorArea;
                        }
                        if (MixedUseFloorData[i].isB1)
                        {
                            B1GFA += MixedUseFloorData[i].GFA;
                            B1NFA += MixedUseFloorData[i].NetFloorArea;
                        }    
                    }                   
                }
            }
            return TempGFA;
        }

        #endregion

        #region Other floor data accessor functions...

        /// <summary>
        /// Compute embodied CO2 for all floors including mixed use and block data
        /// </summary>
        /// <param name="Defaults">Defaults data structure</param>
        /// <returns>Embodied CO2 value</returns>
        public double GetEmbodiedCO2(DefaultsData Defaults)
        {
            double aEmbodiedCO2 = 0;

            //Recompile floorarea stuff
            if (Type == BlockTypes.PerimeterMixedUse)
                GFA = (NumberOfBasements + NumberOfFloors) * FloorArea;
            else if (Type == BlockTypes.OpenSpace)
                GFA = FloorArea;
            else if (Type == BlockTypes.Mixed)
                for (int i = 0; i < MixedUseFloorData.Count; i++)
                {
                    if (MixedUseFloorData[i].isResourceUseDefault)
                        aEmbodiedCO2 += Defaults.GetDefaultFloorUse(MixedUseFloorData[i]).GetEmbodiedCO2(MixedUseFloorData[i].GFA, MixedUseFloorData[i].NumberOfUnits);
                    else
                        aEmbodiedCO2 += MixedUseFloorData[i].GetEmbodiedCO2();
                }

            //Compute from floor data
            if (Type == BlockTypes.Detached ||
                Type == BlockTypes.OpenSpace ||
                Type == BlockTypes.PerimeterTerraced)
            {
                if (FloorDataBlock.isResourceUseDefault)
                    aEmbodiedCO2 += Defaults.GetDefaultBlockFloorUse(Type).GetEmbodiedCO2(GFA, NumberOfUnits);
                else
                    aEmbodiedCO2 += FloorDataBlock.GetEmbodiedCO2(GFA, NumberOfUnits);
            }
            else if (Type == BlockTypes.PerimeterMixedUse || Type == BlockTypes.Building)
            {
                foreach (FloorData tempFloorData in GetAllFloorsAndSubdivisions())
                    foreach (FloorData mixedFloorData in tempFloorData.mixedUseFloors)
                    {
                        if (mixedFloorData.isResourceUseDefault)
                            aEmbodiedCO2 += Defaults.GetDefaultFloorUse(mixedFloorData).GetEmbodiedCO2(mixedFloorData.GFA, mixedFloorData.NumberOfUnits);
                        else
                            aEmbodiedCO2 += mixedFloorData.GetEmbodiedCO2();
                    }
            }

            return aEmbodiedCO2;
        }

        /// <summary>
        /// This function returns the number of units for the floor (only residential)
        /// </summary>
        /// <param name="NumberOfResUnits">Total number of residential units</param>
        /// <returns>Number of units</returns>
        public double GetNumberOfUnits(out double NumberOfResUnits)
        {
            double TempNumberOfUnits = 0;
            NumberOfResUnits = 0;

            if (Type == BlockTypes.Building ||
                Type == BlockTypes.PerimeterMixedUse)
            {
                foreach (FloorData tempFloorData in GetAllFloorsAndSubdivisions())
                    foreach (FloorData mixedFloorData in tempFloorData.mixedUseFloors)
                    {
                        TempNumberOfUnits += mixedFloorData.NumberOfUnits;
                        // Live-work units count as residential here, as in the population totals.
                        if (mixedFloorData.isResidential || mixedFloorData.Use == FloorData.UseTypes.LiveWork)
                            NumberOfResUnits += mixedFloorData.NumberOfUnits;
                    }
            }
            else if (Type == BlockTypes.Detached ||
                     Type == BlockTypes.PerimeterTerraced)
            {
                TempNumberOfUnits += NumberOfUnits;
                NumberOfResUnits += NumberOfUnits;
            }
            else if (Type == BlockTypes.Mixed)
            {
                TempNumberOfUnits = 0;
                NumberOfResUnits = 0;
                for (int i = 0; i <= MixedUseFloorData.Count - 1; i++)
                {
                    if (!MixedUseFloorData[i].isLandUseNone)//Land use not "None"
                    {
                        TempNumberOfUnits += MixedUseFloorData[i].NumberOfUnits;
                        if (MixedUseFloorData[i].isResidential)
                            NumberOfResUnits += MixedUseFloorData[i].NumberOfUnits;
                    }    
                }
            }
            return TempNumberOfUnits;
        }

        /// <summary>
        /// Get parking spaces for this block from the floors and mixed level sfloors
        /// </summary>
        /// <param name="defaults">Default data</param>
        /// <returns>Parking spaces</returns>
        public double GetNumberOfParkingSpaces(DataStructures.DefaultsData defaults)
        {
            double paces = 0;

            if (Type == BlockTypes.Building ||
                Type == BlockTypes.PerimeterMixedUse)
            {
                foreach (FloorData tempFloorData in GetAllFloorsAndSubdivisions())
                    foreach (FloorData mixedFloorData in tempFloorData.mixedUseFloors)
                    {
                        if (!mixedFloorData.isLandUseNone && mixedFloorData.Movement.isIncludeVehicleParking)
                            paces += mixedFloorData.GetCarParkSpaces(this, defaults);
                    }
            }
            else if (Type == BlockTypes.OpenSpace && OpenSpaceType == OpenSpaceTypes.CarPark)
                paces += FloorDataBlock.GetCarParkSpaces(true, this ,defaults);
            else if (Type == BlockTypes.Detached ||
                     Type == BlockTypes.PerimeterTerraced)
            {
                // These block types only contribute the extra spaces entered by hand.
                paces += ParkingSpacesAdditional;
            }
            else if (Type == BlockTypes.Mixed)
            {
                paces = 0;
                for (int i = 0; i <= MixedUseFloorData.Count - 1; i++)
                    if (!MixedUseFloorData[i].isLandUseNone)//Land use not "None"
                        paces += MixedUseFloorData[i].GetCarParkSpaces(this, defaults);
            }
            return paces;
        }

        /// <summary>
        /// This function returns the number of habitable rooms for the floor (only residential)
        /// </summary>
        /// <returns>Number of habitable rooms</returns>
        public double GetNumberOfHabitableRooms()
        {
            double TempNumberOfHabitableRooms = 0;

            if (Type == BlockTypes.Building ||
                Type == BlockTypes.PerimeterMixedUse)
            {
                foreach (FloorData tempFloorData in GetAllFloorsAndSubdivisions())
                    foreach (FloorData mixedFloorData in tempFloorData.mixedUseFloors)
                        if (!mixedFloorData.isLandUseNone && mixedFloorData.isResidential && mixedFloorData.NumberOfUnits > 0) //Compute at this level
                            TempNumberOfHabitableRooms += mixedFloorData.NumberOfUnits * mixedFloorData.HabitableNumber;
            }
            else if (Type == BlockTypes.Detached ||
                     Type == BlockTypes.PerimeterTerraced)
            {
                TempNumberOfHabitableRooms += NumberOfUnits * HabitableRoomsNumber;
            }
            else if (Type == BlockTypes.Mixed)
            {
                TempNumberOfHabitableRooms = 0;
                for (int i = 0; i <= MixedUseFloorData.Count - 1; i++)
                    if (!MixedUseFloorData[i].isLandUseNone &&//Land use not "None" 
                         MixedUseFloorData[i].isResidential && MixedUseFloorData[i].NumberOfUnits > 0)
                    TempNumberOfHabitableRooms += MixedUseFloorData[i].NumberOfUnits * MixedUseFloorData[i].HabitableNumber;
            }
            return TempNumberOfHabitableRooms;
        }

        /// <summary>
        /// This function returns the number of jobs for the floor (only non-residential full-time)
        /// </summary>
        /// <param name="Defaults">Parameters from defaults file</param>
        /// <param name="ResPopulation">Residential occupancy within the floor</param>
        /// <returns>Number of residents for floor</returns>
        public double GetPopulation(DefaultsData Defaults, out double ResPopulation)
        {
            double PopulationDensity = 0;
            double Population;
            ResPopulation = 0;

            if (Type == BlockTypes.Building ||
                Type == BlockTypes.PerimeterMixedUse)
            {
                foreach (FloorData tempFloorData in GetAllFloorsAndSubdivisions())
                    foreach (FloorData mixedFloorData in tempFloorData.mixedUseFloors)
                    {
                        if (!mixedFloorData.isLandUseNone) //Land use not "None"
                        {
                            //Occupancy is computed above
                            if (mixedFloorData.isOccupancyEstimated)
                                Population = mixedFloorData.GetEstimatedOccupancy(Defaults);
                            else
                                Population = mixedFloorData.OccupancyNumber;
                            PopulationDensity += Population;
                            if (mixedFloorData.isResidential || mixedFloorData.Use == FloorData.UseTypes.LiveWork)
                                ResPopulation += Population;
                        }
                    }
            }
            else if (Type == BlockTypes.Detached ||
                     Type == BlockTypes.PerimeterTerraced ||
                     Type == BlockTypes.OpenSpace)
            {
                //Occupancy is computed above
                if (FloorDataBlock.isOccupancyEstimated)
                    Population = Defaults.GetEstimatedPopulationODP(this);
                else
                    Population = FloorDataBlock.OccupancyNumber;

                PopulationDensity += Population;
                if (Type == BlockTypes.Detached ||
                    Type == BlockTypes.PerimeterTerraced)
                    ResPopulation += Population;
            }
            else if (Type == BlockTypes.Mixed)
            {
                //Occupancy is computed above
                foreach (FloorData tempMixedUseFloorData in MixedUseFloorData)
                    if (!tempMixedUseFloorData.isLandUseNone) //Land use not "None"
                    {
                        if (tempMixedUseFloorData.isOccupancyEstimated)
                            Population = tempMixedUseFloorData.GetEstimatedOccupancy(Defaults);
                        else
                            Population = tempMixedUseFloorData.OccupancyNumber;
                        PopulationDensity += Population;
                        if (tempMixedUseFloorData.isResidential || tempMixedUseFloorData.Use == FloorData.UseTypes.LiveWork)
                            ResPopulation += Population;
                    }
            }
            return PopulationDensity;
        }

        /// <summary>
        /// This function returns the resource use for the building or floor (includes all mixed use and subdivs)
        /// </summary>
        /// <param name="Defaults">Parameters from defaults file</param>
        /// <param name="ResTotalResourceUse">Total resource use for residential and live work types</param>
        /// <param name="BusinessTotalResourceUse">Total resource use for business land use floors</param>
        /// <returns>Resource use</returns>
        public ResourceUseData GetTotalResourceUse(DefaultsData Defaults, out ResourceUseData ResTotalResourceUse, out ResourceUseData BusinessTotalResourceUse)
        {
            ResourceUseData TempResourceUse = new ResourceUseData(ResourceUseData.ResourceUseDataType.Total);
            ResTotalResourceUse = new ResourceUseData(ResourceUseData.ResourceUseDataType.Total);
            BusinessTotalResourceUse = new ResourceUseData(ResourceUseData.ResourceUseDataType.Total);

            if (Type == BlockTypes.Building ||
                Type == BlockTypes.PerimeterMixedUse)
            {
                foreach (FloorData tempFloorData in GetAllFloorsAndSubdivisions())
                    foreach (FloorData mixedFloorData in tempFloorData.mixedUseFloors)
                        if (!mixedFloorData.isLandUseNone) //Land use not "None"
                        {
                            ResourceUseData.UpdateFloorResourceUse(mixedFloorData, mixedFloorData.GetEstimatedOccupancy(Defaults));
                            TempResourceUse.Add(ResourceUseData.GetTotalResourceUse(Defaults, this, mixedFloorData));

                            //Add to res and business
                            if (mixedFloorData.isResidential)
                                ResTotalResourceUse.Add(ResourceUseData.GetTotalResourceUse(Defaults, this, mixedFloorData));
                            if (mixedFloorData.isBusiness)
                                BusinessTotalResourceUse.Add(ResourceUseData.GetTotalResourceUse(Defaults, this, mixedFloorData));
                        }
            }
            else if (Type == BlockTypes.Mixed)
            {
                for (int i = 0; i <= MixedUseFloorData.Count - 1; i++)
                    if (!MixedUseFloorData[i].isLandUseNone) //Land use not "None"
                    {
                        ResourceUseData.UpdateFloorResourceUse(MixedUseFloorData[i], MixedUseFloorData[i].GetEstimatedOccupancy(Defaults));
                        TempResourceUse.Add(ResourceUseData.GetTotalResourceUse(Defaults, this, MixedUseFloorData[i]));

                        //Add to res and business
                        if (MixedUseFloorData[i].isResidential)
                            ResTotalResourceUse.Add(ResourceUseData.GetTotalResourceUse(Defaults, this, MixedUseFloorData[i]));
                        if (MixedUseFloorData[i].isBusiness)
                            BusinessTotalResourceUse.Add(ResourceUseData.GetTotalResourceUse(Defaults, this, MixedUseFloorData[i]));
                    }
            }
            else //All other types (detached etc.)
            {
                ResourceUseData.UpdateFloorResourceUse(FloorDataBlock, Defaults.GetEstimatedPopulationODP(this));
                TempResourceUse.Add(ResourceUseData.GetTotalResourceUse(Defaults, this, null));
                if (Type == BlockTypes.Detached || Type == BlockTypes.PerimeterTerraced)
                    ResTotalResourceUse.Add(ResourceUseData.GetTotalResourceUse(Defaults, this, null));
            }
            return TempResourceUse;
        }

        /// <summary>
        /// This function returns the number of entrances for the floor
        /// </summary>
        /// <param name="RouteCollection">Route collection</param>
        /// <returns>Number of entrances</returns>
        public double GetNumberOfEntrances(DataStructures.Routes.RouteCollectionData RouteCollection)
        {
            double TempNumberOfEntrances = 0;
            double leftEntrances;

            //Loop through all blocks
            foreach (DataStructures.Routes.RouteData tempRouteData in RouteCollection)
            {
                if (tempRouteData.leftSide.blockID == ID)
                {
                    // The left side takes the left entrance count and the right side takes
                    // the total minus the left count, so the same route gives each side a
                    // different share.
                    tempRouteData.GetNumberOfEntrances(out leftEntrances);
                    TempNumberOfEntrances += leftEntrances;
                }

                if (tempRouteData.rightSide.blockID == ID)
                {
                    double routeEntrancesTotal = tempRouteData.GetNumberOfEntrances(out leftEntrances);
                    TempNumberOfEntrances += routeEntrancesTotal - leftEntrances;
                }
            }
            return TempNumberOfEntrances;
        }
        #endregion

        #endregion

        /// <summary>
        /// Set block corner points
        /// </summary>
        /// <param name="routeCollection">Route collection</param>
        public void SetOutsideCornerPoints(DataStructures.Routes.RouteCollectionData routeCollection)
        {
            int Counter = 0;
            int StartingCounter = 0;
            DataStructures.Routes.RouteData routeData = new DataStructures.Routes.RouteData();
            // Same buffer sizing as in GetBlockArea: both corners of each route at their largest
            // possible size.
            int MaxSize = 2 * BlockNodesID.Length * (routeData.NumberOfCornerPolygons + 2);
            Vector3[] Points = new Vector3[MaxSize];
            Vector3[] PavementPoints = new Vector3[MaxSize];            
            OutsideCornerPointsRedux = new Vector3[BlockNodesID.Length]; //size equal to number of nodes in the block
            long[] IDs = new long[MaxSize];

            //Routes defining block
            for (int i = 0; i < BlockNodesID.Length; i++)
            {
                routeData = routeCollection.GetRouteFromID(blockRoutesID[i]);
                if (routeData != null)
                {
                    if (routeData.fromNodeID == BlockNodesID[i])
                    {
                        //pavement corners, not used for majority of analyes
                        AddCornerPoints(routeData.CornerLeftFrom.CornerOutsidePoints, PavementPoints, Counter, true);

                        //block corners
                        Counter = AddCornerPoints(routeData.CornerLeftFrom.CornerBlockPoints, Points, Counter, true); //Foot point
                        // Each corner point is tagged with the node it belongs to. StartingCounter
                        // carries over, so only the newly added points get tagged.
                        for (; StartingCounter <= Counter - 1; StartingCounter++)
                            IDs[StartingCounter] = routeData.fromNodeID;

                        //pavement corners, not used for majority of analyes
                        AddCornerPoints(routeData.CornerLeftTo.CornerOutsidePoints, PavementPoints, Counter, false);

                        //block corners
                        Counter = AddCornerPoints(routeData.CornerLeftTo.CornerBlockPoints, Points, Counter, false); //Foot point
                        for (; StartingCounter <= Counter - 1; StartingCounter++)
                            IDs[StartingCounter] = routeData.toNodeID;

                        // The reduced outline keeps one vertex per node, the last point of the
                        // node's corner polygon.
                        OutsideCornerPointsRedux[i] = routeData.CornerLeftFrom.CornerBlockPoints[routeData.CornerLeftFrom.CornerBlockPoints.Length - 1];
                    }
                    else
                    {
                        //pavement corners, not used for majority of analyes
                        AddCornerPoints(routeData.CornerRightTo.CornerOutsidePoints, PavementPoints, Counter, true);

                        //block corners
                        Counter = AddCornerPoints(routeData.CornerRightTo.CornerBlockPoints, Points, Counter, true); //Foot point
                        for (; StartingCounter <= Counter - 1; StartingCounter++)
                            IDs[StartingCounter] = routeData.toNodeID;

                        //pavement corners, not used for majority of analyes
                        AddCornerPoints(routeData.CornerRightFrom.CornerOutsidePoints, PavementPoints, Counter, false);

                        //block corners
                        Counter = AddCornerPoints(routeData.CornerRightFrom.CornerBlockPoints, Points, Counter, false); //Foot point
                        for (; StartingCounter <= Counter - 1; StartingCounter++)
                            IDs[StartingCounter] = routeData.fromNodeID;

                        OutsideCornerPointsRedux[i] = routeData.CornerRightTo.CornerBlockPoints[routeData.CornerRightTo.CornerBlockPoints.Length - 1];
                    }
                }
            }

            // Consecutive points closer than 0.01 (sum of the X and Y differences) are treated as
            // duplicates. If the last point matches the first, it is dropped too.
            int Ends = 1;
            for (int i = 1; i <= Counter - 1; i++)
                if (Math.Abs(Points[i].X - Points[i - 1].X) + Math.Abs(Points[i].Y - Points[i - 1].Y) > 0.01)
                    Ends++;
            if (Math.Abs(Points[0].X - Points[Counter - 1].X) + Math.Abs(Points[0].Y - Points[Counter - 1].Y) <= 0.01) //Is the end equal to the start
                Ends--;

            if (Ends > 0)
            {
                //Set array of ints size to reflect size of points array
                OutsideCornerPoints = new Vector3[Ends];
                OutsideCornerPointsNodesID = new long[Ends];

                //Pavement points added for visualization
                PavementCornerPoints = new Vector3[Ends];

                //Copy first
                OutsideCornerPoints[0] = Points[0];
                PavementCornerPoints[0] = PavementPoints[0];
                OutsideCornerPointsNodesID[0] = IDs[0];

                //Loop through
                int j = 1;
                for (int i = 1; i <= Counter - 1; i++)
                    if ((Math.Abs(Points[i].X - Points[i - 1].X) + Math.Abs(Points[i].Y - Points[i - 1].Y) > 0.01) && (j < Ends))
                    {
                        OutsideCornerPoints[j] = Points[i];
                        PavementCornerPoints[j] = PavementPoints[i];
                        // When the next raw point coincides with this one, the pavement point is
                        // taken from the later duplicate.
                        if (i < Counter - 1 && Math.Abs(Points[i].X - Points[i + 1].X) + Math.Abs(Points[i].Y - Points[i + 1].Y) < 0.001)
                            PavementCornerPoints[j] = PavementPoints[i + 1];
                        OutsideCornerPointsNodesID[j] = IDs[i];
                        j++;
                    }
            }
        }

        /// <summary>
        /// Add corner points from routes and return new starting counter
        /// Carefull adding from CornerOutsidePoints[] array etc and IDs, because also from start/end nodes
        /// </summary>
        /// <param name="CornerPointsArraySource">Source corner points</param>
        /// <param name="CornerPoints">Destination corner points</param>
        /// <param name="StartingIndex">Starting index</param>
        /// <param name="isReverse">Reverse direction if true</param>
        /// <returns>New index</returns>
        private int AddCornerPoints(Vector3[] CornerPointsArraySource, Vector3[] CornerPoints, int StartingIndex, bool isReverse)
        {
            if (CornerPointsArraySource == null)
                return StartingIndex;

            for (int i = 0; i <= CornerPointsArraySource.Length - 1; i++)
            {
                if (isReverse)
                    CornerPoints[i + StartingIndex] = CornerPointsArraySource[CornerPointsArraySource.Length - 1 - i];
                else
                    CornerPoints[i + StartingIndex] = CornerPointsArraySource[i];
            }

            return StartingIndex + CornerPointsArraySource.Length;
        }

        /// <summary>
        /// Set inside route corners
        /// </summary>
        /// <param name="RouteCollection">Route collection</param>
        /// <param name="NodeCollection">Node collection</param>
        /// <param name="RecomputeAppearance">Recompute block appearance within this function</param>
        public void SetInsideCornerPoints(DataStructures.Routes.RouteCollectionData RouteCollection, DataStructures.Nodes.NodeCollectionData NodeCollection, bool RecomputeAppearance)
        {
            NodePoints = null;
            LeftOffsets = null;
            RightOffsets = null;
            RouteWidths = null;
            LeftDepths = null;
            RightDepths = null;
            InsideCornerPointsArray = null;
            isInsideContourConnectedToOutside = null;

            //Exclusive model placements take precedence for single model blocks and
            //Decoration for park and other types ignore block contours anyway
            if (BlockNodesID == null || Type == BlockTypes.Building) //Tree locations always limited by landscape thing
            {
                BlockAppearance.ModelLocations.GenerateModelLocations(this, RouteCollection);
                BlockAppearance.TreeLocations.GenerateTreeLocations(this, BlockAppearance, InsideCornerPointsArrayTrees);
            }

            if (BlockNodesID != null && BlockNodesID.Length >= 3)
            {
                NodePoints = new Vector3[BlockNodesID.Length];
                LeftOffsets = new float[BlockNodesID.Length];
                RightOffsets = new float[BlockNodesID.Length];
                RouteWidths = new float[BlockNodesID.Length];
                LeftDepths = new float[BlockNodesID.Length];
                RightDepths = new float[BlockNodesID.Length];

                //Extract the node coordinates and all offsets relating to the route
                int i;
                DataStructures.Routes.RouteData tempRouteData;
                for (i = 0; i <= BlockNodesID.Length - 1; i++)
                {
                    DataStructures.Nodes.NodeData tempNodeData = NodeCollection.GetNodeFromID(BlockNodesID[i]);
                    if (tempNodeData != null)
                        NodePoints[i] = tempNodeData.Position;

                    tempRouteData = RouteCollection.GetRouteFromID(blockRoutesID[i]);
                    // Each side starts at the block depth, and a route-side override replaces it.
                    LeftDepths[i] = Depth;
                    RightDepths[i] = Depth;
                    if (tempRouteData != null)
                        if (tempRouteData.fromNodeID == BlockNodesID[i])
                        {
                            LeftOffsets[i] = tempRouteData.leftSide.buildingOffset;
                            RightOffsets[i] = tempRouteData.rightSide.buildingOffset;
                            // Half the route width is the distance from the centreline to the kerb
                            // on each side.
                            RouteWidths[i] = tempRouteData.Width * 0.5f;
                            if (tempRouteData.leftSide.isOverrideBlockDepth)
                                LeftDepths[i] = tempRouteData.leftSide.overrideBlockDepth;

                            if (tempRouteData.rightSide.isOverrideBlockDepth)
                                RightDepths[i] = tempRouteData.rightSide.overrideBlockDepth;
                        }
                        else
                        {
                            LeftOffsets[i] = tempRouteData.rightSide.buildingOffset;
                            RightOffsets[i] = tempRouteData.leftSide.buildingOffset;
                            RouteWidths[i] = tempRouteData.Width * 0.5f;
                            if (tempRouteData.rightSide.isOverrideBlockDepth)
                                LeftDepths[i] = tempRouteData.rightSide.overrideBlockDepth;

                            if (tempRouteData.leftSide.isOverrideBlockDepth)
                                RightDepths[i] = tempRouteData.leftSide.overrideBlockDepth;
                        }
                }

                if (Type == BlockTypes.PerimeterTerraced ||
                    Type == BlockTypes.PerimeterMixedUse)
                {
                    //Compute default inside points, needed to detect contours
                    InsideCornerPointsArray = GetInsideCornerPoints(NodePoints, RouteWidths, LeftOffsets, RightOffsets, LeftDepths, RightDepths, BlockNodesID, out InsideCornerPointsNodesID);
                }

                if (Type == BlockTypes.Detached ||  //needed for appearance plot model plot tree placement
                    Type == BlockTypes.Mixed ||
                    Type == BlockTypes.OpenSpace ||
                    Type == BlockTypes.PerimeterMixedUse ||
                    Type == BlockTypes.PerimeterTerraced)
                {
                    //Compute setback and other positions from block
                    if (RecomputeAppearance)
                    {
                        float[] ModelLeftDepth = new float[LeftDepths.Length];
                        float[] ModelRightDepth = new float[LeftDepths.Length];
                        long[][] DummyIDList;

                        if (Type == BlockTypes.Detached || Type == BlockTypes.Mixed || Type == BlockTypes.OpenSpace)
                        {
                            // Detached, mixed and open-space blocks place models on a ring that is
                            // inset by a fixed setback, not by the building depth.
                            for (i = 0; i < LeftDepths.Length; i++) //Rectangular shape for exclusive building model placements
                                ModelRightDepth[i] = ModelLeftDepth[i] = (float)BlockAppearance.AdditionalSetbackModels; //No offsets to drawing contour

                            InsideCornerPointsArrayModels = GetInsideCornerPoints(NodePoints, RouteWidths, LeftOffsets, RightOffsets, ModelLeftDepth, ModelRightDepth, BlockNodesID, out InsideCornerPointsArrayModelsID);

                            //Resize route model placements
                            BlockAppearance.ModelLocations.GenerateModelLocations(this, RouteCollection);
                        }
                        else
                            BlockAppearance.ModelLocations.GenerateModelLocations(this, RouteCollection);

                        //Sort out tree positions for setback
                        if (Type == BlockTypes.PerimeterMixedUse || Type == BlockTypes.PerimeterTerraced) //Perimeter
                        {
                            for (i = 0; i < LeftDepths.Length; i++)
                            {
                                // On perimeter blocks trees go inside the courtyard: the building
                                // depth plus the extra tree setback.
                                ModelLeftDepth[i] = LeftDepths[i] + (float)BlockAppearance.AdditionalSetbackTrees;
                                ModelRightDepth[i] = RightDepths[i] + (float)BlockAppearance.AdditionalSetbackTrees;
                            }
                        }
                        else //Rectangular
                        {
                            for (i = 0; i < LeftDepths.Length; i++)
                                ModelRightDepth[i] = ModelLeftDepth[i] = (float)BlockAppearance.AdditionalSetbackTrees;
                        }
                        InsideCornerPointsArrayTrees = GetInsideCornerPoints(NodePoints, RouteWidths, LeftOffsets, RightOffsets, ModelLeftDepth, ModelRightDepth, BlockNodesID, out DummyIDList);
                        BlockAppearance.TreeLocations.GenerateTreeLocations(this, BlockAppearance, InsideCornerPointsArrayTrees);
                    }
                }
            }
        }

        /// <summary>
        /// Sets up arrays for drawing the corner points of a block as lines
        /// </summary>
        /// <param name="NodePoints">Block node points</param>
        /// <param name="RouteWidths">Block route widths</param>
        /// <param name="LeftOffsets">Block route left offsets</param>
        /// <param name="RightOffsets">Block route right offsets</param>
        /// <param name="leftDepths">Block left depths array</param>
        /// <param name="rightDepths">Block right depths array</param>
        /// <param name="BlockNodesID">Block nodes IDs array</param>
        /// <param name="ICPNodesID">(OUT) IDs for nodes associated with inside corner points</param>
        public static Vector3[][] GetInsideCornerPoints(Vector3[] NodePoints, float[] RouteWidths, float[] LeftOffsets, float[] RightOffsets, float[] leftDepths, float[] rightDepths,
                                                        long[] BlockNodesID, out long[][] ICPNodesID)
        {
            ICPNodesID = null;

            if (NodePoints == null)
                return null;

            if (NodePoints.Length < 2)
                return null;

            //Compute inside corner points for each block
            Vector3[][] AllICP = new Vector3[NodePoints.Length][];
            long[][] AllICPNodesIndex = new long[NodePoints.Length][];
            int TempSize = 0;
            int i;

            //First evaluate maximum size for w array index and allocate arrays etc
            for (int j = 0; j <= BlockNodesID.Length - 1; j++)
            {
                // i, j and k are the previous, current and next node, with wrap-around, so every
                // block corner is evaluated with both of its adjoining edges.
                i = j - 1;
                if (j == 0)
                    i = BlockNodesID.Length - 1;
                int k = j + 1;
                if (j == BlockNodesID.Length - 1)
                    k = 0;

                //Loop from i to k 
                TempSize += 1;
                // Equal previous and next nodes mean the route goes to node j and back (a dead
                // end). Two points are emitted there, one for each side of the route.
                if (BlockNodesID[i] == BlockNodesID[k])
                    TempSize += 1; //two or less points, line has ended; add corner twice as we are tracing both sides
                else
                    if (Intersections.isPointOnInterval2D(NodePoints[i], NodePoints[k], NodePoints[j]) &&
                        (RouteWidths[i] + LeftOffsets[i] + leftDepths[i]) != (RouteWidths[j] + LeftOffsets[j] + leftDepths[j]))
                        TempSize += 1; //Add extra corner to outlines which do not have the same left offsets
            }

            Vector3[] TempCornerPoints = new Vector3[TempSize]; //Set double as we have left and right sides
            Vector3[] TempCornerPointsFoot = new Vector3[TempSize]; //Set double as we have left and right sides
            long[] TempCornerPointsNodeIndex = new long[TempSize];
            Vector3[] TempCornerPointsNodePoint = new Vector3[TempSize];

            int w = 0;
            for (int j = 0; j < BlockNodesID.Length; j++)
            {
                i = j - 1;
                if (j == 0)
                    i = BlockNodesID.Length - 1;
                int k = j + 1;
                if (j == BlockNodesID.Length - 1)
                    k = 0;

                // Same branch conditions as the sizing loop above, in the same order.
                if (BlockNodesID[i] != BlockNodesID[k]) //same node again, deadend
                {
                    //Perpendicular offset four-way corner for left + right
                    if (Intersections.isPointOnInterval2D(NodePoints[i], NodePoints[k], NodePoints[j]) &&
                        (RouteWidths[i] + LeftOffsets[i] + leftDepths[i]) != (RouteWidths[j] + LeftOffsets[j] + leftDepths[j]))
                    {
                        //ICP
                        TempCornerPoints[w] = Intersections.GetOffsetCorner(NodePoints[i], NodePoints[j], NodePoints[k],
                                                                            RouteWidths[i] + LeftOffsets[i] + leftDepths[i],
                                                                            RouteWidths[i] + LeftOffsets[i] + leftDepths[i]);
                        //Pavement "Foot Point" points
                        TempCornerPointsFoot[w] = Intersections.GetOffsetCorner(NodePoints[i], NodePoints[j], NodePoints[k],
                                                                                RouteWidths[i] + LeftOffsets[i],
                                                                                RouteWidths[i] + LeftOffsets[i]);

                        TempCornerPointsNodeIndex[w] = BlockNodesID[j];
                        TempCornerPointsNodePoint[w] = NodePoints[j];
                        w += 1;

                        //ICP
                        TempCornerPoints[w] = Intersections.GetOffsetCorner(NodePoints[i], NodePoints[j], NodePoints[k],
                                                                            RouteWidths[j] + LeftOffsets[j] + leftDepths[j],
                                                                            RouteWidths[j] + LeftOffsets[j] + leftDepths[j]);
                        //Foot point
                        TempCornerPointsFoot[w] = Intersections.GetOffsetCorner(NodePoints[i], NodePoints[j], NodePoints[k],
                                                                                RouteWidths[j] + LeftOffsets[j],
                                                                                RouteWidths[j] + LeftOffsets[j]);

                        TempCornerPointsNodeIndex[w] = BlockNodesID[j];
                        TempCornerPointsNodePoint[w] = NodePoints[j];
                        w += 1;
                    }
                    else
                    {
                        //Normal three-way corner with left depth
                        TempCornerPoints[w] = Intersections.GetOffsetCorner(NodePoints[i], NodePoints[j], NodePoints[k],
                                                                            RouteWidths[i] + LeftOffsets[i] + leftDepths[i],
                                                                            RouteWidths[j] + LeftOffsets[j] + leftDepths[j]);
                        //Foot point
                        TempCornerPointsFoot[w] = Intersections.GetOffsetCorner(NodePoints[i], NodePoints[j], NodePoints[k],
                                                                                 RouteWidths[i] + LeftOffsets[i],
                                                                                 RouteWidths[j] + LeftOffsets[j]);
                        TempCornerPointsNodeIndex[w] = BlockNodesID[j];
                        TempCornerPointsNodePoint[w] = NodePoints[j];
                        w += 1;
                    }
                }
                else
                {
                    //Dead-end corner with left depth
                    TempCornerPoints[w] = Intersections.GetRouteDeadEndCorner(NodePoints[i], NodePoints[j], Math.Max(RightOffsets[j], LeftOffsets[j]) + Math.Max(leftDepths[j], rightDepths[j]), //Must equal route width
                                                                              RouteWidths[j] + RightOffsets[j] + rightDepths[j], false, false);
                    TempCornerPointsFoot[w] = Intersections.GetRouteDeadEndCorner(NodePoints[i], NodePoints[j], Math.Max(RightOffsets[j], LeftOffsets[j]),
                                                                                 RouteWidths[j] + RightOffsets[j], false, false);
                    TempCornerPointsNodeIndex[w] = BlockNodesID[j];
                    TempCornerPointsNodePoint[w] = NodePoints[j];
                    w += 1;

                    TempCornerPoints[w] = Intersections.GetRouteDeadEndCorner(NodePoints[j], NodePoints[k], Math.Max(RightOffsets[j], LeftOffsets[j]) + Math.Max(leftDepths[j], rightDepths[j]), //Must equal route width
                                                                              RouteWidths[j] + LeftOffsets[j] + leftDepths[j], true, false);
                    TempCornerPointsFoot[w] = Intersections.GetRouteDeadEndCorner(NodePoints[j], NodePoints[k], Math.Max(RightOffsets[j], LeftOffsets[j]),
                                                                                 RouteWidths[j] + LeftOffsets[j], true, false);
                    TempCornerPointsNodeIndex[w] = BlockNodesID[j];
                    TempCornerPointsNodePoint[w] = NodePoints[j];
                    w += 1;
                }
            }

            //Check the size of this block before sensing whole contours
            double MinX = Double.MaxValue;
            double MinY = Double.MaxValue;
            double MaxX = Double.MinValue;
            double MaxY = Double.MinValue;
            double maxLeftRightDepth = 0;
            for (int j = 0; j <= TempCornerPointsFoot.Length - 1; j++)
            {
                MinX = Math.Min(TempCornerPointsFoot[j].X, MinX);
                MinY = Math.Min(TempCornerPointsFoot[j].Y, MinY);
                MaxX = Math.Max(TempCornerPointsFoot[j].X, MaxX);
                MaxY = Math.Max(TempCornerPointsFoot[j].Y, MaxY);
            }

            for (int j = 0; j < rightDepths.Length; j++)
                maxLeftRightDepth = Math.Max(maxLeftRightDepth, Math.Max(rightDepths[j], leftDepths[j]));

            // If the building depth is larger than either extent of the bounding box of the foot
            // points, the depth fills the block. Null is returned, which callers treat as "no
            // courtyard".
            if (Math.Abs(MinX - MaxX) < maxLeftRightDepth || Math.Abs(MaxY - MinY) < maxLeftRightDepth)
            {
                //Block is smaller than the set left+right depth and setbacks, so return null
                ICPNodesID = null;
                return null;
            }
            
            //Tracing inside contours
            int GlobalContourCounter = 0;
            bool[] isNodeVisited = new bool[TempCornerPoints.Length];
            for (int j = 0; j <= TempCornerPoints.Length - 1; j++)
                isNodeVisited[j] = false;
            // Tracing starts at point 0, so it is marked visited before the first call.
            isNodeVisited[0] = true;
            int TraceInsideContourRecursiveCounter = 0;
            // Recursive tracing fills AllICP with one array per contour. Self-intersecting offset
            // outlines are split into separate loops at their crossing points.
            TraceInsideContour(AllICP, AllICPNodesIndex, TempCornerPoints, 0, -1, isNodeVisited, ref GlobalContourCounter, ref TraceInsideContourRecursiveCounter);

            int NValues = GlobalContourCounter - 1;
            bool[] isContourValid = new bool[NValues + 1];
            int StoreysContoursCount = 0;
            int ContourLength = 0;
            for (int j = 0; j <= NValues; j++)
            {
                isContourValid[j] = true;
                ContourLength = 0;

                //Negative area means it is inverted, so delete whole contour.
                if (AreasVolumes.AreaXY(AllICP[j]) < 0) //Not sure whether areaxy is working on non-convex things or not so be careful
                    isContourValid[j] = false;
                else
                {
                    //Check for invalid intersections where the offset lines intersect within the block
                    for (int k = 0; k <= AllICPNodesIndex[j].Length - 2; k++)
                    {
                        int prevK;
                        if (k == 0)
                            prevK = AllICPNodesIndex[j].Length - 1;
                        else
                            prevK = k - 1;
                        // Dot product of the node edge direction and the offset edge direction. A
                        // negative value means the offset segment runs backwards relative to its
                        // source edge; more than two of these rejects the contour.
                        if (AllICPNodesIndex[j][k] >= 0 && AllICPNodesIndex[j][prevK] >= 0 && (TempCornerPointsNodePoint[AllICPNodesIndex[j][k]].X - TempCornerPointsNodePoint[AllICPNodesIndex[j][prevK]].X) * (AllICP[j][k].X - AllICP[j][prevK].X) + (TempCornerPointsNodePoint[AllICPNodesIndex[j][k]].Y - TempCornerPointsNodePoint[AllICPNodesIndex[j][prevK]].Y) * (AllICP[j][k].Y - AllICP[j][prevK].Y) < 0)
                        {
                            ContourLength += 1;
                            if (ContourLength > 2) //3 or more intersections per contour (this check is possibly not naccessary) 
                            {
                                isContourValid[j] = false;
                                break;
                            }
                        }
                    }
                }

                if (isContourValid[j])
                    StoreysContoursCount += 1;
            }

            //Copy array inside contours list
            if (StoreysContoursCount > 0)
            {
                Vector3[][] TempArray = new Vector3[StoreysContoursCount][];
                ICPNodesID = new long[StoreysContoursCount][];

                int j = 0;
                for (int k = 0; k <= NValues; k++)
                {
                    if (isContourValid[k])
                    {
                        TempArray[j] = new Vector3[AllICP[k].Length];
                        ICPNodesID[j] = new long[AllICP[k].Length];
                        Array.Copy(AllICP[k], TempArray[j], AllICP[k].Length);
                        for (int l = 0; l <= AllICP[k].Length - 1; l++)
                            if (AllICPNodesIndex[k][l] != -1)
                                ICPNodesID[j][l] = TempCornerPointsNodeIndex[AllICPNodesIndex[k][l]];
                        j += 1;
                    }
                }

                return TempArray;
            }

            return null;
        }

        /// <summary>
        /// Maximum recursion depth for inside contour tracing
        /// </summary>
        private const int MaxTraceInsideContourRecursiveCounter = 10;

        /// <summary>
        /// Outline tracing subroutine
        /// </summary>
        /// <param name="AllICP">List of all traced functions</param>
        /// <param name="AllICPNodesIndex">Each value of CornerPoints has a NodeIndex value</param>
        /// <param name="NodePoints">List of CornerPoints</param>
        /// <param name="NodeIndex">Current node index</param>
        /// <param name="IntersectionIndex">Where tracing came from</param>
        /// <param name="isNodeVisited">Nodes visited already</param>
        /// <param name="l_GlobalContourCounter">Counter in global reference</param>
        /// <param name="traceInsideContourRecursiveCounter">Trace cannot exceed a certain depth</param>
        private static void TraceInsideContour(Vector3[][] AllICP, long[][] AllICPNodesIndex, Vector3[] NodePoints, int NodeIndex, int IntersectionIndex, bool[] isNodeVisited, ref int l_GlobalContourCounter, ref int traceInsideContourRecursiveCounter)
        {
            //Exit if too many recursions, have to exit to avoid stack overflow
            if (traceInsideContourRecursiveCounter < MaxTraceInsideContourRecursiveCounter)
                traceInsideContourRecursiveCounter += 1;
            else
                return;

            int v = 0;
            int NodeIndexTemp = NodeIndex;
            int NextNodeIndex;
            int IntersectionIndexTemp = IntersectionIndex;
            int NextIntersectionIndex;
            Vector3 IntersectionPoint;
            // The buffer holds 10 points per corner, which bounds the number of points one contour
            // can collect.
            Vector3[] InsideCornerPointsTemp = new Vector3[MaxTraceInsideContourRecursiveCounter * NodePoints.Length];
            long[] InsideCornerPointsTempIndex = new long[MaxTraceInsideContourRecursiveCounter * NodePoints.Length];

            //insert the first point of the contour
            if (IntersectionIndex == -1)
                InsideCornerPointsTempIndex[0] = NodeIndex;
            else
                InsideCornerPointsTempIndex[0] = -1;
            InsideCornerPointsTemp[0] = GetContourPosition(NodePoints, NodeIndex, IntersectionIndex);

            //Loop through all nodes
            for (int i = 0; i <= NodePoints.Length; i++)
            {
                GetNextIntersection(NodePoints, NodeIndexTemp, IntersectionIndexTemp, out NextNodeIndex, out NextIntersectionIndex, out IntersectionPoint);

                if (NextIntersectionIndex == -1) //Not deeper intersection
                {
                    if (NextNodeIndex == NodeIndex && IntersectionIndex == -1) //End of trace
                        break;
                    else if (isNodeVisited[NextNodeIndex]) //Traced already
                    {
                        v = 0;
                        break; //Node has been visited before, so the contour is not valid
                    }
                    else
                    {
                        v += 1;
                        InsideCornerPointsTemp[v] = IntersectionPoint;
                        NodeIndexTemp = NextNodeIndex;
                        IntersectionIndexTemp = NextIntersectionIndex;
                        InsideCornerPointsTempIndex[v] = NextNodeIndex;
                        isNodeVisited[NextNodeIndex] = true;
                    }
                }
                else //Deeper or internal intersection
                {
                    if ((NextNodeIndex == NodeIndex && NextIntersectionIndex == IntersectionIndex) ||    //End of trace
                        (NextNodeIndex == IntersectionIndex && NextIntersectionIndex == NodeIndex))      //End of trace .. original direction
                        break;

                    //Backwards trace to go deeper
                    TraceInsideContour(AllICP, AllICPNodesIndex, NodePoints, NodeIndexTemp, NextIntersectionIndex, isNodeVisited, ref l_GlobalContourCounter, ref traceInsideContourRecursiveCounter);

                    v += 1;
                    InsideCornerPointsTemp[v] = IntersectionPoint;
                    NodeIndexTemp = NextIntersectionIndex;
                    IntersectionIndexTemp = NextNodeIndex;
                    InsideCornerPointsTempIndex[v] = -1;
                }
            }

            //Copy array of CornerPoints
            if (v > 0)
            {
                AllICP[l_GlobalContourCounter] = new Vector3[v + 1];
                AllICPNodesIndex[l_GlobalContourCounter] = new long[v + 1];
                Array.Copy(InsideCornerPointsTemp, AllICP[l_GlobalContourCounter], v + 1);
                Array.Copy(InsideCornerPointsTempIndex, AllICPNodesIndex[l_GlobalContourCounter], v + 1);
                // The counter stops at the last slot, so any further contours overwrite that slot
                // instead of going past the array.
                if (l_GlobalContourCounter < AllICP.Length - 1)
                    l_GlobalContourCounter += 1;
            }
            else
            {
                AllICP[l_GlobalContourCounter] = null;
                AllICPNodesIndex[l_GlobalContourCounter] = null;
            }

            // The depth counter is decremented on the way out, so sibling branches get their own
            // depth budget.
            traceInsideContourRecursiveCounter -= 1;
        }

        /// <summary>
        /// Outline tracing subroutine
        /// </summary>
        /// <param name="NodePoints">List of corner points</param>
        /// <param name="NodeIndex">Node index in question</param>
        /// <param name="IntersectionIndex">Index where we came from</param>
        /// <param name="NextNodeIndex">Node index that came BEFORE</param>
        /// <param name="NextIntersectionIndex">Index that came BEFORE this one</param>
        /// <param name="IntersectionPoint">Node point under question</param>
        private static void GetNextIntersection(Vector3[] NodePoints, int NodeIndex, int IntersectionIndex, out int NextNodeIndex,
                                                out int NextIntersectionIndex, out Vector3 IntersectionPoint)
        {
            //Compute line indented from where this active intersection is
            Vector3 tempOffsetPoint = GetContourPosition(NodePoints, NodeIndex, IntersectionIndex);
            Vector3 tempSegment;
            if (NodeIndex < NodePoints.Length - 1)
                tempSegment = Vector3.Subtract(NodePoints[NodeIndex + 1], tempOffsetPoint);
            else
                tempSegment = Vector3.Subtract(NodePoints[0], tempOffsetPoint);
            NextNodeIndex = NodeIndex + 1;
            if (NodeIndex == NodePoints.Length - 1)
                NextNodeIndex = 0;
            int prevK = NodeIndex - 1;
            if (NodeIndex == 0)
                prevK = NodePoints.Length - 1;

            Vector3 temp, temp2;
            float t1, t2;
            IntersectionPoint = NodePoints[NextNodeIndex];
            NextIntersectionIndex = -1;
            float minDepth = float.MaxValue;
            bool isOnCurrentLine;
            // Among all other edges, the nearest proper crossing along the current offset segment
            // is kept. Parameters close to 0 are excluded so that the segment's own start point
            // does not count as a hit.
            for (int i = 0; i <= NodePoints.Length - 1; i++)
            {
                //Compute on all lines not equal to the current segment or the one we came from
                if (i != NodeIndex && i != IntersectionIndex && i != NextNodeIndex &&
                    i != prevK)
                {
                    //Compute line segment at next node
                    if (i < NodePoints.Length - 1)
                        temp = Vector3.Subtract(NodePoints[i + 1], NodePoints[i]);
                    else
                        temp = Vector3.Subtract(NodePoints[0], NodePoints[i]);

                    temp2 = Intersections.GetIntersection2D(tempOffsetPoint, tempSegment, NodePoints[i],
                                                            temp, out t1, out t2, out isOnCurrentLine);
                    if ((t1 > 0.00001 && t1 <= 1 && t1 < minDepth && t2 > 0.00001 && t2 <= 1) && isOnCurrentLine) //if we are deeper than current
                    {
                        minDepth = t1;
                        NextIntersectionIndex = i;
                        IntersectionPoint = temp2;
                    }
                }
            }
            // At a crossing the trace stays on the current segment index; the crossing edge
            // becomes the intersection index.
            if (NextIntersectionIndex != -1)
                NextNodeIndex = NodeIndex;
        }

        /// <summary>
        /// Get vertex position from index, where vertex at NodeIndex may be offset by the block relating
        /// to the intersection at index IntersectionIndex
        /// </summary>
        /// <param name="NodePoints">Points where route intersections are</param>
        /// <param name="NodeIndex">Node index of vertex</param>
        /// <param name="IntersectionIndex">Intersection index for offset</param>
        /// <returns>Vertex position on the contour</returns>
        static Vector3 GetContourPosition(Vector3[] NodePoints, int NodeIndex, int IntersectionIndex)
        {
            float t1, t2;
            Vector3 NodePoint = NodePoints[NodeIndex];
            // With an intersection index, the vertex is the crossing point of the two edges, not
            // the corner itself.
            if (IntersectionIndex >= 0)
            {
                Vector3 TempNodePoints1, TempNodePoints2;
                bool isOnLine;
                if (NodeIndex == NodePoints.Length - 1)
                    TempNodePoints1 = NodePoints[0];
                else
                    TempNodePoints1 = NodePoints[NodeIndex + 1];

                if (IntersectionIndex == NodePoints.Length - 1)
                    TempNodePoints2 = NodePoints[0];
                else
                    TempNodePoints2 = NodePoints[IntersectionIndex + 1];

                return Intersections.GetIntersection2D(NodePoints[NodeIndex], Vector3.Subtract(TempNodePoints1, NodePoints[NodeIndex]),
                                                       NodePoints[IntersectionIndex], Vector3.Subtract(TempNodePoints2, NodePoints[IntersectionIndex]),
                                                       out t1, out t2, out isOnLine);
            }
            return NodePoint;
        }

        /// <summary>
        /// Get outside corner point that does not intersect with the inside corner points
        /// </summary>
        private int GetOutsideCornerPointStartingCounter(float minDistance)
        {
            for (int i = 0; i < OutsideCornerPoints.Length; i++)
            {
                bool isInside = false;
                for (int j = 0; j < InsideCornerPointsArray.Length; j++)
                    if (Intersections.PointLiesInsidePolygon2D(OutsideCornerPoints[i], InsideCornerPointsArray[j], false, minDistance))
                    {
                        isInside = true;
                        break;
                    }
                if (!isInside)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Make an array of the whole area of the route after tracing original outlines
        /// </summary>
        public void ConstructRoofPolygon()
        {
            if (OutsideCornerPoints == null)
                return;

            //create a new array from outline arrays and add poly-line connectors between them
            if (InsideCornerPointsArray == null || InsideCornerPointsArray.Length == 0 || Type == BlockTypes.Building)
            {
                RoofPolygon = new Vector3[OutsideCornerPoints.Length];
                Array.Copy(OutsideCornerPoints, RoofPolygon, OutsideCornerPoints.Length);
                // A building, or a block without courtyards, uses its outside outline as the roof,
                // and its perimeter is the closed outline length.
                PerimeterLength = 0;
                if (OutsideCornerPoints != null)
                    for (int i = 0; i < OutsideCornerPoints.Length; i++)
                        PerimeterLength += Distances.Length2D(Vector3.Subtract(OutsideCornerPoints[i], OutsideCornerPoints[i == 0 ? OutsideCornerPoints.Length - 1 : i - 1]));
            }
            else
            {
                //Trace inside outlines around outside ones
                int InsideOutlinesCount = 0;
                bool[] InsideOutlinesUsed = new bool[InsideCornerPointsArray.Length];
                isInsideContourConnectedToOutside = new bool[InsideCornerPointsArray.Length];

                for (int j = 0; j < InsideCornerPointsArray.Length; j++)
                {
                    InsideOutlinesCount += InsideCornerPointsArray[j].Length;
                    InsideOutlinesUsed[j] = false;
                }

                RoofPolygon = new Vector3[OutsideCornerPoints.Length + InsideOutlinesCount + 2 * InsideCornerPointsArray.Length];
                List<Vector3> RoofPolygonTemp = new List<Vector3>();
                List<long> IDsTemp = new List<long>();

                int ContourCounter = 0;
                // The roof outline walk starts at an outside corner that lies outside every
                // courtyard contour, first with a 1-unit margin and then with none. If no such
                // corner exists, it falls back to corner 0.
                int ContourCounterAll = GetOutsideCornerPointStartingCounter(1);
                if (ContourCounterAll == -1)
                    ContourCounterAll = GetOutsideCornerPointStartingCounter(0);
                if (ContourCounterAll == -1)
                    ContourCounterAll = 0;
                ContourCounter = ContourCounterAll;
                int ContourCounterNew, i;
                PerimeterLength = 0;
                do
                {
                    if (RoofPolygonTemp.Count > 0)
                        PerimeterLength += Distances.Length2D(Vector3.Subtract(OutsideCornerPoints[ContourCounter], RoofPolygonTemp[RoofPolygonTemp.Count - 1]));
                    RoofPolygonTemp.Add(OutsideCornerPoints[ContourCounter]);
                    IDsTemp.Add(OutsideCornerPointsNodesID[ContourCounter]);

                    ContourCounterNew = ContourCounter + 1;
                    if (ContourCounterNew == OutsideCornerPoints.Length)
                        ContourCounterNew = 0;
                    // Courtyard contours that touch the current outside edge are spliced into the
                    // outline at their point nearest the edge's start. This makes the roof a
                    // single polygon that runs around the building ring.
                    for (i = 0; i < InsideCornerPointsArray.Length; i++)
                    {
                        //If we have not inputted the inside already then proceed
                        if (!isInsideContourConnectedToOutside[i])
                        {
                            //Set initial point above, which is then updated
                            bool isIntersection = false;
                            for (int j = 0; j < InsideCornerPointsArray[i].Length; j++)
                                if (Intersections.isPointOnInterval2D(OutsideCornerPoints[ContourCounter], OutsideCornerPoints[ContourCounterNew], InsideCornerPointsArray[i][j]))
                                {
                                    //Set as type connected to outside, exclude when inputting any other points
                                    isInsideContourConnectedToOutside[i] = true;

                                    //Make sure we take the inside point closest to the outside contoury
                                    float minDepth = Distances.LengthSquared2D(Vector3.Subtract(OutsideCornerPoints[ContourCounter], InsideCornerPointsArray[i][j]));
                                    for (int k = 0; k < InsideCornerPointsArray[i].Length; k++)
                                    {
                                        if (Intersections.isPointOnInterval2D(OutsideCornerPoints[ContourCounter], OutsideCornerPoints[ContourCounterNew], InsideCornerPointsArray[i][k]) &&
                                           Distances.LengthSquared2D(Vector3.Subtract(OutsideCornerPoints[ContourCounter], InsideCornerPointsArray[i][k])) < minDepth)
                                        {
                                            j = k;
                                            minDepth = Distances.LengthSquared2D(Vector3.Subtract(OutsideCornerPoints[ContourCounter], InsideCornerPointsArray[i][k]));
                                        }
                                    }

                                    RoofPolygonTemp.Add(InsideCornerPointsArray[i][j]);
                                    if (RoofPolygonTemp.Count > 0)
                                    {
                                        PerimeterLength += Distances.Length2D(Vector3.Subtract(RoofPolygonTemp[RoofPolygonTemp.Count - 1], RoofPolygonTemp[RoofPolygonTemp.Count - 2]));
                                    }

                                    IDsTemp.Add(OutsideCornerPointsNodesID[ContourCounter]);

                                    int ContourCounterInside = j;
                                    //Loop back to set all inside first set of corners
                                    do
                                    {
                                        // The inside contour is walked backwards until it meets an
                                        // outside edge again. The outline walk then resumes from
                                        // that edge's end.
                                        ContourCounterInside -= 1;
                                        if (ContourCounterInside == -1)
                                            ContourCounterInside = InsideCornerPointsArray[i].Length - 1;

                                        //Check for intersections with a nother blocks contour
                                        for (int l = 0; l < OutsideCornerPoints.Length; l++)
                                        {
                                            int m = l + 1;
                                            if (m == OutsideCornerPoints.Length)
                                                m = 0;
                                            if (Intersections.isPointOnInterval2D(OutsideCornerPoints[l], OutsideCornerPoints[m], InsideCornerPointsArray[i][ContourCounterInside]))
                                            {
                                                ContourCounterNew = m;
                                                isIntersection = true;
                                                break;
                                            }
                                        }

                                        //Check to see whether point is inside another nodes contour, if so no need to input it
                                        bool isNotInput = false;
                                        if (isIntersection)
                                        {
                                            int PreviousIndex = ContourCounterInside + 1;
                                            if (PreviousIndex == InsideCornerPointsArray[i].Length)
                                                PreviousIndex = 0;
                                            for (int l = 0; l < OutsideCornerPoints.Length; l++)
                                            {
                                                //Not included in contour within last, so still needs to output
                                                if (Intersections.isPointOnInterval2D(InsideCornerPointsArray[i][ContourCounterInside], InsideCornerPointsArray[i][PreviousIndex], OutsideCornerPoints[l]))
                                                {
                                                    ContourCounterNew = l;
                                                    isNotInput = true;
                                                    break;
                                                }
                                            }
                                        }

                                        //Either not intersected or re-check on previous shape failed, then add this point
                                        if (!isNotInput)
                                        {
                                            RoofPolygonTemp.Add(InsideCornerPointsArray[i][ContourCounterInside]);
                                            IDsTemp.Add(OutsideCornerPointsNodesID[ContourCounter]);
                                        }

                                        if (isIntersection)
                                            break;
                                    } while (ContourCounterInside != j);
                                    break;
                                }
                        }
                    }
                    ContourCounter = ContourCounterNew;
                } while (ContourCounter != ContourCounterAll);
                // The perimeter is closed by adding the segment from the last point back to the
                // first.
                PerimeterLength += Distances.Length2D(Vector3.Subtract(RoofPolygonTemp[0], RoofPolygonTemp[RoofPolygonTemp.Count - 1]));


                //Copy to final array
                RoofPolygon = RoofPolygonTemp.ToArray();
                RoofPolygonTemp.Clear();

                //Loop through roof polygon, copying and searching for islands
                for (int j = 0; j < RoofPolygon.Length; j++)
                {
                    RoofPolygonTemp.Add(RoofPolygon[j]);
                    for (i = 0; i < InsideCornerPointsArray.Length; i++)
                    {
                        if (!InsideOutlinesUsed[i] && !isInsideContourConnectedToOutside[i])
                        {
                            for (int k = 0; k < InsideCornerPointsNodesID[i].Length; k++)
                            {
                                //Check if node ID matches the outside ID
                                if (IDsTemp[j] == InsideCornerPointsNodesID[i][k])
                                {
                                    //Make sure this is the closest node to the node to an island
                                    bool isCloser = true;
                                    float minDist = Distances.LengthSquared2D(Vector3.Subtract(InsideCornerPointsArray[i][k], RoofPolygon[j]));
                                    for (int l = 0; l < InsideCornerPointsNodesID[i].Length; l++)
                                    {
                                        if (isCloser)
                                            for (int m = 0; m < RoofPolygon.Length; m++)
                                            {
                                                if (InsideCornerPointsNodesID[i][l] == IDsTemp[m] &&
                                                    Distances.LengthSquared2D(Vector3.Subtract(InsideCornerPointsArray[i][l], RoofPolygon[m])) < minDist - 0.001)
                                                {
                                                    isCloser = false;
                                                    break;
                                                }
                                            }
                                    }

                                    //Add island to outside
                                    if (isCloser)
                                    {
                                        // The island is emitted from k back to 0, then from the
                                        // last point back to k, and then returns to the outline
                                        // vertex. The result is a zero-width bridge in and out of
                                        // the hole.
                                        for (int l = k; l >= 0; l--)
                                            RoofPolygonTemp.Add(InsideCornerPointsArray[i][l]);
                                        for (int l = InsideCornerPointsArray[i].Length - 1; l >= k; l--)
                                            RoofPolygonTemp.Add(InsideCornerPointsArray[i][l]);
                                        RoofPolygonTemp.Add(RoofPolygon[j]);

                                        //Set to true so we don't check again
                                        InsideOutlinesUsed[i] = true;
                                    }
                                }
                            }
                        }
                    }
                }

                //Only set to size used
                RoofPolygon = RoofPolygonTemp.ToArray();
            }
        }

        /// <summary>
        /// Change block depth, constrained structure block depth
        /// </summary>
        /// <param name="blockDepth">New block depth factor</param>
        /// <param name="isDepthAbsolute">Depth is absolute and has been altered by block depth</param>
        /// <param name="routeCollection">Route collection</param>
        public void ChangeBlockDepth(float blockDepth, bool isDepthAbsolute, DataStructures.Routes.RouteCollectionData routeCollection)
        {
            //Change depth fraction
            if (isDepthAbsolute)
            {
                Depth = blockDepth;
                for (int i = 0; i < LeftDepths.Length; i++)
                {
                    LeftDepths[i] = blockDepth;
                    RightDepths[i] = blockDepth;
                }
            }
            else
            {
                // In relative mode blockDepth is a multiplier. Example: Depth 20 and factor 0.75
                // give 15, and every side override is scaled the same way.
                Depth *= blockDepth;
                for (int i = 0; i < LeftDepths.Length; i++)
                {
                    LeftDepths[i] *= blockDepth;
                    RightDepths[i] *= blockDepth;
                }
            }

            //Changes max depth etc, so readjust heights to not exceed max depth
            if (BlockNodesID != null && routeCollection != null)
                for (int i = 0; i < BlockNodesID.Length; i++)
                {
                    //Make sure routes properly connected too
                    int j;
                    if (i < BlockNodesID.Length - 1)
                        j = i + 1;
                    else
                        j = 0;
                    // Route-side overrides are updated too. Otherwise SetInsideCornerPoints would
                    // reload the old override depths from the routes and undo the change.
                    DataStructures.Routes.RouteData routeData = routeCollection.GetRouteFromNodeID(BlockNodesID[i], BlockNodesID[j]);
                    if (routeData != null)
                    {
                        //Change route depths if overridden
                        if (routeData.fromNodeID == BlockNodesID[i]
                            && routeData.leftSide.isOverrideBlockDepth)
                        {
                            if (isDepthAbsolute)
                                routeData.leftSide.overrideBlockDepth = blockDepth;
                            else
                                routeData.leftSide.overrideBlockDepth *= blockDepth;
                        }
                        else if (routeData.toNodeID == BlockNodesID[i]
                                 && routeData.rightSide.isOverrideBlockDepth)
                        {
                            if (isDepthAbsolute)
                                routeData.rightSide.overrideBlockDepth = blockDepth;
                            else
                                routeData.rightSide.overrideBlockDepth *= blockDepth;
                        }
                    }
                }
            // GFA is refreshed from the new depths on every call, so callers that set GFA before
            // changing the depth see it replaced by the geometric value.
            GFA = (float)GetFloorAreaFromDepth(LeftDepths, RightDepths) * (NumberOfFloors + NumberOfBasements);
        }

        /// <summary>
        /// Solve for the depth scaling parameter that makes the total floor
        /// area of the block equal to the argument. The maximum floor area
        /// can be obtained when depth is set high enough so that there are no inside
        /// corner points, and the minimum can be obtained by setting the
        /// depth to zero.
        /// </summary>
        /// <param name="aFloorArea">Floor area of floor</param>
        /// <param name="isDepthAbsolute">Depth is absolute and has been altered by block depth</param>
        /// <returns>Depth from floor area</returns>
        public float GetDepthFromFloorArea(double aFloorArea, out bool isDepthAbsolute)
        {
            return GetDepthFromFloorArea(aFloorArea, LeftDepths, RightDepths, out isDepthAbsolute);
        }

        /// <summary>
        /// Solve for the depth scaling parameter that makes the total floor
        /// area of the block equal to the argument. The maximum floor area
        /// can be obtained when depth is set high enough so that there are no inside
        /// corner points, and the minimum can be obtained by setting the
        /// depth to zero.
        /// </summary>
        /// <param name="aFloorArea">Floor area of floor</param>
        /// <param name="originalLeftDepths">original left depths</param>
        /// <param name="originalRightDepths">original right depths</param>
        /// <param name="isDepthAbsolute">Depth is absolute and has been altered by block depth</param>
        /// <returns>Depth from floor area</returns>
        public float GetDepthFromFloorArea(double aFloorArea, float[] originalLeftDepths, float[] originalRightDepths, out bool isDepthAbsolute)
        {
            isDepthAbsolute = false;

            //Check saved params in case this block got cut up
            if (NodePoints == null || LeftOffsets == null)
                return 1;

            //Logic to check the bounds of possible floor areas
            if (aFloorArea >= MaxFloorArea)
                return 1;
            // A zero or negative target means depth 0. It is returned as a scale factor, since
            // isDepthAbsolute is still false here.
            if (aFloorArea <= 0)
                return 0;

            //Asign globals
            l_RootFloorArea = aFloorArea;
            l_LeftDepths = originalLeftDepths;
            l_RightDepths = originalRightDepths;

            //Find relative depth and floor arae
            double FloorDepthFactor = (float)Inversions.zbrent(new Inversions.SingleArgumentFunction(GetFloorAreaFromDepthScalingRoot), //bound low 
                                                               0, -l_RootFloorArea, 100000, MaxFloorArea - l_RootFloorArea, 0.001 /* floor area tolerance */);
            // If scaling the existing depths cannot get within 1 m² of the target, the method
            // falls back to one uniform absolute depth for every side. In that case
            // isDepthAbsolute tells ChangeBlockDepth to assign the value instead of multiplying by
            // it.
            if (Math.Abs(GetFloorAreaFromDepthScalingRoot(FloorDepthFactor)) > 1) //1 m^2 is good tolerance
            {
                //Absolute depth
                isDepthAbsolute = true;
                // Absolute-depth search, bracketed between 0 and MaxDepth, which is half the
                // shorter side of the outline's bounding box.
                return (float)Inversions.zbrent(new Inversions.SingleArgumentFunction(GetFloorAreaFromDepthRoot), //bound low
                                                0, -l_RootFloorArea, (double)MaxDepth, MaxFloorArea - l_RootFloorArea, 0.001 /* floor area tolerance */);
            }
            return (float)FloorDepthFactor;
        }

        #region second order routines for root-finding depth from floor area

        /// <summary>
        /// Root function structure
        /// </summary>
        private double l_RootFloorArea;

        /// <summary>
        /// Root function structure
        /// </summary>
        private float[] l_LeftDepths;

        /// <summary>
        /// Root function structure
        /// </summary>
        private float[] l_RightDepths;

        /// <summary>
        /// Func class relating to block depth values
        /// </summary>
        /// <param name="depth">Depth</param>
        /// <returns>Floor area</returns>
        private double GetFloorAreaFromDepthRoot(double depth)
        {
            float[] tempLeftDepths = new float[l_LeftDepths.Length];
            float[] tempRightDepths = new float[l_LeftDepths.Length];
            for (int i = 0; i < l_LeftDepths.Length; i++)
            {
                tempLeftDepths[i] = (float)depth;
                tempRightDepths[i] = (float)depth;
            }
            // Root function: it is zero when every side takes this depth and the resulting floor
            // area equals the target.
            return GetFloorAreaFromDepth(tempLeftDepths, tempRightDepths) - l_RootFloorArea;
        }

        /// <summary>
        /// Func class relating to block depth scaling values
        /// </summary>
        /// <param name="depthScaling">Depth scaling</param>
        /// <returns>Floor area</returns>
        private double GetFloorAreaFromDepthScalingRoot(double depthScaling)
        {
            float[] tempLeftDepths = new float[l_LeftDepths.Length];
            float[] tempRightDepths = new float[l_LeftDepths.Length];
            for (int i = 0; i < l_LeftDepths.Length; i++)
            {
                tempLeftDepths[i] = l_LeftDepths[i] * (float)depthScaling;
                tempRightDepths[i] = l_RightDepths[i] * (float)depthScaling;
            }
            // Root function: it is zero when the stored per-side depths, multiplied by
            // depthScaling, give the target floor area.
            return GetFloorAreaFromDepth(tempLeftDepths, tempRightDepths) - l_RootFloorArea;
        }

        #endregion

        /// <summary>
        /// Get floor area from depth parameter
        /// </summary>
        /// <returns>Floor area</returns>
        public double GetFloorAreaFromDepth()
        {
            return GetFloorAreaFromDepth(LeftDepths, RightDepths);
        }

        /// <summary>
        /// Get floor area from depth parameter
        /// </summary>
        /// <param name="passedLeftDepths">Left depths</param>
        /// <param name="passedRightDepths">Right depths</param>
        /// <returns>Floor area</returns>
        public double GetFloorAreaFromDepth(float[] passedLeftDepths, float[] passedRightDepths)
        {
            //Get inside contour
            long[][] dummyInt;
            // Floor area of a perimeter block is the outer footprint minus the open courtyard
            // contours left inside the building depth. When no contour survives (the depth fills
            // the block), the whole MaxFloorArea is built.
            Vector3[][] FloorContour = GetInsideCornerPoints(NodePoints, RouteWidths, LeftOffsets, RightOffsets, passedLeftDepths, passedRightDepths, BlockNodesID, out dummyInt);
            double floorArea = MaxFloorArea;
            if (FloorContour != null)
            {
                for (int i = 0; i <= FloorContour.Length - 1; i++)
                {
                    // Example: an outline of 10000 m² with one courtyard contour of 3600 m² gives
                    // 6400 m² per floor.
                    floorArea -= AreasVolumes.AreaXY(FloorContour[i]);
                }
            }
            return floorArea;
        }

        /// <summary>
        /// Is point inside geometry
        /// </summary>
        /// <param name="a">Point A (start)</param>
        /// <param name="b">Point B (end)</param>
        /// <returns>True if intersects</returns>
        public bool PointLiesInside(Vector3 a, Vector3 b)
        {
            return PointLiesInside(a, b, false);
        }

        /// <summary>
        /// Is point inside geometry
        /// </summary>
        /// <param name="a">Point A (start)</param>
        /// <param name="b">Point B (end)</param>
        /// <returns>True if intersects</returns>
        public bool PointLiesInside(Vector3 a, Vector3 b, bool isStrict)
        {
            // The segment is tested at its midpoint, projected onto z = 0.
            return PointLiesInside(new Vector3(a.X + 0.5f * (b.X - a.X), a.Y + 0.5f * (b.Y - a.Y), 0), isStrict);
        }

        /// <summary>
        /// Is point inside geometry
        /// </summary>
        /// <param name="X">X coordinate</param>
        /// <param name="Y">Y coordinate</param>
        /// <returns>True if intersects</returns>
        public bool PointLiesInsideXY(float X, float Y)
        {
            return PointLiesInside(new Vector3(X, Y, 0));
        }

        /// <summary>
        /// Is point inside geometry
        /// </summary>
        /// <param name="v">Point coordinate</param>
        /// <returns>True if intersects</returns>
        public bool PointLiesInside(Vector3 v)
        {
            return PointLiesInside(v, false);
        }

        /// <summary>
        /// Is point inside geometry
        /// </summary>
        /// <param name="v">Point coordinate</param>
        /// <returns>True if intersects</returns>
        public bool PointLiesInside(Vector3 v, bool isStrict)
        {
            if (OutsideCornerPoints == null)
                return false;
            if (OutsideCornerPoints.Length < 3)
                return false;

            int Crossings = 0;
            double evenPosition = 0;
            if (isStrict)
                evenPosition = 1e-2;

            for (int i = 0; i <= OutsideCornerPoints.Length - 2; i++)
            {
                // Ray-casting point-in-polygon test. The fixed ray direction (13, 11) is not
                // axis-aligned, which reduces the chance of the ray passing exactly through a
                // vertex.
                if (Intersections.RayIntervalIntersect(v, new Vector3(13, 11, 0), OutsideCornerPoints[i],
                                                                           OutsideCornerPoints[i + 1], evenPosition))
                    Crossings += 1;
            }

            //Last one is a dummy, doesn't include last section
            if (Intersections.RayIntervalIntersect(v, new Vector3(13, 11, 0), OutsideCornerPoints[OutsideCornerPoints.Length - 1],
                                                                       OutsideCornerPoints[0], evenPosition))
                Crossings += 1;
            int j;
            // An odd number of crossings means the point is inside.
            Math.DivRem(Crossings, 2, out j);
            if (j == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Computes the distance to the perimeter of the block, from a given position
        /// </summary>
        /// <param name="ViewPosition">Normal view position</param>
        /// <param name="ViewLineDirection">Altitude point of view</param>
        /// <param name="Height">Height above ground</param>
        /// <param name="ClosestPoint">Closest point on perimeter</param>
        /// <returns>Distance to closest edge</returns>
        public float DistanceToClosestEdge(Vector3 ViewPosition, Vector3 ViewLineDirection, float Height, out Vector3 ClosestPoint)
        {
            //Loop through all segments according to offset type and record length
            int j;
            float MinDistance = float.MaxValue;
            ClosestPoint = new Vector3();

            if (OutsideCornerPoints == null)
                return MinDistance;
            if (OutsideCornerPoints.Length < 3)
                return MinDistance;

            Vector3 tempLine;
            Vector3 tempLinePoint;
            float tempLineDistance, t;

            for (int i = 0; i <= OutsideCornerPoints.Length - 1; i++)
            {
                j = i + 1;
                if (i == OutsideCornerPoints.Length - 1)
                    j = 0;

                //Get distance to line
                tempLineDistance = Distances.LineToLineSectionDistance(ViewPosition, ViewLineDirection, out t, out tempLinePoint,
                                                                       new Vector3(OutsideCornerPoints[i].X, OutsideCornerPoints[i].Y, Height),
                                                                       new Vector3(OutsideCornerPoints[j].X, OutsideCornerPoints[j].Y, Height),
                                                                       out tempLine);
                // Only hits in front of the viewer (t > 0) are considered. The outline is lifted
                // to the given height first.
                if (t > 0 && tempLineDistance < MinDistance)
                {
                    MinDistance = tempLineDistance;
                    ClosestPoint = tempLine;
                }
            }
            return MinDistance;
        }

        /// <summary>
        /// Default rendering point of view to the center of the block
        /// </summary>
        /// <param name="NorthAzimuth">North azimuth in degrees</param>
        /// <returns>View position</returns>
        public Vector3 GetDefaultViewPoint(float NorthAzimuth)
        {
            Vector3 ViewTargetPoint = Centroid;
            Vector3 ViewAzimuth = Vectors.RotateVectorXY(new Vector3(1, 0, 0), (float)(NorthAzimuth * Math.PI / 180f), false);
            // Z = 1 lifts the view above the target, so the view looks down at 45 degrees from the
            // azimuth direction.
            ViewAzimuth.Z = 1;
            //ViewPosition itself is not really important; in this implementation it's simply set to somewhere
            return Vector3.Add(ViewTargetPoint, Vector3.Multiply(ViewAzimuth, 100));
        }

        /// <summary>
        /// Get the point in 3D where the vertical axis intercepts the roof shape of the block
        /// </summary>
        /// <param name="X">X coordinate</param>
        /// <param name="Y">Y coordinate</param>
        /// <param name="isPointInside">True if the value of (x, y) is within the outer polygon, otherwise
        /// no intercept is found and the returned Z value is incorrect</param>
        public Vector3 GetFlatBlockInterceptAtXY(float X, float Y, out bool isPointInside)
        {
            isPointInside = false;

            //Early bailout cases
            Vector3 tempVectorPoint = new Vector3(X, Y, 0);
            if (OutsideCornerPointsRedux == null)
                return tempVectorPoint;
            if (TriangulatedRoofPolygon == null)
                return tempVectorPoint;

            //Check the bounds and make sure we're only dealing with
            //things in relative distance

            Vector3 tempVector;
            float maxZ = float.MinValue;
            float minZ = float.MaxValue;

            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            for (int i = 0; i <= OutsideCornerPointsRedux.Length - 1; i++)
            {
                tempVector = OutsideCornerPointsRedux[i];
                minX = Math.Min(minX, tempVector.X);
                minY = Math.Min(minY, tempVector.Y);
                minZ = Math.Min(minZ, tempVector.Z);

                maxX = Math.Max(maxX, tempVector.X);
                maxY = Math.Max(maxY, tempVector.Y);
                maxZ = Math.Max(maxZ, tempVector.Z);
            }

            //Bounding-box check !! not optimal
            if (X >= minX && Y >= minY && X <= maxX && Y <= maxY)
            {
                // Loops through all triangles
                Vector3 A;
                Vector3 B;
                Vector3 C;
                Vector3 AC;
                Vector3 AB;
                Vector3 AN;
                float d;
                float s;
                float t;
                Vector3 AQ;
                // A ray cast straight down from z = 1000 into each roof triangle (Möller–Trumbore
                // style). Surfaces above 1000 are not found.
                Vector3 rayStart = new Vector3(X, Y, 1000);
                Vector3 rayDir = new Vector3(0, 0, -1);

                for (int i = 0; i <= TriangulatedRoofPolygon.Length - 3; i += 3)
                {
                    A = TriangulatedRoofPolygon[i];
                    B = TriangulatedRoofPolygon[i + 1];
                    C = TriangulatedRoofPolygon[i + 2];

                    AB = Vector3.Subtract(B, A);
                    AC = Vector3.Subtract(C, A);
                    AN = Vector3.Cross(rayDir, AC);
                    d = Vector3.Dot(AB, AN); //Determinant
                    if (d > 0)
                    {
                        AQ = Vector3.Subtract(rayStart, A);
                    }
                    else
                    {
                        AQ = Vector3.Subtract(A, rayStart);
                        d = -d; //Invert the ray
                    }

                    // Near-zero determinants mean the ray is parallel to the triangle, so those
                    // triangles are skipped.
                    if (d > 0.0001f)
                    {
                        s = Vector3.Dot(AQ, AN);
                        // Bigger than zero and less than the determinant
                        if (s >= 0 && s <= d)
                        {
                            Vector3 e = Vector3.Cross(AQ, AB);
                            t = Vector3.Dot(rayDir, e);
                            //Same sign – still within the determinant after adding
                            if (t >= 0 && s + t <= d)
                            {
                                //Distance along the ray
                                float rayDistance = Vector3.Dot(AC, e) / d;

                                //Scale the barycentric coordinates
                                s /= d;
                                t /= d;

                                //Compute output value and map to plane
                                tempVector = Vector3.Add(rayStart, Vector3.Multiply(rayDir, rayDistance));

                                //Clamp to an acceptable height
                                tempVector.Z = Math.Max(tempVector.Z, Math.Min(Math.Min(A.Z, B.Z), C.Z));
                                tempVector.Z = Math.Min(tempVector.Z, Math.Max(Math.Max(A.Z, B.Z), C.Z));

                                isPointInside = true;

                                if (isFixedBase)
                                    return new Vector3(tempVector.X, tempVector.Y, FixedBaseLevel);
                                else
                                    return tempVector;
                            }
                        }
                    }
                }
            }

            return new Vector3(X, Y, 0);
        }

        /// <summary>
        /// Return explodedFloorIndex if this is the one being drawn otherwise default
        /// </summary>
        /// <returns>Floor data</returns>
        public FloorData GetExplodedFloorData()
        {
            if (ExplodedFloorIndex >= 0)
            {
                if (NumberOfFloors > 0)
                    return Floors[Math.Min(ExplodedFloorIndex, NumberOfFloors - 1)];
                if (NumberOfBasements > 0)
                    return Basements[0];
            }
            else
            {
                if (NumberOfBasements > 0)
                    return Basements[Math.Min(-ExplodedFloorIndex - 1, NumberOfBasements - 1)];
                if (NumberOfFloors > 0)
                    return Floors[0];
            }
            return null;
        }

        /// <summary>
        /// Return explodedFloorIndexPrevious if this is the one being drawn otherwise default
        /// </summary>
        /// <returns>Floor data</returns>
        public FloorData GetExplodedFloorDataPrevious()
        {
            if (ExplodedFloorIndexPrevious >= 0)
            {
                if (NumberOfFloors > 0)
                    return Floors[Math.Min(ExplodedFloorIndexPrevious, NumberOfFloors - 1)];
                if (NumberOfBasements > 0)
                    return Basements[0];
            }
            else
            {
                if (NumberOfBasements > 0)
                    return Basements[Math.Min(-ExplodedFloorIndexPrevious - 1, NumberOfBasements - 1)];
                if (NumberOfFloors > 0)
                    return Floors[0];
            }
            return null;
        }

        /// <summary>
        /// Return the max height from exploded datum for the given floor, else use default height above ground
        /// </summary>
        /// <returns>Exploded floor height</returns>
        public float GetExplodedFloorTopHeight()
        {
            if (ExplodedFloorIndex >= 0)
            {
                if (NumberOfFloors > 0)
                    return FloorBaseHeight(Math.Min(ExplodedFloorIndex, NumberOfFloors - 1)) +
                           FloorHeight(Math.Min(ExplodedFloorIndex, NumberOfFloors - 1));
                if (NumberOfBasements > 0)
                    return BasementBaseHeight(0) + BasementHeight(0);
            }
            else
            {
                if (NumberOfBasements > 0)
                    return BasementBaseHeight(Math.Min(-ExplodedFloorIndex - 1, NumberOfBasements - 1)) +
                           BasementHeight(Math.Min(-ExplodedFloorIndex - 1, NumberOfBasements - 1));
                if (NumberOfFloors > 0)
                    return FloorBaseHeight(0) + FloorHeight(0);
            }
            return 0;
        }

        /// <summary>
        /// Sets subdiv nodes and subdiv routes from block perimeter, which are the top slabs of the building
        /// </summary>
        public void SetPerimeterSubdiv()
        {
            if (Type == BlockTypes.Building)
            {
                SubdivNodesPerimeter.SetPerimeterNodesRoutesFromBlock(this, SubdivRoutesPerimeter);

                //Set whole-floor subdivisions
                for (int i = 0; i <= NumberOfFloors - 1; i++)
                    Floors[i].SetSubdivisions(SubdivNodesPerimeter);
                for (int i = 0; i <= NumberOfBasements - 1; i++)
                    Basements[i].SetSubdivisions(SubdivNodesPerimeter);
            }
        }

        /// <summary>
        /// Compute costs values from floor data
        /// </summary>
        public void SetCostsValues()
        {
            double ValueTempAbsolute, ValueDummy1, ValueDummy2, NumberPositive;
            for (int i = 0; i <= CostsValues.Count - 1; i++)
            {
                //Compute number
                ValueTempAbsolute = ValueDummy1 = 0;
                // Revenue items are negated, so costs are positive and revenues negative in the
                // total.
                NumberPositive = 1;
                if (CostsValues[i].Type == DataStructures.Appraisal.CostValueItemData.ItemTypes.Income)
                    NumberPositive = -1;
                if (CostsValues[i].ValueType == DataStructures.Appraisal.CostValueItemData.ItemValueTypes.Fixed)
                    ValueTempAbsolute = CostsValues[i].ValueFixed;
                else if (CostsValues[i].ValueType == DataStructures.Appraisal.CostValueItemData.ItemValueTypes.Per)
                {
                    if (CostsValues[i].ValuePerType == DataStructures.Appraisal.CostValueItemData.PerTypes.GFA)
                        ValueDummy1 = GetGFA(out ValueDummy2);
                    if (CostsValues[i].ValuePerType == DataStructures.Appraisal.CostValueItemData.PerTypes.Unit)
                        ValueDummy1 = GetNumberOfUnits(out ValueDummy2);
                    ValueTempAbsolute = CostsValues[i].ValuePer * ValueDummy1;
                }

                //Take positivy and negativity into account
                ValueTempAbsolute *= NumberPositive;

                //Save back results
                CostsValues[i].statsTotalValue = ValueTempAbsolute;
            }
        }

        #region input/output functions...

        /// <summary>
        /// Writes data to XML
        /// </summary>
        /// <param name="writer">XML file writer</param>
        public void Save(XmlTextWriter writer)
        {
            Save(writer, "BlockData");
        }

        /// <summary>
        /// Writes data to XML (for custom block titles)
        /// </summary>
        /// <param name="writer">XML file writer</param>
        /// <param name="NodeTitle">XML Node Title name</param>
        public void Save(XmlTextWriter writer, string NodeTitle)
        {
            writer.WriteStartElement(NodeTitle);
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("GroupID", GroupID.ToString());
            writer.WriteAttributeString("PhaseID", PhaseID.ToString());
            writer.WriteAttributeString("Type", Enum.GetName(typeof(BlockTypes), Type));
            writer.WriteAttributeString("ID", ID.ToString());
            // BlockNodesID is written inside the element by a helper. The attributes that follow
            // must stay in an order the helper and the writer accept.
            XML.SaveXML("BlockNodesID", BlockNodesID, writer);
            writer.WriteAttributeString("Depth", Depth.ToString());
            writer.WriteAttributeString("isDepthLocked", isDepthLocked.ToString());
            writer.WriteAttributeString("NumberOfFloors", NumberOfFloors.ToString());
            writer.WriteAttributeString("GFA", GFA.ToString());
            writer.WriteAttributeString("isGFALocked", isGFALocked.ToString());
            writer.WriteAttributeString("FloorAreaRatio", FloorAreaRatio.ToString());
            writer.WriteAttributeString("isFloorAreaRatioLocked", isFloorAreaRatioLocked.ToString());
            writer.WriteAttributeString("isFixedBase", isFixedBase.ToString());
            writer.WriteAttributeString("FixedBaseLevel", FixedBaseLevel.ToString());
            writer.WriteAttributeString("isMaxHeight", isMaxHeight.ToString());
            writer.WriteAttributeString("MaxHeight", MaxHeight.ToString());
            writer.WriteAttributeString("NumberOfBasements", NumberOfBasements.ToString());
            writer.WriteAttributeString("isMapImageOntoBase", isMapImageOntoBase.ToString());
            writer.WriteAttributeString("NumberOfUnits", NumberOfUnits.ToString());
            writer.WriteAttributeString("isNumberOfUnitsLocked", isNumberOfUnitsLocked.ToString());
            writer.WriteAttributeString("ResidentialDensity", ResidentialDensity.ToString());
            writer.WriteAttributeString("isResidentialDensityLocked", isResidentialDensityLocked.ToString());
            writer.WriteAttributeString("UnitFloorArea", UnitFloorArea.ToString());
            writer.WriteAttributeString("isUnitFloorAreaLocked", isUnitFloorAreaLocked.ToString());
            writer.WriteAttributeString("PlotSize", PlotSize.ToString());
            writer.WriteAttributeString("AverageFloorHeight", AverageFloorHeight.ToString());
            writer.WriteAttributeString("AverageHouseWidth", AverageHouseWidth.ToString());
            writer.WriteAttributeString("AverageNumberOfStoreys", AverageNumberOfStoreys.ToString());
            writer.WriteAttributeString("HabitableRoomsFraction", HabitableRoomsFraction.ToString());
            writer.WriteAttributeString("HabitableRoomsNumber", HabitableRoomsNumber.ToString());
            writer.WriteAttributeString("HabitableRoomsDensity", HabitableRoomsDensity.ToString());
            writer.WriteAttributeString("HabitableRoomsSize", HabitableRoomsSize.ToString());
            writer.WriteAttributeString("isColorDefault", isColorDefault.ToString());
            writer.WriteAttributeString("CustomColor", CustomColor.ToArgb().ToString());
            writer.WriteAttributeString("isColorDefaultInterior", isColorDefaultInterior.ToString());
            writer.WriteAttributeString("CustomColorInterior", CustomColorInterior.ToArgb().ToString());
            writer.WriteAttributeString("isColorDefaultSetback", isColorDefaultSetback.ToString());
            writer.WriteAttributeString("CustomColorSetback", CustomColorSetback.ToArgb().ToString());
            writer.WriteAttributeString("OpenSpaceType", OpenSpaceTypeToString(OpenSpaceType));
            writer.WriteAttributeString("ExplodedHeight", ExplodedHeight.ToString());
            writer.WriteAttributeString("ExplodedFloorIndex", ExplodedFloorIndex.ToString());
            writer.WriteAttributeString("isDefaultNumberOfUnits", isDefaultNumberOfUnits.ToString());
            writer.WriteAttributeString("isDefaultResidentialDensity", isDefaultResidentialDensity.ToString());
            writer.WriteAttributeString("isDefaultPlotSize", isDefaultPlotSize.ToString());
            writer.WriteAttributeString("isDefaultUnitFloorArea", isDefaultUnitFloorArea.ToString());
            writer.WriteAttributeString("isDefaultGFA", isDefaultGFA.ToString());
            writer.WriteAttributeString("isDefaultHabitableRoomsNumber", isDefaultHabitableRoomsNumber.ToString());
            writer.WriteAttributeString("isDefaultHabitableRoomsDensity", isDefaultHabitableRoomsDensity.ToString());
            writer.WriteAttributeString("isDefaultHabitableRoomsSize", isDefaultHabitableRoomsSize.ToString());
            writer.WriteAttributeString("isDefaultBlockDepth", isDefaultBlockDepth.ToString());
            writer.WriteAttributeString("isDefaultFloorAreaRatio", isDefaultFloorAreaRatio.ToString());
            writer.WriteAttributeString("isDefaultWidth", isDefaultWidth.ToString());
            writer.WriteAttributeString("CycleParkingSpaces", CycleParkingSpaces.ToString());
            writer.WriteAttributeString("ParkingSpacesAdditional", ParkingSpacesAdditional.ToString());
            Movement.Save(writer);
            CostsValues.Save(writer);
            DefaultCostsValues.Save(writer, "DefaultCostsValues");

            FloorDataBlock.Save(writer, "FloorDataBlock", false);
            // Only the first NumberOfFloors entries are saved, even when the list holds more.
            for (int i = 0; i < NumberOfFloors; i++)
                Floors[i].Save(writer, "FloorData", false);
            for (int i = 0; i < NumberOfBasements; i++)
                Basements[i].Save(writer, "BasementData", false);
            for (int i = 0; i < MixedUseFloorData.Count; i++)
                MixedUseFloorData[i].Save(writer, "MixedUseFloorData", false);

            BlockAppearance.Save(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Read values from XML file reader
        /// </summary>
        /// <param name="reader">XML file reader</param>
        public void Load(XmlReader reader)
        {
            Floors.Clear();
            Basements.Clear();
            MixedUseFloorData.Clear();
            FloorData tempFloorData;

            Name = reader["Name"];
            if (Name == null)
                Name = "";
            // Attributes missing from older files fall back to defaults through these try blocks.
            // Attributes without a try are required, and a missing one throws.
            try
            {
                GroupID = long.Parse(reader["GroupID"]);
            }
            catch
            {
                GroupID = -1;
            };
            try
            {
                PhaseID = long.Parse(reader["PhaseID"]);
            }
            catch
            {
                PhaseID = -1;
            };
            // The type is first matched by display text. Then a match on the enum name, which Save
            // writes, overrides it.
            Type = BlockData.StringToBlockType(reader["Type"]);
            //This is for backwards compatibility
            foreach (BlockTypes tempBlockType in Enum.GetValues(typeof(BlockTypes)))
            {
                if (Enum.GetName(typeof(BlockTypes), tempBlockType) == reader["Type"])
                    Type = tempBlockType;
            }

            // A missing or malformed required attribute throws here, and the lists cleared above
            // stay empty.
            ID = long.Parse(reader["ID"]);
            BlockNodesID = XML.LoadXMLLongArray("BlockNodesID", reader);
            Depth = float.Parse(reader["Depth"]);
            isDepthLocked = bool.Parse(reader["isDepthLocked"]);
            NumberOfFloors = int.Parse(reader["NumberOfFloors"]);
            GFA = float.Parse(reader["GFA"]);
            isGFALocked = bool.Parse(reader["isGFALocked"]);
            FloorAreaRatio = float.Parse(reader["FloorAreaRatio"]);
            isFloorAreaRatioLocked = bool.Parse(reader["isFloorAreaRatioLocked"]);
            isFixedBase = bool.Parse(reader["isFixedBase"]);
            FixedBaseLevel = float.Parse(reader["FixedBaseLevel"]);
            isMaxHeight = bool.Parse(reader["isMaxHeight"]);
            MaxHeight = float.Parse(reader["MaxHeight"]);
            NumberOfBasements = int.Parse(reader["NumberOfBasements"]);
            try
            {
                isMapImageOntoBase = bool.Parse(reader["isMapImageOntoBase"]);
            }
            catch
            {
                isMapImageOntoBase = false;
            }
            NumberOfUnits = float.Parse(reader["NumberOfUnits"]);
            isNumberOfUnitsLocked = bool.Parse(reader["isNumberOfUnitsLocked"]);
            ResidentialDensity = float.Parse(reader["ResidentialDensity"]);
            isResidentialDensityLocked = bool.Parse(reader["isResidentialDensityLocked"]);
            UnitFloorArea = float.Parse(reader["UnitFloorArea"]);
            isUnitFloorAreaLocked = bool.Parse(reader["isUnitFloorAreaLocked"]);
            PlotSize = float.Parse(reader["PlotSize"]);
            AverageFloorHeight = float.Parse(reader["AverageFloorHeight"]);
            AverageHouseWidth = float.Parse(reader["AverageHouseWidth"]);
            try
            {
                AverageNumberOfStoreys = float.Parse(reader["AverageNumberOfStoreys"]);
            }
            catch
            {
                AverageNumberOfStoreys = 0;
            }
            HabitableRoomsFraction = float.Parse(reader["HabitableRoomsFraction"]);
            HabitableRoomsNumber = float.Parse(reader["HabitableRoomsNumber"]);
            HabitableRoomsDensity = float.Parse(reader["HabitableRoomsDensity"]);
            HabitableRoomsSize = float.Parse(reader["HabitableRoomsSize"]);
            isColorDefault = bool.Parse(reader["isColorDefault"]);
            CustomColor = System.Drawing.Color.FromArgb(int.Parse(reader["CustomColor"]));
            try
            {
                isColorDefaultInterior = bool.Parse(reader["isColorDefaultInterior"]);
            }
            catch
            {
                isColorDefaultInterior = true;
            }
            try
            {
                CustomColorInterior = System.Drawing.Color.FromArgb(int.Parse(reader["CustomColorInterior"]));
            }
            catch
            {
                CustomColorInterior = System.Drawing.Color.Gray;
            }
            try
            {
                isColorDefaultSetback = bool.Parse(reader["isColorDefaultSetback"]);
            }
            catch
            {
                isColorDefaultSetback = true;
            }
            try
            {
                CustomColorSetback = System.Drawing.Color.FromArgb(int.Parse(reader["CustomColorSetback"]));
            }
            catch
            {
                CustomColorSetback = System.Drawing.Color.Gray;
            }
            OpenSpaceType = StringToOpenSpaceType(reader["OpenSpaceType"]);
            try
            {
                ExplodedHeight = float.Parse(reader["ExplodedHeight"]);
            }
            catch
            {
                ExplodedHeight = 50;
            }
            try
            {
                // A missing value means no floor is exploded.
                ExplodedFloorIndex = int.Parse(reader["ExplodedFloorIndex"]);
            }
            catch
            {
                ExplodedFloorIndex = int.MaxValue;
            }
            try
            {
                isDefaultNumberOfUnits = bool.Parse(reader["isDefaultNumberOfUnits"]);
            }
            catch
            {
                isDefaultNumberOfUnits = true;
            }
            try
            {
                isDefaultResidentialDensity = bool.Parse(reader["isDefaultResidentialDensity"]);
            }
            catch
            {
                isDefaultResidentialDensity = true;
            }
            try
            {
                isDefaultPlotSize = bool.Parse(reader["isDefaultPlotSize"]);
            }
            catch
            {
                isDefaultPlotSize = true;
            }
            try
            {
                isDefaultUnitFloorArea = bool.Parse(reader["isDefaultUnitFloorArea"]);
            }
            catch
            {
                isDefaultUnitFloorArea = true;
            }
            try
            {
                isDefaultGFA = bool.Parse(reader["isDefaultGFA"]);
            }
            catch
            {
                isDefaultGFA = true;
            }
            try
            {
                isDefaultHabitableRoomsNumber = bool.Parse(reader["isDefaultHabitableRoomsNumber"]);
            }
            catch
            {
                isDefaultHabitableRoomsNumber = true;
            }
            try
            {
                isDefaultHabitableRoomsDensity = bool.Parse(reader["isDefaultHabitableRoomsDensity"]);
            }
            catch
            {
                isDefaultHabitableRoomsDensity = true;
            }
            try
            {
                isDefaultHabitableRoomsSize = bool.Parse(reader["isDefaultHabitableRoomsSize"]);
            }
            catch
            {
                isDefaultHabitableRoomsSize = true;
            }
            try
            {
                isDefaultBlockDepth = bool.Parse(reader["isDefaultBlockDepth"]);
            }
            catch
            {
                isDefaultBlockDepth = true;
            }
            try
            {
                isDefaultFloorAreaRatio = bool.Parse(reader["isDefaultFloorAreaRatio"]);
            }
            catch
            {
                isDefaultFloorAreaRatio = true;
            }
            try
            {
                isDefaultWidth = bool.Parse(reader["isDefaultWidth"]);
            }
            catch
            {
                isDefaultWidth = true;
            }
            try
            {
                CycleParkingSpaces = float.Parse(reader["CycleParkingSpaces"]);
            }
            catch
            {
                CycleParkingSpaces = 0;
            }
            try
            {
                ParkingSpacesAdditional = float.Parse(reader["ParkingSpacesAdditional"]);
            }
            catch
            {
                ParkingSpacesAdditional = 0;
            }

            Movement.Load(reader);

            //Read subtree with reader created above
            reader = reader.ReadSubtree();

            //Read elements until reach end of subtree
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "CostValueItemCollectionData":
                            CostsValues.Load(reader);
                            break;
                        case "DefaultCostsValues":
                            DefaultCostsValues.Load(reader);
                            break;
                        case "FloorDataBlock":
                            FloorDataBlock.Load(reader, false);
                            break;
                        case "FloorData":
                            tempFloorData = new FloorData();
                            tempFloorData.Load(reader, false);
                            // Floors, basements and mixed layers are appended, so their order in
                            // the file defines their indices.
                            Floors.Add(tempFloorData);
                            break;
                        case "BasementData":
                            tempFloorData = new FloorData();
                            tempFloorData.Load(reader, false);
                            Basements.Add(tempFloorData);
                            break;
                        case "MixedUseFloorData":
                            tempFloorData = new FloorData();
                            tempFloorData.Load(reader, false);
                            MixedUseFloorData.Add(tempFloorData);
                            break;
                        case "BlockAppearanceData":
                            BlockAppearance.Load(reader);
                            break;
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
