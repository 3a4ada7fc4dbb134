/*
 * Provides static 2D and 3D geometry tests built on SharpDX Vector3: line, ray and segment
 * intersections, point-in-polygon parity tests, and point, segment and polygon tests against a
 * four-sided pyramid. The 2D routines read only X and Y and solve a1 + lambda·d1 = a2 + nu·d2 with
 * closed-form cross-product ratios, calling isParallel2D first to reject near-parallel pairs. The
 * pyramid routines go through LinePlaneIntersection, which solves a 3×3 system with
 * Matrices.InverseMatrix3D, and RayIntersectsPositivePlaneSection, which limits a hit to the wedge
 * between two pyramid edge directions. Inclusion is then decided by counting crossings and taking
 * their parity. No instance state is kept.
 */
using System;
using SharpDX;

namespace TorraVia.Utils
{

    public class Intersections
    {
        /// <summary>
        /// Absolute bound on each component of the cross product in isPointOnLine; it is not scaled
        /// by vector lengths.
        /// </summary>
        const float TOLERANCE_POL = (float)0.00001;

        /// <summary>
        /// Rotates v by 90 degrees clockwise in the XY plane, drops Z and normalises; for example
        /// (1,0,z) gives (0,-1,0) and (0,1,z) gives (1,0,0).
        /// </summary>
        public static Vector3 Get2DNormal(Vector3 v)
        {
            Vector3 Result = new Vector3(v.Y, -v.X, 0);
            Result.Normalize();
            return Result;
        }

        /// <summary>
        /// Unit normal of the direction from a to b, on the clockwise (right-hand) side when
        /// walking from a to b.
        /// </summary>
        public static Vector3 Get2DNormal(Vector3 a, Vector3 b)
        {
            return Get2DNormal(Vector3.Subtract(b, a));
        }

        //Gets point in a1/a2 line offset by perpendicular distance h1, intersected with a2/a3 line offset by distance h2
        public static Vector3 GetOffsetCorner(Vector3 a1, Vector3 a2, Vector3 a3, float h1, float h2)
        {
            // Each line is shifted along its own clockwise unit normal, so a positive h moves it
            // to the right of travel; for a1=(0,0), a2=(1,0), a3=(1,1) and h1=h2=1 the shifted
            // lines are y=-1 and x=2, and the result is (2,-1,0).
            Vector3 v12 = Vector3.Subtract(a2, a1);
            Vector3 u12 = Get2DNormal(v12);

            Vector3 v23 = Vector3.Subtract(a3, a2);
            Vector3 u23 = Get2DNormal(v23);

            // The 0.01 tolerance treats turns whose sine is below about 0.1 in magnitude as
            // straight, near U-turns included. Because this test is looser than the 0.0001 test
            // inside GetIntersection2D, passing it means that call does not throw.
            if (!isParallel2D(v12, v23, true, 0.01f))
            {
                float lambda, nu;
                return Intersections.GetIntersection2D(new Vector3(a1.X + h1 * u12.X, a1.Y + h1 * u12.Y, 0), v12,
                    new Vector3(a2.X + h2 * u23.X, a2.Y + h2 * u23.Y, 0), v23, out lambda, out nu);
            }
            // For nearly straight or reversed corners there is no usable intersection, so the
            // corner is a2 pushed out along the second segment's normal by the larger of the two
            // offsets.
            return new Vector3(a2.X + Math.Max(h1, h2) * u23.X, a2.Y + Math.Max(h1, h2) * u23.Y, 0);
        }

        public static Vector3 GetRouteDeadEndCorner(Vector3 fromPos, Vector3 toPos,
                    float AxialOffset, float TransverseOffset, bool isFrom, bool isLeft)
        {
            // Works in the XY plane only: Z of the axis is dropped before normalising, and the
            // result keeps the Z of the base point. Positions that coincide in XY give a zero
            // length and NaN components.
            Vector3 normalisedAxisVector = Vector3.Subtract(toPos, fromPos);
            normalisedAxisVector.Z = 0f;
            normalisedAxisVector = Vector3.Multiply(normalisedAxisVector, 1 / normalisedAxisVector.Length() );

            // Same clockwise normal as Get2DNormal, so a positive transverse offset lies to the
            // right of travel from fromPos to toPos.
            Vector3 normalisedTransverseVector = new Vector3(normalisedAxisVector.Y, -normalisedAxisVector.X, 0);

            // At the from end the axial offset points backwards, away from toPos; at the to end it
            // points forward, beyond toPos.
            if ( isFrom )
            {
                AxialOffset = -AxialOffset;
            }

            float TransVectorMultiple = TransverseOffset;

            // isLeft moves the point to the other side of the axis.
            if ( isLeft )
            {
                TransVectorMultiple = -TransverseOffset;
            }

            // Example: fromPos=(0,0,5), toPos=(10,0,5), AxialOffset=2, TransverseOffset=1 gives
            // (12,-1,5) at the to end, (12,1,5) with isLeft, and (-2,-1,5) at the from end.
            if (isFrom)
            {
                return Vector3.Add(Vector3.Add(fromPos, Vector3.Multiply(normalisedAxisVector, AxialOffset) ), 
                    Vector3.Multiply(normalisedTransverseVector, TransVectorMultiple));
            }
            else
            {
                return Vector3.Add(Vector3.Add(toPos, Vector3.Multiply(normalisedAxisVector, AxialOffset)),
                    Vector3.Multiply(normalisedTransverseVector, TransVectorMultiple));
            }
        }

