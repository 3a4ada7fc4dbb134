/*
 * Lays out and paints a street diagram, stacking a title, a cross-section, a ruler, a top-down
 * view and a scale bar inside margins. All of these share one horizontal Scale in pixels per route
 * unit, recomputed on each layout. Other entry points feed the core Draw(route, g, size) in
 * different ways: directly, through temporarily swapped margins, through an offscreen bitmap, or
 * at printer page size. Print paths convert PageSettings sizes, given in hundredths of an inch, to
 * metres by multiplying by 0.000254. They then either preview the page layout on screen or render
 * the page and a statistics table.
 */
using System;
using System.Drawing;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures;

namespace TorraVia.Diagrams.StreetscapePro
{
    public class StreetDiagram
    {
        Font FontMedium;
        /// <summary>
        /// Below 40 px in either dimension, the core Draw only clears the background, and the
        /// rectangle overload draws nothing.
        /// </summary>
        const int MIN_WIDTH = 40;
        const int MIN_HEIGHT = 40;

        private CrossSectionView CrossSection;
        private TitleView Title;
        private RulerView Ruler;
        private ScaleView aScale;
        private TopDownView TopDown;
        private DataView aDataView;

        public bool ShowTitle = true;
        public bool ShowCrossSection = true;
        public bool ShowRuler = true;
        public bool ShowTopDown = true;
        public bool ShowScale = true;

        public bool ShowPedestrians = true;
        public bool ShowVehicles = true;
        public bool ShowTrees = true;
        public bool ShowTreesShaded = false;
        public bool ShowCompass = true;

        public Color BackgroundColor = Color.White;

        /// <summary>
        /// Pixels per route unit, overwritten by each layout before any view uses it.
        /// </summary>
        private double Scale = 10;

        public int MarginTop = 2;
        public int MarginBottom = 15;
        public int MarginLeft = 10;
        public int MarginRight = 10;

        public string UnitSymbol = "m"; //default if not set
        /// <summary>
        /// Route values are multiplied by this before the ruler and scale bar show them with
        /// UnitSymbol.
        /// </summary>
        public double ConversionFactor = 1; //default if not set

        /// <summary>
        /// The setter gives the same collection to both the top-down and the cross-section views;
        /// the getter reads the top-down view's.
        /// </summary>
        public ShadingTypeCollection Shadings
        {
            get
            {
                return TopDown.Shadings;
            }
            set
            {
                TopDown.Shadings = value;
                CrossSection.Shadings = value;
            }
        }

        public StreetDiagram()
        {
            FontMedium = new Font("Microsoft Sans Serif", 8.25f);
            CrossSection = new CrossSectionView();
            Title = new TitleView();
            Ruler = new RulerView();
            TopDown = new TopDownView();
            aScale = new ScaleView();
            aDataView = new DataView();
        }
        

        Bitmap OffscreenBitmap = null;
        /// <summary>
        /// Renders into a cached bitmap, then copies it in one call so the control does not show a
        /// half-drawn frame. The bitmap is replaced whenever the size changes, and its width and
        /// height are kept at least 1 because a Bitmap cannot be zero wide or high.
        /// </summary>
        public void DrawOffScreen(RouteData aRoute, Graphics g, Size DrawingSize)
        {
            if (OffscreenBitmap == null)
            {
                OffscreenBitmap = new Bitmap(Math.Max(DrawingSize.Width, 1), Math.Max(DrawingSize.Height, 1));
            }
            if (OffscreenBitmap.Width != Math.Max(DrawingSize.Width, 1) || OffscreenBitmap.Height != Math.Max(DrawingSize.Height, 1))
            {
                OffscreenBitmap.Dispose();
                OffscreenBitmap = new Bitmap(Math.Max(DrawingSize.Width, 1), Math.Max(DrawingSize.Height, 1));
            }

            // A fresh Graphics for the cached bitmap is made on each call and disposed after the
            // copy to the target.
            Graphics BitGraphics = Graphics.FromImage(OffscreenBitmap);

            Draw(aRoute, BitGraphics, DrawingSize);

            //Draw the image into the client graphics environment
            g.DrawImageUnscaled(OffscreenBitmap, 0, 0);

            BitGraphics.Dispose();
        }
    
