/*
 * Holds one directional light placed by azimuth and altitude around a view centre, plus the view
 * and orthographic projection matrices seen from that light. SetDynamicLight stores the position,
 * depth range and extent. SetupLights then builds the matrices and the colour from those values
 * and applies the light to the device. If SetDynamicLight was never called, the constructor's
 * defaults are used. Instance creates a shared object on its first read.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;
using D3DDevice = SharpDX.Direct3D9.Device;
using SharpDX.Mathematics.Interop;

namespace TorraVia.RenderStructures
{
    public class Lights
    {
        public bool ShowAmbient = true;

        private static Lights instance;
        public static Lights Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Lights();
                }
                return instance;
            }
        }

        public Vector3 Position;
        public Vector3 Direction;
        public Vector3 LookAt;
        public Matrix LightViewMatrix;
        public Matrix View;
        public Matrix Projection;
        private Color Colour;
        private float MinZ = 1;
        private float MaxZ = 1000;
        private float Width = 100;
        private float Height = 100;
        private float Radius = 100;

        public Lights()
        {
            Position = new Vector3(100, 100, 100);
            LookAt = new Vector3(0, 0, 0);
            Direction = Vector3.Subtract(LookAt, Position);
        }

        /// <summary>
        /// ViewRectangle[0] and [1] give the centre the light looks at, and ViewRectangle[2] gives
        /// the extent.
        /// </summary>
        public void SetDynamicLight(float[] ViewRectangle, double AzimuthRad, double AltitudeRad)
        {
            float LensFactor = 4;

            this.LookAt = new Vector3(ViewRectangle[0], ViewRectangle[1], 0);

            // A unit vector from azimuth and altitude, scaled to 4 times the extent and placed
            // around LookAt. An extent of 100 puts the light 400 away, with near and far planes at
            // 300 and 600 on either side of the centre.
            this.Position = new Vector3((float)(Math.Cos(AzimuthRad) * Math.Cos(AltitudeRad)), (float)(Math.Sin(AzimuthRad) * Math.Cos(AltitudeRad)), (float)Math.Sin(AltitudeRad));
            this.Position = Vector3.Multiply(this.Position, LensFactor * Math.Max(ViewRectangle[2], ViewRectangle[2]));
            this.Position = Vector3.Add(this.Position, this.LookAt);

            this.MinZ = (LensFactor-1) * Math.Max(ViewRectangle[2], ViewRectangle[2]);
            this.MaxZ = (LensFactor+2) * Math.Max(ViewRectangle[2], ViewRectangle[2]);
            this.Width = ViewRectangle[2];
            this.Height = ViewRectangle[2];
            // Radius is the diagonal of a square with that extent, and never less than 10; an
            // extent of 100 gives about 141.4.
            this.Radius = (float)Math.Max(10, Math.Sqrt(Width * Width + Height * Height));
        }


        public void SetupLights(D3DDevice device, float RedShift)
        {


            Direction = Vector3.Subtract(LookAt, Position);
            View = Matrix.LookAtLH(Position, LookAt, new Vector3(0,0,1));
            
            
            // Square orthographic volume, 1.3 times Radius on each side, between the MinZ and MaxZ
            // planes.
            Projection = Matrix.OrthoLH(Radius * 1.3f, Radius * 1.3f, MinZ, MaxZ);
            
            LightViewMatrix = Matrix.Multiply(View, Projection);

            // Red stays at 128 while green and blue drop with RedShift: a RedShift of 0.25 gives
            // (128, 96, 96).
            Colour = new Color(128, (int)(128 - RedShift * 128), (int)(128 - RedShift * 128));

            //Set ambient
            device.SetRenderState(RenderState.Ambient, new Color(50, 50, 50).ToRgba());

            //create a directional light and apply our setting
            var directionallight = new Light();
            directionallight.Type = LightType.Directional;
            directionallight.Diffuse = Colour;
            directionallight.Specular = Color.White;
            directionallight.Ambient = directionallight.Diffuse;
            directionallight.Direction = Direction;
            directionallight.Position = Position;
            directionallight.Range = 100000.0f;

            device.EnableLight(0, true);
            device.SetLight(0, ref directionallight);
        }

        /// <summary>
        /// Returns the colour computed by the last SetupLights call.
        /// </summary>
        public Color GetDiffuse()
        {
            return Colour;
        }

    }


}
