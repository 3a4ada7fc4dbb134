/*
 * Wraps a Direct3D 9 vertex buffer and one or more 32-bit index buffers into a triangle-list mesh,
 * and adds small conversions from Assimp and System.Drawing types to SharpDX ones. The constructor
 * works out a vertex declaration and a per-vertex stride from the vertex format, then sizes the
 * vertex buffer from them. Callers then write vertices through the public VertexBuffer and pass
 * indices to SetIndices. FromFile and FromStream import a scene with Assimp, fill a mesh this way
 * and return the first one. ComputeNormals reads both buffers back, so it must run after vertices
 * and indices are written; DrawSubset draws either the single index set or the per-subset buffers
 * built by UpdateSubsets.
 */
using System;
using SharpDX.Direct3D9;
using System.Collections.Generic;
using SharpDX;

namespace TorraVia.RenderStructures
{
    /// <see cref="https://www.gamedev.net/articles/programming/graphics/a-simple-and-light-directx-wrapper-rev-2-r1695/"/>
    public class CustomMesh : IDisposable
    {


        /// <summary>
        /// Set once Dispose(bool) has run; any later call to it returns at once.
        /// </summary>
        bool disposed = false;

        /// <summary>
        /// Public so that creators can write vertex data into it straight after construction; its
        /// byte size is numVertices times stride.
        /// </summary>
        public VertexBuffer VertexBuffer;
        /// <summary>
        /// The single index set written by SetIndices; it is drawn when no subset buffers exist and
        /// is read back by ComputeNormals.
        /// </summary>
        IndexBuffer IndexBuffer;

        // Optional attribute data
        IndexBuffer[] indexBuffers;
        /// <summary>
        /// Copy of the last array given to SetIndices, handed out by GetIndices; null until
        /// SetIndices runs.
        /// </summary>
        uint[] indices;
        /// <summary>
        /// Triangle count given to the constructor; it sets the primitive count for the single
        /// index set and how many indices ComputeNormals reads.
        /// </summary>
        int numberOfFaces;
        /// <summary>
        /// Triangle count of each subset buffer, kept parallel to indexBuffers and filled by
        /// UpdateSubsets.
        /// </summary>
        int[] numberOfFacesPerSubset;

        protected int numVertices;

        protected MeshFlags options;
        protected VertexFormat vertexFormat;
        protected VertexDeclaration vertexDeclaration;
        /// <summary>
        /// Bytes per vertex, set as a side effect of BuildVertexDeclarationFromVertexFormat; for
        /// Position | Normal it is 24.
        /// </summary>
        protected short stride;
        public int NumberOfFaces { get { return numberOfFaces; } }

        /// <summary>
        /// Vertex contents and indices are not written here: the caller fills VertexBuffer and
        /// calls SetIndices afterwards. Example: 4 vertices of Position | Normal give a 4 * 24 =
        /// 96-byte buffer.
        /// </summary>
        public CustomMesh(int numFaces, int numVertices, MeshFlags options, VertexFormat vertexFormat, Device device)
        {
            this.numberOfFaces = numFaces;
            this.numVertices = numVertices;
            this.options = options;
            this.vertexFormat = vertexFormat;

            Usage usage = Usage.WriteOnly;
            Pool pool = Pool.Default;


            // HasFlag with a combined value is true only when both flags are set; every creator in
            // this code passes both, so their buffers use the managed pool.
            if (options.HasFlag(MeshFlags.Managed | MeshFlags.VertexBufferManaged))
            {
                pool = Pool.Managed;
            }
            else
            {
                pool = Pool.Default;
            }


            // Must run before the buffer is created because it sets stride; while stride is still
            // 0, the buffer size would be 0.
            vertexDeclaration = BuildVertexDeclarationFromVertexFormat(vertexFormat, device);

            VertexBuffer = new VertexBuffer(device, numVertices * stride, usage, vertexFormat, pool);
        }

        /// <summary>
        /// World matrix carried with the mesh; Quad sets it to a uniform scaling.
        /// </summary>
        public Matrix toWorld;

