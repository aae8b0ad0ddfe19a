/*
 * Builds the reef scene once the app is initialized. It loads reef data through ReefLoader, checks
 * the result, creates a ReefInfo object, has SceneAssembler assemble the scene, then fires
 * OnSceneInitialized. The reef id comes from a LoadingDefinition left by the previous scene, or
 * from m_idOfReefExistingInScene without a bundle. Failures go through Abort, which returns to the
 * region scene.
 */
using UnityEngine;
using System.Collections;

public class SceneInitializer : MonoBehaviour
{
    /// <summary>
    /// When set, this reef's data is loaded without a bundle and the bundle and info checks in
    /// InitScene are skipped.
    /// </summary>
    public string m_idOfReefExistingInScene;

    private ReefLoader m_reefLoader;
    private SceneAssembler m_sceneAssembler;

    private LoadingDefinition m_reefLoadingDefinition;

    public static SceneInitializer instance
    {
        get { return SingletonBehaviour<SceneInitializer>.instance; }
    }

    public enum LoadingFailureReason
    {
        NoLoadingDefinition,
        NoAssetBundle,
        NoReefInfo,
        UserAborted
    }

    /// <summary>
    /// Starts at the first enum value, NoLoadingDefinition; only UserAborted changes how Abort
    /// behaves.
    /// </summary>
    private LoadingFailureReason m_abortReason;

    private bool m_isSceneInitialized;
    public bool isSceneInitialized
    {
        get
        {
            return m_isSceneInitialized;
        }
    }

    private void Awake()
    {
        // Screen.sleepTimeout is in seconds, so the display may dim after a minute without input.
        Screen.sleepTimeout = 60;
        m_sceneAssembler = FindObjectOfType<SceneAssembler>();
    }

    private void OnEnable()
    {
        if (AppInitializer.instance == null)
        {
            Debug.LogError("No AppInitializer is placed in the scene. Cannot initialize Scene.");
            return;
        }

        // If the app finished initializing before this object was enabled, the event has already
        // fired, so initialization starts at once instead of waiting.
        if (AppInitializer.instance.IsInitialized)
        {
            OnAppInitialized();
        }
        else
        {
            EventManager.instance.register("OnAppInitialized", OnAppInitialized);
        }
    }

    private void OnDisable()
    {
        EventManager.instance.unregister("OnAppInitialized", OnAppInitialized);
        if (m_reefLoadingDefinition != null)
        {
            Destroy(m_reefLoadingDefinition.gameObject);
        }
    }

    private void OnAppInitialized()
    {
        // Unregistering first means a later OnAppInitialized event does not start a second
        // InitScene.
        EventManager.instance.unregister("OnAppInitialized", OnAppInitialized);
        StartCoroutine(InitScene());
    }

    public IEnumerator InitScene()
    {
        TimingUtil.Timer reefLoadingTimer = TimingUtil.StartTiming("Loading_Reef");
        string assetBundleVersion = AppInitializer.instance.AssetBundleVersion;
        string infoJsonVersion = AppInitializer.instance.InfoJsonVersion;
        m_reefLoader = ReefLoader.instance;
        if (string.IsNullOrEmpty(m_idOfReefExistingInScene))
        {
            m_reefLoadingDefinition = FindObjectOfType<LoadingDefinition>();
            if (m_reefLoadingDefinition == null)
            {
                Abort(LoadingFailureReason.NoLoadingDefinition, "No Loading Definition found");
                yield break;
            }
            else
            {
                // Destroy takes effect at the end of the frame, so ReefId and m_loadFromBundle can
                // still be read in the call below.
                Destroy(m_reefLoadingDefinition.gameObject);
            }
            yield return StartCoroutine(m_reefLoader.loadReefData(m_reefLoadingDefinition.ReefId,
                assetBundleVersion, infoJsonVersion, m_reefLoadingDefinition.m_loadFromBundle));
        }
        else
        {
            yield return StartCoroutine(m_reefLoader.loadReefData(m_idOfReefExistingInScene,
                assetBundleVersion, infoJsonVersion, false));
        }
        reefLoadingTimer.AddTiming("(Down) Loading");
        // The checks apply only to reefs loaded from a LoadingDefinition; with a preset id no
        // bundle is requested, so a null ReefBundle is expected there.
        if (string.IsNullOrEmpty(m_idOfReefExistingInScene))
        {
            if (m_reefLoader.ReefBundle == null)
            {
                Abort(LoadingFailureReason.NoAssetBundle, "Reef Bundle could not be initialized");
                yield break;
            }
            if (m_reefLoader.Reef == null)
            {
                Abort(LoadingFailureReason.NoReefInfo, "Reef Info could not be initialized");
                yield break;
            }
        }
        InitializeReefInfo();
        yield return AssembleScene();
        m_isSceneInitialized = true;
        reefLoadingTimer.Finish("Scene Initialization", true);
        EventManager.instance.fire("OnSceneInitialized");
    }

    private void InitializeReefInfo()
    {
        GameObject go = new GameObject("ReefInfo");
        go.AddComponent<ReefInfo>().Init(m_reefLoader.Reef);
    }

    private IEnumerator AssembleScene()
    {
        yield return StartCoroutine(m_sceneAssembler.Init(m_reefLoader.Reef, m_reefLoader.ReefBundle));
        Debug.Log("Unloading AssetBundle " + m_reefLoader.ReefBundle);
        // The bundle is unloaded once the scene has been assembled from it.
        BundleManager.Unload(m_reefLoader.ReefBundle, false);
    }

    public void Abort(LoadingFailureReason abortReason, string errorMessage)
    {
        // After a user abort every later Abort call is ignored, so the user abort's reason is kept
        // and no error popup is queued.
        if (m_abortReason == LoadingFailureReason.UserAborted)
        {
            return;
        }
        m_abortReason = abortReason;
        Debug.LogWarning(errorMessage);
        if (m_reefLoader.ReefBundle != null)
        {
            BundleManager.Unload(m_reefLoader.ReefBundle, false);
        }
        // Returns to the region scene that was open before, or to the REGION app state when none
        // is recorded.
        if (!string.IsNullOrEmpty(AppInfo.instance.currentLoadedRegionScene))
        {
            AppInfo.instance.loadRegionScene(AppInfo.instance.currentLoadedRegionScene);
        }
        else
        {
            AppInfo.instance.LoadScene(AppInfo.AppState.REGION);
        }
        if (abortReason != LoadingFailureReason.UserAborted)
        {
            // TriggerErrorPopup runs when the next scene has loaded and removes itself, so the
            // popup appears once, in that scene.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += TriggerErrorPopup;
        }
    }

    private void TriggerErrorPopup(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= TriggerErrorPopup;

        RegionMapReferences.instance.refs.UI_popupsController.showReefCouldNotBeLoadedPopup(m_abortReason);
    }
}
