/*
 * Holds the settings for splatmap baking: a camera, the bake and preview materials, flattening
 * parameters, a depth range, and per-object choices such as target, projection mode,
 * classification weights and channel order. It runs no logic of its own and exposes everything
 * through properties, with flattenTexture and isInitialized also writable.
 */
using UnityEngine;

public class SplatmapBaker : MonoBehaviour
{
    /// <summary>
    /// Each member names one ordering of the red, green and blue channels; m_splatmapColorScheme
    /// defaults to GRB.
    /// </summary>
    public enum ColorScheme
    {
        RGB,
        RBG,
        GRB,
        GBR,
        BRG,
        BGR,
    };

    [SerializeField] private Camera m_mainCamera;
    [SerializeField] private Material m_bakeDepthMaterial;
    [SerializeField] private Material m_bakeClassificationMaterial;
    [SerializeField] private Material m_bakeVariationMaterial;
    [SerializeField] private Material m_previewClassificationMaterial;
    [SerializeField] private Material m_previewVariationMaterial;
    [SerializeField] private Material m_bakeSplatmapMaterial;
    [SerializeField] private Material m_previewSplatmapMaterial;
    [SerializeField] private Material m_flattenPeaksX_blitMaterial;
    [SerializeField] private Material m_flattenPeaksY_blitMaterial;
    /// <summary>
    /// Serialized defaults are 64 flatten steps and a depth range from 0 to 50; inspector values
    /// override them.
    /// </summary>
    [SerializeField] private int m_flattenSteps = 64;
    [SerializeField] private float m_maxDepth = 50f;
    [SerializeField] private float m_minDepth = 0f;
    /// <summary>
    /// Neither field is serialized, so both start as null or false whenever the component loads and
    /// have to be set again at runtime.
    /// </summary>
    private Texture2D m_flattenTexture;
    private bool m_isInitialized = false;


    /// <summary>
    /// These are saved with the scene but hidden from the default inspector, so the default
    /// inspector cannot edit them while the properties below can.
    /// </summary>
    [HideInInspector][SerializeField] private GameObject m_target;
    [HideInInspector][SerializeField] private bool m_usePlanarProjection = false;
    [HideInInspector][SerializeField] private ClassificationProperties m_baseClassification;
    [HideInInspector][SerializeField] private ClassificationProperties m_variation;
    [HideInInspector][SerializeField] private ColorScheme m_splatmapColorScheme = ColorScheme.GRB;


    public Camera mainCamera { get { return m_mainCamera; } }

    public Material bakeDepthMaterial { get { return m_bakeDepthMaterial; } }

    public Material bakeClassificationMaterial { get { return m_bakeClassificationMaterial; } }

    public Material bakeVariationMaterial { get { return m_bakeVariationMaterial; } }

    public Material previewClassificationMaterial { get { return m_previewClassificationMaterial; } }

    public Material previewVariationMaterial { get { return m_previewVariationMaterial; } }

    public Material bakeSplatmapMaterial { get { return m_bakeSplatmapMaterial; } }

    public Material previewSplatmapMaterial { get { return m_previewSplatmapMaterial; } }

    public Material flattenPeaksX_blitMaterial { get { return m_flattenPeaksX_blitMaterial; } }
    public Material flattenPeaksY_blitMaterial { get { return m_flattenPeaksY_blitMaterial; } }

    public int flattenSteps { get { return m_flattenSteps; } }

    public float maxDepth { get { return m_maxDepth; } }

    public float minDepth { get { return m_minDepth; } }

    public Texture2D flattenTexture 
    { 
        get 
        { 
            return m_flattenTexture; 
        } 
        set 
        { 
            m_flattenTexture = value; 
        }
    }

    public bool isInitialized 
    { 
        get 
        { 
            return m_isInitialized;
        }
        set
        {
            m_isInitialized = value;
        }
    }

    public GameObject target 
    { 
        get 
        {
            return m_target;
        }
        set
        {
            m_target = value;
        }
    }

    public bool usePlanarProjection 
    {
        get 
        {
            return m_usePlanarProjection;
        }
        set
        {
            m_usePlanarProjection = value;
        }
    }

    /// <summary>
    /// Only getters exist, but each returns a reference, so callers can change the object's fields
    /// in place rather than replace it.
    /// </summary>
    public ClassificationProperties baseClassification { get { return m_baseClassification; } }

    public ClassificationProperties variation { get { return m_variation; } }

    public ColorScheme splatmapColorScheme 
    { 
        get 
        {
            return m_splatmapColorScheme;
        }
        set
        {
            m_splatmapColorScheme = value;
        }
    }

    [System.Serializable]
    public class ClassificationProperties
    {
        /// <summary>
        /// Range only shapes inspector sliders, and these fields are hidden anyway; the setters
        /// store any value without clamping.
        /// </summary>
        [Range(0f, 20000f)][HideInInspector][SerializeField] private float m_peaks = 0f;
        public float peaks { get { return m_peaks; } set { m_peaks = value; } }
        [HideInInspector][Range(0f, 20f)][SerializeField] private float m_slope = 0f;
        public float slope { get { return m_slope; } set { m_slope = value; } }
        [Range(0f, 1000f)][HideInInspector][SerializeField] private float m_bump = 0f;
        public float bump { get { return m_bump; } set { m_bump = value; } }
        [HideInInspector][Range(0f, 5f)][SerializeField] private float m_depth = 0f;
        public float depth { get { return m_depth; } set { m_depth = value; } }
    }

    void Start()
    {
    }
}
