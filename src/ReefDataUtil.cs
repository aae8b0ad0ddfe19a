using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;

/// <summary>
/// This helper class provides a set of utility methods for working with dive spot data.
/// </summary>
public static class ReefDataUtil
{
    /// <summary>
    /// Every thumbnail and picture texture registered here is destroyed on the next scene unload,
    /// so callers must not keep using them across a scene change.
    /// </summary>
    private static List<Texture2D> loadedTextures = new List<Texture2D>();
    
    /// <summary>
    /// Retrieves the LanguageContent designated by the given language code.
    /// </summary>
    /// <param name="languageContents">List of LanguageContents to be filtered.</param>
    /// <param name="language">Language to be retrieved.</param>
    /// <returns>The LanguageContent that corresponds to the given code.</returns>
    /// <exception cref="ArgumentException">Thrown when no LanguageContent for the given code is found.</exception>
    public static Reef.LanguageContent GetLanguageContent(List<Reef.LanguageContent> languageContents, SystemLanguage language)
    {
        return GetLanguageContent(languageContents, Localization.GetLanguageId(language));
    }

    /// <summary>
    /// Retrieves the LanguageContent designated by the given language code.
    /// </summary>
    /// <param name="languageContents">List of LanguageContents to be filtered.</param>
    /// <param name="code">Code of the language to be retrieved in string format.</param>
    /// <returns>The LanguageContent that corresponds to the given code.</returns>
    /// <exception cref="ArgumentException">Thrown when no LanguageContent for the given code is found.</exception>
    public static Reef.LanguageContent GetLanguageContent(List<Reef.LanguageContent> languageContents, string code)
    {
        // An empty list yields null rather than throwing, so callers must handle both null and an
        // exception.
        if (languageContents.Count == 0)
        {
            return null;
        }

        // A null or empty code skips the direct lookup and goes straight to the English fallback.
        if (!string.IsNullOrEmpty(code))
        {
            var content = languageContents.Find(language => language.code == code);
            if (content != null)
            {
                return content;
            }
        }

        // fall back to English if no content for the requested code exists
        if(languageContents.Find(language => language.code == "en") != null)
        {
            // The recursion ends after one step because the "en" entry is known to exist at this
            // point.
            return GetLanguageContent(languageContents, "en");
        }

        // Reached only when neither the requested code nor "en" is present in a non-empty list.
        throw new ArgumentException("No LanguageContent for code '" + code + "' found");
    }

    /// <summary>
    /// Gets an existing thumbnail for the picture at the given index, or creates one if none exists.
    /// </summary>
    /// <param name="reefId">The Id of the dive spot to which the given pictures belongs.</param>
    /// <param name="pictures">List of all available pictures for the dive spot.</param>
    /// <param name="index">Index of the picture for which a thumbnail is wanted.</param>
    /// <param name="callback">Method to be called once the thumbnail is available.</param>
    /// <returns>The value `false` if no pictures are available and `true` otherwise.</returns>
    public static bool GetOrCreateThumbnail(string reefId, List<Reef.Picture> pictures, int index, Action<Reef.Picture> callback)
    {
        // No bounds check is made on index, so a non-empty list with an index out of range throws.
        if (pictures.Count == 0)
        {
            return false;
        }

        Reef.Picture picture = pictures[index];
        GetOrCreateThumbnail(reefId, picture, texture => {
            if(texture != null)
            {
                // Caching the thumbnail on the picture lets later calls return at once without
                // loading again.
                picture.thumbImage = texture;
                callback.Invoke(picture);
            }
            else
            {
                // The callback always fires, with null on failure, so callers can stop waiting
                // either way.
                callback.Invoke(null);
            }
        });

        return true;
    }

    private static string Domain()
    {
        return ReefLoader.instance.ReefList.domain;
    }

    public static string GetReefPictureUrl(string reefId, string filename)
    {
        string domain = Domain();
        return ReefLoader.instance.ReefList.patterns.ApplyPicturePattern(domain, reefId, filename);
    }

    public static string GetReefThumbnailUrl(string reefId)
    {
        string domain = Domain();
        return ReefLoader.instance.ReefList.patterns.ApplyThumbPattern(domain, reefId);
    }