        /// <summary>
        /// Binds the vertex buffer to stream 0 with the computed stride and the mesh's format, then
        /// picks the index set. With no subset buffers only index 0 draws, using the single index
        /// set, and any other index draws nothing. With subsets, the index selects a buffer and its
        /// face count, and an index outside the array throws IndexOutOfRangeException.
        /// </summary>
        public void DrawSubset(int indexBufferIndex, Device device)
        {
            device.SetStreamSource(0, VertexBuffer, 0, stride);

            device.VertexFormat = vertexFormat;
            
            if(indexBuffers == null || indexBuffers.Length == 0)
            {
                // draw this itself, since it is the only set of indices is the 0th set
                if(indexBufferIndex == 0)
                    DrawSubset(device, IndexBuffer, this.numberOfFaces);
            }
            else
            {
                DrawSubset(device, indexBuffers[indexBufferIndex], numberOfFacesPerSubset[indexBufferIndex]);
            }
        }


        /// <summary>
        /// Subsets whose index list was empty hold null buffers, and they are skipped here.
        /// </summary>
        void DrawSubset(Device device, IndexBuffer indexBuffer, int numberOfFaces)
        {

            if (indexBuffer == null) return;


            device.Indices = indexBuffer; // another icky one


            // The indexed draw starts at index 0 with base vertex 0 across all numVertices
            // vertices, so subset indices must point into the shared vertex buffer directly. A
            // disposed buffer falls back to a non-indexed draw of the mesh's total face count.
            if (indexBuffer != null && !indexBuffer.IsDisposed)
                device.DrawIndexedPrimitive(PrimitiveType.TriangleList, 0, 0, numVertices, 0, numberOfFaces); // here's the icky one. It is very simple to make things slower by using the wrong drawing calls
            else
                device.DrawPrimitives(PrimitiveType.TriangleList, 0, this.numberOfFaces);
        }

        /// <summary>
        /// Replaces the single index set. Indices are stored as 32-bit values, 4 bytes each, so 6
        /// indices give a 24-byte buffer. numberOfFaces is not changed here, so the array must hold
        /// at least three indices per constructor face for drawing and for ComputeNormals.
        /// </summary>
        public void SetIndices(uint[] indices, Device device)
        {
            // if the old index is not null, dispose of it

            if (IndexBuffer != null && !IndexBuffer.IsDisposed)
            {
                IndexBuffer.Dispose();
            }

            // create a copy of the indices, for querying reasons
            this.indices = (uint[])indices.Clone();

            // The last argument, false, selects 32-bit indices to match uint; the managed pool
            // keeps a copy that can be locked and read back later.
            IndexBuffer = new IndexBuffer(device, sizeof(uint) * indices.Length, Usage.None, Pool.Managed, false);


            // write the indices to the index buffer

            using (DataStream stream = IndexBuffer.Lock(0, sizeof(uint) * indices.Length, LockFlags.None))
            {
                stream.WriteRange(indices);
            }
            // The using block disposes the stream before the buffer is unlocked.
            IndexBuffer.Unlock();

        }

        /// <summary>
        /// Returns the stored copy itself, so changes to the returned array alter what later calls
        /// see; null before SetIndices.
        /// </summary>
        public uint[] GetIndices()
        {
            return indices;
        }

        /// <summary>
        /// Replaces every subset buffer with one 32-bit index buffer per list. A null or empty
        /// array leaves no subsets, so DrawSubset falls back to the single index set; in that case
        /// numberOfFacesPerSubset keeps its old contents.
        /// </summary>
        public void UpdateSubsets(Device device, List<uint>[] attributeListArray)
        {
            if (indexBuffers != null)
            {
                // if the old indexBuffers is not null, dispose of it
                foreach (IndexBuffer indexBuffer in indexBuffers)
                {
                    if (indexBuffer != null && !indexBuffer.IsDisposed)
                    {
                        indexBuffer.Dispose();
                    }
                }
            }
            

            // if there is no attribute list, clear

            if(attributeListArray == null || attributeListArray.Length == 0)
            {
                indexBuffers = null;
            }
            else
            {
                // there should be at least 1 attribute array

                indexBuffers = new IndexBuffer[attributeListArray.Length];
                numberOfFacesPerSubset = new int[attributeListArray.Length];
                for (int subset_i = 0; subset_i < attributeListArray.Length; subset_i++)
                {
                    // for each attribute subset, store it in an index buffer
                    List<uint> attList = attributeListArray[subset_i];

                    // Integer division drops leftover indices, so 7 indices give 2 faces.
                    numberOfFacesPerSubset[subset_i] = attList.Count / 3;

                    // An empty list leaves a null entry, which the draw path skips.
                    if (attList.Count > 0)
                    {
                        indexBuffers[subset_i] = new IndexBuffer(device, sizeof(uint) * attList.Count, Usage.None, Pool.Managed, false);

                        using (DataStream stream = indexBuffers[subset_i].Lock(0, sizeof(uint) * attList.Count, LockFlags.None))
                        {
                            stream.WriteRange(attList.ToArray());
                        }

                        indexBuffers[subset_i].Unlock();

                    }
                       
                }

                

            }
        }


