using System;
using DevExpress.XtraBars;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// Command to Add a  the main torravia control
    /// </summary>
    public class AdditionalTorraViaCommand
    {
        /// <summary>
        /// Command index
        /// </summary>
        public int index;

        /// <summary>
        /// Name of the command
        /// </summary>
        public string name;

        /// <summary>
        /// Is Start of Group
        /// </summary>
        public bool isBeginGroup;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public AdditionalTorraViaCommand()
        {
        }

        /// <summary>
        /// Constructor to set Defaults
        /// </summary>
        /// <param name="index">command index</param>
        /// <param name="name">Command name</param>
        /// <param name="isBeginGroup">Begin Group?</param>
        public AdditionalTorraViaCommand(int index, string name, bool isBeginGroup)
        {
            // Values are stored as given. The parameterless constructor leaves name null, index 0
            // and isBeginGroup false.
            this.index = index;
            this.name = name;
            this.isBeginGroup = isBeginGroup;
        }
    }

    /// <summary>
    /// Main Menu Link
    /// </summary>
    public class MainMenuLink
    {
        /// <summary>
        /// Link Bar
        /// </summary>
        public BarItem barItem;

        /// <summary>
        /// Parent Menu Section
        /// </summary>
        public string parentMenuSectionName;

        /// <summary>
        /// Insertion index
        /// </summary>
        public int insertIndex;

        /// <summary>
        /// Caption
        /// </summary>
        public string caption;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MainMenuLink()
        {
        }

        /// <summary>
        /// Constructor with Default Values
        /// </summary>
        /// <param name="barItem">Item to Insert</param>
        /// <param name="parentMenuSectionName">Parent Section</param>
        /// <param name="insertIndex">Index</param>
        /// <param name="caption">Caption</param>
        public MainMenuLink(BarItem barItem, string parentMenuSectionName, int insertIndex, string caption)
        {
            // barItem is kept by reference, so later changes to the item show through this link.
            // Nothing is validated, and the parameterless constructor leaves every reference null
            // and insertIndex 0.
            this.barItem = barItem;
            this.parentMenuSectionName = parentMenuSectionName;
            this.insertIndex = insertIndex;
            this.caption = caption;
        }
    }
}
