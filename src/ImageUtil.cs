using UnityEngine;

public static class ImageUtil
{
    /// <summary>
    /// Sizes image to the largest rect with the texture's aspect ratio that fits into parent. A
    /// missing texture leaves the image as it is.
    /// </summary>
    public static void FitImage(Texture2D texture, RectTransform image, RectTransform parent)
    {
        if (texture == null)
            return;
        float width = parent.rect.width, height = parent.rect.height;
        float aspect = (float)texture.width / texture.height;
        if (width > height * aspect)
            width = height * aspect;
        else
            height = width / aspect;
        image.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        image.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }
}
