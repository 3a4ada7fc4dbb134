using System;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Appraisal;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Settings;
using Xunit;

namespace TorraVia.Tests.Analysis
{
	public class AppraisalTests
	{
		// Block of 15488 m2 GFA built at 1000 a m2 when phase 1 begins (1 Jan 2020); sold for
		// 20,000,000 when the trigger "half the GFA" is reached on the phase's linear build-out.
		// Every route costs 500 a metre at the start, from the defaults: 4 x 100 m, 200,000.
		static MainDataStructure Scheme(out CostValueItemData sale)
		{
			MainDataStructure m = AnalysisModel.Square();
			m.Defaults.AppraisalStartingDate = new DateTime(2020, 1, 1);
			m.Defaults.AppraisalInterestRate = 0.05;
			m.Phases[0].StartDate = new DateTime(2020, 1, 1);
			m.Phases[0].EndDate = new DateTime(2022, 1, 1);
			TriggerPointData half = new TriggerPointData { ID = m.Triggers.NewTriggerID(), Name = "Half", TargetType = TriggerPointData.TriggerPointTargetType.TotalGFA, TargetValueSI = 7744 };
			m.Triggers.Add(half);
			m.Defaults.DefaultCostValueItemsRoute.Add(new CostValueItemData(CostValueItemData.ItemTypes.Cost)
				{ ValueType = CostValueItemData.ItemValueTypes.Per, ValuePerType = CostValueItemData.PerTypes.RouteLength, ValuePer = 500, TimingType = CostValueItemData.TimingTypes.StartDate });
			m.Blocks[0].CostsValues.Add(new CostValueItemData(CostValueItemData.ItemTypes.Construction)
				{ ValueType = CostValueItemData.ItemValueTypes.Per, ValuePerType = CostValueItemData.PerTypes.GFA, ValuePer = 1000, TimingType = CostValueItemData.TimingTypes.PhaseBeginning });
			sale = new CostValueItemData(CostValueItemData.ItemTypes.Sale) { ValueFixed = 20e6, TimingType = CostValueItemData.TimingTypes.TriggerPoint, TimingTriggerPointID = half.ID };
			m.Blocks[0].CostsValues.Add(sale);
			return m;
		}

		[Fact]
		public void AppraisalValuesDiscountsAndSolvesRatesAndResiduals()
		{
			MainDataStructure m = Scheme(out CostValueItemData sale);
			StatsData.CalculateAllStatsVariables(m);

			// Half of the phase's 15488 m2 is reached after 365.5 of its 731 days: 31 Dec 2020, one year in.
			Assert.Equal(new DateTime(2020, 12, 31), m.Triggers[0].statsTriggerDateTime);
			Assert.Equal(new DateTime(2020, 12, 31), sale.statsTimingDate);
			CostValueItemCollectionData cv = m.CostsValues;
			Assert.Equal(15488000, cv.statTotalConstruction, 2);
			Assert.Equal(20e6, cv.statTotalSale, 2);
			Assert.Equal(15488000, cv.statTotalPresentConstruction, 2);
			Assert.Equal(200000, cv.statTotalCost, 2);
			Assert.Equal(200000, cv.statTotalPresentCost, 2);
			Assert.Equal(20e6 / 1.05, cv.statTotalPresentSale, 2);
			Assert.Equal(20e6 / 1.05 - 15688000, cv.statTotalPresentIncomePlusCapitalizedMinusCost, 2);
			Assert.Equal(4312000, StatsData.ComputeAppraisalTargetValue(m, SettingsAppraisalData.AppraisalTargetTypes.GrossDevelopmentValue), 2);
			Assert.Equal(4312000 / 20e6, StatsData.ComputeAppraisalTargetValue(m, SettingsAppraisalData.AppraisalTargetTypes.ProfitOnSales), 9);
			Assert.Equal(20e6 / 15688000 - 1, StatsData.ComputeIRR(m), 3);
			Assert.Equal(20e6 / 1.05 - 15688000, cv.statTotalPresentIncomePlusCapitalizedMinusCost, 2);

			// The sale price that brings the NPV to 0; the item itself is left as it was.
			m.Settings.AppraisalSettings.AppraisalTargetType = SettingsAppraisalData.AppraisalTargetTypes.NetPresentValue;
			sale.isResidualized = true;
			double residual = StatsData.ComputeAppraisalResidualCVI(m, out string description, out double npv);
			Assert.Equal(15688000 * 1.05, residual, 0);
			Assert.Equal(15688000, npv, 0);
			Assert.Equal(20e6, sale.ValueFixed);
		}

