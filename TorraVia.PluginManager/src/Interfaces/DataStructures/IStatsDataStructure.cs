using System;
using System.Collections.Generic;
using TorraVia.PluginManager.Interfaces.DataStructures;

namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    /// This is the interface which must be implemented to support Statistics
    /// </summary>
    public partial interface IStatsDataStructure
    {
        /// <summary>
        /// This function returns a list of the outputs the city stats is computing
        /// </summary>
        /// <returns>the outputs</returns>
        List<IBasicField> GetOutputs();

        /// <summary>
        /// This function returns a list of trip summary information the city stats is computing
        /// </summary>
        /// <returns>the trip summary</returns>
        List<IBasicField> GetTripSummary();

        /// <summary>
        /// This function returns a list of parking summary information the city stats is computing
        /// </summary>
        /// <returns>the parking summary</returns>
        List<IBasicField> GetParkingSummary();

        /// <summary>
        /// This function returns a list of person trip summary information the city stats is computing
        /// </summary>
        /// <returns>the person trip summary</returns>
        List<IBasicField> GetPersonTripSummary();

        /// <summary>
        /// This function returns a list of resource use summary information the city stats is computing
        /// </summary>
        /// <returns>the resource use summary</returns>
        List<IPluginResourceUse> GetResourceUses();

        /// <summary>
        /// This function returns a list of the land use summaries the city stats is computing
        /// </summary>
        /// <returns>the land use summaries</returns>
        IPluginLandUseSummary GetLandUseSummary();

        /// <summary>
        /// This function returns a list of waste stats that the plugin is computing
        /// </summary>
        /// <returns>the waste stats</returns>
        List<IWasteStat> GetWasteStats();

        /// <summary>
        /// This function returns a list of emission stats that the plugin is computing
        /// </summary>
        /// <returns>the emissions</returns>
        List<IEmissionResultStat> GetEmissionResults();

        /// <summary>
        /// This function allows a direct access to a particular field in the outputs. You need to pass the field name in this case.
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <returns>the particular basic field</returns>
        IBasicField SearchForOutputField(String fieldName);

        /// <summary>
        /// This indicates whether the stat could be computed. This initializes to false when PreComputeing is called and must be passed to true when PostComputeing is called, if the plugin is computing stats.
        /// </summary>
        /// <returns>true or false</returns>
        bool GetAreComputeStatsSuccessful();
    }
}
