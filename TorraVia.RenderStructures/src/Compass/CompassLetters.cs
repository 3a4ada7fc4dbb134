/*
 * Loads eight compass-letter meshes from embedded resources and draws them as a ring around a
 * configurable origin: four large cardinal letters and four smaller diagonal ones. The constructor
 * loads the meshes, sets a width factor for each letter and then calls Update, which turns radius,
 * sizes and height into one local matrix per letter. Render combines each local matrix with a
 * shared rotation by NorthAzimuth and a translation to ZeroPoint. It draws subset 0 of each mesh
 * with a single material and leaves the world transform at identity. Update must run again
 * whenever radius, sizes or height change, while azimuth, origin and color are read on every
 * Render.
 */
using System.Reflection;
using SharpDX;
using SharpDX.Direct3D9;
using TorraVia.Utils;

using System;

namespace TorraVia.RenderStructures.Compass
{
    public class CompassLetters
    {
        /// <summary>
        /// Prefix of the manifest resource names; LoadLetterMesh appends a dot and the file name,
        /// such as compassN.x.
        /// </summary>
        private const string COMPASS_MESH_FILE_LOCATION = "TorraVia.RenderStructures.Compass";

        private CustomMesh MeshN;
        private CustomMesh MeshE;
        private CustomMesh MeshS;
        private CustomMesh MeshW;
        private CustomMesh MeshNE;
        private CustomMesh MeshSE;
        private CustomMesh MeshNW;
        private CustomMesh MeshSW;

        private Matrix MatrixN;
        private Matrix MatrixS;
        private Matrix MatrixE;
        private Matrix MatrixW;
        private Matrix MatrixNE;
        private Matrix MatrixSE;
        private Matrix MatrixNW;
        private Matrix MatrixSW;

        /// <summary>
        /// Applied in Render after the azimuth rotation, so it moves the whole ring without
        /// changing which way it points.
        /// </summary>
        public Vector3 ZeroPoint = new Vector3(0f, 0f, 0f);
        public Color CompassColor = Color.White;


        /// <summary>
        /// Defaults used by the constructor's first Update; every later Update overwrites all four
        /// values.
        /// </summary>
        private float Radius = 5500f;
        private float Height = 10f;
        private float Size = 500f;
        private float SmallSize = 250f;

        /// <summary>
        /// Per-letter factors that are multiplied by Size, or by SmallSize for the diagonal
        /// letters, and halved to shift each letter sideways from its anchor point.
        /// </summary>
        private float WidthN;
        private float WidthE;
        private float WidthS;
        private float WidthW;
        private float WidthNE;
        private float WidthSE;
        private float WidthSW;
        private float WidthNW;

        /// <summary>
        /// Degrees. Render rotates about Z by NorthAzimuth - 90, so the default 90 leaves the ring
        /// as built and 180 turns it by a quarter turn.
        /// </summary>
        public float NorthAzimuth = 90.0f;



        public CompassLetters(Device device)
        {
            MeshN = LoadLetterMesh("compassN.x", device);
            MeshE = LoadLetterMesh("compassE.x", device);
            MeshS = LoadLetterMesh("compassS.x", device);
            MeshW = LoadLetterMesh("compassW.x", device);
            MeshNE = LoadLetterMesh("compassNE.x", device);
            MeshSE = LoadLetterMesh("compassSE.x", device);
            MeshSW = LoadLetterMesh("compassSW.x", device);
            MeshNW = LoadLetterMesh("compassNW.x", device);

            // The widths must be set before the Update call below, because every translation in
            // Update reads them.
            WidthN = 0.37597656f;
            WidthE = 0.29248047f;
            WidthS = 0.38525391f;
            WidthW = 0.66748047f;
            WidthNE = 0.37597656f;
            WidthSE = 0.38525391f;
            WidthSW = 0.38525391f;
            WidthNW = 0.37597656f;

            // Builds all eight matrices from the current defaults, so Render has valid transforms
            // before any caller invokes Update.
            Update(this.Radius, this.Size, this.SmallSize, this.Height);
        }

