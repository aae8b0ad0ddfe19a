/*
 * Drives a RawImage button from a FadeBehaviour each frame. When the fade is almost complete, it
 * shows the default texture and accepts clicks. Otherwise it shows a greyed-out texture at the
 * faded alpha and ignores clicks.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActivateBehaviour : MonoBehaviour
{
  [SerializeField]
  private FadeBehaviour m_fadeBehaviour;
  [SerializeField]
  private Texture m_greyedOutTex;

  private Texture m_defaultTex;

  private Transform m_transform;
  private RawImage m_rawImage;
  private Button m_button;


  #region MonoBehaviour Functions
  void Awake()
  {

  }

  void Start()
  {
    m_transform = this.transform;
    m_rawImage = GetComponent<RawImage>();
    m_button = GetComponent<Button>();
    m_defaultTex = m_rawImage.texture;

    // The fade source comes from the Inspector first, then this GameObject, then the parent; a
    // missing parent transform throws here.
    if (m_fadeBehaviour == null)
    {
      m_fadeBehaviour = GetComponent<FadeBehaviour>();
      if (m_fadeBehaviour == null)
      {
        m_fadeBehaviour = transform.parent.GetComponent<FadeBehaviour>();
      }

    }

    // Working on a copy keeps the per-frame _Color changes from reaching other graphics that share
    // the material.
    m_rawImage.material = new Material(m_rawImage.material);
  }

  void Update()
  {
    if(!MainCameraManager.instance.CurrentMainCamera.enabled)
    {
      m_rawImage.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, 0.0f));
    }
    else if(m_fadeBehaviour.fadeValue > 0.85f)
    {
      // Above 0.85 the image is drawn fully opaque, so a fadeValue of 0.9 still gives alpha 1.
      m_rawImage.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, 1.0f));
      m_rawImage.texture = m_defaultTex;
      m_rawImage.raycastTarget = true;
    }
    else
    {
      m_rawImage.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, m_fadeBehaviour.fadeValue));
      m_rawImage.texture = m_greyedOutTex;
      m_rawImage.raycastTarget = false;
    }
  }
  #endregion
}
