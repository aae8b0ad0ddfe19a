using UnityEngine;

/// <summary>
/// Renders a camera off screen into a new readable texture. One render texture is kept and reused
/// while the size stays the same.
/// </summary>
public class ScreenshotHelper
{
    private RenderTexture m_renderTexture;

    public static ScreenshotHelper CreateScreenshotHelper()
    {
        return new ScreenshotHelper();
    }

    /// <summary>
    /// The camera's target and the active render texture are restored afterwards.
    /// </summary>
    public Texture2D renderCamera(Camera camera, int width, int height)
    {
        if (m_renderTexture == null || m_renderTexture.width != width || m_renderTexture.height != height)
        {
            if (m_renderTexture != null) Object.Destroy(m_renderTexture);
            m_renderTexture = new RenderTexture(width, height, 24);
        }

        RenderTexture oldTarget = camera.targetTexture;
        RenderTexture oldActive = RenderTexture.active;
        camera.targetTexture = m_renderTexture;
        camera.Render();
        RenderTexture.active = m_renderTexture;
        var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        texture.Apply();
        camera.targetTexture = oldTarget;
        RenderTexture.active = oldActive;
        return texture;
    }
}
