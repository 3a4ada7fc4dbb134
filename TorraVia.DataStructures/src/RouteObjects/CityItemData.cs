/*
 * Holds one placed city item: its identity, position and orientation, its look (a predefined shape
 * with size and colour, or a mesh found by MeshID), and block data describing its floor areas.
 * Mesh methods look up MeshID in one of two MainDataStructure collections:
 * CityObjectMeshesEmbedded when isMeshEmbedded is true, CityObjectMeshesFile otherwise.
 * CityItemMeshIntersect places that mesh in the world and tests a view ray against its faces and
 * lines. The copy helpers each copy a different subset of fields. Save and Load write and read the
 * item as one XML element, and Load falls back to defaults for several missing attributes.
 */
using System;
using System.Xml;
using SharpDX;
using TorraVia.Utils;
using System.Drawing;
using TorraVia.DataStructures.Appraisal;
using TorraVia.DataStructures.Blocks;
using Color = System.Drawing.Color;

namespace TorraVia.DataStructures.RouteObjects {
    public class CityItemData {

        /// <summary>
        /// Save and Load store these by enum name. AppearanceTypeToString instead gives display
        /// text, which differs for SubwayEntrance ("Subway Entrance").
        /// </summary>
        public enum AppearanceTypes { Cuboid = 0, Cylinder = 1, Shelter = 2, SubwayEntrance = 3 };

        #region City item fields.
        //basic properties
        public long ID;
        /// <summary>
        /// Together with the size and colour initialisers below, these defaults match what
        /// GetDefaultCityItemData builds for Shelter.
        /// </summary>
        public AppearanceTypes AppearanceType = AppearanceTypes.Shelter;
        public string Name;
        public long GroupID;
        public long PhaseID;
        public Vector3 Position;
        public Vector3 OriginalPosition;
        public float Orientation;
        public float OriginalOrientation;
        //appearance
        public float Length = 5;
        public float Width = 2;
        public float Height = 3;
        public Color Color1 = Color.FromArgb(0, 128, 128);
        public bool isCityItemDefault = true;
        /// <summary>
        /// While true, every mesh method treats the item as having no mesh, whatever MeshID holds.
        /// </summary>
        public bool isPredefinedShape = true;
        /// <summary>
        /// -1 is also the value Load uses when the mesh attributes are missing or unreadable.
        /// </summary>
        public long MeshID = -1;
        /// <summary>
        /// GetMeshDataName returns this text whenever no mesh can be resolved.
        /// </summary>
        public const String PREDEFINED_SHAPE_NAME = "Generic Shape";
        //state
        public bool isHighlighted;
        public int iColorIndex;
        public bool isExpanded;
        /// <summary>
        /// Chooses the collection that MeshID is looked up in: embedded meshes when true, file
        /// meshes when false.
        /// </summary>
        public bool isMeshEmbedded;
        //shape access methods
        public float X {
            get { return Position.X; }
            set { Position.X = value; }
        }
        public float Y {
            get { return Position.Y; }
            set { Position.Y = value; }
        }
        public float Z {
            get { return Position.Z; }
            set { Position.Z = value; }
        }

        //block data object		
        public double BuildingHeight;
        /// <summary>
        /// The constructor creates this object and Load replaces it, so a constructed or loaded
        /// item never starts with a null block.
        /// </summary>
        public TorraVia.DataStructures.Blocks.BlockData CityItemBlockData;
        #endregion       

        public CityItemData() {
            CityItemBlockData = new TorraVia.DataStructures.Blocks.BlockData();
            CityItemBlockData.Type = BlockData.BlockTypes.Mixed;
        }

        /// <summary>
        /// Any value not listed, such as (AppearanceTypes)7, falls back to "Cuboid".
        /// </summary>
        public static String AppearanceTypeToString(AppearanceTypes aType)
        {
            switch (aType)
            {
                case AppearanceTypes.Cuboid:
                    return "Cuboid";
                case AppearanceTypes.Cylinder:
                    return "Cylinder";
                case AppearanceTypes.Shelter:
                    return "Shelter";
                case AppearanceTypes.SubwayEntrance:
                    return "Subway Entrance";
            }
            return "Cuboid";

        }

