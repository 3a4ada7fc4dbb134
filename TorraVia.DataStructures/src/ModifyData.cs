using SharpDX;
using TorraVia.DataStructures.Routes;

namespace TorraVia.DataStructures
{
    /// <summary>
    /// State of the move/rotate tool: the rotation centre and directions, and the routes being modified.
    /// </summary>
    public class ModifyData
    {
        public Vector3 RotationPoint, RotationDirectionFrom, RotationDirectionTo;
        public RouteCollectionData RouteCollection;

        public ModifyData()
        {
            RouteCollection = new RouteCollectionData();
        }
    }
}
