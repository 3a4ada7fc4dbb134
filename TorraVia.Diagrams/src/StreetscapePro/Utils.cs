/*
 * Stateless drawing and formatting helpers: a compass-point label for a bearing in degrees, and
 * small primitives that draw a zigzag, a cross, or horizontally centred text on a GDI+ Graphics.
 * The decimal and int orientation overloads convert to double and share one implementation. The
 * Graphics overload of AddSquiggle builds its figure with the GraphicsPath overload and then
 * strokes it in black.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TorraVia.Diagrams.StreetscapePro
{
    public class Utils
    {

        /// <summary>
        /// Returns a string describing a number that represents compass orientation.
        /// </summary>
        public static string GetStringFromOrientation(decimal Orientation) {
            // Converts to double and defers to the double overload, so all three give the same
            // label.
            return GetStringFromOrientation((double)Orientation);
        }
        /// <summary>
        /// Returns a string describing a number that represents compass orientation.
        /// </summary>
        public static string GetStringFromOrientation(int Orientation) {
            return GetStringFromOrientation((double) Orientation);
        }

        /// <summary>
        /// Returns a string describing a number that represents compass orientation.
        /// </summary>
        public static string GetStringFromOrientation(double Orientation) {
            // Wraps any bearing into [0, 360), e.g. -90 becomes -90 - (-1 * 360) = 270, labelled
            // W.
            Orientation = Orientation - Math.Floor(Orientation / 360) * 360;
            // Each of the eight labels covers an open 22.5-degree band either side of its centre
            // bearing.
            if (Math.Abs(Orientation) < 22.5) {
                return "N";
            }
            else if (Math.Abs(Orientation - 45.0) < 22.5) {
                return "NE";
            }
            else if (Math.Abs(Orientation - 90.0) < 22.5) {
                return "E";
            }
            else if (Math.Abs(Orientation - 135.0) < 22.5) {
                return "SE";
            }
            else if (Math.Abs(Orientation - 180.0) < 22.5) {
                return "S";
            }
            else if (Math.Abs(Orientation - 225.0) < 22.5) {
                return "SW";
            }
            else if (Math.Abs(Orientation - 270.0) < 22.5) {
                return "W";
            }
            else if (Math.Abs(Orientation - 315.0) < 22.5) {
                return "NW";
            }
            else if (Math.Abs(Orientation - 360)< 22.5) {
                return "N";
            }
            else {
                return "N";
            }
        }
        /// <summary>
        /// Adds a squiggle to the pen path
        /// </summary>
        public static void AddSquiggle(System.Drawing.Drawing2D.GraphicsPath gPath, int X, int Y, int Length, int Width, int PenWidth, bool isHorizontal) {
            if (isHorizontal) {
                gPath.AddLine(X, Y, X + (int)(Length / 2.0), Y + (int)(Width / 2.0));
                gPath.AddLine(X + (int)(Length / 2.0), Y + (int)(Width / 2.0), X + (int)(Length / 2.0), Y - (int)(Width / 2.0));
                gPath.AddLine(X + (int)(Length / 2.0), Y - (int)(Width / 2.0), X + Length, Y);
            }
            else {
                // The vertical form runs downward: (X, Y) to (X-5, Y+10) to (X+5, Y+10) to (X,
                // Y+20) for Length 20 and Width 10.
                gPath.AddLine(X, Y, X - (int)(Width / 2.0), Y + (int)(Length / 2.0));
                gPath.AddLine(X - (int)(Width / 2.0), Y + (int)(Length / 2.0), X + (int)(Width / 2.0), Y + (int)(Length / 2.0));
                gPath.AddLine(X + (int)(Width / 2.0), Y + (int)(Length / 2.0), X, Y + Length);
            }
        }
        /// <summary>
        /// Adds a squiggle to the pen path
        /// </summary>
        public static void AddSquiggle(Graphics g, int X, int Y, int Length, int Width, int PenWidth, bool isHorizontal) {
            var gPath = new GraphicsPath();
            AddSquiggle(gPath, X, Y, Length, Width, PenWidth, isHorizontal);
            g.DrawPath(new Pen(Color.Black, PenWidth), gPath);
        }
        /// <summary>
        /// Adds a cross to the pen path
        /// </summary>
        public static void AddCross(System.Drawing.Graphics g, int X, int Y, int Width, int Height, int PenWidth) {
            Pen aPen = new Pen(Color.Black, PenWidth);
            g.DrawLine(aPen, X, Y - (int)((double)Height / 2.0), X, Y + (int)((double)Height / 2.0));
            g.DrawLine(aPen, X + (int)((double)Width / 2.0), Y - (int)((double)Height / 3.0), X - (int)((double)Width / 2.0), Y + (int)((double)Height / 3.0));
            aPen.Dispose();
        }
        /// <summary>
        /// Draws text
        /// </summary>
        public static void DrawText(Graphics g, Font aFont, string val, int X, int DX, int Y) {
            int txtWidth;
            txtWidth = (int)Math.Ceiling( g.MeasureString(val, aFont).Width);
            // Text that needs more than DX minus a 2 px margin is not drawn at all rather than
            // clipped.
            if (txtWidth + 2 > DX)
                return;
            g.DrawString(val, aFont, new SolidBrush(Color.Black), X + (DX - txtWidth) / 2, Y);
           
        }
    }
}
