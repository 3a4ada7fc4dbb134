using System;
using System.Collections.Generic;
using System.Xml;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Custom;
using TorraVia.Units;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Nodes;

namespace TorraVia.DataStructures.Actions
{
    /// <summary>
    /// One stored bulk edit. It records what to change (ActionTarget), how to change it (ActionType
    /// with Value, BoolValue or StringValue), and which selected objects and floors to apply it to
    /// (ActionQualifierType).
    /// </summary>
    public class ActionData
    {
        public enum ActionQualifierTypes
        {
            Everything,
            AllCityItems,
            AllBlocks,
            CurrentFloor,
            CurrentFloorAndAbove,
            CurrentFloorAndBelow
        }

        public enum ActionTargets
        {
            None,
            GFA,
            NFA,
            NFAPercent,
            NoStoreys,
            NoBasements,
            UnitFloorArea,
            LandUse,
            NoUnits,
            IsPopulationDefault,
            Population,
            PopulationDensity,
            ResPopulation,
            NetResDensity,
            HabRoomNumber,
            PlotSize,
            HouseWidth,
            BlockDepth,
            RoofLevel,
            BuildingHeight,
            IsResourceUseDefault,
            ElectricityTotal,
            ElectricityPerUnit,
            ElectricityPerArea,
            ElectricityPerPerson,
            GasTotal,
            GasPerUnit,
            GasPerArea,
            GasPerPerson,
            OnsiteTotal,
            OnsitePerUnit,
            OnsitePerArea,
            OnsitePerPerson,
            OtherTotal,
            OtherPerUnit,
            OtherPerArea,
            OtherPerPerson,
            OtherGenerationTotal,
            OtherGenerationPerUnit,
            OtherGenerationPerArea,
            OtherGenerationPerPerson,
            WaterTotal,
            WaterPerUnit,
            WaterPerArea,
            WaterPerPerson,
            RefuseTotal,
            RefusePerUnit,
            RefusePerArea,
            RefusePerPerson,
            CO2Embodied,
            CO2EmbodiedPerArea,
            CustomVariable
        }

        public enum ActionTypes
        {
            set,
            increase,
            decrease
        }

        public long ID;

        public string Name = "";

        /// <summary>
        /// This is the set amount or the delta, depending on ActionType. Its unit follows
        /// GetMeasurementStringFromActionTargetVariable.
        /// </summary>
        public double Value;

        /// <summary>
        /// This is used for custom variables that are neither Bool nor Int.
        /// </summary>
        public string StringValue = "";

        /// <summary>
        /// This is used for the two default flags and for Bool custom variables.
        /// </summary>
        public bool BoolValue;

        /// <summary>
        /// Empty means the built-in ValueLandUse applies. Otherwise it is matched by name against
        /// the custom land-use library.
        /// </summary>
        public string ValueCustomLandUseName = "";

        public FloorData.UseTypes ValueLandUse;

        public ActionTypes ActionType = ActionTypes.set;

        public ActionTargets ActionTarget;

        public ActionQualifierTypes ActionQualifierType = ActionQualifierTypes.Everything;

        /// <summary>
        /// This is matched by exact name against the user custom variable definitions.
        /// </summary>
        public string TargetCustomVariableName = "";

        /// <summary>
        /// Any value outside the enum is shown as "Set".
        /// </summary>
        public static string ActionTypeToString(ActionTypes t)
        {
            return t switch
            {
                ActionTypes.set => "Set", 
                ActionTypes.decrease => "Decrease", 
                ActionTypes.increase => "Increase", 
                _ => "Set", 
            };
        }

        public static string ActionTargetToString(ActionTargets v)
        {
            return v switch
            {
                ActionTargets.None => "", 
                ActionTargets.GFA => "Gross Floor Area", 
                ActionTargets.NFA => "Net Floor Area", 
                ActionTargets.NFAPercent => "NFA as % of GFA", 
                ActionTargets.NoStoreys => "Number of Storeys", 
                ActionTargets.NoBasements => "Number of Basements", 
                ActionTargets.UnitFloorArea => "Average Unit Floor Area", 
                ActionTargets.LandUse => "Land Use", 
                ActionTargets.PlotSize => "Average Plot Size", 
                ActionTargets.NoUnits => "Number of Units", 
                ActionTargets.IsPopulationDefault => "Is Population Default", 
                ActionTargets.Population => "Population", 
                ActionTargets.ResPopulation => "Residential Population", 
                ActionTargets.PopulationDensity => "Population Density", 
                ActionTargets.NetResDensity => "Net Residential Density", 
                ActionTargets.HabRoomNumber => "Habitable Rooms Number", 
                ActionTargets.HouseWidth => "House Width", 
                ActionTargets.BlockDepth => "Block Depth", 
                ActionTargets.BuildingHeight => "Building Height", 
                ActionTargets.RoofLevel => "Roof Level", 
                ActionTargets.IsResourceUseDefault => "Is Resource Use Default", 
                ActionTargets.ElectricityTotal => "Electricity Use Total", 
                ActionTargets.ElectricityPerUnit => "Electricity Use / Unit", 
                ActionTargets.ElectricityPerArea => "Electricity Use / Area", 
                ActionTargets.ElectricityPerPerson => "Electricity Use / Person", 
                ActionTargets.GasTotal => "Gas Use Total", 
                ActionTargets.GasPerUnit => "Gas Use / Unit", 
                ActionTargets.GasPerArea => "Gas Use / Area", 
                ActionTargets.GasPerPerson => "Gas Use / Person", 
                ActionTargets.OtherTotal => "Other Energy Use Total", 
                ActionTargets.OtherPerUnit => "Other Energy Use / Unit", 
                ActionTargets.OtherPerArea => "Other Energy Use / Area", 
                ActionTargets.OtherPerPerson => "Other Energy Use / Person", 
                ActionTargets.OtherGenerationTotal => "Other Energy Generation Total", 
                ActionTargets.OtherGenerationPerUnit => "Other Energy Generation / Unit", 
                ActionTargets.OtherGenerationPerArea => "Other Energy Generation / Area", 
                ActionTargets.OtherGenerationPerPerson => "Other Energy Generation / Person", 
                ActionTargets.OnsiteTotal => "Electricity Onsite Generation Total", 
                ActionTargets.OnsitePerUnit => "Electricity Onsite Generation / Unit", 
                ActionTargets.OnsitePerArea => "Electricity Onsite Generation / Area", 
                ActionTargets.OnsitePerPerson => "Electricity Onsite Generation / Person", 
                ActionTargets.WaterTotal => "Water Use Total", 
                ActionTargets.WaterPerUnit => "Water Use / Unit", 
                ActionTargets.WaterPerArea => "Water Use / Area", 
                ActionTargets.WaterPerPerson => "Water Use / Person", 
                ActionTargets.RefuseTotal => "Refuse Total", 
                ActionTargets.RefusePerUnit => "Refuse / Unit", 
                ActionTargets.RefusePerArea => "Refuse / Area", 
                ActionTargets.RefusePerPerson => "Refuse / Person", 
                ActionTargets.CO2Embodied => "Embodied CO2", 
                ActionTargets.CO2EmbodiedPerArea => "Embodied CO2 / Area", 
                ActionTargets.CustomVariable => "Custom Variable", 
                _ => "", 
            };
        }

        public static ActionTargets StringToActionTarget(string s)
        {
            foreach (ActionTargets value in Enum.GetValues(typeof(ActionTargets)))
            {
                if (ActionTargetToString(value) == s)
                {
                    return value;
                }
            }
            return ActionTargets.None;
        }

        /// <summary>
        /// This returns the unit symbol plus a per-year suffix for resource targets. Per-unit adds
        /// "/yr/dw" and per-person adds "/yr/person". Per-area adds only "/yr", because area is
        /// already part of the measurement. Targets without a measurement get "".
        /// </summary>
        public static string GetUnitSymbolStringFromActionTargetVariable(ActionTargets v)
        {
            string measurement = GetMeasurementStringFromActionTargetVariable(v);
            if (measurement == "")
            {
                return "";
            }
            string symbol = UnitService.Instance.GetCurrentSymbol(measurement);
            switch (v)
            {
            case ActionTargets.ElectricityTotal:
            case ActionTargets.GasTotal:
            case ActionTargets.OnsiteTotal:
            case ActionTargets.OtherTotal:
            case ActionTargets.OtherGenerationTotal:
            case ActionTargets.WaterTotal:
            case ActionTargets.RefuseTotal:
                symbol += "/yr";
                break;
            }
            switch (v)
            {
            case ActionTargets.ElectricityPerUnit:
            case ActionTargets.GasPerUnit:
            case ActionTargets.OnsitePerUnit:
            case ActionTargets.OtherPerUnit:
            case ActionTargets.OtherGenerationPerUnit:
            case ActionTargets.WaterPerUnit:
            case ActionTargets.RefusePerUnit:
                symbol += "/yr/dw";
                break;
            }
            switch (v)
            {
            case ActionTargets.ElectricityPerPerson:
            case ActionTargets.GasPerPerson:
            case ActionTargets.OnsitePerPerson:
            case ActionTargets.OtherPerPerson:
            case ActionTargets.OtherGenerationPerPerson:
            case ActionTargets.WaterPerPerson:
            case ActionTargets.RefusePerPerson:
                symbol += "/yr/person";
                break;
            }
            switch (v)
            {
            case ActionTargets.ElectricityPerArea:
            case ActionTargets.GasPerArea:
            case ActionTargets.OnsitePerArea:
            case ActionTargets.OtherPerArea:
            case ActionTargets.OtherGenerationPerArea:
            case ActionTargets.WaterPerArea:
            case ActionTargets.RefusePerArea:
                symbol += "/yr";
                break;
            }
            return symbol;
        }

