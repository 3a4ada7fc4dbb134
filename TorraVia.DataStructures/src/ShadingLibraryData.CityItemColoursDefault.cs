/*
 * Sets a display colour on every city item and every general object in the main data, using one
 * chosen shading type, and writes it to each object's statShadingColor. For each object, one
 * switch on that type picks the rule. Categorical types such as land use, group, phase, storeys
 * and conservation map to fixed or looked-up colours. Numeric types scale each object's
 * precomputed statShadingValue against the caller's MinVal and MaxVal range before turning it into
 * a colour. statShadingValue, statShadingString and the range are only read here, so they must
 * already be filled in. For custom string shading, the method also returns a legend as two
 * parallel lists of distinct names and their colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Drawing;
using System.Xml.Serialization;


using TorraVia.Utils;
using TorraVia.PluginManager;
using static TorraVia.PluginManager.Interfaces.DataStructures.Common;
using TorraVia.DataStructures.Settings;
using TorraVia.DataStructures.Custom;


namespace TorraVia.DataStructures
{
    public partial class ShadingLibraryData
    {
        ///<summary>
        /// Assigns colours to blocks based on CityItemShadingSettings.
        /// </summary>
        private static void SetCityItemShadingColoursDefault(MainDataStructure mainData, BlockShadingSettingsData CityItemShadingSettings, CustomVariableDesciptionData aCustomVariableDesciptionData,
            ref double MinVal, ref double MaxVal,
            out List<string> CustomNames, out List<Color> CustomColors)
        {
            // Scratch count shared by the storey and conservation cases. Each case assigns it
            // before reading it, so no value carries over from one item to the next.
            int fStorCount;

            // Read only by the plugin lookup below, where it selects the plugin variable to shade
            // by.
            string fShadingVarName = CityItemShadingSettings.BlockShadingVariableName;

            BlockShadingSettingsData.BlockShadingTypes fShadingType = CityItemShadingSettings.BlockShadingType;

            // Both legend lists start empty on each call. Only the custom string and string-array
            // case fills them, so for every other shading type the caller gets two empty lists.
            CustomNames = new List<string>();
            CustomColors = new List<Color>();

            //Populate the cityitem colours
            int pluginID = -1;
            // pluginID and pluginVar stay at -1 unless the plugin lookup runs. Both plugin cases
            // below skip colouring while pluginID is negative, and for non-plugin types these
            // values are never read.
            int pluginVar = -1;
            // Null here selects the built-in plugin colour scheme for city items in the loop
            // below. A non-null settings object instead supplies every city item colour.
            ShadingVisualisationSettingsData pluginSettings = null;
            if (fShadingType == BlockShadingSettingsData.BlockShadingTypes.Plugin)
            {
                // Looked up once before the loops because the variable name is the same for every
                // object. The two out values then index mainData.Stats.PluginStats in both loops.
                pluginSettings = GetDefaultPluginVisualizationSettingsData(mainData, fShadingVarName, out pluginID, out pluginVar);
            }
            // Each case colours item i from that item's own data plus the shared range. DistanceTo
            // is the one exception: it can widen MaxVal, and the wider value then applies to every
            // later item.
            for (int i = 0; i < mainData.CityItems.Count; i++)
            {

                switch (fShadingType)
                {

                    // Both land-use types share one rule: a block takes its floors' use colour
                    // only when all floors agree on it.
                    case BlockShadingSettingsData.BlockShadingTypes.LandUse:
                    case BlockShadingSettingsData.BlockShadingTypes.LandUseDefault:
                        // LightGray is what a block with no floor data gets, and also what a
                        // mixed-use block ends up with.
                        mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.LightGray;
                        if (mainData.CityItems[i].CityItemBlockData.MixedUseFloorData.Count > 0) {
                            // The first floor's use colour is the candidate, and every later floor
                            // is compared against it. Floors coloured A, A, A stay A; floors A, A,
                            // B stay A through the second floor and become LightGray as soon as B
                            // differs, which ends the loop.
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = mainData.Blocks.GetUseColour(mainData.CityItems[i].CityItemBlockData, mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[0], true);
                            for (int j = 1; j < mainData.CityItems[i].CityItemBlockData.MixedUseFloorData.Count; j++) {
                                if (mainData.Blocks.GetUseColour(mainData.CityItems[i].CityItemBlockData, mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j], true) != mainData.CityItems[i].CityItemBlockData.statShadingColor) {
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.LightGray;
                                    break;
                                }
                            }
                        }
                        break;

                    case BlockShadingSettingsData.BlockShadingTypes.Group:
                        // The colour is copied from the group found by the item's GroupID.
                        mainData.CityItems[i].CityItemBlockData.statShadingColor = mainData.Groups.GetGroupFromID (mainData.CityItems[i].GroupID).ColorGroup;
                        break;

                    case BlockShadingSettingsData.BlockShadingTypes.Phase:
                        // The colour is copied from the phase found by the item's PhaseID.
                        mainData.CityItems[i].CityItemBlockData.statShadingColor = mainData.Phases.GetPhaseFromID(mainData.CityItems[i].PhaseID).ColorPhase;
                        break;

                    case BlockShadingSettingsData.BlockShadingTypes.NoStoreys:
                        // The tests below are separate ifs rather than else-ifs. Their ranges (0
                        // or less, 1, 2, 3, 4, 5, 6 to 9, 10 or more) never overlap and together
                        // cover every integer, so exactly one of them sets the colour. For
                        // example, 7 floors fails every test up to 5 and matches only the 6-to-9
                        // band.
                        fStorCount = mainData.CityItems[i].CityItemBlockData.NumberOfFloors;
                        if (fStorCount <= 0)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(255, 255, 255);
                        }
                        if (fStorCount == 1)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(128, 255, 0);
                        }
                        if (fStorCount == 2)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(0, 255, 255);
                        }
                        if (fStorCount == 3)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(243, 174, 12);
                        }
                        if (fStorCount == 4)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(247, 80, 9);
                        }
                        if (fStorCount == 5)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(184, 0, 0);
                        }
                        if (fStorCount > 5 && fStorCount < 10)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(166, 0, 122);
                        }
                        if (fStorCount >= 10)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(72, 0, 52);
                        }                        
                        break;
                    case BlockShadingSettingsData.BlockShadingTypes.NoStoreysHiRise:
                        // Finer banding than NoStoreys for tall buildings. Counts 1 to 6 each get
                        // their own colour, then the bands are 7-9, 10-14, 15-19, 20-24, 25-49,
                        // 50-74 and 75-99, and the final else catches 100 and above. For example,
                        // 30 floors falls in the 25-49 band. The colours are given as packed
                        // 32-bit ARGB integers.
                        fStorCount = mainData.CityItems[i].CityItemBlockData.NumberOfFloors;
                        if (fStorCount <= 0)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(255, 255, 255);
                        }
                        else if (fStorCount == 1)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-4128832);
                        }
                        else if (fStorCount == 2)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-8323200);
                        }
                        else if (fStorCount == 3)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-16711936);
                        }
                        else if (fStorCount == 4)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-128);
                        }
                        else if (fStorCount == 5)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-256);
                        }
                        else if (fStorCount == 6)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-4145152);
                        }
                        else if (fStorCount >= 7 && fStorCount <= 9)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-16256);
                        }
                        else if (fStorCount >= 10 && fStorCount <= 14)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-32768);
                        }
                        else if (fStorCount >= 15 && fStorCount <= 19)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-4177920);
                        }
                        else if (fStorCount >= 20 && fStorCount <= 24)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-65536);
                        }
                        else if (fStorCount >= 25 && fStorCount <= 49)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-16129);
                        }
                        else if (fStorCount >= 50 && fStorCount <= 74)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-32513);
                        }
                        else if (fStorCount >= 75 && fStorCount <= 99)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-4194112);
                        }
                        else
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(-2039584);

                        }
                        break;

                    case BlockShadingSettingsData.BlockShadingTypes.Conservation:
                        // Starting at 0 means a block with no floors, or one whose floors all have
                        // values of zero or below, ends up white.
                        fStorCount = 0;
                        for (int j = 0; j <= mainData.CityItems[i].CityItemBlockData.MixedUseFloorData.Count - 1; j++)
                        {
                            // Takes the highest conservation value across the floors. The int cast
                            // truncates toward zero, so floor values 1.0 and 2.7 give max(1, 2) =
                            // 2.
                            fStorCount = Math.Max(fStorCount, (int)mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].ConservationValue);
                        }

                        // The ifs below test values that never overlap, so at most one of them
                        // sets the colour.
                        if (fStorCount <= 0)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(255, 255, 255);
                        }
                        if (fStorCount == 1)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(131, 6, 255);
                        }
                        if (fStorCount == 2)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(192, 130, 225);
                        }
                        if (fStorCount == 3)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(130, 200, 220);
                        }
                        if (fStorCount == 4)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(228, 179, 73);
                        }
                        break;

                    // These density and intensity types all share one hue scale over the caller's
                    // range.
                    case BlockShadingSettingsData.BlockShadingTypes.NetResDensity:
                    case BlockShadingSettingsData.BlockShadingTypes.NetHabResDensity:
                    case BlockShadingSettingsData.BlockShadingTypes.CO2Emissions:
                    case BlockShadingSettingsData.BlockShadingTypes.DailyTrips:
                    case BlockShadingSettingsData.BlockShadingTypes.PopulationDensity:
                    case BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio:
                    case BlockShadingSettingsData.BlockShadingTypes.UnitFloorArea:
                        // An exact zero is shown white instead of being placed on the scale, which
                        // sets zero-valued blocks apart from those at the minimum.
                        if (mainData.CityItems[i].CityItemBlockData.statShadingValue == 0.0)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.White;
                        }
                        else if (MaxVal == MinVal)
                        {
                            // With a zero-width range the normalisation below would divide by
                            // zero, so every non-zero item gets the midpoint fraction 0.5 instead.
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithHue(0.5, 220, 120, 120, 0);
                        }
                        else
                        {
                            // Normalises the value into the range. With MinVal 10, MaxVal 30 and a
                            // value of 25, the fraction is (25 - 10) / (30 - 10) = 0.75.
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithHue((mainData.CityItems[i].CityItemBlockData.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 120, 0);
                        }
                        break;

                    // Resource types are scaled separately on either side of zero, and negative
                    // and positive values pass different last two hue arguments.
                    case BlockShadingSettingsData.BlockShadingTypes.NetElecUse:
                    case BlockShadingSettingsData.BlockShadingTypes.GasUse:
                    case BlockShadingSettingsData.BlockShadingTypes.WaterUse:
                    case BlockShadingSettingsData.BlockShadingTypes.RefuseGeneration:
                        if (mainData.CityItems[i].CityItemBlockData.statShadingValue == 0.0)
                        {
                            // Exactly zero is white, so only non-zero values reach the two
                            // half-scales.
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.White;
                        }
                        else if (mainData.CityItems[i].CityItemBlockData.statShadingValue < 0.0)
                        {
                            // Negative values are scaled from MinVal up to zero. With MinVal -50
                            // and a value of -20, the fraction is (-20 + 50) / (0 + 50) = 0.6.
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithHue((mainData.CityItems[i].CityItemBlockData.statShadingValue - MinVal) / (0.0 - MinVal), 220, 120, 0, 40);
                        }
                        else
                        {
                            // Positive values are scaled from zero up to MaxVal. With MaxVal 200
                            // and a value of 50, the fraction is 50 / 200 = 0.25.
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithHue((mainData.CityItems[i].CityItemBlockData.statShadingValue - 0.0) / (MaxVal - 0.0), 220, 120, 40, 90);
                        }
                        break;

                    // Net values can be positive or negative. Positive ones are interpolated from
                    // Yellow toward DarkGreen by their share of MaxVal, and negative ones from
                    // Yellow toward DarkRed by their share of MinVal.
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPosition:
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPresentValue:
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPositionPerArea:
                    case BlockShadingSettingsData.BlockShadingTypes.ParkingNet:
                        // A block is treated as having no data, and shown white, in two cases. For
                        // ParkingNet, both its parking spaces and its required parking are zero.
                        // For the appraisal types, all twelve cost totals are zero and both cost
                        // lists are empty; the summed Count is zero only when both counts are
                        // zero.
                        if ((fShadingType == BlockShadingSettingsData.BlockShadingTypes.ParkingNet && (mainData.CityItems[i].CityItemBlockData.Movement.VehicleParking.statsParkingSpaces == 0 && mainData.CityItems[i].CityItemBlockData.Movement.VehicleParking.statsParkingRequired == 0)) ||
                            (fShadingType != BlockShadingSettingsData.BlockShadingTypes.ParkingNet && (mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalCapitalized == 0 &&
                             mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalConstruction == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalCost == 0 &&
                             mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalIncome == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentCapitalized == 0 &&
                             mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentConstruction == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentCost == 0 &&
                             mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentIncome == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentRental == 0 &&
                             mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentSale == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalRental == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalSale == 0 &&
                            (mainData.CityItems[i].CityItemBlockData.DefaultCostsValues.Count + mainData.CityItems[i].CityItemBlockData.CostsValues.Count == 0))))
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.White;
                        }
                        else
                        {
                            // A zero value is set to Yellow here. Because zero is not above zero,
                            // it also goes into the else branch below, which assigns it again
                            // through the DarkRed call with a fraction of 0, either as 0 / MinVal
                            // or as the literal 0.0.
                            if (mainData.CityItems[i].CityItemBlockData.statShadingValue == 0.0)
                            {
                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.Yellow;
                            }
                            if (mainData.CityItems[i].CityItemBlockData.statShadingValue > 0.0)
                            {
                                if (MaxVal != 0.0)
                                {
                                    // For example, MaxVal 1000 and a value of 250 give a fraction
                                    // of 0.25 between Yellow and DarkGreen.
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithRGB(mainData.CityItems[i].CityItemBlockData.statShadingValue / MaxVal, Color.Yellow, Color.DarkGreen);
                                }
                                else
                                {
                                    // MaxVal of zero would make the division undefined, so a fixed
                                    // fraction of 0 is passed instead.
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithRGB(0.0, Color.Yellow, Color.DarkGreen);
                                }
                            }
                            else
                            {
                                // A negative value divided by a negative MinVal gives a positive
                                // fraction: MinVal -400 and a value of -100 give 0.25 toward
                                // DarkRed.
                                if (MinVal != 0.0)
                                {
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithRGB(mainData.CityItems[i].CityItemBlockData.statShadingValue / MinVal, Color.Yellow, Color.DarkRed);
                                }
                                else
                                {
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithRGB(0.0, Color.Yellow, Color.DarkRed);
                                }
                            }
                        }
                        break;

                    // Income-style types use only one scale, from Yellow toward DarkGreen. The
                    // no-data test below is the same twelve-total, two-list test as above and
                    // gives white.
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncome:
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncomePerArea:
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalSale:
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalIncome:
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalRental:
                    case BlockShadingSettingsData.BlockShadingTypes.Parking:
                        if (mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalCapitalized == 0 &&
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalConstruction == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalCost == 0 &&
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalIncome == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentCapitalized == 0 &&
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentConstruction == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentCost == 0 &&
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentIncome == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentRental == 0 &&
                            mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentSale == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalRental == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalSale == 0 &&
                            (mainData.CityItems[i].CityItemBlockData.DefaultCostsValues.Count + mainData.CityItems[i].CityItemBlockData.CostsValues.Count == 0))
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.White;
                        }
                        else
                        {
                            // Testing MaxVal here keeps the division below from dividing by zero.
                            // If MaxVal is zero, every block that has cost data is shown Yellow.
                            if (mainData.CityItems[i].CityItemBlockData.statShadingValue == 0.0 || MaxVal == 0.0)
                            {
                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.Yellow;
                            }
                            else
                            {
                                // For example, MaxVal 500 and a value of 100 give 100 / 500 = 0.2
                                // toward DarkGreen.
                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithRGB(mainData.CityItems[i].CityItemBlockData.statShadingValue / MaxVal, Color.Yellow, Color.DarkGreen);
                            }
                        }
                        break;

                    // Cost-style types use a Yellow-to-DarkRed scale, with the same no-data test
                    // giving white.
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCost:
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCostPerArea:
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalCost:
                    case BlockShadingSettingsData.BlockShadingTypes.AppraisalConstruction:
                    case BlockShadingSettingsData.BlockShadingTypes.ParkingRequired:
                        if (mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalCapitalized == 0 &&
                             mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalConstruction == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalCost == 0 &&
                             mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalIncome == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentCapitalized == 0 &&
                             mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentConstruction == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentCost == 0 &&
                             mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentIncome == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentRental == 0 &&
                             mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalPresentSale == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalRental == 0 && mainData.CityItems[i].CityItemBlockData.CostsValues.statTotalSale == 0 &&
                             (mainData.CityItems[i].CityItemBlockData.DefaultCostsValues.Count + mainData.CityItems[i].CityItemBlockData.CostsValues.Count == 0))
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.White;
                        }
                        else
                        {
                            if (mainData.CityItems[i].CityItemBlockData.statShadingValue == 0.0)
                            {
                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.Yellow;
                            }
                            else
                            {
                                // For example, MaxVal 800 and a value of 200 give 200 / 800 = 0.25
                                // toward DarkRed.
                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithRGB(mainData.CityItems[i].CityItemBlockData.statShadingValue / MaxVal, Color.Yellow, Color.DarkRed);
                            }
                        }
                        break;
                    // Plugin shading has two schemes for city items. The built-in one runs when no
                    // visualisation settings were returned, and the settings object decides
                    // otherwise. In both, the plugin variable's field type chooses between numeric
                    // and text colouring.
                    case BlockShadingSettingsData.BlockShadingTypes.Plugin:
                        if (pluginID >= 0)
                        {
                            if (pluginSettings == null)
                            {
                                // The field type comes from the statistics table, indexed by the
                                // plugin and variable indices the lookup returned.
                                if (mainData.Stats.PluginStats[pluginID][pluginVar].Type == BasicFieldTypes.Double)
                                {
                                    if (mainData.CityItems[i].CityItemBlockData.statShadingValue == 0.0)
                                    {
                                        mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.White;
                                    }
                                    else
                                    {
                                        // A zero-width range cannot be normalised, so every
                                        // non-zero item gets one fixed colour, or white when the
                                        // range sits at zero.
                                        if (MaxVal == MinVal)
                                        {
                                            if (MinVal == 0.0)
                                            {
                                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.White;
                                            }
                                            else
                                            {
                                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(244, 11, 11); //red
                                            }

                                        }
                                        else
                                        {
                                            // For example, MinVal 0, MaxVal 40 and a value of 10
                                            // give 10 / 40 = 0.25.
                                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithHue((mainData.CityItems[i].CityItemBlockData.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-numeric plugin values are coloured from the item's text
                                    // value rather than from the range.
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.GetRandomColor(mainData.CityItems[i].CityItemBlockData.statShadingString);
                                }
                            }
                            else
                            {
                                if (mainData.Stats.PluginStats[pluginID][pluginVar].Type == BasicFieldTypes.Double)
                                {
                                    // The settings object receives the raw value together with the
                                    // range and returns the colour. None of the built-in white or
                                    // zero-width handling above applies on this path.
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = pluginSettings.GetColourFromValue(mainData.CityItems[i].CityItemBlockData.statShadingValue, MinVal, MaxVal);

                                }
                                else
                                {
                                    // Text values go to the overload that takes only the string,
                                    // with no range.
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = pluginSettings.GetColourFromValue(mainData.CityItems[i].CityItemBlockData.statShadingString);
                                }
                            }
                        }
                        break;

                    case BlockShadingSettingsData.BlockShadingTypes.Custom:
                        // Without a custom variable description, no branch runs and items keep the
                        // colour they already had.
                        if (aCustomVariableDesciptionData != null)
                        {
                            // The data-type checks below are separate ifs, but each tests a
                            // different type, so at most one of them runs.
                            if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                            {
                                if (MaxVal == MinVal)
                                {
                                    // A zero-width range cannot be normalised, so every item is
                                    // shown white.
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.White;
                                }
                                else
                                {
                                    // Same normalisation as the other hue scales. With MinVal 2,
                                    // MaxVal 6 and a value of 3, the fraction is (3 - 2) / (6 - 2)
                                    // = 0.25.
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithHue((mainData.CityItems[i].CityItemBlockData.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                                }
                            }
                            if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                            {
                                // DarkGray is the default. It stays when the block has no entry
                                // with this ID or the entry holds false. Only a true entry with
                                // this ID turns the block WhiteSmoke.
                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.DarkGray;
                                for (int j = 0; j < mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables.Count; j++)
                                {
                                    if (mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables[j].IDdescription == aCustomVariableDesciptionData.ID)
                                    {
                                        if (mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables[j].BoolValue == false)
                                        {
                                            // The search stops at the first entry with a matching
                                            // ID whatever its value, so any later entry with the
                                            // same ID is ignored.
                                            break;
                                        }
                                        mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.WhiteSmoke;
                                        break;

                                    }
                                }
                            }
                            if (aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.String || aCustomVariableDesciptionData.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
                            {
                                string stringToCompare;
                                // The first two default custom variables are read from dedicated
                                // fields of the floor data, EnvironmentalRating and Ownership.
                                // Every other variable is searched for by ID in the
                                // CustomVariables list.
                                if (aCustomVariableDesciptionData == CustomData.Instance.DefaultCustomVariables[0])
                                {
                                    stringToCompare = mainData.CityItems[i].CityItemBlockData.FloorDataBlock.EnvironmentalRating.StringValue;
                                }
                                else
                                {
                                    // The empty string remains when no entry has a matching ID,
                                    // which sends the item to the white branch below.
                                    stringToCompare = "";
                                    if (aCustomVariableDesciptionData == CustomData.Instance.DefaultCustomVariables[1])
                                    {
                                        stringToCompare = mainData.CityItems[i].CityItemBlockData.FloorDataBlock.Ownership.StringValue;
                                    }
                                    else
                                    {
                                        for (int j = 0; j < mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables.Count; j++)
                                        {
                                            if (mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables[j].IDdescription == aCustomVariableDesciptionData.ID)
                                            {
                                                stringToCompare = mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables[j].StringValue;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Missing or blank text gives white. This branch also whitens the
                                // floor data block's own shading colour, which no other case
                                // writes.
                                if (stringToCompare == null || stringToCompare == "")
                                {
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = mainData.CityItems[i].CityItemBlockData.FloorDataBlock.statShadingColor = Color.White;
                                }
                                else
                                {
                                    // The variable's name is appended to the text before
                                    // colouring, so the same text under two different custom
                                    // variables produces different inputs.
                                    mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.GetRandomColor(stringToCompare + aCustomVariableDesciptionData.Name);
                                    // The legend records each distinct text once, with the colour
                                    // of the first item that had it, and CustomColors stays
                                    // index-aligned with CustomNames. For example, items with "A",
                                    // "B", "A" give names [A, B] and two colours.
                                    if (CustomNames.Contains(stringToCompare) == false)
                                    {
                                        CustomNames.Add(stringToCompare);
                                        CustomColors.Add(mainData.CityItems[i].CityItemBlockData.statShadingColor);
                                    }
                                }
                            }
                        }
                        break;

                    case BlockShadingSettingsData.BlockShadingTypes.DistanceTo:
                        // An item is white when either end of the range equals double.MaxValue or
                        // double.MinValue, or when its own value equals double.MaxValue. Only the
                        // remaining items are placed on the hue scale.
                        if (MaxVal == double.MaxValue || MinVal == double.MinValue || mainData.CityItems[i].CityItemBlockData.statShadingValue == double.MaxValue)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.White;
                        }
                        else
                        {
                            // Widens a zero-width range by one so the division below is defined.
                            // MaxVal is a ref parameter, so the wider range applies to every later
                            // city item, to the general objects and to the caller. For example,
                            // MinVal and MaxVal both 5 become 5 and 6, and a value of 5 gives a
                            // fraction of 0.
                            if (MaxVal == MinVal) MaxVal += 1;
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Colours.InterpolateColorWithHue((mainData.CityItems[i].CityItemBlockData.statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                        }
                        break;

                    case BlockShadingSettingsData.BlockShadingTypes.Liveability:
                        // Liveability compares each score with the settings' MaxDistanceLimit
                        // rather than with the range. MinVal and MaxVal are only tested against
                        // double.MaxValue and double.MinValue.
                        double liveScore = mainData.CityItems[i].CityItemBlockData.statShadingValue;
                        double liveMax = CityItemShadingSettings.BlockShadingLiveability.MaxDistanceLimit;

                        // A NaN limit, or any of these extreme values, gives white.
                        if (MaxVal == double.MaxValue || MinVal == double.MinValue || double.IsNaN(liveMax) || liveScore == double.MaxValue)
                        {
                            mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.White;
                        }
                        else if (liveMax > 0 && liveScore >= 0)
                        {
                            // Bands are relative to the limit and tested from the top down. With a
                            // limit of 1000: a score of 1300 exceeds 1200 and gets the first
                            // colour, 1100 gets Yellow, 900 exceeds 800 and gets YellowGreen, and
                            // 500 falls to the last colour. A limit of zero or below, or a
                            // negative score, sets no colour, so the item keeps its previous one.
                            if (liveScore > 1.2 * liveMax)
                            {
                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(255, 196, 196);
                            }
                            else if (liveScore > liveMax)
                            {
                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.Yellow;
                            }
                            else if (liveScore > 0.80 * liveMax)
                            {
                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.YellowGreen;
                            }
                            else
                            {
                                mainData.CityItems[i].CityItemBlockData.statShadingColor = Color.FromArgb(191, 228, 154);
                            }
                        }
                        break;
                }
            }

            //Populate the generalObject colours
            for (int i = 0; i < mainData.GeneralObjects.Count; i++)
            {
                // General objects are coloured only under group, phase, plugin, distance and
                // liveability shading. Under every other type their colours are left as they were.
                switch (fShadingType)
                {
                    case BlockShadingSettingsData.BlockShadingTypes.Group:
                        // The colour is copied from the group found by the object's GroupID, as
                        // for city items.
                        mainData.GeneralObjects[i].statShadingColor = mainData.Groups.GetGroupFromID (mainData.GeneralObjects[i].GroupID).ColorGroup;
                        break;

                    case BlockShadingSettingsData.BlockShadingTypes.Phase:
                        // The colour is copied from the phase found by the object's PhaseID.
                        mainData.GeneralObjects[i].statShadingColor = mainData.Phases.GetPhaseFromID(mainData.GeneralObjects[i].PhaseID).ColorPhase;
                        break;

                    // Unlike city items, general objects always use the built-in plugin scheme,
                    // and pluginSettings is never consulted here.
                    case BlockShadingSettingsData.BlockShadingTypes.Plugin:
                        if (pluginID >= 0)
                        {
                            if (mainData.Stats.PluginStats[pluginID][pluginVar].Type == BasicFieldTypes.Double)
                            {
                                // A zero value is white, matching the city item rule.
                                if (mainData.GeneralObjects[i].statShadingValue == 0.0)
                                {
                                    mainData.GeneralObjects[i].statShadingColor = Color.White;
                                }
                                else
                                {
                                    // A zero-width range cannot be normalised, so non-zero objects
                                    // get one fixed colour, or white when the range sits at zero.
                                    if (MaxVal == MinVal)
                                    {
                                        if (MinVal == 0.0)
                                        {
                                            mainData.GeneralObjects[i].statShadingColor = Color.White;
                                        }
                                        else
                                        {
                                            mainData.GeneralObjects[i].statShadingColor = Color.FromArgb(244, 11, 11); //red
                                        }
                                    }
                                    else
                                    {
                                        // Same normalisation as for city items. With MinVal 0,
                                        // MaxVal 40 and a value of 30, the fraction is 0.75.
                                        mainData.GeneralObjects[i].statShadingColor = Colours.InterpolateColorWithHue((mainData.GeneralObjects[i].statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                                    }
                                }
                            }
                            else
                            {
                                // Non-numeric values are coloured from the object's text value.
                                mainData.GeneralObjects[i].statShadingColor = Colours.GetRandomColor(mainData.GeneralObjects[i].statShadingString);
                            }
                        }
                        break;
                    case BlockShadingSettingsData.BlockShadingTypes.DistanceTo:
                        // Same extreme-value test as for city items, which gives white.
                        if (MaxVal == double.MaxValue || MinVal == double.MinValue || mainData.GeneralObjects[i].statShadingValue == double.MaxValue)
                        {
                            mainData.GeneralObjects[i].statShadingColor = Color.White;
                        }
                        else
                        {
                            // MaxVal may already have been widened while the city items were
                            // coloured. In that case this test is false and the wider range
                            // carries over.
                            if (MaxVal == MinVal) MaxVal += 1;
                            mainData.GeneralObjects[i].statShadingColor = Colours.InterpolateColorWithHue((mainData.GeneralObjects[i].statShadingValue - MinVal) / (MaxVal - MinVal), 220, 120, 0, 200);
                        }
                        break;

                    case BlockShadingSettingsData.BlockShadingTypes.Liveability:
                        double liveScore = mainData.GeneralObjects[i].statShadingValue;
                        // Uses the same limit-relative bands as the city items, read from the same
                        // settings.
                        double liveMax = CityItemShadingSettings.BlockShadingLiveability.MaxDistanceLimit;

                        if (MaxVal == double.MaxValue || MinVal == double.MinValue || double.IsNaN(liveMax) || liveScore == double.MaxValue)
                        {
                            mainData.GeneralObjects[i].statShadingColor = Color.White;
                        }
                        else if (liveMax > 0 && liveScore >= 0)
                        {
                            // For example, with a limit of 500, a score of 450 exceeds 400 and
                            // gets YellowGreen, while 550 exceeds the limit and gets Yellow.
                            if (liveScore > 1.2 * liveMax)
                            {
                                mainData.GeneralObjects[i].statShadingColor = Color.FromArgb(255, 196, 196);
                            }
                            else if (liveScore > liveMax)
                            {
                                mainData.GeneralObjects[i].statShadingColor = Color.Yellow;
                            }
                            else if (liveScore > 0.80 * liveMax)
                            {
                                mainData.GeneralObjects[i].statShadingColor = Color.YellowGreen;
                            }
                            else
                            {
                                mainData.GeneralObjects[i].statShadingColor = Color.FromArgb(191, 228, 154);
                            }
                        }
                        break;
                    // Every other shading type leaves general objects untouched.
                    default:
                        break;
                }
            }
        }
    }
}
