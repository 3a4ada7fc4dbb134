/*
 * Draws a rotation marker as black lines at z 0: a circle of radius 3 around the rotation point, a
 * crosshair through it, and optionally two hands along the from and to rotation directions. The
 * constructor fills a cos/sin table once. Update rebuilds the vertex buffer from the current
 * rotation data, and Render draws it, so nothing appears until an Update has completed.
 */
using System;

using SharpDX;
using SharpDX.Direct3D9;

namespace TorraVia.RenderStructures.GlobalObjects
{
    public class RotationDoodadObject
    {
        VertexBuffer vb;
        public bool isDrawDirectionalHands = false;
        public bool isVisible = false;

        /// <summary>
        /// Unit-circle table with nCircleChords + 1 entries; the last repeats angle 0 (2π) so the
        /// final chord closes the circle.
        /// </summary>
        private float[] cosVals;
        private float[] sinVals;

        int numberOfLines = 0;

        int nCircleChords = 40;
        float circleRadius = 3;
        float crosshairRadius = 5;

        Color lineColor = Color.Black;

        public RotationDoodadObject()
        {
            cosVals = new float[nCircleChords + 1];
            sinVals = new float[nCircleChords + 1];
            for(int i = 0;i <= nCircleChords; i++)
            {
                cosVals[i] = (float)(Math.Cos(2 * Math.PI * i / nCircleChords));
                sinVals[i] = (float)(Math.Sin(2 * Math.PI * i / nCircleChords));
            }

        }

        public void Update(Device device, DataStructures.MainDataStructure mainData)
        {
            if (device == null)
            {
                return;
            }
            // The old buffer is disposed before a new one is built, so each completed Update
            // replaces the geometry rather than adding to it.
            if (vb != null && !vb.IsDisposed)
            {
                vb.Dispose();
            }

            // 40 circle chords plus 2 crosshair lines give 42 lines, or 44 with hands; each line
            // takes 2 vertices, so 84 or 88.
            numberOfLines = nCircleChords + 2;
            if (isDrawDirectionalHands)
            {
                numberOfLines += 2;
            }

            CustomVertex.PositionOnly[] vertices = new CustomVertex.PositionOnly[numberOfLines * 2];

            // Chord i joins table entries i and i + 1, which is why the table has one more entry
            // than there are chords.
            for(int i = 0; i < nCircleChords; i++)
            {
                vertices[2 * i].Position = new Vector3(
                    cosVals[i] * circleRadius + mainData.Modify.RotationPoint.X,
                    sinVals[i] * circleRadius + mainData.Modify.RotationPoint.Y,
                    0);

                vertices[2 * i + 1].Position = new Vector3(
                    cosVals[i + 1] * circleRadius + mainData.Modify.RotationPoint.X,
                    sinVals[i + 1] * circleRadius + mainData.Modify.RotationPoint.Y,
                    0);
            }


            // The crosshair arms reach 5 each way, past the circle's radius of 3.
            vertices[2 * nCircleChords    ].Position = new Vector3(-crosshairRadius + mainData.Modify.RotationPoint.X, mainData.Modify.RotationPoint.Y, 0);
            vertices[2 * nCircleChords + 1].Position = new Vector3(crosshairRadius + mainData.Modify.RotationPoint.X, mainData.Modify.RotationPoint.Y, 0);
            vertices[2 * nCircleChords + 2].Position = new Vector3(mainData.Modify.RotationPoint.X, -crosshairRadius + mainData.Modify.RotationPoint.Y, 0);
            vertices[2 * nCircleChords + 3].Position = new Vector3(mainData.Modify.RotationPoint.X, crosshairRadius + mainData.Modify.RotationPoint.Y, 0);


            if (isDrawDirectionalHands)
            {
                // Hands start at the rotation point and add the direction vectors unscaled, so a
                // hand's length equals its vector's length.
                vertices[2 * nCircleChords + 4].Position = new Vector3(mainData.Modify.RotationPoint.X, mainData.Modify.RotationPoint.Y, 0);
                vertices[2 * nCircleChords + 5].Position = new Vector3(mainData.Modify.RotationPoint.X + mainData.Modify.RotationDirectionFrom.X, 
                    mainData.Modify.RotationPoint.Y + mainData.Modify.RotationDirectionFrom.Y, 0);

                vertices[2 * nCircleChords + 6].Position = new Vector3(mainData.Modify.RotationPoint.X, mainData.Modify.RotationPoint.Y, 0);
                vertices[2 * nCircleChords + 7].Position = new Vector3(mainData.Modify.RotationPoint.X + mainData.Modify.RotationDirectionTo.X,
                    mainData.Modify.RotationPoint.Y + mainData.Modify.RotationDirectionTo.Y, 0);
            }

            // The buffer holds exactly numberOfLines * 2 vertices; Lock(0, 0) below locks all of
            // it, and the vertex array fills it completely.
            vb = new VertexBuffer(device, numberOfLines * 2 * CustomVertex.PositionOnly.StrideSize, Usage.WriteOnly, CustomVertex.PositionOnly.Format, Pool.Managed);

            using (DataStream stream = vb.Lock(0, 0, LockFlags.None))
            {
                stream.WriteRange(vertices);
            }
            vb.Unlock();
        }

        public void Render(Device device, Effect effect)
        {
            if (!isVisible || numberOfLines == 0)
            {
                return;
            }
            // numberOfLines is set only in the same Update call that creates a new buffer, so a
            // non-zero count comes with a buffer; a disposed one is skipped.
            if (vb != null && vb.IsDisposed)
            {
                return;
            }
            
             
            Material mat = new Material();
            mat.Diffuse = lineColor;
            mat.Ambient = lineColor;
            mat.Specular = lineColor;
            device.Material = mat;

            device.VertexFormat = CustomVertex.PositionOnly.Format;
            device.SetTransform(TransformState.World, Matrix.Identity);
            device.SetStreamSource(0, vb, 0, CustomVertex.PositionOnly.StrideSize);
            // LineList takes a line count, so numberOfLines is passed rather than the vertex
            // count.
            device.DrawPrimitives(PrimitiveType.LineList, 0, numberOfLines);
        }
    }
}
