namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    /// An emission result a plugin computes (element type of IStatsDataStructure.GetEmissionResults).
    /// </summary>
    public interface IEmissionResultStat
    {
    }
}
