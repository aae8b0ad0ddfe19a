using System;

/// <summary>
/// The timestamp is stored as a string and parsed only when timestamp_long is read.
/// </summary>
public class Region
{
    // in XML this is a long, but we use a string here because we don't need to calculate with it,
    // we just create and store the XML-acceptable number in it. this way we don't need to be
    // conscious of overflow, precision, rounding etc.
    public String timestamp;

    /// <summary>
    /// Throws if timestamp is null or not a valid long.
    /// </summary>
    public long timestamp_long { // in Millis since unix epoch
        get {
            return long.Parse(timestamp);
        }
    }
}
