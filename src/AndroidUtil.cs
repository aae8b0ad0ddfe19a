using UnityEngine;

public static class AndroidUtil
{
    /// <summary>
    /// Whether the app holds the Android permission. Other platforms have no such permissions, so
    /// there it is always true.
    /// </summary>
    public static bool GetPermissionStatus(string permission)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            return activity.Call<int>("checkSelfPermission", permission) == 0; // PERMISSION_GRANTED
        }
#else
        return true;
#endif
    }
}
