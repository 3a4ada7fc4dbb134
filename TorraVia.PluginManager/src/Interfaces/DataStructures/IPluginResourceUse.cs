namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    /// This contains a breakdown of the total stats in the city into available sources
    /// </summary>
    public interface IPluginResourceUse
    {
        /// <summary>
        /// the breakdown total by pedestrian/local/lorry
        /// </summary>
        /// <param name="ResourceName">The name of the resource</param>
        /// <returns>the breakdown</returns>
        IBasicField GetTotalUseBreakdown(string ResourceName);

        /// <summary>
        /// the lorry breakdown for resource e.g. cement/timber
        /// </summary>
        /// <param name="ResourceName">The name of the resource</param>
        /// <returns>the breakdown</returns>
        IBasicField GetLorryBreakdown(string ResourceName);

        /// <summary>
        /// the pedestrian breakdown for resource by units.
        /// </summary>
        /// <param name="ResourceName">The name of the resource</param>
        /// <returns>the breakdown</returns>
        IBasicField GetPedestrianBreakdown(string ResourceName);

        /// <summary>
        /// the local vehicle breakdown for resource by units.
        /// </summary>
        /// <param name="ResourceName">The name of the resource</param>
        /// <returns>the breakdown</returns>
        IBasicField GetLocalVehicleBreakdown(string ResourceName);
    }
}
