using System.Collections.Generic;

namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    /// This is an interface which is implemented when setting the base and site streets types for streets in Streets GO
    /// </summary>
    public interface IStreetsSystem
    {
        /// <summary>
        /// the base types of paths and streets
        /// </summary>
        /// <returns>the base types of paths and streets</returns>
        List<string> GetBasePathTypes();

        /// <summary>
        /// the site types of paths and streets
        /// </summary>
        /// <returns>the site types of paths and streets</returns>
        List<string> GetSitePathTypes();

        /// <summary>
        /// Get the default base type for new streets
        /// </summary>
        /// <returns>the default base type for new streets</returns>
        string GetDefaultBasePathType();

        /// <summary>
        /// Get the default site type for new streets
        /// </summary>
        /// <returns>the default site type for new streets</returns>
        string GetDefaultSitePathType();
    }
}
