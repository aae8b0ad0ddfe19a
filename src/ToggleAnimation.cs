/*
 * Opens and closes a UI element by easing its RectTransform height, or its width in horizontal
 * mode, toward an open size or back to a closed one. It is a plain object, so its owner calls
 * onToggle to start a transition and update every frame to advance it. In state NONE, update does
 * nothing. Horizontal animations can also slide anchoredPosition between two points in step with
 * the width, and a finished close can deactivate the GameObject.
 */
using UnityEngine;

public class ToggleAnimation
{
	/// <summary>
	/// NONE is the zero value, so a new instance starts idle.
	/// </summary>
	private enum ToggleAnimationState
	{
		NONE,
		ON,
		OFF,
	};

	private GameObject m_gameObject;
    private RectTransform m_rectTransform;
	private float m_targetHeight;
	private float m_targetWidth;
	private float m_startWidth;
	private ToggleAnimationState m_toggleAnimationState;
	private bool m_isHorizontal;

	private Vector2 m_startPos;
	private Vector2 m_endPos;

	private bool m_translate = false;
	private bool m_disableAtEnd = true;

	public ToggleAnimation(GameObject go, bool isHorizontal = false)
	{
		m_gameObject = go;
		m_rectTransform = go.GetComponent<RectTransform>();
		m_targetHeight = m_rectTransform.sizeDelta.y;
        m_targetWidth = m_rectTransform.sizeDelta.x;
		// This is the sizeDelta.x that gives the rect zero width: with stretched anchors spanning
		// 320 and sizeDelta.x of -20, the rect is 300 wide and the start width is -320.
		m_startWidth = -m_rectTransform.rect.size.x + m_targetWidth;
		m_isHorizontal = isHorizontal;
	}

	public ToggleAnimation(GameObject go, float startWidth, float targetWidth, bool disableAtEnd = true)
	{
		m_gameObject = go;
		m_rectTransform = go.GetComponent<RectTransform>();
		m_targetHeight = m_rectTransform.sizeDelta.y;
		m_targetWidth = targetWidth;
		m_startWidth = startWidth;
		m_isHorizontal = true;
		m_disableAtEnd = disableAtEnd;
	}

	/// <summary>
	/// Only this constructor turns on m_translate, so position sliding happens only together with
	/// the horizontal mode it also sets.
	/// </summary>
	public ToggleAnimation(GameObject go, float startWidth, float targetWidth, Vector2 startPos, Vector2 endPos, bool disableAtEnd = true)
	{
		m_gameObject = go;
		m_rectTransform = go.GetComponent<RectTransform>();
		m_targetHeight = m_rectTransform.sizeDelta.y;
		m_targetWidth = targetWidth;
		m_startWidth = startWidth;
		m_isHorizontal = true;
		m_disableAtEnd = disableAtEnd;

		m_startPos = startPos;
		m_endPos = endPos;
		m_translate = true;
	}

