/*
 * Projects route element segments onto the plan direction of the section line and draws their
 * heights as a shaded ground profile. It then overlays vehicles, pedestrians, trees and azimuth
 * labels, and on paper adds titles, a scale bar and a border. On screen, DrawOffScreen paints into
 * a cached bitmap sized to the control, and RefreshOffScreen re-blits that bitmap without
 * redrawing. The preview path runs DrawPrintPreview, which renders a whole page through
 * DrawPrintOffscreen and DrawPrint into a second cached bitmap and shrinks it into the control.
 * Each path that draws the profile goes through Draw, which reads the public DrawingScale and
 * PointMiddleWorld; the screen path never sets either, so both must hold the wanted view
 * beforehand.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using Vector3 = SharpDX.Vector3;
using TorraVia.Utils;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Routes;
using TorraVia.Diagrams.Plan;
using static TorraVia.DataStructures.Routes.RouteSectionData;

namespace TorraVia.Diagrams.Section
{
	/// <summary>
	/// Renders a street cross-section from sorted element segments onto a screen bitmap, a scaled
	/// print preview or a printed page. Screen and print share Draw; DrawPrint sets its own
	/// DrawingScale and gives the screen's back when it is done.
	/// </summary>
	public class SectionView
	{
		/// <summary>
		/// Screen cache, reallocated whenever the requested rectangle changes size; null until the
		/// first DrawOffScreen call with a usable size.
		/// </summary>
		private Bitmap OffscreenBitmap;
		/// <summary>
		/// Whole-page render for the preview, sized to PageBounds with its units taken as pixels,
		/// and reallocated when those bounds change.
		/// </summary>
		private Bitmap OffscreenBitmapPrint;
		private Bitmap DummyBitmap;

		/// <summary>
		/// World point that Draw maps to the horizontal centre of the drawing rectangle; only its
		/// projection onto the section direction matters, because that direction has no Z.
		/// </summary>
		public Vector3 PointMiddleWorld;

		private Pen aSectionPen;
		private Pen aObjectsPen;

		private Font aFont;

		/// <summary>
		/// Pixels or printer units per world unit, applied to both horizontal position and height
		/// so the profile keeps its proportions. DrawPrint overrides it for the page and puts the
		/// screen value back.
		/// </summary>
		public float DrawingScale = 1;
		/// <summary>
		/// When the section has length, DrawPrint sets this to the section length over the frame
		/// width in metres, e.g. 40 over 0.1905 gives about 210, read as 1:210; it reflects the
		/// fit-to-page scale even when a fixed print scale is chosen.
		/// </summary>
		public float PrintToPageScale = 1;

		private ObjectsView aObjectsView;
		private ScaleView aScaleView;

		public SectionView()
		{
			aFont = new System.Drawing.Font("Microsoft Sans Serif", 7);
			aObjectsView = new ObjectsView();
			aScaleView = new ScaleView();

			DummyBitmap = new System.Drawing.Bitmap(100, 100);
		}

		/// <summary>
		/// Rebuilds the pens from current settings on each Draw that has a section to show, so
		/// colour or weight changes appear on the next redraw. Lineweight 0 gives a 1-unit profile
		/// line, 2 gives 3, and 1 or any other value gives 2; the objects pen is 1 wide in every
		/// case.
		/// </summary>
		void SetPens(MainDataStructure mainData)
		{
			if (aSectionPen != null)
			{
				aSectionPen.Dispose();
			}
			switch (mainData.Settings.SectionSettings.SectionLineweight)
			{
				case 0:
					aSectionPen = new Pen(new SolidBrush(mainData.Settings.SectionSettings.SectionLineColor), 1);
					aObjectsPen = new Pen(new SolidBrush(mainData.Settings.SectionSettings.SectionLineColor), 1);
					break;
				case 2:	//Bold
					aSectionPen = new Pen(new SolidBrush(mainData.Settings.SectionSettings.SectionLineColor), 3);
					aObjectsPen = new Pen(new SolidBrush(mainData.Settings.SectionSettings.SectionLineColor), 1);
					break;
				case 1:	//Medium
				default:
					aSectionPen = new Pen(new SolidBrush(mainData.Settings.SectionSettings.SectionLineColor), 2);
					aObjectsPen = new Pen(new SolidBrush(mainData.Settings.SectionSettings.SectionLineColor), 1);
					break;
			}
		}

		/// <summary>
		/// Repaints the last rendered bitmap at the origin without redrawing; does nothing until
		/// DrawOffScreen has produced a bitmap.
		/// </summary>
		public void RefreshOffScreen(Graphics g)
		{
			if (OffscreenBitmap != null)
			{
				g.DrawImageUnscaled(OffscreenBitmap, 0, 0);
			}
		}

		/// <summary>
		/// Renders into the cached bitmap and reuses it while the size matches, so repeated
		/// repaints at the same size do not allocate.
		/// </summary>
		private void DrawOffScreen(Rectangle DrawingRectangle, SectionControl.ElementSegmentCollection ElementSegments, SectionControl.TreeInsertCollection Trees, MainDataStructure mainData)
		{
			// A Bitmap cannot have a zero dimension, so a collapsed control returns before any
			// allocation and leaves the previous bitmap, if any, in place for RefreshOffScreen.
			if (DrawingRectangle.Width < 1 || DrawingRectangle.Height < 1)
			{
				return;
			}
			if (OffscreenBitmap == null)
			{
				OffscreenBitmap = new System.Drawing.Bitmap(DrawingRectangle.Width, DrawingRectangle.Height);
			}
			// Resizing discards the old bitmap; the new one starts blank and Draw fills it,
			// because Draw first paints its rectangle white.
			if (OffscreenBitmap.Width != DrawingRectangle.Width || OffscreenBitmap.Height != DrawingRectangle.Height)
			{
				OffscreenBitmap.Dispose();
				OffscreenBitmap = new System.Drawing.Bitmap(DrawingRectangle.Width, DrawingRectangle.Height);
			}
			Graphics OffscreenGraphics = System.Drawing.Graphics.FromImage(OffscreenBitmap);
			Draw(OffscreenGraphics, DrawingRectangle, ElementSegments, Trees, mainData);
			OffscreenGraphics.Dispose();
		}

		/// <summary>
		/// Draw places content at DrawingRectangle's own X and Y inside a bitmap that is only Width
		/// by Height, and the result is copied to the origin, so this expects DrawingRectangle to
		/// start at 0,0.
		/// </summary>
		public void DrawOffScreen(Graphics g, Rectangle DrawingRectangle, SectionControl.ElementSegmentCollection ElementSegments, SectionControl.TreeInsertCollection Trees, MainDataStructure mainData)
		{
			DrawOffScreen(DrawingRectangle, ElementSegments, Trees, mainData);
			// The null check covers a first call with a collapsed size, when no bitmap exists yet.
			if (OffscreenBitmap != null)
			{
				g.DrawImageUnscaled(OffscreenBitmap, 0, 0, DrawingRectangle.Width, DrawingRectangle.Height);
			}
		}

		// *************************************************************
		// Printing
		// *************************************************************

		public void DrawPrintPreview(Graphics g, Size DrawingSize, PaperSize PaperSize, Rectangle PageBounds, Margins PageMargins, bool isLandscape, SectionControl.ElementSegmentCollection ElementSegments, SectionControl.TreeInsertCollection Trees, MainDataStructure mainData, bool isImperial)
		{
			// Fixed 10-pixel gap kept on every side between the control edge and the drawn page.
			int i = 10;
			int j = 10;
			// PaperSize is in hundredths of an inch; multiplying by 2.54 * 0.01 / 100 = 0.000254
			// gives metres, e.g. 850 becomes about 0.216. Only ratios matter here, because
			// everything is rescaled to the control.
			double H = 2.54 * 0.01 / 100 * (double)PaperSize.Height;
			double W = 2.54 * 0.01 / 100 * (double)PaperSize.Width;
			// Landscape swaps paper width and height; the second line is the same conversion
			// written in a different order.
			if (isLandscape)
			{
				W = H;
				H = 2.54 * 0.01 * (double)PaperSize.Width / 100;
			}
			// Largest scale at which the whole page fits inside the gaps, set by the tighter axis,
			// e.g. control 420 by 620 and page 0.216 by 0.279 give min(600/0.279, 400/0.216) ≈
			// min(2151, 1852) = 1852.
			double PageToControlScale = Math.Min((DrawingSize.Height - j * 2) / H, (DrawingSize.Width - i * 2) / W);
			double PageTopMarginIn = 2.54 * 0.01 / 100 * (double)PageMargins.Top;
			double PageBottomMargin = 2.54 * 0.01 / 100 * (double)PageMargins.Bottom;
			double PageLeftMargin = 2.54 * 0.01 / 100 * (double)PageMargins.Left;
			double PageRightMargin = 2.54 * 0.01 / 100 * (double)PageMargins.Right;
			// Centres the scaled page in the control on both axes; the casts truncate to whole
			// pixels.
			int PageOffsetX = (int)((DrawingSize.Width - W * PageToControlScale) / 2);
			int PageOffsetY = (int)((DrawingSize.Height - H * PageToControlScale) / 2);

			// Clears only the visible clip area, so parts of g outside the clip stay untouched.
			g.FillRectangle(Brushes.White, g.VisibleClipBounds);
			// The full page, including titles and border, is rendered through DrawPrint at page
			// resolution and then shrunk; this also updates PrintToPageScale as a side effect.
			DrawPrintOffscreen(PageBounds, PageMargins, ElementSegments, Trees, mainData, isImperial);
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
			// Stretches the page bitmap into the page rectangle with bilinear filtering, using a
			// source rectangle inset by half a pixel and one pixel smaller in each dimension.
			g.DrawImage(OffscreenBitmapPrint,
				new RectangleF(PageOffsetX, PageOffsetY, (int)(W * PageToControlScale), (int)(H * PageToControlScale)),
				new RectangleF(0.5f, 0.5f, OffscreenBitmapPrint.Width - 1, OffscreenBitmapPrint.Height - 1),
				GraphicsUnit.Pixel);

			Pen dashPen = new Pen(Brushes.Black, 1);
			dashPen.DashStyle = DashStyle.Dash;

			// Dashed rectangle marks the printable area inside the margins, converted with the
			// same factor and scale as the page.
			g.DrawRectangle(dashPen, PageOffsetX + (int)(PageLeftMargin * PageToControlScale), PageOffsetY + (int)(PageTopMarginIn * PageToControlScale), (int)((W - PageLeftMargin - PageRightMargin) * PageToControlScale), (int)((H - PageTopMarginIn - PageBottomMargin) * PageToControlScale));

			Pen outerPen = Pens.Black;
			// Solid outline marks the paper edge.
			g.DrawRectangle(outerPen, PageOffsetX, PageOffsetY, (int)(W * PageToControlScale), (int)(H * PageToControlScale));

			dashPen.Dispose();
		}

		/// <summary>
		/// Titles reserve height at the top or bottom of the frame depending on alignment, and the
		/// profile is drawn through Draw in the remaining space under a translation and clip.
		/// Titles, scale bar and border are then drawn in page coordinates. DrawingScale is
		/// replaced for the page and the screen value is restored at the end.
		/// </summary>
		public void DrawPrint(Graphics g, Rectangle PageBounds, Margins PageMargins, SectionControl.ElementSegmentCollection ElementSegments, SectionControl.TreeInsertCollection Trees, MainDataStructure mainData, bool isImperial)
		{
			// Each non-blank trimmed title adds its measured height plus 10 percent spacing, the
			// same step used when the titles are drawn below.
			float titleHeight = 0;
			if (mainData.Settings.PrintSettings.DrawingPrintAddTitle)
			{
				if (mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim() != "")
				{
					titleHeight += Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1).Height * 1.1f;
				}
				if (mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim() != "")
				{
					titleHeight += Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2).Height * 1.1f;
				}
				if (mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim() != "")
				{
					titleHeight += Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3).Height * 1.1f;
				}
			}

			// Both factors are 1, so margins and frame are used in g's own units without change.
			float horizontalScale = 1;
			float verticalScale = 1;

			int PageLeftMargin = (int)Math.Round(horizontalScale * PageMargins.Left);
			int PageTopMargin = (int)Math.Round(verticalScale * PageMargins.Top);
			// Frame is the page minus the margins, e.g. width 850 with 50 on each side gives 750.
			int FrameWidth = (int)Math.Round(horizontalScale * (PageBounds.Width - PageMargins.Left - PageMargins.Right));
			int FrameHeight = (int)Math.Round(verticalScale * (PageBounds.Height - PageMargins.Top - PageMargins.Bottom));

			// When the titles alone fill the frame there is no room for the profile. This return
			// happens before DrawingScale is changed, so nothing needs restoring.
			if (titleHeight >= FrameHeight)
			{
				return;
			}

			// Local rectangle at the origin; the page offset comes from the transform below, not
			// from moving the rectangle.
			Rectangle DrawingRectangle = new Rectangle(0, 0, FrameWidth, FrameHeight - (int)titleHeight);

			// Saved so the screen view comes back unchanged at the end of the method.
			float ScreenDrawingScale = DrawingScale;
			float length = Vector3.Distance(mainData.Settings.SectionSettings.SectionFromPosition, mainData.Settings.SectionSettings.SectionToPosition);
			// Fit to page spreads the section line across the frame width, e.g. 750 units over a
			// 40 m section gives 18.75 units per metre. A zero-length section keeps the screen
			// scale.
			if (length > 0)
			{
				DrawingScale = DrawingRectangle.Width / length;
			}

			// Because DrawingRectangle.Width equals FrameWidth, this reduces to 1 / (DrawingScale
			// * 0.000254). It is computed before any fixed print scale below overrides
			// DrawingScale.
			PrintToPageScale = DrawingRectangle.Width / (DrawingScale * FrameWidth * 2.54e-2f * 0.01f);

			if (!mainData.Settings.PrintSettings.DrawingFitToPage)
			{
				// At a fixed scale 1:N, length becomes the world distance the frame covers at that
				// scale, and DrawingScale reduces to 1 / (N * 0.000254), e.g. N = 100 gives about
				// 39.4 units per metre. A zero or negative N keeps the fit-to-page value.
				if (mainData.Settings.PrintSettings.DrawingPrintScale > 0)
				{
					length = (float)(mainData.Settings.PrintSettings.DrawingPrintScale * FrameWidth * 0.000254f);
					DrawingScale = FrameWidth / length;
				}
			}

			System.Drawing.Drawing2D.Matrix t;
			// Alignment 0 puts titles above the drawing, so the drawing is shifted down by the
			// title height; any other index draws it at the frame top with the titles below.
			if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
			{
				t = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, PageLeftMargin, PageTopMargin + (int)titleHeight);
			}
			else
			{
				t = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, PageLeftMargin, PageTopMargin);
			}
			g.Transform = t;
			// The clip is set after the transform, so its rectangle is in translated coordinates
			// and matches DrawingRectangle on the page, keeping an enlarged profile inside its
			// area.
			g.Clip = new Region(new Rectangle(0, 0, DrawingRectangle.Width, DrawingRectangle.Height));
			Draw(g, DrawingRectangle, ElementSegments, Trees, mainData);
			// The transform returns to identity, and the clip is widened from the page origin to
			// 100 units past the frame's right and bottom edges. This lets titles, scale bar and
			// border, drawn in page coordinates, reach outside the drawing area.
			t = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, 0, 0);
			g.Transform = t;
			g.Clip = new Region(new Rectangle(0, 0, FrameWidth + PageLeftMargin + 100, FrameHeight + PageTopMargin + 100));

			int DrawingPrintY;
			// Titles start 2 units below either the frame top (alignment 0) or the bottom of the
			// drawing area, and each title moves the next one down by its height times 1.1.
			if (mainData.Settings.PrintSettings.DrawingPrintAddTitle)
			{
				if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
				{
					DrawingPrintY = PageTopMargin + 2;
				}
				else
				{
					DrawingPrintY = PageTopMargin + FrameHeight - (int)titleHeight + 2;
				}
				SizeF stringSize;
				if (mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim() != "")
				{
					stringSize = Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1);
					if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
					{
						// Alignment 0 centres each title on the frame; otherwise the title's right
						// edge meets the frame's right edge.
						g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor1), (int)(PageLeftMargin + 0.5 * FrameWidth - stringSize.Width * 0.5), DrawingPrintY);
					}
					else
					{
						g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle1.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont1, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor1), (int)(PageLeftMargin + FrameWidth - stringSize.Width), DrawingPrintY);
					}
					DrawingPrintY += (int)(stringSize.Height * 1.1f);
				}
				if (mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim() != "")
				{
					stringSize = Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2);
					if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
					{
						g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor2), (int)(PageLeftMargin + 0.5 * FrameWidth - stringSize.Width * 0.5), DrawingPrintY);
					}
					else
					{
						g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle2.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont2, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor2), (int)(PageLeftMargin + FrameWidth - stringSize.Width), DrawingPrintY);
					}
					DrawingPrintY += (int)(stringSize.Height * 1.1f);
				}
				if (mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim() != "")
				{
					stringSize = Strings.GetStringSize(g, mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3);
					if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
					{
						g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor3), (int)(PageLeftMargin + 0.5 * FrameWidth - stringSize.Width * 0.5), DrawingPrintY);
					}
					else
					{
						g.DrawString(mainData.Settings.PrintSettings.DrawingPrintTitle3.Trim(), mainData.Settings.PrintSettings.DrawingPrintFont3, new SolidBrush(mainData.Settings.PrintSettings.DrawingPrintColor3), (int)(PageLeftMargin + FrameWidth - stringSize.Width), DrawingPrintY);
					}
					DrawingPrintY += (int)(stringSize.Height * 1.1f);
				}
			}

			if (mainData.Settings.SectionSettings.SectionShowScale)
			{
				// The bar needs a 20-unit strip, so it is skipped when the drawing area is 20
				// units high or less. It sits 22 units above the bottom of the drawing area, just
				// above the titles when they are below, and is inset 5 units on each side.
				if (FrameHeight - (int)titleHeight > 20)
				{
					// World width that the frame covers at the current print scale, passed to the
					// scale bar together with that scale.
					double w1 = FrameWidth / DrawingScale;
					if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
					{
						DrawingPrintY = PageTopMargin + FrameHeight - 22;
					}
					else
					{
						DrawingPrintY = PageTopMargin + FrameHeight - (int)titleHeight - 22;
					}
					aScaleView.Draw(g, new Rectangle(5 + PageLeftMargin, DrawingPrintY, FrameWidth - 10, 20), DrawingScale, w1, isImperial);
				}
			}

			if (mainData.Settings.PrintSettings.DrawingPrintAddBorder)
			{
				// The border is inset by half its line width so the stroke stays within the frame.
				// With titles on top it starts below them, and in either alignment its height
				// excludes the title band.
				Pen BorderPen = new Pen(mainData.Settings.PrintSettings.DrawingPrintBorderColor, mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth);
				if (mainData.Settings.PrintSettings.DrawingPrintAlignmentIndex == 0)
				{
					g.DrawRectangle(BorderPen, (int)(PageLeftMargin + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5), (int)(PageTopMargin + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5 + titleHeight), FrameWidth - (int)(mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth), FrameHeight - (int)mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth - (int)titleHeight);
				}
				else
				{
					g.DrawRectangle(BorderPen, (int)(PageLeftMargin + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5), (int)(PageTopMargin + mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth * 0.5), FrameWidth - (int)(mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth), FrameHeight - (int)mainData.Settings.PrintSettings.DrawingPrintBorderLineWidth - (int)titleHeight);
				}

				BorderPen.Dispose();
			}
			// Restores the screen scale saved at the start; PrintToPageScale keeps its print
			// value.
			DrawingScale = ScreenDrawingScale;
		}

		/// <summary>
		/// Renders a full page for the preview by calling DrawPrint on a white bitmap with one
		/// pixel per page unit; the bitmap is reused while PageBounds keeps its size.
		/// </summary>
		private void DrawPrintOffscreen(Rectangle PageBounds, Margins PageMargins, SectionControl.ElementSegmentCollection ElementSegments, SectionControl.TreeInsertCollection Trees, MainDataStructure mainData, bool isImperial)
		{
			int pageWidth = PageBounds.Width;
			int pageHeight = PageBounds.Height;
			if (OffscreenBitmapPrint == null)
			{
				OffscreenBitmapPrint = new Bitmap(pageWidth, pageHeight);
			}
			if (OffscreenBitmapPrint.Width != pageWidth || OffscreenBitmapPrint.Height != pageHeight)
			{
				OffscreenBitmapPrint.Dispose();
				OffscreenBitmapPrint = new Bitmap(pageWidth, pageHeight);
			}
			Graphics printOffscreenGraphics = Graphics.FromImage(OffscreenBitmapPrint);
			printOffscreenGraphics.FillRectangle(Brushes.White, new Rectangle(0, 0, pageWidth, pageHeight));
			DrawPrint(printOffscreenGraphics, PageBounds, PageMargins, ElementSegments, Trees, mainData, isImperial);
			printOffscreenGraphics.Dispose();
		}

		/// <summary>
		/// Fills DrawingRectangle white, then draws the profile and its objects. When there are no
		/// segments, no settings, or a section whose ends coincide, it shows a two-line prompt
		/// instead.
		/// </summary>
		public void Draw(Graphics g, Rectangle DrawingRectangle, SectionControl.ElementSegmentCollection ElementSegments, SectionControl.TreeInsertCollection Trees, MainDataStructure mainData)
		{
			g.FillRectangle(Brushes.White, DrawingRectangle);

			SectionControl.ElementSegment[] OrderedElementSegments;
			float[] OrderedDistances;
			Vector3 DrawingDirection;
			int x0, x1, y0, y1, yBase;
			ArrayList xy;

			if (ElementSegments == null || mainData == null || mainData.Settings.SectionSettings.SectionFromPosition == mainData.Settings.SectionSettings.SectionToPosition)
			{
				string s = "No cross-section defined.";
				SizeF szF = g.MeasureString(s, aFont);
				g.DrawString(s, aFont, Brushes.Black, DrawingRectangle.X + 0.5f * DrawingRectangle.Width - 0.5f * szF.Width, DrawingRectangle.Y + 0.5f * DrawingRectangle.Height - 0.5f * szF.Height);
				s = "Click on 'Draw Section Line' to define one.";
				szF = g.MeasureString(s, aFont);
				// The second line sits 15 units below the first, and both are centred on the
				// rectangle.
				g.DrawString(s, aFont, Brushes.Black, DrawingRectangle.X + 0.5f * DrawingRectangle.Width - 0.5f * szF.Width, 15 + DrawingRectangle.Y + 0.5f * DrawingRectangle.Height - 0.5f * szF.Height);
				return;
			}

			SetPens(mainData);

			OrderedElementSegments = new SectionControl.ElementSegment[ElementSegments.Count];
			OrderedDistances = new float[ElementSegments.Count];
			// Horizontal axis of the view: the section direction flattened to plan and normalised,
			// so heights never affect x.
			DrawingDirection = Vector3.Subtract(mainData.Settings.SectionSettings.SectionToPosition, mainData.Settings.SectionSettings.SectionFromPosition);
			DrawingDirection.Z = 0;
			DrawingDirection.Normalize();
			// Ground line at 70 percent of the height, leaving the lower 30 percent for shading,
			// e.g. a rectangle from 0 to 200 gives yBase 140.
			yBase = (int)(DrawingRectangle.Bottom - 0.3 * DrawingRectangle.Height);
			for (int i = 0; i <= ElementSegments.Count - 1; i++)
			{
				OrderedElementSegments[i] = ElementSegments[i];
				// Sort key is the signed distance of each segment's start along the section,
				// measured from SectionFromPosition; Array.Sort with two arrays reorders the
				// segments by these keys from left to right.
				OrderedDistances[i] = Vector3.Dot(Vector3.Subtract(ElementSegments[i].fromPosition, mainData.Settings.SectionSettings.SectionFromPosition), DrawingDirection);
			}
			Array.Sort(OrderedDistances, OrderedElementSegments);

			xy = new ArrayList();

			PointMiddleWorld.Z = 0;

			g.SmoothingMode = SmoothingMode.None;

			for (int i = 0; i <= ElementSegments.Count - 1; i++)
			{
				// Screen x is the rectangle's centre plus the along-section offset from
				// PointMiddleWorld times DrawingScale, e.g. centre 200, offset 3 and scale 10 give
				// 230.
				x0 = (int)(DrawingRectangle.Left + 0.5 * DrawingRectangle.Width) + (int)(Vector3.Dot(Vector3.Subtract(OrderedElementSegments[i].fromPosition, PointMiddleWorld), DrawingDirection) * DrawingScale);
				x1 = (int)(DrawingRectangle.Left + 0.5 * DrawingRectangle.Width) + (int)(Vector3.Dot(Vector3.Subtract(OrderedElementSegments[i].toPosition, PointMiddleWorld), DrawingDirection) * DrawingScale);
				float h = 0;
				// Unless routes are flattened, the route section height is added to both end
				// heights of the segment.
				if (!mainData.Settings.SectionSettings.SectionFlattenRoutes)
				{
					h = OrderedElementSegments[i].HeightRouteSeciton;
				}
				// y grows downward, so heights are subtracted from the ground line, e.g. yBase
				// 140, height 0.15 and scale 100 give 125.
				y0 = (int)(DrawingRectangle.Bottom - 0.3 * DrawingRectangle.Height) - (int)((OrderedElementSegments[i].HeightFrom + h) * DrawingScale);
				y1 = (int)(DrawingRectangle.Bottom - 0.3 * DrawingRectangle.Height) - (int)((OrderedElementSegments[i].HeightTo + h) * DrawingScale);
				// Only segments that overlap the rectangle horizontally add points to the profile.
				if (x1 > DrawingRectangle.Left && x0 <= DrawingRectangle.Right)
				{
					// Builds one outline from left to right. The first visible segment starting
					// inside the rectangle is preceded by ground from the left edge. A later
					// segment drops to ground at its start when the previous one ended more than
					// about 0.03 plan units away (squared 0.001) or had no plan length, so gaps
					// run along the ground line.
					if (x0 > DrawingRectangle.X)
					{
						if (xy.Count == 0)
						{
							xy.Add(new Point(DrawingRectangle.Left, yBase));
							xy.Add(new Point(x0, yBase));
						}
						else if (Distances.LengthSquared2D(Vector3.Subtract(OrderedElementSegments[i - 1].toPosition, OrderedElementSegments[i].fromPosition)) > 0.001 || Distances.LengthSquared2D(Vector3.Subtract(OrderedElementSegments[i - 1].fromPosition, OrderedElementSegments[i - 1].toPosition)) < 0.001)
						{
							xy.Add(new Point(x0, yBase));
						}
					}

					xy.Add(new Point(x0, y0));
					xy.Add(new Point(x1, y1));

					// Mirrors the rule above at the segment end. After the last segment, or when
					// the next segment starts beyond the right edge, the outline drops to ground
					// and runs to the right edge. A plan gap to the next segment, or a next
					// segment with no plan length, drops the outline to ground at x1.
					if (x1 < DrawingRectangle.Right)
					{
						if (i == OrderedElementSegments.Length - 1)
						{
							xy.Add(new Point(x1, yBase));
							xy.Add(new Point(DrawingRectangle.Right, yBase));
						}
						else if ((int)(DrawingRectangle.Left + 0.5 * DrawingRectangle.Width) + (int)(Vector3.Dot(Vector3.Subtract(OrderedElementSegments[i + 1].fromPosition, PointMiddleWorld), DrawingDirection) * DrawingScale) >= DrawingRectangle.Right)
						{
							xy.Add(new Point(x1, yBase));
							xy.Add(new Point(DrawingRectangle.Right, yBase));
						}
						else if (Distances.LengthSquared2D(Vector3.Subtract(OrderedElementSegments[i].toPosition, OrderedElementSegments[i + 1].fromPosition)) > 0.001 || Distances.LengthSquared2D(Vector3.Subtract(OrderedElementSegments[i + 1].fromPosition, OrderedElementSegments[i + 1].toPosition)) < 0.001)
						{
							xy.Add(new Point(x1, yBase));
						}
					}
				}
			}

			// With nothing visible the profile becomes a flat ground line across the rectangle, so
			// neither path is empty.
			if (xy.Count <= 0)
			{
				xy.Add(new Point(DrawingRectangle.Right, (int)(DrawingRectangle.Bottom - 0.3 * DrawingRectangle.Height)));
				xy.Add(new Point(DrawingRectangle.Left, (int)(DrawingRectangle.Bottom - 0.3 * DrawingRectangle.Height)));
			}

			PointF[] q;
			q = new PointF[xy.Count];
			byte[] p;
			p = new byte[xy.Count];
			// Every point is a plain line point, so gp is an open polyline used only for the
			// profile stroke.
			byte poslineto = (byte)PathPointType.Line;

			for (int i = 0; i <= xy.Count - 1; i++)
			{
				q[i] = new PointF(((System.Drawing.Point)xy[i]).X, ((System.Drawing.Point)xy[i]).Y);
				p[i] = poslineto;
			}

			GraphicsPath gp = new GraphicsPath(q, p);

			// Repeats the outline and adds three points: down to the shading depth at the right
			// edge, across to the left edge, and back to the first point. Together they form the
			// area filled below the profile.
			q = new PointF[xy.Count + 3];
			p = new byte[xy.Count + 3];

			for (int i = 0; i <= xy.Count - 1; i++)
			{
				q[i] = new PointF(((System.Drawing.Point)xy[i]).X, ((System.Drawing.Point)xy[i]).Y);
				p[i] = poslineto;
			}
			// Shading depth runs from the ground line at 0 percent to the rectangle bottom at 100
			// percent, e.g. yBase 140, bottom 200 and 50 percent give 170.
			int sy = (int)(yBase + (DrawingRectangle.Bottom - yBase) * mainData.Settings.SectionSettings.SectionExtendShading * 0.01);
			q[xy.Count] = new PointF(DrawingRectangle.Right, sy);
			q[xy.Count + 1] = new PointF(DrawingRectangle.Left, sy);
			q[xy.Count + 2] = q[0];
			p[xy.Count] = poslineto;
			p[xy.Count + 1] = poslineto;
			p[xy.Count + 2] = poslineto;

			// Uses the solid shading colour unless SectionHatchStyle equals the name of a
			// HatchStyle value, in which case a black hatch on the shading colour is used.
			Brush b = new SolidBrush(mainData.Settings.SectionSettings.SectionShadingColor);
			foreach (HatchStyle PossibleStyle in Enum.GetValues(typeof(HatchStyle)))
			{
				if (Enum.GetName(typeof(HatchStyle), PossibleStyle) == mainData.Settings.SectionSettings.SectionHatchStyle)
				{
					b = new HatchBrush(PossibleStyle, System.Drawing.Color.Black, mainData.Settings.SectionSettings.SectionShadingColor);
				}
			}
			GraphicsPath gp2 = new GraphicsPath(q, p);

			// The fill is drawn first with smoothing off, and the outline is then stroked over it
			// with the chosen smoothing.
			g.FillPath(b, gp2);

			if (mainData.Settings.SectionSettings.SectionUseSmoothing)
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
			}
			else
			{
				g.SmoothingMode = SmoothingMode.None;
			}
			g.DrawPath(aSectionPen, gp);

			int count;
			// Width in world units given to each pedestrian slot.
			double ms = 1.5;
			for (int i = 0; i <= ElementSegments.Count - 1; i++)
			{
				x0 = (int)(DrawingRectangle.Left + 0.5 * DrawingRectangle.Width) + (int)(Vector3.Dot(Vector3.Subtract(OrderedElementSegments[i].fromPosition, PointMiddleWorld), DrawingDirection) * DrawingScale);
				x1 = (int)(DrawingRectangle.Left + 0.5 * DrawingRectangle.Width) + (int)(Vector3.Dot(Vector3.Subtract(OrderedElementSegments[i].toPosition, PointMiddleWorld), DrawingDirection) * DrawingScale);

				float h = 0;
				if (!mainData.Settings.SectionSettings.SectionFlattenRoutes)
				{
					h = OrderedElementSegments[i].HeightRouteSeciton;
				}
				y0 = (int)(DrawingRectangle.Bottom - 0.3 * DrawingRectangle.Height) - (int)((OrderedElementSegments[i].HeightFrom + h) * DrawingScale);
				y1 = (int)(DrawingRectangle.Bottom - 0.3 * DrawingRectangle.Height) - (int)((OrderedElementSegments[i].HeightTo + h) * DrawingScale);

				// Objects are placed only for segments that belong to a route section, which is
				// looked up by route ID and section index.
				if (x1 >= DrawingRectangle.Left && x0 <= DrawingRectangle.Right && OrderedElementSegments[i].RouteID >= 0 && OrderedElementSegments[i].iRouteSectionIndex >= 0)
				{
					RouteData aRouteData = mainData.Routes.GetRouteFromID(OrderedElementSegments[i].RouteID);
					RouteSectionData aRouteSectionData = mainData.Routes.GetRouteFromID(OrderedElementSegments[i].RouteID)[OrderedElementSegments[i].iRouteSectionIndex];

					if (mainData.Settings.SectionSettings.SectionShowVehicles)
					{
						if ((aRouteSectionData.Type == RouteSectionType.Carriageway) || (aRouteSectionData.Type == RouteSectionType.BusLane))
						{
							// One vehicle per full 3 units of lane width, e.g. 7.5 gives 2, placed
							// at the centres of equal slots along the segment, a quarter and three
							// quarters of the way. When IsTravelDirectionAway is true the back
							// view is drawn, otherwise the front.
							count = (int)(Math.Floor(aRouteSectionData.Width / 3d));
							for (int j = 0; j <= count - 1; j++)
							{
								int mx = (int)(x0 + (j + 0.5) * (x1 - x0) / count);
								int my = (int)(y0 + (j + 0.5) * (y1 - y0) / count);
								if (aRouteSectionData.Type == RouteSectionData.RouteSectionType.Carriageway)
								{
									if (aRouteData.IsTravelDirectionAway(OrderedElementSegments[i].iRouteSectionIndex))
									{
										aObjectsView.DrawCarBack(g, aObjectsPen, mx, my, DrawingScale);
									}
									else
									{
										aObjectsView.DrawCarFront(g, aObjectsPen, mx, my, DrawingScale);
									}
								}
								else
								{
									if (aRouteData.IsTravelDirectionAway(OrderedElementSegments[i].iRouteSectionIndex))
									{
										aObjectsView.DrawBusBack(g, aObjectsPen, mx, my, DrawingScale);
									}
									else
									{
										aObjectsView.DrawBusFront(g, aObjectsPen, mx, my, DrawingScale);
									}
								}
							}
						}
					}
					if (mainData.Settings.SectionSettings.SectionShowPedestrians && aRouteSectionData.Type == RouteSectionData.RouteSectionType.Pavement)
					{
						// One pedestrian slot per 1.5 units, e.g. width 4 gives 2. With trees
						// enabled, slot count / 2 + 1, clamped to the last slot, holds a tree
						// instead: count 5 puts it at index 3, count 2 at index 1. A pavement too
						// narrow for anyone still gets one slot so its tree appears; without trees
						// the index is -1 and matches no slot.
						count = (int)(Math.Floor(aRouteSectionData.Width / ms));
						if (count > 0 || (mainData.Settings.SectionSettings.SectionShowTrees && aRouteSectionData.TreesEnabled))
						{
							int iTreeIndex = -1;
							if (mainData.Settings.SectionSettings.SectionShowTrees && aRouteSectionData.TreesEnabled)
							{
								iTreeIndex = count / 2 + 1;
							}
							count = Math.Max(count, 1);
							iTreeIndex = Math.Min(count - 1, iTreeIndex);
							// Each pass fills up to three slots in turn with a man, a woman and a
							// child, so the figures repeat in that order across the pavement; the
							// tree replaces whichever figure falls on its slot.
							for (int j = 0; j <= count - 1; j++)
							{
								int mx = (int)(x0 + (j + 0.5) * (x1 - x0) / count);
								int my = (int)(y0 + (j + 0.5) * (y1 - y0) / count);
								if (j == iTreeIndex)
								{
									aObjectsView.DrawTree(g, mx, my, mainData.Settings.SectionSettings.SectionTreeShading, DrawingScale, aObjectsPen, aRouteSectionData.TreesTrunkWidth, aRouteSectionData.TreesTrunkHeight, aRouteSectionData.TreesCanopyWidth, (aRouteSectionData.TreesHeight - aRouteSectionData.TreesTrunkHeight), aRouteSectionData.TreesTrunkColor, aRouteSectionData.TreesCanopyColor);
								}
								else
								{
									aObjectsView.DrawMan(g, aObjectsPen, mx, my, DrawingScale);
								}
								j++;
								if (j < count)
								{
									mx = (int)(x0 + (j + 0.5) * (x1 - x0) / count);
									my = (int)(y0 + (j + 0.5) * (y1 - y0) / count);
									if (j == iTreeIndex)
									{
										aObjectsView.DrawTree(g, mx, my, mainData.Settings.SectionSettings.SectionTreeShading, DrawingScale, aObjectsPen, aRouteSectionData.TreesTrunkWidth, aRouteSectionData.TreesTrunkHeight, aRouteSectionData.TreesCanopyWidth, (aRouteSectionData.TreesHeight - aRouteSectionData.TreesTrunkHeight), aRouteSectionData.TreesTrunkColor, aRouteSectionData.TreesCanopyColor);
									}
									else
									{
										aObjectsView.DrawWoman(g, aObjectsPen, mx, my, DrawingScale);
									}
								}
								j++;
								if (j < count)
								{
									mx = (int)(x0 + (j + 0.5) * (x1 - x0) / count);
									my = (int)(y0 + (j + 0.5) * (y1 - y0) / count);
									if (j == iTreeIndex)
									{
										aObjectsView.DrawTree(g, mx, my, mainData.Settings.SectionSettings.SectionTreeShading, DrawingScale, aObjectsPen, aRouteSectionData.TreesTrunkWidth, aRouteSectionData.TreesTrunkHeight, aRouteSectionData.TreesCanopyWidth, (aRouteSectionData.TreesHeight - aRouteSectionData.TreesTrunkHeight), aRouteSectionData.TreesTrunkColor, aRouteSectionData.TreesCanopyColor);
									}
									else
									{
										aObjectsView.DrawChild(g, aObjectsPen, mx, my, DrawingScale);
									}
								}
							}
						}
					}
					if (mainData.Settings.SectionSettings.SectionShowTrees)
					{
						// Reservations, and pavements whose pedestrians are hidden, get one tree
						// at the segment midpoint. Pavements with pedestrians shown already placed
						// their tree in the slot loop, so no tree is drawn twice.
						if ((aRouteSectionData.Type == RouteSectionData.RouteSectionType.Reservation) || ((aRouteSectionData.Type == RouteSectionData.RouteSectionType.Pavement) && !mainData.Settings.SectionSettings.SectionShowPedestrians))
						{
							if (aRouteSectionData.TreesEnabled)
							{
								int mx = (int)(0.5 * (x0 + x1));
								int my1 = (int)(0.5 * (y0 + y1));
								aObjectsView.DrawTree(g, mx, my1, mainData.Settings.SectionSettings.SectionTreeShading, DrawingScale, aObjectsPen, aRouteSectionData.TreesTrunkWidth, aRouteSectionData.TreesTrunkHeight, aRouteSectionData.TreesCanopyWidth, (aRouteSectionData.TreesHeight - aRouteSectionData.TreesTrunkHeight), aRouteSectionData.TreesTrunkColor, aRouteSectionData.TreesCanopyColor);
							}
						}
					}
				}
			}

			// Separately inserted trees use their own Z directly against the ground line, without
			// segment or route section heights and regardless of flattening.
			for (int i = 0; i <= Trees.Count - 1; i++)
			{
				//X
				x0 = (int)(DrawingRectangle.Left + 0.5 * DrawingRectangle.Width) + (int)(Vector3.Dot(Vector3.Subtract(Trees[i].TreePosition, PointMiddleWorld), DrawingDirection) * DrawingScale);
				//Z
				y0 = (int)(DrawingRectangle.Bottom - 0.3 * DrawingRectangle.Height) - (int)(Trees[i].TreePosition.Z * DrawingScale);

				aObjectsView.DrawTree(g, x0, y0, mainData.Settings.SectionSettings.SectionTreeShading, DrawingScale, aObjectsPen, Trees[i].aTree);
			}

			// The two labels differ by 180 degrees. The right one comes from the angle of the
			// drawing direction and the left one from its reverse, both adjusted by the north
			// azimuth. They are shown only when enabled and when both fit side by side.
			float drawingDirectionAngle = Angles.GetAngle(DrawingDirection);
			string s1 = Strings.GetStringFromOrientation((drawingDirectionAngle * 180f / Math.PI + 90 + 90 - mainData.Settings.CoordinateSettings.NorthAzimuth));
			string s2 = Strings.GetStringFromOrientation((drawingDirectionAngle * 180f / Math.PI - 90 + 90 - mainData.Settings.CoordinateSettings.NorthAzimuth));
			SizeF szS1 = g.MeasureString(s1, aFont);
			SizeF szS2 = g.MeasureString(s2, aFont);
			if (szS1.Width + szS2.Width < DrawingRectangle.Width && mainData.Settings.SectionSettings.SectionShowAzimuth)
			{
				g.DrawString(s1, aFont, Brushes.Black, DrawingRectangle.Left, DrawingRectangle.Top + 10);
				g.DrawString(s2, aFont, Brushes.Black, DrawingRectangle.Right - szS2.Width - 5, DrawingRectangle.Top + 10);
			}

			// Leaves g without smoothing whatever the setting, then disposes the paths and the
			// fill brush.
			g.SmoothingMode = SmoothingMode.None;

			gp2.Dispose();
			b.Dispose();
			gp.Dispose();
		}

	}
}
