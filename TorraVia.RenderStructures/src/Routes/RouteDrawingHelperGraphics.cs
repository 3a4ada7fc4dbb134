/*
 * Draws the helper overlays for route editing as screen-space dashed lines and text labels. The
 * Update methods each rebuild one list of world-space lines or labels: the route being drawn, the
 * selection, snap guides, the reference-node rings and modified routes. Render projects every list
 * through the ViewPoint view and projection and draws it with the matching D3DX Line. Each list is
 * locked on its own, so the update and render paths can run on different threads. The lines and
 * the font are released and restored around device resets through the Direct3DDevice events.
 */
using System.Collections.Generic;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Routes;
using TorraVia.D3D;
using TorraVia.Utils;
using SharpDX.Direct3D9;
using System.Drawing;
using SharpDX;

namespace TorraVia.RenderStructures.Routes
{
    public class RouteDrawingHelperGraphics
    {
        /// <summary>
        /// A world-space segment with its colour; the device parameter of the constructor is not
        /// stored.
        /// </summary>
        private class HelperLine
        {
            public Vector3 startPosition;
            public Vector3 endPosition;
            public SharpDX.Color color = SharpDX.Color.Yellow;

            public HelperLine(SharpDX.Direct3D9.Device device, Vector3 fromPosition, Vector3 toPosition, SharpDX.Color color)
            {
                startPosition = fromPosition;
                endPosition = toPosition;
                this.color = color;
            }
        }

        /// <summary>
        /// A label anchored at a world position, drawn centred on that point's projection.
        /// </summary>
        private class HelperString
        {
            public string text;
            public Vector3 position;

            public System.Drawing.Color color = System.Drawing.Color.WhiteSmoke;

            public HelperString()
            {
            }
        }

        private SharpDX.Direct3D9.Font font;

        /// <summary>
        /// There is one Line per list, so each overlay category is drawn by its own D3DX line
        /// object.
        /// </summary>
        private Line lineDrawing;
        private Line lineSelected;
        private Line lineSnapTo;
        private Line lineReferenceNode;
        private Line lineModify;

        /// <summary>
        /// Each list is cleared and refilled by its Update method, and locked whenever it is read
        /// or changed.
        /// </summary>
        private List<HelperLine> linesDrawing = new List<HelperLine>();
        private List<HelperLine> linesSelected = new List<HelperLine>();
        private List<HelperLine> linesSnapTo = new List<HelperLine>();
        private List<HelperLine> linesReferenceNode = new List<HelperLine>();
        private List<HelperLine> linesModify = new List<HelperLine>();

        private List<HelperString> helperStringSnaps = new List<HelperString>();

        /// <summary>
        /// Creates all five lines and the 9pt font on the device, then subscribes to the reset
        /// events so that these device objects survive a device reset.
        /// </summary>
        public RouteDrawingHelperGraphics(Direct3DDevice direct3DDevice)
        {
            lineDrawing = CreateLine(direct3DDevice.device);
            lineSelected = CreateLine(direct3DDevice.device);
            lineSnapTo = CreateLine(direct3DDevice.device);
            lineReferenceNode = CreateLine(direct3DDevice.device);
            lineModify = CreateLine(direct3DDevice.device);
            font = SharpDXUtils.CreateDXFont(direct3DDevice.device, new System.Drawing.Font("Arial", 9));

            direct3DDevice.onBeforeDeviceReset += Direct3DDevice_onBeforeDeviceReset;
            direct3DDevice.onAfterDeviceReset += Direct3DDevice_onAfterDeviceReset;
        }

        /// <summary>
        /// All five lines use the same stipple pattern and pattern scale, so every helper line is
        /// drawn dashed in the same way.
        /// </summary>
        private Line CreateLine(Device device)
        {
            return new Line(device)
            {
                Pattern = 1431655765,
                PatternScale = 5f
            };
        }

        /// <summary>
        /// D3DX Line and Font objects must release their device resources before
        /// IDirect3DDevice9.Reset and recreate them afterwards, or the reset fails. This handler
        /// does the release half.
        /// </summary>
        private void Direct3DDevice_onBeforeDeviceReset()
        {
            lineDrawing.OnLostDevice();
            lineSelected.OnLostDevice();
            lineSnapTo.OnLostDevice();
            lineReferenceNode.OnLostDevice();
            lineModify.OnLostDevice();

            if (font != null)
            {
                font.OnLostDevice();
            }
        }

