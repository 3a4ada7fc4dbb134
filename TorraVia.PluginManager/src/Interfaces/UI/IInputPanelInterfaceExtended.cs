using System;

namespace TorraVia.PluginManager.Interfaces.UI
{
    /// <summary>
    /// Extended Interface for creation of input panels for plugins
    /// </summary>
    public partial interface IInputPanelInterfaceExtended : IInputPanelInterface
    {
        /// <summary>
        /// Called by the main plugin that it is time to read values from the datastructure to the users interface
        /// </summary>
        /// <param name="data">The plugin data</param>
        /// <param name="ChangeEventArgs">the arguments that indicate which things have changed</param>
        void ReadFromDataStructure(object data, object ChangeEventArgs);
    }
}
