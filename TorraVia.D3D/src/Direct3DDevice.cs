/*
 * Owns the single Direct3D 9 device used for rendering, obtained through Instance and created by
 * InitializeGraphics against a Windows Forms control. InitializeGraphics reads adapter 0's
 * hardware capabilities to choose vertex processing and shadow support. It then builds
 * presentation parameters, creates the device with a fallback depth format, and runs OnResetDevice
 * to apply render state and load textures and shader effects. RefreshPresentParameters must run
 * before device creation or Reset, since both consume the presentParams it rebuilds. ResetDevice
 * releases texture and shader resources, resets the device and restores them, raising the before
 * and after events around the whole sequence.
 */
namespace TorraVia.D3D
{
    using TorraVia.Shaders;
    using TorraVia.Textures;
    using SharpDX.Direct3D9;
    using SharpDX.Mathematics.Interop;
    using System;
    using System.Windows.Forms;

    public class Direct3DDevice
    {
        /// <summary>
        /// Back buffer size and format used only when IsFullScreen is set; windowed mode takes its
        /// size from the control's client area instead.
        /// </summary>
        public int FullScreenWidth = 0x280;
        public int FullScreenHeight = 0x1e0;
        public Format FullScreenColorDepth = Format.X8R8G8B8;
        public int FullScreenRefreshRate = 60;
        /// <summary>
        /// Requested sample count; RefreshPresentParameters clamps it to what GetMaxAALevel reports
        /// for the adapter.
        /// </summary>
        public int AntiAliasingLevel = 2;
        /// <summary>
        /// Depth-stencil format requested at device creation; InitializeGraphics lowers it to D16
        /// if creation with this format throws.
        /// </summary>
        public Format CapMaxDepthStencilFormat = Format.D24S8;
        /// <summary>
        /// Starts as software vertex processing; InitializeGraphics replaces it outright when
        /// hardware transform and lighting is available.
        /// </summary>
        private CreateFlags DeviceFlags = CreateFlags.SoftwareVertexProcessing;
        public PresentParameters presentParams;
        public Device device;
        public Direct3D direct3D;
        public bool IsFullScreen;
        public bool isAAEnabled;
        public bool isFogEnabled;
        /// <summary>
        /// While set, OnDeviceResizing cancels resize requests.
        /// </summary>
        public bool ResetSuspended;
        public bool CapSupportsHL;
        public bool CapSupportShadows;
        /// <summary>
        /// Created lazily by Instance; the public constructor can still build separate objects that
        /// do not share it.
        /// </summary>
        private static Direct3DDevice instance;

        /// <summary>
        /// Raised by ResetDevice before any resource is released; onAfterDeviceReset is raised
        /// after textures are reloaded.
        /// </summary>
        public event BeforeDeviceReset onBeforeDeviceReset;

        public event AfterDeviceReset onAfterDeviceReset;

