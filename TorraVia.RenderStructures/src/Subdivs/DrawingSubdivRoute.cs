/*
 * Draws one route line between two points, with an optional marker at each end. Callers set
 * fromPosition and toPosition and then call UpdateDrawingRoute to rebuild the two-vertex buffer.
 * Render then draws the markers and the line only while Visible is true.
 */
using System;
using SharpDX.Direct3D9;
using SharpDX;

namespace TorraVia.RenderStructures.Subdivs
{
    public class DrawingSubdivRoute
    {
        /// <summary>
        /// A single emissive purple marker of size 1.3 is drawn at both ends.
        /// </summary>
        BlockSubdivisionMarkerObject marker;
        private VertexBuffer vb;

        public Vector3 fromPosition;
        public Vector3 toPosition;

        public bool Visible;

        public bool DrawFromNode = true;
        public bool DrawToNode = true;

        private Color LineColor = Color.DarkRed;

        public long BlockID = -1;
        public long SubdivRouteID = -1;

        public bool isSubdivMarkersFixedSize = true;
        public float SubdivMarkersSize = 1.0f;
        public Color SubdivMarkersColor = Color.Red;

        /// <summary>
        /// The constructor builds a line from the origin to the origin, so vb is set before any
        /// Render call.
        /// </summary>
        public DrawingSubdivRoute(Device device)
        {
            this.marker = new BlockSubdivisionMarkerObject(device, 1.3f, Color.Purple, true);
            fromPosition = new Vector3();
            toPosition = new Vector3();

            UpdateDrawingRoute(device);
        }

        /// <summary>
        /// Must be called after changing either end, because Render draws from vb and not from the
        /// position fields. Both ends are raised 0.01 above their own Z.
        /// </summary>
        public void UpdateDrawingRoute(Device device)
        {
            CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[2];

            vertices[0].Position = new Vector3(fromPosition.X, fromPosition.Y, fromPosition.Z + 0.01f);
            vertices[0].Color = (ColorBGRA)(LineColor);

            vertices[1].Position = new Vector3(toPosition.X, toPosition.Y, toPosition.Z + 0.01f);
            vertices[1].Color = (ColorBGRA)(LineColor);

            if (this.vb != null) this.vb.Dispose();
            this.vb = new VertexBuffer(device, 2 * CustomVertex.PositionColored.StrideSize, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Managed);
            using (SharpDX.DataStream verticesStream = vb.Lock(0, 0, LockFlags.None))
            {
                verticesStream.WriteRange(vertices);
            }
            vb.Unlock();
        }

        public void Render(Device device, Effect effect, Matrix viewMatrix)
        {
            if (!Visible)
                return;

            // The scale follows the camera's vertical distance to the from end only, so both
            // markers get the same scale: min(0.01 + |dz| * 0.01, 3).
            if (!isSubdivMarkersFixedSize)
            {
                marker.scale = Math.Min(0.01f+ Math.Abs(ViewPoint.Instance.Position.Z - fromPosition.Z) * 0.01f, 3.0f);
            }
            else
            {
                marker.scale = Math.Max(1e-3f, SubdivMarkersSize);
            }

            if (DrawFromNode)
            {
                marker.Render(device, effect, viewMatrix, fromPosition);
            }
            if (DrawToNode)
            {
                marker.Render(device, effect, viewMatrix, toPosition);
            }

            // The line is drawn with an emissive material in SubdivMarkersColor at the identity
            // world transform, as a single line list primitive.
            Material material = new Material();
            material.Diffuse = SubdivMarkersColor;
            material.Ambient = material.Diffuse;
            material.Specular = material.Diffuse;
            material.Emissive = material.Diffuse;
            device.Material = material;
            device.SetTransform(TransformState.World, SharpDX.Matrix.Identity);
            device.VertexFormat = CustomVertex.PositionColored.Format;
            device.SetStreamSource(0, vb, 0, CustomVertex.PositionColored.StrideSize);
            device.DrawPrimitives(PrimitiveType.LineList, 0, 1);
        }
    }
}
