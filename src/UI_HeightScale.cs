/*
 * Each frame, stretches this element to span the vertical extent of the dependency rects and moves
 * it so its upper edge meets the highest dependency edge. Positions are divided by the canvas
 * scaleFactor to compare with rect sizes in canvas units, and the result is multiplied back before
 * it is assigned.
 */
using UnityEngine;

public class UI_HeightScale : MonoBehaviour
{
    [SerializeField]
    private RectTransform[] m_dependencies; //specifies rect transforms on which the height of this element depends on

    private RectTransform m_rectTransform;

    private Vector3 m_defaultPosition;

    private Canvas m_canvas;


    private void Awake()
    {
        m_canvas = transform.GetComponentInParent<Canvas>();

        m_rectTransform = GetComponent<RectTransform>();

        // Base position for every frame's offset, so repeated updates do not accumulate.
        m_defaultPosition = m_rectTransform.position;
    }


    private void Start()
    {

    }


    private void Update()
    {
        // Calculate the height spanned by all dependencies

        float minHeight = float.MaxValue;

        float maxHeight = float.MinValue;

        for (int d = 0; d < m_dependencies.Length; d++)
        {
            RectTransform dependency = m_dependencies[d];

            Vector3 depPos = dependency.position / m_canvas.scaleFactor;

            // pos.y minus the part below the pivot is the lower edge, and pos.y plus the rest is
            // the upper edge. Example: y 100, height 40 and pivot 0.5 give 80 to 120.
            float depOffSetTop = dependency.rect.height * dependency.pivot.y;

            float depTop = depPos.y - depOffSetTop;

            minHeight = Mathf.Min(depTop, minHeight);

            float depOffSetBot = dependency.rect.height - depOffSetTop;

            float depBot = depPos.y + depOffSetBot;

            maxHeight = Mathf.Max(depBot, maxHeight);
        }

        float newHeight = maxHeight - minHeight;

        m_rectTransform.sizeDelta = new Vector2(m_rectTransform.sizeDelta.x, newHeight);

        float offsetTop = m_defaultPosition.y / m_canvas.scaleFactor + (newHeight * (1f - m_rectTransform.pivot.y));

        // Shifting by diff puts the upper edge at maxHeight: the new y equals maxHeight minus
        // newHeight times (1 - pivot.y).
        float diff = offsetTop - maxHeight;

        //Set new Position
        m_rectTransform.position = new Vector3(m_rectTransform.position.x, ((m_defaultPosition.y / m_canvas.scaleFactor) - diff) * m_canvas.scaleFactor, m_rectTransform.position.z);
    }
}
