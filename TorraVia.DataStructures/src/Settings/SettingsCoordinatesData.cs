/*
 * Holds the settings that link global model coordinates to local site coordinates, plus the saved
 * camera view and ground plane settings. GetLocalCoordinatesFromGlobal subtracts ZeroPoint,
 * rotates with Vectors.RotateVectorXY by an angle taken from NorthAzimuth, mirrors X, adds
 * CentrePoint and scales by the factor UnitService gives for one SI length unit.
 * GetGlobalCoordinatesFromLocal runs those steps in reverse order. Both conversions read the
 * shared ZeroPoint, CentrePoint and NorthAzimuth fields, so any change to them affects every later
 * conversion. Save and Load keep everything in one XML element, and Copy moves everything except
 * the two view point vectors.
 */
using System;
using System.Xml;
using System.Drawing;
using SharpDX;
using Color = System.Drawing.Color;

using TorraVia.Utils;
using TorraVia.Units;

namespace TorraVia.DataStructures.Settings
{
    public class SettingsCoordinatesData
    {
        /// <summary>
        /// Camera position and target. The constructor sets them and Save and Load persist them,
        /// but Copy leaves them out.
        /// </summary>
        public Vector3 ViewPointPosition;
        public Vector3 ViewPointLookAt;
        public Vector3 ZeroPoint;
        public Vector3 CentrePoint;

        public delegate void NorthAzimuthChanged();
        /// <summary>
        /// The NorthAzimuth setter raises this on every assignment, even when the value does not
        /// change. Copy and Load both assign through the setter, so they raise it too.
        /// </summary>
        public event NorthAzimuthChanged onNorthAzimuthChanged;

        /// <summary>
        /// In degrees. At the default of 90, both conversion methods compute a rotation angle of
        /// -(NorthAzimuth - 90) degrees, which is zero.
        /// </summary>
        private float l_NorthAzimuth = +90f;
        public float NorthAzimuth
        {
            set
            {
                l_NorthAzimuth = value;
                if (onNorthAzimuthChanged != null)
                    onNorthAzimuthChanged();
            }
            get
            {
                return l_NorthAzimuth;
            }
        }
        public float GroundPlaneWidth = 3000;
        public float GroundPlaneHeight = 3000;
        public Color GroundPlaneColor = Color.Tan;

