/*
 * Holds how blocks are shaded: a chosen BlockShadingTypes value plus the extra data some types
 * need (a plugin variable name, a custom variable ID with a user flag, or distance and liveability
 * settings) and a nested visualisation settings object. Static helpers turn a shading type into
 * display text, a measurement key and a period factor, and GetDescription chooses between those
 * helpers and the nested data according to the current type. Copy and Reset keep the nested
 * objects non-null. Save and Load write and read the values as attributes of one XML element, with
 * the nested objects as child elements.
 */
using System;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.Liveability;
using TorraVia.Units;

namespace TorraVia.DataStructures.Settings
{
    public class BlockShadingSettingsData
    {
        /// <summary>
        /// Saved, loaded and copied with the other fields, and compared by isShadingEqual only when
        /// the type is Custom.
        /// </summary>
        public bool isBlockShadingCustomVariableUser = false;
        /// <summary>
        /// Carried through Copy, Save and Load, but isShadingEqual does not compare it, so two
        /// settings that differ only here compare equal.
        /// </summary>
        public bool isBlockShadingPerSubdivision = false;
        /// <summary>
        /// Consulted only when BlockShadingType is DistanceTo: GetDescription asks it for text and
        /// isShadingEqual compares six of its fields. It must stay non-null, because Copy and Load
        /// write into the existing instance instead of creating one.
        /// </summary>
        public LiveabilityDistanceData BlockShadingDistanceTo;
        /// <summary>
        /// Consulted only when BlockShadingType is Liveability, in the same way as the DistanceTo
        /// object; it must also stay non-null for Copy and Load.
        /// </summary>
        public LiveabilityDistanceData BlockShadingLiveability;

