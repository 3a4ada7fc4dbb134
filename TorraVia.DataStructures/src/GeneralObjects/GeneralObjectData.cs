/*
 * Keeps placed general objects in a collection, alongside a process-wide library of named types
 * that supply default meshes. An object with a non-default appearance points by MeshID into one of
 * the main data's two mesh collections: the embedded one or the file one. Otherwise, it takes the
 * DefaultMeshData of its Type from the library. GetMesh is where that choice is made, and colour
 * indexing, the existence checks and ray picking all go through it. Picking runs a cheap test
 * against a vertical segment for every object, then a per-face test only for objects that pass.
 * Objects persist as XML attributes plus plugin data blocks, which are paired with PluginVariables
 * by the index of the matching plugin name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using SharpDX;
using Color = System.Drawing.Color;

using TorraVia.DataStructures.RouteObjects;
using TorraVia.DataStructures.Settings;
using TorraVia.Utils;
using TorraVia.PluginManager;
using TorraVia.PluginManager.Interfaces.DataStructures;


namespace TorraVia.DataStructures.GeneralObjects
{
    /// <summary>
    /// Typed wrapper over CollectionBase. The long indexer narrows its argument to int before
    /// indexing.
    /// </summary>
    public class GeneralObjectCollectionData : System.Collections.CollectionBase
    {
        /// <summary>
        /// Hides the non-generic enumerator, so foreach over this collection yields typed items and
        /// LINQ-style loops need no cast.
        /// </summary>
        public new IEnumerator<GeneralObjectData> GetEnumerator() { foreach (GeneralObjectData x in List) yield return x; }
        public GeneralObjectData this[int i]
        {
            get { return ((GeneralObjectData)List[i]); }
            set { List[i] = value; }
        }
        public GeneralObjectData this[long i]
        {
            get { return ((GeneralObjectData)List[(int)i]); }
            set { List[(int)i] = value; }
        }
        public void ClearAll()
        {
            Clear();
        }
        /// <summary>
        /// Builds a deduplicated palette and stores each object's palette index in iColorIndex,
        /// plus each face's index when land-use shading is on. Black and Gray are always entries 0
        /// and 1. Example: one object with the default statShadingColor Gray, then one red object,
        /// gives indices 1 and 2 and a three-entry array.
        /// </summary>
        public Color[] SetKMLColorArray(MainDataStructure mainData)
        {
            System.Collections.ArrayList ColorArray = new System.Collections.ArrayList();
            ColorArray.Add(Color.Black);
            ColorArray.Add(Color.Gray);
            for (int i = 0; i <= Count - 1; i++)
            {
                // In the two land-use modes both the object colour Color1 and every face colour of
                // its mesh are indexed; in any other mode only the statistics colour is.
                if (mainData.Settings.BlockShading3DSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUseDefault || mainData.Settings.BlockShading3DSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUse)
                {
                    this[i].iColorIndex = AddColorToArrayList(ColorArray, this[i].Color1);
                    CityObjectMeshData aGeneralObjectMeshData = this[i].GetMesh(mainData);
                    if (aGeneralObjectMeshData != null)
                    {
                        CityObjectMeshData.FaceCollection.Face aFace;
                        for (int j = 0; j <= aGeneralObjectMeshData.LoadedDXFFaces.Count - 1; j++)
                        {
                            // The face is read into a local, updated and stored back, so the new
                            // index reaches the collection even when the indexer hands out a copy.
                            aFace = aGeneralObjectMeshData.LoadedDXFFaces[j];
                            aFace.iColorIndex = AddColorToArrayList(ColorArray, aGeneralObjectMeshData.LoadedDXFFaces[j].Color);
                            aGeneralObjectMeshData.LoadedDXFFaces[j] = aFace;
                        }
                    }
                }
                else
                {
                    this[i].iColorIndex = AddColorToArrayList(ColorArray, this[i].statShadingColor);
                }
            }
            // Entries keep insertion order, so the indices already written to objects and faces
            // stay valid in the returned array.
            Color[] aC = new Color[ColorArray.Count];
            for (int i = 0; i <= ColorArray.Count - 1; i++)
            {
                aC[i] = (Color)ColorArray[i];
            }
            return aC;
        }
        /// <summary>
        /// Linear search that returns the first equal entry or appends the colour. Equality on
        /// System.Drawing.Color also compares whether the colour is named, so Color.Gray and
        /// FromArgb(128,128,128) become separate entries.
        /// </summary>
        private int AddColorToArrayList(System.Collections.ArrayList ColorArray, Color aColor)
        {
            for (int i = 0; i <= ColorArray.Count - 1; i++)
            {
                if ((Color)ColorArray[i] == aColor)
                {
                    return i;
                }
            }
            ColorArray.Add(aColor);
            return ColorArray.Count - 1;
        }

        /// <summary>
        /// Does not assign an ID; the caller sets one first, for example from
        /// NewGeneralObjectDataID, and gets that same value back.
        /// </summary>
        public long Add(GeneralObjectData aGeneralObjectData)
        {
            List.Add(aGeneralObjectData);
            return aGeneralObjectData.ID;
        }
        /// <summary>
        /// Copy also transfers the ID, so the new entry shares the source's ID. Dimensions, Color1
        /// and the statistics fields start at their defaults.
        /// </summary>
        public void AddCopy(GeneralObjectData aGeneralObjectData)
        {
            GeneralObjectData aNewGeneralObjectData = new GeneralObjectData();
            GeneralObjectData.Copy(aGeneralObjectData, aNewGeneralObjectData);
            Add(aNewGeneralObjectData);
        }
        /// <summary>
        /// Removes only the first entry that is this same reference; nothing happens if it is
        /// absent.
        /// </summary>
        public void RemoveGeneralObjectData(GeneralObjectData aGeneralObjectData)
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                if (aGeneralObjectData == this[i])
                {
                    RemoveAt(i);
                    return;
                }
            }
        }
        /// <summary>
        /// Removes only the first entry with this ID; nothing happens if none matches.
        /// </summary>
        public void RemoveGeneralObjectData(long ID)
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                if (ID == this[i].ID)
                {
                    RemoveAt(i);
                    return;
                }
            }
        }
        /// <summary>
        /// Counts same-named entries before the index and appends a suffix from the second
        /// occurrence on. Example: names Tree, Car, Tree, Tree at index 3 give two earlier matches,
        /// so the result is "Tree (3)", while index 0 stays "Tree".
        /// </summary>
        public string GetUniqueGeneralObjectName(int iGeneralObjectIndex)
        {
            int iCount = 0;
            for (int i = 0; i < iGeneralObjectIndex; i++)
            {
                if (this[i].Name == this[iGeneralObjectIndex].Name)
                {
                    iCount++;
                }
            }
            string aName = this[iGeneralObjectIndex].Name;
            if (aName == null) aName = "";
            if (iCount > 0)
            {
                iCount = iCount + 1;
                aName = aName + " (" + iCount.ToString() + ")";
            }
            return aName;
        }
        public bool GeneralObjectDataIDExists(long ID)
        {
            foreach (GeneralObjectData aGen in this)
            {
                if (ID == aGen.ID)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Draws up to 101 random candidates in [0, 1e9) from a generator seeded with the tick
        /// count and stops at the first one not in use. If every try collides, the last candidate
        /// is returned anyway.
        /// </summary>
        public long NewGeneralObjectDataID()
        {
            Random r = new Random(Environment.TickCount);
            long RandomID = 0;
            for (int i = 0; i <= 100; i++)
            {
                RandomID = (long)(1e9 * r.NextDouble());
                if (!GeneralObjectDataIDExists(RandomID)) break;
            }
            return RandomID;
        }
        public GeneralObjectData GetGeneralObjectDataFromID(long ID)
        {
            foreach (GeneralObjectData aGen in this)
            {
                if (ID == aGen.ID)
                {
                    return aGen;
                }
            }
            return null;
        }
        public GeneralObjectData GetGeneralObjectDataFromName(string aName)
        {
            foreach (GeneralObjectData aGen in this)
            {
                if (aName == aGen.Name)
                {
                    return aGen;
                }
            }
            return null;
        }
        public int GetIndexFromID(long ID)
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                if (this[i].ID == ID)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Tries "BaseType 1" up to "BaseType 1000" and returns the first unused name. Example:
        /// with "Tree 1" and "Tree 2" taken it returns "Tree 3". If all thousand are taken,
        /// "BaseType 1000" is returned even though it exists.
        /// </summary>
        public string GetNextAvailableGeneralObjectName(string BaseType)
        {
            bool bFound = false;
            string name = "";
            for (int i = 1; i <= 1000; i++)
            {
                name = BaseType + " " + i.ToString();
                bFound = false;
                for (int j = 0; j <= Count - 1; j++)
                {
                    if (this[j].Name == name)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (bFound == false) return name;
            }
            return name;
        }

        /// <summary>
        /// Returns the index of the object whose mesh the view ray hits nearest, or -1 with the
        /// distance left at float.MaxValue. Objects without a mesh are skipped.
        /// </summary>
        public int ClosestGeneralObjectIndex(Vector3 ViewPosition, Vector3 ViewLineDirection, out float MinDistanceToGeneralObject, MainDataStructure mainData)
        {
            long lGeneralObjectIndex = -1;
            MinDistanceToGeneralObject = float.MaxValue;
            float distance;
            {
                float d1 = 0;
                Vector3 P1 = new Vector3();
                Vector3 P2 = new Vector3();
                for (int i = 0; i <= Count - 1; i++)
                {
                    CityObjectMeshData aGeneralObjectMeshData = this[i].GetMesh(mainData);
                    if (aGeneralObjectMeshData != null)
                    {
                        // The mesh centre is taken relative to its base point, divided by Scale
                        // when positive, rotated by Orientation and moved to Position, giving the
                        // centre in world units.
                        Vector3 aVertex = Vector3.Subtract(aGeneralObjectMeshData.MeshCentrePoint, aGeneralObjectMeshData.BasePoint);
                        float MeshRadius = aGeneralObjectMeshData.MeshRadius;
                        float MeshHeight = aGeneralObjectMeshData.MeshHeight;
                        if (aGeneralObjectMeshData.Scale > 0)
                        {
                            aVertex.X = aVertex.X / aGeneralObjectMeshData.Scale;
                            aVertex.Y = aVertex.Y / aGeneralObjectMeshData.Scale;
                            aVertex.Z = aVertex.Z / aGeneralObjectMeshData.Scale;
                            MeshRadius = MeshRadius / aGeneralObjectMeshData.Scale;
                            MeshHeight = MeshHeight / aGeneralObjectMeshData.Scale;
                        }
                        aVertex = Vectors.RotateVectorXY(aVertex, this[i].Orientation, true);
                        aVertex += this[i].Position;
                        // Distance from the ray to a vertical segment rising MeshHeight from that
                        // centre. This acts as a coarse cylinder test before the per-face check.
                        distance = Distances.LineToLineSectionDistance(ViewPosition, ViewLineDirection, out d1, out P1, aVertex, new Vector3(aVertex.X, aVertex.Y, aVertex.Z + MeshHeight), out P2);
                        if (distance < MeshRadius)
                        {
                            // Overwrites distance with the exact hit distance along the ray; it
                            // stays float.MaxValue when nothing is hit, which the next test
                            // filters out.
                            this[i].CityItemMeshIntersect(ViewPosition, ViewLineDirection, out distance, mainData);
                            if ((distance < MinDistanceToGeneralObject) && (distance < float.MaxValue))
                            {
                                MinDistanceToGeneralObject = distance;
                                lGeneralObjectIndex = i;
                            }
                        }
                    }
                }
            }
            return (int)lGeneralObjectIndex;
        }
        /// <summary>
        /// Writes one wrapper element holding each object's GeneralObjectData element in list
        /// order.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("GeneralObjectCollectionData");
            for (int i = 0; i < Count; i++)
            {
                this[i].Save(writer);
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Replaces the contents with the objects read from the current element's subtree;
        /// ReadSubtree keeps the loop from reading past that element.
        /// </summary>
        public void Load(XmlReader reader)
        {
            ClearAll();
            reader = reader.ReadSubtree();
            bool bAdvanced = false;
            while (bAdvanced || reader.Read())
            {
                bAdvanced = false;
                if (reader.NodeType == XmlNodeType.Element)
                    if (reader.Name == "GeneralObjectData")
                    {
                        GeneralObjectData aGeneralObject = new GeneralObjectData();
                        aGeneralObject.Load(reader);
                        Add(aGeneralObject);
                        // GeneralObjectData.Load ends with ReadOuterXml, which leaves the reader
                        // on the node after the element. The next Read is therefore skipped so
                        // that a directly following sibling is not missed.
                        bAdvanced = true;
                    }
            }
        }
    }
    /// <summary>
    /// One placed object: a position and orientation, a type, a mesh reference, statistics for
    /// shading, and one data structure per plugin that supplies one.
    /// </summary>
    public class GeneralObjectData
    {
        public Int64 ID;
        public string Name;
        public string Type;
        /// <summary>
        /// Default size values; neither Save, Load nor Copy handles them.
        /// </summary>
        public float Length = 5;
        public float Width = 2;
        public float Height = 3;
        public long GroupID;
        public long PhaseID;
        public Vector3 Position;
        /// <summary>
        /// Copied by Copy but not written by Save.
        /// </summary>
        public Vector3 OriginalPosition;
        public float Orientation;
        public float OriginalOrientation;
        public bool isHighlighted;
        /// <summary>
        /// Index into the palette returned by SetKMLColorArray.
        /// </summary>
        public int iColorIndex;
        public Color Color1 = Color.FromArgb(0, 128, 128);
        public bool isAppearanceDefault = true;
        public bool isMeshEmbedded;
        /// <summary>
        /// Defaults to -1, which Load also sets when the mesh attributes can't be parsed; the
        /// lookups then find no index.
        /// </summary>
        public long MeshID = -1;
        public const string DEFAULT_APPEARANCE_NAME = "Default";
        public Color statShadingColor = Color.Gray;
        public double statShadingValue;
        public string statShadingString;

        public StatsData Stats;
        public bool isExpanded;

        /// <summary>
        /// Filled in the constructor in the plugin manager's supported-type order, skipping plugins
        /// that return null; Copy and Load pair entries by index.
        /// </summary>
        public List<IBasicDataStructure> PluginVariables;
        /// <summary>
        /// Needs the plugin manager instance to be available, since each construction asks every
        /// supported plugin type for a fresh structure.
        /// </summary>
        public GeneralObjectData()
        {
            Stats = new StatsData();
            PluginVariables = new List<IBasicDataStructure>();
            for (int i = 0; i < PluginManagerInstance.Instance.Manager.GetSupportedTypes().Count; i++)
            {
                IBasicDataStructure temp = PluginManagerInstance.Instance.Manager.GetInstance(PluginManagerInstance.Instance.Manager.GetSupportedTypes()[i]).GetNewGeneralObjectDataStructure();
                if (temp != null)
                {
                    PluginVariables.Add(temp);
                }
            }
        }
        public float X
        {
            get { return Position.X; }
            set { Position.X = value; }
        }
        public float Y
        {
            get { return Position.Y; }
            set { Position.Y = value; }
        }
        public float Z
        {
            get { return Position.Z; }
            set { Position.Z = value; }
        }
        /// <summary>
        /// Turns the X unit vector by the north azimuth (degrees converted to radians), sets its Z
        /// to 1 and scales the result by 100. The camera therefore sits 100 units above Position
        /// and offset from it horizontally.
        /// </summary>
        public SharpDX.Vector3 GetDefaultViewPoint(float NorthAzimuth)
        {
            Vector3 LookAtPoint = Position;
            Vector3 relativeViewpoint = Vectors.RotateVectorXY(new Vector3(1, 0, 0), (float)(NorthAzimuth * Math.PI / 180.0), false);
            relativeViewpoint.Z = 1;
            return Vector3.Add(LookAtPoint, Vector3.Multiply(relativeViewpoint, 100));
        }
        /// <summary>
        /// A default appearance always reports false here, even though GetMesh then falls back to
        /// the type's default mesh.
        /// </summary>
        public bool GetIsMeshDataExists(MainDataStructure mainData)
        {
            if (isAppearanceDefault)
            {
                return false;
            }
            if (isMeshEmbedded)
            {
                return (mainData.CityObjectMeshesEmbedded.GetIndexFromID(MeshID) >= 0);
            }
            else
            {
                return (mainData.CityObjectMeshesFile.GetIndexFromID(MeshID) >= 0);
            }
        }
        public bool GetIsNonEmptyMeshDataExists(MainDataStructure mainData)
        {
            if (isAppearanceDefault)
            {
                return false;
            }
            CityObjectMeshData aGeneralObjectMeshData = GetMesh(mainData);
            if (aGeneralObjectMeshData != null)
            {
                if (!aGeneralObjectMeshData.isEmpty())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the referenced mesh's name, or "Default" when the appearance is default or the
        /// ID is not found in the chosen collection.
        /// </summary>
        public string GetMeshDataName(MainDataStructure mainData)
        {
            if (GetIsMeshDataExists(mainData) && !isAppearanceDefault)
            {
                if (isMeshEmbedded)
                {
                    return mainData.CityObjectMeshesEmbedded[mainData.CityObjectMeshesEmbedded.GetIndexFromID(MeshID)].Name;
                }
                else
                {
                    return mainData.CityObjectMeshesFile[mainData.CityObjectMeshesFile.GetIndexFromID(MeshID)].Name;
                }
            }
            else
            {
                return GeneralObjectData.DEFAULT_APPEARANCE_NAME;
            }
        }

        /// <summary>
        /// Resolution order: an explicit mesh from the embedded or file collection when the
        /// appearance is not default, otherwise the library type matching Type by name. Returns
        /// null when no type matches.
        /// </summary>
        public CityObjectMeshData GetMesh(MainDataStructure mainData)
        {
            if (!isAppearanceDefault)
            {
                if (isMeshEmbedded)
                {
                    return mainData.CityObjectMeshesEmbedded.GetCityObjectMeshDataFromID(MeshID);
                }
                else
                {
                    return mainData.CityObjectMeshesFile.GetCityObjectMeshDataFromID(MeshID);
                }
            }
            if (GeneralObjectTypeLibrary.Instance[this.Type] != null)
                return GeneralObjectTypeLibrary.Instance[this.Type].DefaultMeshData;
            return null;
        }

        /// <summary>
        /// Passes the object's Type to every plugin structure so each can check its own data
        /// against it.
        /// </summary>
        public void Validate()
        {
            foreach (IBasicDataStructure item in PluginVariables)
            {
                item.Validate(this.Type);
            }
        }

        /// <summary>
        /// Plugin data is copied pairwise only up to the shorter of the two lists. Dimensions,
        /// colours, statistics and the highlight and expanded flags are not copied.
        /// </summary>
        public static void Copy(GeneralObjectData fromGeneralObjectData, GeneralObjectData toGeneralObjectData)
        {
            // this will copy ALL data - including ID and Group ID
            toGeneralObjectData.ID = fromGeneralObjectData.ID;
            toGeneralObjectData.Name = fromGeneralObjectData.Name;
            toGeneralObjectData.Type = fromGeneralObjectData.Type;
            toGeneralObjectData.GroupID = fromGeneralObjectData.GroupID;
            toGeneralObjectData.PhaseID = fromGeneralObjectData.PhaseID;
            toGeneralObjectData.Position = fromGeneralObjectData.Position;
            toGeneralObjectData.OriginalPosition = fromGeneralObjectData.OriginalPosition;
            toGeneralObjectData.Orientation = fromGeneralObjectData.Orientation;
            toGeneralObjectData.OriginalOrientation = fromGeneralObjectData.OriginalOrientation;
            toGeneralObjectData.isMeshEmbedded = fromGeneralObjectData.isMeshEmbedded;
            toGeneralObjectData.MeshID = fromGeneralObjectData.MeshID;
            toGeneralObjectData.isAppearanceDefault = fromGeneralObjectData.isAppearanceDefault;

            for (int i = 0; i < System.Math.Min(fromGeneralObjectData.PluginVariables.Count, toGeneralObjectData.PluginVariables.Count); i++)
            {
                toGeneralObjectData.PluginVariables[i].CopyFrom(fromGeneralObjectData.PluginVariables[i]);
            }
        }
        /// <summary>
        /// Copies only the type and the mesh reference fields, leaving identity and placement
        /// unchanged.
        /// </summary>
        public static void CopyStats(GeneralObjectData fromGeneralObjectData, GeneralObjectData toGeneralObjectData)
        {
            toGeneralObjectData.Type = fromGeneralObjectData.Type;
            toGeneralObjectData.isMeshEmbedded = fromGeneralObjectData.isMeshEmbedded;
            toGeneralObjectData.MeshID = fromGeneralObjectData.MeshID;
            toGeneralObjectData.isAppearanceDefault = fromGeneralObjectData.isAppearanceDefault;
        }
        /// <summary>
        /// Ray test against every transformed mesh triangle using the Möller–Trumbore method, then
        /// against visible mesh lines. Returns true with the nearest distance, or false with
        /// float.MaxValue. With no mesh it returns false at once.
        /// </summary>
        public bool CityItemMeshIntersect(Vector3 ViewPosition, Vector3 ViewLineDirection, out float MinDistanceToCityItem, MainDataStructure mainData)
        {
            MinDistanceToCityItem = float.MaxValue;
            CityObjectMeshData aGeneralObjectMeshData = GetMesh(mainData);
            if (aGeneralObjectMeshData == null) return false;
            float cosO = (float)Math.Cos(Orientation);
            float sinO = (float)Math.Sin(Orientation);
            float d1 = 0;
            float det, u, v, t;
            Vector3 V1, V2, V3, E1, E2, P, T, Q;
            Vector3 LinePoint = new Vector3();
            Vector3 SectionPoint = new Vector3();
            for (int j = 0; j <= aGeneralObjectMeshData.LoadedDXFFaces.Count - 1; j++)
            {
                // Each vertex goes from mesh to world space: subtract the base point, divide by
                // Scale when positive, rotate counter-clockwise about Z by Orientation radians,
                // then add Position.
                V1 = Vector3.Subtract(aGeneralObjectMeshData.LoadedDXFFaces[j].v1, aGeneralObjectMeshData.BasePoint);
                if (aGeneralObjectMeshData.Scale > 0)
                {
                    V1 = Vector3.Multiply(V1, 1.0f / aGeneralObjectMeshData.Scale);
                }
                V1 = new Vector3(V1.X * cosO - V1.Y * sinO, V1.X * sinO + V1.Y * cosO, V1.Z);
                V1 = Vector3.Add(V1, Position);
                V2 = Vector3.Subtract(aGeneralObjectMeshData.LoadedDXFFaces[j].v2, aGeneralObjectMeshData.BasePoint);
                if (aGeneralObjectMeshData.Scale > 0)
                {
                    V2 = Vector3.Multiply(V2, 1.0f / aGeneralObjectMeshData.Scale);
                }
                V2 = new Vector3(V2.X * cosO - V2.Y * sinO, V2.X * sinO + V2.Y * cosO, V2.Z);
                V2 = Vector3.Add(V2, Position);
                V3 = Vector3.Subtract(aGeneralObjectMeshData.LoadedDXFFaces[j].v3, aGeneralObjectMeshData.BasePoint);
                if (aGeneralObjectMeshData.Scale > 0)
                {
                    V3 = Vector3.Multiply(V3, 1.0f / aGeneralObjectMeshData.Scale);
                }
                V3 = new Vector3(V3.X * cosO - V3.Y * sinO, V3.X * sinO + V3.Y * cosO, V3.Z);
                V3 = Vector3.Add(V3, Position);
                E1 = Vector3.Subtract(V2, V1);
                E2 = Vector3.Subtract(V3, V1);
                P = Vector3.Cross(ViewLineDirection, E2);
                det = Vector3.Dot(E1, P);
                // Flipping T and negating det together keeps det positive, so triangles of either
                // winding are hit.
                if (det > 0)
                {
                    T = Vector3.Subtract(ViewPosition, V1);
                }
                else
                {
                    T = Vector3.Subtract(V1, ViewPosition);
                    det = -det;
                }
                // A det near zero means the ray is almost parallel to the triangle plane, so the
                // face is skipped.
                if (det > 0.0001f)
                {
                    u = Vector3.Dot(T, P);
                    if ((u >= 0) && (u <= det))
                    {
                        Q = Vector3.Cross(T, E1);
                        v = Vector3.Dot(ViewLineDirection, Q);
                        // u and v are barycentric weights scaled by det; both non-negative and
                        // summing to at most det puts the hit inside the triangle.
                        if ((v >= 0) && (((u + v) <= det)))
                        {
                            // t is the hit parameter along ViewLineDirection; it equals a distance
                            // only if that direction has unit length. Hits behind the view
                            // position (t < 0) are ignored.
                            t = Vector3.Dot(E2, Q);
                            t /= det;
                            u /= det;
                            v /= det;
                            if ((t >= 0) && (t < MinDistanceToCityItem))
                            {
                                MinDistanceToCityItem = t;
                            }
                        }
                    }
                }
            }
            // A line counts as hit when the ray passes within one world unit of the segment.
            float MaxDistToLine = 1;
            if (aGeneralObjectMeshData.isLinesVisible)
            {
                for (int j = 0; j <= aGeneralObjectMeshData.LoadedDXFLines.Count - 1; j++)
                {
                    V1 = Vector3.Subtract(aGeneralObjectMeshData.LoadedDXFLines[j].v1, aGeneralObjectMeshData.BasePoint);
                    if (aGeneralObjectMeshData.Scale > 0)
                    {
                        V1 = Vector3.Multiply(V1, 1.0f / aGeneralObjectMeshData.Scale);
                    }
                    V1 = new Vector3(V1.X * cosO - V1.Y * sinO, V1.X * sinO + V1.Y * cosO, V1.Z);
                    V1 = Vector3.Add(V1, Position);
                    V2 = Vector3.Subtract(aGeneralObjectMeshData.LoadedDXFLines[j].v2, aGeneralObjectMeshData.BasePoint);
                    if (aGeneralObjectMeshData.Scale > 0)
                    {
                        V2 = Vector3.Multiply(V2, 1.0f / aGeneralObjectMeshData.Scale);
                    }
                    V2 = new Vector3(V2.X * cosO - V2.Y * sinO, V2.X * sinO + V2.Y * cosO, V2.Z);
                    V2 = Vector3.Add(V2, Position);
                    if (Distances.LineToLineSectionDistance(ViewPosition, ViewLineDirection, out d1, out LinePoint, V1, V2, out SectionPoint) < MaxDistToLine)
                    {
                        // For lines, the distance is measured from the view position to the
                        // closest point found on the ray.
                        MinDistanceToCityItem = System.Math.Min(MinDistanceToCityItem, Vector3.Distance(LinePoint, ViewPosition));
                    }
                }
            }
            if (MinDistanceToCityItem == float.MaxValue)
            {
                return false;
            }
            return true;
        }
        public void Save(XmlTextWriter writer)
        {
            Save(writer, "GeneralObjectData");
        }
        /// <summary>
        /// All attributes are written before the PluginVariables child element, as XmlWriter
        /// requires. Orientation and the IDs use the current culture, so save and load must run
        /// under the same culture.
        /// </summary>
        public void Save(XmlTextWriter writer, string NodeTitle)
        {
            writer.WriteStartElement(NodeTitle);
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Type", Type);
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("GroupID", GroupID.ToString());
            writer.WriteAttributeString("PhaseID", PhaseID.ToString());
            XML.SaveXML("Position", Position, writer);
            writer.WriteAttributeString("Orientation", Orientation.ToString());
            writer.WriteAttributeString("isAppearanceDefault", isAppearanceDefault.ToString());
            writer.WriteAttributeString("isMeshEmbedded", isMeshEmbedded.ToString());
            writer.WriteAttributeString("MeshID", MeshID.ToString());

            //write plugin variables
            writer.WriteStartElement("PluginVariables");
            for (int i = 0; i < PluginVariables.Count; i++)
            {
                PluginVariables[i].Save(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        /// <summary>
        /// Reads attributes from the current element, then consumes the whole element. Name and
        /// Type become "" when missing. ID and Orientation must parse or Load throws. GroupID and
        /// PhaseID fall back to -1, and isAppearanceDefault to true.
        /// </summary>
        public void Load(XmlReader reader)
        {
            Name = reader["Name"];
            if (Name == null) Name = "";
            Type = reader["Type"];
            if (Type == null) Type = "";


            this.ID = long.Parse(reader["ID"]);
            try
            {
                GroupID = long.Parse(reader["GroupID"]);
            }
            catch
            {
                GroupID = -1;
            }
            try
            {
                PhaseID = long.Parse(reader["PhaseID"]);
            }
            catch
            {
                PhaseID = -1;
            }

            Position = XML.LoadXMLVector("Position", reader);
            Orientation = float.Parse(reader["Orientation"]);
            // The two mesh attributes are parsed together, so if either fails both fall back: the
            // mesh counts as embedded and MeshID becomes -1.
            try
            {
                isMeshEmbedded = bool.Parse(reader["isMeshEmbedded"]);
                MeshID = Int64.Parse(reader["MeshID"]);
            }
            catch
            {
                isMeshEmbedded = true;
                MeshID = -1;
            }
            try
            {
                isAppearanceDefault = bool.Parse(reader["isAppearanceDefault"]);
            }
            catch
            {
                isAppearanceDefault = true;
            }

            // ReadOuterXml copies the element and moves the outer reader past it, which is why the
            // collection's Load does not call Read again afterwards.
            XmlTextReader xmlTempReader = new XmlTextReader(new StringReader(reader.ReadOuterXml()));
            while (xmlTempReader.Read())
            {
                if (xmlTempReader.NodeType == XmlNodeType.Element && xmlTempReader.Name == "TorraVia.PluginData")
                {
                    // A plugin data block goes to the PluginVariables entry at the index where its
                    // PluginType appears in the plugin name list; blocks with no match are
                    // skipped.
                    for (int i = 0; i < Math.Min(PluginVariables.Count, PluginManagerInstance.Instance.PluginNames.Count); i++)
                    {
                        if (PluginManagerInstance.Instance.PluginNames[i] == xmlTempReader["PluginType"])
                        {
                            PluginVariables[i].Load(xmlTempReader);
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Type library created on first access and shared by the whole process; GetMesh uses it to
    /// find default meshes.
    /// </summary>
    public class GeneralObjectTypeLibrary : System.Collections.CollectionBase
    {
        private static GeneralObjectTypeLibrary instance;
        public static GeneralObjectTypeLibrary Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GeneralObjectTypeLibrary();
                }
                return instance;
            }
        }

        public void Add(GeneralObjectType aGeneralObjectType)
        {
            List.Add(aGeneralObjectType);
        }

        public GeneralObjectType this[int i]
        {
            get { return ((GeneralObjectType)List[i]); }
            set { List[i] = value; }
        }
        public GeneralObjectType this[long i]
        {
            get { return ((GeneralObjectType)List[((int)i)]); }
            set { List[((int)i)] = value; }
        }
        /// <summary>
        /// The getter returns the first type with this name, or null. The setter replaces every
        /// type with that name and adds nothing when none matches.
        /// </summary>
        public GeneralObjectType this[string Name]
        {
            get
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].Name == Name)
                        return (this[i]);
                }
                return null;
            }
            set
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].Name == Name)
                        this[i] = value;
                }
            }
        }

        public void ClearAll()
        {
            Clear();
        }
    }
    /// <summary>
    /// A named type and the mesh drawn for objects of that type that use the default appearance.
    /// </summary>
    public class GeneralObjectType
    {
        public string Name;
        public CityObjectMeshData DefaultMeshData;
    }
}
