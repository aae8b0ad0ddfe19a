/*
 * Has no behavior beyond showing its panel on init and hiding it on deinit, each only if a panel
 * exists; the empty update leaves the region map untouched.
 */
using UnityEngine;

public class IntroductionState_IDLE_REGIONMAP : IntroductionState
{
    public IntroductionState_IDLE_REGIONMAP(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.IDLE_REGIONMAP;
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
