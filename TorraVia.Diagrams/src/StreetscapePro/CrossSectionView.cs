/*
 * Draws a street cross-section from a RouteData into a rectangle of a Graphics surface. Draw
 * paints optional sun shadows first, then fills the buildings, offset strips and sections over
 * them, then draws pedestrians, trees and vehicles, and finally outlines every element. All
 * heights are measured from a common floor, HeightMin, which Draw stores in a field;
 * DrawPeopleAndTrees and DrawVehicles read that field, so they give correct results only after
 * Draw has set it. Horizontal positions are route distances times Scale, offset from the
 * rectangle's left edge, and vertical positions count up from its bottom edge.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using TorraVia.DataStructures.Routes;

namespace TorraVia.Diagrams.StreetscapePro
{
    /// <summary>
    /// Keeps the pens and white brush from construction so that each Draw call can reuse them.
    /// </summary>
    internal class CrossSectionView
    {
        /// <summary>
        /// Two-pixel outline pen, used unless the drawing rectangle is narrower than 200 pixels.
        /// </summary>
        private Pen aPen;
        /// <summary>
        /// One-pixel pen, used for outlines in narrow drawings and always for figures, trees and
        /// vehicles.
        /// </summary>
        private Pen aPen1;
        /// <summary>
        /// Dashed one-pixel pen, used for any top edge that has been clipped to the top of the
        /// drawing rectangle.
        /// </summary>
        private Pen aPen2;
        private Brush BrushEraser;
        /// <summary>
        /// Brush for the building being filled in the shadow pass; Draw sets it once for each side.
        /// </summary>
        private Brush aBrush;
        /// <summary>
        /// The lowest of zero, both building heights and every section height, so it is never above
        /// zero; subtracting it from each height lifts any surface below zero up to the bottom
        /// edge.
        /// </summary>
        private float HeightMin;
        /// <summary>
        /// Looked up only when shadows are drawn, so it must be assigned before Draw is called with
        /// shadows enabled.
        /// </summary>
        public ShadingTypeCollection Shadings;
        public bool Visible = true;

        public CrossSectionView()
        {
            aPen = new Pen(Color.Black, 2f);
            aPen1 = new Pen(Color.Black, 1f);
            aPen2 = new Pen(Color.Black, 1f);
            BrushEraser = new SolidBrush(Color.White);
            aPen2.DashStyle = DashStyle.Dash;
        }

        public void Draw(RouteData aRoute, Graphics g, Rectangle DrawingRectangle, double Scale, bool ShowPedestrians,
            bool ShowCars, bool ShowTrees, bool ShowTreesShaded)
        {
            Pen p = aPen;
            if (DrawingRectangle.Width < 200)
            {
                p = aPen1;
            }

            float h = 0F;
            float h0 = 0F;
            float hscore = 0.1F;
            // Half the height difference between the route ends, added to every section height:
            // ends at Z 10 and Z 14 give 12 - 10 = 2.
            float hbase = 0.5F * (aRoute.fromPosition.Z + aRoute.toPosition.Z) -
                          Math.Min(aRoute.fromPosition.Z, aRoute.toPosition.Z);
            HeightMin = 0F;
            // HeightMin starts at zero, so the floor is never raised above zero.
            HeightMin = Math.Min(Math.Min(HeightMin, aRoute.leftSide.statBuildingHeight), aRoute.rightSide.statBuildingHeight);
            for (int i = 0; i <= aRoute.Count - 1; i++)
            {
                HeightMin = Math.Min(HeightMin, aRoute[i].Height);
            }

            // Shadows need the sun strictly between horizon and zenith, where the tangent below is
            // neither zero nor infinite.
            if (aRoute.isShowShadow && aRoute.SunAltitude < 90 && aRoute.SunAltitude > 0)
            {
                // Horizontal shadow length across the section per unit of height. A sun at
                // altitude 45 and 90 degrees from the route orientation gives 1 / 1 = 1, so a 10 m
                // facade casts a 10 m shadow.
                double ShadowFactor = Math.Abs(Math.Sin(Math.PI * (aRoute.SunAzimuth - aRoute.Orientation) / 180) /
                                               Math.Tan(Math.PI * aRoute.SunAltitude / 180));
                // The shadow falls left when the sun azimuth minus the orientation lies in (0,
                // 180) or below -180, and right when it is 180 or more or lies in [-180, 0].
                bool ShadowOnLeftEnd = true;
                if (aRoute.SunAzimuth - aRoute.Orientation >= 180)
                {
                    ShadowOnLeftEnd = false;
                }
                else if (aRoute.SunAzimuth - aRoute.Orientation <= 0 && aRoute.SunAzimuth - aRoute.Orientation >= -180)
                {
                    ShadowOnLeftEnd = false;
                }

                Brush ShadowBrush = new SolidBrush(aRoute.ShadowColor);
                if (ShadowOnLeftEnd)
                {
                    // A left-falling shadow is cast from a section's left edge only by the first
                    // section or by a section higher than its left neighbour, because a flat or
                    // falling step has no face toward the left.
                    for (int i = 0; i <= aRoute.Count - 1; i++)
                    {
                        if (i == 0)
                        {
                            DropShadow(g, DrawingRectangle,
                                (int)(ShadowFactor * (hbase + aRoute[i].Height - HeightMin) * Scale),
                                ShadowOnLeftEnd, (int)(aRoute.XBarLeft(i) * Scale) + DrawingRectangle.Left,
                                (int)(Scale * (hbase + aRoute[i].Height - HeightMin)), ShadowBrush);
                        }
                        else if (aRoute[i].Height > aRoute[i - 1].Height)
                        {
                            DropShadow(g, DrawingRectangle,
                                (int)(ShadowFactor * (hbase + aRoute[i].Height - HeightMin) * Scale),
                                ShadowOnLeftEnd, (int)(aRoute.XBarLeft(i) * Scale) + DrawingRectangle.Left,
                                (int)(Scale * (hbase + aRoute[i].Height - HeightMin)), ShadowBrush);
                        }
                    }

                    // The right building casts from its left face, and the right offset strip at
                    // the fixed offset height casts from the end of the last section.
                    DropShadow(g, DrawingRectangle,
                        (int)(ShadowFactor * (aRoute.rightSide.statBuildingHeight - HeightMin) * Scale),
                        ShadowOnLeftEnd,
                        (int)((aRoute.XBarRight(aRoute.Count - 1) + aRoute.rightSide.buildingOffset) * Scale) +
                        DrawingRectangle.Left, (int)(Scale * (aRoute.rightSide.statBuildingHeight - HeightMin)),
                        ShadowBrush);
                    DropShadow(g, DrawingRectangle, (int)(ShadowFactor * (hscore - HeightMin) * Scale), ShadowOnLeftEnd,
                        (int)(aRoute.XBarRight(aRoute.Count - 1) * Scale) + DrawingRectangle.Left,
                        (int)(Scale * (hscore - HeightMin)), ShadowBrush);
                }
                else
                {
                    // Mirror of the left case: shadows are cast from right edges, by the last
                    // section or by a section higher than its right neighbour, then by the left
                    // building and the left offset strip.
                    for (int i = 0; i <= aRoute.Count - 1; i++)
                    {
                        if (i == aRoute.Count - 1)
                        {
                            DropShadow(g, DrawingRectangle,
                                (int)(ShadowFactor * (hbase + aRoute[i].Height - HeightMin) * Scale),
                                ShadowOnLeftEnd, (int)(aRoute.XBarRight(i) * Scale) + DrawingRectangle.Left,
                                (int)(Scale * (hbase + aRoute[i].Height - HeightMin)), ShadowBrush);
                        }
                        else if (aRoute[i].Height > aRoute[i + 1].Height)
                        {
                            DropShadow(g, DrawingRectangle,
                                (int)(ShadowFactor * (hbase + aRoute[i].Height - HeightMin) * Scale),
                                ShadowOnLeftEnd, (int)(aRoute.XBarRight(i) * Scale) + DrawingRectangle.Left,
                                (int)(Scale * (hbase + aRoute[i].Height - HeightMin)), ShadowBrush);
                        }
                    }

                    DropShadow(g, DrawingRectangle,
                        (int)(ShadowFactor * (aRoute.leftSide.statBuildingHeight - HeightMin) * Scale),
                        ShadowOnLeftEnd,
                        (int)((aRoute.XBarLeft(0) - aRoute.leftSide.buildingOffset) * Scale) + DrawingRectangle.Left,
                        (int)(Scale * (aRoute.leftSide.statBuildingHeight - HeightMin)), ShadowBrush);
                    DropShadow(g, DrawingRectangle, (int)(ShadowFactor * (hscore - HeightMin) * Scale), ShadowOnLeftEnd,
                        (int)(aRoute.XBarLeft(0) * Scale) + DrawingRectangle.Left, (int)(Scale * (hscore - HeightMin)),
                        ShadowBrush);
                }
                ShadowBrush.Dispose();

                // Shading brush for the left building, or a plain brush in its colour if the
                // lookup returns null. These fills cover the shadow wherever it lies inside a
                // building or below a section surface, so shadow remains only over open air.
                aBrush = Shadings.GetBrushFromName(aRoute.leftSide.buildingShading, aRoute.leftSide.buildingColor, Scale) ?? new SolidBrush(aRoute.leftSide.buildingColor);
                EraseSection(g, DrawingRectangle, 0F, aRoute.leftSide.statBuildingDepth,
                    aRoute.leftSide.statBuildingHeight - HeightMin, Scale, aBrush);
                EraseSection(g, DrawingRectangle, aRoute.XBarLeft(0) - aRoute.leftSide.buildingOffset,
                    aRoute.leftSide.buildingOffset, hscore - HeightMin, Scale, BrushEraser);
                for (int i = 0; i <= aRoute.Count - 1; i++)
                {
                    EraseSection(g, DrawingRectangle, aRoute.XBarLeft(i), aRoute[i].Width,
                        hbase + aRoute[i].Height - HeightMin, Scale, BrushEraser);
                }

                EraseSection(g, DrawingRectangle, aRoute.XBarRight(aRoute.Count - 1), aRoute.rightSide.buildingOffset,
                    hscore - HeightMin, Scale, BrushEraser);
                // A right building with no depth is filled white instead of shaded.
                if (aRoute.rightSide.statBuildingDepth > 0)
                {
                    aBrush = Shadings.GetBrushFromName(aRoute.rightSide.buildingShading, aRoute.rightSide.buildingColor, Scale) ?? new SolidBrush(aRoute.rightSide.buildingColor);
                }
                else
                {
                    aBrush = BrushEraser;
                }

                EraseSection(g, DrawingRectangle, aRoute.XBarRight(aRoute.Count - 1) + aRoute.rightSide.buildingOffset,
                    aRoute.rightSide.statBuildingDepth, aRoute.rightSide.statBuildingHeight - HeightMin, Scale, aBrush);
            }

            // Figures and vehicles come before the outlines, so the outlines are drawn over them.
            if (ShowPedestrians | ShowTrees)
            {
                DrawPeopleAndTrees(aRoute, g, DrawingRectangle, Scale, aPen1, ShowTrees, ShowPedestrians, ShowTreesShaded);
            }

            if (ShowCars)
            {
                DrawVehicles(aRoute, g, DrawingRectangle, Scale, aPen1);
            }

            // The left building's right neighbour is the offset strip height, or the first
            // section's top when there is no offset strip.
            h0 = hscore;
            if (aRoute.Count > 0 && aRoute.leftSide.buildingOffset <= 0)
            {
                h0 = hbase + aRoute[0].Height;
            }

            // The left building passes its own height as its left neighbour, so its left edge is a
            // zero-length line.
            DrawSection(aRoute.leftSide.statBuildingHeight - HeightMin, aRoute.leftSide.statBuildingHeight - HeightMin,
                h0 - HeightMin, 0, aRoute.leftSide.statBuildingDepth, g, DrawingRectangle, Scale, p, aPen2);
            if (aRoute.leftSide.buildingOffset > 0)
            {
                h0 = 0F;
                if (aRoute.Count > 0)
                {
                    h0 = hbase + aRoute[0].Height;
                }

                // The offset strip lies between the building depth and depth plus offset, stepping
                // down from the building and up to the first section.
                DrawSection(aRoute.leftSide.statBuildingHeight - HeightMin, hscore - HeightMin, h0 - HeightMin,
                    aRoute.leftSide.statBuildingDepth, aRoute.leftSide.buildingOffset, g, DrawingRectangle, Scale, p, aPen2);
            }

            h = 0;
            // The first section steps up from the left building's height when the building abuts
            // it, and from zero when an offset strip lies between them.
            if (aRoute.leftSide.buildingOffset <= 0)
            {
                h = aRoute.leftSide.statBuildingHeight;
            }

            // Each section joins its neighbours: the left vertical starts at the previous
            // section's top and the right one ends at the next section's top; the last section
            // ends at the offset strip height or, with no right offset, at the right building
            // height.
            for (int i = 0; i <= aRoute.Count - 1; i++)
            {
                if (i > 0)
                {
                    h = hbase + aRoute[i - 1].Height;
                }

                if (i < aRoute.Count - 1)
                {
                    h0 = hbase + aRoute[i + 1].Height;
                }
                else
                {
                    h0 = hscore;
                    if (aRoute.rightSide.buildingOffset <= 0)
                    {
                        h0 = aRoute.rightSide.statBuildingHeight;
                    }
                }

                DrawSection(h - HeightMin, hbase + aRoute[i].Height - HeightMin, h0 - HeightMin, aRoute.XBarLeft(i),
                    aRoute[i].Width, g,
                    DrawingRectangle, Scale, p, aPen2);
            }

            if (aRoute.rightSide.buildingOffset > 0)
            {
                h = 0F;
                if (aRoute.Count > 0)
                {
                    h = hbase + aRoute[aRoute.Count - 1].Height;
                }

                DrawSection(h - HeightMin, hscore - HeightMin, aRoute.rightSide.statBuildingHeight - HeightMin,
                    aRoute.XBarRight(aRoute.Count - 1), aRoute.rightSide.buildingOffset, g, DrawingRectangle, Scale, p, aPen2);
            }

            // The right building steps up from the offset strip, or from the last section's top
            // when there is no offset strip.
            h = hscore;
            if (aRoute.rightSide.buildingOffset <= 0 && aRoute.Count > 0)
            {
                h = hbase + aRoute[aRoute.Count - 1].Height;
            }

            DrawSection(h - HeightMin, aRoute.rightSide.statBuildingHeight - HeightMin,
                aRoute.rightSide.statBuildingHeight - HeightMin, aRoute.XBarRight(aRoute.Count - 1) + aRoute.rightSide.buildingOffset,
                aRoute.rightSide.statBuildingDepth, g, DrawingRectangle, Scale, p, aPen2);
        }

        /// <summary>
        /// Outlines one element with a left vertical from HeightLeft to Height, a top edge, and a
        /// right vertical from HeightRight to Height. Negative heights are drawn at the bottom
        /// edge, and all y values are clipped to the rectangle's top.
        /// </summary>
        void DrawSection(float HeightLeft, float Height, float HeightRight, float Left, float Width, Graphics g,
            Rectangle DrawingRectangle, double Scale, Pen SolidPen, Pen DashPen)
        {
            bool FitTop = false;
            int ytopleft = Math.Max(DrawingRectangle.Bottom - (int)(Math.Max(HeightLeft, 0F) * Scale),
                DrawingRectangle.Top);
            int ytopright = Math.Max(DrawingRectangle.Bottom - (int)(Math.Max(HeightRight, 0F) * Scale),
                DrawingRectangle.Top);
            // With Bottom 300, Top 0, Height 40 and Scale 10 this gives 300 - 400 = -100, which is
            // clipped to 0 and marks the top as cut off.
            int ytop = DrawingRectangle.Bottom - (int)(Math.Max(Height, 0F) * Scale);
            if (ytop < DrawingRectangle.Top)
            {
                ytop = DrawingRectangle.Top;
                FitTop = true;
            }

            int X1 = DrawingRectangle.Left + (int)(Left * Scale);
            int X2 = DrawingRectangle.Left + (int)((Left + Width) * Scale);
            g.DrawLine(SolidPen, X1, ytopleft, X1, ytop);
            if (FitTop)
            {
                // A clipped top is drawn dashed and extended half a unit past each side, kept
                // inside the rectangle horizontally, to show that the element continues above the
                // view.
                int x1 = Math.Max(Math.Min(DrawingRectangle.Left + (int)((Left - 0.5) * Scale), DrawingRectangle.Right),
                    DrawingRectangle.Left);
                int x2 = Math.Max(
                    Math.Min(DrawingRectangle.Left + (int)((Left + Width + 0.5) * Scale), DrawingRectangle.Right),
                    DrawingRectangle.Left);
                g.DrawLine(DashPen, x1, ytop, x2, ytop);
            }
            else
            {
                g.DrawLine(SolidPen, X1, ytop, X2, ytop);
            }

            g.DrawLine(SolidPen, X2, ytopright, X2, ytop);
      }

        /// <summary>
        /// Fills the shadow of a vertical face at X that is YHeight pixels high. The shadow is the
        /// triangle from the face's foot and top out to a ground point ShadowLength pixels away,
        /// trimmed where it leaves the rectangle.
        /// </summary>
        void DropShadow(Graphics g, Rectangle DrawingRectangle, int ShadowLength, bool isShadowToLeft, int X,
            int YHeight, Brush ShadowBrush)
        {
            // Nothing is cast by a zero length or height, and leaving here also avoids the
            // division by YHeight further down.
            if (ShadowLength == 0 || YHeight == 0)
            {
                return;
            }

            int xl;
            xl = X;
            if (isShadowToLeft)
            {
                xl -= ShadowLength;
            }
            else
            {
                xl += ShadowLength;
            }

            // When the tip falls outside the rectangle, the shadow is cut at the edge.
            xl = Math.Min(DrawingRectangle.Right, Math.Max(DrawingRectangle.Left, xl));
            int yl = 0;
            // At a cut edge the shadow height is interpolated along the slope. With YHeight 100,
            // ShadowLength 200, X 150 and left edge 0, the tip at -50 is clipped to 0, so yl = 100
            // - 100 * 150 / 200 = 25.
            if (Math.Abs(xl - X) < ShadowLength)
            {
                yl = YHeight - YHeight * Math.Abs(xl - X) / ShadowLength;
            }

            yl = DrawingRectangle.Bottom - yl;
            yl = Math.Max(DrawingRectangle.Top, Math.Min(DrawingRectangle.Bottom, yl));
            int Xt;
            Xt = X;
            // A face taller than the rectangle is cut at its top, and the top corner moves out
            // along the slope. With YHeight 300, rectangle height 200 and ShadowLength 150, Xt = X
            // - 100 * 150 / 300 = X - 50.
            int Yt = Math.Min(YHeight, DrawingRectangle.Height);
            if (isShadowToLeft)
            {
                Xt = X - (-Yt + YHeight) * ShadowLength / YHeight;
            }
            else
            {
                Xt = X + (-Yt + YHeight) * ShadowLength / YHeight;
            }

            Yt = DrawingRectangle.Bottom - Yt;
            // Five points in order: foot of the face, its clipped top, the slope corner, the
            // clipped tip, and the ground under the tip.
            Point[] plgn = new Point[5];
            plgn[0] = new Point(X, DrawingRectangle.Bottom);
            plgn[1] = new Point(X, Yt);
            plgn[2] = new Point(Xt, Yt);
            plgn[3] = new Point(xl, yl);
            plgn[4] = new Point(xl, DrawingRectangle.Bottom);
            g.FillPolygon(ShadowBrush, plgn);
        }

        /// <summary>
        /// Fills from the bottom edge up to Height, clipped at the top. Height and width are
        /// rounded up, while outlines truncate, so the fill reaches every pixel the outline covers.
        /// </summary>
        void EraseSection(Graphics g, Rectangle DrawingRectangle, float XBarLeft, float Width, float Height, double Scale, Brush aBrush)
        {
            int X = DrawingRectangle.Left + (int)(XBarLeft * Scale);
            int YTop = Math.Max(DrawingRectangle.Top,
                DrawingRectangle.Bottom - (int)Math.Ceiling(Height * Scale));
            g.FillRectangle(aBrush, new Rectangle(X, YTop, (int)Math.Ceiling(Width * Scale),
                DrawingRectangle.Bottom - YTop));
        }

        /// <summary>
        /// Pedestrians get one 1.5 m slot each on sidewalks, with a tree taking a middle slot when
        /// enabled. Standalone trees go at the centre of reservation sections, and of
        /// sidewalks when pedestrians are hidden.
        /// </summary>
        void DrawPeopleAndTrees(RouteData aRoute, Graphics g, Rectangle DrawingRectangle, double Scale, Pen aPen,
            bool ShowTrees, bool ShowPedestrians, bool ShowTreesShaded)
        {
            // Width of one person slot, in the same units as section widths.
            double wPerson = 1.5;
            float hbase = 0.5F * (aRoute.fromPosition.Z + aRoute.toPosition.Z) -
                          Math.Min(aRoute.fromPosition.Z, aRoute.toPosition.Z);
            double wt;
            int NobjectsInWidth;
            int YBottom;
            int Xt;
            int iTree;
            if (ShowPedestrians)
            {
                for (int i = 0; i <= aRoute.Count - 1; i++)
                {
                    if (aRoute[i].Type == RouteSectionData.RouteSectionType.Pavement)
                    {
                        // A 4.0 m pavement gives floor(4.0 / 1.5) = 2 slots, each 2.0 m wide, with
                        // centres 1.0 m and 3.0 m from its left edge.
                        NobjectsInWidth = (int)Math.Floor(aRoute[i].Width / wPerson);
                        if (NobjectsInWidth > 0 | ShowTrees)
                        {
                            iTree = -1;
                            if (ShowTrees)
                            {
                                if (aRoute[i].TreesEnabled)
                                {
                                    // The tree takes slot N / 2 + 1. With 2 slots this is slot 2,
                                    // so the pavement shows a man and then a tree.
                                    iTree = NobjectsInWidth / 2 + 1;
                                }
                            }

                            // A pavement narrower than one slot still gets one slot when trees are
                            // shown, so it can hold a single centred tree.
                            NobjectsInWidth = Math.Max(1, NobjectsInWidth);
                            // The figures stand on the section's top surface, measured from the
                            // same floor as the outlines.
                            YBottom = DrawingRectangle.Bottom - (int)((hbase + aRoute[i].Height - HeightMin) * Scale);
                            wt = aRoute[i].Width / NobjectsInWidth;
                            // Each pass places up to three slots by advancing j inside the body,
                            // so figures cycle man, woman, child, man, and so on across the
                            // pavement.
                            for (int j = 1; j <= NobjectsInWidth; j++)
                            {
                                Xt = (int)((aRoute.XBarLeft(i) + wt * (j - 0.5)) * Scale) + DrawingRectangle.X;
                                if (j == iTree)
                                {
                                    Objects.DrawTree(g, aPen, Xt, YBottom, aRoute, i, ShowTreesShaded, Scale);
                                }
                                else
                                {
                                    Objects.DrawMan(g, aPen, Xt, YBottom, Scale);
                                }

                                j++;
                                if (j <= NobjectsInWidth)
                                {
                                    Xt = (int)((aRoute.XBarLeft(i) + wt * (j - 0.5)) * Scale) + DrawingRectangle.X;
                                    if (j == iTree & ShowTrees)
                                    {
                                        Objects.DrawTree(g, aPen, Xt, YBottom, aRoute, i, ShowTreesShaded, Scale);
                                    }
                                    else
                                    {
                                        Objects.DrawWoman(g, aPen, Xt, YBottom, Scale);
                                    }
                                }

                                j++;
                                if (j <= NobjectsInWidth)
                                {
                                    Xt = (int)((aRoute.XBarLeft(i) + wt * (j - 0.5)) * Scale) + DrawingRectangle.X;
                                    if (j == iTree)
                                    {
                                        Objects.DrawTree(g, aPen, Xt, YBottom, aRoute, i, ShowTreesShaded, Scale);
                                    }
                                    else
                                    {
                                        Objects.DrawChild(g, aPen, Xt, YBottom, Scale);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Trees are centred on reservation sections, and also on pavements when no pedestrians
            // take their slots.
            if (ShowTrees)
            {
                for (int i = 0; i <= aRoute.Count - 1; i++)
                {
                    if (aRoute[i].Type == RouteSectionData.RouteSectionType.Reservation ||
                        (aRoute[i].Type == RouteSectionData.RouteSectionType.Pavement && !ShowPedestrians))
                    {
                        if (aRoute[i].TreesEnabled)
                        {
                            YBottom = DrawingRectangle.Bottom - (int)((hbase + aRoute[i].Height - HeightMin) * Scale);
                            Xt = (int)((aRoute.XBarLeft(i) + aRoute[i].Width * 0.5) * Scale) + DrawingRectangle.X;
                            Objects.DrawTree(g, aPen, Xt, YBottom, aRoute, i, ShowTreesShaded, Scale);
                        }
                    }
                }
            }
        }

        void DrawVehicles(RouteData aRoute, Graphics g, Rectangle DrawingRectangle, double Scale, Pen aPen)
        {
            // Width of one vehicle slot. A carriageway or bus lane narrower than this gets no
            // vehicle.
            double wVehicle = 3.0;
            float hbase = 0.5F * (aRoute.fromPosition.Z + aRoute.toPosition.Z) -
                          Math.Min(aRoute.fromPosition.Z, aRoute.toPosition.Z);
            double wt;
            int NobjectsInWidth;
            int YBottom;
            int Xt;
            for (int i = 0; i <= aRoute.Count - 1; i++)
            {
                if (aRoute[i].Type == RouteSectionData.RouteSectionType.Carriageway)
                {
                    // A 7.0 m carriageway gives floor(7.0 / 3.0) = 2 vehicles spread over 3.5 m
                    // slots, centred 1.75 m and 5.25 m from its left edge.
                    NobjectsInWidth = (int)Math.Floor(aRoute[i].Width / wVehicle);
                    if (NobjectsInWidth > 0)
                    {
                        YBottom = DrawingRectangle.Bottom - (int)((hbase + aRoute[i].Height - HeightMin) * Scale);
                        wt = aRoute[i].Width / NobjectsInWidth;
                        for (int j = 1; j <= NobjectsInWidth; j++)
                        {
                            // Vehicles are drawn from the front when the section's traffic does
                            // not travel away from the viewer, and from behind when it does.
                            if (!aRoute.IsTravelDirectionAway(i))
                            {
                                Xt = (int)((aRoute.XBarLeft(i) + wt * (j - 0.5)) * Scale) + DrawingRectangle.X;
                                Objects.DrawCarFront(g, aPen, Xt, YBottom, Scale);
                            }
                            else
                            {
                                Xt = (int)((aRoute.XBarLeft(i) + wt * (j - 0.5)) * Scale) + DrawingRectangle.X;
                                Objects.DrawCarBack(g, aPen, Xt, YBottom, Scale);
                            }
                        }
                    }
                }

                if (aRoute[i].Type == RouteSectionData.RouteSectionType.BusLane)
                {
                    NobjectsInWidth = (int)Math.Floor(aRoute[i].Width / wVehicle);
                    if (NobjectsInWidth > 0)
                    {
                        YBottom = DrawingRectangle.Bottom - (int)((hbase + aRoute[i].Height - HeightMin) * Scale);
                        wt = aRoute[i].Width / NobjectsInWidth;
                        for (int j = 1; j <= NobjectsInWidth; j++)
                        {
                            if (!aRoute.IsTravelDirectionAway(i))
                            {
                                Xt = (int)((aRoute.XBarLeft(i) + wt * (j - 0.5)) * Scale) + DrawingRectangle.X;
                                Objects.DrawBusFront(g, aPen, Xt, YBottom, Scale);
                            }
                            else
                            {
                                Xt = (int)((aRoute.XBarLeft(i) + wt * (j - 0.5)) * Scale) + DrawingRectangle.X;
                                Objects.DrawBusBack(g, aPen, Xt, YBottom, Scale);
                            }
                        }
                    }
                }
            }
        }
    }
}
