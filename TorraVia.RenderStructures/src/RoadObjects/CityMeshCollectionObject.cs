/*
 * Keeps a list of shared Direct3D meshes alongside a separate list of placed instances, so many
 * city items, general objects and block model locations that use the same mesh are drawn from one
 * mesh object. Update rebuilds the instance list from the given collections, creates any mesh not
 * yet loaded, drops meshes that no input still uses, and then points each instance at its mesh by
 * list index. HighlightSelected sets each instance's hidden and selected flags from the groups,
 * phases and selection held in the main data. Render then draws every instance by first pushing
 * that instance's orientation, colour and alpha onto the shared mesh. Update resets all instance
 * flags to false, so HighlightSelected has to run again after it for selection and hiding to show.
 */
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.GeneralObjects;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Settings;
using SharpDX;
using SharpDX.Direct3D9;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using static TorraVia.DataStructures.Blocks.BlockAppearanceData;

namespace TorraVia.RenderStructures.RoadObjects
{
    /// <summary>
    /// Each element is one loaded mesh. Instances refer to meshes by their position in this list,
    /// so any removal shifts the indices held in the descriptions until Update's final pass looks
    /// them up again.
    /// </summary>
    public class CityMeshCollectionObject : List<CityMeshObject>
    {
        /// <summary>
        /// Static, so it is shared by every collection. When set, the next Update on any one
        /// collection clears all of that collection's meshes before rebuilding, and that same
        /// Update resets the flag to false, so other collections never act on the request.
        /// </summary>
        public static bool isRegenerateAllMeshes = false;
        /// <summary>
        /// One placed instance: where and how it is drawn, which mesh it uses, and the IDs used to
        /// find it again in the selection, group and phase data.
        /// </summary>
        class CityItemDescription
        {
            /// <summary>
            /// Records which source an instance came from. Render uses it to choose the block alpha
            /// or the city item alpha, and HighlightSelected uses it to choose which selection and
            /// main collections to search.
            /// </summary>
            public enum CityItemType
            {
                cityItem,
                blockCityItem,
                generalObject
            }

            public CityItemType cityItemType;
            public Vector3 position;
            /// <summary>
            /// Passed to the mesh as its yaw in Render; the position itself is not rotated.
            /// </summary>
            public float orientation;
            /// <summary>
            /// Both flags start false on every Update and are set only by HighlightSelected.
            /// </summary>
            public bool isSelected;
            public bool isHidden;
            /// <summary>
            /// Index into this list of the mesh to draw, or -1 when the instance has no usable
            /// mesh. Render skips any value outside 0..Count-1.
            /// </summary>
            public int iMeshObjectIndex;
            /// <summary>
            /// Shading colour copied from the source's statShadingColor. It is used only while
            /// isParameterColoured is true.
            /// </summary>
            public Color color;
            /// <summary>
            /// For block instances this is the block's ID, so all model locations of one block
            /// share it and are selected together.
            /// </summary>
            public long id;
            public long groupID;
            public long phaseID;
        };

        /// <summary>
        /// Filled by Update in a fixed order: all city items, then all general objects, then each
        /// model location of each block that draws 3D models. Every later pass walks the inputs in
        /// that same order with one running counter, so the nth entry always belongs to the nth
        /// source item.
        /// </summary>
        List<CityItemDescription> cityItemDescriptions = new List<CityItemDescription>();

        /// <summary>
        /// Alpha values applied in Render. The block pair is used for block model instances, and
        /// the city item pair for both city items and general objects. A hidden alpha of 0 stops
        /// hidden instances from being drawn at all.
        /// </summary>
        public int baseAlphaCityItems = 255;
        public int hiddenAlphaCityItems = 255;

