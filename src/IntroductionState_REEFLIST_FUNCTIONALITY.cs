/*
 * Finishes once the user has dragged the reef list to a different reef. The first frame the list
 * controller reports SCROLL_WITH_POINTER, the current target reef is stored. A later left mouse
 * release with a different target reports the step as done. deinit sets the capture flag again, so
 * a new entry records a fresh start reef.
 */
using UnityEngine;

public class IntroductionState_REEFLIST_FUNCTIONALITY : IntroductionState
{
    private bool m_doInit = true;
    private UI_ReeflistElement m_startReeflistElem = null;

    public IntroductionState_REEFLIST_FUNCTIONALITY(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.REEFLIST_FUNCTIONALITY;
        m_correspondingGO = correspondingGO;
        m_uiIntroduction = uiIntroduction;
    }

    public override void init()
    {
        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(true);
        }
    }

    public override void deinit()
    {
        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(false);
        }

        m_doInit = true;
    }

    public override void update()
    {
        // m_doInit makes this capture happen only once per entry, on the first frame of pointer
        // scrolling.
        if(RegionMapReferences.instance.refs.UI_reeflistController.scrollState == UI_ReeflistController.ScrollState.SCROLL_WITH_POINTER && m_doInit)
        {
            m_startReeflistElem = RegionMapReferences.instance.refs.UI_reeflistController.currentTargetReef;
            m_doInit = false;
        }

        // A release while the target is still the start reef does nothing, so simply tapping the
        // list does not finish the step.
        if(!m_doInit && Input.GetMouseButtonUp(0) && m_startReeflistElem != RegionMapReferences.instance.refs.UI_reeflistController.currentTargetReef)
        {
            m_uiIntroduction.REEFLIST_FUNCTIONALITY_OK();
        }
    }
}