        /// <summary>
        /// Recreates the resources that were released in the before-reset handler, once the device
        /// has been reset.
        /// </summary>
        private void Direct3DDevice_onAfterDeviceReset()
        {
            lineDrawing.OnResetDevice();
            lineSelected.OnResetDevice();
            lineSnapTo.OnResetDevice();
            lineReferenceNode.OnResetDevice();
            lineModify.OnResetDevice();

            if (font != null)
            {
                font.OnResetDevice();
            }
        }

        /// <summary>
        /// Empties every line list and the label list, each under its own lock.
        /// </summary>
        public void ClearAll()
        {
            lock (linesDrawing) linesDrawing.Clear();
            lock (linesSelected) linesSelected.Clear();
            lock (linesSnapTo) linesSnapTo.Clear();
            lock (helperStringSnaps) helperStringSnaps.Clear();
            lock (linesModify) linesModify.Clear();
            lock (linesReferenceNode) linesReferenceNode.Clear();
        }

        /// <summary>
        /// Rebuilds two rings of 24 segments around the node: one of radius 0.6 and one of radius
        /// 8. Both are lifted 0.1 above the node in Z, which gives 48 light-green lines in all.
        /// </summary>
        public void UpdateReferenceNode(Device device, Vector3 nodePosition)
        {
            lock (linesReferenceNode) linesReferenceNode.Clear();

            int segments = 24;
            float innerRadius = 0.6f;
            float outerRadius = 8.0f;
            float nodeHeightOffset = 0.1f;

            // Each step spans 2π/24, that is 15 degrees. At i = 0 the segment runs from angle 0 to
            // π/12, and at i = 23 it ends at 2π, which closes the ring.
            for (int i = 0; i < segments; i++)
            {
                double angle1 = 2 * System.Math.PI * i / segments;
                double angle2 = 2 * System.Math.PI * (i + 1) / segments;

                // Inner circle
                AddLine(device, linesReferenceNode,
                    new Vector3(nodePosition.X + (float)System.Math.Cos(angle1) * innerRadius, nodePosition.Y + (float)System.Math.Sin(angle1) * innerRadius, nodePosition.Z + nodeHeightOffset),
                    new Vector3(nodePosition.X + (float)System.Math.Cos(angle2) * innerRadius, nodePosition.Y + (float)System.Math.Sin(angle2) * innerRadius, nodePosition.Z + nodeHeightOffset),
                    SharpDX.Color.LightGreen);

                // Outer circle
                AddLine(device, linesReferenceNode,
                    new Vector3(nodePosition.X + (float)System.Math.Cos(angle1) * outerRadius, nodePosition.Y + (float)System.Math.Sin(angle1) * outerRadius, nodePosition.Z + nodeHeightOffset),
                    new Vector3(nodePosition.X + (float)System.Math.Cos(angle2) * outerRadius, nodePosition.Y + (float)System.Math.Sin(angle2) * outerRadius, nodePosition.Z + nodeHeightOffset),
                    SharpDX.Color.LightGreen);
            }
        }

        /// <summary>
        /// Is true after UpdateReferenceNode until ClearAll empties the list.
        /// </summary>
        public bool IsReferenceNodeHighlighted()
        {
            return linesReferenceNode.Count > 0;
        }

        /// <summary>
        /// Draws each route in modifyData as a yellow line. A null modifyData just leaves the list
        /// empty.
        /// </summary>
        public void UpdateModify(Device device, ModifyData modifyData)
        {
            lock (linesModify) linesModify.Clear();

            if (modifyData == null)
            {
                return;
            }

            foreach (RouteData routeData in modifyData.RouteCollection)
            {
                AddLine(device, linesModify, routeData.fromPosition, routeData.toPosition, SharpDX.Color.Yellow);
            }
        }

        /// <summary>
        /// Holds at most one line, the route currently being drawn, and none when drawingRoute is
        /// null.
        /// </summary>
        public void UpdateDrawing(Device device, MainDataStructure mainData, RouteData drawingRoute)
        {
            lock (linesDrawing) linesDrawing.Clear();

            if (drawingRoute != null)
            {
                AddLine(device, linesDrawing, drawingRoute.fromPosition, drawingRoute.toPosition, SharpDX.Color.Yellow);
            }
        }

