using System;
using System.Collections.Generic;

using System.Xml;

using System.Drawing;

using SharpDX;
using Color = System.Drawing.Color;
using TorraVia.Utils;
using TorraVia.DataStructures.Appraisal;
using TorraVia.PluginManager.Interfaces.DataStructures;
using TorraVia.DataStructures.Custom;

namespace TorraVia.DataStructures.Blocks
{
    /// <summary>
    /// Class containing data for an individual floor of a block.
    /// </summary>
    public class FloorData
    {
        /// <summary>
        /// Types of use by land-use class and building use class (UCO1987):
        /// See: https://www.planningportal.co.uk/info/200136/common_projects/9/change_of_use/2
        /// </summary>
        public enum UseTypes { None, A1Retail, A2Retail, A3Retail, A4Retail, A5Retail,
            B1Industrial, B2Industrial, B8Industrial,
            C1Residential, C2Residential, C2ResidentialHealth, C3Residential, C3ResidentialStudio, C3Residential1Bed, C3Residential2Bed, C3Residential3Bed, C3Residential4Bed, C3Residential5Bed, C3Residential6Bed, C3ClusterFlats, C3ShelteredHousing,
            D1Health, D1School, D1Other, D2Leisure,
            LiveWork,
            CarPark, OtherSuiGeneris, Other }

        public enum RetailTypes
        {
            None, General, Fashion, Electrical, PostOffice, TravelAgency, Sandwich, Hairdressers, BooksMusic, FuneralDirectors, HireShop, DryCleaners, InternetCafe, Hardware, Pharmacy, Supermarket,
            Bank, BuildingSociety, BettingOffice, Solicitors, OtherFinancial, Restaurant, Cafe, Pub, HotFoodTakeaway
        }

        public enum BusinessTypes { Business, ResearchAndDevelopment, LightIndustrial, GeneralIndustrial, StorageDistribution }

        /// <summary>
        /// Conservation listing status
        /// </summary>
        public enum ConservationValueTypes { None, GradeA, GradeB, GradeC, Local }

        public enum ResidentialTypes { None, HotelC1, GuestHouseC1, ResidentialSchoolC2, ResidentialTrainingCentreC2, NursingHomeC2, OtherC2 }

        public enum OtherD1Types { None, Creche, ArtGallery, Museum, Library, PublicHall, ExhibitionHall, PlaceOfWorship, Other }

        public enum LeisureD2Types { None, Cinema, ConcertHall, BingoHall, Casino, DanceHall, SwimmingPool, SkatingRink, Gymnasium, BowlingAlley, Other }

        public enum OtherSuiGenerisTypes { None, Theatre, Laundrette, AmusementAcrade, TaxiBusiness, VehicleHireBusiness, PetrolStation, Nightclub, CarShowroom, RetailWarehouse, Hostel, Other }

        /// <summary>
        /// How embodied CO2 emissions are measured.
        /// </summary>
        public enum EmbodiedCO2Type { Total, PerArea, PerUnit }

        private static UseTypes l_DefaultUseType = UseTypes.C3Residential;

        public static UseTypes DefaultUseType
        {
            get { return l_DefaultUseType; }
            set { l_DefaultUseType = value; }
        }

        private static long l_DefaultFloorCustomUseID = -1;
        public static long DefaultFloorCustomUseID { get => l_DefaultFloorCustomUseID; set => l_DefaultFloorCustomUseID = value; }





        //Data

        /// <summary>
        /// Name of the floor
        /// </summary>
        public String Name = "";

        /// <summary>
        /// Use type of the floor (use land-use categories from GLA study/or similar) 
        /// </summary>
        public UseTypes Use;

        /// <summary>
        /// ID number for the custom land-use of this floor. CustomLandUsesLibraryData.NONE_FOUND_LAND_USE_ID if not default
        /// </summary>
        public long CustomLandUseID = -1;

        /// <summary>
        /// Height of the floor in meters
        /// </summary>
        public float Height = 3.5f;

        /// <summary>
        /// Color of the floor
        /// </summary>
        public Color FloorColour = Color.White;

        public bool isCustomColour;
        public int iColorIndex;

        /// <summary>
        /// Gross Floor Area in meters squared
        /// </summary>
        public float GFA = 0f;

        public double floorArea = 0f;
        public double NetFloorArea = 0.0;
        public double NetFloorAreaPercent = 1.0;
        public double NumberOfUnits = 0.0;
        public double UnitFloorArea = 0.0;
        public bool isNetFloorAreaLocked = false;
        public bool isNetFloorAreaPercentLocked = false;
        public bool isNumberOfUnitsLocked = false;
        public bool isUnitFloorAreaLocked = false;
        public double UnitDensity = 0.0;

        

        /// <summary>
        /// Is this a custom activity pattern, or constructed using opening times
        /// </summary>
        public bool isActivityDefault = true;

        /// <summary>
        /// If custom activity, is 24 hour?
        /// </summary>
        public bool is24Hour = false;

        /// <summary>
        /// If custom activity, first opening time (hour and minute part) relevant only.
        /// </summary>
        public DateTime Opening1 = new DateTime(2000, 1, 1, 9, 0, 0);

        /// <summary>
        /// If custom activity, first closing time (hour and minute part) relevant only.
        /// </summary>
        public DateTime Closing1 = new DateTime(2000, 1, 1, 13, 0, 0);

        /// <summary>
        /// If custom actifiry, second opening time (hour and minute part), relevant only.
        /// </summary>
        public DateTime Opening2 = new DateTime(2000, 1, 1, 13, 0, 0);

        /// <summary>
        /// If custom activity, second closing time (hour and minute part), relevant only.
        /// </summary>
        public DateTime Closing2 = new DateTime(2000, 1, 1, 17, 0, 0);

        /// <summary>
        /// Is the occupancy of this floor esitmated?
        /// </summary>
        public bool isOccupancyEstimated = true;

        /// <summary>
        /// Double number of occupants of the floor or average occupancy level if isOccupancyEstimated is 'true'.
        /// </summary>
        public double OccupancyNumber = 0;

        /// <summary>
        /// Conservation value of this floor.
        /// </summary>
        public ConservationValueTypes ConservationValue = ConservationValueTypes.None;

        /// <summary>
        /// Notes about this floor or its associated use...
        /// </summary>
        public String Notes = "";




        //RETAIL specific data:
        /// <summary>
        /// RETAIL data: Retail type of this floor or floors.
        /// </summary>
        public RetailTypes RetailType = RetailTypes.None;

        //END RETAIL specific data



        //BUSINESS specific data:
        /// <summary>
        /// BUSINESS data: Type of business of this floor or floors.
        /// </summary>
        public BusinessTypes BusinessType = BusinessTypes.Business;

        //END BUSINESS specific data



        //RESIDENTIAL specific data:
        /// <summary>
        /// RESIDENTIAL data: Type of residential establishment being modeled
        /// </summary>
        public ResidentialTypes ResidentialType = ResidentialTypes.None;
        //END RESIDENTIAL specific data



        //OTHER D1 specific data:
        /// <summary>
        /// OTHER D1 data: Type of D1 block being modeled
        /// </summary>
        public OtherD1Types OtherD1Type = OtherD1Types.None;
        //END OTHER D1 specific data



        //LEISURE D2 specific data:
        /// <summary>
        /// LEISURE D2 data: Type of D2 leisure being modeled
        /// </summary>
        public LeisureD2Types LeisureD2Type = LeisureD2Types.None;
        //END LEISURE D2 specific data



        //OTHER SUI GENERIS specific data:
        /// <summary>
        /// OTHER SUI GENERIS data: Type of other sui generis class being modeled
        /// </summary>
        public OtherSuiGenerisTypes OtherSuiGenerisType = OtherSuiGenerisTypes.None;
        //END Sui Generis Other specific data



        //RESIDENTIAL SPECIFIC DATA (SHARED BY M_SIZE ROOMS, LIVE-WORK):
        /// <summary>
        /// One or more habitable rooms average occupancy coefficient. Define as 1 per person. 0.5 is 2 persons per room.
        /// </summary>
        public double HabitableFraction = 1.0;

        /// <summary>
        /// Overiding number of habitable rooms. If isDefaultHabitableRoomsNumber is false
        /// </summary>
        public double HabitableNumber = 1.0;

        /// <summary>
        /// Size of the habitable rooms within the floor. If isDefaultHabitableRoomsSize is false
        /// </summary>
        public double HabitableSize = 0f;
        //END RESIDENTIAL SPECIFIC DATA



        //HEALTH D1 SPECIFC DATA
        /// <summary>
        /// Number of doctors.
        /// </summary>
        public double HealthDoctors = 0.0;

        /// <summary>
        /// Number of dentists
        /// </summary>
        public double HealthDentists = 0.0;

        /// <summary>
        /// Number of beds
        /// </summary>
        public double HealthNumberOfBeds = 0.0;

        /// <summary>
        /// Does this health service have an emergency department?
        /// </summary>
        public bool isHealthEmergencyDepartment = true;
        //END HEALTH D1 SPECIFIC DATA



        //SCHOOL SPECIFIC DATA
        /// <summary>
        /// Does this school have one student group per year or something else?
        /// </summary>
        public bool isSchool = true;

        /// <summary>
        /// Age in years from which the students start.
        /// </summary>
        public double SchoolFromAge = 5.0;

        /// <summary>
        /// Age in years at which the students finish/teach out off the building.
        /// </summary>
        public double SchoolToAge = 18.0;

        /// <summary>
        /// Number of student groups per year. Assumes that each age has equal number of students.
        /// </summary>
        public double SchoolGroupsPerYear = 2.0;

        /// <summary>
        /// Number of students per groups.
        /// </summary>
        public double SchoolStudentsPerGroup = 30.0;

        /// <summary>
        /// If isSchool is set to false, this number is user for other types of education institute.
        /// </summary>
        public double SchoolOtherStudentNumber = 0.0;
        //END SCHOOL SPECIFIC DATA.



        //LIVE-WORK SPECIFIC DATA: (Can override Residential and Business data!)
        /// <summary>
        /// Fraction assigned to business use type for this floor.
        /// </summary>
        public double LiveWorkEmploymentFraction = 0.5;

        /// <summary>
        /// [Read Write] Area assigned to business for this floor. Depends on the value of LiveWorkEmploymentFraction.
        /// </summary>
        public double LiveWorkEmploymentArea = 0.0;

        /// <summary>
        /// [Read write] Area assigned to residential purpose for this floor.
        /// </summary>
        public double LiveWorkResidentialArea = 0.0;

        /// <summary>
        /// Is the employment area locked to be independent of NFA?
        /// </summary>
        public bool isLiveWorkEmploymentAreaLocked = false;

        /// <summary>
        /// Is the residential area locked to be independent of NFA?
        /// </summary>
        public bool isLiveWorkResidentialAreaLocked = false;
        //END LIVE-WORK SPECIFIC DATA



        //CAR PARK SPECIFIC DATA
        /// <summary>
        /// Is the number of parking spaces set, or default and dependent on NFA and default parking area?
        /// </summary>
        public bool isParkingSpaceNumberSet = false;

        /// <summary>
        /// The average area per one parking space if isParkingSpaceNumberSet is false.
        /// </summary>
        public double ParkingSpaceAverageArea = 18.0;

        /// <summary>
        /// The set number of parking spaces, defined by the user, if isParkingSpaceNumberSet is true.
        /// </summary>
        public double ParkingSpaceNumber = 0.0;

        /// <summary>
        /// Is the average area per parking space independent of NFA?
        /// </summary>
        public bool isParkingSpaceDefault = true;
        //END CAR PARK SPECIFIC DATA



        //RESOURCE USE DATA
        /// <summary>
        /// Is the embodied CO2 calculation uses the default for the land-use, or is inherited from the block?
        /// </summary>
        public bool isResourceUseDefault = true;

        /// <summary>
        /// Embodied CO2 of the floor
        /// </summary>
        public double ResourceEmbodiedCO2 = 0.0;

        /// <summary>
        /// Type of the floor embodied CO2
        /// </summary>
        public EmbodiedCO2Type ResourceEmbodiedCO2Type = EmbodiedCO2Type.PerArea;

        /// <summary>
        /// Type of combination of building materials resources for this floor
        /// </summary>
        public ResourceUseData.ResourceUseDataType ResourceUseType;

        /// <summary>
        /// How many years the resource stays in the use for this floor.
        /// </summary>
        public int ResourceUseDuration = 7;

        /// <summary>
        /// Waste and resource usage per type of floor
        /// </summary>
        public ResourceUseData ResourceTotal;

        /// <summary>
        /// Waste and resource usage per person per type of floor
        /// </summary>
        public ResourceUseData ResourcePerPerson;

        /// <summary>
        /// Waste and resource usage per area per type of floor
        /// </summary>
        public ResourceUseData ResourcePerArea;

        /// <summary>
        /// Waste and resource usage per unit per type of floor
        /// </summary>
        public ResourceUseData ResourcePerUnit;
        //END RESOURCE USE DATA



        //MIXEDUSE DATA
        /// <summary>
        /// Percentage of the block floor area that this mixed use floor takes...
        /// </summary>
        public double MixedBlockPercentage = 0.0;

        /// <summary>
        /// Area taken by this mixed use floor within the block floor area, when 'isMixedBlockAreaLocked' is true.
        /// </summary>
        public double MixedBlockAreaAbsolute = 0.0;

        /// <summary>
        /// The ratio between block GFA and block area that this mixed use floor takes...
        /// </summary>
        public double MixedBlockFloorAreaRatio = 1.0;

        /// <summary>
        /// GFA taken by this mixed use floor within the block, when 'isMixedBlockGFALocked' is true.
        /// </summary>
        public double MixedBlockGFA = 0f;

        /// <summary>
        /// Plot ratio of the individual floorwithin the block GFA.
        /// </summary>
        public double MixedBlockPlotRatio = 1.0;

        /// <summary>
        /// Number of storeys of the individual floor within the block.
        /// </summary>
        public double MixedBlockNumberOfStoreys = 1.0;

        /// <summary>
        /// Is the area of this mixed use floor locked to given absolute value?
        /// </summary>
        public bool isMixedBlockAreaLocked = false;

        /// <summary>
        /// Is the GFA of this mixed use floor locked to the given absolute value?
        /// </summary>
        public bool isMixedBlockGFALocked = false;

        /// <summary>
        /// Is the block area for this mixed use floor inherited from the defaults for this land-use?
        /// </summary>
        public bool isDefaultMixedBlockAreaAbsolute = false;

        /// <summary>
        /// Is the GFA for this mixed use floor is inherited from the defaults for this land-use?
        /// </summary>
        public bool isDefaultMixedBlockGFA = false;
        //END MIXEDUSE


        /// <summary>
        /// Collection of mixed-use floors for usage within a block.
        /// </summary>
        public FloorCollectionData mixedUseFloors;


        
        /// <summary>
        /// Is the floor GFA/mixed use block area locked to be an aboslute value?
        /// </summary>
        public bool isMixedFloorGFAAbsoluteLocked = false;

        /// <summary>
        /// Is mixed-use floor GFA and/or mixed-use floor area changed only under default land-use modifications?
        /// </summary>
        public bool isDefaultMixedFloorGFAAbsolute = false;

        /// <summary>
        /// The ratio of this mixed-use floor to the whole of the block.
        /// </summary>
        public double mixedFloorGFAFraction = 1.0;

        /// <summary>
        /// Is the default size of the rooms habitable loaded?
        /// </summary>
        public bool isDefaultHabitableRoomsSize = false;

