/*
 * Quits the application when onQuitButtonClick is called.
 */
using UnityEngine;

public class UI_QuitButton : MonoBehaviour
{
    private void Awake() {
    }

    private void Start() {
    
    }

    public void onQuitButtonClick() {
        Application.Quit();
    }

}
