/*
 * Builds a flat ground mesh at height 0, spanning Xdim by Ydim and centred on the origin, plus
 * metric and yard-based grid lines drawn over it. The constructor builds the mesh first and
 * creates all eight grids before filling them, because UpdateGridLines disposes each grid before
 * regenerating it. When isSuppress is set, UpdateGroundPlaneMesh returns right after Clear and
 * UpdateGridLines returns with every grid disposed. DrawGridLines picks grids by the viewpoint's
 * height and by UseImperial, centring the finer ones on the viewpoint snapped to their spacing and
 * the coarser ones on ZeroPoint, each given NorthAzimuth.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;
using static TorraVia.Utils.Vectors;

namespace TorraVia.RenderStructures
{
    /// <see cref="https://www.gamedev.net/articles/programming/graphics/a-simple-and-light-directx-wrapper-rev-2-r1695/"/>

    public class GroundPlane : RenderObject
    {

        #region Grid Lines Creation

        /// <summary>
        /// Metric grids with spacings of 1, 10, 100 and 1000.
        /// </summary>
        GridNet grid1m;
        GridNet grid10m;
        GridNet grid100m;
        GridNet grid1000m;

        /// <summary>
        /// Yard-based grids with spacings in metres: 0.9144 is one yard, 9.144 ten yards, 402.336
        /// is 440 yards and 1609.344 one mile.
        /// </summary>
        GridNet grid1yd;
        GridNet grid10yd;
        GridNet grid440yd;
        GridNet grid1mi;
        

        /// <summary>
        /// Origin that the coarse grids are centred on and that the snapping in RoundXYToScaling is
        /// measured from.
        /// </summary>
        public Vector3 ZeroPoint; // the objective zero point that is about the scene

        /// <summary>
        /// Full extent along each axis; the mesh runs from -Xdim/2 to Xdim/2.
        /// </summary>
        public float Xdim=3000;
        public float Ydim=3000;

        public bool isSuppress;
        public bool UseImperial;

        public const float GROUND_PLANE_HEIGHT = 0f;

        #endregion


        public GroundPlane(Device device)
        {
            // The field initializers for Xdim, Ydim and GroundPlaneColor have already run when
            // this is called.
            UpdateGroundPlaneMesh(device);

            grid1m = new GridNet();
            grid10m = new GridNet();
            grid100m = new GridNet();
            grid1000m = new GridNet();

            grid1yd = new GridNet();
            grid10yd = new GridNet();
            grid440yd = new GridNet();
            grid1mi = new GridNet();

            // Must come after every grid exists, because it disposes each one first.
            UpdateGridLines(device);


        }

        public void UpdateGroundPlaneMesh(Device device)
            
        {
            Clear();
            if (isSuppress)
                return;
            // 30 divisions per side give 31 * 31 = 961 vertices and 30 * 30 * 2 = 1800 triangles.
            int max_subdivs = 30;
            int vertexCount = (max_subdivs + 1) * (max_subdivs + 1);
            CustomVertex.PositionNormal[] pn = new CustomVertex.PositionNormal[vertexCount];
            int i = 0;
            // lock the thing, create a ground plane

            for (int xdiv = 0; xdiv <= max_subdivs; xdiv++)
            {
                // Vertices are stored column by column, so vertex index = xdiv * 31 + ydiv; with
                // Xdim 3000 the X step is 100, running from -1500 to 1500.
                for (int ydiv = 0; ydiv <= max_subdivs; ydiv++)
                {
                    float x = (xdiv * Xdim / max_subdivs) - Xdim * .5f;
                    float y = (ydiv * Ydim / max_subdivs) - Ydim * .5f;

                    pn[i] = new CustomVertex.PositionNormal(x, y, GROUND_PLANE_HEIGHT, 0, 0, 1);
                    i++;
                }
            }



            // Vertices are written straight into the vertex buffer; Position | Normal matches the
            // 24-byte PositionNormal layout.
            objectMesh = new CustomMesh((max_subdivs * max_subdivs) * 2,
                                        vertexCount, MeshFlags.Managed | MeshFlags.VertexBufferManaged, VertexFormat.Position | VertexFormat.Normal, device);
            using (var stream = objectMesh.VertexBuffer.Lock(0,0, LockFlags.None))
            {
                stream.WriteRange(pn);
            }
            objectMesh.VertexBuffer.Unlock();

            // set the indices of the mesh
            uint[] indices = new uint[6*max_subdivs*max_subdivs];

            int index = 0;
            for (uint row = 0; row < max_subdivs; row++)
            {
                // row is the xdiv column and col the ydiv step, and each cell becomes two
                // triangles; for row 0, col 0 they are (0, 31, 1) and (1, 31, 32).
                uint row_v = (uint)((max_subdivs + 1) * row);
                // define the subdivision, fill so that it starts with the x coordinate negative that n becomes positivE
                for (uint col = 0; col < max_subdivs; col++)
                {
                    indices[index + 0] = row_v + col;
                    indices[index + 1] = row_v + col + (uint)(max_subdivs + 1);
                    indices[index + 2] = row_v + col + 1;
                    indices[index + 3] = row_v + col + 1;
                    indices[index + 4] = row_v + col + (uint)(max_subdivs + 1);
                    indices[index + 5] = row_v + col + (uint)(max_subdivs + 1) + 1;

                    index += 6;
                }
            }

            objectMesh.SetIndices(indices, device);
            // Must follow SetIndices, since it reads the index buffer back; on this flat plane
            // every averaged normal comes out (0, 0, 1), the value the vertices were built with.
            objectMesh.ComputeNormals();


            // set the data structures
            materials = new Material[1];

            isShadowCaster = true;
            isShadowed = true;

            nSubsets = 1;

            // UpdateMaterial writes materials[0], so the array allocated just above must already
            // exist.
            UpdateMaterial(GroundPlaneColor);
        }

        public void UpdateMaterial(SharpDX.Color groundPlaneColor)
        {
            GroundPlaneColor = groundPlaneColor;

            // set the material, update the material
            materials[0] = default;
            // Diffuse, ambient and specular all take the same colour, built from the byte channels
            // cast to float; emissive is black.
            materials[0].Diffuse = new Color4((float)GroundPlaneColor.R, (float)GroundPlaneColor.G, (float)GroundPlaneColor.B, (float)GroundPlaneColor.A);
            materials[0].Ambient = materials[0].Diffuse;
            materials[0].Specular = materials[0].Diffuse;
            materials[0].Emissive = SharpDX.Color.Black;

        }


        public void UpdateGridLines(Device device)
        {
            
            // Each grid is disposed before it is regenerated, so repeated calls replace earlier
            // lines; when suppressed, the grids stay disposed.
            grid1m.Dispose();
            grid10m.Dispose();
            grid100m.Dispose();
            grid1000m.Dispose();

            grid1yd.Dispose();
            grid10yd.Dispose();
            grid440yd.Dispose();
            grid1mi.Dispose();
            
            if (isSuppress)
                return;
            

            grid1m.GenerateGridLines(device, 1, 0, Xdim, Ydim, 100, false);
            // With the default 3000 by 3000 size this takes the 400 branch; the yard grids below
            // follow the same rule.
            if (Xdim > 500f || Ydim > 500f)
                grid10m.GenerateGridLines(device, 10, 0, Xdim, Ydim, 400, false);
            else grid10m.GenerateGridLines(device, 10, 0, Xdim, Ydim, float.MaxValue, false);

            grid100m.GenerateGridLines(device, 100, 0, Xdim, Ydim, float.MaxValue, false);
            grid1000m.GenerateGridLines(device, 1000, 0, Xdim, Ydim, float.MaxValue, false);

            grid1yd.GenerateGridLines(device, .9144f, 0, Xdim, Ydim, 100, false);
            if (Xdim > 500f || Ydim > 500f)
                grid10yd.GenerateGridLines(device, 9.144f, 0, Xdim, Ydim, 400, false);
            else grid10yd.GenerateGridLines(device, 9.144f, 0, Xdim, Ydim, float.MaxValue, false);

            grid440yd.GenerateGridLines(device, 402.336f, 0, Xdim, Ydim, float.MaxValue, false);
            grid1mi.GenerateGridLines(device, 1609.344f, 0, Xdim, Ydim, float.MaxValue, false);
           

        }

        public SharpDX.Color GroundPlaneColor = SharpDX.Color.Tan;
        public SharpDX.Color GridColor1000 = SharpDX.Color.Blue;
        public SharpDX.Color GridColor100 = SharpDX.Color.Red;
        public SharpDX.Color GridColor10 = SharpDX.Color.Black;
        public SharpDX.Color GridColor1 = SharpDX.Color.LightGray;
        public float NorthAzimuth = 90;
        public void DrawGridLines(Device device)
        {
            // Viewpoint height selects the grids: below 30 the finest, below 270 the tens, between
            // 30 and 5000 the hundreds or 440 yd, and above 300 the thousands or mile. The ranges
            // overlap, so at height 100 both the ten and hundred grids are drawn.
            float z = ViewPoint.Instance.Position.Z;
                device.VertexFormat = SharpDX.Direct3D9.VertexFormat.Position;
            if (z < 30)
            {
                // The finest grid follows the viewpoint, snapped to its spacing.
                if (UseImperial)
                    grid1yd.Render(device, GridColor1, RoundXYToScaling(ViewPoint.Instance.Position, 0.9144f), NorthAzimuth);
                else
                    grid1m.Render(device, GridColor1, RoundXYToScaling(ViewPoint.Instance.Position, 1), NorthAzimuth);
            }

            device.SetTransform(TransformState.World, Matrix.Identity);

            
            if (z < 270)
            {
                // On large planes the ten grid is snapped to the viewpoint; on smaller ones it is
                // centred on ZeroPoint.
                if (Xdim > 500 || Ydim > 500)
                {
                    if (UseImperial)
                        grid10yd.Render(device, GridColor10, RoundXYToScaling(ViewPoint.Instance.Position, 9.144f), NorthAzimuth);
                    else grid10m.Render(device, GridColor10, RoundXYToScaling(ViewPoint.Instance.Position, 10), NorthAzimuth);
                }
                else
                {
                    if (UseImperial)
                        grid10yd.Render(device, GridColor10, ZeroPoint, NorthAzimuth);
                    else
                        grid10m.Render(device, GridColor10, ZeroPoint, NorthAzimuth);
                }

            }
            device.SetTransform(TransformState.World, Matrix.Identity);

           
            if (z > 30 && z < 5000)
            {
                if (UseImperial)
                    grid440yd.Render(device, GridColor100, ZeroPoint, NorthAzimuth);
                else grid100m.Render(device, GridColor100, ZeroPoint, NorthAzimuth);
            }
            
            if (z > 300)
            {
                if (UseImperial)
                    grid1mi.Render(device, GridColor1000, ZeroPoint, NorthAzimuth);
                else grid1000m.Render(device, GridColor1000, ZeroPoint, NorthAzimuth);
            }
               

           
        }


        /// <summary>
        /// Snaps the viewpoint to the nearest grid crossing: take the offset from ZeroPoint, pass
        /// it through RotateVectorXY with NorthAzimuth in radians (90 becomes π/2), round X and Y
        /// to multiples of Scaling, pass back with the flag true, then add ZeroPoint. Ignoring
        /// rotation, 23.7 at spacing 10 gives 20; Math.Round sends halves to even, so 25 gives 20.
        /// Z is zeroed, so the result's Z equals ZeroPoint.Z.
        /// </summary>
        private Vector3 RoundXYToScaling(Vector3 ViewPointPosition, float Scaling)
        {
            float RAD = (float)((NorthAzimuth * Math.PI) / 180);
            Vector3 relPos = RotateVectorXY(Vector3.Subtract(ViewPointPosition, ZeroPoint), RAD, false);

            Vector3 roundedNoZeroPointVector = new Vector3(Scaling * (float)Math.Round((relPos.X / Scaling)), Scaling * (float)Math.Round((relPos.Y / Scaling)), 0);

            return Vector3.Add(RotateVectorXY(roundedNoZeroPointVector, RAD, true), ZeroPoint);
        }
    }
}