        public void Draw(RouteData aRoute, Graphics g, Point Position, Size PicSize)
        {
            // Builds a drawing size reaching the rectangle's bottom-right corner, so the margins
            // become Position on the left and top and zero on the right and bottom. Example:
            // Position (100,50) and size 800x600 give a 900x650 drawing with MarginTop 50,
            // MarginLeft 100, MarginBottom 0 and MarginRight 0.
            Draw(aRoute, g, new Size(Position.X + PicSize.Width, Position.Y + PicSize.Height), new Rectangle(Position.X, Position.Y, PicSize.Width, PicSize.Height));
        }

        public void Draw(RouteData aRoute, Graphics g, Size DrawingSize, Rectangle MarginBounds)
        {
            if (MarginBounds.Width < MIN_WIDTH || MarginBounds.Height < MIN_HEIGHT)
            {
                return;
            }
            // The public margins are replaced for the duration of one Draw and then put back, so
            // the caller's values are unchanged afterwards.
            int MarginTopOld = MarginTop;
            int MarginBottomOld = MarginBottom;
            int MarginLeftOld = MarginLeft;
            int MarginRightOld = MarginRight;
            this.MarginTop = MarginBounds.Top;
            this.MarginBottom = DrawingSize.Height - MarginBounds.Bottom;
            this.MarginLeft = MarginBounds.Left;
            this.MarginRight = DrawingSize.Width - MarginBounds.Right;
            Draw(aRoute, g, DrawingSize);
            MarginTop = MarginTopOld;
            MarginBottom = MarginBottomOld;
            MarginLeft = MarginLeftOld;
            MarginRight = MarginRightOld;
        }
        public void Draw(RouteData aRoute, Graphics g, Size DrawingSize)
        {
            int TitleHeight;
            int scaleHeight;
            int RulerHeight;
            int CrossSectionHeight;
            int TopDownHeightStationary;
            int Width;
            int x;
            int y;
            int Height;

            if (DrawingSize.Width < MIN_WIDTH || DrawingSize.Height < MIN_HEIGHT || aRoute == null)
            {
                // Covers a null route or a tiny area. The background is filled only when both
                // sides are positive, because FillRectangle with a zero or negative size draws
                // nothing useful.
                if (DrawingSize.Width > 0 && DrawingSize.Height > 0)
                {
                    g.FillRectangle(new SolidBrush(BackgroundColor), 0, 0, DrawingSize.Width, DrawingSize.Height);
                }
                return;
            }
            //if the diagram doesn't have any width to activate, draw validation message to prevent stream artifacts
            if (aRoute.TotalWidth() <= 0)
            {
                g.FillRectangle(new SolidBrush(BackgroundColor), 0, 0, DrawingSize.Width, DrawingSize.Height);

                    string message = "No Streetscape Elements. Route will appear as a line.";
                    int messageLength = (int)(Math.Ceiling(g.MeasureString(message, FontMedium).Width));
                    // The message needs 10 px to spare; in a narrower area only the blank
                    // background remains.
                    if ((messageLength + 10) > DrawingSize.Width)
                    {
                        return;
                    }
                    else
                    {
                        g.DrawString(message, FontMedium, new SolidBrush(Color.Black), (DrawingSize.Width - messageLength) / 2, DrawingSize.Height / 2);
                    }

                return;
            }

            // Example: a 820 px width with 10 px side margins leaves 800 px, so a route 20 units
            // wide gets Scale 40.
            Scale = (DrawingSize.Width - MarginRight - MarginLeft) / aRoute.TotalWidth();

            TitleHeight = 0;
            if (ShowTitle)
            {
                TitleHeight = 40;
            }

            scaleHeight = 0;
            if (ShowScale)
            {
                scaleHeight = 20;
            }

            RulerHeight = 0;
            if (ShowRuler)
            {
                RulerHeight = 60;
            }

            // The height left after the margins and the fixed title (40), scale (20) and ruler
            // (60) bands goes one third to the cross-section and two thirds to the top-down view
            // when both are shown; otherwise all of it goes to the one shown. Example: 500 px high
            // with margins 2 and 15 leaves 363, giving 121 and 242.
            CrossSectionHeight = 0;
            TopDownHeightStationary = 0;
            if (this.ShowCrossSection)
            {
                if (this.ShowTopDown)
                {
                    CrossSectionHeight = (int)((DrawingSize.Height - MarginTop - MarginBottom - scaleHeight - RulerHeight - TitleHeight) / 3.0);
                    TopDownHeightStationary = (int)(2 * (DrawingSize.Height - MarginTop - MarginBottom - scaleHeight - RulerHeight - TitleHeight) / 3.0);
                }
                else
                {
                    CrossSectionHeight = DrawingSize.Height - MarginTop - MarginBottom - scaleHeight - RulerHeight - TitleHeight;
                }
            }
            else
            {
                if (this.ShowTopDown)
                {
                    TopDownHeightStationary = DrawingSize.Height - MarginTop - MarginBottom - scaleHeight - RulerHeight - TitleHeight;
                }
            }

            // Every view shares this left edge and width, so the ruler, cross-section and top-down
            // view line up at the same Scale.
            x = MarginLeft;
            Width = DrawingSize.Width - MarginRight - MarginLeft;

            y = MarginTop;
            Height = 0;

            //Title
            y = y + TitleHeight;

            //Cross Section
            if (this.ShowCrossSection)
            {
                y = y + CrossSectionHeight;
            }

            //Ruler
            if (this.ShowRuler)
            {
                y = y + RulerHeight;
            }

            //Top Down View
            if (this.ShowTopDown)
            {
                if (this.ShowCrossSection || this.ShowRuler)
                {
                    // A 10 px gap is added above the top-down view only when something is above it
                    // and the usable height exceeds 250 px.
                    if (DrawingSize.Height-MarginTop-MarginBottom > 250)
                    {
                        y = y + 10;
                    }
                }

                Height = TopDownHeightStationary;
                // The top-down band is cleared with one extra pixel above and below and drawn
                // before the other background fills. Those fills then cover everything except this
                // band, so they do not erase it.
                g.FillRectangle(new SolidBrush(BackgroundColor), 0, y - 1, DrawingSize.Width, Height + 2);
                this.TopDown.Draw(aRoute, g, new Rectangle(x, y, Width, Height), Scale, this.ShowTrees, ShowTreesShaded);

                y = y + Height;
            }

            // Clears from the top down to the start of the top-down band (y - Height), then
            // everything below it. With no top-down view, Height is 0 and the first fill reaches
            // y.
            g.FillRectangle(new SolidBrush(BackgroundColor), 0, 0, DrawingSize.Width, y- Height);
            g.FillRectangle(new SolidBrush(BackgroundColor), 0, y, DrawingSize.Width, DrawingSize.Height);

            if (this.ShowScale)
            {
                // The scale bar goes 5 px under the top-down view, or under the ruler when there
                // is no top-down view.
                y = y + 5;
                Height = scaleHeight;
                this.aScale.Draw(g, new Rectangle(x, y, Width, Height), Scale, ConversionFactor, UnitSymbol);
                y = y + Height;
            }

            // The second pass walks down from the top margin again and draws the title,
            // cross-section and ruler over the area just cleared.
            y = MarginTop;

            //Title
            if (this.ShowTitle)
            {
                this.Title.Draw(aRoute, g, new Rectangle(x, y, Width, TitleHeight));
            }

            y = MarginTop + TitleHeight;

            //Cross Section
            if (this.ShowCrossSection)
            {
                Height = CrossSectionHeight;
                this.CrossSection.Draw(aRoute, g, new Rectangle(x, y, Width, Height), Scale, this.ShowPedestrians, this.ShowVehicles, this.ShowTrees, ShowTreesShaded);
                y = y + Height;
            }

            //Ruler
            if (this.ShowRuler)
            {
                Height = RulerHeight;
                this.Ruler.Draw(g, new Rectangle(x, y, Width, Height), aRoute, Scale, ConversionFactor);
                y = y + Height;
            }
        }

