/*
 * Handles the preview scene's buttons. Loading a region or a named scene first sets
 * loadedSceneFromPreviewScene, which makes the region map show its back button. Loading a single
 * reef goes straight into the overview, and back returns to LOGIN.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_Preview : MonoBehaviour {

    private void Start() {

    }

    public void ui_loadRegion( string regionName ) {
        // Does nothing until the app has finished initializing.
        if ( AppInitializer.instance.IsInitialized ) {

            AppInfo.instance.loadedSceneFromPreviewScene = true;

            AppInfo.instance.loadRegionScene( regionName );
        }
    }

    public void ui_loadScene( string sceneName ) {
        AppInfo.instance.loadedSceneFromPreviewScene = true;
        SceneManager.LoadScene( sceneName );
    }

    public void loadReef( string reefID ) {

        if ( AppInitializer.instance.IsInitialized ) {

            string currentBundleVersionCode = AppInitializer.instance.AssetBundleVersion;
            string latestBundleVersionCode = ReefLoader.instance.ReefList.latestBundleVersionCode;

            string versionCode = null;
            ReefList reefList = ReefLoader.instance.ReefList;
            // Finds the reef's version code by id; if no entry matches, it stays null and is
            // passed on as null.
            foreach ( ReefList.Item item in reefList.reefs ) {
                if ( item.id == reefID ) {
                    versionCode = item.versionCode;
                    break;
                }
            }
            UI_ReeflistElement.LocalReefVersionState localReefVersionState = UI_ReeflistElement.getLocalReefVersionState( reefID , versionCode , currentBundleVersionCode , latestBundleVersionCode );
            // The UPDATE_APP state shows a popup and stops. A reef that cannot be loaded has its
            // local asset bundle deleted, and loading then continues along the same path.
            if ( localReefVersionState == UI_ReeflistElement.LocalReefVersionState.UPDATE_APP ) {
                RegionMapReferences.instance.refs.UI_popupsController.showUpdateAppPopup();
                return;
            } else if ( localReefVersionState == UI_ReeflistElement.LocalReefVersionState.CAN_NOT_BE_LOADED ) {
                LocalDataManager.deleteReefAssetBundle( reefID );
            }

            RegionMapReferences.instance.refs.UI_loadingScreenCanvas.enabled = true;
            LoadingDefinition.Spawn( reefID , true );
            AppInfo.instance.LoadScene( AppInfo.AppState.OVERVIEW );

        }

    }

    public void onBackPressed() {
        AppInfo.instance.LoadScene( AppInfo.AppState.LOGIN );
    }

}
