/*
 * Holds a triangle-and-segment mesh with layer data, measures it, rasterises its XY footprint into
 * a 1-bit bitmap, and copies, compares and serialises it. Faces and lines come in through Load,
 * Copy or the public collections. On first read, MeshRadius, MeshHeight or MeshCentrePoint fill
 * the NaN-marked cache through SetMeshMeasurements. ConstructXYProjectionBitmap then uses that
 * cached centre and radius to size a square raster. The cache and the bitmap are built lazily and
 * are not rebuilt when the geometry changes. Save writes the collections as base64 blocks of
 * packed floats and ints, and Load decodes them in the same field order.
 */
using System;
using System.Text;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using SharpDX;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using TorraVia.Utils;

namespace TorraVia.DataStructures.RouteObjects
{
	/// <summary>
	/// Mesh container whose derived values (measurements, projection) are cached in private fields
	/// and refreshed only through explicit calls or the first lazy read.
	/// </summary>
	public class CityObjectMeshData
	{	
		// General Data:
		public string Name = "";
		    public long ID;
		    /// <summary>
		    /// Copied, compared, saved and loaded here, but no geometry in this class multiplies by
		    /// it.
		    /// </summary>
		    public float Scale = 1f;
            /// <summary>
            /// Defaults to true, and Load also falls back to true when the attribute is missing or
            /// unparsable; the equality check does not compare it.
            /// </summary>
            public bool isStoppingIsovists = true;

		    /// <summary>
		    /// Not set automatically; GetBasePointFromMesh computes candidate values but does not
		    /// assign them here.
		    /// </summary>
		    public Vector3 BasePoint;
		    /// <summary>
		    /// May be null; Copy clones it shallowly, and equality requires both objects to agree
		    /// on null-ness and then on every element in order.
		    /// </summary>
		    public string[] LayerNames;
		    /// <summary>
		    /// Same null and element-by-element rules as LayerNames.
		    /// </summary>
		    public bool[] isLayerVisible;
		    public bool isLinesVisible;
		
		    /// <summary>
		    /// Side length in pixels of the square projection. It is read only when
		    /// ConstructXYProjectionBitmap runs, so changing it does not resize an existing bitmap.
		    /// At 512, each row is 512 bits, or 64 bytes.
		    /// </summary>
		    public int NProjection = 512;
		    /// <summary>
		    /// Palette entry 0, shown for pixels covered by a face.
		    /// </summary>
		    Color l_ProjectionColor = System.Drawing.Color.Transparent;
		    /// <summary>
		    /// Palette entry 1, shown for uncovered pixels; both colours default to Transparent.
		    /// </summary>
		    Color l_ProjectionBackgroundColor = System.Drawing.Color.Transparent;
		    /// <summary>
		    /// Cached raster: null until built, and set back to null when there is nothing to
		    /// rasterise.
		    /// </summary>
		    Bitmap l_ProjectionBitmap;
		    /// <summary>
		    /// Setting this only stores the colour; an existing bitmap's palette picks it up the
		    /// next time ProjectionColor is assigned.
		    /// </summary>
		    public Color ProjectionBackgroundColor
		    {
		    	get { return l_ProjectionBackgroundColor; }
		    	set { l_ProjectionBackgroundColor = value; }
		    }
		    /// <summary>
		    /// Assigning this builds the bitmap if needed and rewrites its two palette entries from
		    /// the current projection and background colours.
		    /// </summary>
		    public Color ProjectionColor
		    {
		    	get { return l_ProjectionColor; }
		    	set
		    	{
		    		if (l_ProjectionColor != value) l_ProjectionColor = value;
		    		// Building may still leave the bitmap null (no faces, or zero XY extent),
		    		// which is why the next line tests for null again.
		    		if (l_ProjectionBitmap == null) ConstructXYProjectionBitmap();
		    		if (l_ProjectionBitmap != null) if (l_ProjectionBitmap.Palette.Entries.Length > 0)
		    		{
		    			// Bitmap.Palette hands back a copy, so the edited palette has to be
		    			// assigned back for the change to reach the image.
		    			ColorPalette pal = l_ProjectionBitmap.Palette;
		    			// Entry 0 matches cleared bits, which ConstructXYProjectionBitmap writes
		    			// for covered pixels; entry 1 matches set bits, the background.
		    			pal.Entries[0] = l_ProjectionColor;
		    			pal.Entries[1] = l_ProjectionBackgroundColor;
		    			l_ProjectionBitmap.Palette = pal;
		    		}
		    		l_ProjectionColor = value;
		    	}
		    }
		    /// <summary>
		    /// The readonly ProjectionBitmap attribute returns the XY projection of the mesh, and creates it if null
		    /// </summary>
		    public Bitmap ProjectionBitmap
		    {
		    	// Builds on first access and may return null when there are no faces or the XY
		    	// extent is zero. Once built, it is not rebuilt when faces change; call
		    	// ConstructXYProjectionBitmap to refresh it.
		    	get
		    	{
		    		if (l_ProjectionBitmap == null) ConstructXYProjectionBitmap();
		    		return l_ProjectionBitmap;
		    	}
		    }

		    /// <summary>
		    /// RefreshXYProjectionBitmap refreshes the XY projection iBitmap.
		    /// It basically makes a copy of the image.
		    /// </summary>
		    private void RefreshXYProjectionBitmap() {
		    	Bitmap iBitmapRef = l_ProjectionBitmap;
		    	Bitmap iBitmap = new Bitmap(iBitmapRef.Width, iBitmapRef.Height, PixelFormat.Format1bppIndexed);

		    	BitmapData iBitmapRefData = iBitmapRef.LockBits(new Rectangle(0,0,iBitmapRef.Width, iBitmapRef.Height), ImageLockMode.ReadOnly, iBitmapRef.PixelFormat);
		    	BitmapData iBitmapData = iBitmap.LockBits(new Rectangle(0, 0, iBitmap.Width, iBitmap.Height), ImageLockMode.WriteOnly, iBitmap.PixelFormat);

		    	byte[] pixels = new byte[iBitmapRefData.Height * iBitmapRefData.Stride];
		    	Marshal.Copy(iBitmapRefData.Scan0, pixels, 0, pixels.Length);
		    	iBitmapRef.UnlockBits(iBitmapRefData);
		    	Marshal.Copy(pixels, 0, iBitmapData.Scan0, pixels.Length);

		    	iBitmap.UnlockBits(iBitmapData);
		    }

