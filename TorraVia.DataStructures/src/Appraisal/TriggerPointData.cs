/*
 * Holds one appraisal trigger point, which is a target value for a chosen development metric, and
 * works out the date on which the project's phases first reach it. ConstructLinearValueFunction
 * reads each phase's figure for the metric from mainData.Phases and passes it, with that phase's
 * start and end days, to AddPiecewiseLinear. AddPiecewiseLinear merges each figure into one
 * cumulative curve of day number against value. ComputeTriggerDate then searches that curve for
 * TargetValueSI, interpolating under the Linear profile and stepping to breakpoints otherwise, and
 * returns DateTime.MaxValue when the target is not reached. The static string helpers map the two
 * enums to display labels and back, while Save and Load store the settings as attributes of a
 * single XML element.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Collections;

using TorraVia.DataStructures;
using TorraVia.Utils;

namespace TorraVia.DataStructures.Appraisal
{
  /// <summary>
  /// Copy covers every field, but Save and Load leave out statsTriggerDateTime, so a reloaded
  /// trigger keeps its DateTime.MaxValue default until something sets it again.
  /// </summary>
  public class TriggerPointData
  {
    public string Name = "";
    /// <summary>
    /// Starts at -1, but Load falls back to 0 rather than -1 when the ID attribute is missing or
    /// does not parse.
    /// </summary>
    public Int64 ID = -1;
    public Color Color = Color.Black;

    //trigger target
    public enum TriggerPointTargetType { ResPopulation, NonResPopulation, TotalPopulation, ResUnits, NonResUnits, TotalUnits, TotalGFA, TotalNFA, RetailGFA, RetailNFA, ResidentialGFA, ResidentialNFA, B1GFA, B1NFA, TotalBuiltUpArea, ParkingSpaces, TripsDaily, TripsAMin, TripsAMout, TripsPMin, TripsPMout, TripsAMPMinout, RouteLength, ResourceElectricity, ResourceGas, ResourceWater, ResourceOther, ResourceEnergy, ResourceEnergyOnsite, ResourceRefuse, ResourceRefuseRecycled, ResourceCO2, ResourceCO2Emissions };
    /// <summary>
    /// Selects which per-phase figure ConstructLinearValueFunction reads and, through that, the
    /// units TargetValueSI is compared in.
    /// </summary>
    public TriggerPointTargetType TargetType = TriggerPointTargetType.TotalGFA;

    /// <summary>
    /// These labels are also the only strings StringToTriggerPointTargetType accepts, so changing a
    /// label changes what parses back. The default branch is reached only for values outside the
    /// enum.
    /// </summary>
    public static string TriggerPointTargetTypeToString(TriggerPointTargetType aType)
    {
      switch (aType)
      {
        case TriggerPointTargetType.ResPopulation: return "Residential Population";
        case TriggerPointTargetType.NonResPopulation: return "Non-Res Population";
        case TriggerPointTargetType.TotalPopulation: return "Total Population";
        case TriggerPointTargetType.ResUnits: return "No. of Residential Units";
        case TriggerPointTargetType.NonResUnits: return "No. of Non-Res Units";
        case TriggerPointTargetType.TotalUnits: return "No. of All Units";
        case TriggerPointTargetType.TotalGFA: return "Total GFA";
        case TriggerPointTargetType.TotalNFA: return "Total NFA";
        case TriggerPointTargetType.RetailGFA: return "Retail GFA";
        case TriggerPointTargetType.RetailNFA: return "Retail NFA";
        case TriggerPointTargetType.ResidentialGFA: return "Residential GFA";
        case TriggerPointTargetType.ResidentialNFA: return "Residential NFA";
        case TriggerPointTargetType.B1GFA: return "B1 GFA";
        case TriggerPointTargetType.B1NFA: return "B1 NFA";
        case TriggerPointTargetType.TotalBuiltUpArea : return "Total Built Up Area";
        case TriggerPointTargetType.ParkingSpaces: return "Parking Spaces";
        case TriggerPointTargetType.TripsDaily: return "Daily Trips";
        case TriggerPointTargetType.TripsAMin: return "Trips AM in";
        case TriggerPointTargetType.TripsAMout: return "Trips AM out";
        case TriggerPointTargetType.TripsPMin: return "Trips PM in";
        case TriggerPointTargetType.TripsPMout: return "Trips PM out";
        case TriggerPointTargetType.TripsAMPMinout: return "Trips AM/PM in/out";
        case TriggerPointTargetType.RouteLength: return "Total Length of Vehicle Routes";
        case TriggerPointTargetType.ResourceElectricity: return "Total Elec Use/year";
        case TriggerPointTargetType.ResourceGas: return "Total Gas Use/year";
        case TriggerPointTargetType.ResourceOther: return "Total Other Energy Use/year";
        case TriggerPointTargetType.ResourceEnergy: return "Total Energy Use/year";
        case TriggerPointTargetType.ResourceEnergyOnsite: return "Total Electricity Generated/year";
        case TriggerPointTargetType.ResourceRefuse: return "Total Refuse/year";
        case TriggerPointTargetType.ResourceRefuseRecycled: return "Total Refuse Recycled";
        case TriggerPointTargetType.ResourceCO2: return "Total Embodied CO2";
        case TriggerPointTargetType.ResourceCO2Emissions: return "Total CO2 emissions/year";
        case TriggerPointTargetType.ResourceWater: return "Total Water Use/year";
        default: return "Total Population";
      }
    }

    /// <summary>
    /// Groups the targets into measurement category names, with several targets sharing one
    /// category. The default "None" is reached only for values outside the enum.
    /// </summary>
    public static string GetMeasurementNameFromTriggerPointTargetType(TriggerPointTargetType aType)
    {
      switch (aType)
      {
        case TriggerPointTargetType.ResPopulation: return "People";
        case TriggerPointTargetType.NonResPopulation: return "People";
        case TriggerPointTargetType.TotalPopulation: return "People";
        case TriggerPointTargetType.ResUnits: return "Units";
        case TriggerPointTargetType.NonResUnits: return "Units";
        case TriggerPointTargetType.TotalUnits: return "Units";
        case TriggerPointTargetType.TotalGFA: return "SmallArea";
        case TriggerPointTargetType.TotalNFA: return "SmallArea";
        case TriggerPointTargetType.RetailGFA: return "SmallArea";
        case TriggerPointTargetType.RetailNFA: return "SmallArea";
        case TriggerPointTargetType.ResidentialGFA: return "SmallArea";
        case TriggerPointTargetType.ResidentialNFA: return "SmallArea";
        case TriggerPointTargetType.B1GFA: return "SmallArea";
        case TriggerPointTargetType.B1NFA: return "SmallArea";
        case TriggerPointTargetType.TotalBuiltUpArea: return "LargeArea";
        case TriggerPointTargetType.ParkingSpaces: return "ParkingSpaces";
        case TriggerPointTargetType.TripsDaily: return "Trips";
        case TriggerPointTargetType.TripsAMin: return "Trips";
        case TriggerPointTargetType.TripsAMout: return "Trips";
        case TriggerPointTargetType.TripsPMin: return "Trips";
        case TriggerPointTargetType.TripsPMout: return "Trips";
        case TriggerPointTargetType.TripsAMPMinout: return "Trips";
        case TriggerPointTargetType.RouteLength: return "Length";
        case TriggerPointTargetType.ResourceElectricity: return "Energy";
        case TriggerPointTargetType.ResourceGas: return "Energy";
        case TriggerPointTargetType.ResourceOther: return "Energy";
        case TriggerPointTargetType.ResourceEnergy: return "Energy";
        case TriggerPointTargetType.ResourceEnergyOnsite: return "Energy";
        case TriggerPointTargetType.ResourceRefuse: return "Mass";
        case TriggerPointTargetType.ResourceRefuseRecycled: return "Mass";
        case TriggerPointTargetType.ResourceCO2: return "Mass";
        case TriggerPointTargetType.ResourceCO2Emissions: return "MassPerYear";
        case TriggerPointTargetType.ResourceWater: return "Volume";
        default: return "None";
      }
    }

    /// <summary>
    /// Linear search over every enum value, comparing the exact and case-sensitive display label. A
    /// null, unknown or edited label silently becomes TotalPopulation rather than raising an error.
    /// </summary>
    public static TriggerPointTargetType StringToTriggerPointTargetType(string s)
    {
      foreach (TriggerPointTargetType aTargetType in Enum.GetValues(typeof(TriggerPointTargetType)))
      {
        if (s == TriggerPointTargetTypeToString(aTargetType))
        {
          return aTargetType;
        }
      }
      return TriggerPointTargetType.TotalPopulation;
    }

      //trigger profile
    public enum TriggerPointProfileType { Beginning, End, Linear };
    /// <summary>
    /// Decides how each phase's figure is placed over the phase's dates when the curve is built:
    /// all at its start, all at its end, or ramped between the two.
    /// </summary>
    public TriggerPointProfileType ProfileType = TriggerPointProfileType.Linear;

    public static string TriggerPointProfileTypeToString(TriggerPointProfileType aType)
    {
      switch (aType)
      {
        case TriggerPointProfileType.Beginning: return "Beginning Of Phase";
        case TriggerPointProfileType.End: return "End of Phase";
        case TriggerPointProfileType.Linear: return "Linear Interpolation";
        default: return "Linear Interpolation";
      }
    }
    /// <summary>
    /// Reverse of TriggerPointProfileTypeToString by exact label match. Any unmatched string falls
    /// back to Linear.
    /// </summary>
    public static TriggerPointProfileType StringToTriggerPointProfileType(string s)
    {
      foreach (TriggerPointProfileType aProfileType in Enum.GetValues(typeof(TriggerPointProfileType)))
      {
        if (TriggerPointProfileTypeToString(aProfileType) == s)
        {
          return aProfileType;
        }
      }
      return TriggerPointProfileType.Linear;
    }

    /// <summary>
    /// Overwrites every field of toTrigger, including statsTriggerDateTime, so both arguments must
    /// be non-null.
    /// </summary>
    public static void Copy(TriggerPointData fromTrigger, TriggerPointData toTrigger)
    {
      toTrigger.Name = fromTrigger.Name;
      toTrigger.ID = fromTrigger.ID;
      toTrigger.Color = fromTrigger.Color;
      toTrigger.TargetType = fromTrigger.TargetType;
      toTrigger.ProfileType = fromTrigger.ProfileType;
      toTrigger.TargetValueSI = fromTrigger.TargetValueSI;
      
      toTrigger.statsTriggerDateTime = fromTrigger.statsTriggerDateTime;
    }

    /// <summary>
    /// Requires at least one phase. With none, ConstructLinearValueFunction leaves both arrays
    /// null, and reading v[0] throws. Days are counted from DateTime.MinValue in both directions.
    /// </summary>
    public static DateTime ComputeTriggerDate(MainDataStructure mainData, TriggerPointData aTriggerPointData)
    {
      Int64[] t = null;
      double[] v = null;

      // The whole DateTime range in whole days. Any result at or beyond it is reported as
      // DateTime.MaxValue, meaning the target is never reached.
      TimeSpan spanMaxDate = DateTime.MaxValue.Subtract(DateTime.MinValue);
      Int64 maxDateInDays = (Int64)spanMaxDate.TotalDays;
      // t receives ascending breakpoint days and v the accumulated value at each breakpoint. These
      // are the reverse of the roles t plays inside ConstructLinearValueFunction.
      ConstructLinearValueFunction(mainData, aTriggerPointData.TargetType, aTriggerPointData.ProfileType, out t, out v);
      Int64 resultInDays = 0;
      // A target at or below the first breakpoint's value, including zero or a negative target, is
      // met on the first breakpoint day.
      if (aTriggerPointData.TargetValueSI <= v[0])
      {
        resultInDays = t[0];
      }
      else if (aTriggerPointData.TargetValueSI > v[v.Length - 1])
      {
        // The target exceeds the final accumulated value, so it is never reached.
        resultInDays = maxDateInDays;
      }
      else
      {
        // Preset to "never", so that if neither loop finds a point the result still maps to
        // DateTime.MaxValue.
        resultInDays = maxDateInDays;
        if (aTriggerPointData.ProfileType == TriggerPointProfileType.Linear)
        {
          // Finds the first segment whose end value reaches the target. Because the earlier branch
          // ruled out target <= v[0], the segment's start normally lies below the target.
          for (int j = 0; j <= t.Length - 2; j++)
          {
            if (aTriggerPointData.TargetValueSI <= v[j + 1])
            {
              if (v[j + 1] - v[j] > 0.0)
              {
                // Straight-line interpolation inside the segment. For example, with t = [0, 100],
                // v = [0, 50] and a target of 20, the result is 0 + 20 * 100 / 50 = 40 days. The
                // cast truncates any fraction of a day.
                resultInDays = (Int64)(t[j] + (aTriggerPointData.TargetValueSI - v[j]) * (t[j + 1] - t[j]) / (v[j + 1] - v[j]));
              }
              else
              {
                // A flat or falling segment gives no slope to divide by, so the segment's start
                // day is used instead.
                resultInDays = t[j];
              }
              break;
            }
          }
        }
        else
        {
          // Under the Beginning and End profiles the curve rises in jumps, so the answer is the
          // first breakpoint whose value reaches the target, with no interpolation.
          for (int j = 0; j <= t.Length - 1; j++)
          {
            if (aTriggerPointData.TargetValueSI <= v[j])
            {
              resultInDays = t[j];
              break;
            }
          }
        }
      }
      DateTime result = DateTime.MaxValue;
      if (resultInDays < maxDateInDays)
      {
        // Converts the day count back into a date. The TimeSpan constructor used here takes the
        // day count as an int.
        result = DateTime.MinValue.Add(new TimeSpan((int)resultInDays, 0, 0, 0));
      }
      return result;
    }

    /// <summary>
    /// Builds the cumulative curve for one metric. Xvals holds ascending day numbers counted from
    /// DateTime.MinValue and Yvals holds the summed value at each day. Each phase is added in list
    /// order as a separate contribution on top of the earlier ones.
    /// </summary>
    public static void ConstructLinearValueFunction(MainDataStructure mainData, TriggerPointTargetType aTargetType, TriggerPointProfileType aProfileType, out Int64[] Xvals, out double[] Yvals)
    {
      // One figure per phase, indexed in the same order as mainData.Phases. Here t holds values,
      // not days.
      double[] t = new double[mainData.Phases.Count];

      switch (aTargetType)
      {
        case TriggerPointTargetType.ResPopulation:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsResPopulation;
          }
          break;
        case TriggerPointTargetType.NonResPopulation:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            // The non-residential figure is derived as the total population minus the residential
            // population.
            t[j] = mainData.Phases[j].Stats.statsPopulation - mainData.Phases[j].Stats.statsResPopulation;
          }
          break;
        case TriggerPointTargetType.TotalPopulation:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsPopulation;
          }
          break;
        case TriggerPointTargetType.ResUnits:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsNumberOfResUnits;
          }
          break;
        case TriggerPointTargetType.NonResUnits:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            // The non-residential unit count is likewise total units minus residential units.
            t[j] = mainData.Phases[j].Stats.statsNumberOfUnits - mainData.Phases[j].Stats.statsNumberOfResUnits;
          }
          break;
        case TriggerPointTargetType.TotalUnits:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsNumberOfUnits;
          }
          break;
        case TriggerPointTargetType.TotalGFA:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsGFA;
          }
          break;
        case TriggerPointTargetType.TotalNFA:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsNFA;
          }
          break;
        case TriggerPointTargetType.RetailGFA:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsRetailGFA;
          }
          break;
        case TriggerPointTargetType.RetailNFA:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsRetailNFA;
          }
          break;
        case TriggerPointTargetType.ResidentialGFA:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsResGFA;
          }
          break;
        case TriggerPointTargetType.ResidentialNFA:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsResNFA;
          }
          break;
        case TriggerPointTargetType.B1GFA:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsB1GFA;
          }
          break;
        case TriggerPointTargetType.B1NFA:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsB1NFA;
          }
          break;
        case TriggerPointTargetType.TotalBuiltUpArea:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            // Total built-up area is read from the phase's footprint figure.
            t[j] = mainData.Phases[j].Stats.statsFootPrint;
          }
          break;
        case TriggerPointTargetType.ParkingSpaces:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsParkingSpaces;
          }
          break;

        case TriggerPointTargetType.TripsDaily:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Movement.TripGenerationDaily.statsTotalTripNumber;
          }
          break;
        case TriggerPointTargetType.TripsAMin:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Movement.TripGenerationAMin.statsTotalTripNumber;
          }
          break;
        case TriggerPointTargetType.TripsAMout:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Movement.TripGenerationAMout.statsTotalTripNumber;
          }
          break;
        case TriggerPointTargetType.TripsPMin:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Movement.TripGenerationPMin.statsTotalTripNumber;
          }
          break;
        case TriggerPointTargetType.TripsPMout:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Movement.TripGenerationPMout.statsTotalTripNumber;
          }
          break;
        case TriggerPointTargetType.TripsAMPMinout:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            // Adds the four peak-period trip counts together. The daily count is not included.
            t[j] = mainData.Phases[j].Movement.TripGenerationAMin.statsTotalTripNumber
                    + mainData.Phases[j].Movement.TripGenerationAMout.statsTotalTripNumber
                    + mainData.Phases[j].Movement.TripGenerationPMin.statsTotalTripNumber
                    + mainData.Phases[j].Movement.TripGenerationPMout.statsTotalTripNumber;
          }
          break;

        case TriggerPointTargetType.RouteLength:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = mainData.Phases[j].Stats.statsRouteLength;
          }
          break;

        case TriggerPointTargetType.ResourceElectricity:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            // Resource figures are multiplied by 365, which puts them on the same per-year basis
            // as the "/year" labels.
            t[j] = 365 * mainData.Phases[j].Stats.statsResourceUseData.Electrical;
          }
          break;
        case TriggerPointTargetType.ResourceGas:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = 365 * mainData.Phases[j].Stats.statsResourceUseData.Gas;
          }
          break;
        case TriggerPointTargetType.ResourceOther:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = 365 * mainData.Phases[j].Stats.statsResourceUseData.Other;
          }
          break;
        case TriggerPointTargetType.ResourceEnergy:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            // Net energy is electricity plus gas plus other, minus on-site generation, each scaled
            // by 365. A phase that generates more than it uses therefore contributes a negative
            // amount.
            t[j] = 365 * mainData.Phases[j].Stats.statsResourceUseData.Electrical + 365 * mainData.Phases[j].Stats.statsResourceUseData.Gas + 365 * mainData.Phases[j].Stats.statsResourceUseData.Other - 365 * mainData.Phases[j].Stats.statsResourceUseData.OnSite;
          }
          break;
        case TriggerPointTargetType.ResourceEnergyOnsite:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = 365 * mainData.Phases[j].Stats.statsResourceUseData.OnSite;
          }
          break;
        case TriggerPointTargetType.ResourceRefuse:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = 365 * mainData.Phases[j].Stats.statsResourceUseData.Refuse;
          }
          break;
        case TriggerPointTargetType.ResourceRefuseRecycled:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = 365 * mainData.Phases[j].Stats.statsRecycledRefuse;
          }
          break;
        case TriggerPointTargetType.ResourceWater:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = 365 * mainData.Phases[j].Stats.statsResourceUseData.Water;
          }
          break;
        case TriggerPointTargetType.ResourceCO2:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            // Embodied CO2 is used as it stands. Only the emissions figure below is scaled by 365.
            t[j] = mainData.Phases[j].Stats.statsEmbodiedCO2;
          }
          break;
        case TriggerPointTargetType.ResourceCO2Emissions:
          for (int j = 0; j <= mainData.Phases.Count - 1; j++)
          {
            t[j] = 365 * mainData.Phases[j].Stats.statsCO2Emissions;
          }
          break;
      }
      // bX1 stays 0 throughout the loop below, so it acts as a fixed lower bound of day zero.
      Int64 bX1 = 0;
      double value1 = 0, value2 = 0;

      TimeSpan spanMaxDate = DateTime.MaxValue.Subtract(DateTime.MinValue);
      Int64 maxDateInDays = (Int64)spanMaxDate.TotalDays;
      // Both arrays start as null so that the first AddPiecewiseLinear call creates a fresh
      // two-point curve.
      Xvals = null;
      Yvals = null;

      for (int i = 0; i <= mainData.Phases.Count - 1; i++)
      {
        value1 = value2 = 0;
        // Both ends start at the phase's full figure, which gives a flat contribution unless the
        // Linear test below lowers the start value.
        value1 = value2 = t[i];
        TimeSpan spanStartDate;
        spanStartDate = mainData.Phases[i].StartDate.Subtract(DateTime.MinValue);

        // The phase start expressed as a day count, held at or above day zero.
        Int64 bX11 = Math.Max((Int64)spanStartDate.TotalDays, bX1);
        TimeSpan spanEndDate;
        spanEndDate = mainData.Phases[i].EndDate.Subtract(DateTime.MinValue);

        // The end day is capped at the last representable day and never falls before the start
        // day. An end date earlier than the start date therefore collapses the phase to one day.
        Int64 bX21 = (Int64)Math.Max(bX11, Math.Min(spanEndDate.TotalDays, maxDateInDays));

        // Under the End profile the span shrinks to the end day, and under the Beginning profile
        // it shrinks to the start day. Either way the phase's whole figure lands on a single day.
        if (aProfileType == TriggerPointProfileType.End)
        {
          bX11 = bX21;
        }
        if (aProfileType == TriggerPointProfileType.Beginning)
        {
          bX21 = bX11;
        }
        // A ramp from zero is used only when the phase starts after day zero, its end was not
        // capped, and its span is longer than one day. Otherwise the flat pair is kept.
        if (aProfileType == TriggerPointProfileType.Linear && bX11 != bX1 && bX21 != maxDateInDays && bX11 < bX21)
        {
          value1 = 0;
        }
        // Passes the current arrays in and takes new arrays back. AddPiecewiseLinear builds fresh
        // arrays rather than editing its inputs.
        AddPiecewiseLinear(bX11, bX21, value1, value2, Xvals, Yvals, out Xvals, out Yvals);
      }
    }

    /// <summary>
    /// Merges a contribution running from (x1, y1) to (x2, y2) into a sorted curve. It first adds
    /// x1 and x2 as breakpoints, then raises every breakpoint at or after x1. With no existing
    /// curve, the result is just those two points.
    /// </summary>
    private static void AddPiecewiseLinear(Int64 x1, Int64 x2, double y1, double y2, Int64[] Xvals, double[] Yvals, out Int64[] NewXvals, out double[] NewYvals)
    {
      if (Xvals == null || Yvals == null)
      {
        NewXvals = new Int64[2];
        NewYvals = new double[2];

        NewXvals[0] = x1;
        NewYvals[0] = y1;

        NewXvals[1] = x2;
        NewYvals[1] = y2;
        return;
      }
      ArrayList listXvals = new ArrayList();
      ArrayList listYvals = new ArrayList();

      for (int i = 0; i <= Xvals.Length - 1; i++)
      {
        listXvals.Add(Xvals[i]);
      }
      for (int j = 0; j <= Yvals.Length - 1; j++)
      {
        listYvals.Add(Yvals[j]);
      }
      // A point before the curve's start is given 0, because the curve is treated as zero before
      // its first breakpoint.
      if (x1 < (Int64)listXvals[0])
      {
        listXvals.Insert(0, x1);
        listYvals.Insert(0, 0.0);
      }
      else if (x1 > (Int64)listXvals[listXvals.Count - 1])
      {
        // A point after the curve's end copies the last value, because the accumulated total holds
        // flat after the last breakpoint.
        listXvals.Add(x1);
        listYvals.Add((double)listYvals[listYvals.Count - 1]);
      }
      else
      {
        // Finds the gap that contains x1. If x1 equals an existing breakpoint, no point is added
        // and that breakpoint is reused.
        for (int i = 1; i <= listXvals.Count - 1; i++)
        {
          if (x1 < (Int64)listXvals[i])
          {
            if (x1 <= (Int64)listXvals[i - 1])
            {
              break;
            }

            listXvals.Insert(i, x1);
            // The new point takes the interpolated value of its gap. For example, between (0, 0)
            // and (100, 50), a point at x1 = 50 gets 25.
            listYvals.Insert(i, (double)listYvals[i - 1] + (x1 - (Int64)listXvals[i - 1]) * ((double)listYvals[i] - (double)listYvals[i - 1]) / ((Int64)listXvals[i] - (Int64)listXvals[i - 1]));
            break;
          }
        }

      }

      // x2 gets the same treatment after x1 has been placed, so its interpolation can use the
      // point just added.
      if (x2 < (Int64)listXvals[0])
      {
        listXvals.Insert(0, x2);
        listYvals.Insert(0, 0.0);
      }
      else if (x2 > (Int64)listXvals[listXvals.Count - 1])
      {
        listXvals.Add(x2);
        listYvals.Add((double)listYvals[listYvals.Count - 1]);
      }
      else
      {
        for (int i = 1; i <= listXvals.Count - 1; i++)
        {
          if (x2 < (Int64)listXvals[i])
          {
            if (x2 <= (Int64)listXvals[i - 1])
            {
              break;
            }

            listXvals.Insert(i, x2);
            listYvals.Insert(i, (double)listYvals[i - 1] + (x2 - (Int64)listXvals[i - 1]) * ((double)listYvals[i] - (double)listYvals[i - 1]) / ((Int64)listXvals[i] - (Int64)listXvals[i - 1]));
            break;
          }
        }

      }

      // For example, take the curve (0,0), (50,25), (100,50), (150,50) with x1 = 50, x2 = 150, y1
      // = 0 and y2 = 30. Day 50 gains 0, day 100 gains 50 * 30 / 100 = 15 to reach 65, and day 150
      // gains 30 to reach 80.
      for (int i = 0; i <= listYvals.Count - 1; i++)
      {
        if (x1 <= (Int64)listXvals[i])
        {
          if (x2 > (Int64)listXvals[i])
          {
            // Points from x1 up to, but not including, x2 get the ramp (X - x1) * (y2 - y1) / (x2
            // - x1). This ramp starts at zero whatever y1 is, so a flat pair adds nothing before
            // x2. Here x1 < X < x2 holds, so the divisor cannot be zero.
            listYvals[i] = (double)listYvals[i] + ((Int64)listXvals[i] - x1) * (y2 - y1) / (x2 - x1);
          }
          else
          {
            // Points at or after x2 get the full y2. When x1 equals x2, every point at or after x1
            // lands here, so no division takes place.
            listYvals[i] = (double)listYvals[i] + y2;
          }
        }
      }
      // Copies the merged lists into new arrays, so the arrays passed in are left as they were.
      NewXvals = new Int64[listXvals.Count];
      NewYvals = new double[listXvals.Count];

      for (int i = 0; i <= listXvals.Count - 1; i++)
      {
        NewXvals[i] = (Int64)listXvals[i];
        NewYvals[i] = (double)listYvals[i];
      }
    }

    /// <summary>
    /// Writes one element whose attributes are all strings. Color is stored as its signed ARGB
    /// integer, and both enums are stored by identifier name rather than display label, so renaming
    /// an enum member would stop older files from loading that value.
    /// </summary>
    public void Save(XmlTextWriter writer)
    {
      writer.WriteStartElement("TriggerPointData");
      writer.WriteAttributeString("Name", Name);
      writer.WriteAttributeString("ID", ID.ToString());
      writer.WriteAttributeString("Color", Color.ToArgb().ToString());
      writer.WriteAttributeString("TargetValueSI", TargetValueSI.ToString());
      writer.WriteAttributeString("TargetType", Enum.GetName(typeof(TriggerPointTargetType), TargetType));
      writer.WriteAttributeString("ProfileType", Enum.GetName(typeof(TriggerPointProfileType), ProfileType));
      writer.WriteEndElement();
    }
    /// <summary>
    /// Reads attributes of the reader's current element through the XmlReader indexer and does not
    /// move the reader. A missing attribute yields null, which each step below handles.
    /// </summary>
    public void Load(XmlReader reader)
    {
      Name = reader["Name"];
      if (Name == null)
      {
        Name = "";
      }

      try
      {
        // Int64.Parse throws on a null or malformed attribute. The catch turns that into 0.
        ID = Int64.Parse(reader["ID"]);
      }
      catch
      {
        ID = 0;
      }

      TargetValueSI = XML.LoadDouble("TargetValueSI", 0, reader);

      try
      {
        // Expects the ARGB integer that Save writes. Anything unreadable falls back to black.
        Color = Color.FromArgb(Int32.Parse(reader["Color"]));
      }
      catch
      {
        Color = Color.Black;
      }

      // Matches the stored identifier name against each enum value. If nothing matches, including
      // a missing attribute, TargetType keeps its current value, and the same holds for
      // ProfileType below.
      foreach (TriggerPointTargetType aPointTargetType in Enum.GetValues(typeof(TriggerPointTargetType)))
      {
        if (Enum.GetName(typeof(TriggerPointTargetType), aPointTargetType) == reader["TargetType"])
        {
          TargetType = aPointTargetType;
          break;
        }
      }
      foreach (TriggerPointProfileType aPointProfileType in Enum.GetValues(typeof(TriggerPointProfileType)))
      {
        if (Enum.GetName(typeof(TriggerPointProfileType), aPointProfileType) == reader["ProfileType"])
        {
          ProfileType = aPointProfileType;
          break;
        }
      }
    }

    /// <summary>
    /// The threshold ComputeTriggerDate looks for on the curve, in the same units as Yvals. For the
    /// resource targets scaled above, that means annual figures.
    /// </summary>
    public double TargetValueSI = 0;

    /// <summary>
    /// Holds a computed trigger date. The DateTime.MaxValue default is the same value
    /// ComputeTriggerDate returns when a target is never reached.
    /// </summary>
    public DateTime statsTriggerDateTime = DateTime.MaxValue;

  }
}
