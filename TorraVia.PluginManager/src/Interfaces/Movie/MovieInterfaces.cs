using System;
using System.Drawing;

namespace TorraVia.PluginManager.Interfaces.Movie 
{
    /// <summary>
    /// Data structure to store information about preferred movie video settings
    /// </summary>
    public class MovieSettings
    {
        /// <summary>
        /// video width
        /// </summary>
        public int width { get; set; }

        /// <summary>
        /// video height
        /// </summary>
        public int height { get; set; }

        /// <summary>
        /// frames per second
        /// </summary>
        public int fps { get; set; }

        /// <summary>
        /// file name to save to (only extension is used at this stage)
        /// </summary>
        public string filename { get; set; }

        /// <summary>
        /// the available video quality presets
        /// </summary>
        public Enum qualityPreset { get; set; }

        /// <summary>
        /// minimum quality
        /// </summary>
        public int qMin { get; set; }

        /// <summary>
        /// maximum quality
        /// </summary>
        public int qMax { get; set; }

        /// <summary>
        /// use threads or not
        /// </summary>
        public bool isUseThreads { get; set; }

        /// <summary>
        /// constant quality - value of 0 disables it
        /// </summary>
        public int constantQualityMode { get; set; }

        /// <summary>
        /// target bit rate
        /// </summary>
        public float targetBitRate { get; set; }

        /// <summary>
        /// current size of the viewing area
        /// </summary>
        public Rectangle view3DRect { get; set; }
    };

