/*
 * Converts a System.Drawing color to a SharpDX color, keeping each 8-bit red, green, blue and
 * alpha channel.
 */
using System.Drawing;

namespace TorraVia.Utils.UtilExtensionMethods
{
    public static class UtilExtensionMethods
    {
        public static SharpDX.Color ToSharpDXColor(this System.Drawing.Color col)
        {
            return new SharpDX.Color(col.R, col.G, col.B, col.A);
        }
    }
}