        /// <summary>
        /// Save stores the member name, not its number, so renaming a member stops older saved
        /// files from loading that type, while reordering members does not affect them.
        /// </summary>
        public enum BlockShadingTypes
        {
            LandUseDefault,
            LandUse,
            Group,
            Phase,
            NoStoreys,
            NoStoreysHiRise,
            NetResDensity,
            NetHabResDensity,
            NetElecUse,
            GasUse,
            WaterUse,
            RefuseGeneration,
            CO2Emissions,
            ParkingNet,
            ParkingRequired,
            Parking,
            DailyTrips,
            Conservation,
            PopulationDensity,
            FloorAreaRatio,
            UnitFloorArea,
            AppraisalNetPosition,
            AppraisalTotalIncome,
            AppraisalTotalCost,
            AppraisalNetPositionPerArea,
            AppraisalTotalIncomePerArea,
            AppraisalTotalCostPerArea,
            AppraisalSale,
            AppraisalRental,
            AppraisalIncome,
            AppraisalCost,
            AppraisalConstruction,
            AppraisalNetPresentValue,
            Fixed,
            Plugin,
            Custom,
            DistanceTo,
            Liveability
        }
        /// <summary>
        /// LandUse is also the value that Reset and a Load with an unknown type name restore.
        /// </summary>
        public BlockShadingTypes BlockShadingType = BlockShadingTypes.LandUse;
        /// <summary>
        /// Returned as the description when the type is Plugin, and the only field isShadingEqual
        /// compares for Plugin.
        /// </summary>
        public string BlockShadingVariableName = "";
        public string PluginName = "";
        /// <summary>
        /// Stays -1 here and after Reset; for Custom shading it is the key looked up in the user
        /// custom variable list and then in the default list.
        /// </summary>
        public long BlockShadingCustomVariableID = -1;
        /// <summary>
        /// Creates both distance objects up front, because Copy and Load fill existing instances
        /// rather than allocating new ones.
        /// </summary>
        public BlockShadingSettingsData()
        {
            BlockShadingDistanceTo = new LiveabilityDistanceData();
            BlockShadingLiveability = new LiveabilityDistanceData();
        }
        /// <summary>
        /// Restores the same defaults as the field initializers and the constructor. The two
        /// distance objects are replaced with fresh instances, so any other holder of the old ones
        /// keeps the old values, and shadingVisualisationSettings is left as it is.
        /// </summary>
        public void Reset()
        {
            BlockShadingType = BlockShadingTypes.LandUse;
            BlockShadingVariableName = "";
            PluginName = "";
            BlockShadingCustomVariableID = -1;
            isBlockShadingCustomVariableUser = false;
            isBlockShadingPerSubdivision = false;            
            BlockShadingDistanceTo = new LiveabilityDistanceData();
            BlockShadingLiveability = new LiveabilityDistanceData();
        }
        /// <summary>
        /// Value fields are assigned directly, and the three nested objects are copied through
        /// their own Copy methods into the destination's existing instances, so the destination
        /// keeps its own nested objects. Both arguments therefore need non-null nested members.
        /// </summary>
        public static void Copy(BlockShadingSettingsData fromBlockShadingSettingsData, BlockShadingSettingsData toBlockShadingSettingsData)
        {
            toBlockShadingSettingsData.BlockShadingType = fromBlockShadingSettingsData.BlockShadingType;
            toBlockShadingSettingsData.BlockShadingVariableName = fromBlockShadingSettingsData.BlockShadingVariableName;
            toBlockShadingSettingsData.BlockShadingCustomVariableID = fromBlockShadingSettingsData.BlockShadingCustomVariableID;
            toBlockShadingSettingsData.isBlockShadingCustomVariableUser = fromBlockShadingSettingsData.isBlockShadingCustomVariableUser;
            toBlockShadingSettingsData.isBlockShadingPerSubdivision = fromBlockShadingSettingsData.isBlockShadingPerSubdivision;
            toBlockShadingSettingsData.PluginName = fromBlockShadingSettingsData.PluginName;          
            LiveabilityDistanceData.Copy(fromBlockShadingSettingsData.BlockShadingDistanceTo, toBlockShadingSettingsData.BlockShadingDistanceTo);
            LiveabilityDistanceData.Copy(fromBlockShadingSettingsData.BlockShadingLiveability, toBlockShadingSettingsData.BlockShadingLiveability);
            ShadingVisualisationSettingsData.Copy(fromBlockShadingSettingsData.shadingVisualisationSettings, toBlockShadingSettingsData.shadingVisualisationSettings);
        }
        public string GetDescription()
        {
            // Every type other than Plugin, Custom, DistanceTo and Liveability, Fixed included,
            // takes the non-label text from BlockShadingTypesToStringAlt; for example,
            // LandUseDefault gives Land Use (default).
            if (BlockShadingType != BlockShadingTypes.Plugin && BlockShadingType != BlockShadingTypes.Custom && BlockShadingType != BlockShadingTypes.DistanceTo && BlockShadingType != BlockShadingTypes.Liveability) return BlockShadingTypesToStringAlt(BlockShadingType, false);
            else
            {
                if (BlockShadingType == BlockShadingTypes.Plugin) return BlockShadingVariableName;
                if (BlockShadingType == BlockShadingTypes.Liveability) return BlockShadingLiveability.GetTypeDescription();
                if (BlockShadingType == BlockShadingTypes.DistanceTo) return BlockShadingDistanceTo.GetTypeDescription();
                else
                {
                    // Custom looks the ID up in the user variables first and falls back to the
                    // default variables. Each successful lookup runs twice, once to test for null
                    // and once to read Name.
                    if (BlockShadingType == BlockShadingTypes.Custom)
                    {
                        if (CustomData.Instance.UserCustomVariables.GetCustomVariableDesciptionDataFromID(BlockShadingCustomVariableID) != null)
                        {
                            return CustomData.Instance.UserCustomVariables.GetCustomVariableDesciptionDataFromID(BlockShadingCustomVariableID).Name;
                        }
                        else
                        {
                            if (CustomData.Instance.DefaultCustomVariables.GetCustomVariableDesciptionDataFromID(BlockShadingCustomVariableID) != null)
                            {
                                return CustomData.Instance.DefaultCustomVariables.GetCustomVariableDesciptionDataFromID(BlockShadingCustomVariableID).Name;
                            }
                        }
                    }
                }  
                // Reached only by Custom when neither list returns an entry for the ID (for
                // example, the initial -1 when no list holds that ID), which gives an empty
                // description.
                return "";             
            }
        }
        /// <summary>
        /// Equality first requires the same type. Plugin then compares the variable name, Custom
        /// compares the user flag and ID, and Liveability or DistanceTo compare six fields of the
        /// matching distance object. Every other type is equal on the type alone, and the
        /// per-subdivision flag and visualisation settings never take part. Both arguments must be
        /// non-null.
        /// </summary>
        public static bool isShadingEqual(BlockShadingSettingsData Shading1, BlockShadingSettingsData Shading2)
        {
            bool retVal = false;
            if (Shading1.BlockShadingType == Shading2.BlockShadingType)
            {
                retVal = true;
                if (Shading1.BlockShadingType == BlockShadingTypes.Plugin) retVal = Shading1.BlockShadingVariableName == Shading2.BlockShadingVariableName;
                if (Shading1.BlockShadingType == BlockShadingTypes.Custom) retVal = Shading1.isBlockShadingCustomVariableUser == Shading2.isBlockShadingCustomVariableUser && Shading1.BlockShadingCustomVariableID == Shading2.BlockShadingCustomVariableID;
                if (Shading1.BlockShadingType == BlockShadingTypes.Liveability) retVal = Shading1.BlockShadingLiveability.AverageDistanceLimit == Shading2.BlockShadingLiveability.AverageDistanceLimit
                                                                                        && Shading1.BlockShadingLiveability.DefaultTargetType == Shading2.BlockShadingLiveability.DefaultTargetType
                                                                                        && Shading1.BlockShadingLiveability.MaxDistanceLimit == Shading2.BlockShadingLiveability.MaxDistanceLimit
                                                                                        && Shading1.BlockShadingLiveability.TargetID == Shading2.BlockShadingLiveability.TargetID
                                                                                        && Shading1.BlockShadingLiveability.TargetName == Shading2.BlockShadingLiveability.TargetName
                                                                                        && Shading1.BlockShadingLiveability.TargetType == Shading2.BlockShadingLiveability.TargetType;
                if (Shading1.BlockShadingType == BlockShadingTypes.DistanceTo) retVal = Shading1.BlockShadingDistanceTo.AverageDistanceLimit == Shading2.BlockShadingDistanceTo.AverageDistanceLimit
                                                                                        && Shading1.BlockShadingDistanceTo.DefaultTargetType == Shading2.BlockShadingDistanceTo.DefaultTargetType
                                                                                        && Shading1.BlockShadingDistanceTo.MaxDistanceLimit == Shading2.BlockShadingDistanceTo.MaxDistanceLimit
                                                                                        && Shading1.BlockShadingDistanceTo.TargetID == Shading2.BlockShadingDistanceTo.TargetID
                                                                                        && Shading1.BlockShadingDistanceTo.TargetName == Shading2.BlockShadingDistanceTo.TargetName
                                                                                        && Shading1.BlockShadingDistanceTo.TargetType == Shading2.BlockShadingDistanceTo.TargetType;
            }
            return retVal;
        }
        /// <summary>
        /// Created inline so Copy, Save and Load can use it without a null check; Load picks it up
        /// from a child element named ShadingVisualisationSettingsData.
        /// </summary>
        public ShadingVisualisationSettingsData shadingVisualisationSettings = new ShadingVisualisationSettingsData();

