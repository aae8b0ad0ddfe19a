// Stand-in for the Unity engine: Light, RenderSettings, QualitySettings, Graphics.Blit and Gizmos; they keep state, nothing is drawn.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public Texture cookie { get; set; }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        internal static void Reset() { fog = false; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); fogDensity = 0.01f; QualitySettings.pixelLightCount = 4; }
    }

    public static class QualitySettings
    {
        public static int pixelLightCount { get; set; } = 4;
    }

    public static class Graphics
    {
        /// <summary>Copies source into dest (null: the screen), which becomes the active render target; the copy carries the source's colour.</summary>
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null);
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            if (dest != null && source is RenderTexture rt) dest.clearColor = rt.clearColor;
            RenderTexture.active = dest;
        }
    }

    /// <summary>Gizmos draw only in the editor's scene view: the player draws none.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
