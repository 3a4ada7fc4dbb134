/*
 * Holds the settings for one strip of a route's cross-section (its kind, size, travel direction,
 * costs, street trees, parking layout and colour) and moves them to and from XML attributes. Save
 * writes every setting as an attribute of a single element, turning each enum into a fixed display
 * string through the ...TypeToString helpers. Load reads the same attributes by name from a reader
 * already placed on that element, maps strings back with the matching ...StringToType scanners,
 * and falls back to a default for each attribute that is missing or fails to parse. Copy works
 * field by field, while Equal skips the trees, parking and travel-direction settings that do not
 * apply to the section's kind. The parking helpers derive cars per metre and minimum strip width
 * from the parking layout, grouping and doubling.
 */
using System;
using System.Xml;
using TorraVia.DataStructures.RouteObjects;
using System.Drawing;

namespace TorraVia.DataStructures.Routes
{
    /// <summary>
    /// Part of a route, contains all needed information for the section
    /// </summary>
    public class RouteSectionData
    {
        /// <summary>
        /// Kind of strip; the numeric values are not what gets stored, because Save writes the
        /// strings from RouteSectionTypeToString instead.
        /// </summary>
        public enum RouteSectionType
        {
            Pavement = 0,
            Carriageway = 1,
            Reservation = 2,
            Shared = 3,
            BusLane = 4,
            CycleLane = 5,
            Parking = 6
        }

        /// <summary>
        /// Carriageway is also what RouteSectionStringToType returns for an unknown string, so a
        /// new object and a section loaded with an unreadable Type end up the same.
        /// </summary>
        public RouteSectionType Type = RouteSectionType.Carriageway;
        public float Width;
        public float Height;
        public TravelDirectionType TravelDirection;
        public float CycleParkingSpaces;

        //Cost specific
        public string CostType = "Default";
        /// <summary>
        /// With the PerLength flag false the construction figure is a flat amount for the section;
        /// maintenance starts per length.
        /// </summary>
        public float CostConstruction = 0;
        public bool CostConstructionPerLength = false;
        public float CostMaintenance = 0;
        public bool CostMaintenancePerLength = true;

        //Trees Specific
        public bool TreesEnabled;
        public float TreesOffset = 0;
        public float TreesSpacing = 15;
        public float TreesHeight = 10;
        public float TreesCanopyWidth = 5;
        /// <summary>
        /// Colour fields are saved as a signed ARGB integer via ToArgb and restored with
        /// Color.FromArgb(int).
        /// </summary>
        public Color TreesCanopyColor = Color.FromArgb(128, 255, 128);
        public float TreesTrunkHeight = 3.5f;
        public float TreesTrunkWidth = .8f;
        public Color TreesTrunkColor = Color.BurlyWood;
        public string TreesType = "";

        //Parking specifc
        public ParkingConfigurationType ParkingConfiguration;
            /// <summary>
            /// Layout of parking spaces; GetParkingDensityForParkingType and GetMinParkingWidth
            /// give each value its density and width, and a value outside this list gets 0 from
            /// both.
            /// </summary>
            public enum ParkingConfigurationType
            {
                Parallel = 0,
                Degree30 = 1,
                Degree45 = 2,
                Degree60 = 3,
                Degree90 = 4
            }
        /// <summary>
        /// Grouping puts a gap of ParkingGroupGap after every ParkingGroupSize spaces;
        /// GetParkingDensity ignores grouping when the size is 0 or less.
        /// </summary>
        public bool ParkingGroupEnabled;
        public int ParkingGroupSize;
        public float ParkingGroupGap;
        /// <summary>
        /// Doubling multiplies the density by 2 and selects the wider table in GetMinParkingWidth.
        /// </summary>
        public bool ParkingDoubled;
        public ParkingDirectionType ParkingDirection;
            public enum ParkingDirectionType
            {
                Auto = 0,
                ForwardDiagonal = 1,
                BackwardDiagonal = 2
            }

        //Appearance(Color) Specific
        public bool AppearanceDefault = true;
        /// <summary>
        /// Equal compares this colour by ARGB value, whether or not AppearanceDefault is set.
        /// </summary>
        public Color AppearanceColor = Color.White;
        public string AppearanceShading = "Solid";

