/*
 * Computes distances, projections and overlap measures between points, infinite lines, line
 * segments and closed polygons as SharpDX vectors, with 2D variants that ignore or zero the Z
 * component. Lines are given as a start point plus a direction, segments as two end points, and
 * the methods report a parameter lambda so the closest point is start + lambda * direction. The
 * segment methods build on the line methods: they compute the unclamped parameter first, then
 * clamp it to 0..1 or fall back to the nearer end point. Polygon methods walk every edge,
 * including the closing edge from the last corner back to the first, and keep the smallest squared
 * distance before taking one square root.
 */
using System;
using SharpDX;

namespace TorraVia.Utils
{
	public class Distances
	{
        /// <summary>
        /// TorraVia.Utils.Distances.LengthSquared2D
        /// </summary>
        public static float LengthSquared2D(Vector3 v)
        {
            // Z is ignored, so (3,4,100) gives 25.
            return v.X * v.X + v.Y * v.Y;
        }

        /// <summary>
        /// TorraVia.Utils.Distances.Length2D
        /// </summary>
        public static float Length2D(Vector3 v)
		{
			return (float)Math.Sqrt((double)(v.X * v.X + v.Y * v.Y));
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointWithinCircle2D
        /// </summary>
        public static bool PointWithinCircle2D(Vector3 Point, Vector3 a, Vector3 b)
		{
			// Both tests use the squared length from a to b, plus a tolerance of 1E-05, as the
			// bound, so the point must be closer than that length to both a and b. For a=(0,0),
			// b=(2,0) the bound is 4; (1,1) gives 2 and 2 and returns true, while (3,0) gives 9
			// from a and returns false.
			float num = LengthSquared2D(Vector3.Subtract(b, a));
			return LengthSquared2D(Vector3.Subtract(Point, a)) < num + 1E-05 && LengthSquared2D(Vector3.Subtract(Point, b)) < num + 1E-05;
		}

        /// <summary>
        /// TorraVia.Utils.Distances.GetProportionOfLineSegmentWithin2DDistanceOfPoint
        /// </summary>
        public static float GetProportionOfLineSegmentWithin2DDistanceOfPoint(Vector3 v, Vector3 x1, Vector3 x2, float Distance)
		{
			Vector3 vector = x1;
			Vector3 vector2 = Vector3.Subtract(x2, x1);
			Vector3 vector3 = Vector3.Subtract(vector, v);
			vector.Z = (vector2.Z = vector3.Z);
			// If both end points are within Distance in X and Y, the whole segment is, so 1 is
			// returned without solving.
			if (LengthSquared2D(Vector3.Subtract(x1, v)) <= Distance * Distance && LengthSquared2D(Vector3.Subtract(x2, v)) <= Distance * Distance)
			{
				return 1f;
			}
			// Solves |x1 + t*(x2-x1) - v|² = Distance² in X and Y as a quadratic A t² + B t + C =
			// 0, with A, B and C built here from the direction and from the offset of x1 to v.
			float num = vector2.X * vector2.X + vector2.Y * vector2.Y;
			float num2 = 2f * vector3.X * vector2.X + 2f * vector3.Y * vector2.Y;
			float num3 = vector3.X * vector3.X + vector3.Y * vector3.Y - Distance * Distance;
			float num4 = num2 * num2 - 4f * num * num3;
			// A discriminant of zero or less means the line through the segment touches or misses
			// the circle, so no part counts. This also covers x1 equal to x2 outside the circle,
			// where A and B are both zero.
			if (num4 <= 0f)
			{
				return 0f;
			}
			num4 = (float)Math.Sqrt((double)num4);
			// The two roots are where the line enters and leaves the circle, and clamping each to
			// 0..1 keeps only the part on the segment. For v=(0,0), x1=(-2,0), x2=(2,0) and
			// Distance 1: A=16, B=-16, C=3, the roots are 0.25 and 0.75, and the result is 0.5.
			float val = (-num2 - num4) / (2f * num);
			float val2 = (-num2 + num4) / (2f * num);
			val = (float)Math.Max(0.0, Math.Min(1.0, (double)val));
			val2 = (float)Math.Max(0.0, Math.Min(1.0, (double)val2));
			return val2 - val;
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointToLineDistance2D
        /// </summary>
        public static float PointToLineDistance2D(Vector3 Point, Vector3 a, Vector3 b, out float lambda)
		{
			// b is a direction, not a second point; all three inputs are flattened to Z=0 before
			// the 3D computation.
			return PointToLineDistance(new Vector3(Point.X, Point.Y, 0f), new Vector3(a.X, a.Y, 0f), new Vector3(b.X, b.Y, 0f), out lambda);
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointToLineDistance
        /// </summary>
        public static float PointToLineDistance(Vector3 Point, Vector3 a, Vector3 b, out float lambda)
		{
			// lambda is the projection of Point minus a onto b, divided by the squared length of
			// b, so a + lambda*b is the foot of the perpendicular. For a=(0,0,0), b=(2,0,0) and
			// Point=(1,3,0), lambda is 0.5 and the distance is 3.
			lambda = Vector3.Dot(Vector3.Subtract(Point, a), b) / Vector3.DistanceSquared(b, Vector3.Zero);
			return Vector3.Distance(Point, Vector3.Add(a, Vector3.Multiply(b, lambda)));
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointToLineDistanceSquared
        /// </summary>
        public static float PointToLineDistanceSquared(Vector3 Point, Vector3 a, Vector3 b, out float lambda)
		{
			// A zero direction has no line to project onto, so lambda is set to 0 and the squared
			// distance to a is returned, measured in X and Y only.
			if (Vector3.DistanceSquared(b, Vector3.Zero) <= 0f)
			{
				lambda = 0f;
				return LengthSquared2D(Vector3.Subtract(Point, a));
			}
			lambda = Vector3.Dot(Vector3.Subtract(Point, a), b) / Vector3.DistanceSquared(b, Vector3.Zero);
			return Vector3.DistanceSquared(Point, Vector3.Add(a, Vector3.Multiply(b, lambda)));
		}

		public static float PointToLineSegmentDistance(Vector3 Point, Vector3 a1, Vector3 a2)
		{
			float num;
			return PointToLineSegmentDistance(Point, a1, a2, out num);
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointToLineSegmentDistance
        /// </summary>
        public static float PointToLineSegmentDistance(Vector3 Point, Vector3 a1, Vector3 a2, out float lambda)
		{
			return (float)Math.Sqrt((double)PointToLineSegmentDistanceSquared(Point, a1, a2, out lambda));
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointToLineSegmentDistanceSquared2D
        /// </summary>
        public static float PointToLineSegmentDistanceSquared2D(Vector3 Point, Vector3 a1, Vector3 a2, out float lambda)
		{
			return PointToLineSegmentDistanceSquared(new Vector3(Point.X, Point.Y, 0f), new Vector3(a1.X, a1.Y, 0f), new Vector3(a2.X, a2.Y, 0f), out lambda);
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointToLineSegmentDistanceSquared
        /// </summary>
        public static float PointToLineSegmentDistanceSquared(Vector3 Point, Vector3 a1, Vector3 a2)
		{
			float num;
			return PointToLineSegmentDistanceSquared(Point, a1, a2, out num);
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointToLineSegmentDistanceSquared
        /// </summary>
        public static float PointToLineSegmentDistanceSquared(Vector3 Point, Vector3 a1, Vector3 a2, out float lambda)
		{
			// The segment is treated as the line from a1 with direction a2-a1, so lambda 0 is a1
			// and lambda 1 is a2. For a1=(0,0,0), a2=(2,0,0) and Point=(3,1,0), lambda is 1.5, is
			// clamped to 1, and the result is the squared distance 2 to a2.
			float result = PointToLineDistanceSquared(Point, a1, Vector3.Subtract(a2, a1), out lambda);
			if (lambda > 1f)
			{
				lambda = 1f;
				return Vector3.DistanceSquared(a2, Point);
			}
			if (lambda < 0f)
			{
				lambda = 0f;
				return Vector3.DistanceSquared(a1, Point);
			}
			return result;
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointToPolygonDistanceMin
        /// </summary>
        public static float PointToPolygonDistanceMin(Vector3 Point, Vector3[] PolygonCorners)
		{
			// A null array or one with fewer than two corners gives 0, the same value as a point
			// lying on the outline.
			if (PolygonCorners == null)
			{
				return 0f;
			}
			if (PolygonCorners.Length < 2)
			{
				return 0f;
			}
			float num2;
			float num = float.MaxValue;
			// Uses infinite lines through each edge, not segments, so a point beyond an edge's
			// ends can get a value below its distance to the outline.
			for (int i = 0; i <= PolygonCorners.Length - 2; i++)
			{
				num = Math.Min(num, Distances.PointToLineDistanceSquared(Point, PolygonCorners[i], Vector3.Subtract(PolygonCorners[i + 1], PolygonCorners[i]), out num2));
			}
			num = Math.Min(num, Distances.PointToLineDistanceSquared(Point, PolygonCorners[PolygonCorners.Length - 1], Vector3.Subtract(PolygonCorners[0], PolygonCorners[PolygonCorners.Length - 1]), out num2));
			return (float)Math.Sqrt((double)num);
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointToPolygonDistance
        /// </summary>
        public static float PointToPolygonDistance(Vector3 Point, Vector3[] PolygonCorners)
		{
			if (PolygonCorners == null)
			{
				return 0f;
			}
			if (PolygonCorners.Length < 2)
			{
				return 0f;
			}
			float num = float.MaxValue;
			for (int i = 0; i <= PolygonCorners.Length - 2; i++)
			{
				// Same loop as above but with segments clamped to their end points. With two
				// corners, the closing edge repeats the single edge.
				num = Math.Min(num, Distances.PointToLineSegmentDistanceSquared(Point, PolygonCorners[i], PolygonCorners[i + 1]));
			}
			num = Math.Min(num, Distances.PointToLineSegmentDistanceSquared(Point, PolygonCorners[PolygonCorners.Length - 1], PolygonCorners[0]));
			return (float)Math.Sqrt((double)num);
		}

        /// <summary>
        /// TorraVia.Utils.Distances.PointToPolygonDistance2D
        /// </summary>
        public static float PointToPolygonDistance2D(Vector3 Point, Vector3[] PolygonCorners)
		{
			if (PolygonCorners == null)
			{
				return 0f;
			}
			if (PolygonCorners.Length < 2)
			{
				return 0f;
			}
			// The corners are copied with Z set to 0, so the caller's array is left unchanged.
			Vector3[] array = new Vector3[PolygonCorners.Length];
			for (int i = 0; i <= PolygonCorners.Length - 1; i++)
			{
				array[i] = new Vector3(PolygonCorners[i].X, PolygonCorners[i].Y, 0f);
			}
			return Distances.PointToPolygonDistance(new Vector3(Point.X, Point.Y, 0f), array);
		}

        /// <summary>
        /// TorraVia.Utils.Distances.LineToLineDistance
        /// </summary>
        public static float LineToLineDistance(Vector3 a1, Vector3 b1, out float lambda1, out Vector3 p1, Vector3 a2, Vector3 b2, out float lambda2, out Vector3 p2)
		{
			Vector3 a3 = Vector3.Subtract(a1, a2);
			// These sums are (a1-a2)·b2, b1·b2, (a1-a2)·b1, |b2|² and the determinant |b1|²|b2|² -
			// (b1·b2)², which is near zero when the directions are parallel or one of them is
			// zero.
			float num = a3.X * b2.X + a3.Y * b2.Y + a3.Z * b2.Z;
			float num2 = b2.X * b1.X + b2.Y * b1.Y + b2.Z * b1.Z;
			float num3 = a3.X * b1.X + a3.Y * b1.Y + a3.Z * b1.Z;
			float num4 = b2.X * b2.X + b2.Y * b2.Y + b2.Z * b2.Z;
			float num5 = (b1.X * b1.X + b1.Y * b1.Y + b1.Z * b1.Z) * num4 - num2 * num2;
			// On parallel lines every point of the first line is equally far from the second, so
			// a1 is taken and lambda2 comes from projecting a1 onto the second line.
			if (Math.Abs(num5) < 1E-08)
			{
				p1 = a1;
				lambda1 = 0f;
				Distances.PointToLineDistance(a1, a2, b2, out lambda2);
			}
			else
			{
				// Solves for the connecting vector being perpendicular to both b1 and b2. For
				// a1=(0,0,0), b1=(1,0,0), a2=(3,5,1) and b2=(0,1,0), the sums are -5, 0, -3, 1 and
				// 1, giving lambda1=3 and lambda2=-5, points (3,0,0) and (3,0,1), and distance 1.
				float num6 = num * num2 - num3 * num4;
				lambda1 = num6 / num5;
				lambda2 = (num + num2 * lambda1) / num4;
			}
			p1 = new Vector3(a1.X + lambda1 * b1.X, a1.Y + lambda1 * b1.Y, a1.Z + lambda1 * b1.Z);
			p2 = new Vector3(a2.X + lambda2 * b2.X, a2.Y + lambda2 * b2.Y, a2.Z + lambda2 * b2.Z);
			return Vector3.Subtract(p1, p2).Length();
		}

		/// <summary>
		/// Overload that discards lambda2.
		/// </summary>
		public static float LineToLineSectionDistance(Vector3 a1, Vector3 b1, out float lambda1, out Vector3 p1, Vector3 x1, Vector3 x2, out Vector3 p2)
		{
			float num;
			return LineToLineSectionDistance(a1, b1, out lambda1, out p1, x1, x2, out num, out p2);
		}

        /// <summary>
        /// TorraVia.Utils.Distances.LineToLineSectionDistance
        /// </summary>
        public static float LineToLineSectionDistance(Vector3 a1, Vector3 b1, out float lambda1, out Vector3 p1, Vector3 x1, Vector3 x2, out float lambda2, out Vector3 p2)
		{
			// A zero-length section is a single point, so the point-to-line distance is used and
			// lambda2 is 0.
			if (x1 == x2)
			{
				float result = Distances.PointToLineDistance(x1, a1, b1, out lambda1);
				p1 = new Vector3(a1.X + lambda1 * b1.X, a1.Y + lambda1 * b1.Y, a1.Z + lambda1 * b1.Z);
				p2 = x1;
				lambda2 = 0f;
				return result;
			}
			Vector3 vector = Vector3.Subtract(x2, x1);
			float result2 = Distances.LineToLineDistance(a1, b1, out lambda1, out p1, x1, vector, out lambda2, out p2);
			// When the closest point on the infinite second line falls outside the section, the
			// nearer end point is used. That is a point-to-line distance, and lambda1 is refreshed
			// to match it. p1 is recomputed from the refreshed lambda1.
			if (lambda2 < 0f)
			{
				p2 = x1;
				float result3 = Distances.PointToLineDistance(x1, a1, b1, out lambda1);
				p1 = new Vector3(a1.X + lambda1 * b1.X, a1.Y + lambda1 * b1.Y, a1.Z + lambda1 * b1.Z);
				return result3;
			}
			if (lambda2 > 1f)
			{
				p2 = x2;
				float result3 = Distances.PointToLineDistance(x2, a1, b1, out lambda1);
				p1 = new Vector3(a1.X + lambda1 * b1.X, a1.Y + lambda1 * b1.Y, a1.Z + lambda1 * b1.Z);
				return result3;
			}
			return result2;
		}

        /// <summary>
        /// TorraVia.Utils.Distances.LineSectionToLineSectionDistance
        /// </summary>
        public static float LineSectionToLineSectionDistance(Vector3 x1, Vector3 x2, out Vector3 p1, Vector3 y1, Vector3 y2, out Vector3 p2)
		{
			Vector3 b = Vector3.Subtract(x2, x1);
			Vector3 b2 = Vector3.Subtract(y2, y1);
			float num;
			float num2;
			Distances.LineToLineDistance(x1, b, out num, out p1, y1, b2, out num2, out p2);
			// Each parameter is clamped to its own section on its own, snapping to the nearer end
			// without re-solving for the other section, and the distance between the two chosen
			// points is returned.
			if (num < 0f)
			{
				p1 = x1;
			}
			if (num > 1f)
			{
				p1 = x2;
			}
			if (num2 < 0f)
			{
				p2 = y1;
			}
			if (num2 > 1f)
			{
				p2 = y2;
			}
			return Vector3.Distance(p2, p1);
		}

        /// <summary>
        /// TorraVia.Utils.Distances.ViewLineToLineSectionDistance
        /// </summary>
        public static bool ViewLineToLineSectionDistance(Vector3 ViewPosition, Vector3 ViewLineDirection, Vector3 x1, Vector3 x2, out float DistanceXYSquared, out float IntersectHeight, out float nu)
		{
			// On a false return the distance and height keep MaxValue.
			DistanceXYSquared = float.MaxValue;
			IntersectHeight = float.MaxValue;
			nu = 0f;
			Vector3 intersection2D;
			float lambda1;
			try
			{
				// The section direction is flattened to Z=0, and any exception from the
				// intersection call is taken as no hit.
				intersection2D = Intersections.GetIntersection2D(ViewPosition, ViewLineDirection, x1, new Vector3(x2.X - x1.X, x2.Y - x1.Y, 0f), out lambda1, out nu);
			}
			catch
			{
				return false;
			}
			// A hit counts only when it lies within the section (nu in 0..1) and not behind the
			// view position (lambda1 not negative).
			if (nu < 0f || nu > 1f || lambda1 < 0f)
			{
				return false;
			}
			DistanceXYSquared = (intersection2D.X - ViewPosition.X) * (intersection2D.X - ViewPosition.X) + (intersection2D.Y - ViewPosition.Y) * (intersection2D.Y - ViewPosition.Y);
			// The height is read off the 3D view line at the same parameter, so a line rising 0.5
			// per unit from Z=10 gives 12 at lambda1=4.
			IntersectHeight = ViewPosition.Z + lambda1 * ViewLineDirection.Z;
			return true;
		}

	}
}
