/*
 * Draws a fixed line figure: a circle of the given pixel diameter with a horizontal line through
 * its centre, a thin line from the centre down, and a 3-pixel line from the centre up.
 */
using System;
using System.Drawing;

namespace TorraVia.Diagrams.Plan
{
    public class NorthThingyView
    {
        Pen aPen1;
        Pen aPen3;

        public NorthThingyView()
        {
            aPen1 = new Pen(Brushes.Black, 1);
            aPen3 = new Pen(Brushes.Black, 3);
        }

        /// <summary>
        /// Only the rectangle's top-left corner is used. Half is truncated, so 42 gives 21.
        /// </summary>
        public void Draw(Graphics g, Rectangle DrawingRectangle, int PixelWidth)
        {
            int Half = (int)(PixelWidth * 0.5);
            g.DrawEllipse(aPen1, DrawingRectangle.X, DrawingRectangle.Y, PixelWidth, PixelWidth);
            g.DrawLine(aPen1, DrawingRectangle.X, DrawingRectangle.Y + Half, DrawingRectangle.X + PixelWidth, DrawingRectangle.Y + Half);
            g.DrawLine(aPen1, DrawingRectangle.X + Half, DrawingRectangle.Y + Half, DrawingRectangle.X + Half, DrawingRectangle.Y + PixelWidth);
            g.DrawLine(aPen3, DrawingRectangle.X + Half, DrawingRectangle.Y + Half, DrawingRectangle.X + Half, DrawingRectangle.Y);
        }
    }
}
