/*
 * Loads the reef list, the region list and the data of one reef, and keeps the latest result of
 * each in fields that other scripts read through its properties. downloadReefList fetches the reef
 * list with a short timeout and falls back to a bundled copy. For builds with a region list it
 * then downloads that list, saves it locally, and falls back first to the saved copy and then to
 * the bundled one. loadReefData needs a loaded reef list, since it builds its URLs from that
 * list's domain and patterns. Its Loader callbacks store the parsed reef and the bundle.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using System.Text;
using System;

public class ReefLoader : MonoBehaviour
{
    /// <summary>
    /// Latest results; each is overwritten by the next load, and loadReefData clears the reef and
    /// bundle first so a failed load leaves them null.
    /// </summary>
    private ReefList m_lastLoadedReefList;
    private Reef m_lastLoadedReef;
    private ReefList.Item m_lastLoadedReefItem;
    private AssetBundle m_lastLoadedReefBundle;
    private RegionList m_lastLoadedRegionList;
    private bool m_saveData;
    /// <summary>
    /// Timeout in seconds passed to both the reef list and the region list requests.
    /// </summary>
    private const float REEFLIST_DOWNLOAD_TIMEOUT = 6f;

    public const Format DATA_FORMAT = Format.Json;

    public enum Format
    {
        None,
        Xml,
        Json
    }

    public ReefList ReefList
    {
        get { return m_lastLoadedReefList; }
    }

    public Reef Reef
    {
        get { return m_lastLoadedReef; }
        set { m_lastLoadedReef = value; }
    }

    public ReefList.Item ReefListItem
    {
        get { return m_lastLoadedReefItem; }
    }

    public AssetBundle ReefBundle
    {
        get { return m_lastLoadedReefBundle; }
        set { m_lastLoadedReefBundle = value; }
    }

    public RegionList RegionList
    {
        get { return m_lastLoadedRegionList; }
    }

    public bool SaveData
    {
        get { return m_saveData; }
        set { m_saveData = value; }
    }

    public static ReefLoader instance
    {
        get { return SingletonBehaviour<ReefLoader>.instance; }
    }

    public static System.Text.Encoding m_FileEncoding = new UTF8Encoding(false);

    /// <summary>
    /// Keeps only the instance the singleton accessor reports and destroys any other copy; the
    /// survivor is kept across scene loads.
    /// </summary>
    void Awake()
    {
        if (SingletonBehaviour<ReefLoader>.instance != this)
        {
            GameObject.Destroy(this.gameObject);
            return;
        }
        SingletonBehaviour<ReefLoader>.instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    void Start() { }

    /// <summary>
    /// Fetches the reef list from url and then, if the build has a region list, fetches the region
    /// list.
    /// </summary>
    public IEnumerator downloadReefList(string url)
    {
        // The second delegate below is the fallback; it parses the reefListBackup asset that ships
        // with the app and logs an error if that does not parse.
        Loader.CacheMode reefListCacheMode = Loader.CacheMode.AlwaysRemote;
        TimingUtil.Timer requestTimer = TimingUtil.StartTiming("ReefList_Request");
        Loader.CachedFileRequestSettings<WWW> cachedRequest = new Loader.CachedFileRequestSettings<WWW>
            (
                url, "reef_list", delegate (WWW request)
                {
                    requestTimer.AddTiming("Request to " + request.url + " DONE");
                    string json = Serializer.GetJson(request);
                    ReefList reeflist = parseReeflist(json, Format.Json);
                    // The result tells the loader whether the response produced a list;
                    // m_lastLoadedReefList is only replaced on success.
                    if (reeflist != null)
                    {
                        Debug.Log("Load SUCCESS from " + request.url);
                        m_lastLoadedReefList = reeflist;
                        return true;
                    }
                    else
                    {
                        Debug.LogError("ReefList Parse (Json) FAILED from " + request.url);
                        return false;
                    }
                },
                reefListCacheMode,
                delegate ()
                {
                    requestTimer.AddTiming("Fallback Active");
                    m_lastLoadedReefList = parseReeflist(AppInitializer.instance.reefListBackup.text, Format.Json);
                    if (m_lastLoadedReefList == null)
                    {
                        Debug.LogError("ReefList could not be loaded from Editor reference");
                    }
                },
                null
            );
        cachedRequest.timeout = REEFLIST_DOWNLOAD_TIMEOUT;
        yield return StartCoroutine(Loader.LoadFilesCachedOrRemote(
            new Loader.CachedFileRequestSettings<WWW>[] { cachedRequest },
            null));
        requestTimer.Finish("Parsing", true);


        bool useTestList = false;
        if (useTestList)
        {
            useBackupRegionList();
        }
        else if (AppInitializer.instance.regionList != null)
        {
            // The region list sits next to the reef list: for a url ending in reefList.json, the
            // same path ending in regionList.json is requested; a url without that name is
            // requested unchanged.
            string regionlistUrl = url.Replace("reefList.json", "regionList.json");

            //Czertainly odd thing, but WWW_Helper.asynch_enumeration_WWW_request and without the WaitForEndOfFrame, 
            //Unity sometimes hangs ... yeah I miss a real multithreading API
            yield return new WaitForEndOfFrame();
            yield return WWW_Helper.asynch_enumeration_WWW_request(regionlistUrl, delegate (WWW www)
            {
                bool wwwhadUntouchedError = true;
                try
                {
                    wwwhadUntouchedError = www.error == null;
                }
                catch { wwwhadUntouchedError = false; }

                // Only a readable null error followed by a non-empty body that parses counts as
                // success; every other outcome ends in useSavedRegionListOrSceneBackup.
                if (wwwhadUntouchedError && String.IsNullOrEmpty(www.error))
                {
                    //download successful
                    if (!string.IsNullOrEmpty(www.text))
                    {
                        string json = Serializer.GetJson(www);
                        RegionList regionlist = parseRegionList(json, Format.Json);
                        if (regionlist != null)
                        {
                            Debug.Log("Load regionList.json SUCCESS from " + regionlistUrl);
                            m_lastLoadedRegionList = regionlist;
                            //save regionlist
                            string localRegionListPath = LocalDataManager.getLocalRegionListPath();
                            string dirPathregionlist = Path.GetDirectoryName(localRegionListPath);
                            if (!System.IO.Directory.Exists(dirPathregionlist))
                            {
                                System.IO.Directory.CreateDirectory(dirPathregionlist);
                            }

                            Debug.Log("save regionlist in: " + localRegionListPath);
                            File.WriteAllText(localRegionListPath, json);
                        }
                        else
                        {
                            Debug.LogError("ReefList Parse (Json) FAILED from " + regionlistUrl);
                            useSavedRegionListOrSceneBackup();
                        }
                    }
                    else
                    {
                        Debug.LogError("the downloaded regionList.json is empty!");
                        useSavedRegionListOrSceneBackup();
                    }
                }
                else
                {
                    if (wwwhadUntouchedError)
                    {
                        Debug.LogError("Couldnt download regionList.json: " + www.error + " (" + www.url + ")");
                    }
                    else
                    {
                        Debug.LogError("Timeout Exit Download of regionList.json!");
                    }
                    useSavedRegionListOrSceneBackup();
                }
            }, null, REEFLIST_DOWNLOAD_TIMEOUT /*dont delay the loading process to much*/);
        }
        else
        {
            Debug.Log("This is a region-based-build (no worldapp-based-build) since it has no regionJson set-up in AppController");
        }

        // Fired on every path once the region list step has finished or been skipped, with
        // whatever reef list was stored, so listeners may receive null.
        EventManager.instance.fire("OnReefListLoaded", m_lastLoadedReefList);
    }

    /// <summary>
    /// Second step of the region list fallback chain: the copy saved by an earlier successful
    /// download, or, if it is missing or does not parse, the bundled list via useBackupRegionList.
    /// </summary>
    private void useSavedRegionListOrSceneBackup()
    {
        string localRegionListPath = LocalDataManager.getLocalRegionListPath();
        if (System.IO.File.Exists(localRegionListPath))
        {
            string json = System.IO.File.ReadAllText(localRegionListPath);
            m_lastLoadedRegionList = parseRegionList(json, Format.Json);

            if (m_lastLoadedRegionList != null)
            {
                Debug.Log("loading local regionList.json successfully");
            }
            else
            {
                Debug.LogError("some error occured when trying to parse local regionList.json");
                useBackupRegionList();
            }
        }
        else
        {
            Debug.Log("no local regionList.json available");
            useBackupRegionList();
        }
    }

    /// <summary>
    /// Last step of the chain; parses the region list asset set on AppInitializer, and when none is
    /// set m_lastLoadedRegionList keeps its current value.
    /// </summary>
    private void useBackupRegionList()
    {
        Debug.Log("using backup regionList.json");
        if (AppInitializer.instance.regionList != null)
        {
            m_lastLoadedRegionList = parseRegionList(AppInitializer.instance.regionList.text, Format.Json);
            if (m_lastLoadedRegionList == null)
            {
                Debug.LogError("Backup worldregionlist.json invalid! regionlist could not be loaded");
            }
        }
        else
        {
            Debug.Log("no regionList is set-up for this build");
        }
    }

    public static string GetPathToCachedFile(string groupId, string filename, bool forWWW = true)
    {
        return LocalDataManager.FindFile(groupId, filename, forWWW);
    }

    /// <summary>
    /// Stops the reef data download if one was started, then aborts scene initialization as
    /// UserAborted, which returns to the region scene without an error popup.
    /// </summary>
    public void AbortReefLoading()
    {
        if (m_reefDataWebRequestHandler != null)
        {
            m_reefDataWebRequestHandler.AbortDownload();
        }
        else
        {
            Debug.LogError("Download could not be cancelled because it is not yet started");
        }
        if (SceneInitializer.instance == null)
        {
            Debug.LogWarning("ScenInitializer is initialized (probably because a region bundle has been loaded which doesnt require the SceneInitializer)");
        }
        else
        {
            SceneInitializer.instance.Abort(SceneInitializer.LoadingFailureReason.UserAborted, "User aborted loading process");
        }
    }

    /// <summary>
    /// Stops the running reef data download and sets the handler's forceLocalOrStreamingAssetsUsage
    /// flag; does nothing if no download has been started.
    /// </summary>
    public void AbortReefDataDownloadAndForceLocalOrStreamingAssetsUsage()
    {
        if (m_reefDataWebRequestHandler != null)
        {
            m_reefDataWebRequestHandler.AbortDownload();
            m_reefDataWebRequestHandler.forceLocalOrStreamingAssetsUsage = true;
        }
    }

    /// <summary>
    /// Replaced by each loadReefData call before its batch starts, so an abort during the download
    /// reaches the current handler.
    /// </summary>
    private Loader.WebRequestHandler m_reefDataWebRequestHandler;

    /// <summary>
    /// Requests the info JSON of reefId, and its asset bundle when loadBundle is true, in one
    /// Loader batch. Reef and ReefBundle start null, so after the coroutine a caller can tell which
    /// part failed; ReefBundle stays null when loadBundle is false.
    /// </summary>
    public IEnumerator loadReefData(string reefId, string bundleVersion, string jsonVersion, bool loadBundle = false)
    {
        m_lastLoadedReef = null;
        m_lastLoadedReefBundle = null;
        string bundleUrl = null;

        // Looked up with the id as passed in, before MatchReefId rewrites reefId below.
        m_lastLoadedReefItem = m_lastLoadedReefList.Get(reefId);

        //Match RegionId and platform
        {
            string regionId;
            // MatchReefId overwrites reefId through its out parameter, so the URLs below use the
            // matched id.
            Convention.MatchReefId(reefId, out reefId, out regionId);
            var pfshort = Convention.GetBundlePlatformString();
            if (pfshort == null) Debug.LogError("Platform has no short Platform string");

            // A reef list without a domain gets a fixed default written into the shared list, so
            // later calls see it too.
            if (m_lastLoadedReefList.domain == null)
            {
                Debug.LogError("Domain (ReefList) is NULL");

                //overwrite domain
                m_lastLoadedReefList.domain = "https://download.example";
            }
            // The info URL uses jsonVersion; the bundle URL uses the platform string and
            // bundleVersion, both filled in by the list's patterns.
            string infoUrl = m_lastLoadedReefList.patterns.ApplyInfoPattern(m_lastLoadedReefList.domain, reefId, jsonVersion);
            bundleUrl = m_lastLoadedReefList.patterns.ApplyBundlePattern(m_lastLoadedReefList.domain, pfshort, reefId, bundleVersion);

            Debug.Log("Info: " + infoUrl + "\n" +
                "Bundle: " + bundleUrl + "\n" +
                "loading: " + loadBundle);

            // Only the info request has a fallback, InfoJsonFallback; the bundle request instead
            // reports progress to BundleLoadingProgress.
            Loader.CachedFileRequestSettings<WWW> infoRequestSettings = new Loader.CachedFileRequestSettings<WWW>(infoUrl, "reef_data", InfoJsonResultProcessor,
                Loader.CacheMode.CacheWhenPossible, InfoJsonFallback, null);

            if (loadBundle)
            {
                Loader.CachedFileRequestSettings<WWW> bundleRequestSettings = new Loader.CachedFileRequestSettings<WWW>(bundleUrl, "reef_bundle", AssetBundleResultProcessor,
                Loader.CacheMode.CacheWhenPossible, null, BundleLoadingProgress)
                {
                    localOrCacheCallback = delegate (bool isUsingCache)
                    {
                        if (!isUsingCache)
                        {
                            EventManager.instance.fire("onDownloadingBundle");
                        }
                    }
                };
                m_reefDataWebRequestHandler = new Loader.WebRequestHandler();
                yield return StartCoroutine(Loader.LoadFilesCachedOrRemote(new Loader.CachedFileRequestSettings<WWW>[] { infoRequestSettings, bundleRequestSettings }, m_reefDataWebRequestHandler));
            }
            else
            {
                m_reefDataWebRequestHandler = new Loader.WebRequestHandler();
                yield return StartCoroutine(Loader.LoadFilesCachedOrRemote(new Loader.CachedFileRequestSettings<WWW>[] { infoRequestSettings }, m_reefDataWebRequestHandler));
            }
        }
    }

    /// <summary>
    /// Parses the response in the format given by the url's extension and stores it as Reef;
    /// returns whether parsing gave a reef.
    /// </summary>
    private bool InfoJsonResultProcessor(WWW request)
    {
        string json = Serializer.GetJson(request);
        Reef reef = ParseReefData(json, GetDataFormat(request.url));
        if (reef != null)
        {
            Debug.Log("Load SUCCESS from " + request.url);
            m_lastLoadedReef = reef;
            return true;
        }
        else
        {
            Debug.LogError("Reef Parse (Json) FAILED from " + request.url);
            return false;
        }
    }

    /// <summary>
    /// Parses the reef info asset referenced in OverviewReferences, and leaves Reef null when that
    /// asset is missing or does not parse.
    /// </summary>
    private void InfoJsonFallback()
    {
        bool editorReferenceExists = OverviewReferences.prefabs.m_reefData.m_reefInfo != null;
        Debug.LogWarning("ReefInfo could not be loaded from Web or Local storage. Falling back to Editor reference (" + editorReferenceExists + ").");
        if (editorReferenceExists)
        {
            m_lastLoadedReef = ParseReefData(OverviewReferences.prefabs.m_reefData.m_reefInfo.text, Format.Json);
            if (m_lastLoadedReef == null)
            {
                Debug.LogError("ReefInfo could not be loaded from loaded from Editor reference.");
            }
        }
    }

    /// <summary>
    /// Stores the downloaded bundle and stamps the matching reef list entries with the app's asset
    /// bundle version.
    /// </summary>
    private bool AssetBundleResultProcessor(WWW request)
    {
        AssetBundle assetBundle = request.assetBundle;
        if (assetBundle != null)
        {
            Debug.Log("Load SUCCESS from " + request.url);
            m_lastLoadedReefBundle = assetBundle;
            // The reef id comes from the url's file name: the part before the first dot, minus its
            // last four characters. For a url ending in /coral0003.unity3d the name is coral0003
            // and the id is coral; a name under four characters makes Substring throw.
            string[] filenameSplit = request.url.Split('/');
            string filename = filenameSplit[filenameSplit.Length - 1].Split('.')[0];
            string filenameWithoutVersionCode = filename.Substring(0, filename.Length - 4);
            for (int reefListIndex = 0; reefListIndex < m_lastLoadedReefList.reefs.Count; reefListIndex++)
            {
                ReefList.Item reefListItem = m_lastLoadedReefList.reefs[reefListIndex];
                // Ids match case-insensitively and every matching entry is updated; the item is
                // written back so the change holds even if Item is a value type.
                if (reefListItem.id.ToLower() == filenameWithoutVersionCode.ToLower())
                {
                    reefListItem.versionCode = AppInitializer.instance.AssetBundleVersion;
                    m_lastLoadedReefList.reefs[reefListIndex] = reefListItem;
                }
            }
            return true;
        }
        else
        {
            Debug.LogError("Load Asset Bundle FAILED from " + request.url);
            return false;
        }
    }

    /// <summary>
    /// Finds the progress bar on first use and reuses it afterwards.
    /// </summary>
    private void BundleLoadingProgress(float progress)
    {
        if (m_progressBar == null)
        {
            m_progressBar = GameObject.FindObjectOfType<UI_ProgressBar>();
        }
        m_progressBar.UpdateProgress(progress);
    }

    private UI_ProgressBar m_progressBar;

    /// <summary>
    /// Chooses by extension: info.json gives Json, info.xml gives Xml, and anything else, including
    /// a url with a query after the extension, gives None.
    /// </summary>
    public static Format GetDataFormat(string fileName)
    {
        return fileName.EndsWith(".json") ?
            Format.Json : fileName.EndsWith(".xml") ?
                Format.Xml : Format.None;
    }

    /// <summary>
    /// Parses one reef; XML input holds a Reefs wrapper and only its first reef is returned, and
    /// Format.None gives null. Only ArgumentException is caught, and with suppressErrors false it
    /// is logged with the text and null is returned.
    /// </summary>
    public static Reef ParseReefData(string reefDataText, Format reefDataFormat, bool suppressErrors = false)
    {
        Reef reefData = null;
        try
        {
            switch (reefDataFormat)
            {
                case Format.Xml:
                    reefData = Serializer.Xml.Read<Reefs>(reefDataText).reefs[0];
                    break;
                case Format.Json:
                    reefData = Serializer.Json.Read<Reef>(reefDataText);
                    break;
            }
        }
        catch (System.ArgumentException e)
        {
            if (!suppressErrors)
            {
                Debug.LogError(e.Message + "\n" + reefDataText);
            }
            else
            {
                throw e;
            }
        }
        return reefData;
    }

    public static ReefList parseReeflist(string rawString, Format dataFormat)
    {
        // A null parse result (empty text) is returned as null, which the callers check.
        ReefList reeflist = ParseData<ReefList>(rawString, dataFormat);
        if (reeflist == null)
            return null;

        // Each entry's versionCode is replaced with the version code recorded locally for its id,
        // so the list reflects the device rather than the parsed text.
        LocalDataManager.LocalAssetbundleVersionCodeHelper localVersionHelper = new LocalDataManager.LocalAssetbundleVersionCodeHelper();
        localVersionHelper.init();

        for (int reefListIndex = 0; reefListIndex < reeflist.reefs.Count; reefListIndex++)
        {
            ReefList.Item reef = reeflist.reefs[reefListIndex];
            string localVersionCode = localVersionHelper.getLocalAssetbundleVersionCode(reef.id);
            reef.versionCode = localVersionCode;
            reeflist.reefs[reefListIndex] = reef;
        }

        return reeflist;
    }
    public static T ParseData<T>(string rawString, Format dataFormat) where T : class
    {
        switch (dataFormat)
        {
            case Format.Xml:
                return Serializer.Xml.Read<T>(rawString);
            case Format.Json:
                return Serializer.Json.Read<T>(rawString);
            default:
                return null;
        }
    }

    /// <summary>
    /// Parses the region list and, as parseReeflist does for reefs, replaces each region's
    /// info.versionCode with the locally recorded code.
    /// </summary>
    public static RegionList parseRegionList(string rawString, Format dataFormat = Format.Json)
    {
        RegionList regionlist = ParseData<RegionList>(rawString, dataFormat);

        LocalDataManager.LocalAssetbundleVersionCodeHelper localVersionHelper = new LocalDataManager.LocalAssetbundleVersionCodeHelper();
        localVersionHelper.init();

        for (int regionListIndex = 0; regionListIndex < regionlist.regions.Count; regionListIndex++)
        {
            ReefList.Item region = regionlist.regions[regionListIndex].info;
            string localVersionCode = localVersionHelper.getLocalAssetbundleVersionCode(region.id);
            region.versionCode = localVersionCode;
            // Written back through regions[i].info so the change holds even if the info item is a
            // value type.
            regionlist.regions[regionListIndex].info = region;
        }

        return regionlist;
    }
}
