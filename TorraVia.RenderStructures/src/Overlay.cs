/*
 * Holds a screen-space textured quad, 100 pixels square with its corner at (10, 100), and draws it
 * as a two-triangle strip.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using TorraVia.Textures;

namespace TorraVia.RenderStructures
{
    public class Overlay
    {
        public const float OVERLAY_SIZE = 100;
        const float OFFSET_X = 10;
        const float OFFSET_Y = 100;
  
        private VertexBuffer VertexBufferOverlay;

        public Overlay(Device device)
        {
            // Pre-transformed vertices are in pixel coordinates with rhw 1, so no world, view or
            // projection transform applies; four of the six slots are written.
            VertexBufferOverlay = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 6, device,
                Usage.WriteOnly, CustomVertex.TransformedTextured.Format, Pool.Managed);
            GraphicsStream stm = VertexBufferOverlay.Lock(0, 0, 0);
            stm.Write(new CustomVertex.TransformedTextured(OFFSET_X, OFFSET_Y + OVERLAY_SIZE, 0, 1, 0, 1));
            stm.Write(new CustomVertex.TransformedTextured(OFFSET_X + OVERLAY_SIZE, OFFSET_Y + OVERLAY_SIZE, 0, 1, 1, 1));
            stm.Write(new CustomVertex.TransformedTextured(OFFSET_X, OFFSET_Y, 0, 1, 0, 0));
            stm.Write(new CustomVertex.TransformedTextured(OFFSET_X + OVERLAY_SIZE, OFFSET_Y, 0, 1, 1, 0));
            VertexBufferOverlay.Unlock();
        }

        public void Render(Device device)
        {
            device.SetStreamSource(0, VertexBufferOverlay, 0);
            device.VertexFormat = CustomVertex.TransformedTextured.Format;
            // Sets no texture, so the quad samples whatever texture the device has bound.
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }
    }
}
