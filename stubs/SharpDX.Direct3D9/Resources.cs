// Stand-in for SharpDX.Direct3D9's resources: BaseTexture, Texture, Surface, VertexBuffer, IndexBuffer,
// VertexElement, VertexDeclaration. Textures and surfaces know their size; vertex and index buffers
// hold real memory that Lock hands out as a SharpDX DataStream.
using System;
using System.Drawing;
using System.IO;

namespace SharpDX.Direct3D9
{
	public abstract class BaseTexture : DisposeBase
	{
		protected override void Dispose(bool disposing) { }
	}

	public class Texture : BaseTexture
	{
		private readonly int width, height, levelCount;

		public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool)
		{
			if (device == null)
				throw new SharpDXException("Direct3D9: no device");
			if (width <= 0 || height <= 0 || width > device.Capabilities.MaxTextureWidth || height > device.Capabilities.MaxTextureHeight)
				throw new SharpDXException("Direct3D9: texture size " + width + "x" + height + " not available");
			int fullChain = 1;
			while ((Math.Max(width, height) >> fullChain) > 0)
				fullChain++;
			this.width = width;
			this.height = height;
			this.levelCount = (levelCount <= 0 || levelCount > fullChain) ? fullChain : levelCount;
		}

		public Surface GetSurfaceLevel(int level)
		{
			if (level < 0 || level >= levelCount)
				throw new SharpDXException("Direct3D9: no texture level " + level);
			return new Surface(Math.Max(1, width >> level), Math.Max(1, height >> level));
		}

		/// <summary>Decodes the image in the stream (BMP, PNG, JPG...) to learn its size.</summary>
		public static Texture FromStream(Device device, Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));
			Image image;
			try
			{
				image = Image.FromStream(stream);
			}
			catch (ArgumentException e)
			{
				throw new SharpDXException("Direct3D9: invalid image data (" + e.Message + ")");
			}
			using (image)
				return new Texture(device, image.Width, image.Height, 0, Usage.None, Format.X8R8G8B8, Pool.Managed);
		}

		public static Texture FromFile(Device device, string fileName)
		{
			if (!File.Exists(fileName))
				throw new SharpDXException("Direct3D9: file not found: " + fileName);
			using (FileStream stream = File.OpenRead(fileName))
				return FromStream(device, stream);
		}
	}

	public struct SurfaceDescription
	{
		public int Width;
		public int Height;
	}

	public class Surface : DisposeBase
	{
		internal Surface(int width, int height)
		{
			Description = new SurfaceDescription { Width = width, Height = height };
		}

		public SurfaceDescription Description { get; }

		public static Surface CreateDepthStencil(Device device, int width, int height, Format format, MultisampleType multisampleType, int multisampleQuality, bool discard)
		{
			if (device == null)
				throw new SharpDXException("Direct3D9: no device");
			if (width <= 0 || height <= 0 || width > device.Capabilities.MaxTextureWidth || height > device.Capabilities.MaxTextureHeight)
				throw new SharpDXException("Direct3D9: depth-stencil size " + width + "x" + height + " not available");
			if (format != Format.D24S8 && format != Format.D16)
				throw new SharpDXException("Direct3D9: depth format " + format + " not available");
			if (multisampleType != MultisampleType.None)
				throw new SharpDXException("Direct3D9: multisampling not available");
			return new Surface(width, height);
		}

		protected override void Dispose(bool disposing) { }
	}

	/// <summary>Zero-filled unmanaged memory owned from construction to Dispose, whatever the pool and usage.</summary>
	public abstract class Resource : DisposeBase
	{
		private IntPtr memory;
		private readonly int size;

		protected Resource(Device device, int sizeInBytes)
		{
			if (device == null)
				throw new SharpDXException("Direct3D9: no device");
			if (sizeInBytes <= 0)
				throw new SharpDXException("Direct3D9: buffer size " + sizeInBytes + " not available");
			size = sizeInBytes;
			// Zero-filled here, whereas Direct3D 9 does not promise the contents of a new buffer.
			memory = Utilities.AllocateClearedMemory(sizeInBytes);
		}

		/// <summary>A view of the bytes from offset; size 0 means to the end of the buffer. It stays valid until the buffer is disposed.</summary>
		public DataStream Lock(int offsetToLock, int sizeToLock, LockFlags lockFlags)
		{
			if (memory == IntPtr.Zero)
				throw new SharpDXException("Direct3D9: buffer disposed");
			if (sizeToLock == 0)
				sizeToLock = size - offsetToLock;
			if (offsetToLock < 0 || sizeToLock <= 0 || offsetToLock + sizeToLock > size)
				throw new SharpDXException("Direct3D9: lock range outside the buffer");
			return new DataStream(memory + offsetToLock, sizeToLock, true, true);
		}

		/// <summary>
		/// Does nothing, and lock flags are ignored, so a stream from Lock keeps reaching the
		/// memory after Unlock; in Direct3D 9 the locked pointer is good only until Unlock.
		/// </summary>
		public void Unlock() { }

		protected override void Dispose(bool disposing)
		{
			if (memory != IntPtr.Zero)
			{
				Utilities.FreeMemory(memory);
				memory = IntPtr.Zero;
			}
		}
	}

	public class VertexBuffer : Resource
	{
		/// <summary>
		/// Usage, format and pool are ignored.
		/// </summary>
		public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool) : base(device, sizeInBytes) { }
	}

	public class IndexBuffer : Resource
	{
		public IndexBuffer(Device device, int sizeInBytes, Usage usage, Pool pool, bool sixteenBit) : base(device, sizeInBytes) { }
	}

	public struct VertexElement
	{
		public short Stream;
		public short Offset;
		public DeclarationType Type;
		public DeclarationMethod Method;
		public DeclarationUsage Usage;
		public byte UsageIndex;

		public VertexElement(short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage, byte usageIndex)
		{
			Stream = stream;
			Offset = offset;
			Type = type;
			Method = method;
			Usage = usage;
			UsageIndex = usageIndex;
		}

		public static readonly VertexElement VertexDeclarationEnd = new VertexElement(255, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0);
	}

	public class VertexDeclaration : DisposeBase
	{
		private readonly VertexElement[] elements;

		public VertexDeclaration(Device device, VertexElement[] elements)
		{
			if (device == null || elements == null || elements.Length == 0 || elements[elements.Length - 1].Stream != 255)
				throw new SharpDXException("Direct3D9: a vertex declaration ends with VertexDeclarationEnd");
			this.elements = (VertexElement[])elements.Clone();
		}

		public VertexElement[] Elements => (VertexElement[])elements.Clone();

		protected override void Dispose(bool disposing) { }
	}
}
