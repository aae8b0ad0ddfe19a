using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Text;

/// <summary> Outer class for FileRequest result. </summary>
public class FileRequestResult {
    /// <summary>
    /// Raw bytes of the file read by FileRequestWrapper.
    /// </summary>
    public byte[] content;
}

/// <summary> Utility for treating different request types similarly. </summary>
public abstract class RequestWrapper : CustomYieldInstruction {
    // Members
    public string m_url;                         // The request url
    public Action<float> m_progressCallback;     // The callback for the progress of the reqeust

    /// <summary>
    /// Last progress value passed to the callback. It starts at 0, so the callback fires on every
    /// poll while progress holds or rises, and is skipped for a poll where progress drops.
    /// </summary>
    private float m_lastProgressValue;

    /// <summary> Default constructor. </summary>
    /// <param name="url">      The request's resource locator. </param>
    public RequestWrapper(string url) {
        m_url = url;
    }

    /// <summary> Query if this request is done. </summary>
    protected abstract bool IsDone { get; }

    /// <summary> The current progress of this request. </summary>
    protected abstract float Progress { get; }

    /// <summary> Query the response code of this request. </summary>
    public abstract long ResponseCode { get; }

    /// <summary> The error. </summary>
    public abstract string Error { get; }

    /// <summary> Query if whether this request.keepWaiting. </summary>
    public override bool keepWaiting {
        get {
            // This runs each time keepWaiting is read, which Unity does every frame while a
            // coroutine yields on this request.
            if (m_progressCallback != null && Progress >= m_lastProgressValue) {
                m_progressCallback(m_lastProgressValue = Progress);
            }
            // Waiting lasts until IsDone. A FileRequestWrapper is done from construction, so
            // yielding on it reports 1 and then stops waiting.
            return !IsDone;
        }
    }

    /// <summary> Gets texture from the request. </summary>
    public abstract Texture2D GetTexture(bool hasAlpha = false, bool mipmaps = false);

    /// <summary> Gets text from the request. </summary>
    public abstract string GetText();

    /// <summary> Gets bytes from the request. </summary>
    public abstract byte[] GetBytes();

    /// <summary> Dispose of the request if possible. </summary>
    public virtual void Dispose() {
        // Most of these don't need Disposed
    }
}

/// <summary> Request wrapper for WWW requests. </summary>
public class WWWWrapper : RequestWrapper {
    // Private members
    private WWW m_www;               // The request object

    /// <summary> Default constructor. </summary>
    /// <param name="url">      The request's resource locator. </param>
    public WWWWrapper(string url) : base(url) {
        // WWW starts loading as soon as it is constructed, so there is no separate send step.
        m_www = new WWW(url);
    }

    /// <summary> Query if this request is done. </summary>
    protected override bool IsDone {
        get { return m_www.isDone; }
    }

    /// <summary> The current progress of this request. </summary>
    protected override float Progress {
        get { return m_www.progress; }
    }

    /// <summary> The underlying request. </summary>
    public WWW Request {
        get { return m_www; }
    }

    /// <summary> Query the response code of this request. </summary>
    public override long ResponseCode {
        // WWW has no numeric status, so the code is parsed from the STATUS header. It is 0 when
        // the header is missing or cannot be parsed.
        get { return RequestUtil.GetResponseCode(m_www); }
    }

    /// <summary> The error. </summary>
    public override string Error {
        get { return m_www.error; }
    }

    /// <summary> Dispose of the request if possible. </summary>
    public override void Dispose() {
        if (m_www != null) {
            m_www.Dispose();
        }
    }

    /// <summary> Gets texture from the request. </summary>
    public override Texture2D GetTexture(bool hasAlpha = false, bool mipmaps = false) {
        return m_www.texture;
    }

    /// <summary> Gets text from the request. </summary>
    public override string GetText() {
        return m_www.text;
    }

    /// <summary> Gets bytes from the request. </summary>
    public override byte[] GetBytes() {
        return m_www.bytes;
    }
}

/// <summary> Request wrapper for UnityWebRequests. </summary>
public class UnityWebRequestWrapper : RequestWrapper {
    // Private members
    private UnityWebRequest m_uwr;              // The request object
    private DownloadHandler m_handler;          // The basic download handler

