/*
 * Only toggles its panel: init turns it on and deinit turns it off, both skipped for a null panel,
 * and update is empty.
 */
using UnityEngine;

public class IntroductionState_OVERVIEW_BEGIN : IntroductionState
{
    public IntroductionState_OVERVIEW_BEGIN(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.OVERVIEW_BEGIN;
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
