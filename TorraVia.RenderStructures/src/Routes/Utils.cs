/*
 * Builds vertex data for a route's static geometry from one RouteData and its four CornerData
 * corners: curb corners, road-surface corner fans, end pieces, the sloped central strip, inner and
 * outer side walls, outer corner walls and inner corner strings. Each public method writes through
 * FloatToByteConverter.WritePositionNormalTexturedVertex at consecutive indices, starting from an
 * index the caller supplies. It then reports where it stopped, either by returning the next free
 * index or by returning a triangle count and giving the next index as an out parameter, so callers
 * chain writers by passing that index on. A negative colour index selects texture coordinates;
 * otherwise U holds the colour index and V holds a 0-to-1 ramp.
 */
using System;
using TorraVia.DataStructures.Corners;
using TorraVia.DataStructures.Routes;
using TorraVia.RenderStructures.Utils;
using TorraVia.Utils;

using SharpDX;

namespace TorraVia.RenderStructures.Routes
{
    /// <summary>
    /// A class of static geometry writers with no fields, so nothing is shared between calls. The
    /// only coupling between methods is the vertex index each caller passes from one call to the
    /// next, and the converter each call writes through.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Outputs static geometry for the curb cornrs of the route
        /// </summary>
        /// <param name="aFloatToByteConverter">The float to byte converter that we are using to populate the vertex buffer</param>
        /// <param name="aRouteData">Route Data for the route we are generating geometry from</param>
        /// <param name="TextureWidth">Width of texture for road surface, only used if >= 0 (used to scale normal colour, shoudl always be - 1 for curb corners)</param>
        /// <param name="TextureHeight">Height of texture for road surface, only used if >= 0 (used to scaal normal colour, should always be -1 for curb corners)</param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex">Output parameter, idea is to pass this to consecutive calls (to avoid having to work out the new ending one)</param>
        /// <returns>Number of triangles written</returns>
        public static int AddCurbCorners(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, float TextureWidth, float TextureHeight, int iStartingIndex, out int iEndIndex)
        {
            // Forwards with both sides enabled and colour index -1 for each, so every corner takes
            // the texture-coordinate path. The texture sizes pass through unchanged; with the -1
            // sizes the parameter notes ask for, GetU and GetV return 0 for every vertex.
            return AddCurbCorners(aFloatToByteConverter, aRouteData, TextureWidth, TextureHeight, true, true, -1, -1, iStartingIndex, out iEndIndex);
        }

        /// <summary>
        /// Outputs static geometry for the curb cornrs of the route
        /// </summary>
        /// <param name="aFloatToByteConverter">The float to byte converter that we are using to populate the vertex buffer</param>
        /// <param name="aRouteData">Route Data for the route we are generating geometry from</param>
        /// <param name="TextureWidth">Width of texture for road surface (used to scale normal colour, shoudl always be - 1 for curb corners)</param>
        /// <param name="TextureHeight">Height of texture for road surface (used to scaal normal colour, should always be -1 for curb corners)</param>
        /// <param name="AddLeft"></param>
        /// <param name="AddRight"></param>
        /// <param name="LeftColorIndex"></param>
        /// <param name="RightColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex">Output parameter, idea is to pass this to consecutive calls (to avoid having to work out the new ending one)</param>
        /// <returns></returns>
        public static int AddCurbCorners(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, float TextureWidth, float TextureHeight, bool AddLeft, bool AddRight, float LeftColorIndex, float RightColorIndex, int iStartingIndex, out int iEndIndex)
        {
            // The running index is passed into each AddCurbCorner call and overwritten by its out
            // parameter. The enabled corners therefore land back to back in the buffer, in the
            // order left-from, left-to, right-from, right-to.
            int iCurrentIndex = iStartingIndex;
            int iTriangles = 0;
            
            // The left corners get IsReverse true at the from end and false at the to end. The
            // right side below uses the opposite pairing, so the left-from and right-to corners
            // share one winding and the other two corners share the other.
            if (AddLeft)
            {
                iTriangles += AddCurbCorner(aFloatToByteConverter, aRouteData.CornerLeftFrom, TextureWidth, TextureHeight, true, LeftColorIndex, iCurrentIndex, out iCurrentIndex);
                iTriangles += AddCurbCorner(aFloatToByteConverter, aRouteData.CornerLeftTo, TextureWidth, TextureHeight, false, LeftColorIndex, iCurrentIndex, out iCurrentIndex);
            }

            if (AddRight)
            {
                iTriangles += AddCurbCorner(aFloatToByteConverter, aRouteData.CornerRightFrom, TextureWidth, TextureHeight, false, RightColorIndex, iCurrentIndex, out iCurrentIndex);
                iTriangles += AddCurbCorner(aFloatToByteConverter, aRouteData.CornerRightTo, TextureWidth, TextureHeight, true, RightColorIndex, iCurrentIndex, out iCurrentIndex);
            }
            
            // AddCurbCorner writes three vertices per counted triangle in each of its branches, so
            // iEndIndex equals iStartingIndex plus three times the returned count. For example, 10
            // triangles starting at index 0 leave iEndIndex at 30; with both flags false the count
            // is 0 and the index does not move.
            iEndIndex = iCurrentIndex;
            return iTriangles;
        }

