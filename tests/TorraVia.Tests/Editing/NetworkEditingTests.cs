using System;
using System.Linq;
using SharpDX;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Corners;
using TorraVia.DataStructures.Network;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.Routes;
using Xunit;

namespace TorraVia.Tests.Editing
{
	/// <summary>
	/// Network editing as the drawing tools do it: default routes drawn through AddNewRoute with a
	/// snap radius, blocks parsed from closed loops, corners and block outlines generated.
	/// </summary>
	public class NetworkEditingTests
	{
		internal static void Draw(MainDataStructure m, float x1, float y1, float x2, float y2)
		{
			RouteData r = new RouteData();
			RouteData.Copy(m.Defaults.DefaultRoute, r);
			r.fromPosition = new Vector3(x1, y1, 0);
			r.toPosition = new Vector3(x2, y2, 0);
			m.Routes.AddNewRoute(r, m.Nodes, 2.0);
		}

		// A 100 x 100 square of routes; the last end is drawn 0.5 off the first node and snaps to it.
		internal static MainDataStructure Square()
		{
			MainDataStructure m = new MainDataStructure();
			Draw(m, 0, 0, 100, 0);
			Draw(m, 100, 0, 100, 100);
			Draw(m, 100, 100, 0, 100);
			Draw(m, 0, 100, 0.5f, 0.5f);
			return m;
		}

		// Parses the blocks (of the given type) and generates corners, outlines and block figures.
		internal static MainDataStructure Built(MainDataStructure m, BlockData.BlockTypes type)
		{
			new NetworkParser().ParseNetwork(m.Blocks, m.Routes, m.Nodes, BlockSettingsDatabase.Instance.GetDefaultBlock(type));
			foreach (RouteData r in m.Routes)
				r.GenerateAttributes(m.Routes, m.Nodes, new CornerCollectionData(), m.Settings, true, true, false);
			foreach (BlockData b in m.Blocks)
			{
				b.SetOutsideCornerPoints(m.Routes);
				b.RecomputeAllVariables(m.Routes, m.Nodes, m.Defaults, true);
			}
			return m;
		}

		[Fact]
		public void RoutesJoinAtSnappedNodesAndRemovalDropsLooseNodes()
		{
			MainDataStructure m = Square();
			Assert.Equal(4, m.Routes.Count);
			Assert.Equal(4, m.Nodes.Count);
			Assert.Equal(m.Routes[0].fromNodeID, m.Routes[3].toNodeID);
			Assert.Equal(Vector3.Zero, m.Nodes.GetNodeFromID(m.Routes[3].toNodeID).Position);

			Draw(m, 50, 50, 51, 50);	// shorter than the snap radius: nothing is added
			Draw(m, 50, 0, 50, -40);	// a dead end from mid-side splits that side at a new node
			Assert.Equal(6, m.Routes.Count);
			Assert.Equal(6, m.Nodes.Count);

			m.Routes.RemoveRoute(m.Routes.Cast<RouteData>().Single(r => r.toPosition.Y == -40).ID);
			m.Nodes.RemoveUnconnectedNodes(m.Routes);
			Assert.Equal(5, m.Routes.Count);
			Assert.Equal(5, m.Nodes.Count);
		}

		[Fact]
		public void ClosedLoopBecomesABlockWithCornersAndOutline()
		{
			MainDataStructure m = Built(Square(), BlockData.BlockTypes.Building);
			BlockData block = Assert.Single(m.Blocks.Cast<BlockData>());
			Assert.Equal(m.Nodes.Select(n => n.ID).OrderBy(i => i), block.BlockNodesID.OrderBy(i => i));
			Assert.Equal(m.Routes.Cast<RouteData>().Select(r => r.ID).OrderBy(i => i), block.blockRoutesID.OrderBy(i => i));
			Assert.All(m.Nodes, n => Assert.Equal("Link", n.Type));

			// The 12 m default route: at the square's inner corner at the origin the outside edges
			// meet at (6, 6) and the kerbs (2.5 m pavement in) at (3.5, 3.5), 0.15 up.
			CornerData inner = m.Routes[0].CornerRightFrom;
			Assert.Equal(new Vector3(6, 6, 0.15f), inner.CornerOutside);
			Assert.Equal(new Vector3(3.5f, 3.5f, 0.15f), inner.CornerCurb);
			Assert.Equal(3 * Math.PI / 2, inner.AngleRH, 4);
			// The block inside the route edges is 88 x 88.
			Assert.Equal(88 * 88, block.BlockArea, 0);
		}

		[Fact]
		public void FloorSplitByALineParsesIntoTwoSubdivisions()
		{
			MainDataStructure m = Built(Square(), BlockData.BlockTypes.Building);
			BlockData block = m.Blocks[0];
			block.SetPerimeterSubdiv();
			FloorData floor = block.Floors[0];
			Assert.Equal(4, floor.SubdivRoutesAll.Count);

			floor.SubdivRoutesAll.AddNewRoute(floor.SubdivNodesAll, new Vector3(50, 0, 0), new Vector3(50, 100, 0), 0.1, block);
			new NetworkParser().ParseNetwork(floor.Subdivs, floor.SubdivRoutesAll, floor.SubdivNodesAll);
			Assert.Equal(2, floor.Subdivs.Count);
			Assert.All(Enumerable.Range(0, 2), i => Assert.Equal(4, floor.Subdivs[i].SubdivNodesID.Length));
		}

		[Fact]
		public void NodeWithoutRoutesParsesAsAJunction()
		{
			MainDataStructure m = new MainDataStructure();
			m.Nodes.Add(new NodeData(1, Vector3.Zero));
			new NetworkParser().ParseNetwork(m.Blocks, m.Routes, m.Nodes, new BlockData());
			Assert.Equal("Junction", m.Nodes[0].Type);
			Assert.Equal(0, m.Blocks.Count);
		}
	}
}
