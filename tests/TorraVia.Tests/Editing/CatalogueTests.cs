/*
 * Tests the catalogues of reusable settings: built-in and user route types, tree types, block
 * settings and settings folders. Each test edits a database, saves it to a temporary file, reloads
 * it into a new instance and checks which values came back. Several tests also check what an
 * unknown name or a missing file does. TempFile only builds a random path; the save creates the
 * file, and each test deletes it.
 */
using System.IO;
using System.Linq;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Settings;
using Xunit;

namespace TorraVia.Tests.Editing
{
	public class CatalogueTests
	{
		static string TempFile() { return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()); }

		// The default route's type comes from the embedded catalogue; user types round-trip
		// through their own file and never replace or remove the built-in ones.
		[Fact]
		public void RouteTypesComeFromTheCatalogueAndUserFile()
		{
			RouteData route = new RouteData();
			route.SetRouteType("Small Residential Street");
			// The four sections add up to 2.5 + 3.5 + 3.5 + 2.5 = 12, which is the route's Width.
			Assert.Equal(new[] { 2.5f, 3.5f, 3.5f, 2.5f }, route.Cast<RouteSectionData>().Select(s => s.Width));
			Assert.Equal(RouteSectionData.RouteSectionType.Carriageway, route[1].Type);
			Assert.Equal("Solid", route[0].AppearanceShading);
			Assert.Equal(12f, route.Width);
			route.SetRouteType("No Such Street");	// an unknown type leaves the route as it was
			Assert.Equal("Small Residential Street", route.Type);

			RouteTypesDatabase db = new RouteTypesDatabase();
			// Because isEmbedded is false this is a user type, so it is the kind written by
			// SaveUserRouteTypes and reported as not embedded.
			RouteData boulevard = new RouteData { Name = "Boulevard", Type = "Boulevard", isEmbedded = false, ID = db.RouteTypes.NewRouteID() };
			boulevard.Add(RouteSectionData.RouteSectionType.BusLane, 3.25f, 0);
			db.RouteTypes.Add(boulevard);
			string file = TempFile();
			db.SaveUserRouteTypes(file);
			db = new RouteTypesDatabase();
			db.LoadUserRouteTypes(file);
			// Removing a built-in name is expected to have no effect, as the next assertion shows.
			db.RemoveRouteData("Small Residential Street");
			Assert.True(db.EmbeddedRouteTypeExists("Small Residential Street"));
			Assert.False(db.EmbeddedRouteTypeExists("Boulevard"));
			Assert.Equal(3.25f, db.RouteDataFromType("Boulevard")[0].Width);
			Assert.Equal(RouteSectionData.RouteSectionType.BusLane, db.RouteDataFromType("Boulevard")[0].Type);
			File.Delete(file);
			db.LoadUserRouteTypes(file);	// a missing file adds nothing
			// Reading a file that no longer exists must neither throw nor add types; the count
			// stays at 2.
			Assert.Equal(2, db.RouteTypes.Count);
		}

		[Fact]
		public void TreeTypesComeFromTheCatalogueAndUserFile()
		{
			TreeData tree = new TreeData { Height = 3 };
			// Applying the block appearance's default tree type overwrites the Height of 3 with
			// 18. An unknown name afterwards leaves the type as "Default".
			tree.SetTreeType(new BlockAppearanceData().TreeType);
			Assert.Equal(18f, tree.Height);
			tree.SetTreeType("No Such Tree");
			Assert.Equal("Default", tree.Type);

			TreeTypesDatabase db = new TreeTypesDatabase();
			db.TreeTypes.Add(new TreeData { ID = 7, Name = "Birch", Type = "Birch", Height = 11.5f });
			string file = TempFile();
			db.SaveUserTreeTypes(file);
			db = new TreeTypesDatabase();
			db.LoadUserTreeTypes(file);
			// The built-in "Default" type survives removal, while Birch comes back from the user
			// file marked as not embedded.
			db.RemoveTreeData("Default");
			Assert.True(db.EmbeddedTreeTypeExists("Default"));
			Assert.Equal(11.5f, db.TreeDataFromType("Birch").Height);
			Assert.False(db.TreeDataFromType("Birch").isEmbedded);
			File.Delete(file);
		}

		[Fact]
		public void BlockSettingsAreSavedAndLoaded()
		{
			BlockSettingsDatabase db = new BlockSettingsDatabase();
			// One default block is changed and one custom block is added. With isNextBlockDefault
			// false and NextBlockID 42, GetNextBlock should return Tower after the reload.
			db.GetDefaultBlock(BlockData.BlockTypes.Detached).ResidentialDensity = 0.005f;
			db.BlockSettings.Add(new BlockData { ID = 42, Name = "Tower", Type = BlockData.BlockTypes.Building, NumberOfFloors = 12 });
			db.isNextBlockDefault = false;
			db.NextBlockID = 42;
			string file = TempFile();
			db.Save(file);

			db = new BlockSettingsDatabase();
			db.Load(file);
			Assert.Equal(0.005f, db.GetDefaultBlock(BlockData.BlockTypes.Detached).ResidentialDensity);
			// The building default was not edited, so its 4 floors are expected to come back
			// unchanged next to the edited detached density.
			Assert.Equal(4, db.GetDefaultBlock(BlockData.BlockTypes.Building).NumberOfFloors);
			Assert.Equal("Tower", db.GetNextBlock().Name);
			Assert.Equal(12, db.BlockSettingFromName("Tower").NumberOfFloors);
			File.Delete(file);
			// After a missing file is loaded, BlockSettings is empty and GetNextBlock falls back
			// to a Detached block.
			db.Load(file);	// a missing file empties the custom settings only
			Assert.Empty(db.BlockSettings);
			Assert.Equal(BlockData.BlockTypes.Detached, db.GetNextBlock().Type);
		}

		[Fact]
		public void SettingsFoldersAreSavedAndLoaded()
		{
			SettingsFolderDatabase db = new SettingsFolderDatabase();
			// GetNewFolderName gives "Custom Settings Folder 1" here. After the reload, with that
			// folder present, the next name is numbered 2.
			SettingsFolderDatabase.SettingsFolderData folder = new SettingsFolderDatabase.SettingsFolderData { Name = db.GetNewFolderName(), ID = db.NewFolderID(), isExpanded = false };
			folder.settingsEntries.Add(new SettingsFolderDatabase.SettingsEntryData { SettingsEntryType = SettingsFolderDatabase.SettingsEntryData.SettingsEntryTypes.Tree, ID = 7 });
			db.folders.Add(folder);
			string file = TempFile();
			db.Save(file);

			db = new SettingsFolderDatabase();
			db.Load(file);
			SettingsFolderDatabase.SettingsFolderData loaded = db.GetFolderFromID(folder.ID);
			Assert.Equal(("Custom Settings Folder 1", false), (loaded.Name, loaded.isExpanded));
			// ContainsSetting must find the tree entry with ID 7 in the reloaded folder.
			Assert.True(loaded.ContainsSetting(folder.settingsEntries[0]));
			Assert.Equal("Custom Settings Folder 2", db.GetNewFolderName());
			File.Delete(file);
		}
	}
}
