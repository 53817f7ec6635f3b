// Plain stand-in for the TriLib model loader, written for this project. It reads what a few lines
// can: Wavefront .obj and .stl (binary or text) into meshes, and glTF (.glb/.gltf) through
// SharpGLTF; any other format, or a damaged file, fails through the caller's error callback, as
// TriLib reports a model it cannot read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using G = SharpGLTF.Schema2;

namespace TriLibCore
{
    public interface IContextualizedError { }

    class ContextualizedError : IContextualizedError
    {
        readonly Exception inner;
        public ContextualizedError(Exception inner) { this.inner = inner; }
        public override string ToString() { return "TriLib: " + inner.Message; }
    }

    public class AssetLoaderOptions
    {
        /// <summary>
        /// Nothing in this stub reads these options. No unloader component is added to the loaded
        /// model, where TriLib adds one when this is true, and the alpha material mode has no
        /// effect either.
        /// </summary>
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

        /// <summary>
        /// Loading runs at once on the calling thread, so every callback has run before this
        /// returns, where TriLib loads in the background by default and calls back later. Progress
        /// is reported once, at 1, and materials count as loaded right after the model.
        /// </summary>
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

    /// <summary>Builds a GameObject with one mesh child per object of an .obj or .stl file, or per primitive of a glTF file.</summary>
    public static class ModelReader
    {
        public static GameObject Read(string path)
        {
            if (path.StartsWith("file://")) path = Uri.UnescapeDataString(new Uri(path).LocalPath);
            if (!File.Exists(path)) throw new FileNotFoundException("File not found", path);
            string ext = Path.GetExtension(path).ToLowerInvariant();
            // Only these four extensions are read, where TriLib also reads formats such as FBX.
            // Any other format throws here and so reaches the caller's onError.
            if (ext != ".obj" && ext != ".stl" && ext != ".glb" && ext != ".gltf") throw new NotSupportedException("Unsupported model format: " + Path.GetExtension(path));
            try
            {
                return ext == ".obj" ? Obj(path) : ext == ".stl" ? Stl(path) : Gltf(path);
            }
            catch (Exception e)
            {
                // A damaged or unreadable file: one clear error, naming the file, for the caller's error path.
                throw new InvalidDataException("Cannot read the model " + Path.GetFileName(path) + ": " + e.Message, e);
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

        /// <summary>
        /// Only positions and faces are read. The file's normals and texture coordinates and any
        /// .mtl materials are ignored, where TriLib imports them; normals are recalculated and each
        /// part gets a plain Standard material.
        /// </summary>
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

        // glTF is right-handed: like Unity's importers, mirror x (positions, normals, rotations), flip
        // the winding and turn v over (images are bottom-up here).
        static Vector3 V(System.Numerics.Vector3 v) { return new Vector3(-v.X, v.Y, v.Z); }

        static GameObject Gltf(string path)
        {
            var model = G.ModelRoot.Load(path, new G.ReadSettings { Validation = SharpGLTF.Validation.ValidationMode.TryFix });
            var root = new GameObject(Path.GetFileNameWithoutExtension(path));
            var nodes = model.DefaultScene?.VisualChildren ?? model.LogicalNodes.Where(n => n.VisualParent == null);
            foreach (var node in nodes) GltfNode(root.transform, node);
            if (root.GetComponentsInChildren<MeshFilter>().Length == 0) throw new InvalidDataException("The model has no meshes");
            return root;
        }

        /// <summary>A GameObject per node, placed by its local transform, with one part per triangle primitive of its mesh.</summary>
        static void GltfNode(Transform parent, G.Node node)
        {
            var go = new GameObject(node.Name ?? "Node" + node.LogicalIndex);
            go.transform.SetParent(parent, false);
            if (node.LocalTransform.TryDecompose(out var local))
            {
                go.transform.localPosition = V(local.Translation);
                go.transform.localRotation = new Quaternion(local.Rotation.X, -local.Rotation.Y, -local.Rotation.Z, local.Rotation.W);
                go.transform.localScale = new Vector3(local.Scale.X, local.Scale.Y, local.Scale.Z);
            }
            // A skinned mesh ignores its node's transform: in the bind pose its vertices are already in scene space.
            if (node.Skin != null) { go.transform.position = Vector3.zero; go.transform.rotation = Quaternion.identity; go.transform.localScale = Vector3.one; }
            var primitives = node.Mesh?.Primitives ?? new G.MeshPrimitive[0];
            for (int p = 0; p < primitives.Count; p++)
            {
                var prim = primitives[p];
                var positions = prim.GetVertexAccessor("POSITION");
                var corners = prim.GetTriangleIndices().ToList();
                if (positions == null || corners.Count == 0) continue;
                var triangles = corners.SelectMany(t => new[] { t.Item1, t.Item3, t.Item2 }).ToList();
                string name = (node.Mesh.Name ?? go.name) + (primitives.Count > 1 ? "_" + p : "");
                var part = Part(go, name, positions.AsVector3Array().Select(V).ToList(), triangles);
                var mesh = part.GetComponent<MeshFilter>().sharedMesh;
                var normals = prim.GetVertexAccessor("NORMAL");
                if (normals != null) mesh.normals = normals.AsVector3Array().Select(V).ToArray();
                var uv = prim.GetVertexAccessor("TEXCOORD_0");
                if (uv != null) mesh.uv = uv.AsVector2Array().Select(t => new Vector2(t.X, 1 - t.Y)).ToArray();
                var material = part.GetComponent<MeshRenderer>().material;
                if (prim.Material == null) continue;
                material.name = prim.Material.Name ?? "Material" + prim.Material.LogicalIndex;
                var channel = prim.Material.FindChannel("BaseColor") ?? prim.Material.FindChannel("Diffuse");
                if (channel == null) continue;
                var c = channel.Value.Color;
                material.color = new Color(c.X, c.Y, c.Z, c.W);
                var image = channel.Value.Texture?.PrimaryImage?.Content;
                if (image == null || image.Value.IsEmpty) continue;
                var texture = new Texture2D(2, 2) { name = material.name };
                if (texture.LoadImage(image.Value.Content.ToArray())) material.mainTexture = texture;
            }
            foreach (var child in node.VisualChildren) GltfNode(go.transform, child);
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