        /// <summary>
        /// This method requires that the vertex buffer contains a normal of format Vector3
        /// Reads the index buffer, and the positions of the vertex buffer
        /// For each face, 
        /// The number of faces that a particular vertex is a part of is calculated
        /// The sum of the normals of each of the neighbouring triangles are calculated, and set as the vertex's normal
        /// Must be called in the initialization method
        /// </summary>
        public void ComputeNormals()
        {
            // this method requires the index buffer, and vertex buffer to be available


            // read from the index buffer 


            uint[] indexList = new uint[numberOfFaces * 3];

            // SetIndices must already have run with at least numberOfFaces * 3 indices; the
            // managed pool lets the buffer be locked for reading.
            using (DataStream stream = IndexBuffer.Lock(0, sizeof(uint) * numberOfFaces * 3, LockFlags.None))
            {
                stream.ReadRange(indexList, 0, numberOfFaces * 3);
            }

            IndexBuffer.Unlock();

            // -1 marks an element that was not found; normals are written only when both a
            // position and a normal element exist, and otherwise the method does nothing.
            short posOffset = -1;
            short normOffset = -1;
            foreach (var element in vertexDeclaration.Elements)
            {
                if (element.Usage == DeclarationUsage.Position)
                {
                    posOffset = (short)element.Offset;
                }
                else if (element.Usage == DeclarationUsage.Normal)
                {
                    normOffset = (short)element.Offset;
                }
            }


            if(posOffset >= 0 && normOffset >= 0)
            {
                List<Vector3> positions = new List<Vector3>();

                // Each pass starts on a vertex boundary: skip posOffset, read 12 bytes, then skip
                // the rest of the stride. With stride 24 and posOffset 0 that is skip 0, read 12,
                // skip 12, which lands on the next vertex at byte 24.
                using (DataStream stream = VertexBuffer.Lock(0, stride * numVertices, LockFlags.None))
                {
                    for(int i = 0; i < numVertices; i++)
                    {
                        stream.Seek(posOffset, System.IO.SeekOrigin.Current);
                        positions.Add(stream.Read<Vector3>());
                        stream.Seek(stride - posOffset - 3 * sizeof(float), System.IO.SeekOrigin.Current); 
                    }
                }

                VertexBuffer.Unlock();

                // positions are now read into the vector3 buffer


                // unvectorized implementation

                int[] facesSharing = new int[numVertices];
                Vector3[] normalsSharing = new Vector3[numVertices];

                for(int face_i = 0; face_i < numberOfFaces; face_i++)
                {
                    int face_first_index = face_i * 3;

                    // compute this face's normal
                    Vector3 faceNormal = Vector3.Cross(positions[(int)indexList[face_first_index + 1]] - positions[(int)indexList[face_first_index]], 
                                                       positions[(int)indexList[face_first_index + 2]] - positions[(int)indexList[face_first_index]]);
                    faceNormal.Normalize();
                    // Counts how many triangles touch each vertex; this count is the divisor for
                    // the average below.
                    facesSharing[indexList[face_first_index]]++;
                    facesSharing[indexList[face_first_index + 1]]++;
                    facesSharing[indexList[face_first_index + 2]]++;


                    normalsSharing[indexList[face_first_index]] += faceNormal;
                    normalsSharing[indexList[face_first_index + 1]] += faceNormal;
                    normalsSharing[indexList[face_first_index + 2]] += faceNormal;
                }

                for(int vertex_i = 0; vertex_i < numVertices; vertex_i++)
                {
                    // Average of the unit face normals, not normalized again: two faces with
                    // perpendicular normals give a vector of length about 0.71. Every vertex must
                    // belong to at least one face, since the divisor is that count.
                    normalsSharing[vertex_i] = normalsSharing[vertex_i] / facesSharing[vertex_i];
                }


                // Writes only the 12 normal bytes of each vertex and leaves positions and other
                // elements as they were; with stride 24 and normOffset 12 each pass is skip 12,
                // write 12, skip 0.
                using (DataStream stream = VertexBuffer.Lock(0, stride * numVertices, LockFlags.None))
                {
                    for (int i = 0; i < numVertices; i++)
                    {
                        stream.Seek(normOffset, System.IO.SeekOrigin.Current);
                        stream.Write(normalsSharing[i]);
                        stream.Seek(stride - normOffset - 3 * sizeof(float), System.IO.SeekOrigin.Current);
                    }
                }

                VertexBuffer.Unlock();



            }

        }



