/*
 * LegendLandUseControl is a WinForms control that shows the land-use split of one BlockData, or a
 * warning text in its place. It keeps the last block, a copy of the default land-use colours and
 * the warning, so OnPaint can repaint the same state. Both RedrawControl overloads update that
 * state and paint at once. Painting goes through a cached bitmap sized to the control, inside
 * which a LegendLandUseView draws with a margin. The area unit, conversion factor, no-land-use
 * colour and area-display properties pass straight through to that view.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using TorraVia.DataStructures.Blocks;

namespace TorraVia.Diagrams.LegendLandUse
{
    public class LegendLandUseControl:Control
    {
        private LegendLandUseView aLegendLandUseView;
        private BlockData l_BlockData;
        private Color[] l_DefaultLandUseColors;
        private string l_WarningText = "";
        private Bitmap OffscreenBitmap = null;
        public string SymbolArea
        {
            get { return aLegendLandUseView.SymbolArea; }
            set { aLegendLandUseView.SymbolArea = value; }
        }
        public double ConversionFactorArea
        {
            get { return aLegendLandUseView.ConversionFactorArea; }
            set { aLegendLandUseView.ConversionFactorArea = value; }
        }
        public Color ColorNoLandUse
        {
            get { return aLegendLandUseView.ColorNoLandUse; }
            set { aLegendLandUseView.ColorNoLandUse = value; }
        }
        public int DrawnHeight
        {
            // The height reached by the view's last complete legend, measured from the top of its
            // inset area rather than from the control's top.
            get { return aLegendLandUseView.DrawnHeight; }
        }
        public bool isDisplayArea
        {
            get { return aLegendLandUseView.isDisplayArea; }
            set { aLegendLandUseView.isDisplayArea = value; }
        }

        public LegendLandUseControl()
        {
            aLegendLandUseView = new LegendLandUseView();
            // All pixels are painted by this code, the background is not erased first, the control
            // repaints on resize, and its own bitmap replaces built-in double buffering.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
        }

        public void RedrawControl(BlockData aBlockData, Color[] aDefaultLandUseColors)
        {
            // Clearing the warning lets the new block's legend show, since a non-empty warning
            // replaces the legend.
            l_WarningText = "";
            l_BlockData = aBlockData;

            // The colours are copied, so later changes to the caller's array do not reach
            // painting. A null array keeps the colours from an earlier call.
            if (aDefaultLandUseColors != null)
            {
                l_DefaultLandUseColors = new Color[aDefaultLandUseColors.Length];
                for (int i = 0; i <= aDefaultLandUseColors.Length - 1; i++)
                {
                    l_DefaultLandUseColors[i] = aDefaultLandUseColors[i];
                }
            }
            using (Graphics g = CreateGraphics()) DrawOffScreen(g, new Rectangle(0,0,Width,Height), l_BlockData, l_DefaultLandUseColors);
        }

        public void RedrawControl(string WarningText)
        {
            // Block and colours from earlier calls stay, so a later call here with an empty string
            // shows the legend again.
            l_WarningText = WarningText;
            using (Graphics g = CreateGraphics()) DrawOffScreen(g, new Rectangle(0, 0, Width, Height), l_BlockData, l_DefaultLandUseColors);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawOffScreen(e.Graphics, new Rectangle(0, 0, Width, Height), l_BlockData, l_DefaultLandUseColors);
        }

        private void DrawOffScreen(Graphics g, Rectangle DrawingRectangle, BlockData aBlockData, Color[] aDefaultLandUseColors)
        {
            if (DrawingRectangle.Width <= 0 || DrawingRectangle.Height <= 0) { return; }
            if (OffscreenBitmap == null)
            {
                OffscreenBitmap = new Bitmap(DrawingRectangle.Width, DrawingRectangle.Height);
            }
            if (OffscreenBitmap.Width != DrawingRectangle.Width || OffscreenBitmap.Height != DrawingRectangle.Height)
            {
                OffscreenBitmap.Dispose();
                OffscreenBitmap = new Bitmap(DrawingRectangle.Width, DrawingRectangle.Height);
            }
            Graphics InMemoryGraphics = Graphics.FromImage(OffscreenBitmap);
            // The whole bitmap is whitened first because the view only paints its inset area.
            InMemoryGraphics.FillRectangle(Brushes.White, DrawingRectangle);
            // The view gets a 10-pixel margin left and right and 2 pixels top and bottom. A 200 by
            // 100 control gives the rectangle (10, 2, 180, 96), and the size is clamped to zero
            // when the control is smaller.
            aLegendLandUseView.DrawOffScreen(InMemoryGraphics, 
                new Rectangle(10, 2, Math.Max(0, DrawingRectangle.Width - 20), 
                Math.Max(0, DrawingRectangle.Height - 4)), aBlockData, l_DefaultLandUseColors, l_WarningText);
            InMemoryGraphics.Dispose();
            g.DrawImageUnscaled(OffscreenBitmap, 0, 0);
        }
    }
}
