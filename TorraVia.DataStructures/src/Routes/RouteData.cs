/*
 * Models one street segment between two nodes as an ordered list of cross-section pieces
 * (RouteSectionData, held in the CollectionBase list), together with display, print, sun,
 * appraisal and statistics settings. GenerateAttributes does the geometry. It reads the two node
 * positions and resolves which neighbouring routes meet each end. It then sets the trail-off and
 * taper lengths, calls GenerateVectors to turn those lengths into points, builds the corner
 * outlines with the SetCorner* helpers and fills the area statistics last. Width and Height are
 * derived state that Add and GenerateVectors refresh through SetWidthHeight, while Copy,
 * CopyStats, Save and Load move the same state between instances and XML.
 */
using System;

namespace TorraVia.DataStructures.Routes
{
    /// <summary>
    /// Index 0 is the section whose edge meets the left-hand corners (CornerLeftFrom,
    /// CornerLeftTo), and the last index is the one meeting the right-hand corners.
    /// GenerateAttributes, the triangle counters and the area statistics all rely on this ordering.
    /// </summary>
    public class RouteData : System.Collections.CollectionBase
    {
        /// <summary>
        /// Copies of the start and end node positions. GenerateAttributes and
        /// GenerateVectors(Nodes) refresh them from the node collection; between those calls they
        /// can lag behind the nodes. GetLength, GetMidPoint and the Length attribute written by
        /// Save read them as they stand.
        /// </summary>
        public SharpDX.Vector3 fromPosition = new SharpDX.Vector3();
        public SharpDX.Vector3 toPosition = new SharpDX.Vector3();
        /// <summary>
        /// Unit vector perpendicular to the route in the XY plane, built by GenerateVectors as
        /// (dirXY.Y, -dirXY.X, 0). Positive multiples place points on the side of the left corners
        /// and the first section; negative multiples place them on the side of the right corners
        /// and the last section.
        /// </summary>
        public SharpDX.Vector3 TransverseUnitVector = new SharpDX.Vector3();
        public SharpDX.Vector3 DirectionUnitVector = new SharpDX.Vector3();
        /// <summary>
        /// DirectionUnitVector with its Z dropped and renormalised, so projections onto it measure
        /// horizontal distance along the route only. Every trail-off projection in
        /// GenerateAttributes uses this vector rather than the 3D direction.
        /// </summary>
        public SharpDX.Vector3 DirectionXYUnitVector = new SharpDX.Vector3();
        /// <summary>
        /// Both are set by GenerateVectors from the two trail-off points. UpSlopeUnitVector runs
        /// from FromTrailoffPoint to ToTrailoffPoint in 3D, and SlopeNormalVector is the cross
        /// product of the transverse vector with it.
        /// </summary>
        public SharpDX.Vector3 UpSlopeUnitVector = new SharpDX.Vector3();
        public SharpDX.Vector3 SlopeNormalVector = new SharpDX.Vector3();

        /// <summary>
        /// Points on the centre line where the straight part of the route begins and ends, pushed
        /// in from each node by TrailoffLengthFrom and TrailoffLengthTo. Example: nodes at (0,0,0)
        /// and (10,0,0) with trail-offs 2 and 3 give (2,0,0) and (7,0,0). The corner outlines start
        /// beside these points, and SetStatTotalAreas measures the straight length between them.
        /// </summary>
        public SharpDX.Vector3 FromTrailoffPoint = new SharpDX.Vector3();
        public SharpDX.Vector3 ToTrailoffPoint = new SharpDX.Vector3();



        /// <summary>
        /// Same as the trail-off points, but built from the building trail-off lengths, so the
        /// building-line corners can start at a different distance from the node than the road-edge
        /// corners.
        /// </summary>
        public SharpDX.Vector3 FromTrailoffPointBuilding = new SharpDX.Vector3();
        public SharpDX.Vector3 ToTrailoffPointBuilding = new SharpDX.Vector3();

        /// <summary>
        /// Bearing in degrees, recomputed by GenerateAttributes from the direction and the north
        /// azimuth setting. Load falls back to the same 180 when the attribute cannot be parsed.
        /// </summary>
        public float Orientation = 180;
        public bool isHighlighted = false;

        /// <summary>
        /// One corner per side and end. Every constructor replaces these nulls with fresh
        /// CornerData objects, and Load replaces an instance whenever the matching element is read.
        /// Code holding an older reference to a corner therefore no longer sees this route's values
        /// after a load.
        /// </summary>
        public TorraVia.DataStructures.Corners.CornerData CornerLeftFrom = null;
        public TorraVia.DataStructures.Corners.CornerData CornerRightFrom = null;
        public TorraVia.DataStructures.Corners.CornerData CornerLeftTo = null;
        public TorraVia.DataStructures.Corners.CornerData CornerRightTo = null;

        /// <summary>
        /// Width is the sum of the section widths and Height the largest section height. Only
        /// SetWidthHeight rebuilds them, and only Add and GenerateVectors call it. Clearing or
        /// editing sections through other paths leaves both at their previous values until one of
        /// those runs.
        /// </summary>
        public float Width = 0;
        public float Height = 0;
        /// <summary>
        /// SetStatTotalAreas fills AreaTotal at the end of GenerateAttributes, and AreaTotal feeds
        /// the per-area cost items in SetCostsValues. Length is only assigned in Load, from the
        /// saved distance between the two positions.
        /// </summary>
        public float AreaTotal = 0;
        public float Length = 0;

        /// <summary>
        /// Links to the routes meeting this one at each corner. This class only reads them.
        /// GenerateAttributes walks them to find neighbours that have sections, and
        /// SynchronizeCorners checks whether a neighbour links back to this route.
        /// </summary>
        public RouteData fromRouteLeft = null;
        public RouteData fromRouteRight = null;
        public RouteData toRouteLeft = null;
        public RouteData toRouteRight = null;

        /// <summary>
        /// Reading an index outside 0..Count-1 returns a new, unattached RouteSectionData instead
        /// of throwing, so a computed index can fetch default section values without an exception.
        /// Writing goes straight to the underlying list. A bad index throws there, and a written
        /// section skips Add's ID check and the Width/Height refresh.
        /// </summary>
        public TorraVia.DataStructures.Routes.RouteSectionData this[int i]
        {
            get
            {
                if (i >= 0 && i < this.Count)
                {
                    return (TorraVia.DataStructures.Routes.RouteSectionData)this.List[i];
                }
                return new TorraVia.DataStructures.Routes.RouteSectionData();
            }
            set
            {
                this.List[i] = value;
            }
        }
        /// <summary>
        /// ID identifies the route, and ParentRouteID defaults to -1. GenerateAttributes and
        /// GenerateVectors(Nodes) look the node IDs up in the node collection to get the end
        /// positions.
        /// </summary>
        public long ID = 0;
        public long ParentRouteID = -1;
        public long fromNodeID = 0;
        public long toNodeID = 0;

        public bool TrailOff = true;
        /// <summary>
        /// Distances from each node along the route to where its straight part starts, one pair for
        /// the road edge and one for the building line. GenerateAttributes resets all four to 0 and
        /// raises them with Math.Max from the corner geometry, so none ends negative after that
        /// call.
        /// </summary>
        public float TrailoffLengthFrom = 0;
        public float TrailoffLengthTo = 0;
        public float TrailoffLengthFromBuilding = 0;
        public float TrailoffLengthToBuilding = 0;

        /// <summary>
        /// Taper lengths actually applied, chosen by GenerateAttributes from the taper inputs and
        /// the length left between the trail-offs. Each ends as 0, 1 or the input value.
        /// </summary>
        public float TaperLengthFrom = 0;
        public float TaperLengthTo = 0;
        /// <summary>
        /// -1 stands for no group or phase. Load uses the same value when an attribute is missing
        /// or cannot be parsed.
        /// </summary>
        public long GroupID = -1;
        public long PhaseID = -1;

        public bool ShowRuler = false;
        public bool ShowScale = false;
        public bool ShowTreesShaded = false;
        public float UnitsPerEntrance = 0;
        public float SunLatitude = 0;
        public float SunLongitude = 0;
        public float SunGMToffset = 0;
        public System.DateTime SunLocationDateTime = new System.DateTime();
        /// <summary>
        /// Sun position in degrees. Copy and CopyStats carry it over together with the location,
        /// GMT offset and date settings.
        /// </summary>
        public float SunAzimuth = 135; //degrees
        public float SunAltitude = 45; //degrees
        public string SunLocationName = "";
        public System.Drawing.Color ShadowColor = System.Drawing.Color.White;
        public bool isShowShadow = false;
        public double PrintScale = 200;
        public bool PrintFitToPage = true;
        public bool PrintLandscape = false;
        /// <summary>
        /// Three-dimensional table of strings. Copy and CopyStats give the target its own array
        /// through Clone, or null when the source has none.
        /// </summary>
        public string[,,] PrintData;
        public bool PrintStats = true;

        /// <summary>
        /// IsTravelDirectionAway flips its derived direction when this is false, and
        /// IsParkingDirectionBackward returns this value when no traffic section lies on either
        /// side.
        /// </summary>
        public bool isDrivingOnLeft = true;
        public bool isEmbedded = true;
        public bool ShowTitle = true;
        public bool ShowCrossSection = true;
        public bool ShowTopDown = true;
        public bool ShowPedestrians = true;
        public bool ShowVehicles = true;
        public bool ShowTrees = true;

        /// <summary>
        /// Number of arc steps in a Radiused or CutOff corner. Such corners get
        /// NumberOfCornerPolygons + 2 points, which is 6 with the default 4; all other types get 3.
        /// </summary>
        public int NumberOfCornerPolygons = 4;

        public TorraVia.DataStructures.MovementData Movement = new TorraVia.DataStructures.MovementData();

        /// <summary>
        /// Cost and value items; SetCostsValues fills each CostsValues item's statsTotalValue. Save
        /// writes CostsValues under its own element name and the other two as DefaultCostsValues
        /// and StreetscapeCostsValues, which are the names Load matches.
        /// </summary>
        public TorraVia.DataStructures.Appraisal.CostValueItemCollectionData CostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
        public TorraVia.DataStructures.Appraisal.CostValueItemCollectionData DefaultCostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
        public TorraVia.DataStructures.Appraisal.CostValueItemCollectionData StreetscapeCostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
        public double statShadingValue = 0;

        public int statNumberOfTrees = 0;
        /// <summary>
        /// Area statistics per section type, rebuilt from zero by SetStatTotalAreas each time
        /// GenerateAttributes runs. Corner and end-triangle areas are added on top of the straight
        /// strips.
        /// </summary>
        public double statAreaPavement = 0;
        public double statAreaCarriageway = 0;
        public double statAreaReservation = 0;
        public double statAreaShared = 0;
        public double statAreaCycleLane = 0;
        public double statAreaParking = 0;
        public double statAreaBusLane = 0;
        public string statLabelText = "";

        public System.Drawing.Color statShadingColor = System.Drawing.Color.White;
        public System.Drawing.Color statShadingColorFromNode = System.Drawing.Color.White;
        public System.Drawing.Color statShadingColorToNode = System.Drawing.Color.White;

        public	int iColorIndexFromNode = -1;
        public int iColorIndexToNode = -1;

        public StatsData Stats = new StatsData();
        public string fromNodeShading = "";
        public string toNodeShading = "";

        public TorraVia.DataStructures.Custom.CustomVariableDataCollection CustomVariables = new TorraVia.DataStructures.Custom.CustomVariableDataCollection();

        /// <summary>
        /// Per-side settings: building offset from the road edge, block ID, entrances and building
        /// display values. The building offset pushes the building-line corners outward and adds to
        /// the width used by GetHeightToWidthRatio.
        /// </summary>
        public RouteSideData leftSide = new RouteSideData();
        public RouteSideData rightSide = new RouteSideData();

        public string Name = "";
        public string Notes = "";
        public string Type = "";
        /// <summary>
        /// User taper lengths, defaulting to 1. GenerateAttributes uses them clamped to at least 1
        /// as a floor on the trail-off where pavements connect, and unclamped when choosing the
        /// applied tapers.
        /// </summary>
        public double TaperLengthFromInput = 1;
        public double TaperLengthToInput = 1;

        /// <summary>
        /// The field initialisers already create these collections; the only new effect here is
        /// that the four corners become non-null instances.
        /// </summary>
        public RouteData()
        {
            CornerLeftFrom = new TorraVia.DataStructures.Corners.CornerData();
            CornerRightFrom = new TorraVia.DataStructures.Corners.CornerData();
            CornerLeftTo = new TorraVia.DataStructures.Corners.CornerData();
            CornerRightTo = new TorraVia.DataStructures.Corners.CornerData();
            Movement = new TorraVia.DataStructures.MovementData();
            CostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
            DefaultCostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
            StreetscapeCostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
            CustomVariables = new TorraVia.DataStructures.Custom.CustomVariableDataCollection();
            Stats = new StatsData();
        }

        /// <summary>
        /// Partial copy. Only these values come from fromRoute: the node and route IDs, the parent
        /// ID, the trail-off and taper lengths, the TrailOff flag, the corners, the movement and
        /// the custom variables. Sections, sides, names and the other settings stay at their
        /// defaults, and the cost collections start empty. The static Copy transfers the full
        /// state.
        /// </summary>
        public RouteData(RouteData fromRoute)
        {
            fromNodeID = fromRoute.fromNodeID;
            toNodeID = fromRoute.toNodeID;
            ID = fromRoute.ID;
            ParentRouteID = fromRoute.ParentRouteID;
            TrailoffLengthFrom = fromRoute.TrailoffLengthFrom;
            TrailoffLengthTo = fromRoute.TrailoffLengthTo;
            TaperLengthFrom = fromRoute.TaperLengthFrom;
            TaperLengthTo = fromRoute.TaperLengthTo;
            TrailOff = fromRoute.TrailOff;
            CornerLeftFrom = new TorraVia.DataStructures.Corners.CornerData(fromRoute.CornerLeftFrom);
            CornerRightFrom = new TorraVia.DataStructures.Corners.CornerData(fromRoute.CornerRightFrom);
            CornerLeftTo = new TorraVia.DataStructures.Corners.CornerData(fromRoute.CornerLeftTo);
            CornerRightTo = new TorraVia.DataStructures.Corners.CornerData(fromRoute.CornerRightTo);
            Movement = new TorraVia.DataStructures.MovementData();
            TorraVia.DataStructures.MovementData.Copy(fromRoute.Movement, Movement);
            CostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
            DefaultCostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
            StreetscapeCostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
            CustomVariables = new TorraVia.DataStructures.Custom.CustomVariableDataCollection();
            TorraVia.DataStructures.Custom.CustomVariableDataCollection.Copy(fromRoute.CustomVariables, CustomVariables);
            Stats = new StatsData();
        }

        /// <summary>
        /// Sets the connection and length values directly and gives the corners and collections
        /// fresh empty instances. No sections are added and no geometry is computed until
        /// GenerateAttributes runs.
        /// </summary>
        public RouteData(long afromNodeID, long atoNodeID, long aRouteID, float aTrailoffLengthFrom, float aTrailoffLengthTo, float aTaperLengthFrom, float aTaperLengthTo, bool aTrailOff)
        {
            fromNodeID = afromNodeID;
            toNodeID = atoNodeID;
            ID = aRouteID;
            TrailoffLengthFrom = aTrailoffLengthFrom;
            TrailoffLengthTo = aTrailoffLengthTo;
            TaperLengthFrom = aTaperLengthFrom;
            TaperLengthTo = aTaperLengthTo;
            TrailOff = aTrailOff;
            CornerLeftFrom = new TorraVia.DataStructures.Corners.CornerData();
            CornerRightFrom = new TorraVia.DataStructures.Corners.CornerData();
            CornerLeftTo = new TorraVia.DataStructures.Corners.CornerData();
            CornerRightTo = new TorraVia.DataStructures.Corners.CornerData();
            Movement = new TorraVia.DataStructures.MovementData();
            CostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
            DefaultCostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
            StreetscapeCostsValues = new TorraVia.DataStructures.Appraisal.CostValueItemCollectionData();
            CustomVariables = new TorraVia.DataStructures.Custom.CustomVariableDataCollection();
            Stats = new StatsData();
        }


        /// <summary>
        /// Keeps section IDs unique within this route. An unset ID (-1), or one already used by
        /// another section, is replaced by NewRouteSectionID, which changes the caller's object.
        /// After appending, Width and Height are recomputed, so sections of width 2 and 3.5 give
        /// Width 5.5.
        /// </summary>
        public void Add(TorraVia.DataStructures.Routes.RouteSectionData aRouteSectionData)
        {
            if (aRouteSectionData.ID == -1)
            {
                //ID not set
                aRouteSectionData.ID = NewRouteSectionID();
            }
            else
            {
                //ID Set
                if (GetIndexFromID(aRouteSectionData.ID) != -1)
                {
                    //ID conflict!
                    aRouteSectionData.ID = NewRouteSectionID();
                }

            }

            List.Add(aRouteSectionData);
            SetWidthHeight();
        }

        /// <summary>
        /// Builds a new section of the given type and size and passes it to the other overload,
        /// which repeats the ID check against the list before appending it.
        /// </summary>
        public void Add(TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType aType, float aWidth, float aHeight)
        {
            RouteSectionData tmpRouteSectionData;

            tmpRouteSectionData = new RouteSectionData();
            if (tmpRouteSectionData.ID == -1)
            {
                //ID not set
                tmpRouteSectionData.ID = NewRouteSectionID();
            }
            else
            {
                //ID Set
                if (GetIndexFromID(tmpRouteSectionData.ID) != -1)
                {
                    //ID conflict!
                    tmpRouteSectionData.ID = NewRouteSectionID();
                }

            }
            tmpRouteSectionData.Type = aType;
            tmpRouteSectionData.Width = aWidth;
            tmpRouteSectionData.Height = aHeight;

            this.Add(tmpRouteSectionData);
        }

