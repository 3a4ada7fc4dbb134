/*
 * Draws a sun flare as a square billboard centered on sunPosition, facing along the direction from
 * the origin to the sun, with additive blending. Each Render releases the previous vertex buffer
 * and rebuilds six vertices. It derives two unit vectors, U and V, perpendicular to the sun
 * direction, then offsets sunPosition by half of sizeFlare along them. It sets material, world
 * transform, texture and vertex format on the device, then resets blending to source-alpha and
 * unbinds the texture.
 */
using TorraVia.Textures;
using SharpDX;
using SharpDX.Direct3D9;
using System;
namespace TorraVia.RenderStructures.GlobalObjects
{
    public class LensFlareObject
    {
        public bool isVisible = true;

        public Vector3 sunPosition = new Vector3(0f, 1000f, 200f);
        Color lensFlareColor = Color.White;

        /// <summary>
        /// Full side length of the square; each corner sits 0.5 * sizeFlare along both U and V from
        /// the sun.
        /// </summary>
        public float sizeFlare = 1000f;

        VertexBuffer vb;

        public void Render(Device device)
        {
            // Returns before touching any device state when the flare is hidden or the shared
            // texture is not loaded.
            if(!isVisible || TextureManager.Instance.LensFlareTexture == null)
            {
                return;
            }

            Material mat = new Material();
            mat.Diffuse = lensFlareColor.ToColor4();
            mat.Ambient = mat.Diffuse;
            mat.Specular = mat.Diffuse;
            device.Material = mat;

            // The buffer is rebuilt every frame, so changes to sunPosition or sizeFlare show at
            // once.
            if (vb != null && !vb.IsDisposed)
            {
                vb.Dispose();
            }

            //work out cross product (require x != y * c)
            Vector3 normalSunPosition = new Vector3(0, 0, -1.0f);

            Vector3 sunPosition_unit = Vector3.Normalize(sunPosition);
            // U is perpendicular to the sun direction. With the default sun (0,1000,200), the
            // direction is about (0,0.981,0.196) and U comes out as (0.981,0,0), which normalizes
            // to (1,0,0).
            Vector3 vecU = Vector3.Cross(normalSunPosition, sunPosition_unit);

            // A sun lying along the Z axis, such as (0,0,500), makes the cross product zero;
            // (1,0,0) is perpendicular to that direction and is used instead.
            if (Math.Abs(vecU.X) + Math.Abs(vecU.Y) + Math.Abs(vecU.Z) < 0.0001f)
            {
                //use arbitrary cross product
                vecU = new Vector3(1, 0, 0);
            }
            else
            {
                vecU.Normalize();
            }

            // V completes the basis; for the default sun it is (0,-0.196,0.981), so the quad
            // stands at right angles to the sun direction.
            Vector3 vecV = Vector3.Cross(vecU, sunPosition_unit);

            if(Math.Abs(vecV.X) + Math.Abs(vecV.Y) + Math.Abs(vecV.Z) < 0.0001f)
            {
                //use arbitrary cross product
                vecV = new Vector3(0,1,0);
            }
            else
            {
                vecV.Normalize();
            }

            // Two triangles, 0-1-2 and 3-4-5, cover the corners -U-V, +U-V, +U+V and -U+V;
            // vertices 3 and 4 repeat 0 and 2, and every normal is the sun direction.
            CustomVertex.PositionNormalTextured[] tempVertices = new CustomVertex.PositionNormalTextured[6];

            tempVertices[0] = new CustomVertex.PositionNormalTextured(new Vector3(sunPosition.X + (-vecU.X - vecV.X) * sizeFlare * 0.5f,
                                                                    sunPosition.Y + (-vecU.Y - vecV.Y) * sizeFlare * 0.5f,
                                                                    sunPosition.Z + (-vecU.Z - vecV.Z) * sizeFlare * 0.5f),
                                                                    sunPosition_unit, 0, 0);

            tempVertices[1] = new CustomVertex.PositionNormalTextured(new Vector3(sunPosition.X + (vecU.X - vecV.X) * sizeFlare * 0.5f,
                                                                    sunPosition.Y + (vecU.Y - vecV.Y) * sizeFlare * 0.5f,
                                                                    sunPosition.Z + (vecU.Z - vecV.Z) * sizeFlare * 0.5f),
                                                                    sunPosition_unit, 1, 0);

            tempVertices[2] = new CustomVertex.PositionNormalTextured(new Vector3(sunPosition.X + (vecU.X + vecV.X) * sizeFlare * 0.5f,
                                                                    sunPosition.Y + (vecU.Y + vecV.Y) * sizeFlare * 0.5f,
                                                                    sunPosition.Z + (vecU.Z + vecV.Z) * sizeFlare * 0.5f),
                                                                    sunPosition_unit, 1, 1);

            tempVertices[3] = new CustomVertex.PositionNormalTextured(new Vector3(sunPosition.X + (-vecU.X - vecV.X) * sizeFlare * 0.5f,
                                                                    sunPosition.Y + (-vecU.Y - vecV.Y) * sizeFlare * 0.5f,
                                                                    sunPosition.Z + (-vecU.Z - vecV.Z) * sizeFlare * 0.5f),
                                                                    sunPosition_unit, 0, 0);

            tempVertices[4] = new CustomVertex.PositionNormalTextured(new Vector3(sunPosition.X + (vecU.X + vecV.X) * sizeFlare * 0.5f,
                                                                    sunPosition.Y + (vecU.Y + vecV.Y) * sizeFlare * 0.5f,
                                                                    sunPosition.Z + (vecU.Z + vecV.Z) * sizeFlare * 0.5f),
                                                                    sunPosition_unit, 1, 1);

            tempVertices[5] = new CustomVertex.PositionNormalTextured(new Vector3(sunPosition.X + (-vecU.X + vecV.X) * sizeFlare * 0.5f,
                                                                    sunPosition.Y + (-vecU.Y + vecV.Y) * sizeFlare * 0.5f,
                                                                    sunPosition.Z + (-vecU.Z + vecV.Z) * sizeFlare * 0.5f),
                                                                    sunPosition_unit, 0, 1);

            vb = new VertexBuffer(device, 6 * CustomVertex.PositionNormalTextured.StrideSize, Usage.WriteOnly, VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1, Pool.Managed);
            using (var stream = vb.Lock(0, 0, 0))
            {
                stream.WriteRange(tempVertices);
            }
            vb.Unlock();

            // One/One adds the flare's color to what is already drawn, so black parts of the
            // texture leave the scene unchanged.
            device.SetRenderState(RenderState.SourceBlend, Blend.One);
            device.SetRenderState(RenderState.DestinationBlend, Blend.One);

            device.VertexFormat = VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1;

            // Vertices are already in world space, so the world transform is reset to identity.
            device.SetTransform(TransformState.World, Matrix.Identity);
            device.SetTexture(0, TextureManager.Instance.LensFlareTexture);
            device.SetStreamSource(0, vb, 0, CustomVertex.PositionNormalTextured.StrideSize);
            device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);

            // Restores standard alpha blending rather than whatever was set before, so callers
            // that need other blend factors must set them again.
            device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
            device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);

            device.SetTexture(0, null);
        }
    }
}