    /// <summary> Default constructor. </summary>
    /// <param name="url">      The request's resource locator. </param>
    public UnityWebRequestWrapper(string url) : base(url) {
        // UnityWebRequest.Get attaches a buffer download handler, so GetText and GetBytes work for
        // requests built here.
        m_uwr = UnityWebRequest.Get(url);
        m_uwr.Send();
    }

    /// <summary> Constructor wrapping an already created request. </summary>
    /// <param name="unityWebRequest">      The request to wrap and send. </param>
    public UnityWebRequestWrapper(UnityWebRequest unityWebRequest) : base(unityWebRequest.url) {
        // The request is sent here. A UnityWebRequest cannot be sent twice, so pass one that has
        // not been sent yet.
        m_uwr = unityWebRequest;
        m_uwr.Send();
    }

    /// <summary> Query if this request is done. </summary>
    protected override bool IsDone {
        get { return m_uwr.isDone; }
    }

    /// <summary> The current progress of this request. </summary>
    protected override float Progress {
        // Only download progress reaches the callback. Upload progress is not reported.
        get { return m_uwr.downloadProgress; }
    }

    /// <summary> Query the response code of this request. </summary>
    public override long ResponseCode {
        get { return m_uwr.responseCode; }
    }

    /// <summary> The error. </summary>
    public override string Error {
        get { return m_uwr.error; }
    }

    /// <summary> The underlying request object. </summary>
    public UnityWebRequest Request {
        get { return m_uwr; }
    }

    /// <summary> Dispose of the request if possible. </summary>
    public override void Dispose() {
        if (m_uwr != null) {
            m_uwr.Dispose();
        }
    }

    /// <summary> Gets texture from the request. </summary>
    public override Texture2D GetTexture(bool hasAlpha = false, bool mipmaps = false) {
        // The cast only holds when the request was built with UnityWebRequestTexture. Any other
        // download handler throws InvalidCastException.
        return ((DownloadHandlerTexture)m_uwr.downloadHandler).texture;
    }

    /// <summary> Gets text from the request. </summary>
    public override string GetText() {
        return m_uwr.downloadHandler.text;
    }

    /// <summary> Gets bytes from the request. </summary>
    public override byte[] GetBytes() {
        return m_uwr.downloadHandler.data;
    }
}

/// <summary> Request wrapper for filesystem requests, which reads the file synchronously. </summary>
public class FileRequestWrapper : RequestWrapper {
    // Private members
    private FileRequestResult m_result;         // The file request result

    private string m_error;                     // Error string

    /// <summary> Default constructor. </summary>
    /// <param name="url">      The request's resource locator. </param>
    public FileRequestWrapper(string url) : base(url) {
        // The whole file is read during construction, so the request is complete before any yield.
        // On failure m_result stays null and only the message is kept, so check Error before
        // calling the getters.
        try {
            m_result = new FileRequestResult() { content = File.ReadAllBytes(url) };

        } catch (Exception e) {
            m_error = e.Message;
        }
    }

    /// <summary> Query if this request is done. </summary>
    protected override bool IsDone {
        get { return true; }
    }

    /// <summary> The current progress of this request. </summary>
    protected override float Progress {
        get { return 1; }
    }

    /// <summary> The underlying requst result. </summary>
    public FileRequestResult Request {
        get { return m_result; }
    }

    /// <summary> Query the response code of this request. </summary>
    public override long ResponseCode {
        // Files have no protocol status. 0 is also what GetResponseCode returns when no status is
        // found.
        get { return 0; }
    }

    /// <summary> The error. </summary>
    public override string Error {
        get { return m_error; }
    }

    /// <summary> Gets texture from the request. </summary>
    public override Texture2D GetTexture(bool hasAlpha = false, bool mipmaps = false) {
        return TextureUtil.GetTextureFromBytes(m_result.content, hasAlpha, mipmaps);
    }

    /// <summary> Gets text from the request. </summary>
    public override string GetText() {
        // The result depends on the platform's default encoding. A byte-order mark is decoded as a
        // character, not stripped.
        return Encoding.Default.GetString(m_result.content);
    }

    /// <summary> Gets bytes from the request. </summary>
    public override byte[] GetBytes() {
        return m_result.content;
    }
}

