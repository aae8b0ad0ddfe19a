/*
 * Converts WGS 84 coordinates into anchored positions on a region map image. The conversion uses
 * two reference markers whose map positions and coordinates are set in the editor. Awake projects
 * both markers' latitudes with Mercator and derives a linear scale for each axis, and
 * calcReefMarkerPositionOnRegionMap applies that scale around marker 0. Awake also reads the city
 * markers under the city container and drops those whose lowercased name is not among the
 * available locations; findNearestCity searches the rest. The pointer handlers forward input to
 * the map camera controller.
 */
using UnityEngine;
using System.Collections.Generic;    // needed for Lists
using UnityEngine.UI;
using System;

public class UI_RegionMap : MonoBehaviour
{
    [SerializeField] [Header("Prefabs")]
    private RectTransform m_reefMarkerPrefab;
    public RectTransform reefMarkerPrefab
    {
        get
        {
            return m_reefMarkerPrefab;
        }
    }

    [SerializeField] [Header("Refs")]
    private RectTransform m_regionMapContainer;
    public RectTransform regionMapContainer
    {
        get
        {
            return m_regionMapContainer;
        }
    }
    [SerializeField]
    private RectTransform m_reefMarkersContainer;
    public RectTransform reefMarkersContainer
    {
        get
        {
            return m_reefMarkersContainer;
        }
    }
    [SerializeField]
    private Transform m_cityMarkersContainer;

    [SerializeField] [Header("GPS Marker 0")]
    private RectTransform m_WGS84_marker_0;
    [SerializeField]
    private Vector2 m_WGS84_marker_0_pos; // in WGS 84, Latitude Longitude
    [SerializeField] [Header("GPS Marker 1")]
    private RectTransform m_WGS84_marker_1;
    [SerializeField]
    private Vector2 m_WGS84_marker_1_pos; // in WGS 84, Latitude Longitude

    private Vector2 m_absoluteOriginPosition;
    private Vector2 m_unityOriginPosition;
    /// <summary>
    /// Map units per projected degree for each axis, set in Awake.
    /// </summary>
    private Vector2 m_scaleFactor;

    private struct CityMarker
    {
        public string name;
        public Vector2 pos;

        public CityMarker(string _name, Vector2 _pos)
        {
            name = _name;
            pos = _pos;
        }
    }
    private List<CityMarker> m_cityMarkersList = new List<CityMarker>();

