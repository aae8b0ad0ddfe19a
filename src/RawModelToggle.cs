/*
 * Switches between raw-model and full-model objects from a Toggle and fits the depth range of the
 * raw models' materials to the current OverviewShaderManager state. On scene initialization it
 * caches each raw material's original _MaxDepth and _StartDepth, which fixDepthScalesForRawModel
 * restores outside DEPTH mode. In DEPTH mode it applies the manager's maxDepth from zero instead.
 * Visualization button events re-run that adjustment while the toggle is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RawModelToggle : MonoBehaviour {

    [SerializeField] private GameObject m_rawModelDepthScale;
    private Toggle m_toggle;

    [SerializeField] private List<GameObject> m_rawModelObjs = new List<GameObject>();
    [SerializeField] private List<GameObject> m_fullModelObjs = new List<GameObject>();

    /// <summary>
    /// Original depth values keyed by material instance; only materials that have a _StartDepth
    /// property are stored.
    /// </summary>
    private Dictionary<Material, float> m_maxDepth = new Dictionary<Material, float>();
    private Dictionary<Material, float> m_startDepth = new Dictionary<Material, float>();



    private void OnEnable() {
        EventManager.instance.register("OnSceneInitialized", onSceneInitialized);
        EventManager.instance.register("OnDepthVisButtonClick", onTerrainDepthOrGreyVisButtonClick);
        EventManager.instance.register("OnTerrainVisButtonClick", onTerrainDepthOrGreyVisButtonClick);
        EventManager.instance.register("OnGreyVisButtonClick", onTerrainDepthOrGreyVisButtonClick);
    }
    private void OnDisable() {
        EventManager.instance.unregister("OnSceneInitialized", onSceneInitialized);
        EventManager.instance.unregister("OnDepthVisButtonClick", onTerrainDepthOrGreyVisButtonClick);
        EventManager.instance.unregister("OnTerrainVisButtonClick", onTerrainDepthOrGreyVisButtonClick);
        EventManager.instance.unregister("OnGreyVisButtonClick", onTerrainDepthOrGreyVisButtonClick);
    }

    private void Awake() {
        m_toggle = GetComponent<Toggle>();
    }

    void Start () {
        
    }


    private void onSceneInitialized() {
        foreach (GameObject go in m_rawModelObjs) {
            Material m =go.GetComponent<MeshRenderer>().material;
            // ContainsKey stops a repeated scene-initialized event, or two objects on one
            // material, from adding the same key twice.
            if (!m_maxDepth.ContainsKey(m) && m.HasProperty("_StartDepth")) {
                m_maxDepth.Add(m, m.GetFloat("_MaxDepth"));
                m_startDepth.Add(m, m.GetFloat("_StartDepth"));
            }
        }
        // Toggle only raises onValueChanged when the value changes, so on, off, on ends on and
        // always delivers at least one true change. Starting from on, the events are false then
        // true; starting from off, they are true, false, true.
        GetComponent<Toggle>().isOn = true;
        GetComponent<Toggle>().isOn = false;
        GetComponent<Toggle>().isOn = true;
    }


    public void ui_toggleRawModel(bool isOn) {
        if (isOn) {
            foreach (GameObject go in m_rawModelObjs) {
                go.SetActive(true);
            }
            // Runs after the raw models are activated and before the visualization is applied.
            fixDepthScalesForRawModel();
            foreach (GameObject go in m_fullModelObjs) {
                go.SetActive(false);
            }
            OverviewShaderManager.instance.applyVisualization(OverviewShaderManager.instance.shaderState);
        } else {
            foreach (GameObject go in m_rawModelObjs) {
                go.SetActive(false);
            }
            foreach (GameObject go in m_fullModelObjs) {
                go.SetActive(true);
            }
            m_rawModelDepthScale.SetActive(false);
            OverviewShaderManager.instance.applyVisualization(OverviewShaderManager.instance.shaderState);
        }
    }

    private void onTerrainDepthOrGreyVisButtonClick() {
        if (m_toggle.isOn) {
            fixDepthScalesForRawModel();
        }
    }

    private void fixDepthScalesForRawModel() {
        if (OverviewShaderManager.instance.shaderState == OverviewShaderManager.ShaderState.DEPTH) {
            foreach (GameObject go in m_rawModelObjs) {
                Material m = go.GetComponent<MeshRenderer>().material;
                if (m.HasProperty("_StartDepth")) {
                    // In DEPTH mode the raw models use the shader manager's depth range starting
                    // at zero, and their own depth scale is hidden.
                    m.SetFloat("_MaxDepth", OverviewShaderManager.instance.maxDepth);
                    m.SetFloat("_StartDepth", 0);
                }

            }
            m_rawModelDepthScale.SetActive(false);
        } else {
            foreach (GameObject go in m_rawModelObjs) {

                Material m = go.GetComponent<MeshRenderer>().material;
                if (m.HasProperty("_StartDepth")) {
                    // These lookups need onSceneInitialized to have cached this material first;
                    // otherwise the dictionary throws KeyNotFoundException.
                    m.SetFloat("_MaxDepth", m_maxDepth[m]);
                    m.SetFloat("_StartDepth", m_startDepth[m]);
                }
            }
            m_rawModelDepthScale.SetActive(true);
        }
    }
}
