using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

public static class PatternFormatter {

    /// <summary>
    /// Applies the parameters to pattern. Key-value pairs are given in the parameters dictionary. A key
    /// is formatted with surrounding <>'s as such:
    /// <sample>
    /// test input: "My <a> Test <b>"
    /// with parameters dictionary = { {"a", "Last Test"}, {"b", "Passed!"} }
    /// yields: "My Last_Test Test Passed!"
    /// </sample>
    /// Spaces in values are replaced with underscores.
    /// Padding
    /// If a value is a numerical string it can be padded with leading zeros by appending
    /// the width to the key, ex: "<a3>" with a = "7" -> "007"
    /// This is done via regex matching with the <key#> to replace the customized padding
    /// value. If a value does not meet this pattern the defaultIntPadding value is used
    /// (0 in this case means no modification to numerical strings)
    /// </summary>
    /// <param name="pattern">              A string formatted with key-value pairs. </param>
    /// <param name="parameters">           Key-value dictionary string pairs. </param>
    /// <param name="defaultIntPadding">    The default padding of numerical strings.. </param>
    /// <returns> The given pattern with the given key-value pairs replaced. </returns>
    public static string ApplyParametersToPattern(string pattern, Dictionary<string, string> parameters, int defaultIntPadding = 0) {
        if (pattern == null) {
            return null;
        }

        if (Debug.isDebugBuild) {
            string p = "Pattern: " + pattern + "\n";
            p += "Parameters:\n";
            foreach (var kvp in parameters)
                p += (kvp.Key + ": " + kvp.Value) + "\n";
        }

        int padding = defaultIntPadding;

        string converted = pattern;
        // Keys are applied in dictionary order, each on the output of the previous one. A value
        // containing "<b>" can therefore be replaced again by a later key b.
        foreach (var kvp in parameters) {
            // skip this parameter if there's nothing to replace it with
            if(kvp.Value == null) {
                continue;
            }

            // check to add padding
            if (Int32.TryParse(kvp.Value, out padding)) {
                converted = Regex.Replace(converted, @"<" + kvp.Key + @"(\d*)>", (System.Text.RegularExpressions.Match m) => {
                    // the _ means a space
                    return kvp.Value.Replace(' ', '_').PadLeft(
                        int.TryParse(m.Groups[1].Value, out padding) ? padding : defaultIntPadding, 
                        '0'
                    );
                });
            } else {
                // replace normally
                converted = converted.Replace("<" + kvp.Key + ">", kvp.Value.Replace(' ', '_'));
            }
        }

        return converted;
    }
}
