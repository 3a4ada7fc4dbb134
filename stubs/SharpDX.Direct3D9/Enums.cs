// Stand-in for the enumerations of SharpDX.Direct3D9 (Direct3D 9 / D3DX constants): only the members
// the project uses, with the real numeric values.
using System;

namespace SharpDX.Direct3D9
{
	// Exactly these members: CustomMesh walks Enum.GetValues(typeof(VertexFormat)) with HasFlag.
	[Flags]
	public enum VertexFormat
	{
		None = 0, Position = 0x2, Normal = 0x10, Diffuse = 0x40,
		Texture0 = 0, Texture1 = 0x100, Texture2 = 0x200, Texture3 = 0x300, Texture4 = 0x400,
		Texture5 = 0x500, Texture6 = 0x600, Texture7 = 0x700, Texture8 = 0x800
	}

	[Flags]
	public enum MeshFlags { VertexBufferManaged = 0x20, Managed = 0x220 }

	public enum Blend { One = 2, SourceAlpha = 5, InverseSourceAlpha = 6 }

	public enum Cull { None = 1, Counterclockwise = 3 }

	[Flags]
	public enum Usage { None = 0, RenderTarget = 0x1, WriteOnly = 0x8, Dynamic = 0x200 }

	public enum Pool { Default = 0, Managed = 1 }

	[Flags]
	public enum LockFlags { None = 0, ReadOnly = 0x10 }

	public enum Format { Unknown = 0, X8R8G8B8 = 22, D24S8 = 75, D16 = 80, A16B16G16R16F = 113, R32F = 114 }

	public enum MultisampleType { None = 0, TwoSamples = 2, FourSamples = 4, SixSamples = 6, EightSamples = 8 }

	public enum PrimitiveType { LineList = 2, TriangleList = 4 }

	public enum RenderState
	{
		ZEnable = 7, SourceBlend = 19, DestinationBlend = 20, CullMode = 22, AlphaBlendEnable = 27,
		Lighting = 137, Ambient = 139, MultisampleAntialias = 161
	}

	public enum TransformState { View = 2, Projection = 3, World = 256 }

	[Flags]
	public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }

	public enum TextureStage { ColorOperation = 1, ColorArg1 = 2, ColorArg2 = 3, AlphaOperation = 4 }

	public enum TextureOperation { Disable = 1, Modulate = 4 }

	public enum TextureArgument { Diffuse = 0, Texture = 2, Specular = 4 }

	public enum LightType { Directional = 3 }

	[Flags]
	public enum FontDrawFlags { Center = 0x1, VerticalCenter = 0x4, NoClip = 0x100 }

	public enum DeclarationType { Float2 = 1, Float3 = 2, Color = 4, Unused = 17 }

	public enum DeclarationMethod { Default = 0 }

	public enum DeclarationUsage { Position = 0, Normal = 3, TextureCoordinate = 5, Color = 10 }

	public enum DeviceType { Hardware = 1 }

	[Flags]
	public enum CreateFlags { FpuPreserve = 0x2, PureDevice = 0x10, SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }

	[Flags]
	public enum DeviceCaps { HWTransformAndLight = 0x10000, PureDevice = 0x100000 }

	public enum PresentInterval { Immediate = unchecked((int)0x80000000) }

	public enum SwapEffect { Discard = 1 }

	[Flags]
	public enum ShaderFlags { None = 0 }

	[Flags]
	public enum FX { None = 0 }
}
