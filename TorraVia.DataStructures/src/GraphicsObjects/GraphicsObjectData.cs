/*
 * Holds the settings of one graphics object (isovist, landmark, arrow or place) and turns them
 * into outline polygons in world coordinates. ComputeIsovistCoordinates casts rays from Position
 * against block outlines and city item mesh faces taken from MainDataStructure, and stores the hit
 * points in IsovistAzimuths. GetBoundingPolygon reads that array for isovists. For the other types
 * it builds a single outline from lazily cached unit shapes, scaled by Size, Range or the arrow
 * widths. GetComplexBoundingPolygon returns that outline or replaces it with several separate
 * pieces for broken circles and dashed or dotted arrows. Load and Save move the fields through XML
 * attributes with matching names, and Copy duplicates one instance into another.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using SharpDX;
using Color = System.Drawing.Color;
using TorraVia.Utils;

namespace TorraVia.DataStructures.GraphicsObjects
{
	/// <summary>
	/// Contains all the data for a graphics object.
	/// </summary>
	public class GraphicsObjectData
	{
		/// <summary>
		/// Chooses which branch of GetBoundingPolygon and GetComplexBoundingPolygon runs; the
		/// constructor overwrites this initial value with its argument.
		/// </summary>
		public GraphicsObjectTypes ObjectType = GraphicsObjectTypes.Landmark;
		public LandmarkTypes LandmarkType = LandmarkTypes.Cross;
		/// <summary>
		/// With no initializer this starts as Circle, the enum's zero value.
		/// </summary>
		public PlaceTypes PlaceType;
		public ArrowMiddleStyles ArrowMiddleStyle = ArrowMiddleStyles.Dotted;
		public ArrowEndStyles ArrowBeginningStyle = ArrowEndStyles.None;
		/// <summary>
		/// With no initializer this starts as Arrow, the enum's zero value, so a new object has a
		/// head at its end but not at its beginning.
		/// </summary>
		public ArrowEndStyles ArrowEndStyle;
		/// <summary>
		/// Load replaces a missing Name attribute with an empty string, so this stays non-null
		/// after loading.
		/// </summary>
		public string Name = "";
		public long ID;
		public long GroupID;
		public long PhaseID;
		/// <summary>
		/// Landmarks and places use half of this as their scale, so Size is a diameter: 10 gives a
		/// unit shape scaled by 5.
		/// </summary>
		public double Size = 10;
		/// <summary>
		/// Centre of landmarks, places and isovists, and the starting point of an arrow; only X and
		/// Y are varied by the shape code, while Z is carried through unchanged.
		/// </summary>
		public Vector3 Position;
		public double Thickness = 3;
		/// <summary>
		/// Load clamps this to 0..255.
		/// </summary>
		public int Transparency = 255;
		public int iColorIndex1;
		public int iColorIndex2;
		public Color Color1 = Color.Gray;
		public Color Color2 = Color.Blue;
		/// <summary>
		/// Longest ray length for an isovist when nothing blocks it, and the radius of the fallback
		/// circle when IsovistAzimuths is null.
		/// </summary>
		public double Range = 200;
		/// <summary>
		/// Number of rays cast by ComputeIsovistCoordinates; the rays are processed in opposite
		/// pairs, so half this count of directions is tested.
		/// </summary>
		public int NIsovistAzimuths = 1000;
		public bool isHighlighted = false;
		/// <summary>
		/// Ray end points in world coordinates, filled by ComputeIsovistCoordinates; index i and
		/// index i + NIsovistAzimuths/2 point in opposite directions.
		/// </summary>
		public Vector3[] IsovistAzimuths;
		public bool isShowIsovistMarker = true;
		/// <summary>
		/// Angle in radians, passed straight to Math.Cos and Math.Sin; it rotates landmark shapes
		/// and the broken circle segments.
		/// </summary>
		public double Orientation = 0;
		/// <summary>
		/// When true, dash spacing follows ArrowWidth; when false it follows ArrowSpacing (both
		/// with a floor of 4).
		/// </summary>
		public bool isSpacingAuto = false;
		public double ArrowSpacing = 6;
		public Vector3 ArrowToPosition;
		/// <summary>
		/// Width of the arrow shaft; the arrow heads are built from it too (side length three times
		/// this value).
		/// </summary>
		public double ArrowWidth = 4;
		/// <summary>
		/// Width of the place ring: the inner radius is Size/2 minus this, never below zero.
		/// </summary>
		public double CircleWidth = 3;
		/// <summary>
		/// Number of arcs in a broken circle; GetComplexBoundingPolygon clamps it to 2..30.
		/// </summary>
		public int NumberOfSegments = 10;
		/// <summary>
		/// The Original* fields are copied by Copy but neither written by Save nor read by Load.
		/// </summary>
		public Vector3 OriginalPosition;
		public Vector3 OriginalArrowToPosition;
		public double OriginalOrientation;
		public Vector3[] OriginalIsovistAzimuths;

		/// <summary>
		/// Possible object types.
		/// </summary>
		public enum GraphicsObjectTypes
		{
			/// <summary>
			/// The numeric values are not stored: Save and Load use the member names.
			/// </summary>
			Isovist = 0,
			Landmark,
			Arrow,
			Place
		}

		/// <summary>
		/// Falls back to "Landmark" for any value outside the four named members, such as a cast
		/// integer.
		/// </summary>
		public static string GraphicsObjectTypeToString(GraphicsObjectTypes t)
		{
			switch (t)
			{
				case GraphicsObjectTypes.Arrow:
					return "Arrow";
				case GraphicsObjectTypes.Isovist:
					return "Isovist";
				case GraphicsObjectTypes.Landmark:
					return "Landmark";
				case GraphicsObjectTypes.Place:
					return "Place";
			}
			// Reached only for values outside the enum.
			return "Landmark";//set default
										
		}
		/// <summary>
		/// Possible landmark shapes.
		/// </summary>
		public enum LandmarkTypes
		{
			Star = 0,
			Cross
		}

		/// <summary>
		/// Falls back to "Cross" for values outside the enum.
		/// </summary>
		public static string LandmarkTypeToString(LandmarkTypes t)
		{
			switch (t)
			{
				case LandmarkTypes.Star:
					return "Star";
				case LandmarkTypes.Cross:
					return "Cross";
			}
			return "Cross";//set default
		}

		/// <summary>
		/// Possible place shapes.
		/// </summary>
		public enum PlaceTypes
		{
			Circle = 0,
			BrokenCircle
		}

		/// <summary>
		/// Returns "Broken Circle" with a space, unlike the name "BrokenCircle" that Save writes
		/// through Enum.GetName.
		/// </summary>
		public static string PlaceTypeToString(PlaceTypes t)
		{
			switch (t)
			{
				case PlaceTypes.Circle:
					return "Circle";
				case PlaceTypes.BrokenCircle:
					return "Broken Circle";
			}
			return "Broken Circle";//set default
		}

		//ARROW
		public enum ArrowEndStyles
		{
			Arrow = 0,
			None
		}

		public enum ArrowMiddleStyles
		{
			Solid = 0,
			Dashed,
			Dotted
		}

		//SHAPES
		private static Vector3[] l_ShapeCross8 = null;
		/// <summary>
		/// Lazily built on the first read and then shared by every instance; GetBoundingPolygon
		/// clones it before changing any point.
		/// </summary>
		public static Vector3[] ShapeCross8
		{
			get
			{
				if (l_ShapeCross8 == null)
				{
					// The spoke angle passed here is about 0.1745 radians.
					l_ShapeCross8 = GenerateCrossShape(8, (float)0.01745329252f * 10);
				}
				return GraphicsObjectData.l_ShapeCross8;
			}
		}
		/// <summary>
		/// Builds a unit-radius cross with NCrossSpokes arms and three points per arm: the two tips
		/// of each arm, which lie on the unit circle at the arm's angle minus and plus half of
		/// CrossSpokeAngle, then an inner corner halfway to the next arm. The result holds
		/// 3*NCrossSpokes points in outline order, all with Z = 0.
		/// </summary>
		private static Vector3[] GenerateCrossShape(int NCrossSpokes, float CrossSpokeAngle)
		{
			Vector3[] ShapePoints = new Vector3[NCrossSpokes * 3];
			// Radius of the inner corner points, scaled by the sine of half the spoke angle, which
			// sets how narrow the arms are.
			float fCentre = (float)(1 * Math.Sin(0.5 * CrossSpokeAngle) / Math.Sin(Math.PI - Math.PI / NCrossSpokes));
			for (int ii = 0; ii <= ((int)(NCrossSpokes - 1)); ii++)
			{
				ShapePoints[3 * ii].X = (float)Math.Cos((double)(2 * Math.PI) * ii / NCrossSpokes - CrossSpokeAngle * 0.5);
				ShapePoints[3 * ii].Y = (float)Math.Sin(2 * Math.PI * ii / NCrossSpokes - CrossSpokeAngle * 0.5);
				ShapePoints[3 * ii].Z = 0;
				ShapePoints[3 * ii + 1].X = (float)Math.Cos((double)(2 * Math.PI) * ii / NCrossSpokes + CrossSpokeAngle * 0.5);
				ShapePoints[3 * ii + 1].Y = (float)Math.Sin(2 * Math.PI * ii / NCrossSpokes + CrossSpokeAngle * 0.5);
				ShapePoints[3 * ii + 1].Z = 0;
				// The inner corner sits at the arm angle plus PI/NCrossSpokes, halfway between
				// this arm and the next: for 8 spokes that is 22.5 degrees past the arm.
				ShapePoints[3 * ii + 2].X = (float)(Math.Cos((double)(2 * Math.PI) * ii / NCrossSpokes + Math.PI / NCrossSpokes) * fCentre);
				ShapePoints[3 * ii + 2].Y = (float)(Math.Sin(2 * Math.PI * ii / NCrossSpokes + Math.PI / NCrossSpokes) * fCentre);
				ShapePoints[3 * ii + 2].Z = 0;
			}
			return ShapePoints;
		}

		private static Vector3[] l_ShapeStar5 = null;
		/// <summary>
		/// Lazily built five-point star shared like ShapeCross8.
		/// </summary>
		public static Vector3[] ShapeStar5
		{
			get
			{
				if (l_ShapeStar5 == null)
				{
					l_ShapeStar5 = GenerateStarShape(5, 0.4f);
				}
				return GraphicsObjectData.l_ShapeStar5;
			}
		}
		/// <summary>
		/// Alternates outer points on the unit circle with inner points at radius StarThickness,
		/// placed half a spoke step later. For 5 spokes and 0.4 the result is 10 points, with outer
		/// points every 72 degrees and inner points at 36 degrees past each one.
		/// </summary>
		private static Vector3[] GenerateStarShape(int NStarSpokes, float StarThickness)
		{
			Vector3[] ShapePoints = new Vector3[NStarSpokes * 2];
			for (int ii = 0; ii <= ((int)(NStarSpokes - 1)); ii++)
			{
				ShapePoints[2 * ii].X = (float)Math.Cos((double)(2 * Math.PI) * ii / NStarSpokes);
				ShapePoints[2 * ii].Y = (float)Math.Sin((double)(2 * Math.PI) * ii / NStarSpokes);
				ShapePoints[2 * ii].Z = 0;
				ShapePoints[2 * ii + 1].X = (float)(Math.Cos((double)(2 * Math.PI) * ii / NStarSpokes + Math.PI / NStarSpokes) * StarThickness);
				ShapePoints[2 * ii + 1].Y = (float)(Math.Sin((double)(2 * Math.PI) * ii / NStarSpokes + Math.PI / NStarSpokes) * StarThickness);
				ShapePoints[2 * ii + 1].Z = 0;
			}
			return ShapePoints;
		}

		/// <summary>
		/// Cache behind ShapeCircle100; GetBoundingPolygon uses it for the isovist fallback and for
		/// place rings.
		/// </summary>
		private static Vector3[] l_ShapeCircle100 = null;
		/// <summary>
		/// Returns the lazy generated circle shape, containing 50 points.
		/// The circle has radius 1 and the centre is at 0,0,0.
		/// </summary>
		public static Vector3[] ShapeCircle100
		{
			get
			{
				if (l_ShapeCircle100 == null)
				{
					l_ShapeCircle100 = GenerateShapeCircle(50, 1);
				}
				return GraphicsObjectData.l_ShapeCircle100;
			}
		}
		/// <summary>
		/// Returns NAzimuths evenly spaced points on the unit circle with Z = 0. The Radius
		/// argument is not used in the calculation, so callers scale the result themselves.
		/// </summary>
		private static Vector3[] GenerateShapeCircle(int NAzimuths, float Radius)
		{
			Vector3[] ShapePoints = new Vector3[NAzimuths];
			for (int ii = 0; ii <= ((int)(NAzimuths - 1)); ii++)
			{
				ShapePoints[ii].X = (float)Math.Cos((double)(2 * Math.PI) * ii / NAzimuths);
				ShapePoints[ii].Y = (float)Math.Sin((double)(2 * Math.PI) * ii / NAzimuths);
				ShapePoints[ii].Z = 0;
			}
			return ShapePoints;
		}

		/// <summary>
		/// Recomputes the isovist coordinates.
		/// </summary>
		public void ComputeIsovistCoordinates(MainDataStructure mainData)
		{
			// A new array replaces any previous result, so callers holding the old array from
			// GetBoundingPolygon keep the stale points.
			IsovistAzimuths = new Vector3[NIsovistAzimuths];

			Vector3 backV;
			Vector3[] polygonPoints;
			int j; int k;
			float t = 0; float u = 0;
			float a; float b;


			// Each pass tests one unit direction thisAzimuth as a full line through Position. Hits
			// ahead of Position (t > 0) shorten the forward ray a; hits behind it shorten the
			// opposite ray b. With 1000 azimuths, i = 0 is direction (1,0) and fills index 0
			// forward and index 500 backward.
			for (int i = 0; i <= (int)(NIsovistAzimuths / 2 - 1); i++)
			{
				Vector3 thisAzimuth = new Vector3((float)Math.Cos((double)(2 * Math.PI) * i / NIsovistAzimuths), (float)Math.Sin((double)(2 * Math.PI) * i / NIsovistAzimuths), 0);

				// Both rays start at full Range, so a direction with no obstacle ends Range away
				// from Position.
				a = (float)Range;
				b = (float)Range;


				// Every non-open-space block that has an outline is treated as a closed polygon.
				// Each edge runs from the previous corner to the current one, and the last corner
				// wraps to the first.
				for (j = 0; j <= mainData.Blocks.Count - 1; j++)
				{
					if (mainData.Blocks[j].Type != TorraVia.DataStructures.Blocks.BlockData.BlockTypes.OpenSpace && mainData.Blocks[j].OutsideCornerPoints != null)
					{
						polygonPoints = mainData.Blocks[j].OutsideCornerPoints;
						for (k = 0; k <= polygonPoints.Length - 1; k++)
						{
							if (k == 0)
								backV = polygonPoints[polygonPoints.Length - 1];
							else
								backV = polygonPoints[k - 1];

							// t is the distance along the unit azimuth from Position and u the
							// fraction along the edge; requiring u in 0..1 keeps only hits that
							// fall within the edge.
							if(TorraVia.Utils.Intersections.isLinesIntersect(this.Position, thisAzimuth, backV, Vector3.Subtract(polygonPoints[k], backV), out t, out u))
								if (u >= 0 && u <= 1)
								{
									if (t > 0)
										a = (float)Math.Min(a, t);
									else
										b = (float)Math.Min(b, -t);
								}
						}
					}
				}

				// City items block rays only when their mesh exists and isStoppingIsovists is set.
				// A cheap bounding circle test comes first, then an exact test of every triangle
				// edge.
				for (j = 0; j <= mainData.CityItems.Count - 1; j++)
				{
					TorraVia.DataStructures.RouteObjects.CityObjectMeshData mesh = mainData.CityItems[j].GetMesh(mainData);
					if (mesh != null)
					{
						if (mesh.isStoppingIsovists)
						{
							// Takes the mesh centre relative to its base point, so that scaling
							// and rotation act around the base point before the item position is
							// added.
							Vector3 TransposedBasePoint = Vector3.Subtract(mesh.MeshCentrePoint, mesh.BasePoint);
							float TransposedMeshRadius = mesh.MeshRadius;
							float TransposedMeshHeight = mesh.MeshHeight;

							//undo scaling
							if (mesh.Scale > 0)
							{
								// A Scale of zero or below skips this step, leaving the mesh in
								// its own units.
								TransposedBasePoint.X /= mesh.Scale;
								TransposedBasePoint.Y /= mesh.Scale;
								TransposedBasePoint.Z /= mesh.Scale;

								TransposedMeshRadius /= mesh.Scale;
								TransposedMeshHeight /= mesh.Scale;
							}

							//compute new point and transpose again
							TransposedBasePoint = Utils.Vectors.RotateVectorXY(TransposedBasePoint, mainData.CityItems[j].Orientation, true);
							TransposedBasePoint += mainData.CityItems[j].Position;

							//transpose
							Vector3 VPosition = mainData.CityItems[j].Position;

							//check intersection with circle
							if (Utils.Distances.PointToLineDistance2D(new Vector3(TransposedBasePoint.X, TransposedBasePoint.Y, 0), Position, thisAzimuth, out t) < TransposedMeshRadius)
							{
								float TransCos = (float)Math.Cos((double)(mainData.CityItems[j].Orientation));
								float TransSin = (float)Math.Sin((double)(mainData.CityItems[j].Orientation));
								Vector3 tv1; Vector3 tv2; Vector3 tv3;
								// Each face vertex goes through the same steps as the centre
								// point: subtract the base point, divide by Scale when it is
								// positive, rotate in the XY plane by the item Orientation, and
								// add the item Position.
								for (int l = 0; l <= mesh.LoadedDXFFaces.Count - 1; l++)
								{
									tv1 = Vector3.Subtract(mesh.LoadedDXFFaces[l].v1, mesh.BasePoint);
									if (mesh.Scale > 0)
									{
										tv1 = Vector3.Multiply(tv1, 1 / mesh.Scale);
									}
									tv1 = new Vector3(tv1.X * TransCos - tv1.Y * TransSin, tv1.X * TransSin + tv1.Y * TransCos, tv1.Z);
									tv1 += VPosition;

									tv2 = Vector3.Subtract(mesh.LoadedDXFFaces[l].v2, mesh.BasePoint);
									if (mesh.Scale > 0)
									{
										tv2 = Vector3.Multiply(tv2, 1 / mesh.Scale);
									}
									tv2 = new Vector3(tv2.X * TransCos - tv2.Y * TransSin, tv2.X * TransSin + tv2.Y * TransCos, tv2.Z);
									tv2 += VPosition;

									tv3 = Vector3.Subtract(mesh.LoadedDXFFaces[l].v3, mesh.BasePoint);
									if (mesh.Scale > 0)
									{
										tv3 = Vector3.Multiply(tv3, 1 / mesh.Scale);
									}
									tv3 = new Vector3(tv3.X * TransCos - tv3.Y * TransSin, tv3.X * TransSin + tv3.Y * TransCos, tv3.Z);
									tv3 += VPosition;

									// All three edges of the triangle (v1-v2, v1-v3, v2-v3) are
									// tested with the same rule as the block edges, so a ray stops
									// at the nearest edge hit in either direction.
									if (TorraVia.Utils.Intersections.isLinesIntersect(this.Position, thisAzimuth, tv1, Vector3.Subtract(tv2, tv1), out t, out u))
										if (u >= 0 && u <= 1)
										{
											if (t > 0)
												a = (float)Math.Min(a, t);
											else
												b = (float)Math.Min(b, -t);
										}

									if (TorraVia.Utils.Intersections.isLinesIntersect(this.Position, thisAzimuth, tv1, Vector3.Subtract(tv3, tv1), out t, out u))
										if (u >= 0 && u <= 1)
										{
											if (t > 0)
												a = (float)Math.Min(a, t);
											else
												b = (float)Math.Min(b, -t);
										}

									if (TorraVia.Utils.Intersections.isLinesIntersect(this.Position, thisAzimuth, tv2, Vector3.Subtract(tv3, tv2), out t, out u))
										if (u >= 0 && u <= 1)
										{
											if (t > 0)
												a = (float)Math.Min(a, t);
											else
												b = (float)Math.Min(b, -t);
										}
								}
							}
						}
					}
				}

				// Z is kept at Position.Z, so the isovist outline is flat at the object's height.
				IsovistAzimuths[i] = new Vector3(this.Position.X + thisAzimuth.X * a, this.Position.Y + thisAzimuth.Y * a, this.Position.Z);
				IsovistAzimuths[i + (int)(NIsovistAzimuths / 2)] = new Vector3(this.Position.X - thisAzimuth.X * b, this.Position.Y - thisAzimuth.Y * b, this.Position.Z);
			}
		}

		/// <summary>
		/// Returns the bounding polygon list.
		/// </summary>
		public Vector3[] GetBoundingPolygon()
		{
			// Stays null for an isovist only when IsovistAzimuths is null and the circle fallback
			// below does not run, which it always does; every one of the four object types assigns
			// it.
			Vector3[] BoundingPoints = null;
			// Full head opening angle for arrows: PI/2, so each side of a head is 45 degrees off
			// the shaft and sin(Ang/2) is about 0.7071.
			float Ang = (float)Math.PI / 2;
			float cf = (float)(Math.Cos(Orientation));
			float sf = (float)(Math.Sin(Orientation));
			float a1; float a2;
			// Scale for landmarks and places is half of Size; isovists replace it with Range for
			// the fallback circle.
			float ftemp = (float)(Size) / 2;

			if (this.ObjectType == GraphicsObjectTypes.Isovist)
				ftemp = (float)Range;

			//landmark shape
			if (this.ObjectType == GraphicsObjectTypes.Landmark)
			{
				// Clones the shared cached shape so that rotating and scaling it here cannot
				// corrupt the cache.
				if (LandmarkType == LandmarkTypes.Cross)
					BoundingPoints = (Vector3[])ShapeCross8.Clone();
				else
					BoundingPoints = (Vector3[])ShapeStar5.Clone();

				for (int i = 0; i <= BoundingPoints.Length - 1; i++)
				{
					// Standard 2D rotation by Orientation, done on the unit shape before scaling
					// so that the centre stays at the origin.
					a1 = BoundingPoints[i].X * cf - BoundingPoints[i].Y * sf;
					a2 = BoundingPoints[i].X * sf + BoundingPoints[i].Y * cf;


					BoundingPoints[i].X = a1;
					BoundingPoints[i].Y = a2;
				}

				for (int i = 0; i <= BoundingPoints.Length - 1; i++)
				{
					// Scales by Size/2 and moves to Position: a cross point at (1,0) with Size 10
					// ends at Position + (5,0,0).
					BoundingPoints[i] = Vector3.Add(this.Position, Vector3.Multiply(BoundingPoints[i], ftemp));
				}
			}

			if (this.ObjectType == GraphicsObjectTypes.Isovist)
			{
				// Returns the stored array itself, not a copy, so changing the returned points
				// changes IsovistAzimuths.
				BoundingPoints = IsovistAzimuths;
				if (BoundingPoints == null)
				{
					BoundingPoints = (Vector3[])ShapeCircle100.Clone();
					for (int i = 0; i <= BoundingPoints.Length - 1; i++)
					{
						BoundingPoints[i] = Vector3.Add(this.Position, Vector3.Multiply(BoundingPoints[i], ftemp));
					}
				}
			}

			// The ring outline is one polygon: the outer circle, a step back to its first point,
			// the inner circle in reverse, and a final point that links back. With Size 10 and
			// CircleWidth 3 the outer radius is 5 and the inner radius 2.
			if (this.ObjectType == GraphicsObjectTypes.Place)
			{
				Vector3[] Shape = ShapeCircle100;
				int ic = ShapeCircle100.Length;
				float ftemp2 = (float)(Math.Max(0, ftemp - this.CircleWidth));

				//place is a wide ring and consists of 2 rings, concatenated
				BoundingPoints = new Vector3[ic * 2 + 2];
				for (int i = 0; i <= ic - 1; i++)
				{
					BoundingPoints[i] = Vector3.Add(this.Position, Vector3.Multiply(Shape[i], ftemp));
				}
				BoundingPoints[ic] = BoundingPoints[0]; //bring to the same point
				for (int i = 0; i <= ic - 1; i++)
				{
					// i = 0 lands in index 2*ic, and i = ic-1 lands in ic+1, so the inner circle
					// runs in the opposite direction to the outer circle.
					BoundingPoints[2 * ic - i] = Vector3.Add(this.Position, Vector3.Multiply(Shape[i], ftemp2));
				}
				BoundingPoints[2 * ic + 1] = BoundingPoints[ic + 1];
			}

			//ARROW
			if (this.ObjectType == GraphicsObjectTypes.Arrow)
			{
				// Fixed 14-point outline. Index 0 is the start point and 7 the tip. Indices 1-3
				// and 11-13 form the two sides of the beginning, and 4-6 and 8-10 the two sides of
				// the end; when a head is absent, its side points collapse onto a flat cap half of
				// ArrowWidth off the axis.
				BoundingPoints = new Vector3[14];

				BoundingPoints[0] = this.Position; //start with the 'from' position


				Vector3 dv = Vector3.Subtract(this.ArrowToPosition, this.Position);

				// A start and end closer than about 0.03 apart would give a near-zero vector to
				// normalize, so the arrow is then pointed along +X.
				if (Vector3.DistanceSquared(ArrowToPosition, this.Position) < 0.001)
				{
					dv = new Vector3(1, 0, 0);
				}

				Vector3 dn = Vector3.Normalize(dv);
				Vector3 tv;

				// Length of each head side: with ArrowWidth 4 the sides are 12 long.
				float multiplier = (float)(this.ArrowWidth * 3);

				//create the beginning shape
				if (this.ArrowBeginningStyle == ArrowEndStyles.Arrow)
				{
					BoundingPoints[1] = Vector3.Multiply(Vectors.RotateVectorXY(dn, (float)(Ang * 0.5f), false), multiplier);
					BoundingPoints[1] = Vector3.Add(BoundingPoints[0], BoundingPoints[1]);

					BoundingPoints[2] = Vector3.Multiply(Vectors.RotateVectorXY(dn, (float)(Ang * 0.5f - Math.PI / 2), false), (float)(this.ArrowWidth));
					BoundingPoints[2] = Vector3.Add(BoundingPoints[1], BoundingPoints[2]);

					// Point on the axis where the inner corners of the head meet the shaft,
					// ArrowWidth/sin(45°) from the start: about 5.66 for ArrowWidth 4.
					tv = Vector3.Multiply(dn, (float)(this.ArrowWidth / (Math.Sin(Ang * 0.5))));
					tv = Vector3.Add(BoundingPoints[0], tv);

					// Points 3 and 11 lie either side of that axis point, where the shaft edges
					// meet the head, so the shaft keeps the width ArrowWidth.
					BoundingPoints[3] = Vector3.Multiply(Vectors.RotateVectorXY(dn, (float)(Ang * 0.5f), false), (float)(this.ArrowWidth * 0.5 / (Math.Sin(0.5 * Ang))));
					BoundingPoints[3] = Vector3.Add(tv, BoundingPoints[3]);

					BoundingPoints[11] = Vector3.Multiply(Vectors.RotateVectorXY(dn, (float)(Ang * 0.5f), true), (float)(this.ArrowWidth * 0.5 / (Math.Sin(0.5 * Ang))));
					BoundingPoints[11] = Vector3.Add(tv, BoundingPoints[11]);

					BoundingPoints[13] = Vector3.Multiply(Vectors.RotateVectorXY(dn, (float)(Ang * 0.5f), true), multiplier);
					BoundingPoints[13] = Vector3.Add(BoundingPoints[0], BoundingPoints[13]);

					BoundingPoints[12] = Vector3.Multiply(Vectors.RotateVectorXY(dn, (float)(Ang * 0.5f - Math.PI / 2), true), (float)(this.ArrowWidth));
					BoundingPoints[12] = Vector3.Add(BoundingPoints[13], BoundingPoints[12]);
				}
				else
				{
					// Without a head, points 1-3 collapse onto one point half of ArrowWidth to one
					// side of the start, and points 11-13 onto the matching point on the other
					// side, giving a square end.
					BoundingPoints[1] = Vector3.Multiply(Vectors.RotateVectorXY(dn, (float)(Math.PI / 2), false), (float)(this.ArrowWidth * 0.5));
					BoundingPoints[1] = Vector3.Add(BoundingPoints[0], BoundingPoints[1]);
					BoundingPoints[2] = BoundingPoints[3] = BoundingPoints[1];

					BoundingPoints[13] = Vector3.Multiply(Vectors.RotateVectorXY(dn, (float)(Math.PI / 2), true), (float)(this.ArrowWidth * 0.5));
					BoundingPoints[13] = Vector3.Add(BoundingPoints[0], BoundingPoints[13]);

					BoundingPoints[11] = BoundingPoints[12] = BoundingPoints[13];
				}//end if arrow beginning is not 'none'


				// Point 7 is the tip at ArrowToPosition. The end head mirrors the beginning using
				// the reversed direction and swapped rotation flags, so the outline keeps running
				// around the arrow in one direction.
				BoundingPoints[7] = this.ArrowToPosition;

				//create the end shape
				if (this.ArrowEndStyle == ArrowEndStyles.Arrow)
				{
					BoundingPoints[6] = Vector3.Multiply(Vectors.RotateVectorXY(dn * -1, (float)(Ang * 0.5f), true), multiplier);
					BoundingPoints[6] = Vector3.Add(BoundingPoints[7], BoundingPoints[6]);

					BoundingPoints[5] = Vector3.Multiply(Vectors.RotateVectorXY(dn * -1, (float)(Ang * 0.5f - Math.PI / 2), true), (float)(this.ArrowWidth));
					BoundingPoints[5] = Vector3.Add(BoundingPoints[6], BoundingPoints[5]);

					tv = Vector3.Multiply(dn * -1, (float)(this.ArrowWidth / (Math.Sin(Ang * 0.5))));
					tv = Vector3.Add(BoundingPoints[7], tv);

					BoundingPoints[4] = Vector3.Multiply(Vectors.RotateVectorXY(dn * -1, (float)(Ang * 0.5f), true), (float)(this.ArrowWidth * 0.5 / (Math.Sin(0.5 * Ang))));
					BoundingPoints[4] = Vector3.Add(tv, BoundingPoints[4]);

					BoundingPoints[10] = Vector3.Multiply(Vectors.RotateVectorXY(dn * -1, (float)(Ang * 0.5f), false), (float)(this.ArrowWidth * 0.5 / (Math.Sin(0.5 * Ang))));
					BoundingPoints[10] = Vector3.Add(tv, BoundingPoints[10]);

					BoundingPoints[8] = Vector3.Multiply(Vectors.RotateVectorXY(dn * -1, (float)(Ang * 0.5f), false), multiplier);
					BoundingPoints[8] = Vector3.Add(BoundingPoints[7], BoundingPoints[8]);

					BoundingPoints[9] = Vector3.Multiply(Vectors.RotateVectorXY(dn * -1, (float)(Ang * 0.5f - Math.PI / 2), false), (float)(this.ArrowWidth));
					BoundingPoints[9] = Vector3.Add(BoundingPoints[8], BoundingPoints[9]);
				}
				else
				{
					// Without an end head, points 4 and 10 are the square-end corners, and 5, 6, 8
					// and 9 collapse onto the end point itself.
					BoundingPoints[4] = Vector3.Multiply(Vectors.RotateVectorXY(dn * -1, (float)(Math.PI / 2), true), (float)(this.ArrowWidth * 0.5));
					BoundingPoints[4] = Vector3.Add(BoundingPoints[7], BoundingPoints[4]);
					BoundingPoints[5] = BoundingPoints[6] = BoundingPoints[7];

					BoundingPoints[10] = Vector3.Multiply(Vectors.RotateVectorXY(dn * -1, (float)(Math.PI / 2), false), (float)(this.ArrowWidth * 0.5));
					BoundingPoints[10] = Vector3.Add(BoundingPoints[7], BoundingPoints[10]);
					BoundingPoints[8] = BoundingPoints[9] = BoundingPoints[7];
				}//end if arrow end is not 'none'

			}

			return BoundingPoints;
		}

		/// <summary>
		/// Generates a complex object polygon - e.g.
		/// a circle polygon and an extrusions polygon.
		/// The end and middle(optional) of the arrow shape are created.
		/// </summary>
		public ArrayList GetComplexBoundingPolygon()
		{
			// Each entry is a Vector3[] polygon; a caller draws or tests each one separately.
			ArrayList cp = new ArrayList();

			//add this one only if we are interested in it
			if ((this.ObjectType == GraphicsObjectTypes.Isovist) ||
				(this.ObjectType == GraphicsObjectTypes.Landmark) ||
				(this.ObjectType == GraphicsObjectTypes.Place && this.PlaceType == PlaceTypes.Circle) ||
				(this.ObjectType == GraphicsObjectTypes.Arrow && this.ArrowMiddleStyle == ArrowMiddleStyles.Solid))
			{
				// Solid shapes and plain circle places reuse the single outline from
				// GetBoundingPolygon as the only entry.
				cp.Add(this.GetBoundingPolygon());
			}

			// The broken circle is drawn as ci separate arcs, each with its own two-sided outline.
			if (this.ObjectType == GraphicsObjectTypes.Place && this.PlaceType == PlaceTypes.BrokenCircle)
			{
				//create the broken circle
				//get some variables out
				float x = (float)Size / 2;
				float y = (float)Math.Max(0, x - this.CircleWidth);
				// Clamps the arc count to 2..30; d is the number of steps along each arc, so the
				// total number of points stays near 100: 10 arcs give 10 steps each.
				int ci = Math.Max(2, Math.Min(30, this.NumberOfSegments));
				int d = (int)(100 / ci);

				for (int k = 0; k <= ci - 1; k++)
				{
					double ang1 = 2 * Math.PI * k / ci;
					// Each arc covers 55% of its slot: with 10 arcs each slot is 36 degrees and
					// the arc spans 19.8 degrees, followed by a gap.
					double ang2 = 2 * Math.PI * (k + 0.55) / ci;

					// Holds 2d + 2 points: the inner edge at indices 0..d going forward, then the
					// outer edge written backwards into indices 2d+1 down to d+1, so the points
					// form one closed outline.
					Vector3[] circ = new Vector3[d * 2 + 2];
					for (int i = 0; i <= d; i++)
					{
						// Adding Orientation rotates the whole pattern of arcs around Position.
						double astep = ang1 + (ang2 - ang1) * i / d + Orientation;
						float f1 = Angles.GetCos(astep);
						float f2 = Angles.GetSin(astep);
						circ[i] = new Vector3(this.Position.X + y * f1, this.Position.Y + y * f2, this.Position.Z);
						circ[2 * d + 1 - i] = new Vector3(this.Position.X + x * f1, this.Position.Y + x * f2, this.Position.Z);
					}
					cp.Add(circ);
				}

			}

			// Dashed and dotted arrows are split into a separate polygon for each head plus one
			// for each dash or dot in the middle.
			if (this.ObjectType == GraphicsObjectTypes.Arrow && this.ArrowMiddleStyle != ArrowMiddleStyles.Solid)
			{

				Vector3 pt1 = this.Position;
				Vector3 dv = Vector3.Subtract(this.ArrowToPosition, this.Position);

				// Same near-zero length guard as in GetBoundingPolygon: the arrow is pointed along
				// +X.
				if (Vector3.DistanceSquared(ArrowToPosition, this.Position) < 0.001)
				{
					dv = new Vector3(1, 0, 0);
				}

				Vector3 n = Vector3.Normalize(dv);
				Vector3[] rect;

				Vector3 p1 = this.Position; Vector3 p2 = this.Position; Vector3 p3 = this.Position; Vector3 p4 = this.Position;
				Vector3 ep1 = this.ArrowToPosition; Vector3 ep2 = this.ArrowToPosition; Vector3 ep3 = this.ArrowToPosition; Vector3 ep4 = this.ArrowToPosition;

				float multiplier = (float)(this.ArrowWidth * 3);
				float tAng = (float)(Math.PI / 2);

				pt1 = this.Position;
				//create the beginning shape
				if (this.ArrowBeginningStyle == ArrowEndStyles.Arrow)
				{
					p1 = Vector3.Multiply(Vectors.RotateVectorXY(n, tAng * 0.5f, false), multiplier);
					p1 = Vector3.Add(pt1, p1);

					p2 = Vector3.Multiply(Vectors.RotateVectorXY(n, (float)(tAng * 0.5f - Math.PI / 2), false), (float)(this.ArrowWidth));
					p2 = Vector3.Add(p1, p2);

					p3 = Vector3.Multiply(n, (float)(this.ArrowWidth / (Math.Sin(tAng * 0.5))));
					p3 = Vector3.Add(pt1, p3);

					//respectively
					p4 = Vector3.Multiply(Vectors.RotateVectorXY(n, tAng * 0.5f, true), multiplier);
					p4 = Vector3.Add(pt1, p4);

					ep2 = Vector3.Multiply(Vectors.RotateVectorXY(n, (float)(tAng * 0.5f - Math.PI / 2), true), (float)(this.ArrowWidth));
					ep2 = Vector3.Add(p4, ep2);

					ep1 = p3;
					ep3 = Vector3.Multiply(Vectors.RotateVectorXY(n, (float)(tAng * 0.5f), false), (float)(this.ArrowWidth * 0.5 / (Math.Sin(0.5 * tAng))));
					ep3 = Vector3.Add(ep1, ep3);

					ep4 = Vector3.Multiply(Vectors.RotateVectorXY(n, (float)(tAng * 0.5f), true), (float)(this.ArrowWidth * 0.5 / (Math.Sin(0.5 * tAng))));
					ep4 = Vector3.Add(ep1, ep4);

					// The other values computed in this branch (ep1, ep3, ep4) are not added to
					// the result.
					rect = new Vector3[6];
					rect[0] = pt1;
					rect[1] = p1;
					rect[2] = p2;
					rect[3] = p3;
					rect[4] = ep2;
					rect[5] = p4;
					cp.Add(rect);
				}
				else
				{
					//point
					ep1 = this.Position;
					ep3 = Vector3.Multiply(Vectors.RotateVectorXY(n, (float)(Math.PI / 2), false), (float)(this.ArrowWidth * 0.5));
					ep3 = Vector3.Add(ep1, ep3);

					ep4 = Vector3.Multiply(Vectors.RotateVectorXY(n, (float)(Math.PI / 2), true), (float)(this.ArrowWidth * 0.5));
					ep4 = Vector3.Add(ep1, ep4);

				}//end if arrow beginning is not 'none'


				//create the end shape
				if (this.ArrowEndStyle == ArrowEndStyles.Arrow)
				{
					// The end head repeats the beginning construction from ArrowToPosition using
					// the reversed direction.
					pt1 = this.ArrowToPosition;
					p1 = Vector3.Multiply(Vectors.RotateVectorXY(n * -1, tAng * 0.5f, true), multiplier);
					p1 = Vector3.Add(pt1, p1);

					p2 = Vector3.Multiply(Vectors.RotateVectorXY(n * -1, (float)(tAng * 0.5f - Math.PI / 2), true), (float)(this.ArrowWidth));
					p2 = Vector3.Add(p1, p2);

					p3 = Vector3.Multiply(n * -1, (float)(this.ArrowWidth / (Math.Sin(tAng * 0.5))));
					p3 = Vector3.Add(pt1, p3);

					//respectively
					p4 = Vector3.Multiply(Vectors.RotateVectorXY(n * -1, tAng * 0.5f, false), multiplier);
					p4 = Vector3.Add(pt1, p4);

					ep2 = Vector3.Multiply(Vectors.RotateVectorXY(n * -1, (float)(tAng * 0.5f - Math.PI / 2), false), (float)(this.ArrowWidth));
					ep2 = Vector3.Add(p4, ep2);

					ep1 = p3;
					ep3 = Vector3.Multiply(Vectors.RotateVectorXY(n * -1, (float)(tAng * 0.5f), true), (float)(this.ArrowWidth * 0.5 / (Math.Sin(0.5 * tAng))));
					ep3 = Vector3.Add(ep1, ep3);

					ep4 = Vector3.Multiply(Vectors.RotateVectorXY(n * -1, (float)(tAng * 0.5f), false), (float)(this.ArrowWidth * 0.5 / (Math.Sin(0.5 * tAng))));
					ep4 = Vector3.Add(ep1, ep4);

					rect = new Vector3[6];
					rect[0] = pt1;
					rect[1] = p1;
					rect[2] = p2;
					rect[3] = p3;
					rect[4] = ep2;
					rect[5] = p4;
					cp.Add(rect);
				}
				else
				{
					//point
					pt1 = this.ArrowToPosition;
					ep3 = Vector3.Multiply(Vectors.RotateVectorXY(n * -1, (float)(Math.PI / 2), true), (float)(this.ArrowWidth * 0.5));
					ep3 = Vector3.Add(pt1, ep3);

					ep4 = Vector3.Multiply(Vectors.RotateVectorXY(n * -1, (float)(Math.PI / 2), false), (float)(this.ArrowWidth * 0.5));
					ep4 = Vector3.Add(pt1, ep4);
				}//end if arrow end is not 'none'


				//if any length is left, formulate the middle parts
				float flength = Vector3.Distance(this.ArrowToPosition, this.Position);

				// Length of one head along the axis: 3W·cos45° + W·sin45°, about 2.83 W. With
				// ArrowWidth 4 this is about 11.31, and it is removed from the length available
				// for the middle part for each head present.
				float tl = (float)(this.ArrowWidth * 3 * Math.Cos(tAng * 0.5) + this.ArrowWidth * Math.Sin(tAng * 0.5));
				if (this.ArrowEndStyle == ArrowEndStyles.Arrow)
				{
					flength -= tl;
				}
				if (this.ArrowBeginningStyle == ArrowEndStyles.Arrow)
				{
					flength -= tl;
				}

				//if it is still positive, we can add the dashes (squares)
				if (flength > 0)
				{

					// Auto spacing is four times ArrowWidth; manual spacing uses ArrowSpacing.
					// Either way the spacing is at least 4, which keeps the division below from
					// producing a huge count.
					double dashSpacing = Math.Max(this.ArrowWidth * 4, 4);
					if (!this.isSpacingAuto)
					{
						dashSpacing = Math.Max(this.ArrowSpacing, 4);
					}
					int dashNumber = (int)Math.Floor(flength / dashSpacing);
					 
					// A middle part shorter than one spacing still gets one dash or dot, as long
					// as it is at least ArrowWidth long.
					if (dashNumber <= 0 && flength >= this.ArrowWidth)
					{
						dashNumber = 1;
					}

					if (dashNumber > 0)
					{
						// Each dash covers firstSpacing along the axis, and the gaps are
						// dashLength long, so n dashes and n-1 gaps fill flength exactly. With
						// flength 50 and spacing 16 there are 3 dashes: dashLength is 8.8, each
						// dash is 10.8 long, and they span 0–10.8, 19.6–30.4 and 39.2–50.
						double dashLength = dashSpacing * 0.55;
						double firstSpacing = (flength - dashLength * (dashNumber - 1)) / dashNumber;
						if (dashNumber == 1)
						{
							firstSpacing = flength;
						}
						double spacingWidth = flength / dashNumber;

						// The middle part starts after the beginning head, if one exists.
						pt1 = this.Position;
						if (this.ArrowBeginningStyle == ArrowEndStyles.Arrow)
						{
							pt1 += Vector3.Multiply(n, tl);
						}
						Vector3 pt2 = this.ArrowToPosition;
						if (this.ArrowEndStyle == ArrowEndStyles.Arrow)
						{
							pt2 -= Vector3.Multiply(n, tl);
						}
						// Unit vector perpendicular to the shaft, used to widen each dash to
						// ArrowWidth.
						Vector3 tdir = Vectors.RotateVectorXY(n, tAng, false);

						if (this.ArrowMiddleStyle == ArrowMiddleStyles.Dashed)
						{
							//create all the dashes
							for (int i = 0; i <= dashNumber - 1; i++)
							{
								p1 = Vector3.Add(pt1, Vector3.Multiply(n, (float)(i * (firstSpacing + dashLength))));
								p2 = Vector3.Add(pt1, Vector3.Multiply(n, (float)(i * (firstSpacing + dashLength) + firstSpacing)));

								p3 = Vector3.Add(p1, Vector3.Multiply(tdir, (float)(this.ArrowWidth) * 0.5f));
								p4 = Vector3.Add(p2, Vector3.Multiply(tdir, (float)(this.ArrowWidth) * 0.5f));

								ep2 = Vector3.Add(p2, Vector3.Multiply(tdir, -(float)(this.ArrowWidth) * 0.5f));
								ep1 = Vector3.Add(p1, Vector3.Multiply(tdir, -(float)(this.ArrowWidth) * 0.5f));

								// Rectangle corners in order: start side left, end side left, end
								// side right, start side right.
								rect = new Vector3[4];
								rect[0] = p3;
								rect[1] = p4;
								rect[2] = ep2;
								rect[3] = ep1;

								cp.Add(rect);

							}
						}
						else
						{
							//add dots
							float tf1 = (float)(this.ArrowWidth) * 0.5f;
							// The dot circle table is built once on first use and shared by all
							// instances.
							if (SinDot == null)
							{
								SetCosSinDot();
							}

							//create all the dots
							for (int i = 0; i <= dashNumber - 1; i++)
							{
								// Dots are centred in equal slots of flength/n: with flength 50
								// and 3 dots the centres are 8.33, 25 and 41.67 along the axis
								// from pt1.
								p1 = Vector3.Add(pt1, Vector3.Multiply(n, (float)((i + 0.5) * spacingWidth)));


								// Each dot is a 20-point circle of radius ArrowWidth/2 at the
								// height of the start point.
								rect = new Vector3[NArrowDotAzimuths];
								for (int k = 0; k <= NArrowDotAzimuths - 1; k++)
								{
									rect[k] = new Vector3(p1.X + CosDot[k] * tf1, p1.Y + SinDot[k] * tf1, p1.Z);
								}
								cp.Add(rect);
							}
						}
					}
				}
			}

			return cp;
		}
		private static int NArrowDotAzimuths = 20;

		/// <summary>
		/// Fills the shared unit circle tables used for arrow dots; GetComplexBoundingPolygon calls
		/// it when SinDot is still null.
		/// </summary>
		private static void SetCosSinDot()
		{
			CosDot = new float[NArrowDotAzimuths];
			SinDot = new float[NArrowDotAzimuths];
			for (int i = 0; i <= NArrowDotAzimuths - 1; i++)
			{
				SinDot[i] = (float)Math.Sin((double)(2 * Math.PI) * i / NArrowDotAzimuths);
				CosDot[i] = (float)Math.Cos((double)(2 * Math.PI) * i / NArrowDotAzimuths);
			}
		}


		private static float[] CosDot;
		private static float[] SinDot;


		/// <summary>
		/// Sets only the type; every other field keeps its declared initial value.
		/// </summary>
		public GraphicsObjectData(GraphicsObjectTypes aType)
		{
			this.ObjectType = aType;
		}

		/// <summary>
		/// Returns a default view point for this graphics object.
		/// </summary>
		/// <param name="NorthAzimuth">The north azimuth to use, in degrees.</param>
		public Vector3 GetDefaultViewPoint(float NorthAzimuth)
		{
			Vector3 tv = this.Position;
			Vector3 dv = Vectors.RotateVectorXY(new Vector3(1, 0, 0), (float)(NorthAzimuth * Math.PI / 180), false);
			dv.Z = 1;

			return Vector3.Add(tv, Vector3.Multiply(dv, 100));
		}

		/// <summary>
		/// Copies one graphics object to another.
		/// </summary>
		/// <param name="fromGraphicsObjectData">Copy from.</param>
		/// <param name="toGraphicsObjectData">Copy to.</param>
		public static void Copy(GraphicsObjectData fromGraphicsObjectData, GraphicsObjectData toGraphicsObjectData)
		{
			toGraphicsObjectData.ObjectType = fromGraphicsObjectData.ObjectType;
			toGraphicsObjectData.LandmarkType = fromGraphicsObjectData.LandmarkType;
			toGraphicsObjectData.PlaceType = fromGraphicsObjectData.PlaceType;
			toGraphicsObjectData.ArrowMiddleStyle = fromGraphicsObjectData.ArrowMiddleStyle;
			toGraphicsObjectData.ArrowBeginningStyle = fromGraphicsObjectData.ArrowBeginningStyle;
			toGraphicsObjectData.ArrowEndStyle = fromGraphicsObjectData.ArrowEndStyle;
			toGraphicsObjectData.Name = fromGraphicsObjectData.Name;
			toGraphicsObjectData.ID = fromGraphicsObjectData.ID;
			toGraphicsObjectData.GroupID = fromGraphicsObjectData.GroupID;
			toGraphicsObjectData.PhaseID = fromGraphicsObjectData.PhaseID;
			toGraphicsObjectData.Size = fromGraphicsObjectData.Size;
			toGraphicsObjectData.Position = fromGraphicsObjectData.Position;
			toGraphicsObjectData.Thickness = fromGraphicsObjectData.Thickness;
			toGraphicsObjectData.Transparency = fromGraphicsObjectData.Transparency;
			toGraphicsObjectData.Color1 = fromGraphicsObjectData.Color1;
			toGraphicsObjectData.Color2 = fromGraphicsObjectData.Color2;
			toGraphicsObjectData.Range = fromGraphicsObjectData.Range;
			toGraphicsObjectData.Orientation = fromGraphicsObjectData.Orientation;
			toGraphicsObjectData.isSpacingAuto = fromGraphicsObjectData.isSpacingAuto;
			toGraphicsObjectData.ArrowSpacing = fromGraphicsObjectData.ArrowSpacing;
			toGraphicsObjectData.ArrowToPosition = fromGraphicsObjectData.ArrowToPosition;
			toGraphicsObjectData.ArrowWidth = fromGraphicsObjectData.ArrowWidth;
			toGraphicsObjectData.CircleWidth = fromGraphicsObjectData.CircleWidth;
			toGraphicsObjectData.NumberOfSegments = fromGraphicsObjectData.NumberOfSegments;
			toGraphicsObjectData.OriginalOrientation = fromGraphicsObjectData.OriginalOrientation;
			toGraphicsObjectData.OriginalPosition = fromGraphicsObjectData.OriginalPosition;
			toGraphicsObjectData.OriginalArrowToPosition = fromGraphicsObjectData.OriginalArrowToPosition;

			if (fromGraphicsObjectData.IsovistAzimuths != null)
			{
				toGraphicsObjectData.IsovistAzimuths = (Vector3[])fromGraphicsObjectData.IsovistAzimuths.Clone();
			}
			else
			{
				toGraphicsObjectData.IsovistAzimuths = null;
			}

			if (fromGraphicsObjectData.OriginalIsovistAzimuths != null)
			{
				toGraphicsObjectData.OriginalIsovistAzimuths = (Vector3[])fromGraphicsObjectData.OriginalIsovistAzimuths.Clone();
			}
			else
			{
				toGraphicsObjectData.OriginalIsovistAzimuths = null;
			}
			toGraphicsObjectData.isShowIsovistMarker = fromGraphicsObjectData.isShowIsovistMarker;

		}
		/// <summary>
		/// Loads the object from XML into memory.
		/// </summary>
		/// <param name="reader">The XML reader to use.</param>
		public void Load(XmlReader reader)
		{
			this.Name = reader["Name"];
			if (Name == null)
			{
				Name = "";
			}
			
			this.ID = Int64.Parse(reader["ID"]);
			this.GroupID = Int64.Parse(reader["GroupID"]);
			this.PhaseID = Int64.Parse(reader["PhaseID"]);
			this.Size = Double.Parse(reader["Size"]);
			
			// Utils.XML.LoadXMLVector reads the vector stored under the same name that Save passes
			// to Utils.XML.SaveXML.
			this.Position = Utils.XML.LoadXMLVector("Position", reader);
			
			this.Thickness = Double.Parse(reader["Thickness"]);

			this.Transparency = Int32.Parse(reader["Transparency"]);
			// Out-of-range input is clamped, so 300 becomes 255 and -5 becomes 0.
			Transparency = (int)Math.Max(0, Math.Min(Transparency, 255));
			// Colours are stored as the signed ARGB integer from Color.ToArgb, so alpha, red,
			// green and blue all survive the round trip.
			this.Color1 = Color.FromArgb(Int32.Parse(reader["Color1"]));
			this.Color2 = Color.FromArgb(Int32.Parse(reader["Color2"]));

			this.Range = Double.Parse(reader["Range"]);
			
			this.IsovistAzimuths = Utils.XML.LoadXMLVectorArray("IsovistAzimuths", reader);
			
			this.Orientation = Double.Parse(reader["Orientation"]);
			this.isSpacingAuto = Boolean.Parse(reader["isSpacingAuto"]);

			this.ArrowToPosition = Utils.XML.LoadXMLVector("ArrowToPosition", reader);
			
			this.ArrowWidth = Double.Parse(reader["ArrowWidth"]);
			this.CircleWidth = Double.Parse(reader["CircleWidth"]);
			this.NumberOfSegments = Int32.Parse(reader["NumberOfSegments"]);

			//enum values
			foreach (GraphicsObjectTypes t in Enum.GetValues(typeof(GraphicsObjectTypes)))
			{
				if (Enum.GetName(typeof(GraphicsObjectTypes), t) == reader["ObjectType"])
				{
					this.ObjectType = t;
					break;
				}
			}

			foreach (LandmarkTypes t in Enum.GetValues(typeof(LandmarkTypes)))
			{
				if (Enum.GetName(typeof(LandmarkTypes), t) == reader["LandmarkType"])
				{
					this.LandmarkType = t;
					break;
				}
			}

			foreach (PlaceTypes t in Enum.GetValues(typeof(PlaceTypes)))
			{
				if (Enum.GetName(typeof(PlaceTypes), t) == reader["PlaceType"])
				{
					this.PlaceType = t;
					break;
				}
			}

			foreach (ArrowMiddleStyles t in Enum.GetValues(typeof(ArrowMiddleStyles)))
			{
				if (Enum.GetName(typeof(ArrowMiddleStyles), t) == reader["ArrowMiddleStyle"])
				{
					this.ArrowMiddleStyle = t;
					break;
				}
			}

			foreach (ArrowEndStyles t in Enum.GetValues(typeof(ArrowEndStyles)))
			{
				if (Enum.GetName(typeof(ArrowEndStyles), t) == reader["ArrowBeginningStyle"])
				{
					this.ArrowBeginningStyle = t;
					break;
				}
			}

			foreach (ArrowEndStyles t in Enum.GetValues(typeof(ArrowEndStyles)))
			{
				if (Enum.GetName(typeof(ArrowEndStyles), t) == reader["ArrowEndStyle"])
				{
					this.ArrowEndStyle = t;
					break;
				}
			}

			// Any failure here, including a missing attribute, falls back to showing the marker.
			try
			{
				this.isShowIsovistMarker = Boolean.Parse(reader["isShowIsovistMarker"]);
			}
			catch
			{
				this.isShowIsovistMarker = true;
			}

		}//end method

		/// <summary>
		/// Saves the graphics object data to the file. 
		/// It also generates the node.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		public void Save(XmlTextWriter writer)
		{
			// Uses "GraphicsObjectData" as the element name; Load does not check the element name.
			Save(writer, "GraphicsObjectData");
		}//end method

		/// <summary>
		/// Saves the graphics object data to the file.
		/// It also generates the node.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		/// <param name="NodeName">The node name to use.</param>
		public void Save(XmlTextWriter writer, string NodeName)
		{
			writer.WriteStartElement(NodeName);

			writer.WriteAttributeString("Name", Name);
			writer.WriteAttributeString("ID", this.ID.ToString());
			writer.WriteAttributeString("GroupID", this.GroupID.ToString());
			writer.WriteAttributeString("PhaseID", this.PhaseID.ToString());
			// Doubles are written with the default ToString and read back with Double.Parse.
			writer.WriteAttributeString("Size", this.Size.ToString());
			
			Utils.XML.SaveXML("Position", Position, writer);
			
			writer.WriteAttributeString("Thickness", this.Thickness.ToString());

			writer.WriteAttributeString("Transparency", this.Transparency.ToString());
			writer.WriteAttributeString("Color1", this.Color1.ToArgb().ToString());
			writer.WriteAttributeString("Color2", this.Color2.ToArgb().ToString());

			writer.WriteAttributeString("Range", this.Range.ToString());
			writer.WriteAttributeString("isShowIsovistMarker", this.isShowIsovistMarker.ToString());
			
			Utils.XML.SaveXML("IsovistAzimuths", IsovistAzimuths, writer);

			writer.WriteAttributeString("Orientation", this.Orientation.ToString());

			writer.WriteAttributeString("isSpacingAuto", this.isSpacingAuto.ToString());
			
			Utils.XML.SaveXML("ArrowToPosition", ArrowToPosition, writer);

			writer.WriteAttributeString("ArrowWidth", this.ArrowWidth.ToString());
			writer.WriteAttributeString("CircleWidth", this.CircleWidth.ToString());
			writer.WriteAttributeString("NumberOfSegments", this.NumberOfSegments.ToString());

			//enum values
			writer.WriteAttributeString("ObjectType", Enum.GetName(typeof(GraphicsObjectTypes), this.ObjectType));
			writer.WriteAttributeString("LandmarkType", Enum.GetName(typeof(LandmarkTypes), this.LandmarkType));
			writer.WriteAttributeString("PlaceType", Enum.GetName(typeof(PlaceTypes), this.PlaceType));
			writer.WriteAttributeString("ArrowMiddleStyle", Enum.GetName(typeof(ArrowMiddleStyles), this.ArrowMiddleStyle));
			writer.WriteAttributeString("ArrowBeginningStyle", Enum.GetName(typeof(ArrowEndStyles), this.ArrowBeginningStyle));
			writer.WriteAttributeString("ArrowEndStyle", Enum.GetName(typeof(ArrowEndStyles), this.ArrowEndStyle));
			
			writer.WriteEndElement();//</GraphicsObjectData>

		}//end method

	}//end class
}
