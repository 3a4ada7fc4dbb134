using System;
using System.Linq;
using System.Drawing;
using System.Xml;
using TorraVia.DataStructures.Appraisal;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.GraphicsObjects;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.GeneralObjects;
using SharpDX;
using Color = System.Drawing.Color;

namespace TorraVia.DataStructures
{
    /// <summary>
    /// This class defines the default values used when creating new city objects.
    /// </summary>
    public class DefaultsData
    {
        /// <summary>Defines a default Pavement carriageway.</summary>
        public RouteSectionData DefaultPavement;

        /// <summary>Defines a default Carriageway.</summary>
        public RouteSectionData DefaultCarriageway;

        /// <summary>Defines a reservation for Car Parking between Carriageways.</summary>
        public RouteSectionData DefaultReservation;

        /// <summary>Defines a shared carriageway for Vehicles and Cycles.</summary>
        public RouteSectionData DefaultShared;

        /// <summary>Defines a Bus Lane in a carriageway.</summary>
        public RouteSectionData DefaultBusLane;

        /// <summary>Defines a Cycle Lane in a carriageway.</summary>
        public RouteSectionData DefaultCycleLane;

        /// <summary>Defines a Parking Lane in a carriageway.</summary>
        public RouteSectionData DefaultParking;

        /// <summary>Defines a colour used to shade a block's exterior floor area.</summary>
        public Color ShadowColor = Color.LightGray;

        /// <summary>Indicates whether to display ground floor area.</summary>
        public bool isShowShadow = true;

        /// <summary>
        /// Defines the default floors for new blocks.
        /// </summary>
        public FloorData[] DefaultFloorData;

        /// <summary>Defines the floor which will be applied when adding new floors to blocks.</summary>
        public FloorData.UseTypes DefaultFloorUse = FloorData.UseTypes.C3Residential;

        /// <summary>
        /// Defines the custom land use ID of the default floor land use.
        /// </summary>
        public long DefaultFloorCustomUseID = -1;

        /// <summary>Defines the floor to be applied when adding new detached blocks.</summary>
        public FloorData DefaultFloorDataDetached = new FloorData();

        /// <summary>Defines the floor to be applied when adding new open space blocks.</summary>
        public FloorData DefaultFloorDataOpenSpace = new FloorData();

        /// <summary>Defines the floor which to be applied when adding new terraced blocks.</summary>
        public FloorData DefaultFloorDataTerraced = new FloorData();

        /// <summary>
        /// Indicates whether to use a simplified occupancy density scenario.
        /// </summary>
        public bool isOccupancySimple;

        /// <summary>
        /// Defines the simple residential occupancy density.
        /// </summary>
        public double OccupancyC3Simple = 2d;

        /// <summary>
        /// Defines the live/work residential occupancy density.
        /// </summary>
        public double OccupancyLiveWork = 7d;

        /// <summary>
        /// Defines the default settings of new nodes.
        /// </summary>
        public NodeData DefaultNode;

        /// <summary>
        /// Defines the default settings of new routes.
        /// </summary>
        public RouteData DefaultRoute;

        /// <summary>
        /// Defines the default open space colours used when displaying open space blocks.
        /// </summary>
        public Color[] DefaultOpenSpaceColors;

        /// <summary>
        /// Defines the default colour of mixed land-use blocks.
        /// </summary>
        public Color DefaultColorMixedLandUseBlock;

        /// <summary>
        /// Defines the default settings of new City trees.
        /// </summary>
        public TreeData DefaultTree;

        /// <summary>
        /// Defines the default random seed used when displaying trees in 3D.
        /// </summary>
        public int DefaultTreeSeed;

        /// <summary>
        /// Defines the default settings of new City items.
        /// </summary>
        public CityItemData DefaultCityItem;

        /// <summary>
        /// Defines the default settings of new General Objects.
        /// </summary>
        public GeneralObjectData DefaultGeneralObject;

        /// <summary>
        /// Defines the default settings of new isovist graphics.
        /// </summary>
        public GraphicsObjectData DefaultGraphicsIsovist;

        /// <summary>
        /// Defines the default settings of new landmark graphics.
        /// </summary>
        public GraphicsObjectData DefaultGraphicsLandmark;

        /// <summary>
        /// Defines the default settings of new arrow graphics.
        /// </summary>
        public GraphicsObjectData DefaultGraphicsArrow;

        /// <summary>
        /// Defines the default settings of new place graphics.
        /// </summary>
        public GraphicsObjectData DefaultGraphicsPlace;

        /// <summary>
        /// Defines the default movement widths of nodes.
        /// </summary>
        public MovementData DefaultMovementNode;

        /// <summary>
        /// Defines the default movement widths of routes.
        /// </summary>
        public MovementData DefaultMovementRoute;

        /// <summary>
        /// Defines the default movement widths of city items.
        /// </summary>
        public MovementData DefaultMovementCityItem;

        /// <summary>
        /// Defines the default movement widths of blocks.
        /// </summary>
        public MovementData[] DefaultMovementBlock;

        /// <summary>
        /// Defines the default movement widths of floors.
        /// </summary>
        public MovementData[] DefaultMovementFloorData;
 
        /// <summary>
        /// Defines the default starting period used for costs and values.
        /// </summary>
        public DateTime AppraisalStartingDate;

        /// <summary>
        /// Defines the default interest rate for costs and values.
        /// </summary>
        public double AppraisalInterestRate;

        /// <summary>
        /// Defines the additional fraction of floor area added to the building costs if it contains a basement or storeys below ground level.
        /// </summary>
        public double AppraisalBasementAdditionalCostFraction;

        /// <summary>
        /// Defines the additional total building cost added for all buildings.
        /// </summary>
        public double AppraisalConstructionAdditionalCost;

        /// <summary>
        /// Defines the additional building cost per storey added for all buildings.
        /// </summary>
        public double AppraisalConstructionAdditionalCostStoreys;
        
        /// <summary>
        /// Defines a collection of default cost and value items attributable to all City objects.
        /// </summary>
        public CostValueItemCollectionData DefaultCostValueItemsCity;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to Group nodes.
        /// </summary>
        public CostValueItemCollectionData DefaultCostValueItemsGroup;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to Phase nodes.
        /// </summary>
        public CostValueItemCollectionData DefaultCostValueItemsPhase;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to generic Nodes.
        /// </summary>
        public CostValueItemCollectionData DefaultCostValueItemsNode;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to signal-controlled Nodes.
        /// </summary>
        public CostValueItemCollectionData DefaultCostValueItemsNodeSignalControlled;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to generic Routes.
        /// </summary>
        public CostValueItemCollectionData DefaultCostValueItemsRoute;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to all Blocks.
        /// </summary>
        public CostValueItemCollectionData DefaultCostValueItemsBlock;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to all Floor use subdivisions.
        /// </summary>
        public CostValueItemCollectionData DefaultCostValueItemsFloorSubdiv;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to all Floors.
        /// </summary>
        public CostValueItemCollectionData DefaultCostValueItemsFloor;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to all subdivision Floors.
        /// </summary>
        public CostValueItemCollectionData DefaultCostValueItemsSubdiv;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to specific Block types.
        /// </summary>
        public CostValueItemCollectionData[] DefaultCostValueItemsBlocks;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to specific Open Space types.
        /// </summary>
        public CostValueItemCollectionData[] DefaultCostValueItemsOpenSpaces;

        /// <summary>
        /// Defines a collection of default cost and value items attributable to specific Land Uses.
        /// </summary>
        public CostValueItemCollectionData[] DefaultCostValueItemsLandUses;