        /// <summary>
        /// Shows the page outline, the printable area (dashed) and the diagram placement, pink with
        /// a cross when it is too wide at DrawScale and green when it fits. ShowScale is
        /// switched off during this and restored afterwards.
        /// </summary>
        public void DrawPrintPreview(RouteData aRoute, Graphics g, Size DrawingSize, System.Drawing.Printing.PageSettings pgSettings, bool FitToPage, double DrawScale)
        {
            if (!pgSettings.PrinterSettings.IsValid)
            {
                // An invalid printer gives a blank white preview.
                g.FillRectangle(Brushes.White, g.VisibleClipBounds);
                return;
            }

            // Keeps 10 px of screen padding around the page outline.
            int PageMarginX = 10;
            int PageMarginY = 10;

            //Page dimensions
            double PageHeightMetres = 0.000254 * pgSettings.PaperSize.Height;
            double PageWidthMetres = 0.000254 * pgSettings.PaperSize.Width;
            // In landscape the width takes the paper height and the height takes the paper width;
            // 0.0254 / 100 equals 0.000254.
            if (pgSettings.Landscape)
            {
                PageWidthMetres = PageHeightMetres;
                PageHeightMetres = (0.0254 * pgSettings.PaperSize.Width) / 100;
            }

            //Page margins
            double PVMarginTop = 0.000254 * pgSettings.Margins.Top;
            double PVMarginBottom = 0.000254 * pgSettings.Margins.Bottom;
            double PVMarginLeft = 0.000254 * pgSettings.Margins.Left;
            double PVMarginRight = 0.000254 * pgSettings.Margins.Right;

            Pen aPen = Pens.Black;
            Pen aPen1 = new Pen(Brushes.Black, 1f);
            aPen1.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

            // Screen pixels per metre of paper: the smaller of the vertical and horizontal fits.
            // Example: a 400x300 area and a page 827 by 1169 hundredths of an inch (about 0.210 x
            // 0.297 m) give min(280/0.297, 380/0.210), about 943. The page is then about 198x280
            // px, with its top-left at (101, 10).
            double scale = Math.Min((((double)(DrawingSize.Height - PageMarginY * 2)) / PageHeightMetres), (((double)(DrawingSize.Width - PageMarginX * 2)) / PageWidthMetres));

            //Top left corner of page
            int pgTopLeftX = (int)((DrawingSize.Width - (PageWidthMetres * scale)) / 2);
            int pgTopLeftY = (int)((DrawingSize.Height - (PageHeightMetres * scale)) / 2);

            bool originalShowScale = ShowScale;
            // The scale bar is left out of the preview image; the flag is restored before the
            // outlines are drawn.
            ShowScale = false;

            if (FitToPage)
            {
                // Renders the whole page at printer bounds and shrinks it to the page's on-screen
                // size. Drawing errors are caught, and the bitmap is disposed either way.
                System.Drawing.Bitmap bmp = DrawPrint(aRoute, pgSettings, (int)(PageWidthMetres * scale), (int)(PageHeightMetres * scale));

                try
                {
                    g.FillRectangle(Brushes.White, g.VisibleClipBounds);
                    g.DrawImage(bmp, pgTopLeftX, pgTopLeftY);
                }
                catch { }
                bmp.Dispose();
            }
            else
            {
                g.FillRectangle(Brushes.White, g.VisibleClipBounds);
                // Paper width of the route at the given scale; a DrawScale below 1 is treated as
                // 1. Example: 30 route units at 100 give 0.3.
                double routeDiagramWidth = (aRoute.XBarRight(aRoute.Count - 1) + aRoute.rightSide.buildingOffset + aRoute.rightSide.statBuildingDepth) / Math.Max(DrawScale, 1);

                if (routeDiagramWidth > (PageWidthMetres - PVMarginLeft - PVMarginRight))
                {
                    // The pink band is centred on the page but clamped to it, starting at least 2
                    // px inside the left edge. A red cross spans the printable height to show the
                    // overflow.
                    int margin = (int)Math.Max((double)pgTopLeftX + 2, (double)pgTopLeftX + (PageWidthMetres - routeDiagramWidth) * scale / 2);
                    int max = (int)Math.Min((double)pgTopLeftX + PageWidthMetres * scale, (double)pgTopLeftX + (PageWidthMetres + routeDiagramWidth) * scale / 2);

                    g.FillRectangle(new SolidBrush(System.Drawing.Color.Pink), margin, pgTopLeftY + (int)(PVMarginTop * scale), max - margin, (int)((PageHeightMetres - PVMarginTop - PVMarginBottom) * scale));

                    Pen aPen2 = new Pen(new SolidBrush(System.Drawing.Color.Red), 2.0f);
                    g.DrawLine(aPen2, margin, pgTopLeftY + (int)(PVMarginTop * scale), max, pgTopLeftY + (int)((PageHeightMetres - PVMarginBottom) * scale));
                    g.DrawLine(aPen2, max, pgTopLeftY + (int)(PVMarginTop * scale), margin, pgTopLeftY + (int)((PageHeightMetres - PVMarginBottom) * scale));
                    aPen2.Dispose();
                }
                else
                {
                    // A diagram that fits is shown as a green band centred between the left and
                    // right margins.
                    int middle = (int)(pgTopLeftX + ((PageWidthMetres + PVMarginLeft - PVMarginRight) * 0.5 * scale));
                    g.FillRectangle(new SolidBrush(System.Drawing.Color.LightGreen), middle - (int)(routeDiagramWidth * scale / 2), pgTopLeftY + (int)(PVMarginTop * scale), (int)(routeDiagramWidth * scale), (int)((PageHeightMetres - PVMarginTop - PVMarginBottom) * scale));
                }
            }

            try
            {
                ShowScale = originalShowScale;
                // The dashed rectangle marks the printable area inside the margins, and the solid
                // one marks the page edge.
                g.DrawRectangle(aPen1, pgTopLeftX + (int)(PVMarginLeft * scale), pgTopLeftY + (int)(PVMarginTop * scale), (int)((PageWidthMetres - PVMarginLeft - PVMarginRight) * scale), (int)((PageHeightMetres - PVMarginTop - PVMarginBottom) * scale));
                g.DrawRectangle(aPen, pgTopLeftX, pgTopLeftY, (int)(PageWidthMetres * scale), (int)(PageHeightMetres * scale));
                aPen1.Dispose();
            }
            catch { }
        }