    private void Awake()
    {
        Vector2 refMarker0_pos = m_WGS84_marker_0.anchoredPosition;
        Vector2 refMarker1_pos = m_WGS84_marker_1.anchoredPosition;
        Vector2 refMarkerdistance = refMarker1_pos - refMarker0_pos;
        
        double refMarker_0_latitude_y = latitudeToY(m_WGS84_marker_0_pos.x);
        // The projected vector swaps the order: x is longitude and y is the Mercator value of
        // latitude, matching the map's x and y.
        Vector2 refMarker_0_WGS84_conv = new Vector2(m_WGS84_marker_0_pos.y, (float)refMarker_0_latitude_y); // converted latitude north-south
        double refMarker_1_latitude_y = latitudeToY(m_WGS84_marker_1_pos.x);
        Vector2 refMarker_1_WGS84_conv = new Vector2(m_WGS84_marker_1_pos.y, (float)refMarker_1_latitude_y); // converted latitude north-south
        Vector2 refMarker_WGS84_conv_distance = refMarker_1_WGS84_conv - refMarker_0_WGS84_conv;

        m_unityOriginPosition = refMarker0_pos;
        m_absoluteOriginPosition = refMarker_0_WGS84_conv;
    
        // The markers must differ in longitude and in projected latitude, or a divisor is zero.
        // For example, anchored x values of 0 and 200 at longitudes 10 and 20 give scale_x = 200 /
        // 10 = 20.
        float scale_x = refMarkerdistance.x / refMarker_WGS84_conv_distance.x; // in pixel / m
        float scale_y = refMarkerdistance.y / refMarker_WGS84_conv_distance.y; // in pixel / m
        m_scaleFactor = new Vector2(scale_x, scale_y);

        // Each child needs an Icon/Name path ending in a Text, whose text is stored with the
        // child's anchored position.
        for (int childIndex = 0; childIndex < m_cityMarkersContainer.childCount; childIndex++)
        {
            Transform cityMarker = m_cityMarkersContainer.GetChild(childIndex);

            Vector2 pos = cityMarker.GetComponent<RectTransform>().anchoredPosition;
            string name = cityMarker.Find("Icon").Find("Name").GetComponent<Text>().text;

            CityMarker new_cityMarker = new CityMarker(name, pos);
            m_cityMarkersList.Add(new_cityMarker);
        }

        List<string> availableLocations = UI_ReeflistController.getAvailableLocationsFromLocationsMenuFilter();
        // Removal happens in a second loop because the list cannot change while foreach walks it.
        List<CityMarker> cityMarkersToBeDestroyed = new List<CityMarker>();
        foreach (CityMarker cityMarker in m_cityMarkersList)
        {
            if (!availableLocations.Contains(cityMarker.name.ToLower()))
            {
                cityMarkersToBeDestroyed.Add(cityMarker);
            }
        }

        foreach (CityMarker city in cityMarkersToBeDestroyed)
        {
            m_cityMarkersList.Remove(city);
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Continuing the scale example with marker 0 at longitude 10 and anchored x 0, longitude 15
    /// maps to x = 0 + 5 * 20 = 100. y is computed the same way from projected latitudes.
    /// </summary>
    public Vector2 calcReefMarkerPositionOnRegionMap(Vector2 WGS84_coord)
    {
        double WGS84_coord_latitude_y = latitudeToY(WGS84_coord.x);
        Vector2 WGS84_coord_conv = new Vector2(WGS84_coord.y, (float)WGS84_coord_latitude_y);

        //calculate relative distances around marker 0
        Vector2 WGS84_conv_distance = WGS84_coord_conv - m_absoluteOriginPosition;
        return m_unityOriginPosition + new Vector2(WGS84_conv_distance.x * m_scaleFactor.x, WGS84_conv_distance.y * m_scaleFactor.y);
    }

    /// <summary>
    /// Scans by straight-line distance in anchored map units, so pos must be in the same space as
    /// the city markers. The list must be non-empty because its first entry is read, and on a tie
    /// the earlier city wins.
    /// </summary>
    public string findNearestCity(Vector2 pos)
    {
        CityMarker nearestCity = m_cityMarkersList[0];
        float minDist = float.MaxValue;
        foreach (CityMarker cityMarker in m_cityMarkersList)
        {
            Vector2 diff_vec = cityMarker.pos - pos;
            float dist = diff_vec.magnitude;
            if (dist < minDist)
            {
                nearestCity = cityMarker;
                minDist = dist;
            }
        }
        return nearestCity.name;
    }

    /// <summary>
    /// The inverse of latitudeToY, so y 0 gives latitude 0.
    /// </summary>
    private double yToLatitude(double y)
    {
        //alterantive: https://stackoverflow.com/questions/30647751/draw-a-same-scale-map-with-mercator-projection-on-ios-by-converting-given-gps-d
        return (180 / Math.PI) * (2 * Math.Atan(Math.Exp(y * Math.PI / 180.0)) - Math.PI / 2.0);
    }

    /// <summary>
    /// Mercator in degree-like units: latitude 0 gives 0 and latitude 45 gives about 50.5, and the
    /// value grows without bound toward the poles.
    /// </summary>
    private double latitudeToY(double latitude)
    {
        //alterantive: https://stackoverflow.com/questions/30647751/draw-a-same-scale-map-with-mercator-projection-on-ios-by-converting-given-gps-d
        return (180 / Math.PI) * Math.Log(Math.Tan((Math.PI / 4) + (latitude * Math.PI / 180)/2));
    }

    #region Input
    /// <summary>
    /// Each pointer handler only forwards to the region map camera controller, reached through the
    /// shared references.
    /// </summary>
    public void onRegionMapPointerDown()
    {
        RegionMapReferences.instance.refs.regionMapCameraController.onRegionMapPointerDown();
    }

    public void onRegionMapDrag()
    {
        RegionMapReferences.instance.refs.regionMapCameraController.onRegionMapDrag();
    }

    public void onRegionMapPointerUp()
    {
        RegionMapReferences.instance.refs.regionMapCameraController.onRegionMapPointerUp();
    }

    #endregion
}
