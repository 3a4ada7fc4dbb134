/*
 * Checks the colour scales used in rendering. Material colours reach the combined-renderer shader
 * unchanged on the 0–255 scale, read through RenderObject's non-public getters by reflection, and
 * subsets beyond the material list fall back to fixed colours. The sun light set up by Lights is
 * on the 0–1 scale. Both tests initialise the shared device on their own panel first.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using TorraVia.D3D;
using TorraVia.RenderStructures;
using TorraVia.RenderStructures.RoadObjects;
using Xunit;

namespace TorraVia.Tests.Render
{
	public class ColourTests
	{
		// The colour a subset hands to the combined-renderer shader, which scales it by 1/255.
		static RawColor4 ShaderColour(RenderObject ro, string getter, int subset)
		{
			// Finds the non-public instance getter by name, calls it with the subset index and
			// casts the boxed result to RawColor4.
			return (RawColor4)typeof(RenderObject).GetMethod(getter, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ro, new object[] { subset });
		}

		[Fact]
		public void MaterialColoursReachTheShaderOnTheByteScale()
		{
			using (Panel view = new Panel { Size = new Size(320, 240) })
			{
				Assert.True(Direct3DDevice.Instance.InitializeGraphics(view));
				// One material gives subset 0 a real material and makes subset 1 fall past the end
				// of the list.
				RenderObject ro = new RenderObject { materials = new[] { new Material { Ambient = new RawColor4(10, 20, 30, 255), Specular = new RawColor4(200, 210, 220, 255) } } };
				// The specular red of 200 passes through unscaled.
				Assert.Equal(200, ShaderColour(ro, "GetMaterialSpecularColour", 0).R);

				// A subset past the materials (made by SelectID) falls back to white, black emission, dark grey specular.
				Assert.Equal(new RawColor4(255, 255, 255, 255), ShaderColour(ro, "GetMaterialDiffuseColour", 1));
				Assert.Equal(new RawColor4(0, 0, 0, 255), ShaderColour(ro, "GetMaterialEmissiveColour", 1));
				Assert.Equal(169, ShaderColour(ro, "GetMaterialSpecularColour", 1).R);

				// Subset 0 of an ElephantObject reports an opaque white ambient colour.
				Assert.Equal(new RawColor4(255, 255, 255, 255), ShaderColour(new ElephantObject(Direct3DDevice.Instance.device), "GetMaterialAmbientColour", 0));
			}
		}

		[Fact]
		public void SunLightColourIsOnTheUnitScaleAndRedShiftTakesGreenAndBlue()
		{
			using (Panel view = new Panel { Size = new Size(320, 240) })
			{
				Assert.True(Direct3DDevice.Instance.InitializeGraphics(view));
				SharpDX.Direct3D9.Device device = Direct3DDevice.Instance.device;
				// The light list is read back from the SharpDX device's private "lights"
				// dictionary, where key 0 holds the sun.
				new Lights().SetupLights(device, 0.5f);

				Light sun = ((Dictionary<int, Light>)typeof(SharpDX.Direct3D9.Device).GetField("lights", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device))[0];
				// With 0.5 passed to SetupLights, red sits near 128/255 and green near 64/255,
				// checked to three decimals, while alpha stays 1.
				Assert.Equal(128 / 255f, sun.Diffuse.R, 3);
				Assert.Equal(64 / 255f, sun.Diffuse.G, 3);
				Assert.Equal(1f, sun.Diffuse.A);
			}
		}
	}
}