	public void update()
	{
		if (!m_isHorizontal)
		{
			if (m_toggleAnimationState == ToggleAnimationState.ON)
		    {
                var remainingHeight = Mathf.Abs(m_targetHeight - m_rectTransform.sizeDelta.y);
                // Each step closes only part of the gap, so the last sub-unit distance is set
                // exactly here and the state returns to NONE.
                if (remainingHeight < 1f)
                {
					if (m_translate)
					{
						m_rectTransform.anchoredPosition = m_endPos;
					}

                    m_rectTransform.sizeDelta = new Vector2(m_rectTransform.sizeDelta.x, m_targetHeight);
                    m_toggleAnimationState = ToggleAnimationState.NONE;
                }
                else
                {
                    // Each frame covers a deltaTime*10 share of the remaining gap, about a sixth
                    // at 60 fps, so a 100-unit gap falls under 1 after about 26 frames. Below 10
                    // fps the factor clamps to 1 and the size jumps straight to the target.
                    m_rectTransform.sizeDelta = Vector2.Lerp(m_rectTransform.sizeDelta, new Vector2(m_rectTransform.sizeDelta.x, m_targetHeight), Time.deltaTime * 10f);

					if (m_translate)
					{
						float percent = 1 - Mathf.Abs(m_targetHeight - m_rectTransform.sizeDelta.y) / m_targetHeight;
						m_rectTransform.anchoredPosition = Vector2.Lerp(m_startPos, m_endPos, percent);
					}
                }
		    }
		    else if (m_toggleAnimationState == ToggleAnimationState.OFF)
		    {
				var remainingHeight = Mathf.Abs(0f - m_rectTransform.sizeDelta.y);
				if (remainingHeight < 1f)
				{
					if (m_translate)
					{
						m_rectTransform.anchoredPosition = m_startPos;
					}

					if(m_disableAtEnd)
					{
						m_gameObject.SetActive(false);
					}
					m_rectTransform.sizeDelta = new Vector2(m_rectTransform.sizeDelta.x, 0f);
					m_toggleAnimationState = ToggleAnimationState.NONE;
                }
                else
                {
					m_rectTransform.sizeDelta = Vector2.Lerp(m_rectTransform.sizeDelta, new Vector2(m_rectTransform.sizeDelta.x, 0f), Time.deltaTime * 10f);

					if (m_translate)
					{
						float percent = Mathf.Abs(0f - m_rectTransform.sizeDelta.y) / m_targetHeight;
						m_rectTransform.anchoredPosition = Vector2.Lerp(m_endPos, m_startPos, percent);
					}
                }

			}
		}
		else
		{
			 if (m_toggleAnimationState == ToggleAnimationState.ON)
		    {
                var remainingWidth = Mathf.Abs(m_targetWidth - m_rectTransform.sizeDelta.x);
                if (remainingWidth < 1f)
                {
					if (m_translate)
					{
						m_rectTransform.anchoredPosition = m_endPos;
					}
                    m_rectTransform.sizeDelta = new Vector2(m_targetWidth, m_rectTransform.sizeDelta.y);
                    m_toggleAnimationState = ToggleAnimationState.NONE;
                }
                else
                {
                    m_rectTransform.sizeDelta = Vector2.Lerp(m_rectTransform.sizeDelta, new Vector2(m_targetWidth, m_rectTransform.sizeDelta.y), Time.deltaTime * 10f);

					if (m_translate)
					{
						// Progress is the share of the start-to-target span already covered: start
						// 0, target 200 and width 150 give 0.75, which places the element three
						// quarters of the way to m_endPos.
						float percent = 1 - Mathf.Abs(m_targetWidth - m_rectTransform.sizeDelta.x) / (m_targetWidth - m_startWidth);
						m_rectTransform.anchoredPosition = Vector2.Lerp(m_startPos, m_endPos, percent);
					}
                }
		    }
		    else if (m_toggleAnimationState == ToggleAnimationState.OFF)
		    {
				var remainingWidth = Mathf.Abs(m_startWidth - m_rectTransform.sizeDelta.x);
				if (remainingWidth < 1f)
				{
					if (m_translate)
					{
						m_rectTransform.anchoredPosition = m_startPos;
					}

					if(m_disableAtEnd)
					{
						m_gameObject.SetActive(false);
					}
					m_rectTransform.sizeDelta = new Vector2(m_startWidth, m_rectTransform.sizeDelta.y);
					m_toggleAnimationState = ToggleAnimationState.NONE;
                }
                else
                {
					m_rectTransform.sizeDelta = Vector2.Lerp(m_rectTransform.sizeDelta, new Vector2(m_startWidth, m_rectTransform.sizeDelta.y), Time.deltaTime * 10f);

					if (m_translate)
					{
						// Closing measures distance from the start width, so a given width maps to
						// the same position as when opening, and the element slides back as it
						// shrinks.
						float percent = Mathf.Abs(m_rectTransform.sizeDelta.x - m_startWidth) / (m_targetWidth - m_startWidth);
						m_rectTransform.anchoredPosition = Vector2.Lerp(m_startPos, m_endPos, percent);
					}
                }
			}
		}
	}

	public void onToggle(bool isOn)
	{
		if (!m_isHorizontal)
		{
			if (isOn)
			{
				// Reactivates first because an earlier close may have disabled the object, then
				// collapses the height so opening always grows from closed.
				m_gameObject.SetActive(true);
				m_toggleAnimationState = ToggleAnimationState.ON;
				m_rectTransform.sizeDelta = new Vector2(m_rectTransform.sizeDelta.x, 0f);
			}
			else
			{
				// Closing starts from the current size, so switching off halfway through an
				// opening reverses from that point.
				m_toggleAnimationState = ToggleAnimationState.OFF;
			}
		}
		else
		{
           if (isOn)
			{
				m_gameObject.SetActive(true);
				m_toggleAnimationState = ToggleAnimationState.ON;
				m_rectTransform.sizeDelta = new Vector2(m_startWidth, m_rectTransform.sizeDelta.y);
			}
			else
			{
				m_toggleAnimationState = ToggleAnimationState.OFF;
			}
		}
	}
}
