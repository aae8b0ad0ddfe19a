/*
 * Shows a button offering to continue with data already available on the device, for the
 * overview's reef or for a region scene. The button appears only when both an asset bundle and its
 * JSON exist, either as local files or as streaming assets. Pressing it hides the button and tells
 * the loader to abandon the online download in favour of local or streaming-asset data. Any
 * "onShowLoadingScreen" event hides it as well.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class UI_ContinueWithLocal : MonoBehaviour {

	[SerializeField]
	private GameObject m_continueWithLocalButton;

	void OnEnable() {
        EventManager.instance.register("onShowLoadingScreen",onShowLoadingScreen);
	}

	void OnDisable() {
        EventManager.instance.unregister("onShowLoadingScreen",onShowLoadingScreen);
	}

	private void onShowLoadingScreen(){
		m_continueWithLocalButton.SetActive(false);
	}
	
	void Start () {

		// Stays hidden until one of the checks below finds both files.
		m_continueWithLocalButton.SetActive(false);
     
		if(AppInfo.instance.appState == AppInfo.AppState.OVERVIEW){
		  string reefBundleLocalPath = LocalDataManager.getLocalReefBundlePath(ReefLoader.instance.ReefListItem.id);
		  string reefJsonLocalPath = LocalDataManager.getLocalReefInfoPath(ReefLoader.instance.ReefListItem.id);
		  // Local copies are plain files, so File.Exists gives an immediate answer.
		  if(File.Exists(reefBundleLocalPath) && File.Exists(reefJsonLocalPath)){
		    m_continueWithLocalButton.gameObject.SetActive(true);
		    Debug.Log("json + bundle exist locally");
		  }
		  else{
		    string streamingAssetsBundlePath = LocalDataManager.getStreamingAssetsBundlePath(ReefLoader.instance.ReefListItem.id,AppInitializer.instance.AssetBundleVersion);
		    string streamingAssetsJsonPath = LocalDataManager.getStreamingAssetsReefInfoJsonPath(ReefLoader.instance.ReefListItem.id);
		    // Streaming-asset paths are probed with WWW requests instead. The JSON is requested
		    // only after the bundle request succeeds, and the button appears only if both finish
		    // without error. Each WWW is disposed inside its own callback.
		    WWW_Helper.asynch_WWW_request(streamingAssetsBundlePath,(WWW www)=>{
		      if(www != null && string.IsNullOrEmpty(www.error)){
		        WWW_Helper.asynch_WWW_request(streamingAssetsJsonPath,(WWW www2)=>{
		          if(www2 != null && string.IsNullOrEmpty(www2.error)){
		            Debug.Log("json + bundle exist in streaming assets");
		            m_continueWithLocalButton.gameObject.SetActive(true);
		          }
		          if(www2!=null){
		            www2.Dispose();
		          }
		        });
		      }
		      if(www!=null){
		        www.Dispose();
		      }
		    });
		  }
		}
	}
	

	public void updateContinueButtonVisibilityForRegionScene(string regionID){
		string regionSceneBundleLocalPath = LocalDataManager.getLocalRegionSceneBundlePath(regionID);
		// The JSON is expected at the bundle's path with the extension changed. Replace affects
		// every ".bundle" in the path.
		string regionSceneJsonLocalPath = regionSceneBundleLocalPath.Replace(".bundle",".json");

		if(File.Exists(regionSceneBundleLocalPath) && File.Exists(regionSceneJsonLocalPath)){
			m_continueWithLocalButton.gameObject.SetActive(true);
			Debug.Log("json + bundle exist locally");
		}
		else{
			string streamingAssetsRegionSceneBundlePath = LocalDataManager.getStreamingAssetsBundlePath(regionID,AppInitializer.instance.regionSceneBundleVersion);
			string streamingAssetsRegionSceneJsonPath = streamingAssetsRegionSceneBundlePath.Replace(".bundle",".json");
			WWW_Helper.asynch_WWW_request(streamingAssetsRegionSceneBundlePath,(WWW www)=>{
				if(www != null && string.IsNullOrEmpty(www.error)){
					WWW_Helper.asynch_WWW_request(streamingAssetsRegionSceneJsonPath,(WWW www2)=>{
						if(www2 != null && string.IsNullOrEmpty(www2.error)){
							Debug.Log("json + bundle exist in streaming assets");
							m_continueWithLocalButton.gameObject.SetActive(true);
						}
					  if(www2!=null){
					    www2.Dispose();
					  }
					});
				}
				if(www!=null){
				  www.Dispose();
				}
			});
		}
	}


	public void continueWithLocal(){
		m_continueWithLocalButton.SetActive(false);
		// In any state other than OVERVIEW or REGION, pressing only hides the button.
		if(AppInfo.instance.appState == AppInfo.AppState.OVERVIEW){
		  ReefLoader.instance.AbortReefDataDownloadAndForceLocalOrStreamingAssetsUsage();
		}
		else if(AppInfo.instance.appState == AppInfo.AppState.REGION){
		  Loader.cancelLoadingRegionSceneAssetBundleFromOnlineAndForceTryStreamingAssetsOrLocal();
		}
	}
}
