using System.Xml;
using TorraVia.PluginManager.Interfaces.Movie;

namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    /// IBasicDataStructure - Basic data structure interface. Holds a list of standard data values. These are used to create input fields on the
    /// DataInputPanel_Shell.
    /// </summary>
    public partial interface IBasicDataStructure
    {
        IBasicDataField this[int i] { get; }
        /// <summary>
        /// Looks a field up by its Name; the integer indexer reads by position, from 0 to Count -
        /// 1.
        /// </summary>
        IBasicDataField this[string FieldName] { get; }
        int Count { get; }
        void Validate(string ValidationParameter1);
        void CopyFrom(IBasicDataStructure fromDataStructure);
        /// <summary>
        /// Save takes an XmlTextWriter while Load takes any XmlReader, so the two signatures
        /// differ.
        /// </summary>
        void Save(XmlTextWriter writer);
        void Load(XmlReader reader);

    }
}
