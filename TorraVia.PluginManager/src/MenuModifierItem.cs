using System.Windows.Forms;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// class to hold menu item name and the requested operation to apply to that menu item
    /// </summary>
    public class MenuModifierItem
    {
        /// <summary>
        /// the name of the menu item
        /// </summary>
        public string name;

        /// <summary>
        /// if hideItem == true then this argument is ignored
        /// </summary>
        public string newCaption;
        
        /// <summary>
        /// if hide item == true then the menu item should be hidden
        /// </summary>
        public bool isHideItem;

        /// <summary>
        /// if shortcut == none then the shortcut should be removed from the menu item
        /// </summary>
        public Shortcut newShortcut;


    }
}
