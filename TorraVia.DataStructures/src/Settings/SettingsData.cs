/*
 * Holds the option sets for 2D plan drawings, 2D section drawings and appraisal targets as public
 * fields with defaults. Each class has a static Copy that moves field values from one instance
 * into another, and a Save/Load pair that maps the fields onto attributes of one XML element per
 * class. Save writes colours as ARGB integers and flags and numbers as text. Load parses them back
 * from a reader positioned on that element, inside a try that swallows failures, so a partial or
 * older file leaves the later fields at their current values. The plan settings also own three
 * nested shading objects: the constructor creates them, Copy fills them in place, and Load finds
 * them by name among the child elements of its own element.
 */
using System;
using TorraVia.Utils;
using System.Windows.Forms;
using System.Drawing;
using SharpDX;
using Color = System.Drawing.Color;
using System.Xml;

namespace TorraVia.DataStructures.Settings
{
    /// <summary>
    /// Plan-drawing options. The constructor assigns the route colours, the visible area and the
    /// three nested shading objects. Copy, Save and Load all dereference those nested objects, so
    /// an instance whose fields are later set to null will throw from them.
    /// </summary>
    public class Settings2DPlanData
    {
        public Color DrawingBlockLineColor = Color.Black;
        public int DrawingBlockFloorIndex = 0;
        public Color DrawingBlockShadingColor = Color.White;
        public String DrawingBlockHatchStyle = "Solid";
        public bool DrawingBlockShowDottedOutlinesOfHiddenBlocks = true;
        public bool DrawingBlockShadingUseTopFloor = true;
        public bool isBlockShowPerimeterObjects = true;
        public bool isBlockPerimeterObjectColorDefault = true;
        /// <summary>
        /// Starts as false on a new instance. Load sets it to true when the attribute is missing or
        /// unreadable, so a fresh object and one loaded from a file without this attribute differ.
        /// </summary>
        public bool isBlockPerimeterHideParent;
        public Color BlockPerimeterObjectColor = Color.Black;

        /// <summary>
        /// Created by the constructor and filled in place by Copy and Load, which pass this
        /// instance on rather than replacing it.
        /// </summary>
        public BlockShadingSettingsData BlockShadingSettings;

        public Color CityItemLineColor = Color.Black;
        public Color CityItemShadingColor = Color.White;
        public string CityItemHatchStyle = "Solid";

        /// <summary>
        /// Same type as the block shading settings but a separate instance, saved and found on load
        /// under the element name "CityItemShadingSettings".
        /// </summary>
        public BlockShadingSettingsData CityItemShadingSettings;


        public Color DrawingRouteLineColor = Color.Black;
        /// <summary>
        /// The route colours have no initializers; the constructor assigns all seven.
        /// </summary>
        public Color DrawingRouteColorPavement;
        public Color DrawingRouteColorVehicleLane;
        public Color DrawingRouteColorReservation;
        public Color DrawingRouteColorSharedSurface;
        public Color DrawingRouteColorBusLane;
        public Color DrawingRouteColorCycleLane;
        public Color DrawingRouteColorParking;

        public bool DrawingRouteShowKerbDetail = true;
        public bool DrawingRouteShowHighwayBoundary = true;

        public RouteShadingSettingsData RouteShadingSettings;
        public bool DrawingUseModelTextures = false;

        public bool DrawingShowKey = true;
        public bool DrawingShowGrid = true;
        public bool DrawingShowRoutes= true;
        public bool DrawingBlockShowBlocks = true;
        public bool DrawingShowOpenSpaces = true;
        public bool DrawingUseSmoothing = true;
        public bool DrawingShowTrees = true;
        public bool DrawingTreeShading = true;
        public bool DrawingShowCityItems = true;
        public bool DrawingShowGraphics = true;
        public bool DrawingShowGroundPlaneImages = true;
        /// <summary>
        /// Stored as a whole number and round-tripped as decimal text through int.Parse.
        /// </summary>
        public int DrawingLineweight = 1;
        public bool DrawingShowDXFBaseMap = true;
        public bool DrawingShowScale = true;
        public bool DrawingShowNorth = true;

        /// <summary>
        /// Corners of the visible drawing area. The constructor uses (1000, 1000, 0) and (-1000,
        /// -1000, 0), and Load repeats the same values as fallbacks, so a change to one default
        /// must be made in both places.
        /// </summary>
        public Vector3 DrawingVisibleTopLeftPosition; 
        public Vector3 DrawingVisibleBottomRightPosition;
        
        /// <summary>
        /// Copied by Copy but neither saved nor loaded, so after a reload it keeps its current
        /// value, which is 128 on a new instance.
        /// </summary>
        public float DrawingVisibleKeyWidth = 128f;        

