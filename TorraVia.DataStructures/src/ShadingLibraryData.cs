/*
 * Keeps one shared library of shading options for blocks and routes in six lists, reached through
 * a lazily created Instance. Initialize rebuilds the lists against the current model. It first
 * clears the used flag on every entry. It then flags or adds one entry for each option the model
 * now offers, and finally deletes every entry still unflagged. The GetBlockShadingData and
 * GetRouteShadingData overloads find entries by each kind's own key, which Initialize uses to tell
 * existing options from new ones. Save and Load write and read the six lists as named XML elements
 * under the invariant culture, and Copy and Clear replace or empty all six lists at once.
 */
using System;
using System.Collections.Generic;

using SharpDX;
using System.Xml;
using TorraVia.Utils;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Liveability;
using TorraVia.DataStructures.Settings;
using System.Windows.Forms;
using TorraVia.DataStructures.Custom;

namespace TorraVia.DataStructures
{
    /// <summary>
    /// Holds the shading options in six lists. Block options are split into TorraVia, Appraisal,
    /// DistanceTo and Custom lists, and route options into TorraVia and Custom lists. Each lookup
    /// overload searches only the list that matches the kind of option.
    /// </summary>
    public partial class ShadingLibraryData
    {
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static ShadingLibraryData instance;
        public static ShadingLibraryData Instance
        {
            get
            {
                // The object is built on the first read, and every later read returns that same
                // object, so all callers share one set of lists.
                if (instance == null)
                {
                    instance = new ShadingLibraryData();
                }

                return instance;
            }
        }

        /// <summary>
        /// The six lists are public and can be changed directly. Lookups and Initialize expect each
        /// kind of entry to sit only in its own list, as the class summary describes.
        /// </summary>
        public List<BlockShadingSettingsData> blockShadingSettingsTorraVia = new List<BlockShadingSettingsData>();
        public List<BlockShadingSettingsData> blockShadingSettingsAppraisal = new List<BlockShadingSettingsData>();
        public List<BlockShadingSettingsData> blockShadingSettingsDistance = new List<BlockShadingSettingsData>();
        public List<BlockShadingSettingsData> blockShadingSettingsCustom = new List<BlockShadingSettingsData>();

        public List<RouteShadingSettingsData> routeShadingSettingsTorraVia = new List<RouteShadingSettingsData>();
        public List<RouteShadingSettingsData> routeShadingSettingsCustom = new List<RouteShadingSettingsData>();

