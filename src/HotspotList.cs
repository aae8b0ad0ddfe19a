/*
 * Fills a UI list with one item per hotspot of the current reef. Item objects from earlier fills
 * are reused, and the m_listItem prefab is instantiated for any extra hotspots. Each item gets the
 * hotspot data, its title and description in the given language, and a thumbnail that arrives
 * through a callback. After the fill, some items are destroyed: those for hotspots with an icon
 * but no title in that language, those with entry or exit icons, and leftovers beyond the hotspot
 * count.
 */
using System.Collections.Generic;
using UnityEngine;

public class HotspotList : ReefItemList
{

    /// <summary>
    /// Null until the first UpdateTextContent; during a fill, item i belongs to hotspot i.
    /// </summary>
    private List<UI_HotspotListItem> m_hotspotItems;

    /// <summary>
    /// Matches on the hotspot data each item holds and returns null when no item matches; calling
    /// it before the first fill throws because the list is still null.
    /// </summary>
    public UI_HotspotListItem FindItem(string hotspotId)
    {
        return m_hotspotItems.Find(hotspot => hotspot.m_reefData.id == hotspotId);
    }

    public override void UpdateTextContent(ReefInfo reefInfo, string languageCode)
    {
        List<Reef.Hotspot> hotspots = reefInfo.m_reef.hotspots;

        // On the first fill, every child already under the list is destroyed, so only items
        // created here remain.
        if (m_hotspotItems == null)
        {
            foreach (Transform listChild in transform)
            {
                Destroy(listChild.gameObject);
            }

            m_hotspotItems = new List<UI_HotspotListItem>();
        }

        for (int i = 0; i < hotspots.Count; i++)
        {
            UI_HotspotListItem hotspotItem;
            Reef.Hotspot hotspot = hotspots[i];

            Reef.LanguageContent hotspotLanguage = ReefDataUtil.GetLanguageContent(hotspot.languages, languageCode);

            // Example: an earlier fill left 3 items and the reef has 5 hotspots, so indices 0 to 2
            // reuse items and 3 and 4 instantiate new ones.
            if (i >= m_hotspotItems.Count)
            {
                // create new UI_HotspotListItems if needed
                GameObject newListItemGO = Instantiate(m_listItem);
                newListItemGO.name = hotspot.id;

                RectTransform newListItemRT = newListItemGO.GetComponent<RectTransform>();
                newListItemRT.SetParent(transform);
                // SetParent keeps the world transform by default, which can change the local
                // scale, so it is set back to one.
                newListItemRT.localScale = Vector3.one;

                hotspotItem = newListItemGO.GetComponent<UI_HotspotListItem>();
                m_hotspotItems.Add(hotspotItem);
            }
            else
            {
                // reuse existing UI_HotspotListItems
                hotspotItem = m_hotspotItems[i];
            }

            // write data
            hotspotItem.m_reefData = hotspot;
            hotspotItem.SetTitle(hotspotLanguage.title);
            hotspotItem.SetDescription(hotspotLanguage.description);
            // Hidden first so a reused item does not show the previous hotspot's picture while the
            // new thumbnail loads.
            hotspotItem.HideImage();

            if (hotspot.pictures.Count > 0)
            {
                // Only the first picture is used; the callback may run later and sets the image on
                // this iteration's own item, since hotspotItem is declared inside the loop.
                ReefDataUtil.GetOrCreateThumbnail(reefInfo.m_reef.id, hotspot.pictures, 0,
                    delegate (Reef.Picture thumbPicture)
                    {
                        if (thumbPicture != null)
                        {
                            hotspotItem.SetImage(thumbPicture.thumbImage);
                        }
                        else
                        {
                            Debug.LogError("Thumbnail for " + hotspot.id + " (" + hotspot.pictures[0].link + ") was NULL");
                        }
                    });
            }
            else
            {
                Debug.LogWarning("No Thumbnail found for Hotspot " + hotspot.id);
            }
        }

        // destroy unused HotspotItems
        List<UI_HotspotListItem> removeItems = new List<UI_HotspotListItem>();
        for (int i = 0; i < hotspots.Count; i++)
        {
            var hotspot = hotspots[i];

            Reef.LanguageContent hotspotLanguage = ReefDataUtil.GetLanguageContent(hotspot.languages, languageCode);
            // An icon other than "none" with an empty title in this language drops the item, and
            // Entry, Exit and EntryExit icons drop it whatever the title.
            if (hotspot.icon != "none" && !string.IsNullOrEmpty(hotspot.icon) && string.IsNullOrEmpty(hotspotLanguage.title))
            {
                removeItems.Add(m_hotspotItems[i]);
            }
            else if (hotspot.icon == "Entry" || hotspot.icon == "Exit" || hotspot.icon == "EntryExit")
            {
                removeItems.Add(m_hotspotItems[i]);
            }
        }
        // Items left over from an earlier fill with more hotspots go as well.
        for (int i = hotspots.Count; i < m_hotspotItems.Count; i++)
        {
            removeItems.Add(m_hotspotItems[i]);
        }

        // Removal waits until both index loops are done so m_hotspotItems is not changed while it
        // is indexed.
        foreach (UI_HotspotListItem removeItem in removeItems)
        {
            Destroy(removeItem.gameObject);
            m_hotspotItems.Remove(removeItem);
        }
    }
}