        /// <summary>
        /// This is true for every electricity, gas, onsite, other, generation, water and refuse
        /// target. Embodied CO2 and all non-resource targets are false.
        /// </summary>
        public static bool isActionTargetPerYear(ActionTargets v)
        {
            switch (v)
            {
            case ActionTargets.ElectricityTotal:
            case ActionTargets.GasTotal:
            case ActionTargets.OnsiteTotal:
            case ActionTargets.OtherTotal:
            case ActionTargets.OtherGenerationTotal:
            case ActionTargets.WaterTotal:
            case ActionTargets.RefuseTotal:
            case ActionTargets.ElectricityPerUnit:
            case ActionTargets.GasPerUnit:
            case ActionTargets.OnsitePerUnit:
            case ActionTargets.OtherPerUnit:
            case ActionTargets.OtherGenerationPerUnit:
            case ActionTargets.WaterPerUnit:
            case ActionTargets.RefusePerUnit:
            case ActionTargets.ElectricityPerPerson:
            case ActionTargets.GasPerPerson:
            case ActionTargets.OnsitePerPerson:
            case ActionTargets.OtherPerPerson:
            case ActionTargets.OtherGenerationPerPerson:
            case ActionTargets.WaterPerPerson:
            case ActionTargets.RefusePerPerson:
            case ActionTargets.ElectricityPerArea:
            case ActionTargets.GasPerArea:
            case ActionTargets.OnsitePerArea:
            case ActionTargets.OtherPerArea:
            case ActionTargets.OtherGenerationPerArea:
            case ActionTargets.WaterPerArea:
            case ActionTargets.RefusePerArea:
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// Counts, storeys, land use, flags, plot size and custom variables return "", which means
        /// they have no unit.
        /// </summary>
        public static string GetMeasurementStringFromActionTargetVariable(ActionTargets v)
        {
            switch (v)
            {
            case ActionTargets.GFA:
                return "SmallArea";
            case ActionTargets.NFA:
                return "SmallArea";
            case ActionTargets.NFAPercent:
                return "Percent";
            case ActionTargets.UnitFloorArea:
                return "SmallArea";
            case ActionTargets.Population:
                return "People";
            case ActionTargets.ResPopulation:
                return "People";
            case ActionTargets.PopulationDensity:
                return "AreaPerPerson";
            case ActionTargets.NetResDensity:
                return "ResidentialDensity";
            case ActionTargets.HouseWidth:
            case ActionTargets.BlockDepth:
            case ActionTargets.RoofLevel:
            case ActionTargets.BuildingHeight:
                return "Length";
            case ActionTargets.ElectricityTotal:
            case ActionTargets.ElectricityPerUnit:
            case ActionTargets.ElectricityPerPerson:
                return "Energy";
            case ActionTargets.ElectricityPerArea:
                return "EnergyPerArea";
            case ActionTargets.GasTotal:
            case ActionTargets.GasPerUnit:
            case ActionTargets.GasPerPerson:
                return "Energy";
            case ActionTargets.GasPerArea:
                return "EnergyPerArea";
            case ActionTargets.OnsiteTotal:
            case ActionTargets.OnsitePerUnit:
            case ActionTargets.OnsitePerPerson:
                return "Energy";
            case ActionTargets.OnsitePerArea:
                return "EnergyPerArea";
            case ActionTargets.OtherTotal:
            case ActionTargets.OtherPerUnit:
            case ActionTargets.OtherPerPerson:
                return "Energy";
            case ActionTargets.OtherPerArea:
                return "EnergyPerArea";
            case ActionTargets.OtherGenerationTotal:
            case ActionTargets.OtherGenerationPerUnit:
            case ActionTargets.OtherGenerationPerPerson:
                return "Energy";
            case ActionTargets.OtherGenerationPerArea:
                return "EnergyPerArea";
            case ActionTargets.WaterTotal:
            case ActionTargets.WaterPerUnit:
            case ActionTargets.WaterPerPerson:
                return "Volume";
            case ActionTargets.WaterPerArea:
                return "VolumePerArea";
            case ActionTargets.RefuseTotal:
            case ActionTargets.RefusePerUnit:
            case ActionTargets.RefusePerPerson:
                return "Mass";
            case ActionTargets.RefusePerArea:
                return "MassPerArea";
            case ActionTargets.CO2Embodied:
                return "CO2Mass";
            case ActionTargets.CO2EmbodiedPerArea:
                return "CO2PerArea";
            default:
                return "";
            }
        }

        public static string ActionQualifierTypeToString(ActionQualifierTypes t)
        {
            return t switch
            {
                ActionQualifierTypes.Everything => "All City Items, Blocks, Floors and Subdivisions", 
                ActionQualifierTypes.AllBlocks => "All Blocks, Floors and Subdivisions", 
                ActionQualifierTypes.AllCityItems => "All City Items and Subdivisions", 
                ActionQualifierTypes.CurrentFloor => "Current Floors", 
                ActionQualifierTypes.CurrentFloorAndAbove => "Current Floor and Above", 
                ActionQualifierTypes.CurrentFloorAndBelow => "Current Floor and Below", 
                _ => "Everything in Selection", 
            };
        }

        public List<string> ApplyAction(MainDataStructure mainData)
        {
            // Each name is one recorded change, so a block can appear several times.
            List<string> names = new List<string>();
            CustomData.Instance.CustomDataChange(mainData);
            // AllCityItems is the only qualifier that skips selected blocks. Floor-relative
            // qualifiers still walk blocks. City items are processed only for Everything and
            // AllCityItems.
            if (ActionQualifierType != ActionQualifierTypes.AllCityItems)
            {
                for (int i = 0; i < mainData.Selection.BlockCollection.Count; i++)
                {
                    // The live block is looked up by the selected entry's ID. A failed lookup
                    // gives null, which the block overload turns into an empty list.
                    foreach (string item in ApplyAction(mainData, mainData.Blocks.GetBlockFromID(mainData.Selection.BlockCollection[i].ID), isApplyToFloorsAndSubdivisions: true))
                    {
                        names.Add(item);
                    }
                }
            }
            if (ActionQualifierType == ActionQualifierTypes.Everything || ActionQualifierType == ActionQualifierTypes.AllCityItems)
            {
                for (int j = 0; j < mainData.Selection.CityItemCollection.Count; j++)
                {
                    // City items whose ID no longer resolves are skipped.
                    if (mainData.CityItems.GetCityItemDataFromID(mainData.Selection.CityItemCollection[j].ID) != null)
                    {
                        foreach (string item2 in ApplyAction(mainData, mainData.CityItems.GetCityItemDataFromID(mainData.Selection.CityItemCollection[j].ID).CityItemBlockData, isApplyToFloorsAndSubdivisions: true))
                        {
                            names.Add(item2);
                        }
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// Dispatch uses the exact runtime type, so derived types match no branch and are ignored.
        /// A null target throws at GetType.
        /// </summary>
        public void ApplyAction(MainDataStructure mainData, object targetObject, BlockData ParentBlock, bool isApplyToFloorsAndSubdivisions)
        {
            if (targetObject.GetType() == typeof(BlockData))
            {
                ApplyAction(mainData, (BlockData)targetObject, isApplyToFloorsAndSubdivisions);
            }
            else if (targetObject.GetType() == typeof(CityItemData))
            {
                ApplyAction(mainData, ((CityItemData)targetObject).CityItemBlockData, isApplyToFloorsAndSubdivisions);
            }
            else if (targetObject.GetType() == typeof(RouteData))
            {
                ApplyAction(mainData, (RouteData)targetObject);
            }
            else if (targetObject.GetType() == typeof(NodeData))
            {
                ApplyAction(mainData, (NodeData)targetObject);
            }
            else if (targetObject.GetType() == typeof(FloorData))
            {
                FloorData aFloorData = (FloorData)targetObject;
                // A single floor uses its own GFA as both the area and the GFA base, and its
                // estimated population as the population base.
                ApplyAction(mainData.Defaults, aFloorData, ParentBlock, aFloorData.GFA, (float)aFloorData.GetPopulation(mainData.Defaults, out var _), (float)aFloorData.NumberOfUnits, aFloorData.GFA, aFloorData.isResidential);
            }
        }

        public bool ApplyAction(MainDataStructure mainData, RouteData aRouteData)
        {
            if (ActionTarget == ActionTargets.CustomVariable)
            {
                // Custom variables are matched by position. Index i in the user definitions
                // corresponds to index i in this object's list, bounded by the shorter list. The
                // first name match is written and the method returns true. Int values go through
                // ChangeValue. Every type other than Bool and Int receives StringValue.
                for (int i = 0; i < Math.Min(aRouteData.CustomVariables.Count, CustomData.Instance.UserCustomVariables.Count); i++)
                {
                    if (CustomData.Instance.UserCustomVariables[i].Name == TargetCustomVariableName)
                    {
                        if (CustomData.Instance.UserCustomVariables[i].DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                        {
                            aRouteData.CustomVariables[i].Value = BoolValue;
                        }
                        else if (CustomData.Instance.UserCustomVariables[i].DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                        {
                            aRouteData.CustomVariables[i].Value = ChangeValue(aRouteData.CustomVariables[i].DoubleValue, Value, double.MinValue, ActionType);
                        }
                        else
                        {
                            aRouteData.CustomVariables[i].Value = StringValue;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        public bool ApplyAction(MainDataStructure mainData, NodeData aNodeData)
        {
            if (ActionTarget == ActionTargets.CustomVariable)
            {
                for (int i = 0; i < Math.Min(aNodeData.CustomVariables.Count, CustomData.Instance.UserCustomVariables.Count); i++)
                {
                    if (CustomData.Instance.UserCustomVariables[i].Name == TargetCustomVariableName)
                    {
                        if (CustomData.Instance.UserCustomVariables[i].DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                        {
                            aNodeData.CustomVariables[i].Value = BoolValue;
                        }
                        else if (CustomData.Instance.UserCustomVariables[i].DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                        {
                            aNodeData.CustomVariables[i].Value = ChangeValue(aNodeData.CustomVariables[i].DoubleValue, Value, double.MinValue, ActionType);
                        }
                        else
                        {
                            aNodeData.CustomVariables[i].Value = StringValue;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        public List<string> ApplyAction(MainDataStructure mainData, BlockData blockData, bool isApplyToFloorsAndSubdivisions)
        {
            List<string> names = new List<string>();
            if (blockData == null)
            {
                return names;
            }
            // The occupancy and resource default flags are set directly on the block's
            // FloorDataBlock for these three block types.
            if (blockData.Type == BlockData.BlockTypes.Detached || blockData.Type == BlockData.BlockTypes.OpenSpace || blockData.Type == BlockData.BlockTypes.PerimeterTerraced)
            {
                if (ActionTarget == ActionTargets.IsPopulationDefault)
                {
                    blockData.FloorDataBlock.isOccupancyEstimated = BoolValue;
                }
                if (ActionTarget == ActionTargets.IsResourceUseDefault)
                {
                    blockData.FloorDataBlock.isResourceUseDefault = BoolValue;
                }
            }
            if (blockData.Type == BlockData.BlockTypes.Detached)
            {
                if (ActionTarget == ActionTargets.GFA)
                {
                    // Unit floor area follows the new GFA. With a GFA of 6000 and 50 units, it is
                    // 120. With no units, it is 0.
                    blockData.GFA = (float)ChangeValue(blockData.GFA, Value, 0.0, ActionType);
                    if (blockData.NumberOfUnits > 0f)
                    {
                        blockData.UnitFloorArea = blockData.GFA / blockData.NumberOfUnits;
                    }
                    else
                    {
                        blockData.UnitFloorArea = 0f;
                    }
                    names.Add(blockData.Name);
                }
                if (ActionTarget == ActionTargets.UnitFloorArea)
                {
                    blockData.UnitFloorArea = (float)ChangeValue(blockData.UnitFloorArea, Value, 0.0, ActionType);
                    // Unit floor area drives GFA, so GFA = area × units.
                    blockData.GFA = blockData.UnitFloorArea * blockData.NumberOfUnits;
                    names.Add(blockData.Name);
                }
                if (ActionTarget == ActionTargets.NoStoreys)
                {
                    blockData.AverageNumberOfStoreys = (float)ChangeValue(blockData.AverageNumberOfStoreys, Value, 0.0, ActionType);
                    names.Add(blockData.Name);
                }
                if (ActionTarget == ActionTargets.NoUnits)
                {
                    // Density, plot size and GFA are all rederived from the unit count. With a
                    // block area of 2000 and 40 units, density is 0.02 and plot size is 50.
                    blockData.NumberOfUnits = (float)ChangeValue(blockData.NumberOfUnits, Value, 0.0, ActionType);
                    if (blockData.BlockArea > 0f)
                    {
                        blockData.ResidentialDensity = blockData.NumberOfUnits / blockData.BlockArea;
                    }
                    else
                    {
                        blockData.ResidentialDensity = 0f;
                    }
                    if (blockData.NumberOfUnits > 0f)
                    {
                        blockData.PlotSize = blockData.BlockArea / blockData.NumberOfUnits;
                    }
                    else
                    {
                        blockData.PlotSize = 0f;
                    }
                    blockData.GFA = blockData.UnitFloorArea * blockData.NumberOfUnits;
                    names.Add(blockData.Name);
                }
                if (ActionTarget == ActionTargets.NetResDensity)
                {
                    blockData.ResidentialDensity = (float)ChangeValue(blockData.ResidentialDensity, Value, 0.0, ActionType);
                    // Density sets the unit count as density × block area, and the other figures
                    // follow from that count.
                    blockData.NumberOfUnits = blockData.ResidentialDensity * blockData.BlockArea;
                    if (blockData.NumberOfUnits > 0f)
                    {
                        blockData.PlotSize = blockData.BlockArea / blockData.NumberOfUnits;
                    }
                    else
                    {
                        blockData.PlotSize = 0f;
                    }
                    blockData.GFA = blockData.UnitFloorArea * blockData.NumberOfUnits;
                    names.Add(blockData.Name);
                }
                if (ActionTarget == ActionTargets.PlotSize)
                {
                    blockData.PlotSize = (float)ChangeValue(blockData.PlotSize, Value, 0.0, ActionType);
                    if (blockData.PlotSize > 0f)
                    {
                        // Plot size divides the block area into units. With an area of 2000 and a
                        // plot size of 50, there are 40 units.
                        blockData.NumberOfUnits = blockData.BlockArea / blockData.PlotSize;
                    }
                    else
                    {
                        blockData.NumberOfUnits = 0f;
                    }
                    if (blockData.BlockArea > 0f)
                    {
                        blockData.ResidentialDensity = blockData.NumberOfUnits / blockData.BlockArea;
                    }
                    else
                    {
                        blockData.ResidentialDensity = 0f;
                    }
                    blockData.GFA = blockData.UnitFloorArea * blockData.NumberOfUnits;
                    names.Add(blockData.Name);
                }
                if (ActionTarget == ActionTargets.HabRoomNumber)
                {
                    // The action value counts habitable rooms across the whole block, and the
                    // result is stored per unit. With 20 units × 3 rooms = 60, increasing by 10
                    // gives 70, stored as 3.5. With no units, nothing is stored.
                    double habitableRooms = (float)ChangeValue(blockData.NumberOfUnits * blockData.HabitableRoomsNumber, Value, 0.0, ActionType);
                    if (blockData.NumberOfUnits > 0f)
                    {
                        blockData.HabitableRoomsNumber = (float)(habitableRooms / (double)blockData.NumberOfUnits);
                    }
                }
                // After the block-level edit, the same action is also applied to the block's
                // FloorDataBlock. The block name can therefore appear more than once in the
                // returned list.
                if (ApplyAction(mainData.Defaults, blockData.FloorDataBlock, blockData, blockData.BlockArea, (float)blockData.Stats.statsPopulation, (float)blockData.Stats.statsNumberOfUnits, blockData.GFA, isResidential: true))
                {
                    names.Add(blockData.Name);
                }
            }
            // Open space blocks receive only the floor-level edits and the two default flags.
            if (blockData.Type == BlockData.BlockTypes.OpenSpace && ApplyAction(mainData.Defaults, blockData.FloorDataBlock, blockData, blockData.BlockArea, (float)blockData.Stats.statsPopulation, (float)blockData.Stats.statsNumberOfUnits, blockData.GFA, isResidential: true))
            {
                names.Add(blockData.Name);
            }
            if (blockData.Type == BlockData.BlockTypes.PerimeterTerraced)
            {
                if (ActionTarget == ActionTargets.GFA)
                {
                    blockData.GFA = (float)ChangeValue(blockData.GFA, Value, 0.0, ActionType);
                    if ((double)((blockData.NumberOfFloors + blockData.NumberOfBasements) * blockData.MaxFloorArea) < (double)blockData.GFA)
                    {
                        // Storeys are added only when the current levels cannot hold the new GFA.
                        // They are never removed here. With a GFA of 5000, MaxFloorArea 800 and 1
                        // basement, 5000 / 800 - 1 = 5.25, which rounds up to 6 floors. Seven
                        // levels × 800 = 5600, which is at least 5000.
                        blockData.NumberOfFloors = (int)Math.Ceiling((float)blockData.GFA / blockData.MaxFloorArea - (float)blockData.NumberOfBasements);
                    }
                    // Depth is derived from the area per level, GFA divided by floors plus
                    // basements, so the level count must be nonzero at this point. The setback
                    // flag returned by the depth calculation is passed on.
                    blockData.ChangeBlockDepth(blockData.GetDepthFromFloorArea(blockData.GFA / (blockData.NumberOfFloors + blockData.NumberOfBasements), blockData.LeftDepths, blockData.RightDepths, out var isChangeSetBack), isChangeSetBack, mainData.Routes);
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.BlockDepth)
                {
                    // Depth is capped at MaxDepth and copied to every left and right depth entry.
                    // The loop indexes RightDepths by the length of LeftDepths, so the two arrays
                    // are expected to be the same length. GFA then follows as area per level ×
                    // levels.
                    blockData.Depth = (float)Math.Min(blockData.MaxDepth, ChangeValue(blockData.Depth, Value, 0.0, ActionType));
                    for (int i = 0; i < blockData.LeftDepths.Length; i++)
                    {
                        blockData.LeftDepths[i] = blockData.Depth;
                        blockData.RightDepths[i] = blockData.Depth;
                    }
                    blockData.GFA = (float)blockData.GetFloorAreaFromDepth(blockData.LeftDepths, blockData.RightDepths) * (blockData.NumberOfFloors + blockData.NumberOfBasements);
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.NoStoreys)
                {
                    // The new value is capped at the floor limit, and the int cast drops any
                    // fraction, so 4.7 becomes 4.
                    blockData.NumberOfFloors = (int)Math.Min(FloorCollectionData.MAXIMUM_FLOOR_NUMBER, ChangeValue(blockData.NumberOfFloors, Value, 0.0, ActionType));
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.NoBasements)
                {
                    blockData.NumberOfBasements = (int)Math.Min(FloorCollectionData.MAXIMUM_FLOOR_NUMBER, ChangeValue(blockData.NumberOfBasements, Value, 0.0, ActionType));
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.UnitFloorArea)
                {
                    // Unit floor area is derived from GFA / units rather than read from a stored
                    // field. Changing it alters the unit count while GFA stays fixed. With a GFA
                    // of 3000 and 25 units, the area is 120. Setting it to 100 gives 30 units, and
                    // house width becomes perimeter / 30.
                    double unitFloorArea = ((!(blockData.NumberOfUnits > 0f)) ? 0.0 : ((float)blockData.GFA / blockData.NumberOfUnits));
                    unitFloorArea = (float)ChangeValue(unitFloorArea, Value, 0.0, ActionType);
                    if (unitFloorArea > 0.0)
                    {
                        blockData.NumberOfUnits = (float)((float)blockData.GFA / unitFloorArea);
                    }
                    else
                    {
                        blockData.NumberOfUnits = 0f;
                    }
                    if (blockData.BlockArea > 0f)
                    {
                        blockData.ResidentialDensity = blockData.NumberOfUnits / blockData.BlockArea;
                    }
                    else
                    {
                        blockData.ResidentialDensity = 0f;
                    }
                    if (blockData.NumberOfUnits > 0f)
                    {
                        blockData.AverageHouseWidth = blockData.PerimeterLength / blockData.NumberOfUnits;
                    }
                    else
                    {
                        blockData.AverageHouseWidth = 0f;
                    }
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.NoUnits)
                {
                    blockData.NumberOfUnits = (float)ChangeValue(blockData.NumberOfUnits, Value, 0.0, ActionType);
                    if (blockData.BlockArea > 0f)
                    {
                        blockData.ResidentialDensity = blockData.NumberOfUnits / blockData.BlockArea;
                    }
                    else
                    {
                        blockData.ResidentialDensity = 0f;
                    }
                    if (blockData.NumberOfUnits > 0f)
                    {
                        blockData.AverageHouseWidth = blockData.PerimeterLength / blockData.NumberOfUnits;
                    }
                    else
                    {
                        blockData.AverageHouseWidth = 0f;
                    }
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.NetResDensity)
                {
                    blockData.ResidentialDensity = (float)ChangeValue(blockData.ResidentialDensity, Value, 0.0, ActionType);
                    blockData.NumberOfUnits = blockData.ResidentialDensity * blockData.BlockArea;
                    if (blockData.NumberOfUnits > 0f)
                    {
                        blockData.AverageHouseWidth = blockData.PerimeterLength / blockData.NumberOfUnits;
                    }
                    else
                    {
                        blockData.AverageHouseWidth = 0f;
                    }
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.HouseWidth)
                {
                    blockData.AverageHouseWidth = (float)ChangeValue(blockData.AverageHouseWidth, Value, 0.0, ActionType);
                    if (blockData.AverageHouseWidth > 0f)
                    {
                        // House width divides the perimeter into units. A perimeter of 300 with a
                        // width of 6 gives 50 units. A zero width gives zero units and zero
                        // density.
                        blockData.NumberOfUnits = blockData.PerimeterLength / blockData.AverageHouseWidth;
                    }
                    else
                    {
                        blockData.NumberOfUnits = 0f;
                    }
                    if (blockData.BlockArea > 0f)
                    {
                        blockData.ResidentialDensity = blockData.NumberOfUnits / blockData.BlockArea;
                    }
                    else
                    {
                        blockData.ResidentialDensity = 0f;
                    }
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.HabRoomNumber)
                {
                    double habitableRooms = (float)ChangeValue(blockData.NumberOfUnits * blockData.HabitableRoomsNumber, Value, 0.0, ActionType);
                    if (blockData.NumberOfUnits > 0f)
                    {
                        blockData.HabitableRoomsNumber = (float)(habitableRooms / (double)blockData.NumberOfUnits);
                    }
                }
                if (ApplyAction(mainData.Defaults, blockData.FloorDataBlock, blockData, blockData.BlockArea, (float)blockData.Stats.statsPopulation, (float)blockData.Stats.statsNumberOfUnits, blockData.GFA, isResidential: true))
                {
                    names.Add(blockData.Name);
                }
            }
            if (blockData.Type == BlockData.BlockTypes.Mixed)
            {
                // Each mixed entry's absolute area is capped at the block area divided by the
                // number of entries. A block area of 2400 with 3 entries gives a cap of 800.
                double maxMixedArea = blockData.BlockArea;
                if (blockData.MixedUseFloorData.Count > 0)
                {
                    maxMixedArea = blockData.BlockArea / (float)blockData.MixedUseFloorData.Count;
                }
                // Mixed blocks are edited only per floor, and only when this flag is true.
                if (isApplyToFloorsAndSubdivisions)
                {
                    for (int j = 0; j < blockData.MixedUseFloorData.Count; j++)
                    {
                        FloorData floorData = blockData.MixedUseFloorData[j];
                        if (ActionTarget == ActionTargets.GFA)
                        {
                            floorData.MixedBlockAreaAbsolute = (float)Math.Min(maxMixedArea, ChangeValue(floorData.MixedBlockAreaAbsolute, Value, 0.0, ActionType));
                            if (blockData.BlockArea > 0f)
                            {
                                // The percentage is stored as a fraction of the block area.
                                floorData.MixedBlockPercentage = floorData.MixedBlockAreaAbsolute / blockData.BlockArea;
                            }
                            // GFA is the floor-area ratio × the absolute area. A ratio of 2.5 over
                            // 400 gives 1000.
                            floorData.GFA = (float)(floorData.MixedBlockFloorAreaRatio * floorData.MixedBlockAreaAbsolute);
                            names.Add(blockData.Name);
                        }
                        if (ActionTarget == ActionTargets.NFA)
                        {
                            floorData.NetFloorArea = (float)ChangeValue(floorData.NetFloorArea, Value, 0.0, ActionType);
                            if (floorData.GFA > 0.0)
                            {
                                floorData.NetFloorAreaPercent = floorData.NetFloorArea / floorData.GFA;
                            }
                            if (floorData.NumberOfUnits > 0.0)
                            {
                                floorData.UnitFloorArea = floorData.NetFloorArea / floorData.NumberOfUnits;
                            }
                            if (floorData.isUnitFloorAreaLocked && floorData.UnitFloorArea > 0.0)
                            {
                                floorData.NumberOfUnits = floorData.NetFloorArea / floorData.UnitFloorArea;
                            }
                        }
                        if (ActionTarget == ActionTargets.NFAPercent)
                        {
                            floorData.NetFloorAreaPercent = (float)ChangeValue(floorData.NetFloorAreaPercent, Value, 0.0, ActionType);
                            floorData.NetFloorArea = floorData.GFA * floorData.NetFloorAreaPercent;
                            if (floorData.NumberOfUnits > 0.0)
                            {
                                floorData.UnitFloorArea = floorData.NetFloorArea / floorData.NumberOfUnits;
                            }
                            if (floorData.isUnitFloorAreaLocked && floorData.UnitFloorArea > 0.0)
                            {
                                floorData.NumberOfUnits = floorData.NetFloorArea / floorData.UnitFloorArea;
                            }
                            names.Add(blockData.Name);
                        }
                        if (ActionTarget == ActionTargets.NoUnits)
                        {
                            floorData.NumberOfUnits = (float)ChangeValue(floorData.NumberOfUnits, Value, 0.0, ActionType);
                            if (floorData.NumberOfUnits > 0.0)
                            {
                                floorData.UnitFloorArea = floorData.NetFloorArea / floorData.NumberOfUnits;
                            }
                            else
                            {
                                floorData.UnitFloorArea = 0.0;
                            }
                            names.Add(blockData.Name);
                        }
                        if (ActionTarget == ActionTargets.UnitFloorArea)
                        {
                            floorData.UnitFloorArea = (float)ChangeValue(floorData.UnitFloorArea, Value, 0.0, ActionType);
                            if (floorData.UnitFloorArea > 0.0)
                            {
                                floorData.NumberOfUnits = floorData.NetFloorArea / floorData.UnitFloorArea;
                            }
                            names.Add(blockData.Name);
                        }
                        if (ActionTarget == ActionTargets.HabRoomNumber)
                        {
                            double habitableRooms = (float)ChangeValue(floorData.NumberOfUnits * floorData.HabitableNumber, Value, 0.0, ActionType);
                            if (floorData.NumberOfUnits > 0.0)
                            {
                                floorData.HabitableNumber = (float)(habitableRooms / floorData.NumberOfUnits);
                            }
                        }
                        // Units and unit floor area were changed above, so the floor-level edit
                        // leaves them.
                        if (ActionTarget != ActionTargets.NoUnits && ActionTarget != ActionTargets.UnitFloorArea && ApplyAction(mainData.Defaults, floorData, blockData, (float)floorData.MixedBlockAreaAbsolute, (float)floorData.GetPopulation(mainData.Defaults, out var _), (float)floorData.NumberOfUnits, floorData.GFA, floorData.isResidential))
                        {
                            names.Add(blockData.Name);
                        }
                    }
                }
            }
            if (blockData.Type == BlockData.BlockTypes.PerimeterMixedUse)
            {
                if (ActionTarget == ActionTargets.GFA)
                {
                    blockData.GFA = (float)ChangeValue(blockData.GFA, Value, 0.0, ActionType);
                    if ((double)((blockData.NumberOfFloors + blockData.NumberOfBasements) * blockData.MaxFloorArea) < (double)blockData.GFA)
                    {
                        blockData.NumberOfFloors = (int)Math.Ceiling((float)blockData.GFA / blockData.MaxFloorArea - (float)blockData.NumberOfBasements);
                    }
                    float depth = blockData.GetDepthFromFloorArea(blockData.GFA / (blockData.NumberOfFloors + blockData.NumberOfBasements), blockData.LeftDepths, blockData.RightDepths, out var isChangeSetBack);
                    blockData.ChangeBlockDepth(depth, isChangeSetBack, mainData.Routes);
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.BlockDepth)
                {
                    // This depth change always passes isChangeSetBack as true. The GFA path
                    // instead uses the flag returned by GetDepthFromFloorArea.
                    blockData.ChangeBlockDepth((float)Math.Min(blockData.MaxDepth, ChangeValue(blockData.Depth, Value, 0.0, ActionType)), isDepthAbsolute: true, mainData.Routes);
                    blockData.GFA = (float)blockData.GetFloorAreaFromDepth(blockData.LeftDepths, blockData.RightDepths) * (blockData.NumberOfFloors + blockData.NumberOfBasements);
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.NoStoreys)
                {
                    blockData.NumberOfFloors = (int)Math.Min(FloorCollectionData.MAXIMUM_FLOOR_NUMBER, ChangeValue(blockData.NumberOfFloors, Value, 0.0, ActionType));
                    names.Add(blockData.Name);
                }
                else if (ActionTarget == ActionTargets.NoBasements)
                {
                    blockData.NumberOfBasements = (int)Math.Min(FloorCollectionData.MAXIMUM_FLOOR_NUMBER, ChangeValue(blockData.NumberOfBasements, Value, 0.0, ActionType));
                    names.Add(blockData.Name);
                }
            }
            if (blockData.Type == BlockData.BlockTypes.Building || blockData.Type == BlockData.BlockTypes.PerimeterMixedUse)
            {
                // PerimeterMixedUse blocks have had their storeys and basements changed above.
                if (ActionTarget == ActionTargets.NoStoreys && blockData.Type == BlockData.BlockTypes.Building)
                {
                    blockData.NumberOfFloors = (int)Math.Min(FloorCollectionData.MAXIMUM_FLOOR_NUMBER, ChangeValue(blockData.NumberOfFloors, Value, 0.0, ActionType));
                    names.Add(blockData.Name);
                }
                if (ActionTarget == ActionTargets.NoBasements && blockData.Type == BlockData.BlockTypes.Building)
                {
                    blockData.NumberOfBasements = (int)Math.Min(FloorCollectionData.MAXIMUM_FLOOR_NUMBER, ChangeValue(blockData.NumberOfBasements, Value, 0.0, ActionType));
                    names.Add(blockData.Name);
                }
                if (isApplyToFloorsAndSubdivisions)
                {
                    // Floor indices run from -NumberOfBasements up to NumberOfFloors - 1.
                    // Basements are negative, and SelectedFloorIndex uses the same scale.
                    for (int k = -blockData.NumberOfBasements; k < blockData.NumberOfFloors; k++)
                    {
                        // Floor-relative qualifiers compare against the block's selected floor.
                        // All the block-wide qualifiers include every floor.
                        bool isFloorIncluded = (ActionQualifierType == ActionQualifierTypes.CurrentFloor && k == blockData.SelectedFloorIndex)
                            || (ActionQualifierType == ActionQualifierTypes.CurrentFloorAndAbove && k >= blockData.SelectedFloorIndex)
                            || (ActionQualifierType == ActionQualifierTypes.CurrentFloorAndBelow && k <= blockData.SelectedFloorIndex)
                            || ActionQualifierType == ActionQualifierTypes.Everything
                            || ActionQualifierType == ActionQualifierTypes.AllCityItems
                            || ActionQualifierType == ActionQualifierTypes.AllBlocks;
                        if (!isFloorIncluded)
                        {
                            continue;
                        }
                        FloorData indexedFloorData = blockData.GetIndexedFloorData(k);
                        // PerimeterMixedUse blocks, and buildings with fewer than two
                        // subdivisions, edit the floor's own mixed-use list. Otherwise each
                        // subdivision's list is edited instead, and the floor's own list is not
                        // touched.
                        if (blockData.Type == BlockData.BlockTypes.PerimeterMixedUse || indexedFloorData.Subdivs.Count < 2)
                        {
                            foreach (FloorData mixedUseFloor in indexedFloorData.mixedUseFloors)
                            {
                                if (ActionTarget == ActionTargets.NFA)
                                {
                                    // Net floor area is capped at that floor's GFA.
                                    mixedUseFloor.NetFloorArea = (float)Math.Min(mixedUseFloor.GFA, ChangeValue(mixedUseFloor.NetFloorArea, Value, 0.0, ActionType));
                                    if (mixedUseFloor.NetFloorArea > 0.0)
                                    {
                                        mixedUseFloor.NetFloorAreaPercent = mixedUseFloor.NetFloorArea / mixedUseFloor.GFA;
                                    }
                                    if (mixedUseFloor.NumberOfUnits > 0.0)
                                    {
                                        mixedUseFloor.UnitFloorArea = mixedUseFloor.NetFloorArea / mixedUseFloor.NumberOfUnits;
                                    }
                                    if (mixedUseFloor.isUnitFloorAreaLocked && mixedUseFloor.UnitFloorArea > 0.0)
                                    {
                                        mixedUseFloor.NumberOfUnits = mixedUseFloor.NetFloorArea / mixedUseFloor.UnitFloorArea;
                                    }
                                }
                                if (ActionTarget == ActionTargets.NFAPercent)
                                {
                                    // NFA percent is a fraction capped at 1.0, not a 0-100 figure.
                                    // With a GFA of 500 and 0.8, the NFA is 400.
                                    mixedUseFloor.NetFloorAreaPercent = (float)Math.Min(1.0, ChangeValue(mixedUseFloor.NetFloorAreaPercent, Value, 0.0, ActionType));
                                    mixedUseFloor.NetFloorArea = mixedUseFloor.GFA * mixedUseFloor.NetFloorAreaPercent;
                                    if (mixedUseFloor.NumberOfUnits > 0.0)
                                    {
                                        mixedUseFloor.UnitFloorArea = mixedUseFloor.NetFloorArea / mixedUseFloor.NumberOfUnits;
                                    }
                                    if (mixedUseFloor.isUnitFloorAreaLocked && mixedUseFloor.UnitFloorArea > 0.0)
                                    {
                                        mixedUseFloor.NumberOfUnits = mixedUseFloor.NetFloorArea / mixedUseFloor.UnitFloorArea;
                                    }
                                    names.Add(blockData.Name);
                                }
                                if (ActionTarget == ActionTargets.NoUnits)
                                {
                                    mixedUseFloor.NumberOfUnits = (float)ChangeValue(mixedUseFloor.NumberOfUnits, Value, 0.0, ActionType);
                                    if (mixedUseFloor.NumberOfUnits > 0.0)
                                    {
                                        mixedUseFloor.UnitFloorArea = mixedUseFloor.NetFloorArea / mixedUseFloor.NumberOfUnits;
                                    }
                                    else
                                    {
                                        mixedUseFloor.UnitFloorArea = 0.0;
                                    }
                                    names.Add(blockData.Name);
                                }
                                if (ActionTarget == ActionTargets.UnitFloorArea)
                                {
                                    mixedUseFloor.UnitFloorArea = (float)ChangeValue(mixedUseFloor.UnitFloorArea, Value, 0.0, ActionType);
                                    if (mixedUseFloor.UnitFloorArea > 0.0)
                                    {
                                        mixedUseFloor.NumberOfUnits = mixedUseFloor.NetFloorArea / mixedUseFloor.UnitFloorArea;
                                    }
                                    names.Add(blockData.Name);
                                }
                                // At this level, habitable rooms change only on residential
                                // floors.
                                if (ActionTarget == ActionTargets.HabRoomNumber && mixedUseFloor.isResidential)
                                {
                                    double habitableRooms = (float)ChangeValue(mixedUseFloor.NumberOfUnits * mixedUseFloor.HabitableNumber, Value, 0.0, ActionType);
                                    if (mixedUseFloor.NumberOfUnits > 0.0)
                                    {
                                        mixedUseFloor.HabitableNumber = (float)(habitableRooms / mixedUseFloor.NumberOfUnits);
                                    }
                                }
                                // These floors pass their GFA as both the area and the GFA base.
                                if (ActionTarget != ActionTargets.NoUnits && ActionTarget != ActionTargets.UnitFloorArea && ApplyAction(mainData.Defaults, mixedUseFloor, blockData, mixedUseFloor.GFA, (float)mixedUseFloor.GetPopulation(mainData.Defaults, out var _), (float)mixedUseFloor.NumberOfUnits, mixedUseFloor.GFA, mixedUseFloor.isResidential))
                                {
                                    names.Add(blockData.Name);
                                }
                            }
                        }
                        else
                        {
                            for (int l = 0; l < indexedFloorData.Subdivs.Count; l++)
                            {
                                foreach (FloorData mixedUseFloor2 in indexedFloorData.Subdivs[l].Data.mixedUseFloors)
                                {
                                    if (ActionTarget == ActionTargets.NFA)
                                    {
                                        mixedUseFloor2.NetFloorArea = (float)Math.Min(mixedUseFloor2.GFA, ChangeValue(mixedUseFloor2.NetFloorArea, Value, 0.0, ActionType));
                                        if (mixedUseFloor2.NetFloorArea > 0.0)
                                        {
                                            mixedUseFloor2.NetFloorAreaPercent = mixedUseFloor2.NetFloorArea / mixedUseFloor2.GFA;
                                        }
                                        if (mixedUseFloor2.NumberOfUnits > 0.0)
                                        {
                                            mixedUseFloor2.UnitFloorArea = mixedUseFloor2.NetFloorArea / mixedUseFloor2.NumberOfUnits;
                                        }
                                        if (mixedUseFloor2.isUnitFloorAreaLocked && mixedUseFloor2.UnitFloorArea > 0.0)
                                        {
                                            mixedUseFloor2.NumberOfUnits = mixedUseFloor2.NetFloorArea / mixedUseFloor2.UnitFloorArea;
                                        }
                                    }
                                    if (ActionTarget == ActionTargets.NFAPercent)
                                    {
                                        mixedUseFloor2.NetFloorAreaPercent = (float)Math.Min(1.0, ChangeValue(mixedUseFloor2.NetFloorAreaPercent, Value, 0.0, ActionType));
                                        mixedUseFloor2.NetFloorArea = mixedUseFloor2.GFA * mixedUseFloor2.NetFloorAreaPercent;
                                        if (mixedUseFloor2.NumberOfUnits > 0.0)
                                        {
                                            mixedUseFloor2.UnitFloorArea = mixedUseFloor2.NetFloorArea / mixedUseFloor2.NumberOfUnits;
                                        }
                                        if (mixedUseFloor2.isUnitFloorAreaLocked && mixedUseFloor2.UnitFloorArea > 0.0)
                                        {
                                            mixedUseFloor2.NumberOfUnits = mixedUseFloor2.NetFloorArea / mixedUseFloor2.UnitFloorArea;
                                        }
                                        names.Add(blockData.Name);
                                    }
                                    if (ActionTarget == ActionTargets.NoUnits)
                                    {
                                        mixedUseFloor2.NumberOfUnits = (float)ChangeValue(mixedUseFloor2.NumberOfUnits, Value, 0.0, ActionType);
                                        if (mixedUseFloor2.NumberOfUnits > 0.0)
                                        {
                                            mixedUseFloor2.UnitFloorArea = mixedUseFloor2.NetFloorArea / mixedUseFloor2.NumberOfUnits;
                                        }
                                        else
                                        {
                                            mixedUseFloor2.UnitFloorArea = 0.0;
                                        }
                                        names.Add(blockData.Name);
                                    }
                                    if (ActionTarget == ActionTargets.UnitFloorArea)
                                    {
                                        mixedUseFloor2.UnitFloorArea = (float)ChangeValue(mixedUseFloor2.UnitFloorArea, Value, 0.0, ActionType);
                                        if (mixedUseFloor2.UnitFloorArea > 0.0)
                                        {
                                            mixedUseFloor2.NumberOfUnits = mixedUseFloor2.NetFloorArea / mixedUseFloor2.UnitFloorArea;
                                        }
                                        names.Add(blockData.Name);
                                    }
                                    if (ActionTarget == ActionTargets.HabRoomNumber && mixedUseFloor2.isResidential)
                                    {
                                        double habitableRooms = (float)ChangeValue(mixedUseFloor2.NumberOfUnits * mixedUseFloor2.HabitableNumber, Value, 0.0, ActionType);
                                        if (mixedUseFloor2.NumberOfUnits > 0.0)
                                        {
                                            mixedUseFloor2.HabitableNumber = (float)(habitableRooms / mixedUseFloor2.NumberOfUnits);
                                        }
                                    }
                                    if (ActionTarget != ActionTargets.NoUnits && ActionTarget != ActionTargets.UnitFloorArea && ApplyAction(mainData.Defaults, mixedUseFloor2, blockData, (float)mixedUseFloor2.GFA, (float)mixedUseFloor2.GetPopulation(mainData.Defaults, out var _), (float)mixedUseFloor2.NumberOfUnits, mixedUseFloor2.GFA, mixedUseFloor2.isResidential))
                                    {
                                        names.Add(blockData.Name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // This runs after all type-specific edits, so it uses the floor count as those edits
            // left it.
            if ((ActionTarget == ActionTargets.BuildingHeight || ActionTarget == ActionTargets.RoofLevel) && (blockData.Type == BlockData.BlockTypes.Building || blockData.Type == BlockData.BlockTypes.PerimeterMixedUse || blockData.Type == BlockData.BlockTypes.PerimeterTerraced))
            {
                double indexedFloorTopHeight = blockData.GetIndexedFloorTopHeight(blockData.NumberOfFloors - 1);
                // Roof level is the absolute top of the highest floor. Building height is measured
                // from the base of floor index 0, so basements, which have negative indices, are
                // not counted.
                double currentHeight = ((ActionTarget != ActionTargets.BuildingHeight) ? blockData.GetIndexedFloorTopHeight(blockData.NumberOfFloors - 1) : (blockData.GetIndexedFloorTopHeight(blockData.NumberOfFloors - 1) - blockData.GetIndexedFloorBaseHeight(0)));
                double newTopHeight = ChangeValue(currentHeight, Value, 0.0, ActionType);
                if (ActionTarget == ActionTargets.BuildingHeight)
                {
                    // A building height target is turned back into an absolute top height so it
                    // can be compared with indexedFloorTopHeight.
                    newTopHeight += blockData.GetIndexedFloorBaseHeight(0);
                }
                // The top floor's own height is the step size. The 0.1 lower bound keeps the
                // divisor positive when that floor has zero or negative height.
                double floorHeight = Math.Max(0.1, blockData.GetIndexedFloorTopHeight(blockData.NumberOfFloors - 1) - blockData.GetIndexedFloorBaseHeight(blockData.NumberOfFloors - 1));
                // A height change of 0.1 or less leaves the storey count as it is.
                if (Math.Abs(newTopHeight - indexedFloorTopHeight) > 0.1)
                {
                    // The storey count changes by whole top-floor heights, rounded toward negative
                    // infinity, and stays within 0 to 400. With the top at 30, a floor height of 3
                    // and a new top of 37, the difference is 7 / 3 = 2.33, so 2 floors are added.
                    // With a new top of 25, -5 / 3 = -1.67 floors to -2, so 2 floors are removed.
                    blockData.NumberOfFloors = Math.Max(0, Math.Min(FloorCollectionData.MAXIMUM_FLOOR_NUMBER, blockData.NumberOfFloors + (int)Math.Floor((newTopHeight - indexedFloorTopHeight) / floorHeight)));
                }
            }
            // Custom variables on the FloorDataBlock of the block types that have floors are set
            // only for block-wide qualifiers; the other types had theirs set above. Block area is
            // passed as the GFA base here.
            if (ActionTarget == ActionTargets.CustomVariable && (blockData.Type == BlockData.BlockTypes.Building || blockData.Type == BlockData.BlockTypes.PerimeterMixedUse || blockData.Type == BlockData.BlockTypes.Mixed) && (ActionQualifierType == ActionQualifierTypes.Everything || ActionQualifierType == ActionQualifierTypes.AllCityItems || ActionQualifierType == ActionQualifierTypes.AllBlocks) && ApplyAction(mainData.Defaults, blockData.FloorDataBlock, blockData, blockData.BlockArea, (float)blockData.Stats.statsPopulation, (float)blockData.Stats.statsNumberOfUnits, blockData.BlockArea, isResidential: true))
            {
                names.Add(blockData.Name);
            }
            return names;
        }

        /// <summary>
        /// This is the floor-level edit. Area, Population, NumberOfUnits and GFA are base figures
        /// chosen by the caller: block area with block stats for whole blocks, or mixed area or GFA
        /// with per-floor figures for floors. The same target can therefore give different numbers
        /// depending on the entry point. It returns true when a handled branch ran, and the caller
        /// then records the block name.
        /// </summary>
        private bool ApplyAction(DefaultsData Defaults, FloorData aFloorData, BlockData aBlockData, float Area, float Population, float NumberOfUnits, float GFA, bool isResidential)
        {
            // Land use is changed only on Mixed, PerimeterMixedUse and Building blocks. An empty
            // custom name selects the built-in ValueLandUse and sets CustomLandUseID to -1.
            // Otherwise the first library entry with that exact name sets only CustomLandUseID and
            // leaves Use as it is. If no name matches, the code falls through and returns false.
            if (ActionTarget == ActionTargets.LandUse && (aBlockData.Type == BlockData.BlockTypes.Mixed || aBlockData.Type == BlockData.BlockTypes.PerimeterMixedUse || aBlockData.Type == BlockData.BlockTypes.Building))
            {
                if (ValueCustomLandUseName == "")
                {
                    aFloorData.Use = ValueLandUse;
                    aFloorData.CustomLandUseID = -1L;
                    return true;
                }
                foreach (CustomLandUsesLibraryData.CustomLandUseData value in CustomLandUsesLibraryData.Instance.Values)
                {
                    if (value.Name == ValueCustomLandUseName)
                    {
                        aFloorData.CustomLandUseID = value.ID;
                        return true;
                    }
                }
            }
            if (ActionTarget == ActionTargets.IsPopulationDefault)
            {
                aFloorData.isOccupancyEstimated = BoolValue;
            }
            if (ActionTarget == ActionTargets.IsResourceUseDefault)
            {
                aFloorData.isResourceUseDefault = BoolValue;
            }
            if (ActionTarget == ActionTargets.NoUnits)
            {
                // The unit count starts from the caller's base figure, not from the floor's stored
                // NumberOfUnits.
                aFloorData.NumberOfUnits = ChangeValue(NumberOfUnits, Value, 0.0, ActionType);
                if (aFloorData.Stats.statsFootPrint > 0.0)
                {
                    aFloorData.UnitDensity = aFloorData.NumberOfUnits / aFloorData.Stats.statsFootPrint;
                }
                if (aFloorData.NumberOfUnits > 0.0)
                {
                    aFloorData.UnitFloorArea = aFloorData.GFA / aFloorData.NumberOfUnits;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.NetResDensity && aFloorData.isResidential)
            {
                // Density is units per footprint, using the caller's unit count. With a zero
                // footprint, density starts at 0 and the resulting unit count is 0.
                double currentDensity = 0.0;
                if (aFloorData.Stats.statsFootPrint > 0.0)
                {
                    currentDensity = NumberOfUnits / aFloorData.Stats.statsFootPrint;
                }
                double newDensity = ChangeValue(currentDensity, Value, 0.0, ActionType);
                aFloorData.NumberOfUnits = newDensity * aFloorData.Stats.statsFootPrint;
                if (aFloorData.Stats.statsFootPrint > 0.0)
                {
                    aFloorData.UnitDensity = aFloorData.NumberOfUnits / aFloorData.Stats.statsFootPrint;
                }
                if (aFloorData.NumberOfUnits > 0.0)
                {
                    aFloorData.UnitFloorArea = aFloorData.GFA / aFloorData.NumberOfUnits;
                }
                else
                {
                    aFloorData.UnitFloorArea = 0.0;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.UnitFloorArea)
            {
                // Changing unit floor area keeps GFA fixed and rederives the count. With a GFA of
                // 600 and a new unit area of 75, the count is 8. A zero unit area gives zero
                // units.
                aFloorData.UnitFloorArea = ChangeValue(aFloorData.UnitFloorArea, Value, 0.0, ActionType);
                if (aFloorData.UnitFloorArea > 0.0)
                {
                    aFloorData.NumberOfUnits = aFloorData.GFA / aFloorData.UnitFloorArea;
                }
                else
                {
                    aFloorData.NumberOfUnits = 0.0;
                }
                if (aFloorData.Stats.statsFootPrint > 0.0)
                {
                    aFloorData.UnitDensity = aFloorData.NumberOfUnits / aFloorData.Stats.statsFootPrint;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.Population)
            {
                // A direct population value turns off occupancy estimation, so the number entered
                // is the one kept.
                aFloorData.OccupancyNumber = (float)ChangeValue(Population, Value, 0.0, ActionType);
                aFloorData.isOccupancyEstimated = false;
                return true;
            }
            // Residential population applies if either the caller's flag or the floor's own flag
            // says residential.
            if (ActionTarget == ActionTargets.ResPopulation && (isResidential || aFloorData.isResidential))
            {
                aFloorData.OccupancyNumber = (float)ChangeValue(Population, Value, 0.0, ActionType);
                aFloorData.isOccupancyEstimated = false;
                return true;
            }
            if (ActionTarget == ActionTargets.PopulationDensity && Area > 0f)
            {
                // Population density here is area per person, matching the "AreaPerPerson"
                // measurement. Raising it lowers occupancy. With an area of 1000 and 50 people,
                // the rate is 20. Setting it to 25 gives 40 people. If the new rate is 0,
                // occupancy is left as it was, but it is still marked as not estimated.
                double areaPerPerson = 0.0;
                if (Population > 0f)
                {
                    areaPerPerson = Area / Population;
                }
                double newAreaPerPerson = ChangeValue(areaPerPerson, Value, 0.0, ActionType);
                if (newAreaPerPerson > 0.0)
                {
                    aFloorData.OccupancyNumber = (float)((double)Area / newAreaPerPerson);
                }
                aFloorData.isOccupancyEstimated = false;
                return true;
            }
            if (ActionTarget == ActionTargets.CO2Embodied)
            {
                aFloorData.isResourceUseDefault = false;
                // Embodied CO2 is edited as a total and then stored in the form given by
                // ResourceEmbodiedCO2Type. With PerUnit and 10 units, a new total of 500 is stored
                // as 50. If the unit count or GFA needed for that form is zero, nothing is stored,
                // but the method still returns true.
                double embodiedCO2 = aFloorData.GetEmbodiedCO2(GFA, NumberOfUnits);
                embodiedCO2 = ChangeValue(embodiedCO2, Value, 0.0, ActionType);
                if (aFloorData.ResourceEmbodiedCO2Type == FloorData.EmbodiedCO2Type.Total)
                {
                    aFloorData.ResourceEmbodiedCO2 = embodiedCO2;
                }
                if (aFloorData.ResourceEmbodiedCO2Type == FloorData.EmbodiedCO2Type.PerUnit && NumberOfUnits > 0f)
                {
                    aFloorData.ResourceEmbodiedCO2 = embodiedCO2 / (double)NumberOfUnits;
                }
                if (aFloorData.ResourceEmbodiedCO2Type == FloorData.EmbodiedCO2Type.PerArea && GFA > 0f)
                {
                    aFloorData.ResourceEmbodiedCO2 = embodiedCO2 / (double)GFA;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.CO2EmbodiedPerArea && GFA > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                double embodiedCO2 = aFloorData.GetEmbodiedCO2(GFA, NumberOfUnits);
                // The per-area edit works on total / GFA. With a GFA of 200 and a total of 6000,
                // the rate is 30. Setting it to 25 makes the total 5000, which is then stored in
                // the floor's CO2 form.
                embodiedCO2 = GFA * (float)ChangeValue(embodiedCO2 / (double)GFA, Value, 0.0, ActionType);
                if (aFloorData.ResourceEmbodiedCO2Type == FloorData.EmbodiedCO2Type.Total)
                {
                    aFloorData.ResourceEmbodiedCO2 = embodiedCO2;
                }
                if (aFloorData.ResourceEmbodiedCO2Type == FloorData.EmbodiedCO2Type.PerUnit && NumberOfUnits > 0f)
                {
                    aFloorData.ResourceEmbodiedCO2 = embodiedCO2 / (double)NumberOfUnits;
                }
                if (aFloorData.ResourceEmbodiedCO2Type == FloorData.EmbodiedCO2Type.PerArea && GFA > 0f)
                {
                    aFloorData.ResourceEmbodiedCO2 = embodiedCO2 / (double)GFA;
                }
                return true;
            }
            // The current totals are fetched once, before any resource branch runs. Rate targets
            // (per area, per person, per unit) divide the total by the caller's base figure,
            // change that rate, and then multiply back. For example, a total of 12000 over a GFA
            // of 400 is 30 per area. Increasing it by 5 gives 35, so the total becomes 14000. The
            // other three stored rates are then rederived from the new total.
            ResourceUseData totalResourceUse = ResourceUseData.GetTotalResourceUse(Defaults, aBlockData, aFloorData);
            if (ActionTarget == ActionTargets.ElectricityTotal)
            {
                // Every resource write also clears isResourceUseDefault, so the explicit figures
                // replace the defaulted ones.
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Electrical = (float)ChangeValue(totalResourceUse.Electrical, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Electrical = aFloorData.ResourceTotal.Electrical / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Electrical = aFloorData.ResourceTotal.Electrical / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Electrical = aFloorData.ResourceTotal.Electrical / Population;
                }
                return true;
            }
            // Rate targets apply only when their divisor is positive. With a zero GFA, population
            // or unit count, no branch matches and the method returns false, leaving the values
            // unchanged.
            if (ActionTarget == ActionTargets.ElectricityPerArea && GFA > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Electrical = GFA * (float)ChangeValue(totalResourceUse.Electrical / (double)GFA, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Electrical = aFloorData.ResourceTotal.Electrical / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Electrical = aFloorData.ResourceTotal.Electrical / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Electrical = aFloorData.ResourceTotal.Electrical / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.ElectricityPerPerson && Population > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Electrical = Population * (float)ChangeValue(totalResourceUse.Electrical / (double)Population, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Electrical = aFloorData.ResourceTotal.Electrical / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Electrical = aFloorData.ResourceTotal.Electrical / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Electrical = aFloorData.ResourceTotal.Electrical / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.ElectricityPerUnit && NumberOfUnits > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Electrical = NumberOfUnits * (float)ChangeValue(totalResourceUse.Electrical / (double)NumberOfUnits, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Electrical = aFloorData.ResourceTotal.Electrical / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Electrical = aFloorData.ResourceTotal.Electrical / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Electrical = aFloorData.ResourceTotal.Electrical / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.GasTotal)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Gas = (float)ChangeValue(totalResourceUse.Gas, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Gas = aFloorData.ResourceTotal.Gas / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Gas = aFloorData.ResourceTotal.Gas / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Gas = aFloorData.ResourceTotal.Gas / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.GasPerArea && GFA > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Gas = GFA * (float)ChangeValue(totalResourceUse.Gas / (double)GFA, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Gas = aFloorData.ResourceTotal.Gas / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Gas = aFloorData.ResourceTotal.Gas / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Gas = aFloorData.ResourceTotal.Gas / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.GasPerPerson && Population > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Gas = Population * (float)ChangeValue(totalResourceUse.Gas / (double)Population, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Gas = aFloorData.ResourceTotal.Gas / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Gas = aFloorData.ResourceTotal.Gas / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Gas = aFloorData.ResourceTotal.Gas / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.GasPerUnit && NumberOfUnits > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Gas = NumberOfUnits * (float)ChangeValue(totalResourceUse.Gas / (double)NumberOfUnits, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Gas = aFloorData.ResourceTotal.Gas / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Gas = aFloorData.ResourceTotal.Gas / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Gas = aFloorData.ResourceTotal.Gas / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.WaterTotal)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Water = (float)ChangeValue(totalResourceUse.Water, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Water = aFloorData.ResourceTotal.Water / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Water = aFloorData.ResourceTotal.Water / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Water = aFloorData.ResourceTotal.Water / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.WaterPerArea && GFA > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Water = GFA * (float)ChangeValue(totalResourceUse.Water / (double)GFA, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Water = aFloorData.ResourceTotal.Water / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Water = aFloorData.ResourceTotal.Water / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Water = aFloorData.ResourceTotal.Water / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.WaterPerPerson && Population > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Water = Population * (float)ChangeValue(totalResourceUse.Water / (double)Population, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Water = aFloorData.ResourceTotal.Water / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Water = aFloorData.ResourceTotal.Water / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Water = aFloorData.ResourceTotal.Water / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.WaterPerUnit && NumberOfUnits > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Water = NumberOfUnits * (float)ChangeValue(totalResourceUse.Water / (double)NumberOfUnits, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Water = aFloorData.ResourceTotal.Water / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Water = aFloorData.ResourceTotal.Water / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Water = aFloorData.ResourceTotal.Water / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.RefuseTotal)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Refuse = (float)ChangeValue(totalResourceUse.Refuse, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Refuse = aFloorData.ResourceTotal.Refuse / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Refuse = aFloorData.ResourceTotal.Refuse / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Refuse = aFloorData.ResourceTotal.Refuse / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.RefusePerArea && GFA > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Refuse = GFA * (float)ChangeValue(totalResourceUse.Refuse / (double)GFA, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Refuse = aFloorData.ResourceTotal.Refuse / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Refuse = aFloorData.ResourceTotal.Refuse / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Refuse = aFloorData.ResourceTotal.Refuse / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.RefusePerPerson && Population > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Refuse = Population * (float)ChangeValue(totalResourceUse.Refuse / (double)Population, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Refuse = aFloorData.ResourceTotal.Refuse / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Refuse = aFloorData.ResourceTotal.Refuse / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Refuse = aFloorData.ResourceTotal.Refuse / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.RefusePerUnit && NumberOfUnits > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Refuse = NumberOfUnits * (float)ChangeValue(totalResourceUse.Refuse / (double)NumberOfUnits, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Refuse = aFloorData.ResourceTotal.Refuse / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Refuse = aFloorData.ResourceTotal.Refuse / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Refuse = aFloorData.ResourceTotal.Refuse / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OnsiteTotal)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.OnSite = (float)ChangeValue(totalResourceUse.OnSite, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.OnSite = aFloorData.ResourceTotal.OnSite / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.OnSite = aFloorData.ResourceTotal.OnSite / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.OnSite = aFloorData.ResourceTotal.OnSite / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OnsitePerArea && GFA > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.OnSite = GFA * (float)ChangeValue(totalResourceUse.OnSite / (double)GFA, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.OnSite = aFloorData.ResourceTotal.OnSite / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.OnSite = aFloorData.ResourceTotal.OnSite / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.OnSite = aFloorData.ResourceTotal.OnSite / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OnsitePerPerson && Population > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.OnSite = Population * (float)ChangeValue(totalResourceUse.OnSite / (double)Population, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.OnSite = aFloorData.ResourceTotal.OnSite / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.OnSite = aFloorData.ResourceTotal.OnSite / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.OnSite = aFloorData.ResourceTotal.OnSite / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OnsitePerUnit && NumberOfUnits > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.OnSite = NumberOfUnits * (float)ChangeValue(totalResourceUse.OnSite / (double)NumberOfUnits, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.OnSite = aFloorData.ResourceTotal.OnSite / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.OnSite = aFloorData.ResourceTotal.OnSite / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.OnSite = aFloorData.ResourceTotal.OnSite / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OtherTotal)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Other = (float)ChangeValue(totalResourceUse.Other, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Other = aFloorData.ResourceTotal.Other / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Other = aFloorData.ResourceTotal.Other / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Other = aFloorData.ResourceTotal.Other / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OtherPerArea && GFA > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Other = GFA * (float)ChangeValue(totalResourceUse.Other / (double)GFA, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Other = aFloorData.ResourceTotal.Other / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Other = aFloorData.ResourceTotal.Other / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Other = aFloorData.ResourceTotal.Other / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OtherPerPerson && Population > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Other = Population * (float)ChangeValue(totalResourceUse.Other / (double)Population, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Other = aFloorData.ResourceTotal.Other / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Other = aFloorData.ResourceTotal.Other / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Other = aFloorData.ResourceTotal.Other / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OtherPerUnit && NumberOfUnits > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.Other = NumberOfUnits * (float)ChangeValue(totalResourceUse.Other / (double)NumberOfUnits, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.Other = aFloorData.ResourceTotal.Other / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.Other = aFloorData.ResourceTotal.Other / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.Other = aFloorData.ResourceTotal.Other / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OtherGenerationTotal)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.OtherEnergyGeneration = (float)ChangeValue(totalResourceUse.OtherEnergyGeneration, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OtherGenerationPerArea && GFA > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.OtherEnergyGeneration = GFA * (float)ChangeValue(totalResourceUse.OtherEnergyGeneration / (double)GFA, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OtherGenerationPerPerson && Population > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.OtherEnergyGeneration = Population * (float)ChangeValue(totalResourceUse.OtherEnergyGeneration / (double)Population, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.OtherGenerationPerUnit && NumberOfUnits > 0f)
            {
                aFloorData.isResourceUseDefault = false;
                aFloorData.ResourceTotal.OtherEnergyGeneration = NumberOfUnits * (float)ChangeValue(totalResourceUse.OtherEnergyGeneration / (double)NumberOfUnits, Value, 0.0, ActionType);
                if (NumberOfUnits > 0f)
                {
                    aFloorData.ResourcePerUnit.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / NumberOfUnits;
                }
                if (GFA > 0f)
                {
                    aFloorData.ResourcePerArea.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / GFA;
                }
                if (Population > 0f)
                {
                    aFloorData.ResourcePerPerson.OtherEnergyGeneration = aFloorData.ResourceTotal.OtherEnergyGeneration / Population;
                }
                return true;
            }
            if (ActionTarget == ActionTargets.CustomVariable)
            {
                for (int i = 0; i < Math.Min(aFloorData.CustomVariables.Count, CustomData.Instance.UserCustomVariables.Count); i++)
                {
                    if (CustomData.Instance.UserCustomVariables[i].Name == TargetCustomVariableName)
                    {
                        if (CustomData.Instance.UserCustomVariables[i].DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                        {
                            aFloorData.CustomVariables[i].Value = BoolValue;
                        }
                        else if (CustomData.Instance.UserCustomVariables[i].DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                        {
                            aFloorData.CustomVariables[i].Value = ChangeValue(aFloorData.CustomVariables[i].DoubleValue, Value, double.MinValue, ActionType);
                        }
                        else
                        {
                            aFloorData.CustomVariables[i].Value = StringValue;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Every numeric edit goes through here. Set replaces the old value, increase adds to it
        /// and decrease subtracts from it, and the result is never below MinValue. With old 120,
        /// action 30 and a floor of 0, set gives 30, increase gives 150 and decrease gives 90.
        /// Decreasing 120 by 200 gives 0, not -80. Custom variables pass double.MinValue, so their
        /// results are in effect not floored.
        /// </summary>
        private double ChangeValue(double OldValue, double ActionValue, double MinValue, ActionTypes aActionType)
        {
            return aActionType switch
            {
                ActionTypes.set => Math.Max(MinValue, ActionValue), 
                ActionTypes.increase => Math.Max(MinValue, OldValue + ActionValue), 
                _ => Math.Max(MinValue, OldValue - ActionValue), 
            };
        }

        /// <summary>
        /// Enums are written by member name, so renaming a member stops older files from loading
        /// into it. Value is written with the current culture's number format. Load parses the same
        /// way, so a round trip depends on using the same culture.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("ActionData");
            writer.WriteAttributeString("ID", ID.ToString());
            if (Name != null)
            {
                writer.WriteAttributeString("Name", Name);
            }
            else
            {
                writer.WriteAttributeString("Name", "");
            }
            writer.WriteAttributeString("Value", Value.ToString());
            writer.WriteAttributeString("StringValue", StringValue.ToString());
            writer.WriteAttributeString("BoolValue", BoolValue.ToString());
            writer.WriteAttributeString("ActionType", Enum.GetName(typeof(ActionTypes), ActionType));
            writer.WriteAttributeString("ActionTarget", Enum.GetName(typeof(ActionTargets), ActionTarget));
            writer.WriteAttributeString("ActionQualifierType", Enum.GetName(typeof(ActionQualifierTypes), ActionQualifierType));
            writer.WriteAttributeString("ValueCustomLandUseName", ValueCustomLandUseName);
            writer.WriteAttributeString("ValueLandUse", Enum.GetName(typeof(FloorData.UseTypes), ValueLandUse));
            writer.WriteAttributeString("TargetCustomVariableName", TargetCustomVariableName);
            writer.WriteEndElement();
        }

        /// <summary>
        /// A missing or malformed ID or Value throws. Enum attributes that match no member name
        /// leave the field as it was before Load, which is the field initializer on a new object. A
        /// missing or invalid BoolValue becomes false.
        /// </summary>
        public void Load(XmlTextReader reader)
        {
            ID = long.Parse(reader["ID"]);
            Name = reader["Name"];
            if (Name == null)
            {
                Name = "";
            }
            Value = double.Parse(reader["Value"]);
            ValueCustomLandUseName = reader["ValueCustomLandUseName"];
            if (ValueCustomLandUseName == null)
            {
                ValueCustomLandUseName = "";
            }
            FloorData.UseTypes[] useTypeValues = (FloorData.UseTypes[])Enum.GetValues(typeof(FloorData.UseTypes));
            for (int i = 0; i < useTypeValues.Length; i++)
            {
                FloorData.UseTypes useType = useTypeValues[i];
                // A missing ValueLandUse attribute is null, matches no name, and leaves
                // ValueLandUse as it was.
                if (Enum.GetName(typeof(FloorData.UseTypes), useType) == reader["ValueLandUse"])
                {
                    ValueLandUse = useType;
                    break;
                }
            }
            ActionTypes[] actionTypeValues = (ActionTypes[])Enum.GetValues(typeof(ActionTypes));
            foreach (ActionTypes actionTypeValue in actionTypeValues)
            {
                if (Enum.GetName(typeof(ActionTypes), actionTypeValue) == reader["ActionType"])
                {
                    ActionType = actionTypeValue;
                    break;
                }
            }
            ActionTargets[] actionTargetValues = (ActionTargets[])Enum.GetValues(typeof(ActionTargets));
            foreach (ActionTargets actionTargetValue in actionTargetValues)
            {
                if (Enum.GetName(typeof(ActionTargets), actionTargetValue) == reader["ActionTarget"])
                {
                    ActionTarget = actionTargetValue;
                    break;
                }
            }
            ActionQualifierTypes[] qualifierTypeValues = (ActionQualifierTypes[])Enum.GetValues(typeof(ActionQualifierTypes));
            foreach (ActionQualifierTypes qualifierTypeValue in qualifierTypeValues)
            {
                if (Enum.GetName(typeof(ActionQualifierTypes), qualifierTypeValue) == reader["ActionQualifierType"])
                {
                    ActionQualifierType = qualifierTypeValue;
                    break;
                }
            }
            TargetCustomVariableName = reader["TargetCustomVariableName"];
            if (TargetCustomVariableName == null)
            {
                TargetCustomVariableName = "";
            }
            StringValue = reader["StringValue"];
            if (StringValue == null)
            {
                StringValue = "";
            }
            try
            {
                BoolValue = bool.Parse(reader["BoolValue"]);
            }
            catch
            {
                BoolValue = false;
            }
        }
    }
}