        public System.Drawing.Bitmap DrawPrint(RouteData aRouteData, System.Drawing.Printing.PageSettings pgSettings, int ImageWidth, int ImageHeight)
        {
            Rectangle sz = pgSettings.Bounds; //total page size
            // Renders at the page-bounds size first, then resamples. The caller owns the returned
            // bitmap and must dispose it.
            System.Drawing.Bitmap CachedBmp = new System.Drawing.Bitmap(sz.Width, sz.Height);

            Graphics gfx = Graphics.FromImage(CachedBmp);
            gfx.FillRectangle(System.Drawing.Brushes.White, 0, 0, sz.Width, sz.Height);
            DrawPrint(aRouteData, gfx, pgSettings);
            gfx.Dispose();

            System.Drawing.Bitmap ResizedImage = new System.Drawing.Bitmap(ImageWidth, ImageHeight);

            gfx = Graphics.FromImage(ResizedImage);
            gfx.FillRectangle(System.Drawing.Brushes.White, 0, 0, ImageWidth, ImageHeight);
            gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The source rectangle starts half a pixel in and is one pixel smaller, so the bicubic
            // filter samples only inside the image.
            gfx.DrawImage(CachedBmp, new RectangleF(0, 0, ImageWidth, ImageHeight), new RectangleF(0.5f, 0.5f, CachedBmp.Width - 1, CachedBmp.Height - 1), GraphicsUnit.Pixel);
            gfx.Dispose();
            CachedBmp.Dispose();

            return ResizedImage;
        }