        /// <summary>
        /// Sets the defaults that lack field initializers and creates the nested shading objects,
        /// which every later Copy, Save and Load call relies on.
        /// </summary>
        public Settings2DPlanData()
        {

            DrawingRouteColorPavement = Color.FromArgb(210, 210, 210);
            DrawingRouteColorVehicleLane = Color.FromArgb(154, 154, 154);
            DrawingRouteColorReservation = Color.FromArgb(112, 232, 77);
            DrawingRouteColorSharedSurface = Color.FromArgb(224, 192, 84);
            DrawingRouteColorBusLane = Color.FromArgb(240, 100, 75);
            DrawingRouteColorCycleLane = Color.FromArgb(90, 234, 83);
            DrawingRouteColorParking = Color.FromArgb(224, 192, 84);

            DrawingVisibleTopLeftPosition = new Vector3(1000f, 1000f, 0f); 
            DrawingVisibleBottomRightPosition = new Vector3(-1000f, -1000f, 0f); 
               
            // The block and city-item settings get two separate instances of the same type, so
            // editing one never changes the other.
            BlockShadingSettings = new BlockShadingSettingsData();
            RouteShadingSettings = new RouteShadingSettingsData();
            CityItemShadingSettings = new BlockShadingSettingsData();

            // A new plan settings object starts with Fixed route shading. This line must stay
            // after the object is created on the line above.
            RouteShadingSettings.RouteShadingType =  RouteShadingSettingsData.RouteShadingTypes.Fixed;
        }

        /// <summary>
        /// Assigns each listed field from source to target. Colours and vectors are structs and
        /// strings are immutable, so these assignments leave the two objects sharing nothing
        /// changeable. A null argument throws on the first line.
        /// </summary>
        public static void Copy(Settings2DPlanData fromSettings2DPlanData, Settings2DPlanData toSettings2DPlanData)
        {
            toSettings2DPlanData.DrawingBlockLineColor = fromSettings2DPlanData.DrawingBlockLineColor;
            toSettings2DPlanData.DrawingBlockFloorIndex = fromSettings2DPlanData.DrawingBlockFloorIndex;
            toSettings2DPlanData.DrawingBlockShadingColor = fromSettings2DPlanData.DrawingBlockShadingColor;
            toSettings2DPlanData.DrawingBlockHatchStyle = fromSettings2DPlanData.DrawingBlockHatchStyle;
            toSettings2DPlanData.DrawingBlockShowDottedOutlinesOfHiddenBlocks = fromSettings2DPlanData.DrawingBlockShowDottedOutlinesOfHiddenBlocks;
            toSettings2DPlanData.DrawingBlockShadingUseTopFloor = fromSettings2DPlanData.DrawingBlockShadingUseTopFloor;

            toSettings2DPlanData.isBlockShowPerimeterObjects = fromSettings2DPlanData.isBlockShowPerimeterObjects;
            toSettings2DPlanData.isBlockPerimeterObjectColorDefault = fromSettings2DPlanData.isBlockPerimeterObjectColorDefault;
            toSettings2DPlanData.isBlockPerimeterHideParent = fromSettings2DPlanData.isBlockPerimeterHideParent;
            toSettings2DPlanData.BlockPerimeterObjectColor = fromSettings2DPlanData.BlockPerimeterObjectColor;
  
            toSettings2DPlanData.CityItemLineColor = fromSettings2DPlanData.CityItemLineColor;
            toSettings2DPlanData.CityItemShadingColor = fromSettings2DPlanData.CityItemShadingColor;
            toSettings2DPlanData.CityItemHatchStyle = fromSettings2DPlanData.CityItemHatchStyle;

            toSettings2DPlanData.DrawingRouteLineColor = fromSettings2DPlanData.DrawingRouteLineColor;
            toSettings2DPlanData.DrawingRouteColorPavement = fromSettings2DPlanData.DrawingRouteColorPavement;
            toSettings2DPlanData.DrawingRouteColorVehicleLane = fromSettings2DPlanData.DrawingRouteColorVehicleLane;
            toSettings2DPlanData.DrawingRouteColorReservation = fromSettings2DPlanData.DrawingRouteColorReservation;
            toSettings2DPlanData.DrawingRouteColorSharedSurface = fromSettings2DPlanData.DrawingRouteColorSharedSurface;
            toSettings2DPlanData.DrawingRouteColorBusLane = fromSettings2DPlanData.DrawingRouteColorBusLane;
            toSettings2DPlanData.DrawingRouteColorCycleLane = fromSettings2DPlanData.DrawingRouteColorCycleLane;
            toSettings2DPlanData.DrawingRouteColorParking = fromSettings2DPlanData.DrawingRouteColorParking;
            toSettings2DPlanData.DrawingRouteShowKerbDetail = fromSettings2DPlanData.DrawingRouteShowKerbDetail;
            toSettings2DPlanData.DrawingRouteShowHighwayBoundary = fromSettings2DPlanData.DrawingRouteShowHighwayBoundary;

            toSettings2DPlanData.DrawingUseModelTextures = fromSettings2DPlanData.DrawingUseModelTextures;

            toSettings2DPlanData.DrawingShowKey = fromSettings2DPlanData.DrawingShowKey;
            toSettings2DPlanData.DrawingShowGrid = fromSettings2DPlanData.DrawingShowGrid;
            toSettings2DPlanData.DrawingShowRoutes = fromSettings2DPlanData.DrawingShowRoutes;
            toSettings2DPlanData.DrawingBlockShowBlocks = fromSettings2DPlanData.DrawingBlockShowBlocks;
            toSettings2DPlanData.DrawingShowOpenSpaces = fromSettings2DPlanData.DrawingShowOpenSpaces;
            toSettings2DPlanData.DrawingUseSmoothing = fromSettings2DPlanData.DrawingUseSmoothing;
            toSettings2DPlanData.DrawingShowTrees = fromSettings2DPlanData.DrawingShowTrees;
            toSettings2DPlanData.DrawingTreeShading = fromSettings2DPlanData.DrawingTreeShading;
            toSettings2DPlanData.DrawingShowCityItems = fromSettings2DPlanData.DrawingShowCityItems;
            toSettings2DPlanData.DrawingShowGraphics = fromSettings2DPlanData.DrawingShowGraphics;
            toSettings2DPlanData.DrawingShowDXFBaseMap = fromSettings2DPlanData.DrawingShowDXFBaseMap;
            toSettings2DPlanData.DrawingShowGroundPlaneImages = fromSettings2DPlanData.DrawingShowGroundPlaneImages;
            toSettings2DPlanData.DrawingLineweight = fromSettings2DPlanData.DrawingLineweight;
            toSettings2DPlanData.DrawingShowScale = fromSettings2DPlanData.DrawingShowScale;
            toSettings2DPlanData.DrawingShowNorth = fromSettings2DPlanData.DrawingShowNorth;

            toSettings2DPlanData.DrawingVisibleTopLeftPosition = fromSettings2DPlanData.DrawingVisibleTopLeftPosition;
            toSettings2DPlanData.DrawingVisibleBottomRightPosition = fromSettings2DPlanData.DrawingVisibleBottomRightPosition;
            toSettings2DPlanData.DrawingVisibleKeyWidth = fromSettings2DPlanData.DrawingVisibleKeyWidth;
            
            // The target's own nested objects are passed as destinations rather than being
            // replaced, so both instances keep separate nested settings. Both must be non-null.
            BlockShadingSettingsData.Copy(fromSettings2DPlanData.BlockShadingSettings, toSettings2DPlanData.BlockShadingSettings);
            BlockShadingSettingsData.Copy(fromSettings2DPlanData.CityItemShadingSettings, toSettings2DPlanData.CityItemShadingSettings);            
            RouteShadingSettingsData.Copy(fromSettings2DPlanData.RouteShadingSettings, toSettings2DPlanData.RouteShadingSettings);            
        }

