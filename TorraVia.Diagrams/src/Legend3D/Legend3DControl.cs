/*
 * Legend3DControl is a WinForms control that shows the legend for a MainDataStructure. A
 * Legend3DView paints into a bitmap that the control keeps, and the control then copies that
 * bitmap onto the screen. RedrawControl stores the data and paints at once, and later OnPaint
 * calls repaint the same stored data. The Copy context menu puts a freshly rendered bitmap of the
 * current size and data on the clipboard.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using TorraVia.DataStructures.Blocks;

namespace TorraVia.Diagrams.Legend3D
{
    public class Legend3DControl:Control
    {
        private Legend3DView aLegend3DView;
        private DataStructures.MainDataStructure l_mainData = null;
        private Bitmap OffscreenBitmap = null;
        private ContextMenu aContextMenu;
        private MenuItem mnu_copy;
        
        public Legend3DControl()
        {
            
            aLegend3DView = new Legend3DView();
            // The control paints every pixel itself and the background is never erased first, so
            // the view's white fill is what clears old content. Built-in double buffering is off
            // because the cached bitmap already does that job.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            SetUpContextMenu();
        }

        private void SetUpContextMenu()
        {
            aContextMenu = new ContextMenu();
            mnu_copy = new MenuItem("&Copy");
            mnu_copy.Click += new System.EventHandler(mnu_copy_Click);
            aContextMenu.MenuItems.Add(mnu_copy);  
            ContextMenu = aContextMenu;
        }

        private void mnu_copy_Click(object sender, EventArgs e)
        {
            // Passing true keeps the copied bitmap on the clipboard after the application exits.
            Clipboard.SetDataObject(GetBitmap(), true);
        }

        public void RedrawControl(DataStructures.MainDataStructure mainData)
        {

            l_mainData = mainData;
            
            // The data is kept so that the OnPaint path can repaint it after the control is
            // covered or resized.
            using (Graphics g = CreateGraphics()) DrawOffScreen(g, new Rectangle(0,0,Width,Height), mainData);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawOffScreen(e.Graphics, new Rectangle(0, 0, Width, Height), l_mainData);
        }

        private void DrawOffScreen(Graphics g, Rectangle DrawingRectangle, DataStructures.MainDataStructure mainData)
        {
            // A bitmap cannot have a zero size, so a collapsed control draws nothing.
            if (DrawingRectangle.Width <= 0 || DrawingRectangle.Height <= 0) { return; }
            if (OffscreenBitmap == null)
            {
                OffscreenBitmap = new Bitmap(DrawingRectangle.Width, DrawingRectangle.Height);
            }
            // The cached bitmap is rebuilt only when the requested size changes, so repeated
            // paints at one size reuse it.
            if (OffscreenBitmap.Width != DrawingRectangle.Width || OffscreenBitmap.Height != DrawingRectangle.Height ) 
            {
                OffscreenBitmap.Dispose();
                OffscreenBitmap = new Bitmap(DrawingRectangle.Width, DrawingRectangle.Height);
            }
            Graphics InMemoryGraphics = Graphics.FromImage(OffscreenBitmap);
            
            aLegend3DView.DrawOffScreen(InMemoryGraphics, DrawingRectangle, mainData);
            InMemoryGraphics.Dispose();
            g.DrawImageUnscaled(OffscreenBitmap, 0, 0);
        }

        public Bitmap GetBitmap(int BitmapWidth, int BitmapHeight, DataStructures.MainDataStructure mainData)
        {
            // Rendering goes through DrawOffScreen, so the control's cached bitmap is also resized
            // to the requested size and drawn over. The next paint at the control's own size
            // rebuilds it.
            Bitmap newBitmap = new Bitmap(BitmapWidth, BitmapHeight);
            Graphics InMemoryGraphics = Graphics.FromImage(newBitmap);
            DrawOffScreen(InMemoryGraphics, new Rectangle(0,0,BitmapWidth, BitmapHeight), mainData);
            InMemoryGraphics.Dispose();
            return newBitmap;

        }

        /// <summary>
        /// Used by Copy to render the stored data at the control's current size.
        /// </summary>
        private Bitmap GetBitmap()
        {
            return GetBitmap(this.Width, this.Height, l_mainData);
        }
    }
}
