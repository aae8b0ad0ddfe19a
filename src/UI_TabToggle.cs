/*
 * Shows the frame while the Toggle is on; only changes are handled, not the starting state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TabToggle : MonoBehaviour
{
    public GameObject m_frame = null;

    void Awake()
    {
        Toggle t = GetComponent<Toggle>();
        t.onValueChanged.AddListener(OnToggleChanged);
    }

    private void OnToggleChanged(bool isOn)
    {
        m_frame.SetActive(isOn);
    }   
}
