/*
 * Highlights the info button of the first unavailable reef list element, or of the first available
 * one when none is unavailable. It uses a copy of that button without its trigger and button
 * components, placed under the step's panel, with the panel's "Arrow" child moved onto it. update
 * copies position and scale from the real button every frame. deinit returns the arrow to the
 * panel and destroys the copy.
 */
using UnityEngine;

public class IntroductionState_REEF_INFO_FUNCTIONALITY : IntroductionState
{
    private Transform m_uiReeflistElementReefInfoButtonTransform;
    private Transform m_reefInfoButtonTransform;

    public IntroductionState_REEF_INFO_FUNCTIONALITY(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.REEF_INFO_FUNCTIONALITY;
        m_correspondingGO = correspondingGO;
        m_uiIntroduction = uiIntroduction;
    }

    public override void init()
    {
        UI_ReeflistElement elem = RegionMapReferences.instance.refs.UI_reeflistController.getFirstUnavailableReeflistElement();
        if(elem == null)
        {
            elem = RegionMapReferences.instance.refs.UI_reeflistController.getFirstAvailableReeflistElement();
        }

        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(true);
        }

        m_uiReeflistElementReefInfoButtonTransform = elem.reefInfoButton;
        m_reefInfoButtonTransform = GameObject.Instantiate(m_uiReeflistElementReefInfoButtonTransform, m_correspondingGO.transform);

        GameObject.Destroy(m_reefInfoButtonTransform.GetComponent<UnityEngine.EventSystems.EventTrigger>());
        // Without these components the copy only shows the button and does not act on input like
        // the original.
        GameObject.Destroy(m_reefInfoButtonTransform.GetComponent<UnityEngine.UI.Button>());
        Transform arrow = m_correspondingGO.transform.Find("Arrow");
        arrow.position = m_reefInfoButtonTransform.position;
        // SetParent keeps the world position by default, so the arrow stays on the copy's position
        // after this.
        arrow.SetParent(m_reefInfoButtonTransform);
    }

    public override void deinit()
    {
        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(false);
        }

        Transform arrow = m_reefInfoButtonTransform.Find("Arrow");
        arrow.SetParent(m_correspondingGO.transform);
        GameObject.Destroy(m_reefInfoButtonTransform.gameObject);
    }

    public override void update()
    {
        m_reefInfoButtonTransform.position = m_uiReeflistElementReefInfoButtonTransform.position;
        // Scale is mirrored as well as position, so the copy matches the real button if the list
        // resizes its elements.
        m_reefInfoButtonTransform.localScale = m_uiReeflistElementReefInfoButtonTransform.localScale;
    }
}
