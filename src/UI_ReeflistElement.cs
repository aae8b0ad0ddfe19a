using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One card of the reef list (or region list for region bundles). It forwards its pointer events to
/// the list controller, owns its marker on the region map, and loads, activates or shows the info of
/// its reef. The buttons act on a tap only, not at the end of a drag that began on them.
/// </summary>
public class UI_ReeflistElement : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// What a load does with the local bundle; see getLocalReefVersionState.
    /// </summary>
    public enum LocalReefVersionState
    {
        UPDATE_APP,
        CAN_NOT_BE_LOADED,
        DOWNLOAD,
        DELETE_DOWNLOAD,
        LOAD
    }

    /// <summary>
    /// Content and access of the reef, read by the list filter and the info screen.
    /// </summary>
    public class Info
    {
        public bool isAvailable;
        public bool hasBigFish;
        public bool hasCorals;
        public bool hasFish;
        public bool hasWrecks;
        public int entry;
        public int challenge;
        public float maxTourDepth;
        public List<string> hotspots = new List<string>();
    }

    [SerializeField] private Text m_reefNameText;
    [SerializeField] private Image m_reefImage;
    [SerializeField] private Image m_background;
    [SerializeField] private Graphic m_selector;
    [SerializeField] private Button m_loadReefButton;
    [SerializeField] private Button m_activateReefButton;
    [SerializeField] private Button m_reefInfoButton;
    [Header("Content (optional)")]
    [SerializeField] private GameObject m_wrecksIcon;
    [SerializeField] private GameObject m_bigFishIcon;
    [SerializeField] private GameObject m_fishIcon;
    [SerializeField] private GameObject m_coralsIcon;
    [SerializeField] private Text m_hotspotsCountText;
    [SerializeField] private Text m_toursCountText;

    public string reefID;
    public string reefDescription;
    public string reefExcerpt;

    private string m_reefName;
    private Vector2 m_gpsPosition;
    private string m_nearestCity = string.Empty;
    private RectTransform m_rectTransform;
    private UI_ReefMarker m_reefMarker;
    private bool m_isMarkerRaised;
    private Info m_reefInfo = new Info();
    private LocalReefVersionState m_localReefVersionState = LocalReefVersionState.DOWNLOAD;
    private Color m_backgroundColor = Color.gray, m_selectedBackgroundColor = Color.gray, m_selectorColor = Color.white;
    private bool m_isPressOnButton;
    private UI_ReeflistController m_controller;

    public Text reefNameText { get { return m_reefNameText; } }
    public Image reefImage { get { return m_reefImage; } }
    public RectTransform rectTransform { get { return m_rectTransform; } }
    public UI_ReefMarker reefMarker { get { return m_reefMarker; } }
    public Info reefInfo { get { return m_reefInfo; } }
    public string nearestCity { get { return m_nearestCity; } }
    public Transform loadReefButton { get { return m_loadReefButton.transform; } }
    public Transform activateReefButton { get { return m_activateReefButton.transform; } }
    public Transform reefInfoButton { get { return m_reefInfoButton.transform; } }

    /// <summary>Localization key of the name; also names the map marker.</summary>
    public string reefName
    {
        get { return m_reefName; }
        set
        {
            m_reefName = value;
            if (m_reefMarker != null) m_reefMarker.reefName = value;
        }
    }

    /// <summary>
    /// (latitude, longitude). Setting it places the map marker, made on the first set, and finds
    /// the nearest town.
    /// </summary>
    public Vector2 gpsPosition
    {
        get { return m_gpsPosition; }
        set
        {
            m_gpsPosition = value;
            placeMarker();
        }
    }

    private UI_ReeflistController controller
    {
        get
        {
            if (m_controller == null) m_controller = GetComponentInParent<UI_ReeflistController>();
            return m_controller;
        }
    }

    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
        if (m_background == null) m_background = GetComponent<Image>();
        connectButton(m_loadReefButton, loadReef);
        connectButton(m_activateReefButton, activateReef);
        connectButton(m_reefInfoButton, reefInfoButtonClicked);
    }

    private void OnEnable()
    {
        EventManager.instance.register<UI_ReeflistElement>("onCurrentReefElementChangedDynamically", onCurrentReefElementChanged);
        if (m_reefMarker != null) m_reefMarker.gameObject.SetActive(true);
        update();
    }

    private void OnDisable()
    {
        EventManager.instance.unregister<UI_ReeflistElement>("onCurrentReefElementChangedDynamically", onCurrentReefElementChanged);
        if (m_reefMarker != null) m_reefMarker.gameObject.SetActive(false);
        // A raised selected icon sits outside the marker.
        if (m_isMarkerRaised && m_reefMarker != null) m_reefMarker.selectedIconGO.SetActive(false);
    }

    // Purchases may be known only after the list was built.
    private void Start()
    {
        update();
    }

    /// <summary>
    /// A press on a button also reaches the list, so a drag that starts on a button still scrolls.
    /// </summary>
    private void connectButton(Button button, UnityEngine.Events.UnityAction action)
    {
        if (button == null) return;
        button.onClick.AddListener(action);
        EventTrigger trigger = button.GetComponent<EventTrigger>();
        if (trigger == null) trigger = button.gameObject.AddComponent<EventTrigger>();
        var down = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        down.callback.AddListener(data => { pointerDown(); m_isPressOnButton = true; });
        var up = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
        up.callback.AddListener(data => pointerUp());
        trigger.triggers.Add(down);
        trigger.triggers.Add(up);
    }

    public void OnPointerDown(PointerEventData eventData) { pointerDown(); }

    public void OnPointerUp(PointerEventData eventData) { pointerUp(); }

    private void pointerDown()
    {
        m_isPressOnButton = false;
        if (controller != null) controller.onReeflistElementPointerDown();
    }

    private void pointerUp()
    {
        if (controller != null) controller.onReeflistElementPointerUp(this);
    }

    /// <summary>
    /// A tap on the body of the selected card toggles its info screen; a tap on one of its
    /// buttons is left to that button.
    /// </summary>
    public void onSelectedElementPointerUp()
    {
        if (!m_isPressOnButton) toggleReefInfoScreen();
    }

    private bool isTap()
    {
        return controller == null || controller.isReefActionButtonReallyClicked();
    }

    private void reefInfoButtonClicked()
    {
        if (isTap()) toggleReefInfoScreen();
    }

    private void toggleReefInfoScreen()
    {
        UI_Info.IS_REEF_INFOSCREEN_ON = !UI_Info.IS_REEF_INFOSCREEN_ON;
        if (UI_Info.IS_REEF_INFOSCREEN_ON)
            EventManager.instance.fire<UI_ReeflistElement>("OnShowReefInfoScreen", this);
        else
            EventManager.instance.fire("OnHideReefInfoScreen");
    }

    private void onCurrentReefElementChanged(UI_ReeflistElement current)
    {
        if (current == this || m_isMarkerRaised) update();
    }

    private void placeMarker()
    {
        if (RegionMapReferences.instance == null || RegionMapReferences.instance.refs.UI_regionMap == null) return;
        UI_RegionMap map = RegionMapReferences.instance.refs.UI_regionMap;
        if (m_reefMarker == null)
        {
            RectTransform markerTransform = Instantiate(map.reefMarkerPrefab, map.reefMarkersContainer);
            markerTransform.gameObject.SetActive(true); // the marker sets itself up in Awake
            m_reefMarker = markerTransform.GetComponent<UI_ReefMarker>();
            m_reefMarker.connectCorrespondingReeflistElement(this);
            if (m_reefName != null) m_reefMarker.reefName = m_reefName;
            if (!gameObject.activeInHierarchy) markerTransform.gameObject.SetActive(false);
        }
        RectTransform rt = (RectTransform)m_reefMarker.transform;
        rt.anchoredPosition = map.calcReefMarkerPositionOnRegionMap(m_gpsPosition);
        try { m_nearestCity = map.findNearestCity(rt.anchoredPosition); }
        catch (System.ArgumentOutOfRangeException) { m_nearestCity = string.Empty; } // no towns on the map
        update();
    }

    public void initColors(Color backgroundColor, Color selectedBackgroundColor, Color selectorColor)
    {
        m_backgroundColor = backgroundColor;
        m_selectedBackgroundColor = selectedBackgroundColor;
        m_selectorColor = selectorColor;
        update();
    }

    public void updateContentElements(int hotspotsCount, int toursCount, float maxTourDepth, int entry, int challenge,
        bool hasWrecks, bool hasBigFish, bool hasFish, bool hasCorals, List<string> hotspots)
    {
        m_reefInfo.maxTourDepth = maxTourDepth;
        m_reefInfo.entry = entry;
        m_reefInfo.challenge = challenge;
        m_reefInfo.hasWrecks = hasWrecks;
        m_reefInfo.hasBigFish = hasBigFish;
        m_reefInfo.hasFish = hasFish;
        m_reefInfo.hasCorals = hasCorals;
        m_reefInfo.hotspots = hotspots != null ? hotspots : new List<string>();

        if (m_wrecksIcon != null) m_wrecksIcon.SetActive(hasWrecks);
        if (m_bigFishIcon != null) m_bigFishIcon.SetActive(hasBigFish);
        if (m_fishIcon != null) m_fishIcon.SetActive(hasFish);
        if (m_coralsIcon != null) m_coralsIcon.SetActive(hasCorals);
        if (m_hotspotsCountText != null) m_hotspotsCountText.text = hotspotsCount.ToString();
        if (m_toursCountText != null) m_toursCountText.text = toursCount.ToString();
    }

    /// <summary>
    /// versionCode is the version of the bundle stored on this device, null if there is none.
    /// </summary>
    public void updateLocalReefVersionState(string versionCode)
    {
        bool isRegion = controller != null && controller.processAsRegionBundle;
        string current = isRegion ? AppInitializer.instance.regionSceneBundleVersion : AppInitializer.instance.AssetBundleVersion;
        string latest = null;
        if (isRegion && ReefLoader.instance.RegionList != null) latest = ReefLoader.instance.RegionList.latestBundleVersionCode;
        else if (!isRegion && ReefLoader.instance.ReefList != null) latest = ReefLoader.instance.ReefList.latestBundleVersionCode;
        m_localReefVersionState = getLocalReefVersionState(reefID, versionCode, current, latest);
    }

    /// <summary>
    /// The rule, first match wins: the list's latest bundle version is newer than the one this app
    /// reads: UPDATE_APP. No local bundle: DOWNLOAD. Local bundle of the app's version: LOAD; older:
    /// DELETE_DOWNLOAD; newer: CAN_NOT_BE_LOADED (it is deleted and fetched again). Codes compare
    /// as numbers ("002" > "001"); a missing current or latest code decides nothing.
    /// </summary>
    public static LocalReefVersionState getLocalReefVersionState(string reefID, string versionCode, string currentBundleVersionCode, string latestBundleVersionCode)
    {
        if (compareVersionCodes(latestBundleVersionCode, currentBundleVersionCode) > 0)
            return LocalReefVersionState.UPDATE_APP;
        if (string.IsNullOrEmpty(versionCode))
            return LocalReefVersionState.DOWNLOAD;
        int local = compareVersionCodes(versionCode, currentBundleVersionCode);
        if (local == 0)
            return LocalReefVersionState.LOAD;
        return local < 0 ? LocalReefVersionState.DELETE_DOWNLOAD : LocalReefVersionState.CAN_NOT_BE_LOADED;
    }

    private static int compareVersionCodes(string a, string b)
    {
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return 0;
        long na, nb;
        if (long.TryParse(a, out na) && long.TryParse(b, out nb)) return na.CompareTo(nb);
        return string.CompareOrdinal(a, b);
    }

    /// <summary>
    /// Free reefs and reefs the store grants can be entered; an outdated app loads nothing.
    /// </summary>
    public bool canReefBeLoaded()
    {
        return m_reefInfo.isAvailable && m_localReefVersionState != LocalReefVersionState.UPDATE_APP;
    }

    private bool isReefAvailable()
    {
        PurchaseManagerInitializer pmi = PurchaseManagerInitializer.instance;
        if (pmi != null && pmi.freeReefs != null && pmi.ReefIsFree(reefID)) return true;
        return PurchaseManager.instance != null && PurchaseManager.instance.CanAccessReef(reefID);
    }

    /// <summary>The load button: loads the reef on a tap.</summary>
    public void loadReef()
    {
        if (isTap()) loadReefSimple();
    }

    /// <summary>
    /// Loads the reef (or the region scene for region bundles) as ReefElement_Static and UI_Preview
    /// do: an outdated app shows the update popup, an unavailable reef opens the payment screen.
    /// </summary>
    public void loadReefSimple()
    {
        update();
        if (m_localReefVersionState == LocalReefVersionState.UPDATE_APP)
        {
            RegionMapReferences.instance.refs.UI_popupsController.showUpdateAppPopup();
            return;
        }
        if (!m_reefInfo.isAvailable)
        {
            activateReefSimple();
            return;
        }
        if (controller != null && controller.processAsRegionBundle)
        {
            AppInfo.instance.loadRegionScene(reefID);
            return;
        }
        if (m_localReefVersionState == LocalReefVersionState.DELETE_DOWNLOAD || m_localReefVersionState == LocalReefVersionState.CAN_NOT_BE_LOADED)
            LocalDataManager.deleteReefAssetBundle(reefID);

        RegionMapReferences.instance.refs.UI_loadingScreenCanvas.enabled = true;
        LoadingDefinition.Spawn(reefID, true);
        AppInfo.instance.LoadScene(AppInfo.AppState.OVERVIEW);
    }

    private void activateReef()
    {
        if (isTap()) activateReefSimple();
    }

    /// <summary>Opens the payment screen for this reef.</summary>
    public void activateReefSimple()
    {
        RegionMapReferences.instance.refs.UI_payment.openPaymentScreen(this);
    }

    /// <summary>
    /// Brings the card and its marker in line with selection and availability. The selected card
    /// raises its marker's selected icon above the other markers.
    /// </summary>
    public void update()
    {
        bool selected = controller != null && controller.currentTargetReef == this;
        m_reefInfo.isAvailable = isReefAvailable();

        if (m_background != null) m_background.color = selected ? m_selectedBackgroundColor : m_backgroundColor;
        if (m_selector != null)
        {
            m_selector.color = m_selectorColor;
            m_selector.gameObject.SetActive(selected);
        }
        if (m_loadReefButton != null) m_loadReefButton.gameObject.SetActive(m_reefInfo.isAvailable);
        if (m_activateReefButton != null) m_activateReefButton.gameObject.SetActive(!m_reefInfo.isAvailable);

        if (m_reefMarker == null || m_reefMarker.selectedIconGO == null) return;
        m_reefMarker.setAvailabilityState(m_reefInfo.isAvailable);
        m_reefMarker.selectedIconGO.SetActive(selected);
        m_reefMarker.deselectedIconGO.SetActive(!selected);
        if (selected && !m_isMarkerRaised)
        {
            m_reefMarker.setParentState = UI_ReefMarker.SET_PARENT_STATE.PARENTPARENTPARENT;
            m_isMarkerRaised = true;
        }
        else if (!selected && m_isMarkerRaised)
        {
            m_isMarkerRaised = false;
            // Not applied yet: nothing to undo.
            if (m_reefMarker.setParentState == UI_ReefMarker.SET_PARENT_STATE.PARENTPARENTPARENT)
                m_reefMarker.setParentState = UI_ReefMarker.SET_PARENT_STATE.NONE;
            else
                m_reefMarker.disableSelectedIcon();
        }
    }
}
