/*
 * While WaterLook's underwater effect is active, a child camera of WaterLook's camera draws into
 * WaterLook's second texture, reusing the first texture's depth buffer, and then copies that
 * texture to the screen.
 */
using UnityEngine;

public class WaterLookSecondCamFixer : MonoBehaviour {
    
    private WaterLook m_waterLook;
    private Camera m_thisCam;

    private void Awake() {
        m_waterLook = transform.parent.GetComponent<WaterLook>();
        m_thisCam = GetComponent<Camera>();
    }

    private void Start () {
        
    }

    private void OnPreRender() {
        if(!m_waterLook.isEnabled) {
            return;
        }

        if(m_waterLook.isWaterOn && m_waterLook.isInsideWaterTriggerWithoutTopConsideration()) {
            m_thisCam.SetTargetBuffers(m_waterLook.postProcessRenderTexture2.colorBuffer, m_waterLook.postProcessRenderTexture.depthBuffer);
        }
    }

    private void OnPostRender() {
        if(!m_waterLook.isEnabled) {
            return;
        }

        if(m_waterLook.isWaterOn && m_waterLook.isInsideWaterTriggerWithoutTopConsideration()) {
            // Clears the buffers set in OnPreRender before the blit to the screen.
            m_thisCam.targetTexture = null;

            Graphics.Blit(m_waterLook.postProcessRenderTexture2, null);
        }
    }
}
