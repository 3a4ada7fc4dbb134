/*
 * Holds one appraisal line item (a cost, construction cost, income, sale, rental or capitalized
 * value) together with how its amount is stated, when it falls and whether it is counted. An
 * amount is a fixed sum, a rate per measured quantity, or a fraction of a collection total.
 * Capitalized items read a parallel set of fields and divide the result by a capitalization yield.
 * The public ComputeValue picks an overload by the parent object's exact type, reading quantities
 * from aggregate Stats, from a floor, from a node or route, or from nothing. ComputeDate and
 * ComputeNetPresentValue then place the amount in time and discount it, while the string helpers,
 * Save and Load turn the item into display text and XML attributes.
 */
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;
using System;
using System.Xml;

namespace TorraVia.DataStructures.Appraisal
{
    /// <summary>
    /// Instances carry both the stored definition of an item and per-run results. Only the
    /// definition fields go through Save and Load. The stats fields are copied by Copy but never
    /// serialized, and the aux fields are neither copied nor serialized.
    /// </summary>
    public class CostValueItemData
    {
        /// <summary>
        /// Type decides which value fields apply. CapitalizedValue switches every computation to
        /// the ValueCapitalized fields and the Capitalization yield. Construction, Sale and Rental
        /// are the types grouped by isConstructionSaleRental, and only Construction gets the storey
        /// and basement surcharges in ComputeValue.
        /// </summary>
        public enum ItemTypes { Cost, Construction, Income, Sale, Rental, CapitalizedValue };
        /// <summary>
        /// Chooses which amount is read. Fixed uses the fixed sum as it is. Per multiplies a rate
        /// by a quantity picked by a PerTypes value. Percentage multiplies a fraction by a
        /// collection total picked by a PercentTypes value.
        /// </summary>
        public enum ItemValueTypes { Fixed, Per, Percentage };

        /// <summary>
        /// Each member maps to a measurement name in GetMeasurementNameFromPerType, which drives
        /// both its unit symbol in labels and the SI conversion in descriptions. The PerYear
        /// members are multiplied by 365 in every computation that handles them.
        /// </summary>
        public enum PerTypes { GFA, NFA, Footprint, LargeFootprint, ResUnit, NonResUnit, Unit, NonResPerson, ResPerson, Person, ActivityHour, RouteLength, HabRooms, ParkingSpace, CarTrip, TotalLengthVehicleRoutes,
            EmbodiedCO2, CO2EmissionsPerYear, ResourceElecUsePerYear, ResourceGasUsePerYear, ResourceOtherUsePerYear, ResourceGeneratedPerYear, ResourceWaterPerYear, ResourceRefusePerYear, ResourceRecycledPerYear};
        /// <summary>
        /// Selects the collection total that a Percentage item multiplies: statTotalConstruction,
        /// statTotalSale, statTotalRental, or the sum of sale and rental.
        /// </summary>
        public enum PercentTypes { ConstructionCost, SaleValue, RentalValue, SaleAndRentalValue };

        /// <summary>
        /// Resolved to a date by ComputeDate and turned into text by GetStringDescriptionTiming.
        /// New items default to PhaseMiddle.
        /// </summary>
        public enum TimingTypes { StartDate, SpecificDate, TriggerPoint, PhaseBeginning, PhaseMiddle, PhaseEnd };


        #region variables - main
        /// <summary>
        /// -1 marks an ID that is not set. Load also falls back to -1 when the attribute is missing
        /// or is not a number.
        /// </summary>
        public long ID = -1;
        public long ParentID = -1;
        public string Name = "";
        public string Notes = "";
        public ItemTypes Type;

        /// <summary>
        /// These six fields are read when Type is anything other than CapitalizedValue. Only the
        /// amount matching ValueType, together with its Per or Percent selector, affects the
        /// result.
        /// </summary>
        public ItemValueTypes ValueType;
        public PerTypes ValuePerType;
        public PercentTypes ValuePercentType;
        public double ValueFixed;
        public double ValuePer;
        /// <summary>
        /// Stored as a fraction, so 0.05 is shown as 5.00% and multiplies the chosen total by 0.05.
        /// </summary>
        public double ValuePercentage;

        /// <summary>
        /// A parallel set that is read only when Type is CapitalizedValue. The amount computed from
        /// it is then divided by Capitalization.
        /// </summary>
        public ItemValueTypes ValueCapitalizedType;
        public PerTypes ValueCapitalizedPerType;
        public PercentTypes ValueCapitalizedPercentType;
        public double ValueCapitalizedFixed;
        public double ValueCapitalizedPer;
        public double ValueCapitalizedPercentage;

        public TimingTypes TimingType = TimingTypes.PhaseMiddle;
        /// <summary>
        /// Stays at MaxValue until a specific date is chosen. It is only read when TimingType is
        /// SpecificDate.
        /// </summary>
        public DateTime TimingDate = DateTime.MaxValue;
        /// <summary>
        /// Looked up in the trigger collection only for TriggerPoint timing. An ID that is not
        /// found makes ComputeDate use DateTime.MaxValue before the adjustment.
        /// </summary>
        public long TimingTriggerPointID = -1;
        /// <summary>
        /// Used for phase timings only when isTimingAtElementPhase is false.
        /// </summary>
        public long TimingPhaseID = -1;
        /// <summary>
        /// When true, phase timings follow the ParentPhaseID passed to ComputeDate and the
        /// description reads Element Phase. When false, TimingPhaseID is looked up instead.
        /// </summary>
        public bool isTimingAtElementPhase = true;
        /// <summary>
        /// The offset, in days, that ComputeDate adds to the resolved date. TimingAdjustMeasurement
        /// only changes how it is displayed; for example, 14 with Weeks is shown as 2 Weeks.
        /// </summary>
        public double TimingAdjustDays;
        public string TimingAdjustMeasurement = "Days";

        /// <summary>
        /// A yield held as a fraction. Every ComputeValue overload multiplies capitalized amounts
        /// by 1 / Capitalization, so 0.05 turns a yearly 1,000 into 20,000. A zero or negative
        /// yield gives 0.
        /// </summary>
        public double Capitalization; // used for Capitialized Value
        public bool isIncluded = true; // flag to indicate whether the item should be (excuded) in the calculations

        // Statistical variables!
        public double statsTotalValue; //NOTE: CostValueItemCollectionData.GetStatTotalCostValueItems() modifies this, so the current value needs to be saved in CostValueItemCollectionData.CostsValues (in MainDataStructureDefaultingForm.cs)
        /// <summary>
        /// Read by ComputeNetPresentValue together with statsTimingDate and statsTotalValue. Copy
        /// carries all three stats fields across, but Save does not write them.
        /// </summary>
        public double statsTotalPresentValue;
        /// <summary>
        /// The date that ComputeNetPresentValue discounts from. ComputeDate returns dates of this
        /// kind, but this class never assigns the field itself outside Copy.
        /// </summary>
        public DateTime statsTimingDate;

        // Auxiliary variables!! used in setting up output info forms (for sorting etc) or to remember state in forms
        public int auxDaysSinceMinDate;
        public int auxUseTypeIndex = -1; //for default cost value items. default: -1, others: 0 = CostPerHabitableRoom, 1 = BuildingCost, 2 = LandValueGFA, ...
        public long auxCustomLandUseID = -1; // needed for custom parking in Floors 
        public long auxGroupID; // used in output data collection, to make sure appraisal result items are unique
        public long auxPhaseID; // used in output data collection, to make sure appraisal result items are unique
        public double auxBaseValueFixed;
        public double auxBaseValuePer;
        public double auxBaseValuePercentage;

        public double auxBaseValueCapitalizedFixed;
        public double auxBaseValueCapitalizedPer;
        public double auxBaseValueCapitalizedPercentage;

        #endregion

