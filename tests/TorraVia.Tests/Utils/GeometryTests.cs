/*
 * Checks the plane geometry helpers: area signed by winding and centroid, line intersection,
 * point-to-segment distance, triangulation of a concave polygon, angle conventions and zbrent's
 * root search. Clockwise winding counts as positive area throughout.
 */
using System;
using SharpDX;
using TorraVia.Utils;
using Xunit;

namespace TorraVia.Tests.Utils
{
	public class GeometryTests
	{
		/// <summary>
		/// With x to the right and y up, the path (0,0)→(0,2)→(2,2)→(2,0) turns clockwise.
		/// </summary>
		private static readonly Vector3[] ClockwiseSquare = { new Vector3(0, 0, 0), new Vector3(0, 2, 0), new Vector3(2, 2, 0), new Vector3(2, 0, 0) };

		[Fact]
		public void AreaIsSignedByOrientationAndCentroidIsTheMiddle()
		{
			// Cloning keeps the reversal from altering the shared static array used by other
			// tests.
			Vector3[] anticlockwise = (Vector3[])ClockwiseSquare.Clone();
			Array.Reverse(anticlockwise);
			Assert.Equal(4f, AreasVolumes.AreaXY(ClockwiseSquare), 5);
			Assert.Equal(-4f, AreasVolumes.AreaXY(anticlockwise), 5);
			Assert.Equal(new Vector3(1, 1, 0), AreasVolumes.CentroidXY(ClockwiseSquare));
			Assert.Equal(new Vector3(1, 1, 0), AreasVolumes.CentroidXY(anticlockwise));
		}

		[Fact]
		public void CentroidOfAnticlockwisePolygonIsTheAreaCentroidNotTheBoxCentre()
		{
			// For the triangle (0,0),(3,0),(0,3), the area centroid is (1,1), while the
			// bounding-box centre would be (1.5,1.5).
			Vector3 c = AreasVolumes.CentroidXY(new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(0, 3, 0) });
			Assert.Equal(1f, c.X, 5);
			Assert.Equal(1f, c.Y, 5);
		}

		[Fact]
		public void LinesIntersectAndParallelLinesDoNot()
		{
			float lambda, nu;
			bool isIntersection;
			// The lines (0,0)+λ(1,1) and (0,2)+ν(1,-1) meet at λ = ν = 1, which is the point
			// (1,1).
			Vector3 p = Intersections.GetIntersection2D(new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 2, 0), new Vector3(1, -1, 0), out lambda, out nu, out isIntersection);
			Assert.True(isIntersection);
			Assert.Equal(new Vector3(1, 1, 0), p);
			Assert.Equal(1f, lambda, 5);

			// Directions (1,1) and (2,2) are parallel, so the lines have no intersection.
			Intersections.GetIntersection2D(new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 2, 0), new Vector3(2, 2, 0), out lambda, out nu, out isIntersection);
			Assert.False(isIntersection);
			// The overload without the isIntersection flag throws SystemException on parallel
			// lines instead.
			Assert.Throws<SystemException>(() => Intersections.GetIntersection2D(new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 2, 0), new Vector3(2, 2, 0), out lambda, out nu));
		}

		[Fact]
		public void PointToSegmentDistanceUsesTheNearerEndPastTheSegment()
		{
			float lambda;
			// (2,3) projects onto (2,0), halfway along the segment (λ 0.5), so its distance is 3.
			Assert.Equal(3f, Distances.PointToLineSegmentDistance(new Vector3(2, 3, 0), new Vector3(0, 0, 0), new Vector3(4, 0, 0), out lambda), 5);
			Assert.Equal(0.5f, lambda, 5);
			// (7,4) projects past the end, so λ clamps to 1 and the distance to (4,0) is √(9+16) =
			// 5.
			Assert.Equal(5f, Distances.PointToLineSegmentDistance(new Vector3(7, 4, 0), new Vector3(0, 0, 0), new Vector3(4, 0, 0), out lambda), 5);
			Assert.Equal(1f, lambda);
		}

		[Fact]
		public void ConcavePolygonIsCutIntoClockwiseTrianglesCoveringItsArea()
		{
			// A clockwise L shape of area 3.
			Vector3[] l = { new Vector3(0, 0, 0), new Vector3(0, 2, 0), new Vector3(1, 2, 0), new Vector3(1, 1, 0), new Vector3(2, 1, 0), new Vector3(2, 0, 0) };
			Vector3[] triangles = Triangulation.TriangulatePolygon(l);
			// Six vertices give 6 − 2 = 4 triangles, which is 12 points.
			Assert.Equal(4 * 3, triangles.Length);
			float area = 0f;
			for (int i = 0; i < triangles.Length; i += 3)
			{
				float a = AreasVolumes.AreaXY(new[] { triangles[i], triangles[i + 1], triangles[i + 2] });
				// Each triangle must have positive area, that is, keep the input's clockwise
				// winding.
				Assert.True(a > 0f);
				area += a;
			}
			Assert.Equal(3f, area, 4);
		}

		[Fact]
		public void AnglesAreMeasuredAnticlockwiseOverAFullTurn()
		{
			// Angles run anticlockwise from the positive x axis over [0, 2π), so (-1,-1) lies at
			// 5π/4.
			Assert.Equal(5 * Math.PI / 4, Angles.GetAngle(-1d, -1d), 9);
			Assert.Equal(7 * Math.PI / 4, Angles.GetAngle(1d, -1d), 9);
			// Negative inputs wrap by one full turn: −π/2 becomes 3π/2 and −30° becomes 330°.
			Assert.Equal(3 * Math.PI / 2, Angles.BoundAngleRadians(-(float)Math.PI / 2), 5);
			Assert.Equal(330f, Angles.BoundAngleDegrees(-30f), 4);
			// Straight on gives Pi; a left turn gives the angle on the right of the path.
			Assert.Equal(Math.PI, Angles.GetRHAngleBetween(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0)), 5);
			Assert.Equal(3 * Math.PI / 2, Angles.GetRHAngleBetween(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0)), 5);
			// GetCos and GetSin are checked only to two decimals.
			Assert.Equal(0.5, Angles.GetCos(Math.PI / 3), 2);
			Assert.Equal(-1.0, Angles.GetSin(-Math.PI / 2), 2);
		}

		[Fact]
		public void ZbrentFindsTheArgumentGivingTheValue()
		{
			// The assertion expects the argument whose square is 2, which is √2, to seven
			// decimals.
			double x = Inversions.zbrent(v => v * v, 2d, 0d, 0d, 2d, 4d, 1e-9);
			Assert.Equal(Math.Sqrt(2d), x, 7);
		}
	}
}
