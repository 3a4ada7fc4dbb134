using System;

namespace TorraVia.PluginManager.Interfaces.UI
{
    /// <summary>
    /// EventArguments for a value change - Used currently for Output and Information Panels on Plugin
    /// If any of the bools are true then that part of the datastructure has changed.
    /// </summary>
    public class ValueChangeArguments : EventArgs
    {
        /// <summary>
        /// Geometry Changed
        /// </summary>
        public bool isGeometryChanged;

        /// <summary>
        /// Appearance Changed
        /// </summary>
        public bool isAppearanceChanged;

        /// <summary>
        /// Stats Changed
        /// </summary>
        public bool isStatsParametersChanged;

        /// <summary>
        /// Info Only Changed
        /// </summary>
        public bool isInfoOnlyChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aisGeometryChanged">Geometry Changed</param>
        /// <param name="aisAppearanceChanged">Appearance Changed</param>
        /// <param name="aisStatsParametersChanged">Stats Changed</param>
        /// <param name="aisInfoOnlyChanged">Info Only Changed</param>
        public ValueChangeArguments(bool aisGeometryChanged, bool aisAppearanceChanged, bool aisStatsParametersChanged, bool aisInfoOnlyChanged)
        {
            // The flags are independent: any number can be true, and all false is allowed. This
            // class serves Output and Information Panels. ValueChangedArguments carries the
            // toolbox flags, including network reparse.
            this.isGeometryChanged = aisGeometryChanged;
            this.isAppearanceChanged = aisAppearanceChanged;
            this.isStatsParametersChanged = aisStatsParametersChanged;
            this.isInfoOnlyChanged = aisInfoOnlyChanged;
        }
    }
}
