/*
 * Builds a fixed square mesh of two triangles from (-1, -1) to (1, 1) in the z = 0 plane, with a
 * different colour at each corner, and scales it by 140 through its world matrix.
 */
using SharpDX;
using SharpDX.Direct3D9;

namespace TorraVia.RenderStructures
{
    /// <see cref="https://www.gamedev.net/articles/programming/graphics/a-simple-and-light-directx-wrapper-rev-2-r1695/"/>
    class Quad : CustomMesh
    {

        /// <summary>
        /// PositionColored.Format gives a 16-byte stride (12 position plus 4 colour), so 4 vertices
        /// make a 64-byte buffer.
        /// </summary>
        public Quad(Device device) : base(2, 4, MeshFlags.Managed | MeshFlags.VertexBufferManaged, CustomVertex.PositionColored.Format, device)
        {
            VertexBuffer.Lock(0, 0, LockFlags.None)
                .WriteRange(new CustomVertex.PositionColored[] {
                    new CustomVertex.PositionColored(new Vector3(-1,-1,0), new SharpDX.Color(1f,0f,0f,1f) ),
                    new CustomVertex.PositionColored(new Vector3(-1,1,0), new SharpDX.Color(0f,1f,0f,1f) ),
                    new CustomVertex.PositionColored(new Vector3(1,1,0), new SharpDX.Color(0f,0f,1f,1f) ),
                    new CustomVertex.PositionColored(new Vector3(1,-1,0), new SharpDX.Color(1f,1f,1f,1f) ),
                });
            VertexBuffer.Unlock();



            // create the indices
            uint[] indices = new uint[] { 0, 1, 2, 2, 3, 0 };
            // Splits the square along the diagonal from (-1, -1) to (1, 1).
            SetIndices(indices, device);
            

            // leave the default toWorld for testing
            this.toWorld = Matrix.Scaling(140);
        }
    }
}
