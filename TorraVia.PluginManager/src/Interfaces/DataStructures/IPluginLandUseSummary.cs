namespace TorraVia.PluginManager.Interfaces.DataStructures
{
    /// <summary>
    /// Land use summaries are required to be implemented for a broad set of categories e.g. Both Own (units), Both Lease (units), Residential Own (units), Residential Lease (units), 
    /// Non-res Own (units), Non-res Lease (units), Both Own (floors), Both Lease (floors), Residential Own (floors), Residential Lease (floors), Non res Own (floors), Non res (floors) Lease, Total (floors), 
    /// Resi (floors), Resi Units, Resi Off, Resi hotel, and Resi gq.
    /// </summary>
    public interface IPluginLandUseSummary
    {
        /// <summary>
        /// Get the floor areas for many categories e.g. Both Own (units), Both Lease (units), Residential Own (units), Residential Lease (units), Non-res Own (units), Non-res Lease (units), Both Own (floors), Both Lease (floors), Residential Own (floors), Residential Lease (floors), Non res Own (floors), Non res (floors) Lease, Total (floors), Resi (floors), Resi Units, Resi Off, Resi hotel, and Resi gq.
        /// </summary>
        /// <returns>the floor areas</returns>
        IBasicField GetFloorAreasSummary();

        /// <summary>
        /// Get the block areas for many categories e.g. Both Own (units), Both Lease (units), Residential Own (units), Residential Lease (units), Non-res Own (units), Non-res Lease (units), Both Own (floors), Both Lease (floors), Residential Own (floors), Residential Lease (floors), Non res Own (floors), Non res (floors) Lease, Total (floors), Resi (floors), Resi Units, Resi Off, Resi hotel, and Resi gq.
        /// </summary>
        /// <returns>the block areas</returns>
        IBasicField GetBlockAreasSummary();


    }
}
