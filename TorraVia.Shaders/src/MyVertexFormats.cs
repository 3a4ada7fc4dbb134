/*
 * Defines a 36-byte vertex holding a position, a normal, a packed colour and one texture
 * coordinate pair, plus two Direct3D 9 descriptions of that layout: a fixed-function vertex format
 * flag set and a vertex declaration element array. Both constructors fill the same fields, one
 * from separate floats and one from vectors, and both convert the colour to a packed ARGB integer.
 */
using System.Drawing;
using SharpDX;
using SharpDX.Direct3D9;
using Color = System.Drawing.Color;


namespace TorraVia.Shaders
{
    public class MyVertexFormats
    {
        /// <summary>
        /// Field order fixes the sequential memory layout: six floats (24 bytes), a 4-byte
        /// colour, then two texture floats, 36 bytes per vertex.
        /// </summary>
        public struct PositionNormalTexturedColored
        {
            /// <summary>
            /// The colour is stored through ToArgb, which packs alpha, red, green and blue into one
            /// 32-bit int, the ARGB order that the Direct3D 9 Color declaration type reads.
            /// </summary>
            public PositionNormalTexturedColored(float x, float y, float z, float nx, float ny, float nz, float tu, float tv,  Color aColor)
            {
                this.X = x; this.Y = y; this.Z = z;
                this.nX = nx; this.nY = ny; this.nZ = nz;
                this.Tu = tu; this.Tv = tv;
                this.Color = aColor.ToArgb();
            }

            public PositionNormalTexturedColored(Vector3 Position, Vector3 Normal, float tu, float tv, Color aColor) {
                this.X = Position.X; this.Y = Position.Y; this.Z = Position.Z;
                this.nX = Normal.X; this.nY = Normal.Y; this.nZ = Normal.Z;
                this.Tu = tu; this.Tv = tv;
                this.Color = aColor.ToArgb();
                return; 
            }
            public float X;
            public float Y;
            public float Z;
            public float nX;
            public float nY;
            public float nZ;
            /// <summary>
            /// Color sits between the normal and the texture fields to match the fixed-function
            /// order of position, normal, diffuse, then texture coordinates; moving it would put
            /// the struct out of step with both Format and Declarator.
            /// </summary>
            public int Color;
            public float Tu;
            public float Tv;

            /// <summary>
            /// The flags only select which components exist, not their order; the 36-byte vertex
            /// size they imply must equal the struct size.
            /// </summary>
            public static readonly VertexFormat Format = VertexFormat.Normal | VertexFormat.Position | VertexFormat.Texture1 | VertexFormat.Diffuse;

            /// <summary>
            /// Offsets follow the field sizes: position 0–11, normal 12–23, colour at 24, two
            /// texture floats 28–35.
            /// </summary>
            public static readonly VertexElement[] Declarator = new[]
            {
                new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
                new VertexElement(0, 12, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0),
                new VertexElement(0, 28, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
                new VertexElement(0, 24, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0),
                VertexElement.VertexDeclarationEnd
            };

        }
    }

}
