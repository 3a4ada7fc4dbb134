/*
 * Describes one liveability distance target, a kind of place that dwellings should be near, and
 * measures how far dwellings are from matching targets in a MainDataStructure scene. A target is a
 * built-in amenity, a land use, an open-space type, a custom land use or a city item mesh.
 * GetDwellingDistance turns it into one of the weighted or single-position searches. Each weighted
 * search runs the matching per-position minimum search for every dwelling centroid, sums the
 * distances weighted by dwelling counts, and reports the largest nearest distance it reached.
 * Further statics count dwellings within a radius and weight parking spaces by proximity, with
 * Centroids and NDwellings as parallel lists. Labels convert to and from strings, and the settings
 * persist as attributes of one XML element.
 */
using TorraVia.DataStructures.Blocks;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TorraVia.Utils;
using System.Xml;
using TorraVia.PluginManager;

namespace TorraVia.DataStructures.Liveability
{
    /// <summary>
    /// Holds one target and its limits. The static methods read the scene only through
    /// MainDataStructure and the target only through their LiveabilityDistanceData argument, so
    /// they use no instance state.
    /// </summary>
    public class LiveabilityDistanceData
    {
        /// <summary>
        /// Built-in amenity kinds. SetTypeDescriptionFromString visits them by casting the indices
        /// 0 to count-1, so it reaches only members whose values fall in that range.
        /// GetDwellingDistance maps each kind to a land-use or open-space search.
        /// </summary>
        public enum DefaultTargetTypes { GeneralStore = 0, Supermarket, Playground, PostOffice, Bank, Pharmacy, PrimarySchool, 
            MedicalCentre, LeisureFacility, LocalMeetingPlace, PublicHouse, PublicPark, Creche, Religious };
        /// <summary>
        /// Its meaning depends on TargetType: a use-type name for LandUse, a mesh name for
        /// CityItem, an open-space label or "Any" for OpenSpace, and a fallback name for
        /// CustomLandUse when TargetID is not in the library. No code here reads it for DefaultType
        /// targets.
        /// </summary>
        public string TargetName = "";
        /// <summary>
        /// Chooses which of DefaultTargetType, TargetName and TargetID describe the target, and
        /// which search GetDwellingDistance runs.
        /// </summary>
        public enum TargetTypes { DefaultType, LandUse, OpenSpace, CustomLandUse, CityItem };
        public TargetTypes TargetType;
        /// <summary>
        /// Read only when TargetType is DefaultType; it is still saved and copied otherwise.
        /// </summary>
        public DefaultTargetTypes DefaultTargetType;
        /// <summary>
        /// Library ID of a custom land use. SetTypeDescriptionFromString sets it to -1 for every
        /// other kind of target.
        /// </summary>
        public long TargetID;
        /// <summary>
        /// Both limits are only copied, saved and loaded in this class; no computation here reads
        /// them.
        /// </summary>
        public double AverageDistanceLimit;
        public double MaxDistanceLimit;
        /// <summary>
        /// Copy does not copy the stat fields, Save does not write them, and nothing in this class
        /// assigns them.
        /// </summary>
        public double statAverageDistance;
        public double statMaxDistance;

        /// <summary>
        /// Gives the display label used by GetTypeDescription. SetTypeDescriptionFromString matches
        /// these labels exactly, so changing one alters which strings parse back to a default type.
        /// </summary>
        public static string DefaultTargetTypesToString(LiveabilityDistanceData.DefaultTargetTypes t)
        {
            switch (t)
            {
                case DefaultTargetTypes.GeneralStore:
                    return "General/Convenience Store";
                case DefaultTargetTypes.Supermarket:
                    return "Supermarket";
                case DefaultTargetTypes.Playground:
                    return "Playground";
                case DefaultTargetTypes.PostOffice:
                    return "Post Office";
                case DefaultTargetTypes.Bank:
                    return "Bank";
                case DefaultTargetTypes.Pharmacy:
                    return "Pharmacy";
                case DefaultTargetTypes.PrimarySchool:
                    return "Primary School";
                case DefaultTargetTypes.MedicalCentre:
                    return "Medical Centre";
                case DefaultTargetTypes.LeisureFacility:
                    return "Leisure Facility";
                case DefaultTargetTypes.LocalMeetingPlace:
                    return "Local Meeting Place";
                case DefaultTargetTypes.PublicHouse:
                    return "Public House";
                case DefaultTargetTypes.PublicPark:
                    return "Public Park";
                case DefaultTargetTypes.Creche:
                    return "Creche/Nursery";
                case DefaultTargetTypes.Religious:
                    return "Place of Religious Worship";
            }
            // Reached only for a value outside the named members, which gives an empty label.
            return "";
        }

        /// <summary>
        /// Builds a label whose prefix encodes the target kind. For example, CityItem with
        /// TargetName "Kiosk" gives "City Item: Kiosk". SetTypeDescriptionFromString reads the
        /// prefixes back.
        /// </summary>
        public string GetTypeDescription()
        {
            if (TargetType == TargetTypes.DefaultType)
            {
                return DefaultTargetTypesToString(DefaultTargetType);
            }
            else if (TargetType == TargetTypes.CityItem)
            {
                return "City Item: " + TargetName;
            }
            else if (TargetType == TargetTypes.LandUse)
            {
                return "Land Use: " + TargetName;
            }
            else if (TargetType == TargetTypes.OpenSpace)
            {
                return "Open Space: " + TargetName;
            }
            else if (TargetType == TargetTypes.CustomLandUse)
            {
                // The library name for TargetID takes priority over TargetName. TargetName is used
                // only when the ID is not in the library.
                CustomLandUsesLibraryData.CustomLandUseData c = CustomLandUsesLibraryData.Instance.GetLandUseFromID(TargetID);
                if (c != null)
                {
                    return "Custom Land Use: " + c.Name;
                }
                return "Custom Land Use: " + TargetName;
            }
            // Only a TargetType outside the named members gets here.
            return "";
        }

