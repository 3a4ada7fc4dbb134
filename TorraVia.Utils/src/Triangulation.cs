/*
 * Splits a simple polygon into triangles by ear clipping, using only X and Y for the geometry but
 * keeping each vertex's Z. TriangulatePolygon first removes repeated vertices. It then repeatedly
 * asks GetEarVertexIndex for a convex vertex whose corner triangle holds no other vertex, records
 * that triangle and drops the vertex, until three vertices remain. In the result, every three
 * consecutive vertices form one triangle, ordered previous, ear, next. A null result means the
 * input was too short or no ear was found.
 */
using System;
using SharpDX;

namespace TorraVia.Utils
{
    public class Triangulation
    {
        // Private Methods
        private static bool isPointInTriangle(Vector3 Point, Vector3 a1, Vector3 a2, Vector3 a3)
        {
            // A point at a triangle corner, within 0.001 in X and Y, counts as outside, so
            // vertices shared with the ear never block it. Points on an edge count as inside.
            if (isVectorsEqual(Point, a1) || isVectorsEqual(Point, a2) || isVectorsEqual(Point, a3)) return false;

            float s1 = AreaXY3(a1, a2, Point);
            float s2 = AreaXY3(a2, a3, Point);
            float s3 = AreaXY3(a3, a1, Point);

            if ((s1 >= 0) && (s2 >= 0) && (s3 >= 0) || (s1 <= 0) && (s2 <= 0) && (s3 <= 0)) return true;
            return false;

        }
        private static float AreaXY3(Vector3 a1, Vector3 a2, Vector3 a3)
        {

            // The signed area comes from the trapezoid sum, negated so clockwise triangles are
            // positive. For example, the counterclockwise triangle (0,0), (1,0), (0,1) gives -0.5.
            return -(float)0.5 * ((a1.X + a2.X) * (a2.Y - a1.Y) + (a2.X + a3.X) * (a3.Y - a2.Y) + (a3.X + a1.X) * (a1.Y - a3.Y)); // clockwise
        }

        private static bool isVectorsEqual(Vector3 x1, Vector3 x2)
        {
            if (Math.Abs(x1.X - x2.X) < 0.001 &&
                Math.Abs(x1.Y - x2.Y) < 0.001) return true;
            return false;
        }

        private static bool isVertexConvex(Vector3 a1, Vector3 a2, Vector3 a3)

        {
            Vector3[] Polygon = { a1, a2, a3 };
            // Convexity depends on the sign of AreasVolumes.AreaXY for the corner triangle. The
            // -0.001 margin lets nearly collinear corners count as convex.
            return (AreasVolumes.AreaXY(Polygon) > -0.001);

        }


        private static int GetEarVertexIndex(Vector3[] Polygon)
        {
            int prevvertexnumber, nextvertexnumber;
            bool isEarVertex;
            for (int i = 0; i <= Polygon.Length - 1; i++)
            {
                isEarVertex = true;
                // Neighbours wrap around: vertex 0's previous vertex is the last one, and the last
                // vertex's next is vertex 0.
                prevvertexnumber = i - 1;
                if (i == 0) prevvertexnumber = Polygon.Length - 1;
                nextvertexnumber = i + 1;
                if (i == Polygon.Length - 1) nextvertexnumber = 0;
                if (isVertexConvex(Polygon[prevvertexnumber], Polygon[i], Polygon[nextvertexnumber]))
                {
                    for (int j = 0; j <= Polygon.Length - 1; j++)
                    {
                        if ((j != prevvertexnumber) && (j != i) && (j != nextvertexnumber) && isPointInTriangle(Polygon[j], Polygon[prevvertexnumber], Polygon[i], Polygon[nextvertexnumber]))
                        {
                            isEarVertex = false;
                            break;
                        }
                    }
                }
                else isEarVertex = false;

                if (isEarVertex) return i;
            }
            return -1;
        }

