/*
 * Builds small bitmaps for a sky box. GenerateGradientBitmap paints each row a solid colour taken
 * from InterpolateColor, which clamps the blend fraction and uses InterpolateColorComponent to mix
 * and clamp each channel. SuperimposeNESW draws compass letters onto an existing image and then
 * mirrors it.
 */
using System;
using System.Drawing;

namespace TorraVia.Textures
{
    public class SkyBoxTexture
    {
        /// <summary>
        /// Each gradient row is one solid colour, so only the height (100 rows) sets how finely the
        /// blend is stepped.
        /// </summary>
        private const int SKYBOX_TEXTURE_WIDTH = 3;
        private const int SKYBOX_TEXTURE_HEIGHT = 100;


        public static Bitmap GenerateGradientBitmap(Color BottomColor, Color TopColor) {
            // With sky at 1 and ground at 0, neither outer branch below can fire, so every row
            // takes the linear case and gets 1 - i/100. Row 0 is exactly TopColor, row 50 is
            // halfway, and row 99 (0.01) is just short of BottomColor.
            double SkyHorizonFraction = 1;
            double GroundHorizonFraction = 0;
            Bitmap aBitmap = new Bitmap(SKYBOX_TEXTURE_WIDTH, SKYBOX_TEXTURE_HEIGHT);
            Graphics aGraphics = Graphics.FromImage(aBitmap);
            Pen aPen = null;
            double Fraction;
            Color PixelColor = Color.White;

            for (int i = 0; i <= SKYBOX_TEXTURE_HEIGHT - 1; i++) {
                if (i < GroundHorizonFraction * SKYBOX_TEXTURE_HEIGHT)
                    Fraction = 1;
                else if (i > SkyHorizonFraction * SKYBOX_TEXTURE_HEIGHT)
                    Fraction = 0;
                else
                    Fraction = 1 - (i - SKYBOX_TEXTURE_HEIGHT * GroundHorizonFraction) / (SKYBOX_TEXTURE_HEIGHT * SkyHorizonFraction - SKYBOX_TEXTURE_HEIGHT * GroundHorizonFraction);
                PixelColor = InterpolateColor(BottomColor, TopColor, Fraction);
                aPen = new Pen(new SolidBrush(PixelColor));
                aGraphics.DrawLine(aPen, 0, i, SKYBOX_TEXTURE_WIDTH - 1, i);
            }
            aPen.Dispose();
            aGraphics.Dispose();
            return aBitmap;
        }

        public static Image SuperimposeNESW(Image SourceImage, float FontSize, Color FontColor)
        {
            // No copy is made, so the drawing and the flip change the caller's image, which is
            // also what is returned.
            Image aImage = SourceImage;
            Graphics aGraphics = Graphics.FromImage(aImage);
            Font aFont = new Font(FontFamily.GenericSerif, FontSize, FontStyle.Bold);
            string[] sStrings = new string[] { "N", "E", "S", "W" };
            int X, Y;
            for (int i = 0; i <= 3; i++)
            {
                // Letters are centred at 1/8, 3/8, 5/8 and 7/8 of the width and at mid-height,
                // after half the measured text size is subtracted; an 800-wide image puts them at
                // 100, 300, 500 and 700.
                X = (int)(SourceImage.Width * (i * 2 + 1) / 8.0);
                Y = (int)(SourceImage.Height / 2.0);
                X -= (int)(aGraphics.MeasureString(sStrings[i], aFont).Width / 2);
                Y -= (int)(aGraphics.MeasureString(sStrings[i], aFont).Height / 2);
                aGraphics.DrawString(sStrings[i], aFont, new SolidBrush(FontColor), X, Y);
            }
            // The flip comes after drawing, so the letters end up mirrored and read W, S, E, N
            // from left to right.
            aImage.RotateFlip(RotateFlipType.RotateNoneFlipX);
            aFont.Dispose();
            aGraphics.Dispose();

            return aImage;
        }

        public static int InterpolateColorComponent(int fromColorComponent, int toColorComponent, double Fraction)
        {
            // The mix is clamped to 0..255 and then truncated: 240 to 0 at 0.5 gives 120, and 10
            // to 11 at 0.5 gives 10.5, stored as 10.
            return (int)Math.Min(Math.Max(0, fromColorComponent + ((toColorComponent - fromColorComponent) * Fraction)), 255);
        }

        public static Color InterpolateColor(Color fromColor, Color toColor, double Fraction)
        {
            // Fraction 0 gives fromColor and 1 gives toColor; three-channel FromArgb makes the
            // result opaque whatever the inputs' alpha.
            double fraction = Math.Max(Math.Min(1, Fraction), 0);
            return Color.FromArgb(InterpolateColorComponent(fromColor.R, toColor.R, fraction), InterpolateColorComponent(fromColor.G, toColor.G, fraction), InterpolateColorComponent(fromColor.B, toColor.B, fraction));
        }
    }
}
