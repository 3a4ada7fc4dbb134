/*
 * Keeps one ImagePlaneObject per image plane record, reusing existing objects by index and
 * creating new ones only when the data list is longer.
 */
using TorraVia.DataStructures.GlobalObjects;
using SharpDX.Direct3D9;
using System.Collections.Generic;
using System.Drawing;
namespace TorraVia.RenderStructures.GlobalObjects
{
    public class ImagePlaneCollectionObject : List<ImagePlaneObject>
    {
        public void Update(Device device, Color backgroundColor, bool isEmissive, ImagePlaneCollectionData imagePlanes)
        {
            ImagePlaneObject item;
            for (int i = 0; i < imagePlanes.Count; i++)
            {
                if (i < Count)
                {
                    item = this[i];
                }
                else
                {
                    item = new ImagePlaneObject();
                    Add(item);
                }
                // Passes true, so every call also reloads each plane's texture from disk.
                item.Update(device, backgroundColor, isEmissive, imagePlanes[i], true);

            }
            //clear any image planes left over in List
            for (int j = imagePlanes.Count; j < Count; j++)
            {
                // Surplus objects stay in the list and are only cleared, so the list never
                // shrinks.
                this[j].Clear();
            }
        }
    }
}
