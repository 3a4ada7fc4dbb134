/*
 * Keeps two typed lists built on CollectionBase: one of cost/value items with twelve running money
 * totals, and one of trigger points. The cost/value list also gives new IDs to items, filters
 * items in from other lists, syncs itself with a defaults source, builds construction-cost items
 * for route sections, and saves to or loads from XML. The totals are not worked out from the
 * list's items. Callers reset them with ClearStats and then build them up with the AddStats
 * overloads, so their values depend on that order of calls. The trigger list hands out IDs one
 * after another from a counter that starts above the cost/value ID range, and it saves to or loads
 * from its own XML element.
 */
using System;

using System.Xml;
using System.Xml.Serialization;

using TorraVia.DataStructures;

using TorraVia.Utils;

using TorraVia.DataStructures.Routes;

namespace TorraVia.DataStructures.Appraisal
{

    /// <summary>
    /// Holds CostValueItemData entries. Each of the six categories has a nominal total and a
    /// present-value total.
    /// </summary>
    public class CostValueItemCollectionData : System.Collections.CollectionBase
    {

        #region Statistics

        /// <summary>
        /// Within this class, these totals change only through ClearStats and AddStats. Adding or
        /// removing items leaves them as they are until a caller re-accumulates them.
        /// </summary>
        public double statTotalIncome = 0;
        public double statTotalConstruction = 0;
        public double statTotalCost = 0;
        public double statTotalSale = 0;
        public double statTotalRental = 0;
        public double statTotalCapitalized = 0;
        public double statTotalPresentIncome = 0;
        public double statTotalPresentConstruction = 0;
        public double statTotalPresentCost = 0;
        public double statTotalPresentSale = 0;
        public double statTotalPresentRental = 0;
        public double statTotalPresentCapitalized = 0;

        /// <summary>
        /// Copy carries this flag over and Save/Load keep it. Load uses false when the attribute is
        /// absent.
        /// </summary>
        public bool isAppraisalExpanded = false;

        #endregion

        /// <summary>
        /// All twelve totals must be zeroed before a fresh pass, because both AddStats overloads
        /// only ever add.
        /// </summary>
        public void ClearStats()
        {

            statTotalIncome = 0;
            statTotalConstruction = 0;
            statTotalCost = 0;
            statTotalSale = 0;
            statTotalRental = 0;
            statTotalCapitalized = 0;

            statTotalPresentIncome = 0;
            statTotalPresentConstruction = 0;
            statTotalPresentCost = 0;
            statTotalPresentSale = 0;
            statTotalPresentRental = 0;
            statTotalPresentCapitalized = 0;

        }

        /// <summary>
        /// Merges another collection's totals in two independent groups. With (true, false), only
        /// construction, sale and rental (nominal and present) are added. With (false, false),
        /// nothing changes. The argument is read only inside a chosen group.
        /// </summary>
        public void AddStats(CostValueItemCollectionData AdditionalCVICD, bool AddConstructionSaleRental, bool AddIncomeCostCapitalized)
        {
            if (AddConstructionSaleRental)
            {
                statTotalConstruction += AdditionalCVICD.statTotalConstruction;
                statTotalSale += AdditionalCVICD.statTotalSale;
                statTotalRental += AdditionalCVICD.statTotalRental;

                statTotalPresentConstruction += AdditionalCVICD.statTotalPresentConstruction;
                statTotalPresentSale += AdditionalCVICD.statTotalPresentSale;
                statTotalPresentRental += AdditionalCVICD.statTotalPresentRental;

            }
            if (AddIncomeCostCapitalized)
            {
                statTotalIncome += AdditionalCVICD.statTotalIncome;
                statTotalCost += AdditionalCVICD.statTotalCost;
                statTotalCapitalized += AdditionalCVICD.statTotalCapitalized;

                statTotalPresentIncome += AdditionalCVICD.statTotalPresentIncome;
                statTotalPresentCost += AdditionalCVICD.statTotalPresentCost;
                statTotalPresentCapitalized += AdditionalCVICD.statTotalPresentCapitalized;
            }
        }

