/*
 * Draws a measuring ruler between two points: red node markers at each end, a translucent vertical
 * rectangle over the segment, and vertical tick lines at every whole unit of distance from the
 * start. Ticks fall into three classes, each with its own height, colour, count and vertex buffer:
 * every tenth unit, every fifth unit that is not a tenth, and all others. The three-argument
 * Update stores the start point and then calls the two-argument Update, which rebuilds the plane
 * mesh and all three buffers from the stored start and the new end. Render draws whatever the last
 * Update built.
 */
using System;

using SharpDX;
using SharpDX.Direct3D9;

namespace TorraVia.RenderStructures.GlobalObjects
{
    public class RulerObject
    {
        public bool isVisible = false;

        /// <summary>
        /// End markers; Update moves their positions, and Render draws them before the ticks.
        /// </summary>
        Nodes.NodeObject markerStart;
        Nodes.NodeObject markerEnd;

        RenderObject verticalPlane = new RenderObject();
        Color verticalPlaneColor = Color.Red;
        float verticalPlaneHeight = 4;

        /// <summary>
        /// Tick heights sit above verticalPlaneHeight (4), so every tick rises out of the plane; a
        /// tenth-unit tick reaches 8.
        /// </summary>
        float height1m = 5;
        float height5m = 6;
        float height10m = 8;

        Color color1m = Color.DarkGray;
        Color color5m = Color.Black;
        Color color10m = Color.DarkRed;

        /// <summary>
        /// One buffer per tick class. A buffer is null when its class has no ticks or the distance
        /// is over that class's limit (500 for fifths, 100 for units), even though the matching
        /// count may be above zero.
        /// </summary>
        VertexBuffer vb1m;
        VertexBuffer vb5m;
        VertexBuffer vb10m;
        int numberOfLines1m = 0;
        int numberOfLines5m = 0;
        int numberOfLines10m = 0;

        public bool isImperial = false;

        /// <summary>
        /// Start point; set only by the three-argument Update and read by the two-argument one, so
        /// calling the latter alone keeps the previous start.
        /// </summary>
        public Vector3 fromPostion;
        public Vector3 toPosition;

        public RulerObject(Device device)
        {
            markerStart = new Nodes.NodeObject(device, 0.2f, 15, Color.Red);
            markerEnd = new Nodes.NodeObject(device, 0.2f, 15, Color.Red);
            verticalPlane = new RenderObject();
            verticalPlane.materials = new Material[1];
            verticalPlane.isShadowCaster = false;
            verticalPlane.isShadowed = false;
            verticalPlane.nSubsets = 1;
            verticalPlane.materials[0] = new Material();
            // The plane colour copies verticalPlaneColor's channel values as they are and uses 60
            // as alpha; Ambient and Specular reuse the same value.
            verticalPlane.materials[0].Diffuse = new Color4((float)(verticalPlaneColor.R), (float)(verticalPlaneColor.G), (float)(verticalPlaneColor.B), 60);
            verticalPlane.materials[0].Ambient = verticalPlane.materials[0].Diffuse;
            verticalPlane.materials[0].Specular = verticalPlane.materials[0].Diffuse;
        }

        /// <summary>
        /// Does not check device for null, unlike the three-argument overload, and uses fromPostion
        /// as last stored.
        /// </summary>
        public void Update(Device device, Vector3 toPos)
        {
            toPosition = markerEnd.position = toPos;

            CustomVertex.PositionNormalTextured[] rect = new CustomVertex.PositionNormalTextured[4];
            // Corners are at z 0 and at verticalPlaneHeight above both ends, so the rectangle
            // stands upright over the segment from start to end.
            rect[0] = new CustomVertex.PositionNormalTextured(toPosition.X, toPosition.Y, verticalPlaneHeight, 0, 0, 1, 1, 1); // top right
            rect[1] = new CustomVertex.PositionNormalTextured(toPosition.X, toPosition.Y, 0, 0, 0, 1, 1, 0); // bottom right
            rect[2] = new CustomVertex.PositionNormalTextured(fromPostion.X, fromPostion.Y, 0, 0, 0, 1, 0, 0); // bottom left
            rect[3] = new CustomVertex.PositionNormalTextured(fromPostion.X, fromPostion.Y, verticalPlaneHeight, 0, 0, 1, 0, 1); // top left

            // The previous mesh is disposed before being replaced, so repeated Updates keep only
            // one live mesh.
            if (verticalPlane.objectMesh != null && !verticalPlane.objectMesh.IsDisposed) verticalPlane.objectMesh.Dispose();
            verticalPlane.objectMesh = new CustomMesh(2, 4, MeshFlags.Managed, CustomVertex.PositionNormalTextured.Format, device);
            using (DataStream vertexStream = verticalPlane.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None))
            {
                vertexStream.WriteRange(rect);
            }
            verticalPlane.objectMesh.VertexBuffer.Unlock();
            // Two triangles, 0-2-1 and 0-3-2, share the diagonal from corner 0 (top at the end) to
            // corner 2 (bottom at the start) and together cover the quad.
            uint[] indices = new uint[2 * 3]; // TRI LIST
            indices[0] = 0;
            indices[1] = 2;
            indices[2] = 1;

