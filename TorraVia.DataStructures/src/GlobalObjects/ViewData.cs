/*
 * Keeps named camera viewpoints, each a position and a look-at point with a random ID, and seeds
 * two defaults whenever it is constructed or reset. Viewpoints round-trip as ViewPoint XML
 * elements, and Load drops any whose position and target nearly coincide. LoadViewsFromFile scans
 * an entire project file, gunzipping it first to a temporary file beside it when asked, for
 * viewpoints and coordinate settings. It parses under the invariant culture and restores the
 * caller's culture afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Globalization;
using System.Xml;
using SharpDX;
using TorraVia.Utils;
using TorraVia.PluginManager.Interfaces.Movie;

namespace TorraVia.DataStructures.GlobalObjects
{
    public class ViewData : System.Collections.CollectionBase
    {
        /// <summary>
        /// Position defaults to (0, -300, 100) looking at the origin. Because SharpDX Vector3 is a
        /// struct, Clone's copies of Position and LookAt are independent.
        /// </summary>
        public class ViewPoint : IViewPoint
        {
            public long ID { get; set; }
            public string Name { get; set; }
            public Vector3 Position = new Vector3(0, -300, 100);
            public float PositionX { get { return Position.X; } set { Position.X = value; } }
            public float PositionY { get { return Position.Y; } set { Position.Y = value; } }
            public float PositionZ { get { return Position.Z; } set { Position.Z = value; } }
            public Vector3 LookAt = new Vector3(0, 0, 0);
            public float LookAtX { get { return LookAt.X; } set { LookAt.X = value; } }
            public float LookAtY { get { return LookAt.Y; } set { LookAt.Y = value; } }
            public float LookAtZ { get { return LookAt.Z; } set { LookAt.Z = value; } }
            public IViewPoint Clone() { return new ViewPoint { ID = ID, Name = Name, Position = Position, LookAt = LookAt }; }
            /// <summary>
            /// Reads only attributes of the current element without moving the reader. A missing or
            /// bad ID becomes 0, and Name is null when absent.
            /// </summary>
            public static ViewPoint Load(XmlReader reader)
            {
                ViewPoint aViewPoint = new ViewPoint();
                try
                {

                    aViewPoint.ID = long.Parse(reader["ID"]);
                }
                catch
                {
                    aViewPoint.ID = 0;
                }
                aViewPoint.Name = reader["Name"];
                aViewPoint.Position = XML.LoadXMLVector("Position", reader);
                aViewPoint.LookAt = XML.LoadXMLVector("LookAt", reader);
                return aViewPoint;
            }
            public void Save(XmlTextWriter writer)
            {
                writer.WriteStartElement("ViewPoint");
                writer.WriteAttributeString("Name", Name);
                writer.WriteAttributeString("ID", ID.ToString());
                XML.SaveXML("Position", Position, writer);
                XML.SaveXML("LookAt", LookAt, writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// A new ViewData already holds the two default views, so callers that want an empty list
        /// must Clear it first.
        /// </summary>
        public ViewData()
        {
            ResetToDefault();
        }
        public ViewPoint this[int i]
        {
            get { return ((ViewPoint)List[i]); }
            set { List[i] = value; }
        }
        public void Add(ViewPoint aViewPoint)
        {
            List.Add(aViewPoint);
        }
        public void ResetToDefault()
        {
            this.Clear();

            ViewPoint aViewPoint = new ViewPoint();
            aViewPoint.ID = NewViewPointID();
            aViewPoint.Name = "Default View";
            aViewPoint.LookAt = new Vector3(0, 0, 0);
            aViewPoint.Position = new Vector3(0, -300, 100);
            this.Add(aViewPoint);

            aViewPoint = new ViewPoint();
            aViewPoint.ID = NewViewPointID();
            aViewPoint.Name = "Top Down View";
            aViewPoint.LookAt = new Vector3(0, 0, 0);
            aViewPoint.Position = new Vector3(0, 0, 3000);
            this.Add(aViewPoint);
        }

        public bool ViewPointIDExists(Int64 ID)
        {
            foreach (ViewPoint aViewPoint in this)
            {
                if (ID == aViewPoint.ID)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same scheme as the object IDs: up to 101 candidates in [0, 1e9). In ResetToDefault the
        /// first view is added before the second ID is drawn. A generator seeded with the same tick
        /// count repeats the first value, which now collides, so the loop moves on to a different
        /// one.
        /// </summary>
        public Int64 NewViewPointID()
        {
            Random r = new Random(Environment.TickCount);
            Int64 RandomID = 0;
            for (int i = 0; i <= 100; i++)
            {
                RandomID = (Int64)(1E+9 * r.NextDouble());
                if (!ViewPointIDExists(RandomID)) break;
            }
            return RandomID;
        }
        public string GetNewViewName()
        {
            return GetNewViewName("View");
        }
        /// <summary>
        /// Example: with "View 1" and "View 2" present, GetNewViewName() returns "View 3". If all
        /// thousand names are taken, "BaseName 1000" comes back anyway.
        /// </summary>
        public string GetNewViewName(string BaseName)
        {
            string aName = BaseName + " 1";
            for (int i = 1; i <= 1000; i++)
            {
                aName = BaseName + " " + i.ToString();
                bool Match = false;
                for (int j = 0; j <= Count - 1; j++)
                {
                    if (this[j].Name == aName)
                    {
                        Match = true;
                        break;
                    }
                }
                if (!Match)
                {
                    return aName;
                }
            }
            return aName;
        }
        public ViewData.ViewPoint GetViewPointFromID(Int64 ID)
        {
            foreach (ViewPoint aViewPoint in this)
            {
                if (ID == aViewPoint.ID)
                {
                    return aViewPoint;
                }
            }
            return null;
        }
        public ViewData.ViewPoint GetViewPointFromName(string aName)
        {
            foreach (ViewPoint aViewPoint in this)
            {
                if (aName == aViewPoint.Name)
                {
                    return aViewPoint;
                }
            }
            return null;
        }
        /// <summary>
        /// Returning right after the removal matters, because continuing a foreach over a list that
        /// has just changed would throw.
        /// </summary>
        public void DeleteID(long ViewID)
        {
            foreach (ViewPoint aViewPoint in this)
            {
                if (ViewID == aViewPoint.ID)
                {
                    List.Remove(aViewPoint);
                    return;
                }
            }
        }

        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("ViewData");
            for (int i = 0; i <= Count - 1; i++)
            {
                this[i].Save(writer);
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Clear drops the two defaults before reading. A view is kept only if its squared
        /// position-to-target distance exceeds 0.1, i.e. the distance is above about 0.316.
        /// Example: position (0, 0, 0.3) looking at the origin gives 0.09 and is dropped.
        /// </summary>
        public void Load(XmlReader reader)
        {
            Clear();
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                    switch (reader.Name)
                    {
                        case "ViewPoint":
                            ViewPoint aViewPoint = ViewPoint.Load(reader);
                            if (Vector3.DistanceSquared(aViewPoint.LookAt, aViewPoint.Position) > 0.1f)
                            {
                                Add(aViewPoint);
                            }

                            break;
                    }
            }
        }

        /// <summary>
        /// Collects every ViewPoint element anywhere in the file, without the distance filter Load
        /// applies. Azimuth, zero point and centre come from SettingsCoordinatesData, and default to 90 and
        /// the origin.
        /// </summary>
        public static ViewData LoadViewsFromFile(string FileName, bool isZipped, out float NorthAzimuth, out Vector3 ZeroPoint, out Vector3 CentrePoint)
        {
            // Clear removes the defaults the constructor adds, so only views found in the file are
            // returned.
            ViewData aViewData = new ViewData();
            aViewData.Clear();
            NorthAzimuth = 90;
            ZeroPoint = new Vector3();
            CentrePoint = new Vector3();

            XmlTextReader reader = null;
            FileStream fs = null;
            string Filename_ = FileName;
            if (isZipped)
            {
                // The temporary file sits beside the source with the same base name and a .tmp
                // extension, for example project.gz becomes project.tmp. It is deleted after
                // reading, whether reading succeeds or fails.
                Filename_ = Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName) + ".tmp");
                using (Stream compressedStream = File.OpenRead(FileName))
                using (Stream uncompressedStream = File.Create(Filename_))
                using (GZipStream decompressor = new GZipStream(compressedStream, CompressionMode.Decompress))
                {
                    Pump(decompressor, uncompressedStream);
                }
            }

            // Switching to the invariant culture makes float.Parse read "." as the decimal
            // separator whatever the user's settings are.
            CultureInfo oldCI = Thread.CurrentThread.CurrentCulture;
            CultureInfo ci = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = ci;
            try
            {
                Thread.CurrentThread.CurrentCulture = ci;

                fs = new FileStream(Filename_, FileMode.Open, FileAccess.Read);
                reader = new XmlTextReader(fs);
                // With no resolver, external resources such as DTDs referenced by the file are not
                // fetched.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "ViewPoint":
                                ViewPoint aViewPoint = ViewPoint.Load(reader);
                                aViewData.Add(aViewPoint);
                                break;
                            // All three coordinate values fall back together to azimuth 90 and the
                            // origin if any of them fails to parse.
                            case "SettingsCoordinatesData":
                                try
                                {
                                    NorthAzimuth = float.Parse(reader["NorthAzimuth"]);
                                    ZeroPoint = XML.LoadXMLVector("ZeroPoint", reader);
                                    CentrePoint = XML.LoadXMLVector("CentrePoint", reader);
                                }
                                catch
                                {
                                    NorthAzimuth = 90;
                                    ZeroPoint = new Vector3(0, 0, 0);
                                    CentrePoint = new Vector3(0, 0, 0);
                                }
                                break;
                        }
                    }
                }
                if (reader != null)
                {
                    reader.Close();
                }
                reader = null;
                if (fs != null)
                {
                    fs.Close();
                }

                Thread.CurrentThread.CurrentCulture = oldCI;
                if (isZipped)
                {
                    if (File.Exists(Filename_))
                    {
                        File.Delete(Filename_);
                    }
                }
            }
            catch (Exception e) //General exception 
            {
                if (reader != null)
                {
                    reader.Close();
                }
                reader = null;
                if (fs != null)
                {
                    fs.Close();
                }

                Thread.CurrentThread.CurrentCulture = oldCI;
                if (isZipped)
                {
                    if (File.Exists(Filename_))
                    {
                        File.Delete(Filename_);
                    }
                }
                throw e;
            }
            Thread.CurrentThread.CurrentCulture = oldCI;
            return aViewData;
        }

        /// <summary>
        /// Copies the stream in 4096-byte chunks until Read returns 0, which marks the end of the
        /// decompressed data.
        /// </summary>
        private static void Pump(Stream input, Stream output)
        {
            byte[] bytes = new byte[4096];
            int n;
            while ((n = input.Read(bytes, 0, bytes.Length)) != 0)
            {
                output.Write(bytes, 0, n);
            }
        }

    }
}
