/*
 * Keeps one shared list of named settings folders, each referring to settings entries by type and
 * ID, and stores that list in an XML file. Load reads the file under the invariant culture and
 * replaces the list. It skips folders that fail to parse and gives any folder whose ID is already
 * taken a new ID from NewFolderID. Save writes the list back under the same culture.
 * FolderIDExists, GetFolderFromID and GetNewFolderName all scan the folders list linearly.
 * Instance creates the shared object on first use, but the public constructor still allows
 * separate instances.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

namespace TorraVia.DataStructures.Settings
{
    public class SettingsFolderDatabase
    {
        /// <summary>
        /// Load clears and refills this list, and Save writes it in list order.
        /// </summary>
        public List<SettingsFolderData> folders = new List<SettingsFolderData>();

        #region --- Singleton ---
        private static SettingsFolderDatabase instance;

        public SettingsFolderDatabase()
        {
        }

        public static SettingsFolderDatabase Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SettingsFolderDatabase();
                }
                return instance;
            }
        }        
        #endregion

        public bool FolderIDExists(long ID)
        {
            foreach (SettingsFolderData folder in folders)
            {
                if (ID == folder.ID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Draws IDs from 300000000 to 399999999 (NextDouble is below 1 and the cast truncates) and
        /// returns the first one no folder uses. After 101 draws it returns the last one drawn,
        /// whether or not that one is free.
        /// </summary>
        public long NewFolderID()
        {
            // Two Random objects seeded in the same tick give the same sequence. The
            // FolderIDExists check still moves past values already in the list.
            Random rRandom = new Random(Environment.TickCount + 100000);

            long ID = 0;
            for (int i = 0; i <= 100; i++)
            {
                ID = 300000000 + (long)(100000000 * rRandom.NextDouble());
                if (!FolderIDExists(ID)) 
                    break;
            }
            return ID;
        }

        /// <summary>
        /// Returns the first folder with a matching ID, or null if there is none.
        /// </summary>
        public SettingsFolderData GetFolderFromID(long ID)
        {
            for (int i = 0; i < folders.Count; i++)
            {
                if (folders[i].ID == ID)
                    return folders[i];
            }
            return null;
        }


        /// <summary>
        /// Tries "Custom Settings Folder 1" through "Custom Settings Folder 99" in order and
        /// returns the first name no folder has. For example, with folders 1 and 2 present it
        /// returns number 3. If all 99 are taken, it returns the name ending in 99.
        /// </summary>
        public string GetNewFolderName()
        {
            string stNewFolderName = "Custom Settings Folder 1";
            for (int iFolderNumber = 1; iFolderNumber < 100; iFolderNumber++)
            {
                stNewFolderName = "Custom Settings Folder " + iFolderNumber.ToString();
                bool isFound = false;
                for (int ifolders = 0; ifolders < folders.Count; ifolders++)
                {
                    if (folders[ifolders].Name == stNewFolderName)
                    {
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                {
                    return stNewFolderName;
                }
            }
            return stNewFolderName;
        }

        public void Load(string FileName)
        {
            FileStream fileHandle = null;
            XmlTextReader xmlWriter = null;

            // The nested Load methods parse with the current culture, so it is set to invariant
            // for the read and restored afterwards on both the success and failure paths.
            CultureInfo savedCI = Thread.CurrentThread.CurrentCulture;
            CultureInfo newCI = CultureInfo.InvariantCulture;  //neutral English culture
            Thread.CurrentThread.CurrentCulture = newCI;
            try
            {
                fileHandle = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                xmlWriter = new XmlTextReader(fileHandle);
                // With a null resolver the reader does not fetch external resources that the
                // document refers to.
                xmlWriter.XmlResolver = null;

                // The list is cleared only after the file has opened, so a missing file leaves the
                // current folders in place.
                folders.Clear();

                while (xmlWriter.Read())
                {
                    // Only SettingsFolderData elements are handled at this level; each folder's
                    // own Load reads its entries.
                    if ((xmlWriter.NodeType == XmlNodeType.Element) && (xmlWriter.Name == "SettingsFolderData"))
                    {
                        SettingsFolderData settingsFolderData = new SettingsFolderData();
                        // A folder whose attributes fail to parse is dropped without notice, and
                        // reading moves on to the next folder.
                        try
                        {
                            settingsFolderData.Load(xmlWriter);
                            // Folder IDs stay unique in the list: a duplicate ID read from the
                            // file is replaced, and the folder is still kept.
                            if (FolderIDExists(settingsFolderData.ID))
                                settingsFolderData.ID = NewFolderID();
                            folders.Add(settingsFolderData);
                        }
                        catch { }
                    }
                }

                if (xmlWriter != null)
                    xmlWriter.Close();
                xmlWriter = null;

                if (fileHandle != null)
                    fileHandle.Close();
            }
            catch
            {
                // If reading fails part way through, the folders added so far are kept.
                if (xmlWriter != null)
                    xmlWriter.Close();
                xmlWriter = null;

                if (fileHandle != null)
                    fileHandle.Close();
            }

            Thread.CurrentThread.CurrentCulture = savedCI;
        }


        /// <summary>
        /// Overwrites the file. Failures are passed on to the caller; a partly written file may
        /// remain.
        /// </summary>
        public void Save(string FileName)
        {
            // Written under the invariant culture to match Load, so numbers use the same format in
            // both directions.
            XmlTextWriter writer = null;
            CultureInfo savedCI = Thread.CurrentThread.CurrentCulture;

            CultureInfo newCI = CultureInfo.InvariantCulture;  //neutral English culture
            Thread.CurrentThread.CurrentCulture = newCI;
            try
            {
                writer = new XmlTextWriter(FileName, null);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument(false);

                // Header comments only; Load skips every node that is not an element.
                writer.WriteComment("TorraVia Settings Folders Database version " + Application.ProductVersion);
                writer.WriteComment("Created " + DateTime.Now.ToLongDateString());

                // The root element holds one SettingsFolderData element per folder, in list order.
                writer.WriteStartElement("SettingsFolderDatabase");

                for (int i = 0; i < folders.Count; i++)
                {
                    folders[i].Save(writer);
                }

                writer.WriteEndElement();

                if (writer != null)
                    writer.Close();
            }
            catch
            {
                if (writer != null)
                    writer.Close();
                // The culture is restored before rethrowing, so the caller runs under its own
                // culture again.
                Thread.CurrentThread.CurrentCulture = savedCI;
                throw;
            }
            writer = null;

            Thread.CurrentThread.CurrentCulture = savedCI;
        }

        /// <summary>
        /// A named folder that holds a display expand flag and the list of entries it refers to.
        /// </summary>
        public class SettingsFolderData
        {
            public string Name = "";
            public long ID = -1;
            public bool isExpanded = true;

            public List<SettingsEntryData> settingsEntries = new List<SettingsEntryData>();

            /// <summary>
            /// Matches on ID and entry type together, so the same ID under a different type counts
            /// as a different entry.
            /// </summary>
            public bool ContainsSetting(SettingsEntryData aSettingsEntryData)
            {
                for (int i = 0; i < settingsEntries.Count; i++)
                {
                    if ((settingsEntries[i].ID == aSettingsEntryData.ID) &&
                        (settingsEntries[i].SettingsEntryType == aSettingsEntryData.SettingsEntryType))
                    {
                        return true;
                    }
                }
                return false;
            }

            public void Save(XmlTextWriter writer)
            {
                writer.WriteStartElement("SettingsFolderData");

                writer.WriteAttributeString("Name", Name);
                writer.WriteAttributeString("ID", ID.ToString());
                writer.WriteAttributeString("isExpanded", isExpanded.ToString());

                for (int i = 0; i < settingsEntries.Count; i++)
                {
                    settingsEntries[i].Save(writer);
                }

                writer.WriteEndElement();
            }

            /// <summary>
            /// Attributes are parsed before the entries are cleared. A bad ID or isExpanded value
            /// therefore throws with the old entries intact, and the database Load then drops the
            /// folder.
            /// </summary>
            public void Load(XmlReader reader)
            {
                Name = reader["Name"];
                ID = long.Parse(reader["ID"]);
                isExpanded = bool.Parse(reader["isExpanded"]);

                settingsEntries.Clear();

                // ReadSubtree limits the scan to this folder's element and its descendants, so
                // entries belonging to later folders are not picked up. The first node it returns
                // is the folder element itself, which the name check skips.
                reader = reader.ReadSubtree();
                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "SettingsEntryData"))
                    {
                        SettingsEntryData settingsEntryData = new SettingsEntryData();
                        try
                        {
                            settingsEntryData.Load(reader);
                            settingsEntries.Add(settingsEntryData);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// A reference to one setting, made of its kind and its ID only.
        /// </summary>
        public class SettingsEntryData
        {
            public enum SettingsEntryTypes
            {
                Route,
                BlockDefault,
                BlockCustom,
                CityItemFile,
                CityItemEmbedded,
                Tree
            }

            public SettingsEntryTypes SettingsEntryType;
            public long ID = -1;

            public void Save(XmlTextWriter writer)
            {
                writer.WriteStartElement("SettingsEntryData");

                // Stored as the enum member name, for example "BlockCustom", which Load matches
                // back by name.
                writer.WriteAttributeString("SettingsEntryType", Enum.GetName(typeof(SettingsEntryTypes), SettingsEntryType));
                writer.WriteAttributeString("ID", ID.ToString());

                writer.WriteEndElement();
            }

            /// <summary>
            /// The name comparison is case-sensitive. If no member matches, including when the
            /// attribute is missing, SettingsEntryType keeps its current value, which is Route for
            /// a new instance.
            /// </summary>
            public void Load(XmlReader reader)
            {
                foreach (var category in Enum.GetValues(typeof(SettingsFolderDatabase.SettingsEntryData.SettingsEntryTypes)))
                {
                    if (Enum.GetName(typeof(SettingsFolderDatabase.SettingsEntryData.SettingsEntryTypes), category) == reader["SettingsEntryType"])
                    {
                        SettingsEntryType = (SettingsFolderDatabase.SettingsEntryData.SettingsEntryTypes)category;
                    }
                }

                // A missing or malformed ID throws; the folder's Load catches the exception and
                // skips this entry.
                ID = long.Parse(reader["ID"]);
            }
        }

    }
}