        //Default section (self-config)
        public RouteSectionData()
        {
        }
        //Empty default with type
        public RouteSectionData(RouteSectionType aType)
        {
            // Only the kind is set; every other field keeps its initial value.
            Type = aType;
        }

        //Visual studio expansion properties
        public bool isExpanded = true;
        /// <summary>
        /// Panel expansion flags for an editor; Copy carries them across, but Save and Equal ignore
        /// them.
        /// </summary>
        public bool isExpandedCost = false;
        public bool isExpandedTrees = false;
        public bool isExpandedParking = false;
        public bool isExpandedAppearance = false;

        /// <summary>
        /// Used to indicate the unique ID of a section within a route.  Should be unique among all routes and instances of routes
        /// </summary>
        public long ID = -1;

        /// <summary>
        /// Copy a section
        /// </summary>
        public static void Copy(RouteSectionData fromSection, RouteSectionData toSection)
        {
            // The ID is copied too, so afterwards both objects report the same ID.
            toSection.ID = fromSection.ID;
            toSection.Type = fromSection.Type;
            toSection.Width = fromSection.Width;
            toSection.Height = fromSection.Height;
            toSection.TravelDirection = fromSection.TravelDirection;
            toSection.CycleParkingSpaces = fromSection.CycleParkingSpaces;

            // A plain reference copy is enough for the string fields, because .NET strings are
            // immutable.
            toSection.CostType = fromSection.CostType;
            toSection.CostConstruction = fromSection.CostConstruction;
            toSection.CostConstructionPerLength = fromSection.CostConstructionPerLength;
            toSection.CostMaintenance = fromSection.CostMaintenance;
            toSection.CostMaintenancePerLength = fromSection.CostMaintenancePerLength;

            toSection.TreesEnabled = fromSection.TreesEnabled;
            toSection.TreesSpacing = fromSection.TreesSpacing;
            toSection.TreesOffset = fromSection.TreesOffset;
            toSection.TreesHeight = fromSection.TreesHeight;
            toSection.TreesCanopyWidth = fromSection.TreesCanopyWidth;
            toSection.TreesCanopyColor = fromSection.TreesCanopyColor;
            toSection.TreesTrunkHeight = fromSection.TreesTrunkHeight;
            toSection.TreesTrunkWidth = fromSection.TreesTrunkWidth;
            toSection.TreesTrunkColor = fromSection.TreesTrunkColor;
            toSection.TreesType = fromSection.TreesType;

            toSection.ParkingConfiguration = fromSection.ParkingConfiguration;
            toSection.ParkingGroupEnabled = fromSection.ParkingGroupEnabled;
            toSection.ParkingGroupSize = fromSection.ParkingGroupSize;
            toSection.ParkingGroupGap = fromSection.ParkingGroupGap;
            toSection.ParkingDoubled = fromSection.ParkingDoubled;
            toSection.ParkingDirection = fromSection.ParkingDirection;

            toSection.AppearanceDefault = fromSection.AppearanceDefault;
            toSection.AppearanceColor = fromSection.AppearanceColor;
            toSection.AppearanceShading = fromSection.AppearanceShading;

            toSection.isExpanded = fromSection.isExpanded;
            toSection.isExpandedCost = fromSection.isExpandedCost;
            toSection.isExpandedTrees = fromSection.isExpandedTrees;
            toSection.isExpandedParking = fromSection.isExpandedParking;
            toSection.isExpandedAppearance = fromSection.isExpandedAppearance;
        }

        /// <summary>
        /// Takes the look of a TreeData but leaves TreesEnabled, TreesOffset and TreesSpacing
        /// alone, so where trees stand along the section is kept.
        /// </summary>
        public void CopyTreeProperties(TreeData aTree)
        {
            TreesHeight = aTree.Height;
            TreesCanopyWidth = aTree.Width;
            TreesCanopyColor = aTree.Color;
            TreesTrunkHeight = aTree.TrunkHeight;
            TreesTrunkWidth = aTree.TrunkWidth;
            TreesTrunkColor = aTree.TrunkColor;
            TreesType = aTree.Type;
        }

