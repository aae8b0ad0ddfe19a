/*
 * Turns the camera it sits on into an underwater view around a SimpleWater volume found in the
 * scene. It swaps the water's front and back objects and the fog as the camera crosses into the
 * volume. While the camera is over the volume's footprint, it renders into a temporary texture and
 * blits that back through a material built from the given shader. Water on or off is a static flag
 * shared by every instance, set through the OnToggleWater event and reset to on when destroyed.
 * Update, the render hooks and onToggleWater return early until OnSceneInitialized has found the
 * water.
 */
using UnityEngine;

public class WaterLook : MonoBehaviour {

    [SerializeField]
    private Shader m_waterLookShader;
    private Material m_waterLookMaterial;
    /// <summary>
    /// Update changes it only on transitions into or out of the volume.
    /// </summary>
    private int m_currentWaterState; //0 means back, 1 means front

    private Color m_waterDepthFogColor = new Color(0.043f, 0.067f, 0.094f, 1); 
    private Color m_cameraDistFogColor = new Color(0.12f, 0.41f, 0.52f, 1);

    public Material waterLookMaterial {
        get { return m_waterLookMaterial; }
    }

    public Color waterDepthFogColor {
        get { return m_waterDepthFogColor; }
    }

    public Color cameraDistFogColor {
        get { return m_cameraDistFogColor; }
    }

    [SerializeField]
    private float m_waterZeroLine;

    private Camera m_thisCam;
    private Transform m_thisCamTransform;

    /// <summary>
    /// Setting also pushes the value to the post-process material, which exists once Awake has run.
    /// </summary>
    public float waterZeroLine {
        get { return m_waterZeroLine; }
        set {
            m_waterZeroLine = value;
            m_waterLookMaterial.SetFloat("_waterZeroLine", m_waterZeroLine);
        }
    }

    public static float WATERTOPCOLLISION_Y_OFFSET {
        get { return M_WATERTOPCOLLISION_Y_OFFSET; }
    }

    /// <summary>
    /// Height above the zero line up to which the camera still counts as diving.
    /// </summary>
    private static float M_WATERTOPCOLLISION_Y_OFFSET = 0.75f;
    private static bool M_IS_WATER_ON = true;

    public bool isWaterOn {
        get { return M_IS_WATER_ON; }
    }

    private bool m_isInsideWaterTrigger;
    public bool IsInsideWaterTrigger { get { return m_isInsideWaterTrigger; } }

    private Collider m_simpleWaterTrigger;
    private SimpleWater m_simpleWater;

    private void Awake() {
        m_thisCam = GetComponent<Camera>();
        m_thisCamTransform = transform;

        m_waterLookMaterial = new Material(m_waterLookShader);

        OnSceneInitialized(); //it is initialized off by-default. After scene initialization, it is turned on
    }

    private void Start () {
        
    }

    private bool m_is_enabled;

    private void OnEnable() {
        m_thisCam.enabled = true;

        // Reapplies the shared water flag on re-enable, but only once the water and both of its
        // objects are known.
        if(m_simpleWater != null && m_simpleWater.backGO != null && m_simpleWater.frontGO != null) {
            onToggleWater(M_IS_WATER_ON);
        }

        EventManager.instance.register<bool>("OnToggleWater", onToggleWater);
        EventManager.instance.register("OnSceneInitialized", OnSceneInitialized);
    }
    private void OnDisable() {
        m_thisCam.enabled = false;

        EventManager.instance.unregister<bool>("OnToggleWater", onToggleWater);
        EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
    }
    private void OnDestroy() {
        M_IS_WATER_ON = true;
        Destroy(m_waterLookMaterial);
        Destroy(m_postProcessRenderTexture2);
    }


    public bool isEnabled {
        get { return m_is_enabled; }
    }

    private void OnSceneInitialized() {
        m_simpleWater = FindObjectOfType<SimpleWater>();
        // Without water in the scene the component stays disabled, and every hook that checks
        // m_is_enabled does nothing.
        if(m_simpleWater == null) {
            m_is_enabled = false;
            return;
        }

        m_is_enabled = true;

        m_simpleWaterTrigger = m_simpleWater.GetComponent<Collider>();

        //*-INIT-*//
        m_simpleWater.gameObject.SetActive(true);

        m_isInsideWaterTrigger = isInsideWaterTrigger();
        onToggleWater(M_IS_WATER_ON);

        Shader.SetGlobalColor("_FogColor", m_waterDepthFogColor);
        RenderSettings.fogColor = m_cameraDistFogColor;

        // A visibility below 0.01, including an unset 0, falls back to 0.85.
        float visibilityVal = ReefInfo.instance.m_reef.graphicSettings.visibility;
        if(visibilityVal < 0.01f) visibilityVal = 0.85f;
        m_waterLookMaterial.SetFloat("_visibility", visibilityVal);

        RenderSettings.fogDensity = calculateDensity(visibilityVal);
        
    }