        public static Direct3DDevice Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Direct3DDevice();
                }
                return instance;
            }
        }

        public Direct3DDevice()
        {
        }

        public bool InitializeGraphics(Control renderWindow)
        {
            try
            {
                this.direct3D = new Direct3D();
                SharpDX.Direct3D9.Capabilities deviceCaps = this.direct3D.GetDeviceCaps(0, SharpDX.Direct3D9.DeviceType.Hardware);
                // FpuPreserve keeps Direct3D from lowering the floating-point precision of the
                // calling thread when hardware vertex processing is chosen.
                this.CapSupportsHL = deviceCaps.DeviceCaps.HasFlag(DeviceCaps.HWTransformAndLight);
                if (this.CapSupportsHL)
                {
                    this.DeviceFlags = CreateFlags.HardwareVertexProcessing | CreateFlags.FpuPreserve;
                }
                if (deviceCaps.DeviceCaps.HasFlag(DeviceCaps.PureDevice))
                {
                    this.DeviceFlags |= CreateFlags.PureDevice;
                }
                // Shadows need vertex shader 1.1 and pixel shader 2.0; when either is missing, the
                // texture manager is told shadows are neither available nor enabled.
                this.CapSupportShadows = (deviceCaps.VertexShaderVersion >= new Version(1, 1)) && (deviceCaps.PixelShaderVersion >= new Version(2, 0));
                if (!this.CapSupportShadows)
                {
                    TextureManager.Instance.ShadowsEnabled = TextureManager.Instance.ShadowsAvailable = false;
                }
                // The first attempt uses CapMaxDepthStencilFormat; on any exception the depth
                // format drops to D16 and the device is created again, and a second failure
                // reaches the outer handler, which shows a message and returns false.
                try
                {
                    this.RefreshPresentParameters(renderWindow);
                    this.device = new Device(this.direct3D, 0, SharpDX.Direct3D9.DeviceType.Hardware, renderWindow.Handle, this.DeviceFlags, this.presentParams);
                }
                catch
                {
                    this.CapMaxDepthStencilFormat = Format.D16;
                    this.RefreshPresentParameters(renderWindow);
                    this.device = new Device(this.direct3D, 0, SharpDX.Direct3D9.DeviceType.Hardware, renderWindow.Handle, this.DeviceFlags, this.presentParams);
                }
                // Called directly, with the new device as sender, so the first device gets the
                // same render state, textures and effects as after a reset.
                this.OnResetDevice(this.device, null);
                return true;
            }
            catch (SharpDX.SharpDXException exception)
            {
                MessageBox.Show("Could not initialize DirectX.\r\n" + exception.Message);
                return false;
            }
        }

        public void RefreshPresentParameters(Control renderWindow)
        {
            this.RefreshPresentParameters(renderWindow.ClientRectangle);
        }

        public void RefreshPresentParameters(System.Drawing.Rectangle renderWindowClientRectangle)
        {
            // Replaces the whole parameter set on each call, so nothing from the previous one
            // survives; presentation does not wait for vertical retrace and uses one discarded
            // back buffer.
            this.presentParams = new PresentParameters
            {
                PresentationInterval = PresentInterval.Immediate,
                BackBufferCount = 1,
                SwapEffect = SwapEffect.Discard,
                EnableAutoDepthStencil = true,
                AutoDepthStencilFormat = this.CapMaxDepthStencilFormat
            };
            if (this.isAAEnabled)
            {
                // The smaller of the hardware maximum and the request wins; for example
                // AntiAliasingLevel 2 on hardware reporting 8 gives 2, mapped to TwoSamples, while
                // a maximum of 0 turns multisampling off.
                int level = Math.Min(this.GetMaxAALevel(Format.D24S8, true), this.AntiAliasingLevel);
                if (level > 0)
                {
                    this.presentParams.MultiSampleType = this.GetMultiSampleTypeFromInt(level);
                    this.presentParams.MultiSampleQuality = 0;
                }
                else
                {
                    this.presentParams.MultiSampleType = MultisampleType.None;
                }
            }
            else
            {
                this.presentParams.MultiSampleType = MultisampleType.None;
            }
            if (this.IsFullScreen)
            {
                this.presentParams.Windowed = false;
                this.presentParams.BackBufferWidth = this.FullScreenWidth;
                this.presentParams.BackBufferHeight = this.FullScreenHeight;
                this.presentParams.BackBufferFormat = this.FullScreenColorDepth;
            }
            else
            {
                this.presentParams.Windowed = true;
                this.presentParams.BackBufferWidth = renderWindowClientRectangle.Width;
                this.presentParams.BackBufferHeight = renderWindowClientRectangle.Height;
                // Unknown lets Direct3D use the current desktop display format for the windowed
                // back buffer.
                this.presentParams.BackBufferFormat = Format.Unknown;
            }
        }

        /// <summary>
        /// Applied after creation and after each Reset, since Reset returns device states to their
        /// defaults: no face culling, depth testing on, fixed-function lighting off, and blending
        /// as source times alpha plus destination times one minus alpha. Multisample antialiasing
        /// is switched on only when enabled and left untouched otherwise.
        /// </summary>
        private void SetRenderState(Device device)
        {
            device.SetRenderState(RenderState.CullMode, SharpDX.Direct3D9.Cull.None);
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.Lighting, false);
            device.SetRenderState(RenderState.AlphaBlendEnable, true);
            device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
            device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
            if (this.isAAEnabled)
            {
                device.SetRenderState(RenderState.MultisampleAntialias, true);
            }
        }

        /// <summary>
        /// Covers the full-screen back buffer size starting at the origin.
        /// </summary>
        public void SetViewPort()
        {
            this.SetViewPort(this.FullScreenWidth, this.FullScreenHeight, 0, 0);
        }

        public void SetViewPort(System.Drawing.Rectangle aRectangle)
        {
            this.SetViewPort(aRectangle.Width, aRectangle.Height, aRectangle.X, aRectangle.Y);
        }

        public void SetViewPort(int Width, int Height, int X, int Y)
        {
            // A zero or negative size or a negative offset leaves the current viewport unchanged
            // without any error.
            if ((Width > 0) && ((Height > 0) && ((X >= 0) && (Y >= 0))))
            {
                SharpDX.Viewport viewport = new SharpDX.Viewport
                {
                    Width = Width,
                    Height = Height,
                    X = X,
                    Y = Y,
                    MinDepth = 0f,
                    MaxDepth = 1f
                };
                this.device.Viewport = viewport;
            }
        }

        /// <summary>
        /// Cancels the resize while in full screen or while resets are suspended; it locks on the
        /// same type object as OnResetDevice so the two never run at once.
        /// </summary>
        private void OnDeviceResizing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            lock (typeof(Direct3DDevice))
            {
                System.Diagnostics.Trace.WriteLine("Device Resizing " + System.Threading.Thread.CurrentThread.Name + " ResetSuspended " + this.ResetSuspended.ToString());
                if (this.IsFullScreen || this.ResetSuspended)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Each stage has its own handler, so a failure in render state, textures or effects shows
        /// a message box and the remaining stages still run. Effects are handled only when shadows
        /// are supported: an existing shadow effect is reset first, then all effects are loaded for
        /// the device.
        /// </summary>
        private void OnResetDevice(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Device Reset Beginning " + System.Threading.Thread.CurrentThread.Name);
            lock (typeof(Direct3DDevice))
            {
                Device senderDevice = (Device)sender;
                try
                {
                    this.SetRenderState(this.device);
                }
                catch
                {
                    MessageBox.Show("Could not set correct render state.", "TorraVia - DirectX failure", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                try
                {
                    TextureManager.Instance.ResetTextures(this.device, this.presentParams);
                }
                catch (Exception exception)
                {
                    MessageBox.Show("Could not load textures.\r\n" + TextureManager.Instance.ErrorString + "\r\n(" + exception.Message + ")", "TorraVia - DirectX failure", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                if (this.CapSupportShadows)
                {
                    if (ShaderManager.Instance.EffectShadow != null)
                    {
                        ShaderManager.Instance.EffectShadow.OnResetDevice();
                    }
                    try
                    {
                        ShaderManager.Instance.LoadAllEffects(this.device);
                    }
                    catch (Exception exception2)
                    {
                        MessageBox.Show("Could not load effects - " + exception2.Message, "TorraVia - DirectX failure", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
            }
        }

        /// <summary>
        /// Probes two, four, six and eight samples in order and returns the last level that passed;
        /// for example, if four is supported but six is not, the result is 4 even if eight would
        /// pass. Zero means no multisampling.
        /// </summary>
        public int GetMaxAALevel(Format surfaceFormat, bool isWindowed)
        {
            if (!this.direct3D.CheckDeviceMultisampleType(0, SharpDX.Direct3D9.DeviceType.Hardware, surfaceFormat, isWindowed, MultisampleType.TwoSamples))
            {
                return 0;
            }
            if (!this.direct3D.CheckDeviceMultisampleType(0, SharpDX.Direct3D9.DeviceType.Hardware, surfaceFormat, isWindowed, MultisampleType.FourSamples))
            {
                return 2;
            }
            if (!this.direct3D.CheckDeviceMultisampleType(0, SharpDX.Direct3D9.DeviceType.Hardware, surfaceFormat, isWindowed, MultisampleType.SixSamples))
            {
                return 4;
            }
            if (!this.direct3D.CheckDeviceMultisampleType(0, SharpDX.Direct3D9.DeviceType.Hardware, surfaceFormat, isWindowed, MultisampleType.EightSamples))
            {
                return 6;
            }
            return 8;
        }

        /// <summary>
        /// Maps the even levels 0 to 8 to sample types; any other value, such as 3, falls back to
        /// TwoSamples.
        /// </summary>
        public MultisampleType GetMultiSampleTypeFromInt(int AALevel)
        {
            if (AALevel == 0)
            {
                return MultisampleType.None;
            }
            if (AALevel == 2)
            {
                return MultisampleType.TwoSamples;
            }
            if (AALevel == 4)
            {
                return MultisampleType.FourSamples;
            }
            if (AALevel == 6)
            {
                return MultisampleType.SixSamples;
            }
            if (AALevel == 8)
            {
                return MultisampleType.EightSamples;
            }
            return MultisampleType.TwoSamples;
        }

        /// <summary>
        /// Reports the size from the most recent RefreshPresentParameters, which can differ from
        /// the device's until ResetDevice applies it.
        /// </summary>
        public System.Drawing.Size GetBackBufferSize()
        {
            return new System.Drawing.Size(this.presentParams.BackBufferWidth, this.presentParams.BackBufferHeight);
        }

        /// <summary>
        /// Takes the back buffer size from the form's client area before resetting.
        /// </summary>
        public void ResetDevice(Form form)
        {
            this.RefreshPresentParameters(form);
            this.ResetDevice();
        }

        /// <summary>
        /// Order matters: texture and shader resources are released before Reset and rebuilt after
        /// it, and render state is reapplied because Reset clears it. Unlike OnResetDevice, nothing
        /// here catches exceptions, so a failed Reset propagates to the caller with resources
        /// already released.
        /// </summary>
        public void ResetDevice()
        {
            if (this.onBeforeDeviceReset != null)
            {
                this.onBeforeDeviceReset();
            }
            TextureManager.Instance.ReleaseAllTextures();
            ShaderManager.Instance.BeforeDeviceReset();
            this.device.Reset(new PresentParameters[] { this.presentParams });
            this.SetRenderState(this.device);
            ShaderManager.Instance.AfterDeviceReset();
            TextureManager.Instance.ResetTextures(this.device, this.presentParams);
            if (this.onAfterDeviceReset != null)
            {
                this.onAfterDeviceReset();
            }
        }

        /// <summary>
        /// Parameterless callbacks raised around ResetDevice.
        /// </summary>
        public delegate void AfterDeviceReset();

        public delegate void BeforeDeviceReset();
    }
}
