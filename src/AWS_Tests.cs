/*
 * Manual test hooks for user hotspots, called from the inspector or UI. PushSampleHotspot builds
 * and uploads a sample, GetSampleHotspot reads it back by the id the push stored, and
 * ListSampleHotspots queries one fixed reef. GetSampleHotspot looks the hotspot up locally, so it
 * only finds one after a push in the same session or after m_sampleHotspotId is set by hand.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AWS_Tests : MonoBehaviour
{
    #region User Hotspots

    public UnityEngine.UI.Image m_image;
    public Texture2D m_hotspotPhoto;
    public string m_sampleHotspotId;

    [Space]
    public UserHotspot m_sampleHotspot;

    // Start is called before the first frame update
    void Start()
    {

    }
    public void PushSampleHotspot()
    {
        // A fresh id is made on every push, so repeated pushes create separate hotspots instead of
        // overwriting one.
        m_sampleHotspot.hotspotId = UserHotspot.CreateHotspotId( AWS_Util.instance.IdentityId);

        // The photo is encoded to JPEG bytes and attached to the hotspot; the returned file
        // objects are what the S3 upload below sends.
        FileObject[] files = UserHotspots_Util.AddImagesToHotspot(m_sampleHotspot, new List<byte[]>() { m_hotspotPhoto.EncodeToJPG() }, ".jpg", true, false);
        UserHotspots_Util.AddOwnHotspot(m_sampleHotspot);
        UserHotspots_Util.UploadImagesToS3(files, null);
        Debug.Log($"Created User Hotspot with Id {m_sampleHotspot.hotspotId}");
        // Stored so that GetSampleHotspot targets this push.
        m_sampleHotspotId = m_sampleHotspot.hotspotId;
    }

    public void GetSampleHotspot()
    {
        UserHotspot ownHotspot = UserHotspots_Util.GetOwnHotspot(m_sampleHotspotId);
        if(ownHotspot == null)
        {
            Debug.LogError($"Retrieving local Hotspot '{m_sampleHotspotId}' failed");
            return;
        }
        Debug.Log($"Retrieved local Hotspot: {m_sampleHotspotId}\nTitle: {ownHotspot.title}\n{ownHotspot.description}");

        if(ownHotspot.photos.Length > 0)
        {
            string photoKey = ownHotspot.photos[0];
            Debug.Log($"Trying to fetch Image: {photoKey}");
            // The image fetch is asynchronous, and a null photo is ignored without any log.
            UserHotspots_Util.GetHotspotImageFromS3(photoKey, (photo) => {
                if (photo != null)
                {
                    Debug.Log("Received Image from S3:" + photoKey);
                                        // A pivot of (0,0) puts the sprite's origin at its
                                        // bottom-left corner.
                                        m_image.sprite = Sprite.Create(photo, new Rect(0, 0,  photo.width,  photo.height), new Vector2(0.0f, 0.0f));
                }
            });
        }
    }     

    public void ListSampleHotspots()
    {
        UserHotspots_Util.ListHotspotsOnDynamoDb("EG_MPN002", (hotspots) => {
            string hotspotString = "Get Hotspots:\n";
            foreach (UserHotspot h in hotspots) {
                hotspotString += $"{h.reefId}, title: {h.title}, {h.description}\n";
            }
            Debug.Log(hotspotString);
        }, true);
    }
    #endregion
}
