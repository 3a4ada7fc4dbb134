/*
 * Keeps a process-wide registry of custom-variable descriptions: fixed defaults plus user-defined
 * ones. It pushes changes to that registry into every CustomVariables collection reachable from a
 * MainDataStructure. CustomDataChange and ReplaceCustomVariableID walk the same set of holders in
 * the same way, so they must stay in step. MergeCustomData folds another file's user descriptions
 * into this one, then renumbers the variable IDs inside the incoming data. CopyCustomParameters
 * copies values between two collections, matching first by description ID and then by name. The
 * Instance singleton supplies the descriptions when none are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.RouteObjects;
namespace TorraVia.DataStructures.Custom
{
    public class CustomData
    {
        /// <summary>
        /// Backing field for Instance; null until first access.
        /// </summary>
        static CustomData instance;
        public CustomVariableDesciptionCollectionData DefaultCustomVariables; //Cannot be changed by user. Defines variables that application uses
        public CustomVariableDesciptionCollectionData UserCustomVariables; //Defines what the custom data user variables are

        /// <summary>
        /// Every holder is updated against UserCustomVariables only. For Building and
        /// PerimeterMixedUse blocks, each floor's mixedUseFloors are visited. For Mixed blocks,
        /// MixedUseFloorData is visited. Every block's FloorDataBlock is updated whatever its type.
        /// </summary>
        public void CustomDataChange(MainDataStructure mainData)
        {
            //Loop through all variables and update them
            foreach (BlockData b in mainData.Blocks)
            {
                b.FloorDataBlock.CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
                if (b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Building || b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.PerimeterMixedUse)
                {
                    foreach (FloorData fds in b.GetAllFloorsAndSubdivisions())
                    {
                        foreach (FloorData fd in fds.mixedUseFloors)
                        {
                            fd.CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
                        }
                    }
                }
                if (b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Mixed)
                {
                    for (int i = 0; i < b.MixedUseFloorData.Count; i++)
                    {
                        b.MixedUseFloorData[i].CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
                    }
                }
                
            }
            // NewBlocks get exactly the same treatment as Blocks.
            foreach (BlockData b in mainData.NewBlocks)
            {
                b.FloorDataBlock.CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
                if (b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Building || b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.PerimeterMixedUse)
                {
                    foreach (FloorData fds in b.GetAllFloorsAndSubdivisions())
                    {
                        foreach (FloorData fd in fds.mixedUseFloors)
                        {
                            fd.CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
                        }
                    }
                }
                if (b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Mixed)
                {
                    for (int i = 0; i < b.MixedUseFloorData.Count; i++)
                    {
                        b.MixedUseFloorData[i].CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
                    }
                }
            }
            // City items are updated without checking any block type.
            foreach (CityItemData ci in mainData.CityItems)
            {
                ci.CityItemBlockData.FloorDataBlock.CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
                for (var i = 0; i < ci.CityItemBlockData.MixedUseFloorData.Count; i++)
                {
                    ci.CityItemBlockData.MixedUseFloorData[i].CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
                }
            }
            foreach (RouteData r in mainData.Routes)
            {
                r.CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);

            }
            foreach (NodeData n in mainData.Nodes)
            {
                n.CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
            }
            foreach (GroupData g in mainData.Groups)
            {
                g.CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
            }
            foreach (PhaseData p in mainData.Phases)
            {
                p.CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
            }
            mainData.CustomVariables.UpdateWithCustomVariableDesciptionCollectionData(UserCustomVariables);
        }

        //Assumes that file has not been loaded into TorraVia yet! So merges all of the custom variables and their IDs first before merging the mainDataStructure
        public static void MergeCustomData(MainDataStructure CoreMainData, CustomData CoreCustomData, MainDataStructure AdditionalMainData, CustomData AdditionalCustomData)
        {
            List<long> CustomVariableIDsAdditional = new List<long>();
            List<long> CustomVariableIDsNew = new List<long>();
            // Matches by Name only, taking the first core description with that name. The
            // additional ID and the chosen ID are added at the same index of the two lists, which
            // the renumbering below relies on.
            for (int i = 0; i < AdditionalCustomData.UserCustomVariables.Count; i++)
            {
                CustomVariableIDsAdditional.Add(AdditionalCustomData.UserCustomVariables[i].ID);
                bool foundMatchingDescription = false;
                bool IsMatchingDataDescriptionSame = false;
                long ExistingCustomVariableID = -1;
                for (int j = 0; j < CoreCustomData.UserCustomVariables.Count; j++)
                {
                    if (CoreCustomData.UserCustomVariables[j].Name == AdditionalCustomData.UserCustomVariables[i].Name)
                    {
                        ExistingCustomVariableID = CoreCustomData.UserCustomVariables[j].ID;
                        IsMatchingDataDescriptionSame = isCustomVariableDescriptionSame(CoreCustomData.UserCustomVariables[j], AdditionalCustomData.UserCustomVariables[i]); 
                        foundMatchingDescription = true;
                        break;
                    }
                }
                // Keeps the incoming ID unless the core already uses it. This ID is used only when
                // a new description is added.
                long NewCustomVariableID = AdditionalCustomData.UserCustomVariables[i].ID;
                if (CoreCustomData.UserCustomVariables.CustomVariableDesciptionDataIDExists(NewCustomVariableID))
                {
                    NewCustomVariableID = CoreCustomData.UserCustomVariables.NewCustomVariableDesciptionDataID(AdditionalCustomData.UserCustomVariables);
                }
                // Same name and same type/choices reuses the core variable. Same name with a
                // different definition adds a copy under a new ID and a new name. No match adds a
                // copy under the chosen ID.
                if (foundMatchingDescription)
                {
                    if (IsMatchingDataDescriptionSame)
                    {
                        //Use existing custom variable
                        CustomVariableIDsNew.Add(ExistingCustomVariableID);
                    }
                    else
                    {
                        //Create a new custom variable description
                        CustomVariableDesciptionData cvd = new CustomVariableDesciptionData();
                        CustomVariableDesciptionData.Copy(AdditionalCustomData.UserCustomVariables[i], cvd);
                        cvd.ID = NewCustomVariableID;
                        cvd.Name = CoreCustomData.UserCustomVariables.GetNewCustomVariableName(cvd.Name);                        
                        CoreCustomData.UserCustomVariables.Add(cvd);                        
                        CustomVariableIDsNew.Add(NewCustomVariableID);
                    }
                }
                else
                {
                    //Create a new custom variable description
                    CustomVariableDesciptionData cvd = new CustomVariableDesciptionData();
                    CustomVariableDesciptionData.Copy(AdditionalCustomData.UserCustomVariables[i], cvd);
                    cvd.ID = NewCustomVariableID;                    
                    CoreCustomData.UserCustomVariables.Add(cvd);
                    CustomVariableIDsNew.Add(NewCustomVariableID);
                }
            }
            //Merge the MainDataStructure
            if (AdditionalMainData != null)
            {
                // Moves every ID to an unused temporary range first, so chained replacements
                // cannot merge. For example, additional [1,2] and new [2,3] done directly would
                // turn 1 into 2 and then both into 3. With a base of 4, 1 becomes 4, 2 becomes 5,
                // then 4 becomes 2 and 5 becomes 3. DefaultIfEmpty keeps Max from throwing on
                // empty lists.
                long tempIDBase = CustomVariableIDsAdditional.Concat(CustomVariableIDsNew).DefaultIfEmpty(0).Max() + 1;
                for (int i = 0; i < CustomVariableIDsAdditional.Count; i++)
                {
                    ReplaceCustomVariableID(CustomVariableIDsAdditional[i], tempIDBase + i, AdditionalMainData);
                }
                for (int i = 0; i < CustomVariableIDsAdditional.Count; i++)
                {
                    ReplaceCustomVariableID(tempIDBase + i, CustomVariableIDsNew[i], AdditionalMainData);
                }
            }

        }

        /// <summary>
        /// Must visit the same holders as CustomDataChange. A holder skipped here would keep its
        /// old IDs after a merge.
        /// </summary>
        static void ReplaceCustomVariableID(long OldID, long NewID, MainDataStructure mainData)
        {
            
            //Loop through all variables and update them
            foreach (BlockData b in mainData.Blocks)
            {
                b.FloorDataBlock.CustomVariables.ReplaceCustomVariableID(OldID, NewID);
                if (b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Building || b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.PerimeterMixedUse)
                {
                    foreach (FloorData fds in b.GetAllFloorsAndSubdivisions())
                    {
                        foreach (FloorData fd in fds.mixedUseFloors)
                        {
                            fd.CustomVariables.ReplaceCustomVariableID(OldID, NewID);
                        }
                    }
                }
                if (b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Mixed)
                {
                    for (int i = 0; i < b.MixedUseFloorData.Count; i++)
                    {
                        b.MixedUseFloorData[i].CustomVariables.ReplaceCustomVariableID(OldID, NewID);
                    }
                }

            }
            foreach (BlockData b in mainData.NewBlocks)
            {
                b.FloorDataBlock.CustomVariables.ReplaceCustomVariableID(OldID, NewID);
                if (b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Building || b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.PerimeterMixedUse)
                {
                    foreach (FloorData fds in b.GetAllFloorsAndSubdivisions())
                    {
                        foreach (FloorData fd in fds.mixedUseFloors)
                        {
                            fd.CustomVariables.ReplaceCustomVariableID(OldID, NewID);
                        }
                    }
                }
                if (b.Type == TorraVia.DataStructures.Blocks.BlockData.BlockTypes.Mixed)
                {
                    for (int i = 0; i < b.MixedUseFloorData.Count; i++)
                    {
                        b.MixedUseFloorData[i].CustomVariables.ReplaceCustomVariableID(OldID, NewID);
                    }
                }
            }
            foreach (CityItemData ci in mainData.CityItems)
            {
                ci.CityItemBlockData.FloorDataBlock.CustomVariables.ReplaceCustomVariableID(OldID, NewID);
                for (var i = 0; i < ci.CityItemBlockData.MixedUseFloorData.Count; i++)
                {
                    ci.CityItemBlockData.MixedUseFloorData[i].CustomVariables.ReplaceCustomVariableID(OldID, NewID);
                }
            }
            foreach (RouteData r in mainData.Routes)
            {
                r.CustomVariables.ReplaceCustomVariableID(OldID, NewID);

            }
            foreach (NodeData n in mainData.Nodes)
            {
                n.CustomVariables.ReplaceCustomVariableID(OldID, NewID);
            }
            foreach (GroupData g in mainData.Groups)
            {
                g.CustomVariables.ReplaceCustomVariableID(OldID, NewID);
            }
            foreach (PhaseData p in mainData.Phases)
            {
                p.CustomVariables.ReplaceCustomVariableID(OldID, NewID);
            }
            mainData.CustomVariables.ReplaceCustomVariableID(OldID, NewID);
        }
        //replicates the contents of one collection into another. Primarily used for defaults during new routes and also copy and paste of node, route, block, etc.
        public static void CopyCustomParameters(CustomVariableDataCollection fromCustomCollection, CustomVariableDataCollection toCustomCollection)
        {
            CopyCustomParameters(CustomData.Instance.UserCustomVariables, fromCustomCollection, toCustomCollection);
        }
        /// <summary>
        /// First brings the destination up to date with the descriptions, so it has an entry for
        /// each one. For each source value, the description is looked up by ID. The destination
        /// entry with that description ID gets the value, stored as bool, double or string
        /// according to the description's type. Values with no source description, or whose
        /// definitions differ, fall back to the first description whose name equals the value's
        /// statDescriptionName. Values that match neither way are skipped.
        /// </summary>
        public static void CopyCustomParameters(CustomVariableDesciptionCollectionData CustomVariableDescription, CustomVariableDataCollection fromCustomCollection, CustomVariableDataCollection toCustomCollection)
        {
            //Find Description being copied from
            //Find corresponding dataID on new city item
            //Find correct variable type and copy
            CustomVariableDesciptionData fromDescription = null;
            CustomVariableDesciptionData toDescription = null;
            //Check if customVariable exists on to, if not add (to be safe)
            toCustomCollection.UpdateWithCustomVariableDesciptionCollectionData(CustomVariableDescription);
            foreach (CustomVariableData d in fromCustomCollection)
            {
                //Check if same description definition exists in destination
                bool successfullyCopiedValue = false;
                fromDescription = CustomVariableDescription.GetCustomVariableDesciptionDataFromID(d.IDdescription);
                if (fromDescription != null)
                {
                    CustomVariableData toCustom = toCustomCollection.GetCustomVariableDataFromDescriptionID(fromDescription.ID);
                    if (toCustom != null)
                    {
                        toDescription = CustomVariableDescription.GetCustomVariableDesciptionDataFromID(toCustom.IDdescription);
                        if (toDescription != null)
                            toCustom.VariableDataType = toDescription.DataType;
                        // Returns false when toDescription is null, so the DataType reads below
                        // never see null.
                        if (isCustomVariableDescriptionSame(fromDescription, toDescription))
                        {                            
                            if (toDescription.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                            {
                                toCustom.Value = d.BoolValue;
                            }
                            else if (toDescription.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                            {
                                toCustom.Value = d.DoubleValue;
                            }
                            else
                            {
                                toCustom.Value = d.StringValue;
                            }
                            successfullyCopiedValue = true;
                        }
                    }
                }
                //Check if names are the same and types are the same if id not found
                if (!successfullyCopiedValue)
                {
                    // The fallback trusts the name alone and does not compare definitions, so the
                    // value is converted to the named description's type.
                    foreach (CustomVariableDesciptionData vdes in CustomVariableDescription)
                    {
                        if (vdes.Name == d.statDescriptionName)
                        {
                            CustomVariableData toCustom = toCustomCollection.GetCustomVariableDataFromDescriptionID(vdes.ID);
                            if (toCustom != null)
                            {
                                toCustom.VariableDataType = vdes.DataType;
                                if (vdes.DataType == CustomVariableDesciptionData.CustomDataTypes.Bool)
                                {
                                    toCustom.Value = d.BoolValue;
                                }
                                else if (vdes.DataType == CustomVariableDesciptionData.CustomDataTypes.Double)
                                {
                                    toCustom.Value = d.DoubleValue;
                                }
                                else
                                {
                                    toCustom.Value = d.StringValue;
                                }
                                successfullyCopiedValue = true;
                                break;
                            }

                        }
                    }
                }                
                
            }

        }

        /// <summary>
        /// Names are not compared. Two descriptions are the same when DataType matches, and for
        /// StringArray when the choices match in the same order: ["A","B"] and ["B","A"] differ. A
        /// null description or a null choice array counts as different.
        /// </summary>
        private static bool isCustomVariableDescriptionSame(CustomVariableDesciptionData Description1, CustomVariableDesciptionData Description2)
        {
            if (Description1 == null || Description2 == null)
            {
                return false;
            }
                
            bool sameDescription = false;
            if (Description1.DataType == Description2.DataType)
            {
                sameDescription = true;
                if (Description1.DataType == CustomVariableDesciptionData.CustomDataTypes.StringArray)
                {
                    if (Description1.StringArrayChoices == null || Description2.StringArrayChoices == null || Description1.StringArrayChoices.Length != Description2.StringArrayChoices.Length)
                    {
                        sameDescription = false;
                    }
                    else
                    {
                        for (int i = 0; i < Description1.StringArrayChoices.Length; i++)
                        {
                            if (Description1.StringArrayChoices[i] != Description2.StringArrayChoices[i])
                            {
                                sameDescription = false;
                                break;
                            }
                        }
                    }

                }
            }
            return sameDescription;
        }

        /// <summary>
        /// Created on first access and then shared by every caller, including the
        /// three-argument-free CopyCustomParameters overload.
        /// </summary>
        public static CustomData Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CustomData();
                }
                return instance;
            }
        }

        /// <summary>
        /// Adds two defaults to DefaultCustomVariables. Each default's choices are cloned, so
        /// editing StringArrayChoices leaves DefaultArrayChoices as it was.
        /// </summary>
        public CustomData()
        {
            DefaultCustomVariables = new CustomVariableDesciptionCollectionData();
            UserCustomVariables = new CustomVariableDesciptionCollectionData();
            CustomVariableDesciptionData c = new CustomVariableDesciptionData();
            c.Name = "Environmental Rating";
            c.DataType = CustomVariableDesciptionData.CustomDataTypes.StringArray;
            c.customVariableScopeData.IsAppliesToRoutes = false;
            string[] str = new string[26] { "" , "CSH Level 1", "CSH Level 2", "CSH Level 3", "CSH Level 4", "CSH Level 5", "CSH Level 6", "BREEAM Unclassified", "BREEAM Pass", "BREEAM Good", "BREEAM Very Good", "BREEAM Excellent", "BREEAM Outstanding", "Home Quality Mark 1 star", "Home Quality Mark 1.5 stars", "Home Quality Mark 2 stars", "Home Quality Mark 2.5 stars", "Home Quality Mark 3 stars", "Home Quality Mark 3.5 stars", "Home Quality Mark 4 stars", "Home Quality Mark 4.5 stars", "Home Quality Mark 5 stars", "CEEQUAL Pass", "CEEQUAL Good", "CEEQUAL Very Good", "CEEQUAL Excellent"  };
            c.DefaultArrayChoices = str;
            c.StringArrayChoices = (string[])str.Clone();
            DefaultCustomVariables.Add(c);

            //Create Default Ownership
            c = new CustomVariableDesciptionData();
            c.Name = "Ownership";
            c.customVariableScopeData.IsAppliesToRoutes = false;
            str = new string[5] { "","Market Housing", "Social Rented", "Intermediate", "Key Worker" };
            c.DefaultArrayChoices = str;
            c.StringArrayChoices = (string[])str.Clone();
            DefaultCustomVariables.Add(c);
        }
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("CustomData");
            DefaultCustomVariables.Save(writer, "DefaultCustomVariables");
            UserCustomVariables.Save(writer, "UserCustomVariables");
            writer.WriteEndElement();
        }
        /// <summary>
        /// Delegates to the collection copy for both lists. The target's collection objects are
        /// filled rather than replaced.
        /// </summary>
        public static void Copy(CustomData fromCustomData, CustomData toCustomData)
        {
            CustomVariableDesciptionCollectionData.Copy(fromCustomData.DefaultCustomVariables, toCustomData.DefaultCustomVariables);
            
            CustomVariableDesciptionCollectionData.Copy(fromCustomData.UserCustomVariables, toCustomData.UserCustomVariables);
        }
        /// <summary>
        /// The reader must be on the CustomData element, because ReadSubtree needs an element. The
        /// subtree limits the loop to that element's contents, so the outer reader is not read past
        /// it. Unknown child elements are ignored.
        /// </summary>
        public void Load (XmlReader reader)
        {
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "DefaultCustomVariables":
                            {
                                DefaultCustomVariables.Load(reader);
                                break;
                            }
                        case "UserCustomVariables":
                            {
                                UserCustomVariables.Load(reader);
                                break;
                            }
                    }
                }
            }
        }
    }
}
