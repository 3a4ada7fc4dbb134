using SharpDX;
using SharpDX.Direct3D9;
using System.Runtime.InteropServices;

namespace TorraVia.RenderStructures
{
	/// <summary>
	/// Contains our custom Vertex structures.
	/// </summary>
	public static class CustomVertex
	{
		/// <summary>
		/// Position, normal, and one set of texture coordinates.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PositionNormalTextured
		{
			/// <summary>
			/// The FVF flags must match the field order and size of this struct. Direct3D9 reads
			/// the vertex buffer by these flags, not by the C# type.
			/// </summary>
			public const VertexFormat Format = VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1;

			/// <summary>
			/// Vector3 position.
			/// </summary>
			public Vector3 Position;

			/// <summary>
			/// Normal Vector3.
			/// </summary>
			public Vector3 Normal;

			/// <summary>
			/// Texture coordinate 1. 2D.
			/// </summary>
			public Vector2 TextCoord;

			/// <summary>
			/// Initialize a CustomVertex.PositionNormalTextured.
			/// </summary>
			/// <param name="pos">Position</param>
			/// <param name="normal">Normal</param>
			/// <param name="textCoord">Texture coordinates.</param>
			public PositionNormalTextured(Vector3 pos, Vector3 normal, Vector2 textCoord)
			{
				Position = pos;
				Normal = normal;
				TextCoord = textCoord;
			}

			/// <summary>
			/// Initialize a CustomVertex.PositionNormalTextured.
			/// </summary>
			/// <param name="pos">Position</param>
			/// <param name="normal">Normal</param>
			/// <param name="textCoordU">Texture coordinate U.</param>
			/// <param name="textCoordV">Texture coordinate V.</param>
			public PositionNormalTextured(Vector3 pos, Vector3 normal, float textCoordU, float textCoordV)
			{
				Position = pos;
				Normal = normal;
				TextCoord = new Vector2(textCoordU, textCoordV);
			}

			/// <summary>
			/// Initialize a CustomVertex.PositionNormalTextured.
			/// </summary>
			/// <param name="posX">Position X.</param>
			/// <param name="posY">Position Y.</param>
			/// <param name="posZ">Position Z.</param>
			/// <param name="nX">Normal X.</param>
			/// <param name="nY">Normal Y.</param>
			/// <param name="nZ">Normal Z.</param>
			/// <param name="texU">Texture coordinate U.</param>
			/// <param name="texV">Texture coordinate V.</param>
			public PositionNormalTextured(float posX, float posY, float posZ, float nX, float nY, float nZ, float texU, float texV)
			{
				Position = new Vector3(posX, posY, posZ);
				Normal = new Vector3(nX, nY, nZ);
				TextCoord = new Vector2(texU, texV);
			}

			/// <summary>
			/// Gets the size of the vertex format type.
			/// </summary>
			public static int SizeInBytes
			{
				get
				{
					// 12 + 12 + 8 = 32 bytes per vertex. The total must stay equal to the struct's
					// sequential layout.
					return Vector3.SizeInBytes + Vector3.SizeInBytes + Vector2.SizeInBytes;
				}
			}

			/// <summary>
			/// Stride is the same as much in memory as one vertex is.
			/// </summary>
			public static int StrideSize
			{
				get
				{
					// The stride equals the vertex size because the vertices are packed with no
					// padding between them.
					return SizeInBytes;
				}
			}
		}

		/// <summary>
		/// Position and one set of texture coordinates.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PositionTextured
		{
			/// <summary>
			/// Position followed by one 2D texture set, for vertices that need no lighting normal.
			/// </summary>
			public const VertexFormat Format = VertexFormat.Position | VertexFormat.Texture1;

			/// <summary>
			/// Vector3 position.
			/// </summary>
			public Vector3 Position;

			/// <summary>
			/// Texture coordinate 1. 2D.
			/// </summary>
			public Vector2 TextCoord;

			/// <summary>
			/// Initialize a CustomVertex.PositionTextured.
			/// </summary>
			/// <param name="pos">Position</param>
			/// <param name="textCoord">Texture coordinates.</param>
			public PositionTextured(Vector3 pos, Vector2 textCoord)
			{
				Position = pos;
				TextCoord = textCoord;
			}

			/// <summary>
			/// Initialize a CustomVertex.PositionTextured.
			/// </summary>
			/// <param name="pos">Position</param>
			/// <param name="textCoordU">Texture coordinate U.</param>
			/// <param name="textCoordV">Texture coordinate V.</param>
			public PositionTextured(Vector3 pos, float textCoordU, float textCoordV)
			{
				Position = pos;
				TextCoord = new Vector2(textCoordU, textCoordV);
			}

			/// <summary>
			/// Initialize a CustomVertex.PositionTextured.
			/// </summary>
			/// <param name="posX">Position X.</param>
			/// <param name="posY">Position Y.</param>
			/// <param name="posZ">Position Z.</param>
			/// <param name="texU">Texture coordinate U.</param>
			/// <param name="texV">Texture coordinate V.</param>
			public PositionTextured(float posX, float posY, float posZ, float texU, float texV)
			{
				Position = new Vector3(posX, posY, posZ);
				TextCoord = new Vector2(texU, texV);
			}

			/// <summary>
			/// Gets the size of the vertex format type.
			/// </summary>
			public static int SizeInBytes
			{
				get
				{
					// 12 + 8 = 20 bytes per vertex.
					return Vector3.SizeInBytes + Vector2.SizeInBytes;
				}
			}

			/// <summary>
			/// Stride is the same as much in memory as one vertex is.
			/// </summary>
			public static int StrideSize
			{
				get
				{
					return SizeInBytes;
				}
			}
		}


