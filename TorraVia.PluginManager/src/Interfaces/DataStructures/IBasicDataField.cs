using System.Xml;

namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    /// IBasicDataField - Basic data field interface. A basic data story for data input panels with multiple data field types.
    /// </summary>
    public interface IBasicDataField
    {
        string Name { get; set; }
        string Caption { get; set; }
        string StringValue { get; set; }
        /// <summary>
        /// Numeric values are held in SI units; UnitModifier and TimeInterval describe how they are
        /// scaled for display.
        /// </summary>
        double DoubleValueSI { get; set; }
        string MeasurementName { get; set; }
        string DimensionlessUnitName { get; set; }
        Common.UnitModifiers UnitModifier { get; set; }
        Common.TimeIntervals TimeInterval { get; set; }
        Common.BasicFieldTypes FieldType { get; set; }
        bool BoolValue { get; set; }
        bool isEditable { get; set; }
        string Tag { get; set; }

        /// <summary>
        /// Save writes to an XmlTextWriter, but Load here requires an XmlTextReader rather than a
        /// general XmlReader.
        /// </summary>
        void Save(XmlTextWriter writer);
        void Load(XmlTextReader reader);
    }

    #region Interface IPluginDataStructure
    /// <summary>
    ///IPluginDataStructure - Interface to identify Cloned Plugin Data Structures
    /// </summary>
    public partial interface IPluginDataStructure
    {
        void Reset();
    }
    #endregion
}
