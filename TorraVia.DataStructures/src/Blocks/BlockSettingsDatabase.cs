/*
 * Holds the program-wide block presets: one default BlockData for each BlockData.BlockTypes value,
 * a twin of each kept for resetting, and a collection of named custom block settings, all reached
 * through the lazily created Instance. The constructor fills the defaults with per-type values and
 * then hands each one to BlockData.CopyStats together with its twin. GetNextBlock decides what a
 * double-click places: either the default for NextDefaultBlockType or the custom setting with
 * NextBlockID, falling back to the default. Load and Save carry the three next-block fields, the
 * defaults and the non-embedded custom settings through one XML file under the invariant culture.
 * BlockData does the per-block reading and writing. AdjustGroupsPhases re-points stored GroupID
 * and PhaseID values that no longer resolve.
 */
using System;
using System.Linq;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;

namespace TorraVia.DataStructures.Blocks
{
    /// <summary>A singleton database object to hold all the blocks defaults and custom block settings.</summary>
    public class BlockSettingsDatabase
    {
        ///<summary>The block setting collection.</summary>
        public BlockCollectionData BlockSettings;

        /// <summary>The dfault blocks. Automatically create for each block type.</summary>
        public BlockData[] DefaultBlocks;
        /// <summary>Copy of default blocks to reset settings.</summary>
        public BlockData[] DefaultBlocksDefault;

        /// <summary>Bool to decide if place a default block on double-click.</summary>
        public bool isNextBlockDefault = true;
        /// <summary>Block type placed on double-click.</summary>
        public BlockData.BlockTypes NextDefaultBlockType = new BlockData.BlockTypes();
        /// <summary>Block to place on double-click.</summary>
        public long NextBlockID = -1;

        /// <summary>The shared instance.</summary>
        private static BlockSettingsDatabase instance;
        /// <summary>Gets an instance.</summary>
        /// <value>The instance.</value>
        public static BlockSettingsDatabase Instance
        {
            get
            {
                // The object is created on the first read, and later reads return that same
                // object. The constructor is public too, so an object made with new is separate
                // from the one seen here.
                if (instance == null)
                {
                    instance = new BlockSettingsDatabase();
                }
                return instance;
            }
        }

