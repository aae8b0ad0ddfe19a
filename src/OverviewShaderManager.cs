/**
 * SETUP:
 * Attach to the overview scene, inside the Overview GameObject.
 */

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton for the overview scene that swaps the shaders on the medium-res reef renderers between
/// terrain, depth and greyscale variants in 2D (ortho) or 3D form. It also keeps the `_MaxDepth`
/// shader value, the tour ramp textures and the depth marker text colours in step with the chosen
/// mode. In greyscale mode it recolours renderers tagged "Highlight" and can restore them
/// afterwards.
/// </summary>
public class OverviewShaderManager : MonoBehaviour
{
    /// <summary>
    /// Selects which variant `switchShaders` assigns. The last applied value is kept in
    /// `m_shaderState`, so a 2D/3D toggle can reapply the same mode with the other projection.
    /// </summary>
    public enum ShaderState
    {
        TERRAIN = 0,
        DEPTH,
        GREYSCALE
    }

    /// <summary>
    /// Read by the two depth marker colour methods. The `BASED_ON_DEPTH` values act differently in
    /// each: the depth shader method leaves them unchanged outside its black bands, while the
    /// general scheme turns them plain black or white.
    /// </summary>
    public enum DepthMarkerColorMode
    {
        BASED_ON_DEPTH_BLACK = 0,
        BASED_ON_DEPTH_WHITE,
        ALL_BLACK,
        ALL_WHITE
    }

    /// <summary>
    /// Captured in `Awake` from `m_maxDepth`'s initializer (100). It is then the upper clamp bound
    /// for the reef's start depth, and a tenth of it is the lower bound.
    /// </summary>
    private float m_initialMaxDepth = 0;
    private ShaderState m_shaderState;
    [SerializeField]
    private DepthMarkerColorMode m_depthMarkersColorMode = DepthMarkerColorMode.BASED_ON_DEPTH_WHITE;
    /// <summary>
    /// Applied globally to `QualitySettings` in `Awake`.
    /// </summary>
    int m_pixelLightCountMobile = 2;

    /// <summary>
    /// `m_startMaxDepth` keeps its default of 50 until `onSceneInitialized` replaces it with the
    /// clamped reef setting. It is also the divisor used to normalise depth marker heights.
    /// </summary>
    private float m_startMaxDepth = 50, m_maxDepth = 100;

    public float startMaxDepth { get { return m_startMaxDepth; } }
    /// <summary>
    /// Setting this pushes the value to the reef and tour materials through `updateMaxDepth`.
    /// Writing `m_maxDepth` directly changes only what later shader switches use.
    /// </summary>
    public float maxDepth {
        get {
            return m_maxDepth;
        }
        set {
            m_maxDepth = value;
            updateMaxDepth(m_maxDepth);
        }
    }
    public float initialMaxDepth
    {
        get { return m_initialMaxDepth; }
    }
    public ShaderState shaderState { get { return m_shaderState; } }

    #region Singleton
    public static OverviewShaderManager instance
    {
        get { return SingletonBehaviour<OverviewShaderManager>.instance; }
    }
    #endregion

    #region MonoBehaviour Functions

    /// <summary>
    /// Registers the singleton so `instance` resolves. The order matters: the initial depth must be
    /// read before `m_maxDepth` is overwritten. After `Awake`, `initialMaxDepth` is 100 and
    /// `maxDepth` is 50.
    /// </summary>
    void Awake()
    {
        SingletonBehaviour<OverviewShaderManager>.instance = this;
        m_initialMaxDepth = m_maxDepth;
        m_maxDepth = m_startMaxDepth;
        QualitySettings.pixelLightCount = m_pixelLightCountMobile;
    }

    void OnEnable()
    {
        // Each registration here is mirrored in `OnDisable` with the same name and handler, so the
        // component stops receiving these events while disabled.
        EventManager.instance.register<bool>("OnToggle_3D_2D_view", onToggle_3D_2D_view);
        EventManager.instance.register("OnDepthVisButtonClick", onDepthVisButtonClick);
        EventManager.instance.register("OnTerrainVisButtonClick", onTerrainVisButtonClick);
        EventManager.instance.register("OnGreyVisButtonClick", onGreyVisButtonClick);

        EventManager.instance.register("OnSceneInitialized", onSceneInitialized);
    }

