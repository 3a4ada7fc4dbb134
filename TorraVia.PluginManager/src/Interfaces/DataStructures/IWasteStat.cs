namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    /// This interface is implemented when waste stats are to be included.
    /// </summary>
    public interface IWasteStat
    {
        /// <summary>
        /// the minimum storage size for the waste type
        /// </summary>
        /// <returns>the minimum storage size</returns>
        double GetMinuimumStorageSize();

        /// <summary>
        /// Retrieve the waste stats e.g. 100 kg/residential
        /// </summary>
        /// <returns>the waste stat</returns>
        IBasicField GetWasteStat();
    }
}
