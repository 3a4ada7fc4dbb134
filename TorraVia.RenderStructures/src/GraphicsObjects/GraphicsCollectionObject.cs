/*
 * Builds Direct3D 9 meshes for flat shapes extruded by a thickness and draws them with per-object
 * alpha and glow: cross and star landmarks, full and broken rings, arrows with solid, dashed or
 * dotted shafts, and isovist outlines with a small pyramid marker. Update rebuilds the whole list.
 * Each input object that yields faces becomes one RenderObject through three passes that must
 * agree: count vertices and faces, fill the vertices, then write indices in the same order. Sine
 * and cosine tables made by the constructor supply the circles. HighlightSelected sets flags that
 * Render reads, matching render objects to input objects by list position.
 */
using System;
using System.Collections;
using System.Drawing;
using TorraVia.DataStructures;
using SharpDX;
using SharpDX.Direct3D9;
using TorraVia.Textures;
using TorraVia.Utils;
using TorraVia.DataStructures.GraphicsObjects;
using Color = SharpDX.Color;

namespace TorraVia.RenderStructures.GraphicsObjects
{
    /// <summary>
    /// A collection of graphics objects which is directly rendered by TorraVia
    /// </summary>
    public class GraphicsCollectionObject
    {
        /// <summary>
        /// Private collection of objects
        /// </summary>
        private RenderObjectCollection allGraphicsObjects;
        /// <summary>
        /// Cosine and sine of 1001 evenly spaced angles from 0 to one full turn, in steps of
        /// 2π/1000. GetCos and GetSin read angles from these tables instead of calling Math, so
        /// ring geometry is resolved to one thousandth of a turn.
        /// </summary>
        private float[] cos1000;
        private float[] sin1000;
        /// <summary>
        /// Twenty-entry tables, one per rim point of each round dot in a dotted arrow shaft. Entry
        /// j lies at j/20 of a turn, so neighbouring rim points are 18 degrees apart.
        /// </summary>
        private float[] cosDot;
        private float[] sinDot;
        /// <summary>
        /// One hundred rim directions for an isovist drawn as a default circle, 3.6 degrees apart.
        /// They are read only when the isovist object supplies no IsovistAzimuths of its own.
        /// </summary>
        private float[] cosIsovist;
        private float[] sinIsovist;

        /// <summary>
        /// When true, Update builds landmark, place and default isovist geometry around the origin
        /// instead of the object's Position. Arrow vertices are still computed from Position and
        /// ArrowToPosition, and isovist polygon points are placed as given. This mode also makes a
        /// first build that yields a single object start hidden.
        /// </summary>
        private bool isZeroCentered;

        /// <summary>
        /// If true, the collection of graphics objects is rendered partially transparent
        /// </summary>
        private bool l_isTransparent;

        public int baseAlpha = 255;
        /// <summary>
        /// Alpha for objects whose group or phase is hidden and that are not selected. SetMaterials
        /// writes it into material slot 2 and Render writes it into slot 0. When it is 0 or below,
        /// Render skips such objects entirely.
        /// </summary>
        public int hiddenAlpha = 100;

        /// <summary>
        /// Rim point count per dot. The sizing pass, the vertex fill and the index pass all derive
        /// a dot's 82 vertices (21 per fan times two, plus 40 wall vertices) and 80 triangles (20 +
        /// 20 + 40) from it. Changing it therefore resizes all three consistently.
        /// </summary>
        private int nArrowDotAzimuths = 20;
        /// <summary>
        /// Default rim point count for an isovist drawn as a circle of radius Range. The cosIsovist
        /// and sinIsovist tables are sized from it, and circleSegs falls back to it when no
        /// IsovistAzimuths are given.
        /// </summary>
        private int nIsovistMarkerAzimuths = 100;

        /// <summary>
        /// Creates a new collection of graphics objects
        /// </summary>
        /// <param name="isZeroCentered">If true, the graphics object collection is shifted to be centered on the origin.</param>
        public GraphicsCollectionObject(bool isZeroCentered)
        {
            this.isZeroCentered = isZeroCentered;

            allGraphicsObjects = new RenderObjectCollection();
            // The collection was just created, so this call has nothing to visit yet. Materials
            // for real objects are set again at the end of every Update.
            SetMaterials();

            // The 1001st entry holds the values for a full turn, which equal those at index 0 up
            // to rounding. An index that rounding pushes to exactly 1000 in GetCos or GetSin
            // therefore still lands inside the table.
            sin1000 = new float[1001];
            cos1000 = new float[1001];
            for (int i = 0; i < 1001; i++)
            {
                // Example: i = 250 gives 2π·250/1000 = π/2, so sin1000[250] = 1 and cos1000[250]
                // is about 0.
                sin1000[i] = (float)Math.Sin(2 * Math.PI * i / 1000.0);
                cos1000[i] = (float)Math.Cos(2 * Math.PI * i / 1000.0);
            }

            cosDot = new float[nArrowDotAzimuths];
            sinDot = new float[nArrowDotAzimuths];
            for (int i = 0; i < nArrowDotAzimuths; i++)
            {
                // Example: j = 5 of 20 is a quarter turn, so sinDot[5] = 1 and cosDot[5] is about
                // 0. The table stops at j = 19 because the dot index pass wraps the last rim point
                // back to the first instead of storing a duplicate.
                sinDot[i] = (float)Math.Sin(2 * Math.PI * i / nArrowDotAzimuths);
                cosDot[i] = (float)Math.Cos(2 * Math.PI * i / nArrowDotAzimuths);
            }

            cosIsovist = new float[nIsovistMarkerAzimuths];
            sinIsovist = new float[nIsovistMarkerAzimuths];
            for (int i = 0; i < nIsovistMarkerAzimuths; i++)
            {
                // Entry j sits at j/100 of a turn. As with the dot table there is no closing
                // duplicate; the isovist index pass joins the last rim point back to the first.
                cosIsovist[i] = (float)Math.Cos(2 * Math.PI * i / nIsovistMarkerAzimuths);
                sinIsovist[i] = (float)Math.Sin(2 * Math.PI * i / nIsovistMarkerAzimuths);
            }
        }

        /// <summary>
        /// Looks up the cosine of an angle in radians from cos1000. The angle is first wrapped into
        /// one turn, then scaled to an index by truncation, so the result is the cosine of the
        /// nearest table angle at or below it. Example: 3π wraps to π, index 500, result −1. For
        /// −π/2 the else branch adds one turn, giving 3π/2, index 750, result about 0.
        /// </summary>
        private float GetCos(double angle)
        {
            double radAng = angle;
            // Positive angles lose whole turns through Floor. Zero and negative angles take the
            // else branch and gain enough whole turns to become non-negative. Example: −4π has
            // |−4π/2π| = 2, gains two turns and becomes 0, index 0.
            if (angle > 0)
            {
                radAng = angle - 2 * Math.PI * Math.Floor(angle / (2 * Math.PI));
            }
            else
            {
                radAng = angle + 2 * Math.PI * Math.Ceiling(Math.Abs(angle / (2 * Math.PI)));
            }
            // The cast truncates toward zero. With radAng in [0, 2π) the index runs from 0 to 999,
            // and the table's extra entry covers a rounding result of exactly 1000.
            return cos1000[(int)(1000 * radAng / (2 * Math.PI))];
        }

        /// <summary>
        /// Sine counterpart of GetCos with identical wrapping and truncation. Every ring point
        /// pairs a GetCos value with a GetSin value for the same angle, so both must wrap the same
        /// way for the point to sit on its circle. Example: π/2 stays as it is, index 250, result
        /// 1.
        /// </summary>
        private float GetSin(double angle)
        {
            double radAng = angle;
            if (angle > 0)
            {
                radAng = angle - 2 * Math.PI * Math.Floor(angle / (2 * Math.PI));
            }
            else
            {
                radAng = angle + 2 * Math.PI * Math.Ceiling(Math.Abs(angle / (2 * Math.PI)));
            }
            return sin1000[(int)(1000 * radAng / (2 * Math.PI))];
        }

        /// <summary>
        /// Sets the visibility of all objects in the group
        /// </summary>
        /// <value><c>true</c> if is visible; otherwise, <c>false</c>.</value>
        public bool isVisible
        {
            // Write-only. It applies the flag to every render object held at the moment of the
            // call. Update discards these objects and copies the old flags onto the new ones by
            // list position, so a value set here carries over only to rebuilt objects in the same
            // positions.
            set
            {
                foreach (RenderObject rObj in allGraphicsObjects)
                {
                    rObj.isVisible = value;
                }
            }
        }