        /// <summary>
        /// Compares s with the display text of each enum value. "Subway Entrance" therefore maps to
        /// SubwayEntrance, while "SubwayEntrance", null or any unknown text gives Cuboid.
        /// </summary>
        public static AppearanceTypes StringToAppearanceType(String s)
        {
            foreach (AppearanceTypes i in Enum.GetValues(typeof(AppearanceTypes)))
                if (AppearanceTypeToString(i) == s)
                    return i;
            return AppearanceTypes.Cuboid;
        }
        /// <summary>
        /// NorthAzimuth is in degrees and is converted to radians here. The unit X vector is
        /// rotated by that angle, its Z is set to 1, and the result is scaled by 100. This places
        /// the eye 100 units above the item and 100 units out horizontally. At azimuth 0 the result
        /// is Position + (100, 0, 100).
        /// </summary>
        public Vector3 GetDefaultViewPoint(float NorthAzimuth) {
            Vector3 result;
            Vector3 viewDirection;

            result = this.Position;
            viewDirection = Vectors.RotateVectorXY(new Vector3(1, 0, 0), (float)(NorthAzimuth * Math.PI / 180), false);
            viewDirection.Z = 1;
            result = Vector3.Add(result, Vector3.Multiply(viewDirection, 100));
            return result;
        }

        /// <summary>
        /// Answers through GetIndexFromID, which uses the collection's sorted ID lookup. The mesh's
        /// contents are not checked here.
        /// </summary>
        public bool GetIsMeshDataExists(MainDataStructure mainData) {            
        
            if (this.isPredefinedShape) return false;

            if (this.isMeshEmbedded) {
                if (mainData.CityObjectMeshesEmbedded.GetIndexFromID(this.MeshID) >= 0) return true;
            }
            else {
                if (mainData.CityObjectMeshesFile.GetIndexFromID(this.MeshID) >= 0) return true;
            }
            return false;
        }

        
        /// <summary>
        /// Unlike GetIsMeshDataExists, this fetches the mesh with GetMesh and also requires that it
        /// is not empty.
        /// </summary>
        public bool GetIsNonEmptyMeshDataExists(MainDataStructure mainData) {

            if (this.isPredefinedShape) return false;

            CityObjectMeshData cityObjectMesh = this.GetMesh(mainData);
            if (cityObjectMesh != null && (!cityObjectMesh.isEmpty())) return true;
            return false;
        }
        /// <summary>
        /// The same index lookup is repeated to read the mesh name. A predefined shape or an
        /// unresolved MeshID gives PREDEFINED_SHAPE_NAME.
        /// </summary>
        public string GetMeshDataName(MainDataStructure mainData) {
            
            if (this.GetIsMeshDataExists(mainData) && (!this.isPredefinedShape)) {
                if (isMeshEmbedded) return mainData.CityObjectMeshesEmbedded[mainData.CityObjectMeshesEmbedded.GetIndexFromID(this.MeshID)].Name;
                else return mainData.CityObjectMeshesFile[mainData.CityObjectMeshesFile.GetIndexFromID(this.MeshID)].Name;
            }
            else return PREDEFINED_SHAPE_NAME;
        }
        /// <summary>
        /// Returns null for a predefined shape, and also when the ID is not in the chosen
        /// collection, since the linear ID search finds nothing.
        /// </summary>
        public CityObjectMeshData GetMesh(MainDataStructure mainData) {
            
            if (!this.isPredefinedShape) {
                if (this.isMeshEmbedded) return mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(this.MeshID);
                return mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(this.MeshID);
            }
            return null;
        }
        #region City item copy functions       
       
