/*
 * Holds advisor folders in list order and finds folders by ID using two sorted, parallel arrays:
 * one of IDs and one of the list positions those IDs came from. The arrays are rebuilt when the
 * item count differs from the count they were built for. They are also rebuilt when a binary
 * search lands on a position whose folder no longer has the searched ID, which can happen after
 * items are reordered or replaced while the count stays the same. NewFolderID uses these lookups
 * to step a counter up to the next unused ID.
 */
using System;
using System.Collections;
using System.Xml;

namespace TorraVia.DataStructures.Advisor
{
	public class AdvisorFolderCollectionData : CollectionBase
	{

    /// <summary>
    /// HashKeys holds the sorted IDs, HashIndices holds their matching list positions, and NKeys is
    /// the Count when the arrays were last built.
    /// </summary>
    private long[] HashKeys;
    private int[] HashIndices;
    private int NKeys;

    private long maxFolderID = 1000000000;
		
		public AdvisorFolderCollectionData() { }
		
		#region Starting element

		public new AdvisorFolderData this[ int i ]  {
			get { return (AdvisorFolderData) List[i]; }
			set { List[i] = value; }
		}
		#endregion

		#region List Operations

		public void Add(AdvisorFolderData aAdvisorFolderData)
		{
			this.List.Add(aAdvisorFolderData);
		}

		public void Save(XmlTextWriter writer)
		{
			writer.WriteStartElement("AdvisorFolderCollectionData");
			
			for (int i = 0; i < this.Count; i++) {
				this[i].Save(writer);
			}
			
			writer.WriteEndElement();
		}

		public void Load(XmlReader reader)
		{
			this.Clear();

			AdvisorFolderData tempFolder;

			reader = reader.ReadSubtree();

			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					if (reader.Name == "AdvisorFolderData") {
						tempFolder = new AdvisorFolderData();
						tempFolder.Load(reader);
						this.Add(tempFolder);
					}
				}
			}
		}

        public static void Copy(AdvisorFolderCollectionData fromAdvisorFolderCollectionData, AdvisorFolderCollectionData toAdvisorFolderCollectionData) {
			toAdvisorFolderCollectionData.Clear();
			
			for (int i = 0; i <= fromAdvisorFolderCollectionData.Count - 1; i++) {

				AdvisorFolderData tempFolder = new AdvisorFolderData();
				AdvisorFolderData.Copy(fromAdvisorFolderCollectionData[i], tempFolder);
				
				toAdvisorFolderCollectionData.Add(tempFolder);
			}

		}

		

    public bool FolderIDExists(long ID)
    {
      return (GetFolderFromID(ID) != null);
    }

    public long NewFolderID()
    {
      // The counter is incremented before each test and never decreases. Example: with 1000000001
      // in use and the counter at 1000000000, the first ID returned is 1000000002.
      do
      {
        maxFolderID++;
      } while (FolderIDExists(maxFolderID));

      return maxFolderID;
    }


    public AdvisorFolderData GetFolderFromID(long ID) // Stored folder hash
    {
      lock (this)
      {
        if (this.Count != NKeys)
        {
          UpdateHashArray();
        }

        if (HashKeys != null)
        {
          // Find where the ID is:
          int HashIdx = Array.BinarySearch(HashKeys, ID);
          // A hit is trusted only if the folder at the stored position still carries the ID.
          // Otherwise the arrays are rebuilt and searched once more.
          if (HashIdx >= 0 && (this[HashIndices[HashIdx]].ID == ID))
          {
            return this[HashIndices[HashIdx]];
          }
          else
          {
            // The target folder must have been moved so update the list and try again!
            UpdateHashArray();
            HashIdx = Array.BinarySearch(HashKeys, ID);
            if (HashIdx >= 0)
            {
              return this[HashIndices[HashIdx]];
            }
            else
            {
              return null;
            }
          }
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Same lookup as GetFolderFromID, but returns the list position, or -1 when the ID is not
    /// found or the collection is empty.
    /// </summary>
    public int GetIndexFromID(long ID) // Stored index hash
    {
      if (this.Count != NKeys)
      {
        UpdateHashArray();

      }
      if (HashKeys != null)
      {
        int HashIdx = Array.BinarySearch(HashKeys, ID);
        if (HashIdx >= 0 && (this[HashIndices[HashIdx]].ID == ID))
        {
          return HashIndices[HashIdx];
        }
        else
        {
          // The target folder must have been moved so update the list and try again!
          UpdateHashArray();
          HashIdx = Array.BinarySearch(HashKeys, ID);
          if (HashIdx >= 0)
          {
            return HashIndices[HashIdx];
          }
          else
          {
            return -1;
          }
        }
      }
      else
      {
        return -1;
      }
    }


    public void UpdateHashArray()
    {
      lock (this)
      {
        // An empty collection drops the arrays, so lookups return null or -1 without searching.
        if (this.Count == 0)
        {
          NKeys = 0;
          HashKeys = null;
          return;

        }

        // The arrays are reallocated only when they are too small. When the list has shrunk they
        // are reused, and the slots past Count get a fixed placeholder key below.
        if (NKeys < this.Count)
        {
          HashKeys = new long[this.Count];
          HashIndices = new int[this.Count];

        }

        {
          int Items = this.Count;
          for (int i = 0; i <= (Items - 1); i++)
          {
            HashKeys[i] = this[i].ID;
            HashIndices[i] = i;
          }
        }

        for (int i = this.Count; i <= (HashKeys.Length - 1); i++)
        {
          HashKeys[i] = -2414L;
        }
        NKeys = this.Count;
        // Sorting the keys moves the HashIndices entries in step, so HashIndices[k] stays the list
        // position of HashKeys[k]. Example: IDs [30, 10, 20] give keys [10, 20, 30] and indices
        // [1, 2, 0].
        Array.Sort(HashKeys, HashIndices);
      }
    }
    #endregion

  }
}
