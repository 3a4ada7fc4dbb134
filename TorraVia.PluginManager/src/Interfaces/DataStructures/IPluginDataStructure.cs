using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    ///  This interface is implemented when a user wants a Plugin
    /// </summary>
    public partial interface IPluginDataStructure
    {
        /// <summary>
        /// Retrieve the list of tone bars
        /// </summary>
        /// <returns>list of toolbar interfaces</returns>
        List<IToolbarInterface> GetToolbars();
        
        /// <summary>
        /// Retrieve the list of general objects (uses a dictionary, the key on the outside is the family designation; the key on the inside is either true if it is a fixed type or no
        /// if it is not a fixed type- we use this to set the name in the main city grid files column etc)
        /// This interface method is used when a user is setting up general objects that use land
        /// </summary>
        /// <returns>list of general objects (uses a dictionary, the key on the outside is the family designation; the key on the inside is either true if it is a fixed type or no if it is not a fixed type- we use this to set the name in the main city grid files column etc)</returns>
        Dictionary<String, Dictionary<String,Boolean>> GetLandGeneralObjects();

        /// <summary>
        /// Retrieve the list of general objects (uses a dictionary, the key on the outside is the family designation; the key on the inside is either true if it is a fixed type or no
        /// if it is not a fixed type- we use this to set the name in the main city grid files column etc)
        /// This interface method is used when a user is setting up general objects that only have one level
        /// </summary>
        /// <returns>list of general objects (uses a dictionary, the key on the outside is the family designation; the key on the inside is either true if it is a fixed type or no if it is not a fixed type- we use this to set the name in the main city grid files column etc)</returns>
        Dictionary<String, Boolean> GetGeneralObjects();
        
        /// <summary>
        /// Get the Streets System
        /// This interface method is used when a user is setting up street objects
        /// </summary>
        /// <returns>the Streets System</returns>
        IStreetsSystem GetStreetsSystem();
    }
}
