using System.Windows.Forms;

namespace TorraVia.PluginManager.Interfaces.UI
{
    /// <summary>
    /// This interface is implemented for those creating Input Panel Control Plugins
    /// </summary>
    public interface IInputPanelInterface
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
        /// Get Control
        /// </summary>
        /// <returns>Control</returns>
        Control GetControl();
    }
}
