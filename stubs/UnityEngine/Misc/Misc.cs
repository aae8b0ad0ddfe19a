// Stand-in for the Unity engine: Profiler (numbers from the .NET GC and process), Analytics (records what it is sent),
// the Java bridge as off Android (no Java VM), and UnityEngine.Rendering enums.
using System;
using System.Collections.Generic;

namespace UnityEngine.Profiling
{
    /// <summary>
    /// Memory figures are read from the .NET runtime on each call and clamped into uint range, so a
    /// value over uint.MaxValue reads as uint.MaxValue.
    /// </summary>
    public static class Profiler
    {
        static uint U(long v) => (uint)Math.Clamp(v, 0L, uint.MaxValue);
        public static uint GetMonoUsedSize() => U(GC.GetTotalMemory(false));
        public static uint GetMonoHeapSize() => U(Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GC.GetTotalMemory(false)));
        public static uint GetTotalReservedMemory() => U(Environment.WorkingSet);
        public static uint GetTotalAllocatedMemory() => Math.Min(GetTotalReservedMemory(), U(Math.Max(GC.GetGCMemoryInfo().TotalCommittedBytes, GC.GetTotalMemory(false))));
        public static uint GetTotalUnusedReservedMemory() => GetTotalReservedMemory() - GetTotalAllocatedMemory();

        /// <summary>The bytes an object's data takes: texture pixels, render target, mesh vertex and index data.</summary>
        public static int GetRuntimeMemorySize(Object o)
        {
            switch (o)
            {
                // Every texture counts four bytes a pixel whatever its format and with no mipmaps,
                // unlike Unity, which reports the memory the object actually holds.
                case Texture2D t: return t.width * t.height * 4;
                case RenderTexture r: return r.width * r.height * (4 + (r.depth > 0 ? 4 : 0));
                case Mesh m: return m.vertexCount * (12 + 12 + 16 + 8 + 16) + m.triangles.Length * 4;
                default: return 0;
            }
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        /// <summary>Everything sent, in order: ("CustomEvent", name, parameters) or ("Transaction", productId, {amount, currency}).</summary>
        public static readonly List<(string kind, string name, IDictionary<string, object> data)> Sent = new List<(string, string, IDictionary<string, object>)>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Sent.Add(("CustomEvent", customEventName, eventData == null ? null : new Dictionary<string, object>(eventData)));
            Debug.Log("[Analytics] CustomEvent " + customEventName + (eventData == null ? "" : " " + string.Join(", ", eventData)));
            // Always Ok here, unlike Unity, which can report results such as disabled analytics or
            // hit limits.
            return AnalyticsResult.Ok;
        }
        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            Sent.Add(("Transaction", productId, new Dictionary<string, object> { ["amount"] = amount, ["currency"] = currency }));
            Debug.Log("[Analytics] Transaction " + productId + " " + amount + " " + currency);
            return AnalyticsResult.Ok;
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => Engine.OnReset += () => Sent.Clear();
    }
}

namespace UnityEngine
{
    public static class ColorUtility
    {
        static readonly Dictionary<string, string> s_named = new Dictionary<string, string>
        {
            ["red"] = "ff0000", ["cyan"] = "00ffff", ["blue"] = "0000ff", ["darkblue"] = "0000a0", ["lightblue"] = "add8e6", ["purple"] = "800080",
            ["yellow"] = "ffff00", ["lime"] = "00ff00", ["fuchsia"] = "ff00ff", ["white"] = "ffffff", ["silver"] = "c0c0c0", ["grey"] = "808080",
            ["black"] = "000000", ["orange"] = "ffa500", ["brown"] = "a52a2a", ["maroon"] = "800000", ["green"] = "008000", ["olive"] = "808000",
            ["navy"] = "000080", ["teal"] = "008080", ["aqua"] = "00ffff", ["magenta"] = "ff00ff",
        };

        /// <summary>"#RGB", "#RRGGBB", "#RGBA", "#RRGGBBAA" (alpha FF when absent) or one of Unity's colour names, any case.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            string s = htmlString?.Trim().ToLowerInvariant() ?? "";
            if (!s.StartsWith("#")) { if (!s_named.TryGetValue(s, out s)) return false; }
            else s = s.Substring(1);
            if (s.Length == 3 || s.Length == 4) s = string.Concat(System.Linq.Enumerable.Select(s, c => new string(c, 2)));
            if (s.Length == 6) s += "ff";
            if (s.Length != 8 || !uint.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out uint v)) return false;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
