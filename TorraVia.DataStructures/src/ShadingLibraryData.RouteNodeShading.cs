/*
 * Computes shading values and colours for routes and nodes from the route shading settings, and
 * sets the text labels drawn on routes. SetRouteNodeShading resolves any custom variable and
 * writes a statShadingValue on each route, and on nodes for appraisal and custom types. It finds
 * the minimum and maximum of those values and passes them to either the default colour routine in
 * this file or a custom visualisation routine, then rebuilds the route legend.
 * SetRouteLabelsFromShading fills statLabelText directly for name-like types; for other types it
 * runs SetRouteNodeShading first and formats the results in the current units. The default colour
 * routine sets each route's from-node and to-node colours and, depending on the type, a body
 * colour. It also gathers distinct string values with their colours into the lists that the legend
 * step reads.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using TorraVia.Utils;
using TorraVia.DataStructures.Settings;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.Blocks;

using TorraVia.Units;

using TorraVia.PluginManager;


namespace TorraVia.DataStructures
{
    public partial class ShadingLibraryData
    {

        /// <summary>
        /// run through routes, then nodes
        /// Calculate shading values for each node/block/routes
        /// </summary>
        /// <param name="mainData"></param>
        /// <param name="RouteShadingSettings"></param>
        public void SetRouteNodeShading(MainDataStructure mainData, RouteShadingSettingsData RouteShadingSettings, BlockShadingSettingsData BlockShadingSettings, BlockShadingSettingsData CityItemShadingSettings)
        {
            string DistanceSymbol = UnitService.Instance.GetCurrentSymbol("Length");

            RouteShadingSettingsData.RouteShadingTypes RouteShadingType = RouteShadingSettings.RouteShadingType;

            double MinVal;
            double MaxVal;

            string Measurement = "";
            double EntrancesMeasurement;

            //Set a string to temporary extra legend names such as custom variable names
            List<string> CustomNames = new List<string>();
            List<Color> CustomColors = new List<Color>();

            //set custom variable description if it is used by routes
            //try from User Custom Variables
            CustomVariableDesciptionData customVariableDesciptionData = null;
            // A custom description is only looked up for the Custom type. For every other type it
            // stays null, and the colour and legend steps receive that null.
            if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Custom)
            {
                // The flag chooses which catalogue the ID is resolved in, user variables or
                // default variables. The same ID can therefore name different variables depending
                // on the flag.
                if (RouteShadingSettings.isRouteShadingCustomVariableUser)
                {
                    customVariableDesciptionData = CustomData.Instance.UserCustomVariables.GetCustomVariableDesciptionDataFromID(RouteShadingSettings.RouteShadingCustomVariableID);

                }
                else
                {
                    customVariableDesciptionData = CustomData.Instance.DefaultCustomVariables.GetCustomVariableDesciptionDataFromID(RouteShadingSettings.RouteShadingCustomVariableID);
                }

                //might not be set in settings
                if (customVariableDesciptionData == null)
                {
                    // When the configured ID matches no description, the type is downgraded to
                    // None in the caller's settings object as well as the local copy. The colour
                    // routine re-reads RouteShadingSettings.RouteShadingType and the legend
                    // receives the same object, so both then see None rather than a Custom type
                    // with no description.
                    RouteShadingSettings.RouteShadingType = RouteShadingType = RouteShadingSettingsData.RouteShadingTypes.None;
                }
            }


            //set all values needed for shading
            //each type needs to be set in file or calculated here
            for (int n = 0; n < mainData.Routes.Count; n++)
            {
                // The length is read once per route. It is only used by the per-length branches,
                // each of which tests it for a positive value first. A zero or negative length
                // therefore gives a value of 0 instead of a division by zero; for example, 12
                // entrances on a route of length 400 give 0.03.
                float RouteLength = mainData.Routes[n].GetLength();

                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.HeightWidthRatio)
                {
                    // Only one branch matches per route. Types without a branch here (None,
                    // Streetscape, Type, Group, Phase) leave statShadingValue at whatever it held
                    // before this call.
                    mainData.Routes[n].statShadingValue = mainData.Routes[n].GetHeightToWidthRatio(mainData, out Measurement);
                }
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.EntrancesPerLength)
                {
                    if(RouteLength > 0)
                    { mainData.Routes[n].statShadingValue = mainData.Routes[n].GetNumberOfEntrances(out EntrancesMeasurement) / RouteLength; }
                    else { mainData.Routes[n].statShadingValue = 0; }
                } 
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Gradient)
                {
                    // The gradient value stored here feeds the min/max scan, but the default
                    // colour routine recomputes the gradient itself and does not use MinVal or
                    // MaxVal for this type.
                    mainData.Routes[n].statShadingValue = mainData.Routes[n].GetMaximumGradient(out Measurement);
                }
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.ParkingTotal)
                {
                    mainData.Routes[n].statShadingValue = mainData.Routes[n].GetNumberOfParkingSpaces();
                }
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.ParkingPerLength)
                {
                    if (RouteLength > 0)
                    { mainData.Routes[n].statShadingValue = mainData.Routes[n].GetNumberOfParkingSpaces() / RouteLength; }
                    else { mainData.Routes[n].statShadingValue = 0; }
                }
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.StreetscapeConstructionCost)
                {
                    // This type reads StreetscapeCostsValues, while the appraisal types below read
                    // CostsValues. Nodes get no value for this type.
                    mainData.Routes[n].statShadingValue = mainData.Routes[n].StreetscapeCostsValues.statTotalConstruction;
                }
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalConstructionCost)
                {
                    mainData.Routes[n].statShadingValue = mainData.Routes[n].CostsValues.statTotalConstruction;
                }
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalCost)
                {
                    mainData.Routes[n].statShadingValue = mainData.Routes[n].CostsValues.statTotalCost;
                }
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalIncome)
                {
                    mainData.Routes[n].statShadingValue = mainData.Routes[n].CostsValues.statTotalIncome;
                }
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalCostPerLength)
                {
                    if (RouteLength > 0)
                    { mainData.Routes[n].statShadingValue = mainData.Routes[n].CostsValues.statTotalCost / RouteLength; }
                    else { mainData.Routes[n].statShadingValue = 0; }
                }
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalIncomePerLength)
                {
                    if (RouteLength > 0)
                    { mainData.Routes[n].statShadingValue = mainData.Routes[n].CostsValues.statTotalIncome / RouteLength; }
                    else { mainData.Routes[n].statShadingValue = 0; }
                } 
                else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Custom && customVariableDesciptionData!=null)
                {
                    // The value is reset to 0 first. A route that lacks the variable, or a
                    // description whose type is not Double, then shades as 0 instead of keeping a
                    // stale value from an earlier run.
                    mainData.Routes[n].statShadingValue = 0;
                    if (customVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                    {
                        // The description ID is matched against the IDdescription of each of the
                        // route's own CustomVariables, so variable order in the route does not
                        // matter.
                        for (int i = 0; i < mainData.Routes[n].CustomVariables.Count; i++)
                        {
                            if(mainData.Routes[n].CustomVariables[i].IDdescription == customVariableDesciptionData.ID)
                            {
                                // The first matching variable wins; the break stops any later
                                // entry with the same description ID from overriding it.
                                mainData.Routes[n].statShadingValue = mainData.Routes[n].CustomVariables[i].DoubleValue;
                                break;
                            }
                        }
                    }
                }
            } //for routes

            for (int n = 0; n < mainData.Nodes.Count; n++)
            {
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalConstructionCost)
                { mainData.Nodes[n].statShadingValue = mainData.Nodes[n].CostsValues.statTotalConstruction; }
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalCost)
                { mainData.Nodes[n].statShadingValue = mainData.Nodes[n].CostsValues.statTotalCost; }
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalIncome)
                { mainData.Nodes[n].statShadingValue = mainData.Nodes[n].CostsValues.statTotalIncome; }

                // Same IDdescription lookup as for routes, applied to node CustomVariables.
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Custom && customVariableDesciptionData != null)
                {
                    mainData.Nodes[n].statShadingValue = 0;
                    if (customVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                    {
                        for (int i = 0; i < mainData.Nodes[n].CustomVariables.Count; i++)
                        {
                            if (mainData.Nodes[n].CustomVariables[i].IDdescription == customVariableDesciptionData.ID)
                            {
                                mainData.Nodes[n].statShadingValue = mainData.Nodes[n].CustomVariables[i].DoubleValue;
                                break;
                            }
                        }
                    }


                    }
            } //for nodes

        double val;
            MinVal = double.MaxValue;
            MaxVal = double.MinValue;


            // Routes always contribute to the range, whichever type is active. For types that set
            // no value, this is whatever statShadingValue the routes already held.
            for (int i = 0; i <= mainData.Routes.Count - 1; i++)
            {
                val = mainData.Routes[i].statShadingValue;
                MinVal = Math.Min(MinVal, val);
                MaxVal = Math.Max(MaxVal, val);
            }

            //update nodes if cost
            if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalConstructionCost ||
                RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalCost ||
                RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalIncome ||
                RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Custom
                )
            {
                // Node values widen the range only for types that actually wrote a node value
                // above. Mixing in node values from another type would distort the scale.
                for (int i = 0; i < mainData.Nodes.Count; i++)
                {
                    val = mainData.Nodes[i].statShadingValue;
                    MinVal = Math.Min(MinVal, val);
                    MaxVal = Math.Max(MaxVal, val);
                }
            }


            // With nothing scanned, the range becomes 0 to 1. This keeps later divisions by MaxVal
            // and by MaxVal - MinVal finite.
            if (MinVal == double.MaxValue) { MinVal = 0; }
            if (MaxVal == double.MinValue) { MaxVal = 1; }
            // For Custom, a flat range is widened by one. For example, if every value is 7, the
            // range becomes 7 to 8, so (value - MinVal) / (MaxVal - MinVal) is 0 instead of 0/0.
            // Other types keep a flat range as found.
            if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Custom && MinVal == MaxVal) { MaxVal = MinVal + 1; }


            // The shading library may hold visualisation settings for this shading configuration.
            // A null result, or a Default visualisation type, selects the built-in colour scheme;
            // anything else selects the custom visualisation routine.
            RouteShadingSettingsData routeShadingData = mainData.shadingLibrary.GetRouteShadingData(RouteShadingSettings);
            if (routeShadingData == null || routeShadingData.shadingVisualisationSettings.shadingVisualisationType == ShadingVisualisationSettingsData.ShadingVisualisationTypes.Default)
            {
                // Both colour routines receive the same range and the same two lists. They may add
                // string values and colours to the lists, which the legend step then reads.
                SetRouteNodeShadingColoursDefault(mainData, RouteShadingSettings, customVariableDesciptionData, MinVal, MaxVal, CustomNames, CustomColors);
            }
            else
            {
                SetRouteNodeShadingColoursCustom(mainData, routeShadingData, customVariableDesciptionData, MinVal, MaxVal, CustomNames, CustomColors);
            }



            //add legend names
            mainData.Settings.RouteLegend.Clear();
            // The legend is cleared just above and refilled from the same range and collected
            // names. The block and city-item shading types are passed along to the legend builder
            // too.
            AddRouteEntriesToLegend(mainData, BlockShadingSettings.BlockShadingType, CityItemShadingSettings.BlockShadingType, RouteShadingSettings, customVariableDesciptionData, CustomNames, CustomColors, MinVal, MaxVal);


        }

        /// <summary>
        /// run first
        /// Set statLabelText for nodes and routes
        /// not same as shading label, which could override this, but uses a similar method
        /// </summary>
        /// <param name="mainData"></param>
        /// <param name="RouteLabelSettings"></param>
        /// <param name="BlockShadingSettings"></param>
        /// <param name="CityItemShadingSettings"></param>
        public void SetRouteLabelsFromShading(MainDataStructure mainData, RouteShadingSettingsData RouteLabelSettings, BlockShadingSettingsData BlockShadingSettings, BlockShadingSettingsData CityItemShadingSettings)
        {

            // Labels are chosen by the type in the label settings, which can differ from the
            // settings used for colouring. The non-listed types at the end recompute shading using
            // these label settings.
            RouteShadingSettingsData.RouteShadingTypes RouteShadingType = RouteLabelSettings.RouteShadingType;

            // With None, every label is emptied, so no text from an earlier labelling is left
            // behind.
            if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.None)
            {
                foreach (RouteData RouteData in mainData.Routes)
                {
                    RouteData.statLabelText = "";
                }
            }
            else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Streetscape)
            {
                foreach (RouteData RouteData in mainData.Routes)
                {
                    RouteData.statLabelText = RouteData.Name;
                }
            }
            else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Type)
            {
                foreach (RouteData RouteData in mainData.Routes)
                {
                    RouteData.statLabelText = RouteData.Type;
                }
            }
            else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Group)
            {
                foreach (RouteData RouteData in mainData.Routes)
                {
                    // A route whose group or phase ID resolves to nothing gets an empty label
                    // instead of failing on a null lookup.
                    GroupData groupData = mainData.Groups.GetGroupFromID(RouteData.GroupID);
                    if (groupData != null)
                    { RouteData.statLabelText = groupData.Name; }
                    else
                    { RouteData.statLabelText = ""; }
                }
            }
            else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Phase)
            {
                foreach (RouteData RouteData in mainData.Routes)
                {
                    PhaseData phaseData = mainData.Phases.GetPhaseFromID(RouteData.PhaseID);
                    if (phaseData != null)
                    { RouteData.statLabelText = phaseData.Name; }
                    else
                    { RouteData.statLabelText = ""; }
                }
            }
            else if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Custom)
            {
                //set custom variable description if it is used by routes
                //try from User Custom Variables
                CustomVariableDesciptionData customVariableDesciptionData = null;

                // The description is resolved the same way as in SetRouteNodeShading, using the
                // flag to choose between user and default catalogues. Unlike that method, an
                // unresolved ID here only clears labels and does not change the settings' type.
                if (RouteLabelSettings.isRouteShadingCustomVariableUser)
                {
                    customVariableDesciptionData = CustomData.Instance.UserCustomVariables.GetCustomVariableDesciptionDataFromID(RouteLabelSettings.RouteShadingCustomVariableID);

                }
                else
                {
                    customVariableDesciptionData = CustomData.Instance.DefaultCustomVariables.GetCustomVariableDesciptionDataFromID(RouteLabelSettings.RouteShadingCustomVariableID);
                }

                if (customVariableDesciptionData != null)
                {
                    // Only routes holding a variable with the matching description ID get a new
                    // label. A route without one keeps whatever statLabelText it already had.
                    foreach (RouteData RouteData in mainData.Routes)
                    {
                        foreach (CustomVariableData customVariableData in RouteData.CustomVariables)
                        {
                            if (customVariableData.IDdescription == customVariableDesciptionData.ID)
                            {
                                // String and StringArray variables both use StringValue directly;
                                // Bool uses the text form of BoolValue. Any other type is treated
                                // as a double.
                                if (customVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.String || customVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
                                {
                                    RouteData.statLabelText = customVariableData.StringValue;
                                    break;
                                }
                                else if (customVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                                {
                                    RouteData.statLabelText = customVariableData.BoolValue.ToString();
                                    break;
                                }
                                else //double
                                {
                                    // The format groups thousands and shows up to three decimals
                                    // without trailing zeros. For example, 1234.5678 becomes
                                    // "1,234.568" and 0 becomes "0".
                                    RouteData.statLabelText = customVariableData.DoubleValue.ToString("###,###,###,##0.###");
                                    break;
                                }
                            }
                        }
                    }

                } else
                {
                    // An unresolved custom variable clears every route label.
                    foreach (RouteData RouteData in mainData.Routes)
                    {
                        RouteData.statLabelText = "";
                    }
                }

            }
            else  //all else
            {
                //shading is calculated then put in statLabelText
                SetRouteNodeShading(mainData, RouteLabelSettings, BlockShadingSettings, CityItemShadingSettings);

                //shadingValue does not get returned in meaningful values for route shading
                //each type of shading has its own method of calculating
                string testMeasurement = RouteShadingSettingsData.GetMeasurementFromShading(RouteLabelSettings.RouteShadingType);
                // SetRouteNodeShading leaves values in SI units. Converting 1.0 gives the factor
                // for one SI unit of the type's measurement, and each value is then multiplied by
                // it. This relies on the conversion being a plain factor with no offset.
                double multiplier = UnitService.Instance.ConvertFromSI(1.0, testMeasurement);

                foreach (RouteData RouteData in mainData.Routes)
                {
                    // This call also recolours routes and rebuilds the route legend from the label
                    // settings, since SetRouteNodeShading always does both after computing values.
                    RouteData.statLabelText = (RouteData.statShadingValue*multiplier).ToString("###,###,###,##0.###");
                }

            }
        }

        /// <summary>
        /// Applies the built-in colour scheme. For each route it looks up both end nodes, then runs
        /// a series of independent type checks that write the body colour, copy it to both ends,
        /// and let later checks overwrite the end colours. Cost and income colours are scaled by
        /// statShadingValue / MaxVal. Custom double colours use the full MinVal to MaxVal span.
        /// Distinct custom string values are appended to CustomNames and CustomColors.
        /// </summary>
        private void SetRouteNodeShadingColoursDefault(MainDataStructure mainData, RouteShadingSettingsData RouteShadingSettings, CustomVariableDesciptionData customVariableDesciptionData, double MinVal, double MaxVal, List<string> CustomNames, List<Color> CustomColors)
        {
            double val;
            NodeData fromNode;
            NodeData toNode;

            RouteShadingSettingsData.RouteShadingTypes RouteShadingType = RouteShadingSettings.RouteShadingType;

            for (int i = 0; i < mainData.Routes.Count; i++)
            {
                // Both end nodes are looked up once per route. The Group, Phase, cost, income and
                // Custom branches all read their IDs, values or variables.
                fromNode = mainData.Nodes.GetNodeFromID(mainData.Routes[i].fromNodeID);
                toNode = mainData.Nodes.GetNodeFromID(mainData.Routes[i].toNodeID);

                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Group)
                {

                    mainData.Routes[i].statShadingColor = mainData.Groups.GetGroupFromID(mainData.Routes[i].GroupID).ColorGroup;
                    mainData.Routes[i].statShadingColorFromNode = mainData.Groups.GetGroupFromID(fromNode.GroupID).ColorGroup;
                    mainData.Routes[i].statShadingColorToNode = mainData.Groups.GetGroupFromID(toNode.GroupID).ColorGroup;

                }
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Phase)
                {
                    mainData.Routes[i].statShadingColor = mainData.Phases.GetPhaseFromID(mainData.Routes[i].PhaseID).ColorPhase;
                    mainData.Routes[i].statShadingColorFromNode = mainData.Phases.GetPhaseFromID(fromNode.PhaseID).ColorPhase;
                    mainData.Routes[i].statShadingColorToNode = mainData.Phases.GetPhaseFromID(toNode.PhaseID).ColorPhase;

                }
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Type)
                {
                    // A route with an empty Type is drawn white. Otherwise the colour comes from
                    // Colours.GetRandomColor given the type text.
                    if (mainData.Routes[i].Type == "")
                    {
                        mainData.Routes[i].statShadingColor = Color.White;
                    }
                    else
                    {
                        mainData.Routes[i].statShadingColor = Colours.GetRandomColor(mainData.Routes[i].Type);
                    }
                }
                // The gradient is recomputed here instead of using statShadingValue. The value is
                // split into bands at 0.02, 0.05, 1/12 and 0.2, and within each band it is
                // rescaled to a 0 to 1 fraction. For example, 0.035 becomes (0.035 - 0.02) / 0.03
                // = 0.5 before interpolation.
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Gradient)
                {
                    string testMes;
                    val = mainData.Routes[i].GetMaximumGradient(out testMes);

                    // Values below the first threshold, including any negative value, get a single
                    // fixed colour without interpolation.
                    if (val < 0.02)
                    {
                        mainData.Routes[i].statShadingColor = Colours.ColorFromHSL(80, 180, 120);
                    }
                    else if (val < 0.05)
                    {
                        val = (val - 0.02) / (0.05 - 0.02);
                        mainData.Routes[i].statShadingColor = Colours.InterpolateColorWithHue(val, 180, 120, 80, 45);
                    }
                    else if (val < 1.0 / 12.0)
                    {
                        // In this band, a gradient of 0.0667 gives (0.0667 - 0.05) / (0.0833 -
                        // 0.05), which is about 0.5.
                        val = (val - 0.05) / (1.0 / 12.0 - 0.05);
                        mainData.Routes[i].statShadingColor = Colours.InterpolateColorWithHue(val, 180, 120, 45, 15);
                    }
                    else if (val < 0.2)
                    {
                        val = (val - 1.0 / 12.0) / (0.2 - 1.0 / 12.0);
                        mainData.Routes[i].statShadingColor = Colours.InterpolateColorWithHue(val, 180, 120, 15, 0);
                    }
                    else
                    {
                        // Gradients of 0.2 or more get one fixed colour.
                        mainData.Routes[i].statShadingColor = Colours.ColorFromHSL(0, 180, 120);
                    }

                }

                // These types use a yellow to dark green scale on value / MaxVal. For example, a
                // value of 6 with MaxVal 12 interpolates at 0.5. MinVal is not used, so the scale
                // always starts from zero.
                if ((RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.HeightWidthRatio || 
                    RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.EntrancesPerLength ||
                   RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.ParkingTotal ||
                   RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.ParkingPerLength ||
                   RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalIncome ||
                   RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalIncomePerLength) )
                {
                    if(mainData.Routes[i].statShadingValue == 0)
                    {
                        mainData.Routes[i].statShadingColor = Color.Yellow;

                    }
                    else
                    {
                        mainData.Routes[i].statShadingColor = Colours.InterpolateColorWithRGB(mainData.Routes[i].statShadingValue / MaxVal, Color.Yellow, Color.DarkGreen);
                    }

                    // HeightWidthRatio keeps yellow for zero, but the other types in this group
                    // repaint a zero value white. The check must come after the block above so
                    // that it overrides its yellow.
                    if(RouteShadingType != RouteShadingSettingsData.RouteShadingTypes.HeightWidthRatio && mainData.Routes[i].statShadingValue == 0)
                    {
                        mainData.Routes[i].statShadingColor = Color.White;
                    }
                }

                // Cost types use a yellow to dark red scale on value / MaxVal, and zero is drawn
                // white. For example, a cost of 250 with MaxVal 1000 interpolates at 0.25.
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalConstructionCost ||
                    RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalCost ||
                    RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalCostPerLength ||
                    RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalConstructionCost ||
                    RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.StreetscapeConstructionCost)
                {

                    if (mainData.Routes[i].statShadingValue == 0)
                    {
                        mainData.Routes[i].statShadingColor = Color.White;

                    }
                    else
                    {
                        // MaxVal here is the overall maximum from SetRouteNodeShading. For the
                        // appraisal totals it includes node values, so a route can sit below the
                        // top of the scale even if it is the most expensive route.
                        mainData.Routes[i].statShadingColor = Colours.InterpolateColorWithRGB(mainData.Routes[i].statShadingValue / MaxVal, Color.Yellow, Color.DarkRed);
                    }
                }

                    // Both ends start with the body colour. Any type not handled below therefore
                    // draws the route in one colour, and the branches that follow only need to
                    // overwrite the end colours.
                    mainData.Routes[i].statShadingColorFromNode = mainData.Routes[i].statShadingColorToNode = mainData.Routes[i].statShadingColor;

                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Group)
                {
                    mainData.Routes[i].statShadingColorFromNode = mainData.Groups.GetGroupFromID(fromNode.GroupID).ColorGroup;
                    mainData.Routes[i].statShadingColorToNode = mainData.Groups.GetGroupFromID(toNode.GroupID).ColorGroup;
                }
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Phase)
                {
                    mainData.Routes[i].statShadingColorFromNode = mainData.Phases.GetPhaseFromID(fromNode.PhaseID).ColorPhase;
                    mainData.Routes[i].statShadingColorToNode = mainData.Phases.GetPhaseFromID(toNode.PhaseID).ColorPhase;
                }

                // For these two cost totals, each end is coloured from its own node's value on the
                // same yellow to dark red scale. A zero value at the from end gives white and a
                // zero value at the to end gives yellow.
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalConstructionCost ||
                    RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalCost )
                {
                    if (fromNode.statShadingValue == 0)
                    {
                        mainData.Routes[i].statShadingColorFromNode = Color.White;

                    }
                    else
                    {
                        mainData.Routes[i].statShadingColorFromNode = Colours.InterpolateColorWithRGB(fromNode.statShadingValue / MaxVal, Color.Yellow, Color.DarkRed);
                    }

                    if (toNode.statShadingValue == 0)
                    {
                        mainData.Routes[i].statShadingColorToNode = Color.Yellow;
                    }
                    else
                    {
                        mainData.Routes[i].statShadingColorToNode = Colours.InterpolateColorWithRGB(toNode.statShadingValue / MaxVal, Color.Yellow, Color.DarkRed);
                    }
                }

                // Income end colours follow the same pattern on the yellow to dark green scale,
                // again with white for a zero from-node value and yellow for a zero to-node value.
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalIncome )
                {
                    if (fromNode.statShadingValue == 0)
                    {
                        mainData.Routes[i].statShadingColorFromNode = Color.White;

                    }
                    else
                    {
                        mainData.Routes[i].statShadingColorFromNode = Colours.InterpolateColorWithRGB(fromNode.statShadingValue / MaxVal, Color.Yellow, Color.DarkGreen);
                    }

                    if (toNode.statShadingValue == 0)
                    {
                        mainData.Routes[i].statShadingColorToNode = Color.Yellow;
                    }
                    else
                    {
                        mainData.Routes[i].statShadingColorToNode = Colours.InterpolateColorWithRGB(toNode.statShadingValue / MaxVal, Color.Yellow, Color.DarkGreen);
                    }
                }
                // The Custom branch repaints the body and both ends according to the description's
                // data type. Doubles use a continuous scale, Bools use two fixed colours, and
                // strings use per-value colours.
                if (RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Custom && customVariableDesciptionData !=null)
                {
                    if (customVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                    {
                        if (MaxVal == MinVal)
                        {
                            mainData.Routes[i].statShadingColor = Color.White;
                            mainData.Routes[i].statShadingColorFromNode = Color.White;
                            mainData.Routes[i].statShadingColorToNode = Color.White;
                        }
                        else
                        {
                            // Each of the body, from end and to end is placed on the same MinVal
                            // to MaxVal span. For example, with the range 2 to 10, a value of 6
                            // interpolates at (6 - 2) / 8 = 0.5. Node values were included in the
                            // range, so these fractions stay within 0 to 1.
                            mainData.Routes[i].statShadingColor = Colours.InterpolateColorWithHue((mainData.Routes[i].statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                            mainData.Routes[i].statShadingColorFromNode = Colours.InterpolateColorWithHue((fromNode.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                            mainData.Routes[i].statShadingColorToNode = Colours.InterpolateColorWithHue((toNode.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                        }
                    }

                    if(customVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                    {
                        // Everything starts dark grey and only a true value turns a part
                        // WhiteSmoke. A route or node without the variable therefore reads as
                        // false.
                        mainData.Routes[i].statShadingColor = Color.DarkGray;
                        mainData.Routes[i].statShadingColorFromNode = Color.DarkGray;
                        mainData.Routes[i].statShadingColorToNode = Color.DarkGray;
                        //set colour based on custom variable
                        for (int n = 0; n < mainData.Routes[i].CustomVariables.Count; n++)
                        {
                            if (mainData.Routes[i].CustomVariables[n].IDdescription == customVariableDesciptionData.ID)
                            {
                                if (mainData.Routes[i].CustomVariables[n].BoolValue == true)
                                {
                                    mainData.Routes[i].statShadingColor = Color.WhiteSmoke;
                                }
                                break;
                            }
                        }
                        // The from and to nodes are searched separately. Each end reflects its own
                        // node's variable, not the route's.
                        for (int n = 0; n < fromNode.CustomVariables.Count; n++)
                        {
                            if (fromNode.CustomVariables[n].IDdescription == customVariableDesciptionData.ID)
                            {
                                if (fromNode.CustomVariables[n].BoolValue == true)
                                {
                                    mainData.Routes[i].statShadingColorFromNode = Color.WhiteSmoke;
                                }
                                break;
                            }
                        } //for nodes
                        for (int n = 0; n < toNode.CustomVariables.Count; n++)
                        {
                            if (toNode.CustomVariables[n].IDdescription == customVariableDesciptionData.ID)
                            {
                                if (toNode.CustomVariables[n].BoolValue == true)
                                {
                                    mainData.Routes[i].statShadingColorToNode = Color.WhiteSmoke;
                                }
                                break;
                            }
                        }
                    }
                    if(customVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.String || customVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
                    {
                        string stringTest = "";
                        // The first variable with the matching description ID supplies the text.
                        // If none matches, stringTest stays empty and the part is drawn white.
                        for (int n = 0; n < mainData.Routes[i].CustomVariables.Count; n++)
                        {
                            if (mainData.Routes[i].CustomVariables[n].IDdescription == customVariableDesciptionData.ID)
                            {
                                stringTest = mainData.Routes[i].CustomVariables[n].StringValue;
                                break;
                            }
                        }
                        if (stringTest == null || stringTest == "")
                        {
                            mainData.Routes[i].statShadingColor = Color.White;
                        }
                        else
                        {
                            // The variable's name is appended to the value before deriving the
                            // colour, so the same text under two different custom variables gives
                            // different seed strings.
                            mainData.Routes[i].statShadingColor = Colours.GetRandomColor(stringTest + customVariableDesciptionData.Name);
                            // Names are recorded once each, with the colour of the first part that
                            // used them. The same value seen on a route and on nodes adds only one
                            // legend entry. CustomNames and CustomColors stay the same length with
                            // matching indexes.
                            if (CustomNames.Contains(stringTest) == false)
                            {
                                CustomNames.Add(stringTest);
                                CustomColors.Add(mainData.Routes[i].statShadingColor);
                            }
                        }

                        // stringTest is reset before each search. Without the reset, a node
                        // lacking the variable would inherit the route's text and colour.
                        stringTest = "";
                        for (int n = 0; n < fromNode.CustomVariables.Count; n++)
                        {
                            if (fromNode.CustomVariables[n].IDdescription == customVariableDesciptionData.ID)
                            {
                                stringTest = fromNode.CustomVariables[n].StringValue;
                                break;
                            }
                        }
                        if (stringTest == null || stringTest == "")
                        {
                            mainData.Routes[i].statShadingColorFromNode = Color.White;
                        }
                        else
                        {
                            mainData.Routes[i].statShadingColorFromNode = Colours.GetRandomColor(stringTest + customVariableDesciptionData.Name);
                            if (CustomNames.Contains(stringTest) == false)
                            {
                                CustomNames.Add(stringTest);
                                CustomColors.Add(mainData.Routes[i].statShadingColorFromNode);
                            }
                        }

                        // The to-node gets the same search, colour and legend handling as the
                        // from-node.
                        stringTest = "";
                        for (int n = 0; n < toNode.CustomVariables.Count; n++)
                        {
                            if (toNode.CustomVariables[n].IDdescription == customVariableDesciptionData.ID)
                            {
                                stringTest = toNode.CustomVariables[n].StringValue;
                                break;
                            }
                        }
                        if (stringTest == null || stringTest == "")
                        {
                            mainData.Routes[i].statShadingColorToNode = Color.White;
                        }
                        else
                        {
                            mainData.Routes[i].statShadingColorToNode = Colours.GetRandomColor(stringTest + customVariableDesciptionData.Name);
                            if (CustomNames.Contains(stringTest) == false)
                            {
                                CustomNames.Add(stringTest);
                                CustomColors.Add(mainData.Routes[i].statShadingColorToNode);
                            }
                        }

                    }
                }

            } //for routes

        }


    }
}
