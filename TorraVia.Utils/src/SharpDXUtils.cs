/*
 * Helpers for Direct3D9 resources in SharpDX: building a Direct3D font from a GDI+ font, and
 * disposing textures, surfaces and other SharpDX objects without throwing on null or
 * already-disposed input.
 */
using SharpDX.Direct3D9;
using System.Drawing;

namespace TorraVia.Utils
{
    public static class SharpDXUtils
    {
        public static SharpDX.Direct3D9.Font CreateDXFont(SharpDX.Direct3D9.Device device, System.Drawing.Font sourceFont)
        {
            SharpDX.Direct3D9.FontDescription fd = new FontDescription();
            fd.FaceName = sourceFont.Name;
            // Font.Height is the GDI+ line spacing in pixels. Only the face name and this height
            // are copied, so bold, italic and underline on the source font do not reach the
            // Direct3D font.
            fd.Height = sourceFont.Height;
            return new SharpDX.Direct3D9.Font(device, fd);
        }

        /// <summary>
        /// The extension form that texture and surface fields call: does nothing on null or on an
        /// object already disposed.
        /// </summary>
        public static void SafeDispose<T>(this T obj) where T : SharpDX.DisposeBase
        {
            if (obj != null && !obj.IsDisposed)
            {
                obj.Dispose();
            }
        }

        /// <summary>
        /// A plain call such as SharpDXUtils.SafeDispose(texture) binds to this non-generic
        /// overload rather than the generic one.
        /// </summary>
        public static void SafeDispose(SharpDX.Direct3D9.Texture texture)
        {
            if(texture != null)
            {
                if(!texture.IsDisposed)
                {
                    texture.Dispose();
                }
                // This changes only the method's own copy of the reference, so the caller's
                // variable keeps whatever it held.
                texture = null;
            }
        }

        public static void SafeDispose(SharpDX.Direct3D9.Surface surface)
        {
            if (surface != null)
            {
                if (!surface.IsDisposed)
                {
                    surface.Dispose();
                }
                surface = null;
            }
        }
    }
}
