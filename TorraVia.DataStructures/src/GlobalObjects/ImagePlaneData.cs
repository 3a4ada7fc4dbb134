/*
 * Stores reference images placed in the world, keeping each picture as files on disk and embedding
 * it in the project XML as base64. CachedImage copies or decodes an image into a file in the cache
 * folder or a temp file and records its size. When a side exceeds the render limit, it also writes
 * a downscaled copy for rendering. The full bitmap is loaded into memory only on demand and is
 * released by ClearMemoryImage. ImagePlaneData adds the world placement and up to three marker
 * pairs that tie image points to world points, from which an approximate world size is derived.
 * ImagePlaneCollectionData holds the planes, hands out random IDs, and saves and loads them in
 * list order, with each plane writing its image element last.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using SharpDX;

using System.Drawing;
using System.Windows.Forms;
using TorraVia.Utils;

namespace TorraVia.DataStructures.GlobalObjects
{
    /// <summary>
    /// A picture kept as files on disk; all instances share the cache folder and the render size
    /// limits held in the static fields.
    /// </summary>
    public class CachedImage
    {
        public static string CachedImagesFolder = "";   // If empty then use tempory file name, else search here for the temp file name.
        public static int maxRenderWidth = 1024;        // Maximum width/height of the rendering image, to force a smaller image for rendering.
        public static int maxRenderHeight = 1024;
        public string fileNameFull = "";                // filename to the full image as read from the file
        public string fileNameRender = "";              // filename to the rendering (scaled) image to allow rendering at a select detail
        public int widthFull;                           // image dimensions in the images full size
        public int heightFull;
        public int widthRender;                         // image dimensions in the smaller rendered image
        public int heightRender;

        private Bitmap imageFull;
        /// <summary>
        /// Returns null when no image is set (widthFull is 0) or its file no longer exists.
        /// Otherwise it loads the bitmap on first access and keeps it until ClearMemoryImage or
        /// Reset.
        /// </summary>
        public Bitmap ImageFull { get {
            if((widthFull == 0) || (File.Exists(fileNameFull) == false)) { return null; }
            if(imageFull == null) { imageFull = (Bitmap)Image.FromFile(fileNameFull); }
            return imageFull; } }

        /// <summary>
        /// Forgets the file names and sizes without deleting any file, and releases the cached
        /// bitmap.
        /// </summary>
        public void Reset() { fileNameFull = ""; fileNameRender = ""; widthFull = 0; heightFull = 0; widthRender = 0; heightRender = 0; ClearMemoryImage(); }
        public void ClearMemoryImage() { if (imageFull != null) { imageFull.Dispose(); imageFull = null; } }
        /// <summary>
        /// Creates the folder if needed. On any failure the folder is set to empty, so new files go
        /// to temp names instead.
        /// </summary>
        public static void SetImageCachedFolder(string folderName) { try { if(Directory.Exists(folderName) == false ) { Directory.CreateDirectory(folderName); } CachedImagesFolder = folderName; } catch { CachedImagesFolder = ""; } }
        /// <summary>
        /// Copies file names and sizes only, so both instances point at the same files on disk. The
        /// cached bitmap is not copied, and the target loads its own on first ImageFull access.
        /// </summary>
        public static void Copy(CachedImage fromCachedImage, CachedImage toCachedImage)
        {
            toCachedImage.fileNameFull = fromCachedImage.fileNameFull;
            toCachedImage.fileNameRender = fromCachedImage.fileNameRender;
            toCachedImage.widthFull = fromCachedImage.widthFull;
            toCachedImage.heightFull = fromCachedImage.heightFull;
            toCachedImage.widthRender = fromCachedImage.widthRender;
            toCachedImage.heightRender = fromCachedImage.heightRender;
        }
        /// <summary>
        /// With a cache folder, random names are retried until one does not exist yet, and the
        /// caller creates the file. Without a folder, Path.GetTempFileName creates an empty file
        /// and returns its path.
        /// </summary>
        private string GetNewFileName() { if(CachedImagesFolder == "") { return Path.GetTempFileName(); } string name = ""; do { name = CachedImagesFolder + Path.DirectorySeparatorChar + Path.GetRandomFileName(); } while (File.Exists(name)); return name;}
        /// <summary>
        /// File.Copy with overwrite, since a pre-created temp file may already exist at
        /// fileNameFull.
        /// </summary>
        public void SetFromFile(string sourceFileName) { Reset(); fileNameFull = GetNewFileName(); File.Copy(sourceFileName, fileNameFull, true); SetupPropertiesAndRenderImage(); }
        /// <summary>
        /// Rebuilds the image from an ImagePlaneImage element. The Length attribute only decides
        /// whether there is data, and the base64 content is decoded into a new file in 4096-byte
        /// chunks. The loop ends on the first chunk shorter than the buffer: 10,000 bytes decode as
        /// 4096, 4096 and 1808, while exactly 8192 bytes need a final read that returns 0. Any
        /// failure resets the object to an empty image.
        /// </summary>
        public void LoadImage(XmlReader reader)
        {
            Reset();
            int buffSize = 0x1000;
            byte[] buff = new byte[buffSize];
            int bytesRead = 0;
            int stringLength = 0;

            try { stringLength = int.Parse(reader["Length"]); } catch { }
            if (stringLength > 0)
            {
                try
                {
                    fileNameFull = GetNewFileName();
                    // OpenOrCreate also opens the empty file that a temp name has already created.
                    FileStream outFile = new FileStream(fileNameFull, FileMode.OpenOrCreate);
                    do
                    {
                        bytesRead = reader.ReadElementContentAsBase64(buff, 0, buffSize);
                        outFile.Write(buff, 0, bytesRead);
                    } while (bytesRead >= buffSize);
                    outFile.Flush();
                    outFile.Close();
                    // Runs only after the stream is closed, so the decoded file is complete before
                    // it is opened as a bitmap.
                    SetupPropertiesAndRenderImage();
                }
                catch { Reset(); }
            }
        }
        /// <summary>
        /// Opens the full file to record its size. When either side exceeds the limits, it writes a
        /// resized copy to a new file; otherwise the render name and size simply reuse the full
        /// image.
        /// </summary>
        private void SetupPropertiesAndRenderImage()
        {
            Bitmap img = (Bitmap)Image.FromFile(fileNameFull);
            widthFull = img.Width; heightFull = img.Height;
            if ((heightFull > maxRenderHeight) || (widthFull > maxRenderWidth))
            {
                Bitmap img2;
                // The longer side is requested as maxRenderWidth and the other side is scaled by
                // the same ratio, with a minimum of 1 pixel. With the default 1024, a 3000 × 2000
                // image is requested at 1024 × 682 (2000 · 1024 / 3000 = 682.7, truncated), and a
                // 1500 × 4000 image at 384 × 1024.
                if (heightFull >= widthFull)
                {
                    img2 = Images.ResizeBitmap(img, (int)Math.Max(1, Math.Min((double)maxRenderWidth, ((double)widthFull) * ((double)maxRenderWidth / heightFull))), maxRenderWidth);
                }
                else
                {
                    img2 = Images.ResizeBitmap(img, maxRenderWidth, (int)Math.Max(1, Math.Min((double)maxRenderWidth, ((double)heightFull) * ((double)maxRenderWidth / widthFull))));
                }
                // The render sizes are taken from the resized bitmap, not from the requested
                // values.
                widthRender = img2.Width; heightRender = img2.Height;
                fileNameRender = GetNewFileName();
                img2.Save(fileNameRender);
                img2.Dispose();
            }
            else
            {
                fileNameRender = fileNameFull;
                widthRender = widthFull;
                heightRender = heightFull;
            }
            img.Dispose();
        }
        /// <summary>
        /// Writes an ImagePlaneImage element holding the full file's byte length and its content as
        /// base64, read in 4096-byte chunks until a short read. A missing file is written with
        /// Length 0, which LoadImage treats as no image. Read errors are swallowed and the element
        /// is still closed, keeping whatever was written so far.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            int buffSize = 0x1000;
            byte[] buff = new byte[buffSize];
            int bytesRead = 0;

            writer.WriteStartElement("ImagePlaneImage");

            if (File.Exists(fileNameFull))
            {
                FileInfo fIn = new FileInfo(fileNameFull);
                // FileShare.ReadWrite allows this read while other handles have the file open for
                // reading or writing.
                FileStream inFile = new FileStream(fileNameFull, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                writer.WriteAttributeString("Length", fIn.Length.ToString());
                try
                {
                    do
                    {
                        bytesRead = inFile.Read(buff, 0, buffSize);
                        writer.WriteBase64(buff, 0, bytesRead);
                    } while (buffSize <= bytesRead);
                }
                catch { }
                inFile.Flush();
                inFile.Close();
            }
            else
            {
                writer.WriteAttributeString("Length", "0");
            }
            writer.WriteEndElement();
        }
    }

	/// <summary>
	/// A reference image placed in the world: its corner positions, size, rotation and
	/// transparency, the cached picture, and up to three marker pairs, each linking an image point
	/// to a world point.
	/// </summary>
	public class ImagePlaneData
	{
		public long ID;
        public string Name;
        public bool isVisible = true;
        public Vector3 TopLeftCorner;           // World position
        public Vector3 BottomRightCorner;       // World position
        public float Width;                     // World Width of area that image should be projected into
        public float Height;                    // World Height of area that image should be projected into
        public float Rotation;                  // Rotation of Image in degrees
        public int Transparency;
        /// <summary>
        /// Physical width and height are the absolute X or Y distances between the two corners;
        /// Width, Height and Rotation play no part.
        /// </summary>
        public double GetPhysicalWidth() { return (double)Math.Abs(BottomRightCorner.X - TopLeftCorner.X); }
        public double GetPhysicalHeight() { return (double)Math.Abs(BottomRightCorner.Y - TopLeftCorner.Y); }
        public CachedImage image = new CachedImage();


        /// <summary>
        /// Each marker has two flags, and GetApproximateWorldImageSize needs all six of them true.
        /// </summary>
        public bool isMarker1Positioned;
        public bool isMarker1PositionedImage;
        public Vector3 Marker1PositionImage;    // position in image
        public Vector3 Marker1PositionWorld;    // position in world
        public bool isMarker2Positioned;
        public bool isMarker2PositionedImage;
        public Vector3 Marker2PositionImage;    // position in image
        public Vector3 Marker2PositionWorld;    // position in world
        public bool isMarker3Positioned;
        public bool isMarker3PositionedImage;
        public Vector3 Marker3PositionImage;    // position in image
        public Vector3 Marker3PositionWorld;    // position in world

        /// <summary>
        /// Copies every field. The image goes through CachedImage.Copy, so both planes refer to the
        /// same files on disk.
        /// </summary>
        public static void Copy(ImagePlaneData fromImagePlaneData, ImagePlaneData toImagePlaneData)
        {
            toImagePlaneData.ID = fromImagePlaneData.ID;
            toImagePlaneData.Name = fromImagePlaneData.Name;
            toImagePlaneData.TopLeftCorner = fromImagePlaneData.TopLeftCorner;
            toImagePlaneData.BottomRightCorner = fromImagePlaneData.BottomRightCorner;
            toImagePlaneData.Width = fromImagePlaneData.Width;
            toImagePlaneData.Height = fromImagePlaneData.Height;
            toImagePlaneData.Rotation = fromImagePlaneData.Rotation;
            toImagePlaneData.Transparency = fromImagePlaneData.Transparency;
            toImagePlaneData.isVisible = fromImagePlaneData.isVisible;
            toImagePlaneData.isMarker1Positioned = fromImagePlaneData.isMarker1Positioned;
            toImagePlaneData.isMarker1PositionedImage = fromImagePlaneData.isMarker1PositionedImage;
            toImagePlaneData.Marker1PositionImage = fromImagePlaneData.Marker1PositionImage;
            toImagePlaneData.Marker1PositionWorld = fromImagePlaneData.Marker1PositionWorld;
            toImagePlaneData.isMarker2Positioned = fromImagePlaneData.isMarker2Positioned;
            toImagePlaneData.isMarker2PositionedImage = fromImagePlaneData.isMarker2PositionedImage;
            toImagePlaneData.Marker2PositionImage = fromImagePlaneData.Marker2PositionImage;
            toImagePlaneData.Marker2PositionWorld = fromImagePlaneData.Marker2PositionWorld;
            toImagePlaneData.isMarker3Positioned = fromImagePlaneData.isMarker3Positioned;
            toImagePlaneData.isMarker3PositionedImage = fromImagePlaneData.isMarker3PositionedImage;
            toImagePlaneData.Marker3PositionImage = fromImagePlaneData.Marker3PositionImage;
            toImagePlaneData.Marker3PositionWorld = fromImagePlaneData.Marker3PositionWorld;
            CachedImage.Copy(fromImagePlaneData.image, toImagePlaneData.image);
        }

        /// <summary>
        /// Estimates the world width and height of the whole image from the three markers. It
        /// returns 0 × 0 unless all six marker flags are set and an image is loaded.
        /// </summary>
        public System.Drawing.SizeF GetApproximateWorldImageSize()
        {
            if (isMarker1Positioned && 
                      isMarker2Positioned && 
                      isMarker3Positioned && 
                      isMarker1PositionedImage &&
                      isMarker2PositionedImage && 
                      isMarker3PositionedImage && 
                      image.widthFull > 0)
            {
                // The columns hold the offsets of markers 2 and 3 from marker 1, in world (wM) and
                // image (iM) coordinates, and m = wM · iM⁻¹ maps any image offset from marker 1 to
                // a world offset. For example, marker 1 at image (0,0) and world (100,200), marker
                // 2 at (10,0) and (120,200), and marker 3 at (0,10) and (100,220) give m = 2 ×
                // identity, so a 500 × 300 image measures 1000 × 600.
                Matrix wM = new Matrix();
                wM.M11 = Marker2PositionWorld.X - Marker1PositionWorld.X; wM.M12 = Marker3PositionWorld.X - Marker1PositionWorld.X;
                wM.M21 = Marker2PositionWorld.Y - Marker1PositionWorld.Y; wM.M22 = Marker3PositionWorld.Y - Marker1PositionWorld.Y;
                wM.M33 = wM.M44 = 1;
                Matrix iM = new Matrix();
                iM.M11 = Marker2PositionImage.X - Marker1PositionImage.X; iM.M12 = Marker3PositionImage.X - Marker1PositionImage.X;
                iM.M21 = Marker2PositionImage.Y - Marker1PositionImage.Y; iM.M22 = Marker3PositionImage.Y - Marker1PositionImage.Y;
                iM.M33 = iM.M44 = 1;
                iM.Invert();
                Matrix m = Matrix.Multiply(wM, iM);

                Vector3 p00 = new Vector3(0.0f, 0.0f, 0.0f);
                Vector3 pX0 = new Vector3(image.widthFull, 0.0f, 0.0f);
                Vector3 pXX = new Vector3(image.widthFull, image.heightFull, 0.0f);
                Vector3 p0X = new Vector3(0.0f, image.heightFull, 0.0f);

                // Each image corner is taken relative to marker 1, mapped, and then re-anchored at
                // marker 1's world point. The Z part of m stays the identity, so every corner gets
                // the same Z and the distances below depend only on X and Y.
                p00 = Vector3.Add(MatrixMultiply(m, Vector3.Subtract(p00, Marker1PositionImage)), Marker1PositionWorld);
                pX0 = Vector3.Add(MatrixMultiply(m, Vector3.Subtract(pX0, Marker1PositionImage)), Marker1PositionWorld);
                pXX = Vector3.Add(MatrixMultiply(m, Vector3.Subtract(pXX, Marker1PositionImage)), Marker1PositionWorld);
                p0X = Vector3.Add(MatrixMultiply(m, Vector3.Subtract(p0X, Marker1PositionImage)), Marker1PositionWorld);
                // Width is the mapped length of the top edge and height the mapped length of the
                // left edge. Under rotation or shear these differ from the axis-aligned corner
                // box.
                return new System.Drawing.SizeF(Vector3.Distance(p00, pX0), Vector3.Distance(p00, p0X));
            }
            return new System.Drawing.SizeF(0, 0);
        }
        /// <summary>
        /// Applies only the upper-left 3 × 3 part of m as a column-vector transform, ignoring
        /// translation terms, which suits the offsets it is given.
        /// </summary>
        private Vector3 MatrixMultiply(Matrix m, Vector3 v)
        {
            Vector3 res = new Vector3();
            res.X = m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z;
            res.Y = m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z;
            res.Z = m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z;
            return res;
        }


        /// <summary>
        /// Uses the default element name; the overload writes the same layout under another name.
        /// </summary>
        public void Save(XmlTextWriter writer) { Save(writer, "ImagePlaneData"); }
        public void Save(XmlTextWriter writer, string NodeTitle)
        {
            writer.WriteStartElement(NodeTitle);
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("Name", Name.ToString());
            TorraVia.Utils.XML.SaveXML("TopLeftCorner", TopLeftCorner, writer);
            TorraVia.Utils.XML.SaveXML("BottomRightCorner", BottomRightCorner, writer);
            writer.WriteAttributeString("Width", Width.ToString());
            writer.WriteAttributeString("Height", Height.ToString());
            writer.WriteAttributeString("Rotation", Rotation.ToString());
            writer.WriteAttributeString("Transparency", Transparency.ToString());
            writer.WriteAttributeString("isVisible", isVisible.ToString());

            writer.WriteAttributeString("isMarker1Positioned", isMarker1Positioned.ToString());
            writer.WriteAttributeString("isMarker1PositionedImage", isMarker1PositionedImage.ToString());
            TorraVia.Utils.XML.SaveXML("Marker1PositionImage", Marker1PositionImage, writer);
            TorraVia.Utils.XML.SaveXML("Marker1PositionWorld", Marker1PositionWorld, writer);

            writer.WriteAttributeString("isMarker2Positioned", isMarker2Positioned.ToString());
            writer.WriteAttributeString("isMarker2PositionedImage", isMarker2PositionedImage.ToString());
            TorraVia.Utils.XML.SaveXML("Marker2PositionImage", Marker2PositionImage, writer);
            TorraVia.Utils.XML.SaveXML("Marker2PositionWorld", Marker2PositionWorld, writer);

            writer.WriteAttributeString("isMarker3Positioned", isMarker3Positioned.ToString());
            writer.WriteAttributeString("isMarker3PositionedImage", isMarker3PositionedImage.ToString());
            TorraVia.Utils.XML.SaveXML("Marker3PositionImage", Marker3PositionImage, writer);
            TorraVia.Utils.XML.SaveXML("Marker3PositionWorld", Marker3PositionWorld, writer);

            // The embedded image is written last, as a child element after all the attributes and
            // marker vectors.
            image.Save(writer);
            writer.WriteEndElement();
        }
        /// <summary>
        /// All placement and marker values share one try. A failure leaves that field and every
        /// later one in the block at its previous value, while earlier fields keep their new
        /// values. isVisible is read separately and defaults to true.
        /// </summary>
        public void Load(XmlReader reader)
        {
            try
            {
                ID = long.Parse(reader["ID"]);
                Name = reader["Name"];
                TopLeftCorner = TorraVia.Utils.XML.LoadXMLVector("TopLeftCorner", reader);
                BottomRightCorner = TorraVia.Utils.XML.LoadXMLVector("BottomRightCorner", reader);
                Width = float.Parse(reader["Width"]);
                Height = float.Parse(reader["Height"]);
                Rotation = float.Parse(reader["Rotation"]);
                Transparency = int.Parse(reader["Transparency"]);

                isMarker1Positioned = bool.Parse(reader["isMarker1Positioned"]); isMarker1PositionedImage = bool.Parse(reader["isMarker1PositionedImage"]);
                Marker1PositionImage = TorraVia.Utils.XML.LoadXMLVector("Marker1PositionImage", reader);
                Marker1PositionWorld = TorraVia.Utils.XML.LoadXMLVector("Marker1PositionWorld", reader);

                isMarker2Positioned = bool.Parse(reader["isMarker2Positioned"]); isMarker2PositionedImage = bool.Parse(reader["isMarker2PositionedImage"]);
                Marker2PositionImage = TorraVia.Utils.XML.LoadXMLVector("Marker2PositionImage", reader);
                Marker2PositionWorld = TorraVia.Utils.XML.LoadXMLVector("Marker2PositionWorld", reader);
                
                isMarker3Positioned = bool.Parse(reader["isMarker3Positioned"]); isMarker3PositionedImage = bool.Parse(reader["isMarker3PositionedImage"]);
                Marker3PositionImage = TorraVia.Utils.XML.LoadXMLVector("Marker3PositionImage", reader);
                Marker3PositionWorld = TorraVia.Utils.XML.LoadXMLVector("Marker3PositionWorld", reader);
            }
            catch { }
            try { isVisible = bool.Parse(reader["isVisible"]); }
            catch { isVisible = true; }

            // Each ImagePlaneImage child is decoded through LoadImage, which starts with Reset, so
            // the last one read is the one kept.
            reader = reader.ReadSubtree(); while (reader.Read()) { if (reader.NodeType == XmlNodeType.Element) { switch (reader.Name) { case "ImagePlaneImage": image.LoadImage(reader); break; } } }

        }
	}



	/// <summary>
	/// Ordered list of image planes, with linear lookups by ID.
	/// </summary>
	public class ImagePlaneCollectionData : System.Collections.CollectionBase
	{
		public ImagePlaneData this[int i] { get { return (ImagePlaneData)List[i]; } set { List[i] = value; } }
        /// <summary>
        /// Releases the in-memory bitmaps of all planes; files on disk are left untouched.
        /// </summary>
        public void ClearMemoryImages() { foreach (object nData in this) { ((ImagePlaneData)nData).image.ClearMemoryImage(); } }
        public bool ImageIDExists(long ID) { foreach (ImagePlaneData aImagePlaneData in this) { if (ID == aImagePlaneData.ID) { return true; } } return false; }
        /// <summary>
        /// Up to 101 random draws in the range 0 to 999,999,999, returning the first unused ID, or
        /// the last draw if none is free.
        /// </summary>
        public long NewImagePlaneID() { System.Random rnd; rnd = new Random(Environment.TickCount); long tmpID = 0; for (int attempts = 0; attempts <= 100; attempts++) { tmpID = (long)(rnd.NextDouble() * 1000000000.0); if (ImageIDExists(tmpID) == false) { break; } } return tmpID; }
        public ImagePlaneData GetImagePlaneDataFromID(long ID) { foreach (ImagePlaneData aImagePlaneData in this) { if (ID == aImagePlaneData.ID) { return aImagePlaneData; } } return null; }
		/// <summary>
		/// Returns the list position of the first plane with the ID, or -1 if there is none.
		/// </summary>
		public int GetIndexFromID(long ID) { for(int i=0; i <= Count-1; i++) { if (this[i].ID == ID) { return i; } } return -1; }
        /// <summary>
        /// Returns the plane's own ID; Add neither assigns nor checks it.
        /// </summary>
        public long Add(ImagePlaneData aImagePlaneData) { List.Add(aImagePlaneData); return aImagePlaneData.ID; }
        public void Save(XmlTextWriter writer) { writer.WriteStartElement("ImagePlaneCollectionData"); for (int i = 0; i < Count; i++) {this[i].Save(writer);} writer.WriteEndElement(); }
        public void Load(XmlReader reader) 
        {
            // Bitmaps are released before the planes are dropped from the list. Loaded planes keep
            // their stored IDs, duplicates included.
            ClearMemoryImages();
            Clear();
            reader = reader.ReadSubtree();
            while (reader.Read()) { if (reader.NodeType == XmlNodeType.Element) { 
                switch (reader.Name) { case "ImagePlaneData":
                    ImagePlaneData aImagePlaneData = new ImagePlaneData(); aImagePlaneData.Load(reader); Add(aImagePlaneData);
                    break; } } }
        }
	}
}