        /// <summary>
        /// Leaves Name empty and Type at Cost, the first enum member.
        /// </summary>
        public CostValueItemData()
        {
        }
        /// <summary>
        /// Names the item after its type, so an item created with ItemTypes.Sale gets the name Sale
        /// Value.
        /// </summary>
        public CostValueItemData(ItemTypes aType)
        {
            Type = aType;
            Name = ItemTypeToString(aType);
        }
        /// <summary>
        /// True for Construction, Sale and Rental, and false for Cost, Income and CapitalizedValue.
        /// </summary>
        public bool isConstructionSaleRental
        {
            get
            {
                return (Type == ItemTypes.Construction || Type == ItemTypes.Rental || Type == ItemTypes.Sale);
            }
        }
        /// <summary>
        /// Gives the display label for an item type, which StringToItemType reverses. A value
        /// outside the enum falls back to Cost.
        /// </summary>
        public static string ItemTypeToString(ItemTypes c)
        {
            switch (c)
            {
                case ItemTypes.Cost:
                    return "Cost"; // default
                case ItemTypes.Construction:
                    return "Construction Cost";
                case ItemTypes.Income:
                    return "Income";
                case ItemTypes.Sale:
                    return "Sale Value";
                case ItemTypes.Rental:
                    return "Rental Value";
                case ItemTypes.CapitalizedValue:
                    return "Capitalized Value";
                default:
                    return "Cost"; // default
            }
        }
        /// <summary>
        /// Returns the first type whose label equals s exactly, with case counted. Any unmatched
        /// text, including null, gives Cost, because the == comparison does not throw on null.
        /// </summary>
        public ItemTypes StringToItemType(string s)
        {
            foreach (ItemTypes e in Enum.GetValues(typeof(ItemTypes)))
            {
                if (ItemTypeToString(e) == s)
                {
                    return e;
                }
            }
            return ItemTypes.Cost;  // default
        }
        /// <summary>
        /// Gives the display label for a value type. A value outside the enum falls back to Fixed.
        /// </summary>
        public static string ItemValueTypeToString(ItemValueTypes v)
        {
            switch (v)
            {
                case ItemValueTypes.Fixed:
                    return "Fixed"; // default
                case ItemValueTypes.Per:
                    return "Per";
                case ItemValueTypes.Percentage:
                    return "Percentage";
                default:
                    return "Fixed"; // default
            }
        }
        /// <summary>
        /// The exact-label inverse of ItemValueTypeToString. Unmatched or null text gives Fixed.
        /// </summary>
        public ItemValueTypes StringToItemValueType(string s)
        {
            foreach (ItemValueTypes e in Enum.GetValues(typeof(ItemValueTypes)))
            {
                if (ItemValueTypeToString(e) == s)
                {
                    return e;
                }
            }
            return ItemValueTypes.Fixed; // default
        }
        /// <summary>
        /// Builds the label from the current unit symbol for the type's measurement, so the text
        /// changes when the unit setting changes. The symbol is fetched for every type, but only
        /// measured quantities put it in front of the label; counts such as units, people and
        /// parking spaces return fixed text.
        /// </summary>
        public static string PerTypeToString(PerTypes p)
        {
            string scaleSymbol = TorraVia.Units.UnitService.Instance.GetCurrentSymbol(GetMeasurementNameFromPerType(p));

            switch (p)
            {
                case PerTypes.GFA: // default
                    return scaleSymbol + " GFA";
                case PerTypes.NFA:
                    return scaleSymbol + " NFA";
                case PerTypes.Footprint:
                    return scaleSymbol + " Footprint";

                // Uses the same label words as Footprint. The two can only differ in the symbol,
                // which here comes from the LargeArea measurement.
                case PerTypes.LargeFootprint:
                    return scaleSymbol + " Footprint";

                case PerTypes.ResUnit:
                    return "Residential Unit";

                case PerTypes.NonResUnit:
                    return "Non-Residential Unit";

                case PerTypes.Unit:
                    return "Unit";

                case PerTypes.NonResPerson:
                    return "Non-Res Person";
                case PerTypes.ResPerson:
                    return "Resident";

                case PerTypes.Person:
                    return "Person";
                case PerTypes.ActivityHour:
                    return "Hour of Activity/Day";

                case PerTypes.RouteLength:
                    return scaleSymbol + " length (routes only)";
                case PerTypes.HabRooms:
                    return "Habitable Rooms";
                case PerTypes.ParkingSpace:
                    return "Parking Space";
                case PerTypes.CarTrip:
                    return "Car Trip/Day";
                case PerTypes.TotalLengthVehicleRoutes:
                    return "Total Length of Vehicle Routes";

                case PerTypes.EmbodiedCO2:
                    return scaleSymbol + " Embodied CO2";
                case PerTypes.CO2EmissionsPerYear:
                    return scaleSymbol + " CO2 Emissions/Year";
                case PerTypes.ResourceElecUsePerYear:
                    return scaleSymbol + " Electrical Use/Year";
                case PerTypes.ResourceGasUsePerYear:
                    return scaleSymbol + " Gas Use/Year";
                case PerTypes.ResourceOtherUsePerYear:
                    return scaleSymbol + " Other Energy Use/Year";
                case PerTypes.ResourceGeneratedPerYear:
                    return scaleSymbol + " Electricity Generated/Year";
                case PerTypes.ResourceWaterPerYear:
                    return scaleSymbol + " Water Use/Year";
                case PerTypes.ResourceRefusePerYear:
                    return scaleSymbol + " Refuse Generated/Year";
                case PerTypes.ResourceRecycledPerYear:
                    return scaleSymbol + " Recycled Refuse/Year";

                default:
                    return scaleSymbol + " GFA"; // default
            }
        }
        /// <summary>
        /// Compares s against labels built with the current unit symbols, so a label made under
        /// another unit setting matches nothing and gives GFA. When two members produce the same
        /// label, the earlier one in enum order wins; Footprint comes before LargeFootprint if both
        /// symbols are equal.
        /// </summary>
        public static PerTypes StringToPerType(string s)
        {
            foreach (PerTypes e in Enum.GetValues(typeof(PerTypes)))
            {
                if (PerTypeToString(e) == s)
                {
                    return e;
                }
            }
            return PerTypes.GFA;  // default
        }
        /// <summary>
        /// Gives the measurement name that is passed to the unit service for both the symbol in
        /// labels and the per-unit conversion in GetStringDescriptionType. Unknown values fall back
        /// to SmallArea.
        /// </summary>
        public static string GetMeasurementNameFromPerType(PerTypes p)
        {
            switch (p)
            {
                case PerTypes.GFA:
                    return "SmallArea";
                case PerTypes.NFA:
                    return "SmallArea";
                case PerTypes.Footprint:
                    return "SmallArea";

                case PerTypes.LargeFootprint:
                    return "LargeArea";

                case PerTypes.ResUnit:
                    return "Units";

                case PerTypes.NonResUnit:
                    return "Units";

                case PerTypes.Unit:
                    return "Units";

                case PerTypes.NonResPerson:
                    return "People";
                case PerTypes.ResPerson:
                    return "People";

                case PerTypes.Person:
                    return "People";

                case PerTypes.ActivityHour:
                    return "Units";

                case PerTypes.RouteLength:
                    return "Length";
                case PerTypes.HabRooms:
                    return "Units";
                case PerTypes.ParkingSpace:
                    return "ParkingSpaces";
                case PerTypes.CarTrip:
                    return "Trips";
                case PerTypes.TotalLengthVehicleRoutes:
                    return "Length";

                case PerTypes.EmbodiedCO2:
                    return "Mass";
                case PerTypes.CO2EmissionsPerYear:
                    return "Mass";
                case PerTypes.ResourceElecUsePerYear:
                    return "Energy";
                case PerTypes.ResourceGasUsePerYear:
                    return "Energy";
                case PerTypes.ResourceOtherUsePerYear:
                    return "Energy";
                case PerTypes.ResourceGeneratedPerYear:
                    return "Energy";
                case PerTypes.ResourceWaterPerYear:
                    return "Volume";
                case PerTypes.ResourceRefusePerYear:
                    return "Mass";
                case PerTypes.ResourceRecycledPerYear:
                    return "Mass";

                default:
                    return "SmallArea"; // default
            }
        }
        /// <summary>
        /// Gives the display label for the total a percentage applies to. A value outside the enum
        /// falls back to Construction Cost.
        /// </summary>
        public static string PercentTypeToString(PercentTypes p)
        {
            switch (p)
            {
                case PercentTypes.ConstructionCost:
                    return "Construction Cost"; // default
                case PercentTypes.SaleValue:
                    return "Sale Value";
                case PercentTypes.RentalValue:
                    return "Rental Value";
                case PercentTypes.SaleAndRentalValue:
                    return "Sale and Rental Value";
                default:
                    return "Construction Cost"; // default
            }
        }
        /// <summary>
        /// The exact-label inverse of PercentTypeToString. Unmatched or null text gives
        /// ConstructionCost.
        /// </summary>
        public static PercentTypes StringToPercentType(string s)
        {
            foreach (PercentTypes e in Enum.GetValues(typeof(PercentTypes)))
            {
                if (PercentTypeToString(e) == s)
                {
                    return e;
                }
            }
            return PercentTypes.ConstructionCost;  // default
        }
        /// <summary>
        /// Copies every definition field, including isIncluded.
        /// </summary>
        public static void Copy(CostValueItemData fromItem, CostValueItemData toItem)
        {
            Copy(fromItem, toItem, true);
        }
        /// <summary>
        /// Copies the definition and the three stats fields from fromItem onto an existing toItem.
        /// The aux fields and isResidualized keep the values they already had in toItem.
        /// </summary>
        public static void Copy(CostValueItemData fromItem, CostValueItemData toItem, bool isCopyIncluded)
        {
            toItem.ID = fromItem.ID;
            toItem.ParentID = fromItem.ParentID;
            toItem.Name = fromItem.Name;
            toItem.Type = fromItem.Type;
            toItem.ValueType = fromItem.ValueType;
            toItem.ValuePerType = fromItem.ValuePerType;
            toItem.ValuePercentType = fromItem.ValuePercentType;
            toItem.ValueFixed = fromItem.ValueFixed;
            toItem.ValuePer = fromItem.ValuePer;
            toItem.ValuePercentage = fromItem.ValuePercentage;

            toItem.ValueCapitalizedType = fromItem.ValueCapitalizedType;
            toItem.ValueCapitalizedPerType = fromItem.ValueCapitalizedPerType;
            toItem.ValueCapitalizedPercentType = fromItem.ValueCapitalizedPercentType;
            toItem.ValueCapitalizedFixed = fromItem.ValueCapitalizedFixed;
            toItem.ValueCapitalizedPer = fromItem.ValueCapitalizedPer;
            toItem.ValueCapitalizedPercentage = fromItem.ValueCapitalizedPercentage;

            toItem.TimingType = fromItem.TimingType;
            toItem.TimingDate = fromItem.TimingDate;
            toItem.TimingTriggerPointID = fromItem.TimingTriggerPointID;
            toItem.TimingPhaseID = fromItem.TimingPhaseID;
            toItem.TimingAdjustDays = fromItem.TimingAdjustDays;
            toItem.TimingAdjustMeasurement = fromItem.TimingAdjustMeasurement;
            toItem.isTimingAtElementPhase = fromItem.isTimingAtElementPhase;

            toItem.Capitalization = fromItem.Capitalization;
            toItem.Notes = fromItem.Notes;

            if (isCopyIncluded) //if only the name or notes are changed you don't want to set this "false"
            {
                toItem.isIncluded = fromItem.isIncluded;
            }

            toItem.statsTimingDate = fromItem.statsTimingDate;
            toItem.statsTotalPresentValue = fromItem.statsTotalPresentValue;
            toItem.statsTotalValue = fromItem.statsTotalValue;
        }
        /// <summary>
        /// Formats with thousands separators.
        /// </summary>
        public string GetStringDescriptionType()
        {
            return GetStringDescriptionType(true);
        }
        /// <summary>
        /// Saves some repeated bits of code
        /// </summary>
        /// <param name="isUseThousandsSeparators">If false then will not use commas as thousand separators.
        /// This is required because in the Excel output these are messed up as the separators are a number so do not combine with strings properly.</param>

