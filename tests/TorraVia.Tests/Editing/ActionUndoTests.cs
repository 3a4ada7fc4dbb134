/*
 * Editing tests apply ActionData edits to the selected blocks of small road-network models built
 * with the NetworkEditingTests helpers, and check the block and floor figures that result. They
 * also save and load the shared ActionDatabase.Instance through a temporary file, and step an
 * UndoData list back and forth. Undo and redo are done by copying a step's stored model into the
 * live model with MainDataStructure.CopyUndo. Tests that add to the shared CustomData.Instance
 * empty it in a finally block, and the database test clears the shared database before use.
 */
using System.IO;
using System.Linq;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Actions;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Custom;
using TorraVia.DataStructures.Routes;
using Xunit;

namespace TorraVia.Tests.Editing
{
	public class ActionUndoTests
	{
		// Two housing blocks side by side; only the selected one is edited.
		[Fact]
		public void ActionChangesOnlyTheSelectedBlock()
		{
			MainDataStructure m = NetworkEditingTests.Square();
			// Three more routes close a second square to the right of the first, which gives two
			// blocks.
			NetworkEditingTests.Draw(m, 100, 0, 200, 0);
			NetworkEditingTests.Draw(m, 200, 0, 200, 100);
			NetworkEditingTests.Draw(m, 200, 100, 100, 100);
			NetworkEditingTests.Built(m, BlockData.BlockTypes.Detached);
			BlockData selected = m.Blocks[0], other = m.Blocks[1];
			// The other block's unit count is recorded before the edit, so the test can show the
			// edit left it unchanged.
			float otherUnits = other.NumberOfUnits;
			m.Selection.AddBlock(selected);

			ActionData action = new ActionData { Name = "Forty homes", ActionTarget = ActionData.ActionTargets.NoUnits, Value = 40 };
			// The returned list names the edited blocks; here the selected block appears twice and
			// the other block not at all.
			Assert.Equal(new[] { selected.Name, selected.Name }, action.ApplyAction(m));
			Assert.Equal(40f, selected.NumberOfUnits);
			// The plot size is recomputed as the block area shared among the 40 units.
			Assert.Equal(selected.BlockArea / 40, selected.PlotSize, 3);
			Assert.Equal(otherUnits, other.NumberOfUnits);

			action.ActionType = ActionData.ActionTypes.decrease;
			action.Value = 50;
			// A decrease of 50 from 40 units would go below zero.
			action.ApplyAction(m);
			Assert.Equal(0f, selected.NumberOfUnits);	// never below zero
		}

		static MainDataStructure Selected(BlockData.BlockTypes type)
		{
			// This builds one block of the given type on the square network and selects it, ready
			// for an action.
			MainDataStructure m = NetworkEditingTests.Built(NetworkEditingTests.Square(), type);
			m.Selection.AddBlock(m.Blocks[0]);
			return m;
		}

		// An increase is applied once, whichever branches of the block type take it.
		[Fact]
		public void IncreasesApplyOnce()
		{
			MainDataStructure perimeter = Selected(BlockData.BlockTypes.PerimeterMixedUse);
			int floors = perimeter.Blocks[0].NumberOfFloors;
			// A perimeter mixed-use block has to gain exactly one floor, not one for each branch
			// that handles it.
			new ActionData { ActionTarget = ActionData.ActionTargets.NoStoreys, ActionType = ActionData.ActionTypes.increase, Value = 1 }.ApplyAction(perimeter);
			Assert.Equal(floors + 1, perimeter.Blocks[0].NumberOfFloors);

			MainDataStructure mixed = Selected(BlockData.BlockTypes.Mixed);
			FloorData part = new FloorData { GFA = 1000, NetFloorArea = 800, NumberOfUnits = 10 };
			mixed.Blocks[0].MixedUseFloorData.Clear();
			mixed.Blocks[0].MixedUseFloorData.Add(part);
			new ActionData { ActionTarget = ActionData.ActionTargets.NoUnits, ActionType = ActionData.ActionTypes.increase, Value = 10 }.ApplyAction(mixed);
			// 10 units plus 10 gives 20, and 800 m² of net area over 20 units gives 40 m² each.
			Assert.Equal(20, part.NumberOfUnits);
			Assert.Equal(40, part.UnitFloorArea);

			MainDataStructure detached = Selected(BlockData.BlockTypes.Detached);
			CustomVariableDesciptionCollectionData own = CustomData.Instance.UserCustomVariables;
			try
			{
				own.Add(new CustomVariableDesciptionData { Name = "Rating", ID = 7, DataType = CustomVariableDesciptionData.CustomDataTypes.Double });
				CustomData.Instance.CustomDataChange(detached);
				// The variable is found by its name, which must match the name given to the one
				// added above.
				new ActionData { ActionTarget = ActionData.ActionTargets.CustomVariable, TargetCustomVariableName = "Rating", ActionType = ActionData.ActionTypes.increase, Value = 5, ActionQualifierType = ActionData.ActionQualifierTypes.Everything }.ApplyAction(detached);
				// The variable's value started at 0, so a single increase of 5 gives 5.
				Assert.Equal(5, detached.Blocks[0].FloorDataBlock.CustomVariables[0].DoubleValue);
			}
			finally
			{
				own.Clear();
			}
		}

