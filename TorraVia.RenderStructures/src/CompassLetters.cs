/*
 * Builds flat 3D text meshes for the four cardinal and four intercardinal compass letters and
 * draws them in a ring around a movable centre. The constructor creates each mesh from a font and
 * records its glyph width. It then calls Update, which turns the radius, the two letter sizes and
 * the height into one fixed world matrix per letter. Render puts a shared rotation about Z by
 * NorthAzimuth and a move to ZeroPoint on top of those matrices. Moving or turning the compass
 * therefore needs no Update call, while changing sizes or radius does.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using TorraVia.Utils;

namespace TorraVia.RenderStructures
{
    public class CompassLetters
    {
        Microsoft.DirectX.Direct3D.Mesh MeshN;
        Microsoft.DirectX.Direct3D.Mesh MeshE;
        Microsoft.DirectX.Direct3D.Mesh MeshS;
        Microsoft.DirectX.Direct3D.Mesh MeshW;
        Microsoft.DirectX.Direct3D.Mesh MeshNE;
        Microsoft.DirectX.Direct3D.Mesh MeshSE;
        Microsoft.DirectX.Direct3D.Mesh MeshNW;
        Microsoft.DirectX.Direct3D.Mesh MeshSW;
        Matrix MatrixN;
        Matrix MatrixS;
        Matrix MatrixE;
        Matrix MatrixW;
        Matrix MatrixNE;
        Matrix MatrixSE;
        Matrix MatrixNW;
        Matrix MatrixSW;
        /// <summary>
        /// Centre of the ring in world space; Render reads it every time, so it can change between
        /// frames.
        /// </summary>
        public Vector3 ZeroPoint;
        /// <summary>
        /// Defaults used by the constructor's first Update; Radius is the letters' distance from
        /// ZeroPoint, Height their Z offset above it.
        /// </summary>
        private float Radius = 5500.0f;
        private float Height = 10;
        private float Size = 500.0f;
        private float SmallSize = 250.0f;
        /// <summary>
        /// Glyph black-box widths in font units; multiplied by Size or SmallSize they give the
        /// drawn width used to centre each letter.
        /// </summary>
        private float WidthN;
        private float WidthE;
        private float WidthS;
        private float WidthW;
        private float WidthNE;
        private float WidthSE;
        private float WidthSW;
        private float WidthNW;
        public System.Drawing.Color CompassColor = System.Drawing.Color.White;
        /// <summary>
        /// Degrees; 90 leaves the letters where Update placed them, since Render rotates by
        /// NorthAzimuth minus 90.
        /// </summary>
        public float NorthAzimuth = 90.0f;

        public CompassLetters(Microsoft.DirectX.Direct3D.Device device)
        {
            System.Drawing.Font tmpfont = new System.Drawing.Font("Impact", 10, System.Drawing.GraphicsUnit.Pixel);

            GlyphMetricsFloat[] gmf1;

            // Deviation 0.5 and extrusion 0 give flat letters; gmf1 is overwritten by each call,
            // so each width is read right after its mesh.
            MeshN = Mesh.TextFromFont(device, tmpfont, "N", 0.5f, 0.0f, out gmf1);
            WidthN = gmf1[0].BlackBoxX;
            MeshE = Mesh.TextFromFont(device, tmpfont, "E", 0.5f, 0.0f, out gmf1);
            WidthE = gmf1[0].BlackBoxX;
            MeshS = Mesh.TextFromFont(device, tmpfont, "S", 0.5f, 0.0f, out gmf1);
            WidthS = gmf1[0].BlackBoxX;
            MeshW = Mesh.TextFromFont(device, tmpfont, "W", 0.5f, 0.0f, out gmf1);
            WidthW = gmf1[0].BlackBoxX;

            // For the two-letter meshes only the first glyph's black-box width is read.
            MeshNE = Mesh.TextFromFont(device, tmpfont, "NE", 0.5f, 0.0f, out gmf1);
            WidthNE = gmf1[0].BlackBoxX;
            MeshSE = Mesh.TextFromFont(device, tmpfont, "SE", 0.5f, 0.0f, out gmf1);
            WidthSE = gmf1[0].BlackBoxX;
            MeshSW = Mesh.TextFromFont(device, tmpfont, "SW", 0.5f, 0.0f, out gmf1);
            WidthSW = gmf1[0].BlackBoxX;
            MeshNW = Mesh.TextFromFont(device, tmpfont, "NW", 0.5f, 0.0f, out gmf1);
            WidthNW = gmf1[0].BlackBoxX;

            // Fills all eight matrices from the default field values, so Render works without an
            // explicit Update.
            Update(Radius, Size, SmallSize, Height);
        }

        public void Update(float NewRadius, float NewSize, float NewSmallSize, float NewHeight)
        {
            Radius = NewRadius;
            Size = NewSize;
            SmallSize = NewSmallSize;
            Height = NewHeight;

            Matrix tmpScaleMatrix = Matrix.Scaling(new Vector3(SmallSize, SmallSize, SmallSize));
            Matrix tmpSpinMatrix = Matrix.Scaling(new Vector3(Size, Size, Size));
            // Matrix.Multiply applies its first argument first: each letter is turned about Y,
            // stood upright by a quarter turn about X, scaled by Size, then translated.
            Matrix tmpMatrix = Matrix.Multiply(Matrix.RotationY((float)Math.PI), Matrix.RotationX((float)Math.PI / 2));
            // N sits at +Radius on Y, shifted along X by half its scaled width so it is centred;
            // E, S and W follow at -X, -Y and +X with their own Y turns.
            Matrix tmpTmatrix = Matrix.Translation(new Vector3(Size * WidthN / 2, Radius, Height));
            MatrixN = Matrix.Multiply(Matrix.Multiply(tmpMatrix, tmpSpinMatrix), tmpTmatrix);

            tmpMatrix = Matrix.Multiply(Matrix.RotationY(-(float)Math.PI / 2.0f), Matrix.RotationX((float)Math.PI / 2.0f));
            tmpTmatrix = Matrix.Translation(new Vector3(-Radius, Size * WidthE / 2, Height));
            MatrixE = Matrix.Multiply(Matrix.Multiply(tmpMatrix, tmpSpinMatrix), tmpTmatrix);

            // S gets no Y turn, so its half-width shift is negative, unlike N whose half turn
            // about Y mirrors X.
            tmpMatrix = Matrix.RotationX((float)Math.PI / 2.0f);
            tmpTmatrix = Matrix.Translation(new Vector3(-Size * WidthS / 2, -Radius, Height));
            MatrixS = Matrix.Multiply(Matrix.Multiply(tmpMatrix, tmpSpinMatrix), tmpTmatrix);

            tmpMatrix = Matrix.Multiply(Matrix.RotationY((float)Math.PI / 2.0f), Matrix.RotationX((float)Math.PI / 2.0f));
            tmpTmatrix = Matrix.Translation(new Vector3(Radius, -Size * WidthW / 2, Height));
            MatrixW = Matrix.Multiply(Matrix.Multiply(tmpMatrix, tmpSpinMatrix), tmpTmatrix);

            // The small letters use SmallSize, Y turns stepping by pi/2, and a translation from an
            // offset (Radius, minus half the small width, raised height) passed to
            // Vectors.RotateVectorXY with a fixed angle. With the defaults their Z is 10 + 500 -
            // 250*5/4 = 197.5.
            tmpMatrix = Matrix.Multiply(Matrix.RotationY((float)Math.PI * 3 / 4), Matrix.RotationX((float)Math.PI / 2.0f));
            tmpTmatrix = Matrix.Translation(Vectors.RotateVectorXY(new Vector3(Radius, -SmallSize * WidthNW / 2.0f, Height + Size - SmallSize * 5 / 4.0f), 0.7696902f, true));
            MatrixNW = Matrix.Multiply(Matrix.Multiply(tmpMatrix, tmpScaleMatrix), tmpTmatrix);

            tmpMatrix = Matrix.Multiply(Matrix.RotationY((float)Math.PI * 5 / 4), Matrix.RotationX((float)Math.PI / 2.0f));
            tmpTmatrix = Matrix.Translation(Vectors.RotateVectorXY(new Vector3(Radius, -SmallSize * WidthNE / 2.0f, Height + Size - SmallSize * 5 / 4.0f), 2.3404865f, true));
            MatrixNE = Matrix.Multiply(Matrix.Multiply(tmpMatrix, tmpScaleMatrix), tmpTmatrix);

            tmpMatrix = Matrix.Multiply(Matrix.RotationY((float)Math.PI * 7 / 4), Matrix.RotationX((float)Math.PI / 2.0f));
            tmpTmatrix = Matrix.Translation(Vectors.RotateVectorXY(new Vector3(Radius, -SmallSize * WidthSE / 2.0f, Height + Size - SmallSize * 5 / 4.0f), 3.911283f, true));
            MatrixSE = Matrix.Multiply(Matrix.Multiply(tmpMatrix, tmpScaleMatrix), tmpTmatrix);

            tmpMatrix = Matrix.Multiply(Matrix.RotationY((float)Math.PI * 9 / 4), Matrix.RotationX((float)Math.PI / 2.0f));
            tmpTmatrix = Matrix.Translation(Vectors.RotateVectorXY(new Vector3(Radius, -SmallSize * WidthSW / 2.0f, Height + Size - SmallSize * 5 / 4.0f), 5.4820795f, true));
            MatrixSW = Matrix.Multiply(Matrix.Multiply(tmpMatrix, tmpScaleMatrix), tmpTmatrix);
        }

        public void Render(Microsoft.DirectX.Direct3D.Device device)
        {
            // All four material colours equal CompassColor; with Emissive set, the letters keep
            // that colour whatever the scene's lights.
            Microsoft.DirectX.Direct3D.Material mat = new Microsoft.DirectX.Direct3D.Material();
            mat.Diffuse = CompassColor;
            mat.Ambient = mat.Diffuse;
            mat.Specular = mat.Diffuse;
            mat.Emissive = mat.Diffuse;
            device.Material = mat;

            // Degrees to radians: NorthAzimuth 180 gives (180-90)*pi/180 = pi/2, a quarter turn
            // about Z. It is applied after each letter's matrix and before the move to ZeroPoint.
            Matrix ZeroTransform = Matrix.Multiply(Matrix.RotationZ((NorthAzimuth - 90.0f) * (float)Math.PI / 180.0f), Matrix.Translation(this.ZeroPoint));
            device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.World, Matrix.Multiply(MatrixN, ZeroTransform));
            MeshN.DrawSubset(0);
            device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.World, Matrix.Multiply(MatrixE, ZeroTransform));
            MeshE.DrawSubset(0);
            device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.World, Matrix.Multiply(MatrixS, ZeroTransform));
            MeshS.DrawSubset(0);
            device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.World, Matrix.Multiply(MatrixW, ZeroTransform));
            MeshW.DrawSubset(0);
            device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.World, Matrix.Multiply(MatrixNW, ZeroTransform));
            MeshNW.DrawSubset(0);
            device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.World, Matrix.Multiply(MatrixNE, ZeroTransform));
            MeshNE.DrawSubset(0);
            device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.World, Matrix.Multiply(MatrixSE, ZeroTransform));
            MeshSE.DrawSubset(0);
            device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.World, Matrix.Multiply(MatrixSW, ZeroTransform));
            MeshSW.DrawSubset(0);
            // Restores the world transform so later draws are not placed with the last letter's
            // matrix.
            device.SetTransform(Microsoft.DirectX.Direct3D.TransformType.World, Matrix.Identity);
        }
    }
}
