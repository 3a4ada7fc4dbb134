/*
 * Holds five scalar import options, which Copy, Save and Load handle as one XML element, plus
 * three lists of ID mappings that none of those methods touch.
 */
using System.Collections.Generic;
using System.Xml;

using TorraVia.Utils;

namespace TorraVia.DataStructures.Settings
{
    /// <summary>
    /// Options for importing another TorraVia model: the zero point to use, and whether to bring in
    /// the model and the defaults.
    /// </summary>
    public class SettingsImportTorraViaData
    {
        public bool isImportTorraViaUseUrbZeroPoint = true;
        /// <summary>
        /// Only X and Y are stored; this class has no Z component for the import zero point.
        /// </summary>
        public float ImportTorraViaZeroPointX;
        public float ImportTorraViaZeroPointY;
        public bool isImportTorraViaModel = true;
        public bool isImportTorraViaDefaults = false;        
        /// <summary>
        /// These three lists are not copied, saved or loaded by this class, so a save and load
        /// round trip loses them.
        /// </summary>
        public List<GroupPhaseMapping> groupMappings = new List<GroupPhaseMapping>();
        public List<GroupPhaseMapping> phaseMappings = new List<GroupPhaseMapping>();
        public List<LandUseMapping> landUseMappings = new List<LandUseMapping>();

        /// <summary>
        /// Pairs a fileID with a mainID. The type serves both groupMappings and phaseMappings, and
        /// the constructor always overwrites the -1 defaults.
        /// </summary>
        public class GroupPhaseMapping
        {
            public long fileID = -1;
            public long mainID = -1;

            public GroupPhaseMapping(long fileID, long mainID)
            {
                this.fileID = fileID;
                this.mainID = mainID;
            }
        }

        /// <summary>
        /// Adds an isTargetCustomID flag to the same fileID and mainID pair; the constructor sets
        /// all three fields.
        /// </summary>
        public class LandUseMapping
        {
            public long fileID = -1;
            public bool isTargetCustomID = true;
            public long mainID = -1;

            public LandUseMapping(long fileID, bool isTargetCustomID, long mainID)
            {
                this.fileID = fileID;
                this.isTargetCustomID = isTargetCustomID;
                this.mainID = mainID;
            }
        }


        /// <summary>
        /// Copies only the five scalar options; the target's mapping lists stay as they were.
        /// </summary>
        public static void Copy(SettingsImportTorraViaData fromSettingsImportTorraViaData, SettingsImportTorraViaData toSettingsImportTorraViaData)
        {
            toSettingsImportTorraViaData.isImportTorraViaUseUrbZeroPoint = fromSettingsImportTorraViaData.isImportTorraViaUseUrbZeroPoint;
            toSettingsImportTorraViaData.ImportTorraViaZeroPointX = fromSettingsImportTorraViaData.ImportTorraViaZeroPointX;
            toSettingsImportTorraViaData.ImportTorraViaZeroPointY = fromSettingsImportTorraViaData.ImportTorraViaZeroPointY;
            toSettingsImportTorraViaData.isImportTorraViaModel = fromSettingsImportTorraViaData.isImportTorraViaModel;
            toSettingsImportTorraViaData.isImportTorraViaDefaults = fromSettingsImportTorraViaData.isImportTorraViaDefaults;
        }
        #region --- Save/Load Settings ---
        /// <summary>
        /// Booleans are written as "True" or "False", which bool.Parse in Load accepts. The float
        /// zero point uses the current culture's number format.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("SettingsImportTorraViaData");

            writer.WriteAttributeString("isImportTorraViaUseUrbZeroPoint", isImportTorraViaUseUrbZeroPoint.ToString());
            writer.WriteAttributeString("ImportTorraViaZeroPointX", ImportTorraViaZeroPointX.ToString());
            writer.WriteAttributeString("ImportTorraViaZeroPointY", ImportTorraViaZeroPointY.ToString());
            writer.WriteAttributeString("isImportTorraViaModel", isImportTorraViaModel.ToString());
            writer.WriteAttributeString("isImportTorraViaDefaults", isImportTorraViaDefaults.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// A missing or malformed attribute makes Parse throw, and the empty catch stops loading at
        /// that point. Fields read before it keep their new values and later ones keep their
        /// previous values.
        /// </summary>
        public void Load(XmlReader reader)
        {
            try
            {
                isImportTorraViaUseUrbZeroPoint = bool.Parse(reader["isImportTorraViaUseUrbZeroPoint"]);

                ImportTorraViaZeroPointX = float.Parse(reader["ImportTorraViaZeroPointX"]);
                ImportTorraViaZeroPointY = float.Parse(reader["ImportTorraViaZeroPointY"]);
                isImportTorraViaModel = bool.Parse(reader["isImportTorraViaModel"]);

                isImportTorraViaDefaults = bool.Parse(reader["isImportTorraViaDefaults"]);
            }
            catch
            {
            }
        }
        #endregion
    }
}