        /// <summary>
        /// Encodes the vertex formats, the declaration usages, and sets the stride of CustomMesh
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        VertexDeclaration BuildVertexDeclarationFromVertexFormat(VertexFormat format, Device device)
        {
            List<VertexElement> elements = new List<VertexElement>();

            short offset = 0;
            // Enum.GetValues returns values in ascending numeric order, so elements are laid out
            // in that order whatever order the flags were combined in. Each flag present adds an
            // element at the running offset: Position | Normal puts Position at 0 and Normal at
            // 12, for a stride of 24.
            foreach (VertexFormat testFormat in Enum.GetValues(typeof(VertexFormat)))
            {

                if (testFormat != VertexFormat.None && format.HasFlag(testFormat))
                {
                    // build a vertex element accordingly
                    DeclarationType decType = DeclarationType.Float3;
                    // Flags not matched in the switch keep these defaults: a three-float element
                    // tagged as Position.
                    DeclarationUsage decUsage = DeclarationUsage.Position;

                    short stride_inc = 3 * sizeof(float);

                    switch (testFormat)
                    {
                        case VertexFormat.Position:
                            decUsage = DeclarationUsage.Position;
                            break;

                        case VertexFormat.Normal:
                            decUsage = DeclarationUsage.Normal;
                            break;

                        case VertexFormat.Diffuse:
                            decType = DeclarationType.Color;
                            decUsage = DeclarationUsage.Color;
                            // Diffuse colour is one packed 4-byte value.
                            stride_inc = sizeof(Int32);
                            break;

                        case VertexFormat.Texture0:
                        case VertexFormat.Texture1:
                        case VertexFormat.Texture2:
                        case VertexFormat.Texture3:
                        case VertexFormat.Texture4:
                        case VertexFormat.Texture5:
                        case VertexFormat.Texture6:
                        case VertexFormat.Texture7:
                        case VertexFormat.Texture8:
                            // Each texture flag is laid out as one two-float coordinate set of 8
                            // bytes.
                            decType = DeclarationType.Float2;
                            decUsage = DeclarationUsage.TextureCoordinate;
                            stride_inc = 2 * sizeof(float);
                            break;
                    }

                    // Every element sits in stream 0 with usage index 0, matching the single
                    // stream bound by DrawSubset.
                    elements.Add(new VertexElement(0, offset, decType, DeclarationMethod.Default, decUsage, 0));

                    offset += stride_inc;
                }
            }


            // add the end of the declaration thing

            elements.Add(VertexElement.VertexDeclarationEnd);

            // The constructor relies on this side effect to size the vertex buffer, and DrawSubset
            // uses it as the stream stride.
            stride = offset;

            return new VertexDeclaration(device, elements.ToArray());
        }

        public bool IsDisposed
        {
            get
            {
                return disposed;
            }
        }

