/*
 * Drives the plan-mode UI on top of a PlanmodeFeature. Opening hides the overview controls, shows
 * a loading panel until the feature's render callback fires, and starts drawing; closing reverses
 * this. The hue and saturation sliders build the draw color through getColor, with small runtime
 * textures as slider backgrounds, and preset swatches set the color directly. Update closes the
 * color picker when a click lands outside all of its graphics, but only after the picker has been
 * open for a frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_Planmode : MonoBehaviour {

    [SerializeField] private Toggle m_drawToggle;
    [SerializeField] private Toggle m_removeToggle;
    [SerializeField] private GameObject m_loadingPanel;
    public GameObject loadingPanel { get { return m_loadingPanel; } }

    [SerializeField] private Slider m_hueSlider;
    [SerializeField] private RawImage m_hueSliderBackground;
    private Texture2D m_hueSliderBackgroundTexture;

    [SerializeField] private Slider m_saturationSlider;
    [SerializeField] private RawImage m_saturationSliderBackground;
    private Texture2D m_saturationSliderBackgroundTexture;

    [SerializeField] private Toggle m_colorPickerToggle;

    private PlanmodeFeature m_planmodeFeature;
    private Canvas m_canvas;

    private bool m_colorPickerToggleIsOnForAtLeastOneFrame = false;

    private void Awake() {
        m_planmodeFeature = GetComponent<PlanmodeFeature>();
        m_canvas = GetComponentInParent<Canvas>();


        // BG texture
        m_hueSliderBackgroundTexture = new Texture2D(7, 1);
        // Clamp keeps the slider ends from blending with the opposite edge; the seven pixels
        // follow the same red, magenta, blue, cyan, green, yellow, red order as getColor's six
        // segments.
        m_hueSliderBackgroundTexture.wrapMode = TextureWrapMode.Clamp;
        m_hueSliderBackgroundTexture.SetPixels(new Color[] {
            Color.red,
            Color.magenta,
            Color.blue,
            Color.cyan,
            Color.green,
            Color.yellow,
            Color.red });
        m_hueSliderBackgroundTexture.Apply();
        m_hueSliderBackground.texture = m_hueSliderBackgroundTexture;

        // Saturation BG texture
        m_saturationSliderBackgroundTexture = new Texture2D(3, 1);
        // Three pixels run from black, through the hue at saturation 0.5, to white, matching the
        // darkening and lightening that getColor applies.
        m_saturationSliderBackgroundTexture.wrapMode = TextureWrapMode.Clamp;
        m_saturationSliderBackground.texture = m_saturationSliderBackgroundTexture;
        updateSaturationTexture(m_hueSlider.value);

       
        // DEFAULT COLOR
        m_planmodeFeature.drawColor = Color.white;
    }

    private void OnDestroy() {
        // Destroy textures created at runtime
        if (m_hueSliderBackgroundTexture != null) Destroy(m_hueSliderBackgroundTexture);
        if (m_saturationSliderBackgroundTexture != null) Destroy(m_saturationSliderBackgroundTexture);

    }

    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
        // If the user opens the color picker widget
        if (m_colorPickerToggleIsOnForAtLeastOneFrame && Input.GetMouseButtonDown(0)) {
            
            // Check if the mouse is not in the color picker UI
            bool shouldHideColorPicker = true;

            // Any graphic under the toggle that contains the mouse keeps the picker open.
            Graphic[] graphics = m_colorPickerToggle.GetComponentsInChildren<Graphic>();
            foreach (Graphic g in graphics) {

                Vector3[] corners = new Vector3[4];
                g.rectTransform.GetWorldCorners(corners);

                Vector2 minp = Vector2.one * float.MaxValue;
                Vector2 maxp = Vector2.one * float.MinValue;
                foreach (Vector3 corner in corners) {
                    if (corner.x < minp.x) {
                        minp.x = corner.x;
                    }
                    if (corner.y < minp.y) {
                        minp.y = corner.y;
                    }
                    if (corner.x > maxp.x) {
                        maxp.x = corner.x;
                    }
                    if (corner.y > maxp.y) {
                        maxp.y = corner.y;
                    }
                }
                // Example: corners (10,20), (10,80), (110,80), (110,20) give min (10,20), max
                // (110,80), size (100,60) and center (60,50); the zero depth still contains the
                // mouse position's zero z.
                Vector2 sizep = maxp - minp;
                Bounds bounds = new Bounds(minp + sizep * 0.5f, sizep);
                
                if (bounds.Contains(Input.mousePosition)) {
                    shouldHideColorPicker = false;
                    break;
                }
            }

            if (shouldHideColorPicker) {
                m_colorPickerToggle.isOn = false;
                m_colorPickerToggleIsOnForAtLeastOneFrame = false;
            }
        }


        // The flag is set after the click check, so the click that opens the picker is not also
        // taken as a click outside it.
        if (m_colorPickerToggle.isOn) {
            m_colorPickerToggleIsOnForAtLeastOneFrame = true;
        }
    }

    private void updateSaturationTexture(float hue) {
        m_saturationSliderBackgroundTexture.SetPixels(new Color[] {
            Color.black,
            getColor(hue, 0.5f),
            Color.white});
        m_saturationSliderBackgroundTexture.Apply();
    }

    /// <summary>
    /// toggleRemove(true) stops drawing before the UI switches back and the feature's plan mode
    /// stops.
    /// </summary>
    public void closePlanmode() {
        toggleRemove(true);
        m_removeToggle.isOn = true;
        OverviewReferences.refs.UI_OverviewController.gameObject.SetActive(true);
        OverviewReferences.refs.UI_InfoSection_GameObject.SetActive(true);
        this.gameObject.SetActive(false);
        
        m_planmodeFeature.stopPlanmode();
    }
    public void openPlanmode(Texture2D useThisStaticImageInsteadOfCapturingNewRender = null) {
        // The object is activated before StartCoroutine, which cannot run a coroutine on an
        // inactive GameObject.
        this.gameObject.SetActive(true);
        OverviewReferences.refs.UI_InfoSection_GameObject.SetActive(false);
        OverviewReferences.refs.UI_OverviewController.gameObject.SetActive(false);
        m_loadingPanel.SetActive(true);
        EventManager.instance.fire("OnPlanModeStarted");
        StartCoroutine(startPlanmode(useThisStaticImageInsteadOfCapturingNewRender));
    }
    private IEnumerator startPlanmode(Texture2D useThisStaticImageInsteadOfCapturingNewRender = null) {
        // Resumes after this frame has rendered; the feature then reports through
        // onImageRenderedCallback, which hides the loading panel.
        yield return new WaitForEndOfFrame();
        m_planmodeFeature.startPlanmode(onImageRenderedCallback, useThisStaticImageInsteadOfCapturingNewRender);
        toggleDraw(true);
        m_drawToggle.isOn = true;
    }
    public void onImageRenderedCallback() {
        m_loadingPanel.SetActive(false);
    }


    /// <summary>
    /// Each of these two handlers acts only on true: draw starts drawing and remove stops it, so a
    /// false from the toggle that turned off does nothing but log.
    /// </summary>
    public void toggleDraw(bool doDraw) {
        Debug.Log("toggle draw: " + doDraw);

        if (doDraw) {
            m_planmodeFeature.startDraw();
        }
    }

    public void toggleRemove(bool doRemove) {
        Debug.Log("toggle remove: " + doRemove);
        if (doRemove) {
            m_planmodeFeature.stopDraw();
        }
    }

    public void takeScreenshotSaveAndSharePlan() {
        m_planmodeFeature.takeScreenshotSaveAndSharePlan();
    }


    public void updateHue(float value) {
        m_planmodeFeature.drawColor = getColor(value, m_saturationSlider.value);
        updateSaturationTexture(value);
    }
    public void updateSaturation(float value) {
        m_planmodeFeature.drawColor = getColor(m_hueSlider.value, value);
    }
    private Color getColor(float hue, float saturation) {
        Color returnColor = Color.white;

        // Hue is split into six segments of 6/36 each, and t = (hue - segment start) * 6 runs from
        // 0 to 1. Example: hue 0.25 falls in the second segment, t = (0.25 - 0.1667) * 6 = 0.5,
        // giving halfway between magenta and blue, (0.5, 0, 1).
        if (hue < 6 / 36.0f) {
            returnColor = Color.Lerp(Color.red, Color.magenta, hue * 6);
        } else if (hue < 12 / 36.0f) {
            returnColor = Color.Lerp(Color.magenta, Color.blue, (hue - (6 / 36.0f)) * 6);
        } else if (hue < 0.5f) {
            returnColor = Color.Lerp(Color.blue, Color.cyan, (hue - (12 / 36.0f)) * 6);
        } else if (hue < 24 / 36.0f) {
            returnColor = Color.Lerp(Color.cyan, Color.green, (hue - (18 / 36.0f)) * 6);
        } else if (hue < 30 / 36.0f) {
            returnColor = Color.Lerp(Color.green, Color.yellow, (hue - (24 / 36.0f)) * 6);
        } else {
            returnColor = Color.Lerp(Color.yellow, Color.red, (hue - (30 / 36.0f)) * 6);
        }
        // Each channel is shifted by saturation * 2 - 1: 0 subtracts 1 toward black, 0.5 leaves
        // the hue unchanged, and 1 adds 1 toward white; the channels are not clamped here.
        returnColor.r += saturation * 2 - 1;
        returnColor.g += saturation * 2 - 1;
        returnColor.b += saturation * 2 - 1;
        returnColor.a = 1f;
        return returnColor;
    }

    public void pickColor(Image img) {
        m_planmodeFeature.drawColor = img.color;
        // Choosing a swatch also closes the picker and clears the flag, so the next click isn't
        // checked.
        m_colorPickerToggle.isOn = false;
        m_colorPickerToggleIsOnForAtLeastOneFrame = false;
    }

}
