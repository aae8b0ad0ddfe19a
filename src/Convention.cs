using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Convention {
    // Patterns can be combined by adding them to eachother.
    // Example for group pattern: string pattern = Pattern.REEF_PATTERN + "fish\\d+" + ...
    public static class Patterns {
        public const string REGION_PATTERN  = "[A-Z]{2}";                                       // FL
        public const string REEF_PATTERN    = @"([A-Z]{2})_([A-Z]{3,4}\d{3})";                  // FL_ABCD001
        public const string MEDRES_MESH     = @"mr\d{3}";                                       // mr001
        public const string APP_ID          = @"([a-zA-Z]+)\.([a-zA-Z]+)\.([a-zA-Z]+)";          // com.cyralix.ar
        public const string PRODUCT_ID      = @"([a-zA-Z]+)\.([a-zA-Z]+)\.([a-zA-Z]+)\.([A-Z]{2}_[A-Z]{3,4}\d{3})";          // com.cyralix.ar.FL_ABCD001
    }

    public const string ANDROID_SHORT   = "and";
    public const string IOS_SHORT       = "ios";
    public const string WINDOWS_SHORT   = "win";
    public const string MACOS_SHORT     = "mac";
    public const string WEB_SHORT       = "web";

    // *** Recommended Patterns ***

    public static bool MatchReefId(string name, out string reefId, out string regionId)
    {
        Match match = Regex.Match(name, Patterns.REEF_PATTERN);
        if (match.Success)
        {
            reefId = match.Groups[0].Value;
            regionId = match.Groups[1].Value;
            return true;
        }

        reefId = regionId = null;
        return false;
    }

    public static bool MatchReefId(string name, out string reefId)
    {
        reefId = GetReefId(name);
        return reefId != null;
    }

    public static bool IsReefId(string reefId)
    {
        if (string.IsNullOrEmpty(reefId)) return false;
        return Regex.IsMatch(reefId, Patterns.REEF_PATTERN);
    }

    public static bool IsRegionId(string regionId)
    {
        if (string.IsNullOrEmpty(regionId)) return false;
        return Regex.IsMatch(regionId, Patterns.REGION_PATTERN);
    }

    public static string GetReefId(string name, RegexOptions options = RegexOptions.None)
    {
        if(name == null) return null;
        Match match = Regex.Match(name, Patterns.REEF_PATTERN, options);
        return match.Success ? match.Groups[0].Value : null;
    }

    public static string GetRegionId(string reefId)
    {
        Match match = Regex.Match(reefId, Patterns.REEF_PATTERN);
        return match.Success ? match.Groups[1].Value : null;
    }

    public static string GetReefIdFromProductId(string productId) {
        Match match = Regex.Match(productId, Patterns.PRODUCT_ID, RegexOptions.IgnoreCase);
        return match.Success ? match.Groups[4].Value : null;
    }

    public static bool IsAppBundleId(string bundleId) {
        Match match = Regex.Match(bundleId, Patterns.APP_ID, RegexOptions.IgnoreCase);
        return match.Success;
    }

    public static string GetBundleIdentifier(string bundleId)
    {
        Match match = Regex.Match(bundleId, Patterns.APP_ID, RegexOptions.IgnoreCase);
        return match.Success ? match.Groups[0].Value : null;
    }

    public static bool IsCyraLixAppId(string bundleId) {
        Match match = Regex.Match(bundleId, Patterns.APP_ID, RegexOptions.IgnoreCase);
        return match.Success && match.Groups[1].Value == "com" && match.Groups[2].Value == "cyralix";
    }


    // *** Find Methods ***

    /// <summary>
    /// Find the active transform, of any given GameObject in the (child-)hierachy, matching the view from the top (Reef Plan View)
    /// that starts with reef-id from the convention (XX_YYY000)
    /// </summary>
    public static GameObject FindReefRoot()
    {
        return Finder.MatchFirst(Patterns.REEF_PATTERN);
    }

    public static List<Transform> FindMeshes(Transform parent = null, string pattern = null)
    {
        if (pattern == null) pattern = Patterns.MEDRES_MESH;
        var meshes = new List<Transform>();
        Finder.MatchAll(pattern, ref meshes, parent);
        return meshes;
    }

    public static string GetPlayerPlatformString() {
#if UNITY_EDITOR || UNITY_ANDROID || UNITY_WEBGL
            return ANDROID_SHORT;
#elif UNITY_IOS
            return IOS_SHORT;
#else
            return null; 
#endif
    }

    public static string GetBundlePlatformString() {
#if UNITY_EDITOR || UNITY_ANDROID || UNITY_WEBGL
            return ANDROID_SHORT;
#elif UNITY_IOS
            return IOS_SHORT;
#else
            return null; 
#endif
    }

    // Convention for strings

    public static string GetLocalPictureGroup(string reefId, string pictureFolder) {
        return "reef_pictures/" + reefId + "/" + pictureFolder;
    }
}
