// Stand-in for the AssimpNet model importer (assembly AssimpNet, namespace Assimp), holding only
// the members that TorraVia.RenderStructures (CustomMesh.FromFile / FromStream) calls. The native
// Assimp importer is not available, so an import reads its input and returns a scene with no
// meshes; CustomMesh then returns null and the callers draw nothing for that model.
using System;
using System.Collections.Generic;
using System.IO;

namespace Assimp
{
    [Flags]
    public enum PostProcessSteps
    {
        MakeLeftHanded = 0x4,
        Triangulate = 0x8,
        FlipWindingOrder = 0x1000000
    }

    public struct Vector3D
    {
        public float X;
        public float Y;
        public float Z;
    }

    public class Mesh
    {
        public List<Vector3D> Vertices = new List<Vector3D>();
        public List<Vector3D> Normals = new List<Vector3D>();
        public List<Vector3D>[] TextureCoordinateChannels = { new List<Vector3D>() };
        private readonly List<uint> indices = new List<uint>();

        public int VertexCount { get { return Vertices.Count; } }
        public int FaceCount { get { return indices.Count / 3; } }
        public bool HasVertices { get { return Vertices.Count > 0; } }
        public bool HasNormals { get { return Normals.Count > 0; } }

        public bool HasTextureCoords(int channel)
        {
            return channel >= 0 && channel < TextureCoordinateChannels.Length && TextureCoordinateChannels[channel].Count > 0;
        }

        public bool HasVertexColors(int channel)
        {
            // Always false in this stub, unlike AssimpNet, which reports whether that channel
            // holds vertex colors.
            return false;
        }

        public uint[] GetUnsignedIndices()
        {
            return indices.ToArray();
        }
    }

    public class Scene
    {
        public List<Mesh> Meshes = new List<Mesh>();

        public void Clear()
        {
            Meshes.Clear();
        }
    }

    public class LogStream
    {
        public delegate void LoggingCallback(string msg, string userData);

        private readonly LoggingCallback callback;

        public LogStream(LoggingCallback callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Empty in this stub, so the callback is never called; in AssimpNet, Attach sends the
        /// importer's log messages to it.
        /// </summary>
        public void Attach()
        {
        }
    }

    public class AssimpContext : IDisposable
    {
        private readonly List<Configs.NormalSmoothingAngleConfig> configs = new List<Configs.NormalSmoothingAngleConfig>();

        /// <summary>
        /// The config is only stored here and changes no import, unlike AssimpNet, where it sets
        /// the smoothing angle for generated normals.
        /// </summary>
        public void SetConfig(Configs.NormalSmoothingAngleConfig config)
        {
            configs.Add(config);
        }

        public Scene ImportFile(string file, PostProcessSteps steps)
        {
            using (Stream stream = File.OpenRead(file))
            {
                return ImportFileFromStream(stream, steps, Path.GetExtension(file));
            }
        }

        public Scene ImportFileFromStream(Stream stream, PostProcessSteps steps, string formatHint)
        {
            if (stream != null)
            {
                stream.CopyTo(Stream.Null);
            }
            return new Scene();
        }

        public void Dispose()
        {
            configs.Clear();
        }
    }
}

namespace Assimp.Configs
{
    public class NormalSmoothingAngleConfig
    {
        public float Value;

        public NormalSmoothingAngleConfig(float maxAngle)
        {
            Value = maxAngle;
        }
    }
}