    void OnDisable()
    {
        EventManager.instance.unregister<bool>("OnToggle_3D_2D_view", onToggle_3D_2D_view);
        EventManager.instance.unregister("OnDepthVisButtonClick", onDepthVisButtonClick);
        EventManager.instance.unregister("OnTerrainVisButtonClick", onTerrainVisButtonClick);
        EventManager.instance.unregister("OnGreyVisButtonClick", onGreyVisButtonClick);

        EventManager.instance.unregister("OnSceneInitialized", onSceneInitialized);
    }

    // Use this for initialization
    void Start()
    {
    }

    #endregion

    #region Eventsystem
    /// <summary>
    /// Is triggered when the scene is loaded.
    /// </summary>
    void onSceneInitialized()
    {
        // Sets the caustics texture scale on every medium-res material that has caustics and both
        // detail tiling properties. Accessing `materials` yields per-renderer material instances,
        // so only these renderers are affected.
        MeshRenderer[] renderer = OverviewSceneIndex.instance.m_mediumres.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < renderer.Length; i++)
        {
            for (int j = 0; j < renderer[i].materials.Length; j++)
            {
                Material mat = renderer[i].materials[j];
                if (mat.HasProperty("_CausticsTex") && mat.HasProperty("_Tiling_Detail_2_x") && mat.HasProperty("_Tiling_Detail_2_y"))
                {
                    // Caustics tile at a fifth of the detail tiling. For example, detail tiling
                    // (10, 20) gives a caustics scale of (2, 4).
                    Vector2 newTiling = new Vector2(mat.GetFloat("_Tiling_Detail_2_x"), mat.GetFloat("_Tiling_Detail_2_y")) * 0.2f;
                    mat.SetTextureScale("_CausticsTex", newTiling);
                }
            }
        }
        
        // Example with `initialMaxDepth` 100, which allows the range 10 to 100: a reef setting of
        // 5 becomes 10, 150 becomes 100, and 60 stays 60.
        m_startMaxDepth = Mathf.Clamp(ReefInfo.instance.m_reef.graphicSettings.depthShaderStartMaxDepth, m_initialMaxDepth / 10, m_initialMaxDepth);
        m_maxDepth = m_startMaxDepth;
        // Called explicitly because assigning the field bypasses the `maxDepth` setter that would
        // push the value to the materials.
        updateMaxDepth(m_maxDepth);

        // The water darkening range is set as global shader values, so every shader reading these
        // properties gets them without per-material work.
        Shader.SetGlobalFloat("_StartDarkeningWater", ReefInfo.instance.m_reef.graphicSettings.startDarkeningWater);
        Shader.SetGlobalFloat("_EndDarkeningWater", ReefInfo.instance.m_reef.graphicSettings.endDarkeningWater);

