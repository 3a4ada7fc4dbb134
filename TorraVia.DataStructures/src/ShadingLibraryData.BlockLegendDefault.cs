/*
 * Builds the block section of the map legend for the current block shading mode by appending
 * LegendEntry items to mainData.Settings.BlockLegend. A single switch on
 * BlockShadingSettings.BlockShadingType picks the layout. Most modes add a text-only heading, then
 * one of three things: fixed colour swatches, swatches gathered from the model (land uses, groups,
 * phases, custom strings), or one graduated entry spanning MinVal to MaxVal converted into display
 * units. The method only appends and never clears the legend, so the legend's starting contents
 * and its order against other sections depend on the caller. Route shading settings are read only
 * to choose the heading text for group and phase shading.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Settings;
using TorraVia.Utils;
using TorraVia.Units;
using PluginCommon = TorraVia.PluginManager.Interfaces.DataStructures.Common;

namespace TorraVia.DataStructures
{
    public partial class ShadingLibraryData
    {
        /// <summary>
        /// MinVal and MaxVal arrive in SI units and are passed through ConvertFromSI, except in the
        /// Custom case, which uses them as given. AppliesTo prefixes each heading, and
        /// AppliesToRoutes replaces it only for Group and Phase shading when routes are shaded the
        /// same way. CustomNames and CustomColors are read only by the Custom string case. A
        /// shading type not matched by any case adds nothing.
        /// </summary>
        private static void AddBlockEntiresToLegendDefault(MainDataStructure mainData, BlockShadingSettingsData BlockShadingSettings, RouteShadingSettingsData RouteShadingSettings, CustomVariableDesciptionData aCustomVariableDesciptionData, List<string> CustomNames, List<Color> CustomColors, double MinVal, double MaxVal, string AppliesTo, string AppliesToRoutes)
        {
            // The measurement name is resolved once before the switch and serves both unit symbol
            // lookup and ConvertFromSI. Cases that use fixed names such as "Length", or the
            // plugin's own measurement, ignore it.
            string mVarType = BlockShadingSettingsData.GetMeasurementFromShading(BlockShadingSettings.BlockShadingType);
            

            // One entry variable is reused for many additions in each case. Properties set for an
            // earlier entry, such as isGraduated, BackColor or the range fields, stay set on the
            // variable until overwritten. Graduated entries therefore start from a new
            // LegendEntry.
            SettingsData.LegendEntry aEntry = new SettingsData.LegendEntry();

            switch (BlockShadingSettings.BlockShadingType)
            {
                case BlockShadingSettingsData.BlockShadingTypes.LandUse:
                    {
                        // The land-use heading is added first, so it sits above every use swatch
                        // gathered by the loops below.
                        aEntry.Name = AppliesTo + ": Land Use";
                        aEntry.isTextOnly = true;
                        mainData.Settings.BlockLegend.Add(aEntry);
                        // Every block contributes to the land-use list. Each use is handed to
                        // AddLegendToList with the colour that mainData.Blocks.GetUseColour gives
                        // for that block and use.
                        for (int i = 0; i < mainData.Blocks.Count; i++)
                        {
                            BlockData aBlock = mainData.Blocks[i];

                            // Buildings and perimeter mixed-use blocks carry uses per floor, so
                            // they are walked floor by floor. Every other block type reports a
                            // single block-level use in the else branch.
                            if (aBlock.Type == BlockData.BlockTypes.Building || aBlock.Type == BlockData.BlockTypes.PerimeterMixedUse)
                            {
                                // Floors are indexed from minus the basement count up to the top
                                // floor. For example, 2 basements and 3 floors give f = -2, -1, 0,
                                // 1, 2, so five floors are visited through GetIndexedFloorData.
                                for (int f = -aBlock.NumberOfBasements; f <= aBlock.NumberOfFloors - 1; f++)
                                {
                                    FloorData aFloor = aBlock.GetIndexedFloorData(f);

                                    // Per-subdivision uses are read only for Building blocks whose
                                    // floor has more than one subdivision. A perimeter mixed-use
                                    // floor, or a floor with a single subdivision, falls through
                                    // to the floor-level use below.
                                    if (aBlock.Type == BlockData.BlockTypes.Building && aFloor.Subdivs.Count > 1)
                                    {
                                        for (int s = 0; s <= aFloor.Subdivs.Count - 1; s++)
                                        {
                                            // In the subdivision path, a subdivision flagged as
                                            // having no land use is skipped before the custom-use
                                            // check. A custom use then shows its library name,
                                            // looked up by CustomLandUseID. A built-in use shows
                                            // the text from UseTypeToString.
                                            if (!aFloor.Subdivs[s].Data.isLandUseNone)
                                            {
                                                if (aFloor.Subdivs[s].Data.isCustomLandUse)
                                                {
                                                    AddLegendToList(mainData.Settings.BlockLegend, CustomLandUsesLibraryData.Instance.GetLandUseFromID(aFloor.Subdivs[s].Data.CustomLandUseID).Name, mainData.Blocks.GetUseColour(aBlock, aFloor.Subdivs[s].Data, true));
                                                }
                                                else
                                                {
                                                    AddLegendToList(mainData.Settings.BlockLegend, FloorData.UseTypeToString(aFloor.Subdivs[s].Data.Use), mainData.Blocks.GetUseColour(aBlock, aFloor.Subdivs[s].Data, true));
                                                }
                                            }
                                        }
                                    }
                                    else if (aFloor.isCustomLandUse)
                                    {
                                        // At floor level the custom flag is tested before the
                                        // no-land-use flag. A floor marked custom is therefore
                                        // listed under its custom library name whatever
                                        // isLandUseNone holds.
                                        AddLegendToList(mainData.Settings.BlockLegend, CustomLandUsesLibraryData.Instance.GetLandUseFromID(aFloor.CustomLandUseID).Name, mainData.Blocks.GetUseColour(aBlock, aFloor, true));
                                    }
                                    else if (!aFloor.isLandUseNone)
                                    {
                                        // A built-in floor use is named with UseTypeToString and
                                        // coloured with the overload that takes the block, the
                                        // floor and true.
                                        AddLegendToList(mainData.Settings.BlockLegend, FloorData.UseTypeToString(aFloor.Use), mainData.Blocks.GetUseColour(aBlock, aFloor, true));
                                    }
                                }
                            }
                            else
                            {
                                // Non-building blocks pass their own use text and the block-only
                                // GetUseColour overload, so no floor data is consulted for them.
                                AddLegendToList(mainData.Settings.BlockLegend, aBlock.GetUseTypeString(), mainData.Blocks.GetUseColour(aBlock, true));
                            }
                        }

                        // City items add the uses of their mixed-use floors as well. These are
                        // indexed from 0 over MixedUseFloorData with no basement offset, and are
                        // coloured by the floor-only GetUseColour overload.
                        for (int i = 0; i < mainData.CityItems.Count; i++)
                        {
                            for (int f = 0; f < mainData.CityItems[i].CityItemBlockData.MixedUseFloorData.Count; f++)
                            {
                                FloorData aFloor = mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[f];
                                if (aFloor.isCustomLandUse)
                                {
                                    AddLegendToList(mainData.Settings.BlockLegend, CustomLandUsesLibraryData.Instance.GetLandUseFromID(aFloor.CustomLandUseID).Name, mainData.Blocks.GetUseColour(aFloor));
                                }
                                else if (!aFloor.isLandUseNone)
                                {
                                    AddLegendToList(mainData.Settings.BlockLegend, FloorData.UseTypeToString(aFloor.Use), mainData.Blocks.GetUseColour(aFloor));
                                }
                            }
                        }
                    }
                    break;
                case BlockShadingSettingsData.BlockShadingTypes.Group:
                    {
                        // When routes are shaded by group too, the heading uses the
                        // AppliesToRoutes prefix, so one heading can cover both blocks and routes.
                        if (RouteShadingSettings.RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Group)
                        {
                            aEntry.Name = AppliesToRoutes + ": " + GroupData.NAME_OF_ITEM_SINGULAR;
                        }
                        else
                        {
                            aEntry.Name = AppliesTo + ": " + GroupData.NAME_OF_ITEM_SINGULAR;
                        }
                        aEntry.isTextOnly = true;
                        mainData.Settings.BlockLegend.Add(aEntry);
                        // One swatch is added per group, using its Name and ColorGroup in list
                        // order. With no groups, only the heading is added.
                        for (int i = 0; i < mainData.Groups.Count; i++)
                        {
                            aEntry.Name = mainData.Groups[i].Name;
                            aEntry.BackColor = mainData.Groups[i].ColorGroup;
                            aEntry.isTextOnly = false;
                            mainData.Settings.BlockLegend.Add(aEntry);
                        }
                    }
                    break;
                case BlockShadingSettingsData.BlockShadingTypes.Phase:
                    {

                        // Phase shading mirrors group shading. The heading switches to
                        // AppliesToRoutes when routes are also shaded by phase, then one swatch
                        // follows per phase using ColorPhase.
                        if (RouteShadingSettings.RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Phase)
                        {
                            aEntry.Name = AppliesToRoutes + ": Phase";
                        }
                        else
                        {
                            aEntry.Name = AppliesTo + ": Phase";
                        }
                        aEntry.isTextOnly = true;
                        mainData.Settings.BlockLegend.Add(aEntry);
                        for (int i = 0; i < mainData.Phases.Count; i++)
                        {
                            aEntry.Name = mainData.Phases[i].Name;
                            aEntry.BackColor = mainData.Phases[i].ColorPhase;
                            aEntry.isTextOnly = false;
                            mainData.Settings.BlockLegend.Add(aEntry);
                        }

                    }
                    break;
                case BlockShadingSettingsData.BlockShadingTypes.NoStoreys:
                    {
                        // Storey shading uses a fixed set of swatches: a heading, a white "None"
                        // entry, then one colour per storey label. Nothing here depends on the
                        // model's data or on MinVal and MaxVal.
                        aEntry.Name = AppliesTo + ": Number of Storeys";
                        aEntry.isTextOnly = true;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "None";
                        aEntry.BackColor = Color.FromArgb(255, 255, 255);
                        aEntry.isTextOnly = false;
                        // isGraduated is cleared once here and stays false on the reused variable
                        // for every storey swatch that follows.
                        aEntry.isGraduated = false;
                        mainData.Settings.BlockLegend.Add(aEntry);
                        aEntry.Name = "1";
                        aEntry.BackColor = Color.FromArgb(128, 255, 0);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "2";
                        aEntry.BackColor = Color.FromArgb(0, 255, 255);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "3";
                        aEntry.BackColor = Color.FromArgb(243, 174, 12);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "4";
                        aEntry.BackColor = Color.FromArgb(247, 80, 9);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "5";
                        aEntry.BackColor = Color.FromArgb(184, 0, 0);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "6 or above";
                        aEntry.BackColor = Color.FromArgb(166, 0, 122);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "10 or above";
                        aEntry.BackColor = Color.FromArgb(72, 0, 52);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);
                    }
                    break;
                case BlockShadingSettingsData.BlockShadingTypes.NoStoreysHiRise:
                    {
                        // This high-rise variant lists finer bands up to "100 or above". Its
                        // colours are given as packed ARGB integers through the
                        // Color.FromArgb(int) overload.
                        aEntry.Name = AppliesTo + ": by Number of Storeys";
                        aEntry.isTextOnly = true;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "None";
                        // The white "None" swatch also clears isGraduated once for all the bands
                        // after it.
                        aEntry.isGraduated = false;
                        aEntry.BackColor = Color.FromArgb(255, 255, 255);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);
                        aEntry.Name = "1";
                        aEntry.BackColor = Color.FromArgb(-4128832);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "2";
                        aEntry.BackColor = Color.FromArgb(-8323200);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "3";
                        aEntry.BackColor = Color.FromArgb(-16711936);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "4";
                        aEntry.BackColor = Color.FromArgb(-128);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "5";
                        aEntry.BackColor = Color.FromArgb(-256);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "6";
                        aEntry.BackColor = Color.FromArgb(-4145152);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);


                        aEntry.Name = "7 to 9";
                        aEntry.BackColor = Color.FromArgb(-16256);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "10 to 14";
                        aEntry.BackColor = Color.FromArgb(-32768);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "15 to 19";
                        aEntry.BackColor = Color.FromArgb(-4177920);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "20 to 24";
                        aEntry.BackColor = Color.FromArgb(-65536);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "25 to 49";
                        aEntry.BackColor = Color.FromArgb(-16129);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "50 to 74";
                        aEntry.BackColor = Color.FromArgb(-32513);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "75 to 99";
                        aEntry.BackColor = Color.FromArgb(-4194112);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = "100 or above";
                        aEntry.BackColor = Color.FromArgb(-2039584);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                    }
                    break;
                case BlockShadingSettingsData.BlockShadingTypes.Conservation:
                    {
                        // Conservation shading lists a white "None" swatch, then the grades in a
                        // fixed order. Each label comes from ConservationValueTypeToString, so
                        // label text is defined there and not here.
                        aEntry.Name = AppliesTo + ": Conservation Value";
                        aEntry.isTextOnly = true;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = (FloorData.ConservationValueTypeToString(FloorData.ConservationValueTypes.None)).ToString();
                        aEntry.BackColor = Color.FromArgb(255, 255, 255);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = (FloorData.ConservationValueTypeToString(FloorData.ConservationValueTypes.GradeA)).ToString();
                        aEntry.BackColor = Color.FromArgb(131, 6, 255);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = (FloorData.ConservationValueTypeToString(FloorData.ConservationValueTypes.GradeB)).ToString();
                        aEntry.BackColor = Color.FromArgb(192, 130, 225);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = (FloorData.ConservationValueTypeToString(FloorData.ConservationValueTypes.GradeC)).ToString();
                        aEntry.BackColor = Color.FromArgb(130, 200, 220);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        aEntry.Name = (FloorData.ConservationValueTypeToString(FloorData.ConservationValueTypes.Local)).ToString();
                        aEntry.BackColor = Color.FromArgb(228, 179, 73);
                        aEntry.isTextOnly = false;
                        mainData.Settings.BlockLegend.Add(aEntry);
                    }
                    break;
                // These measures share one layout: a heading with an optional unit, a white "None"
                // swatch, then a single graduated entry from MinVal to MaxVal.
                case BlockShadingSettingsData.BlockShadingTypes.NetResDensity:
                case BlockShadingSettingsData.BlockShadingTypes.NetHabResDensity:
                case BlockShadingSettingsData.BlockShadingTypes.CO2Emissions:
                case BlockShadingSettingsData.BlockShadingTypes.DailyTrips:
                case BlockShadingSettingsData.BlockShadingTypes.PopulationDensity:
                case BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio:
                case BlockShadingSettingsData.BlockShadingTypes.UnitFloorArea:

                    aEntry.Name = AppliesTo + ": " + BlockShadingSettingsData.BlockShadingTypesToString((BlockShadingSettingsData.BlockShadingTypes)BlockShadingSettings.BlockShadingType);
                    // The unit symbol is appended for every measure in this group except the two
                    // residential densities and floor area ratio, which get a bare heading.
                    if (BlockShadingSettings.BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.NetResDensity && BlockShadingSettings.BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.NetHabResDensity && BlockShadingSettings.BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio)
                    {
                        aEntry.Name += " (" + UnitService.Instance.GetCurrentSymbol(mVarType) + ")";
                    }
                    aEntry.isTextOnly = true;
                    mainData.Settings.BlockLegend.Add(aEntry);

                    // "None" is added before the graduated entry here, whereas the appraisal cases
                    // add it after.
                    aEntry.Name = "None";
                    aEntry.isGraduated = false;
                    aEntry.BackColor = Color.FromArgb(255, 255, 255);
                    aEntry.isTextOnly = false;
                    mainData.Settings.BlockLegend.Add(aEntry);

                    // A new entry is created so no swatch settings carry into the graduated bar.
                    // Its Name is the measure's own text without the AppliesTo prefix.
                    aEntry = new SettingsData.LegendEntry();
                    aEntry.isGraduated = true;
                    aEntry.isInterpolateWithHue = true;
                    aEntry.isBreakAtZero = false;
                    aEntry.Name = BlockShadingSettingsData.BlockShadingTypesToString((BlockShadingSettingsData.BlockShadingTypes)BlockShadingSettings.BlockShadingType);
                    // The colour is interpolated by hue from ColorMin at MinVal to ColorMax at
                    // MaxVal, with no separate colour at zero.
                    aEntry.ColorMin = Colours.ColorFromHSL(0.47058823529411764, 0.8627450980392157, 0.47058823529411764);
                    aEntry.ColorMax = Colours.ColorFromHSL(0.0, 0.8627450980392157, 0.47058823529411764);
                    // The pair (MinVal = double.MaxValue, MaxVal = double.MinValue) is treated as
                    // no range, and the bar falls back to 0 to 1. If either value differs from
                    // that pair, both are converted from SI into the measurement's display unit.
                    if (MinVal != double.MaxValue || MaxVal != double.MinValue)
                    {
                        aEntry.MinVal = UnitService.Instance.ConvertFromSI(MinVal, mVarType);
                        aEntry.MaxVal = UnitService.Instance.ConvertFromSI(MaxVal, mVarType);
                    }
                    else
                    {
                        aEntry.MinVal = 0.0;
                        aEntry.MaxVal = 1.0;
                    }

                    mainData.Settings.BlockLegend.Add(aEntry);
                    break;
                case BlockShadingSettingsData.BlockShadingTypes.NetElecUse:
                case BlockShadingSettingsData.BlockShadingTypes.GasUse:
                case BlockShadingSettingsData.BlockShadingTypes.WaterUse:
                case BlockShadingSettingsData.BlockShadingTypes.RefuseGeneration:
                    // The heading unit carries a "/year" suffix, which the graduated range below
                    // matches by scaling.
                    aEntry.Name = AppliesTo + ": " + BlockShadingSettingsData.BlockShadingTypesToString((BlockShadingSettingsData.BlockShadingTypes)BlockShadingSettings.BlockShadingType) + " (" + UnitService.Instance.GetCurrentSymbol(mVarType) + "/year)";
                    aEntry.isTextOnly = true;
                    mainData.Settings.BlockLegend.Add(aEntry);

                    aEntry.Name = "None";
                    aEntry.isGraduated = false;
                    aEntry.BackColor = Color.White;
                    aEntry.isTextOnly = false;
                    mainData.Settings.BlockLegend.Add(aEntry);

                    // The graduated entry is skipped when both bounds are 0, or when they are
                    // still the no-range pair. In either case only the heading and the white
                    // "None" swatch are added.
                    if (MaxVal != 0 || MinVal != 0)
                    {
                        if (MinVal != double.MaxValue || MaxVal != double.MinValue)
                        {
                            aEntry = new SettingsData.LegendEntry();
                            aEntry.isTextOnly = false;
                            aEntry.isGraduated = true;
                            aEntry.isInterpolateWithHue = true;
                            // This bar breaks at zero: ColorZero sits between ColorMin and
                            // ColorMax. ZeroVal is not set here, so it keeps whatever a new
                            // LegendEntry starts with.
                            aEntry.isBreakAtZero = true;
                            aEntry.ColorMin = Colours.ColorFromHSL(0.0, 0.8627450980392157, 0.47058823529411764);
                            aEntry.ColorZero = Colours.ColorFromHSL(0.15686274509803921, 0.8627450980392157, 0.47058823529411764);
                            aEntry.ColorMax = Colours.ColorFromHSL(0.35294117647058826, 0.8627450980392157, 0.47058823529411764);
                            // Each converted bound is multiplied by 365 to match the per-year
                            // heading. For example, a converted maximum of 2 becomes 730.
                            aEntry.MinVal = 365.0 * UnitService.Instance.ConvertFromSI(MinVal, mVarType);
                            aEntry.MaxVal = 365.0 * UnitService.Instance.ConvertFromSI(MaxVal, mVarType);
                            mainData.Settings.BlockLegend.Add(aEntry);
                        }
                    }
                    break;
                // Net position and parking balance are signed, so they get a three-colour bar that
                // breaks at zero, and a range that always spans zero.
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPositionPerArea:
                case BlockShadingSettingsData.BlockShadingTypes.ParkingNet:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPosition:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPresentValue:
                    aEntry.Name = AppliesTo + ": " + BlockShadingSettingsData.BlockShadingTypesToString((BlockShadingSettingsData.BlockShadingTypes)BlockShadingSettings.BlockShadingType) + " (" + UnitService.Instance.GetCurrentSymbol(mVarType) + ")";
                    aEntry.isTextOnly = true;
                    mainData.Settings.BlockLegend.Add(aEntry);

                    aEntry = new SettingsData.LegendEntry();
                    aEntry.isGraduated = true;
                    aEntry.isInterpolateWithHue = false;
                    aEntry.isBreakAtZero = true;
                    // Fixed colours are used without hue interpolation: DarkRed at the minimum,
                    // Yellow at ZeroVal 0 and DarkGreen at the maximum.
                    aEntry.ColorMin = Color.DarkRed;
                    aEntry.ColorZero = Color.Yellow;
                    aEntry.ColorMax = Color.DarkGreen;
                    aEntry.MinVal = UnitService.Instance.ConvertFromSI(MinVal, mVarType);
                    aEntry.MaxVal = UnitService.Instance.ConvertFromSI(MaxVal, mVarType);
                    aEntry.ZeroVal = 0.0;
                    // The range falls back to -10 to 10 in three situations. The first is when
                    // both converted bounds are 0. The second is when the bounds are still the
                    // no-range pair, and the third is when they are the full double range with
                    // MinVal at double.MinValue and MaxVal at double.MaxValue.
                    if (((aEntry.MaxVal == 0.0 && aEntry.MinVal == 0.0)) || (MinVal == double.MaxValue && MaxVal == double.MinValue) || (MinVal == double.MinValue && MaxVal == double.MaxValue))
                    {
                        aEntry.MinVal = -10;
                        aEntry.MaxVal = 10;
                    }

                    // Each side is widened to at least a tenth of the larger magnitude, so zero
                    // always lies inside the bar. For example, converted bounds -2 and 50 give a
                    // largest value of 50 and a final range of -5 to 50. The fallback -10 to 10
                    // stays -10 to 10.
                    double aLargestAppraisalValue = System.Math.Max(System.Math.Abs(aEntry.MaxVal), System.Math.Abs(aEntry.MinVal));
                    aEntry.MinVal = System.Math.Min(-0.1 * aLargestAppraisalValue, aEntry.MinVal);
                    aEntry.MaxVal = System.Math.Max(0.1 * aLargestAppraisalValue, aEntry.MaxVal);
                    mainData.Settings.BlockLegend.Add(aEntry);

                    // "None" comes after the graduated bar and reuses the same variable. It keeps
                    // the colours and range just set, and is marked non-graduated with a white
                    // back colour.
                    aEntry.Name = "None";
                    aEntry.isGraduated = false;
                    aEntry.BackColor = Color.FromArgb(255, 255, 255);
                    aEntry.isTextOnly = false;
                    mainData.Settings.BlockLegend.Add(aEntry);

                    break;
                // Income-type measures are drawn from 0 up to the converted MaxVal, going from
                // Yellow to DarkGreen. MinVal is not used in this case.
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncomePerArea:
                case BlockShadingSettingsData.BlockShadingTypes.Parking:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncome:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalSale:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalIncome:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalRental:
                    aEntry.Name = AppliesTo + ": " + BlockShadingSettingsData.BlockShadingTypesToString((BlockShadingSettingsData.BlockShadingTypes)BlockShadingSettings.BlockShadingType) + " (" + UnitService.Instance.GetCurrentSymbol(mVarType) + ")";
                    aEntry.isTextOnly = true;
                    mainData.Settings.BlockLegend.Add(aEntry);

                    aEntry = new SettingsData.LegendEntry();
                    aEntry.isGraduated = true;
                    aEntry.isInterpolateWithHue = false;
                    aEntry.isBreakAtZero = false;
                    aEntry.ColorMin = Color.Yellow;
                    aEntry.ColorMax = Color.DarkGreen;
                    aEntry.MinVal = 0;
                    aEntry.MaxVal = UnitService.Instance.ConvertFromSI(MaxVal, mVarType);
                    // A converted maximum of exactly 0 is replaced by 20, so the bar never spans
                    // zero width.
                    if (aEntry.MaxVal == 0)
                    {
                        aEntry.MaxVal = 20.0;
                    }
                    mainData.Settings.BlockLegend.Add(aEntry);

                    aEntry.Name = "None";
                    aEntry.BackColor = Color.White;
                    aEntry.isGraduated = false;
                    aEntry.isTextOnly = false;
                    mainData.Settings.BlockLegend.Add(aEntry);

                    break;
                // Cost-type measures use the same 0-to-maximum layout as income, but the bar runs
                // from Yellow to DarkRed.
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCostPerArea:
                case BlockShadingSettingsData.BlockShadingTypes.ParkingRequired:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalConstruction:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCost:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalCost:
                    aEntry.Name = AppliesTo + ": " + BlockShadingSettingsData.BlockShadingTypesToString((BlockShadingSettingsData.BlockShadingTypes)BlockShadingSettings.BlockShadingType) + " (" + UnitService.Instance.GetCurrentSymbol(mVarType) + ")";
                    aEntry.isTextOnly = true;
                    mainData.Settings.BlockLegend.Add(aEntry);

                    aEntry = new SettingsData.LegendEntry();
                    aEntry.isGraduated = true;
                    aEntry.isInterpolateWithHue = false;
                    aEntry.isBreakAtZero = false;
                    aEntry.ColorMin = Color.Yellow;
                    aEntry.ColorMax = Color.DarkRed;
                    aEntry.MinVal = 0;
                    aEntry.MaxVal = UnitService.Instance.ConvertFromSI(MaxVal, mVarType);
                    // As with income, a zero converted maximum becomes 20, so the cost bar keeps a
                    // usable range.
                    if (aEntry.MaxVal == 0)
                    {
                        aEntry.MaxVal = 20.0;
                    }
                    mainData.Settings.BlockLegend.Add(aEntry);

                    aEntry.Name = "None";
                    aEntry.isGraduated = false;
                    aEntry.BackColor = Color.White;
                    aEntry.isTextOnly = false;
                    mainData.Settings.BlockLegend.Add(aEntry);

                    break;
                case BlockShadingSettingsData.BlockShadingTypes.Plugin:
                    {
                        // The plugin variable is located by name. The out indices select its entry
                        // in mainData.Stats.PluginStats, and the returned settings, when not null,
                        // describe how it should be shown.
                        ShadingVisualisationSettingsData aVisSett = ShadingLibraryData.GetDefaultPluginVisualizationSettingsData(mainData, BlockShadingSettings.BlockShadingVariableName, out int rVariableGroupIndex, out int rVariableIndex);

                        // If either index is negative, the variable was not found and the plugin
                        // case adds nothing, not even a heading.
                        if (rVariableGroupIndex >= 0 && rVariableIndex >= 0)
                        {
                            aEntry.Name = AppliesTo + ": " + BlockShadingSettings.BlockShadingVariableName;
                            // Without visualisation settings, the built-in layout applies only to
                            // Double variables. For any other field type this branch adds nothing.
                            if (aVisSett == null)
                            {
                                if (mainData.Stats.PluginStats[rVariableGroupIndex][rVariableIndex].Type == PluginCommon.BasicFieldTypes.Double)
                                {
                                    // The unit suffix is added only when the measurement has a
                                    // non-empty current symbol. It joins the symbol, the
                                    // unit-modifier text and the time-interval text inside one
                                    // pair of brackets.
                                    if (UnitService.Instance.GetCurrentSymbol(mainData.Stats.PluginStats[rVariableGroupIndex][rVariableIndex].MeasurementName) != "")
                                    {
                                        aEntry.Name += " (" + UnitService.Instance.GetCurrentSymbol(mainData.Stats.PluginStats[rVariableGroupIndex][rVariableIndex].MeasurementName) + PluginCommon.UnitModifierToString(mainData.Stats.PluginStats[rVariableGroupIndex][rVariableIndex].UnitModifier) + PluginCommon.TimeIntervalToString(mainData.Stats.PluginStats[rVariableGroupIndex][rVariableIndex].TimeInterval) + ")";
                                    }
                                    aEntry.isTextOnly = true;
                                    mainData.Settings.BlockLegend.Add(aEntry);

                                    aEntry.Name = "None";
                                    aEntry.isGraduated = false;
                                    aEntry.BackColor = Color.White;
                                    aEntry.isTextOnly = false;
                                    mainData.Settings.BlockLegend.Add(aEntry);

                                    // This uses the same guard as the utility measures: no
                                    // graduated bar when both bounds are 0 or are the no-range
                                    // pair. The bounds are converted using the plugin's own
                                    // measurement name, not mVarType.
                                    if (MaxVal != 0 || MinVal != 0)
                                    {
                                        if (MinVal != double.MaxValue || MaxVal != double.MinValue)
                                        {
                                            aEntry = new SettingsData.LegendEntry();
                                            aEntry.isTextOnly = false;
                                            aEntry.isGraduated = true;
                                            aEntry.isInterpolateWithHue = true;
                                            aEntry.isBreakAtZero = false;
                                            aEntry.ColorMin = Colours.ColorFromHSL(0.0, 0.8627450980392157, 0.47058823529411764);
                                            aEntry.ColorMax = Colours.ColorFromHSL(0.7843137254901961, 0.8627450980392157, 0.47058823529411764);
                                            aEntry.MinVal = UnitService.Instance.ConvertFromSI(MinVal, mainData.Stats.PluginStats[rVariableGroupIndex][rVariableIndex].MeasurementName);
                                            aEntry.MaxVal = UnitService.Instance.ConvertFromSI(MaxVal, mainData.Stats.PluginStats[rVariableGroupIndex][rVariableIndex].MeasurementName);
                                            mainData.Settings.BlockLegend.Add(aEntry);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When visualisation settings exist, the whole legend for this
                                // variable is built by AddCustomEntryToLegend. It receives the raw
                                // SI bounds, the plugin measurement name and a factor of 1.0. The
                                // heading text assigned above is not added by this method on this
                                // path.
                                AddCustomEntryToLegend(mainData, mainData.Settings.BlockLegend, aVisSett, MinVal, MaxVal, mainData.Stats.PluginStats[rVariableGroupIndex][rVariableIndex].MeasurementName, 1.0);
                            }

                        }

                    }
                    break;
                case BlockShadingSettingsData.BlockShadingTypes.Custom:
                    // Without a custom variable description the Custom case adds nothing.
                    // Otherwise the heading uses the description's Name, and the DataType selects
                    // one of the blocks below.
                    if (aCustomVariableDesciptionData != null)
                    {
                        aEntry.Name = AppliesTo + ": " + aCustomVariableDesciptionData.Name;
                        aEntry.isTextOnly = true;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                        {
                            // Double custom variables use MinVal and MaxVal unconverted. The bar
                            // is skipped when both are 0 or are the no-range pair.
                            if (MaxVal != 0 || MinVal != 0)
                            {
                                if (MinVal != double.MaxValue || MaxVal != double.MinValue)
                                {
                                    aEntry = new SettingsData.LegendEntry();
                                    aEntry.isTextOnly = false;
                                    aEntry.isGraduated = true;
                                    aEntry.isInterpolateWithHue = true;
                                    aEntry.isBreakAtZero = false;
                                    aEntry.ColorMin = Colours.ColorFromHSL(0.0, 0.8627450980392157, 0.47058823529411764);
                                    aEntry.ColorMax = Colours.ColorFromHSL(0.7843137254901961, 0.8627450980392157, 0.47058823529411764);
                                    aEntry.MinVal = MinVal;
                                    aEntry.MaxVal = MaxVal;
                                    mainData.Settings.BlockLegend.Add(aEntry);
                                }

                            }
                        }
                        if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                        {
                            // Bool variables get two fixed swatches, "True" and "False", written
                            // onto the reused heading variable with its text-only flag cleared.
                            aEntry.Name = "True";
                            aEntry.BackColor = Color.WhiteSmoke;
                            aEntry.isTextOnly = false;
                            mainData.Settings.BlockLegend.Add(aEntry);

                            aEntry.Name = "False";
                            aEntry.BackColor = Color.DarkGray;
                            aEntry.isTextOnly = false;
                            mainData.Settings.BlockLegend.Add(aEntry);
                        }
                        if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.String)
                        {
                            aEntry.Name = "None";
                            aEntry.isGraduated = false;
                            aEntry.BackColor = Color.White;
                            aEntry.isTextOnly = false;
                            mainData.Settings.BlockLegend.Add(aEntry);
                            // At most the first 50 names are listed, and empty names are skipped.
                            // CustomColors is read at the same index, so it must be at least as
                            // long as the names considered. For example, 60 names give entries
                            // only for indices 0 to 49.
                            for (int i = 0; i < System.Math.Min(50, CustomNames.Count); i++)
                            {
                                if (CustomNames[i] != "")
                                {
                                    aEntry.Name = CustomNames[i];
                                    aEntry.BackColor = CustomColors[i];
                                    aEntry.isTextOnly = false;
                                    mainData.Settings.BlockLegend.Add(aEntry);
                                }
                            }
                        }
                        if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
                        {

                            aEntry.Name = "None";
                            aEntry.isGraduated = false;
                            aEntry.BackColor = Color.White;
                            aEntry.isTextOnly = false;
                            mainData.Settings.BlockLegend.Add(aEntry);
                            // A null choice array leaves only the "None" swatch.
                            if (aCustomVariableDesciptionData.StringArrayChoices != null)
                            {
                                for (int i = 0; i < aCustomVariableDesciptionData.StringArrayChoices.Length; i++)
                                {
                                    if (aCustomVariableDesciptionData.StringArrayChoices[i] != "")
                                    {
                                        aEntry.Name = aCustomVariableDesciptionData.StringArrayChoices[i];
                                        // Each non-empty choice's colour comes from
                                        // Colours.GetRandomColor, given the choice text joined
                                        // with the variable's name. No colour list is taken from
                                        // the caller.
                                        aEntry.BackColor = Colours.GetRandomColor(aEntry.Name + aCustomVariableDesciptionData.Name);
                                        aEntry.isTextOnly = false;
                                        mainData.Settings.BlockLegend.Add(aEntry);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case BlockShadingSettingsData.BlockShadingTypes.DistanceTo:

                    {
                        // The heading names the distance target through GetTypeDescription and
                        // appends the current length symbol after a comma.
                        aEntry.Name = AppliesTo + ": Distance to " + BlockShadingSettings.BlockShadingDistanceTo.GetTypeDescription() + ", " + UnitService.Instance.GetCurrentSymbol("Length");
                        aEntry.isTextOnly = true;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        // The distance bar is skipped when both bounds are 0 or are the no-range
                        // pair. Otherwise both bounds are converted with the "Length" measurement.
                        if (MaxVal != 0 || MinVal != 0)
                        {
                            if (MinVal != double.MaxValue || MaxVal != double.MinValue)
                            {
                                aEntry = new SettingsData.LegendEntry();
                                aEntry.isTextOnly = false;
                                aEntry.isGraduated = true;
                                aEntry.isInterpolateWithHue = true;
                                aEntry.isBreakAtZero = false;
                                aEntry.ColorMin = Colours.ColorFromHSL(0.0, 0.8627450980392157, 0.47058823529411764);
                                aEntry.ColorMax = Colours.ColorFromHSL(0.7843137254901961, 0.8627450980392157, 0.47058823529411764);
                                aEntry.MinVal = UnitService.Instance.ConvertFromSI(MinVal, "Length");
                                aEntry.MaxVal = UnitService.Instance.ConvertFromSI(MaxVal, "Length");
                                mainData.Settings.BlockLegend.Add(aEntry);
                            }
                        }

                        // "N/A" is always added last, after the graduated bar if one was added.
                        // The new entry may have replaced the variable, so isGraduated is cleared
                        // here explicitly.
                        aEntry.Name = "N/A";
                        aEntry.BackColor = Color.White;
                        aEntry.isTextOnly = false;
                        aEntry.isGraduated = false;
                        mainData.Settings.BlockLegend.Add(aEntry);
                    }
                    break;
                case BlockShadingSettingsData.BlockShadingTypes.Liveability:
                    {
                        aEntry.Name = AppliesTo + ": Liveability Distance to " + BlockShadingSettings.BlockShadingLiveability.GetTypeDescription() + ", " + UnitService.Instance.GetCurrentSymbol("Length");
                        aEntry.isTextOnly = true;
                        mainData.Settings.BlockLegend.Add(aEntry);

                        double aLimit = BlockShadingSettings.BlockShadingLiveability.MaxDistanceLimit;
                        // The banded swatches need a positive MaxDistanceLimit. With a limit of 0
                        // or less, only the heading and "N/A" are added.
                        if (aLimit > 0.0)
                        {
                            // Four bands are built around the limit: 0 to 80%, 80% to 100%, 100%
                            // to 120%, and above 120%. Each bound is converted to display length
                            // and formatted with no decimals. For example, a limit of 1000 that
                            // converts one to one gives "0 - 800", "800 - 1000", "1000 - 1200" and
                            // "> 1200".
                            aEntry.Name = "0 - " + UnitService.Instance.ConvertFromSI(aLimit * 0.8, "Length").ToString("0");
                            aEntry.BackColor = Color.FromArgb(191, 228, 154);
                            aEntry.isTextOnly = false;
                            mainData.Settings.BlockLegend.Add(aEntry);

                            aEntry.Name = UnitService.Instance.ConvertFromSI(aLimit * 0.8, "Length").ToString("0") + " - " + UnitService.Instance.ConvertFromSI(aLimit, "Length").ToString("0");
                            aEntry.BackColor = Color.YellowGreen;
                            aEntry.isTextOnly = false;
                            mainData.Settings.BlockLegend.Add(aEntry);

                            aEntry.Name = UnitService.Instance.ConvertFromSI(aLimit, "Length").ToString("0") + " - " + UnitService.Instance.ConvertFromSI(aLimit * 1.2, "Length").ToString("0");
                            aEntry.BackColor = Color.Yellow;
                            aEntry.isTextOnly = false;
                            mainData.Settings.BlockLegend.Add(aEntry);

                            aEntry.Name = "> " + UnitService.Instance.ConvertFromSI(aLimit * 1.2, "Length").ToString("0");
                            aEntry.BackColor = Color.FromArgb(255, 196, 196);
                            aEntry.isTextOnly = false;
                            mainData.Settings.BlockLegend.Add(aEntry);
                        }

                        // "N/A" closes the liveability legend whether or not the bands were added.
                        aEntry.Name = "N/A";
                        aEntry.BackColor = Color.White;
                        aEntry.isTextOnly = false;
                        aEntry.isGraduated = false;
                        mainData.Settings.BlockLegend.Add(aEntry);
                    }
                    break;
            }
        }

    }
}