        /// <summary>
        /// Copies identity, placement and Original* fields, then hands appearance, mesh reference
        /// and block data to CopyStats. The target's BlockArea and GFA are both set to the source
        /// GFA before CopyStats performs its block copy.
        /// </summary>
        public static void Copy(CityItemData fromCityItem, CityItemData toCityItem) {
            toCityItem.ID = fromCityItem.ID;
            toCityItem.Name = fromCityItem.Name;
            toCityItem.GroupID = fromCityItem.GroupID;
            toCityItem.PhaseID = fromCityItem.PhaseID;
            toCityItem.Position = fromCityItem.Position;
            toCityItem.OriginalPosition = fromCityItem.OriginalPosition;
            toCityItem.Orientation = fromCityItem.Orientation;
            toCityItem.OriginalOrientation = fromCityItem.OriginalOrientation;
            toCityItem.isMeshEmbedded = fromCityItem.isMeshEmbedded;
            toCityItem.MeshID = fromCityItem.MeshID;
            toCityItem.BuildingHeight = fromCityItem.BuildingHeight;
            toCityItem.CityItemBlockData.BlockArea = toCityItem.CityItemBlockData.GFA = fromCityItem.CityItemBlockData.GFA;
            CopyStats(fromCityItem, toCityItem);
        }
        /// <summary>
        /// Copies appearance and the mesh reference (including isPredefinedShape), then the whole
        /// block data and its costs/values. ID, name, group, phase and position stay as they are.
        /// </summary>
        public static void CopyStats(CityItemData fromCityItem, CityItemData toCityItem) {
            toCityItem.AppearanceType = fromCityItem.AppearanceType;
            toCityItem.Length = fromCityItem.Length;
            toCityItem.Width = fromCityItem.Width;
            toCityItem.Height = fromCityItem.Height;
            toCityItem.Color1 = fromCityItem.Color1;
            toCityItem.isCityItemDefault = fromCityItem.isCityItemDefault;
            toCityItem.isPredefinedShape = fromCityItem.isPredefinedShape;
            toCityItem.isMeshEmbedded = fromCityItem.isMeshEmbedded;
            toCityItem.MeshID = fromCityItem.MeshID;
            toCityItem.BuildingHeight = fromCityItem.BuildingHeight;
            TorraVia.DataStructures.Blocks.BlockData.Copy(fromCityItem.CityItemBlockData, toCityItem.CityItemBlockData);
            CostValueItemCollectionData.Copy(fromCityItem.CityItemBlockData.CostsValues, toCityItem.CityItemBlockData.CostsValues);
        }
        /// <summary>
        /// Same as CopyStats, except the target keeps its own isCityItemDefault, isPredefinedShape,
        /// isMeshEmbedded and MeshID. Sizes, colour and block data change while the mesh choice
        /// stays.
        /// </summary>
        public static void CopyDataStats(CityItemData fromCityItem, CityItemData toCityItem) {
            toCityItem.AppearanceType = fromCityItem.AppearanceType;
            toCityItem.Length = fromCityItem.Length;
            toCityItem.Width = fromCityItem.Width;
            toCityItem.Height = fromCityItem.Height;
            toCityItem.Color1 = fromCityItem.Color1;
            toCityItem.BuildingHeight = fromCityItem.BuildingHeight;
            TorraVia.DataStructures.Blocks.BlockData.Copy(fromCityItem.CityItemBlockData, toCityItem.CityItemBlockData);
            CostValueItemCollectionData.Copy(fromCityItem.CityItemBlockData.CostsValues, toCityItem.CityItemBlockData.CostsValues);
            
        }
        #endregion
        /// <summary>
        /// Each type gets its own size and colour. A value matching none of the four branches keeps
        /// the field initialisers, which equal the Shelter values.
        /// </summary>
        public static CityItemData GetDefaultCityItemData(AppearanceTypes aAppearanceType) {
            CityItemData newCityItemData = new CityItemData();
            newCityItemData.AppearanceType = aAppearanceType;
            if (aAppearanceType == AppearanceTypes.Cuboid) {
                newCityItemData.Length = 0.2f;
                newCityItemData.Width = 0.2f;
                newCityItemData.Height = 3f;
                newCityItemData.Color1 = Color.WhiteSmoke;
            }
            if (aAppearanceType == AppearanceTypes.Shelter) {
                newCityItemData.Length = 5f;
                newCityItemData.Width = 2f;
                newCityItemData.Height = 3f;
                newCityItemData.Color1 = Color.FromArgb(0, 128, 128);
            }
            if (aAppearanceType == AppearanceTypes.Cylinder) {
                newCityItemData.Length = 0.6f;
                newCityItemData.Width = 0.6f;
                newCityItemData.Height = 1.8f;
                newCityItemData.Color1 = Color.FromArgb(255, 0, 0);
            }
            if (aAppearanceType == AppearanceTypes.SubwayEntrance) {
                newCityItemData.Length = 5f;
                newCityItemData.Width = 2f;
                newCityItemData.Height = 1.2f;
                newCityItemData.Color1 = Color.FromArgb(0, 128, 128);
            }
            return newCityItemData;
        }
        /// <summary>
        /// First GFA and BlockArea are both raised to the larger of the two. Then each mixed-use
        /// floor's values are re-derived from one another, and only after every floor is updated
        /// does the block-level recompute run for each floor. Does nothing when CityItemBlockData
        /// is null.
        /// </summary>
        public void RecomputeAllVariables(DefaultsData Defaults) {
            double x, y, z, a, b, c, d;
            if (this.CityItemBlockData != null) {
                // After these two lines both values are equal. For example, GFA 800 and BlockArea
                // 1000 both become 1000.
                this.CityItemBlockData.GFA = Math.Max(this.CityItemBlockData.GFA, this.CityItemBlockData.BlockArea);
                this.CityItemBlockData.BlockArea = Math.Max(this.CityItemBlockData.GFA, this.CityItemBlockData.BlockArea);
                //mixed use
                x = 0;
                for (int i = 0; i < this.CityItemBlockData.MixedUseFloorData.Count; i++) {
                    // Local names: y = area share as a fraction, z = absolute area, a = floor area
                    // ratio, b = GFA, c = plot ratio, d = storeys.
                    y = this.CityItemBlockData.MixedUseFloorData[i].MixedBlockPercentage;
                    z = this.CityItemBlockData.MixedUseFloorData[i].MixedBlockAreaAbsolute;
                    a = this.CityItemBlockData.MixedUseFloorData[i].MixedBlockFloorAreaRatio;
                    b = this.CityItemBlockData.MixedUseFloorData[i].MixedBlockGFA;
                    c = this.CityItemBlockData.MixedUseFloorData[i].MixedBlockPlotRatio;
                    d = this.CityItemBlockData.MixedUseFloorData[i].MixedBlockNumberOfStoreys;
                    // A locked absolute area drives the share, so it needs a positive BlockArea.
                    // Example: 250 of 1000 gives y = 0.25. z is then rebuilt from y.
                    if (this.CityItemBlockData.MixedUseFloorData[i].isMixedBlockAreaLocked && CityItemBlockData.BlockArea > 0) {
                        y = z / CityItemBlockData.BlockArea;
                    }
                    x += y;
                    z = CityItemBlockData.BlockArea * y;
                    // With GFA locked, the ratio follows from the GFA; otherwise the GFA follows
                    // from the ratio. Example: BlockArea 1000, share 0.4, ratio 2, unlocked gives
                    // z = 400 and b = 800. A plot ratio of 0.5 then gives d = 4 storeys.
                    if (this.CityItemBlockData.MixedUseFloorData[i].isMixedBlockGFALocked && z > 0) {
                        a = b / z;
                    }
                    else {
                        b = a * z;
                    }
                    // When the plot ratio is zero or less, the storey count keeps its loaded
                    // value, which avoids a division by zero.
                    if (c > 0) {
                        d = a / c;
                    }
                    this.CityItemBlockData.MixedUseFloorData[i].GFA = (float)b;
                    this.CityItemBlockData.MixedUseFloorData[i].MixedBlockPercentage = y;
                    this.CityItemBlockData.MixedUseFloorData[i].MixedBlockAreaAbsolute = z;
                    this.CityItemBlockData.MixedUseFloorData[i].MixedBlockFloorAreaRatio = a;
                    this.CityItemBlockData.MixedUseFloorData[i].MixedBlockGFA = b;
                    this.CityItemBlockData.MixedUseFloorData[i].MixedBlockPlotRatio = c;
                    this.CityItemBlockData.MixedUseFloorData[i].MixedBlockNumberOfStoreys = d;
                }
                // This is a separate pass so that every floor's GFA and areas are final before any
                // occupancy-based recompute runs.
                for (int i = 0; i < this.CityItemBlockData.MixedUseFloorData.Count; i++) {
                    this.CityItemBlockData.RecomputeAllVariables(this.CityItemBlockData.MixedUseFloorData[i], this.CityItemBlockData.MixedUseFloorData[i].GetEstimatedOccupancy(Defaults), false);
                }
            }
        }
        /// <summary>
        /// Picks the item with a view ray. Returns false at once when GetMesh gives null, which
        /// includes every predefined shape. On success MinDistanceToCityItem holds the nearest hit:
        /// the ray parameter for faces, or the point distance for lines.
        /// </summary>
        public Boolean CityItemMeshIntersect(Vector3 ViewPosition, Vector3 ViewLineDirection, out float MinDistanceToCityItem, MainDataStructure mainData) {
            Vector3 w1, w2, w3, u1, u2, wc;
            float d;
            float t1, t2, t3;
            Vector3 v1, v2;
            // A line segment only counts when LineToLineSectionDistance returns less than this
            // value, i.e. less than 1.
            float MinDistanceToSegment = 1f;
            float xx1, xx2, xx3;
            float xo, yo;

            // float.MaxValue means "no hit yet". It is left unchanged when nothing is hit, and the
            // method then returns false.
            MinDistanceToCityItem = float.MaxValue;

            CityObjectMeshData cityObjectMesh = GetMesh(mainData);

            if (cityObjectMesh == null) return false;

            // Orientation is used directly as radians here, unlike the degrees taken by
            // GetDefaultViewPoint.
            xo = (float)Math.Cos(Orientation);
            yo = (float)Math.Sin(Orientation);

            for (int j = 0; j <= cityObjectMesh.LoadedDXFFaces.Count - 1; j++) {

                // Each vertex is moved relative to the mesh BasePoint, divided by Scale, rotated
                // about Z by Orientation, and then shifted to Position.
                w1 = Vector3.Subtract(cityObjectMesh.LoadedDXFFaces[j].v1, cityObjectMesh.BasePoint);
                // Scale divides: a Scale of 1000 shrinks the mesh coordinates 1000 times. A zero
                // or negative Scale leaves them unscaled.
                if (cityObjectMesh.Scale > 0) {
                    w1 = Vector3.Multiply(w1, 1f / cityObjectMesh.Scale);
                }

                xx1 = w1.X;
                xx2 = w1.Y;
                xx3 = w1.Z;

                // Standard rotation about the Z axis. With Orientation = π/2, the point (1, 0, z)
                // becomes (0, 1, z), and z is unchanged.
                w1 = new Vector3(xx1 * xo - xx2 * yo, xx1 * yo + xx2 * xo, xx3);

                w1 += Position;

                w2 = Vector3.Subtract(cityObjectMesh.LoadedDXFFaces[j].v2, cityObjectMesh.BasePoint);
                if (cityObjectMesh.Scale > 0) {
                    w2 = Vector3.Multiply(w2, 1f / cityObjectMesh.Scale);
                }

                xx1 = w2.X;
                xx2 = w2.Y;
                xx3 = w2.Z;

                w2 = new Vector3(xx1 * xo - xx2 * yo, xx1 * yo + xx2 * xo, xx3);

                w2 += Position;

                w3 = Vector3.Subtract(cityObjectMesh.LoadedDXFFaces[j].v3, cityObjectMesh.BasePoint);
                if (cityObjectMesh.Scale > 0) {
                    w3 = Vector3.Multiply(w3, 1f / cityObjectMesh.Scale);
                }

                xx1 = w3.X;
                xx2 = w3.Y;
                xx3 = w3.Z;

                w3 = new Vector3(xx1 * xo - xx2 * yo, xx1 * yo + xx2 * xo, xx3);
                w3 += Position;

                // Ray–triangle test using edges u1 and u2 from w1. d is the determinant, and t1
                // and t2 are barycentric weights scaled by d.
                u1 = Vector3.Subtract(w2, w1);
                u2 = Vector3.Subtract(w3, w1);
                wc = Vector3.Cross(ViewLineDirection, u2);
                d = Vector3.Dot(u1, wc);
                // When d is negative, both v1 and d change sign, so the same non-negative range
                // tests work for triangles facing either way.
                if (d > 0) {
                    v1 = Vector3.Subtract(ViewPosition, w1);
                }
                else {
                    v1 = Vector3.Subtract(w1, ViewPosition);
                    d = -d;

                }

                // A determinant this close to zero means the ray runs almost parallel to the
                // triangle, so the face is skipped.
                if (d > 0.0001f) {
                    t1 = Vector3.Dot(v1, wc);

                    // The hit lies inside the triangle only when both weights are at least 0 and
                    // their sum is at most d (1 after dividing).
                    if (t1 >= 0 && t1 <= d) {
                        v2 = Vector3.Cross(v1, u1);
                        t2 = Vector3.Dot(ViewLineDirection, v2);
                        if ((t2 >= 0) && (t1 + t2 <= d)) {
                            t3 = Vector3.Dot(u2, v2);
                            // t3 counts multiples of ViewLineDirection. It equals a true distance
                            // only when the direction has unit length.
                            t3 = (t3 / d);
                            t1 = (t1 / d);
                            t2 = (t2 / d);

                            // Only hits in front of the viewer (non-negative t3) can become the
                            // minimum.
                            if (t3 >= 0 && t3 < MinDistanceToCityItem) {
                                MinDistanceToCityItem = t3;
                            }
                        }
                    }
                }
            }

            // Lines are checked only when the mesh shows them. They use the same base point,
            // scale, rotation and translation as the faces.
            if (cityObjectMesh.isLinesVisible) {
                float LineIntersectionD = 0;
                Vector3 ResultPoint = Vector3.Zero;
                Vector3 SegmentPoint = Vector3.Zero;
                for (int j = 0; j <= cityObjectMesh.LoadedDXFLines.Count - 1; j++) {

                    w1 = Vector3.Subtract(cityObjectMesh.LoadedDXFLines[j].v1, cityObjectMesh.BasePoint);
                    if (cityObjectMesh.Scale > 0) {
                        w1 = Vector3.Multiply(w1, 1f / cityObjectMesh.Scale);
                    }
                    xx1 = w1.X;
                    xx2 = w1.Y;
                    xx3 = w1.Z;

                    w1 = new Vector3(xx1 * xo - xx2 * yo, xx1 * yo + xx2 * xo, xx3);

                    w1 += Position;

                    w2 = Vector3.Subtract(cityObjectMesh.LoadedDXFLines[j].v2, cityObjectMesh.BasePoint);
                    if (cityObjectMesh.Scale > 0) {
                        w2 = Vector3.Multiply(w2, 1f / cityObjectMesh.Scale);
                    }

                    xx1 = w2.X;
                    xx2 = w2.Y;
                    xx3 = w2.Z;

                    w2 = new Vector3(xx1 * xo - xx2 * yo, xx1 * yo + xx2 * xo, xx3);

                    w2 += Position;

                    // When the ray passes close enough to the segment, the distance from the
                    // viewer to the closest point on the ray competes with any face hit for the
                    // minimum.
                    if (Distances.LineToLineSectionDistance(ViewPosition, ViewLineDirection, out LineIntersectionD, out ResultPoint, w1, w2, out SegmentPoint) < MinDistanceToSegment) {
                        MinDistanceToCityItem = Math.Min(MinDistanceToCityItem, Vector3.Distance(ResultPoint, ViewPosition));
                    }
                }
            }
            if (MinDistanceToCityItem == float.MaxValue) return false;

            return true;


         }
        #region City item save and load functions

