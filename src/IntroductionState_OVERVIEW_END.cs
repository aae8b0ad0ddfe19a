/*
 * Acts only through its panel: visible from init until deinit, with both steps skipped if no panel
 * exists, and nothing done in update.
 */
using UnityEngine;

public class IntroductionState_OVERVIEW_END : IntroductionState
{
    public IntroductionState_OVERVIEW_END(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.OVERVIEW_END;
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