        public string GetStringDescriptionType(bool isUseThousandsSeparators)
        {
            double myValue;

            // With separators, 1234567.5 is shown as 1,234,567.50; without them it is shown as
            // 1234567.50.
            string unitFormat = "###,###,###,##0.00";
            if (!isUseThousandsSeparators)
                unitFormat = "#0.00";

            // The same currency symbol prefixes the fixed and per forms. The percentage forms do
            // not use it.
            string scaleSymbol = TorraVia.Units.UnitService.Instance.GetCurrentSymbol("Currency");
            if (Type != ItemTypes.CapitalizedValue)
            {
                switch (ValueType)
                {
                    case ItemValueTypes.Fixed:
                        return "Fixed at " + scaleSymbol + ValueFixed.ToString(unitFormat);
                    case ItemValueTypes.Per:
                        // The stored rate is per SI unit. Dividing it by the number of display
                        // units that one SI unit converts to gives the rate per display unit, so
                        // if the conversion returns 10, a stored 500 is shown as 50.00.
                        myValue = TorraVia.Units.UnitService.Instance.ConvertFromSI(1.0, GetMeasurementNameFromPerType(ValuePerType));
                        myValue = ValuePer / myValue;
                        return scaleSymbol + myValue.ToString(unitFormat) + " per " + PerTypeToString(ValuePerType);
                    case ItemValueTypes.Percentage:
                        // The value is stored as a fraction, so 0.125 prints as 12.50%.
                        myValue = ValuePercentage * 100.0;
                        return myValue.ToString("0.00") + "% of " + PercentTypeToString(ValuePercentType);
                }
            }
            else
            {
                // The yield prints with the 0.## format, so 0.065 shows as 6.5 and 0.05 shows as
                // 5, with trailing zeros dropped.
                double myCapPercentage = Capitalization * 100.0;
                switch (ValueCapitalizedType)
                {
                    case ItemValueTypes.Fixed:
                        return "Fixed at " + scaleSymbol + ValueCapitalizedFixed.ToString(unitFormat) + " @ " + myCapPercentage.ToString("0.##") + "% in perp.";
                    case ItemValueTypes.Per:
                        myValue = TorraVia.Units.UnitService.Instance.ConvertFromSI(1.0, GetMeasurementNameFromPerType(ValueCapitalizedPerType));
                        myValue = ValueCapitalizedPer / myValue;
                        return scaleSymbol + myValue.ToString(unitFormat) + " per " + PerTypeToString(ValueCapitalizedPerType) + " @ " + myCapPercentage.ToString("0.##") + "% in perp.";
                    case ItemValueTypes.Percentage:
                        myValue = ValueCapitalizedPercentage * 100.0;
                        return myValue.ToString("0.00") + "% of " + PercentTypeToString(ValueCapitalizedPercentType) + " @ " + myCapPercentage.ToString("0.##") + "% in perp.";
                }
            }
            // Reached only when the relevant value type is outside the three enum members.
            return "";
        }

        /// <summary>
        /// Phase names and trigger data come from mainData. It is dereferenced for phase timing
        /// that is not at the element phase and for trigger timing, so it must be non-null in those
        /// cases.
        /// </summary>
        public string GetStringDescriptionTiming(MainDataStructure mainData)
        {
            string strOut = "";
            switch (TimingType)
            {
                case TimingTypes.StartDate:
                    strOut = "At starting date";
                    break;
                case TimingTypes.SpecificDate:
                    // ToShortDateString follows the current culture's short date pattern.
                    strOut = "On " + TimingDate.ToShortDateString();
                    break;
                case TimingTypes.PhaseBeginning:
                case TimingTypes.PhaseEnd:
                case TimingTypes.PhaseMiddle:
                    // Stays empty when the phase ID is not found, which gives text such as "At
                    // beginning of " with nothing after it.
                    string strPhaseName = "";
                    if (isTimingAtElementPhase)
                    {
                        strPhaseName = "Element Phase";
                    }
                    else
                    {
                        if (mainData.Phases.GetPhaseFromID(TimingPhaseID) != null)
                            strPhaseName = mainData.Phases.GetPhaseFromID(TimingPhaseID).Name;
                    }
                    if (TimingType == TimingTypes.PhaseBeginning)
                    {
                        strOut = "At beginning of " + strPhaseName;
                    }
                    if (TimingType == TimingTypes.PhaseEnd)
                    {
                        strOut = "At end of " + strPhaseName;
                    }
                    if (TimingType == TimingTypes.PhaseMiddle)
                    {
                        strOut = "Midpoint of " + strPhaseName;
                    }
                    break;
                case TimingTypes.TriggerPoint:
                    string strTriggerName = "";
                    // The bracket reports the trigger's stored statsTriggerDateTime. MinValue is
                    // read as the appraisal starting date and MaxValue as never. A trigger that is
                    // not found leaves just "At ".
                    TriggerPointData myTrigger = mainData.Triggers.GetTriggerFromID(TimingTriggerPointID);
                    if (myTrigger != null)
                        strTriggerName = mainData.Triggers.GetTriggerFromID(TimingTriggerPointID).Name;
                    strOut = "At " + strTriggerName;
                    if (myTrigger != null)
                    {
                        if (myTrigger.statsTriggerDateTime == DateTime.MinValue)
                            strOut += " (at starting date " + mainData.Defaults.AppraisalStartingDate.ToShortDateString() + ")";
                        else if (myTrigger.statsTriggerDateTime == DateTime.MaxValue)
                            strOut += " (never)";
                        else
                            strOut += " (" + myTrigger.statsTriggerDateTime.ToShortDateString() + ")";
                    }
                    break;
            }
            // Adds a signed offset in the chosen measurement. For example, 14 days with Weeks
            // gives " (+2 Weeks)", and -30 days with Months gives " (-0.99 Months)", since 30 × 12
            // / 365 ≈ 0.986. A zero offset adds nothing.
            if (TimingAdjustDays != 0)
            {
                if (TimingAdjustDays > 0)
                {
                    strOut += " (+";
                }
                else
                {
                    strOut += " (-";
                }
                double n = Math.Abs(DayConversionFactor(TimingAdjustMeasurement) * TimingAdjustDays);
                strOut += (n).ToString("0.##") + " " + TimingAdjustMeasurement + ")";
            }
            return strOut;
        }

