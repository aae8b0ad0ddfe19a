/*
 * Serializable result of a license activation: success flag, message, accessible reefs, expiry
 * string, super-user flag.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ActivateUserLicenseResponse
{
    public bool activate_success;
    public string message;
    public List<String> accessible_reefs;
    public String license_expiration_date;
    public bool isSuperUser;
}
