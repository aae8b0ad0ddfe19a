 /*
  * Switches a UI panel between two stored RectTransform layouts according to the screen's aspect
  * ratio. RectTransformData snapshots anchors and sizeDelta and can write them back.
  * UI_InfoPanelResponsive picks the narrow or wide snapshot once in Start, and ExecuteInEditMode
  * makes it run in the editor as well.
  */
 using UnityEngine;
 using UnityEngine.UI;

 [System.Serializable]
 public class RectTransformData
 {
     public Vector2 m_anchorMax;
     public Vector2 m_anchorMin;
     public Vector2 m_sizeDelta;

     public RectTransformData(RectTransform rt)
     {
         Set(rt);
     }

     public void Apply(RectTransform rt)
     {
         rt.anchorMax   = m_anchorMax;
         rt.anchorMin   = m_anchorMin;
         rt.sizeDelta   = m_sizeDelta;
     }

     public void Set(RectTransform rt)
     {
         m_anchorMax    = rt.anchorMax;
         m_anchorMin    = rt.anchorMin;
         m_sizeDelta    = rt.sizeDelta;
     }
 }

[ExecuteInEditMode]
public class UI_InfoPanelResponsive : MonoBehaviour
{
    private enum AspectType
    {
        Undefined,
        Narrow,
        Wide
    }

    public float m_switchAspectRatio;
    public RectTransformData m_narrow;
    public RectTransformData m_wide;
    public RectTransform m_rectTransform;

    /// <summary>
    /// Starts as Undefined so the first ApplyNarrower or ApplyWider call always writes its layout;
    /// later calls for the layout already in place skip the write.
    /// </summary>
    private AspectType m_aspectType = AspectType.Undefined;

    #region Unity_Methods
    private void OnEnable(){
        // Fetched here, overwriting any Inspector assignment, so the layouts always apply to this
        // object's own RectTransform.
        m_rectTransform = GetComponent<RectTransform>();
    }

    // Use this for initialization
    void Start ()
    {
        CheckScreenAspectRatio();
    }
    #endregion

    #region Private_Methods
    void CheckScreenAspectRatio()
    {
        // Width over height, e.g. 1920x1080 gives about 1.78; a ratio below m_switchAspectRatio
        // picks narrow, and an equal or higher one picks wide.
        CheckAspectRatio((float)Screen.width / (float)Screen.height);
    }

    void CheckAspectRatio(float aspectRatio)
    {
        if(aspectRatio < m_switchAspectRatio)
            ApplyNarrower();
        else
            ApplyWider();
    }

    public void ApplyNarrower()
    {
        if(m_aspectType != AspectType.Narrow)
            m_narrow.Apply(m_rectTransform);
        
        m_aspectType = AspectType.Narrow;
    }

    public void ApplyWider()
    {
        if(m_aspectType != AspectType.Wide)
            m_wide.Apply(m_rectTransform);
        
        m_aspectType = AspectType.Wide;
    }

    #endregion
}