        /// <summary>
        /// Parses a label made by GetTypeDescription back into the target fields. Default labels
        /// are tried first. A string that matches nothing leaves every field unchanged.
        /// </summary>
        public void SetTypeDescriptionFromString(string s)
        {
            // Each index is cast to the enum and its label is compared exactly, including case and
            // spacing. For example, "Post Office" sets DefaultType with PostOffice.
            for (int i = 0; i <= Enum.GetNames(typeof(DefaultTargetTypes)).Length - 1; i++)
            {
                if (DefaultTargetTypesToString((DefaultTargetTypes)i) == s)
                {
                    // TargetID -1 marks that no custom land use ID applies.
                    TargetType = TargetTypes.DefaultType;
                    DefaultTargetType = (DefaultTargetTypes)i;
                    TargetID = -1;
                    return;
                }
            }
            // IndexOf(...) == 0 is a prefix test. Each Substring count equals the length of its
            // prefix, so "City Item: Kiosk" leaves TargetName "Kiosk".
            if (s.IndexOf("City Item: ") == 0)
            {
                TargetType = TargetTypes.CityItem;
                TargetName = s.Substring(11);
                TargetID = -1;
                return;
            }
            if (s.IndexOf("Open Space: ") == 0)
            {
                TargetType = TargetTypes.OpenSpace;
                TargetName = s.Substring(12);
                TargetID = -1;
                return;
            }
            // This check comes before the custom prefix without conflict, because "Custom Land
            // Use: ..." does not start with "Land Use: " and so has no match at index 0.
            if (s.IndexOf("Land Use: ") == 0)
            {
                TargetType = TargetTypes.LandUse;
                TargetName = s.Substring(10);
                TargetID = -1;
                return;
            }
            // Strips the 17-character prefix, then scans the library for the first entry with
            // exactly that name to recover its ID. If no entry matches, TargetType and TargetName
            // change but TargetID keeps its earlier value.
            if (s.IndexOf("Custom Land Use: ") == 0)
            {
                TargetType = TargetTypes.CustomLandUse;
                TargetName = s.Substring(17);
                foreach (CustomLandUsesLibraryData.CustomLandUseData clud in CustomLandUsesLibraryData.Instance.Values)
                {
                    if (clud.Name == TargetName)
                    {
                        TargetID = clud.ID;
                        return;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Copies the target description and both limits into an existing instance. The destination
        /// keeps its own stat fields.
        /// </summary>
        public static void Copy(LiveabilityDistanceData fromLiveabilityDistanceData, LiveabilityDistanceData toLiveabilityDistanceData)
        {
            toLiveabilityDistanceData.TargetType = fromLiveabilityDistanceData.TargetType;
            toLiveabilityDistanceData.DefaultTargetType = fromLiveabilityDistanceData.DefaultTargetType;
            toLiveabilityDistanceData.TargetName = fromLiveabilityDistanceData.TargetName;
            toLiveabilityDistanceData.TargetID = fromLiveabilityDistanceData.TargetID;
            toLiveabilityDistanceData.AverageDistanceLimit = fromLiveabilityDistanceData.AverageDistanceLimit;
            toLiveabilityDistanceData.MaxDistanceLimit = fromLiveabilityDistanceData.MaxDistanceLimit;
        }

        /// <summary>
        /// Shorthand that applies no D1 subtype filter and discards the maximum distance.
        /// </summary>
        public static double GetWeightedDistanceToLandUse(MainDataStructure mainData, List<Vector3> Centroids, List<double> NDwellings,
                                                          FloorData.UseTypes[] LandUses, FloorData.RetailTypes RetailSubType, bool HasEmergencyDept, double[] RouteParkingSpaces)
        {
            double maxDistance;
            return GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, LandUses, RetailSubType, FloorData.OtherD1Types.None, HasEmergencyDept, RouteParkingSpaces, out maxDistance);
        }

        /// <summary>
        /// Adds NDwellings[i] times each centroid's nearest matching distance and skips centroids
        /// with no match (double.MaxValue). It returns the weighted sum and does not divide by the
        /// dwelling total. Example: 10 dwellings at 100 and 5 at 200 give 2000 with MaxDistance
        /// 200. If the second centroid finds nothing, the results are 1000 and 100. NDwellings
        /// needs an entry for every centroid index.
        /// </summary>
        public static double GetWeightedDistanceToLandUse(MainDataStructure mainData, List<Vector3> Centroids, List<double> NDwellings,
                                                          FloorData.UseTypes[] LandUses, FloorData.RetailTypes RetailSubType, FloorData.OtherD1Types D1Subtype,
                                                          bool HasEmergencyDept, double[] RouteParkingSpaces, out double MaxDistance)
        {
            // Both results start at 0, so an empty Centroids list returns 0 and MaxDistance 0.
            MaxDistance = 0;
            double returnvalue = 0;
            double maxdist = 0;

            double distTo, maxDist;
            double minDist = double.MaxValue;

            for (int i = 0; i <= Centroids.Count - 1; i++)
            {
                distTo = GetMinDistanceToLandUse(mainData, Centroids[i], LandUses, RetailSubType, D1Subtype, HasEmergencyDept, RouteParkingSpaces, out maxDist);
                // This running maximum of each centroid's farthest target is overwritten after the
                // loop, so MaxDistance ends as the largest nearest distance instead.
                MaxDistance = Math.Max(MaxDistance, maxDist);
                minDist = Math.Min(minDist, distTo);
                // double.MaxValue marks a centroid with no match. Adding it would swamp the sum,
                // so it is left out of both the sum and the maximum.
                if (distTo != double.MaxValue)
                {
                    returnvalue += NDwellings[i] * distTo;
                    maxdist = Math.Max(maxdist, distTo);
                }
            }
            // Largest nearest distance among centroids that reached a target; 0 when none did.
            MaxDistance = maxdist;
            return returnvalue;
        }

        /// <summary>
        /// Returns the distance from Position to the closest target that passes every filter, or
        /// double.MaxValue if none does; MaxDistance gets the farthest such target. RetailSubType
        /// None accepts any retail type, the D1 subtype applies only to D1Other uses, and
        /// HasEmergencyDept requires that flag. Floors flagged as custom land uses are skipped in
        /// block and city item data.
        /// </summary>
        public static double GetMinDistanceToLandUse(MainDataStructure mainData, Vector3 Position, FloorData.UseTypes[] LandUses, FloorData.RetailTypes RetailSubType,
                                                      FloorData.OtherD1Types D1Subtype, bool HasEmergencyDept, double[] RouteParkingSpaces, out double MaxDistance)
        {
            double minDist = double.MaxValue;
            FloorData aFloor;
            MaxDistance = 0;
            double distTo;

            // Every block is scanned on every call, so the cost grows with blocks, floors,
            // sub-floors and requested uses, and the weighted callers repeat it for each centroid.
            for (int j = 0; j < mainData.Blocks.Count; j++)
            {
                if (mainData.Blocks[j].Type == BlockData.BlockTypes.Building || mainData.Blocks[j].Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    // Floor indices run from -NumberOfBasements to NumberOfFloors - 1, so
                    // basements are searched too. For example, 2 basements and 5 floors give k
                    // from -2 to 4.
                    for (int k = -mainData.Blocks[j].NumberOfBasements; k <= mainData.Blocks[j].NumberOfFloors - 1; k++)
                    {
                        aFloor = mainData.Blocks[j].GetIndexedFloorData(k);
                        // A subdivided floor is measured to each subdivision's roof polygon. An
                        // undivided floor uses the whole block outline.
                        if (aFloor.Subdivs.Count >= 1)
                        {
                            for (int l = 0; l < aFloor.Subdivs.Count; l++)
                            {
                                foreach (FloorData aSubFloor in aFloor.Subdivs[l].Data.mixedUseFloors)
                                    for (int m = 0; m < LandUses.Length; m++)
                                        if (LandUses[m] == aSubFloor.Use && !aSubFloor.isCustomLandUse)
                                            if (RetailSubType == FloorData.RetailTypes.None || RetailSubType == aSubFloor.RetailType)
                                                if (LandUses[m] != FloorData.UseTypes.D1Other || D1Subtype == FloorData.OtherD1Types.None || aSubFloor.OtherD1Type == D1Subtype)
                                                    if (!HasEmergencyDept || aSubFloor.isHealthEmergencyDepartment)
                                                    {
                                                        distTo = Distances.PointToPolygonDistance2D(Position, aFloor.Subdivs[l].RoofPolygon);
                                                        minDist = Math.Min(minDist, distTo);
                                                        MaxDistance = Math.Max(MaxDistance, distTo);
                                                        // Leaves only the loop over LandUses, so one
                                                        // sub-floor counts once even when several requested
                                                        // uses match it. Later sub-floors and subdivisions
                                                        // are still measured.
                                                        break;
                                                    }
                            }
                        }
                        else
                        {
                            // The D1 and retail tests appear in swapped order here. All tests must
                            // pass, so the outcome is the same. Every matching undivided floor of
                            // a block gives the same outline distance.
                            foreach (FloorData aSubFloor in aFloor.mixedUseFloors)
                                for (int m = 0; m < LandUses.Length; m++)
                                    if (LandUses[m] == aSubFloor.Use && !aSubFloor.isCustomLandUse)
                                        if (LandUses[m] != FloorData.UseTypes.D1Other || D1Subtype == FloorData.OtherD1Types.None || aSubFloor.OtherD1Type == D1Subtype)
                                            if (RetailSubType == FloorData.RetailTypes.None || RetailSubType == aSubFloor.RetailType)
                                                if (!HasEmergencyDept || aSubFloor.isHealthEmergencyDepartment)
                                                {
                                                    distTo = Distances.PointToPolygonDistance2D(Position, mainData.Blocks[j].OutsideCornerPoints);
                                                    minDist = Math.Min(minDist, distTo);
                                                    MaxDistance = Math.Max(MaxDistance, distTo);
                                                    break;
                                                }
                        }
                    }
                }
                // Mixed blocks keep their uses in MixedUseFloorData and are measured to the block
                // outline.
                if (mainData.Blocks[j].Type == BlockData.BlockTypes.Mixed)
                {
                    for (int l = 0; l < mainData.Blocks[j].MixedUseFloorData.Count; l++)
                        for (int m = 0; m <= LandUses.Length - 1; m++)
                            if (LandUses[m] == mainData.Blocks[j].MixedUseFloorData[l].Use && !mainData.Blocks[j].MixedUseFloorData[l].isCustomLandUse)
                                if (LandUses[m] != FloorData.UseTypes.D1Other || D1Subtype == FloorData.OtherD1Types.None || mainData.Blocks[j].MixedUseFloorData[l].OtherD1Type == D1Subtype)
                                    if (RetailSubType == FloorData.RetailTypes.None || RetailSubType == mainData.Blocks[j].MixedUseFloorData[l].RetailType)
                                        if (!HasEmergencyDept || mainData.Blocks[j].MixedUseFloorData[l].isHealthEmergencyDepartment)
                                        {
                                            distTo = Distances.PointToPolygonDistance2D(Position, mainData.Blocks[j].OutsideCornerPoints);
                                            minDist = Math.Min(minDist, distTo);
                                            MaxDistance = Math.Max(MaxDistance, distTo);
                                            break;
                                        }
                }
                // Floors of perimeter terraced blocks are not inspected. Such a block counts
                // whenever C3Residential is among the requested uses.
                if (mainData.Blocks[j].Type == BlockData.BlockTypes.PerimeterTerraced)
                {
                    for (int m = 0; m <= LandUses.Length - 1; m++)
                        if (LandUses[m] == FloorData.UseTypes.C3Residential)
                        {
                            distTo = Distances.PointToPolygonDistance2D(Position, mainData.Blocks[j].OutsideCornerPoints);
                            minDist = Math.Min(minDist, distTo);
                            MaxDistance = Math.Max(MaxDistance, distTo);
                            break;
                        }
                }
                // Car park open spaces count only when CarPark is the sole requested use, so a
                // list that includes CarPark with other uses skips them.
                if (LandUses.Length == 1 && LandUses[0] == FloorData.UseTypes.CarPark && mainData.Blocks[j].Type == BlockData.BlockTypes.OpenSpace && mainData.Blocks[j].OpenSpaceType == BlockData.OpenSpaceTypes.CarPark)
                {
                    distTo = Distances.PointToPolygonDistance2D(Position, mainData.Blocks[j].OutsideCornerPoints);
                    minDist = Math.Min(minDist, distTo);
                    MaxDistance = Math.Max(MaxDistance, distTo);
                }
            }

            // City items are matched on the uses in their block data but measured to the item
            // position with Vector3.Distance, which includes height, unlike the 2D polygon
            // distances above.
            for (int j = 0; j <= mainData.CityItems.Count - 1; j++)
                for (int k = 0; k <= mainData.CityItems[j].CityItemBlockData.MixedUseFloorData.Count - 1; k++)
                    for (int m = 0; m <= LandUses.Length - 1; m++)
                        if (LandUses[m] == mainData.CityItems[j].CityItemBlockData.MixedUseFloorData[k].Use && !mainData.CityItems[j].CityItemBlockData.MixedUseFloorData[k].isCustomLandUse)
                            if (LandUses[m] != FloorData.UseTypes.D1Other || D1Subtype == FloorData.OtherD1Types.None || mainData.CityItems[j].CityItemBlockData.MixedUseFloorData[k].OtherD1Type == D1Subtype)
                                if (RetailSubType == FloorData.RetailTypes.None || RetailSubType == mainData.CityItems[j].CityItemBlockData.MixedUseFloorData[k].RetailType)
                                    if (!HasEmergencyDept || mainData.CityItems[j].CityItemBlockData.MixedUseFloorData[k].isHealthEmergencyDepartment)
                                    {
                                        distTo = Vector3.Distance(Position, mainData.CityItems[j].Position);
                                        minDist = Math.Min(minDist, distTo);
                                        MaxDistance = Math.Max(MaxDistance, distTo);
                                        break;
                                    }

            // Route parking follows the same sole-CarPark rule and is skipped when
            // RouteParkingSpaces is null. The array is indexed by route, and only routes with a
            // positive count are measured to their segment.
            if (LandUses.Length == 1 && LandUses[0] == FloorData.UseTypes.CarPark && RouteParkingSpaces != null)
            {
                for (int j = 0; j <= mainData.Routes.Count - 1; j++)
                {
                    if (RouteParkingSpaces[j] > 0)
                    {
                        distTo = Distances.PointToLineSegmentDistance(Position, mainData.Routes[j].fromPosition, mainData.Routes[j].toPosition);
                        minDist = Math.Min(minDist, distTo);
                        MaxDistance = Math.Max(MaxDistance, distTo);
                    }
                }
            }
            // double.MaxValue here means no target passed the filters. The weighted callers test
            // for it before weighting.
            return minDist;
        }

        /// <summary>
        /// Applies the same weighting as GetWeightedDistanceToLandUse to one custom land use ID.
        /// For example, dwellings 4 and 6 at nearest distances 50 and 80 give 4 × 50 + 6 × 80 = 680
        /// and MaxDistance 80.
        /// </summary>
        public static double GetWeightedDistanceToCustomLandUse(MainDataStructure mainData, List<Vector3> Centroids, List<double> NDwellings, long CustomLandUseID, out double MaxDistance)
        {
            MaxDistance = 0;
            double returnvalue = 0;
            double minDist, distTo, maxDist;
            double maxDist2 = 0;

            minDist = double.MaxValue;
            for (int i = 0; i < Centroids.Count; i++)
            {
                distTo = GetMinDistanceToCustomLandUse(mainData, Centroids[i], CustomLandUseID, out maxDist);
                // This interim maximum can hold double.MaxValue for an unreachable centroid. It is
                // replaced by maxDist2 after the loop, which ignores unreachable centroids.
                MaxDistance = Math.Max(MaxDistance, distTo);
                minDist = Math.Min(minDist, distTo);
                if (distTo != double.MaxValue)
                {
                    returnvalue += NDwellings[i] * distTo;
                    maxDist2 = Math.Max(maxDist2, distTo);
                }
            }
            MaxDistance = maxDist2;
            return returnvalue;
        }

        /// <summary>
        /// Returns the nearest distance to any block or city item with a custom-use entry for
        /// CustomLandUseID, or double.MaxValue if none exists. Building floors come from
        /// GetAllFloorsAndSubdivisions and are always measured to the block outline. Perimeter
        /// terraced and car park blocks are not considered.
        /// </summary>
        public static double GetMinDistanceToCustomLandUse(MainDataStructure mainData, Vector3 Position, long CustomLandUseID, out double MaxDistance)
        {
            MaxDistance = 0;
            double minDist = double.MaxValue;
            double distTo2;
            for (int i = 0; i < mainData.Blocks.Count; i++)
            {
                if (mainData.Blocks[i].Type == BlockData.BlockTypes.Building || mainData.Blocks[i].Type == BlockData.BlockTypes.PerimeterMixedUse)
                {
                    // A match on each of several floors measures the same outline again, which
                    // leaves the minimum unchanged.
                    List<FloorData> fl = new List<FloorData>(mainData.Blocks[i].GetAllFloorsAndSubdivisions());
                    foreach (FloorData fd in fl)
                        foreach (FloorData fld in fd.mixedUseFloors)
                        {
                            if (fld.isCustomLandUse && fld.CustomLandUseID == CustomLandUseID)
                            {
                                // A position within 0.1 units of the block centroid in plan
                                // (squared length under 0.01) counts as distance 0. Otherwise the
                                // outline distance is used.
                                if (Distances.LengthSquared2D(Position - mainData.Blocks[i].Centroid) < 0.01)
                                    distTo2 = 0.0;
                                else
                                    distTo2 = Distances.PointToPolygonDistance2D(Position, mainData.Blocks[i].OutsideCornerPoints);

                                minDist = Math.Min(minDist, distTo2);
                                MaxDistance = Math.Max(MaxDistance, distTo2);
                                // Exits only the scan of this floor's entries; the other floors of
                                // the block are still checked.
                                break;
                            }
                        }
                }
                else
                {
                    // Of the remaining block types, only Mixed blocks are searched.
                    if (mainData.Blocks[i].Type == BlockData.BlockTypes.Mixed)
                    {
                        for (int j = 0; j <= mainData.Blocks[i].MixedUseFloorData.Count - 1; j++)
                        {
                            if (mainData.Blocks[i].MixedUseFloorData[j].isCustomLandUse && mainData.Blocks[i].MixedUseFloorData[j].CustomLandUseID == CustomLandUseID)
                            {
                                if (Distances.LengthSquared2D(Position - mainData.Blocks[i].Centroid) < 0.01)
                                    distTo2 = 0.0;
                                else
                                    distTo2 = Distances.PointToPolygonDistance2D(Position, mainData.Blocks[i].OutsideCornerPoints);

                                minDist = Math.Min(minDist, distTo2);
                                MaxDistance = Math.Max(MaxDistance, distTo2);
                                break;
                            }
                        }
                    }
                }
            }
            // City items use full 3D distance to their position and have no centroid shortcut.
            for (int i = 0; i < mainData.CityItems.Count; i++)
            {
                for (int j = 0; j <= mainData.CityItems[i].CityItemBlockData.MixedUseFloorData.Count - 1; j++)
                {
                    if (mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].isCustomLandUse && mainData.CityItems[i].CityItemBlockData.MixedUseFloorData[j].CustomLandUseID == CustomLandUseID)
                    {
                        distTo2 = Vector3.Distance(Position, mainData.CityItems[i].Position);
                        minDist = Math.Min(minDist, distTo2);
                        MaxDistance = Math.Max(MaxDistance, distTo2);
                        break;
                    }
                }
            }
            // double.MaxValue when no block or city item carries this ID.
            return minDist;
        }

        /// <summary>
        /// Computes a weighted sum over centroids of the distance to the nearest open space of the
        /// given type, or of any type when isAny is true. Unreachable centroids are skipped, and
        /// MaxDistance ends as the largest reachable nearest distance.
        /// </summary>
        public static double GetWeightedDistanceToOpenSpace(MainDataStructure mainData, List<Vector3> Centroids, List<double> NDwellings, BlockData.OpenSpaceTypes OpenSpaceType, bool isAny, out double MaxDistance)
        {
            double returnvalue = 0;
            MaxDistance = 0;
            double minDist, distTo, maxDist, maxDist2;
            maxDist2 = 0;

            minDist = double.MaxValue;
            for (int i = 0; i < Centroids.Count; i++)
            {
                distTo = GetMinDistanceToOpenSpace(mainData, Centroids[i], OpenSpaceType, isAny, out maxDist);
                // Overwritten after the loop by maxDist2.
                MaxDistance = Math.Max(MaxDistance, maxDist);
                minDist = Math.Min(minDist, distTo);
                if (distTo != double.MaxValue)
                {
                    returnvalue += NDwellings[i] * distTo;
                    maxDist2 = Math.Max(maxDist2, distTo);
                }
            }
            MaxDistance = maxDist2;
            return returnvalue;
        }

        /// <summary>
        /// Only OpenSpace blocks count. With isAny set, OpenSpaceType is ignored. Returns
        /// double.MaxValue when no block qualifies.
        /// </summary>
        public static double GetMinDistanceToOpenSpace(MainDataStructure mainData, Vector3 Position, BlockData.OpenSpaceTypes OpenSpaceType, bool isAny, out double MaxDistance)
        {
            MaxDistance = 0;
            double minDist = double.MaxValue;
            double distTo;
            for (int j = 0; j < mainData.Blocks.Count; j++)
            {
                if (mainData.Blocks[j].Type == BlockData.BlockTypes.OpenSpace)
                {
                    if (isAny || mainData.Blocks[j].OpenSpaceType == OpenSpaceType)
                    {
                        distTo = Distances.PointToPolygonDistance2D(Position, mainData.Blocks[j].OutsideCornerPoints);
                        minDist = Math.Min(minDist, distTo);
                        MaxDistance = Math.Max(MaxDistance, distTo);
                    }
                }
            }
            return minDist;
        }

        /// <summary>
        /// Computes a weighted sum over centroids of the distance to the nearest city item whose
        /// mesh name equals CityItemMeshName, skipping centroids with none.
        /// </summary>
        public static double GetWeightedDistanceToCityItem(MainDataStructure mainData, List<Vector3> Centroids, List<double> NDwellings, string CityItemMeshName, out double MaxDistance)
        {
            double returnvalue = 0;
            MaxDistance = 0;
            double minDist, distTo, maxDist;
            double maxdist2 = 0;

            minDist = double.MaxValue;
            for (int i = 0; i < Centroids.Count; i++)
            {
                distTo = GetMinDistanceToCityItem(mainData, Centroids[i], CityItemMeshName, out maxDist);
                // This interim maximum is replaced by maxdist2 after the loop, so unreachable
                // centroids do not affect the final value.
                MaxDistance = Math.Max(MaxDistance, distTo);
                minDist = Math.Min(minDist, distTo);
                if (distTo != double.MaxValue)
                {
                    returnvalue += NDwellings[i] * distTo;
                    maxdist2 = Math.Max(maxdist2, distTo);
                }
            }
            MaxDistance = maxdist2;
            return returnvalue;
        }

        /// <summary>
        /// Matches items by mesh name and by the predefined-shape flag, then measures plan distance
        /// to the item position rather than to an outline.
        /// </summary>
        public static double GetMinDistanceToCityItem(MainDataStructure mainData, Vector3 Position, string CityItemMeshName, out double MaxDistance)
        {
            MaxDistance = 0;
            double minDist = double.MaxValue;
            double distTo;
            // Asking for the predefined-shape name selects only predefined items, and any other
            // name selects only mesh items, so an item counts only if its flag agrees with the
            // name asked for.
            bool isPredefinedShape = CityItemMeshName == RouteObjects.CityItemData.PREDEFINED_SHAPE_NAME ? true : false;

            for (int i = 0; i < mainData.CityItems.Count; i++)
                if (mainData.CityItems[i].isPredefinedShape == isPredefinedShape && CityItemMeshName == mainData.CityItems[i].GetMeshDataName(mainData))
                {
                    // Length2D of the difference ignores height, unlike the 3D distance to city
                    // items in the land-use searches.
                    distTo = Distances.Length2D(Position - mainData.CityItems[i].Position);
                    minDist = Math.Min(minDist, distTo);
                    MaxDistance = Math.Max(MaxDistance, distTo);
                }
            return minDist;
        }

        /// <summary>
        /// Resolves a target to a search and returns the weighted distance sum in AverageDistance
        /// and the worst nearest distance in MaxDistance. Both stay 0 when the target cannot be
        /// resolved, for example an unknown open-space label or a missing custom land use.
        /// TargetType holds a single value, so only one branch below applies.
        /// </summary>
        public static void GetDwellingDistance(MainDataStructure mainData, LiveabilityDistanceData aLiveabilityDistanceData, List<Vector3> Centroids, List<double> NDwellings, out double AverageDistance, out double MaxDistance)
        {
            AverageDistance = 0;
            MaxDistance = 0;

            if (aLiveabilityDistanceData.TargetType == LiveabilityDistanceData.TargetTypes.DefaultType)
            {

                // The shop-like defaults search A1, A2 and A3 uses narrowed by RetailTypes. The
                // other cases replace this array.
                FloorData.UseTypes[] landuses = new FloorData.UseTypes[3] { FloorData.UseTypes.A1Retail, FloorData.UseTypes.A2Retail, FloorData.UseTypes.A3Retail };

                switch (aLiveabilityDistanceData.DefaultTargetType)
                {
                    case LiveabilityDistanceData.DefaultTargetTypes.GeneralStore:
                        // GeneralStore, Supermarket, PostOffice, Bank and Pharmacy differ only in
                        // the RetailTypes filter over the same A1–A3 list.
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.General, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Supermarket:
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.Supermarket, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Playground:
                        // Playground and PublicPark are open-space block types rather than floor
                        // uses.
                        AverageDistance = GetWeightedDistanceToOpenSpace(mainData, Centroids, NDwellings, BlockData.OpenSpaceTypes.Playground, false, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.PostOffice:
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.PostOffice, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Bank:
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.Bank, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Pharmacy:
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.Pharmacy, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.PrimarySchool:
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.D1School };
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.MedicalCentre:
                        // Either use counts as a medical centre, and the nearest of both kinds is
                        // taken.
                        landuses = new FloorData.UseTypes[2] { FloorData.UseTypes.D1Health, FloorData.UseTypes.C2ResidentialHealth};
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.LeisureFacility:
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.D2Leisure };
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.LocalMeetingPlace:
                        // LocalMeetingPlace, Creche and Religious all search D1Other and differ
                        // only in the D1 subtype passed (PublicHall, Creche, PlaceOfWorship).
                        // GetMinDistanceToLandUse applies it because D1Other is the requested use.
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.D1Other };
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.PublicHall, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.PublicHouse:
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.A4Retail };
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.PublicPark:
                        AverageDistance = GetWeightedDistanceToOpenSpace(mainData, Centroids, NDwellings, BlockData.OpenSpaceTypes.Park, false, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Creche:
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.D1Other };
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.Creche, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Religious:
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.D1Other };
                        AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.PlaceOfWorship, false, null, out MaxDistance);
                        break;
                }
            }
            // These are separate ifs, but each tests a different TargetType value, so none runs
            // for a default target.
            if (aLiveabilityDistanceData.TargetType == LiveabilityDistanceData.TargetTypes.LandUse)
            {
                // FloorData.StringToUseType converts TargetName into a use type. No retail or D1
                // filter is applied.
                FloorData.UseTypes[] landuses = new FloorData.UseTypes[1] { FloorData.StringToUseType(aLiveabilityDistanceData.TargetName) };
                AverageDistance = GetWeightedDistanceToLandUse(mainData, Centroids, NDwellings, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.None, false, null, out MaxDistance);
            }
            if (aLiveabilityDistanceData.TargetType == LiveabilityDistanceData.TargetTypes.CityItem)
            {
                // TargetName is used as the mesh name.
                AverageDistance = GetWeightedDistanceToCityItem(mainData, Centroids, NDwellings, aLiveabilityDistanceData.TargetName, out MaxDistance);
            }
            if (aLiveabilityDistanceData.TargetType == LiveabilityDistanceData.TargetTypes.OpenSpace)
            {
                // After trimming, only an exact, case-sensitive "Any" searches every open space.
                // The Other type passed is ignored because isAny is true.
                if (aLiveabilityDistanceData.TargetName.Trim() == "Any")
                {
                    AverageDistance = GetWeightedDistanceToOpenSpace(mainData, Centroids, NDwellings, BlockData.OpenSpaceTypes.Other, true, out MaxDistance);
                }
                else
                {
                    // Compares named types trimmed and case-insensitively against
                    // OpenSpaceTypeToString for each index cast to the enum. For example, " park "
                    // would match a type labelled "Park". With no match, both outputs stay 0.
                    for (int i = 0; i < Enum.GetNames(typeof(BlockData.OpenSpaceTypes)).Length; i++)
                    {
                        BlockData.OpenSpaceTypes t = (BlockData.OpenSpaceTypes)i;
                        if (BlockData.OpenSpaceTypeToString(t).Trim().ToLower() == aLiveabilityDistanceData.TargetName.Trim().ToLower())
                        {
                            AverageDistance = GetWeightedDistanceToOpenSpace(mainData, Centroids, NDwellings, t, false, out MaxDistance);
                            break;
                        }
                    }
                }
            }
            if (aLiveabilityDistanceData.TargetType == TargetTypes.CustomLandUse)
            {
                // Tries the stored ID first. If the library lacks it, the first entry whose name
                // equals the trimmed TargetName is used. If neither resolves, the outputs stay 0.
                CustomLandUsesLibraryData.CustomLandUseData c = CustomLandUsesLibraryData.Instance.GetLandUseFromID(aLiveabilityDistanceData.TargetID);
                if (c != null)
                {
                    // Returns at once so the name fallback is not tried.
                    AverageDistance = GetWeightedDistanceToCustomLandUse(mainData, Centroids, NDwellings, aLiveabilityDistanceData.TargetID, out MaxDistance);
                    return;
                }
                else
                {
                    // Names are compared exactly and case-sensitively with the trimmed TargetName.
                    foreach (CustomLandUsesLibraryData.CustomLandUseData clud in CustomLandUsesLibraryData.Instance.Values)
                        if (clud.Name == aLiveabilityDistanceData.TargetName.Trim())
                        {
                            AverageDistance = GetWeightedDistanceToCustomLandUse(mainData, Centroids, NDwellings, clud.ID, out MaxDistance);
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Single-position counterpart of the method above, with the same resolution rules. It
        /// returns the nearest matching distance from Position and sets MaxDistance to the farthest
        /// matching target. It gives 0 for an unresolved target and double.MaxValue for a resolved
        /// target that has no match in the scene.
        /// </summary>
        public static double GetDwellingDistance(MainDataStructure mainData, LiveabilityDistanceData aLiveabilityDistanceData, Vector3 Position, out double MaxDistance)
        {
            double returnvalue = 0;
            MaxDistance = 0;
            if (aLiveabilityDistanceData.TargetType == LiveabilityDistanceData.TargetTypes.DefaultType)
            {

                // The use lists and subtypes match the weighted version case by case.
                FloorData.UseTypes[] landuses = new FloorData.UseTypes[3] { FloorData.UseTypes.A1Retail, FloorData.UseTypes.A2Retail, FloorData.UseTypes.A3Retail };

                switch (aLiveabilityDistanceData.DefaultTargetType)
                {
                    case LiveabilityDistanceData.DefaultTargetTypes.GeneralStore:
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.General, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Supermarket:
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.Supermarket, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Playground:
                        returnvalue = GetMinDistanceToOpenSpace(mainData, Position, BlockData.OpenSpaceTypes.Playground, false, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.PostOffice:
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.PostOffice, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Bank:
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.Bank, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Pharmacy:
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.Pharmacy, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.PrimarySchool:
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.D1School };
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.MedicalCentre:
                        landuses = new FloorData.UseTypes[2] { FloorData.UseTypes.D1Health, FloorData.UseTypes.C2ResidentialHealth };
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.LeisureFacility:
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.D2Leisure };
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.LocalMeetingPlace:
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.D1Other };
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.PublicHall, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.PublicHouse:
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.A4Retail };
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.None, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.PublicPark:
                        returnvalue = GetMinDistanceToOpenSpace(mainData, Position, BlockData.OpenSpaceTypes.Park, false, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Creche:
                          landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.D1Other };
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.Creche, false, null, out MaxDistance);
                        break;

                    case LiveabilityDistanceData.DefaultTargetTypes.Religious:
                        landuses = new FloorData.UseTypes[1] { FloorData.UseTypes.D1Other };
                        returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.PlaceOfWorship, false, null, out MaxDistance);
                        break;
                }
            }
            // Land use, city item and open space targets are converted as in the weighted version.
            if (aLiveabilityDistanceData.TargetType == LiveabilityDistanceData.TargetTypes.LandUse)
            {
                FloorData.UseTypes[] landuses = new FloorData.UseTypes[1] { FloorData.StringToUseType(aLiveabilityDistanceData.TargetName) };
                returnvalue = GetMinDistanceToLandUse(mainData, Position, landuses, FloorData.RetailTypes.None, FloorData.OtherD1Types.None, false, null, out MaxDistance);
            }
            if (aLiveabilityDistanceData.TargetType == LiveabilityDistanceData.TargetTypes.CityItem)
            {
                returnvalue = GetMinDistanceToCityItem(mainData, Position, aLiveabilityDistanceData.TargetName, out MaxDistance);
            }
            if (aLiveabilityDistanceData.TargetType == LiveabilityDistanceData.TargetTypes.OpenSpace)
            {
                if (aLiveabilityDistanceData.TargetName.Trim() == "Any")
                {
                    // isAny makes the Other type irrelevant.
                    returnvalue = GetMinDistanceToOpenSpace(mainData, Position, BlockData.OpenSpaceTypes.Other, true, out MaxDistance);
                }
                else
                {
                    for (int i = 0; i < Enum.GetNames(typeof(BlockData.OpenSpaceTypes)).Length; i++)
                    {
                        BlockData.OpenSpaceTypes t = (BlockData.OpenSpaceTypes)i;
                        if (BlockData.OpenSpaceTypeToString(t).Trim().ToLower() == aLiveabilityDistanceData.TargetName.Trim().ToLower())
                        {
                            returnvalue = GetMinDistanceToOpenSpace(mainData, Position, t, false, out MaxDistance);
                            break;
                        }
                    }
                }
            }
            if (aLiveabilityDistanceData.TargetType == TargetTypes.CustomLandUse)
            {
                // Tries the ID first, then the name. On a name match, the loop breaks and control
                // reaches the shared return.
                CustomLandUsesLibraryData.CustomLandUseData c = CustomLandUsesLibraryData.Instance.GetLandUseFromID(aLiveabilityDistanceData.TargetID);
                if (c != null)
                {
                    returnvalue = GetMinDistanceToCustomLandUse(mainData, Position, aLiveabilityDistanceData.TargetID, out MaxDistance);
                    return returnvalue;
                }
                else
                {
                    foreach (CustomLandUsesLibraryData.CustomLandUseData clud in CustomLandUsesLibraryData.Instance.Values)
                        if (clud.Name == aLiveabilityDistanceData.TargetName.Trim())
                        {
                            returnvalue = GetMinDistanceToCustomLandUse(mainData, Position, clud.ID, out MaxDistance);
                            break;
                        }
                }
            }
            // 0 when no branch ran or the target did not resolve.
            return returnvalue;
        }

        /// <summary>
        /// Counts dwellings whose centroid lies within Distance (inclusive) of its nearest matching
        /// target. Example: Distance 400 with 20 dwellings nearest at 300 and 10 at 500 gives 20.
        /// Compared with GetMinDistanceToLandUse, custom-use flags, D1 subtypes and emergency flags
        /// are not checked, and perimeter terraced blocks are not considered.
        /// </summary>
        public static double GetDwellingNumberWithinDistanceToLandUse(double Distance, MainDataStructure mainData, List<Vector3> Centroids, List<double> NDwellings, 
                                                                FloorData.UseTypes[] LandUses, FloorData.RetailTypes RetailSubType, double[] RouteParkingSpaces)
        {
            double returnvalue = 0;
            double minDist;
            FloorData aFloor;

            for (int i = 0; i < Centroids.Count; i++)
            {
                // Reset for each centroid so each dwelling group is judged by its own nearest
                // target.
                minDist = double.MaxValue;
                for (int j = 0; j < mainData.Blocks.Count; j++)
                {
                    if (mainData.Blocks[j].Type == BlockData.BlockTypes.Building || mainData.Blocks[j].Type == BlockData.BlockTypes.PerimeterMixedUse)
                    {
                        // Same floor range as GetMinDistanceToLandUse, written with <
                        // NumberOfFloors.
                        for (int k = -mainData.Blocks[j].NumberOfBasements; k < mainData.Blocks[j].NumberOfFloors; k++)
                        {
                            aFloor = mainData.Blocks[j].GetIndexedFloorData(k);
                            if (aFloor.Subdivs.Count >= 1)
                            {
                                for (int l = 0; l < aFloor.Subdivs.Count; l++)
                                {
                                    // Only Use and RetailType are compared; isCustomLandUse is not
                                    // checked here.
                                    foreach (FloorData aSubFloor in aFloor.Subdivs[l].Data.mixedUseFloors)
                                        for (int m = 0; m < LandUses.Length; m++)
                                            if (LandUses[m] == aSubFloor.Use)
                                                if (RetailSubType == FloorData.RetailTypes.None || RetailSubType == aSubFloor.RetailType)
                                                {
                                                    minDist = Math.Min(minDist, Distances.PointToPolygonDistance2D(Centroids[i], aFloor.Subdivs[l].RoofPolygon));
                                                    break;
                                                }
                                }
                            }
                            else
                            {
                                foreach (FloorData aSubFloor in aFloor.mixedUseFloors)
                                    for (int m = 0; m < LandUses.Length; m++)
                                        if (LandUses[m] == aSubFloor.Use)
                                            if (RetailSubType == FloorData.RetailTypes.None || RetailSubType == aSubFloor.RetailType)
                                            {
                                                minDist = Math.Min(minDist, Distances.PointToPolygonDistance2D(Centroids[i], mainData.Blocks[j].OutsideCornerPoints));
                                                break;
                                            }
                            }
                        }
                    }
                    if (mainData.Blocks[j].Type == BlockData.BlockTypes.Mixed)
                    {
                        for (int k = 0; k < mainData.Blocks[j].MixedUseFloorData.Count; k++)
                            for (int m = 0; m <= LandUses.Length - 1; m++)
                                if (LandUses[m] == mainData.Blocks[j].MixedUseFloorData[k].Use)
                                    if (RetailSubType == FloorData.RetailTypes.None || RetailSubType == mainData.Blocks[j].MixedUseFloorData[k].RetailType)
                                    {
                                        minDist = Math.Min(minDist, Distances.PointToPolygonDistance2D(Centroids[i], mainData.Blocks[j].OutsideCornerPoints));
                                        break;
                                    }
                    }
                    // Car park open spaces again count only when CarPark is the sole requested
                    // use.
                    if (LandUses.Length == 1 && LandUses[0] == FloorData.UseTypes.CarPark && mainData.Blocks[j].Type == BlockData.BlockTypes.OpenSpace && mainData.Blocks[j].OpenSpaceType == BlockData.OpenSpaceTypes.CarPark)
                    {
                        minDist = Math.Min(minDist, Distances.PointToPolygonDistance2D(Centroids[i], mainData.Blocks[j].OutsideCornerPoints));
                    }
                }
                for (int j = 0; j < mainData.CityItems.Count; j++)
                    for (int k = 0; k < mainData.CityItems[j].CityItemBlockData.MixedUseFloorData.Count; k++)
                        for (int m = 0; m < LandUses.Length; m++)
                            if (LandUses[m] == mainData.CityItems[j].CityItemBlockData.MixedUseFloorData[k].Use)
                                if (RetailSubType == FloorData.RetailTypes.None || RetailSubType == mainData.CityItems[j].CityItemBlockData.MixedUseFloorData[k].RetailType)
                                {
                                    // City items are measured to the outline of their block data
                                    // here, not to their position.
                                    minDist = Math.Min(minDist, Distances.PointToPolygonDistance2D(Centroids[i], mainData.CityItems[j].CityItemBlockData.OutsideCornerPoints));
                                    break;
                                }

                // Under the sole-CarPark rule, RouteParkingSpaces is indexed for every route, so
                // it must then be non-null with one entry per route.
                if (LandUses.Length == 1 && LandUses[0] == FloorData.UseTypes.CarPark)
                {
                    for (int j = 0; j < mainData.Routes.Count; j++)
                        if (RouteParkingSpaces[j] > 0)
                            minDist = Math.Min(minDist, Distances.PointToLineSegmentDistance(Centroids[i], mainData.Routes[j].fromPosition, mainData.Routes[j].toPosition));
                }

                // A centroid with no target keeps double.MaxValue and is not counted unless
                // Distance is itself double.MaxValue.
                if (minDist <= Distance)
                    returnvalue += NDwellings[i];
            }
            return returnvalue;
        }

        /// <summary>
        /// Counts dwellings whose centroid is within Distance in plan of a city item. Items are
        /// matched on isPredefinedShape, isMeshEmbedded and MeshID rather than on mesh name.
        /// </summary>
        public static double GetDwellingNumberWithinDistanceToCityItem(double Distance, MainDataStructure mainData, List<Vector3> Centroids, List<double> NDwellings,
                                                                bool isPredefinedShape, bool isMeshEmbedded, long MeshID)
        {
            double returnvalue = 0;
            for (int i = 0; i <= Centroids.Count - 1; i++)
            {
                double minDist = double.MaxValue;
                for (int j = 0; j < mainData.CityItems.Count; j++)
                    if (mainData.CityItems[j].isPredefinedShape == isPredefinedShape && mainData.CityItems[j].isMeshEmbedded == isMeshEmbedded && mainData.CityItems[j].MeshID == MeshID)
                        minDist = Math.Min(minDist, Distances.Length2D(Centroids[i] - mainData.CityItems[j].Position));

                // Inclusive test. A centroid with no matching item keeps double.MaxValue and is
                // not counted.
                if (minDist <= Distance)
                    returnvalue += NDwellings[i];
            }

            return returnvalue;
        }

        /// <summary>
        /// Sums NDwellings[i] times the parking spaces of every car park within Distance of each
        /// centroid, using a strict &lt; test unlike the inclusive counts above. Every car park in
        /// range contributes, not only the nearest, so the result grows with both dwellings and
        /// nearby capacity.
        /// </summary>
        public static double ReturnWeightedNumberOfParkingSpacesWithinRadius(double Distance, MainDataStructure mainData, List<Vector3> Centroids, List<double> NDwellings, double[] RouteParkingSpaces)
        {
            double returnvalue = 0;

            for (int i = 0; i < Centroids.Count; i++)
            {
                for (int j = 0; j < mainData.Blocks.Count; j++)
                {
                    if (mainData.Blocks[j].Type == BlockData.BlockTypes.Building || mainData.Blocks[j].Type == BlockData.BlockTypes.PerimeterMixedUse)
                    {
                        // Basement floors are included, as in the distance searches.
                        for (int k = -mainData.Blocks[j].NumberOfBasements; k <= mainData.Blocks[j].NumberOfFloors - 1; k++)
                        {
                            FloorData aFloor = mainData.Blocks[j].GetIndexedFloorData(k);
                            if (aFloor.Subdivs.Count >= 1)
                            {
                                for (int l = 0; l < aFloor.Subdivs.Count; l++)
                                {
                                    // Each CarPark entry in a subdivision adds the whole
                                    // subdivision's GetCarParkSpaces count once.
                                    foreach (FloorData aSubFloor in aFloor.Subdivs[l].Data.mixedUseFloors)
                                        if (aSubFloor.Use == FloorData.UseTypes.CarPark)
                                            if (Distances.PointToPolygonDistance2D(Centroids[i], aFloor.Subdivs[l].RoofPolygon) < Distance)
                                                returnvalue += NDwellings[i] * aFloor.Subdivs[l].Data.GetCarParkSpaces(mainData.Blocks[j],mainData.Defaults);
                                }
                            }
                            else
                            {
                                // Each CarPark entry on an undivided floor adds the floor's own
                                // GetCarParkSpaces count, measured to the block outline.
                                foreach (FloorData aSubFloor in aFloor.mixedUseFloors)
                                    if (aSubFloor.Use == FloorData.UseTypes.CarPark)
                                        if (Distances.PointToPolygonDistance2D(Centroids[i], mainData.Blocks[j].OutsideCornerPoints) < Distance)
                                            returnvalue += NDwellings[i] * aFloor.GetCarParkSpaces(mainData.Blocks[j], mainData.Defaults);
                            }
                        }
                    }
                    // Mixed blocks add the spaces of each CarPark entry in MixedUseFloorData,
                    // measured to the block outline.
                    if (mainData.Blocks[j].Type == BlockData.BlockTypes.Mixed)
                    {
                        for (int k = 0; k <= mainData.Blocks[j].MixedUseFloorData.Count - 1; k++)
                            if (mainData.Blocks[j].MixedUseFloorData[k].Use == FloorData.UseTypes.CarPark)
                                if (Distances.PointToPolygonDistance2D(Centroids[i], mainData.Blocks[j].OutsideCornerPoints) < Distance)
                                    returnvalue += NDwellings[i] * mainData.Blocks[j].MixedUseFloorData[k].GetCarParkSpaces(mainData.Blocks[j], mainData.Defaults);
                    }
                    // Car park open spaces contribute the block's GetNumberOfParkingSpaces, with
                    // no sole-CarPark rule since no use list is involved.
                    if (mainData.Blocks[j].Type == BlockData.BlockTypes.OpenSpace && mainData.Blocks[j].OpenSpaceType == BlockData.OpenSpaceTypes.CarPark)
                        if (Distances.PointToPolygonDistance2D(Centroids[i], mainData.Blocks[j].OutsideCornerPoints) < Distance)
                            returnvalue += NDwellings[i] * mainData.Blocks[j].GetNumberOfParkingSpaces(mainData.Defaults);
                }

                // City items are measured to their block data outline, and each CarPark entry adds
                // its own spaces.
                for (int j = 0; j <= mainData.CityItems.Count - 1; j++)
                    for (int k = 0; k <= mainData.CityItems[j].CityItemBlockData.MixedUseFloorData.Count - 1; k++)
                        if (mainData.CityItems[j].CityItemBlockData.MixedUseFloorData[k].Use == FloorData.UseTypes.CarPark)
                            if (Distances.PointToPolygonDistance2D(Centroids[i], mainData.CityItems[j].CityItemBlockData.OutsideCornerPoints) < Distance)
                                returnvalue += NDwellings[i] * mainData.CityItems[j].CityItemBlockData.MixedUseFloorData[k].GetCarParkSpaces(mainData.CityItems[j].CityItemBlockData, mainData.Defaults);

                // Route parking counts in proportion to the part of the segment within Distance.
                // For example, 5 dwellings, a route with 20 spaces and 40% of its length in range
                // add 5 × 20 × 0.4 = 40. RouteParkingSpaces must be non-null and cover every route
                // index.
                for (int j = 0; j <= mainData.Routes.Count - 1; j++)
                {
                    if (RouteParkingSpaces[j] > 0)
                        returnvalue += NDwellings[i] * RouteParkingSpaces[j] * Distances.GetProportionOfLineSegmentWithin2DDistanceOfPoint(Centroids[i], mainData.Routes[j].fromPosition, mainData.Routes[j].toPosition, (float)Distance);
                }
            }
            
            // The result is a sum of dwellings times spaces and is not divided by the dwelling
            // total here.
            return returnvalue;
        }

        public void Save(XmlTextWriter writer)
        {
            // Writes under the default element name.
            Save(writer, "LiveabilityDistanceData");
        }

        /// <summary>
        /// Writes one element with the target and limits as attributes. The stat fields are not
        /// saved.
        /// </summary>
        public void Save(XmlTextWriter writer, string NodeName)
        {
            writer.WriteStartElement(NodeName);
            // Enums are written by member name, which Load matches by exact string comparison.
            writer.WriteAttributeString("TargetType", Enum.GetName(typeof(TargetTypes), TargetType));
            writer.WriteAttributeString("DefaultTargetType", Enum.GetName(typeof(DefaultTargetTypes), DefaultTargetType));
            writer.WriteAttributeString("TargetName", TargetName);
            writer.WriteAttributeString("TargetID", TargetID.ToString());
            // double.ToString uses the current culture's number format, as does double.Parse in
            // Load.
            writer.WriteAttributeString("AverageDistanceLimit", AverageDistanceLimit.ToString());
            writer.WriteAttributeString("MaxDistanceLimit", MaxDistanceLimit.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads attributes from the reader's current element. An enum attribute that is missing or
        /// names no member leaves that field unchanged.
        /// </summary>
        public void Load(XmlReader reader)
        {
            for (int i = 0; i <= Enum.GetNames(typeof(TargetTypes)).Length - 1; i++)
            {
                // A value written by Save loads back only while the member keeps that exact name.
                if (Enum.GetName(typeof(TargetTypes), (TargetTypes)i) == reader["TargetType"])
                {
                    TargetType = (TargetTypes)i;
                    break;
                }
            }
            for (int i = 0; i <= Enum.GetNames(typeof(DefaultTargetTypes)).Length - 1; i++)
            {
                if (Enum.GetName(typeof(DefaultTargetTypes), (DefaultTargetTypes)i) == reader["DefaultTargetType"])
                {
                    DefaultTargetType = (DefaultTargetTypes)i;
                    break;
                }
            }
            // A missing TargetName attribute gives null. It is replaced by an empty string because
            // later Trim calls and label building would otherwise meet null.
            TargetName = reader["TargetName"];
            if (TargetName == null)
                TargetName = "";
            // The three numbers parse in order inside one try. The first missing or malformed
            // value throws (long.Parse(null) throws ArgumentNullException); the exception is
            // swallowed, and that field and every later one keep their earlier values. For
            // example, a missing TargetID means neither limit is read.
            try {
                TargetID = long.Parse(reader["TargetID"]);
                AverageDistanceLimit = double.Parse(reader["AverageDistanceLimit"]);
                MaxDistanceLimit = double.Parse(reader["MaxDistanceLimit"]);
            } catch {}
        }
    }
}
