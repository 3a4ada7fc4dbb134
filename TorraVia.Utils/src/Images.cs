/*
 * Bitmap helpers: capturing part of a window through GDI device contexts, resampling a bitmap to a
 * given size or to a Direct3D 9 device's texture limit, copying a bitmap, and scaling its opacity.
 * Most methods return a new Bitmap for the caller to dispose, but GetWindowBitmap can return null
 * and ResizeToMaxTextureSize can return its input unchanged.
 */
namespace TorraVia.Utils {
    using System;
    using System.Runtime.InteropServices;
    using System.Drawing;
    using SharpDX.Direct3D9;
    using System.Drawing.Imaging;
    using System.Drawing.Drawing2D;

    public class Images {

		[DllImport("user32.dll")]
		private static extern IntPtr GetDC(IntPtr ptr);

		[DllImport("gdi32.dll")]
		private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		private static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

		[DllImport("user32.dll")]
		private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

		[DllImport("gdi32.dll")]
		private static extern IntPtr DeleteDC(IntPtr hDc);

		[DllImport("gdi32.dll")]
		private static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);

		[DllImport("gdi32.dll")]
		private static extern bool BitBlt(IntPtr hdcDest, int xDest, 
			int yDest, int wDest, int hDest, IntPtr hdcSource, int xSrc, int ySrc, int RasterOp);

		[DllImport("gdi32.dll")]
		private static extern IntPtr DeleteObject(IntPtr hDc);

		public const int SRCCOPY = 0x00CC0020; /* dest = source */

		public static Bitmap GetWindowBitmap(IntPtr wndHWND, Rectangle aRectangle)
		{
			// The capture is shrunk by 7 pixels in width and 4 in height, but never below 7 by 4.
			// A 100 by 50 rectangle gives 93 by 46, and a 10 by 3 one gives 7 by 4.
			return Images.GetWindowBitmap(
				wndHWND, 
				aRectangle.X,
				aRectangle.Y,
				Math.Max(aRectangle.Width - 7, 7), 
				Math.Max(aRectangle.Height - 4, 4));
		}

		public static Bitmap GetWindowBitmap(IntPtr wndHWND, int x, int y, int width, int height)
		{
			IntPtr hdcSrc = Images.GetDC(wndHWND); 
			IntPtr hdcDest = Images.CreateCompatibleDC(hdcSrc);
			IntPtr hBitmap = Images.CreateCompatibleBitmap(hdcSrc, width, height);
            
			// If the bitmap could not be created, both DCs are still released before returning
			// null.
			if (hBitmap == IntPtr.Zero) 
			{
				Images.ReleaseDC(wndHWND, hdcSrc);
				Images.DeleteDC(hdcDest);
				return null;
			} 
            
			// The bitmap must be selected into the memory DC to receive the copy, and the previous
			// object is put back before a GDI+ Bitmap is made from the handle.
			IntPtr hOld = Images.SelectObject(hdcDest, hBitmap); 
			Images.BitBlt(hdcDest, 0, 0, width, height, hdcSrc, x, y, Images.SRCCOPY); 
			Images.SelectObject(hdcDest, hOld); 

			// FromHbitmap gives a GDI+ Bitmap with its own copy of the pixels, which is why the
			// GDI bitmap can be deleted right after.
			Bitmap bmp = Bitmap.FromHbitmap(hBitmap); 
            
			Images.ReleaseDC(wndHWND, hdcSrc); 
			Images.DeleteDC(hdcDest); 
			Images.DeleteObject(hBitmap); 
            
			return bmp;
		}

		/// <summary>
		/// Resize the image to the specified width and height.
		/// </summary>
		/// <param name="b">The image to resize.</param>
		/// <param name="nWidth">The width to resize to.</param>
		/// <param name="nHeight">The height to resize to.</param>
		/// <returns>The resized image.</returns>
		public static Bitmap ResizeBitmap(Bitmap b, int nWidth, int nHeight) 
		{
			// The output is 24-bit RGB, so any alpha in the source is dropped.
			Bitmap result = new Bitmap(nWidth, nHeight, PixelFormat.Format24bppRgb);
			using(Graphics g = Graphics.FromImage(result))
			{
				g.CompositingQuality = CompositingQuality.HighSpeed;
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.CompositingMode = CompositingMode.SourceCopy;
				// The source rectangle runs from the centre of the first pixel to the centre of
				// the last for bicubic sampling, and SourceCopy writes pixels without blending.
				g.DrawImage(b, new RectangleF(0, 0, nWidth, nHeight), new RectangleF(.5f, .5f, b.Width-1, b.Height-1), GraphicsUnit.Pixel);
			}
			return result;

		}

		public static Bitmap ResizeToMaxTextureSize(Bitmap b, Device device)
		{
			Bitmap r = b;
			// Only MaxTextureWidth is read, and it bounds both sides.
			int nDevSize = device.Capabilities.MaxTextureWidth;
			if ((b.Height > nDevSize) || (b.Width > nDevSize))
			{
				// The longer side is set to the limit and the other is scaled by the same factor,
				// kept between 1 and the limit. With a limit of 2048, a 4096 by 1024 image becomes
				// 2048 by 512.
				if (b.Height >= b.Width)
				{
					r = ResizeBitmap(b, (int)Math.Max(1.0, Math.Min(nDevSize, (double)b.Width * nDevSize / b.Height)), nDevSize);
				}
				else
				{
					r = ResizeBitmap(b, nDevSize, (int)Math.Max(1.0, Math.Min(nDevSize, (double)b.Height * nDevSize / b.Width)));
				}
			}

			// A bitmap already within the limit comes back as the same instance, so a caller must
			// check before disposing both input and result.
			return r;
		}

		public static Bitmap CreateBitmapCopy(Bitmap SourceBitmap)
		{
			// The result is a separate Bitmap of the same size, so the source can be disposed
			// independently.
			return new Bitmap(SourceBitmap, SourceBitmap.Size);
		}

		/// <summary>
		/// Changes the opacity of an image.
		/// </summary>
		/// <param name="img">The img.</param>
		/// <param name="opacity">The opacity.</param>
		/// <returns></returns>
		public static Bitmap ChangeAlpha(Image img, float opacity)
		{
			// Drawing into a 32-bit ARGB bitmap keeps the scaled alpha. The other matrix entries
			// stay identity, so colours are unchanged.
			Bitmap bmp = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb);
			using (Graphics gfx = Graphics.FromImage(bmp))
			{
				ColorMatrix matrix = new ColorMatrix();
				// Matrix33 scales alpha, so 0.5 halves the opacity.
				matrix.Matrix33 = opacity;
				ImageAttributes attributes = new ImageAttributes();
				attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				gfx.DrawImage(img, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attributes);
			}
			return bmp;
		}

	}
}