        private static Vector3[] RemoveDuplicates(Vector3[] Polygon)
        {
            bool[] IsDuplicate = new bool[Polygon.Length];
            int nNonDuplicates = 0;
            for (int i = 0; i <= Polygon.Length - 1; i++)
            {
                IsDuplicate[i] = false;
                // Only exact repeats are dropped: a vertex equal to its predecessor, and a last
                // vertex equal to the first. So A,A,B,C,A becomes A,B,C.
                if (i > 0 && Polygon[i] == Polygon[i - 1]) IsDuplicate[i] = true;
                if (i == Polygon.Length - 1 && Polygon[i] == Polygon[0]) IsDuplicate[i] = true;
                //note that we directly check for equality between vectors 3
                // no need to call isVectorsEqual - since math should be identical
                if (!IsDuplicate[i]) nNonDuplicates += 1;
            }
            Vector3[] PolygonStripped = new Vector3[nNonDuplicates];
            int iPlaceHolder = 0;
            for (int i = 0; i <= Polygon.Length - 1; i++)
            {
                if (!IsDuplicate[i])
                {
                    PolygonStripped[iPlaceHolder] = Polygon[i];
                    iPlaceHolder++;
                }
            }
            return PolygonStripped;
        }


        // Public Methods

        public static Vector3[] TriangulatePolygon(Vector3[] Polygon)
        {
            // Do not use if there is ANY odd data - just accept the default version
            if (Polygon == null) return null;
            if (Polygon.Length < 3) return null;
            // Exactly three vertices are returned as given, without removing duplicates.
            if (Polygon.Length == 3) return Polygon;
            bool ProperPolygonCreated = false;

            Vector3[] Polygon2 = RemoveDuplicates(Polygon);

            // Nine slots per vertex is more than the 3(n - 2) slots that clipping n vertices
            // needs.
            Vector3[] TriangulatedPolygonPt = new Vector3[Polygon2.Length * 9];


            Vector3[] WorkPolygon;
            int TriNumber = 0;

            while (!ProperPolygonCreated)
            {
                int EarVertexNumber = 0;
                // With three vertices left, the index stays 0 and the final triangle is last,
                // first, second.
                if (Polygon2.Length > 3) EarVertexNumber = GetEarVertexIndex(Polygon2);
                if (EarVertexNumber == -1) return null;
                if (EarVertexNumber == 0)
                {
                    TriangulatedPolygonPt[TriNumber * 3] = Polygon2[Polygon2.Length - 1];
                }
                else
                {
                    TriangulatedPolygonPt[TriNumber * 3] = Polygon2[EarVertexNumber - 1];
                }
                TriangulatedPolygonPt[TriNumber * 3 + 1] = Polygon2[EarVertexNumber];
                if (EarVertexNumber == Polygon2.Length - 1)
                {
                    TriangulatedPolygonPt[TriNumber * 3 + 2] = Polygon2[0];
                }
                else
                {
                    TriangulatedPolygonPt[TriNumber * 3 + 2] = Polygon2[EarVertexNumber + 1];
                }
                TriNumber += 1;
                if (Polygon2.Length <= 3) ProperPolygonCreated = true;
                else
                {
                    // Copies every vertex except the ear, in order, into a polygon one vertex
                    // shorter for the next pass.
                    WorkPolygon = new Vector3[Polygon2.Length - 1];
                    for (int i = 0; i < EarVertexNumber; i++)
                    {
                        WorkPolygon[i] = Polygon2[i];
                    }
                    for (int i = EarVertexNumber + 1; i <= Polygon2.Length - 1; i++)
                    {
                        WorkPolygon[i - 1] = Polygon2[i];
                    }
                    Polygon2 = new Vector3[Polygon2.Length - 1];
                    Array.Copy(WorkPolygon, Polygon2, Polygon2.Length);
                }
            }
            Vector3[] Triangles = new Vector3[TriNumber * 3];
            Array.Copy(TriangulatedPolygonPt, Triangles, TriNumber * 3);

            return Triangles;
        }


    }
}