            indices[3] = 0;
            indices[4] = 3;
            indices[5] = 2;
            verticalPlane.objectMesh.SetIndices(indices, device);
            verticalPlane.objectMesh.ComputeNormals();



            Vector3 diff = Vector3.Subtract(toPosition, fromPostion);
            float dist = diff.Length();

            // in 1 m
            numberOfLines1m =  numberOfLines5m = numberOfLines10m = 0;
            // Counts ticks for i from 0 up to the floor of dist, inclusive, classing each by
            // remainder mod 10, then mod 5. For dist 12.5, i runs 0..12: 0 and 10 are tenths (2),
            // 5 is a fifth (1), and the other 10 values are units, 13 ticks in all.
            for (int i = 0; i <= dist / 1f; i++)
            {
                int res;
                Math.DivRem(i, 10, out res);
                if (res == 0)
                {
                    numberOfLines10m++;
                }
                else
                {
                    Math.DivRem(i, 5, out res);
                    if (res == 0)
                    {
                        numberOfLines5m++;
                    }
                    else
                    {
                        numberOfLines1m++;
                    }
                }
            }


            if (vb10m != null && !vb10m.IsDisposed)
            {
                vb10m.Dispose();
            }
            // i = 0 is counted as a tenth, so the start point gets the tallest tick.
            if (numberOfLines10m > 0)
            {

                int ind10m = 0;
                CustomVertex.PositionOnly[] verts10m = new CustomVertex.PositionOnly[numberOfLines10m * 2];
                // This loop and the two below must class i exactly as the counting loop did, since
                // each array is sized from those counts and a mismatch would write past its end or
                // leave gaps.
                for (int i = 0; i <= dist / 1f; i++)
                {
                    int res;
                    Math.DivRem(i, 10, out res);
                    if (res == 0)
                    {
                        // Tick i sits i units along the segment: from + diff * (i / dist). From
                        // (0,0) to (20,0), i = 10 gives (10,0). When dist is 0 only i = 0 runs and
                        // the start point is used, avoiding a division by zero.
                        Vector3 pos = dist > 0 ? Vector3.Add(fromPostion, Vector3.Multiply(diff, i * 1f / dist)) : fromPostion;

                        // Each tick is a vertical line from z 0 to its class height at the tick's
                        // X and Y; the segment's own Z values are dropped.
                        verts10m[2 * ind10m].Position = new Vector3(pos.X, pos.Y, 0f);
                        verts10m[2 * ind10m + 1].Position = new Vector3(pos.X, pos.Y, height10m);

                        ind10m++;
                    }
                }

                vb10m = new VertexBuffer(device, numberOfLines10m * 2 * CustomVertex.PositionOnly.StrideSize, Usage.WriteOnly, CustomVertex.PositionOnly.Format, Pool.Managed);

                using (DataStream stream = vb10m.Lock(0, 0, LockFlags.None))
                {
                    stream.WriteRange(verts10m);
                }
                vb10m.Unlock();
            }
            else
            {
                vb10m = null;
            }

            if (vb5m != null && !vb5m.IsDisposed)
            {
                vb5m.Dispose();
            }
            // Fifth-unit ticks are built only for distances under 500; the count keeps its value,
            // and Render skips the class because the buffer is null.
            if (numberOfLines5m > 0 && dist < 500)
            {

                int ind5m = 0;
                CustomVertex.PositionOnly[] verts5m = new CustomVertex.PositionOnly[numberOfLines5m * 2];
                for (int i = 0; i <= dist / 1f; i++)
                {
                    int res;
                    Math.DivRem(i, 10, out res);
                    if (res != 0)
                    {
                        Math.DivRem(i, 5, out res);
                        if (res == 0)
                        {
                            Vector3 pos = dist > 0 ? Vector3.Add(fromPostion, Vector3.Multiply(diff, i * 1f / dist)) : fromPostion;

                            verts5m[2 * ind5m].Position = new Vector3(pos.X, pos.Y, 0f);
                            verts5m[2 * ind5m + 1].Position = new Vector3(pos.X, pos.Y, height5m);

                            ind5m++;
                        }
                    }
                }

                vb5m = new VertexBuffer(device, numberOfLines5m * 2 * CustomVertex.PositionOnly.StrideSize, Usage.WriteOnly, CustomVertex.PositionOnly.Format, Pool.Managed);

                using (DataStream stream = vb5m.Lock(0, 0, LockFlags.None))
                {
                    stream.WriteRange(verts5m);
                }
                vb5m.Unlock();
            }
            else
            {
                vb5m = null;
            }