        /// <summary>
        /// Initiate the city defaults.
        /// </summary>
        public DefaultsData()
        {
            // Initialize Route 
            DefaultPavement = new RouteSectionData(RouteSectionData.RouteSectionType.Pavement);
            DefaultCarriageway = new RouteSectionData(RouteSectionData.RouteSectionType.Carriageway);
            DefaultReservation = new RouteSectionData(RouteSectionData.RouteSectionType.Reservation);
            DefaultShared = new RouteSectionData(RouteSectionData.RouteSectionType.Shared);
            DefaultBusLane = new RouteSectionData(RouteSectionData.RouteSectionType.BusLane);
            DefaultCycleLane = new RouteSectionData(RouteSectionData.RouteSectionType.CycleLane);
            DefaultParking = new RouteSectionData(RouteSectionData.RouteSectionType.Parking);

            // Initialize Floor data
            int numLandUses = Enum.GetValues(typeof(FloorData.UseTypes)).Length;
            DefaultFloorData = new FloorData[numLandUses];
            // Each entry's Use is set from the enum value at the same position, so
            // DefaultFloorData[i] matches the i-th declared land use.
            for (int i = 0; i <= (numLandUses - 1); i++)
            {
                DefaultFloorData[i] = new FloorData();     // Initialize FloorData
                DefaultFloorData[i].Use = (FloorData.UseTypes)Enum.GetValues(typeof(FloorData.UseTypes)).GetValue(i);
            }
            
            DefaultNode = new NodeData();

            // Initialize Route default.
            DefaultRoute = new RouteData();
            // The previous line's RouteData is discarded at once; this one starts with a
            // zero-width section list, and four sections are then added.
            DefaultRoute = new RouteData(0, 0, 0, 0, 0, 0, 0, false);
            DefaultRoute.Name = "Route 1";
            DefaultRoute.Type = "Small Residential Street";
            // This builds a 2.5 + 3.5 + 3.5 + 2.5 = 12 m cross section, with the pavement
            // carriageway raised 0.15.
            DefaultRoute.Add(RouteSectionData.RouteSectionType.Pavement, 2.5F, 0.15F);
            DefaultRoute.Add(RouteSectionData.RouteSectionType.Carriageway, 3.5F, 0.0F);
            DefaultRoute.Add(RouteSectionData.RouteSectionType.Carriageway, 3.5F, 0.0F);
            DefaultRoute.Add(RouteSectionData.RouteSectionType.Pavement, 2.5F, 0.15F);

            // Indices 0 to 3 follow the order of the Add calls above.
            DefaultRoute[0].AppearanceShading = "Herringbone";
            DefaultRoute[1].AppearanceShading = "Asphalt";
            DefaultRoute[2].AppearanceShading = "Asphalt";
            DefaultRoute[3].AppearanceShading = "Herringbone";

            // Open space default colours
            numLandUses = Enum.GetValues(typeof(BlockData.OpenSpaceTypes)).Length;
            DefaultOpenSpaceColors = new Color[numLandUses];
            for (int i = 0; i < DefaultOpenSpaceColors.Length; i++) DefaultOpenSpaceColors[i] = Color.Green;
            DefaultColorMixedLandUseBlock = Color.Gray;

            DefaultTree = new TreeData();
            DefaultTree.Name = "Tree 1";

            DefaultCityItem = new CityItemData();
            CityItemCollectionData CityItems = new CityItemCollectionData();
            // This collection is new and empty, so the name is based only on "City Item".
            DefaultCityItem.Name = CityItems.GetNextAvailableCityItemName("City Item");

            DefaultGeneralObject = new GeneralObjectData();

            // Graphics
            int i_ = 0;
            DefaultGraphicsIsovist = new GraphicsObjectData(GraphicsObjectData.GraphicsObjectTypes.Isovist);
            DefaultGraphicsIsovist.Name = "Isovist 1";
            DefaultGraphicsIsovist.Transparency = 60;
            DefaultGraphicsIsovist.Color1 = Color.LawnGreen;
            DefaultGraphicsIsovist.Position = new Vector3(0, 0, 1);
            DefaultGraphicsIsovist.Thickness = 1;

            DefaultGraphicsLandmark = new GraphicsObjectData(GraphicsObjectData.GraphicsObjectTypes.Landmark);
            DefaultGraphicsLandmark.Name = "Landmark 1";
            DefaultGraphicsLandmark.Size = 18;
            DefaultGraphicsLandmark.Thickness = 1;
            DefaultGraphicsLandmark.Color1 = Color.WhiteSmoke;
            DefaultGraphicsLandmark.LandmarkType = GraphicsObjectData.LandmarkTypes.Cross;

            DefaultGraphicsArrow = new GraphicsObjectData(GraphicsObjectData.GraphicsObjectTypes.Arrow);
            DefaultGraphicsArrow.Name = "Arrow 1";
            DefaultGraphicsArrow.Thickness = 1;
            DefaultGraphicsArrow.ArrowWidth = 2;
            DefaultGraphicsArrow.Color1 = Color.SteelBlue;

            DefaultGraphicsPlace = new GraphicsObjectData(GraphicsObjectData.GraphicsObjectTypes.Place);
            DefaultGraphicsPlace.Name = "Place 1";
            DefaultGraphicsPlace.Size = 30;
            DefaultGraphicsPlace.Thickness = 1;
            DefaultGraphicsPlace.CircleWidth = 2;
            DefaultGraphicsPlace.NumberOfSegments = 5;
            DefaultGraphicsPlace.Color1 = Color.Red;
            DefaultGraphicsPlace.PlaceType = GraphicsObjectData.PlaceTypes.BrokenCircle;

            DefaultMovementNode = new MovementData();
            DefaultMovementRoute = new MovementData();
            DefaultMovementCityItem = new MovementData();

            i_ = Enum.GetValues(typeof(BlockData.BlockTypes)).Length;
            DefaultMovementBlock = new MovementData[i_];
            for (int i = 0; i <= i_ - 1; i++) DefaultMovementBlock[i] = new MovementData();

            i_ = Enum.GetValues(typeof(FloorData.UseTypes)).Length;
            DefaultMovementFloorData = new MovementData[i_];
            for (int i = 0; i <= i_ - 1; i++) DefaultMovementFloorData[i] = new MovementData();

            // Appraisal
            AppraisalStartingDate = DateTime.Now.Date;
            AppraisalInterestRate= AppraisalBasementAdditionalCostFraction= AppraisalConstructionAdditionalCost= AppraisalConstructionAdditionalCostStoreys = 0;
            DefaultCostValueItemsCity = new CostValueItemCollectionData();
            DefaultCostValueItemsGroup = new CostValueItemCollectionData();
            DefaultCostValueItemsPhase = new CostValueItemCollectionData();
            DefaultCostValueItemsNode = new CostValueItemCollectionData();
            DefaultCostValueItemsNodeSignalControlled = new CostValueItemCollectionData();
            DefaultCostValueItemsRoute = new CostValueItemCollectionData();
            DefaultCostValueItemsBlock = new CostValueItemCollectionData();
            DefaultCostValueItemsFloorSubdiv = new CostValueItemCollectionData();
            DefaultCostValueItemsFloor = new CostValueItemCollectionData();
            DefaultCostValueItemsSubdiv = new CostValueItemCollectionData();

            i_ = Enum.GetValues(typeof(BlockData.BlockTypes)).Length;
            DefaultCostValueItemsBlocks = new CostValueItemCollectionData[i_];
            for (int i = 0; i <= i_ - 1; i++) DefaultCostValueItemsBlocks[i] = new CostValueItemCollectionData();

            i_ = Enum.GetValues(typeof(BlockData.OpenSpaceTypes)).Length;
            DefaultCostValueItemsOpenSpaces = new CostValueItemCollectionData[i_];
            for (int i = 0; i <= i_ - 1; i++) DefaultCostValueItemsOpenSpaces[i] = new CostValueItemCollectionData();

            i_ = Enum.GetValues(typeof(FloorData.UseTypes)).Length;
            DefaultCostValueItemsLandUses = new CostValueItemCollectionData[i_];
            for (int i = 0; i <= i_ - 1; i++) DefaultCostValueItemsLandUses[i] = new CostValueItemCollectionData();
        }

