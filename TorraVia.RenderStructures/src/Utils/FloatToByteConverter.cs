/*
 * Overlays a byte array reference and a float array reference so that vertex data written as
 * floats can be read through the byte field. It also packs position-normal-texture vertices at
 * eight floats each.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace TorraVia.RenderStructures.Utils
{
    [StructLayout(LayoutKind.Explicit)]
    public struct FloatToByteConverter
    {
        /// <summary>
        /// Both fields sit at offset 0, so assigning an array to either one makes the other field
        /// refer to the same array object.
        /// </summary>
        [FieldOffset(0)]
        public byte[] Bytes;
        [FieldOffset(0)]
        public float[] Floats;

        public void WritePositionNormalTexturedVertex(int VertexIndex, float x, float y, float z, float nx, float ny, float nz, float u, float v)
        {
            // Eight floats per vertex: position in 0–2, normal in 3–5 and texture in 6–7. For
            // example, vertex 2 starts at float 16, which is byte 64.
            int startIndex = VertexIndex*8;

            this.Floats[startIndex] = x;
            this.Floats[startIndex + 1] = y;
            this.Floats[startIndex + 2] = z;

            this.Floats[startIndex + 3] = nx;
            this.Floats[startIndex + 4] = ny;
            this.Floats[startIndex + 5] = nz;

            this.Floats[startIndex + 6] = u;
            this.Floats[startIndex + 7] = v;
        }

        public void WritePositionNormalTexturedVertex(int VertexIndex, Vector3 Position, Vector3 Normal, float u, float v)
        {
            int startIndex = VertexIndex * 8;

            this.Floats[startIndex] = Position.X;
            this.Floats[startIndex + 1] = Position.Y;
            this.Floats[startIndex + 2] = Position.Z;

            this.Floats[startIndex + 3] = Normal.X;
            this.Floats[startIndex + 4] = Normal.Y;
            this.Floats[startIndex + 5] = Normal.Z;

            this.Floats[startIndex + 6] = u;
            this.Floats[startIndex + 7] = v;
        }
    }
}
