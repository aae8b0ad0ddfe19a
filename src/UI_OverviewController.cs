/*
 * Runs the main UI of the overview scene. Awake hides its canvases and shows a loading screen, and
 * EnableUI re-enables the canvases and clears that screen when OnSceneInitialized fires. Dive mode
 * is entered and left by swapping which UI controller object is active and by toggling the dive
 * colliders, joysticks, light and water box collider mode. Visualization, water, controls, 2D/3D
 * and view-reset actions are passed on as events for other components to react to. Awake records
 * which buttons the scene set up as active, so the 2D/3D switch and Update touch only those.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_OverviewController : MonoBehaviour
{
    /// <summary>
    /// Disabled in Awake and enabled again in EnableUI; null entries are skipped both times, and an
    /// error is logged for them only on enable.
    /// </summary>
    public Canvas[] m_uiCanvasses;

    [SerializeField]
    private GameObject m_ControlToggle = null;
    [SerializeField]
    private GameObject m_ResetViewButton = null;
    [SerializeField]
    private GameObject m_DepthLegend = null;

    [SerializeField]
    private GameObject m_divemodeButton = null;
    /// <summary>
    /// Cached in Awake so Update can stop the animation and restore the original scale every frame
    /// without lookups.
    /// </summary>
    private Transform m_divemodeButtonTransform;
    private Animator m_divemodeButtonAnimator;
    private Vector3 m_divemodeButtonDefaultScale;

    [SerializeField]
    private Toggle m_waterToggle = null;
    public Toggle waterToggle {
        get { return m_waterToggle; }
    }

    [SerializeField]
    private Toggle m_terrainToggle = null;
    public Toggle terrainToggle {
        get { return m_terrainToggle; }
    }

    [SerializeField]
    private Toggle m_depthToggle = null;
    public Toggle depthToggle {
        get { return m_depthToggle; }
    }

    [SerializeField]
    private Toggle m_greyToggle = null;
    public Toggle greyToggle {
        get { return m_greyToggle; }
    }

    [SerializeField]
    private Toggle m_2d_3d_Toggle = null;

    [SerializeField]
    private RawModelDropdown m_rawModelDropdown = null;

    private WaterLook m_waterLook;

    /// <summary>
    /// Recorded in Awake from the scene's initial active state; while false, the 2D/3D toggle and
    /// Update leave the dive mode button alone.
    /// </summary>
    private bool m_divemodeButtonSetupAsEnabledInScene = true;
    private bool m_controlToggleORresetViewButtonEnabledInScene = true;
    /// <summary>
    /// Remembers whether the book-your-dive button was visible before dive mode hid it, so leaving
    /// dive mode restores that exact state.
    /// </summary>
    private bool m_wasBookYourDiveButtonActive = false;

    private void Awake() {
        foreach ( Canvas uiCanvas in m_uiCanvasses ) {
            if ( uiCanvas == null ) {
                continue;
            }
            uiCanvas.enabled = false;
        }

        // The loading screen stays up until EnableUI runs.
        OverviewReferences.refs.UI_LoadingScreen.showLoadingScreen( UI_LoadingScreen.LoadingDirection.RegionMapToOverview );

        m_waterLook = FindObjectOfType<WaterLook>();

        m_divemodeButtonTransform = m_divemodeButton.transform;
        m_divemodeButtonAnimator = m_divemodeButton.GetComponent<Animator>();
        m_divemodeButtonDefaultScale = m_divemodeButtonTransform.localScale;

        m_divemodeButtonSetupAsEnabledInScene = m_divemodeButton.gameObject.activeSelf;
        // Either object being active counts, but the flag then governs only m_ControlToggle in
        // onToggle_3D_2D_view.
        if ( m_ControlToggle.activeSelf || m_ResetViewButton.gameObject.activeSelf ) {
            m_controlToggleORresetViewButtonEnabledInScene = true;
        } else {
            m_controlToggleORresetViewButtonEnabledInScene = false;
        }
        // Hidden only after the scene setup above is recorded.
        m_ControlToggle.gameObject.SetActive( false );

        // EnableUI runs when the scene reports it is initialized, ending the hidden state set up
        // above.
        EventManager.instance.register( "OnSceneInitialized" , EnableUI );
        
    }
    private void OnDisable() {
        EventManager.instance.unregister( "OnSceneInitialized" , EnableUI );
    }

    private void Start() {
        
    }

    public void EnableUI() {
        foreach ( Canvas uiCanvas in m_uiCanvasses ) {
            if ( uiCanvas == null ) {
                Debug.LogError( "NULL Canvas found in UI Canvasses (UI_OverviewController)" );
                continue;
            }
            uiCanvas.enabled = true;
        }

        OverviewReferences.refs.UI_LoadingScreen.disableLoadingScreen();
    }

    public void openPlanmode() {

        OverviewReferences.refs.ui_planmode.openPlanmode( null );
    }
    
    /// <summary>
    /// The 2D view hides the control toggle and the dive button, and the 3D view shows them again,
    /// but only for objects recorded as active in the scene.
    /// </summary>
    public void onToggle_3D_2D_view( bool is2Dview ) {

        EventManager.instance.fire( "OnToggle_3D_2D_view" , is2Dview );

        if ( is2Dview ) {
            if ( m_controlToggleORresetViewButtonEnabledInScene ) {
                m_ControlToggle.SetActive( false );
            }
            if ( m_divemodeButtonSetupAsEnabledInScene ) {
                m_divemodeButton.SetActive( false );
            }
        }
        else {
            if ( m_controlToggleORresetViewButtonEnabledInScene ) {
                m_ControlToggle.SetActive( true );
            }
            if ( m_divemodeButtonSetupAsEnabledInScene ) {
                m_divemodeButton.SetActive( true );
            }
        }

    }


    public void onBackPressed() {

        Debug.Log( AppInfo.instance.appState );
        // In the REGION state, back quits the application instead of navigating.
        if ( AppInfo.instance.appState == AppInfo.AppState.REGION ) {
            Application.Quit();
            return;
        }

        OverviewReferences.refs.UI_LoadingScreen.showLoadingScreen( UI_LoadingScreen.LoadingDirection.OverviewToRegionMap );

        // Reloads the specific region scene that was last loaded, and falls back to the generic
        // REGION state when none is recorded.
        if ( !string.IsNullOrEmpty( AppInfo.instance.currentLoadedRegionScene ) ) {
            AppInfo.instance.loadRegionScene( AppInfo.instance.currentLoadedRegionScene );
        } else {
            AppInfo.instance.LoadScene( AppInfo.AppState.REGION );
        }

    }

    public void onSwitchToDivemode() {
        onToggleDivemode( true );
    }
    public void onToggleDivemode( bool isDivemodeOn ) {

        // Ignored until the scene is initialized, so no UI or collider state changes while
        // loading.
        if ( SceneInitializer.instance.isSceneInitialized ) {

            if ( isDivemodeOn ) {

                // If diving is not allowed from the current position, a move to the dive start
                // position is requested first.
                if ( !m_waterLook.isAllowedToDive() ) {
                    EventManager.instance.fire( "moveToDivemodeStartPosition" );
                }

                // Forces the water toggle on before switching into dive mode.
                m_waterToggle.isOn = true;


                OverviewReferences.refs.UI_DivemodeController.gameObject.SetActive( true );
                OverviewReferences.refs.UI_DivemodeController.showDiveModeTutorial();
                // Deactivates this controller's own object; dive mode is left through the else
                // branch, which activates it again.
                OverviewReferences.refs.UI_OverviewController.gameObject.SetActive( false );
                OverviewReferences.refs.divemodeLight.SetActive( OverviewReferences.refs.UI_DivemodeController.lightToggle.isOn );

                OverviewSceneIndex.instance.m_divemodeAdditionalCollidersGO.SetActive( true );

                m_wasBookYourDiveButtonActive = OverviewReferences.refs.bookYourDiveButtonAqaba.activeSelf;
                OverviewReferences.refs.bookYourDiveButtonAqaba.SetActive( false );


                // The water box collider is switched with false on entry and true on exit, so the
                // two calls must stay paired.
                OverviewAssembler.swapWaterBoxMeshColliderBetweenTriggerAndConcave( OverviewSceneIndex.instance.m_waterBoxGO , false );

                if ( InputManager.instance.isUsingMobileControls() ) {
                    OverviewReferences.refs.UI_JoysticksGO.SetActive( true );
                }

            }
            else {

                OverviewReferences.refs.UI_DivemodeController.gameObject.SetActive( false );
                OverviewReferences.refs.UI_OverviewController.gameObject.SetActive( true );
                OverviewReferences.refs.divemodeLight.SetActive( false );

                OverviewReferences.refs.bookYourDiveButtonAqaba.SetActive( m_wasBookYourDiveButtonActive );

                if ( InputManager.instance.isUsingMobileControls() ) {
                    OverviewReferences.refs.UI_JoysticksGO.SetActive( false );
                }
                OverviewSceneIndex.instance.m_divemodeAdditionalCollidersGO.SetActive( false );


                OverviewAssembler.swapWaterBoxMeshColliderBetweenTriggerAndConcave( OverviewSceneIndex.instance.m_waterBoxGO , true );

            }

            // Fired in both directions after all local changes, so listeners see the final state.
            EventManager.instance.fire( "OnToggleDivemode" , isDivemodeOn );
        }

    }


    /// <summary>
    /// Only a call with isOn true acts; a call with isOn false does nothing.
    /// </summary>
    public void onDepthVisButtonClick( bool isOn ) {
        if ( isOn ) {
            EventManager.instance.fire( "OnDepthVisButtonClick" );
            m_DepthLegend.SetActive( true );
        }
    }
    /// <summary>
    /// Applies the terrain visualization first, then the dropdown's special terrain-depth
    /// materials.
    /// </summary>
    public void ui_onTerrainDepthButtonClick( bool isOn ) {
        if ( isOn ) {
            onTerrainVisButtonClick( true );

            m_rawModelDropdown.applySpecialTerrainDepthMaterials();
        }
    }
    public void onTerrainVisButtonClick( bool isOn ) {
        if ( isOn ) {
            EventManager.instance.fire( "OnTerrainVisButtonClick" );
            m_DepthLegend.SetActive( false );
        }
    }
    public void onGreyVisButtonClick( bool isOn ) {
        if ( isOn ) {
            EventManager.instance.fire( "OnGreyVisButtonClick" );
            m_DepthLegend.SetActive( false );
        }
    }

    public void onToggleVisualization( bool isDepthVisOn ) {

        if ( isDepthVisOn ) {
            onDepthVisButtonClick( true );
        }
        else {
            onTerrainVisButtonClick( true );
        }
    }

    public void onToggleWater( Toggle toggle ) {
        onToggleWater( toggle.isOn );
    }
    /// <summary>
    /// Any water toggle also resets the visualization to terrain, which hides the depth legend,
    /// before OnToggleWater is fired.
    /// </summary>
    public void onToggleWater( bool enable ) {

        onTerrainVisButtonClick( true );

        EventManager.instance.fire( "OnToggleWater" , enable );
    }

    public void onToggleControls( Toggle toggle ) { 

        // Expects a child named Label holding a Text. The label's text and a 5-unit horizontal
        // shift flip with the toggle state, so on and off calls must alternate to keep the label's
        // position.
        Text toggleText = toggle.transform.Find( "Label" ).GetComponent<Text>();
        if ( toggle.isOn ) {
            toggleText.text = "r";
            toggleText.rectTransform.anchoredPosition += new Vector2( 5 , 0 );
        }
        else {
            toggleText.text = "h";
            toggleText.rectTransform.anchoredPosition -= new Vector2( 5 , 0 );
        }

        EventManager.instance.fire( "OnToggleControls" , toggle.isOn );
    }

    public void resetView() {
        EventManager.instance.fire( "ResetView" );
    }

    public void onToggleDivesiteInfo( bool isOn ) {
        OverviewReferences.refs.m_worldUiCanvas.gameObject.SetActive( isOn );
        OverviewSceneIndex.instance.m_tours.gameObject.SetActive( isOn );
    }

    void Update() {

        // Acts only in the 3D view and only for a dive button the scene enabled. Disabling the
        // animator can leave the scale mid-animation, so the default scale is restored.
        if ( m_divemodeButtonSetupAsEnabledInScene && MainCameraManager.instance.cameraState == MainCameraManager.State.VIEW_3D ) {
            bool animate = m_waterLook.isAllowedToDive();
            if ( animate ) {
                m_divemodeButtonAnimator.enabled = true;
            } else {
                m_divemodeButtonAnimator.enabled = false;
                m_divemodeButtonTransform.localScale = m_divemodeButtonDefaultScale;
            }
        }
    }

}
