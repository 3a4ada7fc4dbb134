/*
 * Renders a top-down plan of the model held in MainDataStructure onto a GDI+ Graphics, for the
 * screen, for printing and for a print preview. Draw does the core work and paints in a fixed
 * order: background, ground-plane images, routes and junctions, open spaces, blocks, grid, city
 * items, general objects, graphics objects, DXF base maps, then trees. It maps world points to
 * pixels through GetTransformMatrix, which reads DrawingScale and PointMiddleWorld. DrawOffScreen
 * caches a frame in a bitmap that RefreshOffScreen can repaint. DrawPrint lays out a page and
 * swaps DrawingScale while it draws, and DrawPrintPreview renders that page into a second bitmap
 * and shrinks it to fit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.GeneralObjects;
using TorraVia.DataStructures.GlobalObjects;
using TorraVia.DataStructures.GraphicsObjects;
using TorraVia.DataStructures.Nodes;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.Settings;
using TorraVia.Utils;

namespace TorraVia.Diagrams.Plan
{
    /// <summary>
    /// Keeps view state between calls, so one instance carries the scale, the centre, the cached
    /// pens and the bitmaps from frame to frame. Its static tree paths and azimuth tables are
    /// rebuilt by every constructor and shared by all instances, so building a second PlanDiagram
    /// replaces them for the first as well.
    /// </summary>
    public class PlanDiagram
    {
        #region MEMBER VARIABLES

        /// <summary>
        /// Scale bar helper. Only DrawPrint uses it, and it gets a 20-pixel-high strip along the
        /// bottom of the plan area once that area is wider than 10 and the plan part is taller than
        /// 20.
        /// </summary>
        private ScaleView aScaleView;
        /// <summary>
        /// North indicator helper. DrawPrint draws it in a strip 64 high at the bottom of the plan
        /// area, and only when that area is taller than 64 and wider than 40.
        /// </summary>
        private NorthThingyView aNorthThingyView;
        /// <summary>
        /// Public so callers can reach the legend directly. DrawPrint recompiles it from the model
        /// and places it to the right of the plan whenever a legend is requested and the legend
        /// width is positive.
        /// </summary>
        public LegendView aLegendView;
        /// <summary>
        /// World offset that GetTransformMatrix subtracts before scaling. DrawGrid also anchors its
        /// lines to this point. Moving it pans the view.
        /// </summary>
        public PointF PointMiddleWorld;

        /// <summary>
        /// Frame cache filled by DrawOffScreen. It is reused while the requested size is unchanged
        /// and replaced otherwise, so a steady window size allocates no new bitmap per frame.
        /// </summary>
        private Bitmap OffscreenBitmap;
        /// <summary>
        /// BackgroundBitmap is drawn at its own pixel size at the top-left corner before any model
        /// content, and it still appears when mainData is null. OffscreenBitmapPrint holds a whole
        /// printed page for the preview, at one pixel per page unit of PageBounds.
        /// </summary>
        public Bitmap BackgroundBitmap, OffscreenBitmapPrint;

        private Font aFont;

        ///Used for calculating fonts
        private Bitmap DummyBitmap;
        /// <summary>
        /// Copies of the centre and scale taken in DrawOffScreen just before rendering, so they
        /// describe what the cached bitmap shows. Callers can compare them with the current values
        /// to tell whether the cache is stale.
        /// </summary>
        public PointF LastPointMiddleWorld;
        /// <summary>
        /// DrawingScale is pixels (or page units) per world unit, and GetTransformMatrix and
        /// DrawGrid both multiply by it. DrawPrint overwrites it for the page and restores the
        /// screen value before returning.
        /// </summary>
        public float DrawingScale = 1f, LastDrawingScale;
        /// <summary>
        /// Width of the block-colour pen that Draw creates on each call.
        /// </summary>
        public float PenWeight = 1f;
        /// <summary>
        /// Backing field of isSuspendDetailedDrawing. While true, Draw skips the shading pass,
        /// antialiasing, ground-plane images, route-node shading, legend clearing, perimeter models
        /// and all trees, which gives a cheaper frame.
        /// </summary>
        private bool l_isSuspendDetailedDrawing;
        /// <summary>
        /// Plain pass-through property with no side effects; the flag takes effect on the next
        /// Draw.
        /// </summary>
        public bool isSuspendDetailedDrawing
        {
            get
            {
                return l_isSuspendDetailedDrawing;
            }
            set
            {
                l_isSuspendDetailedDrawing = value;
            }
        }

        /// <summary>
        /// Outline pens, rebuilt by SetPens at the start of every Draw from the plan colours and
        /// line weight. pen12Route also outlines city items, general objects, graphics objects,
        /// trees, DXF maps and route boundaries. Draw changes the dash style of pen12, pen25, pen35
        /// and pen50 per block, so their style at any moment depends on the block drawn last.
        /// </summary>
        private Pen pen50, pen35, pen25, pen25Route, pen12, pen12Route;
        public float OverdrawFraction = 1.5f;
        /// <summary>
        /// Opaque defaults only; the constructor replaces all four with alpha 72, about 28%
        /// opacity, so grid lines do not hide the blocks drawn under them. DrawGrid uses one colour
        /// per spacing: 1, 10, 100 and 1000 metres, or the yard and mile steps in imperial.
        /// </summary>
        public Color GridColor1000 = Color.Blue;
        public Color GridColor100 = Color.Red;
        public Color GridColor10 = Color.Black;
        public Color GridColor1 = Color.LightGray;
        /// <summary>
        /// Tree outlines in unit coordinates, built once per construction and copied into a fresh
        /// path for every tree. DrawTree then scales the copy by half the canopy or trunk width, so
        /// these shared paths are never changed in place.
        /// </summary>
        private static GraphicsPath gpCanopy, gpTrunk;
        /// <summary>
        /// Ratio of the printed page to the world, that is, the denominator of a 1:N scale, set by
        /// DrawPrint. It stays 1 when the page has no room for a plan.
        /// </summary>
        public float PrintToPageScale = 1f;

        // Tree representation
        private static double[] XCoordsCanopy = new double[] { 0, 15, 3, 12, 19, 17, 37, 49, 48, 88, 95, 105, 124, 131, 139, 135, 151, 160, 151, 163, 159, 153, 155, 141, 130, 135, 115, 99, 80, 77, 65, 48, 42, 29, 13, 25, 11, 4, 0 };
        /// <summary>
        /// Read pairwise with XCoordsCanopy by index, so both tables must keep the same length. The
        /// first and last pairs are equal, which closes the outline without an explicit close.
        /// </summary>
        private static double[] YCoordsCanopy = new double[] { 78, 74, 69, 38, 43, 31, 13, 23, 9, 0, 14, 3, 10, 17, 25, 37, 30, 50, 60, 64, 99, 106, 117, 134, 132, 147, 160, 153, 159, 143, 153, 152, 142, 145, 120, 114, 114, 104, 78 };
        /// <summary>
        /// Trunk outline tables, read pairwise by index like the canopy tables; the first and last
        /// pairs are also equal, so the outline closes.
        /// </summary>
        private static double[] XCoordsTrunk = new double[] { 0, 6, 11, 12, 7, 2, 0 };
        private static double[] YCoordsTrunk = new double[] { 5, 0, 2, 7, 12, 11, 5 };

        //Pre-computed cosine and sine arrays.
        private static int NCylinderAzimuths = 40;
        /// <summary>
        /// Hold NCylinderAzimuths + 1 entries at steps of 360/40 = 9 degrees. The last entry
        /// repeats the angle of the first (2π against 0), so a cylinder outline built from them
        /// ends where it began.
        /// </summary>
        private static float[] AzimuthCosValues, AzimuthSinValues;
        #endregion

        #region PUBLIC FUNCTIONS
        /// <summary>
        /// Sets the grid colours and the starting centre, then turns the tree tables into unit
        /// paths and fills the cylinder trig tables. Each coordinate is offset by half the largest
        /// absolute value on its axis and divided by that half, so non-negative data maps from 0 to
        /// -1 and from the maximum to +1. The X and Y axes are scaled independently.
        /// </summary>
        public PlanDiagram()
        {
            DummyBitmap = new Bitmap(100, 100);

            aFont = new Font("Microsoft Sans Serif", 7);

            // Color.FromArgb(alpha, baseColor) keeps the hue and sets the alpha to 72 of 255.
            GridColor1000 = Color.FromArgb(72, Color.Blue);
            GridColor100 = Color.FromArgb(72, Color.Red);
            GridColor10 = Color.FromArgb(72, Color.Black);
            GridColor1 = Color.FromArgb(72, Color.LightGray);

            // Both start at the world origin, so the first LastPointMiddleWorld comparison matches
            // the initial view.
            LastPointMiddleWorld = PointMiddleWorld = new PointF(0, 0);

            //Precalculate some datasets

            // Create tree trunk and canopy graphics paths from the tables of X and Y coordinates above.
            //Path scaled and displaced so it sits in the unit circle (ie (-1,-1),(-1,1),(1,1),(1,-1)) centered on the origin.
            PointF[] intVertices;
            byte[] intTypes;
            // Every vertex is tagged as a line point, so GraphicsPath draws the table as one
            // polyline from the first vertex through the rest.
            byte intTypeLine = (byte)PathPointType.Line;
            intVertices = new PointF[XCoordsTrunk.Length];
            intTypes = new byte[XCoordsTrunk.Length];
            double intHalfMaxScale = 0;
            double intMin = Double.MaxValue;
            // Finds the largest absolute X, which becomes the full width before it is halved
            // below.
            for (int i = 0; i <= XCoordsTrunk.Length - 1; i++)
            {
                intHalfMaxScale = Math.Max(intHalfMaxScale, Math.Abs(XCoordsTrunk[i]));
                intMin = Math.Min(intMin, Math.Abs(XCoordsTrunk[i]));
            }
            double intMaxYScale = 0;
            double intMinY = Double.MaxValue;
            for (int i = 0; i <= YCoordsTrunk.Length - 1; i++)
            {
                intMaxYScale = Math.Max(intMaxYScale, Math.Abs(YCoordsTrunk[i]));
                intMinY = Math.Min(intMinY, Math.Abs(YCoordsTrunk[i]));
            }
            // Halving turns the extent into a centre offset and a half-range at once. With a
            // largest X of 20, the half-scale is 10, and 0, 10 and 20 map to -1, 0 and 1.
            intHalfMaxScale *= 0.5;
            intMaxYScale *= 0.5;
            for (int i = 0; i <= XCoordsTrunk.Length - 1; i++)
            {
                // Maps each point into the -1..1 square. Because X and Y use separate half-scales,
                // an outline that is wider than tall is stretched to fill the square. DrawTree
                // then applies one uniform scale to both axes.
                intVertices[i] = new PointF((float)((XCoordsTrunk[i] - intHalfMaxScale) / intHalfMaxScale), (float)((YCoordsTrunk[i] - intMaxYScale) / intMaxYScale));
                intTypes[i] = intTypeLine;
            }
            gpTrunk = new GraphicsPath(intVertices, intTypes);

            // The canopy table has a different length from the trunk table, so the vertex and type
            // arrays are reallocated before reuse, and both maxima are reset before the scan.
            intVertices = new PointF[XCoordsCanopy.Length];
            intTypes = new byte[XCoordsCanopy.Length];
            intHalfMaxScale = 0;
            intMin = Double.MaxValue;
            for (int i = 0; i <= XCoordsCanopy.Length - 1; i++)
            {
                intHalfMaxScale = Math.Max(intHalfMaxScale, Math.Abs(XCoordsCanopy[i]));
                intMin = Math.Min(intMin, Math.Abs(XCoordsCanopy[i]));
            }
            intMaxYScale = 0;
            intMinY = Double.MaxValue;
            for (int i = 0; i <= YCoordsCanopy.Length - 1; i++)
            {
                intMaxYScale = Math.Max(intMaxYScale, Math.Abs(YCoordsCanopy[i]));
                intMinY = Math.Min(intMinY, Math.Abs(YCoordsCanopy[i]));
            }
            intHalfMaxScale *= 0.5;
            intMaxYScale *= 0.5;
            // The bound uses the Y table while the body also indexes the X table; the two canopy
            // tables have equal length, so both are read in full.
            for (int i = 0; i <= YCoordsCanopy.Length - 1; i++)
            {
                intVertices[i] = new PointF((float)((XCoordsCanopy[i] - intHalfMaxScale) / intHalfMaxScale), (float)((YCoordsCanopy[i] - intMaxYScale) / intMaxYScale));
                intTypes[i] = intTypeLine;
            }
            gpCanopy = new GraphicsPath(intVertices, intTypes);

            // The helper views are created once and reused by every DrawPrint call.
            this.aScaleView = new ScaleView();
            this.aLegendView = new LegendView();
            this.aNorthThingyView = new NorthThingyView();

            // One extra slot holds the closing point, so a cylinder outline needs no separate
            // close step.
            AzimuthCosValues = new float[(NCylinderAzimuths + 1)];
            AzimuthSinValues = new float[(NCylinderAzimuths + 1)];

            for (var i = 0; i <= NCylinderAzimuths; i++)
            {
                // The angle is i·2π/40. For example, i = 10 gives π/2, so the cosine is 0 and the
                // sine is 1, the point at the top of the ellipse.
                AzimuthCosValues[i] = (float)Math.Cos((i * 2 * Math.PI) / NCylinderAzimuths);
                AzimuthSinValues[i] = (float)Math.Sin((i * 2 * Math.PI) / NCylinderAzimuths);
            }

        }

        /// <summary>
        /// Disposes the previous pens and builds new ones from the block and route line colours and
        /// from DrawingLineweight. Weight 0 makes every pen 1 px wide and grades them by lightness.
        /// Weight 2 uses widths 3, 2, 2, 2, 1, 1. Any other value uses 2, 1, 1, 1, 1, 1. Draw calls
        /// this on every frame, so colour or weight changes in the settings show up at once.
        /// </summary>
        private void SetPens(MainDataStructure mainData)
        {
            if (pen50 != null)
            {
                pen50.Dispose();
            }

            if (pen35 != null)
            {
                pen35.Dispose();
            }

            if (pen25 != null)
            {
                pen25.Dispose();
            }

            if (pen25Route != null)
            {
                pen25Route.Dispose();
            }

            if (pen12Route != null)
            {
                pen12Route.Dispose();
            }

            Color intOrigColor, interPaveColor, intDarkPaveColor, intOrigColorRoute, interPaveColorRoute, intDarkPaveColorRoute;
            intOrigColor = mainData.Settings.PlanSettings.DrawingBlockLineColor;
            // Converts the colour to HSL (GetHue gives degrees, scaled to 0..1 for ColorFromHSL)
            // and raises the lightness by a fixed step, clamped at 1. For a lightness of 0.5, the
            // two variants get 0.878 and 1.0; the second step would reach 1.122 and is clamped.
            interPaveColor = Colours.ColorFromHSL(intOrigColor.GetHue() / 360, intOrigColor.GetSaturation(), Math.Min(intOrigColor.GetBrightness() + 0.37777778f, 1));
            intDarkPaveColor = Colours.ColorFromHSL(intOrigColor.GetHue() / 360, intOrigColor.GetSaturation(), Math.Min(intOrigColor.GetBrightness() + 0.62222222f, 1));
            intOrigColorRoute = mainData.Settings.PlanSettings.DrawingRouteLineColor;
            interPaveColorRoute = Colours.ColorFromHSL(intOrigColorRoute.GetHue() / 360, intOrigColorRoute.GetSaturation(), Math.Min(intOrigColorRoute.GetBrightness() + 0.37777778f, 1));
            intDarkPaveColorRoute = Colours.ColorFromHSL(intOrigColorRoute.GetHue() / 360, intOrigColorRoute.GetSaturation(), Math.Min(intOrigColorRoute.GetBrightness() + 0.62222222f, 1));

            // Chooses widths and shades per pen. Only weight 0 draws pen35 in the first lighter
            // shade; the other weights keep it in the base colour. The route pens take their
            // shades from the route colour in the same way.
            if (mainData.Settings.PlanSettings.DrawingLineweight == 0)
            {
                pen50 = new Pen(new SolidBrush(intOrigColor), 1f);
                pen35 = new Pen(new SolidBrush(interPaveColor), 1f);
                pen25 = new Pen(new SolidBrush(intDarkPaveColor), 1f);
                pen25Route = new Pen(new SolidBrush(intDarkPaveColorRoute), 1f);
                pen12 = new Pen(new SolidBrush(intDarkPaveColor), 1f);
                pen12Route = new Pen(new SolidBrush(intDarkPaveColorRoute), 1f);
            }
            else if (mainData.Settings.PlanSettings.DrawingLineweight == 2)
            {
                pen50 = new Pen(new SolidBrush(intOrigColor), 3f);
                pen35 = new Pen(new SolidBrush(intOrigColor), 2f);
                pen25 = new Pen(new SolidBrush(intDarkPaveColor), 2f);
                pen25Route = new Pen(new SolidBrush(intDarkPaveColorRoute), 2f);
                pen12 = new Pen(new SolidBrush(intOrigColor), 1f);
                pen12Route = new Pen(new SolidBrush(intOrigColorRoute), 1f);
            }
            else
            {
                pen50 = new Pen(new SolidBrush(intOrigColor), 2f);
                pen35 = new Pen(new SolidBrush(intOrigColor), 1f);
                pen25 = new Pen(new SolidBrush(intDarkPaveColor), 1f);
                pen25Route = new Pen(new SolidBrush(interPaveColorRoute), 1f);
                pen12 = new Pen(new SolidBrush(intDarkPaveColor), 1f);
                pen12Route = new Pen(new SolidBrush(interPaveColorRoute), 1f);
            }
        }

        /// <summary>
        /// Repaints the last cached frame without rendering again, for cheap invalidations. Before
        /// the first DrawOffScreen there is no bitmap and nothing is drawn.
        /// </summary>
        public void RefreshOffScreen(Graphics g)
        {
            if (OffscreenBitmap != null)
            {
                g.DrawImageUnscaled(OffscreenBitmap, 0, 0);
            }
        }

        /// <summary>
        /// Records the current centre and scale, makes sure OffscreenBitmap matches the requested
        /// size, and renders the full plan into it through Draw. The height is clamped to at least
        /// 1 because a Bitmap cannot be created with a zero dimension. The bitmap is compared
        /// against the same clamped value, so a zero-height request does not reallocate on every
        /// frame.
        /// </summary>
        private void DrawOffScreen(Size DrawingSize, MainDataStructure mainData, bool isImperial)
        {
            LastPointMiddleWorld = PointMiddleWorld;
            LastDrawingScale = DrawingScale;
            if (OffscreenBitmap == null)
            {
                OffscreenBitmap = new Bitmap(DrawingSize.Width, Math.Max(DrawingSize.Height, 1));
            }
            if (OffscreenBitmap.Width != DrawingSize.Width || OffscreenBitmap.Height != Math.Max(DrawingSize.Height, 1))
            {
                OffscreenBitmap.Dispose();
                OffscreenBitmap = new Bitmap(DrawingSize.Width, Math.Max(DrawingSize.Height, 1));
            }

            // The Graphics is created and disposed around each render; the bitmap itself outlives
            // it as the cache.
            Graphics intGx = Graphics.FromImage(OffscreenBitmap);
            Draw(intGx, DrawingSize, mainData, isImperial);
            intGx.Dispose();
        }

        /// <summary>
        /// Renders into the cache and then copies it to the target unscaled at the top-left, so
        /// later RefreshOffScreen calls can repeat the copy without re-rendering.
        /// </summary>
        public void DrawOffScreen(Graphics g, Size DrawingSize, MainDataStructure mainData, bool isImperial)
        {
            DrawOffScreen(DrawingSize, mainData, isImperial);
            g.DrawImageUnscaled(OffscreenBitmap, 0, 0);
        }

        /// <summary>
        /// Shows the printed page scaled into the preview area. It works out how many preview
        /// pixels one page metre takes, centres the page, renders the page through
        /// DrawPrintOffscreen, and stretches that bitmap onto the page rectangle. A dashed
        /// rectangle marks the margins and a solid one the paper edge.
        /// </summary>
        public void DrawPrintPreview(Graphics g, Size DrawingSize, PaperSize PaperSize, Rectangle PageBounds, Margins PageMargins, bool isLandscape, MainDataStructure mainData, bool isImperial)
        {
            //Report paper orientation (portrait/landscape) reversed when we print landscape, so have to check it manually.
            int PrintPadding = 10;
            int intTopMargin = 10;
            // PaperSize is in hundredths of an inch, and 1/100 inch is 0.000254 m. A4 paper, 827 ×
            // 1169, gives about 0.210 × 0.297 m.
            double PageHeightMetres = 0.000254 * PaperSize.Height;
            double PageWidthMetres = 0.000254 * PaperSize.Width;
            // Landscape swaps the two dimensions: the width takes the portrait height, and the
            // height takes the paper width (0.0254·W/100 is the same 0.000254·W).
            if (isLandscape)
            {
                PageWidthMetres = PageHeightMetres;
                PageHeightMetres = 0.0254 * PaperSize.Width / 100;
            }
            // Fits the page inside the preview with 10 units of padding on each side. For A4
            // portrait in a 600 × 800 preview: (800 - 20)/0.297 ≈ 2627 and (600 - 20)/0.210 ≈
            // 2761, so the smaller value, 2627 pixels per metre, wins and the page is drawn about
            // 552 × 780.
            double drawingScaleForPrintPreview = Math.Min((DrawingSize.Height - intTopMargin * 2) / PageHeightMetres, ((DrawingSize.Width - PrintPadding * 2) / PageWidthMetres));
            // Margins use the same hundredths-of-an-inch units, converted to metres so they scale
            // with the page. A 100-unit margin is 0.0254 m, about 66 pixels at 2627 px/m.
            double marginTop = 0.000254 * PageMargins.Top;
            double marginBottom = 0.000254 * PageMargins.Bottom;
            double marginLeft = 0.000254 * PageMargins.Left;
            double marginRight = 0.000254 * PageMargins.Right;
            // Centres the page. In the A4 example, originX = (600 - 552)/2 = 24 and originY = (800
            // - 780)/2 = 10.
            int originX = (int)((DrawingSize.Width - PageWidthMetres * drawingScaleForPrintPreview) / 2);
            int originY = (int)((DrawingSize.Height - PageHeightMetres * drawingScaleForPrintPreview) / 2);
            Pen borderPen = Pens.Black;
            Pen dottedBorderPen = new Pen(Brushes.Black, 1.0f);
            dottedBorderPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;



            // Clears everything visible so leftovers of an earlier, larger preview do not show
            // around the page.
            g.FillRectangle(Brushes.White, g.VisibleClipBounds);

            // Must run before the DrawImage below, which reads OffscreenBitmapPrint. This call
            // creates or resizes that bitmap and paints the full page into it.
            DrawPrintOffscreen(PageBounds, PageMargins, mainData, isImperial);

            g.InterpolationMode = InterpolationMode.HighQualityBilinear;
            // The source rectangle starts half a pixel in and is one pixel smaller than the
            // bitmap, so the bilinear filter samples only inside the image and no blend with the
            // area outside it appears along the page edge.
            g.DrawImage(
                this.OffscreenBitmapPrint,
                new RectangleF(
                    (float)originX,
                    (float)originY,
                    (float)(int)(PageWidthMetres * drawingScaleForPrintPreview),
                    (float)(int)(PageHeightMetres * drawingScaleForPrintPreview)),
                new RectangleF(0.5f, 0.5f, this.OffscreenBitmapPrint.Width - 1, this.OffscreenBitmapPrint.Height - 1),
                GraphicsUnit.Pixel);

            // Dashed inner rectangle at the printable area: the page origin plus the scaled left
            // and top margins, with the width and height reduced by both margins on each axis.
            g.DrawRectangle(
                dottedBorderPen,
                originX + (int)(marginLeft * drawingScaleForPrintPreview),
                originY + (int)(marginTop * drawingScaleForPrintPreview),
                (int)((PageWidthMetres - marginLeft - marginRight) * drawingScaleForPrintPreview),
                (int)((PageHeightMetres - marginTop - marginBottom) * drawingScaleForPrintPreview));

            // The solid outline uses the same truncated size as the page image, so its edges line
            // up with the bitmap drawn above.
            g.DrawRectangle(
                borderPen,
                originX,
                originY,
                (int)(PageWidthMetres * drawingScaleForPrintPreview),
                (int)(PageHeightMetres * drawingScaleForPrintPreview));

            dottedBorderPen.Dispose();
        }

        /// <summary>
        /// Lays out one printed page inside PageBounds minus the margins: an optional title band at
        /// the top or bottom, the plan, an optional legend on the right, a scale bar, a north
        /// indicator and a border. DrawingScale is replaced by a page scale for this call and
        /// restored at the end, so the screen view is not disturbed. DrawPrintOffscreen also calls
        /// it to build the preview.
        /// </summary>
        public void DrawPrint(Graphics g, Rectangle PageBounds, Margins PageMargins, MainDataStructure mainData, bool isImperial)
        {
            float intBottomHeight = 0;
            // Saved so that the final statement can put the screen scale back after the page-scale
            // changes below.
            float intScreenDrawingScale = DrawingScale;
            // Sums the heights of the non-blank titles, each times 1.1 for line spacing, into the
            // band reserved for titles. Titles made only of spaces reserve nothing because they
            // are trimmed first.
            if (mainData.Settings.PrintSettings.DrawingPrintAddTitle)
            {
                if (mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim() != "")
                {
                    intBottomHeight += Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1).Height * 1.1f;
                }
                if (mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim() != "")
                {
                    intBottomHeight += Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2).Height * 1.1f;
                }
                if (mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim() != "")
                {
                    intBottomHeight += Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3).Height * 1.1f;
                }
            }
            // Both multipliers are 1, so the layout uses PageBounds and Margins units unchanged.
            float friMulH = 1f;
            float friMulV = 1f;
            // The plan area runs from the left and top margins over the page size minus both
            // margins on each axis.
            int intLeft = (int)System.Math.Round(friMulH * PageMargins.Left);
            int intTop = (int)System.Math.Round(friMulV * PageMargins.Top);
            int intWidth = (int)System.Math.Round(friMulH * (PageBounds.Width - PageMargins.Left - PageMargins.Right));
            int intHeight = (int)System.Math.Round(friMulV * (PageBounds.Height - PageMargins.Top - PageMargins.Bottom));
            int intLegendWidth = 0;
            // The legend width is capped at the whole area width and then taken from the right of
            // the plan area. A key width larger than the page therefore leaves zero width for the
            // plan.
            if (mainData.Settings.PrintSettings.DrawingPrintAddLegend)
            {
                intLegendWidth = (int)Math.Min(mainData.Settings.PlanSettings.DrawingVisibleKeyWidth, intWidth);
            }
            intWidth -= intLegendWidth;
            PrintToPageScale = 1f;
            // The plan is drawn only if the area has positive height left after the title band.
            // Otherwise the scale stays as it was and PrintToPageScale stays 1.
            if (intHeight > 0 && intHeight - (int)intBottomHeight > 0)
            {
                // Origin (0,0) because the page offset is applied through g.Transform below, so
                // Draw can work in local coordinates.
                Rectangle intDrawingRectangle = new Rectangle(0, 0, intWidth, intHeight - (int)intBottomHeight);

                // The visible window corners pass through Vectors.ValidateAndResetIfInvalid, with
                // fallbacks of (1000, 1000) and (-1000, -1000), and are written back into the
                // settings.
                mainData.Settings.PlanSettings.DrawingVisibleTopLeftPosition = Vectors.ValidateAndResetIfInvalid(mainData.Settings.PlanSettings.DrawingVisibleTopLeftPosition, new SharpDX.Vector3(1000, 1000, 0));
                mainData.Settings.PlanSettings.DrawingVisibleBottomRightPosition = Vectors.ValidateAndResetIfInvalid(mainData.Settings.PlanSettings.DrawingVisibleBottomRightPosition, new SharpDX.Vector3(-1000, -1000, 0));
                {
                    float intDrawingSpanX = Math.Abs(mainData.Settings.PlanSettings.DrawingVisibleBottomRightPosition.X - mainData.Settings.PlanSettings.DrawingVisibleTopLeftPosition.X);
                    float intDrawingSpanY = Math.Abs(mainData.Settings.PlanSettings.DrawingVisibleBottomRightPosition.Y - mainData.Settings.PlanSettings.DrawingVisibleTopLeftPosition.Y);
                    // Fit-to-window scale: the smaller of the horizontal and vertical ratios, so
                    // the whole visible window fits. An 800 × 600 area showing 100 × 50 m gives
                    // min(8, 12) = 8 units per metre. A zero span falls back to 1.
                    if (intDrawingSpanX > 0 && intDrawingSpanY > 0)
                    {
                        DrawingScale = Math.Min(intDrawingRectangle.Width / intDrawingSpanX, intDrawingRectangle.Height / intDrawingSpanY);
                    }
                    else
                    {
                        DrawingScale = 1;
                    }

                    // Converts the fit scale into a 1:N denominator, treating one page unit as
                    // 0.000254 m. With a scale of 8 and an 800-unit width, 800/(8·800·0.000254) ≈
                    // 492, so 1:492. It is taken from the fit scale before the fixed-scale
                    // override below.
                    PrintToPageScale = intDrawingRectangle.Width / (DrawingScale * intWidth * 0.000254f);
                }

                // With fit-to-page off and a positive print scale, the scale becomes
                // 1/(N·0.000254) so that N world metres fill one page metre. For N = 1000 that is
                // about 3.937 units per metre, so 1 m prints as 1 mm.
                if (!mainData.Settings.PrintSettings.DrawingFitToPage)
                {
                    if (mainData.Settings.PrintSettings.DrawingPrintScale > 0)
                    {
                        double intDrawingSpanX = (mainData.Settings.PrintSettings.DrawingPrintScale * intWidth * 0.000254f);
                        DrawingScale = intWidth / (float)intDrawingSpanX;
                    }
                }

                global::System.Drawing.Drawing2D.Matrix intDrawingMatrix;
                // Alignment 0 puts the title band at the top, so the plan is moved down by the
                // band height; any other index leaves the plan at the top margin and the titles
                // below it.
                if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                {
                    intDrawingMatrix = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, intLeft, intTop + (int)intBottomHeight);
                }
                else
                {
                    intDrawingMatrix = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, intLeft, intTop);
                }
                // Draw fills from (0,0) to the given size, so the translation places the plan on
                // the page and the clip keeps Draw's white fill and shapes inside the plan
                // rectangle.
                g.Transform = intDrawingMatrix;
                g.Clip = new Region(new Rectangle(0, 0, intDrawingRectangle.Width, intDrawingRectangle.Height));
                Draw(g, new Size(intDrawingRectangle.Width, intDrawingRectangle.Height), mainData, isImperial);
                // Resets the transform and widens the clip to the whole layout plus 100 units, so
                // the legend, titles, scale bar and border that follow can draw outside the plan
                // rectangle.
                intDrawingMatrix = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, 0, 0);
                g.Transform = intDrawingMatrix;
                g.Clip = new Region(new Rectangle(0, 0, intWidth + intLegendWidth + intLeft + 100, intHeight + intTop + 100));
            }

            // CompileLegendArrays runs just before drawing, so the legend reflects the model state
            // of this print, including entries Draw has just collected. The legend is as tall as
            // the full area and sits right of the plan.
            if (mainData.Settings.PrintSettings.DrawingPrintAddLegend)
            {
                if (intLegendWidth > 0)
                {
                    aLegendView.CompileLegendArrays(mainData);
                    if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                    {
                        aLegendView.Draw(g, new Rectangle(intLeft + intWidth, intTop + (int)intBottomHeight, intLegendWidth, intHeight), mainData);
                    }
                    else
                    {
                        aLegendView.Draw(g, new Rectangle(intLeft + intWidth, intTop, intLegendWidth, intHeight), mainData);
                    }
                }
            }

            // Titles start 2 units inside their band: at the top margin for alignment 0, or just
            // below the plan otherwise. Each drawn title moves the next one down by 1.1 times its
            // height, the same spacing used to size the band.
            int intNextStringTop;
            if (mainData.Settings.PrintSettings.DrawingPrintAddTitle)
            {
                if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                {
                    intNextStringTop = intTop + 2;
                }
                else
                {
                    intNextStringTop = intTop + intHeight - (int)intBottomHeight + 2;
                }

                SizeF intStrSz;
                if (mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim() != "")
                {
                    intStrSz = global::TorraVia.Utils.Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1);
                    if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                    {
                        // Centres the title over the plan width, which excludes the legend. With
                        // left 50, width 1000 and a title 200 wide, it starts at 50 + 500 - 100 =
                        // 450. The other alignment right-aligns it at left + width - 200.
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor1), (int)(intLeft + 0.5 * intWidth - intStrSz.Width * 0.5), intNextStringTop);
                    }
                    else
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor1), (int)(intLeft + intWidth - intStrSz.Width), intNextStringTop);
                    }
                    intNextStringTop += (int)(intStrSz.Height * 1.1f);
                }

                if (mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim() != "")
                {
                    intStrSz = global::TorraVia.Utils.Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2);
                    if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor2), (int)(intLeft + 0.5 * intWidth - intStrSz.Width * 0.5), intNextStringTop);
                    }
                    else
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor2), (int)(intLeft + intWidth - intStrSz.Width), intNextStringTop);
                    }

                    intNextStringTop += (int)(intStrSz.Height * 1.1f);
                }

                if (mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim() != "")
                {
                    intStrSz = global::TorraVia.Utils.Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3);
                    if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor3), (int)(intLeft + 0.5 * intWidth - intStrSz.Width * 0.5), intNextStringTop);
                    }
                    else
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor3), (int)(intLeft + intWidth - intStrSz.Width), intNextStringTop);
                    }

                    intNextStringTop += (int)(intStrSz.Height * 1.1f);
                }
            }

            // The scale bar needs a plan wider than 10 and a plan height above 20. It takes a
            // strip 20 high with 5 units of inset at each side, placed 22 above the bottom of the
            // plan.
            if (mainData.Settings.PlanSettings.DrawingShowScale)
            {
                if (intWidth > 10)
                {
                    if (intHeight - (int)intBottomHeight > 20)
                    {
                        // World length spanned by the plan width at the current page scale. An
                        // 800-wide plan at 8 units per metre spans 100 m, which the scale view
                        // uses to choose its bar.
                        double intDrawingLengthMeters = intWidth / DrawingScale;
                        if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                        {
                            intNextStringTop = intTop + intHeight - 22;
                        }
                        else
                        {
                            intNextStringTop = intTop + intHeight - (int)intBottomHeight - 22;
                        }

                        aScaleView.Draw(g, new Rectangle(5 + intLeft, intNextStringTop, intWidth - 10, 20), DrawingScale, intDrawingLengthMeters, isImperial);
                    }
                }
            }

            if (mainData.Settings.PlanSettings.DrawingShowNorth)
            {
                // The north arrow is drawn only when the plan area is taller than 64 and wider
                // than 40.
                if (intHeight > 64 && intWidth > 40)
                {
                    // Antialiasing is switched on only around the north indicator and switched
                    // back to None afterwards. The mode that was in effect before is not restored.
                    if (mainData.Settings.PlanSettings.DrawingUseSmoothing)
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                    }
                    if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                    {
                        aNorthThingyView.Draw(g, new Rectangle(5 + intLeft, intTop + intHeight - 64, intWidth, 64), 42);
                    }
                    else
                    {
                        aNorthThingyView.Draw(g, new Rectangle(5 + intLeft, intTop + intHeight - 64 - (int)intBottomHeight, intWidth, 64), 42);
                    }
                    if (mainData.Settings.PlanSettings.DrawingUseSmoothing)
                    {
                        g.SmoothingMode = SmoothingMode.None;
                    }
                }
            }

            // Print border
            if (mainData.Settings.PrintSettings.DrawingPrintAddBorder)
            {
                // The rectangle is inset by half the line width so the stroke, which is centred on
                // the path, stays inside the area. It spans the plan plus the legend, and for
                // alignment 0 it starts below the title band.
                Pen intBorderPen = new Pen(mainData.Settings.PrintSettings.DrawingPrintBorderColor, mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth);
                if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                {
                    g.DrawRectangle(intBorderPen, (int)(intLeft + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5), (int)(intTop + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5 + intBottomHeight), intWidth + intLegendWidth - (int)mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth, intHeight - (int)mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth - (int)intBottomHeight);
                }
                else
                {
                    g.DrawRectangle(intBorderPen, (int)(intLeft + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5), (int)(intTop + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5), intWidth + intLegendWidth - (int)mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth, intHeight - (int)mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth - (int)intBottomHeight);
                }
                intBorderPen.Dispose();
            }
            // Restores the screen scale saved at entry; any early exit added above this point
            // would leave the page scale in place for the screen.
            DrawingScale = intScreenDrawingScale;
        }



        /// <summary>
        /// Renders a full page into OffscreenBitmapPrint at one pixel per PageBounds unit. The
        /// bitmap is created or resized to match the page, filled white, and handed to DrawPrint,
        /// so the preview shows the same layout as the printer.
        /// </summary>
        private void DrawPrintOffscreen(Rectangle PageBounds, Margins PageMargins, MainDataStructure mainData, bool isImperial)
        {
            int intWidth = PageBounds.Width, intHeight = PageBounds.Height;
            if (OffscreenBitmapPrint == null)
            {
                OffscreenBitmapPrint = new Bitmap(intWidth, intHeight);
            }
            if (OffscreenBitmapPrint.Width != intWidth || OffscreenBitmapPrint.Height != intHeight)
            {
                OffscreenBitmapPrint.Dispose();
                OffscreenBitmapPrint = new Bitmap(intWidth, intHeight);
            }

            Graphics intGx = Graphics.FromImage(OffscreenBitmapPrint);
            intGx.FillRectangle(Brushes.White, new Rectangle(0, 0, intWidth, intHeight));
            DrawPrint(intGx, PageBounds, PageMargins, mainData, isImperial);

            intGx.Dispose();
        }

        /// <summary>
        /// Paints the plan into a target of DrawingSize using the current centre and scale. Each
        /// layer checks its own plan setting, and most object lists also check that their group and
        /// phase are visible. Later layers paint over earlier ones, so the order of the sections
        /// below sets what covers what. The smoothing mode and clip are restored on exit;
        /// g.Transform ends as identity.
        /// </summary>
        public void Draw(Graphics g, Size DrawingSize, MainDataStructure mainData, bool isImperial)
        {

            Brush wsbrush = Brushes.WhiteSmoke;

            // White fill first, so transparent parts of the background and of the model show white
            // rather than the previous frame.
            g.FillRectangle(new SolidBrush(Color.White), 0, 0, DrawingSize.Width, DrawingSize.Height);

            if (BackgroundBitmap != null)
            {
                g.DrawImage(BackgroundBitmap, 0, 0, BackgroundBitmap.Width, BackgroundBitmap.Height);
            }

            // Without a model only the white fill and any background bitmap appear. None of the
            // clip, pen or transform state below is touched.
            if (mainData == null)
            {
                return;
            }

            // Saves the incoming clip and narrows drawing to DrawingSize. In DrawPrint this meets
            // the plan clip already set there; the saved clip is put back at the end.
            RectangleF oldClip = g.ClipBounds;
            g.Clip = new Region(new Rectangle(0, 0, DrawingSize.Width, DrawingSize.Height));

            // Pens are rebuilt on every frame from the current settings before any layer uses
            // them.
            SetPens(mainData);

            Pen intPen = new Pen(new SolidBrush(mainData.Settings.PlanSettings.DrawingBlockLineColor), this.PenWeight);

            GraphicsPath intGraphicsPath;
            Brush intBrush;
            Color intDummyColor = Color.Black;
            bool IsDrawIt = false;

            // Updates the shading colours of blocks, city items and routes from the plan shading
            // settings. When detailed drawing is suspended this pass is skipped, and the colours
            // the objects already hold are used.
            if (!isSuspendDetailedDrawing)
            {
                ShadingLibraryData.SetBlockCityItemShading(mainData, mainData.Settings.PlanSettings.BlockShadingSettings, mainData.Settings.PlanSettings.CityItemShadingSettings, mainData.Settings.PlanSettings.RouteShadingSettings);
            }

            // One world-to-pixel matrix for the whole frame. Most layers transform their paths
            // with it, and images set it as g.Transform.
            Matrix intTransformMatrix = GetTransformMatrix(DrawingSize, mainData.Settings);

            SmoothingMode intOldSmoothingMode = g.SmoothingMode;
            // Antialiasing is only used for full-detail frames; suspended frames draw aliased for
            // speed.
            if (mainData.Settings.PlanSettings.DrawingUseSmoothing && !isSuspendDetailedDrawing)
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
            }
            else
            {
                g.SmoothingMode = SmoothingMode.None;
            }

            // Only images with all three markers placed in both world and image space, marked
            // visible, and with a positive width are drawn. The three marker pairs define an
            // affine map from image pixels to world coordinates.
            if ((mainData.Settings.PlanSettings.DrawingShowGroundPlaneImages) && !isSuspendDetailedDrawing)
            {
                foreach (ImagePlaneData intd in mainData.ImagePlanes)
                {
                    if (intd.isMarker1Positioned && intd.isMarker2Positioned && intd.isMarker3Positioned && intd.isMarker1PositionedImage && intd.isMarker2PositionedImage && intd.isMarker3PositionedImage && intd.isVisible && intd.image.widthFull > 0)
                    {
                        SharpDX.Matrix CoordinateMatrix, CoordinateMatrixOfImage;
                        CoordinateMatrix = new SharpDX.Matrix();
                        // The columns are the world vectors from marker 1 to markers 2 and 3. The
                        // image matrix below holds the same two vectors measured in image pixels.
                        CoordinateMatrix.M11 = intd.Marker2PositionWorld.X - intd.Marker1PositionWorld.X;
                        CoordinateMatrix.M12 = intd.Marker3PositionWorld.X - intd.Marker1PositionWorld.X;
                        CoordinateMatrix.M21 = intd.Marker2PositionWorld.Y - intd.Marker1PositionWorld.Y;
                        CoordinateMatrix.M22 = intd.Marker3PositionWorld.Y - intd.Marker1PositionWorld.Y;
                        CoordinateMatrix.M33 = CoordinateMatrix.M44 = 1;
                        CoordinateMatrixOfImage = new SharpDX.Matrix();
                        CoordinateMatrixOfImage.M11 = intd.Marker2PositionImage.X - intd.Marker1PositionImage.X;
                        CoordinateMatrixOfImage.M12 = intd.Marker3PositionImage.X - intd.Marker1PositionImage.X;
                        CoordinateMatrixOfImage.M21 = intd.Marker2PositionImage.Y - intd.Marker1PositionImage.Y;
                        CoordinateMatrixOfImage.M22 = intd.Marker3PositionImage.Y - intd.Marker1PositionImage.Y;
                        CoordinateMatrixOfImage.M33 = CoordinateMatrixOfImage.M44 = 1;
                        // Inverting the image matrix yields the map from image offsets to
                        // coefficients along the two marker vectors. The three image markers must
                        // not lie on one line, or the matrix has no inverse.
                        CoordinateMatrixOfImage.Invert();
                        // World matrix × inverse image matrix maps an image offset straight to a
                        // world offset. With world markers 50 m apart and image markers 100 px
                        // apart on each axis, the result is a 0.5 scale.
                        SharpDX.Matrix TransformationMatrix = SharpDX.Matrix.Multiply(CoordinateMatrix, CoordinateMatrixOfImage);

                        SharpDX.Vector3 DrawTopLeft = new SharpDX.Vector3(0, 0, 0);
                        SharpDX.Vector3 DrawTopRight = new SharpDX.Vector3(intd.image.widthFull, 0, 0);
                        SharpDX.Vector3 DrawBottomRight = new SharpDX.Vector3(intd.image.widthFull, intd.image.heightFull, 0);
                        SharpDX.Vector3 DrawBottomLeft = new SharpDX.Vector3(0, intd.image.heightFull, 0);
                        // Each image corner is taken relative to marker 1, mapped, and then placed
                        // at marker 1's world position. In the example above, image corner (200,
                        // 100) lands at world (100, 50).
                        DrawTopLeft = MatrixMultiply(TransformationMatrix, DrawTopLeft - intd.Marker1PositionImage) + intd.Marker1PositionWorld;
                        DrawTopRight = MatrixMultiply(TransformationMatrix, DrawTopRight - intd.Marker1PositionImage) + intd.Marker1PositionWorld;
                        DrawBottomRight = MatrixMultiply(TransformationMatrix, DrawBottomRight - intd.Marker1PositionImage) + intd.Marker1PositionWorld;
                        DrawBottomLeft = MatrixMultiply(TransformationMatrix, DrawBottomLeft - intd.Marker1PositionImage) + intd.Marker1PositionWorld;

                        // DrawImage with three points maps the image's top-left, top-right and
                        // bottom-left corners to these points and infers the fourth, so rotation
                        // and shear are kept.
                        System.Drawing.PointF[] destPoints = new System.Drawing.PointF[3] { new PointF(DrawTopLeft.X, DrawTopLeft.Y), new PointF(DrawTopRight.X, DrawTopRight.Y), new PointF(DrawBottomLeft.X, DrawBottomLeft.Y) };
                        g.Transform = intTransformMatrix;
                        g.DrawImage(intd.image.ImageFull, destPoints);
                        g.Transform = new Matrix(1, 0, 0, 1, 0, 0);
                    }
                }
            }

            // Identity is set before routes because the route code transforms its paths itself
            // rather than through g.Transform.
            g.Transform = new Matrix(1, 0, 0, 1, 0, 0);

            //Clear legend
            if (!isSuspendDetailedDrawing) mainData.Settings.RouteLegend.Clear();

            //draw routes
            if (mainData.Settings.PlanSettings.DrawingShowRoutes)
            {
                // Route surfaces are filled only when a route shading type is chosen; boundary
                // lines are drawn below in either case. Route-node shading is recomputed only on
                // full-detail frames.
                if (mainData.Settings.PlanSettings.RouteShadingSettings.RouteShadingType != RouteShadingSettingsData.RouteShadingTypes.None)
                {
                    if (!isSuspendDetailedDrawing)
                    {
                        mainData.shadingLibrary.SetRouteNodeShading(mainData, mainData.Settings.PlanSettings.RouteShadingSettings, mainData.Settings.PlanSettings.BlockShadingSettings, mainData.Settings.PlanSettings.CityItemShadingSettings);
                    }

                    // With smoothing on, every route is drawn twice: once aliased and then
                    // antialiased on top. The aliased pass fills the pixels along shared edges
                    // completely, so the antialiased edges of abutting sections and junctions do
                    // not show seams of background.
                    if (mainData.Settings.PlanSettings.DrawingUseSmoothing && !isSuspendDetailedDrawing)
                    {
                        g.SmoothingMode = SmoothingMode.None;
                        for (int iRoutes = 0; iRoutes < mainData.Routes.Count; iRoutes++)
                        {
                            if (mainData.Phases.GetPhaseFromID(mainData.Routes[iRoutes].PhaseID).isVisible && mainData.Groups.GetGroupFromID(mainData.Routes[iRoutes].GroupID).isVisible)
                            {
                                RenderRoute(g, intTransformMatrix, mainData, iRoutes);
                            }
                        }

                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        for (int iRoutes = 0; iRoutes < mainData.Routes.Count; iRoutes++)
                        {
                            if (mainData.Phases.GetPhaseFromID(mainData.Routes[iRoutes].PhaseID).isVisible && mainData.Groups.GetGroupFromID(mainData.Routes[iRoutes].GroupID).isVisible)
                            {
                                RenderRoute(g, intTransformMatrix, mainData, iRoutes);
                            }
                        }
                    }
                    else
                    {
                        for (int iRoutes = 0; iRoutes < mainData.Routes.Count; iRoutes++)
                        {
                            if (mainData.Phases.GetPhaseFromID(mainData.Routes[iRoutes].PhaseID).isVisible && mainData.Groups.GetGroupFromID(mainData.Routes[iRoutes].GroupID).isVisible)
                            {
                                RenderRoute(g, intTransformMatrix, mainData, iRoutes);
                            }
                        }
                    }
                }

                // Boundary and kerb lines go in a separate pass after all the fills, so the
                // surface of a neighbouring route cannot cover them.
                for (int iRoutes = 0; iRoutes < mainData.Routes.Count; iRoutes++)
                {
                    if (mainData.Phases.GetPhaseFromID(mainData.Routes[iRoutes].PhaseID).isVisible && mainData.Groups.GetGroupFromID(mainData.Routes[iRoutes].GroupID).isVisible)
                    {
                        RenderRouteBoundaries(g, intTransformMatrix, mainData, mainData.Routes[iRoutes]);
                    }
                }
            }

            //Draw open spaces
            for (int iBlockData = 0; iBlockData < mainData.Blocks.Count; iBlockData++)
            {
                // Open spaces are painted before the other blocks, so buildings placed on them
                // draw on top.
                if (mainData.Settings.PlanSettings.DrawingShowOpenSpaces)
                {
                    if (mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.OpenSpace)
                    {
                        // A block counts as visible only when both its phase and its group are
                        // visible; hidden blocks can still appear as dashed outlines if the
                        // dotted-outline setting is on.
                        IsDrawIt = true;
                        if (!mainData.Phases.GetPhaseFromID(mainData.Blocks[iBlockData].PhaseID).isVisible)
                        {
                            IsDrawIt = false;
                        }
                        if (!mainData.Groups.GetGroupFromID(mainData.Blocks[iBlockData].GroupID).isVisible)
                        {
                            IsDrawIt = false;
                        }

                        // The bitwise | evaluates both sides, which gives the same result as ||
                        // here because both are plain booleans.
                        if ((mainData.Settings.PlanSettings.DrawingBlockShowDottedOutlinesOfHiddenBlocks) | IsDrawIt)
                        {
                            if (IsDrawIt)
                            {
                                // Only pen25 is restyled for open spaces: solid for visible ones,
                                // 4-on/4-off dashes for hidden ones. The dash style persists on
                                // the shared pen until it is set again.
                                pen25.DashStyle = DashStyle.Solid;
                            }
                            else
                            {
                                pen25.DashStyle = DashStyle.Dash;
                                pen25.DashPattern = new float[2] { 4, 4 };
                            }

                            // When perimeter models replace the parent outline, the space itself
                            // is neither filled nor outlined. Its models are still drawn below for
                            // visible blocks.
                            if (!mainData.Settings.PlanSettings.isBlockPerimeterHideParent || !mainData.Blocks[iBlockData].BlockAppearance.isDraw3DModels || mainData.Blocks[iBlockData].BlockAppearance.ModelLocations.Count == 0)
                            {
                                intGraphicsPath = GetGraphicsPathFromCornersArray(mainData.Blocks[iBlockData].OutsideCornerPoints, intTransformMatrix);
                                if (IsDrawIt)
                                {
                                    // GetBlockBrush also returns the block colour through the out
                                    // parameter, which the perimeter-object colour below is
                                    // derived from.
                                    intBrush = GetBlockBrush(mainData, mainData.Blocks[iBlockData], iBlockData, out intDummyColor);
                                    g.FillPath(intBrush, intGraphicsPath);
                                }

                                g.DrawPath(pen25, intGraphicsPath);
                            }

                            if (IsDrawIt)
                            {
                                if (mainData.Settings.PlanSettings.isBlockShowPerimeterObjects && !isSuspendDetailedDrawing)
                                {
                                    DrawBlockPerimeterObjectModels(g, mainData, mainData.Blocks[iBlockData], intTransformMatrix, GetPerimeterObjectColor(mainData, intDummyColor), intDummyColor);
                                }
                            }
                        }
                    }
                }
            }

            // All non-open-space blocks are drawn in list order, so a later block in the list
            // paints over an earlier overlapping one.
            if (mainData.Settings.PlanSettings.DrawingBlockShowBlocks)
            {

                for (int iBlockData = 0; iBlockData < mainData.Blocks.Count; iBlockData++)
                {
                    if (mainData.Blocks[iBlockData].Type != BlockData.BlockTypes.OpenSpace)
                    {
                        bool DisplayBlock = true;
                        // For Detached and Mixed blocks whose perimeter models are shown and which
                        // hide the parent, only the fill is suppressed; the outline further down
                        // is still drawn.
                        if (mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.Detached || mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.Mixed)
                        {
                            if (mainData.Settings.PlanSettings.isBlockPerimeterHideParent && mainData.Blocks[iBlockData].BlockAppearance.isDraw3DModels && mainData.Blocks[iBlockData].BlockAppearance.ModelLocations.Count > 0)
                            {
                                DisplayBlock = false;
                            }
                        }


                        IsDrawIt = true;
                        if (!mainData.Phases.GetPhaseFromID(mainData.Blocks[iBlockData].PhaseID).isVisible)
                        {
                            IsDrawIt = false;
                        }
                        if (!mainData.Groups.GetGroupFromID(mainData.Blocks[iBlockData].GroupID).isVisible)
                        {
                            IsDrawIt = false;
                        }

                        //Draw all other blocks and buildings

                        if ((mainData.Settings.PlanSettings.DrawingBlockShowDottedOutlinesOfHiddenBlocks) | IsDrawIt)
                        {
                            // All four block pens are restyled together: solid for visible blocks,
                            // 4-on/4-off dashes for hidden ones.
                            if (IsDrawIt)
                            {
                                pen12.DashStyle = DashStyle.Solid;
                                pen25.DashStyle = DashStyle.Solid;
                                pen35.DashStyle = DashStyle.Solid;
                                pen50.DashStyle = DashStyle.Solid;
                            }
                            else
                            {
                                pen12.DashStyle = DashStyle.Dash;
                                pen25.DashStyle = DashStyle.Dash;
                                pen35.DashStyle = DashStyle.Dash;
                                pen50.DashStyle = DashStyle.Dash;
                                pen12.DashPattern = new float[2] { 4, 4 };
                                pen25.DashPattern = new float[2] { 4, 4 };
                                pen35.DashPattern = new float[2] { 4, 4 };
                                pen50.DashPattern = new float[2] { 4, 4 };
                            }

                            bool isPenDash = false;

                            // Building, PerimeterTerraced and PerimeterMixedUse blocks that have
                            // no floor at the chosen level are drawn as placeholders: a WhiteSmoke
                            // fill and the lighter pen25 outline. A 3-floor block viewed at floor
                            // index 3 or above qualifies; using the top floor disables this.
                            if ((mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.Building || mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.PerimeterTerraced || mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.PerimeterMixedUse) && (!mainData.Settings.PlanSettings.DrawingBlockShadingUseTopFloor && mainData.Settings.PlanSettings.DrawingBlockFloorIndex >= mainData.Blocks[iBlockData].NumberOfFloors))
                            {
                                isPenDash = true;
                            }

                            // The brush is created for every block, including those whose fill is
                            // suppressed, because its out colour also feeds the perimeter objects.
                            intGraphicsPath = GetGraphicsPathFromCornersArray(mainData.Blocks[iBlockData].OutsideCornerPoints, intTransformMatrix);
                            intBrush = GetBlockBrush(mainData, mainData.Blocks[iBlockData], iBlockData, out intDummyColor);

                            if (DisplayBlock)
                            {
                                // Per-subdivision shading applies only to Building blocks; every
                                // other type falls through to one fill with the block brush.
                                if (mainData.Settings.PlanSettings.BlockShadingSettings.isBlockShadingPerSubdivision && (mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.Building))
                                {
                                    FloorData intFloorData;
                                    if (mainData.Settings.PlanSettings.DrawingBlockShadingUseTopFloor)
                                    {
                                        intFloorData = mainData.Blocks[iBlockData].GetIndexedFloorData(mainData.Blocks[iBlockData].NumberOfFloors - 1);
                                    }
                                    else
                                    {
                                        // Clamps the requested floor into the range from the
                                        // lowest basement to the top floor. With 4 floors and 1
                                        // basement, index 7 becomes 3 and index -3 becomes -1.
                                        intFloorData = mainData.Blocks[iBlockData].GetIndexedFloorData(Math.Max(-mainData.Blocks[iBlockData].NumberOfBasements, Math.Min(mainData.Blocks[iBlockData].NumberOfFloors - 1, mainData.Settings.PlanSettings.DrawingBlockFloorIndex)));
                                    }

                                    // With more than one subdivision, each roof polygon is filled
                                    // and outlined separately with the thin pen12. With one or
                                    // none, the whole footprint is filled with the floor's colour.
                                    if (mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.Building && intFloorData.Subdivs.Count > 1)
                                    {
                                        for (int iSubdivIndex = 0; iSubdivIndex < intFloorData.Subdivs.Count; iSubdivIndex++)
                                        {
                                            intGraphicsPath = GetGraphicsPathFromCornersArray(intFloorData.Subdivs[iSubdivIndex].RoofPolygon, intTransformMatrix);
                                            if (IsDrawIt)
                                            {
                                                if (isPenDash)
                                                {
                                                    g.FillPath(wsbrush, intGraphicsPath);
                                                }
                                                else
                                                {
                                                    if (mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Fixed)
                                                    {
                                                        g.FillPath(intBrush, intGraphicsPath);
                                                    }
                                                    else
                                                    {
                                                        // Non-fixed shading takes each subdivision's own
                                                        // shading colour, so the uses inside one floor show
                                                        // side by side.
                                                        g.FillPath(new SolidBrush(intFloorData.Subdivs[iSubdivIndex].Data.statShadingColor), intGraphicsPath);
                                                    }
                                                }
                                            }

                                            g.DrawPath(pen12, intGraphicsPath);
                                        }
                                    }
                                    else if (IsDrawIt)
                                    {
                                        if (isPenDash)
                                        {
                                            g.FillPath(wsbrush, intGraphicsPath);
                                        }
                                        else
                                        {
                                            if (mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Fixed)
                                            {
                                                g.FillPath(intBrush, intGraphicsPath);
                                            }
                                            else
                                            {
                                                g.FillPath(new SolidBrush(intFloorData.statShadingColor), intGraphicsPath);
                                            }
                                        }
                                    }

                                    // The footprint path is rebuilt here because the subdivision
                                    // loop reused the variable; the outline step below needs the
                                    // outer corners.
                                    intGraphicsPath = GetGraphicsPathFromCornersArray(mainData.Blocks[iBlockData].OutsideCornerPoints, intTransformMatrix);
                                }
                                else
                                {
                                    if (IsDrawIt)
                                    {
                                        if (isPenDash)
                                        {
                                            g.FillPath(wsbrush, intGraphicsPath);
                                        }
                                        else
                                        {
                                            g.FillPath(intBrush, intGraphicsPath);
                                        }
                                    }
                                }
                            }

                            // Outline weight by type: Detached and Mixed use pen35, placeholder
                            // blocks use pen25, and all remaining types use the heaviest pen50.
                            if (mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.Detached || mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.Mixed)
                            {
                                g.DrawPath(pen35, intGraphicsPath);
                            }
                            else if (mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.OpenSpace)
                            {
                                g.DrawPath(pen25, intGraphicsPath);
                            }
                            else if (isPenDash)
                            {
                                g.DrawPath(pen25, intGraphicsPath);
                            }
                            else
                            {
                                g.DrawPath(pen50, intGraphicsPath);
                            }

                            // Perimeter blocks can have courtyards. Each non-null inner ring is
                            // filled white over the block fill and outlined with the same pen as
                            // the outer edge.
                            if ((mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.PerimeterTerraced || mainData.Blocks[iBlockData].Type == BlockData.BlockTypes.PerimeterMixedUse))
                            {
                                //Draw inside holes
                                if (mainData.Blocks[iBlockData].InsideCornerPointsArray != null)
                                {
                                    for (int jInside = 0; jInside <= mainData.Blocks[iBlockData].InsideCornerPointsArray.Length - 1; jInside++)
                                    {
                                        if (mainData.Blocks[iBlockData].InsideCornerPointsArray[jInside] != null)
                                        {
                                            intGraphicsPath = GetGraphicsPathFromCornersArray(mainData.Blocks[iBlockData].InsideCornerPointsArray[jInside], intTransformMatrix);
                                            g.FillPath(Brushes.White, intGraphicsPath);
                                            if (isPenDash)
                                            {
                                                g.DrawPath(pen25, intGraphicsPath);
                                            }
                                            else
                                            {
                                                g.DrawPath(pen50, intGraphicsPath);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Perimeter models are drawn for visible blocks whether or not their
                        // outline was shown, and only on full-detail frames.
                        if (IsDrawIt)
                        {
                            if (mainData.Settings.PlanSettings.isBlockShowPerimeterObjects)
                            {
                                if (!isSuspendDetailedDrawing)
                                {
                                    DrawBlockPerimeterObjectModels(g, mainData, mainData.Blocks[iBlockData], intTransformMatrix, GetPerimeterObjectColor(mainData, intDummyColor), intDummyColor);
                                }
                            }
                        }
                    }
                }
            }

            //Put grid in front of blocks
            if (mainData.Settings.PlanSettings.DrawingShowGrid)
            {
                // The grid choice is based on the larger world span of the view. An 800 × 600 view
                // at 4 units per metre spans max(200, 150) = 200 m, which selects the 10 m and 100
                // m grids.
                float intDrawingSpanX = Math.Max(DrawingSize.Width / DrawingScale, DrawingSize.Height / DrawingScale);
                DrawGrid(g, new Rectangle(0, 0, DrawingSize.Width, DrawingSize.Height), intDrawingSpanX, isImperial, mainData.Settings);
            }

            //draw city items
            if (mainData.Settings.PlanSettings.DrawingShowCityItems)
            {

                // Identity transform, because each object routine either transforms its own path
                // or sets g.Transform itself and resets it afterwards.
                g.Transform = new Matrix(1, 0, 0, 1, 0, 0);

                for (int iCityItem = 0; iCityItem < mainData.CityItems.Count; iCityItem++)
                {
                    // Group and phase IDs are checked for existence before their visibility is
                    // read, so items with unknown IDs are skipped silently.
                    if (mainData.Groups.GroupIDExists(mainData.CityItems[iCityItem].GroupID))
                    {
                        if (mainData.Groups.GetGroupFromID(mainData.CityItems[iCityItem].GroupID).isVisible)
                        {
                            if (mainData.Phases.PhaseIDExists(mainData.CityItems[iCityItem].PhaseID))
                            {
                                if (mainData.Phases.GetPhaseFromID(mainData.CityItems[iCityItem].PhaseID).isVisible)
                                {
                                    DrawCityItem(g, mainData, mainData.CityItems[iCityItem], intTransformMatrix, pen12Route);
                                }
                            }
                        }
                    }
                }
            }

            // General objects are controlled by the same city-item setting; there is no separate
            // switch for them.
            if (mainData.Settings.PlanSettings.DrawingShowCityItems)
            {
                g.Transform = new Matrix(1, 0, 0, 1, 0, 0);

                //draw general objects
                for (int iGeneralObject = 0; iGeneralObject < mainData.GeneralObjects.Count; iGeneralObject++)
                {
                    if (mainData.Groups.GroupIDExists(mainData.GeneralObjects[iGeneralObject].GroupID))
                    {
                        if (mainData.Groups.GetGroupFromID(mainData.GeneralObjects[iGeneralObject].GroupID).isVisible)
                        {
                            if (mainData.Phases.PhaseIDExists(mainData.GeneralObjects[iGeneralObject].PhaseID))
                            {
                                if (mainData.Phases.GetPhaseFromID(mainData.GeneralObjects[iGeneralObject].PhaseID).isVisible)
                                {
                                    DrawGeneralObject(g, mainData, mainData.GeneralObjects[iGeneralObject], intTransformMatrix, pen12Route);
                                }
                            }
                        }
                    }
                }
            }

            if (mainData.Settings.PlanSettings.DrawingShowGraphics)
            {
                //Draw GraphicsObjects
                for (int iGraphicsObjects = 0; iGraphicsObjects < mainData.GraphicsObjects.Count; iGraphicsObjects++)
                {
                    if (mainData.Groups.GroupIDExists(mainData.GraphicsObjects[iGraphicsObjects].GroupID))
                    {
                        if (mainData.Groups.GetGroupFromID(mainData.GraphicsObjects[iGraphicsObjects].GroupID).isVisible)
                        {
                            if (mainData.Phases.PhaseIDExists(mainData.GraphicsObjects[iGraphicsObjects].PhaseID))
                            {
                                if (mainData.Phases.GetPhaseFromID(mainData.GraphicsObjects[iGraphicsObjects].PhaseID).isVisible)
                                {
                                    DrawGraphicsObject(g, mainData, mainData.GraphicsObjects[iGraphicsObjects], intTransformMatrix, pen12Route);
                                }
                            }
                        }
                    }
                }
            }

            // DXF base maps are drawn for every map in the list, with no group or phase check.
            if (mainData.Settings.PlanSettings.DrawingShowDXFBaseMap)
            {
                //Draw DXF base maps
                for (int iDXFBaseMap = 0; iDXFBaseMap < mainData.DXFBaseMaps.Count; iDXFBaseMap++)
                {
                    DrawDXFBaseMap(g, mainData, mainData.DXFBaseMaps[iDXFBaseMap], intTransformMatrix, pen12Route);
                }
            }

            // All three tree sources are skipped on suspended frames: stand-alone trees,
            // route-section trees and block trees.
            if (mainData.Settings.PlanSettings.DrawingShowTrees)
            {
                if (!isSuspendDetailedDrawing)
                {
                    //draw trees
                    for (int iTreeIndex = 0; iTreeIndex < mainData.Trees.Count; iTreeIndex++)
                    {
                        if (mainData.Groups.GroupIDExists(mainData.Trees[iTreeIndex].GroupID))
                        {
                            if (mainData.Groups.GetGroupFromID(mainData.Trees[iTreeIndex].GroupID).isVisible)
                            {
                                if (mainData.Phases.PhaseIDExists(mainData.Trees[iTreeIndex].PhaseID))
                                {
                                    if (mainData.Phases.GetPhaseFromID(mainData.Trees[iTreeIndex].PhaseID).isVisible)
                                    {
                                        DrawTree(g, mainData.Settings, intTransformMatrix, pen12Route, mainData.Trees[iTreeIndex]);
                                    }
                                }
                            }
                        }
                    }

                    /// Draw trees for routes
                    for (int iRoute = 0; iRoute < mainData.Routes.Count; iRoute++)
                    {
                        if (mainData.Groups.GroupIDExists(mainData.Routes[iRoute].GroupID))
                        {
                            if (mainData.Groups.GetGroupFromID(mainData.Routes[iRoute].GroupID).isVisible)
                            {
                                if (mainData.Phases.PhaseIDExists(mainData.Routes[iRoute].PhaseID))
                                {
                                    if (mainData.Phases.GetPhaseFromID(mainData.Routes[iRoute].PhaseID).isVisible)
                                    {
                                        for (int iRouteSection = 0; iRouteSection < mainData.Routes[iRoute].Count; iRouteSection++)
                                        {
                                            if (mainData.Routes[iRoute][iRouteSection].TreesEnabled)
                                            {
                                                // Trees run along the whole route between its two
                                                // trail-off points; each section supplies only its
                                                // lateral position, offset, spacing and tree sizes.
                                                SharpDX.Vector3 intTotalVector = (mainData.Routes[iRoute].ToTrailoffPoint - mainData.Routes[iRoute].FromTrailoffPoint);
                                                float intZeroCheck = intTotalVector.Length() - mainData.Routes[iRoute][iRouteSection].TreesOffset * 2;
                                                // The count is the usable length divided by the
                                                // spacing, rounded down, with the spacing held at
                                                // least 1. For a 50 m route with a 5 m offset at
                                                // each end and an 8 m spacing, (50 - 10)/8 gives 5
                                                // trees.
                                                float intNumTrees = (float)(Math.Floor(intZeroCheck / Math.Max(1.0, mainData.Routes[iRoute][iRouteSection].TreesSpacing)));
                                                // A usable length shorter than one spacing still
                                                // gets one tree when it is positive. Zero or
                                                // negative length leaves the count at 0, and the
                                                // loop below then runs no times.
                                                if (intNumTrees == 0 && intZeroCheck > 0)
                                                {
                                                    intNumTrees = 1;
                                                }
                                                // A single tree is placed at the midpoint of the
                                                // route rather than at the offset.
                                                if (intNumTrees == 1)
                                                {
                                                    //do 1x tree in middle
                                                    SharpDX.Vector3 intTreeLocation = mainData.Routes[iRoute].FromTrailoffPoint + (intTotalVector) * 0.5f;
                                                    // Moves the tree across the route by XLeft of the
                                                    // section minus half its width, which puts it on the
                                                    // section's centre line. Z is then set to 0 so the
                                                    // plan ignores height.
                                                    intTreeLocation += mainData.Routes[iRoute].TransverseUnitVector * (mainData.Routes[iRoute].XLeft(iRouteSection) - (mainData.Routes[iRoute][iRouteSection].Width * 0.5f));
                                                    intTreeLocation.Z = 0;

                                                    DrawTree(g, mainData.Settings, intTransformMatrix, pen12Route, intTreeLocation, mainData.Routes[iRoute][iRouteSection].TreesTrunkWidth, mainData.Routes[iRoute][iRouteSection].TreesCanopyWidth, mainData.Routes[iRoute][iRouteSection].TreesTrunkColor, mainData.Routes[iRoute][iRouteSection].TreesCanopyColor);
                                                }
                                                else
                                                {
                                                    // Spreads the trees so the first and last sit
                                                    // exactly at the offsets. In the example, 40/(5 - 1)
                                                    // = 10 m apart, at 5, 15, 25, 35 and 45 m along the
                                                    // route.
                                                    float intInterTreeSpacing = intZeroCheck / (intNumTrees - 1);

                                                    // The variable is reused as the full route length,
                                                    // so that offset plus i × spacing becomes a fraction
                                                    // of the route vector (for example 15/50 = 0.3).
                                                    intZeroCheck = intTotalVector.Length();
                                                    for (int intRTW = 0; intRTW <= intNumTrees - 1; intRTW++)
                                                    {
                                                        SharpDX.Vector3 intTreeLocation = mainData.Routes[iRoute].FromTrailoffPoint + (intTotalVector) * ((mainData.Routes[iRoute][iRouteSection].TreesOffset + intRTW * intInterTreeSpacing) / intZeroCheck);
                                                        intTreeLocation += mainData.Routes[iRoute].TransverseUnitVector * (mainData.Routes[iRoute].XLeft(iRouteSection) - (mainData.Routes[iRoute][iRouteSection].Width * 0.5f));
                                                        intTreeLocation.Z = 0;

                                                        DrawTree(g, mainData.Settings, intTransformMatrix, pen12Route, intTreeLocation, mainData.Routes[iRoute][iRouteSection].TreesTrunkWidth, mainData.Routes[iRoute][iRouteSection].TreesCanopyWidth, mainData.Routes[iRoute][iRouteSection].TreesTrunkColor, mainData.Routes[iRoute][iRouteSection].TreesCanopyColor);

                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }


                    /// Draw trees for blocks

                    for (int iBlock = 0; iBlock < mainData.Blocks.Count; iBlock++)
                    {
                        if (mainData.Groups.GroupIDExists(mainData.Blocks[iBlock].GroupID))
                        {
                            if (mainData.Groups.GetGroupFromID(mainData.Blocks[iBlock].GroupID).isVisible)
                            {
                                if (mainData.Phases.PhaseIDExists(mainData.Blocks[iBlock].PhaseID))
                                {
                                    if (mainData.Phases.GetPhaseFromID(mainData.Blocks[iBlock].PhaseID).isVisible)
                                    {
                                        // Building blocks never draw trees. Other blocks draw them
                                        // only when their own layer (open spaces or blocks) is
                                        // switched on, so hiding a layer also hides its trees.
                                        if (mainData.Blocks[iBlock].Type != BlockData.BlockTypes.Building)
                                        {
                                            if (mainData.Blocks[iBlock].BlockAppearance.isDrawTrees)
                                            {
                                                bool isDisplayTrees = false;

                                                if (mainData.Blocks[iBlock].Type == BlockData.BlockTypes.OpenSpace && mainData.Settings.PlanSettings.DrawingShowOpenSpaces)
                                                {
                                                    isDisplayTrees = true;
                                                }

                                                if (mainData.Blocks[iBlock].Type != BlockData.BlockTypes.OpenSpace && mainData.Settings.PlanSettings.DrawingBlockShowBlocks)
                                                {
                                                    isDisplayTrees = true;
                                                }

                                                if (isDisplayTrees)
                                                {
                                                    for (int iTreeIndex = 0; iTreeIndex < mainData.Blocks[iBlock].BlockAppearance.TreeLocations.Count; iTreeIndex++)
                                                    {
                                                        DrawTree(g, mainData.Settings, intTransformMatrix, pen12Route, mainData.Blocks[iBlock].BlockAppearance.TreeLocations[iTreeIndex].Position, mainData.Blocks[iBlock].BlockAppearance.TreeLocations[iTreeIndex].TrunkWidth, mainData.Blocks[iBlock].BlockAppearance.TreeLocations[iTreeIndex].Width, mainData.Blocks[iBlock].BlockAppearance.TreeLocations[iTreeIndex].TrunkColor, mainData.Blocks[iBlock].BlockAppearance.TreeLocations[iTreeIndex].Color);
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Only this locally made pen is disposed here; the class pens live until the next
            // SetPens.
            intPen.Dispose();

            // Restores the caller's smoothing and clip. g.Transform is left at identity, not at
            // whatever the caller had.
            g.SmoothingMode = intOldSmoothingMode;

            g.Clip = new Region(oldClip);

        }

        /// <summary>
        /// With the default option, perimeter objects take the block's hue and saturation at half
        /// its lightness, clamped to 0..1, so a block at lightness 0.8 gets objects at 0.4.
        /// Otherwise the single colour from the plan settings is used.
        /// </summary>
        private Color GetPerimeterObjectColor(MainDataStructure mainData, Color BlockColor)
        {
            if (mainData.Settings.PlanSettings.isBlockPerimeterObjectColorDefault)
            {
                double Val = BlockColor.GetBrightness();
                return Colours.ColorFromHSL(BlockColor.GetHue() / 360, BlockColor.GetSaturation(), Math.Max(0, Math.Min(Val * 0.5, 1)));
            }
            else
            {
                return mainData.Settings.PlanSettings.BlockPerimeterObjectColor;
            }
        }

        /// <summary>
        /// Draws every model location of a block through the mesh path of DrawCityItem, passing no
        /// city item. Only Detached, Mixed and OpenSpace blocks with 3D models switched on and a
        /// location list, mesh ID and embedded flag set are drawn.
        /// </summary>
        private void DrawBlockPerimeterObjectModels(Graphics g, MainDataStructure mainData, BlockData aBlockData, Matrix TransformMatrix, Color PerimeterObjectColor, Color BlockColor)
        {
            if (aBlockData.BlockAppearance.isDraw3DModels)
            {
                if (aBlockData.BlockAppearance.ModelLocations != null)
                {
                    if (aBlockData.BlockAppearance.ModelMeshID != null)
                    {
                        if (aBlockData.BlockAppearance.isModelMeshEmbedded != null)
                        {
                            if (aBlockData.Type == BlockData.BlockTypes.Detached || aBlockData.Type == BlockData.BlockTypes.Mixed || aBlockData.Type == BlockData.BlockTypes.OpenSpace)
                            {
                                for (int iPerimObjIndex = 0; iPerimObjIndex < aBlockData.BlockAppearance.ModelLocations.Count; iPerimObjIndex++)
                                {
                                    // A null city item makes DrawCityItem skip its
                                    // predefined-shape check and draw the mesh projection for this
                                    // location's mesh ID, position and orientation.
                                    DrawCityItem(g, mainData, null, TransformMatrix, Pens.Black, PerimeterObjectColor, BlockColor, aBlockData.BlockAppearance.ModelLocations[iPerimObjIndex].Position, aBlockData.BlockAppearance.ModelLocations[iPerimObjIndex].Orientation, aBlockData.BlockAppearance.ModelLocations[iPerimObjIndex].MeshID, aBlockData.BlockAppearance.ModelLocations[iPerimObjIndex].isMeshEmbedded);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Multiplies the upper-left 3×3 part of the matrix by the vector as a column: each output
        /// component is one row dotted with (X, Y, Z). The fourth row and column, which would hold
        /// a translation, are ignored.
        /// </summary>
        private SharpDX.Vector3 MatrixMultiply(SharpDX.Matrix m, SharpDX.Vector3 v)
        {
            return new SharpDX.Vector3() { X = m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z, Y = m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z, Z = m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z };
        }

        /// <summary>
        /// Builds a closed polygon from the corner points' X and Y, repeating the first vertex at
        /// the end, and transforms it to pixels with the given matrix. An empty array yields a
        /// single point at (0,0); a null array throws.
        /// </summary>
        private GraphicsPath GetGraphicsPathFromCornersArray(SharpDX.Vector3[] CornerPoints, Matrix TransformMatrix)
        {
            global::System.Drawing.PointF[] intVertices = new global::System.Drawing.PointF[CornerPoints.Length + 1];
            byte[] intTypes = new byte[CornerPoints.Length + 1];
            byte intTypeLine = (byte)global::System.Drawing.Drawing2D.PathPointType.Line;

            for (int i = 0; i <= CornerPoints.Length - 1; ++i)
            {
                intVertices[i] = new global::System.Drawing.PointF(CornerPoints[i].X, CornerPoints[i].Y);
                intTypes[i] = intTypeLine;
            }
            intVertices[CornerPoints.Length] = intVertices[0];
            intTypes[CornerPoints.Length] = intTypeLine;
            var intGraphicsPath = new global::System.Drawing.Drawing2D.GraphicsPath(intVertices, intTypes);
            // GraphicsPath.Transform changes the new path in place; the corner array is left
            // untouched.
            intGraphicsPath.Transform(TransformMatrix);

            return intGraphicsPath;
        }

        private GraphicsPath GetLineGraphicsPathFromArray(SharpDX.Vector3[] D3DPoints)
        {
            return GetLineGraphicsPathFromArray(D3DPoints, false);
        }

        /// <summary>
        /// Builds an open polyline from the points' X and Y without transforming it; callers
        /// transform the finished path. With isReverse, [A, B, C] becomes C, B, A, which
        /// RenderRoute uses to walk back along a second edge and close a corner area.
        /// </summary>
        private GraphicsPath GetLineGraphicsPathFromArray(SharpDX.Vector3[] D3DPoints, bool isReverse)
        {

            PointF[] intVertices = new global::System.Drawing.PointF[D3DPoints.Length];
            byte[] intTypes = new byte[D3DPoints.Length];
            byte intTypeLine = (byte)global::System.Drawing.Drawing2D.PathPointType.Line;
            int len = D3DPoints.Length;
            for (int i = 0; i < len; ++i)
            {
                if (isReverse)
                {
                    intVertices[i] = new PointF(D3DPoints[len - i - 1].X, D3DPoints[len - i - 1].Y);
                }
                else
                {
                    intVertices[i] = new PointF(D3DPoints[i].X, D3DPoints[i].Y);
                }
                intTypes[i] = intTypeLine;
            }
            return new GraphicsPath(intVertices, intTypes);
        }

        /// <summary>
        /// Chooses the fill for a block from the block shading type and returns the chosen colour
        /// through DrawingBlockColor. Fixed gives the plan colour as a solid or hatch.
        /// LandUseDefault and LandUse ask the block list for a use colour, per floor for Building
        /// blocks when subdivision shading is on. All other types use the colour the shading pass
        /// stored on the block.
        /// </summary>
        private Brush GetBlockBrush(MainDataStructure mainData, BlockData aBlockData, int BlockIndex, out Color DrawingBlockColor)
        {
            DrawingBlockColor = Color.Black;
            if (mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Fixed)
            {
                Color intFillColor;
                Color intTextureColor;
                DrawingBlockColor = mainData.Settings.PlanSettings.DrawingBlockShadingColor;
                intFillColor = mainData.Settings.PlanSettings.DrawingBlockShadingColor;
                intTextureColor = Color.Black;
                // "Solid" selects a plain brush; any other text is matched against the HatchStyle
                // names, with black lines on the shading colour.
                if (mainData.Settings.PlanSettings.DrawingBlockHatchStyle == "Solid")
                {
                    return new SolidBrush(mainData.Settings.PlanSettings.DrawingBlockShadingColor);
                }
                else
                {


                    // Looks for a HatchStyle whose enum name equals the setting exactly. An
                    // unknown name falls through to a solid brush in the shading colour.
                    foreach (HatchStyle hatch in Enum.GetValues(typeof(HatchStyle)))
                    {
                        if (Enum.GetName(typeof(HatchStyle), hatch) == mainData.Settings.PlanSettings.DrawingBlockHatchStyle)
                        {
                            return new System.Drawing.Drawing2D.HatchBrush(hatch, intTextureColor, intFillColor);
                        }
                    }
                    return new System.Drawing.SolidBrush(mainData.Settings.PlanSettings.DrawingBlockShadingColor); //Default brush
                }
            }
            else if (mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUseDefault)
            {
                if (aBlockData.Type == BlockData.BlockTypes.Building)
                {
                    if (mainData.Settings.PlanSettings.BlockShadingSettings.isBlockShadingPerSubdivision)
                    {
                        // Floor choice: the top floor if requested or if the index is above the
                        // building; the index itself when -index ≤ basements, which covers every
                        // floor from the lowest basement up; otherwise the lowest basement, or
                        // floor 0. With 1 basement, index -3 falls to floor -1; with 5 floors,
                        // index 2 is used as it is.
                        if (mainData.Settings.PlanSettings.DrawingBlockShadingUseTopFloor || mainData.Settings.PlanSettings.DrawingBlockFloorIndex >= aBlockData.NumberOfFloors)
                        {
                            DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData, aBlockData.GetIndexedFloorData(aBlockData.NumberOfFloors - 1), true);
                        }
                        else if (-mainData.Settings.PlanSettings.DrawingBlockFloorIndex <= aBlockData.NumberOfBasements)
                        {
                            DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData, aBlockData.GetIndexedFloorData(mainData.Settings.PlanSettings.DrawingBlockFloorIndex), true);
                        }
                        else if (aBlockData.NumberOfBasements > 0)
                        {
                            DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData, aBlockData.GetIndexedFloorData(-aBlockData.NumberOfBasements), true);
                        }
                        else
                        {
                            DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData, aBlockData.GetIndexedFloorData(0), true);
                        }
                    }
                    else
                    {
                        //default colour, we don't want variations of this colour due to floor variations
                        DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData, true);
                    }
                }
                else
                {
                    DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData, true);
                }
                return new SolidBrush(DrawingBlockColor);
            }
            else if (mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUse)
            {
                if (aBlockData.Type == BlockData.BlockTypes.Building)
                {
                    if (mainData.Settings.PlanSettings.BlockShadingSettings.isBlockShadingPerSubdivision)
                    {
                        if (mainData.Settings.PlanSettings.DrawingBlockShadingUseTopFloor || mainData.Settings.PlanSettings.DrawingBlockFloorIndex >= aBlockData.NumberOfFloors)
                        {
                            DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData, aBlockData.GetIndexedFloorData(aBlockData.NumberOfFloors - 1));
                        }
                        else if (-mainData.Settings.PlanSettings.DrawingBlockFloorIndex <= aBlockData.NumberOfBasements)
                        {
                            DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData, aBlockData.GetIndexedFloorData(mainData.Settings.PlanSettings.DrawingBlockFloorIndex));
                        }
                        else if (aBlockData.NumberOfBasements > 0)
                        {
                            DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData, aBlockData.GetIndexedFloorData(-aBlockData.NumberOfBasements));
                        }
                        else
                        {
                            DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData, aBlockData.GetIndexedFloorData(0));
                        }
                    }
                    else
                    {
                        DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData);
                    }
                }
                else
                {
                    DrawingBlockColor = mainData.Blocks.GetUseColour(aBlockData);
                }
                return new SolidBrush(DrawingBlockColor);
            }
            else
            {
                // Other shading types read the colour the shading library stored on the block, so
                // the shading pass at the start of Draw must have run for it to be current.
                DrawingBlockColor = aBlockData.statShadingColor;
                return new SolidBrush(aBlockData.statShadingColor); //Default brush, since the shading collection already has exactly this functionality
            }
        }

        /// <summary>
        /// City-item colour follows the city-item shading settings: the fixed colour, or the
        /// shading colour stored on the item's block data.
        /// </summary>
        private Color GetCityItemColor(MainDataStructure mainData, CityItemData aCityItem, int CityItemIndex)
        {
            if (mainData.Settings.PlanSettings.CityItemShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Fixed)
            {
                return mainData.Settings.PlanSettings.CityItemShadingColor;
            }
            else
            {
                return aCityItem.CityItemBlockData.statShadingColor;
            }
        }

        /// <summary>
        /// Under Fixed block shading, every branch returns the plan block shading colour whatever
        /// the hatch name is. Land-use shading gives gray, and other types give the object's stored
        /// shading colour.
        /// </summary>
        private Color GetGeneralObjectColor(MainDataStructure mainData, GeneralObjectData aGeneralObject, int GeneralObjectIndex)
        {
            if (mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Fixed)
            {
                if (mainData.Settings.PlanSettings.DrawingBlockHatchStyle == "Solid")
                {
                    return mainData.Settings.PlanSettings.DrawingBlockShadingColor;
                }
                else
                {


                    foreach (HatchStyle hatch in Enum.GetValues(typeof(HatchStyle)))
                    {
                        if (Enum.GetName(typeof(HatchStyle), hatch) == mainData.Settings.PlanSettings.DrawingBlockHatchStyle)
                        {
                            return mainData.Settings.PlanSettings.DrawingBlockShadingColor;
                        }
                    }
                    return mainData.Settings.PlanSettings.DrawingBlockShadingColor; //Default brush
                }
            }
            else if (mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUseDefault || mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUse)
            {
                return System.Drawing.Color.Gray;
            }
            else
            {
                return aGeneralObject.statShadingColor;
            }
        }

        /// <summary>
        /// Collects the route's lines in world coordinates as separate, unconnected figures: the
        /// left edge of every section, the right edge of the last section, each outside corner
        /// polyline with at least two points, and the kerb polylines of corners that connect
        /// pavement.
        /// </summary>
        private GraphicsPath GetRouteGraphicsPath(RouteData aRouteData, MainDataStructure mainData)
        {

            GraphicsPath intGraphicsPath = new GraphicsPath();
            GraphicsPath intGraphicsPath2 = new GraphicsPath();
            SharpDX.Vector3 intFromLeft;
            SharpDX.Vector3 intToLeft;
            SharpDX.Vector3 intFromRight;
            SharpDX.Vector3 intToRight;


            for (int iRouteSection = 0; iRouteSection <= aRouteData.Count - 1; iRouteSection++)
            {
                // Each section edge runs parallel to the route axis between the two trail-off
                // points, offset across it by XLeft or XRight of that section along the transverse
                // unit vector.
                intFromLeft = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XLeft(iRouteSection);
                intToLeft = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XLeft(iRouteSection);
                intFromRight = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XRight(iRouteSection);
                intToRight = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XRight(iRouteSection);

                intGraphicsPath2 = new GraphicsPath();
                intGraphicsPath2.AddLine(intFromLeft.X, intFromLeft.Y, intToLeft.X, intToLeft.Y);
                intGraphicsPath.AddPath(intGraphicsPath2, false);

                if (iRouteSection == aRouteData.Count - 1)
                {
                    intGraphicsPath2 = new GraphicsPath();
                    intGraphicsPath2.AddLine(intFromRight.X, intFromRight.Y, intToRight.X, intToRight.Y);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                }
            }

            if (aRouteData.CornerLeftFrom.CornerOutsidePoints != null && aRouteData.CornerLeftFrom.CornerOutsidePoints.Length > 1)
            {
                intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftFrom.CornerOutsidePoints);
                intGraphicsPath.AddPath(intGraphicsPath2, false);
            }

            if (aRouteData.CornerLeftTo.CornerOutsidePoints != null && aRouteData.CornerLeftTo.CornerOutsidePoints.Length > 1)
            {
                intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftTo.CornerOutsidePoints);
                intGraphicsPath.AddPath(intGraphicsPath2, false);
            }

            if (aRouteData.CornerRightFrom.CornerOutsidePoints != null && aRouteData.CornerRightFrom.CornerOutsidePoints.Length > 1)
            {
                intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightFrom.CornerOutsidePoints);
                intGraphicsPath.AddPath(intGraphicsPath2, false);
            }

            if (aRouteData.CornerRightTo.CornerOutsidePoints != null && aRouteData.CornerRightTo.CornerOutsidePoints.Length > 1)
            {
                intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightTo.CornerOutsidePoints);
                intGraphicsPath.AddPath(intGraphicsPath2, false);
            }

            if (aRouteData.CornerLeftFrom.ConnectPavement)
            {
                if (aRouteData.CornerLeftFrom.CornerCurbPoints != null && aRouteData.CornerLeftFrom.CornerCurbPoints.Length > 1)
                {
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftFrom.CornerCurbPoints);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                }
            }
            if (aRouteData.CornerLeftTo.ConnectPavement)
            {
                if (aRouteData.CornerLeftTo.CornerCurbPoints != null && aRouteData.CornerLeftTo.CornerCurbPoints.Length > 1)
                {
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftTo.CornerCurbPoints);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                }
            }
            if (aRouteData.CornerRightFrom.ConnectPavement)
            {
                if (aRouteData.CornerRightFrom.CornerCurbPoints != null && aRouteData.CornerRightFrom.CornerCurbPoints.Length > 1)
                {
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightFrom.CornerCurbPoints);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                }
            }
            if (aRouteData.CornerRightTo.ConnectPavement)
            {
                if (aRouteData.CornerRightTo.CornerCurbPoints != null && aRouteData.CornerRightTo.CornerCurbPoints.Length > 1)
                {
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightTo.CornerCurbPoints);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                }
            }
            return intGraphicsPath;
        }

        /// <summary>
        /// Builds every boundary and kerb line of one route into a single path in world units,
        /// transforms it once and draws it with the thin route pen. A route with no sections draws
        /// nothing. The outer boundary uses the left edge of the first section and the right edge
        /// of the last one.
        /// </summary>
        private void RenderRouteBoundaries(Graphics g, Matrix TransformMatrix, MainDataStructure mainData, RouteData aRouteData)
        {
            bool IsInsertPavementLeft, IsInsertPavementRight;

            // One shared path holds all the lines, so the whole route is stroked in a single
            // DrawPath call.
            GraphicsPath intLeftDividingLines = new GraphicsPath();
            GraphicsPath intTempGraphicsPath;

            if (aRouteData.Count == 0)
            {
                return;
            }

            //draw boundary if turned on
            SharpDX.Vector3 intFromLeft = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XLeft(0);
            // The outer edges come from the first section's left offset and the last section's
            // right offset, so together they span the full route width.
            SharpDX.Vector3 intToLeft = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XLeft(0);
            SharpDX.Vector3 intFromRight = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XRight(aRouteData.Count - 1);
            SharpDX.Vector3 intToRight = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XRight(aRouteData.Count - 1);

            // The highway boundary adds both outer edges and each outside corner polyline with at
            // least two points.
            if (mainData.Settings.PlanSettings.DrawingRouteShowHighwayBoundary)
            {
                intTempGraphicsPath = new GraphicsPath();
                intTempGraphicsPath.AddLine(intFromLeft.X, intFromLeft.Y, intToLeft.X, intToLeft.Y);
                intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                intTempGraphicsPath = new GraphicsPath();
                intTempGraphicsPath.AddLine(intFromRight.X, intFromRight.Y, intToRight.X, intToRight.Y);
                intLeftDividingLines.AddPath(intTempGraphicsPath, false);

                if (aRouteData.CornerLeftFrom.CornerOutsidePoints != null && aRouteData.CornerLeftFrom.CornerOutsidePoints.Length > 1)
                {
                    intTempGraphicsPath = GetLineGraphicsPathFromArray(aRouteData.CornerLeftFrom.CornerOutsidePoints);
                    intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                }

                if (aRouteData.CornerLeftTo.CornerOutsidePoints != null && aRouteData.CornerLeftTo.CornerOutsidePoints.Length > 1)
                {
                    intTempGraphicsPath = GetLineGraphicsPathFromArray(aRouteData.CornerLeftTo.CornerOutsidePoints);
                    intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                }

                if (aRouteData.CornerRightFrom.CornerOutsidePoints != null && aRouteData.CornerRightFrom.CornerOutsidePoints.Length > 1)
                {
                    intTempGraphicsPath = GetLineGraphicsPathFromArray(aRouteData.CornerRightFrom.CornerOutsidePoints);
                    intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                }

                if (aRouteData.CornerRightTo.CornerOutsidePoints != null && aRouteData.CornerRightTo.CornerOutsidePoints.Length > 1)
                {
                    intTempGraphicsPath = GetLineGraphicsPathFromArray(aRouteData.CornerRightTo.CornerOutsidePoints);
                    intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                }
            }

            //draw dividing lines between each route section if desired
            if (mainData.Settings.PlanSettings.DrawingRouteShowKerbDetail)
            {
                // Kerb detail adds lines where the surface height changes. With section heights
                // 0.15, 0, 0, 0.15, only the boundaries after section 0 and after section 2
                // differ, so two long kerb lines are drawn.
                for (int iRouteSection = 0; iRouteSection < aRouteData.Count; iRouteSection++)
                {
                    intFromLeft = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XLeft(iRouteSection);
                    intToLeft = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XLeft(iRouteSection);
                    intFromRight = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XRight(iRouteSection);
                    intToRight = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XRight(iRouteSection);

                    if (iRouteSection <= aRouteData.Count - 2)
                    {
                        // The line goes on the right edge of the section, the side shared with the
                        // next section, and only where the two heights differ.
                        if (aRouteData[iRouteSection].Height != aRouteData[iRouteSection + 1].Height)
                        {
                            intTempGraphicsPath = new GraphicsPath();
                            intTempGraphicsPath.AddLine(intFromRight.X, intFromRight.Y, intToRight.X, intToRight.Y);
                            intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                        }
                    }

                    //draw corner kerb lines
                    if (iRouteSection == 0)
                    {
                        if (aRouteData.CornerLeftFrom.ConnectPavement)
                        {
                            if (aRouteData.CornerLeftFrom.CornerCurbPoints != null && aRouteData.CornerLeftFrom.CornerCurbPoints.Length > 1)
                            {
                                // A corner kerb curve is drawn on the first and last section when
                                // the corner connects pavement and that end section differs in
                                // height from its neighbour, or when the route has a single
                                // section.
                                if (aRouteData.Count <= 1 || aRouteData[0].Height != aRouteData[1].Height)
                                {
                                    intTempGraphicsPath = GetLineGraphicsPathFromArray(aRouteData.CornerLeftFrom.CornerCurbPoints);
                                    intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                                }
                            }
                        }
                        if (aRouteData.CornerLeftTo.ConnectPavement)
                        {
                            if (aRouteData.CornerLeftTo.CornerCurbPoints != null && aRouteData.CornerLeftTo.CornerCurbPoints.Length > 1)
                            {
                                if (aRouteData.Count <= 1 || aRouteData[0].Height != aRouteData[1].Height)
                                {
                                    intTempGraphicsPath = GetLineGraphicsPathFromArray(aRouteData.CornerLeftTo.CornerCurbPoints);
                                    intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                                }
                            }
                        }
                    }

                    if (iRouteSection == aRouteData.Count - 1)
                    {
                        if (aRouteData.CornerRightFrom.ConnectPavement)
                        {
                            if (aRouteData.CornerRightFrom.CornerCurbPoints != null && aRouteData.CornerRightFrom.CornerCurbPoints.Length > 1)
                            {
                                if (aRouteData.Count <= 1 || aRouteData[aRouteData.Count - 1].Height != aRouteData[aRouteData.Count - 2].Height)
                                {
                                    intTempGraphicsPath = GetLineGraphicsPathFromArray(aRouteData.CornerRightFrom.CornerCurbPoints);
                                    intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                                }
                            }
                        }
                        if (aRouteData.CornerRightTo.ConnectPavement)
                        {
                            if (aRouteData.CornerRightTo.CornerCurbPoints != null && aRouteData.CornerRightTo.CornerCurbPoints.Length > 1)
                            {
                                if (aRouteData.Count <= 1 || aRouteData[aRouteData.Count - 1].Height != aRouteData[aRouteData.Count - 2].Height)
                                {
                                    intTempGraphicsPath = GetLineGraphicsPathFromArray(aRouteData.CornerRightTo.CornerCurbPoints);
                                    intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                                }
                            }
                        }
                    }

                    //Selection of lines that separate road surfaces
                    IsInsertPavementLeft = false;
                    IsInsertPavementRight = false;
                    // An inner raised section whose height differs from either neighbour gets end
                    // lines across both its From and To ends. Sections at height 0 never get
                    // these.
                    if (iRouteSection > 0 && iRouteSection < aRouteData.Count - 1)
                    {
                        if (aRouteData[iRouteSection].Height != 0)
                        {
                            if (aRouteData[iRouteSection].Height != aRouteData[iRouteSection - 1].Height || aRouteData[iRouteSection].Height != aRouteData[iRouteSection + 1].Height)
                            {
                                IsInsertPavementLeft = IsInsertPavementRight = true;
                            }
                        }
                    }


                    // Inner raised sections also get an end line on a side whose taper length is
                    // zero: To for TaperLengthToInput and From for TaperLengthFromInput.
                    if (iRouteSection > 0 && iRouteSection < aRouteData.Count - 1 && aRouteData[iRouteSection].Height != 0 && aRouteData.TaperLengthToInput == 0)
                    {
                        IsInsertPavementRight = true;
                    }

                    if (iRouteSection > 0 && iRouteSection < aRouteData.Count - 1 && aRouteData[iRouteSection].Height != 0 && aRouteData.TaperLengthFromInput == 0)
                    {
                        IsInsertPavementLeft = true;
                    }

                    // At the two outer sections, a corner that does not connect pavement is closed
                    // off by a line across the section at that end.
                    if (iRouteSection == 0 && !aRouteData.CornerLeftFrom.ConnectPavement)
                    {
                        IsInsertPavementLeft = true;
                    }
                    if (iRouteSection == 0 && !aRouteData.CornerLeftTo.ConnectPavement)
                    {
                        IsInsertPavementRight = true;
                    }
                    if (iRouteSection == aRouteData.Count - 1 && !aRouteData.CornerRightFrom.ConnectPavement)
                    {
                        IsInsertPavementLeft = true;
                    }
                    if (iRouteSection == aRouteData.Count - 1 && !aRouteData.CornerRightTo.ConnectPavement)
                    {
                        IsInsertPavementRight = true;
                    }

                    // Left means the line across the section at the From trail-off point, and
                    // Right the line across it at the To trail-off point.
                    if (IsInsertPavementLeft)
                    {
                        intTempGraphicsPath = new GraphicsPath();
                        intTempGraphicsPath.AddLine(intFromLeft.X, intFromLeft.Y, intFromRight.X, intFromRight.Y);
                        intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                    }
                    if (IsInsertPavementRight)
                    {
                        intTempGraphicsPath = new GraphicsPath();
                        intTempGraphicsPath.AddLine(intToLeft.X, intToLeft.Y, intToRight.X, intToRight.Y);
                        intLeftDividingLines.AddPath(intTempGraphicsPath, false);
                    }
                }
            }

            // The path is built in world units, so one Transform moves every line to pixels at
            // once.
            intLeftDividingLines.Transform(TransformMatrix);
            g.DrawPath(pen12Route, intLeftDividingLines);
        }

        /// <summary>
        /// Fills one route: each section as a four-corner band between its two trail-off points,
        /// each connecting corner as the area between its kerb and outside curves, and, where the
        /// route meets other routes at an end, a junction area filled with the node brush.
        /// </summary>
        private void RenderRoute(Graphics g, Matrix TransformMatrix, MainDataStructure mainData, int iRouteIndex)
        {

            RouteData aRouteData = mainData.Routes[iRouteIndex];
            PointF[] intVertices;
            byte[] intTypes;
            byte intTypeLine = (byte)PathPointType.Line;


            SharpDX.Vector3 intFromLeft, intToLeft, intFromRight, intToRight;


            GraphicsPath intGraphicsPath, intGraphicsPath2;

            for (int iRouteSection = 0; iRouteSection < aRouteData.Count; iRouteSection++)
            {
                intFromLeft = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XLeft(iRouteSection);
                intToLeft = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XLeft(iRouteSection);
                intFromRight = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XRight(iRouteSection);
                intToRight = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * aRouteData.XRight(iRouteSection);

                // The band runs FromLeft, ToLeft, ToRight, FromRight and back to FromLeft, one
                // closed polygon per section.
                intVertices = new PointF[5];
                intTypes = new byte[5];

                intVertices[0] = new PointF(intFromLeft.X, intFromLeft.Y);
                intVertices[1] = new PointF(intToLeft.X, intToLeft.Y);
                intVertices[2] = new PointF(intToRight.X, intToRight.Y);
                intVertices[3] = new PointF(intFromRight.X, intFromRight.Y);
                intVertices[4] = new PointF(intFromLeft.X, intFromLeft.Y);

                for (int i = 0; i <= 4; ++i)
                {
                    intTypes[i] = intTypeLine;
                }

                intGraphicsPath = new GraphicsPath(intVertices, intTypes);
                intGraphicsPath.Transform(TransformMatrix);

                // Each section takes its own brush, so under Streetscape shading every lane or
                // pavement can show its own appearance.
                g.FillPath(GetRouteSectionBrush(mainData, iRouteIndex, iRouteSection), intGraphicsPath);


                // Corner pavements belong to the outer sections: left corners to section 0 and
                // right corners to the last section. They are filled only when both the kerb curve
                // and the outside curve have at least two points.
                if (aRouteData.CornerLeftFrom.ConnectPavement && iRouteSection == 0 && aRouteData.CornerLeftFrom.CornerCurbPoints.Length > 1 &&
                    aRouteData.CornerLeftFrom.CornerOutsidePoints.Length > 1)
                {
                    intGraphicsPath = new GraphicsPath();
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftFrom.CornerCurbPoints);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftFrom.CornerOutsidePoints, true);
                    // The outside curve is added reversed and connected to the end of the kerb
                    // curve, so the figure goes out along the kerb and back along the outside
                    // edge. FillPath closes it into one area.
                    intGraphicsPath.AddPath(intGraphicsPath2, true);
                    intGraphicsPath.Transform(TransformMatrix);
                    g.FillPath(GetRouteSectionBrush(mainData, iRouteIndex, iRouteSection), intGraphicsPath);
                }
                if (aRouteData.CornerLeftTo.ConnectPavement && iRouteSection == 0 && aRouteData.CornerLeftTo.CornerCurbPoints.Length > 1 &&
                    aRouteData.CornerLeftTo.CornerOutsidePoints.Length > 1)
                {
                    intGraphicsPath = new GraphicsPath();
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftTo.CornerCurbPoints);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftTo.CornerOutsidePoints, true);
                    intGraphicsPath.AddPath(intGraphicsPath2, true);
                    intGraphicsPath.Transform(TransformMatrix);
                    g.FillPath(GetRouteSectionBrush(mainData, iRouteIndex, iRouteSection), intGraphicsPath);
                }

                if (aRouteData.CornerRightFrom.ConnectPavement && iRouteSection == aRouteData.Count - 1 &&
                    aRouteData.CornerRightFrom.CornerCurbPoints.Length > 1 && aRouteData.CornerRightFrom.CornerOutsidePoints.Length > 1)
                {
                    intGraphicsPath = new GraphicsPath();
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightFrom.CornerCurbPoints);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightFrom.CornerOutsidePoints, true);
                    intGraphicsPath.AddPath(intGraphicsPath2, true);
                    intGraphicsPath.Transform(TransformMatrix);
                    g.FillPath(GetRouteSectionBrush(mainData, iRouteIndex, iRouteSection), intGraphicsPath);
                }
                if (aRouteData.CornerRightTo.ConnectPavement && iRouteSection == aRouteData.Count - 1 &&
                    aRouteData.CornerRightTo.CornerCurbPoints.Length > 1 && aRouteData.CornerRightTo.CornerOutsidePoints.Length > 1)
                {
                    intGraphicsPath = new GraphicsPath();
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightTo.CornerCurbPoints);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                    intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightTo.CornerOutsidePoints, true);
                    intGraphicsPath.AddPath(intGraphicsPath2, true);
                    intGraphicsPath.Transform(TransformMatrix);
                    g.FillPath(GetRouteSectionBrush(mainData, iRouteIndex, iRouteSection), intGraphicsPath);
                }

            }



            //Selection of connection points between roads
            if (aRouteData.fromRouteLeft != null && aRouteData.fromRouteRight != null)
            {
                {
                    // A junction fill is made only when routes are attached on both sides of the
                    // From end. Its corners are the junction point, the inner edges of the outer
                    // sections, and the corner curves.
                    SharpDX.Vector3 intJunctionPosition = aRouteData.fromPosition;
                    if (aRouteData.CornerLeftFrom.ConnectPavement)
                    {
                        intFromLeft = aRouteData.CornerLeftFrom.CornerCurb;
                        // With a connected pavement, the junction meets the inner edge of the
                        // first section rather than the route edge. For a 20 m route whose first
                        // section is 3 m wide, the offset is 10 - 3 = 7 m instead of 10 m.
                        intFromRight = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * (aRouteData.Width / 2 - aRouteData[0].Width);
                    }
                    else
                    {
                        intFromLeft = aRouteData.CornerLeftFrom.CornerOutside;
                        intFromRight = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * (aRouteData.Width / 2);
                    }
                    if (aRouteData.CornerRightFrom.ConnectPavement)
                    {
                        intToLeft = aRouteData.CornerRightFrom.CornerCurb;
                        intToRight = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * (-aRouteData.Width / 2 + aRouteData[aRouteData.Count - 1].Width);
                    }
                    else
                    {
                        intToLeft = aRouteData.CornerRightFrom.CornerOutside;
                        intToRight = aRouteData.FromTrailoffPoint + aRouteData.TransverseUnitVector * (-aRouteData.Width / 2);
                    }
                    // The first figure runs from the junction point to the left-side point and
                    // continues along the left corner's kerb curve, or along its outside curve
                    // when the pavement is not connected.
                    intVertices = new PointF[2];
                    intTypes = new byte[2];
                    intVertices[0] = new PointF(intJunctionPosition.X, intJunctionPosition.Y);
                    intVertices[1] = new PointF(intFromRight.X, intFromRight.Y);
                    intTypes[0] = intTypeLine;
                    intTypes[1] = intTypeLine;
                    intGraphicsPath = new GraphicsPath(intVertices, intTypes);
                    if (aRouteData.CornerLeftFrom.ConnectPavement && aRouteData.CornerLeftFrom.CornerCurbPoints.Length > 1)
                    {
                        intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftFrom.CornerCurbPoints);
                        intGraphicsPath.AddPath(intGraphicsPath2, true);
                    }
                    else if (aRouteData.CornerLeftFrom.CornerOutsidePoints.Length > 1)
                    {
                        intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftFrom.CornerOutsidePoints);
                        intGraphicsPath.AddPath(intGraphicsPath2, true);
                    }
                    // A triangle between the junction point and the two inner edge points fills
                    // the middle of the junction.
                    intVertices = new PointF[4];
                    intTypes = new byte[4];
                    intVertices[0] = new PointF(intToRight.X, intToRight.Y);
                    intVertices[1] = new PointF(intJunctionPosition.X, intJunctionPosition.Y);
                    intVertices[2] = new PointF(intFromRight.X, intFromRight.Y);
                    intVertices[3] = new PointF(intToRight.X, intToRight.Y);
                    for (int i = 0; i <= 3; ++i)
                    {
                        intTypes[i] = intTypeLine;
                    }
                    intGraphicsPath2 = new GraphicsPath(intVertices, intTypes);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);

                    // The third figure mirrors the first on the right side, running from the
                    // junction point to the right-side point and along the right corner's curve.
                    intVertices = new PointF[2];
                    intTypes = new byte[2];
                    intVertices[0] = new PointF(intJunctionPosition.X, intJunctionPosition.Y);
                    intVertices[1] = new PointF(intToRight.X, intToRight.Y);
                    intTypes[0] = (byte)PathPointType.Line;
                    intTypes[1] = (byte)PathPointType.Line;
                    intGraphicsPath2 = new GraphicsPath(intVertices, intTypes);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                    if (aRouteData.CornerRightFrom.ConnectPavement && aRouteData.CornerRightFrom.CornerCurbPoints.Length > 1)
                    {
                        intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightFrom.CornerCurbPoints);
                        intGraphicsPath.AddPath(intGraphicsPath2, true);
                    }
                    else if (aRouteData.CornerRightFrom.CornerOutsidePoints.Length > 1)
                    {
                        intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightFrom.CornerOutsidePoints);
                        intGraphicsPath.AddPath(intGraphicsPath2, true);
                    }

                    // All three figures are filled at once with the brush of the From node.
                    intGraphicsPath.Transform(TransformMatrix);
                    g.FillPath(GetNodeBrush(mainData, mainData.Nodes.GetNodeFromID(aRouteData.fromNodeID), iRouteIndex, mainData.Nodes.GetIndexFromID(aRouteData.fromNodeID)), intGraphicsPath);
                }
            }

            // Mirrors the From-end junction at the To end, using ToTrailoffPoint, the To corners
            // and the To node's brush.
            if (aRouteData.toRouteLeft != null && aRouteData.toRouteRight != null)
            {
                {
                    SharpDX.Vector3 intJunctionPosition = aRouteData.toPosition;
                    if (aRouteData.CornerLeftTo.ConnectPavement)
                    {
                        intFromRight = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * (aRouteData.Width / 2 - aRouteData[0].Width);
                        intFromLeft = aRouteData.CornerLeftTo.CornerCurb;
                    }
                    else
                    {
                        intFromRight = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * (aRouteData.Width / 2);
                        intFromLeft = aRouteData.CornerLeftTo.CornerOutside;
                    }
                    if (aRouteData.CornerRightTo.ConnectPavement)
                    {
                        intToRight = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * (-aRouteData.Width / 2 + aRouteData[aRouteData.Count - 1].Width);
                        intToLeft = aRouteData.CornerRightTo.CornerCurb;
                    }
                    else
                    {
                        intToRight = aRouteData.ToTrailoffPoint + aRouteData.TransverseUnitVector * (-aRouteData.Width / 2);
                        intToLeft = aRouteData.CornerRightTo.CornerOutside;
                    }
                    intVertices = new PointF[2];
                    intTypes = new byte[2];
                    intVertices[0] = new PointF(intJunctionPosition.X,intJunctionPosition.Y);
                    intVertices[1] = new PointF(intFromRight.X,intFromRight.Y);
                    intTypes[0] = intTypeLine;
                    intTypes[1] = intTypeLine;
                    intGraphicsPath = new GraphicsPath(intVertices, intTypes);
                    if (aRouteData.CornerLeftTo.ConnectPavement && aRouteData.CornerLeftTo.CornerCurbPoints.Length > 1)
                    {
                        intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftTo.CornerCurbPoints);
                        intGraphicsPath.AddPath(intGraphicsPath2, true);
                    }
                    else if (aRouteData.CornerLeftTo.CornerOutsidePoints.Length > 1)
                    {
                        intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerLeftTo.CornerOutsidePoints);
                        intGraphicsPath.AddPath(intGraphicsPath2, true);
                    }
                    intVertices = new PointF[4];
                    intTypes = new byte[4];
                    intVertices[0] = new PointF(intToRight.X, intToRight.Y);
                    intVertices[1] = new PointF(intJunctionPosition.X, intJunctionPosition.Y);
                    intVertices[2] = new PointF(intFromRight.X, intFromRight.Y);
                    intVertices[3] = new PointF(intToRight.X, intToRight.Y);
                    for (int i = 0; i <= 3; ++i) {
                        intTypes[i] = intTypeLine;
                    }
                    intGraphicsPath2 = new GraphicsPath(intVertices, intTypes);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                    intVertices = new PointF[2];
                    intTypes = new byte[2];
                    intVertices[0] = new PointF(intJunctionPosition.X, intJunctionPosition.Y);
                    intVertices[1] = new PointF(intToRight.X, intToRight.Y);
                    intTypes[0] = (byte)PathPointType.Line;
                    intTypes[1] = (byte)PathPointType.Line;
                    intGraphicsPath2 = new GraphicsPath(intVertices, intTypes);
                    intGraphicsPath.AddPath(intGraphicsPath2, false);
                    if (aRouteData.CornerRightTo.ConnectPavement && aRouteData.CornerRightTo.CornerCurbPoints.Length > 1)
                    {
                        intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightTo.CornerCurbPoints);
                        intGraphicsPath.AddPath(intGraphicsPath2, true);
                    }
                    else if (aRouteData.CornerRightTo.CornerOutsidePoints.Length > 1)
                    {
                        intGraphicsPath2 = GetLineGraphicsPathFromArray(aRouteData.CornerRightTo.CornerOutsidePoints);
                        intGraphicsPath.AddPath(intGraphicsPath2, true);
                    }
                    intGraphicsPath.Transform(TransformMatrix);
                    g.FillPath(GetNodeBrush(mainData, mainData.Nodes.GetNodeFromID(aRouteData.toNodeID), iRouteIndex, mainData.Nodes.GetIndexFromID(aRouteData.toNodeID)), intGraphicsPath);
                }
            }
        }

        /// <summary>
        /// Brush for a junction fill at the node: its own shading under Streetscape, otherwise the
        /// from-node or to-node shading colour of the current route.
        /// </summary>
        private Brush GetNodeBrush(MainDataStructure mainData, NodeData aNodeData, int RouteIndex, int NodeIndex)
        {
            if (mainData.Settings.PlanSettings.RouteShadingSettings.RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Streetscape)
            {
                // GetBrushFromName can give null, and the node's plain appearance colour then
                // fills instead. DrawingScale is passed so the named shading can size its pattern
                // for the current zoom.
                return mainData.ShadingCollection.GetBrushFromName(aNodeData.AppearanceShading, aNodeData.AppearanceColour, (double)DrawingScale) ?? new SolidBrush(aNodeData.AppearanceColour);
            }
            else
            {
                if (aNodeData.ID == mainData.Routes[RouteIndex].fromNodeID)
                {
                    return new SolidBrush(mainData.Routes[RouteIndex].statShadingColorFromNode);
                }
                else
                {
                    return new SolidBrush(mainData.Routes[RouteIndex].statShadingColorToNode);
                }
            }
        }

        /// <summary>
        /// Picks the fill for one route section. An index out of range, or a null route, returns
        /// the shared system White brush.
        /// </summary>
        private Brush GetRouteSectionBrush(MainDataStructure mainData, int iRouteIndex, int iRouteSectionIndex)
        {
            if (iRouteIndex < 0 || iRouteIndex >= mainData.Routes.Count)
            {
                return System.Drawing.Brushes.White;
            }

            RouteData aRouteData = mainData.Routes[iRouteIndex];
            if (aRouteData == null)
            {
                return System.Drawing.Brushes.White;
            }
            if (iRouteSectionIndex < 0 || iRouteSectionIndex > aRouteData.Count - 1)
            {
                return System.Drawing.Brushes.White;
            }

            RouteSectionData aRouteSectionData = aRouteData[iRouteSectionIndex];

            if (mainData.Settings.PlanSettings.RouteShadingSettings.RouteShadingType == RouteShadingSettingsData.RouteShadingTypes.Streetscape)
            {
                return mainData.ShadingCollection.GetBrushFromName(aRouteSectionData.AppearanceShading, aRouteSectionData.AppearanceColor, (double)DrawingScale) ?? new SolidBrush(aRouteSectionData.AppearanceColor);
            }
            else
            {
                // Without Streetscape, every section of a route gets the same stored route colour.
                return new SolidBrush(aRouteData.statShadingColor);
            }
        }

        /// <summary>
        /// Chooses which grid spacings to draw from the world span of the view, then draws each of
        /// them. Below 50 m the 1 m grid is added, below 400 m the 10 m grid, above 300 m the 1000
        /// m grid, and the 100 m grid is dropped above 10000 m. A 350 m span therefore draws 10,
        /// 100 and 1000 m lines.
        /// </summary>
        private void DrawGrid(Graphics g, Rectangle DrawingRectangle, float CurrentHeight, bool isImperial, SettingsData Settings)
        {
            bool DrawGrid1sFlag = false;
            bool DrawGrid10sFlag = false;
            bool DrawGrid100sFlag = false;
            bool DrawGrid1000sFlag = false;

            DrawGrid100sFlag = true;
            if ((CurrentHeight) < (50))
            {
                DrawGrid1sFlag = true;
            }

            if ((CurrentHeight) < (400))
            {
                DrawGrid10sFlag = true;
            }

            if ((CurrentHeight) > (300))
            {
                DrawGrid1000sFlag = true;
            }

            if ((CurrentHeight) > (10000))
            {
                DrawGrid100sFlag = false;
            }

            if (DrawGrid1sFlag)
            {
                if (isImperial)
                {
                    // Imperial mode keeps the same thresholds but swaps the spacings for yards and
                    // miles, given in metres as the comments show.
                    DrawGrid(g, DrawingRectangle, 0.9144f, GridColor1, Settings); // 0.9144=1 yard
                }
                else
                {
                    DrawGrid(g, DrawingRectangle, 1, GridColor1, Settings);
                }
            }
            if (DrawGrid10sFlag)
            {
                if (isImperial)
                {
                    DrawGrid(g, DrawingRectangle, 9.144f, GridColor10, Settings); // 9.144=10 yards
                }
                else
                {
                    DrawGrid(g, DrawingRectangle, 10, GridColor10, Settings);
                }
            }

            if (DrawGrid100sFlag)
            {
                if (isImperial)
                {
                    DrawGrid(g, DrawingRectangle, 402.336f, GridColor100, Settings); // 402.336=1/4 mile
                }
                else
                {
                    DrawGrid(g, DrawingRectangle, 100, GridColor100, Settings);
                }
            }
            if (DrawGrid1000sFlag)
            {
                if (isImperial)
                {
                    DrawGrid(g, DrawingRectangle, 1609.344f, GridColor1000, Settings); // 1609.344=1 mile
                }
                else
                {
                    DrawGrid(g, DrawingRectangle, 1000, GridColor1000, Settings);
                }
            }
        }

        /// <summary>
        /// Draws one grid spacing as vertical and horizontal lines in pixels. It uses its own
        /// mapping, (world - PointMiddleWorld) × DrawingScale plus the rectangle centre, rather
        /// than the transform matrix.
        /// </summary>
        private void DrawGrid(Graphics g, Rectangle DrawingRectangle, float GridSpacing, Color aColor, SettingsData Settings)
        {

            GraphicsPath gp = new GraphicsPath();

            byte intTypeLine = 1;
            int intGridBorderMargin = 50;
            PointF[] intVertices;
            byte[] intTypes;

            // Lines per side: enough to reach past half the larger dimension, plus 2, capped at
            // 50. For an 800 × 600 view at scale 4 and 10 m spacing, 400/40 = 10, so 12 lines per
            // side. The cap limits the grid to 100 spacings around the centre.
            int intNumUnseen = (int)Math.Ceiling(2 + Math.Max(DrawingRectangle.Width, DrawingRectangle.Height) * 0.5 / (DrawingScale * GridSpacing));
            intNumUnseen = Math.Min(intNumUnseen, intGridBorderMargin);
            int intLeft, intRight, intTop, intBottom;
            // Lines are anchored to the multiple of the spacing nearest the centre, so they stay
            // fixed in the world while panning. With a centre X of 23 m and 10 m spacing the
            // anchor is 20 m, so intLeft = (20 - 120 - 23) × 4 + 400 = -92.
            intLeft = (int)(((float)Math.Round(PointMiddleWorld.X / GridSpacing) * GridSpacing + GridSpacing * (0 - intNumUnseen) - PointMiddleWorld.X) * DrawingScale) + (int)(DrawingRectangle.Left + (0.5 * DrawingRectangle.Width));
            intRight = (int)(((float)Math.Round(PointMiddleWorld.X / GridSpacing) * GridSpacing + GridSpacing * (intNumUnseen - 0) - PointMiddleWorld.X) * DrawingScale) + (int)(DrawingRectangle.Left + 0.5 * DrawingRectangle.Width);
            intTop = (int)(((float)Math.Round(PointMiddleWorld.Y / GridSpacing) * GridSpacing + GridSpacing * (0 - intNumUnseen) - PointMiddleWorld.Y) * DrawingScale) + (int)(DrawingRectangle.Top + 0.5 * DrawingRectangle.Height);
            intBottom = (int)(((float)Math.Round(PointMiddleWorld.Y / GridSpacing) * GridSpacing + GridSpacing * (intNumUnseen - 0) - PointMiddleWorld.Y) * DrawingScale) + (int)(DrawingRectangle.Top + 0.5 * DrawingRectangle.Height);

            intVertices = new PointF[2];
            intTypes = new byte[2];
            intTypes[0] = intTypeLine;
            intTypes[1] = intTypeLine;

            GraphicsPath intGridLines;

            // Runs from -n to n - 1 spacings around the anchor. Continuing the example, i = 12
            // puts the 20 m line at (20 - 23) × 4 + 400 = 388 px.
            for (int iGridLines = 0; iGridLines <= 2 * intNumUnseen - 1; iGridLines++)
            {
                //Vertical lines
                int intPosition = (int)(((float)Math.Round(PointMiddleWorld.X / GridSpacing) * GridSpacing + GridSpacing * (iGridLines - intNumUnseen) - PointMiddleWorld.X) * DrawingScale) + (int)(DrawingRectangle.Left + 0.5 * DrawingRectangle.Width);
                // Each vertical line is cut to the rectangle and to the grid's own extent,
                // whichever is shorter; the horizontal lines are cut the same way.
                intVertices[0] = new PointF((float)intPosition, (float)Math.Max(DrawingRectangle.Top, intTop));
                intVertices[1] = new PointF((float)intPosition, (float)Math.Min(DrawingRectangle.Bottom, intBottom));
                intGridLines = new GraphicsPath(intVertices, intTypes);
                gp.AddPath(intGridLines, false);

                //Horizontal lines
                intPosition = (int)(((float)Math.Round(PointMiddleWorld.Y / GridSpacing) * GridSpacing + GridSpacing * (iGridLines - intNumUnseen) - PointMiddleWorld.Y) * DrawingScale) + (int)(DrawingRectangle.Top + (0.5 * DrawingRectangle.Height));
                intVertices[0] = new PointF((float)Math.Max(intLeft, DrawingRectangle.Left), (float)intPosition);
                intVertices[1] = new PointF((float)Math.Min(intRight, DrawingRectangle.Right), (float)intPosition);
                intGridLines = new GraphicsPath(intVertices, intTypes);
                gp.AddPath(intGridLines, false);
            }

            System.Drawing.Pen intGridPen = new Pen(aColor);
            g.DrawPath(intGridPen, gp);

            intGridPen.Dispose();
        }

        /// <summary>
        /// Draws a CityItem object on the given Graphics.
        /// </summary>
        private void DrawCityItem(Graphics g, MainDataStructure mainData, CityItemData CityItem, Matrix TransformMatrix, Pen aPen)
        {
            //Setting color
            Color CityItemColor = GetCityItemColor(mainData, CityItem, mainData.CityItems.GetIndexFromID(CityItem.ID));
            // Ordinary city items get a transparent background colour; perimeter models pass the
            // block colour instead.
            DrawCityItem(g, mainData, CityItem, TransformMatrix, aPen, CityItemColor, Color.Transparent, CityItem.Position, CityItem.Orientation, CityItem.MeshID, CityItem.isMeshEmbedded);

        }

        /// <summary>
        /// Draws a CityItem object on the given Graphics.
        /// </summary>
        private void DrawCityItem(Graphics g, MainDataStructure mainData, CityItemData CityItem, Matrix TransformMatrix, Pen aPen, Color CityItemColor, Color BackgroundColor, SharpDX.Vector3 Position, float Orientation, Int64 MeshID, bool isMeshEmbedded)
        {
            GraphicsPath Object;
            SharpDX.Vector3 bcLeft, bcRight, rotVectX, rotVectY, intE, intD;
            PointF[] intVertices;
            byte[] intTypes;
            bool isPredefined = false;
            byte intTypeLine = (byte)PathPointType.Line;
            // Only a real city item can use a predefined shape. With a null item, as for perimeter
            // models, the mesh path runs. An item whose mesh cannot be found also falls back to
            // its predefined shape.
            if (CityItem != null)
            {
                isPredefined = CityItem.isPredefinedShape || CityItem.GetMesh(mainData) == null;
            }


            if (isPredefined)
            {
                // Cuboid, Shelter and SubwayEntrance items are drawn as a rectangle: Width across
                // and Length along, rotated by Orientation around Position.
                if (CityItem.AppearanceType == CityItemData.AppearanceTypes.Cuboid || CityItem.AppearanceType == CityItemData.AppearanceTypes.Shelter || CityItem.AppearanceType == CityItemData.AppearanceTypes.SubwayEntrance)
                {
                    // Half-size vectors before rotation: (Width/2, 0) and (0, Length/2). For a 2 ×
                    // 4 item these are (1, 0) and (0, 2), and the four corners are Position minus
                    // or plus each of them.
                    rotVectX = Utils.Vectors.RotateVectorXY(new global::SharpDX.Vector3(CityItem.Width * 0.5f, 0, 0), Orientation,true);
                    rotVectY = Utils.Vectors.RotateVectorXY(new global::SharpDX.Vector3(0, CityItem.Length * 0.5f, 0), Orientation,true);
                    bcLeft = Position + (rotVectY * -1 + rotVectX * -1);
                    bcRight = Position + (rotVectY * -1 + rotVectX * 1);
                    intE = Position + (rotVectY * 1 + rotVectX * 1);
                    intD = Position + (rotVectY * 1 + rotVectX * -1);

                    intVertices = new PointF[5];
                    intTypes = new byte[5];

                    intVertices[0] = new PointF(bcLeft.X, bcLeft.Y);
                    intVertices[1] = new PointF(bcRight.X, bcRight.Y);
                    intVertices[2] = new PointF(intE.X, intE.Y);
                    intVertices[3] = new PointF(intD.X, intD.Y);
                    intVertices[4] = new PointF(bcLeft.X, bcLeft.Y);

                    for (int i = 0; i <= 4; ++i)
                    {
                        intTypes[i] = intTypeLine;
                    }

                    Object = new GraphicsPath(intVertices, intTypes);
                    Object.Transform(TransformMatrix);

                    // Under LandUse, LandUseDefault or Fixed block shading, the item's own Color1
                    // is used. Other shading types use the colour from the item shading settings.
                    if (mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUse || mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUseDefault || mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Fixed)
                    {
                        g.FillPath(new SolidBrush(CityItem.Color1), Object);
                    }
                    else
                    {
                        g.FillPath(new SolidBrush(CityItemColor), Object);
                    }
                    g.DrawPath(aPen, Object);

                }
                // Cylinder items are drawn as an ellipse of 41 points from the precomputed tables,
                // with Width and Length as the diameters along world X and Y.
                if (CityItem.AppearanceType == CityItemData.AppearanceTypes.Cylinder)
                {

                    intVertices = new PointF[NCylinderAzimuths + 1];
                    intTypes = new byte[NCylinderAzimuths + 1];

                    for (int i = 0; i <= NCylinderAzimuths; ++i)
                    {
                        // For a 2 × 4 cylinder, table entry 10 (cos 0, sin 1) gives the point
                        // (Position.X, Position.Y + 2).
                        intVertices[i] = new PointF((Position.X + (AzimuthCosValues[i]) * CityItem.Width * 0.5f),
                                                  (Position.Y + (AzimuthSinValues[i]) * CityItem.Length * 0.5f));
                        intTypes[i] = intTypeLine;
                    }

                    Object = new GraphicsPath(intVertices, intTypes);
                    Object.Transform(TransformMatrix);

                    if (mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUse || mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUseDefault || mainData.Settings.PlanSettings.BlockShadingSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.Fixed)
                    {
                        g.FillPath(new SolidBrush(CityItem.Color1), Object);
                    }
                    else
                    {
                        g.FillPath(new SolidBrush(CityItemColor), Object);
                    }
                    g.DrawPath(aPen, Object);
                }
            }
            else
            {
                CityObjectMeshData intCityObjectMeshData;

                // The mesh is looked up by ID in the embedded store or the file store, according
                // to the flag. A missing mesh or projection bitmap draws nothing.
                if (isMeshEmbedded)
                {
                    intCityObjectMeshData = mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(MeshID);
                }
                else
                {
                    intCityObjectMeshData = mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(MeshID);
                }

                if (intCityObjectMeshData != null && intCityObjectMeshData.ProjectionBitmap != null)
                {
                    // Sets the colour and background on the shared mesh data before drawing, so
                    // every item that uses this mesh picks up the colour of the item drawn last.
                    intCityObjectMeshData.ProjectionBackgroundColor = Color.Transparent;
                    intCityObjectMeshData.ProjectionColor = CityItemColor;
                    // Builds a square of side 2 × MeshRadius around the mesh centre; only the
                    // corners passed as Points below are drawn. Each corner is then made relative
                    // to BasePoint.
                    bcLeft = new global::SharpDX.Vector3(intCityObjectMeshData.MeshCentrePoint.X - intCityObjectMeshData.MeshRadius, intCityObjectMeshData.MeshCentrePoint.Y - intCityObjectMeshData.MeshRadius, 0);
                    bcRight = new global::SharpDX.Vector3(intCityObjectMeshData.MeshCentrePoint.X + intCityObjectMeshData.MeshRadius, intCityObjectMeshData.MeshCentrePoint.Y - intCityObjectMeshData.MeshRadius, 0);
                    rotVectX = new global::SharpDX.Vector3(intCityObjectMeshData.MeshCentrePoint.X + intCityObjectMeshData.MeshRadius, intCityObjectMeshData.MeshCentrePoint.Y + intCityObjectMeshData.MeshRadius, 0);
                    rotVectY = new global::SharpDX.Vector3(intCityObjectMeshData.MeshCentrePoint.X - intCityObjectMeshData.MeshRadius, intCityObjectMeshData.MeshCentrePoint.Y + intCityObjectMeshData.MeshRadius, 0);
                    bcLeft = bcLeft - intCityObjectMeshData.BasePoint;
                    bcRight = bcRight - intCityObjectMeshData.BasePoint;
                    rotVectX = rotVectX - intCityObjectMeshData.BasePoint;
                    rotVectY = rotVectY - intCityObjectMeshData.BasePoint;
                    // A positive Scale divides the offsets. For example, centre (5, 5), radius 3,
                    // base (5, 0) and scale 2 turn the corner (2, 2) into (-3, 2) and then into
                    // (-1.5, 1).
                    if (intCityObjectMeshData.Scale > 0)
                    {
                        bcLeft.X = bcLeft.X / intCityObjectMeshData.Scale;
                        bcLeft.Y = bcLeft.Y / intCityObjectMeshData.Scale;
                        bcRight.X = bcRight.X / intCityObjectMeshData.Scale;
                        bcRight.Y = bcRight.Y / intCityObjectMeshData.Scale;
                        rotVectX.X = rotVectX.X / intCityObjectMeshData.Scale;
                        rotVectX.Y = rotVectX.Y / intCityObjectMeshData.Scale;
                        rotVectY.X = rotVectY.X / intCityObjectMeshData.Scale;
                        rotVectY.Y = rotVectY.Y / intCityObjectMeshData.Scale;
                    }

                    // Rotates the corners by the item's orientation and then moves them to its
                    // world position.
                    bcLeft = Utils.Vectors.RotateVectorXY(bcLeft, Orientation,true);
                    bcRight = Utils.Vectors.RotateVectorXY(bcRight, Orientation,true);
                    rotVectX = Utils.Vectors.RotateVectorXY(rotVectX, Orientation,true);
                    rotVectY = Utils.Vectors.RotateVectorXY(rotVectY, Orientation,true);

                    bcLeft = bcLeft + Position;
                    bcRight = bcRight + Position;
                    rotVectX = rotVectX + Position;
                    rotVectY = rotVectY + Position;

                    // Three corners fix the parallelogram of the image: its top-left, top-right
                    // and bottom-left go to the first, second and third point.
                    PointF[] Points = new PointF[3];
                    Points[0] = new PointF(bcLeft.X, bcLeft.Y);
                    Points[1] = new PointF(bcRight.X, bcRight.Y);
                    Points[2] = new PointF(rotVectY.X, rotVectY.Y);
                    g.Transform = TransformMatrix;
                    // Smoothing selects bicubic filtering, and nearest-neighbour otherwise. The
                    // caller's interpolation mode is restored after the draw.
                    var intOldInterpolationMode = g.InterpolationMode;
                    if (mainData.Settings.PlanSettings.DrawingUseSmoothing)
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    }
                    else
                    {
                        g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    }
                    g.DrawImage(intCityObjectMeshData.ProjectionBitmap, Points);
                    g.InterpolationMode = intOldInterpolationMode;
                    g.Transform = new Matrix(1, 0, 0, 1, 0, 0);
                }
            }
        }

        /// <summary>
        /// Draws a GeneralObject object on the given Graphics.
        /// </summary>
        private void DrawGeneralObject(Graphics g, MainDataStructure mainData, GeneralObjectData aGeneralObject, Matrix TransformMatrix, Pen aPen)
        {
            SharpDX.Vector3 bcLeft, bcRight, rotVectX, rotVectY;
            // Draws a general object as its mesh projection bitmap placed and rotated like a
            // city-item mesh. Objects whose mesh cannot be found are skipped.
            CityObjectMeshData intCityObjectMeshData = aGeneralObject.GetMesh(mainData);
            if (intCityObjectMeshData == null)
            {
                return;
            }

            // The bitmap is read before the colour is assigned below, so this call draws whatever
            // bitmap the mesh held at entry.
            Bitmap originalBitmap = intCityObjectMeshData.ProjectionBitmap;

            bool isDrawAgain = false;
            // If the stored projection colour differs from the wanted one, the object is drawn a
            // second time after the new colour is assigned.
            if (intCityObjectMeshData.ProjectionColor != GetGeneralObjectColor(mainData, aGeneralObject, mainData.GeneralObjects.GetIndexFromID(aGeneralObject.ID)))
            {
                isDrawAgain = true;
            }
            intCityObjectMeshData.ProjectionColor = GetGeneralObjectColor(mainData, aGeneralObject, mainData.GeneralObjects.GetIndexFromID(aGeneralObject.ID));

            if (originalBitmap != null)
            {
                bcLeft = new global::SharpDX.Vector3(intCityObjectMeshData.MeshCentrePoint.X - intCityObjectMeshData.MeshRadius, intCityObjectMeshData.MeshCentrePoint.Y - intCityObjectMeshData.MeshRadius, 0);
                bcRight = new global::SharpDX.Vector3(intCityObjectMeshData.MeshCentrePoint.X + intCityObjectMeshData.MeshRadius, intCityObjectMeshData.MeshCentrePoint.Y - intCityObjectMeshData.MeshRadius, 0);
                rotVectX = new global::SharpDX.Vector3(intCityObjectMeshData.MeshCentrePoint.X + intCityObjectMeshData.MeshRadius, intCityObjectMeshData.MeshCentrePoint.Y + intCityObjectMeshData.MeshRadius, 0);
                rotVectY = new global::SharpDX.Vector3(intCityObjectMeshData.MeshCentrePoint.X - intCityObjectMeshData.MeshRadius, intCityObjectMeshData.MeshCentrePoint.Y + intCityObjectMeshData.MeshRadius, 0);
                bcLeft = bcLeft - intCityObjectMeshData.BasePoint;
                bcRight = bcRight - intCityObjectMeshData.BasePoint;
                rotVectX = rotVectX - intCityObjectMeshData.BasePoint;
                rotVectY = rotVectY - intCityObjectMeshData.BasePoint;
                if (intCityObjectMeshData.Scale > 0)
                {
                    bcLeft.X = bcLeft.X / intCityObjectMeshData.Scale;
                    bcLeft.Y = bcLeft.Y / intCityObjectMeshData.Scale;
                    bcRight.X = bcRight.X / intCityObjectMeshData.Scale;
                    bcRight.Y = bcRight.Y / intCityObjectMeshData.Scale;
                    rotVectX.X = rotVectX.X / intCityObjectMeshData.Scale;
                    rotVectX.Y = rotVectX.Y / intCityObjectMeshData.Scale;
                    rotVectY.X = rotVectY.X / intCityObjectMeshData.Scale;
                    rotVectY.Y = rotVectY.Y / intCityObjectMeshData.Scale;
                }

                bcLeft = Utils.Vectors.RotateVectorXY(bcLeft, aGeneralObject.Orientation,true);
                bcRight = Utils.Vectors.RotateVectorXY(bcRight, aGeneralObject.Orientation,true);
                rotVectX = Utils.Vectors.RotateVectorXY(rotVectX, aGeneralObject.Orientation,true);
                rotVectY = Utils.Vectors.RotateVectorXY(rotVectY, aGeneralObject.Orientation,true);

                bcLeft = bcLeft + aGeneralObject.Position;
                bcRight = bcRight + aGeneralObject.Position;
                rotVectX = rotVectX + aGeneralObject.Position;
                rotVectY = rotVectY + aGeneralObject.Position;

                PointF[] Points = new PointF[3];
                Points[0] = new PointF(bcLeft.X, bcLeft.Y);
                Points[1] = new PointF(bcRight.X, bcRight.Y);
                Points[2] = new PointF(rotVectY.X, rotVectY.Y);
                g.Transform = TransformMatrix;
                g.DrawImage(originalBitmap, Points);
                g.Transform = new Matrix(1, 0, 0, 1, 0, 0);

                // The repeat call compares against the colour just assigned and then draws the
                // bitmap the mesh holds at that point.
                if (isDrawAgain)
                {
                    DrawGeneralObject(g, mainData, aGeneralObject, TransformMatrix, aPen);
                }
            }
        }

        /// <summary>
        /// Fills and outlines every polygon of the object's complex bounding polygon. Each ring is
        /// closed by repeating its first point and filled in Color1 with Transparency as the alpha.
        /// </summary>
        private void DrawGraphicsObject(Graphics g, MainDataStructure mainData, GraphicsObjectData aGraphicsObject, Matrix TransformMatrix, Pen aPen)
        {
            SharpDX.Vector3[] D3Points;
            PointF[] intVertices;
            byte[] intTypes;
            byte intTypeLine = (byte)PathPointType.Line;
            GraphicsPath intGraphicsPath;
            var intComplexBoundingPolygon = aGraphicsObject.GetComplexBoundingPolygon();

            for (int intCurrentPolygon = 0; intCurrentPolygon <= intComplexBoundingPolygon.Count - 1; intCurrentPolygon++)
            {
                D3Points = (SharpDX.Vector3[])intComplexBoundingPolygon[intCurrentPolygon];

                intVertices = new PointF[D3Points.Length + 1];
                intTypes = new byte[D3Points.Length + 1];

                for (int i = 0; i <= D3Points.Length - 1; ++i)
                {
                    intVertices[i] = new PointF(D3Points[i].X, D3Points[i].Y);
                    intTypes[i] = intTypeLine;
                }
                intVertices[D3Points.Length] = new PointF(D3Points[0].X, D3Points[0].Y);
                intTypes[D3Points.Length] = intTypeLine;
                intGraphicsPath = new GraphicsPath(intVertices, intTypes);
                intGraphicsPath.Transform(TransformMatrix);
                // Color.FromArgb(alpha, colour) requires an alpha from 0 to 255; 0 makes the fill
                // invisible while the outline stays.
                g.FillPath(new SolidBrush(Color.FromArgb(aGraphicsObject.Transparency, aGraphicsObject.Color1)), intGraphicsPath);

                g.DrawPath(aPen, intGraphicsPath);
            }
        }

        /// <summary>
        /// Draws a DXF base map from a path cached on the map. The cache is built once from the
        /// segments visible at that time, then transformed to pixels for drawing and back again.
        /// The shared pen takes the map's line colour and gets its own colour back at the end.
        /// </summary>
        private void DrawDXFBaseMap(Graphics g, MainDataStructure mainData, DXFBaseMapData aDXFBaseMap, Matrix TransformMatrix, Pen aPen)
        {
            Color aOldColor = aPen.Color;

            // Type 0 is PathPointType.Start, which opens a new figure, so unrelated segments are
            // not joined by stray lines.
            byte intTypeMove = 0;
            byte intTypeLine = (byte)PathPointType.Line;

            List<PointF> intVertices = new List<PointF>();
            List<byte> intTypes = new List<byte>();
            PointF intLastPointLine;
            intLastPointLine = new PointF();

            // The cache is built only when it is empty, so statIsVisible is read at that time; a
            // later visibility change shows only once gpDXFBaseMap is cleared.
            if (aDXFBaseMap.gpDXFBaseMap == null)
            {
                for (int i = 0; i < aDXFBaseMap.Count; i++)
                {
                    if (aDXFBaseMap[i].statIsVisible)
                    {
                        // A new figure starts whenever a segment does not begin where the last one
                        // ended. Segments A→B, B→C and D→E give A (start), B, C, D (start), E.
                        if (intVertices.Count == 0 || intLastPointLine.X != aDXFBaseMap[i].fromPosition.X || intLastPointLine.Y != aDXFBaseMap[i].fromPosition.Y)
                        {
                            intVertices.Add(new PointF(aDXFBaseMap[i].fromPosition.X, aDXFBaseMap[i].fromPosition.Y));
                            intTypes.Add(intTypeMove);
                        }

                        intLastPointLine = new PointF(aDXFBaseMap[i].toPosition.X, aDXFBaseMap[i].toPosition.Y);
                        intVertices.Add(intLastPointLine);
                        intTypes.Add(intTypeLine);
                    }
                }

                if (intVertices.Count > 0)
                {
                    GraphicsPath intGraphicsPath = new GraphicsPath(intVertices.ToArray(), intTypes.ToArray());
                    aDXFBaseMap.gpDXFBaseMap = intGraphicsPath;
                }
            }

            if (aDXFBaseMap.gpDXFBaseMap != null)
            {
                aPen.Color = aDXFBaseMap.LineColor;
                // The cached path is transformed in place for drawing, which is why it must be
                // transformed back afterwards.
                aDXFBaseMap.gpDXFBaseMap.Transform(TransformMatrix);
                g.DrawPath(aPen, aDXFBaseMap.gpDXFBaseMap);
                var intDrawingMatrix = TransformMatrix.Clone();
                // The inverse of a clone returns the path to world coordinates, so the next frame
                // can apply its own transform to it.
                intDrawingMatrix.Invert();
                aDXFBaseMap.gpDXFBaseMap.Transform(intDrawingMatrix);

            }


            aPen.Color = aOldColor;
        }



        /// <summary>
        /// Draws a stand-alone tree with its own position, sizes and colours.
        /// </summary>
        private static void DrawTree(Graphics g, SettingsData Settings, Matrix TransformMatrix, Pen aPen, TreeData aTree)
        {
            DrawTree(g, Settings, TransformMatrix, aPen, aTree.Position, aTree.TrunkWidth, aTree.Width, aTree.TrunkColor, aTree.Color);
        }

        /// <summary>
        /// Draws one tree as a canopy outline over a trunk outline, both copied from the shared
        /// unit paths. Each is filled in its colour only when tree shading is on, and always
        /// outlined with the given pen.
        /// </summary>
        private static void DrawTree(Graphics g, SettingsData Settings, Matrix TransformMatrix, Pen aPen, SharpDX.Vector3 Position, float TrunkWidth, float CanopyWidth, Color ColorTrunk, Color ColorCanopy)
        {
            GraphicsPath intGraphicsPath;
            intGraphicsPath = new GraphicsPath();
            intGraphicsPath.AddPath(gpCanopy, false);
            // The unit paths span -1..1, so scaling by half the width gives the full width: a 6 m
            // canopy spans ±3 m around the position. The world-to-pixel transform follows as a
            // second step.
            Matrix intMatrix = new Matrix((CanopyWidth * 0.5f), 0, 0, (CanopyWidth * 0.5f), Position.X, Position.Y);
            intGraphicsPath.Transform(intMatrix);
            intGraphicsPath.Transform(TransformMatrix);
            if (Settings.PlanSettings.DrawingTreeShading)
            {
                g.FillPath(new SolidBrush(ColorCanopy), intGraphicsPath);
            }
            g.DrawPath(aPen, intGraphicsPath);
            intGraphicsPath.Dispose();

            intGraphicsPath = new GraphicsPath();
            intMatrix = new Matrix((TrunkWidth * 0.5f), 0, 0, (TrunkWidth * 0.5f), Position.X, Position.Y);
            intGraphicsPath.AddPath(gpTrunk, false);
            intGraphicsPath.Transform(intMatrix);
            intGraphicsPath.Transform(TransformMatrix);
            
            if (Settings.PlanSettings.DrawingTreeShading)
            {
                g.FillPath(new SolidBrush(ColorTrunk), intGraphicsPath);
            }
            g.DrawPath(aPen, intGraphicsPath);
            intGraphicsPath.Dispose();
        }

        /// <summary>
        /// Builds the world-to-pixel matrix. Calls on System.Drawing.Matrix prepend by default, so
        /// a point goes through them in reverse order: rotation by 90 - NorthAzimuth, then
        /// +ZeroPoint, then -PointMiddleWorld, then DrawingScale, then the shift to the view
        /// centre. Every layer and DrawImage placement uses this matrix.
        /// </summary>
        public Matrix GetTransformMatrix(Size DrawingSize, SettingsData Settings)
        {
            Matrix intDrawingMatrix = new Matrix();
            // The centre shift is applied last to points, so the origin of the scaled system lands
            // at the middle of the view.
            intDrawingMatrix.Translate((DrawingSize.Width / 2f), (DrawingSize.Height / 2f));
            intDrawingMatrix.Scale(this.DrawingScale, this.DrawingScale);
            intDrawingMatrix.Translate(-this.PointMiddleWorld.X, -this.PointMiddleWorld.Y);
            intDrawingMatrix.Translate(Settings.CoordinateSettings.ZeroPoint.X, Settings.CoordinateSettings.ZeroPoint.Y);
            intDrawingMatrix.Rotate(90 - Settings.CoordinateSettings.NorthAzimuth);
            // Negates the four rotation and scale elements but keeps the offset. With NorthAzimuth
            // 90, scale 2, an 800 × 600 view and zero offsets, world (10, 5) maps to (400 - 20,
            // 300 - 10) = (380, 290) instead of (420, 310), so both axes are flipped about the
            // centre.
            intDrawingMatrix = new Matrix(-(float)intDrawingMatrix.Elements.GetValue(0), -(float)intDrawingMatrix.Elements.GetValue(1), -(float)intDrawingMatrix.Elements.GetValue(2), -(float)intDrawingMatrix.Elements.GetValue(3), (float)intDrawingMatrix.Elements.GetValue(4), (float)intDrawingMatrix.Elements.GetValue(5));

            return intDrawingMatrix;
        }

        #endregion

    }
}
