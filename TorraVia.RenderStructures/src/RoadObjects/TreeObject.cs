/*
 * Declares TreeObject as a RenderObject subclass whose only addition is an empty constructor.
 */
using TorraVia.Utils;
using TorraVia.DataStructures;
using TorraVia.Shaders;

namespace TorraVia.RenderStructures.RoadObjects
{
    public class TreeObject : RenderObject
    {
        #region function definition

        public TreeObject()
        {
        }

        #endregion function definition
    }
}
