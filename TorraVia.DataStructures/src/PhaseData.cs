/*
 * PhaseData holds one phase: its ID, name, colour, date range and notes, a set of UI visibility
 * flags, and nested movement, cost/value, default cost/value, stats and custom-variable objects
 * that the constructor always creates. PhaseCollectionData is a typed list of phases that hands
 * out unused IDs, finds phases by ID, name or index, and saves or loads the whole set as one
 * PhaseCollectionData XML element holding a PhaseData element per phase. Each phase's Save writes
 * its scalar values as attributes and then its nested objects as child content. Load must read
 * those attributes while the reader is still on the PhaseData element, before ReadSubtree moves it
 * into the children. ChangePhaseIDinMainData rewrites the phase reference on every item in the
 * main data's eight item lists.
 */
using TorraVia.Utils;
using TorraVia.DataStructures.Appraisal;
using TorraVia.DataStructures.Custom;
using System;
using System.Collections;
using System.Drawing;
using System.Xml;


namespace TorraVia.DataStructures
{
    public class PhaseData
    {
        public static string NAME_OF_ITEM_SINGULAR = "Phase";
        public static string NAME_OF_ITEM_PLURAL = "Phases";

        public long ID;
        public string Name;

        public bool isVisible = true;
        public bool isExpanded = false;
        public MovementData Movement;
        public CostValueItemCollectionData CostsValues;
        public CostValueItemCollectionData DefaultCostsValues;
        public StatsData Stats;
        public CustomVariableDataCollection CustomVariables;

        public Color ColorPhase = Color.Blue;
        public DateTime StartDate = DateTime.MinValue;
        public DateTime EndDate = DateTime.MaxValue;
        public string Notes;

        //UI stuff that might not get saved
        public bool isActivityShown = true;
        public bool isActivityShown2 = true;
        public bool isTimingShown = true;
        public bool isTimingShown2 = true;
        public bool isEnvironmentShown = true;
        public bool isSelectChecked = true;

        // UI - Liveability
        public bool isLiveabilityLivingSpaceShown = true;
        public bool isLiveabilityServicesShown = true;
        public bool isLiveabilityEntrancesShown = true;
        public bool isLiveabilityDiversityShown = true;

        // UI - Advisor
        public bool isAdvisorShown = true;
        public bool isExpandedAdvisor = true;

        /// <summary>
        /// All nested objects are built here, so Copy, Save and Load can use them without null
        /// checks.
        /// </summary>
        public PhaseData()
        {
            Movement = new MovementData();
            CostsValues = new CostValueItemCollectionData();
            DefaultCostsValues = new CostValueItemCollectionData();
            Stats = new StatsData();
            CustomVariables = new CustomVariableDataCollection();
        }

        /// <summary>
        /// Scalar fields are assigned directly. The nested collections are filled through their own
        /// Copy methods into the target's existing instances, so the target keeps its own object
        /// references. Both arguments must be non-null.
        /// </summary>
        public static void Copy(PhaseData fromPhaseData, PhaseData toPhaseData)
        {
            toPhaseData.ID = fromPhaseData.ID;
            toPhaseData.Name = fromPhaseData.Name;
            toPhaseData.isVisible = fromPhaseData.isVisible;
            toPhaseData.ColorPhase = fromPhaseData.ColorPhase;
            toPhaseData.StartDate = fromPhaseData.StartDate;
            toPhaseData.EndDate = fromPhaseData.EndDate;
            toPhaseData.Notes = fromPhaseData.Notes;
            toPhaseData.isExpanded = fromPhaseData.isExpanded;
            toPhaseData.isActivityShown = fromPhaseData.isActivityShown;
            toPhaseData.isActivityShown2 = fromPhaseData.isActivityShown2;
            toPhaseData.isTimingShown = fromPhaseData.isTimingShown;
            toPhaseData.isTimingShown2 = fromPhaseData.isTimingShown2;
            toPhaseData.isEnvironmentShown = fromPhaseData.isEnvironmentShown;
            toPhaseData.isSelectChecked = fromPhaseData.isSelectChecked;
            toPhaseData.isLiveabilityLivingSpaceShown = fromPhaseData.isLiveabilityLivingSpaceShown;
            toPhaseData.isLiveabilityServicesShown = fromPhaseData.isLiveabilityServicesShown;
            toPhaseData.isLiveabilityEntrancesShown = fromPhaseData.isLiveabilityEntrancesShown;
            toPhaseData.isLiveabilityDiversityShown = fromPhaseData.isLiveabilityDiversityShown;

            MovementData.Copy(fromPhaseData.Movement, toPhaseData.Movement);
            CostValueItemCollectionData.Copy(fromPhaseData.CostsValues, toPhaseData.CostsValues);
            CostValueItemCollectionData.Copy(fromPhaseData.DefaultCostsValues, toPhaseData.DefaultCostsValues);
            CustomVariableDataCollection.Copy(fromPhaseData.CustomVariables, toPhaseData.CustomVariables);
        }

