/*
 * Holds an ordered list of advisor condition records, each keyed by a long ID, and gives each
 * record without a positive ID a new one when it is added or inserted. Load also gives a new ID to
 * any record whose ID is already in the list. Lookups by ID use a sorted copy of the IDs that is
 * paired with list positions. That copy is rebuilt lazily when the count changes or when a lookup
 * hits an entry that no longer matches. Save writes every record inside one wrapping element, and
 * Load rebuilds the list from the elements that carry the given node title.
 */
using System;
using System.Collections;
using System.Xml;
using TorraVia.DataStructures.Blocks;
using TorraVia.Units;
using TorraVia.Utils;
using Microsoft.Win32;

namespace TorraVia.DataStructures.Advisor
{
	/// <summary>
	/// Collection class for AdvisorConditionData.
	/// </summary>
	public class AdvisorConditionCollectionData : CollectionBase
	{
		/// <summary>
		/// IDs sorted ascending, kept in step with HashIndices; the array can be longer than Count
		/// after the list shrinks.
		/// </summary>
		private long[] HashKeys;
		/// <summary>
		/// List positions that move with HashKeys during the sort, so HashIndices[k] is the
		/// position of the record whose ID is HashKeys[k].
		/// </summary>
		private int[] HashIndices;
		/// <summary>
		/// Count at the last rebuild; a difference from the current Count marks the sorted arrays
		/// as out of date.
		/// </summary>
		private int NKeys;

		/// <summary>
		/// Only ever increases, so generated IDs start at 1000000001 for each new collection, even
		/// if lower IDs are free.
		/// </summary>
		private long maxConditionID = 1000000000;

		public AdvisorConditionCollectionData()
		{
		}

        #region Copy
        public static void Copy(AdvisorConditionCollectionData fromAdvisorConditionCollectionData , AdvisorConditionCollectionData toAdvisorConditionCollectionData)
        {
            // The target is emptied first. After the copy, it holds separate copies in the same
            // order as the source, and Add gives a new ID to any copy whose ID is not positive.
            toAdvisorConditionCollectionData.Clear();
            for (int i = 0; i <= fromAdvisorConditionCollectionData.Count - 1; i++)
            {
                AdvisorConditionData newAdvisorConditionData = new AdvisorConditionData();
                AdvisorConditionData.Copy(fromAdvisorConditionCollectionData[i] , newAdvisorConditionData);
                toAdvisorConditionCollectionData.Add(newAdvisorConditionData);
            }
        }
        #endregion Copy

