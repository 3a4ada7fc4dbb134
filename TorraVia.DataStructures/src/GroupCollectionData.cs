/*
 * Keeps a typed list of GroupData on top of CollectionBase, seeded with two default groups, and
 * hands out group IDs that are not already in the list. Add(string) takes its ID from NewGroupID,
 * which steps a private counter upward and skips any ID that is already present. Neither Reset nor
 * Load rewinds that counter, so IDs keep rising for the life of the collection. Lookups by ID or
 * name are linear scans that return the first match. Save and Load write and read each group as a
 * GroupData child of a GroupCollectionData element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TorraVia.DataStructures
{
    public class GroupCollectionData : System.Collections.CollectionBase
    {
        #region Member Variables
        private int MaxGroupIndex = 1;
        /// <summary>
        /// Holds the last ID issued. NewGroupID increments it before use, so the first ID a fresh
        /// collection issues is 700000001.
        /// </summary>
        private long maxGroupID = 700000000;
        #endregion

        #region Constructors
        public GroupCollectionData()
        {
            this.Reset();
        }
        #endregion

        #region Public Properties
        public GroupData this[int i]
        {
            get { return (GroupData)List[i]; }
            set { List[i] = value; }
        }

        #endregion

        #region Public Methods - Inherited
        /// <summary>
        /// Clears the list and then adds the two default groups, which land at indexes 0 and 1.
        /// They must be added in this order, because the colour lines that follow address them by
        /// index.
        /// </summary>
        public void Reset()
        {
            this.Clear();
            this.MaxGroupIndex = 1;
            this.Add("Existing " + DataStructures.GroupData.NAME_OF_ITEM_SINGULAR);
            this.Add("Proposed " + DataStructures.GroupData.NAME_OF_ITEM_SINGULAR);
            this[0].ColorGroup = GetDefaultColor(0);
            this[1].ColorGroup = GetDefaultColor(1);
        }

        /// <summary>
        /// Appends the group with its existing ID and does not check for duplicates.
        /// </summary>
        public long Add(GroupData aGroupData)
        {
            this.List.Add(aGroupData);
            return aGroupData.ID;
        }

        public long Add(string Name)
        {
            GroupData NewGroup = new GroupData();
            NewGroup.ID = NewGroupID();
            NewGroup.Name = Name;
            MaxGroupIndex++;
            return Add(NewGroup);
        }

        /// <summary>
        /// Matches by reference, because GroupData does not overload ==. The break means at most
        /// the first match is removed.
        /// </summary>
        public void RemoveGroup(GroupData aGroupData)
        {
            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (aGroupData == this[i])
                {
                    this.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes only the first group carrying this ID.
        /// </summary>
        public void RemoveGroup(long ID)
        {
            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (ID == this[i].ID)
                {
                    this.RemoveAt(i);
                    break;
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Indexes 0 and 1 get fixed named colours and 2–8 get fixed pastel colours. Any other
        /// index, negatives included, gets a colour from GetRandomColor on each call.
        /// </summary>
        public static System.Drawing.Color GetDefaultColor(int GroupIndex)
        {
            switch (GroupIndex)
            {
                case (0):
                    return System.Drawing.Color.WhiteSmoke;
                case (1):
                    return System.Drawing.Color.Khaki;
                default:
                    switch (GroupIndex)
                    {
                        case(2): return System.Drawing.Color.FromArgb(255, 192, 192);
                        case(3): return System.Drawing.Color.FromArgb(255, 224, 192);
                        case(4): return System.Drawing.Color.FromArgb(255, 255, 192);
                        case(5): return System.Drawing.Color.FromArgb(192, 255, 255);
                        case(6): return System.Drawing.Color.FromArgb(192, 192, 255);
                        case(7): return System.Drawing.Color.FromArgb(255, 192, 255);
                        case(8): return System.Drawing.Color.FromArgb(224, 224, 244);
                        default: return TorraVia.Utils.Colours.GetRandomColor();
                    }
            }
        }

        public bool GroupIDExists(long ID)
        {
            foreach (GroupData Item in this)
            {
                if (ID == Item.ID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Example: with the counter at 700000000 and a group already holding 700000001, the loop
        /// stops at 700000002. Each step scans the whole list.
        /// </summary>
        public long NewGroupID()
        {
            do
            {
                maxGroupID++;
            }
            while (GroupIDExists(maxGroupID));

            return maxGroupID;
        }

        /// <summary>
        /// Uses case-sensitive string equality and returns null when no group matches.
        /// </summary>
        public GroupData GetGroupFromName(String Name)
        {
            foreach (GroupData Item in this)
            {
                if (Name == Item.Name)
                    return Item;
            }
            return null;
        }

        public GroupData GetGroupFromID(long ID)
        {
            foreach (GroupData Item in this)
            {
                if (ID == Item.ID)
                    return Item;
            }
            return null;
        }

        /// <summary>
        /// Returns the position of the first group with this ID, or -1 if there is none.
        /// </summary>
        public int GetIndexFromID(long ID)
        {
            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (this[i].ID == ID)
                    return i;
            }

            return -1;
        }
        

        #endregion

        #region File Load/Save Methods

        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("GroupCollectionData");
                foreach (GroupData item in this)
                {
                    item.Save(writer);
                }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Clears the list without calling Reset, so input that holds no GroupData elements leaves
        /// the collection empty. ReadSubtree keeps the loop inside the current element.
        /// </summary>
        public void Load(XmlReader reader)
        {
            this.Clear();

            reader = reader.ReadSubtree();
            { 
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "GroupData")
                        {
                            GroupData NewGroup = new GroupData();
                            NewGroup.Load(reader);
                            // Loaded groups keep their stored IDs. maxGroupID is not raised here,
                            // but NewGroupID still skips IDs that are present.
                            this.Add(NewGroup);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
