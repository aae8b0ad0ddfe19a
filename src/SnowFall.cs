/*
 * Scrolls a snowfall effect by adding m_speed per second to a vertical offset and writing it each
 * frame into this object's UI Image material.
 */
using UnityEngine;

public class SnowFall : MonoBehaviour
{
	private Material m_snowFallMaterial;

	[SerializeField] private float m_currentYoffset;
	[SerializeField] private float m_speed = 0.08F;

	void Start()
	{
		m_snowFallMaterial = this.GetComponent<UnityEngine.UI.Image>().material;
	}

	void Update()
	{
		m_snowFallMaterial.SetFloat("_yOffset", m_currentYoffset);
		m_currentYoffset += Time.deltaTime * m_speed;
	}
}
