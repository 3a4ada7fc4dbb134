/*
 * Holds how routes are shaded: a RouteShadingTypes value, a custom variable ID with a user flag,
 * and nested visualisation settings. Static helpers give each type its display text, using a
 * caller-supplied length symbol for per-length types, and a measurement key. Save and Load write
 * and read the values as attributes of one XML element with the visualisation settings as a child,
 * and Copy moves them between instances.
 */
using System;
using System.Xml;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Settings;

namespace TorraVia.DataStructures.Settings
{
    public class RouteShadingSettingsData
    {
        /// <summary>
        /// Has no initializer, so a new instance starts at Streetscape, the first member, which is
        /// also the value Reset and Load fall back to.
        /// </summary>
        public RouteShadingTypes RouteShadingType;
        /// <summary>
        /// Sets the three value fields back to their initial values; the visualisation settings are
        /// kept.
        /// </summary>
        public void Reset()
        {
            RouteShadingType = RouteShadingTypes.Streetscape;
            RouteShadingCustomVariableID = -1;
            isRouteShadingCustomVariableUser = true;
        }

        /// <summary>
        /// The nested visualisation settings are copied into the destination's own instance, so
        /// both arguments need that member non-null.
        /// </summary>
        public static void Copy(RouteShadingSettingsData fromRouteShadingSettingsData, RouteShadingSettingsData toRouteShadingSettingsData)
        {
            toRouteShadingSettingsData.RouteShadingType = fromRouteShadingSettingsData.RouteShadingType;
            toRouteShadingSettingsData.RouteShadingCustomVariableID = fromRouteShadingSettingsData.RouteShadingCustomVariableID;
            toRouteShadingSettingsData.isRouteShadingCustomVariableUser = fromRouteShadingSettingsData.isRouteShadingCustomVariableUser;
            ShadingVisualisationSettingsData.Copy(fromRouteShadingSettingsData.shadingVisualisationSettings, toRouteShadingSettingsData.shadingVisualisationSettings);
        }
        /// <summary>
        /// Saved by member name, so renaming a member breaks loading older files. Reordering is
        /// harmless there, but it changes which member sits at zero and so becomes the default for
        /// RouteShadingType.
        /// </summary>
        public enum RouteShadingTypes
        {
            Streetscape,
            Group,
            Phase,
            Type,
            Gradient,
            HeightWidthRatio,
            EntrancesPerLength,
            ParkingPerLength,
            ParkingTotal,
            StreetscapeConstructionCost,            
            AppraisalTotalConstructionCost,
            AppraisalTotalCost,
            AppraisalTotalIncome,
            AppraisalTotalCostPerLength,
            AppraisalTotalIncomePerLength,
            None,
            Fixed,
            Custom
        }
        public long RouteShadingCustomVariableID = -1;
        /// <summary>
        /// Starts true here and after Reset.
        /// </summary>
        public bool isRouteShadingCustomVariableUser = true;
        public ShadingVisualisationSettingsData shadingVisualisationSettings = new ShadingVisualisationSettingsData();