        /// <summary>
        /// Imports the file with Assimp, converts each mesh in the scene and returns the first one,
        /// or null when the scene has no meshes; Assimp's log messages go to the console.
        /// </summary>
        public static CustomMesh FromFile(string fileName, MeshFlags meshFlags, Device device)
        {
            // use the AssimpLibrary
            var context = new Assimp.AssimpContext();

            // Sets Assimp's normal smoothing angle to 66 degrees.
            context.SetConfig(new Assimp.Configs.NormalSmoothingAngleConfig(66f));
            var logStream = new Assimp.LogStream((msg, userData) =>
            {
                Console.WriteLine(msg);
            });
            logStream.Attach();

            // Triangulate makes each face three indices, which the face counts and triangle-list
            // draws depend on; MakeLeftHanded and FlipWindingOrder convert the data to Direct3D's
            // left-handed convention.
            Assimp.Scene scene = context.ImportFile(fileName, Assimp.PostProcessSteps.MakeLeftHanded | Assimp.PostProcessSteps.FlipWindingOrder | Assimp.PostProcessSteps.Triangulate);

            context.Dispose();

            // convert all of the meshes to TorraVia format
            List<CustomMesh> meshes = new List<CustomMesh>();

            foreach (var scene_mesh in scene.Meshes)
            {
                meshes.Add(CustomMesh.ConvertAssImpMeshToCustomMesh(scene_mesh, device));
            }

            if (meshes.Count > 0)
                return meshes[0];
            else
                return null;

        }

        /// <summary>
        /// Same conversion as FromFile, but read from a stream; the ".x" hint tells Assimp to parse
        /// it as a DirectX .x file. The context is disposed before conversion, which works only
        /// from the returned scene.
        /// </summary>
        public static CustomMesh FromStream(System.IO.Stream fs, MeshFlags meshFlags, Device device)
        {
            Assimp.Scene scene;

            using (var context = new Assimp.AssimpContext())
            {
                context.SetConfig(new Assimp.Configs.NormalSmoothingAngleConfig(66f));
                var logStream = new Assimp.LogStream((msg, userData) =>
                {
                    Console.WriteLine(msg);
                });
                logStream.Attach();


                scene = context.ImportFileFromStream(fs, Assimp.PostProcessSteps.MakeLeftHanded | Assimp.PostProcessSteps.FlipWindingOrder | Assimp.PostProcessSteps.Triangulate, ".x");
            }
            

            // convert all of the meshes to TorraVia format
            List<CustomMesh> meshes = new List<CustomMesh>();

            foreach (var scene_mesh in scene.Meshes)
            {
                meshes.Add(CustomMesh.ConvertAssImpMeshToCustomMesh(scene_mesh, device));
            }

            // Cleared once every mesh has been copied into device buffers.
            scene.Clear();


            if (meshes.Count > 0)
                return meshes[0];
            else
                return null;
        }

        /// <summary>
        /// Converts an assimp mesh to a CustomMesh object.
        /// </summary>
        /// <param name="assImpMesh"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        static CustomMesh ConvertAssImpMeshToCustomMesh(Assimp.Mesh assImpMesh, Device device)
        {
            // The vertex layout is chosen from what the Assimp mesh holds. Only Position | Normal
            // and Position | Normal | Texture1 are written; any other combination, including
            // meshes with vertex colours or without normals, throws NotImplementedException.
            VertexFormat vertexFormat = GenerateVertexFormatFromAssImpMesh(assImpMesh);
            // FaceCount becomes numberOfFaces; after triangulation each face is three indices.
            CustomMesh customMesh = new CustomMesh(assImpMesh.FaceCount, assImpMesh.VertexCount, MeshFlags.Managed | MeshFlags.VertexBufferManaged, vertexFormat, device);

            // lock the vertex buffer and write to it

            if (vertexFormat == (VertexFormat.Position | VertexFormat.Normal))
            {
                // lock the vb
                using (DataStream vb_stream = customMesh.VertexBuffer.Lock(0,0, LockFlags.None))
                {
                    // Lock(0, 0) locks the whole buffer; vertices past the end of the normal list
                    // get (0, 0, 1).
                    for (int i = 0; i < assImpMesh.VertexCount; i++)
                    {
                        vb_stream.Write(new CustomVertex.PositionNormal(assImpMesh.Vertices[i].ToSharpDXVector3(),
                                                                        (i < assImpMesh.Normals.Count) ? assImpMesh.Normals[i].ToSharpDXVector3() : new Vector3(0,0,1)));
                    }
                }
                customMesh.VertexBuffer.Unlock();
            }
            else if (vertexFormat == (VertexFormat.Position | VertexFormat.Normal | VertexFormat.Diffuse))
            {
                throw new NotImplementedException();
            }
            else if( vertexFormat == (VertexFormat.Position | VertexFormat.Normal | VertexFormat.Texture1))
            {
                using (DataStream vb_stream = customMesh.VertexBuffer.Lock(0, 0, LockFlags.None))
                {
                    for (int i = 0; i < assImpMesh.VertexCount; i++)
                    {
                        // Only texture channel 0 is used, and only its X and Y.
                        vb_stream.Write(new CustomVertex.PositionNormalTextured
                            (
                            assImpMesh.Vertices[i].ToSharpDXVector3(),
                            (i < assImpMesh.Normals.Count) ? assImpMesh.Normals[i].ToSharpDXVector3() : new Vector3(0, 0, 1),
                            assImpMesh.TextureCoordinateChannels[0][i].ToSharpDXVector2()
                            ));
                    }
                }
                customMesh.VertexBuffer.Unlock();
            }
            else
            {
                throw new NotImplementedException();
            }

            // read the index buffer of the meshes
            uint[] indices = assImpMesh.GetUnsignedIndices();

            // A mesh with no indices gets no index buffer, so DrawSubset draws nothing for it.
            if (indices.Length != 0)
                customMesh.SetIndices(indices, device);

            return customMesh;
        }

