/*
 * LegendLandUseView shows a block's mixed-use floor shares as one stacked colour bar, followed by
 * one labelled row per share and a final "None" row for any unassigned remainder. Each share takes
 * its own custom colour if it has one. Otherwise it takes the colour of its custom land use from
 * the shared CustomLandUsesLibraryData instance, or else the default colour array entry indexed by
 * its use type. DrawOffScreen renders into a kept bitmap and places it at the rectangle's origin.
 * After a complete draw, DrawnHeight holds the height used.
 */
using System;
using System.Drawing;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures;


namespace TorraVia.Diagrams.LegendLandUse
{
    class LegendLandUseView
    {

        private Bitmap OffscreenBitmap;
        private Pen aPen;
        private Font aFont;
        /// <summary>
        /// The bottom of the last row plus 2, in the target's coordinates. Through DrawOffScreen
        /// the drawing rectangle starts at 0, so this is a height.
        /// </summary>
        public int DrawnHeight;

        private const int LEGEND_RECTANGLE_WIDTH = 12;
        private const int LEGEND_RECTANGLE_HEIGHT = 8;
        private const int LEGEND_RECTANGLE_SPACING = 4;

        public bool isDrawHorizontalDoodad = true;
        public double ConversionFactorArea = 1;
        public string SymbolArea = "sqm";
        public Color ColorNoLandUse = Color.Gray;
        public bool isDisplayArea = true;

        public LegendLandUseView()
        {
            aPen = new Pen(Brushes.Black, 1);
            aFont = new Font("Microsoft Sans Serif", 7.0f);
        }

        public void DrawOffScreen(Graphics g, Rectangle DrawingRectangle, BlockData aBlockData, Color[] DefaultLandUseColours, string WarningText)
        {
            if (this.OffscreenBitmap == null)
            {
                // Both sides are raised to at least 1 so a zero-sized area still gives a valid
                // bitmap.
                this.OffscreenBitmap = new Bitmap(System.Math.Max(DrawingRectangle.Width, 1), System.Math.Max(DrawingRectangle.Height, 1));
            }
            if (this.OffscreenBitmap.Width != System.Math.Max(DrawingRectangle.Width, 1) || this.OffscreenBitmap.Height != System.Math.Max(DrawingRectangle.Height, 1))
            {
                this.OffscreenBitmap.Dispose();
                this.OffscreenBitmap = new Bitmap(System.Math.Max(DrawingRectangle.Width, 1), System.Math.Max(DrawingRectangle.Height, 1));
            }
            Graphics mGraph = Graphics.FromImage(this.OffscreenBitmap);
            // Drawing happens at the bitmap origin, and the image is then placed at the
            // rectangle's X and Y.
            Draw(mGraph, new Rectangle(0,0, DrawingRectangle.Width, DrawingRectangle.Height), aBlockData, DefaultLandUseColours, WarningText);
            g.DrawImageUnscaled(OffscreenBitmap, DrawingRectangle.X, DrawingRectangle.Y);
            mGraph.Dispose();
        }

