/*
 * Holds the settings and computed geometry for one road corner where two routes meet: its curb and
 * outside corner types, their radii and the point arrays built for them. The corner-type string
 * helpers are shared by Save and Load. Save and Load persist only the two types and the two radius
 * inputs. CopyFromDefault and CopyToDefault move those same four settings to and from a NodeData.
 * The triangle counters read the point arrays and ConnectPavement to report how many triangles
 * each part of the corner mesh needs.
 */
using System;
using TorraVia.DataStructures.Nodes;
using SharpDX;
using System.Xml;

namespace TorraVia.DataStructures.Corners
{
    public class CornerData
    {
        /// <summary>
        /// OutsideType has no initializer, so it starts as Normal, the first enum value, while
        /// CurbType starts as Radiused.
        /// </summary>
        public enum CornerType { Normal, Chamfered, Radiused, CutOff };
        public CornerType CurbType = CornerType.Radiused;
        public CornerType OutsideType;
        /// <summary>
        /// The Input radii are what Save, Load and CopyToDefault use. CurbRadius and OutsideRadius
        /// are kept separately and are not persisted.
        /// </summary>
        public float CurbRadiusInput = 4;
        public float OutsideRadiusInput = 4;
        public long RouteID1;
        public long RouteID2;
        public float CurbRadius = 4;
        public float OutsideRadius = 4;
        public Vector3 CornerOutside = new Vector3();
        public Vector3 CornerCurb = new Vector3();
        public Vector3 CornerBuilding = new Vector3();
        public bool ConnectPavement = false;
        public float AngleRH;
        public float CurbCurveOffset;
        public float OutsideCurveOffset;
        public float BuildingCurveOffset;
        /// <summary>
        /// These point arrays are not set anywhere in this class. Only the triangle counters below
        /// read them, and Copy does not carry them over.
        /// </summary>
        public Vector3[] CornerCurbPoints;
        public Vector3[] CornerOutsidePoints;
        public Vector3[] CornerBlockPoints;

