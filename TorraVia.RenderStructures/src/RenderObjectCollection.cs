/*
 * List of render objects whose ClearAll calls Clear on each member but leaves the members in the
 * list.
 */
using System.Collections.Generic;

namespace TorraVia.RenderStructures
{
    public class RenderObjectCollection : List<RenderObject>
    {
        public void ClearAll()
        {
            for (int i = 0; i < this.Count; i++)
                this[i].Clear();
        }
    }
}