        public SettingsCoordinatesData()
        {
            // The default camera sits at Y = -300 and Z = +100 and looks at the origin.
            ViewPointPosition = new Vector3(0.0f, -300f, +100f);
            ViewPointLookAt = new Vector3(0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Copies every setting except ViewPointPosition and ViewPointLookAt, and copies no event
        /// subscribers. NorthAzimuth goes through its setter, so handlers on the target fire.
        /// </summary>
        public static void Copy(SettingsCoordinatesData fromSettingsCoordinatesData, SettingsCoordinatesData toSettingsCoordinatesData)
        {
            toSettingsCoordinatesData.NorthAzimuth = fromSettingsCoordinatesData.NorthAzimuth;
            toSettingsCoordinatesData.ZeroPoint = fromSettingsCoordinatesData.ZeroPoint;
            toSettingsCoordinatesData.CentrePoint = fromSettingsCoordinatesData.CentrePoint;
            toSettingsCoordinatesData.GroundPlaneWidth = fromSettingsCoordinatesData.GroundPlaneWidth;
            toSettingsCoordinatesData.GroundPlaneHeight = fromSettingsCoordinatesData.GroundPlaneHeight;
            toSettingsCoordinatesData.GroundPlaneColor = fromSettingsCoordinatesData.GroundPlaneColor;
        }

        /// <summary>
        /// Example with isSI true, NorthAzimuth 90 (angle 0), ZeroPoint (100, 0, 0) and CentrePoint
        /// (0, 0, 0): global (110, 50, 5) becomes (10, 50, 5) after the shift. If the zero-angle
        /// rotation leaves it unchanged, the X mirror then gives (-10, 50, 5).
        /// </summary>
        public Vector3 GetLocalCoordinatesFromGlobal(Vector3 vGlobal, bool isSI)
        {
            // Scale factor for one SI length unit. It stays 1 when the caller asks for SI values.
            float fM2CU = 1;

            if (!isSI)
            {
                fM2CU = (float)UnitService.Instance.ConvertFromSI(1.0, "Length");
            }

            Vector3 vLocal = new Vector3(vGlobal.X - ZeroPoint.X, vGlobal.Y - ZeroPoint.Y, vGlobal.Z - ZeroPoint.Z);
            // Converts degrees to radians; for example, NorthAzimuth 180 gives -(90) / 180 * π =
            // -π/2. The last argument is true here and false in the reverse conversion.
            vLocal = Vectors.RotateVectorXY(vLocal, (float)((-(NorthAzimuth - 90.0f) / 180.0 * Math.PI)), true);

            // X is negated before CentrePoint is added, so local X runs opposite to global X.
            // CentrePoint is added before scaling, so it is held in SI units.
            vLocal.X = (-vLocal.X + CentrePoint.X) * fM2CU;
            vLocal.Y = (vLocal.Y + CentrePoint.Y) * fM2CU;
            vLocal.Z = (vLocal.Z + CentrePoint.Z) * fM2CU;

            return vLocal;
        }

        /// <summary>
        /// Runs GetLocalCoordinatesFromGlobal's steps backwards: remove the scale, take out
        /// CentrePoint and undo the X mirror, rotate by the same angle with false as the last
        /// argument, then add ZeroPoint back.
        /// </summary>
        public Vector3 GetGlobalCoordinatesFromLocal(Vector3 vLocal, bool isSI)
        {
            float fM2CU = 1;

            if (!isSI)
            {
                fM2CU = (float)UnitService.Instance.ConvertFromSI(1.0, "Length");
            }

            // Solving local = (-x + C) * f for x gives -local / f + C, and solving local = (y + C)
            // * f for y gives local / f - C. That is why X adds CentrePoint here while Y and Z
            // subtract it.
            Vector3 vGlobal = new Vector3(-vLocal.X / fM2CU + CentrePoint.X, +vLocal.Y / fM2CU - CentrePoint.Y, vLocal.Z / fM2CU - CentrePoint.Z);
            vGlobal = Vectors.RotateVectorXY(vGlobal, (float)((-(NorthAzimuth - 90.0f) / 180.0 * Math.PI)), false);

            vGlobal.X = vGlobal.X + ZeroPoint.X;
            vGlobal.Y = vGlobal.Y + ZeroPoint.Y;
            vGlobal.Z = vGlobal.Z + ZeroPoint.Z;

            return vGlobal;
        }

        /// <summary>
        /// These per-axis accessors change one component of the ZeroPoint struct field in place and
        /// raise no event.
        /// </summary>
        public float ZeroPointX
        {
            get
            {
                return ZeroPoint.X;
            }
            set
            {
                ZeroPoint.X = value;
            }
        }

        public float ZeroPointY
        {
            get
            {
                return ZeroPoint.Y;
            }
            set
            {
                ZeroPoint.Y = value;
            }
        }

        public float ZeroPointZ
        {
            get
            {
                return ZeroPoint.Z;
            }
            set
            {
                ZeroPoint.Z = value;
            }
        }

        /// <summary>
        /// Like the ZeroPoint accessors, each of these writes one component of CentrePoint in
        /// place.
        /// </summary>
        public float CentrePointX
        {
            get
            {
                return CentrePoint.X;
            }
            set
            {
                CentrePoint.X = value;
            }
        }

        public float CentrePointY
        {
            get
            {
                return CentrePoint.Y;
            }
            set
            {
                CentrePoint.Y = value;
            }
        }

        public float CentrePointZ
        {
            get
            {
                return CentrePoint.Z;
            }
            set
            {
                CentrePoint.Z = value;
            }
        }

        #region --- Save/Load Settings ---
        /// <summary>
        /// Numbers go through ToString under the thread's current culture, and Load parses them the
        /// same way, so both must run under the same culture. Colours are stored as their ARGB
        /// integer.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("SettingsCoordinatesData");

            writer.WriteAttributeString("NorthAzimuth", NorthAzimuth.ToString());

            XML.SaveXML("ZeroPoint", ZeroPoint, writer);
            XML.SaveXML("CentrePoint", CentrePoint, writer);

            XML.SaveXML("ViewPointPosition", ViewPointPosition, writer);
            XML.SaveXML("ViewPointLookAt", ViewPointLookAt, writer);
            writer.WriteAttributeString("GroundPlaneWidth", GroundPlaneWidth.ToString());
            writer.WriteAttributeString("GroundPlaneHeight", GroundPlaneHeight.ToString());
            writer.WriteAttributeString("GroundPlaneColor", GroundPlaneColor.ToArgb().ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Any failure, such as a missing attribute that makes Parse throw, resets the coordinate
        /// and ground plane settings to their defaults. The two view point vectors keep whatever
        /// they already held or had just been read.
        /// </summary>
        public void Load(XmlReader reader)
        {
            try
            {
                NorthAzimuth = float.Parse(reader["NorthAzimuth"]);

                ZeroPoint = XML.LoadXMLVector("ZeroPoint", reader);
                CentrePoint = XML.LoadXMLVector("CentrePoint", reader);

                ViewPointPosition = XML.LoadXMLVector("ViewPointPosition", reader);
                ViewPointLookAt = XML.LoadXMLVector("ViewPointLookAt", reader);

                GroundPlaneWidth = float.Parse(reader["GroundPlaneWidth"]);
                GroundPlaneHeight = float.Parse(reader["GroundPlaneHeight"]);
                GroundPlaneColor = Color.FromArgb(int.Parse(reader["GroundPlaneColor"]));
            }
            catch
            {
                CentrePoint = new Vector3(0.0f, 0.0f, 0.0f);
                // Assigning through the property raises onNorthAzimuthChanged again, even if it
                // already fired in the try block.
                NorthAzimuth = +90.0f;

                ZeroPoint = new Vector3(0.0f, 0.0f, 0.0f);
                GroundPlaneWidth = 3000;
                GroundPlaneHeight = 3000;
                GroundPlaneColor = Color.Tan;
            }
        }
        #endregion
    }
}
