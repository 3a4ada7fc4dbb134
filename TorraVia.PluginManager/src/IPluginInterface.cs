using System.Collections.Generic;

namespace TorraVia.PluginManager
{
    /// <summary>
    /// This base interface states all plugins inherit from
    /// </summary>
    public interface IPluginInterface
    {
        /// <summary>
        /// Get a listing of the types that the PlugIn Supports
        /// </summary>
        /// <returns>list of supported types as strings</returns>
        List<string> GetSupportedTypes();
    }
    
}
