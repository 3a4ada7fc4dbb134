/*
 * Builds Direct3D 9 geometry for a city mesh from loaded DXF faces and lines, and forwards
 * visibility, emissive, yaw, texture and material settings to that geometry. UpdateMeshFromDXF
 * clears the existing buffers, splits the faces into chunks that each fill one RenderObject, and
 * splits the lines into chunks that each fill one position-only vertex buffer in CityMeshLines.
 * Every vertex is moved by GetTransformedCoordinate, and faces are coloured by sampling a
 * generated colour-map texture. Render draws either the line buffers or the face objects, never
 * both in one call. ElephantObject is a separate RenderObject loaded from an embedded .x resource.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using SharpDX;
using SharpDX.Direct3D9;
using TorraVia.Textures;
using TorraVia.Utils;
using TorraVia.DataStructures.RouteObjects;
using Color = SharpDX.Color;

namespace TorraVia.RenderStructures.RoadObjects
{
    /// <summary>
    /// A simple structure to use for holding details on a city mesh object from mesh database
    ///  </summary>
    public class CityMeshObject
    {
        public Vector3 BasePoint = new Vector3();

        /// <summary>
        /// Material alpha used by the two-argument SetMaterials overloads while isTransparent is
        /// true; BaseAlpha is used otherwise.
        /// </summary>
        public int alpha = 100;
        public int BaseAlpha = 255;//the base color alpha for the city mesh instance rendering;

        //MeshID
        public Int64 MeshID = -1;
        public String GeneralObjectType;
        public bool isMeshEmbedded = true;
        public float Scale = 1.0f;

        public RenderObjectCollection CityMeshRenderObjects; //the set of render objects needed to render a mesh
        /// <summary>
        /// One vertex buffer per line chunk, rebuilt by UpdateMeshFromDXF, and drawn only when
        /// Render is asked for lines.
        /// </summary>
        VertexBufferCollectionObject CityMeshLines;
        private bool l_isTransparent = false;

        public CityMeshObject()
        {
            CityMeshRenderObjects = new RenderObjectCollection();
            CityMeshLines = new VertexBufferCollectionObject();
        }

        public void ClearAll()
        {
            CityMeshRenderObjects.ClearAll();
        }

        /// <summary>
        /// Write-only; applies the flag to every face render object and to the line collection.
        /// </summary>
        public bool isVisible
        {
            set
            {
                for (int i = 0; i <= CityMeshRenderObjects.Count - 1; i++)
                {
                    CityMeshRenderObjects[i].isVisible = value;
                }
                CityMeshLines.isVisible = value;
            }
        }

        /// <summary>
        /// Only materials[0] of each render object is changed, so the second subset keeps the
        /// emissive value that SetMaterials gave it.
        /// </summary>
        public bool isEmissive
        {
            set
            {
                for (int i = 0; i <= CityMeshRenderObjects.Count - 1; i++)
                {
                    if (value == true)
                    {
                        CityMeshRenderObjects[i].materials[0].Emissive = new Color4(80F, 80F, 80F, 80F);
                    }
                    else
                    {
                        CityMeshRenderObjects[i].materials[0].Emissive = new Color4(0.0F, 0.0F, 0.0F, 0.0F);
                    }
                }
                CityMeshLines.isEmissive = value;
            }
        }

        /// <summary>
        /// Assigns the value to each render object's roll field and to the line collection's Yaw.
        /// </summary>
        public float Yaw
        {
            set
            {
                for (int i = 0; i <= CityMeshRenderObjects.Count - 1; i++)
                {
                    CityMeshRenderObjects[i].roll = value;
                }
                CityMeshLines.Yaw = value;
            }
        }

        /// <summary>
        /// Affects face render objects only; the line buffers carry no texture coordinates.
        /// </summary>
        public bool isTextured
        {
            set
            {
                for (int i = 0; i <= CityMeshRenderObjects.Count - 1; i++)
                {
                    CityMeshRenderObjects[i].isTextured = value;
                }
            }
        }

        /// <summary>
        /// Existing render objects are cleared and reused rather than removed, so objects beyond
        /// this call's chunk count stay in the collection, empty. With no faces, nothing is rebuilt
        /// after the clear.
        /// </summary>
        public void UpdateMeshFromDXF(Device device, CityObjectMeshData cityObjectData)
        {
            int i;

            for (i = 0; i <= CityMeshRenderObjects.Count - 1; i++)
            {
                if (CityMeshRenderObjects[i].objectTexture != null)
                {
                    if (CityMeshRenderObjects[i].objectTexture.IsDisposed == false) { CityMeshRenderObjects[i].objectTexture.Dispose(); }
                }
                CityMeshRenderObjects[i].Clear();
            }
            CityMeshLines.ClearAll();

            if (cityObjectData.LoadedDXFFaces.Count > 0)
            {
                System.Drawing.Color[] colorArray = cityObjectData.LoadedDXFFaces.SetColorArray();
                int nCollectionCount = cityObjectData.LoadedDXFFaces.Count;

                // 65532 / 3 = 21844 faces, so each chunk stays within 65532 vertices when every
                // face has its own three vertices.
                int roughVertexBufferSize = 65532 / 3;//approx 21,844 faces per render object
                int nRenderObjects = (int)Math.Ceiling(nCollectionCount / (double)roughVertexBufferSize);
                // The last chunk also takes the remainder. Example: 50000 faces gives ceil(50000 /
                // 21844) = 3 objects and 16666 faces each; the ranges are 0–16665, 16666–33331 and
                // 33332–49999, so the last holds 16668 faces.
                int actualFacesPerObject = nCollectionCount / nRenderObjects;
                
                for (i = 0; i <= nRenderObjects - 1; i++)
                {
                    // Render objects are created lazily, so a larger mesh grows the collection and
                    // a smaller one reuses its first entries.
                    if (i >= CityMeshRenderObjects.Count)//need to add new render objects
                    {//add a new one
                        RenderObject ro = new RenderObject();
                        InitializeRenderObject(ro);
                        CityMeshRenderObjects.Add(ro);
                    }

                    if (i < (nRenderObjects - 1))
                    {
                        UpdateCityMeshRenderObjectFromDXF(device, CityMeshRenderObjects[i], i * actualFacesPerObject, (i + 1) * actualFacesPerObject - 1, cityObjectData, colorArray);
                    }
                    else
                    {
                        UpdateCityMeshRenderObjectFromDXF(device, CityMeshRenderObjects[i], i * actualFacesPerObject, nCollectionCount - 1, cityObjectData, colorArray);
                    }
                }
            }

            //now do the lines
            if (cityObjectData.LoadedDXFLines.Count > 0 && cityObjectData.isLinesVisible == true)
            {
                int roughVertexBufferSize = 10000; //lines per render object
                // The divisor is 20000, so each chunk holds up to about 20000 lines even though
                // the constant is 10000.
                int nRenderObjects = (int)Math.Ceiling(cityObjectData.LoadedDXFLines.Count / ((double)roughVertexBufferSize * 2.0));
                int actualLinesPerObject = cityObjectData.LoadedDXFLines.Count / nRenderObjects;
                CityMeshLines.NumberOfLines = new int[nRenderObjects];
                int lineStartIndex = 0;
                int lineEndIndex = 0;

                for (i = 0; i <= nRenderObjects - 1; i++)
                {
                    // The end index is inclusive and the next chunk starts one past it, so middle
                    // chunks hold actualLinesPerObject + 1 lines. Example: 45000 lines gives 3
                    // chunks and actual = 15000; the ranges are 0–15000, 15001–30001 and
                    // 30002–44999, and the Min clamps the last one to the final line.
                    lineEndIndex = Math.Min(lineStartIndex + actualLinesPerObject, cityObjectData.LoadedDXFLines.Count - 1);
                    DumpMeshLinesToVertexBuffer(device, cityObjectData, i, lineStartIndex, lineEndIndex);
                    lineStartIndex = lineEndIndex + 1;
                }
            }
        }

        /// <summary>
        /// Generates a vertex buffer filled with simple position only vertices to hold the line buffer information from dxf mesh
        /// </summary>
        private void DumpMeshLinesToVertexBuffer(Device device, CityObjectMeshData cityObjectData, int iVertexBufferIndex, int iIndexFrom, int iIndexTo)
        {
            // The count is stored before the size check, so an empty range still records 0 lines
            // for this buffer index.
            CityMeshLines.NumberOfLines[iVertexBufferIndex] = (iIndexTo - iIndexFrom + 1);//capture the number of lines for this vertex buffer bit
            int nVertices = ((iIndexTo - iIndexFrom + 1) * 2);

            if (nVertices > 0)
            {
                CustomVertex.PositionOnly[] positionVertices;
                positionVertices = new CustomVertex.PositionOnly[nVertices];

                // Each line takes two consecutive vertices, 2*i and 2*i+1, matching a line-list
                // layout.
                for (int i = 0; i <= (CityMeshLines.NumberOfLines[iVertexBufferIndex] - 1); i++)
                {
                    if (cityObjectData.isLayerVisible[cityObjectData.LoadedDXFLines[iIndexFrom + i].iLayerIndex] == true)
                    {
                        positionVertices[2*i].Position = GetTransformedCoordinate(cityObjectData.LoadedDXFLines[iIndexFrom + i].v1, cityObjectData);
                        positionVertices[2*i+1].Position = GetTransformedCoordinate(cityObjectData.LoadedDXFLines[iIndexFrom + i].v2, cityObjectData);
                    }
                    else
                    {
                        // Lines on hidden layers are written as zero-length segments at the
                        // origin, so the buffer keeps one slot per line and NumberOfLines stays
                        // valid.
                        positionVertices[2*i].Position = new Vector3(0, 0, 0);
                        positionVertices[2*i+1].Position = new Vector3(0, 0, 0);
                    }
                }

                // The lock range 0,0 covers the whole buffer, and the managed pool gives the
                // buffer a system-memory copy that Direct3D restores itself.
                VertexBuffer positionVertexBuffer = new VertexBuffer(device, nVertices * CustomVertex.PositionOnly.StrideSize, Usage.WriteOnly, CustomVertex.PositionOnly.Format, Pool.Managed);
                using (DataStream positionStream = positionVertexBuffer.Lock(0, 0, LockFlags.None))
                {
                    positionStream.WriteRange<CustomVertex.PositionOnly>(positionVertices);
                }
                positionVertexBuffer.Unlock();

                // A buffer with this index replaces the old entry; otherwise the buffer is
                // appended. This keeps each index in line with NumberOfLines[iVertexBufferIndex].
                if (iVertexBufferIndex < CityMeshLines.Count)
                {
                    CityMeshLines[iVertexBufferIndex] = positionVertexBuffer;
                }
                else
                {
                    CityMeshLines.Add(positionVertexBuffer);
                }
            }
        }

        /// <summary>
        /// Updates a cityMeshRenderObject with dxf mesh vertex data.
        /// </summary>
        private void UpdateCityMeshRenderObjectFromDXF(Device device, RenderObject renderObject, int iIndexFrom, int iIndexTo, CityObjectMeshData cityObjectData, System.Drawing.Color[] colorArray)
        {
            // iIndexTo is inclusive, so the range 0–16665 gives 16666 triangles and 49998
            // vertices.
            int nTriangles = iIndexTo - iIndexFrom + 1;//number of triangles or the number of dxf faces
            int nVertices = nTriangles * 3;
            int nColors = colorArray.Length;

            if (renderObject.objectTexture != null)
            {
                if (renderObject.objectTexture.IsDisposed == false) { renderObject.objectTexture.Dispose(); }
            }
            // A new colour-map texture is built from the whole colour array for each chunk, after
            // any previous texture on this object has been disposed.
            renderObject.objectTexture = TextureManager.LoadTextureFromBitmap(Colours.GenerateColorMap(colorArray), device);
            renderObject.objectMesh = new CustomMesh(nTriangles, nVertices, MeshFlags.Managed, VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1, device);

            CustomVertex.PositionNormalTextured[] normalVertices;
            normalVertices = new CustomVertex.PositionNormalTextured[nVertices];

            for (int i = 0; i <= (nTriangles - 1); i++)
            {
                // The isLayerVisible lookup needs every face's layer index to fall inside the
                // visibility array.
                if (cityObjectData.isLayerVisible[cityObjectData.LoadedDXFFaces[iIndexFrom + i].iLayerIndex] == true)
                {//transform the texture coords between 0 and 1 for each color
                    // U is (colour index + 0.5) / colour count, the middle of that colour's
                    // 1/nColors band. Example: 4 colours and index 2 give 2.5 / 4 = 0.625. V is 0,
                    // 0, 1 across the three corners.
                    normalVertices[3 * i] = new CustomVertex.PositionNormalTextured(GetTransformedCoordinate(cityObjectData.LoadedDXFFaces[iIndexFrom + i].v1, cityObjectData), new Vector3(1, 0, 0), ((cityObjectData.LoadedDXFFaces[iIndexFrom + i].iColorIndex + 0.5f) / nColors), 0.0f);
                    normalVertices[3 * i + 1] = new CustomVertex.PositionNormalTextured(GetTransformedCoordinate(cityObjectData.LoadedDXFFaces[iIndexFrom + i].v2, cityObjectData), new Vector3(1, 0, 0), ((cityObjectData.LoadedDXFFaces[iIndexFrom + i].iColorIndex + 0.5f) / nColors), 0.0F);
                    normalVertices[3 * i + 2] = new CustomVertex.PositionNormalTextured(GetTransformedCoordinate(cityObjectData.LoadedDXFFaces[iIndexFrom + i].v3, cityObjectData), new Vector3(1, 0, 0), ((cityObjectData.LoadedDXFFaces[iIndexFrom + i].iColorIndex + 0.5f) / nColors), 1.0F);
                }
                else
                {
                    // Faces on hidden layers become degenerate triangles at the origin, so vertex
                    // slots and the sequential indices keep their one-to-one layout.
                    normalVertices[3 * i] = new CustomVertex.PositionNormalTextured(new Vector3(0, 0, 0), new Vector3(1, 0, 0), 0, 0);
                    normalVertices[3 * i + 1] = new CustomVertex.PositionNormalTextured(new Vector3(0, 0, 0), new Vector3(1, 0, 0), 0, 0);
                    normalVertices[3 * i + 2] = new CustomVertex.PositionNormalTextured(new Vector3(0, 0, 0), new Vector3(1, 0, 0), 1.0F, 1.0F);
                }
            }

            renderObject.objectMesh.VertexBuffer.Lock(0, 0, LockFlags.None).WriteRange<CustomVertex.PositionNormalTextured>(normalVertices);
            renderObject.objectMesh.VertexBuffer.Unlock();

            //set the indices for the render object Mesh
            UInt32[] indices;
            // Indices simply count 0 to 3n−1, so no vertices are shared and triangle i uses
            // vertices 3i, 3i+1 and 3i+2.
            indices = new UInt32[3 * nTriangles];
            for (UInt32 i = 0; i < 3 * nTriangles; i++)
            {
                indices[i] = i;
            }
            renderObject.objectMesh.SetIndices(indices, device);

            // Runs after the vertices and indices are in place; the constant (1,0,0) normals
            // written above are only initial values.
            renderObject.objectMesh.ComputeNormals();
        }

        /// <summary>
        /// returns the transformed coordinate of a mesh point by applying the transformations given in cityObjectData
        ///  </summary>
        private Vector3 GetTransformedCoordinate(Vector3 v, CityObjectMeshData cityObjectData)
        {
            // The base point is subtracted first, then the result is divided by Scale when Scale
            // is positive; zero or negative Scale leaves the offset unscaled. Example: v =
            // (110,20,0), base (100,0,0) and Scale 2 give (5,10,0).
            Vector3 outputPosition = v;

            outputPosition = Vector3.Subtract(outputPosition, cityObjectData.BasePoint);
            if (cityObjectData.Scale > 0)
            {
                outputPosition.X /= cityObjectData.Scale;
                outputPosition.Y /= cityObjectData.Scale;
                outputPosition.Z /= cityObjectData.Scale;
            }
            return outputPosition;
        }

        /// <summary>
        /// Renders the city mesh render objects to the currently set host buffer
        ///  </summary>
        public void Render(Device device, Effect effect, Matrix ViewMatrix, bool isRenderLines)
        {
            // Draws at the origin offset by passing Vector3.Zero, which leaves the line
            // collection's stored Position unchanged.
            Render(device, effect, ViewMatrix, Vector3.Zero, isRenderLines);
        }

        /// <summary>
        /// Renders the city mesh render objects to the currently set host buffer
        ///  </summary>
        public void Render(Device device, Effect effect, Matrix ViewMatrix, Vector3 drawPosition, bool isRenderLines)
        {
            if (isRenderLines)
            {
                // A zero drawPosition keeps whatever Position the lines already have, so the lines
                // cannot be moved back to the origin through this overload.
                if (drawPosition != Vector3.Zero)
                {
                    CityMeshLines.Position = drawPosition;
                }
                // The line colour is reset to DarkGray on every call, overriding any colour set
                // elsewhere.
                CityMeshLines.LineColor = Color.DarkGray;
                CityMeshLines.Render(device, effect);
            }
            else
            {
                for (int i = 0; i <= CityMeshRenderObjects.Count - 1; i++)
                {
                    CityMeshRenderObjects[i].Render(device, effect, ViewMatrix, drawPosition);
                }
            }
        }

        /// <summary>
        /// Two materials and two subsets are set up; SetMaterials fills both, giving the second a
        /// fixed emissive term.
        /// </summary>
        private void InitializeRenderObject(RenderObject renderObject)
        {
            renderObject.materials = new Material[2];
            renderObject.isShadowCaster = true;
            renderObject.isShadowed = true;
            renderObject.nSubsets = 2;
            SetMaterials(renderObject, Color.WhiteSmoke);
            renderObject.isModelEffectOverrideValid = true;
        }

        /// <summary>
        /// Sets the render object material properties to the defaults based on an input base color
        /// This ensures a pure color object appears under different light conditions
        ///  </summary>
        public void SetMaterials(System.Drawing.Color baseColor)
        {
            // Applies to every existing render object only; objects added by a later
            // UpdateMeshFromDXF get WhiteSmoke from InitializeRenderObject instead.
            for (int i = 0; i < CityMeshRenderObjects.Count; i++)
            {
                SetMaterials(CityMeshRenderObjects[i], baseColor);
            }
        }
        public void SetMaterials(Color baseColor)
        {
            for (int i = 0; i < CityMeshRenderObjects.Count; i++)
            {
                SetMaterials(CityMeshRenderObjects[i], baseColor);
            }
        }

        public void SetMaterials(System.Drawing.Color baseColor, int Alpha)
        {
            for (int i = 0; i < CityMeshRenderObjects.Count; i++)
            {
                SetMaterials(CityMeshRenderObjects[i], baseColor, Alpha);
            }
        }
        public void SetMaterials(Color baseColor, int Alpha)
        {
            for (int i = 0; i < CityMeshRenderObjects.Count; i++)
            {
                SetMaterials(CityMeshRenderObjects[i], baseColor, Alpha);
            }
        }

        private void SetMaterials(RenderObject renderObject, Color baseColor)
        {
            // The chosen alpha depends on the current isTransparent state, so calling order
            // matters: set transparency before colouring.
            SetMaterials(renderObject, baseColor, l_isTransparent == true ? alpha : BaseAlpha);
        }

        private void SetMaterials(RenderObject renderObject, System.Drawing.Color baseColor)
        {
            SetMaterials(renderObject, baseColor, l_isTransparent == true ? alpha : BaseAlpha);
        }

        private void SetMaterials(RenderObject renderObject, Color baseColor, int alpha)
        {
            renderObject.materials[0] = new Material();
            // The 0–255 channel bytes and the alpha go into Color4 as floats without being scaled
            // to the 0–1 range.
            renderObject.materials[0].Diffuse = new Color4((float)baseColor.R, (float)baseColor.G, (float)baseColor.B, (float)alpha);
            renderObject.materials[0].Ambient = renderObject.materials[0].Diffuse;
            renderObject.materials[0].Specular = renderObject.materials[0].Diffuse;
            // The second material starts from the first, then gets its own emissive of 50 in every
            // channel.
            renderObject.materials[1] = renderObject.materials[0];
            renderObject.materials[1].Emissive = new Color4(50F, 50F, 50F, 50F);
        }

        private void SetMaterials(RenderObject renderObject, System.Drawing.Color baseColor, int alpha)
        {
            renderObject.materials[0] = new Material();
            renderObject.materials[0].Diffuse = new Color4((float)baseColor.R, (float)baseColor.G, (float)baseColor.B, (float)alpha);
            renderObject.materials[0].Ambient = renderObject.materials[0].Diffuse;
            renderObject.materials[0].Specular = renderObject.materials[0].Diffuse;
            renderObject.materials[1] = renderObject.materials[0];
            renderObject.materials[1].Emissive = new Color4(50F, 50F, 50F, 50F);
        }

        public bool isTransparent
        {
            get { return l_isTransparent; }
            set
            {
                // The flag is stored before the loop so that SetMaterials picks the matching
                // alpha. Every render object is reset to WhiteSmoke, which discards any colour set
                // earlier.
                l_isTransparent = value;
                for (int i = 0; i < CityMeshRenderObjects.Count; i++)
                {
                    SetMaterials(CityMeshRenderObjects[i], Color.WhiteSmoke);
                }
            }
        }
    }

    /// <summary>
    /// Loads a fixed mesh from a resource embedded in the executing assembly and draws it with one
    /// white material at a scale of 0.08.
    /// </summary>
    public class ElephantObject : RenderObject
    {
        /// <summary>
        /// The manifest resource name is the assembly's default namespace plus folder and file
        /// name; a different name makes GetManifestResourceStream return null.
        /// </summary>
        private string ELEPHANT_TEMPLATE_FILE = "TorraVia.RenderStructures.RoadObjects.elephant500.x";

        public ElephantObject(Device device)
        {
            GenerateMesh(device);
        }

        private void GenerateMesh(Device device)
        {
            // One material and one subset, matching a single-subset mesh; the colour channels are
            // written as 255 floats, the same 0–255 convention as CityMeshObject.
            materials = new Material[1];
            isShadowCaster = true;
            isShadowed = true;
            nSubsets = 1;

            materials[0] = new Material();
            materials[0].Diffuse = new Color4(255, 255, 255, 255);
            materials[0].Ambient = materials[0].Diffuse;
            materials[0].Specular = materials[0].Diffuse;

            System.IO.Stream fs = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(ELEPHANT_TEMPLATE_FILE);
            objectMesh = CustomMesh.FromStream(fs, MeshFlags.Managed, device);

            scale = 0.08f;
        }
    }
}
