/*
 * Points the user at the load button of the first available reef list element. The reef list may
 * not be built when init runs, so setup either waits for "OnReefListUIInitialized" or runs at
 * once. Setup copies the load button under the step's panel, changes what its click does, and
 * moves the panel's "ClickHere" child onto it. Once set up, update makes the copy follow the real
 * button and pulse its scale. deinit returns "ClickHere" to the panel and destroys the copy.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroductionState_DIVE_INTO_OVERVIEW : IntroductionState
{
    private Transform m_uiReeflistElementLoadReefButtonTransform;
    private Transform m_loadReefButtonTransform;
    private Transform m_clickHereTransform;

    private bool m_scaleUp = true;
    /// <summary>
    /// True only between a finished setup and deinit; update and deinit touch the copy only while
    /// it is set.
    /// </summary>
    private bool m_isInitialized = false;
    private Vector3 m_defaultScale;

    public IntroductionState_DIVE_INTO_OVERVIEW(UI_Introduction uiIntroduction, GameObject correspondingGO)
    {
        m_flag = Flags.DIVE_INTO_OVERVIEW;
        m_correspondingGO = correspondingGO;
        m_uiIntroduction = uiIntroduction;
    }

    public override void init()
    {
        Debug.Log("INIT");
        if(m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(true);
        }

        // Waits for the event only while the list controller exists and reports its list as not
        // built; in every other case setup runs immediately.
        if(RegionMapReferences.instance != null && RegionMapReferences.instance.refs.UI_reeflistController != null && !RegionMapReferences.instance.refs.UI_reeflistController.isReeflistInitialized)
        {
            EventManager.instance.register("OnReefListUIInitialized", on_UI_Reeflist_Initialized);
        }
        else
        {
            on_UI_Reeflist_Initialized();
        }
    }

    public override void deinit()
    {
        if (m_correspondingGO != null)
        {
            m_correspondingGO.SetActive(false);
        }

        // A step left before the reef list was built has no copy yet and stops waiting for it.
        EventManager.instance.unregister("OnReefListUIInitialized", on_UI_Reeflist_Initialized);
        if (m_isInitialized)
        {
            m_clickHereTransform.SetParent(m_correspondingGO.transform);
            GameObject.Destroy(m_loadReefButtonTransform.gameObject);
            m_isInitialized = false;
        }
    }

    public override void update()
    {
        if(m_isInitialized)
        {
            m_loadReefButtonTransform.position = m_uiReeflistElementLoadReefButtonTransform.position;
            Vector3 targetScale = m_loadReefButtonTransform.localScale;

            if(m_scaleUp)
            {
                // The pulse peaks 15% above the real button's scale, e.g. a default of 1 grows
                // toward 1.15.
                targetScale = m_defaultScale * 1.15f;
            }
            else
            {
                targetScale = m_defaultScale;
            }

            // Each frame closes about 5 × deltaTime of the remaining gap, e.g. roughly 8% per
            // frame at 60 fps, so the scale eases in rather than jumping.
            m_loadReefButtonTransform.localScale = Vector3.Lerp(m_loadReefButtonTransform.localScale, targetScale, Time.deltaTime * 5.0f);

            // Once within 0.03 of the target the direction flips, so the scale swings between the
            // default and 1.15 times the default without stopping.
            if((targetScale - m_loadReefButtonTransform.localScale).magnitude < 0.03f)
            {
                m_scaleUp = !m_scaleUp;
            }
        }
    }

    private void on_UI_Reeflist_Initialized()
    {
        UI_ReeflistElement elem = RegionMapReferences.instance.refs.UI_reeflistController.getFirstAvailableReeflistElement();
        Debug.Log(elem.name);
        m_uiReeflistElementLoadReefButtonTransform = elem.loadReefButton;
        m_loadReefButtonTransform = GameObject.Instantiate(m_uiReeflistElementLoadReefButtonTransform, m_correspondingGO.transform);
        // The default comes from the real button, so the pulse is measured against the size the
        // list shows.
        m_defaultScale = m_uiReeflistElementLoadReefButtonTransform.localScale;

        GameObject.Destroy(m_loadReefButtonTransform.GetComponent<UnityEngine.EventSystems.EventTrigger>());
        Button b = m_loadReefButtonTransform.GetComponent<Button>();
        // The copy's click no longer runs elem.loadReef; it runs loadReefSimple and then tells the
        // introduction which element was chosen.
        b.onClick.RemoveListener(elem.loadReef);
        b.onClick.AddListener(elem.loadReefSimple);
        b.onClick.AddListener(delegate () { m_uiIntroduction.loadReefIntroButtonPressed(elem); });

        // Looked up once and kept, because after deinit it is back under the panel and can be
        // reused on the next entry.
        if(m_clickHereTransform == null)
        {
            m_clickHereTransform = m_correspondingGO.transform.Find("ClickHere");
        }
        m_clickHereTransform.SetParent(m_loadReefButtonTransform);
        m_clickHereTransform.position = m_loadReefButtonTransform.position;
        m_isInitialized = true;

        m_scaleUp = true;

        // Stops listening so setup runs once per wait; init is the only place that registers
        // again.
        EventManager.instance.unregister("OnReefListUIInitialized", on_UI_Reeflist_Initialized);
    }
}
