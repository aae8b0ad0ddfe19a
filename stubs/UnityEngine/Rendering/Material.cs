// Stand-in for the Unity engine: Material and Shader keep their properties and globals (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // One table for every property kind (float, Color, Vector4, Texture), keyed by property name.
        [System.NonSerialized] Dictionary<string, object> m_props = new Dictionary<string, object>();
        Shader m_shader;

        public Material(Shader shader) { m_shader = shader; }
        public Material(Material source)
        {
            m_shader = source.m_shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get => m_shader; set => m_shader = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>True when the material holds a value of that name (as its shader declares the properties it holds).</summary>
        public bool HasProperty(string name) => m_props.ContainsKey(name);
        public void SetFloat(string name, float value) => m_props[name] = value;
        public float GetFloat(string name) => m_props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => m_props[name] = (Vector4)value;
        public Color GetColor(string name) => GetVector(name);
        public void SetVector(string name, Vector4 value) => m_props[name] = value;
        public Vector4 GetVector(string name) => m_props.TryGetValue(name, out var v) && v is Vector4 c ? c : default;
        public void SetTexture(string name, Texture value) { m_props[name] = value; if (!m_props.ContainsKey(name + "_ST")) m_props[name + "_ST"] = new Vector4(1f, 1f, 0f, 0f); }
        public Texture GetTexture(string name) => m_props.TryGetValue(name, out var v) ? v as Texture : null;
        public void SetTextureScale(string name, Vector2 value) { Vector4 st = TextureST(name); m_props[name + "_ST"] = new Vector4(value.x, value.y, st.z, st.w); }
        public Vector2 GetTextureScale(string name) { Vector4 st = TextureST(name); return new Vector2(st.x, st.y); }
        public void SetTextureOffset(string name, Vector2 value) { Vector4 st = TextureST(name); m_props[name + "_ST"] = new Vector4(st.x, st.y, value.x, value.y); }
        public Vector2 GetTextureOffset(string name) { Vector4 st = TextureST(name); return new Vector2(st.z, st.w); }
        Vector4 TextureST(string name) => m_props.TryGetValue(name + "_ST", out var v) && v is Vector4 st ? st : new Vector4(1f, 1f, 0f, 0f);

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_props = new Dictionary<string, object>(mat.m_props);
        }

        internal override Object CloneAsset()
        {
            var copy = (Material)base.CloneAsset();
            copy.CopyPropertiesFromMaterial(this);
            return copy;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();

        Shader() { }

        /// <summary>The shader of that name; the same instance for the same name.</summary>
        public static Shader Find(string name)
        {
            // Any non-null name yields a shader here, created on first use and kept in the
            // registry; Unity's Find returns null when no shader of that name is available.
            if (name == null) return null;
            if (!s_shaders.TryGetValue(name, out var s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalFloat(string name, float value) => s_globals[name] = value;
        public static float GetGlobalFloat(string name) => s_globals.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public static void SetGlobalInt(string name, int value) => SetGlobalFloat(name, value);
        public static int GetGlobalInt(string name) => (int)GetGlobalFloat(name);
        public static void SetGlobalColor(string name, Color value) => s_globals[name] = (Vector4)value;
        public static Color GetGlobalColor(string name) => GetGlobalVector(name);
        public static Vector4 GetGlobalVector(string name) => s_globals.TryGetValue(name, out var v) && v is Vector4 c ? c : default;

        internal static void Reset() { s_shaders.Clear(); s_globals.Clear(); }
    }
}
