/*
 * Downloads files, textures and asset bundles, choosing between a locally cached copy and a remote
 * URL. For each file, UseCachedFile picks the first source from a CacheMode, in the default mode
 * by comparing a remote ETag with a stored ".etag" file. The other source is kept as a second try,
 * successful http downloads are saved through LocalDataManager, and a fallback or a null result
 * reports failure. The reef JSON methods run long callback chains that load reef info files,
 * download missing pictures and build thumbnails one item at a time, and each checks a shared
 * CancelAllDownloads_Helper flag before the next step. Region scene bundles are fetched from an
 * online URL and then a streaming assets URL, using a static index that loadRegionSceneAssetBundle
 * resets and the cancel method reads, and the result is compared by timestamp against a local
 * copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;




public static class Loader
{
    
    /// <summary>
    /// UseCachedFile turns a mode into the cache-or-remote decision. AlwaysRemote means remote
    /// first, AlwaysCache means cache first, and NoRemoteVersionCheck uses the cache whenever the
    /// file exists on disk. AlwaysRemoteInEditor and LocalBeforeRemote have no case there, so they
    /// fall to the default branch and get the same ETag check as CacheWhenPossible.
    /// </summary>
    public enum CacheMode
    {
        CacheWhenPossible,
        AlwaysRemote,
        AlwaysCache,
        AlwaysRemoteInEditor,
		LocalBeforeRemote,
		NoRemoteVersionCheck
    }

    /// <summary>
    /// Selects how downloadContentRecursivelyOneAfterAnother writes a download to disk and what
    /// recursive_asynch_WWW_request accepts as success: TEXT also needs non-empty text, while the
    /// other types need only a missing error.
    /// </summary>
    public enum ContentType
    {
        ASSETBUNDLE = 0, TEXTURE = 1, TEXT = 2
    }

    /// <summary>
    /// A yield instruction that keeps a coroutine suspended while a WWW runs. It reports progress
    /// on each poll and disposes the request once the optional timeout has passed.
    /// </summary>
    public class WebRequest : CustomYieldInstruction
    {
        private WWW m_request;
        private DateTime m_startTime;
        /// <summary>
        /// TimeSpan.MaxValue stands for "no timeout" and is tested for in keepWaiting.
        /// </summary>
        private TimeSpan m_timeout;
        private TimeSpan m_elapsedTime;
        private Action<float> m_progressCallback;
        /// <summary>
        /// Starts at 0 and holds the last value passed to the progress callback.
        /// </summary>
        private float m_lastProgressValue;

        /// <summary>
        /// A timeoutInSeconds of zero or less, including the default -1, disables the timeout.
        /// </summary>
        public WebRequest(WWW www, Action<float> progressCallback, float timeoutInSeconds = -1)
        {
            m_request = www;
            m_progressCallback = progressCallback;
            // The clock starts when the instruction is built, so callers construct it right at the
            // yield.
            m_startTime = DateTime.Now;
            if (timeoutInSeconds > 0)
            {
                // Seconds become ticks and the fraction is truncated, for example 2.5 s *
                // 10,000,000 ticks per second = 25,000,000 ticks.
                m_timeout = new TimeSpan((long)(timeoutInSeconds * TimeSpan.TicksPerSecond));
            }
            else
            {
                m_timeout = TimeSpan.MaxValue;
            }
        }

        public WWW Request
        {
            get { return m_request; }
        }

        /// <summary>
        /// Unity polls this once per frame while the coroutine waits. True keeps waiting. False
        /// resumes the coroutine when the request is done, has timed out or has thrown, and in the
        /// last two cases the WWW is already disposed, so the caller's HandleError decides whether
        /// to use it.
        /// </summary>
        public override bool keepWaiting
        {
            get
            {
                try
                {
                    if (m_progressCallback != null)
                    {
                        // The test uses >=, so an unchanged progress value is reported again on
                        // every poll. A value lower than the last one is not passed on.
                        if (m_request.progress >= m_lastProgressValue)
                        {
                            // The assignment inside the call stores the value that was just
                            // reported.
                            m_progressCallback(m_lastProgressValue = m_request.progress);
                        }
                    }
                    // The elapsed time is only worked out when a real timeout was set.
                    if (m_timeout < TimeSpan.MaxValue)
                    {
                        m_elapsedTime = DateTime.Now - m_startTime;
                        if (m_elapsedTime > m_timeout)
                        {
#pragma warning disable CS0618 // Type or member is obsolete
                            // Disposing stops the download, and returning false right after lets
                            // the waiting coroutine go on to its error handling.
                            m_request.Dispose();
#pragma warning restore CS0618 // Type or member is obsolete
                            Debug.LogWarning("Download is taking too long (" + m_elapsedTime + " / " + m_timeout + "), Aborting");
                            // request timed out, ignore this file
                            return false;
                        }
                    }
                    // Without a timeout or an exception, waiting ends only when the request
                    // finishes.
                    return !m_request.isDone;
                }
                catch (System.Exception e)
                {
                    // Any exception from reading the request also ends the wait after the request
                    // has been disposed.
                    Debug.LogError("catched exception: " + e);
#pragma warning disable CS0618 // Type or member is obsolete
                    m_request.Dispose();
#pragma warning restore CS0618 // Type or member is obsolete
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Describes one file for LoadTextureCachedOrRemote or LoadFilesCachedOrRemote: where it lives
    /// remotely, which cache folder holds it, and how to pick between cache and remote.
    /// </summary>
    public class CachedFileRequestSettings<T>
    {
        public string url;
        public string folderName;
        public CacheMode cacheMode;
        /// <summary>
        /// Returns true when it accepted the result. False counts as failure and makes the loader
        /// try the second URL.
        /// </summary>
        public Func<T, bool> resultProcessor;
        /// <summary>
        /// Runs when both URLs fail. If it is null, LoadTextureCachedOrRemote calls
        /// resultProcessor(null) instead.
        /// </summary>
        public Action fallback;
        public Action<float> progressCallback;
        /// <summary>
        /// Called by LoadFilesCachedOrRemote with the cache-or-remote decision before any download
        /// starts.
        /// </summary>
        public Action<bool> localOrCacheCallback;
        /// <summary>
        /// Seconds per request passed to WebRequest by LoadFilesCachedOrRemote, where -1 means no
        /// limit. The constructor leaves it at -1.
        /// </summary>
        public float timeout = -1;

        public CachedFileRequestSettings(string url, string folderName, Func<T, bool> resultProcessor, CacheMode cacheMode = CacheMode.CacheWhenPossible, Action fallback = null, Action<float> progressCallback = null)
        {
            this.url = url;
            this.folderName = folderName;
            this.cacheMode = cacheMode;
            this.resultProcessor = resultProcessor;
            this.fallback = fallback;
            this.progressCallback = progressCallback;
        }

    }

    /// <summary>
    /// Appends a random 7-digit query parameter so each HEAD request has a distinct URL, for
    /// example "a.png" becomes "a.png?p=4821937". The integer form of Random.Range excludes its
    /// upper bound, so the number stays between 1000000 and 9999998.
    /// </summary>
    public static void Uncache(ref string url)
    {
        string uncache = string.Empty;
        uncache += UnityEngine.Random.Range(1000000, 9999999).ToString();
        url = url + "?p=" + uncache;
    }

    /// <summary>
    /// Builds a texture request that keeps its pixel data CPU-readable when readable is true.
    /// Disposing the request then also disposes its download handler.
    /// </summary>
    private static UnityWebRequest GetTextureRequest(string url, bool readable = false)
    {
        UnityWebRequest wr = UnityWebRequestTexture.GetTexture(url, readable);
        wr.disposeDownloadHandlerOnDispose = true;
        return wr;
    }

    /// <summary>
    /// A coroutine that loads one texture. It decides cache or remote, seeds the cache from
    /// streaming assets when nothing is cached, and then tries a first and a second URL. It hands
    /// each texture to resultProcessor, saves remote successes and reports failure through fallback
    /// or a null result.
    /// </summary>
    public static IEnumerator LoadTextureCachedOrRemote(CachedFileRequestSettings<Texture2D> settings, bool readable = false)
    {
        string remoteUrl = settings.url;
        // A null or empty result means there is no cached copy, and the code below relies on that.
        string cacheUrl = ReefLoader.GetPathToCachedFile(settings.folderName, Path.GetFileName(settings.url));

        bool useCachedFile = false;
        Debug.Log("mode: " + settings.cacheMode + " " + remoteUrl + " " + cacheUrl);
        yield return new WaitForEndOfFrame();
        // Iterators cannot take out parameters, so the decision comes back through the lambda that
        // sets useCachedFile.
        yield return UseCachedFile(settings.cacheMode, remoteUrl, cacheUrl, b => useCachedFile = b);

        // With no cached copy and a loaded reef, the bundled streaming assets texture is copied
        // into local storage so that the cache can serve it.
        if(string.IsNullOrEmpty(cacheUrl) && ReefInfo.instance != null)
        {
            //use streaming assets texture
            string streamingAssetsTexturePath = LocalDataManager.getStreamingAssetsTexturePath(ReefInfo.instance.m_reef.id.ToUpper(), Path.GetFileName(settings.url));
            Debug.Log("sa: " + streamingAssetsTexturePath);
            // This GameObject only hosts the WWW_Helper_Mono component, whose coroutine this
            // method runs and waits for.
            GameObject go = new GameObject();
            WWW_Helper_Mono wwwHelperMono = go.AddComponent<WWW_Helper_Mono>();

            // A file prefix is added only when the path has no scheme yet. Paths that already
            // contain "://" are requested as they are.
            yield return wwwHelperMono.StartCoroutine(wwwHelperMono.asynchRequest((streamingAssetsTexturePath.Contains("://") ? "" : LocalDataManager.FILE_PREFIX) + streamingAssetsTexturePath, new WWW_Helper.Callback((WWW www) => {
                Texture2D texture = www.texture;
                if (string.IsNullOrEmpty(www.error) && texture != null)
                {
                    Debug.Log("STREAMING ASSETS TEXTURE COPY TO LOCAL THROUGH WWW");
                    string localPath = LocalDataManager.GetSaveFilePath(settings.folderName, Path.GetFileName(settings.url));
                    //save to local            
                    string dirName = Path.GetDirectoryName(localPath);
                    if (!Directory.Exists(dirName))
                    {
                        Directory.CreateDirectory(dirName);
                    }
                    // The texture is re-encoded as JPG whatever its source format, and saved under
                    // the file name taken from the remote URL.
                    byte[] bytes = texture.EncodeToJPG();
                    File.WriteAllBytes(localPath, bytes);

                    // Only the file on disk is needed from here on, so the decoded texture is
                    // destroyed at once.
                    GameObject.Destroy(texture);

                    www.Dispose();

                    // The cache path is looked up again now that the file exists, and
                    // useCachedFile makes url1 point at this local copy.
                    cacheUrl = ReefLoader.GetPathToCachedFile(settings.folderName, Path.GetFileName(settings.url));
                    useCachedFile = true;
                }
            })));
        }


        string url1 = (useCachedFile ? cacheUrl : remoteUrl) ?? remoteUrl;
        string url2 = (url1 == cacheUrl ? remoteUrl : cacheUrl);

        bool processSuccess = false;
        RequestWrapper request = null;

        if (!string.IsNullOrEmpty(url1) || !string.IsNullOrEmpty(url2))
        {
            if (!string.IsNullOrEmpty(url1))
            {
                Debug.Log("next url1: " + url1);
                yield return new WaitForEndOfFrame();
                // The wrapper is assigned and yielded in one statement, so it is still at hand for
                // the error check once the coroutine resumes.
                yield return request = RequestUtil.GetTextureRequest(url1, readable, settings.progressCallback);

                // HandleError runs first, so resultProcessor only ever sees a texture from a
                // request with no error and an accepted response code.
                processSuccess = HandleError(request) && settings.resultProcessor(request.GetTexture());
            }
            // The second URL is tried only when the first failed or was refused by
            // resultProcessor, and only when a second URL exists.
            if (!processSuccess && !string.IsNullOrEmpty(url2))
            {
                Debug.Log("next url2: " + url2);
                request.Dispose();
                yield return new WaitForEndOfFrame();
                yield return request = RequestUtil.GetTextureRequest(url2, readable, settings.progressCallback);
                processSuccess = HandleError(request) && settings.resultProcessor(request.GetTexture());
            }
        }


        if (processSuccess)
        {
            // store
            if(request != null && request.m_url.StartsWith("http"))
            {
                LocalDataManager.Save(settings.folderName, request, Path.GetFileName(request.m_url));
            }
        }
        else if (settings.fallback != null)
        {
            settings.fallback();
        }
        else
        {
            // With no fallback, a null texture signals failure, so resultProcessor must accept
            // null.
            settings.resultProcessor(null);
        }

        if (request != null) request.Dispose();
    }

    /// <summary>
    /// Reads a file from the local cache, passes the WWW to resultProcessor, or null when the file
    /// is missing or the read fails, and then disposes it.
    /// </summary>
    public static IEnumerator LoadLocalFile(string folderName, string filename, Action<WWW> resultProcessor, Action<float> progressCallback = null)
    {
        string localUrl = ReefLoader.GetPathToCachedFile(folderName, filename);

        // A missing cached file ends the coroutine at once, without a frame of waiting.
        if (localUrl == null)
        {
            resultProcessor(null);
            yield break;
        }

        WWW www = new WWW(localUrl);

        // No timeout is passed, so the wait lasts until the read finishes or throws.
        yield return new WebRequest(www, progressCallback);

        if (HandleError(www))
        {
            resultProcessor(www);
        }
        else
        {
            // A failed read reaches the processor as null, as a missing file does.
            resultProcessor(null);
        }
        // The WWW is disposed right after resultProcessor returns, so the processor must copy
        // whatever it needs before then.
        www.Dispose();
    }

    /// <summary>
    /// The first and second source chosen for one entry of the LoadFilesCachedOrRemote batch.
    /// </summary>
    private struct UrlPair
    {
        public string url1;
        public string url2;
    }

    /// <summary>
    /// Lets a caller abort a running LoadFilesCachedOrRemote batch. It holds the requests the batch
    /// registers, and after an abort the batch skips second tries and unloads bundles that still
    /// arrive. Setting forceLocalOrStreamingAssetsUsage makes the batch also load the reef bundle
    /// or JSON from local storage or streaming assets.
    /// </summary>
    public class WebRequestHandler
    {
        bool m_downloadWasAborted = false;
        /// <summary>
        /// Read by LoadFilesCachedOrRemote after each file is processed. AbortDownload sets it back
        /// to false.
        /// </summary>
        bool m_forceLocalOrStreamingAssetsUsage = false;

        /// <summary>
        /// The requests LoadFilesCachedOrRemote registers before waiting on them. A request
        /// replaced by a second-URL try is swapped out, and the list is never cleared.
        /// </summary>
        List<WWW> m_requests = new List<WWW>();
        public WebRequestHandler() { }

        public bool DownloadWasAborted
        {
            get
            {
                return m_downloadWasAborted;
            }
        }

        public bool forceLocalOrStreamingAssetsUsage
        {
            get
            {
                return m_forceLocalOrStreamingAssetsUsage;
            }
            set
            {
                m_forceLocalOrStreamingAssetsUsage = value;
            }
        }

        internal void Add(WWW request)
        {
            m_requests.Add(request);
        }

        internal void Remove(WWW www)
        {
            m_requests.Remove(www);
        }

        /// <summary>
        /// Disposes every registered request, then marks the batch as aborted. If Dispose throws,
        /// the exception is logged and Dispose is called once more.
        /// </summary>
        public void AbortDownload()
        {
            for (int i = 0; i < m_requests.Count; i++)
            {
                WWW www = m_requests[i];
                try
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    if (www != null) www.Dispose();
#pragma warning restore CS0618 // Type or member is obsolete
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Exception catched: " + e);
#pragma warning disable CS0618 // Type or member is obsolete
                    if (www != null) www.Dispose();
#pragma warning restore CS0618 // Type or member is obsolete
                }

            }
            m_downloadWasAborted = true;
            // Clearing the force flag together with setting the abort flag makes the check near
            // the end of LoadFilesCachedOrRemote skip the forced local and streaming assets load.
            m_forceLocalOrStreamingAssetsUsage = false;
        }
    }

    /// <summary>
    /// Loads a batch in three passes. The first pass decides the sources and starts a WWW for each
    /// entry. The second waits for each one in order. The third processes each entry in order with
    /// a second-URL try, saves remote results, runs fallbacks and, with a handler, may force a
    /// local or streaming assets load of the reef bundle or JSON.
    /// </summary>
    public static IEnumerator LoadFilesCachedOrRemote(CachedFileRequestSettings<WWW>[] settings, WebRequestHandler handler = null)
    {
        // These arrays run parallel to settings: index i holds the running request and the URL
        // pair for settings[i].
        WWW[] requests = new WWW[settings.Length];
        UrlPair[] requestUrls = new UrlPair[settings.Length];

        for (int i = 0; i < settings.Length; i++)
        {
            string remoteUrl = settings[i].url;
            string cacheUrl = ReefLoader.GetPathToCachedFile(settings[i].folderName, Path.GetFileName(remoteUrl));
            bool useCachedFile = false;

            // The decisions run one after another. A WWW starts as soon as it is constructed, so
            // earlier downloads already run while later entries are still being checked.
            yield return UseCachedFile(settings[i].cacheMode, remoteUrl, cacheUrl, b => useCachedFile = b);

            if (settings[i].localOrCacheCallback != null)
            {
                settings[i].localOrCacheCallback(useCachedFile);
            }

            // Picks the sources the same way as LoadTextureCachedOrRemote: the other source
            // becomes url2 and may be null.
            string url1 = (useCachedFile ? cacheUrl : remoteUrl) ?? remoteUrl;

            requestUrls[i] = new UrlPair()
            {
                url1 = url1,
                url2 = (url1 == cacheUrl ? remoteUrl : cacheUrl)
            };

            requests[i] = new WWW(url1);
        }

        for (int i = 0; i < settings.Length; i++)
        {
            // Each request is registered with the handler just before it is waited on.
            if (handler != null)
                handler.Add(requests[i]);

            yield return new WaitForEndOfFrame();
            // Each timeout is measured from this point, so time a request spent downloading while
            // earlier entries were awaited does not count against it.
            yield return new WebRequest(requests[i], settings[i].progressCallback, settings[i].timeout);
        }

        for (int i = 0; i < settings.Length; i++)
        {
            WWW www = requests[i];

            // HandleError runs first, so resultProcessor never gets a request that has an error.
            bool processSuccess = HandleError(www) && settings[i].resultProcessor(www);
            if (!processSuccess)
            {
                //  If download was aborted, we do not continue with other settings (singe requests in regard to assetbundles)
                //  and we do not try to load the remote file, if the local didn't work
                if (handler == null || !handler.DownloadWasAborted)
                {
                    // The failed WWW is disposed and swapped in the handler for the new one, so
                    // AbortDownload can still reach the request that is running.
                    if (!string.IsNullOrEmpty(requestUrls[i].url2))
                    {
                        Debug.Log("try url2: " + requestUrls[i].url2);
                        //fallback
#pragma warning disable CS0618 // Type or member is obsolete
                        www.Dispose(); // unsafe texture acess
#pragma warning restore CS0618 // Type or member is obsolete
                        if (handler != null)
                            handler.Remove(www);
                        www = new WWW(requestUrls[i].url2);
                        if (handler != null)
                            handler.Add(www);
                        yield return new WaitForEndOfFrame();
                        yield return new WebRequest(www, settings[i].progressCallback, settings[i].timeout);
                        processSuccess = HandleError(www) && settings[i].resultProcessor(www);
                    }
                }
            }
            if (processSuccess)
            {
                // The bundle check uses the URL that actually succeeded, which may be url2.
                if (www.url.EndsWith(".bundle"))
                {
                    // special case: when abortion was caused, unload trailing bundle
                    AssetBundle assetBundle = www.assetBundle;
                    if (handler != null && handler.DownloadWasAborted && assetBundle != null)
                    {
                        assetBundle.Unload(true);
                    }
                }
                // As with textures, only results fetched over http(s) are written to the cache.
                if(www.url.StartsWith("http"))
                {
                    LocalDataManager.Save(settings[i].folderName, www, Path.GetFileName(www.url));
                }

            }
            else if (settings[i].fallback != null)
            {
                settings[i].fallback();
            }

            if (handler != null)
            {
                // The forced load runs when the caller asks for it, or when this entry failed
                // without an abort. It loads the reef named by ReefLoader.instance.ReefListItem,
                // whichever file settings[i] describes, and does nothing for URLs that end neither
                // in ".bundle" nor in ".json".
                if (handler.forceLocalOrStreamingAssetsUsage || (!processSuccess && !handler.DownloadWasAborted))
                {
                    if (settings[i].url.EndsWith(".bundle"))
                    {
                        WWW bundlewww = null;
                        AssetBundle assetBundle = null;

                        string localPath = "file://" + LocalDataManager.getLocalReefBundlePath(ReefLoader.instance.ReefListItem.id);
                        Debug.Log("PATH: " + localPath);
                        yield return new WaitForEndOfFrame();
                        yield return WWW_Helper.asynch_enumeration_WWW_request(localPath, new WWW_Helper.Callback((WWW reqWWW) =>
                        {
                            bundlewww = reqWWW;
                        }), settings[i].progressCallback);

                        if (bundlewww != null && string.IsNullOrEmpty(bundlewww.error))
                        {
                            assetBundle = bundlewww.assetBundle;

                            // After an abort that was not followed by a new force request, a
                            // bundle that loaded anyway is unloaded instead of being handed on.
                            if (!handler.forceLocalOrStreamingAssetsUsage && handler.DownloadWasAborted && assetBundle != null)
                            {
                                assetBundle.Unload(true);
                                Debug.Log("ABORT LOCAL BUNDLE LOAD AND RETURN");
                            }
                            else
                            {
                                // The return value is ignored here, and for an entry that failed,
                                // fallback above may already have run before resultProcessor gets
                                // this bundle.
                                settings[i].resultProcessor(bundlewww);
                                Debug.Log("FORCING LOCAL BUNDLE");
                            }



                        }
                        else
                        {
                            string saPath = LocalDataManager.getStreamingAssetsBundlePath(ReefLoader.instance.ReefListItem.id, AppInitializer.instance.AssetBundleVersion);
                            Debug.Log("SA-PATH: " + saPath);
                            yield return new WaitForEndOfFrame();
                            yield return WWW_Helper.asynch_enumeration_WWW_request(saPath, new WWW_Helper.Callback((WWW reqWWW) =>
                            {
                                bundlewww = reqWWW;
                            }), settings[i].progressCallback);

                            if (bundlewww != null && string.IsNullOrEmpty(bundlewww.error))
                            {
                                assetBundle = bundlewww.assetBundle;

                                if (!handler.forceLocalOrStreamingAssetsUsage && handler.DownloadWasAborted && assetBundle != null)
                                {
                                    assetBundle.Unload(true);
                                    Debug.Log("ABORT STREAMING ASSETS BUNDLE LOAD AND RETURN");
                                }
                                else
                                {
                                    settings[i].resultProcessor(bundlewww);
                                    Debug.Log("FORCING STREAMING ASSETS BUNDLE");

                                }
                            }
                        }
                    }
                    else if (settings[i].url.EndsWith(".json"))
                    {
                        // The reef info JSON follows the same order, local copy first and then
                        // streaming assets, but without progress reporting or abort handling.
                        WWW infowww = null;
                        string localPath = "file://" + LocalDataManager.getLocalReefInfoPath(ReefLoader.instance.ReefListItem.id);
                        Debug.Log("PATH: " + localPath);
                        yield return new WaitForEndOfFrame();
                        yield return WWW_Helper.asynch_enumeration_WWW_request(localPath, new WWW_Helper.Callback((WWW reqWWW) =>
                        {
                            infowww = reqWWW;
                        }));
                        if (infowww != null && string.IsNullOrEmpty(infowww.error))
                        {
                            settings[i].resultProcessor(infowww);
                            Debug.Log("FORCING LOCAL REEF JSON");
                        }
                        else
                        {
                            string saPath = LocalDataManager.getStreamingAssetsReefInfoJsonPath(ReefLoader.instance.ReefListItem.id);
                            Debug.Log("PATH: " + saPath);
                            yield return new WaitForEndOfFrame();
                            yield return WWW_Helper.asynch_enumeration_WWW_request(saPath, new WWW_Helper.Callback((WWW reqWWW) =>
                            {
                                infowww = reqWWW;
                            }));
                            if (infowww != null && string.IsNullOrEmpty(infowww.error))
                            {
                                settings[i].resultProcessor(infowww);
                                Debug.Log("FORCING STREAMING ASSETS REEF JSON");
                            }
                        }
                    }

                }
            }

#pragma warning disable CS0618 // Type or member is obsolete
            // This entry's own WWW, the original or the second-URL one, is disposed at the end of
            // its iteration, after everything that reads it.
            www.Dispose();
#pragma warning restore CS0618 // Type or member is obsolete
        }


    }


    /// <summary>
    /// Returns false for a null request, for a non-empty error and for an exception thrown while
    /// reading the error, which covers a request that was already disposed. Otherwise it returns
    /// true.
    /// </summary>
    private static bool HandleError(WWW request)
    {
        if (request == null)
        {
            return false;
        }

        try
        {
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("Request FAILED from " + request.url + "\n" + request.error);
                return false;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("catched exception: " + e);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Unlike the WWW overload, this one also treats an accepted download with a non-success HTTP
    /// status as a failure.
    /// </summary>
    private static bool HandleError(RequestWrapper request)
    {
        // treat error messages and non-success response codes as error
        if (!string.IsNullOrEmpty(request.Error) || IsErrorResponseCode(request.ResponseCode))
        {
            Debug.LogError("Request FAILED from " + request.m_url + "\n" + request.Error + "\nCode: " + request.ResponseCode);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Examples: 0 gives false, 200 and 204 give false, 304 gives true and 404 gives true.
    /// </summary>
    private static bool IsErrorResponseCode(long httpResponseCode)
    {
        return !(httpResponseCode == 0 || (httpResponseCode >= 200 && httpResponseCode < 300)); // 0 signals no data returned
    }

    /// <summary>
    /// Reports through callback whether the cached copy should be tried first. Each case calls
    /// callback exactly once, and only the default branch yields, while the remote ETag check runs.
    /// </summary>
    private static IEnumerator UseCachedFile(CacheMode cacheMode, string remoteUrl, string cacheUrl, Action<bool> callback)
    {
        switch (cacheMode)
        {
            case CacheMode.AlwaysRemote:
                {
                    callback(false);
                    break;
                }
            case CacheMode.AlwaysCache:
                {
                    callback(true);
                    break;
                }
            case CacheMode.NoRemoteVersionCheck:
                {
                    if(cacheUrl != null)
                        cacheUrl = cacheUrl.Replace("file://", string.Empty);
                    if (cacheUrl != null && File.Exists(cacheUrl))
                    {
                        callback(true);
                    }
                    else
                    {
                        callback(false);
                    }
                    break;
                }
            
               

            case CacheMode.CacheWhenPossible:
            default:
                {
                    RemoteFileVersionStatus versionStatus = new RemoteFileVersionStatus();
                    // Runs the ETag comparison as a nested coroutine on ReefLoader.instance, which
                    // must exist. The result is left in versionStatus for LocalShouldBeUsed to
                    // read.
                    yield return ReefLoader.instance.StartCoroutine(CheckForNewFileVersion(remoteUrl, cacheUrl, versionStatus));
                    callback(versionStatus.LocalShouldBeUsed);
                    break;
                }
        }
    }

    /// <summary>
    /// Fills status with whether the local copy exists, whether the remote answered and whether
    /// their ETags match. With no cached file it sets only m_localExists and makes no request.
    /// </summary>
    private static IEnumerator CheckForNewFileVersion(string remoteUrl, string cacheUrl, RemoteFileVersionStatus status)
    {
        if (cacheUrl == null)
        {
            status.m_localExists = false;
            yield break;
        }
        status.m_localExists = true;

        // remoteUrl is a local copy of the argument, so the cache-busting query only affects this
        // HEAD request and the log lines below.
        Uncache(ref remoteUrl);

        // A HEAD request returns headers only, which is enough to read the ETag without
        // downloading the file.
        UnityWebRequest remoteRequest = UnityWebRequest.Head(remoteUrl);
        remoteRequest.disposeDownloadHandlerOnDispose = true;

        // The tag is read from "<cache path>.etag", the same naming
        // downloadContentRecursivelyOneAfterAnother uses when it saves one.
        string cacheEtagUrl = cacheUrl + ".etag";

        WWW localRequest = new WWW(cacheEtagUrl);
        // The local read has been running since the WWW was constructed. The HEAD request starts
        // here, so the two overlap before both are awaited.
        var remoteOp = remoteRequest.SendWebRequest();
        yield return localRequest;
        yield return remoteOp;

        // Any status outside 200–299, including 304 and 404, counts as no usable remote version,
        // and the copies are not considered equal.
        if (remoteRequest.isNetworkError || remoteRequest.responseCode < 200 || remoteRequest.responseCode >= 300)
        {
            if(remoteRequest.responseCode == 404)
                Debug.LogError("Resource Not Found (404):\n" + remoteRequest.url);
            else
                Debug.LogError("Resource ETAG Request Error: " + remoteRequest.error + " (" + remoteRequest.responseCode + ")");
            status.m_remoteExists = false;
            status.m_isEqual = false;
        }
        else
        {
            // The quotes are trimmed on both sides so an ETag stored with or without quotes still
            // compares equal.
            // A response without an ETag is never equal, so the remote copy is loaded.
            string remoteEtag = remoteRequest.GetResponseHeader("ETag")?.Trim('"');
            string localEtag = localRequest.text.Trim('"');
            status.m_isEqual = remoteEtag == localEtag;
            if (!status.m_isEqual)
                Debug.Log("Remote file for " + Path.GetFileName(remoteUrl) + " is different from local one. Update recommended.\nETAGs:\n" + remoteEtag + " - " + remoteUrl + "\n" + localEtag);
            else
                Debug.Log("Remote file for " + Path.GetFileName(remoteUrl) + " is equal to local one. Update not necessary.\nETAGs:\n" + remoteEtag + " - " + remoteUrl + "\n" + localEtag);
        }

        // Both requests are disposed after their values have been read.
        localRequest.Dispose();
        remoteRequest.Dispose();
    }

    /// <summary>
    /// Logs the status code and then every response header as "Key: Value" on its own line.
    /// </summary>
    public static void PrintHeaders(UnityWebRequest request)
    {
        Debug.Log(request.responseCode);
        string header = "Headers (" + request.url + "):\n";
        foreach (var entry in request.GetResponseHeaders())
        {
            header += entry.Key + ": " + entry.Value + "\n";
        }
        Debug.Log(header);
    }

    #region REEF JSON

    /// <summary>
    /// Processes reef info files as a chain of callbacks rather than a loop. For the file at
    /// currReefIdx, it downloads every picture missing locally, one after another, reports (done,
    /// total), then calls itself for the next index. onDoneCallback runs once, when the list ends
    /// or cancellation is seen. The list must be non-empty and currReefIdx in range.
    /// </summary>
    public static void loadLocalReefInfoFilesOneAfterAnotherAndDownloadAllCorrespondingPictures(
        CancelAllDownloads_Helper cancelAllDownloads_helper, List<string> availableLocalReefInfoFilePaths, int currReefIdx,
        Action onDoneCallback,
        Action<int, int> progressCallback = null)
    {
        // Cancellation is checked here and again before each step. A download that is already
        // running finishes, and then onDoneCallback ends the chain.
        if (!cancelAllDownloads_helper.cancelAllDownloads)
        {
            loadReefInfoFromLocalJsonFile(availableLocalReefInfoFilePaths[currReefIdx], (Reef reef) =>
            {
                if (reef != null)
                {
                    // contentLinks and saveContentPaths stay parallel: entry k of each belongs to
                    // the same picture.
                    List<string> contentLinks = new List<string>();
                    List<string> saveContentPaths = new List<string>();

                    foreach (Reef.Picture picture in reef.pictures)
                    {
                        if (!LocalDataManager.isLocalReefPictureAvailable(reef.id, picture.link))
                        {
                            string link = ReefDataUtil.GetReefPictureUrl(reef.id, picture.link);
                            string savePath = LocalDataManager.getLocalReefPicturePath(reef.id, picture.link);

                            contentLinks.Add(link);
                            saveContentPaths.Add(savePath);
                        }
                    }
                    
                    if (contentLinks.Count > 0)
                    {
                        // The next reef is started from the completion callback, so pictures of
                        // different reefs are never downloaded at the same time.
                        downloadContentRecursivelyOneAfterAnother(cancelAllDownloads_helper, ContentType.TEXTURE, contentLinks, saveContentPaths, 0, () =>
                        {
                            Debug.Log("All pictures for Reef: " + reef.id + " downloaded");
                            if (progressCallback != null)
                                progressCallback(currReefIdx+1, availableLocalReefInfoFilePaths.Count);
                            currReefIdx++;
                            if (currReefIdx < availableLocalReefInfoFilePaths.Count && !cancelAllDownloads_helper.cancelAllDownloads)
                            {
                                loadLocalReefInfoFilesOneAfterAnotherAndDownloadAllCorrespondingPictures(cancelAllDownloads_helper, availableLocalReefInfoFilePaths, currReefIdx, onDoneCallback, progressCallback);
                            }
                            else
                            {
                                onDoneCallback();
                            }

                        });
                    }
                    else
                    {
                        if (progressCallback != null)
                            progressCallback(currReefIdx+1, availableLocalReefInfoFilePaths.Count);
                        currReefIdx++;
                        if (currReefIdx < availableLocalReefInfoFilePaths.Count && !cancelAllDownloads_helper.cancelAllDownloads)
                        {
                            loadLocalReefInfoFilesOneAfterAnotherAndDownloadAllCorrespondingPictures(cancelAllDownloads_helper, availableLocalReefInfoFilePaths, currReefIdx, onDoneCallback, progressCallback);
                        }
                        else
                        {
                            onDoneCallback();
                        }
                    }
                }
                else
                {
                    // A reef file that fails to load or parse still counts toward progress, and
                    // the chain moves on to the next file.
                    if (progressCallback != null)
                        progressCallback(currReefIdx+1, availableLocalReefInfoFilePaths.Count);
                    currReefIdx++;
                    if (currReefIdx < availableLocalReefInfoFilePaths.Count && !cancelAllDownloads_helper.cancelAllDownloads)
                    {
                        loadLocalReefInfoFilesOneAfterAnotherAndDownloadAllCorrespondingPictures(cancelAllDownloads_helper, availableLocalReefInfoFilePaths, currReefIdx, onDoneCallback, progressCallback);
                    }
                    else
                    {
                        onDoneCallback();
                    }
                }
            });
        }
        else
        {
            onDoneCallback();
        }
    }

    /// <summary>
    /// Same chain as the picture download, but it builds thumbnails for pictures that exist locally
    /// and still have no thumbnail. Pictures that were never downloaded are skipped.
    /// </summary>
    public static void loadLocalReefInfoFilesOneAfterAnotherAndCreateThumbnailsFromPictures(
        CancelAllDownloads_Helper cancelAllDownloads_helper, List<string> availableLocalReefInfoFilePaths, int currReefIdx,
        Action onDoneCallback,
        Action<int, int> progressCallback = null)
    {
        if (!cancelAllDownloads_helper.cancelAllDownloads)
        {
            loadReefInfoFromLocalJsonFile(availableLocalReefInfoFilePaths[currReefIdx], (Reef reef) =>
            {
                if (reef != null)
                {
                    List<string> correspondingPicturePaths = new List<string>();
                    List<string> saveThumbnailPaths = new List<string>();

                    foreach (Reef.Picture picture in reef.pictures)
                    {
                        if (!LocalDataManager.isLocalReefThumbnailAvailable(reef.id, picture.link) && LocalDataManager.isLocalReefPictureAvailable(reef.id, picture.link))
                        {
                            string thumbnailSaveFullPath = LocalDataManager.getLocalReefThumbnailPath(reef.id, picture.link);
                            string correspondingPictureFullPath = LocalDataManager.getLocalReefPicturePath(reef.id, picture.link);

                            saveThumbnailPaths.Add(thumbnailSaveFullPath);
                            correspondingPicturePaths.Add(correspondingPictureFullPath);
                        }
                    }

                    if (correspondingPicturePaths.Count > 0)
                    {
                        createThumbnailsRecursivelyOneAfterAnother(cancelAllDownloads_helper, correspondingPicturePaths, saveThumbnailPaths, 0, () =>
                        {
                            Debug.Log("All thumbnails for Reef: " + reef.id + " created");
                            if (progressCallback != null)
                                progressCallback(currReefIdx+1, availableLocalReefInfoFilePaths.Count);
                            currReefIdx++;
                            if (currReefIdx < availableLocalReefInfoFilePaths.Count && !cancelAllDownloads_helper.cancelAllDownloads)
                            {
                                loadLocalReefInfoFilesOneAfterAnotherAndCreateThumbnailsFromPictures(cancelAllDownloads_helper, availableLocalReefInfoFilePaths, currReefIdx, onDoneCallback, progressCallback);
                            }
                            else
                            {
                                onDoneCallback();
                            }

                        });
                    }
                    else
                    {
                        if (progressCallback != null)
                            progressCallback(currReefIdx+1, availableLocalReefInfoFilePaths.Count);
                        currReefIdx++;
                        if (currReefIdx < availableLocalReefInfoFilePaths.Count && !cancelAllDownloads_helper.cancelAllDownloads)
                        {
                            loadLocalReefInfoFilesOneAfterAnotherAndCreateThumbnailsFromPictures(cancelAllDownloads_helper, availableLocalReefInfoFilePaths, currReefIdx, onDoneCallback, progressCallback);
                        }
                        else
                        {
                            onDoneCallback();
                        }
                    }
                }
                else
                {
                    if (progressCallback != null)
                        progressCallback(currReefIdx+1, availableLocalReefInfoFilePaths.Count);
                    currReefIdx++;
                    if (currReefIdx < availableLocalReefInfoFilePaths.Count && !cancelAllDownloads_helper.cancelAllDownloads)
                    {
                        loadLocalReefInfoFilesOneAfterAnotherAndCreateThumbnailsFromPictures(cancelAllDownloads_helper, availableLocalReefInfoFilePaths, currReefIdx, onDoneCallback, progressCallback);
                    }
                    else
                    {
                        onDoneCallback();
                    }
                }
            });
        }
        else
        {
            onDoneCallback();
        }
    }

    /// <summary>
    /// Loads and parses a reef info file through WWW_Helper, so either a path or a link works. The
    /// callback gets null when the request reports a cancel (a null WWW) or an error.
    /// </summary>
    public static void loadReefInfoFromLocalJsonFile(string infoPathOrLink, Action<Reef> reefInfoLoadedCallback)
    {
        WWW_Helper.asynch_WWW_request(infoPathOrLink, (WWW www) =>
        {
            Reef reef = null;
            if (www == null)
            {
                Debug.LogWarning("Download canceled");
            }
            else if (www.error != null)
            {
                Debug.LogError(www.error + " [" + www.url + "]");
            }
            else
            {
                string jsonContent = www.text;
                // The raw text goes through Serializer.GetJson before it is deserialized into a
                // Reef.
                string content = Serializer.GetJson(jsonContent);
                reef = Serializer.Json.Read<Reef>(content);
            }

            reefInfoLoadedCallback(reef);
        });
    }

    /// <summary>
    /// Downloads contentLinks[i] and writes it to saveContentPaths[i], with its ETag in a ".etag"
    /// file beside it, then calls itself for i + 1. A failed or cancelled item is logged and
    /// skipped, so allContentDownloadedCallback still runs once. Both lists must be the same length
    /// and non-empty.
    /// </summary>
    public static void downloadContentRecursivelyOneAfterAnother(
        CancelAllDownloads_Helper cancelAllDownloads_helper, ContentType contentType, List<string> contentLinks, List<string> saveContentPaths, int currContentIdx, 
        Action allContentDownloadedCallback,
        Action<int, int> progressCallback = null)
    {
        if (!cancelAllDownloads_helper.cancelAllDownloads)
        {
            WWW_Helper.asynch_WWW_request(contentLinks[currContentIdx], (WWW www) =>
            {
                if (www == null)
                {
                    Debug.LogWarning("Download canceled");
                }
                else if (www.error != null)
                {
                    Debug.LogError(www.error + " [" + www.url + "]");
                }
                else
                {
                    bool containsEtag = www.responseHeaders.ContainsKey("ETag");
                    string reefEtag = string.Empty;
                    
                    if (containsEtag)
                    {
                        // Quotes are trimmed so the stored tag matches CheckForNewFileVersion,
                        // which also trims quotes before comparing.
                        reefEtag = www.responseHeaders["ETag"].Trim('\"');
                    }

                    // save content to local cache and create etag file from it
                    string saveEtagPath = saveContentPaths[currContentIdx] + ".etag";
                    string contentPathForSavingLocally = saveContentPaths[currContentIdx];

                    string contentPathForSavingLocallyDirectoryPath = Path.GetDirectoryName(contentPathForSavingLocally);
                    if (!Directory.Exists(contentPathForSavingLocallyDirectoryPath))
                    { Directory.CreateDirectory(contentPathForSavingLocallyDirectoryPath); }

                    switch (contentType)
                    {
                        case ContentType.ASSETBUNDLE:
                            File.WriteAllBytes(contentPathForSavingLocally, www.bytes);
                            break;
                        case ContentType.TEXTURE:
                            Texture2D currPicture = www.texture;
                            if (currPicture != null)
                            {
                                // Textures are saved as JPG. The decoded texture is destroyed and
                                // unused assets are released so memory does not build up over a
                                // long chain.
                                File.WriteAllBytes(contentPathForSavingLocally, currPicture.EncodeToJPG());
                                GameObject.DestroyImmediate(currPicture);
                                Resources.UnloadUnusedAssets();
                            }
                            break;
                        case ContentType.TEXT:
                            if (www.text != null)
                            {
                                File.WriteAllText(contentPathForSavingLocally, www.text);
                            }
                            break;
                    }

                    // A response without an ETag gets no ".etag" file.
                    if (containsEtag)
                    {
                        File.WriteAllText(saveEtagPath, reefEtag);
                    }
                    else
                    {
                        Debug.LogWarning("no Etag from: " + www.url + " found");
                    }
                    Debug.Log("save etag: " + saveEtagPath); 
                    Debug.Log("save content: " + contentPathForSavingLocally);
                }
                // Progress is reported for failed items too, so the first value counts items
                // handled, not items saved.
                if (progressCallback != null)
                    progressCallback(currContentIdx+1, contentLinks.Count);
                currContentIdx++;
                if (currContentIdx < contentLinks.Count && !cancelAllDownloads_helper.cancelAllDownloads)
                {
                    downloadContentRecursivelyOneAfterAnother(cancelAllDownloads_helper, contentType, contentLinks, saveContentPaths, currContentIdx, allContentDownloadedCallback, progressCallback);
                }
                else
                {
                    allContentDownloadedCallback();
                }
            });
        }
        else
        {
            allContentDownloadedCallback();
        }
    }

    /// <summary>
    /// Reads each local picture, hands it to ReefDataUtil.GenerateThumbnailFromTexture and writes
    /// the returned thumbnail as JPG to the matching save path, then moves to the next index. The
    /// lists must be parallel and non-empty.
    /// </summary>
    public static void createThumbnailsRecursivelyOneAfterAnother(
        CancelAllDownloads_Helper cancelAllDownloads_helper, List<string> correspondingPicturePaths, List<string> saveThumbnailPaths, int currPictureIdx,
        Action allThumbnailsCreatedCallback,
        Action<int, int> progressCallback = null)
    {

        if (!cancelAllDownloads_helper.cancelAllDownloads)
        {
            WWW_Helper.asynch_WWW_request(correspondingPicturePaths[currPictureIdx], (WWW www) =>
            {
                if (www == null || www.error != null)
                {
                    if (www == null)
                        Debug.LogWarning("Download canceled");
                    else
                        Debug.LogError(www.error + " [" + www.url + "]");
                    // A picture that fails to load or whose read is cancelled is skipped, so the
                    // rest still get thumbnails and the chain ends with its callback.
                    if (progressCallback != null)
                        progressCallback(currPictureIdx+1, correspondingPicturePaths.Count);
                    // The pre-increment moves to the next picture before the bounds and cancel
                    // check.
                    if (++currPictureIdx < correspondingPicturePaths.Count && !cancelAllDownloads_helper.cancelAllDownloads)
                        createThumbnailsRecursivelyOneAfterAnother(cancelAllDownloads_helper, correspondingPicturePaths, saveThumbnailPaths, currPictureIdx, allThumbnailsCreatedCallback, progressCallback);
                    else
                        allThumbnailsCreatedCallback();
                }
                else
                {

                    string contentPathForSavingLocally = saveThumbnailPaths[currPictureIdx];
                    string contentPathForSavingLocallyDirectoryPath = Path.GetDirectoryName(contentPathForSavingLocally);

                    if (!Directory.Exists(contentPathForSavingLocallyDirectoryPath))
                    { Directory.CreateDirectory(contentPathForSavingLocallyDirectoryPath); }

                    Texture2D tex = www.texture;
                    if (tex != null)
                    {
                        // The next picture is started from inside the thumbnail callback, so only
                        // one source texture and one thumbnail are alive at a time.
                        ReefDataUtil.GenerateThumbnailFromTexture(tex, (Texture2D thumbnail) =>
                        {
                            File.WriteAllBytes(contentPathForSavingLocally, thumbnail.EncodeToJPG());
                            // Both the source texture and the thumbnail are destroyed once the JPG
                            // is on disk.
                            GameObject.DestroyImmediate(tex);
                            GameObject.DestroyImmediate(thumbnail);
                            Resources.UnloadUnusedAssets();

                            Debug.Log("save content: " + contentPathForSavingLocally);
                            if (progressCallback != null)
                                progressCallback(currPictureIdx+1, correspondingPicturePaths.Count);
                            currPictureIdx++;
                            if (currPictureIdx < correspondingPicturePaths.Count && !cancelAllDownloads_helper.cancelAllDownloads)
                            {
                                createThumbnailsRecursivelyOneAfterAnother(cancelAllDownloads_helper, correspondingPicturePaths, saveThumbnailPaths, currPictureIdx, allThumbnailsCreatedCallback, progressCallback);
                            }
                            else
                            {
                                allThumbnailsCreatedCallback();
                            }
                        });
                    }
                    else
                    {
                        // A picture that decodes to no texture is counted and skipped, with no
                        // thumbnail written.
                        if (progressCallback != null)
                            progressCallback(currPictureIdx+1, correspondingPicturePaths.Count);
                        currPictureIdx++;
                        if (currPictureIdx < correspondingPicturePaths.Count && !cancelAllDownloads_helper.cancelAllDownloads)
                        {
                            createThumbnailsRecursivelyOneAfterAnother(cancelAllDownloads_helper, correspondingPicturePaths, saveThumbnailPaths, currPictureIdx, allThumbnailsCreatedCallback, progressCallback);
                        }
                        else
                        {
                            allThumbnailsCreatedCallback();
                        }

                    }



                }

            });
        }
        else
        {
            allThumbnailsCreatedCallback();
        }
    }

    /// <summary>
    /// Returns true only when every listed reef has its bundle, its info file, and every picture
    /// and thumbnail named in that info file. It stops at the first missing item, and an empty list
    /// returns true.
    /// </summary>
    public static bool isAllContentDownloaded_SyncRequest(List<string> accessible_reefs)
    {
        foreach (string reefId in accessible_reefs)
        {
            if (!LocalDataManager.isLocalReefBundleAvailable(reefId))
            {
                return false;
            }
            if (!LocalDataManager.isLocalReefInfoAvailable(reefId))
            {
                return false;
            }

            
            // The info file is read through WWW_Helper.synch_WWW_request and parsed the same way
            // as in loadReefInfoFromLocalJsonFile.
            WWW www = WWW_Helper.synch_WWW_request(LocalDataManager.getLocalReefInfoPath(reefId));

            // If the info text is empty or does not parse, that reef's pictures are not checked,
            // and the reef still passes.
            if (!string.IsNullOrEmpty(www.text))
            {
                Reef reef = Serializer.Json.Read<Reef>(Serializer.GetJson(www.text));
                if (reef != null)
                {
                    foreach (Reef.Picture picture in reef.pictures)
                    {
                        if (!LocalDataManager.isLocalReefPictureAvailable(reef.id, picture.link))
                        {
                            return false;
                        }
                    }

                    foreach (Reef.Picture picture in reef.pictures)
                    {
                        if (!LocalDataManager.isLocalReefThumbnailAvailable(reef.id, picture.link))
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }






    #endregion REEF JSON


    #region REGIONSCENE BUNDLE
    /// <summary>
    /// The position in the URL list that recursive_asynch_WWW_request is trying.
    /// loadRegionSceneAssetBundle resets it, each failed or cancelled attempt advances it, and the
    /// cancel method reads it. Two region loads running at once would share and move the same
    /// index.
    /// </summary>
    static int m_curr_recursive_async_request_idx = 0;
    /// <summary>
    /// A shared flag object passed through the reef callback chains. Setting cancelAllDownloads
    /// stops each chain before its next item, after which it still calls its completion callback.
    /// </summary>
    public class CancelAllDownloads_Helper
    {
        public bool cancelAllDownloads = false;
    }

    /// <summary>
    /// Acts only while the first URL, the online one, is being tried. The cancelled request comes
    /// back as a null WWW, which makes recursive_asynch_WWW_request go on to the streaming assets
    /// URL.
    /// </summary>
    public static void cancelLoadingRegionSceneAssetBundleFromOnlineAndForceTryStreamingAssetsOrLocal()
    {
        if (m_curr_recursive_async_request_idx == 0)
        {
            Debug.Log("Cancel Online-Requests and try Streaming Assets or Local");
            WWW_Helper.cancelAllRequests();
        }
    }

    /// <summary>
    /// Provides the region scene bundle through callback from the local copy, the online URL or
    /// streaming assets, and saves newer downloads locally. Index 0 of both URL lists is online and
    /// index 1 is streaming assets, so the urlIdx returned for one list picks the file from the
    /// same source in the other.
    /// </summary>
    public static void loadRegionSceneAssetBundle(string regionId, Action<AssetBundle> callback)
    {
        string regionBundleLocalPath = LocalDataManager.getLocalRegionSceneBundlePath(regionId);
        // The JSON sits beside each bundle, with ".json" in place of ".bundle".
        string regionJsonLocalPath = regionBundleLocalPath.Replace(".bundle", ".json");
        string regionBundleSAPath = LocalDataManager.getStreamingAssetsBundlePath(regionId, AppInitializer.instance.regionSceneBundleVersion);
        string regionJsonSAPath = regionBundleSAPath.Replace(".bundle", ".json");

        string regionBundleOnlinePath = ReefLoader.instance.ReefList.patterns.ApplyBundlePattern(
            ReefLoader.instance.ReefList.domain,
            Convention.GetBundlePlatformString(),
            regionId,
            AppInitializer.instance.regionSceneBundleVersion);

        string regionJsonOnlinePath = regionBundleOnlinePath.Replace(".bundle", ".json");

        List<string> regionBundleDynamicPaths = new List<string>();
        regionBundleDynamicPaths.Add(regionBundleOnlinePath);
        regionBundleDynamicPaths.Add(regionBundleSAPath);

        List<string> regionJsonDynamicPaths = new List<string>();
        regionJsonDynamicPaths.Add(regionJsonOnlinePath);
        regionJsonDynamicPaths.Add(regionJsonSAPath);

        Debug.Log("streaming assets region scene bundle path: " + regionBundleSAPath);
        Debug.Log("online region scene bundle path: " + regionBundleOnlinePath);

        Debug.Log("regionjson online path: " + regionJsonOnlinePath);
        Debug.Log("regionjson streaming assets path: " + regionJsonSAPath);

        string dirName = Path.GetDirectoryName(regionBundleLocalPath);
        if (!Directory.Exists(dirName))
        {
            Directory.CreateDirectory(dirName);
        }

        // Starts the URL search at the online entry, which also makes the cancel method effective
        // again.
        m_curr_recursive_async_request_idx = 0;

        // With both local files present, the region JSON is fetched first. A bundle is only
        // downloaded when its source is newer than the local copy.
        if (File.Exists(regionBundleLocalPath) && File.Exists(regionJsonLocalPath))
        {
            StreamReader reader = File.OpenText(regionJsonLocalPath);
            string currentLocalJson = reader.ReadToEnd();
            reader.Close();

            recursive_asynch_WWW_request(regionJsonDynamicPaths, ContentType.TEXT, (RecAsyncResponse response) =>
            {
                if (response.www != null && response.www.error == null && !string.IsNullOrEmpty(response.www.text))
                {
                    string regionJson = response.www.text;
                    Region currentLocalRegionInfo = JsonUtility.FromJson<Region>(currentLocalJson);
                    Region newOnlineRegionInfo = JsonUtility.FromJson<Region>(regionJson);
                    Debug.Log(newOnlineRegionInfo.timestamp_long + " " + currentLocalRegionInfo.timestamp_long + " used urlIdx: " + response.urlIdx);
                    // Only a strictly newer timestamp triggers the download. For example, local
                    // 100 and remote 100 keep the local bundle, while remote 101 downloads from
                    // the same source that returned the JSON.
                    if (newOnlineRegionInfo.timestamp_long > currentLocalRegionInfo.timestamp_long)
                    {
                        WWW_Helper.asynch_WWW_request(regionBundleDynamicPaths[response.urlIdx], (WWW wwwBundle) =>
                        {
                            if (wwwBundle != null && wwwBundle.error == null)
                            {
                                AssetBundle bundle = wwwBundle.assetBundle;

                                // The bundle and its JSON are written together, so the local
                                // timestamp used in the next comparison describes the bundle on
                                // disk.
                                File.WriteAllBytes(regionBundleLocalPath, wwwBundle.bytes);
                                File.WriteAllText(regionJsonLocalPath, response.www.text);
                                ReefLoader.instance.RegionList.setVersionCode(regionId, AppInitializer.instance.regionSceneBundleVersion);



                                Debug.Log("using streaming assets / online bundle, because it is the newest");

                                callback(bundle);
                            }
                            else
                            {
                                if (wwwBundle == null)
                                {
                                    Debug.LogError("WWW is null. Fallback to local reef bundle!");
                                }
                                else
                                {
                                    Debug.LogWarning("Region bundle error occured: " + wwwBundle.error);
                                    Debug.LogWarning("Fallback to local reef bundle!");
                                }
                                // If the newer bundle cannot be fetched, the local bundle already
                                // on disk is used.
                                AssetBundle bundle = AssetBundle.LoadFromFile(regionBundleLocalPath);
                                callback(bundle);
                            }
                        });
                    }
                    else
                    {
                        Debug.Log("using local bundle because it is the newest");
                        AssetBundle bundle = AssetBundle.LoadFromFile(regionBundleLocalPath);
                        callback(bundle);
                    }
                }
                else
                {
                    if (response.www != null)
                    {
                        Debug.LogWarning("Region Json error occured: " + response.www.error);
                        Debug.LogWarning("Fallback to local reef bundle!");
                    }
                    else
                    {
                        Debug.LogError("WWW is null. Fallback to local reef bundle!");
                    }
                    // If no JSON could be fetched from either source, the local bundle is used
                    // without a comparison.
                    AssetBundle bundle = AssetBundle.LoadFromFile(regionBundleLocalPath);
                    callback(bundle);
                }

            });
        }
        else
        {
            // Without a complete local copy, the bundle is fetched first. Its JSON is then taken
            // from the same source and saved when it arrives intact.
            recursive_asynch_WWW_request(regionBundleDynamicPaths, ContentType.ASSETBUNDLE, (RecAsyncResponse response) =>
            {
                if (response != null && response.www != null && response.www.error == null)
                {
                    AssetBundle bundle = response.www.assetBundle;

                    File.WriteAllBytes(regionBundleLocalPath, response.www.bytes);


                    WWW_Helper.asynch_WWW_request(regionJsonDynamicPaths[response.urlIdx], (WWW wwwJson) =>
                    {
                        if (wwwJson != null && wwwJson.error == null && !string.IsNullOrEmpty(wwwJson.text))
                        {
                            File.WriteAllText(regionJsonLocalPath, wwwJson.text);
                        }
                        else
                        {
                            if (wwwJson != null)
                            {
                                Debug.LogError("Region Json error occured: " + wwwJson.error);
                            }
                            else
                            {
                                Debug.LogError("wwwJson was null.");
                            }
                        }
                        // The version code is recorded whether or not the JSON could be saved.
                        ReefLoader.instance.RegionList.setVersionCode(regionId, AppInitializer.instance.regionSceneBundleVersion);
                        Debug.Log("using streaming assets / online bundle");

                        callback(bundle);
                    });
                }
                else if (System.IO.File.Exists(regionBundleLocalPath))
                {
                    if (response.www != null)
                    {
                        Debug.LogError("Region Bundle error occured: " + response.www.error);
                        Debug.LogError("Fallback to local reef bundle!");
                    }
                    else
                    {
                        Debug.LogError("WWW is null. Fallback to local reef bundle!");
                    }
                    AssetBundle bundle = AssetBundle.LoadFromFile(regionBundleLocalPath);
                    callback(bundle);
                }
                else
                {
                    
                    Debug.LogError("No region bundle found at all!");
                    // With no source and no local bundle, the callback gets null.
                    callback(null);
                }

            });

        }
    }

    
    /// <summary>
    /// Requests urls starting at m_curr_recursive_async_request_idx and moves to the next URL after
    /// a cancel, an error, or for TEXT empty text. It calls callback once, with the first
    /// acceptable response or, after the last URL, with that attempt's WWW, which may be null, and
    /// its index. The index must be in range when it is called.
    /// </summary>
    static void recursive_asynch_WWW_request(List<string> urls, ContentType contentType, Action<RecAsyncResponse> callback)
    {
        WWW_Helper.asynch_WWW_request(urls[m_curr_recursive_async_request_idx], (WWW www) =>
        {

            if (www == null)
            {
                Debug.Log("Canceled for: " + urls[m_curr_recursive_async_request_idx]);
                int currIdx = m_curr_recursive_async_request_idx;
                m_curr_recursive_async_request_idx++;
                if (m_curr_recursive_async_request_idx < urls.Count)
                {
                    recursive_asynch_WWW_request(urls, contentType, callback);
                }
                else
                {
                    callback(new RecAsyncResponse(www, currIdx));
                }
            }
            else
            {
                if (contentType == ContentType.TEXT)
                {
                    if (www.error == null && !string.IsNullOrEmpty(www.text))
                    {
                        // urlIdx tells the caller which source answered, so it can fetch the
                        // matching file from the same source.
                        callback(new RecAsyncResponse(www, m_curr_recursive_async_request_idx));
                    }
                    else
                    {
                        int currIdx = m_curr_recursive_async_request_idx;
                        m_curr_recursive_async_request_idx++;
                        if (m_curr_recursive_async_request_idx < urls.Count)
                        {
                            recursive_asynch_WWW_request(urls, contentType, callback);
                        }
                        else
                        {
                            callback(new RecAsyncResponse(www, currIdx));
                        }
                    }
                }
                else if (contentType == ContentType.ASSETBUNDLE)
                {
                    if (www.error == null)
                    {
                        callback(new RecAsyncResponse(www, m_curr_recursive_async_request_idx));
                    }
                    else
                    {
                        int currIdx = m_curr_recursive_async_request_idx;
                        m_curr_recursive_async_request_idx++;
                        if (m_curr_recursive_async_request_idx < urls.Count)
                        {
                            recursive_asynch_WWW_request(urls, contentType, callback);
                        }
                        else
                        {
                            callback(new RecAsyncResponse(www, currIdx));
                        }
                    }
                }
                else if (contentType == ContentType.TEXTURE)
                {
                    if (www.error == null)
                    {
                        callback(new RecAsyncResponse(www, m_curr_recursive_async_request_idx));
                    }
                    else
                    {
                        int currIdx = m_curr_recursive_async_request_idx;
                        m_curr_recursive_async_request_idx++;
                        if (m_curr_recursive_async_request_idx < urls.Count)
                        {
                            recursive_asynch_WWW_request(urls, contentType, callback);
                        }
                        else
                        {
                            callback(new RecAsyncResponse(www, currIdx));
                        }
                    }
                }
                else
                {
                    // A content type with no case of its own is logged and then accepted on a
                    // missing error alone.
                    Debug.LogError("Unsupported Content Type");
                    if (www.error == null)
                    {
                        callback(new RecAsyncResponse(www, m_curr_recursive_async_request_idx));
                    }
                    else
                    {
                        int currIdx = m_curr_recursive_async_request_idx;
                        m_curr_recursive_async_request_idx++;
                        if (m_curr_recursive_async_request_idx < urls.Count)
                        {
                            recursive_asynch_WWW_request(urls, contentType, callback);
                        }
                        else
                        {
                            callback(new RecAsyncResponse(www, currIdx));
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// The outcome of recursive_asynch_WWW_request: the last WWW, which may be null or hold an
    /// error, and the index of the URL that produced it.
    /// </summary>
    private class RecAsyncResponse
    {
        public WWW www;
        public int urlIdx;
        public RecAsyncResponse(WWW _www, int _urlIdx)
        {
            www = _www;
            urlIdx = _urlIdx;
        }
    }
    
    /// <summary>
    /// Loads the region bundles one after another and unloads each one at once, so what each load
    /// leaves behind is the files it saved and the version code it set. An index out of range,
    /// including any index on an empty list, calls callback immediately.
    /// </summary>
    public static void loadRegionSceneAssetBundle_recursively_oneAfterAnother(int currIdx, List<string> regionIds, Action callback)
    {
        if (currIdx < regionIds.Count && currIdx >= 0)
        {
            loadRegionSceneAssetBundle(regionIds[currIdx], (assetBundle) =>
            {
                if (assetBundle != null)
                {
                    // Unload(true) also releases the objects loaded from the bundle, so the next
                    // region loads with nothing left over from this one.
                    assetBundle.Unload(true);
                }
                currIdx++;
                loadRegionSceneAssetBundle_recursively_oneAfterAnother(currIdx, regionIds, callback);
            });
        }
        else
        {
            callback();
        }
    }
    #endregion REGIONSCENE BUNDLE
}
