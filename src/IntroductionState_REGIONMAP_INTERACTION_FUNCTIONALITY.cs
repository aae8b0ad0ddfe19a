/*
 * Finishes once the user has dragged the region map. Dragging is detected when the camera reports
 * drag updating while the reef list is in SCROLL_TOWARDS_TARGET. The next left mouse release
 * reports the step as done and starts a coroutine on the introduction component. At the end of
 * that frame, the coroutine stops the camera swipe and scrolls the list to the first unavailable
 * reef, or to the first available one if none is unavailable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IntroductionState_REGIONMAP_INTERACTION_FUNCTIONALITY : IntroductionState
{
    private bool m_scrolled = false;

    public IntroductionState_REGIONMAP_INTERACTION_FUNCTIONALITY(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.REGIONMAP_INTERACTION_FUNCTIONALITY;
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

        // Cleared so a later entry again needs a fresh drag before a release counts.
        m_scrolled = false;
    }

    public override void update()
    {
        if (RegionMapReferences.instance.refs.regionMapCameraController.updateCameraByDrag &&
            RegionMapReferences.instance.refs.UI_reeflistController.scrollState == UI_ReeflistController.ScrollState.SCROLL_TOWARDS_TARGET)
        {
            m_scrolled = true;
        }

        if(m_scrolled && Input.GetMouseButtonUp(0))
        {
            m_uiIntroduction.REGIONMAP_INTERACTION_FUNCTIONALITY_OK();
            // Started on the introduction component, so the coroutine does not depend on this step
            // staying active after the OK call.
            m_uiIntroduction.StartCoroutine(stopRegionMapCameraSwipeAtEnd());
        }
    }

    private IEnumerator stopRegionMapCameraSwipeAtEnd()
    {
        // Waits until the end of the current frame before stopping the swipe and scrolling.
        yield return new WaitForEndOfFrame();
        RegionMapReferences.instance.refs.regionMapCameraController.stopSwipe();
        UI_ReeflistElement elem = RegionMapReferences.instance.refs.UI_reeflistController.getFirstUnavailableReeflistElement();
        if (elem != null)
        {
            RegionMapReferences.instance.refs.UI_reeflistController.scrollTowardsTarget(elem);
        }
        else
        {
            RegionMapReferences.instance.refs.UI_reeflistController.scrollTowardsTarget(RegionMapReferences.instance.refs.UI_reeflistController.getFirstAvailableReeflistElement());
        }
    }
}
