/*
 * Draws a graphic scale bar: an outlined box of one fixed display length, with black blocks each a
 * tenth of its length at 0, 0.2 and 0.4 of it, and labels for zero, half the length and the full
 * length with the unit symbol. The length is picked per unit symbol in display units, divided by
 * ConversionFactor to get route units, then multiplied by Scale to get pixels. Nothing is drawn
 * when the rectangle is under 10 px high or when the bar plus 20 px is wider than the rectangle.
 */
using System.Drawing;

namespace TorraVia.Diagrams.StreetscapePro
{
    class ScaleView
    {
        Font FontMedium;
        Font FontSmall;
        Pen aPen1;
        Brush aBrush;
        public ScaleView()
        {
            FontMedium = new Font("Microsoft Sans Serif", 8.25f);
            FontSmall = new Font("Microsoft Sans Serif", 7.0f);
            aPen1 = new Pen(Color.Black, 1f);
            aBrush = new SolidBrush(Color.Black);
        }
        public void Draw(Graphics g, Rectangle DrawingRectangle, double Scale, double ConversionFactor, string UnitSymbol)
        {
            if (DrawingRectangle.Height < 10)
            {
                return;
            }

            //Find a supportable unit value to use as a graph
            double Width = 10.0;
            // Display length: 10000 for "mm", 20 for "ft", 120 for "in", and 10 for any other
            // symbol such as "m".
            if (UnitSymbol == "mm")
            {
                Width = 10000;
            }
            if (UnitSymbol == "ft")
            {
                Width = 20;
            }
            if (UnitSymbol == "in")
            {
                Width = 120;
            }

            // Example: "m" with ConversionFactor 1 and Scale 10 gives a 100 px bar, drawn only
            // when the rectangle is at least 120 px wide.
            Width = Width / ConversionFactor;
            if (Width * Scale + 20 > DrawingRectangle.Width)
            {
                return; //don't draw if it is too long
            }

            int Y = DrawingRectangle.Y + DrawingRectangle.Height / 2;
            int X = DrawingRectangle.X;
            // The box is a third of the rectangle height and starts at its vertical middle.
            int Height = DrawingRectangle.Height / 3;

            int w = (int)(Width * Scale);

            //Draw box
            g.DrawLine(aPen1, X, Y, X + w, Y);
            g.DrawLine(aPen1, X, Y + Height, X + w, Y + Height);
            g.DrawLine(aPen1, X, Y, X, Y + Height);
            g.DrawLine(aPen1, X + w, Y, X + w, Y + Height);

            //Blacking bars of width/10
            w = (int)(Width * Scale * 0.1);
            // For a 100 px bar the black blocks are 10 px wide at 0, 20 and 40 px, with white gaps
            // between them.
            g.FillRectangle(aBrush, DrawingRectangle.X, Y, w, Height);
            g.FillRectangle(aBrush, DrawingRectangle.X + (int)(Width * Scale * 0.2), Y, w, Height);
            g.FillRectangle(aBrush, DrawingRectangle.X + (int)(Width * Scale * 0.4), Y, w, Height);

            //Text position
            X = DrawingRectangle.X;
            // Labels are drawn from one pixel above the rectangle's top edge, above the box.
            Y = DrawingRectangle.Y - 1;

            //Text value: 0
            g.DrawString("0", FontSmall, aBrush, (float)X - 3, (float)Y);

            //Text value half of length
            double Value = Width * ConversionFactor * 0.5;
            SizeF sz = g.MeasureString(Value.ToString("0"), FontSmall);
            // The half-length label is drawn only when its text is narrower than 30% of the bar;
            // for a 100 px bar that is under 30 px.
            if (sz.Width < 0.3 * Width * Scale)
            {
                g.DrawString(Value.ToString("0"), FontSmall, aBrush, (float)(int)(X + (int)(Width * Scale * 0.5) - sz.Width * 0.5), (float)Y);
            }

            //Text value Width with unit symbol
            Value = Width * ConversionFactor;
            sz = g.MeasureString(Value.ToString("0") + " " + UnitSymbol, FontSmall);

            // The end label, with its unit, is centred on the bar's right end.
            g.DrawString(Value.ToString("0") + " " + UnitSymbol, FontSmall, aBrush, (float)(int)(X + (int)(Width * Scale) - sz.Width * 0.5), (float)Y);
        }
    }
}