		public void SetDefaults()
		{
			// Appends without clearing, so calling this on a filled list adds the 19 entries
			// again. Each Min/Max pair differs only in the third argument.
			Add(new AdvisorConditionData("TriggerDensityMin", false, false, 0, AdvisorConditionData.AdvisorTriggerVariable.NetResDensity, false, BlockData.BlockTypes.Detached));
			Add(new AdvisorConditionData("TriggerDensityMax", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.NetResDensity, false, BlockData.BlockTypes.Detached));

			Add(new AdvisorConditionData("TriggerFARMin", false, false, 0, AdvisorConditionData.AdvisorTriggerVariable.FloorAreaRatio, false, BlockData.BlockTypes.Detached));
			Add(new AdvisorConditionData("TriggerFARMax", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.FloorAreaRatio, false, BlockData.BlockTypes.Detached));

			Add(new AdvisorConditionData("TriggerWidthMin", false, false, 0, AdvisorConditionData.AdvisorTriggerVariable.HouseWidth, false, BlockData.BlockTypes.PerimeterTerraced));
			Add(new AdvisorConditionData("TriggerWidthMax", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.HouseWidth, false, BlockData.BlockTypes.PerimeterTerraced));

			Add(new AdvisorConditionData("TriggerDepthTerracedMin", false, false, 0, AdvisorConditionData.AdvisorTriggerVariable.BlockDepth, false, BlockData.BlockTypes.PerimeterTerraced));
			Add(new AdvisorConditionData("TriggerDepthTerracedMax", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.BlockDepth, false, BlockData.BlockTypes.PerimeterTerraced));

			Add(new AdvisorConditionData("TriggerDepthMixedMin", false, false, 0, AdvisorConditionData.AdvisorTriggerVariable.BlockDepth, false, BlockData.BlockTypes.PerimeterMixedUse));
			Add(new AdvisorConditionData("TriggerDepthMixedMax", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.BlockDepth, false, BlockData.BlockTypes.PerimeterMixedUse));

			Add(new AdvisorConditionData("TriggerStoreysMin", false, false, 0, AdvisorConditionData.AdvisorTriggerVariable.NoStoreys, true, BlockData.BlockTypes.PerimeterMixedUse));
			Add(new AdvisorConditionData("TriggerStoreysMax", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.NoStoreys, true, BlockData.BlockTypes.PerimeterMixedUse));

			Add(new AdvisorConditionData("TriggerBasementsMin", false, false, 0, AdvisorConditionData.AdvisorTriggerVariable.NoBasements, true, BlockData.BlockTypes.PerimeterMixedUse));
			Add(new AdvisorConditionData("TriggerBasementsMax", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.NoBasements, true, BlockData.BlockTypes.PerimeterMixedUse));

			Add(new AdvisorConditionData("Custom1", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.None, true, BlockData.BlockTypes.Building));
			Add(new AdvisorConditionData("Custom2", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.None, true, BlockData.BlockTypes.Building));
			Add(new AdvisorConditionData("Custom3", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.None, true, BlockData.BlockTypes.Building));
			Add(new AdvisorConditionData("Custom4", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.None, true, BlockData.BlockTypes.Building));
			Add(new AdvisorConditionData("Custom5", false, true, 0, AdvisorConditionData.AdvisorTriggerVariable.None, true, BlockData.BlockTypes.Building));
		}



		public AdvisorConditionData this[int i]
		{
			get
			{
				return (AdvisorConditionData)List[i];
			}
			set
			{
				List[i] = value;
			}
		}

		public AdvisorConditionData this[string Name]
		{
			get
			{
				// Linear scan that returns the first record with a matching name, or null if none
				// matches.
				for (int i = 0; i <= Count - 1; i++)
				{
					if (this[i].Name == Name)
					{
						return this[i];
					}
				}
				return null;
			}
			set
			{
				// Replaces every record with a matching name and silently does nothing when no
				// name matches. Replacing a record this way does not change Count, so the ID
				// lookups only notice it through their stale-entry check.
				for (int i = 0; i <= Count - 1; i++)
				{
					if (this[i].Name == Name)
					{
						this[i] = value;
                    }
                }
			}
		}

        public void Add(AdvisorConditionData aAdvisorConditionData)
        {
            // IDs of zero or below count as unset and get a fresh unique ID before the record is
            // stored.
            if (aAdvisorConditionData.ID <= 0)
            {
                aAdvisorConditionData.ID = NewConditionID();
            }
            List.Add(aAdvisorConditionData);
        }

        public void Insert(int index, AdvisorConditionData aAdvisorConditionData)
        {
            if (aAdvisorConditionData.ID <= 0)
            {
                aAdvisorConditionData.ID = NewConditionID();
            }
            List.Insert(index, aAdvisorConditionData);
        }

		public void Save(System.Xml.XmlTextWriter writer, string ConditionNodeTitle)
		{
			writer.WriteStartElement("AdvisorConditionCollectionData"); //<AdvisorConditionCollectionData>
			for (int i = 0; i < Count; i++)
			{
				// Each record writes its own element, named by ConditionNodeTitle, so Load must be
				// given the same title to find them again.
				this[i].Save(writer , ConditionNodeTitle);
			}
			writer.WriteEndElement(); //</AdvisorConditionCollectionData>
		}

