/*
 * Holds a horizontal ground plane at the height of ZeroPoint and snaps a view ray onto a square
 * grid lying on it. ClosestGridPoint picks a grid spacing from the viewer's height and unit
 * setting, and intersects the ray with the plane. It then rounds the hit point to the nearest grid
 * corner and returns that corner only if it lies within the snap radius. In every other case it
 * returns a point with Z set to float.MinValue, which callers can use to mean no snap.
 */
using System;
using SharpDX;

namespace TorraVia.DataStructures
{
    public class GroundPlaneData
    {
        #region Constructors
        public GroundPlaneData()
        {
            ZeroPoint = new Vector3(0, 0, 0);
        }
        #endregion

        #region Public Methods

        public Vector3 ZeroPoint;
        public float NorthAngle;

        public Vector3 ClosestGridPoint(float SnapRadius, bool UseImperial, Vector3 ViewPosition, Vector3 ViewLineDirection)
        {
            // Spacing grows in three bands of ViewPosition.Z (below 30, below 270, otherwise), so
            // a viewer higher up snaps to a coarser grid. The bands use absolute Z, not the height
            // above ZeroPoint.
            float GridStep = 1;
            if (ViewPosition.Z < 30)
            {
                if (UseImperial)
                {
                    GridStep = 0.9144f;
                }
                else
                {
                    GridStep = 1;
                }
            }
            else if (ViewPosition.Z < 270)
            {
                if (UseImperial)
                {
                    GridStep = 9.144f;
                }
                else
                {
                    GridStep = 10;
                }
            }
            else
            {
                if (UseImperial)
                {
                    GridStep = 402.336f;
                }
                else
                {
                    GridStep = 100;
                }

            }


            // find the line start and direction.
            Vector3 LineDirection = ViewLineDirection;
            // The direction is scaled so that its Z covers exactly the drop to the plane. Example:
            // position Z=10, plane Z=0, direction (1,0,-2) gives a factor of 5 and an offset of
            // (5,0,-10), so the hit is at position+(5,0,-10).
            if (ViewLineDirection.Z < 0 || ViewPosition.Z < this.ZeroPoint.Z)
            {
                LineDirection = Vector3.Multiply(LineDirection, -(ViewPosition.Z - this.ZeroPoint.Z) / ViewLineDirection.Z);
                LineDirection = LineDirection + ViewPosition;
            }
            else
            {
                // Here the ray starts above the plane and points level or upward, so it never
                // meets the plane.
                return new Vector3(0, 0, float.MinValue);
            }

   
            // Each of X and Y is rounded to the nearest multiple of GridStep. Example: X=14.9 with
            // a step of 10 gives 10. Math.Round uses banker's rounding, so an exact half such as
            // 2.5 rounds to 2.
            Vector3 ClosedPoint = new Vector3(GridStep*(float)Math.Round((double)(LineDirection.X/GridStep), 0), GridStep*(float)Math.Round((double)(LineDirection.Y / GridStep), 0), ZeroPoint.Z);
            // Squared distances are compared, which avoids a square root.
            if (Vector3.DistanceSquared(ClosedPoint, LineDirection) <= SnapRadius*SnapRadius)
                return ClosedPoint;
            else
                return new Vector3(0, 0, float.MinValue);
        }

        #endregion
    }
}
