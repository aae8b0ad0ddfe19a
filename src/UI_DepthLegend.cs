/*
 * Drives a depth slider and its scale labels. Slider value 1 means the shallowest limit,
 * initialMaxDepth/10 metres, and 0 means ten times that. On scene init the slider is set from
 * startMaxDepth. Each change writes the resulting depth to OverviewShaderManager.maxDepth and
 * relabels the scale in the user's distance unit.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_DepthLegend : MonoBehaviour {


	private Slider m_slider;
	public Text[] m_depthLabels;
	public Text m_unit;



	void Awake() {
		m_slider = transform.Find("Slider").GetComponent<Slider>();
	}


	void OnEnable() {

		if(SceneInitializer.instance.isSceneInitialized){
			forceInit();
		}

        EventManager.instance.register("OnSceneInitialized",onSceneInitialized);
	}

	void OnDisable() {
        EventManager.instance.unregister("OnSceneInitialized",onSceneInitialized);
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}

	private void onSceneInitialized(){
		float maxDepthInMeters = OverviewShaderManager.instance.initialMaxDepth/10.0f;
		float startMaxDepthInMeters = OverviewShaderManager.instance.startMaxDepth;

		// This inverts onSliderValueChanged. With initialMaxDepth 200 (20 m) and startMaxDepth
		// 110, 1 - (90/180) gives 0.5.
		float normalizedSliderValue = 1 - ((startMaxDepthInMeters - maxDepthInMeters)/(maxDepthInMeters*9.0f));
		normalizedSliderValue = Mathf.Clamp(normalizedSliderValue,0,1);

		// Slider raises onValueChanged only when the value really changes, so an unchanged value
		// is applied by hand.
		if(Mathf.Abs(m_slider.value-normalizedSliderValue) < 0.001f){
			onSliderValueChanged(normalizedSliderValue);
		}
		m_slider.value = normalizedSliderValue;

		m_unit.text = AppSettings.instance.Localization.UserDistanceUnit.UnitName;

	}


	// Update is called once per frame
	void Update () 
	{
		
	}

	public void onSliderValueChanged(float value){
		UnitUtil.DistanceUnit userDistanceUnit = AppSettings.instance.Localization.UserDistanceUnit;
		UnitUtil.DistanceUnit meterUnit = UnitUtil.DistanceUnit.GetUnit(UnitUtil.DistanceUnit.Type.Meter);

		float maxDepthInMeters = OverviewShaderManager.instance.initialMaxDepth/10.0f;
		// Maps the slider value to a depth. With a 20 m base, value 0.5 gives 20 + 180 × 0.5 = 110
		// m.
		float currentMaxDepthInMeters = (maxDepthInMeters) +  ((maxDepthInMeters*9.0f)*(1.0f-value));
		OverviewShaderManager.instance.maxDepth = currentMaxDepthInMeters;


		float deltaDepth = (currentMaxDepthInMeters/m_depthLabels.Length);
		 
		// Labels run from deepest to shallowest. With 4 labels at 110 m, label 0 gets 110 m, then
		// 82.5, 55 and 27.5 m, before unit conversion and whole-number formatting.
		for(int i = m_depthLabels.Length-1; i >= 0; --i){
			Text depthLabel = m_depthLabels[m_depthLabels.Length-1-i];
			float depthInMeters = (deltaDepth*(i+1));
			float depthInUserDistanceUnit = UnitUtil.ConvertUnit(meterUnit,userDistanceUnit,depthInMeters,0);
			depthLabel.text = depthInUserDistanceUnit.ToString("n0");
		}
	}

	public void forceInit(){
		onSceneInitialized();
	}

}
