/*
 * Tracks which part of the app the active scene belongs to and runs every scene change, as one
 * instance that persists across scene loads. Awake maps the inspector's scene names to build
 * indices, and LoadScene looks them up. LoadScene also marks the held region bundle for release,
 * which onSceneLoaded does once the next scene arrives, before it broadcasts the newly recognised
 * state. loadRegionScene shows a loading screen chosen by the current state and asks Loader for a
 * region bundle. On success it loads that bundle's first scene and swaps the held bundle. A
 * preview flag redirects a later REGION request to PREVIEW.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AppInfo : MonoBehaviour
{
    /// <summary>
    /// Undefined is 0, so m_appState holds it until the first sceneLoaded callback, and
    /// RecognizeScene returns it for unmatched names.
    /// </summary>
    public enum AppState
    {
        Undefined = 0,
        LOGIN,
        REGION,
        OVERVIEW,
        PREVIEW
    }

    public static class DEBUG
    {
        public const bool m_enablePictureDownload = true;
        public const bool m_enableBundleDownload = true;
        public const bool m_enableThumbResize = true;
        public const bool m_useMultithreadedRescale = false;
    }
    [SerializeField]
    private string m_fullAppName;
    public string BuildTypeIdentifier
    {
        get
        {
            return m_buildTypeIdentifier;
        }
    }
    [SerializeField]
    private string m_buildTypeIdentifier;
    /// <summary>
    /// Array position is used as the build index, so this order must match the build settings.
    /// </summary>
    [SerializeField]
    private string[] m_availableSceneNames;

    public string FullAppName
    {
        get
        {
            return m_fullAppName;
        }
    }
    //
    // defines the current app state, by the scene which is loaded
    //
    private AppState m_appState;
    public AppState appState { get { return m_appState; } }

    public static AppInfo instance
    {
        get
        {
            return SingletonBehaviour<AppInfo>.instance;
        }
    }

    /// <summary>
    /// Filled once in Awake; LoadScene indexes it directly, so asking for a state with no entry
    /// throws KeyNotFoundException.
    /// </summary>
    private Dictionary<AppState, int> m_sceneIndex;
    private bool m_loadedSceneFromPreviewScene = false;

    /// <summary>
    /// If the shared instance is another object, this copy destroys itself; otherwise it registers,
    /// survives scene loads and builds the scene map.
    /// </summary>
    private void Awake()
    {
        if (SingletonBehaviour<AppInfo>.instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            SingletonBehaviour<AppInfo>.instance = this;

            DontDestroyOnLoad(gameObject);

            RecognizeSceneOrder();
        }
    }
    private void OnEnable()
    {
        SceneManager.sceneLoaded += onSceneLoaded;
    }

    private void RecognizeSceneOrder()
    {

        m_sceneIndex = new Dictionary<AppState, int>();

        for (int i = 0; i < m_availableSceneNames.Length; ++i)
        {
            string sceneName = m_availableSceneNames[i];
            AppState appState = RecognizeScene(sceneName);

            // Unrecognised names are skipped, and two names mapping to the same state make
            // Dictionary.Add throw.
            if (appState != AppState.Undefined)
            {
                m_sceneIndex.Add(appState, i);
            }
        }
    }

    private AppState RecognizeScene(string sceneName)
    {
        // Matching is case-insensitive substring, first match wins, so a scene named
        // "PreviewLoaderScene" becomes REGION because "loaderscene" is tested before "preview".
        if (sceneName.ToLower().Contains("loaderscene")) return AppState.REGION;
        else if (sceneName.ToLower().Contains("reefscene")) return AppState.OVERVIEW;
        else if (sceneName.ToLower().Contains("login")) return AppState.LOGIN;
        else if (sceneName.ToLower().Contains("preview")) return AppState.PREVIEW;

        return AppState.Undefined;
    }

    public bool hasScene(AppState appState)
    {
        if (m_sceneIndex.ContainsKey(appState))
        {
            return true;
        }

        return false;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= onSceneLoaded;
    }

    private void onSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Frees assets no longer referenced by the new scene.
        Resources.UnloadUnusedAssets();
        m_appState = RecognizeScene(scene.name);
        // LoadScene sets this flag right after requesting a load that completes later, so the old
        // bundle is released only once the replacement scene is in.
        if (m_unloadPrevRegionSceneBundle
        )
        {
            unloadPrevRegionSceneAssetBundle();
            m_unloadPrevRegionSceneBundle = false;
        }


        // Clearing the id here is what lets loadRegionScene's first check detect that no region
        // scene is loaded.
        if (m_appState == AppState.LOGIN || m_appState == AppState.PREVIEW
        )
        {
            m_currentLoadedRegionSceneId = null;
        }

        // Listeners run after the state, bundle and region id are already updated.
        EventManager.instance.fire<AppState>("onSceneLoaded", m_appState);
    }

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Is used for preview to overview scene change
    /// </summary>
    public bool loadedSceneFromPreviewScene
    {
        get { return m_loadedSceneFromPreviewScene; }
        set { m_loadedSceneFromPreviewScene = value; }
    }

    /// <summary>
    /// Going PREVIEW to OVERVIEW sets the flag; a later REGION request consumes it and loads
    /// PREVIEW instead, e.g. PREVIEW, LoadScene(OVERVIEW), then LoadScene(REGION) ends in the
    /// preview scene.
    /// </summary>
    public void LoadScene(AppState appScene)
    {

        if (m_appState == AppState.PREVIEW && appScene == AppState.OVERVIEW)
        {
            m_loadedSceneFromPreviewScene = true;
        }

        if (m_loadedSceneFromPreviewScene && appScene == AppState.REGION)
        {
            m_loadedSceneFromPreviewScene = false;
            appScene = AppState.PREVIEW;
        }

        Debug.Log(m_loadedSceneFromPreviewScene + " " + appScene + " " + m_appState);

        // Scene loading finishes on a later frame, so setting the flag after this call still
        // reaches onSceneLoaded.
        SceneManager.LoadScene(m_sceneIndex[appScene]);
        m_unloadPrevRegionSceneBundle = true;
    }

    [SerializeField]
    private string m_customAppId;
    public string customAppId { get { return m_customAppId; } }

    /// <summary>
    /// Null means no region scene is current; set only after a bundle scene load is requested.
    /// </summary>
    private string m_currentLoadedRegionSceneId = null;
    public string currentLoadedRegionScene { get { return m_currentLoadedRegionSceneId; } }

    private AssetBundle m_regionSceneAssetBundle = null;
    public AssetBundle regionSceneAssetBundle { get { return m_regionSceneAssetBundle; } }

    public void loadRegionScene(string regionId)
    {
        // With no region loaded and the preview flag set outside PREVIEW, this returns to preview
        // through LoadScene's redirect and ignores regionId.
        if (m_currentLoadedRegionSceneId == null && m_loadedSceneFromPreviewScene && m_appState != AppState.PREVIEW)
        {
            Debug.Log("load scene preview scene additonal logic");
            //load regular scene
            LoadScene(AppState.REGION);
            return;
        }

        if (m_appState == AppState.REGION)
        {
            RegionMapReferences.instance.refs.UI_loadingScreenCanvas.enabled = true;
            UI_LoadingScreen loadingScreen = RegionMapReferences.instance.refs.UI_loadingScreenCanvas.GetComponent<UI_LoadingScreen>();

            if (loadingScreen != null && loadingScreen.continueWithLocal != null)
            {
                loadingScreen.continueWithLocal.updateContinueButtonVisibilityForRegionScene(regionId);
            }
        }
        else if (m_appState == AppState.LOGIN)
        {
            LoginSceneReferences.instance.refs.UI_loadingScreen.showLoadingScreen(UI_LoadingScreen.LoadingDirection.LoginToAnything);
        }


        Loader.loadRegionSceneAssetBundle(regionId, (AssetBundle regionSceneAssetBundle) =>
        {
            // A null bundle means loading failed; the loading UI is undone according to the scene
            // the app is in.
            if (regionSceneAssetBundle == null)
            {
                if (m_appState == AppState.REGION || m_appState == AppState.PREVIEW)
                {
                    RegionMapReferences.instance.refs.UI_loadingScreenCanvas.enabled = false;
                    Debug.LogWarning("Couldnt load region scene " + regionId + ", but no error handling is implemented yet for this case");
                }
                else
                {
                    LoginSceneReferences.instance.refs.UI_loadingScreen.disableLoadingScreen();
                    UI_LoginScreen loginScreen = FindObjectOfType<UI_LoginScreen>();
                    loginScreen.loadingInternalPanel.SetActive(false);
                    loginScreen.retryLoadRegionPanel.SetActive(true);
                    Debug.LogWarning("Couldnt load given region: " + regionId);
                }
                return;
            }

            loadRegionSceneBundle(regionSceneAssetBundle, regionId);
        });
    }

    private bool m_unloadPrevRegionSceneBundle = false;
    public bool is_specific_region_loaded_instantly
    {
        get
        {
            return m_is_specific_region_loaded_instantly;
        }
        set
        {
            m_is_specific_region_loaded_instantly = value;
        }
    }

    bool m_is_specific_region_loaded_instantly;


    /// <summary>
    /// Loads the bundle's first scene by file name, so the bundle must hold at least one scene. The
    /// previous bundle is released before the new one is stored, keeping at most one held.
    /// </summary>
    private void loadRegionSceneBundle(AssetBundle nextRegionSceneAssetBundle, string regionId)
    {
        if (nextRegionSceneAssetBundle != null)
        {
            String[] scenePaths = nextRegionSceneAssetBundle.GetAllScenePaths();
            String sceneName = Path.GetFileNameWithoutExtension(scenePaths[0]);

            SceneManager.LoadScene(sceneName);
            m_currentLoadedRegionSceneId = regionId;

            unloadPrevRegionSceneAssetBundle();

            m_regionSceneAssetBundle = nextRegionSceneAssetBundle;
            Debug.Log("Load region scene asset bundle");
        }
    }

    private void unloadPrevRegionSceneAssetBundle()
    {
        if (m_regionSceneAssetBundle != null)
        {
            Debug.Log("Unload Region Scene Asset Bundle");
            // Unload(false) drops the bundle's data but leaves objects already loaded from it
            // alive.
            m_regionSceneAssetBundle.Unload(false);
            m_regionSceneAssetBundle = null;
        }
    }
}