        /// <summary>
        /// Net nominal result, built as income + sale + rental + capitalized − cost − construction.
        /// For example, 100 + 50 + 0 + 20 − 30 − 40 = 100.
        /// </summary>
        public double statTotalIncomePlusCapitalizedMinusCost
        {
            get
            {
                return statTotalIncome + statTotalSale + statTotalRental + statTotalCapitalized - statTotalCost - statTotalConstruction;
            }
        }

        /// <summary>
        /// Same formula as the nominal net, but built from the present-value totals.
        /// </summary>
        public double statTotalPresentIncomePlusCapitalizedMinusCost
        {
            get
            {
                return statTotalPresentIncome + statTotalPresentSale + statTotalPresentRental + statTotalPresentCapitalized - statTotalPresentCost - statTotalPresentConstruction;
            }
        }

        /// <summary>
        /// Adds the item's statsTotalValue and statsTotalPresentValue to the bucket that matches
        /// its Type. An item of any type other than these six adds nothing.
        /// </summary>
        public void AddStats(CostValueItemData aCostValueItemData)
        {
            if (aCostValueItemData.Type == CostValueItemData.ItemTypes.Cost)
            {
                statTotalCost += aCostValueItemData.statsTotalValue;
                statTotalPresentCost += aCostValueItemData.statsTotalPresentValue;
            }
            if (aCostValueItemData.Type == CostValueItemData.ItemTypes.Construction)
            {
                statTotalConstruction += aCostValueItemData.statsTotalValue;
                statTotalPresentConstruction += aCostValueItemData.statsTotalPresentValue;
            }
            if (aCostValueItemData.Type == CostValueItemData.ItemTypes.Income)
            {
                statTotalIncome += aCostValueItemData.statsTotalValue;
                statTotalPresentIncome += aCostValueItemData.statsTotalPresentValue;
            }
            if (aCostValueItemData.Type == CostValueItemData.ItemTypes.Rental)
            {
                statTotalRental += aCostValueItemData.statsTotalValue;
                statTotalPresentRental += aCostValueItemData.statsTotalPresentValue;
            }
            if (aCostValueItemData.Type == CostValueItemData.ItemTypes.Sale)
            {
                statTotalSale += aCostValueItemData.statsTotalValue;
                statTotalPresentSale += aCostValueItemData.statsTotalPresentValue;
            }
            if (aCostValueItemData.Type == CostValueItemData.ItemTypes.CapitalizedValue)
            {
                statTotalCapitalized += aCostValueItemData.statsTotalValue;
                statTotalPresentCapitalized += aCostValueItemData.statsTotalPresentValue;
            }
        }

        /// <summary>
        /// Sets isResidualized back to false on every item in the list.
        /// </summary>
        public void ClearResidualizationFlags()
        {

            for (int i = 0; i <= this.Count - 1; i++)
            {
                this[i].isResidualized = false;
            }

        }

        #region CollectionBase Implementation

        /// <summary>
        /// The setter writes straight into the underlying list, so it skips the ID checks that Add
        /// carries out.
        /// </summary>
        public CostValueItemData this[int i]
        {
            get
            {
                return (CostValueItemData)(List[i]);
            }
            set
            {
                List[i] = value;
            }
        }

        public void Add(CostValueItemData aCostValueItem)
        {
            Add(aCostValueItem, false);
        }

        /// <summary>
        /// If the ID is -1 or already used here, the item's own ID field is overwritten with a
        /// fresh one. isBeginning puts the item at index 0 instead of at the end.
        /// </summary>
        public void Add(CostValueItemData aCostValueItem, bool isBeginning)
        {
            if (aCostValueItem.ID == -1 || this.ItemIDExists(aCostValueItem.ID))
            {
                aCostValueItem.ID = this.NewItemID();
            }

            if (isBeginning)
            {
                List.Insert(0, aCostValueItem);
            }
            else
            {
                List.Add(aCostValueItem);
            }
        }

