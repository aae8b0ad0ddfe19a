/*
 * Shows its panel while active and hides it on deinit; a null panel makes both a no-op, and update
 * is left empty.
 */
using UnityEngine;

public class IntroductionState_OVERVIEW_NAVIGATION : IntroductionState
{
    public IntroductionState_OVERVIEW_NAVIGATION(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.OVERVIEW_NAVIGATION;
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
    }

    public override void update()
    {
    }
}
