/*
 * Legend3DView draws a vertical legend on a white background. It draws every entry of the
 * settings' block legend first, then every entry of the route legend. Each entry is a line of
 * wrapped text, a colour swatch with its label, or a graduated colour scale. DrawOffScreen renders
 * into a bitmap the view keeps and copies it onto the target graphics at the rectangle's origin,
 * while Draw paints directly. Rows stack downward from the top, and each one moves the next down
 * by its own measured height.
 */
using System;
using System.Drawing;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures;


namespace TorraVia.Diagrams.Legend3D
{
    public class Legend3DView
    {
        /// <summary>
        /// Kept between calls and recreated only when the requested size changes.
        /// </summary>
        private Bitmap OffscreenBitmap;
        private Pen aPen;
        private Font aFont;
 

        private const int LEGEND_RECTANGLE_WIDTH = 12;
        private const int LEGEND_RECTANGLE_HEIGHT = 8;
        private const int LEGEND_RECTANGLE_SPACING = 4;

        public Legend3DView()
        {
            aPen = new Pen(Brushes.Black, 1);
            aFont = new Font("Microsoft Sans Serif", 7.0f);
        }

        public void DrawOffScreen(Graphics g, Rectangle DrawingRectangle, DataStructures.MainDataStructure mainData)
        {
            if (this.OffscreenBitmap == null)
            {
                // The height is raised to at least 1 so an empty rectangle still gives a valid
                // bitmap; the width is used as given.
                this.OffscreenBitmap = new Bitmap(DrawingRectangle.Width, System.Math.Max(DrawingRectangle.Height, 1));
            }
            if (this.OffscreenBitmap.Width != DrawingRectangle.Width || this.OffscreenBitmap.Height != System.Math.Max(DrawingRectangle.Height, 1))
            {
                this.OffscreenBitmap = new Bitmap(DrawingRectangle.Width, System.Math.Max(DrawingRectangle.Height, 1));
            }
            Graphics mGraph = Graphics.FromImage(this.OffscreenBitmap);
            // Drawing happens at the bitmap's origin, and the result is placed at the rectangle's
            // X and Y when it is copied.
            Draw(mGraph, new Rectangle(0,0, DrawingRectangle.Width, DrawingRectangle.Height), mainData);
            g.DrawImageUnscaled(OffscreenBitmap, DrawingRectangle.X, DrawingRectangle.Y);
            mGraph.Dispose();
        }

