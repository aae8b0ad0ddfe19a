// Stand-in for the Unity engine: AssetBundle in the stand-in's own plain format, a UTF-8 JSON file:
//   { "bundle": "<name>",                      required; two bundles of one name can't be loaded at once (Unity's rule)
//     "scenes": [ "Assets/Scenes/<Scene>.unity", ... ],
//     "assets": [ { "path": "Assets/.../<Name>.prefab", "gameObject": <node> },
//                 { "path": "Assets/.../<Name>.txt", "text": "inline text" },                        -> TextAsset
//                 { "path": "Assets/.../<Name>.png", "file": "<png/jpg beside the bundle file>" },   -> Texture2D
//                 { "path": "Assets/.../<Name>.png", "base64": "<png/jpg bytes>" } ] }               -> Texture2D (also for downloads)
//   <node> = { "name", "tag", "layer", "active", "position": [x,y,z], "rotation": [x,y,z] (local euler), "scale": [x,y,z],
//              "mesh": { "shape": "box" | "plane", "size": [x,y,z], "material": "<name>" },   -> MeshFilter + MeshRenderer
//              "colliders": [ { "type": "box", "center", "size" } | { "type": "sphere", "center", "radius" } | { "type": "mesh" } ],
//              "children": [ <node>, ... ] }                   all keys optional; the name defaults to the asset's file name
// GetAllAssetNames gives the lower-case paths; LoadAsset takes the path or the file name (with or without extension), any case.
// Scenes: loading a bundle registers each of its scenes not yet known by name (the file name without extension). Loading
// such a scene builds it from the bundle's GameObject asset of the scene's name (instantiated as the scene's root), then
// calls AssetBundle.SceneBuilder (stand-in only: the player adds the scene's own objects there).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        /// <summary>Stand-in only: called while a scene of a loaded bundle is built, with the bundle and the scene path.</summary>
        public static Action<AssetBundle, string> SceneBuilder;

        static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        JObject[] m_assets;
        string[] m_scenes;
        string m_dir;
        readonly Dictionary<string, Object> m_cache = new Dictionary<string, Object>();
        readonly Dictionary<string, Material> m_materials = new Dictionary<string, Material>();
        readonly List<Object> m_made = new List<Object>();

        AssetBundle() { }

        [ModuleInitializer]
        internal static void Init() => Engine.OnReset += () => { foreach (var b in s_loaded.ToArray()) b.Unload(false); };

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return Open(File.ReadAllBytes(path), Path.GetDirectoryName(Path.GetFullPath(path)), path);
        }

        internal static AssetBundle Open(byte[] data, string dir, string source)
        {
            var b = new AssetBundle { m_dir = dir };
            try
            {
                var j = JObject.Parse(Fetch.Text(data));
                b.name = (string)j["bundle"];
                b.m_assets = (j["assets"] ?? new JArray()).Cast<JObject>().ToArray();
                b.m_scenes = (j["scenes"] ?? new JArray()).Select(s => (string)s).ToArray();
            }
            catch (Exception) { b.name = ""; }
            if (b.name == "") { Debug.LogError("Failed to read data for the AssetBundle '" + source + "'."); return null; }
            if (s_loaded.Any(o => o.name == b.name))
            {
                Debug.LogError("The AssetBundle '" + source + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            s_loaded.Add(b);
            foreach (string scene in b.m_scenes.Select(Path.GetFileNameWithoutExtension))
                if (Engine.SceneIndexOf(scene) < 0) Engine.RegisterScene(scene, () => BuildScene(scene));
            return b;
        }

        static void BuildScene(string scene)
        {
            var b = s_loaded.FirstOrDefault(o => o.m_scenes.Any(p => Path.GetFileNameWithoutExtension(p) == scene));
            if (b == null) { Debug.LogError("Scene '" + scene + "' couldn't be loaded because its AssetBundle is not loaded."); return; }
            if (b.LoadAsset(scene, typeof(GameObject)) is GameObject root) Instantiate(root).name = root.name;
            SceneBuilder?.Invoke(b, b.m_scenes.First(p => Path.GetFileNameWithoutExtension(p) == scene));
        }

        public string[] GetAllAssetNames() => m_assets.Select(a => ((string)a["path"]).ToLowerInvariant()).ToArray();
        public string[] GetAllScenePaths() => (string[])m_scenes.Clone();

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            foreach (var a in m_assets)
            {
                string path = (string)a["path"];
                Type t = a["gameObject"] != null ? typeof(GameObject) : a["text"] != null ? typeof(TextAsset) : typeof(Texture2D);
                if (type.IsAssignableFrom(t) && (string.Equals(path, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(path), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(path), name, StringComparison.OrdinalIgnoreCase)))
                    return Make(a, path);
            }
            return null;
        }
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var r = new AssetBundleRequest();
            Engine.Post(() => { r.asset = m_destroyed ? null : LoadAsset(name, type); r.Complete(); });
            return r;
        }

        /// <summary>Unity's unload: true also destroys what was loaded from the bundle; the bundle itself becomes null.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_destroyed) return;
            s_loaded.Remove(this);
            if (unloadAllLoadedObjects) foreach (var o in m_made) DestroyImmediate(o, true);
            m_destroyed = true;
        }

        Object Make(JObject a, string path)
        {
            string key = path.ToLowerInvariant(), shortName = Path.GetFileNameWithoutExtension(path);
            if (m_cache.TryGetValue(key, out var o)) return o;
            if (a["gameObject"] is JObject node) o = Engine.BuildAsset(() => Build(node, shortName, null));
            else if (a["text"] != null) o = new TextAsset((string)a["text"]) { name = shortName };
            else
            {
                string file = (string)a["file"];
                byte[] bytes = a["base64"] != null ? Convert.FromBase64String((string)a["base64"])
                    : file != null && m_dir != null && File.Exists(Path.Combine(m_dir, file)) ? File.ReadAllBytes(Path.Combine(m_dir, file)) : null;
                if (bytes == null) { Debug.LogError("AssetBundle '" + name + "': texture file '" + file + "' not found beside the bundle."); return null; }
                var tex = new Texture2D(2, 2) { name = shortName };
                tex.LoadImage(bytes);
                o = tex;
            }
            m_made.Add(o);
            return m_cache[key] = o;
        }

        static Vector3 V(JToken t, Vector3 fallback) => t is JArray a ? new Vector3((float)a[0], (float)a[1], (float)a[2]) : fallback;

        GameObject Build(JObject n, string defaultName, Transform parent)
        {
            var go = new GameObject((string)n["name"] ?? defaultName) { tag = (string)n["tag"] ?? "Untagged", layer = (int?)n["layer"] ?? 0 };
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = V(n["position"], Vector3.zero);
            go.transform.localEulerAngles = V(n["rotation"], Vector3.zero);
            go.transform.localScale = V(n["scale"], Vector3.one);
            Mesh mesh = null;
            if (n["mesh"] is JObject m)
            {
                mesh = MakeMesh((string)m["shape"], V(m["size"], Vector3.one));
                m_made.Add(mesh);
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                string mat = (string)m["material"] ?? "Default-Material";
                if (!m_materials.TryGetValue(mat, out var material))
                    m_made.Add(m_materials[mat] = material = new Material(Shader.Find("Standard")) { name = mat, color = Color.white, mainTexture = null });
                go.AddComponent<MeshRenderer>().sharedMaterial = material;
            }
            Bounds bounds = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
            foreach (JObject c in n["colliders"] ?? new JArray())
                switch ((string)c["type"])
                {
                    case "box":
                        var box = go.AddComponent<BoxCollider>();
                        box.center = V(c["center"], bounds.center);
                        box.size = V(c["size"], bounds.size);
                        break;
                    case "sphere":
                        var sphere = go.AddComponent<SphereCollider>();
                        sphere.center = V(c["center"], bounds.center);
                        sphere.radius = (float?)c["radius"] ?? Mathf.Max(bounds.extents.x, Mathf.Max(bounds.extents.y, bounds.extents.z));
                        break;
                    case "mesh":
                        go.AddComponent<MeshCollider>().sharedMesh = mesh;
                        break;
                }
            foreach (JObject c in n["children"] ?? new JArray()) Build(c, "GameObject", go.transform);
            go.SetActive((bool?)n["active"] ?? true);
            return go;
        }

        // A box centred on the origin (four vertices a face), or a plane in XZ facing up; Unity's clockwise front faces.
        static Mesh MakeMesh(string shape, Vector3 size)
        {
            Vector3 x = Vector3.right, y = Vector3.up, z = Vector3.forward, h = size * 0.5f;
            var faces = shape == "plane" ? new[] { (n: y * 0f, u: x, v: z) }
                : new[] { (y, x, z), (-y, z, x), (x, z, y), (-x, y, z), (z, y, x), (-z, x, y) };
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var uv = new List<Vector2>();
            var tris = new List<int>();
            foreach (var (n, u, v) in faces)
            {
                int i = verts.Count;
                Vector3 c = Vector3.Scale(n, h), du = Vector3.Scale(u, h), dv = Vector3.Scale(v, h);
                verts.AddRange(new[] { c - du - dv, c - du + dv, c + du + dv, c + du - dv });
                normals.AddRange(Enumerable.Repeat(n == Vector3.zero ? y : n, 4));
                uv.AddRange(new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) });
                tris.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            var mesh = new Mesh { name = shape ?? "box" };
            mesh.vertices = verts.ToArray();
            mesh.normals = normals.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateBounds();
            return mesh;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
