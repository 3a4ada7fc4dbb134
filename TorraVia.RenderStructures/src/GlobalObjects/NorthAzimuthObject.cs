/*
 * Keeps two north-azimuth grids built once at construction, spaced 10 and 9.144 (10 yards in
 * metres). While visible, it draws the one UseImperial selects in black at fromPosition, turned by
 * an angle taken from the from-to direction.
 */
using System;

using SharpDX;
using SharpDX.Direct3D9;

namespace TorraVia.RenderStructures.GlobalObjects
{
    public class NorthAzimuthObject
    {
        GridNet grid10yd;
        GridNet grid10m;
        public bool UseImperial = false;
        public bool isVisible = false;

        public Vector3 fromPosition;
        public Vector3 toPosition;

        public NorthAzimuthObject(Device device)
        {
            grid10m = new GridNet();
            grid10yd = new GridNet();

            grid10m.GenerateGridLinesNorthAzimuth(device, 10, 0, 35, 35 * 3); // 10 [m]
            grid10yd.GenerateGridLinesNorthAzimuth(device, 9.144f, 0, 35, 35 * 3); // 10 [yd]
        }
        public void Render(Device device)
        {
            if (isVisible)
            {
                // The angle from GetAngle is converted from radians to degrees and shifted by -90,
                // so a result of π/2 gives an azimuth of 0.
                float azi = -90 + TorraVia.Utils.Angles.GetAngle(Vector3.Subtract(toPosition, fromPosition)) * 180 / (float)Math.PI;
                if (UseImperial)
                {
                    grid10yd.Render(device, Color.Black, fromPosition, azi);
                }
                else
                {
                    grid10m.Render(device, Color.Black, fromPosition, azi);
                }               
            }
        }
    }
}
