using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the line and direction cones for one tour, plus its length, deepest point and estimated
/// time.
/// </summary>
public class TourController : MonoBehaviour {
    
    /// <summary>
    /// points of the tour
    /// </summary>
    public List<Vector3> m_points;

    /// <summary>
    /// LineRenderer width
    /// </summary>
    public float m_lineWidth;

    /// <summary>
    /// Number of points of the LineRenderer
    /// </summary>
    public int m_smoothness;

	/// <summary>
	/// /// TOUR TIME IS ESTIMATED
	/// 
	/// This is a first milestone hacky estimation of the critical, hard to solve data (x and y factors):
	/// - total time of the swim (y) 
	/// - maxdepth of the swim (x)
	/// Inspired by AIDA table: https://www.alpha-dive.ch/index.php?id=232
	/// </summary>
    public Reef.Tour m_tourData;
    
    private int _tourLength;
    private Vector3 m_deepestPoint;
    private int m_tourTimeInMinutes;

    public bool m_visible = true;
    
    public string TourId {
        get {
            return m_tourData.id;
        }
    }
    
    // Use this for initialization
    void Start () {
		
	}

    /// <summary>
    /// Sets up the LineRenderer with the given points
    /// 
    /// initalizing this component is yet pretty unsecure and should be changed later
    /// </summary>
    public void Init()
    {
        // With no points, the length, depth and time stay 0 and nothing is drawn.
        if (m_points.Count < 1)
        {
            return; // dont draw something if no point given
        }
        // use CatmulRomSpline to get a smooth line 
        List<Vector3> smoothedPoints = CatmulRomSpline.computeCatmullRomSpline(m_points.ToArray(), m_smoothness, false, 1.0f);
        // Calculate the length of the tour
        _tourLength = CalculateTourLength(smoothedPoints);

        // Uses the raw control points, not the smoothed curve.
        m_deepestPoint = CalculateDeepestPoint();

        // tour time is estimated
        m_tourTimeInMinutes = calcTourTimeInMinutes(m_deepestPoint.y , _tourLength);

        // init rendering
        LineRenderer lineRenderer = gameObject.AddComponent<LineRenderer>();
        lineRenderer.SetVertexCount(smoothedPoints.Count);
        lineRenderer.SetPositions(smoothedPoints.ToArray());
        lineRenderer.SetWidth(m_lineWidth, m_lineWidth);
        lineRenderer.SetColors(Color.green, Color.red);
        Material material = new Material(OverviewReferences.shaders.m_tourShader);
        material.SetTexture("_Ramp", OverviewReferences.textures.depthRamp);
        material.SetTexture("_DirectionTex",OverviewReferences.textures.tourDirectionTex);
        // The direction texture repeats 55 times along the line.
        material.SetTextureScale("_DirectionTex", new Vector2(55, 0));
        lineRenderer.material = material;

        // insert dive arrows (cones)
        Material coneMaterial = new Material(OverviewReferences.shaders.m_tourConeShader);
        coneMaterial.SetTexture("_Ramp", OverviewReferences.textures.depthRamp);
        int smoothPointCount = smoothedPoints.Count;
        // One cone every 20 smoothed points, each aimed 3 points ahead.
        for (int i = 0; i < smoothPointCount; i+=20)
        {
            Vector3 point = smoothedPoints[i];
            // Names are padded to three digits so the children sort in path order up to index 999.
            GameObject cone = new GameObject("tourPoints_" + i.ToString().PadLeft(3, '0'));
            cone.transform.SetParent(transform);
            cone.transform.position = point;
            // Near the end it aims away from the point 3 back instead. A curve of fewer than 4
            // points has no point 3 back, so its cone aims at the curve's last point.
            if (i + 3 >= smoothPointCount)
            {
                cone.transform.LookAt(i < 3 ? smoothedPoints[smoothPointCount - 1] : cone.transform.position + (cone.transform.position - smoothedPoints[i - 3]));
            }
            else
            {
                cone.transform.LookAt(smoothedPoints[i + 3]);
            }
            MeshRenderer renderer = cone.AddComponent<MeshRenderer>();
            renderer.material = coneMaterial;

            MeshFilter filter = cone.AddComponent<MeshFilter>();
            filter.mesh = OverviewReferences.prefabs.m_tourCone;
        }
    }

