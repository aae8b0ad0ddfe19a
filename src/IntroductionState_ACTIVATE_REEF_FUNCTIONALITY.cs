/*
 * Highlights the activate button of the first reef list element that is not yet available, using a
 * copy of that button placed under this step's panel. The panel's "Arrow" child is moved onto the
 * copy. If no such element exists, init reports the step as done at once and does no setup. update
 * keeps the copy on the real button's position each frame, and deinit gives the arrow back to the
 * panel before destroying the copy.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class IntroductionState_ACTIVATE_REEF_FUNCTIONALITY : IntroductionState
{
    private Transform m_uiReeflistElementActivateReefButtonTransform;
    private Transform m_activateReefButtonTransform;
    private UI_ReeflistElement m_elem;

    public IntroductionState_ACTIVATE_REEF_FUNCTIONALITY(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.ACTIVATE_REEF_FUNCTIONALITY;
        m_correspondingGO = correspondingGO;
        m_uiIntroduction = uiIntroduction;
    }

    public override void init()
    {
        m_elem = RegionMapReferences.instance.refs.UI_reeflistController.getFirstUnavailableReeflistElement();
        // With no unavailable reef there is nothing to point at, and m_elem stays null; deinit
        // checks this before touching the copy.
        if(m_elem == null)
        {
            m_uiIntroduction.ACTIVATE_REEF_FUNCTIONALITY_OK();
            return;
        }

        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(true);
        }

        m_uiReeflistElementActivateReefButtonTransform = m_elem.activateReefButton;
        m_activateReefButtonTransform = GameObject.Instantiate(m_uiReeflistElementActivateReefButtonTransform, m_correspondingGO.transform);

        // Removing the event trigger and the button keeps the copy from reacting like the real
        // button.
        GameObject.Destroy(m_activateReefButtonTransform.GetComponent<UnityEngine.EventSystems.EventTrigger>());
        GameObject.Destroy(m_activateReefButtonTransform.GetComponent<UnityEngine.UI.Button>());
        Transform arrow = m_correspondingGO.transform.Find("Arrow");
        arrow.SetParent(m_activateReefButtonTransform);
        arrow.position = m_activateReefButtonTransform.position;
    }

    public override void deinit()
    {
        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(false);
        }

        if(m_elem != null)
        {
            Transform arrow = m_activateReefButtonTransform.Find("Arrow");
            arrow.SetParent(m_correspondingGO.transform);
            GameObject.Destroy(m_activateReefButtonTransform.gameObject);
        }
    }

    public override void update()
    {
        m_activateReefButtonTransform.position = m_uiReeflistElementActivateReefButtonTransform.position;
    }
}