		    /// <summary>
		    /// ConstructXYProjectionBitmap constructs the XY projection bitmap of the mesh.
		    /// </summary>
		    public void ConstructXYProjectionBitmap()
		    {
		    	// Test LoadedDXFFaces
		    	if (LoadedDXFFaces == null)
		    	{
		    		// A null face collection yields no bitmap rather than an exception.
		    		l_ProjectionBitmap = null;
		    		return;
		    	}
		    	// Reading MeshRadius may run SetMeshMeasurements. A zero radius means every vertex
		    	// shares one XY point, and returning here keeps the pixel scaling below from
		    	// dividing by a zero width.
		    	if (LoadedDXFFaces.Count == 0 || MeshRadius == 0f)
		    	{
		    		l_ProjectionBitmap = null;
		    		return;
		    	}
		    	
		        // Replaces any earlier bitmap. The new one keeps the format's default two-entry
		        // palette until ProjectionColor is assigned.
		        l_ProjectionBitmap = new Bitmap(NProjection, NProjection, PixelFormat.Format1bppIndexed);

		        // The locked buffer is what SetIndexedPixel writes into; it must stay locked until
		        // the render loop finishes.
		        BitmapData pixelData = l_ProjectionBitmap.LockBits(new Rectangle(0,0, NProjection, NProjection), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);

		        // Coverage grid indexed [column, row]. A pixel already filled by one triangle
		        // skips the point test for every later triangle.
		        bool[,] pixelArray = new bool[NProjection, NProjection]; // avoid recalculating pixels

		        // Get BBox
		        float iBBoxXMin = MeshCentrePoint.X - MeshRadius;
		        // The square spans centre ± radius in both X and Y. Because the radius is half the
		        // XY diagonal, the square encloses the whole footprint with margin on the shorter
		        // side. Example: X 0..6 and Y 0..8 give radius 5 and centre (3,4), so the square
		        // runs X −2..8 and Y −1..9.
		        float iBBoxXMax = MeshCentrePoint.X + MeshRadius;
		        float iBBoxYMin = MeshCentrePoint.Y - MeshRadius;
		        float iBBoxYMax = MeshCentrePoint.Y + MeshRadius;
		        float iX;
		        float iY;
		        int iIXMin;
				int iIXMax;
				int iIYMin;
				int iIYMax;
				
		        Vector3 v1, v2, v3;

		        // Starts with every pixel marked uncovered.
		        for (int j = 0; j <= NProjection - 1; j++)
		        	for (int i = 0; i <= NProjection - 1; i++) pixelArray[i,j] = false;

				// find all those pixels within the triangle.
				for (int k = 0; k < LoadedDXFFaces.Count; k++)
				{
		            // Only the X and Y of each corner are used; Z plays no part in the footprint.
		            v1 = LoadedDXFFaces[k].v1;
		            v2 = LoadedDXFFaces[k].v2;
		            v3 = LoadedDXFFaces[k].v3;

		            // Maps the triangle's X range to pixel columns: floor of the scaled minimum,
		            // ceiling of the scaled maximum, both clamped to 0..NProjection−1. With the
		            // square above and NProjection 512, X = 3 maps to 512·(3+2)/10 = 256.
		            iIXMin = (int) Math.Min( NProjection - 1, Math.Max(0, Math.Floor(  NProjection * (Math.Min(v1.X, Math.Min(v2.X,v3.X)) - iBBoxXMin) / (iBBoxXMax - iBBoxXMin) )));
		            iIXMax = (int) Math.Min( NProjection - 1, Math.Max(0, Math.Ceiling( NProjection * (Math.Max(v1.X, Math.Max(v2.X,v3.X)) - iBBoxXMin) / (iBBoxXMax - iBBoxXMin) )));
		            // Same mapping for rows, from the triangle's Y range.
		            iIYMin = (int) Math.Min( NProjection - 1, Math.Max(0, Math.Floor(  NProjection * (Math.Min(v1.Y, Math.Min(v2.Y,v3.Y)) - iBBoxYMin) / (iBBoxYMax - iBBoxYMin) )));
		            iIYMax = (int) Math.Min( NProjection - 1, Math.Max(0, Math.Ceiling( NProjection * (Math.Max(v1.Y, Math.Max(v2.Y,v3.Y)) - iBBoxYMin) / (iBBoxYMax - iBBoxYMin) )));

		            // Only pixels inside the triangle's clamped pixel rectangle are tested, so
		            // small faces cost little.
		            for (int i = iIXMin; i <= iIXMax; i++)
		            {
		              	for (int j = iIYMin; j <= iIYMax; j++)
		              	{
		                   	if (!pixelArray[i,j])
		                    {
		                        // Tests each pixel at its centre. Column i covers X from min +
		                        // i·w/N to min + (i+1)·w/N, so i + 0.5 is its midpoint; the same
		                        // holds for rows in Y.
		                        iX = iBBoxXMin + ((float) i +0.5f)*(iBBoxXMax - iBBoxXMin)/NProjection;
		                        iY = iBBoxYMin + ((float) j + 0.5f)*(iBBoxYMax - iBBoxYMin)/NProjection;

		                        // A pixel whose centre lies exactly on a triangle edge stays
		                        // uncovered, because the inside test is strict.
		                        if (is2DPointInTriangle(iX, iY, v1, v2, v3)) { pixelArray[i,j] = true; }
		                    }
		            	}
		            }
				}

				// And now render it to the bitmap
				for (int i = 0; i <= NProjection - 1; i++)
		        	for (int j = 0; j <= NProjection - 1; j++) SetIndexedPixel(i,j,pixelData, !pixelArray[i,j]);
				
		        // Unlocking commits the bits written above. Covered pixels were given bit 0
		        // (palette entry 0) and uncovered ones bit 1 (entry 1). Row j = 0 is the top row
		        // of the image and holds the lowest world Y.
		        l_ProjectionBitmap.UnlockBits(pixelData);
		    }

