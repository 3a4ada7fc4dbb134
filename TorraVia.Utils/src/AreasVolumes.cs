using System;

using SharpDX;

namespace TorraVia.Utils
{
    /// <summary>
    /// Planar area and centroid helpers that work on the XY projection and ignore Z.
    /// </summary>
    public class AreasVolumes
    {
        /// <summary>
        /// Signed shoelace area; the polygon is treated as closed, so the first point must not be
        /// repeated at the end. Clockwise order on XY gives a positive result because of the final
        /// negation; anticlockwise gives a negative one.
        /// </summary>
        public static float AreaXY(Vector3[] Polygon)
        {
            //The area of the polygon on the XY plane
            //Use the Trapezoid Sum Rule

            if (Polygon == null)
                return 0f;
            // Fewer than three points cannot enclose area.
            if (Polygon.Length < 3)
                return 0f;

            float A = 0f;

            for (int i = 0; i < Polygon.Length - 1; i++)
            {
                A += 0.5f * (Polygon[i].X + Polygon[i + 1].X) * (Polygon[i + 1].Y - Polygon[i].Y);
            }
            // Closing edge from the last point back to the first.
            A += 0.5f * (Polygon[Polygon.Length - 1].X + Polygon[0].X) * (Polygon[0].Y - Polygon[Polygon.Length - 1].Y);

            return -A;
        }


        /// <summary>
        /// Empty or null input returns the origin.
        /// </summary>
        public static Vector3 CentroidXY(Vector3[] Polygon)
        {
            //Using Trapezoid Summation
            float Cx = 0f;
            float Cy = 0f;
            float Cz = 0f;

            if (Polygon == null || Polygon.Length == 0)
                return new Vector3(Cx, Cy, Cz);

            //The Area on the XY plane of the polygon
            float A = AreaXY(Polygon);

            //If the polygon has no area on the XY plane (Like a vertical line)
            //then we can't use the area centroid, so user the average of the
            //edges on the XY plane
            if (Math.Abs(A) <= (1e-8))
            {
                //Find the edges on X and Y and use their average
                float xmin = Polygon[0].X, xmax = Polygon[0].X, ymin = Polygon[0].Y, ymax = Polygon[0].Y;
                for (int i = 1; i < Polygon.Length; i++)
                {
                    xmin = Math.Min(xmin, Polygon[i].X);
                    xmax = Math.Max(xmax, Polygon[i].X);
                    ymin = Math.Min(ymin, Polygon[i].Y);
                    ymax = Math.Max(ymax, Polygon[i].Y);
                }
                Cx = 0.5f * (xmin + xmax);
                Cy = 0.5f * (ymin + ymax);
            }
            else
            {
                //We have a good area, so use the standard area centroid algorithm
                for (int i = 0; i < Polygon.Length - 1; i++)
                {
                    Cx += (Polygon[i].X + Polygon[i + 1].X) * (Polygon[i].X * Polygon[i + 1].Y - Polygon[i + 1].X * Polygon[i].Y);
                }
                Cx += (Polygon[Polygon.Length - 1].X + Polygon[0].X) * (Polygon[Polygon.Length - 1].X * Polygon[0].Y - Polygon[0].X * Polygon[Polygon.Length - 1].Y);
                // The sum is negated to match the sign convention of AreaXY, so both signs cancel
                // for clockwise input.
                Cx = -Cx / (6f * A);

                for (int i = 0; i < Polygon.Length - 1; i++)
                {
                    Cy += (Polygon[i].Y + Polygon[i + 1].Y) * (Polygon[i].X * Polygon[i + 1].Y - Polygon[i + 1].X * Polygon[i].Y);
                }
                Cy += (Polygon[Polygon.Length - 1].Y + Polygon[0].Y) * (Polygon[Polygon.Length - 1].X * Polygon[0].Y - Polygon[0].X * Polygon[Polygon.Length - 1].Y);
                Cy = -Cy / (6f * A);
            }
            //Z is the average of all points in Z
            for (int i = 0; i < Polygon.Length; i++)
                Cz += Polygon[i].Z;
            Cz /= (float)Polygon.Length;

            return new Vector3(Cx, Cy, Cz);
        }


        /// <summary>
        /// Returns the principal axis angle in radians for the polygon relative to Centre; Z is
        /// discarded. a, b and c are the second moments Ixx, Iyy and the product moment about
        /// Centre.
        /// </summary>
        public static double ComputePrincipalAxisOrientation(Vector3[] passedPolygon, Vector3 Centre)
        {
            //Compute the principle axis of a 2D closed polygon

            double a = 0d, b = 0d, c = 0d;
            int d = 0;
            double theta = 0d;

            if (passedPolygon == null || passedPolygon.Length == 0)
                return 0;

            Vector3[] polygon = new Vector3[passedPolygon.Length];
            for (int i = 0; i < polygon.Length; i++)
            {
                polygon[i].X = passedPolygon[i].X - Centre.X;
                polygon[i].Y = passedPolygon[i].Y - Centre.Y;
            }

            for (int i = 0; i < polygon.Length; i++)
            {
                // d is the index of the next vertex, wrapping to 0 on the last vertex to close the
                // polygon.
                if (i < (polygon.Length - 1))
                    d++;
                else
                    d = 0;

                a += (polygon[i].Y * polygon[i].Y + polygon[i].Y * polygon[d].Y + polygon[d].Y * polygon[d].Y) * (polygon[i].X * polygon[d].Y - polygon[d].X * polygon[i].Y);
                b += (polygon[i].X * polygon[i].X + polygon[i].X * polygon[d].X + polygon[d].X * polygon[d].X) * (polygon[i].X * polygon[d].Y - polygon[d].X * polygon[i].Y);
                c += (polygon[i].X * polygon[d].Y + 2d * polygon[i].X * polygon[i].Y + 2d * polygon[d].X * polygon[d].Y + polygon[d].X * polygon[i].Y) * (polygon[i].X * polygon[d].Y - polygon[d].X * polygon[i].Y);
            }

            a /= 12;
            b /= 12;
            c /= 24;

            theta = 0;

            // When Ixx and Iyy are nearly equal the axis is undefined and 0 is used rather than
            // dividing by a tiny difference.
            if (Math.Abs(a - b) > 0.0001)
                theta = -Math.Atan(2 * c / (a - b)) / 2;

            double IXX_rot = (a + b) / 2 + (a - b) / 2 * Math.Cos(2 * theta) - c * Math.Sin(2 * theta);
            double IYY_rot = (a + b) / 2 - (a - b) / 2 * Math.Cos(2 * theta) + c * Math.Sin(2 * theta);

            // Atan gives one of two perpendicular axes; rotate by Pi/2 so the returned axis is the
            // one with the larger rotated moment.
            if (Math.Abs(IXX_rot) < Math.Abs(IYY_rot))
                theta += Math.PI / 2;

            return theta;

        }



        /// <summary>
        /// Area of the fan: the points of Fan followed by AnchorPoint as the closing vertex.
        /// </summary>
        public static float AreaXY(Vector3 AnchorPoint, Vector3[] Fan)
        {
            if (Fan == null)
                return 0f;
            Vector3[] tmp = new Vector3[(Fan.Length + 1)];
            Array.Copy(Fan, tmp, Fan.Length);
            tmp[Fan.Length] = AnchorPoint;
            return AreasVolumes.AreaXY(tmp);
        }
    }
}
