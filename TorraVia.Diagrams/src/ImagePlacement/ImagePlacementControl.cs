/*
 * Shows an image panned and zoomed around a chosen point and turns clicks into image coordinates.
 * PointMiddleWorld is the image point drawn at the control's centre, and DrawingScale is the
 * number of screen pixels per image pixel. Each draw maps a point p to centre + (p -
 * PointMiddleWorld) * scale, and the mouse handler applies the inverse before raising
 * onPositionSelected. MoveScreen and ZoomToRectangle change these two values from screen-space
 * drags and rectangles. All drawing, including up to three numbered cross markers, goes through an
 * offscreen bitmap.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;

namespace TorraVia.Diagrams.ImagePlacement
{
    public class ImagePlacementControl : Control
    {
        /// <summary>
        /// Reused across paints and recreated when the control size changes.
        /// </summary>
        private Bitmap OffscreenBitmap;
        /// <summary>
        /// Drawn in image pixel coordinates; when it is null a centred text message is shown
        /// instead.
        /// </summary>
        public Bitmap ImageBitmap;
        private Pen ZoomRectanglePen;
        private Pen MarkerPen;
        private const int MARKER_SIZE = 6;

        public Color GridColor1000 = Color.Blue;
        public Color GridColor100 = Color.Red;
        public Color GridColor10 = Color.Black;
        public Color GridColor1 = Color.LightGray;

        /// <summary>
        /// Image point shown at the centre of the control.
        /// </summary>
        private PointF l_PointMiddleWorld;
        /// <summary>
        /// Screen pixels per image pixel; setting it through the property does not redraw.
        /// </summary>
        private float l_DrawingScale = 1;
        /// <summary>
        /// Each marker is drawn only while its flag is set, and marker positions are in image
        /// coordinates.
        /// </summary>
        public bool isShowMarker1;
        public Point Marker1Position;
        public bool isShowMarker2;
        public Point Marker2Position;
        public bool isShowMarker3;
        public Point Marker3Position;

        /// <summary>
        /// Raised on a mouse-down of any button, with the clicked point in image coordinates.
        /// </summary>
        public delegate void PositionSelected(Point SelectedPoint);
        public event PositionSelected onPositionSelected;

        public ImagePlacementControl()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Opaque, true);
            // The control's own offscreen bitmap takes the place of the framework double buffer.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);

            // Each grid colour gets alpha 72 over its base colour.
            GridColor1000 = Color.FromArgb(60 + 12, Color.Blue);
            GridColor100 = Color.FromArgb(60 + 12, Color.Red);
            GridColor10 = Color.FromArgb(60 + 12, Color.Black);
            GridColor1 = Color.FromArgb(60 + 12, Color.LightGray);
            ZoomRectanglePen = new Pen(Brushes.Red);
            ZoomRectanglePen.DashStyle = DashStyle.Dash;
            MarkerPen = new Pen(Brushes.Black, 2);

            this.MouseDown += new MouseEventHandler(ImagePlacementControl_MouseDown);
        }

        /// <summary>
        /// Inverts the draw mapping. Example: width 400, PointMiddleWorld.X 100 and scale 2 with a
        /// click at X 250 give 250 - (200 - 200) = 250, then 250 / 2 = 125. The scale check avoids
        /// dividing by zero.
        /// </summary>
        void ImagePlacementControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (onPositionSelected != null && l_DrawingScale > 0)
            {
                Point SelectedPoint = new Point();
                SelectedPoint.X = (int)Math.Round((e.X - (this.Width * 0.5f - this.PointMiddleWorld.X * l_DrawingScale)) / l_DrawingScale, 0);
                SelectedPoint.Y = (int)Math.Round((e.Y - (this.Height * 0.5f - this.PointMiddleWorld.Y * l_DrawingScale)) / l_DrawingScale, 0);
                onPositionSelected(SelectedPoint);
            }
        }

        public float DrawingScale
        {
            set
            {
                l_DrawingScale = value;
            }
            get
            {
                return l_DrawingScale;
            }
        }

        public PointF PointMiddleWorld
        {
            get
            {
                return l_PointMiddleWorld;
            }
            // Every change redraws the control immediately.
            set
            {
                l_PointMiddleWorld = value;
                using (Graphics g = this.CreateGraphics()) this.DrawOffScreen(g, new Rectangle(0, 0, this.Width, this.Height));
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            this.DrawOffScreen(pe.Graphics, new Rectangle(0, 0, this.Width, this.Height));
        }

        private void DrawOffScreen(Graphics g, Rectangle DrawingRectangle)
        {
            // Widths of 10 pixels or less skip drawing, which also keeps zero sizes away from the
            // Bitmap constructor.
            if (DrawingRectangle.Width <= 10 || DrawingRectangle.Height <= 0) return;

            if (OffscreenBitmap == null) OffscreenBitmap = new Bitmap(DrawingRectangle.Width, DrawingRectangle.Height);

            if (OffscreenBitmap.Width != DrawingRectangle.Width || OffscreenBitmap.Height != DrawingRectangle.Height)
            {
                OffscreenBitmap.Dispose(); OffscreenBitmap = new Bitmap(DrawingRectangle.Width, DrawingRectangle.Height);
            }

            Graphics ag = Graphics.FromImage(OffscreenBitmap);
            ag.FillRectangle(new SolidBrush(this.BackColor), new RectangleF(0, 0, DrawingRectangle.Width, DrawingRectangle.Height));

            if (this.ImageBitmap != null)
            {
                // Screen position of the image's top-left corner.
                float BLeft = DrawingRectangle.X + DrawingRectangle.Width * 0.5f - (int)(this.PointMiddleWorld.X * l_DrawingScale);
                float BTop = DrawingRectangle.Y + DrawingRectangle.Height * 0.5f - (int)(this.PointMiddleWorld.Y * l_DrawingScale);
                float BWidth = this.ImageBitmap.Width * l_DrawingScale;
                float BHeight = this.ImageBitmap.Height * l_DrawingScale;

                ag.DrawImage(this.ImageBitmap, BLeft, BTop, BWidth, BHeight);
            }
            else
            {
                string noBackground = "No images added to ground plane yet";
                // The width limit lets long text wrap, and the wrapped block is centred.
                SizeF stringSize = ag.MeasureString(noBackground, Font, DrawingRectangle.Width - 5);

                ag.DrawString(noBackground, this.Font,
                    Brushes.Black, new RectangleF(
                        2 + DrawingRectangle.Width * 0.5f - stringSize.Width * 0.5f,
                        DrawingRectangle.Height * 0.5f - stringSize.Height * 0.5f,
                        stringSize.Width, DrawingRectangle.Height));
            }

            Point ImgPoint = new Point();

            // Draws a cross of MARKER_SIZE pixels on each side of the point, with its number 2
            // pixels below and to the right.
            if (this.isShowMarker1)
            {
                ImgPoint.X = (int)Math.Round(DrawingRectangle.X + DrawingRectangle.Width * 0.5f - this.PointMiddleWorld.X * l_DrawingScale + this.Marker1Position.X * l_DrawingScale, 0);
                ImgPoint.Y = (int)Math.Round(DrawingRectangle.Y + DrawingRectangle.Height * 0.5f - this.PointMiddleWorld.Y * l_DrawingScale + this.Marker1Position.Y * l_DrawingScale, 0);
                ag.DrawLine(MarkerPen, ImgPoint.X - MARKER_SIZE, ImgPoint.Y, ImgPoint.X + MARKER_SIZE, ImgPoint.Y);
                ag.DrawLine(MarkerPen, ImgPoint.X, ImgPoint.Y - MARKER_SIZE, ImgPoint.X, ImgPoint.Y + MARKER_SIZE);
                ag.DrawString("1", Font, Brushes.Black, ImgPoint.X + 2, ImgPoint.Y + 2);
            }

            if (this.isShowMarker2)
            {
                ImgPoint.X = (int)Math.Round(DrawingRectangle.X + DrawingRectangle.Width * 0.5f - this.PointMiddleWorld.X * l_DrawingScale + this.Marker2Position.X * l_DrawingScale, 0);
                ImgPoint.Y = (int)Math.Round(DrawingRectangle.Y + DrawingRectangle.Height * 0.5f - this.PointMiddleWorld.Y * l_DrawingScale + this.Marker2Position.Y * l_DrawingScale, 0);
                ag.DrawLine(MarkerPen, ImgPoint.X - MARKER_SIZE, ImgPoint.Y, ImgPoint.X + MARKER_SIZE, ImgPoint.Y);
                ag.DrawLine(MarkerPen, ImgPoint.X, ImgPoint.Y - MARKER_SIZE, ImgPoint.X, ImgPoint.Y + MARKER_SIZE);
                ag.DrawString("2", Font, Brushes.Black, ImgPoint.X + 2, ImgPoint.Y + 2);
            }

            if (this.isShowMarker3)
            {
                ImgPoint.X = (int)Math.Round(DrawingRectangle.X + DrawingRectangle.Width * 0.5f - this.PointMiddleWorld.X * l_DrawingScale + this.Marker3Position.X * l_DrawingScale, 0);
                ImgPoint.Y = (int)Math.Round(DrawingRectangle.Y + DrawingRectangle.Height * 0.5f - this.PointMiddleWorld.Y * l_DrawingScale + this.Marker3Position.Y * l_DrawingScale, 0);
                ag.DrawLine(MarkerPen, ImgPoint.X - MARKER_SIZE, ImgPoint.Y, ImgPoint.X + MARKER_SIZE, ImgPoint.Y);
                ag.DrawLine(MarkerPen, ImgPoint.X, ImgPoint.Y - MARKER_SIZE, ImgPoint.X, ImgPoint.Y + MARKER_SIZE);
                ag.DrawString("3", Font, Brushes.Black, ImgPoint.X + 2, ImgPoint.Y + 2);
            }

            ag.Dispose();

            g.DrawImageUnscaled(OffscreenBitmap, 0, 0);
        }

        /// <summary>
        /// The rectangle is drawn straight onto the screen after the redraw, not into the offscreen
        /// bitmap, so the next paint erases it. A width of zero or less shows no rectangle.
        /// </summary>
        public void DrawZoomRectangle(Rectangle aZoomRectangle)
        {
            Graphics MainGraphics = this.CreateGraphics();
            this.DrawOffScreen(MainGraphics, new Rectangle(0, 0, this.Width, this.Height));

            if (aZoomRectangle.Width > 0) MainGraphics.DrawRectangle(ZoomRectanglePen, aZoomRectangle);

            MainGraphics.Dispose();
        }

        /// <summary>
        /// A drag of dX pixels moves the centre point by dX / scale in the opposite direction, so
        /// the content follows the pointer; with scale 2 and dX 10 it moves 5 units. The property
        /// setter already redraws, and the call below draws again.
        /// </summary>
        public void MoveScreen(int dX, int dY)
        {
            PointF pointMiddleWorld = this.PointMiddleWorld;
            pointMiddleWorld.X -= dX / this.DrawingScale;
            pointMiddleWorld.Y -= dY / this.DrawingScale;
            this.PointMiddleWorld = pointMiddleWorld;

            using (Graphics g = this.CreateGraphics()) this.DrawOffScreen(g, new Rectangle(0, 0, this.Width, this.Height));
        }

        /// <summary>
        /// Centres the view on the rectangle and scales it up by the smaller fit ratio. Example: in
        /// a 400 x 300 control, a rectangle at Left 100, Top 50 with size 100 x 75 has its centre
        /// at 150, 87.5. That is 50 and 62.5 pixels from the control's centre, so the centre point
        /// moves 50 / scale and 62.5 / scale towards it, and the scale is multiplied by min(4, 4) =
        /// 4.
        /// </summary>
        public void ZoomToRectangle(Rectangle aZoomRectangle)
        {
            Graphics MainGraphics = this.CreateGraphics();

            // A rectangle with no width or height only redraws, leaving position and scale
            // unchanged.
            if (aZoomRectangle.Width == 0 || aZoomRectangle.Height == 0)
            {
                this.DrawOffScreen(MainGraphics, new Rectangle(0, 0, this.Width, this.Height)); MainGraphics.Dispose(); return;
            }

            l_PointMiddleWorld.X -= (this.Width * 0.5f - (aZoomRectangle.Left + 0.5f * aZoomRectangle.Width)) / l_DrawingScale;
            l_PointMiddleWorld.Y -= (this.Height * 0.5f - (aZoomRectangle.Top + 0.5f * aZoomRectangle.Height)) / l_DrawingScale;
            l_DrawingScale *= Math.Min((float)this.Width / aZoomRectangle.Width, (float)this.Height / aZoomRectangle.Height);
            MainGraphics.Dispose();

            this.DrawOffScreen(MainGraphics, new Rectangle(0, 0, this.Width, this.Height));
            MainGraphics.Dispose();
        }
    }
}