        /// <summary>
        /// Writes one Settings2DPlanData element. All attributes come first, because an XmlWriter
        /// cannot add attributes to an element once child content has been started. The nested Save
        /// calls must therefore stay last, just before WriteEndElement.
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("Settings2DPlanData");

            // Colours are stored as their signed ARGB integer. For example, Color.Black becomes
            // "-16777216" and Color.White becomes "-1"; Load turns these back with Color.FromArgb.
            writer.WriteAttributeString("DrawingBlockLineColor", DrawingBlockLineColor.ToArgb().ToString());
            writer.WriteAttributeString("DrawingBlockFloorIndex", DrawingBlockFloorIndex.ToString());
            writer.WriteAttributeString("DrawingBlockShadingColor", DrawingBlockShadingColor.ToArgb().ToString());
            writer.WriteAttributeString("DrawingBlockHatchStyle", DrawingBlockHatchStyle.ToString());
            // Booleans are written as "True" or "False", which bool.Parse reads back.
            writer.WriteAttributeString("DrawingBlockShowDottedOutlinesOfHiddenBlocks", DrawingBlockShowDottedOutlinesOfHiddenBlocks.ToString());
            writer.WriteAttributeString("DrawingBlockShadingUseTopFloor", DrawingBlockShadingUseTopFloor.ToString());