        /// <summary>
        /// Unrecognized names, including Days itself, leave the factor at 1. Months and Quarters
        /// assume a 365-day year, so 365 days convert to 12 months or to 4 quarters.
        /// </summary>
        public static double DayConversionFactor(string TimingAdjustMeasurement)//the date lag (TimingAdjustDays) is stored with days as the base measurement, so the interface value = days * factor
        {
            double conversionFactor = 1.0;
            if (TimingAdjustMeasurement == "Weeks")
                conversionFactor = 1.0 / 7.0;
            if (TimingAdjustMeasurement == "Months")
                conversionFactor = 1.0 / 365.0 * 12.0;
            if (TimingAdjustMeasurement == "Quarters")
                conversionFactor = 1.0 / 365.0 * 4.0;
            if (TimingAdjustMeasurement == "Years")
                conversionFactor = 1.0 / 365.0;
            return conversionFactor;
        }

        /// <summary>
        /// Not written by Save, read by Load or copied by Copy.
        /// </summary>
        public bool isResidualized = false;


        /// <summary>
        /// Writes one CostValueItemData element with each definition field as an attribute. Enums
        /// are written by name, and numbers, booleans and dates with ToString. The stats, aux and
        /// isResidualized fields are not written.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("CostValueItemData");
            writer.WriteAttributeString("ParentID", ParentID.ToString());
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Notes", Notes);
            writer.WriteAttributeString("Type", Enum.GetName(typeof(ItemTypes), Type));
            writer.WriteAttributeString("ValueType", Enum.GetName(typeof(ItemValueTypes), ValueType));
            writer.WriteAttributeString("ValuePerType", Enum.GetName(typeof(PerTypes), ValuePerType));
            writer.WriteAttributeString("ValuePercentType", Enum.GetName(typeof(PercentTypes), ValuePercentType));
            writer.WriteAttributeString("ValueFixed", ValueFixed.ToString());
            writer.WriteAttributeString("ValuePer", ValuePer.ToString());
            writer.WriteAttributeString("ValuePercentage", ValuePercentage.ToString());
            writer.WriteAttributeString("ValueCapitalizedType", Enum.GetName(typeof(ItemValueTypes), ValueCapitalizedType));
            writer.WriteAttributeString("ValueCapitalizedPerType", Enum.GetName(typeof(PerTypes), ValueCapitalizedPerType));
            writer.WriteAttributeString("ValueCapitalizedPercentType", Enum.GetName(typeof(PercentTypes), ValueCapitalizedPercentType));
            writer.WriteAttributeString("ValueCapitalizedFixed", ValueCapitalizedFixed.ToString());
            writer.WriteAttributeString("ValueCapitalizedPer", ValueCapitalizedPer.ToString());
            writer.WriteAttributeString("ValueCapitalizedPercentage", ValueCapitalizedPercentage.ToString());
            writer.WriteAttributeString("TimingType", Enum.GetName(typeof(TimingTypes), TimingType));
            writer.WriteAttributeString("TimingDate", TimingDate.ToString());
            writer.WriteAttributeString("TimingTriggerPointID", TimingTriggerPointID.ToString());
            writer.WriteAttributeString("TimingPhaseID", TimingPhaseID.ToString());
            writer.WriteAttributeString("TimingAdjustDays", TimingAdjustDays.ToString());
            writer.WriteAttributeString("TimingAdjustMeasurement", TimingAdjustMeasurement.ToString());
            writer.WriteAttributeString("isTimingAtElementPhase", isTimingAtElementPhase.ToString());
            writer.WriteAttributeString("Capitalization", Capitalization.ToString());
            writer.WriteAttributeString("isIncluded", isIncluded.ToString());
            writer.WriteEndElement();
        }
        /// <summary>
        /// reader should be at node CostValueItemData
        /// </summary>
        public void Load(XmlReader reader)
        {
            // ID and ParentID fall back to -1 when the attribute is missing or not a number,
            // because long.Parse throws on null and on bad text.
            try
            {
                ID = long.Parse(reader["ID"]);
            }
            catch
            {
                ID = -1;
            }
            try
            {
                ParentID = long.Parse(reader["ParentID"]);
            }
            catch
            {
                ParentID = -1;
            }

            // Missing Name or Notes attributes become empty strings, so later string use never
            // meets null.
            Name = reader["Name"];
            if (Name == null)
                Name = "";

            Notes = reader["Notes"];
            if (Notes == null)
                Notes = "";

            // From here on the attributes are required. Enum.Parse, double.Parse, long.Parse and
            // DateTime.Parse throw on a missing or malformed value, and the fields assigned before
            // that point stay changed.
            Type = (ItemTypes)Enum.Parse(typeof(ItemTypes), reader["Type"]);
            ValueType = (ItemValueTypes)Enum.Parse(typeof(ItemValueTypes), reader["ValueType"]);
            ValuePerType = (PerTypes)Enum.Parse(typeof(PerTypes), reader["ValuePerType"]);
            ValuePercentType = (PercentTypes)Enum.Parse(typeof(PercentTypes), reader["ValuePercentType"]);
            ValueFixed = double.Parse(reader["ValueFixed"]);
            ValuePer = double.Parse(reader["ValuePer"]);
            ValuePercentage = double.Parse(reader["ValuePercentage"]);

            ValueCapitalizedType = (ItemValueTypes)Enum.Parse(typeof(ItemValueTypes), reader["ValueCapitalizedType"]);
            ValueCapitalizedPerType = (PerTypes)Enum.Parse(typeof(PerTypes), reader["ValueCapitalizedPerType"]);
            ValueCapitalizedPercentType = (PercentTypes)Enum.Parse(typeof(PercentTypes), reader["ValueCapitalizedPercentType"]);
            ValueCapitalizedFixed = double.Parse(reader["ValueCapitalizedFixed"]);
            ValueCapitalizedPer = double.Parse(reader["ValueCapitalizedPer"]);
            ValueCapitalizedPercentage = double.Parse(reader["ValueCapitalizedPercentage"]);

            TimingType = (TimingTypes)Enum.Parse(typeof(TimingTypes), reader["TimingType"]);
            TimingDate = DateTime.Parse(reader["TimingDate"]);
            TimingTriggerPointID = long.Parse(reader["TimingTriggerPointID"]);
            TimingPhaseID = long.Parse(reader["TimingPhaseID"]);
            TimingAdjustDays = double.Parse(reader["TimingAdjustDays"]);
            // A missing measurement means Days, the factor-1 case of DayConversionFactor.
            TimingAdjustMeasurement = reader["TimingAdjustMeasurement"];
            if (TimingAdjustMeasurement == null)
                TimingAdjustMeasurement = "Days";
            // A missing or unreadable flag gives false, which differs from the field's default of
            // true for new items.
            try
            {
                isTimingAtElementPhase = bool.Parse(reader["isTimingAtElementPhase"]);
            }
            catch
            {
                isTimingAtElementPhase = false;
            }
            Capitalization = double.Parse(reader["Capitalization"]);
            // Required like the other parsed fields, and read last.
            isIncluded = bool.Parse(reader["isIncluded"]);
        }
        // All below computes the value of the appraisal item

