/*
 * Serializable result of a password request: success flag and error text.
 */
using System;

[Serializable]
public class RequestUserPasswordResponse
{
    public bool sendPasswordSuccess;
    public string error;
}