        private CustomMesh LoadLetterMesh(string subName, Device device)
        {


            // For compassN.x this yields TorraVia.RenderStructures.Compass.compassN.x, which must
            // match the embedded resource name exactly.
            string LETTER_FILE_LOCATION = COMPASS_MESH_FILE_LOCATION + "." + subName;

            return CustomMesh.FromStream(

                        Assembly.GetExecutingAssembly().GetManifestResourceStream(LETTER_FILE_LOCATION),
                        MeshFlags.Managed,
                        device
                    );
        }



        public void Update(float NewRadius, float NewSize, float NewSmallSize, float NewHeight)
        {
            Radius = NewRadius;
            Size = NewSize;
            SmallSize = NewSmallSize;
            Height = NewHeight;

            // Diagonal letters scale by SmallSize and cardinal letters by Size, uniformly on all
            // three axes.
            Matrix scaleMatrix = Matrix.Scaling(new Vector3(SmallSize, SmallSize, SmallSize));
            Matrix largeScaleMatrix = Matrix.Scaling(new Vector3(Size, Size, Size));

            // SharpDX multiplies row vectors, so in Multiply(A, B) the matrix A is applied first:
            // each letter is rotated, then scaled, then moved out to the ring. The quarter turn
            // about X stands the flat letter upright, and the extra Y turn sets which way it
            // faces.
            Matrix rotationMatrix = Matrix.Multiply(Matrix.RotationY((float)Math.PI), Matrix.RotationX((float)(Math.PI / 2.0f)));
            // With the defaults, N sits at (500 * 0.37597656 / 2, 5500, 10), about (94, 5500, 10),
            // on the +Y side of the ring.
            Matrix translationMatrix = Matrix.Translation(new Vector3(Size * WidthN / 2, Radius, Height));
            MatrixN = Matrix.Multiply( Matrix.Multiply(rotationMatrix, largeScaleMatrix), translationMatrix);

            rotationMatrix = Matrix.Multiply(Matrix.RotationY((float)(-Math.PI / 2.0f)), Matrix.RotationX((float)(Math.PI / 2.0f)));
            // E goes to -X, and below it S goes to -Y and W to +X, each shifted sideways by half
            // its scaled width.
            translationMatrix = Matrix.Translation(new Vector3(-Radius, Size * WidthE / 2, Height));
            MatrixE = Matrix.Multiply(Matrix.Multiply(rotationMatrix, largeScaleMatrix), translationMatrix);

            rotationMatrix = Matrix.RotationX((float)(Math.PI / 2.0f));
            translationMatrix = Matrix.Translation(new Vector3(-Size * WidthS / 2, -Radius, Height));
            MatrixS = Matrix.Multiply(Matrix.Multiply(rotationMatrix, largeScaleMatrix), translationMatrix);

            rotationMatrix = Matrix.Multiply(Matrix.RotationY((float)(Math.PI / 2.0f)), Matrix.RotationX((float)(Math.PI / 2.0f)));
            translationMatrix = Matrix.Translation(new Vector3(Radius, -Size * WidthW / 2, Height));
            MatrixW = Matrix.Multiply(Matrix.Multiply(rotationMatrix, largeScaleMatrix), translationMatrix);            

            // Each diagonal letter's Y turn steps by a quarter turn: 3π/4, 5π/4, 7π/4 and 9π/4.
            rotationMatrix = Matrix.Multiply(Matrix.RotationY((float)(3.0f * Math.PI / 4.0f)), Matrix.RotationX((float)(Math.PI / 2.0f)));
            // Diagonal letters start at (Radius, offset, Height + Size - SmallSize * 1.25), which
            // with the defaults gives Z = 10 + 500 - 312.5 = 197.5. That point goes to
            // Vectors.RotateVectorXY with 44.1 degrees in radians, and the other three use 134.1,
            // 224.1 and 314.1, each 90 degrees apart.
            translationMatrix = Matrix.Translation(Vectors.RotateVectorXY(new Vector3(Radius, -SmallSize * WidthNW / 2, Height + Size - SmallSize * 1.25f), 44.1f * (float)(Math.PI / 180.0f), true));
            MatrixNW = Matrix.Multiply(Matrix.Multiply(rotationMatrix, scaleMatrix), translationMatrix);

            rotationMatrix = Matrix.Multiply(Matrix.RotationY((float)(5.0f * Math.PI / 4.0f)), Matrix.RotationX((float)(Math.PI / 2.0f)));
            translationMatrix = Matrix.Translation(Vectors.RotateVectorXY(new Vector3(Radius, -SmallSize * WidthNE / 2, Height + Size - SmallSize * 1.25f), 134.1f * (float)(Math.PI / 180.0f), true));
            MatrixNE = Matrix.Multiply(Matrix.Multiply(rotationMatrix, scaleMatrix), translationMatrix);

            rotationMatrix = Matrix.Multiply(Matrix.RotationY((float)(7.0f * Math.PI / 4.0f)), Matrix.RotationX((float)(Math.PI / 2.0f)));
            translationMatrix = Matrix.Translation(Vectors.RotateVectorXY(new Vector3(Radius, -SmallSize * WidthSE / 2, Height + Size - SmallSize * 1.25f), 224.1f * (float)(Math.PI / 180.0f), true));
            MatrixSE = Matrix.Multiply(Matrix.Multiply(rotationMatrix, scaleMatrix), translationMatrix);

            rotationMatrix = Matrix.Multiply(Matrix.RotationY((float)(9.0f * Math.PI / 4.0f)), Matrix.RotationX((float)(Math.PI / 2.0f)));
            translationMatrix = Matrix.Translation(Vectors.RotateVectorXY(new Vector3(Radius, -SmallSize * WidthSW / 2, Height + Size - SmallSize * 1.25f), 314.1f * (float)(Math.PI / 180.0f), true));
            MatrixSW = Matrix.Multiply(Matrix.Multiply(rotationMatrix, scaleMatrix), translationMatrix);
        }

