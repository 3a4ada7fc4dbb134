/*
 * Computes per-object totals of a planning model (areas, units, population, resource use, CO2,
 * half-hour occupancy, custom and plugin variables) and rolls them up from floors to blocks, then
 * to groups and phases, then to the main model. CalculateAllStatsVariables fixes the order:
 * movement, basic stats, trigger dates, default cost items, appraisal values, then plugin stats.
 * Appraisal values are computed in two passes over the same object tree, split by
 * isConstructionSaleRental. IRR and residual solving revalue the whole model for each trial,
 * passing the model and the trial value through static fields, so those searches share state.
 * GetVariableForBlockShading reads one instance's totals back out.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharpDX;
using System.Linq;
using TorraVia.Utils;
using TorraVia.PluginManager;
using TorraVia.PluginManager.Interfaces.DataStructures;
using TorraVia.DataStructures.Appraisal;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Settings;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.GeneralObjects;
using TorraVia.DataStructures.Liveability;
using TorraVia.DataStructures.Custom;

namespace TorraVia.DataStructures
{
    /// <summary>
    /// Each object with a Stats member holds one instance: the main model, groups, phases, blocks,
    /// city item block data, floors, routes, nodes and general objects. A parent gains its
    /// children's values through Add, or through the narrower AddCustomOnly and AddPluginStatsOnly.
    /// </summary>
    public class StatsData
    {
        /// <summary>
        /// Blocks set this to BlockArea. Floors set it to their GFA or to a share of BlockArea.
        /// City items set it to BlockArea or 0, depending on isIncludeCityItemsInFootprintTotals.
        /// Groups and phases also add each route's AreaTotal.
        /// </summary>
        public double statsFootPrint;
        /// <summary>
        /// Only Building, PerimeterMixedUse and PerimeterTerraced blocks take FloorArea directly.
        /// Mixed blocks and city items sum their mixed floor areas into it. Other block types keep
        /// zero.
        /// </summary>
        public double statsFloorArea;
        /// <summary>
        /// For blocks and city items, GetGFA fills this field and writes the NFA, Retail, Res and
        /// B1 splits below through its out parameters. Floors fill them from their own GFA and
        /// NetFloorArea, according to their use flags.
        /// </summary>
        public double statsGFA;
        public double statsNFA;
        public double statsRetailGFA;
        public double statsRetailNFA;
        public double statsResGFA;
        public double statsResNFA;
        public double statsB1GFA;
        public double statsB1NFA;
        /// <summary>
        /// The Res variants of units and population come from the same getter calls as the totals,
        /// through out parameters.
        /// </summary>
        public double statsNumberOfUnits;
        public double statsNumberOfResUnits;
        public double statsPopulation;
        public double statsResPopulation;
        public double statsParkingSpaces;
        public double statsEntrances;
        public double statsHabRooms;
        /// <summary>
        /// Route lengths are added only to group and phase instances, in the route loop. The
        /// vehicle length counts only routes with isVehicleRoute set.
        /// </summary>
        public double statsRouteLength;
        public double statsVehicleRouteLength;
        /// <summary>
        /// A fraction-weighted sum of refuse by use, worked out in the block loop and the floor
        /// method. It feeds the recycled and unrecycled terms of GetCO2Emissions.
        /// </summary>
        public double statsRecycledRefuse;
        /// <summary>
        /// Envelope and volume are computed from scratch for each block in the block loop. Other
        /// objects gain them only through Add.
        /// </summary>
        public double statsEnvelope;
        public double statsVolume;
        /// <summary>
        /// Held in radians and bounded by Angles.BoundAngleRadians. Unlike the other numbers,
        /// ResetStats does not zero it and Add does not sum it.
        /// </summary>
        public double statsOrientation;
        /// <summary>
        /// Counts the trees drawn on non-Building blocks, the trees on routes, and one tree for
        /// each entry in mainData.Trees.
        /// </summary>
        public double statsNumberOfTrees;
        /// <summary>
        /// The road-space areas are taken from each route's own stat fields and added onto its
        /// group and phase.
        /// </summary>
        public double statAreaPavement;
        public double statAreaCarriageway;
        public double statAreaReservation;
        public double statAreaShared;
        public double statAreaCycleLane;
        public double statAreaParking;
        public double statAreaBusLane;
        /// <summary>
        /// ResetStats replaces this with a new object. Add merges into it in place, so the object
        /// it refers to gains the added values.
        /// </summary>
        public Blocks.ResourceUseData statsResourceUseData;
        /// <summary>
        /// Add sums statsCO2Emissions along with everything else. Phases, groups and the main model
        /// then overwrite the sum with GetCO2Emissions applied to their own totals.
        /// </summary>
        public double statsEmbodiedCO2;
        public double statsCO2Emissions;
        /// <summary>
        /// One flag per half-hour slot of the day, N_OCCUPANCY_FLAG_POINTS long. A parent takes the
        /// OR of its children's flags.
        /// </summary>
        public bool[] statsOccupancyFlag;

        /// <summary>
        /// 48 slots of 24 / 48 = 0.5 hours each. GetOccupancyFlagArray samples each slot at its
        /// midpoint, so slot 0 is tested at 0.25 h and slot 47 at 23.75 h.
        /// </summary>
        private const int N_OCCUPANCY_FLAG_POINTS = 48;
        /// <summary>
        /// Upper end of the discount-rate bracket searched by ComputeIRR; the lower end is 0.
        /// </summary>
        private const double MAX_IRR = 1e9;

        /// <summary>
        /// A positional list. AddPluginStatsOnly combines entry i of two instances, so both entries
        /// must come from the same plugin. That holds while every instance is built against the
        /// same plugin list in the same order.
        /// </summary>
        public List<IStatsDataStructure> PluginStats;

        /// <summary>
        /// Both lists are indexed like CustomData.Instance.UserCustomVariables: slot j holds the
        /// value for descriptor j. ResetCustomStats pads them up to that count.
        /// </summary>
        public List<double> statsCustomVariableDoubles = new List<double>();
        public List<string> statsCustomVariableString = new List<string>();

        /// <summary>
        /// Order matters here: the occupancy array and PluginStats must exist before ResetStats
        /// runs, because it walks both and sizes the custom lists.
        /// </summary>
        public StatsData()
        {
            statsOccupancyFlag = new bool[N_OCCUPANCY_FLAG_POINTS];
            PluginStats = new List<IStatsDataStructure>();

            // Each supported plugin type is asked for a fresh stats structure. GetSupportedTypes
            // is read again on every pass of the loop.
            for (int i = 0; i < PluginManagerInstance.Instance.Manager.GetSupportedTypes().Count; i++)
            {
                IStatsDataStructure aStatsDataStructure =
                    PluginManagerInstance.Instance.Manager.GetInstance(PluginManagerInstance.Instance.Manager.GetSupportedTypes()[i]).GetNewStatsDataStructure();
                // Plugins that return null are skipped. PluginStats can then be shorter than the
                // supported-type list, and the positions after a skipped plugin shift.
                if (aStatsDataStructure != null)
                {
                    PluginStats.Add(aStatsDataStructure);
                }
            }

            // ResetStats also pads the custom variable lists to the current descriptor count, so a
            // new instance can go straight to SetCustomStats.
            ResetStats();
        }

        /// <summary>
        /// Returns the instance to empty: every summed number to zero, a new resource-use object,
        /// all occupancy slots false, custom values zeroed and padded, and each plugin structure
        /// reset.
        /// </summary>
        public void ResetStats()
        {
            statsFootPrint = 0;
            statsFloorArea = 0;
            statsGFA = 0;
            statsNFA = statsRetailGFA = statsRetailNFA = statsResGFA = statsResNFA = statsB1GFA = statsB1NFA = 0;
            statsNumberOfUnits = statsNumberOfResUnits = 0;
            statsPopulation = statsResPopulation = 0;
            statsParkingSpaces = 0;
            statsEntrances = 0;
            statsHabRooms = 0;
            statsRouteLength = 0;
            statsVehicleRouteLength = 0;
            statsRecycledRefuse = 0;
            // A new object rather than zeroed fields, so anything Add merged into the old object
            // is dropped with it.
            statsResourceUseData = new Blocks.ResourceUseData();
            statsEnvelope = 0;
            statsVolume = 0;
            statsNumberOfTrees = 0;
            statAreaPavement = statAreaCarriageway = statAreaReservation = statAreaShared = statAreaCycleLane = statAreaParking = statAreaBusLane = 0;
            statsEmbodiedCO2 = 0;
            statsCO2Emissions = 0;

            // Cleared in place, so the array keeps its identity. A block that had its array
            // swapped for another (the other-block-type branch of the block loop) keeps the
            // swapped array.
            for (int i = 0; i <= statsOccupancyFlag.Length - 1; i++)
            {
                statsOccupancyFlag[i] = false;
            }

            // ResetCustomStats is private, so callers outside the class reach it only through this
            // method.
            ResetCustomStats();

            // Plugin structures are reset in place and keep their positions in the list.
            for (int i = 0; i < PluginStats.Count; i++)
            {
                PluginStats[i].Reset();
            }
        }

        /// <summary>
        /// Folds AddStats into this instance. Numbers are plain sums, resource use is merged in
        /// place, occupancy is a per-slot OR, and custom and plugin values go through the methods
        /// below. Two blocks with footprints 100 and 250 leave their group holding 350.
        /// statsOrientation and the custom strings are not combined.
        /// </summary>
        public void Add(StatsData AddStats)
        {
            statsFootPrint += AddStats.statsFootPrint;

            statsFloorArea += AddStats.statsFloorArea;
            statsGFA += AddStats.statsGFA;
            statsNFA += AddStats.statsNFA;
            statsRetailGFA += AddStats.statsRetailGFA;
            statsRetailNFA += AddStats.statsRetailNFA;
            statsResGFA += AddStats.statsResGFA;
            statsResNFA += AddStats.statsResNFA;
            statsB1GFA += AddStats.statsB1GFA;
            statsB1NFA += AddStats.statsB1NFA;

            statsNumberOfUnits += AddStats.statsNumberOfUnits;
            statsNumberOfResUnits += AddStats.statsNumberOfResUnits;

            statsPopulation += AddStats.statsPopulation;
            statsResPopulation += AddStats.statsResPopulation;

            statsParkingSpaces += AddStats.statsParkingSpaces;
            statsEntrances += AddStats.statsEntrances;
            statsHabRooms += AddStats.statsHabRooms;
            statsRouteLength += AddStats.statsRouteLength;
            statsRecycledRefuse += AddStats.statsRecycledRefuse;

            // The merge itself is done by ResourceUseData.Add on this instance's object.
            statsResourceUseData.Add(AddStats.statsResourceUseData);

            statsEmbodiedCO2 += AddStats.statsEmbodiedCO2;

            statsCO2Emissions += AddStats.statsCO2Emissions;

            statsEnvelope += AddStats.statsEnvelope;
            statsVolume += AddStats.statsVolume;

            statsNumberOfTrees += AddStats.statsNumberOfTrees;

            statAreaPavement += AddStats.statAreaPavement;
            statAreaCarriageway += AddStats.statAreaCarriageway;
            statAreaReservation += AddStats.statAreaReservation;
            statAreaShared += AddStats.statAreaShared;
            statAreaCycleLane += AddStats.statAreaCycleLane;
            statAreaParking += AddStats.statAreaParking;
            statAreaBusLane += AddStats.statAreaBusLane;

            // Sits apart from statsRouteLength but is summed the same way.
            statsVehicleRouteLength += AddStats.statsVehicleRouteLength;

            // A slot is occupied on the parent if any child is occupied then. A child busy 09:00
            // to 17:00 and another busy 18:00 to 22:00 leave the parent with both spans set. Both
            // arrays must be N_OCCUPANCY_FLAG_POINTS long.
            for (int iFlag = 0; iFlag < N_OCCUPANCY_FLAG_POINTS; iFlag++)
            {
                statsOccupancyFlag[iFlag] = statsOccupancyFlag[iFlag] || AddStats.statsOccupancyFlag[iFlag];
            }

            // Custom doubles and plugin values go through the narrower methods, so each can also
            // be merged on its own elsewhere.
            AddCustomOnly(AddStats);

            AddPluginStatsOnly(AddStats);
        }

        /// <summary>
        /// Adds custom doubles element by element. Nothing happens if either list is null or the
        /// counts differ: [1, 2] plus [3, 4] gives [4, 6], but [1, 2] plus [3] leaves [1, 2].
        /// Strings are never merged.
        /// </summary>
        public void AddCustomOnly(StatsData AddStats)
        {
            if (statsCustomVariableDoubles != null && AddStats.statsCustomVariableDoubles != null)
                if (statsCustomVariableDoubles.Count == AddStats.statsCustomVariableDoubles.Count)
                {
                    for (int i = 0;
                         i < statsCustomVariableDoubles.Count;
                         i++)
                    {
                        statsCustomVariableDoubles[i] += AddStats.statsCustomVariableDoubles[i];
                    }
                }
        }

        /// <summary>
        /// Pairs plugin structures by position, up to the shorter list; extra entries on either
        /// side are ignored. Each pair merges through the plugin's own AddStats.
        /// </summary>
        public void AddPluginStatsOnly(StatsData AddStats)
        {
            for (int iPlug = 0; iPlug < Math.Min(AddStats.PluginStats.Count, PluginStats.Count); iPlug++)
            {
                PluginStats[iPlug].AddStats(AddStats.PluginStats[iPlug]);
            }
        }

        /// <summary>
        /// Lets every plugin fill its variables for TargetObject. ParentObject is null for blocks,
        /// city items and general objects. For floors it is the owning block or city item.
        /// </summary>
        public void ComputePluginStatsOnly(object TargetObject, object ParentObject, object mainData)
        {
            for (int iPlug = 0; iPlug < PluginStats.Count; iPlug++)
            {
                PluginStats[iPlug].ComputeStatsVariables(TargetObject, ParentObject, mainData);
            }
        }

        /// <summary>
        /// Full recompute of stats and appraisal for the model. Movement comes first because
        /// GetCO2Emissions reads Movement.TripGenerationDaily during the basic pass. Plugin stats
        /// come last, once stats and appraisal values are settled.
        /// </summary>
        public static void CalculateAllStatsVariables(MainDataStructure mainData)
        {
            MovementData.RecomputeParking(mainData, true);
            MovementData.RecomputeTripGeneration(mainData, true);

            // Also repairs unknown group and phase IDs. The appraisal and plugin passes that
            // follow rely on this when they look up groups and phases without a null check.
            CalculateBasicStatsVariables(mainData);

            // Both dates are measured as spans from DateTime.MinValue so that their TotalDays can
            // be compared.
            TimeSpan dd = mainData.Defaults.AppraisalStartingDate.Subtract(DateTime.MinValue);
            for (int i = 0; i <= mainData.Triggers.Count - 1; i++)
            {
                // Each trigger's date is recomputed before the appraisal, which reads
                // mainData.Triggers when dating cost items.
                mainData.Triggers[i].statsTriggerDateTime = TriggerPointData.ComputeTriggerDate(mainData, mainData.Triggers[i]);
                TimeSpan tsTime = mainData.Triggers[i].statsTriggerDateTime.Subtract(DateTime.MinValue);
                // A trigger that falls before the appraisal start is pulled forward to it: one
                // computed a year before the start ends up on the start date itself.
                if (tsTime.TotalDays < dd.TotalDays)
                {
                    mainData.Triggers[i].statsTriggerDateTime = mainData.Defaults.AppraisalStartingDate;
                }
            }

            // Default cost items are refreshed before valuation, so ComputeAppraisalValues works
            // on the current set.
            UpdateAppraisalDefaultCostItems(mainData);

            // Values every cost item at the model's current interest rate and fills the
            // CostsValues totals at each level.
            ComputeAppraisalValues(mainData);

            CalculatePluginStats(mainData);
        }

        /// <summary>
        /// Plugin stats roll up the same tree as basic stats: PreComputeStats on each plugin, then
        /// block and floor values, then groups and phases, then the main model from phases, then
        /// PostComputeStats.
        /// </summary>
        private static void CalculatePluginStats(MainDataStructure mainData)
        {
            // Gives each plugin a model-wide hook before any object is computed.
            for (int iPlug = 0; iPlug < PluginManagerInstance.Instance.Manager.GetSupportedTypes().Count; iPlug++)
            {
                PluginManagerInstance.Instance.Manager.GetInstance(PluginManagerInstance.Instance.Manager.GetSupportedTypes()[iPlug]).PreComputeStats(mainData);
            }

            // Blocks run in parallel. Each thread writes only its own block and that block's
            // floors. Shared group and phase instances are locked while values are merged into
            // them.
            Parallel.ForEach(mainData.Blocks.Cast<BlockData>(), block =>
            {
                block.Stats.ComputePluginStatsOnly(block, null, mainData);

                // Building and PerimeterMixedUse blocks keep floors that each hold a
                // mixedUseFloors list. Mixed blocks hold their floors directly in
                // MixedUseFloorData.
                if (block.Type == BlockData.BlockTypes.Building || block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    List<FloorData> floors = block.GetAllFloorsAndSubdivisions().ToList();

                    foreach (var floor in floors)
                    {
                        foreach (var mixedFloor in floor.mixedUseFloors)
                        {
                            mixedFloor.Stats.ComputePluginStatsOnly(mixedFloor, block, mainData);
                            // Floor values reach groups and phases only through the block, since
                            // the block is merged upward after its floors have been added.
                            block.Stats.AddPluginStatsOnly(mixedFloor.Stats);
                        }
                    }
                }
                else if (block.Type == BlockData.BlockTypes.Mixed)
                {
                    for (int iVar = 0; iVar < block.MixedUseFloorData.Count; iVar++)
                    {
                        block.MixedUseFloorData[iVar].Stats.ComputePluginStatsOnly(block.MixedUseFloorData[iVar], block, mainData);
                        block.Stats.AddPluginStatsOnly(block.MixedUseFloorData[iVar].Stats);
                    }
                }

                // Assumes the lookup finds a group. CalculateBasicStatsVariables has moved blocks
                // with unknown IDs to the first group, whenever at least one group exists.
                GroupData aGroup = mainData.Groups.GetGroupFromID(block.GroupID);
                // The lock is taken on the target StatsData instance itself, the same object other
                // block threads lock for this group.
                lock (aGroup.Stats)
                {
                    aGroup.Stats.AddPluginStatsOnly(block.Stats);
                }

                PhaseData aPhase = mainData.Phases.GetPhaseFromID(block.PhaseID);
                lock (aPhase.Stats)
                {
                    aPhase.Stats.AddPluginStatsOnly(block.Stats);
                }
            });

            // City items run on one thread after the parallel loop, so no locks are needed. The
            // plugin target is the city item itself, not its block data.
            for (int iCityItem = 0; iCityItem < mainData.CityItems.Count; iCityItem++)
            {
                mainData.CityItems[iCityItem].CityItemBlockData.Stats.ComputePluginStatsOnly(mainData.CityItems[iCityItem], null, mainData);

                // A city item's floors get the city item as parent and are folded into its block
                // data's plugin stats.
                for (int iVar = 0; iVar < mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData.Count; iVar++)
                {
                    mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iVar].Stats.ComputePluginStatsOnly(
                        mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iVar],
                        mainData.CityItems[iCityItem],
                        mainData);
                    mainData.CityItems[iCityItem].CityItemBlockData.Stats.AddPluginStatsOnly(
                        mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iVar].Stats);
                }

                GroupData grp = mainData.Groups.GetGroupFromID(mainData.CityItems[iCityItem].GroupID);
                grp.Stats.AddPluginStatsOnly(mainData.CityItems[iCityItem].CityItemBlockData.Stats);
                PhaseData aPhase = mainData.Phases.GetPhaseFromID(mainData.CityItems[iCityItem].PhaseID);
                aPhase.Stats.AddPluginStatsOnly(mainData.CityItems[iCityItem].CityItemBlockData.Stats);
            }

            // General objects have no floors; their values go straight to their group and phase.
            for (int iGeneralObject = 0; iGeneralObject < mainData.GeneralObjects.Count; iGeneralObject++)
            {
                mainData.GeneralObjects[iGeneralObject].Stats.ComputePluginStatsOnly(mainData.GeneralObjects[iGeneralObject], null, mainData);
                GroupData grp = mainData.Groups.GetGroupFromID(mainData.GeneralObjects[iGeneralObject].GroupID);
                grp.Stats.AddPluginStatsOnly(mainData.GeneralObjects[iGeneralObject].Stats);
                PhaseData aPhase = mainData.Phases.GetPhaseFromID(mainData.GeneralObjects[iGeneralObject].PhaseID);
                aPhase.Stats.AddPluginStatsOnly(mainData.GeneralObjects[iGeneralObject].Stats);
            }

            // The main model takes phase totals only. Every object is merged into one group and
            // one phase, so adding the groups as well would count each object twice.
            for (int iPhase = 0; iPhase <= mainData.Phases.Count - 1; iPhase++)
            {
                mainData.Stats.AddPluginStatsOnly(mainData.Phases[iPhase].Stats);
            }

            // Runs after all aggregation, so plugins see final totals.
            for (int iPlug = 0; iPlug < PluginManagerInstance.Instance.Manager.GetSupportedTypes().Count; iPlug++)
            {
                PluginManagerInstance.Instance.Manager.GetInstance(PluginManagerInstance.Instance.Manager.GetSupportedTypes()[iPlug]).PostComputeStats(mainData);
            }
        }

        /// <summary>
        /// Rebuilds every non-plugin stat in a fixed order: reset all levels, repair group and
        /// phase IDs, set group and phase custom values, compute blocks in parallel, then routes,
        /// nodes, trees and city items, then CO2 per phase and group, the main total from phases,
        /// and finally the spread of group- or phase-scoped custom variables to member objects.
        /// MainDataStructure.errorString is set at each checkpoint, so a failure leaves the last
        /// one reached; it is cleared at the end.
        /// </summary>
        private static void CalculateBasicStatsVariables(MainDataStructure mainData)
        {
            MainDataStructure.errorString = "Basic Stats Variables Calculation Start";
            // Plugin structures are reset here as well. CalculatePluginStats depends on this,
            // because it only adds into the main, group and phase instances.
            mainData.Stats.ResetStats();

            for (int i = 0; i < mainData.Groups.Count; i++)
            {
                mainData.Groups[i].Stats.ResetStats();
            }

            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                mainData.Phases[i].Stats.ResetStats();
            }

            for (int i = 0; i < mainData.Blocks.Count; i++)
            {
                mainData.Blocks[i].Stats.ResetStats();
            }

            for (int i = 0; i < mainData.CityItems.Count; i++)
            {
                mainData.CityItems[i].CityItemBlockData.Stats.ResetStats();
            }

            MainDataStructure.errorString = "Basic Stats Variables Calculation BP0";

            // Blocks, city items, routes, nodes and general objects whose group or phase ID no
            // longer exists are moved to the first group or phase. When there are no groups or no
            // phases at all, the ID is left unchanged.
            for (int i = 0; i < mainData.Blocks.Count; i++)
            {
                if (mainData.Groups.GetGroupFromID(mainData.Blocks[i].GroupID) == null)
                {
                    if (mainData.Groups.Count > 0)
                    {
                        mainData.Blocks[i].GroupID = mainData.Groups[0].ID;
                    }
                }
                if (mainData.Phases.GetPhaseFromID(mainData.Blocks[i].PhaseID) == null)
                {
                    if (mainData.Phases.Count > 0)
                    {
                        mainData.Blocks[i].PhaseID = mainData.Phases[0].ID;
                    }
                }
            }

            for (int i = 0; i < mainData.CityItems.Count; i++)
            {
                if (mainData.Groups.GetGroupFromID(mainData.CityItems[i].GroupID) == null)
                {
                    if (mainData.Groups.Count > 0)
                    {
                        mainData.CityItems[i].GroupID = mainData.Groups[0].ID;
                    }
                }
                if (mainData.Phases.GetPhaseFromID(mainData.CityItems[i].PhaseID) == null)
                {
                    if (mainData.Phases.Count > 0)
                    {
                        mainData.CityItems[i].PhaseID = mainData.Phases[0].ID;
                    }
                }
            }

            for (int i = 0; i < mainData.Routes.Count; i++)
            {
                if (mainData.Groups.GetGroupFromID(mainData.Routes[i].GroupID) == null)
                {
                    if (mainData.Groups.Count > 0)
                    {
                        mainData.Routes[i].GroupID = mainData.Groups[0].ID;
                    }
                }
                if (mainData.Phases.GetPhaseFromID(mainData.Routes[i].PhaseID) == null)
                {
                    if (mainData.Phases.Count > 0)
                    {
                        mainData.Routes[i].PhaseID = mainData.Phases[0].ID;
                    }
                }
            }

            for (int i = 0; i < mainData.Nodes.Count; i++)
            {
                if (mainData.Groups.GetGroupFromID(mainData.Nodes[i].GroupID) == null)
                {
                    if (mainData.Groups.Count > 0)
                    {
                        mainData.Nodes[i].GroupID = mainData.Groups[0].ID;
                    }
                }
                if (mainData.Phases.GetPhaseFromID(mainData.Nodes[i].PhaseID) == null)
                {
                    if (mainData.Phases.Count > 0)
                    {
                        mainData.Nodes[i].PhaseID = mainData.Phases[0].ID;
                    }
                }
            }

            for (int i = 0; i < mainData.GeneralObjects.Count; i++)
            {
                if (mainData.Groups.GetGroupFromID(mainData.GeneralObjects[i].GroupID) == null)
                {
                    if (mainData.Groups.Count > 0)
                    {
                        mainData.GeneralObjects[i].GroupID = mainData.Groups[0].ID;
                    }
                }
                if (mainData.Phases.GetPhaseFromID(mainData.GeneralObjects[i].PhaseID) == null)
                {
                    if (mainData.Phases.Count > 0)
                    {
                        mainData.GeneralObjects[i].PhaseID = mainData.Phases[0].ID;
                    }
                }
            }


            MainDataStructure.errorString = "Basic Stats Variables Calculation BP1";


            // Each phase's custom values come from the phase's own variables. The main model gets
            // group custom values here and phase values later, through Add.
            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                mainData.Phases[i].Stats.SetCustomStats(mainData.Phases[i].CustomVariables, ParentObjectType.Phase);
            }

            for (int i = 0; i < mainData.Groups.Count; i++)
            {
                mainData.Groups[i].Stats.SetCustomStats(mainData.Groups[i].CustomVariables, ParentObjectType.Group);
                // At this point only each group's custom doubles go into the main model.
                mainData.Stats.AddCustomOnly(mainData.Groups[i].Stats);
            }

            MainDataStructure.errorString = "Basic Stats Variables Calculation BP2";
            // Same locking rule as in CalculatePluginStats: each block's own Stats are written
            // freely, and group and phase instances only under lock. errorString is a single
            // static field, so with several threads it shows whichever checkpoint any thread wrote
            // last.
            Parallel.ForEach(mainData.Blocks.Cast<BlockData>(), block =>
            {
                // Clears old custom values before the block's own variables are added, because
                // SetCustomStats accumulates doubles.
                block.Stats.ResetCustomStats();
                block.Stats.SetCustomStats(block.FloorDataBlock.CustomVariables, ParentObjectType.Block);

                MainDataStructure.errorString = "Basic Stats Variables Calculation BP2a";

                GroupData grp;
                PhaseData pha;

                // Every block type uses its BlockArea as its footprint.
                block.Stats.statsFootPrint = block.BlockArea;
                if (block.Type == BlockData.BlockTypes.Building ||
                    block.Type == BlockData.BlockTypes.PerimeterMixedUse ||
                    block.Type == BlockData.BlockTypes.PerimeterTerraced)
                {
                    block.Stats.statsFloorArea = block.FloorArea;
                }
                // GetGFA returns the gross total and writes the seven splits straight into this
                // block's fields through out parameters.
                block.Stats.statsGFA = block.GetGFA(
                    out block.Stats.statsNFA, out block.Stats.statsRetailGFA, out block.Stats.statsRetailNFA,
                    out block.Stats.statsResGFA, out block.Stats.statsResNFA, out block.Stats.statsB1GFA,
                    out block.Stats.statsB1NFA);

                block.Stats.statsEmbodiedCO2 = block.GetEmbodiedCO2(mainData.Defaults);
                block.Stats.statsNumberOfUnits = block.GetNumberOfUnits(out block.Stats.statsNumberOfResUnits);
                block.Stats.statsPopulation = block.GetPopulation(
                    mainData.Defaults, out block.Stats.statsResPopulation);
                block.Stats.statsParkingSpaces = block.GetNumberOfParkingSpaces(mainData.Defaults);
                block.Stats.statsEntrances = block.GetNumberOfEntrances(mainData.Routes);
                block.Stats.statsHabRooms = block.GetNumberOfHabitableRooms();
                // The residential and business parts of resource use come back through out
                // parameters. They are used only for the recycled refuse split.
                ResourceUseData ResResourceUse;
                ResourceUseData BusinessResourceUse;
                block.Stats.statsResourceUseData =
                    block.GetTotalResourceUse(mainData.Defaults, out ResResourceUse, out BusinessResourceUse);
                // Residential and business refuse each use their own recycle fraction, and the
                // remainder uses the other fraction. Total refuse 100, with 60 residential and 30
                // business, at fractions 0.5, 0.4 and 0.2, gives 30 + 12 + 2 = 44.
                block.Stats.statsRecycledRefuse = 
                    (mainData.Settings.EnvironmentalSettings.RecycleFractionResidential * ResResourceUse.Refuse) +
                    (mainData.Settings.EnvironmentalSettings.RecycleFractionBusiness * BusinessResourceUse.Refuse) +
                    (mainData.Settings.EnvironmentalSettings.RecycleFractionOther * (block.Stats.statsResourceUseData.Refuse - ResResourceUse.Refuse - BusinessResourceUse.Refuse));

                // Must come after the lines above, since it reads resource use, recycled refuse,
                // residential population and residential units from these Stats.
                block.Stats.statsCO2Emissions = GetCO2Emissions(mainData.Settings, block.Movement, block.Stats);

                MainDataStructure.errorString = "Basic Stats Variables Calculation BP2b";
                // Trees are counted from TreeLocations only for non-Building blocks that draw
                // trees. Otherwise the count stays at the zero set by ResetStats.
                if (block.Type != BlockData.BlockTypes.Building)
                {
                    if (block.BlockAppearance.isDrawTrees)
                    {
                        if (block.BlockAppearance.TreeLocations != null)
                        {
                            block.Stats.statsNumberOfTrees = block.BlockAppearance.TreeLocations.Count;
                        }
                    }
                }

                // Each mixed-use floor gets its own stats, occupancy and custom values. Only
                // occupancy and custom values are merged into the block here, since the block's
                // areas, units and resources come from the block-level getters above.
                if (block.Type == BlockData.BlockTypes.Building || block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    MainDataStructure.errorString = "Basic Stats Variables Calculation BP2c";

                    // GetAllFloorsAndSubdivisions is materialised once; the inner loop then walks
                    // each entry's mixedUseFloors.
                    List<FloorData> floors = block.GetAllFloorsAndSubdivisions().ToList();

                    foreach (var floor in floors)
                    {
                        foreach (var mixedFloor in floor.mixedUseFloors)
                        {
                            CalculateBasicStatsVariablesForFloorData(mainData, mixedFloor);
                            // The floor's array is filled element by element, so it keeps its
                            // identity while the block takes the OR.
                            bool[] OccupancyFlag = GetOccupancyFlagArray(mixedFloor, block, mainData.Defaults);
                            for (int iFlag = 0; iFlag < N_OCCUPANCY_FLAG_POINTS; iFlag++)
                            {
                                block.Stats.statsOccupancyFlag[iFlag] = block.Stats.statsOccupancyFlag[iFlag] || OccupancyFlag[iFlag];
                                mixedFloor.Stats.statsOccupancyFlag[iFlag] = OccupancyFlag[iFlag];
                            }
                            mixedFloor.Stats.ResetCustomStats();
                            mixedFloor.Stats.SetCustomStats(mixedFloor.CustomVariables, ParentObjectType.Floor);
                            // Floor custom doubles are summed into the block once they have been
                            // set.
                            block.Stats.AddCustomOnly(mixedFloor.Stats);
                        }
                    }

                }
                else if (block.Type == BlockData.BlockTypes.Mixed)
                {
                    // Each MixedUseFloorData entry of a Mixed block gets a footprint of BlockArea
                    // × MixedBlockPercentage, e.g. 2000 × 0.25 = 500. This overrides the GFA
                    // footprint set by CalculateBasicStatsVariablesForFloorData.
                    MainDataStructure.errorString = "Basic Stats Variables Calculation BP2d";

                    for (int i = 0; i <= block.MixedUseFloorData.Count - 1; i++)
                    {
                        CalculateBasicStatsVariablesForFloorData(mainData, block.MixedUseFloorData[i]);

                        block.MixedUseFloorData[i].Stats.statsFootPrint =
                            block.BlockArea * block.MixedUseFloorData[i].MixedBlockPercentage;

                        bool[] OccupancyFlag = GetOccupancyFlagArray(block.MixedUseFloorData[i], block, mainData.Defaults);
                        for (int iFlag = 0; iFlag < N_OCCUPANCY_FLAG_POINTS; iFlag++)
                        {
                            block.Stats.statsOccupancyFlag[iFlag] = block.Stats.statsOccupancyFlag[iFlag] || OccupancyFlag[iFlag];
                            block.MixedUseFloorData[i].Stats.statsOccupancyFlag[iFlag] = OccupancyFlag[iFlag];
                        }

                        // Floor area is MixedBlockAreaAbsolute × MixedBlockPlotRatio, e.g. 500 × 3
                        // = 1500. The block's floor area is the sum over its entries.
                        block.MixedUseFloorData[i].Stats.statsFloorArea = block.MixedUseFloorData[i].MixedBlockAreaAbsolute *
                                                                          block.MixedUseFloorData[i].MixedBlockPlotRatio;
                        block.Stats.statsFloorArea += block.MixedUseFloorData[i].Stats.statsFloorArea;
                        block.MixedUseFloorData[i].Stats.ResetCustomStats();
                        block.MixedUseFloorData[i].Stats.SetCustomStats(
                            block.MixedUseFloorData[i].CustomVariables, ParentObjectType.Floor);
                        block.Stats.AddCustomOnly(block.MixedUseFloorData[i].Stats);
                    }
                }
                else
                {
                    // Other block types sample occupancy from FloorDataBlock and replace the
                    // block's array with the new one instead of copying into it.
                    block.Stats.statsOccupancyFlag = GetOccupancyFlagArray(block, mainData.Defaults);
                }

                MainDataStructure.errorString = "Basic Stats Variables Calculation BP2e";
                // Volume is computed for Building and PerimeterMixedUse blocks here and for
                // PerimeterTerraced blocks below. Other types keep zero.
                block.Stats.statsVolume = 0;

                if (block.Type == BlockData.BlockTypes.Building || block.Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    // Floor indices run from -NumberOfBasements to NumberOfFloors - 1, so 2
                    // basements and 5 floors give -2 to 4, seven floors in all.
                    for (int i = -block.NumberOfBasements; i <= block.NumberOfFloors - 1; i++)
                    {
                        FloorData aFloor = block.GetIndexedFloorData(i);
                        // A Building floor split into more than one subdivision adds height × GFA
                        // for each subdivision that has a land use. Otherwise the whole block
                        // FloorArea times the floor height counts, provided the floor has a land
                        // use. FloorArea 400 over floors of height 3, 3 and 4 gives 4000.
                        if (block.Type == BlockData.BlockTypes.Building && aFloor.Subdivs.Count > 1)
                        {
                            for (int iSubdiv = 0; iSubdiv < aFloor.Subdivs.Count; iSubdiv++)
                            {
                                if (!aFloor.Subdivs[iSubdiv].Data.isLandUseNone)
                                {
                                    block.Stats.statsVolume += aFloor.Height * aFloor.Subdivs[iSubdiv].Data.GFA;
                                }
                            }
                        }
                        else
                        {
                            if (!aFloor.isLandUseNone)
                            {
                                block.Stats.statsVolume += block.FloorArea * aFloor.Height;
                            }
                        }
                    }
                }

                MainDataStructure.errorString = "Basic Stats Variables Calculation BP2f";
                // NorthAzimuth is in degrees. It is shifted by 90, turned into radians and
                // subtracted from the block orientation, then bounded. At NorthAzimuth 90 there is
                // no shift; at 180 the result is Orientation - π/2.
                block.Stats.statsOrientation =
                    Angles.BoundAngleRadians(
                        (float)(block.Orientation - ((mainData.Settings.CoordinateSettings.NorthAzimuth - 90) * Math.PI / 180)));

                // Terraced volume is FloorArea times the full height, from the base of the lowest
                // basement to the top of the top floor.
                if (block.Type == BlockData.BlockTypes.PerimeterTerraced)
                {
                    block.Stats.statsVolume = block.FloorArea *
                                              (block.GetIndexedFloorTopHeight(block.NumberOfFloors - 1) -
                                               block.GetIndexedFloorBaseHeight(-block.NumberOfBasements));
                }

                // A Building's envelope is roof area plus walls from the base of floor 0 to the
                // top of the top floor, so basements are excluded. BlockArea 400, perimeter 80 and
                // height 15 give 400 + 1200 = 1600.
                block.Stats.statsEnvelope = 0;
                if (block.Type == BlockData.BlockTypes.Building)
                {
                    block.Stats.statsEnvelope = block.BlockArea +
                                                block.PerimeterLength *
                                                (block.GetIndexedFloorTopHeight(block.NumberOfFloors - 1) -
                                                 block.GetIndexedFloorBaseHeight(0));
                }

                // Perimeter types also add wall area along their inside corner outlines.
                if (block.Type == BlockData.BlockTypes.PerimeterMixedUse ||
                    block.Type == BlockData.BlockTypes.PerimeterTerraced)
                {
                    double bHeight =
                        block.GetIndexedFloorTopHeight(block.NumberOfFloors - 1) -
                        block.GetIndexedFloorBaseHeight(0);
                    double InsideCornerLength = 0;
                    block.Stats.statsEnvelope = block.BlockArea + block.PerimeterLength * bHeight;

                    // Each outline with more than two points is measured as a closed ring in 2D.
                    // The loop sums consecutive segments and the step after it adds the
                    // last-to-first segment, so a 5 by 5 square of four points gives 20. Outlines
                    // of two points or fewer are skipped.
                    if (block.InsideCornerPointsArray != null)
                    {
                        for (int iIcs = 0; iIcs < block.InsideCornerPointsArray.Length; iIcs++)
                        {
                            if (block.InsideCornerPointsArray[iIcs].Length > 2)
                            {
                                for (int jIc = 0; jIc <= block.InsideCornerPointsArray[iIcs].Length - 2; jIc++)
                                {
                                    InsideCornerLength += Distances.Length2D(
                                        Vector3.Subtract(block.InsideCornerPointsArray[iIcs][jIc + 1],
                                                         block.InsideCornerPointsArray[iIcs][jIc]));
                                }

                                InsideCornerLength += Distances.Length2D(
                                    Vector3.Subtract(block.InsideCornerPointsArray[iIcs][0],
                                                     block.InsideCornerPointsArray[iIcs][
                                                         block.InsideCornerPointsArray[iIcs].Length - 1]));
                            }
                        }
                    }
                    // At a height of 10, the square ring above adds 200 to the envelope.
                    block.Stats.statsEnvelope += InsideCornerLength * bHeight;
                }

                MainDataStructure.errorString = "Basic Stats Variables Calculation BP2g";
                // Merged under the group's and phase's locks, since other block threads merge into
                // the same instances. An ID still unknown after the repair step (no groups or no
                // phases at all) skips the merge.
                grp = mainData.Groups.GetGroupFromID(block.GroupID);
                if (grp != null)
                {
                    lock (grp.Stats)
                    {
                        grp.Stats.Add(block.Stats);
                    }
                }
                pha = mainData.Phases.GetPhaseFromID(block.PhaseID);
                if (pha != null)
                {
                    lock (pha.Stats)
                    {
                        pha.Stats.Add(block.Stats);
                    }
                }

                MainDataStructure.errorString = "Basic Stats Variables Calculation BP2h";
            });
            
            MainDataStructure.errorString = "Basic Stats Variables Calculation BP3";
            // Routes run on one thread and add straight into group and phase fields. The lookups
            // assume the repair step found a group and a phase.
            for (int i = 0; i < mainData.Routes.Count; i++)
            {
                MainDataStructure.errorString = "Basic Stats Variables Calculation BP3a";
                GroupData grp = mainData.Groups.GetGroupFromID(mainData.Routes[i].GroupID);
                PhaseData pha = mainData.Phases.GetPhaseFromID(mainData.Routes[i].PhaseID);
                grp.Stats.statsFootPrint += mainData.Routes[i].AreaTotal;
                pha.Stats.statsFootPrint += mainData.Routes[i].AreaTotal;
                // dNum is reused: first for parking spaces, then for route length.
                double dNum = mainData.Routes[i].GetNumberOfParkingSpaces();
                grp.Stats.statsParkingSpaces += dNum;
                pha.Stats.statsParkingSpaces += dNum;
                dNum = mainData.Routes[i].GetLength();
                grp.Stats.statsRouteLength += dNum;
                pha.Stats.statsRouteLength += dNum;
                if (mainData.Routes[i].isVehicleRoute)
                {
                    grp.Stats.statsVehicleRouteLength += dNum;
                    pha.Stats.statsVehicleRouteLength += dNum;
                }

                MainDataStructure.errorString = "Basic Stats Variables Calculation BP3b";
                // The tree count is stored on the route before it is summed.
                mainData.Routes[i].statNumberOfTrees = mainData.Routes[i].GetNumberOfTrees();
                grp.Stats.statsNumberOfTrees += mainData.Routes[i].statNumberOfTrees;
                pha.Stats.statsNumberOfTrees += mainData.Routes[i].statNumberOfTrees;

                grp.Stats.statAreaPavement += mainData.Routes[i].statAreaPavement;
                grp.Stats.statAreaCarriageway += mainData.Routes[i].statAreaCarriageway;
                grp.Stats.statAreaReservation += mainData.Routes[i].statAreaReservation;
                grp.Stats.statAreaShared += mainData.Routes[i].statAreaShared;
                grp.Stats.statAreaCycleLane += mainData.Routes[i].statAreaCycleLane;
                grp.Stats.statAreaParking += mainData.Routes[i].statAreaParking;
                grp.Stats.statAreaBusLane += mainData.Routes[i].statAreaBusLane;
                pha.Stats.statAreaPavement += mainData.Routes[i].statAreaPavement;
                pha.Stats.statAreaCarriageway += mainData.Routes[i].statAreaCarriageway;
                pha.Stats.statAreaReservation += mainData.Routes[i].statAreaReservation;
                pha.Stats.statAreaShared += mainData.Routes[i].statAreaShared;
                pha.Stats.statAreaCycleLane += mainData.Routes[i].statAreaCycleLane;
                pha.Stats.statAreaParking += mainData.Routes[i].statAreaParking;
                pha.Stats.statAreaBusLane += mainData.Routes[i].statAreaBusLane;

                // Route custom values are rebuilt before Add folds the route's Stats, including
                // its custom and plugin values, into the group and phase.
                mainData.Routes[i].Stats.ResetCustomStats();
                mainData.Routes[i].Stats.SetCustomStats(mainData.Routes[i].CustomVariables, ParentObjectType.Route);
                grp.Stats.Add(mainData.Routes[i].Stats);
                pha.Stats.Add(mainData.Routes[i].Stats);
            }

            MainDataStructure.errorString = "Basic Stats Variables Calculation BP4";
            // Nodes contribute only custom values here. Their Stats are merged into their group
            // and phase when those exist.
            for (int i = 0; i < mainData.Nodes.Count; i++)
            {
                MainDataStructure.errorString = "Basic Stats Variables Calculation BP4a";
                mainData.Nodes[i].Stats.ResetCustomStats();
                MainDataStructure.errorString = "Basic Stats Variables Calculation BP4b";
                mainData.Nodes[i].Stats.SetCustomStats(mainData.Nodes[i].CustomVariables, ParentObjectType.Node);
                MainDataStructure.errorString = "Basic Stats Variables Calculation BP4c";
                GroupData grp = mainData.Groups.GetGroupFromID(mainData.Nodes[i].GroupID);
                if (grp != null)
                {
                    grp.Stats.Add(mainData.Nodes[i].Stats);
                }
                MainDataStructure.errorString = "Basic Stats Variables Calculation BP4d";
                PhaseData pha = mainData.Phases.GetPhaseFromID(mainData.Nodes[i].PhaseID);
                if (pha != null)
                {
                    pha.Stats.Add(mainData.Nodes[i].Stats);
                }
                MainDataStructure.errorString = "Basic Stats Variables Calculation BP4e";
            }

            MainDataStructure.errorString = "Basic Stats Variables Calculation BP5";
            // Each entry in mainData.Trees adds exactly one tree to its group and to its phase.
            for (int i = 0; i <= mainData.Trees.Count - 1; i++)
            {
                GroupData grp = mainData.Groups.GetGroupFromID(mainData.Trees[i].GroupID);
                PhaseData pha = mainData.Phases.GetPhaseFromID(mainData.Trees[i].PhaseID);
                if (grp != null)
                {
                    grp.Stats.statsNumberOfTrees += 1;
                }
                if (pha != null)
                {
                    pha.Stats.statsNumberOfTrees += 1;
                }
            }

            MainDataStructure.errorString = "Basic Stats Variables Calculation BP6";
            // City items follow the block path on one thread, with three differences: the target
            // is CityItemBlockData, the orientation comes from the city item, and their floors are
            // treated like those of a Mixed block.
            for (int i = 0; i < mainData.CityItems.Count; i++)
            {
                mainData.CityItems[i].CityItemBlockData.Stats.ResetCustomStats();

                mainData.CityItems[i].CityItemBlockData.Stats.SetCustomStats(
                    mainData.CityItems[i].CityItemBlockData.FloorDataBlock.CustomVariables, ParentObjectType.CityItem);

                // With the static flag off, city items add nothing to footprint, so group, phase
                // and main footprints exclude their area.
                if (isIncludeCityItemsInFootprintTotals)
                {
                    mainData.CityItems[i].CityItemBlockData.Stats.statsFootPrint =
                        mainData.CityItems[i].CityItemBlockData.BlockArea;
                }
                else
                {
                    mainData.CityItems[i].CityItemBlockData.Stats.statsFootPrint = 0;
                }

                mainData.CityItems[i].CityItemBlockData.Stats.statsGFA =
                    mainData.CityItems[i].CityItemBlockData.GetGFA(
                        out mainData.CityItems[i].CityItemBlockData.Stats.statsNFA,
                        out mainData.CityItems[i].CityItemBlockData.Stats.statsRetailGFA,
                        out mainData.CityItems[i].CityItemBlockData.Stats.statsRetailNFA,
                        out mainData.CityItems[i].CityItemBlockData.Stats.statsResGFA,
                        out mainData.CityItems[i].CityItemBlockData.Stats.statsResNFA,
                        out mainData.CityItems[i].CityItemBlockData.Stats.statsB1GFA,
                        out mainData.CityItems[i].CityItemBlockData.Stats.statsB1NFA);

                mainData.CityItems[i].CityItemBlockData.Stats.statsEmbodiedCO2 =
                    mainData.CityItems[i].CityItemBlockData.GetEmbodiedCO2(mainData.Defaults);
                mainData.CityItems[i].CityItemBlockData.Stats.statsNumberOfUnits =
                    mainData.CityItems[i].CityItemBlockData.GetNumberOfUnits(
                        out mainData.CityItems[i].CityItemBlockData.Stats.statsNumberOfResUnits);
                mainData.CityItems[i].CityItemBlockData.Stats.statsPopulation =
                    mainData.CityItems[i].CityItemBlockData.GetPopulation(
                        mainData.Defaults, out mainData.CityItems[i].CityItemBlockData.Stats.statsResPopulation);
                mainData.CityItems[i].CityItemBlockData.Stats.statsParkingSpaces =
                    mainData.CityItems[i].CityItemBlockData.GetNumberOfParkingSpaces(mainData.Defaults);
                mainData.CityItems[i].CityItemBlockData.Stats.statsEntrances =
                    mainData.CityItems[i].CityItemBlockData.GetNumberOfEntrances(mainData.Routes);
                mainData.CityItems[i].CityItemBlockData.Stats.statsHabRooms =
                    mainData.CityItems[i].CityItemBlockData.GetNumberOfHabitableRooms();
                ResourceUseData ResResourceUse;
                ResourceUseData BusinessResourceUse;
                mainData.CityItems[i].CityItemBlockData.Stats.statsResourceUseData =
                    mainData.CityItems[i].CityItemBlockData.GetTotalResourceUse(
                        mainData.Defaults, out ResResourceUse, out BusinessResourceUse);
                mainData.CityItems[i].CityItemBlockData.Stats.statsRecycledRefuse =
                    (mainData.Settings.EnvironmentalSettings.RecycleFractionResidential * ResResourceUse.Refuse) +
                    (mainData.Settings.EnvironmentalSettings.RecycleFractionBusiness * BusinessResourceUse.Refuse) +
                    (mainData.Settings.EnvironmentalSettings.RecycleFractionOther * (mainData.CityItems[i].CityItemBlockData.Stats.statsResourceUseData.Refuse - ResResourceUse.Refuse - BusinessResourceUse.Refuse));

                mainData.CityItems[i].CityItemBlockData.Stats.statsCO2Emissions =
                    GetCO2Emissions(mainData.Settings, mainData.CityItems[i].CityItemBlockData.Movement, mainData.CityItems[i].CityItemBlockData.Stats);
                
                mainData.CityItems[i].CityItemBlockData.Stats.statsOrientation =
                    Angles.BoundAngleRadians(
                        (float)(mainData.CityItems[i].Orientation - ((mainData.Settings.CoordinateSettings.NorthAzimuth - 90) * Math.PI / 180)));
                for (int j = 0; j <= mainData.CityItems[i].CityItemBlockData.MixedUseFloorData.Count - 1; j++)
                {
                    CalculateBasicStatsVariablesForFloorData(mainData,
                                                             mainData.CityItems[i].CityItemBlockData.
                                                                 MixedUseFloorData[j]);

                    mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Stats.statsFootPrint =
                        mainData.CityItems[i].CityItemBlockData.BlockArea * mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].MixedBlockPercentage;

                    bool[] OccupancyFlag = GetOccupancyFlagArray(mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j], mainData.CityItems[i].CityItemBlockData, mainData.Defaults);
                    for (int iFlag = 0; iFlag < N_OCCUPANCY_FLAG_POINTS; iFlag++)
                    {
                        mainData.CityItems[i].CityItemBlockData.Stats.statsOccupancyFlag[iFlag] = mainData.CityItems[i].CityItemBlockData.Stats.statsOccupancyFlag[iFlag] || OccupancyFlag[iFlag];
                        mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Stats.statsOccupancyFlag[iFlag] = OccupancyFlag[iFlag];
                    }

                    mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Stats.statsFloorArea =
                        mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].MixedBlockAreaAbsolute *
                        mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].MixedBlockPlotRatio;
                    mainData.CityItems[i].CityItemBlockData.Stats.statsFloorArea +=
                        mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Stats.statsFloorArea;
                    mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Stats.ResetCustomStats();
                    mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Stats.SetCustomStats(
                        mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].CustomVariables, ParentObjectType.Floor);
                    mainData.CityItems[i].CityItemBlockData.Stats.AddCustomOnly(mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Stats);
                    // Floors of a city item take the city item's orientation.
                    mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].Stats.statsOrientation = mainData.CityItems[i].CityItemBlockData.Stats.statsOrientation;
                }
                // These group and phase lookups assume the repair step succeeded.
                mainData.Groups.GetGroupFromID(mainData.CityItems[i].GroupID).Stats.Add(mainData.CityItems[i].CityItemBlockData.Stats);
                mainData.Phases.GetPhaseFromID(mainData.CityItems[i].PhaseID).Stats.Add(mainData.CityItems[i].CityItemBlockData.Stats);
            }

            MainDataStructure.errorString = "Basic Stats Variables Calculation BP7";
            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                // The CO2 summed onto phases and groups by Add is replaced by a figure computed
                // from their own totals and Movement.
                mainData.Phases[i].Stats.statsCO2Emissions =
                    GetCO2Emissions(mainData.Settings, mainData.Phases[i].Movement, mainData.Phases[i].Stats);
            }
            for (int i = 0; i < mainData.Groups.Count; i++)
            {
                mainData.Groups[i].Stats.statsCO2Emissions =
                    GetCO2Emissions(mainData.Settings, mainData.Groups[i].Movement, mainData.Groups[i].Stats);
            }
            // The main model is the sum of phases. The CO2 it gains through Add is replaced just
            // below.
            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                mainData.Stats.Add(mainData.Phases[i].Stats);
            }
            mainData.Stats.statsCO2Emissions = GetCO2Emissions(mainData.Settings, mainData.Movement, mainData.Stats);

            // The yearly extra is spread per day: 3650 per year adds 10.
            mainData.Stats.statsCO2Emissions += mainData.Settings.EnvironmentalSettings.EnviroCO2AdditionalPerYear / 365;

            MainDataStructure.errorString = "Basic Stats Variables Calculation BP8";
            #region Process user custom variables
            // Spreads each custom variable scoped only to groups or phases onto every object in
            // that group or phase. A descriptor that applies to floors, blocks, city items, nodes
            // or routes is skipped here; those objects take it through SetCustomStats.
            for (int cvd_i = 0;
                 cvd_i < CustomData.Instance.UserCustomVariables.Count;
                 cvd_i++)
            {
                CustomVariableDesciptionData aCVD = CustomData.Instance.UserCustomVariables[cvd_i];
                if (!(aCVD.customVariableScopeData.IsAppliesToFloors ||
                    aCVD.customVariableScopeData.IsAppliesToBlocks ||
                    aCVD.customVariableScopeData.IsAppliesToCityItems ||
                    aCVD.customVariableScopeData.IsAppliesToNodes ||
                    aCVD.customVariableScopeData.IsAppliesToRoutes))
                {
                    bool bIsDouble = (aCVD.DataType == CustomVariableDesciptionData.CustomDataTypes.Double);
                    // When a descriptor applies to both groups and phases, the group scope wins.
                    if (aCVD.customVariableScopeData.IsAppliesToGroups)
                    {
                        for (int iGr = 0; iGr < mainData.Groups.Count; iGr++)
                        {
                            // A group without a value for the descriptor still spreads 0 and an
                            // empty string to its members.
                            double dValue = 0;
                            string sValue = "";
                            for (int var_i = 0; var_i < mainData.Groups[iGr].CustomVariables.Count; var_i++)
                            {
                                if (mainData.Groups[iGr].CustomVariables[var_i].IDdescription == aCVD.ID)
                                {
                                    if (bIsDouble)
                                    {
                                        dValue = mainData.Groups[iGr].CustomVariables[var_i].DoubleValue;
                                        // cvd_i is a valid index because ResetCustomStats padded
                                        // every list to the descriptor count.
                                        mainData.Groups[iGr].Stats.statsCustomVariableDoubles[cvd_i] = dValue;
                                        break; //out of the var_i loop
                                    }
                                    else
                                    {
                                        sValue = mainData.Groups[iGr].CustomVariables[var_i].StringValue;
                                        mainData.Groups[iGr].Stats.statsCustomVariableString[cvd_i] = sValue;
                                        break; //out of the var_i loop
                                    }
                                }
                            }
                            // -1 is passed for the ID that is not being matched; the callee ORs
                            // the group test and the phase test.
                            SetGroupPhaseCustomParameterValueForAllObjects(
                                mainData.Groups[iGr].ID, -1, dValue, sValue, cvd_i, mainData);
                        }
                    }
                    else if (aCVD.customVariableScopeData.IsAppliesToPhases)
                    {
                        for (int iGr = 0; iGr < mainData.Phases.Count; iGr++)
                        {
                            double dValue = 0;
                            string sValue = "";
                            for (int var_i = 0; var_i < mainData.Phases[iGr].CustomVariables.Count; var_i++)
                            {
                                if (mainData.Phases[iGr].CustomVariables[var_i].IDdescription == aCVD.ID)
                                {
                                    if (bIsDouble)
                                    {
                                        dValue = mainData.Phases[iGr].CustomVariables[var_i].DoubleValue;
                                        mainData.Phases[iGr].Stats.statsCustomVariableDoubles[cvd_i] = dValue;
                                        break; //out of the var_i loop
                                    }
                                    else
                                    {
                                        sValue = mainData.Phases[iGr].CustomVariables[var_i].StringValue;
                                        mainData.Phases[iGr].Stats.statsCustomVariableString[cvd_i] = sValue;
                                        break; //out of the var_i loop
                                    }
                                }
                            }
                            SetGroupPhaseCustomParameterValueForAllObjects(
                                -1, mainData.Phases[iGr].ID, dValue, sValue, cvd_i, mainData);
                        }
                    }
                }
            }

            MainDataStructure.errorString = "Basic Stats Variables Calculation BP9";
            #endregion

            MainDataStructure.errorString = "";
        }

        /// <summary>
        /// Writes one custom value slot on every node, route, block, city item and general object
        /// in the given group or phase, and on their floors. Both the double slot and the string
        /// slot are overwritten, whatever the variable's type. Each list touched must already hold
        /// at least cvdIndex + 1 entries.
        /// </summary>
        private static void SetGroupPhaseCustomParameterValueForAllObjects(long groupID, long phaseID, double doubleVal,
                                                                      string stringVal, int cvdIndex,
                                                                      MainDataStructure mainData)
        {
            foreach (var nodeData in mainData.Nodes)
            {
                if (nodeData.GroupID == groupID || nodeData.PhaseID == phaseID)
                {
                    nodeData.Stats.statsCustomVariableDoubles[cvdIndex] = doubleVal;
                    nodeData.Stats.statsCustomVariableString[cvdIndex] = stringVal;
                }
            }
            foreach (var routeData in mainData.Routes)
            {
                if (routeData.GroupID == groupID || routeData.PhaseID == phaseID)
                {
                    routeData.Stats.statsCustomVariableDoubles[cvdIndex] = doubleVal;
                    routeData.Stats.statsCustomVariableString[cvdIndex] = stringVal;
                }
            }
            foreach (var blockData in mainData.Blocks)
            {
                if (blockData.GroupID == groupID || blockData.PhaseID == phaseID)
                {
                    // Building and PerimeterMixedUse blocks set both the floor or subdivision and
                    // each of its mixed-use floors. Mixed blocks set their MixedUseFloorData
                    // entries.
                    if (blockData.Type == BlockData.BlockTypes.Building ||
                        blockData.Type == BlockData.BlockTypes.PerimeterMixedUse)
                    {
                        List<FloorData> floors = blockData.GetAllFloorsAndSubdivisions().ToList();

                        foreach (var floor in floors)
                        {
                            foreach (var mixedFloor in floor.mixedUseFloors)
                            {
                                mixedFloor.Stats.statsCustomVariableDoubles[cvdIndex] = doubleVal;
                                mixedFloor.Stats.statsCustomVariableString[cvdIndex] = stringVal;
                            }
                            floor.Stats.statsCustomVariableDoubles[cvdIndex] = doubleVal;
                            floor.Stats.statsCustomVariableString[cvdIndex] = stringVal;
                        }
                    }
                    else if (blockData.Type == BlockData.BlockTypes.Mixed)
                    {
                        foreach (FloorData floor in blockData.MixedUseFloorData)
                        {
                            floor.Stats.statsCustomVariableDoubles[cvdIndex] = doubleVal;
                            floor.Stats.statsCustomVariableString[cvdIndex] = stringVal;
                        }
                    }

                    blockData.Stats.statsCustomVariableDoubles[cvdIndex] = doubleVal;
                    blockData.Stats.statsCustomVariableString[cvdIndex] = stringVal;
                }
            }
            foreach (var cityItemData in mainData.CityItems)
            {
                if (cityItemData.GroupID == groupID || cityItemData.PhaseID == phaseID)
                {
                    // City items set their floors and their block data, not the city item object
                    // itself.
                    foreach (FloorData floor in cityItemData.CityItemBlockData.MixedUseFloorData)
                    {
                        floor.Stats.statsCustomVariableDoubles[cvdIndex] = doubleVal;
                        floor.Stats.statsCustomVariableString[cvdIndex] = stringVal;
                    }

                    cityItemData.CityItemBlockData.Stats.statsCustomVariableDoubles[cvdIndex] = doubleVal;
                    cityItemData.CityItemBlockData.Stats.statsCustomVariableString[cvdIndex] = stringVal;
                }
            }
            foreach (var generalObjectData in mainData.GeneralObjects)
            {
                if (generalObjectData.GroupID == groupID || generalObjectData.PhaseID == phaseID)
                {
                    generalObjectData.Stats.statsCustomVariableDoubles[cvdIndex] = doubleVal;
                    generalObjectData.Stats.statsCustomVariableString[cvdIndex] = stringVal;
                }
            }
        }

        /// <summary>
        /// Builds one floor's stats from its own fields. A floor with no land use is left reset:
        /// all zeros and all flags false.
        /// </summary>
        private static void CalculateBasicStatsVariablesForFloorData(MainDataStructure mainData, FloorData floorData)
        {
            if (floorData.isLandUseNone)
            {
                floorData.Stats.ResetStats();
                return;
            }

            floorData.Stats.ResetStats();

            // Footprint equals GFA here. Floors of Mixed blocks and of city items overwrite it
            // afterwards with their share of BlockArea.
            floorData.Stats.statsFootPrint = floorData.GFA;

            if (floorData.isLandUseNone)
            {
                floorData.Stats.statsGFA = 0;
                floorData.Stats.statsNFA = 0;
            }
            else
            {
                floorData.Stats.statsGFA = floorData.GFA;
                floorData.Stats.statsNFA = floorData.NetFloorArea;
            }

            floorData.Stats.statsNumberOfUnits = floorData.NumberOfUnits;

            // Population is either estimated from the defaults or taken as the entered
            // OccupancyNumber.
            if (floorData.isOccupancyEstimated)
            {
                floorData.Stats.statsPopulation = floorData.GetEstimatedOccupancy(mainData.Defaults);
            }
            else
            {
                floorData.Stats.statsPopulation = floorData.OccupancyNumber;
            }

            // The use flags are checked independently, so a floor flagged both retail and
            // residential fills both splits with the same GFA and NFA.
            if (floorData.isRetail)
            {
                floorData.Stats.statsRetailGFA = floorData.GFA;
                floorData.Stats.statsRetailNFA = floorData.NetFloorArea;
            }

            if (floorData.isResidential)
            {
                floorData.Stats.statsResGFA = floorData.GFA;
                floorData.Stats.statsResNFA = floorData.NetFloorArea;
                floorData.Stats.statsNumberOfResUnits = floorData.NumberOfUnits;
                // Residential population mirrors the population just chosen above.
                floorData.Stats.statsResPopulation = floorData.Stats.statsPopulation;
            }

            if (floorData.isB1)
            {
                floorData.Stats.statsB1GFA = floorData.GFA;
                floorData.Stats.statsB1NFA = floorData.NetFloorArea;
            }

            // With default resource use, embodied CO2 comes from the default floor use for this
            // floor, given its GFA and unit count.
            if (floorData.isResourceUseDefault)
            {
                floorData.Stats.statsEmbodiedCO2 = mainData.Defaults.GetDefaultFloorUse(floorData).GetEmbodiedCO2(floorData.GFA, floorData.NumberOfUnits);
            }
            else
            {
                floorData.Stats.statsEmbodiedCO2 = floorData.GetEmbodiedCO2();
            }
            floorData.Stats.statsParkingSpaces = floorData.GetCarParkSpaces(null, mainData.Defaults);
            // Habitable rooms are units × HabitableNumber, e.g. 10 units × 3 = 30. They stay zero
            // for non-residential floors and for floors without units.
            if (floorData.isResidential)
            {
                if (floorData.NumberOfUnits > 0)
                {
                    floorData.Stats.statsHabRooms = floorData.NumberOfUnits * floorData.HabitableNumber;
                }
            }

            // A fresh object is handed to CopyResourceUseData together with ResourceTotal, rather
            // than pointing the stats at ResourceTotal itself.
            floorData.Stats.statsResourceUseData = new ResourceUseData();
            ResourceUseData.CopyResourceUseData(floorData.ResourceTotal, floorData.Stats.statsResourceUseData);
            ResourceUseData ResResourceUse = new ResourceUseData();
            // The residential and business objects stay as newly built unless the floor is
            // residential, or its Use is B1Industrial, B2Industrial or B8Industrial.
            if (floorData.isResidential)
            {
                ResourceUseData.CopyResourceUseData(floorData.ResourceTotal, ResResourceUse);
            }
            ResourceUseData BusinessResourceUse = new ResourceUseData();
            if (floorData.Use == FloorData.UseTypes.B1Industrial || floorData.Use == FloorData.UseTypes.B2Industrial || floorData.Use == FloorData.UseTypes.B8Industrial)
            {
                ResourceUseData.CopyResourceUseData(floorData.ResourceTotal, BusinessResourceUse);
            }
            // Same three-way split by recycle fraction as in the block loop.
            floorData.Stats.statsRecycledRefuse = 
                (mainData.Settings.EnvironmentalSettings.RecycleFractionResidential * ResResourceUse.Refuse) +
                (mainData.Settings.EnvironmentalSettings.RecycleFractionBusiness * BusinessResourceUse.Refuse) +
                (mainData.Settings.EnvironmentalSettings.RecycleFractionOther * (floorData.Stats.statsResourceUseData.Refuse - ResResourceUse.Refuse - BusinessResourceUse.Refuse));
            // Uses the stats-based overload with the floor's own Movement and the stats just set.
            floorData.Stats.statsCO2Emissions = GetCO2Emissions(mainData.Settings, floorData.Movement, floorData.Stats);
        }

        /// <summary>
        /// Samples the block-level FloorDataBlock at the midpoint of each half-hour slot, passing
        /// the block type. Slot 18 is tested at 24 / 48 × 18.5 = 9.25 hours.
        /// </summary>
        private static bool[] GetOccupancyFlagArray(BlockData blockData, DefaultsData defaults)
        {
            bool[] avOut = new bool[N_OCCUPANCY_FLAG_POINTS];

            for (int iFlag = 0; iFlag <= N_OCCUPANCY_FLAG_POINTS - 1; iFlag++)
            {
                avOut[iFlag] = blockData.FloorDataBlock.GetIsOccupied(
                    24.0 / N_OCCUPANCY_FLAG_POINTS * ((double)(iFlag) + (((double)(1)) / 2)), 
                    defaults, blockData.Type);
            }
            return avOut;
        }

        /// <summary>
        /// Same sampling for a single floor; a floor with no land use gives all false. The block is
        /// used only for its type.
        /// </summary>
        public static bool[] GetOccupancyFlagArray(FloorData floorData, BlockData blockData, DefaultsData defaults)
        {
            bool[] avOut = new bool[N_OCCUPANCY_FLAG_POINTS];

            if (floorData.isLandUseNone)
            {
                for (int iFlag = 0; iFlag < N_OCCUPANCY_FLAG_POINTS; iFlag++)
                {
                    avOut[iFlag] = false;
                }
            }
            else
            {
                for (int iFlag = 0; iFlag < N_OCCUPANCY_FLAG_POINTS; iFlag++)
                {
                    avOut[iFlag] = floorData.GetIsOccupied(
                        24.0 / N_OCCUPANCY_FLAG_POINTS * ((double)(iFlag) + (((double)(1)) / 2)), 
                        defaults, blockData.Type);
                }
            }
            return avOut;
        }

        /// <summary>
        /// Converts flags to hours as the occupied fraction of 24: 18 of 48 slots set gives 9.0. A
        /// null array gives 0. An empty array gives 0.0 / 0, which is NaN.
        /// </summary>
        public static double GetHoursOfActivity(bool[] OccupancyFlag)
        {
            if (OccupancyFlag == null)
            {
                return 0;
            }

            double dHours = 0;

            for (int iFlag = 0; iFlag < OccupancyFlag.Length; iFlag++)
            {
                if (OccupancyFlag[iFlag])
                {
                    dHours++;
                }
            }

            return 24.0 * dHours / OccupancyFlag.Length;
        }

        /// <summary>
        /// CO2 from a stats instance. It sums: net electricity (Electrical - OnSite), gas and other
        /// use, each times its factor; recycled and unrecycled refuse; trips × average trip length
        /// × factor per length; and per residential person and unit. Electrical 100, OnSite 20 and
        /// factor 0.5 give 40 for the first term. Refuse 50 with 44 recycled leaves 6 unrecycled.
        /// </summary>
        public static double GetCO2Emissions(SettingsData Settings, MovementData Movement, StatsData statsData)
        {
            return (statsData.statsResourceUseData.Electrical - statsData.statsResourceUseData.OnSite) * Settings.EnvironmentalSettings.EnviroCO2Electricity +
                statsData.statsResourceUseData.Gas * Settings.EnvironmentalSettings.EnviroCO2Gas +
                statsData.statsResourceUseData.Other * Settings.EnvironmentalSettings.EnviroCO2Other +
                statsData.statsRecycledRefuse * Settings.EnvironmentalSettings.EnviroCO2Recycled +
                Math.Max(0,statsData.statsResourceUseData.Refuse - statsData.statsRecycledRefuse) * Settings.EnvironmentalSettings.EnviroCO2Unrecycled +
                Movement.TripGenerationDaily.statsTotalTripNumber * Settings.EnvironmentalSettings.EnviroAverageTripLength *
                    Settings.EnvironmentalSettings.EnviroCO2PerTripLength + 
                    statsData.statsResPopulation * Settings.EnvironmentalSettings.EnviroCO2PerResPerson + 
                    statsData.statsNumberOfResUnits * Settings.EnvironmentalSettings.EnviroCO2PerResUnit;
        }

        /// <summary>
        /// CO2 straight from a floor's ResourceTotal. Electricity is not reduced by OnSite. One
        /// recycle fraction is chosen by use, with residential checked before the industrial uses.
        /// The residential person and unit terms apply only to residential floors, with population
        /// taken from GetPopulation.
        /// </summary>
        public static double GetCO2Emissions(SettingsData Settings, DefaultsData Defaults, FloorData floorData)
        {
            double Em = 0;
            Em += floorData.ResourceTotal.Electrical * Settings.EnvironmentalSettings.EnviroCO2Electricity +
                floorData.ResourceTotal.Gas * Settings.EnvironmentalSettings.EnviroCO2Gas +
                floorData.ResourceTotal.Other * Settings.EnvironmentalSettings.EnviroCO2Other;
            double dRecycled = 0;

            // For example, refuse 40 at a residential fraction of 0.5 gives 20 recycled and 20
            // unrecycled.
            if (floorData.isResidential)
            {
                dRecycled = Settings.EnvironmentalSettings.RecycleFractionResidential * floorData.ResourceTotal.Refuse;

            }
            else if (floorData.Use == FloorData.UseTypes.B1Industrial || floorData.Use == FloorData.UseTypes.B2Industrial || floorData.Use == FloorData.UseTypes.B8Industrial)
            {
                dRecycled = Settings.EnvironmentalSettings.RecycleFractionBusiness * floorData.ResourceTotal.Refuse;
            }
            else
            {
                dRecycled = Settings.EnvironmentalSettings.RecycleFractionOther * floorData.ResourceTotal.Refuse;
            }
            Em += dRecycled * Settings.EnvironmentalSettings.EnviroCO2Recycled +
                Math.Max(0,floorData.ResourceTotal.Refuse - dRecycled) * Settings.EnvironmentalSettings.EnviroCO2Unrecycled +
                floorData.Movement.TripGenerationDaily.statsTotalTripNumber * Settings.EnvironmentalSettings.EnviroAverageTripLength *
                    Settings.EnvironmentalSettings.EnviroCO2PerTripLength;

            if (floorData.isResidential)
            {
                double dOut;
                Em += floorData.GetPopulation(Defaults, out dOut) * Settings.EnvironmentalSettings.EnviroCO2PerResPerson +
                    floorData.NumberOfUnits * Settings.EnvironmentalSettings.EnviroCO2PerResUnit;
            }

            return Em;
        }

        /// <summary>
        /// Trip term only: trips × average trip length × CO2 per length, e.g. 200 × 5 × 0.1 = 100.
        /// </summary>
        public static double GetCO2Emissions(SettingsData Settings, MovementData Movement)
        {
            return Movement.TripGenerationDaily.statsTotalTripNumber * Settings.EnvironmentalSettings.EnviroAverageTripLength *
                    Settings.EnvironmentalSettings.EnviroCO2PerTripLength;
        }

        /// <summary>
        /// Tells SetCustomStats which scope flag of a descriptor to test. None matches no flag, so
        /// nothing would be stored.
        /// </summary>
        private enum ParentObjectType
        {
            None,
            Node,
            Route,
            Block,
            Floor,
            CityItem,
            Group,
            Phase
        }

        /// <summary>
        /// Zeros the existing custom slots, then appends zero and empty entries until the lists
        /// match the descriptor count: with 5 descriptors and 3 slots, 2 are added. Lists longer
        /// than the count are not shrunk. The string list is indexed alongside the doubles, so it
        /// must be at least as long.
        /// </summary>
        private void ResetCustomStats()
        {
            for (int var_i = 0; var_i < statsCustomVariableDoubles.Count; var_i++)
            {
                statsCustomVariableDoubles[var_i] = 0;
                statsCustomVariableString[var_i] = "";
            }

            int Diff = CustomData.Instance.UserCustomVariables.Count - statsCustomVariableDoubles.Count;

            for (int i = 0; i < Diff; i++)
            {
                statsCustomVariableDoubles.Add(0);
                statsCustomVariableString.Add("");
            }
        }

        /// <summary>
        /// Adds each variable in CVDC to the slot of its descriptor, found by matching ID, when
        /// that descriptor applies to parentObjectType. Doubles accumulate, so callers run
        /// ResetCustomStats first; strings overwrite.
        /// </summary>
        private void SetCustomStats(CustomVariableDataCollection CVDC, ParentObjectType parentObjectType)
        {
            for (int i = 0; i < CVDC.Count; i++)
            {
                for (int j = 0; j < CustomData.Instance.UserCustomVariables.Count; j++)
                {
                    if (CustomData.Instance.UserCustomVariables[j].ID == CVDC[i].IDdescription)
                    {
                        CustomVariableDesciptionData aCVER = CustomData.Instance.UserCustomVariables[j];

                        bool bProcess = ((parentObjectType == ParentObjectType.Floor && aCVER.customVariableScopeData.IsAppliesToFloors) ||
                                         (parentObjectType == ParentObjectType.Block && aCVER.customVariableScopeData.IsAppliesToBlocks) ||
                                         (parentObjectType == ParentObjectType.Node && aCVER.customVariableScopeData.IsAppliesToNodes) ||
                                         (parentObjectType == ParentObjectType.Route && aCVER.customVariableScopeData.IsAppliesToRoutes) ||
                                         (parentObjectType == ParentObjectType.CityItem && aCVER.customVariableScopeData.IsAppliesToCityItems) ||
                                         (parentObjectType == ParentObjectType.Group && aCVER.customVariableScopeData.IsAppliesToGroups) ||
                                         (parentObjectType == ParentObjectType.Phase && aCVER.customVariableScopeData.IsAppliesToPhases));

                        // The type test uses the value's own VariableDataType, not the
                        // descriptor's DataType.
                        bool bIsDouble = (CVDC[i].VariableDataType == CustomVariableDesciptionData.CustomDataTypes.Double);

                        if (bProcess)
                        {
                            if (bIsDouble)
                            {
                                // Storing a double clears the string slot at the same index.
                                statsCustomVariableDoubles[j] += CVDC[i].DoubleValue;
                                statsCustomVariableString[j] = "";
                            }
                            else
                            {
                                statsCustomVariableString[j] = CVDC[i].GetStringValue();
                            }
                        }
                        // Stops at the first descriptor with this ID, even when its scope test
                        // failed.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Values every cost item in two passes over the same tree. The first pass covers items
        /// whose isConstructionSaleRental is true, merged with AddStats(…, true, false); the second
        /// covers the rest, with AddStats(…, false, true). Within each pass the order is groups,
        /// phases, trees, city items, nodes, routes, blocks, then the main model's own items.
        /// Totals are cleared only at the start, so the second pass adds onto the first.
        /// </summary>
        public static void ComputeAppraisalValues(MainDataStructure mainData)
        {
            MainDataStructure.errorString = "ComputeAppraisalValues BP1";
            // Only the main, group and phase totals are cleared here; objects clear their own
            // during the first pass.
            mainData.CostsValues.ClearStats();

            for (int i = 0; i < mainData.Groups.Count; i++)
            {
                mainData.Groups[i].CostsValues.ClearStats();
            }

            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                mainData.Phases[i].CostsValues.ClearStats();
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP2";

            for (int i = 0; i < mainData.Groups.Count; i++)
            {
                ComputeAppraisalValues(mainData.Groups[i].CostsValues, mainData.Groups[i].DefaultCostsValues, mainData.Groups[i], true, mainData, -1);
                // Group and phase totals go into the main model before any object is merged into
                // them in this pass. Each object is also merged into the main model directly.
                mainData.CostsValues.AddStats(mainData.Groups[i].CostsValues, true, false);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP3";

            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                // Phases pass their own ID as the parent phase; groups and the main model pass -1.
                ComputeAppraisalValues(mainData.Phases[i].CostsValues, mainData.Phases[i].DefaultCostsValues, mainData.Phases[i], true, mainData, mainData.Phases[i].ID);
                mainData.CostsValues.AddStats(mainData.Phases[i].CostsValues, true, false);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP4";

            for (int i = 0; i < mainData.Trees.Count; i++)
            {
                mainData.Trees[i].CostsValues.ClearStats();
                // A tree's group or phase may be missing, in which case that merge is skipped. The
                // main model always receives the tree.
                ComputeAppraisalValues(mainData.Trees[i].CostsValues, mainData.Trees[i].DefaultCostsValues, mainData.Trees[i], true, mainData, mainData.Trees[i].PhaseID);
                GroupData treeGroup = mainData.Groups.GetGroupFromID(mainData.Trees[i].GroupID);
                if (treeGroup != null)
                {
                    treeGroup.CostsValues.AddStats(mainData.Trees[i].CostsValues, true, false);
                }
                PhaseData treePhase = mainData.Phases.GetPhaseFromID(mainData.Trees[i].PhaseID);
                if (treePhase != null)
                {
                    treePhase.CostsValues.AddStats(mainData.Trees[i].CostsValues, true, false);
                }
                mainData.CostsValues.AddStats(mainData.Trees[i].CostsValues, true, false);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP5";

            for (int iCityItem = 0; iCityItem < mainData.CityItems.Count; iCityItem++)
            {
                mainData.CityItems[iCityItem].CityItemBlockData.CostsValues.ClearStats();
                ComputeAppraisalValues(
                    mainData.CityItems[iCityItem].CityItemBlockData.CostsValues,
                    mainData.CityItems[iCityItem].CityItemBlockData.DefaultCostsValues,
                    mainData.CityItems[iCityItem].CityItemBlockData, true, mainData,
                    mainData.CityItems[iCityItem].PhaseID);
                // Floors with no land use are skipped, and their collections are not cleared.
                for (int iFloor = 0;
                     iFloor <= mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData.Count - 1;
                     iFloor++)
                {
                    if (!mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor].isLandUseNone)
                    {
                        mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor].CostsValues.
                            ClearStats();
                        // City item floors pass the city item's block data as parent block and 0
                        // as basement index.
                        ComputeAppraisalValues(
                            mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor].CostsValues,
                            mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor].DefaultCostsValues,
                            null,
                            mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor], true,
                            mainData.CityItems[iCityItem].CityItemBlockData, mainData, 0, mainData.CityItems[iCityItem].PhaseID);
                        mainData.CityItems[iCityItem].CityItemBlockData.CostsValues.AddStats(
                            mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor].CostsValues,
                            true, false);
                    }
                }

                // These lookups have no null check and rely on the ID repair in
                // CalculateBasicStatsVariables.
                mainData.Groups.GetGroupFromID(mainData.CityItems[iCityItem].GroupID).CostsValues.AddStats(
                    mainData.CityItems[iCityItem].CityItemBlockData.CostsValues, true, false);
                mainData.Phases.GetPhaseFromID(mainData.CityItems[iCityItem].PhaseID).CostsValues.AddStats(
                    mainData.CityItems[iCityItem].CityItemBlockData.CostsValues, true, false);
                mainData.CostsValues.AddStats(mainData.CityItems[iCityItem].CityItemBlockData.CostsValues, true, false);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP6";

            for (int i = 0; i < mainData.Nodes.Count; i++)
            {
                mainData.Nodes[i].CostsValues.ClearStats();
                ComputeAppraisalValues(
                    mainData.Nodes[i].CostsValues, mainData.Nodes[i].DefaultCostsValues, mainData.Nodes[i],
                    true, mainData, mainData.Nodes[i].PhaseID);

                mainData.Groups.GetGroupFromID(mainData.Nodes[i].GroupID).CostsValues.AddStats(
                    mainData.Nodes[i].CostsValues, true, false);
                mainData.Phases.GetPhaseFromID(mainData.Nodes[i].PhaseID).CostsValues.AddStats(
                    mainData.Nodes[i].CostsValues, true, false);
                mainData.CostsValues.AddStats(mainData.Nodes[i].CostsValues, true, false);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP7";

            for (int i = 0; i < mainData.Routes.Count; i++)
            {
                mainData.Routes[i].CostsValues.ClearStats();
                mainData.Routes[i].StreetscapeCostsValues.ClearStats();
                // Routes also value their streetscape items, which are added into the route's
                // CostsValues.
                ComputeAppraisalValues(
                    mainData.Routes[i].CostsValues, mainData.Routes[i].DefaultCostsValues,
                    mainData.Routes[i].StreetscapeCostsValues, mainData.Routes[i], true, mainData, mainData.Routes[i].PhaseID);
                mainData.Groups.GetGroupFromID(mainData.Routes[i].GroupID).CostsValues.AddStats(
                    mainData.Routes[i].CostsValues, true, false);
                mainData.Phases.GetPhaseFromID(mainData.Routes[i].PhaseID).CostsValues.AddStats(
                    mainData.Routes[i].CostsValues, true, false);
                mainData.CostsValues.AddStats(mainData.Routes[i].CostsValues, true, false);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP8";

            for (int iBlock = 0; iBlock < mainData.Blocks.Count; iBlock++)
            {
                mainData.Blocks[iBlock].CostsValues.ClearStats();
                ComputeAppraisalValues(
                    mainData.Blocks[iBlock].CostsValues, mainData.Blocks[iBlock].DefaultCostsValues,
                    mainData.Blocks[iBlock], true, mainData, mainData.Blocks[iBlock].PhaseID);

                // Each floor is valued from the lowest basement up, with basement index -jFloor -
                // 1: floor -1 gives 0, floor -2 gives 1, and above-ground floor 0 gives -1.
                if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Building ||
                    mainData.Blocks[iBlock].Type == BlockData.BlockTypes.PerimeterMixedUse) // Check negative floors
                {
                    for (int jFloor = -mainData.Blocks[iBlock].NumberOfBasements;
                         jFloor <=
                         mainData.Blocks[iBlock].NumberOfFloors - 1;
                         jFloor++)
                    {
                        var pFloor = mainData.Blocks[iBlock].GetIndexedFloorData(jFloor);
                        // A Building floor with subdivisions values each subdivision and its
                        // mixed-use floors, summing the floors into the subdivision and the
                        // subdivision into the block. Otherwise the floor itself collects its
                        // mixed-use floors.
                        if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Building && pFloor.Subdivs.Count > 0)
                        {
                            for (int iSubdiv = 0; iSubdiv < pFloor.Subdivs.Count; iSubdiv++)
                            {
                                pFloor.Subdivs[iSubdiv].Data.CostsValues.ClearStats();
                                ComputeAppraisalValues(
                                    pFloor.Subdivs[iSubdiv].Data.CostsValues,
                                    pFloor.Subdivs[iSubdiv].Data.DefaultCostsValues,
                                    null,
                                    pFloor.Subdivs[iSubdiv].Data, true, mainData.Blocks[iBlock],
                                    mainData, -jFloor - 1, mainData.Blocks[iBlock].PhaseID);

                                foreach (var pMixedFloor in pFloor.Subdivs[iSubdiv].Data.mixedUseFloors)
                                {
                                    if (pMixedFloor.isLandUseNone == false)
                                    {
                                        pMixedFloor.CostsValues.ClearStats();
                                        ComputeAppraisalValues(
                                            pMixedFloor.CostsValues,
                                            pMixedFloor.DefaultCostsValues, null, pMixedFloor, true,
                                            mainData.Blocks[iBlock], mainData, -jFloor - 1, mainData.Blocks[iBlock].PhaseID);


                                        pFloor.Subdivs[iSubdiv].Data.CostsValues.AddStats(
                                            pMixedFloor.CostsValues, true, false);
                                    }
                                }

                                mainData.Blocks[iBlock].CostsValues.AddStats(pFloor.Subdivs[iSubdiv].Data.CostsValues,
                                                                             true, false);
                            }
                        }
                        else
                        {
                            pFloor.CostsValues.ClearStats();
                            ComputeAppraisalValues(
                                pFloor.CostsValues, pFloor.DefaultCostsValues, null, pFloor, true,
                                mainData.Blocks[iBlock], mainData, -jFloor - 1, mainData.Blocks[iBlock].PhaseID);

                            foreach (var pMixedFloor in pFloor.mixedUseFloors)
                            {
                                if (pMixedFloor.isLandUseNone == false)
                                {
                                    pMixedFloor.CostsValues.ClearStats();
                                    ComputeAppraisalValues(
                                        pMixedFloor.CostsValues,
                                        pMixedFloor.DefaultCostsValues, null, pMixedFloor, true, mainData.Blocks[iBlock],
                                        mainData, -jFloor - 1, mainData.Blocks[iBlock].PhaseID);


                                    pFloor.CostsValues.AddStats(pMixedFloor.CostsValues, true, false);
                                }
                            }

                            mainData.Blocks[iBlock].CostsValues.AddStats(pFloor.CostsValues, true, false);
                        }
                    }
                }
                else if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Mixed)
                {
                    // Mixed blocks value each entry that has a land use, with basement index 0.
                    for (int iFloor = 0; iFloor <= mainData.Blocks[iBlock].MixedUseFloorData.Count - 1; iFloor++)
                    {
                        if (!mainData.Blocks[iBlock].MixedUseFloorData[iFloor].isLandUseNone)
                        {
                            mainData.Blocks[iBlock].MixedUseFloorData[iFloor].CostsValues.ClearStats();
                            ComputeAppraisalValues(
                                mainData.Blocks[iBlock].MixedUseFloorData[iFloor].CostsValues,
                                mainData.Blocks[iBlock].MixedUseFloorData[iFloor].DefaultCostsValues,
                                null,
                                mainData.Blocks[iBlock].MixedUseFloorData[iFloor],
                                true, mainData.Blocks[iBlock], mainData, 0, mainData.Blocks[iBlock].PhaseID);

                            mainData.Blocks[iBlock].CostsValues.AddStats(
                                mainData.Blocks[iBlock].MixedUseFloorData[iFloor].CostsValues, true, false);
                        }
                    }
                }
                // A block whose group is not found contributes to no group in this pass and is
                // then moved to the first group. Phases are handled the same way. The main model
                // still receives the block.
                if (mainData.Groups.GroupIDExists(mainData.Blocks[iBlock].GroupID))
                {
                    mainData.Groups.GetGroupFromID(mainData.Blocks[iBlock].GroupID).CostsValues.AddStats(
                        mainData.Blocks[iBlock].CostsValues, true, false);
                }
                else
                {
                    mainData.Blocks[iBlock].GroupID = mainData.Groups[0].ID;
                }

                if (mainData.Phases.PhaseIDExists(mainData.Blocks[iBlock].PhaseID))
                {
                    mainData.Phases.GetPhaseFromID(mainData.Blocks[iBlock].PhaseID).CostsValues.AddStats(
                        mainData.Blocks[iBlock].CostsValues, true, false);
                }
                else
                {
                    mainData.Blocks[iBlock].PhaseID = mainData.Phases[0].ID;
                }
                mainData.CostsValues.AddStats(mainData.Blocks[iBlock].CostsValues, true, false);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP9";
            // In each pass the main model's own items are valued last, after every object has been
            // merged into it.
            ComputeAppraisalValues(mainData.CostsValues, mainData.DefaultCostsValues, mainData, true, mainData, -1);

            MainDataStructure.errorString = "ComputeAppraisalValues BP10";

            // Second pass: the same tree with isConstructionSaleRental false and the merge flags
            // swapped. Nothing is cleared.
            for (int iGroup = 0; iGroup <= mainData.Groups.Count - 1; iGroup++)
            {
                ComputeAppraisalValues(mainData.Groups[iGroup].CostsValues, mainData.Groups[iGroup].DefaultCostsValues, mainData.Groups[iGroup], false, mainData, -1);
                mainData.CostsValues.AddStats(mainData.Groups[iGroup].CostsValues, false, true);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP11";

            for (int iPhase = 0; iPhase <= mainData.Phases.Count - 1; iPhase++)
            {
                ComputeAppraisalValues(mainData.Phases[iPhase].CostsValues, mainData.Phases[iPhase].DefaultCostsValues, mainData.Phases[iPhase], false, mainData, mainData.Phases[iPhase].ID);
                mainData.CostsValues.AddStats(mainData.Phases[iPhase].CostsValues, false, true);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP12";

            // Tree merges skip a missing group or phase here too.
            for (int iTree = 0; iTree <= mainData.Trees.Count - 1; iTree++)
            {
                ComputeAppraisalValues(mainData.Trees[iTree].CostsValues, mainData.Trees[iTree].DefaultCostsValues, mainData.Trees[iTree], false, mainData, mainData.Trees[iTree].PhaseID);
                GroupData treeGroup = mainData.Groups.GetGroupFromID(mainData.Trees[iTree].GroupID);
                if (treeGroup != null)
                {
                    treeGroup.CostsValues.AddStats(mainData.Trees[iTree].CostsValues, false, true);
                }
                PhaseData treePhase = mainData.Phases.GetPhaseFromID(mainData.Trees[iTree].PhaseID);
                if (treePhase != null)
                {
                    treePhase.CostsValues.AddStats(mainData.Trees[iTree].CostsValues, false, true);
                }
                mainData.CostsValues.AddStats(mainData.Trees[iTree].CostsValues, false, true);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP13";
            for (int iCityItem = 0; iCityItem <= mainData.CityItems.Count - 1; iCityItem++)
            {
                ComputeAppraisalValues(mainData.CityItems[iCityItem].CityItemBlockData.CostsValues,
                                       mainData.CityItems[iCityItem].CityItemBlockData.DefaultCostsValues,
                                       mainData.CityItems[iCityItem].CityItemBlockData, false, mainData, mainData.CityItems[iCityItem].PhaseID);

                for (int iFloor = 0; iFloor <= mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData.Count - 1; iFloor++)
                {
                    if (!mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor].isLandUseNone)
                    {
                        ComputeAppraisalValues(
                            mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor].CostsValues,
                            mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor].DefaultCostsValues,
                            null,
                            mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor], false,
                            mainData.CityItems[iCityItem].CityItemBlockData, mainData, 0, mainData.CityItems[iCityItem].PhaseID);

                        mainData.CityItems[iCityItem].CityItemBlockData.CostsValues.AddStats(
                            mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[iFloor].CostsValues, false,
                            true);
                    }
                }
                mainData.Groups.GetGroupFromID(mainData.CityItems[iCityItem].GroupID).CostsValues.AddStats(mainData.CityItems[iCityItem].CityItemBlockData.CostsValues, false, true);
                mainData.Phases.GetPhaseFromID(mainData.CityItems[iCityItem].PhaseID).CostsValues.AddStats(mainData.CityItems[iCityItem].CityItemBlockData.CostsValues, false, true);
                mainData.CostsValues.AddStats(mainData.CityItems[iCityItem].CityItemBlockData.CostsValues, false, true);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP14";

            for (int i = 0; i < mainData.Nodes.Count; i++)
            {
                ComputeAppraisalValues(mainData.Nodes[i].CostsValues, mainData.Nodes[i].DefaultCostsValues, mainData.Nodes[i], false, mainData, mainData.Nodes[i].PhaseID);
                mainData.Groups.GetGroupFromID(mainData.Nodes[i].GroupID).CostsValues.AddStats(mainData.Nodes[i].CostsValues, false, true);
                mainData.Phases.GetPhaseFromID(mainData.Nodes[i].PhaseID).CostsValues.AddStats(mainData.Nodes[i].CostsValues, false, true);
                mainData.CostsValues.AddStats(mainData.Nodes[i].CostsValues, false, true);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP15";

            for (int i = 0; i < mainData.Routes.Count; i++)
            {
                ComputeAppraisalValues(mainData.Routes[i].CostsValues, mainData.Routes[i].DefaultCostsValues, mainData.Routes[i], false, mainData, mainData.Routes[i].PhaseID);
                mainData.Groups.GetGroupFromID(mainData.Routes[i].GroupID).CostsValues.AddStats(mainData.Routes[i].CostsValues, false, true);
                mainData.Phases.GetPhaseFromID(mainData.Routes[i].PhaseID).CostsValues.AddStats(mainData.Routes[i].CostsValues, false, true);
                mainData.CostsValues.AddStats(mainData.Routes[i].CostsValues, false, true);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP16";

            for (int iBlock = 0; iBlock < mainData.Blocks.Count; iBlock++)
            {
                // Blocks in the second pass walk floors, subdivisions and mixed floors as in the
                // first, but nothing is cleared and the group and phase lookups have no null
                // check.
                ComputeAppraisalValues(mainData.Blocks[iBlock].CostsValues, mainData.Blocks[iBlock].DefaultCostsValues,
                                       mainData.Blocks[iBlock], false, mainData, mainData.Blocks[iBlock].PhaseID);

                if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Building ||
                    mainData.Blocks[iBlock].Type == BlockData.BlockTypes.PerimeterMixedUse) // Check negative floors
                {
                    for (int j = -mainData.Blocks[iBlock].NumberOfBasements; j <= mainData.Blocks[iBlock].NumberOfFloors - 1; j++)
                    {
                        var pFloor = mainData.Blocks[iBlock].GetIndexedFloorData(j);
                        if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Building && pFloor.Subdivs.Count > 0)
                        {
                            for (int k = 0; k < pFloor.Subdivs.Count; k++)
                            {
                                ComputeAppraisalValues(
                                    pFloor.Subdivs[k].Data.CostsValues, pFloor.Subdivs[k].Data.DefaultCostsValues,
                                    null,
                                    pFloor.Subdivs[k].Data, false, mainData.Blocks[iBlock], mainData, -j - 1, mainData.Blocks[iBlock].PhaseID);

                                foreach (var pMixedFloor in pFloor.Subdivs[k].Data.mixedUseFloors)
                                {
                                    if (pMixedFloor.isLandUseNone == false)
                                    {
                                        ComputeAppraisalValues(
                                            pMixedFloor.CostsValues,
                                            pMixedFloor.DefaultCostsValues, null,
                                            pMixedFloor, false, mainData.Blocks[iBlock], mainData, -j - 1, mainData.Blocks[iBlock].PhaseID);

                                        pFloor.Subdivs[k].Data.CostsValues.AddStats(
                                            pMixedFloor.CostsValues, false, true);
                                    }
                                }

                                mainData.Blocks[iBlock].CostsValues.AddStats(pFloor.Subdivs[k].Data.CostsValues, false, true);
                            }
                        }
                        else
                        {
                            ComputeAppraisalValues(
                                pFloor.CostsValues, pFloor.DefaultCostsValues,
                                null,
                                pFloor, false, mainData.Blocks[iBlock], mainData, -j - 1, mainData.Blocks[iBlock].PhaseID);

                            foreach (var pMixedFloor in pFloor.mixedUseFloors)
                            {
                                if (pMixedFloor.isLandUseNone == false)
                                {
                                    ComputeAppraisalValues(
                                        pMixedFloor.CostsValues,
                                        pMixedFloor.DefaultCostsValues, null, pMixedFloor, false,
                                        mainData.Blocks[iBlock], mainData, -j - 1, mainData.Blocks[iBlock].PhaseID);

                                    pFloor.CostsValues.AddStats(pMixedFloor.CostsValues, false, true);
                                }
                            }

                            mainData.Blocks[iBlock].CostsValues.AddStats(pFloor.CostsValues, false, true);
                        }
                    }
                }
                else if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Mixed)
                {
                    for (int j = 0; j <= mainData.Blocks[iBlock].MixedUseFloorData.Count - 1; j++)
                    {
                        if (!mainData.Blocks[iBlock].MixedUseFloorData[j].isLandUseNone)
                        {
                            ComputeAppraisalValues(
                                mainData.Blocks[iBlock].MixedUseFloorData[j].CostsValues,
                                mainData.Blocks[iBlock].MixedUseFloorData[j].DefaultCostsValues,
                                null,
                                mainData.Blocks[iBlock].MixedUseFloorData[j],
                                false, mainData.Blocks[iBlock], mainData, 0, mainData.Blocks[iBlock].PhaseID);

                            mainData.Blocks[iBlock].CostsValues.AddStats(
                                mainData.Blocks[iBlock].MixedUseFloorData[j].CostsValues, false, true);
                        }
                    }
                }
                mainData.Groups.GetGroupFromID(mainData.Blocks[iBlock].GroupID).CostsValues.AddStats(mainData.Blocks[iBlock].CostsValues, false, true);
                mainData.Phases.GetPhaseFromID(mainData.Blocks[iBlock].PhaseID).CostsValues.AddStats(mainData.Blocks[iBlock].CostsValues, false, true);
                mainData.CostsValues.AddStats(mainData.Blocks[iBlock].CostsValues, false, true);
            }

            MainDataStructure.errorString = "ComputeAppraisalValues BP17";
            // Last step of the second pass.
            ComputeAppraisalValues(mainData.CostsValues, mainData.DefaultCostsValues, mainData, false, mainData, -1);
            MainDataStructure.errorString = "";
        }

        /// <summary>
        /// Shorthand for objects without streetscape items or a parent block; the basement index is
        /// -1.
        /// </summary>
        private static void ComputeAppraisalValues(
            CostValueItemCollectionData CostsValues, CostValueItemCollectionData DefaultCostsValues, object ParentObject,
            bool isConstructionSaleRental, MainDataStructure mainData, long ParentPhaseID)
        {
            ComputeAppraisalValues(CostsValues, DefaultCostsValues, null, ParentObject, isConstructionSaleRental, null, mainData, -1, ParentPhaseID);
        }

        /// <summary>
        /// Shorthand for routes: streetscape items but no parent block.
        /// </summary>
        private static void ComputeAppraisalValues(
            CostValueItemCollectionData CostsValues, CostValueItemCollectionData DefaultCostsValues,
            CostValueItemCollectionData StreetscapeCostsValues, object ParentObject,
            bool isConstructionSaleRental, MainDataStructure mainData, long ParentPhaseID)
        {
            ComputeAppraisalValues(CostsValues, DefaultCostsValues, StreetscapeCostsValues, ParentObject, isConstructionSaleRental, null, mainData, -1, ParentPhaseID);
        }

        /// <summary>
        /// Values one pass's items in up to three collections: CostsValues, DefaultCostsValues and,
        /// when given, StreetscapeCostsValues. Each matching item gets a total from ComputeValue, a
        /// date from ComputeDate and a present value from ComputeNetPresentValue at the appraisal
        /// rate. Included items go into their collection's totals, and default and streetscape
        /// items also into CostsValues.
        /// </summary>
        private static void ComputeAppraisalValues(
            CostValueItemCollectionData CostsValues, CostValueItemCollectionData DefaultCostsValues,
            CostValueItemCollectionData StreetscapeCostsValues, object ParentObject,
            bool isConstructionSaleRental, BlockData ParentBlock, MainDataStructure mainData, int BasementIndex, long ParentPhaseID)
        {
            for (int iCost = 0; iCost < CostsValues.Count; iCost++)
            {
                if (CostsValues[iCost].isConstructionSaleRental == isConstructionSaleRental)
                {
                    // During a residual search isRecomputeResidualizedValue is false. Every item
                    // in the model flagged isResidualized then takes the trial ResidualizedValue
                    // instead of a computed value.
                    if (isRecomputeResidualizedValue || (!(CostsValues[iCost].isResidualized)))
                    {
                        CostsValues[iCost].statsTotalValue = CostValueItemData.ComputeValue(CostsValues[iCost], ParentObject, mainData.Defaults, mainData.Settings, ParentBlock, BasementIndex);
                    }
                    else
                    {
                        CostsValues[iCost].statsTotalValue = ResidualizedValue;
                    }
                    // The date depends on mainData.Triggers, which CalculateAllStatsVariables
                    // recomputes and clamps before calling this.
                    CostsValues[iCost].statsTimingDate = CostValueItemData.ComputeDate(CostsValues[iCost], mainData.Triggers, mainData.Phases, mainData.Defaults.AppraisalStartingDate, ParentPhaseID);
                    CostsValues[iCost].statsTotalPresentValue = CostValueItemData.ComputeNetPresentValue(CostsValues[iCost], mainData.Defaults.AppraisalStartingDate, mainData.Defaults.AppraisalInterestRate);
                    if (CostsValues[iCost].isIncluded)
                    {
                        CostsValues.AddStats(CostsValues[iCost]);
                    }
                }
            }

            // Default items never take the residual value; they are always computed.
            for (int iCost = 0; iCost < DefaultCostsValues.Count; iCost++)
            {
                if (DefaultCostsValues[iCost].isConstructionSaleRental == isConstructionSaleRental)
                {
                    DefaultCostsValues[iCost].statsTotalValue = CostValueItemData.ComputeValue(DefaultCostsValues[iCost], ParentObject, mainData.Defaults, mainData.Settings, ParentBlock, BasementIndex);
                    DefaultCostsValues[iCost].statsTimingDate = CostValueItemData.ComputeDate(DefaultCostsValues[iCost], mainData.Triggers, mainData.Phases, mainData.Defaults.AppraisalStartingDate, ParentPhaseID);
                    DefaultCostsValues[iCost].statsTotalPresentValue = CostValueItemData.ComputeNetPresentValue(DefaultCostsValues[iCost], mainData.Defaults.AppraisalStartingDate, mainData.Defaults.AppraisalInterestRate);
                    if (DefaultCostsValues[iCost].isIncluded)
                    {
                        DefaultCostsValues.AddStats(DefaultCostsValues[iCost]);
                        CostsValues.AddStats(DefaultCostsValues[iCost]);
                    }
                }
            }

            if (StreetscapeCostsValues != null)
            {
                for (int iCost = 0; iCost <= StreetscapeCostsValues.Count - 1; iCost++)
                {
                    if (StreetscapeCostsValues[iCost].isConstructionSaleRental == isConstructionSaleRental)
                    {
                        StreetscapeCostsValues[iCost].statsTotalValue = CostValueItemData.ComputeValue(StreetscapeCostsValues[iCost], ParentObject, mainData.Defaults, mainData.Settings, ParentBlock, BasementIndex);

                        StreetscapeCostsValues[iCost].statsTimingDate = CostValueItemData.ComputeDate(StreetscapeCostsValues[iCost], mainData.Triggers, mainData.Phases, mainData.Defaults.AppraisalStartingDate, ParentPhaseID);

                        StreetscapeCostsValues[iCost].statsTotalPresentValue = CostValueItemData.ComputeNetPresentValue(StreetscapeCostsValues[iCost], mainData.Defaults.AppraisalStartingDate, mainData.Defaults.AppraisalInterestRate);
                        if (StreetscapeCostsValues[iCost].isIncluded)
                        {
                            StreetscapeCostsValues.AddStats(StreetscapeCostsValues[iCost]);
                            CostsValues.AddStats(StreetscapeCostsValues[iCost]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes default cost items at every level through UpdateFromDefaults, and route
        /// streetscape items through UpdateFromRoute. Mixed-use floors of Building and
        /// PerimeterMixedUse blocks pass true as the second argument, where every other call passes
        /// false.
        /// </summary>
        public static void UpdateAppraisalDefaultCostItems(MainDataStructure mainData)
        {
            mainData.DefaultCostsValues.UpdateFromDefaults(mainData, false, mainData);

            for (int iGroup = 0; iGroup <= mainData.Groups.Count - 1; iGroup++)
            {
                mainData.Groups[iGroup].DefaultCostsValues.UpdateFromDefaults(mainData, false, mainData.Groups[iGroup]);
            }

            for (int iPhase = 0; iPhase <= mainData.Phases.Count - 1; iPhase++)
            {
                mainData.Phases[iPhase].DefaultCostsValues.UpdateFromDefaults(mainData, false, mainData.Phases[iPhase]);
            }

            for (int iNode = 0; iNode <= mainData.Nodes.Count - 1; iNode++)
            {
                mainData.Nodes[iNode].DefaultCostsValues.UpdateFromDefaults(mainData, false, mainData.Nodes[iNode]);
            }

            for (int iRoutes = 0; iRoutes <= mainData.Routes.Count - 1; iRoutes++)
            {
                mainData.Routes[iRoutes].DefaultCostsValues.UpdateFromDefaults(mainData, false, mainData.Routes[iRoutes]);
                mainData.Routes[iRoutes].StreetscapeCostsValues.UpdateFromRoute(mainData, mainData.Routes[iRoutes]);
            }

            for (int iBlock = 0; iBlock < mainData.Blocks.Count; iBlock++)
            {
                mainData.Blocks[iBlock].DefaultCostsValues.UpdateFromDefaults(mainData, false, mainData.Blocks[iBlock]);
                if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Building ||
                    mainData.Blocks[iBlock].Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    List<FloorData> floors = mainData.Blocks[iBlock].GetAllFloorsAndSubdivisions().ToList();

                    foreach (var floor in floors)
                    {
                        foreach (var mixedFloor in floor.mixedUseFloors)
                        {
                            mixedFloor.DefaultCostsValues.UpdateFromDefaults(
                                mainData, true, mixedFloor);
                        }
                    }
                }
                else if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Mixed)
                {
                    for (int j = 0; j <= mainData.Blocks[iBlock].MixedUseFloorData.Count - 1; j++)
                    {
                        FloorData fData = mainData.Blocks[iBlock].MixedUseFloorData[j];
                        fData.DefaultCostsValues.UpdateFromDefaults(mainData, false, fData);
                    }
                }
            }

            // For city items, only their floors' default items are refreshed here.
            for (int iCityItem = 0; iCityItem < mainData.CityItems.Count; iCityItem++)
            {
                for (int j = 0; j < mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData.Count; j++)
                {
                    FloorData fData = mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData[j];
                    fData.DefaultCostsValues.UpdateFromDefaults(mainData, false, fData);
                }
            }
        }

        /// <summary>
        /// Finds the discount rate at which present income plus capitalized value minus cost is
        /// zero. NPV is evaluated at 0 and at MAX_IRR. If both have the same sign, or either is
        /// zero, the result is NaN. For example, NPV(0) = 500 and NPV(1e9) = -2000 bracket a root.
        /// Every exit revalues at the model's own rate, because ComputeNPV leaves the totals at the
        /// last trial rate.
        /// </summary>
        public static double ComputeIRR(MainDataStructure mainData)
        {
            // ComputeNPV takes only the rate, so the model reaches it through this static field.
            l_mainData = mainData;
            double d1 = 0;
            double f1 = ComputeNPV(d1), d2, f2;

            d2 = MAX_IRR;
            f2 = ComputeNPV(d2);

            if (f1 * f2 >= 0)
            {
                ComputeAppraisalValues(mainData);
                return double.NaN;
            }

            try
            {
                // Reached only with ends of opposite sign, and run with tolerance 0.0001. Any
                // exception from the search gives NaN.
                double irr = Inversions.zbrent(new Inversions.SingleArgumentFunction(ComputeNPV),
                                           d1, d1, f1, d2, f2, 0.0001, false);

                ComputeAppraisalValues(mainData);
                return irr;
            }
            catch
            {
                ComputeAppraisalValues(mainData);
                return double.NaN;
            }
        }

        /// <summary>
        /// Sets the model's interest rate to DiscountRate, revalues everything, restores the rate
        /// and returns the present-value net position. The totals stay at DiscountRate until the
        /// next recompute.
        /// </summary>
        private static double ComputeNPV(double DiscountRate)
        {
            double DR = l_mainData.Defaults.AppraisalInterestRate;
            l_mainData.Defaults.AppraisalInterestRate = DiscountRate;
            ComputeAppraisalValues(l_mainData);
            l_mainData.Defaults.AppraisalInterestRate = DR;
            return l_mainData.CostsValues.statTotalPresentIncomePlusCapitalizedMinusCost;
        }

        /// <summary>
        /// Solves for the value of the one residualized cost item that makes the appraisal target
        /// equal AppraisalTargetValue. It finds the item, copies it, brackets and searches trial
        /// values, and expresses the result in the item's own input form to build sTypeString.
        /// Finally it restores the item from the copy. Returns NaN, with "N/A", when no item is
        /// flagged or no bracket or root is found.
        /// </summary>
        public static double ComputeAppraisalResidualCVI(MainDataStructure mainData, out string sTypeString, out double NPV)
        {
            sTypeString = "N/A";
            NPV = double.NaN;

            // Bracket ends: inf is 1e11 and small is 0.01.
            double inf = 100000000000;
            double small = 0.01;

            // The found item's parent object, block and basement index are needed later to compute
            // its per-unit or percentage base.
            object AccessParentObject = null;
            int AccessBasementIndex = -1;
            BlockData AccessParentBlock = null;

            CostValueItemData CVI = null;

            // Later matches overwrite earlier ones, so the last item wins in this scan order:
            // main, groups, phases, nodes, routes, city items, trees, blocks, block floors, city
            // item floors.
            for (int i = 0; i <= mainData.CostsValues.Count - 1; i++)
            {
                if (mainData.CostsValues[i].isResidualized)
                {
                    AccessParentObject = mainData;
                    CVI = mainData.CostsValues[i];
                }
            }

            for (int i = 0; i <= mainData.Groups.Count - 1; i++)
            {
                for (int j = 0; j <= mainData.Groups[i].CostsValues.Count - 1; j++)
                {
                    if (mainData.Groups[i].CostsValues[j].isResidualized)
                    {
                        AccessParentObject = mainData.Groups[i];
                        CVI = mainData.Groups[i].CostsValues[j];
                    }
                }
            }

            for (int i = 0; i <= mainData.Phases.Count - 1; i++)
            {
                for (int j = 0; j <= mainData.Phases[i].CostsValues.Count - 1; j++)
                {
                    if (mainData.Phases[i].CostsValues[j].isResidualized)
                    {
                        AccessParentObject = mainData.Phases[i];
                        CVI = mainData.Phases[i].CostsValues[j];
                    }
                }
            }

            for (int i = 0; i <= mainData.Nodes.Count - 1; i++)
            {
                for (int j = 0; j <= mainData.Nodes[i].CostsValues.Count - 1; j++)
                {
                    if (mainData.Nodes[i].CostsValues[j].isResidualized)
                    {
                        AccessParentObject = mainData.Nodes[i];
                        CVI = mainData.Nodes[i].CostsValues[j];
                    }
                }
            }

            for (int i = 0; i <= mainData.Routes.Count - 1; i++)
            {
                for (int j = 0; j <= mainData.Routes[i].CostsValues.Count - 1; j++)
                {
                    if (mainData.Routes[i].CostsValues[j].isResidualized)
                    {
                        AccessParentObject = mainData.Routes[i];
                        CVI = mainData.Routes[i].CostsValues[j];
                    }
                }
            }

            for (int iCityItem = 0; iCityItem <= mainData.CityItems.Count - 1; iCityItem++)
            {
                for (int i = 0; i <= mainData.CityItems[iCityItem].CityItemBlockData.CostsValues.Count - 1; i++)
                {
                    if (mainData.CityItems[iCityItem].CityItemBlockData.CostsValues[i].isResidualized)
                    {
                        // For city items the parent object is the city item, while the item itself
                        // lives on its block data.
                        AccessParentObject = mainData.CityItems[iCityItem];
                        CVI = mainData.CityItems[iCityItem].CityItemBlockData.CostsValues[i];
                    }
                }
            }

            for (int i = 0; i <= mainData.Trees.Count - 1; i++)
            {
                for (int j = 0; j <= mainData.Trees[i].CostsValues.Count - 1; j++)
                {
                    if (mainData.Trees[i].CostsValues[j].isResidualized)
                    {
                        AccessParentObject = mainData.Trees[i];
                        CVI = mainData.Trees[i].CostsValues[j];
                    }
                }
            }

            for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
            {
                for (int j = 0; j <= mainData.Blocks[i].CostsValues.Count - 1; j++)
                {
                    if (mainData.Blocks[i].CostsValues[j].isResidualized)
                    {
                        AccessParentBlock = mainData.Blocks[i];
                        AccessParentObject = mainData.Blocks[i];
                        CVI = mainData.Blocks[i].CostsValues[j];
                    }
                }
            }

            for (int iBlock = 0; iBlock < mainData.Blocks.Count; iBlock++)
            {
                if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.PerimeterMixedUse ||
                    mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Building)
                {
                    for (int j = -mainData.Blocks[iBlock].NumberOfBasements;
                         j <= mainData.Blocks[iBlock].NumberOfFloors - 1;
                         j++)
                    {
                        var pFloor = mainData.Blocks[iBlock].GetIndexedFloorData(j);
                        if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Building && pFloor.Subdivs.Count > 1)
                        {
                            for (int k = 0; k <= pFloor.Subdivs.Count - 1; k++)
                            {
                                for (int i = 0; i <= pFloor.Subdivs[k].Data.CostsValues.Count - 1; i++)
                                {
                                    if (pFloor.Subdivs[k].Data.CostsValues[i].isResidualized)
                                    {
                                        AccessParentBlock = mainData.Blocks[iBlock];
                                        AccessParentObject = pFloor.Subdivs[k].Data;

                                        // Basement floors record -j - 1, so j = -2 gives 1.
                                        if (j < 0)
                                        {
                                            AccessBasementIndex = -j - 1;
                                        }

                                        CVI = pFloor.Subdivs[k].Data.CostsValues[i];
                                    }
                                }
                                foreach (var pMixedFloor in pFloor.Subdivs[k].Data.mixedUseFloors)
                                {
                                    for (int i = 0; i < pMixedFloor.CostsValues.Count; i++)
                                    {
                                        if (pMixedFloor.CostsValues[i].isResidualized)
                                        {
                                            AccessParentBlock = mainData.Blocks[iBlock];
                                            AccessParentObject = pMixedFloor;

                                            if (j < 0)
                                            {
                                                AccessBasementIndex = -j - 1;
                                            }

                                            CVI = pMixedFloor.CostsValues[i];
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < pFloor.CostsValues.Count; i++)
                            {
                                if (pFloor.CostsValues[i].isResidualized)
                                {
                                    AccessParentBlock = mainData.Blocks[iBlock];
                                    AccessParentObject = pFloor;

                                    if (j < 0)
                                    {
                                        AccessBasementIndex = -j - 1;
                                    }

                                    CVI = pFloor.CostsValues[i];
                                }
                            }
                            foreach (var pMixedFloor in pFloor.mixedUseFloors)
                            {
                                for (int i = 0; i < pMixedFloor.CostsValues.Count; i++)
                                {
                                    if (pMixedFloor.CostsValues[i].isResidualized)
                                    {
                                        AccessParentBlock = mainData.Blocks[iBlock];
                                        AccessParentObject = pMixedFloor;

                                        if (j < 0)
                                        {
                                            AccessBasementIndex = -j - 1;
                                        }

                                        CVI = pMixedFloor.CostsValues[i];
                                    }
                                }
                            }
                        }
                    }
                }
                else if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.Mixed)
                {
                    foreach (FloorData pMixedFloor in mainData.Blocks[iBlock].MixedUseFloorData)
                    {
                        for (int i = 0; i < pMixedFloor.CostsValues.Count; i++)
                        {
                            if (pMixedFloor.CostsValues[i].isResidualized)
                            {
                                AccessParentBlock = mainData.Blocks[iBlock];
                                AccessParentObject = pMixedFloor;
                                // Floors of Mixed blocks and of city items use basement index 0.
                                AccessBasementIndex = 0;
                                CVI = pMixedFloor.CostsValues[i];
                            }
                        }
                    }
                }
            }

            for (int iCityItem = 0; iCityItem < mainData.CityItems.Count; iCityItem++)
            {
                foreach (FloorData pMixedFloor in mainData.CityItems[iCityItem].CityItemBlockData.MixedUseFloorData)
                {
                    for (int i = 0; i < pMixedFloor.CostsValues.Count; i++)
                    {
                        if (pMixedFloor.CostsValues[i].isResidualized)
                        {
                            AccessParentBlock = mainData.CityItems[iCityItem].CityItemBlockData;
                            AccessParentObject = pMixedFloor;
                            AccessBasementIndex = 0;
                            CVI = pMixedFloor.CostsValues[i];
                        }
                    }
                }
            }

            // With no flagged item, nothing is revalued and the outputs stay "N/A" and NaN.
            if (CVI == null)
            {
                return double.NaN;
            }

            // The found item is copied before any trial value is tried, and every exit from here
            // on copies it back.
            CostValueItemData oldCVI = new CostValueItemData();
            CostValueItemData.Copy(CVI, oldCVI);

            // Sets the static model used by ComputeAppraisalResidualTargetDelta, which both the
            // bracket tests and the search call.
            l_mainData = mainData;

            double ir1 = small;
            double f1;
            double ir2;
            double f2;

            // For an IRR target, brackets are tried until neither end gives NaN: (-1e11, 1e11),
            // then (-1e11, -1), then (1e11, 1), then 100 times and one hundredth of the item's old
            // value, then 100000 times the old value and the old value itself. An old value of 2e6
            // gives (2e8, 2e4) at the fourth step. The sign is checked only afterwards.
            if (mainData.Settings.AppraisalSettings.AppraisalTargetType == SettingsAppraisalData.AppraisalTargetTypes.IRR)
            {
                ir1 = -inf;
                f1 = ComputeAppraisalResidualTargetDelta(ir1);

                ir2 = inf;
                f2 = ComputeAppraisalResidualTargetDelta(ir2);

                if (double.IsNaN(f1) || double.IsNaN(f2))
                {
                    ir1 = -inf;
                    f1 = ComputeAppraisalResidualTargetDelta(ir1);

                    ir2 = -1;
                    f2 = ComputeAppraisalResidualTargetDelta(ir2);

                    if (double.IsNaN(f1) || double.IsNaN(f2))
                    {
                        ir1 = inf;
                        f1 = ComputeAppraisalResidualTargetDelta(ir1);

                        ir2 = 1;
                        f2 = ComputeAppraisalResidualTargetDelta(ir2);

                        if (double.IsNaN(f1) || double.IsNaN(f2))
                        {
                            ir1 = oldCVI.statsTotalValue * 100;
                            f1 = ComputeAppraisalResidualTargetDelta(ir1);

                            ir2 = oldCVI.statsTotalValue / 100;
                            f2 = ComputeAppraisalResidualTargetDelta(ir2);

                            if (double.IsNaN(f1) || double.IsNaN(f2))
                            {
                                ir1 = oldCVI.statsTotalValue * 100000;
                                f1 = ComputeAppraisalResidualTargetDelta(ir1);

                                ir2 = oldCVI.statsTotalValue;
                                f2 = ComputeAppraisalResidualTargetDelta(ir2);
                            }
                        }
                    }
                }
            }
            else
            {
                // For other targets, while both ends are numbers of the same sign, it moves on
                // from (-1e11, 1e11) to (0.01, 1e11) and then to (1e11, 0.01).
                ir1 = -inf;
                f1 = ComputeAppraisalResidualTargetDelta(ir1);

                ir2 = inf;
                f2 = ComputeAppraisalResidualTargetDelta(ir2);

                if ((!(double.IsNaN(f1) || double.IsNaN(f2))) && f1 * f2 >= 0)
                {
                    ir1 = small;
                    f1 = ComputeAppraisalResidualTargetDelta(ir1);

                    ir2 = inf;
                    f2 = ComputeAppraisalResidualTargetDelta(ir2);

                    if ((!(double.IsNaN(f1) || double.IsNaN(f2))) && f1 * f2 >= 0)
                    {
                        ir1 = inf;
                        f1 = ComputeAppraisalResidualTargetDelta(ir1);

                        ir2 = small;
                        f2 = ComputeAppraisalResidualTargetDelta(ir2);
                    }

                }
            }

            // Failed bracket: the model is revalued and then the item restored. The delta function
            // has already set isRecomputeResidualizedValue back to true, so this revaluation
            // computes the residualized item normally.
            if (double.IsNaN(f1) || double.IsNaN(f2))
            {
                ComputeAppraisalValues(mainData);
                CostValueItemData.Copy(oldCVI, CVI);
                return double.NaN;
            }

            if (f1 * f2 >= 0)
            {
                ComputeAppraisalValues(mainData);
                CostValueItemData.Copy(oldCVI, CVI);
                return double.NaN;
            }

            double cvi = double.NaN;
            try
            {
                // GDV and NPV targets use tolerance 0.01; the other targets use 0.0001.
                if ((mainData.Settings.AppraisalSettings.AppraisalTargetType == SettingsAppraisalData.AppraisalTargetTypes.GrossDevelopmentValue) ||
                    (mainData.Settings.AppraisalSettings.AppraisalTargetType == SettingsAppraisalData.AppraisalTargetTypes.NetPresentValue))
                {
                    cvi = Inversions.zbrent(
                        new Inversions.SingleArgumentFunction(ComputeAppraisalResidualTargetDelta),
                        0, ir1, f1, ir2, f2, 0.01, false);
                }
                else
                {

                    cvi = Inversions.zbrent(
                    new Inversions.SingleArgumentFunction(ComputeAppraisalResidualTargetDelta),
                        0, ir1, f1, ir2, f2, 0.0001, true);
                }
            }
            catch
            {
                cvi = double.NaN;
            }

            // After a failed search the item is restored without a revaluation. On success the
            // appraisal totals likewise stay as evaluated for the last trial value.
            if (double.IsNaN(cvi))
            {
                CostValueItemData.Copy(oldCVI, CVI);
                return double.NaN;
            }

            // NPV is read from the item as the search left it, before the item is restored.
            NPV = CostValueItemData.ComputeNetPresentValue(
                CVI, mainData.Defaults.AppraisalStartingDate, mainData.Defaults.AppraisalInterestRate);


            // The solved value is expressed in the item's own input terms only to build
            // sTypeString. The item is restored afterwards, so these writes do not persist.
            if (CVI.Type == CostValueItemData.ItemTypes.CapitalizedValue)
            {
                double dUnCapitalize = 0;
                // A capitalization of zero or below gives no reciprocal, and the description
                // reports the zero rate.
                if (CVI.Capitalization > 0)
                {
                    dUnCapitalize =((double)(1)) / CVI.Capitalization;
                }
                if (dUnCapitalize == 0)
                {
                    sTypeString = "N/A (0% capitalization rate)";
                }
                else
                {
                    double CapVal = cvi;
                    if (CVI.ValueCapitalizedType == CostValueItemData.ItemValueTypes.Fixed)
                    {
                        CVI.ValueCapitalizedFixed = CapVal;
                        sTypeString = CVI.GetStringDescriptionType();
                    }
                    if (CVI.ValueCapitalizedType ==CostValueItemData.ItemValueTypes.Per)
                    {
                        // For a per-unit value, the rate is set to 1 so that ComputeValue returns
                        // the base quantity. The solved total divided by that base is the rate:
                        // 1,000,000 over a base of 250 gives 4000. A zero base cannot be divided
                        // and is reported instead.
                        CVI.ValueCapitalizedPer = 1;
                        double dDummy = CostValueItemData.ComputeValue(
                            CVI, AccessParentObject, mainData.Defaults, mainData.Settings, AccessParentBlock, AccessBasementIndex);
                        if (dDummy == 0)
                        {
                            sTypeString = "N/A (" + CostValueItemData.PerTypeToString(CVI.ValueCapitalizedPerType) + " = 0)";
                        }
                        else
                        {
                            CVI.ValueCapitalizedPer = CapVal / dDummy;
                            sTypeString = CVI.GetStringDescriptionType();
                        }
                    }
                    if (CVI.ValueCapitalizedType ==CostValueItemData.ItemValueTypes.Percentage)
                    {
                        // Same approach for a percentage: at 1 the computed value is the base, and
                        // the solved total over that base is the percentage figure.
                        CVI.ValueCapitalizedPercentage = 1;
                        double dDummy = CostValueItemData.ComputeValue(
                            CVI, AccessParentObject, mainData.Defaults, mainData.Settings, AccessParentBlock, AccessBasementIndex);
                        if (dDummy == 0)
                        {
                            sTypeString = "N/A (" + CostValueItemData.PercentTypeToString(CVI.ValueCapitalizedPercentType) + " = 0)";
                        }
                        else
                        {
                            CVI.ValueCapitalizedPercentage = CapVal / dDummy;
                            sTypeString = CVI.GetStringDescriptionType();
                        }
                    }
                }
            }
            else
            {
                // Items that are not capitalized follow the same three cases on their Value
                // fields.
                if (CVI.ValueType == CostValueItemData.ItemValueTypes.Fixed)
                {
                    CVI.ValueFixed = cvi;
                    sTypeString = CVI.GetStringDescriptionType();
                }
                if (CVI.ValueType ==CostValueItemData.ItemValueTypes.Per)
                {
                    CVI.ValuePer = 1;
                    double dDummy = CostValueItemData.ComputeValue(
                        CVI, AccessParentObject, mainData.Defaults, mainData.Settings, AccessParentBlock, AccessBasementIndex);
                    if (dDummy == 0)
                    {
                        sTypeString = "N/A (" + CostValueItemData.PerTypeToString(CVI.ValuePerType) + " = 0)";
                    }
                    else
                    {
                        CVI.ValuePer = cvi / dDummy;
                        sTypeString = CVI.GetStringDescriptionType();
                    }
                }
                if (CVI.ValueType ==CostValueItemData.ItemValueTypes.Percentage)
                {
                    CVI.ValuePercentage = 1;
                    double dDummy = CostValueItemData.ComputeValue(
                        CVI, AccessParentObject, mainData.Defaults, mainData.Settings, AccessParentBlock, AccessBasementIndex);
                    if (dDummy == 0)
                    {
                        sTypeString = "N/A (" + CostValueItemData.PercentTypeToString(CVI.ValuePercentType) + " = 0)";
                    }
                    else
                    {
                        CVI.ValuePercentage = cvi / dDummy;
                        sTypeString = CVI.GetStringDescriptionType();
                    }
                }
            }

            // Restores the item, leaving its inputs as they were before the call.
            CostValueItemData.Copy(oldCVI, CVI);

            return cvi;
        }

        /// <summary>
        /// True during normal valuation. ComputeAppraisalResidualTargetDelta clears it for one
        /// revaluation, so residualized items take ResidualizedValue.
        /// </summary>
        private static bool isRecomputeResidualizedValue = true;

        /// <summary>
        /// Trial value for residualized items, written by ComputeAppraisalResidualTargetDelta.
        /// </summary>
        private static double ResidualizedValue = 0;

        /// <summary>
        /// Revalues the model with the trial value and returns how far the target is from
        /// AppraisalTargetValue; NaN passes through. A profit on cost of 0.25 against a target of
        /// 0.2 returns 0.05. The flag is restored only after the target is read, so an IRR target
        /// runs its NPV trials with the trial residual value still in force.
        /// </summary>
        private static double ComputeAppraisalResidualTargetDelta(double CVIValue)
        {
            isRecomputeResidualizedValue = false;
            ResidualizedValue = CVIValue;
            ComputeAppraisalValues(l_mainData);
            double td = ComputeAppraisalTargetValue(l_mainData, l_mainData.Settings.AppraisalSettings.AppraisalTargetType);
            isRecomputeResidualizedValue = true;

            if (double.IsNaN(td))
            {
                return double.NaN;
            }

            return td - l_mainData.Settings.AppraisalSettings.AppraisalTargetValue;
        }

        /// <summary>
        /// Reads the chosen target from the main model's totals after a valuation. With costs held
        /// as positive amounts, cost 800, construction 200 and income 1250 give profit on cost
        /// -(-1000 + 1250) / -1000 = 0.25 and profit on sales 250 / 1250 = 0.2. A zero denominator
        /// gives NaN. IRR runs ComputeIRR, and any other type gives NaN.
        /// </summary>
        public static double ComputeAppraisalTargetValue(MainDataStructure mainData, SettingsAppraisalData.AppraisalTargetTypes TargetType)
        {
            switch (TargetType)
            {
                case SettingsAppraisalData.AppraisalTargetTypes.GrossDevelopmentValue:
                    return mainData.CostsValues.statTotalIncomePlusCapitalizedMinusCost;
                case SettingsAppraisalData.AppraisalTargetTypes.NetPresentValue:
                    return mainData.CostsValues.statTotalPresentIncomePlusCapitalizedMinusCost;
                case SettingsAppraisalData.AppraisalTargetTypes.ProfitOnCost:
                    double dDen = (-mainData.CostsValues.statTotalCost - mainData.CostsValues.statTotalConstruction);
                    double dNum = (-mainData.CostsValues.statTotalCost - mainData.CostsValues.statTotalConstruction + mainData.CostsValues.statTotalIncome + mainData.CostsValues.statTotalSale + mainData.CostsValues.statTotalRental + mainData.CostsValues.statTotalCapitalized);
                    if (dDen != 0)
                    {
                        return -dNum/dDen;
                    }
                    else
                    {
                        return double.NaN;
                    }
                case SettingsAppraisalData.AppraisalTargetTypes.ProfitOnSales:
                    dDen = (mainData.CostsValues.statTotalIncome + mainData.CostsValues.statTotalSale + mainData.CostsValues.statTotalRental + mainData.CostsValues.statTotalCapitalized);
                    dNum = (-mainData.CostsValues.statTotalCost - mainData.CostsValues.statTotalConstruction + mainData.CostsValues.statTotalIncome + mainData.CostsValues.statTotalSale + mainData.CostsValues.statTotalRental + mainData.CostsValues.statTotalCapitalized);
                    if (dDen != 0)
                    {
                        return dNum / dDen;
                    }
                    else
                    {
                        return double.NaN;
                    }
                case SettingsAppraisalData.AppraisalTargetTypes.IRR:
                    return ComputeIRR(mainData);
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Returns one value of this instance or its object for block shading. Storey and
        /// conservation types need blockData. The other types read this instance's totals,
        /// Movement, CostsValues, custom values, liveability distances or plugin variables. A type
        /// whose guard fails falls through the else-if chain and returns 0.
        /// </summary>
        public double GetVariableForBlockShading(
            MainDataStructure mainData,
            BlockData blockData, LiveabilityDistanceData BlockShadingDistanceTo, LiveabilityDistanceData BlockShadingLiveability,
            BlockShadingSettingsData.BlockShadingTypes BlockShadingType,
            Vector3 Position, CustomVariableDesciptionData aCustomVariableDesciptionData, string BlockShadingName, MovementData Movement,
            Appraisal.CostValueItemCollectionData CostsValues, BlockData.BlockTypes BlockType)
        {
            double v = 0;

            if (blockData != null)
            {
                if (BlockShadingType ==
                    BlockShadingSettingsData.BlockShadingTypes.NoStoreys ||
                    BlockShadingType ==
                    BlockShadingSettingsData.BlockShadingTypes.NoStoreysHiRise)
                {
                    // Storeys: NumberOfFloors, except PerimeterTerraced blocks, which use the
                    // integer part of AverageNumberOfStoreys, and OpenSpace and Mixed blocks,
                    // which give 0.
                    v = blockData.NumberOfFloors;

                    if (blockData.Type == BlockData.BlockTypes.PerimeterTerraced)
                    {
                        v = (int)blockData.AverageNumberOfStoreys;
                    }

                    if (blockData.Type == BlockData.BlockTypes.OpenSpace ||
                        blockData.Type == BlockData.BlockTypes.Mixed)
                    {
                        v = 0;
                    }

                    return v;
                }
            }

            // Conservation: the highest ConservationValue, as an integer. For Building and
            // PerimeterMixedUse it is taken over the mixed-use floors, for Mixed over
            // MixedUseFloorData, otherwise from the block itself. The branch is chosen by the
            // BlockType argument, not by blockData.Type.
            if (blockData != null && BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Conservation)
            {
                v = 0;

                if (BlockType == BlockData.BlockTypes.Building ||
                    BlockType == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    List<FloorData> floors = blockData.GetAllFloorsAndSubdivisions().ToList();

                    foreach (var floor in floors)
                    {
                        foreach (var pMixedFloor in floor.mixedUseFloors)
                        {
                            v = Math.Max(v,(int)pMixedFloor.ConservationValue);
                        }
                    }
                }
                else if (BlockType == BlockData.BlockTypes.Mixed)
                {
                    for (int iFloor = 0; iFloor < blockData.MixedUseFloorData.Count; iFloor++)
                    {
                        v = Math.Max(v, (int)blockData.MixedUseFloorData[iFloor].ConservationValue);
                    }
                }
                else
                {
                    v = (int)blockData.FloorDataBlock.ConservationValue;
                }
                return (int)v;
            }

            // Densities divide by footprint only when it is above zero: 120 residential units on a
            // footprint of 4000 give 0.03.
            if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.NetResDensity && statsFootPrint > 0)
            {
                return (statsNumberOfResUnits / statsFootPrint);
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.NetHabResDensity && statsFootPrint > 0)
            {
                return (statsHabRooms / statsFootPrint);
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.NetElecUse)
            {
                // Net electricity is Electrical minus OnSite, as in GetCO2Emissions.
                return (-statsResourceUseData.OnSite + statsResourceUseData.Electrical);
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.GasUse)
            {
                return statsResourceUseData.Gas;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.WaterUse)
            {
                return statsResourceUseData.Water;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.RefuseGeneration)
            {
                return statsResourceUseData.Refuse;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.CO2Emissions)
            {
                return statsCO2Emissions;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.ParkingNet && Movement != null)
            {
                // The parking and trip types need Movement; without it they fall through to 0.
                return (Movement.VehicleParking.statsParkingSpaces - Movement.VehicleParking.statsParkingRequired);
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.ParkingRequired && Movement != null)
            {
                return Movement.VehicleParking.statsParkingRequired;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Parking && Movement != null)
            {
                return Movement.VehicleParking.statsParkingSpaces;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.DailyTrips && Movement != null)
            {
                return Movement.TripGenerationDaily.statsTotalTripNumber;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.PopulationDensity)
            {
                if (statsFootPrint > 0)
                {
                    return statsPopulation / statsFootPrint;
                }
                else
                {
                    return 0;
                }
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.FloorAreaRatio)
            {
                // OpenSpace blocks report a floor area ratio of 0 whatever their GFA.
                if (BlockType != BlockData.BlockTypes.OpenSpace && statsFootPrint > 0)
                {
                    return statsGFA / statsFootPrint;
                }
                else
                {
                    return 0;
                }
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.UnitFloorArea)
            {
                if (statsNumberOfUnits > 0)
                {
                    return statsNFA / statsNumberOfUnits;
                }
                else
                {
                    return 0;
                }
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPosition &&
                     CostsValues != null)
            {
                // Net position is income, sale, rental and capitalized totals minus cost and
                // construction. The per-area versions below divide by statsGFA and give 0 when it
                // is not positive.
                return (CostsValues.statTotalIncome + CostsValues.statTotalSale + CostsValues.statTotalRental +
                        CostsValues.statTotalCapitalized - CostsValues.statTotalCost -
                        CostsValues.statTotalConstruction);
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncome &&
                     CostsValues != null)
            {
                return (CostsValues.statTotalIncome + CostsValues.statTotalSale + CostsValues.statTotalRental +
                        CostsValues.statTotalCapitalized);
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCost &&
                     CostsValues != null)
            {
                return (CostsValues.statTotalCost + CostsValues.statTotalConstruction);
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPositionPerArea &&
                     CostsValues != null)
            {
                if (statsGFA > 0)
                {
                    return (CostsValues.statTotalIncome + CostsValues.statTotalSale + CostsValues.statTotalRental +
                            CostsValues.statTotalCapitalized - CostsValues.statTotalCost -
                            CostsValues.statTotalConstruction) /
                           statsGFA;
                }
                else
                {
                    return 0;
                }
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalIncomePerArea &&
                     CostsValues != null)
            {
                if (statsGFA > 0)
                {
                    return (CostsValues.statTotalIncome + CostsValues.statTotalSale + CostsValues.statTotalRental +
                            CostsValues.statTotalCapitalized) / statsGFA;
                }
                else
                {
                    return 0;
                }
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalTotalCostPerArea &&
                     CostsValues != null)
            {
                if (statsGFA > 0)
                {
                    return (CostsValues.statTotalCost + CostsValues.statTotalConstruction) / statsGFA;
                }
                else
                {
                    return 0;
                }
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalSale && CostsValues != null)
            {
                return CostsValues.statTotalSale;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalIncome &&
                     CostsValues != null)
            {
                return CostsValues.statTotalIncome;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalRental &&
                     CostsValues != null)
            {
                return CostsValues.statTotalRental;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalCost && CostsValues != null)
            {
                return CostsValues.statTotalCost;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalConstruction &&
                     CostsValues != null)
            {
                return CostsValues.statTotalConstruction;
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.AppraisalNetPresentValue &&
                     CostsValues != null)
            {
                return (CostsValues.statTotalPresentIncome + CostsValues.statTotalPresentSale +
                        CostsValues.statTotalPresentRental + CostsValues.statTotalPresentCapitalized -
                        CostsValues.statTotalPresentCost - CostsValues.statTotalPresentConstruction);
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Custom &&
                     aCustomVariableDesciptionData != null)
            {
                // Custom: the value is the double slot at the descriptor's position in
                // UserCustomVariables. A missing descriptor or a list too short gives 0.
                for (int i = 0; i < CustomData.Instance.UserCustomVariables.Count; i++)
                {
                    if (CustomData.Instance.UserCustomVariables[i].ID == aCustomVariableDesciptionData.ID)
                    {
                        if (i < statsCustomVariableDoubles.Count)
                        {
                            return statsCustomVariableDoubles[i];
                        }
                        break;
                    }
                }
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.DistanceTo &&
                     BlockShadingDistanceTo != null)
            {
                double dDist;
                // Distance and liveability both call GetDwellingDistance at Position with their
                // own settings. The distance out value is discarded and the return value used.
                return LiveabilityDistanceData.GetDwellingDistance(mainData, BlockShadingDistanceTo, Position, out dDist);
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Liveability &&
                     BlockShadingLiveability != null)
            {
                double dDist;
                return LiveabilityDistanceData.GetDwellingDistance(mainData, BlockShadingLiveability, Position, out dDist);
            }
            else if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Plugin)
            {
                // Plugin: the first variable flagged isBlockShading whose Caption equals
                // BlockShadingName supplies DoubleValueSI, searched plugin by plugin.
                for (int iVar = 0; iVar < PluginStats.Count; iVar++)
                {
                    if (PluginStats[iVar] != null)
                    {
                        for (int jVar = 0; jVar < PluginStats[iVar].Count; jVar++)
                        {
                            if (PluginStats[iVar][jVar].isBlockShading && BlockShadingName == PluginStats[iVar][jVar].Caption)
                            {
                                return PluginStats[iVar][jVar].DoubleValueSI;
                            }
                        }
                    }
                }
            }
            return v;
        }

        /// <summary>
        /// String counterpart for plugin shading: the same first match supplies StringValue, and
        /// any other type gives an empty string.
        /// </summary>
        public string GetStringVariableForBlockShading(MainDataStructure mainData,
            BlockShadingSettingsData.BlockShadingTypes BlockShadingType,
            string BlockShadingName)
        {
            if (BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Plugin)
            {
                for (int iVar = 0; iVar < PluginStats.Count; iVar++)
                {
                    if (PluginStats[iVar] != null)
                    {
                        for (int jVar = 0; jVar < PluginStats[iVar].Count; jVar++)
                        {
                            if (PluginStats[iVar][jVar].isBlockShading && BlockShadingName == PluginStats[iVar][jVar].Caption)
                            {
                                return PluginStats[iVar][jVar].StringValue;
                            }
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Static setting shared by all instances. When false, city items count 0 footprint.
        /// </summary>
        public static bool isIncludeCityItemsInFootprintTotals;

        /// <summary>
        /// Model used by ComputeNPV and ComputeAppraisalResidualTargetDelta, which the search
        /// routine calls with a single double. Set by ComputeIRR and ComputeAppraisalResidualCVI.
        /// </summary>
        private static MainDataStructure l_mainData = null;
    }
}
