using System;
using System.Collections.Generic;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// General Interface for IPluginManagers
    /// 
    /// Note that all plugin dependencies should be loaded in the constructor of the plugin.
    /// </summary>
    /// 
    /// <typeparam name="T">Plugin Base Type</typeparam>
    public interface IPluginManager<T>
    {
        /// <summary>
        /// Retrieve list of type names understood by the plugin manager.
        /// </summary>
        /// 
        /// <returns>Return a list of the type names understood by the manager.</returns>
        List<string> GetSupportedTypes();

        /// <summary>
        /// Retrieve a static instance of a class which implements the plugins.
        /// </summary>
        /// 
        /// <param name="type">An understood type</param>
        /// 
        /// <returns>An instance of a class which implements the plugin</returns>
        T GetInstance(string type);
    }
}