        public void Draw(Graphics g, Rectangle DrawingRectangle, BlockData aBlockData, Color[] DefaultLandUseColours, string WarningText)
        {
            g.FillRectangle(Brushes.White, DrawingRectangle);

            // With too little space only a white background is left, and with no block only the
            // warning text, if any; in both cases DrawnHeight keeps its last value.
            if (DrawingRectangle.Width < 10 || DrawingRectangle.Height < 5) return;
            
            // Draw warning text.

            if (WarningText != "")
            {
                SizeF aSzF = g.MeasureString(WarningText, aFont, DrawingRectangle.Width - 10);
                // The warning is centred by its width as measured within the width less 10 and
                // drawn at y = 10. Nothing else is drawn after it.
                g.DrawString(WarningText, aFont, Brushes.Black, DrawingRectangle.X + 0.5f * DrawingRectangle.Width - aSzF.Width * 0.5f, 10);
                return;
            }
            if (aBlockData == null) return;

            int rowval = DrawingRectangle.Y;
            int l0 = DrawingRectangle.X;
            int l1;
            for (int i = 0; i <= aBlockData.MixedUseFloorData.Count - 1; i++)
            {
                // Each segment's right edge is its share times the width, truncated and capped at
                // the right edge. With a width of 180 and shares 0.5 and 0.25, the segments end at
                // 90 and 135.
                l1 = Math.Min(DrawingRectangle.Right, l0 + (int)(aBlockData.MixedUseFloorData[i].MixedBlockPercentage * DrawingRectangle.Width));
                if (aBlockData.MixedUseFloorData[i].isCustomColour)
                {
                    // Segments are one pixel wider than their span, so neighbours overlap by a
                    // pixel and no gap shows between them.
                    g.FillRectangle(new SolidBrush(aBlockData.MixedUseFloorData[i].FloorColour), l0, rowval, l1 - l0 + 1, LEGEND_RECTANGLE_HEIGHT);
                }
                else if (aBlockData.MixedUseFloorData[i].isCustomLandUse)
                {
                    g.FillRectangle(new SolidBrush(CustomLandUsesLibraryData.Instance.GetLandUseFromID(aBlockData.MixedUseFloorData[i].CustomLandUseID).DefaultFloorData.FloorColour), l0, rowval, l1 - l0 + 1, LEGEND_RECTANGLE_HEIGHT);
                }
                else
                {
                    // The use value is cast to an index, so the default colour array needs an
                    // entry for every use value that appears.
                    g.FillRectangle(new SolidBrush(DefaultLandUseColours[(int)aBlockData.MixedUseFloorData[i].Use]), l0, rowval, l1 - l0 + 1, LEGEND_RECTANGLE_HEIGHT);
                }
                l0 = l1;
            }
            // The rest of the bar up to the right edge (135 to 180 in the example) gets the
            // no-land-use colour. It has zero width when the shares fill the bar.
            g.FillRectangle(new SolidBrush(ColorNoLandUse), l0, rowval, Math.Max(0, DrawingRectangle.Right - l0), LEGEND_RECTANGLE_HEIGHT);
            g.DrawRectangle(aPen, DrawingRectangle.X, rowval, DrawingRectangle.Width - 1, LEGEND_RECTANGLE_HEIGHT);

            // The rows start 6 pixels below the 8-pixel bar.
            rowval = rowval + LEGEND_RECTANGLE_HEIGHT + 6;
            double total = 0;
            double pc = 0;
            for (int i = 0; i <= aBlockData.MixedUseFloorData.Count - 1; i++)
            {
                string aText;
                if (aBlockData.MixedUseFloorData[i].isCustomLandUse)
                {
                    aText = CustomLandUsesLibraryData.Instance.GetLandUseFromID(aBlockData.MixedUseFloorData[i].CustomLandUseID).Name;
                }
                else
                {
                    aText = FloorData.UseTypeToString(aBlockData.MixedUseFloorData[i].Use);
                }
                pc = aBlockData.MixedUseFloorData[i].MixedBlockPercentage * 100;
                total += aBlockData.MixedUseFloorData[i].MixedBlockPercentage;
                // Area is the block area times the share times the conversion factor. A 2000 block
                // area with share 0.25 and factor 1 gives "25% (500 sqm)" with the default unit,
                // and "0.##" shows at most two decimals.
                double area = aBlockData.BlockArea * aBlockData.MixedUseFloorData[i].MixedBlockPercentage * ConversionFactorArea;
                if (isDisplayArea)
                {
                    aText = aText + ": " + pc.ToString("0.##") + "% (" + area.ToString("0.##") + " " + SymbolArea + ")";
                }
                else
                {
                    aText = aText + ": " + pc.ToString("0.##") + "%";
                }
                l0 = DrawingRectangle.Left + LEGEND_RECTANGLE_WIDTH + 2;
                float aWid = DrawingRectangle.Right - l0 - 2;
                // Row height is the wrapped text height clamped to 10..50, truncated, plus 2.
                float aHeight = (int)(Math.Max(Math.Min(g.MeasureString(aText, aFont, (int)aWid).Height, 50f), 10f)) + 2;
                g.DrawString(aText, aFont, Brushes.Black, new RectangleF(l0, rowval, aWid, aHeight));
                // The swatch uses the same colour order as the bar: custom colour, then custom
                // land use, then the default by use type.
                if (aBlockData.MixedUseFloorData[i].isCustomColour)
                {
                    g.FillRectangle(new SolidBrush(aBlockData.MixedUseFloorData[i].FloorColour), DrawingRectangle.Left + 1, rowval + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                }
                else if (aBlockData.MixedUseFloorData[i].isCustomLandUse)
                {
                    g.FillRectangle(new SolidBrush(CustomLandUsesLibraryData.Instance.GetLandUseFromID(aBlockData.MixedUseFloorData[i].CustomLandUseID).DefaultFloorData.FloorColour), DrawingRectangle.Left + 1, rowval + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                }
                else
                {
                    g.FillRectangle(new SolidBrush(DefaultLandUseColours[(int)aBlockData.MixedUseFloorData[i].Use]), DrawingRectangle.Left + 1, rowval + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                }
                g.DrawRectangle(aPen, DrawingRectangle.Left + 1, rowval + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                rowval += (int)aHeight;
            }
            // Shares summing to at least 0.999 count as complete. Otherwise the remainder gets its
            // own row, so shares of 0.5 and 0.25 on a 2000 area block add "None: 25% (500 sqm)".
            if (total < 0.999)
            {
                string aText = "None";
                pc = (1 - total) * 100;
                double area = aBlockData.BlockArea * (1 - total) * ConversionFactorArea;
                if (isDisplayArea)
                {
                    aText = aText + ": " + pc.ToString("0.##") + "% (" + area.ToString("0.##") + " " + SymbolArea + ")";
                }
                else
                {
                    aText = aText + ": " + pc.ToString("0.##") + "%";
                }

                l0 = DrawingRectangle.Left + LEGEND_RECTANGLE_WIDTH + 2;
                float aWid = DrawingRectangle.Right - l0 - 2;
                float aHeight = (int)(Math.Max(Math.Min(g.MeasureString(aText, aFont, (int)aWid).Height, 50f), 10f)) + 2;
                g.DrawString(aText, aFont, Brushes.Black, new RectangleF(l0, rowval, aWid, aHeight));
                g.FillRectangle(new SolidBrush(ColorNoLandUse), DrawingRectangle.Left + 1, rowval + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                g.DrawRectangle(aPen, DrawingRectangle.Left + 1, rowval + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);

                rowval += (int)aHeight;
            }
            // DrawnHeight is set only here, after a complete legend.
            this.DrawnHeight = rowval + 2;
           
        }
    }
}
