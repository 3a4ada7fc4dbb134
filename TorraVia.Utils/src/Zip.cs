/*
 * Compresses text to gzip bytes and back, with Base64 wrappers so the compressed data can be held
 * as a string. Text is encoded as UTF-8 before compression and decoded as UTF-8 afterwards, so
 * Decompress(Compress(s)) returns s. The string overload of Decompress expects output from
 * Compress; other input makes FromBase64String or the gzip reader throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace TorraVia.Utils
{
    public class Zip
    {
        public static string Compress(string str)
        {
            return Convert.ToBase64String(CompressToByteArray(str));
        }

        public static byte[] CompressToByteArray(string str)
        {
            using (var msi = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    msi.CopyTo(gs);
                }
                // The inner using must end first so GZipStream flushes its footer into mso.
                // ToArray still works even though disposing the gzip stream also closes mso.
                return mso.ToArray();
            }
        }

        public static string Decompress(string str)
        {
            return Decompress(Convert.FromBase64String(str));
        }

        public static string Decompress(byte[] bytes)
        {
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    gs.CopyTo(mso);
                }
                // Decompression is complete only after the gzip stream has been read to its end
                // inside the using block above.
                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }
    }
}
