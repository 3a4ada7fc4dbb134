using System;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// Indicates that the main program should activate the relevant tool and select the relevant item
    /// </summary>
    public class GoToArguments:EventArgs
    {
        /// <summary>
        /// the target of the Go to Action. This is a sub type of MainDataStructure.City
        /// </summary>
        public object TargetObject;

        /// <summary>
        /// indicates whether the go to target object is a sub division. True or False
        /// </summary>
        public bool isSubdivision;
    }
}
