/*
 * Colours every block in mainData for the current block shading mode, then passes that colour, or
 * a colour worked out per floor or per subdivision, down to floors and subdivisions. Each block's
 * colour starts as its statShadingValue mapped into the MinVal..MaxVal range, and later rules for
 * conservation text, zero, N/A and custom variables can overwrite it in turn, so the last rule
 * that matches wins. For string custom variables it also collects each distinct non-empty value
 * once, in block order, paired with the colour the first such block got. statShadingValue must
 * already be set on each block; MinVal and MaxVal are passed by ref but only read here.
 */
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.Settings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel.Design;
using System.Linq;

namespace TorraVia.DataStructures
{
    public partial class ShadingLibraryData
    {
        /// <summary>
        /// Method to set the colours of the blocks, their floors and subdivisions based on the BlockShadingSettings.
        /// Collects the names and colours used for string based custom variables.
        /// </summary>
        /// <param name="mainData"></param>
        /// <param name="BlockShadingSettings"></param>
        /// <param name="aCustomVariableDesciptionData"></param>
        /// <param name="MinVal"></param>
        /// <param name="MaxVal"></param>
        /// <param name="CustomNames"></param>
        /// <param name="CustomColors"></param>
        private static void SetBlockShadingColoursCustom(MainDataStructure mainData, BlockShadingSettingsData BlockShadingSettings,
            CustomVariableDesciptionData aCustomVariableDesciptionData, ref double MinVal, ref double MaxVal,
            out List<string> CustomNames, out List<Color> CustomColors)
        {
            string CustomName = BlockShadingSettings.BlockShadingVariableName;
            BlockShadingSettingsData.BlockShadingTypes blockShadingType = BlockShadingSettings.BlockShadingType;
            CustomNames = new List<string>();
            CustomColors = new List<Color>();
            string name;
            int pluginID = -1;
            int variableID = -1;
            if (blockShadingType == BlockShadingSettingsData.BlockShadingTypes.Plugin)
            {
                // For plugin shading, CustomName is resolved into pluginID and variableID.
                GetDefaultPluginVisualizationSettingsData(mainData, CustomName, out pluginID, out variableID);
            }
            foreach (BlockData block in mainData.Blocks)
            {
                // Base colour from the numeric value within MinVal..MaxVal; every branch below may
                // replace it.
                block.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.GetColourFromValue(block.statShadingValue, MinVal, MaxVal);
                if (blockShadingType == BlockShadingSettingsData.BlockShadingTypes.Conservation)
                {
                    // Here the numeric value holds an enum code: for example 2.0 is cast to int 2,
                    // turned into that ConservationValueTypes member and then its string, and the
                    // colour comes from a lookup by that text rather than from the range. The
                    // chained assignment writes the same colour onto FloorDataBlock as well.
                    block.statShadingColor = block.FloorDataBlock.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.GetColourFromValue(
                        FloorData.ConservationValueTypeToString((FloorData.ConservationValueTypes)(int)block.statShadingValue));
                }
                // Exact zero values of the listed quantity types get zeroColor unless the settings
                // say the zero colour is the default. For Conservation this replaces only the
                // block's colour; FloorDataBlock keeps the colour set above.
                if (!(BlockShadingSettings.shadingVisualisationSettings.isZeroColorDefault))
                {
                    if (blockShadingType == BlockShadingSettingsData.BlockShadingTypes.Conservation ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.NetResDensity ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.NetHabResDensity ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.CO2Emissions ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.DailyTrips ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.PopulationDensity ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.UnitFloorArea ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.NetElecUse ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.GasUse ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.WaterUse ||
                    blockShadingType == BlockShadingSettingsData.BlockShadingTypes.RefuseGeneration)
                    {
                        if (block.statShadingValue == 0) block.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.zeroColor;
                    }
                }

                // N/A colouring is applied only when the N/A colour is set apart from the zero
                // colour.
                if (!(BlockShadingSettings.shadingVisualisationSettings.isNAColorSameAsZero))
                {
                    if (blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPosition ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPresentValue ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPositionPerArea ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncome ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncomePerArea ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalSale ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalIncome ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalRental ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCost ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCostPerArea ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalCost ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalConstruction)
                    {
                        // An appraisal block counts as N/A only when all twelve totals are zero
                        // and both cost value collections are empty, so a block with cost entries
                        // whose totals happen to come to zero keeps its range colour.
                        if (block.CostsValues.statTotalCapitalized == 0 &&
                            block.CostsValues.statTotalConstruction == 0 &&
                            block.CostsValues.statTotalCost == 0 &&
                            block.CostsValues.statTotalIncome == 0 &&
                            block.CostsValues.statTotalPresentCapitalized == 0 &&
                            block.CostsValues.statTotalPresentConstruction == 0 &&
                            block.CostsValues.statTotalPresentCost == 0 &&
                            block.CostsValues.statTotalPresentIncome == 0 &&
                            block.CostsValues.statTotalPresentRental == 0 &&
                            block.CostsValues.statTotalPresentSale == 0 &&
                            block.CostsValues.statTotalRental == 0 &&
                            block.CostsValues.statTotalSale == 0 &&
                            block.DefaultCostsValues.Count + block.CostsValues.Count == 0) block.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.naColor;
                    }

                    else if (blockShadingType == BlockShadingSettingsData.BlockShadingTypes.ParkingNet ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.Parking ||
                        blockShadingType == BlockShadingSettingsData.BlockShadingTypes.ParkingRequired)
                    {
                        // Parking is N/A only when no spaces are provided and none are required; a
                        // block with required spaces but zero provided keeps its range colour.
                        if (block.Movement.VehicleParking.statsParkingSpaces == 0 &&
                                block.Movement.VehicleParking.statsParkingRequired == 0) block.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.naColor;
                    }
                }

                // Without a variable description, custom shading leaves the base colour from the
                // first step in place.
                if (blockShadingType == BlockShadingSettingsData.BlockShadingTypes.Custom && aCustomVariableDesciptionData != null)
                {
                    if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                    {
                        // Same result as the base colour, since Custom is in neither the zero list
                        // nor the N/A list.
                        block.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.GetColourFromValue(block.statShadingValue, MinVal, MaxVal);
                    }

                    if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                    {
                        // A block with no matching variable counts as false (0); otherwise the
                        // first variable whose IDdescription matches decides, and true maps to 1
                        // before the range lookup.
                        double val = 0;
                        for (int i = 0; i < block.FloorDataBlock.CustomVariables.Count; i++)
                        {
                            if (block.FloorDataBlock.CustomVariables[i].IDdescription == aCustomVariableDesciptionData.ID)
                            {
                                if (block.FloorDataBlock.CustomVariables[i].BoolValue) val = 1;
                                break;
                            }
                        }
                        block.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.GetColourFromValue(val, MinVal, MaxVal);
                    }

                    if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.String ||
                        aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
                    {
                        // The first two default custom variables are read from the dedicated
                        // EnvironmentalRating and Ownership properties instead of the
                        // CustomVariables list; the match is by reference, not by ID.
                        if (aCustomVariableDesciptionData == CustomData.Instance.DefaultCustomVariables[0])
                            name = block.FloorDataBlock.EnvironmentalRating.StringValue;
                        else
                        {
                            // Starting from an empty name means a block with no matching variable
                            // is coloured by the lookup for "" and is kept out of the name lists.
                            name = "";
                            if (aCustomVariableDesciptionData == CustomData.Instance.DefaultCustomVariables[1])
                                name = block.FloorDataBlock.Ownership.StringValue;
                            else
                                for (int i = 0; i < block.FloorDataBlock.CustomVariables.Count; i++)
                                {
                                    if (block.FloorDataBlock.CustomVariables[i].IDdescription == aCustomVariableDesciptionData.ID)
                                    {
                                        name = block.FloorDataBlock.CustomVariables[i].StringValue;
                                        break;
                                    }
                                }
                        }
                        // String values are coloured by category lookup on the name, not by the
                        // numeric range.
                        block.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.GetColourFromValue(name);
                        // Skips null as well, since a StringValue read above may be null.
                        if (name != null && name != "")
                        {
                            // Adding name and colour together keeps the two lists aligned by
                            // index, so CustomColors[k] is the colour of CustomNames[k]; the check
                            // is case-sensitive, so "Ava" and "ava" become separate entries.
                            if (!CustomNames.Contains(name))
                            {
                                CustomNames.Add(name);
                                CustomColors.Add(block.statShadingColor);
                            }
                        }
                    }
                }

                // Terraced perimeter blocks colour every floor like the block. The index runs from
                // -NumberOfBasements to NumberOfFloors - 1, so 2 basements and 3 floors give i =
                // -2..2, five floors.
                if (block.Type == BlockData.BlockTypes.PerimeterTerraced)
                {
                    for (int i = -block.NumberOfBasements; i <= block.NumberOfFloors - 1; i++)
                    {
                        block.GetIndexedFloorData(i).statShadingColor = block.statShadingColor;
                    }
                }

                // Only these two block types can get per-floor or per-subdivision colours, and of
                // them only Building looks at subdivisions.
                if (block.Type == BlockData.BlockTypes.Building || block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    for (int i = -block.NumberOfBasements; i <= block.NumberOfFloors - 1; i++)
                    {
                        FloorData floor = block.GetIndexedFloorData(i);
                        //we have subdivisions and either display the block's color or the subdivisions' colors
                        if (block.Type == BlockData.BlockTypes.Building && floor.Subdivs.Count > 1)
                        {
                            // A floor with exactly one subdivision takes the else branch and is
                            // coloured as a whole floor rather than through its single
                            // subdivision's Data.
                            for (int j = 0; j < floor.Subdivs.Count; j++)
                            {
                                // LandUse and AppraisalIncome always colour per subdivision,
                                // whatever isBlockShadingPerSubdivision says.
                                if (BlockShadingSettings.isBlockShadingPerSubdivision
                                    || BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUse
                                    || BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalIncome)
                                {//we want to display the color of the subdivision
                                    // The subdivision's Data is passed in the floor position,
                                    // together with its block, so each subdivision gets its own
                                    // colour.
                                    SetFloorShadingCustom(mainData, BlockShadingSettings, aCustomVariableDesciptionData,
                                        block, floor.Subdivs[j].Data, MinVal, MaxVal);
                                }
                                else
                                {//we want to display the color of the block
                                    // With per-subdivision shading off, every subdivision copies
                                    // the block colour worked out above.
                                    floor.Subdivs[j].Data.statShadingColor = block.statShadingColor;
                                }
                            }
                        }
                        else
                        {// no subdivs
                            if (BlockShadingSettings.isBlockShadingPerSubdivision
                                || BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUse
                                || BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalIncome)
                            {//we want to display the color of the subdivision
                                // Same per-floor colouring for undivided floors; for
                                // PerimeterMixedUse this is the only path, since the subdivision
                                // branch needs a Building.
                                SetFloorShadingCustom(mainData, BlockShadingSettings, aCustomVariableDesciptionData,
                                        block, floor, MinVal, MaxVal);
                            }
                            else
                            {//we want to display the color of the block
                                // Otherwise the floor simply takes the block colour, including any
                                // zero, N/A or custom override from above.
                                floor.statShadingColor = block.statShadingColor;
                            }
                        }
                    }
                }

            }
        }
    }
}