            writer.WriteAttributeString("isBlockShowPerimeterObjects", isBlockShowPerimeterObjects.ToString());
            writer.WriteAttributeString("isBlockPerimeterObjectColorDefault", isBlockPerimeterObjectColorDefault.ToString());
            writer.WriteAttributeString("isBlockPerimeterHideParent", isBlockPerimeterHideParent.ToString());
            writer.WriteAttributeString("BlockPerimeterObjectColor", BlockPerimeterObjectColor.ToArgb().ToString());

            writer.WriteAttributeString("CityItemLineColor", CityItemLineColor.ToArgb().ToString());
            writer.WriteAttributeString("CityItemShadingColor", CityItemShadingColor.ToArgb().ToString());
            writer.WriteAttributeString("CityItemHatchStyle", CityItemHatchStyle);

            writer.WriteAttributeString("DrawingRouteLineColor", DrawingRouteLineColor.ToArgb().ToString());
            writer.WriteAttributeString("DrawingRouteColorPavement", DrawingRouteColorPavement.ToArgb().ToString());
            writer.WriteAttributeString("DrawingRouteColorVehicleLane", DrawingRouteColorVehicleLane.ToArgb().ToString());
            writer.WriteAttributeString("DrawingRouteColorReservation", DrawingRouteColorReservation.ToArgb().ToString());
            writer.WriteAttributeString("DrawingRouteColorSharedSurface", DrawingRouteColorSharedSurface.ToArgb().ToString());
            writer.WriteAttributeString("DrawingRouteColorBusLane", DrawingRouteColorBusLane.ToArgb().ToString());
            writer.WriteAttributeString("DrawingRouteColorCycleLane", DrawingRouteColorCycleLane.ToArgb().ToString());
            writer.WriteAttributeString("DrawingRouteColorParking", DrawingRouteColorParking.ToArgb().ToString());
            writer.WriteAttributeString("DrawingRouteShowKerbDetail", DrawingRouteShowKerbDetail.ToString());
            writer.WriteAttributeString("DrawingRouteShowHighwayBoundary", DrawingRouteShowHighwayBoundary.ToString());

            writer.WriteAttributeString("DrawingUseModelTextures", DrawingUseModelTextures.ToString());

            writer.WriteAttributeString("DrawingShowKey", DrawingShowKey.ToString());
            writer.WriteAttributeString("DrawingShowGrid", DrawingShowGrid.ToString());
            writer.WriteAttributeString("DrawingShowRoutes", DrawingShowRoutes.ToString());
            writer.WriteAttributeString("DrawingBlockShowBlocks", DrawingBlockShowBlocks.ToString());
            writer.WriteAttributeString("DrawingShowOpenSpaces", DrawingShowOpenSpaces.ToString());
            writer.WriteAttributeString("DrawingUseSmoothing", DrawingUseSmoothing.ToString());
            writer.WriteAttributeString("DrawingShowTrees", DrawingShowTrees.ToString());
            writer.WriteAttributeString("DrawingTreeShading", DrawingTreeShading.ToString());
            writer.WriteAttributeString("DrawingShowCityItems", DrawingShowCityItems.ToString());
            writer.WriteAttributeString("DrawingShowDXFBaseMap", DrawingShowDXFBaseMap.ToString());
            writer.WriteAttributeString("DrawingShowGraphics", DrawingShowGraphics.ToString());
            writer.WriteAttributeString("DrawingShowGroundPlaneImages", DrawingShowGroundPlaneImages.ToString());
            writer.WriteAttributeString("DrawingLineweight", DrawingLineweight.ToString());
            writer.WriteAttributeString("DrawingShowScale",DrawingShowScale.ToString());
            writer.WriteAttributeString("DrawingShowNorth",DrawingShowNorth.ToString());

            // The name given here must match the one Load passes to XML.LoadXMLVector, or the
            // position falls back to its default on load.
            XML.SaveXML("DrawingVisibleTopLeftPosition", DrawingVisibleTopLeftPosition, writer);
            XML.SaveXML("DrawingVisibleBottomRightPosition", DrawingVisibleBottomRightPosition, writer);
         

            // Each name passed here must equal a case label in Load's element switch. A mismatch
            // means the nested settings are silently skipped on reload.
            BlockShadingSettings.Save(writer,"BlockShadingSettings");
            CityItemShadingSettings.Save(writer, "CityItemShadingSettings");
            RouteShadingSettings.Save(writer, "RouteShadingSettings");
            
            writer.WriteEndElement();
        }

