/*
 * Provides colour helpers. It makes repeatable pseudo-random colours from a seed, draws a strip
 * bitmap from a list of colours, converts HSL to RGB, and blends between colours by hue, luminance
 * or channel values. It also maps any colour to the position of its nearest entry in the
 * AcadColors table. The hue interpolators pass their scaled values to ColorFromHSL(double), and
 * the other overloads pass their inputs on to one core method each. The only shared state is the
 * table and the seed generator used by the parameterless GetRandomColor.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace TorraVia.Utils
{
    public class Colours
    {
        /// <summary>
        /// The position of each entry in this table is the number that CovertColorToACI returns.
        /// Reordering, inserting or removing entries changes the result for every colour after that
        /// point.
        /// </summary>
        public static Color[] AcadColors = {
        Color.FromArgb(0, 0,  0),
        Color.FromArgb(255,  0,   0),
        Color.FromArgb(255,  255,   0),
        Color.FromArgb(0, 255,   0),
        Color.FromArgb(0, 255,   255),
        Color.FromArgb(0,  0, 255),
        Color.FromArgb(255, 0, 255),
        Color.FromArgb(255,  255, 255),
        Color.FromArgb(152,  152, 152),
        Color.FromArgb(192,  192, 192),
        Color.FromArgb(255,  0,   0),
        Color.FromArgb(255,  128, 128),
        Color.FromArgb(166,  0,   0),
        Color.FromArgb(166,  83,  83),
        Color.FromArgb(128,  0,   0),
        Color.FromArgb(128,  64,  64) ,
        Color.FromArgb(76,  0,   0),
        Color.FromArgb(76,  38,  38),
        Color.FromArgb(38,  0,   0),
        Color.FromArgb(38,  19,  19),
        Color.FromArgb(255,  64,  0),
        Color.FromArgb(255,  159, 128),
        Color.FromArgb(166,  41,  0),
        Color.FromArgb(166,  104, 83),
        Color.FromArgb(128,  32,  0),
        Color.FromArgb(128,  80,  64),
        Color.FromArgb(76,  19,  0),
        Color.FromArgb(76,  48,  38),
        Color.FromArgb(38,  10,  0),
        Color.FromArgb(38,  24,  19),
        Color.FromArgb(255,  128,  0),
        Color.FromArgb(255,  191,  128),
        Color.FromArgb(166,  83,   0),
        Color.FromArgb(166,  124,  83),
        Color.FromArgb(128,  64,  0),
        Color.FromArgb(128,  96,  64),
        Color.FromArgb(76,  38,  0),
        Color.FromArgb(76,  57,  38),
        Color.FromArgb(38,  19,  0),
        Color.FromArgb(38,  29,  19),
        Color.FromArgb(255,  191, 0),
        Color.FromArgb(255,  223, 128),
        Color.FromArgb(166,  124, 0),
        Color.FromArgb(166,  145, 83),
        Color.FromArgb(128,  96,  0),
        Color.FromArgb(128,  112, 64),
        Color.FromArgb(76,  57,  0),
        Color.FromArgb(76,  67,  38),
        Color.FromArgb(38,  29,  0),
        Color.FromArgb(38,  33,  19),
        Color.FromArgb(255,  255,  0),
        Color.FromArgb(255,  255,  128),
        Color.FromArgb(166,  166,  0),
        Color.FromArgb(166,  166,  83),
        Color.FromArgb(128,  128,  0),
        Color.FromArgb(128,  128,  64),
        Color.FromArgb(76,  76,  0),
        Color.FromArgb(76,  76,  38),
        Color.FromArgb(38,  38,  0),
        Color.FromArgb(38,  38,  19),
        Color.FromArgb(191,  255,  0),
        Color.FromArgb(223,  255,  128),
        Color.FromArgb(124,  166,  0),
        Color.FromArgb(145,  166,  83),
        Color.FromArgb(96,  128,  0),
        Color.FromArgb(112,  128,  64),
        Color.FromArgb(57,  76,  0),
        Color.FromArgb(67,  76,  38),
        Color.FromArgb(29,  38,  0),
        Color.FromArgb(33,  38,  19),
        Color.FromArgb(128,  255, 0),
        Color.FromArgb(191,  255,  128),
        Color.FromArgb(83,  166,   0),
        Color.FromArgb(124,  166,  83),
        Color.FromArgb(64,  128,   0),
        Color.FromArgb(96,  128,  64),
        Color.FromArgb(38,  76,  0),
        Color.FromArgb(57,  76,  38),
        Color.FromArgb(19,  38,  0),
        Color.FromArgb(29,  38,  19),
        Color.FromArgb(64,  255, 0),
        Color.FromArgb(159,  255,  128),
        Color.FromArgb(41,  166,  0),
        Color.FromArgb(104,  166,  83),
        Color.FromArgb(32,  128,  0),
        Color.FromArgb(80,  128,  64),
        Color.FromArgb(19,  76,  0),
        Color.FromArgb(48,  76,  38),
        Color.FromArgb(10,  38,  0),
        Color.FromArgb(24,  38,  19),
        Color.FromArgb(0, 255, 0),
        Color.FromArgb(128,  255,  128),
        Color.FromArgb(0, 166, 0),
        Color.FromArgb(83,  166,  83),
        Color.FromArgb(0, 128, 0),
        Color.FromArgb(64,  128,  64),
        Color.FromArgb(0,  76, 0),
        Color.FromArgb(38,  76,  38),
        Color.FromArgb(0,  38, 0),
        Color.FromArgb(19,  38,  19),
        Color.FromArgb(0, 255, 64),
        Color.FromArgb(128,  255, 159),
        Color.FromArgb(0, 166, 41),
        Color.FromArgb(83,  166,  104),
        Color.FromArgb(0, 128, 32),
        Color.FromArgb(64,  128,  80),
        Color.FromArgb(0, 76, 19),
        Color.FromArgb(38,  76,  48),
        Color.FromArgb(0, 38, 10),
        Color.FromArgb(19,  38,  24),
        Color.FromArgb(0, 255, 128),
        Color.FromArgb(128,  255, 191),
        Color.FromArgb(0, 166, 83),
        Color.FromArgb(83,  166, 124),
        Color.FromArgb(0, 128, 64),
        Color.FromArgb(64,  128, 96),
        Color.FromArgb(0,  76, 38),
        Color.FromArgb(38,  76,  57),
        Color.FromArgb(0, 38, 19),
        Color.FromArgb(19,  38,  29),
        Color.FromArgb(0, 255, 191),
        Color.FromArgb(128, 255, 223),
        Color.FromArgb(0, 166, 124),
        Color.FromArgb(83,  166, 145),
        Color.FromArgb(0, 128, 96),
        Color.FromArgb(64,  128, 112),
        Color.FromArgb(0,  76, 57),
        Color.FromArgb(38,  76, 67),
        Color.FromArgb(0, 38, 29),
        Color.FromArgb(19,  38,  33),
        Color.FromArgb(0, 255, 255),
        Color.FromArgb(128, 255, 255),
        Color.FromArgb(0, 166, 166),
        Color.FromArgb(83,  166, 166),
        Color.FromArgb(0, 128, 128),
        Color.FromArgb(64,  128, 128),
        Color.FromArgb(0,  76, 76),
        Color.FromArgb(38,  76,  76),
        Color.FromArgb(0, 38, 38),
        Color.FromArgb(19, 38, 38),
        Color.FromArgb(0, 191, 255),
        Color.FromArgb(128, 223, 255),
        Color.FromArgb(0, 124, 166),
        Color.FromArgb(83, 145,166),
        Color.FromArgb(0, 96, 128),
        Color.FromArgb(64, 112, 128),
        Color.FromArgb(0, 57, 76),
        Color.FromArgb(38, 67, 76),
        Color.FromArgb(0, 29, 38),
        Color.FromArgb(19, 33, 38),
        Color.FromArgb(0, 128, 255),
        Color.FromArgb(128, 191, 255),
        Color.FromArgb(0, 83, 166),
        Color.FromArgb(83, 124, 166),
        Color.FromArgb(0, 64, 128),
        Color.FromArgb(64, 96, 128),
        Color.FromArgb(0, 38, 76),
        Color.FromArgb(38, 57, 76),
        Color.FromArgb(0, 19, 38),
        Color.FromArgb(19, 29, 38),
        Color.FromArgb(0, 64, 255),
        Color.FromArgb(128, 159, 255),
        Color.FromArgb(0, 41, 166),
        Color.FromArgb(83, 104, 166),
        Color.FromArgb(0, 32, 128),
        Color.FromArgb(64, 80, 128),
        Color.FromArgb(0, 19, 76),
        Color.FromArgb(38, 48, 76),
        Color.FromArgb(0, 10, 38),
        Color.FromArgb(19, 24, 38),
        Color.FromArgb(0, 0, 255),
        Color.FromArgb(128, 128, 255),
        Color.FromArgb(0, 0, 166),
        Color.FromArgb(83, 83, 166),
        Color.FromArgb(0, 0, 128),
        Color.FromArgb(64, 64, 128),
        Color.FromArgb(0,  0, 76),
        Color.FromArgb(38, 38, 76),
        Color.FromArgb(0, 0, 38),
        Color.FromArgb(19, 19, 38),
        Color.FromArgb(64,  0, 255),
        Color.FromArgb(159, 128, 255),
        Color.FromArgb(41,  0, 166),
        Color.FromArgb(104, 83,166),
        Color.FromArgb(32,  0, 128),
        Color.FromArgb(80, 64, 128),
        Color.FromArgb(19,  0, 76),
        Color.FromArgb(48, 38, 76),
        Color.FromArgb(10,  0, 38),
        Color.FromArgb(24, 19, 38),
        Color.FromArgb(128,  0, 255),
        Color.FromArgb(191, 128, 255),
        Color.FromArgb(83,  0, 166),
        Color.FromArgb(124, 83, 166),
        Color.FromArgb(64,  0, 128),
        Color.FromArgb(96, 64, 128),
        Color.FromArgb(38,  0, 76),
        Color.FromArgb(57, 38, 76),
        Color.FromArgb(19,  0, 38),
        Color.FromArgb(29, 19, 38),
        Color.FromArgb(191,  0, 255),
        Color.FromArgb(223, 128, 255),
        Color.FromArgb(124,  0, 166),
        Color.FromArgb(145, 83, 166),
        Color.FromArgb(96,  0, 128),
        Color.FromArgb(112, 64, 128),
        Color.FromArgb(57,  0, 76),
        Color.FromArgb(67, 38, 76),
        Color.FromArgb(29,  0, 38),
        Color.FromArgb(33, 19, 38),
        Color.FromArgb(255,  0, 255),
        Color.FromArgb(255, 128, 255),
        Color.FromArgb(166,  0, 166),
        Color.FromArgb(166, 83, 166),
        Color.FromArgb(128, 0, 128),
        Color.FromArgb(128, 64, 128),
        Color.FromArgb(76, 0, 76),
        Color.FromArgb(76, 38, 76),
        Color.FromArgb(38, 0, 38),
        Color.FromArgb(38,19,38),
        Color.FromArgb(255, 0, 191),
        Color.FromArgb(255, 128, 223),
        Color.FromArgb(166, 0, 124),
        Color.FromArgb(166, 83, 145),
        Color.FromArgb(128, 0, 96),
        Color.FromArgb(128, 64, 112),
        Color.FromArgb(76, 0, 57),
        Color.FromArgb(76, 38, 67),
        Color.FromArgb(38, 0, 29),
        Color.FromArgb(38,19,33),
        Color.FromArgb(255,  0, 128),
        Color.FromArgb(255, 128, 191),
        Color.FromArgb(166,   0, 83),
        Color.FromArgb(166, 83, 124),
        Color.FromArgb(128,   0, 64),
        Color.FromArgb(128, 64, 96),
        Color.FromArgb(76,   0, 38),
        Color.FromArgb(76, 38, 57),
        Color.FromArgb(38,   0, 19),
        Color.FromArgb(38, 19, 29),
        Color.FromArgb(255,  0, 64),
        Color.FromArgb(255, 128, 159),
        Color.FromArgb(166,  0, 41),
        Color.FromArgb(166, 83, 104),
        Color.FromArgb(128,  0, 32),
        Color.FromArgb(128, 64, 80),
        Color.FromArgb(76,  0, 19),
        Color.FromArgb(76, 38, 48),
        Color.FromArgb(38,  0, 10),
        Color.FromArgb(38, 19, 24),
        Color.FromArgb(84, 84, 84),
        Color.FromArgb(118, 118, 118),
        Color.FromArgb(152, 152, 152),
        Color.FromArgb(187, 187, 187),
        Color.FromArgb(221, 221, 221),
        Color.FromArgb(255, 255, 255)};

        /// <summary>
        /// Folds the string into a seed by adding its character codes. The order of characters is
        /// lost, so "ab" and "ba" (97 + 98 = 195) give the same colour. A null or empty string
        /// gives seed 0.
        /// </summary>
        public static Color GetRandomColor(string Seed)
        {
            int n = 0;
            if (Seed != null)
            {
                for (int i = 0; i <= Seed.Length - 1; i++)
                {
                    n += Seed[i];
                }
            }
            return GetRandomColor(n);
        }

        /// <summary>
        /// A single generator shared by every parameterless call. The lock keeps concurrent callers
        /// from using it at the same moment.
        /// </summary>
        private static readonly Random RandomColorSeeds = new Random();

        public static Color GetRandomColor()
        {
            // Each call takes the next seed from one Random kept for these calls, so successive
            // calls give different colours.
            lock (RandomColorSeeds) return GetRandomColor(RandomColorSeeds.Next());
        }

        /// <summary>
        /// A new Random built from the seed makes the colour repeatable: the same seed always gives
        /// the same colour. Next(255) returns 0 to 254, so no channel reaches 255. The
        /// three-argument FromArgb leaves the colour fully opaque.
        /// </summary>
        public static Color GetRandomColor(int Seed)
        {
            Random RandomNumber = new Random(Seed);
            return System.Drawing.Color.FromArgb(RandomNumber.Next(255), RandomNumber.Next(255), RandomNumber.Next(255));
        }

        public static Bitmap GenerateColorMap(Color[] Colors)
        {
            // Uses every colour in the array. Null throws when Length is read.
            return GenerateColorMap(Colors, Colors.Length);
        }

        public static Bitmap GenerateColorMap(ArrayList Colors)
        {
            Color[] Cs = new Color[Colors.Count];
            for (int i = 0; i <= Colors.Count - 1; i++)
            {
                // Unboxes each element, so any item that is not a Color throws an
                // InvalidCastException.
                Cs[i] = (Color)Colors[i];
            }
            return GenerateColorMap(Cs);
        }

        /// <summary>
        /// Makes a bitmap Length × 3 pixels wide and 2 pixels tall. Colour i fills columns 3i to
        /// 3i+2, and each vertical line covers both rows. Length must not exceed Colors.Length, or
        /// the indexer throws.
        /// </summary>
        public static Bitmap GenerateColorMap(Color[] Colors, int Length)
        {
            Bitmap A = new Bitmap((Length * 3), 2);
            Graphics G = Graphics.FromImage(A);
            for (int i = 0; i <= Length - 1; i++)
            {
                for (int j = 0; j < 3; j++)
                    G.DrawLine(new Pen(new SolidBrush(Colors[i])), i * 3 + j, 0, i * 3 + j, 1);
            }
            G.Dispose();
            return A;
        }

        public Colours()
        {
        }


        /// <summary>
        /// Maps each 0 to 255 input onto 0 to 1, so 255 becomes 1.0.
        /// </summary>
        public static Color ColorFromHSL(int H, int S, int L)
        {
            return ColorFromHSL((double)H / 255d, (double)S / 255d, (double)L / 255d);
        }

        public static Color ColorFromHSL(double H, double S, double L)
        {
            /*
            Convert from HSL to RGB.
            H, S, and L are expected to be [0,1]
            */

            double R, G, B;
            // Black and grey need no hue work: zero luminance gives black, and zero saturation
            // gives a grey at level L.
            if (L == 0d)
                R = G = B = 0.0d;
            else if (S == 0d)
                R = G = B = L;
            else
            {
                double t2;
                // t2 is the upper channel level and t1 = 2L - t2 is the lower one. For L 0.5 and S
                // 1, t2 = 1 and t1 = 0.
                if (L <= 0.5d)
                    t2 = L * (1d + S);
                else
                    t2 = L + S - L * S;

                double t1 = 2d * L - t2;

                // Red, green and blue each sample the same hue profile, offset by a third of a
                // turn from one another.
                double[] rgb = { H + 1d / 3d, H, H - 1d / 3d };

                double[] clr = { 0.0d, 0.0d, 0.0d };

                for (int i = 0; i < 3; i++)
                {

                    // A single wrap suffices because H in [0,1] keeps each offset within [-1/3,
                    // 4/3].
                    if (rgb[i] < 0)
                        rgb[i] += 1d;
                    if (rgb[i] > 1)
                        rgb[i] -= 1d;

                    // This is a piecewise profile: a rise over the first sixth, t2 up to one half,
                    // a fall until two thirds, then t1. Example: H 0, S 1, L 0.5 gives rgb {1/3,
                    // 0, 2/3}. Red falls in the second branch and gets t2 = 1. Green falls in the
                    // first branch with offset 0 and gets t1 = 0. Blue reaches the last branch and
                    // gets t1 = 0. The result is (255, 0, 0).
                    if (6d * rgb[i] < 1d)
                        clr[i] = t1 + (t2 - t1) * rgb[i] * 6d;
                    else if (2d * rgb[i] < 1d)
                        clr[i] = t2;
                    else if (3d * rgb[i] < 2d)
                        clr[i] = t1 + (t2 - t1) * (2d / 3d - rgb[i]) * 6d;
                    else
                        clr[i] = t1;
                }

                R = clr[0];
                G = clr[1];
                B = clr[2];
            }

            //Enforce the RGB limits of [0,1]
            R = Math.Min(Math.Max(0, R), 1);
            G = Math.Min(Math.Max(0, G), 1);
            B = Math.Min(Math.Max(0, B), 1);

            // The clamp above keeps each product within 0 to 255. The cast truncates, so a channel
            // of 0.999 becomes 254.
            return Color.FromArgb((int)(255d * R), (int)(255d * G), (int)(255d * B));
        }

        /// <summary>
        /// The fraction is not clamped here. For example, fraction 0.5 between hues 0 and 170 gives
        /// hue 85 on the 0 to 255 scale.
        /// </summary>
        public static Color InterpolateColorWithHue(double fraction, int sat, int lum, int hue1, int hue2)
        {
            /*
            Interpolate between two hues at a fixed saturation and luminance
            The colours will be a rainbow based on sat/lum passed
            fraction is the fraction between 0 and 1 is where you are in the colour spectrum
            hue1 and hue2 are colours in the spectrum [0,255]
            s,l are saturation and luminance in the range [0,255]

            This function requires the use of ColourFromHSL to perform the actual conversion
            from HSL to RGB
            */

            return ColorFromHSL(((double)hue1 + ((double)hue2 - (double)hue1) * fraction) / 255d, (double)sat / 255d, (double)lum / 255d);

        }
        /// <summary>
        /// The same fraction moves hue and luminance together, so a fraction of 0 gives exactly
        /// (hue1, lum1) and a fraction of 1 gives (hue2, lum2).
        /// </summary>
        public static Color InterpolateColorWithHueLum(double fraction, int sat, int lum1, int lum2, int hue1, int hue2)
        {
            /*
            Interpolate between two hues at a fixed saturation and interpolate between
            two luminances - resulting in a bunch of colours all interpolated between the two
            colours for each hue.
            The colours will be a rainbow based on sat/lum passed
            fraction is the fraction between 0 and 1 is where you are in the colour spectrum
            hue1 and hue2 are colours in the spectrum [0,255]
            s,l are saturation and luminance in the range [0,255]

            This function requires the use of ColourFromHSL to perform the actual conversion
            from HSL to RGB
            */

            return ColorFromHSL(((double)hue1 + ((double)hue2 - (double)hue1) * fraction) / 255d, (double)sat / 255d, ((double)lum1 + ((double)lum2 - (double)lum1) * fraction) / 255d);
        }

        public static Color InterpolateColorWithRGB(double fraction, Color Color1, Color Color2)
        {
            // The fraction is clamped to [0,1] before blending. Blending from channel 0 to 255 at
            // 0.5 gives 127.5, which truncates to 127. The three-argument FromArgb makes the
            // result opaque whatever the alphas of the inputs.
            fraction = Math.Max(0d, Math.Min(1d, fraction));
            return Color.FromArgb(
            (int)(Color2.R * fraction + Color1.R * (1d - fraction)),
            (int)(Color2.G * fraction + Color1.G * (1d - fraction)),
            (int)(Color2.B * fraction + Color1.B * (1d - fraction)));
        }

        /// <summary>
        /// Blends alpha by the same weights as the colour channels, so half-transparent results are
        /// possible.
        /// </summary>
        public static Color InterpolateColorWithARGB(double fraction, Color Color1, Color Color2)
        {
            fraction = Math.Max(0d, Math.Min(1d, fraction));
            return Color.FromArgb(
            (int)(Color2.A * fraction + Color1.A * (1d - fraction)),
            (int)(Color2.R * fraction + Color1.R * (1d - fraction)),
            (int)(Color2.G * fraction + Color1.G * (1d - fraction)),
            (int)(Color2.B * fraction + Color1.B * (1d - fraction)));
        }

        #region AutoCAD Colours

        /// <summary>
        /// Alpha is ignored, and only R, G and B count toward the distance.
        /// </summary>
        public static int CovertColorToACI(Color aColor)
        {
            //Convert any color to an AutoCAD color index

            int minDistance = int.MaxValue;
            int distance;
            int ACI = 0;

            // Uses squared RGB distance, so no square root is needed. A difference of (5,5,5)
            // scores 75. The largest possible score is 3 × 255² = 195075, which is below the
            // starting int.MaxValue, so the first entry always replaces it.
            for (int i = 0; i < AcadColors.Length; i++)
            {
                distance = ((AcadColors[i].R - aColor.R) * (AcadColors[i].R - aColor.R)) +
                    ((AcadColors[i].G - aColor.G) * (AcadColors[i].G - aColor.G)) +
                    ((AcadColors[i].B - aColor.B) * (AcadColors[i].B - aColor.B));
                // The strict comparison keeps the earliest index when two entries are equally
                // close. If the table were empty, the result would stay 0.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    ACI = i;
                }
            }

            return ACI;
        }
        #endregion
    }
}
