/*
 * Serializable result of a license deactivation: success flag and message.
 */
using System;

[Serializable]
public class DeactivateUserLicenseResponse
{
    public bool deactivate_success;
    public string message;
}
