/*
 * Assigns a shading colour to every city item and general object in the main data, based on the
 * block shading settings. Each city item first gets a colour from its numeric shading value scaled
 * between MinVal and MaxVal. Later steps can then overwrite that colour, in a fixed order: the
 * conservation-level colour, the zero colour, the N/A colour, and finally the custom-variable
 * colour. For string-type custom variables, the method also builds parallel legend lists of
 * distinct values and their colours. General objects get only the numeric colour, with none of the
 * overrides.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Settings;
using TorraVia.PluginManager;
using TorraVia.Utils;

namespace TorraVia.DataStructures

{
    public partial class ShadingLibraryData
    {
        /// <summary>
        /// CustomNames and CustomColors are always new lists that line up by index. They stay empty
        /// unless the shading type is Custom and the variable is of String or StringArray type.
        /// MinVal and MaxVal are only read here, as the bounds of the numeric colour scale.
        /// </summary>
        private static void SetCityItemShadingColoursCustom(MainDataStructure mainData,
            BlockShadingSettingsData CityItemShadingSettings, Custom.CustomVariableDesciptionData aCustomVariableDesciptionData,
              ref double MinVal, ref double MaxVal, out List<string> CustomNames, out List<Color> CustomColors)
        {
            var customShadingVariable =
                CityItemShadingSettings.BlockShadingVariableName;
            var shadingType = CityItemShadingSettings.BlockShadingType;




            // These lists are created before the loop, so callers get empty lists rather than null
            // when no city items exist.
            CustomNames = new List<string>();
            CustomColors = new List<Color>();
            string customval;


            var pluginDefaultID = -1;
            var pluginMethodIdx = -1;






            // For plugin shading, the default plugin visualization id and method index are looked
            // up into the two locals before colouring starts.
            if (shadingType == BlockShadingSettingsData.BlockShadingTypes.Plugin)
                GetDefaultPluginVisualizationSettingsData(mainData, customShadingVariable, out pluginDefaultID,
                    out pluginMethodIdx);

            for (var i = 0; i < mainData.CityItems.Count; i++)
            {
                // Every item gets this numeric colour first, whatever the shading type. Later
                // branches replace it only when their conditions hold, so this is the fallback
                // colour.
                mainData.CityItems[i].CityItemBlockData.statShadingColor =
                    CityItemShadingSettings.shadingVisualisationSettings.GetColourFromValue(
                        mainData.CityItems[i].CityItemBlockData.statShadingValue, MinVal, MaxVal);

                // Conservation shading colours by the highest conservation value across the item's
                // floors. For example, floor values 0, 2 and 1 give 2. That number is cast back to
                // the enum, converted to its string, and looked up as a colour category. An item
                // with no floors keeps 0.
                if (shadingType == BlockShadingSettingsData.BlockShadingTypes.Conservation)
                {
                    var maxConservation = 0;
                    for (var f = 0; f < mainData.CityItems[i].CityItemBlockData.MixedUseFloorData.Count; f++)
                        maxConservation = Math.Max(maxConservation,
                            (int)mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[f].ConservationValue);
                    mainData.CityItems[i].CityItemBlockData.statShadingColor =
                        CityItemShadingSettings.shadingVisualisationSettings.GetColourFromValue(
                            FloorData.ConservationValueTypeToString((FloorData.ConservationValueTypes)maxConservation));
                }


                // The zero colour replaces the colour only when it is not the default colour and
                // the type is one of the listed quantity types. It also overrides the conservation
                // colour picked above when the shading value is 0.
                if (!CityItemShadingSettings.shadingVisualisationSettings.isZeroColorDefault)
                    if (shadingType == BlockShadingSettingsData.BlockShadingTypes.Conservation ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.NetResDensity ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.NetHabResDensity ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.CO2Emissions ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.DailyTrips ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.PopulationDensity ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.UnitFloorArea ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.NetElecUse ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.GasUse ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.WaterUse ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.RefuseGeneration)
                        if (mainData.CityItems[i].CityItemBlockData.statShadingValue == 0)
                            mainData.CityItems[i].CityItemBlockData.statShadingColor =
                                CityItemShadingSettings.shadingVisualisationSettings.zeroColor;

                // N/A handling runs only when the N/A colour is set apart from the zero colour.
                // The parking branch further down is the else of the appraisal type check, so it
                // also depends on this flag.
                if (!CityItemShadingSettings.shadingVisualisationSettings.isNAColorSameAsZero)
                    if (shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPosition ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPresentValue ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPositionPerArea ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncome ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncomePerArea ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalSale ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalIncome ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalRental ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCost ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCostPerArea ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalCost ||
                        shadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalConstruction)
                    {
                        // An item counts as N/A for appraisal types only when all twelve
                        // capitalized, construction, cost, income, rental and sale totals (present
                        // and plain) are zero and both cost collections are empty. Because + binds
                        // tighter than == and &&, the two counts are summed before the comparison
                        // with zero.
                        if (
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalCapitalized == 0 &&
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalConstruction == 0 && 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalCost == 0 && 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalIncome == 0 && 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentCapitalized == 0 && 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentConstruction == 0 && 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentCost == 0 && 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentIncome == 0 && 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentRental == 0 && 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentSale == 0 && 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalRental == 0 && 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalSale == 0 && 
                            mainData.CityItems[i].CityItemBlockData.DefaultCostsValues.Count + 
                            mainData.CityItems[i].CityItemBlockData.CostsValues.Count == 0) 
                            mainData.CityItems[i].CityItemBlockData.statShadingColor =
                                CityItemShadingSettings.shadingVisualisationSettings.naColor;
                    }
                        else if (
                           shadingType == BlockShadingSettingsData.BlockShadingTypes.ParkingNet ||
                           shadingType == BlockShadingSettingsData.BlockShadingTypes.Parking ||
                           shadingType == BlockShadingSettingsData.BlockShadingTypes.ParkingRequired)

                            if (
                                  mainData.CityItems[i].CityItemBlockData.Movement.VehicleParking.statsParkingSpaces == 0&&
                                mainData.CityItems[i].CityItemBlockData.Movement.VehicleParking.statsParkingRequired == 0) 

                                mainData.CityItems[i].CityItemBlockData.statShadingColor =
                                    CityItemShadingSettings.shadingVisualisationSettings.naColor;
                // Custom shading runs last, so its colour wins over the numeric, zero and N/A
                // colours. Nothing happens here when no custom variable description is supplied.
                if (shadingType == BlockShadingSettingsData.BlockShadingTypes.Custom)
                    if (aCustomVariableDesciptionData != null)
                    {
                        // Boolean variables map to 0 or 1 on the numeric scale. The first custom
                        // variable whose IDdescription matches the description's ID decides the
                        // value. With MinVal 0 and MaxVal 1, for example, true takes the top
                        // colour. An item without a matching variable, or with false, gets 0.
                        if (aCustomVariableDesciptionData.DataType == Custom.CustomVariableDesciptionData.CustomDataTypes.Bool)
                        {
                            double val = 0;
                            for(var cv=0; cv< mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables.Count;cv++)
                                if (mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables[cv]
                                        .IDdescription == aCustomVariableDesciptionData.ID)
                                {
                                    if (mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables[cv].BoolValue)
                                        val = 1;
                                    break;
                                }

                            mainData.CityItems[i].CityItemBlockData.statShadingColor = CityItemShadingSettings
                                .shadingVisualisationSettings
                                    .GetColourFromValue(val, MinVal, MaxVal);
                        }

                        // String variables are coloured by category value, not on the numeric
                        // scale. The first two default custom variables read the block's
                        // EnvironmentalRating and Ownership strings directly. Any other variable
                        // is looked up among the block's custom variables by ID.
                        if (aCustomVariableDesciptionData.DataType == Custom.CustomVariableDesciptionData.CustomDataTypes.String || aCustomVariableDesciptionData.DataType == Custom.CustomVariableDesciptionData.CustomDataTypes.StringArray)
                        {
                            // The description is compared with ==, not by ID, against the first
                            // default custom variable.
                            if (aCustomVariableDesciptionData == Custom.CustomData.Instance.DefaultCustomVariables[0] ) {
                                customval = mainData.CityItems[i].CityItemBlockData.FloorDataBlock.EnvironmentalRating
                                    .StringValue;
                            }
                            else
                            {
                                // The value starts as "", so a block without a matching custom
                                // variable is coloured as the empty category and left out of the
                                // legend.
                                customval = "";
                                if (aCustomVariableDesciptionData ==
                                    Custom.CustomData.Instance.DefaultCustomVariables[1])
                                {
                                    customval = mainData.CityItems[i].CityItemBlockData.FloorDataBlock.Ownership
                                        .StringValue;
                                }
                                else
                                {
                                    // The search stops at the first variable whose IDdescription
                                    // matches. Later duplicates with the same ID are ignored.
                                    for (var cv = 0;
                                        cv < mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables
                                            .Count;
                                        cv++)
                                    {
                                        if (mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables[cv]
                                                .IDdescription == aCustomVariableDesciptionData.ID)
                                        {
                                            customval = mainData.CityItems[i].CityItemBlockData.FloorDataBlock
                                                .CustomVariables[cv].StringValue;
                                            break;
                                        }
                                    }
                                }
                            }

                            mainData.CityItems[i].CityItemBlockData.statShadingColor = CityItemShadingSettings
                                .shadingVisualisationSettings
                                .GetColourFromValue(customval);

                            // Null and empty values are left out of the legend. Each distinct
                            // value is added once, in the order items are visited, together with
                            // the colour of the first item that had it. Two items with "A" and one
                            // with "B" give names [A, B] and two colours.
                            if (customval != null)
                                if (customval != "")
                                    if (!CustomNames.Contains(customval))
                                    {
                                        CustomNames.Add(customval);
                                        CustomColors.Add(mainData.CityItems[i].CityItemBlockData.statShadingColor);
                                    }
                        }
                    }
            }

            // General objects are coloured only from their numeric shading value with the same
            // bounds. They skip the conservation, zero, N/A and custom overrides applied to city
            // items.
            for (var i = 0; i < mainData.GeneralObjects.Count; i++)
                mainData.GeneralObjects[i].statShadingColor =
                    CityItemShadingSettings.shadingVisualisationSettings.GetColourFromValue(
                        mainData.GeneralObjects[i].statShadingValue, MinVal, MaxVal);
        }



    }
}
