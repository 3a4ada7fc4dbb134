/*
 * Draws fixed outline pictograms onto a GDI+ Graphics: car and bus outlines from back and front, a
 * tree, and man, woman and child figures. The constructor builds each outline once as a template
 * GraphicsPath in drawing units. It joins polylines through the Add...ToGP helpers, then shifts
 * every shape so that x=0 is its horizontal middle. Each Draw method copies one template into a
 * new path, scales it by DrawingScale, then moves it to XMiddle and YBase, so the templates never
 * change between calls. The tree templates are unit-sized and are stretched on each call to the
 * requested trunk and canopy sizes, with an optional colour fill.
 */
using System;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing;
using TorraVia.DataStructures.RouteObjects;

namespace TorraVia.Diagrams.Section
{
	/// <summary>
	/// Keeps the templates for the life of the instance, so one instance can serve any number of
	/// Draw calls on any Graphics.
	/// </summary>
	public class ObjectsView
	{
		/// <summary>
		/// Each template has its horizontal middle near x=0. The vehicle templates have their
		/// lowest points at y=0 and extend toward negative y, which on a screen's downward y axis
		/// places them above the base line. The figures keep their top at y=0 and are lifted by
		/// their Draw methods instead.
		/// </summary>
		GraphicsPath gpCarBack;
		GraphicsPath gpCarFront;
		GraphicsPath gpBusBack;
		GraphicsPath gpBusFront;
		GraphicsPath gpTreeCanopy;
		GraphicsPath gpTreeTrunk;
		GraphicsPath gpMan;
		GraphicsPath gpWoman;
		GraphicsPath gpChild;

		/// <summary>
		/// Appends PointsToAdd as one open polyline. Every point type is 1, the GDI+ line type, so
		/// consecutive points are joined by straight segments. A shape is closed only by repeating
		/// its first point at the end, as most callers here do. AddPath with connect set to false
		/// starts a new figure, so the polyline is not joined to the previous one. gpSum is changed
		/// in place and also returned, and the constructor ignores the return value.
		/// </summary>
		private GraphicsPath AddPointstoGP(GraphicsPath gpSum, PointF[] PointsToAdd)
		{
			byte[] kinds = new byte[PointsToAdd.Length];
			byte line = (byte)1;
			for (int i = 0; i <= PointsToAdd.Length - 1; i++) { kinds[i] = line; }
			GraphicsPath gpTemp = new GraphicsPath(PointsToAdd, kinds);
			gpSum.AddPath(gpTemp, false);
			return gpSum;
		}

		/// <summary>
		/// Adds an axis-aligned rectangle as a five-point polyline whose last point repeats the
		/// first, so the outline closes. For example, (0.18, 0.04, 0.32, 0.1) gives the corners
		/// (0.18,0.04), (0.5,0.04), (0.5,0.14) and (0.18,0.14).
		/// </summary>
		private GraphicsPath AddRectangleToGP(GraphicsPath gpSum, float Xleft, float Ytop, float Width, float Height)
		{
			byte[] kinds = new byte[5];
			byte line = (byte)1;
			for (int i = 0; i <= 4; i++) { kinds[i] = line; }
			GraphicsPath gpTemp = new GraphicsPath(new PointF[] { new PointF(Xleft, Ytop), new PointF(Xleft + Width, Ytop), new PointF(Xleft + Width, Ytop + Height), new PointF(Xleft, Ytop + Height), new PointF(Xleft, Ytop) }, kinds);
			gpSum.AddPath(gpTemp, false);
			return gpSum;
		}

		/// <summary>
		/// Adds one straight segment from (X1,Y1) to (X2,Y2) as its own figure. It is used for
		/// single strokes that sit between the polylines of the figures.
		/// </summary>
		private GraphicsPath AddLineToGP(GraphicsPath gpSum, float X1, float Y1, float X2, float Y2)
		{
			byte[] kinds = new byte[2];
			byte line = (byte)1;
			for (int i = 0; i <= 1; i++) { kinds[i] = line; }
			GraphicsPath gpTemp = new GraphicsPath(new PointF[] { new PointF(X1, Y1), new PointF(X2, Y2) }, kinds);
			gpSum.AddPath(gpTemp, false);
			return gpSum;
		}

