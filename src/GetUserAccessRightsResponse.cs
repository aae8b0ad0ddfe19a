/*
 * Serializable access-rights result: accessible reefs, expiry string, error text, super-user flag.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GetUserAccessRightsResponse
{
    public List<String> accessible_reefs;
    public String license_expiration_date;
    public String error;
    public bool isSuperUser;

}
