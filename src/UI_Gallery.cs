/*
 * Shows a set of reef pictures as one large image with a row of thumbnails, and on startup can
 * first fetch missing pictures and build missing thumbnails. Start downloads pictures not yet on
 * disk, then creates thumbnails for pictures that are on disk but lack one, and only then calls
 * showGallery with at most the first four pictures. showGallery copies the list, displays the
 * start picture through safeApplyTexture, and builds one thumbnail prefab per picture, chained
 * left to right. Toggling a thumbnail, or calling nextImage or prevImage, leads back to
 * safeApplyTexture. hideGallery undoes a showGallery by destroying the thumbnail objects and the
 * textures the gallery loaded itself.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_Gallery : MonoBehaviour
{
    [SerializeField]
    private bool m_showGallaryOnStartup;

    [SerializeField]
    private RectTransform m_pictureBox;

    [SerializeField]
    private GameObject m_galleryContainerGO;

    [SerializeField]
    private RawImage m_pictureHolder;

    /// <summary>
    /// Cached in Awake; safeApplyTexture resizes it so the picture fits inside m_pictureBox.
    /// </summary>
    private RectTransform m_pictureHolderRectTransform;

    [SerializeField]
    private Text m_galleryTitle;

    [SerializeField]
    private RectTransform m_thumbnailBoxContent;

    [SerializeField]
    private RectTransform m_thumbnailBoxContentStartAnchor;

    [SerializeField]
    private Transform m_galleryThumbnailRawImagePrefab;

    [SerializeField]
    private Text m_authorText;

    [SerializeField]
    private GameObject m_planOnImageButtonGO;

    /// <summary>
    /// Copy of the list passed to showGallery; its indices match m_thumbImages and the index bound
    /// into each thumbnail listener.
    /// </summary>
    private List<Reef.Picture> m_pictures;

    /// <summary>
    /// Index of the picture in the large view; nextImage and prevImage move it and clamp it to the
    /// list.
    /// </summary>
    private int m_currentPicIdx;

    /// <summary>
    /// Index last shown by safeApplyTexture, used to skip reloading the picture already on screen.
    /// </summary>
    private int m_previousPicIdx;

    private List<RawImage> m_thumbImages;

    private CanvasScaler m_canvasScaler;

    /// <summary>
    /// Records where the shown full image came from, so hideGallery and safeApplyTexture know
    /// whether to Destroy it or to release it through Resources.
    /// </summary>
    private bool m_loadFullImageFromResources;


    private void Awake()
    {
        if (m_pictureHolder != null)
        {
            m_pictureHolderRectTransform = m_pictureHolder.rectTransform;
        }

        // Read by showGallery to scale thumbnails with the screen the same way the canvas scales.
        m_canvasScaler = GetComponentInParent<CanvasScaler>();
    }


    private void Start()
    {
        if (m_showGallaryOnStartup)
        {
            // Without a loaded reef there is nothing to fetch, and the gallery stays hidden.
            if (ReefInfo.instance == null || ReefInfo.instance.m_reef == null)
            {
                return;
            }

            List<string> urls = new List<string>();
            List<string> filepaths = new List<string>();

            foreach (Reef.Picture dPicture in ReefInfo.instance.m_reef.pictures)
            {
                // Only pictures missing locally are fetched; a StreamingAssets copy under the
                // upper-cased reef id replaces the remote URL as the source, while the target
                // stays the local picture path.
                if (!LocalDataManager.isLocalReefPictureAvailable(ReefInfo.instance.m_reef.id, dPicture.link))
                {
                    string url = ReefDataUtil.GetReefPictureUrl(ReefInfo.instance.m_reef.id, dPicture.link);
                    string filepath = LocalDataManager.getLocalReefPicturePath(ReefInfo.instance.m_reef.id, dPicture.link);

                    string streamingAssetsTexturePath = LocalDataManager.getStreamingAssetsTexturePath(ReefInfo.instance.m_reef.id.ToUpper(), dPicture.link);
                    if (File.Exists(streamingAssetsTexturePath))
                    {
                        url = streamingAssetsTexturePath;
                    }

                    urls.Add(url);

                    filepaths.Add(filepath);
                }
            }

            if (urls.Count > 0)
            {
                // Downloads run one after another, and this callback runs once the chain ends;
                // thumbnails are then built only for pictures now present on disk.
                Loader.downloadContentRecursivelyOneAfterAnother(new Loader.CancelAllDownloads_Helper(), Loader.ContentType.TEXTURE, urls, filepaths, 0, () =>
                {
                    Debug.Log("All pictures for Reef: " + ReefInfo.instance.m_reef.id + " downloaded");

                    List<string> urlsForThumbnailGeneration = new List<string>();

                    List<string> filepathsForThumbnailGeneration = new List<string>();

                    foreach (Reef.Picture dPicture in ReefInfo.instance.m_reef.pictures)
                    {
                        if (!LocalDataManager.isLocalReefThumbnailAvailable(ReefInfo.instance.m_reef.id, dPicture.link))
                        {
                            if (LocalDataManager.isLocalReefPictureAvailable(ReefInfo.instance.m_reef.id, dPicture.link))
                            {
                                string thumbnailPath = LocalDataManager.getLocalReefThumbnailPath(ReefInfo.instance.m_reef.id, dPicture.link);

                                string picturePath = LocalDataManager.getLocalReefPicturePath(ReefInfo.instance.m_reef.id, dPicture.link);

                                filepathsForThumbnailGeneration.Add(thumbnailPath);

                                urlsForThumbnailGeneration.Add(picturePath);
                            }
                        }
                    }

                    if (filepathsForThumbnailGeneration.Count > 0)
                    {
                        Loader.createThumbnailsRecursivelyOneAfterAnother(new Loader.CancelAllDownloads_Helper(), urlsForThumbnailGeneration, filepathsForThumbnailGeneration, 0, () =>
                        {
                            Debug.Log("All thumbnails for Reef: " + ReefInfo.instance.m_reef.id + " created");

                            // At most four pictures are shown at startup: with seven pictures,
                            // GetRange(0, 4) passes the first four.
                            int picCount = Mathf.Min(ReefInfo.instance.m_reef.pictures.Count, 4);

                            showGallery(ReefInfo.instance.m_reef.pictures.GetRange(0, picCount), "Images");

                        }, null);
                    }
                    else
                    {
                        int picCount = Mathf.Min(ReefInfo.instance.m_reef.pictures.Count, 4);

                        showGallery(ReefInfo.instance.m_reef.pictures.GetRange(0, picCount), "Images");
                    }

                }, null);
            }
            else
            {
                // With nothing to download, the same thumbnail pass runs at once.
                List<string> urlsForThumbnailGeneration = new List<string>();

                List<string> filepathsForThumbnailGeneration = new List<string>();

                foreach (Reef.Picture dPicture in ReefInfo.instance.m_reef.pictures)
                {
                    if (!LocalDataManager.isLocalReefThumbnailAvailable(ReefInfo.instance.m_reef.id, dPicture.link))
                    {
                        if (LocalDataManager.isLocalReefPictureAvailable(ReefInfo.instance.m_reef.id, dPicture.link))
                        {
                            string thumbnailPath = LocalDataManager.getLocalReefThumbnailPath(ReefInfo.instance.m_reef.id, dPicture.link);

                            string picturePath = LocalDataManager.getLocalReefPicturePath(ReefInfo.instance.m_reef.id, dPicture.link);

                            filepathsForThumbnailGeneration.Add(thumbnailPath);

                            urlsForThumbnailGeneration.Add(picturePath);
                        }
                    }
                }

                if (urlsForThumbnailGeneration.Count > 0)
                {
                    Loader.createThumbnailsRecursivelyOneAfterAnother(new Loader.CancelAllDownloads_Helper(), urlsForThumbnailGeneration, filepathsForThumbnailGeneration, 0, () =>
                    {
                        Debug.Log("All thumbnails for Reef: " + ReefInfo.instance.m_reef.id + " created");

                        int picCount = Mathf.Min(ReefInfo.instance.m_reef.pictures.Count, 4);

                        showGallery(ReefInfo.instance.m_reef.pictures.GetRange(0, picCount), "Images");

                    }, null);
                }
                else
                {
                    int picCount = Mathf.Min(ReefInfo.instance.m_reef.pictures.Count, 4);

                    showGallery(ReefInfo.instance.m_reef.pictures.GetRange(0, picCount), "Images");
                }

            }
        }
    }


    /// <summary>
    /// Opens the shared gallery on all pictures of the current reef, starting at the clicked
    /// thumbnail; it is wired to thumbnail Buttons below, so a small gallery can open the full
    /// list.
    /// </summary>
    public void maximizeReefImagesOn_BIG_gallery(int startIdx)
    {
        OverviewReferences.refs.UI_Gallery.showGallery(ReefInfo.instance.m_reef.pictures, "Images", startIdx);
    }


    public void showGallery(List<Reef.Picture> pictures, string title, int startIdx = 0, bool loadFullImageFromResources = false)
    {
        if (pictures.Count == 0)
        {
            return;
        }

        // Stored for hideGallery, which has to release the full image the same way it was loaded.
        m_loadFullImageFromResources = loadFullImageFromResources;

        m_galleryContainerGO.SetActive(true);

        if (m_galleryTitle != null)
        {
            m_galleryTitle.text = title;
        }

        // A copy, so later changes to the caller's list do not shift the indices used by the
        // thumbnails.
        m_pictures = new List<Reef.Picture>();

        foreach (Reef.Picture dPicture in pictures)
        {
            m_pictures.Add(dPicture);
        }

        m_currentPicIdx = startIdx;

        // The main image is loaded before any thumbnail is built; if it fails, the container is
        // hidden again and no thumbnails are created.
        bool success = safeApplyTexture(m_currentPicIdx, loadFullImageFromResources);

        if (!success)
        {
            m_galleryContainerGO.SetActive(false);

            Resources.UnloadUnusedAssets();

            return;
        }

        m_thumbImages = new List<RawImage>(pictures.Count);

        if (pictures.Count > 0)
        {
            for (int i = 0; i < pictures.Count; i++)
            {
                Transform galleryThumbnailRawImage = Instantiate(m_galleryThumbnailRawImagePrefab);

                galleryThumbnailRawImage.SetParent(m_thumbnailBoxContent.transform);

                RectTransform t = galleryThumbnailRawImage.GetComponent<RectTransform>();

                t.anchoredPosition = new Vector2(10, -10);

                m_thumbImages.Add(galleryThumbnailRawImage.GetComponentInChildren<RawImage>());

                // Thumbnails scale like the canvas, with matchWidthOrHeight stretched by 1.2 and
                // capped at 1 as the blend between the width and height ratios. Example: a
                // 1600x900 screen with match 0.5 gives Lerp(2, 1.5, 0.6) = 1.7.
                float scaleFactor = Mathf.Lerp(Screen.width / 800f, Screen.height / 600f, Mathf.Min(m_canvasScaler.matchWidthOrHeight * 1.2f, 1));

                t.sizeDelta *= scaleFactor;
            }

            for (int i = 0; i < pictures.Count; ++i)
            {
                // Thumbnails stay invisible until setGalleryThumbnailImage assigns a texture and
                // turns them white.
                m_thumbImages[i].color = Color.clear;
            }

            // Each thumbnail is positioned relative to the one before it, and the first relative
            // to the start anchor, which forms a row; the content width then follows the last one
            // through UI_HorizontalContentScaler.
            m_thumbImages[0].transform.parent.GetComponent<UI_RelativePosition>().relativeAnchorTarget = m_thumbnailBoxContentStartAnchor;

            for (int i = 1; i < pictures.Count; i++)
            {
                m_thumbImages[i].transform.parent.GetComponent<UI_RelativePosition>().relativeAnchorTarget = m_thumbImages[i - 1].transform.parent.GetComponent<RectTransform>();
            }

            m_thumbnailBoxContent.GetComponent<UI_HorizontalContentScaler>().right = m_thumbImages[pictures.Count - 1].transform.parent.GetComponent<RectTransform>();

            // Only the start thumbnail is checked for a Toggle or a Button, and the result is
            // assumed for all thumbnails.
            Toggle thumbnailGalleryToggle = m_thumbImages[startIdx].transform.parent.GetComponent<Toggle>();

            if (thumbnailGalleryToggle != null)
            {
                // Switched on before the listeners are added, so this does not trigger a second
                // load of the start picture.
                thumbnailGalleryToggle.isOn = true;

                for (int i = 0; i < pictures.Count; i++)
                {
                    RawImage galleryThumbnailRawImage = m_thumbImages[i];

                    Toggle t = galleryThumbnailRawImage.transform.parent.GetComponent<Toggle>();

                    // A per-iteration copy; without it the lambda would capture the shared loop
                    // variable and see its final value.
                    int idx = i;

                    t.onValueChanged.AddListener(delegate { onThumbImageToggleValueChanged(t.isOn, idx, loadFullImageFromResources); });

                    // The shared ToggleGroup keeps a single thumbnail on; the toggle it switches
                    // off also fires its listener, which ignores isOn false.
                    t.group = m_thumbnailBoxContent.GetComponent<ToggleGroup>();
                }
            }

            Button thumbnailGalleryButton = m_thumbImages[startIdx].transform.parent.GetComponent<Button>();

            if (thumbnailGalleryButton != null)
            {
                for (int i = 0; i < pictures.Count; i++)
                {
                    RawImage galleryThumbnailRawImage = m_thumbImages[i];

                    Button b = galleryThumbnailRawImage.transform.parent.GetComponent<Button>();

                    int idx = i;

                    b.onClick.AddListener(delegate { maximizeReefImagesOn_BIG_gallery(idx); });
                }
            }

            // Thumbnails cached on a Picture are shown at once; the others load asynchronously and
            // arrive by index through the callback.
            string reefId = ReefInfo.instance.m_reef.id;

            for (int i = 0; i < pictures.Count; i++)
            {
                Reef.Picture picture = pictures[i];

                if (picture.thumbImage != null)
                {
                    setGalleryThumbnailImage(picture.thumbImage, i);
                }
                else
                {
                    LocalDataManager.loadLocalThumbPictureAsynch(reefId, picture.link, loadLocalThumbPictureAsynch_request_finished_callback, i);
                }
            }
        }
    }


    /// <summary>
    /// Listener for each thumbnail Toggle; only the toggle being switched on changes the shown
    /// picture.
    /// </summary>
    public void onThumbImageToggleValueChanged(bool isOn, int idx, bool loadFullImageFromResources = false)
    {
        if (isOn)
        {
            m_currentPicIdx = idx;

            safeApplyTexture(m_currentPicIdx, loadFullImageFromResources);
        }
    }


    private void loadLocalThumbPictureAsynch_request_finished_callback(WWW www, int idx)
    {
        // If the gallery was hidden before this load finished, no thumbnail owns the texture, so
        // it is destroyed here instead.
        Texture2D thumbPic = www.texture;

        if (m_galleryContainerGO.activeSelf)
        {
            setGalleryThumbnailImage(thumbPic, idx);
        }
        else
        {
            Destroy(thumbPic);
        }

        www.Dispose();
    }


    private void setGalleryThumbnailImage(Texture tex, int idx)
    {
        m_thumbImages[idx].texture = tex;

        m_thumbImages[idx].color = Color.white;
    }


    public void hideGallery()
    {
        // Full images cached on a Picture are only detached; ones from Resources are detached and
        // then released by UnloadUnusedAssets; ones loaded from disk are destroyed.
        if (m_pictureHolder.texture != null)
        {
            if (m_pictures[m_currentPicIdx].fullImage == null)
            {
                if (m_loadFullImageFromResources)
                {
                    m_pictureHolder.texture = null;

                    Resources.UnloadUnusedAssets();
                }
                else
                {
                    Destroy(m_pictureHolder.texture);
                }
            }
            else
            {
                m_pictureHolder.texture = null;
            }
        }

        for (int i = 0; i < m_thumbImages.Count; i++)
        {
            RawImage thumbImage = m_thumbImages[i];

            Reef.Picture picture = m_pictures[i];

            // Likewise, only thumbnails not cached on the Picture are destroyed, and then the
            // whole prefab instance, the RawImage's parent, is removed.
            if (picture.thumbImage == null && thumbImage.texture != null)
            {
                Destroy(thumbImage.texture);
            }

            Destroy(thumbImage.transform.parent.gameObject);
        }

        m_thumbImages.Clear();

        m_pictures.Clear();

        m_galleryContainerGO.SetActive(false);
    }


    public void nextImage()
    {
        // Stepping past either end stays on the end picture. Switching the toggle on fires its
        // listener, which loads the picture; if that toggle is already on, Toggle sends no event
        // and nothing reloads.
        m_currentPicIdx++;

        m_currentPicIdx = Mathf.Clamp(m_currentPicIdx, 0, m_pictures.Count - 1);

        m_thumbImages[m_currentPicIdx].transform.parent.GetComponent<Toggle>().isOn = true;
    }


    public void prevImage()
    {
        m_currentPicIdx--;

        m_currentPicIdx = Mathf.Clamp(m_currentPicIdx, 0, m_pictures.Count - 1);

        m_thumbImages[m_currentPicIdx].transform.parent.GetComponent<Toggle>().isOn = true;
    }


    /// <summary>
    /// Loads picture idx into the large view and fits it to m_pictureBox. It returns true when
    /// there is no view to fill or the picture was shown, and false when idx is out of range, idx
    /// is the picture already shown, or no texture loads.
    /// </summary>
    private bool safeApplyTexture(int idx, bool loadFullImageFromResources = false)
    {
        if (m_pictureHolder == null || m_pictureBox == null)
        {
            return true;
        }

        if (m_pictures.Count > idx)
        {
            if (m_previousPicIdx != idx || m_pictureHolder.texture == null)
            {
                // The previous texture is destroyed only when the gallery loaded it itself: one
                // cached on a Picture or taken from Resources is left to its owner, as in hideGallery.
                if (m_pictureHolder.texture != null && !m_loadFullImageFromResources && !m_pictures.Exists(p => p.fullImage == m_pictureHolder.texture))
                {
                    Destroy(m_pictureHolder.texture);
                }

                string reefId = ReefInfo.instance.m_reef.id;

                // A full image cached on the Picture is used first; otherwise the picture is
                // loaded from Resources by its link, or synchronously from local storage.
                Texture2D tex = m_pictures[idx].fullImage;

                if (tex == null)
                {
                    if (loadFullImageFromResources)
                    {
                        // Unloading first frees the previous Resources image before the next one
                        // is loaded.
                        Resources.UnloadUnusedAssets();

                        tex = Resources.Load<Sprite>(m_pictures[idx].link).texture;
                    }
                    else
                    {
                        tex = LocalDataManager.loadLocalPictureSynch(reefId, m_pictures[idx].link);
                    }
                }

                if (tex != null)
                {
                    m_authorText.text = "© " + m_pictures[idx].author;

                    m_pictureHolder.texture = tex;

                    m_pictureHolder.color = Color.white;

                    // Aspect fit: the smaller of the two box-to-image ratios scales both sides.
                    // Example: an 800x600 box and a 1600x800 image give ratios 0.5 and 0.75, so
                    // the holder becomes 800x400.
                    Vector2 imageSize = new Vector2(m_pictureHolder.texture.width, m_pictureHolder.texture.height);

                    Vector2 pictureHolderSize = new Vector2(m_pictureBox.rect.width, m_pictureBox.rect.height);

                    Vector2 ratio = new Vector2(pictureHolderSize.x / imageSize.x, pictureHolderSize.y / imageSize.y);

                    float smallestRatio = Mathf.Min(ratio.x, ratio.y);

                    m_pictureHolderRectTransform.sizeDelta = imageSize * smallestRatio;

                    // Updated only on success, so a failed load leaves the next call free to
                    // retry.
                    m_previousPicIdx = idx;

                    if (m_planOnImageButtonGO != null)
                    {
                        // The plan button is shown only for pictures whose link begins with the
                        // reef id, compared without regard to case.
                        string lowerReefId = ReefInfo.instance.m_reef.id.ToLower();

                        string pictureLink = m_pictures[idx].link.ToLower();

                        if (pictureLink.StartsWith(lowerReefId))
                        {
                            m_planOnImageButtonGO.SetActive(true);
                        }
                        else
                        {
                            m_planOnImageButtonGO.SetActive(false);
                        }
                    }

                    return true;
                }
                else
                {
                    Debug.LogWarning("Couldnt load image: " + m_pictures[idx].link + " in " + reefId);

                    return false;
                }
            }
        }

        return false;
    }


    public void startPlanmodeOnCurrentImageInGallery()
    {
        Debug.Log(m_pictureHolder.texture == null);

        // Hands the shown texture to plan mode; the cast yields null if the texture is not a
        // Texture2D.
        OverviewReferences.refs.ui_planmode.openPlanmode(m_pictureHolder.texture as Texture2D);
    }
}
