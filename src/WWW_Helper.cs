using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WWW_Helper 
{
	public delegate void Callback(WWW www);
	public delegate void Callback_T<T>(WWW www, T infoObject);

	private static List<WWW_Helper_Mono> m_wwwHelperMonos = new List<WWW_Helper_Mono>();
	public static List<WWW_Helper_Mono> wwwHelperMonos
	{
		get
		{
			return m_wwwHelperMonos;
		}
	}

	public static void removeWWWHelperMono(WWW_Helper_Mono helper)
	{
		if(m_wwwHelperMonos.Contains(helper))
		{
			m_wwwHelperMonos.Remove(helper);
		}
	}

	public static void cancelAllRequests()
	{
		foreach(WWW_Helper_Mono helper in m_wwwHelperMonos)
		{
			helper.cancel_www_request();
		}
	}

	public static WWW synch_WWW_request(string path)
	{
		if (!isLinkValidForWWWrequest(path))
			path = "file://" + path;
		
		WWW www = new WWW(path);
		// Sleep(0) gives up the rest of the time slice on each pass, but the calling thread stays
		// blocked until the request completes.
		while (!www.isDone)
		{
			System.Threading.Thread.Sleep(0);
		}

		return www;
	}

	public static IEnumerator asynch_enumeration_WWW_request(string path, WWW_Helper.Callback callback, System.Action<float> progressCallback = null, float timeout = -1f)
	{
		if (!isLinkValidForWWWrequest(path))
			path = "file://" + path;
		
		WWW www = new WWW(path);
		float elapsedTime = 0f;
        while (www != null && !www.isDone)
		{
			// Elapsed time counts only when timeout is positive, summed from Time.deltaTime; once
			// it passes the limit, the request is disposed and the callback still runs with it.
			if(timeout>0f)
			{
				if(elapsedTime > timeout)
				{
					www.Dispose();
					break;
				}
				elapsedTime += Time.deltaTime;
			}

			if(progressCallback != null)
			{
				progressCallback(www.progress);
			}

			yield return null;
		}

		callback(www);
	}

	public static void asynch_WWW_request(string path, WWW_Helper.Callback callback)
	{
		if (!isLinkValidForWWWrequest(path))
			path = "file://" + path;
		
		GameObject go = new GameObject("temp_asynch_WWW_request_helper");
		WWW_Helper_Mono helper = go.AddComponent<WWW_Helper_Mono>();
		helper.StartCoroutine(helper.asynchRequest(path, callback));

		// The helper is registered only after StartCoroutine, which has already run the coroutine
		// up to its first yield.
		m_wwwHelperMonos.Add(helper);
	}

	public static void asynch_WWW_request<T>(string path, WWW_Helper.Callback_T<T> callback, T infoObject)
	{
		if (!isLinkValidForWWWrequest(path))
			path = "file://" + path;
		
		GameObject go = new GameObject("temp_asynch_WWW_request_helper");
		WWW_Helper_Mono helper = go.AddComponent<WWW_Helper_Mono>();
		helper.StartCoroutine(helper.asynchRequest(path, callback, infoObject));

		m_wwwHelperMonos.Add(helper);
	}

	private static bool isLinkValidForWWWrequest(string link)
    {
        if (link.Contains("://"))
            return true;

        return false;
    }
}

/**
 * A little Unity Mono that can be used to process an async resource request.
 * We can use this if we can't get a coroutine 
 * */

public class WWW_Helper_Mono : MonoBehaviour
{
	private WWW m_www;

	public void cancel_www_request()
	{
		// There is nothing to cancel before the coroutine has created the request, or after an
		// earlier cancel.
		if (m_www == null)
			return;

		Debug.Log("disposing: " + m_www.url);

        if (m_www.isDone)
        {
			if (m_www.assetBundle != null)
            {
				m_www.assetBundle.Unload(true);
            }
            else if (m_www.texture != null)
            {
                GameObject.Destroy(m_www.texture);
            }
        }

		m_www.Dispose();
		// Clearing the field ends the coroutine's wait loop on its next frame, so the callback
		// then receives null and the helper still removes and destroys itself.
		m_www = null;
	}

	public IEnumerator asynchRequest(string path, WWW_Helper.Callback callback)
    {
        yield return new WaitForEndOfFrame();

		m_www = new WWW(path);
		while (m_www != null && !m_www.isDone)
		{
			yield return null; 
		}

		callback(m_www);

		WWW_Helper.removeWWWHelperMono(this);
		GameObject.Destroy(gameObject);	
	}

	public IEnumerator asynchRequest<T>(string path, WWW_Helper.Callback_T<T> callback, T infoObject)
	{
		m_www = new WWW(path);
		while (m_www != null && !m_www.isDone)
		{
			yield return null;
		}

		callback(m_www, infoObject);

		WWW_Helper.removeWWWHelperMono(this);
		GameObject.Destroy(gameObject);	
	}
}