        public static double ComputeValue(CostValueItemData aCostValueItemData, object ParentObject, DefaultsData Defaults,
         SettingsData Settings,
            BlockData ParentBlock, int BasementIndex)
        {
            // Chooses the overload by exact runtime type, so a subclass of a listed type matches
            // none of them and gets 0, and a null ParentObject throws at GetType. Main data,
            // groups, phases and blocks read their precomputed Stats. Routes and nodes use their
            // own geometry and movement. Trees and city items allow only fixed and percentage
            // amounts. Floors read their own areas and counts.
            Type rType = ParentObject.GetType();
            if (rType == typeof(MainDataStructure))
            {
                MainDataStructure mainData = (MainDataStructure)ParentObject;
                ComputeValue(aCostValueItemData, mainData.CostsValues, mainData.Stats, mainData.Movement);
                return ComputeValue(aCostValueItemData, mainData.CostsValues, mainData.Stats, mainData.Movement);
            }
            if (rType == typeof(GroupData))
            {
                GroupData myGroup = (GroupData)ParentObject;
                return ComputeValue(aCostValueItemData, myGroup.CostsValues, myGroup.Stats, myGroup.Movement);
            }
            if (rType == typeof(PhaseData))
            {
                PhaseData myPhase = (PhaseData)ParentObject;
                return ComputeValue(aCostValueItemData, myPhase.CostsValues, myPhase.Stats, myPhase.Movement);
            }
            if (rType == typeof(BlockData))
            {
                BlockData myBlock = (BlockData)ParentObject;
                // Construction items on building-type blocks at or above the storey threshold get
                // a surcharge after the aggregate value. With AppraisalConstructionAdditionalCost
                // 0.1 and a threshold of 10, a 12-storey block's 1,000,000 becomes 1,100,000,
                // while a 9-storey block keeps 1,000,000.
                double tempValue = ComputeValue(aCostValueItemData, myBlock.CostsValues, myBlock.Stats, myBlock.Movement);
                if (aCostValueItemData.Type == ItemTypes.Construction)
                {
                    if (myBlock.Type == BlockData.BlockTypes.Building || myBlock.Type == BlockData.BlockTypes.PerimeterMixedUse || myBlock.Type == BlockData.BlockTypes.PerimeterTerraced)
                    {
                        // The threshold is inclusive, so a block with exactly that many floors is
                        // surcharged.
                        if (myBlock.NumberOfFloors >= Defaults.AppraisalConstructionAdditionalCostStoreys)
                        {
                            tempValue = tempValue * (1 + Defaults.AppraisalConstructionAdditionalCost);
                        }
                    }
                }

                return tempValue;
            }
            if (rType == typeof(RouteData))
            {
                RouteData myRoute = (RouteData)ParentObject;
                // Routes pass no node, so the route overload takes parking spaces, length and CO2
                // from the route itself.
                return ComputeValue(aCostValueItemData, myRoute.CostsValues, null, myRoute, Settings);
            }
            if (rType == typeof(NodeData))
            {
                NodeData myNode = (NodeData)ParentObject;
                // Nodes pass no route, so parking-space, route-length and vehicle-route-length
                // rates give 0 for them.
                return ComputeValue(aCostValueItemData, myNode.CostsValues, myNode, null, Settings);
            }
            if (rType == typeof(TreeData))
            {
                TreeData myTree = (TreeData)ParentObject;
                // Trees go to the overload that has no Per quantities, so any Per item on a tree
                // gives 0.
                return ComputeValue(aCostValueItemData, myTree.CostsValues, myTree, null, Settings);
            }
            if (rType == typeof(CityItemData))
            {
                CityItemData myCityItem = (CityItemData)ParentObject;
                // City items are costed against their block data's collection for the percentage
                // totals.
                return ComputeValue(aCostValueItemData, myCityItem.CityItemBlockData.CostsValues, null, myCityItem, Settings);
            }
            if (rType == typeof(FloorData))
            {
                FloorData myFloor = (FloorData)ParentObject;
                // ParentBlock is passed on only for the occupancy flags behind activity hours on
                // this floor.
                double tempValue = ComputeValue(aCostValueItemData, myFloor.CostsValues, myFloor, ParentBlock, Defaults, Settings);
                // A BasementIndex of 0 or more marks a basement floor, and its construction cost
                // is raised by the basement fraction: 500,000 with a fraction of 0.25 becomes
                // 625,000. A negative index leaves the value unchanged.
                if (BasementIndex >= 0 && aCostValueItemData.Type == ItemTypes.Construction)
                {
                    tempValue = tempValue * (1 + Defaults.AppraisalBasementAdditionalCostFraction);
                }
                return tempValue;
            }
            // Any other parent type contributes nothing.
            return 0;

        }