		    /// <summary>
			/// Set a pixel for a 1bpp indexed bitmap. 
			/// </summary>
		    protected static unsafe void SetIndexedPixel(int x, int y, BitmapData bmd, bool pixel) {
		        // bmd must come from LockBits on a 1bpp bitmap and still be locked. There is no
		        // bounds check on x or y.
		        byte* pPixel = (byte*)bmd.Scan0.ToPointer();  //this is the trick, get the pointer to the pixel data
		        // Each row starts at y·Stride, and Stride may include row padding. Eight pixels
		        // share a byte, so x >> 3 picks the byte. Example: x = 10, y = 2 with Stride 64
		        // gives byte 130.
		        int index_bmd  = y * bmd.Stride + (x >> 3);
		        // The leftmost pixel of each byte is its most significant bit: x = 10 gives x & 7
		        // = 2 and a mask of 0x80 >> 2 = 0x20.
		        byte mask_bmd  = (byte)(0x80 >> (x & 0x7));
		        if (pixel) {
		            pPixel[index_bmd] |= mask_bmd;
		        } else {
		            // ANDing with the inverted mask clears only this pixel's bit, leaving the
		            // other seven pixels in the byte as they were.
		            pPixel[index_bmd] &= (byte)(mask_bmd ^ 0xff);
		        }
		    }

		    /// <summary>
		    /// Writes P − a as t·(b − a) + u·(c − a) using 2D cross products; the point is inside
		    /// when both weights are positive and sum to less than one. Only X and Y of the corners
		    /// are read.
		    /// </summary>
		    private bool is2DPointInTriangle(float Px, float Py, Vector3 a, Vector3 b, Vector3 c)
			{
		    	// Twice the signed XY area of the triangle. Its sign follows the winding, and
		    	// since t and u both divide by it, either winding works. When its magnitude is
		    	// 0.001 or less, the triangle contains no points, so very thin or tiny faces never
		    	// fill a pixel.
		    	float denominator = ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));

