/*
 * Lets the user type a reef id and load it: the button click passes the field's text to
 * LoadReefById, which spawns a loading definition and switches to the overview scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class Provisional_RegionMap : MonoBehaviour
{
    /// <summary>
    /// This is a temporary script for inputting Reef IDs.
    /// </summary>

    [SerializeField]
    private InputField m_input;
    [SerializeField]
    private Button m_button;

    void Start()
    {
        m_button.onClick.AddListener(OnLoadReefClick);
    }
    
    public void LoadReefById(string reefId)
    {
        LoadingDefinition.Spawn(reefId, true);
        AppInfo.instance.LoadScene(AppInfo.AppState.OVERVIEW);
    }

    private void OnLoadReefClick()
    {
        LoadReefById(m_input.text);
    }
}