        /// <summary>
        /// Is the default number of the habitable rooms loaded?
        /// </summary>
        public bool isDefaultHabitableRoomsNumber = true;

        /// <summary>
        /// Is the default unit floor area loaded?
        /// </summary>
        public bool isDefaultUnitFloorArea = true;

        /// <summary>
        /// Is the default net floor area absolute loaded?
        /// </summary>
        public bool isDefaultNFAAbsolute = false;

        /// <summary>
        /// Is the default number of units loaded?
        /// </summary>
        public bool isDefaultNumberOfUnits = false;

        /// <summary>
        /// Is the default ratio of live-work residential area ratio loaded?
        /// </summary>
        public bool isDefaultLiveWorkResPercent = true;

        /// <summary>
        /// Is the default if the live-work residential area absolute loaded?
        /// </summary>
        public bool isDefaultLiveWorkResAbsolute = false;

        /// <summary>
        /// Is the default ratio of the live-work employment area loaded?
        /// </summary>
        public bool isDefaultLiveWorkEmpPercent = false;

        /// <summary>
        /// Is the default value of the live-work employment area loaded?
        /// </summary>
        public bool isDefaultLiveWorkEmpAbsolute = false;



        /// <summary>
        /// Movement data for the floor.
        /// </summary>
        public MovementData Movement;

        /// <summary>
        /// Collection of user defined appraisal values. See Appraisal Settings data.
        /// </summary>
        public CostValueItemCollectionData CostsValues;

        /// <summary>
        /// Collection Of user defined appraisal values for defaults.
        /// </summary>
        public CostValueItemCollectionData DefaultCostsValues;

        /// <summary>
        /// Statistical value for auto colouring when statisticsweet is turned on
        /// </summary>
        public double statShadingValue = 0.0;

        /// <summary>
        /// String of the statistical value for auto colouring.
        /// </summary>
        public String statShadingString = "";

        /// <summary>
        /// Stats data for this floor.
        /// </summary>
        public StatsData Stats;

        /// <summary>
        /// color of this floor after statistical shading is applied. If statistical shading is not on, or the shading is undefined, this is the colour white by default.
        /// </summary>
        public Color statShadingColor = Color.White;

        /// <summary>
        /// This floor environmental rating, custom type or default. See CustomData's EvnironmentalRating.
        /// </summary>
        public CustomVariableData EnvironmentalRating;

        /// <summary>
        /// This floor patters of land ownership, custom type or default. See CustomData's Ownership list.
        /// </summary>
        public CustomVariableData Ownership;

        /// <summary>
        /// Custome defined variables for this floor. These are provided in the CostomData's CustomVariables list and can override anything on the floor.
        /// </summary>
        public CustomVariableDataCollection CustomVariables;

        /// <summary>
        /// Plugin variables for this floor.
        /// </summary>
        public List<IBasicDataStructure> PluginVariables;

        /// <summary>
        /// New subdivisions floor area shape and area defintition base on routes. <br />
        /// Take 'SubdivRoutesAll' and 'SubdivNodesAll' collections to build the geometry of the floor. <br />
        /// See SubdivRouteCollection.SetRouteAdjecency, SubdivRouteCollection.SetSubdivAdjecency.
        /// </summary>
        public Subdiv.SubdivCollectionData Subdivs;

        /// <summary>
        /// Collection of individual nodes for SubdivRouteCollection and SubdivCollectionData.
        /// </summary>
        public Subdiv.SubdivNodeCollection SubdivNodesAll;

        /// <summary>
        /// Collection of routes for SubdivCollectionData. Use SetRouteAdjecency and SetSubdivAdjecency for automatic connections.
        /// </summary>
        public Subdiv.SubdivRouteCollection SubdivRoutesAll;

        /// <summary>
        /// Copies the old subdivision data into the new one.
        /// </summary>
        public void CopyOldToNewSubdivs()
        {
            // All three target collections are emptied first, so the result mirrors the source and
            // does not append to it.
            NewSubdivs.Clear();
            NewSubdivRoutesAll.Clear();
            NewSubdivNodesAll.Clear();

            // Nodes are copied first, then routes with their original IDs. This keeps route
            // endpoints and subdivision references pointing at the same node and route IDs in the
            // copy.
            foreach (Subdiv.SubdivNode subdivNode in this.SubdivNodesAll)
            {
                this.NewSubdivNodesAll.AddCopy(subdivNode);
            }

            foreach (Subdiv.SubdivRoute subdivRoute in this.SubdivRoutesAll)
            {
                this.NewSubdivRoutesAll.AddCopy(subdivRoute, subdivRoute.ID);
            }

            foreach (Subdiv.SubdivData subdivDatum in this.Subdivs)
            {
                this.NewSubdivs.AddCopy(subdivDatum);
            }
        }

        /// <summary>
        /// Copies the new subdivision data into the old one.
        /// </summary>
        public void CopyNewToOldSubdivs()
        {
            // This is the reverse of CopyOldToNewSubdivs: it overwrites the working collections
            // from the New set in the same order.
            Subdivs.Clear();
            SubdivRoutesAll.Clear();
            SubdivNodesAll.Clear();

            foreach (Subdiv.SubdivNode subdivNode in this.NewSubdivNodesAll)
            {
                this.SubdivNodesAll.AddCopy(subdivNode);
            }

            foreach (Subdiv.SubdivRoute subdivRoute in this.NewSubdivRoutesAll)
            {
                this.SubdivRoutesAll.AddCopy(subdivRoute, subdivRoute.ID);
            }

            foreach (Subdiv.SubdivData subdivDatum in this.NewSubdivs)
            {
                this.Subdivs.AddCopy(subdivDatum);
            }
        }


        /// <summary>
        /// New subdivions data for the floor, plan values.
        /// </summary>
        public TorraVia.DataStructures.Subdiv.SubdivCollectionData NewSubdivs;

        /// <summary>
        /// New Data list of subdivision nodes.
        /// </summary>
        public TorraVia.DataStructures.Subdiv.SubdivNodeCollection NewSubdivNodesAll;

        /// <summary>
        /// New list of routes defining the subdivions' boundaries.
        /// </summary>
        public TorraVia.DataStructures.Subdiv.SubdivRouteCollection NewSubdivRoutesAll;



        /// <summary>
        /// Constructor
        /// </summary>
        public FloorData()
        {
            // Each new floor gets a random colour. Copy and Load overwrite it when they run.
            FloorColour = Colours.GetRandomColor();
            // The static defaults are read when the object is constructed. Changing them later
            // does not affect floors that already exist.
            Use = l_DefaultUseType;
            CustomLandUseID = l_DefaultFloorCustomUseID;


            Subdivs = new Subdiv.SubdivCollectionData();
            SubdivNodesAll = new Subdiv.SubdivNodeCollection();
            SubdivRoutesAll = new Subdiv.SubdivRouteCollection();

            this.NewSubdivs = new Subdiv.SubdivCollectionData();
            this.NewSubdivNodesAll = new Subdiv.SubdivNodeCollection();
            this.NewSubdivRoutesAll = new Subdiv.SubdivRouteCollection();

            mixedUseFloors = new FloorCollectionData();

            ResourceTotal = new ResourceUseData(ResourceUseData.ResourceUseDataType.Total);
            ResourcePerPerson = new ResourceUseData(ResourceUseData.ResourceUseDataType.PerPerson);
            ResourcePerArea = new ResourceUseData(ResourceUseData.ResourceUseDataType.PerArea);
            ResourcePerUnit = new ResourceUseData(ResourceUseData.ResourceUseDataType.PerUnit);

            Movement = new MovementData();
            CostsValues = new CostValueItemCollectionData();
            DefaultCostsValues = new CostValueItemCollectionData();
            Stats = new StatsData();

            // The constructor reads DefaultCustomVariables[0] and [1] as the seeds for the
            // environmental rating and ownership. The custom-data singleton must hold at least two
            // default variables before any FloorData is created.
            EnvironmentalRating = new CustomVariableData(CustomVariableDesciptionData.CustomDataTypes.StringArray, CustomData.Instance.DefaultCustomVariables[0].ID);
            Ownership = new CustomVariableData(CustomVariableDesciptionData.CustomDataTypes.StringArray, CustomData.Instance.DefaultCustomVariables[1].ID);

            CustomVariables = new CustomVariableDataCollection();

            //implement plugin defaults
            PluginVariables = new List<IBasicDataStructure>();
            // One plugin slot is created per supported plugin type that returns a non-null floor
            // structure. Types that return null get no slot, which can shift the positions of
            // later entries.
            for (int i = 0; i < PluginManager.PluginManagerInstance.Instance.Manager.GetSupportedTypes().Count; i++)
            {
                IBasicDataStructure ds = PluginManager.PluginManagerInstance.Instance.Manager.GetInstance(PluginManager.PluginManagerInstance.Instance.Manager.GetSupportedTypes()[i]).GetNewFloorDataDataStructure();

                if (ds != null)
                {
                    PluginVariables.Add(ds);
                }
                
            }
        }

        /// <summary>
        /// Converts the use type to a string.
        /// </summary>
        /// <param name="aUseType"></param>
        /// <returns></returns>
        public static String UseTypeToString(UseTypes aUseType)
        {
            switch (aUseType)
            {
                case UseTypes.None: return "None";
                case UseTypes.A1Retail: return "Shops (A1)";
                case UseTypes.A2Retail: return "Financial/professional services (A2)";
                case UseTypes.A3Retail: return "Restaurants and cafes (A3)";
                case UseTypes.A4Retail: return "Drinking establishments (A4)";
                case UseTypes.A5Retail: return "Hot food takeaways (A5)";
                case UseTypes.B1Industrial: return "Business (B1)";
                case UseTypes.B2Industrial: return "Industrial (B2)";
                case UseTypes.B8Industrial: return "Storage and distribution (B8)";
                case UseTypes.C1Residential: return "Hotels (C1)";
                case UseTypes.C2Residential: return "Residential institutions (C2)";
                case UseTypes.C2ResidentialHealth: return "Health service (Residential) (C2)";
                case UseTypes.C3Residential: return "Dwellings (C3)";
                case UseTypes.C3ResidentialStudio: return "Dwellings - studio flats (C3)";
                case UseTypes.C3Residential1Bed: return "Dwellings - 1-bed flats (C3)";
                case UseTypes.C3Residential2Bed: return "Dwellings - 2-bed flats (C3)";
                case UseTypes.C3Residential3Bed: return "Dwellings - 3-bed flats (C3)";
                case UseTypes.C3Residential4Bed: return "Dwellings - 4-bed flats (C3)";
                case UseTypes.C3Residential5Bed: return "Dwellings - 5-bed flats (C3)";
                case UseTypes.C3Residential6Bed: return "Dwellings - 6-bed flats (C3)";
                case UseTypes.C3ClusterFlats: return "Dwellings - Cluster Flats (C3)";
                case UseTypes.C3ShelteredHousing: return "Dwellings - Sheltered Housing (C3)";
                case UseTypes.D1Health: return "Health service (D1)";
                case UseTypes.D1School: return "School (D1)";
                case UseTypes.D1Other: return "Other institutions (D1)";
                case UseTypes.D2Leisure: return "Assembly & Leisure (D2)";
                case UseTypes.LiveWork: return "Live Work (sui generis)";
                case UseTypes.CarPark: return "Car Park";
                case UseTypes.OtherSuiGeneris: return "Other sui generis land-use";
                case UseTypes.Other: return "Other use";
                default: return "Other use";
            }
        }

        /// <summary>
        /// Converts a string to UseType. 
        /// </summary>
        /// <param name="s"> one of the String names assigned with UseTypeToString(UseType aUseType)</param>
        /// <returns>Float string translated to UseType.</returns>
        public static UseTypes StringToUseType(String s)
        {
            foreach (UseTypes value in Enum.GetValues(typeof(UseTypes)))
            {
                // A string matches either the display text or the enum name. Anything else,
                // including null or an empty string, falls back to Other.
                if (s == UseTypeToString(value) || Enum.GetName(typeof(UseTypes), value) == s)
                {
                    return value;
                }
            }
            return UseTypes.Other;
        }

        /// <summary>
        /// Converts string to UseType and returns whether the match has been found
        /// </summary>
        /// <param name="s"></param>
        /// <param name="isLandUseFound"></param>
        /// <returns></returns>
        public static UseTypes StringToUseType(String s, out bool isLandUseFound)
        {
            // This works like the single-argument overload, but also reports whether a match was
            // found. Callers can then tell a real Other apart from the fallback.
            isLandUseFound = true;

            foreach (UseTypes value in Enum.GetValues(typeof(UseTypes)))
            {
                if (s == UseTypeToString(value) || Enum.GetName(typeof(UseTypes), value) == s)
                {
                    return value;
                }
            }

            isLandUseFound = false;

            return UseTypes.Other;
        }

        /// <summary>
        /// Is this a custom land-use?
        /// </summary>
        public bool isCustomLandUse
        {
            get 
            { 
                // Any negative ID counts as built-in, and so does a non-negative ID that the
                // library no longer holds.
                if(this.CustomLandUseID < 0)
                {
                    return false;
                }

                return CustomLandUsesLibraryData.Instance.ContainsKey(this.CustomLandUseID);
            }
           
        }

        /// <summary>
        /// Is this a Residential use type or land-use (if a custom land-use)?
        /// </summary>
        public bool isResidential
        {
            get
            {
                // Only -1 is treated as built-in here. Any other ID that is missing from the
                // library falls back to the built-in Use.
                if(this.CustomLandUseID == -1)
                {
                    return isUseTypeResidential(this.Use);
                }

                if (CustomLandUsesLibraryData.Instance.ContainsKey(this.CustomLandUseID))
                {
                    return CustomLandUsesLibraryData.Instance.GetLandUseFromID(this.CustomLandUseID).SubType == CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Residential;
                }

                return isUseTypeResidential(this.Use);
            }
        }

        /// <summary>
        /// Is this a Parking use type or land-use (if a custom land-use)?
        /// </summary>
        public bool isParking
        {
            get
            {
                if (this.CustomLandUseID == -1)
                {
                    return Use == UseTypes.CarPark;
                }

                if (CustomLandUsesLibraryData.Instance.ContainsKey(this.CustomLandUseID))
                {
                    return CustomLandUsesLibraryData.Instance.GetLandUseFromID(this.CustomLandUseID).SubType == CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Parking;
                }

                return Use == UseTypes.CarPark;
            }
        }

        /// <summary>
        /// Returns the land-use name.
        /// </summary>
        public string LandUseName
        {
            get
            {
                if (this.isCustomLandUse)
                {
                    return CustomLandUsesLibraryData.Instance.GetLandUseFromID(this.CustomLandUseID).Name;
                }

                return UseTypeToString(this.Use);
            }
        }

        /// <summary>
        /// Is a builtin UseTypes type residential.
        /// </summary>
        /// <param name="aUseType"></param>
        /// <returns></returns>
        static private bool isUseTypeResidential(UseTypes aUseType)
        {
            // Only the C3 dwelling types count as residential. C1 hotels, C2 institutions and
            // LiveWork do not.
            return aUseType == UseTypes.C3Residential || aUseType == UseTypes.C3ResidentialStudio || aUseType == UseTypes.C3Residential1Bed || aUseType == UseTypes.C3Residential2Bed || aUseType == UseTypes.C3Residential3Bed || aUseType == UseTypes.C3Residential4Bed || aUseType == UseTypes.C3Residential5Bed || aUseType == UseTypes.C3Residential6Bed || aUseType == UseTypes.C3ClusterFlats || aUseType == UseTypes.C3ShelteredHousing;
        }

