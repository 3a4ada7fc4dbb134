/*
 * Builds a small city model, starts the shared Direct3D device on a Panel, renders real frames and
 * then inspects the resulting route meshes. Start does the device setup, object creation and first
 * Update in that order, and Update rebuilds routes, blocks and trees before highlighting the
 * selection. Vertex counts and per-subset face counts are read through reflection from private
 * fields of the render collections and CustomMesh. Changes to selection or group visibility show
 * up as faces that move between mesh subsets.
 */
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SharpDX;
using TorraVia.D3D;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Corners;
using TorraVia.DataStructures.GeneralObjects;
using TorraVia.DataStructures.Network;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;
using TorraVia.RenderStructures;
using TorraVia.RenderStructures.GlobalObjects;
using TorraVia.RenderStructures.RoadObjects;
using TorraVia.RenderStructures.Routes;
using TorraVia.Textures;
using Xunit;

namespace TorraVia.Tests.Render
{
	public class RenderStructureTests
	{
		/// <summary>
		/// Every route gets the same symmetric cross section of pavement, carriageway and pavement,
		/// so the tests differ only in layout.
		/// </summary>
		static RouteData Route(float x0, float y0, float x1, float y1)
		{
			RouteData r = new RouteData { fromPosition = new Vector3(x0, y0, 0), toPosition = new Vector3(x1, y1, 0) };
			r.Add(RouteSectionData.RouteSectionType.Pavement, 2, 0.15f);
			r.Add(RouteSectionData.RouteSectionType.Carriageway, 7, 0);
			r.Add(RouteSectionData.RouteSectionType.Pavement, 2, 0.15f);
			return r;
		}

		// A 100 m square of routes around one block, a tree, and the crossing route when asked for;
		// the network is parsed and its corners generated as after an edit.
		static MainDataStructure Model(bool isCrossed)
		{
			MainDataStructure m = new MainDataStructure();
			// Each route ends where the next begins, so the four share nodes and enclose a single
			// block, as the test later asserts.
			m.Routes.AddNewRoute(Route(0, 0, 100, 0), m.Nodes, 1.0);
			m.Routes.AddNewRoute(Route(100, 0, 100, 100), m.Nodes, 1.0);
			m.Routes.AddNewRoute(Route(100, 100, 0, 100), m.Nodes, 1.0);
			m.Routes.AddNewRoute(Route(0, 100, 0, 0), m.Nodes, 1.0);
			if (isCrossed)
				m.Routes.AddNewRoute(Route(50, 0, 50, 100), m.Nodes, 1.0);
			m.Trees.Add(new TreeData { ID = m.Trees.NewTreeID(), Position = new Vector3(5, 5, 0) });
			new NetworkParser().ParseNetwork(m.Blocks, m.Routes, m.Nodes, new BlockData { NumberOfFloors = 2 });
			foreach (RouteData r in m.Routes)
				r.GenerateAttributes(m.Routes, m.Nodes, new CornerCollectionData(), m.Settings, true, true, false);
			return m;
		}

		// The 3D view's start and model update, as the main window joins them.
		static RenderStructure Start(Control view, MainDataStructure m)
		{
			view.Size = new Size(320, 240);
			// Direct3DDevice is a single shared instance, so every Start re-initialises it on the
			// new view; if that fails, the test stops here.
			Assert.True(Direct3DDevice.Instance.InitializeGraphics(view));
			RenderStructure rs = new RenderStructure(Direct3DDevice.Instance);
			rs.CreateObjects(Direct3DDevice.Instance);
			Update(rs, m);
			return rs;
		}

		static void Update(RenderStructure rs, MainDataStructure m)
		{
			SharpDX.Direct3D9.Device dev = Direct3DDevice.Instance.device;
			// Routes are built first, then blocks and trees, and the highlight is applied last, to
			// the meshes that were just rebuilt.
			rs.routeCollection.Update(dev, m, m.Routes, m.Nodes);
			rs.blockCollection.Update(dev, m, m.Routes, m.Blocks);
			rs.treeCollection.Update(dev, m.Routes, m.Trees, m.Blocks);
			rs.HighlightSelected(dev, m);
		}

		static void RenderFrame(RenderStructure rs)
		{
			Direct3DDevice d3d = Direct3DDevice.Instance;
			ViewPoint.Instance.UpdateViewPoint(d3d.device);
			Lights.Instance.SetDynamicLight(ViewPoint.Instance.GetViewRectangle(d3d.device, 2000, 0), 2.3, 0.8);
			Lights.Instance.SetupLights(d3d.device, rs.RedShift);
			TextureManager t = TextureManager.Instance;
			// Renders into the texture manager's main colour and depth surfaces once view point
			// and lights are set, then presents the frame.
			rs.Render(d3d, t.MainRenderTargetSurface, t.MainDepthStencilSurface, true, t.isUseSSAO);
			d3d.device.Present();
		}

