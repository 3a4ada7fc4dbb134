/*
 * Builds a four-vertex textured quad mesh for an image plane, with its material and texture. When
 * all three markers are placed both in the world and on the image, and the image has a width,
 * Update fits an affine map from image pixels to world coordinates through the markers and places
 * the image's four corners with it. Otherwise the quad spans the stored top-left and bottom-right
 * corners. Each Update disposes and rebuilds the mesh and replaces the material array before
 * SetMaterial fills it; the texture is reloaded only when asked.
 */
using TorraVia.DataStructures.GlobalObjects;
using SharpDX;
using SharpDX.Direct3D9;
using System.Drawing;
using System.IO;
namespace TorraVia.RenderStructures.GlobalObjects
{
    public class ImagePlaneObject : RenderObject
    {
        public ImagePlaneObject()
        {
            this.isModelEffectOverrideValid = false;
        }

        public void Update(Device device, System.Drawing.Color backgroundColor, bool isEmissive, ImagePlaneData imagePlane, bool isUpdateTexture)
        {
            isVisible = imagePlane.isVisible;

            CustomVertex.PositionNormalTextured[] positions = new CustomVertex.PositionNormalTextured[4];
            uint[] indices;

            // All six marker flags and a positive full image width are required; if any is
            // missing, the quad falls back to the stored corners.
            if (imagePlane.isMarker1Positioned && imagePlane.isMarker2Positioned && imagePlane.isMarker3Positioned &&
                    imagePlane.isMarker1PositionedImage && imagePlane.isMarker2PositionedImage && imagePlane.isMarker3PositionedImage &&
                    imagePlane.image.widthFull > 0)
            {
                //calculate transformation coefficients between image and world
                Matrix mWorld = new Matrix();
                // Columns hold the world X/Y offsets of markers 2 and 3 from marker 1; the Z part
                // is only M33 = 1, so just the 2D mapping is fitted.
                mWorld.M11 = (imagePlane.Marker2PositionWorld.X - imagePlane.Marker1PositionWorld.X); mWorld.M12 = (imagePlane.Marker3PositionWorld.X - imagePlane.Marker1PositionWorld.X);
                mWorld.M21 = (imagePlane.Marker2PositionWorld.Y - imagePlane.Marker1PositionWorld.Y); mWorld.M22 = (imagePlane.Marker3PositionWorld.Y - imagePlane.Marker1PositionWorld.Y);
                mWorld.M33 = mWorld.M44 = 1.0f;

                Matrix mImage = new Matrix();
                mImage.M11 = (imagePlane.Marker2PositionImage.X - imagePlane.Marker1PositionImage.X); mImage.M12 = (imagePlane.Marker3PositionImage.X - imagePlane.Marker1PositionImage.X);
                mImage.M21 = (imagePlane.Marker2PositionImage.Y - imagePlane.Marker1PositionImage.Y); mImage.M22 = (imagePlane.Marker3PositionImage.Y - imagePlane.Marker1PositionImage.Y);
                mImage.M33 = mImage.M44 = 1.0f;
                // Inverting the image-offset matrix needs markers 1, 2 and 3 not to lie on one
                // line on the image.
                mImage.Invert();

                // mSend maps an image offset from marker 1 to a world offset from marker 1.
                // Example: image markers (0,0), (100,0), (0,100) and world markers (10,20),
                // (60,20), (10,70) give a scale of 0.5, so corner (200,100) lands at (0.5*200+10,
                // 0.5*100+20) = (110,70).
                Matrix mSend = Matrix.Multiply(mWorld, mImage);

                // These start as image pixel corners and are replaced by their world positions
                // below.
                Vector3 topLeftWorldPosition = new Vector3(0, 0, 0);
                Vector3 topRightWorldPosition = new Vector3(imagePlane.image.widthFull, 0, 0);
                Vector3 bottomRightWorldPosition = new Vector3(imagePlane.image.widthFull, imagePlane.image.heightFull, 0);
                Vector3 bottomLeftWorldPosition = new Vector3(0, imagePlane.image.heightFull, 0);

                //calculate where corner markers would be given image marker positions
                topLeftWorldPosition = Vector3.Add(MatrixMultiply(mSend, Vector3.Subtract(topLeftWorldPosition, imagePlane.Marker1PositionImage)), imagePlane.Marker1PositionWorld);
                topRightWorldPosition = Vector3.Add(MatrixMultiply(mSend, Vector3.Subtract(topRightWorldPosition, imagePlane.Marker1PositionImage)), imagePlane.Marker1PositionWorld);
                bottomRightWorldPosition = Vector3.Add(MatrixMultiply(mSend, Vector3.Subtract(bottomRightWorldPosition, imagePlane.Marker1PositionImage)), imagePlane.Marker1PositionWorld);
                bottomLeftWorldPosition = Vector3.Add(MatrixMultiply(mSend, Vector3.Subtract(bottomLeftWorldPosition, imagePlane.Marker1PositionImage)), imagePlane.Marker1PositionWorld);

                // Texture coordinates follow image pixels, with (0,0) at the pixel origin and
                // (1,1) at full width and height; all normals face +Z.
                positions[0] = new CustomVertex.PositionNormalTextured(topLeftWorldPosition, new Vector3(0, 0, 1), 0, 0);
                positions[1] = new CustomVertex.PositionNormalTextured(topRightWorldPosition, new Vector3(0, 0, 1), 1, 0);
                positions[2] = new CustomVertex.PositionNormalTextured(bottomRightWorldPosition, new Vector3(0, 0, 1), 1, 1);
                positions[3] = new CustomVertex.PositionNormalTextured(bottomLeftWorldPosition, new Vector3(0, 0, 1), 0, 1);
            }
            else
            {
                //image plane markers not positioned
                Vector3 minPointPosition = new Vector3(imagePlane.BottomRightCorner.X, imagePlane.TopLeftCorner.Y, imagePlane.TopLeftCorner.Z);
                Vector3 maxPointPosition = new Vector3(imagePlane.TopLeftCorner.X, imagePlane.BottomRightCorner.Y, imagePlane.TopLeftCorner.Z);

                positions[0] = new CustomVertex.PositionNormalTextured(imagePlane.TopLeftCorner, new Vector3(0, 0, 1), 0, 1);
                positions[1] = new CustomVertex.PositionNormalTextured(minPointPosition, new Vector3(0, 0, 1), 1, 1);
                positions[2] = new CustomVertex.PositionNormalTextured(imagePlane.BottomRightCorner, new Vector3(0, 0, 1), 1, 0);
                positions[3] = new CustomVertex.PositionNormalTextured(maxPointPosition, new Vector3(0, 0, 1), 0, 0);
            }

            //create quad plane mesh
            if (objectMesh != null && !objectMesh.IsDisposed) objectMesh.Dispose();
            this.objectMesh = new CustomMesh(2, 4, MeshFlags.Managed, VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1, device);
            using (var vertices = this.objectMesh.VertexBuffer.Lock(0, 0, 0))
            {
                vertices.WriteRange(positions);
            }
            this.objectMesh.VertexBuffer.Unlock();

            indices = new uint[6];
            // Two triangles, 0-1-2 and 0-2-3, share the diagonal from corner 0 to corner 2.
            indices[0] = 0; indices[1] = 1; indices[2] = 2;
            indices[3] = 0; indices[4] = 2; indices[5] = 3;
            this.objectMesh.SetIndices(indices, device);

            //set material properties
            materials = new Material[1];
            isShadowCaster = false;
            isShadowed = true;
            nSubsets = 1;

            // Transparency becomes alpha; for example, transparency 55 gives alpha 200.
            SetMaterial(255 - imagePlane.Transparency, backgroundColor, isEmissive);

            if (isUpdateTexture)
            {
                UpdateTexture(device, imagePlane);
            }
        }

