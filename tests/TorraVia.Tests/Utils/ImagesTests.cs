/*
 * Builds a bare Direct3D device on a plain control and lowers the maximum texture width it reports
 * to 256, so ResizeToMaxTextureSize can be checked against a small limit without relying on the
 * hardware's real limit.
 */
using System.Drawing;
using System.Windows.Forms;
using SharpDX.Direct3D9;
using TorraVia.Utils;
using Xunit;

namespace TorraVia.Tests.Utils
{
	public class ImagesTests
	{
		[Fact]
		public void BitmapLargerThanTheDeviceTextureLimitIsShrunkKeepingItsShape()
		{
			using (Control window = new Control())
			using (Direct3D d3d = new Direct3D())
			using (Device device = new Device(d3d, 0, DeviceType.Hardware, window.Handle, CreateFlags.HardwareVertexProcessing, new PresentParameters { Windowed = true, BackBufferWidth = 64, BackBufferHeight = 64 }))
			using (Bitmap wide = new Bitmap(1000, 250))
			using (Bitmap small = new Bitmap(200, 100))
			{
				device.Capabilities.MaxTextureWidth = 256;
				Bitmap r = Images.ResizeToMaxTextureSize(wide, device);
				// 1000×250 scaled to width 256 keeps the 4:1 shape, which gives a height of 64.
				Assert.Equal(new Size(256, 64), r.Size);
				// A 200×100 bitmap already fits, so the same object comes back rather than a copy.
				Assert.Same(small, Images.ResizeToMaxTextureSize(small, device));
			}
		}
	}
}
