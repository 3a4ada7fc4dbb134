/*
 * Builds the route legend for shaded maps by adding LegendEntry items to
 * mainData.Settings.RouteLegend, or to a list passed in: text-only titles, flat colour swatches
 * and graduated bars. AddRouteEntriesToLegend is the entry point. It looks up a stored route
 * shading in the shading library and sends control to one of two builders. The default builder
 * picks fixed titles, colours and ranges from the route shading type. The custom builder writes a
 * title and then lets AddCustomEntryToLegend turn the stored visualisation settings into entries.
 * Values arrive in SI and are converted to the current display unit through UnitService before
 * they reach a label or a range, and two helpers deduplicate a swatch in any legend list and find
 * a plugin statistic's own visualisation settings by its caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using TorraVia.Utils;
using TorraVia.DataStructures.Settings;
using TorraVia.DataStructures.Custom;
using TorraVia.Units;

namespace TorraVia.DataStructures
{
    public partial class ShadingLibraryData
    {
        /// <summary>
        /// Chooses between the two builders. The library entry wins only when one exists and its
        /// visualisation type is not Default. The block and city item shading types, CustomNames
        /// and CustomColors are used only on the default path.
        /// </summary>
        private static void AddRouteEntriesToLegend(MainDataStructure mainData, BlockShadingSettingsData.BlockShadingTypes blockShadingType, BlockShadingSettingsData.BlockShadingTypes cityItemShadingType,
            RouteShadingSettingsData routeShadingSettingsData, CustomVariableDesciptionData aCustomVariableDesciptionData, List<String> CustomNames, List<Color> CustomColors, double MinVal, double MaxVal)
        {
            //See if there are any stored version of this in the Shading Library. If so use that data.
            RouteShadingSettingsData libraryRoutesData = mainData.shadingLibrary.GetRouteShadingData(routeShadingSettingsData);
            // Null means the library holds no matching route shading, so the settings passed in
            // decide everything.
            if (libraryRoutesData == null || libraryRoutesData.shadingVisualisationSettings.shadingVisualisationType == ShadingVisualisationSettingsData.ShadingVisualisationTypes.Default)
            {
                AddRouteEntriesToLegendDefault(mainData, blockShadingType, cityItemShadingType, routeShadingSettingsData, aCustomVariableDesciptionData, CustomNames, CustomColors, MinVal, MaxVal);
            }
            else
            {
                AddRouteEntriesToLegendCustom(mainData, libraryRoutesData, aCustomVariableDesciptionData, MinVal, MaxVal);
            }
        }

        /// <summary>
        /// Writes one text-only title and then hands over to AddCustomEntryToLegend for the
        /// coloured entries, passing a timePeriod of 1.0 so values are only unit-converted. It adds
        /// to RouteLegend without clearing it first, unlike the default builder, so entries the
        /// caller left in the list stay ahead of the new ones.
        /// </summary>
        private static void AddRouteEntriesToLegendCustom(MainDataStructure mainData, RouteShadingSettingsData libraryRoutesData, CustomVariableDesciptionData aCustomVariableDesciptionData, double MinVal, double MaxVal)
        {
            SettingsData.LegendEntry aLegendEntry = new SettingsData.LegendEntry();

            // MeasurementName may be null, in which case the title gets no unit suffix; the same
            // name is passed on to convert range values.
            String MeasurementName = RouteShadingSettingsData.GetMeasurementFromShading(libraryRoutesData.RouteShadingType);

            //Add Shading Title
            if (libraryRoutesData.RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Custom && aCustomVariableDesciptionData != null)
            {
                // A custom variable supplies its own display name, and no unit suffix is added in
                // this branch.
                aLegendEntry.Name = "Routes: " + aCustomVariableDesciptionData.Name;
                aLegendEntry.isTextOnly = true;
                mainData.Settings.RouteLegend.Add(aLegendEntry);
            }
            else
            {
                //Normal/Custom Functions/Variables
                aLegendEntry.Name = "Routes: " + RouteShadingSettingsData.RouteShadingTypesToStringAlt(libraryRoutesData.RouteShadingType, UnitService.Instance.GetCurrentSymbol("Length"), false);

                // Example: if MeasurementName resolves to the symbol "m", the title becomes
                // "Routes: <type text> (m)".
                if (MeasurementName != null) aLegendEntry.Name += " (" + UnitService.Instance.GetCurrentSymbol(MeasurementName) + ")";

                aLegendEntry.isTextOnly = true;
                mainData.Settings.RouteLegend.Add(aLegendEntry);
            }

            //Add the discrete Colours and Values
            AddCustomEntryToLegend(mainData, mainData.Settings.RouteLegend, libraryRoutesData.shadingVisualisationSettings, MinVal, MaxVal, MeasurementName, 1.0);
        }

        /// <summary>
        /// Builds the legend from the route shading type alone, using fixed colours and labels. It
        /// clears RouteLegend first and then runs a series of if blocks whose conditions match
        /// different shading types, so at most one block adds entries in a call. A type that
        /// matches none of them, a Custom type with a null description, or a Group or Phase type
        /// that block or city item shading also uses leaves the list empty.
        /// </summary>
        private static void AddRouteEntriesToLegendDefault(MainDataStructure mainData, BlockShadingSettingsData.BlockShadingTypes blockShadingType, BlockShadingSettingsData.BlockShadingTypes cityItemShadingType,
            RouteShadingSettingsData routeShadingSettingsData, CustomVariableDesciptionData aCustomVariableDesciptionData, List<String> CustomNames, List<Color> CustomColors, double MinVal, double MaxVal)
        {
            // This one entry variable is reused: each block sets Name, colours and flags on it
            // before adding, and several blocks replace it with a new LegendEntry before a
            // graduated or new-type entry.
            SettingsData.LegendEntry aLegendEntry = new SettingsData.LegendEntry();

            //Clear Legends
            mainData.Settings.RouteLegend.Clear();

            //Routes
            RouteShadingSettingsData.RouteShadingTypes aRouteShadingTypes = routeShadingSettingsData.RouteShadingType;

            //Group - Only show if route group changes
            if (aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.Group &&
                blockShadingType != BlockShadingSettingsData.BlockShadingTypes.Group &&
                cityItemShadingType != BlockShadingSettingsData.BlockShadingTypes.Group)
            {
                // A title comes first, then one swatch per group in mainData.Groups order,
                // coloured with each group's ColorGroup; with no groups only the title is added.
                aLegendEntry.Name = "Routes: " + GroupData.NAME_OF_ITEM_SINGULAR;
                aLegendEntry.isTextOnly = true;
                mainData.Settings.RouteLegend.Add(aLegendEntry);

                for (int i = 0; i <= mainData.Groups.Count - 1; i++)
                {
                    // isGraduated is not set here, so it keeps whatever value the entry already
                    // had.
                    aLegendEntry.Name = mainData.Groups[i].Name;
                    aLegendEntry.BackColor = mainData.Groups[i].ColorGroup;
                    aLegendEntry.isTextOnly = false;
                    mainData.Settings.RouteLegend.Add(aLegendEntry);
                }
            }

            //Phase - Only show if route phase changes
            if (aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.Phase &&
                blockShadingType != BlockShadingSettingsData.BlockShadingTypes.Phase &&
                cityItemShadingType != BlockShadingSettingsData.BlockShadingTypes.Phase)
            {
                // Same pattern as groups: a title, then one swatch per phase with its ColorPhase,
                // left out when block or city item shading is already Phase.
                aLegendEntry.Name = "Routes: Phase";
                aLegendEntry.isTextOnly = true;
                mainData.Settings.RouteLegend.Add(aLegendEntry);

                for (int i = 0; i <= mainData.Phases.Count - 1; i++)
                {
                    aLegendEntry.Name = mainData.Phases[i].Name;
                    aLegendEntry.BackColor = mainData.Phases[i].ColorPhase;
                    aLegendEntry.isTextOnly = false;
                    mainData.Settings.RouteLegend.Add(aLegendEntry);
                }
            }

            //Type - Only show if route type changes
            if (aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.Type)
            {
                //Add Shading Title
                aLegendEntry.Name = "Routes: Type";
                aLegendEntry.isTextOnly = true;
                mainData.Settings.RouteLegend.Add(aLegendEntry);

                // Adds one swatch per distinct route type, in the order the types first appear in
                // mainData.Routes. The inner loop scans the whole legend built so far, title
                // included, and an empty type is matched against the "None" entry. Example: routes
                // typed "Main", "", "Main" give the title, then "Main", then "None".
                bool found = false;
                for (int i = 0; i <= mainData.Routes.Count - 1; i++)
                {
                    found = false;
                    for (int j = 0; j <= mainData.Settings.RouteLegend.Count - 1; j++)
                    {
                        aLegendEntry = mainData.Settings.RouteLegend[j];
                        if (aLegendEntry.Name == mainData.Routes[i].Type ||
                            (mainData.Routes[i].Type == "" && aLegendEntry.Name == "None"))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        aLegendEntry = new SettingsData.LegendEntry();
                        aLegendEntry.isGraduated = false;
                        aLegendEntry.isTextOnly = false;
                        // An empty type string becomes a white "None" swatch; any other type gets
                        // a colour from Colours.GetRandomColor keyed on the type text.
                        if (mainData.Routes[i].Type == "")
                        {
                            aLegendEntry.Name = "None";
                            aLegendEntry.BackColor = Color.White;
                        }
                        else
                        {
                            aLegendEntry.Name = mainData.Routes[i].Type;
                            aLegendEntry.BackColor = Colours.GetRandomColor(mainData.Routes[i].Type);
                        }
                        mainData.Settings.RouteLegend.Add(aLegendEntry);
                    }
                }
            }

            //Gradient
            if (aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.Gradient)
            {
                // Adds four fixed swatches labelled as rise-to-run ratios and reads no route data.
                // The hue passed to ColorFromHSL steps down through 80, 45, 15 and 0 as the label
                // gets steeper, with the other two arguments held at 180 and 120.
                aLegendEntry.Name = "Routes: Approx. Gradient";
                aLegendEntry.isTextOnly = true;
                mainData.Settings.RouteLegend.Add(aLegendEntry);

                aLegendEntry = new SettingsData.LegendEntry();
                aLegendEntry.isTextOnly = false;
                aLegendEntry.Name = "1:50 or less";
                aLegendEntry.BackColor = Colours.ColorFromHSL(80, 180, 120);

                mainData.Settings.RouteLegend.Add(aLegendEntry);

                aLegendEntry = new SettingsData.LegendEntry();
                aLegendEntry.isTextOnly = false;
                aLegendEntry.Name = "1:20";
                aLegendEntry.BackColor = Colours.ColorFromHSL(45, 180, 120);

                mainData.Settings.RouteLegend.Add(aLegendEntry);

                aLegendEntry = new SettingsData.LegendEntry();
                aLegendEntry.isTextOnly = false;
                aLegendEntry.Name = "1:12";
                aLegendEntry.BackColor = Colours.ColorFromHSL(15, 180, 120);

                mainData.Settings.RouteLegend.Add(aLegendEntry);

                aLegendEntry = new SettingsData.LegendEntry();
                aLegendEntry.isTextOnly = false;
                aLegendEntry.Name = "1:5 or steeper";
                aLegendEntry.BackColor = Colours.ColorFromHSL(0, 180, 120);

                mainData.Settings.RouteLegend.Add(aLegendEntry);
            }

            // Both names are looked up for every type, though only the numeric blocks below use
            // them.
            String MeasurementName = RouteShadingSettingsData.GetMeasurementFromShading(aRouteShadingTypes);
            String LengthName = UnitService.Instance.GetCurrentSymbol("Length");

            // These numeric per-route measures share one layout: a title, a yellow to dark green
            // graduated bar from 0 to the converted MaxVal, and, for all but HeightWidthRatio, a
            // white "None" swatch.
            if (aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.HeightWidthRatio ||
                aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.EntrancesPerLength ||
                aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.ParkingPerLength ||
                aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.ParkingTotal || 
                aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalIncome ||
                aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalIncomePerLength)
            {
                //Add Shading Title
                aLegendEntry.Name = "Routes: " + RouteShadingSettingsData.RouteShadingTypesToString(aRouteShadingTypes, LengthName);
                  
                //Height/'Entrances' / 'Parking' No units, other entries.
                if (aRouteShadingTypes != RouteShadingSettingsData.RouteShadingTypes.EntrancesPerLength &&
                    aRouteShadingTypes != RouteShadingSettingsData.RouteShadingTypes.ParkingPerLength &&
                    aRouteShadingTypes != RouteShadingSettingsData.RouteShadingTypes.HeightWidthRatio &&
                    aRouteShadingTypes != RouteShadingSettingsData.RouteShadingTypes.ParkingTotal)
                        aLegendEntry.Name += " (" + UnitService.Instance.GetCurrentSymbol(MeasurementName) + ")";

                // Only AppraisalTotalIncome and AppraisalTotalIncomePerLength pass the check above
                // and gain a unit suffix; the other four titles have none.
                aLegendEntry.isTextOnly = true;
                mainData.Settings.RouteLegend.Add(aLegendEntry);

                //Gradient
                aLegendEntry = new SettingsData.LegendEntry();
                aLegendEntry.isGraduated = true;
                aLegendEntry.isTextOnly = false;
                aLegendEntry.isInterpolateWithHue = false;
                aLegendEntry.isBreakAtZero = false;
                aLegendEntry.ColorMin = Color.Yellow;
                aLegendEntry.ColorMax = Color.DarkGreen;
                // The bar always starts at 0 whatever MinVal is, and its top is MaxVal converted
                // from SI into the current unit for MeasurementName.
                aLegendEntry.MinVal = 0;
                aLegendEntry.MaxVal = UnitService.Instance.ConvertFromSI(MaxVal,MeasurementName);
                // When the converted maximum is exactly 0, 20 is used so the bar from 0 still
                // spans a range.
                if (aLegendEntry.MaxVal == 0) aLegendEntry.MaxVal = 20;
                mainData.Settings.RouteLegend.Add(aLegendEntry);

                //None
                if (aRouteShadingTypes != RouteShadingSettingsData.RouteShadingTypes.HeightWidthRatio)
                {
                    // The graduated entry just added is turned into the "None" swatch and added
                    // again, so its Name, isGraduated and BackColor are rewritten here.
                    aLegendEntry.Name = "None";
                    aLegendEntry.isGraduated = false;
                    aLegendEntry.BackColor = Color.White;
                    aLegendEntry.isTextOnly = false;
                    mainData.Settings.RouteLegend.Add(aLegendEntry);
                }
            }

            // Cost measures follow the same layout as the block above, but the title always
            // carries a unit suffix, the bar runs yellow to dark red, and a "None" swatch always
            // ends the list.
            if (aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.StreetscapeConstructionCost ||
                aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalConstructionCost ||
                aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalCost ||
                aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.AppraisalTotalCostPerLength)
            {
                //Add Shading Title
                aLegendEntry.Name = "Routes: " + RouteShadingSettingsData.RouteShadingTypesToString(aRouteShadingTypes, LengthName) + " (" + UnitService.Instance.GetCurrentSymbol(MeasurementName) + ")";
                aLegendEntry.isTextOnly = true;
                mainData.Settings.RouteLegend.Add(aLegendEntry);

                //Gradient
                aLegendEntry = new SettingsData.LegendEntry();
                aLegendEntry.isGraduated = true;
                aLegendEntry.isTextOnly = false;
                aLegendEntry.isInterpolateWithHue = false;
                aLegendEntry.isBreakAtZero = false;
                aLegendEntry.ColorMin = Color.Yellow;
                aLegendEntry.ColorMax = Color.DarkRed;
                aLegendEntry.MinVal = 0;
                aLegendEntry.MaxVal = UnitService.Instance.ConvertFromSI(MaxVal, MeasurementName);
                // Same zero fallback of 20 as in the numeric block above.
                if (aLegendEntry.MaxVal == 0) aLegendEntry.MaxVal = 20;
                mainData.Settings.RouteLegend.Add(aLegendEntry);

                //None
                aLegendEntry.Name = "None";
                aLegendEntry.isGraduated = false;
                aLegendEntry.BackColor = Color.White;
                aLegendEntry.isTextOnly = false;
                mainData.Settings.RouteLegend.Add(aLegendEntry);
            }

            // Nothing is added for Custom when the description is null, since the title needs its
            // Name.
            if (aRouteShadingTypes == RouteShadingSettingsData.RouteShadingTypes.Custom && aCustomVariableDesciptionData != null)
            {
                //Add Shading Title
                aLegendEntry.Name = "Routes: " + aCustomVariableDesciptionData.Name;
                aLegendEntry.isTextOnly = true;
                mainData.Settings.RouteLegend.Add(aLegendEntry);

                //Numeric
                if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                {
                    // A bar is added only when at least one bound is non-zero and the bounds are
                    // not both still at the extremes double.MaxValue for MinVal and
                    // double.MinValue for MaxVal. Example: MinVal 0 and MaxVal 0 add no bar, while
                    // MinVal -3 and MaxVal 12 add a bar from -3 to 12 exactly as given, with no
                    // unit conversion.
                    if (MaxVal != 0 || MinVal != 0)
                    {
                        if ((MinVal != double.MaxValue) || (MaxVal != double.MinValue))
                        {
                            aLegendEntry = new SettingsData.LegendEntry();
                            aLegendEntry.isTextOnly = false;
                            aLegendEntry.isGraduated = true;
                            // Blends by hue from hue 0 to 200/255, with the HSL arguments here
                            // given as fractions of 255.
                            aLegendEntry.isInterpolateWithHue = true;
                            aLegendEntry.isBreakAtZero = false;
                            aLegendEntry.ColorMin = Colours.ColorFromHSL(0.0, 220 / 255.0, 120 / 255.0);
                            aLegendEntry.ColorMax = Colours.ColorFromHSL(200 / 255.0, 220 / 255.0, 120 / 255.0);
                            aLegendEntry.MinVal = MinVal;
                            aLegendEntry.MaxVal = MaxVal;

                            mainData.Settings.RouteLegend.Add(aLegendEntry);
                        }
                    }
                }

                //True/False
                if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                {
                    // Bool gets two fixed swatches. The entry variable still holds the title, so
                    // it is switched to non-text before each add.
                    aLegendEntry.Name = "True";
                    aLegendEntry.BackColor = Color.WhiteSmoke;
                    aLegendEntry.isTextOnly = false;
                    mainData.Settings.RouteLegend.Add(aLegendEntry);
                    aLegendEntry.Name = "False";
                    aLegendEntry.BackColor = Color.DarkGray;
                    aLegendEntry.isTextOnly = false;
                    mainData.Settings.RouteLegend.Add(aLegendEntry);
                }

                //Strings
                if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.String)
                {
                    // A white "None" swatch leads, then at most the first 50 names. Empty names
                    // are skipped but still use up places in those 50. CustomColors is read at the
                    // same index as CustomNames, so it needs an item for every index reached.
                    aLegendEntry.Name = "None";
                    aLegendEntry.BackColor = Color.White;
                    aLegendEntry.isTextOnly = false;
                    mainData.Settings.RouteLegend.Add(aLegendEntry);

                    for (int i = 0; i < Math.Min(50, CustomNames.Count); i++)
                    {
                        if (CustomNames[i] != "")
                        {
                            aLegendEntry.Name = CustomNames[i];
                            aLegendEntry.BackColor = CustomColors[i];
                            aLegendEntry.isTextOnly = false;
                            mainData.Settings.RouteLegend.Add(aLegendEntry);
                        }
                    }
                }

                //Arrays
                if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
                {
                    // Choices come from the variable's description rather than from route values,
                    // so every non-empty choice is listed whether or not a route uses it; a null
                    // StringArrayChoices leaves only "None".
                    aLegendEntry.Name = "None";
                    aLegendEntry.BackColor = Color.White;
                    aLegendEntry.isTextOnly = false;
                    mainData.Settings.RouteLegend.Add(aLegendEntry);

                    if (aCustomVariableDesciptionData.StringArrayChoices != null)
                    {
                        for (int i = 0; i < aCustomVariableDesciptionData.StringArrayChoices.Length; i++)
                        {
                            if (aCustomVariableDesciptionData.StringArrayChoices[i] != "")
                            {
                                aLegendEntry.Name = aCustomVariableDesciptionData.StringArrayChoices[i];
                                // The key joins the choice text with the variable name, so the
                                // same choice text under two variables gives two different keys.
                                aLegendEntry.BackColor = Colours.GetRandomColor(aLegendEntry.Name + aCustomVariableDesciptionData.Name);
                                aLegendEntry.isTextOnly = false;
                                mainData.Settings.RouteLegend.Add(aLegendEntry);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns stored visualisation settings into legend entries using one of three layouts:
        /// discrete ranges, discrete values, or a two- or three-colour gradient; any other type
        /// adds nothing. Each numeric value is multiplied by timePeriod and then converted from SI
        /// into the unit named by MeasurementName. MinVal and MaxVal are the data bounds and stand
        /// in for any stored bound that is an infinity.
        /// </summary>
        private static void AddCustomEntryToLegend(MainDataStructure mainData, List<SettingsData.LegendEntry> legend, ShadingVisualisationSettingsData shadingVisualisationSettings, double MinVal, double MaxVal, String MeasurementName, double timePeriod)
        {
            // One entry variable is reused for every range and for the zero swatch; each field
            // used is set again before each add.
            SettingsData.LegendEntry aLegendEntry = new SettingsData.LegendEntry();

            if (shadingVisualisationSettings.shadingVisualisationType == ShadingVisualisationSettingsData.ShadingVisualisationTypes.DiscreteRanges)
            {
                //Discrete Values
                for (int i = 0; i < shadingVisualisationSettings.shadingRanges.Count; i++)
                {
                    // A bound of negative infinity becomes MinVal and one of positive infinity
                    // becomes MaxVal, at both ends of a range. Example: a range from negative
                    // infinity to 5, with MinVal 1.234 and timePeriod 1, is labelled "1.23 - 5"
                    // when the conversion leaves values unchanged.
                    double MinValT = shadingVisualisationSettings.shadingRanges[i].minValue;
                    if (MinValT == double.NegativeInfinity)
                    {
                        MinValT = MinVal;
                    }
                    else if (MinValT == double.PositiveInfinity)
                    {
                        MinValT = MaxVal;
                    }

                    double MaxValT = shadingVisualisationSettings.shadingRanges[i].maxValue;
                    if (MaxValT == double.NegativeInfinity)
                    {
                        MaxValT = MinVal;
                    }
                    else if (MaxValT == double.PositiveInfinity)
                    {
                        MaxValT = MaxVal;
                    }

                    // Ranges are labelled from their substituted bounds, so an open-ended range
                    // shows the data's bound instead of an infinity.
                    aLegendEntry.Name = UnitService.Instance.ConvertFromSI(MinValT * timePeriod, MeasurementName).ToString("0.##") + " - " + UnitService.Instance.ConvertFromSI(MaxValT * timePeriod, MeasurementName).ToString("0.##");
                    aLegendEntry.BackColor = shadingVisualisationSettings.shadingRanges[i].colour;
                    aLegendEntry.isTextOnly = false;
                    aLegendEntry.isGraduated = false;
                    legend.Add(aLegendEntry);
                }

                //Zero
                if (!shadingVisualisationSettings.isZeroColorDefault)
                {
                    // A separate "0" swatch is listed only when the zero colour has been set away
                    // from its default.
                    aLegendEntry.Name = "0";
                    aLegendEntry.BackColor = shadingVisualisationSettings.zeroColor;
                    aLegendEntry.isTextOnly = false;
                    aLegendEntry.isGraduated = false;
                    legend.Add(aLegendEntry);
                }
            }
            else if (shadingVisualisationSettings.shadingVisualisationType == ShadingVisualisationSettingsData.ShadingVisualisationTypes.DiscreteValues)
            {
                //Discrete Values
                for (int i = 0; i < shadingVisualisationSettings.shadingValues.Count; i++)
                {
                    // The stored value text is used as the label as it is, with no unit
                    // conversion.
                    aLegendEntry.Name = shadingVisualisationSettings.shadingValues[i].value;
                    aLegendEntry.BackColor = shadingVisualisationSettings.shadingValues[i].colour;
                    aLegendEntry.isTextOnly = false;
                    aLegendEntry.isGraduated = false;
                    legend.Add(aLegendEntry);
                }

                //Non-found values
                if (!shadingVisualisationSettings.isNAColorSameAsZero)
                {
                    // An "N/A" swatch is listed only when its colour is set apart from the zero
                    // colour.
                    aLegendEntry.Name = "N/A";
                    aLegendEntry.BackColor = shadingVisualisationSettings.naColor;
                    aLegendEntry.isTextOnly = false;
                    aLegendEntry.isGraduated = false;
                    legend.Add(aLegendEntry);
                }
            }
            else if (shadingVisualisationSettings.shadingVisualisationType == ShadingVisualisationSettingsData.ShadingVisualisationTypes.GradientTwoColour ||
                     shadingVisualisationSettings.shadingVisualisationType == ShadingVisualisationSettingsData.ShadingVisualisationTypes.GradientThreeColour)
            {
                // Start, mid and end values get the same infinity substitution as the ranges
                // above.
                double MinVal1 = shadingVisualisationSettings.startValue;
                if (MinVal1 == double.NegativeInfinity)
                    MinVal1 = MinVal;
                else if (MinVal1 == double.PositiveInfinity)
                    MinVal1 = MaxVal;

                double ZeroVal1 = shadingVisualisationSettings.midValue;
                if (ZeroVal1 == double.NegativeInfinity)
                    ZeroVal1 = MinVal;
                else if (ZeroVal1 == double.PositiveInfinity)
                    ZeroVal1 = MaxVal;

                double MaxVal1 = shadingVisualisationSettings.endValue;
                if (MaxVal1 == double.NegativeInfinity)
                    MaxVal1 = MinVal;
                else if (MaxVal1 == double.PositiveInfinity)
                    MaxVal1 = MaxVal;

                aLegendEntry = new SettingsData.LegendEntry();
                aLegendEntry.isGraduated = true;
                // When isInterpolationRGB is false, the bar blends by hue.
                aLegendEntry.isInterpolateWithHue = !shadingVisualisationSettings.isInterpolationRGB;
                aLegendEntry.isBreakAtZero = false;
                aLegendEntry.ColorMin = shadingVisualisationSettings.startColour;
                aLegendEntry.ColorZero = shadingVisualisationSettings.midColour;
                aLegendEntry.ColorMax = shadingVisualisationSettings.endColour;
                // This overwrites the false set just above: only a three-colour gradient breaks at
                // the mid value, using ColorZero and ZeroVal.
                aLegendEntry.isBreakAtZero = shadingVisualisationSettings.shadingVisualisationType == ShadingVisualisationSettingsData.ShadingVisualisationTypes.GradientThreeColour;
                // When MinVal is double.MaxValue and MaxVal is double.MinValue, the stored values
                // are not converted and the bar falls back to 0 to 1, with ZeroVal left at its
                // initial value.
                if ((MinVal != double.MaxValue) || (MaxVal != double.MinValue))
                {
                    aLegendEntry.MinVal = UnitService.Instance.ConvertFromSI(MinVal1 * timePeriod, MeasurementName);
                    aLegendEntry.MaxVal = UnitService.Instance.ConvertFromSI(MaxVal1 * timePeriod, MeasurementName);
                    aLegendEntry.ZeroVal = UnitService.Instance.ConvertFromSI(ZeroVal1 * timePeriod, MeasurementName);
                }
                else
                {
                    aLegendEntry.MinVal = 0;
                    aLegendEntry.MaxVal = 1;
                }
                legend.Add(aLegendEntry);

                //Zero
                if (!shadingVisualisationSettings.isZeroColorDefault)
                {
                    // The gradient entry itself is rewritten into a flat "0" swatch and added
                    // again.
                    aLegendEntry.Name = "0";
                    aLegendEntry.BackColor = shadingVisualisationSettings.zeroColor;
                    aLegendEntry.isTextOnly = false;
                    aLegendEntry.isGraduated = false;
                    legend.Add(aLegendEntry);
                }
            }
        }

        /// <summary>
        /// Adds a flat, unhatched swatch to aLegendList unless an entry with both the same Name and
        /// the same BackColor is already there. The same name with a different colour is added as a
        /// second entry.
        /// </summary>
        private static void AddLegendToList(List<SettingsData.LegendEntry> aLegendList, string Name, Color aColor)
        {
            SettingsData.LegendEntry aLegendEntry;

            bool found = false;
            for (int i = 0; i < aLegendList.Count; i++)
            {
                aLegendEntry = (SettingsData.LegendEntry)aLegendList[i];
                if (aLegendEntry.Name == Name && aLegendEntry.BackColor == aColor)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                aLegendEntry = new SettingsData.LegendEntry();
                aLegendEntry.Name = Name;
                aLegendEntry.isHatched = false;
                aLegendEntry.BackColor = aColor;
                aLegendEntry.isTextOnly = false;
                aLegendList.Add(aLegendEntry);
            }
        }

        /// <summary>
        /// Finds a plugin statistic that is flagged for block shading and whose Caption equals
        /// ShadingVariableName, and returns that statistic's own visualisation settings. iPlugin
        /// and jPlugin give the plugin list index and field index of the match; both stay -1 when
        /// nothing matches. The result is null when nothing matches, when the field does not
        /// implement IStatsDataFieldExtended, or when its settings are null or not a
        /// ShadingVisualisationSettingsData.
        /// </summary>
        private static ShadingVisualisationSettingsData GetDefaultPluginVisualizationSettingsData(MainDataStructure mainData, String ShadingVariableName, out int iPlugin, out int jPlugin)
        {
            iPlugin = jPlugin = -1;
            ShadingVisualisationSettingsData shadingVisualisationSettingsData = null;
            for (int i = 0; i < mainData.Stats.PluginStats.Count; i++)
            {
                // Plugin lists that are null are skipped.
                if (mainData.Stats.PluginStats[i] != null)
                {
                    for (int j = 0; j < mainData.Stats.PluginStats[i].Count; j++)
                    {
                        if (mainData.Stats.PluginStats[i][j].isBlockShading && mainData.Stats.PluginStats[i][j].Caption == ShadingVariableName)
                        {
                            iPlugin = i;
                            jPlugin = j;
                            TorraVia.PluginManager.Interfaces.DataStructures.IStatsDataFieldExtended aIStatsDataFieldExtended = mainData.Stats.PluginStats[i][j] as TorraVia.PluginManager.Interfaces.DataStructures.IStatsDataFieldExtended;
                            if (aIStatsDataFieldExtended != null && aIStatsDataFieldExtended.ShadingVisualisationSettingsData != null)
                            {
                                shadingVisualisationSettingsData = aIStatsDataFieldExtended.ShadingVisualisationSettingsData as ShadingVisualisationSettingsData;
                            }
                            // This break leaves only the inner loop, so the scan goes on through
                            // later plugin lists, and a later match replaces iPlugin and jPlugin.
                            break;
                        }
                    }
                }
            }

            return shadingVisualisationSettingsData;
        }
    }
}