        /// <summary>
        /// The reader must sit on the Settings2DPlanData element so that its indexer returns that
        /// element's attributes. A missing attribute gives null, int.Parse and bool.Parse throw on
        /// it, and the outer catch ends the load. Fields already read keep their new values, while
        /// later fields and all three nested objects keep their old ones. Only the three flags in
        /// inner tries and the two hatch styles have fallbacks of their own.
        /// </summary>
        public void Load(XmlReader reader)
        {
            try
            {
                // The rebuilt colour has the same ARGB value but is not a named colour, so
                // comparing it to Color.Black with == gives false. Compare with ToArgb instead.
                DrawingBlockLineColor = Color.FromArgb(int.Parse(reader["DrawingBlockLineColor"]));
                DrawingBlockFloorIndex = int.Parse(reader["DrawingBlockFloorIndex"]);
                DrawingBlockShadingColor = Color.FromArgb(int.Parse(reader["DrawingBlockShadingColor"]));
                // A missing attribute gives null here, which becomes "Solid" without throwing, and
                // the load continues.
                DrawingBlockHatchStyle = reader["DrawingBlockHatchStyle"] ?? "Solid";
                DrawingBlockShowDottedOutlinesOfHiddenBlocks = bool.Parse(reader["DrawingBlockShowDottedOutlinesOfHiddenBlocks"]);
                DrawingBlockShadingUseTopFloor = bool.Parse(reader["DrawingBlockShadingUseTopFloor"]);

                isBlockShowPerimeterObjects = bool.Parse(reader["isBlockShowPerimeterObjects"]);
                isBlockPerimeterObjectColorDefault = bool.Parse(reader["isBlockPerimeterObjectColorDefault"]);

                // This attribute gets its own try, so a file without it falls back to true and
                // still loads the fields after it.
                try
                {
                    isBlockPerimeterHideParent = bool.Parse(reader["isBlockPerimeterHideParent"]);
                }
                catch
                {
                    isBlockPerimeterHideParent = true;
                }

                BlockPerimeterObjectColor = Color.FromArgb(int.Parse(reader["BlockPerimeterObjectColor"]));

                CityItemLineColor = Color.FromArgb(int.Parse(reader["CityItemLineColor"]));
                CityItemShadingColor = Color.FromArgb(int.Parse(reader["CityItemShadingColor"]));
                // This line and the null check below have the same effect as the ?? fallback used
                // for the block hatch style.
                CityItemHatchStyle = reader["CityItemHatchStyle"];

                if (CityItemHatchStyle == null)
                {
                    CityItemHatchStyle = "Solid";
                }                

                DrawingRouteLineColor = Color.FromArgb(int.Parse(reader["DrawingRouteLineColor"]));

                DrawingRouteColorPavement = Color.FromArgb(int.Parse(reader["DrawingRouteColorPavement"]));
                DrawingRouteColorVehicleLane = Color.FromArgb(int.Parse(reader["DrawingRouteColorVehicleLane"]));
                DrawingRouteColorReservation = Color.FromArgb(int.Parse(reader["DrawingRouteColorReservation"]));
                DrawingRouteColorSharedSurface = Color.FromArgb(int.Parse(reader["DrawingRouteColorSharedSurface"]));
                DrawingRouteColorBusLane = Color.FromArgb(int.Parse(reader["DrawingRouteColorBusLane"]));
                DrawingRouteColorCycleLane = Color.FromArgb(int.Parse(reader["DrawingRouteColorCycleLane"]));
                DrawingRouteColorParking = Color.FromArgb(int.Parse(reader["DrawingRouteColorParking"]));
                DrawingRouteShowKerbDetail = bool.Parse(reader["DrawingRouteShowKerbDetail"]);
                DrawingRouteShowHighwayBoundary = bool.Parse(reader["DrawingRouteShowHighwayBoundary"]);

                DrawingUseModelTextures = bool.Parse(reader["DrawingUseModelTextures"]);

                DrawingShowKey = bool.Parse(reader["DrawingShowKey"]);
                DrawingShowGrid = bool.Parse(reader["DrawingShowGrid"]);
                DrawingShowRoutes = bool.Parse(reader["DrawingShowRoutes"]);
                DrawingBlockShowBlocks = bool.Parse(reader["DrawingBlockShowBlocks"]);
                DrawingShowOpenSpaces = bool.Parse(reader["DrawingShowOpenSpaces"]);
                DrawingUseSmoothing = bool.Parse(reader["DrawingUseSmoothing"]);
                DrawingShowTrees = bool.Parse(reader["DrawingShowTrees"]);
                DrawingTreeShading = bool.Parse(reader["DrawingTreeShading"]);
                DrawingShowCityItems = bool.Parse(reader["DrawingShowCityItems"]);
                
                // Like the perimeter flag, a missing or unreadable DrawingShowGraphics falls back
                // to true instead of ending the load.
                try
                {
                    DrawingShowGraphics = bool.Parse(reader["DrawingShowGraphics"]);
                }
                catch
                {
                    DrawingShowGraphics = true;
                }

                // Falls back to true in the same way. These attributes are looked up by name, so
                // their order here and in Save does not need to match.
                try
                {
                    DrawingShowDXFBaseMap = bool.Parse(reader["DrawingShowDXFBaseMap"]);
                }
                catch
                {
                    DrawingShowDXFBaseMap = true;
                }

                // From here on there is no fallback again. A file without this attribute stops
                // before the positions and the nested settings are read.
                DrawingShowGroundPlaneImages = bool.Parse(reader["DrawingShowGroundPlaneImages"]);
                DrawingLineweight = int.Parse(reader["DrawingLineweight"]);
                DrawingShowScale = bool.Parse(reader["DrawingShowScale"]);
                DrawingShowNorth = bool.Parse(reader["DrawingShowNorth"]);

                DrawingVisibleTopLeftPosition = XML.LoadXMLVector("DrawingVisibleTopLeftPosition", reader);
                DrawingVisibleBottomRightPosition = XML.LoadXMLVector("DrawingVisibleBottomRightPosition", reader);

                // Each loaded corner is checked against the constructor's defaults, so an invalid
                // stored vector is replaced by (1000, 1000, 0) or (-1000, -1000, 0).
                DrawingVisibleTopLeftPosition = TorraVia.Utils.Vectors.ValidateAndResetIfInvalid(DrawingVisibleTopLeftPosition, new Vector3(1000f, 1000f, 0f));
                DrawingVisibleBottomRightPosition = TorraVia.Utils.Vectors.ValidateAndResetIfInvalid(DrawingVisibleBottomRightPosition, new Vector3(-1000f, -1000f, 0f));

                // The subtree reader covers this element and its descendants only, so the loop
                // below stops at the element's end. Rebinding the parameter affects only this
                // method, although the caller's reader advances underneath it.
                reader=reader.ReadSubtree();
                
                // The first Read lands on the Settings2DPlanData element itself, which matches no
                // case. Element names are matched at any depth within the subtree, and unknown
                // elements are ignored.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            // For example, a child element named BlockShadingSettings is handed to
                            // BlockShadingSettings.Load with the subtree reader positioned on it.
                            case "BlockShadingSettings":
                                BlockShadingSettings.Load(reader);
                                break;

                            case "CityItemShadingSettings":
                                CityItemShadingSettings.Load(reader);
                                break;

                            case "RouteShadingSettings":

                                RouteShadingSettings.Load(reader);
                                break;
                        }
                    }
                }
             }
            catch { }
        }
    }

    /// <summary>
    /// Section-drawing options. With no constructor, the position vectors start as zero vectors
    /// until Copy or Load sets them.
    /// </summary>
    public class Settings2DSectionData
    {

        public Vector3 SectionFromPosition;
        public Vector3 SectionToPosition;
        public Vector3 SectionMidPosition;

        /// <summary>
        /// Copied by Copy but not written by Save or read by Load, so it keeps its in-memory value
        /// across a save and reload.
        /// </summary>
        public Vector3 SectionFromPositionDrawing;
        public Vector3 SectionFromPosition2DDrawingCreator;
        public Vector3 SectionToPosition2DDrawingCreator;

        public Color SectionLineColor = Color.Black;
        public int SectionLineweight = 1;
        public Color SectionShadingColor = Color.White;
        public string SectionHatchStyle = "Solid";       
        /// <summary>
        /// Saved and loaded as a plain integer; the default is 25.
        /// </summary>
        public int SectionExtendShading = 25;
        
        public bool SectionShowTrees = true;
        public bool SectionTreeShading = true;
        public bool SectionShowVehicles = true;
        public bool SectionShowPedestrians = true;
        public bool SectionFlattenRoutes;
        public bool SectionUseModelTextures;
        public bool SectionUseSmoothing = true;
        public bool SectionShowScale = true;
        public bool SectionShowAzimuth = true;

        /// <summary>
        /// Assigns each field from source to target, including SectionFromPositionDrawing, which
        /// the XML round trip does not carry. Every field is a struct, a value type or an immutable
        /// string, so the two objects share nothing changeable afterwards.
        /// </summary>
        public static void Copy(Settings2DSectionData fromSettings2DSectionData, Settings2DSectionData toSettings2DSectionData)
        {
            toSettings2DSectionData.SectionFromPosition = fromSettings2DSectionData.SectionFromPosition;
            toSettings2DSectionData.SectionToPosition = fromSettings2DSectionData.SectionToPosition;
            toSettings2DSectionData.SectionMidPosition = fromSettings2DSectionData.SectionMidPosition;

            toSettings2DSectionData.SectionFromPositionDrawing = fromSettings2DSectionData.SectionFromPositionDrawing;
            toSettings2DSectionData.SectionFromPosition2DDrawingCreator = fromSettings2DSectionData.SectionFromPosition2DDrawingCreator;
            toSettings2DSectionData.SectionToPosition2DDrawingCreator = fromSettings2DSectionData.SectionToPosition2DDrawingCreator;

            toSettings2DSectionData.SectionLineColor = fromSettings2DSectionData.SectionLineColor;
            toSettings2DSectionData.SectionLineweight = fromSettings2DSectionData.SectionLineweight;
            toSettings2DSectionData.SectionShadingColor = fromSettings2DSectionData.SectionShadingColor;
            toSettings2DSectionData.SectionHatchStyle = fromSettings2DSectionData.SectionHatchStyle;

            toSettings2DSectionData.SectionExtendShading = fromSettings2DSectionData.SectionExtendShading;

            toSettings2DSectionData.SectionShowTrees = fromSettings2DSectionData.SectionShowTrees;
            toSettings2DSectionData.SectionTreeShading = fromSettings2DSectionData.SectionTreeShading;
            toSettings2DSectionData.SectionShowVehicles = fromSettings2DSectionData.SectionShowVehicles;
            toSettings2DSectionData.SectionShowPedestrians = fromSettings2DSectionData.SectionShowPedestrians;
            toSettings2DSectionData.SectionFlattenRoutes = fromSettings2DSectionData.SectionFlattenRoutes;
            toSettings2DSectionData.SectionUseModelTextures = fromSettings2DSectionData.SectionUseModelTextures;
            toSettings2DSectionData.SectionUseSmoothing = fromSettings2DSectionData.SectionUseSmoothing;
            toSettings2DSectionData.SectionShowScale = fromSettings2DSectionData.SectionShowScale;            
            toSettings2DSectionData.SectionShowAzimuth = fromSettings2DSectionData.SectionShowAzimuth;     

        }

        public void Save(XmlTextWriter writer)
        {
            // The five position vectors are written before the colour and flag attributes. Load
            // reads them in the same order, so the names must stay paired with Load's.
            writer.WriteStartElement("Settings2DSectionData");

            XML.SaveXML("SectionFromPosition", SectionFromPosition, writer);
            XML.SaveXML("SectionToPosition", SectionToPosition, writer);
            XML.SaveXML("SectionMidPosition", SectionMidPosition, writer);
            XML.SaveXML("SectionFromPosition2DDrawingCreator", SectionFromPosition2DDrawingCreator, writer);
            XML.SaveXML("SectionToPosition2DDrawingCreator", SectionToPosition2DDrawingCreator, writer);

            // Colours are written as signed ARGB integers, the same encoding the plan settings
            // use.
            writer.WriteAttributeString("SectionLineColor", SectionLineColor.ToArgb().ToString());
            writer.WriteAttributeString("SectionLineweight", SectionLineweight.ToString());
            writer.WriteAttributeString("SectionShadingColor", SectionShadingColor.ToArgb().ToString());
            writer.WriteAttributeString("SectionHatchStyle", SectionHatchStyle.ToString());
            writer.WriteAttributeString("SectionExtendShading", SectionExtendShading.ToString());

            writer.WriteAttributeString("SectionShowTrees", SectionShowTrees.ToString());
            writer.WriteAttributeString("SectionTreeShading", SectionTreeShading.ToString());
            writer.WriteAttributeString("SectionShowVehicles", SectionShowVehicles.ToString());
            writer.WriteAttributeString("SectionShowPedestrians", SectionShowPedestrians.ToString());
            writer.WriteAttributeString("SectionFlattenRoutes", SectionFlattenRoutes.ToString());
            writer.WriteAttributeString("SectionUseModelTextures", SectionUseModelTextures.ToString());
            writer.WriteAttributeString("SectionUseSmoothing", SectionUseSmoothing.ToString());
            writer.WriteAttributeString("SectionShowScale", SectionShowScale.ToString());
            writer.WriteAttributeString("SectionShowAzimuth", SectionShowAzimuth.ToString());            

            writer.WriteEndElement();

        }

        /// <summary>
        /// Reads in the same order as Save, inside one try that swallows all errors. The first
        /// missing or bad attribute stops the load, and the fields after it keep their current
        /// values. Only the hatch style has a fallback, unlike the plan settings.
        /// </summary>
        public void Load(XmlReader reader)
        {
            try
            {
                // Unlike the plan positions, these vectors are not checked against defaults, so
                // whatever LoadXMLVector returns is kept.
                SectionFromPosition = XML.LoadXMLVector("SectionFromPosition", reader);
                SectionToPosition = XML.LoadXMLVector("SectionToPosition", reader);
                SectionMidPosition = XML.LoadXMLVector("SectionMidPosition", reader);
                SectionFromPosition2DDrawingCreator = XML.LoadXMLVector("SectionFromPosition2DDrawingCreator", reader);
                SectionToPosition2DDrawingCreator = XML.LoadXMLVector("SectionToPosition2DDrawingCreator", reader);

                SectionLineColor = Color.FromArgb(int.Parse(reader["SectionLineColor"]));
                SectionLineweight = int.Parse(reader["SectionLineweight"]);
                SectionShadingColor = Color.FromArgb(int.Parse(reader["SectionShadingColor"]));
                // A missing attribute falls back to "Solid" here without throwing, and the load carries on.
                SectionHatchStyle = reader["SectionHatchStyle"] ?? "Solid";
                SectionExtendShading = int.Parse(reader["SectionExtendShading"]);
                
                SectionShowTrees = bool.Parse(reader["SectionShowTrees"]);
                SectionTreeShading = bool.Parse(reader["SectionTreeShading"]);
                SectionShowVehicles = bool.Parse(reader["SectionShowVehicles"]);
                SectionShowPedestrians = bool.Parse(reader["SectionShowPedestrians"]);
                SectionFlattenRoutes = bool.Parse(reader["SectionFlattenRoutes"]);
                SectionUseModelTextures = bool.Parse(reader["SectionUseModelTextures"]);
                SectionUseSmoothing = bool.Parse(reader["SectionUseSmoothing"]);
                SectionShowScale = bool.Parse(reader["SectionShowScale"]);
                SectionShowAzimuth = bool.Parse(reader["SectionShowAzimuth"]);
            }
            catch { }
        }
    }

    /// <summary>
    /// The appraisal target: which measure to aim for and the value to reach.
    /// </summary>
    public class SettingsAppraisalData    
    {
        /// <summary>
        /// Files store members by name, so reordering members is harmless. Renaming one means older
        /// files no longer match it, and their type stays unchanged on load.
        /// </summary>
        public enum AppraisalTargetTypes { NetPresentValue, GrossDevelopmentValue, IRR, ProfitOnCost, ProfitOnSales, };
        public AppraisalTargetTypes AppraisalTargetType = AppraisalTargetTypes.GrossDevelopmentValue;
        /// <summary>
        /// The float literal 0f is widened to the double 0.
        /// </summary>
        public double AppraisalTargetValue = 0f;

        public static void Copy(SettingsAppraisalData fromSettingsAppraisalData, SettingsAppraisalData toSettingsAppraisalData)
        {
            toSettingsAppraisalData.AppraisalTargetType = fromSettingsAppraisalData.AppraisalTargetType;
            toSettingsAppraisalData.AppraisalTargetValue = fromSettingsAppraisalData.AppraisalTargetValue;
        }

        /// <summary>
        /// Returns display labels, which do not always follow the member names.
        /// GrossDevelopmentValue shows "Net Value" and ProfitOnSales shows "Profit on
        /// Value/Income". A value outside the enum gets the Net Present Value label.
        /// </summary>
        public static String AppraisalTargetTypesToString(AppraisalTargetTypes t)
        {
            switch (t)
            {
                case AppraisalTargetTypes.NetPresentValue: return "Net Present Value";
                case AppraisalTargetTypes.GrossDevelopmentValue: return "Net Value";
                case AppraisalTargetTypes.IRR: return "IRR";
                case AppraisalTargetTypes.ProfitOnCost: return "Profit On Cost";
                case AppraisalTargetTypes.ProfitOnSales: return "Profit on Value/Income";
                default: return "Net Present Value";
            }
        }

        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("SettingsAppraisalData");

            // Stores the member name, for example "ProfitOnCost", which Load matches against the
            // enum's names.
            writer.WriteAttributeString("AppraisalTargetType", Enum.GetName(typeof(AppraisalTargetTypes), AppraisalTargetType));
            // double.ToString and double.Parse both use the current culture, so a value reads back
            // correctly only when saved and loaded under matching culture settings.
            writer.WriteAttributeString("AppraisalTargetValue", AppraisalTargetValue.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Compares each member name to the attribute with a case-sensitive ==. For example, "IRR"
        /// selects IRR, while "irr" or a missing attribute matches nothing and leaves the type as
        /// it was. The value is then parsed separately, so a bad or missing value throws into the
        /// catch and keeps its current value, whether or not the type was updated.
        /// </summary>
        public void Load(XmlReader reader)
        {
            try
            {
                foreach (AppraisalTargetTypes t in Enum.GetValues(typeof(AppraisalTargetTypes)))
                {
                    if (Enum.GetName(typeof(AppraisalTargetTypes), t) == reader["AppraisalTargetType"])
                    {
                        AppraisalTargetType = t;
                        break;
                    }
                }

                AppraisalTargetValue = double.Parse(reader["AppraisalTargetValue"]);                
            }
            catch { }
        }
    }

}