		public void Load(System.Xml.XmlReader reader, string ConditionNodeTitle)
		{
			Clear();
			// Reading a subtree keeps the loop inside the current element, so elements after the
			// collection are not consumed.
			reader = reader.ReadSubtree();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == ConditionNodeTitle)
				{
					AdvisorConditionData currACD = new AdvisorConditionData();
					currACD.Load(reader);
					// When a file repeats an ID, the later record gets a new one, so the list
					// never holds two records with the same ID.
					if (ConditionIDExists(currACD.ID))
                    {
						currACD.ID = NewConditionID();
                    }
					this.Add(currACD);
				}
			}
		}

        #region Hashed Keys

        public bool ConditionIDExists(long ID)
        {
            return (GetConditionFromID(ID) != null);
        }

        public long NewConditionID()
        {
            // Increments at least once, then skips any value already in use. For example, if
            // 1000000001 is taken, the next call returns 1000000002.
            do
            {
                maxConditionID++;
            } while (ConditionIDExists(maxConditionID));
            return maxConditionID;
        }

        public AdvisorConditionData GetConditionFromID(long ID)
		{
            // Any Add, Insert or Remove changes Count and forces a rebuild here, so each Add
            // during Load costs a full sort.
            if (Count != NKeys)
            {
                UpdateHashArray();
            }

            if (HashKeys != null)
            {
                int testIndx = Array.BinarySearch(HashKeys, ID);

                // The second test catches a record that was replaced, or whose ID changed, since
                // the last rebuild. For example, with IDs [1000000003, 1000000001, 1000000002] at
                // positions 0–2, the sorted keys are [1000000001, 1000000002, 1000000003] and the
                // indices are [1, 2, 0]. A search for 1000000002 finds slot 1, so the record is
                // this[2].
                if (testIndx >= 0 && this[HashIndices[testIndx]].ID == ID)
                {
                    return this[HashIndices[testIndx]];
                }
                else
                {
                    // A stale or missing hit triggers one rebuild and a second search, which is
                    // trusted without checking again.
                    UpdateHashArray();

                    testIndx = Array.BinarySearch(HashKeys, ID);
                    if (testIndx >= 0)
                    {
                        return this[HashIndices[testIndx]];
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return null;
		}

		public int GetIndexFromID(long ID)
		{
			// Negative IDs are rejected before the search, so they never match the filler values
			// written past Count.
			if (ID < 0)
			{
				return -1 ;
			}

            if (Count != NKeys)
            {
                UpdateHashArray();
            }

            if (HashKeys != null)
            {
                int testIndx = Array.BinarySearch(HashKeys, ID);

                if (testIndx >= 0 && this[HashIndices[testIndx]].ID == ID)
                {
                    return HashIndices[testIndx];
                }
                else
                {
                    UpdateHashArray();

                    testIndx = Array.BinarySearch(HashKeys, ID);
                    if (testIndx >= 0)
                    {
                        return HashIndices[testIndx];
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            return -1;
		}

		public void UpdateHashArray()
		{
			// The lock covers the rebuild only; callers reading HashKeys outside it take no lock.
			lock (this)
			{
				if (Count == 0)
				{
					NKeys = 0;
					HashKeys = null;
					return;
				}

				// The arrays are reallocated only when the list has grown past the last build.
				// When it shrinks, the old, longer arrays are reused.
				if (NKeys < Count)
				{
					HashKeys = new long[Count];
					HashIndices = new int[Count];
				}

				for (int i = 0; i <= Count - 1; i++)
				{
					HashKeys[i] = ((AdvisorConditionData)this[i]).ID;
					HashIndices[i] = i;
				}
				// Slots past Count get a fixed negative filler, which sorts ahead of the positive
				// generated IDs.
				for (int i = Count; i <= HashKeys.Length - 1; i++)
				{
					HashKeys[i] = -2414;
				}
				NKeys = Count;

				// Sorts keys and indices together, so each index stays paired with its ID.
				Array.Sort(HashKeys, HashIndices);
			}
		}
		#endregion
	}
}
