using UnityEngine;
using System.IO;

public class TextureUtil  {

	public TextureUtil() { }

    public static Texture2D GetTextureFromRequest(WWW request, bool readable = false) {

        if(request == null) {
            return null;
        }

        // A non-readable texture keeps no CPU-side copy, so GetPixels cannot be used on it.
        return readable ? request.texture : request.textureNonReadable;
    }

    public static Texture2D GetTextureFromAsset(TextAsset imageAsset, bool hasAlpha = false) {
        return GetTextureFromBytes(imageAsset.bytes, hasAlpha);
    }

    public static Texture2D GetTextureFromBytes(byte[] bytes, bool hasAlpha = false, bool mipmap = true) {

        // The 16x16 size and this format are only initial values. LoadImage replaces both from the
        // image data.
        TextureFormat format = hasAlpha ? TextureFormat.ARGB4444 : TextureFormat.ETC_RGB4;

        //Creating a temporary texture
        Texture2D temporaryTexture = new Texture2D(16, 16, format, mipmap);
        //Filtering the texture will make sure that it scales nicely in higher resolutions
        temporaryTexture.filterMode = FilterMode.Bilinear;
        temporaryTexture.anisoLevel = 0;
        //And of course loading the data itself to the texture
        temporaryTexture.LoadImage(bytes);

        return temporaryTexture;
    }
    
    public static void SetTextureFromAsset(Renderer target, TextAsset imageAsset) {

        //Creating the texture itself
        Texture2D temporaryTexture = GetTextureFromAsset(imageAsset);

        //Finally putting the loaded texture into material
        //So it will be rendered on the object itself
        target.material.SetTexture("_MainTex", temporaryTexture);
    }


    public static Sprite AsSprite(Texture2D texture) {
        // A pivot of Vector2.zero puts the sprite origin at its bottom-left corner.
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
    }

    public static byte[] EncodeImage(Texture2D image, string filename) {
        // Only ".jpg", in any case, gives JPEG. ".jpeg", any other extension, or none gives PNG.
        switch(Path.GetExtension(filename).ToLower()) {
            case ".jpg":
                return image.EncodeToJPG();
            default:
                return image.EncodeToPNG();
        }
    }
}