				// don't consider the case where w = 0.
		    	if (Math.Abs(denominator) > 0.001f)
		    	{
			        // t1 − t0 is the cross product (P − a) × (c − a), split into a part from P and
			        // a part from a.
			        float t1 = (Px * (c.Y - a.Y) - Py * (c.X - a.X));
			        float t0 = (a.X * (c.Y - a.Y) - a.Y  * (c.X - a.X));
			        // u1 − u0 is (P − a) × (b − a); the minus sign applied to u below turns it
			        // into (b − a) × (P − a).
			        float u1 = (Px * (b.Y - a.Y) - Py * (b.X - a.X));
			        float u0 = (a.X * (b.Y - a.Y) - a.Y  * (b.X - a.X));
			
			        // Example: a(0,0), b(2,0), c(0,2), P(0.5,0.5) gives denominator 4, t = (1 −
			        // 0)/4 = 0.25 and u = −(−1 − 0)/4 = 0.25. The sum is 0.5, so P is inside.
			        float t = (t1 - t0) / denominator;
			        float u = -(u1 - u0) / denominator;
			
			        // Strict comparisons leave points on edges and vertices outside.
			        return t > 0 && u > 0 && ((t + u) < 1);
			    }
		    	else return false;
		    }

		// Meshes:
		    // The Lists to hold the loaded faces
		    public FaceCollection LoadedDXFFaces;
		    /// <summary>
		    /// Segments widen the measurements and the base point but are never drawn in the
		    /// projection.
		    /// </summary>
		    public LinesCollection LoadedDXFLines;
		    /// <summary>
		    /// Always allocated by the constructor; Copy and Load write into this existing instance
		    /// rather than replacing it.
		    /// </summary>
		    public CityItemData DefaultCityItemData;
		    
		    /// <summary>
		    /// NaN marks the measurements as not yet computed, and SetMeshMeasurements sets all
		    /// three together. Nothing in this class sets them back to NaN, so after faces or lines
		    /// change, call SetMeshMeasurements again.
		    /// </summary>
		    private float l_MeshRadius = float.NaN;
		    private float l_MeshHeight = float.NaN;
		    private Vector3 l_MeshCentrePoint = new Vector3(0f,0f,0f);
		    
		    // For constructor:
			public CityObjectMeshData()
		    {
		        // Allocating both collections and the item data here lets Copy, equality and Load
		        // use them without null checks.
		        LoadedDXFFaces = new FaceCollection();
		        LoadedDXFLines = new LinesCollection();
		        DefaultCityItemData = new CityItemData();
		    }

			public static void Copy(CityObjectMeshData fromCityObjectMeshData, CityObjectMeshData toCityObjectMeshData)
			{
				// Only the fields below are transferred. The destination's projection colours,
				// NProjection, bitmap and cached measurements stay as they were, so re-run
				// SetMeshMeasurements and ConstructXYProjectionBitmap on it if those were already
				// built.
				toCityObjectMeshData.Name = fromCityObjectMeshData.Name;
				toCityObjectMeshData.ID = fromCityObjectMeshData.ID;
				toCityObjectMeshData.Scale = fromCityObjectMeshData.Scale;
				toCityObjectMeshData.BasePoint = fromCityObjectMeshData.BasePoint;
				
		        // Face and Line are structs, so each Add stores a value copy and the destination
		        // shares no geometry with the source.
		        toCityObjectMeshData.LoadedDXFFaces.Clear();
		        for (int i = 0; i <= fromCityObjectMeshData.LoadedDXFFaces.Count - 1; i++)
		        	toCityObjectMeshData.LoadedDXFFaces.Add(fromCityObjectMeshData.LoadedDXFFaces[i]);

		        toCityObjectMeshData.LoadedDXFLines.Clear();
		        for (int i = 0; i <= fromCityObjectMeshData.LoadedDXFLines.Count - 1; i++)
		        	toCityObjectMeshData.LoadedDXFLines.Add(fromCityObjectMeshData.LoadedDXFLines[i]);
		        
		        // Each layer array becomes null or a shallow clone of the source, so later edits
		        // to the destination's elements do not reach the source.
		        toCityObjectMeshData.isLayerVisible = null;
				if (fromCityObjectMeshData.isLayerVisible != null) toCityObjectMeshData.isLayerVisible = (bool[] ) fromCityObjectMeshData.isLayerVisible.Clone();
				
		        toCityObjectMeshData.LayerNames = null;
				if (fromCityObjectMeshData.LayerNames != null) toCityObjectMeshData.LayerNames = (string[]) fromCityObjectMeshData.LayerNames.Clone();

				toCityObjectMeshData.isLinesVisible = fromCityObjectMeshData.isLinesVisible;
				
				toCityObjectMeshData.isStoppingIsovists = fromCityObjectMeshData.isStoppingIsovists;
				
				// Passes the destination's existing DefaultCityItemData, so the reference held by
				// the destination does not change.
				CityItemData.Copy(fromCityObjectMeshData.DefaultCityItemData, toCityObjectMeshData.DefaultCityItemData);
			}

			/// <summary>
			/// Compares Scale, layer arrays, line visibility, and every face and line pairwise in
			/// stored order. Name, ID, BasePoint, isStoppingIsovists, DefaultCityItemData and each
			/// face's iColorIndex are not compared. The same faces in a different order count as
			/// unequal. Both arguments must be non-null.
			/// </summary>
			public static bool GetCityObjectMeshDataEqual(CityObjectMeshData CityObjectMeshData1, CityObjectMeshData CityObjectMeshData2)
			{
				if (CityObjectMeshData1.Scale != CityObjectMeshData2.Scale) return false;
				
				// These null-mismatch tests let the loops below assume that when the first
				// object's array is non-null, the second's is too.
				if (CityObjectMeshData1.LayerNames == null && CityObjectMeshData2.LayerNames != null) return false;
				if (CityObjectMeshData1.LayerNames != null && CityObjectMeshData2.LayerNames == null) return false;

				if (CityObjectMeshData1.isLayerVisible == null && CityObjectMeshData2.isLayerVisible != null) return false;
				if (CityObjectMeshData1.isLayerVisible != null && CityObjectMeshData2.isLayerVisible == null) return false;
				
				if (CityObjectMeshData1.isLinesVisible != CityObjectMeshData2.isLinesVisible) return false;
				
				if (CityObjectMeshData1.LayerNames != null)
				{
					if (CityObjectMeshData1.LayerNames.Length != CityObjectMeshData2.LayerNames.Length) return false;
					// Strings are compared by value with ==.
					for (int i = 0; i <= CityObjectMeshData1.LayerNames.Length - 1; i++) 
						if (CityObjectMeshData1.LayerNames[i] != CityObjectMeshData2.LayerNames[i]) return false;
				}
					
				if (CityObjectMeshData1.isLayerVisible != null)
				{
					if (CityObjectMeshData1.isLayerVisible.Length != CityObjectMeshData2.isLayerVisible.Length) return false;
					for (int i = 0; i <= CityObjectMeshData1.isLayerVisible.Length - 1; i++)
							if (CityObjectMeshData1.isLayerVisible[i] != CityObjectMeshData2.isLayerVisible[i]) return false;
				}
				
				// Counts are checked first so the paired index loops stay within both collections.
				if (CityObjectMeshData1.LoadedDXFFaces.Count != CityObjectMeshData2.LoadedDXFFaces.Count) return false;
		        for (int i = 0; i <= CityObjectMeshData1.LoadedDXFFaces.Count - 1; i++)
		        {
					if (CityObjectMeshData1.LoadedDXFFaces[i].Color != CityObjectMeshData2.LoadedDXFFaces[i].Color) return false;
					if (CityObjectMeshData1.LoadedDXFFaces[i].v1 != CityObjectMeshData2.LoadedDXFFaces[i].v1) return false;
					if (CityObjectMeshData1.LoadedDXFFaces[i].v2 != CityObjectMeshData2.LoadedDXFFaces[i].v2) return false;
					if (CityObjectMeshData1.LoadedDXFFaces[i].v3 != CityObjectMeshData2.LoadedDXFFaces[i].v3) return false;
					if (CityObjectMeshData1.LoadedDXFFaces[i].iLayerIndex != CityObjectMeshData2.LoadedDXFFaces[i].iLayerIndex) return false;
		        }
		        
				if (CityObjectMeshData1.LoadedDXFLines.Count != CityObjectMeshData2.LoadedDXFLines.Count) return false;
		        for (int i = 0; i <= CityObjectMeshData1.LoadedDXFLines.Count - 1; i++)
		        {
					if (CityObjectMeshData1.LoadedDXFLines[i].Color != CityObjectMeshData2.LoadedDXFLines[i].Color) return false;
					if (CityObjectMeshData1.LoadedDXFLines[i].v1 != CityObjectMeshData2.LoadedDXFLines[i].v1) return false;
					if (CityObjectMeshData1.LoadedDXFLines[i].v2 != CityObjectMeshData2.LoadedDXFLines[i].v2) return false;
					if (CityObjectMeshData1.LoadedDXFLines[i].iLayerIndex != CityObjectMeshData2.LoadedDXFLines[i].iLayerIndex) return false;
		        }
		        
				return true;
			}

		    // For tests:
		    public bool isEmpty()
		    {
		        // A null collection counts as empty; a single face or line makes the mesh
		        // non-empty.
		        if (LoadedDXFFaces != null) if (LoadedDXFFaces.Count > 0) return false;
		        if (LoadedDXFLines != null) if (LoadedDXFLines.Count > 0) return false;
				
				return true;
		    }
		    // for BasePoint calculations:
		    public Vector3 GetBasePointFromMesh(bool isMiddle)
		    {
		        // Returns the zero vector when there are no faces, even if lines exist. Otherwise
		        // the lines widen the extent found from the faces.
		        Vector3 aBasePoint = new Vector3(0f,0f,0f);

		        if (LoadedDXFFaces == null) return aBasePoint; if (LoadedDXFFaces.Count == 0) return aBasePoint;
		        // Each minimum starts at the largest float and each maximum at float.MinValue, the
		        // most negative float, so the first vertex replaces them.
		        float iXMin = float.MaxValue;
		        float iXMax = float.MinValue;
		        float iYMin = float.MaxValue;
		        float iYMax = System.Single.MinValue;
		        float iZMin = float.MaxValue;
		        float iZMax = System.Single.MinValue;

		        for (int i = 0; i <= LoadedDXFFaces.Count - 1; i++)
		        {
		            // Min
		            iXMin = Math.Min(iXMin, LoadedDXFFaces[i].v1.X);
		            iXMin = Math.Min(iXMin, LoadedDXFFaces[i].v2.X);
		            iXMin = Math.Min(iXMin, LoadedDXFFaces[i].v3.X);

		            iYMin = Math.Min(iYMin, LoadedDXFFaces[i].v1.Y);
		            iYMin = Math.Min(iYMin, LoadedDXFFaces[i].v2.Y);
		            iYMin = Math.Min(iYMin, LoadedDXFFaces[i].v3.Y);

		            iZMin = Math.Min(iZMin, LoadedDXFFaces[i].v1.Z);
		            iZMin = Math.Min(iZMin, LoadedDXFFaces[i].v2.Z);
		            iZMin = Math.Min(iZMin, LoadedDXFFaces[i].v3.Z);

		            // Max
		            iXMax = Math.Max(iXMax, LoadedDXFFaces[i].v1.X);
		            iXMax = Math.Max(iXMax, LoadedDXFFaces[i].v2.X);
		            iXMax = Math.Max(iXMax, LoadedDXFFaces[i].v3.X);

		            iYMax = Math.Max(iYMax, LoadedDXFFaces[i].v1.Y);
		            iYMax = Math.Max(iYMax, LoadedDXFFaces[i].v2.Y);
		            iYMax = Math.Max(iYMax, LoadedDXFFaces[i].v3.Y);

		            iZMax = Math.Max(iZMax, LoadedDXFFaces[i].v1.Z);
		            iZMax = Math.Max(iZMax, LoadedDXFFaces[i].v2.Z);
		            iZMax = Math.Max(iZMax, LoadedDXFFaces[i].v3.Z);
		        }

		        for (int i = 0; i <= LoadedDXFLines.Count - 1; i++)
		        {
		            // Min
		            iXMin = Math.Min(iXMin, LoadedDXFLines[i].v1.X);
		            iXMin = Math.Min(iXMin, LoadedDXFLines[i].v2.X);

		            iYMin = Math.Min(iYMin, LoadedDXFLines[i].v1.Y);
		            iYMin = Math.Min(iYMin, LoadedDXFLines[i].v2.Y);

		            iZMin = Math.Min(iZMin, LoadedDXFLines[i].v1.Z);
		            iZMin = Math.Min(iZMin, LoadedDXFLines[i].v2.Z);

		            // Max
		            iXMax = Math.Max(iXMax, LoadedDXFLines[i].v1.X);
		            iXMax = Math.Max(iXMax, LoadedDXFLines[i].v2.X);

		            iYMax = Math.Max(iYMax, LoadedDXFLines[i].v1.Y);
		            iYMax = Math.Max(iYMax, LoadedDXFLines[i].v2.Y);

		            iZMax = Math.Max(iZMax, LoadedDXFLines[i].v1.Z);
		            iZMax = Math.Max(iZMax, LoadedDXFLines[i].v2.Z);
		        }

		        // With isMiddle false the result is the lowest corner (xmin, ymin, zmin); with
		        // true it is the XY centre at the lowest Z. Example: X 0..6, Y 0..8, Z 2..5 gives
		        // (0,0,2) or (3,4,2).
		        if (isMiddle == false) return new Vector3(iXMin, iYMin, iZMin);
		        else return new Vector3(0.5f*(iXMin + iXMax),0.5f*(iYMin + iYMax),iZMin);
		    }

		    /// <summary>
		    /// SetMeshMeasuremnts sets the minimum bounding (square) box, radius and height of the mesh 
		    /// This means we don't have to re-measure every time
		    /// </summary>
		    public void SetMeshMeasurements()
		    {
		        // Scans every corner of every face and line for the axis-aligned extent, then
		        // derives radius, height and centre. Unlike GetBasePointFromMesh, lines count even
		        // when there are no faces. Both collections must be non-null.
		        float iXMin = float.MaxValue;
		        float iXMax = float.MinValue;
		        float iYMin = float.MaxValue;
		        float iYMax = System.Single.MinValue;
		        float iZMin = float.MaxValue;
		        float iZMax = System.Single.MinValue;

		        for (int i = 0; i <= LoadedDXFFaces.Count - 1; i++)
		        {
		            // Min
		            iXMin = Math.Min(iXMin, LoadedDXFFaces[i].v1.X);
		            iXMin = Math.Min(iXMin, LoadedDXFFaces[i].v2.X);
		            iXMin = Math.Min(iXMin, LoadedDXFFaces[i].v3.X);

		            iYMin = Math.Min(iYMin, LoadedDXFFaces[i].v1.Y);
		            iYMin = Math.Min(iYMin, LoadedDXFFaces[i].v2.Y);
		            iYMin = Math.Min(iYMin, LoadedDXFFaces[i].v3.Y);

		            iZMin = Math.Min(iZMin, LoadedDXFFaces[i].v1.Z);
		            iZMin = Math.Min(iZMin, LoadedDXFFaces[i].v2.Z);
		            iZMin = Math.Min(iZMin, LoadedDXFFaces[i].v3.Z);

		            // Max
		            iXMax = Math.Max(iXMax, LoadedDXFFaces[i].v1.X);
		            iXMax = Math.Max(iXMax, LoadedDXFFaces[i].v2.X);
		            iXMax = Math.Max(iXMax, LoadedDXFFaces[i].v3.X);

		            iYMax = Math.Max(iYMax, LoadedDXFFaces[i].v1.Y);
		            iYMax = Math.Max(iYMax, LoadedDXFFaces[i].v2.Y);
		            iYMax = Math.Max(iYMax, LoadedDXFFaces[i].v3.Y);

		            iZMax = Math.Max(iZMax, LoadedDXFFaces[i].v1.Z);
		            iZMax = Math.Max(iZMax, LoadedDXFFaces[i].v2.Z);
		            iZMax = Math.Max(iZMax, LoadedDXFFaces[i].v3.Z);
		        }

		        for (int i = 0; i <= LoadedDXFLines.Count - 1; i++)
		        {
		            // Min
		            iXMin = Math.Min(iXMin, LoadedDXFLines[i].v1.X);
		            iXMin = Math.Min(iXMin, LoadedDXFLines[i].v2.X);

		            iYMin = Math.Min(iYMin, LoadedDXFLines[i].v1.Y);
		            iYMin = Math.Min(iYMin, LoadedDXFLines[i].v2.Y);

		            iZMin = Math.Min(iZMin, LoadedDXFLines[i].v1.Z);
		            iZMin = Math.Min(iZMin, LoadedDXFLines[i].v2.Z);

		            // Max
		            iXMax = Math.Max(iXMax, LoadedDXFLines[i].v1.X);
		            iXMax = Math.Max(iXMax, LoadedDXFLines[i].v2.X);

		            iYMax = Math.Max(iYMax, LoadedDXFLines[i].v1.Y);
		            iYMax = Math.Max(iYMax, LoadedDXFLines[i].v2.Y);

		            iZMax = Math.Max(iZMax, LoadedDXFLines[i].v1.Z);
		            iZMax = Math.Max(iZMax, LoadedDXFLines[i].v2.Z);
		        }
		        
		        // With nothing to measure the sentinels are never replaced, so zeros are stored
		        // instead. A zero radius makes ConstructXYProjectionBitmap skip rasterising, and
		        // zero rather than NaN stops the properties from re-measuring on every read.
		        if (LoadedDXFFaces.Count + LoadedDXFLines.Count == 0)
		        {
		        	l_MeshRadius = 0;
			        l_MeshHeight = 0;
			        l_MeshCentrePoint = new Vector3(0f,0f,0f);
		        	return;
		        }
		        
		        // Half the XY diagonal of the extent: X 0..6 and Y 0..8 give sqrt(0.25·36 +
		        // 0.25·64) = sqrt(25) = 5. The second term is a double, so the sum is computed in
		        // double before the cast.
		        l_MeshRadius = (float) Math.Sqrt( 0.25f*(iXMin - iXMax)*(iXMin - iXMax) + 0.25*(iYMin - iYMax)*(iYMin - iYMax));
		        // Z extent of the mesh: Z 2..5 gives 3.
		        l_MeshHeight = Math.Abs(iZMin - iZMax);
		        // XY middle at the lowest Z, matching GetBasePointFromMesh(true) whenever there
		        // are faces.
		        l_MeshCentrePoint = new Vector3(0.5f*(iXMin + iXMax),0.5f*(iYMin + iYMax),iZMin);
		    }
		    
		    
		    /// <summary>
		    /// The MeshRadius is the radius of its position in the XY plane, if it has a best squre bounding box.
		    /// </summary>
		    public float MeshRadius 
		    {
		    	get
		    	{
		    		// Measures on first read only; later reads return the cached value even if the
		    		// geometry has changed since.
		    		if (float.IsNaN(l_MeshRadius)) SetMeshMeasurements();
		    		return l_MeshRadius;
		    	}
		    }
		    
		    /// <summary>
		    /// The MeshHeight is the height of the bounding box of the mesh.
		    /// </summary>
		    public float MeshHeight
		    {
		    	get
		    	{
		    		// Same lazy rule as MeshRadius.
		    		if (float.IsNaN(l_MeshHeight)) SetMeshMeasurements();
		    		return l_MeshHeight;
		    	}
		    }
		    
		    /// <summary>
		    /// The MeshCentrePoint is the middle of the bounding box of the mesh
		    /// </summary>
		    public Vector3 MeshCentrePoint 
		    {
		    	get
		    	{
		    		// Tests the radius rather than the centre, because the centre starts as a
		    		// valid (0,0,0) and the three fields are always filled together.
		    		if (float.IsNaN(l_MeshRadius)) SetMeshMeasurements();
		    		return l_MeshCentrePoint;
		    	}
		    }

			/// <summary>
		    /// FaceCollection is a strongly typed triangle faces
		    /// With colors and layer info attached.
		    /// Is used for renedering
		    /// </summary>
		    public class FaceCollection: CollectionBase
		    {
				/// <summary>
				/// CollectionBase keeps each Face boxed in an untyped list; this Add and the
				/// indexer give typed access.
				/// </summary>
				public void Add(Face aFace)
			    {
			        List.Add(aFace);
			    }
			    	
		        /// <summary>
		        /// A struct that holds an indivdual face
		        /// </summary>
		        public struct Face
		        {
		            public Vector3 v1;
		            public Vector3 v2;
		            public Vector3 v3;
		            public Color Color;
		            /// <summary>
		            /// Position in the array returned by SetColorArray. It is 0 after construction
		            /// or Load, and it is neither saved nor compared.
		            /// </summary>
		            public int iColorIndex;
		            public int iLayerIndex;  // For visibility

		            public Face(Vector3 av1, Vector3 av2, Vector3 av3, Color aColor, int aLayerIndex) {
		                v1 = av1;
		                v2 = av2;
		                v3 = av3;
		                Color = aColor;
		                iColorIndex = 0;
		                iLayerIndex = aLayerIndex;
		            }
		        }
		        
		        /// <summary>
		        /// The getter returns an unboxed copy, so a field cannot be assigned through
		        /// this[i]. Copy the face, modify it and assign it back, as SetColorArray does.
		        /// </summary>
		        public Face this[int i] 
				{
					get { return (Face) List[i]; }
					set { List[i] = value; }
				}
				
				/// <summary>
				/// Builds an array of distinct face colours and stores each face's position in it.
				/// Entries 0 and 1 are always Black and Gray, and further colours follow in order
				/// of first appearance. Example: faces Red, Blue, Red give Black, Gray, Red, Blue
				/// with indices 2, 3, 2; a Black face would get index 0.
				/// </summary>
				public System.Drawing.Color[] SetColorArray()
		        {
		            ArrayList _FaceColors = new ArrayList();
					_FaceColors.Add(Color.Black);
					_FaceColors.Add(Color.Gray);
					
		            for (int i = 0; i <= Count - 1; i++)
		            {
		                Face iFace = this[i];
		                iFace.iColorIndex = AddColorToArrayList(_FaceColors, this[i].Color);
		                // Writing back is what makes the new index stick, since iFace is a copy.
		                this[i] = iFace;
		            }
		            
		            Color[] ColorArray = new Color[_FaceColors.Count];
		            for (int i = 0; i <= _FaceColors.Count - 1; i++)
		                ColorArray[i] = (Color) _FaceColors[i];
		            
		            return ColorArray;
		        }
		        
				/// <summary>
				/// Linear search that returns the first matching position, or appends the colour
				/// and returns its new position.
				/// </summary>
				private int AddColorToArrayList(ArrayList ColorArray, Color aColor)
		        {
		            for (int i = 0; i <= ColorArray.Count - 1; i++)
		                if ((Color) ColorArray[i] == aColor) return i;
		            ColorArray.Add(aColor);
		            return ColorArray.Count - 1;
		        }

				/// <summary>
		        /// Save(writer) takes a bytewise approach to saving all faces in the Faces Collection
		        /// This means really fast save times and with 1/3 the file size of traditional XML  (SIGGRAPH paper experiment)
		        /// </summary>
		        /// <param name="writer"></param>
		        public void Save(XmlTextWriter writer)
		        {
		            // Writes the element with an NFaces attribute and one base64 block of 44 bytes
		            // per face: nine floats (v1, v2, v3 as X, Y, Z), the colour as an ARGB int,
		            // then the layer index. Load decodes in exactly this order.
		            writer.WriteStartElement("FaceCollection");
		            writer.WriteAttributeString("NFaces", Count.ToString());

		            // An empty collection is written as the element with NFaces="0" and no
		            // content.
		            if (Count > 0)
		            {
		                // Calculate byte size:
		                // Each face has 3 vectors.  Three float per vector
		                // 4 bytes per float. Colour is represented by an integer (4 bytes)
		                // the layer index is an integer (4 bytes)
		                int iByteCount = ((Count * 3 * 3 * 4) + (Count * 4) + (Count * 4));
		                int iIndex = 0; // index in the byte array

		                Byte[] bytes = new Byte[iByteCount];

		                foreach (Face aFace in this)
		                {
		                    // BitConverter uses the platform's byte order, and Load relies on
		                    // reading with that same order.
		                    System.Array.Copy(BitConverter.GetBytes(aFace.v1.X), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aFace.v1.Y), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aFace.v1.Z), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aFace.v2.X), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aFace.v2.Y), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aFace.v2.Z), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aFace.v3.X), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aFace.v3.Y), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aFace.v3.Z), 0, bytes, iIndex, 4); iIndex += 4;
		                    // Only the 32-bit ARGB value is kept, so a named colour loads back as
		                    // an equivalent unnamed ARGB colour.
		                    System.Array.Copy(BitConverter.GetBytes(aFace.Color.ToArgb()), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aFace.iLayerIndex), 0, bytes, iIndex, 4); iIndex += 4;
		                }
		                // Write to xml
		                writer.WriteBase64(bytes, 0, iByteCount);
		            }
		            writer.WriteEndElement();
		        }
		
				/// <summary>
		        /// Load(reader) takes a bytewise approach to loading all faces into the Faces Collection
		        /// This means really fast save times and with 1/3 the file size of traditional XML  (SIGGRAPH paper experiment)
		        /// </summary>
		        /// <param name="reader"></param>
		        public void Load(XmlReader reader)
		        {
		            // Expects the reader on the FaceCollection element. Clear runs before anything
		            // is decoded, so faces present before the call are always discarded.
		            int iBufferSize = 4096;
		            Byte[] bytebuffer = new byte[iBufferSize];
		            int iRead = 0;

		            int iNumFaces = 0;
		            int iIndex = 0;
		            // A missing or unparsable NFaces counts as zero; the collection is then left
		            // empty and the content is not read.
		            try { iNumFaces = int.Parse(reader["NFaces"]); }
		            catch { iNumFaces = 0; }
		            Clear();
		            
		            // One Face is reused for every record. Add boxes a copy, so earlier entries
		            // keep their values, and iColorIndex stays 0.
		            Face aFace = new Face();
		            if (iNumFaces > 0)
		            {
		                // Any exception while reading or decoding, such as data shorter than
		                // NFaces records, is caught and ignored, which leaves the faces already
		                // added in place.
		                try
		                {
		                    System.IO.MemoryStream mem = new System.IO.MemoryStream();
		                    // Base64 content is decoded in 4096-byte chunks into a memory stream,
		                    // and the loop ends when a call returns fewer bytes than the buffer
		                    // holds.
		                    do {
		                        iRead = reader.ReadElementContentAsBase64(bytebuffer, 0, iBufferSize);
		                        mem.Write(bytebuffer, 0, iRead);
		                    }
		                    while (iRead >= iBufferSize);
		                    byte[] read = mem.ToArray();

		                    // The record count comes from the NFaces attribute, not from the data
		                    // length. Each pass consumes 44 bytes.
		                    for (int j = 0; j <= iNumFaces - 1; j++)
		                    {
		                        // Decode all the byudabuddas
		                        aFace.v1.X = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        aFace.v1.Y = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        aFace.v1.Z = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        aFace.v2.X = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        aFace.v2.Y = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        aFace.v2.Z = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        aFace.v3.X = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        aFace.v3.Y = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        aFace.v3.Z = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        aFace.Color = Color.FromArgb(System.BitConverter.ToInt32(read, iIndex)); iIndex += 4;
		                        aFace.iLayerIndex = System.BitConverter.ToInt32(read, iIndex); iIndex += 4;
		                        
		                        Add(aFace);
		                    }
		                }
		                catch
		                {
		                }
		            }
		        }
		    }

			/// <summary>
		    /// LineCollection is a strongly typed collection
		    /// With colors and layer info attached.
		    /// Is used for renedering
		    /// </summary>
		    public class LinesCollection: CollectionBase
		    {
		        /// <summary>
		        /// A struct that holds an indivdual line
		        /// </summary>
		        public struct Line
		        {
		            /// <summary>
		            /// A segment's two endpoints.
		            /// </summary>
		            public Vector3 v1;
		            public Vector3 v2;
		            public Color Color;
		            /// <summary>
		            /// Same layer-index and ARGB colour handling as Face; lines carry no colour
		            /// index.
		            /// </summary>
		            public int iLayerIndex;  // For visibility

		            public Line(Vector3 av1, Vector3 av2, Color aColor, int aLayerIndex) {
		                v1 = av1;
		                v2 = av2;
		                Color = aColor;
		                iLayerIndex = aLayerIndex;
		            }
		        }

				/// <summary>
				/// Add a line
				/// </summary>
				/// <param name="aLine"></param>
				public void Add(Line aLine)
			    {
			        List.Add(aLine);
			    }
			    
			    /// <summary>
			    /// As with faces, the getter returns a copy, so edits must be assigned back through
			    /// the setter.
			    /// </summary>
			    public Line this[int i] 
				{
					get {return (Line) List[i]; }
					set {List[i] = value; }
				}
				
				/// <summary>
		        /// Save(writer) takes a bytewise approach to saving all lines in the Lines Collection
		        /// This means really fast save times and with 1/3 the file size of traditional XML  (SIGGRAPH paper experiment)
		        /// </summary>
		        /// <param name="writer"></param>
		        public void Save(XmlTextWriter writer)
		        {
		            // Writes the element with an NLines attribute and one base64 block of 32 bytes
		            // per line: six floats for v1 and v2, the colour as ARGB, then the layer
		            // index.
		            writer.WriteStartElement("LineCollection");
		            writer.WriteAttributeString("NLines", Count.ToString());

		            if (Count > 0)
		            {
		                // 24 + 4 + 4 = 32 bytes per line, so 5 lines take 160 bytes.
		                int iByteCount = ((Count * 3 * 2 * 4) + (Count * 4) + (Count * 4));
		                int iIndex = 0; // index in the byte array

		                Byte[] bytes = new Byte[iByteCount];
		                foreach (Line aLine in this) 
		                {
		                    System.Array.Copy(BitConverter.GetBytes(aLine.v1.X), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aLine.v1.Y), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aLine.v1.Z), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aLine.v2.X), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aLine.v2.Y), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aLine.v2.Z), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aLine.Color.ToArgb()), 0, bytes, iIndex, 4); iIndex += 4;
		                    System.Array.Copy(BitConverter.GetBytes(aLine.iLayerIndex), 0, bytes, iIndex, 4); iIndex += 4;
		                }
		                // Write to xml
		                writer.WriteBase64(bytes, 0, iByteCount);
		            }
		            writer.WriteEndElement();
		        }

				/// <summary>
		        /// Load(reader) takes a bytewise approach to loading all lines into the Lines Collection
		        /// This means really fast save times and with 1/3 the file size of traditional XML  (SIGGRAPH paper experiment)
		        /// </summary>
		        /// <param name="reader"></param>
		        public void Load(XmlReader reader)
		        {
		            // Now the LineCollection
		            int iBufferSize = 4096;
		            // Expects the reader on the LineCollection element; chunked reading works the
		            // same way as in the face Load.
		            Byte[] bytebuffer = new byte[iBufferSize];
		            int iRead = 0;

		            int iNumLines = 0;
		            int iIndex = 0;
		            try
		            {
		                // A missing or unparsable NLines counts as zero, leaving the cleared
		                // collection empty.
		                iNumLines = int.Parse(reader["NLines"]);
		            }
		            catch
		            {
		                iNumLines = 0;
		            }
		            Clear();
		            if (iNumLines > 0)
		            {
		                // Errors while reading or decoding are caught and ignored, keeping the
		                // lines added before the failure.
		                try
		                {
		                    System.IO.MemoryStream mem = new System.IO.MemoryStream();
		                    do {
		                        iRead = reader.ReadElementContentAsBase64(bytebuffer, 0, iBufferSize);
		                        mem.Write(bytebuffer, 0, iRead);
		                    }
		                    while (iRead >= iBufferSize);
		                    byte[] read = mem.ToArray();

		                    for (int iLine = 0; iLine < iNumLines; iLine++)
		                    {
		                        // Decode all the byudabuddas
		                        Line DecodedLine = new Line();

		                        // Fills a fresh Line per record in the order Save writes: v1, v2,
		                        // ARGB colour, layer index.
		                        DecodedLine.v1.X = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        DecodedLine.v1.Y = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        DecodedLine.v1.Z = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        DecodedLine.v2.X = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        DecodedLine.v2.Y = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        DecodedLine.v2.Z = System.BitConverter.ToSingle(read, iIndex); iIndex += 4;
		                        DecodedLine.Color = Color.FromArgb(System.BitConverter.ToInt32(read, iIndex)); iIndex += 4;
		                        DecodedLine.iLayerIndex = System.BitConverter.ToInt32(read, iIndex); iIndex += 4;
		                        Add(DecodedLine);
		                    }
		                }
		                catch
		                {
		                }
		            }
		        }
		    }
		    
		    #region Saving and loading
		    /// <summary>
		    /// Writes a CityObjectMeshData element: identity attributes, base point, layer arrays
		    /// and flags, then the FaceCollection, LineCollection and DefaultCityItemData children.
		    /// </summary>
		    public void Save(XmlTextWriter writer)
		    {
		        writer.WriteStartElement("CityObjectMeshData");
		        writer.WriteAttributeString("Name", Name);
		        writer.WriteAttributeString("ID", ID.ToString());
		        writer.WriteAttributeString("Scale", Scale.ToString());
		        
		        // General information:
		        XML.SaveXML("BasePoint", this.BasePoint, writer);
		
		        // Save layers data:
		        XML.SaveXML("isLayerVisible", isLayerVisible, writer);
		        XML.SaveXML("LayerNames", LayerNames, writer);
		        writer.WriteAttributeString("isLinesVisible", isLinesVisible.ToString());
		        writer.WriteAttributeString("isStoppingIsovists", isStoppingIsovists.ToString());
		        
		        // Write the FaceCollection
		        LoadedDXFFaces.Save(writer);
		        
		        // Now the LineCollection
		        LoadedDXFLines.Save(writer);
		
		        // write boundry conditions
		        DefaultCityItemData.Save(writer, "DefaultCityItemData");
		        
		        writer.WriteEndElement();
		    }

	        /// <summary>
	        /// Expects the reader on the CityObjectMeshData start element. ID and Scale are parsed
	        /// without a fallback, so a missing or malformed value throws; Name defaults to empty.
	        /// </summary>
	        public void Load(XmlReader reader)
	        {
	        	Name = reader["Name"]; if (Name == null) Name = "";
	            ID = long.Parse(reader["ID"]);
	            Scale = float.Parse(reader["Scale"]);
	            
	            BasePoint = XML.LoadXMLVector("BasePoint", reader);
	            isLayerVisible = XML.LoadXMLBoolArray("isLayerVisible", reader);
		        LayerNames = XML.LoadXMLStringArray("LayerNames", reader);
		        
		        // Missing or unparsable flags fall back to false for lines and true for isovists,
		        // matching the field defaults.
		        try {isLinesVisible = bool.Parse(reader["isLinesVisible"]); } catch {isLinesVisible = false; }
		        try {isStoppingIsovists = bool.Parse(reader["isStoppingIsovists"]); } catch {isStoppingIsovists = true; }

		        // ReadSubtree walks this element and all its descendants, so the switch matches
		        // these element names at any depth. Each collection's Load clears it first, so a
		        // repeated element keeps only the last one's content.
		        XmlReader subReader = reader.ReadSubtree();
		        while (subReader.Read())
		        {
		            if (subReader.NodeType == XmlNodeType.Element)
		            {
		                switch (subReader.Name)
		                {
		                    case "FaceCollection":
		                        // Loading new faces leaves earlier cached measurements and
		                        // projection in place; call SetMeshMeasurements and
		                        // ConstructXYProjectionBitmap afterwards if they were already
		                        // computed.
		                        LoadedDXFFaces.Load(subReader);
		                        break;
		                    case "LineCollection":
		                        LoadedDXFLines.Load(subReader);
		                        break;
		                    case "DefaultCityItemData":
		                        this.DefaultCityItemData.Load(subReader);
		                        break;
		                    case "CityItemBlockData":
		                        this.DefaultCityItemData.CityItemBlockData.Load(subReader); // work around for backwards compat
		                        break;
		                }
		            }
		        }
	        }
		    #endregion
	}
}