        // The choice of start visualization is deferred to a coroutine, which waits until the end
        // of the frame.
        StartCoroutine(initStartVisualization());
    }
    /// <summary>
    /// Picks the start visualization of the first region whose id matches the loaded region scene
    /// or the custom app id. It falls back to SIM when the region list is missing or nothing
    /// matches. It then applies terrain shaders and turns on the matching UI toggle.
    /// </summary>
    public IEnumerator initStartVisualization()
    {
        yield return new WaitForEndOfFrame();
        ShaderVisualizationState shaderVisualization = ShaderVisualizationState.SIM;

        if (ReefLoader.instance.RegionList != null && ReefLoader.instance.RegionList.regions != null)
        {
            for (int i = 0; i < ReefLoader.instance.RegionList.regions.Count; i++)
            {
                var region = ReefLoader.instance.RegionList.regions[i];
                if (region.info.id == AppInfo.instance.currentLoadedRegionScene || region.info.id == AppInfo.instance.customAppId)
                {
                    // The `break` makes the first matching region win if several ids match.
                    shaderVisualization = ReefLoader.instance.RegionList.regions[i].startVisualization;
                    break;
                }
            }
        }
        Debug.Log("Start Vis: " + shaderVisualization);
        // Terrain shaders are applied whatever the choice. Running it here makes `switchShaders`
        // register the medium-res renderers while they still carry their terrain shaders, which is
        // the only state in which it recognises them.
        applyTerrainVisualization();
        

        // A value not covered by these cases turns on no toggle.
        switch (shaderVisualization)
        {
            case ShaderVisualizationState.SIM: OverviewReferences.refs.UI_OverviewController.waterToggle.isOn = true; break;
            case ShaderVisualizationState.TEX: OverviewReferences.refs.UI_OverviewController.terrainToggle.isOn = true; break;
            case ShaderVisualizationState.DEPTH: OverviewReferences.refs.UI_OverviewController.depthToggle.isOn = true; break;
            case ShaderVisualizationState.GREY: OverviewReferences.refs.UI_OverviewController.greyToggle.isOn = true; break;
        }
        
    }
    /// <summary>
    /// Switches the viusalization shader.
    /// </summary>
    public void applyVisualization(ShaderState vis)
    {
        // Uses the current camera projection. Greyscale turns the highlight recolouring on; any
        // other state restores the cached originals.
        applyVisualizationShaders(vis, MainCameraManager.instance.cameraState == MainCameraManager.State.VIEW_2D);
        if (vis == ShaderState.GREYSCALE)
        {
            togglePropsVisualization(true);
        }
        else
        {
            togglePropsVisualization(false);
        }
    }

    /// <summary>
    /// Switches the viusalization shader to terrain shader and changes the environmental materials to standard shader that is required for the 3D-texture-visualization.
    /// </summary>
    void applyTerrainVisualization()
    {
        // Does nothing when the medium-res root is missing, including not restoring highlighted
        // props.
        if (OverviewSceneIndex.instance.m_mediumres != null)
        {
            applyVisualizationShaders(ShaderState.TERRAIN, MainCameraManager.instance.cameraState == MainCameraManager.State.VIEW_2D);
            togglePropsVisualization(false);
        }
    }

    /// <summary>
    /// Switches the viusalization shader to depth shader and changes the environmental materials to standard shader that is required for the texture-visualization.
    /// </summary>
    void applyDepthVisualization()
    {
        if (OverviewSceneIndex.instance.m_mediumres != null)
        {
            applyVisualizationShaders(ShaderState.DEPTH, MainCameraManager.instance.cameraState == MainCameraManager.State.VIEW_2D);
            togglePropsVisualization(false);
        }
    }

    /// <summary>
    /// Switches the viusalization shader to greyscale and changes the environmental materials to standard shader that is required for the texture-visualization.
    /// </summary>
    void applyGreyscaleVisualization()
    {
        if (OverviewSceneIndex.instance.m_mediumres != null)
        {
            applyVisualizationShaders(ShaderState.GREYSCALE, MainCameraManager.instance.cameraState == MainCameraManager.State.VIEW_2D);
            togglePropsVisualization(true);
        }
    }

    /// <summary>
    /// Is triggered when the button in the UI is clicked.
    /// </summary>
    void onTerrainVisButtonClick()
    {
        // Order of steps: switch the shaders, re-enable the tour ramp textures, then colour the
        // markers from the configured mode.
        applyTerrainVisualization();
        enableToursRampTex();
        applyDepthMarkersColorScheme();
    }
    /// <summary>
    /// Is triggered when the button in the UI is clicked.
    /// </summary>
    void onDepthVisButtonClick()
    {
        // Depth mode is the only path that disables the tour ramp textures and colours markers by
        // their height.
        applyDepthVisualization();
        disableTourRampTex();
        applyDepthMarkerColorsForDepthShader();
    }
    /// <summary>
    /// Is triggered when the button in the UI is clicked.
    /// </summary>
    public void onGreyVisButtonClick()
    {
        applyGreyscaleVisualization();
        enableToursRampTex();
        applyDepthMarkersColorScheme();
    }

    /// <summary>
    /// For other shader we need to enable the ramp texture. This is needed for bakedUnlit.
    /// </summary>
    void enableToursRampTex() {
        // Applies to every `TourController` anywhere under the tours root.
        TourController[] tour = OverviewSceneIndex.instance.m_tours.GetComponentsInChildren<TourController>();
        for (int i = 0; i < tour.Length; i++)
        {
            tour[i].enableRampTex();
        }
    }
    /// <summary>
    /// For the depth shader, we need to disable the map texture. 
    /// </summary>
    void disableTourRampTex()
    {
        TourController[] tour = OverviewSceneIndex.instance.m_tours.GetComponentsInChildren<TourController>();
        for (int i = 0; i < tour.Length; i++)
        {
            tour[i].disableRampTex();
        }
    }
    /// <summary>
    /// For the depth shader, we need to use white or black text.
    /// </summary>
    void applyDepthMarkerColorsForDepthShader() {
        // Normalised depth is `-y / m_startMaxDepth`, so later changes through the `maxDepth`
        // setter do not move the bands. With `m_startMaxDepth` 50: y = -5 gives 0.1, which is
        // black; y = -25 gives 0.5, which is black; y = -40 gives 0.8, which follows the mode.
        // Values of exactly 0.15, 0.45 or 0.65 fall to the mode branch. Markers above zero give
        // negative values and turn black.
        for (int i = 0; i < OverviewSceneIndex.instance.m_depthMarkerObjects.Count; i++)
        {
            TextMesh[] textMesh = OverviewSceneIndex.instance.m_depthMarkerObjects[i].GetComponentsInChildren<TextMesh>();
            float normalDepth = (-OverviewSceneIndex.instance.m_depthMarkerObjects[i].transform.position.y) / m_startMaxDepth;
            if (normalDepth < 0.15f || (normalDepth> 0.45f && normalDepth < 0.65f)) {
                for (int j = 0; j < textMesh.Length; j++)
                {
                    textMesh[j].color = Color.black;
                }
            }
            else {
                for (int j = 0; j < textMesh.Length; j++)
                {
                    // Outside the black bands, the `BASED_ON_DEPTH` modes leave the text colour as
                    // it already was.
                    if (m_depthMarkersColorMode == DepthMarkerColorMode.ALL_BLACK)
                    {
                        textMesh[j].color = Color.black;
                    }
                    else if (m_depthMarkersColorMode == DepthMarkerColorMode.ALL_WHITE)
                    {
                        textMesh[j].color = Color.white;
                    }
                }
            }
        }
    }
    void applyDepthMarkersColorScheme()
    {
        for (int i = 0; i < OverviewSceneIndex.instance.m_depthMarkerObjects.Count; i++)
        {
            TextMesh[] textMesh = OverviewSceneIndex.instance.m_depthMarkerObjects[i].GetComponentsInChildren<TextMesh>();
            for (int j = 0; j < textMesh.Length; j++)
            {
                // Outside depth mode, each `BASED_ON_DEPTH` mode reduces to its plain colour.
                if (m_depthMarkersColorMode == DepthMarkerColorMode.ALL_BLACK || m_depthMarkersColorMode == DepthMarkerColorMode.BASED_ON_DEPTH_BLACK)
                {
                    textMesh[j].color = Color.black;
                }
                else if (m_depthMarkersColorMode == DepthMarkerColorMode.ALL_WHITE || m_depthMarkersColorMode == DepthMarkerColorMode.BASED_ON_DEPTH_WHITE)
                {
                    textMesh[j].color = Color.white;
                }
            }
        }
    }

    /// <summary>
    /// Switches the props shader to standard shader that changes the visibility of the props.
    /// </summary>
    private Dictionary<Material, PropsCache> m_cachedProps = new Dictionary<Material, PropsCache>();
    /// <summary>
    /// Original colour and textures per material instance. Filled when the greyscale highlight is
    /// applied; written back and emptied when it is turned off. `m_cachedProps` does the same for
    /// single-texture materials.
    /// </summary>
    private Dictionary<Material, WrecksCache> m_cachedWrecks = new Dictionary<Material, WrecksCache>();

    /// <summary>
    /// Original state of materials with three main textures, which is enough to undo the highlight.
    /// </summary>
    private class WrecksCache
    {
        public Color originalColor;
        public Texture originalMainTexture_1;
        public Texture originalMainTexture_2;
        public Texture originalMainTexture_3;

        public WrecksCache(Color orgCol, Texture orgMainTex_1, Texture orgMainTex_2, Texture orgMainTex_3)
        {
            originalColor = orgCol;
            originalMainTexture_1 = orgMainTex_1;
            originalMainTexture_2 = orgMainTex_2;
            originalMainTexture_3 = orgMainTex_3;
        }
    }
    /// <summary>
    /// Original state of materials with one main texture, which is enough to undo the highlight.
    /// </summary>
    private class PropsCache
    {
        public Color originalColor;
        public Texture originalMainTexture;

        public PropsCache(Color orgCol, Texture orgMainTex)
        {
            originalColor = orgCol;
            originalMainTexture = orgMainTex;
        }
    }
    /// <summary>
    /// With `true`, it scans renderers tagged "Highlight" under the props and medium-res roots and
    /// caches each material's originals. It then sets the highlight colour and clears the textures
    /// on all cached materials. With `false`, it writes the originals back and empties both caches.
    /// A material with `_Color` and all three `_MainTex_N` goes to the wrecks cache; otherwise one
    /// with `_Color` and `_MainTex` goes to the props cache; any other material is ignored.
    /// </summary>
    private void togglePropsVisualization(bool applyPropsVis)
    {
        if (applyPropsVis)
        {
            //change props material and texture
            if (OverviewSceneIndex.instance.m_props != null)
            {
                MeshRenderer[] renderer = OverviewSceneIndex.instance.m_props.GetComponentsInChildren<MeshRenderer>();
                for (int i = 0; i < renderer.Length; i++)
                {
                    if (renderer[i].tag == "Highlight")
                    {
                        for (int j = 0; j < renderer[i].materials.Length; j++)
                        {
                            if (renderer[i].materials[j].HasProperty("_Color") && renderer[i].materials[j].HasProperty("_MainTex_1") && renderer[i].materials[j].HasProperty("_MainTex_2") && renderer[i].materials[j].HasProperty("_MainTex_3"))
                            {
                                // Only the first capture is kept. A repeated apply, such as a
                                // 2D/3D toggle while in greyscale, would otherwise record the
                                // highlight colour and null textures as the originals.
                                if (!m_cachedWrecks.ContainsKey(renderer[i].materials[j]))
                                {
                                    m_cachedWrecks.Add(renderer[i].materials[j], new WrecksCache(renderer[i].materials[j].GetColor("_Color"), renderer[i].materials[j].GetTexture("_MainTex_1"), renderer[i].materials[j].GetTexture("_MainTex_2"), renderer[i].materials[j].GetTexture("_MainTex_3")));
                                }
                            }
                            else if (renderer[i].materials[j].HasProperty("_Color") && renderer[i].materials[j].HasProperty("_MainTex"))
                            {
                                if (!m_cachedProps.ContainsKey(renderer[i].materials[j]))
                                {
                                    m_cachedProps.Add(renderer[i].materials[j], new PropsCache(renderer[i].materials[j].GetColor("_Color"), renderer[i].materials[j].GetTexture("_MainTex")));
                                }
                            }
                        }
                    }
                }
            }
            {
                MeshRenderer[] renderer = OverviewSceneIndex.instance.m_mediumres.GetComponentsInChildren<MeshRenderer>();
                for (int i = 0; i < renderer.Length; i++)
                {
                    if (renderer[i].tag == "Highlight")
                    {
                        // Switches this highlighted renderer's subtree back to the terrain
                        // variant. This overrides the greyscale shader just assigned by
                        // `applyVisualizationShaders`, before its materials are cached and
                        // recoloured.
                        switchShaders(renderer[i].transform, ShaderState.TERRAIN, MainCameraManager.instance.cameraState == MainCameraManager.State.VIEW_2D);
                        for (int j = 0; j < renderer[i].materials.Length; j++)
                        {
                            if (renderer[i].materials[j].HasProperty("_Color") && renderer[i].materials[j].HasProperty("_MainTex_1") && renderer[i].materials[j].HasProperty("_MainTex_2") && renderer[i].materials[j].HasProperty("_MainTex_3"))
                            {
                                if (!m_cachedWrecks.ContainsKey(renderer[i].materials[j]))
                                {
                                    m_cachedWrecks.Add(renderer[i].materials[j], new WrecksCache(renderer[i].materials[j].GetColor("_Color"), renderer[i].materials[j].GetTexture("_MainTex_1"), renderer[i].materials[j].GetTexture("_MainTex_2"), renderer[i].materials[j].GetTexture("_MainTex_3")));
                                }
                            }
                            else if (renderer[i].materials[j].HasProperty("_Color") && renderer[i].materials[j].HasProperty("_MainTex"))
                            {
                                if (!m_cachedProps.ContainsKey(renderer[i].materials[j]))
                                {
                                    m_cachedProps.Add(renderer[i].materials[j], new PropsCache(renderer[i].materials[j].GetColor("_Color"), renderer[i].materials[j].GetTexture("_MainTex")));
                                }
                            }
                        }
                    }
                }
            }

            // RGB 6, 82, 172 out of 255.
            Color highlightColor = new Color(6.0f / 255.0f, 82.0f / 255.0f, 172.0f / 255.0f);

            foreach(KeyValuePair<Material, PropsCache> entry in m_cachedProps) {
                entry.Key.SetColor("_Color", highlightColor);
                // A null texture leaves only the flat highlight colour visible.
                entry.Key.SetTexture("_MainTex", null);
            }
            foreach (KeyValuePair<Material, WrecksCache> entry in m_cachedWrecks)
            {
                entry.Key.SetColor("_Color", highlightColor);
                entry.Key.SetTexture("_MainTex_1", null);
                entry.Key.SetTexture("_MainTex_2", null);
                entry.Key.SetTexture("_MainTex_3", null);
            }
        }
        else
        {
            foreach (KeyValuePair<Material, PropsCache> entry in m_cachedProps)
            {
                entry.Key.SetColor("_Color", entry.Value.originalColor);
                entry.Key.SetTexture("_MainTex", entry.Value.originalMainTexture);
            }
            foreach (KeyValuePair<Material, WrecksCache> entry in m_cachedWrecks)
            {
                entry.Key.SetColor("_Color", entry.Value.originalColor);
                entry.Key.SetTexture("_MainTex_1", entry.Value.originalMainTexture_1);
                entry.Key.SetTexture("_MainTex_2", entry.Value.originalMainTexture_2);
                entry.Key.SetTexture("_MainTex_3", entry.Value.originalMainTexture_3);
            }
            // Emptied so the next apply captures fresh originals instead of reusing stale ones.
            m_cachedProps.Clear();
            m_cachedWrecks.Clear();
        }
    }

    /// <summary>
    /// Switches the shaders for a timeline-preview.
    /// </summary>
    /// <param name="nextShaderState"></param>
    /// <param name="is2DView"></param>
    private void applyVisualizationShaders(ShaderState nextShaderState, bool is2DView)
    {
        // The state is stored after switching so `onToggle_3D_2D_view` can reapply it.
        switchShaders(OverviewSceneIndex.instance.m_mediumres, nextShaderState, is2DView);
        m_shaderState = nextShaderState;
    }
    void onToggle_3D_2D_view(bool is_2D_view)
    {
        // Reapplies the stored state with the new projection. In greyscale, this assigns greyscale
        // shaders to the highlighted renderers again, so the highlight override has to run once
        // more. The caches already hold the originals, so nothing is recaptured.
        applyVisualizationShaders(m_shaderState, is_2D_view);
        if (m_shaderState == ShaderState.GREYSCALE)
        {
            togglePropsVisualization(true);
        }
    }
    //caching
    Dictionary<MeshRenderer, ShaderPackage> m_cachedRenderers = new Dictionary<MeshRenderer, ShaderPackage>();
    /// <summary>
    /// In the first pass, any renderer not yet cached is registered when its first material's
    /// shader name equals a package's terrain shader. So a renderer is only recognised while it is
    /// on its terrain shader; others are re-checked on each call. In the second pass, every
    /// material of each cached renderer under `root` gets the variant for the given state and
    /// projection.
    /// </summary>
    private void switchShaders(Transform root, ShaderState nextShaderState, bool is2DView)
    {
        if (root == null)
        {
            return;
        }
        MeshRenderer[] renderer = root.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer re in renderer)
        {
            if (!m_cachedRenderers.ContainsKey(re))
            {
                //blocker objects are marked with mblock in their name
                if (re.name.Contains("mblock"))
                    continue;

                for(int s=0; s<OverviewReferences.shaders.shaderPackages.Length; s++)
                {
                    ShaderPackage pack = OverviewReferences.shaders.shaderPackages[s];
                    if (re.material.shader.name == pack.terrainShader.name)
                    {
                        m_cachedRenderers.Add(re, pack);

                        // Reef-level remapping. Example: with three packages and a mapping of
                        // `fromPackage` 0 to `toPackage` 2, a renderer matched to package 0 is
                        // cached with package 2. A `toPackage` index out of range is ignored. The
                        // `break` leaves only the inner loop, so a later replacement entry that
                        // also matches overwrites the result.
                        if (ReefLoader.instance.Reef.mapSettings.shaderPackageReplacements != null && ReefLoader.instance.Reef.mapSettings.shaderPackageReplacements.Length > 0)
                        {
                            for (int z = 0; z < ReefLoader.instance.Reef.mapSettings.shaderPackageReplacements.Length; z++)
                            {
                                if (ReefLoader.instance.Reef.mapSettings.shaderPackageReplacements[z].shaderMapping != null)
                                {
                                    for (int d = 0; d < ReefLoader.instance.Reef.mapSettings.shaderPackageReplacements[z].shaderMapping.Length; d++)
                                    {
                                        if (OverviewReferences.shaders.shaderPackages[ReefLoader.instance.Reef.mapSettings.shaderPackageReplacements[z].shaderMapping[d].fromPackage] == pack)
                                        {
                                            if (OverviewReferences.shaders.shaderPackages.Length > ReefLoader.instance.Reef.mapSettings.shaderPackageReplacements[z].shaderMapping[d].toPackage)
                                            {
                                                m_cachedRenderers[re] = OverviewReferences.shaders.shaderPackages[ReefLoader.instance.Reef.mapSettings.shaderPackageReplacements[z].shaderMapping[d].toPackage];
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // The cache holds renderers from every root passed in so far. The linear search limits the
        // switch to those found under this call's `root`.
        foreach(KeyValuePair<MeshRenderer, ShaderPackage> entry in m_cachedRenderers)
        {
            bool itemFound = false;

            for (int u=0; u<renderer.Length; u++)
            {
                if (renderer[u] == entry.Key)
                {
                    itemFound = true;
                    break;
                }
            }

            if (!itemFound)
                continue;

            // Depth also sets the ramp texture and `_MaxDepth`, and greyscale sets `_MaxDepth`,
            // both taken from `m_maxDepth` at the time of the switch. Terrain leaves both
            // untouched. The `default` branch falls back to terrain for any value outside the
            // three named states.
            for (int i = 0; i < entry.Key.materials.Length; i++)
            {
                if (is2DView)
                {
                    switch (nextShaderState)
                    {
                        case ShaderState.DEPTH:
                            entry.Key.materials[i].shader = entry.Value.depthOrthoShader;
                            entry.Key.materials[i].SetTexture("_Ramp", OverviewReferences.textures.depthRamp);
                            entry.Key.materials[i].SetFloat("_MaxDepth", m_maxDepth);
                            break;
                        case ShaderState.GREYSCALE:
                            entry.Key.materials[i].shader = entry.Value.greyscaleOrthoShader;
                            entry.Key.materials[i].SetFloat("_MaxDepth", m_maxDepth);
                            break;
                        case ShaderState.TERRAIN:
                            entry.Key.materials[i].shader = entry.Value.terrainOrthoShader;
                            break;
                        default:
                            entry.Key.materials[i].shader = entry.Value.terrainOrthoShader;
                            break;
                    }
                }
                else
                {
                    switch (nextShaderState)
                    {
                        case ShaderState.DEPTH:
                            entry.Key.materials[i].shader = entry.Value.depthShader;
                            entry.Key.materials[i].SetTexture("_Ramp", OverviewReferences.textures.depthRamp);
                            entry.Key.materials[i].SetFloat("_MaxDepth", m_maxDepth);
                            break;
                        case ShaderState.GREYSCALE:
                            entry.Key.materials[i].shader = entry.Value.greyscaleShader;
                            entry.Key.materials[i].SetFloat("_MaxDepth", m_maxDepth);
                            break;
                        case ShaderState.TERRAIN:
                            entry.Key.materials[i].shader = entry.Value.terrainShader;
                            break;
                        default:
                            entry.Key.materials[i].shader = entry.Value.terrainShader;
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Changes the max depth of the depth shader.
    /// </summary>
    private void updateMaxDepth(float _maxDepth)
    {
        //sets the max depth on Materials in the reef
        setMaxDepth(OverviewSceneIndex.instance.m_mediumres, _maxDepth);

        //sets the max depth on Materials in the tours
        Renderer[] tourRenderers = OverviewSceneIndex.instance.m_tours.GetComponentsInChildren<Renderer>();
        Debug.Log(tourRenderers.Length);
        // Unlike `setMaxDepth`, this sets `_MaxDepth` on every tour material regardless of its
        // shader.
        for(int i=0; i<tourRenderers.Length; i++) {
            for (int j = 0; j < tourRenderers[i].materials.Length; j++)
            {
                tourRenderers[i].materials[j].SetFloat("_MaxDepth", _maxDepth);
            }
        }
    }
    /// <summary>
    /// Only materials whose current shader is one of the six variants of any package get
    /// `_MaxDepth`; other materials keep their value. A null root is skipped.
    /// </summary>
    void setMaxDepth(Transform root, float _maxDepth)
    {
        if (root == null)
        {
            return;
        }
        MeshRenderer[] renderer = root.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < renderer.Length; i++)
        {
            MeshRenderer re = renderer[i];
            Material[] mats = re.materials;
            for(int j=0; j<mats.Length; j++) {
                //only change the property, if the shader is in the list of the overview reference shaders.
                bool shaderValid = false;
                for (int s = 0; s < OverviewReferences.shaders.shaderPackages.Length; s++)
                {
                    // This compares shader objects, whereas `switchShaders` matches on shader
                    // names.
                    if (mats[j].shader == OverviewReferences.shaders.shaderPackages[s].depthOrthoShader || mats[j].shader == OverviewReferences.shaders.shaderPackages[s].depthShader || mats[j].shader == OverviewReferences.shaders.shaderPackages[s].greyscaleOrthoShader || mats[j].shader == OverviewReferences.shaders.shaderPackages[s].greyscaleShader || mats[j].shader == OverviewReferences.shaders.shaderPackages[s].terrainOrthoShader || mats[j].shader == OverviewReferences.shaders.shaderPackages[s].terrainShader)
                    {
                        shaderValid = true;
                        break;
                    }
                }
                if(shaderValid) {
                    mats[j].SetFloat("_MaxDepth", _maxDepth);
                }
            }
        }
    }

    #endregion
}