        /// <summary>
        /// All lists start empty, and Initialize or Load fills them.
        /// </summary>
        public ShadingLibraryData()
        {

        }
        /// <summary>
        /// Brings the library in line with mainData, the custom land use library and the custom
        /// variables. It works by mark and sweep: existing entries that are still valid keep their
        /// settings, entries that no longer match any option are removed, and missing options are
        /// added as new entries. An entry counts as valid only when an option built here finds it
        /// through the matching lookup, so that lookup's key decides what survives.
        /// </summary>
        public void Initialize(MainDataStructure mainData)
        {
            // mark all existing settings as unused
            for (int i = 0; i < blockShadingSettingsTorraVia.Count; i++)
            {
                // Clearing the flag on every entry in all six lists first means that only entries
                // found again by the passes below are flagged before RemoveUnusedShadings runs at
                // the end.
                blockShadingSettingsTorraVia[i].shadingVisualisationSettings.statIsUsed = false;
            }
            for (int i = 0; i < blockShadingSettingsAppraisal.Count; i++)
            {
                blockShadingSettingsAppraisal[i].shadingVisualisationSettings.statIsUsed = false;
            }
            for (int i = 0; i < blockShadingSettingsDistance.Count; i++)
            {
                blockShadingSettingsDistance[i].shadingVisualisationSettings.statIsUsed = false;
            }
            for (int i = 0; i < blockShadingSettingsCustom.Count; i++)
            {
                blockShadingSettingsCustom[i].shadingVisualisationSettings.statIsUsed = false;
            }
            for (int i = 0; i < routeShadingSettingsTorraVia.Count; i++)
            {
                routeShadingSettingsTorraVia[i].shadingVisualisationSettings.statIsUsed = false;
            }
            for (int i = 0; i < routeShadingSettingsCustom.Count; i++)
            {
                routeShadingSettingsCustom[i].shadingVisualisationSettings.statIsUsed = false;
            }
            // default blocks
            foreach (BlockShadingSettingsData.BlockShadingTypes colorType in Enum.GetValues(typeof(BlockShadingSettingsData.BlockShadingTypes)))
            {
                // DistanceTo and Custom get one entry per target further down. The other excluded
                // types get no library entry, so any such entry already in the TorraVia list stays
                // unmarked and is removed.
                if (colorType != BlockShadingSettingsData.BlockShadingTypes.Fixed &&
                    colorType != BlockShadingSettingsData.BlockShadingTypes.Plugin &&
                    colorType != BlockShadingSettingsData.BlockShadingTypes.Custom &&
                    colorType != BlockShadingSettingsData.BlockShadingTypes.DistanceTo &&
                    colorType != BlockShadingSettingsData.BlockShadingTypes.Liveability &&
                    colorType != BlockShadingSettingsData.BlockShadingTypes.LandUse &&
                    colorType != BlockShadingSettingsData.BlockShadingTypes.LandUseDefault &&
                    colorType != BlockShadingSettingsData.BlockShadingTypes.Group &&
                    colorType != BlockShadingSettingsData.BlockShadingTypes.Phase)
                {
                    // Types whose enum name contains "Appraisal" go into the Appraisal list and
                    // all others into the TorraVia list. Renaming an enum member so that it moves
                    // to the other list leaves its old entry unmarked, and that entry is removed.
                    if (Enum.GetName(typeof(BlockShadingSettingsData.BlockShadingTypes), colorType).IndexOf("Appraisal") < 0)
                    {
                        // The TorraVia list is searched directly here, not through
                        // GetBlockShadingData(BlockShadingSettingsData), which would look in the
                        // Appraisal list first.
                        if (GetBlockShadingData(colorType, blockShadingSettingsTorraVia) == null)
                        {
                            // The new entry gets only its type; every other setting keeps the
                            // value given by the BlockShadingSettingsData constructor.
                            BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                            blockShading.BlockShadingType = colorType;
                            blockShadingSettingsTorraVia.Add(blockShading);
                        }
                        else
                        {
                            // The same lookup runs a second time to reach the entry it just found,
                            // and this sets that entry's used flag.
                            GetBlockShadingData(colorType, blockShadingSettingsTorraVia).shadingVisualisationSettings.statIsUsed = true;
                        }
                    }
                    else
                    {
                        // Same add-or-flag step as above, keyed on the enum value, but against the
                        // Appraisal list.
                        if (GetBlockShadingData(colorType, blockShadingSettingsAppraisal) == null)
                        {
                            BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                            blockShading.BlockShadingType = colorType;
                            blockShadingSettingsAppraisal.Add(blockShading);
                        }
                        else
                        {
                            GetBlockShadingData(colorType, blockShadingSettingsAppraisal).shadingVisualisationSettings.statIsUsed = true;
                        }
                    }
                }
            }
            // default distance to types
            int n = Enum.GetNames(typeof(LiveabilityDistanceData.DefaultTargetTypes)).Length;
            // One DistanceTo entry is built for each name in DefaultTargetTypes, using the index
            // as the enum value.
            for (int i = 0; i < n; i++)
            {
                // block shadings for unique types use id=-1 and iname of the type

                LiveabilityDistanceData distanceData = new LiveabilityDistanceData();
                distanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
                distanceData.DefaultTargetType = (LiveabilityDistanceData.DefaultTargetTypes)i;
                distanceData.TargetID = -1;
                // Every default-type entry has an empty TargetName and TargetType DefaultType, so
                // these entries differ only by DefaultTargetType. For example, index 0 and index 1
                // give two separate entries because their DefaultTargetType values differ.
                distanceData.TargetName = ""; 

                BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                blockShading.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.DistanceTo;
                blockShading.BlockShadingDistanceTo = distanceData;

                // For a DistanceTo probe the dispatcher searches only the Distance list and
                // compares DefaultTargetType, TargetType and TargetName, not TargetID.
                if (GetBlockShadingData(blockShading) == null)
                {
                    blockShadingSettingsDistance.Add(blockShading);
                }
                else
                {
                    GetBlockShadingData(blockShading).shadingVisualisationSettings.statIsUsed = true;
                }
            }
            // custom land uses
            foreach (var customUse in CustomLandUsesLibraryData.Instance.Values)
            {
                // Custom land uses come from CustomLandUsesLibraryData and not from mainData.
                LiveabilityDistanceData distanceData = new LiveabilityDistanceData();
                distanceData.TargetType = LiveabilityDistanceData.TargetTypes.CustomLandUse;
                // DefaultTargetType is fixed at GeneralStore for every non-default target. The
                // effective key is therefore TargetType CustomLandUse plus the land use's Name.
                distanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.GeneralStore;
                // TargetID is stored but plays no part in matching. Renaming a custom land use
                // from A to B adds a new entry for B, and the old entry for A stays unflagged and
                // is removed along with its settings.
                distanceData.TargetID = customUse.ID;
                distanceData.TargetName = customUse.Name;

                BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                blockShading.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.DistanceTo;
                blockShading.BlockShadingDistanceTo = distanceData;

                if (GetBlockShadingData(blockShading) == null)
                {
                    blockShadingSettingsDistance.Add(blockShading);
                }
                else
                {
                    GetBlockShadingData(blockShading).shadingVisualisationSettings.statIsUsed = true;
                }
            }
            // land user types
            n = Enum.GetNames(typeof(FloorData.UseTypes)).Length;
            // One entry is built for each name in FloorData.UseTypes, again using the index as the
            // enum value.
            for (int i = 0; i < n; i++)
            {
                LiveabilityDistanceData distanceData = new LiveabilityDistanceData();
                distanceData.TargetType = LiveabilityDistanceData.TargetTypes.LandUse;
                distanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.GeneralStore;
                // The index goes into TargetID, but only the string from UseTypeToString serves as
                // the key, together with TargetType LandUse.
                distanceData.TargetID = i;
                distanceData.TargetName = FloorData.UseTypeToString((FloorData.UseTypes)i);

                BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                blockShading.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.DistanceTo;
                blockShading.BlockShadingDistanceTo = distanceData;

                if (GetBlockShadingData(blockShading) == null)
                {
                    blockShadingSettingsDistance.Add(blockShading);
                }
                else
                {
                    GetBlockShadingData(blockShading).shadingVisualisationSettings.statIsUsed = true;
                }
            }
            // block types
            n = Enum.GetNames(typeof(BlockData.OpenSpaceTypes)).Length;
            // One entry is built for each name in BlockData.OpenSpaceTypes, keyed by TargetType
            // OpenSpace and the text from OpenSpaceTypeToString.
            for (int i = 0; i < n; i++)
            {
                // block shadings for unique types use id=-1 and iname of the type

                LiveabilityDistanceData distanceData = new LiveabilityDistanceData();
                distanceData.TargetType = LiveabilityDistanceData.TargetTypes.OpenSpace;
                distanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.GeneralStore;
                distanceData.TargetID = -1;
                distanceData.TargetName = BlockData.OpenSpaceTypeToString((BlockData.OpenSpaceTypes)i);

                BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                blockShading.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.DistanceTo;
                blockShading.BlockShadingDistanceTo = distanceData;

                if (GetBlockShadingData(blockShading) == null)
                {
                    blockShadingSettingsDistance.Add(blockShading);
                }
                else
                {
                    GetBlockShadingData(blockShading).shadingVisualisationSettings.statIsUsed = true;
                }
            }
            // city item embeded
            for (int i = 0; i < mainData.CityObjectMeshesEmbedded.Count; i++)
            {
                // Embedded city meshes are keyed by TargetType CityItem and the mesh Name, with
                // TargetID fixed at -1.
                LiveabilityDistanceData distanceData = new LiveabilityDistanceData();
                distanceData.TargetType = LiveabilityDistanceData.TargetTypes.CityItem;
                distanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.GeneralStore;
                distanceData.TargetID = -1;
                distanceData.TargetName = mainData.CityObjectMeshesEmbedded[i].Name;

                BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                blockShading.BlockShadingDistanceTo = distanceData;
                blockShading.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.DistanceTo;

                if (GetBlockShadingData(blockShading) == null)
                {
                    blockShadingSettingsDistance.Add(blockShading);
                }
                else
                {
                    GetBlockShadingData(blockShading).shadingVisualisationSettings.statIsUsed = true;
                }
            }
            // city item file
            for (int i = 0; i < mainData.CityObjectMeshesFile.Count; i++)
            {
                // File meshes use the same key shape as embedded meshes. An embedded mesh and a
                // file mesh with the same Name therefore find and flag one shared entry.
                LiveabilityDistanceData distanceData = new LiveabilityDistanceData();
                distanceData.TargetType = LiveabilityDistanceData.TargetTypes.CityItem;
                distanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.GeneralStore;
                distanceData.TargetID = -1;
                distanceData.TargetName = mainData.CityObjectMeshesFile[i].Name;

                BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                blockShading.BlockShadingDistanceTo = distanceData;
                blockShading.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.DistanceTo;

                if (GetBlockShadingData(blockShading) == null)
                {
                    blockShadingSettingsDistance.Add(blockShading);
                }
                else
                {
                    GetBlockShadingData(blockShading).shadingVisualisationSettings.statIsUsed = true;
                }
            }
            // Custom vars
            foreach (var customVar in CustomData.Instance.DefaultCustomVariables)
            {
                // Default custom variables give Custom block entries keyed by variable ID with the
                // user flag false.
                BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                blockShading.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.Custom;
                blockShading.BlockShadingCustomVariableID = customVar.ID;
                // The variable name is stored on the entry but not compared. Renaming a variable
                // keeps its entry, but the stored name stays as it was when the entry was created.
                blockShading.BlockShadingVariableName = customVar.Name;
                blockShading.isBlockShadingCustomVariableUser = false;

                if (GetBlockShadingData(blockShading) == null)
                {
                    blockShadingSettingsCustom.Add(blockShading);
                }
                else
                {
                    GetBlockShadingData(blockShading).shadingVisualisationSettings.statIsUsed = true;
                }
            }
            foreach (var customVar in CustomData.Instance.UserCustomVariables)
            {
                // User variables use the same fields with the user flag set to true. A default
                // variable and a user variable that both have ID 5 therefore give two separate
                // entries.
                BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                blockShading.BlockShadingType = BlockShadingSettingsData.BlockShadingTypes.Custom;
                blockShading.BlockShadingCustomVariableID = customVar.ID;
                blockShading.BlockShadingVariableName = customVar.Name;
                blockShading.isBlockShadingCustomVariableUser = true;

                if (GetBlockShadingData(blockShading) == null)
                {
                    blockShadingSettingsCustom.Add(blockShading);
                }
                else
                {
                    GetBlockShadingData(blockShading).shadingVisualisationSettings.statIsUsed = true;
                }
            }
            // default route shadings
            // torraVia shadings

            foreach (RouteShadingSettingsData.RouteShadingTypes colorType in Enum.GetValues(typeof(RouteShadingSettingsData.RouteShadingTypes)))
            {
                // Custom gets one entry per variable below. The other excluded types get none, so
                // existing entries of those types in the TorraVia route list are removed.
                if (colorType != RouteShadingSettingsData.RouteShadingTypes.Custom &&
                    colorType != RouteShadingSettingsData.RouteShadingTypes.None &&
                    colorType != RouteShadingSettingsData.RouteShadingTypes.Fixed &&
                    colorType != RouteShadingSettingsData.RouteShadingTypes.Group &&
                    colorType != RouteShadingSettingsData.RouteShadingTypes.Phase)
                {
                    // Each route type that passes the filter gets a probe holding only its type.
                    // The dispatcher looks this probe up by type in the TorraVia route list.
                    RouteShadingSettingsData routeShading = new RouteShadingSettingsData();                    
                    routeShading.RouteShadingType = colorType;

                    if (GetRouteShadingData(routeShading) == null)
                    {
                        routeShadingSettingsTorraVia.Add(routeShading);
                    }
                    else
                    {
                        GetRouteShadingData(routeShading).shadingVisualisationSettings.statIsUsed = true;
                    }

                }
            }
            // user custom shadings

            foreach (var customVar in CustomData.Instance.UserCustomVariables)
            {
                // route shadings for custom types use is of the variable

                RouteShadingSettingsData routeShading = new RouteShadingSettingsData();
                // Route Custom entries are keyed by variable ID and user flag, like the block
                // Custom entries.
                routeShading.RouteShadingType = RouteShadingSettingsData.RouteShadingTypes.Custom;
                routeShading.RouteShadingCustomVariableID = customVar.ID;
                // Only user variables give route entries. Any entry in the route Custom list whose
                // user flag is false is never flagged and is removed below.
                routeShading.isRouteShadingCustomVariableUser = true;

                if (GetRouteShadingData(routeShading) == null)
                {
                    routeShadingSettingsCustom.Add(routeShading);
                }
                else
                {
                    GetRouteShadingData(routeShading).shadingVisualisationSettings.statIsUsed = true;
                }

            }
            // remove unused settings
            RemoveUnusedShadings(blockShadingSettingsTorraVia);
            // Each list is swept on its own, so the order of these calls makes no difference.
            RemoveUnusedShadings(blockShadingSettingsAppraisal);
            RemoveUnusedShadings(blockShadingSettingsDistance);
            RemoveUnusedShadings(blockShadingSettingsCustom);
            RemoveUnusedShadings(routeShadingSettingsTorraVia);
            RemoveUnusedShadings(routeShadingSettingsCustom);
        }
        /// <summary>
        /// Removes every entry whose used flag is false. After each removal the scan restarts from
        /// index 0. For example, [used, unused, unused, used] loses index 1 on the first pass and
        /// index 1 again on the second, and the third pass removes nothing and stops. An empty list
        /// exits after one pass.
        /// </summary>
        private void RemoveUnusedShadings(List<BlockShadingSettingsData> blockShadingList)
        {
            bool repeat;
            do
            {
                repeat = false;
                for (int i = 0; i < blockShadingList.Count; i++)
                {
                    if (!blockShadingList[i].shadingVisualisationSettings.statIsUsed)
                    {
                        blockShadingList.RemoveAt(i);
                        repeat = true;
                        break;
                    }
                }
            } while (repeat);
        }
        /// <summary>
        /// Route version of the sweep above, with the same restart after each removal.
        /// </summary>
        private void RemoveUnusedShadings(List<RouteShadingSettingsData> routeShadingList)
        {
            bool repeat;
            do
            {
                repeat = false;
                for (int i = 0; i < routeShadingList.Count; i++)
                {
                    if (!routeShadingList[i].shadingVisualisationSettings.statIsUsed)
                    {
                        routeShadingList.RemoveAt(i);
                        repeat = true;
                        break;
                    }
                }
            } while (repeat);
        }
        /// <summary>
        /// Sends a probe entry to the list and key that match its kind. DistanceTo uses the target
        /// fields in the Distance list, Custom uses the user flag and variable ID in the Custom
        /// list, and all other types use the type alone.
        /// </summary>
        public BlockShadingSettingsData GetBlockShadingData(BlockShadingSettingsData blockShading)
        {
            if (blockShading.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.DistanceTo)
            {
                // Only BlockShadingDistanceTo is read from the probe, so it must be set before the
                // call.
                return GetBlockShadingData(blockShading.BlockShadingDistanceTo, blockShadingSettingsDistance);
            }
            else if (blockShading.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Custom)
            {
                return GetBlockShadingData(blockShading.BlockShadingType, blockShading.isBlockShadingCustomVariableUser,
                    blockShading.BlockShadingCustomVariableID, blockShadingSettingsCustom);
            }
            else
            {
                // Types other than DistanceTo and Custom are looked up in the Appraisal list first
                // and then in the TorraVia list. A type present in both lists resolves to the
                // Appraisal entry.
                BlockShadingSettingsData result = GetBlockShadingData(blockShading.BlockShadingType, blockShadingSettingsAppraisal);
                if (result != null)
                {
                    return result;
                }

                return GetBlockShadingData(blockShading.BlockShadingType, blockShadingSettingsTorraVia);
            }
        }
        /// <summary>
        /// Returns the first DistanceTo entry in the given list whose DefaultTargetType, TargetType
        /// and TargetName all equal those of shadingDistanceData, or null if none match. TargetID
        /// is ignored. shadingDistanceData must not be null, and neither may the
        /// BlockShadingDistanceTo of any DistanceTo entry that is compared.
        /// </summary>
        public BlockShadingSettingsData GetBlockShadingData(LiveabilityDistanceData shadingDistanceData, List<BlockShadingSettingsData> blockShadingCollection)
        {
            foreach (var blockShading in blockShadingCollection)
            {
                if (blockShading.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.DistanceTo &&
                    shadingDistanceData.DefaultTargetType == blockShading.BlockShadingDistanceTo.DefaultTargetType &&
                    shadingDistanceData.TargetType == blockShading.BlockShadingDistanceTo.TargetType &&
                    shadingDistanceData.TargetName == blockShading.BlockShadingDistanceTo.TargetName)
                {
                    return blockShading;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first entry of the given type, or null. Only the type is compared, so if a
        /// list holds several DistanceTo or Custom entries this returns the first one.
        /// </summary>
        public BlockShadingSettingsData GetBlockShadingData(BlockShadingSettingsData.BlockShadingTypes blockShadingType, List<BlockShadingSettingsData> blockShadingCollection)
        {
            foreach (var blockShading in blockShadingCollection)
            {
                if (blockShading.BlockShadingType == blockShadingType)
                {
                    return blockShading;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first entry whose type, user flag and variable ID all match, or null. The
        /// variable name is not compared.
        /// </summary>
        public BlockShadingSettingsData GetBlockShadingData(BlockShadingSettingsData.BlockShadingTypes blockShadingType,
            bool isBlockShadingCustomVariableUser, long BlockShadingCustomVariableID,
            List<BlockShadingSettingsData> blockShadingCollection)
        {
            foreach (var blockShading in blockShadingCollection)
            {
                if (blockShading.BlockShadingType == blockShadingType &&
                    blockShading.isBlockShadingCustomVariableUser == isBlockShadingCustomVariableUser &&
                    blockShading.BlockShadingCustomVariableID == BlockShadingCustomVariableID)
                {
                    return blockShading;
                }
            }

            return null;
        }
        /// <summary>
        /// Sends a route probe by type. Custom is matched by user flag and variable ID in the
        /// Custom route list, and every other type by type alone.
        /// </summary>
        public RouteShadingSettingsData GetRouteShadingData(RouteShadingSettingsData routeShading)
        {
            if (routeShading.RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Custom)
            {
                return GetRouteShadingData(routeShading.RouteShadingType, routeShading.isRouteShadingCustomVariableUser,
                    routeShading.RouteShadingCustomVariableID, routeShadingSettingsCustom);
            }
            else
            {
                // Every route type other than Custom is looked up in the TorraVia route list only.
                return GetRouteShadingData(routeShading.RouteShadingType, routeShadingSettingsTorraVia);
            }
        }
        /// <summary>
        /// Returns the first route entry of the given type, or null if there is none.
        /// </summary>
        public RouteShadingSettingsData GetRouteShadingData(RouteShadingSettingsData.RouteShadingTypes routeShadingType, List<RouteShadingSettingsData> routeShadings)
        {
            foreach (var routeShading in routeShadings)
            {
                if (routeShading.RouteShadingType == routeShadingType)
                {
                    return routeShading;
                }
            }

            return null;
        }
        /// <summary>
        /// Route version of the custom-variable lookup: type, user flag and variable ID must all
        /// match.
        /// </summary>
        public RouteShadingSettingsData GetRouteShadingData(RouteShadingSettingsData.RouteShadingTypes routeShadingType,
            bool isRouteShadingCustomVariableUser, long RouteShadingCustomVariableID,
            List<RouteShadingSettingsData> routeShadingCollection)
        {
            foreach (var routeShading in routeShadingCollection)
            {
                if (routeShading.RouteShadingType == routeShadingType &&
                    routeShading.isRouteShadingCustomVariableUser == isRouteShadingCustomVariableUser &&
                    routeShading.RouteShadingCustomVariableID == RouteShadingCustomVariableID)
                {
                    return routeShading;
                }
            }

            return null;
        }
        /// <summary>
        /// Writes the whole library to FileName as an indented XML document. The current thread
        /// culture is switched to invariant for the duration, so the numbers written by the
        /// entries' own Save methods do not depend on local regional settings.
        /// </summary>
        public void Save(string FileName)
        {
            XmlTextWriter tw = null;
            // change to invariant form to correctly store floats
            var oldCI = System.Threading.Thread.CurrentThread.CurrentCulture;
            var newCI = System.Globalization.CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = newCI;


            try
            {
                // Create an XML text file to store the shading settings
                tw = new XmlTextWriter(FileName, null);
                tw.Formatting = Formatting.Indented;
                // Passing false writes standalone="no" in the XML declaration.
                tw.WriteStartDocument(false);
                // The two header comments record the program version and the local long date of
                // writing. Load skips them through MoveToContent.
                tw.WriteComment("TorraVia Shading Settings Database version " + Application.ProductVersion);
                tw.WriteComment("Created " + DateTime.Now.ToLongDateString());

                // The root element and all six lists are written by Save(XmlTextWriter).
                this.Save(tw);

                // The writer is closed inside the try, so an error while closing also goes through
                // the catch, which restores the culture.
                if (tw != null)
                    tw.Close();
            }
            catch
            {
                // Errors are passed on to the caller after the writer is closed and the culture
                // restored.
                if (tw != null)
                    tw.Close();
                System.Threading.Thread.CurrentThread.CurrentCulture = oldCI;
                throw;
            }
            tw = null;

            // restore local
            System.Threading.Thread.CurrentThread.CurrentCulture = oldCI;
        }
        /// <summary>
        /// Writes one ShadingLibraryData element that holds six child elements, one per list. The
        /// child names must match the case labels in Load(XmlReader), or that list is skipped on
        /// reading. It does not open or close the document, so it can write into a larger XML
        /// stream.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            // write the settings lists to the file formatted in XML
            writer.WriteStartElement("ShadingLibraryData");

            SaveBlockShadingList(writer, blockShadingSettingsTorraVia, "BlockShadingSettingsTorraVia");
            SaveBlockShadingList(writer, blockShadingSettingsAppraisal, "BlockShadingSettingsAppraisal");
            SaveBlockShadingList(writer, blockShadingSettingsDistance, "BlockShadingSettingsDistance");
            SaveBlockShadingList(writer, blockShadingSettingsCustom, "BlockShadingSettingsCustom");

            SaveRouteShadingList(writer, routeShadingSettingsTorraVia, "RouteShadingSettingsTorraVia");
            SaveRouteShadingList(writer, routeShadingSettingsCustom, "RouteShadingSettingsCustom");


            writer.WriteEndElement();
        }
        private void SaveBlockShadingList(XmlTextWriter writer, List<BlockShadingSettingsData> blockShadingList, string name)
        {
            // The list element is written even when the list is empty. On loading, that empty
            // element then clears the matching list.
            writer.WriteStartElement(name);

            for (int i = 0; i < blockShadingList.Count; i++)
            {
                // Each entry writes its own element. LoadBlockShadingList looks for elements named
                // BlockShadingSettingsData.
                blockShadingList[i].Save(writer);
            }

            writer.WriteEndElement();
        }
        private void SaveRouteShadingList(XmlTextWriter writer, List<RouteShadingSettingsData> routeShadingList, string name)
        {
            writer.WriteStartElement(name);

            for (int i = 0; i < routeShadingList.Count; i++)
            {
                // The element name is passed in here and must equal the name that
                // LoadRouteShadingList looks for.
                routeShadingList[i].Save(writer, "RouteShadingSettingsData");
            }

            writer.WriteEndElement();
        }
        /// <summary>
        /// Reads the ShadingLibraryData element the reader is on into the six lists, choosing the
        /// list by each child element's name. Unknown elements are skipped. A list whose element is
        /// missing from the input keeps its current contents, because only LoadBlockShadingList and
        /// LoadRouteShadingList clear a list.
        /// </summary>
        public void Load(XmlReader reader)
        {
            // Reading a subtree stops this loop at the end of the current element, so content
            // after it in a larger document is not read here.
            reader = reader.ReadSubtree();

            // cycle through items and file whats needed
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // These names are the ones Save(XmlTextWriter) writes, and the two must stay
                    // in step.
                    switch (reader.Name)
                    {
                        case "BlockShadingSettingsTorraVia":
                            LoadBlockShadingList(reader, blockShadingSettingsTorraVia);
                            break;
                        case "BlockShadingSettingsAppraisal":
                            LoadBlockShadingList(reader, blockShadingSettingsAppraisal);
                            break;
                        case "BlockShadingSettingsDistance":
                            LoadBlockShadingList(reader, blockShadingSettingsDistance);
                            break;
                        case "BlockShadingSettingsCustom":
                            LoadBlockShadingList(reader, blockShadingSettingsCustom);
                            break;
                        case "RouteShadingSettingsTorraVia":
                            LoadRouteShadingList(reader, routeShadingSettingsTorraVia);
                            break;
                        case "RouteShadingSettingsCustom":
                            LoadRouteShadingList(reader, routeShadingSettingsCustom);
                            break;

                    }
                }
            }
        }
        /// <summary>
        /// Replaces the contents of blockShadingList with one entry for each
        /// BlockShadingSettingsData element inside the current list element.
        /// </summary>
        private void LoadBlockShadingList(XmlReader reader, List<BlockShadingSettingsData> blockShadingList)
        {
            // The list is cleared before reading, so an empty list element leaves an empty list.
            blockShadingList.Clear();

            // The subtree keeps this loop inside the current list element, so it cannot read
            // entries that belong to the next list.
            reader = reader.ReadSubtree();

            // cycle through items and file whats needed
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "BlockShadingSettingsData")
                {
                    // load in file 
                    BlockShadingSettingsData blockShadingSettings = new BlockShadingSettingsData();
                    // Each entry reads its own element from the reader. Load(string) sets the
                    // culture it reads numbers under, but this method does not.
                    blockShadingSettings.Load(reader);

                    blockShadingList.Add(blockShadingSettings);
                }
            }
        }
        /// <summary>
        /// Route version of LoadBlockShadingList, collecting RouteShadingSettingsData elements.
        /// </summary>
        private void LoadRouteShadingList(XmlReader reader, List<RouteShadingSettingsData> routeShadingList)
        {
            routeShadingList.Clear();

            reader = reader.ReadSubtree();

            // cycle through items and file whats needed
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "RouteShadingSettingsData")
                {
                    // load in file 
                    RouteShadingSettingsData routeShadingSettings = new RouteShadingSettingsData();
                    routeShadingSettings.Load(reader);

                    routeShadingList.Add(routeShadingSettings);
                }
            }
        }
        /// <summary>
        /// Opens FileName for reading and loads it through Load(XmlReader) under the invariant
        /// culture, matching the culture Save uses. If there is an error, the reader and the file
        /// are closed, the caller's culture is restored and the exception is thrown again. Lists
        /// that have already been read keep their new contents.
        /// </summary>
        public void Load(string FileName)
        {
            XmlTextReader reader = null;
            System.IO.FileStream fs = null;

            // change to invariant form to correctly store floats / doubles / matricies
            var oldCI = System.Threading.Thread.CurrentThread.CurrentCulture;
            var newCI = System.Globalization.CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = newCI;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = newCI;
                // Load XML document into File system object
                fs = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                // Load XML document into reader
                reader = new XmlTextReader(fs);
                // With no resolver, references to external resources in the file are not fetched.
                reader.XmlResolver = null;

                // This skips the XML declaration and the header comments written by Save, so the
                // reader sits on the root element when Load(XmlReader) starts.
                reader.MoveToContent();
                Load(reader);

                if (reader != null)
                    reader.Close();
                reader = null;
                if (fs != null)
                    fs.Close();

                // The culture is restored on the success path here. The line after the try block
                // sets the same value again.
                System.Threading.Thread.CurrentThread.CurrentCulture = oldCI;
            }
            catch (Exception mainExc)
            {
                if (reader != null)
                    reader.Close();
                reader = null;
                if (fs != null)
                    fs.Close();

                System.Threading.Thread.CurrentThread.CurrentCulture = oldCI;
                throw mainExc;
            }

