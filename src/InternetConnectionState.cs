using UnityEngine;
using System.Collections;
using System.Net;

/// <summary>
/// 라이브 유니티 등에서 인터넷 연결을 알수 없어 지역 선택에서 오류가 나고 있어 추가
/// </summary>
public class InternetConnectionState : MonoBehaviour
{
    private float m_timeUntilNextPing;
    private bool m_isOnline;
    private float m_timeout = 5;
    private float m_pingFrequency_RegionMap = 10;

    /// <summary>
    /// 인터넷 연결상태
    /// </summary>
    public bool isOnline
    {
        get
        {
            return m_isOnline;
        }
    }

    public static InternetConnectionState instance
    {
        get { return SingletonBehaviour_DontDestroy<InternetConnectionState>.instance; }
    }

    private void Awake()
    {
        if (SingletonBehaviour_DontDestroy<InternetConnectionState>.init(this) == false)
            return;
    }

    // Use this for initialization
    private void Start()
    {

    }

	// Update is called once per frame
    private void Update()
    {
        //지역 선택하면서만 ping을 날린다.
        if (AppInfo.instance.appState == AppInfo.AppState.REGION)
        {
            m_timeUntilNextPing -= Time.deltaTime;
            if (m_timeUntilNextPing <= 0)
            {
                // m_timeUntilNextPing starts at 0, so the first ping goes out on the first region
                // frame and then every 10 seconds.
                m_timeUntilNextPing = m_pingFrequency_RegionMap;
                //ping을 주기적으로 날린다.
                isOnline_Async(isOnline_AsyncCallback);
            }
        }
        
	}

    public delegate void GetConnectionState_Async_Callback(bool isOnline);

    private void isOnline_Async(GetConnectionState_Async_Callback callback)
    {
        StartCoroutine(CheckConnection(m_timeout, callback));
    }

    //DNS 결의 과정이 길다.
    string getHostByName(string url)
    {
        string tConnectedIPAddress = null;

        try
        {
            // This is a blocking lookup that keeps only the first address. Any failure gives null.
            tConnectedIPAddress = System.Net.Dns.GetHostAddresses(url)[0].ToString();
        }
        catch
        {
            return null;
        }

        return tConnectedIPAddress;
    }

    private IEnumerator CheckConnection(float timeout, GetConnectionState_Async_Callback callback)
    {
        float startTime = Time.timeSinceLevelLoad;

        // With no list URL configured there is nothing to reach, so the device counts as online.
        if (string.IsNullOrEmpty(AppInitializer.instance.ReefListUrl))
        {
            callback(true);
        }
        else
        {
            // Ping takes a numeric address, so the list URL's host name is resolved first.
            string pingURL = getHostByName(new System.Uri(AppInitializer.instance.ReefListUrl).DnsSafeHost);

            if (pingURL == null)
            {
                callback(false);
            }
            else
            {
                Ping ping = new Ping(pingURL);

                while (true)
                {
                    if (ping.isDone)
                    {
                        // Unity's Ping reports a negative time when no reply came back.
                        if (ping.time < 0)
                        {
                            callback(false);
                        }
                        else
                        {
                            callback(true);
                        }

                        break;
                    }
                    else if ((Time.timeSinceLevelLoad - startTime) > timeout)
                    {
                        callback(false);
                        break;
                    }

                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    /// <summary>
    /// A result that differs from the stored state triggers an immediate re-check, and the event
    /// fires only when two checks in a row agree. For example, stored false, check gives true,
    /// re-check gives true, then true is announced.
    /// </summary>
    private void isOnline_AsyncCallback(bool isOnline)
    {
        bool isOnline_Renewal = false;

        if (m_isOnline != isOnline)
        {
            isOnline_Renewal = true;
        }
        
        // Stored before the re-check so that the next callback compares against this result.
        m_isOnline = isOnline;

        if (isOnline_Renewal)
        {
            isOnline_Async(isOnline_AsyncCallback);
        }
        //상태 갱신이면 넘어가고 최초 연결 성공할때가 이벤트를 발생한다.
        else
        {
            EventManager.instance.fire<bool>("onIsOnlineNetworkStateUpdated", isOnline);
        }
    }


    // 게임 재생 상태 변경시 호출
    private void OnApplicationPause(bool pauseStatus)
    {
        //최초연결 후 ping은 pause상태에서는 날리지 않는다.
        if (pauseStatus == false)
        {
            // Resuming re-checks whatever the app state is.
            isOnline_Async(isOnline_AsyncCallback);
        }
    }
}
