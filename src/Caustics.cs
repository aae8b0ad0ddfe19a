/*
 * Drives a light's underwater look from the WaterLook state. While water is on, it cycles caustic
 * textures through the light's cookie at a fixed frame rate and raises the intensity by half.
 * Underwater, it also tints the color toward the depth fog color as the main camera goes deeper.
 * Update compares a three-value state with WaterLook each frame and calls the enable, disable and
 * toggle helpers only when that state must change. Those helpers restore the default color and
 * intensity captured in Start, which OnSceneInitialized may override with the reef's settings.
 */
using UnityEngine;

public class Caustics : MonoBehaviour {

    [SerializeField]
    private Texture[] m_caustics;
    private Light m_light;
    private WaterLook m_waterLook;

    /// <summary>
    /// Frames per second of the caustic animation; Awake turns it into seconds per frame, 1/15 ≈
    /// 0.067 s.
    /// </summary>
    private float m_fps = 15;
    private float m_pastedTime;
    private float m_timeToPass;
    private int m_currentIdx;

    private enum CausticsState {
        OFF, ON_OVERWATER, ON_UNDERWATER
    }

    /// <summary>
    /// Starts as OFF, the enum's first member, so the first Update with water on runs
    /// enableCaustics.
    /// </summary>
    private CausticsState m_causticsState;

    private float m_defaultLightIntensity;
    private Vector3 m_defaultLightColor;

    private Vector3 m_underwaterDepthLightColor;

    /// <summary>
    /// False by default, so cookies animate only after setUpdateCookies(true); the intensity and
    /// color changes happen either way.
    /// </summary>
    private bool m_updateCookies;

    private void Awake() {
        m_light = GetComponent<Light>();
        m_waterLook = FindObjectOfType<WaterLook>();

        m_timeToPass = 1 / m_fps;
    }

    private void OnEnable() {
        EventManager.instance.register("OnSceneInitialized", OnSceneInitialized);
    }
    private void OnDisable() {
        EventManager.instance.unregister("OnSceneInitialized", OnSceneInitialized);
    }
    private void Start () {
        m_defaultLightIntensity = m_light.intensity;
        m_defaultLightColor = new Vector3(m_light.color.r, m_light.color.g, m_light.color.b);

        m_underwaterDepthLightColor = new Vector3(m_waterLook.waterDepthFogColor.r, m_waterLook.waterDepthFogColor.g, m_waterLook.waterDepthFogColor.b);
    }

    /// <summary>
    /// Replaces the intensity captured in Start with the reef's setting and replaces only the yaw,
    /// keeping pitch and roll.
    /// </summary>
    private void OnSceneInitialized() {
        m_defaultLightIntensity = ReefInfo.instance.m_reef.graphicSettings.lightIntensity;
        transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, ReefInfo.instance.m_reef.graphicSettings.lightRotationY, transform.rotation.eulerAngles.z);
    }

    private void Update () {
        if(m_waterLook.isWaterOn) {
            if(m_causticsState == CausticsState.OFF) {
                enableCaustics();
            }

            // Each branch below applies once, and the state then blocks a repeat until diving
            // flips.
            bool isDiving = m_waterLook.isAllowedToDive();

            if(m_causticsState != CausticsState.ON_UNDERWATER && isDiving) {
                toggleSuperLightUnderwaterOn();
            } else if(m_causticsState != CausticsState.ON_OVERWATER && !isDiving) {
                toggleSuperLightOverwaterOn();
            }

            // The frame that advances resets the timer without adding its deltaTime, so each
            // cookie shows slightly longer than 1/fps.
            if(m_pastedTime > m_timeToPass) {
                m_currentIdx++;
                if(m_currentIdx >= m_caustics.Length) m_currentIdx = 0;

                if(m_updateCookies) m_light.cookie = m_caustics[m_currentIdx];

                m_pastedTime = 0;
            }
            else {
                m_pastedTime += Time.deltaTime;
            }

            /*--GIVING COLORATION TO THE CAUSTICS--*/

            if(m_causticsState == CausticsState.ON_UNDERWATER) {
                float depth = -(MainCameraManager.instance.currentMainCameraTransform.position.y);
                // Depth below y = 0, divided by 100: a camera at y = -50 gives 0.5, halfway to the
                // fog color. Vector3.Lerp clamps, so from -100 down it is the full fog color and
                // above 0 the default.
                float lerpVal = Mathf.Max(depth / 100, 0);

                Vector3 lightColVec = Vector3.Lerp(m_defaultLightColor, m_underwaterDepthLightColor, lerpVal);
                m_light.color = new Color(lightColVec.x, lightColVec.y, lightColVec.z);
            }
        } 
        else {
            if(m_causticsState != CausticsState.OFF) {
                disableCaustics();
            }
        }
    }

    /// <summary>
    /// Shows the first frame at once or clears the cookie; Update swaps cookies only while the flag
    /// is set.
    /// </summary>
    public void setUpdateCookies(bool updateCookies) {
        m_updateCookies = updateCookies;
        if(updateCookies) {
            m_light.cookie = m_caustics[0];
        } else {
            m_light.cookie = null;
        }
    }

    public bool getUpdateCookies() {
        return m_updateCookies;
    }

    private void enableCaustics() {
        if(m_updateCookies) {
            m_light.cookie = m_caustics[0];
        }

        toggleSuperLightOverwaterOn();

        m_causticsState = CausticsState.ON_OVERWATER;
    }

    private void disableCaustics() {
        m_light.cookie = null;
        toggleSuperLightOff();

        m_causticsState = CausticsState.OFF;
    }

    private void toggleSuperLightOff() {
        m_light.intensity = m_defaultLightIntensity;
        m_light.color = new Color(m_defaultLightColor.x, m_defaultLightColor.y, m_defaultLightColor.z);
    }
    /// <summary>
    /// Same brightness and color as overwater; only the state differs, which lets Update start the
    /// depth tint.
    /// </summary>
    private void toggleSuperLightUnderwaterOn() {
        m_light.intensity = m_defaultLightIntensity * 1.5f;
        m_light.color = new Color(m_defaultLightColor.x, m_defaultLightColor.y, m_defaultLightColor.z);

        m_causticsState = CausticsState.ON_UNDERWATER;
    }

    private void toggleSuperLightOverwaterOn() {
        m_light.intensity = m_defaultLightIntensity * 1.5f;
        m_light.color = new Color(m_defaultLightColor.x, m_defaultLightColor.y, m_defaultLightColor.z);

        m_causticsState = CausticsState.ON_OVERWATER;
    }
}