        /// <summary>
        /// The length symbol is passed in rather than looked up, and is appended after a slash; for
        /// example, with m, ParkingPerLength gives On-Street Parking Spaces /m. Custom has no case,
        /// so it keeps the initial No Shading.
        /// </summary>
        public static string RouteShadingTypesToString(RouteShadingTypes r, string SymbolLength)
        {
            string retVal = "No Shading";

            switch (r)
            {
                case RouteShadingTypes.Streetscape: retVal = "Use Streetscape"; break;
                case RouteShadingTypes.Group: retVal = GroupData.NAME_OF_ITEM_SINGULAR; break;
                case RouteShadingTypes.Phase: retVal = "Phase"; break;
                case RouteShadingTypes.Type: retVal = "Type"; break;
                case RouteShadingTypes.Gradient: retVal = "Gradient"; break;
                case RouteShadingTypes.HeightWidthRatio: retVal = "Height-Width Ratio"; break;
                case RouteShadingTypes.EntrancesPerLength: retVal = "Entrances /" + SymbolLength; break;
                case RouteShadingTypes.ParkingTotal: retVal = "Total On-Street Parking Spaces"; break;
                case RouteShadingTypes.ParkingPerLength: retVal = "On-Street Parking Spaces /" + SymbolLength; break;
                case RouteShadingTypes.StreetscapeConstructionCost: retVal = "Streetscape Construction Costs"; break;
                case RouteShadingTypes.AppraisalTotalConstructionCost: retVal = "Total Construction Costs"; break;                
                case RouteShadingTypes.AppraisalTotalCost: retVal = "Total Costs"; break;
                case RouteShadingTypes.AppraisalTotalIncome: retVal = "Total Income"; break;
                case RouteShadingTypes.AppraisalTotalCostPerLength: retVal = "Total Cost /" + SymbolLength; break;
                case RouteShadingTypes.AppraisalTotalIncomePerLength: retVal = "Total Income /" + SymbolLength; break;
                case RouteShadingTypes.None: retVal = "None"; break;
                case RouteShadingTypes.Fixed: retVal = "Fixed"; break;
            }
            return retVal;
        }
        /// <summary>
        /// Only Streetscape is rewritten, to Name as a label or Default otherwise.
        /// </summary>
        public static string RouteShadingTypesToStringAlt(RouteShadingTypes r, string SymbolLength, bool isLabel)
        {
            string retVal = RouteShadingTypesToString(r, SymbolLength);
            if (r == RouteShadingTypes.Streetscape)
            {
                if (isLabel) retVal = "Name"; else retVal = "Default";               
            }
            return retVal;
        }
        /// <summary>
        /// Gradient maps to Percent, the two per-length counts to InverseLength, the four
        /// whole-route cost and income types to Currency, and the two per-length cost and income
        /// types to CurrencyPerLength; everything else returns None.
        /// </summary>
        public static string GetMeasurementFromShading(RouteShadingTypes routeShadingType)
        {
            if (routeShadingType == RouteShadingTypes.Gradient) return "Percent"; else
            if (routeShadingType == RouteShadingTypes.EntrancesPerLength || routeShadingType == RouteShadingTypes.ParkingPerLength) return "InverseLength"; else
            if (routeShadingType == RouteShadingTypes.StreetscapeConstructionCost || routeShadingType == RouteShadingTypes.AppraisalTotalConstructionCost || routeShadingType == RouteShadingTypes.AppraisalTotalCost || routeShadingType == RouteShadingTypes.AppraisalTotalIncome) return "Currency"; else
            if (routeShadingType == RouteShadingTypes.AppraisalTotalCostPerLength || routeShadingType == RouteShadingTypes.AppraisalTotalIncomePerLength) return "CurrencyPerLength"; else
            return "None";
        }
        /// <summary>
        /// The attributes precede the visualisation child element. There is no overload with a
        /// default element name.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer, string NodeName)
        {
            writer.WriteStartElement(NodeName);
            writer.WriteAttributeString("RouteShadingType", Enum.GetName(typeof(RouteShadingTypes), RouteShadingType));
            writer.WriteAttributeString("RouteShadingCustomVariableID", RouteShadingCustomVariableID.ToString());
            writer.WriteAttributeString("isRouteShadingCustomVariableUser", isRouteShadingCustomVariableUser.ToString());
            shadingVisualisationSettings.Save(writer);
            writer.WriteEndElement();
        }
        /// <summary>
        /// Reads attributes from the current node. The catch is empty, so a parse failure keeps
        /// whatever was set before the throw: a missing ID attribute leaves the newly read type but
        /// the previous ID and flag, and the visualisation child is not read.
        /// </summary>
        public void Load(System.Xml.XmlReader reader)
        {
            try
            {
                RouteShadingType = RouteShadingTypes.Streetscape;
                foreach (RouteShadingTypes t in Enum.GetValues(typeof(RouteShadingTypes)))
                {
                    if (Enum.GetName(typeof(RouteShadingTypes), t) == reader["RouteShadingType"])
                    {
                        RouteShadingType = t; break;
                    }
                }
                RouteShadingCustomVariableID = long.Parse(reader["RouteShadingCustomVariableID"]);
                isRouteShadingCustomVariableUser = bool.Parse(reader["isRouteShadingCustomVariableUser"]);
                // ReadSubtree keeps the loop inside this element; only a
                // ShadingVisualisationSettingsData child is loaded, and other children are
                // skipped.
                reader = reader.ReadSubtree();
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "ShadingVisualisationSettingsData")
                    {
                        shadingVisualisationSettings.Load(reader);
                    }
                }
            }
            catch
            {
            }
        }

    }
}
