namespace TorraVia.PluginManager
{
    /// <summary>
    /// Contains Information about what elements of the UI need to be hidden
    /// </summary>
    public class HideUIElementData
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="aHideLocations">the location of the name that identifies the element that we want to hide</param>
        /// <param name="aHideControlDescription">the name that identifies the element that we want to hide</param>
        public HideUIElementData(HideLocations aHideLocations, string aHideControlDescription)
        {
            // Both values are stored unchecked. HideControlDescription is read together with
            // HideLocation, which picks the area of the UI to search, so the same name in another
            // area is a different element.
            this.HideLocation = aHideLocations;
            this.HideControlDescription = aHideControlDescription;
        }

        /// <summary>
        /// This enum listing a coding of the locations where we know how to access UI elements in order to hide them
        /// </summary>
        public enum HideLocations { MovementPanel, LandUseSettingsForm, CityGridColumns, ResourceUsePanel, OptionsScreen, ReportScreen }

        /// <summary>
        /// the location of the name that identifies the element that we want to hide
        /// </summary>
        public HideLocations HideLocation;

        /// <summary>
        /// the name that identifies the element that we want to hide
        /// </summary>
        public string HideControlDescription;
    }
}
