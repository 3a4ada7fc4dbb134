/*
 * Lays out a page image with up to three title lines and an optional border inside the page
 * margins, and shows a scaled preview of that page. CurrentImageControl keeps the paper size, page
 * bounds, margins and orientation from the last RedrawControl call so OnPaint can repeat the same
 * drawing, and it paints through an offscreen bitmap that it copies to the screen in one step.
 * CurrentImageView does the layout. DrawPrint places CurrentViewBitmap, the titles and the border;
 * DrawPrintOffscreen runs DrawPrint into a page-sized bitmap; DrawPrintPreview shrinks that bitmap
 * onto a paper outline with dashed margin lines. GetRequiredPrintBitmapSize reports the pixel size
 * left for the image once the titles have taken their height.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using TorraVia.DataStructures;
using TorraVia.Utils;

namespace TorraVia.Diagrams.CurrentImage
{
    /// <summary>
    /// Shows only a white area until RedrawControl has supplied a paper size, because the stored
    /// l_PaperSize is still null before that.
    /// </summary>
    public class CurrentImageControl : Control
    {
        /// <summary>
        /// Reused across paints and recreated only when the control size changes, so a paint does
        /// not allocate a new bitmap each time.
        /// </summary>
        private Bitmap OffscreenBitmap;
        /// <summary>
        /// Does the preview layout and holds the page image in its public CurrentViewBitmap field.
        /// </summary>
        public CurrentImageView aCurrentImageView;
        /// <summary>
        /// The l_ fields hold the arguments of the last RedrawControl call; they keep their null or
        /// default values until the first call.
        /// </summary>
        private MainDataStructure l_mainData;
        private PaperSize l_PaperSize;
        private Rectangle l_PageBounds;
        private Margins l_PageMargins;
        private bool l_isLandscape;

        public CurrentImageControl()
        {
            aCurrentImageView = new CurrentImageView();

            // With Opaque and AllPaintingInWmPaint the background is never erased separately, and
            // the full-size copy in DrawPrintPreview covers the whole client area. ResizeRedraw is
            // off, so a resize alone does not repaint.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.Opaque, true);
            this.SetStyle(ControlStyles.ResizeRedraw, false);
        }

        /// <summary>
        /// Stores the settings for later OnPaint calls and draws at once on a Graphics made for the
        /// control, without waiting for a paint message.
        /// </summary>
        public void RedrawControl(MainDataStructure mainData, PaperSize PaperSize, Rectangle PageBounds, Margins PageMargins, bool isLandscape)
        {
            l_mainData = mainData;
            l_PageBounds = PageBounds;
            l_PageMargins = PageMargins;
            l_isLandscape = isLandscape;
            l_PaperSize = PaperSize;

            using (Graphics g = this.CreateGraphics()) this.DrawPrintPreview(g, this.Size, l_PaperSize, l_PageBounds, l_PageMargins, l_isLandscape, l_mainData);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            this.DrawPrintPreview(pe.Graphics, this.Size, l_PaperSize, l_PageBounds, l_PageMargins, l_isLandscape, l_mainData);
        }
        
        private void DrawPrintPreview(Graphics g, Size DrawingSize, PaperSize PaperSize, Rectangle PageBounds, Margins PageMargins, bool isLandscape, MainDataStructure mainData)
        {
            // A zero or negative size would make the Bitmap constructor throw, so nothing is drawn
            // in that case.
            if (DrawingSize.Width <= 0 || DrawingSize.Height <= 0) return;

            if (this.OffscreenBitmap == null) this.OffscreenBitmap = new Bitmap(DrawingSize.Width, DrawingSize.Height);

            // After a resize the old bitmap is disposed before it is replaced, which releases its
            // GDI+ memory.
            if (this.OffscreenBitmap.Width != DrawingSize.Width || this.OffscreenBitmap.Height != DrawingSize.Height)
            {
                this.OffscreenBitmap.Dispose(); this.OffscreenBitmap = new Bitmap(DrawingSize.Width, DrawingSize.Height);
            }

            Graphics OffScreenGraphics = Graphics.FromImage(this.OffscreenBitmap);

            aCurrentImageView.DrawPrintPreview(OffScreenGraphics, DrawingSize, PaperSize, PageBounds, PageMargins, isLandscape, mainData);

            OffScreenGraphics.Dispose();

            // The bitmap has the control's size, so an unscaled copy at the origin fills the
            // control.
            g.DrawImageUnscaled(this.OffscreenBitmap, 0, 0);
        }
    }

/// <summary>
/// Lays out page content for the printer and for the on-screen preview, keeping two bitmaps of its
/// own between calls.
/// </summary>
public class CurrentImageView
    {

        /// <summary>
        /// Page-sized bitmap that DrawPrintOffscreen fills and DrawPrintPreview scales down onto
        /// the paper outline.
        /// </summary>
        private Bitmap OffscreenBitmapPrint;
        /// <summary>
        /// Image to place on the page. When it is null the preview shows only the paper and margin
        /// outlines, and DrawPrint draws only the titles and the border.
        /// </summary>
        public Bitmap CurrentViewBitmap;
        /// <summary>
        /// Serves only as the target for a Graphics in the GetRequiredPrintBitmapSize overload that
        /// has no Graphics argument.
        /// </summary>
        private Bitmap DummyBitmap;

        public CurrentImageView()
        {
            DummyBitmap = new Bitmap(100,100);
        }

        /// <summary>
        /// Fits the paper into DrawingSize with a 10-pixel border on each side, keeps its aspect
        /// ratio and centres it.
        /// </summary>
        public void DrawPrintPreview(Graphics g, Size DrawingSize, PaperSize PaperSize, Rectangle PageBounds, Margins PageMargins, bool isLandscape, MainDataStructure mainData)
        {
            int BorderLeft = 10;
            int BorderTop = 10;

            // Without a paper size there is nothing to scale, so the area is only filled white.
            if (PaperSize == null)
            {
                g.FillRectangle(Brushes.White, g.VisibleClipBounds);
                return;
            }

            // Paper sizes are in hundredths of an inch, and multiplying by 0.000254 gives metres.
            // The unit cancels against dMult, so only the ratio matters for the pixel sizes.
            double dPaperHeight = 0.000254 * PaperSize.Height;
            double dPaperWidth = 0.000254 * PaperSize.Width;

            // Landscape swaps the two sides. The second expression equals 0.000254 *
            // PaperSize.Width.
            if (isLandscape == true)
            {
                dPaperWidth = dPaperHeight;
                dPaperHeight = 0.0254 * PaperSize.Width / 100;
            }

            // The scale is in pixels per metre, and the smaller of the two fits is taken so the
            // whole sheet is visible. Example: an 850 x 1100 sheet is 0.2159 x 0.2794 m. In a 400
            // x 300 area the height gives 280 / 0.2794 ≈ 1002 and the width gives 380 / 0.2159 ≈
            // 1760, so 1002 is used and the paper is about 216 x 280 pixels.
            double dMult = Math.Min((DrawingSize.Height - BorderTop * 2) / dPaperHeight, (DrawingSize.Width - BorderLeft * 2) / dPaperWidth);

            double dMarginTop = 0.000254 * PageMargins.Top;
            double dMarginBottom = 0.000254 * PageMargins.Bottom;
            double dMarginLeft = 0.000254 * PageMargins.Left;
            double dMarginRight = 0.000254 * PageMargins.Right;

            // Centres the scaled paper. In the example above, BasePointX = (400 - 216.4) / 2 = 91
            // and BasePointY = (300 - 280) / 2 = 10.
            int BasePointX = (int)((DrawingSize.Width - dPaperWidth * dMult) / 2);
            int BasePointY = (int)((DrawingSize.Height - dPaperHeight * dMult) / 2);

            // Pens.Black is a shared stock pen and is not disposed; only BorderPen, which is
            // created here, is disposed at the end.
            Pen PaperPen = Pens.Black;
            Pen BorderPen = new Pen(Brushes.Black, 1);
            BorderPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

            g.FillRectangle(Brushes.White, g.VisibleClipBounds);

            // Renders the whole page at its full PageBounds size and then scales it into the paper
            // outline, so the preview shows the layout that DrawPrint produces. The minimum-DPI
            // reduction is turned off here.
            if (this.CurrentViewBitmap != null)
            {
                this.DrawPrintOffscreen(PageBounds, PageMargins, mainData, false);

                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;

                // The source rectangle is inset by half a pixel so the filter samples only inside
                // the bitmap and does not blend outside pixels into the edges.
                g.DrawImage(this.OffscreenBitmapPrint, new RectangleF(BasePointX, BasePointY, (int)(dPaperWidth * dMult), (int)(dPaperHeight * dMult)),
                    new RectangleF(0.5f, 0.5f, this.OffscreenBitmapPrint.Width - 1, this.OffscreenBitmapPrint.Height - 1), GraphicsUnit.Pixel);
            }

            // The dashed rectangle marks the area inside the margins. It is drawn after the page
            // image so it stays visible on top.
            g.DrawRectangle(BorderPen, BasePointX + (int)(dMarginLeft * dMult), BasePointY + (int)(dMarginTop * dMult),
                (int)((dPaperWidth - dMarginLeft - dMarginRight) * dMult), (int)((dPaperHeight - dMarginTop - dMarginBottom) * dMult));

            // Solid outline at the edge of the paper.
            g.DrawRectangle(PaperPen, BasePointX, BasePointY, (int)(dPaperWidth * dMult), (int)(dPaperHeight * dMult));

            BorderPen.Dispose();
        }

        /// <summary>
        /// Measures without a caller's Graphics by making one on the small DummyBitmap.
        /// </summary>
        public Size GetRequiredPrintBitmapSize(Rectangle PageBounds, Margins PageMargins, MainDataStructure mainData)
        {
            Graphics g = Graphics.FromImage(DummyBitmap);
            Size newSize = this.GetRequiredPrintBitmapSize(g, PageBounds, PageMargins, mainData);
            g.Dispose();
            return newSize;
        }

        /// <summary>
        /// Returns the printable area in pixels at the DPI of g, less the title height. Page values
        /// are in hundredths of an inch. Example: bounds 850 wide with 100 on each side at 96 DPI
        /// give (850 - 200) * 96 / 100 = 624 pixels.
        /// </summary>
        public Size GetRequiredPrintBitmapSize(Graphics g, Rectangle PageBounds, Margins PageMargins, MainDataStructure mainData)
        {
            float TitleHeight = 0;

            // Each non-blank title adds its measured height plus 10 % as line spacing. DrawPrint
            // uses the same rule.
            if (mainData.Settings.PrintSettings.DrawingPrintAddTitle == true)
            {
                if (mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim() != "") TitleHeight +=
                    Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1).Height * 1.1f;

                if (mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim() != "") TitleHeight +=
                    Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2).Height * 1.1f;

                if (mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim() != "") TitleHeight +=
                    Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3).Height * 1.1f;
            }

            int newWidth = (int)Math.Round((PageBounds.Width - PageMargins.Left - PageMargins.Right) * g.DpiX / 100f);
            int newHeight = (int)Math.Round((PageBounds.Height - PageMargins.Top - PageMargins.Bottom) * g.DpiY / 100f);

            // When the titles fill the whole height there is no room left for the image, and an
            // empty size is returned.
            if (TitleHeight >= newHeight) return new Size(0, 0);

            return new Size(newWidth, newHeight - (int)TitleHeight);
        }

        /// <summary>
        /// Draws in the units of PageBounds, in this order: image, titles, border. With isUseMinDPI
        /// the image is shrunk so that it prints at no fewer than 200 pixels per inch.
        /// </summary>
        public void DrawPrint(Graphics g, Rectangle PageBounds, Margins PageMargins, MainDataStructure mainData, bool isUseMinDPI)
        {
            int BasePointY;
            int BasePointX;

            float TitleHeight = 0;

            if (mainData.Settings.PrintSettings.DrawingPrintAddTitle == true)
            {
                if (mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim() != "") TitleHeight +=
                    Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1).Height * 1.1f;
                    
                if (mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim() != "") TitleHeight +=
                    Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2).Height * 1.1f;
            
                if (mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim() != "") TitleHeight +=
                    Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3).Height * 1.1f;
            }

            // Both factors are 1, so the margin and size values below are the page values rounded
            // to int.
            float PercentageMultX = 100f / 100f;
            float PercentageMultY = 100f / 100f;

            int BasePointXMargin = (int)Math.Round(PercentageMultX * PageMargins.Left);
            int BasePointYMargin = (int)Math.Round(PercentageMultY * PageMargins.Top);
            int BasePointXWidth = (int)Math.Round(PercentageMultX * (PageBounds.Width - PageMargins.Left - PageMargins.Right));
            int BasePointYWidth = (int)Math.Round(PercentageMultY * (PageBounds.Height - PageMargins.Top - PageMargins.Bottom));

            // With no image, or no printable width, only the titles and the border are drawn. The
            // width check also keeps the DPI division below from dividing by zero.
            if (this.CurrentViewBitmap != null && BasePointXWidth > 0)
            {
                // Changes the stored resolution of the shared bitmap itself to that of g.
                this.CurrentViewBitmap.SetResolution(g.DpiX, g.DpiY);
                
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                double RequiredDPI = 200;
                // Gives the image's pixels per inch when it is stretched over the printable width,
                // which is in hundredths of an inch. Example: a 1000-pixel-wide image over 650
                // gives 100 * 1000 / 650 ≈ 154.
                double dCurrentImageDPI = 100.0 * CurrentViewBitmap.Width / BasePointXWidth;

                int TargetWidth = BasePointXWidth;
                int TargetHeight = BasePointYWidth - (int)TitleHeight;

                // Below 200, both sides are shrunk by the same ratio. In the example, 154 / 200
                // reduces the width from 650 to about 500, so the image prints at about 200 pixels
                // per inch.
                if (dCurrentImageDPI < RequiredDPI && isUseMinDPI == true)
                {
                    TargetWidth = (int)(TargetWidth * dCurrentImageDPI / RequiredDPI);
                    TargetHeight = (int)(TargetHeight * dCurrentImageDPI / RequiredDPI);
                }

                // Centres the image horizontally between the margins.
                BasePointX = BasePointXMargin + (int)(BasePointXWidth * 0.5 - TargetWidth * 0.5);

                // Index 0 puts the titles at the top and any other index puts them at the bottom.
                if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                {
                    // top alignment
                    BasePointY = BasePointYMargin + (int)TitleHeight +
                        (int)((BasePointYWidth - TitleHeight) * 0.5 - TargetHeight * 0.5);
                } else
                {
                    // bottom alignment
                    BasePointY = BasePointYMargin + 
                        (int)((BasePointYWidth - TitleHeight) * 0.5 - TargetHeight * 0.5);
                }

                // Uses the same half-pixel inset of the source rectangle as DrawPrintPreview.
                g.DrawImage(CurrentViewBitmap, new RectangleF(BasePointX, BasePointY, TargetWidth, TargetHeight),
                    new RectangleF(0.5f, 0.5f, CurrentViewBitmap.Width - 1, CurrentViewBitmap.Height - 1), GraphicsUnit.Pixel);
            }

            // Title lines start 2 units below the top of their band, and each drawn line moves
            // BasePointY down by its height plus 10 %.
            if (mainData.Settings.PrintSettings.DrawingPrintAddTitle == true)
            {
                if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                {
                    // top
                    BasePointY = BasePointYMargin + 2;
                }
                else
                {
                    // bottom
                    BasePointY = BasePointYMargin + BasePointYWidth - (int)TitleHeight + 2; 
                }
                    

                if (mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim() != "")
                {
                    SizeF StrSize = Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1);

                    // Top titles are centred horizontally; bottom titles are right-aligned to the
                    // right margin.
                    if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1,
                            new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor1),
                            (int)(BasePointXMargin + (BasePointXWidth * 0.5 - StrSize.Width * 0.5)), BasePointY);
                    } else
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1,
                        new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor1),
                        (int)(BasePointXMargin + BasePointXWidth - StrSize.Width), BasePointY);
                    }

                    BasePointY += (int)(StrSize.Height * 1.1f);
                }

                if (mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim() != "")
                {
                    SizeF StrSize = Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2);

                    if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2,
                        new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor2),
                        (int)(BasePointXMargin + (BasePointXWidth * 0.5 - StrSize.Width * 0.5)), BasePointY);
                    } else
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2,
                        new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor2),
                        (int)(BasePointXMargin + BasePointXWidth - StrSize.Width), BasePointY);
                    }

                    BasePointY += (int)(StrSize.Height * 1.1f);
                }

                if (mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim() != "")
                {
                    SizeF StrSize = Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3);

                    if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3,
                        new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor3),
                        (int)(BasePointXMargin + (BasePointXWidth * 0.5 - StrSize.Width * 0.5)), BasePointY);
                    }
                    else
                    {
                        g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3,
                        new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor3),
                        (int)(BasePointXMargin + BasePointXWidth - StrSize.Width), BasePointY);
                    }


                    BasePointY += (int)(StrSize.Height * 1.1f);
                }
            }

            // The rectangle is inset by half the line width so the whole stroke stays inside the
            // margins.
            if (mainData.Settings.PrintSettings.DrawingPrintAddBorder == true)
            {
                Pen BorderPen = new Pen(mainData.Settings.PrintSettings.DrawingPrintBorderColor, mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth);

                // With top titles the border starts below the title band; with bottom titles it
                // starts at the top margin. In both cases its height leaves out the title height.
                if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
                {
                    g.DrawRectangle(BorderPen,
                    (int)(BasePointXMargin + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5),
                    (int)(BasePointYMargin + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5 + TitleHeight),
                    BasePointXWidth - (int)mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth,
                    BasePointYWidth - (int)mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth - (int)TitleHeight);
                }
                else
                {
                    g.DrawRectangle(BorderPen,
                    (int)(BasePointXMargin + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5),
                    (int)(BasePointYMargin + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5),
                    BasePointXWidth - (int)mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth,
                    BasePointYWidth - (int)mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth - (int)TitleHeight);
                }

                BorderPen.Dispose();
            }
        }

        /// <summary>
        /// Renders DrawPrint onto a white page bitmap with one pixel per PageBounds unit, and
        /// reuses that bitmap while the page size stays the same.
        /// </summary>
        private void DrawPrintOffscreen(Rectangle PageBounds, Margins PageMargins, MainDataStructure mainData, bool isUseMinDPI)
        {
            int BitmapWidth = PageBounds.Width;
            int BitmapHeight = PageBounds.Height;

            if (this.OffscreenBitmapPrint == null) this.OffscreenBitmapPrint = new Bitmap(BitmapWidth, BitmapHeight);

            if (this.OffscreenBitmapPrint.Width != BitmapWidth || this.OffscreenBitmapPrint.Height != BitmapHeight)
            {
                this.OffscreenBitmapPrint.Dispose(); this.OffscreenBitmapPrint = new Bitmap(BitmapWidth, BitmapHeight);
            }

            Graphics ag = Graphics.FromImage(this.OffscreenBitmapPrint);
            ag.FillRectangle(Brushes.White, new Rectangle(0, 0, BitmapWidth, BitmapHeight));

            this.DrawPrint(ag, PageBounds, PageMargins, mainData, isUseMinDPI);
            ag.Dispose();
        }
    }
}
