/*
 * Gives every block in mainData.Blocks a statShadingColor based on the selected BlockShadingType,
 * then pushes that colour (or a recomputed one) down to the block's floors and subdivisions. For a
 * Plugin shading type, the plugin's visualisation settings are looked up once before the loop, and
 * the resulting IDs and settings object are reused for each block. Value-based types turn each
 * block's statShadingValue into a colour against the MinVal/MaxVal range the caller supplies.
 * String custom variables also fill the CustomNames/CustomColors pair with one entry per distinct
 * value. Floors of Building and PerimeterMixedUse blocks are handed to SetFloorShadingDefault when
 * shading per subdivision or by land use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TorraVia.DataStructures
{
    public partial class ShadingLibraryData
    {
        /// <summary>
        /// Value-based types expect each block's statShadingValue (or statShadingString) to be
        /// filled before this is called, with MinVal and MaxVal bounding those values. MinVal and
        /// MaxVal are ref because the DistanceTo branch may lower MaxVal, and that change carries
        /// over to later blocks and to the caller.
        /// </summary>
        private static void SetBlockShadingColoursDefault(

            MainDataStructure mainData,
            DataStructures.Settings.BlockShadingSettingsData BlockShadingSettings,
            DataStructures.Custom.CustomVariableDesciptionData aCustomVariableDesciptionData,
            ref double MinVal, ref double MaxVal,
            out List<string> CustomNames,
            out List<Color> CustomColors)
        {
            // NumStoreys is scratch space shared by the storey branches and the Conservation
            // branch, where it holds a category code rather than a storey count; fd is reused by
            // both floor loops at the end.
            int NumStoreys;
            Blocks.FloorData fd;

            string BlockShadingVariableName = BlockShadingSettings.BlockShadingVariableName;
            DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes BlockShadingType = BlockShadingSettings.BlockShadingType;

            // Both out lists are always created; they only receive entries in the Custom
            // String/StringArray branch, so every other shading type returns them empty.
            CustomNames = new List<string>();
            CustomColors = new List<Color>();

            //Get plugin details
            int iPluginID = -1;
            // The plugin indexes stay at -1 unless the type is Plugin and the lookup sets them;
            // the Plugin branch below colours blocks only when iPluginID >= 0.
            int iVarID = -1;
            Settings.ShadingVisualisationSettingsData Xml = null;
            // The plugin lookup is the same for every block, so it runs once here rather than
            // inside the loop. Xml may come back null, and the Plugin branch then falls back to
            // built-in scales.
            if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Plugin)
                Xml = GetDefaultPluginVisualizationSettingsData(mainData, BlockShadingVariableName, out iPluginID, out iVarID);

            //sets colours
            foreach (Blocks.BlockData Bd in mainData.Blocks)
            {
                // The two land-use types differ only in the boolean passed to GetUseColour; the
                // Group and Phase types below take the colour stored on the block's group or phase
                // record.
                if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.LandUseDefault)
                    Bd.statShadingColor = mainData.Blocks.GetUseColour(Bd, true);

                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.LandUse)
                    Bd.statShadingColor = mainData.Blocks.GetUseColour(Bd, false);

                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Group)
                    Bd.statShadingColor = mainData.Groups.GetGroupFromID(Bd.GroupID).ColorGroup;

                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Phase)
                    Bd.statShadingColor = mainData.Phases.GetPhaseFromID(Bd.PhaseID).ColorPhase;

                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.NoStoreys)
                {
                    // Storey count comes from NumberOfFloors, but PerimeterTerraced blocks use
                    // AverageNumberOfStoreys cut toward zero (3.7 becomes 3), and OpenSpace and
                    // Mixed blocks are forced to 0 so they end up white.
                    NumStoreys = Bd.NumberOfFloors;
                    if (Bd.Type == Blocks.BlockData.BlockTypes.PerimeterTerraced)
                        NumStoreys = (int)Bd.AverageNumberOfStoreys;
                    if (Bd.Type == Blocks.BlockData.BlockTypes.OpenSpace || Bd.Type == Blocks.BlockData.BlockTypes.Mixed)
                        NumStoreys = 0;

                    // These are separate ifs, not an else-if chain, but the bands don't overlap,
                    // so exactly one of them sets the colour. Zero or less is white, 1 to 5 each
                    // have their own colour, 6 to 9 share one, and 10 or more share another; 7
                    // storeys, for example, gives (166, 0, 122).
                    if (NumStoreys <= 0) Bd.statShadingColor = Color.FromArgb(255, 255, 255);
                    if (NumStoreys == 1) Bd.statShadingColor = Color.FromArgb(128, 255, 0);
                    if (NumStoreys == 2) Bd.statShadingColor = Color.FromArgb(0, 255, 255);
                    if (NumStoreys == 3) Bd.statShadingColor = Color.FromArgb(243, 174, 12);
                    if (NumStoreys == 4) Bd.statShadingColor = Color.FromArgb(247, 80, 9);
                    if (NumStoreys == 5) Bd.statShadingColor = Color.FromArgb(184, 0, 0);
                    if (NumStoreys > 5 && NumStoreys < 10) Bd.statShadingColor = Color.FromArgb(166, 0, 122);
                    if (NumStoreys >= 10) Bd.statShadingColor = Color.FromArgb(72, 0, 52);
                }
                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.NoStoreysHiRise)
                {
                    // Storey count is derived the same way as in the NoStoreys branch just above.
                    NumStoreys = Bd.NumberOfFloors;
                    if (Bd.Type == Blocks.BlockData.BlockTypes.PerimeterTerraced)
                        NumStoreys = (int)Bd.AverageNumberOfStoreys;
                    if (Bd.Type == Blocks.BlockData.BlockTypes.OpenSpace || Bd.Type == Blocks.BlockData.BlockTypes.Mixed)
                        NumStoreys = 0;

                    // Finer bands for tall schemes, going up to 99 storeys. For example, 30
                    // storeys falls in the 25–49 band and gets (255, 192, 255), while 100 or more
                    // skips every band and lands on the final light grey (224, 224, 224).
                    if (NumStoreys <= 0) Bd.statShadingColor = Color.FromArgb(255, 255, 255);
                    else if (NumStoreys == 1) Bd.statShadingColor = Color.FromArgb(192, 255, 192);
                    else if (NumStoreys == 2) Bd.statShadingColor = Color.FromArgb(128, 255, 128);
                    else if (NumStoreys == 3) Bd.statShadingColor = Color.FromArgb(0, 255, 0);
                    else if (NumStoreys == 4) Bd.statShadingColor = Color.FromArgb(255, 255, 128);
                    else if (NumStoreys == 5) Bd.statShadingColor = Color.FromArgb(255, 255, 0);
                    else if (NumStoreys == 6) Bd.statShadingColor = Color.FromArgb(192, 192, 0);
                    else if (NumStoreys >= 7 && NumStoreys <= 9) Bd.statShadingColor = Color.FromArgb(255, 192, 128);
                    else if (NumStoreys >= 10 && NumStoreys <= 14) Bd.statShadingColor = Color.FromArgb(255, 128, 0);
                    else if (NumStoreys >= 15 && NumStoreys <= 19) Bd.statShadingColor = Color.FromArgb(192, 64, 0);
                    else if (NumStoreys >= 20 && NumStoreys <= 24) Bd.statShadingColor = Color.FromArgb(255, 0, 0);
                    else if (NumStoreys >= 25 && NumStoreys <= 49) Bd.statShadingColor = Color.FromArgb(255, 192, 255);
                    else if (NumStoreys >= 50 && NumStoreys <= 74) Bd.statShadingColor = Color.FromArgb(255, 128, 255);
                    else if (NumStoreys >= 75 && NumStoreys <= 99) Bd.statShadingColor = Color.FromArgb(192, 0, 192);
                    else
                        Bd.statShadingColor = Color.FromArgb(224, 224, 224);
                }

                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Conservation)
                {
                    // statShadingValue is cut to an int category code, so 2.9 becomes code 2. Only
                    // codes 0 or less and 1 to 4 set a colour; a code of 5 or more matches no test
                    // and the block keeps whatever colour it already had.
                    NumStoreys = (int)Bd.statShadingValue;
                    if (NumStoreys <= 0) Bd.statShadingColor = Color.FromArgb(255, 255, 255);
                    if (NumStoreys == 1) Bd.statShadingColor = Color.FromArgb(131, 6, 255);
                    if (NumStoreys == 2) Bd.statShadingColor = Color.FromArgb(192, 130, 225);
                    if (NumStoreys == 3) Bd.statShadingColor = Color.FromArgb(130, 200, 220);
                    if (NumStoreys == 4) Bd.statShadingColor = Color.FromArgb(228, 179, 73);
                }
                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.NetResDensity ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.NetHabResDensity ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.CO2Emissions ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.DailyTrips ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.PopulationDensity ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio ||
                         BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.UnitFloorArea
                    )
                {
                    // A value of exactly zero is always white and is never placed on the scale.
                    // When MinVal equals MaxVal, a fixed fraction of 0.5 avoids dividing by zero.
                    // Otherwise the fraction is (v − MinVal) / (MaxVal − MinVal); with MinVal 10,
                    // MaxVal 50 and v 30, that gives 0.5.
                    if (Bd.statShadingValue == 0)
                        Bd.statShadingColor = (Color.White);
                    else if (MaxVal == MinVal)
                        Bd.statShadingColor = Utils.Colours.InterpolateColorWithHue(0.5, 220, 120, 120, 0);
                    else
                        Bd.statShadingColor = Utils.Colours.InterpolateColorWithHue((Bd.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 120, 0);
                }
                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.NetElecUse ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.GasUse ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.WaterUse ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.RefuseGeneration
                    )
                {
                    // This scale is split at zero. A negative value is scaled against MinVal as (v
                    // − MinVal) / (0 − MinVal), so with MinVal −20 and v −5 the fraction is 0.75;
                    // a positive value is v / MaxVal, so with MaxVal 80 and v 20 it is 0.25. Each
                    // half passes its own last two arguments (0, 40 or 40, 90) to
                    // InterpolateColorWithHue.
                    if (Bd.statShadingValue == 0)
                        Bd.statShadingColor = (Color.White);
                    else if (Bd.statShadingValue < 0)
                        Bd.statShadingColor = Utils.Colours.InterpolateColorWithHue((Bd.statShadingValue - MinVal) / (0 - MinVal), 220, 120, 0, 40);
                    else
                        Bd.statShadingColor = Utils.Colours.InterpolateColorWithHue((Bd.statShadingValue - 0) / (MaxVal - 0), 220, 120, 40, 90);
                }
                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPosition ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPositionPerArea ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPresentValue ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.ParkingNet
                    )
                {
                    // The first test picks out blocks with no data, which are shown white, apart
                    // from blocks whose data is simply zero. For ParkingNet, a block has no data
                    // when both parking spaces and parking required are zero. For the appraisal
                    // types, all twelve cost and income totals must be zero and both cost-value
                    // lists empty.
                    if ((BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.ParkingNet)
                        ? (Bd.Movement.VehicleParking.statsParkingSpaces == 0 && Bd.Movement.VehicleParking.statsParkingRequired == 0)
                        : (Bd.CostsValues.statTotalCapitalized == 0 &&
                        Bd.CostsValues.statTotalConstruction == 0 &&
                        Bd.CostsValues.statTotalCost == 0 &&
                        Bd.CostsValues.statTotalIncome == 0 &&
                        Bd.CostsValues.statTotalPresentCapitalized == 0 &&
                        Bd.CostsValues.statTotalPresentConstruction == 0 &&
                        Bd.CostsValues.statTotalPresentCost == 0 &&
                        Bd.CostsValues.statTotalPresentIncome == 0 &&
                        Bd.CostsValues.statTotalPresentRental == 0 &&
                        Bd.CostsValues.statTotalPresentSale == 0 &&
                        Bd.CostsValues.statTotalRental == 0 &&
                        Bd.CostsValues.statTotalSale == 0 &&
                        Bd.DefaultCostsValues.Count + Bd.CostsValues.Count == 0))
                    {
                        Bd.statShadingColor = Color.White;
                    }
                    else
                    {
                        // The zero test and the sign test below are not chained with else. A zero
                        // value is set to Yellow here, then also fails the > 0 test, so the else
                        // path recolours it with InterpolateColorWithRGB at fraction 0 (0 /
                        // MinVal, or the literal 0 when MinVal is zero).
                        if (Bd.statShadingValue == 0)
                            Bd.statShadingColor = (Color.Yellow);
                        // Positive values run from Yellow toward DarkGreen as v / MaxVal; with
                        // MaxVal 200 and v 50 the fraction is 0.25. Negative values run toward
                        // DarkRed as v / MinVal, where the two negatives give a positive fraction;
                        // with MinVal −40 and v −10 it is again 0.25. The zero checks on MaxVal
                        // and MinVal prevent dividing by zero.
                        if (Bd.statShadingValue > 0)
                            if (MaxVal != 0)
                                Bd.statShadingColor = Utils.Colours.InterpolateColorWithRGB(Bd.statShadingValue / MaxVal, Color.Yellow, Color.DarkGreen);
                            else
                                Bd.statShadingColor = Utils.Colours.InterpolateColorWithRGB(0, Color.Yellow, Color.DarkGreen);
                        else
                            if (MinVal != 0)
                            Bd.statShadingColor = Utils.Colours.InterpolateColorWithRGB(Bd.statShadingValue / MinVal, Color.Yellow, Color.DarkRed);
                        else
                            Bd.statShadingColor = Utils.Colours.InterpolateColorWithRGB(0, Color.Yellow, Color.DarkRed);
                    }
                }
                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncome ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncomePerArea ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalSale ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalIncome ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalRental ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Parking
                    )
                {
                    // For Parking, a block has no data only when it has zero parking spaces; the
                    // appraisal types use the same all-zero cost test as above. Blocks with data
                    // use a one-sided scale: a zero value, or a MaxVal of zero, gives Yellow, and
                    // anything else moves toward DarkGreen by v / MaxVal.
                    if ((BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Parking)
                        ? (Bd.Movement.VehicleParking.statsParkingSpaces == 0)
                        : (Bd.CostsValues.statTotalCapitalized == 0 &&
                        Bd.CostsValues.statTotalConstruction == 0 &&
                        Bd.CostsValues.statTotalCost == 0 &&
                        Bd.CostsValues.statTotalIncome == 0 &&
                        Bd.CostsValues.statTotalPresentCapitalized == 0 &&
                        Bd.CostsValues.statTotalPresentConstruction == 0 &&
                        Bd.CostsValues.statTotalPresentCost == 0 &&
                        Bd.CostsValues.statTotalPresentIncome == 0 &&
                        Bd.CostsValues.statTotalPresentRental == 0 &&
                        Bd.CostsValues.statTotalPresentSale == 0 &&
                        Bd.CostsValues.statTotalRental == 0 &&
                        Bd.CostsValues.statTotalSale == 0 &&
                        Bd.DefaultCostsValues.Count + Bd.CostsValues.Count == 0))
                    {
                        Bd.statShadingColor = Color.White;
                    }
                    else if (Bd.statShadingValue == 0 || MaxVal == 0)
                        Bd.statShadingColor = (Color.Yellow);
                    else
                        Bd.statShadingColor = Utils.Colours.InterpolateColorWithRGB(Bd.statShadingValue / MaxVal, Color.Yellow, Color.DarkGreen);

                }
                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCost ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCostPerArea ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalCost ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.AppraisalConstruction ||
                        BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.ParkingRequired
                    )
                {
                    // For ParkingRequired, a block has no data when its required parking count is
                    // zero; the cost types reuse the all-zero cost test. Blocks with data show
                    // zero as Yellow, and other values move toward DarkRed by v / MaxVal, with no
                    // separate check for a MaxVal of zero in this branch.
                    if ((BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.ParkingRequired)
                        ? (Bd.Movement.VehicleParking.statsParkingRequired == 0)
                        : (Bd.CostsValues.statTotalCapitalized == 0 &&
                        Bd.CostsValues.statTotalConstruction == 0 &&
                        Bd.CostsValues.statTotalCost == 0 &&
                        Bd.CostsValues.statTotalIncome == 0 &&
                        Bd.CostsValues.statTotalPresentCapitalized == 0 &&
                        Bd.CostsValues.statTotalPresentConstruction == 0 &&
                        Bd.CostsValues.statTotalPresentCost == 0 &&
                        Bd.CostsValues.statTotalPresentIncome == 0 &&
                        Bd.CostsValues.statTotalPresentRental == 0 &&
                        Bd.CostsValues.statTotalPresentSale == 0 &&
                        Bd.CostsValues.statTotalRental == 0 &&
                        Bd.CostsValues.statTotalSale == 0 &&
                        Bd.DefaultCostsValues.Count + Bd.CostsValues.Count == 0))
                    {
                        Bd.statShadingColor = Color.White;
                    }
                    else if (Bd.statShadingValue == 0)
                        Bd.statShadingColor = (Color.Yellow);
                    else
                        Bd.statShadingColor = Utils.Colours.InterpolateColorWithRGB(Bd.statShadingValue / MaxVal, Color.Yellow, Color.DarkRed);
                }
                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Plugin)
                {
                    // When the plugin lookup did not give a valid plugin index, nothing is set and
                    // the block keeps its earlier colour. iVarID picks the variable inside
                    // PluginStats[iPluginID], whose Type decides between the numeric and the
                    // string path.
                    if (iPluginID >= 0)
                    {
                        // Without visualisation settings, Double variables use a built-in hue
                        // scale, and any other field type gets a colour from
                        // Utils.Colours.GetRandomColor, seeded with the block's statShadingString.
                        if (Xml == null)
                            if (mainData.Stats.PluginStats[iPluginID][iVarID].Type == TorraVia.PluginManager.Interfaces.DataStructures.Common.BasicFieldTypes.Double)
                            {
                                // A zero value is white. When MinVal equals MaxVal, the block is
                                // white if both are zero and a fixed red otherwise, which avoids
                                // dividing by zero. Any other value is placed on the scale by (v −
                                // MinVal) / (MaxVal − MinVal).
                                if (Bd.statShadingValue == 0)
                                    Bd.statShadingColor = (Color.White);
                                else if (MaxVal == MinVal)
                                    if (MinVal == 0)
                                        Bd.statShadingColor = Color.White;
                                    else
                                        Bd.statShadingColor = Color.FromArgb(244, 11, 11);
                                else
                                    Bd.statShadingColor = Utils.Colours.InterpolateColorWithHue((Bd.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                            }
                            else
                            {
                                Bd.statShadingColor = Utils.Colours.GetRandomColor(Bd.statShadingString);
                            }
                        else
                        {
                            // When visualisation settings exist, the colour comes entirely from
                            // them: the numeric overload takes the value together with the current
                            // range, and the string overload takes statShadingString.
                            if (mainData.Stats.PluginStats[iPluginID][iVarID].Type == TorraVia.PluginManager.Interfaces.DataStructures.Common.BasicFieldTypes.Double)
                                Bd.statShadingColor = Xml.GetColourFromValue(Bd.statShadingValue, MinVal, MaxVal);
                            else
                                Bd.statShadingColor = Xml.GetColourFromValue(Bd.statShadingString);
                        }


                    }
                }
                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Custom)
                {
                    // With no custom variable description, no colour is set and the block keeps
                    // whatever colour it had before.
                    if (aCustomVariableDesciptionData != null)
                    {
                        if (aCustomVariableDesciptionData.DataType == Custom.CustomVariableDesciptionData.CustomDataTypes.Double)
                        {
                            // Unlike the branches above, zero gets no special case here; only a
                            // flat range (MinVal equal to MaxVal) is shown white, and every other
                            // value is placed on the hue scale.
                            if (MaxVal == MinVal)
                                Bd.statShadingColor = Color.White;
                            else
                                Bd.statShadingColor = Utils.Colours.InterpolateColorWithHue((Bd.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                        }
                        else if (aCustomVariableDesciptionData.DataType == Custom.CustomVariableDesciptionData.CustomDataTypes.Bool)
                        {
                            // DarkGray is the default, used when the variable is missing or false.
                            // The loop looks through the block's FloorDataBlock custom variables
                            // for the first one whose ID matches, turns the block WhiteSmoke if
                            // its value is true, and stops at that first match either way.
                            Bd.statShadingColor = Color.DarkGray;
                            for (int i = 0; i < Bd.FloorDataBlock.CustomVariables.Count; i++)
                                if (Bd.FloorDataBlock.CustomVariables[i].IDdescription == aCustomVariableDesciptionData.ID)
                                {
                                    if (Bd.FloorDataBlock.CustomVariables[i].BoolValue == true)
                                        Bd.statShadingColor = Color.WhiteSmoke;
                                    break;
                                }
                        }
                        else if (aCustomVariableDesciptionData.DataType == Custom.CustomVariableDesciptionData.CustomDataTypes.String || aCustomVariableDesciptionData.DataType == Custom.CustomVariableDesciptionData.CustomDataTypes.StringArray)
                        {
                            string s;
                            // The two default variables are matched by reference:
                            // DefaultCustomVariables[0] reads the environmental rating string and
                            // DefaultCustomVariables[1] reads the ownership string. Any other
                            // variable is found by its position i in UserCustomVariables, and that
                            // same i indexes statsCustomVariableString, so the two lists must line
                            // up by index. If no ID matches, s stays empty.
                            if (aCustomVariableDesciptionData == Custom.CustomData.Instance.DefaultCustomVariables[0])
                                s = Bd.FloorDataBlock.EnvironmentalRating.StringValue;
                            else
                            {
                                s = "";
                                if (aCustomVariableDesciptionData == Custom.CustomData.Instance.DefaultCustomVariables[1])
                                    s = Bd.FloorDataBlock.Ownership.StringValue;
                                else
                                    for (int i = 0; i < Custom.CustomData.Instance.UserCustomVariables.Count; i++)
                                        if (Custom.CustomData.Instance.UserCustomVariables[i].ID == aCustomVariableDesciptionData.ID)
                                        {
                                            // A missing statsCustomVariableString list, or one
                                            // shorter than the user variable list, gives an empty
                                            // value instead of an out-of-range index.
                                            if (Bd.Stats.statsCustomVariableString != null && i < Bd.Stats.statsCustomVariableString.Count)
                                                s = Bd.Stats.statsCustomVariableString[i];
                                            else
                                                s = "";
                                            break;
                                        }
                            }

                            // An empty or null value is shown white and is left out of the legend
                            // lists.
                            if ((s == null) || (s == ""))
                                Bd.statShadingColor = Color.White;
                            else
                            {
                                // The colour seed joins the value with the variable name, so the
                                // same text under two different variables can give different
                                // colours. The legend lists take only the first block seen for
                                // each distinct value and store that block's colour alongside it.
                                Bd.statShadingColor = Utils.Colours.GetRandomColor(s + aCustomVariableDesciptionData.Name);
                                if (!CustomNames.Contains(s))
                                {
                                    CustomNames.Add(s);
                                    CustomColors.Add(Bd.statShadingColor);
                                }
                            }
                        }
                    }
                }
                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.DistanceTo)
                {
                    // Double.MaxValue and Double.MinValue act as markers for an unset range or an
                    // unreachable block, and such blocks are white.
                    if ((MaxVal == Double.MaxValue) || (MinVal == Double.MinValue) || (Bd.statShadingValue == Double.MaxValue))
                        Bd.statShadingColor = Color.White;
                    else
                    {
                        // With a flat range, MaxVal is lowered by one, which makes the denominator
                        // −1. With MinVal = MaxVal = 5, MaxVal becomes 4, and v = 5 gives (5 − 5)
                        // / −1 = 0. Because MaxVal is passed by ref, the change lasts for the
                        // remaining blocks and for the caller, so it happens only once.
                        if (MaxVal == MinVal)
                        {
                            MaxVal = MaxVal - 1;
                        }
                        Bd.statShadingColor = Utils.Colours.InterpolateColorWithHue((Bd.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                    }
                }
                else if (BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.Liveability)
                {
                    // The bands are set relative to the liveability distance limit from the
                    // settings. A NaN limit, a sentinel range or a sentinel value gives white. If
                    // the limit is not positive or the value is negative, nothing is set and the
                    // block keeps its earlier colour.
                    double dValue = Bd.statShadingValue;
                    double dThreshold = BlockShadingSettings.BlockShadingLiveability.MaxDistanceLimit;
                    if ((MaxVal == Double.MaxValue) || (MinVal == Double.MinValue) || Double.IsNaN(dThreshold) || (dValue == Double.MaxValue))
                        Bd.statShadingColor = Color.White;
                    else if (dThreshold > 0 && dValue >= 0)
                    {
                        // The comparisons are strict. With a limit of 500, a value above 600 is
                        // pink, above 500 up to 600 is Yellow, above 400 up to 500 is YellowGreen,
                        // and 400 or less is light green; exactly 600, for example, is Yellow.
                        if (dValue > dThreshold * 1.2)
                            Bd.statShadingColor = Color.FromArgb(255, 196, 196);
                        else if (dValue > dThreshold)
                            Bd.statShadingColor = Color.Yellow;
                        else if (dValue > dThreshold * 0.8)
                            Bd.statShadingColor = Color.YellowGreen;
                        else
                            Bd.statShadingColor = Color.FromArgb(191, 228, 154);
                    }
                }

                //set each floor individually:
                if (Bd.Type == Blocks.BlockData.BlockTypes.PerimeterTerraced)
                {
                    // Floor indexes run from −NumberOfBasements up to NumberOfFloors − 1, so 2
                    // basements and 3 floors cover −2..2, five floors in all. Terraced floors
                    // simply copy the block colour and their subdivisions are not visited.
                    for (int i = -Bd.NumberOfBasements; i <= Bd.NumberOfFloors - 1; i++)
                    {
                        fd = Bd.GetIndexedFloorData(i);
                        fd.statShadingColor = Bd.statShadingColor;
                    }
                }

                // Building and PerimeterMixedUse floors use the same index range, but a floor can
                // get its own colour instead of copying the block's.
                if (Bd.Type == Blocks.BlockData.BlockTypes.Building ||
                    Bd.Type == Blocks.BlockData.BlockTypes.PerimeterMixedUse)
                {
                    for (int i = -Bd.NumberOfBasements; i <= Bd.NumberOfFloors - 1; i++)
                    {
                        fd = Bd.GetIndexedFloorData(i);

                        // Only Building floors with more than one subdivision are coloured per
                        // subdivision. Each subdivision is recomputed by SetFloorShadingDefault
                        // when per-subdivision shading is enabled or the type is a land-use type;
                        // otherwise it copies the block colour. All other floors are treated as a
                        // single unit under the same rule. MinVal and MaxVal are passed by value
                        // here, after any change made by DistanceTo.
                        if ((Bd.Type == Blocks.BlockData.BlockTypes.Building) && (fd.Subdivs.Count > 1))
                        {
                            for (int j = 0; j < fd.Subdivs.Count; j++)
                                if (BlockShadingSettings.isBlockShadingPerSubdivision || BlockShadingSettings.BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.LandUse || BlockShadingSettings.BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.LandUseDefault)
                                    SetFloorShadingDefault(mainData, BlockShadingSettings, aCustomVariableDesciptionData, Bd, fd.Subdivs[j].Data, MinVal, MaxVal);
                                else
                                    fd.Subdivs[j].Data.statShadingColor = Bd.statShadingColor;
                        }
                        else
                            if (BlockShadingSettings.isBlockShadingPerSubdivision || BlockShadingSettings.BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.LandUse || BlockShadingSettings.BlockShadingType == DataStructures.Settings.BlockShadingSettingsData.BlockShadingTypes.LandUseDefault)
                            SetFloorShadingDefault(mainData, BlockShadingSettings, aCustomVariableDesciptionData, Bd, fd, MinVal, MaxVal);
                        else
                            fd.statShadingColor = Bd.statShadingColor;
                    }
                }
            }
        }
    }
}