        /// <summary>
        /// Writes under the default element name "CityItemData".
        /// </summary>
        public void Save(XmlTextWriter writer) {
            Save(writer, "CityItemData");
        }
        /// <summary>
        /// Original position and orientation, isCityItemDefault and BuildingHeight are not written.
        /// Numbers use ToString in the current thread culture, so Load must parse them under the
        /// same culture.
        /// </summary>
        public void Save(XmlTextWriter writer, string NodeTitle) {

            writer.WriteStartElement(NodeTitle);
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("GroupID", GroupID.ToString());
            writer.WriteAttributeString("PhaseID", PhaseID.ToString());
            XML.SaveXML("Position", Position, writer);
            writer.WriteAttributeString("Orientation", Orientation.ToString());
            writer.WriteAttributeString("AppearanceType", Enum.GetName(typeof(AppearanceTypes), AppearanceType));
            writer.WriteAttributeString("Length", Length.ToString());
            writer.WriteAttributeString("Width", Width.ToString());
            writer.WriteAttributeString("Height", Height.ToString());
            // The colour is stored as its signed 32-bit ARGB integer, which Color.FromArgb in Load
            // turns back into the colour.
            writer.WriteAttributeString("Color1", ((Color)(this.Color1)).ToArgb().ToString());
            writer.WriteAttributeString("isPredefinedShape", this.isPredefinedShape.ToString());
            writer.WriteAttributeString("isMeshEmbedded", this.isMeshEmbedded.ToString());
            writer.WriteAttributeString("MeshID", this.MeshID.ToString());

            this.CityItemBlockData.Save(writer, "CityItemBlockData");
            writer.WriteEndElement();
        }

