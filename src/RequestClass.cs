/// <summary>
/// Chooses which mechanism performs a data request.
/// </summary>
public enum RequestClass { UnityWebRequest, WWW, File }