    /// <summary>
    /// Maps visibility 0..1 to fog density from 1 down to 0.013. The result equals 0.013 raised to
    /// visibility^1.6, so 0.85 gives 0.013^0.77 ≈ 0.035.
    /// </summary>
    private float calculateDensity(float visibility) {
        visibility = Mathf.Clamp(visibility, 0, 1);

        //arbitrary values picked for the good looking transition between visibility values

        float minVisibility = 1;
        float maxVisibility = 0.013f;
        float D = 1.6f;
        var Dp = 1 / D;

        {
            float A = Mathf.Pow(Mathf.Log(minVisibility / maxVisibility), Dp);
            return 1 / Mathf.Exp(Mathf.Pow(A * visibility, D));
        }
    }

    /// <summary>
    /// Darkening factor: 1 above the start depth, 0 past the end depth, and (1 - t)^4 between them.
    /// With start 10, end 50 and y = -30, t = 0.5 and the result is 0.0625.
    /// </summary>
    private float calculateDepthValue(float worldSpace_y_pos) {
        float positiveY_value = -worldSpace_y_pos;
        float Val_0_to_1 = 1 - Mathf.Min(Mathf.Max(positiveY_value - ReefInfo.instance.m_reef.graphicSettings.startDarkeningWater, 0) / (ReefInfo.instance.m_reef.graphicSettings.endDarkeningWater - ReefInfo.instance.m_reef.graphicSettings.startDarkeningWater), 1);
        return Mathf.Pow(Val_0_to_1, 4);
    }

    private void Update () {
        if(!m_is_enabled) {
            return;
        }

        //*-RESOLVING WATER--*//
        m_isInsideWaterTrigger = isInsideWaterTrigger();
        // On entry, switches to the back object and turns fog on, but only when the state says the
        // front is showing.
        if(M_IS_WATER_ON && m_isInsideWaterTrigger) {
            if(m_currentWaterState == 1) {
                m_simpleWater.frontGO.SetActive(false);
                m_simpleWater.backGO.SetActive(true);
                m_currentWaterState = 0;

                RenderSettings.fog = true;
            }

            float depthValue = calculateDepthValue(m_thisCamTransform.position.y);
        } 
        else if(M_IS_WATER_ON && m_currentWaterState == 0) {
            m_simpleWater.frontGO.SetActive(true);
            m_simpleWater.backGO.SetActive(false);
            m_currentWaterState = 1;

            RenderSettings.fog = false;
        }
    }

    private RenderTexture m_postProcessRenderTexture;
    private RenderTexture m_postProcessRenderTexture2;

    public RenderTexture postProcessRenderTexture {
        get {
            return m_postProcessRenderTexture;
        }
    }

    public RenderTexture postProcessRenderTexture2 {
        get {
            return m_postProcessRenderTexture2;
        }
    }

    private RenderTexture m_prevCamRT;
    private bool m_isInsideWaterTriggerWithoutTopConsideration;

