using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents the information about a user  downloaded from our server
/// </summary>
[Serializable]
public class User
{
    public string name; // username
    public bool is_license_activated; // true if the user's license is activated.
    public List<string> accessible_reefs; // list of reef IDs that the user has access to
    public string license_expiration_date_string; // expiration date of the license aka. subscription

    public string password; // password

    public bool isSuperUser; // is this a SuperUser?

    private DateTime m_license_expiration_date = DateTime.MinValue;

    public DateTime license_expiration_date
    {
        get
        {
            // MinValue marks an unparsed date, so a string that does not split into three parts is
            // parsed again on every read.
            if (m_license_expiration_date == DateTime.MinValue)
            {
                // Expects day.month.year, for example "31.04.2025", and Int32.Parse throws on any
                // part that is not a number.
                var expirationParts = license_expiration_date_string.Split('.');
                if (expirationParts.Length == 3)
                {
                    int year = Int32.Parse(expirationParts[2]);
                    int month = Int32.Parse(expirationParts[1]);
                    int day = Int32.Parse(expirationParts[0]);

                    // spotty workaround in case we get invalid dates int the database (e.g. a February with 30+ days)
                    switch (month) {
                        case 2:
                            if (day > 29) {
                                // Rolls an impossible day over to the 1st of the next month, e.g.
                                // 30.02 becomes 01.03. Leap years are not checked, so 29.02 in
                                // another year still throws.
                                month++;
                                day = 1;
                                Debug.LogError("Date in database had wrong day for corresponding month set up. " +
                                               "AUTO-FIX SOLUTION APPLIED. Please fix the date in the database nonetheless!");
                            }
                            break;
                        case 4:
                        case 6:
                        case 9:
                        case 11:
                            if (day > 30) {
                                month++;
                                day = 1;
                                Debug.LogError("Date in database had wrong day for corresponding month set up. " +
                                               "AUTO-FIX SOLUTION APPLIED. Please fix the date in the database nonetheless!");
                            }
                            break;
                    }

                    // Month 13 or a day above 31 is not corrected and makes this constructor
                    // throw.
                    m_license_expiration_date = new DateTime(year, month, day);
                }
            }

            return m_license_expiration_date;
        }
    }

    public bool isLicenseExpired()
    {
        // Only the date part is compared, so the licence stays valid through its whole expiration
        // day.
        var current_date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
        return current_date > license_expiration_date;
    }
}
