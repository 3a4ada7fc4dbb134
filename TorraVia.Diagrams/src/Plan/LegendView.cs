/*
 * Lays out and draws the plan legend, stacking entries from top to bottom as text lines, colour
 * swatches with labels, or graduated colour scales. The entries are copied from the settings by
 * CompileLegendArrays. Block entries come first and appear only when the plan settings show
 * blocks; route entries follow below them only when routes are shown. DrawOffScreen renders into
 * the class's own cached bitmap and copies it to the target at the rectangle's position, while
 * Draw can paint straight onto any Graphics. DrawGraduatedScale is static and reads no instance
 * state, so it can be called without a legend.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TorraVia.Diagrams.Plan
{
    public class LegendView
    {
        /// <summary>
        /// Cached render target, reused while the requested size stays the same and replaced when
        /// it changes.
        /// </summary>
        Bitmap OffscreenBitmap = null;

        Pen aPen;
        Font aFont;

        /// <summary>
        /// Swatch size in pixels for coloured entries, and the ramp width in graduated scales.
        /// </summary>
        private const int LEGEND_RECTANGLE_WIDTH = 12;
        private const int LEGEND_RECTANGLE_HEIGHT = 8;
        private const int LEGEND_RECTANGLE_SPACING = 4;

        /// <summary>
        /// Snapshots of the settings' legend lists, filled by CompileLegendArrays and read by Draw.
        /// Both stay empty until that method runs; until then Draw only clears the area to white.
        /// </summary>
        List<DataStructures.SettingsData.LegendEntry> BlockLegend;
        List<DataStructures.SettingsData.LegendEntry> RouteLegend;

        public LegendView()
        {
            aPen = new Pen(Brushes.Black, 1);
            aFont = new Font("Microsoft Sans Serif", 7);

            BlockLegend = new List<DataStructures.SettingsData.LegendEntry>();
            RouteLegend = new List<DataStructures.SettingsData.LegendEntry>();
        }

        public void DrawOffScreen(Graphics g, Rectangle DrawingRectangle, DataStructures.MainDataStructure mainData)
        {
            if (OffscreenBitmap == null)
            {
                // The height is raised to at least 1 so a zero-height rectangle still gets a valid
                // bitmap. The width is not adjusted, so callers must pass a positive width, as
                // LegendControl does.
                OffscreenBitmap = new Bitmap(DrawingRectangle.Width, Math.Max(DrawingRectangle.Height,1));
            }
            if (OffscreenBitmap.Width != DrawingRectangle.Width || OffscreenBitmap.Height != Math.Max(DrawingRectangle.Height, 1))
            {
                OffscreenBitmap = new Bitmap(DrawingRectangle.Width, Math.Max(DrawingRectangle.Height, 1));
            }

            Graphics anOffScreenGraphics = Graphics.FromImage(OffscreenBitmap);

            // Drawing happens at the bitmap's origin; the rectangle's offset is applied only when
            // the result is copied out.
            Draw(anOffScreenGraphics, new Rectangle(0, 0, DrawingRectangle.Width, DrawingRectangle.Height), mainData);

            g.DrawImageUnscaled(OffscreenBitmap, DrawingRectangle.X, DrawingRectangle.Y);

            anOffScreenGraphics.Dispose();
        }

        public void Draw(Graphics g, Rectangle DrawingRectangle, DataStructures.MainDataStructure mainData)
        {
            // The whole area is cleared first, so even a legend too small to lay out shows as
            // plain white.
            g.FillRectangle(new SolidBrush(Color.White), DrawingRectangle.X, DrawingRectangle.Y, DrawingRectangle.Width, DrawingRectangle.Height);

            // Below 22 pixels wide or 24 pixels high, nothing but the white background is drawn.
            if (DrawingRectangle.Width < LEGEND_RECTANGLE_WIDTH + 10 || DrawingRectangle.Height < LEGEND_RECTANGLE_HEIGHT + 16) { return; }

            int Left = DrawingRectangle.Left;
            float Width;
            float aHeight;
            // Top is the running y position. It starts 2 pixels below the top edge, and each entry
            // advances it by the height that entry used.
            int Top = DrawingRectangle.Top + 2;

            DataStructures.SettingsData.LegendEntry aLegendEntry;

            if (mainData.Settings.PlanSettings.DrawingBlockShowBlocks) //Display shaing and items related to building blocks
            {
                for (int i = 0; i < BlockLegend.Count; i++) //loop through all items to be shaded
                {
                    aLegendEntry = BlockLegend[i];

                    // Text-only entries span the full width less a 2-pixel margin on each side.
                    // Their height is the wrapped text height clamped to 10..50, truncated, plus
                    // 2: a measured 11.3 gives 13, and a measured 80 gives 52.
                    if (aLegendEntry.isTextOnly)
                    {
                        Left = DrawingRectangle.Left + 2;
                        Width = DrawingRectangle.Right - Left - 2;
                        aHeight = (int)Math.Max(Math.Min(g.MeasureString(aLegendEntry.Name, aFont, (int)Width).Height, 50), 10) + 2;
                        g.DrawString(aLegendEntry.Name, aFont, Brushes.Black, new RectangleF(Left, Top, Width, aHeight));
                    }
                    else if (!aLegendEntry.isGraduated)
                    {
                        // Swatch entries put the label to the right of a 12 by 8 box drawn 1 pixel
                        // in from the left and top of the row. The box gets a black outline over
                        // its fill.
                        Left = DrawingRectangle.Left + LEGEND_RECTANGLE_WIDTH + 2;
                        Width = DrawingRectangle.Right - Left - 2;
                        aHeight = (int)Math.Max(Math.Min(g.MeasureString(aLegendEntry.Name, aFont, (int)Width).Height, 50), 10) + 2;
                        g.DrawString(aLegendEntry.Name, aFont, Brushes.Black, new RectangleF(Left, Top, Width, aHeight));

                        g.FillRectangle(new SolidBrush(aLegendEntry.BackColor), DrawingRectangle.Left + 1, Top + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                        g.DrawRectangle(aPen, DrawingRectangle.Left + 1, Top + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                    }
                    else
                    {
                        Left = DrawingRectangle.Left;
                        // A graduated scale takes 30% of the legend height, kept between 25 and
                        // 200 pixels: 400 gives 120, 50 gives 25, and 1000 gives 200. Five extra
                        // pixels separate it from the next entry.
                        aHeight = (float)Math.Min(200, Math.Max(25, (DrawingRectangle.Height * 0.3)));

                        DrawGraduatedScale(g, new Rectangle(Left,Top, DrawingRectangle.Right-Left,(int)aHeight), aLegendEntry.isBreakAtZero, aLegendEntry.isInterpolateWithHue, aLegendEntry.ColorMin, aLegendEntry.ColorMax, aLegendEntry.ColorZero, aLegendEntry.MinVal, aLegendEntry.MaxVal, aLegendEntry.ZeroVal, aLegendEntry.Name);

                        aHeight += 5;
                    }

                    Top += (int)aHeight;
                } //end for items to be shaded
            } //end display shading and related items

            // Route entries continue from wherever the block entries left Top, so with blocks
            // hidden they start at the top.
            if (mainData.Settings.PlanSettings.DrawingShowRoutes) //display shading and items related to transit networks
            {
                for (int i = 0; i < RouteLegend.Count; i++) //loop through all items to be shaded
                {
                    aLegendEntry = RouteLegend[i];

                    if (aLegendEntry.isTextOnly)
                    {
                        Left = DrawingRectangle.Left + 2;
                        Width = DrawingRectangle.Right - Left - 2;
                        aHeight = (int)Math.Max(Math.Min(g.MeasureString(aLegendEntry.Name, aFont, (int)Width).Height, 50), 10) + 2;
                        g.DrawString(aLegendEntry.Name, aFont, Brushes.Black, new RectangleF(Left, Top, Width, aHeight));
                    }
                    else if (!aLegendEntry.isGraduated)
                    {
                        Left = DrawingRectangle.Left + LEGEND_RECTANGLE_WIDTH + 2;
                        Width = DrawingRectangle.Right - Left - 2;
                        aHeight = (int)Math.Max(Math.Min(g.MeasureString(aLegendEntry.Name, aFont, (int)Width).Height, 50), 10) + 2;
                        g.DrawString(aLegendEntry.Name, aFont, Brushes.Black, new RectangleF(Left, Top, Width, aHeight));

                        g.FillRectangle(new SolidBrush(aLegendEntry.BackColor), DrawingRectangle.Left + 1, Top + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                        g.DrawRectangle(aPen, DrawingRectangle.Left + 1, Top + 1, LEGEND_RECTANGLE_WIDTH, LEGEND_RECTANGLE_HEIGHT);
                    }
                    else
                    {
                        Left = DrawingRectangle.Left;
                        aHeight = (float)Math.Min(200, Math.Max(25, (DrawingRectangle.Height * 0.3)));

                        DrawGraduatedScale(g, new Rectangle(Left,Top, DrawingRectangle.Right-Left,(int)aHeight), aLegendEntry.isBreakAtZero, aLegendEntry.isInterpolateWithHue, aLegendEntry.ColorMin, aLegendEntry.ColorMax, aLegendEntry.ColorZero, aLegendEntry.MinVal, aLegendEntry.MaxVal, aLegendEntry.ZeroVal, aLegendEntry.Name);

                        aHeight += 5;
                    }

                    Top += (int)aHeight;
                }
            }

        }


        /// <summary>
        /// Draws a vertical colour ramp with MaxVal at the top and MinVal at the bottom, plus tick
        /// labels to its right. BandCount is the number of colour bands and TickCount the number of
        /// ticks.
        /// </summary>
        public static void DrawGraduatedScale(Graphics g, Rectangle DrawingRectangle, bool isBreakAtZero, bool isInterpolateWithHue, Color ColorMin, Color ColorMax, Color ColorZero, double MinVal, double MaxVal, double ZeroVal, string Name)
        {
            // Uses its own font, disposed at the end, and no instance fields.
            Font LegendFont = new Font("Microsoft Sans Serif", 7);
            Pen aPen = Pens.Black;

            int BandCount = 3;
            int TickCount = 3;

            int Top = DrawingRectangle.Top;
            int Height = DrawingRectangle.Height;

            // Taller scales get more bands and ticks. BandCount is never below 3, so BandCount - 1 is
            // never zero in the divisions below.
            if (Height > 10) BandCount = 5;
            if (Height > 20) BandCount = 11;
            if (Height > 50) TickCount = 5;
            // Example: a height of 30 gives 11 bands and 3 ticks, 80 gives 11 bands and 5 ticks,
            // and 150 gives 21 bands and 7 ticks.
            if (Height > 100) { TickCount = 7; BandCount = 21; }

            int X = DrawingRectangle.Left + 2;
            int Y1;
            int Y2;

            // Brightness and hue of the three colours are rescaled to 0..255, with hue converted
            // from degrees, for the hue-and-lightness interpolation. These values are not used
            // when RGB interpolation is chosen.
            int MinV = (int)(255 * ColorMin.GetBrightness());
            int MinH = (int)(255 * ColorMin.GetHue() / 360.0);
            int MaxV = (int)(255 * ColorMax.GetBrightness());
            int MaxH = (int)(255 * ColorMax.GetHue() / 360.0);
            int ZeroV = (int)(255 * ColorZero.GetBrightness());
            int ZeroH = (int)(255 * ColorZero.GetHue() / 360.0);


            Color aColor;
            double Chainage;
            double Factor;
            for (int i = 0; i < BandCount; i++)
            {
                // Band edges are computed in floating point and truncated, and the last band ends
                // exactly at the bottom so rounding leaves no gap. With Top 0, Height 30 and 11
                // bands, band 0 spans 0..2 and band 10 spans 27..30.
                Y1 = Top + (int)(i * (double)Height / BandCount);
                if (i == BandCount - 1)
                {
                    Y2 = Top + Height;
                }
                else
                {
                    Y2 = Top + (int)((i + 1) * (double)Height / BandCount);
                }
                // ZeroVal is clamped into the range between MinVal and MaxVal, whichever of the
                // two is larger, so the split point always lies on the scale.
                ZeroVal = Math.Max(ZeroVal, Math.Min(MinVal, MaxVal));
                ZeroVal = Math.Min(ZeroVal, Math.Max(MinVal, MaxVal));


                if (isBreakAtZero)
                {
                    // Chainage runs from MaxVal at the first band to MinVal at the last. Bands on
                    // the MaxVal side of ZeroVal, including ZeroVal itself, blend from ColorZero
                    // towards ColorMax by their fraction of that side; the rest blend from
                    // ColorZero towards ColorMin. With MaxVal 10, MinVal -10, ZeroVal 0 and 5
                    // bands, the values are 10, 5, 0, -5 and -10: band 1 is halfway to ColorMax,
                    // band 2 is ColorZero, and band 3 is halfway to ColorMin.
                    Chainage = MaxVal + (i / (double)(BandCount - 1)) * (MinVal - MaxVal);
                    if ((Chainage - ZeroVal) * (MaxVal - ZeroVal) >= 0)
                    {
                        // When ZeroVal equals MaxVal this side has no span, so the factor is 0 and
                        // the band takes ColorZero instead of dividing by zero.
                        if ((MaxVal - ZeroVal) == 0)
                        {
                            Factor = 0;
                        }
                        else
                        {
                            Factor = (Chainage - ZeroVal) / (MaxVal - ZeroVal);
                        }
                        if (isInterpolateWithHue)
                        {
                            aColor = Utils.Colours.InterpolateColorWithHueLum(Factor, 220, ZeroV, MaxV, ZeroH, MaxH);
                        }
                        else
                        {
                            aColor = Utils.Colours.InterpolateColorWithRGB(Factor, ColorZero, ColorMax);
                        }
                    }
                    else
                    {
                        if ((MinVal - ZeroVal) == 0)
                        {
                            Factor = 0;
                        }
                        else
                        {
                            Factor = (Chainage - ZeroVal) / (MinVal - ZeroVal);
                        }
                        if (isInterpolateWithHue)
                        {
                            aColor = Utils.Colours.InterpolateColorWithHueLum(Factor,220, ZeroV, MinV, ZeroH, MinH);
                        }
                        else
                        {
                            aColor = Utils.Colours.InterpolateColorWithRGB(Factor, ColorZero, ColorMin);
                        }
                    }
                }
                else
                {
                    // Without a break, the factor is simply the band's position, from 0 at the top
                    // to 1 at the bottom, blending ColorMax into ColorMin. With 5 bands it is 0,
                    // 0.25, 0.5, 0.75 and 1.
                    Chainage = Math.Abs(i / (double)(BandCount - 1));
                    if (isInterpolateWithHue)
                    {
                        aColor = Utils.Colours.InterpolateColorWithHueLum(Chainage, 220, MaxV, MinV, MaxH, MinH);
                    }
                    else
                    {
                        aColor = Utils.Colours.InterpolateColorWithRGB(Chainage, ColorMax, ColorMin);
                    }
                }

                g.FillRectangle(new SolidBrush(aColor), X, Y1, LEGEND_RECTANGLE_WIDTH, Y2 - Y1);
            }

            // Text height is measured once with the legend font and used to place labels. The
            // bottom label sits one text height above its tick, and the middle labels are centred
            // on theirs.
            int TextHeight = (int)g.MeasureString("012345789.102397", LegendFont).Height;
            // Labels are whole numbers with digit grouping, except that a non-zero range under 10
            // shows up to two decimals. A range of zero keeps whole numbers.
            string Format = "###,###,###,##0";
            if (Math.Abs(MaxVal - MinVal) > 0)
            {
                if (Math.Abs(MaxVal - MinVal) < 0.5)
                {
                    Format = "###,###,###,##0.##";
                }
                else if (Math.Abs(MaxVal - MinVal) < 10)
                {
                    Format = "###,###,###,##0.##";
                }
            }

            // Ticks are 3-pixel lines just right of the ramp, and labels start 4 pixels right of
            // the ramp edge.
            X = DrawingRectangle.Left + 2 + LEGEND_RECTANGLE_WIDTH;
            Y1 = Top + 1;

            g.DrawLine(aPen, X, Y1, X + 3, Y1);
            // Infinite or NaN limits are labelled 0 rather than formatted.
            if (double.IsInfinity(MaxVal) || double.IsNaN(MaxVal))
            {
                g.DrawString("0", LegendFont, Brushes.Black, X + 4, Top + 0);
            }
            else
            {
                g.DrawString(MaxVal.ToString(Format), LegendFont, Brushes.Black, X + 4, Top + 0);
            }

            Y1 = Top + Height - 1;

            g.DrawLine(aPen, X, Y1, X + 3, Y1);
            if (double.IsInfinity(MinVal) || double.IsNaN(MinVal))
            {
                g.DrawString("0", LegendFont, Brushes.Black, X + 4, Y1 - TextHeight);
            }
            else
            {
                g.DrawString(MinVal.ToString(Format), LegendFont, Brushes.Black, X + 4, Y1 - TextHeight);
            }

            // Middle ticks are evenly spaced between the end ticks and labelled with the value at
            // that height. With TickCount 5, Height 80, MaxVal 100 and MinVal 0, they sit 20, 40
            // and 60 pixels down and read 75, 50 and 25.
            for (int i = 1; i < TickCount - 1; i++)
            {
                Y1 = (int)(Top + i * Height / (double)((TickCount - 1)));

                g.DrawLine(aPen, X, Y1, X + 3, Y1);
                Chainage = MaxVal + i * (MinVal - MaxVal) / (double)(TickCount - 1);
                if (double.IsInfinity(Chainage) || double.IsNaN(Chainage))
                {
                    g.DrawString("0", LegendFont, Brushes.Black, X + 4, Y1 - (int)(TextHeight * 0.5));
                }
                else
                {
                    g.DrawString(Chainage.ToString(Format), LegendFont, Brushes.Black, X + 4, Y1 - (int)(TextHeight * 0.5));
                }
            }

            LegendFont.Dispose();
        }

        public void CompileLegendArrays(DataStructures.MainDataStructure mainData)
        {
            // Both lists are rebuilt from scratch, so entries added to or removed from the
            // settings lists afterwards are not seen until this method runs again.
            BlockLegend.Clear();
            RouteLegend.Clear();

            for (int i = 0; i < mainData.Settings.BlockLegend.Count; i++) //building blocks
            {
                BlockLegend.Add(mainData.Settings.BlockLegend[i]);
            }
            for (int i = 0; i < mainData.Settings.RouteLegend.Count; i++) //networks
            {
                RouteLegend.Add(mainData.Settings.RouteLegend[i]);
            }
        }
    }


}
