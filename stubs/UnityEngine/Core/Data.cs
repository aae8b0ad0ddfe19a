// Stand-in for the Unity engine: PlayerPrefs (a JSON file), JsonUtility (Unity's rules on Newtonsoft.Json), Resources, TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JValue> s_values = new Dictionary<string, JValue>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        internal static void Load()
        {
            s_values = File.Exists(FilePath)
                ? JObject.Parse(File.ReadAllText(FilePath)).Properties().ToDictionary(p => p.Name, p => (JValue)p.Value)
                : new Dictionary<string, JValue>();
        }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            var o = new JObject();
            foreach (var kv in s_values) o[kv.Key] = kv.Value;
            File.WriteAllText(FilePath, o.ToString());
        }
        /// <summary>
        /// Each set rewrites the whole file at once; Unity keeps changes in memory and writes them
        /// to disk on quit or on an explicit Save.
        /// </summary>
        static void Set(string key, JValue v) { s_values[key] = v; Save(); }
        public static void SetInt(string key, int value) => Set(key, new JValue(value));
        public static void SetString(string key, string value) => Set(key, new JValue(value));
        public static int GetInt(string key, int defaultValue = 0) => s_values.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => s_values.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v : defaultValue;
        public static void DeleteKey(string key) { if (s_values.Remove(key)) Save(); }
    }

    public static class JsonUtility
    {
        sealed class UnityContract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t) =>
                Object.SerializedFieldsOf(t).Where(f => IsSerializableType(f.FieldType)).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (c.DefaultCreator == null) c.DefaultCreator = () => NewObject(t);
                return c;
            }
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return false;
            return t.Assembly == typeof(Object).Assembly && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        // As Unity: the parameterless constructor where there is one, else no constructor at all.
        static object NewObject(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContract(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatParseHandling = FloatParseHandling.Double,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type.IsArray || typeof(IList).IsAssignableFrom(type)) throw new ArgumentException("JSON must represent an object type.");
            object target = NewObject(type);
            FromJsonOverwrite(json, target);
            FillNulls(target, 0);
            return target;
        }

        // Unity's serializer knows no null for lists, arrays and serializable classes: what the JSON lacks comes out empty
        // (nested at most 10 deep, as Unity's limit).
        static void FillNulls(object o, int depth)
        {
            if (o == null || depth > 10 || o is string || o.GetType().IsPrimitive) return;
            if (o is IList list) { foreach (object item in list) FillNulls(item, depth + 1); return; }
            foreach (var f in Object.SerializedFieldsOf(o.GetType()))
            {
                Type t = f.FieldType;
                if (t == typeof(string) || t.IsPrimitive || t.IsEnum || !IsSerializableType(t)) continue;
                object v = f.GetValue(o);
                if (v == null)
                {
                    v = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : t.IsValueType ? null : NewObject(t);
                    if (v != null) f.SetValue(o, v);
                }
                if (!t.IsValueType) FillNulls(v, depth + 1);
            }
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            try { JsonConvert.PopulateObject(json, objectToOverwrite, s_settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { m_bytes = bytes; this.name = name; }
        public string text => Encoding.UTF8.GetString(m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? m_bytes.Skip(3).ToArray() : m_bytes);
        public byte[] bytes => m_bytes;
        public override string ToString() => text;
        /// <summary>Reads a file as Unity imports a TextAsset (the player uses it for the scenes' data).</summary>
        public static TextAsset FromFile(string path) => new TextAsset(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));
    }

    public static class Resources
    {
        /// <summary>The folder that Resources.Load reads (src/Resources); found upward from the program when unset.</summary>
        public static string RootPath { get; set; }
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
        static string Root => RootPath ??= FindUp(AppContext.BaseDirectory, Path.Combine("src", "Resources"));
        internal static string FindUp(string from, string relative)
        {
            for (var d = new DirectoryInfo(from); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, relative))) return Path.Combine(d.FullName, relative);
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (s_loaded.TryGetValue(path, out var cached) && cached != null && type.IsInstanceOfType(cached)) return cached;
            if (Root == null) return null;
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").Where(f => !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            Object asset = AssetFromFile(file, type);
            if (asset != null) s_loaded[path] = asset;
            return asset;
        }

        internal static Object AssetFromFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
            {
                var tex = new Texture2D(2, 2) { name = name };
                tex.LoadImage(File.ReadAllBytes(file));
                if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                return tex;
            }
            // Any file that is not an image comes back as a TextAsset whatever type was asked for,
            // so Load(path, type) can return an object of another type, while Unity's Load gives
            // only an asset of the requested type or null.
            return new TextAsset(File.ReadAllBytes(file), name);
        }

        /// <summary>
        /// This completes at once and releases nothing, not even the cache that Load keeps, whereas
        /// Unity frees assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        internal static void Reset() => s_loaded.Clear();
    }
}