        /// <summary>
        /// Defaults: short vectors count as parallel and the tolerance is 0.0001.
        /// </summary>
        public static bool isParallel2D(Vector3 v1, Vector3 v2)
        {
            return isParallel2D(v1, v2, true);
        }

        public static bool isParallel2D(Vector3 v1, Vector3 v2, bool isFilterOutSmallVectors)
        {
            return isParallel2D(v1, v2, isFilterOutSmallVectors, 0.0001f);
        }

        /// <summary>
        /// Compares the squared 2D cross product with Tol times the product of squared lengths,
        /// which tests sin² of the angle against Tol; with Tol=0.0001, vectors within about 0.57
        /// degrees of the same or of opposite directions count as parallel. Only X and Y are read.
        /// </summary>
        public static bool isParallel2D(Vector3 v1, Vector3 v2, bool isFilterOutSmallVectors, float Tol)
        {
            float lhs = (v2.X * v1.Y - v2.Y * v1.X);
            float rhs = (v1.X * v1.X + v1.Y * v1.Y) * (v2.X * v2.X + v2.Y * v2.Y);

            //v1 or v2 might have zero length.
            //in case of route like 0->4, just after it is drawn there is some zero-length vector(s)
            if (rhs < Tol & isFilterOutSmallVectors)
            {
                // Returning true here makes the callers in this class stop before dividing by the
                // near-zero cross product.
                return true;
            }

            // With filtering off, two zero-length vectors give 0 < 0, so they are reported as not
            // parallel.
            return (lhs * lhs) < Tol * rhs;
        }

        /// <summary>
        /// Uses a default tolerance of 0.00001 on the ray parameter.
        /// </summary>
        public static bool RayIntervalIntersect(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2)
        {
            return RayIntervalIntersect(a1, b1, a2, b2, 0.00001f);
        }

        public static bool RayIntervalIntersect(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2, double TOL)
        {
            float lambda = 0;
            return RayIntervalIntersect(a1, b1, a2, b2, TOL, out lambda);
        }

        public static bool RayIntervalIntersect(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2, double TOL, out float lambda)
        {
            float nu = 0;
            return RayIntervalIntersect(a1, b1, a2, b2, TOL, out lambda, out nu);
        }

