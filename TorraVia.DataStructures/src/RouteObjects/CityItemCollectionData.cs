/*
 * Holds the city items of a route as a list and supplies everything done with them as a group. It
 * builds a colour palette and writes each entry's index back into the items and their mesh faces.
 * It sums floor areas by use, adds, removes and looks up items by reference, ID or name, and makes
 * up names and IDs that are not yet taken. It finds which item a view line hits first, and writes
 * and reads the whole list as XML. The only state is the list itself, so the palette indices stay
 * valid only while neither the items nor the shading mode change after SetKMLColorArray runs.
 */
using System;
using System.Collections;
using TorraVia.DataStructures.Settings;
using TorraVia.Utils;
using System.Xml;
using SharpDX;
using System.Drawing;

namespace TorraVia.DataStructures.RouteObjects
{
    public class CityItemCollectionData : System.Collections.Generic.List<CityItemData>
    {
        #region "Misc. Functions"
        public void ClearAll()
        {
            this.Clear();
        }

        /// <summary>
        /// Palette positions 0 and 1 are always Black and Gray, and new colours follow in
        /// first-seen order. Example: items coloured Red, Gray, Red give the palette Black, Gray,
        /// Red and the item indices 2, 1, 2.
        /// </summary>
        public System.Drawing.Color[] SetKMLColorArray(MainDataStructure mainData)
        {
            //First loads up all the colours of the city items
            ArrayList aColors = new ArrayList();
            //Default colours:
            aColors.Add(System.Drawing.Color.Black);
            aColors.Add(System.Drawing.Color.Gray);

            for (int i = 0; i < this.Count; i++)
            {
                // Both land-use modes use each item's own colour plus the colours of its mesh
                // faces. Any other shading mode uses only the block's shading colour, and face
                // indices are then left unchanged.
                if (mainData.Settings.BlockShading3DSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUseDefault || mainData.Settings.BlockShading3DSettings.BlockShadingType == BlockShadingSettingsData.BlockShadingTypes.LandUse)
                {
                    //Add the main colour:
                    this[i].iColorIndex = AddColorToArrayList(aColors, this[i].Color1);

                    if (!this[i].isPredefinedShape)
                    {
                        if (this[i].GetIsMeshDataExists(mainData))
                        {
                            CityObjectMeshData aMeshData = this[i].GetMesh(mainData);

                            for (int jj = 0; jj <= aMeshData.LoadedDXFFaces.Count - 1; jj++)
                            {
                                // The face is read into a local, changed and stored back at index
                                // jj, so the new index reaches the face collection whatever the
                                // indexer returns.
                                TorraVia.DataStructures.RouteObjects.CityObjectMeshData.FaceCollection.Face aFace = aMeshData.LoadedDXFFaces[jj];
                                aFace.iColorIndex = AddColorToArrayList(aColors, aMeshData.LoadedDXFFaces[jj].Color);
                                aMeshData.LoadedDXFFaces[jj] = aFace;
                            }
                        }
                    }
                }
                else
                {
                    this[i].iColorIndex = AddColorToArrayList(aColors, this[i].CityItemBlockData.statShadingColor);
                }
            }

            System.Drawing.Color[] aRetColor;
            // The copy keeps the ArrayList order, so each position in the returned array matches
            // the iColorIndex values written above.
            aRetColor = new System.Drawing.Color[aColors.Count];
            for (int i = 0; i <= aColors.Count - 1; i++)
            {
                aRetColor[i] = (System.Drawing.Color)aColors[i];
            }
            return aRetColor;
        }

        /// <summary>
        /// Searches linearly and returns the index of the first equal colour, or appends the colour
        /// and returns its new index. System.Drawing.Color equality also compares whether a colour
        /// is named, so a named colour and the same ARGB value made with FromArgb get separate
        /// entries.
        /// </summary>
        private int AddColorToArrayList(System.Collections.ArrayList ColorArray, System.Drawing.Color aColor)
        {
            for (int i = 0; i <= ColorArray.Count - 1; i++)
            {
                if ((System.Drawing.Color)ColorArray[i] == aColor) return i;
            }
            ColorArray.Add(aColor);
            return ColorArray.Count - 1;
        }

