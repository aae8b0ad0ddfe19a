using UnityEngine;

public static class TextureScaleUtil
{
    /// <summary>
    /// Per-channel a + (b - a) * t without clamping t; each channel is clamped to 0..255 afterwards.
    /// </summary>
    public static Color32 ColorLerpUnclamped(Color32 a, Color32 b, float t)
    {
        return new Color32(lerp(a.r, b.r, t), lerp(a.g, b.g, t), lerp(a.b, b.b, t), lerp(a.a, b.a, t));
    }

    static byte lerp(byte a, byte b, float t)
    {
        float v = a + (b - a) * t;
        return (byte)(v < 0f ? 0f : v > 255f ? 255f : v);
    }
}