        /// <summary>
        /// Returns the cars/lineal meter for a setback to a parking configuration
        /// </summary>
        public static double GetParkingDensityForParkingType(ParkingConfigurationType aType)
        {
            // The results are cars per metre of section length for one row of spaces; Parallel and
            // Degree30 both give 0.2.
            if (aType == ParkingConfigurationType.Parallel)
                return 0.2;
            else if (aType == ParkingConfigurationType.Degree90)
                return 2.0 / 5.0;
            else if (aType == ParkingConfigurationType.Degree60)
                return 0.3464101615195509;
            else if (aType == ParkingConfigurationType.Degree45)
                return 0.282842712477238;
            else if (aType == ParkingConfigurationType.Degree30)
                return 0.2;

            // Reached only by an enum value outside the defined list.
            return 0;
        }

        public double GetParkingDensity()
        {
            // Any non-parking section holds no cars, whatever its parking fields say.
            if (Type != RouteSectionType.Parking)
                return 0;

            //Base parking density off of physical parking configuration.
            double ret = GetParkingDensityForParkingType(ParkingConfiguration);
            
            //Account for fences
            if (ParkingGroupEnabled && ParkingGroupSize > 0)
            {
                // Each group needs size/density metres of spaces plus one gap. Example: Parallel
                // at 0.2 with groups of 5 and a 2 m gap takes 5/0.2 + 2 = 27 m per group, so
                // density = 5/27 ≈ 0.185, and ParkingDoubled makes it ≈ 0.370.
                ret = (ParkingGroupSize)/((double)ParkingGroupSize / ret + ParkingGroupGap);
            }
            //Account for doubling
            if (ParkingDoubled)
                return 2 * ret;
            else
                return ret;
        }

        public double GetMinParkingWidth()
        {
            if (Type != RouteSectionType.Parking)
                return 0;

            // Non-parking sections return 0 above; a parking section passes its own layout and
            // doubling to the table overload.
            return GetMinParkingWidth(ParkingConfiguration, ParkingDoubled);
        }

        public double GetMinParkingWidth(ParkingConfigurationType aType, bool isDouble)
        {
            // This overload reads only its arguments, not the object's fields, so it can be asked
            // about any layout.
            if (isDouble)
            {
                if (aType == ParkingConfigurationType.Parallel)
                    return 4; 
                else if (aType == ParkingConfigurationType.Degree90)
                    return 10; 
                else if (aType == ParkingConfigurationType.Degree60)
                    return 10;
                else if (aType == ParkingConfigurationType.Degree45)
                    return 8.838834764832;
                else if (aType == ParkingConfigurationType.Degree30)
                    return 7.21687836487;
            }
            else
            {
                if (aType == ParkingConfigurationType.Parallel)
                    return 2; 
                else if (aType == ParkingConfigurationType.Degree90)
                    return 5; 
                else if (aType == ParkingConfigurationType.Degree60)
                    return 5.580127019;
                else if (aType == ParkingConfigurationType.Degree45)
                    return 5.30330085;
                else if (aType == ParkingConfigurationType.Degree30)
                    return 4.6650635;
            }
            // Reached only by an enum value outside the defined list.
            return 0;
        }