        public int baseAlphaBlocks = 255;
        public int hiddenAlphaBlocks = 255;
        /// <summary>
        /// Write-only. It pushes the value to every mesh in the list now, so meshes created by a
        /// later Update do not pick it up.
        /// </summary>
        public bool isVisible
        {
            set
            {
                for (int i = 0; i < Count; i++)
                {
                    this[i].isVisible = value;
                }
            }
        }
        /// <summary>
        /// Copied into a mesh only when Update creates that mesh; changing it later leaves existing
        /// meshes as they were.
        /// </summary>
        public bool isTransparent = false;
        /// <summary>
        /// Recomputed on every Update from the 3D block shading setting. When true, Render draws
        /// untextured meshes in each instance's own colour.
        /// </summary>
        public bool isParameterColoured = false;

        /// <summary>
        /// Clears each mesh before emptying the list. The instance descriptions are left in place,
        /// and Render's bounds check keeps their now out-of-range indices from being used.
        /// </summary>
        public void ClearAll()
        {
            for (int i = 0; i < Count; i++)
            {
                this[i].ClearAll();
            }
            Clear();
        }

        /// <summary>
        /// Wraps a single city item in a new collection and runs the full Update with no blocks or
        /// general objects. Afterwards only that item is described, and any mesh it does not use is
        /// removed.
        /// </summary>
        public void Update(Device device, CityItemData cityItemData, MainDataStructure mainData)
        {
            CityItemCollectionData cityItemCollection = new CityItemCollectionData();
            cityItemCollection.Add(cityItemData);
            Update(device, cityItemCollection, null, null, mainData);
        }
        
        /// <summary>
        /// Wraps a single general object the same way, so afterwards only that object is described
        /// and meshes it does not use are removed.
        /// </summary>
        public void Update(Device device, GeneralObjectData generalObjectData, MainDataStructure mainData)
        {
            GeneralObjectCollectionData generalObjectCollectionData = new GeneralObjectCollectionData();
            generalObjectCollectionData.Add(generalObjectData);
            Update(device, null, null, generalObjectCollectionData, mainData);
        }