        /// <summary>
        /// Only items whose PhaseID equals OldID are changed; the phase's own ID field is not
        /// touched here. If NewID already belongs to another phase, the moved items merge with that
        /// phase's items. For example, moving phase 5 to 7 while 7 exists means a later change away
        /// from 7 moves both groups.
        /// </summary>
        public static void ChangePhaseIDinMainData(MainDataStructure mainData, long OldID, long NewID)
        {
            for(int i=0;i<= mainData.Nodes.Count-1;i++)
            {
                if (mainData.Nodes[i].PhaseID == OldID)
                {
                    mainData.Nodes[i].PhaseID = NewID;
                }
                
            }
            for (int i = 0; i <= mainData.Routes.Count - 1; i++)
            {
                if (mainData.Routes[i].PhaseID == OldID)
                {
                    mainData.Routes[i].PhaseID = NewID;
                }

            }
            for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
            {
                if (mainData.Blocks[i].PhaseID == OldID)
                {
                    mainData.Blocks[i].PhaseID = NewID;
                }

            }
            for (int i = 0; i <= mainData.NewNodes.Count - 1; i++)
            {
                if (mainData.NewNodes[i].PhaseID == OldID)
                {
                    mainData.NewNodes[i].PhaseID = NewID;
                }

            }
            for (int i = 0; i <= mainData.NewRoutes.Count - 1; i++)
            {
                if (mainData.NewRoutes[i].PhaseID == OldID)
                {
                    mainData.NewRoutes[i].PhaseID = NewID;
                }

            }
            for (int i = 0; i <= mainData.NewBlocks.Count - 1; i++)
            {
                if (mainData.NewBlocks[i].PhaseID == OldID)
                {
                    mainData.NewBlocks[i].PhaseID = NewID;
                }

            }
            for (int i = 0; i <= mainData.Trees.Count - 1; i++)
            {
                if (mainData.Trees[i].PhaseID == OldID)
                {
                    mainData.Trees[i].PhaseID = NewID;
                }

            }
            for (int i = 0; i <= mainData.CityItems.Count - 1; i++)
            {
                if (mainData.CityItems[i].PhaseID == OldID)
                {
                    mainData.CityItems[i].PhaseID = NewID;
                }

            }
        }


        /// <summary>
        /// Booleans are written as "True"/"False", and the dates use DateTime.ToString with the
        /// current culture. Load parses these with the matching Parse calls.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("PhaseData");

            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("isVisible", isVisible.ToString());
            writer.WriteAttributeString("StartDate", StartDate.ToString());
            writer.WriteAttributeString("EndDate", EndDate.ToString());
            // The colour is stored as one signed ARGB integer so that Color.FromArgb in Load can
            // rebuild it exactly, alpha included.
            writer.WriteAttributeString("ColorPhase", ColorPhase.ToArgb().ToString());
            writer.WriteAttributeString("Notes", Notes);

            // Liveability
            writer.WriteAttributeString("isLiveabilityLivingSpaceShown", isLiveabilityLivingSpaceShown.ToString());
            writer.WriteAttributeString("isLiveabilityServicesShown", isLiveabilityServicesShown.ToString());
            writer.WriteAttributeString("isLiveabilityEntrancesShown", isLiveabilityEntrancesShown.ToString());
            writer.WriteAttributeString("isLiveabilityDiversityShown", isLiveabilityDiversityShown.ToString());

            // Advisor
            writer.WriteAttributeString("isAdvisorShown", isAdvisorShown.ToString());
            writer.WriteAttributeString("isExpandedAdvisor", isExpandedAdvisor.ToString());

            // The order of the nested saves does not matter to Load, which matches child elements
            // by name.
            Movement.Save(writer);
            CostsValues.Save(writer);
            // The element name is passed explicitly so that Load can tell this collection apart
            // from CostsValues, which uses its default element name.
            DefaultCostsValues.Save(writer, "DefaultCostsValues");