        /// <summary>
        /// Ray from a1 in direction b1 (b1 is a direction here, not an end point) against the
        /// segment a2→b2, in XY. nu is the position on the segment, from 0 at a2 to 1 at b2, and
        /// lambda is the distance along the ray in multiples of b1's length.
        /// </summary>
        public static bool RayIntervalIntersect(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2, double TOL, out float lambda, out float nu)
        {
            lambda = 0;
            Vector3 v1 = b1;
            Vector3 v2 = Vector3.Subtract(b2, a2);

            // The tolerance behind the ray origin never drops below 0.00001, so a TOL of 0 still
            // accepts hits a hair behind a1.
            double TOL2 = Math.Max(TOL, 0.00001f);

            nu = 0;
            // Parallel or collinear pairs, and near-zero vectors, report no hit.
            if (isParallel2D(b1, v2))
            {
                return false;
            }

            //if we are looking for roof intersections and some vertices are coincident, then nu=0 ie arrow lies in interval but not in front of a1
            nu = (a1.Y * v1.X - v1.Y * a1.X + a2.X * v1.Y - a2.Y * v1.X) / (v2.Y * v1.X - v2.X * v1.Y);
            // Both parameters come from a1 + lambda·v1 = a2 + nu·v2, each solved by crossing with
            // the other direction; the denominators are nonzero because the parallel test passed.
            // Segment ends are included with a 0.00001 margin, so a ray through a shared vertex
            // hits both adjacent edges.
            if (nu < -0.00001f || nu > (1f + 0.00001f))
            {
                return false;
            }

            lambda = (a2.Y * v2.X - v2.Y * a2.X + a1.X * v2.Y - a1.Y * v2.X) / (v1.Y * v2.X - v1.X * v2.Y);
            // Only a lower bound is applied to lambda, so any distance ahead of a1 counts.
            if (lambda < 0 - TOL2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both segments are given by end points, a1→b1 and a2→b2. The result is their crossing
        /// with Z set to 0, and isIntersect is true only when both parameters lie in [0,1] with a
        /// 0.00001 margin; otherwise the zero vector is returned. Parallel and overlapping
        /// collinear segments count as not crossing.
        /// </summary>
        public static Vector3 GetIntervalIntersection(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2, out bool isIntersect, out float nu, out float lambda)
        {
            nu = lambda = 0;
            isIntersect = false;

            Vector3 v1 = Vector3.Subtract(b1, a1);
            Vector3 v2 = Vector3.Subtract(b2, a2);

            if (isParallel2D(v1, v2))
            {
                return new Vector3();
            }

            nu = (a1.Y * v1.X - v1.Y * a1.X + a2.X * v1.Y - a2.Y * v1.X) / (v2.Y * v1.X - v2.X * v1.Y);
            if (nu < -0.00001f || nu > (1f + 0.00001f))
            {
                return new Vector3();
            }

            lambda = (a2.Y * v2.X - v2.Y * a2.X + a1.X * v2.Y - a1.Y * v2.X) / (v1.Y * v2.X - v1.X * v2.Y);
            if (lambda < -0.00001f || lambda > (1f + 0.00001f))
            {
                return new Vector3();
            }

            // The point is taken on the second segment as a2 + nu·(b2-a2); for a1=(0,0), b1=(2,2),
            // a2=(0,2), b2=(2,0) both parameters are 0.5 and the result is (1,1,0).
            Vector3 v = Vector3.Multiply(v2, nu);
            v = Vector3.Add(v, a2);
            v.Z = 0;
            isIntersect = true;
            return v;
        }

        public static Vector3 GetIntervalIntersection(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2, out bool isIntersect)
        {
            float lambda, nu;
            return GetIntervalIntersection(a1, b1, a2, b2, out isIntersect, out lambda, out nu);
        }

        /// <summary>
        /// True when segments a1→b1 and a2→b2 cross, ends included.
        /// </summary>
        public static bool IntervalsIntersect(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2)
        {
            bool res;
            GetIntervalIntersection(a1, b1, a2, b2, out res);
            return res;
        }

        /// <summary>
        /// Throws SystemException for parallel or near-zero directions instead of reporting them
        /// through a flag.
        /// </summary>
        public static Vector3 GetIntersection2D(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2, out float lambda, out float nu)
        {
            bool isIntersection;
            Vector3 res = GetIntersection2D(a1, b1, a2, b2, out lambda, out nu, out isIntersection);
            if (isIntersection)
            {
                return res;
            }

            throw new SystemException("GetIntersection: Parallel Lines");
        }

        /// <summary>
        /// Line intersection in 2D.
        /// a1, b1 is the direction for the first line
        /// a2, b2 is the direction for the second line
        /// </summary>
        /// <returns></returns>
        public static Vector3 GetIntersection2D(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2, out float lambda, out float nu, out bool isIntersection)
        {
            // Here b1 and b2 are directions, so the lines are a1 + lambda·b1 and a2 + nu·b2, with
            // no bounds on either parameter. Parallel lines give isIntersection false, both
            // parameters 0 and the zero vector.
            isIntersection = true;
            if (isParallel2D(b1, b2))
            {
                isIntersection = false;
                lambda = nu = 0;
                return new Vector3();
            }

            nu = (a1.Y * b1.X - b1.Y * a1.X + a2.X * b1.Y - a2.Y * b1.X) / (b2.Y * b1.X - b2.X * b1.Y);
            lambda = (a2.Y * b2.X - b2.Y * a2.X + a1.X * b2.Y - a1.Y * b2.X) / (b1.Y * b2.X - b1.X * b2.Y);

            // The point is built from the second line; a1 + lambda·b1 gives the same XY up to
            // rounding. Z is always 0.
            Vector3 v = Vector3.Multiply(b2, nu);
            v = Vector3.Add(v, a2);
            v.Z = 0;
            return v;
        }

        /// <summary>
        /// Same line-line solve as GetIntersection2D, returning only the parameters; parallel
        /// directions return false with both parameters left at 0.
        /// </summary>
        public static bool isLinesIntersect(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2, out float lambda, out float nu)
        {
            nu = lambda = 0;
            if (isParallel2D(b1, b2))
            {
                return false;
            }

            nu = (a1.Y * b1.X - b1.Y * a1.X + a2.X * b1.Y - a2.Y * b1.X) / (b2.Y * b1.X - b2.X * b1.Y);
            lambda = (a2.Y * b2.X - b2.Y * a2.X + a1.X * b2.Y - a1.Y * b2.X) / (b1.Y * b2.X - b1.X * b2.Y);

            return true;
        }

        /// <summary>
        /// Checks if a point belongs to a line specified by another point and a direction vector
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="b1"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public static bool isPointOnLine(Vector3 a1, Vector3 b1, Vector3 v)
        {
            // The cross product of the direction with v-a1 has length |b1| times the distance of v
            // from the line, so the absolute 0.00001 bound per component tightens as b1 gets
            // longer. All three components are tested, so this is a 3D test, and a zero b1 makes
            // every point count as on the line.
            Vector3 d = Vector3.Cross(b1, Vector3.Subtract(v, a1));
            if (Math.Abs(d.X) < TOLERANCE_POL
                && Math.Abs(d.Y) < TOLERANCE_POL
                && Math.Abs(d.Z) < TOLERANCE_POL)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// We check if point V belongs to an interval specified by end points A1, and A2
        /// </summary>
        /// <returns></returns>
        public static bool isPointOnInterval2D(Vector3 a1, Vector3 a2, Vector3 v)
        {
            // a runs from a1 to v and b from v to a2; v is inside the segment when a and b are
            // collinear and point the same way.
            float ax = v.X - a1.X;
            float ay = v.Y - a1.Y;
            float bx = a2.X - v.X;
            float by = a2.Y - v.Y;
            // The 0.002 bound applies to |a|·|b|·sin of the angle, not to a distance, so it is
            // looser near the ends of a segment than in its middle.
            if (Math.Abs(ax * by - ay * bx) > 0.002)
            {
                return false;
            }

            // A point within 0.01 of either end (squared distance below 0.0001) is on the interval
            // once it has passed the collinearity test.
            if ( Math.Abs(ax * ax + ay * ay) < 0.0001 || Math.Abs(bx * bx + by * by) < 0.0001)
            {
                return true;
            }

            // A positive dot product means v lies between the ends: for a1=(0,0), a2=(2,0),
            // v=(1,0) it is 1 and the result is true; for v=(3,0) it is -3 and the result is
            // false.
            if (ax * bx + ay * by > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// http://en.wikipedia.org/wiki/Line-plane_intersection
        /// http://www.realtimerendering.com/intersections.html
        /// http://mathworld.wolfram.com/Line-PlaneIntersection.html
        /// </summary>
        /// <param name="x1">first point of line interval</param>
        /// <param name="x2">second end point of line interval</param>
        /// <param name="p0">plane's zero point</param>
        /// <param name="p1">plane point that defines a vector from p0 to p1 which is "x" direction along the plane</param>
        /// <param name="p2">plane point that defines a vector from p0 to p2 which is "y" direction along the plane</param>
        /// <param name="t">if lines is not parallel to the plane this might be a number between 0 and 1 thus x=x1+t*(x2-x1), and it might be lying outside the interval</param>
        /// <param name="u">direction (from zero point of the plane) along axis x1-p1 of intersection with the plane </param>
        /// <param name="v">direction (from zero point of the plane) along axis x1-p2 of intersection with the plane</param>
        /// <returns></returns>
        public static Vector3 LinePlaneIntersection(Vector3 x1, Vector3 x2,
            Vector3 p0, Vector3 p1, Vector3 p2, out float t, out float u, out float v,
            out bool isNoIntersection)
        {
            isNoIntersection = false;
            t = u = v = 0;

            float a11, a12, a13;
            float a21, a22, a23;
            float a31, a32, a33;

            // Solves x1 + t(x2-x1) = p0 + u(p1-p0) + v(p2-p0), rearranged as t(x1-x2) + u(p1-p0) +
            // v(p2-p0) = x1-p0, with those three vectors as matrix columns; u and v are the
            // coefficients of the edge vectors p1-p0 and p2-p0. Only an exactly zero determinant
            // counts as no intersection, so a line nearly parallel to the plane yields a very
            // large t.
            if (Matrices.InverseMatrix3D(x1.X - x2.X, p1.X - p0.X, p2.X - p0.X,
                    x1.Y - x2.Y, p1.Y - p0.Y, p2.Y - p0.Y,
                    x1.Z - x2.Z, p1.Z - p0.Z, p2.Z - p0.Z,
                out a11, out a12, out a13, out a21, out a22, out a23, out a31, out a32, out a33))
            {
                // Each parameter is one row of the inverse multiplied by x1-p0.
                t = ((x1.X - p0.X) * a11 + (x1.Y - p0.Y) * a12 + (x1.Z - p0.Z) * a13);
                u = ((x1.X - p0.X) * a21 + (x1.Y - p0.Y) * a22 + (x1.Z - p0.Z) * a23);
                v = ((x1.X - p0.X) * a31 + (x1.Y - p0.Y) * a32 + (x1.Z - p0.Z) * a33);

                // t is not clamped, so the returned point can lie outside the segment x1→x2.
                return Vector3.Add(x1, Vector3.Multiply(Vector3.Subtract(x2, x1), t));
            }

            // The system is singular when the line is parallel to the plane, x1 equals x2, or the
            // plane points are collinear; all outputs stay zero.
            isNoIntersection = true;

            return new Vector3();
        }

        /// <summary>
        /// Here a and b are directions from p0, not points, so the region is the wedge p0 + u·a +
        /// v·b with u, v ≥ 0. A hit counts only inside that wedge, at or after x1 toward x2 (t ≥
        /// 0), and at world Z ≥ 0. t is written even when the result is false.
        /// </summary>
        private static bool RayIntersectsPositivePlaneSection(Vector3 x1, Vector3 x2, Vector3 p0, Vector3 a, Vector3 b, out float t)
        {
            t = 0;
            bool isNoIntersection;
            float u, v;
            Vector3 int1 = LinePlaneIntersection(x1, x2, p0, Vector3.Add(p0, a), Vector3.Add(p0, b), out t, out u, out v, out isNoIntersection);
            if (isNoIntersection)
            {
                return false;
            }

            if (int1.Z < 0)
            {
                return false;
            }
            if (u < 0)
            {
                return false;
            }
            if (v < 0)
            {
                return false;
            }
            if (t < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Polygon must be None Self Intersecting (closed) polygon is specified by head but not tail 
        /// </summary>
        /// <param name="v"></param>
        /// <param name="Polygon"></param>
        /// <returns></returns>
        public static bool PointLiesInsidePolygon2D(Vector3 v, Vector3[] Polygon, bool isStrict)
        {
            // Runs the test with no near-boundary shortcut (min_distance 0).
            return PointLiesInsidePolygon2D(v, Polygon, isStrict, 0);
        }

        public static bool PointLiesInsidePolygon2D(Vector3 v, Vector3[] Polygon, bool isStrict, float min_distance)
        {
            // A null polygon, or one with fewer than three vertices, never contains the point.
            if (Polygon == null)
            {
                return false;
            }
            if (Polygon.Length < 3)
            {
                return false;
            }

            int interectionsCount = 0;
            double TOL = 0.0;

            // Strict mode accepts crossings up to 0.01 behind v; otherwise the ray tolerance falls
            // back to the 0.00001 floor inside RayIntervalIntersect.
            if ( isStrict )
            {
                TOL = 0.01;
            }

            for (int i = 0; i < Polygon.Length; i++)
            {
                // The polygon is closed implicitly: the last edge runs from the final vertex back
                // to Polygon[0].
                int j = i + 1;
                if (j == Polygon.Length)
                {
                    j = 0;
                }
                float lambda;
                // Casts a ray in one fixed direction whose length is about 1, so lambda is close
                // to the distance from v along the ray.
                if (RayIntervalIntersect(v, new Vector3(0.7633863f, 0.6459423f, 0), Polygon[i], Polygon[j], TOL, out lambda))
                {
                    // With min_distance > 0, a crossing closer than min_distance along the ray, or
                    // a hit edge whose start vertex lies within min_distance of v, returns inside
                    // at once and skips the parity count.
                    if (min_distance > 0)
                    {
                        if (Math.Abs(lambda) < min_distance
                            || (v.X - Polygon[i].X) * (v.X - Polygon[i].X) + (v.Y - Polygon[i].Y) * (v.Y - Polygon[i].Y)
                                < min_distance * min_distance)
                        {
                            return true;
                        }
                    }

                    interectionsCount++;
                }
            }

            int r;
            // An odd number of crossings means inside; for the unit square and v=(0.5,0.5) only
            // the edge x=1 is hit (at lambda about 0.65), so the result is true.
            Math.DivRem(interectionsCount, 2, out r);
            if (r == 0)
            {
                // In non-strict mode a point within 0.001 of any vertex (squared distance below
                // 0.000001) counts as inside even with an even count.
                if (!isStrict)
                {
                    //tolerance
                    for (int i = 0; i < Polygon.Length; i++)
                    {
                        if ((Polygon[i].X - v.X) * (Polygon[i].X - v.X) + (Polygon[i].Y - v.Y) * (Polygon[i].Y - v.Y) < 0.000001)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// v1 to v4 are edge directions from Apex, taken in order around the pyramid, and each side
        /// is the wedge between two consecutive directions. A vertical ray goes up from x, and each
        /// side it pierces at or above x and at Z ≥ 0 adds one. An odd count (1 or 3) means inside;
        /// 0, 2 or 4 means outside.
        /// </summary>
        public static bool PointInsideViewPyramid(Vector3 x, Vector3 Apex, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            float lambda;
            Vector3 UpZ = new Vector3(x.X, x.Y, x.Z + 1);
            int cnt = 0;
            if (RayIntersectsPositivePlaneSection(x, UpZ, Apex, v1, v2, out lambda)) { cnt++; }
            if (RayIntersectsPositivePlaneSection(x, UpZ, Apex, v2, v3, out lambda)) { cnt++; }
            if (RayIntersectsPositivePlaneSection(x, UpZ, Apex, v3, v4, out lambda)) { cnt++; }
            if (RayIntersectsPositivePlaneSection(x, UpZ, Apex, v4, v1, out lambda)) { cnt++; }

            if (cnt == 1 || cnt == 3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inside requires the midpoint to be inside and no side to be crossed strictly between x1
        /// and x2 (0 &lt; t &lt; 1); touching a side exactly at an end point does not reject.
        /// </summary>
        public static bool IntervalInsideViewPyramid(Vector3 x1, Vector3 x2, Vector3 Apex, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            if (!PointInsideViewPyramid(new Vector3(0.5f * (x1.X + x2.X), 0.5f * (x1.Y + x2.Y), 0.5f * (x1.Z + x2.Z)), Apex, v1, v2, v3, v4))
            {
                return false;
            }
            float lambda = 0;
            if (RayIntersectsPositivePlaneSection(x1, x2, Apex, v1, v2, out lambda))
            {
                if (lambda > 0 && lambda < 1)
                {
                    return false;
                }
            }

            if (RayIntersectsPositivePlaneSection(x1, x2, Apex, v2, v3, out lambda))
            {
                if (lambda > 0 && lambda < 1)
                {
                    return false;
                }
            }

            if (RayIntersectsPositivePlaneSection(x1, x2, Apex, v3, v4, out lambda))
            {
                if (lambda > 0 && lambda < 1)
                {
                    return false;
                }
            }

            if (RayIntersectsPositivePlaneSection(x1, x2, Apex, v4, v1, out lambda))
            {
                if (lambda > 0 && lambda < 1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirror of IntervalInsideViewPyramid: true as soon as the midpoint is inside or any side
        /// is crossed strictly within the segment.
        /// </summary>
        public static bool IntervalPartiallyInsidePyramid(Vector3 x1, Vector3 x2, Vector3 Apex, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            if (PointInsideViewPyramid(new Vector3(0.5f * (x1.X + x2.X), 0.5f * (x1.Y + x2.Y), 0.5f * (x1.Z + x2.Z)), Apex, v1, v2, v3, v4))
            {
                return true;
            }

            float lambda = 0;
            if (RayIntersectsPositivePlaneSection(x1, x2, Apex, v1, v2, out lambda))
            {
                if (lambda > 0 && lambda < 1)
                {
                    return true;
                }
            }

            if (RayIntersectsPositivePlaneSection(x1, x2, Apex, v2, v3, out lambda))
            {
                if (lambda > 0 && lambda < 1)
                {
                    return true;
                }
            }

            if (RayIntersectsPositivePlaneSection(x1, x2, Apex, v3, v4, out lambda))
            {
                if (lambda > 0 && lambda < 1)
                {
                    return true;
                }
            }

            if (RayIntersectsPositivePlaneSection(x1, x2, Apex, v4, v1, out lambda))
            {
                if (lambda > 0 && lambda < 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tests every edge, including the closing edge from the last vertex to the first; an empty
        /// array throws at that closing index, and a single vertex tests a zero-length edge.
        /// </summary>
        public static bool PolygonInsidePyramid(Vector3[] Polygon, Vector3 Apex, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            for (int i = 0; i <= Polygon.Length - 2; i++)
            {
                if (!IntervalInsideViewPyramid(Polygon[i], Polygon[i + 1], Apex, v1, v2, v3, v4))
                {
                    return false;
                }
            }
            if (!IntervalInsideViewPyramid(Polygon[Polygon.Length - 1], Polygon[0], Apex, v1, v2, v3, v4))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// We project a half of a ray onto the polygon using standard method for 2D case and count up the number of intersections
        /// with polygon edges
        /// </summary>
        /// <param name="Polygon"></param>
        /// <param name="Apex"></param>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="v3"></param>
        /// <param name="v4"></param>
        /// <returns></returns>
        public static bool PolygonXYPartiallyInsidePyramid(Vector3[] Polygon, Vector3 Apex, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            float lambda, nu, zeta;
            bool isNoIntersection;
            // Centroid averages the four edge directions, giving a direction between them from
            // Apex. That axis is intersected with the horizontal plane through Polygon[0], spanned
            // by unit steps in X and Y, so the polygon is treated as flat at Polygon[0].Z.
            Vector3 Centroid = new Vector3(0.25f * (v1.X + v2.X + v3.X + v4.X), 0.25f * (v1.Y + v2.Y + v3.Y + v4.Y), 0.25f * (v1.Z + v2.Z + v3.Z + v4.Z));
            Vector3 c1 = Intersections.LinePlaneIntersection(Apex, Vector3.Add(Apex, Centroid), Polygon[0],
                new Vector3(Polygon[0].X + 1, Polygon[0].Y, Polygon[0].Z), new Vector3(Polygon[0].X, Polygon[0].Y + 1, Polygon[0].Z),
                out lambda, out nu, out zeta, out isNoIntersection);
            // lambda > 0 keeps only hits in front of the apex; the hit c1 is then tested against
            // the polygon's XY outline by crossing parity along a fixed ray direction, using the
            // default ray tolerance.
            if (!isNoIntersection && lambda > 0)
            {
                //we should be projecting a half-ray onto the polygon to double check if the point belongs to the polygon
                //Though there is a also a possibility of treating a problem point as located on the boundary
                int interectionsCount = 0;

                // Edges are taken in order, and the closing edge is handled after the loop.
                for (int i = 0; i <= Polygon.Length - 2; i++)
                {
                    if (Intersections.RayIntervalIntersect(c1, new Vector3(0.12345f, 0.87654f, 0),
                        Polygon[i], Polygon[i + 1]))
                    {
                        interectionsCount++;
                    }
                }
                if (Intersections.RayIntervalIntersect(c1, new Vector3(0.12345f, 0.87654f, 0),
                     Polygon[Polygon.Length - 1], Polygon[0]))
                {
                    interectionsCount++;
                }

                int r;
                Math.DivRem(interectionsCount, 2, out r);
                if (r != 0)
                {
                    return true;
                }
            }

            // If the axis does not pierce the polygon, the polygon still counts when any edge, the
            // closing one included, is partly inside the pyramid.
            for (int i = 0; i <= Polygon.Length - 2; i++)
            {
                if (IntervalPartiallyInsidePyramid(Polygon[i], Polygon[i + 1], Apex, v1, v2, v3, v4))
                {
                    return true;
                }
            }
            if (IntervalPartiallyInsidePyramid(Polygon[Polygon.Length - 1], Polygon[0], Apex, v1, v2, v3, v4))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The method does NOT check if the polygon is entirely enclosed by the pyramids
        /// </summary>
        /// <param name="Polygon"></param>
        /// <param name="Apex"></param>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="v3"></param>
        /// <param name="v4"></param>
        /// <returns></returns>
        public static bool is3DPolygonPartiallyInsideSelection(Vector3[] Polygon, float BottomHeight, float TopHeight, Vector3 Apex, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
        {
            // The polygon is used as the XY outline of a prism between BottomHeight and TopHeight,
            // and its own Z values are ignored. Tests run in order (bottom face, top face, then
            // each side wall and vertical edge) and return true at the first hit.
            if (Polygon == null)
            {
                return false;
            }

            //Projecting the half-ray over bottom polygon
            Vector3[] PolyClone = (Vector3[])Polygon.Clone();
            // Array.Clone copies the Vector3 values, so setting Z does not change the caller's
            // array.
            for (int i = 0; i <= Polygon.Length - 1; i++)
            {
                PolyClone[i].Z = BottomHeight;
            }
            if (PolygonXYPartiallyInsidePyramid(PolyClone, Apex, v1, v2, v3, v4))
            {
                return true;
            }

            // A flat prism has only one face, and it has already been tested.
            if (TopHeight == BottomHeight)
            {
                return false;
            }

            for (int i = 0; i <= Polygon.Length - 1; i++)
            {
                PolyClone[i].Z = TopHeight;
            }
            if (PolygonXYPartiallyInsidePyramid(PolyClone, Apex, v1, v2, v3, v4))
            {
                return true;
            }

            //Now checking per-segment, for each polygon edge including vertical ones
            Vector3 Centroid = new Vector3(0.25f * (v1.X + v2.X + v3.X + v4.X), 0.25f * (v1.Y + v2.Y + v3.Y + v4.Y), 0.25f * (v1.Z + v2.Z + v3.Z + v4.Z));
            Vector3 p1, p2;
            float lambda, nu, zeta;
            bool isNoIntersection;
            for (int i = 0; i <= PolyClone.Length - 1; i++)
            {
                p1 = PolyClone[i];
                if (i < PolyClone.Length - 1)
                {
                    p2 = PolyClone[i + 1];
                }
                else
                {
                    p2 = PolyClone[0];
                }

                // PolyClone now holds TopHeight, so both ends are reset to the bottom. The wall
                // plane has p1 as origin, u along the footprint edge to p2 and v up to TopHeight,
                // so 0 < u < 1 and 0 < v < 1 is a hit inside the wall rectangle.
                p1.Z = p2.Z = BottomHeight;

                Vector3 c1 = Intersections.LinePlaneIntersection(Apex, Vector3.Add(Apex, Centroid),
                    p1, p2, new Vector3(p1.X, p1.Y, TopHeight),
                    out lambda, out nu, out zeta, out isNoIntersection);

                // lambda > 0 puts the hit in front of the apex along the axis.
                if (lambda > 0 && nu > 0 && zeta > 0 && nu<1 && zeta<1 && !isNoIntersection)
                {
                    return true;
                }

                // The vertical edge at p1 is checked as a segment; edges along the top and bottom
                // are covered by the face tests above.
                if (IntervalPartiallyInsidePyramid(p1, new Vector3(p1.X,p1.Y,TopHeight), Apex, v1, v2, v3, v4))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Intervals holds segments as consecutive point pairs (0,1), (2,3) and so on; with an odd
        /// length the last point is unused, so five points give two segments. Returns the nearest
        /// point in XY where the ray from Point along Direction meets a segment, ends included, or
        /// Point itself when none is met.
        /// </summary>
        public static Vector3 ExtendLineToPolygonIntersection(Vector3 Point, Vector3 Direction, Vector3[] Intervals)
        {
            double minDistance = double.MaxValue;
            double distance;
            Vector3 ClosestPoint = Vector3.Zero;
            for (int i = 0; i <= Intervals.Length / 2.0 - 1; i++)
            {
                try
                {
                    float lambda, nu;
                    // Parallel segments make GetIntersection2D throw, and the empty catch skips
                    // them.
                    Vector3 p = Intersections.GetIntersection2D(Point, Direction,
                        Intervals[2 * i], Vector3.Subtract(Intervals[2 * i + 1], Intervals[2 * i]),
                        out lambda, out nu);

                    //Making sure that the resultant is also within the interval
                    if (lambda >= 0 && nu >= 0 && nu <= 1 )
                    {
                        // Distances are compared squared, which keeps the same order as true
                        // distance.
                        distance = Distances.LengthSquared2D(Vector3.Subtract(p, Point));
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            ClosestPoint = p;
                        }
                    }
                }
                catch
                {
                }
            }

            // minDistance still at MaxValue means no segment was met.
            if (minDistance != double.MaxValue)
            {
                return ClosestPoint;
            }
            else
            {
                return Point;
            }
        }

        /// <summary>
        /// Ray-triangle test in the Möller–Trumbore form: a is the origin and b the direction of
        /// the line, and v1 to v3 are the triangle. u and v are barycentric weights scaled by det,
        /// and the hit lies inside when u ≥ 0, v ≥ 0 and u + v ≤ det.
        /// </summary>
        public static bool isLineTriangleIntersects(Vector3 a, Vector3 b, Vector3 v1, Vector3 v2, Vector3 v3, out float DistanceToTriangle)
        {
            DistanceToTriangle = float.MaxValue;

            Vector3 e1 = Vector3.Subtract(v2, v1);
            Vector3 e2 = Vector3.Subtract(v3, v1);
            Vector3 h = Vector3.Cross(b, e2);
            float det = Vector3.Dot(e1, h);

            Vector3 s;
            // Flipping s together with det keeps the signs of u, v and t correct, so triangles
            // facing either way are handled.
            if (det > 0)
            {
                s = Vector3.Subtract(a, v1);
            }
            else
            {
                s = Vector3.Subtract(v1, a);
                det = -det;
            }

            // det near zero means the line runs nearly parallel to the triangle's plane; the
            // 0.0001 bound is absolute and scales with |b| and the edge lengths.
            if (det > 0.0001)
            {
                float u = Vector3.Dot(s, h);
                if (u >= 0 && u <= det)
                {
                    Vector3 q = Vector3.Cross(s, e1);
                    float v = Vector3.Dot(b, q);
                    if (v >= 0 && u + v <= det)
                    {
                        // t is the distance from a in multiples of |b|; its sign is not tested, so
                        // a triangle behind a also returns true, with a negative distance.
                        float t = Vector3.Dot(e2, q);
                        t /= det;
                        u /= det;
                        v /= det;
                        DistanceToTriangle = t;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
