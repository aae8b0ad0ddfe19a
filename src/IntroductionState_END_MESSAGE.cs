/*
 * Shows its panel in init and hides it in deinit; both calls are skipped when no panel was given,
 * and update does nothing each frame.
 */
using UnityEngine;

public class IntroductionState_END_MESSAGE : IntroductionState
{
    public IntroductionState_END_MESSAGE(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.END_MESSAGE;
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