		// The route meshes: faces per subset and the vertex count, read from the collection's render objects.
		static RenderObjectCollection RouteMeshes(RenderStructure rs)
		{
			// ROCRoutes is private, so it is read by reflection; renaming the field breaks these
			// helpers.
			return (RenderObjectCollection)typeof(RouteCollectionObject).GetField("ROCRoutes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rs.routeCollection);
		}

		static int Vertices(RenderStructure rs)
		{
			// Locking the whole buffer gives its length in bytes, and dividing by the vertex
			// stride gives the vertex count of each route mesh.
			return RouteMeshes(rs).Sum(ro => (int)ro.objectMesh.VertexBuffer.Lock(0, 0, 0).Length / CustomVertex.PositionNormalTextured.StrideSize);
		}

		static int[] FacesPerSubset(RenderStructure rs)
		{
			FieldInfo f = typeof(CustomMesh).GetField("numberOfFacesPerSubset", BindingFlags.NonPublic | BindingFlags.Instance);
			// Single fails unless the routes form exactly one render object, whose per-subset face
			// counts are returned.
			return (int[])f.GetValue(RouteMeshes(rs).Single().objectMesh);
		}

		[Fact]
		public void ModelWithRoutesBlocksAndTreesRendersAndEachRouteAddsVertices()
		{
			using (Panel view = new Panel())
			using (Panel crossedView = new Panel())
			{
				MainDataStructure m = Model(false);
				Assert.Equal(1, m.Blocks.Count);
				RenderStructure square = Start(view, m);
				RenderFrame(square);
				RenderStructure crossed = Start(crossedView, Model(true));
				RenderFrame(crossed);
				Assert.True(Vertices(square) > 0);
				// The crossing route must add vertices, so the crossed model has more than the
				// plain square.
				Assert.True(Vertices(crossed) > Vertices(square));
			}
		}

		[Fact]
		public void SelectionAndHiddenGroupsMoveRouteFacesBetweenSubsets()
		{
			using (Panel view = new Panel())
			{
				MainDataStructure m = Model(false);
				RenderStructure rs = Start(view, m);
				SharpDX.Direct3D9.Device dev = Direct3DDevice.Instance.device;
				int total = RouteMeshes(rs).Single().objectMesh.NumberOfFaces;
				// With nothing selected or hidden, every face sits in subset 0.
				Assert.Equal(total, FacesPerSubset(rs)[0]);

				m.Selection.AddRoute(m.Routes[1]);
				rs.HighlightSelected(dev, m);
				// Selecting route 1 moves some but not all faces into subset 1, and subset 0 keeps
				// the remainder, so the two add up to the total.
				int route = FacesPerSubset(rs)[1];
				Assert.True(route > 0 && route < total);
				Assert.Equal(total - route, FacesPerSubset(rs)[0]);

				// A node takes the ends and corners of the routes that meet there.
				m.Selection.ClearAll();
				m.Selection.AddNode(m.Nodes.GetNodeFromID(m.Routes[1].toNodeID));
				rs.HighlightSelected(dev, m);
				// A node's faces are at least one and fewer than the whole route's.
				Assert.InRange(FacesPerSubset(rs)[1], 1, route - 1);

				m.Selection.ClearAll();
				m.Groups.Add(new GroupData { ID = 7, isVisible = false });
				m.Routes[1].GroupID = 7;
				Update(rs, m);
				// The route in the hidden group moves to subset 3, and the selection subset
				// empties because the selection was cleared; five subsets exist in all.
				Assert.Equal(new[] { total - route, 0, 0, route, 0 }, FacesPerSubset(rs));
			}
		}

		// City items and objects that are highlighted, not selected, light up like selected ones.
		[Fact]
		public void HighlightedCityItemsAndObjectsLightUp()
		{
			using (Panel view = new Panel())
			{
				MainDataStructure m = Model(false);
				m.CityItems.AddNew(new CityItemData { ID = 77, Name = "Kiosk", isHighlighted = true });
				m.GeneralObjects.Add(new GeneralObjectData { ID = 9, isHighlighted = true });
				RenderStructure rs = Start(view, m);
				SharpDX.Direct3D9.Device dev = Direct3DDevice.Instance.device;
				// Start does not build city meshes, so this Update is needed before highlighting
				// them.
				rs.cityMeshCollection.Update(dev, m.CityItems, m.Blocks, m.GeneralObjects, m);
				rs.HighlightSelected(dev, m);
				IEnumerable copies = (IEnumerable)typeof(CityMeshCollectionObject).GetField("cityItemDescriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rs.cityMeshCollection);
				// Both copies report isSelected as true, although neither was added to the
				// selection.
				Assert.Equal(new[] { true, true }, copies.Cast<object>().Select(c => (bool)c.GetType().GetField("isSelected").GetValue(c)));
			}
		}

		// Each move of the ruler's end replaces its plane, and the old plane is released.
		[Fact]
		public void RulerReleasesThePlaneItReplaces()
		{
			using (Panel view = new Panel())
			{
				RenderStructure rs = Start(view, Model(false));
				SharpDX.Direct3D9.Device dev = Direct3DDevice.Instance.device;
				FieldInfo plane = typeof(RulerObject).GetField("verticalPlane", BindingFlags.NonPublic | BindingFlags.Instance);
				// The two-point update sets both ends of the ruler; the one-point update then
				// moves only its end.
				rs.ruler.Update(dev, new Vector3(0, 0, 0), new Vector3(20, 0, 0));
				CustomMesh first = ((RenderObject)plane.GetValue(rs.ruler)).objectMesh;
				rs.ruler.Update(dev, new Vector3(30, 0, 0));
				// The mesh taken from the first plane must be disposed once the second update
				// replaces it.
				Assert.True(first.IsDisposed);
			}
		}
	}
}
