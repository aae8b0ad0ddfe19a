/*
 * Builds links by filling text patterns with named values through
 * PatternFormatter.ApplyParametersToPattern. The base class keeps a pattern string on the
 * instance. Each subclass instead exposes static Apply methods that take the pattern as an
 * argument, derive regionId from the reef ID via Convention.GetRegionId, and pass a padding
 * argument: 3 for the info and bundle links, 0 for the others. ReefList's link patterns route all
 * of their calls through these static methods.
 */
using System.Collections.Generic;

public class LinkPattern
{
    public string m_patternString;
    /// <summary>
    /// Padding passed to the formatter only by the info and bundle Apply methods, both of which
    /// fill a version key.
    /// </summary>
    public const int VERSION_PADDING = 3;

    public LinkPattern()
    {}

    /// <summary>
    /// Fills m_patternString with padding 0; the subclasses' static Apply overloads never read this
    /// field and use the pattern they are given.
    /// </summary>
    public string Apply(Dictionary<string, string> parameters)
    {
        return PatternFormatter.ApplyParametersToPattern(m_patternString, parameters, 0);
    }
}

public class ReefInfoLinkPattern : LinkPattern
{
    public ReefInfoLinkPattern() : base()
    {}

    public static string Apply(string pattern, string domain, string reefId, string jsonVersion)
    {
        // Each key is a distinct literal, so this collection initializer cannot throw on a
        // duplicate key.
        var parameters = new Dictionary<string, string> {
            { "domain", domain },
            { "reefId", reefId },
            { "regionId", Convention.GetRegionId(reefId) },
            { "version", jsonVersion }
        };
        return PatternFormatter.ApplyParametersToPattern(pattern, parameters, LinkPattern.VERSION_PADDING);
    }
}

public class ReefBundleLinkPattern : LinkPattern
{
    public ReefBundleLinkPattern() : base()
    { }

    public static string Apply(string pattern, string domain, string pfshort, string reefId, string bundleVersion)
    {
        var parameters = new Dictionary<string, string> {
            { "domain", domain },
            { "pfshort", pfshort },
            { "reefId", reefId },
            { "regionId", Convention.GetRegionId(reefId) },
            { "version", bundleVersion }
        };
        return PatternFormatter.ApplyParametersToPattern(pattern, parameters, LinkPattern.VERSION_PADDING);
    }

    /// <summary>
    /// Same as Apply except that it has no domain key and passes padding 0 instead of
    /// VERSION_PADDING.
    /// </summary>
    public static string ApplyAWS(string pattern, string pfshort, string reefId, string bundleVersion)
    {
        var parameters = new Dictionary<string, string> {
            { "pfshort", pfshort },
            { "reefId", reefId },
            { "regionId", Convention.GetRegionId(reefId) },
            { "version", bundleVersion }
        };
        return PatternFormatter.ApplyParametersToPattern(pattern, parameters, 0);
    }
}

public class ReefPictureLinkPattern : LinkPattern
{
    public ReefPictureLinkPattern() : base()
    { }

    public static string Apply(string pattern, string domain, string reefId, string filename)
    {
        var parameters = new Dictionary<string, string> {
            { "domain", domain },
            { "reefId", reefId },
            { "regionId", Convention.GetRegionId(reefId) },
            { "filename", filename }
        };
        return PatternFormatter.ApplyParametersToPattern(pattern, parameters, 0);
    }
}

public class ReefThumbLinkPattern : LinkPattern
{
    public ReefThumbLinkPattern() : base()
    { }

    public static string Apply(string pattern, string domain, string reefId)
    {
        var parameters = new Dictionary<string, string> {
            { "domain", domain },
            { "reefId", reefId },
            { "regionId", Convention.GetRegionId(reefId) }
        };
        return PatternFormatter.ApplyParametersToPattern(pattern, parameters, 0);
    }
}
