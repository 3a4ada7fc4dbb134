/*
 * Draws a vertical section through the plan along the line from SectionFromPosition to
 * SectionToPosition: block outlines, route cross-sections and nearby trees, with an optional scale
 * bar and status text. The static CompileElementSegmentCollection intersects that line with the
 * data, merges overlapping spans and returns segments plus tree inserts; drawing reads them from
 * the public ElementSegments and Trees fields. RedrawControl stores the data and page settings
 * that later OnPaint calls reuse, and isPrintPreview chooses the normal view or the page preview.
 * Both paths render into one shared offscreen bitmap that is then copied to the target graphics.
 * Pan and zoom change the centre point and scale held by aSectionView.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using TorraVia.Utils;
using System.Drawing;
using System.Drawing.Printing;
using TorraVia.DataStructures;
using SharpDX;
using TorraVia.DataStructures.Blocks;
using TorraVia.DataStructures.Routes;
using TorraVia.DataStructures.RouteObjects;
using TorraVia.Diagrams.Plan;
using System.Drawing.Drawing2D;
using Rectangle = System.Drawing.Rectangle;

namespace TorraVia.Diagrams.Section
{
	public class SectionControl : System.Windows.Forms.Control
	{
		
#region "Member Variables"
		/// <summary>
		/// Chooses the drawing path in OnPaint and both RedrawControl overloads: true draws the
		/// page preview, false the plain section.
		/// </summary>
		public bool isPrintPreview = false;
		public PageSettings PageSettings = new PageSettings();

		/// <summary>
		/// Shared by DrawOffScreen and DrawPrintPreview and recreated whenever the requested size
		/// differs from its current size.
		/// </summary>
		private System.Drawing.Bitmap OffscreenBitmap ;
		
		public ElementSegmentCollection ElementSegments;
		public TreeInsertCollection Trees;
		public SectionView aSectionView;
		
        /// <summary>
        /// Set by RedrawControl; stays null until the first call, so pan and zoom do nothing before
        /// then and the print preview draws nothing.
        /// </summary>
        private TorraVia.DataStructures.MainDataStructure l_mainData;
		private System.Drawing.Pen ZoomRectanglePen;
		private ScaleView aScaleView ;
		private string l_statusString = "";
		/// <summary>
		/// Cached by the five-argument RedrawControl so the one-argument overload and OnPaint can
		/// repeat the last preview layout.
		/// </summary>
		private PaperSize l_PaperSize;
		private Rectangle l_PageBounds;
		private Margins l_PageMargins;
		private bool l_isLandscape;
        private bool l_isImperial;
#endregion
#region "Structures/Constructors"
		/// <summary>
		/// One horizontal span where the section line crosses a block or a route section, with the
		/// heights at its two ends; BlockID or RouteID is -1 for the kind it is not.
		/// </summary>
		public struct ElementSegment
		{
			public  Vector3 fromPosition, toPosition;
			public	long BlockID;
			public  long RouteID;
			/// <summary>
			/// Index of the route section that produced the span, or -1 for blocks, routes without
			/// sections and spans in the trail-off zone.
			/// </summary>
			public int iRouteSectionIndex;
			public float HeightFrom, HeightTo;
			/// <summary>
			/// Set only for spans that cross a route section within its length; left at zero in all
			/// other cases.
			/// </summary>
			public float HeightRouteSeciton;
		}
		public class ElementSegmentCollection : System.Collections.CollectionBase
		{
			public ElementSegment this [int i]
			{
				get { return (ElementSegment)(List[i]);} 
				set { List[i] = value;}
			}
			public void Add(ElementSegment aElementSegment)
			{
				List.Add(aElementSegment);
			}
		}

		/// <summary>
		/// A tree close enough to the section line to be drawn in it.
		/// </summary>
		public struct TreeInsert
		{
			/// <summary>
			/// The foot of the tree projected onto the section line in plan, with the tree's own Z
			/// kept.
			/// </summary>
			public Vector3 TreePosition;
			/// <summary>
			/// Index of the source tree in mainData.Trees.
			/// </summary>
			public int TreeIndex;
			public TreeData aTree;
		}
		public class TreeInsertCollection : CollectionBase
		{
			public TreeInsert this [int i]
			{
				get { return (TreeInsert)(List[i] );} 
				set { List[i] = value;}
			}
			public void Add(TreeInsert aTreeInsert)
			{
				List.Add(aTreeInsert);
			}
		}
		
		
		
#region "Constructors and Destructors"
		public SectionControl()
		{
			ElementSegments = new ElementSegmentCollection();
			Trees = new TreeInsertCollection();
			aSectionView = new SectionView();
			aScaleView = new ScaleView();
			//Set styles
			SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
			SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(System.Windows.Forms.ControlStyles.Opaque, true);
			// Resizing does not invalidate the control on its own; a repaint has to be asked for.
			SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, false);
			
			//Set specific item
			ZoomRectanglePen = new System.Drawing.Pen(System.Drawing.Brushes.Black);
			ZoomRectanglePen.DashStyle = DashStyle.Dash;
		}
#endregion
#region "Exposed properties"
		public float DrawingScale
		{
			get{ return aSectionView.DrawingScale;}
			set{aSectionView.DrawingScale = value;}
		}

		public Vector3 PointMiddleWorld
		{
			get { return aSectionView.PointMiddleWorld;}
			set { aSectionView.PointMiddleWorld = value;}
        }
        public bool isImperial
        {
            get { return l_isImperial;}
            set { l_isImperial = value;}
        }
        public string StatusString
		{
			get{return l_statusString;}
			// Invalidate makes OnPaint run again so the new text is drawn at the top-left corner.
			set{l_statusString = value; this.Invalidate();}
		}
#endregion
#endregion
		/// <summary>
		/// Returns an empty collection and an empty Trees when the from and to positions are equal.
		/// Otherwise it gathers block spans, then route spans, then turns every span so it runs
		/// along the section direction, merges overlaps, and last collects trees.
		/// </summary>
		public static ElementSegmentCollection CompileElementSegmentCollection(TorraVia.DataStructures.MainDataStructure mainData, out TreeInsertCollection Trees)
		{
            ArrayList ECollection = new ArrayList();
            ArrayList TCollection = new ArrayList();
			float dScale1 = 0, dScale2 = 0;
			Vector3[] unsortedSegmentPositions;
			float[] distances;
			Vector3 p1, p2, iPoint;
			ElementSegment aSegment, tSegment;
			ElementSegmentCollection aSegmentCollection = new ElementSegmentCollection();
			Trees = new TreeInsertCollection();
			
			aSegmentCollection.Clear();
			if(mainData.Settings.SectionSettings.SectionToPosition == mainData.Settings.SectionSettings.SectionFromPosition)
			{
				//-Do nothing
			}
			else
			{
                // sU is left unnormalised; every projection below is a dot product with it, so all
                // are scaled by the same length and their order still holds.
                Vector3 sU = Vector3.Subtract(mainData.Settings.SectionSettings.SectionToPosition, mainData.Settings.SectionSettings.SectionFromPosition);
				sU.Z = 0;
				int i, j;
				Vector3 temp, temp1, temp2, iFrom, iTo, leftFar, rightFar;
				RouteData aRoute;
				bool reRun;
				float ad, dF = 0, dT = 0;
				TreeInsert aTreeInsert;

				//Iterate through each block and each route, calculate intersection points for the cap and axis of the route
				for(i = 0; i <= mainData.Blocks.Count - 1; i++)
				{
					ECollection.Clear();
					TCollection.Clear();
					if( mainData.Blocks[i].OutsideCornerPoints != null)
					{
						// Each outline edge runs from corner j to corner j+1, and the last edge
						// wraps back to corner 0 to close the polygon.
						for(j = 0; j <= mainData.Blocks[i].OutsideCornerPoints.Length - 1; j++)
						{
							p1 = mainData.Blocks[i].OutsideCornerPoints[j];
							if(j < mainData.Blocks[i].OutsideCornerPoints.Length - 1)
							{
								p2 =  mainData.Blocks[i].OutsideCornerPoints[j + 1];
							}
							else
							{
								p2 = mainData.Blocks[i].OutsideCornerPoints[0];
							}
							try
							{
								iPoint = Intersections.GetIntersection2D(mainData.Settings.SectionSettings.SectionFromPosition, sU, p1, Vector3.Subtract(p2, p1), out dScale1, out dScale2);
								// dScale2 in 0..1 keeps only crossings on the edge itself; Z is
								// then interpolated along the edge, e.g. dScale2 0.25 between Z 10
								// and 14 gives 11, and dScale1 is kept as the sort key along the
								// section line.
								if(dScale2 >= 0 && dScale2 <= 1)
								{
									iPoint.Z = p1.Z * (1 - dScale2) + dScale2 * p2.Z;
									ECollection.Add(iPoint);
									TCollection.Add(dScale1);
								}
								
							}
							catch  //-Parallel line, no intersect exception
							{
							}
						}
					}
					
					// Perimeter blocks also have inner rings (courtyards), and their crossings go
					// into the same lists as the outer outline.
					if(mainData.Blocks[i].Type == BlockData.BlockTypes.PerimeterTerraced || mainData.Blocks[i].Type == BlockData.BlockTypes.PerimeterMixedUse)
					{
						if (mainData.Blocks[i].InsideCornerPointsArray != null)
						{
							for(int u = 0; u <= mainData.Blocks[i].InsideCornerPointsArray.GetLength(0) - 1; u++)
							{
								if(mainData.Blocks[i].InsideCornerPointsArray[u] != null)
								{
									for(j = 0; j <= mainData.Blocks[i].InsideCornerPointsArray[u].Length - 1; j++)
									{
										p1 = mainData.Blocks[i].InsideCornerPointsArray[u][j];
										if(j < mainData.Blocks[i].InsideCornerPointsArray[u].Length - 1)
										{
											p2 =  mainData.Blocks[i].InsideCornerPointsArray[u][j + 1];
										}
										else
										{
											p2 = mainData.Blocks[i].InsideCornerPointsArray[u][0];
										}
										try
										{
											iPoint = Intersections.GetIntersection2D(mainData.Settings.SectionSettings.SectionFromPosition, sU, p1, Vector3.Subtract(p2, p1), out dScale1, out dScale2);
											if(dScale2 >= 0 && dScale2 <= 1)
											{
												iPoint.Z = p1.Z * (1 - dScale2) + dScale2 * p2.Z;
												ECollection.Add(iPoint);
												TCollection.Add(dScale1);
											}
										}
											
										catch //-Parallel line, no intersect exception
										{
										}
									}
								}
							}
						}
					}
					if(ECollection.Count > 0)
					{
						unsortedSegmentPositions = new Vector3[ECollection.Count];
						distances = new float[ECollection.Count];
						for(int i2 = 0; i2 <= ECollection.Count - 1; i2++)
						{
							unsortedSegmentPositions[i2] = (Vector3)ECollection[i2];
							distances[i2] = (float)TCollection[i2];
						}
						// Sorts the crossings by their position along the section line, moving
						// each point together with its key.
						Array.Sort(distances, unsortedSegmentPositions);
						// Crossings are taken in pairs (0-1, 2-3, ...), entry then exit, since j
						// also steps inside the body; with an odd count the last point is left
						// unpaired.
						for(j = 0;  j <= ECollection.Count - 1; j++)
						{
							if(j < ECollection.Count - 1)
							{
								aSegment = new ElementSegment();
								aSegment.fromPosition = unsortedSegmentPositions[j];
								aSegment.toPosition = unsortedSegmentPositions[j + 1];
								aSegment.BlockID = mainData.Blocks[i].ID;
								aSegment.RouteID = -1;
								if(mainData.Blocks[i].Type != BlockData.BlockTypes.OpenSpace)
								{
									// Built blocks are drawn flat at the top of their highest
									// floor. Open space follows the fixed base level
									// if one is set, and the terrain heights at the crossings
									// otherwise.
									aSegment.HeightFrom = aSegment.HeightTo = mainData.Blocks[i].GetIndexedFloorTopHeight(mainData.Blocks[i].NumberOfFloors - 1);
								}
								else if(mainData.Blocks[i].isFixedBase)
								{
									aSegment.HeightFrom = aSegment.HeightTo = mainData.Blocks[i].FixedBaseLevel;
								}
								else
								{
									aSegment.HeightFrom = unsortedSegmentPositions[j].Z;
									aSegment.HeightTo = unsortedSegmentPositions[j + 1].Z;
								}
								aSegment.iRouteSectionIndex = -1;
								aSegmentCollection.Add(aSegment);
								if(mainData.Blocks[i].Type == BlockData.BlockTypes.PerimeterTerraced || mainData.Blocks[i].Type == BlockData.BlockTypes.PerimeterMixedUse)
								{
									// For perimeter blocks, the gap between this pair's
									// exit and the next pair's entry is added at floor-base height
									// as well, but only when its midpoint lies inside the block.
									// For example, with points at 0, 2, 5 and 7, the span 2..5 is
									// tested at its midpoint, 3.5.
									if(j < ECollection.Count - 2)
									{
										temp = Vector3.Multiply(Vector3.Add(unsortedSegmentPositions[j + 1],unsortedSegmentPositions[j + 2]), 0.5f);
										if(mainData.Blocks[i].PointLiesInside(temp))
										{
											aSegment = new ElementSegment();
											aSegment.fromPosition = unsortedSegmentPositions[j + 1];
											aSegment.toPosition = unsortedSegmentPositions[j + 2];
											aSegment.BlockID = mainData.Blocks[i].ID;
											aSegment.RouteID = -1;
											aSegment.HeightTo = aSegment.HeightFrom = mainData.Blocks[i].GetIndexedFloorBaseHeight(0);
											aSegment.iRouteSectionIndex = -1;
											aSegmentCollection.Add(aSegment);
										}
									}
								}
								// This second step of j moves the loop on to the next entry and
								// exit pair.
								j++;
							}
						}
					}
				}
				
				for(i = 0; i <= mainData.Routes.Count - 1; i++)
				{
					aRoute = (RouteData)mainData.Routes[i];
					// A route with no sections gives a zero-length span at its crossing point,
					// marking where the route meets the line.
					if(aRoute.Count == 0)
					{
						try
						{
							iPoint = Intersections.GetIntersection2D(mainData.Settings.SectionSettings.SectionFromPosition, sU, aRoute.fromPosition, Vector3.Subtract(aRoute.toPosition, aRoute.fromPosition), out dScale1, out dScale2);
							if(dScale2 >= 0 && dScale2 <= 1)
							{
								iPoint.Z = aRoute.fromPosition.Z * (1 - dScale2) + aRoute.toPosition.Z * dScale2;
							}
							aSegment = new ElementSegment();
							aSegment.fromPosition = iPoint;
							aSegment.toPosition = iPoint;
							aSegment.BlockID = -1;
							aSegment.RouteID = aRoute.ID;
							aSegment.HeightFrom = aSegment.HeightTo = iPoint.Z;
							aSegment.iRouteSectionIndex = -1;
							aSegmentCollection.Add(aSegment);
						}
						catch
						{
							
						}
					}
					else
					{
						// Unit plan direction of the route, so the dF and dT distances below are
						// in world units along the route edges.
						temp = Vector3.Subtract(aRoute.toPosition, aRoute.fromPosition);
                        temp.Z = 0;
                        temp.Normalize();

						for(j = 0; j <= aRoute.Count - 1; j++)
						{
							// Section j's left and right edges are offset from the trail-off
							// points by XLeft and XRight across the route; ad is the length of the
							// left edge.
							leftFar = Vector3.Add(aRoute.FromTrailoffPoint, Vector3.Multiply(aRoute.TransverseUnitVector,aRoute.XLeft(j)));
							rightFar = Vector3.Add(aRoute.FromTrailoffPoint, Vector3.Multiply(aRoute.TransverseUnitVector,aRoute.XRight(j)));
							temp1 = Vector3.Add(aRoute.ToTrailoffPoint, Vector3.Multiply(aRoute.TransverseUnitVector,aRoute.XLeft(j)));
							temp2 = Vector3.Add(aRoute.ToTrailoffPoint, Vector3.Multiply(aRoute.TransverseUnitVector,aRoute.XRight(j)));
							
							ad = Distances.Length2D(Vector3.Subtract(temp1, leftFar));
							try
							{
								iFrom = Intersections.GetIntersection2D(mainData.Settings.SectionSettings.SectionFromPosition, sU, leftFar, temp , out dScale1, out dF);
								iTo = Intersections.GetIntersection2D(mainData.Settings.SectionSettings.SectionFromPosition, sU, rightFar, temp , out dScale1, out dT);
								// Both edges crossed within their length: heights are interpolated
								// between the route end heights by the fraction along the route,
								// e.g. ad 50 and dF 10 give 0.8 of the from height plus 0.2 of the
								// to height.
								if(dF >= 0 && dF <= ad && dT >= 0 && dT <= ad && ad > 0)
								{
									aSegment = new ElementSegment();
									aSegment.fromPosition = iFrom;
									aSegment.toPosition = iTo;
									aSegment.BlockID = -1;
									aSegment.RouteID = aRoute.ID;
									aSegment.HeightFrom = aRoute.fromPosition.Z * (1 - dF / ad) + aRoute.toPosition.Z * dF / ad;
									aSegment.HeightTo = aRoute.fromPosition.Z * (1 - dT / ad) + aRoute.toPosition.Z * dT / ad;
									aSegment.HeightRouteSeciton = aRoute[j].Height;
									aSegment.iRouteSectionIndex = j;
									aSegmentCollection.Add(aSegment);
								}
								else if(dF >= -2 * aRoute.TrailoffLengthFrom && dF <= ad + 2 * aRoute.TrailoffLengthTo && dT >= -2 * aRoute.TrailoffLengthFrom && dT <= ad + 2 * aRoute.TrailoffLengthTo)
								{
									aSegment = new ElementSegment();
									aSegment.fromPosition = iFrom;
									aSegment.toPosition = iTo;
									aSegment.BlockID = -1;
									aSegment.RouteID = aRoute.ID;
									aSegment.iRouteSectionIndex = -1;
									if(dF <= ad * 0.5)
									{
										aSegment.HeightFrom = aRoute.fromPosition.Z;
									}
									else
									{
										aSegment.HeightFrom = aRoute.toPosition.Z;
									}
									if(dT <= ad * 0.5)
									{
										aSegment.HeightTo = aRoute.fromPosition.Z;
									}
									else
									{
										aSegment.HeightTo = aRoute.toPosition.Z;
									}
									aSegmentCollection.Add(aSegment);
								}
							}
							catch
							{
							}
							
							
						}
					}
				}
				
				// Turns each span so fromPosition has the smaller projection on sU, swapping the
				// heights with the points so each height stays with its end.
				for(i = 0; i <= aSegmentCollection.Count - 1; i++)
				{
					aSegment = (ElementSegment)aSegmentCollection[i];
					dScale2 = Vector3.Dot(sU, Vector3.Subtract(aSegment.fromPosition, mainData.Settings.SectionSettings.SectionFromPosition));
					dScale1 = Vector3.Dot(sU, Vector3.Subtract(aSegment.toPosition, mainData.Settings.SectionSettings.SectionFromPosition));
					if(dScale1 < dScale2)
					{
						iPoint = aSegment.fromPosition;
						aSegment.fromPosition = aSegment.toPosition;
						aSegment.toPosition = iPoint;
						dScale2 = aSegment.HeightFrom;
						aSegment.HeightFrom = aSegment.HeightTo;
						aSegment.HeightTo = dScale2;
					}
					aSegmentCollection[i] = aSegment;
				}

				//-Sort the segments
				do 
				{
					reRun = false;
					for(i = 0; i <= aSegmentCollection.Count - 1; i++)
					{
						aSegment = (ElementSegment)aSegmentCollection[i];
						dF = Vector3.Dot(sU, Vector3.Subtract(aSegment.fromPosition, mainData.Settings.SectionSettings.SectionFromPosition));
						dT = Vector3.Dot(sU, Vector3.Subtract(aSegment.toPosition, mainData.Settings.SectionSettings.SectionFromPosition));
						for(j = 0; j <= aSegmentCollection.Count -1; j++)
						{
							if(i != j)
							{
								
								//-Segments are sorted from fromPosition to toPosition leftmost to rightmost regardless of block
								tSegment = (ElementSegment)aSegmentCollection[j];
								dScale1 = Vector3.Dot(sU, Vector3.Subtract(tSegment.fromPosition, mainData.Settings.SectionSettings.SectionFromPosition));
								dScale2 = Vector3.Dot(sU, Vector3.Subtract(tSegment.toPosition, mainData.Settings.SectionSettings.SectionFromPosition));

								// j starts before i and ends inside it, so i takes j's start.
								if(dScale1 < dF && dScale2 <= dT && dScale2 > dF)
								{
									aSegment.fromPosition = tSegment.fromPosition;
									aSegmentCollection[i] = aSegment;
									aSegmentCollection.RemoveAt(j);
									reRun = true;
									break;
								}
								else if(dScale1 >= dF && dScale2 <= dT)
								{
									aSegmentCollection.RemoveAt(j);
									reRun = true;
									break;
								}
								else if(dScale1 < dT && dScale1 >= dF && dScale2 >= dT)
								{
									aSegment.toPosition = tSegment.toPosition;
									aSegmentCollection[i] = aSegment;
									aSegmentCollection.RemoveAt(j);
									reRun = true;
									break;

								}
								else if(dScale1 <= dF && dScale2 >= dT)
								{
									aSegment.fromPosition = tSegment.fromPosition;
									aSegment.toPosition = tSegment.toPosition;
									aSegmentCollection[i] = aSegment;
									aSegmentCollection.RemoveAt(j);
									reRun = true;
									break;
								}
							}
						}
						// The collection changed size, so indices are no longer valid; leave and
						// start a new pass.
						if(reRun == true)
						{
							break;
						}
					}
				} while(reRun);
				
				Trees.Clear();
				for(i = 0; i <= mainData.Trees.Count - 1; i++)
				{
					// A tree is kept when its plan distance to the section line is at most its
					// Width; dScale2 locates the foot point on the line, which becomes the drawn
					// position.
					if(Distances.PointToLineDistance2D(mainData.Trees[i].Position, mainData.Settings.SectionSettings.SectionFromPosition, sU, out dScale2) <= mainData.Trees[i].Width)
					{
						temp = Vector3.Add(mainData.Settings.SectionSettings.SectionFromPosition, Vector3.Multiply(sU ,dScale2));
						temp.Z = mainData.Trees[i].Position.Z;
						aTreeInsert = new TreeInsert();
						aTreeInsert.aTree = new TreeData();
						aTreeInsert.TreeIndex = i;
						// The inserted tree is a copy, so later changes to it do not touch the
						// entry in mainData.Trees.
						TreeData.Copy(mainData.Trees[i], aTreeInsert.aTree);
						aTreeInsert.TreePosition = temp;
						Trees.Add(aTreeInsert);
					}
				}
			}
			
			return aSegmentCollection;
		}
#region "Public Routines"
#region "Screen Grabs"
		/// <summary>
		/// Pans along the section direction only: dX pixels divided by the scale gives world units,
		/// moved along the unit plan direction; dY is not used.
		/// </summary>
		public void MoveScreen(int dX, int dY)
		{
			Vector3 sU;
			if(l_mainData == null)
			{
				return;
			}
			// A zero-length section line has no direction to pan along.
			if(l_mainData.Settings.SectionSettings.SectionToPosition ==  l_mainData.Settings.SectionSettings.SectionFromPosition)
			{
				return;
			}
			
            sU = Vector3.Subtract(l_mainData.Settings.SectionSettings.SectionToPosition, l_mainData.Settings.SectionSettings.SectionFromPosition);
			sU.Z = 0;
			sU.Normalize();
			aSectionView.PointMiddleWorld.X -= dX * sU.X / aSectionView.DrawingScale; 
            aSectionView.PointMiddleWorld.Y -= dX * sU.Y / aSectionView.DrawingScale;
			using (Graphics g = CreateGraphics()) DrawOffScreen(g, Size, l_mainData );
		}
		
		/// <summary>
		/// Repaints through aSectionView.RefreshOffScreen first, so the dashed outline is drawn
		/// fresh over the view; a width of zero or less draws no outline.
		/// </summary>
		public void DrawZoomRectangle(System.Drawing.Rectangle aZoomRectangle)
		{
			System.Drawing.Graphics g = CreateGraphics();
			
			//Refresh bitmap
			aSectionView.RefreshOffScreen(g);
			
			//Draw rectangle
			if(aZoomRectangle.Width > 0)
			{
				g.DrawRectangle(ZoomRectanglePen, aZoomRectangle);
			}
			g.Dispose();
		}
		
		/// <summary>
		/// Only the rectangle's horizontal extent is used. Its left and right pixel edges, measured
		/// from the control's centre, become world points along the section direction; the new
		/// centre is their midpoint and the scale grows by control width over rectangle width, e.g.
		/// 800 over 200 makes it four times larger.
		/// </summary>
		public void ZoomToRectangle(System.Drawing.Rectangle aZoomRectangle)
		{
			System.Drawing.Graphics g = CreateGraphics();
			Vector3 sU;
			float ldXDistance, rdXDistance, ltdXDistance, rtdXDistance;

			// A rectangle of zero width or height, such as a click without a drag, only repaints
			// the view.
			if((aZoomRectangle.Width == 0|| aZoomRectangle.Height == 0))
			{
				
				aSectionView.RefreshOffScreen(g);
				g.Dispose();
				return;
			}
			
			if(l_mainData != null)
			{
				if (l_mainData.Settings.SectionSettings.SectionToPosition != l_mainData.Settings.SectionSettings.SectionFromPosition)
				{
                    sU = Vector3.Subtract(l_mainData.Settings.SectionSettings.SectionToPosition, l_mainData.Settings.SectionSettings.SectionFromPosition);
					sU.Z = 0;
					sU.Normalize();
					ldXDistance = aSectionView.PointMiddleWorld.X + ((float)aZoomRectangle.Left - Width * 0.5f) * sU.X / aSectionView.DrawingScale;
					ltdXDistance = aSectionView.PointMiddleWorld.Y + ((float)aZoomRectangle.Left - Width * 0.5f) * sU.Y / aSectionView.DrawingScale;
					rdXDistance = aSectionView.PointMiddleWorld.X + ((float)aZoomRectangle.Right - Width *  0.5f) * sU.X / aSectionView.DrawingScale;
					rtdXDistance = aSectionView.PointMiddleWorld.Y + ((float)aZoomRectangle.Right - Width * 0.5f) * sU.Y / aSectionView.DrawingScale;
					aSectionView.PointMiddleWorld = new Vector3((ldXDistance + rdXDistance) * 0.5f, (ltdXDistance + rtdXDistance) * 0.5f, 0);
					aSectionView.DrawingScale = aSectionView.DrawingScale * Width / (float)aZoomRectangle.Width;
				}
			}
			
			DrawOffScreen(g, Size, l_mainData );

			g.Dispose();
		}
		
		/// <summary>
		/// Renders at any size through the shared offscreen bitmap, which is resized to match, then
		/// copied into a new bitmap that the caller owns and must dispose.
		/// </summary>
		public System.Drawing.Bitmap GetBitmap(int BitmapWidth, int BitmapHeight, TorraVia.DataStructures.MainDataStructure mainData)
		{
			
			System.Drawing.Bitmap aBitMap;
			aBitMap = new System.Drawing.Bitmap(BitmapWidth, BitmapHeight);
			System.Drawing.Graphics aGraphics = Graphics.FromImage(aBitMap);
			
			DrawOffScreen(aGraphics, new System.Drawing.Size(BitmapWidth,BitmapHeight), mainData);
			
			aGraphics.Dispose();

			return aBitMap;
		}
#endregion

#region "Redraw Control"
		/// <summary>
		/// Stores the data and page settings for later OnPaint and one-argument calls, then draws
		/// at once on the control's own graphics.
		/// </summary>
		public void RedrawControl(TorraVia.DataStructures.MainDataStructure mainData, PaperSize PaperSize, Rectangle PageBounds, Margins PageMargins, bool isLandscape)
		{
			l_mainData = mainData;
            l_PageBounds = PageBounds;
			l_PageMargins = PageMargins;
			l_isLandscape = isLandscape;
			l_PaperSize = PaperSize;
			
			if(isPrintPreview)
			{
				using (Graphics g = CreateGraphics()) DrawPrintPreview(g, Size, l_mainData, l_PaperSize, l_PageBounds, l_PageMargins, l_isLandscape);
			}
			else
			{
				using (Graphics g = CreateGraphics()) DrawOffScreen(g, Size, l_mainData );
			}
			
		}
		
		/// <summary>
		/// Reuses the page settings stored by the last five-argument call; before any such call
		/// they hold their defaults.
		/// </summary>
		public void RedrawControl(TorraVia.DataStructures.MainDataStructure mainData)
		{
			l_mainData = mainData;		
			if(isPrintPreview)
			{
				using (Graphics g = CreateGraphics()) DrawPrintPreview(g, Size, l_mainData, l_PaperSize, l_PageBounds, l_PageMargins, l_isLandscape);
			}
			else
			{
				using (Graphics g = CreateGraphics()) DrawOffScreen(g, Size, l_mainData );
			}
		}
#endregion
#endregion
#region "Protected Routines"
		/// <summary>
		/// Draws straight to the paint graphics through the same path RedrawControl uses, so a
		/// repaint shows the last stored data.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			if(isPrintPreview)
			{
				DrawPrintPreview(g, Size, l_mainData, l_PaperSize, l_PageBounds, l_PageMargins, l_isLandscape);
			}
			else
			{
				DrawOffScreen(g, Size, l_mainData );
			}
			
		}
#endregion
#region "Private Routines"
		/// <summary>
		/// Draws even with null mainData, passing it on to aSectionView.DrawOffScreen; only a
		/// non-positive size returns early.
		/// </summary>
		private void DrawOffScreen(Graphics g, Size DrawingSize, TorraVia.DataStructures.MainDataStructure mainData)
		{
			if(DrawingSize.Width <= 0|| DrawingSize.Height <= 0)
			{
				return;
			}

			if(OffscreenBitmap == null)
			{
				OffscreenBitmap = new System.Drawing.Bitmap(DrawingSize.Width,DrawingSize.Height);
			}
			
			if(OffscreenBitmap.Width != DrawingSize.Width || OffscreenBitmap.Height != DrawingSize.Height)
			{
				OffscreenBitmap.Dispose();
				OffscreenBitmap = new System.Drawing.Bitmap(DrawingSize.Width,DrawingSize.Height);
			}
			
			System.Drawing.Graphics MemoryGraphics = System.Drawing.Graphics.FromImage(OffscreenBitmap);
			aSectionView.DrawOffScreen(MemoryGraphics, new System.Drawing.Rectangle(0,0,DrawingSize.Width,DrawingSize.Height), ElementSegments, Trees, mainData);
			
			// The scale bar sits in a 20-pixel strip at the bottom with 5-pixel side margins, so
			// it needs more than 20 pixels of height and 10 of width.
			if(mainData != null && mainData.Settings.SectionSettings.SectionShowScale && DrawingSize.Height > 20 && DrawingSize.Width > 10 && ElementSegments != null && mainData.Settings.SectionSettings.SectionFromPosition != mainData.Settings.SectionSettings.SectionToPosition)
			{
				// World length across the drawing, e.g. 800 pixels at a scale of 4 pixels per unit
				// covers 200 units.
				double worldDistance = DrawingSize.Width/aSectionView.DrawingScale;
				aScaleView.Draw(MemoryGraphics, new System.Drawing.Rectangle(5,DrawingSize.Height - 20, DrawingSize.Width - 10, 20), aSectionView.DrawingScale, worldDistance, l_isImperial);
			}
			
			if(l_statusString != "")
			{
				MemoryGraphics.DrawString(l_statusString, Font, System.Drawing.Brushes.Black, 0,0);
			}
			MemoryGraphics.Dispose();
			// Copying at 1:1 leaves the bitmap size equal to the drawing size, which the resize
			// check above guarantees.
			g.DrawImageUnscaled(OffscreenBitmap, 0, 0);

		}
		
		/// <summary>
		/// Unlike DrawOffScreen it returns early when mainData is null, and it draws no scale bar
		/// or status text of its own.
		/// </summary>
		private void DrawPrintPreview(Graphics g, Size DrawingSize, TorraVia.DataStructures.MainDataStructure mainData, PaperSize PaperSize, Rectangle PageBounds, Margins PageMargins, bool isLandscape)
		{
			if(DrawingSize.Width <= 0|| DrawingSize.Height <= 0 || mainData == null)
			{
				return;
			}
			
			if(OffscreenBitmap == null)
			{
				OffscreenBitmap = new System.Drawing.Bitmap(DrawingSize.Width,DrawingSize.Height);
			}
			
			if(OffscreenBitmap.Width != DrawingSize.Width || OffscreenBitmap.Height != DrawingSize.Height)
			{
				OffscreenBitmap.Dispose();
				OffscreenBitmap = new System.Drawing.Bitmap(DrawingSize.Width,DrawingSize.Height);
				
			}
			
			System.Drawing.Graphics MemoryGraphics = System.Drawing.Graphics.FromImage(OffscreenBitmap);
			aSectionView.DrawPrintPreview(MemoryGraphics, DrawingSize,PaperSize, PageBounds , PageMargins, isLandscape, ElementSegments, Trees, mainData, l_isImperial);
			MemoryGraphics.Dispose();
			g.DrawImageUnscaled(OffscreenBitmap, 0, 0);
		}
#endregion
	}
}