        public double GetRetailGFA(out double NumberOfUnits)
        {
            // Sums GFA and unit counts over every retail floor of every item. With no items or no
            // retail floors, both results are 0.
            double aRetail = 0;
            NumberOfUnits = 0;
            for (int i = 0; i <= this.Count - 1; i++)
            {
                for (int j = 0; j <= this[i].CityItemBlockData.MixedUseFloorData.Count - 1; j++)
                {
                    if (this[i].CityItemBlockData.MixedUseFloorData[j].isRetail)
                    {
                        aRetail += this[i].CityItemBlockData.MixedUseFloorData[j].GFA;
                        NumberOfUnits += this[i].CityItemBlockData.MixedUseFloorData[j].NumberOfUnits;
                    }
                }
            }
            return aRetail;
        }

        //Retrieves the Office GFA from the city. This is returned as B1. Any other business is returned as a out variable, OtherArea
        public double GetOfficeGFA(out double OtherArea)
        {
            double aOffice = 0;
            OtherArea = 0;
            for (int i = 0; i <= this.Count - 1; i++)
            {
                for (int j = 0; j <= this[i].CityItemBlockData.MixedUseFloorData.Count - 1; j++)
                {
                    // Floors that are not business floors add to neither total. Business floors
                    // are split by isB1 alone.
                    if (this[i].CityItemBlockData.MixedUseFloorData[j].isBusiness)
                    {
                        if (this[i].CityItemBlockData.MixedUseFloorData[j].isB1)
                        {
                            aOffice += this[i].CityItemBlockData.MixedUseFloorData[j].GFA;
                        }
                        else
                        {
                            OtherArea += this[i].CityItemBlockData.MixedUseFloorData[j].GFA;
                        }
                    }
                }
            }
            return aOffice;
        }

        #endregion

        #region "Add Remove"
        /// <summary>
        /// Adds the given instance itself rather than a copy, so later changes by the caller show
        /// in the list. The returned ID is the one the item already carries.
        /// </summary>
        public long AddNew(CityItemData aCityItemData)
        {
            this.Add(aCityItemData);

            return aCityItemData.ID;
        }

        public void AddCopy(CityItemData aCityItemData)
        {
            // The list receives a new instance filled by CityItemData.Copy, so the caller's object
            // is not placed in the list.
            CityItemData aCityItemToAdd = new CityItemData();
            CityItemData.Copy(aCityItemData, aCityItemToAdd);
            this.Add(aCityItemToAdd);
        }

        public void RemoveCityItemData(CityItemData aCityItemData)
        {
            for (int i = 0; i <= this.Count - 1; i++)
            {
                // Compares by reference, so an equal but separate instance is not removed. Only
                // the first match is removed, and returning right after RemoveAt avoids stepping
                // over a shifted index.
                if (ReferenceEquals(aCityItemData, this[i]))
                {
                    this.RemoveAt(i);
                    return;
                }
            }
        }

        public void RemoveCityItemData(long ID)
        {
            for (int i = 0; i <= this.Count - 1; i++)
            {
                // Removes only the first item with this ID. If no item has it, the list is left as
                // it was.
                if (ID == this[i].ID)
                {
                    this.RemoveAt(i);
                    return;
                }
            }
        }

        public string GetUniqueCityItemName(int iCityItemIndex)
        {
            // Counts items before the given index that have the same name. Example: names A, B, A,
            // A give "A" at index 0, "A (2)" at index 2 and "A (3)" at index 3. The index must be
            // within the list.
            int NumberOfNames = 0;
            for (int i = 0; i < iCityItemIndex; i++)
            {
                if (this[i].Name == this[iCityItemIndex].Name) NumberOfNames++;
            }
            string aName = this[iCityItemIndex].Name;
            // A null name still matches other null names in the count above, so a second
            // null-named item becomes " (2)".
            if (aName == null) aName = "";
            if (NumberOfNames > 0)
            {
                NumberOfNames++;
                aName += " (" + NumberOfNames.ToString() + ")";
            }
            return aName;
        }
        #endregion