    /// <summary>
    /// Gets an existing thumbnail for the given picture, or creates one, if none exists.
    /// </summary>
    /// <param name="reefId">The Id of the dive spot to which the given picture belongs.</param>
    /// <param name="picture">Picture for which a thumbnail is wanted.</param>
    /// <param name="callback">Method to be called once the thumbnail is available.</param>
    public static void GetOrCreateThumbnail(string reefId, Reef.Picture picture, Action<Texture2D> callback)
    {
        if (picture.thumbImage != null)
        {
            callback.Invoke(picture.thumbImage);
            return;
        }

        // The cached thumbnail on disk is tried first, and the download path is used only when it
        // fails.
        ReefLoader.instance.StartCoroutine(Loader.LoadLocalFile(Convention.GetLocalPictureGroup(reefId, "thumbnails"),
            picture.link, thumbRequest => {
                Texture2D thumbImage = TextureUtil.GetTextureFromRequest(thumbRequest, false);
                // A cached file with a different width counts as stale, so changing
                // THUMBNAIL_WIDTH makes every cached thumbnail regenerate.
                if (thumbImage == null || thumbImage.width != THUMBNAIL_WIDTH)
                {
                    DownloadPictureAndGenerateThumbnail(reefId, picture, callback);
                    return;
                }

                picture.thumbImage = thumbImage;
                RegisterLoadedTexture(thumbImage);
                callback.Invoke(thumbImage);
            }, null));
    }
    
    /// <summary>
    /// Converts bytes to megabytes rounded to two places, e.g. 3,145,728 bytes gives 3.0.
    /// </summary>
    private static float GetMemorySize(UnityEngine.Object o)
    {
        return (float)Math.Round(Profiler.GetRuntimeMemorySize(o) / 1024f / 1024f, 2);
    }
    
    /// <summary>
    /// Downloads the full picture in readable form, scales it down, saves the PNG to the thumbnails
    /// cache and hands back the thumbnail.
    /// </summary>
    private static void DownloadPictureAndGenerateThumbnail(string reefId, Reef.Picture picture, Action<Texture2D> callback)
    {
        TimingUtil.Timer thumbnailTimer = TimingUtil.StartTiming($"Create_Thumbnail_{picture.link}");
            
        // even newly generated thumbnails are compressed in a png, so make sure to extract the picture in a readable
        // format here, so that it can be downscaled while still having the maximum resolution available
        Texture2D cachedImage = picture.fullImage;
        GetPicture(reefId, picture, texture => {
            if (texture == null)
            {
                callback.Invoke(null);
                return;
            }
            
            thumbnailTimer.AddTiming("Texture Loaded");
            
            // Registered before scaling, so the source is still freed on scene unload if the
            // scaling callback never runs.
            RegisterLoadedTexture(texture);
            
            thumbnailTimer.AddTiming("Texture Assigned");
            
            GenerateThumbnailFromTexture(texture, thumbImage => {
                thumbnailTimer.AddTiming("Thumbnail Created");
                    
                // store the thumbnail for future use
                picture.thumbImage = thumbImage;
                    
                // The encoded bytes are saved under the picture link, which is the same key the
                // local lookup in GetOrCreateThumbnail reads back.
                byte[] pngBytes = TextureUtil.EncodeImage(thumbImage, picture.link);
                    
                LocalDataManager.Save(Convention.GetLocalPictureGroup(reefId, "thumbnails"),
                    pngBytes, picture.link, false);
                    
                RegisterLoadedTexture(thumbImage);

                callback.Invoke(thumbImage);
                // The full picture loaded for this thumbnail is destroyed after the callback (a
                // destroyed Unity object compares equal to null, so picture.fullImage reads as not
                // loaded); one already cached on the picture stays for whoever shows it.
                if (texture != cachedImage)
                    UnityEngine.Object.Destroy(texture);

                thumbnailTimer.Finish("Thumbnail Assigned", true);
            }); },
            true);
    }

    /// <summary>
    /// The size of generated thumbnails.
    /// </summary>
    private const int THUMBNAIL_WIDTH = 196;

