/*
 * A typed list of LiveabilityDistanceData entries, built on CollectionBase, that pairs destination
 * kinds with a maximum distance limit. The constructor fills it with a fixed default set through
 * SetDefaults. Copy rebuilds one collection from another with a fresh entry per item through
 * LiveabilityDistanceData.Copy. Save and Load round-trip the list through XML, handing each
 * entry's element to that entry's own Save and Load. Copy, Load and SetDefaults each clear the
 * collection first, so they replace its contents rather than merge into them.
 */
using System.Collections.Generic;
using System.Xml;

namespace TorraVia.DataStructures.Liveability
{
    public class LiveabilityDistanceCollectionData : System.Collections.CollectionBase
    {
        /// <summary>
        /// A new collection is never empty: it starts with the fourteen default entries. A caller
        /// that wants only loaded data relies on Load clearing them.
        /// </summary>
        public LiveabilityDistanceCollectionData()
        {
            SetDefaults();
        }

        public void SetDefaults()
        {
            // Clearing first makes a repeat call a reset; without it a second call would append a
            // second set of fourteen duplicates.
            this.Clear();
            // Each entry is its own instance, so the entries share no state. Reusing the local
            // variable only rebinds the reference after List.Add has stored the previous object.
            LiveabilityDistanceData aLiveabilityDistanceData = new LiveabilityDistanceData();
            // Every default entry uses TargetTypes.DefaultType, and the destination kind is picked
            // by DefaultTargetType.
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.GeneralStore;
            // The first three kinds (general store, supermarket, playground) get a limit of 500.
            // The remaining eleven get 1000.
            aLiveabilityDistanceData.MaxDistanceLimit = 500;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.Supermarket;
            aLiveabilityDistanceData.MaxDistanceLimit = 500;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.Playground;
            aLiveabilityDistanceData.MaxDistanceLimit = 500;
            List.Add(aLiveabilityDistanceData);

            // From here on every default limit is 1000.
            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.PostOffice;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.Bank;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.Pharmacy;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.PrimarySchool;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.MedicalCentre;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.LeisureFacility;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.LocalMeetingPlace;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.PublicHouse;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.PublicPark;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.Creche;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);

            aLiveabilityDistanceData = new LiveabilityDistanceData();
            aLiveabilityDistanceData.TargetType = LiveabilityDistanceData.TargetTypes.DefaultType;
            aLiveabilityDistanceData.DefaultTargetType = LiveabilityDistanceData.DefaultTargetTypes.Religious;
            aLiveabilityDistanceData.MaxDistanceLimit = 1000;
            List.Add(aLiveabilityDistanceData);
        }

        //copy
        public static void Copy(LiveabilityDistanceCollectionData fromLiveabilityDistanceCollectionData, LiveabilityDistanceCollectionData toLiveabilityDistanceCollectionData)
        {
            // The target is emptied before filling, so its old entries, including its constructor
            // defaults, never survive a copy.
            toLiveabilityDistanceCollectionData.Clear();
            // `i <= Count - 1` is the same bound as `i < Count`. For an empty source Count - 1 is
            // -1, the loop does not run, and the target ends empty.
            for (int i = 0; i <= fromLiveabilityDistanceCollectionData.Count - 1; i++)
            {
                // A new object is made per entry so that the target holds its own instances rather
                // than references to the source's entries.
                LiveabilityDistanceData aNewLiveabilityDistanceData = new LiveabilityDistanceData();
                LiveabilityDistanceData.Copy(fromLiveabilityDistanceCollectionData[i], aNewLiveabilityDistanceData);
                toLiveabilityDistanceCollectionData.Add(aNewLiveabilityDistanceData);
            }
        }

        // Get/Set from and to collection
        public LiveabilityDistanceData this[int i]
        {
            // The cast assumes every stored item is a LiveabilityDistanceData. An index outside
            // 0..Count-1 throws ArgumentOutOfRangeException from the underlying list.
            get { return (LiveabilityDistanceData)List[i]; }
            // The setter stores the given reference in place without copying it. CollectionBase's
            // default validation rejects null with ArgumentNullException.
            set { List[i] = value; }
        }

        // Add to collection.
        public void Add(LiveabilityDistanceData aLiveabilityDistanceData)
        {
            // Goes through CollectionBase's List, so the same null check applies as in the
            // indexer's setter.
            List.Add(aLiveabilityDistanceData);
        }

        public void Save(XmlTextWriter writer)
        {
            // The wrapper element groups the entries, and Load expects the reader to be positioned
            // on it.
            writer.WriteStartElement("LiveabilityDistanceCollectionData");

            // Entries are written in list order, so Load rebuilds them in the same order.
            for (int i = 0; i < this.Count; i++)
            {
                this[i].Save(writer);
            }

            writer.WriteEndElement();
        }

        public void Load(XmlReader reader)
        {
            // Clearing drops the constructor defaults. An element holding no entries leaves the
            // collection empty rather than restoring defaults.
            this.Clear();

            // ReadSubtree confines reading to the current element and its descendants, so the loop
            // ends at the collection's end tag instead of consuming sibling elements that follow
            // it.
            reader = reader.ReadSubtree();

            // go through all elements
            while (reader.Read())
            {
                // Any other nodes, such as text, whitespace or differently named elements, are
                // skipped.
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "LiveabilityDistanceData"))
                {
                    LiveabilityDistanceData aNewLiveabilityDistanceData = new LiveabilityDistanceData();
                    // The entry reads its own fields starting from its start element.
                    aNewLiveabilityDistanceData.Load(reader);
                    Add(aNewLiveabilityDistanceData);
                }
            }
        }

    }
}
