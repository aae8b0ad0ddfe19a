/*
 * Each frame, also in edit mode, sets this RectTransform's height from m_bottom's anchored y,
 * height and pivot plus an extra offset, keeping the width. It does nothing while m_bottom is
 * null.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UI_VerticalContentScaler : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_bottom;

	[SerializeField]
	private float m_additionalOffset;

	private RectTransform m_rectTransform;

	public RectTransform bottom
	{
		get
		{
			return m_bottom;
		}
		set
		{
			m_bottom = value;
		}
	}

	private void Awake()
	{
		m_rectTransform = GetComponent<RectTransform>();
	}

	private void Start()
	{
	}

	private void Update()
	{
		if (m_bottom != null)
		{
			updateSizeDelta();
		}
	}

	private void updateSizeDelta()
	{
		// For example, an anchored y of -300, height 40, pivot y 0.5 and offset 10 give 300 + 20 +
		// 10 = 330.
		m_rectTransform.sizeDelta = new Vector2(m_rectTransform.sizeDelta.x, -m_bottom.anchoredPosition.y + m_bottom.rect.height * m_bottom.pivot.y + m_additionalOffset);
	}
}
