/*
 * Sets the mask width to value times m_maxWidth, for example 0.25 × 400 = 100, and keeps the
 * height.
 */
using UnityEngine;

public class UI_ProgressBar : MonoBehaviour {

    public RectTransform m_mask;
    public int m_maxWidth;

    public void UpdateProgress(float value) {
        this.m_mask.sizeDelta = new Vector2(value * m_maxWidth, m_mask.sizeDelta.y);
    }
}
