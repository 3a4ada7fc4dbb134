/*
 * Keeps per-node render state for a node collection and draws each node as a marker or as an
 * elephant model. Update copies positions and the selection, highlight, visibility and group/phase
 * visibility flags into parallel arrays indexed like the collection. Render walks those arrays and
 * reuses four shared NodeObject markers and three ElephantObject instances, setting a marker's
 * scale just before drawing it. Update must run before Render can show any node, and again after
 * every change to the collection, because Render reads only that snapshot. Setting isSuppress
 * makes both methods return at once, so the last snapshot stays as it was.
 */
using System;

using SharpDX;
using SharpDX.Direct3D9;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Nodes;


using TorraVia.RenderStructures.RoadObjects;

namespace TorraVia.RenderStructures.Nodes
{
    public class NodeCollectionObject
    {
        public bool isSuppress = false;

        /// <summary>
        /// Shared marker meshes: one instance draws every node in its state, so per-node values
        /// such as scale are set right before each draw.
        /// </summary>
        private NodeObject node;
        private NodeObject selectedNode;
        private NodeObject highlightedNode;
        private NodeObject hiddenNode;

        public ElephantObject elephant, highlightedElephant, selectedElephant;

        /// <summary>
        /// Parallel arrays, all sized to the collection count in Update; a null nodePositions means
        /// there is nothing to draw.
        /// </summary>
        private Vector3[] nodePositions = null;
        private bool[] isVisible;
        private bool[] isGroupPhaseVisible;
        private bool[] isSelected;
        private bool[] isHighlighted;
        public bool isUseElephants = false;
        public bool isNodeMarkersFixedSize = true;
        public float nodeMarkersSize = 8.0f;
        public Color nodeMarkersColor = Color.LightGray;

        /// <summary>
        /// Alpha for markers whose group or phase is hidden. It reaches hiddenNode's material only
        /// when BaseAlpha is next assigned, and a value of 0 stops those markers from being drawn.
        /// </summary>
        public int hiddenAlpha = 100;

        private int l_BaseAlpha = 255;
        public int BaseAlpha
        {
            get
            {
                return this.l_BaseAlpha;
            }
            set
            {
                // Selected and highlighted markers get an emissive material, and the hidden marker
                // takes hiddenAlpha instead of the new value.
                this.l_BaseAlpha = value;
                node.SetMaterial(this.l_BaseAlpha, nodeMarkersColor, false);
                selectedNode.SetMaterial(this.l_BaseAlpha, nodeMarkersColor, true);
                highlightedNode.SetMaterial(this.l_BaseAlpha, nodeMarkersColor, true);
                hiddenNode.SetMaterial(this.hiddenAlpha, nodeMarkersColor, false);
            }
        }

        public NodeCollectionObject(Device device, float aNodeRadius, float aNodeHeight, System.Drawing.Color nodeColor)
        {
            // Converts the System.Drawing color into the SharpDX color that the node meshes take.
            Color color = new Color(nodeColor.R, nodeColor.G, nodeColor.B, nodeColor.A);

            this.node = new NodeObject(device, aNodeRadius, aNodeHeight, color);
            this.selectedNode = new NodeObject(device, aNodeRadius, aNodeHeight, color);
            // Highlighted markers are 20 percent wider and taller and always ivory.
            this.highlightedNode = new NodeObject(device, aNodeRadius * 1.2f, aNodeHeight * 1.2f, Color.Ivory);
            this.hiddenNode = new NodeObject(device, aNodeRadius, aNodeHeight, color);

            // Makes the selected marker emissive from the start, before BaseAlpha is ever set.
            this.selectedNode.materials[0].Emissive = this.selectedNode.materials[0].Diffuse;

            this.elephant = new ElephantObject(device);
            this.highlightedElephant = new ElephantObject(device);
            this.selectedElephant = new ElephantObject(device);
            this.selectedElephant.materials[0].Emissive = this.selectedElephant.materials[0].Diffuse;
        }

