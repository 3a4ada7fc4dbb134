/*
 * Writes a stacked text header for a route into a rectangle: the route name centred in bold, then
 * the left and right building names, then left and right compass labels, each row below the last.
 * The font size depends on the rectangle's width, and a side-by-side row that does not fit is
 * skipped without moving later rows down.
 */
using System;
using System.Drawing;



using TorraVia.DataStructures.Routes;




namespace TorraVia.Diagrams.StreetscapePro
{
	internal class TitleView
	{
		private Pen aPen = new Pen(Color.Black,2);
		private Pen aPen1 = new Pen(Color.Black,1);

		Font FontMedium = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
		Font FontSmall = new System.Drawing.Font("Microsoft Sans Serif", 7F);


		public bool Visible = true;
		public bool DrawTitle = true;

		public bool DrawBuildingTitles = true;
		public bool DrawBuildingOrientation = true;

		public TitleView()
			{
			}

		public void Draw(RouteData aRoute, Graphics g, Rectangle DrawingRectangle)
			{
			// Y advances by each drawn row's height plus one pixel.
			int Y = DrawingRectangle.Top;
			Font base_font = this.FontMedium;
			// Rectangles narrower than 200 px use the 7 pt font instead of 8.25 pt.
			if (DrawingRectangle.Width < 200)
				{
				base_font = this.FontSmall;
				}
			// A bold font is made on each call from the chosen size and disposed at the end.
			Font boldfont = new System.Drawing.Font(base_font.FontFamily, base_font.Size, System.Drawing.FontStyle.Bold);


			SizeF LeftSize;
			SizeF RightSize;

			if (this.DrawTitle == true)
				{
				LeftSize = g.MeasureString(aRoute.Name,boldfont);
				// The name is centred as X + W/2 − textWidth/2; for example, X=10, W=300 and a 100
				// px name start at 10+150−50=110.
				g.DrawString(aRoute.Name, boldfont,Brushes.Black,(int)(DrawingRectangle.X+DrawingRectangle.Width/2.0-LeftSize.Width/2.0),Y);
				Y += (int)LeftSize.Height+1;
				}

			if (this.DrawBuildingTitles == true)
				{
				LeftSize = g.MeasureString(aRoute.leftSide.statBuildingName,base_font);
				RightSize = g.MeasureString(aRoute.rightSide.statBuildingName,base_font);
				// The row is drawn only when both texts together are narrower than the rectangle;
				// otherwise Y is left unchanged.
				if (LeftSize.Width+RightSize.Width<DrawingRectangle.Width)
					{
					g.DrawString(aRoute.leftSide.statBuildingName,base_font,Brushes.Black,DrawingRectangle.Left,Y);
					g.DrawString(aRoute.rightSide.statBuildingName,base_font,Brushes.Black,DrawingRectangle.Right-RightSize.Width,Y);
					Y = Y + 1+(int)Math.Max(LeftSize.Height,RightSize.Height);
					}
				}


			if (this.DrawBuildingOrientation==true)
				{
				// The labels use the route orientation minus and plus 90, so they name the
				// directions at right angles to the route.
				string aLeftString = Utils.GetStringFromOrientation(aRoute.Orientation-90);
				string aRightString = Utils.GetStringFromOrientation(aRoute.Orientation+90);
				LeftSize = g.MeasureString(aLeftString,base_font);
				RightSize = g.MeasureString(aRightString,base_font);
				if (LeftSize.Width+RightSize.Width<DrawingRectangle.Width)
					{
				
					g.DrawString(aLeftString,base_font,Brushes.Black,DrawingRectangle.Left,Y);
					// The right label sits 5 px in from the right edge.
					g.DrawString(aRightString,base_font,Brushes.Black,DrawingRectangle.Right-RightSize.Width-5,Y);
					Y = Y + 1+(int)Math.Max(LeftSize.Height,RightSize.Height);
					
					}
				}

			boldfont.Dispose();
			}
	
		}
	}
