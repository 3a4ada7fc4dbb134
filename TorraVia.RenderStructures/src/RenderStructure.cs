/*
 * Draws the editor's 3D scene through Direct3D 9 with SharpDX. Every drawable collection is a
 * field here, lazily built by CreateObjects: the committed scene, in-progress drawing objects,
 * clipboard copies and modify previews. The public Render runs CreateObjects, then the optional
 * SSAO and shadow depth passes, then sets shader uniforms and clears the target. It then draws the
 * shadow-casting objects and the overlay objects as two scenes. Each pass reuses the private
 * Render with its own effect and view matrix, and isBeginSceneCalled keeps BeginScene and EndScene
 * paired across these passes.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using TorraVia.RenderStructures.Blocks;
using TorraVia.RenderStructures.GlobalObjects;
using TorraVia.RenderStructures.Routes;
using TorraVia.RenderStructures.RoadObjects;
using TorraVia.Utils;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using TorraVia.DataStructures;
using TorraVia.DataStructures.Blocks;
using TorraVia.D3D;
using TorraVia.RenderStructures.Subdivs;
using Device = SharpDX.Direct3D9.Device;
using Color = SharpDX.Color;
using Font = SharpDX.Direct3D9.Font;
using Line = SharpDX.Direct3D9.Line;
using Matrix = SharpDX.Matrix;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;
using Sprite = SharpDX.Direct3D9.Sprite;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;
using TorraVia.RenderStructures.Nodes;
using TorraVia.RenderStructures.Compass;

using TorraVia.Textures;
using TorraVia.RenderStructures.GraphicsObjects;
using TorraVia.Shaders;

namespace TorraVia.RenderStructures
{
    public class RenderStructure
    {
        public bool isSuppressGaff = false;

        /// <summary>
        /// When true, CreateObjects builds a one-subset overlay and the public Render draws it
        /// after both scene passes.
        /// </summary>
        public bool DEBUG_enableOverlays = false;

        /// <summary>
        /// Subtracted from clipboardPosition to give the offset of every clipboard collection; an
        /// anchor of (10,5,0) with a position of (30,20,0) draws the clipboard at (20,15,0).
        /// </summary>
        public Vector3 clipboardAnchor           = new Vector3(0, 0, 0);

        /// <summary>
        /// The public Render overwrites this flag during its passes and restores it afterwards, so
        /// callers only ever see their own value.
        /// </summary>
        public bool isRenderGridLines            = true;
        /// <summary>
        /// Gates both the ground plane itself and the collection of image planes drawn in the
        /// shadow-object pass.
        /// </summary>
        public bool isRenderGroundPlane          = true;
        /// <summary>
        /// Read only by RenderNonShadowObjects, and cleared by the public Render while the depth
        /// passes run.
        /// </summary>
        public bool isRenderDXFBaseMap           = true;
        public bool isRenderSun                  = true;

        public Vector3 clipboardPosition         = new Vector3(0, 0, 0);

        public CityMeshObject cityMeshObject = null;

        /// <summary>
        /// When non-empty, the text is drawn 15 pixels right of and 2 pixels below CursorPosition,
        /// in MouseCursorColour.
        /// </summary>
        public string CursorString               = "";
        public string StatusString               = "";

        public SkyBox skyBox                     = null;
        public GroundPlane groundPlane           = null;

        /// <summary>
        /// Arial 9 font made in CreateObjects; the device-reset handlers release and restore it.
        /// </summary>
        private Font font                        = null;
        public ElephantObject elephant           = null;

        public CompassLetters compassLetters;

        /// <summary>
        /// The drawing-prefixed fields below are rendered in the same passes as their committed
        /// counterparts, each with its own flags and offsets.
        /// </summary>
        public DrawingRouteObject drawingRoute = null;
        public RouteDrawingHelperGraphics routeDrawingHelperGraphics;

        public NodeCollectionObject nodeCollection               = null;
        public RouteCollectionObject routeCollection             = null;
        public BlockCollectionObject blockCollection             = null;
        public BlockSubdivisionMarkerCollectionObject blockSubdivisionMarkerCollection = null;
        public DrawingSubdivRoute drawingSubdivRoute             = null;

        public TreeCollectionObject treeCollection               = null;
        public TreeCollectionObject drawingTree                  = null;

        public CityItemCollectionObject cityItemCollection       = null;
        public CityItemCollectionObject drawingCityItem          = null;

        public CityMeshCollectionObject cityMeshCollection       = null;
        public CityMeshCollectionObject drawingCityMesh          = null;

        public ImagePlaneObject drawingImage                     = null;
        public ImagePlaneCollectionObject imagePlaneCollection   = null;

        public SectionPlaneObject sectionPlaneObject = null;

        public NorthAzimuthObject northAzimuth       = null;

        public RulerObject ruler                 = null;

        /// <summary>
        /// Screen pixel coordinates, truncated to int when the cursor text is placed.
        /// </summary>
        public Vector2 CursorPosition            = new Vector2();
        public float FPS                         = 0f;

        public bool isRenderCompass              = false;
        /// <summary>
        /// Set to true only at the end of CreateObjects, once every null field has been built.
        /// </summary>
        public bool isCreated                    = false;

        /// <summary>
        /// UpdateAnimation clears this once 300 ms have passed since AnimationStart.
        /// </summary>
        public bool isAnimating                  = false;
        public bool isRenderLensFlare            = false;

        /// <summary>
        /// 0 draws route boundary lines before the lit solids, and 1 draws them after, with
        /// lighting off. Any other value draws only the selected boundary lines. The shadow-map and
        /// SSAO passes skip them in every case.
        /// </summary>
        public int BoundaryRouteVisibilityIndex  = 0;

        public GraphicsCollectionObject drawingGraphicsCollection = null;

        public GraphicsCollectionObject graphicsCollection        = null;

        public DateTime AnimationStart;

        public bool     isRenderSelectionRectangle = false;
        /// <summary>
        /// Drawn as one black polyline through all five points when isRenderSelectionRectangle is
        /// set.
        /// </summary>
        public Vector2[] SelectionRectangleVertices = new Vector2[5];
        public Line      SelectionRectangleLine     = null;

        /// <summary>
        /// Copied into nodeCollection.isUseElephants at the start of every private Render call.
        /// </summary>
        public bool isSEVEnabled                   = false;
        /// <summary>
        /// Turns on the clock-driven elephant roll and the standalone elephant draw at
        /// ElephantPosition.
        /// </summary>
        public bool isDEVEnabled                   = false;

        public DXFBaseMapObject dxfBaseMapObject   = null;

        public RotationDoodadObject rotationDoodadObject = null;

        /// <summary>
        /// The default Z of -1 keeps the elephant hidden, because it is drawn only when Z is zero
        /// or more.
        /// </summary>
        public Vector3 ElephantPosition          = new Vector3(0, 0, -1);

        public System.Drawing.Color MouseCursorColour = System.Drawing.Color.WhiteSmoke;

        public LensFlareObject lensFlareObject            = null;
        public LensFlareRingsObject lensFlareRingsObject  = null;

        public float RedShift = 0f;

        private OverlayRenderObject overlay = null;

        private Quad fullscreenQuad = null;

        /// <summary>
        /// Records whether BeginScene is outstanding, so the passes never nest BeginScene calls;
        /// every EndScene resets it.
        /// </summary>
        private bool isBeginSceneCalled = false;

        // Render Selection Data
        public bool isRenderClipboard = false;
        /// <summary>
        /// These flags switch the clipboard and modify preview collections on in both passes.
        /// </summary>
        public bool isRenderModify = false;
        public bool isRenderModifySubdiv = false;

        // Clipboard Data
        public NodeCollectionObject clipboardNodes = null;
        /// <summary>
        /// Clipboard collections are drawn shifted by clipboardPosition minus clipboardAnchor;
        /// modify collections are drawn at zero offset.
        /// </summary>
        public RouteCollectionObject clipboardRoutes = null;
        public BlockCollectionObject clipboardBlocks = null;
        public TreeCollectionObject clipboardTrees = null;
        public CityItemCollectionObject clipboardCityItems = null;
        public CityMeshCollectionObject clipboardCityMesh = null;
        public GraphicsCollectionObject clipboardGraphicsCollection = null;

        // Modify Data
        public NodeCollectionObject ModifyNodes = null;
        public RouteCollectionObject ModifyRoutes = null;
        public BlockCollectionObject ModifyBlocks = null;
        public BlockSubdivisionMarkerCollectionObject ModifySubdivs = null;
        public TreeCollectionObject ModifyTrees = null;
        public CityItemCollectionObject ModifyCityItems = null;
        public CityMeshCollectionObject ModifyCityMesh = null;
        public GraphicsCollectionObject ModifyGraphicsCollection = null;

        // Global Label Collection
        public LabelsCollectionObject LabelsCollection = null;

        // Shadows
        private Vector3[] frustumCornersVS = new Vector3[8];
        /// <summary>
        /// Scratch buffers for CalculateFrustum: camera-space corners are scaled into the split
        /// arrays, moved to world space, then into light space.
        /// </summary>
        private Vector3[] frustumCornersWS = new Vector3[8];
        private Vector3[] frustumCornersLS = new Vector3[8];
        private Vector3[] farFrustumCornersVS = new Vector3[4];

        private Vector3[] splitFrustumCornersVS = new Vector3[8];
        private Vector3[] splitFrustumCornersWS = new Vector3[8];
        private Vector3[] splitFrustumCornersLS = new Vector3[8];

        /// <summary>
        /// True selects RenderToShadowMapOrig and binds ShadowMapTextureOld. When false, the shown
        /// code neither renders nor binds a shadow map.
        /// </summary>
        private bool useOldShadows = true;
        /// <summary>
        /// While true, the public Render skips RenderSSAOPasses even when enableSSAO is passed.
        /// SetUniforms still receives the caller's enableSSAO.
        /// </summary>
        private bool isOverrideSSAOToOff = true;

        /// <summary>
        /// Only subscribes to device reset events; no Direct3D objects exist until CreateObjects
        /// runs.
        /// </summary>
        public RenderStructure(Direct3DDevice direct3DDevice)
        {
            direct3DDevice.onBeforeDeviceReset += Direct3DDevice_onBeforeDeviceReset;
            direct3DDevice.onAfterDeviceReset += Direct3DDevice_onAfterDeviceReset;
        }

        /// <summary>
        /// D3DX Font and Line objects must release their device resources before the device resets.
        /// The null checks allow a reset that arrives before CreateObjects.
        /// </summary>
        private void Direct3DDevice_onBeforeDeviceReset()
        {
            if(SelectionRectangleLine != null)
            {
                SelectionRectangleLine.OnLostDevice();
            }

            if(font != null)
            {
                font.OnLostDevice();
            }
        }

        /// <summary>
        /// Re-creates the resources released in the before-reset handler, once the device is usable
        /// again.
        /// </summary>
        private void Direct3DDevice_onAfterDeviceReset()
        {
            if (SelectionRectangleLine != null)
            {
                SelectionRectangleLine.OnResetDevice();
            }

            if (font != null)
            {
                font.OnResetDevice();
            }
        }

        /// <summary>
        /// Draws one scene bracket. The two flags choose which object groups are drawn, and the
        /// effect and view matrix are passed down, so the same object list serves the final image,
        /// SSAO and shadow-map passes.
        /// </summary>
        private void Render(Direct3DDevice direct3DDevice, Effect effect, Matrix viewMatrix, bool renderShadowObjects, bool renderNonShadowObjects, bool isRenderingToShadowMap)
        {
            Device device = direct3DDevice.device;

            nodeCollection.isUseElephants = isSEVEnabled;

            if (isDEVEnabled)
            {
                // One full turn per minute: roll = 2π × (seconds + ms/1000) / 60; at 15.5 s this
                // is 2π × 0.2583 ≈ 1.62 radians.
                nodeCollection.elephant.roll = (float)((Math.PI * 2) * ((DateTime.Now.Second + (((float)DateTime.Now.Millisecond) * 0.001)) / 60));
            }
            // Keeps the selected elephant at the same roll; with isDEVEnabled off, it keeps the
            // last value computed.
            nodeCollection.selectedElephant.roll = nodeCollection.elephant.roll;

            // Direct3D 9 does not allow nested BeginScene calls, so a scene already begun is
            // reused. EndScene below always closes it and clears the flag.
            if (!isBeginSceneCalled)
            {
                device.BeginScene();
            }
            isBeginSceneCalled = true;

            if (renderShadowObjects)
            {
                RenderShadowObjects(device, effect, viewMatrix, isRenderingToShadowMap);
            }

            if (renderNonShadowObjects)
            {
                RenderNonShadowObjects(device, effect, viewMatrix);
            }

            device.EndScene();
            isBeginSceneCalled = false;
        }

        /// <summary>
        /// Draws the objects that also appear in the SSAO and shadow depth passes. Lighting is
        /// switched on and off around groups, and the order matters: sky and ground first, then lit
        /// solids, then unlit lines and previews.
        /// </summary>
        public void RenderShadowObjects(Device device, Effect effect, Matrix viewMatrix, bool isRenderingToShadowMap)
        {
            // Places the ground plane and image planes 0.05 units below the zero plane, under
            // items drawn at zero height.
            float groundItemZ = -0.05f;

            device.SetRenderState(RenderState.Lighting, false);
            // Counter-clockwise culling applies only to the skybox and ground plane; culling is
            // turned off for everything after them.
            device.SetRenderState(RenderState.CullMode, Cull.Counterclockwise);

            // Sky and ground are left out of depth passes, so they write nothing into the shadow
            // map or the SSAO position and normal textures.
            if (!isRenderingToShadowMap)
            {
                skyBox.Render(device);

                if (isRenderGroundPlane)
                {
                    groundPlane.Render(device, effect, viewMatrix, new Vector3(groundPlane.position.X, groundPlane.position.Y, groundItemZ));
                }
            }

            device.SetRenderState(RenderState.CullMode, Cull.None);

            // now render above the skybox
            if (isRenderGroundPlane)
            {
                // Walks the image planes from last to first, so the first plane in the collection
                // is drawn last.
                for (int i = imagePlaneCollection.Count - 1; i >= 0; --i)
                {
                    imagePlaneCollection[i].Render(device, effect, viewMatrix, new Vector3(0, 0, groundItemZ));
                }
            }

            // CreateObjects builds this object with isVisible false.
            drawingImage.Render(device, effect, viewMatrix, new Vector3(0, 0, groundItemZ));

            if (isRenderGridLines)
            {
                groundPlane.DrawGridLines(device);
            }

            device.SetRenderState(RenderState.Lighting, true);

            if (!isRenderingToShadowMap)
            {
                // The ruler is drawn only in the final colour pass, never in a depth pass.
                ruler.Render(device, effect);
            }

            if (isRenderClipboard)
            {
                // Offset = clipboardPosition − clipboardAnchor; the same expression is repeated
                // for every clipboard collection.
                clipboardCityItems.Render(device, effect, viewMatrix, Vector3.Add(clipboardPosition, Vector3.Multiply(clipboardAnchor, -1)));
                clipboardCityMesh.Render(device, effect, viewMatrix, Vector3.Add(clipboardPosition, Vector3.Multiply(clipboardAnchor, -1)), false);
            }
                
            // Index 0 puts boundary lines before the lit solids; this pass is skipped when
            // rendering depth.
            if (!isRenderingToShadowMap && BoundaryRouteVisibilityIndex == 0)
            {
                routeCollection.RenderBoundaryLines(device, effect, viewMatrix, new Vector3(0, 0, 0));
            }
            nodeCollection.Render(device, effect, viewMatrix, new Vector3(0, 0, 0));
            routeCollection.Render(device, effect, viewMatrix, new Vector3(0, 0, 0), false);
            treeCollection.Render(device, effect, viewMatrix, new Vector3(0, 0, 0));
            cityItemCollection.Render(device, effect, viewMatrix);
            drawingCityItem.Render(device, effect, viewMatrix);
            blockCollection.Render(device, effect, viewMatrix);
            drawingCityMesh.Render(device, effect, viewMatrix, new Vector3(0, 0, 0), false);
            cityMeshCollection.Render(device, effect, viewMatrix, new Vector3(0, 0, 0), false);
            graphicsCollection.Render(device, effect, viewMatrix);

            // Lighting is off for the boundary lines, in-progress objects and previews that
            // follow.
            device.SetRenderState(RenderState.Lighting, false);

            if (!isRenderingToShadowMap && BoundaryRouteVisibilityIndex == 1)
            {
                routeCollection.RenderBoundaryLines(device, effect, viewMatrix, new Vector3(0, 0, 0));
            }
            routeCollection.RenderSelectedBoundaryLines(device, effect, viewMatrix);
            drawingRoute.Render(device, effect, viewMatrix, new Vector3(0, 0, 0));
            drawingTree.Render(device, effect, viewMatrix);
            drawingGraphicsCollection.Render(device, effect, viewMatrix);

            if (isRenderClipboard)
            {
                // The last argument is true in the colour pass and false in the depth passes;
                // ModifyRoutes gets the same value.
                clipboardRoutes.Render(device, effect, viewMatrix, Vector3.Add(clipboardPosition, Vector3.Multiply(clipboardAnchor, -1)), !isRenderingToShadowMap);
                clipboardNodes.Render(device, effect, viewMatrix, Vector3.Add(clipboardPosition, Vector3.Multiply(clipboardAnchor, -1)));
                clipboardTrees.Render(device, effect, viewMatrix, Vector3.Add(clipboardPosition, Vector3.Multiply(clipboardAnchor, -1)));
                // This collection gets the offset as its Position as well as in the Render call.
                clipboardGraphicsCollection.Position = Vector3.Add(clipboardPosition, Vector3.Multiply(clipboardAnchor, -1));
                clipboardGraphicsCollection.Render(device, effect, viewMatrix, Vector3.Add(clipboardPosition, Vector3.Multiply(clipboardAnchor, -1)));
            }

            if (isRenderModify)
            {
                ModifyRoutes.Render(device, effect, viewMatrix, new Vector3(0, 0, 0), !isRenderingToShadowMap);
                ModifyNodes.Render(device, effect, viewMatrix, new Vector3(0, 0, 0));
                ModifyTrees.Render(device, effect, viewMatrix, new Vector3(0, 0, 0));
                ModifyCityItems.Render(device, effect, viewMatrix, new Vector3(0, 0, 0));
                ModifyCityMesh.Render(device, effect, viewMatrix, new Vector3(0, 0, 0), false);
                ModifyBlocks.Render(device, effect, viewMatrix);
                ModifyGraphicsCollection.Render(device, effect, viewMatrix);
            }

            if (isRenderModifySubdiv)
            {
                ModifySubdivs.Render(device, effect, viewMatrix);
            }


            device.SetRenderState(RenderState.Lighting, true);

            // Drawn 5 units above ElephantPosition, and only when the standalone elephant is
            // enabled and its Z is not negative.
            if (isDEVEnabled && ElephantPosition.Z >= 0)
            {
                elephant.Render(device, effect, viewMatrix, new Vector3(ElephantPosition.X, ElephantPosition.Y, ElephantPosition.Z + 5));
            }
        }

        /// <summary>
        /// Draws the items that are kept out of every depth pass: base map, helper graphics, text,
        /// compass, markers, selection rectangle and lens flare. The public Render calls it with a
        /// null effect.
        /// </summary>
        public void RenderNonShadowObjects(Device device, Effect effect, Matrix viewMatrix)
        {
            // With the ground plane on, grid lines were already drawn in the shadow-object pass.
            if (isRenderGridLines && !isRenderGroundPlane)
            {
                groundPlane.DrawGridLines(device);
            }

            if (isRenderDXFBaseMap)
            {
                dxfBaseMapObject.Render(device, effect);
            }

            routeDrawingHelperGraphics.Render(device);

            // City meshes are rendered again with the last flag true; the shadow-object pass drew
            // them with false.
            drawingCityMesh.Render(device, effect, viewMatrix, new Vector3(0, 0, 0), true);
            cityMeshCollection.Render(device, effect, viewMatrix, new Vector3(0, 0, 0), true);

            if (isRenderClipboard)
            {
                clipboardCityMesh.Render(device, effect, viewMatrix, Vector3.Add(clipboardPosition, Vector3.Multiply(clipboardAnchor, -1)), true);
            }

            if(isRenderModify)
            {
                ModifyCityMesh.Render(device, effect, viewMatrix, new Vector3(0, 0, 0), true);
            }

            device.SetRenderState(RenderState.Lighting, false);
            rotationDoodadObject.Render(device, effect);

            device.SetRenderState(RenderState.Lighting, true);

            sectionPlaneObject.Render(device, false);
            LabelsCollection.Render(device);

            // Cursor text is drawn only for a non-empty string, offset 15 pixels right and 2
            // pixels down from the cursor.
            if (CursorString != "")
            {
                font.DrawText(null, CursorString, (int)CursorPosition.X + 15, (int)CursorPosition.Y + 2, MouseCursorColour.ToSharpDXColor());
            }

            if (isRenderCompass)
            {
                compassLetters.Render(device);
            }

            device.SetRenderState(RenderState.Lighting, false);
            blockSubdivisionMarkerCollection.Render(device, effect, viewMatrix);
            drawingSubdivRoute.Render(device, effect, viewMatrix);

            device.SetRenderState(RenderState.Lighting, true);

            northAzimuth.Render(device);

            if (isRenderSelectionRectangle)
            {
                SelectionRectangleLine.Draw(SelectionRectangleVertices, Color.Black);
            }

            // The sun is drawn while sunPosition.Z > −1000, and the rings need only Z > −2500. At
            // Z = −1500 the rings can show without the sun.
            if (isRenderSun && lensFlareObject.sunPosition.Z > -1000)
            {
                lensFlareObject.Render(device);
            }

            if (isRenderLensFlare && lensFlareObject.sunPosition.Z > -2500)
            {
                // Rings are drawn unlit, and lighting is restored for any later drawing.
                device.SetRenderState(RenderState.Lighting, false);
                lensFlareRingsObject.Render(device);
                device.SetRenderState(RenderState.Lighting, true);
            }
        }

        /// <summary>
        /// Lazily builds every null field and leaves existing objects untouched, so repeated calls
        /// are cheap and objects assigned from outside are kept. The public Render calls it before
        /// each frame, which guarantees the render methods find non-null collections.
        /// </summary>
        public void CreateObjects(Direct3DDevice direct3DDevice)
        {
            Device device = direct3DDevice.device;

            if (fullscreenQuad == null)
            {
                fullscreenQuad = new Quad(device);
            }

            // The overlay is built only while the debug flag is on; the public Render checks the
            // same flag before drawing it.
            if (DEBUG_enableOverlays && overlay == null)
            {
                overlay = new OverlayRenderObject();
                overlay.nSubsets = 1;
            }

            if (groundPlane == null)
            {
                groundPlane = new GroundPlane(device);
            }

            if (skyBox == null)
            {
                skyBox = new SkyBox(device);
            }

            if(font == null)
            {
                font = SharpDXUtils.CreateDXFont(device, new System.Drawing.Font("Arial", 9));
            }

            if (elephant == null)
            {
                elephant = new ElephantObject(device);
            }

            if (compassLetters == null)
            {
                compassLetters = new CompassLetters(device);
            }

            if (nodeCollection == null)
            {
                // Committed and clipboard nodes use light grey, while ModifyNodes below uses
                // yellow.
                nodeCollection = new NodeCollectionObject(device, NodeObject.DEFAULT_RADIUS, NodeObject.DEFAULT_HEIGHT, System.Drawing.Color.LightGray);
            }

            if(drawingRoute == null)
            {
                drawingRoute = new DrawingRouteObject(device);
            }

            if(routeDrawingHelperGraphics == null)
            {
                // Receives the wrapper rather than the raw device, as LabelsCollection does.
                routeDrawingHelperGraphics = new RouteDrawingHelperGraphics(direct3DDevice);
            }

            if (routeCollection == null)
            {
                routeCollection = new RouteCollectionObject();
            }

            if(blockCollection == null)
            {
                blockCollection = new BlockCollectionObject();
            }

            if (cityMeshObject == null)
            {
                cityMeshObject = new CityMeshObject();
            }

            if(blockSubdivisionMarkerCollection == null)
            {
                blockSubdivisionMarkerCollection = new BlockSubdivisionMarkerCollectionObject(device);
            }

            if (drawingSubdivRoute == null)
            {
                drawingSubdivRoute = new DrawingSubdivRoute(device);
            }

            if(drawingImage == null)
            {
                drawingImage = new ImagePlaneObject();
                // Starts hidden, with no model-effect override.
                drawingImage.isVisible = false;
                drawingImage.isModelEffectOverrideValid = false;
            }

            if(imagePlaneCollection == null)
            {
                imagePlaneCollection = new ImagePlaneCollectionObject();
            }

            if(sectionPlaneObject == null)
            {
                sectionPlaneObject = new SectionPlaneObject();
            }

            if(northAzimuth == null)
            {
                northAzimuth = new NorthAzimuthObject(device);
            }

            if(treeCollection == null)
            {
                treeCollection = new TreeCollectionObject(device);
            }

            if(drawingTree == null)
            {
                drawingTree = new TreeCollectionObject(device);
            }

            if(drawingGraphicsCollection == null)
            {
                // Only the drawing collection is built with true; the committed, clipboard and
                // modify graphics collections pass false.
                drawingGraphicsCollection = new GraphicsCollectionObject(true);
            }

            if(graphicsCollection == null)
            {
                graphicsCollection = new GraphicsCollectionObject(false);
            }

            if(ModifyGraphicsCollection == null)
            {
                ModifyGraphicsCollection = new GraphicsCollectionObject(false);
            }

            if(LabelsCollection == null)
            {
                LabelsCollection = new LabelsCollectionObject(direct3DDevice);
            }

            if(cityItemCollection == null)
            {
                cityItemCollection = new CityItemCollectionObject();
            }

            if(cityMeshCollection == null)
            {
                cityMeshCollection = new CityMeshCollectionObject();
            }

            if (drawingCityItem == null)
            {
                drawingCityItem = new CityItemCollectionObject();
            }

            if(drawingCityMesh == null)
            {
                drawingCityMesh = new CityMeshCollectionObject();
                // In-progress city meshes are the only city mesh collection made transparent.
                drawingCityMesh.isTransparent = true;
            }

            /* Used for copy and pasting data */
            if(clipboardNodes == null)
            {
                clipboardNodes = new NodeCollectionObject(device, NodeObject.DEFAULT_RADIUS, NodeObject.DEFAULT_HEIGHT, System.Drawing.Color.LightGray);
            }

            if(clipboardRoutes == null)
            {
                clipboardRoutes = new RouteCollectionObject();
            }

            if(clipboardBlocks == null)
            {
                clipboardBlocks = new BlockCollectionObject();
            }

            if(clipboardTrees == null)
            {
                clipboardTrees = new TreeCollectionObject(device);
            }

            if(clipboardCityItems == null)
            {
                clipboardCityItems = new CityItemCollectionObject();
            }

            if(clipboardCityMesh == null)
            {
                clipboardCityMesh = new CityMeshCollectionObject();
            }

            if(clipboardGraphicsCollection == null)
            {
                clipboardGraphicsCollection = new GraphicsCollectionObject(false);
            }

            /* Used for modifying existing road objects */
            if(ModifyNodes == null)
            {
                ModifyNodes = new NodeCollectionObject(device, NodeObject.DEFAULT_RADIUS, NodeObject.DEFAULT_HEIGHT, System.Drawing.Color.Yellow);
            }

            if(ModifyRoutes == null)
            {
                ModifyRoutes = new RouteCollectionObject();
            }

            if(ModifyBlocks == null)
            {
                ModifyBlocks = new BlockCollectionObject();
            }

            if(ModifySubdivs == null)
            {
                ModifySubdivs = new BlockSubdivisionMarkerCollectionObject(device);
            }

            if(ModifyTrees == null)
            {
                ModifyTrees = new TreeCollectionObject(device);
            }

            if(ModifyCityItems == null)
            {
                ModifyCityItems = new CityItemCollectionObject();
            }

            if(ModifyCityMesh == null)
            {
                ModifyCityMesh = new CityMeshCollectionObject();
            }

            if(SelectionRectangleLine == null)
            {
                SelectionRectangleLine = new Line(device);
            }

            if(ruler == null)
            {
                ruler = new RulerObject(device);
            }

            if(dxfBaseMapObject == null)
            {
                dxfBaseMapObject = new DXFBaseMapObject();
            }

            if(rotationDoodadObject == null)
            {
                rotationDoodadObject = new RotationDoodadObject();
            }

            if(lensFlareObject == null)
            {
                lensFlareObject = new LensFlareObject();
            }

            if(lensFlareRingsObject == null)
            {
                lensFlareRingsObject = new LensFlareRingsObject();
            }

            isCreated = true;
        }

        /// <summary>
        /// Fills the uniforms of the combined-renderer effect before the main passes: projection,
        /// light direction, eye position, a fixed 0.5 grey ambient, and the shadow and SSAO inputs.
        /// </summary>
        private void SetUniforms(Device device, Surface DepthStencilSurface, bool enableSSAO, bool enableShadows, bool enableGlobalTexture)
        {
            Effect effect = ShaderManager.Instance.EffectCombinedRenderer;

            effect.SetValue("g_mProj", ViewPoint.Instance.Projection);
            // Direction and position are widened to Vector4 with w = 1 before upload.
            Vector4 lightDirection = new Vector4(Lights.Instance.Direction.X, Lights.Instance.Direction.Y, Lights.Instance.Direction.Z, 1);
            effect.SetValue("g_vLightDirection", lightDirection);
            Vector4 viewPosition = new Vector4(ViewPoint.Instance.Position.X, ViewPoint.Instance.Position.Y, ViewPoint.Instance.Position.Z, 1);
            effect.SetValue("g_vViewPosition", viewPosition);
            Vector4 lightAmbient = new Vector4(0.5f, 0.5f, 0.5f, 1.0f);
            effect.SetValue("g_vLightAmbient", lightAmbient);

            // The enable flag is written before the branch, so the shader sees false even when no
            // shadow data is bound.
            effect.SetValue("g_isShadowsEnabled", enableShadows);
            if (enableShadows)
            {
                effect.SetValue("g_iShadowMapSize", TextureManager.Instance.ShadowMapSize);
                // The depth-comparison bias comes from shadow quality and light elevation; see
                // GetShaderEpsilonFromLight.
                effect.SetValue("g_fShadowEpsilon", GetShaderEpsilonFromLight());

                if (useOldShadows)
                {
                    effect.SetTexture("g_txShadow", TextureManager.Instance.ShadowMapTextureOld);
                }

                // The light position is sent in view space, not world space.
                Vector4 lightPosition = Vector3.Transform(Lights.Instance.Position, ViewPoint.Instance.View);
                effect.SetValue("g_vLightPos", lightPosition);


                // SharpDX multiplies row vectors left to right, so inverse(view) × lightView ×
                // lightProj takes a view-space point to world space and then into the light's
                // projection space.
                Matrix mViewToLightProj = Matrix.Invert(ViewPoint.Instance.View);
                mViewToLightProj = Matrix.Multiply(mViewToLightProj, Lights.Instance.View);
                mViewToLightProj = Matrix.Multiply(mViewToLightProj, Lights.Instance.Projection);
                effect.SetValue("g_mViewToLightProj", mViewToLightProj);
            }

            effect.SetValue("isAOEnabled", enableSSAO);
            if (enableSSAO)
            {
                effect.SetTexture("g_txOcclusion", TextureManager.Instance.SSAOOcclusionTexture);
                // Screen size is read from the depth-stencil surface, so it matches the surface
                // the final pass renders into.
                effect.SetValue("g_screen_size", new int[] { DepthStencilSurface.Description.Width, DepthStencilSurface.Description.Height });
            }

            // Per-object texture coordinates are used only when the global model effect is off.
            effect.SetValue("g_UseTextureCoordinates", !enableGlobalTexture);
        }

        /// <summary>
        /// Renders one frame. The order is: create objects, optional SSAO passes, optional
        /// shadow-map pass, uniforms, bind and clear the target, draw shadow objects with the
        /// combined effect, draw overlays with no effect, then an optional debug overlay.
        /// </summary>
        public void Render(Direct3DDevice direct3DDevice, Surface RenderTargetSurface, Surface DepthStencilSurface,
            bool enableShadows, bool enableSSAO)
        {
            Device device = direct3DDevice.device;

            // Any model effect other than GLOBAL_OFF counts as the global texture being enabled.
            bool enableGlobalTexture = TextureManager.Instance.ModelEffect != TextureManager.ModelEffects.GLOBAL_OFF;

            Effect effect = ShaderManager.Instance.EffectCombinedRenderer;

            ShaderManager.Instance.bRenderShadow = enableShadows;
            // The caller's grid and base-map flags are saved here and restored before this method
            // returns.
            bool isRenderGridLinesResult = isRenderGridLines;
            bool isRenderDXFBaseMapResult = isRenderDXFBaseMap;

            CreateObjects(direct3DDevice);

            if (enableSSAO && !isOverrideSSAOToOff)
            {
                // Cleared so the depth passes do not write grid lines into their textures.
                isRenderGridLines = false;
                isRenderDXFBaseMap = false;
                RenderSSAOPasses(direct3DDevice, new System.Drawing.Size(DepthStencilSurface.Description.Width, DepthStencilSurface.Description.Height), false);
            }

            if (enableShadows)
            {
                isRenderGridLines = false;
                isRenderDXFBaseMap = false;
                if (useOldShadows)
                {
                    RenderToShadowMapOrig(direct3DDevice);
                }
            }

            SetUniforms(device, DepthStencilSurface, enableSSAO, enableShadows, enableGlobalTexture);

            // make sure the viewport is correct
            RawViewport viewport = device.Viewport;

            // Setting render target 0 resets the Direct3D 9 viewport to the full surface, so the
            // viewport read above is written back after the clear.
            device.SetRenderTarget(0, RenderTargetSurface);
            device.DepthStencilSurface = DepthStencilSurface;

            // Clears colour to white, depth to 1 and stencil to 0.
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, Color.White, 1.0f, 0);
            device.Viewport = viewport;

            // Restored before the colour passes, since the depth passes above ran with these flags
            // cleared.
            isRenderGridLines = isRenderGridLinesResult;
            isRenderDXFBaseMap = isRenderDXFBaseMapResult;

            Render(direct3DDevice, effect, ViewPoint.Instance.View, renderShadowObjects: true, renderNonShadowObjects: false, isRenderingToShadowMap: false);

            // With the ground plane on, grid lines are turned off for the overlay pass, since the
            // first pass already drew them.
            isRenderGridLines = !isRenderGroundPlane & isRenderGridLinesResult;
            Render(direct3DDevice, null, ViewPoint.Instance.View, renderShadowObjects: false, renderNonShadowObjects: true, isRenderingToShadowMap: false);
            isRenderGridLines = isRenderGridLinesResult;

            if (DEBUG_enableOverlays)
            {
                ((RenderObject)overlay).Render(direct3DDevice.device, false);
            }
        }

        /// <summary>
        /// Builds the SSAO occlusion texture in three passes: screen-space positions, screen-space
        /// normals, then a fullscreen occlusion pass that samples both. The viewport and model
        /// effect are restored on exit.
        /// </summary>
        public void RenderSSAOPasses(Direct3DDevice direct3DDevice, System.Drawing.Size screenSize, bool renderWithShadows)
        {
            Device device = direct3DDevice.device;

            RawViewport originalViewport = device.Viewport;

            // A disposed position surface turns SSAO off in TextureManager and returns before any
            // device state or model effect is changed.
            if (TextureManager.Instance.SSAOScreenSpacePositionSurface.IsDisposed)
            {
                TextureManager.Instance.isUseSSAO = false;
                return;
            }

            // we set render to not use specific shaders for these passes, so store the current settings
            TextureManager.ModelEffects modelEffectOrig = TextureManager.Instance.ModelEffect;
            // The original model effect is restored at the end; the early return above happens
            // before this change.
            TextureManager.Instance.ModelEffect = TextureManager.ModelEffects.GLOBAL_OFF;

            // first pass is to render screenspace positions
            Effect modelDepthEffect = ShaderManager.Instance.EffectSSAO;
            // lightDirView is computed but nothing below reads it.
            modelDepthEffect.SetValue("g_mProj", ViewPoint.Instance.Projection);
            Vector4 lightDirView = Vector3.Transform(Lights.Instance.Position, ViewPoint.Instance.View);
            device.SetRenderTarget(0, TextureManager.Instance.SSAOScreenSpacePositionSurface);
            device.DepthStencilSurface = TextureManager.Instance.SSAOODepthStencilSurface;
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.White, 1.0f, 0);

            modelDepthEffect.Technique = "RenderPosition";
            modelDepthEffect.CommitChanges();

            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.White, 1.0f, 0);
            // isRenderingToShadowMap is true, so sky, ground plane, ruler and boundary lines stay
            // out of the position texture.
            Render(direct3DDevice, modelDepthEffect, ViewPoint.Instance.View, renderShadowObjects: true, renderNonShadowObjects: false, isRenderingToShadowMap: true);
            // Blending is off while positions are written, so the stored values are not mixed with
            // the white clear colour.
            device.SetRenderState(RenderState.AlphaBlendEnable, true);

            // second pass is to render screenspace normals
            device.SetRenderTarget(0, TextureManager.Instance.SSAOScreenSpaceNormalsSurface);
            device.DepthStencilSurface = TextureManager.Instance.SSAOODepthStencilSurface;
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.White, 1.0f, 0);

            modelDepthEffect.Technique = "RenderNormal";
            modelDepthEffect.CommitChanges();

            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            // Blending stays disabled through the normal and occlusion passes and is switched back
            // on after them.
            Render(direct3DDevice, modelDepthEffect, ViewPoint.Instance.View, renderShadowObjects: true, renderNonShadowObjects: false, isRenderingToShadowMap: true);

            // third pass add SSAO interpolation
            modelDepthEffect.SetTexture("g_txNormals", TextureManager.Instance.SSAOScreenSpaceNormalsTexture);
            // The occlusion pass samples the two textures written by the earlier passes, plus a
            // random normal map.
            modelDepthEffect.SetTexture("g_txPositions", TextureManager.Instance.SSAOScreenSpacePositionTexture);
            modelDepthEffect.SetTexture("g_txRandom", TextureManager.Instance.RandomNormalMap);
            modelDepthEffect.SetValue("random_size", 64);
            modelDepthEffect.SetValue("g_sample_rad", 1.0471976f);
            modelDepthEffect.SetValue("g_intensity", 4.0f);
            modelDepthEffect.SetValue("g_scale", 0.4f);
            modelDepthEffect.SetValue("g_bias", 0.6f);
            device.SetRenderTarget(0, TextureManager.Instance.SSAOOcclusionSurface);
            device.DepthStencilSurface = TextureManager.Instance.SSAOODepthStencilSurface;
            device.Viewport = originalViewport;
            modelDepthEffect.Technique = "RenderOcclusion";
            modelDepthEffect.CommitChanges();
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.White, 1.0f, 0);

            // The quad is drawn directly rather than through the private Render, so this block
            // opens and closes its own scene.
            if (!isBeginSceneCalled)
            {
                device.BeginScene();
            }
            isBeginSceneCalled = true;

            // Begin(0) returns the number of passes in the RenderOcclusion technique; each pass
            // draws the fullscreen quad once.
            int numPassesOcclusion = modelDepthEffect.Begin(0);
            for (int i = 0; i < numPassesOcclusion; ++i)
            {
                modelDepthEffect.BeginPass(i);

                fullscreenQuad.DrawSubset(0, device);

                modelDepthEffect.EndPass();
            }
            modelDepthEffect.End();

            device.EndScene();
            isBeginSceneCalled = false;

            // Binds the main target and depth surfaces; the public Render then binds its caller's
            // surfaces anyway.
            device.SetRenderTarget(0, TextureManager.Instance.MainRenderTargetSurface);
            device.DepthStencilSurface = TextureManager.Instance.MainDepthStencilSurface;
            device.SetRenderState(RenderState.AlphaBlendEnable, true);

            // restore effects
            TextureManager.Instance.ModelEffect = modelEffectOrig;
            device.Viewport = originalViewport;
        }

        /// <summary>
        /// Renders a depth map of the scene from the light's view and projection into the old-style
        /// shadow map surface. The viewport is changed only for this pass and restored afterwards.
        /// </summary>
        private void RenderToShadowMapOrig(Direct3DDevice direct3DDevice)
        {
            Device device = direct3DDevice.device;

            RawViewport nextViewPort = device.Viewport;
            RawViewport originalViewport = device.Viewport;

            nextViewPort.X = 0;
            nextViewPort.Y = 0;
            // A square viewport the size of the shadow map; a ShadowMapSize of 2048 gives
            // 0,0,2048,2048 with depth 0 to 1.
            nextViewPort.Width = TextureManager.Instance.ShadowMapSize;
            nextViewPort.Height = TextureManager.Instance.ShadowMapSize;
            nextViewPort.MinDepth = 0.0f;
            nextViewPort.MaxDepth = 1.0f;

            // create the shadow map, first render a depth map of the scene from the light's perspective
            ShaderManager.Instance.EffectShadow.SetValue("g_mProj", Lights.Instance.Projection);
            // Only shadow-casting objects are drawn, and the depth-pass flag keeps sky and ground
            // out of the map.
            ShaderManager.Instance.EffectShadow.Technique = "RenderShadow";
            device.SetRenderTarget(0, TextureManager.Instance.ShadowMapTextureSurfaceOld);
            device.DepthStencilSurface = TextureManager.Instance.ShadowMapDepthStencilSurfaceOld;
            device.Viewport = nextViewPort;
            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.White, 1.0f, 0);
            Render(direct3DDevice, ShaderManager.Instance.EffectShadow, Lights.Instance.View, renderShadowObjects: true, renderNonShadowObjects: false, isRenderingToShadowMap: true);
            device.SetRenderState(RenderState.AlphaBlendEnable, true);

            // restore original viewport
            device.Viewport = originalViewport;
        }

        /// <summary>
        /// Pushes the current selection from mainData into each collection, so the next frame shows
        /// highlights. Each collection is null-checked, so calling this before CreateObjects skips
        /// the collections that are not built yet.
        /// </summary>
        public void HighlightSelected(Device device, MainDataStructure mainData)
        {
            if(routeCollection != null)
            {
                routeCollection.HighlightRouteNode(device, mainData.Nodes, mainData.Routes, mainData.Selection, mainData);
            }

            if(routeCollection != null)
            {
                routeDrawingHelperGraphics.UpdateSelected(device, mainData);
            }

            if(nodeCollection != null)
            {
                nodeCollection.Update(mainData.Selection, mainData.Nodes, mainData);
            }

            if(blockCollection != null)
            {
                blockCollection.HighlightSelected(device, mainData);
            }
            
            if(blockSubdivisionMarkerCollection != null)
            {
                // Subdivision markers are rebuilt from the block data and the selection, not just
                // recoloured.
                blockSubdivisionMarkerCollection.Update(device, mainData.Blocks, mainData.Selection);
            }

            if(treeCollection != null)
            {
                treeCollection.HighlightTrees(device, mainData);
            }

            if(cityItemCollection != null)
            {
                cityItemCollection.HighlightSelected(device, mainData);
            }

            if(cityMeshCollection != null)
            {
                cityMeshCollection.HighlightSelected(mainData, mainData.Selection);
            }

            if(graphicsCollection != null)
            {
                graphicsCollection.HighlightSelected(mainData, mainData.Selection);
            }
        }

        /// <summary>
        /// Advances the block explode animation. t = elapsed ms / 300, so 150 ms gives 0.5. Block
        /// meshes are rebuilt at that fraction and then highlighted again.
        /// </summary>
        public void UpdateAnimation(Device device, MainDataStructure mainData)
        {
            BlockCollectionData blockCollectionData = mainData.Blocks;

            double milliseconds = 300.0;

            double t = (DateTime.Now.Subtract(AnimationStart)).TotalMilliseconds / milliseconds;

            // Past 0.998, t snaps to 1 and the animation stops. Copying ExplodedFloorIndex into
            // ExplodedFloorIndexPrevious makes the next animation start from the current floor.
            if (t > 0.998)
            {
                t = 1.0;
                isAnimating = false;

                for (int i = 0; i < blockCollectionData.Count; i++)
                {
                    blockCollectionData[i].ExplodedFloorIndexPrevious = blockCollectionData[i].ExplodedFloorIndex;
                }
            }

            // Only block meshes are cleared and rebuilt; highlighting is applied again because the
            // rebuilt meshes are new.
            blockCollection.ClearBlocksOnly();
            blockCollection.UpdateBuildingBlocksMesh(device, blockCollectionData, t);
            blockCollection.HighlightSelected(device, mainData);
        }

        /// <summary>
        /// Returns the shadow depth bias: 0.004 by default, 0.002 at quality 2 and 0.001 at quality
        /// 3. It is raised for a low light: ×2 when the light's height is below 24% of its distance
        /// to the look-at point, and a further ×3 below 12.18%.
        /// </summary>
        private float GetShaderEpsilonFromLight()
        {
            float epsilon = 0.004f;

            if (TextureManager.Instance.ShadowQuality == 2)
            {
                epsilon = 0.002f;
            }

            if (TextureManager.Instance.ShadowQuality == 3)
            {
                epsilon = 0.001f;
            }

            double distance = Vector3.Subtract(Lights.Instance.Position, Lights.Instance.LookAt).Length();

            if (Lights.Instance.Position.Z < distance * 0.24)
            {
                epsilon *= 2;
            }

            // Both tests pass for a very low light, so the factor becomes 6. Quality 2, distance
            // 100 and height 10 give 0.002 × 2 × 3 = 0.012.
            if (Lights.Instance.Position.Z < distance * 0.1218)
            {
                epsilon *= 3;
            }

            return epsilon;
        }

        /// <summary>
        /// Fits a light view and orthographic projection around one depth slice of the camera
        /// frustum. The slice corners go to world space, the light looks at their centre from along
        /// −lightDir, and the projection bounds are the light-space extents of the corners.
        /// </summary>
        private void CalculateFrustum(Vector3 lightDir, out Matrix view, out Matrix proj, float minZ, float maxZ)
        {
            Matrix invCam = ViewPoint.Instance.Orientation;
            invCam.Invert();

            for (int i = 0; i < 4; i++)
            {
                // Near-slice corners are the far-plane corners scaled by minZ / MAX_Z; with MAX_Z
                // 1000 and minZ 100 they sit at 10% of the way out.
                splitFrustumCornersVS[i] = frustumCornersVS[i + 4] * (minZ / ViewPoint.Instance.MAX_Z);
            }
            for (int i = 4; i < 8; i++)
            {
                // Far-slice corners are scaled by maxZ / MAX_Z in the same way.
                splitFrustumCornersVS[i] = frustumCornersVS[i] * (maxZ / ViewPoint.Instance.MAX_Z);
            }

            Vector3.TransformCoordinate(splitFrustumCornersVS, ref invCam, frustumCornersWS);

            Vector3 frustumCenter = new Vector3(0, 0, 0);
            for (int i = 0; i < 8; i++)
            {
                frustumCenter += frustumCornersWS[i];
            }
            // The slice centre is the plain average of its eight world-space corners.
            frustumCenter.X /= 8;
            frustumCenter.Y /= 8;
            frustumCenter.Z /= 8;

            // The light sits back from the centre by the larger of the slice depth and the width
            // between far corners 4 and 5, plus 50. For a depth of 200 and a width of 300, that is
            // 350.
            float length = Math.Max(maxZ - minZ, Vector3.Distance(splitFrustumCornersVS[4], splitFrustumCornersVS[5])) + 50;

            Matrix lightView = Matrix.LookAtLH(frustumCenter - lightDir * (length), frustumCenter, new Vector3(0.0f, 1.0f, 0.0f));

            Vector3.TransformCoordinate(frustumCornersWS, ref lightView, frustumCornersLS);

            Vector3 mins = frustumCornersLS[0];
            Vector3 maxes = frustumCornersLS[0];
            // Starts from corner 0 and widens the bounds per axis; the else-if is enough because a
            // value cannot be both above the max and below the min.
            for (int i = 0; i < 8; i++)
            {
                if (frustumCornersLS[i].X > maxes.X)
                {
                    maxes.X = frustumCornersLS[i].X;
                }
                else if (frustumCornersLS[i].X < mins.X)
                {
                    mins.X = frustumCornersLS[i].X;
                }

                if (frustumCornersLS[i].Y > maxes.Y)
                {
                    maxes.Y = frustumCornersLS[i].Y;
                }
                else if (frustumCornersLS[i].Y < mins.Y)
                {
                    mins.Y = frustumCornersLS[i].Y;
                }

                if (frustumCornersLS[i].Z > maxes.Z)
                {
                    maxes.Z = frustumCornersLS[i].Z;
                }
                else if (frustumCornersLS[i].Z < mins.Z)
                {
                    mins.Z = frustumCornersLS[i].Z;
                }
            }

            view = lightView;
            // Left-handed light space looks along +Z, so the negated Z extents give the depth
            // range; the near bound is extended by a further 100 units.
            proj = ViewPoint.CreateOrthographicProjection(mins.X, maxes.X, mins.Y, maxes.Y, -maxes.Z - 100, -mins.Z);
        }

        /// <summary>
        /// Copies a texture onto a surface by drawing the fullscreen quad with the FullScreenQuad
        /// technique, inside its own scene bracket.
        /// </summary>
        private void RenderFullScreenQuad(Device device, Surface surface, Texture texture)
        {
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.White, 1.0f, 0);

            if (!isBeginSceneCalled)
            {
                device.BeginScene();
            }
            isBeginSceneCalled = true;

            // Draw Full Screen Quad
            ShaderManager.Instance.EffectFullscreenQuad.SetTexture("g_txTexture", texture);
            // The texture is bound before the target surface is set, and both before Begin, so
            // every pass samples the same input.
            device.SetRenderTarget(0, surface);
            ShaderManager.Instance.EffectFullscreenQuad.Technique = "FullScreenQuad";
            int numPasses = ShaderManager.Instance.EffectFullscreenQuad.Begin(0);
            for (int i = 0; i < numPasses; ++i)
            {
                ShaderManager.Instance.EffectFullscreenQuad.BeginPass(i);

                fullscreenQuad.DrawSubset(0, device);

                ShaderManager.Instance.EffectFullscreenQuad.EndPass();
            }
            ShaderManager.Instance.EffectFullscreenQuad.End();

            device.EndScene();
            isBeginSceneCalled = false;
        }
    }
}
