/*
 * ScaleView draws a horizontal map scale bar labelled with zero, the midpoint, and the full length
 * with its unit. The first Draw overload picks a unit, a conversion factor and a round bar length
 * from the viewing height and the imperial flag, then calls the second. The second converts that
 * length into pixels with the given scale and draws the bar only if it fits the rectangle.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TorraVia.Diagrams.Plan
{
    public class ScaleView
    {
        #region "Members"

        // Fonts
        private Font FontMedium;
        private Font FontSmall;
        
        // Pens
        private Pen aPen1;
        private Brush aBrush;
        #endregion
        #region "Constructor"

        public ScaleView()
        {
            // Create our font.
            this.FontMedium = new Font("Microsoft Sans Serif", 8.25f);
            this.FontSmall = new Font("Microsoft Sans Serif", 7f);

            // Create our pen.
            aPen1 = new Pen(Color.Black, 1);
            aBrush = new SolidBrush(Color.Black);
        }

        #endregion
        #region "Drawing"

        /// <summary>
        /// Bands of HeightAboveGround pick the unit and the round length. Metric gives 10 m below
        /// 100, 50 m below 400, 100 m below 3000, 1 km below 12000 and 10 km above that. Imperial
        /// gives 10 yd, 100 ft, 100 yd, 1000 yd and 10 mi, split at 50, 400, 2000 and 22000.
        /// </summary>
        public void Draw(Graphics g, Rectangle DrawingRectangle, double Scale, double HeightAboveGround, bool isImperial)
        {
            string aSymbol = "m";
            int MaxVal = 10;
            double convFactor = 1;
            
            if (isImperial)
            {
                if (HeightAboveGround < 50)
                {
                    aSymbol = "yd";
                    // The factor is the number of display units per metre; the metre case uses 1.
                    convFactor = 1.09361333;
                    MaxVal = 10;
                }
                else if (HeightAboveGround < 400)
                {
                    aSymbol = "ft";
                    convFactor = 3.28084;
                    MaxVal = 100;

                }
                else if (HeightAboveGround < 2000)
                {
                    aSymbol = "yd";
                    convFactor = 1.09361333;
                    MaxVal = 100;

                }
                else if (HeightAboveGround < 22000)
                {
                    aSymbol = "yd";
                    convFactor = 1.09361333;
                    MaxVal = 1000;
                }
                else
                {
                    aSymbol = "mi";
                    convFactor = 0.0006213712;
                    MaxVal = 10;
                }
            }
            else
            {
                if (HeightAboveGround < 100)
                {
                    aSymbol = "m";
                    convFactor = 1;
                    MaxVal = 10;
                }
                else if (HeightAboveGround < 400)
                {
                    aSymbol = "m";
                    convFactor = 1;
                    MaxVal = 50;

                }
                else if (HeightAboveGround < 3000)
                {
                    aSymbol = "m";
                    convFactor = 1;
                    MaxVal = 100;

                }
                else if (HeightAboveGround < 12000)
                {
                    aSymbol = "km";
                    convFactor = 0.001;
                    MaxVal = 1;
                }
                else
                {
                    aSymbol = "km";
                    convFactor = 0.001;
                    MaxVal = 10;
                }
            }
            Draw(g, DrawingRectangle, Scale, convFactor, aSymbol, MaxVal);
        }
        public void Draw(Graphics g, Rectangle DrawingRectangle, double Scale, double ConversionFactor, 
            string UnitSymbol, int MaxVal)
        {
            const double tol = 20;
            const double tickheight = 10;


            if (DrawingRectangle.Height < tickheight)
            {
                return;
            }
            // MaxVal display units are turned back into metres, so 1 km with factor 0.001 gives
            // 1000. Multiplied by Scale, this gives the bar length in pixels.
            double MaximumScale = MaxVal / ConversionFactor;

            // The bar plus 20 pixels of slack must fit. At Scale 2 a 100 m bar is 200 pixels and
            // needs a width of at least 220; otherwise nothing is drawn.
            if ((MaximumScale * Scale + tol) > DrawingRectangle.Width) return;
            // The bar sits in the lower half: its top is one pixel below the middle and its
            // thickness is a third of the height. A height of 30 puts it from Y+16 to Y+26.
            int t2 = DrawingRectangle.Y + DrawingRectangle.Height / 2 + 1;
            int l = DrawingRectangle.X;
            int tickwidth = DrawingRectangle.Height / 3;
            int w = (int)(MaximumScale * Scale);

            g.DrawLine(aPen1, l, t2, l + w, t2);
            g.DrawLine(aPen1, l, t2 + tickwidth , l + w, t2 + tickwidth);
            g.DrawLine(aPen1, l, t2,  l , t2 + tickwidth );
            g.DrawLine(aPen1, l + w, t2,  l + w, t2 + tickwidth );
            // Filled blocks cover 0–10%, 20–30% and 40–50% of the length, giving alternating black
            // and white segments in the first half of the bar.
            w = (int)(MaximumScale * Scale * 0.1);
            g.FillRectangle(aBrush, DrawingRectangle.X, t2, w, tickwidth );
            g.FillRectangle(aBrush, DrawingRectangle.X + (int)(MaximumScale * Scale * 0.2), t2, w, tickwidth );
            g.FillRectangle(aBrush, DrawingRectangle.X + (int)(MaximumScale * Scale * 0.4), t2, w, tickwidth);

            l = DrawingRectangle.X;
            // Labels sit just above the rectangle's top, with "0" moved 3 pixels left.
            t2 = DrawingRectangle.Y - 1;
            g.DrawString("0", FontSmall, aBrush, l - 3, t2);

            double t3 = MaximumScale * ConversionFactor * .5;
            SizeF s = g.MeasureString(t3.ToString("0.#"), FontSmall);
            w = (int)(MaximumScale * Scale * 0.5);
            // The midpoint label, such as "50" for a 100 m bar, is drawn only when it is narrower
            // than 30% of the bar.
            if (s.Width < 0.3 * (MaximumScale * Scale))
            {
                g.DrawString(t3.ToString("0.#"), FontSmall, aBrush, (int)(l + w - s.Width * 0.5), t2);
            }
            t3 = MaximumScale * ConversionFactor;
            s = g.MeasureString(t3.ToString("0.#") + " " + UnitSymbol, FontSmall);
            w = (int)(MaximumScale * Scale);
            // The end label, such as "100 m", is centred on the bar's right end.
            g.DrawString(t3.ToString("0.#") + " " + UnitSymbol, FontSmall, aBrush, (int)(l + w - s.Width * 0.5), t2);
        }



        #endregion
    }
}