    /// <summary>
    /// Scales the given texture to the thumbnail width, keeping its aspect ratio.
    /// 
    /// Note: The given texture must be readable.
    /// </summary>
    /// <param name="sourceTexture">Texture to scale.</param>
    /// <param name="callback">Method to be called once the scaled texture is available.</param>
    public static void GenerateThumbnailFromTexture(Texture2D sourceTexture, Action<Texture2D> callback)
    {
        // Width is fixed and height follows the aspect ratio, e.g. a 1920x1080 source gives
        // 196x110.
        int newWidth = THUMBNAIL_WIDTH;
        
        // Calculate new height, while maintaining aspect ratio
        int newHeight = Mathf.RoundToInt((float)sourceTexture.height / sourceTexture.width * newWidth);
        
        // The output is RGB24, so any alpha in the source is lost in the thumbnail.
        Texture2D scaledTexture = new Texture2D(1, 1, TextureFormat.RGB24, false); // small placeholder passed to ThreadedTextureScale.Bilinear
        
        ThreadedTextureScale.Bilinear(sourceTexture, scaledTexture, newWidth, newHeight, callback);
    }
    
    /// <summary>
    /// Registers loaded textures to be cleared up on scene unload.
    /// </summary>
    /// <param name="texture">The texture to be cleared up.</param>
    private static void RegisterLoadedTexture(Texture2D texture)
    {
        loadedTextures.Add(texture);
        
        // make sure to clear up the main scene textures on unload too
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }
    