        /// <summary>
        /// Reads the data within the assimp mesh, returns a VertexFormat object that describes what it has
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        static VertexFormat GenerateVertexFormatFromAssImpMesh(Assimp.Mesh mesh)
        {
            // Maps what the Assimp mesh holds to flags: no vertices gives None; otherwise
            // Position, plus Normal, Texture1 for texture channel 0 and Diffuse for colour channel
            // 0.
            VertexFormat result = VertexFormat.None;

            if (!mesh.HasVertices)
                return result;

            result = VertexFormat.Position;

            if (mesh.HasNormals)
                result |= VertexFormat.Normal;

            if (mesh.HasTextureCoords(0))
                result |= VertexFormat.Texture1;

            if (mesh.HasVertexColors(0))
                result |= VertexFormat.Diffuse;

            return result;
        }

        public void GenerateAdjacency(float p, int[] adjArray)
        {
            
        }

        #region Dispose

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~CustomMesh()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this mesh.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">False to prevent disposal of other managed objects besides this one.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against repeated calls; the buffer releases below run whatever the value of
            // disposing.
            if (disposed)
                return;

            {
                if (IndexBuffer != null)
                    IndexBuffer.Dispose();
                if (this.indexBuffers != null){
                    
                    foreach(IndexBuffer indexBuffer in indexBuffers)
                    {
                        // Null entries come from empty subset lists.
                        if (indexBuffer != null && !indexBuffer.IsDisposed)
                        {
                            indexBuffer.Dispose();
                        }
                    }
                    // Cleared so that DrawSubset no longer selects subset buffers.
                    indexBuffers = null;
                }
                
                if (VertexBuffer != null)
                    VertexBuffer.Dispose();
            }

            disposed = true;
        }


        #endregion
      
        
    }

    /// <see cref="https://www.gamedev.net/articles/programming/graphics/a-simple-and-light-directx-wrapper-rev-2-r1695/"/>

    public static class UtilExtensionMethods
    {
        public static SharpDX.Color ToSharpDXColor(this System.Drawing.Color col)
        {
            // SharpDX.Color takes bytes in R, G, B, A order, so the channels copy across
            // unchanged.
            return new SharpDX.Color(col.R, col.G, col.B, col.A);
        }
        

        public static SharpDX.Vector3 ToSharpDXVector3(this Assimp.Vector3D vec3)
        {
            return new SharpDX.Vector3(vec3.X, vec3.Y, vec3.Z);
        }
        public static SharpDX.Vector2 ToSharpDXVector2(this Assimp.Vector3D vec3)
        {
            // Drops Z, because Assimp stores texture coordinates as 3D vectors.
            return new SharpDX.Vector2(vec3.X, vec3.Y);
        }

    }
}
