// Stand-in for the app's AWS back end: its Lambda functions (licence and sign-in always refuse, billing answers unpaid) and its DynamoDB table definitions.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Amazon
{
    internal static class AppBackend
    {
        private static string Field(JToken input, string name)
        {
            return (input as JObject)?[name]?.ToString();
        }

        private static string User(JToken input)
        {
            return "'" + Field(input, "user") + "'";
        }

        // No user, key or setting is known here, so every licence request is refused with a message.
        internal static readonly Dictionary<string, Func<JToken, object>> Functions = new Dictionary<string, Func<JToken, object>>
        {
            ["ActivateUserLicense"] = input => new
            {
                activate_success = false,
                message = string.IsNullOrEmpty(Field(input, "user")) || string.IsNullOrEmpty(Field(input, "password"))
                    ? "Please enter your user name and password."
                    : "Unknown user name or password: no licence can be activated for " + User(input) + ".",
                accessible_reefs = new string[0],
                license_expiration_date = "",
                isSuperUser = false
            },
            ["GetUserAccessRights"] = input => new
            {
                accessible_reefs = new string[0],
                license_expiration_date = "",
                error = "No licence is registered for " + User(input) + ".",
                isSuperUser = false
            },
            ["DeactivateUserLicense"] = input => new
            {
                deactivate_success = false,
                message = "No licence is activated for " + User(input) + " on this device."
            },
            ["RequestUserPassword"] = input => new
            {
                sendPasswordSuccess = false,
                error = "Unknown user: " + User(input) + "."
            },
            // Replies with the text LambdaLogger.GetStatus reads: "Error NNN: ..." or "Success...".
            ["Purchase-Callback"] = input => Field(input, "eventType") != "Purchase"
                ? "Error 001: Calling lambda function with wrong eventType. Purchase events for this lambda function!"
                : "Error 002: No payment was received for transaction '" + Field((input as JObject)?["payload"], "transactionId") + "'."
        };

        // Created as a file on first use: the user hotspots, keyed by hotspot and owner, with an index by reef.
        internal static readonly Dictionary<string, string> Tables = new Dictionary<string, string>
        {
            ["Hotspots"] = "{\"KeySchema\":[\"hotspotId\",\"userId\"],\"Indexes\":{\"reefId-index-gsi\":[\"reefId\"]},\"Items\":[]}"
        };
    }
}
