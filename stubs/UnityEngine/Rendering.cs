// Stand-in for Unity's rendering and physics types, written for this project. Textures hold real
// pixels (PNG/JPG/GIF decoded with StbImageSharp, encoded with StbImageWriteSharp); meshes hold
// real vertices and bounds; cameras draw nothing, and a screenshot is a blank picture of the
// screen's size but for the device camera's frame (easyar's) while the camera is open; ray tests
// run against collider bounds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14, RGBAFloat = 20 }
    public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public bool Resize(int w, int h) { this.width = w; this.height = h; pixels = new Color32[w * h]; return true; }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public Color[] GetPixels() { return pixels.Select(p => (Color)p).ToArray(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = pixels[(y + j) * width + x + i];
            return result;
        }
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        /// <summary>
        /// This uploads nothing because SetPixel changes are already live in pixels; in Unity,
        /// Apply is what makes them take effect.
        /// </summary>
        public void Apply() { }

        /// <summary>Reads from the active RenderTexture, which is blank here.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, false); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var from = RenderTexture.active != null ? RenderTexture.active.pixels : null;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, from != null ? from.GetPixel((int)source.x + i, (int)source.y + j) : Color.black);
        }

        // Unity keeps row 0 at the bottom; image files keep it at the top.
        byte[] Bytes()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 4;
                    data[i] = p.r; data[i + 1] = p.g; data[i + 2] = p.b; data[i + 3] = p.a;
                }
            return data;
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        /// <summary>
        /// markNonReadable is ignored, so pixels stay readable, unlike Unity.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { Resize(8, 8); SetPixels(Enumerable.Repeat(new Color(1, 0, 1), 64).ToArray()); return false; }
            Resize(image.Width, image.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 4;
                    pixels[(height - 1 - y) * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(Bytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality)
        {
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(Bytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        internal Texture2D pixels;
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; pixels = new Texture2D(width, height); }
    }

    public sealed class Cubemap : Texture
    {
        readonly Dictionary<CubemapFace, Color[]> faces = new Dictionary<CubemapFace, Color[]>();
        public Cubemap(int width, TextureFormat format, bool mipChain) { this.width = width; height = width; }
        public void SetPixels(Color[] colors, CubemapFace face) { faces[face] = colors; }
        public void Apply() { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null) return;
            // The destination takes the source texture itself, so later edits to either show in
            // both, while Unity copies the pixels.
            if (source is Texture2D t) dest.pixels = t;
            else if (source is RenderTexture r) dest.pixels = r.pixels;
        }
        /// <summary>
        /// The material is ignored, so no shader pass changes the pixels, unlike Unity.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest); }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// The screen: blank, as 3D contents are not drawn, but for the device camera's frame
        /// (easyar's CameraImageRenderer) while an opened camera feeds the AR view, filling the
        /// screen as the camera background does: scaled to cover it, centred, the overflow cut off.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture()
        {
            var screen = new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
            if (!Object.FindObjectsOfType<easyar.VideoCameraDevice>().Any(c => c.Opened)) return screen;
            var frame = easyar.CameraImageRenderer.CurrentFrame();
            float scale = Mathf.Max((float)screen.width / frame.width, (float)screen.height / frame.height);
            for (int y = 0; y < screen.height; y++)
                for (int x = 0; x < screen.width; x++)
                    screen.SetPixel(x, y, frame.GetPixel((int)((x - screen.width / 2f) / scale + frame.width / 2f), (int)((y - screen.height / 2f) / scale + frame.height / 2f)));
            return screen;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect, pivot = pivot }; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name) { if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name }; return s; }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        /// <summary>
        /// Keywords are not carried to the copy here, though Unity copies them with the material.
        /// </summary>
        public Material(Material source) { shader = source.shader; name = source.name; properties = new Dictionary<string, object>(source.properties); renderQueue = source.renderQueue; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetFloat(string name, float value) { properties[name] = value; }
        /// <summary>
        /// Values set by ID are stored apart from the named ones, so GetColor or GetTexture with
        /// the name doesn't see them; in Unity the name and its ID reach the same property.
        /// </summary>
        public void SetFloat(int nameID, float value) { properties["#" + nameID] = value; }
        public void SetInt(string name, int value) { properties[name] = (float)value; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { return properties.TryGetValue(name, out var v) ? (Color)v : Color.white; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { return properties.TryGetValue(name, out var v) ? v as Texture : null; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        internal override Object CloneAsset() { return new Material(this); }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public int vertexCount { get { return vertices.Length; } }
        public MeshTopology topology { get; private set; } = MeshTopology.Triangles;
        /// <summary>
        /// The submesh is ignored, and these indices replace the triangles of the whole mesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { triangles = indices; this.topology = topology; }
        /// <summary>Merges the meshes, each moved by its matrix, into this one.</summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var c = new List<Color>(); var t = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                int offset = v.Count;
                v.AddRange(ci.mesh.vertices.Select(x => ci.transform.MultiplyPoint3x4(x)));
                n.AddRange(ci.mesh.normals.Select(x => ci.transform.MultiplyVector(x).normalized));
                c.AddRange(ci.mesh.colors);
                t.AddRange(ci.mesh.triangles.Select(i => i + offset));
            }
            vertices = v.ToArray(); normals = n.ToArray(); colors = c.ToArray(); triangles = t.ToArray();
            RecalculateBounds();
        }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                var f = Vector3.Cross(vertices[triangles[i + 1]] - vertices[triangles[i]], vertices[triangles[i + 2]] - vertices[triangles[i]]);
                n[triangles[i]] += f; n[triangles[i + 1]] += f; n[triangles[i + 2]] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
        internal override Object CloneAsset()
        {
            return new Mesh { name = name, vertices = (Vector3[])vertices.Clone(), normals = (Vector3[])normals.Clone(), tangents = (Vector4[])tangents.Clone(), uv = (Vector2[])uv.Clone(), colors = (Color[])colors.Clone(), triangles = (int[])triangles.Clone(), bounds = bounds };
        }

        /// <summary>A quad (1x1, facing -z), a plane (10x10, facing up), else a unit cube with the primitive's name.</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            Mesh m;
            if (type == PrimitiveType.Quad || type == PrimitiveType.Plane)
            {
                float h = type == PrimitiveType.Quad ? 0.5f : 5f;
                var v = type == PrimitiveType.Quad
                    ? new[] { new Vector3(-h, -h, 0), new Vector3(h, -h, 0), new Vector3(-h, h, 0), new Vector3(h, h, 0) }
                    : new[] { new Vector3(-h, 0, -h), new Vector3(h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h) };
                m = new Mesh { name = type.ToString(), vertices = v, uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) }, triangles = type == PrimitiveType.Quad ? new[] { 0, 3, 1, 3, 0, 2 } : new[] { 0, 2, 3, 0, 3, 1 } };
            }
            else
            {
                var v = new List<Vector3>();
                for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
                m = new Mesh { name = type.ToString(), vertices = v.ToArray(), triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 } };
            }
            m.RecalculateBounds();
            m.RecalculateNormals();
            return m;
        }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class MeshFilter : Component
    {
        Mesh meshValue;
        /// <summary>
        /// Both properties give the same object, so unlike Unity's mesh, reading mesh never makes a
        /// per-object copy.
        /// </summary>
        public Mesh sharedMesh { get { return meshValue; } set { meshValue = value; } }
        public Mesh mesh { get { return meshValue; } set { meshValue = value; } }
    }
    public class Renderer : Component
    {
        bool enabledValue = true;
        Material[] materialsValue = new Material[0];
        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
        public Material material
        {
            // An empty renderer gets a new Standard material here, and the returned material is
            // shared rather than the per-renderer copy Unity makes.
            get { if (materialsValue.Length == 0) materialsValue = new[] { new Material(Shader.Find("Standard")) }; return materialsValue[0]; }
            set { if (materialsValue.Length == 0) materialsValue = new[] { value }; else materialsValue[0] = value; }
        }
        public Material[] materials { get { return materialsValue; } set { materialsValue = value ?? new Material[0]; } }
        public Material[] sharedMaterials { get { return materialsValue; } set { materials = value; } }
        /// <summary>World-space bounds of the mesh this renderer draws.</summary>
        public virtual Bounds bounds { get { return Physics.WorldBounds(transform, LocalMesh()?.bounds ?? new Bounds()); } }
        internal virtual Mesh LocalMesh() { return GetComponent<MeshFilter>()?.sharedMesh; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Mesh LocalMesh() { return sharedMesh; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal virtual Bounds LocalBounds() { return new Bounds(); }
        public Bounds bounds { get { return Physics.WorldBounds(transform, LocalBounds()); } }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!enabled || !bounds.IntersectRay(ray, out float d) || d > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this };
            return true;
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds() { return new Bounds(center, size); }
    }
    public class MeshCollider : Collider
    {
        Mesh mesh;
        /// <summary>As added in Unity, it takes its object's MeshFilter mesh until given another.</summary>
        public Mesh sharedMesh { get { return mesh ?? GetComponent<MeshFilter>()?.sharedMesh; } set { mesh = value; } }
        internal override Bounds LocalBounds() { return sharedMesh?.bounds ?? new Bounds(); }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider?.transform; } }
    }

    /// <summary>Ray tests against the world bounds of the enabled colliders of active objects.</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            var m = t.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
            var e = local.extents;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Runtime.FindObjects(typeof(Collider), false))
                if (c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out var hit, maxDistance)) hits.Add(hit);
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }
    }
    public class Camera : Behaviour
    {
        public static Camera main { get { var go = GameObject.FindGameObjectWithTag("MainCamera"); return go != null ? go.GetComponent<Camera>() : null; } }
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public float fieldOfView = 60;
        public Rect rect = new Rect(0, 0, 1, 1);
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>A ray from the camera through a screen point (pixels, origin at the bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            // The camera's rect is ignored and the ray starts at the camera's position, whereas
            // Unity maps through the viewport rect and starts on the near plane.
            float y = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var dir = new Vector3((pos.x / Screen.width * 2 - 1) * y * aspect, (pos.y / Screen.height * 2 - 1) * y, 1);
            return new Ray(transform.position, transform.TransformDirection(dir).normalized);
        }
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = transform.InverseTransformPoint(world);
            float y = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Mathf.Abs(local.z) < 1e-6f) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            return new Vector3((local.x / (local.z * y * aspect) + 1) * 0.5f * Screen.width, (local.y / (local.z * y) + 1) * 0.5f * Screen.height, local.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 pos) { return new Vector3(pos.x * Screen.width, pos.y * Screen.height, pos.z); }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
}
