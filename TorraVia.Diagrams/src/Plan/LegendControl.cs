/*
 * Shows the plan legend in a WinForms control and lets it be copied to the clipboard as an image.
 * RedrawControl stores the data, has the LegendView rebuild its entry lists and paints at once.
 * OnPaint later repaints from the stored data without rebuilding those lists. Drawing goes through
 * a bitmap kept at the control's size: LegendView renders into it, and the result is then copied
 * to the screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorraVia.Diagrams.Plan
{
    public class LegendControl : Control
    {
        LegendView aLegendView;

        DataStructures.MainDataStructure l_mainData;

        Bitmap OffscreenBitmap = null;

        private ContextMenu aContextMenu;
        private MenuItem mnu_copy;

        public LegendControl()
        {
            aLegendView = new LegendView();
            // Opaque with AllPaintingInWmPaint skips background erasing, since each paint covers
            // the whole client area with the off-screen bitmap. The built-in double buffer is
            // turned off because that bitmap already does the same job.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            SetStyle(ControlStyles.ResizeRedraw, true);

            SetUpContextMenu();
        }

        private void SetUpContextMenu()
        {
            aContextMenu = new ContextMenu();

            mnu_copy = new MenuItem("&Copy");
            mnu_copy.Click += new EventHandler(mnu_copy_Click);
            aContextMenu.MenuItems.Add(mnu_copy);

            ContextMenu = aContextMenu;
        }

        private void mnu_copy_Click(object sender, EventArgs e)
        {
            // Renders a fresh bitmap at the current size. Passing true keeps the image on the
            // clipboard after the application exits.
            Clipboard.SetDataObject(GetBitmap(), true);
        }

        public void RedrawControl(DataStructures.MainDataStructure mainData)
        {
            this.l_mainData = mainData;
            aLegendView.CompileLegendArrays(l_mainData);
            using (Graphics g = CreateGraphics()) this.DrawOffScreen(g, new Rectangle(0, 0, Width, Height), mainData);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            this.DrawOffScreen(e.Graphics, new Rectangle(0, 0, Width, Height), l_mainData);
        }

        private void DrawOffScreen(Graphics g, Rectangle DrawingRectanlge, DataStructures.MainDataStructure mainData)
        {
            // Zero-sized areas return early because a Bitmap cannot be created with a zero
            // dimension.
            if (DrawingRectanlge.Width <= 0 || DrawingRectanlge.Height <= 0) { return; }

            if (OffscreenBitmap == null)
            {
                OffscreenBitmap = new Bitmap(DrawingRectanlge.Width, DrawingRectanlge.Height);
            }
            if (OffscreenBitmap.Width != DrawingRectanlge.Width || OffscreenBitmap.Height != DrawingRectanlge.Height)
            {
                OffscreenBitmap.Dispose();
                OffscreenBitmap = new Bitmap(DrawingRectanlge.Width, DrawingRectanlge.Height);
            }

            Graphics anOffScreenGraphics = Graphics.FromImage(OffscreenBitmap);

            aLegendView.DrawOffScreen(anOffScreenGraphics, DrawingRectanlge, mainData);

            anOffScreenGraphics.Dispose();

            g.DrawImageUnscaled(OffscreenBitmap, 0, 0);
        }

        public Bitmap GetBitmap(int BitmapWidth, int BitmapHeight, DataStructures.MainDataStructure mainData)
        {
            // The caller owns the returned bitmap. Rendering passes through DrawOffScreen, so the
            // cached bitmap is resized to this size and is resized back on the control's next
            // paint.
            Bitmap aBitmap = new Bitmap(BitmapWidth, BitmapHeight);

            Graphics anOffScreenGraphics = Graphics.FromImage(aBitmap);
            DrawOffScreen(anOffScreenGraphics, new Rectangle(0, 0, BitmapWidth, BitmapHeight), mainData);
            anOffScreenGraphics.Dispose();

            return aBitmap;
        }

        private Bitmap GetBitmap()
        {
            return GetBitmap(Width, Height, l_mainData);
        }

    }
}
