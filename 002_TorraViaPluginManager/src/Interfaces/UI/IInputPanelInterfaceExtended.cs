using System;

namespace TorraVia.PluginManager.Interfaces.UI
{
    /// <summary>
    /// Extended Interface for creation of input panels for plugins
    /// </summary>
    public interface IInputPanelInterfaceExtended : IInputPanelInterface
    {
        /// <summary>
        /// event fires when the consequences of a value that any field in the panel has been change
        /// </summary>
        event EventHandler ValueChanged;

        /// <summary>
        /// Called by the main plugin that it is time to read values from the datastructure to the users interface
        /// </summary>
        /// <param name="data">The plugin data</param>
        /// <param name="ChangeEventArgs">the arguments that indicate which things have changed</param>
        void ReadFromDataStructure(object data, object ChangeEventArgs);
    }
}