        /// <summary>
        /// ID, Orientation, Length, Width, Height and Color1 are required: long.Parse, float.Parse
        /// or int.Parse throws if any is missing. Name defaults to "". GroupID and PhaseID default
        /// to -1, and an unknown AppearanceType becomes Cuboid.
        /// </summary>
        public void Load(XmlReader reader) {

            this.Name = reader["Name"];
            if (this.Name == null) Name = "";
            this.ID = long.Parse(reader["ID"]);
            // The block data is rebuilt here so that nothing from an earlier state survives if the
            // element has no CityItemBlockData child.
            CityItemBlockData = new TorraVia.DataStructures.Blocks.BlockData();
            CityItemBlockData.Type = BlockData.BlockTypes.Mixed;

            try {
                this.GroupID = long.Parse(reader["GroupID"]);
            }
            catch {
                GroupID = -1;
            }
            try {
                this.PhaseID = long.Parse(reader["PhaseID"]);
            }
            catch {
                PhaseID = -1;
            }
            this.Position = XML.LoadXMLVector("Position", reader);
            this.Orientation = float.Parse(reader["Orientation"]);
            this.AppearanceType = AppearanceTypes.Cuboid;
            foreach (AppearanceTypes item in Enum.GetValues(typeof(AppearanceTypes))) {
                if (Enum.GetName(typeof(AppearanceTypes), item) == reader["AppearanceType"]) {
                    this.AppearanceType = item;
                    break;
                }
            }
            this.Length = float.Parse(reader["Length"]);
            this.Width = float.Parse(reader["Width"]);
            this.Height = float.Parse(reader["Height"]);
            this.Color1 = Color.FromArgb(int.Parse(reader["Color1"]));
      
           // Both mesh attributes are read in one try. If MeshID fails, isMeshEmbedded is reset to
           // true even when it was read successfully.
           try {
                this.isMeshEmbedded = bool.Parse(reader["isMeshEmbedded"]);
                this.MeshID = long.Parse(reader["MeshID"]);
            }
            catch {
                this.isMeshEmbedded = true;
                this.MeshID = -1;
            }

            try {
                this.isPredefinedShape = bool.Parse(reader["isPredefinedShape"]);
            } catch {
                this.isPredefinedShape = true;
            }
            

            // Only the descendants of this item's element are searched for the block data node.
            reader = reader.ReadSubtree();
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "CityItemBlockData") {
                    CityItemBlockData.Load(reader);
                }
            }

        }

        #endregion
    }
}
