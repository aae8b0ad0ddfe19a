 /*
  * Runs the introduction as a persistent state machine over IntroductionState objects. Awake keeps
  * a single instance alive across scene loads, builds one state for each child whose name parses
  * as a flag, and resumes the step saved in PlayerPrefsDatabase, remapping steps that cannot be
  * resumed. Public button methods move to fixed next steps through changeIntroductionState, which
  * deinits the old state, inits the new one and saves its flag. Scene-load events adjust the step
  * to the scene reached, and a separate dive-mode overlay clones the joysticks and mirrors them
  * every frame until it is acknowledged.
  */
 using UnityEngine;
 using System;
 using System.Collections.Generic;


 public class UI_Introduction : MonoBehaviour
 {
     #region Privates
     IntroductionState m_currentIntroductionState;

     [SerializeField]
     private GameObject m_divemodeIntro;
     /// <summary>
     /// True while the dive-mode overlay is open; Update mirrors the joysticks only while it is set
     /// and relies on onToggleDivemode having filled the joystick fields first.
     /// </summary>
     private bool m_updateDivemodeIntroState = false;
     private Transform m_joystickLeft, m_joystickRight;
     private GameObject m_joystickParentGO;
     private Transform m_movementControl, m_orientationControl;
     private Transform m_joystickLeftCpy, m_joystickRightCpy;
     private GameObject m_joystickLeftCpyGO, m_joystickRightCpyGO;
     #endregion

     /// <summary>
     /// One state per flag, filled from children in Awake and extended by changeIntroductionState,
     /// so each flag maps to a single reused instance.
     /// </summary>
     private Dictionary<IntroductionState.Flags, IntroductionState> m_allIntroductionStates = new Dictionary<IntroductionState.Flags, IntroductionState>();    // instanciate at Awake

     #region Unity_Methods
     private void Awake()
     {
         // FindObjectsOfType includes this object, so a count above one means another instance
         // exists, such as one kept from an earlier scene by DontDestroyOnLoad; the newcomer
         // destroys itself and returns before any setup.
         UI_Introduction[] instances = FindObjectsOfType<UI_Introduction>();
         if (instances.Length>1)
         {
             Destroy(this.gameObject);
             return;
         }

         // Every child is deactivated so that only the current state's init shows one. Children
         // whose names parse as a flag become states bound to that GameObject, and two children
         // parsing to the same flag would make Add throw.
         for (int _childIndex = 0; _childIndex < transform.childCount; _childIndex++)
         {
             GameObject go = transform.GetChild(_childIndex).gameObject;
             go.SetActive(false);
             IntroductionState.Flags flag;
             if (GeneralUtil.enumTryParse(go.name, out flag, false))
             {
                 IntroductionState state = IntroductionState.getState(this, flag, go);
                 m_allIntroductionStates.Add(flag, state);
             }
         }

         // The saved step is remapped before resuming. Any mid-overview step returns to
         // IDLE_REGIONMAP, and any region-tour step from REEFLIST_FUNCTIONALITY to END_MESSAGE
         // jumps to END. When either named scene object exists, START and DIVE_INTO_OVERVIEW also
         // go to IDLE_REGIONMAP, while steps such as END or OVERVIEW_END resume as saved.
         IntroductionState.Flags intro = PlayerPrefsDatabase.instance.getCurrentIntroductionState();
         Debug.Log(intro);
         if (intro == IntroductionState.Flags.OVERVIEW_BEGIN || intro == IntroductionState.Flags.OVERVIEW_NAVIGATION || intro == IntroductionState.Flags.OVERVIEW_SHADER || intro == IntroductionState.Flags.OVERVIEW_DIVE_MODE)
         {
             changeIntroductionState(IntroductionState.Flags.IDLE_REGIONMAP);
         }
         else if (GameObject.Find("2D_UI_Preview_WS") || GameObject.Find("2D_UI_Selection_Y40"))
         {
             if (intro == IntroductionState.Flags.START || intro == IntroductionState.Flags.DIVE_INTO_OVERVIEW)
             {
                 changeIntroductionState(IntroductionState.Flags.IDLE_REGIONMAP);
             }
             else if (intro == IntroductionState.Flags.REEFLIST_FUNCTIONALITY || intro == IntroductionState.Flags.REGIONMAP_INTERACTION_FUNCTIONALITY || intro == IntroductionState.Flags.ACTIVATE_REEF_FUNCTIONALITY || intro == IntroductionState.Flags.REEF_INFO_FUNCTIONALITY || intro == IntroductionState.Flags.END_MESSAGE)
             {
                 changeIntroductionState(IntroductionState.Flags.END);
             }
             else
             {
                 changeIntroductionState(intro);
             }
         }
         else if (intro == IntroductionState.Flags.REEFLIST_FUNCTIONALITY || intro == IntroductionState.Flags.REGIONMAP_INTERACTION_FUNCTIONALITY || intro == IntroductionState.Flags.ACTIVATE_REEF_FUNCTIONALITY || intro == IntroductionState.Flags.REEF_INFO_FUNCTIONALITY || intro == IntroductionState.Flags.END_MESSAGE)
         {
             changeIntroductionState(IntroductionState.Flags.END);
         }
         else
         {
             changeIntroductionState(intro);
         }
         

         // Keeps the controller, its child state objects and the current step alive across scene
         // loads.
         DontDestroyOnLoad(this.gameObject);
     }

     /// <summary>
     /// Works in two passes: the first remaps the current step, and the second reads the possibly
     /// changed step against the new app state. With OVERVIEW_BEGIN current and appState OVERVIEW,
     /// for example, the first pass sets IDLE_REGIONMAP, and the second then calls
     /// loadReefIntroButtonPressed, which returns to OVERVIEW_BEGIN.
     /// </summary>
     private void onSceneLoaded(AppInfo.AppState appState)
     {
         if (m_currentIntroductionState!=null)
         {     Debug.Log(m_currentIntroductionState.flag);    }

         // if debug scene then jump instantly to idle map
         if (((GameObject.Find("2D_UI_Preview_WS") || GameObject.Find("2D_UI_Selection_Y40")) && (m_currentIntroductionState!=null && (m_currentIntroductionState.flag==IntroductionState.Flags.START || m_currentIntroductionState.flag == IntroductionState.Flags.DIVE_INTO_OVERVIEW))) || (m_currentIntroductionState!=null && m_currentIntroductionState.flag == IntroductionState.Flags.OVERVIEW_BEGIN))
         {
             changeIntroductionState(IntroductionState.Flags.IDLE_REGIONMAP);
         }
         else if (GameObject.Find("2D_UI_Preview_WS") || GameObject.Find("2D_UI_Selection_Y40"))
         {
             if (m_currentIntroductionState!=null)
             {
                 if (m_currentIntroductionState.flag == IntroductionState.Flags.REEFLIST_FUNCTIONALITY || m_currentIntroductionState.flag == IntroductionState.Flags.REGIONMAP_INTERACTION_FUNCTIONALITY || m_currentIntroductionState.flag == IntroductionState.Flags.ACTIVATE_REEF_FUNCTIONALITY || m_currentIntroductionState.flag == IntroductionState.Flags.REEF_INFO_FUNCTIONALITY || m_currentIntroductionState.flag == IntroductionState.Flags.END_MESSAGE)
                 {
                     changeIntroductionState(IntroductionState.Flags.END);
                 }         
             }
         }
         

         // Entering OVERVIEW from the idle step starts the overview tour; no element is passed, so
         // the load check there is skipped.
         if (appState == AppInfo.AppState.OVERVIEW && m_currentIntroductionState!=null && m_currentIntroductionState.flag == IntroductionState.Flags.IDLE_REGIONMAP)
         {
             loadReefIntroButtonPressed();
         }
         else if (appState == AppInfo.AppState.REGION && m_currentIntroductionState!=null && m_currentIntroductionState.flag == IntroductionState.Flags.OVERVIEW_END)
         {
             // Back on the map after the overview tour, the region map tour follows (its skip ends at END).
             changeIntroductionState(IntroductionState.Flags.REEFLIST_FUNCTIONALITY);
         }
         else if (appState == AppInfo.AppState.REGION && m_currentIntroductionState!=null && (m_currentIntroductionState.flag == IntroductionState.Flags.OVERVIEW_BEGIN || m_currentIntroductionState.flag == IntroductionState.Flags.OVERVIEW_NAVIGATION || m_currentIntroductionState.flag==IntroductionState.Flags.OVERVIEW_SHADER || m_currentIntroductionState.flag==IntroductionState.Flags.OVERVIEW_DIVE_MODE))
         {
             // Returning to REGION during any overview step before OVERVIEW_END drops the tour for
             // the idle step.
             changeIntroductionState(IntroductionState.Flags.IDLE_REGIONMAP);
         }
     }

     private void OnEnable()
     {
         EventManager.instance.register<AppInfo.AppState>("onSceneLoaded", onSceneLoaded);
         EventManager.instance.register<bool>("OnToggleDivemode", onToggleDivemode);
     }

     private void OnDisable()
     {
         EventManager.instance.unregister<AppInfo.AppState>("onSceneLoaded", onSceneLoaded);
         EventManager.instance.unregister<bool>("OnToggleDivemode", onToggleDivemode);
     }

     /// <summary>
     /// Does nothing once the saved dive-mode intro state is 1, which DIVE_MODE_INTRO_OK writes, so
     /// the overlay appears only until acknowledged. It clones both joysticks under the overlay and
     /// places MovementControl and OrientationControl, which must exist as children of
     /// m_divemodeIntro, over the real joysticks.
     /// </summary>
     private void onToggleDivemode(bool isDivemodeOn)
     {
         int diveModeIntroState  = PlayerPrefsDatabase.instance.getCurrentDivemodeIntroState();
         if (diveModeIntroState==1)
         {    return;    }

         m_updateDivemodeIntroState = isDivemodeOn;

         m_divemodeIntro.SetActive(isDivemodeOn);

         m_joystickRight = InputManager.instance.joystickRight.transform;
         m_joystickLeft = InputManager.instance.joystickLeft.transform;
         m_joystickParentGO = OverviewReferences.refs.UI_JoysticksGO;
         m_joystickLeftCpy = Instantiate(m_joystickLeft, m_divemodeIntro.transform);
         m_joystickRightCpy = Instantiate(m_joystickRight, m_divemodeIntro.transform);
         m_joystickLeftCpyGO = m_joystickLeftCpy.gameObject;
         m_joystickRightCpyGO = m_joystickRightCpy.gameObject;

         m_movementControl = m_divemodeIntro.transform.Find("MovementControl");
         m_orientationControl = m_divemodeIntro.transform.Find("OrientationControl");
         m_movementControl.position = m_joystickLeft.position;
         m_orientationControl.position = m_joystickRight.position;
         m_joystickLeftCpy.localScale = m_joystickLeft.localScale;
         m_joystickRightCpy.localScale = m_joystickRight.localScale;
         // The clones start with each original joystick's own active state; Update then follows
         // the joystick parent's active state instead.
         m_joystickLeftCpyGO.SetActive(m_joystickLeft.gameObject.activeSelf);
         m_joystickRightCpyGO.SetActive(m_joystickRight.gameObject.activeSelf);
     }
     #endregion

     #region Listener
     // Use this for initialization
     void Start()
     {

     }

     // Update is called once per frame
     void Update()
     {
         if (m_currentIntroductionState!=null)
         {
             m_currentIntroductionState.update();
         }

         // Position and scale are copied every frame so the overlay follows joysticks that move or
         // resize; both clones are shown or hidden together with the joystick parent.
         if (m_updateDivemodeIntroState)
         {
             m_movementControl.position = m_joystickLeft.position;
             m_orientationControl.position = m_joystickRight.position;
             m_joystickLeftCpy.position = m_joystickLeft.position;
             m_joystickRightCpy.position = m_joystickRight.position;
             m_joystickLeftCpy.localScale = m_joystickLeft.localScale;
             m_joystickRightCpy.localScale = m_joystickRight.localScale;

             if (m_joystickLeftCpyGO.activeSelf != m_joystickParentGO.activeSelf)
             {     m_joystickLeftCpyGO.SetActive(m_joystickParentGO.activeSelf);   }
             if (m_joystickRightCpyGO.activeSelf != m_joystickParentGO.activeSelf)
             {     m_joystickRightCpyGO.SetActive(m_joystickParentGO.activeSelf);   }
         }
     }

     public void DIVE_MODE_INTRO_OK()
     {
         // Saving 1 makes later onToggleDivemode calls return early; clearing the flag before
         // destroying the clones stops Update from touching them.
         PlayerPrefsDatabase.instance.updateDivemodeIntroState(1);
         m_updateDivemodeIntroState = false;
         m_divemodeIntro.SetActive(false);
         Destroy(m_joystickLeftCpyGO);
         Destroy(m_joystickRightCpyGO);
     }

     /// <summary>
     /// Each button method below jumps to one fixed step. START leads to DIVE_INTO_OVERVIEW, and
     /// its skip to IDLE_REGIONMAP. The overview tour runs BEGIN, NAVIGATION, SHADER, DIVE_MODE to
     /// OVERVIEW_END, and its skip goes straight there. The region tour runs REEFLIST through
     /// END_MESSAGE to END, and its skip goes to END.
     /// </summary>
     public void START_OK()
     {
         changeIntroductionState(IntroductionState.Flags.DIVE_INTO_OVERVIEW);
     }

     public void START_SKIP()
     {
         changeIntroductionState(IntroductionState.Flags.IDLE_REGIONMAP);
     }

     public void OVERVIEW_SKIP()
     {
         changeIntroductionState(IntroductionState.Flags.OVERVIEW_END);
     }

     public void REGIONMAP_INTERACTION_SKIP()
     {
         changeIntroductionState(IntroductionState.Flags.END);
     }

     public void OVERVIEW_BEGIN_OK()
     {
         changeIntroductionState(IntroductionState.Flags.OVERVIEW_NAVIGATION);
     }
     
     public void OVERVIEW_NAVIGATION_OK()
     {
         changeIntroductionState(IntroductionState.Flags.OVERVIEW_SHADER);
     }
     
     public void OVERVIEW_SHADER_OK()
     {
         changeIntroductionState(IntroductionState.Flags.OVERVIEW_DIVE_MODE);
     }

     public void OVERVIEW_DIVE_MODE_OK()
     {
         changeIntroductionState(IntroductionState.Flags.OVERVIEW_END);
     }

     public void REEFLIST_FUNCTIONALITY_OK()
     {
         changeIntroductionState(IntroductionState.Flags.REGIONMAP_INTERACTION_FUNCTIONALITY);
     }

     public void REGIONMAP_INTERACTION_FUNCTIONALITY_OK()
     {
         changeIntroductionState(IntroductionState.Flags.ACTIVATE_REEF_FUNCTIONALITY);
     }

     public void ACTIVATE_REEF_FUNCTIONALITY_OK()
     {
         changeIntroductionState(IntroductionState.Flags.REEF_INFO_FUNCTIONALITY);
     }

     public void REEF_INFO_FUNCTIONALITY_OK()
     {
         changeIntroductionState(IntroductionState.Flags.END_MESSAGE);
     }

     public void END_MESSAGE_OK()
     {
         changeIntroductionState(IntroductionState.Flags.END);
     }

     /// <summary>
     /// With no element, as from onSceneLoaded, this always starts the overview tour; an element
     /// that reports it cannot be loaded sends the user back to the idle step instead.
     /// </summary>
     public void loadReefIntroButtonPressed(UI_ReeflistElement elem=null)
     {
         if (elem != null && !elem.canReefBeLoaded())
         {     
             // relaunch Range map intro
             changeIntroductionState(IntroductionState.Flags.IDLE_REGIONMAP);
             return;                                                                // do not change scene if the one loading is not correct
         }

         changeIntroductionState(IntroductionState.Flags.OVERVIEW_BEGIN);
     }

     /// <summary>
     /// The old state is deinitialised before the new one is looked up and initialised, so its
     /// GameObject is hidden before the next is shown. A flag with no child gets a state built with
     /// no GameObject, which is then cached. The flag is saved on every call, even one repeating
     /// the current step, so a restart resumes from here.
     /// </summary>
     public void changeIntroductionState(IntroductionState.Flags newflag)   // do state machine here ; each "case" is done externeally
     {
         if (m_currentIntroductionState != null)
         {     m_currentIntroductionState.deinit();   }

         if (m_allIntroductionStates.ContainsKey(newflag))
         {
             m_currentIntroductionState = m_allIntroductionStates[newflag];
         }
         else
         {
             m_currentIntroductionState = IntroductionState.getState(this, newflag, null);
             if (m_currentIntroductionState!=null)
             {
                 m_allIntroductionStates.Add(newflag, m_currentIntroductionState);
             }
         }

         Debug.Log(m_currentIntroductionState.flag);
         if (m_currentIntroductionState != null)
         {    m_currentIntroductionState.init();    }

         PlayerPrefsDatabase.instance.updateIntroductionState(newflag);
     }
     #endregion

     #region Private_Methods

     #endregion
 }
