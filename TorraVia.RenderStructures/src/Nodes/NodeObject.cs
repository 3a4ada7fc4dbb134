/*
 * Builds a four-sided prism mesh used as a node marker and keeps one material for it. Each
 * constructor calls GenerateNodeMesh, which resets the material and writes unshared vertices for
 * the sides, top and bottom. It then gives the mesh an index buffer listing those vertices in
 * order and calls ComputeNormals last. SetMaterial can be called again later to change the color,
 * alpha and emissive term.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;

namespace TorraVia.RenderStructures.Nodes
{
    public class NodeObject : RenderObject
    {
        /// <summary>
        /// The loop below places corners at 0, 90, 180 and 270 degrees, so the radius is the
        /// distance from the axis to each corner, not to a side.
        /// </summary>
        private const int NUMBER_OF_CORNERS = 4;
        public const float DEFAULT_RADIUS = 0.4f;
        public const float DEFAULT_HEIGHT = 11f;

        public NodeObject(Device device)
        {
            this.GenerateNodeMesh(device, NodeObject.DEFAULT_RADIUS, NodeObject.DEFAULT_HEIGHT, Color.LightGray);
        }

        public NodeObject(Device device, int alpha)
        {
            this.GenerateNodeMesh(device, NodeObject.DEFAULT_RADIUS, NodeObject.DEFAULT_HEIGHT, new Color(Color.LightGray.R, Color.LightGray.G, Color.LightGray.B, alpha));
        }

        public NodeObject(Device device, Color color)
        {
            this.GenerateNodeMesh(device, NodeObject.DEFAULT_RADIUS, NodeObject.DEFAULT_HEIGHT, color);
        }

        public NodeObject(Device device, float radius, float height, Color color)
        {
            this.GenerateNodeMesh(device, radius, height, color);
        }

        public void GenerateNodeMesh(Device device, float radius, float height, Color color)
        {
            // A fresh one-element array, so SetMaterial must run after this line; nSubsets of 1
            // matches that single material.
            this.materials = new Material[1];
            this.isShadowCaster = true;
            this.isShadowed = true;
            this.nSubsets = 1;

            SetMaterial(255, color, false);

            Clear();

            // Each corner step writes 12 vertices, two triangles for the side face plus one for
            // the top and one for the bottom, 48 in all.
            int numActualVertices = NUMBER_OF_CORNERS * 12;

            CustomVertex.PositionNormalTextured[] vertices = new CustomVertex.PositionNormalTextured[numActualVertices];

            int index = 0;
            float x1, x2, y1, y2;
            for (int i = 0; i < NUMBER_OF_CORNERS; i++)
            {
                x1 = radius * (float)Math.Cos(2 * Math.PI * i / NUMBER_OF_CORNERS);
                y1 = radius * (float)Math.Sin(2 * Math.PI * i / NUMBER_OF_CORNERS);

                x2 = radius * (float)Math.Cos(2 * Math.PI * (i + 1) / NUMBER_OF_CORNERS);
                y2 = radius * (float)Math.Sin(2 * Math.PI * (i + 1) / NUMBER_OF_CORNERS);

                // Every vertex gets normal (1, 0, 0) and texture (0, 0), and ComputeNormals runs
                // only after the index buffer exists.
                vertices[index] = new CustomVertex.PositionNormalTextured(x1, y1, 0, 1, 0, 0, 0, 0);
                vertices[index + 1] = new CustomVertex.PositionNormalTextured(x2, y2, 0, 1, 0, 0, 0, 0);
                vertices[index + 2] = new CustomVertex.PositionNormalTextured(x1, y1, height, 1, 0, 0, 0, 0);

                vertices[index + 3] = new CustomVertex.PositionNormalTextured(x1, y1, height, 1, 0, 0, 0, 0);
                vertices[index + 4] = new CustomVertex.PositionNormalTextured(x2, y2, 0, 1, 0, 0, 0, 0);
                vertices[index + 5] = new CustomVertex.PositionNormalTextured(x2, y2, height, 1, 0, 0, 0, 0);
                
                vertices[index + 6] = new CustomVertex.PositionNormalTextured(0, 0, height, 1, 0, 0, 0, 0);
                vertices[index + 7] = new CustomVertex.PositionNormalTextured(x1, y1, height, 1, 0, 0, 0, 0);
                vertices[index + 8] = new CustomVertex.PositionNormalTextured(x2, y2, height, 1, 0, 0, 0, 0);

                // The bottom triangle lists its corners in the reverse order of the top one, so
                // the two caps face opposite ways.
                vertices[index + 9] = new CustomVertex.PositionNormalTextured(0, 0, 0, 1, 0, 0, 0, 0);
                vertices[index + 10] = new CustomVertex.PositionNormalTextured(x2, y2, 0, 1, 0, 0, 0, 0);
                vertices[index + 11] = new CustomVertex.PositionNormalTextured(x1, y1, 0, 1, 0, 0, 0, 0);
                
                index += 12;
            }

            // 16 faces, four per corner step, over 48 vertices.
            this.objectMesh = new CustomMesh(NUMBER_OF_CORNERS * 4, numActualVertices, MeshFlags.Managed, VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1, device);

            // Write vertices to the vertex buffer
            using (DataStream data = this.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None))
            {
                // Lock(0, 0) covers the whole buffer, and WriteRange copies the vertex array into
                // it in order.
                data.WriteRange(vertices);
            }
            this.objectMesh.VertexBuffer.Unlock();

            // Initialize the index buffer; 3 indices per triangle (these must be stored in a temporary array);
            uint[] indices = new uint[NUMBER_OF_CORNERS * 12];
            // Vertices are not shared, so the index buffer simply runs from 0 to 47 in order.
            for (uint i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }

            this.objectMesh.SetIndices(indices, device);

            this.objectMesh.ComputeNormals();
        }

        public void SetMaterial(int alpha, Color baseColor, bool isEmissive)
        {
            // Alpha comes from the argument, not from baseColor.
            materials[0].Diffuse = new Color4(baseColor.R, baseColor.G, baseColor.B, alpha);
            materials[0].Ambient = materials[0].Diffuse;
            materials[0].Specular = materials[0].Diffuse;
            materials[0].Power = 15;
            // Emissive is set only here and never cleared, so a material made emissive stays
            // emissive when SetMaterial is later called with false.
            if (isEmissive)
            {
                materials[0].Emissive = materials[0].Diffuse;
            }
        }
    }
}