		/// <summary>
		/// Position, normal, and color.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PositionNormalColored
		{
			/// <summary>
			/// The FVF flags must match the field order and size of this struct: position, then
			/// normal, then color.
			/// </summary>
			public const VertexFormat Format = VertexFormat.Position | VertexFormat.Normal | VertexFormat.Diffuse;

			/// <summary>
			/// Position X.
			/// </summary>
			public float X;

			/// <summary>
			/// Position Y.
			/// </summary>
			public float Y;

			/// <summary>
			/// Position Z.
			/// </summary>
			public float Z;

			/// <summary>
			/// Normal X.
			/// </summary>
			public float Nx;

			/// <summary>
			/// Normal Y.
			/// </summary>
			public float Ny;

			/// <summary>
			/// Normal Z.
			/// </summary>
			public float Nz;

			/// <summary>
			/// Color.
			/// </summary>
			public int Color;

			/// <summary>
			/// Initialize a CustomVertex.PositionNormalColored.
			/// </summary>
			/// <param name="pos">Position.</param>
			/// <param name="nor">Normal.</param>
			/// <param name="c">Color.</param>
			public PositionNormalColored(Vector3 pos, Vector3 nor, int c)
			{
				X = pos.X;
				Y = pos.Y;
				Z = pos.Z;
				Nx = nor.X;
				Ny = nor.Y;
				Nz = nor.Z;
				Color = c;
			}

			/// <summary>
			/// Initialize a CustomVertex.PositionNormalColored.
			/// </summary>
			/// <param name="xvalue">X Position.</param>
			/// <param name="yvalue">Y Position.</param>
			/// <param name="zvalue">Z Position.</param>
			/// <param name="nxvalue">X Normal.</param>
			/// <param name="nyvalue">Y Normal.</param>
			/// <param name="nzvalue">Z Normal.</param>
			/// <param name="c">Color.</param>
			public PositionNormalColored(float xvalue, float yvalue, float zvalue, float nxvalue, float nyvalue, float nzvalue, int c)
			{
				X = xvalue; Y = yvalue; Z = zvalue;
				Nx = nxvalue; Ny = nyvalue; Nz = nzvalue;
				Color = c;
			}

			/// <summary>Gets the size of the vertex format type.</summary>
			public static int StrideSize
			{
				get
				{
					// This is a hard-coded total for seven 4-byte fields: one int plus six floats,
					// 28 bytes. It has to be updated by hand if a field is added or removed.
					return 28;
				}
			}
		}

		/// <summary>Position, normal, and color.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PositionNormalColored2
		{
			/// <summary>
			/// The same flags and field order as PositionNormalColored: position, normal, then
			/// color.
			/// </summary>
			public const VertexFormat Format = VertexFormat.Position | VertexFormat.Normal | VertexFormat.Diffuse;

			/// <summary>Vector3 position.</summary>
			public Vector3 Position;

			/// <summary>Normal Vector3.</summary>
			public Vector3 Normal;

			/// <summary>Color.</summary>
			public ColorBGRA Color;

			/// <summary>Initialize a CustomVertex.PositionNormalColored2.</summary>
			/// <param name="posX">Position X.</param>
			/// <param name="posY">Position Y.</param>
			/// <param name="posZ">Position Z.</param>
			/// <param name="nX">Normal X.</param>
			/// <param name="nY">Normal Y.</param>
			/// <param name="nZ">Normal Z.</param>
			/// <param name="color">Color Object.</param>
			public PositionNormalColored2(float posX, float posY, float posZ, float nX, float nY, float nZ, ColorBGRA color)
			{
				Position = new Vector3(posX, posY, posZ);
				Normal = new Vector3(nX, nY, nZ);
				Color = color;
			}

			/// <summary>Initialize a CustomVertex.PositionNormalColored2.</summary>
			/// <param name="pos">Position.</param>
			/// <param name="normal">Normal.</param>
			/// <param name="color">Color.</param>
			public PositionNormalColored2(Vector3 pos, Vector3 normal, ColorBGRA color)
			{
				Position = pos;
				Normal = normal;
				Color = color;
			}

			/// <summary>Gets the size of the vertex format type.</summary>
			public static int SizeInBytes
			{
				get
				{
					// 12 + 12 + 4 = 28 bytes, where the 4 is the packed ColorBGRA.
					return Vector3.SizeInBytes + Vector3.SizeInBytes + 4;
				}
			}

			/// <summary>Stride is the same as much in memory as one vertex is.</summary>
			public static int StrideSize
			{
				get
				{
					return SizeInBytes;
				}
			}
		}

