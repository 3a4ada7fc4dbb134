/*
 * Checks ViewPoint's mapping from screen points to the ground plane z = 0, its animated fly-to,
 * and a camera looking level with the horizon. Each step calls UpdateViewPoint on the shared
 * device before querying, since the queries use the view set there.
 */
using System.Drawing;
using System.Windows.Forms;
using SharpDX;
using SharpDX.Mathematics.Interop;
using TorraVia.D3D;
using TorraVia.RenderStructures;
using Xunit;

namespace TorraVia.Tests.Render
{
	public class ViewPointTests
	{
		static void AssertNear(Vector3 expected, Vector3 actual)
		{
			// The check uses a tolerance of 0.01 in distance, not exact equality, to allow for
			// floating-point error in the projection.
			Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);
		}

		[Fact]
		public void ScreenCentrePicksTheGroundPointLookedAt()
		{
			using (Panel view = new Panel { Size = new Size(320, 240) })
			{
				Assert.True(Direct3DDevice.Instance.InitializeGraphics(view));
				SharpDX.Direct3D9.Device device = Direct3DDevice.Instance.device;
				ViewPoint camera = new ViewPoint();
				// The camera looks from (0,-300,100) down at (10,20,0) on the ground, so the ray
				// through the screen centre should land on that target.
				camera.SetViewPoint(new Vector3(0, -300, 100), new Vector3(10, 20, 0));
				camera.UpdateViewPoint(device);

				RawViewport v = device.Viewport;
				// The centre is taken from the viewport's offset plus half its size.
				AssertNear(new Vector3(10, 20, 0), camera.GetXYInterceptFromScreenCoords(device, v.X + v.Width / 2f, v.Y + v.Height / 2f));
				AssertNear(new Vector3(10, 20, 0), camera.GetXYPointCenterScreen());
				// A point above the horizon has no ground point.
				Assert.Equal(Vector3.Zero, camera.GetXYInterceptFromScreenCoords(device, v.Width / 2f, 0));

				// The fly-to ends on its target.
				camera.InitiateTransition(new Vector3(100, 100, 50), new Vector3(100, 200, 0));
				// The cap of 1000 updates keeps the loop finite if the transition never ends; the
				// assertion after it then fails instead.
				for (int i = 0; i < 1000 && camera.isTransitioning; i++)
					camera.UpdateViewPoint(device);
				Assert.False(camera.isTransitioning);
				AssertNear(new Vector3(100, 100, 50), camera.Position);
				AssertNear(new Vector3(100, 200, 0), camera.GetXYPointCenterScreen());

				// A level camera still gives a finite ground point.
				camera.SetViewPoint(new Vector3(0, 0, 100), new Vector3(100, 0, 100));
				camera.UpdateViewPoint(device);
				Vector3 level = camera.GetXYPointCenterScreen();
				Assert.False(float.IsNaN(level.X + level.Y) || float.IsInfinity(level.X + level.Y), level.ToString());
			}
		}
	}
}
