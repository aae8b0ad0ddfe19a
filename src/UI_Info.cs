 /*
  * Fills and shows a reef information panel in response to EventManager events. When a reef
  * element is shown or changes, updateInfoScreen copies into the UI its name, excerpt and
  * description, its difficulty and maximum tour depth, its position in degrees and decimal
  * minutes, its entry type and its localised hotspots. Opening the panel first closes the filter
  * menu. Hiding goes through onHideReefInfoScreen, which reads the static IS_REEF_INFOSCREEN_ON
  * flag, shared by every instance and reset in Awake, to decide whether to fire
  * On_REALLY_HideReefInfoScreen.
  */
 using UnityEngine;
 using UnityEngine.UI;

 public class UI_Info : MonoBehaviour
 {
     /// <summary>
     /// Static, so every UI_Info and any code reading IS_REEF_INFOSCREEN_ON share one value; the
     /// hide logic below flips it rather than setting it.
     /// </summary>
     private static bool M_IS_REEF_INFOSCREEN_ON = false;

     public static bool IS_REEF_INFOSCREEN_ON
     {
         get { return M_IS_REEF_INFOSCREEN_ON; }
         set { M_IS_REEF_INFOSCREEN_ON = value; }
     }

     [SerializeField]
     private GameObject m_infoContainerGO;

     [SerializeField]
     private Text m_title;
     private TextLocalizer m_textLocalizerTitle;

     [SerializeField]
     private Text m_description;
     private TextLocalizer m_textLocalizerDescription;

     [SerializeField]
     private Text m_excerpt;
     private TextLocalizer m_textLocalizerExcerpt;

     [SerializeField]
     private UI_Filter m_uiFilter;

     [SerializeField]
     private GameObject m_easyDifficultyGO;

     [SerializeField]
     private GameObject m_mediumDifficultyGO;

     [SerializeField]
     private GameObject m_hardDifficultyGO;

     [SerializeField]
     private Text m_maxTourDepthText;

     [SerializeField]
     private GameObject m_latitudeGO;

     [SerializeField]
     private GameObject m_longitudeGO;

     [SerializeField]
     private Text m_hotspotsText;

     [SerializeField]
     private Text m_accessibilityText;

     private Text m_latSignText, m_latDegText, m_latMinText, m_latSecText;
     private Text m_lonSignText, m_lonDegText, m_lonMinText, m_lonSecText;

     /// <summary>
     /// Resolves the localisers and coordinate Text fields once. Each Text must carry a
     /// TextLocalizer, and each coordinate object must have children named Sign, Deg, Min and Sec;
     /// Transform.Find returns null for a missing child, so the following GetComponent throws.
     /// </summary>
     private void Awake()
     {
         M_IS_REEF_INFOSCREEN_ON = false;

         m_textLocalizerTitle = m_title.GetComponent<TextLocalizer>();
         m_textLocalizerDescription = m_description.GetComponent<TextLocalizer>();
         m_textLocalizerExcerpt = m_excerpt.GetComponent<TextLocalizer>();
         m_textLocalizerTitle.initExternally();
         m_textLocalizerDescription.initExternally();
         m_textLocalizerExcerpt.initExternally();

         m_latSignText   = m_latitudeGO.transform.Find("Sign").GetComponent<Text>();
         m_latDegText    = m_latitudeGO.transform.Find("Deg").GetComponent<Text>();
         m_latMinText    = m_latitudeGO.transform.Find("Min").GetComponent<Text>();
         m_latSecText    = m_latitudeGO.transform.Find("Sec").GetComponent<Text>();
         m_lonSignText   = m_longitudeGO.transform.Find("Sign").GetComponent<Text>();
         m_lonDegText    = m_longitudeGO.transform.Find("Deg").GetComponent<Text>();
         m_lonMinText    = m_longitudeGO.transform.Find("Min").GetComponent<Text>();
         m_lonSecText    = m_longitudeGO.transform.Find("Sec").GetComponent<Text>();
     }

     #region Unity_Methods
     /// <summary>
     /// Pairs with OnDisable, which removes the same three handlers under the same event names.
     /// </summary>
     private void OnEnable()
     {
         EventManager.instance.register<UI_ReeflistElement>("OnShowReefInfoScreen", onShowReefInfoScreen);
         EventManager.instance.register("OnHideReefInfoScreen", onHideReefInfoScreen);
         EventManager.instance.register<UI_ReeflistElement>("onCurrentReefElementChangedDynamically", onCurrentReefElementChangedDynamically);
     }

     private void OnDisable()
     {
         EventManager.instance.unregister<UI_ReeflistElement>("OnShowReefInfoScreen", onShowReefInfoScreen);
         EventManager.instance.unregister("OnHideReefInfoScreen", onHideReefInfoScreen);
         EventManager.instance.unregister<UI_ReeflistElement>("onCurrentReefElementChangedDynamically", onCurrentReefElementChangedDynamically);
     }


     // Use this for initialization
     private void Start()
     {

     }
     #endregion

     #region Private_Methods
     private void updateInfoScreen(UI_ReeflistElement reefElement)
     {
         // A null element blanks the texts and hides all three difficulty markers, so nothing from
         // the previous reef stays on screen.
         if (reefElement==null)
         {
             m_title.text = string.Empty;
             m_excerpt.text = string.Empty;
             m_description.text = string.Empty;
             m_easyDifficultyGO.SetActive(false);
             m_mediumDifficultyGO.SetActive(false);
             m_hardDifficultyGO.SetActive(false);
             m_maxTourDepthText.text = string.Empty;
             m_latSignText.text = string.Empty;
             m_latDegText.text = string.Empty;
             m_latMinText.text = string.Empty;
             m_lonSignText.text = string.Empty;
             m_lonDegText.text = string.Empty;
             m_lonMinText.text = string.Empty;
             m_lonSecText.text = string.Empty;
             m_accessibilityText.text = string.Empty;
             m_hotspotsText.text = string.Empty;

             return;
         }

         m_title.text = reefElement.reefName;
         m_description.text = reefElement.reefDescription;
         m_textLocalizerTitle.key = reefElement.reefName;
         // The excerpt only receives a localiser key here, while title and description also get
         // their raw text above.
         m_textLocalizerExcerpt.key = reefElement.reefExcerpt;
         m_textLocalizerDescription.key = reefElement.reefDescription;

         // All markers are hidden first, so challenge 1, 2 or 3 shows exactly one and any other
         // value shows none.
         m_easyDifficultyGO.SetActive(false);
         m_mediumDifficultyGO.SetActive(false);
         m_hardDifficultyGO.SetActive(false);
         if (reefElement.reefInfo.challenge == 1)
         {     m_easyDifficultyGO.SetActive(true);    }
         else if (reefElement.reefInfo.challenge == 2)
         {     m_mediumDifficultyGO.SetActive(true);  }
         else if (reefElement.reefInfo.challenge == 3)
         {     m_hardDifficultyGO.SetActive(true);    }

         UnitUtil.DistanceUnit fromUnit = AppSettings.instance.Localization.UserDistanceUnit;
         UnitUtil.DistanceUnit toUnit = UnitUtil.DistanceUnit.GetUnit(UnitUtil.DistanceUnit.Type.Meter);
         // The converted depth is rounded up to a whole number, e.g. 12.2 becomes 13, then shown
         // with the user's unit symbol after a space.
         int depth = Mathf.CeilToInt(UnitUtil.ConvertUnit(toUnit, fromUnit, reefElement.reefInfo.maxTourDepth, -1));
         m_maxTourDepthText.text = depth + " " + fromUnit.UnitSymbol;       

         GeoUtil.LatLon_DegMinSec latLon_DegMinSec = new GeoUtil.LatLon_DegMinSec(reefElement.gpsPosition.x, reefElement.gpsPosition.y , 0);
         string _latSign    = latLon_DegMinSec.m_lat_sign ? "N" : "S";
         string _latDeg     = latLon_DegMinSec.m_lat_deg.ToString();
         string _latMin     = latLon_DegMinSec.m_lat_min.ToString();
         // Seconds become a fraction of a minute shown as decimal minutes: 30 seconds gives 0.5,
         // formatted "0.500", and Substring(2) drops the first two characters to leave "500", so
         // 12 minutes displays as 12.500'. The Sec fields are then left empty.
         string _latSec     = (latLon_DegMinSec.m_lat_sec / 60f).ToString("n3").Substring(2);
         string _lonSign    = latLon_DegMinSec.m_lon_sign ? "E" : "W";
         string _lonDeg     = latLon_DegMinSec.m_lon_deg.ToString();
         string _lonMin     = latLon_DegMinSec.m_lon_min.ToString();
         string _lonSec     = (latLon_DegMinSec.m_lon_sec / 60f).ToString("n3").Substring(2);

         m_latSignText.text    = _latSign;
         m_latDegText.text     = _latDeg + "°";
         m_latMinText.text     = _latMin + "." + _latSec + "'";
         m_latSecText.text     = string.Empty;
         m_lonSignText.text    = _lonSign;
         m_lonDegText.text     = _lonDeg + "°";
         m_lonMinText.text     = _lonMin + "." + _lonSec + "'";
         m_lonSecText.text     = string.Empty;
         m_accessibilityText.text   = string.Empty;
         // entry 1, 2 or 3 selects Beach, Dayboat or Safari Boat; any other value leaves the
         // accessibility text empty.
         if (reefElement.reefInfo.entry==1)
         {    m_accessibilityText.text   = "Beach";    }
         else if (reefElement.reefInfo.entry==2)
         {    m_accessibilityText.text   = "Dayboat";    }
         else if (reefElement.reefInfo.entry==3)
         {    m_accessibilityText.text   = "Safari Boat";    }

         m_hotspotsText.text = string.Empty;
         // Each hotspot key is localised and followed by a line break; with two hotspots
         // translating to A and B the text becomes "A\nB\n", and the trim below turns it into
         // "A\nB".
         foreach (string hotspot in reefElement.reefInfo.hotspots)
         {
             m_hotspotsText.text += LocalizationManager.instance.getLocalizedText(hotspot) + "\n";
         }

         // Guarded by Count because on an empty string Substring would get a length of -1 and
         // throw.
         if (reefElement.reefInfo.hotspots.Count > 0)
         {
             m_hotspotsText.text = m_hotspotsText.text.Substring(0, m_hotspotsText.text.Length - 1);    // remove last line break
         }
     }
     #endregion

     private void onCurrentReefElementChangedDynamically(UI_ReeflistElement reefElement)
     {
         updateInfoScreen(reefElement);
     }

     /// <summary>
     /// The filter menu is closed before the panel opens so the two are never shown together.
     /// </summary>
     private void onShowReefInfoScreen(UI_ReeflistElement reefElement)
     {
         if (m_uiFilter.isFilterMenuToggleOn)
         {     m_uiFilter.toggleFilterMenu(false);    }

         m_infoContainerGO.SetActive(true);
         updateInfoScreen(reefElement);
     }

     /// <summary>
     /// Flips the shared flag, then runs the common hide path. With the filter menu closed and the
     /// flag false, a first call makes it true and hides the panel without firing
     /// On_REALLY_HideReefInfoScreen; a second call makes it false and fires it.
     /// </summary>
     public void hideReefInfoScreen()
     {
         M_IS_REEF_INFOSCREEN_ON = !M_IS_REEF_INFOSCREEN_ON;
         onHideReefInfoScreen();
     }

     public void onHideReefInfoScreen()
     {
         // An open filter menu takes precedence: it is closed, the flag is flipped, and the panel
         // itself is left as it is.
         if (m_uiFilter.isFilterMenuToggleOn)
         {
             m_uiFilter.toggleFilterMenu(false);
             M_IS_REEF_INFOSCREEN_ON = !M_IS_REEF_INFOSCREEN_ON;
             return;
         }


         if (!M_IS_REEF_INFOSCREEN_ON)
         {
             EventManager.instance.fire("On_REALLY_HideReefInfoScreen");
         }

         m_infoContainerGO.SetActive(false);
     }

 }