        /// <summary>
        /// Shows the route being snapped to in green, with labels for the distances from the snap
        /// point to both of its ends. When isPerpendicular is set, it also draws a right-angle
        /// marker at the snap point between the snap route and the default route.
        /// </summary>
        public void UpdateSnapTo(Device device, MainDataStructure mainData, RouteData snapToRoute, Vector3 snapPoint, bool isPerpendicular, double conversionFactor)
        {
            lock (linesSnapTo) linesSnapTo.Clear();
            lock (helperStringSnaps) helperStringSnaps.Clear();

            if (snapToRoute != null)
            {
                AddLine(device, linesSnapTo, snapToRoute.fromPosition, snapToRoute.toPosition, SharpDX.Color.LightGreen);

                Vector3 vector2FromSnapTo = Vector3.Subtract(snapToRoute.fromPosition, snapPoint);
                Vector3 vector2ToSnapTo = Vector3.Subtract(snapToRoute.toPosition, snapPoint);

                // Each label shows the length times conversionFactor, rounded to a whole number,
                // placed halfway between the snap point and that end. For example, a length of
                // 12.6 with factor 1 shows "13".
                AddHelperString(helperStringSnaps, (vector2FromSnapTo.Length() * conversionFactor).ToString("0"), Vector3.Add(snapPoint, Vector3.Multiply(vector2FromSnapTo, 0.5f)));
                AddHelperString(helperStringSnaps, (vector2ToSnapTo.Length() * conversionFactor).ToString("0"), Vector3.Add(snapPoint, Vector3.Multiply(vector2ToSnapTo, 0.5f)));

                if (isPerpendicular)
                {
                    Vector3 vector2FixedSnapLine;

                    // The default route direction is taken pointing away from its endpoint nearest
                    // the snap point, so the marker's second leg lies along the default route.
                    if (Distances.LengthSquared2D(Vector3.Subtract(snapPoint, mainData.Defaults.DefaultRoute.fromPosition)) < Distances.LengthSquared2D(Vector3.Subtract(snapPoint, mainData.Defaults.DefaultRoute.toPosition)))
                    {
                        // Snap point closer to from position
                        vector2FixedSnapLine = Vector3.Subtract(mainData.Defaults.DefaultRoute.toPosition, mainData.Defaults.DefaultRoute.fromPosition);
                    }
                    else
                    {
                        // Snap point closer to to position
                        vector2FixedSnapLine = Vector3.Subtract(mainData.Defaults.DefaultRoute.fromPosition, mainData.Defaults.DefaultRoute.toPosition);
                    }

                    float fixedLengthSquared = Distances.LengthSquared2D(vector2FixedSnapLine);

                    float distFrom = Distances.LengthSquared2D(Vector3.Subtract(snapPoint, snapToRoute.fromPosition));
                    float distTo = Distances.LengthSquared2D(Vector3.Subtract(snapPoint, snapToRoute.toPosition));

                    float vectorLengthReference = fixedLengthSquared;
                    Vector3 vector2LengthReference;
                    // The first leg points toward the snap route's farther end, that is away from
                    // the end nearest the snap point.
                    if (distFrom < distTo)
                    {
                        vector2LengthReference = vector2ToSnapTo;
                    }
                    else
                    {
                        vector2LengthReference = vector2FromSnapTo;
                    }

                    // Takes the shorter of the two squared lengths and then two square roots, so
                    // perpLength is the square root of the shorter length, clamped to 1..15.
                    // Squared lengths of 100 and 16 give min 16, then 4, then perpLength 2. A
                    // shorter length of 400 gives 20, clamped to 15.
                    vectorLengthReference = System.Math.Min(vectorLengthReference, vector2LengthReference.LengthSquared());
                    vectorLengthReference = (float)System.Math.Sqrt(vectorLengthReference);

                    float perpLength = (float)System.Math.Max(1, System.Math.Min(15, System.Math.Sqrt(vectorLengthReference)));

                    float lengthLineReference2D = vector2LengthReference.Length();
                    float fixedLength2D = vector2FixedSnapLine.Length();

                    // Zero-length directions are skipped because the leg vectors divide by these
                    // lengths.
                    if (lengthLineReference2D > 0 && fixedLength2D > 0)
                    {
                        // Generate new perpendicular line
                        Vector3 v1 = Vector3.Add(snapPoint, Vector3.Multiply(vector2LengthReference, perpLength / lengthLineReference2D));
                        // v1 is perpLength along the snap route from the snap point, v2 is
                        // perpLength further along the default route, and v3 steps back by the
                        // first leg. v1–v2–v3 therefore form two sides of a square whose fourth
                        // corner is the snap point.
                        Vector3 v2 = Vector3.Add(v1, Vector3.Multiply(vector2FixedSnapLine, perpLength / fixedLength2D));
                        Vector3 v3 = Vector3.Add(v2, Vector3.Multiply(vector2LengthReference, -perpLength / lengthLineReference2D));

                        AddLine(device, linesSnapTo, v1, v2, SharpDX.Color.White);
                        AddLine(device, linesSnapTo, v2, v3, SharpDX.Color.White);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a white line from the reference node to the snap point, plus the same right-angle
        /// marker as UpdateSnapTo. Here the first leg points from the snap point toward the
        /// reference node. No distance labels are added.
        /// </summary>
        public void UpdateSnapToReferenceNode(Device device, MainDataStructure mainData, Vector3 referenceNodePosition, Vector3 snapPoint)
        {
            lock (linesSnapTo) linesSnapTo.Clear();
            lock (helperStringSnaps) helperStringSnaps.Clear();

            AddLine(device, linesSnapTo, referenceNodePosition, snapPoint, SharpDX.Color.White);

            Vector3 vector2FixedSnapLine;

            if (Distances.LengthSquared2D(Vector3.Subtract(snapPoint, mainData.Defaults.DefaultRoute.fromPosition)) < Distances.LengthSquared2D(Vector3.Subtract(snapPoint, mainData.Defaults.DefaultRoute.toPosition)))
            {
                // Snap point closer to from position
                vector2FixedSnapLine = Vector3.Subtract(mainData.Defaults.DefaultRoute.toPosition, mainData.Defaults.DefaultRoute.fromPosition);
            }
            else
            {
                // Snap point closer to to position
                vector2FixedSnapLine = Vector3.Subtract(mainData.Defaults.DefaultRoute.fromPosition, mainData.Defaults.DefaultRoute.toPosition);
            }

            float fixedLengthSquared = Distances.LengthSquared2D(vector2FixedSnapLine);

            float vectorLengthReference;
            Vector3 vector2ToSnapTo = Vector3.Subtract(referenceNodePosition, snapPoint);

            vectorLengthReference = fixedLengthSquared;

            vectorLengthReference = System.Math.Min(vectorLengthReference, vector2ToSnapTo.LengthSquared());
            vectorLengthReference = (float)System.Math.Sqrt(vectorLengthReference);

            float perpLength = (float)System.Math.Max(1, System.Math.Min(15, System.Math.Sqrt(vectorLengthReference)));

            float lengthLineReference2D = vector2ToSnapTo.Length();
            float fixedLength2D = vector2FixedSnapLine.Length();

            if (lengthLineReference2D > 0 && fixedLength2D > 0)
            {
                // Generate new perpendicular line
                Vector3 v1 = Vector3.Add(snapPoint, Vector3.Multiply(vector2ToSnapTo, perpLength / lengthLineReference2D));
                Vector3 v2 = Vector3.Add(v1, Vector3.Multiply(vector2FixedSnapLine, perpLength / fixedLength2D));
                Vector3 v3 = Vector3.Add(v2, Vector3.Multiply(vector2ToSnapTo, -perpLength / lengthLineReference2D));

                AddLine(device, linesSnapTo, v1, v2, SharpDX.Color.White);
                AddLine(device, linesSnapTo, v2, v3, SharpDX.Color.White);
            }
        }

        /// <summary>
        /// Marks the default route's ends with two white stubs and writes drawingDirection halfway
        /// between the default route's start and the snap point.
        /// </summary>
        public void UpdateSnapTo(Device device, MainDataStructure mainData, Vector3 snapPoint, string drawingDirection)
        {
            lock (linesSnapTo) linesSnapTo.Clear();
            lock (helperStringSnaps) helperStringSnaps.Clear();

            Vector3 snapLine = Vector3.Subtract(snapPoint, mainData.Defaults.DefaultRoute.fromPosition);

            // If the snap point equals the default route's start, both lists are left empty.
            if (snapLine.Length() > 0)
            {
                // The stubs have a quarter of the snap line's length. One extends from the start
                // against the snap line and one from the end along it: with a snap line of
                // (4,0,0), v1 is the start minus (1,0,0) and v2 is the end plus (1,0,0).
                Vector3 v1 = Vector3.Add(mainData.Defaults.DefaultRoute.fromPosition, Vector3.Multiply(snapLine, -0.25f));
                Vector3 v2 = Vector3.Add(mainData.Defaults.DefaultRoute.toPosition, Vector3.Multiply(snapLine, 0.25f));
                Vector3 vC = Vector3.Add(mainData.Defaults.DefaultRoute.fromPosition, Vector3.Multiply(snapLine, 0.5f));

                AddLine(device, linesSnapTo, v1, mainData.Defaults.DefaultRoute.fromPosition, SharpDX.Color.White);
                AddLine(device, linesSnapTo, v2, mainData.Defaults.DefaultRoute.toPosition, SharpDX.Color.White);

                AddHelperString(helperStringSnaps, drawingDirection, vC);
            }
        }

        /// <summary>
        /// Same direction label as the overload above, but it draws the snapped-to route in green
        /// instead of the stubs. snapToRoute is dereferenced, so it must not be null whenever the
        /// snap point differs from the default start.
        /// </summary>
        public void UpdateSnapTo(Device device, MainDataStructure mainData, Vector3 snapPoint, RouteData snapToRoute, string drawingDirection)
        {
            lock (linesSnapTo) linesSnapTo.Clear();
            lock (helperStringSnaps) helperStringSnaps.Clear();

            Vector3 snapLine = Vector3.Subtract(snapPoint, mainData.Defaults.DefaultRoute.fromPosition);

            if (snapLine.Length() > 0)
            {
                Vector3 vC = Vector3.Add(mainData.Defaults.DefaultRoute.fromPosition, Vector3.Multiply(snapLine, 0.5f));

                AddLine(device, linesSnapTo, snapToRoute.fromPosition, snapToRoute.toPosition, SharpDX.Color.LightGreen);

                AddHelperString(helperStringSnaps, drawingDirection, vC);
            }
        }

        /// <summary>
        /// Draws the offset as a white line from the anchor, and offsetRoute shifted by that same
        /// offset vector in yellow. The offset length times conversionFactor is labelled, rounded,
        /// at the offset line's midpoint.
        /// </summary>
        public void UpdateSnapToOffsetRoute(Device device, Vector3 anchorPoint, Vector3 anchorPointOffset, RouteData offsetRoute, double conversionFactor)
        {
            lock (linesSnapTo) linesSnapTo.Clear();
            lock (helperStringSnaps) helperStringSnaps.Clear();

            AddLine(device, linesSnapTo, anchorPoint, anchorPointOffset, SharpDX.Color.White);

            Vector3 offsetVector = Vector3.Subtract(anchorPointOffset, anchorPoint);

            AddLine(device, linesSnapTo, Vector3.Add(offsetVector, offsetRoute.fromPosition), Vector3.Add(offsetVector, offsetRoute.toPosition), SharpDX.Color.Yellow);

            double dist1 = Vector3.Subtract(anchorPointOffset, anchorPoint).Length() * conversionFactor;
            AddHelperString(helperStringSnaps, dist1.ToString("0"), anchorPoint + Vector3.Multiply(Vector3.Subtract(anchorPointOffset, anchorPoint), 0.5f));
        }

        /// <summary>
        /// Draws one yellow line per route in the selection.
        /// </summary>
        public void UpdateSelected(Device device, MainDataStructure mainData)
        {
            lock (linesSelected) linesSelected.Clear();

            for (int i = 0; i < mainData.Selection.RouteCollection.Count; i++)
            {
                AddLine(device, linesSelected, mainData.Selection.RouteCollection[i].fromPosition, mainData.Selection.RouteCollection[i].toPosition, SharpDX.Color.Yellow);
            }
        }

        /// <summary>
        /// Takes the list's lock for each single add, so a clear and the adds that follow it are
        /// separate locked steps.
        /// </summary>
        private void AddLine(Device device, List<HelperLine> lines, Vector3 fromPosition, Vector3 toPosition, SharpDX.Color color)
        {
            lock (lines)
            {
                lines.Add(new HelperLine(device, fromPosition, toPosition, color));
            }
        }

        private void AddHelperString(List<HelperString> strings, string text, Vector3 position)
        {
            lock (strings)
            {
                HelperString helperString = new HelperString();
                helperString.text = text;
                helperString.position = position;

                strings.Add(helperString);
            }
        }

        /// <summary>
        /// Draws the lists in a fixed order, with the labels last so they sit over the lines.
        /// </summary>
        public void Render(Device device)
        {
            Render(device, linesDrawing, lineDrawing);
            Render(device, linesSelected, lineSelected);
            Render(device, linesSnapTo, lineSnapTo);
            Render(device, linesReferenceNode, lineReferenceNode);
            Render(device, linesModify, lineModify);

            Render(device, helperStringSnaps);
        }

        /// <summary>
        /// Converts each world-space line into viewport-relative pixel coordinates and draws it
        /// with the given D3DX Line.
        /// </summary>
        private void Render(Device device, List<HelperLine> lines, Line source3DLine)
        {
            Matrix projectionMatrix = ViewPoint.Instance.Projection;
            Matrix viewMatrix = ViewPoint.Instance.View;
            // The world matrix is identity because the helper positions are already in world
            // space.
            Matrix drawMatrix = Matrix.Identity;

            // The lock is held while drawing, so an Update on this list waits until the frame's
            // lines are drawn.
            lock (lines)
            {
                foreach (var helperLine in lines)
                {
                    Vector2[] lineVerts = new Vector2[2];
                    Vector3 position = Vector3.Project(helperLine.startPosition,
                                device.Viewport.X, device.Viewport.Y,
                                device.Viewport.Width, device.Viewport.Height, device.Viewport.MinDepth,
                                device.Viewport.MaxDepth, drawMatrix * viewMatrix * projectionMatrix);

                    // Vector3.Project returns coordinates that include the viewport origin, so the
                    // origin is subtracted. Y is also truncated to an integer.
                    lineVerts[0] = new Vector2(position.X - device.Viewport.X, (int)position.Y - device.Viewport.Y);

                    position = Vector3.Project(helperLine.endPosition,
                                device.Viewport.X, device.Viewport.Y,
                                device.Viewport.Width, device.Viewport.Height, device.Viewport.MinDepth,
                                device.Viewport.MaxDepth, drawMatrix * viewMatrix * projectionMatrix);

                    lineVerts[1] = new Vector2(position.X - device.Viewport.X, (int)position.Y - device.Viewport.Y);

                    source3DLine.Draw(lineVerts, helperLine.color);
                }
            }
        }

        /// <summary>
        /// Projects each label position inside the lock and draws the text centred on it.
        /// </summary>
        private void Render(Device device, List<HelperString> strings)
        {
            Matrix projectionMatrix = ViewPoint.Instance.Projection;
            Matrix viewMatrix = ViewPoint.Instance.View;
            Matrix drawMatrix = Matrix.Identity;

            lock (strings)
            {
                foreach (var helperString in strings)
                {
                    Vector3 position = Vector3.Project(helperString.position,
                                device.Viewport.X, device.Viewport.Y,
                                device.Viewport.Width, device.Viewport.Height, device.Viewport.MinDepth,
                                device.Viewport.MaxDepth, drawMatrix * viewMatrix * projectionMatrix);
                    // A 1×1 rectangle at the projected point together with NoClip lets the
                    // centring flags place the text around that point without clipping it.
                    font.DrawText(null, helperString.text, new SharpDX.Rectangle((int)position.X, (int)position.Y, 1, 1), FontDrawFlags.Center | FontDrawFlags.VerticalCenter | FontDrawFlags.NoClip, helperString.color.ToSharpDXColor());
                }
            }
        }
    }
}
