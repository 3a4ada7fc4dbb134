/*
 * Writes wall geometry into a vertex stream owned by a FloatToByteConverter: each Add method
 * writes position-normal-textured vertices starting at slot iVertex and returns the next free
 * slot. Callers thread that index from one call into the next, so the order of calls fixes vertex
 * order in the buffer. SetZ and ReflectLine compute positions without writing anything.
 */
using TorraVia.DataStructures.Corners;
using TorraVia.RenderStructures.Utils;
using SharpDX;
using System;

namespace TorraVia.RenderStructures.Blocks
{
  public class Utils
  {
    public static Vector3 SetZ(Vector3 v, float Z)
    {
      return new Vector3(v.X, v.Y, Z);
    }

    /// <summary>
    /// Emits four vertices per corner point and no normal variation: all get normal (1,0,0) and
    /// texture (0,0). For example, iVertex 10 with three points writes slots 10 to 21 and returns
    /// 22.
    /// </summary>
    public static int AddOutsideCornerPoints(FloatToByteConverter aFloatToByteConverter, int iVertex, CornerData aCornerData)
    {
      // Fixed top Z of the corner column; every bottom vertex sits at Z = 0.
      float height = 20f;
      // Null corner data writes nothing and returns iVertex unchanged, so the caller's index stays
      // valid.
      if (aCornerData != null)
      {
        for (int i = 0; i < aCornerData.CornerBlockPoints.Length; ++i)
        {
          // Each point writes the bottom-top pair twice, giving two coincident vertical edges per
          // point.
          aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(aCornerData.CornerBlockPoints[i].X, aCornerData.CornerBlockPoints[i].Y, 0), new Vector3(1, 0, 0), 0, 0); ++iVertex;
          aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(aCornerData.CornerBlockPoints[i].X, aCornerData.CornerBlockPoints[i].Y, height), new Vector3(1, 0, 0), 0, 0); ++iVertex;

          aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(aCornerData.CornerBlockPoints[i].X, aCornerData.CornerBlockPoints[i].Y, 0), new Vector3(1, 0, 0), 0, 0); ++iVertex;
          aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(aCornerData.CornerBlockPoints[i].X, aCornerData.CornerBlockPoints[i].Y, height), new Vector3(1, 0, 0), 0, 0); ++iVertex;
        }
      }

      return iVertex;
    }

    /// <summary>
    /// Always writes eight vertices as two stacked quads sharing an edge at SeparatorHeight. The
    /// lower quad uses U = 0; the upper one uses the given u. In both, V = 0 at the bottom and V =
    /// 1 at the top. Normals are left as zero vectors. For example, iVertex 0 returns 8.
    /// </summary>
    public static int AddFloorWithSeparator(FloatToByteConverter aFloatToByteConverter, int iVertex, 
      Vector3 OutsidePoint1, Vector3 OutsidePoint2, 
      float FromHeight, float SeparatorHeight, float ToHeight, float u, bool isReverse)
    {
      // isReverse swaps which point's pair is written first in each quad, reversing the edge order
      // inside the quad.
      if (!isReverse)
      {
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint1.X, OutsidePoint1.Y, FromHeight), new Vector3(), 0, 0); ++iVertex;
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint1.X, OutsidePoint1.Y, SeparatorHeight), new Vector3(), 0, 1); ++iVertex;

        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint2.X, OutsidePoint2.Y, FromHeight), new Vector3(), 0, 0); ++iVertex;
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint2.X, OutsidePoint2.Y, SeparatorHeight), new Vector3(), 0, 1); ++iVertex;


        // Upper section: it starts again at SeparatorHeight, so the separator row is duplicated
        // with different texture coordinates.
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint1.X, OutsidePoint1.Y, SeparatorHeight), new Vector3(), u, 0); ++iVertex;
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint1.X, OutsidePoint1.Y, ToHeight), new Vector3(), u, 1); ++iVertex;

        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint2.X, OutsidePoint2.Y, SeparatorHeight), new Vector3(), u, 0); ++iVertex;
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint2.X, OutsidePoint2.Y, ToHeight), new Vector3(), u, 1); ++iVertex;
      }
      else
      {
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint2.X, OutsidePoint2.Y, FromHeight), new Vector3(), 0, 0); ++iVertex;
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint2.X, OutsidePoint2.Y, SeparatorHeight), new Vector3(), 0, 1); ++iVertex;

        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint1.X, OutsidePoint1.Y, FromHeight), new Vector3(), 0, 0); ++iVertex;
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint1.X, OutsidePoint1.Y, SeparatorHeight), new Vector3(), 0, 1); ++iVertex;


        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint2.X, OutsidePoint2.Y, SeparatorHeight), new Vector3(), u, 0); ++iVertex;
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint2.X, OutsidePoint2.Y, ToHeight), new Vector3(), u, 1); ++iVertex;

        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint1.X, OutsidePoint1.Y, SeparatorHeight), new Vector3(), u, 0); ++iVertex;
        aFloatToByteConverter.WritePositionNormalTexturedVertex(iVertex, new Vector3(OutsidePoint1.X, OutsidePoint1.Y, ToHeight), new Vector3(), u, 1); ++iVertex;
      }

      return iVertex;
    }




    #region old

    /// <summary>
    /// Throws when the point lies on the plane. Otherwise it returns the point moved by far along
    /// the unit plane normal, whichever side the point is on.
    /// </summary>
    public static Vector3 ReflectLine(Vector3 point, float far, Plane surface)
    {
      if (Collision.PlaneIntersectsPoint(ref surface, ref point) == PlaneIntersectionType.Intersecting)
        throw new Exception();
      Vector3 vNormal = Vector3.Normalize(surface.Normal);
      return point + vNormal * far;
    }
    #endregion
  }
}