            if (vb1m != null && !vb1m.IsDisposed)
            {
                vb1m.Dispose();
            }
            // Unit ticks are built only for distances under 100, with the same null-buffer
            // handling.
            if (numberOfLines1m > 0 && dist < 100)
            {
                int ind1m = 0;
                CustomVertex.PositionOnly[] verts1m = new CustomVertex.PositionOnly[numberOfLines1m * 2];

                for (int i = 0; i <= dist / 1f; i++)
                {
                    int res;
                    Math.DivRem(i, 10, out res);
                    if (res != 0)
                    {
                        Math.DivRem(i, 5, out res);
                        if (res != 0)
                        {
                            Vector3 pos = dist > 0 ? Vector3.Add(fromPostion, Vector3.Multiply(diff, i * 1f / dist)) : fromPostion;

                            verts1m[2 * ind1m].Position = new Vector3(pos.X, pos.Y, 0f);
                            verts1m[2 * ind1m + 1].Position = new Vector3(pos.X, pos.Y, height1m);

                            ind1m++;
                        }
                    }
                }

                vb1m = new VertexBuffer(device, numberOfLines1m * 2 * CustomVertex.PositionOnly.StrideSize, Usage.WriteOnly, CustomVertex.PositionOnly.Format, Pool.Managed);

                using (DataStream stream = vb1m.Lock(0, 0, LockFlags.None))
                {
                    stream.WriteRange(verts1m);
                }
                vb1m.Unlock();
            }
            else
            {
                vb1m = null;
            }

        }

        /// <summary>
        /// Returns without changing anything when device is null. Otherwise the start must be
        /// stored before the call below, which reads fromPostion for both the plane and the ticks.
        /// </summary>
        public void Update(Device device, Vector3 fromPos, Vector3 toPos)
        {
            if (device == null)
            {
                return;
            }
            fromPostion = markerStart.position = fromPos;
            Update(device, toPos);
        }

        public void Render(Device device, Effect effect)
        {
            if (isVisible)
            {
                markerStart.Render(device, effect);
                markerEnd.Render(device, effect);


                // Tick vertices are already in world coordinates, so the world transform is set to
                // identity before drawing them.
                device.SetTransform(TransformState.World, Matrix.Identity);

                // Each class is drawn only if it has a count and a live buffer, which also covers
                // the null buffers left for long distances.
                if (numberOfLines10m > 0 && vb10m != null && !vb10m.IsDisposed)
                {
                    
                    Material mat = new Material();
                    mat.Diffuse = color10m;
                    mat.Ambient = color10m;
                    mat.Specular = color10m;
                    device.Material = mat;

                    // The effect parameter takes the colour as channels scaled to 0..1; for
                    // DarkRed that is about (0.55, 0, 0, 1).
                    Vector4 col10m = new Vector4(color10m.R / 255f, color10m.G / 255f, color10m.B / 255f, color10m.A / 255f);
                    effect.SetValue("g_vMaterial", col10m);

                    device.VertexFormat = CustomVertex.PositionOnly.Format;
                    device.SetStreamSource(0, vb10m, 0, CustomVertex.PositionOnly.StrideSize);
                    // LineList takes a primitive count, so the tick count is passed, not the
                    // vertex count of twice that.
                    device.DrawPrimitives(PrimitiveType.LineList, 0, numberOfLines10m);
                }

                if (numberOfLines5m > 0 && vb5m != null && !vb5m.IsDisposed)
                {
                    
                    Material mat = new Material();
                    mat.Diffuse = color5m;
                    mat.Ambient = color5m;
                    mat.Specular = color5m;
                    device.Material = mat;

                    Vector4 col5m = new Vector4(color5m.R / 255f, color5m.G / 255f, color5m.B / 255f, color5m.A / 255f);

                    device.VertexFormat = CustomVertex.PositionOnly.Format;
                    device.SetStreamSource(0, vb5m, 0, CustomVertex.PositionOnly.StrideSize);
                    device.DrawPrimitives(PrimitiveType.LineList, 0, numberOfLines5m);
                }

                if (numberOfLines1m > 0 && vb1m != null && !vb1m.IsDisposed)
                {
                    Material mat = new Material();
                    mat.Diffuse = color1m;
                    mat.Ambient = color1m;
                    mat.Specular = color1m;
                    device.Material = mat;

                    device.VertexFormat = CustomVertex.PositionOnly.Format;
                    device.SetStreamSource(0, vb1m, 0, CustomVertex.PositionOnly.StrideSize);
                    device.DrawPrimitives(PrimitiveType.LineList, 0, numberOfLines1m);
                }


                // The translucent plane is drawn last, after the markers and ticks.
                verticalPlane.Render(device, effect);
            }
        }
    }
}