        /// <summary>
        /// This is the aggregate form, used for the main data, groups, phases and blocks, and reads
        /// pre-computed Stats. For capitalised items the amounts, the value type and the per and
        /// percent choice switch to the capitalised fields.
        /// </summary>
        private static double ComputeValue(CostValueItemData aCostValueItemData, CostValueItemCollectionData ParentCostValueItemCollection, StatsData Stats, MovementData Movement)
        {
            // Note: CostValueItemData.PerTypes.Footprint and CostValueItemData.PerTypes.LargeFootprint and are the same since the former is massing and the latter is area of land appraisal

            double capFactor = 1;
            double aValueFixed = 0;
            double aValuePer = 0;
            double aValuePercentage = 0;
            // The Per and Percent selectors start from the ordinary fields and are replaced only
            // for capitalized items, so the else branch does not need to set them.
            CostValueItemData.ItemValueTypes aValueType = aCostValueItemData.ValueType;
            PerTypes aPerType = aCostValueItemData.ValuePerType;
            PercentTypes aPercentType = aCostValueItemData.ValuePercentType;
            if (aCostValueItemData.Type == CostValueItemData.ItemTypes.CapitalizedValue)
            {
                // A Capitalization of 0.08 gives a factor of 12.5. A zero or negative value sets
                // the factor to 0, so every result is 0 instead of a division by zero.
                if (aCostValueItemData.Capitalization > 0)
                    capFactor = 1 / aCostValueItemData.Capitalization;
                else
                    capFactor = 0;
                aValueFixed = aCostValueItemData.ValueCapitalizedFixed;
                aValuePer = aCostValueItemData.ValueCapitalizedPer;
                aValuePercentage = aCostValueItemData.ValueCapitalizedPercentage;
                aValueType = aCostValueItemData.ValueCapitalizedType;
                aPerType = aCostValueItemData.ValueCapitalizedPerType;
                aPercentType = aCostValueItemData.ValueCapitalizedPercentType;
            }
            else
            {
                aValueFixed = aCostValueItemData.ValueFixed;
                aValuePer = aCostValueItemData.ValuePer;
                aValuePercentage = aCostValueItemData.ValuePercentage;
                aValueType = aCostValueItemData.ValueType;
            }

            if (aValueType == ItemValueTypes.Fixed)
                return capFactor * aValueFixed;
            // Each Per quantity is read from the precomputed Stats, so Stats must be non-null and
            // up to date before this is called. A Per type with no branch here falls through to 0.
            if (aValueType == ItemValueTypes.Per)
            {
                if (aPerType == PerTypes.GFA)
                    return capFactor * Stats.statsGFA * aValuePer;
                if (aPerType == PerTypes.NFA)
                    return capFactor * Stats.statsNFA * aValuePer;

                if (aPerType == PerTypes.Footprint)
                    return capFactor * Stats.statsFootPrint * aValuePer;
                // Both footprint types read the same statsFootPrint figure.
                if (aPerType == PerTypes.LargeFootprint)
                    return capFactor * Stats.statsFootPrint * aValuePer;

                if (aPerType == PerTypes.ResUnit)
                    return capFactor * Stats.statsNumberOfResUnits * aValuePer;
                // Non-residential counts are derived as the total minus the residential part, so
                // 120 units with 80 residential gives 40. People use the same rule.
                if (aPerType == PerTypes.NonResUnit)
                    return capFactor * (Stats.statsNumberOfUnits - Stats.statsNumberOfResUnits) * aValuePer;
                if (aPerType == PerTypes.Unit)
                    return capFactor * (Stats.statsNumberOfUnits) * aValuePer;

                if (aPerType == PerTypes.ResPerson)
                    return capFactor * Stats.statsResPopulation * aValuePer;
                if (aPerType == PerTypes.NonResPerson)
                    return capFactor * (Stats.statsPopulation - Stats.statsResPopulation) * aValuePer;
                if (aPerType == PerTypes.Person)
                    return capFactor * (Stats.statsPopulation) * aValuePer;
                if (aPerType == PerTypes.HabRooms)
                    return capFactor * Stats.statsHabRooms * aValuePer;
                if (aPerType == PerTypes.ParkingSpace)
                    return capFactor * Stats.statsParkingSpaces * aValuePer;
                // Car trips come from Movement rather than Stats, so Movement must be non-null for
                // this type.
                if (aPerType == PerTypes.CarTrip)
                    return capFactor * (Movement.TripGenerationDaily.statsTotalTripNumber) * aValuePer;
                if (aPerType == PerTypes.EmbodiedCO2)
                    return capFactor * Stats.statsEmbodiedCO2 * aValuePer;

                if (aPerType == PerTypes.ActivityHour)
                    return capFactor * StatsData.GetHoursOfActivity(Stats.statsOccupancyFlag) * aValuePer;


                if (aPerType == PerTypes.RouteLength)
                    return capFactor * Stats.statsRouteLength * aValuePer;

                if (aPerType == PerTypes.TotalLengthVehicleRoutes)
                    return capFactor * Stats.statsVehicleRouteLength * aValuePer;

                if (aPerType == PerTypes.CO2EmissionsPerYear)
                    return capFactor * Stats.statsCO2Emissions * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceElecUsePerYear)
                    return capFactor * Stats.statsResourceUseData.Electrical * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceGasUsePerYear)
                    return capFactor * Stats.statsResourceUseData.Gas * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceOtherUsePerYear)
                    return capFactor * Stats.statsResourceUseData.Other * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceGeneratedPerYear)
                    return capFactor * Stats.statsResourceUseData.OnSite * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceWaterPerYear)
                    return capFactor * Stats.statsResourceUseData.Water * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceRefusePerYear)
                    return capFactor * Stats.statsResourceUseData.Refuse * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceRecycledPerYear)
                    return capFactor * Stats.statsRecycledRefuse * 365 * aValuePer;

            }
            // Percentages read the parent collection's statTotal fields, so those totals must be
            // set before percentage items are computed. SaleAndRentalValue applies one fraction to
            // the sum: 0.02 of 300,000 plus 200,000 gives 10,000.
            if (aValueType == ItemValueTypes.Percentage)
            {
                if (aPercentType == PercentTypes.ConstructionCost)
                    return capFactor * ParentCostValueItemCollection.statTotalConstruction * aValuePercentage;
                if (aPercentType == PercentTypes.RentalValue)
                    return capFactor * ParentCostValueItemCollection.statTotalRental * aValuePercentage;
                if (aPercentType == PercentTypes.SaleValue)
                    return capFactor * ParentCostValueItemCollection.statTotalSale * aValuePercentage;
                if (aPercentType == PercentTypes.SaleAndRentalValue)
                    return capFactor * ((ParentCostValueItemCollection.statTotalSale + ParentCostValueItemCollection.statTotalRental) * aValuePercentage);
            }
            return 0;

        }
        /// <summary>
        /// Serves nodes and routes, and the dispatcher passes exactly one of aNodeData and
        /// aRouteData. Only ParkingSpace, CarTrip, RouteLength, TotalLengthVehicleRoutes and
        /// CO2EmissionsPerYear are handled for Per amounts, and every other Per type gives 0.
        /// </summary>
        private static double ComputeValue(CostValueItemData aCostValueItemData, CostValueItemCollectionData ParentCostValueItemCollection, NodeData aNodeData, RouteData aRouteData, SettingsData Settings)
        {
            MovementData aMovement = null;
            double aParkingSpaces = 0; //locals for main processing for speed
            double aRouteLength = 0;
            double aRlt = 0;
            double aC02 = 0;

            double capFactor = 1;
            double aValueFixed = 0;
            double aValuePer = 0;
            double aValuePercentage = 0;
            CostValueItemData.ItemValueTypes aValueType = aCostValueItemData.ValueType;
            PerTypes aPerType = aCostValueItemData.ValuePerType;
            PercentTypes aPercentType = aCostValueItemData.ValuePercentType;
            // Same capitalization rule as the aggregate form: the factor is 1 / Capitalization, or
            // 0 when Capitalization is not positive, and the capitalized fields replace the
            // ordinary ones.
            if (aCostValueItemData.Type == CostValueItemData.ItemTypes.CapitalizedValue)
            {
                if (aCostValueItemData.Capitalization > 0)
                    capFactor = 1 / aCostValueItemData.Capitalization;
                else
                    capFactor = 0;
                aValueFixed = aCostValueItemData.ValueCapitalizedFixed;
                aValuePer = aCostValueItemData.ValueCapitalizedPer;
                aValuePercentage = aCostValueItemData.ValueCapitalizedPercentage;
                aValueType = aCostValueItemData.ValueCapitalizedType;
                aPerType = aCostValueItemData.ValueCapitalizedPerType;
                aPercentType = aCostValueItemData.ValueCapitalizedPercentType;
            }
            else
            {
                aValueFixed = aCostValueItemData.ValueFixed;
                aValuePer = aCostValueItemData.ValuePer;
                aValuePercentage = aCostValueItemData.ValuePercentage;
                aValueType = aCostValueItemData.ValueType;
            }

            // A node supplies only movement and CO2, which leaves parking spaces and both route
            // lengths at 0.
            if (aNodeData != null)
            {
                aMovement = aNodeData.Movement;
                aC02 = StatsData.GetCO2Emissions(Settings, aNodeData.Movement);
            }

            if (aRouteData != null)
            {
                // need to use what is given, as aNodeData is passed as null
                aMovement = aRouteData.Movement;
                aParkingSpaces = aRouteData.GetNumberOfParkingSpaces();
                aRouteLength = aRouteData.GetLength();
                // aRlt counts the route length only for vehicle routes, so
                // TotalLengthVehicleRoutes gives 0 on any other route.
                aRlt = 0;
                if (aRouteData.isVehicleRoute)
                    aRlt = aRouteLength;
                aC02 = StatsData.GetCO2Emissions(Settings, aRouteData.Movement);
            }


            if (aValueType == ItemValueTypes.Fixed)
                return capFactor * aValueFixed;
            if (aValueType == ItemValueTypes.Per)
            {
                if (aPerType == PerTypes.ParkingSpace)
                    return capFactor * aParkingSpaces * aValuePer;
                // aMovement comes from whichever of node or route was passed, so one of them must
                // be non-null for car trips.
                if (aPerType == PerTypes.CarTrip)
                    return capFactor * (aMovement.TripGenerationDaily.statsTotalTripNumber) * aValuePer;
                if (aPerType == PerTypes.RouteLength)
                    return capFactor * aRouteLength * aValuePer;

                if (aPerType == PerTypes.TotalLengthVehicleRoutes)
                    return capFactor * aRlt * aValuePer;

                // aC02 is the figure from StatsData.GetCO2Emissions for that movement, scaled by
                // 365 to a year as in the aggregate form.
                if (aPerType == PerTypes.CO2EmissionsPerYear)
                    return capFactor * aC02 * 365 * aValuePer;
            }
            // Percentage handling matches the aggregate form and reads the same collection totals.
            if (aValueType == ItemValueTypes.Percentage)
            {
                if (aPercentType == PercentTypes.ConstructionCost)
                    return capFactor * ParentCostValueItemCollection.statTotalConstruction * aValuePercentage;
                if (aPercentType == PercentTypes.RentalValue)
                    return capFactor * ParentCostValueItemCollection.statTotalRental * aValuePercentage;
                if (aPercentType == PercentTypes.SaleValue)
                    return capFactor * ParentCostValueItemCollection.statTotalSale * aValuePercentage;
                if (aPercentType == PercentTypes.SaleAndRentalValue)
                    return capFactor * ((ParentCostValueItemCollection.statTotalSale + ParentCostValueItemCollection.statTotalRental) * aValuePercentage);
            }
            return 0;

        }
        /// <summary>
        /// Serves trees and city items, which support only Fixed and Percentage amounts. A Per item
        /// always gives 0 here because there is no Per branch.
        /// </summary>
        private static double ComputeValue(CostValueItemData aCostValueItemData, CostValueItemCollectionData ParentCostValueItemCollection, TreeData aTreeData, CityItemData aCityItem, SettingsData Settings)
        {
            double capFactor = 1;
            double aValueFixed = 0;
            double aValuePercentage = 0;
            CostValueItemData.ItemValueTypes aValueType = aCostValueItemData.ValueType;
            PercentTypes aPercentType = aCostValueItemData.ValuePercentType;
            // Same capitalization rule as the other forms. Only the fixed and percentage fields
            // are swapped, because Per amounts are not read.
            if (aCostValueItemData.Type == CostValueItemData.ItemTypes.CapitalizedValue)
            {
                if (aCostValueItemData.Capitalization > 0)
                    capFactor = 1 / aCostValueItemData.Capitalization;
                else
                    capFactor = 0;
                aValueFixed = aCostValueItemData.ValueCapitalizedFixed;
                aValuePercentage = aCostValueItemData.ValueCapitalizedPercentage;
                aValueType = aCostValueItemData.ValueCapitalizedType;
                aPercentType = aCostValueItemData.ValueCapitalizedPercentType;
            }
            else
            {
                aValueFixed = aCostValueItemData.ValueFixed;
                aValuePercentage = aCostValueItemData.ValuePercentage;
                aValueType = aCostValueItemData.ValueType;
            }


            if (aValueType == ItemValueTypes.Fixed)
                return capFactor * aValueFixed;

            // Percentages read the same collection totals as the other forms.
            if (aValueType == ItemValueTypes.Percentage)
            {
                if (aPercentType == PercentTypes.ConstructionCost)
                    return capFactor * ParentCostValueItemCollection.statTotalConstruction * aValuePercentage;
                if (aPercentType == PercentTypes.RentalValue)
                    return capFactor * ParentCostValueItemCollection.statTotalRental * aValuePercentage;
                if (aPercentType == PercentTypes.SaleValue)
                    return capFactor * ParentCostValueItemCollection.statTotalSale * aValuePercentage;
                if (aPercentType == PercentTypes.SaleAndRentalValue)
                    return capFactor * ((ParentCostValueItemCollection.statTotalSale + ParentCostValueItemCollection.statTotalRental) * aValuePercentage);
            }
            return 0;
        }

        /// <summary>
        /// Per quantities are read from one floor rather than from aggregate Stats. aBlockData is
        /// used only for the occupancy flags behind activity hours. Defaults feeds population,
        /// parking, occupancy and CO2.
        /// </summary>
        private static double ComputeValue(CostValueItemData aCostValueItemData, CostValueItemCollectionData ParentCostValueItemCollection, FloorData aFloorData, BlockData aBlockData, DefaultsData Defaults, SettingsData Settings)
        {
            double capFactor = 1;
            double aValueFixed = 0;
            double aValuePer = 0;
            double aValuePercentage = 0;
            CostValueItemData.ItemValueTypes aValueType = aCostValueItemData.ValueType;
            PerTypes aPerType = aCostValueItemData.ValuePerType;
            PercentTypes aPercentType = aCostValueItemData.ValuePercentType;
            // Same capitalization rule as the other forms: the factor is 1 / Capitalization, or 0
            // when Capitalization is not positive.
            if (aCostValueItemData.Type == CostValueItemData.ItemTypes.CapitalizedValue)
            {
                if (aCostValueItemData.Capitalization > 0)
                    capFactor = 1 / aCostValueItemData.Capitalization;
                else
                    capFactor = 0;
                aValueFixed = aCostValueItemData.ValueCapitalizedFixed;
                aValuePer = aCostValueItemData.ValueCapitalizedPer;
                aValuePercentage = aCostValueItemData.ValueCapitalizedPercentage;
                aValueType = aCostValueItemData.ValueCapitalizedType;
                aPerType = aCostValueItemData.ValueCapitalizedPerType;
                aPercentType = aCostValueItemData.ValueCapitalizedPercentType;
            }
            else
            {
                aValueFixed = aCostValueItemData.ValueFixed;
                aValuePer = aCostValueItemData.ValuePer;
                aValuePercentage = aCostValueItemData.ValuePercentage;
                aValueType = aCostValueItemData.ValueType;
            }

            if (aValueType == ItemValueTypes.Fixed)
                return capFactor * aValueFixed;
            if (aValueType == ItemValueTypes.Per)
            {
                if (aPerType == PerTypes.GFA)
                    return capFactor * aFloorData.GFA * aValuePer;
                if (aPerType == PerTypes.NFA)
                    return capFactor * aFloorData.NetFloorArea * aValuePer;

                // Both footprint types use the floor's floorArea.
                if (aPerType == PerTypes.Footprint)
                    return capFactor * aFloorData.floorArea * aValuePer;
                if (aPerType == PerTypes.LargeFootprint)
                    return capFactor * aFloorData.floorArea * aValuePer;


                // A floor's units count as residential or non-residential as a whole, depending on
                // isResidential, so one of these two branches always gives 0 for a given floor.
                if (aPerType == PerTypes.ResUnit)
                {
                    if (aFloorData.isResidential)
                        return capFactor * aFloorData.NumberOfUnits * aValuePer;
                    else
                        return 0;
                }
                if (aPerType == PerTypes.NonResUnit)
                {
                    if (!aFloorData.isResidential)
                        return capFactor * aFloorData.NumberOfUnits * aValuePer;
                    else
                        return 0;
                }
                if (aPerType == PerTypes.Unit)
                    return capFactor * aFloorData.NumberOfUnits * aValuePer;

                // GetPopulation returns the total and gives the residential part through its out
                // parameter. The non-residential count is the difference, so 50 people with 30
                // residents gives 20.
                if (aPerType == PerTypes.ResPerson)
                {
                    double tempPop = aFloorData.GetPopulation(Defaults, out double tempPopRes);
                    return capFactor * (tempPopRes) * aValuePer;
                }
                if (aPerType == PerTypes.NonResPerson)
                {
                    double tempPop = aFloorData.GetPopulation(Defaults, out double tempPopRes);
                    return capFactor * (tempPop - tempPopRes) * aValuePer;
                }
                if (aPerType == PerTypes.Person)
                {
                    double tempPop = aFloorData.GetPopulation(Defaults, out double tempPopRes);
                    return capFactor * (tempPop) * aValuePer;
                }
                // Habitable rooms are units times HabitableNumber, on residential floors only. For
                // example, 10 units of 3 rooms gives 30, and non-residential floors give 0.
                if (aPerType == PerTypes.HabRooms)
                {
                    double tempValue = 0;
                    if (aFloorData.isResidential)
                        tempValue = aFloorData.NumberOfUnits * aFloorData.HabitableNumber;
                    return capFactor * (tempValue) * aValuePer;
                }

                if (aPerType == PerTypes.ParkingSpace)
                {
                    // Parking spaces are counted with a null first argument and the defaults.
                    return capFactor * aFloorData.GetTotalNumberOfParkingSpaces(null, Defaults) * aValuePer;
                }
                if (aPerType == PerTypes.CarTrip)
                    return capFactor * (aFloorData.Movement.TripGenerationDaily.statsTotalTripNumber) * aValuePer;

                if (aPerType == PerTypes.EmbodiedCO2)
                    return capFactor * aFloorData.GetEmbodiedCO2() * aValuePer;

                // Occupancy flags are built from the floor, its block and the defaults, then
                // turned into hours by GetHoursOfActivity.
                if (aPerType == PerTypes.ActivityHour)
                    return capFactor * StatsData.GetHoursOfActivity(StatsData.GetOccupancyFlagArray(aFloorData, aBlockData, Defaults)) * aValuePer;


                if (aPerType == PerTypes.RouteLength)
                    return 0;//do not allow for buildings

                if (aPerType == PerTypes.TotalLengthVehicleRoutes)
                    return 0;//do not allow for buildings


                // CO2 per year uses the floor-level GetCO2Emissions with settings and defaults,
                // multiplied by 365.
                if (aPerType == PerTypes.CO2EmissionsPerYear)
                    return capFactor * StatsData.GetCO2Emissions(Settings, Defaults, aFloorData) * 365 * aValuePer;

                if (aPerType == PerTypes.ResourceElecUsePerYear)
                    return capFactor * aFloorData.ResourceTotal.Electrical * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceGasUsePerYear)
                    return capFactor * aFloorData.ResourceTotal.Gas * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceOtherUsePerYear)
                    return capFactor * aFloorData.ResourceTotal.Other * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceGeneratedPerYear)
                    return capFactor * aFloorData.ResourceTotal.OnSite * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceWaterPerYear)
                    return capFactor * aFloorData.ResourceTotal.Water * 365 * aValuePer;
                if (aPerType == PerTypes.ResourceRefusePerYear)
                    return capFactor * aFloorData.ResourceTotal.Refuse * 365 * aValuePer;

                // Recycled refuse is the floor's refuse times a fraction chosen by use.
                // Residential floors use the residential fraction, B1, B2 and B8 industrial uses
                // take the business fraction, and all others take the other fraction. Refuse of 2
                // with a fraction of 0.4 gives 0.8, and times 365 that is 292 before the rate.
                if (aPerType == PerTypes.ResourceRecycledPerYear)
                {
                    double tempValue = 0;
                    if (aFloorData.isResidential)
                        tempValue = Settings.EnvironmentalSettings.RecycleFractionResidential * aFloorData.ResourceTotal.Refuse;
                    else
                        if (aFloorData.Use == FloorData.UseTypes.B1Industrial || aFloorData.Use == FloorData.UseTypes.B2Industrial || aFloorData.Use == FloorData.UseTypes.B8Industrial)
                        tempValue = Settings.EnvironmentalSettings.RecycleFractionBusiness * aFloorData.ResourceTotal.Refuse;
                    else
                        tempValue = Settings.EnvironmentalSettings.RecycleFractionOther * aFloorData.ResourceTotal.Refuse;
                    return capFactor * tempValue * 365 * aValuePer;
                }



            }
            // Same percentage rule as the other forms, read from the floor's own collection
            // totals.
            if (aValueType == ItemValueTypes.Percentage)
            {
                if (aPercentType == PercentTypes.ConstructionCost)
                    return capFactor * ParentCostValueItemCollection.statTotalConstruction * aValuePercentage;
                if (aPercentType == PercentTypes.RentalValue)
                    return capFactor * ParentCostValueItemCollection.statTotalRental * aValuePercentage;
                if (aPercentType == PercentTypes.SaleValue)
                    return capFactor * ParentCostValueItemCollection.statTotalSale * aValuePercentage;
                if (aPercentType == PercentTypes.SaleAndRentalValue)
                    return capFactor * ((ParentCostValueItemCollection.statTotalSale + ParentCostValueItemCollection.statTotalRental) * aValuePercentage);
            }
            return 0;

        }
        /// <summary>
        /// Returns the date the item falls on (its specific date, its phase start, end or middle, or its trigger point date, else StartingDate), moved by TimingAdjustDays.
        /// </summary>
        public static DateTime ComputeDate(CostValueItemData aCostValueItemData, TriggerPointCollectionData Triggers, PhaseCollectionData Phases, DateTime StartingDate, long ParentPhaseID)
        {
            // Several things to do:
            //A. if TimingType === SpecificDate then aReturn = CostValueItem.TimingDate  

            DateTime aReturn = StartingDate;
            // The result starts as StartingDate, and only the branch matching TimingType replaces
            // it. A phase that is not found therefore leaves StartingDate, while a trigger that is
            // not found gives MaxValue.
            if (aCostValueItemData.TimingType == CostValueItemData.TimingTypes.SpecificDate)
                aReturn = aCostValueItemData.TimingDate;

            //B. if TimingType is Phase Start etc, need to get CostValueItem.TimingPhaseID or isTimingPhaseElement and apply to the relevant phase
            if (aCostValueItemData.TimingType == CostValueItemData.TimingTypes.PhaseBeginning
                || aCostValueItemData.TimingType == CostValueItemData.TimingTypes.PhaseEnd
                || aCostValueItemData.TimingType == CostValueItemData.TimingTypes.PhaseMiddle)
            {
                PhaseData myPhase = null;
                // Element-phase timing looks up the caller's ParentPhaseID. Otherwise the item's
                // own TimingPhaseID is looked up.
                if (aCostValueItemData.isTimingAtElementPhase)
                {
                    myPhase = Phases.GetPhaseFromID(ParentPhaseID);
                }
                else
                {
                    myPhase = Phases.GetPhaseFromID(aCostValueItemData.TimingPhaseID);
                }
                if (myPhase != null)
                {
                    if (aCostValueItemData.TimingType == CostValueItemData.TimingTypes.PhaseBeginning)
                        aReturn = myPhase.StartDate;
                    if (aCostValueItemData.TimingType == CostValueItemData.TimingTypes.PhaseEnd)
                        aReturn = myPhase.EndDate;
                    if (aCostValueItemData.TimingType == CostValueItemData.TimingTypes.PhaseMiddle)
                    {
                        // An open-ended phase, one starting at MinValue or ending at MaxValue, has
                        // no midpoint, so the result is MinValue. Otherwise half the span is added
                        // to the start, so a 30-day phase gives a date 15 days after it begins.
                        if (myPhase.StartDate == DateTime.MinValue || myPhase.EndDate == DateTime.MaxValue)
                        {
                            aReturn = DateTime.MinValue;
                        }
                        else
                        {
                            TimeSpan ts2 = myPhase.EndDate.Subtract(myPhase.StartDate);
                            aReturn = myPhase.StartDate.AddDays(ts2.TotalDays * 0.5);
                        }
                    }
                }
                // TimingPhaseID is not found so leave aReturn as StartingDate
            }

            //C. if TimingType === TriggerPoint then aReturn = CostValueItem.triggerPoint.triggered
            if (aCostValueItemData.TimingType == CostValueItemData.TimingTypes.TriggerPoint)
            {
                TriggerPointData myTriggerData = Triggers.GetTriggerFromID(aCostValueItemData.TimingTriggerPointID);
                if (myTriggerData != null)
                {
                    // The trigger's statsTriggerDateTime is used as stored, including the MinValue
                    // and MaxValue markers.
                    aReturn = myTriggerData.statsTriggerDateTime;
                }
                else
                {
                    // just defaulting to never occurring if there is an error
                    aReturn = DateTime.MaxValue;
                }
            }

            //D. apply the CostValueTiming.AdjustDays if it exists

            try
            { aReturn = aReturn.AddDays(aCostValueItemData.TimingAdjustDays); }
            catch
            {
                // AddDays throws when the result would leave the DateTime range, for example
                // MaxValue plus 10 days or MinValue minus 10 days. The sign of the offset decides
                // which end of the range the date is clamped to.
                if (aCostValueItemData.TimingAdjustDays < 0)// this can occur if aReturn is DateTime.mindate and AdditDays is negative
                {
                    aReturn = DateTime.MinValue;
                }
                else
                {
                    aReturn = DateTime.MaxValue;
                }
            }
            return aReturn;
        }


        /// <summary>
        /// Discounts statsTotalValue back to StartingDate at DiscountRate per 365-day year, using
        /// statsTimingDate, which must already be set. A value 730 days after the start at 0.05
        /// gives 1000 / 1.05² ≈ 907.03. Dates before the start return the value undiscounted, and a
        /// rate of -1 or lower returns 0.
        /// </summary>
        public static double ComputeNetPresentValue(CostValueItemData aCostValueItemData, DateTime StartingDate, double DiscountRate)
        {
            // Both dates are measured from MinValue, so their difference is the signed number of
            // days after the start.
            TimeSpan ts0 = StartingDate.Subtract(DateTime.MinValue);
            TimeSpan ts = aCostValueItemData.statsTimingDate.Subtract(DateTime.MinValue);
            double TotalDays = ts.TotalDays - ts0.TotalDays;
            if (TotalDays < 0)
                return aCostValueItemData.statsTotalValue;
            if (DiscountRate > -1)
                return (aCostValueItemData.statsTotalValue / Math.Pow((1 + DiscountRate), TotalDays / 365.0));
            return 0;
        }
        /// <summary>
        /// Clears the residualization flags in every cost and value collection of the scheme, down to block floors and subdivisions.
        /// </summary>
        public static void ClearResidualizationFlags(MainDataStructure mainData)
        {
            // Starts with the scheme-level collection, then works through each group, phase, node,
            // route, tree and city item.
            mainData.CostsValues.ClearResidualizationFlags();
            for (int indexG = 0; indexG <= mainData.Groups.Count - 1; indexG++)
            {
                mainData.Groups[indexG].CostsValues.ClearResidualizationFlags();
            }
            for (int indexP = 0; indexP <= mainData.Phases.Count - 1; indexP++)
            {
                mainData.Phases[indexP].CostsValues.ClearResidualizationFlags();
            }

            for (int indexN = 0; indexN <= mainData.Nodes.Count - 1; indexN++)
            {
                mainData.Nodes[indexN].CostsValues.ClearResidualizationFlags();
            }
            for (int indexR = 0; indexR <= mainData.Routes.Count - 1; indexR++)
            {
                mainData.Routes[indexR].CostsValues.ClearResidualizationFlags();
            }

            for (int indexT = 0; indexT <= mainData.Trees.Count - 1; indexT++)
            {
                mainData.Trees[indexT].CostsValues.ClearResidualizationFlags();
            }
            for (int indexCI = 0; indexCI <= mainData.CityItems.Count - 1; indexCI++)
            {
                mainData.CityItems[indexCI].CityItemBlockData.CostsValues.ClearResidualizationFlags();
            }
            for (int indexB = 0; indexB <= mainData.Blocks.Count - 1; indexB++)
            {
                mainData.Blocks[indexB].CostsValues.ClearResidualizationFlags();
                // Floors are visited only for Building and PerimeterMixedUse blocks. Other block
                // types, PerimeterTerraced among them, clear only the block's own collection.
                if (mainData.Blocks[indexB].Type == BlockData.BlockTypes.Building || mainData.Blocks[indexB].Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    // Negative indexes are basements, so 2 basements and 5 floors visit indexes -2
                    // to 4, seven floors in all.
                    for (int iFL = -mainData.Blocks[indexB].NumberOfBasements; iFL <= mainData.Blocks[indexB].NumberOfFloors - 1; iFL++)
                    {
                        FloorData tempF;
                        tempF = mainData.Blocks[indexB].GetIndexedFloorData(iFL);
                        tempF.CostsValues.ClearResidualizationFlags();
                        // Subdivisions are visited only in Building blocks, and only when a floor
                        // has more than one of them.
                        if ((mainData.Blocks[indexB].Type == BlockData.BlockTypes.Building)
                                            && (tempF.Subdivs.Count > 1))
                        {
                            for (int iSub = 0; iSub <= tempF.Subdivs.Count - 1; iSub++)
                            {
                                tempF.Subdivs[iSub].Data.CostsValues.ClearResidualizationFlags();
                            }
                        }
                    }//floors loop
                }//If .Type = BlockData.BlockTypes.Building
            }//blocks
        }
    }
}
