using System;

namespace TorraVia.PluginManager 
{
    /// <summary>
    /// Used to determine what classes are potential plugins
    /// </summary>
    [AttributeUsage( AttributeTargets.Class )]
    public class PlugInAttribute : Attribute
    {
        /// <summary>
        /// Default Constuctor
        /// </summary>
        public PlugInAttribute() { }
    }
}
