/*
 * Keeps a persistent log of downloads, one entry per request, each holding the category, URL, file
 * name, size, error and local save path. Initialize loads the log from local storage into the
 * static instance and must run before any static Add or Find method, since those dereference
 * instance without a null check. Entries are only ever appended, so repeated downloads of one file
 * pile up and every Find returns the earliest match in list order. Save writes the whole log back
 * as JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

[Serializable]
public class FileProtocol_ // serializable so the FileManager can save and load it directly
{
    const string SAVER_GROUP = "protocols";
    const string SAVER_FILE = "download_protocol.json";

    [Serializable]
    public class Entry {
        /// <summary>
        /// Only the long timestamp carries SerializeField; this DateTime is a lazily filled cache
        /// of it.
        /// </summary>
        DateTime m_timestamp; // using a DateTime struct works well for the FileSelector-Spoofing, but json doesn't want to cooperate
        [SerializeField] long timestamp;
        public string category;
        public string url;
        public string fileName;
        public int size;
        public string error;
        public string localSavePath;

        /// <summary>
        /// Decodes the stored binary value on first read and caches it; a value equal to
        /// default(DateTime) is simply decoded again on each read.
        /// </summary>
        public DateTime Timestamp {
            get {
                if (m_timestamp == default(DateTime))
                    m_timestamp = DateTime.FromBinary(timestamp);
                return m_timestamp;
            }
        }

        public bool Success {
            get { return string.IsNullOrEmpty(error); }
        }

        public bool WasSaved {
            get { return !string.IsNullOrEmpty(localSavePath); }
        }

        /// <summary>
        /// Unlike WasSaved, this also needs the file to still exist on disk, so a deleted cache
        /// file makes it false even though a path was recorded.
        /// </summary>
        public bool CacheIsValid {
            get {
                return string.IsNullOrEmpty(localSavePath) ? false : File.Exists(localSavePath);
            }
        }

        public Entry() { timestamp = DateTime.Now.ToBinary(); }
    }

    [SerializeField] List<Entry> entries;
    public static FileProtocol_ instance;

    public const string GROUP_REEFLIST = "reef_list";
    public const string GROUP_REEFDATA = "reef_info";
    public const string GROUP_REEFBUNDLE = "reef_bundle";

    public static FileProtocol_ Initialize() {
        // A missing or unreadable file yields null here, which falls through to a fresh, empty
        // protocol.
        instance = Serializer.Json.Read<FileProtocol_>(LocalDataManager.LoadText_EmptyOnFail(SAVER_GROUP, SAVER_FILE));
        if (instance == null)
            instance = new FileProtocol_();
        // Guarantees a non-null list, so AddEntry and the Find methods never hit a null list after
        // Initialize.
        if (instance.entries == null)
            instance.entries = new List<Entry>();
        return instance;
    }

    public static void Save() {
        if (instance == null)
            throw new System.NullReferenceException("DownloadProtocol has not been initialized (is NULL)");
        // Debug builds write indented JSON; release builds write it compact.
        var pretty = Debug.isDebugBuild;
        LocalDataManager.Save(SAVER_GROUP, Serializer.Json.Get<FileProtocol_>(instance, pretty), SAVER_FILE, false);
    }

    public void AddEntry(Entry entry) {
        entries.Add(entry);
    }

    /// <summary>
    /// The size is recorded only for error-free requests; failed ones store 0. The file name is the
    /// last path segment of the URL, e.g. ".../FL_ABCD001.json" gives "FL_ABCD001.json".
    /// </summary>
    public void AddEntry(string category, WWW www, string localPath = null) {
        AddEntry(new Entry {
            category = category,
            fileName = Path.GetFileName(www.url),
            url = www.url,
            size = string.IsNullOrEmpty(www.error) ? www.size : 0,
            error = www.error,
            localSavePath = localPath
        });
    }

    public static void AddReefListDownload(WWW www, string localPath = null) {
        instance.AddEntry(GROUP_REEFLIST, www, localPath);
    }

    public static void AddReefDataDownload(WWW www, string localPath = null) {
        instance.AddEntry(GROUP_REEFDATA, www, localPath);
    }

    public static void AddBundleDownload(WWW www, string localPath = null) {
        instance.AddEntry(GROUP_REEFBUNDLE, www, localPath);
    }

    /// <summary>
    /// Category and file name must match exactly, case included.
    /// </summary>
    public static Entry FindEntry(string category, string fileName, bool cacheMustBeValid = false) {
        return instance.entries.Find(
            entry =>
                entry.category.Equals(category) &&
                entry.fileName.Equals(fileName) &&
                (cacheMustBeValid ? entry.CacheIsValid : true)
        );
    }

    public static List<Entry> FindEntries(string category) {
        return instance.entries.FindAll(entry => entry.category.Equals(category));
    }

    /// <summary>
    /// Skips failed downloads and matches the reef id as a case-insensitive prefix of the file
    /// name, so "fl_abcd001" finds "FL_ABCD001.json".
    /// </summary>
    public static Entry FindEntryForReef(string groupId, string reefId, bool cacheMustBeValid = false) {
        return instance.entries.Find(
            entry =>
                entry.category == groupId &&
                string.IsNullOrEmpty(entry.error) &&
                entry.fileName.ToLower().StartsWith(reefId.ToLower()) &&
                (cacheMustBeValid ? entry.CacheIsValid : true)
        );
    }

    /// <summary>
    /// Unlike the other finders, this one demands a valid cache file by default.
    /// </summary>
    public static Entry FindReefListEntry(bool cacheMustBeValid = true) {
        return instance.entries.Find(
            entry =>
                entry.category == GROUP_REEFLIST &&
                string.IsNullOrEmpty(entry.error) &&
                (cacheMustBeValid ? entry.CacheIsValid : true)
        );
    }
}