        /// <summary>
        /// Produces the text stored in the XML attributes. Normal comes from the final else, so any
        /// value not tested above also maps to "Normal".
        /// </summary>
        public static string CornerTypeToString(CornerType c)
        {
            if (c == CornerType.CutOff) return "CutOff";
            else if (c == CornerType.Chamfered) return "Chamfered";
            else if (c == CornerType.Radiused) return "Radiused";
            else return "Normal";
        }
        /// <summary>
        /// Reverses CornerTypeToString by trying each enum value in turn. A null, missing or
        /// unknown string falls through to Normal instead of throwing.
        /// </summary>
        public static CornerType StringToCornerType(string s)
        {
            foreach (CornerType c in Enum.GetValues(typeof(CornerType)))
            {
                if (CornerTypeToString(c) == s) return c;
            }
            return CornerType.Normal;
        }
        /// <summary>
        /// Copies settings, route IDs, corner positions and curve offsets, but not the point
        /// arrays. toCorner must be non-null whenever fromCorner is non-null.
        /// </summary>
        public static void Copy(CornerData fromCorner, CornerData toCorner)
        {
            if (fromCorner == null)
            {
                toCorner = null;
                return;
            }

            toCorner.CurbType = fromCorner.CurbType;
            toCorner.OutsideType = fromCorner.OutsideType;
            toCorner.RouteID1 = fromCorner.RouteID1;
            toCorner.RouteID2 = fromCorner.RouteID2;
            toCorner.CurbRadius = fromCorner.CurbRadius;
            toCorner.OutsideRadius = fromCorner.OutsideRadius;
            toCorner.CurbRadiusInput = fromCorner.CurbRadiusInput;
            toCorner.OutsideRadiusInput = fromCorner.OutsideRadiusInput;
            toCorner.CornerOutside = fromCorner.CornerOutside;
            toCorner.CornerCurb = fromCorner.CornerCurb;
            toCorner.CornerBuilding = fromCorner.CornerBuilding;
            toCorner.ConnectPavement = fromCorner.ConnectPavement;
            toCorner.AngleRH = fromCorner.AngleRH;
            toCorner.CurbCurveOffset = fromCorner.CurbCurveOffset;
            toCorner.OutsideCurveOffset = fromCorner.OutsideCurveOffset;
            toCorner.BuildingCurveOffset = fromCorner.BuildingCurveOffset; 
        
        }
        /// <summary>
        /// Sets both the working radius and its Input value from the node's Kerb fields, so the two
        /// agree right after the call.
        /// </summary>
        public void CopyFromDefault(NodeData DefaultNode)
        {
            this.CurbType = DefaultNode.KerbType;
            this.OutsideType = DefaultNode.OutsideType;
            this.CurbRadius = this.CurbRadiusInput = DefaultNode.KerbRadius;
            this.OutsideRadius = this.OutsideRadiusInput = DefaultNode.OutsideRadius;
        }
        /// <summary>
        /// Writes the Input radii back to the node, not CurbRadius or OutsideRadius.
        /// </summary>
        public void CopyToDefault(NodeData DefaultNode)
        {
            DefaultNode.KerbType = CurbType;
            DefaultNode.OutsideType = OutsideType;
            DefaultNode.KerbRadius = CurbRadiusInput;
            DefaultNode.OutsideRadius = OutsideRadiusInput;
        }
        public CornerData() { }
        /// <summary>
        /// The Input radii are not set here and keep their initial value of 4.
        /// </summary>
        public CornerData(CornerType aCurbType, CornerType aOutsideType, float aCurbRadius, float aOutsideRadius, long aRouteID1, long aRouteID2)
        {
            this.CurbType = aCurbType;
            this.OutsideType = aOutsideType;
            this.RouteID1 = aRouteID1;
            this.RouteID2 = aRouteID2;
            this.CurbRadius = aCurbRadius;
            this.OutsideRadius = aOutsideRadius;
        }
        /// <summary>
        /// Copies only type, route IDs and working radii. The Input radii stay at 4; use
        /// CopyMainProperties to carry them over.
        /// </summary>
        public CornerData(CornerData SourceCorner)
        {
            this.CurbType = SourceCorner.CurbType;
            this.OutsideType = SourceCorner.OutsideType;
            this.RouteID1 = SourceCorner.RouteID1;
            this.RouteID2 = SourceCorner.RouteID2;
            this.CurbRadius = SourceCorner.CurbRadius;
            this.OutsideRadius = SourceCorner.OutsideRadius;
        }
        /// <summary>
        /// Returns one triangle per segment of the edge that borders the road: the curb line when
        /// ConnectPavement is set, otherwise the outside line. For example, 5 points give 4
        /// triangles. A null array gives 0.
        /// </summary>
        public int NCornerRoadTriangles()
        {
            
            if (ConnectPavement)
            {
                if (CornerCurbPoints != null)
                    return CornerCurbPoints.Length - 1;
            }
            else if(CornerOutsidePoints != null)
                return CornerOutsidePoints.Length - 1;
            return 0;
        }
        /// <summary>
        /// Counts triangles in the band between the outside and curb lines. Types form two groups:
        /// CutOff and Radiused, and Normal and Chamfered. If both lines are in the first group and
        /// have equal counts, 5 points each give 8. If only the outside line is in that group and
        /// the curb has 3 points, outside count + 1 is returned, so 5 gives 6. The reverse case
        /// uses curb count + 1. If both are in the second group with 3 points each, the result is
        /// 4. Any other combination returns 0.
        /// </summary>
        public int NCornerCurbTriangles()
        {
            if (ConnectPavement && CornerOutsidePoints != null && CornerCurbPoints != null)
            {
                int NOutside = CornerOutsidePoints.Length;
                int NCurb = CornerCurbPoints.Length;
                if (NOutside == 0 || NCurb == 0)
                    return 0;
                if (this.OutsideType == CornerType.CutOff || this.OutsideType == CornerType.Radiused)
                {
                    if (this.CurbType == CornerType.Radiused|| this.CurbType == CornerType.CutOff)
                    {
                        if (NOutside == NCurb)
                        {
                            return (NOutside - 1) * 2;
                        }
                    }
                    else
                    {
                        if (NCurb == 3)
                        {
                            return NOutside + 1;
                        }
                    }
                }
                else
                {
                    if (this.CurbType == CornerType.Radiused || this.CurbType == CornerType.CutOff)
                    {
                        if (NOutside == 3)
                        {
                            return NCurb + 1;
                        }
                    }
                    else
                    {
                        if (NOutside == 3 && NCurb == 3)
                        {
                            return 4;
                        }
                    }
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Two triangles per segment, one quad each; 4 points give 6. Fewer than 3 points gives 0.
        /// </summary>
        public int NCornerOutsideSidingTriangles()
        {
            if (CornerOutsidePoints != null && CornerOutsidePoints.Length >= 3)
                return (CornerOutsidePoints.Length - 1) * 2;
            return 0;
        }
        public int NCornerOutsideTriangles()
        {
            if (CornerOutsidePoints != null)
                return CornerOutsidePoints.Length - 1;
            return 0;
        }

        /// <summary>
        /// Like the outside siding count, but applies only when ConnectPavement is set.
        /// </summary>
        public int NCornerCurbSidingTriangles()
        {
            if (ConnectPavement && CornerCurbPoints != null && CornerCurbPoints.Length >= 3)
                return (CornerCurbPoints.Length - 1) * 2;
            return 0;
        }

        /// <summary>
        /// Copies the four persisted settings plus the working radii. Route IDs and geometry are
        /// left untouched.
        /// </summary>
        public static void CopyMainProperties(CornerData fromCorner, CornerData toCorner)
        {
            toCorner.CurbType = fromCorner.CurbType;
            toCorner.OutsideType = fromCorner.OutsideType;
            toCorner.CurbRadius = fromCorner.CurbRadius;
            toCorner.CurbRadiusInput = fromCorner.CurbRadiusInput;
            toCorner.OutsideRadius = fromCorner.OutsideRadius;
            toCorner.OutsideRadiusInput = fromCorner.OutsideRadiusInput;
        }

        public void Save(XmlTextWriter writer, string Name)
        {
            writer.WriteStartElement(Name);
            writer.WriteAttributeString("CurbType", CornerTypeToString(CurbType));
            writer.WriteAttributeString("OutsideType", CornerTypeToString(OutsideType));
            writer.WriteAttributeString("CurbRadiusInput", CurbRadiusInput.ToString());
            writer.WriteAttributeString("OutsideRadiusInput", OutsideRadiusInput.ToString());
            writer.WriteEndElement();
        }
        /// <summary>
        /// The reader must be on the corner's element. A missing radius attribute makes float.Parse
        /// throw, while a missing type attribute becomes Normal. Both Save and Load format floats
        /// with the current culture.
        /// </summary>
        public void Load(XmlReader reader)
        {
            CurbType = CornerData.StringToCornerType(reader["CurbType"]);
            OutsideType = CornerData.StringToCornerType(reader["OutsideType"]);
            CurbRadiusInput = float.Parse(reader["CurbRadiusInput"]);
            OutsideRadiusInput = float.Parse(reader["OutsideRadiusInput"]);
        }
    }
}