        #region "Retrieval by ID, Index, Names"


        //Function checks if the given ID exists and returns True/False
        public bool CityItemDataIDExists(long ID)
        {
            foreach (CityItemData aCityItemData in this)
            {
                if (ID == aCityItemData.ID) return true;
            }

            return false;
        }

        //This function gets the next ID number that does not exist already
        public long NewCityItemDataID()
        {
            Random r = new Random(Environment.TickCount + 10000);
            long retID = 0;

            //Limit it to 100 guesses
            for (int i = 0; i <= 100; i++)
            {
                // NextDouble lies in [0, 1), so IDs fall from 400000000 up to below 500000000. For
                // example, 0.25 gives 425000000. The loop ends at the first guess not already in
                // use and makes at most 101 guesses.
                retID = 400000000 + (long)(100000000 * r.NextDouble());
                if (!CityItemDataIDExists(retID)) break;
            }
            return retID;
        }

        //Retrieves the city item with the given ID
        public CityItemData GetCityItemDataFromID(long ID)
        {
            foreach (CityItemData aCityItemData in this)
            {
                // Returns the first item with this ID in list order, or null when none has it.
                if (ID == aCityItemData.ID) return aCityItemData;
            }
            return null;
        }

        public CityItemData GetCityItemDataFromName(string aName)
        {
            foreach (CityItemData aCityItemData in this)
            {
                // The string comparison is ordinal and case-sensitive, and the first matching item
                // wins.
                if (aName == aCityItemData.Name) return aCityItemData;
            }
            return null;
        }

        public int GetIndexFromID(long ID)
        {
            for (int i = 0; i <= this.Count - 1; i++)
            {
                // Returns -1 when the ID is absent, so callers must check before indexing.
                if (this[i].ID == ID) return i;
            }
            return -1;
        }

        //Gets the next available name, example: if "Building 1", "Building 3" exist already, then "Building 2" is returned
        public string GetNextAvailableCityItemName(string BaseType)
        {
            bool aNameExists = false;
            string aRetName = "";
            for (int i = 1; i <= 1000; i++)
            {
                // Candidates are tried as "BaseType 1", "BaseType 2" and onward, so the lowest
                // free number is always returned first.
                aRetName = BaseType + " " + i.ToString();
                aNameExists = false;
                for (int j = 0; j <= this.Count - 1; j++)
                {
                    if (this[j].Name == aRetName)
                    {
                        aNameExists = true;
                        break;
                    }
                }
                if (!aNameExists) return aRetName;
            }
            return aRetName;
        }