        /// <summary>
        /// Appends the source items themselves, not copies, and stamps the aux group, phase,
        /// use-type and land-use fields onto those same objects. Those fields therefore also change
        /// as seen through the source collection. Items are added with List.Add, so their IDs are
        /// not checked.
        /// </summary>
        public void Add(CostValueItemCollectionData aCostValueItemCollectionData, bool IncludeMaxDate, bool IncludeAll, long GroupID, long PhaseID, int aUseTypeIndex, long aCustomLandUseID)
        {

            CostValueItemData aCVID;
            for (int i = 0; i <= aCostValueItemCollectionData.Count - 1; i++)
            {
                // An item is skipped when its statsTimingDate is DateTime.MaxValue, unless
                // IncludeMaxDate is true.
                if (IncludeMaxDate || aCostValueItemCollectionData[i].statsTimingDate != DateTime.MaxValue)
                {
                    // An item whose isIncluded flag is false is skipped, unless IncludeAll is
                    // true.
                    if (IncludeAll || aCostValueItemCollectionData[i].isIncluded)
                    {
                        aCVID = aCostValueItemCollectionData[i];
                        aCVID.auxGroupID = GroupID;
                        aCVID.auxPhaseID = PhaseID;
                        aCVID.auxUseTypeIndex = aUseTypeIndex;
                        aCVID.auxCustomLandUseID = aCustomLandUseID;

                        List.Add(aCVID);
                    }
                }
            }

        }

        /// <summary>
        /// Excludes max-date items and items that are not included, and stamps -1 into all four aux
        /// fields.
        /// </summary>
        public void Add(CostValueItemCollectionData aCostValueItemCollectionData)
        {
            Add(aCostValueItemCollectionData, false, false, -1, -1, -1, -1);
        }

        /// <summary>
        /// Copies the contents of one CostValueItemCollectionData to another. All existing contents are removed.
        /// </summary>
        public static void Copy(CostValueItemCollectionData fromCollection, CostValueItemCollectionData toCollection)
        {

            CostValueItemData aCVID;

            // The target is cleared first, so afterwards it holds only the copied items. The
            // statistic totals are not copied.
            toCollection.Clear();
            toCollection.isAppraisalExpanded = fromCollection.isAppraisalExpanded;
            toCollection.isIncluded = fromCollection.isIncluded;

            for (int i = 0; i <= fromCollection.Count - 1; i++)
            {
                // Each copy is a new object of the same Type, so later edits to the target do not
                // reach the source. The copies go through Add, so a duplicate or -1 ID gets a new
                // value.
                aCVID = new CostValueItemData(fromCollection[i].Type);
                CostValueItemData.Copy(fromCollection[i], aCVID);
                toCollection.Add(aCVID);
            }

        }

        /// <summary>
        /// Compares by reference and removes only the first match. If nothing matches, the list
        /// stays as it is.
        /// </summary>
        public void Remove(CostValueItemData aCostValueItem)
        {

            for (int i = 0; i <= this.Count - 1; i++)
            {

                if (this[i] == aCostValueItem)
                {
                    RemoveAt(i);
                    break;
                }
            }

        }

        #endregion