        /// <summary>
        /// Reloads objectTexture from the image's render file name. The old texture is released
        /// before the file check, so a missing file or a failed load leaves no usable texture.
        /// </summary>
        public void UpdateTexture(Device device, ImagePlaneData imagePlane)
        {
            var fileName = imagePlane.image.fileNameRender;

            if (objectTexture != null && !objectTexture.IsDisposed)
            {
                objectTexture.Dispose();
            }

            if (!File.Exists(fileName))
            {
                return;
            }

            try
            {
                // Load errors, such as an unsupported format, are swallowed and the method returns
                // normally.
                objectTexture = Texture.FromFile(device, fileName);
            }
            catch {} //if it fails just carry on e.g. file not supported file type

        }

        /// <summary>
        /// Diffuse, ambient and specular all take the background color with the given alpha;
        /// emissive is set only when isEmissive is true, and otherwise keeps the value of a new
        /// Material.
        /// </summary>
        public void SetMaterial(int alpha, System.Drawing.Color backgroundColor, bool isEmissive)
        {
            //planes cannot be selected (a little pointless)
            materials[0] = new Material();
            materials[0].Diffuse = new Color4(backgroundColor.R, backgroundColor.G, backgroundColor.B, alpha);
            materials[0].Ambient = materials[0].Diffuse;
            materials[0].Specular = materials[0].Diffuse;
            if(isEmissive)
            {
                materials[0].Emissive = materials[0].Diffuse;
            }
        }

        public void ClearAll()
        {
            if (objectTexture != null && !objectTexture.IsDisposed) objectTexture.Dispose();
            if (objectMesh != null && !objectMesh.IsDisposed) objectMesh.Dispose();
        }

        /// <summary>
        /// Multiplies the upper-left 3x3 block of m by v as a column vector and ignores the fourth
        /// row and column, so no translation is applied.
        /// </summary>
        private Vector3 MatrixMultiply(Matrix m, Vector3 v)
        {
            return new Vector3()
            {

                X = m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
                Y = m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
                Z = m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z
            };
        }
    }
}
