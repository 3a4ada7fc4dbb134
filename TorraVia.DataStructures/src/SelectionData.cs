/*
 * Keeps a selection as one list per object kind (nodes, routes, blocks, trees, city items,
 * graphics objects, general objects), plus lists of subdivision nodes and routes. Every Add method
 * toggles by ID: an item that is not yet in its list is appended, and one that is already there is
 * removed. SetFromSelection rebuilds the lists from another selection, and SetSelectionFromPyramid
 * adds scene objects that the pyramid tests report as inside. Both of these go through the
 * toggling Add methods. The query members (emptiness, counts, description, midpoint) only read the
 * lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SharpDX;

using TorraVia.Utils;

using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.Routes;

using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.GeneralObjects;
using TorraVia.DataStructures.GraphicsObjects;
using TorraVia.DataStructures.Blocks;

using TorraVia.DataStructures.Subdiv;

namespace TorraVia.DataStructures
{
    public class SelectionData
    {
        /// <summary>
        /// One list per object kind. Membership is matched by each item's ID, not by reference, in
        /// both the Add and Contains methods.
        /// </summary>
        public NodeCollectionData NodeCollection;
        public RouteCollectionData RouteCollection;
        public BlockCollectionData BlockCollection;
        public TreeCollectionData TreeCollection;
        public CityItemCollectionData CityItemCollection;
        public GraphicsObjectCollectionData GraphicsObjectCollection;
        public GeneralObjectCollectionData GeneralObjects;

        /// <summary>
        /// Kept apart from the object lists. AddSubdivNode and AddSubdivRoute first prune these
        /// against a floor's full subdivision collections before toggling.
        /// </summary>
        public SubdivNodeCollection SubdivNodes;
        public SubdivRouteCollection SubdivRoutes;
        /// <summary>
        /// Only reset to null here, by ClearSubdivs. No member of this class ever assigns a
        /// subdivision to it.
        /// </summary>
        public SubdivData Subdiv = null;
        /// <summary>
        /// Created empty in the constructor. Neither ClearAll overload nor ClearSubdivs touches it,
        /// so its contents survive a selection reset.
        /// </summary>
        public ArrayList DeletedBlockIDs;
        /// <summary>
        /// Every collection is created here, so the count-based members below can read .Count
        /// without null checks. Subdiv is the one field left null.
        /// </summary>
        public SelectionData()
        {
            NodeCollection = new NodeCollectionData();
            RouteCollection = new RouteCollectionData();
            BlockCollection = new BlockCollectionData();
            TreeCollection = new TreeCollectionData();
            CityItemCollection = new CityItemCollectionData();
            GraphicsObjectCollection = new GraphicsObjectCollectionData();
            GeneralObjects = new GeneralObjects.GeneralObjectCollectionData();

            SubdivNodes = new SubdivNodeCollection();
            SubdivRoutes = new SubdivRouteCollection();
            DeletedBlockIDs = new ArrayList();
        }
        /// <summary>
        /// Counts all nine lists, including the subdivision ones, so a selection holding only
        /// subdivision nodes is not empty.
        /// </summary>
        public bool isEmpty
        {
            get
            {
                return (NodeCollection.Count == 0 && RouteCollection.Count == 0 && BlockCollection.Count == 0 && 
                    TreeCollection.Count == 0 && CityItemCollection.Count == 0 && SubdivNodes.Count == 0 &&
                    SubdivRoutes.Count == 0 && GraphicsObjectCollection.Count == 0 && GeneralObjects.Count == 0);
            }
        }
        /// <summary>
        /// Sums all nine counts and reports whether one list alone holds that total. An empty
        /// selection gives numSelected 0, which every list equals, so it reports true. Two nodes
        /// and one route give a total of 3, which no single count matches, so it reports false.
        /// </summary>
        public bool isHomogeneous
        {
            get
            {
                // is true if the selection contains object of only one type
                int numSelected = (NodeCollection.Count + RouteCollection.Count + BlockCollection.Count + 
                    TreeCollection.Count + CityItemCollection.Count + SubdivNodes.Count + SubdivRoutes.Count + GraphicsObjectCollection.Count + GeneralObjects.Count);
                return (NodeCollection.Count == numSelected || RouteCollection.Count == numSelected || BlockCollection.Count == numSelected || 
                    TreeCollection.Count == numSelected || CityItemCollection.Count == numSelected || SubdivNodes.Count == numSelected ||
                    SubdivRoutes.Count == numSelected || GraphicsObjectCollection.Count == numSelected || GeneralObjects.Count == numSelected); 

            }
        }
        /// <summary>
        /// just counts Node, Route, Block, Tree, CityItem and GraphicsObject selections - NOT subdivisions (does not use SubivNodes or SubdivRoutes)
        /// isSingleObjectSelected() is useful after a SELECT tool has been used but before any operation that needs to know,
        /// for instance, the orientation of a possibly selected Tree, City Item, or Graphics Object.
        /// </summary>
        public bool isSingleObjectSelected
        {
            get
            {
                // GeneralObjects are in this sum too, so one general object with nothing else
                // selected also reports true.
                return (NodeCollection.Count + RouteCollection.Count + BlockCollection.Count +
                    TreeCollection.Count + CityItemCollection.Count + GraphicsObjectCollection.Count + GeneralObjects.Count == 1);
            }
        }
        /// <summary>
        /// Sums the same seven object lists as isSingleObjectSelected. Subdivision nodes and routes
        /// are not counted.
        /// </summary>
        public int GetNumberOfObjectsInSelection()
        {
            return (RouteCollection.Count + BlockCollection.Count +
                    TreeCollection.Count + CityItemCollection.Count + GraphicsObjectCollection.Count + GeneralObjects.Count + NodeCollection.Count);
        }
        /// <summary>
        /// The parameterless form always clears the subdivision selection as well.
        /// </summary>
        public void ClearAll()
        {
            ClearAll(true);
        }

        /// <summary>
        /// Passing false empties the seven object lists but keeps SubdivNodes, SubdivRoutes and
        /// Subdiv.
        /// </summary>
        public void ClearAll(bool ClearSubdivisions)
        {
            NodeCollection.Clear();
            RouteCollection.Clear();
            BlockCollection.Clear();
            TreeCollection.Clear();
            CityItemCollection.Clear();
            GraphicsObjectCollection.Clear();
            GeneralObjects.Clear();
            if (ClearSubdivisions)
            {
                ClearSubdivs();
            }
        }

        /// <summary>
        /// Clears both subdivision lists and drops the Subdiv reference together, so they cannot be
        /// left out of step with each other.
        /// </summary>
        public void ClearSubdivs()
        {
            SubdivNodes.Clear();
            SubdivRoutes.Clear();
            Subdiv = null;
        }

        /// <summary>
        /// Replaces the current contents with the items held by fromSelection, kind by kind.
        /// Subdivision lists are cleared but not copied. DeletedBlockIDs is neither cleared nor
        /// copied.
        /// </summary>
        public void SetFromSelection(SelectionData fromSelection)
        {
            // Clearing first matters because the Add methods toggle. Any item already present here
            // and also in fromSelection would otherwise be removed rather than kept.
            ClearAll();

            // Adds the same item objects that fromSelection holds. If fromSelection listed one ID
            // twice, the second Add would remove it again.
            for (var i = 0; i <= fromSelection.NodeCollection.Count - 1; i++)
            {
                AddNode(fromSelection.NodeCollection[i]);
            }
            for (var i = 0; i <= fromSelection.RouteCollection.Count - 1; i++)
            {
                AddRoute(fromSelection.RouteCollection[i]);
            }
            for (var i = 0; i <= fromSelection.BlockCollection.Count - 1; i++)
            {
                AddBlock(fromSelection.BlockCollection[i]);
            }
            for (var i = 0; i <= fromSelection.TreeCollection.Count - 1; i++)
            {
                AddTree(fromSelection.TreeCollection[i]);
            }
            for (var i = 0; i <= fromSelection.CityItemCollection.Count - 1; i++)
            {
                AddCityItem(fromSelection.CityItemCollection[i]);
            }
            for (var i = 0; i <= fromSelection.GeneralObjects.Count - 1; i++)
            {
                AddGeneralObject(fromSelection.GeneralObjects[i]);
            }
            for (var i = 0; i <= fromSelection.GraphicsObjectCollection.Count - 1; i++)
            {
                AddGraphicsObject(fromSelection.GraphicsObjectCollection[i]);
            }


        }

        /// <summary>
        /// Like the overload above, but selects the items mainData holds under the same IDs and
        /// skips any ID that no longer resolves, dropping items deleted since fromSelection was taken.
        /// </summary>
        public void SetFromSelection(SelectionData fromSelection, MainDataStructure mainData)
        {
            // ClearAll here also clears the subdivision selection, which this overload does not
            // restore.
            ClearAll();

            for (var i = 0; i <= fromSelection.NodeCollection.Count - 1; i++)
            {
                // The instance added is the one mainData holds under that ID, so a selection
                // taken before an undo restore points at the restored objects.
                if (mainData.Nodes.GetNodeFromID(fromSelection.NodeCollection[i].ID) != null)
                {
                    AddNode(mainData.Nodes.GetNodeFromID(fromSelection.NodeCollection[i].ID));
                }
            }
            for (var i = 0; i <= fromSelection.RouteCollection.Count - 1; i++)
            {
                // Same pattern for every kind below: look the ID up in mainData, skip it if the
                // lookup returns null, and otherwise add the instance mainData returns.
                if (mainData.Routes.GetRouteFromID(fromSelection.RouteCollection[i].ID) != null)
                {
                    AddRoute(mainData.Routes.GetRouteFromID(fromSelection.RouteCollection[i].ID));
                }
            }
            for (var i = 0; i <= fromSelection.BlockCollection.Count - 1; i++)
            {
                if (mainData.Blocks.GetBlockFromID(fromSelection.BlockCollection[i].ID) != null)
                {
                    AddBlock(mainData.Blocks.GetBlockFromID(fromSelection.BlockCollection[i].ID));
                }
            }
            for (var i = 0; i <= fromSelection.TreeCollection.Count - 1; i++)
            {
                if (mainData.Trees.GetTreeFromID(fromSelection.TreeCollection[i].ID) != null)
                {
                    AddTree(mainData.Trees.GetTreeFromID(fromSelection.TreeCollection[i].ID));
                }
            }
            for (var i = 0; i <= fromSelection.CityItemCollection.Count - 1; i++)
            {
                if (mainData.CityItems.GetCityItemDataFromID(fromSelection.CityItemCollection[i].ID) != null)
                {
                    AddCityItem(mainData.CityItems.GetCityItemDataFromID(fromSelection.CityItemCollection[i].ID));
                }
            }
            for (var i = 0; i <= fromSelection.GeneralObjects.Count - 1; i++)
            {
                if (mainData.GeneralObjects.GetGeneralObjectDataFromID(fromSelection.GeneralObjects[i].ID) != null)
                {
                    AddGeneralObject(mainData.GeneralObjects.GetGeneralObjectDataFromID(fromSelection.GeneralObjects[i].ID));
                }
            }
            for (var i = 0; i <= fromSelection.GraphicsObjectCollection.Count - 1; i++)
            {
                if (mainData.GraphicsObjects.GetGraphicsObjectFromID(fromSelection.GraphicsObjectCollection[i].ID) != null)
                {
                    AddGraphicsObject(mainData.GraphicsObjects.GetGraphicsObjectFromID(fromSelection.GraphicsObjectCollection[i].ID));
                }
            }

        }
        /// <summary>
        /// Toggles the node by ID. If a node with the same ID is present, it is removed and the
        /// method returns without adding. Otherwise aNode is appended. Calling it twice with the
        /// same node leaves the selection unchanged.
        /// </summary>
        public void AddNode(NodeData aNode)
        {
            // Linear scan, so adding is O(n) in the number of selected nodes.
            for (var i = 0; i <= NodeCollection.Count - 1; i++)
            {
                if (NodeCollection[i].ID == aNode.ID)
                {
                    NodeCollection.RemoveAt(i);
                    return;
                }
            }
            ((List<NodeData>)NodeCollection).Add(aNode);
        }
        /// <summary>
        /// Same toggle-by-ID rule as AddNode, applied to routes.
        /// </summary>
        public void AddRoute(RouteData aRoute)
        {
            for (var i = 0; i <= RouteCollection.Count - 1; i++)
            {
                if (RouteCollection[i].ID == aRoute.ID)
                {
                    RouteCollection.RemoveAt(i);
                    return;
                }
            }
            RouteCollection.Add(aRoute);
        }
        /// <summary>
        /// Same toggle-by-ID rule, applied to blocks.
        /// </summary>
        public void AddBlock(BlockData aBlock)
        {
            for (var i = 0; i <= this.BlockCollection.Count - 1; i++)
            {
                if (BlockCollection[i].ID == aBlock.ID)
                {
                    BlockCollection.RemoveAt(i);
                    return;
                }
            }
            BlockCollection.Add(aBlock);
        }

        /// <summary>
        /// Same toggle-by-ID rule, applied to trees.
        /// </summary>
        public void AddTree(TreeData aTreeData)
        {
            for (var i = 0; i <= TreeCollection.Count - 1; i++)
            {
                if (TreeCollection[i].ID == aTreeData.ID)
                {
                    TreeCollection.RemoveAt(i);
                    return;
                }
            }
            TreeCollection.Add(aTreeData);
        }

        /// <summary>
        /// Same toggle-by-ID rule, applied to city items.
        /// </summary>
        public void AddCityItem(CityItemData aCityItem)
        {
            for (var i = 0; i <= CityItemCollection.Count - 1; i++)
            {
                if (CityItemCollection[i].ID == aCityItem.ID)
                {
                    CityItemCollection.RemoveAt(i);
                    return;
                }
            }
            CityItemCollection.Add(aCityItem);
        }
        /// <summary>
        /// Same toggle-by-ID rule, applied to general objects.
        /// </summary>
        public void AddGeneralObject(GeneralObjectData aGeneralObject)
        {
            for (var i = 0; i <= GeneralObjects.Count - 1; i++)
            {
                if (GeneralObjects[i].ID == aGeneralObject.ID)
                {
                    GeneralObjects.RemoveAt(i);
                    return;
                }
            }
            GeneralObjects.Add(aGeneralObject);
        }

        /// <summary>
        /// Same toggle-by-ID rule, applied to graphics objects.
        /// </summary>
        public void AddGraphicsObject(GraphicsObjectData aGraphicsObject)
        {
            for (var i = 0; i <= GraphicsObjectCollection.Count - 1; i++)
            {
                if (GraphicsObjectCollection[i].ID == aGraphicsObject.ID)
                {
                    GraphicsObjectCollection.RemoveAt(i);
                    return;
                }
            }
            GraphicsObjectCollection.Add(aGraphicsObject);
        }

        /// <summary>
        /// Removes every selected subdivision node whose ID ParentFloor.SubdivNodesAll no longer
        /// resolves, then toggles aSubdivNode by ID. After pruning, the list holds only nodes known
        /// to that floor. Nodes from other floors are therefore dropped whenever a node of this
        /// floor is added.
        /// </summary>
        public void AddSubdivNode(SubdivNode aSubdivNode, FloorData ParentFloor)
        {
            bool levelsToGo;
            // After each removal the scan restarts from index 0, because RemoveAt shifts later
            // entries down. The loop ends on the first pass that finds nothing to remove. Example:
            // with IDs 5, 7, 9 and only 7 known to the floor, pass one removes 5, pass two removes
            // 9, and pass three removes nothing and stops.
            do
            {
                levelsToGo = false;
                for (var i = 0; i <= SubdivNodes.Count - 1; i++)
                {
                    if (ParentFloor.SubdivNodesAll.GetNodeFromID(SubdivNodes[i].ID) == null)
                    {
                        levelsToGo = true;
                        SubdivNodes.RemoveAt(i);
                        break;
                    }
                }
            }
            while ((levelsToGo == true));
            // The toggle runs only after pruning, so a node that was just pruned is treated as
            // absent and gets added back.
            for (var i = 0; i <= SubdivNodes.Count - 1; i++)
            {
                if (SubdivNodes[i].ID == aSubdivNode.ID)
                {
                    SubdivNodes.RemoveAt(i);
                    return;
                }
            }
            // Uses the collection's own AddNode rather than a plain list Add.
            SubdivNodes.AddNode(aSubdivNode);
        }


        /// <summary>
        /// Same prune-then-toggle procedure as AddSubdivNode, checked against
        /// ParentFloor.SubdivRoutesAll.
        /// </summary>
        public void AddSubdivRoute(SubdivRoute aSubdivRoute, FloorData ParentFloor)
        {
            bool levelsToGo;
            do
            {
                levelsToGo = false;
                for (var i = 0; i <= SubdivRoutes.Count - 1; i++)
                {
                    if (ParentFloor.SubdivRoutesAll.GetRouteFromID(SubdivRoutes[i].ID) == null)
                    {
                        levelsToGo = true;
                        SubdivRoutes.RemoveAt(i);
                        break;
                    }
                }
            }
            while ((levelsToGo == true));
            for (var i = 0; i <= SubdivRoutes.Count - 1; i++)
            {
                if (SubdivRoutes[i].ID == aSubdivRoute.ID)
                {
                    SubdivRoutes.RemoveAt(i);
                    return;
                }
            }
            // The collection's AddRoute appends the route once pruning and the toggle check have
            // found no match.
            SubdivRoutes.AddRoute(aSubdivRoute);
        }

        /// <summary>
        /// Matches by ID only and returns false for an empty selection. The other Contains methods
        /// follow the same pattern.
        /// </summary>
        public bool ContainsNode(long NodeID)
        {
            for (var i = 0; i <= this.NodeCollection.Count - 1; i++)
            {
                if (NodeCollection[i].ID == NodeID)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsRoute(long RouteID)
        {
            for (var i = 0; i <= this.RouteCollection.Count - 1; i++)
            {
                if (RouteCollection[i].ID == RouteID)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsBlock(long BlockID)
        {
            for (var i = 0; i <= this.BlockCollection.Count - 1; i++)
            {
                if (BlockCollection[i].ID == BlockID)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsTree(long TreeID)
        {
            for (var i = 0; i <= this.TreeCollection.Count - 1; i++)
            {
                if (TreeCollection[i].ID == TreeID)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsCityItem(long CityItemID)
        {
            for (var i = 0; i <= this.CityItemCollection.Count - 1; i++)
            {
                if (CityItemCollection[i].ID == CityItemID)
                {
                    return true;
                }
            }
            return false;
        }
        public bool ContainsGeneralObject(long GeneralObjectID)
        {
            for (var i = 0; i <= GeneralObjects.Count - 1; i++)
            {
                if (GeneralObjects[i].ID == GeneralObjectID)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsGraphicsObject(long GraphicsObjectID)
        {
            for (var i = 0; i <= this.GraphicsObjectCollection.Count - 1; i++)
            {
                if (GraphicsObjectCollection[i].ID == GraphicsObjectID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// returns the description of the selected object and the ID.
        /// If the selected object is a BlockCollection object, then the BlockID parameter is also set.
        /// </summary>        
        public string GetSelectedObjectDescription(out long BlockID, out long ID, out int FloorIndex)
        {
            // Defaults returned when nothing qualifies: both IDs -1 and FloorIndex int.MaxValue.
            // FloorIndex is changed only for Building and PerimeterMixedUse blocks.
            BlockID = ID = -1;
            FloorIndex = int.MaxValue;
            // Each kind is tested on its own count, in a fixed order: Node, Route, Tree, CityItem,
            // GeneralObject, GraphicsObject, then Block. The first kind with exactly one item
            // wins, whatever else is selected. With one node and one route the result is "Node".
            // With two nodes and one route it is "Route".
            if (NodeCollection.Count == 1)
            {
                ID = NodeCollection[0].ID;
                return "Node";
            }
            if (RouteCollection.Count == 1)
            {
                ID = RouteCollection[0].ID;
                return "Route";
            }

            if (TreeCollection.Count == 1)
            {
                ID = TreeCollection[0].ID;
                return "Tree";
            }

            if (CityItemCollection.Count == 1)
            {
                ID = CityItemCollection[0].ID;
                return "CityItem";
            }
            if (GeneralObjects.Count == 1)
            {
                ID = GeneralObjects[0].ID;
                return "GeneralObject";
            }
            if (GraphicsObjectCollection.Count == 1)
            {
                ID = GraphicsObjectCollection[0].ID;
                return "GraphicsObject";
            }

            // For a single block, BlockID and ID both start as the block's ID. Ordinary blocks
            // return "Block" with FloorIndex still int.MaxValue.
            if (BlockCollection.Count == 1)
            {
                BlockID = ID = BlockCollection[0].ID;
                // Building and PerimeterMixedUse blocks report a floor, taken from the block's
                // SelectedFloorIndex.
                if (BlockCollection[0].Type == BlockData.BlockTypes.Building ||
                    BlockCollection[0].Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    FloorIndex = BlockCollection[0].SelectedFloorIndex;
                    // Only Building blocks can report a subdivision, and only when
                    // SelectedSubdivID resolves within the selected floor's Subdivs. In that case
                    // ID becomes the subdivision ID while BlockID stays the block ID.
                    if (BlockCollection[0].Type == BlockData.BlockTypes.Building && 
                        BlockCollection[0].GetIndexedFloorData(FloorIndex).Subdivs.GetSubdivFromID(BlockCollection[0].SelectedSubdivID) != null)
                    {
                        ID = BlockCollection[0].SelectedSubdivID;
                        return "Subdivision";
                    }
                    else
                    {                
                        // A floor selection returns ID -1 and leaves BlockID and FloorIndex to
                        // identify the floor.
                        ID = -1;
                        return "Floor";
                    }
                }
                else
                {
                    return "Block";
                }
            }
            // Empty string when no kind has exactly one item, which includes an empty selection
            // and multi-item selections of one kind.
            return "";
        }
        /// <summary>
        /// Averages positions of the selected items, with nodes taking priority. Routes and blocks
        /// never contribute. An empty selection yields the origin (0,0,0).
        /// </summary>
        public Vector3 GetMidpoint(bool snapToNode)
        {
            Vector3 thisMid = new Vector3(0f, 0f, 0f);
            // When any node is selected, only nodes are averaged and trees, city items and other
            // objects are ignored. Example: nodes at (0,0,0) and (10,4,2) give (5,2,1).
            if (NodeCollection.Count > 0)
            {
                for (var i = 0; i < NodeCollection.Count; i++)
                {
                    thisMid += NodeCollection[i].Position;
                }
                thisMid = Vector3.Multiply(thisMid, (float)(1.0 / NodeCollection.Count));
            }
            else
            {
                // Without nodes, trees, city items, general objects and graphics objects are
                // pooled into one sum and divided by their combined count.
                for (var i = 0; i < TreeCollection.Count; i++)
                {
                    thisMid += TreeCollection[i].Position;
                }
                for (var i = 0; i < CityItemCollection.Count; i++)
                {
                    thisMid += CityItemCollection[i].Position;
                }
                for (var i = 0; i < GeneralObjects.Count; i++)
                {
                    thisMid += GeneralObjects[i].Position;
                }
                for (var i = 0; i < GraphicsObjectCollection.Count; i++)
                {
                    thisMid += GraphicsObjectCollection[i].Position;
                }
                // The guard avoids dividing by zero when none of these four kinds is selected, for
                // example when only routes or blocks are.
                if (TreeCollection.Count + CityItemCollection.Count + GraphicsObjectCollection.Count + GeneralObjects.Count > 0)
                {
                    thisMid = Vector3.Multiply(thisMid, (float)(1.0 / (TreeCollection.Count + CityItemCollection.Count + GraphicsObjectCollection.Count + GeneralObjects.Count)));
                }
            }
            // Snapping can only change the result when nodes are selected, since the loop runs
            // over NodeCollection. In that case the node average is replaced by the nearest
            // selected node.
            if (snapToNode)
            {
                var closestNodeInd = -1;
                var closestDistSqd = float.MaxValue;
                for (var i = 0; i <= this.NodeCollection.Count - 1; i++)
                {
                    // Distance is measured with Distances.LengthSquared2D on the difference
                    // vector, and the squared value is enough for comparing which node is closest.
                    // Example: nodes at (0,0,0), (4,0,0) and (10,0,0) average to about (4.67,0,0),
                    // and the node at (4,0,0) is chosen.
                    var distSqd = Distances.LengthSquared2D(Vector3.Subtract(NodeCollection[i].Position, thisMid));
                    if (distSqd < closestDistSqd)
                    {
                        closestNodeInd = i;
                        closestDistSqd = distSqd;
                    }
                }
                // closestNodeInd stays -1 only when no node is selected, which leaves the average
                // unchanged.
                if (closestNodeInd >= 0)
                {
                    thisMid = NodeCollection[closestNodeInd].Position;
                }
            }
            return thisMid;
        }
        /// <summary>
        /// Tests every object of each enabled kind in mainData against the pyramid given by Apex
        /// and v1 to v4, and adds each object that passes. It does not clear first, and the Add
        /// methods toggle, so an already selected object that passes is deselected.
        /// isFullyContained picks between whole-footprint tests at base and top height, and
        /// partial-overlap tests.
        /// </summary>
        public void SetSelectionFromPyramid(MainDataStructure mainData, Vector3 Apex, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, bool isFullyContained, bool isSelectNodes, bool isSelectRoutes, bool isSelectBlocks, bool isSelectTrees, bool isSelectCityItems, bool isSelectGraphics, bool isSelectGeneralObjects)
        {
            Vector3[] polyPoints;
            float halfWidth;
            // Full-containment branch. Most kinds build a base polygon, require it to be inside,
            // then raise the same polygon to the object's top height and require that to be inside
            // too. Nodes use an interval test and routes use a single polygon.
            if (isFullyContained)
            {
                if (isSelectTrees)
                {
                    polyPoints = new Vector3[4];
                    for (var i = 0; i <= mainData.Trees.Count - 1; i++)
                    {
                        // The tree footprint is a square centred on Position, with half side 0.25
                        // times the larger of Width and TrunkWidth. Example: Width 4 and
                        // TrunkWidth 1 give halfWidth 1, a 2 by 2 square.
                        halfWidth = 0.25f * Math.Max(mainData.Trees[i].Width, mainData.Trees[i].TrunkWidth);
                        polyPoints[0] = new Vector3(mainData.Trees[i].Position.X - halfWidth, mainData.Trees[i].Position.Y - halfWidth, mainData.Trees[i].Position.Z );
                        polyPoints[1] = new Vector3(mainData.Trees[i].Position.X - halfWidth, mainData.Trees[i].Position.Y + halfWidth, mainData.Trees[i].Position.Z );
                        polyPoints[2] = new Vector3(mainData.Trees[i].Position.X + halfWidth, mainData.Trees[i].Position.Y + halfWidth, mainData.Trees[i].Position.Z );
                        polyPoints[3] = new Vector3(mainData.Trees[i].Position.X + halfWidth, mainData.Trees[i].Position.Y - halfWidth, mainData.Trees[i].Position.Z );
                        if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                        {
                            for (var j = 0; j <= 3; j++)
                            {
                                // Reuses the same four corners, raised by Height, so the top test
                                // covers the same footprint as the base test.
                                polyPoints[j].Z = mainData.Trees[i].Position.Z + mainData.Trees[i].Height;
                            }
                            // Both the base and top squares must be inside. Passing only the base
                            // test is not enough.
                            if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                            {
                                AddTree(mainData.Trees[i]);
                            }
                        }
                    }
                }
                if (isSelectGraphics)
                {
                    for (var i = 0; i <= mainData.GraphicsObjects.Count - 1; i++)
                    {
                        // The bounding polygon's Z values are overwritten with the object's base
                        // height, and then with base plus Thickness, before each test.
                        polyPoints = mainData.GraphicsObjects[i].GetBoundingPolygon();
                        for (var j = 0; j <= polyPoints.Length - 1; j++)
                        {
                            polyPoints[j].Z = mainData.GraphicsObjects[i].Position.Z;
                        }
                        if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                        {
                            for (var j = 0; j <= polyPoints.Length - 1; j++)
                            {
                                polyPoints[j].Z = mainData.GraphicsObjects[i].Position.Z + (float)mainData.GraphicsObjects[i].Thickness;
                            }
                            if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                            {
                                AddGraphicsObject(mainData.GraphicsObjects[i]);
                            }
                        }
                    }
                }
                if (isSelectCityItems)
                {
                    polyPoints = new Vector3[4];
                    for (var i = 0; i <= mainData.CityItems.Count - 1; i++)
                    {
                        // Predefined-shape city items, and items whose GetMesh returns null, use a
                        // square of half side 0.25 times the larger of Width and Length, tested at
                        // base and at Position.Z plus Height.
                        if (mainData.CityItems[i].isPredefinedShape || mainData.CityItems[i].GetMesh(mainData) == null)
                        {
                            halfWidth = 0.25f * Math.Max(mainData.CityItems[i].Width, mainData.CityItems[i].Length);
                            polyPoints[0] = new Vector3(mainData.CityItems[i].Position.X - halfWidth, mainData.CityItems[i].Position.Y - halfWidth, mainData.CityItems[i].Position.Z);
                            polyPoints[1] = new Vector3(mainData.CityItems[i].Position.X - halfWidth, mainData.CityItems[i].Position.Y + halfWidth, mainData.CityItems[i].Position.Z);
                            polyPoints[2] = new Vector3(mainData.CityItems[i].Position.X + halfWidth, mainData.CityItems[i].Position.Y + halfWidth, mainData.CityItems[i].Position.Z);
                            polyPoints[3] = new Vector3(mainData.CityItems[i].Position.X + halfWidth, mainData.CityItems[i].Position.Y - halfWidth, mainData.CityItems[i].Position.Z);
                            if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                            {
                                for (var j = 0; j <= 3; j++)
                                {
                                    polyPoints[j].Z = mainData.CityItems[i].Position.Z + mainData.CityItems[i].Height;
                                }
                                if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                                {
                                    AddCityItem(mainData.CityItems[i]);
                                }
                            }
                        }
                        else
                        {
                            var meshData = mainData.CityItems[i].GetMesh(mainData);
                            if (meshData != null)
                            {
                                // Mesh centre relative to the mesh's base point. When Scale is
                                // positive, the offset, radius and height are all divided by it. A
                                // Scale of zero or less leaves them unchanged.
                                var pos = Vector3.Subtract(meshData.MeshCentrePoint, meshData.BasePoint);
                                var width = meshData.MeshRadius;
                                var height = meshData.MeshHeight;
                                if (meshData.Scale > 0f)
                                {
                                    pos.X /= meshData.Scale;
                                    pos.Y /= meshData.Scale;
                                    pos.Z /= meshData.Scale;
                                    width /= meshData.Scale;
                                    height /= meshData.Scale;
                                }
                                // The offset is rotated in XY by the item's Orientation and moved
                                // to its Position, giving the mesh centre in scene coordinates.
                                pos = Vectors.RotateVectorXY(pos, mainData.CityItems[i].Orientation, true);
                                pos += mainData.CityItems[i].Position;
                                // In this branch the square's half side is half of MeshRadius. The
                                // partial-overlap branch below uses the full MeshRadius.
                                halfWidth = 0.5f * width;
                                polyPoints[0] = new Vector3(pos.X - halfWidth, pos.Y - halfWidth, pos.Z);
                                polyPoints[1] = new Vector3(pos.X - halfWidth, pos.Y + halfWidth, pos.Z);
                                polyPoints[2] = new Vector3(pos.X + halfWidth, pos.Y + halfWidth, pos.Z);
                                polyPoints[3] = new Vector3(pos.X + halfWidth, pos.Y - halfWidth, pos.Z);
                                if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                                {
                                    for (var j = 0; j <= 3; j++)
                                    {
                                        polyPoints[j].Z = pos.Z + height;
                                    }
                                    if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                                    {
                                        AddCityItem(mainData.CityItems[i]);
                                    }
                                }
                            }
                        }
                    }
                }
                if (isSelectGeneralObjects)
                {
                    polyPoints = new Vector3[4];
                    for (var i = 0; i <= mainData.GeneralObjects.Count - 1; i++)
                    {
                        // General objects are tested only through their mesh. Objects whose
                        // GetMesh returns null are never selected here.
                        var meshData = mainData.GeneralObjects[i].GetMesh(mainData);
                        if (meshData != null)
                        {
                            var pos = Vector3.Subtract(meshData.MeshCentrePoint, meshData.BasePoint);
                            var width = meshData.MeshRadius;
                            var height = meshData.MeshHeight;
                            if (meshData.Scale > 0f)
                            {
                                pos.X /= meshData.Scale;
                                pos.Y /= meshData.Scale;
                                pos.Z /= meshData.Scale;
                                width /= meshData.Scale;
                                height /= meshData.Scale;
                            }
                            pos = Vectors.RotateVectorXY(pos, mainData.GeneralObjects[i].Orientation, true);
                            pos += mainData.GeneralObjects[i].Position;
                            halfWidth = 0.5f * width;
                            polyPoints[0] = new Vector3(pos.X - halfWidth, pos.Y - halfWidth, pos.Z);
                            polyPoints[1] = new Vector3(pos.X - halfWidth, pos.Y + halfWidth, pos.Z);
                            polyPoints[2] = new Vector3(pos.X + halfWidth, pos.Y + halfWidth, pos.Z);
                            polyPoints[3] = new Vector3(pos.X + halfWidth, pos.Y - halfWidth, pos.Z);
                            if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                            {
                                for (var j = 0; j <= 3; j++)
                                {
                                    polyPoints[j].Z = pos.Z + height;
                                }
                                if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                                {
                                    AddGeneralObject(mainData.GeneralObjects[i]);
                                }
                            }
                        }
                    }
                }
                if (isSelectNodes)
                {
                    for (var i = 0; i <= mainData.Nodes.Count - 1; i++)
                    {
                        // A node is represented by a vertical segment from its Position up 11
                        // units (5+5+1). The whole segment must lie inside the pyramid.
                        if (Intersections.IntervalInsideViewPyramid(mainData.Nodes[i].Position,new Vector3(mainData.Nodes[i].Position.X, mainData.Nodes[i].Position.Y, mainData.Nodes[i].Position.Z + 5f + 5f + 1f), Apex, v1, v2, v3, v4))
                        {
                            AddNode(mainData.Nodes[i]);
                        }
                    }
                }

                if (isSelectRoutes)
                {
                    polyPoints = new Vector3[4];
                    for (var i = 0; i <= mainData.Routes.Count - 1; i++)
                    {
                        // The route quad runs from fromPosition to toPosition, offset by half of
                        // Width each way along TransverseUnitVector. Example: Width 6 puts the
                        // corners 3 units either side of each end. Only this single quad is
                        // tested, with no height.
                        polyPoints[0] = Vector3.Add(mainData.Routes[i].fromPosition, Vector3.Multiply(mainData.Routes[i].TransverseUnitVector, -0.5f * mainData.Routes[i].Width));
                        polyPoints[1] = Vector3.Add(mainData.Routes[i].fromPosition, Vector3.Multiply(mainData.Routes[i].TransverseUnitVector, 0.5f * mainData.Routes[i].Width));
                        polyPoints[2] = Vector3.Add(mainData.Routes[i].toPosition, Vector3.Multiply(mainData.Routes[i].TransverseUnitVector, 0.5f * mainData.Routes[i].Width));
                        polyPoints[3] = Vector3.Add(mainData.Routes[i].toPosition, Vector3.Multiply(mainData.Routes[i].TransverseUnitVector, -0.5f * mainData.Routes[i].Width));
                        if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                        {
                            AddRoute(mainData.Routes[i]);
                        }
                    }
                }

                if (isSelectBlocks)
                {
                    for (var i = 0; i <= mainData.Blocks.Count - 1; i++)
                    {
                        // Blocks without a RoofPolygon are skipped in both branches.
                        if (mainData.Blocks[i].RoofPolygon != null)
                        {
                            // projection onto the base
                            polyPoints = (Vector3[])mainData.Blocks[i].RoofPolygon.Clone();
                            // The clone lets the Z values be flattened to 0 without changing the
                            // block's own RoofPolygon. Vector3 is a struct, so the cloned array
                            // holds separate values.
                            for (var j = 0; j <= polyPoints.Length - 1; j++)
                            {
                                polyPoints[j].Z = 0f;
                            }
                            if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                            {
                                // The roof heights are copied back from RoofPolygon, so the second
                                // test checks the roof outline at its real height after the ground
                                // projection has passed.
                                for (var j = 0; j <= polyPoints.Length - 1; j++)
                                {
                                    polyPoints[j].Z = mainData.Blocks[i].RoofPolygon[j].Z;
                                }
                                // top roof polygon
                                if (Intersections.PolygonInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                                {
                                    AddBlock(mainData.Blocks[i]);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Partial-overlap branch. Most kinds pass a footprint polygon and a bottom-to-top
                // Z range to is3DPolygonPartiallyInsideSelection. Nodes and routes use their own
                // partial tests.
                if (isSelectTrees)
                {
                    polyPoints = new Vector3[4];
                    for (var i = 0; i <= mainData.Trees.Count - 1; i++)
                    {
                        // NOTE : TreeDataWidth and TRUNKWIDTH may be different - must be a cylindrical bounding box to contain trunk and crown.
                        halfWidth = 0.25f * Math.Max(mainData.Trees[i].Width, mainData.Trees[i].TrunkWidth);
                        polyPoints[0] = new Vector3(mainData.Trees[i].Position.X - halfWidth, mainData.Trees[i].Position.Y - halfWidth, mainData.Trees[i].Position.Z);
                        polyPoints[1] = new Vector3(mainData.Trees[i].Position.X - halfWidth, mainData.Trees[i].Position.Y + halfWidth, mainData.Trees[i].Position.Z);
                        polyPoints[2] = new Vector3(mainData.Trees[i].Position.X + halfWidth, mainData.Trees[i].Position.Y + halfWidth, mainData.Trees[i].Position.Z);
                        polyPoints[3] = new Vector3(mainData.Trees[i].Position.X + halfWidth, mainData.Trees[i].Position.Y - halfWidth, mainData.Trees[i].Position.Z);
                        // The tree's Z range runs from Position.Z to Position.Z plus Height over
                        // the same quarter-width square used in the full branch.
                        if (Intersections.is3DPolygonPartiallyInsideSelection(polyPoints, mainData.Trees[i].Position.Z, mainData.Trees[i].Position.Z + mainData.Trees[i].Height, Apex, v1, v2, v3, v4))
                        {
                            AddTree(mainData.Trees[i]);
                        }
                    }
                }
                if (isSelectGraphics)
                {
                    for (var i = 0; i <= mainData.GraphicsObjects.Count - 1; i++)
                    {
                        polyPoints = mainData.GraphicsObjects[i].GetBoundingPolygon();
                        for (var j = 0; j <= polyPoints.Length - 1; j++)
                        {
                            polyPoints[j].Z = mainData.GraphicsObjects[i].Position.Z;
                        }
                        // The graphics footprint is flattened to the object's base, and the Z
                        // range extends upward by Thickness.
                        if (Intersections.is3DPolygonPartiallyInsideSelection(polyPoints, mainData.GraphicsObjects[i].Position.Z, mainData.GraphicsObjects[i].Position.Z + (float)mainData.GraphicsObjects[i].Thickness, Apex, v1, v2, v3, v4))
                        {
                            AddGraphicsObject(mainData.GraphicsObjects[i]);
                        }
                    }
                }
                if (isSelectCityItems)
                {
                    polyPoints = new Vector3[4];
                    for (var i = 0; i <= mainData.CityItems.Count - 1; i++)
                    {
                        // Unlike the full branch, a non-predefined city item whose mesh is null
                        // falls through to the mesh path and is never selected.
                        if (mainData.CityItems[i].isPredefinedShape)
                        {
                            halfWidth = 0.25f * Math.Max(mainData.CityItems[i].Width, mainData.CityItems[i].Length);
                            polyPoints[0] = new Vector3(mainData.CityItems[i].Position.X - halfWidth, mainData.CityItems[i].Position.Y - halfWidth, mainData.CityItems[i].Position.Z);
                            polyPoints[1] = new Vector3(mainData.CityItems[i].Position.X - halfWidth, mainData.CityItems[i].Position.Y + halfWidth, mainData.CityItems[i].Position.Z);
                            polyPoints[2] = new Vector3(mainData.CityItems[i].Position.X + halfWidth, mainData.CityItems[i].Position.Y + halfWidth, mainData.CityItems[i].Position.Z);
                            polyPoints[3] = new Vector3(mainData.CityItems[i].Position.X + halfWidth, mainData.CityItems[i].Position.Y - halfWidth, mainData.CityItems[i].Position.Z);
                            if (Intersections.is3DPolygonPartiallyInsideSelection(polyPoints, mainData.CityItems[i].Position.Z, mainData.CityItems[i].Position.Z + mainData.CityItems[i].Height, Apex, v1, v2, v3, v4))
                            {
                                AddCityItem(mainData.CityItems[i]);
                            }
                        }
                        else
                        {
                            var meshData = mainData.CityItems[i].GetMesh(mainData);
                            if (meshData != null)
                            {
                                var pos = Vector3.Subtract(meshData.MeshCentrePoint, meshData.BasePoint);
                                var width = meshData.MeshRadius;
                                var height = meshData.MeshHeight;
                                if (meshData.Scale > 0f)
                                {
                                    pos.X /= meshData.Scale;
                                    pos.Y /= meshData.Scale;
                                    pos.Z /= meshData.Scale;
                                    width /= meshData.Scale;
                                    height /= meshData.Scale;
                                }
                                pos = Vectors.RotateVectorXY(pos, mainData.CityItems[i].Orientation, true);
                                pos += mainData.CityItems[i].Position;
                                // Here the square's half side is the full MeshRadius, so the
                                // square is twice as wide as in the full-containment branch.
                                // Example: MeshRadius 2 gives a 4 by 4 square here and a 2 by 2
                                // square there.
                                halfWidth = width;
                                polyPoints[0] = new Vector3(pos.X - halfWidth, pos.Y - halfWidth, pos.Z );
                                polyPoints[1] = new Vector3 (pos.X - halfWidth, pos.Y + halfWidth, pos.Z);
                                polyPoints[2] = new Vector3 (pos.X + halfWidth, pos.Y + halfWidth, pos.Z);
                                polyPoints[3] = new Vector3(pos.X + halfWidth, pos.Y - halfWidth, pos.Z);
                                if (Intersections.is3DPolygonPartiallyInsideSelection(polyPoints, pos.Z, pos.Z + height, Apex, v1, v2, v3, v4))
                                {
                                    AddCityItem(mainData.CityItems[i]);
                                }
                            }
                        }
                    }
                }
                if (isSelectGeneralObjects)
                {
                    // note - only selects General Objects as Meshes.
                    polyPoints = new Vector3[4];
                    for (var i = 0; i <= mainData.GeneralObjects.Count - 1; i++)
                    {
                        var meshData = mainData.GeneralObjects[i].GetMesh(mainData);
                        if (meshData != null)
                        {
                            var pos = Vector3.Subtract(meshData.MeshCentrePoint, meshData.BasePoint);
                            var width = meshData.MeshRadius;
                            var height = meshData.MeshHeight;
                            if (meshData.Scale > 0f)
                            {
                                pos.X /= meshData.Scale;
                                pos.Y /= meshData.Scale;
                                pos.Z /= meshData.Scale;
                                width /= meshData.Scale;
                                height /= meshData.Scale;
                            }
                            pos = Vectors.RotateVectorXY(pos, mainData.GeneralObjects[i].Orientation, true);
                            pos += mainData.GeneralObjects[i].Position;
                            // Same full-MeshRadius half side as the city item mesh case above.
                            halfWidth = width;
                            polyPoints[0] = new Vector3(pos.X - halfWidth, pos.Y - halfWidth, pos.Z);
                            polyPoints[1] = new Vector3(pos.X - halfWidth, pos.Y + halfWidth, pos.Z);
                            polyPoints[2] = new Vector3(pos.X + halfWidth, pos.Y + halfWidth, pos.Z);
                            polyPoints[3] = new Vector3(pos.X + halfWidth, pos.Y - halfWidth, pos.Z);
                            if (Intersections.is3DPolygonPartiallyInsideSelection(polyPoints, pos.Z, pos.Z + height, Apex, v1, v2, v3, v4))
                            {
                                AddGeneralObject(mainData.GeneralObjects[i]);
                            }
                        }
                    }
                }

                if (isSelectNodes)
                {
                    for (var i = 0; i <= mainData.Nodes.Count - 1; i++)
                    {
                        // Same 11-unit vertical segment as in the full branch, but here the node
                        // is selected if any part of the segment lies inside.
                        if (Intersections.IntervalPartiallyInsidePyramid(mainData.Nodes[i].Position, new Vector3(mainData.Nodes[i].Position.X, mainData.Nodes[i].Position.Y, mainData.Nodes[i].Position.Z + 5f + 5f + 1f), Apex, v1, v2, v3, v4))
                        {
                            AddNode(mainData.Nodes[i]);
                        }
                    }
                }

                if (isSelectRoutes)
                {
                    polyPoints = new Vector3[4];
                    for (var i = 0; i <= mainData.Routes.Count - 1; i++)
                    {
                        polyPoints[0] = Vector3.Add(mainData.Routes[i].fromPosition, Vector3.Multiply(mainData.Routes[i].TransverseUnitVector, -0.5f * mainData.Routes[i].Width));
                        polyPoints[1] = Vector3.Add(mainData.Routes[i].fromPosition, Vector3.Multiply(mainData.Routes[i].TransverseUnitVector, 0.5f * mainData.Routes[i].Width));
                        polyPoints[2] = Vector3.Add(mainData.Routes[i].toPosition, Vector3.Multiply(mainData.Routes[i].TransverseUnitVector, 0.5f * mainData.Routes[i].Width));
                        polyPoints[3] = Vector3.Add(mainData.Routes[i].toPosition, Vector3.Multiply(mainData.Routes[i].TransverseUnitVector, -0.5f * mainData.Routes[i].Width));
                        // Route quads are tested only for XY overlap with the pyramid.
                        if (Intersections.PolygonXYPartiallyInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                        {
                            AddRoute(mainData.Routes[i]);
                        }
                    }
                }

                if (isSelectBlocks)
                {
                    for (var i = 0; i <= mainData.Blocks.Count - 1; i++)
                    {
                        // Open-space blocks without a fixed base take a special path and then skip
                        // the general test through continue. All other blocks go straight to the
                        // height-extruded test below.
                        if (mainData.Blocks[i].RoofPolygon != null)
                        {
                            // first we test to see if the base contains all the intersection polygon
                            if (mainData.Blocks[i].Type == BlockData.BlockTypes.OpenSpace)
                            {
                                // Tries the roof polygon at its own heights first, and then a copy
                                // flattened to Z 0. The block is added on the first success, so it
                                // cannot be toggled twice.
                                if (!mainData.Blocks[i].isFixedBase)
                                {
                                    if (Intersections.PolygonXYPartiallyInsidePyramid(mainData.Blocks[i].RoofPolygon, Apex, v1, v2, v3, v4))
                                    {
                                        AddBlock(mainData.Blocks[i]);
                                    }
                                    else
                                    {
                                        // projection onto the base
                                        polyPoints = (Vector3[]) mainData.Blocks[i].RoofPolygon.Clone();
                                        // Flattened on a clone so the block's RoofPolygon keeps
                                        // its heights.
                                        for (var j = 0; j <= polyPoints.Length - 1; j++)
                                        {
                                            polyPoints[j].Z = 0f;
                                        }
                                        if (Intersections.PolygonXYPartiallyInsidePyramid(polyPoints, Apex, v1, v2, v3, v4))
                                        {
                                            AddBlock(mainData.Blocks[i]);
                                        }
                                    }
                                    // Skips the extruded roof test for this block whether or not
                                    // it was added.
                                    continue;
                                }
                            }
                            // looks for top edges of roof polygon
                            if (Intersections.is3DPolygonPartiallyInsideSelection(mainData.Blocks[i].RoofPolygon, 0f , mainData.Blocks[i].GetIndexedFloorTopHeight(mainData.Blocks[i].NumberOfFloors - 1 ), Apex, v1, v2, v3, v4))
                            {
                                // Reached when the roof polygon, extruded from Z 0 up to the top
                                // height of the last floor (index NumberOfFloors - 1), partly
                                // overlaps the pyramid.
                                AddBlock(mainData.Blocks[i]);
                            }
                        }
                    }
                }

            }
        }
    }
}
