/*
 * Each frame, widens this rect to reach the right edge of m_right plus m_additionalOffset;
 * UI_Gallery sets m_right to its last thumbnail.
 */
using UnityEngine;

public class UI_HorizontalContentScaler : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_right;

    [SerializeField]
    private float m_additionalOffset;

    private RectTransform m_rectTransform;


    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
    }


    private void Start()
    {

    }


    // Update is called once per frame
    private void Update()
    {
        if (m_right != null)
        {
            // The right edge is anchoredPosition.x plus the part of the width right of the pivot:
            // x 500, width 100, pivot 0.5 and offset 10 give 560.
            m_rectTransform.sizeDelta = new Vector2(m_right.anchoredPosition.x + m_right.rect.width * (1f - m_right.pivot.x) + m_additionalOffset, m_rectTransform.sizeDelta.y);
        }
    }


    public RectTransform right
    {
        set { m_right = value; }
    }
}
