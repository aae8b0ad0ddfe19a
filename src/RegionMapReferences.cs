/*
 * Scene singleton exposing the region map's serialized UI and camera references through refs;
 * Awake registers it so instance resolves to this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class RegionMapReferences : MonoBehaviour
{
    [SerializeField]
    private Refs m_refs = new Refs();

    public static RegionMapReferences instance
    { get { return SingletonBehaviour<RegionMapReferences>.instance; } }

    public Refs refs { get { return m_refs; } }

    #region MonoBehaviour Methods
    // Use this for initialization

    void Awake()
    {
        // PurchaseManager reaches the popups controller through this registration, and shows its
        // popup only when it is set.
        SingletonBehaviour<RegionMapReferences>.instance = this;
    }
    void Start()
    {

    }
    #endregion

    [System.Serializable]
    public class Refs
    {
        public UI_RegionMap UI_regionMap;
        public UI_ReeflistController UI_reeflistController;
        public RectTransform mapScale;
        public Image mapImage;
        public Canvas UI_loadingScreenCanvas;
        public UI_Payment UI_payment;
        public UI_PopupsController UI_popupsController;
        public RegionMapCameraController regionMapCameraController;
        public OtherAppsPanel otherAppsPanel;
    }
}
