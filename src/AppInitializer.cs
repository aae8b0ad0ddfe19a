/*
 * Sets up a single persistent startup object that, on first launch, records a minimum asset bundle
 * version for each bundled reef and region, then optionally downloads the reef list and announces
 * that the app is ready. Awake destroys any object that is not the registered singleton, and Start
 * runs InitApp as a coroutine. IsInitialized becomes true only after the optional download
 * finishes. do_reinitialize clears it, so the next onSceneLoaded event restores it and fires
 * OnAppInitialized again. The remaining members expose inspector-set URLs, version strings and
 * offline backup data.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Amazon.S3;

public class AppInitializer : MonoBehaviour
{

	[SerializeField]
	string m_reefListUrl;

    public string ReefListUrl
	{
		get
		{
			return m_reefListUrl;
		}
	}

	[Header("If Device is Offline")]
	[SerializeField]TextAsset m_reefListBackup;

	public TextAsset reefListBackup{
		get{
			return m_reefListBackup;
		}
	}

	[SerializeField][Header ("Editor")] bool m_testBackup = false;

	public bool testBackup {
		get {
			return m_testBackup;
		}
	}

	[SerializeField] TextAsset m_regionList;

	public TextAsset regionList
	{
		get 
		{
			return m_regionList;
		}
	}

	bool m_doReinitialize = false;
	/// <summary>
	/// Clears the initialized flag at once; it stays false until the next onSceneLoaded event sets
	/// it back and refires OnAppInitialized.
	/// </summary>
	public void do_reinitialize()
	{
		m_doReinitialize = true;
		m_isInitialized = false;
	}

	[Space]
	[SerializeField] string m_assetBundleVersion;

	public string AssetBundleVersion {
		get {
			return m_assetBundleVersion;
		}
	}

	[SerializeField] string m_infoJsonVersion;

	public string InfoJsonVersion {
		get {
			return m_infoJsonVersion;
		}
	}

	[SerializeField] string m_regionSceneBundleVersion;

	public string regionSceneBundleVersion 
	{
		get {
			return m_regionSceneBundleVersion;
		}
	}

	[SerializeField] string m_thisAppUrlAndroid = "https://downloads.example/app/android";
	public string thisAppUrlAndroid
	{
		get 
		{
			return m_thisAppUrlAndroid;
		}
	}

	[SerializeField] string m_thisAppUrlIOS = "https://downloads.example/app/ios";
	public string thisAppUrlIOS
	{
		get 
		{
			return m_thisAppUrlIOS;
		}
	}

	[SerializeField] string m_thisAppUrlWin = "https://downloads.example/app/setup.exe";
	public string thisAppUrlWin
	{
		get 
		{
			return m_thisAppUrlWin;
		}
	}

	[SerializeField] string m_thisAppUrlMac = "https://downloads.example/app/setup.app.zip";
	public string thisAppUrlMac
	{
		get 
		{
			return m_thisAppUrlMac;
		}
	}

	public static AppInitializer instance
	{
		get 
		{
			return SingletonBehaviour<AppInitializer>.instance;
		}
	}

	private void OnEnable()
	{
		// Paired with unregister in OnDisable, so a disabled or destroyed instance stops receiving
		// scene-load events.
		EventManager.instance.register<AppInfo.AppState>("onSceneLoaded", onSceneLoaded);
	}

	private void OnDisable()
	{
		EventManager.instance.unregister<AppInfo.AppState>("onSceneLoaded", onSceneLoaded);
	}

	void onSceneLoaded(AppInfo.AppState appState)
	{
		// Acts only after do_reinitialize; ordinary scene loads change no flags and fire nothing.
		if (m_doReinitialize)
		{
			m_isInitialized = true;
			m_doReinitialize = false;
			EventManager.instance.fire("OnAppInitialized");
		}
	}

	void Awake()
	{
		// A duplicate destroys its own object and returns before it touches the singleton or looks
		// up the loader.
		if (SingletonBehaviour<AppInitializer>.instance != this)
		{
			Destroy (gameObject);
			return;
		}
		
		SingletonBehaviour<AppInitializer>.instance = this;
		DontDestroyOnLoad (gameObject);
		// ReefLoader must sit on the same GameObject, because InitApp uses it for the download.
		m_reefLoader = GetComponent<ReefLoader> ();
    }

	ReefLoader m_reefLoader;

	bool m_isInitialized = false;
	bool m_hasStarted = false;

	public bool IsInitialized
    {
		get
		{
			return m_isInitialized;
		}
    }

	public bool HasStarted
	{
		get
		{
			return m_hasStarted;
		}
	}

	// Use this for initialization
	void Start ()
    {
		StartCoroutine (InitApp());
	}

    public IEnumerator InitApp()
    {
		Debug.Log("init App");

		// On first launch only, each reef id in the backup list and each region id in the region
		// list is stored with its inspector version as the minimum bundle version; either loop is
		// skipped when its asset is unassigned.
		if (PlayerPrefsDatabase.isAppStartedForTheFirstTime())
		{
			Debug.Log("--> app started for the first time --> initializing");

			if (m_reefListBackup != null)
			{
				ReefList resultList = ReefLoader.parseReeflist(m_reefListBackup.text, ReefLoader.Format.Json);
				foreach (ReefList.Item reef in resultList.reefs)
				{
					PlayerPrefsDatabase.instance.setAssetBundleMinVersionCode(reef.id, m_assetBundleVersion);
				}
			}

			if (m_regionList != null)
			{
				RegionList regionList = ReefLoader.parseRegionList(m_regionList.text, ReefLoader.Format.Json);
				foreach (var region in regionList.regions)
				{
					PlayerPrefsDatabase.instance.setAssetBundleMinVersionCode(region.info.id, m_regionSceneBundleVersion);
				}
			}
			// The first-launch flag is written by a separate coroutine that is not awaited, so
			// initialization goes on without it.
			instance.StartCoroutine(PlayerPrefsDatabase.setAppStartedForTheFirstTime());
		}
		else
		{
			Debug.Log("--> initializing");
		}

		// An empty URL skips the download and marks the app initialized at once; otherwise this
		// waits for the download to finish.
		if(!String.IsNullOrEmpty(ReefListUrl))
			yield return StartCoroutine(m_reefLoader.downloadReefList(ReefListUrl));

		// Set before the localization refresh and the event, so listeners already see
		// IsInitialized as true.
		m_isInitialized = true;

		AppSettings.instance.Localization.Refresh();

		EventManager.instance.fire("OnAppInitialized");
	}
}