        /// <summary>
        /// Sets the position of the centre of the group
        /// </summary>
        /// <value>The position.</value>
        public Vector3 Position
        {
            // Write-only. It gives every render object the same position, which Render hands to
            // each object's own Render call. Update creates fresh objects without assigning
            // position, so the position has to be set again after a rebuild.
            set
            {
                foreach (RenderObject rObj in allGraphicsObjects)
                {
                    rObj.position = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TorraVia.RenderStructures.GraphicsObjects.GraphicsCollectionObject"/> is semi-transparent
        /// </summary>
        /// <value><c>true</c> if this instance is transparent; otherwise, <c>false</c>.</value>
        public bool isTransparent
        {
            get
            {
                return l_isTransparent;
            }
            set
            {
                l_isTransparent = value;
                SetMaterials();
            }
        }

        /// <summary>
        /// Sets the group object's rendering material.
        /// </summary>
        public void SetMaterials()
        {
            {
                // Rewrites the three material slots of each render object. Slot 0 is plain white
                // with the object's stored transparency as alpha; slot 1 copies slot 0 and adds a
                // grey emissive; slot 2 is white at hiddenAlpha with a stronger emissive. Objects
                // built by Update already have their array, while the null branch gives any other
                // object the same three-subset, shadow-casting set-up.
                foreach (RenderObject rObj in allGraphicsObjects)
                {
                    if (rObj.materials == null)
                    {
                        rObj.materials = new Material[3];
                        rObj.isShadowCaster = true;
                        rObj.isShadowed = true;
                        rObj.nSubsets = 3;
                    }

                    // A new Material on every call clears any emissive value that Render left in
                    // slot 0 during earlier frames.
                    rObj.materials[0] = new Material();
                    // The colour channels come from Color.White's byte components, and the alpha
                    // comes straight from storedTransparency, which Update copied from the input
                    // object's Transparency.
                    rObj.materials[0].Diffuse = new Color4(Color.White.R, Color.White.G, Color.White.B, rObj.storedTransparency);
                    rObj.materials[0].Ambient = rObj.materials[0].Diffuse;
                    // Ambient and specular copy the diffuse colour, so all three lighting terms
                    // carry the same alpha.
                    rObj.materials[0].Specular= rObj.materials[0].Diffuse;

                    // Material is a value type, so this copies slot 0. The emissive set on the
                    // next line therefore changes slot 1 only, and slot 1 differs from slot 0 in
                    // nothing else.
                    rObj.materials[1] = rObj.materials[0];
                    rObj.materials[1].Emissive = new Color4((float)50, (float)50, (float)50, (float)50);

                    // Slot 2 is not replaced with a new Material, so any of its fields not written
                    // here keep whatever they held. Its alpha is hiddenAlpha, 100 unless changed,
                    // and its emissive of 120 per channel is the strongest of the three slots.
                    rObj.materials[2].Diffuse = new Color4(Color.White.R, Color.White.G, Color.White.B, hiddenAlpha);
                    rObj.materials[2].Ambient = rObj.materials[2].Diffuse;
                    rObj.materials[2].Specular = rObj.materials[2].Diffuse;
                    rObj.materials[2].Emissive = new Color4((float)120, (float)120, (float)120, (float)120);
                }
            }
        }

        /// <summary>
        /// Updates the collection's graphic object with new information
        /// </summary>
        /// <param name="graphicsObject">Contains newly updated information for the collection's graphic object</param>
        /// <param name="device">Handles the collection's graphic object meshes</param>
        public void Update(GraphicsObjectData graphicsObject, SharpDX.Direct3D9.Device device)
        {
            // Without a device no mesh or texture can be created, so the call returns and leaves
            // the current render objects unchanged.
            if (device == null)
            {
                return;
            }

            // The single object is wrapped in a new one-element collection. The collection
            // overload rebuilds everything, so afterwards this instance holds at most one render
            // object and all earlier ones are gone.
            GraphicsObjectCollectionData graphicsObjects = new GraphicsObjectCollectionData();
            graphicsObjects.Add(graphicsObject);
            Update(graphicsObjects, device);
        }

        /// <summary>
        /// Updates the collection's graphic objects with new information
        /// </summary>
        /// <param name="graphicsObjects">Contains newly updated information for the collection's
        /// graphic objects</param>
        /// <param name="device">Handles the collection's graphic object meshes</param>
        public void Update(GraphicsObjectCollectionData graphicsObjects, SharpDX.Direct3D9.Device device)
        {
            // numberOfColors is the divisor that turns each object's colour index into a texture u
            // coordinate further down. A texture built from this same list is created for every
            // render object.
            ArrayList colourList = graphicsObjects.SetColorArray();
            int numberOfColors = colourList.Count;
            // Per-shape constants: a cross has 8 arms, a star 5 points, and a full ring 100
            // samples per strip. placeRadialSectors and placeCircleSegments are only starting
            // values and are overwritten for each broken ring.
            int landmarkCross8Vertices = 8;
            int landmarkStar5Vertices = 5;
            int placePointRadialLinesPerSector = 100;
            int placeRadialSectors = 10;
            int placeCircleSegments = 3;
            // halfPi * 0.5, that is π/4, is the head angle throughout the arrow code. Math.Cos and
            // Math.Sin of it are both about 0.7071.
            float halfPi = (float)(Math.PI / 2);
            // circleSegs is shared by the three passes for one isovist. The sizing pass sets it
            // and the vertex and index passes read it, so it must not change between them.
            int circleSegs = nIsovistMarkerAzimuths;
         
            // Visibility flags are saved by list position before the objects are discarded, so
            // they can be copied onto the rebuilt objects at the end. The array stays null when
            // there were no objects, which the zero-centred rule at the end treats as a first
            // build.
            bool[] priorVisibility = null;
            if (allGraphicsObjects.Count > 0)
            {
                priorVisibility = new bool[allGraphicsObjects.Count];
            }
            for (int i = 0; i < allGraphicsObjects.Count; i++)
            {
                priorVisibility[i] = allGraphicsObjects[i].isVisible;
            }

            // After these calls the list is rebuilt from scratch. One render object is appended
            // per input object that yields faces, in input order.
            allGraphicsObjects.ClearAll();
            allGraphicsObjects.Clear();

            int nFacesTotal = 0;
            int nVerticesTotal = 0;

            float pivotZ, pivotCircleWidth, innerCircleWidth;
            double angleRad, angleNext, angleStart;

            // These variables are shared by an object's three passes. nArrowSegments is recomputed
            // in each pass from identical formulas, and the two buffer positions are reset to 0
            // before the vertex fill and again before the index pass.
            int nArrowSegments, iVertexBufferPosition, iIndexBufferPosition;


            // Each input object goes through sizing, vertex fill and index writing, which must
            // produce exactly the counts and order the sizing pass predicts. Before sizing,
            // ArrowToPosition.Z is overwritten with Position.Z on the input object itself. Arrows
            // therefore always lie flat at their start height, and the distances below are
            // measured in that horizontal plane.
            foreach (GraphicsObjectData gOb in graphicsObjects)
            {
                // Defines some temp variables used to draw arrows when updating the collection's graphic objects
                gOb.ArrowToPosition.Z = gOb.Position.Z;
                Vector3 to;
                Vector3 unitVec;
                Vector3 pos1, pos2, pos3, pos4, pos5, pos6, to1, to2, to3, to4, to5, to6;
                    
                float dotRadius;

                // Counts restart for every object because each object gets its own mesh, sized
                // only for itself.
                nFacesTotal = nVerticesTotal = 0;
                #region Get SoA size
                // Cross: each of the 8 arms takes 22 vertices and 12 triangles (3 base, 3 top, 6
                // for three wall quads), giving 176 vertices and 96 faces. Star: each of the 5
                // points takes 16 vertices and 8 triangles, giving 80 and 40.
                if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Landmark)
                {
                    if (gOb.LandmarkType == GraphicsObjectData.LandmarkTypes.Cross)
                    {
                        nFacesTotal = nFacesTotal + 12 * landmarkCross8Vertices;
                        nVerticesTotal = nVerticesTotal + 22 * landmarkCross8Vertices;
                    }
                    if (gOb.LandmarkType == GraphicsObjectData.LandmarkTypes.Star)
                    {
                        nFacesTotal = nFacesTotal + 8 * landmarkStar5Vertices;
                        nVerticesTotal = nVerticesTotal + 16 * landmarkStar5Vertices;
                    }
                }
                if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Place)
                {
                    // Full ring: four strips (base, outer wall, top, inner wall) of 100 vertex
                    // pairs each, 800 vertices in all. Each strip has 100 quads of two triangles,
                    // 800 faces in all. The last quad of each strip reuses the strip's first pair
                    // instead of a closing pair.
                    if (gOb.PlaceType == GraphicsObjectData.PlaceTypes.Circle)
                    {
                        nFacesTotal = nFacesTotal + placePointRadialLinesPerSector * 8;
                        nVerticesTotal = nVerticesTotal + placePointRadialLinesPerSector * 8;
                    }
                    if (gOb.PlaceType == GraphicsObjectData.PlaceTypes.BrokenCircle)
                    {
                        // The segment count is clamped to 2..30, and the 100 samples are split
                        // between segments by integer division. Example: 3 segments give 33
                        // sectors per arc. Each arc has four strips of 34 pairs plus two 4-vertex
                        // caps: 3·(8·34 + 8) = 840 vertices. It also has 4·33 quads plus 2 cap
                        // quads: 3·(8·33 + 4) = 804 faces.
                        placeCircleSegments = Math.Max(2, Math.Min(30, gOb.NumberOfSegments));
                        placeRadialSectors = placePointRadialLinesPerSector / placeCircleSegments;
                        nFacesTotal = nFacesTotal + placeCircleSegments * (8 * placeRadialSectors + 4);
                        nVerticesTotal = placeCircleSegments * (8 * (placeRadialSectors + 1) + 8);
                    }

                }
                if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Arrow)
                {
                    // Each arrow head, like a solid shaft, is a six-point outline extruded by
                    // Thickness. It takes 6 base + 6 top + 24 wall vertices = 36, and 4 base + 4
                    // top + 12 wall triangles = 20 faces. The end head below adds the same again.
                    if (gOb.ArrowBeginningStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                    {
                        nFacesTotal = nFacesTotal + 5 * 4;
                        nVerticesTotal = nVerticesTotal + 9 * 4;
                    }
                    if (gOb.ArrowEndStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                    {
                        nFacesTotal = nFacesTotal + 5 * 4;
                        nVerticesTotal = nVerticesTotal + 9 * 4;
                    }
                    // The solid shaft reuses the head layout. Any other middle style is split into
                    // repeated pieces whose number depends on the arrow's length.
                    if (gOb.ArrowMiddleStyle == GraphicsObjectData.ArrowMiddleStyles.Solid)
                    {
                        nFacesTotal = nFacesTotal + 5 * 4;
                        nVerticesTotal = nVerticesTotal + 9 * 4;
                    }
                    else
                    {
                        // Length of the arrow available for the middle elements.
                        double MidQuantity = Vector3.Distance(gOb.ArrowToPosition, gOb.Position);
                        // Calculates the arrow dimensions
                        double tempDimension = gOb.ArrowWidth * 3 * Math.Cos(halfPi * 0.5) + gOb.ArrowWidth * Math.Sin(halfPi * 0.5);
                        // tempDimension is 4·ArrowWidth·0.7071, about 2.83·ArrowWidth, and is
                        // taken off the length once for each end that has a head. Example:
                        // distance 50, ArrowWidth 2 and heads at both ends leave 50 − 2·5.66 ≈
                        // 38.69 for the middle.
                        if (gOb.ArrowEndStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                        {
                            MidQuantity = MidQuantity - tempDimension;
                        }
                        if (gOb.ArrowBeginningStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                        {
                            MidQuantity = MidQuantity - tempDimension;
                        }

                        // Reset so that an arrow whose middle has no room counts no pieces. Both
                        // later passes recompute the value rather than carrying it over.
                        nArrowSegments = 0;
                        if (MidQuantity > 0)
                        {

                            // Piece spacing is four widths with a floor of 4, or ArrowSpacing
                            // (also at least 4) when automatic spacing is off. Continuing the
                            // example, auto spacing 8 gives floor(38.69/8) = 4 pieces. A middle
                            // shorter than one spacing still gets one piece if it is at least
                            // ArrowWidth long, otherwise none.
                            double arrowspacing1 = Math.Max(gOb.ArrowWidth * 4, 4);
                            if (!gOb.isSpacingAuto)
                            {
                                arrowspacing1 = Math.Max((gOb.ArrowSpacing), 4);
                            }
                            nArrowSegments = (int)Math.Floor(MidQuantity / arrowspacing1);
                            if (nArrowSegments <= 0 && MidQuantity >= gOb.ArrowWidth)
                            {
                                nArrowSegments = 1;
                            }
                            // Each dash is a box built from 6 quads: 24 vertices and 12 triangles
                            // per piece.
                            if (gOb.ArrowMiddleStyle == GraphicsObjectData.ArrowMiddleStyles.Dashed)
                            {
                                nFacesTotal = nFacesTotal + nArrowSegments * 6 * 2;
                                nVerticesTotal = nVerticesTotal + nArrowSegments * 12 * 2;
                            }
                            else
                            {
                                // Each dot is two 20-triangle fans (bottom and top, each a centre
                                // plus 20 rim points) and a 40-triangle wall built from 20 vertex
                                // pairs. That is 80 faces and 82 vertices. The vertex fill and
                                // index pass repeat these formulas exactly, so all three must
                                // change together.
                                nFacesTotal = nFacesTotal + nArrowSegments * (nArrowDotAzimuths * 2 * 2);
                                nVerticesTotal = nVerticesTotal + nArrowSegments * ((nArrowDotAzimuths + 1) * 2 + nArrowDotAzimuths * 2);
                            }
                        }
                    }
                }
                if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Isovist)
                {

                    // Without IsovistAzimuths the outline is the 100-point default circle. With
                    // them, the count is the smaller of NIsovistAzimuths and the array length, so
                    // a larger NIsovistAzimuths never leads to reads past the array.
                    circleSegs = nIsovistMarkerAzimuths;
                    if (gOb.IsovistAzimuths != null)
                    {
                        circleSegs = Math.Min(gOb.NIsovistAzimuths, gOb.IsovistAzimuths.Length);
                    }
                    // The bottom fan, wall and top fan take 4·circleSegs triangles and
                    // 4·circleSegs + 2 vertices; the marker adds 3 triangles on 4 vertices.
                    // Example: 100 outline points give 403 faces and 406 vertices.
                    nFacesTotal = nFacesTotal + circleSegs * 2 * 2;
                    nVerticesTotal = nVerticesTotal + (circleSegs + 1) * 2 + (circleSegs) * 2;
                    nFacesTotal = nFacesTotal + 1 * 3;
                    nVerticesTotal = nVerticesTotal + 4;
                }
                
                #endregion Get SoA size

                // An object whose type or settings yield no faces gets no render object. The
                // rebuilt list can therefore be shorter than the input, with later entries
                // shifted. HighlightSelected and the visibility restore both pair entries by
                // position.
                if (nFacesTotal > 0)
                {
                    RenderObject rObj = new RenderObject();
                    // Three material slots and three subsets, matching SetMaterials. The slots are
                    // filled when SetMaterials runs after all objects are built.
                    rObj.materials = new Material[3];
                    rObj.isShadowCaster = true;
                    rObj.isShadowed = true;
                    rObj.nSubsets = 3;

                    // Kept on the render object because Render rebuilds material slot 0 from it
                    // every frame.
                    rObj.storedTransparency = gOb.Transparency;
                    
                    // Marks isovists so that Render draws them in a separate loop after every
                    // other object.
                    rObj.isStoredIsovist = gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Isovist;
                    
                    rObj.isModelEffectOverrideValid = false;

                    // A colour-map bitmap and texture are generated from the whole colour list for
                    // each render object rather than shared between objects. iColorIndex1 below
                    // picks this object's colour out of it.
                    Bitmap colorMap = Colours.GenerateColorMap(colourList);

                    rObj.objectTexture = TextureManager.LoadTextureFromBitmap(colorMap, device);

                    // Sized by the sizing pass. Every write below must stay inside this array and
                    // fill it exactly, because the whole array is copied into the mesh's vertex
                    // buffer.
                    CustomVertex.PositionNormalTextured[] footprintVertices = new CustomVertex.PositionNormalTextured[nVerticesTotal];

                    rObj.BlockIDThresholds.Clear();
                    rObj.GroupIDThresholds.Clear();
                    rObj.PhaseIDThresholds.Clear();

                    // pX, pY and pZ anchor the landmark, place and default isovist shapes. In
                    // zero-centred mode all three become 0 and the shape is built around the
                    // origin.
                    float pX = (gOb.Position.X);
                    float pY = (gOb.Position.Y);
                    float pZ = (gOb.Position.Z);
                    if (isZeroCentered)
                    {
                        float zee = 0;
                        pZ = zee;
                        pY = zee;
                        pX = zee;
                    }
                    // Top-face height: every extruded shape spans pZ to pivotZ. Example:
                    // Position.Z 10 and Thickness 0.5 give a top at 10.5.
                    pivotZ = (float)(pZ + gOb.Thickness);
                    // Texture u for this object's colour. Example: colour index 1 of 4 colours
                    // gives (1 + 0.5)/4 = 0.375, the middle of the u range 0.25 to 0.5.
                    float iColorIndex1 = (gOb.iColorIndex1 + 0.5f) / numberOfColors;
                    float thickness = (float)(gOb.Thickness);
                    // Every shape branch below writes from the start of this object's own array.
                    iVertexBufferPosition = 0;

                    if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Landmark)
                    {
                        if (gOb.LandmarkType == GraphicsObjectData.LandmarkTypes.Cross)
                        {
                            // Cross landmark
                            Vector3[] shapeCross8 = GraphicsObjectData.ShapeCross8;
                            // ShapeCross8 is read as 8 arms of 3 consecutive outline points. xs
                            // and ys hold the rotated copies in 24 slots, so the shape must have
                            // no more than 24 points.
                            landmarkCross8Vertices = 8;
                            // Each outline point is rotated by Orientation, in radians, about the
                            // shape origin before scaling. Example: Orientation π/2 turns point
                            // (1, 0) into (0, 1).
                            float cosR = (float)Math.Cos(gOb.Orientation);
                            float sinR = (float)Math.Sin(gOb.Orientation);
                            float[] xs = new float[landmarkCross8Vertices * 3];
                            float[] ys = new float[landmarkCross8Vertices * 3];
                            // Outline coordinates are multiplied by half of Size. Example: Size 10
                            // places a point at (1, 0) 5 units from the centre.
                            pivotCircleWidth = (float)gOb.Size * 0.5f;
                            for (int i = 0; i < shapeCross8.Length; i++)
                            {
                                xs[i] = shapeCross8[i].X * cosR - shapeCross8[i].Y * sinR;
                                ys[i] = shapeCross8[i].X * sinR + shapeCross8[i].Y * cosR;
                            }
                            for (int i = 0; i < landmarkCross8Vertices; i++)
                            {
                                // im1 is the previous arm, with arm 0 wrapping to arm 7; the
                                // previous arm's last point closes the gap between arms. Each arm
                                // gets 22 vertices. Slots 0–4 are the base: centre, previous arm's
                                // last point, then this arm's three points. Slots 5–9 repeat them
                                // at pivotZ. Slots 10–21 are three wall quads of base and top
                                // corners, for the edges previous-last to first, first to second,
                                // and second to third.
                                int im1 = (i == 0) ? (landmarkCross8Vertices - 1) : (i - 1);

                                // Every vertex gets the same normal (0, 0, −1) and the object's
                                // colour u. Only v differs, taking 0, 1 or 2 by vertex role.
                                footprintVertices[0 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3(pX, pY, pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[1 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[im1 * 3 + 2]), (float)(pY + pivotCircleWidth * ys[im1 * 3 + 2]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[2 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 0]), (float)(pY + pivotCircleWidth * ys[i * 3 + 0]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[3 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 1]), (float)(pY + pivotCircleWidth * ys[i * 3 + 1]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[4 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 2]), (float)(pY + pivotCircleWidth * ys[i * 3 + 2]), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[5 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3(pX, pY, pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[6 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[im1 * 3 + 2]), (float)(pY + pivotCircleWidth * ys[im1 * 3 + 2]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);
                                footprintVertices[7 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 0]), (float)(pY + pivotCircleWidth * ys[i * 3 + 0]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);
                                footprintVertices[8 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 1]), (float)(pY + pivotCircleWidth * ys[i * 3 + 1]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);
                                footprintVertices[9 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 2]), (float)(pY + pivotCircleWidth * ys[i * 3 + 2]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0f);
                                footprintVertices[10 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[im1 * 3 + 2]), (float)(pY + pivotCircleWidth * ys[im1 * 3 + 2]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[11 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 0]), (float)(pY + pivotCircleWidth * ys[i * 3 + 0]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[12 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[im1 * 3 + 2]), (float)(pY + pivotCircleWidth * ys[im1 * 3 + 2]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);
                                footprintVertices[13 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 0]), (float)(pY + pivotCircleWidth * ys[i * 3 + 0]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);
                                footprintVertices[14 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 0]), (float)(pY + pivotCircleWidth * ys[i * 3 + 0]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[15 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 1]), (float)(pY + pivotCircleWidth * ys[i * 3 + 1]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[16 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 0]), (float)(pY + pivotCircleWidth * ys[i * 3 + 0]), pivotZ), new Vector3(0, 0, -1),  iColorIndex1, 2f);
                                footprintVertices[17 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 1]), (float)(pY + pivotCircleWidth * ys[i * 3 + 1]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);
                                footprintVertices[18 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 1]), (float)(pY + pivotCircleWidth * ys[i * 3 + 1]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[19 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 2]), (float)(pY + pivotCircleWidth * ys[i * 3 + 2]), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[20 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 1]), (float)(pY + pivotCircleWidth * ys[i * 3 + 1]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);
                                footprintVertices[21 + i * 22] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 3 + 2]), (float)(pY + pivotCircleWidth * ys[i * 3 + 2]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);

                            }
                        }
                        if (gOb.LandmarkType == GraphicsObjectData.LandmarkTypes.Star)
                        {
                            // Star landmark

                            Vector3[] shapeStar5 = GraphicsObjectData.ShapeStar5;
                            // The star outline is read in pairs per point. xs and ys get 16 slots
                            // (twice landmarkCross8Vertices, which is 8 here), and the loop below
                            // reads indices 0 to 9. ShapeStar5 must therefore hold at most 16
                            // points.
                            landmarkStar5Vertices = 5;
                            float cosR = (float)Math.Cos(gOb.Orientation);
                            float sinR = (float)Math.Sin(gOb.Orientation);
                            float[] xs = new float[landmarkCross8Vertices * 2];
                            float[] ys = new float[landmarkCross8Vertices * 2];
                            pivotCircleWidth = (float)gOb.Size * 0.5f;
                            // The rotation is the same as for the cross. Only the points present
                            // in ShapeStar5 are rotated; the remaining slots stay 0.
                            for (int i = 0; i < shapeStar5.Length; i++)
                            {
                                xs[i] = shapeStar5[i].X * cosR - shapeStar5[i].Y * sinR;
                                ys[i] = shapeStar5[i].X * sinR + shapeStar5[i].Y * cosR;
                            }
                            for (int i = 0; i < landmarkStar5Vertices; i++)
                            {
                                // Each of the 5 points gets 16 vertices. Slots 0–3 are the base:
                                // centre, previous pair's second point, this pair's two points.
                                // Slots 4–7 repeat them at pivotZ. Slots 8–11 are the wall quad
                                // from the previous second point to this first point, and 12–15
                                // the wall quad between this pair's two points.
                                int im1 = (i == 0) ? (landmarkStar5Vertices - 1) : (i - 1);

                                footprintVertices[0 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3(pX, pY, pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[1 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[im1 * 2 + 1]), (float)(pY + pivotCircleWidth * ys[im1 * 2 + 1]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[2 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 2 + 0]), (float)(pY + pivotCircleWidth * ys[i * 2 + 0]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[3 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 2 + 1]), (float)(pY + pivotCircleWidth * ys[i * 2 + 1]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[4 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3(pX, pY, pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[5 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[im1 * 2 + 1]), (float)(pY + pivotCircleWidth * ys[im1 * 2 + 1]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[6 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 2 + 0]), (float)(pY + pivotCircleWidth * ys[i * 2 + 0]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[7 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 2 + 1]), (float)(pY + pivotCircleWidth * ys[i * 2 + 1]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[8 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[im1 * 2 + 1]), (float)(pY + pivotCircleWidth * ys[im1 * 2 + 1]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[9 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 2 + 0]), (float)(pY + pivotCircleWidth * ys[i * 2 + 0]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[10 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[im1 * 2 + 1]), (float)(pY + pivotCircleWidth * ys[im1 * 2 + 1]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);
                                footprintVertices[11 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 2 + 0]), (float)(pY + pivotCircleWidth * ys[i * 2 + 0]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);
                                footprintVertices[12 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 2 + 0]), (float)(pY + pivotCircleWidth * ys[i * 2 + 0]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[13 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 2 + 1]), (float)(pY + pivotCircleWidth * ys[i * 2 + 1]), pZ), new Vector3(0, 0, -1), iColorIndex1, 1f);
                                footprintVertices[14 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 2 + 0]), (float)(pY + pivotCircleWidth * ys[i * 2 + 0]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);
                                footprintVertices[15 + i * 16] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + pivotCircleWidth * xs[i * 2 + 1]), (float)(pY + pivotCircleWidth * ys[i * 2 + 1]), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 2f);

                            }
                        }

                    }

                    if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Place)
                    {
                        if (gOb.PlaceType == GraphicsObjectData.PlaceTypes.Circle)
                        {
                            // The outer radius is half of Size, and the inner radius is
                            // CircleWidth less, floored at 0. Example: Size 20 with CircleWidth 3
                            // gives radii 10 and 7. CircleWidth 15 gives inner radius 0, a solid
                            // disc.
                            pivotCircleWidth = (float)gOb.Size * 0.5f;
                            innerCircleWidth = (float)Math.Max(0, pivotCircleWidth - gOb.CircleWidth);
                            iVertexBufferPosition = 0;
                            // Base ring
                            for (int i = 0; i < placePointRadialLinesPerSector; i++)
                            {
                                // 100 samples one hundredth of a turn apart, read through GetCos
                                // and GetSin; Orientation is not applied to the full ring. Each
                                // sample writes an (inner, outer) pair at pZ, which the index pass
                                // joins into quads.
                                angleRad = 2 * Math.PI * i / placePointRadialLinesPerSector;
                                // Inner point first, outer second. The index pattern (0,1,2),
                                // (2,1,3) depends on this order within each pair.
                                footprintVertices[iVertexBufferPosition + i * 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + i * 2 + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                            }
                            // Each strip advances the write position by 200, so the four strips
                            // start at 0, 200, 400 and 600. This is the order the index pass
                            // assumes.
                            iVertexBufferPosition = iVertexBufferPosition + placePointRadialLinesPerSector * 2;
                            // Outer wall
                            for (int i = 0; i < placePointRadialLinesPerSector; i++)
                            {
                                angleRad = 2 * Math.PI * i / placePointRadialLinesPerSector;
                                // Outer-wall pairs are (top, bottom), while the inner-wall pairs
                                // further down are (bottom, top). With the same index pattern,
                                // this gives the two walls opposite windings.
                                footprintVertices[iVertexBufferPosition + i * 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + i * 2 + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                            }
                            iVertexBufferPosition = iVertexBufferPosition + placePointRadialLinesPerSector * 2;
                            // Top ring
                            for (int i = 0; i < placePointRadialLinesPerSector; i++)
                            {
                                angleRad = 2 * Math.PI * i / placePointRadialLinesPerSector;
                                footprintVertices[iVertexBufferPosition + i * 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + i * 2 + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                            }
                            iVertexBufferPosition = iVertexBufferPosition + placePointRadialLinesPerSector * 2;

                            // Inner wall
                            for (int i = 0; i < placePointRadialLinesPerSector; i++)
                            {
                                angleRad = 2 * Math.PI * i / placePointRadialLinesPerSector;
                                footprintVertices[iVertexBufferPosition + i * 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + i * 2 + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                            }
                            // After the fourth strip the position is 800, the full vertex count
                            // from the sizing pass.
                            iVertexBufferPosition = iVertexBufferPosition + placePointRadialLinesPerSector * 2;

                        }
                        if (gOb.PlaceType == GraphicsObjectData.PlaceTypes.BrokenCircle)
                        {
                            iVertexBufferPosition = 0;
                            pivotCircleWidth = (float)gOb.Size * 0.5f;
                            innerCircleWidth = (float)Math.Max(0, pivotCircleWidth - gOb.CircleWidth);

                            // Recomputed with the same clamp and division as in the sizing pass,
                            // on which the vertex count depends.
                            placeCircleSegments = Math.Max(2, Math.Min(30, gOb.NumberOfSegments));
                            placeRadialSectors = placePointRadialLinesPerSector / placeCircleSegments;


                            for (int i = 0; i < placeCircleSegments; i++)
                            {
                                // Arc i starts at i/segments of a turn and covers 0.55 of its
                                // share, leaving 45% as a gap. Example: 4 segments give 25
                                // sectors. Arc 1 then spans 0.5π to 0.775π (90° to 139.5°) before
                                // Orientation is added, sampled at 26 angles.
                                angleStart = 2.0 * Math.PI * i / (double)placeCircleSegments;
                                angleNext = 2.0 * Math.PI * (i + 0.55) / (double)placeCircleSegments;

                                // Base strip
                                for (int j = 0; j <= placeRadialSectors; j++)
                                {
                                    // j runs to placeRadialSectors inclusive, so each strip has
                                    // sectors + 1 pairs and no wrap-around. Orientation turns the
                                    // whole broken ring, and angles past a full turn are wrapped
                                    // by GetCos and GetSin.
                                    angleRad = angleStart + (angleNext - angleStart) * j / (double)placeRadialSectors + gOb.Orientation;
                                    footprintVertices[iVertexBufferPosition + j * 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                    footprintVertices[iVertexBufferPosition + j * 2 + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                }
                                // The strip advance is 2·(sectors + 1), the number of vertices
                                // just written.
                                iVertexBufferPosition = iVertexBufferPosition + placeRadialSectors * 2 + 2;

                                // Outer wall
                                for (int j = 0; j <= placeRadialSectors; j++)
                                {
                                    angleRad = angleStart + (angleNext - angleStart) * j / (double)placeRadialSectors + gOb.Orientation;
                                    footprintVertices[iVertexBufferPosition + j * 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                    footprintVertices[iVertexBufferPosition + j * 2 + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                }
                                iVertexBufferPosition = iVertexBufferPosition + placeRadialSectors * 2 + 2;

                                // Top strip
                                for (int j = 0; j <= placeRadialSectors; j++)
                                {
                                    angleRad = angleStart + (angleNext - angleStart) * j / (double)placeRadialSectors + gOb.Orientation;
                                    footprintVertices[iVertexBufferPosition + j * 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                    footprintVertices[iVertexBufferPosition + j * 2 + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                }
                                iVertexBufferPosition = iVertexBufferPosition + placeRadialSectors * 2 + 2;

                                // Inner wall
                                for (int j = 0; j <= placeRadialSectors; j++)
                                {
                                    angleRad = angleStart + (angleNext - angleStart) * j / (double)placeRadialSectors + gOb.Orientation;
                                    footprintVertices[iVertexBufferPosition + j * 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                    footprintVertices[iVertexBufferPosition + j * 2 + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                }
                                iVertexBufferPosition = iVertexBufferPosition + placeRadialSectors * 2 + 2;

                                // Start cap
                                angleRad = angleStart + gOb.Orientation;
                                // Each cap is a quad of four vertices (inner base, inner top,
                                // outer base, outer top) that closes the arc's cross-section at
                                // its start.
                                footprintVertices[iVertexBufferPosition] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + 3] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                iVertexBufferPosition = iVertexBufferPosition + 4;

                                // End cap
                                angleRad = angleNext + gOb.Orientation;
                                // End cap at the arc's far edge, angleNext plus Orientation, with
                                // the same vertex order as the start cap.
                                footprintVertices[iVertexBufferPosition] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX + innerCircleWidth * GetCos(angleRad), pY + innerCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + 3] = new CustomVertex.PositionNormalTextured(new Vector3(pX + pivotCircleWidth * GetCos(angleRad), pY + pivotCircleWidth * GetSin(angleRad), pivotZ), new Vector3(0, 0, -1), iColorIndex1, 0);

                                // Each arc has now written 8·(sectors + 1) + 8 vertices, matching
                                // the sizing formula.
                                iVertexBufferPosition = iVertexBufferPosition + 4;

                            }

                        }
                    }
                    if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Arrow)
                    {
                        // Creates a vector from the beginning to the end of the arrow.
                        to = Vector3.Subtract(gOb.ArrowToPosition, gOb.Position);
                        // A start and end closer than about 0.032 (squared length under 0.001)
                        // fall back to the +X direction, so Normalize always gets a usable vector.
                        // A zero-length arrow is then drawn pointing along +X.
                        if (to.LengthSquared() < 0.001f)
                        {
                            to = new Vector3(1, 0, 0);
                        }
                        unitVec = Vector3.Normalize(to);
                        // Defaults for the outline points: any point that no head or shaft branch
                        // overwrites stays at Position.
                        pos1 = pos2 = pos3 = pos4 = pos5 = pos6 = gOb.Position;
                        to1 = to2 = to3 = to4 = to5 = to6 = gOb.Position;

                        // The write order for an arrow is beginning head, end head, then shaft or
                        // middle pieces. The index pass walks the vertices in the same order.
                        iVertexBufferPosition = 0;

                        // Calculates the length of the arrow head sides
                        float arrowdimension = (float)(gOb.ArrowWidth * 3);

                        // Determines the visuals of the arrow head at the beginning
                        if (gOb.ArrowBeginningStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                        {
                            // Calculates the left tip of the arrow head.
                            pos2 = Vector3.Multiply(Vectors.RotateVectorXY(unitVec, (float)(halfPi * 0.5), false), arrowdimension);
                            // Head outline, traced from the tip. pos1 is the tip at Position. pos2
                            // and pos6 lie 3·ArrowWidth out along the direction passed through
                            // RotateVectorXY with angle π/4 and each flag value. pos3 and pos5
                            // step ArrowWidth from them along the π/4 − π/2 rotation. pos4 lies on
                            // the axis ArrowWidth/sin(π/4), about 1.41·ArrowWidth, behind the tip.
                            // Example: ArrowWidth 2 puts pos2 and pos6 6 from the tip and pos4
                            // about 2.83 back.
                            pos2 = Vector3.Add(pos1, pos2);
                            // Calculates the left inner corner of the arrow head.
                            pos3 = Vector3.Multiply(Vectors.RotateVectorXY(unitVec, (float)(halfPi * 0.5) - halfPi, false), (float)gOb.ArrowWidth);
                            pos3 = Vector3.Add(pos2, pos3);
                            // Calculates the point where the arrow head meets the shaft.
                            pos4 = Vector3.Multiply(unitVec, (float)(gOb.ArrowWidth / Math.Sin(halfPi * 0.5)));
                            pos4 = Vector3.Add(pos1, pos4);
                            // Calculates the right tip of the arrow head.
                            pos6 = Vector3.Multiply(Vectors.RotateVectorXY(unitVec, (float)(halfPi * 0.5), true), arrowdimension);
                            pos6 = Vector3.Add(pos1, pos6);
                            // Calculates the right inner corner of the arrow head.
                            pos5 = Vector3.Multiply(Vectors.RotateVectorXY(unitVec, (float)(halfPi * 0.5) - halfPi, true), (float)gOb.ArrowWidth);
                            pos5 = Vector3.Add(pos6, pos5);
                            // Vertices of the arrow head at the base level
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos1, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos2, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos3, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos4, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos5, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos6, new Vector3(0, 0, -1), iColorIndex1, 0);
                            // Vertices of the arrow head raised by the thickness
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos1.X, pos1.Y, pos1.Z + (float)gOb.Thickness), new Vector3(0, 0, -1f), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos2.X, pos2.Y, pos2.Z + (float)gOb.Thickness), new Vector3(0, 0, -1f), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos3.X, pos3.Y, pos3.Z + (float)gOb.Thickness), new Vector3(0, 0, -1f), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos4.X, pos4.Y, pos4.Z + (float)gOb.Thickness), new Vector3(0, 0, -1f), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos5.X, pos5.Y, pos5.Z + (float)gOb.Thickness), new Vector3(0, 0, -1f), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos6.X, pos6.Y, pos6.Z + (float)gOb.Thickness), new Vector3(0, 0, -1f), iColorIndex1, 0);
                            // Vertical side faces. 4 vertices are placed here for each side of the arrow head.
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos1.X, pos1.Y, pos1.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos1.X, pos1.Y, pos1.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos2.X, pos2.Y, pos2.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos2.X, pos2.Y, pos2.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos2.X, pos2.Y, pos2.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos2.X, pos2.Y, pos2.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos3.X, pos3.Y, pos3.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos3.X, pos3.Y, pos3.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos3.X, pos3.Y, pos3.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos3.X, pos3.Y, pos3.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos4.X, pos4.Y, pos4.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos4.X, pos4.Y, pos4.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos4.X, pos4.Y, pos4.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos4.X, pos4.Y, pos4.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos5.X, pos5.Y, pos5.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos5.X, pos5.Y, pos5.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos5.X, pos5.Y, pos5.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos5.X, pos5.Y, pos5.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos6.X, pos6.Y, pos6.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos6.X, pos6.Y, pos6.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos6.X, pos6.Y, pos6.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos6.X, pos6.Y, pos6.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos1.X, pos1.Y, pos1.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos1.X, pos1.Y, pos1.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            // Calculates the start of the arrow shaft where it meets the arrow head.
                            to1 = pos4;
                            // Shaft corners at the beginning head: to1 is pos4 on the axis. to2
                            // and to6 are offset from it by ArrowWidth·0.5/sin(π/4), about
                            // 0.71·ArrowWidth, along the same π/4 rotations used for the head
                            // tips.
                            to2 = Vector3.Multiply(Vectors.RotateVectorXY(unitVec, (float)(halfPi * 0.5), false), (float)(gOb.ArrowWidth * 0.5 / Math.Sin(0.5 * halfPi)));
                            to2 = Vector3.Add(to1, to2);
                            to6 = Vector3.Multiply(Vectors.RotateVectorXY(unitVec, (float)(halfPi * 0.5), true), (float)(gOb.ArrowWidth * 0.5 / Math.Sin(0.5 * halfPi)));
                            to6 = Vector3.Add(to1, to6);
                        }
                        else
                        {
                            // Calculates the start of the arrow shaft.
                            to1 = gOb.Position;
                            // Without a head, the shaft starts square at Position. Its side
                            // corners lie half a width out, along the direction passed through
                            // RotateVectorXY with halfPi and each flag value, so the shaft is
                            // ArrowWidth across.
                            to2 = Vector3.Multiply(Vectors.RotateVectorXY(unitVec, halfPi, false),(float)(gOb.ArrowWidth * 0.5));
                            to2 = Vector3.Add(to1, to2);
                            to6 = Vector3.Multiply(Vectors.RotateVectorXY(unitVec, halfPi, true), (float)(gOb.ArrowWidth * 0.5));
                            to6 = Vector3.Add(to1, to6);
                        }

                        // Determines the visuals of the arrow head at the end
                        if (gOb.ArrowEndStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                        {
                            // The end head repeats the beginning head's construction from
                            // ArrowToPosition, using −unitVec with every rotation flag swapped.
                            // Its 36 vertices follow the beginning head's in the array.
                            pos1 = gOb.ArrowToPosition;
                            // Calculates the left tip of the arrow head.
                            pos2 = Vector3.Multiply(Vectors.RotateVectorXY(-unitVec, (float)(halfPi * 0.5), true), arrowdimension);                          
                            pos2 = Vector3.Add(pos1, pos2);
                            // Calculates the left inner corner of the arrow head.
                            pos3 = Vector3.Multiply(Vectors.RotateVectorXY(-unitVec, (float)(halfPi * 0.5) - halfPi, true), (float)gOb.ArrowWidth);
                            pos3 = Vector3.Add(pos2, pos3);
                            // Calculates the point where the arrow head meets the shaft.
                            pos4 = Vector3.Multiply(-unitVec, (float)(gOb.ArrowWidth / Math.Sin(halfPi * 0.5)));
                            pos4 = Vector3.Add(pos1, pos4);
                            // Calculates the right tip of the arrow head.
                            pos6 = Vector3.Multiply(Vectors.RotateVectorXY(-unitVec, (float)(halfPi*0.5), false), arrowdimension);
                            pos6 = Vector3.Add(pos1, pos6);
                            // Calculates the right inner corner of the arrow head.
                            pos5 = Vector3.Multiply(Vectors.RotateVectorXY(-unitVec, (float)(halfPi * 0.5) - halfPi, false), (float)gOb.ArrowWidth);
                            pos5 = Vector3.Add(pos6, pos5);
                            // Vertices of the arrow head at the base level
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos1, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos2, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos3, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos4, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos5, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(pos6, new Vector3(0, 0, -1), iColorIndex1, 0);
                            // Vertices of the arrow head raised by the thickness
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos1.X, pos1.Y, pos1.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos2.X, pos2.Y, pos2.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos3.X, pos3.Y, pos3.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos4.X, pos4.Y, pos4.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos5.X, pos5.Y, pos5.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos6.X, pos6.Y, pos6.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            // Vertical side faces. 4 vertices are placed here for each side of the arrow head.
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos1.X, pos1.Y, pos1.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos1.X, pos1.Y, pos1.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos2.X, pos2.Y, pos2.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos2.X, pos2.Y, pos2.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos2.X, pos2.Y, pos2.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos2.X, pos2.Y, pos2.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos3.X, pos3.Y, pos3.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos3.X, pos3.Y, pos3.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos3.X, pos3.Y, pos3.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos3.X, pos3.Y, pos3.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos4.X, pos4.Y, pos4.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos4.X, pos4.Y, pos4.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos4.X, pos4.Y, pos4.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos4.X, pos4.Y, pos4.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos5.X, pos5.Y, pos5.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos5.X, pos5.Y, pos5.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos5.X, pos5.Y, pos5.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos5.X, pos5.Y, pos5.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos6.X, pos6.Y, pos6.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos6.X, pos6.Y, pos6.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos6.X, pos6.Y, pos6.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos6.X, pos6.Y, pos6.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos1.X, pos1.Y, pos1.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(pos1.X, pos1.Y, pos1.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                            // Calculates the end of the arrow shaft where it meets the arrow head.
                            to4 = pos4;
                            // Shaft corners at the end head: to4 is the end head's pos4, and to3
                            // and to5 are offset by the same 0.71·ArrowWidth as at the start.
                            to3 = Vector3.Multiply(Vectors.RotateVectorXY(-unitVec, (float)(halfPi * 0.5), true), (float)(gOb.ArrowWidth * 0.5 / Math.Sin(0.5 * halfPi)));
                            to3 = Vector3.Add(to4, to3);
                            to5 = Vector3.Multiply(Vectors.RotateVectorXY(-unitVec, (float)(halfPi * 0.5), false), (float)(gOb.ArrowWidth * 0.5 / Math.Sin(0.5 * halfPi)));
                            to5 = Vector3.Add(to4, to5);
                            
                        }
                        else
                        {
                            // Calculates the end of the arrow shaft.
                            to4 = gOb.ArrowToPosition;
                            to3 = Vector3.Multiply(Vectors.RotateVectorXY(-unitVec, halfPi, true), (float)(gOb.ArrowWidth * 0.5));
                            to3 = Vector3.Add(to4, to3);
                            to5 = Vector3.Multiply(Vectors.RotateVectorXY(-unitVec, halfPi, false), (float)(gOb.ArrowWidth * 0.5));
                            // Without an end head, the shaft ends square at ArrowToPosition, with
                            // corners half a width to each side.
                            to5 = Vector3.Add(to4, to5);
                        }
                        // Determines the middle arrow shape.
                        if (gOb.ArrowMiddleStyle == GraphicsObjectData.ArrowMiddleStyles.Solid)
                        {
                            // Vertices of the shaft at the base level
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(to1, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(to2, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(to3, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(to4, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(to5, new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(to6, new Vector3(0, 0, -1), iColorIndex1, 0);
                            // Vertices of the shaft raised by the thickness
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to1.X, to1.Y, to1.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to2.X, to2.Y, to2.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to3.X, to3.Y, to3.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to4.X, to4.Y, to4.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to5.X, to5.Y, to5.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to6.X, to6.Y, to6.Z + (float)gOb.Thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            // Vertical side faces. 4 vertices are placed here for each side of the shaft.
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to1.X, to1.Y, to1.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to1.X, to1.Y, to1.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to2.X, to2.Y, to2.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to2.X, to2.Y, to2.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to2.X, to2.Y, to2.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to2.X, to2.Y, to2.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to3.X, to3.Y, to3.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to3.X, to3.Y, to3.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to3.X, to3.Y, to3.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to3.X, to3.Y, to3.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to4.X, to4.Y, to4.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to4.X, to4.Y, to4.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to4.X, to4.Y, to4.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to4.X, to4.Y, to4.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to5.X, to5.Y, to5.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to5.X, to5.Y, to5.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to5.X, to5.Y, to5.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to5.X, to5.Y, to5.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to6.X, to6.Y, to6.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to6.X, to6.Y, to6.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to6.X, to6.Y, to6.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to6.X, to6.Y, to6.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to1.X, to1.Y, to1.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                            footprintVertices[iVertexBufferPosition++] = new CustomVertex.PositionNormalTextured(new Vector3(to1.X, to1.Y, to1.Z + (float)(gOb.Thickness)), new Vector3(0, 0, -1), iColorIndex1, 0);

                        }
                        else
                        {
                            // Recomputes the available middle length and piece count with the
                            // sizing pass's formulas. Any difference between the two would make
                            // the writes below overrun or underfill the vertex array.
                            double arrowspacing = Vector3.Distance(gOb.ArrowToPosition, gOb.Position);
                            //Determines the arrow dimension to apply to the middle arrow shape.
                            double tempDimension = gOb.ArrowWidth * 3 * Math.Cos(halfPi * 0.5) + gOb.ArrowWidth * Math.Sin(halfPi * 0.5);
                            if (gOb.ArrowEndStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                            {
                                arrowspacing = arrowspacing - tempDimension;
                            }
                            if (gOb.ArrowBeginningStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                            {
                                arrowspacing = arrowspacing - tempDimension;
                            }
                            if (arrowspacing > 0)
                            {
                                double arrowspacing1 = Math.Max(gOb.ArrowWidth * 4, 4);
                                if (!gOb.isSpacingAuto)
                                {
                                    arrowspacing1 = Math.Max((gOb.ArrowSpacing), 4);
                                }
                                nArrowSegments = (int)Math.Floor(arrowspacing / arrowspacing1);
                                if (nArrowSegments <= 0 && arrowspacing >= gOb.ArrowWidth)
                                {
                                    nArrowSegments = 1;
                                }
                                // A middle too short for one spacing and shorter than ArrowWidth
                                // leaves nArrowSegments at 0, so no pieces are written; this
                                // matches the zero count from the sizing pass.
                                if (nArrowSegments > 0)
                                {
                                    // Determines the spacing of the middle arrow elements.
                                    double midArrowSpacing = arrowspacing1 * 0.55;
                                    // Gaps are 0.55 of the spacing, and the remaining length is
                                    // shared equally by the pieces. Example: 38.69 available,
                                    // spacing 8 and 4 pieces give gaps of 4.4 and dashes of (38.69
                                    // − 3·4.4)/4 ≈ 6.37. The last dash then ends at 3·10.77 + 6.37
                                    // ≈ 38.69.
                                    double midLineLength = (arrowspacing - midArrowSpacing * (nArrowSegments - 1)) / nArrowSegments;
                                    if (nArrowSegments == 1)
                                    {
                                        midLineLength = arrowspacing;
                                    }
                                    // Dots are centred in equal slots of this length. Example:
                                    // 38.69/4 ≈ 9.67 puts the centres about 4.84, 14.51, 24.18 and
                                    // 33.85 from the start of the middle.
                                    double arrowPosition = arrowspacing / nArrowSegments;

                                    // Start of the middle part of the arrow.
                                    pos1 = gOb.Position;
                                    if (gOb.ArrowBeginningStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                                    {
                                        // With a beginning head, the middle starts tempDimension
                                        // past Position, the same amount removed from the length
                                        // above.
                                        pos1 = pos1 + Vector3.Multiply(unitVec, (float)tempDimension);
                                    }
                                    // End of the middle part of the arrow.
                                    pos2 = gOb.ArrowToPosition;
                                    if (gOb.ArrowEndStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                                    {
                                        pos2 = pos2 - Vector3.Multiply(unitVec, (float)tempDimension);
                                    }
                                    // Calculates the direction perpendicular to the arrow
                                    pos3 = Vectors.RotateVectorXY(unitVec, halfPi, false);
                                    // Checks if it's the arrow's middle default (dashed) style
                                    if (gOb.ArrowMiddleStyle == GraphicsObjectData.ArrowMiddleStyles.Dashed)
                                    {
                                        // Each dash is a box half a width to either side of the
                                        // axis: base corners to3 and to4 on the pos3 side, to5 and
                                        // to6 on the other. It is written as 24 vertices: base,
                                        // top, then four side quads of four vertices each.
                                        for (int i = 0; i < nArrowSegments; i++)
                                        {
                                            // Calculates the start and end of the dash along the arrow
                                            to1 = Vector3.Add(pos1, Vector3.Multiply(unitVec, (float)(i * (midLineLength + midArrowSpacing))));
                                            // Dash i starts i·(dash + gap) along the axis from
                                            // pos1 and runs one dash length.
                                            to2 = Vector3.Add(pos1, Vector3.Multiply(unitVec, (float)(i * (midLineLength + midArrowSpacing) + midLineLength)));

                                            // pos3 is the direction passed through RotateVectorXY
                                            // with halfPi. Offsets of ±ArrowWidth/2 along it give
                                            // the dash the shaft's full width.
                                            to3 = Vector3.Add(to1, Vector3.Multiply(pos3, (float)gOb.ArrowWidth*0.5f));
                                            to4 = Vector3.Add(to2, Vector3.Multiply(pos3, (float)gOb.ArrowWidth*0.5f));
                                            to5 = Vector3.Add(to2, Vector3.Multiply(pos3, -(float)gOb.ArrowWidth*0.5f));
                                            to6 = Vector3.Add(to1, Vector3.Multiply(pos3, -(float)gOb.ArrowWidth*0.5f));

                                            footprintVertices[iVertexBufferPosition + 0] = new CustomVertex.PositionNormalTextured(to3, new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 1] = new CustomVertex.PositionNormalTextured(to4, new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 2] = new CustomVertex.PositionNormalTextured(to5, new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 3] = new CustomVertex.PositionNormalTextured(to6, new Vector3(0, 0, -1), iColorIndex1, 0);

                                            footprintVertices[iVertexBufferPosition + 4] = new CustomVertex.PositionNormalTextured(new Vector3(to3.X, to3.Y, to3.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 5] = new CustomVertex.PositionNormalTextured(new Vector3(to4.X, to4.Y, to4.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 6] = new CustomVertex.PositionNormalTextured(new Vector3(to5.X, to5.Y, to5.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 7] = new CustomVertex.PositionNormalTextured(new Vector3(to6.X, to6.Y, to6.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);

                                            // Side quads are written as four-vertex loops (base,
                                            // base, top, top), so the index pass can draw each one
                                            // as triangles (0,1,2) and (0,2,3).
                                            footprintVertices[iVertexBufferPosition + 8] = new CustomVertex.PositionNormalTextured(new Vector3(to5.X, to5.Y, to5.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 9] = new CustomVertex.PositionNormalTextured(new Vector3(to6.X, to6.Y, to6.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 10] = new CustomVertex.PositionNormalTextured(new Vector3(to6.X, to6.Y, to6.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 11] = new CustomVertex.PositionNormalTextured(new Vector3(to5.X, to5.Y, to5.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);

                                            footprintVertices[iVertexBufferPosition + 12] = new CustomVertex.PositionNormalTextured(new Vector3(to3.X, to3.Y, to3.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 13] = new CustomVertex.PositionNormalTextured(new Vector3(to4.X, to4.Y, to4.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 14] = new CustomVertex.PositionNormalTextured(new Vector3(to4.X, to4.Y, to4.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 15] = new CustomVertex.PositionNormalTextured(new Vector3(to3.X, to3.Y, to3.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);

                                            footprintVertices[iVertexBufferPosition + 16] = new CustomVertex.PositionNormalTextured(new Vector3(to3.X, to3.Y, to3.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 17] = new CustomVertex.PositionNormalTextured(new Vector3(to6.X, to6.Y, to6.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 18] = new CustomVertex.PositionNormalTextured(new Vector3(to6.X, to6.Y, to6.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 19] = new CustomVertex.PositionNormalTextured(new Vector3(to3.X, to3.Y, to3.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);

                                            footprintVertices[iVertexBufferPosition + 20] = new CustomVertex.PositionNormalTextured(new Vector3(to5.X, to5.Y, to5.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 21] = new CustomVertex.PositionNormalTextured(new Vector3(to4.X, to4.Y, to4.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 22] = new CustomVertex.PositionNormalTextured(new Vector3(to4.X, to4.Y, to4.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            footprintVertices[iVertexBufferPosition + 23] = new CustomVertex.PositionNormalTextured(new Vector3(to5.X, to5.Y, to5.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);

                                            // Advances by the 24 vertices just written, matching
                                            // the sizing pass's 12·2 per dash.
                                            iVertexBufferPosition = iVertexBufferPosition + 24;
                                        }

                                    }
                                    else
                                    {
                                        // Determines the visuals of the dotted middle arrow shape.
                                        dotRadius = (float)gOb.ArrowWidth * 0.5f;
                                        // Each dot is a cylinder of radius ArrowWidth/2 centred on
                                        // the axis. It is written as a bottom centre with 20 rim
                                        // points, a top centre with 20 rim points, then 20
                                        // (bottom, top) rim pairs for the wall: 82 vertices in
                                        // all.
                                        for (int i = 0; i < nArrowSegments; i++)
                                        {
                                            // The dot centre sits in the middle of slot i along
                                            // the axis from pos1.
                                            to1 = Vector3.Add(pos1, Vector3.Multiply(unitVec, (float)((i + 0.5) * arrowPosition)));
                                            footprintVertices[iVertexBufferPosition + 0] = new CustomVertex.PositionNormalTextured(to1, new Vector3(0, 0, -1), iColorIndex1, 0);

                                            iVertexBufferPosition = iVertexBufferPosition + 1;
                                            for (int j = 0; j < nArrowDotAzimuths; j++)
                                            {
                                                // Rim point j lies dotRadius out at j/20 of a turn
                                                // in the XY plane, at the centre's height.
                                                footprintVertices[iVertexBufferPosition + j] = new CustomVertex.PositionNormalTextured(new Vector3((to1.X + cosDot[j] * dotRadius), (to1.Y + sinDot[j] * dotRadius), to1.Z),  new Vector3(0, 0, -1), iColorIndex1, 0);
                                            }
                                            iVertexBufferPosition = iVertexBufferPosition + nArrowDotAzimuths;

                                            footprintVertices[iVertexBufferPosition + 0] = new CustomVertex.PositionNormalTextured(new Vector3(to1.X, to1.Y, to1.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            iVertexBufferPosition = iVertexBufferPosition + 1;
                                            for (int j = 0; j < nArrowDotAzimuths; j++)
                                            {
                                                footprintVertices[iVertexBufferPosition + j] = new CustomVertex.PositionNormalTextured(new Vector3((to1.X + cosDot[j] * dotRadius), (to1.Y + sinDot[j] * dotRadius), to1.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            }
                                            iVertexBufferPosition = iVertexBufferPosition + nArrowDotAzimuths;

                                            for (int j = 0; j < nArrowDotAzimuths; j++)
                                            {
                                                footprintVertices[iVertexBufferPosition + 2 * j] = new CustomVertex.PositionNormalTextured(new Vector3((to1.X + cosDot[j] * dotRadius), (to1.Y + sinDot[j] * dotRadius), to1.Z), new Vector3(0, 0, -1), iColorIndex1, 0);
                                                footprintVertices[iVertexBufferPosition + 2 * j + 1] = new CustomVertex.PositionNormalTextured(new Vector3((to1.X + cosDot[j] * dotRadius), (to1.Y + sinDot[j] * dotRadius), to1.Z + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                                            }
                                            iVertexBufferPosition = iVertexBufferPosition + nArrowDotAzimuths * 2;
                                        }

                                    }
                                }
                            }
                        }

                    }
                    if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Isovist)
                    {
                        float r;
                        float r2;
                        // Without IsovistAzimuths the outline is a circle of radius Range around
                        // pX, pY, built from the 100-entry tables. With them, each listed point's
                        // X and Y are placed as given, without adding pX or pY.
                        if (gOb.IsovistAzimuths == null)
                        {
                            // Radius of the default isovist circle.
                            float markerDim = (float)gOb.Range;
                            // Layout: bottom centre, rim at pZ, rim pairs (bottom, top) for the
                            // wall, top centre, then rim at pZ + thickness. The index pass relies
                            // on this order.
                            footprintVertices[iVertexBufferPosition] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX), (float)(pY), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                            iVertexBufferPosition = iVertexBufferPosition + 1;
                            for (int j = 0; (j <= nIsovistMarkerAzimuths - 1); j++)
                            {
                                footprintVertices[iVertexBufferPosition + j] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + cosIsovist[j] * markerDim), (float)(pY + sinIsovist[j] * markerDim), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                            }
                            iVertexBufferPosition = iVertexBufferPosition + nIsovistMarkerAzimuths;

                            for (int j = 0; j <= nIsovistMarkerAzimuths - 1; j++)
                            {
                                footprintVertices[iVertexBufferPosition + 2 * j] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + cosIsovist[j] * markerDim), (float)(pY + sinIsovist[j] * markerDim), pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + 2 * j + 1] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + cosIsovist[j] * markerDim), (float)(pY + sinIsovist[j] * markerDim), pZ + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            }
                            iVertexBufferPosition = iVertexBufferPosition + nIsovistMarkerAzimuths * 2;

                            footprintVertices[iVertexBufferPosition] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX), (float)(pY), pZ + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            iVertexBufferPosition = iVertexBufferPosition + 1;
                            for (int j = 0; j <= nIsovistMarkerAzimuths - 1; j++)
                            {
                                footprintVertices[iVertexBufferPosition + j] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX + cosIsovist[j] * markerDim), (float)(pY + sinIsovist[j] * markerDim), pZ + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            }
                            iVertexBufferPosition = iVertexBufferPosition + nIsovistMarkerAzimuths;
                        }
                        else
                        {
                            // Only the first circleSegs entries of IsovistAzimuths are read, in
                            // array order, and that order becomes the outline order for all three
                            // index blocks.
                            footprintVertices[iVertexBufferPosition] = new CustomVertex.PositionNormalTextured(new Vector3((float)pX, (float)pY, pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                            iVertexBufferPosition = iVertexBufferPosition + 1;
                            for (int j = 0; (j <= circleSegs - 1); j++)
                            {
                                footprintVertices[iVertexBufferPosition + j] = new CustomVertex.PositionNormalTextured(new Vector3((float)gOb.IsovistAzimuths[j].X, (float)gOb.IsovistAzimuths[j].Y, pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                            }
                            iVertexBufferPosition = iVertexBufferPosition + circleSegs;

                            for (int j = 0; j <= circleSegs - 1; j++)
                            {
                                footprintVertices[iVertexBufferPosition + 2 * j] = new CustomVertex.PositionNormalTextured(new Vector3((float)gOb.IsovistAzimuths[j].X, (float)gOb.IsovistAzimuths[j].Y, pZ), new Vector3(0, 0, -1), iColorIndex1, 0);
                                footprintVertices[iVertexBufferPosition + 2 * j + 1] = new CustomVertex.PositionNormalTextured(new Vector3((float)gOb.IsovistAzimuths[j].X, (float)gOb.IsovistAzimuths[j].Y, pZ + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            }
                            iVertexBufferPosition = iVertexBufferPosition + circleSegs * 2;

                            footprintVertices[iVertexBufferPosition] = new CustomVertex.PositionNormalTextured(new Vector3((float)pX, (float)pY, pZ + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            iVertexBufferPosition = iVertexBufferPosition + 1;
                            for (int j = 0; j <= circleSegs - 1; j++)
                            {
                                footprintVertices[iVertexBufferPosition + j] = new CustomVertex.PositionNormalTextured(new Vector3((float)gOb.IsovistAzimuths[j].X, (float)gOb.IsovistAzimuths[j].Y, pZ + thickness), new Vector3(0, 0, -1), iColorIndex1, 0);
                            }
                            iVertexBufferPosition = iVertexBufferPosition + circleSegs;
                        }

                        // Marker height grows linearly with Range, from 2 at Range 50 to 50 at
                        // Range 500, and is clamped to that span. Example: Range 275 gives 2 +
                        // 225·48/450 = 26, and Range 500 or more gives 50. The base radius r2 is a
                        // fifteenth of the height, about 1.73 for a height of 26.
                        r = (float)(2 + (gOb.Range - 50) * (50 - 2) / (500 - 50));
                        r = Math.Max(2, Math.Min(r, 50));
                        r2 = r / 15;

                        // A hidden marker keeps its 4 vertices and 3 faces but collapses them onto
                        // one point, so the counts from the sizing pass still hold.
                        if (!gOb.isShowIsovistMarker)
                        {
                            r = r2 = 0;
                        }

                        // The apex stands r above the top face. The three base points lie on a
                        // circle of radius r2 at 210°, 330° and 90°, forming an equilateral
                        // triangle; 0.8660254 and 0.5 are cos and sin of 30°.
                        footprintVertices[iVertexBufferPosition] = new CustomVertex.PositionNormalTextured(new Vector3((float)pX, (float)pY, (float)(pZ + thickness + r)), new Vector3(0, 0, -1), iColorIndex1, 0);
                        footprintVertices[iVertexBufferPosition + 1] = new CustomVertex.PositionNormalTextured(new Vector3(pX - r2 * 0.8660254f, pY - r2 * 0.5f, (float)(pZ + thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                        footprintVertices[iVertexBufferPosition + 2] = new CustomVertex.PositionNormalTextured(new Vector3(pX + r2 * 0.8660254f, pY - r2 * 0.5f, (float)(pZ + thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                        footprintVertices[iVertexBufferPosition + 3] = new CustomVertex.PositionNormalTextured(new Vector3((float)(pX), (float)(pY + r2), (float)(pZ + thickness)), new Vector3(0, 0, -1), iColorIndex1, 1);
                        // The isovist has now written 4·circleSegs + 6 vertices, the count given
                        // by the sizing pass.
                        iVertexBufferPosition = iVertexBufferPosition + 4;
                    }
                    // The managed mesh is created from the sizing pass's counts, with a vertex
                    // format matching CustomVertex.PositionNormalTextured.
                    rObj.objectMesh = new CustomMesh(nFacesTotal, nVerticesTotal, MeshFlags.Managed, VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1, device);
                    // Locking with offset 0 and size 0 maps the whole vertex buffer, and the
                    // complete vertex array is written into it before unlocking.
                    rObj.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).WriteRange(footprintVertices);
                    rObj.objectMesh.VertexBuffer.Unlock();

                    // The index pass walks the vertices again from 0 in fill order. Every block
                    // below must advance iVertexBufferPosition by exactly the number of vertices
                    // the fill wrote for it.
                    iVertexBufferPosition = 0;
                    iIndexBufferPosition = 0;
                    uint[] footprintIndices;
                    // Three indices per face; when the passes agree, the writes below fill this
                    // array exactly.
                    footprintIndices = new uint[nFacesTotal * 3];

                    if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Landmark)
                    {
                        if (gOb.LandmarkType == GraphicsObjectData.LandmarkTypes.Cross)
                        {
                            // Per arm (22 vertices): three base triangles sharing vertex 4, three
                            // top triangles sharing vertex 9, and two triangles for each of the
                            // three wall quads, 36 indices in all.
                            for (int i = 0; i < landmarkCross8Vertices; i++)
                            {
                                footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 4);
                                footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 4);
                                footprintIndices[iIndexBufferPosition + 6] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 7] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 8] = (uint)(iVertexBufferPosition + 4);
                                footprintIndices[iIndexBufferPosition + 9] = (uint)(iVertexBufferPosition + 5);
                                footprintIndices[iIndexBufferPosition + 10] = (uint)(iVertexBufferPosition + 6);
                                footprintIndices[iIndexBufferPosition + 11] = (uint)(iVertexBufferPosition + 9);
                                footprintIndices[iIndexBufferPosition + 12] = (uint)(iVertexBufferPosition + 6);
                                footprintIndices[iIndexBufferPosition + 13] = (uint)(iVertexBufferPosition + 7);
                                footprintIndices[iIndexBufferPosition + 14] = (uint)(iVertexBufferPosition + 9);
                                footprintIndices[iIndexBufferPosition + 15] = (uint)(iVertexBufferPosition + 7);
                                footprintIndices[iIndexBufferPosition + 16] = (uint)(iVertexBufferPosition + 8);
                                footprintIndices[iIndexBufferPosition + 17] = (uint)(iVertexBufferPosition + 9);
                                footprintIndices[iIndexBufferPosition + 18] = (uint)(iVertexBufferPosition + 10);
                                footprintIndices[iIndexBufferPosition + 19] = (uint)(iVertexBufferPosition + 11);
                                footprintIndices[iIndexBufferPosition + 20] = (uint)(iVertexBufferPosition + 13);
                                footprintIndices[iIndexBufferPosition + 21] = (uint)(iVertexBufferPosition + 10);
                                footprintIndices[iIndexBufferPosition + 22] = (uint)(iVertexBufferPosition + 13);
                                footprintIndices[iIndexBufferPosition + 23] = (uint)(iVertexBufferPosition + 12);
                                footprintIndices[iIndexBufferPosition + 24] = (uint)(iVertexBufferPosition + 14);
                                footprintIndices[iIndexBufferPosition + 25] = (uint)(iVertexBufferPosition + 15);
                                footprintIndices[iIndexBufferPosition + 26] = (uint)(iVertexBufferPosition + 17);
                                footprintIndices[iIndexBufferPosition + 27] = (uint)(iVertexBufferPosition + 14);
                                footprintIndices[iIndexBufferPosition + 28] = (uint)(iVertexBufferPosition + 17);
                                footprintIndices[iIndexBufferPosition + 29] = (uint)(iVertexBufferPosition + 16);
                                footprintIndices[iIndexBufferPosition + 30] = (uint)(iVertexBufferPosition + 18);
                                footprintIndices[iIndexBufferPosition + 31] = (uint)(iVertexBufferPosition + 19);
                                footprintIndices[iIndexBufferPosition + 32] = (uint)(iVertexBufferPosition + 21);
                                footprintIndices[iIndexBufferPosition + 33] = (uint)(iVertexBufferPosition + 18);
                                footprintIndices[iIndexBufferPosition + 34] = (uint)(iVertexBufferPosition + 21);
                                footprintIndices[iIndexBufferPosition + 35] = (uint)(iVertexBufferPosition + 20);
                                // Each arm advances 22 vertices and 36 indices, the amounts used
                                // by the fill and the sizing pass.
                                iVertexBufferPosition = iVertexBufferPosition + 22;
                                iIndexBufferPosition = iIndexBufferPosition + 36;
                            }
                        }

                        if (gOb.LandmarkType == GraphicsObjectData.LandmarkTypes.Star)
                        {
                            // Per point (16 vertices): base triangles (0,1,3) and (3,1,2), the
                            // same pattern on the top copy at 4–7, and two triangles for each wall
                            // quad at 8–11 and 12–15, 24 indices in all.
                            for (int i = 0; i <= landmarkStar5Vertices - 1; i++)
                            {
                                footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 6] = (uint)(iVertexBufferPosition + 4);
                                footprintIndices[iIndexBufferPosition + 7] = (uint)(iVertexBufferPosition + 5);
                                footprintIndices[iIndexBufferPosition + 8] = (uint)(iVertexBufferPosition + 7);
                                footprintIndices[iIndexBufferPosition + 9] = (uint)(iVertexBufferPosition + 7);
                                footprintIndices[iIndexBufferPosition + 10] = (uint)(iVertexBufferPosition + 5);
                                footprintIndices[iIndexBufferPosition + 11] = (uint)(iVertexBufferPosition + 6);
                                footprintIndices[iIndexBufferPosition + 12] = (uint)(iVertexBufferPosition + 8);
                                footprintIndices[iIndexBufferPosition + 13] = (uint)(iVertexBufferPosition + 9);
                                footprintIndices[iIndexBufferPosition + 14] = (uint)(iVertexBufferPosition + 10);
                                footprintIndices[iIndexBufferPosition + 15] = (uint)(iVertexBufferPosition + 9);
                                footprintIndices[iIndexBufferPosition + 16] = (uint)(iVertexBufferPosition + 11);
                                footprintIndices[iIndexBufferPosition + 17] = (uint)(iVertexBufferPosition + 10);
                                footprintIndices[iIndexBufferPosition + 18] = (uint)(iVertexBufferPosition + 12);
                                footprintIndices[iIndexBufferPosition + 19] = (uint)(iVertexBufferPosition + 13);
                                footprintIndices[iIndexBufferPosition + 20] = (uint)(iVertexBufferPosition + 14);
                                footprintIndices[iIndexBufferPosition + 21] = (uint)(iVertexBufferPosition + 13);
                                footprintIndices[iIndexBufferPosition + 22] = (uint)(iVertexBufferPosition + 15);
                                footprintIndices[iIndexBufferPosition + 23] = (uint)(iVertexBufferPosition + 14);

                                iVertexBufferPosition = iVertexBufferPosition + 16;
                                iIndexBufferPosition = iIndexBufferPosition + 24;
                            }
                        }
                    }
                    if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Place)
                    {
                        if (gOb.PlaceType == GraphicsObjectData.PlaceTypes.Circle)
                        {
                            // Four strips of 100 quads each, joining sample pair j to pair j + 1
                            // in the order the fill wrote them.
                            for (int i = 0; i <= 3; i++)
                            {
                                for (int j = 0; j <= placePointRadialLinesPerSector - 1; j++)
                                {
                                    // The last quad closes the ring on the strip's first pair.
                                    // With the write position at strip start + 198, subtracting
                                    // 200 and adding 2 gives the strip start, and adding 3 gives
                                    // strip start + 1.
                                    if (j == placePointRadialLinesPerSector - 1)
                                    {
                                        footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                        footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 1);
                                        footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition - 2 * placePointRadialLinesPerSector + 2);
                                        footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition - 2 * placePointRadialLinesPerSector + 2);
                                        footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 1);
                                        footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition - 2 * placePointRadialLinesPerSector + 3);
                                    }
                                    else
                                    {
                                        footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                        footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 1);
                                        footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 2);
                                        footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 2);
                                        footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 1);
                                        footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 3);
                                    }
                                    // Each quad consumes one pair, so 100 quads move the position
                                    // exactly one strip forward, to the next strip's start.
                                    iVertexBufferPosition = iVertexBufferPosition + 2;
                                    iIndexBufferPosition = iIndexBufferPosition + 6;
                                }
                            }
                        }
                        if (gOb.PlaceType == GraphicsObjectData.PlaceTypes.BrokenCircle)
                        {
                            // Same clamp and split as in the sizing and vertex passes.
                            placeCircleSegments = Math.Max(2, Math.Min(30, gOb.NumberOfSegments));
                            placeRadialSectors = placePointRadialLinesPerSector / placeCircleSegments;
                            for (int i = 0; i <= placeCircleSegments - 1; i++)
                            {
                                // base, outer wall, top and inner wall strips
                                for (int k = 0; k <= 3; k++)
                                {
                                    // Quads join consecutive pairs within one strip. After the
                                    // last quad the position rests on the strip's last pair, so
                                    // the extra +2 below steps past it to the next strip; arcs do
                                    // not wrap.
                                    for (int j = 0; j <= placeRadialSectors - 1; j++)
                                    {
                                        footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                        footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 1);
                                        footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 2);
                                        footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 2);
                                        footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 1);
                                        footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 3);
                                        iVertexBufferPosition = iVertexBufferPosition + 2;
                                        iIndexBufferPosition = iIndexBufferPosition + 6;
                                    }
                                    iVertexBufferPosition = iVertexBufferPosition + 2;
                                }
                                // end caps
                                for (int j = 0; j <= 1; j++)
                                {
                                    // Start cap, then end cap: the four vertices inner base, inner
                                    // top, outer base, outer top form triangles (0,1,2) and
                                    // (2,1,3).
                                    footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                    footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 1);
                                    footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 2);
                                    footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 2);
                                    footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 1);
                                    footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 3);
                                    iVertexBufferPosition = iVertexBufferPosition + 4;
                                    iIndexBufferPosition = iIndexBufferPosition + 6;
                                }
                            }

                        }
                    }
                    if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Arrow)
                    {
                        if (gOb.ArrowBeginningStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                        {
                            // The base outline (first six vertices) and then the raised outline
                            // (next six) are each split into four triangles: (0,1,3), (1,2,3),
                            // (0,3,5) and (3,4,5). All four share vertex 3, the axis point pos4.
                            for (int i = 0; i <= 1; i++)
                            {
                                footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 3);

                                footprintIndices[iIndexBufferPosition + 6] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 7] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 8] = (uint)(iVertexBufferPosition + 5);
                                footprintIndices[iIndexBufferPosition + 9] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 10] = (uint)(iVertexBufferPosition + 4);
                                footprintIndices[iIndexBufferPosition + 11] = (uint)(iVertexBufferPosition + 5);
                                iIndexBufferPosition = iIndexBufferPosition + 12;
                                iVertexBufferPosition = iVertexBufferPosition + 6;
                            }

                            // Six wall quads, one per outline edge, each drawn as two triangles
                            // from the four vertices written for that edge.
                            for (int i = 0; i <= 5; i++)
                            {
                                footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 1);
                                iIndexBufferPosition = iIndexBufferPosition + 6;
                                iVertexBufferPosition = iVertexBufferPosition + 4;
                            }
                        }

                        if (gOb.ArrowEndStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                        {
                            // The end head uses the reverse of the beginning head's winding,
                            // (0,3,1) against (0,1,3), because its outline was traced from
                            // −unitVec with swapped rotation flags. The walls below are reversed
                            // in the same way.
                            for (int i = 0; i <= 1; i++)
                            {
                                footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 2);

                                footprintIndices[iIndexBufferPosition + 6] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 7] = (uint)(iVertexBufferPosition + 5);
                                footprintIndices[iIndexBufferPosition + 8] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 9] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 10] = (uint)(iVertexBufferPosition + 5);
                                footprintIndices[iIndexBufferPosition + 11] = (uint)(iVertexBufferPosition + 4);
                                iIndexBufferPosition = iIndexBufferPosition + 12;
                                iVertexBufferPosition = iVertexBufferPosition + 6;

                            }
                            for (int i = 0; i <= 5; i++)
                            {

                                footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 3);
                                iIndexBufferPosition = iIndexBufferPosition + 6;
                                iVertexBufferPosition = iVertexBufferPosition + 4;
                            }
                        }

                        // The solid shaft's six-point outline uses the beginning head's triangle
                        // pattern, splitting the shaft along its axis from to1 to to4 (vertex 3).
                        if (gOb.ArrowMiddleStyle == GraphicsObjectData.ArrowMiddleStyles.Solid)
                        {
                            for (int i = 0; i <= 1; i++)
                            {

                                footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 3);

                                footprintIndices[iIndexBufferPosition + 6] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 7] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 8] = (uint)(iVertexBufferPosition + 5);
                                footprintIndices[iIndexBufferPosition + 9] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 10] = (uint)(iVertexBufferPosition + 4);
                                footprintIndices[iIndexBufferPosition + 11] = (uint)(iVertexBufferPosition + 5);
                                iIndexBufferPosition = iIndexBufferPosition + 12;
                                iVertexBufferPosition = iVertexBufferPosition + 6;

                            }
                            for (int i = 0; i <= 5; i++)
                            {

                                footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 1);
                                footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 2);
                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 3);
                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 1);
                                iIndexBufferPosition = iIndexBufferPosition + 6;
                                iVertexBufferPosition = iVertexBufferPosition + 4;
                            }

                        }
                        else
                        {
                            // The index pass recomputes the middle length and piece count once
                            // more. It must match the vertex pass, or the indices will point at
                            // the wrong vertices.
                            double arrowspacing = Vector3.Distance(gOb.ArrowToPosition, gOb.Position);
                            double tempDimension = gOb.ArrowWidth * 3 * Math.Cos(halfPi * 0.5) + gOb.ArrowWidth * Math.Sin(halfPi * 0.5);
                            if (gOb.ArrowEndStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                            {
                                arrowspacing = arrowspacing - tempDimension;
                            }
                            if (gOb.ArrowBeginningStyle == GraphicsObjectData.ArrowEndStyles.Arrow)
                            {
                                arrowspacing = arrowspacing - tempDimension;
                            }
                            if (arrowspacing > 0)
                            {
                                double arrowspacing1 = Math.Max(gOb.ArrowWidth * 4, 4);
                                if (!gOb.isSpacingAuto)
                                {
                                    arrowspacing1 = Math.Max((gOb.ArrowSpacing), 4);
                                }
                                nArrowSegments = (int)Math.Floor(arrowspacing / arrowspacing1);
                                if (nArrowSegments <= 0 && arrowspacing >= gOb.ArrowWidth)
                                {
                                    nArrowSegments = 1;
                                }
                                if (gOb.ArrowMiddleStyle == GraphicsObjectData.ArrowMiddleStyles.Dashed)
                                {
                                    // Each dash's 24 vertices form six quads of four consecutive
                                    // vertices, each drawn as triangles (0,1,2) and (0,2,3).
                                    for (int i = 0; i <= nArrowSegments - 1; i++)
                                    {
                                        for (int j = 0; j <= 5; j++)
                                        {
                                            footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 0);
                                            footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 1);
                                            footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 2);
                                            footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 0);
                                            footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 2);
                                            footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 3);
                                            iIndexBufferPosition = iIndexBufferPosition + 6;
                                            iVertexBufferPosition = iVertexBufferPosition + 4;
                                        }
                                    }
                                }
                                else
                                {
                                    // Three groups per dot, matching its fill: a bottom fan over
                                    // 21 vertices, a top fan over 21, and a wall over 40.
                                    for (int i = 0; i < nArrowSegments; i++)
                                    {
                                        for (int j = 0; j <= 1; j++)
                                        {
                                            // Bottom fan and then top fan: centre plus rim points
                                            // k and k + 1, with k = 20 wrapping to rim point 1.
                                            // Each fan then steps over its 21 vertices.
                                            for (int k = 1; k <= nArrowDotAzimuths; k++)
                                            {
                                                footprintIndices[iIndexBufferPosition + 0] = (uint)iVertexBufferPosition;
                                                footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + k);
                                                if (k < nArrowDotAzimuths)
                                                {
                                                    footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + k + 1);
                                                }
                                                else
                                                {
                                                    footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 1);
                                                }
                                                iIndexBufferPosition = iIndexBufferPosition + 3;
                                            }

                                            iVertexBufferPosition = iVertexBufferPosition + (nArrowDotAzimuths + 1);
                                        }
                                        // Wall quads between rim pair j and pair j + 1; the last
                                        // pair wraps to pair 0 (offsets 0 and 1).
                                        for (int j = 0; j <= (nArrowDotAzimuths - 1); j++)
                                        {
                                            footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 2 * j);
                                            footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 2 * j + 1);
                                            if (j < nArrowDotAzimuths - 1)
                                            {
                                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 2 * j + 2);
                                            }
                                            else
                                            {
                                                footprintIndices[iIndexBufferPosition + 2] = (uint)iVertexBufferPosition;
                                            }
                                            footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + 2 * j + 1);
                                            if (j < nArrowDotAzimuths - 1)
                                            {
                                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 2 * j + 3);
                                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 2 * j + 2);
                                            }
                                            else
                                            {
                                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 1);
                                                footprintIndices[iIndexBufferPosition + 5] = (uint)iVertexBufferPosition;
                                            }
                                            iIndexBufferPosition = iIndexBufferPosition + 6;
                                        }
                                        // Steps over the 40 wall vertices to the next dot's bottom
                                        // centre.
                                        iVertexBufferPosition = iVertexBufferPosition + 2 * nArrowDotAzimuths;
                                    }
                                }
                            }
                        }
                    }
                    if (gOb.ObjectType == GraphicsObjectData.GraphicsObjectTypes.Isovist)

                    {
                        // Bottom fan: rim point i, centre, next rim point, with the last rim point
                        // joining rim point 1.
                        for (int i = 1; i <= circleSegs; ++i)
                        {
                            footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + i);
                            footprintIndices[iIndexBufferPosition + 1] = (uint)iVertexBufferPosition;
                            if (i < circleSegs)
                            {
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + i + 1);
                            }
                            else
                            {
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 1);
                            }
                            iIndexBufferPosition = iIndexBufferPosition + 3;
                        }
                        // Moves past the bottom centre and its circleSegs rim points to the first
                        // wall pair.
                        iVertexBufferPosition = iVertexBufferPosition + (circleSegs + 1);

                        // Wall quads between consecutive (bottom, top) pairs, with the last quad
                        // wrapping to the first pair.
                        for (int i = 0; i <= circleSegs - 1; i++)
                        {
                            footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + i * 2 + 1);
                            footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + i * 2 + 0);

                            if (i < circleSegs - 1)
                            {
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + i * 2 + 2);
                            }
                            else
                            {
                                footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition);
                            }
                            footprintIndices[iIndexBufferPosition + 3] = (uint)(iVertexBufferPosition + i * 2 + 1);

                            if (i < circleSegs - 1)
                            {
                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + i * 2 + 2);
                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + i * 2 + 3);
                            }
                            else
                            {
                                footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 0);
                                footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 1);
                            }
                            iIndexBufferPosition = iIndexBufferPosition + 6;
                        }
                        iVertexBufferPosition = iVertexBufferPosition + 2 * circleSegs;

                        for (int i = 1; i <= circleSegs; i++)
                        {
                            // The top fan writes the same three vertices in the opposite slot
                            // order from the bottom fan (rim point in slot 2, next rim point in
                            // slot 0). This reverses the winding, so the top faces the other way.
                            footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + i);
                            footprintIndices[iIndexBufferPosition + 1] = (uint)iVertexBufferPosition;
                            if (i < circleSegs)
                            {
                                footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + i + 1);
                            }
                            else
                            {
                                footprintIndices[iIndexBufferPosition + 0] = (uint)(iVertexBufferPosition + 1);
                            }
                            iIndexBufferPosition = iIndexBufferPosition + 3;
                        }
                        // Moves to the marker's apex.
                        iVertexBufferPosition = iVertexBufferPosition + (circleSegs + 1);

                        // Three sides of the marker pyramid, all sharing the apex at offset 0; no
                        // triangle closes its base.
                        footprintIndices[iIndexBufferPosition + 0] = (uint)iVertexBufferPosition;
                        footprintIndices[iIndexBufferPosition + 1] = (uint)(iVertexBufferPosition + 2);
                        footprintIndices[iIndexBufferPosition + 2] = (uint)(iVertexBufferPosition + 1);
                        footprintIndices[iIndexBufferPosition + 3] = (uint)iVertexBufferPosition;
                        footprintIndices[iIndexBufferPosition + 4] = (uint)(iVertexBufferPosition + 3);
                        footprintIndices[iIndexBufferPosition + 5] = (uint)(iVertexBufferPosition + 2);
                        footprintIndices[iIndexBufferPosition + 6] = (uint)iVertexBufferPosition;
                        footprintIndices[iIndexBufferPosition + 7] = (uint)(iVertexBufferPosition + 1);
                        footprintIndices[iIndexBufferPosition + 8] = (uint)(iVertexBufferPosition + 3);
                        iIndexBufferPosition = iIndexBufferPosition + 9;
                        iVertexBufferPosition = iVertexBufferPosition + 4;
                    }
                    rObj.objectMesh.SetIndices(footprintIndices, device);
                    rObj.objectMesh.ComputeNormals();
                    // Appended in input order, the order that the visibility restore and
                    // HighlightSelected rely on.
                    allGraphicsObjects.Add(rObj);
                }
            }

            // Fills the material slots of the newly created objects; until this runs, their slots
            // hold default materials.
            SetMaterials();

            if (priorVisibility != null)
            {
                // Flags are restored by position over the shorter of the two lists. Objects beyond
                // the old count keep their initial visibility.
                for (int i = 0; i < Math.Min(allGraphicsObjects.Count, priorVisibility.Length); i++)
                {
                    allGraphicsObjects[i].isVisible = priorVisibility[i];
                }
            }
            // In zero-centred mode, a build that yields exactly one object, when there were no
            // objects before, starts with that object hidden.
            if (isZeroCentered && priorVisibility == null && allGraphicsObjects.Count == 1)
            {
                allGraphicsObjects[0].isVisible = false;
            }
        }

        /// <summary>
        /// Renders the collection's graphic objects
        /// </summary>
        /// <param name="device">Device.</param>
        /// <param name="effect">Effect.</param>
        /// <param name="ViewMatrix">View matrix.</param>
        public void Render(SharpDX.Direct3D9.Device device, SharpDX.Direct3D9.Effect effect, SharpDX.Matrix ViewMatrix)
        {
            // Forwards the call with a zero draw position.
            Render(device, effect, ViewMatrix, new Vector3());
        }

        /// <summary>
        /// Renders the collection's graphic objects
        /// </summary>
        /// <param name="device">handles the collection's graphic object meshes.</param>
        /// <param name="effect">Effect.</param>
        /// <param name="viewMatrix">controls the positioning of a View.</param>
        /// <param name="drawPosition">Determines the position of the objects to draw.</param>
        public void Render(SharpDX.Direct3D9.Device device, SharpDX.Direct3D9.Effect effect, SharpDX.Matrix viewMatrix, Vector3 drawPosition)
        {
            //RENDER FIGURES & PLACES
            foreach (RenderObject gObj in allGraphicsObjects)
            {

                // This loop draws everything except isovists. A second loop then draws the
                // isovists, so they come after all landmarks, places and arrows in draw order.
                if (!gObj.isStoredIsovist)
                {
                    // A hidden, unselected object gets slot 0 set to WhiteSmoke at hiddenAlpha
                    // with no emissive; every other object returns to white at its stored
                    // transparency. Slot 0 is rewritten on every call, so values SetMaterials put
                    // there last only until the next Render.
                    if (gObj.isStoredHiddenGroupPhase && !gObj.isStoredSelected)
                    {

                        gObj.materials[0].Diffuse = new SharpDX.Color4(Color.WhiteSmoke.R, Color.WhiteSmoke.G, Color.WhiteSmoke.B, hiddenAlpha);
                        gObj.materials[0].Ambient = gObj.materials[0].Diffuse;
                        gObj.materials[0].Specular = gObj.materials[0].Diffuse;
                        gObj.materials[0].Emissive = Color.Zero;
                    }
                    else
                    {
                        gObj.materials[0].Diffuse = new SharpDX.Color4(Color.White.R, Color.White.G, Color.White.B, gObj.storedTransparency);
                        gObj.materials[0].Ambient = gObj.materials[0].Diffuse;
                        gObj.materials[0].Specular = gObj.materials[0].Diffuse;
                        // Selected objects glow with an emissive equal to their diffuse.
                        // Unselected ones get a faint emissive of 10 per colour channel.
                        if (gObj.isStoredSelected)
                        {
                            gObj.materials[0].Emissive = gObj.materials[0].Diffuse;
                        }
                        else
                        {
                            gObj.materials[0].Emissive = new Color4(10, 10, 10, gObj.storedTransparency);
                        }
                    }
                    // Only a hidden, unselected object with hiddenAlpha at or below 0 is skipped.
                    // Each drawn object is placed at its own stored position.
                    if ((hiddenAlpha > 0 || gObj.isStoredSelected || !gObj.isStoredHiddenGroupPhase))
                    {
                        gObj.Render(device, effect, viewMatrix, gObj.position);
                    }
                }
            }

            //RENDER ISOVISTS
            foreach (RenderObject gObj in allGraphicsObjects)
            {
                if (gObj.isStoredIsovist)
                {
                    // Isovists follow the first loop's rules, except that a hidden isovist stays
                    // plain white and keeps whatever Emissive it last had.
                    if (gObj.isStoredHiddenGroupPhase && !gObj.isStoredSelected)
                    {
                        gObj.materials[0].Diffuse = new SharpDX.Color4(Color.White.R, Color.White.G, Color.White.B, hiddenAlpha);
                        gObj.materials[0].Ambient = gObj.materials[0].Diffuse;
                        gObj.materials[0].Specular = gObj.materials[0].Diffuse;
                    }
                    else
                    {
                        gObj.materials[0].Diffuse = new SharpDX.Color4(Color.White.R, Color.White.G, Color.White.B, gObj.storedTransparency);
                        gObj.materials[0].Ambient = gObj.materials[0].Diffuse;
                        gObj.materials[0].Specular = gObj.materials[0].Diffuse;
                        if (gObj.isStoredSelected)
                        {
                            gObj.materials[0].Emissive = gObj.materials[0].Diffuse;
                        }
                        else
                        {
                            gObj.materials[0].Emissive = new Color4(10, 10, 10, gObj.storedTransparency);
                        }
                    }
                    if ((hiddenAlpha > 0 || gObj.isStoredSelected || !gObj.isStoredHiddenGroupPhase))
                    {
                        gObj.Render(device, effect, viewMatrix, gObj.position);
                    }
                }
            }
        }

        /// <summary>
        /// Highlights all graphic objects that are selected.
        /// </summary>
        /// <param name="mainData">Holds all file data.</param>
        /// <param name="Selection">Handles current data selection.</param>
        public void HighlightSelected(MainDataStructure mainData, SelectionData Selection)
        {
            //Check if Graphics Objects are selected
            for (int i = 0; i < Math.Min(mainData.GraphicsObjects.Count, allGraphicsObjects.Count); i++)
            {
                // Pairs render object i with input object i over the shorter list. A null
                // Selection leaves nothing selected.
                allGraphicsObjects[i].isStoredSelected = Selection != null && Selection.ContainsGraphicsObject(mainData.GraphicsObjects[i].ID);
            }

            for (int i = 0; i < Math.Min(mainData.GraphicsObjects.Count, allGraphicsObjects.Count); i++)
            {
                RenderObject rObj = allGraphicsObjects[i];
                GraphicsObjectData gObj = mainData.GraphicsObjects[i];
                // With no selection, nothing counts as hidden. Otherwise an object is hidden when
                // its phase or its group is found and marked not visible; an ID that resolves to
                // nothing does not hide it.
                if (Selection == null)
                {
                    rObj.isStoredHiddenGroupPhase = false;
                }
                else
                {
                    rObj.isStoredHiddenGroupPhase = false;
                    // The phase is checked first and the group second. Either one being invisible
                    // is enough, and a visible group never clears a hidden phase, since both
                    // checks only ever set the flag to true.
                    if (mainData.Phases.GetPhaseFromID(gObj.PhaseID) != null && !mainData.Phases.GetPhaseFromID(gObj.PhaseID).isVisible)
                    {
                        rObj.isStoredHiddenGroupPhase = true;
                    }
                    if (mainData.Groups.GetGroupFromID(gObj.GroupID) != null && !mainData.Groups.GetGroupFromID(gObj.GroupID).isVisible)
                    {
                        rObj.isStoredHiddenGroupPhase = true;
                    }
                }
            }
        }
    }
}
