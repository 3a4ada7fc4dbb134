/*
 * Holds an ordered, typed list of graphics objects and offers lookups by ID, index and name,
 * unique name and ID generation, a shared color palette, ray picking and XML persistence. Picking
 * projects a view ray onto each object's bounding polygon, treated as a vertical prism from
 * Position.Z up to Position.Z + Thickness. Save and Load delegate each item's XML to
 * GraphicsObjectData itself, and Load appends to whatever the list already holds.
 */
using System;
using System.Collections;
using System.Xml;
using System.Drawing;
using SharpDX;
using TorraVia.Utils;
using Color = System.Drawing.Color;
namespace TorraVia.DataStructures.GraphicsObjects
{
	public class GraphicsObjectCollectionData : System.Collections.CollectionBase
	{
		public GraphicsObjectData this[int i]
		{
			get{return (GraphicsObjectData)List[i];}
			set{List[i] = value;}
		}
		/// <summary>
		/// Neither assigns nor checks the ID; NewGraphicsObjectID can supply one not yet present in
		/// the list.
		/// </summary>
		public Int64 Add(GraphicsObjectData aGraphicsObjectData)
		{
			List.Add(aGraphicsObjectData);
			return aGraphicsObjectData.ID;
		}

        /// <summary>
        /// Builds a fresh object of the same ObjectType and lets GraphicsObjectData.Copy fill it
        /// from the source before adding it.
        /// </summary>
        public void AddCopy(GraphicsObjectData aGraphicsObjectData)
        {
            GraphicsObjectData tGraphicsObjectData = new GraphicsObjectData(aGraphicsObjectData.ObjectType);
            GraphicsObjectData.Copy(aGraphicsObjectData, tGraphicsObjectData);
            this.Add(tGraphicsObjectData);
        }
		/// <summary>
		/// The palette always starts with Black, White and DarkGray at indices 0 to 2, and
		/// iColorIndex2 is reset to 0 (Black) for every object. Example: Color1 values Red, Red,
		/// Black give the palette Black, White, DarkGray, Red and iColorIndex1 values 3, 3, 0.
		/// </summary>
		public ArrayList SetColorArray()
		{
			ArrayList tColors = new ArrayList();
			tColors.Add( Color.Black );
			tColors.Add( Color.White );
			tColors.Add( Color.DarkGray );
			
			for(int i=0; i<=Count-1; i++)
			{
				{
					this[i].iColorIndex1 = this.AddColorToArrayList(tColors, this[i].Color1);
					this[i].iColorIndex2 = 0 ; 									
				}
			}
			return tColors;
		}
		/// <summary>
		/// Linear search, so equal colors share one index; a new color is appended and its new last
		/// index is returned.
		/// </summary>
		private int AddColorToArrayList(ArrayList ColorArray, Color aColor)
		{
			for(int i=0; i<=ColorArray.Count -1; i++)
			{
				if((Color)ColorArray[i] == aColor)
					return i;
			}
			ColorArray.Add(aColor);
			return ColorArray.Count -1;
		}


