using System;

public static class GeneralUtil
{
    /// <summary>
    /// Parses only names of defined members (no numbers, no flag combinations), unlike Enum.TryParse.
    /// </summary>
    public static bool enumTryParse<TEnum>(string value, out TEnum result, bool ignoreCase) where TEnum : struct
    {
        result = default(TEnum);
        if (string.IsNullOrEmpty(value)) return false;
        foreach (string name in Enum.GetNames(typeof(TEnum)))
        {
            if (string.Equals(name, value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
            {
                result = (TEnum)Enum.Parse(typeof(TEnum), name);
                return true;
            }
        }
        return false;
    }
}
