/*
 * Builds a small tetrahedron mesh used as a node marker. Its single material can be replaced later
 * through SetMaterial without touching the geometry.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;

namespace TorraVia.RenderStructures.Subdivs
{

    public class BlockSubdivisionMarkerObject : RenderObject
    {

        public BlockSubdivisionMarkerObject(Device device, float R, Color MarkerColor, bool isEmissive)
        {
            this.GenerateMesh(device, R, MarkerColor, isEmissive);
        }

        /// <summary>
        /// The three base vertices lie on a circle of radius R in the z = 0 plane, and the apex
        /// sits R above the center. For R = 1 the base is (0, 1, 0), (-0.866, -0.5, 0), (0.866,
        /// -0.5, 0) and the apex is (0, 0, 1). Normals start at zero, and ComputeNormals runs after
        /// the indices are set.
        /// </summary>
        private void GenerateMesh(Device device, float R, Color MarkerColor, bool isEmissive)
        {
            int nVertices = 4;
            CustomVertex.PositionNormal[] vertices = new CustomVertex.PositionNormal[nVertices];
            vertices[0] = new CustomVertex.PositionNormal(0, R, 0, 0, 0, 0);
            vertices[1] = new CustomVertex.PositionNormal(-(float)Math.Sqrt(3) / 2 * R, -0.5f * R, 0, 0, 0, 0);
            vertices[2] = new CustomVertex.PositionNormal((float)Math.Sqrt(3) / 2 * R, -0.5f * R, 0, 0, 0, 0);
            vertices[3] = new CustomVertex.PositionNormal(0, 0, R, 0, 0, 0);

            this.objectMesh = new CustomMesh(4, nVertices, MeshFlags.Managed, CustomVertex.PositionNormal.Format, device);
            using (SharpDX.DataStream verticesStream = objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None))
            {
                verticesStream.WriteRange(vertices);
            }
            objectMesh.VertexBuffer.Unlock();

            // There are four triangles: three sides that each join two base corners to the apex
            // (vertex 3), and the base 1, 2, 0.
            uint[] indices = new uint[4 * 3];
            indices[0] = 0;

            indices[1] = 1;
            indices[2] = 3;

            indices[3] = 1;
            indices[4] = 2;
            indices[5] = 3;

            indices[6] = 2;
            indices[7] = 0;
            indices[8] = 3;

            indices[9] = 1;
            indices[10] = 2;
            indices[11] = 0;
            objectMesh.SetIndices(indices, device);
            
            objectMesh.ComputeNormals();

            this.SetMaterial(MarkerColor, isEmissive);
        }

        /// <summary>
        /// Replaces the material array with one material whose diffuse, ambient and specular are
        /// aColor; emissive also sets Emissive to that color. Also sets one subset and the two
        /// shadow flags.
        /// </summary>
        public void SetMaterial(Color aColor, bool isEmissive)
        {
            this.materials = new Material[1];
            this.isShadowCaster = true;
            this.isShadowed = true;
            this.nSubsets = 1;

            materials[0] = new Material();
            materials[0].Diffuse = aColor;
            materials[0].Ambient = materials[0].Diffuse;
            materials[0].Specular = materials[0].Diffuse;
            if (isEmissive)
            {
                materials[0].Emissive = materials[0].Diffuse;
            }
        }
    }
}