		/// <summary>Position and color.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PositionColored
		{
			/// <summary>Vector3 position.</summary>
			public Vector3 Position;

			/// <summary>Color.</summary>
			public ColorBGRA Color;

			/// <summary>Initialize a CustomVertex.PositionColored.</summary>
			/// <param name="pos">Position.</param>
			/// <param name="color">Color.</param>
			public PositionColored(Vector3 pos, Color color)
			{
				Position = pos;
				// The explicit cast converts the Color argument into the packed BGRA form that the
				// diffuse slot expects.
				Color = (ColorBGRA)color;
			}

			/// <summary>Initialize a CustomVertex.PositionColored.</summary>
			/// <param name="x">Position X.</param>
			/// <param name="y">Position Y.</param>
			/// <param name="z">Position Z.</param>
			/// <param name="color">Color.</param>
			public PositionColored(float x, float y, float z, Color color)
			{
				Position = new Vector3(x, y, z);
				Color = (ColorBGRA)color;
			}

			/// <summary>Gets the size of the vertex format type.</summary>
			public static int SizeInBytes
			{
				get
				{
					// 12 + 4 = 16 bytes.
					return Vector3.SizeInBytes + 4;
				}
			}

			/// <summary>Stride is the same as much in memory as one vertex is.</summary>
			public static int StrideSize
			{
				get
				{
					return SizeInBytes;
				}
			}

			/// <summary>The format of this vertex.</summary>
			public static VertexFormat Format
			{
				// Unlike the other vertex types, Format here is a static property rather than a
				// const. It is still Position | Diffuse, matching the two fields.
				get { return VertexFormat.Position | VertexFormat.Diffuse; }
			}
		}

		/// <summary>
		/// Position and normal.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PositionNormal
		{
			/// <summary>
			/// Position and normal only, with no color or texture, for lit geometry without a
			/// mapping.
			/// </summary>
			public const VertexFormat Format = VertexFormat.Position | VertexFormat.Normal;

			/// <summary>
			/// Vector3 position.
			/// </summary>
			public Vector3 Position;

			/// <summary>
			/// Normal Vector3.
			/// </summary>
			public Vector3 Normal;

			/// <summary>
			/// Initialize a CustomVertex.PositionNormal.
			/// </summary>
			/// <param name="posX">Position X.</param>
			/// <param name="posY">Position Y.</param>
			/// <param name="posZ">Position Z.</param>
			/// <param name="nX">Normal X.</param>
			/// <param name="nY">Normal Y.</param>
			/// <param name="nZ">Normal Z.</param>
			public PositionNormal(float posX, float posY, float posZ, float nX, float nY, float nZ)
			{
				Position = new Vector3(posX, posY, posZ);
				Normal = new Vector3(nX, nY, nZ);
			}

			/// <summary>
			/// Initialize a CustomVertex.PositionNormal.
			/// </summary>
			/// <param name="pos">Position.</param>
			/// <param name="normal">Normal.</param>
			public PositionNormal(Vector3 pos, Vector3 normal)
			{
				Position = pos;
				Normal = normal;
			}

			/// <summary>
			/// Gets the size of the vertex format type.
			/// </summary>
			public static int SizeInBytes
			{
				get
				{
					// 12 + 12 = 24 bytes.
					return Vector3.SizeInBytes + Vector3.SizeInBytes;
				}
			}

			/// <summary>
			/// Stride is the same as much in memory as one vertex is.
			/// </summary>
			public static int StrideSize
			{
				get
				{
					return SizeInBytes;
				}
			}
		}

		/// <summary>Position only.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PositionOnly
		{
			/// <summary>
			/// Position alone, for geometry drawn with no lighting, color or texture data.
			/// </summary>
			public const VertexFormat Format = VertexFormat.Position;

			/// <summary>Vector3 position.</summary>
			public Vector3 Position;

			/// <summary>Initialize a CustomVertex.PositionOnly.</summary>
			/// <param name="posX">Position X.</param>
			/// <param name="posY">Position Y.</param>
			/// <param name="posZ">Position Z.</param>
			public PositionOnly(float posX, float posY, float posZ)
			{
				Position = new Vector3(posX, posY, posZ);
			}

			/// <summary>Initialize a CustomVertex.PositionOnly.</summary>
			/// <param name="pos">Position.</param>
			public PositionOnly(Vector3 pos)
			{
				Position = pos;
			}

			/// <summary>Gets the size of the vertex format type.</summary>
			public static int SizeInBytes
			{
				get
				{
					// 12 bytes: three floats.
					return Vector3.SizeInBytes;
				}
			}

			/// <summary>Stride is the same as much in memory as one vertex is.</summary>
			public static int StrideSize
			{
				get
				{
					return SizeInBytes;
				}
			}
		}
	}
}
