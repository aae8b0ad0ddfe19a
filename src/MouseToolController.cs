using UnityEngine;

/// <summary>
/// Manages calls and info to the mouse tools in the plan editor scene
/// </summary>
public class MouseToolController : MonoBehaviour
{
    public MouseTool[] m_mouseTools;

    public int m_startTool;

    // Use this for initialization
    void Start()
    {

    }

    private void OnEnable()
    {
        EventManager.instance.register("OnSceneInitialized", OnSceneInitialized);
    }

    private void OnDisable()
    {
        EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
    }

    void OnSceneInitialized()
    {
        // An out-of-range m_startTool leaves the active state of every tool unchanged.
        if (m_mouseTools.Length > m_startTool && m_startTool >= 0)
        {
            ActivateTool(m_startTool);
        }
    }

    /// <summary>
    /// Syncrhonizes the active state of mousetools. Only the mouse tool with the passed index will become active, all others will deactivate.
    /// Needed because only one tool can be active at a time.
    /// </summary>
    public void ActivateTool(int index)
    {
        for (int i = 0; i < m_mouseTools.Length; i++)
        {
            // Any index outside the array turns every tool off.
            if (i == index)
            {
                m_mouseTools[i].gameObject.SetActive(true);
            }
            else
            {
                m_mouseTools[i].gameObject.SetActive(false);
            }
        }
    }
}
