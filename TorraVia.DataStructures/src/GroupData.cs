/*
 * Holds one group's display flags, colour, notes, movement, appraisal items and custom variables,
 * and supports copying, ID remapping, cost totals and XML persistence. The constructor creates
 * every child object, which lets Copy, Save, Load and SetCostsValues use them without null checks.
 * SetCostsValues totals the floor area and unit counts of the blocks and routes tagged with this
 * group's ID and writes a signed total into each cost/value item. Save writes scalar fields as
 * attributes and the child collections as elements. Load reads those attributes with fallbacks
 * where values are missing, then reads the child elements from its subtree.
 */
using System;
using System.Xml;
using TorraVia.Utils;

namespace TorraVia.DataStructures
{
    public class GroupData
    {
        #region Public Properties
        public bool isVisible = true;
        public System.Drawing.Color ColorGroup = System.Drawing.Color.Green;
        public string Name;
        /// <summary>
        /// Nodes, routes, blocks and other items in MainDataStructure link to a group by matching
        /// their GroupID to this value.
        /// </summary>
        public long ID;
        public string Notes;
        public bool isExpanded;
        public MovementData Movement;

        public Appraisal.CostValueItemCollectionData CostsValues;
        public Appraisal.CostValueItemCollectionData DefaultCostsValues;
        public StatsData Stats;

        /// <summary>
        /// Of these flags, Save writes only the four liveability flags and the two advisor flags.
        /// The activity, timing, environment and select flags, like isExpanded, are not saved, so
        /// after Load they hold their initial values.
        /// </summary>
        public bool isActivityShown = true;
        public bool isActivityShown2 = true;
        public bool isTimingShown = true;
        public bool isTimingShown2 = true;
        public bool isEnvironmentShown = true;
        public bool isSelectChecked = true;
        public bool isLiveabilityLivingSpaceShown = true;
        public bool isLiveabilityServicesShown = true;
        public bool isLiveabilityEntrancesShown = true;
        public bool isLiveabilityDiversityShown = true;
        public bool isAdvisorShown = true;
        public bool isExpandedAdvisor = true;

        public Custom.CustomVariableDataCollection CustomVariables;
        #endregion

        #region Public Static Fields
        /// <summary>
        /// GroupCollectionData.Reset uses this to build the names of the default groups.
        /// </summary>
        public static string NAME_OF_ITEM_SINGULAR = "Group";
        public static string NAME_OF_ITEM_PLURAL = "Groups";
        #endregion

