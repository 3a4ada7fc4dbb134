/*
 * Runs the advisor over the square model. With its 19 default conditions nothing is reported. An
 * enabled storey-count condition and a block height cap are then set so the one block first passes
 * and then fails both, and the failing block's ID is recorded on each. Hiding the block's group
 * and phase from the advisor silences the condition only; the max-height warning stays.
 */
using System.Linq;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Advisor;
using Xunit;

namespace TorraVia.Tests.Analysis
{
	public class AdvisorTests
	{
		[Fact]
		public void AdvisorWarnsOfTheRulesTheModelBreaks()
		{
			// One two-storey building, "Block 1": 7 m of floors on a 0.15 m kerb.
			MainDataStructure m = AnalysisModel.Square();
			StatsData.CalculateAllStatsVariables(m);
			AdvisorData advisor = new AdvisorData();
			advisor.AdvisorConditions.SetDefaults();
			Assert.Equal(19, advisor.AdvisorConditions.Count);
			Assert.Empty(advisor.GetWarningStringCollection(m));

			AdvisorConditionData storeys = advisor.AdvisorConditions["TriggerStoreysMax"];
			storeys.isEnabled = true;
			storeys.TriggerValue = 2;
			m.Blocks[0].isMaxHeight = true;
			m.Blocks[0].MaxHeight = 7.5f;
			// Two storeys are not greater than 2, and 7 m of floors stays under the 7.5 m cap, so
			// nothing is reported.
			Assert.Empty(advisor.GetWarningStringCollection(m));

			storeys.TriggerValue = 1;
			m.Blocks[0].MaxHeight = 5;
			Assert.Equal(new[] { "Warning: Max. Height exceeded in block Block 1.", "Advisor: Number of Storeys is greater than 1  in block Block 1." },
				advisor.GetWarningStringCollection(m).Cast<string>());
			Assert.Equal(new[] { m.Blocks[0].ID }, storeys.BlockIDs);
			Assert.Equal(new[] { m.Blocks[0].ID }, advisor.MaxHeightWarningIDs);

			// Blocks of a group and phase hidden from the advisor are not checked by the conditions.
			m.Groups.GetGroupFromID(m.Blocks[0].GroupID).isAdvisorShown = false;
			m.Phases.GetPhaseFromID(m.Blocks[0].PhaseID).isAdvisorShown = false;
			Assert.Equal(new[] { "Warning: Max. Height exceeded in block Block 1." }, advisor.GetWarningStringCollection(m).Cast<string>());
		}
	}
}