        /// <summary>
        /// Is a use type residential?
        /// </summary>
        /// <param name="aUseType"></param>
        /// <returns></returns>
        static public bool isLandUseTypeResidential(UseTypes aUseType)
        {
            return isUseTypeResidential(aUseType);
        }

        /// <summary>
        /// Is the land-use retail? False for custom land-uses retail.
        /// </summary>
        public bool isRetail
        {
            get {
                // A custom land-use decides by its library subtype. Otherwise the A1 to A5 classes
                // are used.
                if (this.isCustomLandUse)
                {
                    return CustomLandUsesLibraryData.Instance.GetLandUseFromID(this.CustomLandUseID).SubType == CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Retail;
                }

                return isUseTypeRetail(this.Use);
            }
        }

        /// <summary>
        /// Is the UseType for builtin land-uses retail?
        /// </summary>
        /// <param name="aUseType"></param>
        /// <returns></returns>
        static public bool isUseTypeRetail(UseTypes aUseType)
        {
            return aUseType == UseTypes.A1Retail || aUseType == UseTypes.A2Retail || aUseType == UseTypes.A3Retail || aUseType == UseTypes.A4Retail || aUseType == UseTypes.A5Retail;
        }

        /// <summary>
        /// Is the UseType of builtin land-use type Business?
        /// </summary>
        /// <param name="useType"></param>
        /// <returns></returns>
        static public bool isUseTypeBusiness(UseTypes useType)
        {
            return useType == UseTypes.B1Industrial || useType == UseTypes.B2Industrial || useType == UseTypes.B8Industrial;
        }

        /// <summary>
        /// Is the land-use category B1 specifically (not all business types)?
        /// </summary>
        public bool isB1
        {
            get
            {
                // A custom land-use is never B1, even if its subtype is Business.
                if (this.isCustomLandUse)
                {
                    return false;
                }
                return this.Use == UseTypes.B1Industrial;
            }
        }

