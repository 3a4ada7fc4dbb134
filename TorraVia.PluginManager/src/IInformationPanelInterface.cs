using System;
using System.Windows.Forms;

namespace TorraVia.PluginManager 
{
    /// <summary>
    /// This Interface must be inplemented for those wanting to create an Information Panel Control Plugins
    /// NOTE: NOT CURRENTLY SUPPORTED
    /// </summary>
    public interface IInformationPanelInterface
    {
        /// <summary>
        /// Read From City Data Struct
        /// </summary>
        /// <param name="data">Data</param>
        void ReadFromDataStructure(object data);

        /// <summary>
        /// Write to City Data Struct
        /// </summary>
        /// <param name="data">Data</param>
        void WriteToDataStructure(object data);

        /// <summary>
        /// Get Panel Insert Index
        /// </summary>
        /// <returns>index</returns>
        int GetPanelInsertIndex();

        /// <summary>
        /// Get Name
        /// </summary>
        /// <returns>name</returns>
        string GetName();

        /// <summary>
        /// Get Control
        /// </summary>
        /// <returns>Control</returns>
        Control GetControl();
    }
}