        /// <summary>
        /// Copies the defaults from one instance to another.
        /// </summary>
        /// <param name="fromDefaults">The defaults to copy from.</param>
        /// <param name="toDefaults">The defaults to copy to.</param>
        public static void Copy(DefaultsData fromDefaults, DefaultsData toDefaults)
        {
            // Copying an instance to itself is skipped; arrays are rebuilt below, while other
            // sub-objects are copied into the target's existing instances.
            if (fromDefaults == toDefaults) return;

            toDefaults.ShadowColor = fromDefaults.ShadowColor;
            toDefaults.isShowShadow = fromDefaults.isShowShadow;

            RouteSectionData.Copy(fromDefaults.DefaultPavement, toDefaults.DefaultPavement);
            RouteSectionData.Copy(fromDefaults.DefaultCarriageway, toDefaults.DefaultCarriageway);
            RouteSectionData.Copy(fromDefaults.DefaultReservation, toDefaults.DefaultReservation);
            RouteSectionData.Copy(fromDefaults.DefaultShared, toDefaults.DefaultShared);
            RouteSectionData.Copy(fromDefaults.DefaultBusLane, toDefaults.DefaultBusLane);
            RouteSectionData.Copy(fromDefaults.DefaultCycleLane, toDefaults.DefaultCycleLane);
            RouteSectionData.Copy(fromDefaults.DefaultParking, toDefaults.DefaultParking);

            // The floor array takes the length of the source array, so files with a different land
            // use count still copy without an index error.
            toDefaults.DefaultFloorData = new FloorData[fromDefaults.DefaultFloorData.Length];
            for (int i = 0; i <= (fromDefaults.DefaultFloorData.Length - 1); i++)
            {
                toDefaults.DefaultFloorData[i] = new FloorData();
                FloorData.CopyFloorData(fromDefaults.DefaultFloorData[i], toDefaults.DefaultFloorData[i]);
            }

            toDefaults.DefaultFloorUse = fromDefaults.DefaultFloorUse;
            toDefaults.DefaultFloorCustomUseID = fromDefaults.DefaultFloorCustomUseID;
            FloorData.CopyFloorData(fromDefaults.DefaultFloorDataDetached, toDefaults.DefaultFloorDataDetached);
            FloorData.CopyFloorData(fromDefaults.DefaultFloorDataOpenSpace, toDefaults.DefaultFloorDataOpenSpace);
            FloorData.CopyFloorData(fromDefaults.DefaultFloorDataTerraced, toDefaults.DefaultFloorDataTerraced);

            toDefaults.isOccupancySimple = fromDefaults.isOccupancySimple;
            toDefaults.OccupancyC3Simple = fromDefaults.OccupancyC3Simple;
            toDefaults.OccupancyLiveWork = fromDefaults.OccupancyLiveWork;

            NodeData.Copy(fromDefaults.DefaultNode, toDefaults.DefaultNode);
            RouteData.Copy(fromDefaults.DefaultRoute, toDefaults.DefaultRoute);

            // Default open space colours
            toDefaults.DefaultOpenSpaceColors = new Color[fromDefaults.DefaultOpenSpaceColors.Length];
            for (int i = 0; i <= (fromDefaults.DefaultOpenSpaceColors.Length - 1); i++)
            {
                toDefaults.DefaultOpenSpaceColors[i] = fromDefaults.DefaultOpenSpaceColors[i];
            }

            TreeData.Copy(fromDefaults.DefaultTree, toDefaults.DefaultTree);
            CityItemData.Copy(fromDefaults.DefaultCityItem, toDefaults.DefaultCityItem);
            GeneralObjectData.Copy(fromDefaults.DefaultGeneralObject, toDefaults.DefaultGeneralObject);
            
            MovementData.Copy(fromDefaults.DefaultMovementNode, toDefaults.DefaultMovementNode);
            MovementData.Copy(fromDefaults.DefaultMovementRoute, toDefaults.DefaultMovementRoute);
            MovementData.Copy(fromDefaults.DefaultMovementCityItem, toDefaults.DefaultMovementCityItem);

            toDefaults.DefaultMovementBlock = new MovementData[fromDefaults.DefaultMovementBlock.Length];
            for (int i = 0; i <= (fromDefaults.DefaultMovementBlock.Length - 1); i++)
            {
                toDefaults.DefaultMovementBlock[i] = new MovementData();
                MovementData.Copy(fromDefaults.DefaultMovementBlock[i], toDefaults.DefaultMovementBlock[i]);
            }

            toDefaults.DefaultMovementFloorData = new MovementData[fromDefaults.DefaultMovementFloorData.Length];
            for (int i = 0; i <= (fromDefaults.DefaultMovementFloorData.Length - 1); i++)
            {
                toDefaults.DefaultMovementFloorData[i] = new MovementData();
                MovementData.Copy(fromDefaults.DefaultMovementFloorData[i], toDefaults.DefaultMovementFloorData[i]);
            }

            toDefaults.AppraisalStartingDate = fromDefaults.AppraisalStartingDate;
            toDefaults.AppraisalInterestRate = fromDefaults.AppraisalInterestRate;
            toDefaults.AppraisalBasementAdditionalCostFraction = fromDefaults.AppraisalBasementAdditionalCostFraction;
            toDefaults.AppraisalConstructionAdditionalCost = fromDefaults.AppraisalConstructionAdditionalCost;
            toDefaults.AppraisalConstructionAdditionalCostStoreys = fromDefaults.AppraisalConstructionAdditionalCostStoreys;

            CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsCity, toDefaults.DefaultCostValueItemsCity);
            CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsGroup, toDefaults.DefaultCostValueItemsGroup);
            CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsPhase, toDefaults.DefaultCostValueItemsPhase);
            CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsNode, toDefaults.DefaultCostValueItemsNode);
            CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsNodeSignalControlled, toDefaults.DefaultCostValueItemsNodeSignalControlled);
            CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsRoute, toDefaults.DefaultCostValueItemsRoute);
            CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsBlock, toDefaults.DefaultCostValueItemsBlock);
            CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsFloorSubdiv, toDefaults.DefaultCostValueItemsFloorSubdiv);
            CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsFloor, toDefaults.DefaultCostValueItemsFloor);
            CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsSubdiv, toDefaults.DefaultCostValueItemsSubdiv);

            toDefaults.DefaultCostValueItemsBlocks = new CostValueItemCollectionData[fromDefaults.DefaultCostValueItemsBlocks.Length];
            for (int i = 0; i <= (fromDefaults.DefaultCostValueItemsBlocks.Length - 1); i++)
            {
                toDefaults.DefaultCostValueItemsBlocks[i] = new CostValueItemCollectionData();
                CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsBlocks[i], toDefaults.DefaultCostValueItemsBlocks[i]);
            }

            toDefaults.DefaultCostValueItemsOpenSpaces = new CostValueItemCollectionData[fromDefaults.DefaultCostValueItemsOpenSpaces.Length];
            for (int i = 0; i <= (fromDefaults.DefaultCostValueItemsOpenSpaces.Length - 1); i++)
            {
                toDefaults.DefaultCostValueItemsOpenSpaces[i] = new CostValueItemCollectionData();
                CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsOpenSpaces[i], toDefaults.DefaultCostValueItemsOpenSpaces[i]);
            }

            toDefaults.DefaultCostValueItemsLandUses = new CostValueItemCollectionData[fromDefaults.DefaultCostValueItemsLandUses.Length];
            for (int i = 0; i <= (fromDefaults.DefaultCostValueItemsLandUses.Length - 1); i++)
            {
                toDefaults.DefaultCostValueItemsLandUses[i] = new CostValueItemCollectionData();
                CostValueItemCollectionData.Copy(fromDefaults.DefaultCostValueItemsLandUses[i], toDefaults.DefaultCostValueItemsLandUses[i]);
            }
        }

        /// <summary>
        /// Return the default graphics object for the given input type
        /// </summary>
        /// <param name="aType">The Graphics Type</param>
        /// <returns>the default graphics object for the given input type</returns>
        public GraphicsObjectData GetDefaultGraphicsObject(GraphicsObjectData.GraphicsObjectTypes aType)
        {
            // Returns the shared default instance itself, so changes made by callers change the
            // default.
            if(aType == GraphicsObjectData.GraphicsObjectTypes.Arrow)
            {
                return DefaultGraphicsArrow;
            }
            else if(aType == GraphicsObjectData.GraphicsObjectTypes.Isovist)
            {
                return DefaultGraphicsIsovist;
            }
            else if(aType == GraphicsObjectData.GraphicsObjectTypes.Landmark)
            {
                return DefaultGraphicsLandmark;
            }
            else if(aType == GraphicsObjectData.GraphicsObjectTypes.Place)
            {
                return DefaultGraphicsPlace;
            }
            return null;
        }

        /// <summary>
        /// Return the default floor use (detached, open spaces and terraced only) for the given input block type.
        /// </summary>
        /// <param name="aType">The block type</param>
        /// <returns>The default floor data for the given block type, or null if not found.</returns>
        public FloorData GetDefaultBlockFloorUse(BlockData.BlockTypes aType)
        {
            // Only these three block types have a single default floor; any other type returns
            // null.
            if (aType == BlockData.BlockTypes.OpenSpace)
            {
                return DefaultFloorDataOpenSpace;
            }
            else if (aType == BlockData.BlockTypes.Detached)
            {
                return DefaultFloorDataDetached;
            }
            else if (aType == BlockData.BlockTypes.PerimeterTerraced)
            {
                return DefaultFloorDataTerraced;
            }
            return null;
        }

        /// <summary>
        /// Returns the color of the default floor use specified by the given land use.
        /// </summary>
        /// <param name="UseType">The land use type.</param>
        /// <returns>Returns the color of the default floor use specified by the given land use, or white if not found.</returns>
        public Color GetDefaultFloorUseColor(FloorData.UseTypes UseType)
        {
            // Returns the first entry whose Use matches; if none matches, the result is white.
            for (int i = 0; i <= (DefaultFloorData.Length - 1); i++)
                if (DefaultFloorData[i].Use == UseType) return DefaultFloorData[i].FloorColour;
            
            return Color.White;
        }
        
        /// <summary>
        /// Returns the FloorData object identified by the land use specified by the given floor data.
        /// </summary>
        /// <param name="aFloorData">The FloorData object used to determine the land use, or customized land use.</param>
        /// <returns>Returns the FloorData object identified by the land use specified by the given floor data, or null if not found.</returns>
        public FloorData GetDefaultFloorUse(FloorData aFloorData)
        {
            // A custom land use is looked up in the singleton library; the non-custom path returns
            // null if no entry has this Use.
            if (!aFloorData.isCustomLandUse)
            {
                for (int i = 0; i <= (DefaultFloorData.Length - 1); i++)
                    if (DefaultFloorData[i].Use == aFloorData.Use) return DefaultFloorData[i];
            }
            else
            {
                return CustomLandUsesLibraryData.Instance.GetLandUseFromID(aFloorData.CustomLandUseID).DefaultFloorData;
            }
            
            return null;
        }

        /// <summary>
        /// Returns the ResourceUseData object identified by the land use specified by the given floor data.
        /// </summary>
        /// <param name="aBlockData">The BlockData object used to determine the type of block, and identify the resource use.</param>
        /// <param name="aFloorData">The (child) FloorData object used to determine the land use, or customized land use.</param>
        /// <returns>Returns the ResourceUseData used to store the calculated total resource use of the specified block or land use.</returns>
        public ResourceUseData GetDefaultTotalResourceUse(BlockData aBlockData, FloorData aFloorData)
        {
            ResourceUseData results = new ResourceUseData(ResourceUseData.ResourceUseDataType.Total);
            double Population;
            
            if (aBlockData.Type == BlockData.BlockTypes.OpenSpace || aBlockData.Type == BlockData.BlockTypes.Detached || aBlockData.Type == BlockData.BlockTypes.PerimeterTerraced)
            {
                FloorData TempFloorData = new FloorData();
                // Before reassigning from the defaults, TempFloorData is replaced by the per-type
                // default; the new FloorData above is only a placeholder.
                if (aBlockData.Type == BlockData.BlockTypes.OpenSpace) TempFloorData = DefaultFloorDataOpenSpace;
                if (aBlockData.Type == BlockData.BlockTypes.Detached) TempFloorData = DefaultFloorDataDetached;
                if (aBlockData.Type == BlockData.BlockTypes.PerimeterTerraced) TempFloorData = DefaultFloorDataTerraced;

                // The total figures are copied first; a per-area, per-person or per-unit mode then
                // overwrites them with the scaled rate. For example, a per-area rate of 2 on a GFA
                // of 500 scales to 1000.
                ResourceUseData.CopyResourceUseData(TempFloorData.ResourceTotal, results);
                
                if (TempFloorData.ResourceUseType == ResourceUseData.ResourceUseDataType.PerArea)
                    ResourceUseData.CopyAndScaleResourceUseData(TempFloorData.ResourcePerArea, results, aBlockData.GFA);

                if (TempFloorData.ResourceUseType == ResourceUseData.ResourceUseDataType.PerPerson)
                    ResourceUseData.CopyAndScaleResourceUseData(TempFloorData.ResourcePerPerson, results, aBlockData.GetPopulation(this, out Population));

                if (TempFloorData.ResourceUseType == ResourceUseData.ResourceUseDataType.PerUnit)
                    ResourceUseData.CopyAndScaleResourceUseData(TempFloorData.ResourcePerUnit, results, aBlockData.GetNumberOfUnits(out Population));
            }
            else
            {
                // Other blocks use the land use of the given floor, so aFloorData must not be
                // null; a null result from GetDefaultFloorUse would fail on the next line.
                FloorData TempFloorData = GetDefaultFloorUse(aFloorData);

                ResourceUseData.CopyResourceUseData(TempFloorData.ResourceTotal, results);

                if (TempFloorData.ResourceUseType == ResourceUseData.ResourceUseDataType.PerArea)
                    ResourceUseData.CopyAndScaleResourceUseData(TempFloorData.ResourcePerArea, results, aFloorData.GFA);

                if (TempFloorData.ResourceUseType == ResourceUseData.ResourceUseDataType.PerPerson)
                    ResourceUseData.CopyAndScaleResourceUseData(TempFloorData.ResourcePerPerson, results, aFloorData.GetPopulation(this, out Population));

                if (TempFloorData.ResourceUseType == ResourceUseData.ResourceUseDataType.PerUnit)
                    ResourceUseData.CopyAndScaleResourceUseData(TempFloorData.ResourcePerUnit, results, aFloorData.NumberOfUnits);
            }

            return results;
        }

        /// <summary>
        /// Returns the appropriate default cost and value item collection data identified by the given type of city object.
        /// </summary>
        /// <param name="ParentObject">The type of system object used when accessing the corresponding default cost and value items.</param>
        /// <param name="isSubdivision">Flag specifying whether the collection is for a subdivision floor.</param>
        /// <param name="SecondaryCVICD">Output collection used to provide sub collections, for example of block type.</param>
        /// <param name="TertiaryCVICD">Output collection used to provide further sub collections, for example of open spaces.</param>
        /// <returns>Returns the corresponding default cost and value item collection data, or null if not found.</returns>
        public CostValueItemCollectionData GetDefaultCostValueItemCollectionData(object ParentObject, bool isSubdivision,
            out CostValueItemCollectionData SecondaryCVICD, out CostValueItemCollectionData TertiaryCVICD)
        {
            SecondaryCVICD = null;
            TertiaryCVICD = null;

            Type t = ParentObject.GetType();
            // Exact type match; a subclass of any of these types falls through to null.
            if (t == typeof(MainDataStructure))
            {
                return DefaultCostValueItemsCity;
            }
            else if (t == typeof(GroupData))
            {
                return DefaultCostValueItemsGroup;
            }
            else if (t == typeof(PhaseData))
            {
                return DefaultCostValueItemsPhase;
            }
            else if (t == typeof(NodeData))
            {
                if (((NodeData)ParentObject).isSignalControlled)
                    return DefaultCostValueItemsNodeSignalControlled;
                else
                    return DefaultCostValueItemsNode;
            }
            else if (t == typeof(RouteData))
            {
                return DefaultCostValueItemsRoute;
            }
            else if (t == typeof(BlockData))
            {
                BlockData tempBlock = (BlockData)ParentObject;
                // GetHashCode on an enum returns its underlying integer, so this indexes the
                // per-block-type array in declaration order; it assumes the enum values run
                // 0..N-1.
                SecondaryCVICD = DefaultCostValueItemsBlocks[tempBlock.Type.GetHashCode()];

                if (tempBlock.Type == BlockData.BlockTypes.OpenSpace)
                    TertiaryCVICD = DefaultCostValueItemsOpenSpaces[tempBlock.OpenSpaceType.GetHashCode()];
                
                return DefaultCostValueItemsBlock;
            }
            else if (t == typeof(FloorData))
            {
                FloorData tempFloorData = (FloorData)ParentObject;

                if (tempFloorData.isCustomLandUse)
                {
                    // Custom land uses draw their secondary items from the custom library entry
                    // rather than from this class; an unknown ID fails on the returned entry.
                    SecondaryCVICD = CustomLandUsesLibraryData.Instance.GetLandUseFromID(tempFloorData.CustomLandUseID).DefaultFloorData.CostsValues;
                }
                else
                {
                    // The per-land-use array is indexed by the enum's integer value and was sized
                    // from the UseTypes count in the constructor.
                    SecondaryCVICD = DefaultCostValueItemsLandUses[tempFloorData.Use.GetHashCode()];
                }

                if (isSubdivision) TertiaryCVICD = DefaultCostValueItemsSubdiv;
                else TertiaryCVICD = DefaultCostValueItemsFloor;

                // For floors, the general floor/subdivision collection is the primary result, the
                // land use collection is the secondary, and either the floor or the subdivision
                // collection is the tertiary.
                return DefaultCostValueItemsFloorSubdiv;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a new ID for a cost value item. Ensures that no other default cost value item has the same ID.
        /// </summary>
        /// <returns>Returns a new unique ID for a cost value item.</returns>
        public long GetNewDefaultCostValueItemID()
        {
            // The seed is TickCount, so two calls within the same tick produce the same sequence.
            Random rand = new Random(Environment.TickCount);
            long newID = 0;

            bool isDuplicateFound = false;
            // Up to 101 attempts are made; if all of them collide, the last candidate is returned
            // even though it is a duplicate.
            for (int i = 0; i <= 100; i++)
            {
                // Candidates lie between 0 and 999,999,999.
                newID = (long)(1000000000 * rand.NextDouble());
                isDuplicateFound = false;

                // Every default collection is searched, so the ID is unique across all default
                // cost and value items, not just one collection.
                if (DefaultCostValueItemsCity.GetIndexFromID(newID) >= 0) isDuplicateFound = true;
                if (DefaultCostValueItemsGroup.GetIndexFromID(newID) >= 0) isDuplicateFound = true;
                if (DefaultCostValueItemsPhase.GetIndexFromID(newID) >= 0) isDuplicateFound = true;
                if (DefaultCostValueItemsNode.GetIndexFromID(newID) >= 0) isDuplicateFound = true;
                if (DefaultCostValueItemsNodeSignalControlled.GetIndexFromID(newID) >= 0) isDuplicateFound = true;
                if (DefaultCostValueItemsRoute.GetIndexFromID(newID) >= 0) isDuplicateFound = true;
                if (DefaultCostValueItemsBlock.GetIndexFromID(newID) >= 0) isDuplicateFound = true;
                if (DefaultCostValueItemsFloorSubdiv.GetIndexFromID(newID) >= 0) isDuplicateFound = true;
                if (DefaultCostValueItemsFloor.GetIndexFromID(newID) >= 0) isDuplicateFound = true;
                if (DefaultCostValueItemsSubdiv.GetIndexFromID(newID) >= 0) isDuplicateFound = true;

                for (int n = 0; n <= (DefaultCostValueItemsBlocks.Length - 1); n++)
                    if (DefaultCostValueItemsBlocks[n].GetIndexFromID(newID) >= 0) isDuplicateFound = true;

                for (int n = 0; n <= (DefaultCostValueItemsOpenSpaces.Length - 1); n++)
                    if (DefaultCostValueItemsOpenSpaces[n].GetIndexFromID(newID) >= 0) isDuplicateFound = true;

                for (int n = 0; n <= (DefaultCostValueItemsLandUses.Length - 1); n++)
                    if (DefaultCostValueItemsLandUses[n].GetIndexFromID(newID) >= 0) isDuplicateFound = true;

                if (!isDuplicateFound) break;
            }

            return newID;
        }

        /// <summary>
        /// Ensures that the default objects' group and phase references are within the range of the current groups collection.
        /// </summary>
        /// <param name="Groups">The current groups collection data.</param>
        /// <param name="Phases">The current phases collection data.</param>
        public void AdjustGroupsPhases(GroupCollectionData Groups, PhaseCollectionData Phases)
        {
            // Nodes
            if (Groups.GetIndexFromID(DefaultNode.GroupID) == -1) DefaultNode.GroupID = Groups[0].ID;
            if (Phases.GetIndexFromID(DefaultNode.PhaseID) == -1) DefaultNode.PhaseID = Phases[0].ID;

            // Routes
            if (Groups.GetIndexFromID(DefaultRoute.GroupID) == -1) DefaultRoute.GroupID = Groups[0].ID;
            if (Phases.GetIndexFromID(DefaultRoute.PhaseID) == -1) DefaultRoute.PhaseID = Phases[0].ID;

            // Trees
            if (Groups.GetIndexFromID(DefaultTree.GroupID) == -1) DefaultTree.GroupID = Groups[0].ID;
            if (Phases.GetIndexFromID(DefaultTree.PhaseID) == -1) DefaultTree.PhaseID = Phases[0].ID;

            // City Items
            if (Groups.GetIndexFromID(DefaultCityItem.GroupID) == -1) DefaultCityItem.GroupID = Groups[0].ID;
            if (Phases.GetIndexFromID(DefaultCityItem.PhaseID) == -1) DefaultCityItem.PhaseID = Phases[0].ID;

            // General Objects
            if (Groups.GetIndexFromID(DefaultGeneralObject.GroupID) == -1) DefaultGeneralObject.GroupID = Groups[0].ID;
            if (Phases.GetIndexFromID(DefaultGeneralObject.PhaseID) == -1) DefaultGeneralObject.PhaseID = Phases[0].ID;

            // Graphic Objects
            if (Groups.GetIndexFromID(DefaultGraphicsArrow.GroupID) == -1) DefaultGraphicsArrow.GroupID = Groups[0].ID;
            if (Phases.GetIndexFromID(DefaultGraphicsArrow.PhaseID) == -1) DefaultGraphicsArrow.PhaseID = Phases[0].ID;
            if (Groups.GetIndexFromID(DefaultGraphicsIsovist.GroupID) == -1) DefaultGraphicsIsovist.GroupID = Groups[0].ID;
            if (Phases.GetIndexFromID(DefaultGraphicsIsovist.PhaseID) == -1) DefaultGraphicsIsovist.PhaseID = Phases[0].ID;
            if (Groups.GetIndexFromID(DefaultGraphicsLandmark.GroupID) == -1) DefaultGraphicsLandmark.GroupID = Groups[0].ID;
            if (Phases.GetIndexFromID(DefaultGraphicsLandmark.PhaseID) == -1) DefaultGraphicsLandmark.PhaseID = Phases[0].ID;
            if (Groups.GetIndexFromID(DefaultGraphicsPlace.GroupID) == -1) DefaultGraphicsPlace.GroupID = Groups[0].ID;
            if (Phases.GetIndexFromID(DefaultGraphicsPlace.PhaseID) == -1) DefaultGraphicsPlace.PhaseID = Phases[0].ID;
        }

        /// <summary>
        /// Returns the car parking employment/occupancy density.
        /// </summary>
        /// <returns>Returns the car parking employment/occupancy density, or 0 if not found.</returns>
        public double GetCarParkEmploymentDensity()
        {
            for (int i = 0; i <= (DefaultFloorData.Length - 1); i++)
            {
                if (DefaultFloorData[i].Use == FloorData.UseTypes.CarPark)
                {
                    return DefaultFloorData[i].OccupancyNumber;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the employment/occupancy density corresponding to the land use specified by the given floor data.
        /// </summary>
        /// <param name="aFloorData">The floor data specifying the land use to access.</param>
        /// <returns>Returns the employment/occupancy density.</returns>
        public double GetEmploymentDensity(FloorData aFloorData)
        {
            if (!aFloorData.isCustomLandUse)
            {
                for (int i = 0; i <= (DefaultFloorData.Length - 1); i++)
                {
                    if (DefaultFloorData[i].Use == aFloorData.Use)
                        return DefaultFloorData[i].OccupancyNumber;
                }
            }
            else
            {
                return CustomLandUsesLibraryData.Instance.GetLandUseFromID(aFloorData.CustomLandUseID).DefaultFloorData.OccupancyNumber;
            }
            return 0;
        }

        /// <summary>
        /// Returns the occupancy/employment density corresponding to the land use specified by the given floor data,
        /// nd accounts for the simple occupancy flag settings.
        /// </summary>
        /// <param name="aFloorData">The floor data specifying the land use to access.</param>
        /// <returns>Returns the occupancy/employment density corresponding to the land use specified by the given floor data,
        /// nd accounts for the simple occupancy flag settings.</returns>
        public double GetResidentialDensity(FloorData aFloorData)
        {
            // Simple mode applies OccupancyC3Simple even to non-residential floors, which the
            // non-simple branch would give 0.
            if (isOccupancySimple)
            {
                return OccupancyC3Simple;
            }
            else
            {
                if (aFloorData.isResidential) return GetDefaultFloorUse(aFloorData).OccupancyNumber;
                else return 0;
            }
        }

        /// <summary>
        /// Returns the estimated population, based on the floor data, number of floor units, and net floor area.
        /// </summary>
        /// <param name="aFloorData">The floor data used to get the residential/non-residential land use to access.</param>
        /// <param name="NumberOfUnits">The number of floor units.</param>
        /// <param name="NetFloorArea">The net floor area on the floor.</param>
        /// <returns>Returns the estimated population, based on the floor data, number of floor units, and net floor area.</returns>
        public double GetEstimatedPopulation(FloorData aFloorData, double NumberOfUnits, double NetFloorArea)
        {
            double Result = 0;

            if (aFloorData.isResidential != true)
            {
                Result = GetEmploymentDensity(aFloorData);
            
                // Non-residential occupancy is expressed as area per person, so NFA is divided by
                // it; for example, 1200 m² at 12 m² per person gives 100. A density of 0 or below
                // leaves the result at 0.
                if (Result > 0)
                    Result = NetFloorArea / Result;
            }

            // LiveWork floors add a residential term on top of the employment term; residential
            // floors get only units times density. For example, 10 units at 2.0 add 20.
            if ((aFloorData.isResidential == true) ||
                (aFloorData.isCustomLandUse == false && aFloorData.Use == FloorData.UseTypes.LiveWork)
                )
            {
                Result = Result + (GetResidentialDensity(aFloorData) * NumberOfUnits);
            }

            return Result;
        }

        /// <summary>
        /// Returns the estimated open space population based on the given block's default land use, and net floor area.
        /// </summary>
        /// <param name="aBlockData">The block used to get the default land use, and net floor area.</param>
        /// <returns>Returns the estimated open space population based on the given block's default land use, and net floor area.</returns>
        public double GetEstimatedPopulationODP(BlockData aBlockData)
        {
            double result = 0;

            if (aBlockData.Type == BlockData.BlockTypes.OpenSpace)
            {
                if (aBlockData.OpenSpaceType == BlockData.OpenSpaceTypes.CarPark)
                {
                    result = GetCarParkEmploymentDensity();
                }
                else
                {
                    result = GetDefaultBlockFloorUse(BlockData.BlockTypes.OpenSpace).OccupancyNumber;
                }

                // Open space and car park densities are also area per person; an open space with
                // density 0 or below falls through and returns 0.
                if (result > 0) return (aBlockData.GFA / result);
            }
            
            if (aBlockData.Type == BlockData.BlockTypes.Detached || aBlockData.Type == BlockData.BlockTypes.PerimeterTerraced)
            {
                if (isOccupancySimple)
                    result = OccupancyC3Simple;
                else
                    result = GetDefaultBlockFloorUse(aBlockData.Type).OccupancyNumber;

               // For detached or terraced blocks, population is people per unit times the number
               // of units; for example, 2.0 times 15 gives 30.
               return (result * aBlockData.NumberOfUnits);
            }
            
            return result;
        }

        /// <summary>
        /// Save the object data to the given XML File Writer.
        /// </summary>
        /// <param name="writer">The XMLTextWriter to which the output will be written.</param>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("DefaultsData");

            // Dates and numbers use the current culture's format, and Load parses them the same
            // way, so a file read under a different culture may fail to parse.
            writer.WriteAttributeString("AppraisalStartingDate", AppraisalStartingDate.ToString());
            writer.WriteAttributeString("AppraisalInterestRate", AppraisalInterestRate.ToString());
            writer.WriteAttributeString("AppraisalBasementAdditionalCostFraction", AppraisalBasementAdditionalCostFraction.ToString());
            writer.WriteAttributeString("AppraisalConstructionAdditionalCost", AppraisalConstructionAdditionalCost.ToString());
            writer.WriteAttributeString("AppraisalConstructionAdditionalCostStoreys", AppraisalConstructionAdditionalCostStoreys.ToString());

            // Colours are stored as signed ARGB integers and restored with Color.FromArgb.
            writer.WriteAttributeString("ShadowColor", ShadowColor.ToArgb().ToString());
            writer.WriteAttributeString("isShowShadow", isShowShadow.ToString());
            writer.WriteAttributeString("isOccupancySimple", isOccupancySimple.ToString());
            writer.WriteAttributeString("OccupancyC3Simple", OccupancyC3Simple.ToString());
            writer.WriteAttributeString("OccupancyLiveWork", OccupancyLiveWork.ToString());

            string TmpString;
            // Each open space colour attribute is named after its enum member, so renaming a
            // member drops its saved colour and it falls back to green on load.
            for (int i = 0; i <= (DefaultOpenSpaceColors.Length - 1); i++)
                writer.WriteAttributeString("DefaultOpenSpaceColor" + Enum.GetNames(typeof(BlockData.OpenSpaceTypes)).GetValue(i).ToString(), DefaultOpenSpaceColors[i].ToArgb().ToString());

            DefaultMovementNode.Save(writer, "DefaultMovementNode");
            DefaultMovementRoute.Save(writer, "DefaultMovementRoute");
            DefaultMovementCityItem.Save(writer, "DefaultMovementCityItem");

            for (int i = 0; i <= DefaultMovementBlock.Length - 1; i++)
            {
                // The element names use Enum.GetName with the index as the value, so this assumes
                // the enum values are 0..N-1.
                TmpString = Enum.GetName(typeof(BlockData.BlockTypes), i);
                DefaultMovementBlock[i].Save(writer, "DefaultMovementBlock" + TmpString);
            }

            for (int i = 0; i <= DefaultMovementFloorData.Length - 1; i++)
            {
                TmpString = Enum.GetName(typeof(FloorData.UseTypes), i);
                DefaultMovementFloorData[i].Save(writer, "DefaultMovementFloorData" + TmpString);
            }

            DefaultPavement.Save(writer, "DefaultPavement");
            DefaultCarriageway.Save(writer, "DefaultCarriageway");
            DefaultReservation.Save(writer, "DefaultReservation");
            DefaultShared.Save(writer, "DefaultShared");
            DefaultBusLane.Save(writer, "DefaultBusLane");
            DefaultCycleLane.Save(writer, "DefaultCycleLane");
            DefaultParking.Save(writer, "DefaultParking");
            
            // Every land use floor shares the element name "DefaultFloorUse"; Load matches them
            // back by their Use value, not by position.
            for (int i = 0; i < DefaultFloorData.Length; i++)
                DefaultFloorData[i].Save(writer, "DefaultFloorUse", false);
            
            DefaultFloorDataOpenSpace.Save(writer, "DefaultFloorDataOpenSpace", false);
            DefaultFloorDataTerraced.Save(writer, "DefaultFloorDataTerraced", false);
            DefaultFloorDataDetached.Save(writer, "DefaultFloorDataDetached", false);

            DefaultNode.Save(writer, "DefaultNode");
            DefaultRoute.Save(writer, "DefaultRoute");
            DefaultCityItem.Save(writer, "DefaultCityItem");
            DefaultGeneralObject.Save(writer, "DefaultGeneralObject");

            DefaultCostValueItemsCity.Save(writer, "DefaultCostValueItemsCity");
            DefaultCostValueItemsGroup.Save(writer, "DefaultCostValueItemsGroup");
            DefaultCostValueItemsPhase.Save(writer, "DefaultCostValueItemsPhase");
            DefaultCostValueItemsNode.Save(writer, "DefaultCostValueItemsNode");
            DefaultCostValueItemsNodeSignalControlled.Save(writer, "DefaultCostValueItemsNodeSignalControlled");
            DefaultCostValueItemsRoute.Save(writer, "DefaultCostValueItemsRoute");
            DefaultCostValueItemsBlock.Save(writer, "DefaultCostValueItemsBlock");
            DefaultCostValueItemsFloorSubdiv.Save(writer, "DefaultCostValueItemsFloorSubdiv");
            DefaultCostValueItemsFloor.Save(writer, "DefaultCostValueItemsFloor");
            DefaultCostValueItemsSubdiv.Save(writer, "DefaultCostValueItemsSubdiv");

            for (int i = 0; i <= DefaultCostValueItemsBlocks.Length - 1; i++) DefaultCostValueItemsBlocks[i].Save(writer, "DefaultCostValueItemsBlocks", Enum.GetNames(typeof(BlockData.BlockTypes)).GetValue(i).ToString());
            for (int i = 0; i <= DefaultCostValueItemsOpenSpaces.Length - 1; i++) DefaultCostValueItemsOpenSpaces[i].Save(writer, "DefaultCostValueItemsOpenSpaces", Enum.GetNames(typeof(BlockData.OpenSpaceTypes)).GetValue(i).ToString());
            for (int i = 0; i <= DefaultCostValueItemsLandUses.Length - 1; i++) DefaultCostValueItemsLandUses[i].Save(writer, "DefaultCostValueItemsLandUses", Enum.GetNames(typeof(FloorData.UseTypes)).GetValue(i).ToString());

            writer.WriteEndElement();
        }
        
        /// <summary>
        /// Load the object data from the given XML File Reader.
        /// </summary>
        /// <param name="reader">The XMLReader from which the file's contents will be read.</param>
        public void Load(XmlReader reader)
        {
            int i;
            XmlReader newReader;
            try
            {
                // A missing or unparsable attribute stops this block, so the appraisal fields
                // after the failure keep their earlier values.
                AppraisalStartingDate = DateTime.Parse(reader["AppraisalStartingDate"]);
                AppraisalInterestRate = Double.Parse(reader["AppraisalInterestRate"]);
                AppraisalBasementAdditionalCostFraction = Double.Parse(reader["AppraisalBasementAdditionalCostFraction"]);
                AppraisalConstructionAdditionalCost = Double.Parse(reader["AppraisalConstructionAdditionalCost"]);
                AppraisalConstructionAdditionalCostStoreys = Double.Parse(reader["AppraisalConstructionAdditionalCostStoreys"]);
            }
            catch { }

            try
            {
                ShadowColor = Color.FromArgb(int.Parse(reader["ShadowColor"]));
            }
            catch
            {
                ShadowColor = Color.LightGray;
            }
            isShowShadow = Utils.XML.LoadBool("isShowShadow", true, reader);
            // A missing attribute takes the same value as the constructor: false, 2 and 7.
            isOccupancySimple = Utils.XML.LoadBool("isOccupancySimple", false, reader);
            OccupancyC3Simple = Utils.XML.LoadDouble("OccupancyC3Simple", 2d, reader);
            OccupancyLiveWork = Utils.XML.LoadDouble("OccupancyLiveWork", 7d, reader);
            for (i = 0; i <= DefaultOpenSpaceColors.Length - 1; i++)
                try
                {
                    DefaultOpenSpaceColors[i] = Color.FromArgb(int.Parse(reader["DefaultOpenSpaceColor" + Enum.GetNames(typeof(BlockData.OpenSpaceTypes)).GetValue(i).ToString()]));
                }
                catch
                {
                    DefaultOpenSpaceColors[i] = Color.Green;
                }

            DefaultMovementNode.Load(reader, "DefaultMovementNode");
            DefaultMovementRoute.Load(reader, "DefaultMovementRoute");
            DefaultMovementCityItem.Load(reader, "DefaultMovementCityItem");

            string TmpString;
            for (i = 0; i <= DefaultMovementBlock.Length - 1; i++)
            {
                TmpString = Enum.GetName(typeof(BlockData.BlockTypes), i);
                DefaultMovementBlock[i].Load(reader, "DefaultMovementBlock" + TmpString);
            }

            for (i = 0; i <= DefaultMovementFloorData.Length - 1; i++)
            {
                TmpString = Enum.GetName(typeof(FloorData.UseTypes), i);
                DefaultMovementFloorData[i].Load(reader, "DefaultMovementFloorData" + TmpString);
            }

            // The subtree is walked with a new reader; an element name not listed here is ignored,
            // and elements may come in any order.
            newReader = reader.ReadSubtree();
            bool bAdvanced = false;
            while (bAdvanced || newReader.Read())
            {
                bAdvanced = false;
                if (newReader.NodeType == XmlNodeType.Element)
                {
                    switch (newReader.Name)
                    {
                        case "DefaultPavement":
                            DefaultPavement.Load(newReader);
                            break;
                        case "DefaultCarriageway":
                            DefaultCarriageway.Load(newReader);
                            break;
                        case "DefaultReservation":
                            DefaultReservation.Load(newReader);
                            break;
                        case "DefaultShared":
                            DefaultShared.Load(newReader);
                            break;
                        case "DefaultBusLane":
                            DefaultBusLane.Load(newReader);
                            break;
                        case "DefaultCycleLane":
                            DefaultCycleLane.Load(newReader);
                            break;
                        case "DefaultParking":
                            DefaultParking.Load(newReader);
                            break;
                        case "DefaultFloorUse":
                            FloorData ReadFloor = new FloorData(); // Initialize FloorData
                            ReadFloor.Load(newReader, false);
                            // A saved floor whose Use has no matching entry is dropped; matched
                            // entries are overwritten in place.
                            for (i = 0; i <= DefaultFloorData.Length - 1; i++)
                            {
                                if (ReadFloor.Use == DefaultFloorData[i].Use)
                                {
                                    FloorData.CopyFloorData(ReadFloor, DefaultFloorData[i]);
                                }
                            }
                            break;
                        case "DefaultFloorDataOpenSpace":
                            DefaultFloorDataOpenSpace.Load(newReader, false);
                            break;
                        case "DefaultFloorDataTerraced":
                            DefaultFloorDataTerraced.Load(newReader, false);
                            break;
                        case "DefaultFloorDataDetached":
                            DefaultFloorDataDetached.Load(newReader, false);
                            break;
                        case "DefaultRoute":
                            DefaultRoute.Load(newReader);
                            break;
                        case "DefaultCityItem":
                            DefaultCityItem.Load(newReader);
                            break;
                        case "DefaultGeneralObject":
                            DefaultGeneralObject.Load(newReader);
                            bAdvanced = true;
                            break;
                        case "DefaultCostValueItemsCity":
                            DefaultCostValueItemsCity.Load(newReader);
                            break;
                        case "DefaultCostValueItemsGroup":
                            DefaultCostValueItemsGroup.Load(newReader);
                            break;
                        case "DefaultCostValueItemsPhase":
                            DefaultCostValueItemsPhase.Load(newReader);
                            break;
                        case "DefaultCostValueItemsNode":
                            DefaultCostValueItemsNode.Load(newReader);
                            break;
                        case "DefaultCostValueItemsNodeSignalControlled":
                            DefaultCostValueItemsNodeSignalControlled.Load(newReader);
                            break;
                        case "DefaultCostValueItemsBlock":
                            DefaultCostValueItemsBlock.Load(newReader);
                            break;
                        case "DefaultCostValueItemsRoute":
                            DefaultCostValueItemsRoute.Load(newReader);
                            break;
                        case "DefaultCostValueItemsFloorSubdiv":
                            DefaultCostValueItemsFloorSubdiv.Load(newReader);
                            break;
                        case "DefaultCostValueItemsFloor":
                            DefaultCostValueItemsFloor.Load(newReader);
                            break;
                        case "DefaultCostValueItemsSubdiv":
                            DefaultCostValueItemsSubdiv.Load(newReader);
                            break;
                        case "DefaultCostValueItemsBlocks":
                            // Each per-type collection is matched by its "Type" attribute against
                            // the enum names; an unknown name is ignored.
                            for (i = 0; i <= Enum.GetNames(typeof(BlockData.BlockTypes)).Length - 1; i++)
                            {
                                if (Enum.GetNames(typeof(BlockData.BlockTypes)).GetValue(i).ToString() == newReader["Type"])
                                {
                                    DefaultCostValueItemsBlocks[i].Load(newReader);
                                    break;
                                }
                            }
                            break;
                        case "DefaultCostValueItemsOpenSpaces":
                            for (i = 0; i <= Enum.GetNames(typeof(BlockData.OpenSpaceTypes)).Length - 1; i++)
                            {
                                if (Enum.GetNames(typeof(BlockData.OpenSpaceTypes)).GetValue(i).ToString() == newReader["Type"])
                                {
                                    DefaultCostValueItemsOpenSpaces[i].Load(newReader);
                                    break;
                                }
                            }
                            break;
                        case "DefaultCostValueItemsLandUses":
                            for (i = 0; i <= Enum.GetNames(typeof(FloorData.UseTypes)).Length - 1; i++)
                            {
                                if (Enum.GetNames(typeof(FloorData.UseTypes)).GetValue(i).ToString() == newReader["Type"])
                                {
                                    DefaultCostValueItemsLandUses[i].Load(newReader);
                                    break;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the default settings to the target object.
        /// </summary>
        /// <param name="mainData">The main data structure.</param>
        /// <param name="TargetObject">The target object.</param>
        public void ApplyDefaults(MainDataStructure mainData, object TargetObject)
        {
            if (TargetObject == null) return;

            Type t = TargetObject.GetType();

            if (t == typeof(TreeData))
            {
                TreeData aData = (TreeData)TargetObject;
                TreeData.CopyStats(DefaultTree, aData);
            }
            else if (t == typeof(CityItemData))
            {
                CityItemData aData = (CityItemData)TargetObject;
                CityItemData.CopyStats(DefaultCityItem, aData);
            }
            else if (t == typeof(GeneralObjectData))
            {
                GeneralObjectData aData = (GeneralObjectData)TargetObject;
                GeneralObjectData.CopyStats(DefaultGeneralObject, aData);
            } if (t == typeof(NodeData))
            {
                NodeData aData = (NodeData)TargetObject;
                aData.TransitionDistance = DefaultNode.TransitionDistance;
                aData.isSignalControlled = DefaultNode.isSignalControlled;

                // we also update the corner depths and set their style
                for (int n = 0; n <= mainData.Routes.Count - 1; n++)
                {
                    if (mainData.Routes[n].fromNodeID == aData.ID)
                    {
                        if (mainData.Routes[n].CornerLeftFrom != null)
                            mainData.Routes[n].CornerLeftFrom.CopyFromDefault(DefaultNode);

                        if (mainData.Routes[n].CornerRightFrom != null)
                            mainData.Routes[n].CornerRightFrom.CopyFromDefault(DefaultNode);
                    }

                    if (mainData.Routes[n].toNodeID == aData.ID)
                    {
                        if (mainData.Routes[n].CornerLeftTo != null)
                            mainData.Routes[n].CornerLeftTo.CopyFromDefault(DefaultNode);

                        if (mainData.Routes[n].CornerRightTo != null)
                            mainData.Routes[n].CornerRightTo.CopyFromDefault(DefaultNode);
                    }
                }
            }
            else if (t == typeof(RouteData))
            {
                RouteData aData = (RouteData)TargetObject;
                RouteData.CopyStats(DefaultRoute, aData);
            }
            else if (t == typeof(BlockData))
            {
                BlockData aBlockData = ((BlockData)TargetObject);
                // Blocks take their defaults from BlockSettingsDatabase, not from this class; this
                // instance and the routes are passed in for the copy.
                BlockData.CopyStatsFromDefault((BlockSettingsDatabase.Instance.GetDefaultBlock((aBlockData.Type))), aBlockData, this, true, mainData.Routes);
            }
            else if (t == typeof(GraphicsObjectData))
            {
                GraphicsObjectData aData = (GraphicsObjectData)TargetObject;
                // This is null for a graphics type that has no default in
                // GetDefaultGraphicsObject.
                GraphicsObjectData tempDefaultObject = GetDefaultGraphicsObject(aData.ObjectType);
                
                //back up the general data that should stay the same
                string tempName = aData.Name;
                long tempGroupId = aData.GroupID;
                long tempPhaseId = aData.PhaseID;
                long tempId = aData.ID;

                //backup the position values
                Vector3 tempPosition = aData.Position;
                Vector3 tempArrowPosition = aData.ArrowToPosition;
                Vector3[] tempAzimuths = null;
                // The azimuths are cloned before Copy overwrites the target, so the restored array
                // is never the array held by the default object.
                if (aData.IsovistAzimuths != null) tempAzimuths = (Vector3[])aData.IsovistAzimuths.Clone();

                // Copy overwrites everything on the target, so the name, IDs, group, phase and
                // positions taken before it are written back afterwards.
                GraphicsObjectData.Copy(tempDefaultObject, aData);

                if (tempAzimuths != null) aData.IsovistAzimuths = (Vector3[])tempAzimuths.Clone();

                aData.Position = tempPosition;
                aData.ArrowToPosition = tempArrowPosition;
                aData.Name = tempName;
                aData.GroupID = tempGroupId;
                aData.PhaseID = tempPhaseId;
                aData.ID = tempId;
            }
        }

        /// <summary>
        /// Saves the defaults based on the settings of the target object.
        /// </summary>
        /// <param name="mainData">The main data structure.</param>
        /// <param name="SourceObject">The source object.</param>
        public void SaveDefaults(MainDataStructure mainData, object SourceObject)
        {
            if (SourceObject == null) return;

            Type t = SourceObject.GetType();

            if (t == typeof(TreeData))
            {
                TreeData.CopyStats((TreeData)SourceObject, DefaultTree);
            }
            else if (t == typeof(CityItemData))
            {
                CityItemData.CopyStats((CityItemData)SourceObject, DefaultCityItem);
            }
            else if (t == typeof(GeneralObjectData))
            {
                GeneralObjectData.CopyStats((GeneralObjectData)SourceObject, DefaultGeneralObject);
            }
            else if (t == typeof(GraphicsObjectData))
            {
                GraphicsObjectData aData = (GraphicsObjectData)SourceObject;
                GraphicsObjectData tempDefaultObject = GetDefaultGraphicsObject(aData.ObjectType);
                GraphicsObjectData.Copy(aData, tempDefaultObject);
                // The default keeps no isovist azimuths, so the ApplyDefaults step above restores
                // each isovist's own azimuths rather than ones learned from the source.
                tempDefaultObject.IsovistAzimuths = null;
            }
            else if (t == typeof(NodeData))
            {
                NodeData aData = (NodeData)SourceObject;
                DefaultNode.TransitionDistance = aData.TransitionDistance;
                DefaultNode.isSignalControlled = aData.isSignalControlled;

                // we also update the corner styles
                for (int n = 0; n <= mainData.Routes.Count - 1; n++)
                {
                    if (mainData.Routes[n].fromNodeID == aData.ID)
                    {
                        if (mainData.Routes[n].CornerLeftFrom != null)
                        {
                            mainData.Routes[n].CornerLeftFrom.CopyToDefault(DefaultNode);
                            return;
                        }

                        if (mainData.Routes[n].CornerRightFrom != null)
                        {
                            mainData.Routes[n].CornerRightFrom.CopyToDefault(DefaultNode);
                            return;
                        }
                    }

                    if (mainData.Routes[n].toNodeID == aData.ID)
                    {
                        if (mainData.Routes[n].CornerLeftTo != null)
                        {
                            mainData.Routes[n].CornerLeftTo.CopyToDefault(DefaultNode);
                            return;
                        }

                        if (mainData.Routes[n].CornerRightTo != null)
                        {
                            mainData.Routes[n].CornerRightTo.CopyToDefault(DefaultNode);
                            return;
                        }
                    }
                }
            }
            else if (t == typeof(RouteData))
            {
                RouteData.CopyStats((RouteData)SourceObject, DefaultRoute);
            }
            else if (t == typeof(BlockData))
            {
                BlockData aBlockData = ((BlockData)SourceObject);
                BlockData aBlockDataDefault = BlockSettingsDatabase.Instance.GetDefaultBlock((aBlockData.Type));
                // The learned settings go into the shared default block for this type, so every
                // later block of the same type uses them.
                BlockData.CopyStats(aBlockData, aBlockDataDefault);

                if (aBlockData.Type == BlockData.BlockTypes.Detached)
                {
                    // The three branches below make isDefaultNumberOfUnits,
                    // isDefaultResidentialDensity and isDefaultPlotSize mutually exclusive; if
                    // both locks are set, the density branch runs last and wins.
                    if (aBlockData.isNumberOfUnitsLocked == true)
                    {
                        aBlockDataDefault.isDefaultNumberOfUnits = true;
                        aBlockDataDefault.isDefaultResidentialDensity = false;
                        aBlockDataDefault.isDefaultPlotSize = false;
                    }

                    if (aBlockData.isResidentialDensityLocked == true)
                    {
                        aBlockDataDefault.isDefaultNumberOfUnits = false;
                        aBlockDataDefault.isDefaultResidentialDensity = true;
                        aBlockDataDefault.isDefaultPlotSize = false;
                    }

                    if (aBlockData.isNumberOfUnitsLocked == false && aBlockData.isResidentialDensityLocked == false)
                    {
                        aBlockDataDefault.isDefaultNumberOfUnits = false;
                        aBlockDataDefault.isDefaultResidentialDensity = false;
                        aBlockDataDefault.isDefaultPlotSize = true;
                    }

                    if (aBlockData.isGFALocked == true)
                    {
                        aBlockDataDefault.isDefaultGFA = true;
                        aBlockDataDefault.isDefaultUnitFloorArea = false;
                    }
                    else
                    {
                        aBlockDataDefault.isDefaultGFA = false;
                        aBlockDataDefault.isDefaultUnitFloorArea = true;
                    }
                }

                if (aBlockData.Type == BlockData.BlockTypes.PerimeterTerraced)
                {
                    // As for detached blocks, but the fallback flag is isDefaultWidth instead of
                    // isDefaultPlotSize; if both locks are set, the density branch wins.
                    if (aBlockData.isNumberOfUnitsLocked == true)
                    {
                        aBlockDataDefault.isDefaultNumberOfUnits = true;
                        aBlockDataDefault.isDefaultResidentialDensity = false;
                        aBlockDataDefault.isDefaultWidth = false;
                    }

                    if (aBlockData.isResidentialDensityLocked == true)
                    {
                        aBlockDataDefault.isDefaultNumberOfUnits = false;
                        aBlockDataDefault.isDefaultResidentialDensity = true;
                        aBlockDataDefault.isDefaultWidth = false;
                    }

                    if (aBlockData.isNumberOfUnitsLocked == false && aBlockData.isResidentialDensityLocked == false)
                    {
                        aBlockDataDefault.isDefaultNumberOfUnits = false;
                        aBlockDataDefault.isDefaultResidentialDensity = false;
                        aBlockDataDefault.isDefaultWidth = true;
                    }
                }

                if (aBlockData.Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    if (aBlockData.isGFALocked == true)
                    {
                        aBlockDataDefault.isDefaultBlockDepth = false;
                        aBlockDataDefault.isDefaultGFA = true;
                        aBlockDataDefault.isDefaultFloorAreaRatio = false;
                    }

                    // This branch tests the source's isDefaultFloorAreaRatio rather than a lock
                    // flag, so it wins over the GFA branch above when both are true.
                    if (aBlockData.isDefaultFloorAreaRatio == true)
                    {
                        aBlockDataDefault.isDefaultBlockDepth = false;
                        aBlockDataDefault.isDefaultGFA = false;
                        aBlockDataDefault.isDefaultFloorAreaRatio = true;
                    }

                    if (aBlockData.isGFALocked == false && aBlockData.isDefaultFloorAreaRatio == false)
                    {
                        aBlockDataDefault.isDefaultBlockDepth = true;
                        aBlockDataDefault.isDefaultGFA = false;
                        aBlockDataDefault.isDefaultFloorAreaRatio = false;
                    }
                }

                if(aBlockData.Type == BlockData.BlockTypes.Building || aBlockData.Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    // Floor indices run from -NumberOfBasements to NumberOfFloors - 1; for
                    // example, 2 basements and 3 floors give -2, -1, 0, 1, 2.
                    for (int i = (aBlockData.NumberOfBasements * -1); i <= (aBlockData.NumberOfFloors - 1); i++)
                    {
                        FloorData bFloorData = (FloorData)aBlockData.GetIndexedFloorData(i);
                        FloorData dFloorData = (FloorData)aBlockDataDefault.GetIndexedFloorData(i);

                        // With more than one subdivision, the default floor takes the one with the
                        // largest GFA; on a tie the first one is kept, and if every GFA is 0 index
                        // 0 is used.
                        if (bFloorData.Subdivs.Count > 1)
                        {
                            float biggestSubdivFloorArea = 0;
                            int biggestSubdivIndex = 0;

                            for (int j = 0; j <= bFloorData.Subdivs.Count - 1; j++)
                            {
                                if (bFloorData.Subdivs[j].Data.GFA > biggestSubdivFloorArea)
                                {
                                    biggestSubdivFloorArea = bFloorData.Subdivs[j].Data.GFA;
                                    biggestSubdivIndex = j;
                                }
                            }

                            FloorData.CopyFloorData(bFloorData.Subdivs[biggestSubdivIndex].Data, dFloorData);
                        }

                        // The learned floor remembers whether its net floor area was locked, so it
                        // is applied as an absolute value rather than a derived one.
                        dFloorData.isDefaultNFAAbsolute = dFloorData.isNetFloorAreaLocked;

                        // If both the units lock and the unit-area lock are set, the unit-area
                        // branch runs last and wins.
                        if (dFloorData.isNumberOfUnitsLocked == true)
                        {
                            dFloorData.isDefaultNumberOfUnits = true;
                            dFloorData.isDefaultUnitFloorArea = false;
                        }

                        if (dFloorData.isUnitFloorAreaLocked == true)
                        {
                            dFloorData.isDefaultNumberOfUnits = false;
                            dFloorData.isDefaultUnitFloorArea = true;
                        }

                        // Live/work floors also record, for each residential and employment area,
                        // whether it was locked as an absolute area or held as a percentage.
                        if (dFloorData.Use == FloorData.UseTypes.LiveWork)
                        {
                            if (dFloorData.isLiveWorkResidentialAreaLocked == true)
                            {
                                dFloorData.isDefaultLiveWorkResAbsolute = true;
                                dFloorData.isDefaultLiveWorkResPercent = false;
                            }
                            else
                            {
                                dFloorData.isDefaultLiveWorkResAbsolute = false;
                                dFloorData.isDefaultLiveWorkResPercent = true;
                            }

                            if (dFloorData.isLiveWorkEmploymentAreaLocked == true)
                            {
                                dFloorData.isDefaultLiveWorkEmpAbsolute = true;
                                dFloorData.isDefaultLiveWorkEmpPercent = false;
                            }
                            else
                            {
                                dFloorData.isDefaultLiveWorkEmpAbsolute = false;
                                dFloorData.isDefaultLiveWorkEmpPercent = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