        /// <summary>
        /// Main save method, called when an entire route is being saved
        /// </summary>
        /// <param name="writer"></param>
        public void Save(XmlTextWriter writer)
        {
            // RouteTypesDatabase recognises section elements by this exact name when loading, so a
            // section saved under another name is not read back there.
            Save(writer, "RouteSectionData");
        }
        /// <summary>
        /// Save operation for individual route section
        /// </summary>
        /// <param name="writer"></param>
        public void Save(XmlTextWriter writer, string NodeTitle)
        {
            // Everything goes into attributes of one element with no children; Load reads the same
            // attribute names, so renaming one here requires the same change in Load.
            writer.WriteStartElement(NodeTitle);
            // float.ToString and long.ToString follow the thread's current culture, and Load
            // parses with it too, so saving and loading must run under the same culture or decimal
            // values fall back to their defaults.
            writer.WriteAttributeString("ID", ID.ToString());
            // The display string is what is stored, e.g. Carriageway is written as "Vehicle Lane";
            // changing a string in RouteSectionTypeToString makes older files load as Carriageway.
            writer.WriteAttributeString("Type", RouteSectionTypeToString(Type));
            writer.WriteAttributeString("Width", Width.ToString());
            writer.WriteAttributeString("Height", Height.ToString());
            writer.WriteAttributeString("TreesEnabled", TreesEnabled.ToString());
            writer.WriteAttributeString("TreesOffset", TreesOffset.ToString());
            writer.WriteAttributeString("TreesSpacing", TreesSpacing.ToString());
            writer.WriteAttributeString("TreesHeight", TreesHeight.ToString());
            writer.WriteAttributeString("TreesCanopyWidth", TreesCanopyWidth.ToString());
            // Colours are written as the signed ARGB integer, so a named colour such as BurlyWood
            // is stored only as its numeric value.
            writer.WriteAttributeString("TreesCanopyColor", TreesCanopyColor.ToArgb().ToString());
            writer.WriteAttributeString("TreesTrunkHeight", TreesTrunkHeight.ToString());
            writer.WriteAttributeString("TreesTrunkWidth", TreesTrunkWidth.ToString());
            writer.WriteAttributeString("TreesTrunkColor", TreesTrunkColor.ToArgb().ToString());
            // TreesType is written as it stands; a null value here would be passed straight to the
            // writer.
            writer.WriteAttributeString("TreesType", TreesType);
            writer.WriteAttributeString("TravelDirection", TravelDirectionTypeToString(TravelDirection));
            writer.WriteAttributeString("CycleParkingSpaces", CycleParkingSpaces.ToString());

            writer.WriteAttributeString("CostType", CostType.ToString());
            writer.WriteAttributeString("CostConstruction", CostConstruction.ToString());
            writer.WriteAttributeString("CostConstructionPerLength", CostConstructionPerLength.ToString());
            writer.WriteAttributeString("CostMaintenance", CostMaintenance.ToString());
            writer.WriteAttributeString("CostMaintenancePerLength", CostMaintenancePerLength.ToString());

            writer.WriteAttributeString("ParkingConfiguration", ParkingConfigurationTypeToString(ParkingConfiguration));
            writer.WriteAttributeString("ParkingGroupEnabled", ParkingGroupEnabled.ToString());
            writer.WriteAttributeString("ParkingGroupSize", ParkingGroupSize.ToString());
            writer.WriteAttributeString("ParkingGroupGap", ParkingGroupGap.ToString());
            writer.WriteAttributeString("ParkingDoubled", ParkingDoubled.ToString());
            writer.WriteAttributeString("ParkingDirection", ParkingDirectionTypeToString(ParkingDirection));

            writer.WriteAttributeString("AppearanceDefault", AppearanceDefault.ToString());
            writer.WriteAttributeString("AppearanceColor", AppearanceColor.ToArgb().ToString());
            writer.WriteAttributeString("AppearanceShading", AppearanceShading);
            
            writer.WriteEndElement();
        }

