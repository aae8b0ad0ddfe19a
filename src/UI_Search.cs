/*
 * Forwards each change of the search text to the reef list controller found under this object's
 * parent, and the clear handler empties the input field.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Search : MonoBehaviour
{
    [SerializeField]
    private InputField m_inputField;

    private UI_ReeflistController m_reeflistController;

    private void Awake()
    {
        m_reeflistController = transform.parent.GetComponentInChildren<UI_ReeflistController>();
    }
    
    void Start()
    {
        
    }

    public void onSearchTextChanged(string text)
    {
        m_reeflistController.updateReefElementsListBySearchText(text);
    }

    public void onSearchTextCleared()
    {
        m_inputField.text = string.Empty;
    }
}
