using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorraVia.DataStructures.Routes
{
    public class ShadingType
    {
        public bool isHatch = true;
        public string Name;
        public float PhysicalWidth = 1;  //Physical width of texture
        public float PhysicalHeight = 1; //Physical height of texture
        public HatchStyle aHatchStyle = HatchStyle.Cross;
        public Bitmap PreviewBitmap; //Bitmap that represents the shading
        public Bitmap TextureBitmap; //Texture file

        //Used to cache a bitmap (due to performance impact of resizing the imported bitmap).
        public Bitmap ResizedBitmap;

        //Returns a brush of the current shading, and scales it to the current screen resolution (has no affect if its a hatch style)
        public Brush GetBrush(Color BackColor, double Scale)
        {
            if (isHatch)
            {
                // "Solid" is kept among the hatch entries and is told apart by its name alone, so
                // renaming it turns it into a cross hatch.
                if (Name == "Solid") return new SolidBrush(BackColor);
                else return new HatchBrush(aHatchStyle, Color.Black, BackColor);
            }
            else
            {
                // The texture is scaled to its physical size times Scale and clamped to 1..512
                // pixels a side, so a Scale of 0 still gives a 1x1 bitmap and a large zoom never
                // goes past 512. Example: width 2 at Scale 300 gives 512, not 600.
                int aWidth = Math.Min(512, Math.Max(1, (int)(PhysicalWidth * Scale)));
                int aHeight = Math.Min(512, Math.Max(1, (int)(PhysicalHeight * Scale)));
                if (ResizedBitmap == null)
                {
                    ResizedBitmap = ResizeBitmap(TextureBitmap, aWidth, aHeight);
                }

                // The cache holds one size only, so a change of Scale replaces it, and the old
                // bitmap is disposed before the new one is made.
                if (ResizedBitmap.Width != aWidth || ResizedBitmap.Height != aHeight)
                {
                    ResizedBitmap.Dispose();
                    ResizedBitmap = ResizeBitmap(TextureBitmap, aWidth, aHeight);
                }

                return new TextureBrush(ResizedBitmap, WrapMode.Tile);
            }
        }

        //Function used to resize a bitmap. Nearest neighbour is used to allow for better performance
        public static Bitmap ResizeBitmap(Bitmap b, int nWidth, int nHeight)
        {
            // The result is 24-bit RGB, so any transparency in the texture is lost.
            Bitmap result = new Bitmap(nWidth, nHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            using (Graphics g = Graphics.FromImage((System.Drawing.Image)result))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                // The source rectangle starts at half a pixel and is one pixel short per side,
                // which keeps nearest-neighbour sampling inside the image instead of pulling in
                // edge pixels. Example: a 64x64 texture is sampled from (0.5, 0.5) over 63x63.
                g.DrawImage(b, new System.Drawing.RectangleF(0, 0, nWidth, nHeight), new System.Drawing.RectangleF(0.5f, 0.5f, b.Width - 1, b.Height - 1), GraphicsUnit.Pixel);
            }
            return result;
        }
    }
}
