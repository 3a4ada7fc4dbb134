/*
 * Works out the colours used to shade each route, and writes the block-legend entries for blocks
 * whose shading uses a non-default visualisation. SetRouteNodeShadingColoursCustom walks every
 * route and gives it a main colour plus separate colours for its from-node and to-node ends,
 * reading values from the route, its two end nodes or a chosen custom variable. On custom string
 * shading it also fills the caller's CustomNames and CustomColors lists in step.
 * AddBlockEntiresToLegend picks between the default legend builder and
 * AddBlockEntiresToLegendCustom. The custom builder adds one text-only heading to
 * mainData.Settings.BlockLegend and then hands the value scale to AddCustomEntryToLegend.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using TorraVia.DataStructures.Settings;
using TorraVia.Utils;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.Nodes;
using TorraVia.Units;
using System.Drawing;

namespace TorraVia.DataStructures
{
    public partial class ShadingLibraryData
    {
        /// <summary>
        /// Sets statShadingColor, statShadingColorFromNode and statShadingColorToNode on every
        /// route in mainData.Routes. Numeric values are mapped into colours using the MinVal to
        /// MaxVal range. CustomNames and CustomColors are parallel lists shared with the caller,
        /// and this method only ever appends to them.
        /// </summary>
        private void SetRouteNodeShadingColoursCustom(MainDataStructure mainData, RouteShadingSettingsData RouteShadingSettings, CustomVariableDesciptionData aCustomVariableDesciptionData, double MinVal, double MaxVal, List<string> CustomNames, List<System.Drawing.Color> CustomColors)
        {

            NodeData fromNode;
            NodeData toNode;
            // The shading type is read once and then used to pick a branch for every route.
            RouteShadingSettingsData.RouteShadingTypes shadingType = RouteShadingSettings.RouteShadingType;
            for (int i = 0; i < mainData.Routes.Count; i++)
            {
                // The end nodes are looked up by ID so that their own statShadingValue and custom
                // variables can colour the two ends of the route.
                fromNode = mainData.Nodes.GetNodeFromID(mainData.Routes[i].fromNodeID);
                toNode = mainData.Nodes.GetNodeFromID(mainData.Routes[i].toNodeID);
                // Type shading maps the route's Type directly to a colour. Every other type maps
                // the numeric statShadingValue through the MinVal to MaxVal range.
                if (shadingType == RouteShadingSettingsData.RouteShadingTypes.Type)
                {
                    mainData.Routes[i].statShadingColor = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(mainData.Routes[i].Type);
                }
                else
                {
                    mainData.Routes[i].statShadingColor = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(mainData.Routes[i].statShadingValue, MinVal, MaxVal);
                }
                
                // By default both ends take the route's main colour. Only the appraisal and custom
                // branches below give the ends their own colours.
                mainData.Routes[i].statShadingColorFromNode = mainData.Routes[i].statShadingColorToNode = mainData.Routes[i].statShadingColor;

                // For the three appraisal totals, each end is coloured from its node's
                // statShadingValue, while the route keeps the colour from its own value. This lets
                // a route show a gradient between its two ends.
                if(shadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalConstructionCost ||
                    (shadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalCost)||
                    (shadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalIncome))
                {
                    mainData.Routes[i].statShadingColorFromNode = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(fromNode.statShadingValue, MinVal, MaxVal);
                    mainData.Routes[i].statShadingColorToNode = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(toNode.statShadingValue, MinVal, MaxVal);
                }


                // Custom shading overwrites all three colours set above, and the method it uses
                // depends on the variable's data type. If the description is null, the colours
                // from the earlier steps stay as they are.
                if (shadingType == RouteShadingSettingsData.RouteShadingTypes.Custom)
                {
                    if (aCustomVariableDesciptionData != null)
                    {
                        if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                        {
                            // Double variables are coloured like numeric shading: the route and
                            // both end nodes are each mapped from their own statShadingValue.
                            mainData.Routes[i].statShadingColor = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(mainData.Routes[i].statShadingValue, MinVal, MaxVal);
                            mainData.Routes[i].statShadingColorFromNode = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(fromNode.statShadingValue, MinVal, MaxVal);
                            mainData.Routes[i].statShadingColorToNode = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(toNode.statShadingValue, MinVal, MaxVal);
                        }

                        // String and string-array variables are coloured by text value. The route,
                        // from-node and to-node are each handled in turn with the same three
                        // steps: find the value, record it, then colour it.
                        if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.String ||aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
                        {
                            String aString = "";
                            // Only the first custom variable whose IDdescription matches the
                            // description's ID is used. If none matches, aString stays empty.
                            for (Int32 x = 0; x < mainData.Routes[i].CustomVariables.Count; x++)
                            {
                                if (mainData.Routes[i].CustomVariables[x].IDdescription == aCustomVariableDesciptionData.ID)
                                {
                                    aString = mainData.Routes[i].CustomVariables[x].StringValue;
                                    break;
                                }
                            }
                            if (aString == null || aString == "")
                            {
                                mainData.Routes[i].statShadingColor = System.Drawing.Color.White;
                            }
                            else
                            {
                                // Each distinct non-empty string is recorded once. Its colour
                                // entry is whatever the field holds at that moment, which is the
                                // colour set earlier in this pass, before the recolouring below.
                                // For example, if two routes both carry "A", only the first one
                                // adds "A" and a colour.
                                if (!CustomNames.Contains(aString))
                                {
                                    CustomNames.Add(aString);
                                    CustomColors.Add(mainData.Routes[i].statShadingColor);
                                }
                            }
                            // The string itself, empty or not, decides the final colour here, so
                            // this assignment replaces the White set just above.
                            mainData.Routes[i].statShadingColor = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(aString);
                            // aString is reset so that a from-node without the variable is not
                            // given the route's value.
                            aString = "";
                            for (Int32 x = 0; x < fromNode.CustomVariables.Count; x++)
                            {
                                if (fromNode.CustomVariables[x].IDdescription == aCustomVariableDesciptionData.ID)
                                {
                                    aString = fromNode.CustomVariables[x].StringValue;
                                    break;
                                }
                            }
                            if (aString == null || aString == "")
                            {
                                mainData.Routes[i].statShadingColorFromNode = System.Drawing.Color.White;
                            }
                            else
                            {
                                if (!CustomNames.Contains(aString))
                                {
                                    CustomNames.Add(aString);
                                    CustomColors.Add(mainData.Routes[i].statShadingColorFromNode);
                                }
                            }
                            mainData.Routes[i].statShadingColorFromNode = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(aString);
                            // aString is reset again so that the to-node lookup starts from an
                            // empty value.
                            aString = "";
                            for (Int32 x = 0; x < toNode.CustomVariables.Count; x++)
                            {
                                if (toNode.CustomVariables[x].IDdescription == aCustomVariableDesciptionData.ID)
                                {
                                    aString = toNode.CustomVariables[x].StringValue;
                                    break;
                                }
                            }
                            if (aString == null || aString == "")
                            {
                                mainData.Routes[i].statShadingColorToNode = System.Drawing.Color.White;
                            }
                            else
                            {
                                if (!CustomNames.Contains(aString))
                                {
                                    CustomNames.Add(aString);
                                    CustomColors.Add(mainData.Routes[i].statShadingColorToNode);
                                }
                            }
                            mainData.Routes[i].statShadingColorToNode = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(aString);
                        }

                        // Bool variables become 1 for true and 0 for false or missing, and then
                        // use the same MinVal to MaxVal mapping as numbers. With MinVal 0 and
                        // MaxVal 1, false maps to the bottom of the scale and true to the top.
                        if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                        {
                            double aValue = 0;
                            for (Int32 x = 0; x < mainData.Routes[i].CustomVariables.Count; x++)
                            {
                                if (mainData.Routes[i].CustomVariables[x].IDdescription == aCustomVariableDesciptionData.ID)
                                {
                                    if (mainData.Routes[i].CustomVariables[x].BoolValue)
                                        aValue = 1;
                                    else
                                        aValue = 0;
                                    break;
                                }
                            }
                            mainData.Routes[i].statShadingColor = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(aValue, MinVal, MaxVal);
                            // aValue is reset so that a from-node without the variable counts as 0
                            // instead of reusing the route's value.
                            aValue = 0;
                            for (Int32 x = 0; x < fromNode.CustomVariables.Count; x++)
                            {
                                if (fromNode.CustomVariables[x].IDdescription == aCustomVariableDesciptionData.ID)
                                {
                                    if (fromNode.CustomVariables[x].BoolValue)
                                        aValue = 1;
                                    else
                                        aValue = 0;
                                    break;
                                }
                            }
                            mainData.Routes[i].statShadingColorFromNode = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(aValue, MinVal, MaxVal);
                            // aValue is reset again so that a to-node without the variable also
                            // counts as 0.
                            aValue = 0;
                            for (Int32 x = 0; x < toNode.CustomVariables.Count; x++)
                            {
                                if (toNode.CustomVariables[x].IDdescription == aCustomVariableDesciptionData.ID)
                                {
                                    if (toNode.CustomVariables[x].BoolValue)
                                        aValue = 1;
                                    else
                                        aValue = 0;
                                    break;
                                }
                            }
                            mainData.Routes[i].statShadingColorToNode = RouteShadingSettings.shadingVisualisationSettings.GetColourFromValue(aValue, MinVal, MaxVal);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Chooses how to build the block legend. The shading data stored in
        /// mainData.shadingLibrary for these settings decides the path, not the
        /// BlockShadingSettings passed in.
        /// </summary>
        private static void AddBlockEntiresToLegend(MainDataStructure mainData, BlockShadingSettingsData BlockShadingSettings, RouteShadingSettingsData RouteShadingSettings, CustomVariableDesciptionData aCustomVariableDesciptionData, List<string> CustomNames, List<System.Drawing.Color> CustomColors, double MinVal, double MaxVal, string AppliesTo, string AppliesToRoutes)
        {

            var b = mainData.shadingLibrary.GetBlockShadingData(BlockShadingSettings);

            // If the library has no entry, or its visualisation type is Default, the default
            // builder is used with all of the original arguments. The early return keeps the
            // custom builder from also adding entries.
            if (b == null || b.shadingVisualisationSettings.shadingVisualisationType == ShadingVisualisationSettingsData.ShadingVisualisationTypes.Default)
            {
                AddBlockEntiresToLegendDefault(mainData,BlockShadingSettings, RouteShadingSettings, aCustomVariableDesciptionData,  CustomNames,  CustomColors,  MinVal,  MaxVal,  AppliesTo,  AppliesToRoutes);
                return;
            }

            // The custom builder receives the library's settings object b, so its shading type and
            // visualisation settings are the ones used from here on.
            AddBlockEntiresToLegendCustom(mainData, b, aCustomVariableDesciptionData, MinVal, MaxVal, AppliesTo);
        }
        /// <summary>
        /// Adds one text-only heading to mainData.Settings.BlockLegend, then the value entries
        /// built by AddCustomEntryToLegend.
        /// </summary>
        private static void AddBlockEntiresToLegendCustom(MainDataStructure mainData, BlockShadingSettingsData BlockShadingSettings, CustomVariableDesciptionData aCustomVariableDesciptionData, double MinVal, double MaxVal, string AppliesTo)
        {

            // mString names the measurement of the shading type. It chooses the unit symbol for
            // the heading and is also passed to AddCustomEntryToLegend together with the
            // time-period value divT.
            string mString = BlockShadingSettingsData.GetMeasurementFromShading(BlockShadingSettings.BlockShadingType);
            double divT = BlockShadingSettingsData.GetTimePeriodFromShading(BlockShadingSettings.BlockShadingType);
            SettingsData.LegendEntry aLegendEntry = new SettingsData.LegendEntry();
            // A Custom type whose description is null skips this branch and falls through to the
            // generic heading in the last branch.
            if (BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Custom && aCustomVariableDesciptionData != null)
            {
                // Example: with AppliesTo "Blocks" and a variable named "Soil", the heading reads
                // "Blocks: Soil".
                aLegendEntry.Name = AppliesTo + ": " + aCustomVariableDesciptionData.Name;
                aLegendEntry.isTextOnly = true;
                mainData.Settings.BlockLegend.Add(aLegendEntry);
            }
            else if (BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.DistanceTo)
            {

                // The heading names the feature type being measured to and always ends with the
                // current symbol for "Length".
                aLegendEntry.Name = AppliesTo + ": Distance to "  + BlockShadingSettings.BlockShadingDistanceTo.GetTypeDescription() + ", " +  UnitService.Instance.GetCurrentSymbol("Length");

                aLegendEntry.isTextOnly = true;
                mainData.Settings.BlockLegend.Add(aLegendEntry);
            }
            else
            {
                aLegendEntry.Name = AppliesTo + ": " + BlockShadingSettingsData.BlockShadingTypesToString(BlockShadingSettings.BlockShadingType) ;
                // The unit symbol is left out when the measurement is "None" or "Dimensionless".
                // Otherwise the current symbol for that measurement is added in brackets after the
                // type name.
                if (mString != "None" && mString != "Dimensionless")
                    aLegendEntry.Name += " (" + UnitService.Instance.GetCurrentSymbol(mString) + ")";
                aLegendEntry.isTextOnly = true;
                mainData.Settings.BlockLegend.Add(aLegendEntry);
            }

            // This runs after whichever heading branch ran, so the heading always comes before the
            // value entries.
            AddCustomEntryToLegend(mainData, mainData.Settings.BlockLegend, BlockShadingSettings.shadingVisualisationSettings, MinVal, MaxVal, mString, divT);
        }
    }
}
