/*
 * Builds an index of a loaded reef model's scene hierarchy so other code can reach its parts
 * directly. Init first checks that every path in REEF_HIERARCHY_OBJECTS exists and is active under
 * the reef root. It then walks fixed levels of children by name to fill the Transform fields,
 * deactivates the dive-mode collider group and records its colliders, and gives an optional ground
 * plane a collider. Next it computes bounds over the medium-resolution meshes and creates a
 * labelled depth marker per depth point. Finally it attaches OctreeLOD or ListLOD components to
 * objects whose names encode LOD distances. Awake only registers the singleton; Init is a separate
 * call that just logs an error when the check fails.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OverviewSceneIndex : MonoBehaviour
{
    /// <summary>
    /// Paths are relative to the reef root and looked up with Transform.Find; each must exist and
    /// be active for Init to proceed. currents, divemodeStartTransform, GroundPlane and
    /// zenrilia_bump are not listed, so their fields can stay null after Init.
    /// </summary>
    readonly public static List<string> REEF_HIERARCHY_OBJECTS;

    // content
    public Transform m_root;
    public Transform m_infos;
    public Transform m_internal;
    public Transform m_mediumres;

    public Transform m_3dobjects;
    public Transform m_nullobjects;

    public Transform m_currents;
    public Transform m_props;
    public Transform m_truenorth;
    public Transform m_zenrilia_bump;

    public Transform m_depths;
    public Transform m_entries;
    public Transform m_hotspots;
    public Transform m_tours;

    public Transform m_cameraStartTransform;
    public Transform m_divemodeStartTransform;

    public GameObject m_divemodeAdditionalCollidersGO;
    public List<Collider> m_divemodeAdditionalCollidersColliders = new List<Collider>();

    public GameObject m_waterBoxGO;
    public GameObject m_groundPlane;

    public Bounds m_mediumresBounds;

    public List<GameObject> m_depthMarkerObjects = new List<GameObject>();

    static OverviewSceneIndex()
    {
        List<string> requiredObjects = new List<string>();
        requiredObjects.Add(@"infos");
        requiredObjects.Add(@"infos/3dobjects");
        requiredObjects.Add(@"infos/3dobjects/props");
        requiredObjects.Add(@"infos/3dobjects/truenorth");
        requiredObjects.Add(@"infos/3dobjects/truenorth/arrow");
        requiredObjects.Add(@"infos/nullobjects");
        requiredObjects.Add(@"infos/nullobjects/depths");
        requiredObjects.Add(@"infos/nullobjects/entries");
        requiredObjects.Add(@"infos/nullobjects/hotspots");
        requiredObjects.Add(@"infos/nullobjects/tours");
        requiredObjects.Add(@"infos/nullobjects/cameraStartTransform");
        requiredObjects.Add(@"internal");
        requiredObjects.Add(@"internal/DivemodeAdditionalColliders");
        requiredObjects.Add(@"internal/colliders");
        requiredObjects.Add(@"internal/WaterBox");
        requiredObjects.Add(@"internal/WaterBox/Front");
        requiredObjects.Add(@"internal/WaterBox/Back");
        requiredObjects.Add(@"mediumres");
        requiredObjects.Add(@"mediumres/mblock");
        requiredObjects.Add(@"mediumres/mr001");
        REEF_HIERARCHY_OBJECTS = requiredObjects;
    }

    /// <summary>
    /// Returns whatever Awake stored in SingletonBehaviour, so it refers to this object only once
    /// Awake has run.
    /// </summary>
    public static OverviewSceneIndex instance
    { get { return SingletonBehaviour<OverviewSceneIndex>.instance; } }

    public Transform ReefRoot
    { get { return m_root; } }

    /// <summary>
    /// Searches the medium-resolution subtree again on every access, starting from m_mediumres,
    /// which Init assigns.
    /// </summary>
    public List<Transform> ReefMeshes
    { get { return Convention.FindMeshes(m_mediumres, null); } }

    public void Init()
    {
        // The name walks and Find calls below assume the required paths exist; this check is what
        // guarantees them.
        if (!CheckReefHierarchy())
        {
            Debug.LogError("Reef has invalid Hierarchy!");
            return;
        }

        // The root is looked up again rather than reusing the check's result.
        m_root = Convention.FindReefRoot().transform;
        // foreach over a Transform visits direct children only, so each switch matches names one
        // level down; if two children share a name, the one visited last wins, in every one of
        // these name walks.
        foreach (Transform t in m_root)
        {
            switch (t.name)
            {
                case "internal":
                    m_internal = t;
                    break;
                case "infos":
                    m_infos = t;
                    break;
                case "mediumres":
                    m_mediumres = t;
                    break;
            }
        }

       foreach (Transform t in m_infos)
        {
            switch (t.name)
            {
                case "3dobjects":
                    m_3dobjects = t;
                    break;
                case "nullobjects":
                    m_nullobjects = t;
                    break;
            }
        }

        // truenorth stores its first child rather than itself; GetChild(0) needs at least one
        // child, which the required truenorth/arrow path ensures.
        foreach (Transform t in m_3dobjects)
        {
            switch (t.name)
            {
                case "currents":
                    m_currents = t;
                    break;
                case "props":
                    m_props = t;
                    break;
                case "truenorth":
                    m_truenorth = t.GetChild(0); // first child of truenorth is arrow.
                    break;
            }
        }

        foreach (Transform t in m_nullobjects)
        {
            switch (t.name)
            {
                case "depths":
                    m_depths = t;
                    break;
                case "entries":
                    m_entries = t;
                    break;
                case "hotspots":
                    m_hotspots = t;
                    break;
                case "tours":
                    m_tours = t;
                    break;
                case "cameraStartTransform":
                    m_cameraStartTransform = t;
                    break;
                case "divemodeStartTransform":
                    m_divemodeStartTransform = t;
                    break;
            }
        }

        // This is a required path, so after a passing check Find does not return null here.
        m_divemodeAdditionalCollidersGO = m_internal.Find("DivemodeAdditionalColliders").gameObject;
        m_divemodeAdditionalCollidersGO.SetActive(false);//assuming all children need activation before andywork
        // GetComponentsInChildren is called after deactivation, so it must include inactive
        // objects to find these colliders; the list is filled once and never cleared, so
        // calling Init twice duplicates entries.
        foreach (Collider col in m_divemodeAdditionalCollidersGO.GetComponentsInChildren<Collider>(true))
        {
            m_divemodeAdditionalCollidersColliders.Add(col);
        }

        // WaterBox is required too; its Front and Back children are checked but not indexed.
        m_waterBoxGO = m_internal.Find("WaterBox").gameObject;

        // GroundPlane is optional. When it is present without any Collider, it gets a convex
        // MeshCollider built from the object's mesh.
        Transform groundPlaneTransform = m_internal.Find("GroundPlane");
        if (groundPlaneTransform != null)
        {
            m_groundPlane = groundPlaneTransform.gameObject;
            Collider col = m_groundPlane.GetComponent<Collider>();
            if (col == null)
            {
                MeshCollider mc = m_groundPlane.AddComponent<MeshCollider>();
                mc.convex = true;
            }
        }

        // Null when the model has no zenrilia_bump prop.
        m_zenrilia_bump = m_props.Find("zenrilia_bump");

        // Recomputed on each Init call from the currently active medium-resolution renderers.
        m_mediumresBounds = calculateBounds(m_mediumres);

        // A missing prefab only skips the markers; the LOD pass below still runs.
        if (OverviewReferences.prefabs.depthMarkerPrefab == null)
        {
            Debug.LogError("No depthmarker prefab set in OverviewReferences");
        }
        else
        {
            // All markers share one new parent under the world UI canvas; each Init call creates
            // another such parent.
            GameObject depthMarkerParentGameObject = new GameObject("DepthMarkers");
            depthMarkerParentGameObject.transform.SetParent(OverviewReferences.refs.m_worldUiCanvas.transform);

            // One marker per direct child of depths, copying that child's position, tag and name;
            // the tag selects how the label value is derived.
            for (int i = 0; i < m_depths.childCount; i++)
            {
                GameObject marker = GameObject.Instantiate(OverviewReferences.prefabs.depthMarkerPrefab, m_depths.GetChild(i).position, Quaternion.identity, depthMarkerParentGameObject.transform);
                marker.transform.position = m_depths.GetChild(i).position;
                marker.tag = m_depths.GetChild(i).tag;
                marker.name = m_depths.GetChild(i).name;

                TextMesh markerText = marker.GetComponentInChildren<TextMesh>();
                UnitUtil.DistanceUnit localUnit = AppSettings.instance.Localization.UserDistanceUnit;
                UnitUtil.DistanceUnit globalUnit = UnitUtil.DistanceUnit.GetUnit(UnitUtil.DistanceUnit.Type.Meter);

                float currentDepthMeter = 0.0f;

                // For OverrideValue markers the name holds the depth in hundredths of a metre, e.g. a
                // marker named 1250 gives 12.5 m; a non-numeric name makes int.Parse throw.
                if (marker.tag == "OverrideValue")
                {
                    currentDepthMeter = UnitUtil.ConvertUnit(globalUnit, localUnit, int.Parse(marker.name) * 0.01f, -1);
                }
                else //OceanReader
                {
                    // Otherwise the depth comes from the marker's world height, negated so that a
                    // point below zero height, e.g. y = -12, gives a positive value. The
                    // high-precision setting only changes the last ConvertUnit argument from 0 to
                    // 2.
                    bool highPrecision = ReefLoader.instance.Reef.mapSettings.showHighPrecisionDepthDigits;
                    if (!highPrecision)
                    {
                        currentDepthMeter = -UnitUtil.ConvertUnit(globalUnit, localUnit, marker.transform.position.y, 0);
                    }
                    else
                    {
                        currentDepthMeter = -UnitUtil.ConvertUnit(globalUnit, localUnit, marker.transform.position.y, 2);
                    }
                }

                // In absolute mode the label shows absoluteZerolineDepth minus the computed depth
                // (e.g. 20 - 12 gives 8), which is then passed to MathHelper.round with 0.05.
                if (AppSettings.instance.isAbsoluteDepthValues)
                {
                    currentDepthMeter = MathHelper.round(AppSettings.instance.absoluteZerolineDepth - currentDepthMeter, 0.05f);
                }
                else
                {
                    currentDepthMeter = MathHelper.round(currentDepthMeter, 0.05f);
                }

                // The label is the number followed directly by the unit symbol. The marker is kept
                // in m_depthMarkerObjects, which Init only ever appends to.
                markerText.text = "" + currentDepthMeter + localUnit.UnitSymbol;
                m_depthMarkerObjects.Add(marker);
            }
        }

        // Breadth-first walk over the whole reef hierarchy, inactive objects included, since
        // GetChild does not skip them; children of LOD objects are still visited.
        Queue<Transform> transformQueue = new Queue<Transform>();
        transformQueue.Enqueue(m_root);
        while (transformQueue.Count > 0)
        {
            Transform t = transformQueue.Dequeue();
            if (t.name.StartsWith("octreelod_"))
            {
                // we need to deactivate the object before adding the component so we can activate it again later
                // if we activate it again, OctreeLOD initializes with the correct distances (e.g. 0.0 default distance)
                bool isActive = t.gameObject.activeSelf;
                t.gameObject.SetActive(false);
                OctreeLOD lod = t.gameObject.AddComponent<OctreeLOD>();
                lod.setTarget(t.gameObject);
                // The parts after each underscore are the distances; float.Parse throws on a
                // non-numeric part.
                string[] split = t.name.Split('_');
                List<float> distances = new List<float>();
                //This is a workaround for old bundles with error in the name format. octreelod_320_160_80 would instead be octreelod_32_16_80
                distances.Add((float.Parse(split[1]) * 10));
                // The loop still starts at split[1], so octreelod_32_16_80 yields the four
                // distances 320, 32, 16, 80.
                for (int i = 1; i < split.Length; i++)
                {
                    distances.Add(float.Parse(split[i]));
                }
                lod.setLodDistances(distances);
                t.gameObject.SetActive(isActive);
            }
            else if (t.name.StartsWith("listlod_"))
            {
                // we need to deactivate the object before adding the component so we can activate it again later
                // if we activate it again, listLOD initializes with the correct distances (e.g. 0.0 default distance)
                bool isActive = t.gameObject.activeSelf;
                t.gameObject.SetActive(false);
                ListLOD lod = t.gameObject.AddComponent<ListLOD>();
                lod.setTarget(t.gameObject);
                // listlod_ names pass each part through unchanged, e.g. listlod_40_20 gives 40 and
                // 20.
                string[] split = t.name.Split('_');
                List<float> distances = new List<float>();
                for (int i = 1; i < split.Length; i++)
                {
                    distances.Add(float.Parse(split[i]));
                }
                lod.setLodDistances(distances);
                t.gameObject.SetActive(isActive);
            }



            // Enqueuing every child keeps the walk going below objects that received a LOD
            // component.
            for (int i = 0; i < t.childCount; i++)
            {
                transformQueue.Enqueue(t.GetChild(i));
            }
        }

    }

    /// <summary>
    /// Only registers the singleton; the index fields stay as they are until something calls Init.
    /// </summary>
    void Awake()
    {
        SingletonBehaviour<OverviewSceneIndex>.instance = this;
    }

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Grows a per-axis minimum and maximum over the world-space bounds of each MeshRenderer under
    /// rootTrans. GetComponentsInChildren without true skips inactive renderers. With no renderers
    /// the result is a zero-size box at the origin.
    /// </summary>
    private Bounds calculateBounds(Transform rootTrans)
    {
        Vector3 minV = Vector3.zero, maxV = Vector3.zero;
        MeshRenderer[] childMeshRenderer = rootTrans.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in childMeshRenderer)
        {
            Bounds b = renderer.bounds;
            Vector3 b_min = b.min, b_max = b.max;
            // min
            if (b_min.x < minV.x)
            {
                minV.x = b_min.x;
            }
            if (b_min.y < minV.y)
            {
                minV.y = b_min.y;
            }
            if (b_min.z < minV.z)
            {
                minV.z = b_min.z;
            }
            // max
            if (b_max.x > maxV.x)
            {
                maxV.x = b_max.x;
            }
            if (b_max.y > maxV.y)
            {
                maxV.y = b_max.y;
            }
            if (b_max.z > maxV.z)
            {
                maxV.z = b_max.z;
            }
        }
        Bounds result = new Bounds();
        result.SetMinMax(minV, maxV);
        return result;
    }

    /// <summary>
    /// False when Convention.FindReefRoot finds no root; otherwise returns the result of the static
    /// check on that root.
    /// </summary>
    public bool CheckReefHierarchy()
    {
        GameObject reefRoot = Convention.FindReefRoot();
        if (reefRoot == null)
            return false;
        return CheckReefHierarchyAndAttemptCorrections(reefRoot.GetComponent<Transform>());
    }

    /// <summary>
    /// Corrects before judging: a Camera on cameraStartTransform is logged and destroyed even when
    /// paths are missing and false is returned. Unity's Destroy takes effect at the end of the
    /// frame, not immediately.
    /// </summary>
    public static bool CheckReefHierarchyAndAttemptCorrections(Transform root)
    {
        if (root == null)
            return false;

        List<string> missingObjects = CheckHierarchy(root.GetComponent<Transform>(), REEF_HIERARCHY_OBJECTS);

        //fix camera at cameraStartTransform if needed
        Transform cameraStartTransform = root.Find("infos/nullobjects/cameraStartTransform");
        if (cameraStartTransform != null && cameraStartTransform.GetComponent<Camera>() != null)
        {
            Debug.LogError("Bundle ERROR! cameraStartTransform must not have Camera Component");
            Destroy(cameraStartTransform.GetComponent<Camera>());
        }

        if (missingObjects.Count == 0)
            return true;

        // Logs the count and then each missing path on its own line, e.g. "Not found (2):"
        // followed by infos/nullobjects/tours and mediumres/mr001.
        string msg = "Not found (" + missingObjects.Count + "):\n" + string.Join("\n", missingObjects.ToArray());
        Debug.LogError(msg);
        return false;
    }

    /// <summary>
    /// Keeps the order of requiredObjects. activeSelf reads only the object's own flag, so an
    /// inactive object counts as missing, while an active object under an inactive parent counts as
    /// present.
    /// </summary>
    public static List<string> CheckHierarchy(Transform root, List<string> requiredObjects)
    {
        List<string> missing = new List<string>();
        foreach (string objPath in requiredObjects)
        {
            Transform t = root.Find(objPath);
            if (t == null || !t.gameObject.activeSelf)
            {
                missing.Add(objPath);
            }
        }
        return missing;
    }
    
}
