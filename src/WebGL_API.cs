/*
 * Keeps one WebGL_API across scene loads, can read a reef id from the page URL and spawn its
 * LoadingDefinition, and opens the overview once the app is initialized. Awake also destroys its
 * own GameObject first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WebGL_API : MonoBehaviour
{
  public bool m_loadReefFromUrlParsing;
  [Tooltip("This Reef Id will be used in the Editor where there is no Host URL available")]
  public string m_defaultReefId;

  #region MonoBehaviour Functions
  void Awake()
  {
    Destroy(this.gameObject); //no more dom manipulation, this is obsolete

    WebGL_API[] apis = FindObjectsOfType<WebGL_API>();
    if (apis.Length > 1)
    {
      foreach (WebGL_API api in apis)
      {
        if (api != this)
          Destroy(api.gameObject);
      }
    }
    else
    {
      DontDestroyOnLoad(gameObject);
    }

    if(m_loadReefFromUrlParsing)
      LoadReefFromUrl();
  }
  #endregion


  #region Private Functions
  private void LoadReefFromUrl()
  {
    string url = Application.absoluteURL;
    // Matches two uppercase letters, an underscore, then three or four uppercase letters and three
    // digits, e.g. XY_ABCD123; the whole match, prefix included, becomes the reef id.
    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(url, @"([A-Z]{2})_([A-Z]{3,4}\d{3})");
    if (m.Success)
    {
      string reefId = m.Groups[0].Value;

      Debug.Log("Found Reef Id (" + reefId + ") in URL (" + url + ")");

      LoadingDefinition.Spawn(reefId, true);
    }
  }

  void OnEnable()
  {
    // Registering and then checking IsInitialized covers both orders, and LoadReefScene
    // unregisters itself so a later OnAppInitialized does not load the scene again.
    EventManager.instance.register("OnAppInitialized", LoadReefScene);
    if (AppInitializer.instance.IsInitialized)
      LoadReefScene();
  }

  void LoadReefScene()
  {
    if (m_loadReefFromUrlParsing)
      AppInfo.instance.LoadScene(AppInfo.AppState.OVERVIEW);

    EventManager.instance.unregister("OnAppInitialized", LoadReefScene);
  }

  void LoadReef(string message)
  {
    // The message is JSON for LoadingDefinition.Serialized and is ignored outside build index 0.
    if (SceneManager.GetActiveScene().buildIndex == 0) //We are inside of Region Mode
    {
      LoadingDefinition.Serialized loadingDefinition = JsonUtility.FromJson<LoadingDefinition.Serialized>(message);
      LoadReefById(loadingDefinition.reefId);
    }
    
  }

  public void LoadReefById(string reefId)
  {
    LoadingDefinition.Spawn(reefId, true);
    AppInfo.instance.LoadScene(AppInfo.AppState.OVERVIEW);
  }
  
  public void UnloadReef()
  {
    AppInfo.instance.LoadScene(AppInfo.AppState.REGION);
  }

#endregion
}
