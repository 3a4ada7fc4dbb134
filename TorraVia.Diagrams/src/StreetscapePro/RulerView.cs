/*
 * Draws a dimension ruler: a horizontal line across the middle of the rectangle, a cross at each
 * boundary between the left building depth, the left offset, every route element, the right offset
 * and the right building depth, and each span's size written under it. One x cursor moves from
 * left to right. Each label is placed at its span's left edge, and then x moves to the next
 * boundary. Pixel positions are route units times Scale. Label values are route units times
 * ConversionFactor.
 */
using TorraVia.DataStructures.Routes;
using System.Drawing;

namespace TorraVia.Diagrams.StreetscapePro
{
    class RulerView
    {
        Font FontMedium;
        Font FontSmall;
        Pen aPen1;
        /// <summary>
        /// When false, only the line and the crosses are drawn and every span label is skipped.
        /// </summary>
        public bool ShowText = true;
        public RulerView()
        {
            FontMedium = new Font("Microsoft Sans Serif", 8.25f);
            FontSmall = new Font("Microsoft Sans Serif", 7.0f);
            aPen1 = new Pen(Color.Black, 1f);
        }
        public void Draw(Graphics g, Rectangle DrawingRectangle, RouteData aRoute, double Scale, double ConversionFactor)
        {
            // Sizes follow the rectangle height. For the 60 px ruler that StreetDiagram passes,
            // the two cross sizes are 15 and 7 px, the line is 30 px down and the text is 36 px
            // down.
            int crossArmLength = DrawingRectangle.Height / 4;
            int crossLength = DrawingRectangle.Height / 8;
            int lineY = DrawingRectangle.Y + DrawingRectangle.Height / 2;
            int textY = DrawingRectangle.Y + 6 * DrawingRectangle.Height / 10;
            int x = DrawingRectangle.X;
            int Width = 0;
            double Value = 0;
            Font aFont = FontSmall;

            //Horizontal Line
            g.DrawLine(aPen1, DrawingRectangle.Left, lineY, DrawingRectangle.Right, lineY);

            //Left side
            Width = (int)(aRoute.leftSide.statBuildingDepth * Scale);
            // Example: a depth of 3 at Scale 10 gives a 30 px span, labelled "3" when
            // ConversionFactor is 1. The "#.#" format writes an empty string for zero, so a
            // zero-width span gets no text.
            Value = ConversionFactor * (aRoute.leftSide.statBuildingDepth);
            if (ShowText)
            {
                Utils.DrawText(g, aFont, Value.ToString("#.#"), x, Width, textY);
            }
            // The left offset's label starts where the building depth ends, and its cross goes at
            // the sum of both, scaled.
            x = (int)((aRoute.leftSide.statBuildingDepth) * Scale) + DrawingRectangle.Left;
            Utils.AddCross(g, x, lineY, crossLength, crossArmLength, 1);
            Width = (int)((aRoute.leftSide.buildingOffset) * Scale);
            Value = ConversionFactor * (aRoute.leftSide.buildingOffset);
            if (ShowText)
            {
                Utils.DrawText(g, aFont, Value.ToString("#.#"), x, Width, textY);
            }
            x = (int)((aRoute.leftSide.buildingOffset + aRoute.leftSide.statBuildingDepth) * Scale) + DrawingRectangle.Left;
            Utils.AddCross(g, x, lineY, crossLength, crossArmLength, 1);

            //Elements
            for (int i = 0; i <= aRoute.Count - 1; i++)
            {
                Width = (int)(aRoute[i].Width * Scale);
                Value = ConversionFactor * (aRoute[i].Width);
                if (ShowText)
                {
                    Utils.DrawText(g, aFont, Value.ToString("#.#"), x, Width, textY);
                }
                // The boundary comes from XBarRight(i), scaled and shifted by the rectangle's left
                // edge. It is not summed from the element widths.
                x = (int)(aRoute.XBarRight(i) * Scale) + DrawingRectangle.Left;
                Utils.AddCross(g, x, lineY, crossLength, crossArmLength, 1);
            }

            //Right Side
            Width = (int)((aRoute.rightSide.buildingOffset) * Scale);
            Value = ConversionFactor * (aRoute.rightSide.buildingOffset);
            if (ShowText)
            {
                Utils.DrawText(g, aFont, Value.ToString("#.#"), x, Width, textY);
            }
            // The last cross marks the outer edge of the right offset. The right building depth
            // that follows is labelled, but no cross is drawn at its far edge.
            x = (int)((aRoute.XBarRight(aRoute.Count - 1) + aRoute.rightSide.buildingOffset) * Scale) + DrawingRectangle.Left;
            Utils.AddCross(g, x, lineY, crossLength, crossArmLength, 1);
            Width = (int)((aRoute.rightSide.statBuildingDepth) * Scale);
            Value = ConversionFactor * (aRoute.rightSide.statBuildingDepth);
            if (ShowText)
            { 
                Utils.DrawText(g, aFont, Value.ToString("#.#"), x, Width, textY);
            }
        }
    }
}
