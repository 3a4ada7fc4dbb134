/*
 * Tests selection and picking on the built 100 x 100 square from NetworkEditingTests. The tests
 * cover toggling items in SelectionData, selecting with a view pyramid, and finding the node,
 * route or block closest to a point or a ray. Each test builds its own model, so no selection
 * state carries over from one to the next.
 */
using System.Linq;
using SharpDX;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Routes;
using Xunit;

namespace TorraVia.Tests.Editing
{
	public class SelectionPickingTests
	{
		[Fact]
		public void SelectionTogglesAndDescribesItsItems()
		{
			MainDataStructure m = NetworkEditingTests.Built(NetworkEditingTests.Square(), BlockData.BlockTypes.Building);
			SelectionData s = m.Selection;
			s.AddNode(m.Nodes[0]);
			s.AddNode(m.Nodes[1]);
			Assert.True(s.ContainsNode(m.Nodes[1].ID));
			// Nodes 0 and 1 sit at (0, 0) and (100, 0), so their midpoint is (50, 0, 0). With
			// true, the result is node 0's position.
			Assert.Equal(new Vector3(50, 0, 0), s.GetMidpoint(false));
			Assert.Equal(m.Nodes[0].Position, s.GetMidpoint(true));
			s.AddNode(m.Nodes[1]);	// adding again deselects
			Assert.False(s.ContainsNode(m.Nodes[1].ID));
			Assert.Equal("Node", s.GetSelectedObjectDescription(out long blockID, out long id, out int floor));
			Assert.Equal(m.Nodes[0].ID, id);

			s.ClearAll();
			Assert.True(s.isEmpty);
			s.AddBlock(m.Blocks[0]);
			// A block selected alone is described as "Floor", with id -1 and floor 0.
			Assert.Equal("Floor", s.GetSelectedObjectDescription(out blockID, out id, out floor));
			Assert.Equal((m.Blocks[0].ID, -1L, 0), (blockID, id, floor));
		}

		// A view pyramid from above over the bottom side of the square (y from -20 to 20).
		[Theory]
		[InlineData(true, 1, 2, 0)]
		[InlineData(false, 3, 2, 1)]
		public void PyramidSelectsWhatItContainsOrTouches(bool isFullyContained, int routes, int nodes, int blocks)
		{
			MainDataStructure m = NetworkEditingTests.Built(NetworkEditingTests.Square(), BlockData.BlockTypes.Building);
			Vector3 apex = new Vector3(50, 0, 500);
			// The base corners are made relative to the apex. The rectangle spans y from -20 to 20
			// over the bottom route.
			Vector3[] v = new[] { new Vector3(-20, -20, 0), new Vector3(120, -20, 0), new Vector3(120, 20, 0), new Vector3(-20, 20, 0) }.Select(c => c - apex).ToArray();
			// Fully contained picks only the bottom route and its two end nodes. Touching also
			// picks the two side routes and the block.
			m.Selection.SetSelectionFromPyramid(m, apex, v[0], v[1], v[2], v[3], isFullyContained, true, true, true, true, true, true, true);
			Assert.Equal((routes, nodes, blocks), (m.Selection.RouteCollection.Count, m.Selection.NodeCollection.Count, m.Selection.BlockCollection.Count));
			Assert.True(m.Selection.ContainsRoute(m.Routes[0].ID));
		}

		[Fact]
		public void ClosestNodeRouteAndBlockArePicked()
		{
			MainDataStructure m = NetworkEditingTests.Built(NetworkEditingTests.Square(), BlockData.BlockTypes.Building);
			Vector3 down = new Vector3(0, 0, -1);
			// A ray pointing straight down from above (100.5, 0) finds node 1 with a limit of 50.
			Assert.Equal(1, m.Nodes.ClosestNodeIndex(1, new Vector3(100.5f, 0, 50), down, out float nodeDistance, true, 50));
			Assert.Equal(m.Nodes[1].ID, m.Nodes.ClosestNodeIDXY(4, new Vector3(101, 1, 0)));
			// (101, 1) finds node 1, but (103, 0) gives -1.
			Assert.Equal(-1, m.Nodes.ClosestNodeIDXY(4, new Vector3(103, 0, 0)));
			Assert.Equal(1, m.Routes.ClosestRouteIndex(1, new Vector3(104, 50, 50), down, out float routeDistance));
			// The ray starts at height 50 above the right side, and the reported distance is 50.
			Assert.Equal(50, routeDistance, 3);

			Assert.Equal(m.Blocks[0].ID, m.Blocks.GetBlockIDAtXY(50, 50, 5, out bool inside, out double distance));
			Assert.True(inside);
			// The block edge lies 6 in from the route centre line, at y = 6. The point (50, 3) is
			// therefore 3 outside, within 5, so the block is returned with inside false and
			// distance 3.
			Assert.Equal(m.Blocks[0].ID, m.Blocks.GetBlockIDAtXY(50, 3, 5, out inside, out distance));
			Assert.False(inside);
			Assert.Equal(3, distance, 3);
			// (50, -50) is farther than 5 from the block, so no block is returned.
			Assert.Equal(-1, m.Blocks.GetBlockIDAtXY(50, -50, 5, out inside, out distance));
		}
	}
}
