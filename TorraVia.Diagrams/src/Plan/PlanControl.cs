/*
 * Hosts the plan diagram on screen. In normal mode it adds a scale bar, the NorthThingyView
 * figure, a status line and up to three numbered cross markers over the diagram; in print preview
 * mode it shows a page layout from the diagram instead. RedrawControl stores the data and page
 * settings that OnPaint and the position setter reuse, then draws at once through a bitmap the
 * size of the control. Panning, zooming and setting the centre change the diagram's centre and
 * scale directly and redraw straight away rather than waiting for a paint message. Clicks are
 * mapped back through the inverted drawing transform and reported as world positions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;

namespace TorraVia.Diagrams.Plan
{
    public class PlanControl : Control
    {
        public PlanDiagram aPlanDiagram;
        ScaleView aScaleView;
        NorthThingyView aNorthThingyView;

        DataStructures.MainDataStructure l_mainData;

        Pen ZoomRectanglePen;

        /// <summary>
        /// Chooses between page layout and normal drawing in OnPaint, in both RedrawControl
        /// overloads and in the PointMiddleWorld setter. MoveScreen and ZoomToRectangle draw the
        /// normal view whatever this holds.
        /// </summary>
        public bool isPrintPreview = false;

        /// <summary>
        /// Shared by normal and print preview drawing, and reallocated whenever the requested size
        /// differs from its own.
        /// </summary>
        Bitmap OffscreenBitmap = null;

        public delegate void PositionSelected(Point SelectedPoint);
        /// <summary>
        /// Raised on mouse down with the clicked point converted to world coordinates as whole
        /// numbers.
        /// </summary>
        public event PositionSelected onPositionSelected;

        /// <summary>
        /// Half the arm length of a marker cross, so each cross is 12 pixels across.
        /// </summary>
        private const int MARKER_SIZE = 6;
        private Pen MarkerPen;
        public bool isShowMarker1 = false;
        /// <summary>
        /// Marker positions are in world coordinates and are mapped to pixels through the diagram
        /// transform on every draw, so they stay in place on the plan while it pans and zooms.
        /// </summary>
        public PointF Marker1Position;
        public bool isShowMarker2 = false;
        public PointF Marker2Position;
        public bool isShowMarker3 = false;
        public PointF Marker3Position;

        public PlanControl()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);

            aPlanDiagram = new PlanDiagram();
            ZoomRectanglePen = new Pen(Brushes.Black);
            ZoomRectanglePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            aScaleView = new ScaleView();
            aNorthThingyView = new NorthThingyView();

            MarkerPen = new Pen(Brushes.Black, 2);

            MouseDown += new MouseEventHandler(PlanControl_MouseDown);
        }

        private void PlanControl_MouseDown(object sender, MouseEventArgs e)
        {
            // A zero scale would leave the transform without an inverse, and without plan data
            // there are no settings to transform with, so clicks then report nothing.
            if (onPositionSelected != null && DrawingScale > 0 && l_mainData != null)
            {
                // The matrix maps world coordinates to pixels for the current size, so its inverse
                // maps the click back. If the inversion or the transform throws, the click is
                // dropped without raising the event.
                System.Drawing.Drawing2D.Matrix aMatrix = aPlanDiagram.GetTransformMatrix(Size, l_mainData.Settings);
                try
                {
                    aMatrix.Invert();

                    Point[] p = new Point[1]; p[0] = new Point(e.X, e.Y);

                    aMatrix.TransformPoints(p);

                    onPositionSelected(p[0]);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Passes straight to the diagram; setting it does not redraw.
        /// </summary>
        public Bitmap BackgroundBitmap
        {
            get { return aPlanDiagram.BackgroundBitmap; }
            set { aPlanDiagram.BackgroundBitmap = value; }
        }

        /// <summary>
        /// Pixels per world unit, since MoveScreen and ZoomToRectangle divide pixel offsets by it.
        /// Zero and negative values are ignored, which keeps those divisions finite. Setting it
        /// does not redraw.
        /// </summary>
        public float DrawingScale
        {
            get { return this.aPlanDiagram.DrawingScale; }
            set
            {
                if (value > 0)
                {
                    this.aPlanDiagram.DrawingScale = value; 
                }
            }
        }

        /// <summary>
        /// World point shown at the centre of the view. Setting it redraws at once in whichever
        /// mode is active, using the data and page settings from the last RedrawControl.
        /// </summary>
        public PointF PointMiddleWorld
        {
            get { return aPlanDiagram.PointMiddleWorld; }
            set
            {
                this.aPlanDiagram.PointMiddleWorld = value;
                if (isPrintPreview)
                {
                    using (Graphics g = CreateGraphics()) this.DrawPrintPreview(g, Size, l_mainData, l_PaperSize, l_PageBounds, l_PageMargins, l_isLandscape);
                }
                else
                {
                    using (Graphics g = CreateGraphics()) this.DrawOffScreen(g, Size, l_mainData);
                }
            }
        }

        /// <summary>
        /// Stored in the plan settings, so RedrawControl must have supplied data first. Setting it
        /// schedules a repaint.
        /// </summary>
        public bool isUseSmoothing
        {
            get { return l_mainData.Settings.PlanSettings.DrawingUseSmoothing; }
            set { l_mainData.Settings.PlanSettings.DrawingUseSmoothing = value; this.Invalidate(); }
        }

        public bool isSuspendDetailedDrawing
        {
            get { return aPlanDiagram.isSuspendDetailedDrawing; }
            set { aPlanDiagram.isSuspendDetailedDrawing = value; }
        }

        /// <summary>
        /// Passed to the diagram and the scale bar on the next draw; setting it does not redraw.
        /// </summary>
        private bool l_isImperial = false;
        public bool isImperial { get { return l_isImperial; } set { l_isImperial = value; } }

        public void MoveScreen(int dX, int dY)
        {
            // Pixel offsets become world units by dividing by the scale, and they are subtracted
            // so the content follows the drag. At scale 2, a dX of 10 lowers the centre's X by 5.
            this.aPlanDiagram.PointMiddleWorld.X -= dX / aPlanDiagram.DrawingScale;
            this.aPlanDiagram.PointMiddleWorld.Y -= dY / aPlanDiagram.DrawingScale;

            using (Graphics g = CreateGraphics()) this.DrawOffScreen(g, Size, l_mainData);
        }

        public void DrawZoomRectangle(Rectangle aZoomRectangle)
        {
            Graphics aGraphics = CreateGraphics();
            // RefreshOffScreen runs on the screen graphics before the dashed rectangle is drawn on
            // top. A rectangle without positive width draws nothing after the refresh.
            aPlanDiagram.RefreshOffScreen(aGraphics);

            if (aZoomRectangle.Width > 0)
            {
                aGraphics.DrawRectangle(ZoomRectanglePen, aZoomRectangle);
            }
            aGraphics.Dispose();
        }

        public void ZoomToRectangle(Rectangle aZoomRectangle)
        {
            Graphics aGraphics = CreateGraphics();
            // A zero width or height only refreshes, which avoids a division by zero in the scale
            // step.
            if (aZoomRectangle.Width == 0 || aZoomRectangle.Height == 0)
            {
                aPlanDiagram.RefreshOffScreen(aGraphics);
                aGraphics.Dispose();
                return;
            }
            // The centre moves by the pixel distance from the control's centre to the rectangle's
            // centre, converted with the old scale, so this must happen before the scale changes.
            // The scale then grows by the smaller of the two size ratios so the whole rectangle
            // fits. For an 800x600 control at scale 1 and a 200x100 rectangle at (100,100), X
            // drops by 200, Y drops by 150, and the scale becomes 4.
            aPlanDiagram.PointMiddleWorld.X -= (Width * 0.5f - (aZoomRectangle.Left + 0.5f * aZoomRectangle.Width)) / aPlanDiagram.DrawingScale;
            aPlanDiagram.PointMiddleWorld.Y -= (Height * 0.5f - (aZoomRectangle.Top + 0.5f * aZoomRectangle.Height)) / aPlanDiagram.DrawingScale;
            aPlanDiagram.DrawingScale = aPlanDiagram.DrawingScale * Math.Min(Width / (float)aZoomRectangle.Width, Height / (float)aZoomRectangle.Height);

            this.DrawOffScreen(aGraphics, Size, l_mainData);

            aGraphics.Dispose();
        }

        public Bitmap GetBitmap(int BitmapWidth, int BitmapHeight, DataStructures.MainDataStructure mainData)
        {
            // The caller owns the returned bitmap, which shows the normal view with its overlays
            // and markers. The shared off-screen bitmap is resized to this size along the way and
            // is resized back on the next screen draw.
            Bitmap aBitmap = new Bitmap(BitmapWidth, BitmapHeight);

            Graphics anOffScreenGraphics = Graphics.FromImage(aBitmap);
            DrawOffScreen(anOffScreenGraphics, new Size(BitmapWidth, BitmapHeight), mainData);
            anOffScreenGraphics.Dispose();

            return aBitmap;
        }

        /// <summary>
        /// Page settings kept from the five-argument RedrawControl and reused by every print
        /// preview drawing until that overload is called again.
        /// </summary>
        private PaperSize l_PaperSize;
        private Rectangle l_PageBounds;
        private Margins l_PageMargins;
        private bool l_isLandscape;

        public void RedrawControl(DataStructures.MainDataStructure mainData, PaperSize PaperSize, Rectangle PageBounds, Margins PageMargins, bool isLandscape)
        {
            this.l_mainData = mainData;
            l_PageBounds = PageBounds;
            l_PageMargins = PageMargins;
            l_isLandscape = isLandscape;

            this.l_PaperSize = PaperSize;


            if (isPrintPreview)
            {
                using (Graphics g = CreateGraphics()) this.DrawPrintPreview(g, Size, l_mainData, l_PaperSize, l_PageBounds, l_PageMargins, l_isLandscape);
            }
            else
            {
                using (Graphics g = CreateGraphics()) this.DrawOffScreen(g, Size, l_mainData);
            }


        }
        /// <summary>
        /// Keeps the page settings from the previous five-argument call.
        /// </summary>
        public void RedrawControl(DataStructures.MainDataStructure mainData)
        {
            this.l_mainData = mainData;

            if (isPrintPreview)
            {
                using (Graphics g = CreateGraphics()) this.DrawPrintPreview(g, Size, l_mainData, l_PaperSize, l_PageBounds, l_PageMargins, l_isLandscape);
            }
            else
            {
                using (Graphics g = CreateGraphics()) this.DrawOffScreen(g, Size, l_mainData);
            }
        }

        public void RefreshControl()
        {
            // Refreshes through the diagram without rebuilding this control's off-screen bitmap or
            // overlays.
            using (Graphics g = CreateGraphics()) this.aPlanDiagram.RefreshOffScreen(g);
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            if (isPrintPreview)
            {
                this.DrawPrintPreview(e.Graphics, Size, l_mainData, l_PaperSize, l_PageBounds, l_PageMargins, l_isLandscape);
            }
            else
            {
                this.DrawOffScreen(e.Graphics, Size, l_mainData);
            }
        }

        private void DrawOffScreen(Graphics g, Size DrawingSize, DataStructures.MainDataStructure mainData)
        {
            // Nothing is drawn for an empty size, or before RedrawControl has supplied data.
            if (DrawingSize.Width <= 0 || DrawingSize.Height <= 0 || mainData == null) {return;}

            if (OffscreenBitmap == null)
            {
                OffscreenBitmap = new Bitmap(DrawingSize.Width, DrawingSize.Height);
            }
            if (OffscreenBitmap.Width != DrawingSize.Width || OffscreenBitmap.Height != DrawingSize.Height)
            {
                OffscreenBitmap.Dispose();
                OffscreenBitmap = new Bitmap(DrawingSize.Width, DrawingSize.Height);
            }

            Graphics anOffScreenGraphics = Graphics.FromImage(OffscreenBitmap);

            aPlanDiagram.DrawOffScreen(anOffScreenGraphics, DrawingSize, mainData, l_isImperial);

            // The scale bar fills a 20-pixel strip along the bottom, inset 5 pixels on each side.
            // Its distance is the larger visible world extent: 800x600 pixels at scale 2 gives
            // 400.
            if (mainData.Settings.PlanSettings.DrawingShowScale && DrawingSize.Height > 20 && DrawingSize.Width > 10)
            {
                double MaxDistance = Math.Max(DrawingSize.Width / aPlanDiagram.DrawingScale, DrawingSize.Height / aPlanDiagram.DrawingScale);
                aScaleView.Draw(anOffScreenGraphics, new Rectangle(5, DrawingSize.Height - 20, DrawingSize.Width - 10, 20), aPlanDiagram.DrawingScale, MaxDistance, l_isImperial);
            }
            // The figure sits in the bottom 64 pixels with a 42-pixel diameter, overlapping the
            // scale bar strip. When smoothing is enabled, anti-aliasing is switched on only around
            // this figure and then set back to None.
            if (mainData.Settings.PlanSettings.DrawingShowNorth && DrawingSize.Height > 64 && DrawingSize.Width > 40)
            {
                if (mainData.Settings.PlanSettings.DrawingUseSmoothing)
                {
                    anOffScreenGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                }
                aNorthThingyView.Draw(anOffScreenGraphics, new Rectangle(5, DrawingSize.Height - 64, DrawingSize.Width - 10, 64), 42);
                if (mainData.Settings.PlanSettings.DrawingUseSmoothing)
                {
                    anOffScreenGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                }
            }

            // The status text is drawn at the top left, in the control's font, over the diagram.
            if (l_statusString != "")
                anOffScreenGraphics.DrawString(l_statusString, this.Font, Brushes.Black, 0, 0);

            PointF[] p = new PointF[1];
            // One transform for the drawing size maps every marker, and p is a single-element
            // buffer reused for all three.
            System.Drawing.Drawing2D.Matrix aM = aPlanDiagram.GetTransformMatrix(DrawingSize, mainData.Settings);
            if (isShowMarker1)
            {
                p[0] = Marker1Position;
                aM.TransformPoints(p);
                anOffScreenGraphics.DrawLine(MarkerPen, p[0].X - MARKER_SIZE, p[0].Y, p[0].X + MARKER_SIZE, p[0].Y);
                anOffScreenGraphics.DrawLine(MarkerPen, p[0].X, p[0].Y - MARKER_SIZE, p[0].X, p[0].Y + MARKER_SIZE);
                anOffScreenGraphics.DrawString("1", this.Font, Brushes.Black, p[0].X + 2, p[0].Y + 2);
            }
            if (isShowMarker2)
            {
                p[0] = Marker2Position;
                aM.TransformPoints(p);
                anOffScreenGraphics.DrawLine(MarkerPen, p[0].X - MARKER_SIZE, p[0].Y, p[0].X + MARKER_SIZE, p[0].Y);
                anOffScreenGraphics.DrawLine(MarkerPen, p[0].X, p[0].Y - MARKER_SIZE, p[0].X, p[0].Y + MARKER_SIZE);
                anOffScreenGraphics.DrawString("2", this.Font, Brushes.Black, p[0].X + 2, p[0].Y + 2);
            }
            if (isShowMarker3)
            {
                p[0] = Marker3Position;
                aM.TransformPoints(p);
                anOffScreenGraphics.DrawLine(MarkerPen, p[0].X - MARKER_SIZE, p[0].Y, p[0].X + MARKER_SIZE, p[0].Y);
                anOffScreenGraphics.DrawLine(MarkerPen, p[0].X, p[0].Y - MARKER_SIZE, p[0].X, p[0].Y + MARKER_SIZE);
                anOffScreenGraphics.DrawString("3", this.Font, Brushes.Black, p[0].X + 2, p[0].Y + 2);
            }

            // Everything is composed off screen and copied in one step, so the target never shows
            // a half-drawn plan.
            anOffScreenGraphics.Dispose();

            g.DrawImageUnscaled(OffscreenBitmap, 0, 0);
        }

        private void DrawPrintPreview(Graphics g, Size DrawingSize, DataStructures.MainDataStructure mainData, PaperSize PaperSize, Rectangle PageBounds, Margins PageMargins, bool isLandscape)
        {
            // Print preview shows only the diagram's page layout, without the scale bar, figure,
            // status text or markers.
            if (DrawingSize.Width <= 0 || DrawingSize.Height <= 0 || mainData == null) {return;}

            if (OffscreenBitmap == null)
            {
                OffscreenBitmap = new Bitmap(DrawingSize.Width, DrawingSize.Height);
            }
            if (OffscreenBitmap.Width != DrawingSize.Width || OffscreenBitmap.Height != DrawingSize.Height)
            {
                OffscreenBitmap.Dispose();
                OffscreenBitmap = new Bitmap(DrawingSize.Width, DrawingSize.Height);
            }

            Graphics anOffScreenGraphics = Graphics.FromImage(OffscreenBitmap);

            aPlanDiagram.DrawPrintPreview(anOffScreenGraphics, DrawingSize, PaperSize, PageBounds, PageMargins, isLandscape, mainData, l_isImperial);

            anOffScreenGraphics.Dispose();

            g.DrawImageUnscaled(OffscreenBitmap, 0, 0);
        }

        private string l_statusString = "";
        public string StatusString {
            get {return l_statusString;}
            set
            {
                l_statusString = value;
                // Invalidate only schedules a repaint, so the new text appears when OnPaint runs.
                this.Invalidate();
            }
        }
    }
}
