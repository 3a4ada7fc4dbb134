/*
 * Holds DXF base maps as lists of 3D line segments (routes), saves and loads them as XML, and
 * estimates terrain heights from them. DXFBaseMapCollectionData owns the maps and gives each one a
 * random numeric ID, and it replaces any duplicate ID it meets while loading. Each DXFBaseMapData
 * is itself a collection of DXFBaseMapRoute segments, plus its display settings, layer table and
 * the DXFImportBaseMap* parameters. GetBaseMapHeightAtPosition casts rays in the XY plane against
 * those segments to estimate a height, with fallbacks when too few rays hit. Loading runs
 * top-down: the collection creates each map, the map reads its attributes and layer arrays, and
 * then it builds its routes, passing the layer visibility so each route's visibility flag is set
 * as the route is created.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using SharpDX;
using System.Xml;


namespace TorraVia.DataStructures.GlobalObjects
{
	/// <summary>
	/// Ordered list of base maps. The indexer and Add cast to and from DXFBaseMapData, and every
	/// lookup by ID is a linear scan.
	/// </summary>
	public class DXFBaseMapCollectionData : System.Collections.CollectionBase
	{
		public DXFBaseMapData this[int i] { get { return (DXFBaseMapData)List[i]; } set { List[i] = value; } }
		public void Add(DXFBaseMapData aDXFBaseMapData) { List.Add(aDXFBaseMapData); }
		public bool DXFBaseMapDataIDExists(long ID) { foreach (DXFBaseMapData aDXFBaseMapData in this) { if (ID == aDXFBaseMapData.ID) { return true; } } return false; }
		/// <summary>
		/// Draws random IDs in the range 0 to 999,999,999 (NextDouble, which is below 1, times 1e9,
		/// truncated) and returns the first one no map uses. Up to 101 draws are made, and the last
		/// draw is returned if none of them is free.
		/// </summary>
		public long NewDXFBaseMapDataID() 
		{
			System.Random rnd;
			rnd = new Random(Environment.TickCount);
			long tmpID = 0;
			// NOTE: the loop counter should never get that high, as the chance of finding a new value should be pretty high after about the first 3 iterations
			for (int attempts = 0; attempts <= 100; attempts++) { tmpID = (long)(rnd.NextDouble() * 1000000000.0); if (DXFBaseMapDataIDExists(tmpID) == false) { break; } }
			return tmpID;
		}

		/// <summary>
		/// Returns null when no map has the ID.
		/// </summary>
		public DXFBaseMapData GetDXFBaseMapDataFromID(long ID) { foreach (DXFBaseMapData aDXFBaseMapData in this) { if (aDXFBaseMapData.ID == ID) { return aDXFBaseMapData; } } return null; }
		public void Save(XmlTextWriter writer)
		{
			writer.WriteStartElement("DXFBaseMapCollectionData");
			for (int i = 0; i < Count; i++) { this[i].Save(writer); }
			writer.WriteEndElement();
		}
		/// <summary>
		/// Replaces the contents: the existing maps are cleared, and then every DXFBaseMapData
		/// element below the reader's current element becomes a new map. Other element names,
		/// including the DXFBaseMapRoute elements inside each map, are not added here, because
		/// routes are built by DXFBaseMapData.Load.
		/// </summary>
		public void Load(XmlReader reader)
		{
			Clear();
			reader = reader.ReadSubtree();
			while (reader.Read()) { if (reader.NodeType == XmlNodeType.Element) { switch (reader.Name) { case "DXFBaseMapData": 
				DXFBaseMapData aDXFBaseMapData = new DXFBaseMapData();
				aDXFBaseMapData.Load(reader);
				// A map whose stored ID is already taken gets a fresh ID, so
				// GetDXFBaseMapDataFromID stays unambiguous. For example, two maps stored without
				// a parsable ID are both read as 0, and the second one is given a new ID here.
				if (DXFBaseMapDataIDExists(aDXFBaseMapData.ID)) {
					aDXFBaseMapData.ID = NewDXFBaseMapDataID();
				}
				Add(aDXFBaseMapData);
				break;
				} } }
		}
	}

    /// <summary>
    /// One base map: a list of DXFBaseMapRoute segments held in the CollectionBase list, plus its
    /// colour, layer table and import settings.
    /// </summary>
    public class DXFBaseMapData : System.Collections.CollectionBase
    {
        public string Name;
        public long ID;
        public System.Drawing.Color LineColor = System.Drawing.Color.Gray;
        public bool isUseForTerrainHeightMatching = true;
        public string FileLocation = "";
        /// <summary>
        /// LayerNames and isLayerVisible are parallel arrays indexed by DXFBaseMapRoute.LayerIndex,
        /// and Load keeps them the same length.
        /// </summary>
        public string[] LayerNames;
        public bool[] isLayerVisible;
        public Vector3 DXFImportBaseMapZeroPointDXF;
        public Vector3 DXFImportBaseMapZeroPointTorraVia;
        public double DXFImportBaseMapScaleFactor;
        public bool isDXFImportBaseMapFlattenModel;
        public double DXFImportBaseMapArcTolerance;
        public double DXFImportBaseMapArcMinSegmentLength;
        public double DXFImportBaseMapSnapRadius;
        public System.Drawing.Drawing2D.GraphicsPath gpDXFBaseMap = null;	// A GraphicPath version of the DXF map

		/// <summary>
		/// The finalizer disposes the GraphicsPath if one was assigned.
		/// </summary>
		~DXFBaseMapData() { if (gpDXFBaseMap != null) gpDXFBaseMap.Dispose(); }

        /// <summary>
        /// Returns an estimated Z for the X and Y of position. It uses the plane through three ray
        /// hits when all three rays hit, a distance-weighted blend when two rays hit, and otherwise
        /// the nearest segment. It returns 0 when the map has no routes.
        /// </summary>
        public float GetBaseMapHeightAtPosition(Vector3 position)
        {
            // A ray is shot out in three directions:
            // Evenly distributed around a circle around the vertical.
            // This gives the intersections with the vertical triangles on the map.
            float targetZ = 0;
            Vector3[] rayIntervals = new Vector3[3];
            for (int i = 0; i < 3; i++)
            {
                // Directions at 0.25π, 0.25π + 2π/3 and 0.25π + 4π/3 radians, that is 45°, 165°
                // and 285°: unit vectors 120° apart in the XY plane. For i = 0 this is (0.707,
                // 0.707, 0).
                rayIntervals[i] = new Vector3((float)Math.Cos((0.25 + 2.0 * i / 3.0) * System.Math.PI),
                                              (float)Math.Sin((0.25 + 2.0 * i / 3.0) * System.Math.PI), 0.0f);
            }

            bool[] found = new bool[3];
            Vector3[] intersections = new Vector3[3];

            int noOfIntersections = 0;
            for (int i = 0; i < 3; i++)
            {
                found[i] = false;
                // For each ray only the crossing with the smallest x returned by
                // RayIntervalIntersect is kept in intersections[i].
                float minX = 1.0E10F;
                for (int j = 0; j < Count; j++)
                {
                    float x = 0, y = 0;
                    // Half the snap radius is passed as the tolerance of the intersection test.
                    if (Utils.Intersections.RayIntervalIntersect(position, rayIntervals[i], this[j].fromPosition, this[j].toPosition, DXFImportBaseMapSnapRadius / 2, out x, out y))
                    {
                        if (x < minX)
                        {
                            minX = x;
                            // y is used as the fraction along the segment from fromPosition to
                            // toPosition. For example, y = 0.25 on a segment running from Z 10 to
                            // Z 30 gives Z 15.
                            float X = (this[j].fromPosition.X + (this[j].toPosition.X - this[j].fromPosition.X) * y);
                            float Y = (this[j].fromPosition.Y + (this[j].toPosition.Y - this[j].fromPosition.Y) * y);
                            float Z = (this[j].fromPosition.Z + (this[j].toPosition.Z - this[j].fromPosition.Z) * y);
                            intersections[i] = new Vector3(X, Y, Z);
                        }
                        // noOfIntersections counts rays that hit at least one segment, not the
                        // total number of hits, so it ranges from 0 to 3.
                        if (found[i] == false)
                        {
                            found[i] = true;
                            noOfIntersections++;
                        }
                    }
                }
            }

            // If there is one intersection for each axis
            // then we can create a triangle and get the Z relative to that.
            if (noOfIntersections == 3)
            {
                // The plane through the three hits is n·p = d, and solving it for Z at position's
                // X and Y gives the height. Planes with n.Z² at or below 1e-10 are close to
                // vertical; they are skipped and fall through to the nearest-segment search.
                Vector3 n = Utils.Vectors.GetNormalVectorRoof(intersections[0], intersections[1], intersections[2]);
                var d = ((n.X) * intersections[0].X) + (n.Y * intersections[0].Y) + (n.Z * intersections[0].Z);
                if ((n.Z * n.Z) > 1.0E-10)
                {
                    targetZ = (float)((d - (n.X * position.X) - (n.Y * position.Y)) / (n.Z));
                    return targetZ;
                }
            }
            // If there are two, then we know the height must be somewhere 
            // in between those two lines.
            else if (noOfIntersections == 2)
            {
                // With exactly two rays hit, A and B pick the two found entries: rays 0 and 1, 0
                // and 2, or 1 and 2.
                Vector3 A = found[0] ? intersections[0] : intersections[1];
                Vector3 B = found[2] ? intersections[2] : intersections[1];
                float aDist = Utils.Distances.Length2D(Vector3.Subtract(position, A));
                float bDist = Utils.Distances.Length2D(Vector3.Subtract(position, B));
                if ((aDist + bDist) > 0.0000001)
                {
                    // Inverse-distance weighting in XY: each end's Z is weighted by the other
                    // end's distance. With aDist 1, bDist 3, A.Z 10 and B.Z 20, the result is
                    // (20·1 + 10·3) / 4 = 12.5, which is nearer A's height. A total distance of
                    // zero skips to the fallback.
                    targetZ = (float)(((B.Z * aDist) + (A.Z * bDist)) / (aDist + bDist));
                    return targetZ;
                }
            }

            // Else we just get the closest point on a line:
			float minDistSquared = float.MaxValue;
			// Fallback when zero or one ray hit, or when neither branch above returned: the
			// segment closest to position in 2D supplies the Z, interpolated at the fraction along
			// the segment where the closest point lies.
			for (int j = 0; j < Count; j++)
			{
				float position_along_line_01 = 0.0f;
				float thisDist = Utils.Distances.PointToLineSegmentDistanceSquared2D(position, this[j].fromPosition, this[j].toPosition, out position_along_line_01);
				if (thisDist < minDistSquared)
				{
					minDistSquared = thisDist;
					targetZ = this[j].fromPosition.Z + (this[j].toPosition.Z - this[j].fromPosition.Z) * position_along_line_01;
				}
			}
            return targetZ;
        }
		
        /// <summary>
        /// Typed access to the route segments held in this map's list.
        /// </summary>
        public DXFBaseMapRoute this[int i] { get { return (DXFBaseMapRoute)List[i]; } set { List[i] = value; } }
        public void Add(DXFBaseMapRoute aRoute) { List.Add(aRoute); } 


		

        /// <summary>
        /// The layer arrays and zero points are written as child data before the other attributes.
        /// The order that the writer and TorraVia.Utils.XML require is not visible here.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("DXFBaseMapData");
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("LineColor", LineColor.ToArgb().ToString());
            writer.WriteAttributeString("isUseForTerrainHeightMatching", isUseForTerrainHeightMatching.ToString());
            if(FileLocation != null) writer.WriteAttributeString("FileLocation", FileLocation); else writer.WriteAttributeString("FileLocation", "");
            // Layer data:
            TorraVia.Utils.XML.SaveXML("LayerNames", LayerNames, writer);
            TorraVia.Utils.XML.SaveXML("isLayerVisible", isLayerVisible, writer);
            // --
            TorraVia.Utils.XML.SaveXML("DXFImportBaseMapZeroPointDXF", DXFImportBaseMapZeroPointDXF, writer);
            TorraVia.Utils.XML.SaveXML("DXFImportBaseMapZeroPointTorraVia", DXFImportBaseMapZeroPointTorraVia, writer);
            writer.WriteAttributeString("DXFImportBaseMapScaleFactor", DXFImportBaseMapScaleFactor.ToString());
            writer.WriteAttributeString("isDXFImportBaseMapFlattenModel", isDXFImportBaseMapFlattenModel.ToString());
            writer.WriteAttributeString("DXFImportBaseMapArcTolerance", DXFImportBaseMapArcTolerance.ToString());
            writer.WriteAttributeString("DXFImportBaseMapArcMinSegmentLength", DXFImportBaseMapArcMinSegmentLength.ToString());
            writer.WriteAttributeString("DXFImportBaseMapSnapRadius", DXFImportBaseMapSnapRadius.ToString());
            // Routes are written after all the map settings, as child elements of DXFBaseMapData.
            for (int i = 0; i < Count; i++) { this[i].Save(writer); }
            writer.WriteEndElement();
        }
        public void Load(XmlReader reader)
        {
            // Each attribute falls back to a default when it is missing or unparsable, so a file
            // lacking any of these attributes still loads. ID falls back to 0, which the
            // collection may then replace.
            try { ID = long.Parse(reader["ID"]); } catch { ID = 0; }
            // isVisible is read only as the visibility of the single default layer that is created
            // below when the layer arrays are unusable.
            bool defaultVisibility = true;
            try { defaultVisibility = bool.Parse(reader["isVisible"]); }
            catch { defaultVisibility = true; }
            Name = reader["Name"]; if (Name == null) { Name = "DXF Base Map"; }
            try { LineColor = System.Drawing.Color.FromArgb(int.Parse(reader["LineColor"])); } catch { LineColor = System.Drawing.Color.Gray; }
            try { isUseForTerrainHeightMatching = bool.Parse(reader["isUseForTerrainHeightMatching"]); } catch { isUseForTerrainHeightMatching = true; }

            FileLocation = reader["FileLocation"]; if (FileLocation == null) { FileLocation = ""; }


            // Layer data:
            LayerNames = TorraVia.Utils.XML.LoadXMLStringArray("LayerNames", reader);
            isLayerVisible = TorraVia.Utils.XML.LoadXMLBoolArray("isLayerVisible", reader);
            // Missing arrays, or names and flags of different lengths, reset the layer table to
            // one "All layers" entry, so routes with LayerIndex 0 get that entry's flag.
            if (LayerNames == null || isLayerVisible == null || LayerNames.Length != isLayerVisible.Length)
            {
                LayerNames = new string[1];
                isLayerVisible = new bool[1];
                LayerNames[0] = "All layers";
                isLayerVisible[0] = defaultVisibility;
            }
            // ------

            try
            {
                DXFImportBaseMapZeroPointDXF = TorraVia.Utils.XML.LoadXMLVector("DXFImportBaseMapZeroPointDXF", reader);
                DXFImportBaseMapZeroPointTorraVia = TorraVia.Utils.XML.LoadXMLVector("DXFImportBaseMapZeroPointTorraVia", reader);
                DXFImportBaseMapScaleFactor = double.Parse(reader["DXFImportBaseMapScaleFactor"]);
                isDXFImportBaseMapFlattenModel = bool.Parse(reader["isDXFImportBaseMapFlattenModel"]);
                DXFImportBaseMapArcTolerance = double.Parse(reader["DXFImportBaseMapArcTolerance"]);
                DXFImportBaseMapArcMinSegmentLength = double.Parse(reader["DXFImportBaseMapArcMinSegmentLength"]);
                DXFImportBaseMapSnapRadius = double.Parse(reader["DXFImportBaseMapSnapRadius"]);
            }
            catch
            {
                DXFImportBaseMapZeroPointDXF = Vector3.Zero;
                DXFImportBaseMapZeroPointTorraVia = Vector3.Zero;
                DXFImportBaseMapScaleFactor = 1.0;
                isDXFImportBaseMapFlattenModel = false;
                DXFImportBaseMapArcTolerance = 0.5;
                DXFImportBaseMapArcMinSegmentLength = 3.0;
                DXFImportBaseMapSnapRadius = 0.2;
            }
            Clear(); // First clear the items, before adding, to avoid duplicates:
            // Routes are read only after isLayerVisible is settled, because each route takes its
            // statIsVisible from that array.
            reader = reader.ReadSubtree(); while (reader.Read()) { if (reader.NodeType == XmlNodeType.Element) { switch (reader.Name) { case "DXFBaseMapRoute": Add(DXFBaseMapRoute.Load(reader, isLayerVisible)); break; } } }
        }
    }

    /// <summary>
    /// One straight segment of a base map, from fromPosition to toPosition, tagged with the index
    /// of its layer in the owning map's layer arrays.
    /// </summary>
    public class DXFBaseMapRoute
	{ 
		public Vector3 fromPosition;
		public Vector3 toPosition;
        public int LayerIndex;
        public bool statIsVisible = true; // Not saved: indicates whether this line is visible.

		public void Save(XmlTextWriter writer)
		{
			writer.WriteStartElement("DXFBaseMapRoute");
			TorraVia.Utils.XML.SaveXML("fromPosition", fromPosition, writer);
			TorraVia.Utils.XML.SaveXML("toPosition", toPosition, writer);
            writer.WriteAttributeString("LayerIndex", LayerIndex.ToString());
			writer.WriteEndElement();
		}
        /// <summary>
        /// Builds a segment from the current DXFBaseMapRoute element. A missing LayerIndex means
        /// layer 0, and an index outside isLayerVisible, or a null array, leaves the segment
        /// visible.
        /// </summary>
        public static DXFBaseMapRoute Load(XmlReader reader, bool[] isLayerVisible)
		{
            DXFBaseMapRoute r = new DXFBaseMapRoute();
			r.fromPosition = TorraVia.Utils.XML.LoadXMLVector("fromPosition", reader);
			r.toPosition = TorraVia.Utils.XML.LoadXMLVector("toPosition", reader);
            if (reader["LayerIndex"] == null) { r.LayerIndex = 0; }
            else { r.LayerIndex = int.Parse(reader["LayerIndex"]); }
            if (isLayerVisible != null && r.LayerIndex >= 0 && r.LayerIndex < isLayerVisible.Length)
            { r.statIsVisible = isLayerVisible[r.LayerIndex]; }
            else { r.statIsVisible = true; }
			return r;
		}
	}
}