        /// <summary>Default constructor.</summary>
        public BlockSettingsDatabase()
        {
            // The custom settings start empty; in this class only Load adds to them.
            BlockSettings = new BlockCollectionData();

            // There is one default block per enum value. With N values in BlockData.BlockTypes,
            // both arrays get N slots, and slot i takes the i-th value returned by Enum.GetValues.
            int num = Enum.GetValues(typeof(BlockData.BlockTypes)).Length;
            DefaultBlocks = new BlockData[num];
            DefaultBlocksDefault = new BlockData[num];

            for (int i = 0; i <= DefaultBlocks.Length - 1; i++)
            {
                // Both arrays start from fresh objects. DefaultBlocksDefault[i] gets no values of
                // its own here; it is only passed to the CopyStats call after the switch.
                DefaultBlocks[i] = new BlockData();
                DefaultBlocksDefault[i] = new BlockData();

                DefaultBlocks[i].Type = (BlockData.BlockTypes)(Enum.GetValues(typeof(BlockData.BlockTypes)).GetValue(i));

                // Types with no case keep whatever BlockData's own constructor gives them, apart
                // from Type.
                switch (DefaultBlocks[i].Type)
                {
                    //Detached house default settings
                    case BlockData.BlockTypes.Detached:
                        DefaultBlocks[i].ResidentialDensity = 0.003f;
                        DefaultBlocks[i].UnitFloorArea = 100.0f;
                        DefaultBlocks[i].HabitableRoomsFraction = 0.7f;
                        DefaultBlocks[i].HabitableRoomsNumber = 5.0f;
                        DefaultBlocks[i].isColorDefaultInterior = false;
                        DefaultBlocks[i].CustomColorInterior = Color.PaleGreen;

                        // All four times share one fixed calendar day; only the hours differ, here
                        // 6, 17, 9 and 0.
                        DefaultBlocks[i].FloorDataBlock.Opening1 = new DateTime(2000, 1, 1, 6, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Opening2 = new DateTime(2000, 1, 1, 17, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Closing1 = new DateTime(2000, 1, 1, 9, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Closing2 = new DateTime(2000, 1, 1, 0, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.is24Hour = false;

                        DefaultBlocks[i].BlockAppearance.isDraw3DModels = true;
                        DefaultBlocks[i].BlockAppearance.isDrawTrees = true;
                        DefaultBlocks[i].BlockAppearance.AdditionalSetbackModels = 7;
                        DefaultBlocks[i].BlockAppearance.ModelPlacementType = BlockAppearanceData.ModelPlacementTypes.PerDwelling;
                        DefaultBlocks[i].BlockAppearance.DwellingsPerModel = 1;
                        DefaultBlocks[i].BlockAppearance.isModelAutoOrientation = true;
                        // OrientationAuto holds π/2, about 1.5708, and is set alongside
                        // isModelAutoOrientation = true.
                        DefaultBlocks[i].BlockAppearance.OrientationAuto = Math.PI / 2;
                        DefaultBlocks[i].BlockAppearance.AdditionalSetbackTrees = 15;
                        DefaultBlocks[i].BlockAppearance.TreeDensity = 0.0025;

                        // The mesh ID array and the embedded-flag array are parallel, one slot
                        // each, so index 0 in both describes the same model.
                        DefaultBlocks[i].BlockAppearance.ModelMeshID = new long[1];

                        DefaultBlocks[i].BlockAppearance.ModelMeshID[0] = 938900364;

                        DefaultBlocks[i].BlockAppearance.isModelMeshEmbedded = new bool[1];

                        DefaultBlocks[i].BlockAppearance.isModelMeshEmbedded[0] = true;
                        break;
                        //Terraced house default settings
                    case BlockData.BlockTypes.PerimeterTerraced:
                        DefaultBlocks[i].NumberOfFloors = 3;
                        DefaultBlocks[i].Depth = 14.0f;
                        DefaultBlocks[i].AverageHouseWidth = 5.5f;
                        DefaultBlocks[i].isDefaultWidth = true;
                        DefaultBlocks[i].isDefaultResidentialDensity = false;
                        DefaultBlocks[i].AverageFloorHeight = 3.0f;
                        DefaultBlocks[i].HabitableRoomsFraction = 0.7f;
                        DefaultBlocks[i].HabitableRoomsNumber = 5.0f;
                        DefaultBlocks[i].isColorDefaultInterior = false;
                        DefaultBlocks[i].CustomColorInterior = Color.FromArgb(128, 255, 128);
                        DefaultBlocks[i].isColorDefaultSetback = false;
                        DefaultBlocks[i].CustomColorSetback = Color.FromArgb(255, 255, 192);

                        DefaultBlocks[i].FloorDataBlock.Opening1 = new DateTime(2000, 1, 1, 6, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Opening2 = new DateTime(2000, 1, 1, 17, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Closing1 = new DateTime(2000, 1, 1, 9, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Closing2 = new DateTime(2000, 1, 1, 0, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.is24Hour = false;

                        DefaultBlocks[i].BlockAppearance.isDraw3DModels = false;
                        DefaultBlocks[i].BlockAppearance.isDrawTrees = true;
                        DefaultBlocks[i].BlockAppearance.AdditionalSetbackTrees = 7;
                        DefaultBlocks[i].BlockAppearance.TreeDensity = 0.0025;
                        break;
                        //Mixed Use default settings
                    case BlockData.BlockTypes.PerimeterMixedUse:
                        DefaultBlocks[i].NumberOfFloors = 4;
                        DefaultBlocks[i].Depth = 20.0f;
                        // Floors 0 to 3 are set, four entries to match NumberOfFloors = 4. The
                        // lines after the loop make floor 0 4.0 tall and retail, leaving floors 1
                        // to 3 at 3.0.
                        for (int j = 0; j <= 3; j++)
                        {
                            DefaultBlocks[i].Floors[j].Height = 3.0f;
                            DefaultBlocks[i].Floors[j].NetFloorAreaPercent = 0.75;
                            DefaultBlocks[i].Floors[j].UnitFloorArea = 100.0;
                        }
                        DefaultBlocks[i].Floors[0].Height = 4.0f;
                        DefaultBlocks[i].Floors[0].Use = FloorData.UseTypes.A1Retail;

                        DefaultBlocks[i].CustomColorInterior = Color.Gray;
                        DefaultBlocks[i].isColorDefaultInterior = false;

                        DefaultBlocks[i].BlockAppearance.isDraw3DModels = false;
                        DefaultBlocks[i].BlockAppearance.isDrawTrees = true;
                        DefaultBlocks[i].BlockAppearance.AdditionalSetbackTrees = 10;
                        DefaultBlocks[i].BlockAppearance.TreeDensity = 0.0025;
                        break;
                        //Building default settings
                    case BlockData.BlockTypes.Building:
                        DefaultBlocks[i].NumberOfFloors = 4;
                        // This follows the same four-floor pattern as the mixed-use case, but
                        // every floor is already 4.0 tall. The later height line therefore changes
                        // nothing, and only the retail use sets floor 0 apart.
                        for (int j = 0; j <= 3; j++)
                        {
                            DefaultBlocks[i].Floors[j].Height = 4.0f;
                            DefaultBlocks[i].Floors[j].NetFloorAreaPercent = 0.75;
                            DefaultBlocks[i].Floors[j].UnitFloorArea = 100.0;
                        }
                        DefaultBlocks[i].Floors[0].Height = 4.0f;
                        DefaultBlocks[i].Floors[0].Use = FloorData.UseTypes.A1Retail;
                        break;
                        //Open Space default settings
                    case BlockData.BlockTypes.OpenSpace:
                        // Here both opening times are 8:00 and both closing times are 21:00, on
                        // the same fixed day as above.
                        DefaultBlocks[i].FloorDataBlock.Opening1 = new DateTime(2000, 1, 1, 8, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Opening2 = new DateTime(2000, 1, 1, 8, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Closing1 = new DateTime(2000, 1, 1, 21, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Closing2 = new DateTime(2000, 1, 1, 21, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.is24Hour = false;

                        DefaultBlocks[i].BlockAppearance.isDraw3DModels = false;
                        DefaultBlocks[i].BlockAppearance.isDrawTrees = true;
                        DefaultBlocks[i].BlockAppearance.ModelPlacementType = BlockAppearanceData.ModelPlacementTypes.TotalNumber;
                        DefaultBlocks[i].BlockAppearance.ModelTotalNumber = 10;
                        DefaultBlocks[i].BlockAppearance.AdditionalSetbackTrees = 10;
                        DefaultBlocks[i].BlockAppearance.TreeDensity = 0.0025;
                        break;
                        //Mixed default settings
                    case BlockData.BlockTypes.Mixed:
                        DefaultBlocks[i].FloorDataBlock.Opening1 = new DateTime(2000, 1, 1, 8, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Opening2 = new DateTime(2000, 1, 1, 8, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Closing1 = new DateTime(2000, 1, 1, 21, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.Closing2 = new DateTime(2000, 1, 1, 21, 0, 0);
                        DefaultBlocks[i].FloorDataBlock.is24Hour = false;

                        DefaultBlocks[i].BlockAppearance.isDraw3DModels = false;
                        DefaultBlocks[i].BlockAppearance.ModelPlacementType = BlockAppearanceData.ModelPlacementTypes.TotalNumber;
                        DefaultBlocks[i].BlockAppearance.ModelTotalNumber = 10;
                        DefaultBlocks[i].BlockAppearance.isDrawTrees = false;
                        DefaultBlocks[i].BlockAppearance.AdditionalSetbackTrees = 15;
                        DefaultBlocks[i].BlockAppearance.TreeDensity = 0.0025;
                        DefaultBlocks[i].BlockAppearance.AdditionalSetbackModels = 7;
                        break;
                }

                // This runs after the switch so the per-type values, Type included, are already in
                // DefaultBlocks[i] when CopyStats receives it together with
                // DefaultBlocksDefault[i].
                BlockData.CopyStats(DefaultBlocks[i], DefaultBlocksDefault[i]);
            }
        }

        /// <summary>Adjust groups and phases.</summary>
        /// <param name="Groups">The group collection.</param>
        /// <param name="Phases">The phase collection.</param>
        public void AdjustGroupsPhases(GroupCollectionData Groups, PhaseCollectionData Phases)
        {
            // Any default whose group or phase ID no longer resolves is moved to the first entry.
            // For example, if group 7 was deleted, every block with GroupID 7 takes Groups[0].ID.
            // Groups and Phases need at least one entry whenever such a repair happens.
            for (int i = 0; i < DefaultBlocks.Length; i++)
            {
                if (Groups.GetGroupFromID(DefaultBlocks[i].GroupID) == null)
                {
                    DefaultBlocks[i].GroupID = Groups[0].ID;
                }
                if (Phases.GetPhaseFromID(DefaultBlocks[i].PhaseID) == null)
                {
                    DefaultBlocks[i].PhaseID = Phases[0].ID;
                }
            }
            // The reset twins are repaired too, so copying a twin back into a default cannot bring
            // back a dangling ID.
            for (int i = 0; i < DefaultBlocksDefault.Length; i++)
            {
                if (Groups.GetGroupFromID(DefaultBlocksDefault[i].GroupID) == null)
                {
                    DefaultBlocksDefault[i].GroupID = Groups[0].ID;
                }
                if (Phases.GetPhaseFromID(DefaultBlocksDefault[i].PhaseID) == null)
                {
                    DefaultBlocksDefault[i].PhaseID = Phases[0].ID;
                }
            }
            // Custom settings, embedded or not, get the same repair.
            for (int i = 0; i < BlockSettings.Count; i++)
            {
                if (Groups.GetGroupFromID(BlockSettings[i].GroupID) == null)
                {
                    BlockSettings[i].GroupID = Groups[0].ID;
                }
                if (Phases.GetPhaseFromID(BlockSettings[i].PhaseID) == null)
                {
                    BlockSettings[i].PhaseID = Phases[0].ID;
                }
            }
        }

        /// <summary>Gets the next block to be placed (on ddouble-click).</summary>
        /// <returns>The next block.</returns>
        /// <param name="aisNextBlockDefault">Indicates if the block is a default setting set by user.</param>
        /// <param name="aNextDefaultBlockType">Default block type.</param>
        /// <param name="aNextBlockID">Custom block.</param>
        public BlockData GetNextBlock(bool aisNextBlockDefault, BlockData.BlockTypes aNextDefaultBlockType, long aNextBlockID)
        {
            BlockData nextBlock;

            // On the default path the ID is ignored. The returned object is the live DefaultBlocks
            // entry itself, not a copy, so changes made to it change the default.
            if (aisNextBlockDefault == true)
            {
                return GetDefaultBlock(aNextDefaultBlockType);
            }
            else
            {
                // On the custom path the ID is looked up in BlockSettings. If nothing matches, for
                // example after that setting was removed, placement falls back to the default for
                // the given type.
                if (BlockSettings.GetBlockFromID(aNextBlockID) != null)
                {
                    nextBlock = BlockSettings.GetBlockFromID(aNextBlockID);
                    return nextBlock;
                }
                else
                {
                    aisNextBlockDefault = true;
                    return GetDefaultBlock(aNextDefaultBlockType);
                }
            }
        }

        /// <summary>Gets the next block.</summary>
        /// <returns>The next block.</returns>
        public BlockData GetNextBlock()
        {
            // This uses the three stored fields, so the result follows whatever was last put there
            // by callers or by Load.
            return GetNextBlock(isNextBlockDefault, NextDefaultBlockType, NextBlockID);
        }

        /// <summary>Gets a default block.</summary>
        /// <param name="aType">Block type.</param>
        /// <returns>Found block.</returns>
        public BlockData GetDefaultBlock(BlockData.BlockTypes aType)
        {
            // A linear scan returns the first entry of that type. Since the constructor makes one
            // entry per enum value, null comes back only if DefaultBlocks has been replaced by an
            // array that lacks the type.
            for (int i = 0; i <= DefaultBlocks.Length - 1; i++)
            {
                if (DefaultBlocks[i].Type == aType)
                    return DefaultBlocks[i];
            }
            return null;
        }

        /// <summary>Checks if a block setting exists.</summary>
        /// <returns><c>true</c>, if block setting exists, <c>false</c> otherwise.</returns>
        /// <param name="aName">Block name.</param>
        public bool EmbeddedBlockSettingExists(string aName)
        {
            // Only embedded settings count here; a non-embedded setting with the same name does
            // not make this true. Names are compared exactly and case-sensitively with ==.
            for (int i = 0; i <= BlockSettings.Count - 1; i++)
            {
                if (BlockSettings[i].isEmbedded == true && BlockSettings[i].Name == aName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Finds block setting from its name.</summary>
        /// <param name="aName">A name.</param>
        /// <returns>The block with the name.</returns>
        public BlockData BlockSettingFromName(string aName)
        {
            // Embedded or not, the first match in collection order wins, so with duplicate names
            // the later ones are never returned. Null comes back when nothing matches or the
            // collection is empty.
            for (int i = 0; i <= BlockSettings.Count - 1; i++)
            {
                if (BlockSettings[i].Name == aName)
                {
                    return BlockSettings[i];
                }
            }
            return null;
        }

        /// <summary>Removes the block setting corresponding to the given ID.</summary>
        /// <param name="ID">The block ID.</param>
        public void RemoveBlockSetting(long ID)
        {
            // Only the first setting with a matching ID is removed, and the method returns right
            // after RemoveAt. An unknown ID leaves the collection unchanged.
            for (int i = 0; i <= BlockSettings.Count - 1; i++)
            {
                if (BlockSettings[i].ID == ID)
                {
                    BlockSettings.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>Removes the block setting with the given name.</summary>
        /// <param name="aName">The name.</param>
        public void RemoveBlockSetting(string aName)
        {
            // Only non-embedded settings can be removed by name, in line with Save, which writes
            // only non-embedded ones. Only the first match is removed.
            for (int i = 0; i <= BlockSettings.Count - 1; i++)
            {
                if (BlockSettings[i].isEmbedded == false && BlockSettings[i].Name == aName)
                {
                    BlockSettings.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>Load the specified data from an XML file.</summary>
        /// <param name="FileName">File name to open.</param>
        public void Load(string FileName)
        {
            BlockData aBlockData = null;
            System.IO.FileStream inFile = null;
            XmlTextReader reader = null;

            // Parsing runs under the invariant culture, so numbers and booleans read the same
            // whatever the user's regional settings. The previous culture is put back at the end
            // of the method.
            CultureInfo CurrentCI = Thread.CurrentThread.CurrentCulture;
            CultureInfo LoadCI = CultureInfo.InvariantCulture;

            Thread.CurrentThread.CurrentCulture = LoadCI;

            // The collection is cleared before the file is even opened, so a missing or unreadable
            // file leaves no custom settings, embedded ones included. Default blocks are not reset
            // here; they keep their current values unless the file overwrites them.
            BlockSettings.Clear();

            try
            {
                inFile = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                reader = new XmlTextReader(inFile);
                // With no resolver set, external DTDs or entities named in the file are not
                // fetched.
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            // The root element carries the three next-block fields written by
                            // Save.
                            case "BlockSettingsDatabase":
                                try
                                {
                                    // If any of these attributes is missing or malformed, the
                                    // parse throws and the catch sets all three fields to
                                    // Building, ID -1 and true, discarding any already read. A
                                    // type name that matches no enum value throws nothing and
                                    // leaves NextDefaultBlockType as it was.
                                    isNextBlockDefault = bool.Parse(reader["isNextBlockDefault"]);

                                    foreach (BlockData.BlockTypes aBType in Enum.GetValues(typeof(BlockData.BlockTypes)))
                                    {
                                        if (Enum.GetName(typeof(BlockData.BlockTypes), aBType) == reader["NextDefaultBlockType"])
                                        {
                                            NextDefaultBlockType = aBType;
                                            break;
                                        }
                                    }

                                    NextBlockID = long.Parse(reader["NextBlockID"]);

                                }
                                catch
                                {
                                    isNextBlockDefault = true;
                                    NextDefaultBlockType = BlockData.BlockTypes.Building;
                                    NextBlockID = -1;
                                }
                                break;
                            // The element's Type picks the existing entry in DefaultBlocks, whose
                            // floors and basements are emptied before it is reloaded in place.
                            // DefaultBlocksDefault keeps the values set by the constructor.
                            case "DefaultBlock":
                                aBlockData = LoadBlockDefault(reader);

                                aBlockData.Floors.Clear();
                                aBlockData.Basements.Clear(); 

                                if (aBlockData == null)
                                {
                                    continue;
                                }
                                aBlockData.Load(reader);
                                break;
                            // Each custom setting becomes a new BlockData, appended in file order.
                            case "BlockSetting":
                                aBlockData = new BlockData();

                                aBlockData.Load(reader);

                                BlockSettings.Add(aBlockData);

                                break;
                        }
                    }
                }

                if (reader != null)
                {
                    reader.Close();
                }
                reader = null;

                if (inFile != null)
                {
                    inFile.Close();
                }
            }
            catch
            {
                // Any failure while opening or reading ends up here: the reader and stream are
                // closed and the method returns normally. Whatever was loaded before the failure
                // stays in place.
                if (reader != null)
                {
                    reader.Close();
                }
                reader = null;

                if (inFile != null)
                {
                    inFile.Close();
                }
            }

            Thread.CurrentThread.CurrentCulture = CurrentCI;
        }

        /// <summary>Loads block default.</summary> 
        /// <returns>The default block data.</returns>
        /// <param name="reader">Xml reader.</param>
        private BlockData LoadBlockDefault(XmlTextReader reader)
        {
            // The type is resolved in two steps: StringToBlockType first, then an exact match
            // against an enum name, if found, overrides it.
            BlockData.BlockTypes aType = BlockData.BlockTypes.Building;

            aType = BlockData.StringToBlockType(reader["Type"]);

            foreach (BlockData.BlockTypes aBType in Enum.GetValues(typeof(BlockData.BlockTypes)))
            {
                if (Enum.GetName(typeof(BlockData.BlockTypes), aBType) == reader["Type"])
                {
                    aType = aBType;
                }
            }

            // This returns the live default object for that type, or null when none matches.
            for (int i = 0; i <= DefaultBlocks.Length - 1; i++)
            {
                if (DefaultBlocks[i].Type == aType)
                    return DefaultBlocks[i];
            }
            return null;
        }

        /// <summary>Save the block settings to an XML file.</summary>
        /// <param name="FileName">The file path.</param>
        public void Save(string FileName)
        {
            XmlTextWriter outfile = null;

            // The same culture switch as in Load, so files written here are parsed there with
            // matching number and boolean formats.
            CultureInfo CurrentCI = Thread.CurrentThread.CurrentCulture;
            CultureInfo SaveCI = CultureInfo.InvariantCulture;

            Thread.CurrentThread.CurrentCulture = SaveCI;

            try
            {
                // With a null encoding, XmlTextWriter writes UTF-8; an existing file at this path
                // is overwritten.
                outfile = new XmlTextWriter(FileName, null);

                outfile.Formatting = Formatting.Indented;

                // Passing false writes standalone="no" into the XML declaration.
                outfile.WriteStartDocument(false);
                outfile.WriteComment("TorraVia Block Settings Database version " + Application.ProductVersion);
                outfile.WriteComment("Created " + DateTime.Now.ToLongDateString());

                // These attribute names must match the ones Load reads from the root element.
                outfile.WriteStartElement("BlockSettingsDatabase");
                outfile.WriteAttributeString("isNextBlockDefault", isNextBlockDefault.ToString());
                outfile.WriteAttributeString("NextDefaultBlockType", Enum.GetName(typeof(BlockData.BlockTypes), NextDefaultBlockType));
                outfile.WriteAttributeString("NextBlockID", NextBlockID.ToString());

                // Every default block is written as a DefaultBlock element, which Load matches
                // back to its entry by Type.
                for (int i = 0; i <= DefaultBlocks.Length - 1; i++)
                {
                    DefaultBlocks[i].Save(outfile, "DefaultBlock");
                }

                // Embedded settings are skipped, so they are not in the saved file and Load cannot
                // restore them from it.
                for (int i = 0; i <= BlockSettings.Count - 1; i++)
                {
                    if (BlockSettings[i].isEmbedded == false)
                    {
                        BlockSettings[i].Save(outfile, "BlockSetting");
                    }
                }

                outfile.WriteEndElement();

                if (outfile != null)
                {
                    outfile.Close();
                }
            }
            catch
            {
                // On failure the culture is restored and the writer closed, then the exception is
                // passed on to the caller. Load, by contrast, does not rethrow.
                Thread.CurrentThread.CurrentCulture = CurrentCI;
                if (outfile != null)
                {
                    outfile.Close();
                }
                throw;
            }
            outfile = null;

            // Restored here after the normal path; the failed path restores it before rethrowing.
            Thread.CurrentThread.CurrentCulture = CurrentCI;
        }
    }
}