        /// <summary>
        /// Full copy into an existing target. Scalar settings are assigned, the print table is
        /// cloned, and sections are re-added as new copies. Sides, corners, movement, cost and
        /// custom collections go through their own Copy methods into the target's existing objects.
        /// The target keeps its own node IDs, neighbour links, isDrivingOnLeft, Notes and derived
        /// vectors other than the two positions.
        /// </summary>
        public static void Copy(RouteData fromRouteData, RouteData toRouteData)
        {
            RouteSectionData tmpRouteSectionData;

            toRouteData.ID = fromRouteData.ID;
            toRouteData.ParentRouteID = fromRouteData.ParentRouteID;
            toRouteData.Name = fromRouteData.Name;
            toRouteData.Type = fromRouteData.Type;
            toRouteData.GroupID = fromRouteData.GroupID;
            toRouteData.PhaseID = fromRouteData.PhaseID;
            toRouteData.fromPosition = fromRouteData.fromPosition;
            toRouteData.toPosition = fromRouteData.toPosition;
            toRouteData.Orientation = fromRouteData.Orientation;
            toRouteData.TrailoffLengthFrom = fromRouteData.TrailoffLengthFrom;
            toRouteData.TrailoffLengthTo = fromRouteData.TrailoffLengthTo;
            toRouteData.TaperLengthFromInput = fromRouteData.TaperLengthFromInput;
            toRouteData.TaperLengthToInput = fromRouteData.TaperLengthToInput;
            toRouteData.TaperLengthFrom = fromRouteData.TaperLengthFrom;
            toRouteData.TaperLengthTo = fromRouteData.TaperLengthTo;
            toRouteData.TrailOff = fromRouteData.TrailOff;
            toRouteData.Width = fromRouteData.Width;
            toRouteData.isEmbedded = fromRouteData.isEmbedded;
            toRouteData.ShowTitle = fromRouteData.ShowTitle;
            toRouteData.ShowCrossSection = fromRouteData.ShowCrossSection;
            toRouteData.ShowRuler = fromRouteData.ShowRuler;
            toRouteData.ShowTopDown = fromRouteData.ShowTopDown;
            toRouteData.ShowScale = fromRouteData.ShowScale;
            toRouteData.ShowPedestrians = fromRouteData.ShowPedestrians;
            toRouteData.ShowVehicles = fromRouteData.ShowVehicles;
            toRouteData.ShowTrees = fromRouteData.ShowTrees;
            toRouteData.SunAzimuth = fromRouteData.SunAzimuth;
            toRouteData.SunAltitude = fromRouteData.SunAltitude;
            toRouteData.SunLocationName = fromRouteData.SunLocationName;
            toRouteData.SunLatitude = fromRouteData.SunLatitude;
            toRouteData.SunLongitude = fromRouteData.SunLongitude;
            toRouteData.SunGMToffset = fromRouteData.SunGMToffset;
            toRouteData.SunLocationDateTime = fromRouteData.SunLocationDateTime;
            toRouteData.ShadowColor = fromRouteData.ShadowColor;
            toRouteData.isShowShadow = fromRouteData.isShowShadow;
            toRouteData.PrintScale = fromRouteData.PrintScale;
            toRouteData.PrintFitToPage = fromRouteData.PrintFitToPage;
            toRouteData.PrintLandscape = fromRouteData.PrintLandscape;
            toRouteData.PrintStats = fromRouteData.PrintStats;
            if (fromRouteData.PrintData == null)
            {
                toRouteData.PrintData = null;
            }
            else
            {
                toRouteData.PrintData = (string[,,])fromRouteData.PrintData.Clone();
            }

            // Clear empties the target's list, and each source section is copied into a new
            // object, so the two routes share no sections. Add recomputes Width and Height as it
            // goes, replacing the Width assigned above whenever the source has sections.
            toRouteData.Clear();
            for (int i = 0; i <= fromRouteData.Count - 1; i++)
            {
                tmpRouteSectionData = new RouteSectionData();
                RouteSectionData.Copy(fromRouteData[i], tmpRouteSectionData);
                toRouteData.Add(tmpRouteSectionData);
            }

            RouteSideData.Copy(fromRouteData.leftSide, toRouteData.leftSide);
            RouteSideData.Copy(fromRouteData.rightSide, toRouteData.rightSide);

            TorraVia.DataStructures.Corners.CornerData.Copy(fromRouteData.CornerLeftFrom, toRouteData.CornerLeftFrom);
            TorraVia.DataStructures.Corners.CornerData.Copy(fromRouteData.CornerLeftTo, toRouteData.CornerLeftTo);
            TorraVia.DataStructures.Corners.CornerData.Copy(fromRouteData.CornerRightFrom, toRouteData.CornerRightFrom);
            TorraVia.DataStructures.Corners.CornerData.Copy(fromRouteData.CornerRightTo, toRouteData.CornerRightTo);
            TorraVia.DataStructures.MovementData.Copy(fromRouteData.Movement, toRouteData.Movement);
            TorraVia.DataStructures.Appraisal.CostValueItemCollectionData.Copy(fromRouteData.CostsValues, toRouteData.CostsValues);
            TorraVia.DataStructures.Appraisal.CostValueItemCollectionData.Copy(fromRouteData.DefaultCostsValues, toRouteData.DefaultCostsValues);
            TorraVia.DataStructures.Appraisal.CostValueItemCollectionData.Copy(fromRouteData.StreetscapeCostsValues, toRouteData.StreetscapeCostsValues);
            TorraVia.DataStructures.Custom.CustomVariableDataCollection.Copy(fromRouteData.CustomVariables, toRouteData.CustomVariables);
        }

        /// <summary>
        /// Like Copy, but the target keeps its own ID, ParentRouteID, GroupID, PhaseID, isEmbedded
        /// and four corners. It therefore keeps its identity and corner geometry while taking the
        /// source's sections, sides, settings and collections.
        /// </summary>
        public static void CopyStats(RouteData fromRouteData, RouteData toRouteData)
        {
            toRouteData.Name = fromRouteData.Name;
            toRouteData.Type = fromRouteData.Type;
            toRouteData.fromPosition = fromRouteData.fromPosition;
            toRouteData.toPosition = fromRouteData.toPosition;
            toRouteData.Orientation = fromRouteData.Orientation;
            toRouteData.TrailoffLengthFrom = fromRouteData.TrailoffLengthFrom;
            toRouteData.TrailoffLengthTo = fromRouteData.TrailoffLengthTo;
            toRouteData.TaperLengthFromInput = fromRouteData.TaperLengthFromInput;
            toRouteData.TaperLengthToInput = fromRouteData.TaperLengthToInput;
            toRouteData.TaperLengthFrom = fromRouteData.TaperLengthFrom;
            toRouteData.TaperLengthTo = fromRouteData.TaperLengthTo;
            toRouteData.TrailOff = fromRouteData.TrailOff;
            toRouteData.Width = fromRouteData.Width;
            toRouteData.ShowTitle = fromRouteData.ShowTitle;
            toRouteData.ShowCrossSection = fromRouteData.ShowCrossSection;
            toRouteData.ShowRuler = fromRouteData.ShowRuler;
            toRouteData.ShowTopDown = fromRouteData.ShowTopDown;
            toRouteData.ShowScale = fromRouteData.ShowScale;
            toRouteData.ShowPedestrians = fromRouteData.ShowPedestrians;
            toRouteData.ShowVehicles = fromRouteData.ShowVehicles;
            toRouteData.ShowTrees = fromRouteData.ShowTrees;

            RouteSideData.Copy(fromRouteData.leftSide, toRouteData.leftSide);
            RouteSideData.Copy(fromRouteData.rightSide, toRouteData.rightSide);

            toRouteData.SunAzimuth = fromRouteData.SunAzimuth;
            toRouteData.SunAltitude = fromRouteData.SunAltitude;
            toRouteData.SunLocationName = fromRouteData.SunLocationName;
            toRouteData.SunLatitude = fromRouteData.SunLatitude;
            toRouteData.SunLongitude = fromRouteData.SunLongitude;
            toRouteData.SunGMToffset = fromRouteData.SunGMToffset;
            toRouteData.SunLocationDateTime = fromRouteData.SunLocationDateTime;
            toRouteData.ShadowColor = fromRouteData.ShadowColor;
            toRouteData.isShowShadow = fromRouteData.isShowShadow;
            toRouteData.PrintScale = fromRouteData.PrintScale;
            toRouteData.PrintFitToPage = fromRouteData.PrintFitToPage;
            toRouteData.PrintLandscape = fromRouteData.PrintLandscape;
            toRouteData.PrintStats = fromRouteData.PrintStats;
            if (fromRouteData.PrintData == null)
            {
                toRouteData.PrintData = null;
            }
            else
            {
                toRouteData.PrintData = (string[,,])fromRouteData.PrintData.Clone();
            }


            toRouteData.Clear();
            RouteSectionData tmpRouteSectionData;
            for (int i = 0; i <= fromRouteData.Count - 1; i++)
            {
                tmpRouteSectionData = new RouteSectionData();
                RouteSectionData.Copy(fromRouteData[i], tmpRouteSectionData);
                toRouteData.Add(tmpRouteSectionData);
            }

            TorraVia.DataStructures.MovementData.Copy(fromRouteData.Movement, toRouteData.Movement);
            TorraVia.DataStructures.Appraisal.CostValueItemCollectionData.Copy(fromRouteData.CostsValues, toRouteData.CostsValues);
            TorraVia.DataStructures.Appraisal.CostValueItemCollectionData.Copy(fromRouteData.DefaultCostsValues, toRouteData.DefaultCostsValues);
            TorraVia.DataStructures.Appraisal.CostValueItemCollectionData.Copy(fromRouteData.StreetscapeCostsValues, toRouteData.StreetscapeCostsValues);
            TorraVia.DataStructures.Custom.CustomVariableDataCollection.Copy(fromRouteData.CustomVariables, toRouteData.CustomVariables);

        }