        public void Update(SelectionData Selection, NodeCollectionData NodeCollection, MainDataStructure mainData)
        {
            if (this.isSuppress)
            {
                return;
            }

            // An empty collection clears the positions, so Render returns early instead of reading
            // stale arrays.
            if (NodeCollection.Count == 0)
            {
                this.nodePositions = null;
                return;
            }

            // The arrays are reallocated on every call, so their length always matches the
            // collection as of the last Update.
            this.isVisible = new bool[NodeCollection.Count];
            this.isGroupPhaseVisible = new bool[NodeCollection.Count];
            this.isSelected = new bool[NodeCollection.Count];
            this.isHighlighted = new bool[NodeCollection.Count];
            this.nodePositions = new Vector3[NodeCollection.Count];
            for (int i = 0; i <= NodeCollection.Count - 1; i++)
            {
                nodePositions[i] = NodeCollection[i].Position;

                this.isSelected[i] = false;

                // Selection is matched by ID with a linear scan, so the cost is the node count
                // times the selection count.
                for (int j = 0; j <= Selection.NodeCollection.Count - 1; j++)
                {
                    if (Selection.NodeCollection[j].ID == NodeCollection[i].ID)
                    {
                        this.isSelected[i] = true;
                    }
                }

                this.isHighlighted[i] = NodeCollection[i].isHighlighted;

                this.isVisible[i] = NodeCollection[i].isVisible;

                // If either the group ID or the phase ID is unknown, the flag keeps its default of
                // false and Render treats the node as belonging to a hidden group or phase.
                if (mainData.Groups.GroupIDExists(NodeCollection[i].GroupID) && mainData.Phases.PhaseIDExists(NodeCollection[i].PhaseID))
                {
                    this.isGroupPhaseVisible[i] = mainData.Groups.GetGroupFromID(NodeCollection[i].GroupID).isVisible && mainData.Phases.GetPhaseFromID(NodeCollection[i].PhaseID).isVisible;
                }
            }
        }

        public void Render(Device device, Effect effect, Matrix viewMatrix, Vector3 drawPosition)
        {
            if (isSuppress)
            {
                return;
            }

            if (this.nodePositions == null)
            {
                return;
            }

            if (isNodeMarkersFixedSize)
            {
                // Fixed size maps the size setting to a scale: the default 8 gives 1.0, 4 gives
                // 0.5, and 0 or less is clamped to 0.001.
                this.node.scale = this.highlightedNode.scale = this.selectedNode.scale = Math.Max( 0.001f, nodeMarkersSize / 8.0f );
            }

            for (int i = 0; i < this.nodePositions.Length; i++)
            {
                // Elephant mode tries selected, then highlighted, then visible, draws the model 5
                // units above the node and ignores group/phase visibility.
                if (this.isUseElephants)
                {
                    if (this.isSelected[i])
                    {
                        this.selectedElephant.Render(device, effect, viewMatrix, Vector3.Add(drawPosition, new Vector3(nodePositions[i].X, nodePositions[i].Y, nodePositions[i].Z + 5.0f)));
                    }
                    else if (this.isHighlighted[i])
                    {
                        this.highlightedElephant.Render(device, effect, viewMatrix, Vector3.Add(drawPosition, new Vector3(nodePositions[i].X, nodePositions[i].Y, nodePositions[i].Z + 5.0f)));
                    }
                    else if (this.isVisible[i])
                    {
                        this.elephant.Render(device, effect, viewMatrix, Vector3.Add(drawPosition, new Vector3(nodePositions[i].X, nodePositions[i].Y, nodePositions[i].Z + 5.0f)));
                    }
                }
                else
                {
                    if (this.isSelected[i])
                    {
                        if (!isNodeMarkersFixedSize)
                        {
                            // Scale grows with the vertical gap to ViewPoint.Instance: a 100-unit
                            // gap gives 1.01, and from 299 units up the scale is capped at 3.
                            this.selectedNode.scale = Math.Min(0.01f + Math.Abs(ViewPoint.Instance.Position.Z - nodePositions[i].Z) * 0.01f, 3);
                        }
                        this.selectedNode.Render(device, effect, viewMatrix, Vector3.Add(drawPosition, nodePositions[i]));

                        continue;
                    } else if (this.isHighlighted[i])
                    {
                        if (!isNodeMarkersFixedSize)
                        {
                            this.highlightedNode.scale = Math.Min(0.01f + Math.Abs(ViewPoint.Instance.Position.Z - nodePositions[i].Z) * 0.01f, 3);
                        }
                        this.highlightedNode.Render(device, effect, viewMatrix, Vector3.Add(drawPosition, nodePositions[i]));
                    }
                    else
                    {
                        // Nodes in visible groups and phases use the normal marker when visible;
                        // otherwise a visible node falls back to the translucent hidden marker.
                        if (this.isGroupPhaseVisible[i])
                        {
                            if (this.isVisible[i])
                            {
                                if (!isNodeMarkersFixedSize)
                                {
                                    this.node.scale = Math.Min(0.01f + Math.Abs(ViewPoint.Instance.Position.Z - nodePositions[i].Z) * 0.01f, 3);
                                }
                                this.node.Render(device, effect, viewMatrix, Vector3.Add(drawPosition, nodePositions[i]));
                            }
                            continue;
                        }
                        else
                        {
                            if (this.isVisible[i] && this.hiddenAlpha > 0)
                            {
                                if (!isNodeMarkersFixedSize)
                                {
                                    this.hiddenNode.scale = Math.Min(0.01f + Math.Abs(ViewPoint.Instance.Position.Z - nodePositions[i].Z) * 0.01f, 3);
                                }
                                this.hiddenNode.Render(device, effect, viewMatrix, Vector3.Add(drawPosition, nodePositions[i]));
                                continue;
                            }
                        }
                    }
                }
            }
        }
    }
}
