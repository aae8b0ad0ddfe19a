using System;
using UnityEngine;

/// <summary>
/// Stores all references that are used in ReefOverviewScene.
/// </summary>
public class OverviewReferences : ReferenceManager<Overview_Refs, Overview_Prefabs, Overview_Materials, Overview_Shaders, Overview_Textures> {
    // Singleton
    // ********************************************

    private static OverviewReferences instance { get { return SingletonBehaviour<OverviewReferences>.instance; } }

    /// <summary>
    /// Use this check before the static accessors below, which throw when no instance exists in the
    /// scene.
    /// </summary>
    public static bool Exists {
        get { return instance != null; }
    }

    //References
    // ********************************************

        public static Overview_Refs refs { get { return instance.m_refs; } }

        /// <summary>
        /// Each of these reads from the live scene instance, so they are valid only while the
        /// overview scene is loaded.
        /// </summary>
        public static Overview_Prefabs prefabs { get { return instance.m_prefabs; } }

        public static Overview_Shaders shaders { get { return instance.m_shaders; } }

        public static Overview_Textures textures { get { return instance.m_textures; } }

        public static Overview_Materials materials { get { return instance.m_materials; } }
}

/// <summary>
/// References that are dependend on the scene and reef. 
/// All public properties should be accessed via properties and not directly over the instance of OverviewReferences.
/// More properties can be added with
/// – Overview_Prefabs
/// – Overview_Materials
/// – Overview_Shaders
/// – Overview_Textures
/// </summary>
[Serializable]
public class Overview_Refs {
    /// <summary>
    /// Serialized groups of inspector references for the overview scene. Fields without a
    /// SerializeField are left unset unless they are public.
    /// </summary>
    [Header("Game")]
    public Canvas m_worldUiCanvas;

    [Header("Camera Controllers")]
    [SerializeField]
    GameObject m_perspectiveCameraController;
    [SerializeField]
    GameObject m_topDownCameraController;
    [SerializeField]
    GameObject m_divemodeCameraController;

    [Header("UI")]
    [SerializeField]
    UI_OverviewController m_UI_OverviewController;
    [SerializeField]
    UI_DivemodeController m_UI_DivemodeController;
    [SerializeField]
    GameObject m_UI_JoysticksGO;
    [SerializeField]
    GameObject m_divemodeLight;
    [SerializeField]
    OverviewTabs m_overviewTabs;
    [SerializeField]
    UI_Gallery m_UI_Gallery;
    [SerializeField]
    UI_LoadingScreen m_UI_LoadingScreen;
    [SerializeField]
    Transform m_visualizationToggle;
    [SerializeField]
    GameObject m_UI_InfoSection_GameObject;
    [SerializeField]
    UI_Planmode m_ui_planmode;
    [SerializeField]
    DiveMapImage_Renderer m_divemapImageRenderer;
    [SerializeField]
    GameObject m_bookYourDiveButtonAqaba;
    [SerializeField]
    GameObject m_moreInfoButtonInDivesiteInfoPanel;
    [SerializeField]
    GameObject m_visitY40ButtonGO;

    /// <summary>
    /// Read-only accessors, so scripts cannot reassign references that were set in the inspector.
    /// </summary>
    public GameObject perspectiveCameraController {
        get { return m_perspectiveCameraController; }
    }

    public GameObject topDownCameraController {
        get { return m_topDownCameraController; }
    }

    public GameObject divemodeCameraController {
        get { return m_divemodeCameraController; }
    }

    public UI_OverviewController UI_OverviewController {
        get { return m_UI_OverviewController; }
    }

    public UI_DivemodeController UI_DivemodeController {
        get { return m_UI_DivemodeController; }
    }

    public GameObject UI_JoysticksGO {
        get { return m_UI_JoysticksGO; }
    }

    public GameObject divemodeLight {
        get { return m_divemodeLight; }
    }

    public OverviewTabs overviewTabs {
        get { return m_overviewTabs; }
    }

    public UI_Gallery UI_Gallery {
        get { return m_UI_Gallery; }
    }

    public UI_LoadingScreen UI_LoadingScreen {
        get { return m_UI_LoadingScreen; }
    }

    public Transform visualizationToggle {
        get { return m_visualizationToggle; }
    }

    public GameObject UI_InfoSection_GameObject {
        get { return m_UI_InfoSection_GameObject; }
    }

    public UI_Planmode ui_planmode {
        get { return m_ui_planmode; }
    }

    public DiveMapImage_Renderer divemapImageRenderer {
        get { return m_divemapImageRenderer; }
    }

    public GameObject bookYourDiveButtonAqaba
    {
        get { return m_bookYourDiveButtonAqaba; }
    }

    public GameObject moreInfoButtonInDivesiteInfoPanel
    {
        get { return m_moreInfoButtonInDivesiteInfoPanel; }
    }

    public GameObject visitY40ButtonGO
    {
        get { return m_visitY40ButtonGO; }
    }
}

/// <summary>
/// References to prefabs that should be instantiated over the course of the app 
/// (as opposed to instantiating via the inspector at start or instantiate in the predecessor scene).
/// All public properties should be accessed via properties and not directly over the instance of OverviewReferences.
/// </summary>
[Serializable]
public class Overview_Prefabs {
    /// <summary>
    /// The public fields here are set in the inspector and can be read directly. The private fields
    /// go through properties.
    /// </summary>
    public GameObject m_hotspotPrefab;
    public GameObject m_tourPrefab;
    [SerializeField]
    GameObject m_depthMarkerPrefab;
    public Transform m_depthLabel;
    public Mesh m_tourCone;
    [SerializeField]
    Transform m_safetyStop;
    public ReefData m_reefData;


    public GameObject depthMarkerPrefab
    {
        get { return m_depthMarkerPrefab; }
    }

    public Transform safetyStop
    {
        get { return m_safetyStop; }
    }
}

/// <summary>
/// References to materials that should be instantiated over the course of the app
/// (as opposed to instantiating via the inspector at start or instantiate in the predecessor scene).
/// All public properties should be accessed via properties and not directly over the instance of OverviewReferences.
/// </summary>
[Serializable]
public class Overview_Materials {
    [SerializeField]
    Material m_simpleWaterMaterial;
    [SerializeField]
    Material m_simpleWater_Back_Material;

    public Material simpleWaterMaterial
    {
        get { return m_simpleWaterMaterial; }
    }

    public Material simpleWater_Back_Material
    {
        get { return m_simpleWater_Back_Material; }
    }
}


/// <summary>
/// References to shaders that should be instantiated over the course of the app
/// (as opposed to instantiating via the inspector at start or instantiate in the predecessor scene).
/// All public properties should be accessed via properties and not directly over the instance of OverviewReferences.
/// </summary>
[Serializable]
public class Overview_Shaders {
    /// <summary>
    /// The shader packages are exposed as the stored array, not a copy, so callers could change its
    /// elements.
    /// </summary>
    public Shader m_tourConeShader;
    public Shader m_tourShader;
    public Shader m_tourShaderForDepth;
    public Shader m_hotspotLabelShader;
    [SerializeField]
    ShaderPackage[] m_shaderpackages;

    public ShaderPackage[] shaderPackages {
        get { return m_shaderpackages; }
    }
}

