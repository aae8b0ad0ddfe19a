/*
 * Each frame sets the rect's height to the Text's preferred height and keeps its width, so the
 * rect fits the wrapped text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Text_HeightScale : MonoBehaviour
{
    Text m_text;
    RectTransform m_rectTransform;

    void Awake()
    {
        m_text = GetComponent<Text>();
        m_rectTransform = GetComponent<RectTransform>();
    }

    void Start()
    {

    }

    void Update()
    {
        m_rectTransform.sizeDelta = new Vector2(m_rectTransform.sizeDelta.x, m_text.preferredHeight);
    }
}