            CustomVariables.Save(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// The reader must be positioned on a PhaseData element, because the attribute lookups read
        /// from the current node.
        /// </summary>
        public void Load(XmlReader reader)
        {
            Name = reader["Name"];
            if (Name == null)
            {
                Name = "";
            }


            // ID is the only attribute without a fallback: if it is missing or not numeric,
            // Int64.Parse throws and the whole load stops.
            ID = Int64.Parse(reader["ID"]);

            // A missing or invalid value makes the phase visible, which matches the field default.
            try
            {
                isVisible = Boolean.Parse(reader["isVisible"]);
            }
            catch
            {
                isVisible = true;
            }

            try
            {
                // DateTime.Parse uses the current culture, so a file saved under a culture with a
                // different date format can fail here and fall back to the open-ended default.
                StartDate = DateTime.Parse(reader["StartDate"]);
            }
            catch
            {
                StartDate = DateTime.MinValue;
            }

            try
            {
                EndDate = DateTime.Parse(reader["EndDate"]);
            }
            catch
            {
                EndDate = DateTime.MaxValue;
            }

            try
            {
                // If the attribute is missing or unreadable, a random colour is assigned, so the
                // same file can load with different colours each time.
                ColorPhase = System.Drawing.Color.FromArgb(Int32.Parse(reader["ColorPhase"]));
            }
            catch
            {
                ColorPhase = Colours.GetRandomColor();
            }

            Notes = reader["Notes"];

            if (Notes == null)
            {
                Notes = "";
            }

            // The four flags share one try block. If the first attribute is missing, Parse throws
            // and the later three are skipped even if present, so all four keep their current
            // values, which are true on a new object.
            try
            {
                isLiveabilityLivingSpaceShown = Boolean.Parse(reader["isLiveabilityLivingSpaceShown"]);
                isLiveabilityServicesShown = Boolean.Parse(reader["isLiveabilityServicesShown"]);
                isLiveabilityEntrancesShown = Boolean.Parse(reader["isLiveabilityEntrancesShown"]);
                isLiveabilityDiversityShown = Boolean.Parse(reader["isLiveabilityDiversityShown"]);
            }
            catch
            {
                // new variables (for backwards compatibility) - don't need default values
            }


            try
            {
                isAdvisorShown = Boolean.Parse(reader["isAdvisorShown"]);
                isExpandedAdvisor = Boolean.Parse(reader["isExpandedAdvisor"]);
            }
            catch
            {
                // new variables (for backwards compatibility) - don't need default values
            }

            // This call receives the reader while it is still on the PhaseData element, before the
            // subtree reader is created.
            Movement.Load(reader);

            // The local reader is swapped for one scoped to this element, so the loop below ends
            // at the element's closing tag and does not run into later sibling phases.
            reader = reader.ReadSubtree();

            // Elements are matched by name at any depth inside this phase, not only as direct
            // children. The first Read lands on the PhaseData element itself, which matches no
            // case.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "CostValueItemCollectionData":
                            CostsValues.Load(reader);
                            break;

                        case "DefaultCostsValues":
                            DefaultCostsValues.Load(reader);
                            break;

                        case "CustomVariableDataCollection":
                            CustomVariables.Load(reader);
                            break;
                    }
                }
            }
        }
    }







    /// <summary>
    /// Phases are stored in the CollectionBase list in insertion order, and the index order is the
    /// order Save writes them.
    /// </summary>
    public class PhaseCollectionData : CollectionBase
    {
        int MaxPhaseIndex = 1;
        /// <summary>
        /// IDs handed out by NewPhaseID begin just above this value, so the first one is 800000001
        /// unless that ID is already taken.
        /// </summary>
        long maxPhaseID = 800000000;

        /// <summary>
        /// A new collection is never empty; Reset always adds a default first phase.
        /// </summary>
        public PhaseCollectionData()
        {
            Reset();
        }

        public PhaseData this[int i]
        {
            get
            {
                return (PhaseData)List[i];
            }
            set
            {
                List[i] = value;
            }
        }

        /// <summary>
        /// The collection is cleared, and one phase named "Phase 1" is added with the index-0
        /// default colour. That phase keeps ID 0, because Add(string) does not assign an ID.
        /// </summary>
        public void Reset()
        {
            Clear();
            MaxPhaseIndex = 2;

            Add("Phase 1");
            this[0].ColorPhase = GetDefaultColor(0);
        }

        /// <summary>
        /// The phase is added as given, with no check for a duplicate ID or null. Its existing ID
        /// is returned.
        /// </summary>
        public long Add(PhaseData aPhaseData)
        {
            List.Add(aPhaseData);
            return aPhaseData.ID;
        }

        /// <summary>
        /// The new phase's ID stays at the long default of 0, so the returned value is 0. Callers
        /// that need a unique ID must assign one from NewPhaseID.
        /// </summary>
        public long Add(string Name)
        {
            PhaseData aPhaseData = new PhaseData();
            aPhaseData.Name = Name;

            MaxPhaseIndex++;

            return Add(aPhaseData);
        }

        /// <summary>
        /// Phases are compared by reference, and only the first match is removed. If none matches,
        /// nothing changes.
        /// </summary>
        public void RemovePhase(PhaseData aPhaseData)
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                if (aPhaseData == this[i])
                {
                    RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Only the first phase with this ID is removed, so any later duplicates stay.
        /// </summary>
        public void RemovePhase(long ID)
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                if (ID == this[i].ID)
                {
                    RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// This is a linear scan used by NewPhaseID. The cost grows with the number of phases.
        /// </summary>
        public bool PhaseIDExists(long ID)
        {
            foreach (PhaseData aPhaseData in this)
            {
                if (ID == aPhaseData.ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The counter is advanced before each check and stays advanced, so IDs are never handed
        /// out twice by one collection, even after removals. For example, with 800000001 in use and
        /// the counter at 800000000, the loop tries 800000001, then returns 800000002.
        /// </summary>
        public long NewPhaseID()
        {
            do
            {
                maxPhaseID += 1;
            }
            while (PhaseIDExists(maxPhaseID));

            return maxPhaseID;
        }


        /// <summary>
        /// This returns the first phase with the ID, or null when none matches.
        /// </summary>
        public PhaseData GetPhaseFromID(long ID)
        {
            foreach (PhaseData aPhaseData in this)
            {
                if (ID == aPhaseData.ID)
                {
                    return aPhaseData;
                }
            }
            return null;
        }

        /// <summary>
        /// Names are compared with ordinal, case-sensitive equality, and the first match wins. A
        /// null name matches a phase whose Name is null.
        /// </summary>
        public PhaseData GetPhaseFromName(string Name)
        {
            foreach (PhaseData aPhaseData in this)
            {
                if (Name == aPhaseData.Name)
                {
                    return aPhaseData;
                }
            }
            return null;
        }

        /// <summary>
        /// This returns -1 when no phase has the ID, so callers must check before indexing.
        /// </summary>
        public int GetIndexFromID(long ID)
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                if (this[i].ID == ID)
                {
                    return i;
                }
            }
            return -1;
        }


        /// <summary>
        /// Indices 0 to 4 give fixed colours. Any other index, negatives included, gives a new
        /// random colour on every call.
        /// </summary>
        public static Color GetDefaultColor(int PhaseIndex)
        {
            switch (PhaseIndex)
            {
                case 0: return Color.WhiteSmoke;
                case 1: return Color.FromArgb(120, 199, 199);
                case 2: return Color.FromArgb(120, 140, 199);
                case 3: return Color.FromArgb(180, 120, 199);
                case 4: return Color.FromArgb(199, 120, 122);
                default:
                    return Colours.GetRandomColor();
            }
        }

        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("PhaseCollectionData");

            foreach (PhaseData aPhaseData in this)
            {
                aPhaseData.Save(writer);
            }


            writer.WriteEndElement();
        }

        /// <summary>
        /// The list is cleared first, so a file with no PhaseData elements leaves the collection
        /// empty instead of holding the Reset default. The ID counter is not changed here, and
        /// NewPhaseID still skips loaded IDs because it checks each candidate.
        /// </summary>
        public void Load(XmlReader reader)
        {
            Clear();

            // The subtree reader limits the loop to this collection's element. Each PhaseData.Load
            // reads its own nested subtree, after which this loop carries on with the next
            // element.
            reader = reader.ReadSubtree();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "PhaseData":
                            PhaseData aPhaseData = new PhaseData();
                            aPhaseData.Load(reader);
                            Add(aPhaseData);
                            break;
                    }
                }
            }
        }
    }
}
