using System;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// Value Changed Argument Class for Tool Box Plugins (Not Used for Output and Information Panels)
    /// Used when indicating that the data has changed
    /// When set to true means that the values have changed in that particular way
    /// </summary>
    public class ValueChangedArguments : EventArgs
    {
        /// <summary>
        /// Value changed that affects only info
        /// </summary>
        public bool isInfoOnlyChanged;

        /// <summary>
        /// Value changed that affects statistics computation only
        /// </summary>
        public bool isStatsChanged;

        /// <summary>
        /// Value changed that affects appearance only
        /// </summary>
        public bool isAppearanceChanged;

        /// <summary>
        /// Value changed that affects geometry
        /// </summary>
        public bool isGeometryChanged;

        /// <summary>
        /// Network Reparsing is required
        /// </summary>
        public bool isNetworkReparseRequired;
    }
}