        /// <summary>
        /// Main load method, called when reading from a file or database.  Should be called from a method which ensures that the reader is pointing
        /// to the correct node
        /// </summary>
        /// <param name="reader"></param>
        public void Load(XmlReader reader)
        {
            // Reading a missing attribute gives null, and Int64.Parse(null) throws, so a missing
            // or bad ID becomes -1.
            try { ID = Int64.Parse(reader["ID"]); } catch { ID = -1; }
            string str;
            // The indexer returns null for a missing attribute, and that null is turned into an
            // empty string just below.
            try  { str = reader["Type"]; }  catch { str = ""; }
            if (str == null) str = "";
            // An empty or unknown string matches no defined type, so the section becomes
            // Carriageway.
            Type = RouteSectionStringToType(str);

            // Every numeric field follows the same pattern: parse, and on any exception (missing
            // attribute, bad format, overflow) assign a fixed default.
            try { Width = Single.Parse(reader["Width"]); } catch { Width = 0; }
            try { Height = Single.Parse(reader["Height"]); } catch { Height = 0; }
            // TravelDirectionStringToType does not throw on null; an unmatched value gives Auto
            // through its own fallback.
            try { TravelDirection = TravelDirectionStringToType(reader["TravelDirection"]); } catch { TravelDirection = TravelDirectionType.Auto; }
            try { CycleParkingSpaces = Single.Parse(reader["CycleParkingSpaces"]); } catch { CycleParkingSpaces = 0; }

            // bool.Parse accepts "True"/"False" case-insensitively, which matches what
            // bool.ToString writes in Save.
            try { TreesEnabled = Boolean.Parse(reader["TreesEnabled"]); } catch { TreesEnabled = false; }
            try { TreesSpacing = Single.Parse(reader["TreesSpacing"]); } catch { TreesSpacing = 15; }
            try { TreesOffset = Single.Parse(reader["TreesOffset"]); } catch { TreesOffset = 0; }
            try { TreesHeight = Single.Parse(reader["TreesHeight"]); } catch { TreesHeight = 7; }
            try { TreesCanopyWidth = Single.Parse(reader["TreesCanopyWidth"]); } catch { TreesCanopyWidth = 3; }
            // The stored integer is the full ARGB value, so alpha is restored as well.
            try { TreesCanopyColor = Color.FromArgb(Int32.Parse(reader["TreesCanopyColor"])); } catch { TreesCanopyColor = Color.Green; }
            try { TreesTrunkHeight = Single.Parse(reader["TreesTrunkHeight"]); } catch { TreesTrunkHeight = 2; }
            try { TreesTrunkWidth = Single.Parse(reader["TreesTrunkWidth"]); } catch { TreesTrunkWidth = 1.2f; }
            try { TreesTrunkColor = Color.FromArgb(Int32.Parse(reader["TreesTrunkColor"])); } catch { TreesTrunkColor = Color.BurlyWood; }
            // A missing TreesType comes back as null from the indexer and is replaced with an
            // empty string on the next line.
            try { TreesType = reader["TreesType"]; } catch { TreesType = ""; }
            if (TreesType == null) TreesType = "";

            try { CostType = reader["CostType"]; } catch { CostType = ""; }
            // Only a missing attribute (null) is replaced with "Default"; an empty attribute stays
            // empty.
            if (CostType == null) CostType = "Default";
            try { CostConstruction = Single.Parse(reader["CostConstruction"]); } catch { CostConstruction = 0; }
            try { CostConstructionPerLength = Boolean.Parse(reader["CostConstructionPerLength"]); } catch { CostConstructionPerLength = false; }
            try { CostMaintenance = Single.Parse(reader["CostMaintenance"]); } catch { CostMaintenance = 0; }
            try { CostMaintenancePerLength = Boolean.Parse(reader["CostMaintenancePerLength"]); } catch { CostMaintenancePerLength = true; }

            //Parking properties
            try { str = reader["ParkingConfiguration"]; } catch { str = ""; }
            if (str == null) str = "";
            // An empty or unmatched string gives Parallel through the scanner's fallback.
            ParkingConfiguration = ParkingConfigurationStringToType(str);
            try { ParkingGroupEnabled = bool.Parse(reader["ParkingGroupEnabled"]); } catch { ParkingGroupEnabled = false; }
            try { ParkingGroupSize = Int32.Parse(reader["ParkingGroupSize"]); } catch { ParkingGroupSize = 0; }
            try { ParkingGroupGap = Single.Parse(reader["ParkingGroupGap"]); } catch { ParkingGroupGap = 0; }
            try { ParkingDoubled = bool.Parse(reader["ParkingDoubled"]); } catch { ParkingDoubled = false; }
            try { str = reader["ParkingDirection"]; } catch { str = ""; }
            if (str == null) str = "";
            // An empty or unmatched string gives Auto through the scanner's fallback.
            ParkingDirection = ParkingDirectionStringToType(str);

            //Appearance Properties
            try { AppearanceDefault = Boolean.Parse(reader["AppearanceDefault"]); } catch { AppearanceDefault = true; }
            try { AppearanceColor = Color.FromArgb(Int32.Parse(reader["AppearanceColor"])); } catch { AppearanceColor = Color.White; }
            // There is no parse here, so nothing can throw; a missing attribute leaves an empty
            // string rather than the initial "Solid".
            AppearanceShading = reader["AppearanceShading"];
            if (AppearanceShading == null) AppearanceShading = "";

        }

