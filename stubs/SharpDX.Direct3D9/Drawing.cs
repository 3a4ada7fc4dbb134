// Stand-in for SharpDX.Direct3D9's Font, FontDescription, Sprite, Line, Material and Light. Text and
// lines are not drawn; material and light are plain field structs as in SharpDX.
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D9
{
	public struct FontDescription
	{
		public string FaceName;
		public int Height;
	}

	public class Sprite : DisposeBase
	{
		protected override void Dispose(bool disposing) { }
	}

	public class Font : DisposeBase
	{
		public Font(Device device, FontDescription fontDescription)
		{
			if (device == null)
				throw new SharpDXException("Direct3D9: no device");
		}

		/// <summary>
		/// Returns 0 and draws nothing, whereas D3DX's DrawText returns the height of the drawn
		/// text and gives 0 only on failure.
		/// </summary>
		public int DrawText(Sprite sprite, string text, int x, int y, RawColorBGRA color)
		{
			return 0;
		}

		public int DrawText(Sprite sprite, string text, RawRectangle rect, FontDrawFlags drawFlags, RawColorBGRA color)
		{
			return 0;
		}

		public void OnLostDevice() { }

		public void OnResetDevice() { }

		protected override void Dispose(bool disposing) { }
	}

	public class Line : DisposeBase
	{
		public Line(Device device)
		{
			if (device == null)
				throw new SharpDXException("Direct3D9: no device");
		}

		public int Pattern { get; set; }

		public float PatternScale { get; set; }

		public void Draw<T>(T[] vertices, RawColorBGRA color) where T : struct { }

		public void OnLostDevice() { }

		public void OnResetDevice() { }

		protected override void Dispose(bool disposing) { }
	}

	public struct Material
	{
		public RawColor4 Diffuse;
		public RawColor4 Ambient;
		public RawColor4 Specular;
		public RawColor4 Emissive;
		public float Power;
	}

	public struct Light
	{
		public LightType Type;
		public RawColor4 Diffuse;
		public RawColor4 Specular;
		public RawColor4 Ambient;
		public RawVector3 Position;
		public RawVector3 Direction;
		public float Range;
	}
}
