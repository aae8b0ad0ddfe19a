/*
 * Runs the filter panel of the region map. Start builds a ToggleAnimation for the menu, for each
 * filter section and for the two filter-state buttons, and Update advances all of them every
 * frame. The section handlers only pass the new state to their animation. The criterion handlers
 * write into the reef list controller's filter, reached through RegionMapReferences, and then call
 * updateReefElementsListByAllFilters to refilter the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UI_Filter : MonoBehaviour {

	[SerializeField]
	private RectTransform m_canvasRectTransform;

	[SerializeField]
	private GameObject m_filterMenuGO;
	/// <summary>
	/// Each ToggleAnimation field stays null until Start builds it, so the toggle handlers must not
	/// run before Start.
	/// </summary>
	private ToggleAnimation m_filterMenuToggleAnimation;




	[SerializeField]
	private GameObject m_attractionsGO;
	private ToggleAnimation m_attractionsToggleAnimation;


	[SerializeField]
	private GameObject m_difficultyGO;
	private ToggleAnimation m_difficultyToggleAnimation;




	[SerializeField]
	private GameObject m_accessibilityGO;
	private ToggleAnimation m_accessibilityToggleAnimation;




	[SerializeField]
	private GameObject m_locationGO;
	private ToggleAnimation m_locationToggleAnimation;




	[SerializeField]
	private GameObject m_availibilityGO;
	private ToggleAnimation m_availibilityToggleAnimation;

	[SerializeField]
	private Toggle m_filterMenuToggle;

	[SerializeField]
	private GameObject m_filterToggleEnabledGO;
	private ToggleAnimation m_filterToggleEnabledToggleAnimation;

	[SerializeField]
	private GameObject m_filterToggleDisabledGO;
	private ToggleAnimation m_filterToggleDisabledToggleAnimation;

	[SerializeField]
	private Toggle m_filterActiveToggle;

	public bool isFilterMenuToggleOn{
		get{
          return m_filterMenuToggle.isOn;
		}

	}

	void Awake () {
		
		
		
		

	}

	// Use this for initialization
	void Start () 
	{
		m_filterMenuToggleAnimation = new ToggleAnimation(m_filterMenuGO,true);
		m_attractionsToggleAnimation = new ToggleAnimation(m_attractionsGO,false);
		m_accessibilityToggleAnimation = new ToggleAnimation(m_accessibilityGO,false);
		m_locationToggleAnimation = new ToggleAnimation(m_locationGO,false);
		m_difficultyToggleAnimation = new ToggleAnimation(m_difficultyGO,false);
		m_availibilityToggleAnimation = new ToggleAnimation(m_availibilityGO,false);

		RectTransform filterToggleEnableRT = m_filterToggleEnabledGO.GetComponent<RectTransform>();
		RectTransform filterToggleDisableRT = m_filterToggleDisabledGO.GetComponent<RectTransform>();
		// Built from each button's width and anchored position and from the canvas width, as read
		// once here in Start.
		m_filterToggleEnabledToggleAnimation = new ToggleAnimation(m_filterToggleEnabledGO,filterToggleEnableRT.rect.width,m_canvasRectTransform.rect.width+filterToggleEnableRT.anchoredPosition.x,filterToggleEnableRT.anchoredPosition,filterToggleEnableRT.anchoredPosition);
		m_filterToggleDisabledToggleAnimation = new ToggleAnimation(m_filterToggleDisabledGO,filterToggleDisableRT.rect.width,m_canvasRectTransform.rect.width+filterToggleDisableRT.anchoredPosition.x,filterToggleDisableRT.anchoredPosition,filterToggleDisableRT.anchoredPosition);
	}

	public void toggleFilterMenu(bool isOn){
	    // Drives the menu through its Toggle. Unity raises onValueChanged only when isOn actually
	    // changes, so repeating the current state raises nothing.
	    m_filterMenuToggle.isOn = isOn;
	}
	
	public void onToggleFilterMenu(bool isOn){
		m_filterMenuToggleAnimation.onToggle(isOn);
		m_filterToggleEnabledToggleAnimation.onToggle(isOn);
		m_filterToggleDisabledToggleAnimation.onToggle(isOn);
		// Besides animating, this broadcasts the new state as "onToggleFilterMenu" for other
		// listeners.
		EventManager.instance.fire<bool>("onToggleFilterMenu",isOn);
	}

	public void onToggleAttractions(bool isOn){
		m_attractionsToggleAnimation.onToggle(isOn);
	}
	public void onToggleDifficulty(bool isOn){
		m_difficultyToggleAnimation.onToggle(isOn);
	}
	public void onToggleAccessibility(bool isOn){
		m_accessibilityToggleAnimation.onToggle(isOn);
	}
	public void onToggleLocation(bool isOn){
		m_locationToggleAnimation.onToggle(isOn);
	}
	public void onToggleAvailibility(bool isOn){
		m_availibilityToggleAnimation.onToggle(isOn);
	}


	public static string parseCityNameFromToggleName(string toggleName){
	 // Example: "Toggle_New_York" splits into Toggle, New and York and returns "new york",
	 // dropping everything before the first underscore. A name with no underscore has no index 1,
	 // and the lookup throws IndexOutOfRangeException.
	 string[] split_cities = toggleName.Split(new char[]{'_'});
	 string cityName = split_cities[1].ToLower();
	 for(int i = 2; i < split_cities.Length; ++i){
	 	cityName+=" "+split_cities[i].ToLower();
	 }
	 return cityName;
	}

	public void onToggleLocationName(Toggle toggle){

	 string cityName = parseCityNameFromToggleName(toggle.name);

	 if(toggle.isOn){
	 	// The Contains checks keep each city in enabledLocations at most once.
	 	if(!RegionMapReferences.instance.refs.UI_reeflistController.filter.enabledLocations.Contains(cityName)){
		  RegionMapReferences.instance.refs.UI_reeflistController.filter.enabledLocations.Add(cityName);
	 	}
	 }
	 else{
	 	if(RegionMapReferences.instance.refs.UI_reeflistController.filter.enabledLocations.Contains(cityName)){
		  RegionMapReferences.instance.refs.UI_reeflistController.filter.enabledLocations.Remove(cityName);
	 	}
	 }

	 // Refilters after every location toggle.
	 RegionMapReferences.instance.refs.UI_reeflistController.updateReefElementsListByAllFilters();
	}

	public void onToggleFishFilter(bool isOn){
		RegionMapReferences.instance.refs.UI_reeflistController.filter.infoFilter.hasFish = isOn;
		// Every criterion handler also sets m_filterActiveToggle on, even when a criterion is
		// being switched off.
		m_filterActiveToggle.isOn = true;
		RegionMapReferences.instance.refs.UI_reeflistController.updateReefElementsListByAllFilters();
	}

	public void onToggleBigFishFilter(bool isOn){
		RegionMapReferences.instance.refs.UI_reeflistController.filter.infoFilter.hasBigFish = isOn;
		m_filterActiveToggle.isOn = true;
		RegionMapReferences.instance.refs.UI_reeflistController.updateReefElementsListByAllFilters();
	}

	public void onToggleCoralsFilter(bool isOn){
		RegionMapReferences.instance.refs.UI_reeflistController.filter.infoFilter.hasCorals = isOn;
		m_filterActiveToggle.isOn = true;
		RegionMapReferences.instance.refs.UI_reeflistController.updateReefElementsListByAllFilters();
	}

	public void onToggleWrecksFilter(bool isOn){
		RegionMapReferences.instance.refs.UI_reeflistController.filter.infoFilter.hasWrecks = isOn;
		m_filterActiveToggle.isOn = true;
		RegionMapReferences.instance.refs.UI_reeflistController.updateReefElementsListByAllFilters();
	}

	public void onToggleEntry(int entryLvl){
		RegionMapReferences.instance.refs.UI_reeflistController.filter.infoFilter.entry = entryLvl;
		m_filterActiveToggle.isOn = true;
		RegionMapReferences.instance.refs.UI_reeflistController.updateReefElementsListByAllFilters();
	}

	public void onToggleDifficultyLvl(int difficultyLvl){
		RegionMapReferences.instance.refs.UI_reeflistController.filter.infoFilter.challenge = difficultyLvl;
		m_filterActiveToggle.isOn = true;
		RegionMapReferences.instance.refs.UI_reeflistController.updateReefElementsListByAllFilters();
	}

	public void onToggleAvailibilityState(int availibilityState){
		RegionMapReferences.instance.refs.UI_reeflistController.filter.availibilityState = availibilityState;
		m_filterActiveToggle.isOn = true;
		RegionMapReferences.instance.refs.UI_reeflistController.updateReefElementsListByAllFilters();
	}

	public void onToggleFilterState(bool areFiltersActive){
	  // Flips only filter.isActive and leaves the chosen criteria in place for when filtering is
	  // turned on again.
	  RegionMapReferences.instance.refs.UI_reeflistController.filter.isActive = areFiltersActive;
	  RegionMapReferences.instance.refs.UI_reeflistController.updateReefElementsListByAllFilters();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// All eight animations are advanced every frame, whether or not any of them is moving.
		m_filterMenuToggleAnimation.update();
		m_attractionsToggleAnimation.update();
		m_difficultyToggleAnimation.update();
		m_accessibilityToggleAnimation.update();
		m_locationToggleAnimation.update();
		m_availibilityToggleAnimation.update();
		m_filterToggleEnabledToggleAnimation.update();
		m_filterToggleDisabledToggleAnimation.update();
	}
}
