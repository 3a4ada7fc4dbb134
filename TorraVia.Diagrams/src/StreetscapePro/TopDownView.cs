/*
 * Renders a plan view of a street cross-section into a rectangle, where every building strip and
 * section becomes a band running the full height of the rectangle, placed across at its offset
 * times Scale. Draw works in layers: filled building strips and section bands first, then tree
 * tops, then boundary lines and parking markings, so later layers sit on top of the fills. Parking
 * goes through DrawParking, which steps down the section placing spaces and passes each one to
 * DrawParkingSpace, which picks the outline method for the parking type. The Shadings collection
 * supplies every fill brush and must be assigned before Draw is called.
 */
using TorraVia.DataStructures.Routes;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace TorraVia.Diagrams.StreetscapePro {
    /// <summary>
    /// Keeps only the pens created in the constructor and a scratch brush field, so one instance
    /// can draw any number of routes.
    /// </summary>
    class TopDownView {
        /// <summary>
        /// Database of textures
        /// </summary>
        public ShadingTypeCollection Shadings;
        /// <summary>
        /// 2 px pen for the two outer building faces; Draw uses the 1 px pen for those faces
        /// instead when the rectangle is narrower than 200 px.
        /// </summary>
        Pen aPen;
        /// <summary>
        /// 1 px pen for section edges, building offset lines, tree tops and parking spaces.
        /// </summary>
        Pen aPen1;
        Pen aPen2;
        /// <summary>
        /// Overwritten by each fill in Draw with the brush just fetched from Shadings.
        /// </summary>
        Brush aBrush;
        public bool Visible = true;
        public TopDownView() {
            aPen = new Pen(System.Drawing.Color.Black, 2);
            aPen1 = new Pen(System.Drawing.Color.Black, 1);
            aPen2 = new Pen(System.Drawing.Color.Black, 1);
            aPen2.DashStyle = DashStyle.Dash;
        }

        /// <summary>
        /// Draws a top-down view of the route
        /// </summary>
        public void Draw(RouteData aRoute, System.Drawing.Graphics g, Rectangle DrawingRectangle, double Scale, bool ShowTrees, bool ShowTreesShaded) {
            int X1;
            int Y1;
            int Y2;
            // Thin rectangles get thin outer faces so the 2 px lines do not swamp a small drawing.
            Pen bPen = aPen;
            if (DrawingRectangle.Width<200) {
                bPen = aPen1;
            }
            // Every band and line spans the whole height of the rectangle.
            Y1 = DrawingRectangle.Y;
            Y2 = DrawingRectangle.Y + DrawingRectangle.Height;
            // The left building strip starts at the rectangle's left edge and is Scale times its
            // depth wide; the +1 on each fill width makes neighbouring truncated fills overlap by
            // a pixel instead of leaving a gap.
            if (aRoute.leftSide.statBuildingDepth>0) {
                X1 = DrawingRectangle.Left;
                aBrush = Shadings.GetBrushFromName(aRoute.leftSide.buildingShading, aRoute.leftSide.buildingColor,Scale);
                if (aBrush != null)
                    g.FillRectangle(aBrush, X1, Y1, (int)(aRoute.leftSide.statBuildingDepth * Scale)+1, Y2 - Y1+1);
            }
            
            // Each section fills a band starting at XBarLeft(i) times Scale; a section with no
            // brush or zero width is left unfilled.
            for (int i = 0; i <= aRoute.Count - 1; i++) {
                X1 = DrawingRectangle.Left + (int)(aRoute.XBarLeft(i) * Scale);
                aBrush = Shadings.GetBrushFromName(aRoute[i].AppearanceShading, aRoute[i].AppearanceColor, Scale);
                if (aBrush != null && aRoute[i].Width > 0)
                    g.FillRectangle(aBrush, X1, Y1, (int)(aRoute[i].Width * Scale) + 1, Y2 - Y1 + 1);
            }

            // The right building strip starts past the last section's right edge plus the right
            // building offset, the same X used for the right face line drawn at the end.
            X1 = DrawingRectangle.Left + (int)((aRoute.XBarRight(aRoute.Count - 1)+aRoute.rightSide.buildingOffset) * Scale);
            aBrush = Shadings.GetBrushFromName(aRoute.rightSide.buildingShading, aRoute.rightSide.buildingColor, Scale);
            // With no brush or no depth the strip is painted white, and with depth 0 it is a
            // single pixel wide.
            if (aBrush == null || aRoute.rightSide.statBuildingDepth == 0) aBrush = new SolidBrush(Color.White);
            g.FillRectangle(aBrush, X1, Y1, (int)(aRoute.rightSide.statBuildingDepth * Scale) + 1, Y2 - Y1+1);
            
            // Only pavement, parking and reservation sections with trees enabled and a positive
            // spacing get trees, each drawn at the horizontal centre of its section.
            if (ShowTrees) {
                int N = 1;
                int Yspacing = 0;
                for (int i = 0; i <= aRoute.Count - 1; i++) {
                    if (aRoute[i].TreesEnabled && aRoute[i].TreesSpacing > 0) {
                        if (aRoute[i].Type == RouteSectionData.RouteSectionType.Pavement || aRoute[i].Type == RouteSectionData.RouteSectionType.Parking || aRoute[i].Type == RouteSectionData.RouteSectionType.Reservation) {
                            // Counts how many whole spacings fit in the height, e.g. height 300,
                            // Scale 10, spacing 8 gives floor(300 / 80) = 3.
                            N = (int)System.Math.Floor((double)DrawingRectangle.Height / (Scale * aRoute[i].TreesSpacing));
                            // At least one tree is drawn even when one spacing is taller than the
                            // rectangle.
                            if (N == 0) N = 1;
                            Yspacing = (int)(aRoute[i].TreesSpacing * Scale);
                            // Centres the column vertically: with N = 3 and Yspacing 80, the first
                            // tree sits at Top + 0.5 * (300 - 160) = Top + 70, then Top + 150 and
                            // Top + 230.
                            Y1 = DrawingRectangle.Top + (int)(0.5 * (DrawingRectangle.Height - (N - 1) * Yspacing));
                            for (int j = 0; j <= N - 1; j++) {
                                Objects.DrawTreeTop(g, aPen1, DrawingRectangle.Left + (int)(aRoute.XBarLeft(i) * Scale + aRoute[i].Width * Scale * 0.5), Y1, aRoute, i, ShowTreesShaded, Scale);
                                Y1 = Y1 + Yspacing;
                            }
                        }
                    }
                }
            }
            // The tree loop moved Y1 down, so the full-height span is reset before the lines are
            // drawn.
            Y1 = DrawingRectangle.Y;
            Y2 = DrawingRectangle.Y + DrawingRectangle.Height;

            // Left building face at the end of the left building depth.
            X1 = DrawingRectangle.Left + (int)(aRoute.leftSide.statBuildingDepth * Scale);
            g.DrawLine(bPen, X1, Y1, X1, Y2);
            // A positive left offset adds a thin line after the building face, marking the gap
            // before the first section.
            if (aRoute.leftSide.buildingOffset >0) {
                X1 = DrawingRectangle.Left + (int)((aRoute.leftSide.statBuildingDepth + aRoute.leftSide.buildingOffset) * Scale);
                g.DrawLine(aPen1, X1, Y1, X1, Y2);
            }
            // Each section gets a line at its right edge; parking markings are drawn first so that
            // edge line lies on top of them.
            for (int i = 0; i <= aRoute.Count - 1; i++) {
                X1 = DrawingRectangle.Left + (int)(aRoute.XBarRight(i) * Scale);
                if (aRoute[i].Type == RouteSectionData.RouteSectionType.Parking) {
                    // Centres the parking row in the section, e.g. width 6 and minimum parking
                    // width 5 start it 0.5 in from the section's left edge.
                    DrawParking(aRoute[i], g, aPen1, DrawingRectangle, DrawingRectangle.Left + (int)((aRoute.XBarLeft(i) + 0.5 * (aRoute[i].Width - aRoute[i].GetMinParkingWidth())) * Scale), Scale, aRoute.IsParkingDirectionBackward(i));
                }
                g.DrawLine(aPen1, X1, Y1, X1, Y2);
            }
            // A positive right offset adds a thin line at the last section's right edge, before
            // the right building face.
            if (aRoute.rightSide.buildingOffset > 0) {
                X1 = DrawingRectangle.Left + (int)(aRoute.XBarRight(aRoute.Count - 1) * Scale);
                g.DrawLine(aPen1, X1, Y1, X1, Y2);

            }
            // Right building face, at the same X as the right strip fill.
            X1 = DrawingRectangle.Left + (int)((aRoute.XBarRight(aRoute.Count - 1)+aRoute.rightSide.buildingOffset) * Scale);
            g.DrawLine(bPen, X1, Y1, X1, Y2);
        }
        /// <summary>
        /// Places parking spaces down the section from XLeft, either evenly or in groups split by
        /// gaps, and draws a second row beside the first when the section is doubled.
        /// </summary>
        private void DrawParking(RouteSectionData aRouteSection, System.Drawing.Graphics g, Pen aPen, Rectangle DrawingRectangle, int XLeft, double Scale, bool isBackwardDiagonal) {
            int SpaceLength = (int)(5.0 * Scale);
            int curY = DrawingRectangle.Top;
            int n =0;
            int xShift=0;
            int yShift = 0;
            // The second row's horizontal shift equals how far the single-space outline of the
            // same type reaches to the right (rectangle width, or the X of the outline's last
            // corner), so the two rows sit side by side.
            if (aRouteSection.ParkingConfiguration == RouteSectionData.ParkingConfigurationType.Parallel) { xShift = (int)(Scale * 2.0); }
            if (aRouteSection.ParkingConfiguration == RouteSectionData.ParkingConfigurationType.Degree90) { xShift = (int)(Scale * 5.0); } 
            if (aRouteSection.ParkingConfiguration == RouteSectionData.ParkingConfigurationType.Degree60) { xShift = (int)(Scale * 4.330127019); yShift = -(int)(Scale * 0.3867513459); }
            if (aRouteSection.ParkingConfiguration == RouteSectionData.ParkingConfigurationType.Degree45) { xShift = (int)(Scale * 3.535533906); yShift = -(int)(Scale * 0.0); }
            if (aRouteSection.ParkingConfiguration == RouteSectionData.ParkingConfigurationType.Degree30) { xShift = (int)(Scale * 2.5); yShift = -(int)(Scale*0.6698729811); }

            // Replaces the 5 * Scale start value with Scale divided by the type's parking density,
            // the pixel step between spaces.
            SpaceLength = (int)(Scale/RouteSectionData.GetParkingDensityForParkingType(aRouteSection.ParkingConfiguration));
            // Even spacing: with SpaceLength 50 and height 300, n is 7 and spaces start at Top,
            // Top + 50 … Top + 300, since the test lets one more space start once the previous
            // start is inside the rectangle.
            if (!aRouteSection.ParkingGroupEnabled || aRouteSection.ParkingGroupGap <= 0) {
                n = DrawingRectangle.Height / SpaceLength + 1;
                for (int i = 0; i < n+1; i++) {
                    if (curY - SpaceLength < DrawingRectangle.Bottom) {
                        DrawParkingSpace(g, aPen, XLeft, curY, Scale, aRouteSection.ParkingConfiguration, isBackwardDiagonal);
                        if (aRouteSection.ParkingDoubled) {
                            DrawParkingSpace(g, aPen, XLeft + xShift, curY + yShift, Scale, aRouteSection.ParkingConfiguration, isBackwardDiagonal);
                        }
                        curY = curY + SpaceLength;
                    }

                }
            }
            else {
                // n is the same count of steps as height over SpaceLength, plus one.
                n = (int)(DrawingRectangle.Height * RouteSectionData.GetParkingDensityForParkingType(aRouteSection.ParkingConfiguration) / Scale) + 1;
                // Starts half a group gap below the top so the rectangle edges split a gap.
                curY = DrawingRectangle.Top + (int)(Scale * aRouteSection.ParkingGroupGap * 0.5);
                int j;
                for (int i = 0; i < n; i++) {
                    if (curY < DrawingRectangle.Bottom) {
                        // j is i modulo the group size; each time a new group starts, after the
                        // first, a full gap is inserted, e.g. with group size 4 gaps come before
                        // spaces 4, 8 and so on.
                        Math.DivRem(i, aRouteSection.ParkingGroupSize, out j);
                        if (j == 0 && i > 0) {
                            curY = curY + (int)(Scale * aRouteSection.ParkingGroupGap);
                        }
                        DrawParkingSpace(g, aPen, XLeft, curY, Scale, aRouteSection.ParkingConfiguration, isBackwardDiagonal);
                        if (aRouteSection.ParkingDoubled) {
                            DrawParkingSpace(g, aPen, XLeft + xShift, curY + yShift, Scale, aRouteSection.ParkingConfiguration, isBackwardDiagonal);
                        }
                        curY = curY + SpaceLength;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the outline method for the parking type; a type matching none of the five checks
        /// draws nothing.
        /// </summary>
        private void DrawParkingSpace(System.Drawing.Graphics g, Pen aPen, int X, int Y, double Scale, RouteSectionData.ParkingConfigurationType aParkingConfigurationType, bool isBackwardDiagonal) {
            if (aParkingConfigurationType == RouteSectionData.ParkingConfigurationType.Parallel) {
                DrawParallelSpace(g, aPen, X, Y, Scale);
            }
            if (aParkingConfigurationType == RouteSectionData.ParkingConfigurationType.Degree90) {
                Draw90DegreeSpace(g, aPen, X, Y, Scale);
            }
            if (aParkingConfigurationType == RouteSectionData.ParkingConfigurationType.Degree60) {
                Draw60DegreeSpace(g, aPen, X, Y, Scale, isBackwardDiagonal);
            }
            if (aParkingConfigurationType == RouteSectionData.ParkingConfigurationType.Degree45) {
                Draw45DegreeSpace(g, aPen, X, Y, Scale, isBackwardDiagonal);
            }
            if (aParkingConfigurationType == RouteSectionData.ParkingConfigurationType.Degree30) {
                Draw30DegreeSpace(g, aPen, X, Y, Scale, isBackwardDiagonal);
            }
        }

        /// <summary>
        /// Parallel space: an upright rectangle 2 * Scale wide and 5 * Scale tall with its top-left
        /// at (X, Y).
        /// </summary>
        private void DrawParallelSpace(System.Drawing.Graphics g, Pen aPen, int X, int Y, double Scale) {
            g.DrawRectangle(aPen, X, Y, (int)(2.0 * Scale), (int)(5.0 * Scale));
        }
        /// <summary>
        /// Perpendicular space: a rectangle 5 * Scale wide and 2.5 * Scale tall with its top-left
        /// at (X, Y).
        /// </summary>
        private void Draw90DegreeSpace(System.Drawing.Graphics g, Pen aPen, int X, int Y, double Scale) {
            g.DrawRectangle(aPen, X, Y, (int)(5.0 * Scale), (int)(2.5 * Scale));
        }
        /// <summary>
        /// Closed four-sided outline returning to (X, Y); forward with Scale 10 the corners are
        /// (X+12, Y+21), (X+55, Y-3), (X+43, Y-25), each coordinate truncated separately.
        /// </summary>
        private void Draw60DegreeSpace(System.Drawing.Graphics g, Pen aPen, int X, int Y, double Scale, bool isBackwardDiagonal) {
            // Backward negates every Y offset, mirroring the outline about the horizontal line
            // through Y.
            if (isBackwardDiagonal) {
                g.DrawLine(aPen, X, Y, X + (int)(1.25*Scale), Y - (int)(2.16506350946 * Scale));
                g.DrawLine(aPen, X + (int)(1.25 * Scale), Y - (int)(2.16506350946 * Scale), X + (int)((1.25+4.330127019) * Scale), Y+(int)(0.33493649054 * Scale));
                g.DrawLine(aPen, X + (int)((1.25 + 4.330127019) * Scale), Y + (int)(0.33493649054 * Scale), X + (int)(4.330127019 * Scale), Y+(int)(2.5*Scale));
                g.DrawLine(aPen, X + (int)(4.330127019 * Scale), Y + (int)(2.5 * Scale), X, Y);
            }
            else {
                g.DrawLine(aPen, X, Y, X + (int)(1.25 * Scale), Y + (int)(2.16506350946 * Scale));
                g.DrawLine(aPen, X + (int)(1.25 * Scale), Y + (int)(2.16506350946 * Scale), X + (int)((1.25+4.330127019) * Scale), Y - (int)(0.33493649054 * Scale));
                g.DrawLine(aPen, X + (int)((1.25 + 4.330127019) * Scale), Y - (int)(0.33493649054 * Scale), X + (int)(4.330127019 * Scale), Y - (int)(2.5 * Scale));
                g.DrawLine(aPen, X + (int)(4.330127019 * Scale), Y - (int)(2.5 * Scale), X, Y);
            }
        }
        /// <summary>
        /// Same four-corner pattern; forward with Scale 10 the corners are (X+17, Y+17), (X+53,
        /// Y-17), (X+35, Y-35); backward mirrors the Y offsets.
        /// </summary>
        private void Draw45DegreeSpace(System.Drawing.Graphics g, Pen aPen, int X, int Y, double Scale, bool isBackwardDiagonal) {
            if (isBackwardDiagonal) {
                g.DrawLine(aPen, X, Y, X + (int)(1.76776695 * Scale), Y - (int)(1.76776695 * Scale));
                g.DrawLine(aPen, X + (int)(1.76776695 * Scale), Y - (int)(1.76776695 * Scale), X + (int)(5.30330085 * Scale), Y + (int)(1.767766952 * Scale));
                g.DrawLine(aPen, X + (int)(5.30330085 * Scale), Y + (int)(1.767766952 * Scale), X + (int)(3.5355339 * Scale), Y + (int)(3.5355339 * Scale));
                g.DrawLine(aPen, X + (int)(3.5355339 * Scale), Y + (int)(3.5355339 * Scale), X, Y);
            }
            else {
                g.DrawLine(aPen, X, Y, X + (int)(1.76776695 * Scale), Y + (int)(1.76776695 * Scale));
                g.DrawLine(aPen, X + (int)(1.76776695 * Scale), Y + (int)(1.76776695 * Scale), X + (int)(5.30330085 * Scale), Y - (int)(1.767766952 * Scale));
                g.DrawLine(aPen, X + (int)(5.30330085 * Scale), Y - (int)(1.767766952 * Scale), X + (int)(3.5355339 * Scale), Y - (int)(3.5355339 * Scale));
                g.DrawLine(aPen, X + (int)(3.5355339 * Scale), Y - (int)(3.5355339 * Scale), X, Y);
            }
        }
        /// <summary>
        /// Same four-corner pattern; forward with Scale 10 the corners are (X+21, Y+12), (X+46,
        /// Y-30), (X+25, Y-43); backward mirrors the Y offsets.
        /// </summary>
        private void Draw30DegreeSpace(System.Drawing.Graphics g, Pen aPen, int X, int Y, double Scale, bool isBackwardDiagonal) {
            if (isBackwardDiagonal) {
                g.DrawLine(aPen, X, Y, X + (int)(2.1650635 * Scale), Y - (int)(1.25 *Scale));
                g.DrawLine(aPen, X + (int)(2.1650635 * Scale), Y - (int)(1.25 * Scale), X + (int)((2.1650635+2.5) * Scale), Y + (int)(3.08012702 * Scale));
                g.DrawLine(aPen, X + (int)((2.1650635 + 2.5) * Scale), Y + (int)(3.08012702 * Scale), X + (int)(2.5 * Scale), Y + (int)(4.330127 * Scale));
                g.DrawLine(aPen, X + (int)(2.5 * Scale), Y + (int)(4.330127 * Scale), X, Y);
            } else {
                g.DrawLine(aPen, X, Y, X + (int)(2.1650635 * Scale), Y + (int)(1.25 * Scale));
                g.DrawLine(aPen, X + (int)(2.1650635 * Scale), Y + (int)(1.25 * Scale), X + (int)((2.1650635 + 2.5) * Scale), Y - (int)(3.08012702 * Scale));
                g.DrawLine(aPen, X + (int)((2.1650635 + 2.5) * Scale), Y - (int)(3.08012702 * Scale), X + (int)(2.5 * Scale), Y - (int)(4.330127 * Scale));
                g.DrawLine(aPen, X + (int)(2.5 * Scale), Y - (int)(4.330127 * Scale), X, Y);
            }
        }
    }
}