    /// <summary>
    /// enables texture with depth indication, if the model has its own texture
    /// </summary>
    public void enableRampTex()
    {
        LineRenderer line = GetComponent<LineRenderer>();
        if (line != null) {
            line.material.shader = OverviewReferences.shaders.m_tourShader;
        }
        // adjust cones
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in renderers)
        {
            if (renderer != null)
                renderer.material.SetTexture("_Ramp", OverviewReferences.textures.depthRamp);
        }
    }

    /// <summary>
    /// enables material color without dpeth for reefmodels that have their own texutre/colors
    /// </summary>
    public void disableRampTex()
    {
        LineRenderer line = GetComponent<LineRenderer>();
        if (line != null)
        {
            line.material.shader = OverviewReferences.shaders.m_tourShaderForDepth;
        }
        // adjust cones
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in renderers)
        {
            if (renderer != null)
                renderer.material.SetTexture("_Ramp", null);
        }
    }

    public int tourTimeInMinutes
    {
        get
        {
            return m_tourTimeInMinutes;
        }
    }

    public Vector3 DeepestPoint
    {
        get
        {
            return m_deepestPoint;
        }
    }

    /// <summary>
    /// Total length of the tour
    /// </summary>
    public int TourLength
    {
        get
        {
            return _tourLength;
        }
    }

    /// <summary>
    /// Calculates the total length of the tour from the given points
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    private int CalculateTourLength(List<Vector3> points)
    {
        if (points.Count <= 1)
        {
            return 0;
        }

        float length = 0;
        Vector3 currentPoint;
        Vector3 previousPoint = points[0];

        for (int i = 1; i < points.Count; i++)
        {
            currentPoint = points[i];
            length += (currentPoint - previousPoint).magnitude;
            previousPoint = currentPoint;
        }

        return Mathf.CeilToInt(length);
    }

    private Vector3 getDeepestPointFromReefJsonFile()
    {
        float maxTourDepth = ReefInfo.instance.m_reef.maxTourDepth;
        return new Vector3(0, -maxTourDepth, 0);
    }

    private Vector3 CalculateDeepestPoint()
    {
        Vector3 deepestPoint = Vector3.zero;

        // Starts at zero, so points above the surface are never the deepest. With none below zero,
        // the result is (0,-1.5,0).
        for (int i = 0; i < m_points.Count; i++)
        {
            Vector3 point = m_points[i];
            if(point.y < deepestPoint.y)
            {
                deepestPoint = point;
            }
        }

        // add 1.5 meters so camera can see dive level fully
        return deepestPoint - new Vector3(0, 1.5f, 0);
    }

    private int calcTourTimeInMinutes(float maxDepth, float tourLength)
    {
        // configure dive speed here
        float lengthPerMinute = 650f / 60f;

        // calculate time based on lengthPerMinute
        float timeInMinutes = tourLength / lengthPerMinute;

        // bonus time for deep dives
        maxDepth = -maxDepth;
        maxDepth = Mathf.Clamp(maxDepth, 0, 100);
        maxDepth = maxDepth / 100f; // 0-1
        // The factor grows from 1 at the surface to 3.5 at 100 m or deeper. At 50 m it is 1.625.
        float bonusFactor = 2.5f * (maxDepth* maxDepth) + 1f;
        timeInMinutes = bonusFactor * timeInMinutes;
        // round time to nearest 5
        float roundedTimeInMinutes = timeInMinutes / 5;
        // A zero-length tour gives 0.
        return Mathf.CeilToInt(roundedTimeInMinutes) * 5;
    }
}
