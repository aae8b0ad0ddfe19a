/*
 * Shows one reef tour as a list entry. The setters fill the labels, and SetImage assigns a texture
 * and refits it to its parent rect after the frame ends. maximizeImage opens the tour's pictures
 * in the shared gallery.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UI_TourListItem : MonoBehaviour
{
	public Text m_titleLabel;

	public Text m_descriptionLabel;

	public RawImage m_rawImage;

	public Text m_tourLength;

	public Text m_tourDeepestPoint;

	public Text m_tourDuration;

	private Reef.Tour m_reefTourData;

	public Reef.Tour reefTourData
	{
		get
		{
			return m_reefTourData;
		}
		set
		{
			m_reefTourData = value;
		}
	}

	private void Start()
	{
	}

	public void SetTitle(string text)
	{
		m_titleLabel.text = text;
	}

	public void SetDescription(string text)
	{
		m_descriptionLabel.text = text;
	}

	public void SetImage(Texture2D image)
	{
		m_rawImage.texture = image;
		// Restores full opacity in case HideImage made the image clear.
		m_rawImage.color = Color.white;
		// Coroutines cannot start on an inactive object, so the refit is skipped here while
		// inactive, and OnEnable runs it once the object is enabled.
		if (isActiveAndEnabled)
		{
			OnEnable();
		}
	}

	public void maximizeImage()
	{
		OverviewReferences.refs.UI_Gallery.showGallery(m_reefTourData.pictures, m_titleLabel.text, 0, false);
	}

	public void SetDetails(string tourLength, string deepestPoint, string tourDuration)
	{
		m_tourLength.text = tourLength;
		m_tourDuration.text = tourDuration;
		m_tourDeepestPoint.text = deepestPoint;
	}

	public void OnEnable()
	{
		StartCoroutine(FitImage());
	}

	private IEnumerator FitImage()
	{
		// Waiting until frame end means sizes are read after this frame's layout has been applied.
		yield return new WaitForEndOfFrame();
		RectTransform imageTransform = m_rawImage.GetComponent<RectTransform>();
		ImageUtil.FitImage(m_rawImage.texture as Texture2D, imageTransform, imageTransform.parent as RectTransform);
	}

	internal void HideImage()
	{
		m_rawImage.color = Color.clear;
	}
}
