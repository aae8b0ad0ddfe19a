/*
 * Builds and drives a vertical, snap-to-item scrolling list of reef cards. Once the app reports it
 * is initialized, the source reef list is narrowed to the loaded region or custom app and to the
 * user's accessible reefs, then ordered by a nearest-neighbour walk over region-map positions, and
 * one card is cloned from a template per item. A filtered subset, chosen by search text,
 * locations, availability and content flags, is what Update scrolls. Scrolling either follows the
 * pointer or eases toward a target index; in both modes the card nearest the anchor and its
 * neighbour share the extra highlighted height, and every other card is re-stacked around the
 * nearest one. The full and filtered lists each keep an element-to-index dictionary that is
 * rebuilt with its list, and changes of the current target, of the filtered count and of
 * initialization are announced through EventManager events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;

public class UI_ReeflistController : MonoBehaviour
{
	/// <summary>
	/// Criteria checked by fulfilsFilterRequirements. The controller owns one instance, and edits
	/// made through the filter property only take effect on the next
	/// updateReefElementsListByAllFilters call.
	/// </summary>
	public class Filter
	{
		/// <summary>
		/// Lowercased words of the search text. Every key must occur in the element's lowercased,
		/// space-free name for the element to pass.
		/// </summary>
		public string[] searchFilterKeys;
		/// <summary>
		/// Compared for exact equality with the element's lowercased nearestCity; when isActive is
		/// set, an empty list rejects every element.
		/// </summary>
		public List<string> enabledLocations;
		/// <summary>
		/// In the code, 1 keeps only reefs whose reefInfo.isAvailable is true and 2 keeps only
		/// those where it is false.
		/// </summary>
		public int availibilityState; // <= 0 no filter, 1 == chilled, 2 == inVR
		/// <summary>
		/// When false, only the search keys are checked, and the location, availability and content
		/// criteria are skipped.
		/// </summary>
		public bool isActive = true;
		/// <summary>
		/// Content criteria: a set flag requires the reef to have that content; entry and challenge
		/// of 0 mean no constraint, and any other value must match exactly.
		/// </summary>
		public UI_ReeflistElement.Info infoFilter = new UI_ReeflistElement.Info();
	}

	// scroll state
	public enum ScrollState
	{
		/// <summary>
		/// Idle: Update only handles the mouse wheel and positions the scrollbar.
		/// </summary>
		NONE,
		/// <summary>
		/// Update eases the list until the element at m_scrollTargetIdx reaches the anchor's y,
		/// then falls back to NONE.
		/// </summary>
		SCROLL_TOWARDS_TARGET,
		/// <summary>
		/// Set on pointer down; Update moves the list by the pointer's per-frame movement until
		/// pointer up picks a target.
		/// </summary>
		SCROLL_WITH_POINTER
	}

	// inspector
	[SerializeField] Transform m_reeflistElement;
	/// <summary>
	/// Anchor whose anchored y marks where the highlighted element rests. onAppInitialized sets it
	/// to 0, and every nearest-element search measures distance to this y.
	/// </summary>
	[SerializeField] RectTransform m_scrollTowardTarget;
	/// <summary>
	/// Scrollbar thumb: its height is set whenever the filtered list is laid out, and its position
	/// every frame in Update.
	/// </summary>
	[SerializeField] RectTransform m_scrollbar_bar;
	[SerializeField] RectTransform m_scrollbar_background;

	// Color variables
	[SerializeField] Color m_selectorColor = new Color(0.0f, 0.84705882353f, 1.0f);
	[SerializeField] Color m_isReefElementSelectedBackgroundColor = new Color(0f, 0.13333333333f, 0.2313725490f);
	/// <summary>
	/// Rows alternate between the two background colours, starting with _1 for the first row; the
	/// alternation is carried across calls by a ref flag.
	/// </summary>
	[SerializeField] Color m_ReefElementBackgroundColor_0 = new Color(0.2588235294f, 0.2588235294f, 0.2588235294f);
	[SerializeField] Color m_ReefElementBackgroundColor_1 = new Color(0.1764705882f, 0.1764705882f, 0.1764705882f);

	/// <summary>
	/// Per-second factor for the ease toward the target; Update multiplies it by Time.deltaTime and
	/// caps the result at 0.3 per frame.
	/// </summary>
	float m_lerpSpeed = 3f;
	/// <summary>
	/// Negative: the anchored y of the last filtered element, measured from the first one. Used as
	/// the divisor for scrollbar position and size; 0 when nothing matches.
	/// </summary>
	float m_filteredListPixelLength = 0f;

	/// <summary>
	/// Every created card in sorted order. Filtering never removes cards from it; it only toggles
	/// their active state.
	/// </summary>
	List<UI_ReeflistElement> m_reefElementsReferenceList = new List<UI_ReeflistElement>();
	/// <summary>
	/// Element-to-index map for the full list, filled once after instantiation.
	/// </summary>
	Dictionary<UI_ReeflistElement, int> m_reefElementsListIndexLookupDict = new Dictionary<UI_ReeflistElement, int>();
	/// <summary>
	/// Subset that passes the filter, in the full list's order. All scroll indices, the scrollbar
	/// and the current target refer to this list.
	/// </summary>
	List<UI_ReeflistElement> m_filteredReefElementsReferenceList = new List<UI_ReeflistElement>();
	/// <summary>
	/// Element-to-index map for the filtered list; scrollTowardsTarget uses it to ignore elements
	/// not currently shown. It is rebuilt together with the list.
	/// </summary>
	Dictionary<UI_ReeflistElement, int> m_filteredReefElementsListIndexLookupDict = new Dictionary<UI_ReeflistElement, int>();

	Filter m_filter = new Filter();
	/// <summary>
	/// Chooses whether the nearest-neighbour ordering starts at the reef highest or lowest on the
	/// region map.
	/// </summary>
	[SerializeField] bool m_startSortingFromTop = true;
	/// <summary>
	/// Start index for getFirstAvailableReeflistElement, tried after the free reefs and before the
	/// first available card.
	/// </summary>
	public int m_start_reeflist_at_index = 0;
	/// <summary>
	/// When set, regions are listed as items instead of the reefs of the loaded region.
	/// </summary>
	[SerializeField] bool m_processAsRegionBundle = false;


	// private variables

	float m_reefElementHeight = 70;
	/// <summary>
	/// Extra height of the highlighted element over a normal one. It also sets the fling
	/// sensitivity: 70 / 10 = 7 px of averaged movement per index step.
	/// </summary>
	const float m_highlightedElementAdditionalHeight = 70;
	/// <summary>
	/// Recomputed in Awake as template height plus 70, so a 70 px template gives 140.
	/// </summary>
	float m_heighlightedElementHeight = 100;
	const int m_startAnimationOffset = 1;


	UI_ReeflistElement m_currentTargetReef;
	ScrollState m_scrollState;
	int m_scrollTargetIdx;
	const int m_highlighted_ElementIdx = 0;
	/// <summary>
	/// Static: written from the scroll target when a scene unloads, and returned by getIndexOfReef
	/// when no reef matches.
	/// </summary>
	static int M_STARTING_SELECTED_IDX = -1;
	/// <summary>
	/// Guards onAppInitialized so the cards are created only once.
	/// </summary>
	bool m_isReeflistInitialized = false;
	/// <summary>
	/// Height of the element nearest the anchor in the previous Update. Comparing against it tells
	/// whether that element is growing or shrinking, and this picks the scale factor.
	/// </summary>
	private float m_lastScaleFac = 0f;

	// for scrolling
	const int m_lastPointerPositionsY_count = 5;
	/// <summary>
	/// Rolling history of pointer y, oldest first; Update shifts it on each drag frame and pointer
	/// up uses it to estimate fling speed.
	/// </summary>
	float[] m_lasterPointerPositionsY = new float[m_lastPointerPositionsY_count];
	/// <summary>
	/// Screen pixels the pointer may move between down and up and still count as a click.
	/// </summary>
	float m_checkForClickDistance = 15;
	Vector3 m_pointerDownPos = Vector3.zero;
	/// <summary>
	/// Pointer position at the previous drag frame. Update uses the difference to it as this
	/// frame's scroll delta and then replaces it.
	/// </summary>
	Vector3 m_pointerDownPosForScrollUpdate = Vector3.zero;

	//
	public UI_ReeflistElement getFirstAvailableReeflistElement()
	{
		// Priority: the last entry of the free reef list if a card has that ID, then the card at
		// m_start_reeflist_at_index if its reef is available, then the first available card, else
		// null. The search covers all cards, including ones hidden by the filter.
		if (PurchaseManagerInitializer.instance.freeReefs.Count > 0)
		{
			// Only the last free reef ID is looked up; if no card has it, the search falls through
			// to the index and availability checks.
			string firstFreeReefID = PurchaseManagerInitializer.instance.freeReefs[PurchaseManagerInitializer.instance.freeReefs.Count - 1];
			for(int i=0; i<m_reefElementsReferenceList.Count; i++)
			{
				if (m_reefElementsReferenceList[i].reefID == firstFreeReefID)
					return m_reefElementsReferenceList[i];
			}
		}

		// The range check guards the index before the list is read at it.
		bool isStart_reeflist_index_applicable = m_reefElementsReferenceList.Count > m_start_reeflist_at_index;
		if (isStart_reeflist_index_applicable && m_reefElementsReferenceList[m_start_reeflist_at_index].reefInfo.isAvailable)
			return m_reefElementsReferenceList[m_start_reeflist_at_index];

		for (int i=0; i<m_reefElementsReferenceList.Count; i++)
		{
			if (m_reefElementsReferenceList[i].reefInfo.isAvailable)
				return m_reefElementsReferenceList[i];
		}
		return null;
	}

	public UI_ReeflistElement getFirstUnavailableReeflistElement()
	{
		// Returns the first card in full-list order whose reef is unavailable, or null if there is
		// none.
		for (int i=0; i<m_reefElementsReferenceList.Count; i++)
		{
			if (!m_reefElementsReferenceList[i].reefInfo.isAvailable)
				return m_reefElementsReferenceList[i];
		}
		return null;
	}

	public int reefElementsCount
	{
		// Counts filtered elements only, not all created cards.
		get { return m_filteredReefElementsReferenceList.Count; }
    }

    public Filter filter
    {
        get { return m_filter; }
    }

	public void updateReefElementsListBySearchText(string text)
    {
        // Example: "Blue Hole" gives the keys "blue" and "hole". A double space yields an empty
        // key, which matches every name. The list is refiltered immediately.
        string new_text = text.ToLower();
        m_filter.searchFilterKeys = new_text.Split(' ');
        updateReefElementsListByAllFilters();
    }

    bool fulfilsFilterRequirements(UI_ReeflistElement elem, Filter filter)
    {
        // The shown name is lowercased and stripped of spaces, so a key can span words: "bluehole"
        // matches a card labelled "Blue Hole". The first failing criterion returns false.
        string reef_name = elem.reefNameText.text.ToLower();
        reef_name = reef_name.Replace(" ", string.Empty);
        foreach (string search_key in filter.searchFilterKeys)
        {
            if (!reef_name.Contains(search_key))
                return false;
        }

        // An inactive filter still applies the search text; only the remaining criteria are
        // bypassed.
        if (!filter.isActive)
            return true;

        bool foundLocationMatch = false;
        foreach(string location in filter.enabledLocations)
        {
            // The city is lowercased, but enabledLocations entries are compared as stored, so they
            // only match when they are already lowercase.
            if(location == elem.nearestCity.ToLower())
            {
                foundLocationMatch = true;
                break;
            }
        }
        if (!foundLocationMatch)
            return false;

        // filter for availability ( chilled or vr )
        if ( (filter.availibilityState == 1 && !elem.reefInfo.isAvailable)
                || (filter.availibilityState == 2 && elem.reefInfo.isAvailable)
            )
            return false;

        // filter for content
        if ( 
                ( filter.infoFilter.hasBigFish && !elem.reefInfo.hasBigFish )
                ||  ( filter.infoFilter.hasCorals && !elem.reefInfo.hasCorals )
                || (filter.infoFilter.hasFish && !elem.reefInfo.hasFish)
                || ( filter.infoFilter.hasWrecks && !elem.reefInfo.hasWrecks )
                || ( filter.infoFilter.entry != 0 && filter.infoFilter.entry != elem.reefInfo.entry )
                || ( filter.infoFilter.challenge != 0 && filter.infoFilter.challenge != elem.reefInfo.challenge ) 
            )
            return false;

        return true;
    }

	public void updateReefElementsListByAllFilters()
    {
        // New collections are assigned rather than cleared, so a list reference taken earlier
        // keeps the old contents.
        m_filteredReefElementsReferenceList = new List<UI_ReeflistElement>();
        m_filteredReefElementsListIndexLookupDict = new Dictionary<UI_ReeflistElement, int>();

        
        // determine filtered reefes
        foreach (UI_ReeflistElement elem in m_reefElementsReferenceList)
        {
            // Non-matching cards are deactivated rather than destroyed, so a wider filter later
            // brings them back without rebuilding.
            if ( fulfilsFilterRequirements(elem, m_filter) )
            {
                elem.gameObject.SetActive(true);
                m_filteredReefElementsReferenceList.Add(elem);
            } 
            else
            {
                elem.gameObject.SetActive(false);
            }
        }

        // Indices follow the filtered order, so they differ from full-list indices once anything
        // is hidden.
        for (int i = 0; i < m_filteredReefElementsReferenceList.Count; i++)
        {
            m_filteredReefElementsListIndexLookupDict.Add(m_filteredReefElementsReferenceList[i], i);
        }

        if (m_filteredReefElementsReferenceList.Count > 0)
        {
            float currentWorldPos_y = 0f;
            bool use_darker_color = true;

            // For a non-empty list this is always 0, so the first range below is empty and the y
            // offset stays 0. The first element gets the highlighted height at y 0, and the rest
            // follow at the normal height.
            int initialHighlighted_idx = Mathf.Min(0, m_filteredReefElementsReferenceList.Count - 1);
            currentWorldPos_y -= -initialHighlighted_idx * m_reefElementHeight;


            // The offset and colour flag are passed by ref, so the three ranges continue one
            // layout and one colour alternation.
            updateReefElementsPositions(0, initialHighlighted_idx, m_filteredReefElementsReferenceList, m_reefElementHeight,
                                        ref currentWorldPos_y, ref use_darker_color);

            updateReefElementsPositions(initialHighlighted_idx, initialHighlighted_idx + 1, m_filteredReefElementsReferenceList, m_heighlightedElementHeight,
                                        ref currentWorldPos_y, ref use_darker_color);

            updateReefElementsPositions(initialHighlighted_idx + 1, m_filteredReefElementsReferenceList.Count, m_filteredReefElementsReferenceList, m_reefElementHeight,
                                        ref currentWorldPos_y, ref use_darker_color);

            // Fires the change event only if the first filtered element differs from the current
            // target.
            setCurrentTargetReef(m_filteredReefElementsReferenceList[initialHighlighted_idx]);

            // Adding the last height undoes the final subtraction, so this is the last element's
            // own anchored y, which Update divides by to place the thumb.
            m_filteredListPixelLength = currentWorldPos_y + m_filteredReefElementsReferenceList[m_filteredReefElementsReferenceList.Count - 1].rectTransform.rect.height;

            // The list grows toward negative y, so the length is negative and the leading minus
            // makes the ratio positive. Example: 5 elements at 70 with one at 140 end at y = -420;
            // adding the last height gives -350, so the bar is 140/350 = 0.4 of the background,
            // capped at the full height.
            // One element has nothing to scroll (length 0): the divisor is capped so the bar fills the track.
            m_scrollbar_bar.sizeDelta = new Vector2(m_scrollbar_bar.sizeDelta.x, Mathf.Min(-m_heighlightedElementHeight / Mathf.Min(m_filteredListPixelLength, -m_heighlightedElementHeight) * m_scrollbar_background.rect.height, m_scrollbar_background.rect.height));
        }
        else
        {
            // Null clears the target and fires the change event if a target was set.
            setCurrentTargetReef(null);
            m_scrollbar_bar.sizeDelta = new Vector2(m_scrollbar_bar.sizeDelta.x, 0f);
            m_filteredListPixelLength = 0f;
        }

        // The scroll state is reset, so Update does not keep animating toward an index from the
        // previous filter result; the list stays as laid out above.
        m_scrollTargetIdx = 0;
        m_scrollState = ScrollState.NONE;

        foreach (UI_ReeflistElement element in m_filteredReefElementsReferenceList)
        {
            // update() is called only on the elements that remain visible.
            element.update();
        }
        // Listeners receive the new filtered count, including 0.
        EventManager.instance.fire("OnReefElementsCountChanged", m_filteredReefElementsReferenceList.Count);
    }

    void updateReefElementsPositions(int startIdx, int endIdx, List<UI_ReeflistElement> reefElementsReferenceList, float heightStep, ref float current_Y_offset, ref bool useDarkerColor)
    {
        // Lays out elements [startIdx, endIdx) top-down: each gets the current offset as its y and
        // heightStep as its height, then the offset drops by that height. Example: from 0 with
        // steps 140 and then 70, elements land at 0 and -140, and the offset ends at -210. Colours
        // are re-applied so the alternation follows the filtered order.
        for (int i = startIdx; i < endIdx; i++)
        {
            UI_ReeflistElement uiReeflistElem = reefElementsReferenceList[i];
            RectTransform rt = uiReeflistElem.rectTransform;
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, current_Y_offset);
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, heightStep);
            current_Y_offset -= heightStep;

            if (useDarkerColor)
            {
                uiReeflistElem.initColors(m_ReefElementBackgroundColor_1, m_isReefElementSelectedBackgroundColor, m_selectorColor);
            } else
            {
                uiReeflistElem.initColors(m_ReefElementBackgroundColor_0, m_isReefElementSelectedBackgroundColor, m_selectorColor);
            }
            useDarkerColor = !useDarkerColor;
                    
        }
    }


	public ScrollState scrollState {get { return m_scrollState; }}

	public bool processAsRegionBundle { get { return m_processAsRegionBundle; } }

	// -----------------------------------------------------------------
	int getIndexOfReef(string reefID)
	{
		// Linear search by reef ID in the full list. If no reef matches, the current static start
		// index is returned, so onSceneUnloaded leaves it unchanged.
		for (int i = 0; i < m_reefElementsReferenceList.Count; i++)
		{
			if(m_reefElementsReferenceList[i].reefID == reefID)
				return i;
		}

		return M_STARTING_SELECTED_IDX;
	}

	public float reefElementHeight {get{return m_reefElementHeight;}}
	/// <summary>
	/// Returns the fixed 70 px extra, not the full highlighted height.
	/// </summary>
	public float highlightedElementAdditionalHeigt {get{return m_highlightedElementAdditionalHeight;}}
	public UI_ReeflistElement currentTargetReef {get{return m_currentTargetReef;}}


	public static List<string> getAvailableLocationsFromLocationsMenuFilter()
	{
		// Static and based on the scene hierarchy rather than this instance. If any step of the
		// path is missing, the result is an empty list.
		var availableLocations   = new List<string> ();


		// The walk starts at the parent of the controller held by RegionMapReferences and descends
		// Filter/Menu/Scroll View/Viewport/Content/LocationsMenu.
		Transform filterTransform = RegionMapReferences.instance.refs.UI_reeflistController.transform.parent.Find ("Filter");
		if (filterTransform != null) {
			Transform menu = filterTransform.Find ("Menu");
			if (menu != null) {

				Transform scrollView = menu.Find ("Scroll View");
				if (scrollView != null) {

					Transform viewPort = scrollView.Find ("Viewport");
					if (viewPort != null) {

						Transform content = viewPort.Find ("Content");
						if (content != null) {

							Transform locationsMenu = content.Find ("LocationsMenu");
							if(locationsMenu != null)
							{
								for(int i=0; i<locationsMenu.childCount; i++)
								{
									// Each child toggle yields one city name, parsed from the
									// toggle's object name.
									string locationName = UI_Filter.parseCityNameFromToggleName(locationsMenu.GetChild(i).name);
									availableLocations.Add(locationName);
								}
							}
						}
					}
				}
			}
		}

		return availableLocations;
	}

	void Awake()
    {
        // Every location found in the menu starts enabled, so the initial filter hides nothing by
        // location.
        m_filter.enabledLocations = new List<string>();

        var availableLocations = getAvailableLocationsFromLocationsMenuFilter();
        foreach (var cLocation in availableLocations)
		{
			m_filter.enabledLocations.Add(cLocation);
		}

        m_filter.searchFilterKeys = new string[1];
        // A single empty key passes every name, because Contains with an empty string is true.
        m_filter.searchFilterKeys[0] = string.Empty;

        // content Filter
        m_filter.infoFilter.hasBigFish   = false;
        // Content flags start cleared and entry starts at 0, so there is no content constraint at
        // first.
        m_filter.infoFilter.hasCorals = false;
        m_filter.infoFilter.hasFish   = false;
        m_filter.infoFilter.hasWrecks = false;
        m_filter.infoFilter.entry = 0;

        
		RectTransform rt = m_reeflistElement.GetComponent<RectTransform>();
		// Card heights follow the template's rect, so the layout matches the prefab: normal =
		// template height, highlighted = that plus 70.
		m_reefElementHeight = rt.rect.height;
        m_heighlightedElementHeight = m_reefElementHeight + m_highlightedElementAdditionalHeight;

        // The template is hidden so it does not show as a card; onAppInitialized re-enables it
        // only while cloning.
        m_reeflistElement.gameObject.SetActive(false);

        m_scrollTargetIdx = 0;
    }


	private void OnEnable() 
	{
		// Subscribed on each enable; the handler unsubscribes itself after running once.
		SceneManager.sceneUnloaded += onSceneUnloaded;

		EventManager.instance.register ("OnAppInitialized", onAppInitialized);
		// If initialization happened before this component was enabled, the event was already
		// missed, so the handler runs directly; its flag prevents a second build.
		if (AppInitializer.instance.IsInitialized)
			onAppInitialized ();
	}

	private void Start()
	{
		
	}

	private void onSceneUnloaded(Scene scene)
	{
		// Stores the current scroll target as a full-list index. The filtered index is translated
		// through the reef ID, because the two lists differ once filtered.
		if (m_filteredReefElementsReferenceList.Count > 0) {
			UI_ReeflistElement targetReef = m_filteredReefElementsReferenceList [m_scrollTargetIdx];
			M_STARTING_SELECTED_IDX = getIndexOfReef (targetReef.reefID);
		}
		// Because the handler removes itself, it runs only for the first scene unload after each
		// OnEnable.
		SceneManager.sceneUnloaded -= onSceneUnloaded;
	}

	public bool isReeflistInitialized { get { return m_isReeflistInitialized; } }

	void onAppInitialized () {

		// Distance units follow the lengthUnits of the region matching the loaded region scene, or
		// else the custom app ID. Values other than "metric" or "imperial" leave the setting
		// unchanged.
		if (ReefLoader.instance.RegionList != null) {
			if (!string.IsNullOrEmpty (AppInfo.instance.currentLoadedRegionScene)) {
				foreach (var regionItem in ReefLoader.instance.RegionList.regions) {
					if (regionItem.info.id == AppInfo.instance.currentLoadedRegionScene) {
						if (regionItem.lengthUnits == "metric") {
							AppSettings.instance.Localization.UserDistanceUnitType = Localization.DistanceUnitType.Meter;
						} else if (regionItem.lengthUnits == "imperial") {
							AppSettings.instance.Localization.UserDistanceUnitType = Localization.DistanceUnitType.Foot;
						}
						break;
					}
				}
			} else if (!string.IsNullOrEmpty (AppInfo.instance.customAppId)) {
				foreach (var regionItem in ReefLoader.instance.RegionList.regions) {
					if (regionItem.info.id == AppInfo.instance.customAppId) {
						if (regionItem.lengthUnits == "metric") {
							AppSettings.instance.Localization.UserDistanceUnitType = Localization.DistanceUnitType.Meter;
						} else if (regionItem.lengthUnits == "imperial") {
							AppSettings.instance.Localization.UserDistanceUnitType = Localization.DistanceUnitType.Foot;
						}
						break;
					}
				}
			}
		}

		Debug.Log ("OnAppInitialized");
		// The cards are built once; calls after a successful build repeat only the unit setup
		// above.
		if (!m_isReeflistInitialized) {
			var reefList = ReefLoader.instance.ReefList;
			var reefsList = reefList.reefs;

			Debug.Log ("processAsRegionBundle: " + m_processAsRegionBundle + 
						" ćurrLoadRegSc: " + AppInfo.instance.currentLoadedRegionScene +  " reglist: " + ReefLoader.instance.RegionList);
			// 1) filter reef list for reefs that exist in current reef bundle
			if (!m_processAsRegionBundle && !string.IsNullOrEmpty (AppInfo.instance.currentLoadedRegionScene) && ReefLoader.instance.RegionList != null) {
				// Case 1: keep only reefs whose IDs the loaded region lists, in reef-list order.
				// The first region with a matching ID is used, and if none matches the list ends
				// up empty.
				List<ReefList.Item> rl = new List<ReefList.Item> ();
				foreach (var regionItem in ReefLoader.instance.RegionList.regions) {

					if (regionItem.info.id == AppInfo.instance.currentLoadedRegionScene) {
						foreach (var reef in reefsList) {
							if (regionItem.reefs.Contains (reef.id))
								rl.Add (reef);
						}
						break;
					}
				}
				reefsList = rl;
			} else if (ReefLoader.instance.RegionList != null && m_processAsRegionBundle) {
				// Case 2: in region-bundle mode each region becomes a list item.
				reefsList = ReefLoader.instance.RegionList.regionsAsReeflistItem;
			} else if (!string.IsNullOrEmpty (AppInfo.instance.customAppId)) {
				// Case 3: the same narrowing as case 1, keyed by the custom app ID. When none of
				// the cases applies, every reef of the reef list is kept.
				List<ReefList.Item> rl = new List<ReefList.Item> ();
				foreach (var regionItem in ReefLoader.instance.RegionList.regions) {

					if (regionItem.info.id == AppInfo.instance.customAppId) {
						foreach (var reef in reefsList) {
							if (regionItem.reefs.Contains (reef.id))
								rl.Add (reef);
						}
						break;
					}
				}
				reefsList = rl;
			}


			//
			User user = PlayerPrefsDatabase.instance.getUser ();
			// Access to the loaded region itself counts like super-user access below and skips
			// per-reef filtering; it is only checked outside region-bundle mode.
			bool isCurrentLoadedRegionInAccessbileReefs = false;
			if (user != null && !m_processAsRegionBundle && !string.IsNullOrEmpty (AppInfo.instance.currentLoadedRegionScene)) {
				foreach (var accessibleReef_id in user.accessible_reefs) {
					if (accessibleReef_id == AppInfo.instance.currentLoadedRegionScene) {
						isCurrentLoadedRegionInAccessbileReefs = true;
						break;
					}
				}
			}
				
			// 2) filter reef list for reefs that is accessible to user
			if ( user == null) {    
				Debug.Log ("The app either doesn't have a login or the user is signed out / unregistered.");
			} else if ( user.isSuperUser || isCurrentLoadedRegionInAccessbileReefs) {
				Debug.Log ("The user is a super user and has access to all reefs of the reeflist");
			} else  {
				Debug.Log ("The user is not a super user and the app has login data saved");
				// if not admin, kick out inaccessbile reefs
				List<ReefList.Item> rl = new List<ReefList.Item> ();
				// Keeps reefs whose IDs are in the user's accessible list, preserving the current
				// order.
				foreach (var reef in reefsList) {
					if (user.accessible_reefs.Contains (reef.id))
						rl.Add (reef);
				}

				if (!m_processAsRegionBundle && !string.IsNullOrEmpty (AppInfo.instance.currentLoadedRegionScene) && ReefLoader.instance.RegionList != null) {

				} else {
					// adds the regions of all accessible reefs, for apps with more than one region
					List<RegionList.RegionItem> regionItems = new List<RegionList.RegionItem> ();
					// Each region that lists an accessible reef ID is collected once; the breaks
					// stop at the first region listing that ID.
					foreach (var reef_id in user.accessible_reefs) {
						bool foundReef = false;
						foreach (var regionItem in ReefLoader.instance.RegionList.regions) {
							foreach (var regionReef_id in regionItem.reefs) {
								if (regionReef_id == reef_id) {
									if (!regionItems.Contains (regionItem))
										regionItems.Add (regionItem);
									foundReef = true;
									break;
								}
							}
							if (foundReef)
								break;
						}
					}
					foreach (var regionItem in regionItems) {
						// A region info item already in the list is not added again.
						if (!rl.Contains (regionItem.info))
							rl.Add (regionItem.info);
					}
				}

				reefsList = rl;

			}

			// Returning here leaves the flag unset and the handler registered, so a later
			// OnAppInitialized event retries the build.
			if (reefsList.Count == 0) {
				Debug.LogError ("THIS USER HAS NO ACCESSIBLE REEFS!");
				return;
			}

			//    sorting
			reefsList = sortByPosition (reefsList, m_startSortingFromTop);

			// With the index fixed at 0, the first item in sorted order becomes the scroll target.
			M_STARTING_SELECTED_IDX = 0; // range -1 ... max(reefsList.Count)
			if (M_STARTING_SELECTED_IDX < 0) {
				string desiredInitialReef_id = reefsList [m_start_reeflist_at_index].id;
				if (PurchaseManagerInitializer.instance.freeReefs.Count > 0) 
				{
					desiredInitialReef_id = PurchaseManagerInitializer.instance.freeReefs [PurchaseManagerInitializer.instance.freeReefs.Count - 1];
				}
				for (int i = 0; i < reefsList.Count; i++) 
				{
					if (reefsList [i].id == desiredInitialReef_id) 
					{
						M_STARTING_SELECTED_IDX = i; // beginn with selecting this element
						break;
					}
				}
			}

			// shortcut to scroll towards an objective
			m_scrollTowardTarget.anchoredPosition = new Vector2 (m_scrollTowardTarget.anchoredPosition.x, 0 * m_reefElementHeight);


			// initial order for visual arrangement
			int initialHighlighted_idx = M_STARTING_SELECTED_IDX + 1;
			// The highlighted card starts one past the target. When that runs past the end it
			// becomes the second-to-last, floored at 0. Example: 1 reef gives 1, then -1, then 0;
			// 2 reefs keep 1.
			if (initialHighlighted_idx >= reefsList.Count) 
			{
				// the last card should be in the middle but should never exceed the boundaries
				initialHighlighted_idx = reefsList.Count - 1 - Mathf.Abs (1);
				if (initialHighlighted_idx < 0)
					initialHighlighted_idx = 0;
			}
			float currentWorldPos_y = 0;
			// Cards above the highlighted one get positive y, so the highlighted card starts at y
			// 0. Example with a 70 px template and index 1: card 0 at 70, card 1 (140 high) at 0,
			// card 2 at -140.
			currentWorldPos_y += m_reefElementHeight * (initialHighlighted_idx);
			int current_selectedIdx = initialHighlighted_idx;
			bool use_darker_color = true;




			// the instantiate process, which fills the m_reefElementsReferenceList with data
			var sb_timer = TimingUtil.StartTiming ("ReefListElements_Instantiation");
			// The template is active while cloning, so the clones start active; it is destroyed
			// afterwards.
			m_reeflistElement.gameObject.SetActive (true);
			// Reset before any card requests its thumbnail.
			ReefDataUtil.resetLinearReefThumbQueue ();
			// The same three-range split as in filtering (normal, highlighted, normal), sharing
			// the offset and colour flag by ref; calls run in index order, so list positions match
			// item indices.
			instantiateReefElements (0, current_selectedIdx, reefsList, m_reefElementsReferenceList, 
									m_reefElementHeight, ref currentWorldPos_y, ref use_darker_color);

			instantiateReefElements (current_selectedIdx, current_selectedIdx + 1, reefsList, m_reefElementsReferenceList, 
									m_heighlightedElementHeight, ref currentWorldPos_y, ref use_darker_color);

			instantiateReefElements (current_selectedIdx + 1, reefsList.Count, reefsList, m_reefElementsReferenceList, 
									m_reefElementHeight, ref currentWorldPos_y, ref use_darker_color);
			sb_timer.Finish("Instantiation", true);

			// Subtracting the starting offset measures from card 0 rather than from y 0. Example
			// with 4 cards, a 70 px template and index 1: the offset ends at -280; adding the last
			// height gives -210, the last card's y; minus 70 gives -280. Update then starts the
			// scrollbar at 1 - (-210 / -280) = 0.25.
			m_filteredListPixelLength = currentWorldPos_y + m_reefElementsReferenceList[m_reefElementsReferenceList.Count - 1].rectTransform.rect.height - m_reefElementHeight * initialHighlighted_idx;
			// Same thumb sizing as after filtering, using this length.
			m_scrollbar_bar.sizeDelta = new Vector2 (m_scrollbar_bar.sizeDelta.x, Mathf.Min (-m_heighlightedElementHeight / Mathf.Min (m_filteredListPixelLength, -m_heighlightedElementHeight) * m_scrollbar_background.rect.height, m_scrollbar_background.rect.height));

			// Indices here are positions in sorted order.
			for (int i = 0; i < m_reefElementsReferenceList.Count; i++)
			{
				m_reefElementsListIndexLookupDict.Add(m_reefElementsReferenceList[i], i);
			}

			// destroy the template
			Destroy (m_reeflistElement.gameObject);

			// init the current reef, filtered reefs
			setCurrentTargetReef(m_reefElementsReferenceList[current_selectedIdx]);
			// Nothing is filtered out at first: the filtered list starts as a copy of the full
			// list, and m_filter is not applied here.
			foreach(UI_ReeflistElement element in m_reefElementsReferenceList)
			{
				m_filteredReefElementsReferenceList.Add(element);
			}
			for (int i = 0; i < m_filteredReefElementsReferenceList.Count; i++)
			{
				m_filteredReefElementsListIndexLookupDict.Add(m_filteredReefElementsReferenceList[i], i);
			}

			//
			m_scrollTargetIdx = M_STARTING_SELECTED_IDX;

			// Clamping keeps the target a valid filtered index; with start index 0 and at least
			// one card it stays 0.
			m_scrollTargetIdx = Mathf.Clamp(m_scrollTargetIdx, 0, m_filteredReefElementsReferenceList.Count-1);

			m_scrollState = ScrollState.SCROLL_TOWARDS_TARGET; // after creation, the scroll state will be towards the current selection

			// Set only after every list and dictionary is filled, so the guard above skips a
			// repeat build.
			m_isReeflistInitialized = true;

			EventManager.instance.fire("OnReefElementsCountChanged", m_filteredReefElementsReferenceList.Count);
			// Unregistered only after a successful build.
			EventManager.instance.unregister ("OnAppInitialized", onAppInitialized);

			Debug.Log ("ON REEFLIST INITIALIZED");
			EventManager.instance.fire ("OnReefListUIInitialized");
		}
	}

    float calcWorldPosY(int idx, int highlightedIdx)
    {
        int delta_i = (idx - highlightedIdx);
        if (delta_i <= -1)
        {
            return idx * m_reefElementHeight;
        }
        else if (delta_i >= +1)
        {
            return idx * m_reefElementHeight + m_reefElementHeight;
        }
        else
        {
            return idx * m_reefElementHeight + m_reefElementHeight * 0.5f;
        }
    }

    void instantiateReefElements(int startIdx, int endIdx, List<ReefList.Item> reefListList, List<UI_ReeflistElement> reefElementsReferenceList, float heightStep, ref float current_Y_offset, ref bool useDarkerColor)
    {
        // Clones the template for items [startIdx, endIdx), lays each out like
        // updateReefElementsPositions and appends it to the given list.
        for (int i = startIdx; i < endIdx; i++)
        {
            ReefList.Item reefItem = reefListList[i];

            // template for instantiates of the reefelements

            RectTransform rt = Instantiate(m_reeflistElement, transform) as RectTransform; // index i

            // Same top-down step as the layout pass: y is the current offset, then the offset
            // drops by heightStep.
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, current_Y_offset);
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, heightStep);
            current_Y_offset -= heightStep;


            // because english translations are mandatory:
            string title_key = reefItem.id + "_title";
            string description_key = reefItem.id + "_description";
            string excerpt_key = reefItem.id + "_excerpt";

            // The reef's languages are registered under the reef ID only when its title key is
            // missing, so a reef already known to the localization manager is not added again.
            if (!LocalizationManager.instance.containsKey(title_key))
            {
                LocalizationManager.instance.addLanguage(reefItem.id, reefItem.languages);
            }

            UI_ReeflistElement uiReeflistElem = rt.GetComponent<UI_ReeflistElement>();
            Text nameText = uiReeflistElem.reefNameText;
            // The label holds the key and gets a TextLocalizer; the object name uses the same key.
            nameText.text = title_key;
            nameText.gameObject.AddComponent<TextLocalizer>();
            rt.name = title_key;


            // -------
            uiReeflistElem.reefDescription = description_key;
            uiReeflistElem.reefExcerpt = excerpt_key;
            uiReeflistElem.reefName = title_key;
            uiReeflistElem.reefID = reefItem.id;
            // GPS is stored as (lat, lon).
            uiReeflistElem.gpsPosition = new Vector2(reefItem.gps.lat, reefItem.gps.lon);
            // The image stays transparent until its thumbnail arrives.
            uiReeflistElem.reefImage.color = Color.clear;
            // The thumbnail is delivered later through a callback, with this controller passed
            // along.
            ReefDataUtil.getReefThumbImageLinear(reefItem.id, thumbImage =>
            {
                if (uiReeflistElem != null) // be sure to have valid reference in case of external model destruction
                {
                    uiReeflistElem.reefImage.sprite = thumbImage;
                    uiReeflistElem.reefImage.color = Color.white; // Hint: prevent raycast on hidden reefimages

                }
            }, this);


            // Keys follow reefID_hotspot_<index>_title; for example, hotspot 2 of reef X gives
            // X_hotspot_2_title. Every key goes to the card, even when it was registered earlier.
            List<string> hotspot_keys = new List<string>();
            for (int hotspot_idx = 0; hotspot_idx < reefItem.hotspots.Count; hotspot_idx++)
            {
                ReefList.HotspotItem hotspotItem = reefItem.hotspots[hotspot_idx];
                string hotspot_key = reefItem.id + "_hotspot_" + hotspot_idx + "_title";
                hotspot_keys.Add(hotspot_key);

                if (!LocalizationManager.instance.containsKey(hotspot_key))
                {
                    // Language-to-title map for one hotspot, built only when its key is missing.
                    Dictionary<SystemLanguage, string> language_keys = new Dictionary<SystemLanguage, string>();
                    foreach (var langItem in hotspotItem.languages)
                    {
                        SystemLanguage mappedLanguage = LocalizationManager.instance.getSystemLanguageFromReeflistLanguageCode(langItem.code);
                        // as in LocalizationManager.addLanguage: an unknown code (English) replaces no earlier entry
                        if (language_keys.ContainsKey(mappedLanguage) && langItem.code.ToLower() != "en")
                            continue;
                        // Assigning through the indexer lets an "en" entry (any case) replace an
                        // earlier entry mapped to the same language; other codes keep the first
                        // entry.
                        language_keys[mappedLanguage] = langItem.title;
                    }

                    LocalizationManager.instance.addLanguage(hotspot_key, language_keys);
                }
            }

            //
            uiReeflistElem.updateContentElements(reefItem.hotspotsCount, reefItem.toursCount, reefItem.maxTourDepth,
                            reefItem.entry, reefItem.challenge, reefItem.wrecks,
                            reefItem.bigFish, reefItem.fish, reefItem.corals, hotspot_keys);

            // The reef's version code is handed to the card.
            uiReeflistElem.updateLocalReefVersionState(reefItem.versionCode);

            // Colour choice flips per card, continuing across calls through the ref flag.
            if (useDarkerColor)
            {
                uiReeflistElem.initColors(m_ReefElementBackgroundColor_1, m_isReefElementSelectedBackgroundColor, m_selectorColor);
            }
            else
            {
                uiReeflistElem.initColors(m_ReefElementBackgroundColor_0, m_isReefElementSelectedBackgroundColor, m_selectorColor);
            }
            useDarkerColor = !useDarkerColor;

            // Appended in index order, so the list position equals the item index when the calls
            // cover consecutive ranges.
            reefElementsReferenceList.Add(uiReeflistElem);
        }
    }

	// sorting
	List<ReefList.Item> sortByPosition(List<ReefList.Item> list, bool startSortingFromTop = true)
	{
		// Greedy nearest-neighbour path on the region map: it starts at the item with the highest
		// map y (lowest when startSortingFromTop is false) and repeatedly appends the closest
		// remaining item to the last one appended. The caller only passes a non-empty list, and
		// the cost grows with the square of the count. The copy is consumed, and the input list is
		// left untouched.
		List<ReefList.Item> work_list = new List<ReefList.Item>();
		foreach(var item in list)
		{
			work_list.Add(item);
		}

		List<ReefList.Item> retVal = new List<ReefList.Item>();

		// start with the uppermost reef item
		ReefList.Item current_item = work_list[0];
		int forRemovalIdx = 0;

		Vector2 current_posOnMap = new Vector2(current_item.gps.lat, current_item.gps.lon);
        // Positions come from the region map's marker placement for the gps pair, so the order
        // follows the on-screen layout rather than raw coordinates.
        Vector2 current_posOnMapWorldCoords = RegionMapReferences.instance.refs.UI_regionMap.calcReefMarkerPositionOnRegionMap(current_posOnMap);


        // The strict comparison keeps the earliest item on ties.
        for (int i = 0; i < work_list.Count; i++)
		{
			ReefList.Item i_item = work_list[i];
			Vector2 i_posOnMap = new Vector2(i_item.gps.lat, i_item.gps.lon);
            Vector2 i_posOnMapWorldCoords = RegionMapReferences.instance.refs.UI_regionMap.calcReefMarkerPositionOnRegionMap(i_posOnMap);

            if (startSortingFromTop)
            {
                if (i_posOnMapWorldCoords.y > current_posOnMapWorldCoords.y)
                {
                    current_item = i_item;
                    forRemovalIdx = i;
                    current_posOnMapWorldCoords = i_posOnMapWorldCoords;
                }
            }
            else
            {
                if (i_posOnMapWorldCoords.y < current_posOnMapWorldCoords.y)
                {
                    current_item = i_item;
                    forRemovalIdx = i;
                    current_posOnMapWorldCoords = i_posOnMapWorldCoords;
                }

            }

        }
		retVal.Add(current_item);
		work_list.RemoveAt(forRemovalIdx);

		// Runs Count - 1 times, each consuming one remaining item. Example with map points
		// A(0,50), B(0,10), C(0,30) sorted from the top: A first, then C (20 away) over B (40),
		// then B.
		for (int lastSortedIdx = 0; lastSortedIdx < (list.Count - 1); lastSortedIdx++)
		{
			// in each iteration, we search for the closest element to the last added to the output list, remove it from input list and add it to output list
			ReefList.Item nearestElement = new ReefList.Item();
			int nearestIdx = -1;
			float nearestDist = float.MaxValue;

			ReefList.Item setReef = retVal[lastSortedIdx];
			Vector2 setpos_onmap = new Vector2(setReef.gps.lat, setReef.gps.lon);
            // Distances are measured from the item appended last.
            Vector2 setpos_onmapWorldCoords = RegionMapReferences.instance.refs.UI_regionMap.calcReefMarkerPositionOnRegionMap(setpos_onmap);


            for (int j = 0; j < work_list.Count; j++)
				{
					ReefList.Item j_item = work_list[j];
					Vector2 j_posOnMap = new Vector2(j_item.gps.lat, j_item.gps.lon);
                    Vector2 j_posOnMapWorldCoords = RegionMapReferences.instance.refs.UI_regionMap.calcReefMarkerPositionOnRegionMap(j_posOnMap);

                    Vector2 deltaVector = j_posOnMapWorldCoords - setpos_onmapWorldCoords;
					float distance = deltaVector.magnitude;

					// Strict comparison: on equal distances the earlier remaining item wins.
					if (distance < nearestDist)
					{
						nearestElement = j_item;
						nearestIdx = j;
						nearestDist = distance;
					}

				}

			retVal.Add(nearestElement);
			work_list.RemoveAt(nearestIdx);   
		}

		return retVal;
	}

	List<UI_ReeflistElement> sortByPosition(List<UI_ReeflistElement> list, bool startSortingFromTop = true)
	{
		List<UI_ReeflistElement> work_list = new List<UI_ReeflistElement>();
		foreach(var item in list)
		{
			work_list.Add(item);
		}

		List<UI_ReeflistElement> retVal = new List<UI_ReeflistElement>();

		// start with the uppermost reef item
		UI_ReeflistElement current_item = work_list[0];
		int forRemovalIdx = 0;

		for (int i = 0; i < work_list.Count; i++)
		{
			UI_ReeflistElement i_item = work_list[i];

            if (startSortingFromTop)
            {
                if (i_item.reefMarker.rectTransform.anchoredPosition.y > current_item.reefMarker.rectTransform.anchoredPosition.y)
                {
                    current_item = i_item;
                    forRemovalIdx = i;
                }
            } else
            {
                if (i_item.reefMarker.rectTransform.anchoredPosition.y < current_item.reefMarker.rectTransform.anchoredPosition.y)
                {
                    current_item = i_item;
                    forRemovalIdx = i;
                }
            }
		}
		retVal.Add(current_item);
		work_list.RemoveAt(forRemovalIdx);

		for (int lastSortedIdx = 0; lastSortedIdx < (list.Count - 1); lastSortedIdx++)
		{
			// in each iteration, we search for the closest element to the last added to the output list, remove it from input list and add it to output list
			UI_ReeflistElement nearestElement = null;
			int nearestIdx = -1;
			float nearestDist = float.MaxValue;

			UI_ReeflistElement setReef = retVal[lastSortedIdx];
			Vector2 setpos_onmap = setReef.reefMarker.rectTransform.anchoredPosition;

			for (int j = 0; j < work_list.Count; j++)
			{
				UI_ReeflistElement j_item = work_list[j];
				Vector2 j_posOnMap = j_item.reefMarker.rectTransform.anchoredPosition;

				Vector2 deltaVector = j_posOnMap - setpos_onmap;
				float distance = deltaVector.magnitude;

				if (distance < nearestDist)
				{
					nearestElement = j_item;
					nearestIdx = j;
					nearestDist = distance;
				}
			}

			retVal.Add(nearestElement);
			work_list.RemoveAt(nearestIdx);   
		}
		return retVal;
	}
	// --------------------


	public UI_ReeflistElement getClosestReefElement(Vector3 pos)
	{
		// Searches only the filtered elements, by world distance of their markers; returns null
		// when none are shown. Ties keep the earlier element.
		UI_ReeflistElement retVal = null;
		float nearestDist = float.MaxValue;

		foreach (UI_ReeflistElement i_element in m_filteredReefElementsReferenceList)
		{
			Vector3 deltaVec = i_element.reefMarker.thisTransform.position - pos;
			if (deltaVec.magnitude < nearestDist)
			{
				retVal = i_element;
				nearestDist = deltaVec.magnitude;
			}

		}

		return retVal;
	}

	public void scrollTowardsTarget(UI_ReeflistElement reefElement)
	{
		// Elements hidden by the filter are ignored, and the index and state stay unchanged.
		if(m_filteredReefElementsListIndexLookupDict.ContainsKey(reefElement))
		{
			m_scrollTargetIdx = m_filteredReefElementsListIndexLookupDict[reefElement];
			m_scrollState = ScrollState.SCROLL_TOWARDS_TARGET;
		}
	}
		
	// if we are in transition, set the target to another element, change state to SCROLL_TO_TARGET
	public void onReeflistElementPointerUp(UI_ReeflistElement reefElement)
	{
		// Short pointer travel counts as a click: the list scrolls to the tapped card, and if that
		// card already is the current target the selection is forwarded to it.
		if (isReefActionButtonReallyClicked())
		{
			scrollTowardsTarget(reefElement);

			// additonally to the default behavior, the function will process the selection action of the reefElement
			if (reefElement == m_currentTargetReef)
			{
				reefElement.onSelectedElementPointerUp();
			}

		}
		else
		{

			// the user tries to scroll, we catch his up position and calculate the target_idx
			float minDist = float.MaxValue;
			// A drag ends by snapping to the element nearest the anchor, then shifting the target
			// by fling momentum.
			int nearestIdx = 0;
			for (int i = 0; i < m_filteredReefElementsReferenceList.Count; i++)
			{
				RectTransform rt = m_filteredReefElementsReferenceList[i].rectTransform;
				float i_distance = Mathf.Abs(m_scrollTowardTarget.anchoredPosition.y - rt.anchoredPosition.y);
				if (i_distance < minDist)
				{
					nearestIdx = i;
					minDist = i_distance;
				}
			}
			m_scrollTargetIdx = nearestIdx;
			m_scrollState = ScrollState.SCROLL_TOWARDS_TARGET;
			// scroll a little (not the best method but it does the job)
			float avarageDelta = 0;
			// The differences telescope to the newest pointer y minus the oldest sample, so the
			// sum is the total movement across the history. Example: 84 px upward gives 84 / 6 =
			// 14, and 14 / 7 = 2 indices forward. The int cast truncates toward zero, so less than
			// 42 px in total moves no index.
			for (int i = 0; i < (m_lastPointerPositionsY_count - 1); i++)
			{
				avarageDelta += m_lasterPointerPositionsY[i + 1] - m_lasterPointerPositionsY[i];
			}
			avarageDelta += Input.mousePosition.y - m_lasterPointerPositionsY[m_lastPointerPositionsY_count - 1];
			avarageDelta = avarageDelta / 6f;
			m_scrollTargetIdx += (int)(avarageDelta / (m_highlightedElementAdditionalHeight / 10));
			// Clamped so a fast fling stops at the first or last filtered element.
			m_scrollTargetIdx = Mathf.Clamp(m_scrollTargetIdx, 0, m_filteredReefElementsReferenceList.Count - 1);
		}
	}

	public void onReeflistElementPointerDown()
	{
		// Both reference positions start at the press point: one stays fixed for the click test,
		// the other advances each drag frame.
		m_pointerDownPos = Input.mousePosition;
		m_pointerDownPosForScrollUpdate = Input.mousePosition;
		m_scrollState = ScrollState.SCROLL_WITH_POINTER;
		// Filling the history with the press y means a quick release carries no leftover motion
		// from an earlier drag.
		for (int i = 0; i < m_lastPointerPositionsY_count; i++)
		{
			m_lasterPointerPositionsY[i] = Input.mousePosition.y;
		}

	}

	public bool isReefActionButtonReallyClicked()
	{

		Vector3 pos = Input.mousePosition;

		// Screen distance since pointer down: with the 15 px threshold, 10 px of travel is a click
		// and 20 px is a drag.
		if ((pos - m_pointerDownPos).magnitude < m_checkForClickDistance)
		{
			return true;
		}
		return false;
	}

	// --------------------------------------------

	// scroll Target Transform is the transform: - heighlighted_element_pos = m_scrollTarget.pos

	void Update()
	{
		float scrollEvent_y = Input.mouseScrollDelta.y;

		// Deltas within 0.05 either way are ignored. Each wheel notch moves the target one index,
		// and wheel up moves toward index 0.
		if (scrollEvent_y > 0.05f || scrollEvent_y < -0.05f)
		{
			m_scrollTargetIdx -= Mathf.RoundToInt(Input.mouseScrollDelta.y);
			m_scrollTargetIdx = Mathf.Clamp(m_scrollTargetIdx, 0, m_filteredReefElementsReferenceList.Count - 1);
			m_scrollState = ScrollState.SCROLL_TOWARDS_TARGET;
		}

		//
		if(m_filteredReefElementsReferenceList.Count > 1)
		{
			RectTransform lastElement = m_filteredReefElementsReferenceList[m_filteredReefElementsReferenceList.Count - 1].rectTransform;

			// The last element's y divided by the list length is 1 before scrolling and 0 once
			// that element reaches y 0, so the relative position runs 0 to 1 down the free track.
			// Example: length -350 with the last element at -175 gives 0.5, placing the thumb
			// halfway.
			float currentRelativePosY = 1f - lastElement.anchoredPosition.y / m_filteredListPixelLength;

			m_scrollbar_bar.anchoredPosition = new Vector2(m_scrollbar_bar.anchoredPosition.x, -currentRelativePosY * (m_scrollbar_background.rect.height - m_scrollbar_bar.rect.height));
		}
		else if(m_filteredReefElementsReferenceList.Count > 0)
		{
			// A single element has nothing to scroll, so the thumb stays at the top.
			m_scrollbar_bar.anchoredPosition = new Vector2(m_scrollbar_bar.anchoredPosition.x, 0f);
		}


		// Both scroll modes need at least two elements, because they blend heights between the
		// nearest and second-nearest ones.
		if (m_filteredReefElementsReferenceList.Count > 1)
		{
			if (m_scrollState == ScrollState.SCROLL_TOWARDS_TARGET)
			{
				// The target element's distance to the anchor drives the ease; the element
				// actually moved and resized is the one nearest the anchor.
				RectTransform scrolling_element = m_filteredReefElementsReferenceList[m_scrollTargetIdx].rectTransform;
				float scrollPos = m_scrollTowardTarget.anchoredPosition.y;
				RectTransform scaling_element = null;
				// Nearest element to the anchor by y; ties keep the lower index.
				float minDist = float.MaxValue;
				int scalingElementIdx = 0;
				for (int element_idx = 0; element_idx < m_filteredReefElementsReferenceList.Count; element_idx++)
				{
					RectTransform rt = m_filteredReefElementsReferenceList[element_idx].rectTransform;
					float i_distance = Mathf.Abs(scrollPos - rt.anchoredPosition.y);
					if (i_distance < minDist)
					{
						scalingElementIdx = element_idx;
						scaling_element = rt;
						minDist = i_distance;
					}
				}

				// second nearest element
				RectTransform scalingElement2 = null;
				float dist2 = float.MaxValue;

				for (int element_idx = 0; element_idx < m_filteredReefElementsReferenceList.Count; element_idx++)
				{
					RectTransform rt = m_filteredReefElementsReferenceList[element_idx].rectTransform;
					float rtdist = Mathf.Abs(scrollPos - rt.anchoredPosition.y);
					if ((rt != scaling_element) && rtdist < dist2)
					{
						scalingElement2 = rt;
						dist2 = rtdist;
					}
				}

				// third nearest element, used when the second nearest one is not the right neighbour
				RectTransform scalingElement2_3 = null;
				float dist2_3 = float.MaxValue;

				for (int element_idx = 0; element_idx < m_filteredReefElementsReferenceList.Count; element_idx++)
				{
					RectTransform rt = m_filteredReefElementsReferenceList[element_idx].rectTransform;
					float rtdist = Mathf.Abs(scrollPos - rt.anchoredPosition.y);
					if ((rt != scaling_element) && (rt != scalingElement2) && rtdist < dist2_3)
					{
						scalingElement2_3 = rt;
						dist2_3 = rtdist;
					}
				}

				if (dist2 > Mathf.Abs((scaling_element.anchoredPosition.y) - (scalingElement2.anchoredPosition.y)))  // the outer elements are ignored here, because they have only one neighbour
				{
					if ((scalingElementIdx != 0) && (scalingElementIdx != (m_filteredReefElementsReferenceList.Count - 1)))
					{
						// For inner elements, the third nearest replaces the second when the
						// second is farther from the anchor than from the nearest element.
						dist2 = dist2_3;
						scalingElement2 = scalingElement2_3;
					}
				}

				//
				float deltaVal = scrollPos - scrolling_element.anchoredPosition.y;

				// Scale factor is 1 plus a ratio of the two blended heights, chosen by direction
				// and by whether the nearest element grew since the last frame. Heights stay
				// between normal and highlighted, so with 70 and 140 it lies between 1.5 and 3.
				float scaleFac = 1;
				if (deltaVal > 0)
				{
					if (scaling_element.sizeDelta.y > m_lastScaleFac)
					{
						scaleFac = 1 + scaling_element.sizeDelta.y / scalingElement2.sizeDelta.y;
					} else
					{
						scaleFac = 1 + scalingElement2.sizeDelta.y / scaling_element.sizeDelta.y;
					}
				} else
				{
					if (scaling_element.sizeDelta.y > m_lastScaleFac)
					{
						scaleFac = 1 + scalingElement2.sizeDelta.y / scaling_element.sizeDelta.y;
					} else
					{
						scaleFac = 1 + scaling_element.sizeDelta.y / scalingElement2.sizeDelta.y;
					}
				}

				// The nearest element is aimed past its position by deltaVal times the factor; the
				// ordering step then carries every other element along.
				Vector2 targetPos = new Vector2(scaling_element.anchoredPosition.x, scaling_element.anchoredPosition.y + (deltaVal * scaleFac));

				//  default reef element size
				for (int element_idx = 0; element_idx < m_filteredReefElementsReferenceList.Count; element_idx++)
				{
					// Heights are reset before the two blended ones are set, so at most two
					// elements are taller than normal at any time.
					RectTransform rt = m_filteredReefElementsReferenceList[element_idx].rectTransform;
					rt.sizeDelta = new Vector2(rt.sizeDelta.x, m_reefElementHeight);
				}

				// Within half a pixel the animation stops: the nearest element gets the full
				// highlighted height and the second gets the normal one.
				if(Mathf.Abs(deltaVal) < 0.5f)
				{
					scaling_element.anchoredPosition = targetPos;
					m_scrollState = ScrollState.NONE;

					minDist = 0f;
					scaling_element.sizeDelta = new Vector2(scaling_element.sizeDelta.x, m_reefElementHeight + (m_heighlightedElementHeight - m_reefElementHeight));
					scalingElement2.sizeDelta = new Vector2(scalingElement2.sizeDelta.x, m_reefElementHeight);
				}
				else
				{
					// Frame-rate-scaled ease: at 60 fps, 3 × 0.0167 ≈ 0.05 of the gap per frame.
					// The 0.3 cap only applies when a frame takes longer than 0.1 s.
					scaling_element.anchoredPosition = Vector2.Lerp(scaling_element.anchoredPosition, targetPos, Mathf.Min(Time.deltaTime * m_lerpSpeed, 0.3f));
					minDist = Mathf.Abs(scrollPos - scaling_element.anchoredPosition.y);

					// The extra height is split by distance, and the closer element gets more.
					// Example: minDist 10 and dist2 60 give fac1 = 6/7, so heights are 130 and 80
					// with 70 px cards. The two heights always add up to normal plus highlighted.
					float fac1 = dist2 / (dist2 + minDist);
					float fac2 = 1f - fac1;

					scaling_element.sizeDelta = new Vector2(scaling_element.sizeDelta.x, m_reefElementHeight + fac1 * (m_heighlightedElementHeight - m_reefElementHeight));
					scalingElement2.sizeDelta = new Vector2(scalingElement2.sizeDelta.x, m_reefElementHeight + fac2 * (m_heighlightedElementHeight - m_reefElementHeight));
				}
				// Remembered so the next frame can tell whether the nearest element grew or
				// shrank.
				m_lastScaleFac = scaling_element.sizeDelta.y;


				// ordering
				for (int i = scalingElementIdx - 1; i >= 0; i--)
				{
					// Elements above stack upward from the nearest: each sits one own height above
					// its lower neighbour, so there is no overlap or gap.
					RectTransform i_rt = m_filteredReefElementsReferenceList[i].rectTransform;
					RectTransform preceding_rt = m_filteredReefElementsReferenceList[i + 1].rectTransform;
					i_rt.anchoredPosition = new Vector2(i_rt.anchoredPosition.x, preceding_rt.anchoredPosition.y + i_rt.sizeDelta.y);
				}
				// Elements below each start where the one above ends.
				for (int i = scalingElementIdx + 1; i < m_filteredReefElementsReferenceList.Count; i++)
				{
					RectTransform i_rt = m_filteredReefElementsReferenceList[i].rectTransform;
					RectTransform preceding_rt = m_filteredReefElementsReferenceList[i - 1].rectTransform;
					i_rt.anchoredPosition = new Vector2(i_rt.anchoredPosition.x, preceding_rt.anchoredPosition.y - preceding_rt.sizeDelta.y);
				}

				// The element nearest the anchor becomes the current target; the event fires only
				// when it changes.
				setCurrentTargetReef(m_filteredReefElementsReferenceList[scalingElementIdx]);
				// ------------
			}
			else if (m_scrollState == ScrollState.SCROLL_WITH_POINTER)

			{
				// update lasttimeY:
				for (int i = 0; i < (m_lastPointerPositionsY_count - 1); i++) // shift left
				{
					// Shift left, then append: the array stays oldest-to-newest for the fling
					// estimate on pointer up.
					m_lasterPointerPositionsY[i] = m_lasterPointerPositionsY[i + 1];
				}
				m_lasterPointerPositionsY[m_lastPointerPositionsY_count - 1] = Input.mousePosition.y; // add new
																									 // ----------


				Vector3 currentPos = Input.mousePosition;
				// Movement since the previous drag frame, not since the press.
				Vector3 deltaPos = currentPos - m_pointerDownPosForScrollUpdate;
				float scrollPos = m_scrollTowardTarget.anchoredPosition.y;
				RectTransform scaling_element = null;
				float minDist = float.MaxValue;
				int scalingElementIdx = 0;
				for (int element_idx = 0; element_idx < m_filteredReefElementsReferenceList.Count; element_idx++)
				{
					RectTransform rt = m_filteredReefElementsReferenceList[element_idx].rectTransform;
					float i_distance = Mathf.Abs(scrollPos - rt.anchoredPosition.y);
					if (i_distance < minDist)
					{
						scalingElementIdx = element_idx;
						scaling_element = rt;
						minDist = i_distance;
					}
				}
				// second nearest element
				RectTransform scalingElement2 = null;
				float dist2 = float.MaxValue;

				for (int element_idx = 0; element_idx < m_filteredReefElementsReferenceList.Count; element_idx++)
				{
					RectTransform rt = m_filteredReefElementsReferenceList[element_idx].rectTransform;
					float rtdist = Mathf.Abs(scrollPos - rt.anchoredPosition.y);
					if ((rt != scaling_element) && rtdist < dist2)
					{
						scalingElement2 = rt;
						dist2 = rtdist;
					}
				}

				// third nearest element, used when the second nearest one is not the right neighbour
				RectTransform scalingElement2_3 = null;
				float dist2_3 = float.MaxValue;

				for (int element_idx = 0; element_idx < m_filteredReefElementsReferenceList.Count; element_idx++)
				{
					RectTransform rt = m_filteredReefElementsReferenceList[element_idx].rectTransform;
					float rtdist = Mathf.Abs(scrollPos - rt.anchoredPosition.y);
					if ((rt != scaling_element) && (rt != scalingElement2) && rtdist < dist2_3)
					{
						scalingElement2_3 = rt;
						dist2_3 = rtdist;
					}
				}

				if (dist2 > Mathf.Abs((scaling_element.anchoredPosition.y) - (scalingElement2.anchoredPosition.y)))  // the outer elements are ignored here, because they have only one neighbour
				{
					if ((scalingElementIdx != 0) && (scalingElementIdx != (m_filteredReefElementsReferenceList.Count - 1)))
					{
						dist2 = dist2_3;
						scalingElement2 = scalingElement2_3;
					}
				}



				//  default reef element size
				for (int element_idx = 0; element_idx < m_filteredReefElementsReferenceList.Count; element_idx++)
				{
					RectTransform rt = m_filteredReefElementsReferenceList[element_idx].rectTransform;
					rt.sizeDelta = new Vector2(rt.sizeDelta.x, m_reefElementHeight);
				}

				// continue scrolling
				float deltaVal = deltaPos.y;

				// The same height-ratio factor as in the target mode, with this frame's pointer
				// movement as the delta.
				float scaleFac = 1;
				if (deltaVal > 0)
				{
					if (scaling_element.sizeDelta.y > m_lastScaleFac)
					{
						scaleFac = 1 + scaling_element.sizeDelta.y / scalingElement2.sizeDelta.y;
					} else
					{
						scaleFac = 1 + scalingElement2.sizeDelta.y / scaling_element.sizeDelta.y;
					}
				} else
				{
					if (scaling_element.sizeDelta.y > m_lastScaleFac)
					{
						scaleFac = 1 + scalingElement2.sizeDelta.y / scaling_element.sizeDelta.y;
					} else
					{
						scaleFac = 1 + scaling_element.sizeDelta.y / scalingElement2.sizeDelta.y;
					}
				}

				Vector2 targetPos = new Vector2(scaling_element.anchoredPosition.x, scaling_element.anchoredPosition.y + (deltaVal * scaleFac));
				// The nearest element may not be pushed farther than 1.1 highlighted heights from
				// y 0, for example ±154 with a 140 px highlight.
				targetPos.y = Mathf.Clamp(targetPos.y, -m_heighlightedElementHeight * 1.1f, m_heighlightedElementHeight * 1.1f);

				// A fixed half-way step per frame, so the follow speed depends on frame rate.
				scaling_element.anchoredPosition = Vector2.Lerp(scaling_element.anchoredPosition, targetPos, 0.5f);
				// Advancing the reference makes the next frame's delta incremental.
				m_pointerDownPosForScrollUpdate = currentPos;
				minDist = Mathf.Abs(scrollPos - scaling_element.anchoredPosition.y);

				// The same distance-based split as in the target mode, so the two heights again
				// add up to normal plus highlighted.
				float fac1 = dist2 / (dist2 + minDist);
				float fac2 = 1f - fac1;

				scaling_element.sizeDelta = new Vector2(scaling_element.sizeDelta.x, m_reefElementHeight + fac1 * (m_heighlightedElementHeight - m_reefElementHeight));
				scalingElement2.sizeDelta = new Vector2(scalingElement2.sizeDelta.x, m_reefElementHeight + fac2 * (m_heighlightedElementHeight - m_reefElementHeight));
				m_lastScaleFac = scaling_element.sizeDelta.y;


				// ordering
				for (int i = scalingElementIdx - 1; i >= 0; i--)
				{
					RectTransform i_rt = m_filteredReefElementsReferenceList[i].rectTransform;
					RectTransform preceding_rt = m_filteredReefElementsReferenceList[i + 1].rectTransform;
					i_rt.anchoredPosition = new Vector2(i_rt.anchoredPosition.x, preceding_rt.anchoredPosition.y + i_rt.sizeDelta.y);
				}
				for (int i = scalingElementIdx + 1; i < m_filteredReefElementsReferenceList.Count; i++)
				{
					RectTransform i_rt = m_filteredReefElementsReferenceList[i].rectTransform;
					RectTransform preceding_rt = m_filteredReefElementsReferenceList[i - 1].rectTransform;
					i_rt.anchoredPosition = new Vector2(i_rt.anchoredPosition.x, preceding_rt.anchoredPosition.y - preceding_rt.sizeDelta.y);
				}
				// The current target follows the element nearest the anchor while dragging.
				setCurrentTargetReef(m_filteredReefElementsReferenceList[scalingElementIdx]);
				// ------------
			}

		}
	}

	void setCurrentTargetReef(UI_ReeflistElement newCurrentTargetReef)
	{
		// Fires onCurrentReefElementChangedDynamically only when the reference changes, including
		// a change to or from null.
		if (newCurrentTargetReef != m_currentTargetReef)
		{
			m_currentTargetReef = newCurrentTargetReef;
			EventManager.instance.fire<UI_ReeflistElement>("onCurrentReefElementChangedDynamically", m_currentTargetReef);
		}
	}
	// ----------------------
}
