// Stand-in for SharpDX.Direct3D9's Direct3D, Capabilities, PresentParameters and Device. There is no
// Direct3D 9 under Mono: the device draws nothing, but keeps what is set on it (viewport, render
// states, transforms, stream sources, render targets, lights) and knows the size of its back buffer.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D9
{
	public class Direct3D : DisposeBase
	{
		public Capabilities GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			if (adapter != 0)
				throw new SharpDXException("Direct3D9: no adapter " + adapter);
			return new Capabilities();
		}

		// The stand-in has no multisampling.
		public bool CheckDeviceMultisampleType(int adapter, DeviceType deviceType, Format surfaceFormat, bool windowed, MultisampleType multiSampleType)
		{
			return multiSampleType == MultisampleType.None;
		}

		protected override void Dispose(bool disposing) { }
	}

	/// <summary>What the stand-in device offers: hardware transform and lighting, shader model 2.0.</summary>
	public class Capabilities
	{
		public DeviceCaps DeviceCaps = DeviceCaps.HWTransformAndLight;
		public Version VertexShaderVersion = new Version(2, 0);
		public Version PixelShaderVersion = new Version(2, 0);
		public int MaxTextureWidth = 4096;
		public int MaxTextureHeight = 4096;
	}

	public struct PresentParameters
	{
		public int BackBufferWidth;
		public int BackBufferHeight;
		public Format BackBufferFormat;
		public int BackBufferCount;
		public MultisampleType MultiSampleType;
		public int MultiSampleQuality;
		public SwapEffect SwapEffect;
		public bool Windowed;
		public bool EnableAutoDepthStencil;
		public Format AutoDepthStencilFormat;
		public PresentInterval PresentationInterval;
	}

	public class Device : DisposeBase
	{
		private readonly IntPtr window;
		private PresentParameters presentParameters;
		private readonly Dictionary<RenderState, int> renderStates = new Dictionary<RenderState, int>();
		private readonly Dictionary<TransformState, RawMatrix> transforms = new Dictionary<TransformState, RawMatrix>();
		private readonly Dictionary<int, VertexBuffer> streamSources = new Dictionary<int, VertexBuffer>();
		private readonly Dictionary<int, Surface> renderTargets = new Dictionary<int, Surface>();
		private readonly Dictionary<int, Light> lights = new Dictionary<int, Light>();
		private Surface depthStencil;

		public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentationParameters)
		{
			if (direct3D == null || direct3D.IsDisposed)
				throw new SharpDXException("Direct3D9: no Direct3D object");
			Capabilities = direct3D.GetDeviceCaps(adapter, deviceType);
			// FpuPreserve is accepted and has no effect here, whereas a Direct3D 9 device created
			// without it switches the FPU to single precision.
			CreateFlags processing = createFlags & (CreateFlags.SoftwareVertexProcessing | CreateFlags.HardwareVertexProcessing);
			if (processing != CreateFlags.SoftwareVertexProcessing && processing != CreateFlags.HardwareVertexProcessing)
				throw new SharpDXException("Direct3D9: exactly one vertex processing flag is needed");
			if (createFlags.HasFlag(CreateFlags.PureDevice) && processing != CreateFlags.HardwareVertexProcessing)
				throw new SharpDXException("Direct3D9: a pure device needs hardware vertex processing");
			if (controlHandle == IntPtr.Zero)
				throw new SharpDXException("Direct3D9: no window");
			window = controlHandle;
			Reset(presentationParameters);
		}

		public Capabilities Capabilities { get; private set; }

		public RawViewport Viewport { get; set; }

		/// <summary>Takes new present parameters; render states, transforms, stream sources and targets return to their defaults.</summary>
		public void Reset(params PresentParameters[] presentationParameters)
		{
			if (presentationParameters == null || presentationParameters.Length == 0)
				throw new SharpDXException("Direct3D9: no present parameters");
			PresentParameters p = presentationParameters[0];
			if (p.Windowed && (p.BackBufferWidth == 0 || p.BackBufferHeight == 0))
			{
				// Direct3D takes a zero back-buffer size from the window's client area.
				Control control = Control.FromHandle(window);
				if (control != null)
				{
					if (p.BackBufferWidth == 0) p.BackBufferWidth = control.ClientSize.Width;
					if (p.BackBufferHeight == 0) p.BackBufferHeight = control.ClientSize.Height;
				}
			}
			if (p.BackBufferWidth <= 0 || p.BackBufferHeight <= 0 || p.BackBufferWidth > Capabilities.MaxTextureWidth || p.BackBufferHeight > Capabilities.MaxTextureHeight)
				throw new SharpDXException("Direct3D9: back buffer size " + p.BackBufferWidth + "x" + p.BackBufferHeight + " not available");
			if (p.MultiSampleType != MultisampleType.None)
				throw new SharpDXException("Direct3D9: multisampling not available");
			// Only D24S8 and D16 pass here, whereas Direct3D 9 takes any depth format the adapter
			// supports.
			if (p.EnableAutoDepthStencil && p.AutoDepthStencilFormat != Format.D24S8 && p.AutoDepthStencilFormat != Format.D16)
				throw new SharpDXException("Direct3D9: depth format " + p.AutoDepthStencilFormat + " not available");
			presentParameters = p;
			renderStates.Clear();
			// The Direct3D 9 defaults of the states the project sets.
			renderStates[RenderState.ZEnable] = p.EnableAutoDepthStencil ? 1 : 0;
			renderStates[RenderState.SourceBlend] = (int)Blend.One;
			renderStates[RenderState.DestinationBlend] = 1;
			renderStates[RenderState.CullMode] = (int)Cull.Counterclockwise;
			renderStates[RenderState.Lighting] = 1;
			renderStates[RenderState.MultisampleAntialias] = 1;
			transforms.Clear();
			streamSources.Clear();
			renderTargets.Clear();
			lights.Clear();
			depthStencil = null;
			Viewport = new RawViewport { X = 0, Y = 0, Width = p.BackBufferWidth, Height = p.BackBufferHeight, MinDepth = 0f, MaxDepth = 1f };
		}

		public void BeginScene() { }

		public void EndScene() { }

		/// <summary>Shows the back buffer in the window; the host calls it after each frame. Nothing is shown.</summary>
		public void Present() { }

		/// <summary>
		/// Clears nothing, whereas Direct3D 9 fills the target, depth and stencil buffers chosen by
		/// the flags.
		/// </summary>
		public void Clear(ClearFlags clearFlags, RawColorBGRA color, float zdepth, int stencil) { }

		/// <summary>A new Surface object on each call, sized as the target at that index (index 0: the back buffer).</summary>
		public Surface GetRenderTarget(int renderTargetIndex)
		{
			if (renderTargets.TryGetValue(renderTargetIndex, out Surface target) && target != null)
				return new Surface(target.Description.Width, target.Description.Height);
			if (renderTargetIndex == 0)
				return new Surface(presentParameters.BackBufferWidth, presentParameters.BackBufferHeight);
			throw new SharpDXException("Direct3D9: no render target " + renderTargetIndex);
		}

		public void SetRenderTarget(int renderTargetIndex, Surface target)
		{
			// Null is kept even at index 0, where Direct3D 9 refuses the call; GetRenderTarget
			// then falls back to the back-buffer size.
			renderTargets[renderTargetIndex] = target;
		}

		/// <summary>Get: a new Surface object sized as the current depth-stencil (the automatic one: the back buffer).</summary>
		public Surface DepthStencilSurface
		{
			get
			{
				if (depthStencil != null)
					return new Surface(depthStencil.Description.Width, depthStencil.Description.Height);
				if (!presentParameters.EnableAutoDepthStencil)
					throw new SharpDXException("Direct3D9: no depth-stencil surface");
				return new Surface(presentParameters.BackBufferWidth, presentParameters.BackBufferHeight);
			}
			set { depthStencil = value; }
		}

		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }

		public void DrawIndexedPrimitive(PrimitiveType type, int baseVertexIndex, int minimumVertexIndex, int numVertices, int startIndex, int primCount) { }

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes, int stride)
		{
			// Offset and stride are dropped, whereas Direct3D 9 reads the vertices from that
			// offset with that stride.
			streamSources[streamNumber] = streamData;
		}

		/// <summary>
		/// Write-only here, while SharpDX can also read VertexFormat, Indices and Material back
		/// from the device.
		/// </summary>
		public VertexFormat VertexFormat { private get; set; }

		public IndexBuffer Indices { private get; set; }

		public Material Material { private get; set; }

		public void SetRenderState(RenderState state, bool value)
		{
			renderStates[state] = value ? 1 : 0;
		}

		public void SetRenderState(RenderState state, int value)
		{
			renderStates[state] = value;
		}

		public void SetRenderState<T>(RenderState state, T value) where T : struct
		{
			renderStates[state] = Convert.ToInt32(value);
		}

		/// <summary>The value last set since creation or the last Reset, else the Direct3D 9 default.</summary>
		public T GetRenderState<T>(RenderState state) where T : struct
		{
			// Answers on a pure device too, where Direct3D 9 refuses state queries.
			renderStates.TryGetValue(state, out int value);
			return typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), value) : (T)Convert.ChangeType(value, typeof(T));
		}

		public void SetTexture(int sampler, BaseTexture texture) { }

		public void SetTextureStageState(int stage, TextureStage type, TextureOperation textureOperation) { }

		public void SetTextureStageState(int stage, TextureStage type, TextureArgument textureArgument) { }

		public void SetTransform(TransformState state, RawMatrix matrix)
		{
			transforms[state] = matrix;
		}

		/// <summary>
		/// The on/off state is not kept; only the values given to SetLight are.
		/// </summary>
		public void EnableLight(int index, bool enable) { }

		public void SetLight(int index, ref Light lightRef)
		{
			lights[index] = lightRef;
		}

		protected override void Dispose(bool disposing) { }
	}
}