        /// <summary>
        /// Labels that carry a unit take the symbol currently chosen in UnitService, so the same
        /// type can give different text after the unit choice changes. Plugin has no case and falls
        /// to the default, Land Use.
        /// </summary>
        public static string BlockShadingTypesToString(BlockShadingTypes b)
        {
            string retVal = "Land Use";

            switch (b)
            {
                case BlockShadingTypes.LandUseDefault: retVal = "Land Use (default colours only)"; break;
                case BlockShadingTypes.LandUse: retVal = "Land Use (as shown in 3D)"; break;
                case BlockShadingTypes.Group: retVal = GroupData.NAME_OF_ITEM_SINGULAR; break;
                case BlockShadingTypes.Phase: retVal = "Phase"; break;
                case BlockShadingTypes.NoStoreys: retVal = "Number Of Storeys"; break;
                case BlockShadingTypes.NoStoreysHiRise: retVal = "Number Of Storeys (High-Rise)"; break;
                case BlockShadingTypes.NetResDensity: retVal = "Net Res. Density (" + UnitService.Instance.GetCurrentSymbol("ResidentialDensity") + ")"; break;
                case BlockShadingTypes.NetHabResDensity: retVal = "Net Hab. Room Density (" + UnitService.Instance.GetCurrentSymbol("InverseArea") + ")"; break;
                case BlockShadingTypes.NetElecUse: retVal = "Net Electricity Use"; break;
                case BlockShadingTypes.GasUse: retVal = "Gas Use"; break;
                case BlockShadingTypes.WaterUse: retVal = "Water Use"; break;
                case BlockShadingTypes.RefuseGeneration: retVal = "Refuse Generation"; break;
                case BlockShadingTypes.CO2Emissions: retVal = "CO2 Emissions"; break;
                case BlockShadingTypes.ParkingNet: retVal = "Net Car Parking"; break;
                case BlockShadingTypes.ParkingRequired: retVal = "Parking Spaces Required"; break;
                case BlockShadingTypes.Parking: retVal = "Parking Spaces"; break;
                case BlockShadingTypes.DailyTrips: retVal = "Daily Trips"; break;
                case BlockShadingTypes.Conservation: retVal = "Conservation Value"; break;
                case BlockShadingTypes.PopulationDensity: retVal = UnitService.Instance.GetCurrentSymbol("PopulationDensity"); break;
                case BlockShadingTypes.FloorAreaRatio: retVal = "Floor Area Ratio"; break;
                case BlockShadingTypes.UnitFloorArea: retVal = "Average Unit Floor Area (" + UnitService.Instance.GetCurrentSymbol("SmallArea") + ")"; break;
                case BlockShadingTypes.AppraisalNetPosition: retVal = "Appraisal Net Value"; break;
                case BlockShadingTypes.AppraisalTotalIncome: retVal = "Appraisal Total Income"; break;
                case BlockShadingTypes.AppraisalTotalCost: retVal = "Appraisal Total Cost"; break;
                case BlockShadingTypes.AppraisalNetPositionPerArea: retVal = "Appraisal Net Value (" + UnitService.Instance.GetCurrentSymbol("CurrencyPerArea") + ")"; break;
                case BlockShadingTypes.AppraisalTotalIncomePerArea: retVal = "Appraisal Total Income (" + UnitService.Instance.GetCurrentSymbol("CurrencyPerArea") + ")"; break;
                case BlockShadingTypes.AppraisalTotalCostPerArea: retVal = "Appraisal Total Cost (" + UnitService.Instance.GetCurrentSymbol("CurrencyPerArea") + ")"; break;
                case BlockShadingTypes.AppraisalSale: retVal = "Appraisal Sale Value"; break;
                case BlockShadingTypes.AppraisalRental: retVal = "Appraisal Rental Value"; break;
                case BlockShadingTypes.AppraisalIncome: retVal = "Appraisal Income Value"; break;
                case BlockShadingTypes.AppraisalCost: retVal = "Appraisal Cost"; break;
                case BlockShadingTypes.AppraisalConstruction: retVal = "Appraisal Construction Cost"; break;
                case BlockShadingTypes.AppraisalNetPresentValue: retVal = "Appraisal Net Present Value"; break;
                case BlockShadingTypes.Fixed: retVal = "Fixed"; break;
                case BlockShadingTypes.Custom: retVal = "Custom Variable"; break;
                case BlockShadingTypes.DistanceTo: retVal = "Distance To"; break;
                case BlockShadingTypes.Liveability: retVal = "Liveability"; break;
                default: retVal = "Land Use"; break;
            }
            return retVal;
        }
        /// <summary>
        /// Only LandUseDefault and LandUse are rewritten: as a label they become None and Name,
        /// otherwise Land Use (default) and Land Use (as shown in 3D). Every other type keeps its
        /// BlockShadingTypesToString text.
        /// </summary>
        public static string BlockShadingTypesToStringAlt(BlockShadingTypes b, bool isLabel)
        {
            string retVal = BlockShadingTypesToString(b);
            if (b == BlockShadingTypes.LandUseDefault)
            {
                if (isLabel) retVal = "None"; else retVal = "Land Use (default)";
            }
            else
            {
                if (b == BlockShadingTypes.LandUse)
                {
                    if (isLabel) retVal = "Name"; else retVal = "Land Use (as shown in 3D)";
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns a measurement key of the same kind passed to UnitService.GetCurrentSymbol above.
        /// The tests run in order, so the three PerArea appraisal types match CurrencyPerArea
        /// before the wider Currency test: AppraisalTotalCostPerArea gives CurrencyPerArea, while
        /// AppraisalTotalCost gives Currency. Types without a unit, such as LandUse or Group, fall
        /// through to None.
        /// </summary>
        public static string GetMeasurementFromShading(BlockShadingTypes BlockShadingType)
        {
            if (BlockShadingType == BlockShadingTypes.NetResDensity) return "ResidentialDensity"; else
            if (BlockShadingType == BlockShadingTypes.NetHabResDensity) return "InverseArea"; else
            if (BlockShadingType == BlockShadingTypes.CO2Emissions) return "MassPerYear"; else
            if (BlockShadingType == BlockShadingTypes.DailyTrips) return "Trips"; else
            if (BlockShadingType == BlockShadingTypes.PopulationDensity) return "PopulationDensity"; else
            if (BlockShadingType == BlockShadingTypes.FloorAreaRatio) return "None"; else
            if (BlockShadingType == BlockShadingTypes.UnitFloorArea) return "SmallArea"; else
            if (BlockShadingType == BlockShadingTypes.NetElecUse) return "Energy"; else
            if (BlockShadingType == BlockShadingTypes.GasUse) return "Energy"; else
            if (BlockShadingType == BlockShadingTypes.WaterUse) return "Volume"; else
            if (BlockShadingType == BlockShadingTypes.RefuseGeneration) return "Mass"; else
            if (BlockShadingType == BlockShadingTypes.AppraisalNetPositionPerArea
                || BlockShadingType == BlockShadingTypes.AppraisalTotalIncomePerArea
                || BlockShadingType == BlockShadingTypes.AppraisalTotalCostPerArea) return "CurrencyPerArea"; else
            if (BlockShadingType == BlockShadingTypes.AppraisalNetPosition
                || BlockShadingType == BlockShadingTypes.AppraisalNetPresentValue
                || BlockShadingType == BlockShadingTypes.AppraisalNetPositionPerArea
                || BlockShadingType == BlockShadingTypes.AppraisalTotalIncome
                || BlockShadingType == BlockShadingTypes.AppraisalTotalIncomePerArea
                || BlockShadingType == BlockShadingTypes.AppraisalSale
                || BlockShadingType == BlockShadingTypes.AppraisalIncome
                || BlockShadingType == BlockShadingTypes.AppraisalRental
                || BlockShadingType == BlockShadingTypes.AppraisalTotalCost
                || BlockShadingType == BlockShadingTypes.AppraisalTotalCostPerArea
                || BlockShadingType == BlockShadingTypes.AppraisalCost
                || BlockShadingType == BlockShadingTypes.AppraisalConstruction) return "Currency"; else
            if (BlockShadingType == BlockShadingTypes.ParkingNet || BlockShadingType == BlockShadingTypes.Parking || BlockShadingType == BlockShadingTypes.ParkingRequired) return "ParkingSpaces";
            else if (BlockShadingType == BlockShadingTypes.DistanceTo) return "Length";
            return "None";
        }
        /// <summary>
        /// Returns 365 for CO2Emissions, GasUse, WaterUse, NetElecUse and RefuseGeneration, and 1
        /// for every other type.
        /// </summary>
        public static double GetTimePeriodFromShading(BlockShadingTypes BlockShadingType)
        {
            if (BlockShadingType == BlockShadingTypes.CO2Emissions
                            || BlockShadingType == BlockShadingTypes.GasUse
                            || BlockShadingType == BlockShadingTypes.WaterUse
                            || BlockShadingType == BlockShadingTypes.NetElecUse
                            || BlockShadingType == BlockShadingTypes.RefuseGeneration) return 365; else return 1;
        }
        /// <summary>
        /// Uses BlockShadingSettingsData as the element name.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer)
        {
            Save(writer, "BlockShadingSettingsData");
        }
        /// <summary>
        /// XML attributes must be written before any child element, so the five attributes come
        /// first, followed by the distance, liveability and visualisation children, all inside the
        /// element opened here. The type is stored by its enum name.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer, string NodeName)
        {
            writer.WriteStartElement(NodeName);
            writer.WriteAttributeString("BlockShadingType", Enum.GetName(typeof(BlockShadingTypes), BlockShadingType));
            writer.WriteAttributeString("BlockShadingVariableName", BlockShadingVariableName);
            writer.WriteAttributeString("BlockShadingCustomVariableID", BlockShadingCustomVariableID.ToString());
            writer.WriteAttributeString("isBlockShadingCustomVariableUser", isBlockShadingCustomVariableUser.ToString());
            writer.WriteAttributeString("isBlockShadingPerSubdivision", isBlockShadingPerSubdivision.ToString());
            BlockShadingDistanceTo.Save(writer, "BlockShadingDistanceTo");
            BlockShadingLiveability.Save(writer, "BlockShadingLiveability");
            shadingVisualisationSettings.Save(writer);
            writer.WriteEndElement();
        }
        /// <summary>
        /// Expects the reader to be positioned on the element Save wrote, because attributes are
        /// read from the current node. Any parse failure, such as a missing
        /// BlockShadingCustomVariableID making long.Parse throw on null, lands in the catch, where
        /// Reset restores the defaults.
        /// </summary>
        public void Load(System.Xml.XmlReader reader)
        {
            try
            {
                // A missing or unknown type name matches no member and leaves LandUse.
                BlockShadingType = BlockShadingTypes.LandUse;
                foreach (BlockShadingTypes t in Enum.GetValues(typeof(BlockShadingTypes)))
                {
                    if (Enum.GetName(typeof(BlockShadingTypes), t) == reader["BlockShadingType"])
                    {
                        BlockShadingType = t; break;
                    }
                }
                BlockShadingVariableName = reader["BlockShadingVariableName"];
                // The reader indexer yields null for a missing attribute, which is replaced with
                // an empty string here.
                if (BlockShadingVariableName == null) BlockShadingVariableName = "";
                BlockShadingCustomVariableID = long.Parse(reader["BlockShadingCustomVariableID"]);
                isBlockShadingCustomVariableUser = bool.Parse(reader["isBlockShadingCustomVariableUser"]);
                isBlockShadingPerSubdivision = bool.Parse(reader["isBlockShadingPerSubdivision"]);
                // ReadSubtree confines the loop to this element's descendants, so reading stops at
                // its end tag instead of running on into the caller's sibling elements.
                reader = reader.ReadSubtree();
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        // Children are dispatched by element name; any other element is skipped.
                        if (reader.Name == "BlockShadingDistanceTo") BlockShadingDistanceTo.Load(reader);
                        else if (reader.Name == "BlockShadingLiveability") BlockShadingLiveability.Load(reader);
                        else if (reader.Name == "ShadingVisualisationSettingsData") shadingVisualisationSettings.Load(reader);
                    }
                }
            }
            catch
            {
                Reset();
            }
        }
    }
}
