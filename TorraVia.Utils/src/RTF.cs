/*
 * Turns a System.Drawing image into the parts of an RTF picture group. GetImagePrefix builds the
 * opening control words that set the picture's size. GetRtfImage renders the image into an
 * in-memory enhanced metafile, converts it with GDI+ into Windows metafile bytes, and emits those
 * bytes as hex. A caller writes the prefix, then the hex, then a closing brace, because the prefix
 * opens a group and never closes it. The public string constants are RTF control words for callers
 * that build the rest of the document.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace TorraVia.Utils
{
    public class RTF
    {

        private const Int32 HMM_PER_INCH = 2540;
        private const Int32 TWIPS_PER_INCH = 1440;
        private const Int32 MM_ANISOTROPIC = 8;
        
        public const string bulletPoint = "\\bullet";
        public const string pageBreak = "\\page";
        public const string sectionBreak = "\\sect";
        public const string newLine = "\\line";        
        public const string shapeWrapSquare = "\\shpwr2";
        public const string tab = "\\tab";
        public const string tabWithSpace = "\\tab ";


        [DllImport("gdi32.dll")]
        private static extern bool DeleteEnhMetaFile(IntPtr _hEmf);

        [DllImport("gdiplus.dll")]
        private static extern uint GdipEmfToWmfBits(
            IntPtr _hEmf,
            uint _bufferSize,
            byte[] _buffer,
            int _mappingMode,
            EmfToWmfBitsFlags _flags);

        private enum EmfToWmfBitsFlags
        {
            EmfToWmfBitsFlagsDefault = 0x00000000,
            EmfToWmfBitsFlagsEmbedEmf = 0x00000001,
            EmfToWmfBitsFlagsIncludePlaceable = 0x00000002,
            EmfToWmfBitsFlagsNoXORClip = 0x00000004
        };

        public static String GetImagePrefix(Image _image, double TargetWidthInCM)
        {
            StringBuilder _prefix = new StringBuilder();

            // Centimetres become hundredths of a millimetre by multiplying by 1000, and the height
            // follows the image's aspect ratio. For example, a 200 by 100 pixel image at 2.54 cm
            // gives picw 2540 and pich 1270.
            int imageWidthHMM = (int)Math.Round(TargetWidthInCM * 1000);
            int imageHeightHMM = (int)Math.Round(TargetWidthInCM * 1000 * _image.Height / _image.Width);


            // The goal size is in twips, at 1440 per inch and 2.54 cm per inch. So 2.54 cm is 1440
            // twips wide, and the 200 by 100 image gets 720 twips high.
            int desWidthTWIPS = (int)(TWIPS_PER_INCH * TargetWidthInCM / 2.54);
            int desHeightTWIPS = (int)((double)(desWidthTWIPS * _image.Height) / (double)(_image.Width));

            _prefix.Append("{");
            _prefix.Append("\\pict\\wmetafile8");
            _prefix.Append("\\picw");
            _prefix.Append(imageWidthHMM);
            _prefix.Append("\\pich");
            _prefix.Append(imageHeightHMM);
            _prefix.Append("\\picwgoal");
            _prefix.Append(desWidthTWIPS);
            _prefix.Append("\\pichgoal");
            _prefix.Append(desHeightTWIPS);
            _prefix.Append(" ");

            return _prefix.ToString();
        }

        public static String GetRtfImage(Image _image, StreamWriter sw)
        {
            StringBuilder _rtf = null;
            MemoryStream _stream = null;
            Graphics _graphics = null;
            Metafile _metaFile = null;

            try
            {
                _rtf = new StringBuilder();
                _stream = new MemoryStream();

                // Create the Emf.

                IntPtr _hdc;
                // The 1x1 bitmap only supplies a reference device context for the Metafile
                // constructor. The bitmap and its device context are released once the empty
                // metafile exists.
                Bitmap _bitmap = new Bitmap(1, 1);
                _graphics = Graphics.FromImage(_bitmap);
                _hdc = _graphics.GetHdc();
                _metaFile = new Metafile(_stream, _hdc);
                _graphics.ReleaseHdc(_hdc);
                _graphics.Dispose();
                _bitmap.Dispose();


                // Draw the desired image onto the metafile graphics instance in memory.
                _graphics = Graphics.FromImage(_metaFile);
                // The image is drawn at its pixel size; the goal size written by GetImagePrefix
                // controls how large it is shown.
                _graphics.DrawImage(_image, new Rectangle(0, 0, _image.Width, _image.Height));
                _graphics.Dispose();

                IntPtr _hEmf = _metaFile.GetHenhmetafile();

                // The first call passes a null buffer and returns the number of bytes needed; the
                // second call fills a buffer of exactly that size.
                uint _bufferSize = GdipEmfToWmfBits(
                _hEmf,
                0,
                null,
                MM_ANISOTROPIC,
                EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);

                byte[] _buffer = new byte[_bufferSize];

                GdipEmfToWmfBits(
                _hEmf,
                _bufferSize,
                _buffer,
                MM_ANISOTROPIC,
                EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);

                // Frees the enhanced metafile handle obtained from GetHenhmetafile.
                DeleteEnhMetaFile(_hEmf);

                // With a writer, the hex goes straight to the stream and the method returns an
                // empty string; without one, the hex is collected and returned. Each byte becomes
                // two uppercase hex digits, so 10 becomes 0A.
                if (sw!=null)
                {
                    for(int i=0;i<_buffer.Length;i++)
                    {
                        sw.Write(String.Format("{0:X2}", _buffer[i]));
                    }
                }
                else
                {
                    for (int i = 0; i < _buffer.Length; i++)
                    {
                        _rtf.Append(String.Format("{0:X2}", _buffer[i]));
                    }
                }
                return _rtf.ToString();
            }
            finally
            {
                if (_graphics != null) { _graphics.Dispose(); }
                if (_metaFile != null) { _metaFile.Dispose(); }
                if (_stream != null) { _stream.Close(); }
            }
        }
    }
}
