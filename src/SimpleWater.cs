/*
 * Animates a two-sided water surface by scrolling one wave offset on the materials of its first
 * two children, so front and back stay in step.
 */
using UnityEngine;

public class SimpleWater : MonoBehaviour
{
    GameObject m_frontGO;
    public GameObject frontGO
    {
        get
        {
            return m_frontGO;
        }
    }
    Material m_frontWaterMaterial;
    GameObject m_backGO;
    public GameObject backGO
    {
        get
        {
            return m_backGO;
        }
    }
    Material m_backWaterMaterial;

    Vector4 m_waveSpeed;
    float m_waveScale;

    void Awake()
    {
        m_frontGO = transform.GetChild(0).gameObject;
        m_backGO = transform.GetChild(1).gameObject;

        // Assigning copies keeps the offset written in Update from changing every other object
        // that uses the shared materials.
        m_frontGO.GetComponent<MeshRenderer>().material = new Material(OverviewReferences.materials.simpleWaterMaterial);
        m_backGO.GetComponent<MeshRenderer>().material = new Material(OverviewReferences.materials.simpleWater_Back_Material);

        m_frontWaterMaterial = m_frontGO.GetComponent<MeshRenderer>().material; 
        m_backWaterMaterial = m_backGO.GetComponent<MeshRenderer>().material;

        // Read once from the front material only, and the back material is driven with the same
        // values.
        m_waveSpeed = m_frontWaterMaterial.GetVector("_WaveSpeed");
        m_waveScale = m_frontWaterMaterial.GetFloat("_WaveScale");
    }

	void Start()
    {	
	}

    void Update()
    {
        float t = Time.time / 80f;
        Vector4 offset4 = m_waveSpeed * (t * m_waveScale);
        // Example: with Time.time 100, speed x of 2 and scale 1, t is 1.25, x becomes 2.5, and
        // Repeat keeps 0.5.
        Vector4 offsetClamped = new Vector4(Mathf.Repeat(offset4.x, 1), Mathf.Repeat(offset4.y, 1), Mathf.Repeat(offset4.z, 1), Mathf.Repeat(offset4.w, 1));
        m_frontWaterMaterial.SetVector("_WaveOffset", offsetClamped);
        m_backWaterMaterial.SetVector("_WaveOffset", offsetClamped);
    }
}