        #endregion
        /// <summary>
        /// Returns the index of the item hit nearest along the view line, or -1 with
        /// MinDistanceToCityItem left at Single.MaxValue. Items with no mesh are tested either as a
        /// flat-topped box or as a vertical segment with a radius. Items with a mesh first pass a
        /// bounding cylinder test and then get an exact mesh intersection test.
        /// </summary>
        public int ClosestCityItemIndex(Vector3 ViewPosition, Vector3 ViewLineDirection, out float MinDistanceToCityItem, MainDataStructure mainData)
        {
            int iRetVal = -1;
            MinDistanceToCityItem = Single.MaxValue;
            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (!this[i].GetIsNonEmptyMeshDataExists(mainData))
                {
                    if (this[i].AppearanceType == CityItemData.AppearanceTypes.Cuboid || this[i].AppearanceType == CityItemData.AppearanceTypes.Shelter || this[i].AppearanceType == CityItemData.AppearanceTypes.SubwayEntrance)
                    {
                        // aH holds half the Width on the local X axis and aW half the Length on
                        // the local Y axis, both turned by the item's Orientation.
                        Vector3 aH = Vectors.RotateVectorXY(new Vector3(this[i].Width * 0.5f, 0, 0), this[i].Orientation, true);
                        Vector3 aW = Vectors.RotateVectorXY(new Vector3(0, this[i].Length * 0.5f, 0), this[i].Orientation, true);

                        //Rectangle corners:
                        Vector3 P1 = Vector3.Add(this[i].Position, Vector3.Add(Vector3.Multiply(aW, -1), Vector3.Multiply(aH, -1)));
                        // The corners run around the rectangle. Example: Orientation 0, Width 4,
                        // Length 2 at the origin give P1 (-2,-1), P2 (2,-1), P3 (2,1) and P4
                        // (-2,1). So the triangles P1-P2-P3 and P1-P3-P4 together cover it.
                        Vector3 P2 = Vector3.Add(this[i].Position, Vector3.Add(Vector3.Multiply(aW, -1), Vector3.Multiply(aH, +1)));
                        Vector3 P3 = Vector3.Add(this[i].Position, Vector3.Add(Vector3.Multiply(aW, +1), Vector3.Multiply(aH, +1)));
                        Vector3 P4 = Vector3.Add(this[i].Position, Vector3.Add(Vector3.Multiply(aW, +1), Vector3.Multiply(aH, -1)));

                        float MinDist = 0;

                        // The base rectangle at Position.Z is tested as two triangles. Any hit
                        // nearer than the best so far replaces it.
                        if (Intersections.isLineTriangleIntersects(ViewPosition, ViewLineDirection, new Vector3(P1.X, P1.Y, this[i].Position.Z), new Vector3(P2.X, P2.Y, this[i].Position.Z), new Vector3(P3.X, P3.Y, this[i].Position.Z), out MinDist))
                        {
                            if (MinDist < MinDistanceToCityItem)
                            {
                                MinDistanceToCityItem = MinDist;
                                iRetVal = i;
                            }
                        }
                        if (Intersections.isLineTriangleIntersects(ViewPosition, ViewLineDirection, new Vector3(P1.X, P1.Y, this[i].Position.Z), new Vector3(P3.X, P3.Y, this[i].Position.Z), new Vector3(P4.X, P4.Y, this[i].Position.Z), out MinDist))
                        {
                            if (MinDist < MinDistanceToCityItem)
                            {
                                MinDistanceToCityItem = MinDist;
                                iRetVal = i;
                            }
                        }

                        // The top rectangle at Position.Z plus Height is tested the same way. The
                        // side faces are not tested.
                        if (Intersections.isLineTriangleIntersects(ViewPosition, ViewLineDirection, new Vector3(P1.X, P1.Y, this[i].Position.Z + this[i].Height), new Vector3(P2.X, P2.Y, this[i].Position.Z + this[i].Height), new Vector3(P3.X, P3.Y, this[i].Position.Z + this[i].Height), out MinDist))
                        {
                            if (MinDist < MinDistanceToCityItem)
                            {
                                MinDistanceToCityItem = MinDist;
                                iRetVal = i;
                            }
                        }
                        if (Intersections.isLineTriangleIntersects(ViewPosition, ViewLineDirection, new Vector3(P1.X, P1.Y, this[i].Position.Z + this[i].Height), new Vector3(P3.X, P3.Y, this[i].Position.Z + this[i].Height), new Vector3(P4.X, P4.Y, this[i].Position.Z + this[i].Height), out MinDist))
                        {
                            if (MinDist < MinDistanceToCityItem)
                            {
                                MinDistanceToCityItem = MinDist;
                                iRetVal = i;
                            }
                        }
                    }
                    else
                    {
                        float aLineStart = 0;
                        Vector3 aPoint1 = Vector3.Zero;
                        Vector3 aPoint2 = Vector3.Zero;
                        // The item is treated as a vertical segment from Position up by Height.
                        float MinDist = Distances.LineToLineSectionDistance(ViewPosition, ViewLineDirection, out aLineStart, out aPoint1, this[i].Position, new Vector3(this[i].Position.X, this[i].Position.Y, this[i].Position.Z + this[i].Height), out aPoint2);
                        
                        // The line counts as a hit if it passes closer than half the Width or half
                        // the Length, whichever is larger. Example: Width 4 and Length 2 accept
                        // any MinDist below 2. A hit also needs aLineStart to be positive.
                        if ((MinDist < this[i].Width * 0.5f || MinDist < this[i].Length * 0.5f) && aLineStart > 0)
                        {
                            // The distance compared is from ViewPosition to aPoint1, not the gap
                            // MinDist, so items are ranked along the view line.
                            float aDist = Vector3.Subtract(aPoint1, ViewPosition).Length();
                            if (aDist < MinDistanceToCityItem)
                            {
                                MinDistanceToCityItem = aDist;
                                iRetVal = i;
                            }

                        }

                    }
                }
                else
                {
                    //Check if mesh intersects:
                    CityObjectMeshData aMesh = this[i].GetMesh(mainData);
                    if (aMesh != null)
                    {
                        Vector3 aMeshCenter = Vector3.Subtract(aMesh.MeshCentrePoint, aMesh.BasePoint);
                        float aMeshRadius = aMesh.MeshRadius;
                        float aMeshHeight = aMesh.MeshHeight;
                        // The centre, radius and height are divided only when Scale is positive.
                        // Example: Scale 2 turns radius 10 into 5. A zero or negative Scale leaves
                        // the values unscaled.
                        if (aMesh.Scale > 0)
                        {
                            aMeshCenter.X /= aMesh.Scale; aMeshCenter.Y /= aMesh.Scale; aMeshCenter.Z /= aMesh.Scale;
                            aMeshRadius /= aMesh.Scale;
                            aMeshHeight /= aMesh.Scale;
                        }

                        //Rotate vector:
                        aMeshCenter = Vectors.RotateVectorXY(aMeshCenter, this[i].Orientation, true);
                        // The centre is put into world coordinates by the item's Orientation and
                        // Position, the same placement used for the box case.
                        aMeshCenter = Vector3.Add(aMeshCenter, this[i].Position);

                        float aLineStart = 0;
                        Vector3 aVector = Vector3.Zero;
                        Vector3 aPoint2 = Vector3.Zero;
                        float MinDist = Distances.LineToLineSectionDistance(ViewPosition, ViewLineDirection, out aLineStart, out aVector, aMeshCenter, new Vector3(aMeshCenter.X, aMeshCenter.Y, aMeshCenter.Z + aMeshHeight), out aPoint2);
                        // The cheap cylinder test skips CityItemMeshIntersect for meshes whose
                        // bounding cylinder the line misses.
                        if (MinDist < aMeshRadius)
                        {
                            //Intersects:
                            this[i].CityItemMeshIntersect(ViewPosition, ViewLineDirection, out MinDist, mainData);
                            if (MinDist < MinDistanceToCityItem && MinDist < Single.MaxValue)
                            {
                                MinDistanceToCityItem = MinDist;
                                iRetVal = i;
                            }
                        }
                    }
                }
            }
            return iRetVal;
        }
        #region "Storage"
        //Saves the City Item Collection
        public void Save(XmlTextWriter writer)
        {
            // Writes a single wrapper element that holds each item's own element, which is the
            // layout Load expects.
            writer.WriteStartElement("CityItemCollectionData");
            for (int i = 0; i <= this.Count - 1; i++)
            {
                this[i].Save(writer);
            }
            writer.WriteEndElement();
        }


        //Loads the city item collection. 
        public void Load(System.Xml.XmlReader reader)
        {
            // Clearing first makes Load replace the contents rather than add to them.
            this.ClearAll();
            // ReadSubtree limits the loop to the current element and its children, so reading
            // stops at its end tag. The reader must be placed on an element node when this is
            // called.
            reader = reader.ReadSubtree();

            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // Only CityItemData elements create items. Each one is passed to
                    // CityItemData.Load with the reader placed on it.
                    if (reader.Name == "CityItemData")
                    {
                        CityItemData aCityItemData = new CityItemData();
                        aCityItemData.Load(reader);
                        this.Add(aCityItemData);
                    }
                }
            }
        }

        #endregion
    }
}