        /// <summary>
        /// Works in two stages. It first removes every item whose ID appears in none of the three
        /// default collections. It then adds or refreshes an item for every default entry.
        /// </summary>
        public void UpdateFromDefaults(MainDataStructure mainData, bool isSubdivision, object ParentObject)
        {

            CostValueItemCollectionData aCostsCVICD = null, aSaleValueCVICD = null, aRentalValueCVICD = null;
            CostValueItemData aCVID;
            bool isFound = false;

            // Gives back the cost defaults and sets the sale and rental defaults through out
            // parameters. Any of the three may be null and is then skipped. If all three are null,
            // every item is removed.
            aCostsCVICD = mainData.Defaults.GetDefaultCostValueItemCollectionData(ParentObject, isSubdivision, out aSaleValueCVICD, out aRentalValueCVICD);

            // Each removal shifts the indexes, so the scan starts again after every RemoveAt. The
            // do-while ends on an empty list, or after a full pass whose last item was found,
            // since a pass only finishes when nothing was removed.
            do
            {
                for (int i = 0; i <= this.Count - 1; i++)
                {
                    isFound = false;
                    if (aCostsCVICD != null)
                    {
                        if (aCostsCVICD.GetIndexFromID(this[i].ID) >= 0) { isFound = true; }
                    }
                    if (!isFound && aSaleValueCVICD != null)
                    {
                        if (aSaleValueCVICD.GetIndexFromID(this[i].ID) >= 0) { isFound = true; }
                    }
                    if (!isFound && aRentalValueCVICD != null)
                    {
                        if (aRentalValueCVICD.GetIndexFromID(this[i].ID) >= 0) { isFound = true; }
                    }
                    if (!isFound)
                    {
                        Remove(this[i]);
                        break; // need to start the For loop over, since Remove will remove an Item from the collection.
                    }

                }
            } while (isFound == false && Count > 0);



            // Looks up each default entry by ID. A missing one becomes a new item copied from the
            // default. An existing one is updated in place with Copy(..., false).
            if (aCostsCVICD != null)
            {
                for (int i = 0; i <= aCostsCVICD.Count - 1; i++)
                {
                    aCVID = GetItemFromID(aCostsCVICD[i].ID);
                    if (aCVID == null)
                    {
                        // New cost items use the two-argument Copy, while new sale and rental
                        // items below use the three-argument form with false.
                        aCVID = new CostValueItemData();
                        CostValueItemData.Copy(aCostsCVICD[i], aCVID);
                        Add(aCVID);
                    }
                    else
                    {
                        CostValueItemData.Copy(aCostsCVICD[i], aCVID, false);
                    }
                }
            }


            if (aSaleValueCVICD != null)
            {
                for (int i = 0; i <= aSaleValueCVICD.Count - 1; i++)
                {
                    aCVID = GetItemFromID(aSaleValueCVICD[i].ID);
                    if (aCVID == null)
                    {
                        aCVID = new CostValueItemData();
                        CostValueItemData.Copy(aSaleValueCVICD[i], aCVID, false);
                        Add(aCVID);
                    }
                    else
                    {
                        CostValueItemData.Copy(aSaleValueCVICD[i], aCVID, false);
                    }
                }
            }


            if (aRentalValueCVICD != null)
            {
                for (int i = 0; i <= aRentalValueCVICD.Count - 1; i++)
                {
                    aCVID = GetItemFromID(aRentalValueCVICD[i].ID);
                    if (aCVID == null)
                    {
                        aCVID = new CostValueItemData();
                        CostValueItemData.Copy(aRentalValueCVICD[i], aCVID, false);
                        Add(aCVID);
                    }
                    else
                    {
                        CostValueItemData.Copy(aRentalValueCVICD[i], aCVID, false);
                    }
                }
            }

        }

        /// <summary>
        /// Changes only the route's StreetscapeCostsValues and never touches this collection's own
        /// items.
        /// </summary>
        public void UpdateFromRoute(MainDataStructure mainData, RouteData aRouteData)
        {
            double ConstructionCost;
            CostValueItemData aCVID = null;
            bool isFound = false;

            // The route length is refreshed first, because each section's cost below is based on
            // the length of the whole route.
            aRouteData.Length = aRouteData.GetLength();

            // add Streetscape Cost Value Items for each Section
            for (int i = 0; i < aRouteData.Count; i++)
            {

                // Per-length pricing gives length × cost, otherwise the cost is length × width ×
                // cost. For example, length 200 and cost 15 give 3000, and with width 10 they give
                // 30000.
                if (aRouteData[i].CostConstructionPerLength)
                {
                    ConstructionCost = aRouteData.Length * aRouteData[i].CostConstruction;
                }
                else
                {
                    ConstructionCost = aRouteData.Length * aRouteData[i].Width * aRouteData[i].CostConstruction;
                }

                // Only a positive cost creates or updates an item. The section's item is found by
                // ParentID, and the first match wins.
                if (ConstructionCost > 0)
                {
                    aCVID = null;
                    for (int iter = 0; iter <= aRouteData.StreetscapeCostsValues.Count - 1; iter++)
                    {
                        if (aRouteData.StreetscapeCostsValues[iter].ParentID == aRouteData[i].ID)
                        {
                            aCVID = aRouteData.StreetscapeCostsValues[iter];
                            break;
                        }
                    }

                    // A new Construction item is tied to the section by ParentID and named from
                    // the section type. An existing item keeps its name and only has ValueFixed
                    // replaced.
                    if (aCVID == null)
                    {
                        aCVID = new CostValueItemData(CostValueItemData.ItemTypes.Construction);
                        aCVID.ParentID = aRouteData[i].ID;
                        aCVID.Name = "Construction costs for " + RouteSectionData.RouteSectionTypeToString(aRouteData[i].Type);
                        aRouteData.StreetscapeCostsValues.Add(aCVID);
                    }

                    aCVID.ValueFixed = ConstructionCost;
                }

            }
            // now remove any invalid Cost Value Items. This is done after the enumeration to simplify logic and provide more certant operation.
            bool isRemoved = false;
            // Removes any item whose ParentID matches no section with CostConstruction above zero.
            // The scan restarts after each RemoveAt, and the loop ends after a pass that removes
            // nothing.
            do
            {
                isRemoved = false;
                for (int i = 0; i <= aRouteData.StreetscapeCostsValues.Count - 1; i++)
                {
                    isFound = false;
                    for (int iter = 0; iter <= aRouteData.Count - 1; iter++)
                    {
                        if ((aRouteData[iter].ID == aRouteData.StreetscapeCostsValues[i].ParentID) && (aRouteData[iter].CostConstruction > 0))
                        {
                            isFound = true;
                            break;
                        }
                    }
                    if (!(isFound))
                    {
                        aRouteData.StreetscapeCostsValues.RemoveAt(i);
                        isRemoved = true;
                        break;
                    }
                }
            } while (isRemoved);



        }

