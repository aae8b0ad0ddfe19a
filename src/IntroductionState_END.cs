/*
 * The closing step shows its panel and, when the reef list controller exists, scrolls the list
 * toward the first available reef. If there is no available reef, the list is left where it is.
 * deinit only hides the panel.
 */
using UnityEngine;

public class IntroductionState_END : IntroductionState
{
    public IntroductionState_END(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.END;
        m_correspondingGO = correspondingGO;
        m_uiIntroduction = uiIntroduction;
    }

    public override void init()
    {
        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(true);
        }

        if(RegionMapReferences.instance.refs.UI_reeflistController != null)
        {
            UI_ReeflistElement elem = RegionMapReferences.instance.refs.UI_reeflistController.getFirstAvailableReeflistElement();
            if (elem != null)
            {
                RegionMapReferences.instance.refs.UI_reeflistController.scrollTowardsTarget(elem);
            }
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
