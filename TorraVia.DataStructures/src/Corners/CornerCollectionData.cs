using System.Collections.Generic;

namespace TorraVia.DataStructures.Corners
{
    /// <summary>
    /// Corners of a route, passed through RouteData.GenerateAttributes.
    /// </summary>
    public class CornerCollectionData : List<CornerData>
    {
    }
}
