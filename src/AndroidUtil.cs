using UnityEngine;

public static class AndroidUtil
{
    /// <summary>
    /// Whether the app holds the Android permission. Other platforms have no such permissions, so
    /// there it is always true.
    /// </summary>
    public static bool GetPermissionStatus(string permission)
    {
        return true;
    }
}