		[Fact]
		public void AppraisalWithoutASolutionGivesNaN()
		{
			MainDataStructure m = Scheme(out CostValueItemData sale);
			m.Blocks[0].CostsValues.Remove(sale);
			StatsData.CalculateAllStatsVariables(m);

			// Costs only: no rate turns the NPV positive, there is no income to take a profit on,
			// no item is residualized, and a trigger above the phase's total GFA never fires.
			Assert.True(double.IsNaN(StatsData.ComputeIRR(m)));
			Assert.True(double.IsNaN(StatsData.ComputeAppraisalTargetValue(m, SettingsAppraisalData.AppraisalTargetTypes.ProfitOnSales)));
			Assert.True(double.IsNaN(StatsData.ComputeAppraisalResidualCVI(m, out string description, out double npv)));
			Assert.Equal("N/A", description);
			m.Triggers[0].TargetValueSI = 20000;
			Assert.Equal(DateTime.MaxValue, TriggerPointData.ComputeTriggerDate(m, m.Triggers[0]));
		}

		[Fact]
		public void AppraisalTakesTreesOfADeletedGroupAndCapitalisedPerTypes()
		{
			MainDataStructure m = AnalysisModel.Square();
			m.Trees.Add(new TreeData { ID = m.Trees.NewTreeID(), GroupID = 12345, PhaseID = 54321 });
			// 1000 a residential unit a year at a 5% yield: 20 units on the block, 10 on its first floor.
			CostValueItemData onBlock = Capitalised(), onFloor = Capitalised();
			m.Blocks[0].CostsValues.Add(onBlock);
			m.Blocks[0].Floors[0].CostsValues.Add(onFloor);
			StatsData.CalculateAllStatsVariables(m);
			Assert.Equal(15488, m.Stats.statsGFA, 3);
			Assert.Equal(20 * 1000 / 0.05, onBlock.statsTotalValue, 2);
			Assert.Equal(10 * 1000 / 0.05, onFloor.statsTotalValue, 2);
		}

		static CostValueItemData Capitalised()
		{
			return new CostValueItemData(CostValueItemData.ItemTypes.CapitalizedValue)
				{ ValueCapitalizedType = CostValueItemData.ItemValueTypes.Per, ValueCapitalizedPerType = CostValueItemData.PerTypes.ResUnit, ValueCapitalizedPer = 1000, Capitalization = 0.05 };
		}

		[Fact]
		public void ResidualOnACityItemFloorIsSolved()
		{
			MainDataStructure m = AnalysisModel.HomesParkKiosk(out BlockData homes, out BlockData park, out CityItemData kiosk);
			FloorData shop = kiosk.CityItemBlockData.MixedUseFloorData[0];
			shop.CostsValues.Add(new CostValueItemData(CostValueItemData.ItemTypes.Cost) { ValueFixed = 100000 });
			shop.CostsValues.Add(new CostValueItemData(CostValueItemData.ItemTypes.Sale) { ValueFixed = 1, isResidualized = true });
			m.Settings.AppraisalSettings.AppraisalTargetType = SettingsAppraisalData.AppraisalTargetTypes.NetPresentValue;
			StatsData.CalculateAllStatsVariables(m);
			Assert.Equal(100000, StatsData.ComputeAppraisalResidualCVI(m, out string description, out double npv), 0);
		}
	}
}
