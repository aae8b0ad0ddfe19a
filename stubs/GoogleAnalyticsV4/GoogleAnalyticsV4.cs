// Stand-in for the Google Analytics V4 plug-in for Unity: each hit is kept in `hits` as Measurement Protocol parameters and logged.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance;
    public static readonly List<string> hits = new List<string>();

    public string androidTrackingCode;
    public string IOSTrackingCode;
    public string otherTrackingCode;
    public string productName;
    public string bundleIdentifier;
    public string bundleVersion;
    public bool sendLaunchEvent;
    public bool enableAdId;
    public bool anonymizeIP;
    public int sessionTimeout;

    private DateTime m_lastHit = DateTime.MinValue;

    void Awake()
    {
        if (instance == null)
            instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void StartTracking()
    {
        if (instance == null)
            instance = this;
        if (sendLaunchEvent)
            LogEvent("App", "Launch", productName, 0);
    }

    public void LogScreen(string title)
    {
        Hit("screenview", "cd", title);
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Hit("event", "ec", eventCategory, "ea", eventAction, "el", eventLabel, "ev", value);
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
        Hit("transaction", "ti", transID, "ta", affiliation, "tr", revenue, "tt", tax, "ts", shipping, "cu", currencyCode);
    }

    public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
    {
        Hit("item", "ti", transID, "in", name, "ic", sku, "iv", category, "ip", price, "iq", quantity, "cu", currencyCode);
    }

    private void Hit(string type, params object[] fields)
    {
        // This stub always sends otherTrackingCode as tid and never reads androidTrackingCode,
        // IOSTrackingCode or enableAdId, whereas the plug-in uses the Android or iOS code on those
        // platforms.
        string hit = "v=1&tid=" + Uri.EscapeDataString(otherTrackingCode ?? "") + "&an=" + Uri.EscapeDataString(productName ?? "")
            + "&aid=" + Uri.EscapeDataString(bundleIdentifier ?? "") + "&av=" + Uri.EscapeDataString(bundleVersion ?? "")
            + (anonymizeIP ? "&aip=1" : "") + "&t=" + type;
        // A hit after more than sessionTimeout seconds without one starts a new session.
        if ((DateTime.UtcNow - m_lastHit).TotalSeconds > sessionTimeout)
            hit += "&sc=start";
        m_lastHit = DateTime.UtcNow;
        for (int i = 0; i + 1 < fields.Length; i += 2)
            if (fields[i + 1] != null)
                hit += "&" + fields[i] + "=" + Uri.EscapeDataString(Convert.ToString(fields[i + 1], CultureInfo.InvariantCulture));
        hits.Add(hit);
        Debug.Log("Google Analytics hit: " + hit);
    }
}
