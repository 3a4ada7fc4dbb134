/*
 * Declares a Frustum class with only an empty parameterless constructor.
 */
using TorraVia.DataStructures;
using TorraVia.Utils;

namespace TorraVia.RenderStructures
{
    public class Frustum
    {
        #region function Definition

        public Frustum()
        {

        }

        #endregion function Definition
    }
}