        /// <summary>
        /// Rebuilds everything in four passes, using mainData's settings and mesh stores and the
        /// device to build any new mesh; null collections are skipped. Example: two city items
        /// share file mesh 7 with equal scale and base point, and one block has a model location
        /// using mesh 9. The descriptions become [item, item, block]; the first item creates mesh 7
        /// at index 0, the second reuses index 0, and the block creates mesh 9 at index 1.
        /// </summary>
        public void Update (Device device, CityItemCollectionData cityItemCollection, BlockCollectionData blockCollection, GeneralObjectCollectionData generalObjectCollection, MainDataStructure mainData)
        {
            // Descriptions are rebuilt from scratch, which also drops any selected or hidden flags
            // until HighlightSelected runs again.
            cityItemDescriptions.Clear();

            if(isRegenerateAllMeshes)
            {
                ClearAll();
            }
            isRegenerateAllMeshes = false;
            // Parameter colouring is on for every shading type except LandUseDefault and Fixed.
            isParameterColoured = mainData.Settings.BlockShading3DSettings.BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.LandUseDefault && mainData.Settings.BlockShading3DSettings.BlockShadingType != BlockShadingSettingsData.BlockShadingTypes.Fixed;

            // First pass: one description per source item, each with index -1. Meshes are attached
            // in the next pass.
            if (cityItemCollection != null)
            {
                for (int i = 0; i < cityItemCollection.Count; i++)
                {
                    CityItemDescription cityItemDescription = new CityItemDescription();
                    cityItemDescription.cityItemType = CityItemDescription.CityItemType.cityItem;
                    cityItemDescription.position = cityItemCollection[i].Position;
                    cityItemDescription.orientation = cityItemCollection[i].Orientation;
                    cityItemDescription.color = cityItemCollection[i].CityItemBlockData.statShadingColor;
                    cityItemDescription.iMeshObjectIndex = -1;
                    cityItemDescription.id = cityItemCollection[i].ID;
                    cityItemDescription.groupID = cityItemCollection[i].GroupID;
                    cityItemDescription.phaseID = cityItemCollection[i].PhaseID;
                    cityItemDescriptions.Add(cityItemDescription);
                }
            }

            // General object descriptions follow all the city item descriptions.
            if (generalObjectCollection != null)
            {
                for (int i = 0; i < generalObjectCollection.Count; i++)
                {
                    CityItemDescription cityItemDescription = new CityItemDescription();
                    cityItemDescription.cityItemType = CityItemDescription.CityItemType.generalObject;
                    cityItemDescription.position = generalObjectCollection[i].Position;
                    cityItemDescription.orientation = generalObjectCollection[i].Orientation;
                    cityItemDescription.color = generalObjectCollection[i].statShadingColor;
                    cityItemDescription.iMeshObjectIndex = -1;
                    cityItemDescription.id = generalObjectCollection[i].ID;
                    cityItemDescription.groupID = generalObjectCollection[i].GroupID;
                    cityItemDescription.phaseID = generalObjectCollection[i].PhaseID;
                    cityItemDescriptions.Add(cityItemDescription);
                }
            }


            // Blocks add one description per model location, and only when the block draws 3D
            // models. The later passes apply the same IsDraw3DModels test; without it the running
            // counter would drift off this list.
            if (blockCollection != null)
            {
                foreach (BlockData block in blockCollection)
                {
                    if (block.IsDraw3DModels)
                    {
                        for (int i = 0; i < block.BlockAppearance.ModelLocations.Count; i++)
                        {
                            CityItemDescription cityItemDescription = new CityItemDescription();
                            cityItemDescription.cityItemType = CityItemDescription.CityItemType.blockCityItem;
                            cityItemDescription.position = block.BlockAppearance.ModelLocations[i].Position;
                            cityItemDescription.orientation = block.BlockAppearance.ModelLocations[i].Orientation;
                            cityItemDescription.color = block.statShadingColor;
                            cityItemDescription.iMeshObjectIndex = -1;
                            cityItemDescription.id = block.ID;
                            cityItemDescription.groupID = block.GroupID;
                            cityItemDescription.phaseID = block.PhaseID;
                            cityItemDescriptions.Add(cityItemDescription);
                        }
                    }
                }
            }


            // Second pass: for each source, in the same order as the descriptions, find a loaded
            // mesh or create one, and store its index in the matching description.
            bool isAlreadyUsed = false;
            int iCityItemDescription = 0;

            if (cityItemCollection != null)
            {
                foreach (CityItemData cityItemData in cityItemCollection)
                {
                    // Only items that have mesh data and no predefined shape get a mesh. The
                    // others keep index -1 but still advance the counter below.
                    if (cityItemData.GetIsMeshDataExists(mainData) && !cityItemData.isPredefinedShape)
                    {
                        CityObjectMeshData cityObjectMeshData;
                        // Embedded meshes and file meshes come from separate stores, so the embed
                        // flag is part of every match along with the MeshID.
                        if (cityItemData.isMeshEmbedded)
                        {
                            cityObjectMeshData = mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(cityItemData.MeshID);
                        }
                        else
                        {
                            cityObjectMeshData = mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(cityItemData.MeshID);
                        }
                        if (!cityObjectMeshData.isEmpty())
                        {
                            isAlreadyUsed = false;
                            // A mesh is reused only when the embed flag, MeshID, scale and base
                            // point all match. The loop does not stop at a match, so if several
                            // entries match, the last one's index is kept.
                            for (int i = 0; i < Count; i++)
                            {
                                if (this[i].isMeshEmbedded == cityItemData.isMeshEmbedded && this[i].MeshID == cityItemData.MeshID &&
                                   this[i].Scale == cityObjectMeshData.Scale && this[i].BasePoint == cityObjectMeshData.BasePoint)
                                {
                                    isAlreadyUsed = true;
                                    cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = i;
                                }
                            }
                            // A new mesh is appended, so its index is Count - 1 after Add.
                            if(!isAlreadyUsed)
                            {
                                CityMeshObject cityMeshObject = new CityMeshObject();
                                cityMeshObject.isMeshEmbedded = cityItemData.isMeshEmbedded;
                                cityMeshObject.MeshID = cityItemData.MeshID;
                                cityMeshObject.isTransparent = isTransparent;
                                cityMeshObject.BasePoint = cityObjectMeshData.BasePoint;
                                cityMeshObject.Scale = cityObjectMeshData.Scale;
                    
                                cityMeshObject.UpdateMeshFromDXF(device, cityObjectMeshData);
                                Add(cityMeshObject);
                                cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = Count - 1;
                            }
                        }
                    }
                    // Advanced for every city item, including those skipped above, so the counter
                    // stays on that item's description.
                    iCityItemDescription++;
                }
            }


            // The counter continues from where the city items left off.
            if (generalObjectCollection != null)
            {
                foreach (GeneralObjectData go in generalObjectCollection)
                {
                    // General objects with their own appearance use the mesh stores the same way
                    // city items do. Those with the default appearance use their type's default
                    // mesh instead, handled below.
                    if (go.GetIsMeshDataExists(mainData) && !go.isAppearanceDefault)
                    {
                        CityObjectMeshData cityObjectMeshData;
                        if (go.isMeshEmbedded)
                        {
                            cityObjectMeshData = mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(go.MeshID);
                        }
                        else
                        {
                            cityObjectMeshData = mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(go.MeshID);
                        }
                        if (!cityObjectMeshData.isEmpty())
                        {
                            isAlreadyUsed = false;
                            for (int i = 0; i < Count; i++)
                            {
                                if (this[i].isMeshEmbedded == go.isMeshEmbedded && this[i].MeshID == go.MeshID &&
                                   this[i].Scale == cityObjectMeshData.Scale && this[i].BasePoint == cityObjectMeshData.BasePoint)
                                {
                                    isAlreadyUsed = true;
                                    cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = i;
                                }
                            }
                            if (!isAlreadyUsed)
                            {
                                CityMeshObject cityMeshObject = new CityMeshObject();
                                cityMeshObject.isMeshEmbedded = go.isMeshEmbedded;
                                cityMeshObject.MeshID = go.MeshID;
                                cityMeshObject.isTransparent = isTransparent;
                                cityMeshObject.BasePoint = cityObjectMeshData.BasePoint;
                                cityMeshObject.Scale = cityObjectMeshData.Scale;

                                cityMeshObject.UpdateMeshFromDXF(device, cityObjectMeshData);
                                Add(cityMeshObject);
                                cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = Count - 1;
                            }
                        }
                    }
                    if (go.isAppearanceDefault)
                    {
                        CityObjectMeshData cityObjectMeshData;
                        // If the library has no entry for the type, the mesh data stays null and
                        // the object gets no mesh.
                        if (GeneralObjectTypeLibrary.Instance[go.Type] != null)
                        {
                            cityObjectMeshData = GeneralObjectTypeLibrary.Instance[go.Type].DefaultMeshData;
                        }
                        else
                        {
                            cityObjectMeshData = null;
                        }
                        if (cityObjectMeshData != null && !cityObjectMeshData.isEmpty())
                        {
                            isAlreadyUsed = false;
                            // Default-appearance meshes are matched by GeneralObjectType alone,
                            // and the first match is taken.
                            for (int i = 0; i < Count; i++)
                            {
                                if (this[i].GeneralObjectType == go.Type)
                                {
                                    isAlreadyUsed = true;
                                    cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = i;
                                    break;
                                }
                            }
                            if (!isAlreadyUsed)
                            {
                                // This mesh is later found only by GeneralObjectType. Its MeshID
                                // and embed flag are not assigned here.
                                CityMeshObject cityMeshObject = new CityMeshObject();
                                cityMeshObject.GeneralObjectType = go.Type;
                                cityMeshObject.isTransparent = isTransparent;
                                cityMeshObject.BasePoint = cityObjectMeshData.BasePoint;
                                cityMeshObject.Scale = cityObjectMeshData.Scale;

                                cityMeshObject.UpdateMeshFromDXF(device, cityObjectMeshData);
                                Add(cityMeshObject);
                                cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = Count - 1;
                            }
                        }
                    }
                    // Advanced for every general object, even one that got no mesh, matching the
                    // single description each one received in the first pass.
                    iCityItemDescription++;
                }
            }

            if (blockCollection != null)
            {
                foreach (BlockData block in blockCollection)
                {
                    if (block.IsDraw3DModels)
                    {
                        // Blocks use the same find-or-create rule, once per model location.
                        for (int i = 0; i < block.BlockAppearance.ModelLocations.Count; i++)
                        {
                            if (block.BlockAppearance.ModelLocations[i].GetIsMeshDataExists(mainData))
                            {
                                CityObjectMeshData cityObjectMeshData;
                                if (block.BlockAppearance.ModelLocations[i].isMeshEmbedded)
                                {
                                    cityObjectMeshData = mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(block.BlockAppearance.ModelLocations[i].MeshID);
                                }
                                else
                                {
                                    cityObjectMeshData = mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(block.BlockAppearance.ModelLocations[i].MeshID);
                                }
                                if (!cityObjectMeshData.isEmpty())
                                {
                                    isAlreadyUsed = false;
                                    for (int j = 0; j < Count; j++)
                                    {
                                        if (this[j].isMeshEmbedded == block.BlockAppearance.ModelLocations[i].isMeshEmbedded && this[j].MeshID == block.BlockAppearance.ModelLocations[i].MeshID &&
                                           this[j].Scale == cityObjectMeshData.Scale && this[j].BasePoint == cityObjectMeshData.BasePoint)
                                        {
                                            isAlreadyUsed = true;
                                            cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = j;
                                        }
                                    }
                                    if (!isAlreadyUsed)
                                    {
                                        CityMeshObject cityMeshObject = new CityMeshObject();
                                        cityMeshObject.isMeshEmbedded = block.BlockAppearance.ModelLocations[i].isMeshEmbedded;
                                        cityMeshObject.MeshID = block.BlockAppearance.ModelLocations[i].MeshID;
                                        cityMeshObject.isTransparent = isTransparent;
                                        cityMeshObject.BasePoint = cityObjectMeshData.BasePoint;
                                        cityMeshObject.Scale = cityObjectMeshData.Scale;

                                        cityMeshObject.UpdateMeshFromDXF(device, cityObjectMeshData);
                                        Add(cityMeshObject);
                                        cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = Count - 1;
                                    }
                                }
                            }
                            // The counter advances once per model location whether or not a mesh
                            // was found, which keeps it aligned with the first pass.
                            iCityItemDescription++;
                        }
                    }
                }
            }

            // Third pass: remove every mesh that no current input would still use. A mesh is kept
            // if any city item, general object or block model location with mesh data matches its
            // embed flag, MeshID, scale and base point. It is also kept if a default-appearance
            // general object has its type.
            bool removedItem;

            // After each removal the scan restarts from index 0, because RemoveAt shifts later
            // meshes down and the for loop would otherwise skip one. Example: with meshes [A, B,
            // C] and B unused, the first scan removes B at index 1 and restarts; the second scan
            // finds A and C in use and the loop ends.
            do
            {
                removedItem = false;
                for (int i = 0; i < Count; i++)
                {
                    isAlreadyUsed = false;

                    if (cityItemCollection != null)
                    {
                        for (int j = 0; j < cityItemCollection.Count; j++)
                        {
                            // The mesh data is looked up again here because the stored mesh keeps
                            // only its MeshID and flag for matching; the scale and base point to
                            // compare come from the store.
                            if (cityItemCollection[j].GetIsMeshDataExists(mainData) && !cityItemCollection[j].isPredefinedShape &&
                                this[i].isMeshEmbedded == cityItemCollection[j].isMeshEmbedded && this[i].MeshID == cityItemCollection[j].MeshID)
                            {

                                CityObjectMeshData cityObjectMeshData;
                                if (cityItemCollection[j].isMeshEmbedded)
                                {
                                    cityObjectMeshData = mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(cityItemCollection[j].MeshID);
                                }
                                else
                                {
                                    cityObjectMeshData = mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(cityItemCollection[j].MeshID);
                                }
                                if (this[i].Scale == cityObjectMeshData.Scale && this[i].BasePoint == cityObjectMeshData.BasePoint)
                                {
                                    isAlreadyUsed = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!isAlreadyUsed && generalObjectCollection != null)
                    {
                        for (int j = 0; j < generalObjectCollection.Count; j++)
                        {
                            if (generalObjectCollection[j].GetIsMeshDataExists(mainData) && !generalObjectCollection[j].isAppearanceDefault &&
                                this[i].isMeshEmbedded == generalObjectCollection[j].isMeshEmbedded && this[i].MeshID == generalObjectCollection[j].MeshID)
                            {

                                CityObjectMeshData cityObjectMeshData;
                                if (generalObjectCollection[j].isMeshEmbedded)
                                {
                                    cityObjectMeshData = mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(generalObjectCollection[j].MeshID);
                                }
                                else
                                {
                                    cityObjectMeshData = mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(generalObjectCollection[j].MeshID);
                                }
                                if (this[i].Scale == cityObjectMeshData.Scale && this[i].BasePoint == cityObjectMeshData.BasePoint)
                                {
                                    isAlreadyUsed = true;
                                    break;
                                }
                            }
                            // Checked for every general object, independently of the mesh-data
                            // test above.
                            if (generalObjectCollection[j].isAppearanceDefault && this[i].GeneralObjectType == generalObjectCollection[j].Type)
                            {
                                isAlreadyUsed = true;
                                break;
                            }
                        }
                    }

                    if (!isAlreadyUsed && blockCollection != null)
                    {
                        foreach (BlockData block in blockCollection)
                        {
                            if (block.IsDraw3DModels)
                            {
                                for (int j = 0; j < block.BlockAppearance.ModelLocations.Count; j++)
                                {
                                    if (block.BlockAppearance.ModelLocations[j].GetIsMeshDataExists(mainData) && this[i].isMeshEmbedded == block.BlockAppearance.ModelLocations[j].isMeshEmbedded &&
                                        this[i].MeshID == block.BlockAppearance.ModelLocations[j].MeshID)
                                    {
                                        CityObjectMeshData cityObjectMeshData;
                                        if (block.BlockAppearance.ModelLocations[j].isMeshEmbedded)
                                        {
                                            cityObjectMeshData = mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(block.BlockAppearance.ModelLocations[j].MeshID);
                                        }
                                        else
                                        {
                                            cityObjectMeshData = mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(block.BlockAppearance.ModelLocations[j].MeshID);
                                        }
                                        if (this[i].Scale == cityObjectMeshData.Scale && this[i].BasePoint == cityObjectMeshData.BasePoint)
                                        {
                                            isAlreadyUsed = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // The break above leaves only the inner for loop, so this one leaves
                            // the block loop as well.
                            if (isAlreadyUsed)
                            {
                                break;
                            }
                        }
                    }

                    if (!isAlreadyUsed)
                    {
                        // The mesh's own data is cleared before it is dropped from the list.
                        this[i].ClearAll();
                        RemoveAt(i);

                        removedItem = true;
                        break;
                    }
                }
            } while (removedItem);
            // Fourth pass: removals may have shifted the indices stored in the second pass, so
            // every description's index is looked up again in the same source order.
            iCityItemDescription = 0;

            if (cityItemCollection != null)
            {
                for (int i = 0; i < cityItemCollection.Count; i++)
                {
                    if (cityItemCollection[i].GetIsMeshDataExists(mainData) && !cityItemCollection[i].isPredefinedShape)
                    {
                        // Matches on the embed flag and MeshID only, without a break, so the
                        // highest matching index is the one stored.
                        for (int j = 0; j < Count; j++)
                        {
                            if (this[j].isMeshEmbedded == cityItemCollection[i].isMeshEmbedded && this[j].MeshID == cityItemCollection[i].MeshID)
                            {
                                cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = j;
                            }
                        }
                    }
                    else
                    {
                        // Items without mesh data, or with a predefined shape, get -1 so Render
                        // skips them.
                        cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = -1;
                    }
                    iCityItemDescription++;
                }
            }

            if (generalObjectCollection != null)
            {
                for (int i = 0; i < generalObjectCollection.Count; i++)
                {
                    if (generalObjectCollection[i].GetIsMeshDataExists(mainData) && !generalObjectCollection[i].isAppearanceDefault)
                    {
                        for (int j = 0; j < Count; j++)
                        {
                            if (this[j].isMeshEmbedded == generalObjectCollection[i].isMeshEmbedded && this[j].MeshID == generalObjectCollection[i].MeshID)
                            {
                                cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = j;
                            }
                        }
                    }
                    // Default-appearance objects are matched by type and take the first match.
                    if (generalObjectCollection[i].isAppearanceDefault)
                    {
                        for (int j = 0; j < Count; j++)
                        {
                            if (this[j].GeneralObjectType == generalObjectCollection[i].Type)
                            {
                                cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = j;
                                break;
                            }
                        }
                    }
                    iCityItemDescription++;
                }
            }

            if (blockCollection != null)
            {
                foreach (BlockData block in blockCollection)
                {
                    if (block.IsDraw3DModels)
                    {
                        for (int i = 0; i < block.BlockAppearance.ModelLocations.Count; i++)
                        {
                            if (block.BlockAppearance.ModelLocations[i].GetIsMeshDataExists(mainData))
                            {
                                // Block lookups stop at the first mesh with the same embed flag
                                // and MeshID.
                                for (int j = 0; j < Count; j++)
                                {
                                    if (this[j].isMeshEmbedded == block.BlockAppearance.ModelLocations[i].isMeshEmbedded && this[j].MeshID == block.BlockAppearance.ModelLocations[i].MeshID)
                                    {
                                        cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = j;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Model locations without mesh data get -1, and the counter still
                                // advances below.
                                cityItemDescriptions[iCityItemDescription].iMeshObjectIndex = -1;
                            }
                            iCityItemDescription++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws each instance through its shared mesh. Because one mesh serves many instances, its
        /// yaw, materials, alpha and emission are set before every draw, and each instance
        /// overwrites the values left by the one before. Each instance is placed at drawPosition
        /// plus its own position.
        /// </summary>
        public void Render(Device device, Effect effect, Matrix viewMatrix, Vector3 drawPosition, bool isRenderLines)
        {
            foreach (var cityItemDescription in cityItemDescriptions)
            {
                int i = cityItemDescription.iMeshObjectIndex;
                // Skips -1, and any index left out of range after ClearAll.
                if (i >= 0 && i < Count)
                {
                    this[i].Yaw = cityItemDescription.orientation;
                    // Parameter colouring draws the mesh untextured in the instance's shading
                    // colour. Otherwise the mesh stays textured under a WhiteSmoke material.
                    if (isParameterColoured)
                    {
                        this[i].isTextured = false;
                        this[i].SetMaterials(cityItemDescription.color);
                    }
                    else
                    {
                        this[i].isTextured = true;
                        this[i].SetMaterials(Color.WhiteSmoke);
                    }

                    // Block model instances use the block alpha; city items and general objects
                    // share the city item alpha.
                    if (cityItemDescription.cityItemType == CityItemDescription.CityItemType.blockCityItem)
                    {
                        this[i].BaseAlpha = baseAlphaBlocks;
                    }
                    else
                    {
                        this[i].BaseAlpha = baseAlphaCityItems;
                    }

                    bool isSelected = cityItemDescription.isSelected;
                    bool isHidden = cityItemDescription.isHidden;

                    //Use emission colors to show highlights for selected items
                    this[i].isEmissive = isSelected;
                    // A hidden instance is still drawn, using the hidden alpha and a WhiteSmoke
                    // material that replaces any parameter colour. If the hidden alpha is 0, the
                    // instance is not drawn at all.
                    if (isHidden)
                    {
                        int hiddenAlpha = hiddenAlphaCityItems;
                        if (cityItemDescription.cityItemType == CityItemDescription.CityItemType.blockCityItem)
                        {
                            hiddenAlpha = hiddenAlphaBlocks;
                        }
                        if (hiddenAlpha > 0)
                        {
                            this[i].SetMaterials(Color.WhiteSmoke, hiddenAlpha);
                            this[i].Render(device, effect, viewMatrix, Vector3.Add(drawPosition, cityItemDescription.position), isRenderLines);
                        }
                    }
                    else
                    {
                        this[i].Render(device, effect, viewMatrix, Vector3.Add(drawPosition, cityItemDescription.position), isRenderLines);
                    }
                }
            }
        }

        /// <summary>
        /// Sets each instance's isHidden and isSelected from mainData, reading the selection from
        /// mainData.Selection. Call it after Update, because Update creates new descriptions with
        /// both flags false.
        /// </summary>
        public void HighlightSelected(MainDataStructure mainData, SelectionData selection)
        {
            // Collects the IDs of groups and phases that are switched off. An instance is hidden
            // when either its group or its phase is in these lists.
            List<long> hiddenGroups = new List<long>();
            for (int i = 0; i < mainData.Groups.Count; i++)
            {
                if(!mainData.Groups[i].isVisible)
                {
                    hiddenGroups.Add(mainData.Groups[i].ID);
                }
            }
            List<long> hiddenPhases = new List<long>();
            for (int i = 0; i < mainData.Phases.Count; i++)
            {
                if (!mainData.Phases[i].isVisible)
                {
                    hiddenPhases.Add(mainData.Phases[i].ID);
                }
            }


            foreach (var cityItemDescription in cityItemDescriptions)
            {
                cityItemDescription.isHidden = (hiddenGroups.Contains(cityItemDescription.groupID) || hiddenPhases.Contains(cityItemDescription.phaseID));
                cityItemDescription.isSelected = false;
                // Each kind is first looked up by ID in the matching collection of the selection.
                // If it is not selected there, the flag comes from the item's isHighlighted in the
                // main collection, so selected and highlighted instances are both drawn as
                // emissive.
                if (cityItemDescription.cityItemType == CityItemDescription.CityItemType.blockCityItem)
                {
                    //check if selected:
                    foreach (BlockData bD in mainData.Selection.BlockCollection)
                    {
                        if (bD.ID == cityItemDescription.id)
                        {
                            cityItemDescription.isSelected = true;
                            break;
                        }
                    }
                    if (!cityItemDescription.isSelected)
                    {
                        //check if highlighted:
                        foreach (BlockData bD in mainData.Blocks)
                        {
                            if (bD.ID == cityItemDescription.id)
                            {
                                // Only the first block with this ID is checked.
                                cityItemDescription.isSelected = bD.isHighlighted;
                                break;
                            }
                        }
                    }
                }
                else if (cityItemDescription.cityItemType == CityItemDescription.CityItemType.cityItem)
                {
                    //check if selected:
                    foreach (var ciD in mainData.Selection.CityItemCollection)
                    {
                        if (ciD.ID == cityItemDescription.id)
                        {
                            cityItemDescription.isSelected = true;
                            break;
                        }
                    }
                    if (!cityItemDescription.isSelected)
                    {
                        //check if highlighted:
                        foreach (var ciD in mainData.CityItems)
                        {
                            if (ciD.ID == cityItemDescription.id)
                            {
                                // Only the first city item with this ID is checked.
                                cityItemDescription.isSelected = ciD.isHighlighted;
                                break;
                            }
                        }
                    }
                }
                else if(cityItemDescription.cityItemType == CityItemDescription.CityItemType.generalObject)
                {
                    //check if selected:
                    foreach (GeneralObjectData goD in mainData.Selection.GeneralObjects)
                    {
                        if (goD.ID == cityItemDescription.id)
                        {
                            cityItemDescription.isSelected = true;
                            break;
                        }
                    }
                    if (!cityItemDescription.isSelected)
                    {
                        //check if highlighted:
                        foreach (GeneralObjectData goD in mainData.GeneralObjects)
                        {
                            if (goD.ID == cityItemDescription.id)
                            {
                                // Only the first general object with this ID is checked.
                                cityItemDescription.isSelected = goD.isHighlighted;
                                break;
                            }
                        }
                    }
                }
            }
        }

    }
}
