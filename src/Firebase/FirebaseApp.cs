#region ReSharper settings

// ReSharper disable RedundantNameQualifier
// ReSharper disable InconsistentNaming
// ReSharper disable RedundantUsingDirective
// ReSharper disable MemberHidesStaticFromOuterClass
#endregion

namespace Firebase
{
    /// <summary>
    /// Made by Create, which logs the options' tracking id.
    /// </summary>
    public class FirebaseApp
    {
        internal static FirebaseApp Create(AppOptions options)
        {
            UnityEngine.Debug.Log("Firebase app created, tracking id: " + options.GoogleAnalyticsTrackingId);
            return new FirebaseApp();
        }
    }
}
