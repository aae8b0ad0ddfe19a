 /*
  * Defines the steps of the introduction as interchangeable state objects. UI_Introduction gets
  * the object for a flag from getState and keeps it. It calls init when the step becomes current,
  * update every frame while it stays current, and deinit before switching away. Each concrete
  * state records its own flag, the controller and an optional GameObject that shows the step;
  * IntroductionState_START only toggles that GameObject's active flag.
  */
 using UnityEngine;

 public abstract class IntroductionState
 {
     protected UI_Introduction m_uiIntroduction;
     /// <summary>
     /// May be null, because UI_Introduction builds states with no GameObject for flags that have
     /// no matching child.
     /// </summary>
     protected GameObject m_correspondingGO;
     /// <summary>
     /// Set once by each subclass constructor and read back through the flag property.
     /// </summary>
     protected IntroductionState.Flags m_flag;

     #region Unity_Methods
     public abstract void init();
     public abstract void deinit();
     public abstract void update();

     /// <summary>
     /// Maps each flag to a new instance of the state class of the same name. Every member of Flags
     /// has a case here, so null comes back only for a value outside the enum, such as a cast int,
     /// and callers must handle it. A new instance is returned on every call, which is why
     /// UI_Introduction caches the result to keep one per flag.
     /// </summary>
     public static IntroductionState getState(UI_Introduction uiIntroduction, IntroductionState.Flags introState_Flag, GameObject correspondingGO)
     {
         IntroductionState state = null;
         switch (introState_Flag)
         {
             case IntroductionState.Flags.START:
                 state = new IntroductionState_START(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.DIVE_INTO_OVERVIEW:
                 state = new IntroductionState_DIVE_INTO_OVERVIEW(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.OVERVIEW_BEGIN:
                 state = new IntroductionState_OVERVIEW_BEGIN(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.OVERVIEW_NAVIGATION:
                 state = new IntroductionState_OVERVIEW_NAVIGATION(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.OVERVIEW_SHADER:
                 state = new IntroductionState_OVERVIEW_SHADER(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.OVERVIEW_DIVE_MODE:
                 state = new IntroductionState_OVERVIEW_DIVE_MODE(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.OVERVIEW_END:
                 state = new IntroductionState_OVERVIEW_END(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.REEFLIST_FUNCTIONALITY:
                 state = new IntroductionState_REEFLIST_FUNCTIONALITY(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.REGIONMAP_INTERACTION_FUNCTIONALITY:
                 state = new IntroductionState_REGIONMAP_INTERACTION_FUNCTIONALITY(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.ACTIVATE_REEF_FUNCTIONALITY:
                 state = new IntroductionState_ACTIVATE_REEF_FUNCTIONALITY(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.REEF_INFO_FUNCTIONALITY:
                 state = new IntroductionState_REEF_INFO_FUNCTIONALITY(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.END_MESSAGE:
                 state = new IntroductionState_END_MESSAGE(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.END:
                 state = new IntroductionState_END(uiIntroduction, correspondingGO);
                 break;

             case IntroductionState.Flags.IDLE_REGIONMAP:
                 state = new IntroductionState_IDLE_REGIONMAP(uiIntroduction, correspondingGO);
                 break;
         }

         return state;
     }
     #endregion

     #region Private_Methods
     #endregion

     #region Properties
     public Flags flag
     {
         get { return m_flag; }
     }

     /// <summary>
     /// Member names double as the names of UI_Introduction's child GameObjects, which are parsed
     /// back into flags there, so renaming a member unbinds its child unless the child is renamed
     /// too.
     /// </summary>
     public enum Flags
     {
         START,
         DIVE_INTO_OVERVIEW,
         OVERVIEW_BEGIN,
         OVERVIEW_NAVIGATION,
         OVERVIEW_SHADER,
         OVERVIEW_DIVE_MODE,
         OVERVIEW_END,
         REEFLIST_FUNCTIONALITY,
         REGIONMAP_INTERACTION_FUNCTIONALITY,
         ACTIVATE_REEF_FUNCTIONALITY,
         REEF_INFO_FUNCTIONALITY,
         END_MESSAGE,
         END,
         IDLE_REGIONMAP
     }
     #endregion
 }

 public class IntroductionState_START : IntroductionState
 {
     public IntroductionState_START(UI_Introduction uiIntroduction, GameObject correspondingGO)
     {
         m_flag = IntroductionState.Flags.START;
         m_correspondingGO = correspondingGO;
         m_uiIntroduction = uiIntroduction;

     }

     /// <summary>
     /// The null check matters because this state can be built with no GameObject, in which case
     /// init and deinit do nothing.
     /// </summary>
     public override void init()
     {
         if (m_correspondingGO!=null)
         {     m_correspondingGO.SetActive(true);     }
     }

     public override void deinit()
     {
         if (m_correspondingGO!=null)
         {    m_correspondingGO.SetActive(false); }
     }

     /// <summary>
     /// START has no per-frame work; showing and hiding its GameObject is all it does.
     /// </summary>
     public override void update()
     {
     }

 }