        public void Render(Device device)
        {
            // Only MeshN is checked, and a null or disposed MeshN makes the whole call draw
            // nothing.
            if (this.MeshN == null || this.MeshN.IsDisposed)
            {
                return;
            }
            // One material colors every letter, with all four color terms, Emissive included,
            // equal to CompassColor.
            Material mat = new Material();
            mat.Diffuse = CompassColor;
            mat.Ambient = mat.Diffuse;
            mat.Specular = mat.Diffuse;
            mat.Emissive = mat.Diffuse;

            device.Material = mat;

            // Computed on every call, so changes to NorthAzimuth and ZeroPoint show up on the next
            // frame without calling Update; it is applied after each letter's local matrix.
            Matrix TrueCompassMatrix = Matrix.Multiply(Matrix.RotationZ((NorthAzimuth - 90.0f) * (float)(Math.PI / 180.0f)), Matrix.Translation(ZeroPoint));

            device.SetTransform(TransformState.World, Matrix.Multiply(MatrixN, TrueCompassMatrix));
            this.MeshN.DrawSubset(0, device);

            device.SetTransform(TransformState.World, Matrix.Multiply(MatrixE, TrueCompassMatrix));
            this.MeshE.DrawSubset(0, device);

            device.SetTransform(TransformState.World, Matrix.Multiply(MatrixS, TrueCompassMatrix));
            this.MeshS.DrawSubset(0, device);

            device.SetTransform(TransformState.World, Matrix.Multiply(MatrixW, TrueCompassMatrix));
            this.MeshW.DrawSubset(0, device);

            device.SetTransform(TransformState.World, Matrix.Multiply(MatrixNW, TrueCompassMatrix));
            this.MeshNW.DrawSubset(0, device);

            device.SetTransform(TransformState.World, Matrix.Multiply(MatrixNE, TrueCompassMatrix));
            this.MeshNE.DrawSubset(0, device);

            device.SetTransform(TransformState.World, Matrix.Multiply(MatrixSE, TrueCompassMatrix));
            this.MeshSE.DrawSubset(0, device);

            device.SetTransform(TransformState.World, Matrix.Multiply(MatrixSW, TrueCompassMatrix));
            this.MeshSW.DrawSubset(0, device); 
            
            // Restores the world transform so later draws on this device do not inherit the last
            // letter's matrix.
            device.SetTransform(TransformState.World, Matrix.Identity);
        }
    }
}
