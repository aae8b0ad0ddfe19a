/*
 * In Start, compares the locally stored asset bundle version with AppInitializer's version to
 * decide whether this fixed reef must be downloaded, re-downloaded after deleting, or just loaded.
 * loadReef then acts on that state and opens the overview scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReefElement_Static : MonoBehaviour {

    [SerializeField] private string m_reefID;
    private UI_ReeflistElement.LocalReefVersionState m_localReefVersionState = UI_ReeflistElement.LocalReefVersionState.DOWNLOAD;

    void Start () {
        string reefAssetBundleVersionString = LocalDataManager.LocalAssetbundleVersionCodeHelper.getLocalAssetbundleVersionCodeFromFile(m_reefID);

        if (reefAssetBundleVersionString != null) {
            // LOCAL ASSETBUNDLE EXIST - CHECK VERSION
            if (reefAssetBundleVersionString != AppInitializer.instance.AssetBundleVersion) {
                // LOCAL VERSION IS OLD
                m_localReefVersionState = UI_ReeflistElement.LocalReefVersionState.DELETE_DOWNLOAD;
            } else {
                // LOCAL VERSION IS UP TO DATE
                m_localReefVersionState = UI_ReeflistElement.LocalReefVersionState.LOAD;
            }
        } else {
            // NO ASSETBUNDLE EXIST
            m_localReefVersionState = UI_ReeflistElement.LocalReefVersionState.DOWNLOAD;
        }
    }
    
    
    public void loadReef() {
        if (!canReefBeLoaded()) {
            return;
        } 

        // Only the DELETE_DOWNLOAD state removes the local bundle; LOAD and DOWNLOAD go straight
        // to spawning the loader.
        if (m_localReefVersionState == UI_ReeflistElement.LocalReefVersionState.DELETE_DOWNLOAD) {
            LocalDataManager.deleteReefAssetBundle(m_reefID);
        }

        // Shows the loading canvas before spawning the loading definition for this reef and
        // switching to the overview state.
        RegionMapReferences.instance.refs.UI_loadingScreenCanvas.enabled = true;
        LoadingDefinition.Spawn(m_reefID, true);
        AppInfo.instance.LoadScene(AppInfo.AppState.OVERVIEW);
    }

   

    public bool canReefBeLoaded() {
        return true;
    }
}
