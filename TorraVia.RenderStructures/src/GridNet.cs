/*
 * Builds a Direct3D 9 line-list grid in a managed vertex buffer and draws it rotated and
 * translated. Either generate method fills vb and NumberOfLines, which Render then reads, so a
 * generate call must come first. A later generate call disposes the previous buffer before
 * building a new one. Each line takes two consecutive vertices: the constant-x lines fill the
 * first 2*maxi slots, and the constant-y lines follow them.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;

namespace TorraVia.RenderStructures
{
    public class GridNet
    {
        VertexBuffer vb;
        int NumberOfLines = 0;

        public void GenerateGridLines(Device device, float Spacing, float Height, float Xdim, float Ydim, float MaxRadius, bool isRounded)
        {
            // Counts lines per axis as an odd number centred on zero, with MaxRadius capping the
            // half-extent: Xdim 10, Spacing 2 and MaxRadius 100 give floor(5/2)=2, so maxi=5 and
            // lines sit at x=-4,-2,0,2,4.
            int maxi = 1 + (2 * (int)Math.Floor(Math.Min(Xdim / 2d, MaxRadius) / Spacing));
            int maxj = 1 + (2 * (int)Math.Floor(Math.Min(Ydim / 2d, MaxRadius) / Spacing));

            // When the half-extent is below one Spacing the count would be 1; clamping it to 2
            // gives two lines at plus and minus Spacing/2 instead.
            maxi = Math.Max(maxi, 2);
            maxj = Math.Max(maxj, 2);

            int VertexCount = (maxi + maxj) * 2;

            float x, y;
            // Half-span of the outermost lines, for example (5-1)*2*0.5=4; the rounded case uses
            // these values as the semi-axes.
            float minx = (float)((maxi - 1) * Spacing * 0.5);
            float miny = (float)((maxj - 1) * Spacing * 0.5);

            NumberOfLines = maxi + maxj;

            if (vb != null && !vb.IsDisposed)
            {
                vb.Dispose();
            }

            var verts = new CustomVertex.PositionOnly[VertexCount];

            //maxi lines
            for (int i = 0; i <= maxi - 1; i++)
            {
                x = (float)(Spacing * i - (maxi-1)*Spacing * 0.5);

                if (isRounded)
                {
                    // Clips each line's ends to the ellipse with semi-axes minx and miny: with
                    // both at 4 and x=2, y=sqrt(16*0.75)≈3.46, and the outermost lines at x=±minx
                    // shrink to points.
                    y = (float)Math.Sqrt(miny * miny * (1f - x * x / (minx * minx)));
                }
                else
                {
                    y = miny;
                }

                verts[2 * i].Position = new Vector3(x, -y, Height);
                verts[2 * i + 1].Position = new Vector3(x, y, Height);
            }

            //maxj lines
            for (int j = 0; j <= maxj - 1; j++)
            {
                y = (float)(Spacing * j - (maxj -1)*Spacing * 0.5);

                if (isRounded)
                {
                    x = (float)Math.Sqrt(minx * minx * (1f - y * y / (miny * miny)));
                }
                else
                {
                    x = minx;
                }

                verts[2 * j + 2 * maxi].Position = new Vector3(-x, y, Height);
                verts[2 * j + 1 + 2 * maxi].Position = new Vector3(x, y, Height);
            }

            //Vertex buffer holding line points
            vb = new VertexBuffer(device, VertexCount * CustomVertex.PositionOnly.StrideSize, Usage.WriteOnly, VertexFormat.Position, Pool.Managed);
            // A lock size of 0 locks the whole buffer, and the Managed pool keeps a system-memory
            // copy that Direct3D restores after a device reset.
            using (var data = vb.Lock(0, 0, LockFlags.None))
            {
                data.WriteRange(verts);
            }
            vb.Unlock();
        }

        public void GenerateGridLinesNorthAzimuth(Device device, float Spacing, float Height, float Xdim, float Ydim)
        {
            // Unlike the other generate method, there is no MaxRadius cap and no minimum-of-two
            // clamp.
            int maxi = 1 + (2 * (int)Math.Floor(Xdim / 2d / Spacing));
            int maxj = 1 + (2 * (int)Math.Floor(Ydim / 2d / Spacing));

            int VertexCount = (maxi + maxj) * 2;

            float x, y;
            float miny = (float)((maxj - 1) * Spacing * 0.5);

            NumberOfLines = maxi + maxj;

            if (vb != null && !vb.IsDisposed)
            {
                vb.Dispose();
            }

            var verts = new CustomVertex.PositionOnly[VertexCount];

            //maxi lines
            for (int i = 0; i <= maxi - 1; i++)
            {
                x = (float)(Spacing * i - (maxi - 1) * Spacing * 0.5);
                // Constant-x lines run from the origin to Ydim instead of being centred on zero.
                y = Ydim;

                verts[2 * i].Position = new Vector3(x, 0, Height);
                verts[2 * i + 1].Position = new Vector3(x, y, Height);
            }

            //maxj lines
            for (int j = 0; j <= maxj - 1; j++)
            {
                // Adding miny shifts the constant-y lines so they start at zero: Ydim 10 and
                // Spacing 2 give maxj 5, miny 4 and y=0,2,4,6,8. Each of these lines spans plus
                // and minus Xdim/2.
                y = (float)(Spacing * j - (maxj - 1) * Spacing * 0.5) + miny;
                x = Xdim / 2;

                verts[2 * j + 2 * maxi].Position = new Vector3(-x, y, Height);
                verts[2 * j + 1 + 2 * maxi].Position = new Vector3(x, y, Height);
            }

            //Vertex buffer holding line points
            vb = new VertexBuffer(device, VertexCount * CustomVertex.PositionOnly.StrideSize, Usage.WriteOnly, VertexFormat.Position, Pool.Managed);
            using (var data = vb.Lock(0, 0, LockFlags.None))
            {
                data.WriteRange(verts);
            }
            vb.Unlock();
        }

        public void Dispose()
        {
            if(vb!=null)
            vb.Dispose();
        }

        public void Render(Device device, Color gridColor, Vector3 ZeroPoint, float NorthAzimuth)
        {
            Render(device, gridColor, false, ZeroPoint, NorthAzimuth);
        }


        public void Render(Device device, Color gridColor, bool isRenderWithEffect, Vector3 ZeroPoint, float NorthAzimuth)
        {
            // Nothing is drawn before a generate call or after Dispose.
            if(NumberOfLines == 0 || vb == null || vb.IsDisposed)
            {
                return;
            }

            var mat = new Material();
            mat.Diffuse = gridColor;
            mat.Ambient = gridColor;
            mat.Specular = gridColor;
            device.Material = mat;
            float rad = NorthAzimuth * (float)Math.PI/180f;
            // NorthAzimuth is in degrees. With SharpDX row-vector matrices the grid is first
            // rotated about the Z axis and then moved to ZeroPoint.
            device.SetTransform(TransformState.World, Matrix.Multiply(Matrix.RotationZ(rad), Matrix.Translation(ZeroPoint)));
            device.SetStreamSource(0, vb, 0, CustomVertex.PositionOnly.StrideSize);
            // For a line list the primitive count equals the line count, and each line uses two
            // vertices from the buffer.
            device.DrawPrimitives(PrimitiveType.LineList, 0, NumberOfLines);



        }
    }
}
