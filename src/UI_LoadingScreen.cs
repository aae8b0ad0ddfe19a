/*
 * Loading overlay that is shown and hidden by enabling its canvas, not its GameObject. Its
 * background color and map sprite are taken once and kept in static fields for later instances.
 * showLoadingScreen decides from the direction whether the progress bar shows, records the
 * direction, and hides any abort button unless going from region map to overview. It then fires
 * "onShowLoadingScreen". The overlay also shows itself when a scene reports the LOGIN state, and
 * reveals the downloading text on "onDownloadingBundle".
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_LoadingScreen : MonoBehaviour
{
    [SerializeField]
    private GameObject m_progressBarGO;
    
    [SerializeField]
    private GameObject m_downloadingTextGO;

    [SerializeField]
    private Image m_backgroundColorImage;

    [SerializeField]
    private Image m_backgroundImage;

    [SerializeField]
    private UI_ContinueWithLocal m_continueWithLocal;
    public UI_ContinueWithLocal continueWithLocal { get { return m_continueWithLocal; } }

    private Canvas m_canvas;
    public enum LoadingDirection { RegionMapToOverview, OverviewToRegionMap, LoginToAnything, AnythingToLogin }

    /// <summary>
    /// Static, so the first instance's Start fixes the color for every later loading screen.
    /// </summary>
    private static Color? m_backgroundColorRef;

    /// <summary>
    /// Static cache of the region map's sprite, shared the same way as the color.
    /// </summary>
    private static Sprite m_backgroundImageSprite = null;

    [SerializeField]
    private bool m_forceDisableProgressbar = false;

    public LoadingDirection m_loadingDirection { get; private set; }

    void Awake()
    {
        m_canvas = GetComponent<Canvas>();
        m_downloadingTextGO.SetActive(false);
    }

    void OnEnable()
    {
        EventManager.instance.register("onDownloadingBundle", onDownloadingBundle);
        EventManager.instance.register<AppInfo.AppState>("onSceneLoaded", onSceneLoaded);
    }

    void OnDisable()
    {
        EventManager.instance.unregister("onDownloadingBundle", onDownloadingBundle);
        EventManager.instance.unregister<AppInfo.AppState>("onSceneLoaded", onSceneLoaded);
    }

    void Start()
    {
        if(!m_backgroundColorRef.HasValue)
        {
            // Takes only RGB from the camera and keeps the image's own alpha, so the overlay's
            // transparency set on the image is preserved.
            m_backgroundColorRef = new Color(Camera.main.backgroundColor.r, Camera.main.backgroundColor.g, Camera.main.backgroundColor.b, m_backgroundColorImage.color.a);
        }

        if(m_backgroundColorRef.HasValue)
        {
            m_backgroundColorImage.color = m_backgroundColorRef.Value;
        }

        // The region map's sprite is cached when that scene is present.
        if (m_backgroundImageSprite == null && RegionMapReferences.instance != null && RegionMapReferences.instance.refs.mapImage != null)
        {
            m_backgroundImageSprite = RegionMapReferences.instance.refs.mapImage.sprite;
        }

        if (m_backgroundImageSprite != null)
        {
            m_backgroundImage.sprite = m_backgroundImageSprite;
        }
        else if(LoginSceneReferences.instance != null && LoginSceneReferences.instance.refs.mapSprite != null)
        {
            m_backgroundImage.sprite = LoginSceneReferences.instance.refs.mapSprite;
        }
    }

    private void onSceneLoaded(AppInfo.AppState appState)
    {
        if (appState == AppInfo.AppState.LOGIN)
        {
            showLoadingScreen(LoadingDirection.AnythingToLogin);
        }
    }

    private void onDownloadingBundle()
    {
        m_downloadingTextGO.SetActive(true);
    }

    public void disableLoadingScreen()
    {
        // Calls on an inactive object leave the canvas and text as they are.
        if(gameObject.activeSelf)
        {
            m_canvas.enabled = false;
            m_downloadingTextGO.SetActive(false);
        }
    }

    public void showLoadingScreen(LoadingDirection direction)
    {
        if (gameObject.activeSelf)
        {
            // E.g. AnythingToLogin hides the bar, while RegionMapToOverview shows it unless
            // m_forceDisableProgressbar is set.
            if(direction == LoadingDirection.AnythingToLogin || direction == LoadingDirection.LoginToAnything || m_forceDisableProgressbar)
            {
                m_progressBarGO.SetActive(false);
            }
            else
            {
                m_progressBarGO.SetActive(true);
            }

            m_loadingDirection = direction;

            m_canvas.enabled = true;
            // Each new showing starts with the downloading text hidden until a bundle download is
            // reported again.
            m_downloadingTextGO.SetActive(false);

            UI_AbortLoadingButton abortButton = FindObjectOfType<UI_AbortLoadingButton>();
            if (abortButton != null && direction != LoadingDirection.RegionMapToOverview)
            {
                abortButton.Hide();
            }
        }

        // Fired even when the object is inactive and nothing was shown.
        EventManager.instance.fire("onShowLoadingScreen");
    }
}
