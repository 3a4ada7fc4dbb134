/*
 * Shows a route while it is being drawn. UpdateDrawingRoute rebuilds the route mesh from a
 * RouteData, copies its end positions and records which ends get a marker. Render then draws the
 * mesh and a ghost node at each chosen end. Both update overloads hold the lock on
 * typeof(RenderStructure) while they change these fields; Render reads them without taking that
 * lock.
 */
using TorraVia.D3D;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Routes;
using TorraVia.RenderStructures.Nodes;
using SharpDX;
using SharpDX.Direct3D9;

namespace TorraVia.RenderStructures.Routes
{
    public class DrawingRouteObject
    {
        private const int DEFAULT_ALPHA = 128;

        public bool isVisible;

        private Vector3 fromPosition;
        private Vector3 toPosition;
        
        private bool isDrawFromNode;
        private bool isDrawToNode;

        private RouteObject route;
        private NodeObject ghostNode;

        /// <summary>
        /// The route mesh and the ghost node are built with the same alpha constant. Both end
        /// positions stay at the origin until the first update.
        /// </summary>
        public DrawingRouteObject(SharpDX.Direct3D9.Device device)
        {
            route = new RouteObject(DEFAULT_ALPHA);

            ghostNode = new NodeObject(device, DEFAULT_ALPHA);

            fromPosition = new Vector3(0, 0, 0);
            toPosition = new Vector3(0, 0, 0);
        }

        /// <summary>
        /// Clears the old mesh and has routeData generate its vectors before the new mesh is built
        /// from it. This overload sets only isDrawToNode, so isDrawFromNode keeps its previous
        /// value.
        /// </summary>
        public void UpdateDrawingRoute(SharpDX.Direct3D9.Device device, bool isVisible, RouteData routeData, bool aDrawToNode)
        {
            lock (typeof(RenderStructure))
            {
                this.isVisible = isVisible;
                route.Clear();

                routeData.GenerateVectors();
                route.GenerateMesh(device, routeData);

                fromPosition = routeData.fromPosition;
                toPosition = routeData.toPosition;

                this.isDrawToNode = aDrawToNode;
            }
        }

        public void UpdateDrawingRoute(SharpDX.Direct3D9.Device device, bool isVisible, RouteData routeData, bool isDrawFromNode, bool isDrawToNode)
        {
            lock (typeof(RenderStructure))
            {
                this.isVisible = isVisible;
                route.Clear();

                routeData.GenerateVectors();
                route.GenerateMesh(device, routeData);

                fromPosition = routeData.fromPosition;
                toPosition = routeData.toPosition;

                this.isDrawFromNode = isDrawFromNode;
                this.isDrawToNode = isDrawToNode;
            }
        }

        public void Render(SharpDX.Direct3D9.Device device, Effect effect, Matrix viewMatrix, Vector3 drawPosition)
        {
            // The ghost node grows with the viewpoint's Z and is capped at 3. Z = 100 gives 0.01 +
            // 1.0 = 1.01, and any Z of 299 or more gives 3.
            ghostNode.scale = System.Math.Min(0.01f + ViewPoint.Instance.Position.Z * 0.01f, 3.0f);

            if (isVisible)
            {
                route.Render(device, effect, viewMatrix, drawPosition); 

                // A single NodeObject serves both ends: it is drawn at fromPosition and then again
                // at toPosition with the same scale.
                if (isDrawFromNode)
                {
                    ghostNode.Render(device, effect, viewMatrix, fromPosition);
                }

                 if (isDrawToNode)
                {
                    ghostNode.Render(device, effect, viewMatrix, toPosition);
                }
            }
        }
    }
}
