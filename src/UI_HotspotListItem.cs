/*
 * List entry for one hotspot: setters fill the title, description and picture, and maximizeImage
 * opens the shared gallery on the hotspot's pictures with the title as its heading. The picture is
 * fitted to its parent rect at the end of the frame whenever the item is enabled or gets a new
 * image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UI_HotspotListItem : MonoBehaviour
{
    public Text m_titleLabel;

    public Text m_descriptionLabel;

    public RawImage m_rawImage;

    public Reef.Hotspot m_reefData;

    private void Start()
    {

    }


    //
    //SETTER
    //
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

        m_rawImage.color = Color.white;

        // OnEnable is called by hand so an item already visible refits to the new image; an
        // inactive one refits when it is enabled.
        if (isActiveAndEnabled)
        {
            OnEnable();
        }
    }


    public void maximizeImage()
    {
        OverviewReferences.refs.UI_Gallery.showGallery(m_reefData.pictures, m_titleLabel.text);
    }


    public void OnEnable()
    {
        StartCoroutine(FitImage());
    }


    private IEnumerator FitImage()
    {
        // Waiting until the end of the frame lets layout settle the rect sizes before the fit.
        yield return new WaitForEndOfFrame();

        RectTransform imageTransform = m_rawImage.GetComponent<RectTransform>();

        ImageUtil.FitImage(m_rawImage.texture as Texture2D, imageTransform, imageTransform.parent as RectTransform);
    }

    internal void HideImage()
    {
        m_rawImage.color = Color.clear;
    }
}
