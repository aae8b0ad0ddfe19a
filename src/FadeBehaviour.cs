/*
 * Fades a label and an optional image by their distance to the current main camera and exposes the
 * resulting alpha as fadeValue, which ActivateBehaviour reads. Alpha rises linearly through a near
 * band, stays at 1 through a full-display band, then falls linearly through a far band. Everything
 * is hidden when the camera is disabled.
 */
using UnityEngine;

public class FadeBehaviour : MonoBehaviour
{
  [SerializeField]
  private TextMesh m_label;
  [SerializeField]
  private MeshRenderer m_imageMR;

  /// <summary>
  /// Optional: every write to it is guarded, so an image renderer need not be assigned.
  /// </summary>
  private Material m_imageMaterial;

  [SerializeField]
  private float m_fadeAwayDist = 4.0f;
  [SerializeField]
  private float m_fadeNearDist = 1.5f;
  [SerializeField]
  private float m_fullDisplayDist = 1.5f;
  /// <summary>
  /// Distance from the object at which the near fade band starts; the bands then follow in the
  /// order near, full display, fade away.
  /// </summary>
  [SerializeField]
  private float m_offset = 2.5f;

  private Transform m_transform;
  private float m_fadeValue;

  public float fadeValue
  {
    get { return m_fadeValue; }
  }

  #region MonoBehaviour Functions
  // Use this for initialization
  void Start () {
    m_transform = transform;
    if (m_imageMR != null)
    {
      m_imageMaterial = m_imageMR.material;
    }
  }
	
	// Update is called once per frame
	void Update () {

    if(!MainCameraManager.instance.CurrentMainCamera.enabled)
    {
      if (m_imageMaterial != null)
      {
        m_imageMaterial.SetColor("_Color", new Color(m_imageMaterial.color.r, m_imageMaterial.color.g, m_imageMaterial.color.b, 0.0f));
      }
      m_label.color = new Color(m_label.color.r, m_label.color.g, m_label.color.b, 0.0f);
      m_fadeValue = 0.0f;
    }
    else
    {
      Transform currentCameraTransform = MainCameraManager.instance.currentMainCameraTransform;
      Vector3 diff = currentCameraTransform.position - m_transform.position;
      float dist = diff.magnitude;

      // With the defaults (offset 2.5, near 1.5, full 1.5, away 4), this band covers distances
      // strictly between 4 and 5.5.
      if (dist > m_offset + m_fadeNearDist && dist < m_offset + m_fadeNearDist + m_fullDisplayDist)
      {
        if (m_imageMaterial != null)
        {
          m_imageMaterial.SetColor("_Color", new Color(m_imageMaterial.color.r, m_imageMaterial.color.g, m_imageMaterial.color.b, 1.0f));
        }
        m_label.color = new Color(m_label.color.r, m_label.color.g, m_label.color.b, 1.0f);
        m_fadeValue = 1.0f;
      }
      else if (dist < m_offset || dist > m_offset + m_fadeNearDist + m_fullDisplayDist + m_fadeAwayDist)
      {
        // Closer than the offset, or beyond 9.5 with the defaults, both image and label are
        // hidden.
        if (m_imageMaterial != null)
        {
          m_imageMaterial.SetColor("_Color", new Color(m_imageMaterial.color.r, m_imageMaterial.color.g, m_imageMaterial.color.b, 0.0f));
        }
        m_label.color = new Color(m_label.color.r, m_label.color.g, m_label.color.b, 0.0f);
        m_fadeValue = 0.0f;
      }
      else if (dist < m_offset + m_fadeNearDist)
      {
        // Near band: at distance 3.25 the alpha is (3.25 - 2.5) / 1.5 = 0.5.
        float alpha = (dist - m_offset) / m_fadeNearDist;
        if (m_imageMaterial != null)
        {
          m_imageMaterial.SetColor("_Color", new Color(m_imageMaterial.color.r, m_imageMaterial.color.g, m_imageMaterial.color.b, alpha));
        }
        m_label.color = new Color(m_label.color.r, m_label.color.g, m_label.color.b, alpha);
        m_fadeValue = alpha;
      }
      else
      {
        float distPastFullDisplay = dist - m_offset - m_fadeNearDist - m_fullDisplayDist;
        // Far band: at 7.5 the distance past full display is 2, so alpha = 1 - 2 / 4 = 0.5; at 5.5
        // it is 1.
        float alpha = 1.0f - (distPastFullDisplay / m_fadeAwayDist);
        if (m_imageMaterial != null)
        {
          m_imageMaterial.SetColor("_Color", new Color(m_imageMaterial.color.r, m_imageMaterial.color.g, m_imageMaterial.color.b, alpha));
        }
        m_label.color = new Color(m_label.color.r, m_label.color.g, m_label.color.b, alpha);
        m_fadeValue = alpha;
      }
    }
  }
  #endregion
}
