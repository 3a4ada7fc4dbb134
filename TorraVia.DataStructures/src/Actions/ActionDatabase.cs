/*
 * Keeps one shared, in-memory list of action records, each keyed by a long ID, and saves it to or
 * loads it from an XML file. Add checks each incoming record's ID against the list with a linear
 * search. If the ID is already taken, Add gives the record the next free ID from a counter that
 * only moves upward. Save and Load switch the current thread to the invariant culture while they
 * run, so the per-record savers and loaders format and parse numbers the same way on any locale.
 * Both then restore the caller's culture.
 */
using System;
using System.Xml;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

namespace TorraVia.DataStructures.Actions
{


    public class ActionDatabase : CollectionBase
    {
        // singleton
        private static ActionDatabase instance;

        /// <summary>
        /// Counter for generated IDs. It only grows and neither Clear nor Load resets it, so each
        /// fresh ID is higher than every ID generated before it.
        /// </summary>
        private long maxActionID = 1000000000;

        #region Starting element

        public new ActionData this[int i]
        {
            get { return (ActionData)List[i]; }
            set { List[i] = value; }
        }

        #endregion

        #region List Operations

        public void Add(ActionData aActionData)
        {
            // A clash renumbers the incoming record and leaves the stored one alone, so each ID in
            // the list stays unique and lookups find one match.
            if (ActionIDExists(aActionData.ID))
            {
                aActionData.ID = NewActionID();
            }

            List.Add(aActionData);
        }

        public bool ActionIDExists(long ID)
        {
            return GetActionFromID(ID) != null;
        }

        public long NewActionID()
        {

            // The counter is incremented before it is tested, so its starting value is never
            // returned. Example: with 1000000001 in use and the counter at 1000000000, the loop
            // tries 1000000001, finds it taken, and returns 1000000002.
            do
            {
                maxActionID++;
            } while (ActionIDExists(maxActionID));

            return maxActionID;

        }

        public ActionData GetActionFromID(long ID)
        {

            // Linear scan, so every existence check in Add and NewActionID costs time in
            // proportion to Count. The first record with the ID wins, and null means no record has
            // it.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ID == ID)
                {
                    return this[i];
                }
            }

            return null;


        }



        public static ActionDatabase Instance
        {
            get
            {
                // Created on first access; from then on every caller shares this one list.
                if (instance == null)
                {
                    instance = new ActionDatabase();
                }
                return instance;
            }
        }

        #endregion

        public void Save(String FileName)
        {

            XmlTextWriter writer = null;

            CultureInfo current = Thread.CurrentThread.CurrentCulture;
            CultureInfo invariant = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = invariant;

            // Creates a new XML file
            try
            {
                // Writes data to the XML file
                writer = new XmlTextWriter(FileName, null);
                writer.Formatting = System.Xml.Formatting.Indented; // indentation

                writer.WriteStartDocument(false);

                writer.WriteComment(String.Format("TorraVia Edit Actions Database version {0}", Application.ProductVersion));
                writer.WriteComment("Created " + System.DateTime.Now.ToLongDateString());

                // Writes the ActionDatabase element and then each record in list order. Each
                // record's own Save writes its contents.
                this.Save(writer);

                writer.WriteEndDocument();
                if (writer != null)
                {
                    writer.Close();
                }
            }
            catch
            {
                if (writer != null)
                {
                    writer.Close();
                }
                // The culture is restored before the rethrow, so a failed save does not leave the
                // thread in the invariant culture.
                Thread.CurrentThread.CurrentCulture = current;
                throw;
            }
            writer = null;

            Thread.CurrentThread.CurrentCulture = current;
        }

        private void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("ActionDatabase");

            for (int i = 0; i < Count; i++)
            {
                this[i].Save(writer);
            }
            writer.WriteEndElement();
        }

        public void Load(String FileName)
        {
            ActionData aActionData;
            FileStream stream = null;
            System.Xml.XmlTextReader xmlReader = null;

            CultureInfo current = Thread.CurrentThread.CurrentCulture;
            CultureInfo invariant = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = invariant;

            // The list is cleared before the file is opened, so a file that cannot be opened
            // leaves the database empty.
            this.Clear();

            // Any exception while reading is caught and discarded. A malformed file therefore
            // leaves whatever records were read before the error.
            try
            {
                stream = new FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                xmlReader = new System.Xml.XmlTextReader(stream);
                // A null resolver stops the reader from fetching external entities or DTDs that
                // the file refers to.
                xmlReader.XmlResolver = null;

                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        switch (xmlReader.Name)
                        {
                            // ActionData elements are picked up at any depth. Each one goes
                            // through Add, so a record whose ID is already loaded gets a new ID.
                            case "ActionData":
                                aActionData = new ActionData();
                                aActionData.Load(xmlReader);
                                this.Add(aActionData);
                                break;

                        }
                    }
                }
            }
            catch 
            {
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
                xmlReader = null;

                if (stream != null)
                {
                    stream.Close();
                }
            }
            Thread.CurrentThread.CurrentCulture = current;
        }
    }
}
