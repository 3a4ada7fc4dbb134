/*
 * Stores the data for each node of a network model: position, junction type, kerb and corner
 * settings, drawing appearance, movements, costs and custom variables. It also holds a list of
 * these nodes with ID lookup, picking, highlighting and XML persistence. Nodes enter the list
 * through Add, AddNode, AddCopy or Load, and each of these raises a static maxNodeID shared by all
 * collections; NewNodeID then counts upward from that value to hand out new IDs. The list keeps a
 * sorted array of IDs that is rebuilt lazily when its count changes or a lookup misses, so
 * GetNodeFromID and GetIndexFromID use binary search. NodeData.Load reads back the attributes and
 * child elements that NodeData.Save writes, and falls back to defaults for optional attributes
 * that are missing or unparsable.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using System.Drawing;
using SharpDX;

using TorraVia.Utils;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Corners;
using TorraVia.DataStructures.Appraisal;
using TorraVia.DataStructures.Custom;

namespace TorraVia.DataStructures.Nodes
{
	/// <summary>
	/// Every constructor creates Movement, both cost collections, CustomVariables and Stats, so
	/// Copy and CopyStats can fill those sub-objects in place without null checks.
	/// </summary>
	public class NodeData
	{		
		/// <summary>
		/// Display names for these values come from NodeTypeToString and go back through
		/// StringToNodeType; the Type field below is a separate free string, not this enum.
		/// </summary>
		public enum NodeTypes : int
		{
			PriorityJunction,
			SignalControlledJunction,
            MiniRoundabout,
            SignalControlledRoundabout
		};
        
		//Data
		public long ID = -1;

		/// <summary>
		/// Load replaces a missing Name attribute with an empty string, so a loaded node never has
		/// a null name.
		/// </summary>
		public string Name;
        /// <summary>
        /// Copy copies OldNodeID, but neither Save nor Load touches it, so it does not survive a
        /// save and reload.
        /// </summary>
        public long OldNodeID = -1;
        /// <summary>
        /// Load resets GroupID and PhaseID to -1 when the attribute is missing or cannot be parsed.
        /// </summary>
        public long GroupID = -1;
        public long PhaseID = -1;
        public string Type;

        public bool isVisible = true;
        /// <summary>
        /// Set and cleared by the collection's UpdateHighlightedNodesWithDrawingRoute overloads; it
        /// is not saved or copied.
        /// </summary>
        public bool isHighlighted;
        public bool isSignalControlled;

        /// <summary>
        /// The X, Y and Z properties write straight into this field; OriginalPosition is copied by
        /// Copy but is not saved.
        /// </summary>
        public SharpDX.Vector3 Position;
        public SharpDX.Vector3 OriginalPosition;


		//Colour and Shading for MicroLAB drawing:
		public System.Drawing.Color AppearanceColour = System.Drawing.Color.Gray;
        /// <summary>
        /// AssignAppearance overwrites this field, the colour, AppearanceRouteID and
        /// AppearanceRouteSectionIndex with the values of the route section it picks for the node.
        /// </summary>
        public string AppearanceShading = "Asphalt";
        public long AppearanceRouteID = -1;
        public int AppearanceRouteSectionIndex = -1;

		/// <summary>
		/// This default matches the fallback Load uses when the attribute is absent or malformed.
		/// </summary>
		public double TransitionDistance = 1.000;

        /// <summary>
        /// The Radiused type and the 4.0 radius are also the fallbacks Load uses for the two radius
        /// attributes.
        /// </summary>
        public CornerData.CornerType KerbType = CornerData.CornerType.Radiused;
        public float KerbRadius = 4.0f;
        public CornerData.CornerType OutsideType = CornerData.CornerType.Radiused;
        public float OutsideRadius = 4.0f;

        /// <summary>
        /// Save writes these as child elements, and Load reads them back by element name.
        /// </summary>
        public MovementData Movement;
        public CostValueItemCollectionData CostsValues;
        public CostValueItemCollectionData DefaultCostsValues;

        public float CycleParkingSpaces = 0.0f;

        /// <summary>
        /// Nothing in this file reads, saves or copies this flag.
        /// </summary>
        public bool l_isNodeSnappedTo = false;

        /// <summary>
        /// These statistics fields and Stats are neither copied nor saved here; each constructor
        /// gives a new Stats object.
        /// </summary>
        public double statShadingValue = 0.0;
        public int statRoutesConverging = 0;
        public StatsData Stats;

        public CustomVariableDataCollection CustomVariables;

        #region "Access Properties"

        /// <summary>
        /// Position is a field of struct type, so assigning Position.X changes the stored vector in
        /// place; this works only because Position is a field and not a property.
        /// </summary>
        public float X
        {
            get { return Position.X; }
            set { Position.X = value; }
        }

        public float Y
        {
            get { return Position.Y; }
            set { Position.Y = value; }
        }

        public float Z
        {
            get { return Position.Z; }
            set { Position.Z = value; }
        }
        #endregion

        /// <summary>
        /// A value outside the four named cases, for example an int cast to the enum, maps to an
        /// empty string.
        /// </summary>
        public static string NodeTypeToString(NodeData.NodeTypes nt)
        {
            string s = "";
            switch (nt)
            {
                case NodeData.NodeTypes.PriorityJunction:
                    s = "Priority Junction";
                    break;
                case NodeData.NodeTypes.SignalControlledJunction:
                    s = "Signal Controlled Junction";
                    break;
                case NodeData.NodeTypes.MiniRoundabout:
                    s = "Mini Roundabout";
                    break;
                case NodeData.NodeTypes.SignalControlledRoundabout:
                    s = "Signal Controlled Roundabout";
                    break;
                default:
                    s = "";
                    break;
            }
            return s;
        }

        /// <summary>
        /// Matching is exact and case-sensitive; null or any unmatched text, including the empty
        /// string that NodeTypeToString gives for unknown values, yields PriorityJunction.
        /// </summary>
        public static NodeData.NodeTypes StringToNodeType(string s)
        {
            NodeData.NodeTypes nt = NodeData.NodeTypes.PriorityJunction;
            switch (s)
            {
                case "Priority Junction":
                    nt = NodeData.NodeTypes.PriorityJunction;
                    break;
                case "Signal Controlled Junction":
                    nt = NodeData.NodeTypes.SignalControlledJunction;
                    break;
                case "Mini Roundabout":
                    nt = NodeData.NodeTypes.MiniRoundabout;
                    break;
                case "Signal Controlled Roundabout":
                    nt = NodeData.NodeTypes.SignalControlledRoundabout;
                    break;
            }
            return nt;
        }


		/// <summary>
		/// Copies identity, name, positions and colour and shading, then passes the remaining
		/// settings to CopyStats; AppearanceRouteID, AppearanceRouteSectionIndex, isHighlighted and
		/// Stats are left unchanged on the target.
		/// </summary>
		public static void Copy(NodeData fromNode, NodeData toNode)
		{
			toNode.ID = fromNode.ID;
			toNode.OldNodeID = fromNode.OldNodeID;
            toNode.Name = fromNode.Name;
			toNode.Position = fromNode.Position;
            toNode.OriginalPosition = fromNode.OriginalPosition;
			toNode.AppearanceColour = fromNode.AppearanceColour;
			toNode.AppearanceShading = fromNode.AppearanceShading;
			NodeData.CopyStats(fromNode, toNode);
		}

		/// <summary>
		/// Copies settings but not ID, name or position; the four sub-objects are copied through
		/// their own Copy methods into the target's existing instances, so the target must already
		/// have them.
		/// </summary>
		public static void CopyStats(NodeData fromNode, NodeData toNode)
		{
            toNode.GroupID = fromNode.GroupID;
            toNode.PhaseID = fromNode.PhaseID;
            toNode.Type = fromNode.Type;
            toNode.isVisible = fromNode.isVisible;
			toNode.isSignalControlled = fromNode.isSignalControlled;
			toNode.TransitionDistance = fromNode.TransitionDistance;
            toNode.KerbType = fromNode.KerbType;
            toNode.KerbRadius = fromNode.KerbRadius;
            toNode.OutsideType = fromNode.OutsideType;
            toNode.OutsideRadius = fromNode.OutsideRadius;
            toNode.CycleParkingSpaces = fromNode.CycleParkingSpaces;
            MovementData.Copy(fromNode.Movement, toNode.Movement);
            CostValueItemCollectionData.Copy(fromNode.CostsValues, toNode.CostsValues);
            CostValueItemCollectionData.Copy(fromNode.DefaultCostsValues, toNode.DefaultCostsValues);
            CustomVariableDataCollection.Copy(fromNode.CustomVariables, toNode.CustomVariables);
		}

        

		//Constructors:
		public NodeData(long aID, Vector3 aPosition, string aName)
		{
			Name = aName;
			ID = aID;
			Position = aPosition;
            Movement = new MovementData();
            CostsValues = new CostValueItemCollectionData();
            DefaultCostsValues = new CostValueItemCollectionData();
            CustomVariables = new CustomVariableDataCollection();
            Stats = new StatsData();
		}

		public NodeData(long aID, Vector3 aPosition)
		{
			ID = aID;
			Position = aPosition;
            Movement = new MovementData();
            CostsValues = new CostValueItemCollectionData();
            DefaultCostsValues = new CostValueItemCollectionData();
            CustomVariables = new CustomVariableDataCollection();
            Stats = new StatsData();
		}

		public NodeData(NodeData fromNode)
		{
            // Only ID and Position are taken from fromNode; every other field keeps its default
            // value.
            Movement = new MovementData();
			ID = fromNode.ID;
			Position = fromNode.Position;
            CostsValues = new CostValueItemCollectionData();
            DefaultCostsValues = new CostValueItemCollectionData();
            CustomVariables = new CustomVariableDataCollection();
            Stats = new StatsData();
		}

		public NodeData(long aID, Vector3 aPosition, NodeData fromNode)
		{
            // Movement, the cost collections and the custom variables are created before Copy
            // because Copy fills them in place; ID and Position from the arguments then override
            // the copied ones.
            Movement = new MovementData();
            CostsValues = new CostValueItemCollectionData();
            DefaultCostsValues = new CostValueItemCollectionData();
            CustomVariables = new CustomVariableDataCollection();
			NodeData.Copy(fromNode, this);
			ID = aID;
			Position = aPosition;
            // Stats is created after Copy and is not taken from fromNode.
            Stats = new StatsData();
            
		}

        public NodeData()
        {
            Movement = new MovementData();
            CostsValues = new CostValueItemCollectionData();
            DefaultCostsValues = new CostValueItemCollectionData();
            CustomVariables = new CustomVariableDataCollection();
            Stats = new StatsData();
        }

		/// <summary>
		/// Converts NorthAzimuth from degrees to radians to rotate a unit X vector, then sets Z to
		/// 1 and scales by 100, so the view point ends up 100 units above the node and 100 rotated
		/// horizontal units away from it.
		/// </summary>
		public Vector3 GetDefaultViewPoint(float NorthAzimuth)
		{
			Vector3 TargetPoint = Position;
			Vector3 Offset = Vectors.RotateVectorXY(new Vector3(1.0f, 0, 0), (float)(NorthAzimuth * Math.PI / 180.0), false);
			Offset.Z = 1.0f;
			return Vector3.Add(TargetPoint, Vector3.Multiply(Offset, 100.0f));

		}

		
		//File IO:
		public void Save(XmlTextWriter writer)
		{
			// "NodeData" is the element name that NodeCollectionData.Load looks for; nodes saved
			// under any other title are not picked up by that loader.
			Save(writer, "NodeData");
		}

		/// <summary>
		/// Every attribute name written here is read back by Load under the same name, so renaming
		/// one on either side breaks round-tripping.
		/// </summary>
		public void Save(XmlTextWriter writer, string NodeTitle)
		{
			writer.WriteStartElement(NodeTitle);

			//Attributes
			writer.WriteAttributeString("Name", Name);
			writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("GroupID", GroupID.ToString());
            writer.WriteAttributeString("PhaseID", PhaseID.ToString());
			writer.WriteAttributeString("Type", Type);
			writer.WriteAttributeString("isVisible", isVisible.ToString());
			writer.WriteAttributeString("isSignalControlled", isSignalControlled.ToString());
			
			//Elements 
			// Location
			XML.SaveXML("Position", Position, writer);

			// Transition Distance:
			writer.WriteAttributeString("TransitionDistance", TransitionDistance.ToString());

			// Corner
            writer.WriteAttributeString("KerbType", CornerData.CornerTypeToString(KerbType));
			writer.WriteAttributeString("KerbRadius", KerbRadius.ToString());
            writer.WriteAttributeString("OutsideType", CornerData.CornerTypeToString(OutsideType));
            writer.WriteAttributeString("OutsideRadius", OutsideRadius.ToString());
            writer.WriteAttributeString("CycleParkingSpaces", CycleParkingSpaces.ToString());
			
			// Movements
			Movement.Save(writer);

			// CostValues
			CostsValues.Save(writer);
            // A distinct element name lets Load tell this collection apart from CostsValues, which
            // Load finds under the element name CostValueItemCollectionData.
            DefaultCostsValues.Save(writer, "DefaultCostsValues");

			// Custom Variables
			CustomVariables.Save(writer);

			writer.WriteEndElement();
		}
        
        /// <summary>
        /// The reader must be positioned on this node's start element. ID, isVisible and
        /// isSignalControlled are required, and parsing them throws if they are missing. The other
        /// attributes fall back to defaults, and child elements are read last.
        /// </summary>
        public void Load(XmlReader reader)
		{
			Name = reader["Name"];
			if (Name == null){Name="";}
			ID = long.Parse(reader["ID"]);
            // The catch covers both a missing attribute (parsing null throws) and text that does
            // not parse.
            try
            {
                GroupID = long.Parse(reader["GroupID"]);
            }
            catch
            {
                GroupID = -1;
            }
            try
            {
                PhaseID = long.Parse(reader["PhaseID"]);
            }
            catch
            {
                PhaseID = -1;
            }
            Type = reader["Type"];
            if (Type == null) { Type = ""; }
            Position = XML.LoadXMLVector("Position",reader);
			isVisible = bool.Parse(reader["isVisible"]);
			isSignalControlled = bool.Parse(reader["isSignalControlled"]);
			try
			{
				TransitionDistance = double.Parse(reader["TransitionDistance"]);
			}
			catch
			{
				TransitionDistance = 1.000;
			}
			// Corner
			KerbType = CornerData.StringToCornerType(reader["KerbType"]);
			try
			{
				KerbRadius = float.Parse(reader["KerbRadius"]);
			}
			catch
			{
				KerbRadius = 4.0f;
			}
            OutsideType = CornerData.StringToCornerType(reader["OutsideType"]);
            try
            {
                OutsideRadius = float.Parse(reader["OutsideRadius"]);
            }
            catch
            {
                OutsideRadius = 4.0f;
            }


            try
            {
                CycleParkingSpaces = float.Parse(reader["CycleParkingSpaces"]);
            }
            catch
            {
                CycleParkingSpaces = 0.0f;
            }
			// Movement reads from the node element before ReadSubtree moves the reader into the
			// children.
			Movement.Load(reader);
			// Reading through a subtree reader stops the loop at this node's end element, so
			// sibling nodes are not consumed; children with unlisted names are skipped.
			reader = reader.ReadSubtree();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "CostValueItemCollectionData":
							CostsValues.Load(reader);
							break;
                        case "DefaultCostsValues":
                            DefaultCostsValues.Load(reader);
                            break;
						case "CustomVariableDataCollection":
							CustomVariables.Load(reader);
							break;
					}
				}
			}
		}
	}


	#region "Node Data Collection Class"

	/// <summary>
	/// Because this class derives from List, direct Add, Remove or indexer calls skip maxNodeID;
	/// the ID lookup still heals itself because it rebuilds when Count changes or a search misses.
	/// </summary>
	public class NodeCollectionData : List<NodeData>
	{


		/// <summary>
		/// Scales the height of the vertical hit segment used by ClosestNodeIndex: each node can be
		/// picked along a segment that runs from its position up to tol times 8.
		/// </summary>
		private const float DEFAULT_HEIGHT = 8.0f;

        public int MaxNodeIndex = 1;
		private long[] HashKeys; // for fast lookup, stored in sorted order along with HashIndices, as long as they are up to date.
		private int[] HashIndices; // for fast lookup.
        private int NKeys=0; // the number of up to date keys. Used to identify the possibility that there are changes to node IDs.
        /// <summary>
        /// Static, so it is shared by every collection; it starts at 100000000 and only grows, so
        /// IDs from NewNodeID are always above that value.
        /// </summary>
        private static long maxNodeID = 100000000;
        public long drawingReferenceNodeID = -1; // the node ID used for snap-to-node functionality

        /// <summary>
        /// Record the last node highlighted as a snap target and the Environment.TickCount, in
        /// milliseconds, when that happened.
        /// </summary>
        public long lastHightlightedNodeID = -1;
        public int nodeHightlightStartTime = -1;
        /// <summary>
        /// Rebuilds the lookup as parallel arrays of IDs and list positions sorted by ID. The
        /// arrays are reallocated only when the list has grown past NKeys. Unused trailing slots
        /// get a sentinel key so a binary search over the full array still works. For example, IDs
        /// {7, 3} become keys {3, 7} with indices {1, 0}.
        /// </summary>
        public void UpdateHashArray()
        {
			// do multi-thread locking here using a lock 
			// (normally I wouldnt do this, but because its not being used to update a user interface without 
			// needing serialisation by thread-safe queeing, I'll do it the old fashioned way with a lock for the 
			// period update is taking place).
			lock (this)
			{
				// An empty list nulls the keys, so lookups return null or -1 without searching.
				if (Count == 0)
				{
					NKeys = 0;
					HashKeys = null;
					return;
				}
				if (NKeys < Count)
				{
					HashKeys = new long[Count];
					HashIndices = new int[Count];
				}
				for (int a = 0; a <= Count - 1; a++)
				{
					HashKeys[a] = this[a].ID;
					HashIndices[a] = a;
				}
				for (int a = Count; a <= HashKeys.Length-1; a++)
				{
					HashKeys[a] = -2414L; // these keys will not be found - as well as highly improbable, as input keys
				}
				NKeys = Count;
				// The two-array overload of Sort moves each index together with its key, so after
				// sorting HashIndices[k] still gives the list position of the node whose ID is
				// HashKeys[k].
				Array.Sort(HashKeys, HashIndices);
			}
        }

        /// <summary>
        /// The lookup arrays are not touched here; the next lookup refreshes them because Count
        /// then differs from NKeys.
        /// </summary>
        public void ClearAll()
        {
            Clear();
        }

        /// <summary>
        /// Rewrites every reference to OldID in routes, blocks, new routes and new blocks, but does
        /// not change the node's own ID; the caller does that, and the next lookup miss rebuilds
        /// the sorted ID array.
        /// </summary>
        public static void ChangeNodeIDinMainData(MainDataStructure mainData, long OldID, long NewID)
        {
            for (int i = 0; i <= mainData.Routes.Count - 1; i++)
            {
                if (mainData.Routes[i].fromNodeID == OldID)
                {
                    mainData.Routes[i].fromNodeID = NewID;
                }
                if (mainData.Routes[i].toNodeID == OldID)
                {
                    mainData.Routes[i].toNodeID = NewID;
                }
            }
            for (int i = 0; i <= mainData.Blocks.Count - 1; i++)
            {
                // Blocks whose node ID array is null are skipped.
                if (mainData.Blocks[i].BlockNodesID != null)
                {
                    for (int j = 0; j <= mainData.Blocks[i].BlockNodesID.Length - 1; j++)
                    {
                        if (mainData.Blocks[i].BlockNodesID[j] == OldID)
                        {
                            mainData.Blocks[i].BlockNodesID[j] = NewID;
                        }
                    }
                }
            }
            
            for (int i = 0; i <= mainData.NewRoutes.Count - 1; i++)
            {
                if (mainData.NewRoutes[i].fromNodeID == OldID)
                {
                    mainData.NewRoutes[i].fromNodeID = NewID;
                }
                if (mainData.NewRoutes[i].toNodeID == OldID)
                {
                    mainData.NewRoutes[i].toNodeID = NewID;
                }
            }
            for (int i = 0; i <= mainData.NewBlocks.Count - 1; i++)
            {
                if (mainData.NewBlocks[i].BlockNodesID != null)
                {
                    for (int j = 0; j <= mainData.NewBlocks[i].BlockNodesID.Length - 1; j++)
                    {
                        if (mainData.NewBlocks[i].BlockNodesID[j] == OldID)
                        {
                            mainData.NewBlocks[i].BlockNodesID[j] = NewID;
                        }
                    }
                }
            }
        }

		//Selecting
		public int ClosestNodeIndex(float Tolerance, Vector3 ViewPosition, Vector3 ViewLineDirection, out float MinDistanceToNode, bool isNodeMarkersFixedSize, float ViewPointZ)
		{
			// Treats each node as a vertical segment and measures its distance to the view ray. A
			// node is a hit when that distance is under tol and the closest point lies ahead of
			// the viewer (scalingFactor > 0). Among hits, the one nearest ViewPosition wins; -1
			// means no hit.
			int NodeIndex = -1;
			MinDistanceToNode = float.MaxValue;

			float Distance;
			float scalingFactor = 0;
			Vector3 SelectedNodePoint = new Vector3();
			Vector3 linePoint = new Vector3();
			float tol = Tolerance;
			for (int n = 0; n <= Count - 1; n++)
			{
                if (!isNodeMarkersFixedSize)
                {
                    // Tolerance grows with the height difference and is capped at 3: a node 100
                    // units below the view point gets 0.01 + 1.0 = 1.01 and a segment 8.08 high,
                    // while at 300 units 3.01 is capped to 3.
                    tol = (float) Math.Min(0.01f + Math.Abs(ViewPointZ - this[n].Position.Z) * 0.010f, 3.0);
                }
                if (Distances.LineToLineSectionDistance(ViewPosition, ViewLineDirection, out scalingFactor, out SelectedNodePoint, this[n].Position, new Vector3(this[n].Position.X, this[n].Position.Y, this[n].Position.Z + tol * DEFAULT_HEIGHT), out linePoint) < tol)
				{
					if (scalingFactor > 0)
					{
						Distance = (Vector3.Subtract(SelectedNodePoint, ViewPosition)).Length();
						if (Distance < MinDistanceToNode)
						{
							MinDistanceToNode = Distance;
							NodeIndex = n;
						}
					}
				}
			}

			return NodeIndex;
		}

		/// <summary>
		/// Compares squared distances in the XY plane only, ignoring Z, so the tolerance is passed
		/// squared (a 2-unit radius is 4). The comparison is strict, so on a tie the earlier node
		/// keeps the win; -1 means none in range.
		/// </summary>
		public long ClosestNodeIDXY(double ToleranceSQ, Vector3 Position)
		{
			
			long NodeID = -1;
			double MinDistanceToNode = double.MaxValue;

			
			double Distance;
			for (int n = 0; n <= Count - 1; n++)
			{
				
				Distance = (Position.X - this[n].Position.X) * (Position.X - this[n].Position.X) + (Position.Y - this[n].Position.Y) * (Position.Y - this[n].Position.Y);

				if (Distance < MinDistanceToNode && Distance < ToleranceSQ)
				{
					NodeID = this[n].ID;
					MinDistanceToNode = Distance;
				}
			}

			return NodeID;
		}


		/// <summary>
		/// Clears every highlight without looking at a route.
		/// </summary>
		public void UpdateHighlightedNodesWithDrawingRoute()
		{
			for (int a = 0; a <= Count-1; a++)
			{
				this[a].isHighlighted = false;
			}
		}

		/// <summary>
		/// Highlights nodes within SnapDistance of the segment from the route's start to its end. A
		/// close node other than the route's own start node also becomes lastHightlightedNodeID,
		/// and the last such node in list order is the one kept. A null route just clears all
		/// highlights.
		/// </summary>
		public void UpdateHighlightedNodesWithDrawingRoute(RouteData DrawingRoute, float SnapDistance)
		{
			
			if (DrawingRoute == null)
			{
				for (int n = 0; n < Count; n++)
				{
					
					this[n].isHighlighted = false;
				}
				return;
			}

			bool isClose;
			for (int n = 0; n < Count; n++)
			{
				
				isClose = Distances.PointToLineSegmentDistance(this[n].Position, DrawingRoute.fromPosition, DrawingRoute.toPosition) < SnapDistance;
				
				if (isClose && this[n].ID != DrawingRoute.fromNodeID)
				{
					lastHightlightedNodeID = this[n].ID;
					nodeHightlightStartTime = Environment.TickCount;
				}
				this[n].isHighlighted = isClose;
			}
		}

		public void UpdateHighlightedNodesWithDrawingRoute(RouteCollectionData aRouteCollection, float SnapDistance)
		{
			UpdateHighlightedNodesWithDrawingRoute(aRouteCollection, new Vector3(0, 0, 0), SnapDistance);
		}

		/// <summary>
		/// Clears all highlights, then marks any node within SnapDistance of any route segment
		/// shifted by Offset; the work grows with routes times nodes.
		/// </summary>
		public void UpdateHighlightedNodesWithDrawingRoute(RouteCollectionData routeCollection, Vector3 Offset, float SnapDistance)
		{
			for (int n = 0; n < Count; n++)
			{
				this[n].isHighlighted = false;
			}
			if (routeCollection == null)
			{
				return;
			}
			for (int r = 0; r <= routeCollection.Count -1; r++)
			{
				for (int n = 0; n <= Count - 1; n++)
				{
					if (Distances.PointToLineSegmentDistance(this[n].Position, Vector3.Add(routeCollection[r].fromPosition, Offset), Vector3.Add(routeCollection[r].toPosition, Offset)) < SnapDistance)
					{
						this[n].isHighlighted = true;
					}
				}
			}
		}

		/// <summary>
		/// Mutates both collections. Self-loop routes are deleted from RouteCollection first, so a
		/// node used only by such a loop counts as unconnected. Then the first node not used by any
		/// route is removed and the scan restarts, until a full pass removes nothing or the list is
		/// empty.
		/// </summary>
		public void RemoveUnconnectedNodes(RouteCollectionData RouteCollection)
		{
			bool a, b;
			int NCount;
			
			bool loopInvalidated = false;

			//remove loop routes - in case 
			do
			{
				loopInvalidated = false;
				for (int r = 0; r <= RouteCollection.Count - 1; r++)
				{
					if (RouteCollection[r].fromNodeID == RouteCollection[r].toNodeID)
					{
						RouteCollection.RemoveAt(r);
						loopInvalidated = true;
						break;
					}
				}
			} while (loopInvalidated);

			do
			{
				b = false;
				// The inner loop breaks right after a removal, so the stale NCount and shifted
				// indices are never used past it.
				NCount = Count;
				for (int n = 0; n <= NCount - 1; n++)
				{
					a = false;
					for (int r = 0; r <= RouteCollection.Count - 1; r++)
					{
						if (RouteCollection[r].fromNodeID == this[n].ID || RouteCollection[r].toNodeID == this[n].ID)
						{
							a = true;
							break;
						}
					}
					if (!a)
					{
						this.RemoveNode(this[n]);
						b = true;
						break;
					}
				}

			} while (b && this.Count > 0);

		}


		//Sets the colour of the node dependent on greatest width of connecting route.
		public void AssignAppearance(RouteCollectionData RouteCollection)
		{
			// Each node takes its appearance from the route section type that comes first in order
			// and, within that type, from the widest section. MaxWidthDims holds the pass position
			// reached so far (100 means none), so later passes skip nodes already settled. In the
			// first pass an Asphalt section takes over whatever its width, and a later Asphalt
			// section replaces an earlier one.
			if (Count == 0)
			{
				return;
			}
			int r;
			// The first dimension of MaxWidth is indexed by pass position i, so the enum needs at
			// least as many values as order has entries (7).
			int c = Enum.GetValues(typeof(RouteSectionData.RouteSectionType)).Length;

			double[,] MaxWidth = new double[c, Count];
			int[] MaxWidthDims = new int[Count];
			for (int i = 0; i <= Count - 1; i++)
			{
				MaxWidthDims[i] = 100;
				for (int j = 0; j <= c - 1; j++)
				{
					MaxWidth[j, i] = 0;
				}
			}
			// Section types are compared by numeric value through GetHashCode, which for an
			// int-backed enum returns the underlying value; this array gives the priority of those
			// values.
			int[] order = { 1, 6, 3, 4, 5, 0, 2 };
			for (int i = 0; i <= order.Length - 1; i++)
			{
				for (int j = 0; j <= RouteCollection.Count - 1; j++)
				{
					r = GetIndexFromID(RouteCollection[j].fromNodeID);
					if (MaxWidthDims[r] >= i)
					{
						for (int k = 0; k <= RouteCollection[j].Count - 1; k++)
						{
							if (RouteCollection[j][k].Type.GetHashCode() == order[i])
							{
								if (MaxWidth[i, r] < RouteCollection[j][k].Width)
								{
									MaxWidth[i, r] = RouteCollection[j][k].Width;
									MaxWidthDims[r] = i;
									this[r].AppearanceColour = RouteCollection[j][k].AppearanceColor;
									this[r].AppearanceShading = RouteCollection[j][k].AppearanceShading;
									this[r].AppearanceRouteID = RouteCollection[j].ID;
									this[r].AppearanceRouteSectionIndex = k;
								}
								if (i == 0 && RouteCollection[j][k].AppearanceShading == "Asphalt")
								{
									// Pinning the width to MaxValue stops any later non-Asphalt
									// section of this type from replacing the choice on width.
									MaxWidth[i, r] = double.MaxValue; // make sure it takes car route all the time if found.
									MaxWidthDims[r] = i;
									this[r].AppearanceColour = RouteCollection[j][k].AppearanceColor;
									this[r].AppearanceShading = RouteCollection[j][k].AppearanceShading;
									this[r].AppearanceRouteID = RouteCollection[j].ID;
									this[r].AppearanceRouteSectionIndex = k;
								}
							}
						}
					}
					// The same selection is repeated for the route's end node so that both
					// endpoints get an appearance.
					r = GetIndexFromID(RouteCollection[j].toNodeID);
					if (MaxWidthDims[r] >= i)
					{
						for (int k = 0; k <= RouteCollection[j].Count - 1; k++)
						{
							if (RouteCollection[j][k].Type.GetHashCode() == order[i])
							{
								if (MaxWidth[i, r] < RouteCollection[j][k].Width)
								{
									MaxWidth[i, r] = RouteCollection[j][k].Width;
									MaxWidthDims[r] = i;
									this[r].AppearanceColour = RouteCollection[j][k].AppearanceColor;
									this[r].AppearanceShading = RouteCollection[j][k].AppearanceShading;
									this[r].AppearanceRouteID = RouteCollection[j].ID;
									this[r].AppearanceRouteSectionIndex = k;
								}
								if (i == 0 && RouteCollection[j][k].AppearanceShading == "Asphalt")
								{
									MaxWidth[i, r] = double.MaxValue; // make sure it takes car route all the time if found.
									MaxWidthDims[r] = i;
									this[r].AppearanceColour = RouteCollection[j][k].AppearanceColor;
									this[r].AppearanceShading = RouteCollection[j][k].AppearanceShading;
									this[r].AppearanceRouteID = RouteCollection[j].ID;
									this[r].AppearanceRouteSectionIndex = k;
								}
							}
						}
					}
				}
			}
		}
		//Edit:
		public long AddNode(NodeData nodeData)
		{
            // Raising the shared counter keeps NewNodeID from reissuing this ID; duplicate IDs
            // already in the list are not checked.
            maxNodeID = Math.Max(maxNodeID, nodeData.ID);
            Add(nodeData);
            return nodeData.ID;
		}
        public long Add(Vector3 nodePosition)
        {
            //first check to see if a node already exists with this position.
            for (int n = 0; n < Count; n++)
            {
                // Vector3 equality compares floats exactly, so only an identical position reuses
                // an existing node.
                if (nodePosition == this[n].Position)
                {
                    return this[n].ID;
                }
            }
            // Names use MaxNodeIndex before it is incremented: with MaxNodeIndex 1 the node is
            // "Node 1" and the next one "Node 2".
            NodeData nodeData = new NodeData(this.NewNodeID(), nodePosition, "Node " + MaxNodeIndex.ToString()); ;
            MaxNodeIndex++;
            return AddNode(nodeData);
        }

        public long AddCopy(NodeData nodeData)
        {
            maxNodeID = Math.Max(maxNodeID, nodeData.ID);
            // The copy keeps the source's ID, and nothing here checks whether that ID is already
            // in the list.
            NodeData nd = new NodeData(); // all data is copied to the new node including the ID
            NodeData.Copy(nodeData, nd);
            return AddNode(nd);
        }

		/// <summary>
		/// Matches by reference and removes only the first occurrence.
		/// </summary>
		public void RemoveNode(NodeData aNodeData)
		{

			for (int n = 0; n <= Count - 1; n++)
			{
				if (aNodeData == this[n])
				{
					RemoveAt(n);
					return;
				}
			}
		}

		/// <summary>
		/// Removes only the first node that carries the ID.
		/// </summary>
		public void RemoveNode(long ID)
		{
			for (int n = 0; n <= Count - 1; n++)
			{
				if (ID == this[n].ID)
				{
					RemoveAt(n);
					return;
				}
			}
		}



		/// <summary>
		/// Counts earlier nodes with the same name and, if there are k of them, appends "(k+1)".
		/// For the names A, B, A, A, index 3 gives "A (3)" and index 0 gives "A".
		/// </summary>
		public string GetUniqueNodeName(int iNodeIndex)
		{
			//finds name, and returns with automatically produced identifying tag of (n) typically.
			int WithoutTag = 0;
			for (int i = 0; i < iNodeIndex; i++)
			{
				if (this[i].Name == this[iNodeIndex].Name)
				{
					WithoutTag++;
				}
			}
			
			string NodeName = this[iNodeIndex].Name;
			if (NodeName == null){NodeName="";}
			if (WithoutTag > 0)
			{
				WithoutTag++;
				NodeName = NodeName + " (" + WithoutTag.ToString() + ")";
			}

			return NodeName;
		}

		/// <summary>
		/// Tries "BaseName 1" through "BaseName 1000" against this list and the optional second one
		/// and returns the first unused name; if all are taken, "BaseName 1000" is returned anyway.
		/// </summary>
		public string GetNextAvailableName(string BaseName, NodeCollectionData AdditionalCollection)
		{
			bool NameExists = false;
			string NodeName = "";

			for (int g=1; g <= 1000; g++)
			{
				NodeName = BaseName + " " + g.ToString();
				NameExists = false;
				for (int i = 0; i <= Count-1; i++)
				{
					if (this[i].Name == NodeName)
					{
						NameExists = true;
						break; 
					}
				}
                if (!NameExists && AdditionalCollection != null)
                {
                    for (int i = 0; i <= AdditionalCollection.Count - 1; i++)
                    {
                        if (AdditionalCollection[i].Name == NodeName)
                        {
                            NameExists = true;
                            break;
                        }
                    }
                }
                if (!NameExists)
                {
                    return NodeName;
                }

			}
			return NodeName;
		}

		public bool NodeIDExists(long ID)
		{
			return GetNodeFromID(ID) != null;
		}

		/// <summary>
		/// Advances the shared counter past every ID used in this list. With maxNodeID at 100000005
		/// and 100000006 taken, the result is 100000007, and the counter stays there for all
		/// collections.
		/// </summary>
		public long NewNodeID()
		{
			do 
            {
                maxNodeID++;
            } while (NodeIDExists(maxNodeID));
            return maxNodeID;
		}

		/// <summary>
		/// Rebuilds the lookup when Count has changed, then binary-searches. A hit whose node no
		/// longer carries that ID means IDs were changed in place, so it rebuilds once and searches
		/// again. An ID that is absent also goes through that rebuild, so each lookup of a missing
		/// ID costs a full sort.
		/// </summary>
		public NodeData GetNodeFromID(long ID)
		{
			if (Count != NKeys)
			{
				lock (this)
				{
					UpdateHashArray();
				}
			}
			if (HashKeys != null)
			{
				int aIndex = Array.BinarySearch(HashKeys, ID);
				if (aIndex >= 0 && this[HashIndices[aIndex]].ID == ID) // thread-safe to check if the above are consistent, because they are on different lines
				{
					return this[HashIndices[aIndex]];
				}
				else // assume Keys are invalidated due to ID number being changed
				{
					UpdateHashArray();
					aIndex = Array.BinarySearch(HashKeys, ID);
					if (aIndex >= 0)
					{
						return this[HashIndices[aIndex]];
					}
					else // if index is negative, ID has not been found.
					{
						return null;
					}
				}

				
			}
			else
			{
				return null;
			}		
		}

		/// <summary>
		/// Same search as GetNodeFromID, but returns the list position, or -1 when the ID is not
		/// found.
		/// </summary>
		public int GetIndexFromID(long ID)
		{
			if (Count != NKeys)
			{
				UpdateHashArray();
			}
			if (HashKeys != null)
			{
				int aIndex = Array.BinarySearch(HashKeys, ID);
				if (aIndex >= 0 && this[HashIndices[aIndex]].ID == ID)
				{
					return HashIndices[aIndex];
				}
				else // assume Keys are invalidated due to ID number being changed
				{
					UpdateHashArray();
					aIndex = Array.BinarySearch(HashKeys, ID);
					if (aIndex >= 0)
					{
						return HashIndices[aIndex];
					}
					else // if index is negative, ID has not been found.
					{
						return -1;
					}
				}


			}
			else
			{
				return -1;
			}	
		}

		/// <summary>
		/// Each node is written under the default NodeData element name, which is the name Load
		/// looks for.
		/// </summary>
		public void Save(XmlTextWriter writer)
		{
			writer.WriteStartElement("NodeCollectionData");
			writer.WriteAttributeString("MaxNodeIndex", MaxNodeIndex.ToString());
			for (int n = 0; n < Count; n++)
			{
				this[n].Save(writer);
			}
			writer.WriteEndElement();

		}

		/// <summary>
		/// Replaces the whole list. MaxNodeIndex is required, and parsing throws if it is missing.
		/// Each NodeData child is loaded, and the shared counter is raised by hand because List.Add
		/// skips AddNode.
		/// </summary>
		public void Load(XmlReader reader)
		{
			ClearAll();
			MaxNodeIndex = int.Parse(reader["MaxNodeIndex"]);
			reader = reader.ReadSubtree();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "NodeData")
					{
						NodeData nd = new NodeData();
						nd.Load(reader);
                        maxNodeID = Math.Max(maxNodeID, nd.ID);
						this.Add(nd);
					}
				}
			}
		}
	}

	#endregion

}
