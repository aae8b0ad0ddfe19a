/*
 * Fills a UI list with one item per tour of the current reef, reusing items from earlier fills and
 * instantiating the m_listItem prefab for extra tours. Each item gets the tour's title and
 * description, its length, depth and dive time in the user's distance unit, and a thumbnail that
 * arrives through a callback. Items beyond the tour count are destroyed afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class TourList : ReefItemList
{
    private List<UI_TourListItem> m_tourItems;

    public override void UpdateTextContent(ReefInfo reefInfo, string languageCode)
    {
        List<Reef.Tour> tours = reefInfo.m_reef.tours;

        if (m_tourItems == null)
        {
            foreach (Transform listChild in transform)
            {
                Destroy(listChild.gameObject);
            }
            m_tourItems = new List<UI_TourListItem>();
        }

        for (int i = 0; i < tours.Count; i++)
        {
            UI_TourListItem tourItem;
            Reef.Tour tour = tours[i];

            Reef.LanguageContent tourLanguage = ReefDataUtil.GetLanguageContent(tour.languages, languageCode);

            if (i >= m_tourItems.Count)
            {
                // create new UI_TourListItem if needed
                GameObject newListItemGO = Instantiate(m_listItem);
                newListItemGO.name = tour.id;

                RectTransform newListItemRT = newListItemGO.GetComponent<RectTransform>();
                newListItemRT.SetParent(transform);
                newListItemRT.localScale = Vector3.one;

                tourItem = newListItemGO.GetComponent<UI_TourListItem>();
                m_tourItems.Add(tourItem);
            }
            else
            {
                // reuse existing UI_TourListItem
                tourItem = m_tourItems[i];
            }
            // write data
            tourItem.reefTourData = tour;
            tourItem.SetTitle(tourLanguage.title);
            tourItem.SetDescription(tourLanguage.description);

            // calculate values
            int lengthInMeter = tour.m_tourController.TourLength;
            // DeepestPoint has a negative y below the surface and lies 1.5 m lower for the camera,
            // so negating it and taking that off gives the tour's depth in meters.
            float depthInMeter = -tour.m_tourController.DeepestPoint.y - 1.5f;
            // A dive time of zero or less counts as unset and is replaced by the controller's
            // estimate. The value is written back into the tour data, so later fills keep it.
            if (tour.divetime <= 0)
            {
                tour.divetime = tour.m_tourController.tourTimeInMinutes;
            }

            // convert values to user setting and format it
            UnitUtil.DistanceUnit userUnit = AppSettings.instance.Localization.UserDistanceUnit;
            UnitUtil.DistanceUnit meterUnit = UnitUtil.DistanceUnit.GetUnit(UnitUtil.DistanceUnit.Type.Meter);
            // Both values are stored in meters and converted to the user's distance unit.
            float depth = UnitUtil.ConvertUnit(meterUnit, userUnit, depthInMeter, -1);
            float length = UnitUtil.ConvertUnit(meterUnit, userUnit, lengthInMeter, -1);

            // round
            int roundedDepth = Mathf.CeilToInt(depth);
            // CeilToInt rounds up, so 12.1 becomes 13 and a whole 18.0 stays 18.
            int roundedLength = Mathf.CeilToInt(length);

            // Each detail is the number, a space and the unit symbol, and the dive time is always
            // given in minutes.
            tourItem.SetDetails(
                roundedLength + " " + userUnit.UnitSymbol,
                roundedDepth + " " + userUnit.UnitSymbol,
                tour.divetime + " min");

            // hide image until thumbnail is loaded.
            tourItem.HideImage();
            
            // Only the first picture is used; the callback may run later and sets the image on
            // this iteration's own item.
            if (tour.pictures.Count > 0)
            {
                ReefDataUtil.GetOrCreateThumbnail(reefInfo.m_reef.id, tour.pictures, 0,
                    delegate (Reef.Picture thumbPicture)
                    {
                        if (thumbPicture != null)
                        {
                            tourItem.SetImage(thumbPicture.thumbImage);
                        }
                        else
                        {
                            Debug.LogError("Thumbnail for " + tour.id + " (" + tour.pictures[0].link + ") was NULL");
                        }
                    });
            }
            else
            {
                Debug.LogWarning("No Thumbnail found for Tour " + tour.id);
            }
        }

        // Items left over from an earlier fill with more tours are destroyed.
        for (int i = m_tourItems.Count - 1; i >= tours.Count; i--)
        {
            // Walking from the end keeps RemoveAt from shifting items not yet visited; with 5
            // items and 3 tours it removes index 4, then 3.
            Destroy(m_tourItems[i].gameObject);
            m_tourItems.RemoveAt(i);
        }
    }

}