    private static void OnSceneUnloaded(Scene scene)
    {
        // Unsubscribes so the cleanup runs once per batch, and the next RegisterLoadedTexture
        // subscribes again.
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        for (int i = 0; i < loadedTextures.Count; i++)
        {
            Texture2D destroyingTexture = loadedTextures[i];
            // The null check skips textures that were already destroyed elsewhere, such as the
            // source texture destroyed after scaling.
            if (destroyingTexture != null)
            {
                UnityEngine.Object.Destroy(destroyingTexture);
            }
        }

        loadedTextures.Clear();
            
        // Runs after the list is cleared so that no static references keep the destroyed textures
        // alive.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Gets the picture as texture for the given picture link.
    /// </summary>
    /// <param name="reefId">ID of the dive spot where the picture is from.</param>
    /// <param name="picture">Metadata of the picture to be retrieved.</param>
    /// <param name="callback">Method to be called once the picture is available.</param>
    public static void GetPicture(string reefId, Reef.Picture picture, Action<Texture2D> callback, bool readable = false)
    {
        // If it has been already loaded, return this value
        if (picture.fullImage != null) {
            // This returns the cached texture without applying the readable flag, so a cached
            // image may not be readable.
            callback.Invoke(picture.fullImage);
            return;
        }

        string url = GetReefPictureUrl(reefId, picture.link);
        string localDirectory = Convention.GetLocalPictureGroup(reefId, "pictures");

        if (Debug.isDebugBuild) {
            Debug.Log($"Trying to load image from {url}");
        }
        ReefLoader.instance.StartCoroutine(
            Loader.LoadTextureCachedOrRemote(new Loader.CachedFileRequestSettings<Texture2D>(url, localDirectory, texture => {
                if (texture != null) {
                    picture.fullImage = texture;
                    callback.Invoke(texture);
                    // The returned bool tells the loader whether the texture was usable.
                    return true;
                }
                else {
                    callback.Invoke(null);
                    return false;
                }
            }, PICTURE_CACHEMODE, () => {
                // Error path: the callback still gets null, so every request ends with exactly one
                // callback.
                callback.Invoke(null);
            }, progress => {
            }), 
            readable));
    }
    
    /// <summary>
    /// The cache mode version-controlled images use
    /// </summary>
    private const Loader.CacheMode PICTURE_CACHEMODE = Loader.CacheMode.NoRemoteVersionCheck;
    
    /// <summary>
    /// The cache mode reef thumbnails use
    /// </summary>
    private const Loader.CacheMode REEFTHUMBNAIL_CACHEMODE = Loader.CacheMode.NoRemoteVersionCheck;
    
    public const string REEFTHUMB_DIR = "ReefThumbs/";
    private static UnityEngine.Sprite m_defaultReefThumb;
    
    // Returns the default Reef thumb image from within the resources folder
    private static UnityEngine.Sprite DefaultReefThumb
    {
        get{
            if (m_defaultReefThumb == null) {
                m_defaultReefThumb = UnityEngine.Resources.Load<UnityEngine.Sprite>(REEFTHUMB_DIR + "testThumb");
            }
            return m_defaultReefThumb;
        }
    }
    
    /// <summary>
    /// Loads locally or from the network the thumbnail for the Reef with the given ID and returns it within the callback.
    /// </summary>
    public static void LoadReefThumbnailLocalOrRemote(string reefId, Action<Texture2D> callback)
    {
        string url = GetReefThumbnailUrl(reefId);
        // Reef thumbnails use their own cache folder, separate from the per-reef picture groups.
        string localDirectory = "reef_thumbs";

        ReefLoader.instance.StartCoroutine(
            Loader.LoadTextureCachedOrRemote(new Loader.CachedFileRequestSettings<Texture2D>(url, localDirectory, texture => {
                    if (texture != null) {
                        callback.Invoke(texture);
                        return true;
                    }
                    else {
                        callback.Invoke(null);
                        return false;
                    }
                }, REEFTHUMBNAIL_CACHEMODE, () => {
                    callback.Invoke(null);
                }, progress => {
                }), 
                false));
    }
    
    public class ReefThumbImageQueueObject
    {
        public String reefID;
        public Action<UnityEngine.Sprite> callback;
        public ReefThumbImageQueueObject(String _reefID, Action<UnityEngine.Sprite> _callback)
        {
            reefID = _reefID;
            callback = _callback;
        }
    }

    private static Queue<ReefThumbImageQueueObject> m_reefThumbImageQueue = new Queue<ReefThumbImageQueueObject>();
    /// <summary>
    /// True while a queue-draining coroutine chain is active, so new requests only enqueue instead
    /// of starting a second chain.
    /// </summary>
    private static bool m_isRunning = false;
    /// <summary>
    /// Resets the linear reef thumb queue.
    /// </summary>
    public static void resetLinearReefThumbQueue()
    {
        // Clearing while a load is in flight still lets that load call back and restart the chain,
        // which then finds the queue empty and stops.
        m_isRunning = false;
        m_reefThumbImageQueue.Clear();
    }
    
    /// <summary>
    /// Sets up a coroutine that linear checks for REEF rextures.
    /// </summary>
    /// <returns > The queued reef thumb images request.</returns>
    private static IEnumerator linearQueuedGetReefThumbImageRequest(MonoBehaviour starter)
    {
        m_isRunning = true;
        // Waiting one frame spreads the thumbnail loads out so that at most one starts per frame.
        yield return new WaitForEndOfFrame();
        if (m_reefThumbImageQueue.Count > 0)
        {
            ReefThumbImageQueueObject queuedRequest = m_reefThumbImageQueue.Dequeue();
            
            GetReefThumbImage(queuedRequest.reefID, sprite =>
            {
                queuedRequest.callback.Invoke(sprite);
                
                // If the starter has been destroyed, the chain stops while m_isRunning stays true,
                // so later requests only queue until a reset.
                if (starter != null)
                {
                    starter.StartCoroutine(linearQueuedGetReefThumbImageRequest(starter));
                }
            });
        }
        else
        {
            m_isRunning = false;
        }
    }
    
    /// <summary>
    /// Gets the reef thumb image linear.
    /// </summary>
    public static void getReefThumbImageLinear(string reefID, Action<Sprite> callback, MonoBehaviour starter)
    {
        m_reefThumbImageQueue.Enqueue(new ReefThumbImageQueueObject(reefID, callback));
        if (!m_isRunning)
        {
            // Only the first caller's MonoBehaviour drives the chain, and later starters are
            // ignored while it runs.
            starter.StartCoroutine(linearQueuedGetReefThumbImageRequest(starter));
        }
    }
    
    /// <summary>
    /// Gets the Reef thumb image of the given Reef
    /// 1. If exists in res/ReefThumbs, returns that
    /// 2. If not, it will download and cache it in persistent data path and return the image from there
    /// 3. If that also fails, it will return the default thumb from within the resources folder
    /// </summary>
    public static void GetReefThumbImage(string reefID, Action<Sprite> callback)
    {
        // Bundled resources take priority over the network, keyed as ReefThumbs/ followed by the
        // reef id.
        string resourcePath = REEFTHUMB_DIR + reefID;
        Sprite sprite = UnityEngine.Resources.Load<Sprite>(resourcePath);
        if (sprite == null)
        {
            // resources not found. load from network
            LoadReefThumbnailLocalOrRemote(reefID, image => {
                if (image != null)
                {
                    callback.Invoke(TextureUtil.AsSprite(image));
                }
                else
                {
                    // The bundled default sprite stands in on network failure, so this callback is
                    // never given null from that path.
                    callback.Invoke(DefaultReefThumb);
                }
            });
        }
        else
        {
            callback.Invoke(sprite);
        }
    }
}