        /// <summary>
        /// Value comparison that works by kind: ID, TreesType and the editor flags are never
        /// compared, and trees, parking and travel direction count only for the kinds that use
        /// them. Neither argument may be null.
        /// </summary>
        public static bool Equal(RouteSectionData Section1, RouteSectionData Section2)
        {
            // Types are checked first, so the type-based branches below can test Section1 alone.
            if (Section1.Type != Section2.Type)
                return false;
            // Floats are compared exactly, with no tolerance.
            if (Section1.Width != Section2.Width)
                return false;
            if (Section1.Height != Section2.Height)
                return false;
            // Travel direction matters only for the four lane-like kinds; two Pavement sections
            // with different directions still compare equal.
            if (Section1.Type == RouteSectionType.BusLane || Section1.Type == RouteSectionType.Carriageway || Section1.Type == RouteSectionType.CycleLane || Section1.Type == RouteSectionType.Shared)
            {
                if (Section1.TravelDirection != Section2.TravelDirection)
                    return false;
            }
            // Cost settings are compared for every kind.
            if (Section1.CycleParkingSpaces != Section2.CycleParkingSpaces)
                return false;

            if (Section1.CostType != Section2.CostType)
                return false;
            if (Section1.CostConstruction != Section2.CostConstruction)
                return false;
            if (Section1.CostConstructionPerLength != Section2.CostConstructionPerLength)
                return false;
            if (Section1.CostMaintenance != Section2.CostMaintenance)
                return false;
            if (Section1.CostMaintenancePerLength != Section2.CostMaintenancePerLength)
                return false;

            // Tree settings count only for Pavement, Reservation and Shared.
            if (Section1.Type == RouteSectionType.Pavement || Section1.Type == RouteSectionType.Reservation || Section1.Type == RouteSectionType.Shared)
            {
                if (Section1.TreesEnabled != Section2.TreesEnabled)
                    return false;
                if (Section1.TreesSpacing != Section2.TreesSpacing)
                    return false;
                if (Section1.TreesOffset != Section2.TreesOffset)
                    return false;
                if (Section1.TreesHeight != Section2.TreesHeight)
                    return false;
                if (Section1.TreesCanopyWidth != Section2.TreesCanopyWidth)
                    return false;
                // Colours are compared by ARGB value, so a named colour and an unnamed colour with
                // the same value are equal, e.g. one restored by Load.
                if (Section1.TreesCanopyColor.ToArgb() != Section2.TreesCanopyColor.ToArgb())
                    return false;
                if (Section1.TreesTrunkHeight != Section2.TreesTrunkHeight)
                    return false;
                if (Section1.TreesTrunkWidth != Section2.TreesTrunkWidth)
                    return false;
                if (Section1.TreesTrunkColor.ToArgb() != Section2.TreesTrunkColor.ToArgb())
                    return false;
            }

            // Parking settings count only when both sections are Parking.
            if (Section1.Type == RouteSectionType.Parking)
            {
                if (Section1.ParkingConfiguration != Section2.ParkingConfiguration)
                    return false;
                if (Section1.ParkingGroupEnabled != Section2.ParkingGroupEnabled)
                    return false;
                if (Section1.ParkingGroupSize != Section2.ParkingGroupSize)
                    return false;
                if (Section1.ParkingGroupGap != Section2.ParkingGroupGap)
                    return false;
                if (Section1.ParkingDoubled != Section2.ParkingDoubled)
                    return false;
                if (Section1.ParkingDirection != Section2.ParkingDirection)
                    return false;
            }

            // Appearance settings are compared for every kind.
            if (Section1.AppearanceDefault != Section2.AppearanceDefault)
                return false;
            if (Section1.AppearanceColor.ToArgb() != Section2.AppearanceColor.ToArgb())
                return false;
            if (Section1.AppearanceShading != Section2.AppearanceShading)
                return false;

            // Every applicable setting matched.
            return true;
        }