        public void DrawPrint(RouteData aRouteData, Graphics g, System.Drawing.Printing.PageSettings pgSettings)
        {
            Rectangle sz = pgSettings.Bounds; //total page size

            //Page dimensions (for scaling etc)
            double PageHeightMetres = 0.000254 * pgSettings.PaperSize.Height;
            double PageWidthMetres = 0.000254 * pgSettings.PaperSize.Width;
            if (pgSettings.Landscape)
            {
                PageWidthMetres = PageHeightMetres;
                PageHeightMetres = (0.0254 * pgSettings.PaperSize.Width) / 100;
            }

            //Page margins
            double PVMarginTop = 0.000254 * pgSettings.Margins.Top;
            double PVMarginBottom = 0.000254 * pgSettings.Margins.Bottom;
            double PVMarginLeft = 0.000254 * pgSettings.Margins.Left;
            double PVMarginRight = 0.000254 * pgSettings.Margins.Right;


            //Physical print is scaled at pixelsPerMetre, so "TotalWidth" needs to be scaled by this:
            double pixelsPerMetre = sz.Width / PageWidthMetres;
            double RouteDiagramWidth = PageWidthMetres - PVMarginLeft - PVMarginRight;

            // Without fit-to-page, the diagram's paper width is the route width divided by
            // PrintScale, with a PrintScale below 1 treated as 1.
            if (!aRouteData.PrintFitToPage)
            {
                RouteDiagramWidth = ((double)aRouteData.TotalWidth()) / Math.Max(aRouteData.PrintScale, 1);
            }

            string sText = "";

            ///draw the scale label for the drawing
            if (RouteDiagramWidth > 0)
            {
                // The ratio is truncated. Example: a 30 unit route in a 0.19 m printable width
                // gives "Scale 1:157"; at PrintScale 200 the width is 0.15 and the label is "Scale
                // 1:200".
                int insideScale = (int)(aRouteData.TotalWidth() / RouteDiagramWidth);
                sText = "Scale 1:" + insideScale.ToString();
                if (pgSettings.PaperSize.PaperName != null)
                {
                    sText = sText + " @ " + pgSettings.PaperSize.PaperName + " (original print size)";
                }
            }

            /// calc bounds of the diagram
            int DrawingHeight = 0, DrawingWidth = 0;
            // The height is always the printable height. Only the width depends on fit-to-page.
            if (!aRouteData.PrintFitToPage)
            {
                DrawingWidth = (int)(RouteDiagramWidth * pixelsPerMetre);
                DrawingHeight = (int)((PageHeightMetres - PVMarginTop - PVMarginBottom) * pixelsPerMetre);
            }
            else
            {
                DrawingWidth = (int)((PageWidthMetres - PVMarginLeft - PVMarginRight) * pixelsPerMetre);
                DrawingHeight = (int)((PageHeightMetres - PVMarginTop - PVMarginBottom) * pixelsPerMetre);
            }

            /// calculate the text to add to the table for the supported area
            int DVHeight = 0;
            string[,,] strData = aRouteData.PrintData;
            bool PrintStats = aRouteData.PrintStats;

            //if the data doesn't fit, remove it
            if (PrintStats)
            {
                // The statistics table is dropped when it is taller than the drawing height minus
                // 50, wider than the drawing, or null. Dropping it sets its data to null, and
                // DVHeight is then measured from that.
                if (aDataView.GetHeight(aRouteData.PrintData) > DrawingHeight - 50 || aDataView.GetWidth(aRouteData.PrintData) > DrawingWidth || aRouteData.PrintData == null)
                {
                    PrintStats = false;
                }
            }
            if (!PrintStats)
            {
                strData = null;
            }

            DVHeight = aDataView.GetHeight(strData);

            if (!aRouteData.PrintFitToPage)
            {
                // Without fit-to-page, the diagram is centred between the page margins; with it,
                // the diagram starts at the left margin. In both cases the table goes 20 units
                // below the shortened diagram area.
                int PageCenterX = (int)((PageWidthMetres + PVMarginLeft - PVMarginRight) * 0.5 * pixelsPerMetre);

                Draw(aRouteData, g, new Point(PageCenterX - (int)(RouteDiagramWidth * 0.5 * pixelsPerMetre), (int)(pixelsPerMetre * PVMarginTop)), new Size(DrawingWidth, DrawingHeight - DVHeight));
                aDataView.Draw(g, new Rectangle(new Point(PageCenterX - (int)(RouteDiagramWidth * 0.5 * pixelsPerMetre), (int)(pixelsPerMetre * PVMarginTop + DrawingHeight - DVHeight) + 20), new Size(DrawingWidth, 1000)), strData, sText, "TorraVia");
            }
            else
            {
                Draw(aRouteData, g, new Point((int)(pixelsPerMetre * PVMarginLeft), (int)(pixelsPerMetre * PVMarginTop)), new Size(DrawingWidth, DrawingHeight - DVHeight));
                aDataView.Draw(g, new Rectangle(new Point((int)(pixelsPerMetre * PVMarginLeft), (int)(pixelsPerMetre * PVMarginTop + DrawingHeight - DVHeight) + 20), new Size(DrawingWidth, 1000)), strData, sText, "TorraVia");
            }
            return;
        }
    }
}
