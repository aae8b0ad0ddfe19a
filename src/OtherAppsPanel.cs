using UnityEngine;

public class OtherAppsPanel : MonoBehaviour{
	private const string RedSea_iOS   = "https://apps.example/ios/redsea";
	private const string RedSea_Android   = "https://apps.example/android/redsea";

	private const string Attersee_iOS = "https://apps.example/ios/attersee";
	private const string Attersee_Android = "https://apps.example/android/attersee";

	private const string Kreidesee_iOS = "https://apps.example/ios/kreidesee";
	private const string Kreidesee_Android = "https://apps.example/android/kreidesee";

	private const string Florida_iOS  = "https://apps.example/ios/florida";
	private const string Florida_Android  = "https://apps.example/android/florida";

	private const string CyraLix_Url_Homepage   = "https://www.vendor.example"; 
	
	void OnEnable() {
		EventManager.instance.fire("OnToggleOtherApps", true);
	}

	void OnDisable () {
		EventManager.instance.fire("OnToggleOtherApps", false);
	}

	public void openUrl_CyraLixHomepage() {
		Application.OpenURL(CyraLix_Url_Homepage);
	}

	public void OpenUrl_RedSea()
	{
		string url = "http://www.vendor.example/redsea";
#if UNITY_ANDROID
		url = OtherAppsPanel.RedSea_Android;
#endif
		Application.OpenURL(url);
		EventManager.instance.fire("OnCrossLinkClicked", "com.cyralix.redsea");
	}

	public void OpenUrl_Attersee()
	{
		string url = "http://www.vendor.example/attersee";
#if UNITY_ANDROID
		url = OtherAppsPanel.Attersee_Android;
#endif
		Application.OpenURL(url);
		EventManager.instance.fire("OnCrossLinkClicked", "com.cyralix.attersee");
	}

	public void OpenUrl_Kreidesee()
	{
		string url = "http://www.vendor.example/kreidesee";
#if UNITY_ANDROID
		url = OtherAppsPanel.Kreidesee_Android;
#endif
		Application.OpenURL(url);
		EventManager.instance.fire("OnCrossLinkClicked", "com.cyralix.kreidesee");
	}

	public void OpenUrl_Florida()
	{
		openFloridaUrl();
		EventManager.instance.fire("OnCrossLinkClicked", "com.cyralix.florida");
	}

	public void openFloridaUrl()
	{
		string url = "http://www.vendor.example/florida";
#if UNITY_ANDROID
		url = OtherAppsPanel.Florida_Android;
#endif
		Application.OpenURL(url);
	}
}
