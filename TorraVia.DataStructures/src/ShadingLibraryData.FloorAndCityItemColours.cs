/*
 * Gives each floor a display colour in statShadingColor based on the active shading type, and
 * sends city-item colouring to a default or a custom routine. SetFloorShadingDefault uses built-in
 * ramps, fixed colours, and plugin or custom-variable lookups. SetFloorShadingCustom takes colours
 * from the settings' shadingVisualisationSettings, then overrides them for zero and not-available
 * values. Both read the floor's statShadingValue or statShadingString together with the
 * MinVal/MaxVal range passed in, so those must be computed first. For block-level types both copy
 * the block's colour, so the block must be coloured before its floors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Settings;
using System.Text.RegularExpressions;
using TorraVia.DataStructures.Custom;
using TorraVia.Utils;
using TorraVia.Units;



namespace TorraVia.DataStructures
{
    public partial class ShadingLibraryData
    {
        #region custom shading
        /// <summary>
        /// Colours one floor from the user's visualisation settings rather than built-in ramps. It
        /// sets a baseline from statShadingValue and the MinVal/MaxVal range, swaps in a name-based
        /// colour for Conservation, applies the zero and not-available overrides, and finally
        /// recolours Custom shading by the floor's custom variable. mainData is not read here.
        /// </summary>
        static void SetFloorShadingCustom(MainDataStructure mainData, BlockShadingSettingsData BlockShadingSettings, CustomVariableDesciptionData aCustomVariableDesciptionData, BlockData aBlockData, FloorData aFloorData, double MinVal, double MaxVal)
        {
            //
            // Type Defaulting and Analysis
            //
            switch (BlockShadingSettings.BlockShadingType)
            {// Those Starting with block value and not FloorData
                // These types are judged per block, so the floor just takes the block's current
                // colour. The block must already be coloured for the same shading type, or the
                // floor copies a colour left over from before.
                case BlockShadingSettingsData.BlockShadingTypes.Group:
                case BlockShadingSettingsData.BlockShadingTypes.Phase:
                case BlockShadingSettingsData.BlockShadingTypes.NoStoreys:
                case BlockShadingSettingsData.BlockShadingTypes.NoStoreysHiRise:
                case BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio:
                    // Block colors always copied.
                    aFloorData.statShadingColor = aBlockData.statShadingColor;
                    break;
                default:
                    // Normal per floor evaluation
                    aFloorData.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.GetColourFromValue(aFloorData.statShadingValue, MinVal, MaxVal);
                    switch (BlockShadingSettings.BlockShadingType)
                    {
                        case BlockShadingSettingsData.BlockShadingTypes.Conservation:
                            // Conservation is coloured by name rather than by range. The value is
                            // truncated to int, cast to ConservationValueTypes, turned into its
                            // string, and looked up by that string, which replaces the baseline.
                            aFloorData.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.GetColourFromValue(FloorData.ConservationValueTypeToString((FloorData.ConservationValueTypes)(int)aFloorData.statShadingValue));
                            break;
                    }
                    //
                    // Color Adjustment based on type:
                    //
                    // Zero Values:
                    if (!BlockShadingSettings.shadingVisualisationSettings.isZeroColorDefault)
                    {
                        // Runs only when the settings keep a separate zero colour. For the listed
                        // types, a value of exactly 0 is given zeroColor whatever the range lookup
                        // returned.
                        switch (BlockShadingSettings.BlockShadingType)
                        {
                            case BlockShadingSettingsData.BlockShadingTypes.Conservation:
                            case BlockShadingSettingsData.BlockShadingTypes.NetResDensity:
                            case BlockShadingSettingsData.BlockShadingTypes.NetHabResDensity:
                            case BlockShadingSettingsData.BlockShadingTypes.CO2Emissions:
                            case BlockShadingSettingsData.BlockShadingTypes.DailyTrips:
                            case BlockShadingSettingsData.BlockShadingTypes.PopulationDensity:
                            case BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio:
                            case BlockShadingSettingsData.BlockShadingTypes.UnitFloorArea:
                            case BlockShadingSettingsData.BlockShadingTypes.NetElecUse:
                            case BlockShadingSettingsData.BlockShadingTypes.GasUse:
                            case BlockShadingSettingsData.BlockShadingTypes.WaterUse:
                            case BlockShadingSettingsData.BlockShadingTypes.RefuseGeneration:
                                // This is an exact floating-point comparison, so a tiny nonzero
                                // result such as 1e-12 keeps its range colour.
                                if (aFloorData.statShadingValue == 0)
                                {
                                    aFloorData.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.zeroColor;
                                }
                                break;
                        }
                    }
                    // Non Available Values
                    if (!BlockShadingSettings.shadingVisualisationSettings.isNAColorSameAsZero)
                    {
                        // Runs only when "not available" is shown differently from zero. It checks
                        // whether the underlying data exists, not whether the shaded value is 0.
                        switch (BlockShadingSettings.BlockShadingType)
                        {
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPosition:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPresentValue:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPositionPerArea:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncome:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncomePerArea:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalSale:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalIncome:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalRental:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCost:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCostPerArea:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalCost:
                            case BlockShadingSettingsData.BlockShadingTypes.AppraisalConstruction:
                                // A floor counts as having no appraisal data only when all twelve
                                // cost and income totals are 0 and both the default and the own
                                // cost lists are empty. If any list entry exists, the range colour
                                // stands even when every total is 0.
                                if (
                                    aFloorData.CostsValues.statTotalCapitalized == 0 &&
                                    aFloorData.CostsValues.statTotalConstruction == 0 &&
                                    aFloorData.CostsValues.statTotalCost == 0 &&
                                    aFloorData.CostsValues.statTotalIncome == 0 &&
                                    aFloorData.CostsValues.statTotalPresentCapitalized == 0 &&
                                    aFloorData.CostsValues.statTotalPresentConstruction == 0 &&
                                    aFloorData.CostsValues.statTotalPresentCost == 0 &&
                                    aFloorData.CostsValues.statTotalPresentIncome == 0 &&
                                    aFloorData.CostsValues.statTotalPresentRental == 0 &&
                                    aFloorData.CostsValues.statTotalPresentSale == 0 &&
                                    aFloorData.CostsValues.statTotalRental == 0 &&
                                    aFloorData.CostsValues.statTotalSale == 0 &&
                                    (aFloorData.DefaultCostsValues.Count + aFloorData.CostsValues.Count) == 0
                                    )
                                {
                                    aFloorData.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.naColor;
                                }
                                break;
                            // For the parking types, a floor is not available only when it has
                            // neither spaces nor a requirement. A floor that requires spaces but
                            // has none keeps its range colour.
                            case BlockShadingSettingsData.BlockShadingTypes.ParkingNet:
                            case BlockShadingSettingsData.BlockShadingTypes.Parking:
                            case BlockShadingSettingsData.BlockShadingTypes.ParkingRequired:
                                if (
                                    aFloorData.Movement.VehicleParking.statsParkingSpaces == 0 &&
                                    aFloorData.Movement.VehicleParking.statsParkingRequired == 0
                                    )
                                {
                                    aFloorData.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.naColor;
                                }
                                break;
                        }
                    }
                    break;
            }



            // Runs after the first switch, so for Custom it overwrites the baseline set there.
            // Nothing happens when no variable description is supplied.
            switch (BlockShadingSettings.BlockShadingType)
            {// Custom Variables
                case BlockShadingSettingsData.BlockShadingTypes.Custom:
                    if (aCustomVariableDesciptionData != null)
                    {
                        if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                        {
                            // Stays 0 when the floor has no matching variable or the variable is
                            // false. So a missing variable and a false one get the same colour,
                            // found at 0 within MinVal..MaxVal.
                            double BoolValue = 0;
                            for (int i = 0; i < aFloorData.CustomVariables.Count; i++)
                            {
                                // Variables are matched by description ID. Only the first match is
                                // used, and the loop stops there.
                                if (aFloorData.CustomVariables[i].IDdescription == aCustomVariableDesciptionData.ID)
                                {
                                    if (aFloorData.CustomVariables[i].BoolValue)
                                    {
                                        BoolValue = 1;
                                    }
                                    break;
                                }
                            }
                            aFloorData.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.GetColourFromValue(BoolValue, MinVal, MaxVal);
                        }

                        if ((aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.String) ||
                            (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray))
                        {
                            string StringValue;

                            // The first two default custom variables are not stored in
                            // CustomVariables but in dedicated floor properties. Index 0 reads
                            // EnvironmentalRating and index 1 reads Ownership, and both are
                            // matched with == against the description passed in.
                            if (aCustomVariableDesciptionData == CustomData.Instance.DefaultCustomVariables[0])
                            {
                                StringValue = aFloorData.EnvironmentalRating.StringValue;
                            }
                            else
                            {
                                // A floor without a matching variable falls back to the empty
                                // string. It is still passed to the string colour lookup rather
                                // than skipped.
                                StringValue = "";
                                if (aCustomVariableDesciptionData == CustomData.Instance.DefaultCustomVariables[1])
                                {
                                    StringValue = aFloorData.Ownership.StringValue;
                                }
                                else
                                {
                                    for (int i = 0; i < aFloorData.CustomVariables.Count; i++)
                                    {
                                        if (aFloorData.CustomVariables[i].IDdescription == aCustomVariableDesciptionData.ID)
                                        {
                                            StringValue = aFloorData.CustomVariables[i].StringValue;
                                            break;
                                        }
                                    }
                                }
                            }

                            // String and StringArray variables share this lookup by the text value
                            // alone; the numeric range plays no part.
                            aFloorData.statShadingColor = BlockShadingSettings.shadingVisualisationSettings.GetColourFromValue(StringValue);
                        }
                    }
                    break;
            }
        }
        #endregion
        #region private methods

        /// <summary>
        /// Normally calculates Floor Coloring
        /// </summary>
        /// <param name="mainData">Data Model</param>
        /// <param name="BlockShadingSettings">Shading Settings</param>
        /// <param name="aCustomVariableDesciptionData"> Custom Variable Name</param>
        /// <param name="aBlockData">Block Data</param>
        /// <param name="floorData">Floor Data</param>
        /// <param name="MinVal">Min World Value</param>
        /// <param name="MaxVal">Max World Value</param>
        static void SetFloorShadingDefault(MainDataStructure mainData, BlockShadingSettingsData BlockShadingSettings, CustomVariableDesciptionData aCustomVariableDesciptionData, BlockData aBlockData, FloorData floorData, double MinVal, double MaxVal)
        {
            //
            // Shared vars
            //
            int IndexX = -1;
            // IndexX and IndexY stay -1 unless the Plugin lookup below fills them. They are read
            // only in the Plugin case.
            int IndexY = -1;
            ShadingVisualisationSettingsData vis = null;

            // Plugin visualisation settings are fetched once up front, and vis stays null for
            // every other type. A null vis later selects the built-in plugin colouring.
            if (BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Plugin)
            {
                vis = GetDefaultPluginVisualizationSettingsData(mainData, BlockShadingSettings.BlockShadingVariableName, out IndexX, out IndexY);
            }

            //
            // Type Defaulting and Analysis
            //

            switch (BlockShadingSettings.BlockShadingType)
            {// Those Starting with block value and not FloorData
                // Both land-use types return straight away with the colour from
                // Blocks.GetUseColour, which differ only in the boolean passed. The plugin,
                // custom, distance and liveability switches below are therefore never reached for
                // them.
                case BlockShadingSettingsData.BlockShadingTypes.LandUseDefault:
                    {
                        floorData.statShadingColor = mainData.Blocks.GetUseColour(aBlockData, floorData, true);
                        return;
                    }
                case BlockShadingSettingsData.BlockShadingTypes.LandUse:
                    {
                        floorData.statShadingColor = mainData.Blocks.GetUseColour(aBlockData, floorData, false);
                        return;
                    }
                // These take the block's already computed colour and return. The block has to be
                // shaded before its floors for the copy to be current.
                case BlockShadingSettingsData.BlockShadingTypes.Group:
                case BlockShadingSettingsData.BlockShadingTypes.Phase:
                case BlockShadingSettingsData.BlockShadingTypes.NoStoreys:
                case BlockShadingSettingsData.BlockShadingTypes.NoStoreysHiRise:
                case BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio:
                    {
                        // Block colors always copied.
                        floorData.statShadingColor = aBlockData.statShadingColor;
                        return;
                    }
                case BlockShadingSettingsData.BlockShadingTypes.Conservation:
                    {
                        // Uses ConservationValue, not statShadingValue, truncated to int. Values 0
                        // or below get one fixed colour and 1 to 4 each get their own. Any value
                        // above 4 matches no branch, so the floor keeps whatever colour it already
                        // had.
                        int FloorConservation = (int)floorData.ConservationValue;
                        if (FloorConservation <= 0)
                        {
                            floorData.statShadingColor = Color.FromArgb(255, 255, 255);
                        }
                        if (FloorConservation == 1)
                        {
                            floorData.statShadingColor = Color.FromArgb(131, 6, 255);
                        }
                        if (FloorConservation == 2)
                        {
                            floorData.statShadingColor = Color.FromArgb(192, 130, 225);
                        }
                        if (FloorConservation == 3)
                        {
                            floorData.statShadingColor = Color.FromArgb(130, 200, 220);
                        }
                        if (FloorConservation == 4)
                        {
                            floorData.statShadingColor = Color.FromArgb(228, 179, 73);
                        }
                        break;

                    }
                // A floor with value 0 is white. Otherwise the value's position in the range
                // drives the hue: with MinVal 10, MaxVal 30 and a value of 20 the fraction is
                // (20-10)/(30-10) = 0.5. An equal min and max would divide by zero, so it uses 0.5
                // directly.
                case BlockShadingSettingsData.BlockShadingTypes.NetResDensity:
                case BlockShadingSettingsData.BlockShadingTypes.NetHabResDensity:
                case BlockShadingSettingsData.BlockShadingTypes.CO2Emissions:
                case BlockShadingSettingsData.BlockShadingTypes.DailyTrips:
                case BlockShadingSettingsData.BlockShadingTypes.PopulationDensity:
                case BlockShadingSettingsData.BlockShadingTypes.UnitFloorArea:
                    {
                        // if no value white, otherwise hue gradient from Min to Max
                        if (floorData.statShadingValue == 0)
                        {
                            floorData.statShadingColor = Color.White;
                        }
                        else
                        {
                            if (MaxVal == MinVal)
                            {
                                floorData.statShadingColor = Colours.InterpolateColorWithHue(.5, 220, 120, 120, 0);
                            }
                            else
                            {
                                floorData.statShadingColor = Colours.InterpolateColorWithHue((floorData.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 120, 0);
                            }
                        }
                        break;
                    }
                // The two sides of zero are scaled separately, each with its own hue arguments.
                // For a negative value, MinVal -50 and a value of -25 give (-25+50)/50 = 0.5. For
                // a positive value, MaxVal 60 and a value of 30 give 30/60 = 0.5.
                case BlockShadingSettingsData.BlockShadingTypes.NetElecUse:
                case BlockShadingSettingsData.BlockShadingTypes.GasUse:
                case BlockShadingSettingsData.BlockShadingTypes.WaterUse:
                case BlockShadingSettingsData.BlockShadingTypes.RefuseGeneration:
                    {
                        // if no value white, otherwise hue gradient from Min to 0 and from 0 to Max
                        if (floorData.statShadingValue == 0)
                        {
                            floorData.statShadingColor = Color.White;
                        }
                        else
                        {
                            if (floorData.statShadingValue < 0)
                            {
                                floorData.statShadingColor = Colours.InterpolateColorWithHue((floorData.statShadingValue - MinVal) / (0 - MinVal), 220, 120, 0, 40);
                            }
                            else
                            {
                                floorData.statShadingColor = Colours.InterpolateColorWithHue((floorData.statShadingValue - 0) / (MaxVal - 0), 220, 120, 40, 90);
                            }
                        }
                        break;
                    }

                // && binds tighter than ||, so white applies in two cases. The first is ParkingNet
                // with no spaces and no requirement. The second is an appraisal type whose twelve
                // totals are all 0 and whose cost lists are both empty. A real net value of 0 on a
                // floor with data is not white.
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPosition:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPresentValue:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPositionPerArea:
                case BlockShadingSettingsData.BlockShadingTypes.ParkingNet:
                    {
                        // if #block # Carpark spaces == 0 white, otherwise gradient from -Max (red) to 0 (yellow) to +Max (green)
                        if (BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.ParkingNet && floorData.Movement.VehicleParking.statsParkingSpaces == 0 && floorData.Movement.VehicleParking.statsParkingRequired == 0 ||
                            BlockShadingSettings.BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.ParkingNet && floorData.CostsValues.statTotalCapitalized == 0 &&
                                                                                                   floorData.CostsValues.statTotalConstruction == 0 &&
                                                                                                   floorData.CostsValues.statTotalCost == 0 &&
                                                                                                   floorData.CostsValues.statTotalIncome == 0 &&
                                                                                                   floorData.CostsValues.statTotalPresentCapitalized == 0 &&
                                                                                                   floorData.CostsValues.statTotalPresentConstruction == 0 &&
                                                                                                   floorData.CostsValues.statTotalPresentCost == 0 &&
                                                                                                   floorData.CostsValues.statTotalPresentIncome == 0 &&
                                                                                                   floorData.CostsValues.statTotalPresentRental == 0 &&
                                                                                                   floorData.CostsValues.statTotalPresentSale == 0 &&
                                                                                                   floorData.CostsValues.statTotalRental == 0 &&
                                                                                                   floorData.CostsValues.statTotalSale == 0 &&
                                                                                                   ((floorData.DefaultCostsValues.Count + floorData.CostsValues.Count) == 0))
                        {

                            floorData.statShadingColor = Color.White;
                        }
                        else
                        {
                            // The sign decides the ramp. Positive values go from Yellow towards
                            // DarkGreen scaled by MaxVal; for example, a value of 50 with MaxVal
                            // 200 gives 0.25.
                            if (floorData.statShadingValue == 0)
                            {
                                floorData.statShadingColor = Color.Yellow;
                            }
                            if (floorData.statShadingValue > 0)
                            {
                                if (MaxVal != 0)
                                {
                                    floorData.statShadingColor = Colours.InterpolateColorWithRGB((floorData.statShadingValue) / (MaxVal), Color.Yellow, Color.DarkGreen);
                                }
                                else
                                {
                                    floorData.statShadingColor = Color.Yellow;
                                }
                            }
                            else if (MinVal != 0)
                            {

                                // A value of 0 also reaches this branch when MinVal is nonzero and
                                // is interpolated with fraction 0, after the Yellow set above. A
                                // value of -50 with MinVal -200 gives 0.25 towards DarkRed.
                                floorData.statShadingColor = Colours.InterpolateColorWithRGB((floorData.statShadingValue) / (MinVal), Color.Yellow, Color.DarkRed);
                            }
                            else
                            {
                                floorData.statShadingColor = Color.Yellow;
                            }
                        }
                        break;
                    }
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncome:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncomePerArea:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalSale:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalIncome:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalRental:
                // For Parking, white means the shaded value itself is 0. For the appraisal types,
                // white means the floor has no cost or income data at all. As a result, the Yellow
                // branch for a zero value below can only be reached by the appraisal types.
                case BlockShadingSettingsData.BlockShadingTypes.Parking:
                    {
                        // if #block # Carpark spaces == 0 white, otherwise gradient from 0 (yellow) to Max (green)
                        if (BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Parking && floorData.statShadingValue == 0 ||
                            BlockShadingSettings.BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.Parking &&
                            floorData.CostsValues.statTotalCapitalized == 0 &&
                                floorData.CostsValues.statTotalConstruction == 0 &&
                                floorData.CostsValues.statTotalCost == 0 &&
                                floorData.CostsValues.statTotalIncome == 0 &&
                                floorData.CostsValues.statTotalPresentCapitalized == 0 &&
                                floorData.CostsValues.statTotalPresentConstruction == 0 &&
                                floorData.CostsValues.statTotalPresentCost == 0 &&
                                floorData.CostsValues.statTotalPresentIncome == 0 &&
                                floorData.CostsValues.statTotalPresentRental == 0 &&
                                floorData.CostsValues.statTotalPresentSale == 0 &&
                                floorData.CostsValues.statTotalRental == 0 &&
                                floorData.CostsValues.statTotalSale == 0 &&
                                ((floorData.DefaultCostsValues.Count + floorData.CostsValues.Count) == 0))
                        {
                            floorData.statShadingColor = Color.White;
                        }
                        else
                        {
                            // Nonzero values are scaled by MaxVal alone and run from Yellow to
                            // DarkGreen. A value of 75 with MaxVal 300 gives 0.25.
                            if (floorData.statShadingValue == 0)
                            {
                                floorData.statShadingColor = Color.Yellow;
                            }
                            else
                            {
                                floorData.statShadingColor = Colours.InterpolateColorWithRGB((floorData.statShadingValue) / MaxVal, Color.Yellow, Color.DarkGreen);
                            }
                        }
                        break;
                    }
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCost:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCostPerArea:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalCost:
                case BlockShadingSettingsData.BlockShadingTypes.AppraisalConstruction:
                // The blank test excludes ParkingRequired, so that type is never shown white here.
                // A zero requirement shows as Yellow instead.
                case BlockShadingSettingsData.BlockShadingTypes.ParkingRequired:
                    {
                        // if #block # Carpark spaces == 0 white, otherwise gradient from Max (red) to 0 (yellow)
                        if (BlockShadingSettings.BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.ParkingRequired &&
                            floorData.CostsValues.statTotalCapitalized == 0 &&
                                floorData.CostsValues.statTotalConstruction == 0 &&
                                floorData.CostsValues.statTotalCost == 0 &&
                                floorData.CostsValues.statTotalIncome == 0 &&
                                floorData.CostsValues.statTotalPresentCapitalized == 0 &&
                                floorData.CostsValues.statTotalPresentConstruction == 0 &&
                                floorData.CostsValues.statTotalPresentCost == 0 &&
                                floorData.CostsValues.statTotalPresentIncome == 0 &&
                                floorData.CostsValues.statTotalPresentRental == 0 &&
                                floorData.CostsValues.statTotalPresentSale == 0 &&
                                floorData.CostsValues.statTotalRental == 0 &&
                                floorData.CostsValues.statTotalSale == 0 &&
                                ((floorData.DefaultCostsValues.Count + floorData.CostsValues.Count) == 0))
                        {
                            floorData.statShadingColor = Color.White;
                        }
                        else
                        {
                            if (floorData.statShadingValue == 0)
                            {
                                floorData.statShadingColor = Color.Yellow;
                            }
                            else
                            {
                                // Costs and requirements ramp from Yellow towards DarkRed by
                                // value/MaxVal. A value of 40 with MaxVal 160 gives 0.25.
                                floorData.statShadingColor = Colours.InterpolateColorWithRGB((floorData.statShadingValue) / (MaxVal), Color.Yellow, Color.DarkRed);
                            }
                        }
                        break;
                    }
            }

            // Plugin colouring depends on whether the plugin has its own visualisation settings
            // (vis). It also depends on the field type recorded in mainData.Stats.PluginStats at
            // the indices returned by the earlier lookup.
            switch (BlockShadingSettings.BlockShadingType)
            {// Plugin
                case BlockShadingSettingsData.BlockShadingTypes.Plugin:
                    {
                        if (vis == null)
                        {
                            // Numeric plugin fields without their own settings use the built-in
                            // ramp. A value of 0 is white. When the range collapses, the fixed
                            // colour is used only if that single value is nonzero, and otherwise
                            // the floor is white.
                            if (mainData.Stats.PluginStats[IndexX][IndexY].Type == TorraVia.PluginManager.Interfaces.DataStructures.Common.BasicFieldTypes.Double)
                            {  //Numeric
                                if (floorData.statShadingValue == 0)
                                {
                                    floorData.statShadingColor = Color.White;
                                }
                                else
                                {
                                    if (MaxVal == MinVal)
                                    {
                                        if (MinVal == 0)
                                        {
                                            floorData.statShadingColor = Color.White;
                                        }
                                        else
                                        {
                                            floorData.statShadingColor = Color.FromArgb(244, 11, 11);
                                        }
                                    }
                                    else
                                    {
                                        // The fraction is the value's place in the range. MinVal
                                        // 0, MaxVal 8 and a value of 2 give 0.25.
                                        floorData.statShadingColor = Colours.InterpolateColorWithHue((floorData.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                                    }
                                }
                            }
                            else
                            {//Do strings
                                // Non-numeric plugin fields are coloured from statShadingString
                                // instead of statShadingValue.
                                floorData.statShadingColor = Colours.GetRandomColor(floorData.statShadingString);
                            }
                        }
                        else
                        {
                            // With plugin settings present, the same field-type split applies, but
                            // colours come from those settings.
                            if (mainData.Stats.PluginStats[IndexX][IndexY].Type == TorraVia.PluginManager.Interfaces.DataStructures.Common.BasicFieldTypes.Double)
                            {
                                floorData.statShadingColor = vis.GetColourFromValue(floorData.statShadingValue, MinVal, MaxVal);
                            }
                            else
                            {
                                floorData.statShadingColor = vis.GetColourFromValue(floorData.statShadingString);
                            }
                        }

                        break;
                    }
            }

            //
            // Color Adjustment based on type:
            //
            switch (BlockShadingSettings.BlockShadingType)
            {// Custom Variables
                // Custom variables are read directly from the floor's CustomVariables rather than
                // from statShadingValue. Bool and String/StringArray use no range at all.
                case BlockShadingSettingsData.BlockShadingTypes.Custom:
                    if (aCustomVariableDesciptionData != null)
                    {
                        if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                        {
                            // A collapsed range paints every floor white, which also avoids
                            // dividing by zero.
                            if (MaxVal == MinVal)
                            {
                                floorData.statShadingColor = Color.White;
                            }
                            else
                            {
                                // A floor without the variable is coloured as if its value were 0.
                                // With MinVal -10 and MaxVal 10 that is (0+10)/20 = 0.5. The first
                                // variable whose ID matches replaces this with its DoubleValue
                                // position.
                                floorData.statShadingColor = Colours.InterpolateColorWithHue((0 - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                                for (int i = 0; i < floorData.CustomVariables.Count; i++)
                                {
                                    if (floorData.CustomVariables[i].IDdescription == aCustomVariableDesciptionData.ID)
                                    {
                                        floorData.statShadingColor = Colours.InterpolateColorWithHue((floorData.CustomVariables[i].DoubleValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                                        break;
                                    }
                                }
                            }
                        }

                        // Bool variables use two fixed colours. The floor is DarkGray unless a
                        // matching variable is true, so a missing variable looks the same as
                        // false.
                        if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                        {
                            floorData.statShadingColor = Color.DarkGray;
                            for (int i = 0; i < floorData.CustomVariables.Count; i++)
                            {
                                if (floorData.CustomVariables[i].IDdescription == aCustomVariableDesciptionData.ID)
                                {
                                    if (floorData.CustomVariables[i].BoolValue)
                                    {
                                        floorData.statShadingColor = Color.WhiteSmoke;
                                    }
                                    break;
                                }
                            }
                        }

                        if ((aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.String) ||
                            (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray))
                        {
                            string StringValue;
                            // Environmental rating and ownership come from dedicated floor
                            // properties. Any other description is looked up by ID in
                            // CustomVariables, with "" when no match is found.
                            if (aCustomVariableDesciptionData == CustomData.Instance.DefaultCustomVariables[0])
                            {
                                StringValue = floorData.EnvironmentalRating.StringValue;
                            }
                            else
                            {
                                StringValue = "";
                                if (aCustomVariableDesciptionData == CustomData.Instance.DefaultCustomVariables[1])
                                {
                                    StringValue = floorData.Ownership.StringValue;
                                }
                                else
                                {
                                    for (int i = 0; i < floorData.CustomVariables.Count; i++)
                                    {
                                        if (floorData.CustomVariables[i].IDdescription == aCustomVariableDesciptionData.ID)
                                        {
                                            StringValue = floorData.CustomVariables[i].StringValue;
                                            break;
                                        }
                                    }
                                }
                            }


                            // A null or empty value is shown white rather than passed to the
                            // colour generator.
                            if ((StringValue == null) || (StringValue == ""))
                            {
                                floorData.statShadingColor = Color.White;
                            }
                            else
                            {
                                // The variable's name is appended to the value. This way the same
                                // text under two different variables is passed a different string
                                // to Colours.GetRandomColor.
                                floorData.statShadingColor = Colours.GetRandomColor(StringValue + aCustomVariableDesciptionData.Name);
                            }
                        }
                    }

                    break;
                // A MaxVal of Double.MaxValue or a MinVal of Double.MinValue is treated as no
                // usable range, and every floor is white.
                case BlockShadingSettingsData.BlockShadingTypes.DistanceTo:
                    if (MaxVal == Double.MaxValue || MinVal == Double.MinValue)
                    {
                        floorData.statShadingColor = Color.White;
                    }
                    else
                    {

                        // Widening a collapsed range by 1 on each side avoids dividing by zero and
                        // puts the value in the middle. With min and max both 5, the range becomes
                        // 4..6 and the fraction is 0.5. MinVal and MaxVal are value parameters, so
                        // the caller's copies are unchanged.
                        if (MaxVal == MinVal)
                        {
                            MaxVal = MaxVal + 1;
                            MinVal = MinVal - 1;
                        }
                        floorData.statShadingColor = Colours.InterpolateColorWithHue((floorData.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                    }
                    break;
                // Colours by the floor's distance measured against the limit set in the
                // liveability settings. The MinVal/MaxVal range is used only to detect the unset
                // sentinels.
                case BlockShadingSettingsData.BlockShadingTypes.Liveability:
                    {

                        double bssDistance = floorData.statShadingValue;
                        double maxDistance = BlockShadingSettings.BlockShadingLiveability.MaxDistanceLimit;

                        // White covers an unset range, an unset (NaN) limit, and a floor whose
                        // distance was left at Double.MaxValue.
                        if (MaxVal == Double.MaxValue || MinVal == Double.MinValue || Double.IsNaN(maxDistance) || bssDistance == Double.MaxValue)
                        {
                            floorData.statShadingColor = Color.White;
                        }
                        else if (maxDistance > 0 && bssDistance >= 0)
                        {
                            //up to 20% over max
                            if (bssDistance > maxDistance * 1.2)
                            {
                                // Bands are relative to the limit. With a limit of 100: above 120
                                // gets this fixed colour, above 100 up to 120 gets Yellow, above
                                // 80 up to 100 gets YellowGreen, and 80 or less gets the last
                                // fixed colour.
                                floorData.statShadingColor = Color.FromArgb(255, 196, 196);
                            }
                            else if (bssDistance > maxDistance)
                            {
                                floorData.statShadingColor = Color.Yellow;
                            }
                            else if (bssDistance > maxDistance * 0.8)
                            {
                                floorData.statShadingColor = Color.YellowGreen;
                            }
                            else
                            {
                                floorData.statShadingColor = Color.FromArgb(191, 228, 154);
                            }
                        }
                        // When the limit is 0 or less, or the distance is negative, no branch
                        // assigns a colour and the floor keeps the one it already had.
                        break;
                    }
            }
        }
#endregion

        /// <summary>
        /// Chooses the city-item colouring routine and passes the range and output lists straight
        /// through. MinVal and MaxVal are ref, so the chosen routine can change the caller's range,
        /// and it alone fills CustomNames and CustomColors.
        /// </summary>
        private static void SetCityItemShadingColours(MainDataStructure mainData, BlockShadingSettingsData CityItemShadingSettings, CustomVariableDesciptionData aCustomVariableDesciptionData, ref double MinVal, ref double MaxVal, out List<string> CustomNames, out List<Color> CustomColors)
        {
            // The library's stored settings for these shading settings decide the route. A missing
            // entry or a Default visualisation type selects the built-in routine with the original
            // settings. Any other visualisation type selects the custom routine with the stored
            // settings s.
            BlockShadingSettingsData s = mainData.shadingLibrary.GetBlockShadingData(CityItemShadingSettings);
            if (s == null || s.shadingVisualisationSettings.shadingVisualisationType == ShadingVisualisationSettingsData.ShadingVisualisationTypes.Default)
            {
                SetCityItemShadingColoursDefault(mainData, CityItemShadingSettings, aCustomVariableDesciptionData, ref MinVal, ref MaxVal, out CustomNames, out CustomColors);
            }
            else
            {
                SetCityItemShadingColoursCustom(mainData, s, aCustomVariableDesciptionData, ref MinVal, ref MaxVal, out CustomNames, out CustomColors);
            }
        }
    }
}
