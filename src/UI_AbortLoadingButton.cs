using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button on the loading screen that aborts loading a reef and goes back to the region map.
/// </summary>
public class UI_AbortLoadingButton : MonoBehaviour
{
    private void Awake()
    {
        Button button = GetComponent<Button>();
        if (button != null)
            button.onClick.AddListener(abortLoading);
    }

    private void abortLoading()
    {
        Hide();
        ReefLoader.instance.AbortReefLoading();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
