/*
 * Builds a flat rectangular ground mesh in the Z=0 plane as a RenderObject, split into a 30 by 30
 * grid of quads, and gives it one material of GroundPlaneColor. The constructor calls
 * UpdateGroundPlaneMesh, which fills the vertex and index buffers, recomputes normals and sets the
 * shadow flags. It then calls UpdateMaterial; that order matters because UpdateMaterial writes
 * into the Materials array allocated just before.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using TorraVia.DataStructures;

namespace TorraVia.RenderStructures
{
    public class GroundPlane2 : RenderObject
    {
        /// <summary>
        /// Extent of the plane, centred on the origin; changes take effect only when
        /// UpdateGroundPlaneMesh is run again.
        /// </summary>
        public float Xdim = 3000;
        public float Ydim = 3000;
        public System.Drawing.Color GroundPlaneColor = System.Drawing.Color.Tan;
        public System.Drawing.Color GridColor1000 = System.Drawing.Color.Blue;
        public System.Drawing.Color GridColor100 = System.Drawing.Color.Red;
        public System.Drawing.Color GridColor10 = System.Drawing.Color.Black;
        public System.Drawing.Color GridColor1 = System.Drawing.Color.LightGray;

        #region function Definition

        public GroundPlane2(Device device)
        {
            UpdateGroundPlaneMesh(device);
        }

        public void UpdateGroundPlaneMesh(Device device)
        {
            // With I = 30 the mesh holds 31*31 = 961 vertices and 30*30*2 = 1800 triangles, well
            // within the 16-bit indices used below.
            int I = 30;

            objectMesh = new Microsoft.DirectX.Direct3D.Mesh(I * I * 2, (I + 1) * (I + 1),
                MeshFlags.Managed, 
                CustomVertex.PositionNormalTextured.Format, 
                device);

            using (VertexBuffer vb = objectMesh.VertexBuffer)
            {
                GraphicsStream stm = vb.Lock(0, 0, 0);
                for (int i = 0; i <= I; i++)
                    for (int j = 0; j <= I; j++)
                    {
                        // This is vertex i*(I+1)+j: with Xdim 3000 the step is 100, so x runs
                        // -1500, -1400, ... 1500, and texture coordinates run 0 to 1 across the
                        // plane.
                        float x = -Xdim * 0.5f + i * Xdim / I;
                        float y = -Ydim * 0.5f + j * Ydim / I;
                        stm.Write(new CustomVertex.PositionNormalTextured(x, y, 0f, 0f, 0f, 1f, (float)i / I, (float)j / I));
                    }
                vb.Unlock();
            }
            //------------ Generate Indices -----------
            short[] ind = new short[6 * I * I];
            int index = 0;
            for (int i = 0; i < I; i++)
            {
                // row is the index of vertex (i,0); each cell is split into two triangles that
                // share the edge from row+j+1 to row+j+I+1.
                int row = (I + 1) * i;
                for (short j = 0; j < I; j++)
                {
                    ind[index] = (short)(row + j);
                    ind[index + 1] = (short)(row + j + (I + 1));    //+1 offsets onto the next row
                    ind[index + 2] = (short)(row + j + 1);				
                    ind[index + 3] = (short)(row + j + 1);
                    ind[index + 4] = (short)(row + j + (I + 1));
                    ind[index + 5] = (short)(row + j + (I + 1) + 1);//+1 offsets onto the next row
                    index += 6;
                }
            }
            using (IndexBuffer ib = objectMesh.IndexBuffer)
            {
                ib.SetData(ind, 0, 0);
            }

            // Replaces the (0,0,1) normals written above with ones computed from the triangles.
            objectMesh.ComputeNormals();

            Materials = new Material[1];
            this.isShadowCaster = true;
            this.isShadowed = true;
            nSubsets = 1;  
            UpdateMaterial(GroundPlaneColor);
        }

        public void UpdateMaterial(System.Drawing.Color aGroundPlaneColor)
        {
            this.GroundPlaneColor = aGroundPlaneColor;
            Material mat = new Material();
            this.Materials[0] = mat;
            Materials[0].Diffuse = this.GroundPlaneColor;
            Materials[0].Ambient = Materials[0].Diffuse;
            Materials[0].Specular = Materials[0].Diffuse;
        }


        #endregion function Definition
    }

}
