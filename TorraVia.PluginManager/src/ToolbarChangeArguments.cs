using System;
using System.Collections.Generic;
using System.Linq;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// Arguments that detail the requested changes to main toolbars
    /// (Currently removing of toolbar items is only supported)
    /// </summary>
    public class ToolbarChangeArguments : EventArgs
    {
        /// <summary>
        /// the names of the toolbar items to remove from the toolbar
        /// </summary>
        public List<string> ToolbarItemsToRemove;

        /// <summary>
        /// the names of the toolbars to remove from the main window
        /// </summary>
        public List<string> ToolbarsToRemove;
    }
}