        #region ID Management

        /// <summary>
        /// Linear scan over the list by ID.
        /// </summary>
        public bool ItemIDExists(long ID)
        {

            foreach (CostValueItemData aPhaseComponent in this)
            {
                if (ID == aPhaseComponent.ID)
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Draws IDs in the range 900000000 to 999999999, because NextDouble is below 1. That range
        /// sits below the trigger IDs, which start at 1000000001.
        /// </summary>
        public long NewItemID()
        {

            Random aRandom;
            long newID = 0;

            // The seed comes from the tick count, so calls within the same tick produce the same
            // sequence. The existence check below is what avoids a clash.
            aRandom = new Random(Environment.TickCount + 2);

            // Tries up to 101 times. If every draw is already taken, the last drawn value is
            // returned anyway.
            for (int i = 0; i <= 100; i++)
            {
                // Create an ID in the reserved range
                newID = 900000000 + (long)(aRandom.NextDouble() * 100000000);
                if (!this.ItemIDExists(newID))
                {
                    break;
                }
            }
            return newID;
        }

        /// <summary>
        /// Returns the first item with the given ID, or null if there is none.
        /// </summary>
        public CostValueItemData GetItemFromID(long ID)
        {

            foreach (CostValueItemData aPhaseComponent in this)
            {
                if (ID == aPhaseComponent.ID)
                {
                    return aPhaseComponent;
                }
            }
            return null;

        }

        /// <summary>
        /// Returns the first index with the given ID, or -1 if there is none.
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

        #endregion ID Management        

        #region File I/O

        public void Save(XmlTextWriter writer)
        {
            // The default element name is "CostValueItemCollectionData", with an empty Type
            // attribute.
            this.Save(writer, "CostValueItemCollectionData", "");
        }

        public void Save(XmlTextWriter writer, string NodeTitle)
        {
            this.Save(writer, NodeTitle, "");
        }

        /// <summary>
        /// Writes one element with the isIncluded, Type and isAppraisalExpanded attributes, then
        /// each item's own Save output inside it. The bool values are written as "True" or "False".
        /// The statistic totals are not written.
        /// </summary>
        public void Save(XmlTextWriter writer, string NodeTitle, string Type)
        {

            writer.WriteStartElement(NodeTitle);

            writer.WriteAttributeString("isIncluded", this.isIncluded.ToString());
            writer.WriteAttributeString("Type", Type);
            writer.WriteAttributeString("isAppraisalExpanded", this.isAppraisalExpanded.ToString());

            int i;

            for (i = 0; i <= this.Count - 1; i++)
            {
                this[i].Save(writer);
            }

            writer.WriteEndElement();

        }

        /// <summary>
        /// The reader must sit on this collection's element, because the attributes are read before
        /// ReadSubtree narrows reading to that element. The Type attribute is not read back.
        /// </summary>
        public CostValueItemCollectionData Load(XmlReader reader)
        {

            CostValueItemData aCostValueItemData;

            this.Clear();

            isIncluded = XML.LoadBool("isIncluded", true, reader);
            isAppraisalExpanded = XML.LoadBool("isAppraisalExpanded", false, reader);


            // The subtree reader stops at the end of this element, so reading does not run on into
            // the sibling nodes that follow.
            reader = reader.ReadSubtree();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Only elements named CostValueItemData become items. Each goes through Add,
                    // so a -1 or duplicate ID is replaced. The method returns this for chaining.
                    if (reader.Name == "CostValueItemData")
                    {
                        aCostValueItemData = new CostValueItemData();
                        aCostValueItemData.Load(reader);
                        this.Add(aCostValueItemData);
                    }
                }
            }

            return this;

        }


