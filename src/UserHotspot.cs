/// <summary>
/// Stores a user-made hotspot as serializable text fields and photo entries, with photo textures
/// kept only at runtime. The constructor derives the hotspot id from the user id and the current
/// local time.
/// </summary>
[System.Serializable]
public class UserHotspot
{
    [UnityEngine.HideInInspector]
    public string userId;

    [UnityEngine.HideInInspector]
    public string hotspotId;

    public string reefId;

    public string title;
    public string description;
    public string[] photos;

    #region Non-serialized fields

    [System.NonSerialized]
    public UnityEngine.Texture2D[] m_photoTextures;

    #endregion

    public UserHotspot(string userId)
    {
        this.userId = userId;
        hotspotId = CreateHotspotId(userId);
    }

    public static string CreateHotspotId(string userId)
    {
        // With no '-' in the id, LastIndexOf returns -1, so the whole id is kept. For "ab-cd",
        // only "cd" is kept, followed by "-" and the timestamp.
        int atIndex = userId.LastIndexOf('-') + 1;
        return userId.Substring(atIndex, userId.Length - atIndex) + "-" + System.DateTime.Now.ToString("yyMMdd-HHmmss-ffffff");
    }
}
