/*
 * Draws fixed outline figures for street diagrams onto a GDI+ Graphics surface with a
 * caller-supplied Pen: vehicles seen from front and rear, three standing figures, and trees in
 * side and top view. Each shape is a hard-coded list of coordinates in its own small unit grid;
 * each coordinate is multiplied by Scale to get pixels and then shifted so the anchor (Xbase,
 * Ybase) lands on a fixed spot of the figure. For vehicles, figures and side-view trees that spot
 * is the bottom middle; for the top-view tree it is the centre. Every method is static and keeps
 * nothing between calls, so calls can come in any order and each one only draws onto g. The tree
 * methods that take route data read sizes and colours from one section of it and can fill their
 * outlines as well as stroke them.
 */
using System;
using System.Drawing;

namespace TorraVia.Diagrams.StreetscapePro{
    /// <summary>
    /// Has no fields and only static drawing methods, so calls share no state and the class never
    /// needs an instance.
    /// </summary>
    class Objects
    {
        /// <summary>
        /// Draws a rear-view vehicle outline whose drawing coordinates run from 0.14 to 1.95 across
        /// and from 0 to 1.51 down. Y grows downward, as in default GDI+ device coordinates, so
        /// smaller y values are drawn higher. A Scale of 0 collapses every point onto (Xbase,
        /// Ybase).
        /// </summary>
        public static void DrawCarBack(Graphics g, Pen aPen, int Xbase, int Ybase, double Scale)
        {
            // Xmid and Ymid are the pixel position of drawing point (0,0). Subtracting 1.05*Scale
            // centres the 0.14 to 1.95 width on Xbase, and subtracting 1.51*Scale makes the lowest
            // lines (y 1.51) land exactly on Ybase. Example: Scale 100, Xbase 500 and Ybase 400
            // give Xmid 395 and Ymid 249, so a point at y 1.51 lands on 151 + 249 = 400.
            int Xmid = Xbase - (int)(1.05 * Scale);
            int Ymid = Ybase - (int)(1.51 * Scale);

            //drawing of rear part of a car silhouette
            g.DrawLine(aPen, (int)(0.17 * Scale) + Xmid, (int)(0.89 * Scale) + Ymid, (int)(0.17 * Scale) + Xmid, (int)(0.60 * Scale) + Ymid);
            // These four segments continue the upper outline from its left edge over the top at y
            // 0 and down the right edge to y 0.89. Together with the segment above they form an
            // open five-segment run.
            g.DrawLine(aPen, (int)(0.17 * Scale) + Xmid, (int)(0.60 * Scale) + Ymid, (int)(0.37 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.37 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(1.72 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.72 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(1.92 * Scale) + Xmid, (int)(0.60 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.92 * Scale) + Xmid, (int)(0.60 * Scale) + Ymid, (int)(1.92 * Scale) + Xmid, (int)(0.89 * Scale) + Ymid);
            // Closed four-segment band between y 0.89 and 1.22. It is slightly wider than the
            // outline above it (0.14 to 1.95 against 0.17 to 1.92).
            g.DrawLine(aPen, (int)(0.14 * Scale) + Xmid, (int)(0.89 * Scale) + Ymid, (int)(1.95 * Scale) + Xmid, (int)(0.89 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.95 * Scale) + Xmid, (int)(0.89 * Scale) + Ymid, (int)(1.91 * Scale) + Xmid, (int)(1.22 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.91 * Scale) + Xmid, (int)(1.22 * Scale) + Ymid, (int)(0.18 * Scale) + Xmid, (int)(1.22 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.18 * Scale) + Xmid, (int)(1.22 * Scale) + Ymid, (int)(0.14 * Scale) + Xmid, (int)(0.89 * Scale) + Ymid);
            // Two open three-segment shapes hang below the band down to y 1.51, one at x 0.21 to
            // 0.45 and its mirror at 1.64 to 1.88. They are the lowest parts and so decide where
            // Ymid puts the ground.
            g.DrawLine(aPen, (int)(0.21 * Scale) + Xmid, (int)(1.22 * Scale) + Ymid, (int)(0.24 * Scale) + Xmid, (int)(1.51 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.24 * Scale) + Xmid, (int)(1.51 * Scale) + Ymid, (int)(0.45 * Scale) + Xmid, (int)(1.51 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.45 * Scale) + Xmid, (int)(1.51 * Scale) + Ymid, (int)(0.45 * Scale) + Xmid, (int)(1.22 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.64 * Scale) + Xmid, (int)(1.22 * Scale) + Ymid, (int)(1.64 * Scale) + Xmid, (int)(1.51 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.64 * Scale) + Xmid, (int)(1.51 * Scale) + Ymid, (int)(1.85 * Scale) + Xmid, (int)(1.51 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.85 * Scale) + Xmid, (int)(1.51 * Scale) + Ymid, (int)(1.88 * Scale) + Xmid, (int)(1.22 * Scale) + Ymid);
            // Closed inner quadrilateral just inside the upper outline, from y 0.03 to 0.53.
            g.DrawLine(aPen, (int)(0.26 * Scale) + Xmid, (int)(0.53 * Scale) + Ymid, (int)(0.42 * Scale) + Xmid, (int)(0.03 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.42 * Scale) + Xmid, (int)(0.03 * Scale) + Ymid, (int)(1.67 * Scale) + Xmid, (int)(0.03 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.67 * Scale) + Xmid, (int)(0.03 * Scale) + Ymid, (int)(1.83 * Scale) + Xmid, (int)(0.53 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.83 * Scale) + Xmid, (int)(0.53 * Scale) + Ymid, (int)(0.26 * Scale) + Xmid, (int)(0.53 * Scale) + Ymid);
            // DrawRectangle takes x, y, width and height, so 0.73 and 0.16 are sizes, not a second
            // corner. The box spans x 0.68 to 1.41, about the middle of the 0.14 to 1.95 width.
            g.DrawRectangle(aPen, (int)(0.68 * Scale) + Xmid, (int)(0.67 * Scale) + Ymid, (int)(0.73 * Scale), (int)(0.16 * Scale));
            // Closed quadrilateral on the left between y 0.62 and 0.85. The next four segments
            // mirror it on the right around the same vertical centre line.
            g.DrawLine(aPen, (int)(0.21 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid, (int)(0.24 * Scale) + Xmid, (int)(0.62 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.24 * Scale) + Xmid, (int)(0.62 * Scale) + Ymid, (int)(0.46 * Scale) + Xmid, (int)(0.66 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.46 * Scale) + Xmid, (int)(0.66 * Scale) + Ymid, (int)(0.53 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.53 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid, (int)(0.21 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.56 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid, (int)(1.63 * Scale) + Xmid, (int)(0.66 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.63 * Scale) + Xmid, (int)(0.66 * Scale) + Ymid, (int)(1.85 * Scale) + Xmid, (int)(0.62 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.85 * Scale) + Xmid, (int)(0.62 * Scale) + Ymid, (int)(1.88 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.88 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid, (int)(1.56 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid);
        }

        /// <summary>
        /// Draws a front-view vehicle outline in the same way. The side stubs reach from x 0 to
        /// 2.15 and the lowest lines lie at y 1.52, so Xmid uses 1.08 (about 2.15 / 2) and Ymid
        /// uses 1.52 to keep (Xbase, Ybase) at the bottom middle.
        /// </summary>
        public static void DrawCarFront(Graphics g, Pen aPen, int Xbase, int Ybase, double Scale)
        {
            int Xmid = Xbase - (int)(1.08 * Scale);
            int Ymid = Ybase - (int)(1.52 * Scale);

            // Closed six-segment upper outline from (0.21, 0.56) over the top at y 0 and back to
            // its start.
            g.DrawLine(aPen, (int)(0.21 * Scale) + Xmid, (int)(0.56 * Scale) + Ymid, (int)(0.37 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.37 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(1.78 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.78 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(1.94 * Scale) + Xmid, (int)(0.56 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.94 * Scale) + Xmid, (int)(0.56 * Scale) + Ymid, (int)(1.93 * Scale) + Xmid, (int)(0.99 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.93 * Scale) + Xmid, (int)(0.99 * Scale) + Ymid, (int)(0.22 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.22 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid, (int)(0.21 * Scale) + Xmid, (int)(0.56 * Scale) + Ymid);
            // Closed six-segment inner shape just inside the upper outline. Its lower edge rises
            // to y 0.48 in the middle and drops to 0.57 at both ends.
            g.DrawLine(aPen, (int)(0.25 * Scale) + Xmid, (int)(0.57 * Scale) + Ymid, (int)(0.42 * Scale) + Xmid, (int)(0.03 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.42 * Scale) + Xmid, (int)(0.03 * Scale) + Ymid, (int)(1.73 * Scale) + Xmid, (int)(0.03 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.73 * Scale) + Xmid, (int)(0.03 * Scale) + Ymid, (int)(1.91 * Scale) + Xmid, (int)(0.57 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.91 * Scale) + Xmid, (int)(0.57 * Scale) + Ymid, (int)(1.49 * Scale) + Xmid, (int)(0.48 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.49 * Scale) + Xmid, (int)(0.48 * Scale) + Ymid, (int)(0.67 * Scale) + Xmid, (int)(0.48 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.67 * Scale) + Xmid, (int)(0.48 * Scale) + Ymid, (int)(0.25 * Scale) + Xmid, (int)(0.57 * Scale) + Ymid);
            // Open three-segment run from the lower edge (y 1.00) up to y 0.75 and back down on
            // the right.
            g.DrawLine(aPen, (int)(0.31 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid, (int)(0.27 * Scale) + Xmid, (int)(0.75 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.27 * Scale) + Xmid, (int)(0.75 * Scale) + Ymid, (int)(1.88 * Scale) + Xmid, (int)(0.75 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.88 * Scale) + Xmid, (int)(0.75 * Scale) + Ymid, (int)(1.84 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid);

            // Two short mirrored steps at y 0.85 that meet the y 1.00 line, one on each side of
            // the centre.
            g.DrawLine(aPen, (int)(0.28 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid, (int)(0.61 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.61 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid, (int)(0.65 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.50 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid, (int)(1.54 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.55 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid, (int)(1.87 * Scale) + Xmid, (int)(0.85 * Scale) + Ymid);
            // Closed four-segment band from y 1.00 to 1.31. The following line splits it at y
            // 1.20.
            g.DrawLine(aPen, (int)(0.22 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid, (int)(1.93 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.93 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid, (int)(1.88 * Scale) + Xmid, (int)(1.31 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.88 * Scale) + Xmid, (int)(1.31 * Scale) + Ymid, (int)(0.27 * Scale) + Xmid, (int)(1.31 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.27 * Scale) + Xmid, (int)(1.31 * Scale) + Ymid, (int)(0.22 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.24 * Scale) + Xmid, (int)(1.20 * Scale) + Ymid, (int)(1.89 * Scale) + Xmid, (int)(1.20 * Scale) + Ymid);

            // Rectangle 0.69 wide and 0.14 high, starting at x 0.73, so it sits near the middle of
            // the band.
            g.DrawRectangle(aPen, (int)(0.73 * Scale) + Xmid, (int)(1.03 * Scale) + Ymid, (int)(0.69 * Scale), (int)(0.14 * Scale));

            // Two open U shapes drop from the band to y 1.52, the largest y in this method. That
            // is why Ymid subtracts 1.52*Scale: these bottoms land on Ybase.
            g.DrawLine(aPen, (int)(0.29 * Scale) + Xmid, (int)(1.31 * Scale) + Ymid, (int)(0.29 * Scale) + Xmid, (int)(1.52 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.29 * Scale) + Xmid, (int)(1.52 * Scale) + Ymid, (int)(0.51 * Scale) + Xmid, (int)(1.52 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.51 * Scale) + Xmid, (int)(1.52 * Scale) + Ymid, (int)(0.51 * Scale) + Xmid, (int)(1.31 * Scale) + Ymid);

            g.DrawLine(aPen, (int)(1.64 * Scale) + Xmid, (int)(1.31 * Scale) + Ymid, (int)(1.64 * Scale) + Xmid, (int)(1.52 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.64 * Scale) + Xmid, (int)(1.52 * Scale) + Ymid, (int)(1.86 * Scale) + Xmid, (int)(1.52 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.86 * Scale) + Xmid, (int)(1.52 * Scale) + Ymid, (int)(1.86 * Scale) + Xmid, (int)(1.31 * Scale) + Ymid);

            // Open three-segment stubs stick out to x 0 on the left and 2.15 on the right at y
            // 0.43 to 0.57. They set the full width that the 1.08 centring offset is based on.
            g.DrawLine(aPen, (int)(0.20 * Scale) + Xmid, (int)(0.56 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(0.56 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(0.56 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(0.44 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(0.44 * Scale) + Ymid, (int)(0.23 * Scale) + Xmid, (int)(0.43 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.95 * Scale) + Xmid, (int)(0.56 * Scale) + Ymid, (int)(2.15 * Scale) + Xmid, (int)(0.57 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.15 * Scale) + Xmid, (int)(0.57 * Scale) + Ymid, (int)(2.15 * Scale) + Xmid, (int)(0.44 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.15 * Scale) + Xmid, (int)(0.44 * Scale) + Ymid, (int)(1.91 * Scale) + Xmid, (int)(0.43 * Scale) + Ymid);
        }

        /// <summary>
        /// Draws a front-view bus-like outline over a 2.39 by 3.00 box. Xmid subtracts 1.20 (about
        /// 2.39 / 2) and Ymid subtracts 3.00, so the bottom middle of the box sits on (Xbase,
        /// Ybase).
        /// </summary>
        public static void DrawBusFront(Graphics g, Pen aPen, int Xbase, int Ybase, double Scale)
        {
            int Xmid = Xbase - (int)(1.20 * Scale);
            int Ymid = Ybase - (int)(3.00 * Scale);

            // Closed ten-segment outer outline that starts and ends at (0.06, 2.72). Its upper
            // corners are cut at y 0.09 and 0.20.
            g.DrawLine(aPen, (int)(0.06 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(2.49 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(2.49 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(0.20 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(0.20 * Scale) + Ymid, (int)(0.23 * Scale) + Xmid, (int)(0.09 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.23 * Scale) + Xmid, (int)(0.09 * Scale) + Ymid, (int)(0.83 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.83 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(1.56 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.56 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(2.16 * Scale) + Xmid, (int)(0.09 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.16 * Scale) + Xmid, (int)(0.09 * Scale) + Ymid, (int)(2.39 * Scale) + Xmid, (int)(0.20 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.39 * Scale) + Xmid, (int)(0.20 * Scale) + Ymid, (int)(2.39 * Scale) + Xmid, (int)(2.49 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.39 * Scale) + Xmid, (int)(2.49 * Scale) + Ymid, (int)(2.33 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.33 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid, (int)(0.06 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid);

            // Two rectangles, given as corner, width and height: a narrow 1.4 by 0.28 box near the
            // top, and a large 2.23 by 1.7 box that covers most of the upper face.
            g.DrawRectangle(aPen, (int)(0.49 * Scale) + Xmid, (int)(0.12 * Scale) + Ymid, (int)(1.4 * Scale), (int)(0.28 * Scale));
            g.DrawRectangle(aPen, (int)(0.08 * Scale) + Xmid, (int)(0.45 * Scale) + Ymid, (int)(2.23 * Scale), (int)(1.7 * Scale));

            // Closed four-segment shape in the lower left corner. The next four segments mirror it
            // on the right around x 1.195.
            g.DrawLine(aPen, (int)(0.13 * Scale) + Xmid, (int)(2.61 * Scale) + Ymid, (int)(0.13 * Scale) + Xmid, (int)(2.28 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.13 * Scale) + Xmid, (int)(2.28 * Scale) + Ymid, (int)(0.50 * Scale) + Xmid, (int)(2.44 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.50 * Scale) + Xmid, (int)(2.44 * Scale) + Ymid, (int)(0.50 * Scale) + Xmid, (int)(2.61 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.50 * Scale) + Xmid, (int)(2.61 * Scale) + Ymid, (int)(0.13 * Scale) + Xmid, (int)(2.61 * Scale) + Ymid);

            g.DrawLine(aPen, (int)(1.89 * Scale) + Xmid, (int)(2.61 * Scale) + Ymid, (int)(1.89 * Scale) + Xmid, (int)(2.44 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.89 * Scale) + Xmid, (int)(2.44 * Scale) + Ymid, (int)(2.26 * Scale) + Xmid, (int)(2.28 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.26 * Scale) + Xmid, (int)(2.28 * Scale) + Ymid, (int)(2.26 * Scale) + Xmid, (int)(2.61 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.26 * Scale) + Xmid, (int)(2.61 * Scale) + Ymid, (int)(1.89 * Scale) + Xmid, (int)(2.61 * Scale) + Ymid);

            // Closed trapezoid centred between x 0.78 and 1.61, wider at y 2.39 than at 2.57.
            g.DrawLine(aPen, (int)(0.9 * Scale) + Xmid, (int)(2.57 * Scale) + Ymid, (int)(0.78 * Scale) + Xmid, (int)(2.39 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.78 * Scale) + Xmid, (int)(2.39 * Scale) + Ymid, (int)(1.61 * Scale) + Xmid, (int)(2.39 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.61 * Scale) + Xmid, (int)(2.39 * Scale) + Ymid, (int)(1.5 * Scale) + Xmid, (int)(2.57 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(1.5 * Scale) + Xmid, (int)(2.57 * Scale) + Ymid, (int)(0.9 * Scale) + Xmid, (int)(2.57 * Scale) + Ymid);

            // Two open U shapes from the outline's bottom edge (y 2.72) down to y 3.00. They are
            // the only parts at y 3.00, so they land on Ybase.
            g.DrawLine(aPen, (int)(0.07 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid, (int)(0.11 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.11 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid, (int)(0.33 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.33 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid, (int)(0.33 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid);

            g.DrawLine(aPen, (int)(2.06 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid, (int)(2.06 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.06 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid, (int)(2.28 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.28 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid, (int)(2.33 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid);
        }

        /// <summary>
        /// Draws the rear-view counterpart over the same 2.39 by 3.00 box with the same offsets.
        /// The front and rear views drawn at one anchor therefore cover the same footprint.
        /// </summary>
        public static void DrawBusBack(Graphics g, Pen aPen, int Xbase, int Ybase, double Scale)
        {
            int Xmid = Xbase - (int)(1.20 * Scale);
            int Ymid = Ybase - (int)(3.00 * Scale);

            // Closed eight-segment outer outline with short 45-degree cuts at both top corners.
            // The last line crosses the full width at y 2.40.
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(2.48 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(0.14 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(0.14 * Scale) + Ymid, (int)(0.14 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.14 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(2.25 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.25 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(2.39 * Scale) + Xmid, (int)(0.14 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.39 * Scale) + Xmid, (int)(0.14 * Scale) + Ymid, (int)(2.39 * Scale) + Xmid, (int)(2.48 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.39 * Scale) + Xmid, (int)(2.48 * Scale) + Ymid, (int)(2.33 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.33 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid, (int)(0.06 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.06 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(2.48 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(2.40 * Scale) + Ymid, (int)(2.39 * Scale) + Xmid, (int)(2.40 * Scale) + Ymid);

            // Two 0.32 by 0.10 rectangles at the top corners, placed symmetrically: the left one
            // starts 0.18 from the left edge and the right one ends at 2.21, 0.18 from the right
            // edge.
            g.DrawRectangle(aPen, (int)(0.18 * Scale) + Xmid, (int)(0.04 * Scale) + Ymid, (int)(0.32 * Scale), (int)(0.10 * Scale));
            g.DrawRectangle(aPen, (int)(1.89 * Scale) + Xmid, (int)(0.04 * Scale) + Ymid, (int)(0.32 * Scale), (int)(0.10 * Scale));

            // A large 2.21 by 1.07 rectangle on the upper face, and a 0.72 by 0.14 rectangle
            // centred near the bottom (x 0.83 to 1.55).
            g.DrawRectangle(aPen, (int)(0.11 * Scale) + Xmid, (int)(0.30 * Scale) + Ymid, (int)(2.21 * Scale), (int)(1.07 * Scale));
            g.DrawRectangle(aPen, (int)(0.83 * Scale) + Xmid, (int)(2.49 * Scale) + Ymid, (int)(0.72 * Scale), (int)(0.14 * Scale));

            // Two tall 0.17 by 0.73 rectangles flush with the left edge and, mirrored, from x
            // 2.23. The right one ends at 2.40, a hundredth past the outline's 2.39.
            g.DrawRectangle(aPen, (int)(0.00 * Scale) + Xmid, (int)(1.60 * Scale) + Ymid, (int)(0.17 * Scale), (int)(0.73 * Scale));
            g.DrawRectangle(aPen, (int)(2.23 * Scale) + Xmid, (int)(1.60 * Scale) + Ymid, (int)(0.17 * Scale), (int)(0.73 * Scale));

            // Same two bottom U shapes as in the front view, down to y 3.00 on Ybase.
            g.DrawLine(aPen, (int)(0.07 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid, (int)(0.11 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.11 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid, (int)(0.33 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.33 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid, (int)(0.33 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid);

            g.DrawLine(aPen, (int)(2.06 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid, (int)(2.06 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.06 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid, (int)(2.28 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(2.28 * Scale) + Xmid, (int)(3.00 * Scale) + Ymid, (int)(2.33 * Scale) + Xmid, (int)(2.72 * Scale) + Ymid);
        }

        /// <summary>
        /// Draws a standing figure about 0.51 wide and 1.79 tall. Xmid subtracts 0.25 to centre the
        /// width on Xbase. Ymid subtracts 1.80, so the lowest point (y 1.79) sits 0.01*Scale above
        /// Ybase; at Scale 100 that is one pixel.
        /// </summary>
        public static void DrawMan(Graphics g, Pen aPen, int Xbase, int Ybase, double Scale)
        {
            int Xmid = Xbase - (int)(0.25 * Scale);
            int Ymid = Ybase - (int)(1.80 * Scale);

            // Closed six-segment loop at the top, from (0.25, 0.24) up to y 0 and back.
            g.DrawLine(aPen, (int)(0.25 * Scale) + Xmid, (int)(0.24 * Scale) + Ymid, (int)(0.17 * Scale) + Xmid, (int)(0.19 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.17 * Scale) + Xmid, (int)(0.19 * Scale) + Ymid, (int)(0.17 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.17 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(0.30 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.30 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(0.33 * Scale) + Xmid, (int)(0.04 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.33 * Scale) + Xmid, (int)(0.04 * Scale) + Ymid, (int)(0.33 * Scale) + Xmid, (int)(0.19 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.33 * Scale) + Xmid, (int)(0.19 * Scale) + Ymid, (int)(0.25 * Scale) + Xmid, (int)(0.24 * Scale) + Ymid);

            // Open seven-segment run down the left side to y 1.16, across the top at about y 0.25
            // to 0.29, and down the right side to y 1.03.
            g.DrawLine(aPen, (int)(0.11 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid, (int)(0.11 * Scale) + Xmid, (int)(1.16 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.11 * Scale) + Xmid, (int)(1.16 * Scale) + Ymid, (int)(0.07 * Scale) + Xmid, (int)(1.16 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.07 * Scale) + Xmid, (int)(1.16 * Scale) + Ymid, (int)(0.01 * Scale) + Xmid, (int)(0.74 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.01 * Scale) + Xmid, (int)(0.74 * Scale) + Ymid, (int)(0.03 * Scale) + Xmid, (int)(0.32 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.03 * Scale) + Xmid, (int)(0.32 * Scale) + Ymid, (int)(0.22 * Scale) + Xmid, (int)(0.25 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.22 * Scale) + Xmid, (int)(0.25 * Scale) + Ymid, (int)(0.48 * Scale) + Xmid, (int)(0.29 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.48 * Scale) + Xmid, (int)(0.29 * Scale) + Ymid, (int)(0.51 * Scale) + Xmid, (int)(1.03 * Scale) + Ymid);

            // A single inner stroke on the left, then a closed four-segment shape between y 1.18
            // and 1.59.
            g.DrawLine(aPen, (int)(0.11 * Scale) + Xmid, (int)(0.43 * Scale) + Ymid, (int)(0.13 * Scale) + Xmid, (int)(0.96 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.12 * Scale) + Xmid, (int)(1.18 * Scale) + Ymid, (int)(0.14 * Scale) + Xmid, (int)(1.59 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.14 * Scale) + Xmid, (int)(1.59 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(1.59 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(1.59 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(1.32 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(1.32 * Scale) + Ymid, (int)(0.12 * Scale) + Xmid, (int)(1.18 * Scale) + Ymid);

            // Two open three-segment runs that go down to y 1.71 to 1.79. These contain the
            // figure's lowest points.
            g.DrawLine(aPen, (int)(0.17 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid, (int)(0.22 * Scale) + Xmid, (int)(1.79 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.22 * Scale) + Xmid, (int)(1.79 * Scale) + Ymid, (int)(0.33 * Scale) + Xmid, (int)(1.78 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.33 * Scale) + Xmid, (int)(1.78 * Scale) + Ymid, (int)(0.30 * Scale) + Xmid, (int)(0.99 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.30 * Scale) + Xmid, (int)(0.99 * Scale) + Ymid, (int)(0.36 * Scale) + Xmid, (int)(1.73 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.36 * Scale) + Xmid, (int)(1.73 * Scale) + Ymid, (int)(0.50 * Scale) + Xmid, (int)(1.71 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.50 * Scale) + Xmid, (int)(1.71 * Scale) + Ymid, (int)(0.44 * Scale) + Xmid, (int)(0.93 * Scale) + Ymid);

            // Two short separate strokes near the bottom of the two runs above.
            g.DrawLine(aPen, (int)(0.21 * Scale) + Xmid, (int)(1.61 * Scale) + Ymid, (int)(0.32 * Scale) + Xmid, (int)(1.60 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.35 * Scale) + Xmid, (int)(1.54 * Scale) + Ymid, (int)(0.48 * Scale) + Xmid, (int)(1.52 * Scale) + Ymid);
        }

        /// <summary>
        /// Draws a second standing figure about 0.61 wide and 1.77 tall. Xmid subtracts 0.31 (about
        /// half the width), and Ymid subtracts 1.77, so the lowest point at y 1.77 lands exactly on
        /// Ybase.
        /// </summary>
        public static void DrawWoman(Graphics g, Pen aPen, int Xbase, int Ybase, double Scale)
        {
            int Xmid = Xbase - (int)(0.31 * Scale);
            int Ymid = Ybase - (int)(1.77 * Scale);

            // The first two segments form the left upper edge. The next five form a loop at the
            // top that starts and ends at (0.25, 0.24); it is not joined to the left edge, which
            // stops at (0.25, 0.21).
            g.DrawLine(aPen, (int)(0.05 * Scale) + Xmid, (int)(1.02 * Scale) + Ymid, (int)(0.09 * Scale) + Xmid, (int)(0.29 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.09 * Scale) + Xmid, (int)(0.29 * Scale) + Ymid, (int)(0.25 * Scale) + Xmid, (int)(0.21 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.25 * Scale) + Xmid, (int)(0.24 * Scale) + Ymid, (int)(0.25 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.25 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(0.39 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.39 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(0.42 * Scale) + Xmid, (int)(0.10 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.42 * Scale) + Xmid, (int)(0.10 * Scale) + Ymid, (int)(0.39 * Scale) + Xmid, (int)(0.25 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.39 * Scale) + Xmid, (int)(0.25 * Scale) + Ymid, (int)(0.25 * Scale) + Xmid, (int)(0.24 * Scale) + Ymid);

            // Open three-segment run down the right side to y 1.00, ending with a short stroke
            // back toward the centre.
            g.DrawLine(aPen, (int)(0.39 * Scale) + Xmid, (int)(0.22 * Scale) + Ymid, (int)(0.52 * Scale) + Xmid, (int)(0.27 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.52 * Scale) + Xmid, (int)(0.27 * Scale) + Ymid, (int)(0.61 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.61 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid, (int)(0.55 * Scale) + Xmid, (int)(1.00 * Scale) + Ymid);

            // Five-segment shape on the left between y 0.59 and 1.51. It starts at x 0.13 and
            // finishes at x 0.15 on the same row.
            g.DrawLine(aPen, (int)(0.13 * Scale) + Xmid, (int)(0.59 * Scale) + Ymid, (int)(0.12 * Scale) + Xmid, (int)(1.27 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.12 * Scale) + Xmid, (int)(1.27 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(1.31 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(1.31 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(1.49 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(1.49 * Scale) + Ymid, (int)(0.13 * Scale) + Xmid, (int)(1.51 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.13 * Scale) + Xmid, (int)(1.51 * Scale) + Ymid, (int)(0.15 * Scale) + Xmid, (int)(0.59 * Scale) + Ymid);

            // A short inner stroke, then an open three-segment run whose base lies at about y 1.37
            // to 1.40.
            g.DrawLine(aPen, (int)(0.17 * Scale) + Xmid, (int)(0.39 * Scale) + Ymid, (int)(0.19 * Scale) + Xmid, (int)(0.67 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.20 * Scale) + Xmid, (int)(0.83 * Scale) + Ymid, (int)(0.18 * Scale) + Xmid, (int)(1.40 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.18 * Scale) + Xmid, (int)(1.40 * Scale) + Ymid, (int)(0.57 * Scale) + Xmid, (int)(1.37 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.57 * Scale) + Xmid, (int)(1.37 * Scale) + Ymid, (int)(0.47 * Scale) + Xmid, (int)(0.43 * Scale) + Ymid);

            // Two open three-segment runs reach down to y 1.75 to 1.77 and hold the figure's
            // lowest points.
            g.DrawLine(aPen, (int)(0.23 * Scale) + Xmid, (int)(1.40 * Scale) + Ymid, (int)(0.26 * Scale) + Xmid, (int)(1.77 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.26 * Scale) + Xmid, (int)(1.77 * Scale) + Ymid, (int)(0.33 * Scale) + Xmid, (int)(1.75 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.33 * Scale) + Xmid, (int)(1.75 * Scale) + Ymid, (int)(0.33 * Scale) + Xmid, (int)(1.39 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.36 * Scale) + Xmid, (int)(1.38 * Scale) + Ymid, (int)(0.40 * Scale) + Xmid, (int)(1.76 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.40 * Scale) + Xmid, (int)(1.76 * Scale) + Ymid, (int)(0.48 * Scale) + Xmid, (int)(1.76 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.48 * Scale) + Xmid, (int)(1.76 * Scale) + Ymid, (int)(0.47 * Scale) + Xmid, (int)(1.37 * Scale) + Ymid);
        }

        /// <summary>
        /// Draws a third figure about 0.95 wide and 1.72 tall. Xmid subtracts 0.48 (about half the
        /// width) and Ymid subtracts 1.73, so the lowest point at y 1.72 ends 0.01*Scale above
        /// Ybase.
        /// </summary>
        public static void DrawChild(Graphics g, Pen aPen, int Xbase, int Ybase, double Scale)
        {
            int Xmid = Xbase - (int)(0.48 * Scale);
            int Ymid = Ybase - (int)(1.73 * Scale);

            // Closed six-segment loop at the top, from (0.24, 0.21) up to y 0 and back.
            g.DrawLine(aPen, (int)(0.24 * Scale) + Xmid, (int)(0.21 * Scale) + Ymid, (int)(0.17 * Scale) + Xmid, (int)(0.19 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.17 * Scale) + Xmid, (int)(0.19 * Scale) + Ymid, (int)(0.16 * Scale) + Xmid, (int)(0.06 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.16 * Scale) + Xmid, (int)(0.06 * Scale) + Ymid, (int)(0.17 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.17 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(0.28 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.28 * Scale) + Xmid, (int)(0.00 * Scale) + Ymid, (int)(0.29 * Scale) + Xmid, (int)(0.17 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.29 * Scale) + Xmid, (int)(0.17 * Scale) + Ymid, (int)(0.24 * Scale) + Xmid, (int)(0.21 * Scale) + Ymid);

            // Open nine-segment run down the left, across the top near y 0.27, and out to the
            // right at (0.59, 0.96).
            g.DrawLine(aPen, (int)(0.11 * Scale) + Xmid, (int)(1.53 * Scale) + Ymid, (int)(0.13 * Scale) + Xmid, (int)(0.94 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.13 * Scale) + Xmid, (int)(0.94 * Scale) + Ymid, (int)(0.12 * Scale) + Xmid, (int)(0.42 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.12 * Scale) + Xmid, (int)(0.42 * Scale) + Ymid, (int)(0.06 * Scale) + Xmid, (int)(0.99 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.06 * Scale) + Xmid, (int)(0.99 * Scale) + Ymid, (int)(0.00 * Scale) + Xmid, (int)(0.99 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.00 * Scale) + Xmid, (int)(0.99 * Scale) + Ymid, (int)(0.02 * Scale) + Xmid, (int)(0.47 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.02 * Scale) + Xmid, (int)(0.47 * Scale) + Ymid, (int)(0.07 * Scale) + Xmid, (int)(0.27 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.07 * Scale) + Xmid, (int)(0.27 * Scale) + Ymid, (int)(0.22 * Scale) + Xmid, (int)(0.26 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.22 * Scale) + Xmid, (int)(0.26 * Scale) + Ymid, (int)(0.41 * Scale) + Xmid, (int)(0.27 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.41 * Scale) + Xmid, (int)(0.27 * Scale) + Ymid, (int)(0.59 * Scale) + Xmid, (int)(0.96 * Scale) + Ymid);

            // Closed four-segment shape between y 1.45 and 1.70. The run after it starts at its
            // right corner (0.23, 1.45).
            g.DrawLine(aPen, (int)(0.15 * Scale) + Xmid, (int)(1.45 * Scale) + Ymid, (int)(0.15 * Scale) + Xmid, (int)(1.70 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.15 * Scale) + Xmid, (int)(1.70 * Scale) + Ymid, (int)(0.25 * Scale) + Xmid, (int)(1.67 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.25 * Scale) + Xmid, (int)(1.67 * Scale) + Ymid, (int)(0.23 * Scale) + Xmid, (int)(1.45 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.23 * Scale) + Xmid, (int)(1.45 * Scale) + Ymid, (int)(0.15 * Scale) + Xmid, (int)(1.45 * Scale) + Ymid);

            // Open eight-segment run from (0.23, 1.45) up to y 0.98, down to y 1.66 and back up to
            // y 0.59.
            g.DrawLine(aPen, (int)(0.23 * Scale) + Xmid, (int)(1.45 * Scale) + Ymid, (int)(0.25 * Scale) + Xmid, (int)(0.98 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.25 * Scale) + Xmid, (int)(0.98 * Scale) + Ymid, (int)(0.27 * Scale) + Xmid, (int)(1.37 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.27 * Scale) + Xmid, (int)(1.37 * Scale) + Ymid, (int)(0.32 * Scale) + Xmid, (int)(1.48 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.32 * Scale) + Xmid, (int)(1.48 * Scale) + Ymid, (int)(0.30 * Scale) + Xmid, (int)(1.66 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.30 * Scale) + Xmid, (int)(1.66 * Scale) + Ymid, (int)(0.38 * Scale) + Xmid, (int)(1.65 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.38 * Scale) + Xmid, (int)(1.65 * Scale) + Ymid, (int)(0.42 * Scale) + Xmid, (int)(1.46 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.42 * Scale) + Xmid, (int)(1.46 * Scale) + Ymid, (int)(0.39 * Scale) + Xmid, (int)(1.38 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.39 * Scale) + Xmid, (int)(1.38 * Scale) + Ymid, (int)(0.40 * Scale) + Xmid, (int)(0.59 * Scale) + Ymid);

            // This part lies at x 0.42 to 0.95, to the right of the rest. It sets the figure's
            // full width, which the 0.48 centring offset depends on.
            g.DrawLine(aPen, (int)(0.42 * Scale) + Xmid, (int)(0.62 * Scale) + Ymid, (int)(0.54 * Scale) + Xmid, (int)(0.95 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.58 * Scale) + Xmid, (int)(1.04 * Scale) + Ymid, (int)(0.70 * Scale) + Xmid, (int)(1.26 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.70 * Scale) + Xmid, (int)(1.26 * Scale) + Ymid, (int)(0.77 * Scale) + Xmid, (int)(1.20 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.77 * Scale) + Xmid, (int)(1.20 * Scale) + Ymid, (int)(0.78 * Scale) + Xmid, (int)(1.72 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.78 * Scale) + Xmid, (int)(1.72 * Scale) + Ymid, (int)(0.73 * Scale) + Xmid, (int)(1.64 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.73 * Scale) + Xmid, (int)(1.64 * Scale) + Ymid, (int)(0.78 * Scale) + Xmid, (int)(1.63 * Scale) + Ymid);

            // Open runs that reach the right-most coordinate, 0.95.
            g.DrawLine(aPen, (int)(0.74 * Scale) + Xmid, (int)(0.95 * Scale) + Ymid, (int)(0.74 * Scale) + Xmid, (int)(0.82 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.74 * Scale) + Xmid, (int)(0.82 * Scale) + Ymid, (int)(0.87 * Scale) + Xmid, (int)(0.82 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.87 * Scale) + Xmid, (int)(0.82 * Scale) + Ymid, (int)(0.87 * Scale) + Xmid, (int)(1.01 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.89 * Scale) + Xmid, (int)(1.05 * Scale) + Ymid, (int)(0.92 * Scale) + Xmid, (int)(1.03 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.92 * Scale) + Xmid, (int)(1.03 * Scale) + Ymid, (int)(0.95 * Scale) + Xmid, (int)(1.34 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.89 * Scale) + Xmid, (int)(1.37 * Scale) + Ymid, (int)(0.90 * Scale) + Xmid, (int)(1.68 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.90 * Scale) + Xmid, (int)(1.68 * Scale) + Ymid, (int)(0.87 * Scale) + Xmid, (int)(1.69 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.87 * Scale) + Xmid, (int)(1.69 * Scale) + Ymid, (int)(0.84 * Scale) + Xmid, (int)(1.53 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.84 * Scale) + Xmid, (int)(1.53 * Scale) + Ymid, (int)(0.89 * Scale) + Xmid, (int)(1.52 * Scale) + Ymid);

            // Two short strokes joining the right part near y 1 to 1.1.
            g.DrawLine(aPen, (int)(0.63 * Scale) + Xmid, (int)(0.99 * Scale) + Ymid, (int)(0.73 * Scale) + Xmid, (int)(1.11 * Scale) + Ymid);
            g.DrawLine(aPen, (int)(0.73 * Scale) + Xmid, (int)(1.11 * Scale) + Ymid, (int)(0.76 * Scale) + Xmid, (int)(1.04 * Scale) + Ymid);
        }

        /// <summary>
        /// Draws one side-view tree, trunk and canopy as one closed polygon, scaled to
        /// TreesCanopyWidth by TreesHeight (both multiplied by Scale). Trunk width therefore grows
        /// with canopy width. The bottom middle of the polygon sits on (Xbase, Ybase).
        /// </summary>
        public static void DrawTree(Graphics g, Pen aPen, int Xbase, int Ybase, double TreesHeight, double TreesCanopyWidth, double Scale)
        {
            // Paired arrays: point i is (TreeX[i], TreeY[i]) on an integer grid that is normalised
            // by its own maxima below, so only the shape matters, not the grid size. Both arrays
            // hold 36 entries, and every loop indexes both by TreeY.Length, so any edit must keep
            // their lengths equal.
            double[] TreeX = new double[]{ 0, 22, 52, 67, 91, 106, 131, 145, 133, 154, 165, 143, 166, 170, 160, 137, 158, 152, 106, 90, 94, 105, 72, 78, 81, 48, 24, 34, 16, 2, 4, 17, 0, 4, 0, 20 };
            double[] TreeY = new double[]{ 76, 14, 6, 9, 0, 0, 9, 33, 41, 38, 96, 107, 107, 147, 192, 199, 203, 224, 233, 224, 325, 338, 338, 325, 223, 234, 212, 207, 207, 170, 162, 158, 149, 114, 90, 95 };
            // MaxX and MaxY become the grid extents, 170 across and 338 down. Both minima are 0,
            // so dividing by the maxima maps the grid onto 0..1.
            double MaxX = 0, MaxY;
            System.Drawing.Point P1, P2;

            for(int i = 0; i < TreeY.Length; i++)
            {
                MaxX = Math.Max(MaxX, TreeX[i]);
            }
            MaxY = 0;
            for(int i = 0; i < TreeY.Length; i++)
            {
                MaxY = Math.Max(MaxY, TreeY[i]);
            }           

            // x maps grid 0..170 onto Xbase - W*S/2 .. Xbase + W*S/2, and y maps grid 0..338 onto
            // Ybase - H*S .. Ybase. Example: W 4, H 6, S 10 at (200, 400). Point 0, grid (0, 76),
            // goes to x = 200 - 20 + 0 = 180 and y = 400 - 60 + 60*76/338 = 353.49, which
            // truncates to 353. Grid y 338 lands on 400.
            for (int i = 0; i <= TreeY.Length-1; i++)
            {
                P1 = new System.Drawing.Point((int)(Xbase - 0.5 * TreesCanopyWidth * Scale + TreesCanopyWidth * Scale * TreeX[i] / MaxX),
                    (int)(Ybase - TreesHeight * Scale + TreesHeight * Scale * TreeY[i] / MaxY));
                // Each pass draws the segment from point i to point i + 1. The last pass wraps
                // back to point 0, so the polygon closes with 36 segments.
                if (i < TreeY.Length -1)
                {
                    P2 = new System.Drawing.Point((int)(Xbase - 0.5 * TreesCanopyWidth * Scale + TreesCanopyWidth * Scale * TreeX[i+1] / MaxX),
                        (int)(Ybase - TreesHeight * Scale + TreesHeight * Scale * TreeY[i+1] / MaxY));
                } else
                {
                    P2 = new System.Drawing.Point((int)(Xbase - 0.5 * TreesCanopyWidth * Scale + TreesCanopyWidth * Scale * TreeX[0] / MaxX),
                    (int)(Ybase - TreesHeight * Scale + TreesHeight * Scale * TreeY[0] / MaxY));
                }
                g.DrawLine(aPen, P1, P2);
            }
        }

        /// <summary>
        /// Draws one side-view tree from section iSection of aRouteData: a trunk path, then a
        /// canopy path above it, each filled with its colour when isTreeShaded is true and always
        /// outlined with aPen. Trunk height is TreesTrunkHeight, capped at 99% of TreesHeight; the
        /// canopy takes the rest of the height.
        /// </summary>
        public static void DrawTree(Graphics g, Pen aPen, int Xbase, int Ybase, TorraVia.DataStructures.Routes.RouteData aRouteData, int iSection, bool isTreeShaded, double Scale)
        {
            // Canopy outline of 33 points: the same grid as the other overload but without the
            // trunk points. The last point repeats the first (0, 76), so the path closes on
            // itself.
            double[] TreeX = new double[]{ 0, 22, 52, 67, 91, 106, 131, 145, 133, 154, 165, 143, 166, 170, 160, 137, 158, 152, 106, 90, 81, 48, 24, 34, 16, 2, 4, 17, 0, 4, 0, 20, 0 };
            double[] TreeY = new double[]{ 76, 14, 6, 9, 0, 0, 9, 33, 41, 38, 96, 107, 107, 147, 192, 199, 203, 224, 233, 224, 223, 234, 212, 207, 207, 170, 162, 158, 149, 114, 90, 95, 76 };
            // Trunk outline of 6 grid points. They are shifted to a zero origin below before
            // scaling.
            double[] TrunkX = new double[]{ 90, 94, 105, 72, 78, 81 };
            double[] TrunkY = new double[]{ 224, 325, 338, 338, 325, 223 };

            // The cap keeps at least 1% of TreesHeight for the canopy. Example: TreesHeight 5 and
            // TreesTrunkHeight 6 give a trunk of 4.95 and a canopy of 0.05; TreesHeight 8 and
            // TreesTrunkHeight 3 give 3 and 5.
            double RelativeTrunkLength =  Math.Min(aRouteData[iSection].TreesTrunkHeight, aRouteData[iSection].TreesHeight * 0.99);
            double RelativeCanopyLength = aRouteData[iSection].TreesHeight - RelativeTrunkLength;
            double MaxX = 0, MaxY;
            System.Drawing.Point[] ATreeTrunk;
            System.Drawing.Drawing2D.GraphicsPath GTreeTrunk;
            System.Drawing.Point[] ATreeCanopy;
            System.Drawing.Drawing2D.GraphicsPath GTreeCanopy;

            // Subtracting 72 gives TrunkX = 18, 22, 33, 0, 6, 9, so MaxX is 33. These arrays are
            // created fresh on every call, so the in-place shift is not repeated across calls.
            for (int i = 0; i < TrunkX.Length; i++)
            {
                TrunkX[i] -= 72;
                MaxX = Math.Max(MaxX, TrunkX[i]);
            }
            MaxY = 0;
            // Subtracting 223 gives TrunkY = 1, 102, 115, 115, 102, 0, so MaxY is 115 and the
            // trunk grid runs from 0 at the top to 115 at the ground.
            for (int i = 0; i < TrunkY.Length; i++)
            {
                TrunkY[i] -= 223;
                MaxY = Math.Max(MaxY, TrunkY[i]);
            }

            ATreeTrunk = new System.Drawing.Point[TrunkX.Length];

            // Every point gets type 1, GraphicsPath's line point type, so the path is made only of
            // straight segments between consecutive points.
            byte[] TrunkPointType = new byte[TrunkX.Length];

            for (int i = 0; i < TrunkX.Length; i++)
            {
                // The trunk is drawn 1.5 times TreesTrunkWidth wide, centred on Xbase, from Ybase
                // - trunk*S at grid 0 down to Ybase at grid 115. Example: TreesTrunkWidth 0.5 and
                // S 10 give a width of 7.5 pixels, from 196.25 to 203.75 around Xbase 200, which
                // truncate to 196 and 203.
                ATreeTrunk[i] = new System.Drawing.Point((int)(Xbase - 1.5 * aRouteData[iSection].TreesTrunkWidth * Scale * 0.5 + 1.5 * aRouteData[iSection].TreesTrunkWidth * Scale * TrunkX[i] / MaxX),
                    (int)(Ybase - RelativeTrunkLength * Scale + RelativeTrunkLength * Scale * TrunkY[i] / MaxY));
                TrunkPointType[i] = 1;
            }
            GTreeTrunk = new System.Drawing.Drawing2D.GraphicsPath(ATreeTrunk, TrunkPointType);

            // Fill comes before DrawPath so the outline stays visible on top of the fill. The
            // trunk is finished before the canopy, so the canopy fill covers any part of the trunk
            // it overlaps.
            if (isTreeShaded == true)
            {
                g.FillPath(new System.Drawing.SolidBrush(aRouteData[iSection].TreesTrunkColor), GTreeTrunk);
            }

            g.DrawPath(aPen, GTreeTrunk);

            // MaxX still holds the trunk extent of 33 and must be reset before it is reused for
            // the canopy, whose extent is 170.
            MaxX = 0;

            for (int i = 0; i < TreeX.Length; i++)
            {
                MaxX = Math.Max(MaxX, TreeX[i]);

            }
            MaxY = 0;

            for (int i = 0; i < TreeY.Length; i++)
            {
                MaxY = Math.Max(MaxY, TreeY[i]);
            }
            // The canopy's y divisor is fixed at 224, so grid row 224 maps exactly onto the trunk
            // top, Ybase - trunk*S. The points at 233 and 234 reach a little below it, into the
            // trunk area.
            MaxY = 224;

            ATreeCanopy = new System.Drawing.Point[TreeX.Length];
            byte[] CanopyPointType = new byte[TreeX.Length];

            for (int i = 0; i < TreeX.Length; i++)
            {
                // x spreads grid 0..170 over TreesCanopyWidth*S centred on Xbase. y puts grid 0 at
                // the full tree height, Ybase - (canopy + trunk)*S. Example: height 8, trunk 3,
                // canopy width 5, S 10 at (200, 400): x runs 175..225, grid y 0 maps to 320, 224
                // to 370 (the trunk top) and 234 to 372.23, which truncates to 372.
                ATreeCanopy[i] = new System.Drawing.Point((int)(Xbase - aRouteData[iSection].TreesCanopyWidth * Scale * 0.5 + aRouteData[iSection].TreesCanopyWidth * Scale * TreeX[i] / MaxX),
                (int)(Ybase - (RelativeCanopyLength + RelativeTrunkLength) * Scale + RelativeCanopyLength * Scale * TreeY[i] / MaxY));
                CanopyPointType[i] = 1;
            }

            GTreeCanopy = new System.Drawing.Drawing2D.GraphicsPath(ATreeCanopy, CanopyPointType);
           
            // Canopy fill and outline come last, so they are drawn over the trunk.
            if (isTreeShaded == true)
            {
                g.FillPath(new System.Drawing.SolidBrush(aRouteData[iSection].TreesCanopyColor), GTreeCanopy);
            }

            g.DrawPath(aPen, GTreeCanopy);
            
        }

        /// <summary>
        /// Draws a tree seen from above, centred on (Xbase, Ybase): first a canopy outline sized by
        /// TreesCanopyWidth, then a small trunk outline sized by TreesTrunkWidth on top of it. Each
        /// is filled with its section colour when isTreeShaded is true.
        /// </summary>
        public static void DrawTreeTop(Graphics g, Pen aPen, int Xbase, int Ybase, TorraVia.DataStructures.Routes.RouteData aRouteData, int iSection, bool isTreeShaded, double Scale)
        {
            // Paired 39-point canopy grid whose last point repeats the first, (0, 78), so the path
            // closes. TreeY supplies the screen x value and TreeX the screen y value in the
            // mapping below.
            double[] TreeY = new double[] { 0, 15, 3, 12, 19, 17, 37, 49, 48, 88, 95, 105, 124, 131, 139, 135, 151, 160, 151, 163, 159, 153, 155, 141, 130, 135, 115, 99, 80, 77, 65, 48, 42, 29, 13, 25, 11, 4, 0 };
            double[] TreeX = new double[] { 78, 74, 69, 38, 43, 31, 13, 23, 9, 0, 14, 3, 10, 17, 25, 37, 30, 50, 60, 64, 99, 106, 117, 134, 132, 147, 160, 153, 159, 143, 153, 152, 142, 145, 120, 114, 114, 104, 78 };
            double[] TrunkY = new double[] { 77, 83, 88, 89, 84, 79, 77 };
            double[] TrunkX = new double[] { 76, 71, 73, 78, 83, 82, 76 };
            double MaxCanopyDiameter = 0;

            double MaxTrunkDiameter;

            // Both grid axes are divided by one common maximum, max(163, 160) = 163. The canopy
            // keeps its proportions instead of being stretched to a square.
            for (int i = 0; i < TreeY.Length; i++)
            {
                MaxCanopyDiameter = Math.Max(MaxCanopyDiameter, TreeY[i]);
            }
            double MaxCanopyDiameterX = 0;
            MaxCanopyDiameterX = 0;
            for (int i = 0; i < TreeX.Length; i++)
            {
                MaxCanopyDiameterX = Math.Max(MaxCanopyDiameterX, TreeX[i]);
            }
            MaxCanopyDiameter = Math.Max(MaxCanopyDiameter, MaxCanopyDiameterX);

            System.Drawing.Point[] ATreeCanopy = new System.Drawing.Point[TreeY.Length];

            byte[] CanopyPointType = new byte[TreeY.Length];

            // Both screen axes start half a canopy width before the anchor and span one canopy
            // width. Example: width 6, S 10 at (200, 200). Point 0, grid (0, 78), gives x = 170
            // and y = 170 + 60*78/163 = 198.71, which truncates to 198. The widest grid value,
            // 163, reaches x 230; the largest down value, 160, reaches y 228.9, which truncates to
            // 228.
            for (int i = 0; i < TreeY.Length; i++)
            {
                ATreeCanopy[i] = new System.Drawing.Point((int)(Xbase - aRouteData[iSection].TreesCanopyWidth * Scale * 0.5 + aRouteData[iSection].TreesCanopyWidth * Scale * TreeY[i] / MaxCanopyDiameter),
                (int)(Ybase - aRouteData[iSection].TreesCanopyWidth * Scale * 0.5 + aRouteData[iSection].TreesCanopyWidth * Scale * TreeX[i] / MaxCanopyDiameter));
                CanopyPointType[i] = 1;
            }
            System.Drawing.Drawing2D.GraphicsPath GTreeCanopy = new System.Drawing.Drawing2D.GraphicsPath(ATreeCanopy, CanopyPointType);

            // The canopy is filled and outlined before the trunk, so the trunk outline stays
            // visible over the canopy fill.
            if (isTreeShaded == true)
            {
                g.FillPath(new System.Drawing.SolidBrush(aRouteData[iSection].TreesCanopyColor), GTreeCanopy);
            }

            g.DrawPath(aPen, GTreeCanopy);

            // After the shifts, the trunk grids become 0, 6, 11, 12, 7, 2, 0 and 5, 0, 2, 7, 12,
            // 11, 5. Both reach 12, which becomes the common divisor.
            MaxTrunkDiameter = 0;
            for (int i = 0; i < TrunkY.Length; i++)
            {
                TrunkY[i] -= 77; //minimum x is 77
                MaxTrunkDiameter = Math.Max(MaxTrunkDiameter, TrunkY[i]);
            }
            double MaxTrunkDiameterX = 0;
            for (int i = 0; i < TrunkX.Length; i++)
            {
                TrunkX[i] -= 71; //minimum x is 71
                MaxTrunkDiameterX = Math.Max(MaxTrunkDiameterX, TrunkX[i]);
            }
            MaxTrunkDiameter = Math.Max(MaxTrunkDiameter, MaxTrunkDiameterX);

            System.Drawing.Point[] ATreeTrunk = new System.Drawing.Point[TrunkY.Length];
            byte[] TrunkPointType = new byte[TrunkY.Length];

            // Same centring as the canopy, but over TreesTrunkWidth*S. Unlike the side view, the
            // 1.5 factor is not applied here. Example: trunk width 0.5 and S 10 at Xbase 200 give
            // x from 197.5 to 202.5, which truncate to 197 and 202.
            for (int i = 0; i < TrunkY.Length; i++)
            {
                ATreeTrunk[i] = new System.Drawing.Point((int)(Xbase - aRouteData[iSection].TreesTrunkWidth * Scale * 0.5 + aRouteData[iSection].TreesTrunkWidth * Scale * TrunkY[i] / MaxTrunkDiameter),
                (int)(Ybase - aRouteData[iSection].TreesTrunkWidth * Scale * 0.5 + aRouteData[iSection].TreesTrunkWidth * Scale * TrunkX[i] / MaxTrunkDiameter));
                TrunkPointType[i] = 1;
            }
            System.Drawing.Drawing2D.GraphicsPath GTreeTrunk = new System.Drawing.Drawing2D.GraphicsPath(ATreeTrunk, TrunkPointType);

            // The trunk is filled with TreesTrunkColor only when shading is on; its outline is
            // always drawn, last of all.
            if (isTreeShaded == true)
            {
                g.FillPath(new System.Drawing.SolidBrush(aRouteData[iSection].TreesTrunkColor), GTreeTrunk);
            }

            g.DrawPath(aPen, GTreeTrunk);
        }
    }
}