/// <summary>
/// Selects which wrapper GetFileRequest and GetTextureRequest construct.
/// </summary>
public enum RequestClass {
    File,
    WWW,
    UnityWebRequest
}

public static class RequestUtil {
    public const bool USE_FILEMETHOD_FOR_LOCAL_TEXTURES = true;

    /// <summary> Generates a standard request for the given url. </summary>
    /// <param name="url">                  URL of the resource. </param>
    /// <returns> The file request. </returns>
    public static RequestWrapper GetFileRequest(string url, Action<float> progressCallback = null) {
        RequestClass rClass = RequestClass.WWW;
        if (url.StartsWith("file://")) {
            rClass = RequestClass.File;

            // Remove file prefix
            url = url.Replace("file://", String.Empty);
        }


        switch (rClass) {
            case RequestClass.UnityWebRequest:
                return new UnityWebRequestWrapper(url) { m_progressCallback = progressCallback };
            case RequestClass.File:
                return new FileRequestWrapper(url) { m_progressCallback = progressCallback };
            default:
                return new WWWWrapper(url) { m_progressCallback = progressCallback };
        }
    }

    /// <summary>
    /// Generates a texture request for the given url. If the resource is network based
    /// much of this will be handled by the request's implementation, which is meant to grab
    /// the download progress / current value. If the url is file based this will not
    /// perform any further logic and instead will return a FileRequestWrapper wrapping
    /// the target file's bytes. Texture byte loading can be done via TextureUtil.GetTextureFromBytes
    /// </summary>
    /// <param name="url">                  URL of the resource. </param>
    /// <param name="readable">             To load a readable or non-readable texture. In the 
    ///                                     locally based urls case, this has no effect. </param>
    /// <param name="progressCallback">     Optional parameter for providing a callback for the
    ///                                     progress. Ex: optionally use to show progress in UI. </param>
    /// <returns> The texture request. </returns>
    public static RequestWrapper GetTextureRequest(string url, bool readable = false, Action<float> progressCallback = null) {
        RequestClass rClass = RequestClass.WWW;
        if (url.StartsWith("file://")) {
            rClass = RequestClass.File;

            // Remove file prefix
            url = url.Replace("file://", String.Empty);
        }
        Debug.Log(rClass + " " + USE_FILEMETHOD_FOR_LOCAL_TEXTURES + " " + (progressCallback == null) + " " + url);
        

        switch (rClass) {
            case RequestClass.UnityWebRequest:
                UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url, readable);
                UnityWebRequestWrapper request = new UnityWebRequestWrapper(uwr) { m_progressCallback = progressCallback };
                
                // fix for the editor
                uwr.disposeDownloadHandlerOnDispose = true;

                return request;
            case RequestClass.File:
                return new FileRequestWrapper(url) { m_progressCallback = progressCallback };
            default:
                return new WWWWrapper(url) { m_progressCallback = progressCallback };
        }
    }

    /// <summary> Query if 'request' is success code. </summary>
    /// <param name="request">      Request to query. </param>
    /// <returns> Response status. </returns>
    public static int GetResponseCode(WWW request) {
        // Stays 0 when the header is absent or reading it throws.
        int responseCode = 0;
        try {
            if (request.responseHeaders != null && request.responseHeaders.ContainsKey("STATUS")) {
                responseCode = parseResponseCode(request.responseHeaders["STATUS"]);
            }

        } catch (Exception e) {
            Debug.LogError("Exception caught: " + e);
            return responseCode;
        }

        return responseCode;
    }

    /// <summary> Parse response code. </summary>
    /// <param name="statusLine">   The status line. </param>
    /// <returns> Response code. </returns>
    private static int parseResponseCode(string statusLine) {
        int result = 0;
        string[] responseComponents = statusLine.Split(' ');
        // The line needs at least three space-separated parts, e.g. "HTTP/1.1 200 OK" gives 200. A
        // shorter line returns 0 without logging. A non-numeric code logs, and TryParse leaves
        // result at 0.
        if (responseComponents.Length >= 3 && !int.TryParse(responseComponents[1], out result)) {
            Debug.LogError("invalid response code: " + responseComponents[1]);
        }

        return result;
    }
}
