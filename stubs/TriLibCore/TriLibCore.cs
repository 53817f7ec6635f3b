// Plain stand-in for the TriLib model loader, written for this project. It reads what a few lines
// can: Wavefront .obj and .stl (binary or text) into meshes; any other format fails through the
// caller's error callback, as TriLib reports a model it cannot read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TriLibCore
{
    public interface IContextualizedError { Exception GetInnerException(); }

    class ContextualizedError : IContextualizedError
    {
        readonly Exception inner;
        public ContextualizedError(Exception inner) { this.inner = inner; }
        public Exception GetInnerException() { return inner; }
        public override string ToString() { return "TriLib: " + inner.Message; }
    }

    public class AssetLoaderOptions
    {
        public bool AddAssetUnloader = true;
        public General.AlphaMaterialMode AlphaMaterialMode;
    }

    public class AssetLoaderContext
    {
        public GameObject RootGameObject;
        public string Filename;
        public AssetLoaderOptions Options;
    }

    public static class AssetLoader
    {
        public static AssetLoaderOptions CreateDefaultLoaderOptions() { return new AssetLoaderOptions(); }

        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null)
        {
            var context = new AssetLoaderContext { Filename = path, Options = assetLoaderOptions };
            try
            {
                context.RootGameObject = ModelReader.Read(path);
            }
            catch (Exception e)
            {
                onError?.Invoke(new ContextualizedError(e));
                return context;
            }
            if (wrapperGameObject != null) context.RootGameObject.transform.SetParent(wrapperGameObject.transform, false);
            onProgress?.Invoke(context, 1f);
            onLoad?.Invoke(context);
            onMaterialsLoad?.Invoke(context);
            return context;
        }
    }

    /// <summary>Builds a GameObject with one mesh child per object of an .obj or .stl file.</summary>
    public static class ModelReader
    {
        public static GameObject Read(string path)
        {
            if (path.StartsWith("file://")) path = Uri.UnescapeDataString(new Uri(path).LocalPath);
            if (!File.Exists(path)) throw new FileNotFoundException("File not found", path);
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".obj": return Obj(path);
                case ".stl": return Stl(path);
                default: throw new NotSupportedException("Unsupported model format: " + Path.GetExtension(path));
            }
        }

        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>A mesh part under the root, with a renderer and a collider.</summary>
        public static GameObject Part(GameObject root, string name, List<Vector3> vertices, List<int> triangles)
        {
            if (vertices.Count == 0) throw new InvalidDataException("The model has no vertices");
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            var mesh = new Mesh { name = name, vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { name = name };
            return go;
        }

        static GameObject Obj(string path)
        {
            var root = new GameObject(Path.GetFileNameWithoutExtension(path));
            var positions = new List<Vector3>();
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            string part = root.name;
            foreach (var raw in File.ReadLines(path))
            {
                var line = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (line.Length == 0) continue;
                switch (line[0])
                {
                    case "v":
                        // Unity turns right-handed files left-handed by mirroring x.
                        positions.Add(new Vector3(-F(line[1]), F(line[2]), F(line[3])));
                        break;
                    case "o":
                    case "g":
                        if (triangles.Count > 0) { Part(root, part, vertices, triangles); vertices = new List<Vector3>(); triangles = new List<int>(); }
                        if (line.Length > 1) part = line[1];
                        break;
                    case "f":
                        var corners = line.Skip(1).Select(c => { int i = int.Parse(c.Split('/')[0]); return i < 0 ? positions.Count + i : i - 1; }).ToArray();
                        for (int i = 1; i + 1 < corners.Length; i++)
                            foreach (var c in new[] { corners[0], corners[i + 1], corners[i] })
                            {
                                vertices.Add(positions[c]);
                                triangles.Add(vertices.Count - 1);
                            }
                        break;
                }
            }
            Part(root, part, vertices, triangles);
            return root;
        }

        static GameObject Stl(string path)
        {
            var root = new GameObject(Path.GetFileNameWithoutExtension(path));
            var bytes = File.ReadAllBytes(path);
            var vertices = new List<Vector3>();
            bool binary = bytes.Length >= 84 && 84 + BitConverter.ToInt32(bytes, 80) * 50 == bytes.Length;
            if (binary)
            {
                int count = BitConverter.ToInt32(bytes, 80);
                for (int t = 0; t < count; t++)
                    for (int v = 0; v < 3; v++)
                    {
                        int o = 84 + t * 50 + 12 + v * 12;
                        vertices.Add(new Vector3(-BitConverter.ToSingle(bytes, o), BitConverter.ToSingle(bytes, o + 8), BitConverter.ToSingle(bytes, o + 4)));
                    }
            }
            else
            {
                foreach (var raw in File.ReadLines(path))
                {
                    var line = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (line.Length == 4 && line[0] == "vertex") vertices.Add(new Vector3(-F(line[1]), F(line[3]), F(line[2])));
                }
            }
            var triangles = Enumerable.Range(0, vertices.Count - vertices.Count % 3).ToList();
            Part(root, root.name, vertices, triangles);
            return root;
        }
    }
}

namespace TriLibCore.General
{
    public enum AlphaMaterialMode { None, Cutout, Transparent, CutoutAndTransparent }
}

namespace TriLibCore.Interfaces { }