        /// <summary>
        /// Outputs the static geometry for a corner of the route
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aCornerData"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="IsReverse"></param>
        /// <param name="ColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        private static int AddCurbCorner(FloatToByteConverter aFloatToByteConverter, CornerData aCornerData, float TextureWidth, float TextureHeight, bool IsReverse, float ColorIndex, int iStartingIndex, out int iEndIndex)
        {
            int iCurrentIndex = iStartingIndex;
            // The out value is set before the early return, so a corner that yields no curb
            // triangles writes nothing and leaves the chained index where it was.
            iEndIndex = iCurrentIndex;
            // NCornerCurbTriangles is used only as a gate here. The count this method returns is
            // added up from what the chosen branch writes, not taken from this value.
            if (aCornerData.NCornerCurbTriangles() <= 0)
            {
                return 0;
            }

            // Only the outside count bounds the loops in the outside-following branches, and only
            // the curb count bounds the loop in the curb-following branch. In those mixed branches
            // the other array is read at fixed positions 0, 1 and 2, so it must hold at least
            // three points.
            int iNumOutsidePoints = aCornerData.CornerOutsidePoints.Length;
            int iNumCurbPoints = aCornerData.CornerCurbPoints.Length;
            int iTriangles = 0;

            // All curb corner vertices share the straight-up normal (0, 0, 1), whichever way the
            // triangles are wound.
            Vector3 vNormal = new Vector3(0, 0, 1);
            
            // Radiused and CutOff outside edges are followed point by point. When the curb is also
            // Radiused or CutOff, curb point i pairs with outside point i, which assumes the curb
            // array has at least as many points as the outside array.
            if ((aCornerData.OutsideType == CornerData.CornerType.Radiused || aCornerData.OutsideType == CornerData.CornerType.CutOff)) // Quad outside geometry
            {
                if ((aCornerData.CurbType == CornerData.CornerType.Radiused || aCornerData.CurbType == CornerData.CornerType.CutOff))
                {
                    int iCornerIndex;
                    // Writes one quad per pair of neighbouring outside points. With 4 outside
                    // points the loop runs for indices 0, 1 and 2, writing 3 quads: 6 triangles
                    // and 18 vertices.
                    for (iCornerIndex = 0; iCornerIndex <= iNumOutsidePoints - 2; iCornerIndex++)
                    {
                        // IsReverse only swaps vertex order to flip the winding. The reversed
                        // triangles are (curb i, outside i+1, outside i) and (curb i, curb i+1,
                        // outside i+1). The forward branch writes (curb i, outside i, outside i+1)
                        // and (curb i, outside i+1, curb i+1). Both versions split the quad along
                        // the diagonal from curb i to outside i+1.
                        if (IsReverse)
                        {
                            // A negative colour index takes the texture path, where GetU and GetV
                            // give each point's world X and Y when the texture size is positive,
                            // and 0 otherwise. A colour index of 0 or more ignores the texture
                            // sizes entirely.
                            if (ColorIndex < 0)
                            {
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex], TextureHeight));
                                iCurrentIndex++;

                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureHeight));
                                iCurrentIndex++;

                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex], vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex], TextureHeight));
                                iCurrentIndex++;


                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex], TextureHeight));
                                iCurrentIndex++;

                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex + 1], vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureHeight));
                                iCurrentIndex++;

                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureHeight));
                                iCurrentIndex++;
                                
                                // Two triangles are counted per quad, matching the six vertices
                                // just written.
                                iTriangles += 2;

                            }
                            else
                            {
                                // In colour mode U carries the colour index on every vertex, and V
                                // marks position along the corner: 0 for points at index i and 1
                                // for points at index i+1. Each quad therefore spans V 0 to 1 on
                                // its own rather than continuing from the one before.
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, ColorIndex, 0);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, ColorIndex, 1);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex], vNormal, ColorIndex, 0);
                                iCurrentIndex++;

                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, ColorIndex, 0);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex + 1], vNormal, ColorIndex, 1);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, ColorIndex, 1);
                                iCurrentIndex++;

                                iTriangles += 2;
                            }
                        }
                        else
                        {
                            // Forward winding, the mirror of the reversed branch above. It writes
                            // the same two triangles per quad with the same texture rules.
                            if (ColorIndex < 0)
                            {
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex], TextureHeight));
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex], vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex], TextureHeight));
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureHeight));
                                iCurrentIndex++;

                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex], TextureHeight));
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureHeight));
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex + 1], vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureHeight));
                                iCurrentIndex++;
                                iTriangles += 2;
                            }
                            else
                            {
                                // Colour-mode forward quad. V is 0 on the index-i points and 1 on
                                // the index-i+1 points, as in the reversed colour branch.
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, ColorIndex, 0);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex], vNormal, ColorIndex, 0);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, ColorIndex, 1);
                                iCurrentIndex++;

                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, ColorIndex, 0);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, ColorIndex, 1);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex + 1], vNormal, ColorIndex, 1);
                                iCurrentIndex++;

                                iTriangles += 2;
                            }
                        }
                    }
                }
                else
                {
                    // Here the outside edge is followed point by point, but the curb is not
                    // Radiused or CutOff. The curb contributes only its first three points, and
                    // the outside polyline is filled by a fan around curb point 1.
                    if (IsReverse)
                    {
                        if (ColorIndex < 0)
                        {
                            // Opening quad between curb points 0–1 and outside points 0–1, split
                            // along the curb 0 to outside 1 diagonal as in the paired branch.
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, GetU(aCornerData.CornerCurbPoints[0], TextureWidth), GetV(aCornerData.CornerCurbPoints[0], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, GetU(aCornerData.CornerOutsidePoints[1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[1], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[0], vNormal, GetU(aCornerData.CornerOutsidePoints[0], TextureWidth), GetV(aCornerData.CornerOutsidePoints[0], TextureHeight));
                            iCurrentIndex++;

                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, GetU(aCornerData.CornerCurbPoints[0], TextureWidth), GetV(aCornerData.CornerCurbPoints[0], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, GetU(aCornerData.CornerCurbPoints[1], TextureWidth), GetV(aCornerData.CornerCurbPoints[1], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, GetU(aCornerData.CornerOutsidePoints[1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[1], TextureHeight));
                            iCurrentIndex++;
                            iTriangles += 2;

                            // Fan around curb point 1: each step adds the triangle (curb 1,
                            // outside i+1, outside i) for i from 1 to n-2, where n is the outside
                            // point count. This covers the outside edge up to its last point.
                            for (int iCornerIndex = 1; iCornerIndex <= iNumOutsidePoints - 2; iCornerIndex++)
                            {
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, GetU(aCornerData.CornerCurbPoints[1], TextureWidth), GetV(aCornerData.CornerCurbPoints[1], TextureHeight));
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureHeight));
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex], vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex], TextureHeight));
                                iCurrentIndex++;
                                
                                iTriangles += 1;
                            }

                            // Closing triangle (curb 2, last outside point, curb 1) joins the far
                            // end of the fan to the curb. For n outside points the total is 2 +
                            // (n-2) + 1 = n+1 triangles; with n = 4 that is 5 triangles and 15
                            // vertices.
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[2], vNormal, GetU(aCornerData.CornerCurbPoints[2], TextureWidth), GetV(aCornerData.CornerCurbPoints[2], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iNumOutsidePoints - 1], vNormal, GetU(aCornerData.CornerOutsidePoints[iNumOutsidePoints - 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iNumOutsidePoints - 1], TextureHeight));
                            iCurrentIndex++;

                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, GetU(aCornerData.CornerCurbPoints[1], TextureWidth), GetV(aCornerData.CornerCurbPoints[1], TextureHeight));
                            iCurrentIndex++;

                            iTriangles += 1;
                        }
                        else
                        {
                            // Colour-mode version of the same fan. In the opening quad V is 0 on
                            // curb 0 and outside 0, and 1 on outside 1 and curb 1. In the fan,
                            // curb 1 takes V 0 as the centre and the outside points take 1. The
                            // same curb point can therefore carry different V values in different
                            // triangles.
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[0], vNormal, ColorIndex, 0);
                            iCurrentIndex++;

                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            iTriangles += 2;

                            for (int iCornerIndex = 1; iCornerIndex <= iNumOutsidePoints - 2; iCornerIndex++)
                            {
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, ColorIndex, 0);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, ColorIndex, 1);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex], vNormal, ColorIndex, 1);
                                iCurrentIndex++;
                                
                                iTriangles += 1;
                            }

                            // Closing triangle in colour mode: curb 2 gets V 0, while the last
                            // outside point and curb 1 get V 1.
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[2], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iNumOutsidePoints - 1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;

                            iTriangles += 1;
                        }
                   }
                    else
                    {
                        // Forward winding of the fan branch. The opening quad is written as (curb
                        // 0, outside 0, outside 1) and (curb 0, outside 1, curb 1).
                        if (ColorIndex < 0)
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, GetU(aCornerData.CornerCurbPoints[0], TextureWidth), GetV(aCornerData.CornerCurbPoints[0], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[0], vNormal, GetU(aCornerData.CornerOutsidePoints[0], TextureWidth), GetV(aCornerData.CornerOutsidePoints[0], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, GetU(aCornerData.CornerOutsidePoints[1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[1], TextureHeight));
                            iCurrentIndex++;

                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, GetU(aCornerData.CornerCurbPoints[0], TextureWidth), GetV(aCornerData.CornerCurbPoints[0], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, GetU(aCornerData.CornerOutsidePoints[1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[1], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, GetU(aCornerData.CornerCurbPoints[1], TextureWidth), GetV(aCornerData.CornerCurbPoints[1], TextureHeight));
                            iCurrentIndex++;
                            iTriangles += 2;

                            // Forward fan triangle (curb 1, outside i, outside i+1), which is the
                            // reversed fan triangle with its last two vertices swapped.
                            for (int iCornerIndex = 1; iCornerIndex <= iNumOutsidePoints - 2; iCornerIndex++)
                            {
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, GetU(aCornerData.CornerCurbPoints[1], TextureWidth), GetV(aCornerData.CornerCurbPoints[1], TextureHeight));
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex], vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex], TextureHeight));
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureHeight));
                                iCurrentIndex++;
                                
                                iTriangles += 1;
                            }

                            // Forward closing triangle (curb 2, curb 1, last outside point), again
                            // the reversed one with its last two vertices swapped. The total is
                            // still n+1 triangles.
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[2], vNormal, GetU(aCornerData.CornerCurbPoints[2], TextureWidth), GetV(aCornerData.CornerCurbPoints[2], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, GetU(aCornerData.CornerCurbPoints[1], TextureWidth), GetV(aCornerData.CornerCurbPoints[1], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iNumOutsidePoints - 1], vNormal, GetU(aCornerData.CornerOutsidePoints[iNumOutsidePoints - 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iNumOutsidePoints - 1], TextureHeight));
                            iCurrentIndex++;

                            iTriangles += 1;
                        }
                        else
                        {

                            // Colour-mode forward fan. It uses the same V assignments as the
                            // reversed colour branch, attached to the swapped vertex order.
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[0], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;

                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            iTriangles += 2;

                            for (int iCornerIndex = 1; iCornerIndex <= iNumOutsidePoints - 2; iCornerIndex++)
                            {
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, ColorIndex, 0);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex], vNormal, ColorIndex, 1);
                                iCurrentIndex++;
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iCornerIndex + 1], vNormal, ColorIndex, 1);
                                iCurrentIndex++;
                                
                                iTriangles += 1;
                            }

                            
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[2], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[iNumOutsidePoints - 1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;

                            iTriangles += 1;

                        }
                    }
                }
                
            }
            
            else if (aCornerData.CurbType == CornerData.CornerType.Radiused || aCornerData.CurbType == CornerData.CornerType.CutOff)
            {
                // Here the curb edge is followed point by point while the outside edge is not
                // Radiused or CutOff. The roles flip: outside points 0, 1 and 2 are fixed, and a
                // fan around outside point 2 covers the curb polyline.
                if (IsReverse)
                {
                    if (ColorIndex < 0)
                    {
                        // Opening quad between curb points 0–1 and outside points 0–1, identical
                        // to the one in the outside-following fan branch.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, GetU(aCornerData.CornerCurbPoints[0], TextureWidth), GetV(aCornerData.CornerCurbPoints[0], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, GetU(aCornerData.CornerOutsidePoints[1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[1], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[0], vNormal, GetU(aCornerData.CornerOutsidePoints[0], TextureWidth), GetV(aCornerData.CornerOutsidePoints[0], TextureHeight));
                        iCurrentIndex++;

                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, GetU(aCornerData.CornerCurbPoints[0], TextureWidth), GetV(aCornerData.CornerCurbPoints[0], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, GetU(aCornerData.CornerCurbPoints[1], TextureWidth), GetV(aCornerData.CornerCurbPoints[1], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, GetU(aCornerData.CornerOutsidePoints[1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[1], TextureHeight));
                        iCurrentIndex++;
                        iTriangles += 2;

                        // Fan around outside point 2: the triangle (curb i+1, outside 2, curb i)
                        // for i from 1 to m-2, where m is the curb point count.
                        for (int iCornerIndex = 1; iCornerIndex <= iNumCurbPoints - 2; iCornerIndex++)
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex + 1], vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[2], vNormal, GetU(aCornerData.CornerOutsidePoints[2], TextureWidth), GetV(aCornerData.CornerOutsidePoints[2], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex], TextureHeight));
                            iCurrentIndex++;
                            
                            iTriangles += 1;
                        }

                        // Closing triangle (curb 1, outside 2, outside 1) fills the gap between
                        // the opening quad and the fan. For m = 5 curb points this gives 2 + 3 + 1
                        // = 6 triangles and 18 vertices.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, GetU(aCornerData.CornerCurbPoints[1], TextureWidth), GetV(aCornerData.CornerCurbPoints[1], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[2], vNormal, GetU(aCornerData.CornerOutsidePoints[2], TextureWidth), GetV(aCornerData.CornerOutsidePoints[2], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, GetU(aCornerData.CornerOutsidePoints[1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[1], TextureHeight));
                        iCurrentIndex++;
                        iTriangles += 1;
                    }
                    else
                    {
                        // Colour mode of the curb-following fan. The opening quad uses V 0 on curb
                        // 0 and outside 0, and 1 on outside 1 and curb 1.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[0], vNormal, ColorIndex, 0);
                        iCurrentIndex++;

                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        iTriangles += 2;

                        // In each colour fan triangle, V is 0 on curb i+1 and 1 on outside 2 and
                        // curb i.
                        for (int iCornerIndex = 1; iCornerIndex <= iNumCurbPoints - 2; iCornerIndex++)
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex + 1], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[2], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            
                            iTriangles += 1;
                        }

                        // In the colour closing triangle, curb 1 takes V 0 and outside points 2
                        // and 1 take V 1.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[2], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, ColorIndex, 1);
                        iCurrentIndex++;

                        iTriangles += 1;

                    }
                }
                else
                {
                    // Forward winding of the curb-following branch. It uses the same opening quad
                    // order as the other forward branches, followed by the swapped fan and closing
                    // triangles below.
                    if (ColorIndex < 0)
                    {
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, GetU(aCornerData.CornerCurbPoints[0], TextureWidth), GetV(aCornerData.CornerCurbPoints[0], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[0], vNormal, GetU(aCornerData.CornerOutsidePoints[0], TextureWidth), GetV(aCornerData.CornerOutsidePoints[0], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, GetU(aCornerData.CornerOutsidePoints[1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[1], TextureHeight));
                        iCurrentIndex++;

                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, GetU(aCornerData.CornerCurbPoints[0], TextureWidth), GetV(aCornerData.CornerCurbPoints[0], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, GetU(aCornerData.CornerOutsidePoints[1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[1], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, GetU(aCornerData.CornerCurbPoints[1], TextureWidth), GetV(aCornerData.CornerCurbPoints[1], TextureHeight));
                        iCurrentIndex++;
                        iTriangles += 2;

                        // Forward fan triangle (curb i+1, curb i, outside 2).
                        for (int iCornerIndex = 1; iCornerIndex <= iNumCurbPoints - 2; iCornerIndex++)
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex + 1], vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[2], vNormal, GetU(aCornerData.CornerOutsidePoints[2], TextureWidth), GetV(aCornerData.CornerOutsidePoints[2], TextureHeight));
                            iCurrentIndex++;
                            
                            iTriangles += 1;
                        }

                        // Forward closing triangle (curb 1, outside 1, outside 2). The total is
                        // still m+1 triangles for m curb points.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, GetU(aCornerData.CornerCurbPoints[1], TextureWidth), GetV(aCornerData.CornerCurbPoints[1], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, GetU(aCornerData.CornerOutsidePoints[1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[1], TextureHeight));
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[2], vNormal, GetU(aCornerData.CornerOutsidePoints[2], TextureWidth), GetV(aCornerData.CornerOutsidePoints[2], TextureHeight));
                        iCurrentIndex++;
                        iTriangles += 1;
                    }
                    else
                    {
                        // Colour-mode forward branch. V follows the same pattern as the reversed
                        // colour branch: 0 on the first-written fan point and 1 on the others.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[0], vNormal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, ColorIndex, 1);
                        iCurrentIndex++;

                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[0], vNormal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        iTriangles += 2;

                        for (int iCornerIndex = 1; iCornerIndex <= iNumCurbPoints - 2; iCornerIndex++)
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex + 1], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[iCornerIndex], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[2], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            
                            iTriangles += 1;
                        }

                        
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[1], vNormal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[1], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[2], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        iTriangles += 1;

                    }
                }
                
            }
            else
            {
                // Here neither edge is Radiused or CutOff. Exactly two quads join curb points 0–2
                // to outside points 0–2 pairwise, giving 4 triangles and 12 vertices whatever the
                // array lengths. Both arrays therefore need at least three points.
                for (int j = 0; j <= 1; j++)
                {
                    // Per quad, the winding and colour rules match the paired Radiused/CutOff
                    // branch, with j in place of the loop index.
                    if (IsReverse)
                    {
                        if (ColorIndex < 0)
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], vNormal, GetU(aCornerData.CornerCurbPoints[j], TextureWidth), GetV(aCornerData.CornerCurbPoints[j], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, GetU(aCornerData.CornerOutsidePoints[j + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[j + 1], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j], vNormal, GetU(aCornerData.CornerOutsidePoints[j], TextureWidth), GetV(aCornerData.CornerOutsidePoints[j], TextureHeight));
                            iCurrentIndex++;

                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], vNormal, GetU(aCornerData.CornerCurbPoints[j], TextureWidth), GetV(aCornerData.CornerCurbPoints[j], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j + 1], vNormal, GetU(aCornerData.CornerCurbPoints[j + 1], TextureWidth), GetV(aCornerData.CornerCurbPoints[j + 1], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, GetU(aCornerData.CornerOutsidePoints[j + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[j + 1], TextureHeight));
                            iCurrentIndex++;
                            
                            iTriangles += 2;

                        }
                        else
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j], vNormal, ColorIndex, 0);
                            iCurrentIndex++;

                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j + 1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;

                            iTriangles += 2;

                        }
                    }
                    else
                    {
                        if (ColorIndex < 0)
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], vNormal, GetU(aCornerData.CornerCurbPoints[j], TextureWidth), GetV(aCornerData.CornerCurbPoints[j], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j], vNormal, GetU(aCornerData.CornerOutsidePoints[j], TextureWidth), GetV(aCornerData.CornerOutsidePoints[j], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, GetU(aCornerData.CornerOutsidePoints[j + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[j + 1], TextureHeight));
                            iCurrentIndex++;

                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], vNormal, GetU(aCornerData.CornerCurbPoints[j], TextureWidth), GetV(aCornerData.CornerCurbPoints[j], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, GetU(aCornerData.CornerOutsidePoints[j + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[j + 1], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j + 1], vNormal, GetU(aCornerData.CornerCurbPoints[j + 1], TextureWidth), GetV(aCornerData.CornerCurbPoints[j + 1], TextureHeight));
                            iCurrentIndex++;
                            
                            iTriangles += 2;
                        }
                        else
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;

                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j + 1], vNormal, ColorIndex, 1);
                            iCurrentIndex++;

                            iTriangles += 2;

                        }
                    }
                    
                }
            }

            // Same end-index rule as the caller: three vertices are written per counted triangle.
            iEndIndex = iCurrentIndex;
            return iTriangles;
        }

        /// <summary>
        /// Adds ending bits such as end points adn geometry between road surface and corner. Does not add these if there is a road connection
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="iStartingIndex"></param>
        /// <returns></returns>
        public static int AddRoadEndBits(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, float TextureWidth, float TextureHeight, int iStartingIndex)
        {
            // Forwards with pavement connections taken into account; the next overloads then
            // enable both ends and use colour index -1.
            return AddRoadEndBits(aFloatToByteConverter, aRouteData, TextureWidth, TextureHeight, true, iStartingIndex);
        }

        /// <summary>
        /// Adds ending bits such as end points adn geometry between road surface and corner. Does not add these if there is a road connection
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="isAccountForPavementConnections"></param>
        /// <param name="iStartingIndex"></param>
        /// <returns></returns>
        public static int AddRoadEndBits(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, float TextureWidth, float TextureHeight, bool isAccountForPavementConnections, int iStartingIndex)
        {
            // Enables both ends and passes on to the overload that sets both colour indexes to -1.
            return AddRoadEndBits(aFloatToByteConverter, aRouteData, TextureWidth, TextureHeight, isAccountForPavementConnections, true, true, iStartingIndex);
        }

        /// <summary>
        /// Adds ending bits such as end points adn geometry between road surface and corner. Does not add these if there is a road connection
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="isAccountForPavementConnections"></param>
        /// <param name="AddFrom"></param>
        /// <param name="AddTo"></param>
        /// <param name="iStartingIndex"></param>
        /// <returns></returns>
        public static int AddRoadEndBits(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, float TextureWidth, float TextureHeight, bool isAccountForPavementConnections, bool AddFrom, bool AddTo, int iStartingIndex)
        {
            // Colour indexes of -1 select the texture path for both ends, using GetU and GetV.
            return AddRoadEndBits(aFloatToByteConverter, aRouteData, TextureWidth, TextureHeight, isAccountForPavementConnections, AddFrom, AddTo, -1, -1, iStartingIndex);
        }

        /// <summary>
        /// CUrrently used in the viewport test for the texture to be consitent. Ignores the texture coordinates for simple colour indexes
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="isAccountForPavementConnections"></param>
        /// <param name="AddFrom"></param>
        /// <param name="AddTo"></param>
        /// <param name="FromColorIndex"></param>
        /// <param name="ToColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <returns></returns>
        public static int AddRoadEndBits(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, bool isAccountForPavementConnections, bool AddFrom, bool AddTo, float FromColorIndex, float ToColorIndex, int iStartingIndex)
        {
            // Texture sizes are fixed at 0 here. If a negative colour index is passed anyway, GetU
            // and GetV return 0 for every vertex of that end.
            return AddRoadEndBits(aFloatToByteConverter, aRouteData, 0, 0, isAccountForPavementConnections, AddFrom, AddTo, FromColorIndex, ToColorIndex, iStartingIndex);
        }

        /// <summary>
        /// Adds the end points and geometry between the ends of a road surface and corners. Checks the colour index, this can be used to ignore texture coordinates.
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="isAccountForPavementConnections"></param>
        /// <param name="AddFrom"></param>
        /// <param name="AddTo"></param>
        /// <param name="FromColorIndex"></param>
        /// <param name="ToColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <returns></returns>
        public static int AddRoadEndBits(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, float TextureWidth, float TextureHeight, bool isAccountForPavementConnections, bool AddFrom, bool AddTo, float FromColorIndex, float ToColorIndex, int iStartingIndex)
        {
            // Unlike AddCurbCorners, this returns the next free vertex index rather than a
            // triangle count, and has no out parameter. Each enabled end writes five vertices, so
            // writing both ends from index 0 returns 10, and a skipped end adds nothing.
            int iCurrentIndex = iStartingIndex;
            
            Vector3 LeftOutsideFrom;
            Vector3 LeftOutsideTo;
            Vector3 RightOutsideFrom;
            Vector3 RightOutsideTo;
            Vector3 v2PositionFrom;
            Vector3 v2PositionTo;

            // Every end vertex uses the straight-up normal (0, 0, 1).
            Vector3 vNormal = new Vector3(0, 0, 1);

            // The from end is written only when both from-side neighbour routes are set and
            // AddFrom is true. Otherwise its five vertices are skipped and the index does not
            // move.
            if (aRouteData.fromRouteLeft != null && aRouteData.fromRouteRight != null && AddFrom)
            {
                v2PositionFrom = aRouteData.fromPosition;
                // When the left-from corner connects to pavement and connections are being taken
                // into account, the left end point is pulled in from the half-width by the first
                // section's width. For Width 10 and section 0 of width 2, it sits 5 - 2 = 3 along
                // TransverseUnitVector from FromTrailoffPoint; without the connection it sits at
                // 5.
                if (aRouteData.CornerLeftFrom.ConnectPavement && isAccountForPavementConnections)
                {
                    LeftOutsideFrom = aRouteData.CornerLeftFrom.CornerCurb;
                    LeftOutsideTo = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, (aRouteData.Width / 2) - aRouteData[0].Width));
                }
                else
                {
                    LeftOutsideFrom = aRouteData.CornerLeftFrom.CornerOutside;
                    LeftOutsideTo = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, (aRouteData.Width / 2)));
                }
                LeftOutsideFrom.Z = v2PositionFrom.Z;
                if (aRouteData.CornerRightFrom.ConnectPavement && isAccountForPavementConnections)
                {
                    RightOutsideFrom = aRouteData.CornerRightFrom.CornerCurb;
                    // The right side mirrors this on the negative transverse side and is pulled in
                    // by the last section's width. For Width 10 and a last section of width 2, the
                    // offset is -5 + 2 = -3 instead of -5.
                    RightOutsideTo = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, -(aRouteData.Width / 2) + aRouteData[aRouteData.Count - 1].Width));

                }
                else
                {
                    RightOutsideFrom = aRouteData.CornerRightFrom.CornerOutside;
                    RightOutsideTo = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, -(aRouteData.Width / 2)));
                }
                RightOutsideFrom.Z = v2PositionFrom.Z;
                // Written across the from end from right to left: the right trail-off point twice,
                // then the from node position, then the left trail-off point twice.
                if (FromColorIndex < 0)
                {

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideTo, vNormal, GetU(RightOutsideTo, TextureWidth), GetV(RightOutsideTo, TextureHeight));
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideTo, vNormal, GetU(RightOutsideTo, TextureWidth), GetV(RightOutsideTo, TextureHeight));
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v2PositionFrom, vNormal, GetU(v2PositionFrom, TextureWidth), GetV(v2PositionFrom, TextureHeight));
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideTo, vNormal, GetU(LeftOutsideTo, TextureWidth), GetV(LeftOutsideTo, TextureHeight));
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideTo, vNormal, GetU(LeftOutsideTo, TextureWidth), GetV(LeftOutsideTo, TextureHeight));
                    iCurrentIndex++;
                }
                else
                {
                    // In colour mode V runs across the end: 0 on the right point, 0.5 at the node
                    // and 1 on the left point.
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideTo, vNormal, FromColorIndex, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideTo, vNormal, FromColorIndex, 0);
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v2PositionFrom, vNormal, FromColorIndex, 0.5f);
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideTo, vNormal, FromColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideTo, vNormal, FromColorIndex, 1);
                    iCurrentIndex++;
                }
                
            }

            // The to end applies the same rules to ToTrailoffPoint and toPosition, with its own
            // neighbour check and the AddTo flag.
            if (aRouteData.toRouteLeft != null && aRouteData.toRouteRight != null && AddTo)
            {
                

                v2PositionTo = aRouteData.toPosition;
                if (aRouteData.CornerLeftTo.ConnectPavement && isAccountForPavementConnections)
                {
                    // Same pavement pull-in as the from end: half-width minus the first section's
                    // width on the left, measured from ToTrailoffPoint.
                    LeftOutsideFrom = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, (aRouteData.Width / 2) - aRouteData[0].Width));
                    LeftOutsideTo = aRouteData.CornerLeftTo.CornerCurb;

                }
                else
                {
                    LeftOutsideFrom = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, (aRouteData.Width / 2)));
                    LeftOutsideTo = aRouteData.CornerLeftTo.CornerOutside;
                }
                LeftOutsideTo.Z = v2PositionTo.Z;
                if (aRouteData.CornerRightTo.ConnectPavement && isAccountForPavementConnections)
                {
                    // Right side at the to end: the negative half-width plus the last section's
                    // width when the right-to corner connects to pavement.
                    RightOutsideFrom = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, -(aRouteData.Width / 2) + aRouteData[aRouteData.Count - 1].Width));
                    RightOutsideTo = aRouteData.CornerRightTo.CornerCurb;
                }
                else
                {
                    RightOutsideFrom = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, -(aRouteData.Width / 2)));
                    RightOutsideTo = aRouteData.CornerRightTo.CornerOutside;
                }
                RightOutsideTo.Z = v2PositionTo.Z;
                // The to end is written in the opposite direction, from left to right: the left
                // trail-off point twice, the to node position, then the right trail-off point
                // twice.
                if (ToColorIndex < 0)
                {
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideFrom, vNormal, GetU(LeftOutsideFrom, TextureWidth), GetV(LeftOutsideFrom, TextureHeight));
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideFrom, vNormal, GetU(LeftOutsideFrom, TextureWidth), GetV(LeftOutsideFrom, TextureHeight));
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v2PositionTo, vNormal, GetU(v2PositionTo, TextureWidth), GetV(v2PositionTo, TextureHeight));
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideFrom, vNormal, GetU(RightOutsideFrom, TextureWidth), GetV(RightOutsideFrom, TextureHeight));
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideFrom, vNormal, GetU(RightOutsideFrom, TextureWidth), GetV(RightOutsideFrom, TextureHeight));
                    iCurrentIndex++;
                }
                else
                {
                    // V runs 0 on the left point, 0.5 at the node and 1 on the right point, the
                    // reverse of the from end's ramp.
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideFrom, vNormal, ToColorIndex, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideFrom, vNormal, ToColorIndex, 0);
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v2PositionTo, vNormal, ToColorIndex, 0.5f);
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideFrom, vNormal, ToColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideFrom, vNormal, ToColorIndex, 1);
                    iCurrentIndex++;
                }

            }

            // Next free index; pass this to the next writer as its starting index, not as a
            // triangle count.
            return iCurrentIndex;
        }
        
        /// <summary>
        /// Adds the geometry for the corner surface. Draws the outside and curb points. Does not add these if the road surface conencts seamlessly with the corner.
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="iStartingIndex"></param>
        /// <returns></returns>
        public static int AddRoadSurfaceCorners(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, float TextureWidth, float TextureHeight, int iStartingIndex)
        {
            // Forwards with pavement connections taken into account, both ends enabled and colour
            // index -1 for each, so texture coordinates are used.
            return AddRoadSurfaceCorners(aFloatToByteConverter, aRouteData, TextureWidth, TextureHeight, true, true, true, -1, -1, iStartingIndex);
        }

        /// <summary>
        /// Adds the geometry for the corner surface. Draws the outside and curb points. Does not add these if the road surface conencts seamlessly with the corner.
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="isAccountForPavementConnections"></param>
        /// <param name="AddFrom"></param>
        /// <param name="AddTo"></param>
        /// <param name="FromColorIndex"></param>
        /// <param name="ToColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <returns></returns>
        public static int AddRoadSurfaceCorners(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, float TextureWidth, float TextureHeight, bool isAccountForPavementConnections, bool AddFrom, bool AddTo, float FromColorIndex, float ToColorIndex, int iStartingIndex)
        {
            // Like AddRoadEndBits, this returns the next free index. Each AddRoadSurfaceCorner
            // call returns its own end index, which becomes the start of the next call.
            int iCurrentIndex = iStartingIndex;

            if (AddFrom)
            {
                // Each corner fans out from the node position at the node's own height. At the
                // from end the left corner is reversed and the right is not; the to end swaps
                // this, so the left-from and right-to corners share one winding.
                iCurrentIndex = AddRoadSurfaceCorner(aFloatToByteConverter, aRouteData.fromPosition, aRouteData.CornerLeftFrom, true, aRouteData.fromPosition.Z, TextureWidth, TextureHeight, isAccountForPavementConnections, FromColorIndex, iCurrentIndex);
                iCurrentIndex = AddRoadSurfaceCorner(aFloatToByteConverter, aRouteData.fromPosition, aRouteData.CornerRightFrom, false, aRouteData.fromPosition.Z, TextureWidth, TextureHeight, isAccountForPavementConnections, FromColorIndex, iCurrentIndex);
            }

            if (AddTo)
            {
                // Uses the to end's node position and height, with ToColorIndex for both to-end
                // corners.
                iCurrentIndex = AddRoadSurfaceCorner(aFloatToByteConverter, aRouteData.toPosition, aRouteData.CornerLeftTo, false, aRouteData.toPosition.Z, TextureWidth, TextureHeight, isAccountForPavementConnections, ToColorIndex, iCurrentIndex);
                iCurrentIndex = AddRoadSurfaceCorner(aFloatToByteConverter, aRouteData.toPosition, aRouteData.CornerRightTo, true, aRouteData.toPosition.Z, TextureWidth, TextureHeight, isAccountForPavementConnections, ToColorIndex, iCurrentIndex);
            }

            return iCurrentIndex;
        }

        ///<summary>
        /// Adds the geometry for a single corner.
        ///</summary>
        private static int AddRoadSurfaceCorner(FloatToByteConverter aFloatToByteConverter, Vector3 NodePosition, CornerData aCornerData, bool IsReverse, float Z, float TextureWidth, float TextureHeight, int iStartingIndex)
        {
            // Defaults to taking pavement connections into account and to colour index -1, so
            // texture coordinates are used.
            return AddRoadSurfaceCorner(aFloatToByteConverter, NodePosition, aCornerData, IsReverse, Z, TextureWidth, TextureHeight, true, -1, iStartingIndex);
        }

        ///<summary>
        /// Adds the geometry for a single corner.
        ///</summary>
        private static int AddRoadSurfaceCorner(FloatToByteConverter aFloatToByteConverter, Vector3 NodePosition, CornerData aCornerData, bool IsReverse, float Z, float TextureWidth, float TextureHeight, bool isAccountForPavementConnections, float ColorIndex, int iStartingIndex)
        {
            // Writes one triangle per edge segment, three vertices each, fanned around
            // NodePosition. It returns the next free index rather than a triangle count.
            int iCurrentIndex = iStartingIndex;

            Vector3 vNormal = new Vector3(0, 0, 1);
            
            // With a pavement connection that is being taken into account, the fan runs along the
            // curb points instead of the outside points. A null curb array, or one with fewer than
            // two points, writes nothing here; the outside branch below is then skipped as well,
            // so such a corner adds no vertices.
            if (aCornerData.ConnectPavement && aCornerData.CornerCurbPoints != null && isAccountForPavementConnections && aCornerData.CornerCurbPoints.Length > 1)
            {
                // One triangle per curb segment: 4 curb points give 3 triangles and 9 vertices,
                // each starting at NodePosition.
                for (int iCornerIndex = 0; iCornerIndex <= aCornerData.CornerCurbPoints.Length - 2; iCornerIndex++)
                {
                    if (ColorIndex < 0)
                    {
                        // The node vertex is written first in every triangle and takes V 0 in
                        // colour mode.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, NodePosition, vNormal, GetU(NodePosition, TextureWidth), GetV(NodePosition, TextureHeight));
                        iCurrentIndex++;
                    }
                    else
                    {
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, NodePosition, vNormal, ColorIndex, 0);
                        iCurrentIndex++;
                    }
                    // IsReverse swaps the two edge points to flip the winding. In colour mode the
                    // second written vertex gets V 0 and the third gets V 1 either way.
                    if (IsReverse)
                    {
                        if (ColorIndex < 0)
                        {
                            // Edge points keep their X and Y but take the Z passed in, so the
                            // whole fan lies flat at the node's height. Texture coordinates still
                            // come from the unmodified point, and GetU and GetV read only its X
                            // and Y.
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[iCornerIndex + 1].X, aCornerData.CornerCurbPoints[iCornerIndex + 1].Y, Z), vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureHeight));
                            iCurrentIndex++;

                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[iCornerIndex].X, aCornerData.CornerCurbPoints[iCornerIndex].Y, Z), vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex], TextureHeight));
                            iCurrentIndex++;
                        }
                        else
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[iCornerIndex + 1].X, aCornerData.CornerCurbPoints[iCornerIndex + 1].Y, Z), vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[iCornerIndex].X, aCornerData.CornerCurbPoints[iCornerIndex].Y, Z), vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                        }
                        
                    }
                    else
                    {
                        if (ColorIndex < 0)
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[iCornerIndex].X, aCornerData.CornerCurbPoints[iCornerIndex].Y, Z), vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex], TextureHeight));
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[iCornerIndex + 1].X, aCornerData.CornerCurbPoints[iCornerIndex + 1].Y, Z), vNormal, GetU(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerCurbPoints[iCornerIndex + 1], TextureHeight));
                            iCurrentIndex++;
                        }
                        else
                        {
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[iCornerIndex].X, aCornerData.CornerCurbPoints[iCornerIndex].Y, Z), vNormal, ColorIndex, 0);
                            iCurrentIndex++;
                            aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[iCornerIndex + 1].X, aCornerData.CornerCurbPoints[iCornerIndex + 1].Y, Z), vNormal, ColorIndex, 1);
                            iCurrentIndex++;
                        }
                    }
                }
            }

            // The outside fan is used when the corner has no pavement connection or connections
            // are being ignored. It needs a non-null array of at least two points.
            if (aCornerData.CornerOutsidePoints != null)
            {
                if (!aCornerData.ConnectPavement || !isAccountForPavementConnections)
                {
                    if (aCornerData.CornerOutsidePoints.Length > 1)
                    {
                        // Same fan as in the curb case: n outside points give n-1 triangles and
                        // 3(n-1) vertices.
                        for (int iCornerIndex = 0; iCornerIndex <= aCornerData.CornerOutsidePoints.Length - 2; iCornerIndex++)
                        {
                            if (ColorIndex < 0)
                            {
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, NodePosition, vNormal, GetU(NodePosition, TextureWidth), GetV(NodePosition, TextureHeight));
                                iCurrentIndex++;
                            }
                            else
                            {
                                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, NodePosition, vNormal, ColorIndex, 0);
                                iCurrentIndex++;
                            }
                            if (IsReverse)
                            {
                                if (ColorIndex < 0)
                                {
                                    // Reversed order writes point i+1 before point i, still
                                    // flattened to the passed Z.
                                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[iCornerIndex + 1].X, aCornerData.CornerOutsidePoints[iCornerIndex + 1].Y, Z), vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureHeight));
                                    iCurrentIndex++;
                                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[iCornerIndex].X, aCornerData.CornerOutsidePoints[iCornerIndex].Y, Z), vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex], TextureHeight));
                                    iCurrentIndex++;
                                }
                                else
                                {
                                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[iCornerIndex + 1].X, aCornerData.CornerOutsidePoints[iCornerIndex + 1].Y, Z), vNormal, ColorIndex, 0);
                                    iCurrentIndex++;
                                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[iCornerIndex].X, aCornerData.CornerOutsidePoints[iCornerIndex].Y, Z), vNormal, ColorIndex, 1);
                                    iCurrentIndex++;
                                }
                            }
                            else
                            {
                                if (ColorIndex < 0)
                                {
                                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[iCornerIndex].X, aCornerData.CornerOutsidePoints[iCornerIndex].Y, Z), vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex], TextureHeight));
                                    iCurrentIndex++;
                                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[iCornerIndex + 1].X, aCornerData.CornerOutsidePoints[iCornerIndex + 1].Y, Z), vNormal, GetU(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureWidth), GetV(aCornerData.CornerOutsidePoints[iCornerIndex + 1], TextureHeight));
                                    iCurrentIndex++;
                                }
                                else
                                {
                                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[iCornerIndex].X, aCornerData.CornerOutsidePoints[iCornerIndex].Y, Z), vNormal, ColorIndex, 0);
                                    iCurrentIndex++;
                                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[iCornerIndex + 1].X, aCornerData.CornerOutsidePoints[iCornerIndex + 1].Y, Z), vNormal, ColorIndex, 1);
                                    iCurrentIndex++;
                                }
                            }
                        }
                    }
                }
            }

            // Returns the start index plus three vertices per fan triangle from whichever branch
            // ran.
            return iCurrentIndex;
        }

        /// <summary>
        /// Creates the sloped central strip for the route section.
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="iSectionIndex"></param>
        /// <param name="ColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <returns></returns>
        public static int AddSlopedCentralStrip(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, int iSectionIndex, float ColorIndex, int iStartingIndex)
        {
            // Colour-mode overload. Texture sizes are passed as 0, which only matters if
            // ColorIndex is negative; in that case every U and V comes out 0.
            return AddSlopedCentralStrip(aFloatToByteConverter, aRouteData, iSectionIndex, 0, 0, ColorIndex, iStartingIndex);
        }

        /// <summary>
        /// Creates the sloped central strip for the route section.
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="iSectionIndex"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="iStartingIndex"></param>
        /// <returns></returns>
        public static int AddSlopedCentralStrip(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, int iSectionIndex, float TextureWidth, float TextureHeight, int iStartingIndex)
        {
            // Texture overload: colour index -1 takes the GetU/GetV path.
            return AddSlopedCentralStrip(aFloatToByteConverter, aRouteData, iSectionIndex, TextureWidth, TextureHeight, -1, iStartingIndex);
        }
                   
        /// <summary>
        /// Creates the sloped central strip for the route section.
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="iSectionIndex"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="ColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <returns></returns>
        public static int AddSlopedCentralStrip(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, int iSectionIndex, float TextureWidth, float TextureHeight, float ColorIndex, int iStartingIndex)
        {
            // A section index of -1 spans the whole route: the left edge comes from section 0 and
            // the right edge from the last section. Any other index uses that single section for
            // both edges.
            int iStartIndex = iSectionIndex;
            int iEndIndex = iSectionIndex;
            if (iSectionIndex == -1)
            {
                iStartIndex = 0;
                iEndIndex = aRouteData.Count - 1;

            }
            // The taper lengths set how far the raised top sits in from each trail-off line,
            // measured along UpSlopeUnitVector.
            float TaperFrom = aRouteData.TaperLengthFrom;
            float TaperTo = aRouteData.TaperLengthTo;

            Vector3 vNormalFrom = new Vector3(0, 0, 1);
            Vector3 vNormalTo = new Vector3(0, 0, 1);

            Vector3 v2FromPoint = aRouteData.FromTrailoffPoint;
            Vector3 v2ToPoint = aRouteData.ToTrailoffPoint;
            // Both ends start from the start section's Height; ZTo differs from ZFrom only through
            // the pavement adjustment below.
            float ZFrom = aRouteData[iStartIndex].Height;
            float ZTo = aRouteData[iStartIndex].Height;

            int iCurrentIndex = iStartingIndex;

            // If the first or last section is of type Pavement, match the heights to the connected curb
            if (iSectionIndex == 0 && aRouteData[iSectionIndex].Type == RouteSectionData.RouteSectionType.Pavement)
            {
                // Moves the base onto the first curb point's height while keeping the top where it
                // was. With Height 0.15, trail-off Z 0 and curb Z 0.1, ZFrom becomes 0.15 + 0 -
                // 0.1 = 0.05 and the base Z becomes 0.1, so the top stays at 0.1 + 0.05 = 0.15,
                // before any Z contributed by the offset vectors.
                if (aRouteData.CornerLeftFrom.ConnectPavement && aRouteData.CornerLeftFrom.CornerCurbPoints != null)
                {
                    ZFrom = ZFrom + v2FromPoint.Z - aRouteData.CornerLeftFrom.CornerCurbPoints[0].Z;
                    v2FromPoint.Z = aRouteData.CornerLeftFrom.CornerCurbPoints[0].Z;
                }
                if (aRouteData.CornerLeftTo.ConnectPavement && aRouteData.CornerLeftTo.CornerCurbPoints != null)
                {
                    ZTo = ZTo + v2ToPoint.Z - aRouteData.CornerLeftTo.CornerCurbPoints[0].Z;
                    v2ToPoint.Z = aRouteData.CornerLeftTo.CornerCurbPoints[0].Z;
                }
            }
            else if (iSectionIndex == aRouteData.Count - 1 && aRouteData[iSectionIndex].Type == RouteSectionData.RouteSectionType.Pavement)
            {
                // The last section matches its heights to the right corners instead. A section
                // index of -1 meets neither check on a non-empty route, so the whole-route strip
                // keeps the unadjusted heights.
                if (aRouteData.CornerRightFrom.ConnectPavement && aRouteData.CornerRightFrom.CornerCurbPoints != null)
                {
                    ZFrom = ZFrom + v2FromPoint.Z - aRouteData.CornerRightFrom.CornerCurbPoints[0].Z;
                    v2FromPoint.Z = aRouteData.CornerRightFrom.CornerCurbPoints[0].Z;

                }
                if (aRouteData.CornerRightTo.ConnectPavement && aRouteData.CornerRightTo.CornerCurbPoints != null)
                {
                    ZTo = ZTo + v2ToPoint.Z - aRouteData.CornerRightTo.CornerCurbPoints[0].Z;
                    v2ToPoint.Z = aRouteData.CornerRightTo.CornerCurbPoints[0].Z;
                }

            }

            // The outside points lie on the trail-off lines at the section's transverse offset.
            // XLeft gives the offset for the left edge and XRight the one for the right edge.
            Vector3 LeftOutsideFrom = Vector3.Add(v2FromPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iStartIndex)));
            // The top edge is moved inward along UpSlopeUnitVector by TaperFrom and raised by
            // ZFrom. With TaperFrom 2 and ZFrom 0.15, LeftFrom sits 2 units along
            // UpSlopeUnitVector from LeftOutsideFrom and 0.15 higher.
            Vector3 LeftFrom = Vector3.Add(Vector3.Add(LeftOutsideFrom, Vector3.Multiply(aRouteData.UpSlopeUnitVector, TaperFrom)), Vector3.Multiply(vNormalFrom, ZFrom));

            Vector3 LeftOutsideTo = Vector3.Add(v2ToPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iStartIndex)));
            // The to end uses -TaperTo, so the two raised edges step toward each other from
            // opposite trail-off lines.
            Vector3 LeftTo = Vector3.Add(Vector3.Add(LeftOutsideTo, Vector3.Multiply(aRouteData.UpSlopeUnitVector, -TaperTo)), Vector3.Multiply(vNormalTo, ZTo));

            // The right edge uses iEndIndex, so for a whole-route strip the strip spans from the
            // first section's left edge to the last section's right edge.
            Vector3 RightOutsideFrom = Vector3.Add(v2FromPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iEndIndex)));
            Vector3 RightFrom = Vector3.Add(Vector3.Add(RightOutsideFrom, Vector3.Multiply(aRouteData.UpSlopeUnitVector, TaperFrom)), Vector3.Multiply(vNormalFrom, ZFrom));

            Vector3 RightOutsideTo = Vector3.Add(v2ToPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iEndIndex)));
            Vector3 RightTo = Vector3.Add(Vector3.Add(RightOutsideTo, Vector3.Multiply(aRouteData.UpSlopeUnitVector, -TaperTo)), Vector3.Multiply(vNormalTo, ZTo));


            // Writes twelve vertices in three groups of four, ordered around each quad: the
            // from-end ramp (outside up to top), the flat top between the two raised edges, and
            // the to-end ramp (top down to outside). Every vertex gets SlopeNormalVector.
            if (ColorIndex < 0)
            {
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideFrom, aRouteData.SlopeNormalVector, GetU(LeftOutsideFrom, TextureWidth), GetV(LeftOutsideFrom, TextureHeight));
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftFrom, aRouteData.SlopeNormalVector, GetU(LeftFrom, TextureWidth), GetV(LeftFrom, TextureHeight));
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightFrom, aRouteData.SlopeNormalVector, GetU(RightFrom, TextureWidth), GetV(RightFrom, TextureHeight));
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideFrom, aRouteData.SlopeNormalVector, GetU(RightOutsideFrom, TextureWidth), GetV(RightOutsideFrom, TextureHeight));
                iCurrentIndex++;

                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftFrom, aRouteData.SlopeNormalVector, GetU(LeftFrom, TextureWidth), GetV(LeftFrom, TextureHeight));
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftTo, aRouteData.SlopeNormalVector, GetU(LeftTo, TextureWidth), GetV(LeftTo, TextureHeight));
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightTo, aRouteData.SlopeNormalVector, GetU(RightTo, TextureWidth), GetV(RightTo, TextureHeight));
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightFrom, aRouteData.SlopeNormalVector, GetU(RightFrom, TextureWidth), GetV(RightFrom, TextureHeight));
                iCurrentIndex++;

                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftTo, aRouteData.SlopeNormalVector, GetU(LeftTo, TextureWidth), GetV(LeftTo, TextureHeight));
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideTo, aRouteData.SlopeNormalVector, GetU(LeftOutsideTo, TextureWidth), GetV(LeftOutsideTo, TextureHeight));
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideTo, aRouteData.SlopeNormalVector, GetU(RightOutsideTo, TextureWidth), GetV(RightOutsideTo, TextureHeight));
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightTo, aRouteData.SlopeNormalVector, GetU(RightTo, TextureWidth), GetV(RightTo, TextureHeight));
                iCurrentIndex++;
            }
            else
            {
                // In colour mode V is 0 on the left edge and 1 on the right edge of every quad.
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideFrom, aRouteData.SlopeNormalVector, ColorIndex, 0);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftFrom, aRouteData.SlopeNormalVector, ColorIndex, 0);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightFrom, aRouteData.SlopeNormalVector, ColorIndex, 1);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideFrom, aRouteData.SlopeNormalVector, ColorIndex, 1);
                iCurrentIndex++;

                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftFrom, aRouteData.SlopeNormalVector, ColorIndex, 0);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftTo, aRouteData.SlopeNormalVector, ColorIndex, 0);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightTo, aRouteData.SlopeNormalVector, ColorIndex, 1);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightFrom, aRouteData.SlopeNormalVector, ColorIndex, 1);
                iCurrentIndex++;

                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftTo, aRouteData.SlopeNormalVector, ColorIndex, 0);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutsideTo, aRouteData.SlopeNormalVector, ColorIndex, 0);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutsideTo, aRouteData.SlopeNormalVector, ColorIndex, 1);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightTo, aRouteData.SlopeNormalVector, ColorIndex, 1);
                iCurrentIndex++;
            }

            // Next free index, which is always iStartingIndex + 12; no triangle count is returned.
            return iCurrentIndex;
        }

        /// <summary>
        /// Creates the internal siding geometry for the route section. 
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="iSectionIndex"></param>
        /// <param name="isLeft"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        public static int AddInternalSiding(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, int iSectionIndex, bool isLeft, int iStartingIndex, out int iEndIndex)
        {
            // Defaults to texture sizes 1 and colour index -1, so U is the Length2D distance as it
            // stands and V is the Z value as it stands.
            return AddInternalSiding(aFloatToByteConverter, aRouteData, iSectionIndex, isLeft, 1, 1, -1, iStartingIndex, out iEndIndex);
        }
        
        /// <summary>
        /// Creates the internal siding geometry for the route section. 
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="iSectionIndex"></param>
        /// <param name="isLeft"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="ColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        public static int AddInternalSiding(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, int iSectionIndex, bool isLeft, float TextureWidth, float TextureHeight, float ColorIndex, int iStartingIndex, out int iEndIndex)
        {
            // The count always ends at 6 triangles, written as three four-vertex quads (12
            // vertices). Unlike AddCurbCorner, the index therefore advances by two vertices per
            // counted triangle.
            int iAddedTriangles = 0;

            Vector3 LeftOutside;
            Vector3 Left;

            Vector3 RightOutside;
            Vector3 Right;

            float TaperFrom = 0;
            float TaperTo = 0;

            Vector3 vNormalFrom = new Vector3(0, 0, 1);
            Vector3 vNormalTo = new Vector3(0, 0, 1);

            // Working copies: their Z may be replaced by the connected curb's height below.
            Vector3 v2FromPoint = aRouteData.FromTrailoffPoint;
            Vector3 v2ToPoint = aRouteData.ToTrailoffPoint;
            float ZFrom = aRouteData[iSectionIndex].Height;
            float ZTo = aRouteData[iSectionIndex].Height;

            int iCurrentIndex = iStartingIndex;

            // On the left side, Left and LeftOutside are the from-end top and base points, and
            // Right and RightOutside are the to-end ones, all on the XLeft line. The right side
            // below swaps the names: there Right names the from end and Left the to end, on the
            // XRight line.
            if (isLeft) // draw left triangles
            {
                TaperFrom = aRouteData.TaperLengthFrom;
                TaperTo = aRouteData.TaperLengthTo;

                // Matches curb heights without checking the section type, unlike the central
                // strip: section 0 matches the left corners and the last section the right
                // corners. The left side tries the left corner first, so on a one-section route,
                // where section 0 is also the last, the left corner wins when it connects.
                if (iSectionIndex == 0 && aRouteData.CornerLeftFrom.ConnectPavement)
                {
                    if (aRouteData.CornerLeftFrom.CornerCurbPoints != null)
                    {
                        ZFrom = ZFrom + v2FromPoint.Z - aRouteData.CornerLeftFrom.CornerCurbPoints[0].Z;
                        v2FromPoint.Z = aRouteData.CornerLeftFrom.CornerCurbPoints[0].Z;
                    }
                }
                else if (iSectionIndex == aRouteData.Count - 1 && aRouteData.CornerRightFrom.ConnectPavement)
                {
                    if (aRouteData.CornerRightFrom.CornerCurbPoints != null)
                    {
                        ZFrom = ZFrom + v2FromPoint.Z - aRouteData.CornerRightFrom.CornerCurbPoints[0].Z;
                        v2FromPoint.Z = aRouteData.CornerRightFrom.CornerCurbPoints[0].Z;
                    }
                }

                // The to end uses the same matching on the to-side corners, with the same
                // left-first order.
                if (iSectionIndex == 0 && aRouteData.CornerLeftTo.ConnectPavement)
                {
                    if (aRouteData.CornerLeftTo.CornerCurbPoints != null)
                    {
                        ZTo = ZTo + v2ToPoint.Z - aRouteData.CornerLeftTo.CornerCurbPoints[0].Z;
                        v2ToPoint.Z = aRouteData.CornerLeftTo.CornerCurbPoints[0].Z;
                    }
                }
                else if (iSectionIndex == aRouteData.Count - 1 && aRouteData.CornerRightTo.ConnectPavement)
                {
                    if (aRouteData.CornerRightTo.CornerCurbPoints != null)
                    {
                        ZTo = ZTo + v2ToPoint.Z - aRouteData.CornerRightTo.CornerCurbPoints[0].Z;
                        v2ToPoint.Z = aRouteData.CornerRightTo.CornerCurbPoints[0].Z;
                    }
                }

                // Same construction as the central strip's left edge, with a from-end ramp of
                // TaperFrom and a to-end ramp of -TaperTo.
                LeftOutside = Vector3.Add(v2FromPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iSectionIndex)));
                Left = Vector3.Add(Vector3.Add(LeftOutside, Vector3.Multiply(aRouteData.UpSlopeUnitVector, TaperFrom)), Vector3.Multiply(vNormalFrom, ZFrom));

                RightOutside = Vector3.Add(v2ToPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iSectionIndex)));
                Right = Vector3.Add(Vector3.Add(RightOutside, Vector3.Multiply(aRouteData.UpSlopeUnitVector, -TaperTo)), Vector3.Multiply(vNormalTo, ZTo));

                // On the texture path, U is Distances.Length2D of each point's offset from
                // LeftOutside divided by TextureWidth, and V is the point's Z divided by
                // TextureHeight, with 0 on the ground copies. If those distances are 2, 18 and 20
                // with TextureWidth 4, U is 0.5, 4.5 and 5.
                if (ColorIndex < 0)
                {
                    // A TextureWidth or TextureHeight of 0 on this path gives infinite or NaN
                    // coordinates, since float division does not throw.
                    float dLenLOR = Distances.Length2D(Vector3.Subtract(Left, LeftOutside));
                    float dLenROLRight = Distances.Length2D(Vector3.Subtract(Right, LeftOutside));
                    float dLenROLFrom = Distances.Length2D(Vector3.Subtract(RightOutside, LeftOutside));

                    // First wall: from the ground under Left up to Left, across to LeftOutside,
                    // and down to the ground under it. The ground copies sit at Z 0, not at the
                    // trail-off height.
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Left.X, Left.Y, 0), aRouteData.TransverseUnitVector, dLenLOR / TextureWidth, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Left, aRouteData.TransverseUnitVector, dLenLOR / TextureWidth, Left.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutside, aRouteData.TransverseUnitVector, 0, LeftOutside.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(LeftOutside.X, LeftOutside.Y, 0), aRouteData.TransverseUnitVector, 0, 0);
                    iCurrentIndex++;

                    // Second wall runs along the raised top, from the to-end top Right back to the
                    // from-end top Left.
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Right.X, Right.Y, 0), aRouteData.TransverseUnitVector, dLenROLRight / TextureWidth, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Right, aRouteData.TransverseUnitVector, dLenROLRight / TextureWidth, Right.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Left, aRouteData.TransverseUnitVector, dLenLOR / TextureWidth, Left.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Left.X, Left.Y, 0), aRouteData.TransverseUnitVector, dLenLOR / TextureWidth, 0);
                    iCurrentIndex++;

                    // Third wall covers the to-end ramp, from RightOutside up to Right.
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(RightOutside.X, RightOutside.Y, 0), aRouteData.TransverseUnitVector, dLenROLFrom / TextureWidth, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutside, aRouteData.TransverseUnitVector, dLenROLFrom / TextureWidth, RightOutside.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Right, aRouteData.TransverseUnitVector, dLenROLRight / TextureWidth, Right.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Right.X, Right.Y, 0), aRouteData.TransverseUnitVector, dLenROLRight / TextureWidth, 0);
                    iCurrentIndex++;

                    iAddedTriangles += 6;
                     
                }
                else
                {
                    // In colour mode V is 0 on the ground copies and 1 on the raised points.
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Left.X, Left.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Left, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutside, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(LeftOutside.X, LeftOutside.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Right.X, Right.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Right, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Left, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Left.X, Left.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(RightOutside.X, RightOutside.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutside, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Right, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Right.X, Right.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;

                    iAddedTriangles += 6;
                }
                
            }

            else // Draw right triangles
            {
                // Same tapers as the left side; only the offset line and the vertex order differ.
                TaperFrom = aRouteData.TaperLengthFrom;
                TaperTo = aRouteData.TaperLengthTo;

                // Mirrors the left side's height matching but tries the right corner first, so on
                // a one-section route the right corner wins here when it connects.
                if (iSectionIndex == aRouteData.Count - 1 && aRouteData.CornerRightFrom.ConnectPavement)
                {
                    if (aRouteData.CornerRightFrom.CornerCurbPoints != null)
                    {
                        ZFrom = ZFrom + v2FromPoint.Z - aRouteData.CornerRightFrom.CornerCurbPoints[0].Z;
                        v2FromPoint.Z = aRouteData.CornerRightFrom.CornerCurbPoints[0].Z;
                    }
                }
                else if (iSectionIndex == 0 && aRouteData.CornerLeftFrom.ConnectPavement)
                {
                    if (aRouteData.CornerLeftFrom.CornerCurbPoints != null)
                    {
                        ZFrom = ZFrom + v2FromPoint.Z - aRouteData.CornerLeftFrom.CornerCurbPoints[0].Z;
                        v2FromPoint.Z = aRouteData.CornerLeftFrom.CornerCurbPoints[0].Z;
                    }
                }

                if (iSectionIndex == aRouteData.Count - 1 && aRouteData.CornerRightTo.ConnectPavement)
                {
                    if (aRouteData.CornerRightTo.CornerCurbPoints != null)
                    {
                        ZTo = ZTo + v2ToPoint.Z - aRouteData.CornerRightTo.CornerCurbPoints[0].Z;
                        v2ToPoint.Z = aRouteData.CornerRightTo.CornerCurbPoints[0].Z;
                    }
                }
                else if (iSectionIndex == 0 && aRouteData.CornerLeftTo.ConnectPavement)
                {
                    if (aRouteData.CornerLeftTo.CornerCurbPoints != null)
                    {
                        ZTo = ZTo + v2ToPoint.Z - aRouteData.CornerLeftTo.CornerCurbPoints[0].Z;
                        v2ToPoint.Z = aRouteData.CornerLeftTo.CornerCurbPoints[0].Z;
                    }
                }

                // From-end points on the XRight line: Right is the raised top and RightOutside the
                // base.
                RightOutside = Vector3.Add(v2FromPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iSectionIndex)));
                Right = Vector3.Add(Vector3.Add(RightOutside, Vector3.Multiply(aRouteData.UpSlopeUnitVector, TaperFrom)), Vector3.Multiply(vNormalFrom, ZFrom));


                // To-end points on the same XRight line, named Left and LeftOutside on this side.
                LeftOutside = Vector3.Add(v2ToPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iSectionIndex)));
                Left = Vector3.Add(Vector3.Add(LeftOutside, Vector3.Multiply(aRouteData.UpSlopeUnitVector, -TaperTo)), Vector3.Multiply(vNormalTo, ZTo));


                if (ColorIndex < 0)
                {
                    // Distances are measured from RightOutside, the from-end base, so U grows from
                    // the from end toward the to end.
                    float dLenROLLeft = Distances.Length2D(Vector3.Subtract(Left, RightOutside));
                    float dLenROLRight = Distances.Length2D(Vector3.Subtract(Right, RightOutside));
                    float dLenROLFrom = Distances.Length2D(Vector3.Subtract(LeftOutside, RightOutside));

                    // The walls run from the from end to the to end: the from ramp (RightOutside
                    // to Right), the top (Right to Left), then the to ramp (Left to LeftOutside).
                    // Each is written ground, up, across, down, as on the left side.
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(RightOutside.X, RightOutside.Y, 0), aRouteData.TransverseUnitVector, 0, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutside, aRouteData.TransverseUnitVector, 0, RightOutside.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Right, aRouteData.TransverseUnitVector, dLenROLRight / TextureWidth, Right.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Right.X, Right.Y, 0), aRouteData.TransverseUnitVector, dLenROLRight / TextureWidth, 0);
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Right.X, Right.Y, 0), aRouteData.TransverseUnitVector, dLenROLRight / TextureWidth, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Right, aRouteData.TransverseUnitVector, dLenROLRight / TextureWidth, Right.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Left, aRouteData.TransverseUnitVector, dLenROLLeft / TextureWidth, Left.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Left.X, Left.Y, 0), aRouteData.TransverseUnitVector, dLenROLLeft / TextureWidth, 0);
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Left.X, Left.Y, 0), aRouteData.TransverseUnitVector, dLenROLLeft / TextureWidth, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Left, aRouteData.TransverseUnitVector, dLenROLLeft / TextureWidth, Left.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutside, aRouteData.TransverseUnitVector, dLenROLFrom / TextureWidth, LeftOutside.Z / TextureHeight);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(LeftOutside.X, LeftOutside.Y, 0), aRouteData.TransverseUnitVector, dLenROLFrom / TextureWidth, 0);
                    iCurrentIndex++;

                    iAddedTriangles += 6;

                }
                else
                {
                    // Colour mode again puts V 0 on the ground copies and V 1 on the raised
                    // points.
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(RightOutside.X, RightOutside.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, RightOutside, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Right, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Right.X, Right.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Right.X, Right.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Right, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Left, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Left.X, Left.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;

                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(Left.X, Left.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, Left, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, LeftOutside, aRouteData.TransverseUnitVector, ColorIndex, 1);
                    iCurrentIndex++;
                    aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(LeftOutside.X, LeftOutside.Y, 0), aRouteData.TransverseUnitVector, ColorIndex, 0);
                    iCurrentIndex++;
                    iAddedTriangles += 6;
                }
            }

            // The end index is iStartingIndex + 12 on either side.
            iEndIndex = iCurrentIndex;
            return iAddedTriangles;
        }

        /// <summary>
        /// Creates the outside siding geometry for the route section
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="isLeft"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        public static int AddOutsideSiding(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, bool isLeft, int iStartingIndex, out int iEndIndex)
        {
            // Defaults to colour index 0, not -1. This writer has no texture path, so every vertex
            // carries U equal to the colour index.
            return AddOutsideSiding(aFloatToByteConverter, aRouteData, isLeft, 0, iStartingIndex, out iEndIndex);
        }

        /// <summary>
        /// Creates the outside siding geometry for the route section
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="isLeft"></param>
        /// <param name="ColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        public static int AddOutsideSiding(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, bool isLeft, float ColorIndex, int iStartingIndex, out int iEndIndex)
        {
            int iCurrentIndex = iStartingIndex;


            int iAddedTriang = 0;

            Vector3 v3FromOutsideLeft, v3ToOutsideLeft, v3ToOutsideRight, v3FromOutsideRight;

            // The left wall sits on section 0's left edge and the right wall on the last section's
            // right edge.
            int iSectionIndex = 0;
            if (!isLeft)
            {
                iSectionIndex = aRouteData.Count - 1;
            }

            if (isLeft)
            {
                // The top points lie on the trail-off lines at the outer offset and keep the
                // trail-off heights; their ground copies drop to Z 0.
                v3FromOutsideLeft = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iSectionIndex)));
                v3FromOutsideRight = new Vector3(v3FromOutsideLeft.X, v3FromOutsideLeft.Y, 0);

                v3ToOutsideLeft = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XLeft(iSectionIndex)));
                v3ToOutsideRight = new Vector3(v3ToOutsideLeft.X, v3ToOutsideLeft.Y, 0);

                // Writes one quad: the from-end top (V 0), the from-end ground (V 1), the to-end
                // ground (V 1) and the to-end top (V 0), all with SlopeNormalVector.
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v3FromOutsideLeft, aRouteData.SlopeNormalVector, ColorIndex, 0);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v3FromOutsideRight, aRouteData.SlopeNormalVector, ColorIndex, 1);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v3ToOutsideRight, aRouteData.SlopeNormalVector, ColorIndex, 1);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v3ToOutsideLeft, aRouteData.SlopeNormalVector, ColorIndex, 0);
                iCurrentIndex++;
                iAddedTriang += 2;

            }
            else // Draw right triangles
            {
                // The right wall swaps names: v3ToOutsideRight is the from-end top and
                // v3FromOutsideRight the to-end top. The quad below therefore starts at the to
                // end, and its winding mirrors the left wall.
                v3ToOutsideRight = Vector3.Add(aRouteData.FromTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iSectionIndex)));
                v3ToOutsideLeft = new Vector3(v3ToOutsideRight.X, v3ToOutsideRight.Y, 0);

                v3FromOutsideRight = Vector3.Add(aRouteData.ToTrailoffPoint, Vector3.Multiply(aRouteData.TransverseUnitVector, aRouteData.XRight(iSectionIndex)));
                v3FromOutsideLeft = new Vector3(v3FromOutsideRight.X, v3FromOutsideRight.Y, 0);


                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v3FromOutsideRight, aRouteData.SlopeNormalVector, ColorIndex, 0);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v3FromOutsideLeft, aRouteData.SlopeNormalVector, ColorIndex, 1);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v3ToOutsideLeft, aRouteData.SlopeNormalVector, ColorIndex, 1);
                iCurrentIndex++;
                aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, v3ToOutsideRight, aRouteData.SlopeNormalVector, ColorIndex, 0);
                iCurrentIndex++;

                iAddedTriang += 2;
            }

            // Four vertices and two triangles per call on either side.
            iEndIndex = iCurrentIndex;
            return iAddedTriang;
        }

        /// <summary>
        /// Creates the outside siding geometry for the corners of the route.
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        public static int AddOutsideCornerSiding(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, int iStartingIndex, out int iEndIndex)
        {
            // Defaults to texture sizes 1, both sides and colour index -1, so U is the accumulated
            // distance as it stands and V the Z value as it stands.
            return AddOutsideCornerSiding(aFloatToByteConverter, aRouteData, 1, 1, true, true, -1, -1, iStartingIndex, out iEndIndex);
        }

        /// <summary>
        /// Creates the outside siding geometry for the corners of the route.
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="AddLeft"></param>
        /// <param name="AddRight"></param>
        /// <param name="LeftColorIndex"></param>
        /// <param name="RightColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        public static int AddOutsideCornerSiding(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, float TextureWidth, float TextureHeight, bool AddLeft, bool AddRight, float LeftColorIndex, float RightColorIndex, int iStartingIndex, out int iEndIndex)
        {
            // The running index is threaded through the four corner calls in the order left-from,
            // left-to, right-from, right-to.
            int iCurrentIndex = iStartingIndex;


            int iTr = 0;

            // IsReverse here is false for left-from and right-to and true for left-to and
            // right-from, the opposite of the pairing AddCurbCorners uses.
            if (AddLeft)
            {
                iTr += AddOutsideCornerSiding(aFloatToByteConverter, aRouteData.CornerLeftFrom, TextureWidth, TextureHeight, false, LeftColorIndex, iCurrentIndex, out iCurrentIndex);
                iTr += AddOutsideCornerSiding(aFloatToByteConverter, aRouteData.CornerLeftTo, TextureWidth, TextureHeight, true, LeftColorIndex, iCurrentIndex, out iCurrentIndex);
            }

            if (AddRight)
            {
                iTr += AddOutsideCornerSiding(aFloatToByteConverter, aRouteData.CornerRightFrom, TextureWidth, TextureHeight, true, RightColorIndex, iCurrentIndex, out iCurrentIndex);
                iTr += AddOutsideCornerSiding(aFloatToByteConverter, aRouteData.CornerRightTo, TextureWidth, TextureHeight, false, RightColorIndex, iCurrentIndex, out iCurrentIndex);
            }

            iEndIndex = iCurrentIndex;
            return iTr;
        }

        /// <summary>
        /// Creates the outside siding for a single corner
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aCornerData"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="IsReverse"></param>
        /// <param name="ColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        private static int AddOutsideCornerSiding(FloatToByteConverter aFloatToByteConverter, CornerData aCornerData, float TextureWidth, float TextureHeight, bool IsReverse, float ColorIndex, int iStartingIndex, out int iEndIndex)
        {
            int iCurrentIndex = iStartingIndex;


            // Set before the early return, so a corner with no outside siding leaves the chained
            // index unchanged.
            iEndIndex = iCurrentIndex;
            // NCornerOutsideSidingTriangles is only a gate here; the count returned is added up
            // per segment below.
            if (aCornerData.NCornerOutsideSidingTriangles() == 0)
            {
                return 0;
            }

            int iAddedTriangles = 0;

            // Every outside corner wall gets the fixed normal (1, 0, 0) whatever way the wall faces.
            Vector3 vNormal = new Vector3(1, 0, 0);
            // Running distance along the outside edge, used for U so the texture continues across
            // segments instead of restarting at each one.
            float dLenX = 0;

            for (int j = 0; j <= aCornerData.CornerOutsidePoints.Length - 2; j++)
            {
                // The segment length here is the sum of the X and Y differences: a step from (0,
                // 0) to (3, 4) adds 3 + 4 = 7. The inside string below uses Distances.Length2D
                // instead.
                float NewLenX = dLenX + Math.Abs(aCornerData.CornerOutsidePoints[j + 1].X - aCornerData.CornerOutsidePoints[j].X) + Math.Abs(aCornerData.CornerOutsidePoints[j + 1].Y - aCornerData.CornerOutsidePoints[j].Y);

                // Each segment becomes a wall quad from Z 0 up to the outside points' own heights.
                // IsReverse starts the quad at point j+1 instead of point j.
                if (IsReverse)
                {
                    if (ColorIndex < 0)
                    {
                        // U is the running distance divided by TextureWidth (NewLenX at point j+1,
                        // dLenX at point j), and V is the height divided by TextureHeight, with 0
                        // on the ground.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[j + 1].X, aCornerData.CornerOutsidePoints[j + 1].Y, 0), vNormal, NewLenX / TextureWidth, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, NewLenX / TextureWidth, aCornerData.CornerOutsidePoints[j + 1].Z / TextureHeight);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j], vNormal, dLenX / TextureWidth, aCornerData.CornerOutsidePoints[j].Z / TextureHeight);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[j].X, aCornerData.CornerOutsidePoints[j].Y, 0), vNormal, dLenX / TextureWidth, 0);
                        iCurrentIndex++;

                        iAddedTriangles += 2;

                    }
                    else
                    {
                        // In colour mode the ground copies get V 0 and the raised points V 1.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[j + 1].X, aCornerData.CornerOutsidePoints[j + 1].Y, 0), vNormal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[j].X, aCornerData.CornerOutsidePoints[j].Y, 0), vNormal, ColorIndex, 0);
                        iCurrentIndex++;

                        iAddedTriangles += 2;
                    }
                }
                else
                {
                    if (ColorIndex < 0)
                    {
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[j].X, aCornerData.CornerOutsidePoints[j].Y, 0), vNormal, dLenX / TextureWidth, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j], vNormal, dLenX / TextureWidth, aCornerData.CornerOutsidePoints[j].Z / TextureHeight);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, NewLenX / TextureWidth, aCornerData.CornerOutsidePoints[j + 1].Z / TextureHeight);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[j + 1].X, aCornerData.CornerOutsidePoints[j + 1].Y, 0), vNormal, NewLenX / TextureWidth, 0);
                        iCurrentIndex++;

                        iAddedTriangles += 2;
                    }
                    else
                    {
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[j].X, aCornerData.CornerOutsidePoints[j].Y, 0), vNormal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerOutsidePoints[j + 1], vNormal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerOutsidePoints[j + 1].X, aCornerData.CornerOutsidePoints[j + 1].Y, 0), vNormal, ColorIndex, 0);
                        iCurrentIndex++;

                        iAddedTriangles += 2;
                    }
                }
                // Carries the running distance into the next segment: with segment sums of 7 and 3
                // and TextureWidth 1, U runs 0, 7, 10 along the wall.
                dLenX = NewLenX;
                
            }
            
            // Returns the start index plus four vertices per segment, and two triangles per
            // segment as the count.
            iEndIndex = iCurrentIndex;
            return iAddedTriangles;
        }

        /// <summary>
        /// Creates the geometry for the string chaining between the curb corners and the central string
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        public static int AddInsideCornerString(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, int iStartingIndex, out int iEndIndex)
        {
            // Defaults to texture sizes 1, both sides and colour index -1.
            return AddInsideCornerString(aFloatToByteConverter, aRouteData, 1, 1, true, true, -1, -1, iStartingIndex, out iEndIndex);

        }

        /// <summary>
        /// Creates the geometry for the string chaining between the curb corners and the central string
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aRouteData"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="AddLeft"></param>
        /// <param name="AddRight"></param>
        /// <param name="LeftColorIndex"></param>
        /// <param name="RightColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        public static int AddInsideCornerString(FloatToByteConverter aFloatToByteConverter, RouteData aRouteData, float TextureWidth, float TextureHeight, bool AddLeft, bool AddRight, float LeftColorIndex, float RightColorIndex, int iStartingIndex, out int iEndIndex)
        {
            // Returns the triangle count; the next index comes back through iEndIndex after the
            // corner calls, in the order left-from, left-to, right-from, right-to.
            int iCurrentIndex = iStartingIndex;

            float Z1 = 0;
            float Z2 = 0;

            int iAddedTriangles = 0;

            if (aRouteData.Count > 1)
            {
                Z1 = aRouteData[1].Height;
                Z2 = aRouteData[aRouteData.Count - 2].Height;
            }

            Z1 = Z2 = 0;

            // Z1 is passed to the left corners and Z2 to the right corners as the lower edge
            // height of their strings. The IsReverse pairing matches AddOutsideCornerSiding.
            if (AddLeft)
            {
                iAddedTriangles += AddInsideCornerString(aFloatToByteConverter, aRouteData.CornerLeftFrom, Z1, TextureWidth, TextureHeight, false, LeftColorIndex, iCurrentIndex, out iCurrentIndex);
                iAddedTriangles += AddInsideCornerString(aFloatToByteConverter, aRouteData.CornerLeftTo, Z1, TextureWidth, TextureHeight, true, LeftColorIndex, iCurrentIndex, out iCurrentIndex);
            }
            if (AddRight)
            {
                iAddedTriangles += AddInsideCornerString(aFloatToByteConverter, aRouteData.CornerRightFrom, Z2, TextureWidth, TextureHeight, true, RightColorIndex, iCurrentIndex, out iCurrentIndex);
                iAddedTriangles += AddInsideCornerString(aFloatToByteConverter, aRouteData.CornerRightTo, Z2, TextureWidth, TextureHeight, false, RightColorIndex, iCurrentIndex, out iCurrentIndex);
            }

            iEndIndex = iCurrentIndex;
            return iAddedTriangles;
        }

        /// <summary>
        /// Creates the inside string geometry for a single corner
        /// </summary>
        /// <param name="aFloatToByteConverter"></param>
        /// <param name="aCornerData"></param>
        /// <param name="Z2"></param>
        /// <param name="TextureWidth"></param>
        /// <param name="TextureHeight"></param>
        /// <param name="IsReverse"></param>
        /// <param name="ColorIndex"></param>
        /// <param name="iStartingIndex"></param>
        /// <param name="iEndIndex"></param>
        /// <returns></returns>
        private static int AddInsideCornerString(FloatToByteConverter aFloatToByteConverter, CornerData aCornerData, float Z2, float TextureWidth, float TextureHeight, bool IsReverse, float ColorIndex, int iStartingIndex, out int iEndIndex)
        {
            int iCurrentIndex = iStartingIndex;


            // Set before the early return, so a corner with no curb siding leaves the chained
            // index unchanged.
            iEndIndex = iCurrentIndex;
            int iAddedTriangles = 0;
            // NCornerCurbSidingTriangles is only a gate; the count returned is added up per
            // segment below.
            if (aCornerData.NCornerCurbSidingTriangles() == 0)
            {
                return 0;
            }

            // Like the outer corner walls, every inner string quad uses the fixed normal (1, 0,
            // 0).
            Vector3 v3Normal = new Vector3(1, 0, 0);
            float dLenX = 0;

            // One quad per curb segment: m curb points give m-1 quads, 2(m-1) triangles and 4(m-1)
            // vertices.
            for (int j = 0; j <= aCornerData.CornerCurbPoints.Length - 2; j++)
            {
                // The running U distance grows by Distances.Length2D of each step, not by the
                // X-plus-Y sum used for the outer corner walls.
                float NewLenX = dLenX + Distances.Length2D(Vector3.Subtract(aCornerData.CornerCurbPoints[j + 1], aCornerData.CornerCurbPoints[j]));

                // Here IsReverse true starts the quad at point j and false starts it at point j+1,
                // the opposite of AddOutsideCornerSiding's per-segment order.
                if (IsReverse)
                {
                    if (ColorIndex < 0)
                    {
                        // The lower corners sit at Z2 and take V = Z2 / TextureHeight; the upper
                        // corners use the curb point's own Z.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[j].X, aCornerData.CornerCurbPoints[j].Y, Z2), v3Normal, dLenX / TextureWidth, Z2 / TextureHeight);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], v3Normal, dLenX / TextureWidth, aCornerData.CornerCurbPoints[j].Z / TextureHeight);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j + 1], v3Normal, NewLenX / TextureWidth, aCornerData.CornerCurbPoints[j + 1].Z / TextureHeight);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[j + 1].X, aCornerData.CornerCurbPoints[j + 1].Y, Z2), v3Normal, NewLenX / TextureWidth, Z2 / TextureHeight);
                        iCurrentIndex++;

                        iAddedTriangles += 2;
                    }
                    else
                    {
                        // In colour mode the lower corners get V 0 and the curb points V 1.
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[j].X, aCornerData.CornerCurbPoints[j].Y, Z2), v3Normal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], v3Normal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j + 1], v3Normal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[j + 1].X, aCornerData.CornerCurbPoints[j + 1].Y, Z2), v3Normal, ColorIndex, 0);
                        iCurrentIndex++;
                        iAddedTriangles += 2;
                    }
                }
                else
                {
                    if (ColorIndex < 0)
                    {
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[j + 1].X, aCornerData.CornerCurbPoints[j + 1].Y, Z2), v3Normal, NewLenX / TextureWidth, Z2 / TextureHeight);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j + 1], v3Normal, NewLenX / TextureWidth, aCornerData.CornerCurbPoints[j + 1].Z / TextureHeight);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], v3Normal, dLenX / TextureWidth, aCornerData.CornerCurbPoints[j].Z / TextureHeight);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[j].X, aCornerData.CornerCurbPoints[j].Y, Z2), v3Normal, dLenX / TextureWidth, Z2 / TextureHeight);
                        iCurrentIndex++;

                        iAddedTriangles += 2;
                    }
                    else
                    {
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[j + 1].X, aCornerData.CornerCurbPoints[j + 1].Y, Z2), v3Normal, ColorIndex, 0);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j + 1], v3Normal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, aCornerData.CornerCurbPoints[j], v3Normal, ColorIndex, 1);
                        iCurrentIndex++;
                        aFloatToByteConverter.WritePositionNormalTexturedVertex(iCurrentIndex, new Vector3(aCornerData.CornerCurbPoints[j].X, aCornerData.CornerCurbPoints[j].Y, Z2), v3Normal, ColorIndex, 0);
                        iCurrentIndex++;
                        iAddedTriangles += 2;
                    }
                }
                // Carries the running distance into the next curb segment so U continues along the
                // string.
                dLenX = NewLenX;
                
            }
            
            // Ends at the start index plus four vertices per curb segment.
            iEndIndex = iCurrentIndex;
            return iAddedTriangles;
        }

        /// <summary>
        /// Gets a U texture coordinate, or 0 if the texture width is disabled
        /// </summary>
        /// <param name="vPos"></param>
        /// <param name="TextureWidth"></param>
        /// <returns></returns>
        private static float GetU(Vector3 vPos, float TextureWidth)
        {
            // Returns the world X as it stands, not divided by the width: with TextureWidth 4, a
            // point at X 10 still gets U 10. Zero or negative widths, such as the -1 used for curb
            // corners, give 0.
            if (TextureWidth > 0)
            {
                return vPos.X;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets a V texture coordinate, or 0 if the texture height is disabled
        /// </summary>
        /// <param name="vPos"></param>
        /// <param name="TextureHeight"></param>
        /// <returns></returns>
        private static float GetV(Vector3 vPos, float TextureHeight)
        {
            // Returns the world Y as it stands when TextureHeight is positive, so a point at Y 6
            // gets V 6 whatever the height. Zero or negative heights give 0.
            if (TextureHeight > 0)
            {
                return vPos.Y;
            }
            else
            {
                return 0;
            }
        }
    }
}
