/*
 * Small SharpDX vector helpers: rotation in the XY plane, a triangle normal that treats near-flat
 * triangles as horizontal, a matrix transform back to Vector3, and replacement of non-finite
 * vectors.
 */
using System;
using SharpDX;

namespace TorraVia.Utils
{
    public class Vectors
    {
        const float TOL_NOR = 0.0001F;


        public static Vector3 RotateVectorXY(Vector3 v, float alpha, bool Clockwise)
        {
            // Alpha is in radians. With Clockwise true, rotating (1,0,z) by pi/2 gives (0,1,z);
            // with false it gives (0,-1,z). Z is unchanged.
            float cosalpha = (float)Math.Cos(alpha);
            float sinalpha = (float)Math.Sin(alpha);
            if (!Clockwise) sinalpha = -sinalpha;
            return new Vector3(v.X * cosalpha - v.Y * sinalpha, v.X * sinalpha + v.Y * cosalpha, v.Z);
        }



        public static Vector3 GetNormalVectorRoof(Vector3 v1, Vector3 v2, Vector3 v3)
        {

            float dz1 = v2.Z - v1.Z;
            float dz0 = v3.Z - v1.Z;

            float dx1 = v2.X - v1.X;
            float dx0 = v3.X - v1.X;

            float dy1 = v2.Y - v1.Y;
            float dy0 = v3.Y - v1.Y;

            // When the squared Z changes are under 0.0001 times the squared XY changes, the
            // triangle counts as flat and straight up is returned.
            if (dz1 * dz1 + dz0 * dz0 < TOL_NOR * (dx1 * dx1 + dx0 * dx0 + dy1 * dy1 + dy0 * dy0)) return new Vector3(0, 0, 1);

            // This is the normalised cross product (v3 - v1) x (v2 - v1).
            return Vector3.Normalize(new Vector3(-dy1 * dz0 + dz1 * dy0, -dz1 * dx0 + dx1 * dz0, -dx1 * dy0 + dy1 * dx0));

        }

        public static Vector3 TransformVector(Vector3 vSource, Matrix m)
        {
            // The W component is dropped without dividing by it.
            Vector4 v = Vector3.Transform(vSource, m);
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static Vector3 ValidateAndResetIfInvalid(Vector3 vSource, Vector3 vReset)
        {
            if (Single.IsInfinity(vSource.X) || Single.IsNaN(vSource.X) ||
                Single.IsInfinity(vSource.Y) || Single.IsNaN(vSource.Y) ||
                Single.IsInfinity(vSource.Z) || Single.IsNaN(vSource.Z)) return vReset;
            return vSource;
        }
    }
}
