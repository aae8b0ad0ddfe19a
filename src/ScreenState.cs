/*
 * Tracks the screen the user is on as a stack whose top is the current screen. Toggle and
 * lifecycle events push screens or pop the top, and the Current setter fires OnScreenChanged on
 * every assignment. Screens in the same sibling group replace one another instead of stacking. The
 * object survives scene loads and clears the stack on each loaded scene, then pushes RegionMap or
 * waits in Loading depending on the app state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenState : MonoBehaviour
{
    public static ScreenState instance
    { get { return SingletonBehaviour<ScreenState>.instance; } }

    /// <summary>
    /// Paired _RM and _OV values are chosen by app state in ToggleScreenIfEnabled.
    /// </summary>
    public enum Screen
    {
        None,
        Loading,
        RegionMap,
        Settings_RM,
        Payment,
        OtherApps_RM,
        FAQ_RM,
        Overview3D,
        Overview2D,
        Dive,
        Info_OV,
        Settings_OV,
        OtherApps_OV,
        FAQ_OV,
        TermsAndConditions

    }

    private Screen m_currentScreen;
    /// <summary>
    /// The setter fires OnScreenChanged even when the value equals the current one.
    /// </summary>
    public Screen Current
    {
        get { return m_currentScreen; }
        set
        {
            m_currentScreen = value;
            EventManager.instance.fire<Screen>("OnScreenChanged", value);
        }
    }

    /// <summary>
    /// Created in Awake, which Unity runs before OnEnable, so the handlers registered there find it
    /// ready.
    /// </summary>
    private Stack<Screen> m_openScreens;
    /// <summary>
    /// Refreshed from the stack count at the start of AddScreenToStack and read only there.
    /// </summary>
    private int m_stackedScreenCount; // cache for faster performance

    /// <summary>
    /// Example: with Settings_RM on top, opening OtherApps_RM pops Settings_RM and pushes
    /// OtherApps_RM, so the stack depth stays the same.
    /// </summary>
    private readonly Screen[][] m_siblingScreens = new Screen[][]
    {
        new Screen[]{Screen.OtherApps_RM, Screen.Settings_RM},
        new Screen[]{Screen.OtherApps_OV, Screen.Settings_OV, Screen.Info_OV},
        new Screen[]{Screen.Overview3D, Screen.Overview2D},
    };

    #region MonoBehaviour Methods

    void Awake()
    {
        m_openScreens = new Stack<Screen>();
    }

    void Start()
    {
        // Because the object persists across scenes, sceneLoaded is used below to reset the stack.
        DontDestroyOnLoad(gameObject);
    }

    void OnEnable()
    {
        EventManager.instance.register("OnSceneInitialized", OnSceneInitialized);
        EventManager.instance.register("OnAppInitialized", OnAppInitialized);
        // If initialization finished before this handler was registered, calling it directly still
        // pushes RegionMap.
        if (AppInitializer.instance.IsInitialized)
        {
            OnAppInitialized();
        }

        EventManager.instance.register<Camera>("OnMainCameraChanged", OnMainCameraChanged);

        EventManager.instance.register<bool>("OnToggleOverviewMenu", OnToggleOverviewMenu);

        EventManager.instance.register<bool>("OnToggleTermsOfUse", OnToggleTermsOfUse);

        EventManager.instance.register<bool>("OnToggleSettings", OnToggleSettings);
        EventManager.instance.register<bool>("OnTogglePaymentScreen", OnTogglePaymentScreen);
        EventManager.instance.register<bool>("OnToggleOtherApps", OnToggleOtherApps);
        EventManager.instance.register<bool>("OnToggleFAQ", OnToggleFAQ);
        EventManager.instance.register<bool>("OnToggleRegionMapMenu", OnToggleRegionMapMenu);

        EventManager.instance.register<bool>("OnToggleReefInfoPanel", OnToggleReefInfoPanel);

        UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    /// <summary>
    /// Mirrors OnEnable so no handler stays registered on a disabled object.
    /// </summary>
    void OnDisable()
    {
        EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
        EventManager.instance.unregister("OnAppInitialized", OnAppInitialized);

        EventManager.instance.unregister<Camera>("OnMainCameraChanged", OnMainCameraChanged);

        EventManager.instance.unregister<bool>("OnToggleOverviewMenu", OnToggleOverviewMenu);
        EventManager.instance.unregister<bool>("OnToggleTermsOfUse", OnToggleTermsOfUse);

        EventManager.instance.unregister<bool>("OnToggleSettings", OnToggleSettings);
        EventManager.instance.unregister<bool>("OnTogglePaymentScreen", OnTogglePaymentScreen);
        EventManager.instance.unregister<bool>("OnToggleOtherApps", OnToggleOtherApps);
        EventManager.instance.unregister<bool>("OnToggleFAQ", OnToggleFAQ);
        EventManager.instance.unregister<bool>("OnToggleRegionMapMenu", OnToggleRegionMapMenu);

        EventManager.instance.unregister<bool>("OnToggleReefInfoPanel", OnToggleReefInfoPanel);

        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }

    private void OnToggleTermsOfUse(bool enable)
    {
        ToggleScreen(Screen.TermsAndConditions, enable);
    }

    private void OnTogglePaymentScreen(bool enable)
    {
        ToggleScreen(Screen.Payment, enable);
    }

    private void OnToggleOtherApps(bool enable)
    {
        // Only opening is handled by these toggles; a false value leaves the stack unchanged.
        ToggleScreenIfEnabled(enable, Screen.OtherApps_RM, Screen.OtherApps_OV);
    }

    private void OnToggleFAQ(bool enable)
    {
        ToggleScreenIfEnabled(enable, Screen.FAQ_RM, Screen.FAQ_OV);
    }

    private void OnToggleReefInfoPanel(bool enable)
    {
        // Info_OV is passed for both states, so it is pushed in the region map too.
        ToggleScreenIfEnabled(enable, Screen.Info_OV, Screen.Info_OV);
    }

    private void OnToggleSettings(bool enable)
    {
        ToggleScreenIfEnabled(enable, Screen.Settings_RM, Screen.Settings_OV);
    }

    private void ToggleScreenIfEnabled(bool enable, Screen screenRM, Screen screenOV)
    {
        if (enable)
        {
            // Any app state other than REGION or OVERVIEW ignores the request.
            switch (AppInfo.instance.appState)
            {
                case AppInfo.AppState.REGION:
                    ToggleScreen(screenRM, enable);
                    break;
                case AppInfo.AppState.OVERVIEW:
                    ToggleScreen(screenOV, enable);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// True only when both screens are in the same group; None is in no group, so pushing onto an
    /// empty stack never pops.
    /// </summary>
    private bool ScreensAreSiblings(Screen screenA, Screen screenB)
    {
        foreach(Screen[] siblings in m_siblingScreens)
        {
            if(Array.IndexOf(siblings, screenA) >= 0 && Array.IndexOf(siblings, screenB) >= 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Closing pops the top whatever screen was named; e.g. OnToggleTermsOfUse(false) removes
    /// whichever screen is currently on top.
    /// </summary>
    private void ToggleScreen(Screen screen, bool enable)
    {
        if (enable)
        {
            AddScreenToStack(screen);
        }
        else
        {
            CloseScreen();
        }
    }

    #endregion

    private void AddScreenToStack(Screen screen)
    {
        m_stackedScreenCount = m_openScreens.Count;

        Screen previousScreen = m_stackedScreenCount > 0 ? m_openScreens.Peek() : Screen.None;
        // Pushing the screen already on top only logs a warning, e.g. Overview3D onto [RegionMap,
        // Overview3D].
        if (m_stackedScreenCount == 0 || screen != previousScreen)
        {
            if (ScreensAreSiblings(previousScreen, screen))
            {
                //do not stack alternative screens. e.g. OtherApps is alterantive to Settings. You cannot report feedback or donations while adjusting to your settings.
                m_openScreens.Pop();
            }

            m_openScreens.Push(screen);
            // Current changes only when something is pushed.
            Current = screen;
        }
        else if (m_stackedScreenCount > 0)
        {
            Debug.LogWarning(screen + " is already logged in Queue!");
        }
    }

    /// <summary>
    /// Popping the last entry leaves Current at the popped value and fires no event; an empty stack
    /// is left as is.
    /// </summary>
    private void CloseScreen()
    {
        if (m_openScreens.Count > 0)
        {
            m_openScreens.Pop();
            if (m_openScreens.Count > 0)
            {
                Current = m_openScreens.Peek();
            }
        }
    }

    private void SceneManager_sceneLoaded(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.LoadSceneMode arg1)
    {
        // Reflect scene change
        m_openScreens.Clear();
        // In the region map, Loading is set without being pushed, so the stack stays empty until
        // app initialization pushes RegionMap.
        switch (AppInfo.instance.appState)
        {
            case AppInfo.AppState.REGION:
                if (AppInitializer.instance.IsInitialized)
                {
                    OnEnterRegionMap();
                }
                else
                {
                    Current = Screen.Loading;
                }
                break;
            case AppInfo.AppState.OVERVIEW:
                //reset to loading check
                Current = Screen.Loading;
                break;
            default:
                break;
        }
    }

    private void OnAppInitialized()
    {
        OnEnterRegionMap();

        // unregister since AppInitialize is dont destroy!
        EventManager.instance.unregister("OnAppInitialized", OnAppInitialized);
    }

    private void OnSceneInitialized()
    {
        OnEnterOverview();
    }

    /// <summary>
    /// Only closing matters here; true does nothing.
    /// </summary>
    private void OnToggleOverviewMenu(bool enable)
    {
        if (!enable)
        {
            CloseScreen();
        }
    }

    private void OnToggleRegionMapMenu(bool enable)
    {
        if (!enable)
        {
            CloseScreen();
        }
    }

    private void OnEnterRegionMap()
    {
        AddScreenToStack(Screen.RegionMap);
    }

    private void OnEnterOverview()
    {
        AddScreenToStack(GetCurrentOverviewState());
    }

    private void OnMainCameraChanged(Camera camera)
    {
        // Overview3D and Overview2D replace each other, but Dive is in no group, so [Overview2D]
        // becomes [Overview2D, Dive] on entering dive mode.
        AddScreenToStack( GetCurrentOverviewState() );
    }

    private Screen GetCurrentOverviewState()
    {
        switch (MainCameraManager.instance.cameraState)
        {
            case MainCameraManager.State.DIVEMODE:
                return Screen.Dive;
            case MainCameraManager.State.VIEW_3D:
                return Screen.Overview3D;
            case MainCameraManager.State.VIEW_2D:
                return Screen.Overview2D;
        }
        // Any other camera state maps to None, which AddScreenToStack then pushes like any other
        // screen.
        return Screen.None;
    }
}
