/*
 * Works out shading values, colour ranges, legend entries and label text for blocks, city items
 * and general objects held in a MainDataStructure. SetBlockCityItemShading runs the shading pass.
 * It evaluates every block (and, when asked, each floor or subdivision), every city item and every
 * general object, and folds the results into min/max ranges. It then adjusts those ranges per
 * shading type, asks the colour routines for named colours and rebuilds Settings.BlockLegend.
 * SetBlockCityItemLabels turns names, group or phase names, custom variable values or the stored
 * statShadingValue into statLabelText. It runs the shading pass first for numeric custom variables
 * and for every type it does not label by name. The settings objects passed in are changed along
 * the way: an unresolved custom variable falls back to LandUse, and liveability settings are
 * synchronised with the project's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using TorraVia.Utils;
using SharpDX;

using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing.Printing;

using TorraVia.DataStructures.Settings;
using TorraVia.DataStructures.Blocks;
using TorraVia.PluginManager;
using TorraVia.DataStructures.Appraisal;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Liveability;
using TorraVia.DataStructures.Custom;
using TorraVia.Units;

namespace TorraVia.DataStructures
{
    public partial class ShadingLibraryData
    {

        /// <summary>
        /// Fills statLabelText on every block and on each city item's CityItemBlockData according
        /// to the shading type. When shading is needed, blockLabelSettings is passed as both the
        /// block and the city-item settings, so both kinds get the same variable and, if
        /// isShadingEqual agrees, one pooled range. RouteShadingSettings is only forwarded to the
        /// shading pass.
        /// </summary>
        public static void SetBlockCityItemLabels(MainDataStructure mainData, TorraVia.DataStructures.Settings.BlockShadingSettingsData blockLabelSettings, TorraVia.DataStructures.Settings.RouteShadingSettingsData RouteShadingSettings)
        {
            switch (blockLabelSettings.BlockShadingType)
            {
                // Default land-use labels are empty strings, which clears any text left by an
                // earlier labelling.
                case TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.LandUseDefault:

                    foreach (BlockData tmpBlock in mainData.Blocks)
                    {
                        tmpBlock.statLabelText = "";
                    }
                    foreach (CityItemData TempCityItem in mainData.CityItems)
                        TempCityItem.CityItemBlockData.statLabelText = "";

                    break;

                case TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.LandUse:

                    // Each block shows its own Name, and each city item shows the city item's Name
                    // rather than anything on its CityItemBlockData.
                    foreach (BlockData blk in mainData.Blocks)
                    {
                        blk.statLabelText = blk.Name;
                    }
                    foreach (CityItemData TempCityItem in mainData.CityItems)
                        TempCityItem.CityItemBlockData.statLabelText = TempCityItem.Name;

                    break;

                case TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Group:

                    foreach (BlockData blk in mainData.Blocks)
                    {
                        // An ID with no matching group gives an empty label instead of
                        // dereferencing null.
                        GroupData gd = mainData.Groups.GetGroupFromID(blk.GroupID);
                        blk.statLabelText = gd != null ? gd.Name : "";
                    }
                    foreach (CityItemData TempCityItem in mainData.CityItems)
                    {
                        // City items are looked up by the city item's own GroupID.
                        GroupData gd = mainData.Groups.GetGroupFromID(TempCityItem.GroupID);
                        TempCityItem.CityItemBlockData.statLabelText = (gd != null) ? gd.Name : "";
                    }

                    break;

                case TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Phase:

                    foreach (BlockData blk in mainData.Blocks)
                    {
                        // Phases follow the same rule as groups: an unknown PhaseID gives an empty
                        // label.
                        PhaseData pd = mainData.Phases.GetPhaseFromID(blk.PhaseID);
                        blk.statLabelText = pd != null ? pd.Name : "";
                    }
                    foreach (CityItemData TempCityItem in mainData.CityItems)
                    {
                        PhaseData pd = mainData.Phases.GetPhaseFromID(TempCityItem.PhaseID);
                        TempCityItem.CityItemBlockData.statLabelText = (pd != null) ? pd.Name : "";
                    }

                    break;

                case TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Custom:

                    // The variable is looked up in the user list or the default list, depending on
                    // isBlockShadingCustomVariableUser. If the chosen list has no such ID, no
                    // label is touched at all.
                    CustomVariableDesciptionData customVariableDescription = null;
                    if (blockLabelSettings.isBlockShadingCustomVariableUser)
                    {
                        customVariableDescription = CustomData.Instance.UserCustomVariables.GetCustomVariableDesciptionDataFromID(blockLabelSettings.BlockShadingCustomVariableID);
                    }
                    else
                    {
                        customVariableDescription = CustomData.Instance.DefaultCustomVariables.GetCustomVariableDesciptionDataFromID(blockLabelSettings.BlockShadingCustomVariableID);
                    }
                    if (customVariableDescription != null)
                    {
                        if (customVariableDescription.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                        {
                            // Number variables are shaded first so statShadingValue holds the
                            // value that the labels below show.
                            ShadingLibraryData.SetBlockCityItemShading(mainData, blockLabelSettings, blockLabelSettings, RouteShadingSettings);
                        }

                        foreach (BlockData blk in mainData.Blocks)
                        {
                            // Only the first custom variable whose IDdescription matches is used,
                            // because of the break below. Blocks without a matching variable keep
                            // their previous label.
                            foreach (CustomVariableData cvd in blk.FloorDataBlock.CustomVariables)
                            {
                                if (cvd.IDdescription == customVariableDescription.ID)
                                {
                                    // String and StringArray variables show StringValue as it is,
                                    // and Bool shows BoolValue.ToString(), which gives True or
                                    // False.
                                    if (customVariableDescription.DataType == CustomVariableDesciptionData.CustomDataTypes.String || customVariableDescription.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
                                    {
                                        blk.statLabelText = cvd.StringValue;
                                    }
                                    else if (customVariableDescription.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                                    {
                                        blk.statLabelText = cvd.BoolValue.ToString();
                                    }
                                    else
                                    {
                                        // Any other data type reads statShadingValue, formatted
                                        // with digit grouping, at least one integer digit and at
                                        // most three decimals. For example, 1234567.8912 becomes
                                        // 1,234,567.891 under a culture that uses comma and point.
                                        blk.statLabelText = blk.statShadingValue.ToString("###,###,###,##0.###");
                                    }
                                    break;
                                }
                            }
                        }
                        foreach (CityItemData ci in mainData.CityItems)
                        {
                            // City items repeat the block rules against the custom variables on
                            // their CityItemBlockData's FloorDataBlock.
                            foreach (CustomVariableData cvd in ci.CityItemBlockData.FloorDataBlock.CustomVariables)
                            {
                                if (cvd.IDdescription == customVariableDescription.ID)
                                {
                                    if (customVariableDescription.DataType == CustomVariableDesciptionData.CustomDataTypes.String || customVariableDescription.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
                                    {
                                        ci.CityItemBlockData.statLabelText = cvd.StringValue;
                                    }
                                    else if (customVariableDescription.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                                    {
                                        ci.CityItemBlockData.statLabelText = cvd.BoolValue.ToString();
                                    }
                                    else
                                    {
                                        ci.CityItemBlockData.statLabelText = ci.CityItemBlockData.statShadingValue.ToString("###,###,###,##0.###");
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    break;

                default:

                    // Every remaining type is treated as numeric, so the shading pass runs first
                    // to make statShadingValue current before it is formatted.
                    SetBlockCityItemShading(mainData, blockLabelSettings, blockLabelSettings, RouteShadingSettings);

                    string scale = BlockShadingSettingsData.GetMeasurementFromShading(blockLabelSettings.BlockShadingType);
                    // The factor is the display value of one SI unit, so the labels assume a plain
                    // scaling from SI with no offset. The stored statShadingValue stays in SI;
                    // only the text is converted.
                    double mul = UnitService.Instance.ConvertFromSI(1.0, scale);

                    foreach (BlockData blk in mainData.Blocks)
                    {
                        // double.MaxValue and NaN are treated as having no value. Such blocks are
                        // skipped and keep whatever statLabelText they already had.
                        if (blk.statShadingValue != double.MaxValue && !double.IsNaN(blk.statShadingValue))
                        {
                            blk.statLabelText = (blk.statShadingValue * mul).ToString("###,###,###,##0.###");
                        }
                    }
                    foreach (CityItemData TempCityItem in mainData.CityItems)
                    {
                        // City items use the same skip rule and the same conversion factor as
                        // blocks.
                        if (TempCityItem.CityItemBlockData.statShadingValue != double.MaxValue && !double.IsNaN(TempCityItem.CityItemBlockData.statShadingValue))
                        {
                            TempCityItem.CityItemBlockData.statLabelText = (TempCityItem.CityItemBlockData.statShadingValue * mul).ToString("###,###,###,##0.###");
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Runs the whole shading pass: block and city-item values and ranges, range adjustment,
        /// colour assignment and legend rebuilding. Separate block and city-item settings allow
        /// different variables. When isShadingEqual reports them equal, the two kinds share one
        /// range and one legend group.
        /// </summary>
        public static void SetBlockCityItemShading(MainDataStructure mainData,
            TorraVia.DataStructures.Settings.BlockShadingSettingsData BlockShadingSettings, 
            TorraVia.DataStructures.Settings.BlockShadingSettingsData CityItemShadingSettings,
            TorraVia.DataStructures.Settings.RouteShadingSettingsData RouteShadingSettings)
        {
            double BlockMinVal, BlockMaxVal, CityItemMinVal, CityItemMaxVal;
            TorraVia.DataStructures.Custom.CustomVariableDesciptionData BlockCustomVariableDesciptionData = null,
                CityItemCustomVariableDesciptionData = null;
            // Both calls may rewrite their settings object (custom fallback to LandUse,
            // liveability sync). Because isShadingEqual is evaluated after them, it compares the
            // settings as they will actually be used.
            SetBlockShadingVariables(mainData, BlockShadingSettings, out BlockMinVal, out BlockMaxVal, out BlockCustomVariableDesciptionData);
            SetCityItemShadingVariables(mainData, CityItemShadingSettings, out CityItemMinVal, out CityItemMaxVal, out CityItemCustomVariableDesciptionData);
            bool isShadingEqual = TorraVia.DataStructures.Settings.BlockShadingSettingsData.isShadingEqual(BlockShadingSettings, 
                CityItemShadingSettings);

            if (isShadingEqual)
            {
                // Pooling gives equal values the same colour on blocks and city items. For
                // example, blocks 10..40 and city items 25..90 both become 10..90.
                BlockMinVal = CityItemMinVal = Math.Min(BlockMinVal, CityItemMinVal);
                BlockMaxVal = CityItemMaxVal = Math.Max(BlockMaxVal, CityItemMaxVal);
            }

            {
                // Adjustment comes after pooling, so the pooled range, not each raw one, is
                // anchored at zero or made symmetric.
                AdjustMinMaxWithShading(BlockShadingSettings.BlockShadingType, ref BlockMinVal, ref BlockMaxVal);
                AdjustMinMaxWithShading(CityItemShadingSettings.BlockShadingType, ref CityItemMinVal, ref CityItemMaxVal);
            }
            List<string> BLblockColourNames;
            List<System.Drawing.Color> BLblockColours;
            // Min and max are passed by reference, so the colour routines can change them again,
            // and the legend below is built from whatever values they leave.
            SetBlockShadingColours(mainData, BlockShadingSettings, BlockCustomVariableDesciptionData, ref BlockMinVal,
                ref BlockMaxVal, out BLblockColourNames, out BLblockColours);

            List<string> CIcityitemColourNames;
            List<System.Drawing.Color> CIcityitemColours;
            SetCityItemShadingColours(mainData, CityItemShadingSettings, CityItemCustomVariableDesciptionData,
                ref CityItemMinVal, ref CityItemMaxVal, out CIcityitemColourNames, out CIcityitemColours);

            // The legend is rebuilt from scratch on every shading pass.
            mainData.Settings.BlockLegend.Clear();

            if (isShadingEqual)
            {
                // Math.Min keeps the index within both lists if the name and colour lists differ
                // in length. A city-item colour is appended only when its name is not already in
                // the block list, so no name is added twice.
                for (int i = 0; i < Math.Min(CIcityitemColourNames.Count, CIcityitemColours.Count); i++)
                {
                    if (BLblockColourNames.Contains(CIcityitemColourNames[i]) == false)
                    {
                        BLblockColourNames.Add(CIcityitemColourNames[i]);
                        BLblockColours.Add(CIcityitemColours[i]);
                    }
                }

                // One legend group covers both kinds, using the merged lists and the pooled range.
                // The second title also names routes.
                AddBlockEntiresToLegend(mainData, BlockShadingSettings, RouteShadingSettings, BlockCustomVariableDesciptionData,
                    BLblockColourNames, BLblockColours, BlockMinVal, BlockMaxVal, 
                    "Blocks & City Items", "Blocks, City Items & Routes");
            }
            else
            {
                // With different settings, each kind gets its own legend group with its own range
                // and colours, blocks first.
                AddBlockEntiresToLegend(mainData, BlockShadingSettings, RouteShadingSettings, BlockCustomVariableDesciptionData,
                    BLblockColourNames, BLblockColours, BlockMinVal, BlockMaxVal, 
                    "Blocks", "Blocks & Routes");
                AddBlockEntiresToLegend(mainData, CityItemShadingSettings, RouteShadingSettings, CityItemCustomVariableDesciptionData,
                    CIcityitemColourNames, CIcityitemColours, CityItemMinVal, CityItemMaxVal,
                    "City Items", "City Items & Routes");
            }
        }

        /// <summary>
        /// Resolves the custom variable description for Custom shading and brings the liveability
        /// settings in line with the project's list. It returns null for any other type or for an
        /// unknown custom ID. It writes to ShadingSettings, so callers see any changed type
        /// afterwards.
        /// </summary>
        private static TorraVia.DataStructures.Custom.CustomVariableDesciptionData SynchronizeLiveabilityAndCustomShadingSettings(MainDataStructure mainData, TorraVia.DataStructures.Settings.BlockShadingSettingsData ShadingSettings)
        {
            TorraVia.DataStructures.Custom.CustomVariableDesciptionData aCustomVariableDesciptionData = null;

            if (ShadingSettings.BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Custom)
            {
                if (ShadingSettings.isBlockShadingCustomVariableUser)
                {
                    aCustomVariableDesciptionData = TorraVia.DataStructures.Custom.CustomData.Instance.UserCustomVariables.GetCustomVariableDesciptionDataFromID(ShadingSettings.BlockShadingCustomVariableID);
                }
                else
                {
                    aCustomVariableDesciptionData = TorraVia.DataStructures.Custom.CustomData.Instance.DefaultCustomVariables.GetCustomVariableDesciptionDataFromID(ShadingSettings.BlockShadingCustomVariableID);
                }
                // An unknown custom variable ID switches the settings to LandUse. Every later
                // step, including range adjustment and the legend, then sees LandUse instead of
                // Custom.
                if (aCustomVariableDesciptionData == null)
                {
                    ShadingSettings.BlockShadingType = TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.LandUse;
                }
            }

            // We are using two different Liveability Distance Data objects without realising it
            // Working Liveability Settings are copy of those the user has selected.
            if (ShadingSettings.BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Liveability)
            {
                // Matching is by GetTypeDescription. A null liveability object, or no project
                // entry with the same description, leaves the settings as they are.
                if (ShadingSettings.BlockShadingLiveability != null)
                {
                    string selectedType = ShadingSettings.BlockShadingLiveability.GetTypeDescription();
                    for (int i = 0; i < mainData.LiveabilityDistanceSettings.Count; i++)
                    {
                        if (mainData.LiveabilityDistanceSettings[i].GetTypeDescription() == selectedType)
                        {
                            // The copy runs only for the first match, so later entries with the
                            // same type description are ignored.
                            LiveabilityDistanceData.Copy(mainData.LiveabilityDistanceSettings[i], ShadingSettings.BlockShadingLiveability);
                            break;
                        }
                    }
                }
            }
            return aCustomVariableDesciptionData;
        }

        /// <summary>
        /// Sets statShadingValue and statShadingString on every block, and also on floors or
        /// subdivisions when per-subdivision shading is on, and gives back the min and max over all
        /// of them. The description is both returned and given through the out parameter; the
        /// caller uses the out value.
        /// </summary>
        private static TorraVia.DataStructures.Custom.CustomVariableDesciptionData SetBlockShadingVariables(MainDataStructure mainData, TorraVia.DataStructures.Settings.BlockShadingSettingsData BlockShadingSettings, out double MinVal, out double MaxVal,
            out TorraVia.DataStructures.Custom.CustomVariableDesciptionData customVariableDesciptionData)

        {
            // These are sentinels: MaxValue and MinValue (the most negative double) are replaced
            // by the first real value. With no blocks they survive, and AdjustMinMaxWithShading
            // later turns them into 0..1.
            MinVal = Double.MaxValue;
            MaxVal = Double.MinValue;

            // This runs before shadingType is read below, so a fallback to LandUse is already in
            // place for the loop.
            customVariableDesciptionData = SynchronizeLiveabilityAndCustomShadingSettings(mainData, BlockShadingSettings);

            string shadingvariable = BlockShadingSettings.BlockShadingVariableName;
            TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes shadingType = BlockShadingSettings.BlockShadingType;
            foreach (TorraVia.DataStructures.Blocks.BlockData td in mainData.Blocks)
            {
                // Each block is evaluated at its centroid with its own movement, costs and type,
                // and the string form from the same stats is stored beside the number.
                td.statShadingValue = td.Stats.GetVariableForBlockShading(mainData, td,
                    BlockShadingSettings.BlockShadingDistanceTo, BlockShadingSettings.BlockShadingLiveability, shadingType,
                    td.Centroid, customVariableDesciptionData, shadingvariable, td.Movement, td.CostsValues, td.Type);
                td.statShadingString = td.Stats.GetStringVariableForBlockShading(mainData, shadingType, shadingvariable);
                // The block-level value always enters the range, even when floors or subdivisions
                // are shaded as well.
                MinVal = Math.Min(MinVal, td.statShadingValue);
                MaxVal = Math.Max(MaxVal, td.statShadingValue);

                if (BlockShadingSettings.isBlockShadingPerSubdivision)
                {
                    // Only Building and PerimeterMixedUse blocks get per-floor shading; other
                    // types keep just their block value.
                    if (td.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Building || td.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.PerimeterMixedUse)
                    {
                        // Floors run from -NumberOfBasements to NumberOfFloors-1. For example, 2
                        // basements and 3 floors give indices -2, -1, 0, 1 and 2.
                        for (int i = -td.NumberOfBasements; i <= td.NumberOfFloors - 1; i++)
                        {
                            // GetIndexedFloorData is given the signed index, so basement floors
                            // are reached through negative indices.
                            TorraVia.DataStructures.Blocks.FloorData fd = td.GetIndexedFloorData(i);
                            if (td.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Building)
                            {
                                // A building floor with two or more subdivisions shades each
                                // subdivision at its own centroid, with its own movement and cost
                                // values. With one or none, the floor is shaded as a whole at the
                                // block centroid.
                                if (fd.Subdivs.Count > 1)
                                {
                                    for (int h = 0; h <= fd.Subdivs.Count - 1; h++)
                                    {
                                        // The parent block td and its type are still passed, so
                                        // block-level inputs stay available to the subdivision's
                                        // stats.
                                        fd.Subdivs[h].Data.statShadingValue = fd.Subdivs[h].Data.Stats.GetVariableForBlockShading(mainData, td,
                                        BlockShadingSettings.BlockShadingDistanceTo, BlockShadingSettings.BlockShadingLiveability, 
                                        shadingType, fd.Subdivs[h].Centroid, customVariableDesciptionData, shadingvariable, fd.Subdivs[h].Data.Movement, 
                                            fd.Subdivs[h].Data.CostsValues, td.Type);
                                        fd.Subdivs[h].Data.statShadingString = fd.Subdivs[h].Data.Stats.GetStringVariableForBlockShading(mainData, shadingType, shadingvariable);
                                        if (shadingType == BlockShadingSettingsData.BlockShadingTypes.Conservation)
                                        {
                                            // For Conservation the computed value is replaced by
                                            // the hash code of ConservationValue, and that number
                                            // is what enters the range. The block-level value
                                            // above is not replaced this way.
                                            fd.Subdivs[h].Data.statShadingValue = fd.Subdivs[h].Data.ConservationValue.GetHashCode();
                                        }
                                        MinVal = Math.Min(MinVal, fd.Subdivs[h].Data.statShadingValue);
                                        MaxVal = Math.Max(MaxVal, fd.Subdivs[h].Data.statShadingValue);
                                    }
                                }
                                else
                                {
                                    fd.statShadingValue = fd.Stats.GetVariableForBlockShading(mainData, td,
                                        BlockShadingSettings.BlockShadingDistanceTo, BlockShadingSettings.BlockShadingLiveability, shadingType,
                                        td.Centroid, customVariableDesciptionData, shadingvariable, fd.Movement, fd.CostsValues, td.Type);
                                    fd.statShadingString = fd.Stats.GetStringVariableForBlockShading(mainData, shadingType, shadingvariable);
                                    if (shadingType == BlockShadingSettingsData.BlockShadingTypes.Conservation)
                                    {
                                        fd.statShadingValue = fd.ConservationValue.GetHashCode();
                                    }
                                    MinVal = Math.Min(MinVal, fd.statShadingValue);
                                    MaxVal = Math.Max(MaxVal, fd.statShadingValue);
                                }
                            }
                            else
                            {
                                // PerimeterMixedUse floors are always shaded as whole floors at
                                // the block centroid, whatever their subdivision count.
                                fd.statShadingValue = fd.Stats.GetVariableForBlockShading(mainData, td,
                                    BlockShadingSettings.BlockShadingDistanceTo, BlockShadingSettings.BlockShadingLiveability, shadingType,
                                    td.Centroid, customVariableDesciptionData, shadingvariable, fd.Movement, fd.CostsValues, td.Type);
                                fd.statShadingString = fd.Stats.GetStringVariableForBlockShading(mainData, shadingType, shadingvariable);
                                if (shadingType == BlockShadingSettingsData.BlockShadingTypes.Conservation)
                                {
                                    fd.statShadingValue = fd.ConservationValue.GetHashCode();
                                }
                                MinVal = Math.Min(MinVal, fd.statShadingValue);
                                MaxVal = Math.Max(MaxVal, fd.statShadingValue);
                            }
                        }
                    }
                }
            }
            return customVariableDesciptionData;
        }

        /// <summary>
        /// Shades city items and general objects into one shared range. City items are evaluated at
        /// their Position with BlockTypes.Mixed. General objects are evaluated with no block,
        /// movement or costs and with BlockTypes.Building.
        /// </summary>
        private static void SetCityItemShadingVariables(MainDataStructure mainData, TorraVia.DataStructures.Settings.BlockShadingSettingsData CityItemShadingSettings,
            out double MinVal, out double MaxVal, out TorraVia.DataStructures.Custom.CustomVariableDesciptionData customVariableDesciptionData)

        {
            MinVal = Double.MaxValue;
            MaxVal = Double.MinValue;

            // The same sentinel start and settings synchronisation as for blocks apply, so an
            // empty item list also ends as 0..1 after adjustment.
            customVariableDesciptionData = SynchronizeLiveabilityAndCustomShadingSettings(mainData, CityItemShadingSettings);
            for (int i = 0; i < mainData.CityItems.Count; i++)
            {
                // Each city item is evaluated through its CityItemBlockData, and the results are
                // stored there, which is where the label code reads them.
                mainData.CityItems[i].CityItemBlockData.statShadingValue = mainData.CityItems[i].CityItemBlockData.Stats.GetVariableForBlockShading(mainData, mainData.CityItems[i].CityItemBlockData,
                    CityItemShadingSettings.BlockShadingDistanceTo, CityItemShadingSettings.BlockShadingLiveability, 
                    CityItemShadingSettings.BlockShadingType, mainData.CityItems[i].Position, customVariableDesciptionData, 
                    CityItemShadingSettings.BlockShadingVariableName, mainData.CityItems[i].CityItemBlockData.Movement,
                    mainData.CityItems[i].CityItemBlockData.CostsValues, TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Mixed);
                mainData.CityItems[i].CityItemBlockData.statShadingString = mainData.CityItems[i].CityItemBlockData.Stats.GetStringVariableForBlockShading(mainData,
                    CityItemShadingSettings.BlockShadingType, CityItemShadingSettings.BlockShadingVariableName);
                // Storey shadings use the item's NumberOfFloors directly, overriding the value
                // just computed, and that count is what enters the range.
                if (CityItemShadingSettings.BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.NoStoreys ||
                    CityItemShadingSettings.BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.NoStoreysHiRise)
                {
                    mainData.CityItems[i].CityItemBlockData.statShadingValue = mainData.CityItems[i].CityItemBlockData.NumberOfFloors;
                }
                MinVal = Math.Min(MinVal, mainData.CityItems[i].CityItemBlockData.statShadingValue);
                MaxVal = Math.Max(MaxVal, mainData.CityItems[i].CityItemBlockData.statShadingValue);
            }
            for (int i = 0; i < mainData.GeneralObjects.Count; i++)
            {
                // General objects are shaded with the city-item settings, so their values widen
                // the same range that city items use for colouring.
                mainData.GeneralObjects[i].statShadingValue = mainData.GeneralObjects[i].Stats.GetVariableForBlockShading(mainData, null,
                    CityItemShadingSettings.BlockShadingDistanceTo, CityItemShadingSettings.BlockShadingLiveability,
                    CityItemShadingSettings.BlockShadingType, mainData.GeneralObjects[i].Position, 
                    customVariableDesciptionData, CityItemShadingSettings.BlockShadingVariableName, 
                    null, null, TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Building);
                mainData.GeneralObjects[i].statShadingString = mainData.GeneralObjects[i].Stats.GetStringVariableForBlockShading(mainData, 
                    CityItemShadingSettings.BlockShadingType, CityItemShadingSettings.BlockShadingVariableName);
                MinVal = Math.Min(MinVal, mainData.GeneralObjects[i].statShadingValue);
                MaxVal = Math.Max(MaxVal, mainData.GeneralObjects[i].statShadingValue);
            }
        }

        // Make sure bounds give neutral centred colouring on zero for appropriate shadings
        private static void AdjustMinMaxWithShading(TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes 
            BlockShadingType, ref double MinVal, ref double MaxVal)
        {
            // These types are anchored at zero. A range wholly above zero starts at 0, and one
            // wholly below ends at 0: for example, 20..80 becomes 0..80 and -50..-5 becomes
            // -50..0. A range that already spans zero is kept.
            if (BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.NetResDensity ||
                BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.NetHabResDensity ||
                BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.CO2Emissions ||
                BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.DailyTrips ||
                BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.PopulationDensity ||
                BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio ||
                BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.UnitFloorArea ||
                BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.NetElecUse)
            {
                if (MinVal > 0.0 && MaxVal > 0.0)
                    MinVal = 0.0;
                if (MinVal < 0.0 && MaxVal < 0.0)
                    MaxVal = 0.0;
            }

            // Net-position types are made symmetric about zero, so zero sits in the middle of the
            // colour scale. For example, -30..50 becomes -50..50.
            if (BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPosition ||
                BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPresentValue ||
                BlockShadingType == TorraVia.DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.ParkingNet)
            {
                MaxVal = Math.Max(Math.Abs(MinVal), Math.Abs(MaxVal));
                MinVal = -MaxVal;
            }
            // Catches ranges that were never set because nothing was shaded. With no items, the
            // symmetric step gives -MaxValue..MaxValue, which equals MinValue..MaxValue, so every
            // empty case ends as 0..1. A single item whose value is double.MaxValue also triggers
            // this reset.
            if (MinVal == Double.MaxValue || MaxVal == Double.MaxValue || MinVal == Double.MinValue || MaxVal == Double.MinValue)
            {
                MinVal = 0.0;
                MaxVal = 1.0;
            }

        }

        private static void SetBlockShadingColours(MainDataStructure mainData, TorraVia.DataStructures.Settings.BlockShadingSettingsData BlockShadingSettings,
            TorraVia.DataStructures.Custom.CustomVariableDesciptionData customVariableDesciptionData, ref double MinVal, ref double MaxVal,
            out List<string> CustomNames, out List<System.Drawing.Color> CustomColors)
        {
            // The library lookup may come back null, which is handled the same as Default
            // visualisation.
            TorraVia.DataStructures.Settings.BlockShadingSettingsData blockShadingData =
                mainData.shadingLibrary.GetBlockShadingData(BlockShadingSettings);
            
            // A null result or Default visualisation uses the default colouring; any other
            // visualisation type uses the library's own settings through the custom routine.
            if (blockShadingData == null || 
                blockShadingData.shadingVisualisationSettings.shadingVisualisationType == ShadingVisualisationSettingsData.ShadingVisualisationTypes.Default)
            {
                SetBlockShadingColoursDefault(mainData, BlockShadingSettings, customVariableDesciptionData, 
                    ref MinVal, ref MaxVal, out CustomNames, out CustomColors); 
            }
            else
            {
                //If we want individual subdivisions, then tell the BlockShadingData structure what we want
                blockShadingData.isBlockShadingPerSubdivision = BlockShadingSettings.isBlockShadingPerSubdivision;
                // Both routines may change MinVal and MaxVal and produce the name and colour lists
                // that the legend is built from.
                SetBlockShadingColoursCustom(mainData, blockShadingData, customVariableDesciptionData,
                    ref MinVal, ref MaxVal, out CustomNames, out CustomColors);
            }
        }    
    }
}
