/*
 * Scrolls caustic textures by writing a wrapped offset and the wave scale into every target
 * material each frame. Time is divided by 80 and multiplied by m_waveScale before it scales the
 * four per-channel speeds.
 */
using UnityEngine;

public class CausticsAnimator : MonoBehaviour
{
    [SerializeField]
    private Material[] m_targetMaterials;
    [SerializeField]
    private Vector4 m_waveSpeed = new Vector4(0.19f * 100f, 0.09f * 100f, -0.16f * 100f, -0.07f * 100f);
    [SerializeField]
    private float m_waveScale = 0.07f;

    private void Start()
    {

    }

    private void Update()
    {
        // Based on Shader WaterGLES2.shader WaterBase
        float t = Time.time / 80.0f;
        // At Time.time 80, t is 1 and x is 19 × 0.07 = 1.33, which the wrap below turns into 0.33.
        Vector4 textureOffset = (m_waveSpeed * (t * m_waveScale));

        // repeat offsets
        Vector4 wrappedOffsets = new Vector4(Mathf.Repeat(textureOffset.x, 1.0f), Mathf.Repeat(textureOffset.y, 1.0f), Mathf.Repeat(textureOffset.z, 1.0f), Mathf.Repeat(textureOffset.w, 1.0f));

        foreach(Material material in m_targetMaterials)
        {
            material.SetVector("_WaveOffset", wrappedOffsets);
            material.SetFloat("_WaveScale", m_waveScale);
        }
    }
}
