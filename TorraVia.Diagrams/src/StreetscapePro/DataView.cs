/*
 * Draws a text panel: a bold scale line at the top, then a grid of label and value pairs taken
 * from DataString, indexed [row, column, 0 for label and 1 for value], then a small identification
 * line under the last row. Each column is COLUMN_WIDTH wide with COLUMN_GAP between columns, and
 * each row is ROW_HEIGHT high. The first two row heights are left for the scale line. GetWidth and
 * GetHeight give the space this layout needs.
 */
using System;
using System.Drawing;

namespace TorraVia.Diagrams.StreetscapePro
{
    public class DataView
    {
        public const int COLUMN_WIDTH = 185;
        public const int COLUMN_GAP = 10;
        public const int ROW_HEIGHT = 15;
        Font FontSmall;
        Font FontMedium;
        Font FontLarge;

        public DataView()
        {
            FontSmall = new Font("Microsoft Sans Serif", 6F);
            FontMedium = new Font("Microsoft Sans Serif", 8.25F);
            FontLarge = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
        }


        internal void Draw(Graphics g, Rectangle DrawingRectangle, string[,,] DataString, string ScaleString, string IdentString)
        {
            int NumberOfXObjects = 0;
            int NumberOfYObjects = 0;
            int X = 0;
            int Y = 0;
            // The scale and identification strings are left out if they are not narrower than the
            // rectangle.
            if (g.MeasureString(ScaleString, FontLarge).Width < DrawingRectangle.Width)
            {
                g.DrawString(ScaleString, FontLarge, Brushes.Black, DrawingRectangle.Left, DrawingRectangle.Top);
            }

            if (DataString != null)
            {
                NumberOfYObjects = DataString.GetLength(0);
                NumberOfXObjects = DataString.GetLength(1);
                for (int i = 0; i <= NumberOfYObjects - 1; i++)
                {
                    for (int j = 0; j <= NumberOfXObjects - 1; j++)
                    {
                        X = DrawingRectangle.Left + j * (COLUMN_WIDTH + COLUMN_GAP);
                        // Y is the bottom of the entry, so row 0 ends two row heights below the
                        // top.
                        Y = DrawingRectangle.Top + (i + 2) * ROW_HEIGHT;
                        DrawTableEntry(g, FontMedium, X, Y, DataString[i, j, 0], DataString[i, j, 1]);
                    }
                }
            }

            if (g.MeasureString(IdentString, FontSmall).Width < DrawingRectangle.Width)
            {
                // The identification text is bottom-aligned to one row below the last entry.
                int sh = (int)g.MeasureString(IdentString, FontSmall).Height;
                g.DrawString(IdentString, FontSmall, Brushes.Black, DrawingRectangle.Left,
                    DrawingRectangle.Top + (NumberOfYObjects + 2) * ROW_HEIGHT - sh);
            }
        }

        void DrawTableEntry(Graphics g, Font aFont, int X, int YBottom, string LeftString, string RightString)
        {
            // The label is left-aligned and the value right-aligned within the column, and both
            // sit on the taller of the two measured heights.
            int rw = (int)g.MeasureString(RightString, aFont).Width;
            int height = (int)Math.Max(g.MeasureString(RightString, aFont).Height,
                g.MeasureString(LeftString, aFont).Height);
            g.DrawString(LeftString, aFont, Brushes.Black, X, YBottom - height);
            g.DrawString(RightString, aFont, Brushes.Black, X + COLUMN_WIDTH - rw, YBottom - height);
        }

        internal int GetWidth(string[,,] DataString)
        {
            if (DataString == null)
                return 0;
            int NumberOfXObjects = DataString.GetLength(1);
            // Three columns need 3 * 185 + 2 * 10 = 575; zero columns give 0.
            return NumberOfXObjects * COLUMN_WIDTH +
                   Math.Max((NumberOfXObjects - 1) * COLUMN_GAP, 0);
        }


        internal int GetHeight(string[,,] DataString)
        {
            // A null table gives 60, the same as ROW_HEIGHT * 4 for zero rows, which leaves room
            // for the scale and identification lines.
            if (DataString == null)
                return 60;
            int NumberOfYObjects = DataString.GetLength(0);
            return ROW_HEIGHT * (NumberOfYObjects + 4);
        }
    }
}