		// Storeys asked for beyond the floor limit stop at it.
		[Fact]
		public void StoreysStopAtTheFloorLimit()
		{
			MainDataStructure m = Selected(BlockData.BlockTypes.Building);
			new ActionData { ActionTarget = ActionData.ActionTargets.NoStoreys, Value = 450 }.ApplyAction(m);
			Assert.Equal(FloorCollectionData.MAXIMUM_FLOOR_NUMBER, m.Blocks[0].NumberOfFloors);
		}

		// NFA of a floor's mixed-use part is stored with its share of the GFA, which the next
		// recompute multiplies back.
		[Fact]
		public void NetFloorAreaActionKeepsTheShareOfGrossArea()
		{
			MainDataStructure m = NetworkEditingTests.Built(NetworkEditingTests.Square(), BlockData.BlockTypes.Building);
			FloorData part = new FloorData { GFA = 1000, NetFloorArea = 900, isNumberOfUnitsLocked = true };
			m.Blocks[0].Floors[0].mixedUseFloors.Add(part);
			m.Selection.AddBlock(m.Blocks[0]);
			new ActionData { ActionTarget = ActionData.ActionTargets.NFA, Value = 600 }.ApplyAction(m);
			Assert.Equal(600, part.NetFloorArea);
			// The share is 600 / 1000 of the part's GFA.
			Assert.Equal(0.6, part.NetFloorAreaPercent, 6);
			Assert.Equal(0, part.UnitFloorArea);	// no units to share it
		}

		[Fact]
		public void ActionDatabaseIsSavedAndLoaded()
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			ActionDatabase db = ActionDatabase.Instance;
			// The shared database is cleared first so that it holds only the two entries added
			// here.
			db.Clear();
			db.Add(new ActionData { Name = "Taller", ActionTarget = ActionData.ActionTargets.NoStoreys, ActionType = ActionData.ActionTypes.increase, Value = 1.5, ActionQualifierType = ActionData.ActionQualifierTypes.CurrentFloorAndAbove });
			// The second entry is given the first entry's ID on purpose, and the next line shows
			// the database gave it a new one.
			db.Add(new ActionData { Name = "Shops", ActionTarget = ActionData.ActionTargets.LandUse, ValueLandUse = FloorData.UseTypes.A1Retail, ID = db[0].ID });
			Assert.NotEqual(db[0].ID, db[1].ID);
			db.Save(file);

			db.Clear();
			db.Load(file);
			// The order of the entries is kept through the file.
			Assert.Equal(new[] { "Taller", "Shops" }, db.Cast<ActionData>().Select(a => a.Name));
			Assert.Equal(ActionData.ActionTypes.increase, db[0].ActionType);
			Assert.Equal(1.5, db[0].Value);
			Assert.Equal(ActionData.ActionQualifierTypes.CurrentFloorAndAbove, db[0].ActionQualifierType);
			Assert.Equal(FloorData.UseTypes.A1Retail, db[1].ValueLandUse);
			File.Delete(file);

			db.Load(file);	// a missing file leaves an empty database
			// The database is left empty when the test ends.
			Assert.Empty(db);
		}

		// Each edit adds a step; undo and redo copy a step back into the live model.
		[Fact]
		public void UndoGoesBackAndForwardAndNewEditDropsRedo()
		{
			MainDataStructure m = new MainDataStructure();
			UndoData undo = new UndoData();
			// Steps are added after each edit, so step 0 holds no route, step 1 holds one route
			// and step 2 holds two routes.
			undo.Add(new UndoStep(m), 0, 0);
			NetworkEditingTests.Draw(m, 0, 0, 100, 0);
			undo.Add(new UndoStep(m), 0, 0);
			NetworkEditingTests.Draw(m, 100, 0, 100, 100);
			undo.Add(new UndoStep(m), 0, 0);
			m.Selection.AddRoute(m.Routes[0]);
			SelectionData kept = new SelectionData();
			// The selection is copied before the undo replaces the model's routes.
			kept.SetFromSelection(m.Selection);

			// The index moves before each read: 2 to 1 shows one route, 1 to 0 shows none, and 0
			// to 1 shows one route again.
			MainDataStructure.CopyUndo(undo[--undo.UndoActionIndex].mainData, m);
			Assert.Equal(1, m.Routes.Count);
			MainDataStructure.CopyUndo(undo[--undo.UndoActionIndex].mainData, m);
			Assert.Equal(0, m.Routes.Count);
			MainDataStructure.CopyUndo(undo[++undo.UndoActionIndex].mainData, m);
			Assert.Equal(1, m.Routes.Count);
			// Restoring the step also restores the route's two end nodes.
			Assert.Equal(2, m.Nodes.Count);
			// The selection is taken back onto the restored route, not the replaced one.
			m.Selection.SetFromSelection(kept, m);
			Assert.Same(m.Routes[0], m.Selection.RouteCollection[0]);

			NetworkEditingTests.Draw(m, 0, 0, 0, 50);
			// Adding a step at index 1 drops the old step 2, so the list again holds three steps.
			undo.Add(new UndoStep(m), 0, 0);
			Assert.Equal(3, undo.Count);
			Assert.Equal(2, undo.UndoActionIndex);
			// The new step 2 holds the restored route and the one just drawn.
			Assert.Equal(2, undo[2].mainData.Routes.Count);

			undo.Add(new UndoStep(m), 2, 0);	// a fixed limit of two steps drops the oldest
			Assert.Equal(3, undo.Count);
			// Before this add, the steps held 0, 1 and 2 routes. Step 0 now holds one route, so
			// the empty first step is gone.
			Assert.Equal(1, undo[0].mainData.Routes.Count);
		}
	}
}