    /// <summary>
    /// 3D vector
    /// </summary>
    public class MovieVector3
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="z">z coordinate</param>
        public MovieVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// x-coordinate
        /// </summary>
        public float X { get; set; }
        /// <summary>
        /// y-coordinate
        /// </summary>
        public float Y { get; set; }
        /// <summary>
        /// z-coordinate
        /// </summary>
        public float Z { get; set; }
    }

    /// <summary>
    /// 3D polygon composed of four corners
    /// </summary>
    public class MoviePolygon3D
    {
        /// <summary>
        /// First point specified by a MovieVector3
        /// </summary>
        public MovieVector3 point0;

        /// <summary>
        /// Second point specified by a MovieVector3
        /// </summary>
        public MovieVector3 point1;

        /// <summary>
        /// Third point specified by a MovieVector3
        /// </summary>
        public MovieVector3 point2;

        /// <summary>
        /// Fourth point specified by a MovieVector3
        /// </summary>
        public MovieVector3 point3;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="point0">First point specified by a MovieVector3</param>
        /// <param name="point1">Second point specified by a MovieVector3</param>
        /// <param name="point2">Third point specified by a MovieVector3</param>
        /// <param name="point3">Fourth point specified by a MovieVector3</param>
        public MoviePolygon3D(MovieVector3 point0, MovieVector3 point1, MovieVector3 point2, MovieVector3 point3)
        {
            this.point0 = point0;
            this.point1 = point1;
            this.point2 = point2;
            this.point3 = point3;
        }
    }

    /// <summary>
    /// Callout overlay
    /// </summary>
    public class MovieOverlayCallout : IMovieOverlayItem
    {
        /// <summary>
        /// RecreateImage rebuilds all three labels. A label left null means that section did not
        /// fit, so it is neither drawn nor counted in the height.
        /// </summary>
        private MovieOverlayLabel header = null;
        private MovieOverlayLabel body1 = null;
        private MovieOverlayLabel body2 = null;

        /// <summary>
        /// margin pads the text on every side. textSectionGap separates header, body1 and body2.
        /// arrowWidth is the height of the arrow's base on the right edge: 25 / 2 = 12 pixels each
        /// side of its middle.
        /// </summary>
        private int margin = 10;
        private int textSectionGap = 5;
        private int arrowWidth = 25;

        /// <summary>
        /// the callout header text
        /// </summary>
        public String headerText;

        /// <summary>
        /// pre-specified header font
        /// </summary>
        public Font headerFont = new Font("Arial", 12, FontStyle.Bold);

        /// <summary>
        /// the first body text segment
        /// </summary>
        public String body1Text;

        /// <summary>
        /// pre-specified header font
        /// </summary>
        public Font body1Font = new Font("Arial", 12, FontStyle.Regular);

        /// <summary>
        /// the second body text segment
        /// </summary>
        public String body2Text;

        /// <summary>
        /// pre-specified header font
        /// </summary>
        public Font body2Font = new Font("Arial", 12, FontStyle.Regular);

        /// <summary>
        /// Screen point the arrow tip reaches. Only the constructor assigns it.
        /// </summary>
        private Point target;

        /// <summary>
        /// maximum size of the callout
        /// </summary>
        public Size maxSize;

        /// <summary>
        /// background colour of the callout
        /// </summary>
        public Color backgroundColour = Color.White;

        /// <summary>
        /// border colour of the callout
        /// </summary>
        public Color borderColour = Color.Black;

        /// <summary>
        /// should we show the border
        /// </summary>
        public bool showBorder = true;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="headerText">the first body text segment</param>
        /// <param name="body1Text">the first body text segment</param>
        /// <param name="body2Text">the second body text segment</param>
        /// <param name="maxSize">maximum size of the callout</param>
        /// <param name="position">position of the callout</param>
        /// <param name="target">the target of the callout</param>
        public MovieOverlayCallout(String headerText, String body1Text, String body2Text, Size maxSize, Point position, Point target)
        {
            this.headerText = headerText;
            this.body1Text = body1Text;
            this.body2Text = body2Text;
            this.target = target;

            // RecreateImage measures on image and reads rect, maxSize and target, so all of them
            // are set first. maxSize needs a positive width and height, or new Bitmap throws
            // ArgumentException.
            this.image = new Bitmap(maxSize.Width, maxSize.Height);
            this.maxSize = maxSize;
            this.rect = new Rectangle(position, maxSize);
            RecreateImage();
        }

        /// <summary>
        /// the image that represent the movie overlay image
        /// </summary>
        public Image image { get; set; }

        /// <summary>
        /// the rectangle that the movie overlay image occupies
        /// </summary>
        public Rectangle rect { get; set; }

        /// <summary>
        /// re-create the movie overlay image
        /// </summary>
        public void RecreateImage()
        {
            // Cleared first, so a section that no longer fits after a change is dropped and not
            // drawn from the previous layout.
            this.header = null;
            this.body1 = null;
            this.body2 = null;

            // Text area inside the margins. For example, maxSize 300x200 gives 280x180.
            Size textMaxSize = new Size(this.maxSize.Width - this.margin * 2, this.maxSize.Height - this.margin * 2);

            SizeF headerSizeF;
            SizeF body1SizeF;
            SizeF body2SizeF;

            // targetIn is the target's offset from the callout top; a negative value means the
            // target is above it. newHeight and newWidth are taken before any shift and only grow,
            // to reach a target below or right of the box. Example: position (100,100), maxSize
            // 300x200 and target (450,80) give targetIn -20, newHeight 200 and newWidth 350.
            int targetIn = this.target.Y - rect.Y;
            int newHeight = Math.Max(maxSize.Height, targetIn);
            int newWidth = Math.Max(maxSize.Width, this.target.X - rect.X);

            int yShift = 0;
            // For a target above the box, rect moves up by the gap and the text moves down by
            // yShift, so the arrow can reach it. In the example, yShift is 20 and rect becomes
            // (100,80,300,220). A later call finds targetIn 0, so the shift is applied once.
            if (targetIn < 0)
            {
                yShift = Math.Abs(targetIn);
                this.rect = new Rectangle(this.rect.X, rect.Y - yShift, this.rect.Width, this.rect.Height + yShift);
            }

            // The current image serves only as a Graphics surface for measuring. Text wraps at the
            // width of the text area.
            using (Graphics g = Graphics.FromImage(this.image))
            {
                headerSizeF = g.MeasureString(this.headerText, this.headerFont, textMaxSize.Width);
                body1SizeF = g.MeasureString(this.body1Text, this.body1Font, textMaxSize.Width);
                body2SizeF = g.MeasureString(this.body2Text, this.body2Font, textMaxSize.Width);
            }


            // Sections are placed top to bottom, and each only if the one above was placed, so
            // body2 never appears without body1. The header needs a measured height below
            // maxSize.Height. Each body needs its bottom above textMaxSize.Height.
            if (headerSizeF.Height < this.maxSize.Height)
            {
                this.header = new MovieOverlayLabel(this.headerText, this.headerFont, new Point(margin, margin + yShift), textMaxSize);
                Rectangle bodyRect = new Rectangle(margin, this.header.rect.Bottom + this.textSectionGap, textMaxSize.Width, (int)Math.Ceiling(body1SizeF.Height));
                if (bodyRect.Bottom < textMaxSize.Height)
                {
                    this.body1 = new MovieOverlayLabel(this.body1Text, this.body1Font, new Point(margin, this.header.rect.Bottom + this.textSectionGap), bodyRect.Size);
                    Rectangle body2Rect = new Rectangle(margin, this.body1.rect.Bottom + this.textSectionGap, textMaxSize.Width, (int)Math.Ceiling(body2SizeF.Height));
                    if (body2Rect.Bottom < textMaxSize.Height)
                    {
                        this.body2 = new MovieOverlayLabel(this.body2Text, this.body2Font, new Point(margin, this.body1.rect.Bottom + this.textSectionGap), body2Rect.Size);
                    }
                }
            }

            // Height of the text block is the bottom of the last placed label, or the full
            // maxSize.Height when even the header was dropped.
            int thisImageHeight = 0;
            if (this.header != null)
            {
                thisImageHeight = this.header.rect.Bottom;
                if (this.body1 != null)
                {
                    thisImageHeight = this.body1.rect.Bottom;
                    if (this.body2 != null)
                    {
                        thisImageHeight = this.body2.rect.Bottom;
                    }
                }
            }
            else
            {
                thisImageHeight = this.maxSize.Height;
            }

            // ** ====================================================== **
            // **                       Re-size image                    **
            // ** ====================================================== **
            Rectangle calloutRect = new Rectangle(0, yShift, this.maxSize.Width, thisImageHeight - yShift + this.margin);
            // image target target
            Point internalTarget = new Point(this.target.X - this.rect.X, this.target.Y - this.rect.Y);

            // calloutRect above starts at yShift and ends margin below the last label. In the
            // example, a header from 30 to 50 and body1 ending at 95 give a box from 20 to 105,
            // height 85. internalTarget is the target in image coordinates: (350,0). The new 32bpp
            // ARGB bitmap starts fully transparent, so everything outside the box and arrow stays
            // see-through.
            this.image = new Bitmap(newWidth, newHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // rect keeps the shifted top but takes the widened size. Its height is newHeight,
            // which does not include yShift; in the example it becomes (100,80,350,200).
            this.rect = new Rectangle(this.rect.X, this.rect.Y, newWidth, newHeight);

            // ** ====================================================== **
            // **               Render the callout image                 **
            // ** ====================================================== **
            using (Graphics g = Graphics.FromImage(this.image))
            {
                // ** ====================================================== **
                // **                  Structure the callout                 **
                // ** ====================================================== **
                
                // top line, right line, arrow line and bottom line
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                // The arrow base sits on the box's right edge, centred on the box. A box from 20
                // to 105 gives a middle of 20 + 85 / 2 = 62 and a base from 50 to 74.
                Point arrowBottom = new Point(calloutRect.Right - 1, calloutRect.Y + (calloutRect.Bottom - calloutRect.Top) / 2);

                Point arrowTop = new Point(arrowBottom.X, arrowBottom.Y - this.arrowWidth / 2);
                Point arrowEnd = new Point(arrowBottom.X, arrowBottom.Y + this.arrowWidth / 2);

                // The fill triangle is pulled in one pixel from the base corners so it stays
                // inside the border drawn over it.
                Point[] points = new Point[3] { new Point(arrowTop.X - 1, arrowTop.Y + 1), internalTarget, new Point(arrowEnd.X - 1, arrowEnd.Y - 1) };

                // Only the named Color.Transparent skips the fill. Color equality also compares
                // the name, so Color.FromArgb(0, 255, 255, 255) is still filled, invisibly.
                if (this.backgroundColour != Color.Transparent)
                {
                    // Width and height minus one keep the fill on the same pixels the border
                    // outlines.
                    g.FillRectangle(new SolidBrush(this.backgroundColour), new Rectangle(calloutRect.X, calloutRect.Y, calloutRect.Width - 1, calloutRect.Height - 1));
                    g.FillPolygon(new SolidBrush(this.backgroundColour), points);
                }

                // border
                if (this.showBorder)
                {
                    // DrawLines joins every consecutive pair, so the repeated points only add
                    // zero-length segments. The 13 points trace one closed outline: across the
                    // top, down the right edge to the arrow, out to the target and back, down to
                    // the bottom corner, then along the bottom and up the left side. The -1
                    // offsets keep lines on the last pixel column and row.
                    Point[] borderPoints = new Point[13]
                    {
                        // top line
                        new Point(calloutRect.Left, calloutRect.Top), new Point(calloutRect.Right - 1, calloutRect.Top),
                        // right line
                        new Point(calloutRect.Right - 1, calloutRect.Top), arrowTop,
                        // arrow lines
                        arrowTop, internalTarget, internalTarget, arrowEnd,
                        new Point(calloutRect.Right - 1, calloutRect.Bottom - 1),
                        // bottom line
                        new Point(calloutRect.Right - 1, calloutRect.Bottom - 1), new Point(calloutRect.Left, calloutRect.Bottom - 1),
                        // left line
                        new Point(calloutRect.Left, calloutRect.Bottom - 1), new Point(calloutRect.Left, calloutRect.Top)
                    };

                    g.DrawLines(new Pen(this.borderColour), borderPoints);
                }

                // Labels are drawn after the box and border so the text sits on top of them.
                if(this.header!=null)
                    g.DrawImage(this.header.image, header.rect);

                if(this.body1!=null)
                    g.DrawImage(this.body1.image, body1.rect);

                if(this.body2!=null)
                    g.DrawImage(this.body2.image, body2.rect);
            }
        }
    }

    /// <summary>
    /// Movie overlay label
    /// </summary>
    public class MovieOverlayLabel : MovieOverlayImage
    {
        /// <summary>
        /// Creates a new MovieOverlayLabel class instance.
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="font">Font of the Text</param>
        /// <param name="position">Position of the Text</param>
        /// <param name="maxSize">Maximum size of the Text box to be used</param>
        public MovieOverlayLabel(string text, Font font, Point position, Size maxSize) : this(text, font, position)
        {
            // The chained constructor has already drawn once with an empty maxSize. This second
            // pass applies the limit.
            this.maxSize = maxSize;
            RecreateImage();
        }

        private const float defaultFontSize = 12;

        /// <summary>
        /// Specify text to be displayed in the label
        /// </summary>
        protected String text = "Label";

        /// <summary>
        /// Specify font of the text
        /// </summary>
        protected Font font = new System.Drawing.Font("Arial", defaultFontSize, FontStyle.Regular);

        /// <summary>
        /// Specify colour of the text
        /// </summary>
        protected Color textColour = Color.Black;

        /// <summary>
        /// Specify the background colour of the image
        /// </summary>
        protected Color backgroundColour = Color.Transparent;

        /// <summary>
        /// Specify the maximum size of the image
        /// </summary>
        protected Size maxSize = Size.Empty;

        /// <summary>
        /// Specify the alignment of the text
        /// </summary>
        protected StringAlignment textAlignment = StringAlignment.Far;
        
        /// <summary>
        /// Specify if the text is centered horizontally on the target
        /// </summary>
        protected Boolean hCenterText;

        /// <summary>
        /// Specify if the text is centered vertically on the target
        /// </summary>
        protected Boolean vCenterText;

        /// <summary>
        /// Should we show the border line?
        /// </summary>
        protected bool isShowBorder = false;

        /// <summary>
        /// Should the image be automatically resized based on text width
        /// </summary>
        public bool isAutomaticWidth = true;

        /// <summary>
        /// Should the image be automatically resized based on text height
        /// </summary>
        public bool isAutomaticHeight = true;

        /// <summary>
        /// Should we draw the top border?
        /// </summary>
        public bool drawTopBorderLine = true;

        /// <summary>
        /// Should we draw the bottom border?
        /// </summary>
        public bool drawBottomBorderLine = true;

        /// <summary>
        /// Should we draw the left border?
        /// </summary>
        public bool drawLeftBorderLine = true;

        /// <summary>
        /// Should we draw the right border?
        /// </summary>
        public bool drawRightBorderLine = true; 

        /// <summary>
        /// Horizontal padding on the left
        /// </summary>
        public int HPadding = 0;

        /// <summary>
        /// Vertical padding aroud the text
        /// </summary>
        public int VPadding = 0;
        /// <summary>
        /// Specify border colour of the text
        /// </summary>
        protected Color borderColour = Color.Black;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="text">Set Text</param>
        /// <param name="font">Set Font</param>
        /// <param name="position">Set Position</param>
        public MovieOverlayLabel(string text, Font font, Point position): base(new Bitmap(500, 100))
        {            
            this.text = text;
            this.font = font;
            // rect.Size here is the 500x100 of the base bitmap, which is used only as a measuring
            // surface until RecreateImage replaces both.
            this.rect = new Rectangle(position, rect.Size);
            RecreateImage();
        }

        /// <summary>
        /// Read/Write text to be displayed in the label
        /// </summary>
        public String Text
        {
            get
            {
                return text;
            }
            // Every property setter redraws at once. The public fields (padding, automatic sizing,
            // border sides) do not, so call RecreateImage after changing them.
            set
            {
                this.text = value;
                RecreateImage();
            }
        }

        /// <summary>
        /// Read/Write font of the text
        /// </summary>
        public Font Font
        {
            get
            {
                return font;
            }
            set
            {
                this.font = value;
                RecreateImage();
            }
        }

        /// <summary>
        /// Read/Write text colour of the text
        /// </summary>
        public Color TextColour
        {
            get
            {
                return textColour;
            }
            set
            {
                this.textColour = value;
                RecreateImage();
            }
        }

        /// <summary>
        /// Read/Write background colour of the image
        /// </summary>
        public Color BackgroundColour
        {
            get
            {
                return backgroundColour;
            }
            set
            {
                this.backgroundColour = value;
                RecreateImage();
            }
        }

        /// <summary>
        /// Read/Write the maximum size of the image
        /// </summary>
        public Size MaxSize
        {
            get { return maxSize; }
            set
            {
                this.maxSize = value;
                RecreateImage();
            }
        }

        /// <summary>
        /// Read/Write the alignment of the text
        /// </summary>
        public StringAlignment TextAlignment
        {
            get { return textAlignment; }
            set
            {
                this.textAlignment = value;
                RecreateImage();
            }
        }

        /// <summary>
        /// Read/Write a value that determines whether the text is centered horizontally on the target
        /// </summary>
        public Boolean HCenterText
        {
            get { return hCenterText; }
            set
            {
                this.hCenterText = value;
                RecreateImage();
            }
        }

        /// <summary>
        /// Read/Write a value that determines whether the text is centered vertically on the target
        /// </summary>
        public Boolean VCenterText
        {
            get { return vCenterText; }
            set
            {
                this.vCenterText = value;
                RecreateImage();
            }
        }

        /// <summary>
        /// Is the border shown?
        /// </summary>
        public bool IsShowBorder
        {
            get { return (isShowBorder); }
            set
            {
                this.isShowBorder = value;
                RecreateImage();
            }
        }

        /// <summary>
        /// border colour
        /// </summary>
        public Color BorderColour
        {
            get { return (borderColour); }
            set
            {
                this.borderColour = value;
                RecreateImage();
            }
        }
        
        /// <summary>
        /// re-create the movie overlay image
        /// </summary>
        public override void RecreateImage()
        {
            Size imageSize = Size.Empty;
            using (Graphics g = Graphics.FromImage(this.image))
            {
                // Size is the measured text rounded up, plus padding, and at least 2x2. A text
                // measuring 73.4 x 18.2 with HPadding 6 and VPadding 4 gives 80 x 23.
                SizeF sSize = g.MeasureString(this.text, this.font, maxSize.Width);
                imageSize = new Size((int)Math.Ceiling(sSize.Width), (int)Math.Ceiling(sSize.Height));
                imageSize.Width += this.HPadding;
                imageSize.Height += this.VPadding;
                imageSize.Width = Math.Max(imageSize.Width, 2);
                imageSize.Height = Math.Max(imageSize.Height, 2);
            }

            // textRect on the next line splits the padding evenly: 3 left and 2 top in the example
            // above.
            this.rect = new Rectangle(this.rect.Location, imageSize);
            // image position
            Rectangle textRect = new Rectangle(HPadding/2, VPadding/2, this.rect.Width, this.rect.Height);
            // final width
            int newWidth = imageSize.Width;
            // A fixed width applies only when automatic width is off and a maxSize is set. A
            // maxSize of 0 x 0 counts as unset.
            if (!(isAutomaticWidth) && !this.maxSize.IsEmpty)
            {
                newWidth = this.maxSize.Width;
                this.rect = new Rectangle(this.rect.X, this.rect.Y, newWidth, this.rect.Height);

                if (this.hCenterText) // if target should be in the middle of text
                {
                    // Centres the text inside the fixed width. With width 200 and text 80 wide,
                    // the text starts at 3 + 100 - 40 = 63.
                    Point nextTextPoint = new Point(textRect.X + (this.rect.Width / 2) - (imageSize.Width / 2), textRect.Y);
                    textRect = new Rectangle(nextTextPoint, imageSize);
                }
            }
            // no max size assigned
            else
            {
                if (this.hCenterText) // if target should be in the middle of text
                {
                    // Without a fixed width, rect moves left by half its width so the given X
                    // becomes the middle. X 200 with width 80 gives 160.
                    this.rect = new Rectangle(this.rect.X - (imageSize.Width / 2), this.rect.Y, imageSize.Width, imageSize.Height);
                    textRect = new Rectangle(textRect.X, textRect.Y, imageSize.Width, imageSize.Height);
                }
            }

            // final height
            int newHeight = imageSize.Height;
            // The same rule as for width: only with automatic height off and a maxSize set.
            if (!(isAutomaticHeight) && !this.maxSize.IsEmpty)
            {
                newHeight = this.maxSize.Height;
                this.rect = new Rectangle(this.rect.X, this.rect.Y, newWidth, newHeight);

                if (this.vCenterText) // if target should be in the middle of text
                {
                    Point nextTextPoint = new Point(textRect.X, textRect.Y + (this.rect.Height / 2) - (imageSize.Height / 2));
                    textRect = new Rectangle(nextTextPoint, imageSize);
                }
            }
            else
            {
                if (this.vCenterText) // if target should be in the middle of text
                {
                    // Moves rect up by half its height so the given Y becomes the middle. Y 100
                    // with height 23 gives 89.
                    this.rect = new Rectangle(this.rect.X, this.rect.Y - (imageSize.Height / 2), newWidth, imageSize.Height);
                    textRect = new Rectangle(textRect.X, textRect.Y, imageSize.Width, imageSize.Height);
                }
            }

            // A fixed dimension of zero, as with maxSize 0 x 50 (which is not empty), would need a
            // zero-sized Bitmap, which throws. In that case the previous image is kept.
            if (this.rect.Width > 0)
            {
                if (this.rect.Height > 0)
                {
                    // The new bitmap starts transparent. Background is filled only for a colour
                    // other than Color.Transparent.
                    this.image = new Bitmap(this.rect.Width, this.rect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(this.image))
                    {
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        // Background colour
                        if (backgroundColour != Color.Transparent)
                        {
                            SolidBrush backgroundBrush = new SolidBrush(backgroundColour);
                            g.FillRectangle(backgroundBrush, 0, 0, this.rect.Width, this.rect.Height);
                        }
                        Pen borderPen = new Pen(textColour);

                        StringFormat sf = new StringFormat();
                        // Alignment is horizontal within textRect. The default Far places the text
                        // against the right side in left-to-right layout.
                        sf.Alignment = this.textAlignment;

                        g.DrawString(this.text, this.font, new SolidBrush(textColour), textRect, sf);

                        // The border is drawn last so it overlays the text.
                        if (this.isShowBorder)
                            DrawBorder(g);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Draw the border around the outside of the text
        /// </summary>
        /// <param name="g">Graphics object</param>
        public virtual void DrawBorder(Graphics g)
        {
            Pen borderPen = new Pen(borderColour);

            if (this.drawTopBorderLine)
            {
                g.DrawLine(borderPen, 0, 0, this.rect.Width, 0);
            }

            if (this.drawBottomBorderLine)
            {
                // Coordinates are in the label's own bitmap, sized by rect. The bottom and right
                // lines use Height - 1 and Width - 1 to land on the last pixel row and column.
                g.DrawLine(borderPen, 0, this.rect.Height - 1, this.rect.Width, this.rect.Height - 1);
            }

            if (this.drawLeftBorderLine)
            {
                g.DrawLine(borderPen, 0, 0, 0, this.rect.Height);
            }

            if (this.drawRightBorderLine)
            {
                g.DrawLine(borderPen, this.rect.Width - 1, 0, this.rect.Width - 1, this.rect.Height - 1);
            }
        }
    }

    /// <summary>
    /// Class for storing a 2D overlay that is represented by an image
    /// </summary>
    public class MovieOverlayImage : IMovieOverlayItem
    {
        /// <summary>
        /// the image that represent the movie overlay image
        /// </summary>
        public System.Drawing.Image image { get; set; }

        /// <summary>
        /// the rectangle that the movie overlay image occupies
        /// </summary>
        public Rectangle rect { get; set; }

        /// <summary>
        /// constructor that takes an image
        /// </summary>
        /// <param name="image">the new image</param>
        public MovieOverlayImage(Image image)
        { 
            this.image = image;
            // image must not be null, since its size is read here. rect starts at the origin.
            this.rect = new Rectangle(0, 0, image.Width, image.Height);
        }

        /// <summary>
        /// constructor that takes an image and a rectangle
        /// </summary>
        /// <param name="image">the new image</param>
        /// <param name="rect">the new rectangle</param>
        public MovieOverlayImage(Image image, Rectangle rect)
        {
            this.image = image;
            // rect is stored as given. Nothing checks that it matches the image size.
            this.rect = rect;
        }

        /// <summary>
        /// re-create the movie overlay image
        /// </summary>
        public virtual void RecreateImage() { }
    }
}