        #endregion File I/O

        /// <summary>
        /// Defaults to true, which is the same default Load uses when the attribute is missing.
        /// </summary>
        public bool isIncluded = true;
    }

    /// <summary>
    /// Typed list of TriggerPointData, with IDs handed out in sequence.
    /// </summary>
    public class TriggerPointCollectionData : System.Collections.CollectionBase
    {

        /// <summary>
        /// Counter behind NewTriggerID. It is not saved, so every instance starts again from this
        /// value.
        /// </summary>
        long maxTriggerID = 1000000000;

        #region CollectionBase Implementation

        public TriggerPointData this[int i]
        {
            get
            {
                return (TriggerPointData)(List[i]);
            }
            set
            {
                List[i] = value;
            }
        }

        /// <summary>
        /// Unlike the cost/value Add, this adds the trigger as it is, with no ID check or
        /// reassignment.
        /// </summary>
        public void Add(TriggerPointData aTriggerPointData)
        {
            List.Add(aTriggerPointData);
        }

        /// <summary>
        /// Removes only the first entry that matches by reference.
        /// </summary>
        public void Remove(TriggerPointData aTriggerPointData)
        {

            for (int i = 0; i <= this.Count - 1; i++)
            {

                if (this[i] == aTriggerPointData)
                {
                    RemoveAt(i);
                    break;
                }
            }

        }

        #endregion

        #region ID Management

        /// <summary>
        /// Linear scan over the list by ID.
        /// </summary>
        public bool TriggerIDExists(long ID)
        {

            foreach (TriggerPointData aTrigger in this)
            {
                if (ID == aTrigger.ID)
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Steps the counter forward until it reaches an unused ID. For example, with 1000000001
        /// and 1000000002 already in use, a new instance returns 1000000003. The counter moves on
        /// even if the caller never stores the returned ID.
        /// </summary>
        public long NewTriggerID()
        {

            do
            {
                maxTriggerID += 1;
            } while (TriggerIDExists(maxTriggerID));

            return maxTriggerID;

        }

        /// <summary>
        /// Returns the first trigger with the given ID, or null if there is none.
        /// </summary>
        public TriggerPointData GetTriggerFromID(long ID)
        {

            foreach (TriggerPointData aTrigger in this)
            {
                if (ID == aTrigger.ID)
                {
                    return aTrigger;
                }
            }
            return null;

        }

        /// <summary>
        /// Compares with the string == operator, which is case-sensitive and exact. Returns the
        /// first match, or null.
        /// </summary>
        public TriggerPointData GetTriggerFromName(string Name)
        {

            foreach (TriggerPointData aTrigger in this)
            {
                if (Name == aTrigger.Name)
                {
                    return aTrigger;
                }
            }
            return null;

        }

        /// <summary>
        /// Returns the first index with the given ID, or -1 if there is none.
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

        #endregion ID Management        

        #region File I/O                                

        /// <summary>
        /// Writes an element with no attributes, followed by each trigger's own Save output in list
        /// order.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {

            writer.WriteStartElement("TriggerPointCollectionData");

            for (int i = 0; i < Count; i++)
            {
                this[i].Save(writer);
            }

            writer.WriteEndElement();

        }

        /// <summary>
        /// Clears the list, then reads only inside the current element's subtree. Elements named
        /// TriggerPointData are loaded and added without any ID check.
        /// </summary>
        public void Load(XmlReader reader)
        {

            TriggerPointData aTrigger;

            Clear();

            reader = reader.ReadSubtree();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "TriggerPointData")
                    {
                        aTrigger = new TriggerPointData();
                        aTrigger.Load(reader);
                        Add(aTrigger);
                    }
                }
            }



        }

        #endregion File I/O

    }

}