        #region Constructors
        public GroupData()
            : base()
        {
            Movement = new MovementData();
            CostsValues = new Appraisal.CostValueItemCollectionData();
            DefaultCostsValues = new Appraisal.CostValueItemCollectionData();
            Stats = new StatsData();
            CustomVariables = new Custom.CustomVariableDataCollection();
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Copies the ID as well, so toGroup takes on fromGroup's identity. Movement, the two cost
        /// collections and the custom variables are copied into toGroup's existing objects, so
        /// those objects must exist, as the constructor ensures. Stats is not copied.
        /// </summary>
        public static void Copy(GroupData fromGroup, GroupData toGroup)
        {
            toGroup.Name = fromGroup.Name;
            toGroup.ID = fromGroup.ID;
            toGroup.isVisible = fromGroup.isVisible;
            toGroup.ColorGroup = fromGroup.ColorGroup;
            toGroup.Notes = fromGroup.Notes;

            toGroup.isExpanded = fromGroup.isExpanded;
            toGroup.isActivityShown = fromGroup.isActivityShown;
            toGroup.isActivityShown2 = fromGroup.isActivityShown2;
            toGroup.isTimingShown = fromGroup.isTimingShown;
            toGroup.isTimingShown2 = fromGroup.isTimingShown2;
            toGroup.isEnvironmentShown = fromGroup.isEnvironmentShown;
            toGroup.isSelectChecked = fromGroup.isSelectChecked;

            toGroup.isExpandedAdvisor = fromGroup.isExpandedAdvisor;
            toGroup.isLiveabilityLivingSpaceShown = fromGroup.isLiveabilityLivingSpaceShown;
            toGroup.isLiveabilityServicesShown = fromGroup.isLiveabilityServicesShown;
            toGroup.isLiveabilityEntrancesShown = fromGroup.isLiveabilityEntrancesShown;
            toGroup.isLiveabilityDiversityShown = fromGroup.isLiveabilityDiversityShown;
            toGroup.isAdvisorShown = fromGroup.isAdvisorShown;

            MovementData.Copy(fromGroup.Movement, toGroup.Movement);

            Appraisal.CostValueItemCollectionData.Copy(fromGroup.CostsValues, toGroup.CostsValues);
            Appraisal.CostValueItemCollectionData.Copy(fromGroup.DefaultCostsValues, toGroup.DefaultCostsValues);

            Custom.CustomVariableDataCollection.Copy(fromGroup.CustomVariables, toGroup.CustomVariables);
        }

        /// <summary>
        /// Retags every item in Nodes, Routes, Blocks, NewNodes, NewRoutes, NewBlocks, Trees and
        /// CityItems from OldID to NewID. Items that already carry NewID then share the group with
        /// the moved items. The group's own ID field is not changed here.
        /// </summary>
        public static void ChangeGroupIDinMainData(MainDataStructure mainData, long OldID, long NewID)
        {
            for (int i = 0; i < mainData.Nodes.Count; i++)
            {
                if (mainData.Nodes[i].GroupID == OldID)
                    mainData.Nodes[i].GroupID = NewID;
            }
            for (int i = 0; i < mainData.Routes.Count; i++)
            {
                if (mainData.Routes[i].GroupID == OldID)
                    mainData.Routes[i].GroupID = NewID;
            }
            for (int i = 0; i < mainData.Blocks.Count; i++)
            {
                if (mainData.Blocks[i].GroupID == OldID)
                    mainData.Blocks[i].GroupID = NewID;
            }

            for (int i = 0; i < mainData.NewNodes.Count; i++)
            {
                if (mainData.NewNodes[i].GroupID == OldID)
                    mainData.NewNodes[i].GroupID = NewID;
            }
            for (int i = 0; i < mainData.NewRoutes.Count; i++)
            {
                if (mainData.NewRoutes[i].GroupID == OldID)
                    mainData.NewRoutes[i].GroupID = NewID;
            }
            for (int i = 0; i < mainData.NewBlocks.Count; i++)
            {
                if (mainData.NewBlocks[i].GroupID == OldID)
                    mainData.NewBlocks[i].GroupID = NewID;
            }

            for (int i = 0; i < mainData.Trees.Count; i++)
            {
                if (mainData.Trees[i].GroupID == OldID)
                    mainData.Trees[i].GroupID = NewID;
            }
            for (int i = 0; i < mainData.CityItems.Count; i++)
            {
                if (mainData.CityItems[i].GroupID == OldID)
                    mainData.CityItems[i].GroupID = NewID;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Example: two blocks in this group have a GFA of 500 and 300, and one route has an area
        /// of 200, so Area is 1000. A Cost item charged Per GFA at a ValuePer of 2 then stores
        /// -2000, and the same item of a non-Cost type would store +2000.
        /// </summary>
        public void SetCostsValues(MainDataStructure mainData)
        {
            double Area = 0;
            double Units = 0;
            double Total, FixedValue, Quantity;

            for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
            {
                if (mainData.Blocks[i].GroupID == this.ID)
                {
                    // Only the return values are summed; the Quantity the method outputs is
                    // overwritten for each item below.
                    Area += mainData.Blocks[i].GetGFA(out Quantity);
                    Units += mainData.Blocks[i].GetNumberOfUnits(out Quantity);
                }
            }
            for (int i = 0; i <= mainData.Routes.Count - 1; i++)
            {
                if (mainData.Routes[i].GroupID == this.ID)
                {
                    Area += mainData.Routes[i].AreaTotal;
                }
            }

            for (int i = 0; i <= this.CostsValues.Count - 1; i++)
            {
                Quantity = Total = 0;
                // FixedValue acts only as a sign: -1 for costs and +1 for everything else.
                FixedValue = 1;

                if (this.CostsValues[i].Type == Appraisal.CostValueItemData.ItemTypes.Cost)
                    FixedValue = -1;

                if (this.CostsValues[i].ValueType == Appraisal.CostValueItemData.ItemValueTypes.Fixed)
                    Total = this.CostsValues[i].ValueFixed;
                else if (this.CostsValues[i].ValueType == Appraisal.CostValueItemData.ItemValueTypes.Per)
                {
                    // A Per item whose PerType is neither GFA nor Unit keeps a Quantity of 0 and
                    // so totals 0. A ValueType that is neither Fixed nor Per also leaves its Total
                    // at 0.
                    if (this.CostsValues[i].ValuePerType == Appraisal.CostValueItemData.PerTypes.GFA)
                        Quantity = Area;

                    if (this.CostsValues[i].ValuePerType == Appraisal.CostValueItemData.PerTypes.Unit)
                        Quantity = Units;

                    Total = this.CostsValues[i].ValuePer * Quantity;
                }

                Total = Total * FixedValue;
                this.CostsValues[i].statsTotalValue = Total;
            }

        }
        #endregion

        #region File Load/Save Methods
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("GroupData");
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("ID", this.ID.ToString());
            writer.WriteAttributeString("isVisible", this.isVisible.ToString());
            // The colour is stored as one ARGB integer, alpha included, and Load turns it back
            // with FromArgb.
            writer.WriteAttributeString("ColorGroup", this.ColorGroup.ToArgb().ToString());
            writer.WriteAttributeString("Notes", this.Notes);

            writer.WriteAttributeString("isLiveabilityLivingSpaceShown", this.isLiveabilityLivingSpaceShown.ToString());
            writer.WriteAttributeString("isLiveabilityServicesShown", this.isLiveabilityServicesShown.ToString());
            writer.WriteAttributeString("isLiveabilityEntrancesShown", this.isLiveabilityEntrancesShown.ToString());
            writer.WriteAttributeString("isLiveabilityDiversityShown", this.isLiveabilityDiversityShown.ToString());
            writer.WriteAttributeString("isAdvisorShown", this.isAdvisorShown.ToString());
            writer.WriteAttributeString("isExpandedAdvisor", this.isExpandedAdvisor.ToString());

            this.Movement.Save(writer);
            this.CostsValues.Save(writer);
            // Saving under the element name DefaultCostsValues keeps this collection apart from
            // CostsValues, which Load matches by the name CostValueItemCollectionData.
            this.DefaultCostsValues.Save(writer, "DefaultCostsValues");

            this.CustomVariables.Save(writer);

            writer.WriteEndElement();
        }

        public void Load(XmlReader reader)
        {
            // A missing Name attribute becomes an empty string.
            this.Name = reader["Name"];
            if (this.Name == null)
                this.Name = "";

            // There is no fallback here: if the ID attribute is missing or not numeric,
            // Int64.Parse throws and the whole load fails.
            this.ID = Int64.Parse(reader["ID"]);

            try
            {
                // If the attribute is missing, Boolean.Parse(null) throws, and the catch sets the
                // flag back to true.
                this.isVisible = System.Boolean.Parse(reader["isVisible"]);
            }
            catch
            {
                this.isVisible = true;                
            }

            try
            {
                this.ColorGroup = System.Drawing.Color.FromArgb(Int32.Parse(reader["ColorGroup"]));
            }
            catch
            {
                // A missing or unreadable colour is replaced by a random one.
                this.ColorGroup = Colours.GetRandomColor();
            }

            // All four flags share one try. If one of them fails, the flags parsed before it keep
            // their new values and the rest keep whatever they held already.
            try
            {
                this.isLiveabilityLivingSpaceShown = System.Boolean.Parse(reader["isLiveabilityLivingSpaceShown"]);
                this.isLiveabilityServicesShown = System.Boolean.Parse(reader["isLiveabilityServicesShown"]);
                this.isLiveabilityEntrancesShown = System.Boolean.Parse(reader["isLiveabilityEntrancesShown"]);
                this.isLiveabilityDiversityShown = System.Boolean.Parse(reader["isLiveabilityDiversityShown"]);
            }
            catch
            {
                //use the default settings if not loaded
            }
            try
            {
                this.isAdvisorShown = System.Boolean.Parse(reader["isAdvisorShown"]);
                this.isExpandedAdvisor = System.Boolean.Parse(reader["isExpandedAdvisor"]);
            }
            catch
            {

            }
            this.Notes = reader["Notes"];
            // Movement reads from the reader while it is still positioned on the GroupData
            // element, before the switch to the subtree below.
            this.Movement.Load(reader);
            if (this.Notes == null)
                this.Notes = "";

            // The first Read lands on the GroupData element itself, which no case matches.
            // Elements with any other name are skipped.
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case ("CostValueItemCollectionData"):
                            this.CostsValues.Load(reader);
                            break;
                        case ("DefaultCostsValues"):
                            this.DefaultCostsValues.Load(reader);
                            break;
                        case ("CustomVariableDataCollection"):
                            this.CustomVariables.Load(reader);
                            break;

                    }
                }
            }
        }
        #endregion
    }
}