        /// <summary>
        /// Removes only the first object with this ID; nothing happens if none matches.
        /// </summary>
        public void RemoveGraphicsObject(Int64 ID)
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                if (this[i].ID == ID)
                {
                    this.RemoveAt(i);
                    return;
                }
            }
        }
		/// <summary>
		/// Tries "Base 1" up to "Base 1000" with a case-sensitive exact match and returns the first
		/// one unused. Example: with "Tree 2" taken only, "Tree 1" is returned. If all 1000 are
		/// taken, "Base 1000" is returned even though it is in use.
		/// </summary>
		public string GetNextAvailableGraphicsName(string BaseType)
		{
			bool tbFound = false;
			string tsNextName = "";
			for(int i=1; i<=1000; i++)
			{
				tsNextName = BaseType + " " + i.ToString();
				tbFound = false;
				for(int j=0; j<=Count-1; j++)
				{
					if(this[j].Name == tsNextName)
					{
						tbFound = true;
						break;
					}
				}
				
				if(!tbFound)
					return tsNextName;
			}
			return tsNextName;
		}
        public bool GraphicsObjectIDExists(Int64 ID)
        {
            foreach (GraphicsObjectData tGraphicsObjectData in this)
                if (ID == tGraphicsObjectData.ID) return true;

            return false;
        }
        /// <summary>
        /// Draws up to 101 values in the range 0 to 999999999; if every draw collides, the last
        /// draw is returned although it already exists.
        /// </summary>
        public Int64 NewGraphicsObjectID()
        {
            Random tRandom = new Random(System.Environment.TickCount);
            Int64 tiNewID=0;
            for (int i = 0; i <= 100; i++)
            {
                tiNewID = (Int64)(tRandom.NextDouble() * 1000000000);
                if (!this.GraphicsObjectIDExists(tiNewID)) break;
            }
            return tiNewID;
        }
        public GraphicsObjectData GetGraphicsObjectFromID(Int64 ID)
        {
            foreach (GraphicsObjectData tGraphicsObjectData in this)
                if (ID == tGraphicsObjectData.ID) return tGraphicsObjectData;

            return null ;
        }
        /// <summary>
        /// Returns -1 when no object has the ID.
        /// </summary>
        public int GetIndexFromID(Int64 ID)
        {
            for (int i = 0; i <= Count - 1; i++)
                if (this[i].ID  == ID) return i;

            return -1;
        }
		
		public GraphicsObjectData GetGraphicsObjectDataFromName(string aName)
		{
			foreach(GraphicsObjectData tGraphicsObjectData in this)
				if(aName == tGraphicsObjectData.Name)
					return tGraphicsObjectData;
			
			return null;
		}
        /// <summary>
        /// Returns the index of the nearest object hit by the view ray, skipping the object with
        /// GraphicsObjectIDExclude, or -1 if nothing is hit, in which case the out distance stays
        /// float.MaxValue. Only Landmark, Arrow and Place objects with a bounding polygon are
        /// tested, and a ray with zero Z direction hits nothing.
        /// </summary>
        public int ClosestGraphicsObjectIndex(Vector3 ViewPosition, Vector3 ViewLineDirection, out float MinDistanceToGraphicsObject, MainDataStructure mainData, Int64 GraphicsObjectIDExclude)
        {
            int iIndex = -1;
            MinDistanceToGraphicsObject = float.MaxValue;
            float tfD, tfDistance, tfDParam = 0, tfXZ = 0, tfYZ = 0, tfZ;
            Vector3 tv3NormPnt = new Vector3(), tv3BndNrm = new Vector3();

            for (int i = 0; i <= Count - 1; i++)
            {
                if (this[i].ID != GraphicsObjectIDExclude)
                {
                    tfD = (float)this[i].Size * 0.5f;

                    tfDistance = Distances.LineToLineSectionDistance(ViewPosition, ViewLineDirection, out tfDParam, 
                                                                     out tv3NormPnt, this[i].Position, 
                                                                     new Vector3(this[i].Position.X,this[i].Position.Y,this[i].Position.Z + (float)this[i].Thickness), 
                                                                     out tv3BndNrm);
                    // Arrows skip the axis-distance pre-check and always go on to the
                    // polygon tests; other types must pass within half their Size of the vertical
                    // axis.
                    if(tfDistance < tfD 
						||	this[i].ObjectType == GraphicsObjectData.GraphicsObjectTypes.Arrow)
                    {
						if(this[i].ObjectType == GraphicsObjectData.GraphicsObjectTypes.Landmark
							|| this[i].ObjectType == GraphicsObjectData.GraphicsObjectTypes.Arrow
							|| this[i].ObjectType == GraphicsObjectData.GraphicsObjectTypes.Place)
						{
							// The top and bottom faces are each hit at ray parameter t = (faceZ -
							// ViewPosition.Z) / ViewLineDirection.Z; t >= 0 keeps only faces in
							// front of the viewer. Example: viewer at Z 10, direction Z -2, top at
							// Z 4 gives t = 3.
							Vector3 tv3IntersectPnt = ViewLineDirection;
							if(ViewLineDirection.Z != 0)
							{
								Vector3[] tv3PolyList = this[i].GetBoundingPolygon();
								if(tv3PolyList != null)
								{
									tfZ = this[i].Position.Z + (float)this[i].Thickness;
									tv3IntersectPnt = ViewLineDirection;
									tv3IntersectPnt = Vector3.Multiply(tv3IntersectPnt, (tfZ - ViewPosition.Z)/ViewLineDirection.Z);
									tv3IntersectPnt = tv3IntersectPnt + ViewPosition;
									
									tfD = Vector3.Distance(ViewPosition, tv3IntersectPnt);
									if((tfZ - ViewPosition.Z)/ViewLineDirection.Z >= 0
										&& Intersections.PointLiesInsidePolygon2D(tv3IntersectPnt, tv3PolyList, true) 
										&& tfD < MinDistanceToGraphicsObject)
									{
										MinDistanceToGraphicsObject = tfD;
										iIndex = i;
									}	

									tfZ = this[i].Position.Z;
									tv3IntersectPnt = ViewLineDirection;
									tv3IntersectPnt = Vector3.Multiply(tv3IntersectPnt, (tfZ - ViewPosition.Z)/ViewLineDirection.Z);
									tv3IntersectPnt = tv3IntersectPnt + ViewPosition;
									
									tfD = Vector3.Distance(ViewPosition, tv3IntersectPnt);
									if((tfZ - ViewPosition.Z)/ViewLineDirection.Z >= 0
										&& Intersections.PointLiesInsidePolygon2D(tv3IntersectPnt, tv3PolyList, true) 
										&& tfD < MinDistanceToGraphicsObject)
									{
										MinDistanceToGraphicsObject = tfD;
										iIndex = i;
									}	
									
									// Side walls: each polygon edge, with the last one wrapping to
									// vertex 0, is tested. tfXZ is compared against the squared
									// current minimum and then square-rooted, and the hit height
									// tfZ must lie strictly between the bottom and top.
									for(int j=0; j<=tv3PolyList.Length-1; j++)
									{
										int k = j+1;
										if(j == tv3PolyList.Length-1)
											k = 0;
										
										if(Distances.ViewLineToLineSectionDistance(ViewPosition, ViewLineDirection, 
											tv3PolyList[j], tv3PolyList[k], out tfXZ, out tfZ, out tfYZ))
										{
											if(tfXZ < MinDistanceToGraphicsObject*MinDistanceToGraphicsObject 
												&& tfZ > this[i].Position.Z 
												&& tfZ < this[i].Position.Z + this[i].Thickness)
											{
												MinDistanceToGraphicsObject = (float)Math.Sqrt(Math.Abs(tfXZ));
												iIndex = i;
											}
										}
									}
								}
							}
						}
                    }
				}
			}
            return iIndex;
        }        
        /// <summary>
        /// Writes one wrapping element and lets each object write its own child element inside it.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("GraphicsObjectCollectionData");

            for (int i = 0; i <= Count - 1; i++)
                this[i].Save(writer);

            writer.WriteEndElement();
        }
        /// <summary>
        /// ReadSubtree confines reading to the current element. Each GraphicsObjectData element
        /// starts as a Landmark object before its own Load reads the element, and it is appended
        /// after any existing items.
        /// </summary>
        public void Load(System.Xml.XmlReader reader)
        {
            reader = reader.ReadSubtree();

            while (reader.Read())
            {
                if(reader.NodeType == XmlNodeType.Element)
				{
					if(reader.Name == "GraphicsObjectData")
					{
						GraphicsObjectData tGraphicsObjectData = new GraphicsObjectData(GraphicsObjectData.GraphicsObjectTypes.Landmark);
                		tGraphicsObjectData.Load(reader);
                		this.Add(tGraphicsObjectData);
            		}
				}
			}
        }
    }
}
