using DevExpress.XtraBars;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// This interface is implemented for those wanting to build a toolbar or menu for the main torravia
    /// </summary>
    public interface IToolbarInterface
    {
        /// <summary>
        /// This is the entire Toolbar Control with all Buttons on.
        /// </summary>
        /// <returns>Toolbar control</returns>
        Bar GetToolBarControl();

        /// <summary>
        /// This is a listing of all the Toolbuttons on the Toolbar
        /// </summary>
        /// <returns>Toolbutton Collection</returns>
        BarItems GetBarItems();

        /// <summary>
        /// This is to enable initialisation of plugin dependencies - so set up capabilities that are available to the plugin in working with and reading datastructures etc.
        /// </summary>
        /// <param name="Data">An IPlugInDataStructure </param>
        void ReadFromDataStructure(object Data);
    }
}
