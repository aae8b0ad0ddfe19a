/*
 * Shows one group of raw models chosen by a dropdown index and swaps every tracked renderer
 * between its remembered default material and one shared special depth material. Awake records the
 * defaults and subscribes to EventManager events. The visualization button events restore the
 * defaults, and the 2D/3D toggle re-applies the current choice after the frame ends. A dropdown
 * change re-runs the OverviewShaderManager visualization on the default materials before restoring
 * the special one. The flag m_isUsingSpecialMaterial is the shared state that these paths read or
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class RawModelDropdown : MonoBehaviour {

    /// <summary>
    /// Serializable wrapper so the inspector can hold a list of object lists; position j in each
    /// outer list belongs to dropdown option j.
    /// </summary>
    [Serializable]
    public class ListWrapperGameObject {
        public List<GameObject> list;
    }

    [SerializeField] private Material m_specialDepthMaterial;
    private Dropdown m_dropdown;
    private bool m_isUsingSpecialMaterial = false;
    [SerializeField] private List<ListWrapperGameObject> m_dropdownSpecialModels = new List<ListWrapperGameObject>();
    [SerializeField] private List<ListWrapperGameObject> m_dropdownAdditonalModels = new List<ListWrapperGameObject>();
    /// <summary>
    /// Default material for each renderer of every special model in every group, filled once in
    /// Awake; both apply methods walk this whole map, including renderers in hidden groups.
    /// </summary>
    private Dictionary<MeshRenderer, Material> m_defaultMaterialsDic = new Dictionary<MeshRenderer, Material>();
    private Shader m_specialDepthMaterialDefaultShader;

    [SerializeField] private GameObject m_rawModelDepthScale;
    
   

    private void Awake() {
        m_dropdown = GetComponent<Dropdown>();

        // Works on a runtime copy of the assigned material and remembers its shader, so
        // applySpecialMaterials can set that shader back before each assignment.
        m_specialDepthMaterial = new Material(m_specialDepthMaterial);
        m_specialDepthMaterialDefaultShader = m_specialDepthMaterial.shader;

        for (int j = 0; j < m_dropdownSpecialModels.Count; j++) {
            for (int i = 0; i < m_dropdownSpecialModels[j].list.Count; i++) {
                MeshRenderer mr = m_dropdownSpecialModels[j].list[i].GetComponent<MeshRenderer>();
                // Add throws if the same renderer is listed twice across groups, and each listed
                // object needs a MeshRenderer.
                m_defaultMaterialsDic.Add(mr, mr.material);
            }
        }

        EventManager.instance.register("OnSceneInitialized", onSceneInitialized);
        EventManager.instance.register("OnDepthVisButtonClick", onTerrainDepthGreyVis_ButtonClick);
        EventManager.instance.register("OnTerrainVisButtonClick", onTerrainDepthGreyVis_ButtonClick);
        EventManager.instance.register("OnGreyVisButtonClick", onTerrainDepthGreyVis_ButtonClick);
        EventManager.instance.register<bool>("OnToggle_3D_2D_view", on2Dto3D_ButtonClick);
    }

    private void OnDestroy() {
        if (EventManager.instance != null) {
            EventManager.instance.unregister("OnSceneInitialized", onSceneInitialized);
            EventManager.instance.unregister("OnDepthVisButtonClick", onTerrainDepthGreyVis_ButtonClick);
            EventManager.instance.unregister("OnTerrainVisButtonClick", onTerrainDepthGreyVis_ButtonClick);
            EventManager.instance.unregister("OnGreyVisButtonClick", onTerrainDepthGreyVis_ButtonClick);
            EventManager.instance.unregister<bool>("OnToggle_3D_2D_view", on2Dto3D_ButtonClick);
        }
    }

    void Start() {
    }

    private void onSceneInitialized() {
        // Re-runs the dropdown's value-changed listeners with the current index, so its selection
        // is applied once the scene is initialized.
        m_dropdown.onValueChanged.Invoke(m_dropdown.value);
    }

    
    private void on2Dto3D_ButtonClick(bool is2DView) {
        StartCoroutine(delayedReset()); 
    }

    /// <summary>
    /// Waits until the end of the frame, then re-applies whichever material set the flag records.
    /// </summary>
    private IEnumerator delayedReset() {
        yield return new WaitForEndOfFrame();
        if (m_isUsingSpecialMaterial) {
            applySpecialMaterials();
        } else {
            applyDefaultMaterials();
        }
    }

    private void onTerrainDepthGreyVis_ButtonClick() {
        

        applyDefaultMaterials();
        m_rawModelDepthScale.SetActive(false);
    }


    public void applySpecialTerrainDepthMaterials() {
        applySpecialMaterials();

        m_rawModelDepthScale.SetActive(true);
    }

    private void applyDefaultMaterials() {
        Debug.Log("apply default materials");
        foreach (KeyValuePair<MeshRenderer, Material> pair in m_defaultMaterialsDic) {
            pair.Key.material = pair.Value;
        }
        m_isUsingSpecialMaterial = false;
    }

    private void applySpecialMaterials() {
        Debug.Log("apply special materials");
        m_specialDepthMaterial.shader = m_specialDepthMaterialDefaultShader;
        foreach (KeyValuePair<MeshRenderer, Material> pair in m_defaultMaterialsDic) {
            pair.Key.material = m_specialDepthMaterial;
        }
        m_isUsingSpecialMaterial = true;
    }

    public void ui_dropdownRawModel(int idx) {
        for (int j = 0; j < m_dropdownSpecialModels.Count; j++) {
            for (int i = 0; i < m_dropdownSpecialModels[j].list.Count; i++) {
                m_dropdownSpecialModels[j].list[i].SetActive(false);
            }
        }
        
        for (int j = 0; j < m_dropdownAdditonalModels.Count; j++) {
            for (int i = 0; i < m_dropdownAdditonalModels[j].list.Count; i++) {
                m_dropdownAdditonalModels[j].list[i].SetActive(false);
            }
        }
        // idx picks the same position in both outer lists, so each list needs more than idx
        // entries.
        for (int i = 0; i < m_dropdownSpecialModels[idx].list.Count; i++) {
            m_dropdownSpecialModels[idx].list[i].SetActive(true);
        }
        for (int i = 0; i < m_dropdownAdditonalModels[idx].list.Count; i++) {
            m_dropdownAdditonalModels[idx].list[i].SetActive(true);
        }


        // Remember the special state and reset to the defaults, so the shader manager's
        // visualization is applied to the default materials; then put the special material back if
        // it was active.
        bool reapplySpecialMaterials = m_isUsingSpecialMaterial;
        applyDefaultMaterials();

        OverviewShaderManager.instance.applyVisualization(OverviewShaderManager.instance.shaderState);
        if (reapplySpecialMaterials) applySpecialMaterials();

        
    }
}