        public void Draw(Graphics g, Rectangle DrawingRectangle, DataStructures.MainDataStructure mainData)
        {
            g.FillRectangle(new SolidBrush(Color.White), DrawingRectangle.X, DrawingRectangle.Y, DrawingRectangle.Width, DrawingRectangle.Height);
            // Below 22 by 24 pixels, or without data, only the white background is left.
            if (DrawingRectangle.Width < LEGEND_RECTANGLE_WIDTH + 10 || DrawingRectangle.Height < LEGEND_RECTANGLE_HEIGHT + 16 || mainData==null) return;

            int rowval = DrawingRectangle.Top + 2;
            int l0;
            float aWid;
            float aHeight;
            SettingsData.LegendEntry aLegend;
            for (int i = 0; i < mainData.Settings.BlockLegend.Count; i++)
            {

                aLegend = mainData.Settings.BlockLegend[i];
                if (aLegend.isTextOnly)
                {
                    l0 = DrawingRectangle.Left + 1;
                    aWid = DrawingRectangle.Right - l0 - 1;
                    // Row height is the wrapped text height clamped to 10..50, truncated, plus 2.
                    // A measured 11.3 gives 13, and a long paragraph measuring 80 gives 52.
                    aHeight = (int)(Math.Max(Math.Min(g.MeasureString(aLegend.Name, aFont, (int)aWid).Height, 50f), 10f)) + 2;
                    g.DrawString(aLegend.Name, aFont, Brushes.Black, new RectangleF(l0, rowval, aWid, aHeight));
                    // Text-only rows in the block legend get 2 extra pixels below them; text-only
                    // rows in the route legend do not.
                    rowval += 2;
                }
                else if (!aLegend.isGraduated)
                {
                    // The label starts past the 12-pixel swatch plus a gap, at Left + 18, and
                    // keeps 6 pixels clear at the right.
                    l0 = DrawingRectangle.Left + LEGEND_RECTANGLE_WIDTH + 6;
                    aWid = DrawingRectangle.Right - l0 - 6;
                    aHeight = (int)(Math.Max(Math.Min(g.MeasureString(aLegend.Name, aFont, (int)aWid).Height, 50f), 10f)) + 2;
                    // The label sits one pixel higher than the top of the swatch, which is drawn
                    // at rowval + 1.
                    g.DrawString(aLegend.Name, aFont, Brushes.Black, new RectangleF(l0, rowval - 1, aWid, aHeight));
                    g.FillRectangle(new SolidBrush(aLegend.BackColor), DrawingRectangle.Left + 4, rowval + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                    g.DrawRectangle(aPen, DrawingRectangle.Left + 4, rowval + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                }
                else
                {

                    l0 = DrawingRectangle.Left;
                    // The scale takes 30% of the legend height, kept within 25..200. A 50-pixel
                    // legend gives 25, 400 gives 120 and 1000 gives 200.
                    aHeight = (float)Math.Min(200, Math.Max(25, DrawingRectangle.Height * 0.3));


                    Plan.LegendView.DrawGraduatedScale(g, new Rectangle(l0, rowval, DrawingRectangle.Right - l0, (int)aHeight), aLegend.isBreakAtZero,
                        aLegend.isInterpolateWithHue, aLegend.ColorMin, aLegend.ColorMax, aLegend.ColorZero, aLegend.MinVal, aLegend.MaxVal, aLegend.ZeroVal,
                        aLegend.Name);
                    // Five pixels of spacing follow each scale before the next row.
                    aHeight += 5;
                }
                rowval += (int)aHeight;
            }
            // Route entries continue from the row where the block entries ended. They use the same
            // three layouts, except that text-only rows are inset by 2 pixels on each side instead
            // of 1.
            for (int i = 0; i < mainData.Settings.RouteLegend.Count; i++)
            {
                aLegend = mainData.Settings.RouteLegend[i];
                if (aLegend.isTextOnly)
                {
                    l0 = DrawingRectangle.Left + 2;
                    aWid = DrawingRectangle.Right - l0 - 2;
                    aHeight = (int)(Math.Max(Math.Min(g.MeasureString(aLegend.Name, aFont, (int)aWid).Height, 50f), 10f)) + 2;

                    g.DrawString(aLegend.Name, aFont, Brushes.Black, new RectangleF(l0, rowval, aWid, aHeight));
                }
                else if (!aLegend.isGraduated)
                {
                    l0 = DrawingRectangle.Left + LEGEND_RECTANGLE_WIDTH + 6;
                    aWid = DrawingRectangle.Right - l0 - 6;
                    aHeight = (int)(Math.Max(Math.Min(g.MeasureString(aLegend.Name, aFont, (int)aWid).Height, 50f), 10f)) + 2;
                    g.DrawString(aLegend.Name, aFont, Brushes.Black, new RectangleF(l0, rowval - 1, aWid, aHeight));
                    g.FillRectangle(new SolidBrush(aLegend.BackColor), DrawingRectangle.Left + 4, rowval + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                    g.DrawRectangle(aPen, DrawingRectangle.Left + 4, rowval + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                }
                else
                {

                    l0 = DrawingRectangle.Left;
                    aHeight = (float)Math.Min(200, Math.Max(25, DrawingRectangle.Height * 0.3));
                    Plan.LegendView.DrawGraduatedScale(g, new Rectangle(l0, rowval, DrawingRectangle.Right - l0, (int)aHeight), aLegend.isBreakAtZero,
                        aLegend.isInterpolateWithHue, aLegend.ColorMin, aLegend.ColorMax, aLegend.ColorZero, aLegend.MinVal, aLegend.MaxVal, aLegend.ZeroVal,
                        aLegend.Name);
                    aHeight += 5;
                }
                rowval += (int)aHeight;
            }
        }
    }
}
