/*
 * Makes a Toggle show its graphic when on and its target graphic when off, hiding the other;
 * either one may be missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ToggleAdvanced : MonoBehaviour
{
    private GameObject m_isOnGameObj;
    private GameObject m_isOffGameObj;
    private Toggle m_toggle;

    private void Awake()
    {
       m_toggle = GetComponent<Toggle>();
       if (m_toggle.graphic != null)
       {
            m_isOnGameObj = m_toggle.graphic.gameObject;
       }
       if (m_toggle.targetGraphic!=null)
        {
            m_isOffGameObj = m_toggle.targetGraphic.gameObject;
        }
       m_toggle.onValueChanged.AddListener(onValueChanged);

       // Applies the starting state here because the listener fires only on later changes.
       toggleVisualization(m_toggle.isOn);
    }

    void Start()
    {

    }

    private void onValueChanged(bool isOn)
    {
        toggleVisualization(isOn);
    }

    private void toggleVisualization(bool isOn)
    {
        if (m_isOnGameObj!=null)
        {
            m_isOnGameObj.SetActive(isOn);
        }
        if (m_isOffGameObj!=null)
        {
            m_isOffGameObj.SetActive(!isOn);
        }
    }
}