            // restore local
            System.Threading.Thread.CurrentThread.CurrentCulture = oldCI;
        }
        /// <summary>
        /// Copies every list from fromShadingLibraryData into toShadingLibraryData, one list at a
        /// time. The two must be different objects: with the same object, each list is cleared
        /// before it is read and ends up empty.
        /// </summary>
        public static void Copy(ShadingLibraryData fromShadingLibraryData, ShadingLibraryData toShadingLibraryData)
        {
            Copy(fromShadingLibraryData.blockShadingSettingsTorraVia, toShadingLibraryData.blockShadingSettingsTorraVia);
            Copy(fromShadingLibraryData.blockShadingSettingsAppraisal, toShadingLibraryData.blockShadingSettingsAppraisal);
            Copy(fromShadingLibraryData.blockShadingSettingsDistance, toShadingLibraryData.blockShadingSettingsDistance);
            Copy(fromShadingLibraryData.blockShadingSettingsCustom, toShadingLibraryData.blockShadingSettingsCustom);
            Copy(fromShadingLibraryData.routeShadingSettingsTorraVia, toShadingLibraryData.routeShadingSettingsTorraVia);
            Copy(fromShadingLibraryData.routeShadingSettingsCustom, toShadingLibraryData.routeShadingSettingsCustom);

        }
        private static void Copy(List<BlockShadingSettingsData> fromList, List<BlockShadingSettingsData> toList)
        {
            // The target list is cleared first, so it ends with exactly as many entries as the
            // source list.
            toList.Clear();

            for (int i = 0; i < fromList.Count; i++)
            {
                // Each source entry is copied into a new object through
                // BlockShadingSettingsData.Copy, so the two libraries never hold the same entry
                // object.
                BlockShadingSettingsData blockShading = new BlockShadingSettingsData();
                BlockShadingSettingsData.Copy(fromList[i], blockShading);
                toList.Add(blockShading);
            }
        }
        private static void Copy(List<RouteShadingSettingsData> fromList, List<RouteShadingSettingsData> toList)
        {
            toList.Clear();

            for (int i = 0; i < fromList.Count; i++)
            {
                // Route entries are copied the same way, into new objects through
                // RouteShadingSettingsData.Copy.
                RouteShadingSettingsData routeShading = new RouteShadingSettingsData();
                RouteShadingSettingsData.Copy(fromList[i], routeShading);
                toList.Add(routeShading);
            }
        }
        /// <summary>
        /// Empties all six lists of this object. Instance still returns the same object afterwards,
        /// and Initialize or Load is needed to fill it again.
        /// </summary>
        public void Clear()
        {
            blockShadingSettingsTorraVia.Clear();
            blockShadingSettingsAppraisal.Clear();
            blockShadingSettingsCustom.Clear();
            blockShadingSettingsDistance.Clear();

            routeShadingSettingsTorraVia.Clear();
            routeShadingSettingsCustom.Clear();
        }
    }
}