        /// <summary>
        /// Is the floor or mixed-use floors None land-use?
        /// </summary>
        public bool isLandUseNone
        {
            get 
            {
                // With mixed-use parts, the floor counts as None only if every part is None,
                // checked recursively. An empty floor with no parts uses its own Use. A custom
                // land-use is never None.
                if (this.mixedUseFloors.Count > 0)
                {
                    foreach(FloorData item in mixedUseFloors)
                    {
                        if(!item.isLandUseNone)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    if (this.isCustomLandUse)
                    {
                        return false;
                    }
                    else
                    {
                        return this.Use == TorraVia.DataStructures.Blocks.FloorData.UseTypes.None;
                    }
                }
            }
        }

        /// <summary>
        /// Is the floor any one of the Business land-uses?
        /// </summary>
        public bool isBusiness
        {
            get
            {
                if (isCustomLandUse)
                {
                    return CustomLandUsesLibraryData.Instance.GetLandUseFromID(this.CustomLandUseID).SubType == CustomLandUsesLibraryData.CustomLandUseData.CustomLandUseDataSubType.Business;
                }
                else
                {
                    return this.Use == UseTypes.B1Industrial || this.Use == UseTypes.B2Industrial || this.Use == UseTypes.B8Industrial;
                }
            }
        }

        /// <summary>
        /// Converts Conservation Value Type to string
        /// </summary>
        /// <param name="aConservationValueTypes"></param>
        /// <returns></returns>
        public static String ConservationValueTypeToString(ConservationValueTypes aConservationValueTypes)
        {
            switch (aConservationValueTypes)
            {
                case ConservationValueTypes.None: return "None (Unlisted)";
                case ConservationValueTypes.GradeA: return "Grade I (A)";
                case ConservationValueTypes.GradeB: return "Grade II* (B)";
                case ConservationValueTypes.GradeC: return "Grade II (C)";
                case ConservationValueTypes.Local: return "Locally Listed";
                default: return "None (Unlisted)";
            }
        }

        /// <summary>
        /// Converts string to Conservation Value Type
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static ConservationValueTypes StringToConservationValueType(String s)
        {
            foreach (ConservationValueTypes value in Enum.GetValues(typeof(ConservationValueTypes)))
            {
                if (s == ConservationValueTypeToString(value) || Enum.GetName(typeof(ConservationValueTypes), value) == s)
                {
                    return value;
                }
            }
            return ConservationValueTypes.None;
        }

        /// <summary>
        /// Converts Retail Type to string
        /// </summary>
        /// <param name="aRetailType"></param>
        /// <returns></returns>
        public static String RetailTypeToString(RetailTypes aRetailType)
        {
            switch (aRetailType)
            {
                // None and the default case both give an empty string, so an empty string parses
                // back to None, since None is tried first.
                case RetailTypes.None: return "";
                //Retail:
                case RetailTypes.General: return "General/Convenience Store";
                case RetailTypes.Fashion: return "Fashion";
                case RetailTypes.Electrical: return "Electrical";
                case RetailTypes.PostOffice: return "Post Office";
                case RetailTypes.TravelAgency: return "Travel Agency";
                case RetailTypes.Sandwich: return "Sandwich / Other cold food takeaway";
                case RetailTypes.Hairdressers: return "Hairdressers";
                case RetailTypes.BooksMusic: return "Books/Music";//Could also be records, tapes, CD's or DVD's, Flowers, Plants or a pet shop, Hardware, Chemists, Ironmonger or any goods sold for use or consumption off the premises;
                case RetailTypes.FuneralDirectors:return "Funeral Directors";
                case RetailTypes.HireShop: return "Hire Shop (domestic/personal goods)";//Including a shop for the sale of motor cars where the primary purpose of the business is selling, displaying, or reception of orders for motor cars (excluding caravans, sale of motorcycles, scooters, motor bicycles, or similar, and agricultural machinery.
                case RetailTypes.DryCleaners:return "Dry Cleaners";
                case RetailTypes.InternetCafe:return "Internet Cafe";//A internet café would usually fall under the description of a shop;
                case RetailTypes.Hardware:return "Hardware";
                case RetailTypes.Pharmacy:return "Pharmacy";
                case RetailTypes.Supermarket:return "Supermarket";
            //Financial & Professional Services
                case RetailTypes.Bank:return "Bank";
                case RetailTypes.BuildingSociety:return "Building Society";
                case RetailTypes.BettingOffice:return "Betting Office";
                case RetailTypes.Solicitors:return "Solicitors";
                case RetailTypes.OtherFinancial:return "Other Financial/Professional Services";
            //Food/Drinks
                case RetailTypes.Restaurant:return "Restaurant";
                case RetailTypes.Cafe:return "Cafe";//Coffee Shop;
                case RetailTypes.Pub:return "Pub/Bar";
                case RetailTypes.HotFoodTakeaway:return "Hot Food Takeaway";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Converts a string to RetailType
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static RetailTypes StringToRetailType(String s)
        {
            foreach (RetailTypes value in Enum.GetValues(typeof(RetailTypes)))
            {
                if (s == RetailTypeToString(value) || Enum.GetName(typeof(RetailTypes), value) == s)
                {
                    return value;
                }
            }
            // Unmatched text falls back to General, not None.
            return RetailTypes.General;
        }

        /// <summary>
        /// Converts RetailType to UseType
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static UseTypes RetailTypeToUseType(RetailTypes r)
        {
            // Retail kinds are grouped into the A1 to A5 classes. None and any value not listed
            // give Other.
            if (r == RetailTypes.General || r == RetailTypes.Fashion || r == RetailTypes.Electrical
                || r == RetailTypes.PostOffice || r == RetailTypes.TravelAgency || r == RetailTypes.Sandwich || r == RetailTypes.Hairdressers || r == RetailTypes.BooksMusic
                || r == RetailTypes.FuneralDirectors || r == RetailTypes.HireShop || r == RetailTypes.DryCleaners
                || r == RetailTypes.InternetCafe || r == RetailTypes.InternetCafe || r == RetailTypes.Hardware
                || r == RetailTypes.Pharmacy || r == RetailTypes.Supermarket)
            {
                return UseTypes.A1Retail;
            }
            if (r == RetailTypes.Bank || r == RetailTypes.BuildingSociety || r == RetailTypes.BettingOffice
                || r == RetailTypes.Solicitors || r == RetailTypes.OtherFinancial)
            {
                return UseTypes.A2Retail;
            }
            if (r == RetailTypes.Restaurant || r == RetailTypes.Cafe)
            {
                return UseTypes.A3Retail;
            }
            if (r == RetailTypes.Pub)
            {
                return UseTypes.A4Retail;
            }
            if (r == RetailTypes.HotFoodTakeaway)
            {
                return UseTypes.A5Retail;
            }
            return UseTypes.Other;
        }

        /// <summary>
        /// Converts Business Type to string
        /// </summary>
        /// <param name="aBusinessType"></param>
        /// <returns></returns>
        public static String BusinessTypeToString(BusinessTypes aBusinessType)
        {
            switch (aBusinessType)
            {
                case BusinessTypes.Business: return "Business (B1)";
                case BusinessTypes.ResearchAndDevelopment: return "Research and Development (B1)";
                case BusinessTypes.LightIndustrial: return "Light Industrial (B1)";
                case BusinessTypes.GeneralIndustrial: return "General Industrial (B2)";
                case BusinessTypes.StorageDistribution: return "Storage & Distribution (B8)";
                default: return "Business";
            }
        }

        /// <summary>
        /// Converts string to Business Type
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static BusinessTypes StringToBusinessType(String s)
        {
            foreach (BusinessTypes value in Enum.GetValues(typeof(BusinessTypes)))
            {
                if (s == BusinessTypeToString(value) || Enum.GetName(typeof(BusinessTypes), value) == s)
                {
                    return value;
                }
            }
            return BusinessTypes.Business;
        }

        /// <summary>
        /// Converts BusinessType to UseType
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static UseTypes BusinessTypeToUseType(BusinessTypes b)
        {
            if (b == BusinessTypes.Business || b == BusinessTypes.ResearchAndDevelopment || b == BusinessTypes.LightIndustrial)
            {
                return UseTypes.B1Industrial;
            }
            if (b == BusinessTypes.GeneralIndustrial)
            {
                return UseTypes.B2Industrial;
            }
            if (b == BusinessTypes.StorageDistribution)
            {
                return UseTypes.B8Industrial;
            }
            // An unlisted value falls back to B1.
            return UseTypes.B1Industrial;
        }

        /// <summary>
        /// Converts Residential Type to string
        /// </summary>
        /// <param name="aResidentialType"></param>
        /// <returns></returns>
        public static String ResidentialTypeToString(ResidentialTypes aResidentialType)
        {
            switch (aResidentialType)
            {
                case ResidentialTypes.None: return "";

                case ResidentialTypes.HotelC1:
                    return "Hotel C1";

                case ResidentialTypes.GuestHouseC1:
                    return "Guest House C1";

                case ResidentialTypes.ResidentialSchoolC2:
                    return "Residential School/College C2";

                case ResidentialTypes.ResidentialTrainingCentreC2:
                    return "Residential Training Centre C2";

                case ResidentialTypes.NursingHomeC2:
                    return "Nursing Home C2";

                case ResidentialTypes.OtherC2:
                    return "Other Residential Institution C2";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Converts string to Residential type
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static ResidentialTypes StringToResidentialType(String s)
        {
            foreach (ResidentialTypes value in Enum.GetValues(typeof(ResidentialTypes)))
            {
                if (s == ResidentialTypeToString(value) || Enum.GetName(typeof(ResidentialTypes), value) == s)
                {
                    return value;
                }
            }
            return ResidentialTypes.None;
        }

        /// <summary>
        /// Converts Residential Type to UseType
        /// </summary>
        /// <param name="aResidentialType"></param>
        /// <returns></returns>
        public static UseTypes ResidentialTypeToUseType(ResidentialTypes aResidentialType)
        {
            // Only hotel and guest house are C1. Every other value, None included, maps to C2.
            if (aResidentialType == ResidentialTypes.HotelC1 || aResidentialType == ResidentialTypes.GuestHouseC1)
            {
                return UseTypes.C1Residential;
            }
            return UseTypes.C2Residential;
        }


        /// <summary>
        /// Convert Other D1 Type to string
        /// </summary>
        /// <param name="aOtherD1Type"></param>
        /// <returns></returns>
        public static String OtherD1TypeToString(OtherD1Types aOtherD1Type)
        {
            switch (aOtherD1Type)
            {
                case OtherD1Types.None: return "";
                case OtherD1Types.Creche: return "Creche/Nursery";
                case OtherD1Types.ArtGallery: return "Art Gallery";
                case OtherD1Types.Museum: return "Museum";
                case OtherD1Types.Library: return "Public Library/Reading Room";
                case OtherD1Types.PublicHall: return "Public Hall";
                case OtherD1Types.ExhibitionHall: return "Exhibition Hall";
                case OtherD1Types.PlaceOfWorship: return "Place of Worship";
                case OtherD1Types.Other: return "Other Institution";
                default: return "";
            }
        }

        /// <summary>
        /// Convert string to other D1 type
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static OtherD1Types StringToOtherD1Type(String s)
        {
            foreach (OtherD1Types value in Enum.GetValues(typeof(OtherD1Types)))
            {
                if (s == OtherD1TypeToString(value) || Enum.GetName(typeof(OtherD1Types), value) == s)
                {
                    return value;
                }
            }
            return OtherD1Types.None;
        }




        /// <summary>
        /// Convert leisure D2 type to string
        /// </summary>
        /// <param name="aLeisureD2Type"></param>
        /// <returns></returns>
        public static String LeisureD2TypeToString(LeisureD2Types aLeisureD2Type)
        {
            switch (aLeisureD2Type)
            {
                case LeisureD2Types.None: return "";
                case LeisureD2Types.Cinema: return "Cinema";
                case LeisureD2Types.ConcertHall: return "Concert Hall";
                case LeisureD2Types.BingoHall: return "Bingo Hall";
                case LeisureD2Types.Casino: return "Casino";
                case LeisureD2Types.DanceHall: return "Dance Hall";
                case LeisureD2Types.SwimmingPool: return "Swimming Pool";
                case LeisureD2Types.SkatingRink: return "Skating Rink";
                case LeisureD2Types.Gymnasium: return "Gymnasium";
                case LeisureD2Types.BowlingAlley: return "Bowling Alley";
                case LeisureD2Types.Other: return "Other Assembly or Leisure Use";
                default: return "";
            }
        }

        /// <summary>
        /// Convert string to leisure D2 type
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static LeisureD2Types StringToLeisureD2Type(String s)
        {
            foreach (LeisureD2Types value in Enum.GetValues(typeof(LeisureD2Types)))
            {
                if (s == LeisureD2TypeToString(value) || Enum.GetName(typeof(LeisureD2Types), value) == s)
                {
                    return value;
                }
            }
            return LeisureD2Types.None;
        }

        /// <summary>
        /// Converts Other Sui Generis Types to string
        /// </summary>
        /// <param name="aOtherSuiGenerisType"></param>
        /// <returns></returns>
        public static String OtherSuiGenerisTypeToString(OtherSuiGenerisTypes aOtherSuiGenerisType)
        {
            switch (aOtherSuiGenerisType)
            {
                case OtherSuiGenerisTypes.None: return "";
                case OtherSuiGenerisTypes.Theatre: return "Theatre";
                case OtherSuiGenerisTypes.Laundrette: return "Launderette";
                case OtherSuiGenerisTypes.AmusementAcrade: return "Amusement Arcade";
                case OtherSuiGenerisTypes.TaxiBusiness: return "Taxi business";
                case OtherSuiGenerisTypes.VehicleHireBusiness: return "Vehicle hire business";
                case OtherSuiGenerisTypes.PetrolStation: return "Petrol Station";
                case OtherSuiGenerisTypes.Nightclub: return "Nightclub";
                case OtherSuiGenerisTypes.CarShowroom: return "Car Showroom";
                case OtherSuiGenerisTypes.RetailWarehouse: return "Retail Warehouse";
                case OtherSuiGenerisTypes.Hostel: return "Hostel";
                case OtherSuiGenerisTypes.Other: return "Other";
                default: return "";
            }
        }

        /// <summary>
        /// Converts String to Other Sui Generis Type
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static OtherSuiGenerisTypes StringToOtherSuiGenerisType(String s)
        {
            foreach (OtherSuiGenerisTypes value in Enum.GetValues(typeof(OtherSuiGenerisTypes)))
            {
                if (s == OtherSuiGenerisTypeToString(value) || Enum.GetName(typeof(OtherSuiGenerisTypes), value) == s)
                {
                    return value;
                }
            }
            return OtherSuiGenerisTypes.None;
        }

        /// <summary>
        /// Converts Embodied CO2 Type to string
        /// </summary>
        /// <param name="aType"></param>
        /// <returns></returns>
        public static String EmbodiedCO2TypeToString(EmbodiedCO2Type aType)
        {
            switch (aType)
            {
                case EmbodiedCO2Type.Total: return "Total";
                case EmbodiedCO2Type.PerArea: return "Per Area";
                case EmbodiedCO2Type.PerUnit: return "Per Unit";
                default: return "Total";
            }
        }


        /// <summary>
        /// Converts string to Embodied CO2 Type
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static EmbodiedCO2Type StringToEmbodiedCO2Type(String s)
        {
            foreach (EmbodiedCO2Type value in Enum.GetValues(typeof(EmbodiedCO2Type)))
            {
                if ((String)EmbodiedCO2TypeToString(value) == s || Enum.GetName(typeof(EmbodiedCO2Type), value) == s)
                {
                    return value;
                }
            }
            return EmbodiedCO2Type.PerArea;
        }

        /// <summary>
        /// Gets a name of the measurement type
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static String GetMeasurementNameFromEmbodiedCO2Type(EmbodiedCO2Type t)
        {
            switch (t)
            {
                case EmbodiedCO2Type.Total:
                    return "Mass";

                case EmbodiedCO2Type.PerArea:
                    return "CO2PerArea";

                case EmbodiedCO2Type.PerUnit:
                    return "CO2PerUnit";

                default:
                    return "CO2PerArea";
            }
        }

        /// <summary>
        /// Sets the adjecency between routes using BlockData id. Use if only one floor, with no other subdivions annotated
        /// </summary>
        /// <param name="BlockID"></param>
        public void SetSubdivAdjecency(long BlockID)
        {
            // More than one subdivision is treated as subdivided. Zero or one subdivision counts
            // as a single area, and every route then has this block on both sides.
            if (this.Subdivs.Count > 1)
            {
                this.SubdivRoutesAll.SetSubdivAdjecency(this.Subdivs);
            }
            else
            {
                for (int i = 0; i <= this.SubdivRoutesAll.Count - 1; i++)
                {
                    this.SubdivRoutesAll[i].leftBlockID = BlockID;
                    this.SubdivRoutesAll[i].rightBlockID = BlockID;
                }
            }
        }

        /// <summary>
        /// Returns the current resource use data based on 'ResourceUseType'
        /// </summary>
        /// <returns></returns>
        public ResourceUseData GetResourceUseData()
        {
            // Total is the fallback when ResourceUseType matches none of the other three.
            ResourceUseData aData = this.ResourceTotal;

            if (this.ResourceUseType == ResourceUseData.ResourceUseDataType.PerPerson)
            {
                aData = this.ResourcePerPerson;
            }

            if (this.ResourceUseType == ResourceUseData.ResourceUseDataType.PerArea)
            {
                aData = this.ResourcePerArea;
            }

            if (this.ResourceUseType == ResourceUseData.ResourceUseDataType.PerUnit)
            {
                aData = this.ResourcePerUnit;
            }

            return aData;
        }

        /// <summary>
        /// Coppies the floor data from one floor to another. No scalling.
        /// </summary>
        /// <param name="fromFloorData"></param>
        /// <param name="toFloorData"></param>
        public static void CopyFloorData(FloorData fromFloorData, FloorData toFloorData)
        {
            toFloorData.Name = fromFloorData.Name;
            toFloorData.Use = fromFloorData.Use;
            toFloorData.CustomLandUseID = fromFloorData.CustomLandUseID;
            toFloorData.Height = fromFloorData.Height;

            toFloorData.isCustomColour = fromFloorData.isCustomColour;
            toFloorData.FloorColour = fromFloorData.FloorColour;
            toFloorData.iColorIndex = fromFloorData.iColorIndex;

            toFloorData.GFA = fromFloorData.GFA;
            toFloorData.floorArea = fromFloorData.floorArea;

            toFloorData.NetFloorArea = fromFloorData.NetFloorArea;
            toFloorData.NetFloorAreaPercent = fromFloorData.NetFloorAreaPercent;
            toFloorData.NumberOfUnits = fromFloorData.NumberOfUnits;
            toFloorData.UnitFloorArea = fromFloorData.UnitFloorArea;
            toFloorData.isNetFloorAreaLocked = fromFloorData.isNetFloorAreaLocked;
            toFloorData.isNetFloorAreaPercentLocked = fromFloorData.isNetFloorAreaPercentLocked;
            toFloorData.isNumberOfUnitsLocked = fromFloorData.isNumberOfUnitsLocked;
            toFloorData.isUnitFloorAreaLocked = fromFloorData.isUnitFloorAreaLocked;
            toFloorData.UnitDensity = fromFloorData.UnitDensity;
            toFloorData.isActivityDefault = fromFloorData.isActivityDefault;
            toFloorData.is24Hour = fromFloorData.is24Hour;

            toFloorData.Opening1 = fromFloorData.Opening1;
            toFloorData.Closing1 = fromFloorData.Closing1;
            toFloorData.Opening2 = fromFloorData.Opening2;
            toFloorData.Closing2 = fromFloorData.Closing2;
            toFloorData.isOccupancyEstimated = fromFloorData.isOccupancyEstimated;
            toFloorData.OccupancyNumber = fromFloorData.OccupancyNumber;
            toFloorData.ConservationValue = fromFloorData.ConservationValue;
            toFloorData.Notes = fromFloorData.Notes;

            //Custom land uses:
            toFloorData.RetailType = fromFloorData.RetailType;
            toFloorData.BusinessType = fromFloorData.BusinessType;
            toFloorData.ResidentialType = fromFloorData.ResidentialType;
            toFloorData.OtherD1Type = fromFloorData.OtherD1Type;
            toFloorData.LeisureD2Type = fromFloorData.LeisureD2Type;
            toFloorData.OtherSuiGenerisType = fromFloorData.OtherSuiGenerisType;


            toFloorData.HabitableFraction = fromFloorData.HabitableFraction;
            toFloorData.HabitableNumber = fromFloorData.HabitableNumber;
            toFloorData.HabitableSize = fromFloorData.HabitableSize;

            toFloorData.HealthDoctors = fromFloorData.HealthDoctors;
            toFloorData.HealthDentists = fromFloorData.HealthDentists;
            toFloorData.HealthNumberOfBeds = fromFloorData.HealthNumberOfBeds;
            toFloorData.isHealthEmergencyDepartment = fromFloorData.isHealthEmergencyDepartment;

            toFloorData.isSchool = fromFloorData.isSchool;
            toFloorData.SchoolFromAge = fromFloorData.SchoolFromAge;
            toFloorData.SchoolToAge = fromFloorData.SchoolToAge;
            toFloorData.SchoolGroupsPerYear = fromFloorData.SchoolGroupsPerYear;
            toFloorData.SchoolStudentsPerGroup = fromFloorData.SchoolStudentsPerGroup;
            toFloorData.SchoolOtherStudentNumber = fromFloorData.SchoolOtherStudentNumber;

            toFloorData.LiveWorkEmploymentFraction = fromFloorData.LiveWorkEmploymentFraction;
            toFloorData.LiveWorkEmploymentArea = fromFloorData.LiveWorkEmploymentArea;
            toFloorData.LiveWorkResidentialArea = fromFloorData.LiveWorkResidentialArea;
            toFloorData.isLiveWorkEmploymentAreaLocked = fromFloorData.isLiveWorkEmploymentAreaLocked;
            toFloorData.isLiveWorkResidentialAreaLocked = fromFloorData.isLiveWorkResidentialAreaLocked;
            
            toFloorData.isParkingSpaceNumberSet = fromFloorData.isParkingSpaceNumberSet;
            toFloorData.ParkingSpaceAverageArea = fromFloorData.ParkingSpaceAverageArea;
            toFloorData.ParkingSpaceNumber = fromFloorData.ParkingSpaceNumber;
            toFloorData.isParkingSpaceDefault = fromFloorData.isParkingSpaceDefault;

            toFloorData.MixedBlockPercentage = fromFloorData.MixedBlockPercentage;
            toFloorData.MixedBlockAreaAbsolute = fromFloorData.MixedBlockAreaAbsolute;
            toFloorData.MixedBlockFloorAreaRatio = fromFloorData.MixedBlockFloorAreaRatio;
            toFloorData.MixedBlockGFA = fromFloorData.MixedBlockGFA;
            toFloorData.MixedBlockPlotRatio = fromFloorData.MixedBlockPlotRatio;
            toFloorData.MixedBlockNumberOfStoreys = fromFloorData.MixedBlockNumberOfStoreys;
            toFloorData.isMixedBlockAreaLocked = fromFloorData.isMixedBlockAreaLocked;
            toFloorData.isMixedBlockGFALocked = fromFloorData.isMixedBlockGFALocked;
            toFloorData.isDefaultMixedBlockAreaAbsolute = fromFloorData.isDefaultMixedBlockAreaAbsolute;
            toFloorData.isDefaultMixedBlockGFA = fromFloorData.isDefaultMixedBlockGFA;
            toFloorData.mixedFloorGFAFraction = fromFloorData.mixedFloorGFAFraction;
            toFloorData.isMixedFloorGFAAbsoluteLocked = fromFloorData.isMixedFloorGFAAbsoluteLocked;
            toFloorData.isDefaultMixedFloorGFAAbsolute = fromFloorData.isDefaultMixedFloorGFAAbsolute;


            // The target's mixed-use floors are replaced by fresh FloorData instances filled by
            // recursive copies, so the target does not share FloorData objects with the source.
            // Each new instance runs the full constructor, including the plugin setup.
            toFloorData.mixedUseFloors.Clear();
            for (int i = 0; i <= fromFloorData.mixedUseFloors.Count - 1; i++)
            {
                FloorData aFloorData;

                aFloorData = new FloorData();
                CopyFloorData(fromFloorData.mixedUseFloors[i], aFloorData);

                toFloorData.mixedUseFloors.Add(aFloorData);
            }

            toFloorData.isResourceUseDefault = fromFloorData.isResourceUseDefault;
            toFloorData.ResourceEmbodiedCO2 = fromFloorData.ResourceEmbodiedCO2;
            toFloorData.ResourceEmbodiedCO2Type = fromFloorData.ResourceEmbodiedCO2Type;
            toFloorData.ResourceUseType = fromFloorData.ResourceUseType;
            toFloorData.ResourceUseDuration = fromFloorData.ResourceUseDuration;
            ResourceUseData.CopyResourceUseData(fromFloorData.ResourceTotal, toFloorData.ResourceTotal);
            ResourceUseData.CopyResourceUseData(fromFloorData.ResourcePerPerson, toFloorData.ResourcePerPerson);
            ResourceUseData.CopyResourceUseData(fromFloorData.ResourcePerArea, toFloorData.ResourcePerArea);
            ResourceUseData.CopyResourceUseData(fromFloorData.ResourcePerUnit, toFloorData.ResourcePerUnit);

            toFloorData.isDefaultNFAAbsolute = fromFloorData.isDefaultNFAAbsolute;
            toFloorData.isDefaultNumberOfUnits = fromFloorData.isDefaultNumberOfUnits;
            toFloorData.isDefaultUnitFloorArea = fromFloorData.isDefaultUnitFloorArea;
            toFloorData.isDefaultHabitableRoomsNumber = fromFloorData.isDefaultHabitableRoomsNumber;
            toFloorData.isDefaultHabitableRoomsSize = fromFloorData.isDefaultHabitableRoomsSize;
            toFloorData.isDefaultLiveWorkResPercent = fromFloorData.isDefaultLiveWorkResPercent;
            toFloorData.isDefaultLiveWorkResAbsolute = fromFloorData.isDefaultLiveWorkResAbsolute;
            toFloorData.isDefaultLiveWorkEmpPercent = fromFloorData.isDefaultLiveWorkEmpPercent;
            toFloorData.isDefaultLiveWorkEmpAbsolute = fromFloorData.isDefaultLiveWorkEmpAbsolute;

            MovementData.Copy(fromFloorData.Movement, toFloorData.Movement);
            CostValueItemCollectionData.Copy(fromFloorData.CostsValues, toFloorData.CostsValues);
            CostValueItemCollectionData.Copy(fromFloorData.DefaultCostsValues, toFloorData.DefaultCostsValues);
            CustomVariableData.Copy(fromFloorData.EnvironmentalRating, toFloorData.EnvironmentalRating);
            CustomVariableData.Copy(fromFloorData.Ownership, toFloorData.Ownership);

            CustomVariableDataCollection.Copy(fromFloorData.CustomVariables, toFloorData.CustomVariables);

            //PLUGIN DATA, make a copy from values, or references
            for (int i = 0; i <= Math.Min(fromFloorData.PluginVariables.Count, toFloorData.PluginVariables.Count) - 1; i++)
            {
                toFloorData.PluginVariables[i].CopyFrom(fromFloorData.PluginVariables[i]);
            }
        }

        /// <summary>
        /// Copies the floor data and scales the values from Gross Floor Area. Take defaults from last defaults parameter.
        /// </summary>
        /// <param name="fromFloorData"></param>
        /// <param name="toFloorData"></param>
        /// <param name="isCopyFromDefaults"></param>
        public static void CopyFloorDataWithScaling(FloorData fromFloorData, FloorData toFloorData, Boolean isCopyFromDefaults)
        {
            // Copying a floor onto itself would clear its mixed-use list at the start of the
            // mixed-use step and then read from that emptied list, so the same instance returns at
            // once.
            if(toFloorData == fromFloorData)
            {
                return;
            }

            toFloorData.Name = fromFloorData.Name;
            toFloorData.Use = fromFloorData.Use;
            toFloorData.CustomLandUseID = fromFloorData.CustomLandUseID;
            toFloorData.Height = fromFloorData.Height;

            toFloorData.isCustomColour = fromFloorData.isCustomColour;
            toFloorData.FloorColour = fromFloorData.FloorColour;
            toFloorData.iColorIndex = fromFloorData.iColorIndex;

            toFloorData.floorArea = fromFloorData.floorArea;

            //Build up from net floor area
            toFloorData.isNetFloorAreaLocked = fromFloorData.isNetFloorAreaLocked;
            toFloorData.isNetFloorAreaPercentLocked = fromFloorData.isNetFloorAreaPercentLocked;
            // Absolute case: NetFloorArea is kept as a fixed amount, capped at the target GFA, and
            // the percentage is worked out again from it. For example, a locked NFA of 800 copied
            // onto a target GFA of 1000 gives NFA 800 and percent 0.8. Copied onto a GFA of 600 it
            // gives NFA 600 and percent 1.0. When copying from defaults the isDefaultNFAAbsolute
            // flag decides; otherwise isNetFloorAreaLocked decides.
            if ((isCopyFromDefaults && fromFloorData.isDefaultNFAAbsolute) || (!isCopyFromDefaults && fromFloorData.isNetFloorAreaLocked))
            {
                // The target GFA must already be set before this call, because it scales
                // everything below. The values copied here never include GFA itself.
                toFloorData.NetFloorArea = Math.Min(fromFloorData.NetFloorArea, toFloorData.GFA);
                if (toFloorData.GFA > 0)
                {
                    //ratio = absolute / defsult, fr = [aGFA*f]/[sGFA] = f*[aGFA]/[GFA]
                    toFloorData.NetFloorAreaPercent = toFloorData.NetFloorArea / toFloorData.GFA;
                }
                else
                {
                    // With a target GFA of zero the ratio cannot be formed, so the source
                    // percentage is kept unchanged.
                    toFloorData.NetFloorAreaPercent = fromFloorData.NetFloorAreaPercent;
                }
            }
            else
            {
                //Scale using net floor area percent ratio
                toFloorData.NetFloorArea = toFloorData.GFA * fromFloorData.NetFloorAreaPercent;
                toFloorData.NetFloorAreaPercent = fromFloorData.NetFloorAreaPercent;
            }



            //Take the number of units or unit floor area as absolute from previous values, or use defaults
            toFloorData.isNumberOfUnitsLocked = fromFloorData.isNumberOfUnitsLocked;
            toFloorData.isUnitFloorAreaLocked = fromFloorData.isUnitFloorAreaLocked;

            // The unit count and unit size are tied by NFA = units × unit area. Whichever side is
            // locked, or marked default when copying from defaults, is kept, and the other is
            // derived from the new NFA. For example, 10 locked units on an NFA of 1020 gives a
            // unit area of 102.
            if ((isCopyFromDefaults && fromFloorData.isDefaultNumberOfUnits) || (!isCopyFromDefaults && fromFloorData.isNumberOfUnitsLocked))
            {
                toFloorData.NumberOfUnits = fromFloorData.NumberOfUnits;
                // A zero unit count would divide by zero, so the source unit area is taken as it
                // is instead.
                if (toFloorData.NumberOfUnits > 0)
                {
                    toFloorData.UnitFloorArea = toFloorData.NetFloorArea / toFloorData.NumberOfUnits;
                }
                else
                {
                    toFloorData.UnitFloorArea = fromFloorData.UnitFloorArea;
                }
            }
            else
            {
                // Unit area is kept and the count follows the new NFA. For example, an NFA of 1020
                // at a unit area of 85 gives 12 units. The count can be fractional.
                toFloorData.UnitFloorArea = fromFloorData.UnitFloorArea;
                if (toFloorData.UnitFloorArea > 0)
                {
                    toFloorData.NumberOfUnits = toFloorData.NetFloorArea / toFloorData.UnitFloorArea;
                }
                else
                {
                    toFloorData.NumberOfUnits = fromFloorData.NumberOfUnits;
                }
            }





            // The target's mixed-use floors are rebuilt from scratch. Each part gets its GFA
            // before the recursive copy, because that copy scales the part's NFA, units and
            // live-work areas from its GFA.
            toFloorData.mixedUseFloors.Clear();
            for (int i = 0; i <= fromFloorData.mixedUseFloors.Count - 1; i++)
            {
                FloorData aFloorData;

                aFloorData = new FloorData();
                // A part whose GFA is locked keeps its absolute GFA, and its fraction is worked
                // out again against the target's floorArea. For example, 300 over 1500 gives 0.2.
                // When floorArea is zero the fraction keeps the value from the new FloorData
                // constructor, and the recursive copy then overwrites it with the source fraction.
                if ((fromFloorData.mixedUseFloors[i].isMixedFloorGFAAbsoluteLocked))
                {
                    aFloorData.GFA = fromFloorData.mixedUseFloors[i].GFA;
                    if (toFloorData.floorArea > 0)
                    {
                        aFloorData.mixedFloorGFAFraction = aFloorData.GFA / toFloorData.floorArea;
                    }
                }
                else
                {
                    // An unlocked part takes its share of the target GFA. For example, a fraction
                    // of 0.25 of a GFA of 2000 gives 500.
                    aFloorData.GFA = (float)(toFloorData.GFA * fromFloorData.mixedUseFloors[i].mixedFloorGFAFraction);
                }

                // The recursion passes the same isCopyFromDefaults flag down, so the parts follow
                // the same lock or default rules as the parent. A part's own mixed-use list is
                // copied the same way.
                CopyFloorDataWithScaling(fromFloorData.mixedUseFloors[i], aFloorData, isCopyFromDefaults);

                toFloorData.mixedUseFloors.Add(aFloorData);
            }




            toFloorData.isActivityDefault = fromFloorData.isActivityDefault;
            toFloorData.is24Hour = fromFloorData.is24Hour;
            toFloorData.Opening1 = fromFloorData.Opening1;
            toFloorData.Closing1 = fromFloorData.Closing1;
            toFloorData.Opening2 = fromFloorData.Opening2;
            toFloorData.Closing2 = fromFloorData.Closing2;
            toFloorData.isOccupancyEstimated = fromFloorData.isOccupancyEstimated;
            toFloorData.OccupancyNumber = fromFloorData.OccupancyNumber;
            toFloorData.ConservationValue = fromFloorData.ConservationValue;
            toFloorData.Notes = fromFloorData.Notes;

            //Custom land uses:
            toFloorData.RetailType = fromFloorData.RetailType;
            toFloorData.BusinessType = fromFloorData.BusinessType;
            toFloorData.ResidentialType = fromFloorData.ResidentialType;
            toFloorData.OtherD1Type = fromFloorData.OtherD1Type;
            toFloorData.LeisureD2Type = fromFloorData.LeisureD2Type;
            toFloorData.OtherSuiGenerisType = fromFloorData.OtherSuiGenerisType;

            //Residential and other data:
            toFloorData.HabitableFraction = fromFloorData.HabitableFraction;
            toFloorData.HabitableNumber = fromFloorData.HabitableNumber;

            // Habitable room size is derived from the freshly scaled unit area. For example, a
            // unit area of 102 with 3 rooms gives 34. A room count of zero or below keeps the
            // source size.
            if (toFloorData.HabitableNumber > 0)
            {
                toFloorData.HabitableSize = toFloorData.UnitFloorArea / toFloorData.HabitableNumber;
            }
            else
            {
                toFloorData.HabitableSize = fromFloorData.HabitableSize;
            }

            toFloorData.HealthDoctors = fromFloorData.HealthDoctors;
            toFloorData.HealthDentists = fromFloorData.HealthDentists;
            toFloorData.HealthNumberOfBeds = fromFloorData.HealthNumberOfBeds;
            toFloorData.isHealthEmergencyDepartment = fromFloorData.isHealthEmergencyDepartment;

            toFloorData.isSchool = fromFloorData.isSchool;
            toFloorData.SchoolFromAge = fromFloorData.SchoolFromAge;
            toFloorData.SchoolToAge = fromFloorData.SchoolToAge;
            toFloorData.SchoolGroupsPerYear = fromFloorData.SchoolGroupsPerYear;
            toFloorData.SchoolStudentsPerGroup = fromFloorData.SchoolStudentsPerGroup;
            toFloorData.SchoolOtherStudentNumber = fromFloorData.SchoolOtherStudentNumber;

            toFloorData.isLiveWorkEmploymentAreaLocked = fromFloorData.isLiveWorkEmploymentAreaLocked;
            toFloorData.isLiveWorkResidentialAreaLocked = fromFloorData.isLiveWorkResidentialAreaLocked;

            // Live-work split: a locked employment area is kept, capped at the NFA. The
            // residential area takes the rest, and the fraction is worked out again. For example,
            // a locked employment area of 300 on an NFA of 1000 gives a residential area of 700
            // and a fraction of 0.3.
            bool isFromLocked = isCopyFromDefaults ? fromFloorData.isDefaultLiveWorkEmpAbsolute : fromFloorData.isLiveWorkEmploymentAreaLocked;

            if (isFromLocked)
            {
                toFloorData.LiveWorkEmploymentArea = Math.Min(toFloorData.NetFloorArea, fromFloorData.LiveWorkEmploymentArea);
                toFloorData.LiveWorkResidentialArea = toFloorData.NetFloorArea - toFloorData.LiveWorkEmploymentArea;
                if(toFloorData.NetFloorArea > 0)
                {
                    toFloorData.LiveWorkEmploymentFraction = toFloorData.LiveWorkEmploymentArea / toFloorData.NetFloorArea;
                }
                else
                {
                    toFloorData.LiveWorkEmploymentFraction = fromFloorData.LiveWorkEmploymentFraction;
                }
                
            }

            // This test runs after the employment test. If both areas are locked, the residential
            // area is the one that holds and the employment area is recomputed from it.
            var otherIsFromLocked = isCopyFromDefaults ? fromFloorData.isDefaultLiveWorkResAbsolute : fromFloorData.isLiveWorkResidentialAreaLocked;

            if (otherIsFromLocked)
            {
                toFloorData.LiveWorkResidentialArea = Math.Min(toFloorData.NetFloorArea, fromFloorData.LiveWorkResidentialArea);
                toFloorData.LiveWorkEmploymentArea = toFloorData.NetFloorArea - toFloorData.LiveWorkResidentialArea;
                if (toFloorData.NetFloorArea > 0)
                {
                    toFloorData.LiveWorkEmploymentFraction = toFloorData.LiveWorkEmploymentArea / toFloorData.NetFloorArea;
                }
                else
                {
                    toFloorData.LiveWorkEmploymentFraction = fromFloorData.LiveWorkEmploymentFraction;
                }
            }

            // When neither area is locked the fraction drives the split. For example, 0.5 of an
            // NFA of 1020 gives 510 for employment and 510 for residential.
            if(!isFromLocked && !otherIsFromLocked)
            {
                toFloorData.LiveWorkEmploymentFraction = fromFloorData.LiveWorkEmploymentFraction;
                toFloorData.LiveWorkEmploymentArea = toFloorData.LiveWorkEmploymentFraction * toFloorData.NetFloorArea;
                toFloorData.LiveWorkResidentialArea = toFloorData.NetFloorArea - toFloorData.LiveWorkEmploymentArea;
            }

            toFloorData.isParkingSpaceNumberSet = fromFloorData.isParkingSpaceNumberSet;
            toFloorData.ParkingSpaceAverageArea = fromFloorData.ParkingSpaceAverageArea;
            toFloorData.ParkingSpaceNumber = fromFloorData.ParkingSpaceNumber;
            toFloorData.isParkingSpaceDefault = fromFloorData.isParkingSpaceDefault;


            toFloorData.MixedBlockPercentage = fromFloorData.MixedBlockPercentage;
            toFloorData.MixedBlockAreaAbsolute = fromFloorData.MixedBlockAreaAbsolute;
            toFloorData.MixedBlockFloorAreaRatio = fromFloorData.MixedBlockFloorAreaRatio;
            toFloorData.MixedBlockPlotRatio = fromFloorData.MixedBlockPlotRatio;
            toFloorData.MixedBlockNumberOfStoreys = fromFloorData.MixedBlockNumberOfStoreys;
            toFloorData.MixedBlockGFA = fromFloorData.MixedBlockGFA;
            toFloorData.isMixedBlockAreaLocked = fromFloorData.isMixedBlockAreaLocked;
            toFloorData.isMixedBlockGFALocked = fromFloorData.isMixedBlockGFALocked;
            toFloorData.isDefaultMixedBlockAreaAbsolute = fromFloorData.isDefaultMixedBlockAreaAbsolute;
            toFloorData.isDefaultMixedBlockGFA = fromFloorData.isDefaultMixedBlockGFA;
            toFloorData.mixedFloorGFAFraction = fromFloorData.mixedFloorGFAFraction;
            toFloorData.isMixedFloorGFAAbsoluteLocked = fromFloorData.isMixedFloorGFAAbsoluteLocked;
            toFloorData.isDefaultMixedFloorGFAAbsolute = fromFloorData.isDefaultMixedFloorGFAAbsolute;
            

            toFloorData.isResourceUseDefault = fromFloorData.isResourceUseDefault;
            toFloorData.ResourceEmbodiedCO2 = fromFloorData.ResourceEmbodiedCO2;
            toFloorData.ResourceEmbodiedCO2Type = fromFloorData.ResourceEmbodiedCO2Type;
            toFloorData.ResourceUseType = fromFloorData.ResourceUseType;
            toFloorData.ResourceUseDuration = fromFloorData.ResourceUseDuration;
            ResourceUseData.CopyResourceUseData(fromFloorData.ResourceTotal, toFloorData.ResourceTotal);
            ResourceUseData.CopyResourceUseData(fromFloorData.ResourcePerPerson, toFloorData.ResourcePerPerson);
            ResourceUseData.CopyResourceUseData(fromFloorData.ResourcePerArea, toFloorData.ResourcePerArea);
            ResourceUseData.CopyResourceUseData(fromFloorData.ResourcePerUnit, toFloorData.ResourcePerUnit);
            

            toFloorData.isDefaultNFAAbsolute = fromFloorData.isDefaultNFAAbsolute;
            toFloorData.isDefaultNumberOfUnits = fromFloorData.isDefaultNumberOfUnits;
            toFloorData.isDefaultUnitFloorArea = fromFloorData.isDefaultUnitFloorArea;
            toFloorData.isDefaultHabitableRoomsNumber = fromFloorData.isDefaultHabitableRoomsNumber;
            toFloorData.isDefaultHabitableRoomsSize = fromFloorData.isDefaultHabitableRoomsSize;
            toFloorData.isDefaultLiveWorkResPercent = fromFloorData.isDefaultLiveWorkResPercent;
            toFloorData.isDefaultLiveWorkResAbsolute = fromFloorData.isDefaultLiveWorkResAbsolute;
            toFloorData.isDefaultLiveWorkEmpPercent = fromFloorData.isDefaultLiveWorkEmpPercent;
            toFloorData.isDefaultLiveWorkEmpAbsolute = fromFloorData.isDefaultLiveWorkEmpAbsolute;


            // Unlike CopyFloorData, this scaled copy leaves DefaultCostsValues and GFA on the
            // target untouched.
            MovementData.Copy(fromFloorData.Movement, toFloorData.Movement);
            CostValueItemCollectionData.Copy(fromFloorData.CostsValues, toFloorData.CostsValues);
            CustomVariableData.Copy(fromFloorData.EnvironmentalRating, toFloorData.EnvironmentalRating);
            CustomVariableData.Copy(fromFloorData.Ownership, toFloorData.Ownership);
            CustomVariableDataCollection.Copy(fromFloorData.CustomVariables, toFloorData.CustomVariables);

            //PLUGIN DATA, make a copy from values, or references
            for (int i = 0; i <= Math.Min(fromFloorData.PluginVariables.Count, toFloorData.PluginVariables.Count) - 1; i++)
            {
                toFloorData.PluginVariables[i].CopyFrom(fromFloorData.PluginVariables[i]);
            }
        }

        /// <summary>
        /// Copies the subdivision data from one floor to another. No scalling.
        /// </summary>
        /// <param name="fromFloorData"></param>
        /// <param name="toFloorData"></param>
        public static void CopySubdivData(FloorData fromFloorData, FloorData toFloorData)
        {
            CopySubdivData(fromFloorData, toFloorData, new Vector3(0f, 0f, 0f));
        }

        /// <summary>
        /// Copies the subdivision data from one floor to another with translation using a vector. No scalling.
        /// </summary>
        /// <param name="fromFloorData"></param>
        /// <param name="toFloorData"></param>
        /// <param name="TranslationVector"></param>
        public static void CopySubdivData(FloorData fromFloorData, FloorData toFloorData, Vector3 TranslationVector)
        {
            toFloorData.Subdivs.Clear();
            toFloorData.SubdivRoutesAll.Clear();
            toFloorData.SubdivNodesAll.Clear();


            foreach(Subdiv.SubdivNode node in fromFloorData.SubdivNodesAll)
            {
                toFloorData.SubdivNodesAll.AddCopy(node, TranslationVector);
            }

            foreach(Subdiv.SubdivRoute route in fromFloorData.SubdivRoutesAll)
            {
                toFloorData.SubdivRoutesAll.AddCopy(route, route.ID, TranslationVector);
            }

            foreach(Subdiv.SubdivData subdiv in fromFloorData.Subdivs)
            {
                toFloorData.Subdivs.AddCopy(subdiv, TranslationVector);
            }


        }

        /// <summary>
        /// Copies the subdivision data from one floor to another with rotation. No scalling. Uses point about Z axis.
        /// </summary>
        /// <param name="fromFloorData"></param>
        /// <param name="toFloorData"></param>
        /// <param name="RotationAngle"></param>
        /// <param name="RotationPoint"></param>
        /// <param name="CorrectionVector"></param>
        public static void CopySubdivDataRotation(FloorData fromFloorData, FloorData toFloorData, float RotationAngle, Vector3 RotationPoint, Vector3 CorrectionVector)
        {
            toFloorData.Subdivs.Clear();
            toFloorData.SubdivRoutesAll.Clear();
            toFloorData.SubdivNodesAll.Clear();


            foreach (Subdiv.SubdivNode node in fromFloorData.SubdivNodesAll)
            {
                var aNode = new Subdiv.SubdivNode();
                Subdiv.SubdivNode.Copy(node, aNode);

                // Both the current and the original node positions are rotated and then shifted by
                // the correction vector, so they stay consistent with each other.
                aNode.Position = Vector3.Add(CorrectionVector, GetRotatedPosition(aNode.Position, RotationPoint, RotationAngle));
                aNode.OriginalPosition = Vector3.Add(CorrectionVector, GetRotatedPosition(aNode.OriginalPosition, RotationPoint, RotationAngle));

                toFloorData.SubdivNodesAll.AddNode(aNode);
            }

            foreach (Subdiv.SubdivRoute route in fromFloorData.SubdivRoutesAll)
            {
                var aRoute = new Subdiv.SubdivRoute();
                Subdiv.SubdivRoute.Copy(route, aRoute);
                // The route keeps its source ID, because nodes and subdivisions refer to routes by
                // ID.
                aRoute.ID = route.ID;

                aRoute.fromPosition = Vector3.Add(CorrectionVector, GetRotatedPosition(aRoute.fromPosition, RotationPoint, RotationAngle));
                aRoute.toPosition = Vector3.Add(CorrectionVector, GetRotatedPosition(aRoute.toPosition, RotationPoint, RotationAngle));

                toFloorData.SubdivRoutesAll.AddRoute(aRoute);
            }

            foreach (Subdiv.SubdivData subdiv in fromFloorData.Subdivs)
            {
                var aSubdiv = new Subdiv.SubdivData();
                Subdiv.SubdivData.Copy(subdiv, aSubdiv);

                aSubdiv.Centroid = Vector3.Add(CorrectionVector, GetRotatedPosition(aSubdiv.Centroid, RotationPoint, RotationAngle));

                // The roof polygon is rotated in place on the copy's array. It is the copied
                // subdivision's array whose points are overwritten.
                if (aSubdiv.RoofPolygon != null)
                {
                    var aRoofPolygon = aSubdiv.RoofPolygon;

                    for (int i = 0; i <= aRoofPolygon.Length - 1; i++)
                    {
                        aRoofPolygon[i] = Vector3.Add(CorrectionVector, GetRotatedPosition(aRoofPolygon[i], RotationPoint, RotationAngle));
                    }
                }

                toFloorData.Subdivs.Add(aSubdiv);
            }
        }

        private static Vector3 GetRotatedPosition(Vector3 v, Vector3 RotationPoint, float RotationAngle)
        {
            // The point is moved to the rotation centre, rotated in the XY plane, and moved back,
            // so Z is left as it is. The true argument is passed through to RotateVectorXY as it
            // stands.
            return Vector3.Add(Vectors.RotateVectorXY(Vector3.Subtract(v, RotationPoint), RotationAngle, true), RotationPoint);
        }

        /// <summary>
        /// Get the estimated occupany assuming the default parameters for each floor type
        /// </summary>
        /// <param name="Defaults"></param>
        /// <returns></returns>
        public double GetEstimatedOccupancy(DefaultsData Defaults)
        {
            return GetEstimatedOccupancy(Defaults, true);
        }

        /// <summary>
        /// Get the estimated occupany assuming the default parameters for each floor type
        /// </summary>
        public double GetEstimatedOccupancy(DefaultsData Defaults, bool IncludeStudents)
        {
            // The population estimate comes from the defaults, using the unit count and NFA.
            double val = Defaults.GetEstimatedPopulation(this, this.NumberOfUnits, this.NetFloorArea);

            //Correct for live-work
            if (this.Use == TorraVia.DataStructures.Blocks.FloorData.UseTypes.LiveWork)
            {
                // A live-work floor counts population on its employment area only, not on the
                // whole NFA.
                val = Defaults.GetEstimatedPopulation(this, this.NumberOfUnits, this.LiveWorkEmploymentArea);
            }

            //Add students if school
            if (this.Use == TorraVia.DataStructures.Blocks.FloorData.UseTypes.D1School)
            {
                // When isSchool is false, the fixed student number is used and the age-based
                // groups are ignored.
                if (!this.isSchool)
                {
                    val += this.SchoolOtherStudentNumber;
                }
                else
                {
                    // School places are the number of years × groups per year × students per
                    // group. For example, ages 5 to 18 give 13 years, and 13 × 2 × 30 = 780. Abs
                    // makes the order of the two ages irrelevant.
                    val += Math.Abs(this.SchoolToAge - this.SchoolFromAge) * this.SchoolGroupsPerYear * this.SchoolStudentsPerGroup;
                }
            }

            return val;
        }

        /// <summary>
        /// Builds the subdiv list from the given perimeter.
        /// </summary>
        public void SetSubdivisions(TorraVia.DataStructures.Subdiv.SubdivNodeCollection SubdivNodesPerimeter)
        {
            SetSubdivisions(SubdivNodesPerimeter, false);
        }

        /// <summary>
        /// Builds the subdiv list from the given perimeter.
        /// </summary>
        public void SetSubdivisions(TorraVia.DataStructures.Subdiv.SubdivNodeCollection SubdivNodesPerimeter, bool isNew)
        {
            Subdiv.SubdivRoute SubdivRoutesPerimeter;
            Subdiv.SubdivNodeCollection myNodesAll;
            Subdiv.SubdivRouteCollection myRoutesAll;

            if (isNew)
            {
                myNodesAll = this.NewSubdivNodesAll;
                myRoutesAll = this.NewSubdivRoutesAll;
            }
            else
            {
                myNodesAll = this.SubdivNodesAll;
                myRoutesAll = this.SubdivRoutesAll;
            }

            // isNew selects which set of collections is rebuilt. The other set is left as it was.
            myNodesAll.Clear();
            myRoutesAll.Clear();

            // Nodes are added by position only, so they receive new IDs. The routes below use
            // these new IDs, not the IDs from the source perimeter.
            for (int i = 0; i <= SubdivNodesPerimeter.Count - 1; i++)
            {
                myNodesAll.AddNode(SubdivNodesPerimeter[i].Position);
                myNodesAll[i].isPerimeter = true;
                myNodesAll[i].isPerimeterCustom = false;
            }

            int k = 0;
            // Each perimeter node is joined to the next, and the last is joined back to the first.
            // For example, four nodes give the routes 0-1, 1-2, 2-3 and 3-0.
            for (int i = 0; i <= myNodesAll.Count - 1; i++)
            {
                k = i + 1;
                if (i == myNodesAll.Count - 1)
                {
                    k = 0;
                }

                //Add perimeter routes
                SubdivRoutesPerimeter = new Subdiv.SubdivRoute();
                SubdivRoutesPerimeter.ID = myRoutesAll.NewRouteID();
                SubdivRoutesPerimeter.fromSubdivNodeID = myNodesAll[i].ID;
                SubdivRoutesPerimeter.toSubdivNodeID = myNodesAll[k].ID;
                SubdivRoutesPerimeter.fromPosition = myNodesAll[i].Position;
                SubdivRoutesPerimeter.toPosition = myNodesAll[k].Position;
                SubdivRoutesPerimeter.isPerimeter = true;
                myRoutesAll.AddRoute(SubdivRoutesPerimeter);
            }
        }

        /// <summary>
        /// Does the floor have internal routes in it?
        /// </summary>
        /// <returns></returns>
        public bool SubdivInternalRoutesPresent()
        {
            for (int i = 0; i <= this.SubdivRoutesAll.Count - 1; i++)
            {
                if (!this.SubdivRoutesAll[i].isPerimeter)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get the height of the floor (max of subdivision data floor heights if present)
        /// </summary>
        /// <returns></returns>
        public float GetHeight()
        {
            float aHeight = this.Height;

            // A single subdivision is not treated as subdivided, so only the floor's own Height
            // counts. With more than one, the tallest subdivision height is used, but never less
            // than Height.
            if (this.Subdivs.Count > 1)
            {
                for (int i = 0; i <= this.Subdivs.Count - 1; i++)
                {
                    aHeight = Math.Max(aHeight, this.Subdivs[i].Data.Height);

                }
            }

            return aHeight;
        }

        /// <summary>
        /// Get the total number of parking spaces - take into account mixeduse and subdiv parking floors
        /// </summary>
        /// <param name="blockData"></param>
        /// <param name="defaults"></param>
        /// <returns></returns>
        public double GetTotalNumberOfParkingSpaces(BlockData blockData, DefaultsData defaults)
        {
            double numSpaces = 0;

            // Only a parking floor counts spaces. A non-parking floor returns 0 even when its
            // parts or subdivisions hold parking.
            if (this.isParking)
            {
                //Subdivs Check:
                if (this.Subdivs.Count > 1)
                {
                    for (int i = 0; i < this.Subdivs.Count; i++)
                    {
                        foreach (FloorData item in this.Subdivs[i].Data.mixedUseFloors)
                        {
                            numSpaces += item.GetTotalNumberOfParkingSpaces(blockData, defaults);
                        }
                    }
                }
                else
                {
                    //If not subdivided, but has mixed use floors:
                    if (this.mixedUseFloors.Count == 0)
                    {
                        numSpaces += GetCarParkSpaces(blockData, defaults);
                    }
                    else
                    {
                        foreach (FloorData item in this.mixedUseFloors)
                        {
                            numSpaces += item.GetTotalNumberOfParkingSpaces(blockData, defaults);
                        }
                    }
                }

            }

            return numSpaces;
        }

        /// <summary>
        /// Get the car park spaces for this floor (no subcalculation)
        /// </summary>
        /// <param name="blockData"></param>
        /// <param name="defaults"></param>
        /// <returns></returns>
        public double GetCarParkSpaces(BlockData blockData, DefaultsData defaults)
        {
            return GetCarParkSpaces(false, blockData, defaults);
        }

        /// <summary>
        /// Gets the car park spaces. Can ignore isParking if want to calculate for parking only floors regardless.
        /// </summary>
        /// <param name="isIgnoreUseType"></param>
        /// <param name="blockData"></param>
        /// <param name="defaults"></param>
        /// <returns></returns>
        public double GetCarParkSpaces(bool isIgnoreUseType, BlockData blockData, DefaultsData defaults)
        {
            if (isIgnoreUseType || this.isParking)
            {
                if (this.isParkingSpaceDefault)
                {
                    FloorData dfd;

                    // Open-space blocks use their own default. Any other block, or a null
                    // blockData, uses the default that matches this floor's use.
                    if (blockData != null && blockData.Type == BlockData.BlockTypes.OpenSpace)
                    {
                        dfd = defaults.DefaultFloorDataOpenSpace;
                    }
                    else
                    {
                        dfd = defaults.GetDefaultFloorUse(this);
                    }

                    // A missing default floor falls through to the final return and gives 0.
                    if (dfd != null)
                    {
                        if (dfd.isParkingSpaceNumberSet)
                        {
                            return dfd.ParkingSpaceNumber;
                        }
                        else
                        {
                            if (dfd.ParkingSpaceAverageArea > 0)
                            {
                                // Spaces are the NFA over the area per space. For example, 900
                                // over 18 gives 50. A non-positive area gives 0 to avoid dividing
                                // by it.
                                return NetFloorArea / dfd.ParkingSpaceAverageArea;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                }
                else
                {
                    if (this.isParkingSpaceNumberSet)
                    {
                        return this.ParkingSpaceNumber;
                    }
                    else
                    {
                        if (this.ParkingSpaceAverageArea > 0)
                        {
                            return NetFloorArea / this.ParkingSpaceAverageArea;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Get the number of school spaces by taking the floor calculation, or adding mixeduse floors if present
        /// </summary>
        /// <returns></returns>
        public double GetSchoolSpaces()
        {
            double numSchoolSpaces = 0.0;

            // Parts take the place of the floor's own values. When parts exist, this floor's
            // school settings are not counted.
            if (this.mixedUseFloors.Count > 0)
            {
                foreach (FloorData item in this.mixedUseFloors)
                {
                    numSchoolSpaces += item.GetSchoolSpaces();
                }
            }
            else
            {
                // Only a built-in D1 school counts. A custom land-use gives 0.
                if (!this.isCustomLandUse && this.Use == UseTypes.D1School)
                {
                    if (!this.isSchool)
                    {
                        numSchoolSpaces += this.SchoolOtherStudentNumber;
                    }
                    else
                    {
                        numSchoolSpaces += Math.Abs(this.SchoolToAge - this.SchoolFromAge) * this.SchoolGroupsPerYear * this.SchoolStudentsPerGroup;
                    }
                }
            }

            return numSchoolSpaces;
        }

        /// <summary>
        /// Get the number of General Practitioners for a health service.
        /// </summary>
        /// <returns></returns>
        public double GetNumberOfGPs()
        {
            double numDoctors = 0.0;

            if (this.mixedUseFloors.Count > 0)
            {
                foreach (FloorData item in this.mixedUseFloors)
                {
                    numDoctors += item.GetNumberOfGPs();
                }
            }
            else
            {
                // Only built-in D1 health floors count doctors, and only when the floor has no
                // mixed-use parts.
                if (!this.isCustomLandUse && this.Use == UseTypes.D1Health)
                {
                    numDoctors += this.HealthDoctors;
                }
            }

            return numDoctors;
        }

        /// <summary>
        /// Is the floor or mixed use floors occupied in a given time period?
        /// </summary>
        /// <param name="HoursSinceMidnight"></param>
        /// <param name="Defaults"></param>
        /// <param name="BlockType"></param>
        /// <returns></returns>
        public bool GetIsOccupied(double HoursSinceMidnight, DefaultsData Defaults, BlockData.BlockTypes BlockType)
        {
            FloorData DefaultFloorData;

            //If is 24 hour type of building, e.g. hotel, is definetely occupied
            if (this.is24Hour)
            {
                return true;
            }

            //Also, if is a mixed use floor, is occupied if any one of the mixed components is occupied
            if (this.mixedUseFloors.Count > 0)
            {
                foreach (FloorData item in this.mixedUseFloors)
                {
                    if (item.GetIsOccupied(HoursSinceMidnight, Defaults, BlockType) == true)
                    {
                        return true;
                    }
                }

                return false;
            }

            //Otherwise compare with opening hours
            double Opening1Hours = this.Opening1.Hour + this.Opening1.Minute / 60.0;
            double Opening2Hours = this.Opening2.Hour + this.Opening2.Minute / 60.0;
            double Closing1Hours = this.Closing1.Hour + this.Closing1.Minute / 60.0;
            double Closing2Hours = this.Closing2.Hour + this.Closing2.Minute / 60.0;

            //If activity is default, use defautls to get hours
            if (this.isActivityDefault)
            {
                //Get some default settings for this block use type:
                DefaultFloorData = null;
                // Terraced, open-space and other block types take their defaults from the block
                // type. All other types look up the default that matches this floor's use. The
                // result is dereferenced without a null check, so the defaults must supply an
                // entry for every case reached here.
                switch (BlockType)
                {
                    case BlockData.BlockTypes.PerimeterTerraced:
                    case BlockData.BlockTypes.OpenSpace:
                    case BlockData.BlockTypes.Detached:
                        DefaultFloorData = Defaults.GetDefaultBlockFloorUse(BlockType);
                        break;
                    default:
                        DefaultFloorData = Defaults.GetDefaultFloorUse(this);
                        break;
                }

                // A default that is marked 24-hour wins even when this floor's own opening times
                // say otherwise.
                if (DefaultFloorData.is24Hour)
                {
                    return true;
                }
                else
                {
                    //Get the default opening times:
                    Opening1Hours = DefaultFloorData.Opening1.Hour + DefaultFloorData.Opening1.Minute / 60.0;
                    Opening2Hours = DefaultFloorData.Opening2.Hour + DefaultFloorData.Opening2.Minute / 60.0;
                    Closing1Hours = DefaultFloorData.Closing1.Hour + DefaultFloorData.Closing1.Minute / 60.0;
                    Closing2Hours = DefaultFloorData.Closing2.Hour + DefaultFloorData.Closing2.Minute / 60.0;
                }
            }


            //See if is occupied based on these hours:

            //First Time:
            if (Closing1Hours > Opening1Hours) //If a1 > o1 - is a single time bound, e.g. 6 - 12
            {
                // The first window is read as a same-day span when closing is later than opening.
                // Otherwise it is read as an overnight span that wraps past midnight. For example,
                // opening 22:00 and closing 02:00 counts 23.0 and 1.5 as occupied but not 12.0.
                // Both ends are inclusive, so 22.0 and 2.0 also count.
                if (HoursSinceMidnight >= Opening1Hours && HoursSinceMidnight <= Closing1Hours)
                {
                    return true;
                }
            }
            else //If a2 < o2, is dual time bound, e.g. 4 && 6 - 12, 4 && 12-2 e.t.c. - for open during the night
            {
                // Overnight case: the floor is occupied from opening until midnight or from
                // midnight until closing, so the two tests are joined by OR. When opening equals
                // closing this branch is taken, and every hour of the day matches.
                if (HoursSinceMidnight >= Opening1Hours || HoursSinceMidnight <= Closing1Hours)
                {
                    return true;
                }
            }

            //Second Time:
            if (Closing2Hours > Opening2Hours) //If a1 > o1 - is a single time bound, e.g. 6 - 12
            {
                // The second window follows the same rules as the first. Either window matching is
                // enough, so the default 09:00-13:00 plus 13:00-17:00 covers 9.0 to 17.0 with no
                // gap at 13.0.
                if (HoursSinceMidnight >= Opening2Hours && HoursSinceMidnight <= Closing2Hours)
                {
                    return true;
                }
            }
            else //If a2 < o2, is dual time bound, e.g. 4 && 6 - 12, 4 && 12-2 e.t.c. - for open during the night
            {
                if (HoursSinceMidnight >= Opening2Hours || HoursSinceMidnight <= Closing2Hours)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the population details of this floor.
        /// </summary>
        /// <param name="Defaults"></param>
        /// <param name="ResPopulation">Residential population is returned as well.</param>
        /// <returns>Floor population.</returns>
        public double GetPopulation(DefaultsData Defaults, out double ResPopulation)
        {
            double aPopulation = 0;
            ResPopulation = 0;
            double population;

            // When subdivided, population comes only from the subdivisions' mixed-use parts. Each
            // part's total counts, and a part adds to the residential figure when it is
            // residential or a built-in live-work use.
            if (this.Subdivs.Count > 1)
            {
                for (int i = 0; i < this.Subdivs.Count; i++)
                {
                    foreach (FloorData item in this.Subdivs[i].Data.mixedUseFloors)
                    {
                        population = item.GetPopulation(Defaults, out _);
                        aPopulation += population;
                        if (item.isResidential || (!item.isCustomLandUse && item.Use == UseTypes.LiveWork))
                        {
                            ResPopulation += population;
                        }
                    }
                }
            }
            else
            {
                if (this.mixedUseFloors.Count > 0)
                {
                    foreach (FloorData item in this.mixedUseFloors)
                    {
                        population = item.GetPopulation(Defaults, out _);
                        aPopulation += population;
                        if (item.isResidential || (!item.isCustomLandUse && item.Use == UseTypes.LiveWork))
                        {
                            ResPopulation += population;
                        }
                    }
                }
                else
                {
                    // A fixed OccupancyNumber is used unless estimation is on.
                    if (this.isOccupancyEstimated == true)
                    {
                        population = GetEstimatedOccupancy(Defaults);
                    }
                    else
                    {
                        population = this.OccupancyNumber;
                    }
                    aPopulation += population;
                    // A whole-floor live-work use is tested without checking for a custom
                    // land-use, unlike the tests on the parts.
                    if (this.isResidential || this.Use == UseTypes.LiveWork)
                    {
                        ResPopulation += population;
                    }
                }
            }

            return aPopulation;
        }

        /// <summary>
        /// Returns the embodied CO2 for the given floor GFA and number of units.
        /// </summary>
        /// <param name="aGFA"></param>
        /// <param name="aNumberOfUnits"></param>
        /// <returns></returns>
        public double GetEmbodiedCO2(double aGFA, double aNumberOfUnits)
        {
            // Total gives the stored value as it is. PerUnit multiplies by the unit count, for
            // example 2.5 × 40 = 100. Anything else, including PerArea, multiplies by the given
            // GFA.
            if (this.ResourceEmbodiedCO2Type == EmbodiedCO2Type.Total)
            {
                return this.ResourceEmbodiedCO2;
            }

            if (this.ResourceEmbodiedCO2Type == EmbodiedCO2Type.PerUnit)
            {
                return this.ResourceEmbodiedCO2 * aNumberOfUnits;
            }

            return this.ResourceEmbodiedCO2 * aGFA;
        }

        /// <summary>
        /// Returns the embodied CO2 using this floor GFA and number of units.
        /// </summary>
        /// <returns></returns>
        public double GetEmbodiedCO2()
        {
            return this.GetEmbodiedCO2(this.GFA, this.NumberOfUnits);
        }


        /// <summary>
        /// Saves the FloorData to an XML stream
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="XMLName"></param>
        /// <param name="isMixedUseFloor"></param>
        public void Save(XmlTextWriter writer, String XMLName, Boolean isMixedUseFloor)
        {
            writer.WriteStartElement(XMLName);

            writer.WriteAttributeString("Name", Name);
            // Enum names, not display strings, are written. The String-to-type converters accept
            // either form, so both old and new spellings load.
            writer.WriteAttributeString("Use", Enum.GetName(typeof(UseTypes), Use));
            writer.WriteAttributeString("CustomLandUseID", this.CustomLandUseID.ToString());
            writer.WriteAttributeString("Height", Height.ToString());
            writer.WriteAttributeString("isCustomColour", this.isCustomColour.ToString());
            // The colour is stored as one signed ARGB integer, for example -1 for opaque white.
            // Load turns it back with Color.FromArgb.
            writer.WriteAttributeString("FloorColour", FloorColour.ToArgb().ToString());
            writer.WriteAttributeString("NetFloorArea", NetFloorArea.ToString());
            writer.WriteAttributeString("NetFloorAreaPercent", NetFloorAreaPercent.ToString());
            writer.WriteAttributeString("NumberOfUnits", NumberOfUnits.ToString());
            writer.WriteAttributeString("UnitFloorArea", UnitFloorArea.ToString());
            writer.WriteAttributeString("isNetFloorAreaLocked", isNetFloorAreaLocked.ToString());
            writer.WriteAttributeString("isNetFloorAreaPercentLocked", isNetFloorAreaPercentLocked.ToString());
            writer.WriteAttributeString("isNumberOfUnitsLocked", isNumberOfUnitsLocked.ToString());
            writer.WriteAttributeString("isUnitFloorAreaLocked", isUnitFloorAreaLocked.ToString());
            writer.WriteAttributeString("UnitDensity", UnitDensity.ToString());

            writer.WriteAttributeString("isActivityDefault", this.isActivityDefault.ToString());
            writer.WriteAttributeString("is24Hour", this.is24Hour.ToString());
            // DateTime.ToString and the plain number ToString calls write with the current
            // culture. Load parses with the current culture too, so a file reads back as written
            // only under a compatible culture.
            writer.WriteAttributeString("Opening1", Opening1.ToString());
            writer.WriteAttributeString("Closing1", Closing1.ToString());
            writer.WriteAttributeString("Opening2", Opening2.ToString());
            writer.WriteAttributeString("Closing2", Closing2.ToString());

            writer.WriteAttributeString("isOccupancyEstimated", isOccupancyEstimated.ToString());
            writer.WriteAttributeString("OccupancyNumber", OccupancyNumber.ToString());
            writer.WriteAttributeString("ConservationValue", Enum.GetName(typeof(ConservationValueTypes), ConservationValue));
            writer.WriteAttributeString("Notes", Notes.ToString());


            //Custom land uses:
            writer.WriteAttributeString("RetailType", Enum.GetName(typeof(RetailTypes), this.RetailType));
            writer.WriteAttributeString("BusinessType", Enum.GetName(typeof(BusinessTypes), this.BusinessType));
            writer.WriteAttributeString("ResidentialType", Enum.GetName(typeof(ResidentialTypes), this.ResidentialType));
            writer.WriteAttributeString("OtherD1Type", Enum.GetName(typeof(OtherD1Types), this.OtherD1Type));
            writer.WriteAttributeString("LeisureD2Type", Enum.GetName(typeof(LeisureD2Types), this.LeisureD2Type));
            writer.WriteAttributeString("OtherSuiGenerisType", Enum.GetName(typeof(OtherSuiGenerisTypes), this.OtherSuiGenerisType));


            //Residential and other:
            writer.WriteAttributeString("HabitableFraction", this.HabitableFraction.ToString());
            writer.WriteAttributeString("HabitableNumber", this.HabitableNumber.ToString());
            writer.WriteAttributeString("HabitableSize", this.HabitableSize.ToString());

            writer.WriteAttributeString("HealthDoctors", this.HealthDoctors.ToString());
            writer.WriteAttributeString("HealthDentists", this.HealthDentists.ToString());
            writer.WriteAttributeString("HealthNumberOfBeds", this.HealthNumberOfBeds.ToString());
            writer.WriteAttributeString("isHealthEmergencyDepartment", this.isHealthEmergencyDepartment.ToString());

            writer.WriteAttributeString("isSchool", this.isSchool.ToString());
            writer.WriteAttributeString("SchoolFromAge", this.SchoolFromAge.ToString());
            writer.WriteAttributeString("SchoolToAge", this.SchoolToAge.ToString());
            writer.WriteAttributeString("SchoolGroupsPerYear", this.SchoolGroupsPerYear.ToString());
            writer.WriteAttributeString("SchoolStudentsPerGroup", this.SchoolStudentsPerGroup.ToString());
            writer.WriteAttributeString("SchoolOtherStudentNumber", this.SchoolOtherStudentNumber.ToString());

            writer.WriteAttributeString("LiveWorkEmploymentFraction", this.LiveWorkEmploymentFraction.ToString());
            writer.WriteAttributeString("LiveWorkEmploymentArea", this.LiveWorkEmploymentArea.ToString());
            writer.WriteAttributeString("LiveWorkResidentialArea", this.LiveWorkResidentialArea.ToString());
            writer.WriteAttributeString("isLiveWorkEmploymentAreaLocked", this.isLiveWorkEmploymentAreaLocked.ToString());
            writer.WriteAttributeString("isLiveWorkResidentialAreaLocked", this.isLiveWorkResidentialAreaLocked.ToString());

            writer.WriteAttributeString("isParkingSpaceNumberSet", this.isParkingSpaceNumberSet.ToString());
            writer.WriteAttributeString("ParkingSpaceAverageArea", this.ParkingSpaceAverageArea.ToString());
            writer.WriteAttributeString("ParkingSpaceNumber", this.ParkingSpaceNumber.ToString());
            writer.WriteAttributeString("isParkingSpaceDefault", this.isParkingSpaceDefault.ToString());

            writer.WriteAttributeString("MixedBlockPercentage", MixedBlockPercentage.ToString());
            writer.WriteAttributeString("MixedBlockAreaAbsolute", MixedBlockAreaAbsolute.ToString());
            writer.WriteAttributeString("MixedBlockFloorAreaRatio", MixedBlockFloorAreaRatio.ToString());
            writer.WriteAttributeString("MixedBlockPlotRatio", MixedBlockPlotRatio.ToString());
            writer.WriteAttributeString("MixedBlockNumberOfStoreys", MixedBlockNumberOfStoreys.ToString());
            writer.WriteAttributeString("MixedBlockGFA", MixedBlockGFA.ToString());
            writer.WriteAttributeString("isMixedBlockAreaLocked", isMixedBlockAreaLocked.ToString());
            writer.WriteAttributeString("isMixedBlockGFALocked", isMixedBlockGFALocked.ToString());
            writer.WriteAttributeString("isDefaultMixedBlockAreaAbsolute", isDefaultMixedBlockAreaAbsolute.ToString());
            writer.WriteAttributeString("isDefaultMixedBlockGFA", isDefaultMixedBlockGFA.ToString());
            writer.WriteAttributeString("MixedFloorGFAFraction", mixedFloorGFAFraction.ToString());
            writer.WriteAttributeString("IsMixedFloorGFAAbsoluteLocked", isMixedFloorGFAAbsoluteLocked.ToString());
            writer.WriteAttributeString("IsDefaultMixedFloorGFAAbsolute", isDefaultMixedFloorGFAAbsolute.ToString());

            writer.WriteAttributeString("isDefaultNFAAbsolute", isDefaultNFAAbsolute.ToString());
            writer.WriteAttributeString("isDefaultNumberOfUnits", isDefaultNumberOfUnits.ToString());
            writer.WriteAttributeString("isDefaultUnitFloorArea", isDefaultUnitFloorArea.ToString());
            writer.WriteAttributeString("isDefaultHabitableRoomsNumber", isDefaultHabitableRoomsNumber.ToString());
            writer.WriteAttributeString("isDefaultHabitableRoomsSize", isDefaultHabitableRoomsSize.ToString());
            writer.WriteAttributeString("isDefaultLiveWorkResPercent", this.isDefaultLiveWorkResPercent.ToString());
            writer.WriteAttributeString("isDefaultLiveWorkResAbsolute", this.isDefaultLiveWorkResAbsolute.ToString());
            writer.WriteAttributeString("isDefaultLiveWorkEmpPercent", this.isDefaultLiveWorkEmpPercent.ToString());
            writer.WriteAttributeString("isDefaultLiveWorkEmpAbsolute", this.isDefaultLiveWorkEmpAbsolute.ToString());

            writer.WriteAttributeString("isResourceUseDefault", this.isResourceUseDefault.ToString());
            writer.WriteAttributeString("ResourceEmbodiedCO2", this.ResourceEmbodiedCO2.ToString());
            writer.WriteAttributeString("ResourceEmbodiedCO2Type", Enum.GetName(typeof(EmbodiedCO2Type), this.ResourceEmbodiedCO2Type));
            writer.WriteAttributeString("ResourceUseType", Enum.GetName(typeof(ResourceUseData.ResourceUseDataType), this.ResourceUseType));
            writer.WriteAttributeString("ResourceUseDuration", this.ResourceUseDuration.ToString());

            this.Movement.Save(writer);

            CostsValues.Save(writer);
            this.DefaultCostsValues.Save(writer, "DefaultCostsValues");

            this.ResourceTotal.Save(writer);
            this.ResourcePerPerson.Save(writer);
            this.ResourcePerArea.Save(writer);
            this.ResourcePerUnit.Save(writer);

            if (!isMixedUseFloor)
            {
                // Mixed-use floors are written only for a top-level floor, and with the flag set
                // to true. A floor saved as a mixed-use part therefore never writes a nested
                // mixed-use list. Load mirrors this through its own isMixedUseFloor flag.
                this.mixedUseFloors.Save(writer, "MixedUseFloors", "MixedUseFloor", true);
            }

            //Subdivs:
            this.SubdivNodesAll.Save(writer);
            this.SubdivRoutesAll.Save(writer);
            this.Subdivs.Save(writer);

            //CUSTOM DATA:
            this.EnvironmentalRating.Save(writer, "CustomData.EnvironmentalRating");
            this.Ownership.Save(writer, "CustomData.Ownership");
            this.CustomVariables.Save(writer);

            //PLUGINS:
            writer.WriteStartElement("PluginVariables");
            for (int i = 0; i < this.PluginVariables.Count; i++)
            {
                this.PluginVariables[i].Save(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Load the floor data from an XML stream
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="isMixedUseFloor"></param>
        public void Load(XmlReader reader, Boolean isMixedUseFloor)
        {
            // Attributes that are parsed directly must be present. A missing one gives a null
            // string, and the Parse call throws. Attributes inside try blocks, or read through the
            // XML.Load helpers, fall back to defaults when absent.
            Name = reader["Name"];
            Use = StringToUseType(reader["Use"]);
            // An absent or unreadable custom land-use ID falls back to -1, which the land-use
            // properties treat as a built-in use.
            try
            {
                this.CustomLandUseID = long.Parse(reader["CustomLandUseID"]);
            }
            catch
            {
                this.CustomLandUseID = -1;
            }
            Height = float.Parse(reader["Height"]);
            this.isCustomColour = Boolean.Parse(reader["isCustomColour"]);

            FloorColour = System.Drawing.Color.FromArgb(Int32.Parse(reader["FloorColour"])); ;

            //New floor coverage stuff...
            NetFloorArea = double.Parse(reader["NetFloorArea"]);
            NetFloorAreaPercent = double.Parse(reader["NetFloorAreaPercent"]);
            NumberOfUnits = double.Parse(reader["NumberOfUnits"]);
            UnitFloorArea = double.Parse(reader["UnitFloorArea"]);
            isNetFloorAreaLocked = bool.Parse(reader["isNetFloorAreaLocked"]);
            isNetFloorAreaPercentLocked = bool.Parse(reader["isNetFloorAreaPercentLocked"]);
            isNumberOfUnitsLocked = bool.Parse(reader["isNumberOfUnitsLocked"]);
            isUnitFloorAreaLocked = bool.Parse(reader["isUnitFloorAreaLocked"]);
            try
            {
                UnitDensity = double.Parse(reader["UnitDensity"]);
            }
            catch
            {
                UnitDensity = 0;
            }

            try
            {
                this.isActivityDefault = bool.Parse(reader["isActivityDefault"]);
            }
            catch
            {
                this.isActivityDefault = true;
            }

            this.is24Hour = bool.Parse(reader["is24Hour"]);

            Opening1 = DateTime.Parse(reader["Opening1"]);
            Closing1 = DateTime.Parse(reader["Closing1"]);
            Opening2 = DateTime.Parse(reader["Opening2"]);
            Closing2 = DateTime.Parse(reader["Closing2"]);

            isOccupancyEstimated = bool.Parse(reader["isOccupancyEstimated"]);
            OccupancyNumber = double.Parse(reader["OccupancyNumber"]);
            ConservationValue = StringToConservationValueType(reader["ConservationValue"]);
            Notes = reader["Notes"];



            this.RetailType = StringToRetailType(reader["RetailType"]);
            this.BusinessType = StringToBusinessType(reader["BusinessType"]);
            this.ResidentialType = StringToResidentialType(reader["ResidentialType"]);
            this.OtherD1Type = StringToOtherD1Type(reader["OtherD1Type"]);
            this.LeisureD2Type = StringToLeisureD2Type(reader["LeisureD2Type"]);
            this.OtherSuiGenerisType = StringToOtherSuiGenerisType(reader["OtherSuiGenerisType"]);

            this.HabitableFraction = double.Parse(reader["HabitableFraction"]);
            this.HabitableNumber = double.Parse(reader["HabitableNumber"]);
            this.HabitableSize = double.Parse(reader["HabitableSize"]);

            this.HealthDoctors = double.Parse(reader["HealthDoctors"]);
            this.HealthDentists = double.Parse(reader["HealthDentists"]);
            this.HealthNumberOfBeds = double.Parse(reader["HealthNumberOfBeds"]);
            this.isHealthEmergencyDepartment = Boolean.Parse(reader["isHealthEmergencyDepartment"]);

            this.isSchool = Boolean.Parse(reader["isSchool"]);
            this.SchoolFromAge = double.Parse(reader["SchoolFromAge"]);
            this.SchoolToAge = double.Parse(reader["SchoolToAge"]);
            this.SchoolGroupsPerYear = double.Parse(reader["SchoolGroupsPerYear"]);
            this.SchoolStudentsPerGroup = double.Parse(reader["SchoolStudentsPerGroup"]);
            this.SchoolOtherStudentNumber = double.Parse(reader["SchoolOtherStudentNumber"]);

            this.LiveWorkEmploymentFraction = double.Parse(reader["LiveWorkEmploymentFraction"]);
            this.LiveWorkEmploymentArea = double.Parse(reader["LiveWorkEmploymentArea"]);
            this.LiveWorkResidentialArea = double.Parse(reader["LiveWorkResidentialArea"]);
            this.isLiveWorkEmploymentAreaLocked = Boolean.Parse(reader["isLiveWorkEmploymentAreaLocked"]);
            this.isLiveWorkResidentialAreaLocked = Boolean.Parse(reader["isLiveWorkResidentialAreaLocked"]);

            this.isParkingSpaceNumberSet = Boolean.Parse(reader["isParkingSpaceNumberSet"]);
            this.ParkingSpaceAverageArea = double.Parse(reader["ParkingSpaceAverageArea"]);
            this.ParkingSpaceNumber = double.Parse(reader["ParkingSpaceNumber"]);

            try
            {
                this.isParkingSpaceDefault = Boolean.Parse(reader["isParkingSpaceDefault"]);
            }
            catch
            {
                // A missing isParkingSpaceDefault loads as false, while the field's own initial
                // value is true. Floors read from files without this attribute therefore use their
                // own parking settings.
                this.isParkingSpaceDefault = false;
            }


            // These six values are read as a group. If any one fails, all six go back to their
            // defaults, including any that had already parsed.
            try
            {
                MixedBlockPercentage = double.Parse(reader["MixedBlockPercentage"]);
                MixedBlockAreaAbsolute = double.Parse(reader["MixedBlockAreaAbsolute"]);
                MixedBlockFloorAreaRatio = double.Parse(reader["MixedBlockFloorAreaRatio"]);
                MixedBlockGFA = double.Parse(reader["MixedBlockGFA"]);
                isMixedBlockAreaLocked = bool.Parse(reader["isMixedBlockAreaLocked"]);
                isMixedBlockGFALocked = bool.Parse(reader["isMixedBlockGFALocked"]);
            }
            catch
            {
                MixedBlockPercentage = 0;
                MixedBlockAreaAbsolute = 0;
                MixedBlockFloorAreaRatio = 1.0;
                MixedBlockGFA = 0;
                isMixedBlockAreaLocked = false;
                isMixedBlockGFALocked = false;
            }

            try
            {
                isDefaultMixedBlockAreaAbsolute = bool.Parse(reader["isDefaultMixedBlockAreaAbsolute"]);
                isDefaultMixedBlockGFA = bool.Parse(reader["isDefaultMixedBlockGFA"]);
            }
            catch
            {
                isDefaultMixedBlockAreaAbsolute = false;
                isDefaultMixedBlockGFA = false;
            }


            //MIXED BLOCK-FLOOR GFA:
            try
            {
                mixedFloorGFAFraction = double.Parse(reader["MixedFloorGFAFraction"]);
                isMixedFloorGFAAbsoluteLocked = bool.Parse(reader["IsMixedFloorGFAAbsoluteLocked"]);
                isDefaultMixedFloorGFAAbsolute = bool.Parse(reader["IsDefaultMixedFloorGFAAbsolute"]);
            }
            catch
            {
                mixedFloorGFAFraction = 1;
                isMixedFloorGFAAbsoluteLocked = false;
                isDefaultMixedFloorGFAAbsolute = false;
            }


            // XML.LoadDouble falls back to the given default when the attribute is absent. Here
            // that default is 1.
            this.MixedBlockPlotRatio = XML.LoadDouble("MixedBlockPlotRatio", 1, reader);
            // The default storey count is the floor area ratio loaded above, so that read must
            // stay ahead of this one.
            this.MixedBlockNumberOfStoreys = XML.LoadDouble("MixedBlockNumberOfStoreys", this.MixedBlockFloorAreaRatio, reader);

            this.isDefaultNFAAbsolute = XML.LoadBool("isDefaultNFAAbsolute", false, reader);
            // A missing isDefaultNumberOfUnits loads as true, while a new FloorData starts at
            // false. The same mismatch applies to isDefaultUnitFloorArea, which loads as false but
            // starts as true.
            this.isDefaultNumberOfUnits = XML.LoadBool("isDefaultNumberOfUnits", true, reader);
            this.isDefaultUnitFloorArea = XML.LoadBool("isDefaultUnitFloorArea", false, reader);
            this.isDefaultHabitableRoomsNumber = XML.LoadBool("isDefaultHabitableRoomsNumber", true, reader);
            this.isDefaultHabitableRoomsSize = XML.LoadBool("isDefaultHabitableRoomsSize", false, reader);
            this.isDefaultLiveWorkResPercent = XML.LoadBool("isDefaultLiveWorkResPercent", true, reader);
            this.isDefaultLiveWorkResAbsolute = XML.LoadBool("isDefaultLiveWorkResAbsolute", false, reader);
            this.isDefaultLiveWorkEmpPercent = XML.LoadBool("isDefaultLiveWorkEmpPercent", false, reader);
            this.isDefaultLiveWorkEmpAbsolute = XML.LoadBool("isDefaultLiveWorkEmpAbsolute", false, reader);


            this.isResourceUseDefault = XML.LoadBool("isResourceUseDefault", true, reader);
            // ResourceEmbodiedCO2 and ResourceUseDuration have no fallback, so they must be
            // present in the file.
            this.ResourceEmbodiedCO2 = double.Parse(reader["ResourceEmbodiedCO2"]);
            this.ResourceEmbodiedCO2Type = StringToEmbodiedCO2Type(reader["ResourceEmbodiedCO2Type"]);

            this.ResourceUseType = ResourceUseData.StringToResourceUseDataType(reader["ResourceUseType"]);
            this.ResourceUseDuration = int.Parse(reader["ResourceUseDuration"]);

            // Movement reads from the same element before the subtree walk. The subtree reader
            // below starts at this floor's own element and stops at its end tag.
            this.Movement.Load(reader);

            //Read custom data
            XmlReader subReader = reader.ReadSubtree();
            while (subReader.Read())
            {
                if (subReader.NodeType == XmlNodeType.Element)
                {
                    switch (subReader.Name)
                    {
                        case "CostValueItemCollectionData":
                            this.CostsValues.Load(subReader);
                            break;
                        case "DefaultCostsValues":
                            this.DefaultCostsValues.Load(subReader);
                            break;
                        case "ResourceUseData":
                            // Each stored resource block replaces the whole object in the slot
                            // given by its loaded Type. Any reference to the previous
                            // ResourceTotal, ResourcePerPerson and so on is therefore no longer
                            // the floor's data. A type that matches no case goes into
                            // ResourceTotal.
                            ResourceUseData aResourceUseData = new ResourceUseData(ResourceUseData.ResourceUseDataType.Total);
                            aResourceUseData.Load(subReader);

                            switch (aResourceUseData.Type)
                            {
                                case ResourceUseData.ResourceUseDataType.PerArea:
                                    this.ResourcePerArea = aResourceUseData;
                                    break;

                                case ResourceUseData.ResourceUseDataType.PerPerson:
                                    this.ResourcePerPerson = aResourceUseData;
                                    break;

                                case ResourceUseData.ResourceUseDataType.PerUnit:
                                    this.ResourcePerUnit = aResourceUseData;
                                    break;

                                default:
                                    this.ResourceTotal = aResourceUseData;
                                    break;
                            }
                            break;
                        case "SubdivNodeCollection":
                            this.SubdivNodesAll.Load(subReader);
                            break;
                        case "SubdivRouteCollection":
                            this.SubdivRoutesAll.Load(subReader);
                            break;
                        case "SubdivCollectionData":
                            // The subdivisions are linked against the nodes already loaded, which
                            // is why Save writes nodes first.
                            this.Subdivs.Load(subReader, this.SubdivNodesAll);
                            break;

                        case "CustomData.EnvironmentalRating":
                            this.EnvironmentalRating.Load(subReader);
                            break;
                        case "CustomData.Ownership":
                            this.Ownership.Load(subReader);
                            break;
                        case "CustomVariableDataCollection":
                            this.CustomVariables.Load(subReader);
                            break;

                        //PLUGINS
                        case "TorraVia.PluginData":
                            //Cehck lengths of data storeage:
                            if (PluginManager.PluginManagerInstance.Instance.PluginNames.Contains(subReader["PluginType"]))
                            {
                                for (int i = 0; i < PluginManager.PluginManagerInstance.Instance.PluginNames.Count; i++)
                                {
                                    if (PluginManager.PluginManagerInstance.Instance.PluginNames[i] == subReader["PluginType"])
                                    {
                                        if (i < this.PluginVariables.Count)
                                        {
                                            this.PluginVariables[i].Load(subReader);
                                        }
                                        break;
                                    }
                                }
                            }
                            break;


                        case "MixedUseFloors":
                            // A floor loaded as a mixed-use part ignores any nested MixedUseFloors
                            // element.
                            if (!isMixedUseFloor)
                            {
                                this.mixedUseFloors.Load(subReader, "MixedUseFloor", true);
                            }

                            break;
                    }
                }
            }
        }

    }
}
