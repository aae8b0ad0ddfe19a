using UnityEngine;
using System;

/// <summary>
/// Receiver for messages from the hosting iOS app. It is kept across scene loads, and duplicates
/// are destroyed.
/// </summary>
public class iOS_API : MonoBehaviour
{
  #region MonoBehaviour Functions
  void Awake()
  {
    iOS_API[] apis = FindObjectsOfType<iOS_API>();
    // When several instances exist, this one survives, destroys the others and is kept in their
    // place.
    if (apis.Length > 1)
    {
      foreach (iOS_API api in apis)
      {
        if (api != this)
          Destroy(api.gameObject);
      }
      DontDestroyOnLoad(gameObject);
    }
    else
    {
      DontDestroyOnLoad(gameObject);
    }
  }

  void EnableWater(string message)
  {
    try
    {
      // Any message that does not parse as a bool is silently ignored by the empty catch.
      bool enableWater = bool.Parse(message);
      if (OverviewReferences.Exists)
      {
        OverviewReferences.refs.UI_OverviewController.onToggleWater(enableWater);
      }
    }
    catch (Exception)
    {
    }
  }

  //iOS ZENRILIA App specific method
  void LoadReef(string message)
  {
    // Commands are accepted only while build index 0 is the active scene. Otherwise the message is
    // dropped.
    if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 0) //Currently only accept this command if we are in Region Mode
    {
      LoadingDefinition.Serialized loadingDefinition = JsonUtility.FromJson<LoadingDefinition.Serialized>(message);
      LoadReefById(loadingDefinition.reefId);
    }
  }

  /// <summary>
  /// The loading definition is spawned before the scene load, so it already exists when the
  /// overview scene starts.
  /// </summary>
  public void LoadReefById(string reefId)
  {
    LoadingDefinition.Spawn(reefId, true);
    AppInfo.instance.LoadScene(AppInfo.AppState.OVERVIEW);
  }
  
  //iOS ZENRILIA App specific method
  public void UnloadReef()
  {
    AppInfo.instance.LoadScene(AppInfo.AppState.REGION);
  }
#endregion

#region Private Functions
#endregion
}
