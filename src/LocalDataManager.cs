/*
 * Maps reef data groups to folders under Unity's persistent data path and to read-only copies
 * under the streaming assets path, then checks, loads, saves, lists and deletes files there. Every
 * local path comes from GetSaveFilePath, which joins persistentDataPath, a group folder and a file
 * name, so the path builders, existence checks and Save calls agree on locations. The Save
 * overloads that write create the folder first, write the content and, for downloads, an etag file
 * beside it. They return the path even when writing failed, unless asked to throw. Bundle file
 * names carry a version after the last underscore, which the delete helper and the nested
 * version-code helper parse back out.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine.Networking;

public static class LocalDataManager
{
    /// <summary>
    /// Group names double as folder names under persistentDataPath and streaming assets, so
    /// renaming one changes where files are written and looked for.
    /// </summary>
    public const string GROUP_REEFLIST = "reef_list";
    public const string GROUP_REEFDATA = "reef_data";
    public const string GROUP_REEFBUNDLE = "reef_bundle";
    public const string GROUP_REEFPICTURES = "reef_pictures";
    public const string GROUP_REEFTHUMBS = "reef_thumbs";

    /// <summary>
    /// Subfolder names that Convention.GetLocalPictureGroup combines with a reef ID to form the
    /// picture and thumbnail groups.
    /// </summary>
    public const string REEFPICTURES_PICTURES_SUBFOLDER_NAME = "pictures";
    public const string REEFPICTURES_THUMBNAILS_SUBFOLDER_NAME = "thumbnails";

    public const string FILE_PREFIX = "file://";


    /// <summary>
    /// Unlike GetSaveFilePath, the returned folder path has no trailing slash.
    /// </summary>
    public static string getSavePlanMainPathForReef(string reefId)
    {
        return UnityEngine.Application.persistentDataPath + "/plans/" + reefId;
    }

    public static string GetSaveFilePath(string groupId, string fileName)
    {
        return GetSaveFilePath(groupId) + fileName;
    }

    /// <summary>
    /// Ends with a slash so a file name can be appended directly; groupId reef_data gives
    /// persistentDataPath/reef_data/.
    /// </summary>
    static string GetSaveFilePath(string groupId)
    {
        return UnityEngine.Application.persistentDataPath + "/" + groupId + "/";
    }

    public static string getLocalRegionListPath()
    {
        return GetSaveFilePath(GROUP_REEFLIST, "regionList.json");
    }

    public static string getLocalReefBundlePath(string reefID)
    {
        // Bundle names embed the app's current asset bundle version: reefID r1 with version 3
        // gives .../reef_bundle/r1_3.bundle, so a bundle saved under another version is not found
        // through this path.
        return GetSaveFilePath(GROUP_REEFBUNDLE, reefID) + "_" + AppInitializer.instance.AssetBundleVersion + ".bundle";
    }

    public static string getLocalRegionSceneBundlePath(string reefID)
    {

        // Same folder and naming as getLocalReefBundlePath but with the region scene bundle
        // version, so both kinds share reef_bundle and differ only in the part after the
        // underscore.
        return GetSaveFilePath(GROUP_REEFBUNDLE, reefID) + "_" + AppInitializer.instance.regionSceneBundleVersion + ".bundle";
    }

    public static string getLocalReefInfoPath(string reefID)
    {
        return GetSaveFilePath(GROUP_REEFDATA, reefID) + ".json";
    }

    public static string getLocalReefPicturePath(string reefID, string pictureFileName)
    {

        // The group from Convention.GetLocalPictureGroup is used like any other group, so it ends
        // up as a folder path under persistentDataPath.
        return GetSaveFilePath(Convention.GetLocalPictureGroup(reefID, REEFPICTURES_PICTURES_SUBFOLDER_NAME), pictureFileName);
    }

    public static string getLocalReefThumbnailPath(string reefID, string pictureFileName)
    {
        return GetSaveFilePath(Convention.GetLocalPictureGroup(reefID, REEFPICTURES_THUMBNAILS_SUBFOLDER_NAME), pictureFileName);
    }


    public static string getStreamingAssetsBundlePath(string bundleID, string bundleVersion)
    {
        // Takes the version as a parameter, whereas the local bundle paths read it from
        // AppInitializer.
        return UnityEngine.Application.streamingAssetsPath + "/" + GROUP_REEFBUNDLE + "/" + bundleID + "_" + bundleVersion + ".bundle";
    }

    public static string getStreamingAssetsReefInfoJsonPath(string bundleID)
    {
        return UnityEngine.Application.streamingAssetsPath + "/" + GROUP_REEFDATA + "/" + bundleID + ".json";

    }

    public static string getStreamingAssetsTexturePath(string reefID, string filename)
    {
        return UnityEngine.Application.streamingAssetsPath + "/" + GROUP_REEFPICTURES + "/" + reefID + "/pictures/" + filename;
    }

    public static bool isLocalReefThumbnailAvailable(string reefID, string pictureFileName)
    {
        string path = getLocalReefThumbnailPath(reefID, pictureFileName);
        if (File.Exists(path))
        {
            return true;
        }
        return false;
    }

    public static bool isLocalReefPictureAvailable(string reefID, string pictureFileName)
    {

        string path = getLocalReefPicturePath(reefID, pictureFileName);
        if (File.Exists(path))
        {
            return true;
        }
        return false;
    }

    public static bool isLocalReefInfoAvailable(string reefID)
    {
        string path = getLocalReefInfoPath(reefID);
        if (File.Exists(path))
        {
            return true;
        }
        return false;
    }

    public static bool isLocalReefBundleAvailable(string reefID)
    {
        // Only the file for the current AssetBundleVersion counts; an older version of the same
        // reef on disk gives false.
        string path = getLocalReefBundlePath(reefID);
        if (File.Exists(path))
        {
            return true;
        }
        return false;
    }


    public static UnityEngine.Texture2D loadLocalPictureSynch(string reefID, string imageLink)
    {

        string path = getLocalReefPicturePath(reefID, imageLink);

        return loadLocalTextureSynch(path);
    }

    public static UnityEngine.Texture2D loadLocalTextureSynch(string path)
    {
        if (File.Exists(path))
        {

            path = LocalDataManager.FILE_PREFIX + path;
            path = path.Replace('\\', '/');

            UnityEngine.Texture2D result;
            // Blocks until WWW_Helper returns; the texture is taken from the request before the
            // request is disposed.
            UnityEngine.WWW www = WWW_Helper.synch_WWW_request(path);
            result = www.texture;
            www.Dispose();
            return result;
        }
        // A missing file gives null after a warning, so callers must check the result.
        UnityEngine.Debug.LogWarning("Couldnt find existing file with path: " + path);
        return null;
    }

    public static void loadLocalThumbPictureAsynch<T>(string reefID, string imageLink, WWW_Helper.Callback_T<T> callback, T infoObject)
    {

        string path = getLocalReefThumbnailPath(reefID, imageLink);
        if (File.Exists(path))
        {

            path = LocalDataManager.FILE_PREFIX + path;
            path = path.Replace('\\', '/');

            // When the thumbnail file is missing nothing is requested and the callback is never
            // passed on, so nothing here will call it.
            WWW_Helper.asynch_WWW_request(path, callback, infoObject);
        }
    }

    #region Save Methods
    /// <summary>
    /// Rethrows only when the Android write-storage permission is reported missing; otherwise the
    /// exception ends here and the caller of Write sees no error.
    /// </summary>
    private static void HandleAccessPermissionError(UnauthorizedAccessException e)
    {
        if (!AndroidUtil.GetPermissionStatus("android.permission.WRITE_EXTERNAL_STORAGE"))
        {
            UnityEngine.Debug.LogError("Saving failed: WRITE_EXTERNAL_STORAGE permission missing");
            throw e;
        }
    }
    private static void Write(string path, string content, string etag = null)
    {
        try
        {
            File.WriteAllText(path, content);

            // The etag goes into a sibling file named after the content file plus .etag, stored
            // without surrounding quotes, so a quoted value "abc" is stored as abc.
            if (etag != null)
                File.WriteAllText(path + ".etag", etag.Trim('"'));
        }
        catch (UnauthorizedAccessException e)
        {
            HandleAccessPermissionError(e);
        }
    }

    private static void Write(string path, byte[] content, string etag = null)
    {
        try
        {
            File.WriteAllBytes(path, content);

            if (etag != null)
                File.WriteAllText(path + ".etag", etag.Trim('"'));
        }
        catch (UnauthorizedAccessException e)
        {
            HandleAccessPermissionError(e);
        }
    }

    /// <summary>
    /// The folder is created outside the try, so a failure there reaches the caller; a failure
    /// while writing is dropped unless throwException is true, and the path is returned either way.
    /// </summary>
    public static string Save(string groupId, string content, string fileName, bool throwException = false)
    {
        string path = GetSaveFilePath(groupId, fileName);
        EnsureFilePath(path);

        try
        {
            Write(path, content);
        }
        catch (Exception e)
        {
            if (throwException) throw e;
        }

        return path;
    }

    public static string Save(string groupId, byte[] content, string fileName, bool throwException = false)
    {
        string path = GetSaveFilePath(groupId, fileName);
        EnsureFilePath(path);

        try
        {
            Write(path, content);
        }
        catch (Exception e)
        {
            if (throwException) throw e;
        }

        return path;
    }

    /// <summary>
    /// Dispatches on the wrapper's runtime type; any other wrapper writes nothing and returns its
    /// m_url instead of a local path.
    /// </summary>
    public static string Save(string groupId, RequestWrapper request, string fileName, bool throwException = false)
    {
        if (request is UnityWebRequestWrapper)
            return Save(groupId, (request as UnityWebRequestWrapper).Request, fileName, throwException);
        else if (request is WWWWrapper)
            return Save(groupId, (request as WWWWrapper).Request, fileName, throwException);
        else
            return request.m_url;
    }

    public static string Save(string groupId, UnityEngine.WWW request, string fileName, bool throwException = false)
    {
        string path = GetSaveFilePath(groupId, fileName);
        EnsureFilePath(path);

        try
        {
            // A response without an ETAG header is saved without an etag file.
            Write(path, request.bytes, request.responseHeaders.ContainsKey("ETAG") ? request.responseHeaders["ETAG"].Trim('"') : null);
        }
        catch (Exception e)
        {
            if (throwException) throw e;
        }

        return path;
    }

    public static string Save(string groupId, UnityEngine.Networking.UnityWebRequest request, string fileName, bool throwException = false)
    {
        string path = GetSaveFilePath(groupId, fileName);
        EnsureFilePath(path);

        try
        {
            // GetResponseHeader yields null when the header is absent, and the ?. keeps it null,
            // so no etag file is written.
            Write(path, request.downloadHandler.data, request.GetResponseHeader("ETAG")?.Trim('"'));
        }
        catch (Exception e)
        {
            if (throwException) throw e;
        }

        return path;
    }
    #endregion

    public static void deleteReefAssetBundle(string reefID)
    {
        // Nothing happens when the bundle folder does not exist yet.
        string dir = GetSaveFilePath(GROUP_REEFBUNDLE);

        if (Directory.Exists(dir))
        {
            string[] files = Directory.GetFiles(dir);
            foreach (string file in files)
            {
                string filename = Path.GetFileName(file);
                // Matches the ID before the last "_" (the version), so every version of this reef
                // goes, but not the bundles of another reef whose ID starts with reefID.
                if (filename.StartsWith(reefID) && filename.LastIndexOf('_') == reefID.Length)
                {
                    File.Delete(file);
                }
            }
        }
    }

    public static string FindFile(string groupId, string filename, bool forWWWClass)
    {
        string result = GetSaveFilePath(groupId, filename);

        if (File.Exists(result))
        {
            // it will always return the prefix even if forWWWClass is false, we just dont use it.
            string pathPrefix = LocalDataManager.FILE_PREFIX;

            return (forWWWClass) ? (pathPrefix + result) : (string.Empty + result);
        }
        // Absent files give null rather than an exception.
        return null;

    }


    public static string LoadText(string groupId, string fileName)
    {
        // Throws the usual File.ReadAllText exceptions, for example when the group folder or file
        // is missing; LoadText_EmptyOnFail turns these into an empty string.
        return File.ReadAllText(GetSaveFilePath(groupId, fileName));
    }

    #region Json
    /// <summary>
    /// Returns the file's text, or an empty string if loading fails
    /// </summary>
    public static string LoadText_EmptyOnFail(string groupId, string fileName)
    {
        try
        {
            return LoadText(groupId, fileName);
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }
    #endregion

    public static string[] List(string groupId)
    {
        string directory = GetSaveFilePath(groupId);

        // Returns full paths, not bare names, and throws if the group folder has never been
        // created.
        return Directory.GetFiles(directory);
    }

    public static string[] List(string groupId, string pattern, RegexOptions options = 0)
    {
        string[] files = List(groupId);
        var listing = new List<string>();
        // The pattern runs against each full path, so it also sees the folder part, and ^ anchors
        // at the start of persistentDataPath rather than at the file name.
        var regex = new Regex(pattern, options);

        foreach (var file in files)
            if (regex.Match(file).Success)
                listing.Add(file);

        return listing.ToArray();
    }

    /// <summary>
    /// The FilePath may be directly to a file, then the file's directory tree is created
    /// </summary>
    public static bool EnsureFilePath(string filePath)
    {
        // A path with an extension is cut back to its folder; one without an extension is taken to
        // be a folder itself.
        if (!string.IsNullOrEmpty(Path.GetExtension(filePath)))
            filePath = Path.GetDirectoryName(filePath);

        if (!Directory.Exists(filePath))
        {
            // CreateDirectory also creates missing parent folders; the return value tells whether
            // a folder was created here.
            Directory.CreateDirectory(filePath);
            return true;
        }
        return false;
    }

    #region LocalAssetbundleVersionCodeHelper
    /// <summary>
    /// Caches the version codes of the bundles found on disk, keyed by reef ID; init must run
    /// before getLocalAssetbundleVersionCode, which otherwise returns null for every ID.
    /// </summary>
    public class LocalAssetbundleVersionCodeHelper
    {
        public Dictionary<string, string> m_assetbundleVersionCodeLookupDir = new Dictionary<string, string>();

        public LocalAssetbundleVersionCodeHelper()
        {

        }

        public void init()
        {
            string dir = GetSaveFilePath(LocalDataManager.GROUP_REEFBUNDLE);

            if (Directory.Exists(dir))
            {
                string[] files = Directory.GetFiles(dir, "*.bundle");

                foreach (string file in files)
                {
                    string filename = Path.GetFileName(file);
                    string[] filenameSplit = filename.Split('_');

                    string id = string.Empty;
                    // Everything before the last underscore is rejoined as the ID, so
                    // reef_a_12.bundle gives the ID reef_a.
                    for (int i = 0; i < filenameSplit.Length - 1; i++)
                    {
                        id = id + filenameSplit[i] + '_';
                    }
                    id = id.Substring(0, id.Length - 1);

                    // The version is the last underscore part up to its first dot, so 12.bundle
                    // yields 12.
                    string assetbundleVersionCode = filenameSplit[filenameSplit.Length - 1].Split('.')[0];

                    // When several versions of one reef are on disk, the first file listed keeps
                    // its entry and later ones are ignored; calling init again keeps existing
                    // entries.
                    if (!m_assetbundleVersionCodeLookupDir.ContainsKey(id))
                    {
                        m_assetbundleVersionCodeLookupDir.Add(id, assetbundleVersionCode);
                    }
                }
            }
        }

        public string getLocalAssetbundleVersionCode(string reefID)
        {
            if (m_assetbundleVersionCodeLookupDir.ContainsKey(reefID))
            {
                return m_assetbundleVersionCodeLookupDir[reefID];
            }
            return null;
        }

        /// <summary>
        /// Looks only for the file of the current AssetBundleVersion, so it returns that version or
        /// null, never an older one on disk; splitting the whole path on underscores still takes
        /// the part after the last one, as in .../r1_3.bundle giving 3.
        /// </summary>
        public static string getLocalAssetbundleVersionCodeFromFile(string reefID)
        {
            string filepath = LocalDataManager.getLocalReefBundlePath(reefID);
            if (!File.Exists(filepath))
            {
                return null;
            }
            string[] filepathSplit = filepath.Split('_');
            return filepathSplit[filepathSplit.Length - 1].Split('.')[0];
        }
    }
    #endregion
}
