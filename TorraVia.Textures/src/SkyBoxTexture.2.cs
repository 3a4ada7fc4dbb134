using System;
using System.Drawing;

namespace TorraVia.Textures
{
    /// <summary>
    /// Handles Skybox Textures - sets color at each height of the sphere defining the environment.
    /// </summary>
    public class SkyBoxTexture
    {
        /// <summary>
        /// Constants => Sky box texture dimensions.
        /// </summary>
        private const int SKYBOX_TEXTURE_WIDTH = 3;
        private const int SKYBOX_TEXTURE_HEIGHT = 100;

        /// <summary>
        /// Generates a linear gradient on the scale of heights of the
        /// sky box texture.
        /// </summary>
        /// <param name="BottomColor">colour of lowest ring of texture.</param>
        /// <param name="TopColor">Colour of top ring of texture.</param>
        /// <returns></returns>
        public static Bitmap GenerateGradientBitmap(Color BottomColor, Color TopColor)
        {
            double Gradient_End_Point_Scale_Factor_Top = 1f;
            double Gradient_End_Point_Scale_Factor_Bottom = 0f;

            Bitmap TemporaryBitmap = new Bitmap(SKYBOX_TEXTURE_WIDTH, SKYBOX_TEXTURE_HEIGHT);
            Graphics TemporaryGraphics = Graphics.FromImage(TemporaryBitmap);
            Pen TemporaryPen = null;
            Color TemporaryColor = Color.White;
            double InterpolationFraction;

            for (int k = 0; k < SKYBOX_TEXTURE_HEIGHT; k++)
            {
                // With the end-point factors fixed at 0 and 1, the two outer branches never fire,
                // and the fraction runs from 1 at k = 0 down to 0.01 at k = 99. Row 0 therefore
                // gets TopColor and row 99 gets nearly BottomColor, so the parameter names are
                // swapped relative to image rows.
                if (k < SKYBOX_TEXTURE_HEIGHT * Gradient_End_Point_Scale_Factor_Bottom) InterpolationFraction = 1.0;
                else if (k > SKYBOX_TEXTURE_HEIGHT * Gradient_End_Point_Scale_Factor_Top) InterpolationFraction = 0.0f;
                else InterpolationFraction = 1 - 
                        (((k) - SKYBOX_TEXTURE_HEIGHT * Gradient_End_Point_Scale_Factor_Bottom) /
                         (SKYBOX_TEXTURE_HEIGHT * Gradient_End_Point_Scale_Factor_Top - SKYBOX_TEXTURE_HEIGHT * Gradient_End_Point_Scale_Factor_Bottom));
                
                // Example: at k = 50 the fraction is 0.5, so each channel lands halfway, e.g. red
                // 0 and 255 give 127 after truncation.
                TemporaryColor =
				    InterpolateColor(BottomColor, TopColor, InterpolationFraction);
                
                // A new pen and brush are created for every row, and only the last pen is disposed
                // after the loop.
                TemporaryPen = new Pen(new SolidBrush(TemporaryColor));

                // The line spans x = 0 to 2, which covers all three pixels of the width.
                TemporaryGraphics.DrawLine(TemporaryPen, 0, k, SKYBOX_TEXTURE_WIDTH - 1, k);
            }

            // This relies on the loop running at least once; SKYBOX_TEXTURE_HEIGHT is 100, so
            // TemporaryPen is not null here.
            TemporaryPen.Dispose();
            TemporaryGraphics.Dispose();

            return TemporaryBitmap;
        }
        /// <summary>
        /// Interpolates a color component.
        /// </summary>
        /// <param name="fromColorComponent">The from color component.</param>
        /// <param name="toColorComponent">to color component.</param>
        /// <param name="Fraction">The fraction.</param>
        /// <returns></returns>
        public static int InterpolateColorComponent(int fromColorComponent, int toColorComponent, double Fraction)
        {
            // The result is clamped to 0..255 and truncated toward zero, so Color.FromArgb never
            // receives an out-of-range channel.
            return (int)Math.Min(Math.Max(0, fromColorComponent + (toColorComponent - fromColorComponent) * Fraction), 255);
        }
        /// <summary>
        /// Interpolates the color.
        /// </summary>
        /// <param name="fromColor">From color.</param>
        /// <param name="toColor">To color.</param>
        /// <param name="Fraction">The fraction.</param>
        /// <returns></returns>
        public static Color InterpolateColor(Color fromColor, Color toColor, double Fraction)
        {
            // The fraction is clamped to 0..1, so values outside that range pin to an end colour
            // instead of extrapolating. Alpha is always opaque because the three-argument FromArgb
            // is used.
            double Scale = Math.Max(Math.Min(1, Fraction), 0);
            return Color.FromArgb(
				InterpolateColorComponent(fromColor.R, toColor.R, Scale),
				InterpolateColorComponent(fromColor.G, toColor.G, Scale),
				InterpolateColorComponent(fromColor.B, toColor.B, Scale));
        }

    }
}