        /// <summary>
        /// Compares only the section lists: the counts must match, and each pair in order must be
        /// equal by RouteSectionData.Equal. Route-level settings, sides and corners are ignored, so
        /// two routes with the same cross-section compare equal even at different places.
        /// </summary>
        public static bool Equal(RouteData Route1, RouteData Route2)
        {
            if (Route1.Count != Route2.Count)
            {
                return false;
            }

            for (int i = 0; i <= Route1.Count - 1; i++)
            {
                if (RouteSectionData.Equal(Route1[i], Route2[i]) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the cross-section with a copy of a named template from RouteTypesDatabase. When
        /// the lookup returns null nothing changes, not even Type. Otherwise the sections are
        /// rebuilt as independent copies, the sides are copied with the extra false argument, and
        /// Type is set to the name.
        /// </summary>
        public void SetRouteType(string aType)
        {
            RouteData tmpRouteData = RouteTypesDatabase.Instance.RouteDataFromType(aType);

            if (tmpRouteData != null)
            {
                Clear();

                RouteSectionData tmpRouteSectionData;
                for (int i = 0; i <= tmpRouteData.Count - 1; i++)
                {
                    tmpRouteSectionData = new RouteSectionData();
                    RouteSectionData.Copy(tmpRouteData[i], tmpRouteSectionData);
                    this.Add(tmpRouteSectionData);
                }
                RouteSideData.Copy(tmpRouteData.leftSide, leftSide, false);
                RouteSideData.Copy(tmpRouteData.rightSide, rightSide, false);
                this.Type = aType;
            }

        }

        /// <summary>
        /// Recomputes all derived geometry for this route, and the three flags control both what is
        /// built and a bounded recursion. With road corners off, the run ends by calling itself
        /// with (false, true, false) to build them. With the regeneration check on, a route with
        /// sections whose walked and direct neighbours differ restarts with (true, false, false)
        /// and returns. Nested calls never set the check flag, so there are at most three levels.
        /// </summary>
        public void GenerateAttributes(TorraVia.DataStructures.Routes.RouteCollectionData RouteCollection, TorraVia.DataStructures.Nodes.NodeCollectionData NodeCollection, TorraVia.DataStructures.Corners.CornerCollectionData CornerCollection, TorraVia.DataStructures.SettingsData Settings, bool isGenerateBuildingCorners, bool isGenerateRoadCorners, bool isCheckForBuildingCornerRegeneration)
        {

            // Positions are refreshed from the nodes on every call, so a moved node only reaches
            // this route's geometry through this method or GenerateVectors(Nodes).
            this.fromPosition = NodeCollection.GetNodeFromID(fromNodeID).Position;
            this.toPosition = NodeCollection.GetNodeFromID(toNodeID).Position;

            // Coincident nodes would make Normalize divide by a zero length, so +X is used as the
            // direction instead.
            if (this.toPosition != this.fromPosition)
            {
                this.DirectionUnitVector = SharpDX.Vector3.Normalize(SharpDX.Vector3.Subtract(this.toPosition, this.fromPosition));
            }
            else
            {
                this.DirectionUnitVector = new SharpDX.Vector3(1, 0, 0);
            }
            // Provisional values from the 3D direction. GenerateVectors below rebuilds the
            // transverse vector from the flattened direction before any corner uses it.
            this.TransverseUnitVector = new SharpDX.Vector3(this.DirectionUnitVector.Y, -this.DirectionUnitVector.X, 0);
            this.Orientation = TorraVia.Utils.Angles.GetOrientationDegrees(this.DirectionUnitVector, Settings.CoordinateSettings.NorthAzimuth);

            // Each run starts from the user-entered radii, and the neighbour-based Math.Max below
            // then raises CurbRadius. Resetting first means a reduced input on either side takes
            // effect instead of a larger earlier value being kept.
            this.CornerLeftFrom.CurbRadius = this.CornerLeftFrom.CurbRadiusInput;
            this.CornerLeftFrom.OutsideRadius = this.CornerLeftFrom.OutsideRadiusInput;
            this.CornerLeftTo.CurbRadius = this.CornerLeftTo.CurbRadiusInput;
            this.CornerLeftTo.OutsideRadius = this.CornerLeftTo.OutsideRadiusInput;

            this.CornerRightFrom.CurbRadius = this.CornerRightFrom.CurbRadiusInput;
            this.CornerRightFrom.OutsideRadius = this.CornerRightFrom.OutsideRadiusInput;
            this.CornerRightTo.CurbRadius = this.CornerRightTo.CurbRadiusInput;
            this.CornerRightTo.OutsideRadius = this.CornerRightTo.OutsideRadiusInput;

            // Working copies of the neighbour links. The walks below may move them to other routes
            // while the fields stay unchanged, and the regeneration check compares the two.
            TorraVia.DataStructures.Routes.RouteData FromRouteLeft;
            TorraVia.DataStructures.Routes.RouteData FromRouteRight;
            TorraVia.DataStructures.Routes.RouteData ToRouteLeft;
            TorraVia.DataStructures.Routes.RouteData ToRouteRight;

            // Walks past neighbours with no sections, so the corner joins the first route at this
            // node that has some. At each step the end touching this route's from node picks the
            // link: toRouteRight if the current route ends here, fromRouteLeft if it starts here.
            // Example: empty route A ends here with A.toRouteRight = B, which has sections, so
            // FromRouteLeft becomes B and the loop stops. It also stops on null or self links, on
            // returning to this route or the start, or when toRouteRight and fromRouteLeft are the
            // same reference.
            FromRouteLeft = this.fromRouteLeft;
            if (FromRouteLeft != null)
            {
                if (isCheckForBuildingCornerRegeneration || !isGenerateBuildingCorners)
                {
                    if (FromRouteLeft.Count == 0)
                    {
                        do
                        {
                            if (FromRouteLeft.toNodeID == this.fromNodeID)
                            {
                                if (FromRouteLeft.toRouteRight == null)
                                {
                                    break;
                                }
                                else if (FromRouteLeft.ID == FromRouteLeft.toRouteRight.ID)
                                {
                                    break;
                                }
                                else
                                {
                                    FromRouteLeft = FromRouteLeft.toRouteRight;
                                }
                            }
                            else if (FromRouteLeft.fromNodeID == this.fromNodeID)
                            {
                                if (FromRouteLeft.fromRouteLeft == null)
                                {
                                    break;
                                }
                                else if (FromRouteLeft.ID == FromRouteLeft.fromRouteLeft.ID)
                                {
                                    break;
                                }
                                else
                                {
                                    FromRouteLeft = FromRouteLeft.fromRouteLeft;
                                }
                            }
                            else
                            {
                                break;
                            }
                        } while (FromRouteLeft.Count == 0 && FromRouteLeft != this && FromRouteLeft.toRouteRight != FromRouteLeft.fromRouteLeft && FromRouteLeft != this.fromRouteLeft);
                        // If the walk came back to this route, or this route has no sections and
                        // the walk reached the neighbour on the other side, the direct link is
                        // kept instead.
                        if (FromRouteLeft == this || ((this.Count == 0) && (FromRouteLeft == this.fromRouteRight)))
                        {
                            FromRouteLeft = this.fromRouteLeft;
                        }
                    }
                }
            }

            // Mirror of the left walk for the right neighbour at the from end. It follows
            // toRouteLeft when the current route ends at this node and fromRouteRight when it
            // starts there, and falls back to fromRouteRight under the matching rule after the
            // loop.
            FromRouteRight = this.fromRouteRight;
            if (FromRouteRight != null)
            {
                if (isCheckForBuildingCornerRegeneration || !isGenerateBuildingCorners)
                {
                    if (FromRouteRight.Count == 0)
                    {
                        do
                        {
                            if (FromRouteRight.toNodeID == this.fromNodeID)
                            {
                                if (FromRouteRight.toRouteLeft == null)
                                {
                                    break;
                                }
                                else if (FromRouteRight.ID == FromRouteRight.toRouteLeft.ID)
                                {
                                    break;
                                }
                                else
                                {
                                    FromRouteRight = FromRouteRight.toRouteLeft;
                                }
                            }
                            else if (FromRouteRight.fromNodeID == this.fromNodeID)
                            {
                                if (FromRouteRight.fromRouteRight == null)
                                {
                                    break;
                                }
                                else if (FromRouteRight.ID == FromRouteRight.fromRouteRight.ID)
                                {
                                    break;
                                }
                                else
                                {
                                    FromRouteRight = FromRouteRight.fromRouteRight;
                                }
                            }
                            else
                            {
                                break;
                            }
                        } while (FromRouteRight.Count == 0 && FromRouteRight != this && FromRouteRight.toRouteRight != FromRouteRight.fromRouteLeft && FromRouteRight != this.fromRouteRight);
                        if (FromRouteRight == this || ((this.Count == 0) && (FromRouteRight == this.fromRouteLeft)))
                        {
                            FromRouteRight = this.fromRouteRight;
                        }
                    }
                }
            }

            // Walk for the left neighbour at the to end. It follows the current route's
            // toRouteLeft when that route ends at this route's to node, and its fromRouteRight
            // when it starts there.
            ToRouteLeft = this.toRouteLeft;
            if (ToRouteLeft != null)
            {
                if (isCheckForBuildingCornerRegeneration || !isGenerateBuildingCorners)
                {
                    if (ToRouteLeft.Count == 0)
                    {
                        do
                        {
                            if (ToRouteLeft.toNodeID == this.toNodeID)
                            {
                                if (ToRouteLeft.toRouteLeft == null)
                                {
                                    break;
                                }
                                else if (ToRouteLeft.ID == ToRouteLeft.toRouteLeft.ID)
                                {
                                    break;
                                }
                                else
                                {
                                    ToRouteLeft = ToRouteLeft.toRouteLeft;
                                }
                            }
                            else if (ToRouteLeft.fromNodeID == this.toNodeID)
                            {
                                if (ToRouteLeft.fromRouteRight == null)
                                {
                                    break;
                                }
                                else if (ToRouteLeft.ID == ToRouteLeft.fromRouteRight.ID)
                                {
                                    break;
                                }
                                else
                                {
                                    ToRouteLeft = ToRouteLeft.fromRouteRight;
                                }
                            }
                            else
                            {
                                break;
                            }
                        } while (ToRouteLeft.Count == 0 && ToRouteLeft != this && ToRouteLeft.toRouteRight != ToRouteLeft.fromRouteLeft && ToRouteLeft != this.toRouteLeft);
                        if (ToRouteLeft == this || ((this.Count == 0) && (ToRouteLeft == this.toRouteRight)))
                        {
                            ToRouteLeft = this.toRouteLeft;
                        }
                    }
                }
            }

            // Walk for the right neighbour at the to end. It follows toRouteRight when the current
            // route ends at this route's to node, and fromRouteLeft when it starts there.
            ToRouteRight = this.toRouteRight;
            if (ToRouteRight != null)
            {
                if (isCheckForBuildingCornerRegeneration || !isGenerateBuildingCorners)
                {
                    if (ToRouteRight.Count == 0)
                    {
                        do
                        {
                            if (ToRouteRight.toNodeID == this.toNodeID)
                            {
                                if (ToRouteRight.toRouteRight == null)
                                {
                                    break;
                                }
                                else if (ToRouteRight.ID == ToRouteRight.toRouteRight.ID)
                                {
                                    break;
                                }
                                else
                                {
                                    ToRouteRight = ToRouteRight.toRouteRight;
                                }
                            }
                            else if (ToRouteRight.fromNodeID == this.toNodeID)
                            {
                                if (ToRouteRight.fromRouteLeft == null)
                                {
                                    break;
                                }
                                else if (ToRouteRight.ID == ToRouteRight.fromRouteLeft.ID)
                                {
                                    break;
                                }
                                else
                                {
                                    ToRouteRight = ToRouteRight.fromRouteLeft;
                                }
                            }
                            else
                            {
                                break;
                            }
                        } while (ToRouteRight.Count == 0 && ToRouteRight != this && ToRouteRight.toRouteRight != ToRouteRight.fromRouteLeft && ToRouteRight != this.toRouteRight);
                        if (ToRouteRight == this || ((this.Count == 0) && (ToRouteRight == this.toRouteLeft)))
                        {
                            ToRouteRight = this.toRouteRight;
                        }
                    }
                }
            }
            // When the check is on and the walked neighbours differ from the direct links, the
            // route is rebuilt as building corners only, against the direct links. That nested
            // call's own final recursion then builds the road corners against the walked
            // neighbours.
            if (isCheckForBuildingCornerRegeneration && (this.Count > 0))
            {
                if (FromRouteLeft != this.fromRouteLeft
                    || FromRouteRight != this.fromRouteRight
                    || ToRouteLeft != this.toRouteLeft
                    || ToRouteRight != this.toRouteRight)
                {
                    this.GenerateAttributes(RouteCollection, NodeCollection, CornerCollection, Settings, true, false, false);
                    return;
                }
            }

            // ConnectPavement is cleared on every run and set again only where this route's outer
            // section and the neighbour's facing outer section are both Pavement. It decides below
            // whether curb points, curb trail-offs and the pavement share of corner areas are
            // produced.
            this.CornerLeftFrom.ConnectPavement = false;
            this.CornerRightFrom.ConnectPavement = false;
            this.CornerLeftTo.ConnectPavement = false;
            this.CornerRightTo.ConnectPavement = false;

            // Count > 0 is required because the first and last sections are read. For a
            // single-section route, both sides test the same section.
            if (this.Count > 0)
            {
                if (FromRouteLeft != null)
                {
                    if (this[0].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement && FromRouteLeft.Count > 0)
                    {
                        // Which end of the neighbour's section list faces this corner depends on
                        // its orientation: a neighbour ending at this node presents its first
                        // section, one starting here its last. Example: a neighbour of [Pavement,
                        // Carriageway, Pavement] connects either way, while [Pavement,
                        // Carriageway] connects only when it ends here.
                        if (FromRouteLeft.toNodeID == this.fromNodeID)
                        {
                            this.CornerLeftFrom.ConnectPavement = (FromRouteLeft[0].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement);
                        }
                        else
                        {
                            this.CornerLeftFrom.ConnectPavement = (FromRouteLeft[FromRouteLeft.Count - 1].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement);
                        }
                    }
                }
                if (FromRouteRight != null)
                {
                    // The right side uses this route's last section. The neighbour presents its
                    // last section when it ends at this node and its first when it starts here,
                    // the reverse of the left case.
                    if (this[this.Count - 1].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement && FromRouteRight.Count > 0)
                    {
                        if (FromRouteRight.toNodeID == this.fromNodeID)
                        {
                            this.CornerRightFrom.ConnectPavement = (FromRouteRight[FromRouteRight.Count - 1].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement);
                        }
                        else
                        {
                            this.CornerRightFrom.ConnectPavement = (FromRouteRight[0].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement);
                        }
                    }
                }
                if (ToRouteLeft != null)
                {
                    // At the to end, a neighbour starting at this node presents its first section,
                    // and one ending here presents its last.
                    if (this[0].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement && ToRouteLeft.Count > 0)
                    {
                        if (ToRouteLeft.fromNodeID == this.toNodeID)
                        {
                            this.CornerLeftTo.ConnectPavement = (ToRouteLeft[0].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement);
                        }
                        else
                        {
                            this.CornerLeftTo.ConnectPavement = (ToRouteLeft[ToRouteLeft.Count - 1].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement);
                        }
                    }
                }
                if (ToRouteRight != null)
                {
                    // Right side at the to end: a neighbour starting here presents its last
                    // section, and one ending here presents its first.
                    if (this[this.Count - 1].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement && ToRouteRight.Count > 0)
                    {
                        if (ToRouteRight.fromNodeID == this.toNodeID)
                        {
                            this.CornerRightTo.ConnectPavement = (ToRouteRight[ToRouteRight.Count - 1].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement);
                        }
                        else
                        {
                            this.CornerRightTo.ConnectPavement = (ToRouteRight[0].Type == TorraVia.DataStructures.Routes.RouteSectionData.RouteSectionType.Pavement);
                        }
                    }
                }
            }

            // The taper inputs are clamped to at least 1 here, so a connected pavement corner
            // always gets a trail-off of at least 1. With TaperLengthFromInput 0.5 the floor is
            // still 1.
            SharpDX.Vector3 tmpFromPosition = NodeCollection.GetNodeFromID(this.fromNodeID).Position;
            SharpDX.Vector3 tmpToPosition = NodeCollection.GetNodeFromID(this.toNodeID).Position;
            SharpDX.Vector3 tmpOtherFromPosition;
            SharpDX.Vector3 tmpOtherToPosition;
            SharpDX.Vector3 tmpVector;
            float tmpZ;
            float tmpTaperLengthFromInput = (float)Math.Max(this.TaperLengthFromInput, 1);
            float tmpTaperLengthToInput = (float)Math.Max(this.TaperLengthToInput, 1);

            // The trail-offs restart at 0 and only grow through Math.Max below, so each ends as
            // the largest overhang along the route of any corner at that end, or 0.
            this.TrailoffLengthFrom = 0;
            this.TrailoffLengthFromBuilding = 0;
            this.TrailoffLengthTo = 0;
            this.TrailoffLengthToBuilding = 0;

            // Runs with the zero trail-offs so that the flattened direction and the transverse
            // vector exist for the projections below. The second call recomputes the trail-off
            // points once the lengths are known.
            GenerateVectors();

            if (FromRouteLeft != null)
            {
                if (FromRouteLeft.toNodeID == this.fromNodeID)
                {
                    // The curb radius at a shared corner is the larger of the two radii entered on
                    // either side. The neighbour's side is its CornerLeftTo when it ends at this
                    // node and its CornerRightFrom when it starts here; inputs 3 and 5 give 5.
                    this.CornerLeftFrom.CurbRadius = Math.Max(FromRouteLeft.CornerLeftTo.CurbRadiusInput, this.CornerLeftFrom.CurbRadiusInput);
                }
                else
                {
                    this.CornerLeftFrom.CurbRadius = Math.Max(FromRouteLeft.CornerRightFrom.CurbRadiusInput, this.CornerLeftFrom.CurbRadiusInput);
                }

                // The neighbour's far end, the node it does not share with this route, gives the
                // second edge direction of the corner.
                if (FromRouteLeft.toNodeID == this.fromNodeID)
                {
                    tmpOtherFromPosition = NodeCollection.GetNodeFromID(FromRouteLeft.fromNodeID).Position;
                }
                else
                {
                    tmpOtherFromPosition = NodeCollection.GetNodeFromID(FromRouteLeft.toNodeID).Position;
                }
                // The two routes' half widths give the outside corner. Half widths less the outer
                // section widths give the curb corner, and half widths plus the building offsets
                // give the building corner. The neighbour's side and section follow its
                // orientation: leftSide and first section when it ends here, rightSide and last
                // section when it starts here.
                this.CornerLeftFrom.CornerOutside = TorraVia.Utils.Intersections.GetOffsetCorner(tmpOtherFromPosition, tmpFromPosition, tmpToPosition, FromRouteLeft.Width / 2, this.Width / 2);
                if (FromRouteLeft.toNodeID == this.fromNodeID)
                {
                    this.CornerLeftFrom.CornerCurb = TorraVia.Utils.Intersections.GetOffsetCorner(tmpOtherFromPosition, tmpFromPosition, tmpToPosition, FromRouteLeft.Width / 2 - FromRouteLeft[0].Width, this.Width / 2 - this[0].Width);
                    this.CornerLeftFrom.CornerBuilding = TorraVia.Utils.Intersections.GetOffsetCorner(tmpOtherFromPosition, tmpFromPosition, tmpToPosition, FromRouteLeft.leftSide.buildingOffset + FromRouteLeft.Width / 2, this.leftSide.buildingOffset + this.Width / 2);
                    // The corner height is the node height plus the mean of the two outer section
                    // heights, so node Z 10 with heights 0.15 and 0.10 gives 10.125. The building
                    // corner keeps the helper's height; SetCornerBuildingPoints later levels its
                    // outline points to CornerOutside.Z.
                    tmpZ = NodeCollection.GetNodeFromID(this.fromNodeID).Position.Z + 0.5f * ((FromRouteLeft[0].Height) + (this[0].Height));
                }
                else
                {
                    this.CornerLeftFrom.CornerCurb = TorraVia.Utils.Intersections.GetOffsetCorner(tmpOtherFromPosition, tmpFromPosition, tmpToPosition, FromRouteLeft.Width / 2 - FromRouteLeft[FromRouteLeft.Count - 1].Width, this.Width / 2 - this[0].Width);
                    this.CornerLeftFrom.CornerBuilding = TorraVia.Utils.Intersections.GetOffsetCorner(tmpOtherFromPosition, tmpFromPosition, tmpToPosition, FromRouteLeft.rightSide.buildingOffset + FromRouteLeft.Width / 2, this.leftSide.buildingOffset + this.Width / 2);
                    tmpZ = NodeCollection.GetNodeFromID(this.fromNodeID).Position.Z + 0.5f * ((FromRouteLeft[FromRouteLeft.Count - 1].Height) + (this[0].Height));
                }

                this.CornerLeftFrom.CornerOutside.Z = tmpZ;
                this.CornerLeftFrom.CornerCurb.Z = tmpZ;
                this.CornerLeftFrom.AngleRH = TorraVia.Utils.Angles.GetRHAngleBetween(tmpOtherFromPosition, tmpFromPosition, tmpToPosition);
                // OutsideCurveOffset is the tangent length R / |tan(θ/2)| of an arc of radius R
                // between the two edges, so R 3 with θ = π/2 gives 3. A Normal corner, or an angle
                // within 0.0001 of zero, gets 0 instead, which also avoids dividing by a tangent
                // near zero.
                if (this.CornerLeftFrom.OutsideType != TorraVia.DataStructures.Corners.CornerData.CornerType.Normal && (Math.Abs(this.CornerLeftFrom.AngleRH) > 0.0001))
                {
                    this.CornerLeftFrom.OutsideCurveOffset = this.CornerLeftFrom.OutsideRadius / (float)Math.Abs(Math.Tan(this.CornerLeftFrom.AngleRH / 2));
                }
                else
                {
                    this.CornerLeftFrom.OutsideCurveOffset = 0;
                }

                // Trail-off from this corner is the larger of two projections onto the flattened
                // direction. The first is the road-edge point at the node minus the outside
                // corner; the second is the curve start (corner advanced by the offset) minus that
                // edge point. Example: a corner 1.5 ahead of the edge point with offset 3 gives
                // -1.5 and 4.5, so TrailoffLengthFrom becomes at least 4.5. The Z set on tmpVector
                // has no effect, because the flattened direction has zero Z.
                tmpVector = SharpDX.Vector3.Add(tmpFromPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, this.Width / 2));
                tmpVector.Z = this.CornerLeftFrom.CornerCurb.Z;
                this.TrailoffLengthFrom = Math.Max(this.TrailoffLengthFrom, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(tmpVector, this.CornerLeftFrom.CornerOutside), this.DirectionXYUnitVector));
                this.TrailoffLengthFrom = Math.Max(this.TrailoffLengthFrom, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerLeftFrom.CornerOutside, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, this.CornerLeftFrom.OutsideCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                // The building trail-off repeats the same projection at the building line (half
                // width plus building offset) against CornerBuilding, reusing the outside curve
                // offset.
                tmpVector = SharpDX.Vector3.Add(tmpFromPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, this.Width / 2 + this.leftSide.buildingOffset));
                tmpVector.Z = this.CornerLeftFrom.CornerBuilding.Z;
                this.TrailoffLengthFromBuilding = Math.Max(this.TrailoffLengthFromBuilding, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(tmpVector, this.CornerLeftFrom.CornerBuilding), this.DirectionXYUnitVector));
                this.TrailoffLengthFromBuilding = Math.Max(this.TrailoffLengthFromBuilding, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerLeftFrom.CornerBuilding, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, this.CornerLeftFrom.OutsideCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                // Curb geometry only matters where pavements connect. The curb curve offset
                // follows the same tangent rule with CurbRadius, the curb corner and its curve
                // start are projected as above, and the trail-off is floored at the clamped taper
                // input.
                if (this.CornerLeftFrom.ConnectPavement == true)
                {
                    if (this.CornerLeftFrom.CurbType != TorraVia.DataStructures.Corners.CornerData.CornerType.Normal && (Math.Abs(this.CornerLeftFrom.AngleRH) > 0.0001))
                    {
                        this.CornerLeftFrom.CurbCurveOffset = this.CornerLeftFrom.CurbRadius / (float)Math.Abs(Math.Tan(this.CornerLeftFrom.AngleRH / 2));
                    }
                    else
                    {
                        this.CornerLeftFrom.CurbCurveOffset = 0;
                    }
                    tmpVector = SharpDX.Vector3.Add(tmpFromPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, this.Width / 2 - this[0].Width));
                    tmpVector.Z = this.CornerLeftFrom.CornerCurb.Z;
                    this.TrailoffLengthFrom = Math.Max(this.TrailoffLengthFrom, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(tmpVector, this.CornerLeftFrom.CornerCurb), this.DirectionXYUnitVector));
                    this.TrailoffLengthFrom = Math.Max(this.TrailoffLengthFrom, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerLeftFrom.CornerCurb, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, this.CornerLeftFrom.CurbCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                    this.TrailoffLengthFrom = Math.Max(this.TrailoffLengthFrom, tmpTaperLengthFromInput);
                }
            }
            // Right side at the from end. The radius comes from the neighbour's CornerRightTo when
            // it ends here and its CornerLeftFrom when it starts here. For the corner points the
            // helper gets this route's far node first and the neighbour's far node last, with the
            // two offsets swapped to match: the reverse of the left case.
            if (FromRouteRight != null)
            {
                if (FromRouteRight.toNodeID == this.fromNodeID)
                {
                    this.CornerRightFrom.CurbRadius = Math.Max(FromRouteRight.CornerRightTo.CurbRadiusInput, this.CornerRightFrom.CurbRadiusInput);
                }
                else
                {
                    this.CornerRightFrom.CurbRadius = Math.Max(FromRouteRight.CornerLeftFrom.CurbRadiusInput, this.CornerRightFrom.CurbRadiusInput);
                }
                if (FromRouteRight.toNodeID == this.fromNodeID)
                {
                    tmpOtherFromPosition = NodeCollection.GetNodeFromID(FromRouteRight.fromNodeID).Position;
                }
                else
                {
                    tmpOtherFromPosition = NodeCollection.GetNodeFromID(FromRouteRight.toNodeID).Position;
                }

                this.CornerRightFrom.CornerOutside = TorraVia.Utils.Intersections.GetOffsetCorner(tmpToPosition, tmpFromPosition, tmpOtherFromPosition, this.Width / 2, FromRouteRight.Width / 2);
                if (FromRouteRight.toNodeID == this.fromNodeID)
                {
                    // The neighbour's facing section and side again depend on its orientation:
                    // last section and rightSide when it ends here, first section and leftSide
                    // when it starts here. This route always uses its last section and its
                    // rightSide.
                    this.CornerRightFrom.CornerCurb = TorraVia.Utils.Intersections.GetOffsetCorner(tmpToPosition, tmpFromPosition, tmpOtherFromPosition, this.Width / 2 - this[this.Count - 1].Width, FromRouteRight.Width / 2 - FromRouteRight[FromRouteRight.Count - 1].Width);
                    tmpZ = NodeCollection.GetNodeFromID(this.fromNodeID).Position.Z + 0.5f * ((FromRouteRight[FromRouteRight.Count - 1].Height) + (this[this.Count - 1].Height));
                    this.CornerRightFrom.CornerBuilding = TorraVia.Utils.Intersections.GetOffsetCorner(tmpToPosition, tmpFromPosition, tmpOtherFromPosition, this.rightSide.buildingOffset + this.Width / 2, FromRouteRight.rightSide.buildingOffset + FromRouteRight.Width / 2);
                }
                else
                {
                    this.CornerRightFrom.CornerCurb = TorraVia.Utils.Intersections.GetOffsetCorner(tmpToPosition, tmpFromPosition, tmpOtherFromPosition, this.Width / 2 - this[this.Count - 1].Width, FromRouteRight.Width / 2 - FromRouteRight[0].Width);
                    tmpZ = NodeCollection.GetNodeFromID(this.fromNodeID).Position.Z + 0.5f * ((FromRouteRight[0].Height) + (this[this.Count - 1].Height));
                    this.CornerRightFrom.CornerBuilding = TorraVia.Utils.Intersections.GetOffsetCorner(tmpToPosition, tmpFromPosition, tmpOtherFromPosition, this.rightSide.buildingOffset + this.Width / 2, FromRouteRight.leftSide.buildingOffset + FromRouteRight.Width / 2);
                }



                this.CornerRightFrom.CornerOutside.Z = tmpZ;
                this.CornerRightFrom.CornerCurb.Z = tmpZ;
                this.CornerRightFrom.AngleRH = TorraVia.Utils.Angles.GetRHAngleBetween(tmpOtherFromPosition, tmpFromPosition, tmpToPosition);
                if (this.CornerRightFrom.OutsideType != TorraVia.DataStructures.Corners.CornerData.CornerType.Normal && (Math.Abs(this.CornerRightFrom.AngleRH) > 0.0001))
                {
                    this.CornerRightFrom.OutsideCurveOffset = this.CornerRightFrom.OutsideRadius / (float)Math.Abs(Math.Tan(this.CornerRightFrom.AngleRH / 2));
                }
                else
                {
                    this.CornerRightFrom.OutsideCurveOffset = 0;
                }
                // Right-side points use negative transverse multiples; otherwise the projections
                // match the left side.
                tmpVector = SharpDX.Vector3.Add(tmpFromPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, -this.Width / 2));
                tmpVector.Z = this.CornerRightFrom.CornerCurb.Z;
                this.TrailoffLengthFrom = Math.Max(this.TrailoffLengthFrom, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(tmpVector, this.CornerRightFrom.CornerOutside), this.DirectionXYUnitVector));
                this.TrailoffLengthFrom = Math.Max(this.TrailoffLengthFrom, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerRightFrom.CornerOutside, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, this.CornerRightFrom.OutsideCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                tmpVector = SharpDX.Vector3.Add(tmpFromPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, -this.Width / 2 - this.rightSide.buildingOffset));
                tmpVector.Z = this.CornerRightFrom.CornerBuilding.Z;
                this.TrailoffLengthFromBuilding = Math.Max(this.TrailoffLengthFromBuilding, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(tmpVector, this.CornerRightFrom.CornerBuilding), this.DirectionXYUnitVector));
                this.TrailoffLengthFromBuilding = Math.Max(this.TrailoffLengthFromBuilding, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerRightFrom.CornerBuilding, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, this.CornerRightFrom.OutsideCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                if (this.CornerRightFrom.ConnectPavement == true)
                {
                    if (this.CornerRightFrom.CurbType != TorraVia.DataStructures.Corners.CornerData.CornerType.Normal && (Math.Abs(this.CornerRightFrom.AngleRH) > 0.0001))
                    {
                        this.CornerRightFrom.CurbCurveOffset = this.CornerRightFrom.CurbRadius / (float)Math.Abs(Math.Tan(this.CornerRightFrom.AngleRH / 2));
                    }
                    else
                    {
                        this.CornerRightFrom.CurbCurveOffset = 0;
                    }
                    tmpVector = SharpDX.Vector3.Add(tmpFromPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, -this.Width / 2 + this[this.Count - 1].Width));
                    tmpVector.Z = this.CornerRightFrom.CornerCurb.Z;
                    this.TrailoffLengthFrom = Math.Max(this.TrailoffLengthFrom, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(tmpVector, this.CornerRightFrom.CornerCurb), this.DirectionXYUnitVector));
                    this.TrailoffLengthFrom = Math.Max(this.TrailoffLengthFrom, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerRightFrom.CornerCurb, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, this.CornerRightFrom.CurbCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                    this.TrailoffLengthFrom = Math.Max(this.TrailoffLengthFrom, tmpTaperLengthFromInput);
                }
            }
            // Left side at the to end: the radius comes from the neighbour's CornerRightTo when it
            // ends at this node and its CornerLeftFrom when it starts here.
            if (ToRouteLeft != null)
            {
                if (ToRouteLeft.toNodeID == this.toNodeID)
                {
                    this.CornerLeftTo.CurbRadius = Math.Max(ToRouteLeft.CornerRightTo.CurbRadiusInput, this.CornerLeftTo.CurbRadiusInput);
                }
                else
                {
                    this.CornerLeftTo.CurbRadius = Math.Max(ToRouteLeft.CornerLeftFrom.CurbRadiusInput, this.CornerLeftTo.CurbRadiusInput);
                }
                if (ToRouteLeft.toNodeID == this.toNodeID)
                {
                    tmpOtherToPosition = NodeCollection.GetNodeFromID(ToRouteLeft.fromNodeID).Position;
                }
                else
                {
                    tmpOtherToPosition = NodeCollection.GetNodeFromID(ToRouteLeft.toNodeID).Position;
                }

                this.CornerLeftTo.CornerOutside = TorraVia.Utils.Intersections.GetOffsetCorner(tmpFromPosition, tmpToPosition, tmpOtherToPosition, this.Width / 2, ToRouteLeft.Width / 2);
                if (ToRouteLeft.toNodeID == this.toNodeID)
                {
                    // Only this corner guards against an empty route. With no sections, the curb
                    // corner is taken at the full half widths and its height is the bare node
                    // height.
                    if (this.Count > 0)
                    {
                        this.CornerLeftTo.CornerCurb = TorraVia.Utils.Intersections.GetOffsetCorner(tmpFromPosition, tmpToPosition, tmpOtherToPosition, this.Width / 2 - this[0].Width, ToRouteLeft.Width / 2 - ToRouteLeft[ToRouteLeft.Count - 1].Width);
                        tmpZ = NodeCollection.GetNodeFromID(this.toNodeID).Position.Z + 0.5f * ((ToRouteLeft[ToRouteLeft.Count - 1].Height) + (this[0].Height));
                    }
                    else
                    {
                        this.CornerLeftTo.CornerCurb = TorraVia.Utils.Intersections.GetOffsetCorner(tmpFromPosition, tmpToPosition, tmpOtherToPosition, this.Width / 2, ToRouteLeft.Width / 2);
                        tmpZ = NodeCollection.GetNodeFromID(this.toNodeID).Position.Z;
                    }
                    this.CornerLeftTo.CornerBuilding = TorraVia.Utils.Intersections.GetOffsetCorner(tmpFromPosition, tmpToPosition, tmpOtherToPosition, this.leftSide.buildingOffset + this.Width / 2, ToRouteLeft.rightSide.buildingOffset + ToRouteLeft.Width / 2);
                }
                else
                {
                    if (this.Count > 0)
                    {
                        this.CornerLeftTo.CornerCurb = TorraVia.Utils.Intersections.GetOffsetCorner(tmpFromPosition, tmpToPosition, tmpOtherToPosition, this.Width / 2 - this[0].Width, ToRouteLeft.Width / 2 - ToRouteLeft[0].Width);
                        tmpZ = NodeCollection.GetNodeFromID(this.toNodeID).Position.Z + 0.5f * ((ToRouteLeft[0].Height) + (this[0].Height));
                    }
                    else
                    {
                        this.CornerLeftTo.CornerCurb = TorraVia.Utils.Intersections.GetOffsetCorner(tmpFromPosition, tmpToPosition, tmpOtherToPosition, this.Width / 2, ToRouteLeft.Width / 2);
                        tmpZ = NodeCollection.GetNodeFromID(this.toNodeID).Position.Z;
                    }
                    this.CornerLeftTo.CornerBuilding = TorraVia.Utils.Intersections.GetOffsetCorner(tmpFromPosition, tmpToPosition, tmpOtherToPosition, this.leftSide.buildingOffset + this.Width / 2, ToRouteLeft.leftSide.buildingOffset + ToRouteLeft.Width / 2);
                }
                this.CornerLeftTo.CornerOutside.Z = tmpZ;
                this.CornerLeftTo.CornerCurb.Z = tmpZ;
                // At the to end the angle runs from this route's from node, through the to node,
                // to the neighbour's far node.
                this.CornerLeftTo.AngleRH = TorraVia.Utils.Angles.GetRHAngleBetween(tmpFromPosition, tmpToPosition, tmpOtherToPosition);
                if (this.CornerLeftTo.OutsideType != TorraVia.DataStructures.Corners.CornerData.CornerType.Normal && (Math.Abs(this.CornerLeftTo.AngleRH) > 0.0001))
                {
                    this.CornerLeftTo.OutsideCurveOffset = this.CornerLeftTo.OutsideRadius / (float)Math.Abs(Math.Tan(this.CornerLeftTo.AngleRH / 2));
                }
                else
                {
                    this.CornerLeftTo.OutsideCurveOffset = 0;
                }
                // At the to end the straight part stops short of the node, so distances are
                // measured backwards. The curve start is the corner moved against the direction by
                // the offset, and the second projection is negated so that a corner lying back
                // toward the from node gives a positive trail-off.
                tmpVector = SharpDX.Vector3.Add(tmpToPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, this.Width / 2));
                tmpVector.Z = this.CornerLeftTo.CornerCurb.Z;
                this.TrailoffLengthTo = Math.Max(this.TrailoffLengthTo, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(tmpVector, this.CornerLeftTo.CornerOutside), this.DirectionXYUnitVector));
                this.TrailoffLengthTo = Math.Max(this.TrailoffLengthTo, -SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerLeftTo.CornerOutside, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, -this.CornerLeftTo.OutsideCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                tmpVector = SharpDX.Vector3.Add(tmpToPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, this.Width / 2 + this.leftSide.buildingOffset));
                tmpVector.Z = this.CornerLeftTo.CornerBuilding.Z;
                this.TrailoffLengthToBuilding = Math.Max(this.TrailoffLengthToBuilding, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(tmpVector, this.CornerLeftTo.CornerBuilding), this.DirectionXYUnitVector));
                this.TrailoffLengthToBuilding = Math.Max(this.TrailoffLengthToBuilding, -SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerLeftTo.CornerBuilding, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, -this.CornerLeftTo.OutsideCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                if (this.CornerLeftTo.ConnectPavement == true)
                {
                    if (this.CornerLeftTo.CurbType != TorraVia.DataStructures.Corners.CornerData.CornerType.Normal && (Math.Abs(this.CornerLeftTo.AngleRH) > 0.0001))
                    {
                        this.CornerLeftTo.CurbCurveOffset = this.CornerLeftTo.CurbRadius / (float)Math.Abs(Math.Tan(this.CornerLeftTo.AngleRH / 2));
                    }
                    else
                    {
                        this.CornerLeftTo.CurbCurveOffset = 0;
                    }
                    tmpVector = SharpDX.Vector3.Add(tmpToPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, this.Width / 2 - this[0].Width));
                    tmpVector.Z = this.CornerLeftTo.CornerCurb.Z;
                    this.TrailoffLengthTo = Math.Max(this.TrailoffLengthTo, -SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(this.CornerLeftTo.CornerCurb, tmpVector), this.DirectionXYUnitVector));
                    this.TrailoffLengthTo = Math.Max(this.TrailoffLengthTo, -SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerLeftTo.CornerCurb, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, -this.CornerLeftTo.CurbCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                    this.TrailoffLengthTo = Math.Max(this.TrailoffLengthTo, tmpTaperLengthToInput);
                }
            }
            if (ToRouteRight != null)
            {
                if (ToRouteRight.toNodeID == this.toNodeID)
                {
                    this.CornerRightTo.CurbRadius = Math.Max(ToRouteRight.CornerLeftTo.CurbRadiusInput, this.CornerRightTo.CurbRadiusInput);
                }
                else
                {
                    this.CornerRightTo.CurbRadius = Math.Max(ToRouteRight.CornerRightFrom.CurbRadiusInput, this.CornerRightTo.CurbRadiusInput);
                }
                if (ToRouteRight.toNodeID == this.toNodeID)
                {
                    tmpOtherToPosition = NodeCollection.GetNodeFromID(ToRouteRight.fromNodeID).Position;
                }
                else
                {
                    tmpOtherToPosition = NodeCollection.GetNodeFromID(ToRouteRight.toNodeID).Position;
                }

                // The right side at the to end passes the neighbour's far node first, as the left
                // side does at the from end. The neighbour presents its first section and leftSide
                // when it ends here, and its last section and rightSide when it starts here.
                this.CornerRightTo.CornerOutside = TorraVia.Utils.Intersections.GetOffsetCorner(tmpOtherToPosition, tmpToPosition, tmpFromPosition, ToRouteRight.Width / 2, this.Width / 2);
                if (ToRouteRight.toNodeID == this.toNodeID)
                {
                    this.CornerRightTo.CornerCurb = TorraVia.Utils.Intersections.GetOffsetCorner(tmpOtherToPosition, tmpToPosition, tmpFromPosition, ToRouteRight.Width / 2 - ToRouteRight[0].Width, this.Width / 2 - this[this.Count - 1].Width);
                    tmpZ = NodeCollection.GetNodeFromID(this.toNodeID).Position.Z + 0.5f * ((ToRouteRight[0].Height) + (this[this.Count - 1].Height));
                    this.CornerRightTo.CornerBuilding = TorraVia.Utils.Intersections.GetOffsetCorner(tmpOtherToPosition, tmpToPosition, tmpFromPosition, ToRouteRight.leftSide.buildingOffset + ToRouteRight.Width / 2, this.rightSide.buildingOffset + this.Width / 2);
                }
                else
                {
                    this.CornerRightTo.CornerCurb = TorraVia.Utils.Intersections.GetOffsetCorner(tmpOtherToPosition, tmpToPosition, tmpFromPosition, ToRouteRight.Width / 2 - ToRouteRight[ToRouteRight.Count - 1].Width, this.Width / 2 - this[this.Count - 1].Width);
                    tmpZ = NodeCollection.GetNodeFromID(this.toNodeID).Position.Z + 0.5f * ((ToRouteRight[ToRouteRight.Count - 1].Height) + (this[this.Count - 1].Height));
                    this.CornerRightTo.CornerBuilding = TorraVia.Utils.Intersections.GetOffsetCorner(tmpOtherToPosition, tmpToPosition, tmpFromPosition, ToRouteRight.rightSide.buildingOffset + ToRouteRight.Width / 2, this.rightSide.buildingOffset + this.Width / 2);
                }

                this.CornerRightTo.CornerOutside.Z = tmpZ;
                this.CornerRightTo.CornerCurb.Z = tmpZ;
                this.CornerRightTo.AngleRH = TorraVia.Utils.Angles.GetRHAngleBetween(tmpFromPosition, tmpToPosition, tmpOtherToPosition);
                if (this.CornerRightTo.OutsideType != TorraVia.DataStructures.Corners.CornerData.CornerType.Normal && (Math.Abs(this.CornerRightTo.AngleRH) > 0.0001))
                {
                    this.CornerRightTo.OutsideCurveOffset = this.CornerRightTo.OutsideRadius / (float)Math.Abs(Math.Tan(this.CornerRightTo.AngleRH / 2));
                }
                else
                {
                    this.CornerRightTo.OutsideCurveOffset = 0;
                }
                tmpVector = SharpDX.Vector3.Add(tmpToPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, -this.Width / 2));
                tmpVector.Z = this.CornerRightTo.CornerCurb.Z;
                this.TrailoffLengthTo = Math.Max(this.TrailoffLengthTo, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(tmpVector, this.CornerRightTo.CornerOutside), this.DirectionXYUnitVector));
                this.TrailoffLengthTo = Math.Max(this.TrailoffLengthTo, -SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerRightTo.CornerOutside, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, -this.CornerRightTo.OutsideCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                tmpVector = SharpDX.Vector3.Add(tmpToPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, -this.Width / 2 - this.rightSide.buildingOffset));
                tmpVector.Z = this.CornerRightTo.CornerBuilding.Z;
                this.TrailoffLengthToBuilding = Math.Max(this.TrailoffLengthToBuilding, SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(tmpVector, this.CornerRightTo.CornerBuilding), this.DirectionXYUnitVector));
                this.TrailoffLengthToBuilding = Math.Max(this.TrailoffLengthToBuilding, -SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerRightTo.CornerBuilding, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, -this.CornerRightTo.OutsideCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                if (this.CornerRightTo.ConnectPavement == true)
                {
                    if (this.CornerRightTo.CurbType != TorraVia.DataStructures.Corners.CornerData.CornerType.Normal && (Math.Abs(this.CornerRightTo.AngleRH) > 0.0001))
                    {
                        this.CornerRightTo.CurbCurveOffset = this.CornerRightTo.CurbRadius / (float)Math.Abs(Math.Tan(this.CornerRightTo.AngleRH / 2));
                    }
                    else
                    {
                        this.CornerRightTo.CurbCurveOffset = 0;
                    }
                    tmpVector = SharpDX.Vector3.Add(tmpToPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, -this.Width / 2 + this[this.Count - 1].Width));
                    // Z is set to 0 rather than the curb height; since the flattened direction has
                    // zero Z, the projections below are unchanged.
                    tmpVector.Z = 0;
                    this.TrailoffLengthTo = Math.Max(this.TrailoffLengthTo, -SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(this.CornerRightTo.CornerCurb, tmpVector), this.DirectionXYUnitVector));
                    this.TrailoffLengthTo = Math.Max(this.TrailoffLengthTo, -SharpDX.Vector3.Dot(SharpDX.Vector3.Subtract(SharpDX.Vector3.Add(this.CornerRightTo.CornerCurb, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, -this.CornerRightTo.CurbCurveOffset)), tmpVector), this.DirectionXYUnitVector));
                    this.TrailoffLengthTo = Math.Max(this.TrailoffLengthTo, tmpTaperLengthToInput);
                }
            }

            // Tapers are fitted into what remains between the trail-offs. Example: node distance
            // 20 with trail-offs 4 and 5 leaves 11, more than 3, so both start at 1; inputs 2 and
            // 3 then fit (11 - 2 = 9 > 0, 9 - 3 = 6 > 0) and are used. With 2 left and inputs of 1
            // each, the over-3 rule fails and the from taper becomes 1. The to taper stays 0
            // because nothing remains.
            float tmpLength;
            tmpLength = SharpDX.Vector3.Subtract(tmpToPosition, tmpFromPosition).Length();
            this.TaperLengthFrom = 0;
            this.TaperLengthTo = 0;
            if (tmpLength - this.TrailoffLengthTo - this.TrailoffLengthFrom > 3)
            {
                this.TaperLengthFrom = 1;
                this.TaperLengthTo = 1;
            }
            if ((tmpLength - this.TrailoffLengthTo - this.TrailoffLengthFrom - this.TaperLengthFromInput) > 0)
            {
                this.TaperLengthFrom = (float)this.TaperLengthFromInput;
                if ((tmpLength - this.TrailoffLengthTo - this.TrailoffLengthFrom - this.TaperLengthFromInput - this.TaperLengthToInput) > 0)
                {
                    this.TaperLengthTo = (float)this.TaperLengthToInput;
                }
            }

            // A second pass with the final trail-off lengths, so the trail-off points read by the
            // corner builders below are in their new places.
            GenerateVectors();

            // A corner with a neighbour gets road outlines and building outlines as the flags
            // allow, with curb outlines only where pavements connect. A missing neighbour gets
            // dead-end points whatever the flags say.
            if (FromRouteLeft != null)
            {
                if (isGenerateRoadCorners)
                {
                    SetCornerOutsidePoints(this.CornerLeftFrom, true, this.Width / 2);
                    if (this.CornerLeftFrom.ConnectPavement == true)
                    {
                        SetCornerCurbPoints(this.CornerLeftFrom, true, this.Width / 2 - this[0].Width);
                    }
                }
                if (isGenerateBuildingCorners)
                {
                    SetCornerBuildingPoints(this.CornerLeftFrom, true, this.Width / 2 + this.leftSide.buildingOffset);
                }
            }
            else
            {
                SetDeadEndCorners(this.CornerLeftFrom, true, this.Width / 2, this.Width / 2 + this.leftSide.buildingOffset);
            }

            if (FromRouteRight != null)
            {
                if (isGenerateRoadCorners)
                {
                    SetCornerOutsidePoints(this.CornerRightFrom, true, -this.Width / 2);
                    if (this.CornerRightFrom.ConnectPavement == true)
                    {
                        SetCornerCurbPoints(this.CornerRightFrom, true, -this.Width / 2 + this[this.Count - 1].Width);
                    }
                }
                if (isGenerateBuildingCorners)
                {
                    SetCornerBuildingPoints(this.CornerRightFrom, true, -this.Width / 2 - this.rightSide.buildingOffset);
                }
            }
            else
            {
                SetDeadEndCorners(this.CornerRightFrom, true, -this.Width / 2, -this.Width / 2 - this.rightSide.buildingOffset);
            }

            if (ToRouteLeft != null)
            {
                if (isGenerateRoadCorners)
                {
                    SetCornerOutsidePoints(this.CornerLeftTo, false, this.Width / 2);
                    if (this.CornerLeftTo.ConnectPavement == true)
                    {
                        SetCornerCurbPoints(this.CornerLeftTo, false, this.Width / 2 - this[0].Width);
                    }
                }
                if (isGenerateBuildingCorners)
                {
                    SetCornerBuildingPoints(this.CornerLeftTo, false, this.Width / 2 + this.leftSide.buildingOffset);
                }
            }
            else
            {
                SetDeadEndCorners(this.CornerLeftTo, false, this.Width / 2, this.Width / 2 + this.leftSide.buildingOffset);
            }

            if (ToRouteRight != null)
            {
                if (isGenerateRoadCorners)
                {
                    SetCornerOutsidePoints(this.CornerRightTo, false, -this.Width / 2);
                    if (this.CornerRightTo.ConnectPavement == true)
                    {
                        SetCornerCurbPoints(this.CornerRightTo, false, -this.Width / 2 + this[this.Count - 1].Width);
                    }
                }
                if (isGenerateBuildingCorners)
                {
                    SetCornerBuildingPoints(this.CornerRightTo, false, -this.Width / 2 - this.rightSide.buildingOffset);
                }
            }
            else
            {
                SetDeadEndCorners(this.CornerRightTo, false, -this.Width / 2, -this.Width / 2 - this.rightSide.buildingOffset);
            }

            // Completes a building-only pass with a road-corner pass. That call has road corners
            // switched on, so it does not recurse again.
            if (!isGenerateRoadCorners)
            {
                GenerateAttributes(RouteCollection, NodeCollection, CornerCollection, Settings, false, true, false);
            }

            // Areas come last because they read the trail-off points and the corner point arrays
            // built above.
            SetStatTotalAreas();

        }

        /// <summary>
        /// Copies the main corner properties from a neighbour into the corner both routes share,
        /// when the neighbour links back to this route through the matching link. Which of the
        /// neighbour's corners is used depends on which of its links points here. If both links
        /// match, the second copy wins.
        /// </summary>
        public void SynchronizeCorners()
        {
            if (this.fromRouteLeft != null)
            {
                if (this.fromRouteLeft.fromRouteRight == this)
                {
                    TorraVia.DataStructures.Corners.CornerData.CopyMainProperties(this.fromRouteLeft.CornerRightFrom, CornerLeftFrom);
                }
                if (this.fromRouteLeft.toRouteLeft == this)
                {
                    TorraVia.DataStructures.Corners.CornerData.CopyMainProperties(this.fromRouteLeft.CornerLeftTo, CornerLeftFrom);
                }
            }
            if (this.fromRouteRight != null)
            {
                if (this.fromRouteRight.fromRouteLeft == this)
                {
                    TorraVia.DataStructures.Corners.CornerData.CopyMainProperties(this.fromRouteRight.CornerLeftFrom, CornerRightFrom);
                }
                if (this.fromRouteRight.toRouteRight == this)
                {
                    TorraVia.DataStructures.Corners.CornerData.CopyMainProperties(this.fromRouteRight.CornerRightTo, CornerRightFrom);
                }
            }
            if (this.toRouteLeft != null)
            {
                if (this.toRouteLeft.fromRouteLeft == this)
                {
                    TorraVia.DataStructures.Corners.CornerData.CopyMainProperties(this.toRouteLeft.CornerLeftFrom, CornerLeftTo);
                }
                if (this.toRouteLeft.toRouteRight == this)
                {
                    TorraVia.DataStructures.Corners.CornerData.CopyMainProperties(this.toRouteLeft.CornerRightTo, CornerLeftTo);
                }
            }
            if (this.toRouteRight != null)
            {
                if (this.toRouteRight.fromRouteRight == this)
                {
                    TorraVia.DataStructures.Corners.CornerData.CopyMainProperties(this.toRouteRight.CornerRightFrom, CornerRightTo);
                }
                if (this.toRouteRight.toRouteLeft == this)
                {
                    TorraVia.DataStructures.Corners.CornerData.CopyMainProperties(this.toRouteRight.CornerLeftTo, CornerRightTo);
                }
            }
        }

        /// <summary>
        /// Dead-end outline with one point per array. The road-edge point sits beside the node at
        /// OutsideDistance. The block point sits beside the node at BuildingDistance and is moved
        /// past it along the route by the larger of the two building offsets: backwards at the from
        /// end, forwards at the to end. Offsets 2 and 3 put it 3 beyond the node. Curb points are
        /// left as they were.
        /// </summary>
        private void SetDeadEndCorners(TorraVia.DataStructures.Corners.CornerData aCorner, bool isFrom, float OutsideDistance, float BuildingDistance)
        {
            aCorner.CornerBlockPoints = new SharpDX.Vector3[1];
            aCorner.CornerOutsidePoints = new SharpDX.Vector3[1];

            if (isFrom == true)
            {
                aCorner.CornerBlockPoints[0] = SharpDX.Vector3.Add(SharpDX.Vector3.Add(this.fromPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, BuildingDistance)), SharpDX.Vector3.Multiply(this.DirectionUnitVector, -(float)Math.Max(this.leftSide.buildingOffset, this.rightSide.buildingOffset)));
                aCorner.CornerOutsidePoints[0] = SharpDX.Vector3.Add(this.fromPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, OutsideDistance));
            }
            else
            {
                aCorner.CornerBlockPoints[0] = SharpDX.Vector3.Add(SharpDX.Vector3.Add(this.toPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, BuildingDistance)), SharpDX.Vector3.Multiply(this.DirectionUnitVector, (float)Math.Max(this.leftSide.buildingOffset, this.rightSide.buildingOffset)));
                aCorner.CornerOutsidePoints[0] = SharpDX.Vector3.Add(this.toPosition, SharpDX.Vector3.Multiply(this.TransverseUnitVector, OutsideDistance));
            }
        }

        /// <summary>
        /// Builds the curb outline of one corner. Point [0] starts the straight curb beside the
        /// trail-off point, [1] starts the curve, and the remaining points form the curve, the
        /// chamfer or the corner point. tmpDirection flips the route direction at the to end so the
        /// same formulas serve both ends.
        /// </summary>
        private void SetCornerCurbPoints(TorraVia.DataStructures.Corners.CornerData aCorner, bool isFrom, float CurbDistance)
        {
            int tmpDirection = 1;
            if (!isFrom) tmpDirection = -1;


            if (aCorner.CurbType == TorraVia.DataStructures.Corners.CornerData.CornerType.CutOff || aCorner.CurbType == TorraVia.DataStructures.Corners.CornerData.CornerType.Radiused)
            {
                // Radiused and CutOff corners hold NumberOfCornerPolygons arc points after the
                // first two; every other type needs only one more point, at index 2.
                aCorner.CornerCurbPoints = new SharpDX.Vector3[this.NumberOfCornerPolygons + 2];
            }
            else
            {
                aCorner.CornerCurbPoints = new SharpDX.Vector3[3];
            }

            if (isFrom == true)
            {
                aCorner.CornerCurbPoints[0] = SharpDX.Vector3.Add(this.FromTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, CurbDistance));
                aCorner.CornerCurbPoints[1] = SharpDX.Vector3.Add(aCorner.CornerCurb, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, aCorner.CurbCurveOffset));
            }
            else
            {
                aCorner.CornerCurbPoints[0] = SharpDX.Vector3.Add(this.ToTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, CurbDistance));
                aCorner.CornerCurbPoints[1] = SharpDX.Vector3.Add(aCorner.CornerCurb, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, -aCorner.CurbCurveOffset));
            }

            // The trail-off point keeps the node's Z because it is offset along the flattened
            // direction. The first point therefore takes the curve start's height so the straight
            // edge stays level with the corner.
            aCorner.CornerCurbPoints[0].Z = aCorner.CornerCurbPoints[1].Z;


            if (aCorner.CurbType == TorraVia.DataStructures.Corners.CornerData.CornerType.Radiused)
            {
                SharpDX.Vector3 tmpDirectionXYUnitMidVector;
                SharpDX.Vector3 tmpTmpCentrePoint;
                SharpDX.Vector3 tmpCornerCentrePoint;
                float tmpDeltaAngle;

                // The mid vector bisects the corner: it is the route direction, flipped at the to
                // end, rotated by half the corner angle.
                tmpDirectionXYUnitMidVector = TorraVia.Utils.Vectors.RotateVectorXY(SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, tmpDirection), tmpDirection * aCorner.AngleRH / 2, false);

                // The arc centre lies along the bisector at offset / cos(θ/2) from the corner,
                // which equals R / sin(θ/2) when the offset is R / tan(θ/2). The radius vector
                // from the centre to the curve start is then rotated in NumberOfCornerPolygons
                // equal steps of (π - θ) / (2N). With θ = π/2 and N = 4, each step is π/16 and the
                // last point lies π/4 from the start.
                tmpTmpCentrePoint = SharpDX.Vector3.Add(aCorner.CornerCurb, SharpDX.Vector3.Multiply(tmpDirectionXYUnitMidVector, aCorner.CurbCurveOffset / (float)Math.Cos(aCorner.AngleRH / 2)));
                tmpCornerCentrePoint = SharpDX.Vector3.Subtract(aCorner.CornerCurbPoints[1], tmpTmpCentrePoint);
                tmpCornerCentrePoint.Z = 0;
                tmpDeltaAngle = (float)((Math.PI - aCorner.AngleRH) / (2 * this.NumberOfCornerPolygons));
                for (int i = 1; i <= this.NumberOfCornerPolygons; i++)
                {
                    aCorner.CornerCurbPoints[i + 1] = SharpDX.Vector3.Add(tmpTmpCentrePoint, TorraVia.Utils.Vectors.RotateVectorXY(tmpCornerCentrePoint, tmpDeltaAngle * i, isFrom));
                }
            }
            else if (aCorner.CurbType == TorraVia.DataStructures.Corners.CornerData.CornerType.CutOff)
            {
                SharpDX.Vector3 tmpDirectionXYUnitMidVector;
                SharpDX.Vector3 tmpTmpCentrePoint;
                SharpDX.Vector3 tmpCornerCentrePoint;
                float tmpDeltaAngle;

                tmpDirectionXYUnitMidVector = TorraVia.Utils.Vectors.RotateVectorXY(SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, tmpDirection), tmpDirection * aCorner.AngleRH / 2, false);
                // CutOff uses the same stepping, but around a centre moved back along the bisector
                // by 2R·sin(θ/2). That distance is subtracted for angles up to π and added above
                // π, and the rotation runs opposite to the Radiused case.
                float Tmp = 1;
                if (aCorner.AngleRH > Math.PI)
                {
                    Tmp = -1;
                }
                tmpTmpCentrePoint = SharpDX.Vector3.Add(aCorner.CornerCurb, SharpDX.Vector3.Multiply(tmpDirectionXYUnitMidVector, (float)(aCorner.CurbCurveOffset / Math.Cos(aCorner.AngleRH / 2) - Tmp * 2 * aCorner.CurbRadius * Math.Sin(aCorner.AngleRH / 2))));


                tmpCornerCentrePoint = SharpDX.Vector3.Subtract(aCorner.CornerCurbPoints[1], tmpTmpCentrePoint);
                tmpCornerCentrePoint.Z = 0;
                tmpDeltaAngle = (float)((Math.PI - aCorner.AngleRH) / (2 * this.NumberOfCornerPolygons));
                for (int i = 1; i <= this.NumberOfCornerPolygons; i++)
                {
                    aCorner.CornerCurbPoints[i + 1] = SharpDX.Vector3.Add(tmpTmpCentrePoint, TorraVia.Utils.Vectors.RotateVectorXY(tmpCornerCentrePoint, tmpDeltaAngle * i, !isFrom));
                }
            }
            else if (aCorner.CurbType == TorraVia.DataStructures.Corners.CornerData.CornerType.Chamfered)
            {
                // A chamfer needs one extra point: the corner moved along the half-angle-rotated
                // direction by the curve offset times cos(θ/2), with the sign flipped at the to
                // end.
                aCorner.CornerCurbPoints[2] = TorraVia.Utils.Vectors.RotateVectorXY(this.DirectionXYUnitVector, aCorner.AngleRH / 2, !isFrom);
                aCorner.CornerCurbPoints[2] = SharpDX.Vector3.Add(aCorner.CornerCurb, SharpDX.Vector3.Multiply(aCorner.CornerCurbPoints[2], tmpDirection * aCorner.CurbCurveOffset * (float)Math.Cos(aCorner.AngleRH / 2)));
            }
            else
            {
                // Normal corners end at the corner point itself. Their curve offset is 0, so
                // points [1] and [2] coincide.
                aCorner.CornerCurbPoints[2] = aCorner.CornerCurb;
            }
        }

        /// <summary>
        /// Same layout and curve rules as the curb outline, driven by OutsideType, OutsideRadius
        /// and OutsideCurveOffset around CornerOutside, and starting beside the road-edge trail-off
        /// point.
        /// </summary>
        private void SetCornerOutsidePoints(TorraVia.DataStructures.Corners.CornerData aCorner, bool isFrom, float OutsideDistance)
        {
            int tmpDirection = 1;
            if (!isFrom) tmpDirection = -1;

            if (aCorner.OutsideType == TorraVia.DataStructures.Corners.CornerData.CornerType.CutOff || aCorner.OutsideType == TorraVia.DataStructures.Corners.CornerData.CornerType.Radiused)
            {
                aCorner.CornerOutsidePoints = new SharpDX.Vector3[this.NumberOfCornerPolygons + 2];
            }
            else
            {
                aCorner.CornerOutsidePoints = new SharpDX.Vector3[3];
            }

            if (isFrom == true)
            {
                aCorner.CornerOutsidePoints[0] = SharpDX.Vector3.Add(this.FromTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, OutsideDistance));
                aCorner.CornerOutsidePoints[1] = SharpDX.Vector3.Add(aCorner.CornerOutside, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, aCorner.OutsideCurveOffset));
            }
            else
            {
                aCorner.CornerOutsidePoints[0] = SharpDX.Vector3.Add(this.ToTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, OutsideDistance));
                aCorner.CornerOutsidePoints[1] = SharpDX.Vector3.Add(aCorner.CornerOutside, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, -aCorner.OutsideCurveOffset));
            }

            aCorner.CornerOutsidePoints[0].Z = aCorner.CornerOutsidePoints[1].Z;


            if (aCorner.OutsideType == TorraVia.DataStructures.Corners.CornerData.CornerType.Radiused)
            {
                SharpDX.Vector3 tmpDirectionXYUnitMidVector;
                SharpDX.Vector3 tmpTmpCentrePoint;
                SharpDX.Vector3 tmpCornerCentrePoint;
                float tmpDeltaAngle;


                tmpDirectionXYUnitMidVector = TorraVia.Utils.Vectors.RotateVectorXY(SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, tmpDirection), tmpDirection * aCorner.AngleRH / 2, false);

                tmpTmpCentrePoint = SharpDX.Vector3.Add(aCorner.CornerOutside, SharpDX.Vector3.Multiply(tmpDirectionXYUnitMidVector, aCorner.OutsideCurveOffset / (float)Math.Cos(aCorner.AngleRH / 2)));
                tmpCornerCentrePoint = SharpDX.Vector3.Subtract(aCorner.CornerOutsidePoints[1], tmpTmpCentrePoint);
                tmpCornerCentrePoint.Z = 0;
                tmpDeltaAngle = (float)((Math.PI - aCorner.AngleRH) / (2 * this.NumberOfCornerPolygons));
                for (int i = 1; i <= this.NumberOfCornerPolygons; i++)
                {
                    aCorner.CornerOutsidePoints[i + 1] = SharpDX.Vector3.Add(tmpTmpCentrePoint, TorraVia.Utils.Vectors.RotateVectorXY(tmpCornerCentrePoint, tmpDeltaAngle * i, isFrom));
                }
            }
            else if (aCorner.OutsideType == TorraVia.DataStructures.Corners.CornerData.CornerType.CutOff)
            {
                SharpDX.Vector3 tmpDirectionXYUnitMidVector;
                SharpDX.Vector3 tmpTmpCentrePoint;
                SharpDX.Vector3 tmpCornerCentrePoint;
                float tmpDeltaAngle;


                tmpDirectionXYUnitMidVector = TorraVia.Utils.Vectors.RotateVectorXY(SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, tmpDirection), tmpDirection * aCorner.AngleRH / 2, false);
                float Tmp = 1;
                if (aCorner.AngleRH > Math.PI)
                {
                    Tmp = -1;
                }
                tmpTmpCentrePoint = SharpDX.Vector3.Add(aCorner.CornerOutside, SharpDX.Vector3.Multiply(tmpDirectionXYUnitMidVector, (float)(aCorner.OutsideCurveOffset / Math.Cos(aCorner.AngleRH / 2) - Tmp * 2 * aCorner.OutsideRadius * Math.Sin(aCorner.AngleRH / 2))));


                tmpCornerCentrePoint = SharpDX.Vector3.Subtract(aCorner.CornerOutsidePoints[1], tmpTmpCentrePoint);
                tmpCornerCentrePoint.Z = 0;
                tmpDeltaAngle = (float)((Math.PI - aCorner.AngleRH) / (2 * this.NumberOfCornerPolygons));
                for (int i = 1; i <= this.NumberOfCornerPolygons; i++)
                {
                    aCorner.CornerOutsidePoints[i + 1] = SharpDX.Vector3.Add(tmpTmpCentrePoint, TorraVia.Utils.Vectors.RotateVectorXY(tmpCornerCentrePoint, tmpDeltaAngle * i, !isFrom));
                }
            }
            else if (aCorner.OutsideType == TorraVia.DataStructures.Corners.CornerData.CornerType.Chamfered)
            {
                aCorner.CornerOutsidePoints[2] = TorraVia.Utils.Vectors.RotateVectorXY(this.DirectionXYUnitVector, aCorner.AngleRH / 2, !isFrom);
                aCorner.CornerOutsidePoints[2] = SharpDX.Vector3.Add(aCorner.CornerOutside, SharpDX.Vector3.Multiply(aCorner.CornerOutsidePoints[2], tmpDirection * aCorner.OutsideCurveOffset * (float)Math.Cos(aCorner.AngleRH / 2)));
            }
            else
            {
                aCorner.CornerOutsidePoints[2] = aCorner.CornerOutside;
            }
        }

        /// <summary>
        /// Building-line outline, built like the outside outline but around CornerBuilding from the
        /// building trail-off point. It shares the outside corner's type, radius and curve offset.
        /// </summary>
        private void SetCornerBuildingPoints(TorraVia.DataStructures.Corners.CornerData aCorner, bool isFrom, float OutsideDistance)
        {
            int tmpDirection = 1;
            if (!isFrom) tmpDirection = -1;

            if (aCorner.OutsideType == TorraVia.DataStructures.Corners.CornerData.CornerType.CutOff || aCorner.OutsideType == TorraVia.DataStructures.Corners.CornerData.CornerType.Radiused)
            {
                aCorner.CornerBlockPoints = new SharpDX.Vector3[this.NumberOfCornerPolygons + 2];
            }
            else
            {
                aCorner.CornerBlockPoints = new SharpDX.Vector3[3];
            }

            if (isFrom == true)
            {
                aCorner.CornerBlockPoints[0] = SharpDX.Vector3.Add(this.FromTrailoffPointBuilding, SharpDX.Vector3.Multiply(this.TransverseUnitVector, OutsideDistance));
                aCorner.CornerBlockPoints[1] = SharpDX.Vector3.Add(aCorner.CornerBuilding, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, aCorner.OutsideCurveOffset));
            }
            else
            {
                aCorner.CornerBlockPoints[0] = SharpDX.Vector3.Add(this.ToTrailoffPointBuilding, SharpDX.Vector3.Multiply(this.TransverseUnitVector, OutsideDistance));
                aCorner.CornerBlockPoints[1] = SharpDX.Vector3.Add(aCorner.CornerBuilding, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, -aCorner.OutsideCurveOffset));
            }

            aCorner.CornerBlockPoints[0].Z = aCorner.CornerBlockPoints[1].Z;


            if (aCorner.OutsideType == TorraVia.DataStructures.Corners.CornerData.CornerType.Radiused)
            {
                SharpDX.Vector3 tmpDirectionXYUnitMidVector;
                SharpDX.Vector3 tmpTmpCentrePoint;
                SharpDX.Vector3 tmpCornerCentrePoint;
                float tmpDeltaAngle;


                tmpDirectionXYUnitMidVector = TorraVia.Utils.Vectors.RotateVectorXY(SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, tmpDirection), tmpDirection * aCorner.AngleRH / 2, false);

                tmpTmpCentrePoint = SharpDX.Vector3.Add(aCorner.CornerBuilding, SharpDX.Vector3.Multiply(tmpDirectionXYUnitMidVector, aCorner.OutsideCurveOffset / (float)Math.Cos(aCorner.AngleRH / 2)));
                tmpCornerCentrePoint = SharpDX.Vector3.Subtract(aCorner.CornerBlockPoints[1], tmpTmpCentrePoint);
                tmpCornerCentrePoint.Z = 0;
                tmpDeltaAngle = (float)((Math.PI - aCorner.AngleRH) / (2 * this.NumberOfCornerPolygons));
                for (int i = 1; i <= this.NumberOfCornerPolygons; i++)
                {
                    aCorner.CornerBlockPoints[i + 1] = SharpDX.Vector3.Add(tmpTmpCentrePoint, TorraVia.Utils.Vectors.RotateVectorXY(tmpCornerCentrePoint, tmpDeltaAngle * i, isFrom));
                }
            }
            else if (aCorner.OutsideType == TorraVia.DataStructures.Corners.CornerData.CornerType.CutOff)
            {
                SharpDX.Vector3 tmpDirectionXYUnitMidVector;
                SharpDX.Vector3 tmpTmpCentrePoint;
                SharpDX.Vector3 tmpCornerCentrePoint;
                float tmpDeltaAngle;


                tmpDirectionXYUnitMidVector = TorraVia.Utils.Vectors.RotateVectorXY(SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, tmpDirection), tmpDirection * aCorner.AngleRH / 2, false);
                float Tmp = 1;
                if (aCorner.AngleRH > Math.PI)
                {
                    Tmp = -1;
                }
                tmpTmpCentrePoint = SharpDX.Vector3.Add(aCorner.CornerBuilding, SharpDX.Vector3.Multiply(tmpDirectionXYUnitMidVector, (float)(aCorner.OutsideCurveOffset / Math.Cos(aCorner.AngleRH / 2) - Tmp * 2 * aCorner.OutsideRadius * Math.Sin(aCorner.AngleRH / 2))));


                tmpCornerCentrePoint = SharpDX.Vector3.Subtract(aCorner.CornerBlockPoints[1], tmpTmpCentrePoint);
                tmpCornerCentrePoint.Z = 0;
                tmpDeltaAngle = (float)((Math.PI - aCorner.AngleRH) / (2 * this.NumberOfCornerPolygons));
                for (int i = 1; i <= this.NumberOfCornerPolygons; i++)
                {
                    aCorner.CornerBlockPoints[i + 1] = SharpDX.Vector3.Add(tmpTmpCentrePoint, TorraVia.Utils.Vectors.RotateVectorXY(tmpCornerCentrePoint, tmpDeltaAngle * i, !isFrom));
                }
            }
            else if (aCorner.OutsideType == TorraVia.DataStructures.Corners.CornerData.CornerType.Chamfered)
            {
                aCorner.CornerBlockPoints[2] = TorraVia.Utils.Vectors.RotateVectorXY(this.DirectionXYUnitVector, aCorner.AngleRH / 2, !isFrom);
                aCorner.CornerBlockPoints[2] = SharpDX.Vector3.Add(aCorner.CornerBuilding, SharpDX.Vector3.Multiply(aCorner.CornerBlockPoints[2], tmpDirection * aCorner.OutsideCurveOffset * (float)Math.Cos(aCorner.AngleRH / 2)));
            }
            else
            {
                aCorner.CornerBlockPoints[2] = aCorner.CornerBuilding;
            }

            // All block points are levelled to the outside corner's height, replacing the heights
            // that came from the helper and the trail-off point.
            for (int i = 0; i <= aCorner.CornerBlockPoints.Length - 1; i++)
            {
                aCorner.CornerBlockPoints[i].Z = aCorner.CornerOutside.Z;
            }
        }

        /// <summary>
        /// True as soon as any section is a bus lane, carriageway, parking or shared section; an
        /// empty route gives false.
        /// </summary>
        public bool isVehicleRoute
        {
            get
            {
                for (int i = 0; i <= this.Count - 1; i++)
                {
                    if (this[i].Type == Routes.RouteSectionData.RouteSectionType.BusLane ||
                        this[i].Type == Routes.RouteSectionData.RouteSectionType.Carriageway ||
                        this[i].Type == Routes.RouteSectionData.RouteSectionType.Parking ||
                        this[i].Type == Routes.RouteSectionData.RouteSectionType.Shared)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Turns positions and trail-off lengths into direction vectors and trail-off points, then
        /// refreshes Width and Height. The points only match the lengths if this runs after the
        /// lengths change, which is why GenerateAttributes calls it again after setting them.
        /// </summary>
        public void GenerateVectors()
        {
            if (this.fromPosition != this.toPosition)
            {
                this.DirectionUnitVector = SharpDX.Vector3.Normalize(SharpDX.Vector3.Subtract(this.toPosition, this.fromPosition));
                this.DirectionXYUnitVector = SharpDX.Vector3.Normalize(new SharpDX.Vector3(this.DirectionUnitVector.X, this.DirectionUnitVector.Y, 0));
            }
            else
            {
                this.DirectionUnitVector = new SharpDX.Vector3(1, 0, 0);
                this.DirectionXYUnitVector = new SharpDX.Vector3(1, 0, 0);
            }
            this.TransverseUnitVector = new SharpDX.Vector3(this.DirectionXYUnitVector.Y, -this.DirectionXYUnitVector.X, 0);

            // Trail-off points move along the flattened direction, so they keep their node's Z.
            this.FromTrailoffPoint = SharpDX.Vector3.Add(this.fromPosition, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, this.TrailoffLengthFrom));
            this.ToTrailoffPoint = SharpDX.Vector3.Subtract(this.toPosition, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, this.TrailoffLengthTo));

            this.FromTrailoffPointBuilding = SharpDX.Vector3.Add(this.fromPosition, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, this.TrailoffLengthFromBuilding));
            this.ToTrailoffPointBuilding = SharpDX.Vector3.Subtract(this.toPosition, SharpDX.Vector3.Multiply(this.DirectionXYUnitVector, this.TrailoffLengthToBuilding));
            this.UpSlopeUnitVector = SharpDX.Vector3.Normalize(SharpDX.Vector3.Subtract(this.ToTrailoffPoint, this.FromTrailoffPoint));
            this.SlopeNormalVector = SharpDX.Vector3.Cross(this.TransverseUnitVector, this.UpSlopeUnitVector);

            this.SetWidthHeight();
        }

        /// <summary>
        /// Straight 3D distance between the stored positions, not the length of the straight part
        /// between the trail-off points.
        /// </summary>
        public float GetLength()
        {
            return SharpDX.Vector3.Subtract(this.fromPosition, this.toPosition).Length();
        }

        /// <summary>
        /// Refreshes the positions from the nodes and recomputes the vectors without touching
        /// trail-off lengths or corners. The trail-off points use the lengths left by the last
        /// GenerateAttributes run.
        /// </summary>
        public void GenerateVectors(TorraVia.DataStructures.Nodes.NodeCollectionData Nodes)
        {
            this.fromPosition = Nodes.GetNodeFromID(fromNodeID).Position;
            this.toPosition = Nodes.GetNodeFromID(toNodeID).Position;
            this.GenerateVectors();
        }

        /// <summary>
        /// Widths 2, 6 and 2 with heights 0.15, 0 and 0.15 give Width 10 and Height 0.15; an empty
        /// route gives 0 for both.
        /// </summary>
        public void SetWidthHeight()
        {
            Width = 0;
            Height = 0;

            foreach (RouteSectionData tmpRouteSectionData in this)
            {
                Width += tmpRouteSectionData.Width;
                Height = Math.Max(Height, tmpRouteSectionData.Height);
            }
        }

        /// <summary>
        /// Transverse coordinates of a section's edges, positive on the first-section side with 0
        /// on the centre line. Both start from -Width/2: XLeft adds the widths before the section,
        /// XRight also adds the section's own width, and each result is negated. With widths 2, 6
        /// and 2 (Width 10), section 1 gives XLeft 3 and XRight -3.
        /// </summary>
        public float XLeft(int SectionIndex)
        {
            float x = -Width / 2;

            for (int i = 0; i <= SectionIndex - 1; i++)
            {
                x += this[i].Width;
            }
            return -x;
        }
        public float XRight(int SectionIndex)
        {
            float x = -Width / 2;

            for (int i = 0; i <= SectionIndex; i++)
            {
                x += this[i].Width;
            }
            return -x;
        }

        public int NCornerCurbTriangles()
        {
            return this.NCornerCurbTriangles("");
        }

        /// <summary>
        /// Counts curb corner triangles, optionally for one appearance shading. An empty string
        /// counts all four corners. Otherwise the left corners count only when the first section
        /// has that shading, and the right corners only when the last section has it. An empty
        /// route gives 0, and the three counters below apply the same filter to other triangle
        /// kinds.
        /// </summary>
        public int NCornerCurbTriangles(string AppearanceShading)
        {
            int tmpVal = 0;

            if (this.Count == 0)
            {
                return 0;
            }

            if (AppearanceShading == "" || AppearanceShading == this[0].AppearanceShading)
            {
                if (this.CornerLeftFrom != null)
                {
                    tmpVal += this.CornerLeftFrom.NCornerCurbTriangles();
                }
                if (this.CornerLeftTo != null)
                {
                    tmpVal += this.CornerLeftTo.NCornerCurbTriangles();
                }
            }
            if (AppearanceShading == "" || AppearanceShading == this[this.Count - 1].AppearanceShading)
            {
                if (this.CornerRightFrom != null)
                {
                    tmpVal += this.CornerRightFrom.NCornerCurbTriangles();
                }
                if (this.CornerRightTo != null)
                {
                    tmpVal += this.CornerRightTo.NCornerCurbTriangles();
                }
            }
            return tmpVal;
        }

        public int NCornerCurbSidingTriangles()
        {
            return this.NCornerCurbSidingTriangles("");
        }

        public int NCornerCurbSidingTriangles(string AppearanceShading)
        {
            int tmpVal = 0;

            if (this.Count == 0)
            {
                return 0;
            }

            if (AppearanceShading == "" || AppearanceShading == this[0].AppearanceShading)
            {
                if (this.CornerLeftFrom != null)
                {
                    tmpVal += this.CornerLeftFrom.NCornerCurbSidingTriangles();
                }
                if (this.CornerLeftTo != null)
                {
                    tmpVal += this.CornerLeftTo.NCornerCurbSidingTriangles();
                }
            }
            if (AppearanceShading == "" || AppearanceShading == this[this.Count - 1].AppearanceShading)
            {
                if (this.CornerRightFrom != null)
                {
                    tmpVal += this.CornerRightFrom.NCornerCurbSidingTriangles();
                }
                if (this.CornerRightTo != null)
                {
                    tmpVal += this.CornerRightTo.NCornerCurbSidingTriangles();
                }
            }
            return tmpVal;
        }

        public int NOutsideTriangles()
        {
            return this.NOutsideTriangles("");
        }

        public int NOutsideTriangles(string AppearanceShading)
        {
            int tmpVal = 0;

            if (this.Count == 0)
            {
                return 0;
            }

            if (AppearanceShading == "" || AppearanceShading == this[0].AppearanceShading)
            {
                if (this.CornerLeftFrom != null)
                {
                    tmpVal += this.CornerLeftFrom.NCornerOutsideTriangles();
                }
                if (this.CornerLeftTo != null)
                {
                    tmpVal += this.CornerLeftTo.NCornerOutsideTriangles();
                }
            }
            if (AppearanceShading == "" || AppearanceShading == this[this.Count - 1].AppearanceShading)
            {
                if (this.CornerRightFrom != null)
                {
                    tmpVal += this.CornerRightFrom.NCornerOutsideTriangles();
                }
                if (this.CornerRightTo != null)
                {
                    tmpVal += this.CornerRightTo.NCornerOutsideTriangles();
                }
            }
            return tmpVal;
        }

        public int NCornerOutsideSidingTriangles()
        {
            return this.NCornerOutsideSidingTriangles("");
        }

        public int NCornerOutsideSidingTriangles(string AppearanceShading)
        {
            int tmpVal = 0;

            if (this.Count == 0)
            {
                return 0;
            }

            if (AppearanceShading == "" || AppearanceShading == this[0].AppearanceShading)
            {
                if (this.CornerLeftFrom != null)
                {
                    tmpVal += this.CornerLeftFrom.NCornerOutsideSidingTriangles();
                }
                if (this.CornerLeftTo != null)
                {
                    tmpVal += this.CornerLeftTo.NCornerOutsideSidingTriangles();
                }
            }
            if (AppearanceShading == "" || AppearanceShading == this[this.Count - 1].AppearanceShading)
            {
                if (this.CornerRightFrom != null)
                {
                    tmpVal += this.CornerRightFrom.NCornerOutsideSidingTriangles();
                }
                if (this.CornerRightTo != null)
                {
                    tmpVal += this.CornerRightTo.NCornerOutsideSidingTriangles();
                }
            }
            return tmpVal;
        }

        /// <summary>
        /// Rebuilds the area statistics from zero in three parts: the straight strip between the
        /// trail-off points, one triangle at each end between the node and the strip, and the four
        /// corner areas. Strip example: length 40 with widths 2, 6 and 2 (pavement, carriageway,
        /// pavement) gives 80, 240 and 80, and AreaTotal 400. Section types not listed here add to
        /// AreaTotal only.
        /// </summary>
        private void SetStatTotalAreas()
        {
            this.AreaTotal = 0;
            this.statAreaCarriageway = 0;
            this.statAreaCycleLane = 0;
            this.statAreaParking = 0;
            this.statAreaPavement = 0;
            this.statAreaReservation = 0;
            this.statAreaShared = 0;
            this.statAreaBusLane = 0;
            float tmpArea;
            float tmpAreaCurb;
            float tmpLength = SharpDX.Vector3.Subtract(this.ToTrailoffPoint, this.FromTrailoffPoint).Length();

            this.AreaTotal += tmpLength * this.Width;

            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (this[i].Type == RouteSectionData.RouteSectionType.Carriageway)
                {
                    this.statAreaCarriageway += this[i].Width * tmpLength;
                }
                else if (this[i].Type == RouteSectionData.RouteSectionType.Pavement)
                {
                    this.statAreaPavement += this[i].Width * tmpLength;
                }
                else if (this[i].Type == RouteSectionData.RouteSectionType.BusLane)
                {
                    this.statAreaBusLane += this[i].Width * tmpLength;
                }
                else if (this[i].Type == RouteSectionData.RouteSectionType.CycleLane)
                {
                    this.statAreaCycleLane += this[i].Width * tmpLength;
                }
                else if (this[i].Type == RouteSectionData.RouteSectionType.Parking)
                {
                    this.statAreaParking += this[i].Width * tmpLength;
                }
                else if (this[i].Type == RouteSectionData.RouteSectionType.Reservation)
                {
                    this.statAreaReservation += this[i].Width * tmpLength;
                }
                else if (this[i].Type == RouteSectionData.RouteSectionType.Shared)
                {
                    this.statAreaShared += this[i].Width * tmpLength;
                }
            }

            // End triangle between the node and the strip's edges at the trail-off point. Where a
            // pavement connects on a side, that edge moves inward by the outer section's width, so
            // the triangle covers road only. The whole triangle counts as carriageway.
            SharpDX.Vector3[] cPoints = new SharpDX.Vector3[3];
            cPoints[0] = this.fromPosition;
            cPoints[1] = SharpDX.Vector3.Add(this.FromTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, -this.Width * 0.5f));

            if (this.Count > 0)
            {
                if (this.CornerLeftFrom != null)
                {
                    if (this.CornerLeftFrom.ConnectPavement == true)
                    {
                        cPoints[1] = SharpDX.Vector3.Add(this.FromTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, -(this.Width * 0.5f - this[0].Width)));
                    }
                }
            }

            cPoints[2] = SharpDX.Vector3.Add(this.FromTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, this.Width * 0.5f));
            // The right-side adjustment requires at least two sections, while the left one needs
            // only one.
            if (this.Count > 1)
            {
                if (this.CornerRightFrom != null)
                {
                    if (this.CornerRightFrom.ConnectPavement == true)
                    {
                        cPoints[2] = SharpDX.Vector3.Add(this.FromTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, this.Width * 0.5f - this[this.Count - 1].Width));
                    }
                }
            }
            tmpArea = (float)Math.Abs(TorraVia.Utils.AreasVolumes.AreaXY(cPoints));

            this.AreaTotal += tmpArea;
            this.statAreaCarriageway += tmpArea;


            cPoints[0] = this.toPosition;
            cPoints[1] = SharpDX.Vector3.Add(this.ToTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, -this.Width * 0.5f));
            if (this.Count > 0)
            {
                if (this.CornerLeftTo != null)
                {
                    if (this.CornerLeftTo.ConnectPavement == true)
                    {
                        cPoints[1] = SharpDX.Vector3.Add(this.ToTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, -(this.Width * 0.5f - this[0].Width)));
                    }
                }
            }
            cPoints[2] = SharpDX.Vector3.Add(this.ToTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, this.Width * 0.5f));
            if (this.Count > 1)
            {
                if (this.CornerRightTo != null)
                {
                    if (this.CornerRightTo.ConnectPavement == true)
                    {
                        cPoints[2] = SharpDX.Vector3.Add(this.ToTrailoffPoint, SharpDX.Vector3.Multiply(this.TransverseUnitVector, (this.Width * 0.5f) - this[this.Count - 1].Width));
                    }
                }
            }
            tmpArea = (float)Math.Abs(TorraVia.Utils.AreasVolumes.AreaXY(cPoints));
            this.AreaTotal += tmpArea;
            this.statAreaCarriageway += tmpArea;

            // Corner area between the node and the outside outline. With a connected pavement, the
            // part inside the curb outline counts as carriageway and the rest, clamped at 0, as
            // pavement; outside 12 and curb 8 give pavement 4 and carriageway 8. Without one, all
            // of it is carriageway, and AreaTotal always gets the full outside area.
            if (this.CornerLeftFrom != null)
            {
                tmpArea = (float)Math.Abs(TorraVia.Utils.AreasVolumes.AreaXY(this.fromPosition, this.CornerLeftFrom.CornerOutsidePoints));
                if (this.Count > 0)
                {
                    if (this.CornerLeftFrom.ConnectPavement == true)
                    {
                        tmpAreaCurb = (float)Math.Abs(TorraVia.Utils.AreasVolumes.AreaXY(this.fromPosition, this.CornerLeftFrom.CornerCurbPoints));
                        this.statAreaPavement += Math.Max(0, tmpArea - tmpAreaCurb);
                        this.statAreaCarriageway += tmpAreaCurb;
                    }
                    else
                    {
                        this.statAreaCarriageway += tmpArea;
                    }
                }
                else
                {
                    this.statAreaCarriageway += tmpArea;
                }

                this.AreaTotal += tmpArea;
            }

            if (this.CornerRightFrom != null)
            {
                tmpArea = (float)Math.Abs(TorraVia.Utils.AreasVolumes.AreaXY(this.fromPosition, this.CornerRightFrom.CornerOutsidePoints));
                // The right corners need more than one section for the pavement split, as the end
                // triangles do.
                if (this.Count > 1)
                {
                    if (this.CornerRightFrom.ConnectPavement == true)
                    {
                        tmpAreaCurb = (float)Math.Abs(TorraVia.Utils.AreasVolumes.AreaXY(this.fromPosition, this.CornerRightFrom.CornerCurbPoints));
                        this.statAreaPavement += Math.Max(0, tmpArea - tmpAreaCurb);
                        this.statAreaCarriageway += tmpAreaCurb;
                    }
                    else
                    {
                        this.statAreaCarriageway += tmpArea;
                    }
                }
                else
                {
                    this.statAreaCarriageway += tmpArea;
                }

                this.AreaTotal += tmpArea;
            }

            if (this.CornerLeftTo != null)
            {
                tmpArea = (float)Math.Abs(TorraVia.Utils.AreasVolumes.AreaXY(this.toPosition, this.CornerLeftTo.CornerOutsidePoints));
                if (this.Count > 0)
                {
                    if (this.CornerLeftTo.ConnectPavement == true)
                    {
                        tmpAreaCurb = (float)Math.Abs(TorraVia.Utils.AreasVolumes.AreaXY(this.toPosition, this.CornerLeftTo.CornerCurbPoints));
                        this.statAreaPavement += Math.Max(0, tmpArea - tmpAreaCurb);
                        this.statAreaCarriageway += tmpAreaCurb;
                    }
                    else
                    {
                        this.statAreaCarriageway += tmpArea;
                    }
                }
                else
                {
                    this.statAreaCarriageway += tmpArea;
                }

                this.AreaTotal += tmpArea;
            }

            if (this.CornerRightTo != null)
            {
                tmpArea = (float)Math.Abs(TorraVia.Utils.AreasVolumes.AreaXY(this.toPosition, this.CornerRightTo.CornerOutsidePoints));
                if (this.Count > 1)
                {
                    if (this.CornerRightTo.ConnectPavement == true)
                    {
                        tmpAreaCurb = (float)Math.Abs(TorraVia.Utils.AreasVolumes.AreaXY(this.toPosition, this.CornerRightTo.CornerCurbPoints));
                        this.statAreaPavement += Math.Max(0, tmpArea - tmpAreaCurb);
                        this.statAreaCarriageway += tmpAreaCurb;
                    }
                    else
                    {
                        this.statAreaCarriageway += tmpArea;
                    }
                }
                else
                {
                    this.statAreaCarriageway += tmpArea;
                }

                this.AreaTotal += tmpArea;
            }
        }

        public int GetNumberOfTrees()
        {
            return this.GetNumberOfTrees(-1);
        }

        /// <summary>
        /// Counts trees over pavement, reservation and shared sections that have trees enabled, or
        /// over section iSection alone when it is not negative. A section's usable length is the
        /// distance between the trail-off points less twice its TreesOffset. That length is divided
        /// by its spacing (at least 1) and floored: length 20, offset 1 and spacing 5 give 18 / 5 =
        /// 3.6, so 3 trees.
        /// </summary>
        public int GetNumberOfTrees(int iSection)
        {
            SharpDX.Vector3 tmpVector;
            double tmpLength = 0;
            int tmpNumberOfTrees = 0;
            int tmpNumberOfTreesInSection;

            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (iSection < 0 || iSection == i)
                {
                    if (this[i].Type == RouteSectionData.RouteSectionType.Pavement |
                        this[i].Type == RouteSectionData.RouteSectionType.Reservation |
                        this[i].Type == RouteSectionData.RouteSectionType.Shared)
                    {
                        if (this[i].TreesEnabled)
                        {
                            tmpVector = SharpDX.Vector3.Subtract(this.ToTrailoffPoint, this.FromTrailoffPoint);
                            tmpLength = tmpVector.Length() - this[i].TreesOffset * 2;
                            tmpNumberOfTreesInSection = (int)Math.Floor(tmpLength / Math.Max(1, (double)this[i].TreesSpacing));

                            // A positive length shorter than one spacing still gets one tree; a
                            // negative usable length gives 0.
                            if (tmpNumberOfTreesInSection == 0 && tmpLength > 0)
                            {
                                tmpNumberOfTreesInSection = 1;
                            }

                            tmpNumberOfTreesInSection = Math.Max(tmpNumberOfTreesInSection, 0);

                            tmpNumberOfTrees = tmpNumberOfTrees + tmpNumberOfTreesInSection;
                        }
                    }
                }
            }
            return Math.Max(tmpNumberOfTrees, 0);
        }

        /// <summary>
        /// Sums each section's GetParkingDensity value and multiplies by the straight length less
        /// both taper inputs, clamped at 0. Density 0.2 over a length of 30 with tapers 2 and 3
        /// gives 0.2 × 25 = 5.
        /// </summary>
        public double GetNumberOfParkingSpaces()
        {
            double tmpParkingPerLength = 0;
            for (int i = 0; i <= this.Count - 1; i++)
            {
                tmpParkingPerLength += this[i].GetParkingDensity();
            }

            double tmpLength;
            tmpLength = SharpDX.Vector3.Distance(this.FromTrailoffPoint, this.ToTrailoffPoint);
            tmpLength = Math.Max(0, tmpLength - this.TaperLengthFromInput - this.TaperLengthToInput);

            return tmpParkingPerLength * tmpLength;
        }

        /// <summary>
        /// Sum of the sections' cycle parking counts; an empty route gives 0.
        /// </summary>
        public double GetNumberOfCycleParkingSpaces()
        {
            double tmpSpaces = 0;

            for (int i = 0; i <= this.Count - 1; i++)
            {
                tmpSpaces = tmpSpaces + this[i].CycleParkingSpaces;
            }
            return tmpSpaces;
        }

        /// <summary>
        /// Gradient as rise over run: the run is the horizontal length between the trail-off points
        /// and the rise is the height difference between the nodes. A run of 50 with a rise of 2
        /// gives ratio 25, RatioString "1:25" and a return of 0.04. No rise, or a ratio above
        /// 1000.1 such as 5000, returns 0 with "0".
        /// </summary>
        public double GetMaximumGradient(out string RatioString)
        {
            double tmpLength2D = TorraVia.Utils.Distances.Length2D(SharpDX.Vector3.Subtract(this.FromTrailoffPoint, this.ToTrailoffPoint));
            double tmpHeight = Math.Abs(this.fromPosition.Z - this.toPosition.Z);
            double tmpGradientRatio = 0;
            RatioString = "0";

            if (tmpHeight > 0)
            {
                tmpGradientRatio = tmpLength2D / tmpHeight;
                RatioString = "1:" + tmpGradientRatio.ToString("0.##");
            }
            if (tmpGradientRatio > 0 && tmpGradientRatio <= 1000.1)
            {
                return 1 / tmpGradientRatio;
            }
            else
            {
                RatioString = "0";
                return 0;
            }
        }

        /// <summary>
        /// Returns the building-line width divided by an averaged height, with RatioString set to
        /// "1:" and that value. Each side adds half its block's height: GetIndexedFloorTopHeight at
        /// its floor count, or the fixed base level for open space with a fixed base, and nothing
        /// for a missing block. Heights 20 and 10 give 15, and sections of 20 plus offsets of 5
        /// each give width 30, so the result is 2 and "1:2". Zero, negative or over-1000 values
        /// return 0 with "N/A".
        /// </summary>
        public double GetHeightToWidthRatio(TorraVia.DataStructures.MainDataStructure mainData, out string RatioString)
        {
            TorraVia.DataStructures.Blocks.BlockData tmpBlockData;
            double tmpHeight = 0;

            tmpBlockData = mainData.Blocks.GetBlockFromID(this.leftSide.blockID);
            if (tmpBlockData != null)
            {
                if (tmpBlockData.Type != TorraVia.DataStructures.Blocks.BlockData.BlockTypes.OpenSpace)
                {
                    tmpHeight = tmpHeight + 0.5 * tmpBlockData.GetIndexedFloorTopHeight(tmpBlockData.NumberOfFloors);
                }
                else if (tmpBlockData.isFixedBase)
                {
                    tmpHeight = tmpHeight + 0.5 * tmpBlockData.FixedBaseLevel;
                }
            }

            tmpBlockData = mainData.Blocks.GetBlockFromID(this.rightSide.blockID);
            if (tmpBlockData != null)
            {
                if (tmpBlockData.Type != TorraVia.DataStructures.Blocks.BlockData.BlockTypes.OpenSpace)
                {
                    tmpHeight = tmpHeight + 0.5 * tmpBlockData.GetIndexedFloorTopHeight(tmpBlockData.NumberOfFloors);
                }
                else if (tmpBlockData.isFixedBase)
                {
                    tmpHeight = tmpHeight + 0.5 * tmpBlockData.FixedBaseLevel;
                }
            }

            RatioString = "N/A";
            double tmpWidth = 0;
            for (int i = 0; i <= this.Count - 1; i++)
            {
                tmpWidth = tmpWidth + this[i].Width;
            }
            tmpWidth = tmpWidth + this.leftSide.buildingOffset + this.rightSide.buildingOffset;


            if (tmpWidth > 1000 || tmpHeight > 1000 || tmpWidth <= 0 || tmpHeight <= 0)
            {
                return 0;
            }

            double tmpHeightWidthRatio = tmpWidth / tmpHeight;
            RatioString = "1:" + tmpHeightWidthRatio.ToString("0.##");
            return tmpHeightWidthRatio;
        }

        /// <summary>
        /// Each side's entrances are either a total or a rate per unit of the straight length
        /// between the trail-off points. Example: a left total of 4 and a right rate of 0.1 over 50
        /// give LeftEntrancesTotal 4 and a return of 9.
        /// </summary>
        public double GetNumberOfEntrances(out double LeftEntrancesTotal)
        {
            double tmpLength = SharpDX.Vector3.Distance(this.FromTrailoffPoint, this.ToTrailoffPoint);
            if (leftSide.isEntranceTotal)
            {
                LeftEntrancesTotal = leftSide.entrances;
            }
            else
            {
                LeftEntrancesTotal = leftSide.entrances * tmpLength;
            }
            if (rightSide.isEntranceTotal)
            {
                return LeftEntrancesTotal + rightSide.entrances;
            }
            else
            {
                return LeftEntrancesTotal + rightSide.entrances * tmpLength;
            }
        }

        /// <summary>
        /// Halfway between the stored positions, in 3D.
        /// </summary>
        public SharpDX.Vector3 GetMidPoint()
        {
            return SharpDX.Vector3.Add(fromPosition, SharpDX.Vector3.Multiply(SharpDX.Vector3.Subtract(toPosition, fromPosition), 0.5f));
        }

        /// <summary>
        /// Camera position for a default view. The +X axis is rotated by NorthAzimuth (converted
        /// from degrees to radians) and Z is set to 1 before scaling by 100, so the point sits 100
        /// above the midpoint and offset horizontally from it.
        /// </summary>
        public SharpDX.Vector3 GetDefaultViewPoint(float NorthAzimuth)
        {
            SharpDX.Vector3 tmpMidPoint = this.GetMidPoint();
            SharpDX.Vector3 tmpOutZ = TorraVia.Utils.Vectors.RotateVectorXY(new SharpDX.Vector3(1, 0, 0), (float)((NorthAzimuth - 0) * Math.PI / 180), false);
            tmpOutZ.Z = 1;
            return SharpDX.Vector3.Add(tmpMidPoint, SharpDX.Vector3.Multiply(tmpOutZ, 100));
        }

        /// <summary>
        /// Parity rule: starting from away, each earlier section of the given type flips the
        /// direction. For sections [Carriageway, Carriageway, Pavement], index 1 gives towards and
        /// index 2 gives away. isDrivingOnLeft is not applied here.
        /// </summary>
        private bool IsTravelDirectionAway(int iSection, RouteSectionData.RouteSectionType aType)
        {
            bool tmpDirectionAway = true;
            for (int i = 0; i <= Math.Min(iSection - 1, this.Count - 1); i++)
            {
                if (this[i].Type == aType)
                {
                    tmpDirectionAway = !tmpDirectionAway;
                }
            }
            return tmpDirectionAway;
        }

        /// <summary>
        /// A section's explicit Away or Towards setting wins; otherwise its direction is derived
        /// from the sections before it. Out-of-range indices give true.
        /// </summary>
        public bool IsTravelDirectionAway(int iSection)
        {
            if (iSection >= this.Count || iSection < 0) return true;

            if (this[iSection].TravelDirection == RouteSectionData.TravelDirectionType.Away)
            {
                return true;
            }
            else if (this[iSection].TravelDirection == RouteSectionData.TravelDirectionType.Towards)
            {
                return false;
            }

            // CurrentBusFlow is the parity direction of the nearest earlier bus lane or
            // carriageway, or true when there is none. If an earlier section shares this section's
            // type, parity over those sections decides instead. Example, driving on the left:
            // [Carriageway, Carriageway] gives away at index 0 and towards at index 1, and driving
            // on the right inverts both.
            bool isAway = true;
            bool CurrentBusFlow = true;
            bool OtherBusFlow;
            for (int i = iSection - 1; i >= 0; i--)
            {
                if (this[i].Type == RouteSectionData.RouteSectionType.BusLane || this[i].Type == RouteSectionData.RouteSectionType.Carriageway)
                {
                    CurrentBusFlow = IsTravelDirectionAway(i, this[i].Type);
                    break;
                }
            }

            OtherBusFlow = false;
            for (int i = 0; i <= Math.Min(iSection - 1, this.Count - 1); i++)
            {
                if (this[i].Type == this[iSection].Type)
                {
                    isAway = !isAway;
                    OtherBusFlow = true;
                }
            }
            if (OtherBusFlow == false)
            {
                isAway = CurrentBusFlow;
            }
            if (this.isDrivingOnLeft == false)
            {
                isAway = !isAway;
            }
            return isAway;
        }

        /// <summary>
        /// Explicit diagonal settings win; otherwise the nearest traffic section (shared,
        /// carriageway or bus lane) on each side decides. With neither, the answer is
        /// isDrivingOnLeft. With only a later one, it is that section's travel direction, and
        /// whenever an earlier one exists it is the inverse of the earlier section's direction.
        /// Out-of-range indices give true.
        /// </summary>
        public bool IsParkingDirectionBackward(int iSection)
        {
            if (iSection >= this.Count || iSection < 0) return true;

            if (this[iSection].ParkingDirection == RouteSectionData.ParkingDirectionType.ForwardDiagonal)
            {
                return false;
            }
            else if (this[iSection].ParkingDirection == RouteSectionData.ParkingDirectionType.BackwardDiagonal)
            {
                return true;
            }

            int iCarriageFromIndex = -1;
            int iCarriageToIndex = -1;
            for (int i = iSection - 1; i >= 0; i--)
            {
                if (this[i].Type == RouteSectionData.RouteSectionType.Shared || this[i].Type == RouteSectionData.RouteSectionType.Carriageway || this[i].Type == RouteSectionData.RouteSectionType.BusLane)
                {
                    iCarriageFromIndex = i;
                    break;
                }
            }

            for (int i = iSection + 1; i <= this.Count - 1; i++)
            {
                if (this[i].Type == RouteSectionData.RouteSectionType.Shared || this[i].Type == RouteSectionData.RouteSectionType.Carriageway || this[i].Type == RouteSectionData.RouteSectionType.BusLane)
                {
                    iCarriageToIndex = i;
                    break;
                }
            }

            if (iCarriageFromIndex == -1 && iCarriageToIndex == -1)
            {
                return this.isDrivingOnLeft;
            }
            else if (iCarriageFromIndex == -1)
            {
                return IsTravelDirectionAway(iCarriageToIndex);
            }
            else if (iCarriageToIndex == -1)
            {
                return !IsTravelDirectionAway(iCarriageFromIndex);
            }
            else if (iCarriageFromIndex == iCarriageToIndex)
            {
                bool FirstAway;
                bool SecondAway;
                FirstAway = IsTravelDirectionAway(iCarriageFromIndex);
                SecondAway = IsTravelDirectionAway(iCarriageToIndex);
                if (FirstAway != SecondAway)
                {
                    return !FirstAway;
                }
                else
                {
                    return this.isDrivingOnLeft;
                }
            }
            else if (iCarriageFromIndex < iCarriageToIndex)
            {
                return !IsTravelDirectionAway(iCarriageFromIndex);
            }
            else
            {
                return IsTravelDirectionAway(iCarriageToIndex);
            }
        }

        /// <summary>
        /// Distances from the outer edge of the left building for the cross-section: left building
        /// depth plus offset, then the section widths before the index (XBarLeft) or up to and
        /// including it (XBarRight). Depth 10, offset 2 and widths 2 and 6 give XBarLeft(1) 14 and
        /// XBarRight(1) 20.
        /// </summary>
        public float XBarLeft(int SectionIndex)
        {
            float x = this.leftSide.statBuildingDepth + this.leftSide.buildingOffset;
            for (int i = 0; i <= SectionIndex - 1; i++)
            {

                x += this[i].Width;
            }
            return x;
        }
        public float XBarRight(int SectionIndex)
        {
            float x = this.leftSide.statBuildingDepth + this.leftSide.buildingOffset;
            for (int i = 0; i <= SectionIndex; i++)
            {

                x += this[i].Width;
            }
            return x;
        }

        /// <summary>
        /// Full width from the left building edge to the right building edge. With no sections,
        /// XBarRight(-1) adds no widths.
        /// </summary>
        public float TotalWidth()
        {
            return this.XBarRight(this.Count - 1) + this.rightSide.statBuildingDepth + this.rightSide.buildingOffset;
        }

        /// <summary>
        /// Only Carriageway sections count; bus lanes, parking and shared sections are left out.
        /// </summary>
        public double GetCarriagewayWidth()
        {
            double Width = 0;
            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (this[i].Type == RouteSectionData.RouteSectionType.Carriageway)
                {
                    Width = Width + this[i].Width;
                }
            }

            return Width;
        }

        /// <summary>
        /// Sets each item's statsTotalValue. A Fixed item takes ValueFixed; a Per item takes
        /// ValuePer times an amount, which is AreaTotal for GFA and 0 for Unit. Income items are
        /// negated, so a GFA item of 50 with AreaTotal 200 gives 10000, or -10000 as income.
        /// AreaTotal is the value left by the last GenerateAttributes run.
        /// </summary>
        public void SetCostsValues()
        {
            double tmpValue;
            double tmpValueSign;
            double tmpAmount;
            for (int i = 0; i <= this.CostsValues.Count - 1; i++)
            {
                tmpValue = 0;
                tmpValueSign = 1;
                if (this.CostsValues[i].Type == TorraVia.DataStructures.Appraisal.CostValueItemData.ItemTypes.Income)
                {
                    tmpValueSign = -1;
                }
                if (this.CostsValues[i].ValueType == TorraVia.DataStructures.Appraisal.CostValueItemData.ItemValueTypes.Fixed)
                {
                    tmpValue = this.CostsValues[i].ValueFixed;
                }
                if (this.CostsValues[i].ValueType == TorraVia.DataStructures.Appraisal.CostValueItemData.ItemValueTypes.Per)
                {
                    tmpAmount = 0;
                    if (this.CostsValues[i].ValuePerType == TorraVia.DataStructures.Appraisal.CostValueItemData.PerTypes.GFA)
                    {
                        tmpAmount = this.AreaTotal;
                    }
                    if (this.CostsValues[i].ValuePerType == TorraVia.DataStructures.Appraisal.CostValueItemData.PerTypes.Unit)
                    {
                        tmpAmount = 0;
                    }
                    tmpValue = this.CostsValues[i].ValuePer * tmpAmount;
                }

                tmpValue = tmpValue * tmpValueSign;
                this.CostsValues[i].statsTotalValue = tmpValue;
            }
        }

        /// <summary>
        /// Linear scan over the sections; an empty route gives false.
        /// </summary>
        public bool RouteSectionIDExists(long ID)
        {
            foreach (RouteSectionData tmpRouteSectionData in this)
            {
                if (ID == tmpRouteSectionData.ID) return true;
            }
            return false;
        }

        /// <summary>
        /// Draws candidate IDs in [0, 1000000000) from a generator seeded with the tick count,
        /// trying up to 101 times for one that no section of this route uses. If every try
        /// collides, the last candidate is returned as it is. Uniqueness is checked within this
        /// route only.
        /// </summary>
        public long NewRouteSectionID()
        {
            System.Random RandomGenerator = new System.Random(Environment.TickCount);
            long tmpID = 0;
            for (int i = 0; i <= 100; i++)
            {
                tmpID = (int)(1000000000 * RandomGenerator.NextDouble());
                if (RouteSectionIDExists(tmpID) == false) break;
            }
            return tmpID;
        }

        /// <summary>
        /// Returns the first section with the ID, or null when none has it.
        /// </summary>
        public RouteSectionData GetRouteSectionFromID(long ID)
        {
            foreach (RouteSectionData tmpRouteSectionData in this)
            {
                if (ID == tmpRouteSectionData.ID) return tmpRouteSectionData;
            }
            return null;
        }

        //Returns the index of the section from its ID
        public int GetIndexFromID(long ID)
        {
            // The first match wins, and -1 means absent, which Add uses to tell that an ID is
            // free.
            for (int i = 0; i <= this.Count - 1; i++)
            {
                if (this[i].ID == ID)
                {
                    return i;
                }
            }
            return -1;
        }

        public void Save(System.Xml.XmlTextWriter writer)
        {
            this.Save(writer, "RouteData");
        }

        /// <summary>
        /// Writes one element named Title. The route's own attributes come first, because an
        /// XmlWriter cannot add attributes to an element once content has been written. Nested Save
        /// calls follow for the movement, the three cost collections, each section, both sides, the
        /// four corners and the custom variables. Length is computed from the current positions,
        /// not taken from the Length field.
        /// </summary>
        public void Save(System.Xml.XmlTextWriter writer, string Title)
        {
            writer.WriteStartElement(Title);
            //RouteParameters
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("Notes", this.Notes);
            writer.WriteAttributeString("GroupID", this.GroupID.ToString());
            writer.WriteAttributeString("PhaseID", this.PhaseID.ToString());
            writer.WriteAttributeString("Type", this.Type);
            writer.WriteAttributeString("ID", this.ID.ToString());
            writer.WriteAttributeString("fromNodeID", this.fromNodeID.ToString());
            writer.WriteAttributeString("toNodeID", this.toNodeID.ToString());
            writer.WriteAttributeString("TaperLengthFromInput", this.TaperLengthFromInput.ToString());
            writer.WriteAttributeString("TaperLengthToInput", this.TaperLengthToInput.ToString());
            writer.WriteAttributeString("Orientation", this.Orientation.ToString());
            writer.WriteAttributeString("Length", SharpDX.Vector3.Subtract(this.toPosition, this.fromPosition).Length().ToString());
            writer.WriteAttributeString("isDrivingOnLeft", this.isDrivingOnLeft.ToString());
            writer.WriteAttributeString("ShowTitle", this.ShowTitle.ToString());
            writer.WriteAttributeString("ShowCrossSection", this.ShowCrossSection.ToString());
            writer.WriteAttributeString("ShowRuler", this.ShowRuler.ToString());
            writer.WriteAttributeString("ShowTopDown", this.ShowTopDown.ToString());
            writer.WriteAttributeString("ShowScale", this.ShowScale.ToString());
            writer.WriteAttributeString("ShowPedestrians", this.ShowPedestrians.ToString());
            writer.WriteAttributeString("ShowVehicles", this.ShowVehicles.ToString());
            writer.WriteAttributeString("ShowTrees", this.ShowTrees.ToString());
            writer.WriteAttributeString("ShowTreesShaded", this.ShowTreesShaded.ToString());
            // Building name, depth and height are written for both sides, but from these
            // attributes Load reads back only the offsets, colours, shadings, block IDs and
            // entrance values.
            writer.WriteAttributeString("LeftBuildingName", this.leftSide.statBuildingName.ToString());
            writer.WriteAttributeString("LeftBuildingDepth", this.leftSide.statBuildingDepth.ToString());
            writer.WriteAttributeString("LeftBuildingHeight", this.leftSide.statBuildingHeight.ToString());
            writer.WriteAttributeString("LeftBuildingOffset", this.leftSide.buildingOffset.ToString());
            writer.WriteAttributeString("LeftBuildingColor", this.leftSide.buildingColor.ToArgb().ToString());
            writer.WriteAttributeString("LeftBuildingShading", this.leftSide.buildingShading);
            writer.WriteAttributeString("LeftBlockID", this.leftSide.blockID.ToString());

            writer.WriteAttributeString("RightBuildingName", this.rightSide.statBuildingName.ToString());
            writer.WriteAttributeString("RightBuildingOffset", this.rightSide.buildingOffset.ToString());
            writer.WriteAttributeString("RightBuildingHeight", this.rightSide.statBuildingHeight.ToString());
            writer.WriteAttributeString("RightBuildingDepth", this.rightSide.statBuildingDepth.ToString());
            writer.WriteAttributeString("RightBuildingColor", this.rightSide.buildingColor.ToArgb().ToString());
            writer.WriteAttributeString("RightBuildingShading", this.rightSide.buildingShading);
            writer.WriteAttributeString("RightBlockID", this.rightSide.blockID.ToString());
            writer.WriteAttributeString("LeftEntrances", this.leftSide.entrances.ToString());
            writer.WriteAttributeString("isLeftEntranceTotal", this.leftSide.isEntranceTotal.ToString());
            writer.WriteAttributeString("RightEntrances", this.rightSide.entrances.ToString());
            writer.WriteAttributeString("isRightEntranceTotal", this.rightSide.isEntranceTotal.ToString());
            writer.WriteAttributeString("UnitsPerEntrance", this.UnitsPerEntrance.ToString());
            this.Movement.Save(writer);
            this.CostsValues.Save(writer);
            this.DefaultCostsValues.Save(writer, "DefaultCostsValues");
            this.StreetscapeCostsValues.Save(writer, "StreetscapeCostsValues");
            for (int i = 0; i <= this.Count - 1; i++)
            {
                this[i].Save(writer);
            }

            //Save LeftSide
            leftSide.Save("LeftSide", writer);
            rightSide.Save("RightSide", writer);

            //Save Route Corners
            this.CornerLeftFrom.Save(writer, "CornerLeftFrom");
            this.CornerRightFrom.Save(writer, "CornerRightFrom");
            this.CornerLeftTo.Save(writer, "CornerLeftTo");
            this.CornerRightTo.Save(writer, "CornerRightTo");

            this.CustomVariables.Save(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the current element's attributes, then walks its subtree for sections, corners,
        /// sides and collections. Sections are appended through Add, so missing or duplicate IDs
        /// are renumbered. Each parse is guarded: a missing attribute yields null, Parse throws on
        /// it, and the catch sets a default.
        /// </summary>
        public void Load(System.Xml.XmlReader reader)
        {
            // Clear removes the sections only; Width and Height keep their values until Add runs
            // for the first loaded section.
            this.Clear();

            //Load RouteParameters
            this.Name = reader["Name"];
            if (this.Name == null)
            {
                this.Name = "";
            }
            this.Notes = reader["Notes"];
            if (this.Notes == null)
            {
                this.Notes = "";
            }
            try
            {
                this.GroupID = long.Parse(reader["GroupID"]);
            }
            catch
            {
                this.GroupID = -1;
            }
            try
            {
                this.PhaseID = long.Parse(reader["PhaseID"]);
            }
            catch
            {
                this.PhaseID = -1;
            }
            this.Type = reader["Type"];
            if (this.Type == null)
            {
                this.Type = "";
            }
            try
            {
                this.ID = long.Parse(reader["ID"]);
            }
            catch
            {
                this.ID = 0;
            }
            try
            {
                this.fromNodeID = long.Parse(reader["fromNodeID"]);
            }
            catch
            {
                this.fromNodeID = 0;
            }
            try
            {
                this.toNodeID = long.Parse(reader["toNodeID"]);
            }
            catch
            {
                this.toNodeID = 0;
            }
            // Load defaults differ from the field initialisers in places: the taper inputs fall
            // back to 0 rather than 1, and ShowRuler and ShowScale fall back to true rather than
            // false.
            try
            {
                this.TaperLengthFromInput = float.Parse(reader["TaperLengthFromInput"]);
            }
            catch
            {
                this.TaperLengthFromInput = 0;
            }
            try
            {
                this.TaperLengthToInput = float.Parse(reader["TaperLengthToInput"]);
            }
            catch
            {
                this.TaperLengthToInput = 0;
            }
            try
            {
                this.Orientation = float.Parse(reader["Orientation"]);
            }
            catch
            {
                this.Orientation = 180;
            }
            try
            {
                this.Length = float.Parse(reader["Length"]);
            }
            catch
            {
                this.Length = 0;
            }
            try
            {
                this.isDrivingOnLeft = bool.Parse(reader["isDrivingOnLeft"]);
            }
            catch
            {
                this.isDrivingOnLeft = true;
            }
            try
            {
                this.ShowTitle = bool.Parse(reader["ShowTitle"]);
            }
            catch
            {
                this.ShowTitle = true;
            }
            try
            {
                this.ShowCrossSection = bool.Parse(reader["ShowCrossSection"]);
            }
            catch
            {
                this.ShowCrossSection = true;
            }
            try
            {
                this.ShowRuler = bool.Parse(reader["ShowRuler"]);
            }
            catch
            {
                this.ShowRuler = true;
            }
            try
            {
                this.ShowTopDown = bool.Parse(reader["ShowTopDown"]);
            }
            catch
            {
                this.ShowTopDown = true;
            }
            try
            {
                this.ShowScale = bool.Parse(reader["ShowScale"]);
            }
            catch
            {
                this.ShowScale = true;
            }
            try
            {
                this.ShowPedestrians = bool.Parse(reader["ShowPedestrians"]);
            }
            catch
            {
                this.ShowPedestrians = true;
            }
            try
            {
                this.ShowVehicles = bool.Parse(reader["ShowVehicles"]);
            }
            catch
            {
                this.ShowVehicles = true;
            }
            try
            {
                this.ShowTrees = bool.Parse(reader["ShowTrees"]);
            }
            catch
            {
                this.ShowTrees = true;
            }
            try
            {
                this.ShowTreesShaded = bool.Parse(reader["ShowTreesShaded"]);
            }
            catch
            {
                this.ShowTreesShaded = false;
            }
            try
            {
                this.leftSide.buildingOffset = float.Parse(reader["LeftBuildingOffset"]);
            }
            catch
            {
                this.leftSide.buildingOffset = 0;
            }
            try
            {
                // Save stores colours as ARGB integers, and Color.FromArgb restores them; an empty
                // or missing shading becomes "Solid".
                this.leftSide.buildingColor = System.Drawing.Color.FromArgb(int.Parse(reader["LeftBuildingColor"]));
            }
            catch
            {
                this.leftSide.buildingColor = System.Drawing.Color.White;
            }
            this.leftSide.buildingShading = reader["LeftBuildingShading"];
            if (this.leftSide.buildingShading == "" || this.leftSide.buildingShading == null)
            {
                this.leftSide.buildingShading = "Solid";
            }
            if (this.rightSide.statBuildingName == null)
            {
                this.rightSide.statBuildingName = "";
            }
            try
            {
                this.rightSide.buildingOffset = float.Parse(reader["RightBuildingOffset"]);
            }
            catch
            {
                this.rightSide.buildingOffset = 0;
            }
            try
            {
                this.rightSide.buildingColor = System.Drawing.Color.FromArgb(int.Parse(reader["RightBuildingColor"]));
            }
            catch
            {
                this.rightSide.buildingColor = System.Drawing.Color.White;
            }
            this.rightSide.buildingShading = reader["RightBuildingShading"];
            if (this.rightSide.buildingShading == "" || this.rightSide.buildingShading == null)
            {
                this.rightSide.buildingShading = "Solid";
            }
            try
            {
                this.leftSide.entrances = float.Parse(reader["LeftEntrances"]);
            }
            catch
            {
                this.leftSide.entrances = 0;
            }
            try
            {
                this.leftSide.isEntranceTotal = bool.Parse(reader["isLeftEntranceTotal"]);
            }
            catch
            {
                this.leftSide.isEntranceTotal = true;
            }
            try
            {
                this.rightSide.entrances = float.Parse(reader["RightEntrances"]);
            }
            catch
            {
                this.rightSide.entrances = 0;
            }
            try
            {
                this.rightSide.isEntranceTotal = bool.Parse(reader["isRightEntranceTotal"]);
            }
            catch
            {
                this.rightSide.isEntranceTotal = true;
            }
            try
            {
                this.UnitsPerEntrance = float.Parse(reader["UnitsPerEntrance"]);
            }
            catch
            {
                this.UnitsPerEntrance = 0;
            }
            try
            {
                this.leftSide.blockID = long.Parse(reader["LeftBlockID"]);
            }
            catch
            {
                this.leftSide.blockID = -1;
            }
            try
            {
                this.rightSide.blockID = long.Parse(reader["RightBlockID"]);
            }
            catch
            {
                this.rightSide.blockID = -1;
            }
            // Movement reads from the route element itself, before the reader is narrowed to the
            // subtree.
            this.Movement.Load(reader);

            TorraVia.DataStructures.Routes.RouteSectionData LoadingRouteSectionData = null;

            // ReadSubtree limits the loop to this element and its descendants, and the first Read
            // lands on the route element itself, which matches no case. Corner elements replace
            // the corner objects, while the cost collections, custom variables and sides load into
            // their existing objects. Unknown element names are skipped.
            reader = reader.ReadSubtree();
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "RouteSectionData":
                            LoadingRouteSectionData = new TorraVia.DataStructures.Routes.RouteSectionData();
                            LoadingRouteSectionData.Load(reader);

                            this.Add(LoadingRouteSectionData);
                            break;
                        case "CornerLeftFrom":
                            this.CornerLeftFrom = new TorraVia.DataStructures.Corners.CornerData();
                            this.CornerLeftFrom.Load(reader);
                            break;
                        case "CornerRightFrom":
                            this.CornerRightFrom = new TorraVia.DataStructures.Corners.CornerData();
                            this.CornerRightFrom.Load(reader);
                            break;
                        case "CornerLeftTo":
                            this.CornerLeftTo = new TorraVia.DataStructures.Corners.CornerData();
                            this.CornerLeftTo.Load(reader);
                            break;
                        case "CornerRightTo":
                            this.CornerRightTo = new TorraVia.DataStructures.Corners.CornerData();
                            this.CornerRightTo.Load(reader);
                            break;
                        case "StreetscapeCostsValues":
                            this.StreetscapeCostsValues.Load(reader);
                            break;
                        case "CostValueItemCollectionData":
                            this.CostsValues.Load(reader);
                            break;
                        case "DefaultCostsValues":
                            this.DefaultCostsValues.Load(reader);
                            break;
                        case "CustomVariableDataCollection":
                            this.CustomVariables.Load(reader);
                            break;
                        case "LeftSide":
                            this.leftSide.Load(reader);
                            break;
                        case "RightSide":
                            this.rightSide.Load(reader);
                            break;
                        default:
                            break;
                    }

                }
            }
        }
    }
}
