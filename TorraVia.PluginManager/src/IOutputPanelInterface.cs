using System.Windows.Forms;
using System.Drawing;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// This Interface must be implemented for those wishing to create Output Panels
    /// </summary>
    public interface IOutputPanelInterface
    {
        /// <summary>
        /// Read from City Data Struct
        /// </summary>
        /// <param name="data">Data</param>
        void ReadFromDataStructure(object data);

        /// <summary>
        /// Write to City Data Struct
        /// </summary>
        /// <param name="data">Data</param>
        void WriteToDataStructure(object data);

        /// <summary>
        /// Where the OutPut Panel is Inserted in TorraVia Output Panel Control
        /// (0-indexed)
        /// </summary>
        /// <returns>index</returns>
        int GetPanelInsertIndex();

        /// <summary>
        /// Get Name
        /// </summary>
        /// <returns>name</returns>
        string GetName();

        /// <summary>
        /// Optional Tab Icon
        /// </summary>
        /// <returns>Image</returns>
        Bitmap GetTabBitmap();

        /// <summary>
        /// Get Control
        /// </summary>
        /// <returns>Control</returns>
        Control GetControl();

    }
}