		/// <summary>
		/// Each shape is written as polylines in its own local coordinates. A single translation,
		/// Matrix(1,0,0,1,dx,dy), then moves the shape's reference point to the origin, and the
		/// Draw methods place the shape by relying on that origin.
		/// </summary>
		public ObjectsView()
		{
			//car back
			byte[] kinds;
			// Value 1 is the GDI+ line point type. It is reused below to fill the kinds arrays of
			// the two tree outlines.
			byte line = (byte)1;
			this.gpCarBack = new GraphicsPath();
			PointF[] arrPointF = new PointF[6];
			arrPointF[0] = new PointF(0.17f, 0.89f);
			arrPointF[1] = new PointF(0.17f, 0.6f);
			arrPointF[2] = new PointF(0.37f, 0);
			arrPointF[3] = new PointF(1.72f, 0);
			arrPointF[4] = new PointF(1.92f, 0.6f);
			arrPointF[5] = new PointF(1.92f, 0.89f);
			AddPointstoGP(gpCarBack, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.14f, 0.89f);
			arrPointF[1] = new PointF(1.95f, 0.89f);
			arrPointF[2] = new PointF(1.91f, 1.22f);
			arrPointF[3] = new PointF(0.18f, 1.22f);
			arrPointF[4] = new PointF(0.14f, 0.89f);
			AddPointstoGP(gpCarBack, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.21f, 1.22f);
			arrPointF[1] = new PointF(0.24f, 1.51f);
			arrPointF[2] = new PointF(0.45f, 1.51f);
			arrPointF[3] = new PointF(0.45f, 1.22f);
			AddPointstoGP(gpCarBack, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(1.64f, 1.22f);
			arrPointF[1] = new PointF(1.64f, 1.51f);
			arrPointF[2] = new PointF(1.85f, 1.51f);
			arrPointF[3] = new PointF(1.88f, 1.22f);
			AddPointstoGP(gpCarBack, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.26f, 0.53f);
			arrPointF[1] = new PointF(0.42f, 0.03f);
			arrPointF[2] = new PointF(1.67f, 0.03f);
			arrPointF[3] = new PointF(1.83f, 0.53f);
			arrPointF[4] = new PointF(0.26f, 0.53f);
			AddPointstoGP(gpCarBack, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.68f, 0.67f);
			arrPointF[1] = new PointF(1.41f, 0.67f);
			arrPointF[2] = new PointF(1.41f, 0.83f);
			arrPointF[3] = new PointF(0.68f, 0.83f);
			arrPointF[4] = new PointF(0.68f, 0.67f);
			AddPointstoGP(gpCarBack, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.21f, 0.85f);
			arrPointF[1] = new PointF(0.24f, 0.62f);
			arrPointF[2] = new PointF(0.46f, 0.66f);
			arrPointF[3] = new PointF(0.53f, 0.85f);
			arrPointF[4] = new PointF(0.21f, 0.85f);
			AddPointstoGP(gpCarBack, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(1.56f, 0.85f);
			arrPointF[1] = new PointF(1.63f, 0.66f);
			arrPointF[2] = new PointF(1.85f, 0.62f);
			arrPointF[3] = new PointF(1.88f, 0.85f);
			arrPointF[4] = new PointF(1.56f, 0.85f);
			AddPointstoGP(gpCarBack, arrPointF);
			// These points span x 0.14..1.95 and reach at most y 1.51. Shifting by (-1, -1.51)
			// therefore puts the lowest points on y=0 and the middle near x=0, so the outline
			// occupies y from -1.51 to 0.
			Matrix matrix = new Matrix(1, 0, 0, 1, -1, -1.51f);
			gpCarBack.Transform(matrix);

			//car front
			this.gpCarFront = new GraphicsPath();
			arrPointF = new PointF[7];
			arrPointF[0] = new PointF(0.21f, 0.56f);
			arrPointF[1] = new PointF(0.37f, 0);
			arrPointF[2] = new PointF(1.78f, 0);
			arrPointF[3] = new PointF(1.94f, 0.56f);
			arrPointF[4] = new PointF(1.93f, 1f);
			arrPointF[5] = new PointF(0.22f, 1f);
			arrPointF[6] = new PointF(0.21f, 0.56f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[7];
			arrPointF[0] = new PointF(0.25f, 0.57f);
			arrPointF[1] = new PointF(0.42f, 0.03f);
			arrPointF[2] = new PointF(1.73f, 0.03f);
			arrPointF[3] = new PointF(1.91f, 0.57f);
			arrPointF[4] = new PointF(1.49f, 0.48f);
			arrPointF[5] = new PointF(0.67f, 0.48f);
			arrPointF[6] = new PointF(0.25f, 0.57f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.31f, 1f);
			arrPointF[1] = new PointF(0.27f, 0.75f);
			arrPointF[2] = new PointF(1.88f, 0.75f);
			arrPointF[3] = new PointF(1.84f, 1f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[3];
			arrPointF[0] = new PointF(0.28f, 0.85f);
			arrPointF[1] = new PointF(0.61f, 0.85f);
			arrPointF[2] = new PointF(0.65f, 1f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[3];
			arrPointF[0] = new PointF(1.5f, 1);
			arrPointF[1] = new PointF(1.55f, 0.85f);
			arrPointF[2] = new PointF(1.87f, 0.85f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.22f, 1f);
			arrPointF[1] = new PointF(1.93f, 1f);
			arrPointF[2] = new PointF(1.88f, 1.31f);
			arrPointF[3] = new PointF(0.27f, 1.31f);
			arrPointF[4] = new PointF(0.22f, 1f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[2];
			arrPointF[0] = new PointF(0.24f, 1.2f);
			arrPointF[1] = new PointF(1.89f, 1.2f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.73f, 1.03f);
			arrPointF[1] = new PointF(1.42f, 1.03f);
			arrPointF[2] = new PointF(1.42f, 1.17f);
			arrPointF[3] = new PointF(0.73f, 1.17f);
			arrPointF[4] = new PointF(0.73f, 1.03f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.29f, 1.31f);
			arrPointF[1] = new PointF(0.29f, 1.52f);
			arrPointF[2] = new PointF(0.51f, 1.52f);
			arrPointF[3] = new PointF(0.51f, 1.31f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(1.64f, 1.31f);
			arrPointF[1] = new PointF(1.64f, 1.52f);
			arrPointF[2] = new PointF(1.86f, 1.52f);
			arrPointF[3] = new PointF(1.86f, 1.31f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.2f, 0.56f);
			arrPointF[1] = new PointF(0, 0.56f);
			arrPointF[2] = new PointF(0, 0.44f);
			arrPointF[3] = new PointF(0.23f, 0.43f);
			AddPointstoGP(gpCarFront, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(1.95f, 0.56f);
			arrPointF[1] = new PointF(2.15f, 0.57f);
			arrPointF[2] = new PointF(2.15f, 0.44f);
			arrPointF[3] = new PointF(1.91f, 0.43f);
			AddPointstoGP(gpCarFront, arrPointF);
			// x spans 0..2.15, with its middle at 1.075, and the lowest points are at y 1.52. This
			// shift puts them on y=0 and the middle near x=0.
			matrix = new Matrix(1, 0, 0, 1, -1.05f, -1.52f);
			gpCarFront.Transform(matrix);

			//Bus front
			this.gpBusFront = new GraphicsPath();
			arrPointF = new PointF[11];
			arrPointF[0] = new PointF(0.06f, 2.72f);
			arrPointF[1] = new PointF(0, 2.49f);
			arrPointF[2] = new PointF(0, 0.2f);
			arrPointF[3] = new PointF(0.23f, 0.09f);
			arrPointF[4] = new PointF(0.83f, 0);
			arrPointF[5] = new PointF(1.56f, 0);
			arrPointF[6] = new PointF(2.16f, 0.09f);
			arrPointF[7] = new PointF(2.39f, 0.2f);
			arrPointF[8] = new PointF(2.39f, 2.49f);
			arrPointF[9] = new PointF(2.33f, 2.72f);
			arrPointF[10] = new PointF(0.06f, 2.72f);
			AddPointstoGP(gpBusFront, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.49f, 0.12f);
			arrPointF[1] = new PointF(1.89f, 0.12f);
			arrPointF[2] = new PointF(1.89f, 0.4f);
			arrPointF[3] = new PointF(0.49f, 0.4f);
			arrPointF[4] = new PointF(0.49f, 0.12f);
			AddPointstoGP(gpBusFront, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.08f, 0.45f);
			arrPointF[1] = new PointF(2.31f, 0.45f);
			arrPointF[2] = new PointF(2.31f, 2.15f);
			arrPointF[3] = new PointF(0.08f, 2.15f);
			arrPointF[4] = new PointF(0.08f, 0.45f);
			AddPointstoGP(gpBusFront, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.13f, 2.61f);
			arrPointF[1] = new PointF(0.13f, 2.28f);
			arrPointF[2] = new PointF(0.5f, 2.44f);
			arrPointF[3] = new PointF(0.5f, 2.61f);
			arrPointF[4] = new PointF(0.13f, 2.61f);
			AddPointstoGP(gpBusFront, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(1.89f, 2.61f);
			arrPointF[1] = new PointF(1.89f, 2.44f);
			arrPointF[2] = new PointF(2.26f, 2.28f);
			arrPointF[3] = new PointF(2.26f, 2.61f);
			arrPointF[4] = new PointF(1.89f, 2.61f);
			AddPointstoGP(gpBusFront, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.9f, 2.57f);
			arrPointF[1] = new PointF(0.78f, 2.39f);
			arrPointF[2] = new PointF(1.61f, 2.39f);
			arrPointF[3] = new PointF(1.5f, 2.57f);
			arrPointF[4] = new PointF(0.9f, 2.57f);
			AddPointstoGP(gpBusFront, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.07f, 2.72f);
			arrPointF[1] = new PointF(0.11f, 3);
			arrPointF[2] = new PointF(0.33f, 3);
			arrPointF[3] = new PointF(0.33f, 2.72f);
			AddPointstoGP(gpBusFront, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(2.06f, 2.72f);
			arrPointF[1] = new PointF(2.06f, 3);
			arrPointF[2] = new PointF(2.28f, 3);
			arrPointF[3] = new PointF(2.33f, 2.72f);
			AddPointstoGP(gpBusFront, arrPointF);
			// x spans 0..2.39 and the lowest points are at y=3. Shifting by (-1.2, -3) sets the
			// bottom on y=0 and the middle at about x=0, so the outline is 3 units tall.
			matrix = new Matrix(1, 0, 0, 1, -1.2f, -3);
			gpBusFront.Transform(matrix);

			//Bus Back
			this.gpBusBack = new GraphicsPath();
			arrPointF = new PointF[9];
			arrPointF[0] = new PointF(0f, 2.48f);
			arrPointF[1] = new PointF(0f, 0.14f);
			arrPointF[2] = new PointF(0.14f, 0f);
			arrPointF[3] = new PointF(2.25f, 0f);
			arrPointF[4] = new PointF(2.39f, 0.14f);
			arrPointF[5] = new PointF(2.39f, 2.48f);
			arrPointF[6] = new PointF(2.33f, 2.72f);
			arrPointF[7] = new PointF(0.06f, 2.72f);
			arrPointF[8] = new PointF(0f, 2.48f);
			AddPointstoGP(gpBusBack, arrPointF);
			arrPointF = new PointF[2];
			arrPointF[0] = new PointF(0f, 2.4f);
			arrPointF[1] = new PointF(2.39f, 2.4f);
			AddPointstoGP(gpBusBack, arrPointF);
			// The rectangles are separate closed figures in the same local coordinates as the
			// polylines above them, so the final shift moves them too.
			AddRectangleToGP(gpBusBack, 0.18f, 0.04f, 0.32f, 0.1f);
			AddRectangleToGP(gpBusBack, 1.89f, 0.04f, 0.32f, 0.1f);
			AddRectangleToGP(gpBusBack, 0.11f, 0.3f, 2.21f, 1.07f);
			AddRectangleToGP(gpBusBack, 0.83f, 2.49f, 0.72f, 0.14f);
			AddRectangleToGP(gpBusBack, 0f, 1.6f, 0.17f, 0.73f);
			AddRectangleToGP(gpBusBack, 2.23f, 1.6f, 0.17f, 0.73f);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.07f, 2.72f);
			arrPointF[1] = new PointF(0.11f, 3);
			arrPointF[2] = new PointF(0.33f, 3);
			arrPointF[3] = new PointF(0.33f, 2.72f);
			AddPointstoGP(gpBusBack, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(2.06f, 2.72f);
			arrPointF[1] = new PointF(2.06f, 3);
			arrPointF[2] = new PointF(2.28f, 3);
			arrPointF[3] = new PointF(2.33f, 2.72f);
			AddPointstoGP(gpBusBack, arrPointF);
			// Uses the same span and shift as the bus front, so both bus views have the same
			// width, height and base point at any scale.
			matrix = new Matrix(1, 0, 0, 1, -1.2f, -3);
			gpBusBack.Transform(matrix);

			//Tree
			float[] tempArrayPointsTreeX = { 0,22,52,67,91,106,131, 145, 133, 154, 165, 143, 166, 170, 160, 137, 158, 152, 106, 90, 81, 48, 24, 34, 16, 2, 4, 17, 0, 4, 0, 20, 0 };
			float[] tempArrayPointsTreeY = { 76, 14, 6, 9, 0, 0, 9, 33, 41, 38, 96, 107, 107, 147, 192, 199, 203, 224, 233, 224, 223, 234, 212, 207, 207, 170, 162, 158, 149, 114, 90, 95, 76 };
			// The trunk points are paired by index in the same way. The outline does not repeat
			// its first point, so DrawPath leaves it open, while FillPath fills it as if it were
			// closed.
			float[] tempArrayPointsTrunkX = { 90, 94, 105, 72, 78, 81 };
			float[] tempArrayPointsTrunkY = { 224, 325, 338, 338, 325, 223 };
			arrPointF = new PointF[tempArrayPointsTreeX.Length];
			kinds = new byte[tempArrayPointsTreeX.Length];
			float Xmin; float Ymin; float Xmax; float Ymax;
			// The extremes are reset before each scan so the canopy and trunk bounds are measured
			// independently.
			Xmin = Ymin = float.MaxValue; Xmax = Ymax = float.MinValue;
			for (int i = 0; i <= tempArrayPointsTreeX.Length - 1; i++)
			{
				Xmin = Math.Min(Xmin, tempArrayPointsTreeX[i]);
				Ymin = Math.Min(Ymin, tempArrayPointsTreeY[i]);
				Xmax = Math.Max(Xmax, tempArrayPointsTreeX[i]);
				Ymax = Math.Max(Ymax, tempArrayPointsTreeY[i]);
				arrPointF[i] = new PointF(tempArrayPointsTreeX[i], tempArrayPointsTreeY[i]);
				kinds[i] = line;
			}
			// The canopy is built directly from the arrays as one figure rather than through
			// AddPointstoGP.
			gpTreeCanopy = new GraphicsPath(arrPointF, kinds);
			// Translating by half of Xmax and Ymax and then scaling by 1/Xmax and 1/Ymax gives a
			// unit box centred on the origin, because the canopy's smallest x and y are both 0.
			// With Xmax 170 and Ymax 234, x maps from (0-85)/170=-0.5 to 0.5, and y likewise to
			// -0.5..0.5. The translation must come first because its offsets are in raw grid
			// units.
			matrix = new Matrix(1, 0, 0, 1, -Xmax * 0.5f, -Ymax * 0.5f);
			gpTreeCanopy.Transform(matrix);
			matrix = new Matrix(1 / Xmax, 0, 0, 1 / Ymax, 0, 0);
			gpTreeCanopy.Transform(matrix);
			arrPointF = new PointF[tempArrayPointsTrunkX.Length];
			kinds = new byte[tempArrayPointsTrunkX.Length];
			Xmin = Ymin = float.MaxValue; Xmax = Ymax = float.MinValue;
			for (int i = 0; i <= tempArrayPointsTrunkX.Length - 1; i++)
			{
				Xmin = Math.Min(Xmin, tempArrayPointsTrunkX[i]);
				Ymin = Math.Min(Ymin, tempArrayPointsTrunkY[i]);
				Xmax = Math.Max(Xmax, tempArrayPointsTrunkX[i]);
				Ymax = Math.Max(Ymax, tempArrayPointsTrunkY[i]);
				arrPointF[i] = new PointF(tempArrayPointsTrunkX[i], tempArrayPointsTrunkY[i]);
				kinds[i] = line;
			}
			this.gpTreeTrunk = new GraphicsPath(arrPointF, kinds);
			// The trunk uses its real extents instead: it centres x between Xmin and Xmax, puts
			// the top at Ymin, and then divides by width and height. With x 72..105 and y
			// 223..338, the shift is (-88.5, -223) and the scale is (1/33, 1/115), giving x
			// -0.5..0.5 and y 0..1, with the top at 0 and the bottom at 1.
			matrix = new Matrix(1, 0, 0, 1, -(Xmax + Xmin) * 0.5f, -(Ymin));
			gpTreeTrunk.Transform(matrix);
			matrix = new Matrix(1 / (Xmax - Xmin), 0, 0, 1 / (Ymax - Ymin), 0, 0);
			gpTreeTrunk.Transform(matrix);

			//Man
			gpMan = new GraphicsPath();
			arrPointF = new PointF[7];
			arrPointF[0] = new PointF(0.25f, 0.24f);
			arrPointF[1] = new PointF(0.17f, 0.19f);
			arrPointF[2] = new PointF(0.17f, 0f);
			arrPointF[3] = new PointF(0.3f, 0f);
			arrPointF[4] = new PointF(0.33f, 0.04f);
			arrPointF[5] = new PointF(0.33f, 0.19f);
			arrPointF[6] = new PointF(0.25f, 0.24f);
			AddPointstoGP(gpMan, arrPointF);
			arrPointF = new PointF[8];
			arrPointF[0] = new PointF(0.11f, 1);
			arrPointF[1] = new PointF(0.11f, 1.16f);
			arrPointF[2] = new PointF(0.07f, 1.16f);
			arrPointF[3] = new PointF(0.01f, 0.74f);
			arrPointF[4] = new PointF(0.03f, 0.32f);
			arrPointF[5] = new PointF(0.22f, 0.25f);
			arrPointF[6] = new PointF(0.48f, 0.29f);
			arrPointF[7] = new PointF(0.51f, 1.03f);
			AddPointstoGP(gpMan, arrPointF);
			AddLineToGP(gpMan, 0.11f, 0.43f, 0.13f, 0.96f);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.12f, 1.18f);
			arrPointF[1] = new PointF(0.14f, 1.59f);
			arrPointF[2] = new PointF(0f, 1.59f);
			arrPointF[3] = new PointF(0f, 1.32f);
			arrPointF[4] = new PointF(0.12f, 1.18f);
			AddPointstoGP(gpMan, arrPointF);
			arrPointF = new PointF[7];
			arrPointF[0] = new PointF(0.17f, 1f);
			arrPointF[1] = new PointF(0.22f, 1.79f);
			arrPointF[2] = new PointF(0.33f, 1.78f);
			arrPointF[3] = new PointF(0.3f, 0.99f);
			arrPointF[4] = new PointF(0.36f, 1.73f);
			arrPointF[5] = new PointF(0.5f, 1.71f);
			arrPointF[6] = new PointF(0.44f, 0.93f);
			AddPointstoGP(gpMan, arrPointF);
			AddLineToGP(gpMan, 0.21f, 1.61f, 0.32f, 1.6f);
			AddLineToGP(gpMan, 0.35f, 1.54f, 0.48f, 1.52f);
			// The points span x 0..0.51, so a shift of -0.25 centres the figure. y is left
			// unchanged, keeping the top at y=0 and the lowest point at 1.79, and DrawMan
			// compensates by lifting the figure 1.8 units.
			matrix = new Matrix(1, 0, 0, 1, -0.25f, 0);
			gpMan.Transform(matrix);

			//Woman
			gpWoman = new GraphicsPath();
			arrPointF = new PointF[3];
			arrPointF[0] = new PointF(0.05f, 1.02f);
			arrPointF[1] = new PointF(0.09f, 0.29f);
			arrPointF[2] = new PointF(0.25f, 0.21f);
			AddPointstoGP(gpWoman, arrPointF);
			arrPointF = new PointF[6];
			arrPointF[0] = new PointF(0.25f, 0.24f);
			arrPointF[1] = new PointF(0.25f, 0);
			arrPointF[2] = new PointF(0.39f, 0);
			arrPointF[3] = new PointF(0.42f, 0.1f);
			arrPointF[4] = new PointF(0.39f, 0.25f);
			arrPointF[5] = new PointF(0.25f, 0.24f);
			AddPointstoGP(gpWoman, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.39f, 0.22f);
			arrPointF[1] = new PointF(0.52f, 0.27f);
			arrPointF[2] = new PointF(0.61f, 1f);
			arrPointF[3] = new PointF(0.55f, 1f);
			AddPointstoGP(gpWoman, arrPointF);
			arrPointF = new PointF[6];
			arrPointF[0] = new PointF(0.13f, 0.59f);
			arrPointF[1] = new PointF(0.12f, 1.27f);
			arrPointF[2] = new PointF(0f, 1.31f);
			arrPointF[3] = new PointF(0f, 1.49f);
			arrPointF[4] = new PointF(0.13f, 1.51f);
			arrPointF[5] = new PointF(0.17f, 0.59f);
			AddPointstoGP(gpWoman, arrPointF);
			AddLineToGP(gpWoman, 0.17f, 0.39f, 0.19f, 0.67f);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.2f, 0.83f);
			arrPointF[1] = new PointF(0.18f, 1.4f);
			arrPointF[2] = new PointF(0.57f, 1.37f);
			arrPointF[3] = new PointF(0.47f, 0.43f);
			AddPointstoGP(gpWoman, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.23f, 1.4f);
			arrPointF[1] = new PointF(0.26f, 1.77f);
			arrPointF[2] = new PointF(0.33f, 1.75f);
			arrPointF[3] = new PointF(0.33f, 1.39f);
			AddPointstoGP(gpWoman, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.36f, 1.38f);
			arrPointF[1] = new PointF(0.4f, 1.76f);
			arrPointF[2] = new PointF(0.48f, 1.76f);
			arrPointF[3] = new PointF(0.47f, 1.37f);
			AddPointstoGP(gpWoman, arrPointF);
			// The points span x 0..0.61, so a shift of -0.31 centres the figure. The lowest point
			// is at y 1.77, which matches the 1.77-unit lift in DrawWoman.
			matrix = new Matrix(1, 0, 0, 1, -0.31f, 0);
			gpWoman.Transform(matrix);

			//Child
			gpChild = new GraphicsPath();
			arrPointF = new PointF[7];
			arrPointF[0] = new PointF(0.24f, 0.21f);
			arrPointF[1] = new PointF(0.17f, 0.19f);
			arrPointF[2] = new PointF(0.16f, 0.06f);
			arrPointF[3] = new PointF(0.17f, 0f);
			arrPointF[4] = new PointF(0.28f, 0f);
			arrPointF[5] = new PointF(0.29f, 0.17f);
			arrPointF[6] = new PointF(0.24f, 0.21f);
			AddPointstoGP(gpChild, arrPointF);
			arrPointF = new PointF[10];
			arrPointF[0] = new PointF(0.11f, 1.53f);
			arrPointF[1] = new PointF(0.13f, 0.94f);
			arrPointF[2] = new PointF(0.12f, 0.42f);
			arrPointF[3] = new PointF(0.06f, 0.99f);
			arrPointF[4] = new PointF(0f, 0.99f);
			arrPointF[5] = new PointF(0.02f, 0.47f);
			arrPointF[6] = new PointF(0.07f, 0.27f);
			arrPointF[7] = new PointF(0.22f, 0.26f);
			arrPointF[8] = new PointF(0.41f, 0.27f);
			arrPointF[9] = new PointF(0.59f, 0.96f);
			AddPointstoGP(gpChild, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.15f, 1.45f);
			arrPointF[1] = new PointF(0.15f, 1.7f);
			arrPointF[2] = new PointF(0.25f, 1.67f);
			arrPointF[3] = new PointF(0.23f, 1.45f);
			arrPointF[4] = new PointF(0.15f, 1.45f);
			AddPointstoGP(gpChild, arrPointF);
			arrPointF = new PointF[9];
			arrPointF[0] = new PointF(0.23f, 1.45f);
			arrPointF[1] = new PointF(0.25f, 0.98f);
			arrPointF[2] = new PointF(0.27f, 1.37f);
			arrPointF[3] = new PointF(0.32f, 1.48f);
			arrPointF[4] = new PointF(0.3f, 1.66f);
			arrPointF[5] = new PointF(0.38f, 1.65f);
			arrPointF[6] = new PointF(0.42f, 1.46f);
			arrPointF[7] = new PointF(0.39f, 1.38f);
			arrPointF[8] = new PointF(0.4f, 0.59f);
			AddPointstoGP(gpChild, arrPointF);
			AddLineToGP(gpChild, 0.42f, 0.62f, 0.54f, 0.95f);
			arrPointF = new PointF[6];
			arrPointF[0] = new PointF(0.58f, 1.04f);
			arrPointF[1] = new PointF(0.7f, 1.26f);
			arrPointF[2] = new PointF(0.77f, 1.2f);
			arrPointF[3] = new PointF(0.78f, 1.72f);
			arrPointF[4] = new PointF(0.73f, 1.64f);
			arrPointF[5] = new PointF(0.78f, 1.63f);
			AddPointstoGP(gpChild, arrPointF);
			arrPointF = new PointF[4];
			arrPointF[0] = new PointF(0.74f, 0.95f);
			arrPointF[1] = new PointF(0.74f, 0.82f);
			arrPointF[2] = new PointF(0.87f, 0.82f);
			arrPointF[3] = new PointF(0.87f, 1.01f);
			AddPointstoGP(gpChild, arrPointF);
			arrPointF = new PointF[3];
			arrPointF[0] = new PointF(0.89f, 1.05f);
			arrPointF[1] = new PointF(0.92f, 1.03f);
			arrPointF[2] = new PointF(0.95f, 1.34f);
			AddPointstoGP(gpChild, arrPointF);
			arrPointF = new PointF[5];
			arrPointF[0] = new PointF(0.89f, 1.37f);
			arrPointF[1] = new PointF(0.9f, 1.68f);
			arrPointF[2] = new PointF(0.87f, 1.69f);
			arrPointF[3] = new PointF(0.84f, 1.53f);
			arrPointF[4] = new PointF(0.89f, 1.52f);
			AddPointstoGP(gpChild, arrPointF);
			arrPointF = new PointF[3];
			arrPointF[0] = new PointF(0.63f, 0.99f);
			arrPointF[1] = new PointF(0.73f, 1.11f);
			arrPointF[2] = new PointF(0.76f, 1.04f);
			AddPointstoGP(gpChild, arrPointF);
			// The points span x 0..0.95, so a shift of -0.48 centres the figure. The lowest point
			// is at y 1.72, and DrawChild lifts the figure 1.73 units.
			matrix = new Matrix(1, 0, 0, 1, -0.48f, 0);
			gpChild.Transform(matrix);
		}

		/// <summary>
		/// Copies the template into a new path so the template keeps its coordinates for later
		/// calls. It scales around the origin first and translates second, because translating
		/// first would also multiply XMiddle and YBase by DrawingScale. For example, with scale 20
		/// and (100, 300), the template point (0, -1.51) becomes (0, -30.2) and then (100, 269.8),
		/// so the car stands on y=300. The pen width is not scaled, because only the path is
		/// transformed.
		/// </summary>
		public void DrawCarBack(Graphics g, Pen aPen, int XMiddle, int YBase, float DrawingScale)
		{
			Matrix matrix = new Matrix(DrawingScale, 0, 0, DrawingScale, 0, 0);
			Matrix matrix1 = new Matrix(1, 0, 0, 1, XMiddle, YBase);
			GraphicsPath path = new GraphicsPath();
			path.AddPath(gpCarBack, false);
			path.Transform(matrix);
			path.Transform(matrix1);
			g.DrawPath(aPen, path);
		}

		/// <summary>
		/// Places the car front like DrawCarBack, scale then translate. Its bottom lands on YBase,
		/// and it rises 1.52*DrawingScale above it, centred on XMiddle.
		/// </summary>
		public void DrawCarFront(Graphics g, Pen aPen, int XMiddle, int YBase, float DrawingScale)
		{
			Matrix matrix = new Matrix(DrawingScale, 0, 0, DrawingScale, 0, 0);
			Matrix matrix1 = new Matrix(1, 0, 0, 1, XMiddle, YBase);
			GraphicsPath path = new GraphicsPath();
			path.AddPath(gpCarFront, false);
			path.Transform(matrix);
			path.Transform(matrix1);
			g.DrawPath(aPen, path);
		}

		/// <summary>
		/// Places the bus back with the same scale-then-translate order. The result is
		/// 2.39*DrawingScale wide and 3*DrawingScale tall, with its bottom on YBase.
		/// </summary>
		public void DrawBusBack(Graphics g, Pen aPen, int XMiddle, int YBase, float DrawingScale)
		{
			Matrix matrix = new Matrix(DrawingScale, 0, 0, DrawingScale, 0, 0);
			Matrix matrix1 = new Matrix(1, 0, 0, 1, XMiddle, YBase);
			GraphicsPath path = new GraphicsPath();
			path.AddPath(gpBusBack, false);
			path.Transform(matrix);
			path.Transform(matrix1);
			g.DrawPath(aPen, path);
		}

		/// <summary>
		/// Places the bus front with the same footprint as DrawBusBack, so both views line up at
		/// the same XMiddle, YBase and scale.
		/// </summary>
		public void DrawBusFront(Graphics g, Pen aPen, int XMiddle, int YBase, float DrawingScale)
		{
			Matrix matrix = new Matrix(DrawingScale, 0, 0, DrawingScale, 0, 0);
			Matrix matrix1 = new Matrix(1, 0, 0, 1, XMiddle, YBase);
			GraphicsPath path = new GraphicsPath();
			path.AddPath(gpBusFront, false);
			path.Transform(matrix);
			path.Transform(matrix1);
			g.DrawPath(aPen, path);
		}

		/// <summary>
		/// Treats the tree's Height as the overall height and passes Height minus TrunkHeight as
		/// the canopy height. For example, Height 6 and TrunkHeight 2 give a canopy height of 4.
		/// The widths and colours are passed through unchanged.
		/// </summary>
		public void DrawTree(Graphics g, int XMiddle, int YBase, bool isShaded, float DrawingScale, Pen aPen, TreeData aTree)
		{
			DrawTree(g, XMiddle, YBase, isShaded, DrawingScale, aPen, aTree.TrunkWidth, aTree.TrunkHeight, aTree.Width, aTree.Height - aTree.TrunkHeight, aTree.TrunkColor, aTree.Color);
		}
		/// <summary>
		/// Draws the trunk first and the canopy second, so the canopy's fill and outline paint over
		/// the top of the trunk where the two overlap. Both unit templates are stretched to sizes
		/// given in drawing units times DrawingScale.
		/// </summary>
		public void DrawTree(Graphics g, int XMiddle, int YBase, bool isShaded, float DrawingScale, Pen aPen, float TrunkWidth, float TrunkHeight, float CanopyWidth, float CanopyHeight, Color ColorTrunk, Color ColorCanopy)
		{
			Matrix matrix;
			GraphicsPath path = new GraphicsPath();
			path.AddPath(gpTreeTrunk, false);
			// The trunk template is 1 wide and 1 tall with its top at y=0. Scaling and then
			// shifting by YBase - TrunkHeight*DrawingScale puts its bottom on YBase. For example,
			// TrunkHeight 2, scale 10 and YBase 500 give a trunk spanning y 480..500, centred on
			// XMiddle.
			matrix = new Matrix(TrunkWidth * DrawingScale, 0, 0, TrunkHeight * DrawingScale, 0, 0);
			path.Transform(matrix);
			matrix = new Matrix(1, 0, 0, 1, XMiddle, YBase - TrunkHeight * DrawingScale);
			path.Transform(matrix);
			// The fill comes before the outline so the pen line stays visible on top of the fill.
			if (isShaded) { g.FillPath(new SolidBrush(ColorTrunk), path); }
			g.DrawPath(aPen, path);

			GraphicsPath path1 = new GraphicsPath();
			path1.AddPath(gpTreeCanopy, false);
			// The canopy height is stretched an extra 5%, so the unit box's ±0.5 becomes
			// ±0.525*CanopyHeight*DrawingScale around its centre.
			matrix = new Matrix(CanopyWidth * DrawingScale, 0, 0, CanopyHeight * DrawingScale * 1.05f, 0, 0);
			path1.Transform(matrix);
			// The centre sits 0.475 canopy heights above the trunk top. Together with the 0.525
			// half-height, this puts the canopy top exactly at
			// YBase-(TrunkHeight+CanopyHeight)*scale and its bottom 0.05 canopy heights below the
			// trunk top. Continuing the example with CanopyHeight 4: the centre is at
			// 500-(2+1.9)*10=461, the half-height is 21, and the canopy spans 440..482,
			// overlapping the trunk by 2.
			matrix = new Matrix(1, 0, 0, 1, XMiddle, YBase - ((TrunkHeight + CanopyHeight * 0.475f) * DrawingScale));
			path1.Transform(matrix);
			if (isShaded) { g.FillPath(new SolidBrush(ColorCanopy), path1); }
			g.DrawPath(aPen, path1);
			// Both working copies are disposed after drawing, and the templates they were copied
			// from are untouched.
			path.Dispose();
			path1.Dispose();
		}
		
		/// <summary>
		/// The template's top is at y=0 and its lowest point at 1.79, so lifting by 1.8 units
		/// leaves the lowest point 0.01 units above YBase. At scale 50 the top is at YBase-90 and
		/// the bottom at YBase-0.5.
		/// </summary>
		public void DrawMan(Graphics g, Pen aPen, int XMiddle, int YBase, float DrawingScale)
		{
			Matrix matrix = new Matrix(DrawingScale, 0, 0, DrawingScale, 0, 0);
			Matrix matrix1 = new Matrix(1, 0, 0, 1, XMiddle, YBase - 1.8f * DrawingScale);
			GraphicsPath path = new GraphicsPath();
			path.AddPath(gpMan, false);
			path.Transform(matrix);
			path.Transform(matrix1);
			g.DrawPath(aPen, path);
		}

		/// <summary>
		/// The 1.77-unit lift equals the template's lowest y, so the bottom of the figure lands
		/// exactly on YBase and its top 1.77*DrawingScale above it.
		/// </summary>
		public void DrawWoman(Graphics g, Pen aPen, int XMiddle, int YBase, float DrawingScale)
		{
			Matrix matrix = new Matrix(DrawingScale, 0, 0, DrawingScale, 0, 0);
			Matrix matrix1 = new Matrix(1, 0, 0, 1, XMiddle, YBase - 1.77f * DrawingScale);
			GraphicsPath path = new GraphicsPath();
			path.AddPath(gpWoman, false);
			path.Transform(matrix);
			path.Transform(matrix1);
			g.DrawPath(aPen, path);
		}
		
		/// <summary>
		/// The 1.73-unit lift is 0.01 units more than the template's lowest y of 1.72, leaving the
		/// same small gap above YBase as DrawMan.
		/// </summary>
		public void DrawChild(Graphics g, Pen aPen, int XMiddle, int YBase, float DrawingScale)
		{
			Matrix matrix = new Matrix(DrawingScale, 0, 0, DrawingScale, 0, 0);
			Matrix matrix1 = new Matrix(1, 0, 0, 1, XMiddle, YBase - 1.73f *DrawingScale);
			GraphicsPath path = new GraphicsPath();
			path.AddPath(gpChild, false);
			path.Transform(matrix);
			path.Transform(matrix1);
			g.DrawPath(aPen, path);
		}
	}
}
