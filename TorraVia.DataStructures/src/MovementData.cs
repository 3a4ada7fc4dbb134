/*
 * Stores per-object movement settings and turns them into trip and parking figures. The settings
 * are trip rates for a daily period and four AM/PM in/out periods, plus vehicle and cycle parking
 * standards. The static GetNumberOfTrips and GetNumberOfParking work out which rate set applies to
 * a node, route, block, city item, floor, group, phase or the whole model. They then gather that
 * object's population, floor area, units and parking spaces and pass them to GetTrips or
 * GetParking. RecomputeTripGeneration and RecomputeParking walk every object in the main data,
 * store each result in the stats fields, and roll the results up into groups, phases and the model
 * total. The stats fields are shared accumulators, so each recompute zeroes the model totals
 * before adding into them, and trip additions made inside the parallel route and block loops go
 * through one static lock.
 */
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.RouteObjects;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace TorraVia.DataStructures
{
    /// <summary>
    /// One instance is read through a Movement member on nodes, routes, blocks, city item block
    /// data, floors, groups, phases and the main data. It holds both the settings that are saved
    /// and the computed stats that are rebuilt on each recompute.
    /// </summary>
    public class MovementData
    {
        /// <summary>
        /// One trip rate set for a single period. The result is the sum of whichever of the five
        /// terms are switched on, each term scaled by its own divisor field.
        /// </summary>
        public class TripGenerationData
        {
            /// <summary>
            /// When true, GetNumberOfTrips ignores this set's rates and uses the type's default set
            /// instead. For groups, phases and the whole model, which have no default set, it
            /// returns 0. A new instance starts with this flag on.
            /// </summary>
            public bool isTripUseDefault = true;
            /// <summary>
            /// Switches for the five terms of GetTrips. They are independent, so several can be on
            /// at once and their results add. A fresh set has only the fixed term on, and with
            /// TripFixed at 0 it yields 0.
            /// </summary>
            public bool isTripFixed = true;
            public bool isTripPerPerson = false;
            public bool isTripPerArea = false;
            public bool isTripPerUnits = false;
            public bool isTripPerParking = false;

            /// <summary>
            /// Added as it is whenever isTripFixed is on, whatever the size of the object.
            /// </summary>
            public double TripFixed; // people per day/hour
            public double TripPerPerson; // people per day/hour per person
            /// <summary>
            /// Divisor for TripPerPerson: the rate applies per this many persons. For example, 2
            /// trips per 4 persons with a population of 100 gives 2 * 100 / 4 = 50. A value of 0 or
            /// less drops the term.
            /// </summary>
            public double TripPerPersonPersons = 1.0; // persons
            public double TripPerArea; // people per day/hour per area
            /// <summary>
            /// The default of 100 makes TripPerArea a rate per 100 m² of floor area. As with the
            /// other divisors, 0 or less drops the term.
            /// </summary>
            public double TripPerAreaArea = 100.0; // sq. m.
            public double TripPerUnit; // people per day/hour per unit
            /// <summary>
            /// Default divisor of 1 for both the per-unit and per-parking rates, so the rate
            /// applies to each unit or space unless changed.
            /// </summary>
            public double TripPerUnitUnit = 1; // units
            public double TripPerParking; // people per day/hour per parking space
            public double TripPerParkingParking = 1; // parking

            /// <summary>
            /// Result store. SetTotalTripNumber overwrites it and AddTripNumber adds into it. Copy,
            /// Save and Load leave it out, so it only holds what the last recompute produced.
            /// </summary>
            public double statsTotalTripNumber;

            /// <summary>
            /// Copies every setting field into an existing target instance. statsTotalTripNumber is
            /// not copied, so the target keeps its own total. Both arguments must be non-null,
            /// because each line dereferences them.
            /// </summary>
            public static void Copy(TripGenerationData fromTripGenerationData, TripGenerationData toTripGenerationData)
            {
                toTripGenerationData.isTripUseDefault = fromTripGenerationData.isTripUseDefault;
                toTripGenerationData.isTripFixed = fromTripGenerationData.isTripFixed;
                toTripGenerationData.isTripPerPerson = fromTripGenerationData.isTripPerPerson;
                toTripGenerationData.isTripPerArea = fromTripGenerationData.isTripPerArea;
                toTripGenerationData.isTripPerUnits = fromTripGenerationData.isTripPerUnits;
                toTripGenerationData.isTripPerParking = fromTripGenerationData.isTripPerParking;
                toTripGenerationData.TripFixed = fromTripGenerationData.TripFixed;
                toTripGenerationData.TripPerPerson = fromTripGenerationData.TripPerPerson;
                toTripGenerationData.TripPerPersonPersons = fromTripGenerationData.TripPerPersonPersons;
                toTripGenerationData.TripPerArea = fromTripGenerationData.TripPerArea;
                toTripGenerationData.TripPerAreaArea = fromTripGenerationData.TripPerAreaArea;
                toTripGenerationData.TripPerUnit = fromTripGenerationData.TripPerUnit;
                toTripGenerationData.TripPerUnitUnit = fromTripGenerationData.TripPerUnitUnit;
                toTripGenerationData.TripPerParking = fromTripGenerationData.TripPerParking;
                toTripGenerationData.TripPerParkingParking = fromTripGenerationData.TripPerParkingParking;
            }

            /// <summary>
            /// Writes each setting as an attribute of the element the writer currently has open, so
            /// it must be called after WriteStartElement and before any child content. Each
            /// attribute name is the prefix joined to the field name with no separator. For
            /// example, prefix "TripGenerationAMin" gives "TripGenerationAMinTripFixed". Values are
            /// written with ToString in the current culture.
            /// </summary>
            public void Save(XmlTextWriter writer, string Prefix)
            {
                writer.WriteAttributeString(Prefix + "isTripUseDefault", isTripUseDefault.ToString());

                writer.WriteAttributeString(Prefix + "isTripFixed", isTripFixed.ToString());
                writer.WriteAttributeString(Prefix + "isTripPerPerson", isTripPerPerson.ToString());
                writer.WriteAttributeString(Prefix + "isTripPerArea", isTripPerArea.ToString());
                writer.WriteAttributeString(Prefix + "isTripPerUnits", isTripPerUnits.ToString());
                writer.WriteAttributeString(Prefix + "isTripPerParking", isTripPerParking.ToString());

                // Rates and their divisors are written in pairs. Load parses them in its own fixed
                // order, which does not depend on the order written here.
                writer.WriteAttributeString(Prefix + "TripFixed", TripFixed.ToString());

                writer.WriteAttributeString(Prefix + "TripPerPerson", TripPerPerson.ToString());
                writer.WriteAttributeString(Prefix + "TripPerPersonPersons", TripPerPersonPersons.ToString());

                writer.WriteAttributeString(Prefix + "TripPerArea", TripPerArea.ToString());
                writer.WriteAttributeString(Prefix + "TripPerAreaArea", TripPerAreaArea.ToString());

                writer.WriteAttributeString(Prefix + "TripPerUnit", TripPerUnit.ToString());
                writer.WriteAttributeString(Prefix + "TripPerUnitUnit", TripPerUnitUnit.ToString());

                writer.WriteAttributeString(Prefix + "TripPerParking", TripPerParking.ToString());
                writer.WriteAttributeString(Prefix + "TripPerParkingParking", TripPerParkingParking.ToString());
            }

            /// <summary>
            /// Reads back the attributes written by Save under the same prefix. double.Parse and
            /// bool.Parse use the current culture, so a file saved under a culture with a different
            /// decimal separator can fail to parse here.
            /// </summary>
            public void Load(XmlReader reader, string Prefix)
            {
                // Fields are parsed one by one. A missing attribute (bool.Parse or double.Parse on
                // null) or a malformed value throws into the empty catch. Fields read before it
                // keep their new values, the rest keep their old ones, and the caller never sees
                // an error. A file without these attributes therefore leaves the current values in
                // place.
                try
                {
                    isTripUseDefault = bool.Parse(reader[Prefix + "isTripUseDefault"]);

                    isTripFixed = bool.Parse(reader[Prefix + "isTripFixed"]);
                    isTripPerPerson = bool.Parse(reader[Prefix + "isTripPerPerson"]);
                    isTripPerArea = bool.Parse(reader[Prefix + "isTripPerArea"]);
                    isTripPerUnits = bool.Parse(reader[Prefix + "isTripPerUnits"]);
                    isTripPerParking = bool.Parse(reader[Prefix + "isTripPerParking"]);

                    // The flags are parsed before the numbers. If a flag attribute is missing,
                    // none of the rates are loaded.
                    TripFixed = double.Parse(reader[Prefix + "TripFixed"]);
                    TripPerPerson = double.Parse(reader[Prefix + "TripPerPerson"]);
                    TripPerPersonPersons = double.Parse(reader[Prefix + "TripPerPersonPersons"]);
                    TripPerArea = double.Parse(reader[Prefix + "TripPerArea"]);
                    TripPerAreaArea = double.Parse(reader[Prefix + "TripPerAreaArea"]);
                    TripPerUnit = double.Parse(reader[Prefix + "TripPerUnit"]);
                    TripPerUnitUnit = double.Parse(reader[Prefix + "TripPerUnitUnit"]);
                    TripPerParking = double.Parse(reader[Prefix + "TripPerParking"]);
                    TripPerParkingParking = double.Parse(reader[Prefix + "TripPerParkingParking"]);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Convenience overload for the common case: the full overload with no override set.
            /// </summary>
            public static double GetNumberOfTrips(object anObject, MainDataStructure mainData, bool isDaily, bool isAM, bool isIn)
            {
                return GetNumberOfTrips(anObject, null, mainData, isDaily, isAM, isIn);
            }

            /// <summary>
            /// Returns the number of trips.
            /// </summary>
            public static double GetNumberOfTrips(object anObject, TripGenerationData overrideTripGenerationData, MainDataStructure mainData, bool isDaily, bool isAM, bool isIn)
            {
                // Each type branch runs in three steps. It takes the object's own set for the
                // requested period, replaces it with the override if one is given, and then, if
                // the chosen set asks for the default, swaps in the default for that type. The
                // type test uses exact GetType equality, so a subclass of a listed type matches no
                // branch and gets 0. A null anObject throws at the first GetType call.
                DefaultsData myDefaults = mainData.Defaults;
                MovementData.TripGenerationData myTripGenerationData = null;

                // Measures passed to GetTrips. Any measure a branch does not set stays 0, so the
                // matching per-person, per-area, per-unit or per-parking term adds nothing.
                double Population = 0;
                double GFA = 0;
                double Units = 0;
                double ParkingSpaces = 0;

                // Nodes supply no measures, so for a node only the fixed term can give a non-zero
                // count.
                if (anObject.GetType() == typeof(NodeData))
                {
                    myTripGenerationData = ((NodeData)anObject).Movement.GetTripGenerationData(isDaily, isAM, isIn);

                    if (overrideTripGenerationData != null)
                    {
                        myTripGenerationData = overrideTripGenerationData;
                    }

                    // The default check reads the flag of whichever set was chosen. When an
                    // override is given it is the override's flag, so an override that asks for
                    // the default still ends on the node defaults.
                    if (myTripGenerationData.isTripUseDefault == true)
                    {
                        myTripGenerationData = myDefaults.DefaultMovementNode.GetTripGenerationData(isDaily, isAM, isIn);
                    }
                }

                // Routes supply only their parking spaces, so only the fixed and per-parking terms
                // can count for a route.
                if (anObject.GetType() == typeof(RouteData))
                {
                    RouteData myRouteData = (RouteData)anObject;
                    myTripGenerationData = myRouteData.Movement.GetTripGenerationData(isDaily, isAM, isIn);

                    if (overrideTripGenerationData != null)
                    {
                        myTripGenerationData = overrideTripGenerationData;
                    }

                    if (myTripGenerationData.isTripUseDefault == true)
                    {
                        myTripGenerationData = myDefaults.DefaultMovementRoute.GetTripGenerationData(isDaily, isAM, isIn);
                    }

                    // Read after the default swap. The measures are the same whichever rate set
                    // ends up applying.
                    ParkingSpaces = myRouteData.GetNumberOfParkingSpaces();
                }

                if (anObject.GetType() == typeof(BlockData))
                {
                    BlockData myBlockData = (BlockData)anObject;
                    // Blocks supply all four measures, taken from the block's own methods.
                    myTripGenerationData = myBlockData.Movement.GetTripGenerationData(isDaily, isAM, isIn);

                    if (overrideTripGenerationData != null)
                    {
                        myTripGenerationData = overrideTripGenerationData;
                    }

                    double Effectiveness;

                    if (myTripGenerationData.isTripUseDefault == true)
                    {
                        // Block defaults are looked up in a table indexed by the hash code of the
                        // block's Type value.
                        myTripGenerationData = myDefaults.DefaultMovementBlock[myBlockData.Type.GetHashCode()].GetTripGenerationData(isDaily, isAM, isIn);
                    }

                    // Effectiveness is an out argument these calls require but nothing here reads.
                    // Each call overwrites it.
                    Population = myBlockData.GetPopulation(myDefaults, out Effectiveness);
                    GFA = myBlockData.GetGFA(out Effectiveness);
                    Units = myBlockData.GetNumberOfUnits(out Effectiveness);
                    ParkingSpaces = myBlockData.GetNumberOfParkingSpaces(mainData.Defaults);
                }

                // The rates come from the block data embedded in the city item. The defaults,
                // however, come from the single city item entry, not from the block-type table.
                if (anObject.GetType() == typeof(CityItemData))
                {
                    CityItemData myCityItemData = (CityItemData)anObject;
                    myTripGenerationData = myCityItemData.CityItemBlockData.Movement.GetTripGenerationData(isDaily, isAM, isIn);

                    if (overrideTripGenerationData != null)
                    {
                        myTripGenerationData = overrideTripGenerationData;
                    }

                    double Effectiveness;

                    if (myTripGenerationData.isTripUseDefault == true)
                    {
                        myTripGenerationData = myDefaults.DefaultMovementCityItem.GetTripGenerationData(isDaily, isAM, isIn);
                    }

                    Population = myCityItemData.CityItemBlockData.GetPopulation(myDefaults, out Effectiveness);
                    // GFA is read straight from the field here, while the block branch goes
                    // through GetGFA.
                    GFA = myCityItemData.CityItemBlockData.GFA;
                    Units = myCityItemData.CityItemBlockData.GetNumberOfUnits(out Effectiveness);
                    ParkingSpaces = myCityItemData.CityItemBlockData.GetNumberOfParkingSpaces(mainData.Defaults);
                }

                if (anObject.GetType() == typeof(FloorData))
                {
                    FloorData myFloorData = (FloorData)anObject;
                    myTripGenerationData = myFloorData.Movement.GetTripGenerationData(isDaily, isAM, isIn);

                    if (overrideTripGenerationData != null)
                    {
                        myTripGenerationData = overrideTripGenerationData;
                    }

                    // A floor's default depends on how its land use is set. A floor with a custom
                    // land use takes its defaults from the library entry for its CustomLandUseID.
                    // Any other floor indexes the floor defaults table by the hash code of its Use
                    // value.
                    if (myTripGenerationData.isTripUseDefault == true)
                    {
                        if (myFloorData.isCustomLandUse == true)
                        {
                            myTripGenerationData = CustomLandUsesLibraryData.Instance.GetLandUseFromID(myFloorData.CustomLandUseID).DefaultFloorData.Movement.GetTripGenerationData(isDaily, isAM, isIn);
                        }
                        else
                        {
                            myTripGenerationData = myDefaults.DefaultMovementFloorData[myFloorData.Use.GetHashCode()].GetTripGenerationData(isDaily, isAM, isIn);
                        }
                    }

                    double Effectiveness;

                    Population = myFloorData.GetPopulation(myDefaults, out Effectiveness);
                    // GFA and units come from plain fields on the floor. Population and parking
                    // spaces are computed.
                    GFA = myFloorData.GFA;
                    Units = myFloorData.NumberOfUnits;
                    ParkingSpaces = myFloorData.GetTotalNumberOfParkingSpaces(null, mainData.Defaults);
                }

                // Groups, phases and the model have no default set. When use-default is on, the
                // rate set becomes null and the final result is 0, even though the measures below
                // are still summed.
                if (anObject.GetType() == typeof(GroupData))
                {
                    GroupData myGroup = (GroupData)anObject;
                    myTripGenerationData = myGroup.Movement.GetTripGenerationData(isDaily, isAM, isIn);

                    if (overrideTripGenerationData != null)
                    {
                        myTripGenerationData = overrideTripGenerationData;
                    }

                    if (myTripGenerationData.isTripUseDefault == true)
                    {
                        myTripGenerationData = null;
                    }

                    double Effectiveness;

                    // Only blocks whose GroupID equals the group's ID are summed. Routes, nodes
                    // and city items in the group add no measures to the trip figure.
                    for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
                    {
                        if (mainData.Blocks[i].GroupID == myGroup.ID)
                        {
                            Population += mainData.Blocks[i].GetPopulation(myDefaults, out Effectiveness);
                            GFA += mainData.Blocks[i].GetGFA(out Effectiveness);
                            Units += mainData.Blocks[i].GetNumberOfUnits(out Effectiveness);
                            ParkingSpaces += mainData.Blocks[i].GetNumberOfParkingSpaces(mainData.Defaults);
                        }
                    }
                }

                if (anObject.GetType() == typeof(PhaseData))
                {
                    PhaseData myPhase = (PhaseData)anObject;
                    // Same as the group case, but blocks are matched on PhaseID instead of
                    // GroupID.
                    myTripGenerationData = myPhase.Movement.GetTripGenerationData(isDaily, isAM, isIn);

                    if (overrideTripGenerationData != null)
                    {
                        myTripGenerationData = overrideTripGenerationData;
                    }

                    if (myTripGenerationData.isTripUseDefault == true)
                    {
                        myTripGenerationData = null;
                    }

                    double Effectiveness;

                    for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
                    {
                        if (mainData.Blocks[i].PhaseID == myPhase.ID)
                        {
                            Population += mainData.Blocks[i].GetPopulation(myDefaults, out Effectiveness);
                            GFA += mainData.Blocks[i].GetGFA(out Effectiveness);
                            Units += mainData.Blocks[i].GetNumberOfUnits(out Effectiveness);
                            ParkingSpaces += mainData.Blocks[i].GetNumberOfParkingSpaces(mainData.Defaults);
                        }
                    }
                }

                // The whole model sums every block with no ID filter. City items do not contribute
                // measures to this trip figure.
                if (anObject.GetType() == typeof(MainDataStructure))
                {
                    myTripGenerationData = ((MainDataStructure)anObject).Movement.GetTripGenerationData(isDaily, isAM, isIn);

                    if (overrideTripGenerationData != null)
                    {
                        myTripGenerationData = overrideTripGenerationData;
                    }

                    if (myTripGenerationData.isTripUseDefault == true)
                    {
                        myTripGenerationData = null;
                    }

                    double Effectiveness;

                    // Parking spaces here are summed from every block with no include-flag check,
                    // unlike the parking calculation, which checks each member's include flags.
                    for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
                    {
                        Population += mainData.Blocks[i].GetPopulation(myDefaults, out Effectiveness);
                        GFA += mainData.Blocks[i].GetGFA(out Effectiveness);
                        Units += mainData.Blocks[i].GetNumberOfUnits(out Effectiveness);
                        ParkingSpaces += mainData.Blocks[i].GetNumberOfParkingSpaces(mainData.Defaults);
                    }
                }

                // A null set means either a group, phase or model left on use-default, or an
                // object whose type matched no branch. Both give 0 trips.
                if (myTripGenerationData != null)
                {
                    return myTripGenerationData.GetTrips(Population, GFA, Units, ParkingSpaces);
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Adds up each term that is switched on: the fixed rate, then each rate times its
            /// measure divided by its unit. For example, fixed on with 10, and per-area on with 5
            /// per 100 m² and a GFA of 2000, gives 10 + 5 * 2000 / 100 = 110. A term whose divisor
            /// is 0 or negative is skipped rather than divided by. Negative rates or measures are
            /// not checked.
            /// </summary>
            public double GetTrips(double Population, double GFA, double Units, double ParkingSpaces)
            {
                double myNumber = 0.0;

                if (isTripFixed == true)
                {
                    myNumber += TripFixed;
                }

                if (isTripPerPerson == true)
                {
                    // Guarding the divisor keeps a zeroed divisor from producing infinity or NaN
                    // in the total.
                    if (TripPerPersonPersons > 0.0)
                    {
                        myNumber += TripPerPerson * Population / TripPerPersonPersons;
                    }
                }

                if (isTripPerArea == true)
                {
                    if (TripPerAreaArea > 0.0)
                    {
                        myNumber += TripPerArea * GFA / TripPerAreaArea;
                    }
                }

                if (isTripPerUnits == true)
                {
                    if (TripPerUnitUnit > 0.0)
                    {
                        myNumber += TripPerUnit * Units / TripPerUnitUnit;
                    }
                }

                if (isTripPerParking == true)
                {
                    if (TripPerParkingParking > 0.0)
                    {
                        // The per-parking term is the only one that uses ParkingSpaces. For
                        // example, 0.5 per 1 space with 40 spaces adds 20.
                        myNumber += TripPerParking * ParkingSpaces / TripPerParkingParking;
                    }
                }

                return myNumber;
            }
        }

        /// <summary>
        /// Parking requirement rates with the same shape as TripGenerationData but without a
        /// per-parking term. MovementData holds one instance for vehicles and one for cycles, and
        /// GetNumberOfParking picks between them with isVehicle.
        /// </summary>
        public class ParkingStandardsData
        {
            /// <summary>
            /// When true, GetNumberOfParking ignores these rates and uses the type defaults
            /// instead. For groups, phases and the whole model it returns 0.
            /// </summary>
            public bool isParkingUseDefault = true;
            public bool isParkingFixed = true;
            public bool isParkingPerPerson = false;
            public bool isParkingPerArea = false;
            public bool isParkingPerUnits = false;

            public double ParkingFixed;
            public double ParkingPerPerson;
            /// <summary>
            /// These divisors work as in TripGenerationData: 0 or less drops the term. The default
            /// of 100 makes ParkingPerArea a rate per 100 m².
            /// </summary>
            public double ParkingPerPersonPersons = 1.0; // persons
            public double ParkingPerArea;
            public double ParkingPerAreaArea = 100.0; // sq. m.
            public double ParkingPerUnit;
            public double ParkingPerUnitUnit = 1; // units

            /// <summary>
            /// statsParkingRequired holds the result of SetTotalParkingNumber plus whatever
            /// AddParkingNumber rolls into it. statsParkingSpaces holds the provided spaces that
            /// GetNumberOfParking records for the object. Neither field is copied or saved.
            /// </summary>
            public double statsParkingRequired;
            public double statsParkingSpaces;

            /// <summary>
            /// Copies the settings into an existing target instance. Both stats fields on the
            /// target are left as they were.
            /// </summary>
            public static void Copy(ParkingStandardsData fromParkingStandards, ParkingStandardsData toParkingStandards)
            {
                toParkingStandards.isParkingUseDefault = fromParkingStandards.isParkingUseDefault;
                toParkingStandards.isParkingFixed = fromParkingStandards.isParkingFixed;
                toParkingStandards.isParkingPerPerson = fromParkingStandards.isParkingPerPerson;
                toParkingStandards.isParkingPerArea = fromParkingStandards.isParkingPerArea;
                toParkingStandards.isParkingPerUnits = fromParkingStandards.isParkingPerUnits;
                toParkingStandards.ParkingFixed = fromParkingStandards.ParkingFixed;
                toParkingStandards.ParkingPerPerson = fromParkingStandards.ParkingPerPerson;
                toParkingStandards.ParkingPerPersonPersons = fromParkingStandards.ParkingPerPersonPersons;
                toParkingStandards.ParkingPerArea = fromParkingStandards.ParkingPerArea;
                toParkingStandards.ParkingPerAreaArea = fromParkingStandards.ParkingPerAreaArea;
                toParkingStandards.ParkingPerUnit = fromParkingStandards.ParkingPerUnit;
                toParkingStandards.ParkingPerUnitUnit = fromParkingStandards.ParkingPerUnitUnit;
            }

            /// <summary>
            /// Uses the same attribute naming as the trip Save: the prefix followed directly by the
            /// field name, for example "CycleParking" + "ParkingFixed" gives
            /// "CycleParkingParkingFixed".
            /// </summary>
            public void Save(XmlTextWriter writer, string Prefix)
            {
                writer.WriteAttributeString(Prefix + "isParkingUseDefault", isParkingUseDefault.ToString());

                writer.WriteAttributeString(Prefix + "isParkingFixed", isParkingFixed.ToString());
                writer.WriteAttributeString(Prefix + "isParkingPerPerson", isParkingPerPerson.ToString());
                writer.WriteAttributeString(Prefix + "isParkingPerArea", isParkingPerArea.ToString());
                writer.WriteAttributeString(Prefix + "isParkingPerUnits", isParkingPerUnits.ToString());

                writer.WriteAttributeString(Prefix + "ParkingFixed", ParkingFixed.ToString());

                writer.WriteAttributeString(Prefix + "ParkingPerPerson", ParkingPerPerson.ToString());
                writer.WriteAttributeString(Prefix + "ParkingPerPersonPersons", ParkingPerPersonPersons.ToString());

                writer.WriteAttributeString(Prefix + "ParkingPerArea", ParkingPerArea.ToString());
                writer.WriteAttributeString(Prefix + "ParkingPerAreaArea", ParkingPerAreaArea.ToString());

                writer.WriteAttributeString(Prefix + "ParkingPerUnit", ParkingPerUnit.ToString());
                writer.WriteAttributeString(Prefix + "ParkingPerUnitUnit", ParkingPerUnitUnit.ToString());
            }

            /// <summary>
            /// Mirrors Save. Values are parsed in the current culture under the same prefix.
            /// </summary>
            public void Load(XmlReader reader, string Prefix)
            {
                // A missing or malformed attribute stops parsing at that field. Fields parsed
                // before it keep their new values, later ones keep their old values, and the
                // exception is swallowed.
                try
                {
                    isParkingUseDefault = bool.Parse(reader[Prefix + "isParkingUseDefault"]);

                    isParkingFixed = bool.Parse(reader[Prefix + "isParkingFixed"]);
                    isParkingPerPerson = bool.Parse(reader[Prefix + "isParkingPerPerson"]);
                    isParkingPerArea = bool.Parse(reader[Prefix + "isParkingPerArea"]);
                    isParkingPerUnits = bool.Parse(reader[Prefix + "isParkingPerUnits"]);

                    ParkingFixed = double.Parse(reader[Prefix + "ParkingFixed"]);
                    ParkingPerPerson = double.Parse(reader[Prefix + "ParkingPerPerson"]);
                    ParkingPerPersonPersons = double.Parse(reader[Prefix + "ParkingPerPersonPersons"]);
                    ParkingPerArea = double.Parse(reader[Prefix + "ParkingPerArea"]);
                    ParkingPerAreaArea = double.Parse(reader[Prefix + "ParkingPerAreaArea"]);
                    ParkingPerUnit = double.Parse(reader[Prefix + "ParkingPerUnit"]);
                    ParkingPerUnitUnit = double.Parse(reader[Prefix + "ParkingPerUnitUnit"]);
                }
                catch
                {
                }
            }

            /// <summary>
            /// Returns the number of parking spaces required.
            /// </summary>
            public static double GetNumberOfParking(object anObject, MainDataStructure mainData, bool isVehicle)
            {
                // Convenience overload with no override set.
                return GetNumberOfParking(anObject, null, mainData, isVehicle);
            }

            /// <summary>
            /// Follows the same shape as GetNumberOfTrips, with two differences. First, each branch
            /// records the provided spaces (vehicle or cycle, by isVehicle) into statsParkingSpaces
            /// of the object's own set before any default swap, so the figure lands on the object
            /// and not on a shared defaults entry. Second, the override is applied once after all
            /// branches instead of inside each branch.
            /// </summary>
            public static double GetNumberOfParking(object anObject, ParkingStandardsData overrideParkingStandardsData, MainDataStructure mainData, bool isVehicle)
            {
                DefaultsData myDefaults = mainData.Defaults;
                ParkingStandardsData myParkingStandardsData = null;

                // Measures passed to GetParking. The two space counts are only recorded as stats
                // and are never used to compute the requirement.
                double Population = 0;
                double GFA = 0;
                double Units = 0;
                double ParkingSpaces = 0;
                double CycleParkingSpaces = 0;

                // Nodes read only their cycle spaces. ParkingSpaces is still 0 at this point, so
                // the vehicle figure recorded for a node is 0, and population, GFA and units stay
                // 0. Only the fixed term can count.
                if (anObject.GetType() == typeof(NodeData))
                {
                    NodeData myNodeData = (NodeData)anObject;
                    myParkingStandardsData = myNodeData.Movement.GetParkingStandardsData(isVehicle);
                    CycleParkingSpaces = myNodeData.CycleParkingSpaces;

                    if (isVehicle)
                    {
                        myParkingStandardsData.statsParkingSpaces = ParkingSpaces;
                    }
                    else
                    {
                        myParkingStandardsData.statsParkingSpaces = CycleParkingSpaces;
                    }

                    // The swap comes after the stats write, so the default set's
                    // statsParkingSpaces is not touched.
                    if (myParkingStandardsData.isParkingUseDefault == true)
                    {
                        myParkingStandardsData = myDefaults.DefaultMovementNode.GetParkingStandardsData(isVehicle);
                    }
                }

                // Routes record both kinds of spaces but supply no population, area or units, so
                // only the fixed term affects the required count.
                if (anObject.GetType() == typeof(RouteData))
                {
                    RouteData myRouteData = (RouteData)anObject;
                    myParkingStandardsData = myRouteData.Movement.GetParkingStandardsData(isVehicle);
                    ParkingSpaces = myRouteData.GetNumberOfParkingSpaces();
                    CycleParkingSpaces = myRouteData.GetNumberOfCycleParkingSpaces();

                    if (isVehicle)
                    {
                        myParkingStandardsData.statsParkingSpaces = ParkingSpaces;
                    }
                    else
                    {
                        myParkingStandardsData.statsParkingSpaces = CycleParkingSpaces;
                    }

                    if (myParkingStandardsData.isParkingUseDefault == true)
                    {
                        myParkingStandardsData = myDefaults.DefaultMovementRoute.GetParkingStandardsData(isVehicle);
                    }
                }

                // Blocks supply all measures. Vehicle spaces come from the block's method, cycle
                // spaces from a field.
                if (anObject.GetType() == typeof(BlockData))
                {
                    BlockData myBlockData = (BlockData)anObject;
                    myParkingStandardsData = myBlockData.Movement.GetParkingStandardsData(isVehicle);

                    double Effectiveness;

                    Population = myBlockData.GetPopulation(myDefaults, out Effectiveness);
                    GFA = myBlockData.GetGFA(out Effectiveness);
                    Units = myBlockData.GetNumberOfUnits(out Effectiveness);
                    ParkingSpaces = myBlockData.GetNumberOfParkingSpaces(mainData.Defaults);
                    CycleParkingSpaces = myBlockData.CycleParkingSpaces;

                    if (isVehicle)
                    {
                        myParkingStandardsData.statsParkingSpaces = ParkingSpaces;
                    }
                    else
                    {
                        myParkingStandardsData.statsParkingSpaces = CycleParkingSpaces;
                    }

                    if (myParkingStandardsData.isParkingUseDefault == true)
                    {
                        // Uses the same block-type hash-code index into the defaults table as the
                        // trip calculation.
                        myParkingStandardsData = myDefaults.DefaultMovementBlock[myBlockData.Type.GetHashCode()].GetParkingStandardsData(isVehicle);
                    }
                }

                if (anObject.GetType() == typeof(CityItemData))
                {
                    CityItemData myCityItemData = (CityItemData)anObject;
                    // A city item's rates, stats and measures all come from its embedded block
                    // data. Only its default comes from the city item entry further down.
                    myParkingStandardsData = myCityItemData.CityItemBlockData.Movement.GetParkingStandardsData(isVehicle);

                    double Effectiveness;

                    Population = myCityItemData.CityItemBlockData.GetPopulation(myDefaults, out Effectiveness);
                    // GFA is read from the field here, while the block branch calls GetGFA.
                    GFA = myCityItemData.CityItemBlockData.GFA;
                    Units = myCityItemData.CityItemBlockData.GetNumberOfUnits(out Effectiveness);
                    ParkingSpaces = myCityItemData.CityItemBlockData.GetNumberOfParkingSpaces(mainData.Defaults);
                    CycleParkingSpaces = myCityItemData.CityItemBlockData.CycleParkingSpaces;

                    if (isVehicle)
                    {
                        myParkingStandardsData.statsParkingSpaces = ParkingSpaces;
                    }
                    else
                    {
                        myParkingStandardsData.statsParkingSpaces = CycleParkingSpaces;
                    }

                    if (myParkingStandardsData.isParkingUseDefault == true)
                    {
                        myParkingStandardsData = myDefaults.DefaultMovementCityItem.GetParkingStandardsData(isVehicle);
                    }
                }

                if (anObject.GetType() == typeof(FloorData))
                {
                    FloorData myFloorData = (FloorData)anObject;
                    myParkingStandardsData = myFloorData.Movement.GetParkingStandardsData(isVehicle);

                    double Effectiveness;

                    Population = myFloorData.GetPopulation(myDefaults, out Effectiveness);
                    GFA = myFloorData.GFA;
                    Units = myFloorData.NumberOfUnits;
                    // Floors never set CycleParkingSpaces, so the cycle figure recorded for a
                    // floor is 0.
                    ParkingSpaces = myFloorData.GetTotalNumberOfParkingSpaces(null, mainData.Defaults);
                    
                    if (isVehicle)
                    {
                        myParkingStandardsData.statsParkingSpaces = ParkingSpaces;
                    }
                    else
                    {
                        myParkingStandardsData.statsParkingSpaces = CycleParkingSpaces;
                    }

                    // Custom land-use floors take their defaults from the library entry. Other
                    // floors use the Use-indexed table, as in the trip calculation.
                    if (myParkingStandardsData.isParkingUseDefault == true)
                    {
                        if (myFloorData.isCustomLandUse == true)
                        {
                            myParkingStandardsData = CustomLandUsesLibraryData.Instance.GetLandUseFromID(myFloorData.CustomLandUseID).DefaultFloorData.Movement.GetParkingStandardsData(isVehicle);
                        }
                        else
                        {
                            myParkingStandardsData = myDefaults.DefaultMovementFloorData[myFloorData.Use.GetHashCode()].GetParkingStandardsData(isVehicle);
                        }
                    }
                }

                // Unlike the trip case, a group sums blocks, routes, nodes and city items.
                // Population, GFA and units are added from every member block and city item.
                // Spaces are added only from members whose own include flag for that kind of
                // parking is on.
                if (anObject.GetType() == typeof(GroupData))
                {
                    GroupData myGroup = (GroupData)anObject;
                    myParkingStandardsData = myGroup.Movement.GetParkingStandardsData(isVehicle);

                    double Effectiveness;

                    for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
                    {
                        if (mainData.Blocks[i].GroupID == myGroup.ID)
                        {
                            Population += mainData.Blocks[i].GetPopulation(myDefaults, out Effectiveness);
                            GFA += mainData.Blocks[i].GetGFA(out Effectiveness);
                            Units += mainData.Blocks[i].GetNumberOfUnits(out Effectiveness);
                            if (mainData.Blocks[i].Movement.isIncludeVehicleParking == true)
                            {
                                ParkingSpaces += mainData.Blocks[i].GetNumberOfParkingSpaces(myDefaults);
                            }
                            if (mainData.Blocks[i].Movement.isIncludeCycleParking == true)
                            {
                                CycleParkingSpaces += mainData.Blocks[i].CycleParkingSpaces;
                            }
                        }
                    }

                    // Routes add spaces only. They carry no population, area or units here.
                    for (int i = 0; i <= mainData.Routes.Count - 1; i++)
                    {
                        if (mainData.Routes[i].GroupID == myGroup.ID)
                        {
                            if (mainData.Routes[i].Movement.isIncludeVehicleParking == true)
                            {
                                ParkingSpaces += mainData.Routes[i].GetNumberOfParkingSpaces();
                            }
                            if (mainData.Routes[i].Movement.isIncludeCycleParking == true)
                            {
                                CycleParkingSpaces += mainData.Routes[i].GetNumberOfCycleParkingSpaces();
                            }
                        }
                    }

                    // Nodes add only cycle spaces, checked against their cycle include flag.
                    for (int i = 0; i <= mainData.Nodes.Count - 1; i++)
                    {
                        if (mainData.Nodes[i].GroupID == myGroup.ID)
                        {
                            if (mainData.Nodes[i].Movement.isIncludeCycleParking == true)
                            {
                                CycleParkingSpaces += mainData.Nodes[i].CycleParkingSpaces;
                            }
                        }
                    }

                    // City items add measures through their block data. Their GFA comes from
                    // GetGFA here, while the single city item branch reads the GFA field.
                    for (int i = 0; i <= mainData.CityItems.Count - 1; i++)
                    {
                        if (mainData.CityItems[i].GroupID == myGroup.ID)
                        {
                            Population += mainData.CityItems[i].CityItemBlockData.GetPopulation(myDefaults, out Effectiveness);
                            GFA += mainData.CityItems[i].CityItemBlockData.GetGFA(out Effectiveness);
                            Units += mainData.CityItems[i].CityItemBlockData.GetNumberOfUnits(out Effectiveness);
                            if (mainData.CityItems[i].CityItemBlockData.Movement.isIncludeVehicleParking == true)
                            {
                                ParkingSpaces += mainData.CityItems[i].CityItemBlockData.GetNumberOfParkingSpaces(mainData.Defaults);
                            }
                            if (mainData.CityItems[i].CityItemBlockData.Movement.isIncludeCycleParking == true)
                            {
                                CycleParkingSpaces += mainData.CityItems[i].CityItemBlockData.CycleParkingSpaces;
                            }
                        }
                    }

                    // The spaces are recorded on the group's own set before the default check, so
                    // they survive even when the requirement comes out as 0.
                    if (isVehicle)
                    {
                        myParkingStandardsData.statsParkingSpaces = ParkingSpaces;
                    }
                    else
                    {
                        myParkingStandardsData.statsParkingSpaces = CycleParkingSpaces;
                    }

                    if (myParkingStandardsData.isParkingUseDefault == true)
                    {
                        // No default set exists for groups, so use-default yields null and a
                        // requirement of 0.
                        myParkingStandardsData = null;
                    }
                }

                // Same aggregation as the group case, with members matched on PhaseID instead of
                // GroupID.
                if (anObject.GetType() == typeof(PhaseData))
                {
                    PhaseData myPhase = (PhaseData)anObject;
                    myParkingStandardsData = myPhase.Movement.GetParkingStandardsData(isVehicle);

                    double Effectiveness;

                    for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
                    {
                        if (mainData.Blocks[i].PhaseID == myPhase.ID)
                        {
                            Population += mainData.Blocks[i].GetPopulation(myDefaults, out Effectiveness);
                            GFA += mainData.Blocks[i].GetGFA(out Effectiveness);
                            Units += mainData.Blocks[i].GetNumberOfUnits(out Effectiveness);
                            if (mainData.Blocks[i].Movement.isIncludeVehicleParking == true)
                            {
                                ParkingSpaces += mainData.Blocks[i].GetNumberOfParkingSpaces(mainData.Defaults);
                            }
                            if (mainData.Blocks[i].Movement.isIncludeCycleParking == true)
                            {
                                CycleParkingSpaces += mainData.Blocks[i].CycleParkingSpaces;
                            }
                        }
                    }

                    for (int i = 0; i <= mainData.Routes.Count - 1; i++)
                    {
                        if (mainData.Routes[i].PhaseID == myPhase.ID)
                        {
                            if (mainData.Routes[i].Movement.isIncludeVehicleParking == true)
                            {
                                ParkingSpaces += mainData.Routes[i].GetNumberOfParkingSpaces();
                            }
                            if (mainData.Routes[i].Movement.isIncludeCycleParking == true)
                            {
                                CycleParkingSpaces += mainData.Routes[i].GetNumberOfCycleParkingSpaces();
                            }
                        }
                    }

                    for (int i = 0; i <= mainData.Nodes.Count - 1; i++)
                    {
                        if (mainData.Nodes[i].PhaseID == myPhase.ID)
                        {
                            if (mainData.Nodes[i].Movement.isIncludeCycleParking == true)
                            {
                                CycleParkingSpaces += mainData.Nodes[i].CycleParkingSpaces;
                            }
                        }
                    }

                    for (int i = 0; i <= mainData.CityItems.Count - 1; i++)
                    {
                        if (mainData.CityItems[i].PhaseID == myPhase.ID)
                        {
                            Population += mainData.CityItems[i].CityItemBlockData.GetPopulation(myDefaults, out Effectiveness);
                            GFA += mainData.CityItems[i].CityItemBlockData.GetGFA(out Effectiveness);
                            Units += mainData.CityItems[i].CityItemBlockData.GetNumberOfUnits(out Effectiveness);
                            if (mainData.CityItems[i].CityItemBlockData.Movement.isIncludeVehicleParking == true)
                            {
                                ParkingSpaces += mainData.CityItems[i].CityItemBlockData.GetNumberOfParkingSpaces(mainData.Defaults);
                            }
                            if (mainData.CityItems[i].CityItemBlockData.Movement.isIncludeCycleParking == true)
                            {
                                CycleParkingSpaces += mainData.CityItems[i].CityItemBlockData.CycleParkingSpaces;
                            }
                        }
                    }

                    if (isVehicle)
                    {
                        myParkingStandardsData.statsParkingSpaces = ParkingSpaces;
                    }
                    else
                    {
                        myParkingStandardsData.statsParkingSpaces = CycleParkingSpaces;
                    }

                    if (myParkingStandardsData.isParkingUseDefault == true)
                    {
                        myParkingStandardsData = null;
                    }
                }

                // The whole model sums every block, route, node and city item with no ID filter.
                // Each member's include flags still decide whether its spaces count.
                if (anObject.GetType() == typeof(MainDataStructure))
                {
                    myParkingStandardsData = ((MainDataStructure)anObject).Movement.GetParkingStandardsData(isVehicle);

                    double Effectiveness;

                    for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
                    {
                        Population += mainData.Blocks[i].GetPopulation(myDefaults, out Effectiveness);
                        GFA += mainData.Blocks[i].GetGFA(out Effectiveness);
                        Units += mainData.Blocks[i].GetNumberOfUnits(out Effectiveness);
                        if (mainData.Blocks[i].Movement.isIncludeVehicleParking == true)
                        {
                            ParkingSpaces += mainData.Blocks[i].GetNumberOfParkingSpaces(mainData.Defaults);
                        }
                        if (mainData.Blocks[i].Movement.isIncludeCycleParking == true)
                        {
                            CycleParkingSpaces += mainData.Blocks[i].CycleParkingSpaces;
                        }
                    }

                    for (int i = 0; i <= mainData.Routes.Count - 1; i++)
                    {
                        if (mainData.Routes[i].Movement.isIncludeVehicleParking == true)
                        {
                            ParkingSpaces += mainData.Routes[i].GetNumberOfParkingSpaces();
                        }
                        if (mainData.Routes[i].Movement.isIncludeCycleParking == true)
                        {
                            CycleParkingSpaces += mainData.Routes[i].GetNumberOfCycleParkingSpaces();
                        }
                    }

                    for (int i = 0; i <= mainData.Nodes.Count - 1; i++)
                    {
                        if (mainData.Nodes[i].Movement.isIncludeCycleParking == true)
                        {
                            CycleParkingSpaces += mainData.Nodes[i].CycleParkingSpaces;
                        }
                    }

                    for (int i = 0; i <= mainData.CityItems.Count - 1; i++)
                    {
                        Population += mainData.CityItems[i].CityItemBlockData.GetPopulation(myDefaults, out Effectiveness);
                        GFA += mainData.CityItems[i].CityItemBlockData.GetGFA(out Effectiveness);
                        Units += mainData.CityItems[i].CityItemBlockData.GetNumberOfUnits(out Effectiveness);
                        if (mainData.CityItems[i].CityItemBlockData.Movement.isIncludeVehicleParking == true)
                        {
                            ParkingSpaces += mainData.CityItems[i].CityItemBlockData.GetNumberOfParkingSpaces(mainData.Defaults);
                        }
                        if (mainData.CityItems[i].CityItemBlockData.Movement.isIncludeCycleParking == true)
                        {
                            CycleParkingSpaces += mainData.CityItems[i].CityItemBlockData.CycleParkingSpaces;
                        }
                    }

                    if (isVehicle)
                    {
                        myParkingStandardsData.statsParkingSpaces = ParkingSpaces;
                    }
                    else
                    {
                        myParkingStandardsData.statsParkingSpaces = CycleParkingSpaces;
                    }

                    if (myParkingStandardsData.isParkingUseDefault == true)
                    {
                        myParkingStandardsData = null;
                    }
                }

                // When an override is given it replaces whatever set the branch chose. The spaces
                // recorded above stay on the object's own set. If the override asks for the
                // default, the type default is looked up again; groups, phases and the model get
                // null and so 0. For a type no branch lists, the override itself is kept.
                if (overrideParkingStandardsData != null)
                {
                    myParkingStandardsData = overrideParkingStandardsData;

                    if (overrideParkingStandardsData.isParkingUseDefault == true)
                    {
                        if (anObject.GetType() == typeof(NodeData))
                        {
                            myParkingStandardsData = myDefaults.DefaultMovementNode.GetParkingStandardsData(isVehicle);
                        }

                        if (anObject.GetType() == typeof(RouteData))
                        {
                            myParkingStandardsData = myDefaults.DefaultMovementRoute.GetParkingStandardsData(isVehicle);
                        }

                        if (anObject.GetType() == typeof(BlockData))
                        {
                            BlockData myBlockData = (BlockData)anObject;
                            // Same default lookups as inside the branches. They are repeated here
                            // because the override's flag is only checked at this point.
                            myParkingStandardsData = myDefaults.DefaultMovementBlock[myBlockData.Type.GetHashCode()].GetParkingStandardsData(isVehicle);
                        }

                        if (anObject.GetType() == typeof(CityItemData))
                        {
                            myParkingStandardsData = myDefaults.DefaultMovementCityItem.GetParkingStandardsData(isVehicle);
                        }

                        if (anObject.GetType() == typeof(FloorData))
                        {
                            FloorData myFloorData = (FloorData)anObject;
                            if (myFloorData.isCustomLandUse == true)
                            {
                                myParkingStandardsData = CustomLandUsesLibraryData.Instance.GetLandUseFromID(myFloorData.CustomLandUseID).DefaultFloorData.Movement.GetParkingStandardsData(isVehicle);
                            }
                            else
                            {
                                myParkingStandardsData = myDefaults.DefaultMovementFloorData[myFloorData.Use.GetHashCode()].GetParkingStandardsData(isVehicle);
                            }
                        }

                        // Groups, phases and the model have no default set, so an override asking
                        // for the default gives 0 for them.
                        if (anObject.GetType() == typeof(GroupData))
                        {
                            myParkingStandardsData = null;
                        }

                        if (anObject.GetType() == typeof(PhaseData))
                        {
                            myParkingStandardsData = null;
                        }

                        if (anObject.GetType() == typeof(MainDataStructure))
                        {
                            myParkingStandardsData = null;
                        }
                    }
                }

                // Null comes from use-default on a group, phase or model, or from a type that
                // matched no branch without an override. Either way the requirement is 0.
                if (myParkingStandardsData != null)
                {
                    return myParkingStandardsData.GetParking(Population, GFA, Units);
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Adds up each term that is switched on, in the same way as GetTrips. For example,
            /// fixed on with 5 and per-unit on with 1.5 spaces per 1 unit for 40 units gives 5 +
            /// 1.5 * 40 / 1 = 65. A divisor of 0 or less drops its term silently.
            /// </summary>
            public double GetParking(double Population, double GFA, double Units)
            {
                double myNumber = 0.0;

                if (isParkingFixed == true)
                {
                    myNumber += ParkingFixed;
                }

                if (isParkingPerPerson == true)
                {
                    if (ParkingPerPersonPersons > 0.0)
                    {
                        myNumber += ParkingPerPerson * Population / ParkingPerPersonPersons;
                    }
                }

                if (isParkingPerArea == true)
                {
                    if (ParkingPerAreaArea > 0.0)
                    {
                        myNumber += ParkingPerArea * GFA / ParkingPerAreaArea;
                    }
                }

                if (isParkingPerUnits == true)
                {
                    if (ParkingPerUnitUnit > 0.0)
                    {
                        myNumber += ParkingPerUnit * Units / ParkingPerUnitUnit;
                    }
                }

                return myNumber;
            }
        }

        /// <summary>
        /// Copied by Copy, but not written by Save, read by Load or reset by ClearAll.
        /// </summary>
        public bool isExpanded;

        /// <summary>
        /// Static, so one lock object is shared by every MovementData. The parallel route and block
        /// loops take it around each addition into the model, group and phase totals, which several
        /// iterations can target at the same time.
        /// </summary>
        private static readonly object tripTotalsLock = new object();

        /// <summary>
        /// Chosen by GetParkingStandardsData: true gives VehicleParking, false gives CycleParking.
        /// </summary>
        public ParkingStandardsData VehicleParking;
        public ParkingStandardsData CycleParking;

        /// <summary>
        /// When isIncludeTakenIntoAccount is true, the recompute methods read these flags to decide
        /// whether this object's figures roll up into its parents. The trip flag gates only some
        /// additions; nodes and routes reach the model total regardless of it.
        /// </summary>
        public bool isIncludeTripGeneration = true;
        public bool isIncludeVehicleParking = true;
        public bool isIncludeCycleParking = true;

        /// <summary>
        /// One rate set per period, selected by GetTripGenerationData. Each set also carries its
        /// own statsTotalTripNumber for that period.
        /// </summary>
        public TripGenerationData TripGenerationDaily;
        public TripGenerationData TripGenerationAMin;
        public TripGenerationData TripGenerationAMout;
        public TripGenerationData TripGenerationPMin;
        public TripGenerationData TripGenerationPMout;

        /// <summary>
        /// Creates all seven sub-objects through ClearAll, so none of them is null after
        /// construction. Copy and Load depend on that.
        /// </summary>
        public MovementData()
        {
            ClearAll();
        }

        /// <summary>
        /// Replaces each sub-object with a fresh instance instead of resetting its fields. A
        /// reference to an old sub-object held elsewhere therefore no longer reaches this
        /// MovementData. isExpanded keeps its value.
        /// </summary>
        public void ClearAll()
        {
            isIncludeTripGeneration = isIncludeCycleParking = isIncludeVehicleParking = true;

            VehicleParking = new ParkingStandardsData();
            CycleParking = new ParkingStandardsData();

            TripGenerationDaily = new TripGenerationData();
            TripGenerationAMin = new TripGenerationData();
            TripGenerationAMout = new TripGenerationData();
            TripGenerationPMin = new TripGenerationData();
            TripGenerationPMout = new TripGenerationData();
        }

        /// <summary>
        /// Copies field by field into the target's existing sub-objects, so the two MovementData
        /// never share a sub-object and later edits to one do not reach the other. Stats totals are
        /// not copied. The target must already have its sub-objects, as the constructor guarantees.
        /// </summary>
        public static void Copy(MovementData fromMovementData, MovementData toMovementData)
        {            
            toMovementData.isExpanded = fromMovementData.isExpanded;            

            toMovementData.isIncludeTripGeneration = fromMovementData.isIncludeTripGeneration;
            toMovementData.isIncludeVehicleParking = fromMovementData.isIncludeVehicleParking;
            toMovementData.isIncludeCycleParking = fromMovementData.isIncludeCycleParking;
            
            ParkingStandardsData.Copy(fromMovementData.VehicleParking, toMovementData.VehicleParking);
            ParkingStandardsData.Copy(fromMovementData.CycleParking, toMovementData.CycleParking);

            TripGenerationData.Copy(fromMovementData.TripGenerationDaily, toMovementData.TripGenerationDaily);
            TripGenerationData.Copy(fromMovementData.TripGenerationAMin, toMovementData.TripGenerationAMin);
            TripGenerationData.Copy(fromMovementData.TripGenerationAMout, toMovementData.TripGenerationAMout);
            TripGenerationData.Copy(fromMovementData.TripGenerationPMin, toMovementData.TripGenerationPMin);
            TripGenerationData.Copy(fromMovementData.TripGenerationPMout, toMovementData.TripGenerationPMout);
        }

        #region Save/Load

        /// <summary>
        /// Empty prefix, so the include flags carry their bare names and the nested sets carry only
        /// their own names as prefixes.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            Save(writer, "");
        }

        /// <summary>
        /// Nested sets extend the prefix. For example, with prefix "Movement" the vehicle fixed
        /// rate is written as "MovementVehicleParkingParkingFixed". Load must be given the same
        /// prefix to find the attributes again.
        /// </summary>
        public void Save(XmlTextWriter writer, string Prefix)
        {
            writer.WriteAttributeString(Prefix + "isIncludeTripGeneration", isIncludeTripGeneration.ToString());
            writer.WriteAttributeString(Prefix + "isIncludeVehicleParking", isIncludeVehicleParking.ToString());
            writer.WriteAttributeString(Prefix + "isIncludeCycleParking", isIncludeCycleParking.ToString());

            VehicleParking.Save(writer, Prefix + "VehicleParking");
            CycleParking.Save(writer, Prefix + "CycleParking");

            TripGenerationDaily.Save(writer, Prefix + "TripGenerationDaily");
            TripGenerationAMin.Save(writer, Prefix + "TripGenerationAMin");
            TripGenerationAMout.Save(writer, Prefix + "TripGenerationAMout");
            TripGenerationPMin.Save(writer, Prefix + "TripGenerationPMin");
            TripGenerationPMout.Save(writer, Prefix + "TripGenerationPMout");
        }

        public void Load(XmlReader reader)
        {
            Load(reader, "");
        }

        public void Load(XmlReader reader, string Prefix)
        {
            // The three include flags share one try block, so a missing flag stops the ones after
            // it. The nested sets are loaded afterwards whatever happens here.
            try
            {
                isIncludeTripGeneration = bool.Parse(reader[Prefix + "isIncludeTripGeneration"]);
                isIncludeVehicleParking = bool.Parse(reader[Prefix + "isIncludeVehicleParking"]);
                isIncludeCycleParking = bool.Parse(reader[Prefix + "isIncludeCycleParking"]);
            }
            catch
            {

            }

            // Each nested Load has its own try block, so a missing set does not stop the other
            // sets from loading.
            VehicleParking.Load(reader, Prefix + "VehicleParking");
            CycleParking.Load(reader, Prefix + "CycleParking");

            TripGenerationDaily.Load(reader, Prefix + "TripGenerationDaily");
            TripGenerationAMin.Load(reader, Prefix + "TripGenerationAMin");
            TripGenerationAMout.Load(reader, Prefix + "TripGenerationAMout");
            TripGenerationPMin.Load(reader, Prefix + "TripGenerationPMin");
            TripGenerationPMout.Load(reader, Prefix + "TripGenerationPMout");
        }
        #endregion

        #region Calculations

        /// <summary>
        /// Overwrites, rather than adds to, all five period totals with the figures computed for
        /// anObject. anObject is the object whose measures are read and need not own this
        /// MovementData. City items are an example: their totals are stored on their block data.
        /// </summary>
        public void SetTotalTripNumber(object anObject, MainDataStructure mainData)
        {
            // The flag triples are (daily), then (AM, in), (AM, out), (PM, in) and (PM, out). When
            // isDaily is true the other two flags are ignored.
            TripGenerationDaily.statsTotalTripNumber = TripGenerationData.GetNumberOfTrips(anObject, mainData, true, false, false);
            TripGenerationAMin.statsTotalTripNumber = TripGenerationData.GetNumberOfTrips(anObject, mainData, false, true, true);
            TripGenerationAMout.statsTotalTripNumber = TripGenerationData.GetNumberOfTrips(anObject, mainData, false, true, false);
            TripGenerationPMin.statsTotalTripNumber = TripGenerationData.GetNumberOfTrips(anObject, mainData, false, false, true);
            TripGenerationPMout.statsTotalTripNumber = TripGenerationData.GetNumberOfTrips(anObject, mainData, false, false, false);
        }

        /// <summary>
        /// Adds all five period totals regardless of include flags. Callers decide whether the
        /// addition is allowed. Locked, since routes and blocks add into shared totals in parallel.
        /// </summary>
        public void AddTripNumber(MovementData AdditionalMovementData)
        {
            // Locking the target instance stops two threads adding into the same totals from
            // losing an update. The callers in the parallel loops also hold tripTotalsLock outside
            // this lock.
            lock (this)
            {
                TripGenerationDaily.statsTotalTripNumber += AdditionalMovementData.TripGenerationDaily.statsTotalTripNumber;
                TripGenerationAMin.statsTotalTripNumber += AdditionalMovementData.TripGenerationAMin.statsTotalTripNumber;
                TripGenerationAMout.statsTotalTripNumber += AdditionalMovementData.TripGenerationAMout.statsTotalTripNumber;
                TripGenerationPMin.statsTotalTripNumber += AdditionalMovementData.TripGenerationPMin.statsTotalTripNumber;
                TripGenerationPMout.statsTotalTripNumber += AdditionalMovementData.TripGenerationPMout.statsTotalTripNumber;
            }
        }

        /// <summary>
        /// isDaily takes precedence: when it is true, isAM and isIn are ignored. Otherwise isAM
        /// picks AM or PM and isIn picks in or out.
        /// </summary>
        public TripGenerationData GetTripGenerationData(bool isDaily, bool isAM, bool isIn)
        {
            if (isDaily == true)
            {
                return TripGenerationDaily;
            }
            else
            {
                if (isAM == true)
                {
                    if (isIn == true)
                    {
                        return TripGenerationAMin;
                    }
                    else
                    {
                        return TripGenerationAMout;
                    }
                }
                else
                {
                    if (isIn == true)
                    {
                        return TripGenerationPMin;
                    }
                    else
                    {
                        return TripGenerationPMout;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the trip generation statistics of all objects.
        /// </summary>
        /// <param name="isIncludeTakenIntoAccount">Only update if already taken into account</param>
        public static void RecomputeTripGeneration(MainDataStructure mainData, bool isIncludeTakenIntoAccount)
        {
            // Zeroes the model's five totals first, because everything below adds into them.
            mainData.Movement.TripGenerationAMin.statsTotalTripNumber = mainData.Movement.TripGenerationAMout.statsTotalTripNumber = mainData.Movement.TripGenerationDaily.statsTotalTripNumber = mainData.Movement.TripGenerationPMin.statsTotalTripNumber = mainData.Movement.TripGenerationPMout.statsTotalTripNumber = 0;

            // With isIncludeTakenIntoAccount false, the include flags are ignored and everything
            // counts. With it true, only objects whose isIncludeTripGeneration is on contribute.
            // The model's own direct figure overwrites the zeros just written. If it is skipped,
            // the model total starts from 0.
            if (isIncludeTakenIntoAccount == false || mainData.Movement.isIncludeTripGeneration == true)
            {
                mainData.Movement.SetTotalTripNumber(mainData, mainData);
            }

            // Groups and phases get their direct figures and are added to the model before any
            // node, route, block or city item adds into them below. The model therefore receives
            // each group's and phase's value as it stands at this point.
            for (int i = 0; i < mainData.Groups.Count; i++)
            {
                mainData.Groups[i].Movement.SetTotalTripNumber(mainData.Groups[i], mainData);

                if (isIncludeTakenIntoAccount == false || mainData.Groups[i].Movement.isIncludeTripGeneration == true)
                {
                    mainData.Movement.AddTripNumber(mainData.Groups[i].Movement);
                }
            }

            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                mainData.Phases[i].Movement.SetTotalTripNumber(mainData.Phases[i], mainData);

                if (isIncludeTakenIntoAccount == false || mainData.Phases[i].Movement.isIncludeTripGeneration == true)
                {
                    mainData.Movement.AddTripNumber(mainData.Phases[i].Movement);
                }
            }

            for (int i = 0; i < mainData.Nodes.Count; i++)
            {
                mainData.Nodes[i].Movement.SetTotalTripNumber(mainData.Nodes[i], mainData);
                // A node's total is added to the model whatever its include flag. The flag only
                // gates the additions to its group and phase.
                mainData.Movement.AddTripNumber(mainData.Nodes[i].Movement);

                if (isIncludeTakenIntoAccount == false || mainData.Nodes[i].Movement.isIncludeTripGeneration == true)
                {
                    // A GroupID or PhaseID that matches no group or phase gives null, and that
                    // addition is skipped.
                    GroupData myGroup = mainData.Groups.GetGroupFromID(mainData.Nodes[i].GroupID);
                    PhaseData myPhase = mainData.Phases.GetPhaseFromID(mainData.Nodes[i].PhaseID);

                    if (myGroup != null)
                    {
                        myGroup.Movement.AddTripNumber(mainData.Nodes[i].Movement);
                    }

                    if (myPhase != null)
                    {
                        myPhase.Movement.AddTripNumber(mainData.Nodes[i].Movement);
                    }
                }
            }

            // Routes run in parallel. Each iteration writes only its own route's totals, and the
            // additions into shared model, group and phase totals are serialized by
            // tripTotalsLock.
            Parallel.ForEach(mainData.Routes.Cast<RouteData>(), (route) =>
            {
                route.Movement.SetTotalTripNumber(route, mainData);
                // As with nodes, a route always adds to the model. The flag gates only the group
                // and phase additions.
                lock (tripTotalsLock) mainData.Movement.AddTripNumber(route.Movement);

                if (isIncludeTakenIntoAccount == false || route.Movement.isIncludeTripGeneration == true)
                {
                    GroupData myGroup = mainData.Groups.GetGroupFromID(route.GroupID);
                    PhaseData myPhase = mainData.Phases.GetPhaseFromID(route.PhaseID);

                    if (myGroup != null)
                    {
                        lock (tripTotalsLock) myGroup.Movement.AddTripNumber(route.Movement);
                    }

                    if (myPhase != null)
                    {
                        lock (tripTotalsLock) myPhase.Movement.AddTripNumber(route.Movement);
                    }
                }
            });

            // Blocks also run in parallel. Each block first gets its own direct figure, then its
            // floors' figures are added onto it, and only the finished total rolls up to the
            // model, group and phase.
            Parallel.ForEach(mainData.Blocks.Cast<BlockData>(), (block) =>
            {
                block.Movement.SetTotalTripNumber(block, mainData);

                if (block.Type == BlockData.BlockTypes.Building || block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    // Floor indices run from minus the basement count up to the top floor. For
                    // example, 2 basements and 5 floors give j from -2 to 4, seven floors in all.
                    for (int j = 0 - block.NumberOfBasements; j <= block.NumberOfFloors - 1; j++)
                    {
                        FloorData myFloorData = block.GetIndexedFloorData(j);

                        // Perimeter mixed-use floors and floors with at most one subdivision count
                        // as a whole. Otherwise each subdivision's data is counted in place of the
                        // floor.
                        if (block.Type == BlockData.BlockTypes.PerimeterMixedUse || myFloorData.Subdivs.Count <= 1)
                        {
                            // Floors with no land use are skipped, and their totals keep whatever
                            // they held before.
                            if (myFloorData.isLandUseNone == false)
                            {
                                myFloorData.Movement.SetTotalTripNumber(myFloorData, mainData);

                                if (isIncludeTakenIntoAccount == false || myFloorData.Movement.isIncludeTripGeneration == true)
                                {
                                    // Additions into the block's own totals are not made under
                                    // tripTotalsLock. AddTripNumber still locks the block
                                    // instance.
                                    block.Movement.AddTripNumber(myFloorData.Movement);
                                }
                            }
                        }
                        else
                        {
                            for (int k = 0; k <= myFloorData.Subdivs.Count - 1; k++)
                            {
                                if (myFloorData.Subdivs[k].Data.isLandUseNone == false)
                                {
                                    myFloorData.Subdivs[k].Data.Movement.SetTotalTripNumber(myFloorData.Subdivs[k].Data, mainData);

                                    if (isIncludeTakenIntoAccount == false || myFloorData.Subdivs[k].Data.Movement.isIncludeTripGeneration == true)
                                    {
                                        block.Movement.AddTripNumber(myFloorData.Subdivs[k].Data.Movement);
                                    }
                                }
                            }
                        }
                    }
                }

                // Mixed blocks count their MixedUseFloorData entries instead of indexed floors.
                if (block.Type == BlockData.BlockTypes.Mixed)
                {
                    for (int j = 0; j <= block.MixedUseFloorData.Count - 1; j++)
                    {
                        if (block.MixedUseFloorData[j].isLandUseNone == false)
                        {
                            block.MixedUseFloorData[j].Movement.SetTotalTripNumber(block.MixedUseFloorData[j], mainData);

                            if (isIncludeTakenIntoAccount == false || block.MixedUseFloorData[j].Movement.isIncludeTripGeneration == true)
                            {
                                block.Movement.AddTripNumber(block.MixedUseFloorData[j].Movement);
                            }
                        }
                    }
                }

                // Unlike nodes and routes, a block reaches the model total only when the include
                // check passes.
                if (isIncludeTakenIntoAccount == false || block.Movement.isIncludeTripGeneration == true)
                {
                    lock (tripTotalsLock) mainData.Movement.AddTripNumber(block.Movement);

                    GroupData myGroup = mainData.Groups.GetGroupFromID(block.GroupID);
                    PhaseData myPhase = mainData.Phases.GetPhaseFromID(block.PhaseID);

                    if (myGroup != null)
                    {
                        lock (tripTotalsLock) myGroup.Movement.AddTripNumber(block.Movement);
                    }

                    if (myPhase != null)
                    {
                        lock (tripTotalsLock) myPhase.Movement.AddTripNumber(block.Movement);
                    }
                }
            });

            // City items run sequentially. The item itself is passed as the measured object, while
            // the totals are stored on its block data.
            for (int i = 0; i < mainData.CityItems.Count; i++)
            {
                mainData.CityItems[i].CityItemBlockData.Movement.SetTotalTripNumber(mainData.CityItems[i], mainData);

                for (int j = 0; j <= mainData.CityItems[i].CityItemBlockData.MixedUseFloorData.Count - 1; j++)
                {
                    if (mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].isLandUseNone == false)
                    {
                        // Each mixed-use entry with a land use gets its own figure, which is added
                        // onto the city item's block total if its include check passes.
                        mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Movement.SetTotalTripNumber(mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j], mainData);

                        if (isIncludeTakenIntoAccount == false || mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Movement.isIncludeTripGeneration == true)
                        {
                            mainData.CityItems[i].CityItemBlockData.Movement.AddTripNumber(mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Movement);
                        }
                    }
                }

                // The finished city item total then rolls up to the model, group and phase under
                // the item's own include flag, as for blocks.
                if (isIncludeTakenIntoAccount == false || mainData.CityItems[i].CityItemBlockData.Movement.isIncludeTripGeneration == true)
                {
                    mainData.Movement.AddTripNumber(mainData.CityItems[i].CityItemBlockData.Movement);

                    GroupData myGroup = mainData.Groups.GetGroupFromID(mainData.CityItems[i].GroupID);
                    PhaseData myPhase = mainData.Phases.GetPhaseFromID(mainData.CityItems[i].PhaseID);

                    if (myGroup != null)
                    {
                        myGroup.Movement.AddTripNumber(mainData.CityItems[i].CityItemBlockData.Movement);
                    }

                    if (myPhase != null)
                    {
                        myPhase.Movement.AddTripNumber(mainData.CityItems[i].CityItemBlockData.Movement);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites both required counts with the figures computed for anObject. As a side
        /// effect, GetNumberOfParking also records provided spaces on anObject's own vehicle and
        /// cycle sets.
        /// </summary>
        public void SetTotalParkingNumber(object anObject, MainDataStructure mainData)
        {
            VehicleParking.statsParkingRequired = ParkingStandardsData.GetNumberOfParking(anObject, mainData, true);
            CycleParking.statsParkingRequired = ParkingStandardsData.GetNumberOfParking(anObject, mainData, false);
        }

        /// <summary>
        /// Adds only the required counts, not the spaces. The added object's own include flag is
        /// checked separately for vehicles and cycles. With isIncludeTakenIntoAccount false, both
        /// counts always add. No lock is taken, and the parking recompute below is sequential.
        /// </summary>
        public void AddParkingNumber(MovementData AdditionalMovementData, bool isIncludeTakenIntoAccount)
        {
            if (isIncludeTakenIntoAccount == false || AdditionalMovementData.isIncludeVehicleParking == true)
            {
                VehicleParking.statsParkingRequired += AdditionalMovementData.VehicleParking.statsParkingRequired;
            }
            if (isIncludeTakenIntoAccount == false || AdditionalMovementData.isIncludeCycleParking == true)
            {
                CycleParking.statsParkingRequired += AdditionalMovementData.CycleParking.statsParkingRequired;
            }
        }

        public ParkingStandardsData GetParkingStandardsData(bool isVehicle)
        {
            if (isVehicle == true)
            {
                return VehicleParking;
            }
            else
            {
                return CycleParking;
            }
        }

        /// <summary>
        /// Recomputes the parking statistics of all objects.
        /// </summary>
        /// <param name="isIncludeTakenIntoAccount">Only update if already taken into account</param>
        public static void RecomputeParking(MainDataStructure mainData, bool isIncludeTakenIntoAccount)
        {
            // Zeroes the model's required and provided counts. The direct computation on the next
            // line sets required again and records provided again.
            mainData.Movement.VehicleParking.statsParkingRequired = mainData.Movement.CycleParking.statsParkingRequired = mainData.Movement.CycleParking.statsParkingSpaces = mainData.Movement.VehicleParking.statsParkingSpaces = 0;

            // Unlike the trip recompute, the model's direct figure is always set. Include flags
            // act only through AddParkingNumber.
            mainData.Movement.SetTotalParkingNumber(mainData, mainData);

            // Groups and phases are set and added to the model before nodes, routes, blocks and
            // city items add into them, in the same order as the trip recompute.
            for (int i = 0; i < mainData.Groups.Count; i++)
            {
                mainData.Groups[i].Movement.SetTotalParkingNumber(mainData.Groups[i], mainData);
                mainData.Movement.AddParkingNumber(mainData.Groups[i].Movement, isIncludeTakenIntoAccount);
            }

            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                mainData.Phases[i].Movement.SetTotalParkingNumber(mainData.Phases[i], mainData);
                mainData.Movement.AddParkingNumber(mainData.Phases[i].Movement, isIncludeTakenIntoAccount);
            }

            for (int i = 0; i < mainData.Nodes.Count; i++)
            {
                // Nodes and routes each add to the model, their group and their phase, with the
                // same include check applied to all three.
                mainData.Nodes[i].Movement.SetTotalParkingNumber(mainData.Nodes[i], mainData);
                mainData.Movement.AddParkingNumber(mainData.Nodes[i].Movement, isIncludeTakenIntoAccount);
                GroupData myGroup = mainData.Groups.GetGroupFromID(mainData.Nodes[i].GroupID);
                PhaseData myPhase = mainData.Phases.GetPhaseFromID(mainData.Nodes[i].PhaseID);

                if (myGroup != null)
                {
                    myGroup.Movement.AddParkingNumber(mainData.Nodes[i].Movement, isIncludeTakenIntoAccount);
                }

                if (myPhase != null)
                {
                    myPhase.Movement.AddParkingNumber(mainData.Nodes[i].Movement, isIncludeTakenIntoAccount);
                }
            }

            for (int i = 0; i < mainData.Routes.Count; i++)
            {
                mainData.Routes[i].Movement.SetTotalParkingNumber(mainData.Routes[i], mainData);
                mainData.Movement.AddParkingNumber(mainData.Routes[i].Movement, isIncludeTakenIntoAccount);
                GroupData myGroup = mainData.Groups.GetGroupFromID(mainData.Routes[i].GroupID);
                PhaseData myPhase = mainData.Phases.GetPhaseFromID(mainData.Routes[i].PhaseID);

                if (myGroup != null)
                {
                    myGroup.Movement.AddParkingNumber(mainData.Routes[i].Movement, isIncludeTakenIntoAccount);            
                }

                if (myPhase != null)
                {
                    myPhase.Movement.AddParkingNumber(mainData.Routes[i].Movement, isIncludeTakenIntoAccount);
                }
            }

            for (int i = 0; i < mainData.Blocks.Count; i++)
            {
                // The block's direct figure is set first, and its floor entries are added onto it
                // below.
                mainData.Blocks[i].Movement.SetTotalParkingNumber(mainData.Blocks[i], mainData);

                if (mainData.Blocks[i].Type == BlockData.BlockTypes.Building || mainData.Blocks[i].Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    // Each floor or subdivision's totals are rebuilt from its mixedUseFloors list.
                    // They are zeroed first, then given the provided spaces of every entry with a
                    // land use and the required counts that pass the include check. The floor's
                    // own rates are not computed here.
                    foreach (FloorData myFloorData in mainData.Blocks[i].GetAllFloorsAndSubdivisions())
                    {
                        myFloorData.Movement.VehicleParking.statsParkingSpaces = myFloorData.Movement.VehicleParking.statsParkingRequired = myFloorData.Movement.CycleParking.statsParkingSpaces = myFloorData.Movement.CycleParking.statsParkingRequired = 0;
                        foreach (FloorData myMixedUseFloorData in myFloorData.mixedUseFloors)
                        {
                            if (myMixedUseFloorData.isLandUseNone == false)
                            {
                                myMixedUseFloorData.Movement.SetTotalParkingNumber(myMixedUseFloorData, mainData);
                                // Entries add into the block directly, not through the floor, so
                                // the floor totals built here are never themselves added to the
                                // block.
                                mainData.Blocks[i].Movement.AddParkingNumber(myMixedUseFloorData.Movement, isIncludeTakenIntoAccount);

                                // Provided spaces are summed onto the floor without any include
                                // check.
                                myFloorData.Movement.VehicleParking.statsParkingSpaces += myMixedUseFloorData.Movement.VehicleParking.statsParkingSpaces;
                                myFloorData.Movement.CycleParking.statsParkingSpaces += myMixedUseFloorData.Movement.CycleParking.statsParkingSpaces;

                                myFloorData.Movement.AddParkingNumber(myMixedUseFloorData.Movement, isIncludeTakenIntoAccount);
                            }
                        }
                    }
                }
                else if (mainData.Blocks[i].Type == BlockData.BlockTypes.Mixed)
                {
                    // Mixed blocks add their MixedUseFloorData entries straight onto the block.
                    for (int j = 0; j <= mainData.Blocks[i].MixedUseFloorData.Count - 1; j++)
                    {
                        if (mainData.Blocks[i].MixedUseFloorData[j].isLandUseNone == false)
                        {
                            mainData.Blocks[i].MixedUseFloorData[j].Movement.SetTotalParkingNumber(mainData.Blocks[i].MixedUseFloorData[j], mainData);
                            mainData.Blocks[i].Movement.AddParkingNumber(mainData.Blocks[i].MixedUseFloorData[j].Movement, isIncludeTakenIntoAccount);
                        }
                    }
                }

                // The block, now including its floor entries, is added to the model, group and
                // phase, each subject to the block's include flags.
                mainData.Movement.AddParkingNumber(mainData.Blocks[i].Movement, isIncludeTakenIntoAccount);

                GroupData myGroup = mainData.Groups.GetGroupFromID(mainData.Blocks[i].GroupID);
                PhaseData myPhase = mainData.Phases.GetPhaseFromID(mainData.Blocks[i].PhaseID);

                if (myGroup != null)
                {
                    myGroup.Movement.AddParkingNumber(mainData.Blocks[i].Movement, isIncludeTakenIntoAccount);
                }

                if (myPhase != null)
                {
                    myPhase.Movement.AddParkingNumber(mainData.Blocks[i].Movement, isIncludeTakenIntoAccount);
                }
            }

            for (int i = 0; i < mainData.CityItems.Count; i++)
            {
                // City items follow the block pattern. The item is measured, its totals are kept
                // on its block data, and its MixedUseFloorData entries are added before it rolls
                // up.
                mainData.CityItems[i].CityItemBlockData.Movement.SetTotalParkingNumber(mainData.CityItems[i], mainData);

                for (int j = 0; j <= mainData.CityItems[i].CityItemBlockData.MixedUseFloorData.Count - 1; j++)
                {
                    if (mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].isLandUseNone == false)
                    {
                        mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Movement.SetTotalParkingNumber(mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j], mainData);
                        mainData.CityItems[i].CityItemBlockData.Movement.AddParkingNumber(mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Movement, isIncludeTakenIntoAccount);
                    }
                }

                // The city item total rolls up to the model, then to its group and phase if they
                // exist. The include flags are checked per parking kind inside AddParkingNumber.
                mainData.Movement.AddParkingNumber(mainData.CityItems[i].CityItemBlockData.Movement, isIncludeTakenIntoAccount);

                GroupData myGroup = mainData.Groups.GetGroupFromID(mainData.CityItems[i].GroupID);
                PhaseData myPhase = mainData.Phases.GetPhaseFromID(mainData.CityItems[i].PhaseID);

                if (myGroup != null)
                {
                    myGroup.Movement.AddParkingNumber(mainData.CityItems[i].CityItemBlockData.Movement, isIncludeTakenIntoAccount);
                }

                if (myPhase != null)
                {
                    myPhase.Movement.AddParkingNumber(mainData.CityItems[i].CityItemBlockData.Movement, isIncludeTakenIntoAccount);
                }
            }
        }
        #endregion
    }
}
