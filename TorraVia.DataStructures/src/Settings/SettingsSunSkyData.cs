/*
 * Holds the sky background settings (gradient or single colour, compass toggle, optional bitmap)
 * and the sun position and location settings, and moves them between instances and XML. Save
 * writes each value as an attribute of one SettingsSunSkyData element, with a nested
 * BackgroundImage element that carries the image as Base64 PNG bytes. Load reads those attributes
 * back from a reader positioned on that element. If any of them fails to parse, it falls back to
 * fixed defaults. Only when asked does it walk the element's subtree and pass each BackgroundImage
 * element to LoadBackgroundImage.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Drawing.Imaging;

namespace TorraVia.DataStructures.Settings
{
    public class SettingsSunSkyData
    {
        #region SettingsSunSkyData: Sky colour and bitmap background class implementation

        public bool SkyIsGradient = true; // background is gradient or just bottomColor
        public Color bottomColor = Color.Azure; // the bottomColor of the background and the single colour if not gradient
        public Color topColor = Color.Blue; // the topColour of the gradient
        public bool DrawCompass = true; // If to draw the compass
        public Bitmap BackgroundImage; // the optional background image
         #endregion // SettingsSunSkyData: Sky colour and bitmap background class implementation

        #region SettingsSunSkyData: Sun related class implementation

        public float SunAzimuth = 135.0f; // the azimuth of the sun in degrees
        public float SunAltitude = 45.0f; // the altitude of the sun in degrees upwards from the horizon
        public string LocationName = ""; // the name of the location
        public double Latitude = 51.51; // the latitude of the location in the standard sense
        public double Longitude = -0.1; // the longitude of the location in the standard sense

        public float GMToffset; // The offset in hours from GMT
        public DateTime LocationDateTime; // the current chosen date and time in local time

        /// <summary>
        /// Only LocationDateTime needs setting here, since every other field has an initializer or,
        /// like GMToffset, starts at zero.
        /// </summary>
        public SettingsSunSkyData()
        {
            LocationDateTime = new DateTime(2011, 06, 09, 12, 0, 0);
        }

        /// <summary>
        /// Copies every field into an existing instance. BackgroundImage is a reference, so both
        /// instances end up holding the same Bitmap object rather than two images.
        /// </summary>
        public static void Copy(SettingsSunSkyData fromSettingsSunSkyData, SettingsSunSkyData toSettingsSunSkyData)
        {
            toSettingsSunSkyData.SkyIsGradient = fromSettingsSunSkyData.SkyIsGradient;
            toSettingsSunSkyData.bottomColor = fromSettingsSunSkyData.bottomColor;
            toSettingsSunSkyData.topColor = fromSettingsSunSkyData.topColor;
            toSettingsSunSkyData.DrawCompass = fromSettingsSunSkyData.DrawCompass;

            toSettingsSunSkyData.BackgroundImage = fromSettingsSunSkyData.BackgroundImage;

            toSettingsSunSkyData.SunAzimuth = fromSettingsSunSkyData.SunAzimuth;
            toSettingsSunSkyData.SunAltitude = fromSettingsSunSkyData.SunAltitude;
            toSettingsSunSkyData.LocationName = fromSettingsSunSkyData.LocationName;
            toSettingsSunSkyData.Latitude = fromSettingsSunSkyData.Latitude;
            toSettingsSunSkyData.Longitude = fromSettingsSunSkyData.Longitude;

            toSettingsSunSkyData.GMToffset = fromSettingsSunSkyData.GMToffset;
            toSettingsSunSkyData.LocationDateTime = fromSettingsSunSkyData.LocationDateTime;
        }
        #endregion // SettingsSunSkyData: Sun related class implementation

        #region SettingsSunSkyData: Save and Load methods implementation

        /// <summary>
        /// Numbers and the date are written with the current culture's ToString, and Load parses
        /// them the same way, so a file reads back as written only under a matching culture.
        /// Colours are stored as signed ARGB integers; for example Color.Blue is 0xFF0000FF,
        /// written as -16776961.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("SettingsSunSkyData");//starts SettingsSunSkyData

            writer.WriteAttributeString("SkyIsGradient", SkyIsGradient.ToString());
            writer.WriteAttributeString("bottomColor", bottomColor.ToArgb().ToString());
            writer.WriteAttributeString("topColor", topColor.ToArgb().ToString());
            writer.WriteAttributeString("DrawCompass", DrawCompass.ToString());

            writer.WriteAttributeString("SunAzimuth", SunAzimuth.ToString());
            writer.WriteAttributeString("SunAltitude", SunAltitude.ToString());
            writer.WriteAttributeString("LocationName", LocationName);
            writer.WriteAttributeString("Latitude", Latitude.ToString());
            writer.WriteAttributeString("Longitude", Longitude.ToString());
            writer.WriteAttributeString("GMToffset", GMToffset.ToString());
            writer.WriteAttributeString("LocationDateTime", LocationDateTime.ToString());

            // An element's attributes must be written before its content, so Length is written
            // before the Base64 text in both branches. It counts PNG bytes, not Base64 characters.
            int len = 0;
            writer.WriteStartElement("BackgroundImage"); // starts the BackgroundImage
            if (BackgroundImage != null)
            {
                var imgStream = new MemoryStream();
                BackgroundImage.Save(imgStream, ImageFormat.Png);
                len = (int)imgStream.Length;
                byte[] imgBytes = new byte[len];
                // Saving leaves the stream at its end, so it is rewound before the bytes are read
                // out.
                imgStream.Position = 0;
                imgStream.Read(imgBytes, 0, len);
                imgStream.Close();
                imgStream = null;

                writer.WriteAttributeString("Length", imgBytes.Length.ToString());
                writer.WriteBase64(imgBytes, 0, len);
            }
            else
                writer.WriteAttributeString("Length", "0");
            writer.WriteEndElement();// ends the BackgroundImage

            writer.WriteEndElement();//ends SettingsSunSkyData
        }

        /// <summary>
        /// Expects the reader on a BackgroundImage element. A missing or unparsable Length leaves
        /// len at 0, and the image then stays null, so each failure ends with no image rather than
        /// an exception. Called more than once, the last call decides the image.
        /// </summary>
        public void LoadBackgroundImage(XmlReader reader)
        {
            int len = 0;
            BackgroundImage = null;
            try
            {
                len = int.Parse(reader["Length"]);
            }
            catch { }
            if (len > 0)
            {
                try
                {
                    // Moves from the element to its text node, whose Value is the Base64 content.
                    // Length only serves as a non-zero flag and is not used to size or check the
                    // data.
                    reader.Read();
                    if (reader.Value!="")
                    {
                        // The stream is left open because an image created by Image.FromStream
                        // needs its stream for as long as the image is used.
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(reader.Value));
                        BackgroundImage = (Bitmap)System.Drawing.Image.FromStream(ms);
                    }
                }
                catch
                {
                    BackgroundImage = null;
                }
            }
        }

        /// <summary>
        /// Attributes are read from the current node, so the reader must be positioned on the
        /// SettingsSunSkyData element.
        /// </summary>
        public void Load(XmlReader reader, bool isLoadBackgroundImage)
        {
            #region Load SkyGradient colours and if toggle
            try
            {
                SkyIsGradient = bool.Parse(reader["SkyIsGradient"]);
                bottomColor = Color.FromArgb(int.Parse(reader["bottomColor"]));
                topColor = Color.FromArgb(int.Parse(reader["topColor"]));
                DrawCompass = bool.Parse(reader["DrawCompass"]);

                SunAzimuth = float.Parse(reader["SunAzimuth"]);
                SunAltitude = float.Parse(reader["SunAltitude"]);
                LocationName = reader["LocationName"];
                Latitude = double.Parse(reader["Latitude"]);
                Longitude = double.Parse(reader["Longitude"]);
                GMToffset = float.Parse(reader["GMToffset"]);
                LocationDateTime = DateTime.Parse(reader["LocationDateTime"]);
            }
            catch
            {
                // Any parse failure, a missing attribute included, resets all these fields, even
                // those already read. LocationName is not reset, so it keeps what was read or its
                // previous value. The fallback date is not the constructor's.
                SkyIsGradient = true;
                bottomColor = Color.Azure;
                topColor = Color.Blue;
                DrawCompass = true;

                SunAzimuth = 135.0f;
                SunAltitude = 45.0f;
                Latitude = 51.51;
                Longitude = -0.1;
                GMToffset = 0.0f;
                LocationDateTime = new DateTime(2007, 06, 21, 12, 0, 0);
            }

            // A missing LocationName attribute comes back as null, and it is replaced with an
            // empty string so Save can write it.
            if (LocationName == null)
                LocationName = "";
            #endregion // Load SkyGradient colours and if toggle


#region Load Sky image
            if (isLoadBackgroundImage)
            {
                // ReadSubtree limits the scan to this element's descendants, so a BackgroundImage
                // under a later sibling cannot be picked up.
                reader = reader.ReadSubtree();

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "BackgroundImage")
                    {
                        LoadBackgroundImage(reader);
                    }
                }
            }
            #endregion
        }

        #endregion // SettingsSunSkyData: Save and Load methods implementation
    }
}
