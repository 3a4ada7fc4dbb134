/*
 * Checks that the shared Direct3DDevice, started on a control sized to 320×240, loads every
 * texture and effect that the TextureManager and ShaderManager singletons expose. It also checks
 * that ResetDevice onto a 400×300 form keeps the same effect objects while resizing the
 * screen-sized surfaces, and that a texture made from a bitmap keeps the bitmap's size. StartOn
 * and AssertEverythingLoaded are shared by the tests. The device and managers are singletons, so
 * each test re-initialises them on a fresh control rather than relying on an earlier test's state.
 */
using System.Drawing;
using System.Windows.Forms;
using SharpDX.Direct3D9;
using TorraVia.D3D;
using TorraVia.Shaders;
using TorraVia.Textures;
using Xunit;

namespace TorraVia.Tests.Graphics
{
	public class DeviceTests
	{
		private static Direct3DDevice StartOn(Control view)
		{
			// The control is sized before InitializeGraphics because the back buffer and the SSAO
			// surface take the control's size, which is what the later 320×240 and 240 assertions
			// depend on.
			view.Size = new Size(320, 240);
			Assert.True(Direct3DDevice.Instance.InitializeGraphics(view));
			return Direct3DDevice.Instance;
		}

		private static void AssertEverythingLoaded()
		{
			TextureManager t = TextureManager.Instance;
			Assert.Equal("", t.ErrorString);
			foreach (Texture texture in new[] { t.BlankTexture, t.WoodTexture, t.PerspexTexture, t.FoamTexture, t.DashTexture, t.LensFlareTexture, t.LensFlareOnionTexture, t.LensFlareBurstTexture, t.RandomNormalMap, t.DefaultSkyBoxTexture, t.SSAOOcclusionTexture })
				Assert.False(texture.IsDisposed);
			// Ten road textures are expected, and the tenth (index 9) must be the one named
			// "Pebbles" with a live texture.
			Assert.Equal(10, t.RoadTextures.Count);
			Assert.Equal("Pebbles", ((TextureEnhanced)t.RoadTextures[9]).Name);
			Assert.False(((TextureEnhanced)t.RoadTextures[9]).Texture.IsDisposed);
			ShaderManager s = ShaderManager.Instance;
			foreach (Effect effect in new[] { s.EffectShadow, s.EffectCombinedRenderer, s.EffectSSAO, s.EffectFullscreenQuad, s.EffectDepth, s.EffectModel, s.EffectBlur, s.EffectOverlay })
				Assert.False(effect.IsDisposed);
		}

		[Fact]
		public void DeviceOnAControlLoadsEveryTextureAndEffect()
		{
			using (Panel view = new Panel())
			{
				Direct3DDevice d3d = StartOn(view);
				AssertEverythingLoaded();
				Assert.True(d3d.CapSupportShadows);
				Assert.Equal(new Size(320, 240), d3d.GetBackBufferSize());
				// The occlusion surface follows the back buffer, so its height is the control's
				// 240.
				Assert.Equal(240, TextureManager.Instance.SSAOOcclusionSurface.Description.Height);
			}
		}

		[Fact]
		public void ResetKeepsTexturesEffectsAndRenderState()
		{
			using (Form form = new Form { ClientSize = new Size(400, 300) })
			using (Panel view = new Panel())
			{
				Direct3DDevice d3d = StartOn(view);
				Effect shadow = ShaderManager.Instance.EffectShadow;
				// The reset targets a form whose client area is 400×300, not the 320×240 panel the
				// device started on, so the assertions below can tell rebuilt surfaces from kept
				// ones.
				d3d.ResetDevice(form);
				AssertEverythingLoaded();
				// Assert.Same shows the effect object survives the reset rather than being
				// recreated.
				Assert.Same(shadow, ShaderManager.Instance.EffectShadow);
				// The occlusion surface is rebuilt from the new window, so its width is now the
				// form's 400.
				Assert.Equal(400, TextureManager.Instance.SSAOOcclusionSurface.Description.Width);
				Assert.Equal(Cull.None, d3d.device.GetRenderState<Cull>(RenderState.CullMode));
				Assert.Equal(6, d3d.device.GetRenderState<int>(RenderState.DestinationBlend));
			}
		}

		[Fact]
		public void TextureFromBitmapHasTheBitmapsSize()
		{
			using (Panel view = new Panel())
			using (Bitmap strip = new Bitmap(37, 3))
			{
				// A 37×3 bitmap has odd sizes, and the assertions show that the texture keeps them
				// exactly rather than rounding them up.
				Texture texture = TextureManager.LoadTextureFromBitmap(strip, StartOn(view).device);
				SurfaceDescription d = texture.GetSurfaceLevel(0).Description;
				Assert.Equal(37, d.Width);
				Assert.Equal(3, d.Height);
			}
		}
	}
}
