/*
 * Holds one camera for a Direct3D9 scene: a position, a camera-to-world Orientation matrix with
 * its inverse View, and a Projection, plus helpers for picking, ground footprints, movement and
 * animated moves. SetViewPoint, UpdatePosition and UpdatePositionWithRotation each rebuild
 * Orientation and View together so they stay inverses of each other. Screen picking turns pixels
 * into world rays through Projection and Orientation, and the footprint methods cast those rays
 * through the viewport corners onto Z = 0 to get a visible circle or square. UpdateViewPoint is
 * the per-frame step: it advances any move begun by InitiateTransition, then rebuilds Projection
 * and sends world, view and projection to the device, so picking needs it to have run once. The
 * incremental movement methods clamp the position to a box around ZeroPoint, while SetViewPoint
 * places it as given.
 */
using System;
using System.Linq;
using SharpDX;

namespace TorraVia.RenderStructures
{
    /// <summary>
    /// Basic viewpoint class to represent the view and camera.
    /// </summary>
    public class ViewPoint
    {
        /// <summary>
        /// World-space camera location; UpdatePosition also writes it into Orientation as the
        /// translation row.
        /// </summary>
        public SharpDX.Vector3 Position;
        /// <summary>
        /// Per-call movement in camera axes; UpdatePosition turns it into world axes through
        /// Orientation's rotation and adds it with no time scaling. SetViewPoint resets it to zero.
        /// </summary>
        public SharpDX.Vector3 VelocityCamera;
        /// <summary>
        /// Per-call movement already in world axes, added after the camera-space part; SetViewPoint
        /// also zeroes it.
        /// </summary>
        public SharpDX.Vector3 VelocityWorld;
        /// <summary>
        /// Angles in radians, applied once per UpdatePosition call: pitch about the camera right
        /// axis, yaw about camera up, roll about camera forward, and YawVelocityZ about the world Z
        /// axis.
        /// </summary>
        public float YawVelocity, YawVelocityZ, PitchVelocity, RollVelocity;
        /// <summary>
        /// Camera-to-world matrix, the inverse of View: rows 1 to 3 are the camera right, up and
        /// forward directions in world space and row 4 is the position.
        /// </summary>
        public SharpDX.Matrix Orientation;
        /// <summary>
        /// World-to-camera matrix sent to the device in UpdateViewPoint.
        /// </summary>
        public SharpDX.Matrix View;
        /// <summary>
        /// Perspective matrix from UpdateViewPoint; GetDirectionFromScreenCoords divides by its M11
        /// and M22, so it must be built before picking.
        /// </summary>
        public SharpDX.Matrix Projection;

        /// <summary>
        /// View times Projection, taking world points to clip space in SharpDX row-vector order;
        /// refreshed only by UpdateViewPoint.
        /// </summary>
        public SharpDX.Matrix CompositeViewMatrix;

        /// <summary>
        /// Limits on each axis offset from ZeroPoint, applied by BoundVector(Vector3). MIN_Z and
        /// MAX_Z also serve as the near and far distances in GetCorners.
        /// </summary>
        public float MIN_X = -1500.0f;
        public float MAX_X = 1500.0f;
        public float MIN_Y = -1500.0f;
        public float MAX_Y = 1500.0f;
        public float MIN_Z = 1.5f;
        public float MAX_Z = 20000.0f;

        /* The aspect ratio for calculating projection */
        public float aspectRatio = 1.0f;

        /* Keeps track of transition property */
        public bool isTransitioning;
        /// <summary>
        /// Endpoints of the transition interpolation; the start look-at is the ground point under
        /// the screen centre when InitiateTransition runs.
        /// </summary>
        private Vector3 StartPosition;
        private Vector3 StartLookAt;
        private Vector3 TargetPosition;
        private Vector3 TargetLookAt;

        private long LastPositionUpdate;

        private DateTime StartTransitionTime;
        /// <summary>
        /// HPT measures time since the transition began, for the abort test; HPT2 is restarted each
        /// frame to time one frame interval.
        /// </summary>
        private Utils.HighPerformanceTimer HPT;
        private Utils.HighPerformanceTimer HPT2;
        /// <summary>
        /// 1-based frame counter of the current transition; it also indexes FrameRates.
        /// </summary>
        private long TransitionFrame = 1;
        /// <summary>
        /// Frames per timer unit. With the defaults a transition spans 0.06 * 600 = 36 frames until
        /// the first finished transition replaces this with a measured value.
        /// </summary>
        private double AverageFrameRate = 0.06;
        /// <summary>
        /// Transition length in the timer's units; the frame count is AverageFrameRate times this.
        /// </summary>
        public double TransitionDuration = 10 * 60d;
        /// <summary>
        /// Elapsed-time limit after which UpdateTransition jumps straight to the target.
        /// </summary>
        public double MaxTransitionDuration = 50 * 60d;
        /// <summary>
        /// Frame intervals from HPT2 recorded during a transition and reduced to AverageFrameRate
        /// when it ends.
        /// </summary>
        private double[] FrameRates;

