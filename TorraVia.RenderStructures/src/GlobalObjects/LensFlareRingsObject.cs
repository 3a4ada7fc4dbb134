/*
 * Draws a lens flare as nine camera-independent square billboards spread along the line from the
 * screen centre towards the sun, all in one Render call per frame. It first checks that the
 * textures exist and that a square of side sizeFlare around sunPosition crosses the view pyramid,
 * then places each billboard at a fraction of the screen-centre-to-sun offset. The quads are
 * rebuilt into a fresh dynamic vertex buffer every call, drawn with additive blending, and the
 * blend states are reset to standard alpha blending afterwards.
 */
using System;
using SharpDX.Direct3D9;
using SharpDX;
using TorraVia.Textures;
using TorraVia.DataStructures;
using TorraVia.Utils;

namespace TorraVia.RenderStructures.GlobalObjects
{
    public class LensFlareRingsObject
    {
        public bool isVisible = true;
        /// <summary>
        /// World-space position, used for the visibility test and for placing every flare element;
        /// its own direction from the world origin also sets the orientation of the test square.
        /// </summary>
        public Vector3 sunPosition = new Vector3(0f, 1000f, 200f);
        Color lensFlareColor = Color.White;
        /// <summary>
        /// Side length in world units of the visibility square and the base for every element size,
        /// so a value of 1000 gives element sides from 150 to 1000.
        /// </summary>
        public float sizeFlare = 1000f;
        /// <summary>
        /// Kept between calls only so the previous frame's buffer can be disposed at the start of
        /// the next buffer build; the last buffer created stays alive in this field.
        /// </summary>
        VertexBuffer vb;
        public void Render(Device device)
        {
            // Nothing is drawn, and no device state is touched, unless both textures are loaded.
            if (isVisible == false || TextureManager.Instance.LensFlareOnionTexture == null || TextureManager.Instance.LensFlareBurstTexture == null)
                return;

            //Calculate display pyramid corners
            Vector3 viewPosition = ViewPoint.Instance.Position;
            // Rays through the four viewport corners form the view pyramid used by the culling
            // test below.
            Vector3 viewDirectionTopLeft = ViewPoint.Instance.GetDirectionFromScreenCoords(device, device.Viewport.X, device.Viewport.Y);
            Vector3 viewDirectionTopRight = ViewPoint.Instance.GetDirectionFromScreenCoords(device, device.Viewport.Width + device.Viewport.X, device.Viewport.Y);
            Vector3 viewDirectionBottomRight = ViewPoint.Instance.GetDirectionFromScreenCoords(device, device.Viewport.Width + device.Viewport.X, device.Viewport.Height + device.Viewport.Y);
            Vector3 viewDirectionBottomLeft = ViewPoint.Instance.GetDirectionFromScreenCoords(device, device.Viewport.X, device.Viewport.Height + device.Viewport.Y);
            //Calculate the four corners of the round lenflare, so that we can remove it if it is outside the pyramid.
            Vector3 v1 = -Vector3.UnitZ;
            Vector3 axis;
            Vector3 axis2;

            // The square is oriented from sunPosition's direction as seen from the world origin,
            // not from the eye.
            axis = Vector3.Normalize(sunPosition);
            axis2 = Vector3.Cross(v1, axis);
            // When sunPosition lies on the Z axis, for example (0,0,500), the cross product with
            // -Z is zero, so a fixed X axis is used instead of normalising a zero vector.
            if (Math.Abs(axis2.X) + Math.Abs(axis2.Y) + Math.Abs(axis2.Z) < 0.0001f)
                axis2 = new Vector3(1f, 0f, 0f);
            else
                axis2.Normalize();
            // For the default (0,1000,200), axis2 comes out as (1,0,0) and axis3 as about
            // (0,-0.196,0.981), two unit vectors perpendicular to the sun direction.
            Vector3 axis3 = Vector3.Cross(axis2, axis);
            if (Math.Abs(axis3.X) + Math.Abs(axis3.Y) + Math.Abs(axis3.Z) < 0.0001f)
                axis3 = new Vector3(0f, 1f, 0f);
            else
                axis3.Normalize();
            // The corners run in order around the square, so points 0–2 and 1–3 are its two
            // diagonals.
            Vector3[] points = new Vector3[4];
            points[0] = new Vector3(sunPosition.X + (-axis2.X - axis3.X) * sizeFlare * 0.5f, sunPosition.Y + (-axis2.Y - axis3.Y) * sizeFlare * 0.5f, sunPosition.Z + (-axis2.Z - axis3.Z) * sizeFlare * 0.5f);
            points[1] = new Vector3(sunPosition.X + (axis2.X - axis3.X) * sizeFlare * 0.5f, sunPosition.Y + (axis2.Y - axis3.Y) * sizeFlare * 0.5f, sunPosition.Z + (axis2.Z - axis3.Z) * sizeFlare * 0.5f);
            points[2] = new Vector3(sunPosition.X + (axis2.X + axis3.X) * sizeFlare * 0.5f, sunPosition.Y + (axis2.Y + axis3.Y) * sizeFlare * 0.5f, sunPosition.Z + (axis2.Z + axis3.Z) * sizeFlare * 0.5f);
            points[3] = new Vector3(sunPosition.X + (-axis2.X + axis3.X) * sizeFlare * 0.5f, sunPosition.Y + (-axis2.Y + axis3.Y) * sizeFlare * 0.5f, sunPosition.Z + (-axis2.Z + axis3.Z) * sizeFlare * 0.5f);
            //now test against the display pyramid
            if (Intersections.IntervalPartiallyInsidePyramid(points[0], points[2], viewPosition, viewDirectionTopLeft,
                viewDirectionTopRight, viewDirectionBottomRight, viewDirectionBottomLeft) == false &&
                Intersections.IntervalPartiallyInsidePyramid(points[1], points[3], viewPosition, viewDirectionTopLeft,
                viewDirectionTopRight, viewDirectionBottomRight, viewDirectionBottomLeft) == false)
                return; //sun circle outside view display pyramid, do not render.

            //Material
            Material m = new Material();
            // All lighting channels take the same colour, so lit vertices keep one tint.
            m.Diffuse = lensFlareColor;
            m.Ambient = m.Diffuse;
            m.Specular = m.Diffuse;
            device.Material = m;
            //Calculate positions and sizes of lensflare centroids   
            Vector3 eye = ViewPoint.Instance.Position;
            Vector3 sunVector = Vector3.Subtract(sunPosition, eye);

            // The screen-centre ray is scaled to the sun's distance, so middlePoint and sunVector
            // have equal length.
            Vector3 middlePoint = ViewPoint.Instance.GetDirectionFromScreenCoords(device, device.Viewport.X + device.Viewport.Width * 0.5f, device.Viewport.Y + device.Viewport.Height * 0.5f);
            middlePoint.Normalize();
            middlePoint = Vector3.Multiply(middlePoint, sunVector.Length()); //middle of screen point
            // ptvec is the offset from the screen-centre point to the sun. A factor of 1 would
            // land on the sun, 0 on the screen centre, and negative factors on the opposite side.
            // If the sun is at the centre, ptvec is about zero and every element falls on the sun.
            Vector3 ptvec = Vector3.Subtract(sunVector, middlePoint);
            // The last burstCount entries of positions and sizes are drawn with the burst texture
            // and the rest with the onion texture, so that split depends on the order of the
            // arrays.
            int count = 9;
            int burstCount = 3;
            Vector3[] positions = new Vector3[count];
            float[] sizes = new float[count];
            positions[0] = Vector3.Add(eye, Vector3.Add(middlePoint, Vector3.Multiply(ptvec, -0.5f)));   // SUN
            positions[1] = Vector3.Add(eye, Vector3.Add(middlePoint, Vector3.Multiply(ptvec, -0.52f)));  // SUN INFRONT
            positions[2] = Vector3.Add(eye, Vector3.Add(middlePoint, Vector3.Multiply(ptvec, -0.7f)));  // SUN INFRONT
            positions[3] = Vector3.Add(eye, Vector3.Add(middlePoint, Vector3.Multiply(ptvec, 0.1f)));   // 2
            positions[4] = Vector3.Add(eye, Vector3.Add(middlePoint, Vector3.Multiply(ptvec, 0.1f)));   // 4
            positions[5] = Vector3.Add(eye, Vector3.Add(middlePoint, Vector3.Multiply(ptvec, 0.3f)));   // 6
            positions[6] = Vector3.Add(eye, Vector3.Add(middlePoint, Vector3.Multiply(ptvec, 0.94f)));   //BURST
            positions[7] = Vector3.Add(eye, Vector3.Add(middlePoint, Vector3.Multiply(ptvec, -0.2f)));   //BURST
            positions[8] = Vector3.Add(eye, Vector3.Add(middlePoint, Vector3.Multiply(ptvec, -0.4f)));   //BURST
            sizes[0] = 0.8f * sizeFlare;
            sizes[1] = 0.35f * sizeFlare;
            sizes[2] = 1f * sizeFlare;
            sizes[3] = 0.15f * sizeFlare;
            sizes[4] = 0.22f * sizeFlare;
            sizes[5] = 0.28f * sizeFlare;
            sizes[6] = 1f * sizeFlare;
            sizes[7] = 1f * sizeFlare;
            sizes[8] = 1f * sizeFlare;
            // A new buffer is created on every call, so the previous one is released here first.
            if (vb != null && vb.IsDisposed == false)
                vb.Dispose();
            // Six vertices per element make two triangles per quad, with no index buffer.
            CustomVertex.PositionNormalTextured[] verts = new CustomVertex.PositionNormalTextured[6 * count];
            for (int i = 0; i < count; i++)
            {
                Vector3 v = -Vector3.UnitZ;
                // Each quad faces along its own position's direction from the world origin. The
                // same vector is also stored as every vertex normal.
                axis = Vector3.Normalize(positions[i]);
                axis2 = Vector3.Cross(v, axis);
                if (Math.Abs(axis2.X) + Math.Abs(axis2.Y) + Math.Abs(axis2.Z) < 0.0001f)
                    axis2 = new Vector3(1f, 0f, 0f);
                else
                    axis2.Normalize();
                axis3 = Vector3.Cross(axis2, axis);
                if (Math.Abs(axis3.X) + Math.Abs(axis3.Y) + Math.Abs(axis3.Z) < 0.0001f)
                    axis3 = new Vector3(0f, 1f, 0f);
                else
                    axis3.Normalize();
                // The triangles are corners 0-1-2 and 0-2-3. The repeated corners carry the same
                // texture coordinates so the texture maps once across the square.
                verts[i * 6] = new CustomVertex.PositionNormalTextured(new Vector3(positions[i].X + (-axis2.X - axis3.X) * sizes[i] * 0.5f, positions[i].Y + (-axis2.Y - axis3.Y) * sizes[i] * 0.5f, positions[i].Z + (-axis2.Z - axis3.Z) * sizes[i] * 0.5f), axis, 0f, 0f);
                verts[1 + i * 6] = new CustomVertex.PositionNormalTextured(new Vector3(positions[i].X + (axis2.X - axis3.X) * sizes[i] * 0.5f, positions[i].Y + (axis2.Y - axis3.Y) * sizes[i] * 0.5f, positions[i].Z + (axis2.Z - axis3.Z) * sizes[i] * 0.5f), axis, 1f, 0f);
                verts[2 + i * 6] = new CustomVertex.PositionNormalTextured(new Vector3(positions[i].X + (axis2.X + axis3.X) * sizes[i] * 0.5f, positions[i].Y + (axis2.Y + axis3.Y) * sizes[i] * 0.5f, positions[i].Z + (axis2.Z + axis3.Z) * sizes[i] * 0.5f), axis, 1f, 1f);
                verts[3 + i * 6] = new CustomVertex.PositionNormalTextured(new Vector3(positions[i].X + (-axis2.X - axis3.X) * sizes[i] * 0.5f, positions[i].Y + (-axis2.Y - axis3.Y) * sizes[i] * 0.5f, positions[i].Z + (-axis2.Z - axis3.Z) * sizes[i] * 0.5f), axis, 0f, 0f);
                verts[4 + i * 6] = new CustomVertex.PositionNormalTextured(new Vector3(positions[i].X + (axis2.X + axis3.X) * sizes[i] * 0.5f, positions[i].Y + (axis2.Y + axis3.Y) * sizes[i] * 0.5f, positions[i].Z + (axis2.Z + axis3.Z) * sizes[i] * 0.5f), axis, 1f, 1f);
                verts[5 + i * 6] = new CustomVertex.PositionNormalTextured(new Vector3(positions[i].X + (-axis2.X + axis3.X) * sizes[i] * 0.5f, positions[i].Y + (-axis2.Y + axis3.Y) * sizes[i] * 0.5f, positions[i].Z + (-axis2.Z + axis3.Z) * sizes[i] * 0.5f), axis, 0f, 1f);
            }
            // The vertices are already in world space, and the buffer holds exactly the 6 × count
            // vertices filled above.
            vb = new VertexBuffer(device, 6 * count * CustomVertex.PositionNormalTextured.StrideSize, Usage.Dynamic, VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1, Pool.Default);
            // Offset and size zero lock the whole buffer.
            using (DataStream dataStream = vb.Lock(0, 0, LockFlags.None))
            {
                dataStream.WriteRange<CustomVertex.PositionNormalTextured>(verts);
            }
            vb.Unlock();
            // One/One blending adds each texel to the scene, so overlapping elements brighten
            // rather than cover each other.
            device.SetRenderState<Blend>(RenderState.SourceBlend, Blend.One);
            device.SetRenderState<Blend>(RenderState.DestinationBlend, Blend.One);
            device.VertexFormat = VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1;
            // Identity world transform, because the vertices already hold world coordinates.
            device.SetTransform(TransformState.World, Matrix.Identity);
            device.SetTexture(0, TextureManager.Instance.LensFlareOnionTexture);
            device.SetStreamSource(0, vb, 0, CustomVertex.PositionNormalTextured.StrideSize);
            // With count 9 and burstCount 3, this draws 12 triangles from vertex 0, which are the
            // first six quads.
            device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2 * (count - burstCount));
            device.SetTexture(0, TextureManager.Instance.LensFlareBurstTexture);
            // The burst pass starts at vertex 36 and draws 6 triangles, the last three quads.
            device.DrawPrimitives(PrimitiveType.TriangleList, 6 * (count - burstCount), 2 * burstCount);
            // The blend factors are set back to source-alpha/inverse-source-alpha blending for
            // later drawing.
            device.SetRenderState<Blend>(RenderState.SourceBlend, Blend.SourceAlpha);
            device.SetRenderState<Blend>(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
            //revert render states
            device.SetTexture(0, null);
        }
    }
}