    private void OnPreRender() {
        if(!m_is_enabled) {
            return;
        }

        // Keyed to the footprint test alone, so camera height does not decide whether the effect
        // renders.
        if(M_IS_WATER_ON && isInsideWaterTriggerWithoutTopConsideration()) {
            // A fresh temporary with a 24-bit depth buffer each frame, released in OnPostRender.
            // The second texture has no depth and is created once, at the screen size of that
            // moment.
            m_postProcessRenderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 24);
            if(m_postProcessRenderTexture2 == null) m_postProcessRenderTexture2 = new RenderTexture(Screen.width, Screen.height, 0);
            // Saves the camera's own target, possibly null for the screen, to restore and blit
            // into after rendering.
            m_prevCamRT = m_thisCam.targetTexture;
            m_thisCam.targetTexture = m_postProcessRenderTexture;
        }
    }

    private void OnPostRender() {
        if(!m_is_enabled) {
            return;
        }

        if(M_IS_WATER_ON && isInsideWaterTriggerWithoutTopConsideration()) { 
            m_thisCam.targetTexture = m_prevCamRT;

            float fov = m_thisCam.fieldOfView * 0.5f;
            // Half the near plane's height: a 60 degree field of view with a 0.3 near plane gives
            // tan 30° × 0.3 ≈ 0.173.
            float tanHalfFOV_nearZ = Mathf.Tan(fov * Mathf.Deg2Rad) * m_thisCam.nearClipPlane;
            m_waterLookMaterial.SetFloat("_tanHalfFOV_nearZ", tanHalfFOV_nearZ);
            m_waterLookMaterial.SetVector("_camForwardVec", m_thisCamTransform.forward);
            m_waterLookMaterial.SetVector("_camUpVec", m_thisCamTransform.up);

            Graphics.Blit(m_postProcessRenderTexture, m_prevCamRT, m_waterLookMaterial);

            RenderTexture.ReleaseTemporary(m_postProcessRenderTexture);
        }
    }

    private void onToggleWater(bool isOn) {
        if(!m_is_enabled) {
            return;
        }

        m_isInsideWaterTrigger = isInsideWaterTrigger();

        // Fog is cleared first and turned back on only when water is on and the camera is inside.
        RenderSettings.fog = false;

        M_IS_WATER_ON = isOn;

        if(isOn) {
            Shader.SetGlobalInt("_WaterState", 1);
            // The ground plane follows the flag when the overview scene has one.
            if(OverviewSceneIndex.instance.m_groundPlane != null) OverviewSceneIndex.instance.m_groundPlane.SetActive(true);
        } else {
            Shader.SetGlobalInt("_WaterState", 0);
            if(OverviewSceneIndex.instance.m_groundPlane != null) OverviewSceneIndex.instance.m_groundPlane.SetActive(false);
        }

        if(isOn) {
            if(m_isInsideWaterTrigger) {
                m_simpleWater.frontGO.SetActive(false);
                m_simpleWater.backGO.SetActive(true);

                RenderSettings.fog = true;
            } else {
                m_simpleWater.frontGO.SetActive(true);
                m_simpleWater.backGO.SetActive(false);
            }
        } else {
            m_simpleWater.frontGO.SetActive(false);
            m_simpleWater.backGO.SetActive(false);
        }
    }

    private bool isInsideWaterTrigger() {
        // A camera above the zero line is never inside, whatever the footprint test says.
        if(m_thisCamTransform.position.y > m_waterZeroLine) {
            return false;
        }

        return isInsideWaterTriggerWithoutTopConsideration();
    }

    public bool isPointInsideWaterTrigger(Vector3 point) {
        if(point.y > m_waterZeroLine) {
            return false;
        }
        
        // Casts from the point toward the volume's bounds center. Collider.Raycast does not report
        // hits from inside a collider, so a hit means the point is outside, unless the hit lies
        // within the near clip distance.
        Vector3 vecPointToCenterOfTrigger = m_simpleWaterTrigger.bounds.center - point;
        Ray ray = new Ray(point, vecPointToCenterOfTrigger);
        RaycastHit hit;

        if(m_simpleWaterTrigger.Raycast(ray, out hit, vecPointToCenterOfTrigger.magnitude)) {
            if(hit.distance > m_thisCam.nearClipPlane) {
                return false;
            }
        }

        return true;
    }

    public bool isInsideWaterTriggerWithoutTopConsideration() {
        bool returnVal = false;

        // Casts straight down from y = 400 at the camera's x and z, nudged forward by the near
        // plane distance. Any hit means the camera is over the volume's footprint, whatever its
        // height.
        Ray ray = new Ray(new Vector3(m_thisCamTransform.position.x, 400, m_thisCamTransform.position.z) + m_thisCamTransform.forward * m_thisCam.nearClipPlane, -Vector3.up);
        RaycastHit hit;
        if(m_simpleWaterTrigger.Raycast(ray, out hit, float.MaxValue)) {
            returnVal = true;
        }

        // Cached for isAllowedToDive, which reads it without recasting, so that answer is only as
        // fresh as the last call here.
        m_isInsideWaterTriggerWithoutTopConsideration = returnVal;
        return returnVal;
    }

    public bool isAllowedToDive() {
        // With the zero line at 0, a camera at y = 0.5 may dive and one at y = 1 may not.
        if(m_thisCamTransform.position.y > m_waterZeroLine + WATERTOPCOLLISION_Y_OFFSET) {
            return false;
        }

        return m_isInsideWaterTriggerWithoutTopConsideration;
    }
}