        /// <summary>
        /// Origin of the clamping box used by BoundVector(Vector3); ResetViewPoint leaves it
        /// unchanged.
        /// </summary>
        public Vector3 ZeroPoint;

        /* Singleton implementation of viewpoint */
        private static ViewPoint instance;
        /// <summary>
        /// Created lazily on first access. The constructor is public, so other instances can exist,
        /// but UpdateViewPoint and GetCorners read aspectRatio from this shared instance.
        /// </summary>
        public static ViewPoint Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ViewPoint();
                }
                return instance;
            }
        }

        /// <summary>
        /// ResetViewPoint with azimuth 90 gives a rotation angle of zero for the offset (0, -300,
        /// 100) around the origin, and the camera aims at the origin.
        /// </summary>
        public ViewPoint()
        {
            ResetViewPoint(new Vector3(0f, 0f, 0f), 90f);        
            HPT = new Utils.HighPerformanceTimer();
            HPT2 = new Utils.HighPerformanceTimer();
        }

        /// <summary>
        /// A method to calculate the X,Y point that the mouse x, y intercepts the X,Y plane at Z=Height.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <returns></returns>
        public Vector3 GetXYInterceptFromScreenCoords(SharpDX.Direct3D9.Device device, float X, float Y, float Height)
        {
            // The ray is not normalised; only its direction and the sign of its Z matter here.
            Vector3 dir = GetDirectionFromScreenCoords(device, X, Y);
            // No hit when the camera is below the plane and the ray points down, above it and the
            // ray points up, or the ray is level. A null device also ends here because its
            // direction is zero.
            if (Position.Z < Height && dir.Z < 0.0 || (Position.Z > Height && dir.Z > 0.0) || dir.Z == 0)
            {
                return new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            }
            else
            {
                // Scales the ray so its Z change equals Height minus Position.Z. Example: camera
                // at Z 100, Height 0 and dir.Z -0.5 give factor 200, so the ray drops 100 units
                // onto the plane. Z is then set exactly to Height to remove rounding.
                dir = Vector3.Multiply(dir, -(Position.Z - Height) / (dir.Z));
                dir = dir + Position;
                dir.Z = Height;
                return dir;
            }
        }
       



        /// <summary>
        /// Ground-plane (Z = 0) version that signals a miss with Vector3.Zero instead of MaxValue;
        /// the footprint methods test for Zero.
        /// </summary>
        public Vector3 GetXYInterceptFromScreenCoords(SharpDX.Direct3D9.Device device, float X, float Y)
        {
            Vector3 dir = GetDirectionFromScreenCoords(device, X, Y);
            // Only a downward ray reaches the ground from above; the factor -Position.Z / dir.Z
            // then brings the hit's Z to zero.
            if (dir.Z < 0)
            {
                dir = Vector3.Multiply(dir, -(Position.Z) / (dir.Z));
                dir = dir + Position;
            }
            else // At or above the horizon make no sense to find the xy interception
            {
                dir = Vector3.Zero;
            }
            return dir;
        }

        /// <summary>
        /// Calculates the a 3d direction projecting through the screen point
        /// </summary>
        /// <param name="device"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <returns></returns>
        public Vector3 GetDirectionFromScreenCoords(SharpDX.Direct3D9.Device device, float X, float Y)
        {
            if (device == null)
            {
                return new SharpDX.Vector3(0, 0, 0);
            }
          
            // Maps the pixel to normalised device coordinates in [-1, 1] relative to the viewport,
            // flipping Y because screen Y grows downward, and divides by the projection scale to
            // get view-space slopes at depth 1. Example: with the pi/4 field of view M22 is about
            // 2.414, so the top edge gives V.Y of about 0.414; the screen centre gives (0, 0, 1).
            SharpDX.Vector3 V = new SharpDX.Vector3((((2.0f * (X - device.Viewport.X) / device.Viewport.Width) - 1) / Projection.M11), -(((2.0f * (Y - device.Viewport.Y) / device.Viewport.Height) - 1) / Projection.M22), 1);
            // The viewpoint of course is on the zero plane. 
            // Transform the screen space pick ray into 3D space
            SharpDX.Matrix M = Orientation;
            Vector3 Dir = Vector3.Zero;
            // Multiplies V by Orientation's 3x3 rotation in row-vector order, so view-space (0, 0,
            // 1) becomes the camera forward row; translation is left out because this is a
            // direction.
            Dir.X = V.X * M.M11 + V.Y * M.M21 + V.Z * M.M31;
            Dir.Y = V.X * M.M12 + V.Y * M.M22 + V.Z * M.M32;
            Dir.Z = V.X * M.M13 + V.Y * M.M23 + V.Z * M.M33;
            return Dir;
                       
        }

        /// <summary>
        /// Returns { centre X, centre Y, radius } of a ground circle that covers the view.
        /// </summary>
        public float[] GetViewCircle(SharpDX.Direct3D9.Device device, float MinRadius)
        {
            float[] center = new float[3];            
            // The corner distance cap is 600, or ten times the camera height when it is below 100,
            // but never under MinRadius; height 40 gives 400.
            float maxradius = 600.0f;            
            if (Position.Z < 100.0f) maxradius = Math.Max(MinRadius,Position.Z*10.0f);

            center[0] = Position.X;
            center[1] = Position.Y;
            // Fallback when the corners cannot be found: the camera's XY, or the centre-screen
            // ground hit below, with radius MinRadius.
            center[2] = MinRadius;

            Vector3 newcenter = GetXYInterceptFromScreenCoords(device, device.Viewport.X + device.Viewport.Width / 2f, device.Viewport.Y + device.Viewport.Height / 2f);
            if (newcenter != Vector3.Zero)
            {
                center[0] = newcenter.X;
                center[1] = newcenter.Y;
            }
                
            // A top corner ray that misses the ground is retried 10 pixels above the bottom edge,
            // so the viewport must be taller than 20 pixels for that row to lie inside it.
            int offsety = 10;
            /* calculate the rest */            
            Vector3 bottomleft = GetXYInterceptFromScreenCoords(device, device.Viewport.X, device.Viewport.Y + device.Viewport.Height);
            Vector3 bottomright = GetXYInterceptFromScreenCoords(device, device.Viewport.X + device.Viewport.Width, device.Viewport.Y + device.Viewport.Height);
            Vector3 topleft = GetXYInterceptFromScreenCoords(device, device.Viewport.X, device.Viewport.Y);
            Vector3 topright = GetXYInterceptFromScreenCoords(device, device.Viewport.X + device.Viewport.Width, device.Viewport.Y);
            // Both bottom rays must hit the ground; otherwise the fallback circle is returned.
            if (bottomleft != Vector3.Zero && bottomright != Vector3.Zero && device.Viewport.Height > 2 * offsety)
            {
                // A retried top corner is pushed at least 300 units from its bottom corner, while
                // a direct hit needs only 100; both are capped at maxradius. BoundVector tests the
                // minimum first, so 300 wins when maxradius is smaller, e.g. height 20 with
                // MinRadius 50 gives a cap of 200.
                if (topleft == Vector3.Zero)
                {
                    topleft = GetXYInterceptFromScreenCoords(device, device.Viewport.X, device.Viewport.Y + device.Viewport.Height - offsety);
                    if (topleft != Vector3.Zero)
                    {
                        topleft = BoundVector(bottomleft,topleft,300.0f,maxradius);                        
                    }
                }
                else
                {
                    topleft = BoundVector(bottomleft, topleft, 100.0f, maxradius);
                }
                if (topright == Vector3.Zero)
                {
                    topright = GetXYInterceptFromScreenCoords(device, device.Viewport.X + device.Viewport.Width, device.Viewport.Y + device.Viewport.Height - offsety);

                    if (topright != Vector3.Zero)
                    {
                        topright = BoundVector(bottomright, topright, 300.0f, maxradius);
                    } 
                }
                else
                {
                    topright = BoundVector(bottomright, topright, 100.0f, maxradius);
                }

                // If either top corner still missed, the centre-screen fallback stands.
                if (topright != Vector3.Zero && topleft != Vector3.Zero)
                {                      
                    // The centre is the mean of the four ground corners; the radius grows from
                    // MinRadius to reach the farthest corner, so it never drops below MinRadius.
                    newcenter = new Vector3((bottomleft.X + bottomright.X + topleft.X + topright.X) / 4, (bottomleft.Y + bottomright.Y + topleft.Y + topright.Y) / 4, 0);
                   

                    center[0] = newcenter.X;
                    center[1] = newcenter.Y;
                    center[2] = Math.Max(center[2], Vector3.Subtract(bottomleft, newcenter).Length());
                    center[2] = Math.Max(center[2], Vector3.Subtract(bottomright, newcenter).Length());
                    center[2] = Math.Max(center[2], Vector3.Subtract(topleft, newcenter).Length());
                    center[2] = Math.Max(center[2], Vector3.Subtract(topright, newcenter).Length());
                    
                }
            }

            return center;
        }

        /// <summary>
        /// Like GetViewCircle, but returns { centre X, centre Y, width, height } and uses fixed
        /// distance limits: 300 to 400 for a retried top corner, 100 to 600 for a direct hit.
        /// </summary>
        public float[] GetViewRectangle(SharpDX.Direct3D9.Device device, float MaxDistance, float Offset)
        {
            float[] center = new float[4];
            // Fallback is a square of side Offset centred on the camera (or centre-screen) ground
            // point.
            center[0] = Position.X;
            center[1] = Position.Y;
            center[2] = Offset;
            center[3] = Offset;

            Vector3 newcenter = GetXYInterceptFromScreenCoords(device, device.Viewport.X + device.Viewport.Width / 2f, device.Viewport.Y + device.Viewport.Height / 2f);
            if (newcenter != Vector3.Zero)
            {
                center[0] = newcenter.X;
                center[1] = newcenter.Y;
            }

            int offsety = 10;
            /* calculate the rest */
            Vector3 bottomleft = GetXYInterceptFromScreenCoords(device, device.Viewport.X, device.Viewport.Y + device.Viewport.Height);
            Vector3 bottomright = GetXYInterceptFromScreenCoords(device, device.Viewport.X + device.Viewport.Width, device.Viewport.Y + device.Viewport.Height);
            Vector3 topleft = GetXYInterceptFromScreenCoords(device, device.Viewport.X, device.Viewport.Y);
            Vector3 topright = GetXYInterceptFromScreenCoords(device, device.Viewport.X + device.Viewport.Width, device.Viewport.Y);
            // Same gating as GetViewCircle: both bottom rays must hit and the viewport must be
            // taller than 20 pixels.
            if (bottomleft != Vector3.Zero && bottomright != Vector3.Zero && device.Viewport.Height > 2 * offsety)
            {
                if (topleft == Vector3.Zero)
                {
                    topleft = GetXYInterceptFromScreenCoords(device, device.Viewport.X, device.Viewport.Y + device.Viewport.Height - offsety);
                    if (topleft != Vector3.Zero)
                    {
                        topleft = BoundVector(bottomleft, topleft, 300.0f, 400.0f);
                    }
                }
                else
                {
                    topleft = BoundVector(bottomleft, topleft, 100.0f, 600.0f);
                }
                if (topright == Vector3.Zero)
                {
                    topright = GetXYInterceptFromScreenCoords(device, device.Viewport.X + device.Viewport.Width, device.Viewport.Y + device.Viewport.Height - offsety);

                    if (topright != Vector3.Zero)
                    {
                        topright = BoundVector(bottomright, topright, 300.0f, 400.0f);
                    }
                }
                else
                {
                    topright = BoundVector(bottomright, topright, 100.0f, 600.0f);
                }

                if (topright != Vector3.Zero && topleft != Vector3.Zero)
                {
                    // Axis-aligned bounding box of the four ground corners.
                    float xLeft = Min4(bottomleft.X,bottomright.X,topleft.X,topright.X);
                    float yLeft = Min4(bottomleft.Y, bottomright.Y, topleft.Y, topright.Y);
                    float xRight = Max4(bottomleft.X, bottomright.X, topleft.X, topright.X);
                    float yRight = Max4(bottomleft.Y, bottomright.Y, topleft.Y, topright.Y);

                    center[0] = (xRight + xLeft) / 2;
                    center[1] = (yRight + yLeft) / 2;
                    
                    // Width and height both take the larger box side, so the result is a square; a
                    // box 300 wide and 500 tall gives 500 by 500.
                    center[2] = Math.Max(xRight - xLeft, yRight - yLeft);
                    center[3] = Math.Max(xRight - xLeft, yRight - yLeft);
                    
                }
            }

            return center;
        }


        /// <summary>
        /// Moves EndPoint along the XY line from StartingPoint so their distance lies in
        /// [MinLength, MaxLength]; clamped results get Z 0, while an unchanged EndPoint keeps its
        /// own Z. Example: start (0, 0), end (0, 50), limits 100 to 600 give (0, 100).
        /// </summary>
        private Vector3 BoundVector(Vector3 StartingPoint, Vector3 EndPoint, float MinLength, float MaxLength)
        {
            Vector3 Direction = new SharpDX.Vector3(EndPoint.X - StartingPoint.X, EndPoint.Y - StartingPoint.Y, 0);
            float l = Vector3.Distance(Direction, Vector3.Zero);
            if (l < MinLength)
            {
                return new SharpDX.Vector3(StartingPoint.X + MinLength * Direction.X / l, StartingPoint.Y + MinLength * Direction.Y / l, 0);
            }
            else if (l > MaxLength)
            {
                return new SharpDX.Vector3(StartingPoint.X + MaxLength * Direction.X / l, StartingPoint.Y + MaxLength * Direction.Y / l, 0);

            }
            else
            {
                return EndPoint;
            }

        }
        /// <summary>
        /// Smallest and largest of four values, used for the footprint bounding box.
        /// </summary>
        public float Min4(float X1, float X2, float X3, float X4)
        {
            return Math.Min(X1, Math.Min(X2, Math.Min(X3, X4)));
        }
        public float Max4(float X1, float X2, float X3, float X4)
        {
            return Math.Max(X1, Math.Max(X2, Math.Max(X3, X4)));
        }
        /// <summary>
        /// Horizontal heading of the camera: the forward row of Orientation with Z dropped and
        /// rescaled to length 1. Looking straight up or down leaves no horizontal part, so +X is
        /// returned.
        /// </summary>
        public Vector3 GetXYUnitVector()
        {
            if (Orientation.M31 != 0 || Orientation.M32 != 0)
            {
                float l = (float)Math.Sqrt(Orientation.M31 * Orientation.M31 + Orientation.M32 * Orientation.M32);
                return new Vector3(Orientation.M31 / l, Orientation.M32 / l, 0);
            }
            else
            {
                return new Vector3(1, 0, 0);
            }
        }
        /// <summary>
        /// Places the camera at (0, -300, 100) from the given point, turned in the XY plane by
        /// NorthAzimuth minus 90 degrees in radians, and aims it at that point. The parameter hides
        /// the field of the same name, so the clamping origin is not changed.
        /// </summary>
        public void ResetViewPoint(Vector3 ZeroPoint, float NorthAzimuth)
        {
            Vector3 VP = new Vector3(0, -300, 100);
            VP = TorraVia.Utils.Vectors.RotateVectorXY(VP, (float)((NorthAzimuth - 90.0f) * Math.PI / 180.0f), true);
            SetViewPoint(Vector3.Add(VP, ZeroPoint), ZeroPoint);
        }

        /// <summary>
        /// Default up is +Y, used only when the camera is directly above or below the target.
        /// </summary>
        public void SetViewPoint(Vector3 VPPosition, Vector3 VPLookAt)
        {
            SetViewPoint(VPPosition, VPLookAt, new Vector3(0, 1.0f, 0));
        }
        public void SetViewPoint(Vector3 VPPosition, Vector3 VPLookAt, Vector3 VectorUP)
        {
            Position = VPPosition;
            VelocityCamera = new Vector3(0, 0, 0);
            VelocityWorld = new Vector3(0, 0, 0);

            Vector3 actualUp;
            // Z-up fails in LookAtLH when the view line is vertical, since up would then be
            // parallel to it; the caller's up is used when the XY offset is under 0.0001.
            if (Math.Abs(VPPosition.X - VPLookAt.X) + Math.Abs(VPPosition.Y - VPLookAt.Y) > 0.0001f) // Use the Z axis as up unless looking straight down.
            {
                actualUp = new Vector3(0, 0, 1);
            }
            else
            {
                actualUp = VectorUP;
            }
            // LookAtLH gives the world-to-camera matrix; View keeps it and Orientation is inverted
            // into camera-to-world. Position is not clamped here.
            Orientation = SharpDX.Matrix.LookAtLH(VPPosition, VPLookAt, actualUp);
            View = Orientation;
            Orientation.Invert();
        }
        /// <summary>
        /// Uses the viewport's width over height as aspect ratio and a far plane of 8000.
        /// </summary>
        public void UpdateViewPoint(SharpDX.Direct3D9.Device device)
        {
            UpdateViewPoint(device, (float)device.Viewport.Width / (float)device.Viewport.Height, 8000.0f);
        }

        public void UpdateViewPoint(SharpDX.Direct3D9.Device device, float MaxZ)
        {
            UpdateViewPoint(device, (float)device.Viewport.Width / (float)device.Viewport.Height, MaxZ);
        }

        public void UpdateViewPoint(SharpDX.Direct3D9.Device device, float newAspectRatio, float MaxZ)
        {

            // Runs before the matrices are built, so the device receives this frame's transition
            // step.
            UpdateTransition();
            aspectRatio = newAspectRatio;
            device.SetTransform(SharpDX.Direct3D9.TransformState.World, SharpDX.Matrix.Identity);            
            // Forty-five degree vertical field of view with the near plane at 1; these planes are
            // separate from the MIN_Z and MAX_Z used by GetCorners.
            Projection = SharpDX.Matrix.PerspectiveFovLH((float)(Math.PI / 4), Instance.aspectRatio, 1, MaxZ);
            device.SetTransform(SharpDX.Direct3D9.TransformState.Projection, Projection);
            device.SetTransform(SharpDX.Direct3D9.TransformState.View, View);
            CompositeViewMatrix = Matrix.Multiply(View, Projection);
        }

        /// <summary>
        /// Advances one step: moves by the velocities, clamps, then rotates by the angular
        /// velocities and rebuilds Orientation and View. Nothing scales by elapsed time, so speed
        /// depends on how often it is called.
        /// </summary>
        public void UpdatePosition()
        {
            /* Add the Camera speed */
            Vector3 CameraMovement = new Vector3();
            CameraMovement = Vector3.Add(CameraMovement, VelocityCamera);
            // TransformNormal applies only Orientation's rotation, turning camera-axis velocity
            // into world axes; VelocityCamera (0, 0, 5) moves five units along the camera forward.
            CameraMovement = Vector3.TransformNormal(CameraMovement, Orientation);
            Position = Vector3.Add(Position, CameraMovement);
            /* Add the World speed */
            Position = Vector3.Add(Position, VelocityWorld);


            // Clamped before the rotation so the translation written into Orientation is inside
            // the bounds.
            Position = BoundVector(Position);
            /* Further calculations of specific rotation embodiment */
            Vector3 right = new Vector3(Orientation.M11, Orientation.M12, Orientation.M13);
            Vector3 up = new Vector3(Orientation.M21, Orientation.M22, Orientation.M23);
            Vector3 front = new Vector3(Orientation.M31, Orientation.M32, Orientation.M33);
            Vector3 vertical = new Vector3(0, 0, 1); // Always the Z axis, separating the Z axis from the camera rotational speed

            // Translation is stripped so the rotations turn about the camera position rather than
            // the world origin; it is added back from Position below.
            SharpDX.Matrix OldOrientation = GetRotation(Orientation);
            SharpDX.Matrix rot;
            rot = SharpDX.Matrix.RotationAxis(right, PitchVelocity);
            // Right-multiplying rotates each axis row about the given world-space direction,
            // applying the rotations in order.
            OldOrientation = SharpDX.Matrix.Multiply(OldOrientation, rot);
            rot = SharpDX.Matrix.RotationAxis(up, YawVelocity);
            OldOrientation = SharpDX.Matrix.Multiply(OldOrientation, rot);
            rot = SharpDX.Matrix.RotationAxis(front, RollVelocity);



            OldOrientation = SharpDX.Matrix.Multiply(OldOrientation, rot);
            // Turning about world Z changes heading without tilting the horizon, unlike
            // YawVelocity, which turns about the camera's own up.
            rot = SharpDX.Matrix.RotationAxis(vertical, YawVelocityZ); // YAW around the z axis. 
            OldOrientation = SharpDX.Matrix.Multiply(OldOrientation, rot);

            SharpDX.Matrix tran = SharpDX.Matrix.Identity;


            tran = SharpDX.Matrix.Translation(Position);
            // Concatenate the rotation matrix and translation matrix
            Orientation = OldOrientation;
            // Orientation becomes rotation then translation, camera-to-world, and View its
            // inverse; ViewMatrix holds the camera-to-world copy so Orientation can be restored
            // after the in-place inversion.
            Orientation = SharpDX.Matrix.Multiply(Orientation, tran);
            SharpDX.Matrix ViewMatrix = Orientation;

            Orientation.Invert();// Invert to get the view matrix

            View = Orientation;
            Orientation = ViewMatrix;

        }

        /// <summary>
        /// Extracts the matrix left after removing Translation.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        private Matrix GetRotation(Matrix M)
        {
            Matrix q = new Matrix();
            q = M;
            q.M41 = 0;
            q.M42 = 0;
            q.M43 = 0;
            q.M44 = 1; // Make the translation zero
            return q;
        }
        /// <summary>
        /// Moves the position in the XY plane and recalculates the orientation.
        /// </summary>
        /// <param name="dX"></param>
        /// <param name="dY"></param>
        public void UpdatePositionWithMovement(float dX, float dY)
        {
            Position.X += dX;
            Position.Y += dY;

            Position = BoundVector(Position);

            // UpdatePosition also applies the current velocities and angular velocities and clamps
            // again, so this is not a pure shift when those are nonzero.
            UpdatePosition(); // Update the rest of the position (this calculates the orientation)

        }

        public Vector3 GetDirectionCenterScreen()
        {
            // Forward row of Orientation: the world direction through the screen centre.
            return new Vector3(Orientation.M31, Orientation.M32, Orientation.M33);            
        }

        /// <summary>
        /// Returns the ground point (Z = 0) under the screen centre; InitiateTransition takes it as
        /// the starting look-at.
        /// </summary>
        public Vector3 GetXYPointCenterScreen()
        {
            Vector3 right = new Vector3(Orientation.M11, Orientation.M12, Orientation.M13);
            Vector3 up = new Vector3(Orientation.M21, Orientation.M22, Orientation.M23);
            Vector3 front = new Vector3(Orientation.M31, Orientation.M32, Orientation.M33);
            Vector3 axis = front;
            Vector3 curpt = new Vector3(0, 0, 0);
            // Looking down: forward is scaled so its Z change cancels the camera height; height
            // 100 and front.Z -0.5 give factor 200.
            if (front.Z < -0.00001)
            {
                axis = Vector3.Multiply(axis, -Position.Z / front.Z);
                
                axis = axis + Position;
                



                axis.Z = 0;

            }
            else
            {
                if (front.Z < -0.00001)
                {
                    axis = Vector3.Multiply(axis, -Position.Z / -front.Z);
                }
                else
                {
                    // For a level or upward view the forward vector is scaled by -Position.Z /
                    // 0.1, which is -1000 at height 100, and flattened onto Z = 0.
                    axis = Vector3.Multiply(axis, -Position.Z / 0.1f);
                }
               
                axis = axis + Position;
                axis.Z = 0;
            }

            return axis;
        }

        /// <summary>
        /// Orbits the camera around the ground point it looks at: dX turns about the camera up axis
        /// and dY about the camera right axis, both in radians, and the camera is then re-aimed at
        /// that point with Z up.
        /// </summary>
        public void UpdatePositionWithRotation(float dX, float dY)
        {
            Vector3 right = new Vector3(Orientation.M11, Orientation.M12, Orientation.M13);
            Vector3 up = new Vector3(Orientation.M21, Orientation.M22, Orientation.M23);
            Vector3 front = new Vector3(Orientation.M31, Orientation.M32, Orientation.M33);
            Vector3 axis = front;
            Vector3 middlepoint = Vector3.Zero;
            // middlepoint is the offset from the camera to the pivot, and axis is the pivot itself
            // with Z forced to 0.
            if (front.Z < 0.0f)
            {
                axis = Vector3.Multiply(axis, -Position.Z / front.Z);
                middlepoint = axis;
                axis = Vector3.Add(axis, Position);                

                axis.Z = 0;

            }
            else
            {
                // For an upward view the factor Position.Z / front.Z is used; a level view falls
                // back to the fixed divisor 0.1.
                if (front.Z != 0)
                {
                    axis = Vector3.Multiply(axis, -Position.Z / -front.Z);
                }
                else
                {
                    axis = Vector3.Multiply(axis, -Position.Z / 0.1f);
                }
                middlepoint = axis;
                axis = Vector3.Add(axis, Position);
                axis.Z = 0;
            }

            float newradX = dX;
            SharpDX.Matrix rot = SharpDX.Matrix.RotationAxis(up, newradX);

            float newradY = dY;
            SharpDX.Matrix rotY = SharpDX.Matrix.RotationAxis(right, newradY);

            // Yaw about up followed by pitch about right, combined in row-vector order.
            rot = SharpDX.Matrix.Multiply(rot, rotY);
            Vector3 newpos = middlepoint;
            // Multiplies middlepoint by the transpose of rot, which for a rotation is its inverse,
            // and negates it to get the pivot-to-camera offset; only rotation is applied, so the
            // camera keeps its distance from the pivot until clamping.
            newpos.X = -(middlepoint.X * rot.M11 + middlepoint.Y * rot.M12 + middlepoint.Z * rot.M13);
            newpos.Y = -(middlepoint.X * rot.M21 + middlepoint.Y * rot.M22 + middlepoint.Z * rot.M23);
            newpos.Z = -(middlepoint.X * rot.M31 + middlepoint.Y * rot.M32 + middlepoint.Z * rot.M33);

            newpos = Vector3.Add(newpos, axis);

            this.Position = newpos;
            Position = BoundVector(Position);
            // Rebuilt with LookAtLH instead of rotating Orientation, so any roll is dropped and Z
            // stays up.
            this.Orientation = SharpDX.Matrix.LookAtLH(Position, axis, new Vector3(0, 0, 1));
            View = Orientation;
            Orientation.Invert();
        }

        /// <summary>
        /// Clamps each coordinate's offset from ZeroPoint into its MIN/MAX range. Example: with
        /// ZeroPoint at the origin, (2000, 0, 0.5) becomes (1500, 0, 1.5).
        /// </summary>
        public Vector3 BoundVector(Vector3 aVector)
        {

            aVector.X = ZeroPoint.X + Math.Max(Math.Min(aVector.X - ZeroPoint.X, MAX_X), MIN_X);
            aVector.Y = ZeroPoint.Y + Math.Max(Math.Min(aVector.Y - ZeroPoint.Y, MAX_Y), MIN_Y);
            aVector.Z = ZeroPoint.Z + Math.Max(Math.Min(aVector.Z - ZeroPoint.Z, MAX_Z), MIN_Z);
            return aVector;
        }

        /// <summary>
        /// Starts an animated move from the current position and centre ground point to the given
        /// targets; UpdateViewPoint then advances it once per call through UpdateTransition.
        /// </summary>
        public void InitiateTransition(Vector3 toPosition, Vector3 toLookAt)
        {
            StartPosition = Position;
            StartLookAt = GetXYPointCenterScreen();
            TargetPosition = toPosition;
            TargetLookAt = toLookAt;
            isTransitioning = true;
            LastPositionUpdate = System.Environment.TickCount;
            StartTransitionTime = DateTime.Now;


            HPT.Start();
            HPT2.Start();
            // Restarts at frame 1 with a fresh zero-filled interval buffer, so readings from an
            // earlier move are not reused.
            TransitionFrame = 1;
            FrameRates = new double[100]; // Specify how many we want the rolling average to calculate            
        }

        public void UpdateTransition()
        {
            if (!isTransitioning) return;
            /* See if we are done transitioning */
            bool Done = false;
            // Elapsed time since InitiateTransition; a value above MaxTransitionDuration or below
            // zero ends the move at once.
            double time = HPT.GetCurrentElapsed();
            if (time > MaxTransitionDuration || time < 0)
            {
                Done = true;
            }
            else
            {

                // Only the first FrameRates.Length intervals are recorded; slot TransitionFrame - 1
                // receives the time since the previous frame before the interval timer restarts.
                if (TransitionFrame <= FrameRates.Length)
                {
                    FrameRates[TransitionFrame - 1] = HPT2.GetCurrentElapsed();
                    HPT2.Stop();
                    HPT2.Start();
                }
                // Fraction of the move done, counted in frames, not elapsed time. With rate 0.06
                // and duration 600 the move takes 36 frames: frame 18 gives 0.5, halfway between
                // start and target.
                float times = (float)(TransitionFrame / (AverageFrameRate * TransitionDuration));
                if (times < 1.000000)
                {
                    TransitionFrame++;
                    Vector3 newpos = Vector3.Add(StartPosition, Vector3.Multiply(Vector3.Subtract(TargetPosition, StartPosition), times));
                    Vector3 newlookat = Vector3.Add(StartLookAt, Vector3.Multiply(Vector3.Subtract(TargetLookAt, StartLookAt), times));
                    // SetViewPoint rebuilds both matrices from the interpolated points and zeroes
                    // the velocities each frame, so manual motion is cancelled while a move runs.
                    SetViewPoint(newpos, newlookat); //a manual set function to update the view matrices
                }
                else
                {
                    Done = true;
                }
            }

            // On finish or abort, snaps exactly onto the target, stops both timers, and sets
            // AverageFrameRate to the reciprocal of the truncated average interval, so the next
            // move's frame count follows the measured frame rate.
            if (Done)
            {

                SetViewPoint(TargetPosition, TargetLookAt);
                isTransitioning = false;
                HPT.Stop();
                HPT2.Stop();
                // Update the average frame rate
                AverageFrameRate = 1 / TorraVia.Utils.Statistics.GetTruncatedAverage(FrameRates, 15, true);

            }
        }

        /// <summary>
        /// Calculates the corners of the view frustum between the planes at MIN_Z and MAX_Z to cull the range of things that can be rendered. 
        /// </summary>
        /// <param name="corners"></param>
        public void GetCorners(out Vector3[] corners)
        {
            // Fills eight world-space corners: 0 to 3 on the near plane at distance MIN_Z and 4 to
            // 7 on the far plane at MAX_Z, each set ordered top-left, top-right, bottom-right,
            // bottom-left.
            corners = new Vector3[8];
            Vector3 pos = Position;
            Vector3 look = GetLookAt();
            Vector3 right = GetRight();
            Vector3 up = GetUp();

            // Same 45 degree field of view as UpdateViewPoint, with the aspect ratio stored on
            // Instance.
            float fov = (float)(Math.PI / 4);

            // Plane height is 2 * tan(fov / 2) * distance: about 1.24 at MIN_Z 1.5 and about 16569
            // at MAX_Z 20000.
            float minHeight = 2 * (float)(Math.Tan(fov / 2)) * MIN_Z;
            float minWidth = minHeight * Instance.aspectRatio;
            float maxHeight = 2 * (float)(Math.Tan(fov / 2)) * MAX_Z;
            float maxWidth = maxHeight * Instance.aspectRatio;

            Vector3 nearCenter = pos + look * MIN_Z;

            corners[0] = nearCenter + up * (minHeight / 2) - right * (minWidth / 2);
            corners[1] = nearCenter + up * (minHeight / 2) + right * (minWidth / 2);
            corners[2] = nearCenter - up * (minHeight / 2) + right * (minWidth / 2);
            corners[3] = nearCenter - up * (minHeight / 2) - right * (minWidth / 2);

            Vector3 farCenter = pos + look * MAX_Z;
            corners[4] = farCenter + up * (maxHeight / 2) - right * (maxWidth / 2);
            corners[5] = farCenter + up * (maxHeight / 2) + right * (maxWidth / 2);
            corners[6] = farCenter - up * (maxHeight / 2) + right * (maxWidth / 2);
            corners[7] = farCenter - up * (maxHeight / 2) - right * (maxWidth / 2);



        }

        /// <summary>
        /// Returns the viewpoint axis (both centered screen, perpendicular to the viewpoint) 
        /// Z axis (pointing down the screen)
        /// </summary>
        /// <returns></returns>
        public Vector3 GetLookAt()
        {
            // Third column of View; because View's rotation is orthonormal, this equals the
            // forward row of Orientation.
            return new SharpDX.Vector3(View.M13, View.M23, View.M33);
        }
        /// <summary>
        /// Returns the viewpoint axis (vertically parallel to screen) 
        /// Y axis (pointing up along the right-left axis of the screen)
        /// </summary>
        /// <returns></returns>
        public Vector3 GetUp()
        {
            // Second column of View, equal to the up row of Orientation.
            return new SharpDX.Vector3(View.M12, View.M22, View.M32);
        }

        /// <summary>
        /// Returns the viewpoint axis (horizontally parallel to the screen)
        /// X Axis(pointing right across the horizontal axis of the screen)
        /// </summary>
        /// <returns></returns>
        public Vector3 GetRight()
        {
            // First column of View, equal to the right row of Orientation.
            return new SharpDX.Vector3(View.M11, View.M21, View.M31);
        }

        /// <summary>
        /// Create a custom orthographic projection matrix for the far clip plane. 
        /// </summary>
        /// <param name="xMin"></param>
        /// <param name="xMax"></param>
        /// <param name="yMin"></param>
        /// <param name="yMax"></param>
        /// <param name="nearClip"></param>
        /// <param name="farClip"></param>
        /// <returns></returns>

        public static SharpDX.Matrix CreateOrthographicProjection(float xMin, float xMax, float yMin, float yMax, float nearClip, float farClip)
        {
            // Static and independent of the camera state; passes the bounds and clip distances
            // straight to OrthoOffCenterLH.
            return SharpDX.Matrix.OrthoOffCenterLH(xMin, xMax, yMin, yMax, nearClip, farClip);
        }


    }
}