        /// <summary>
        /// These strings are the stored form of the section kind; RouteSectionStringToType depends
        /// on each defined value having a distinct, non-empty string.
        /// </summary>
        public static string RouteSectionTypeToString(RouteSectionType aSectionType)
        {
            switch (aSectionType)
            {
                case RouteSectionType.Pavement:
                    return "Pavement";
                case RouteSectionType.Carriageway:
                    return "Vehicle Lane";
                case RouteSectionType.Reservation:
                    return "Reservation";
                case RouteSectionType.Shared:
                    return "Shared Surface";
                case RouteSectionType.BusLane:
                    return "Bus Lane";
                case RouteSectionType.CycleLane:
                    return "Cycle Lane";
                case RouteSectionType.Parking:
                    return "Parking";
                // Returned only for values outside the enum; Enum.GetValues never yields such a
                // value, so "" can never match in the reverse lookup.
                default:
                    return "";
            }
        }
        /// <summary>
        /// Reverse lookup by scanning every defined value and comparing its string exactly
        /// (case-sensitive).
        /// </summary>
        public static RouteSectionType RouteSectionStringToType(string str)
        {
            foreach (RouteSectionType type in Enum.GetValues(typeof(RouteSectionType)))
            {
                if (RouteSectionTypeToString(type) == str)
                    return type;
            }
            // Fallback for null, empty or unknown strings.
            return RouteSectionType.Carriageway;
        }

        public static string ParkingConfigurationTypeToString(ParkingConfigurationType aType)
        {
            switch (aType)
            {
                case ParkingConfigurationType.Parallel:
                    return "Parallel";
                case ParkingConfigurationType.Degree90:
                    return "90-Degree";
                case ParkingConfigurationType.Degree60:
                    return "60-Degree";
                case ParkingConfigurationType.Degree45:
                    return "45-Degree";
                case ParkingConfigurationType.Degree30:
                    return "30-Degree";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Exact, case-sensitive match against ParkingConfigurationTypeToString, e.g. "45-Degree"
        /// gives Degree45.
        /// </summary>
        public static ParkingConfigurationType ParkingConfigurationStringToType(string str)
        {
            foreach (ParkingConfigurationType type in Enum.GetValues(typeof(ParkingConfigurationType)))
            {
                if (ParkingConfigurationTypeToString(type) == str)
                    return type;
            }

            // Fallback for null, empty or unknown strings.
            return ParkingConfigurationType.Parallel;
        }

        /// <summary>
        /// Direction of travel; it is stored as a string through TravelDirectionTypeToString.
        /// </summary>
        public enum TravelDirectionType
        {
            Auto = 0,
            Away = 1,
            Towards = 2,
        }
        public static string TravelDirectionTypeToString(TravelDirectionType aType)
        {
            switch (aType)
            {
                case TravelDirectionType.Auto:
                    return "Auto";
                case TravelDirectionType.Away:
                    return "Away";
                case TravelDirectionType.Towards:
                    return "Towards";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Exact match against the three strings; null or anything else gives Auto.
        /// </summary>
        public static TravelDirectionType TravelDirectionStringToType(string str)
        {
            foreach (TravelDirectionType type in Enum.GetValues(typeof(TravelDirectionType)))
            {
                if (TravelDirectionTypeToString(type) == str)
                    return type;
            }
            // Also the default Load assigns when reading fails.
            return TravelDirectionType.Auto;
        }

        public static string ParkingDirectionTypeToString(ParkingDirectionType aType)
        {
            switch (aType)
            {
                case ParkingDirectionType.Auto:
                    return "Auto";
                case ParkingDirectionType.BackwardDiagonal:
                    return "Backward Diagonal";
                case ParkingDirectionType.ForwardDiagonal:
                    return "Forward Diagonal";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Exact match, e.g. "Forward Diagonal" gives ForwardDiagonal; anything else gives Auto.
        /// </summary>
        public static ParkingDirectionType ParkingDirectionStringToType(string str)
        {
            foreach (ParkingDirectionType type in Enum.GetValues(typeof(ParkingDirectionType)))
            {
                if (ParkingDirectionTypeToString(type) == str)
                    return type;
            }
            return ParkingDirectionType.Auto;
        }

        /// <summary>
        /// Start at -1; this class never copies, saves or compares these three fields.
        /// </summary>
        public int iColorIndex = -1;
        public int iColorIndexCanopy = -1;
        public int iColorIndexTrunk = -1;
    }
}
