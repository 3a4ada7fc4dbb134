/*
 * Converts 2D vector directions into anticlockwise angles in radians and keeps angles within one
 * full turn. It also gives fast sine and cosine values read from lookup tables. The double version
 * of GetAngle does the quadrant work, and the float, vector and two-point overloads all pass
 * through it. GetRHAngleBetween and GetOrientationDegrees build on those angles. The only shared
 * state is the pair of sine and cosine tables, which the first call to GetCos or GetSin builds.
 */
using System;

using SharpDX;

namespace TorraVia.Utils
{
    public class Angles
    {
        /// <summary>
        /// Each table holds 1001 samples taken every 2π/1000 radians, so index 1000 repeats a full
        /// turn. Both stay null until GenerateCosSin fills them.
        /// </summary>
        static private float[] Cos1000;
        static private float[] Sin1000;

        /// <summary>
        /// Returns an angle in [0, 2π). For example, (-1, 1) gives atan(-1) = -π/4, then +π gives
        /// 3π/4, and (1, -1) gives -π/4 + 2π = 7π/4. When X is 0, a negative Y gives 3π/2, and any
        /// other Y, including 0, gives π/2.
        /// </summary>
        public static double GetAngle(double X, double Y)
        {
            double Angle = 0;
            if (X != 0d)
                Angle = Math.Atan(Y / X);
            else
            {
                if (Y >= 0d)
                    Angle = Math.PI / 2d;
                else
                    Angle = -Math.PI / 2d;
            }
            if (X < 0d)
                Angle += Math.PI;
            if (Angle < 0d)
                Angle += 2d * Math.PI;
            return Angle;
        }

        public static float GetAngle(float X, float Y)
        {
            return (float)GetAngle((double)X, (double)Y);
        }

        public static float GetAngle(Vector3 v)
        {
            return GetAngle(v.X, v.Y);
        }

        public static float GetAngle(Vector3 v1, Vector3 v2)
        {
            //Return the angle of the direction from v1 to v2
            //The angle goes in an anticlockwise (RHS) direction
            Vector3 d = Vector3.Subtract(v2, v1);
            return GetAngle(d);
        }

        public static float GetRHAngleBetween(Vector3 v1, Vector3 v2)
        {
            //Compute the angle between two vectors, always in an anticlockwise direction
            float a1 = GetAngle(v1);
            float a2 = GetAngle(v2);
            // Adding π measures the turn from the reversed first vector to the second. In the
            // three-point version that is the anticlockwise sweep at p2 from the ray toward p1 to
            // the ray toward p3. For p1 (0,0), p2 (1,0) and p3 (1,1): a1 = 0, a2 = π/2, so a =
            // 3π/2. A straight line gives π.
            float a = (float)Math.PI + a2 - a1;
            if (a > 2 * (float)Math.PI)
                a -= 2 * (float)Math.PI;
            if (a < 0f)
                a += 2 * (float)Math.PI;
            return a;
        }
        public static float GetRHAngleBetween(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            //Compute the angle with p2 as the vertex
            Vector3 v1 = Vector3.Subtract(p2, p1);
            Vector3 v2 = Vector3.Subtract(p3, p2);
            return GetRHAngleBetween(v1, v2);
        }

        public static Vector3 Get2DVectorFromAngle(float angle)
        {
            return new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0f);
        }

        public static float BoundAngleDegrees(float angle)
        {
            //Restrict an angle in degrees to between 0 and 360
            double factor = 0;
            // Positive angles land in [0, 360): 370 gives 10 and 720 gives 0. Zero and negative
            // angles land in (0, 360]: -30 gives 330, while 0 and -360 both give 360.
            // BoundAngleRadians uses the same rule with 2π.
            if (angle > 0)
            {
                factor = Math.Floor(angle / 360);
                return (float)(angle - factor * 360);
            }
            else
            {
                factor = Math.Floor(-angle / 360);
                return (float)(angle + (factor + 1) * 360);
            }
        }

        public static float BoundAngleRadians(float angle)
        {
            //Restrict an angle in radians to between 0 and 2Pi
            double factor = 0;
            if (angle > 0)
            {
                factor = Math.Floor(angle / (2 * Math.PI));
                return (float)(angle - factor * 2 * Math.PI);
            }
            else
            {
                factor = Math.Floor(-angle / (2 * Math.PI));
                return (float)(angle + (factor + 1) * 2 * Math.PI);
            }
        }

        public static float GetOrientationDegrees(Vector3 v, float NorthAzimuth)
        {
            // Measures the direction from NorthAzimuth instead of from the X axis. For example, v
            // (0,1) is 90°, so with a NorthAzimuth of 30 the result is 60.
            return BoundAngleDegrees((float)(GetAngle(v) * 180d / Math.PI) - NorthAzimuth);
        }


        private static void GenerateCosSin()
        {
            Sin1000 = new float[1001];
            Cos1000 = new float[1001];
            for (int i = 0; i <= 1000; i++)
            {
                Sin1000[i] = (float)Math.Sin(2d * Math.PI * (double)i / 1000d);
                Cos1000[i] = (float)Math.Cos(2d * Math.PI * (double)i / 1000d);
            }
        }

        public static float GetCos(double Angle)
        {
            if (Cos1000 == null)
                GenerateCosSin();
            double A = Angle;
            if (Angle > 0d)
                A = Angle - 2d * Math.PI * Math.Floor(Angle / (2d * Math.PI));
            else
                A = Angle + 2d * Math.PI * Math.Ceiling(Math.Abs(Angle / (2d * Math.PI)));
            // A lies in [0, 2π], so the index runs from 0 to 1000. The cast truncates, so the
            // value comes from the table sample at or just below the angle, which is at most
            // 2π/1000 radians away.
            return Cos1000[(int)(1000d * A / (2d * Math.PI))];
        }

        public static float GetSin(double Angle)
        {
            if (Sin1000 == null)
                GenerateCosSin();
            double A = Angle;
            if (Angle > 0d)
                A = Angle - 2d * Math.PI * Math.Floor(Angle / (2d * Math.PI));
            else
                A = Angle + 2d * Math.PI * Math.Ceiling(Math.Abs(Angle / (2d * Math.PI)));
            return Sin1000[(int)(1000d * A / (2d * Math.PI))];
        }
    }
}
