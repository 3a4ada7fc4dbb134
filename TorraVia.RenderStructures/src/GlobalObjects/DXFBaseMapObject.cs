/*
 * Turns each DXF base map's line routes into Direct3D line vertex buffers and draws them. Update
 * clears the shared VertexBufferCollectionObject and finds the maps that have at least one visible
 * route. It counts the batches of about 5000 routes those maps need and sizes the per-batch
 * line-count and color arrays. It then walks each visible map in contiguous route ranges, and
 * DumpRoutesToVertexBuffer fills the buffer for each range. Render only sets a line color and
 * hands drawing to the collection, so Update must run first.
 */
using TorraVia.DataStructures.GlobalObjects;
using TorraVia.DataStructures.Routes;
using TorraVia.RenderStructures;
using TorraVia.Textures;
using SharpDX;
using SharpDX.Direct3D9;
using System;
namespace TorraVia.RenderStructures.GlobalObjects
{
    public class DXFBaseMapObject
    {
        /// <summary>
        /// Holds one vertex buffer per batch; its NumberOfLines and LineColors arrays are indexed
        /// by the same batch number.
        /// </summary>
        VertexBufferCollectionObject vbDXF; //vb for DXF lines

        public DXFBaseMapObject()
        {
            vbDXF = new VertexBufferCollectionObject();
        }

        public void Update(Device device, DXFBaseMapCollectionData DXFBaseMaps)
        {
            //Update DXF Base Map routes
            if (vbDXF != null)
            {
                // Runs before the early returns below, so batches from an earlier call are cleared
                // even when nothing new is built.
                vbDXF.ClearAll();
            }

            if (DXFBaseMaps.Count <= 0)
            {
                return;
            }

            // Batch size target: a map with 12000 routes needs ceil(12000 / 5000) = 3 batches.
            int nRouterCountMax = 5000;

            int nVertexBufferCount = 0;

            // A map counts as visible if any one of its routes is visible; hidden routes inside a
            // visible map are still written, as zero-length lines.
            bool[] isDXFLayerVisible = new bool[DXFBaseMaps.Count];

            //work out if there are any DXF Layers at all that are visible
            for (int i = 0; i < DXFBaseMaps.Count; i++)
            {
                for (int j = 0; j < DXFBaseMaps[i].Count; j++)
                {
                    if (DXFBaseMaps[i][j].statIsVisible)
                    {
                        isDXFLayerVisible[i] = true;
                        break;
                    }
                }
            }

            //work out how many vertex buffers needed to display all DXF routes
            for (int i = 0; i < DXFBaseMaps.Count; i++)
            {
                if (DXFBaseMaps[i].Count > 0 && isDXFLayerVisible[i])
                {
                    //work out how many vertex buffers
                    nVertexBufferCount += (int)Math.Ceiling((double)DXFBaseMaps[i].Count / (double)nRouterCountMax);
                }
            }

            // Returns before NumberOfLines and LineColors are reallocated, so those arrays keep
            // their previous sizes when nothing is visible.
            if (nVertexBufferCount == 0)
            {
                return;
            }

            //allocate number of routes per vertex buffer
            vbDXF.NumberOfLines = new int[nVertexBufferCount];
            vbDXF.LineColors = new Color[nVertexBufferCount];

            //now dump each DXF base map's routes to vertex buffers
            int nRouteIterator = 0;
            int nStart = 0;
            int nEnd = 0;
            int nVertexBufferCountIterator = 0;
            for (int i = 0; i <= DXFBaseMaps.Count - 1; i++)
            {
                if (isDXFLayerVisible[i] && DXFBaseMaps[i].Count > 0)
                {
                    // Routes per step, derived from the same batch count as above. Example: 12000
                    // routes gives 3 batches and nSpace 4000; because nEnd is inclusive, the
                    // ranges are 0-4000, 4001-8001 and 8002-11999, holding 4001, 4001 and 3998
                    // routes.
                    int nSpace = DXFBaseMaps[i].Count / (int)Math.Ceiling((double)DXFBaseMaps[i].Count / (double)nRouterCountMax);
                    nRouteIterator = 0;
                    do
                    {
                        nStart = nRouteIterator;
                        // nEnd is an inclusive index clamped to the last route, so the final range
                        // stops at the end of the map and ends the loop.
                        nEnd = Math.Min(DXFBaseMaps[i].Count - 1, nRouteIterator + nSpace);
                        DumpRoutesToVertexBuffer(device, DXFBaseMaps[i], nVertexBufferCountIterator, nStart, nEnd);
                        vbDXF.LineColors[nVertexBufferCountIterator] = new Color(DXFBaseMaps[i].LineColor.R, DXFBaseMaps[i].LineColor.G, DXFBaseMaps[i].LineColor.B, DXFBaseMaps[i].LineColor.A);
                        //update vertex buffer count
                        nVertexBufferCountIterator += 1;
                        nRouteIterator = nEnd + 1;
                    } while (nEnd < DXFBaseMaps[i].Count - 1);
                }
            }
        }

        /// <summary>
        /// Writes routes iStartRouteIndex to iEndRouteIndex (inclusive) of one map into batch
        /// iVertexBufferIndex as a line list, two vertices per route, and records that batch's line
        /// count.
        /// </summary>
        void DumpRoutesToVertexBuffer(Device device, DXFBaseMapData DXFBaseMap, int iVertexBufferIndex, int iStartRouteIndex, int iEndRouteIndex)
        {
            vbDXF.NumberOfLines[iVertexBufferIndex] = iEndRouteIndex - iStartRouteIndex + 1;
            int nVertexCount = vbDXF.NumberOfLines[iVertexBufferIndex] * 2;
            if (nVertexCount <= 0)
            {
                return;
            }
            CustomVertex.PositionOnly[] tempVertices = new CustomVertex.PositionOnly[nVertexCount];
            for (int i = 0; i <= vbDXF.NumberOfLines[iVertexBufferIndex] - 1; i++)
            {
                // Hidden routes keep their slot but collapse to a zero-length line at the origin,
                // so vertices 2*i and 2*i+1 always belong to route iStartRouteIndex + i.
                if (DXFBaseMap[iStartRouteIndex + i].statIsVisible)
                {
                    tempVertices[2 * i].Position = DXFBaseMap[iStartRouteIndex + i].fromPosition;
                    tempVertices[2 * i + 1].Position = DXFBaseMap[iStartRouteIndex + i].toPosition;
                }
                else
                {
                    tempVertices[2 * i].Position = new Vector3(0f, 0f, 0f);
                    tempVertices[2 * i + 1].Position = new Vector3(0f, 0f, 0f);
                }
            }
            var tempBuffer = new VertexBuffer(device, nVertexCount * CustomVertex.PositionOnly.StrideSize, Usage.WriteOnly, VertexFormat.Position, Pool.Managed);
            using (var stream = tempBuffer.Lock(0, 0, 0))
            {
                stream.WriteRange(tempVertices);
            }
            tempBuffer.Unlock();

            // Reuses the slot when the collection already has one at this index, otherwise
            // appends; appending lines up only because Update hands out batch indices in order
            // from zero.
            if (iVertexBufferIndex < vbDXF.Count)
            {
                //vb already exists so overwrite
                vbDXF[iVertexBufferIndex] = tempBuffer;
            }
            else
            {
                //vb does not already exist so add
                vbDXF.Add(tempBuffer);
            }
        }

        public void Render(Device device, Effect effect)
        {
            if(vbDXF == null)
            {
                return;
            }
            vbDXF.LineColor = Color.LightGray;
            vbDXF.Render(device, effect);
        }
    }
}
