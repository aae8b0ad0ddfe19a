/*
 * Runs the login scene. On start it either deactivates the stored license, refreshes a stored
 * user's rights through a remote function, or shows the login form, then goes to the
 * license-expired panel or on to region loading. Login, logout and password requests each build a
 * JSON payload with escapeStringForJsonUsage and call AWS_Util.instance.LambdaInvoke with success
 * and exception callbacks, and a pressed flag ignores repeat taps while a call is pending. The
 * User in m_user, persisted through PlayerPrefsDatabase, is shared by every path.
 * Download-all-content runs region bundles, reef bundles, info files, pictures and thumbnails as
 * stages one after another, reporting each to its slider.
 */
using UnityEngine;
using UnityEngine.UI;
using Amazon;
using Amazon.Lambda.Model;
using Amazon.Runtime;
using Amazon.Util;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;

public class UI_LoginScreen : MonoBehaviour {

    /// <summary>
    /// Records which of the three outcomes was last applied. It is set only by the three
    /// apply…Behaviour methods and is otherwise only logged.
    /// </summary>
    private enum LoginState {
        NOT_LOGGED_IN,
        LOGGED_IN_BUT_EXPIRED,
        LOGGED_IN_OK
    };

    [SerializeField]
    GameObject m_login_panel;

    [SerializeField]
    GameObject m_requestPassword_panel;

    [SerializeField]
    GameObject m_download_all_content_panel;

    [SerializeField]
    GameObject m_license_expired_panel;

    [SerializeField]
    GameObject m_loading_internal_panel;

    [SerializeField]
    GameObject m_retryLoadRegionPanel;

    /// <summary>
    /// Exposes the overlay that the request methods show while a server call is pending and hide in
    /// both callbacks.
    /// </summary>
    public GameObject loadingInternalPanel {
        get { return m_loading_internal_panel; }
    }

    public GameObject retryLoadRegionPanel {
        get { return m_retryLoadRegionPanel; }
    }

    [SerializeField]
    InputField m_username;

    [SerializeField]
    InputField m_password;

    [SerializeField]
    InputField m_usernameForRequestingPassword;

    [SerializeField]
    InputField m_emailForRequestingPassword;

    [SerializeField]
    GameObject m_download_all_content_start;

    [SerializeField]
    GameObject m_download_all_content_downloading;

    [SerializeField]
    Slider m_bundlesProgressSlider;

    [SerializeField]
    Slider m_infosProgressSlider;

    [SerializeField]
    Slider m_picturesProgressSlider;

    [SerializeField]
    Slider m_thumbnailsProgressSlider;

    /// <summary>
    /// These are found in Awake as the first Text under each matching slider. The progress handlers
    /// write a percentage or a completion mark into them.
    /// </summary>
    Text m_bundlesProgressText;
    Text m_infosProgressText;
    Text m_picturesProgressText;
    Text m_thumbnailsProgressText;

    /// <summary>
    /// Sent as the "table" value in every request payload this class builds.
    /// </summary>
    string m_dynamoDB_table = "PremiumUsers";

    LoginState m_loginState = LoginState.NOT_LOGGED_IN;
    /// <summary>
    /// Null when PlayerPrefsDatabase holds no user. A successful login replaces it and a successful
    /// logout sets it back to null.
    /// </summary>
    User m_user;

    /// <summary>
    /// These are static so they outlive this instance. A caller sets one and reloads the login
    /// scene, and the new instance reads and clears it in Start or applyStartAppBehaviour.
    /// </summary>
    static bool m_doLogoutOnStart = false;
    static bool M_DO_DOWNLOAD_ALL_CONTENT_INSTANTLY = false;

    /// <summary>
    /// Each flag is set when its request starts and cleared in both the success and exception
    /// callbacks. A second press while a call is pending therefore does nothing.
    /// </summary>
    bool m_isLoginPressed = false;
    bool m_isLogoutPressed = false;
    bool m_isDownloadAllContentPressed = false;
    bool m_isRequestPasswordPressed = false;

    /// <summary>
    /// One helper is passed to every Loader call in the download chain. cancelAllDownloads sets its
    /// flag, and the last step of the chain clears it instead of loading the map.
    /// </summary>
    Loader.CancelAllDownloads_Helper m_cancelAllDownloadsHelper = new Loader.CancelAllDownloads_Helper();

    /// <summary>
    /// Reloads the login scene, so Start runs again from the stored user and the region data is
    /// requested anew.
    /// </summary>
    public void retryLoadRegionButtonPressed() {
        Debug.Log("Retry");
        AppInfo.instance.LoadScene(AppInfo.AppState.LOGIN);
    }
    /// <summary>
    /// Works through a scene reload: the flag makes the next Start call logout, which reads name
    /// and password from the stored user.
    /// </summary>
    public static void unregisterDevice() {
        m_doLogoutOnStart = true;
        AppInfo.instance.LoadScene(AppInfo.AppState.LOGIN);
    }

    public void ui_unregisterDevice() {
        unregisterDevice();
    }

    /// <summary>
    /// Also works through a reload: the flag is read after AppInitializer finishes in
    /// applyStartAppBehaviour, which then opens the download panel instead of the map.
    /// </summary>
    public static void DOWNLOAD_ALL_CONTENT_INSTANTLY() {
        M_DO_DOWNLOAD_ALL_CONTENT_INSTANTLY = true;
        AppInfo.instance.LoadScene(AppInfo.AppState.LOGIN);
    }

    /// <summary>
    /// Awake runs before Start, so the slider labels are cached before any progress callback can
    /// write to them.
    /// </summary>
    void Awake() {
        m_bundlesProgressText = m_bundlesProgressSlider.GetComponentInChildren<Text>();
        m_infosProgressText = m_infosProgressSlider.GetComponentInChildren<Text>();
        m_picturesProgressText = m_picturesProgressSlider.GetComponentInChildren<Text>();
        m_thumbnailsProgressText = m_thumbnailsProgressSlider.GetComponentInChildren<Text>();
    }

    // Use this for initialization
    void Start() {

        Debug.Log(SystemInfo.deviceUniqueIdentifier);

        // Returns null when no user has been saved.
        m_user = PlayerPrefsDatabase.instance.getUser();

        // A pending logout takes precedence over the stored user. The flag is cleared first so
        // that a later reload does not log out again.
        if (m_doLogoutOnStart) {
            m_doLogoutOnStart = false;
            this.logout();
        }
        else if (m_user != null) {

            // The expiry is checked against the stored date before any server call, so a user who
            // is already expired goes straight to the expired panel without a refresh.
            if (m_user.isLicenseExpired()) {
                applyLicenseExpiredBehaviour();
            }
            else {

                // The verbatim string with doubled quotes produces {"table": …, "user": …,
                // "password": …}. Each value is escaped so that a quote or backslash in stored
                // data cannot end the JSON string early.
                string payload = @"{
    ""table"": """ + escapeStringForJsonUsage(m_dynamoDB_table) + @""",
    ""user"": """ + escapeStringForJsonUsage(m_user.name) + @""",
    ""password"": """ + escapeStringForJsonUsage(m_user.password) + @"""
}";

                // On a reply with no error, the server's reefs, expiry date and super-user flag
                // overwrite and persist the stored ones, and expiry is checked again against the
                // new date.
                AWS_Util.instance.LambdaInvoke("GetUserAccessRights", payload,
                (InvokeResponse response, string response_payload_as_string) => {
                    GetUserAccessRightsResponse get_user_access_rights_response = Serializer.Json.Read<GetUserAccessRightsResponse>(response_payload_as_string);

                    Debug.Log(response_payload_as_string);

                    if (String.IsNullOrEmpty(get_user_access_rights_response.error)) {

                        m_user.accessible_reefs = get_user_access_rights_response.accessible_reefs;
                        m_user.license_expiration_date_string = get_user_access_rights_response.license_expiration_date;
                        m_user.isSuperUser = get_user_access_rights_response.isSuperUser;
                        PlayerPrefsDatabase.instance.setUser(m_user);

                        if (m_user.isLicenseExpired()) {
                            applyLicenseExpiredBehaviour();
                        }
                        else {
                            StartCoroutine(applyStartAppBehaviour());
                        }
                    }
                    else {
                        // A reply that carries an error still continues, using the rights already
                        // stored, the same way the exception path does.
                        StartCoroutine(applyStartAppBehaviour());
                    }
                },
                (Exception exception) => {
                    Debug.Log("GetUserAccessRights throw an exception");

                    Debug.LogWarning("Continue with the stored user rights");

                    // A network failure does not block a stored user; the app continues with the
                    // cached rights and expiry.
                    StartCoroutine(applyStartAppBehaviour());
                });
            }
        }
        else {
            // With no stored user and no pending logout, only the login form is shown.
            applyHasToLoginBehaviour();
        }
    }

    public void login() {

        // The flag is cleared in both callbacks, so the button becomes usable again only after the
        // server answers or the call fails.
        if (m_isLoginPressed == false) {

            m_isLoginPressed = true;

            m_loading_internal_panel.SetActive(true);

            // The device identifier goes into the activation request along with the typed
            // credentials.
            string deviceID = SystemInfo.deviceUniqueIdentifier;

            Debug.Log("Login with [username:" + m_username.text + "][deviceID:" + deviceID + "]");

            string payload = @"{
    ""table"": """ + escapeStringForJsonUsage(m_dynamoDB_table) + @""",
    ""user"": """ + escapeStringForJsonUsage(m_username.text) + @""",
    ""password"": """ + escapeStringForJsonUsage(m_password.text) + @""",
    ""deviceID"": """ + escapeStringForJsonUsage(deviceID) + @"""
}";

            AWS_Util.instance.LambdaInvoke("ActivateUserLicense", payload,
                (InvokeResponse response, string response_payload_as_string) => {
                    ActivateUserLicenseResponse activate_user_license_response = Serializer.Json.Read<ActivateUserLicenseResponse>(response_payload_as_string);

                    if (activate_user_license_response.activate_success) {

                        // A fresh User replaces any previous one. It is built from the form fields
                        // and the activation reply, and the typed password is stored with it for
                        // later refresh and logout calls.
                        m_user = new User();

                        m_user.accessible_reefs = activate_user_license_response.accessible_reefs;
                        m_user.is_license_activated = activate_user_license_response.activate_success;
                        m_user.name = m_username.text;
                        m_user.license_expiration_date_string = activate_user_license_response.license_expiration_date;
                        m_user.password = m_password.text;
                        m_user.isSuperUser = activate_user_license_response.isSuperUser;

                        PlayerPrefsDatabase.instance.setUser(m_user);

                        // Expiry uses the date the server just returned, so a successful
                        // activation of a lapsed license still lands on the expired panel.
                        if (m_user.isLicenseExpired()) {
                            applyLicenseExpiredBehaviour();
                        }
                        else {
                            StartCoroutine(applyStartAppBehaviour());
                        }
                    }
                    else {
                        // The server's message is shown in a popup and the login form stays open
                        // for another try.
                        Debug.Log("Couldn't log in due to the following issue: " + activate_user_license_response.message);
                        LoginSceneReferences.instance.refs.UI_popupsController.showErrorMsgPopup(activate_user_license_response.message, null);
                    }

                    // This runs after either branch, so the button works again whether activation
                    // succeeded or not.
                    m_isLoginPressed = false;

                    m_loading_internal_panel.SetActive(false);
                },
                (Exception exception) => {
                    Debug.Log("ActivateUserLicense throw an exception");

                    LoginSceneReferences.instance.refs.UI_popupsController.showErrorMsgPopup("Couldn't connect to Servers", null);

                    m_isLoginPressed = false;

                    m_loading_internal_panel.SetActive(false);
                });
        }
    }

    /// <summary>
    /// Passed as the popup's close callback in logout, so the routing happens only once the user
    /// has dismissed the failure message.
    /// </summary>
    private void showErrorMsgClosePopupCallbackFunc() {
        // The logout failed, so the stored user stays; an expired one stays locked out.
        if (m_user.isLicenseExpired()) {
            applyLicenseExpiredBehaviour();
        }
        else {
            StartCoroutine(applyStartAppBehaviour());
        }
    }

    public void logout() {

        if (m_isLogoutPressed == false) {

            m_isLogoutPressed = true;

            m_loading_internal_panel.SetActive(true);

            // Requires a stored user: both the log line and the payload read m_user.name and
            // m_user.password.
            Debug.Log("Logout with [username:" + m_user.name + "]");

            string payload = @"{
    ""table"": """ + escapeStringForJsonUsage(m_dynamoDB_table) + @""",
    ""user"": """ + escapeStringForJsonUsage(m_user.name) + @""",
    ""password"": """ + escapeStringForJsonUsage(m_user.password) + @"""
}";

            AWS_Util.instance.LambdaInvoke("DeactivateUserLicense", payload,
                (InvokeResponse response, string response_payload_as_string) => {
                    DeactivateUserLicenseResponse deactivate_user_license_response = Serializer.Json.Read<DeactivateUserLicenseResponse>(response_payload_as_string);

                    if (deactivate_user_license_response.deactivate_success) {

                        // Clears both the in-memory and the persisted user before showing the
                        // form, so a later Start also finds no user.
                        m_user = null;
                        PlayerPrefsDatabase.instance.deleteUser();

                        applyHasToLoginBehaviour();
                    }
                    else {
                        Debug.Log("Couldn't log out due to the following issue: " + deactivate_user_license_response.message);
                        // On a refused logout the popup's close callback sends the still-stored
                        // user to the expired panel or into the app.
                        LoginSceneReferences.instance.refs.UI_popupsController.showErrorMsgPopup(deactivate_user_license_response.message, showErrorMsgClosePopupCallbackFunc);
                    }

                    m_isLogoutPressed = false;

                    m_loading_internal_panel.SetActive(false);
                },
                (Exception exception) => {
                    Debug.Log("DeactivateUserLicense throw an exception");

                    LoginSceneReferences.instance.refs.UI_popupsController.showErrorMsgPopup("Couldn't connect to Servers", showErrorMsgClosePopupCallbackFunc);

                    m_isLogoutPressed = false;

                    m_loading_internal_panel.SetActive(false);
                });
        }
    }

    public void loadPreviewScene() {
        AppInfo.instance.LoadScene(AppInfo.AppState.PREVIEW);
    }

    /// <summary>
    /// Sets the shared cancel flag, which the loaders and the end of the chain check, aborts
    /// pending web requests, then reruns the start routine. That routine loads the region map
    /// unless the instant-download flag has been set again.
    /// </summary>
    public void cancelAllDownloads() {
        m_cancelAllDownloadsHelper.cancelAllDownloads = true;
        WWW_Helper.cancelAllRequests();

        StartCoroutine(applyStartAppBehaviour());
    }

    public void downloadAllContent() {
        // Does nothing until AppInitializer has finished, since the reef list and the asset
        // versions used for the URLs come from it.
        if (m_isDownloadAllContentPressed == false && AppInitializer.instance.IsInitialized) {

            m_isDownloadAllContentPressed = true;

            m_download_all_content_start.SetActive(false);
            m_download_all_content_downloading.SetActive(true);

            ReefList reefList = ReefLoader.instance.ReefList;

            List<string> bundleLinks = new List<string>();
            List<string> saveBundlePaths = new List<string>();

            List<string> infoLinks = new List<string>();
            List<string> saveInfoPaths = new List<string>();

            // Only content missing on the device is queued. The paired lists match by index:
            // bundleLinks[i] is saved to saveBundlePaths[i]. For example, if reef A already has
            // its bundle and reef B already has its info, bundleLinks holds only B's URL and
            // infoLinks only A's.
            List<string> accessibleReefsForUserListFinal = getAccessibleReefsForUserAndAppsReeflilst(m_user, reefList);

            foreach (string accessibleReef in accessibleReefsForUserListFinal) {

                if (LocalDataManager.isLocalReefBundleAvailable(accessibleReef) == false) {
                    // The URL is built from the list's domain, the platform string, the reef id
                    // and the bundle version from AppInitializer.
                    string bundleLink = reefList.patterns.ApplyBundlePattern(reefList.domain, Convention.GetBundlePlatformString(), accessibleReef, AppInitializer.instance.AssetBundleVersion);
                    string saveBundlePath = LocalDataManager.getLocalReefBundlePath(accessibleReef);

                    bundleLinks.Add(bundleLink);
                    saveBundlePaths.Add(saveBundlePath);
                }

                if (LocalDataManager.isLocalReefInfoAvailable(accessibleReef) == false) {
                    string infoLink = reefList.patterns.ApplyInfoPattern(reefList.domain, accessibleReef, AppInitializer.instance.InfoJsonVersion);
                    string saveInfoPath = LocalDataManager.getLocalReefInfoPath(accessibleReef);

                    infoLinks.Add(infoLink);
                    saveInfoPaths.Add(saveInfoPath);
                }
            }

            // All four branches run the same chain of bundles, infos, pictures and thumbnails. An
            // empty stage is skipped by reporting (0, 0), which takes the progressed == count
            // branch, so its label reads complete.
            Action recursiveAppContentDownloadFunction = () => {
                if (bundleLinks.Count > 0) {
                    Loader.downloadContentRecursivelyOneAfterAnother(m_cancelAllDownloadsHelper, Loader.ContentType.ASSETBUNDLE, bundleLinks, saveBundlePaths, 0,
                    () => {

                        Debug.Log("all bundles completed");

                        if (infoLinks.Count > 0) {
                            Loader.downloadContentRecursivelyOneAfterAnother(m_cancelAllDownloadsHelper, Loader.ContentType.TEXT, infoLinks, saveInfoPaths, 0,
                            () => {

                                Debug.Log("all infos completed");

                                // Pictures and thumbnails are read from local info files, so they
                                // must start after the info downloads have finished.
                                downloadAllPictures(reefList, () => {

                                    Debug.Log("all textures completed");

                                    createAllThumbnails(reefList, () => {

                                        Debug.Log("all thumbnails created");

                                        // Clearing the flag lets the button start a new run. A
                                        // cancelled run only resets the cancel flag and stays
                                        // here, and a finished run goes on to the region map.
                                        m_isDownloadAllContentPressed = false;

                                        if (m_cancelAllDownloadsHelper.cancelAllDownloads) {
                                            m_cancelAllDownloadsHelper.cancelAllDownloads = false;
                                        }
                                        else {
                                            loadRegionMapScene();
                                        }
                                    });
                                });
                            }, onProgressInfos);
                        }
                        else {
                            Debug.Log("all infos completed");
                            onProgressInfos(0, 0);

                            downloadAllPictures(reefList, () => {

                                Debug.Log("all textures completed");

                                createAllThumbnails(reefList, () => {

                                    Debug.Log("all thumbnails created");

                                    m_isDownloadAllContentPressed = false;

                                    if (m_cancelAllDownloadsHelper.cancelAllDownloads) {
                                        m_cancelAllDownloadsHelper.cancelAllDownloads = false;
                                    }
                                    else {
                                        loadRegionMapScene();
                                    }
                                });
                            });
                        }
                    }, onProgressBundles);
                }
                else {
                    Debug.Log("all bundles completed");
                    onProgressBundles(0, 0);

                    if (infoLinks.Count > 0) {
                        Loader.downloadContentRecursivelyOneAfterAnother(m_cancelAllDownloadsHelper, Loader.ContentType.TEXT, infoLinks, saveInfoPaths, 0,
                        () => {

                            Debug.Log("all infos completed");

                            downloadAllPictures(reefList, () => {

                                Debug.Log("all textures completed");

                                createAllThumbnails(reefList, () => {

                                    Debug.Log("all thumbnails created");

                                    m_isDownloadAllContentPressed = false;

                                    if(m_cancelAllDownloadsHelper.cancelAllDownloads) {
                                        m_cancelAllDownloadsHelper.cancelAllDownloads = false;
                                    } else {
                                        loadRegionMapScene();
                                    }
                                });
                            });
                        }, onProgressInfos);
                    }
                    else {
                        Debug.Log("all infos completed");
                        onProgressInfos(0, 0);

                        downloadAllPictures(reefList, () => {

                            Debug.Log("all textures completed");

                            createAllThumbnails(reefList, () => {

                                Debug.Log("all thumbnails created");

                                m_isDownloadAllContentPressed = false;

                                if (m_cancelAllDownloadsHelper.cancelAllDownloads) {
                                    m_cancelAllDownloadsHelper.cancelAllDownloads = false;
                                }
                                else {
                                    loadRegionMapScene();
                                }
                            });
                        });
                    }
                }
            };

            // Region scene bundles are loaded first, and the content chain starts from their
            // completion callback. When there is no region list, or it is empty, the chain starts
            // at once.
            List<string> regionIdsToLoad = new List<string>();

            if (ReefLoader.instance.RegionList != null) {
                foreach (RegionList.RegionItem regionItem in ReefLoader.instance.RegionList.regions) {
                    regionIdsToLoad.Add(regionItem.info.id);
                }
            }

            if (regionIdsToLoad.Count > 0) {
                Loader.loadRegionSceneAssetBundle_recursively_oneAfterAnother(0, regionIdsToLoad, () => {
                    recursiveAppContentDownloadFunction();
                });
            }
            else {
                recursiveAppContentDownloadFunction();
            }
        }
    }

    /// <summary>
    /// Returns ids only for reefs in reefList. A super user gets every reef. Other users get reefs
    /// whose own id is granted, plus every reef of a region whose id is granted. Example: granted
    /// ["r1", "regionX"], regionX holds r2 and r3, and the list holds r1 and r2, giving [r1, r2].
    /// </summary>
    public List<string> getAccessibleReefsForUserAndAppsReeflilst(User user, ReefList reefList) {
        List<string> accessibleReefsForUserListFinal = new List<string>();

        if (user.isSuperUser) {
            foreach (ReefList.Item reef in reefList.reefs) {
                accessibleReefsForUserListFinal.Add(reef.id);
            }
        }
        else {
            // accessible_reefs mixes reef ids with region ids. This loop matches reef ids, and the
            // region loop below matches region ids.
            foreach (ReefList.Item reef in reefList.reefs) {
                if (user.accessible_reefs.Contains(reef.id)) {
                    accessibleReefsForUserListFinal.Add(reef.id);
                }
            }

            if (ReefLoader.instance.RegionList != null) {
                foreach (RegionList.RegionItem region in ReefLoader.instance.RegionList.regions) {
                    if (user.accessible_reefs.Contains(region.info.id)) {
                        foreach (ReefList.Item reef in reefList.reefs) {
                            // A reef granted both directly and through a region is added a second
                            // time; nothing here removes the repeat.
                            if (region.reefs.Contains(reef.id)) {
                                accessibleReefsForUserListFinal.Add(reef.id);
                            }
                        }
                    }
                }
            }
        }

        return accessibleReefsForUserListFinal;
    }

    /// <summary>
    /// The slider takes the fraction done, and the label shows it as a rounded percentage. For
    /// example, 1 of 3 gives 0.333 and "33%". When progressed equals count, the label shows a
    /// rich-text complete mark instead.
    /// </summary>
    private void onProgressBundles(int progressed, int count) {
        Debug.Log(progressed + " " + count);

        m_bundlesProgressSlider.value = progressed * 1.0f / count;

        if (progressed == count) {
            m_bundlesProgressText.text = "<color=#37bcd4ff>complete</color>";
        }
        else {
            m_bundlesProgressText.text = string.Empty + Mathf.RoundToInt(m_bundlesProgressSlider.value * 100.0f) + "%";
        }
    }

    /// <summary>
    /// Same scheme as the bundle handler, driving the info slider and its label.
    /// </summary>
    private void onProgressInfos(int progressed, int count) {
        Debug.Log(progressed + " " + count);
        m_infosProgressSlider.value = progressed * 1.0f / count;

        if (progressed == count) {
            m_infosProgressText.text = "<color=#37bcd4ff>complete</color>";
        }
        else {
            m_infosProgressText.text = string.Empty + Mathf.RoundToInt(m_infosProgressSlider.value * 100.0f) + "%";
        }
    }

    /// <summary>
    /// Same scheme, for pictures; downloadAllPictures reports (0, 0) here when there is nothing to
    /// fetch.
    /// </summary>
    private void onProgressPictures(int progressed, int count) {
        Debug.Log(progressed + " " + count);
        m_picturesProgressSlider.value = progressed * 1.0f / count;

        if (progressed == count) {
            m_picturesProgressText.text = "<color=#37bcd4ff>complete</color>";
        }
        else {
            m_picturesProgressText.text = string.Empty + Mathf.RoundToInt(m_picturesProgressSlider.value * 100.0f) + "%";
        }
    }

    /// <summary>
    /// Same scheme, for thumbnails; it is the last stage of the chain.
    /// </summary>
    private void onProgressThumbnails(int progressed, int count) {
        Debug.Log(progressed + " " + count);
        m_thumbnailsProgressSlider.value = progressed * 1.0f / count;

        if (progressed == count) {
            m_thumbnailsProgressText.text = "<color=#37bcd4ff>complete</color>";
        }
        else {
            m_thumbnailsProgressText.text = string.Empty + Mathf.RoundToInt(m_thumbnailsProgressSlider.value * 100.0f) + "%";
        }
    }

    /// <summary>
    /// The loading screen is shown first, and the scene change is deferred to the end of the frame
    /// so the screen can be drawn before loading begins.
    /// </summary>
    public void loadRegionMapScene() {
        LoginSceneReferences.instance.refs.UI_loadingScreen.showLoadingScreen(UI_LoadingScreen.LoadingDirection.LoginToAnything);
        StartCoroutine(loadRegionMapSceneAtEndOfFrame());
    }

    IEnumerator loadRegionMapSceneAtEndOfFrame() {
        yield return new WaitForEndOfFrame();

        if (ReefLoader.instance.RegionList != null) {

            List<RegionList.RegionItem> accessibleRegionsForUserList = new List<RegionList.RegionItem>();

            // Each granted reef id adds only the first region that contains it; the breaks stop
            // the search after that match. A reef listed in two regions therefore counts only
            // toward the first.
            foreach (string accessibleReef in m_user.accessible_reefs) {
                bool isAddedToRegionItem = false;

                foreach (RegionList.RegionItem regionItem in ReefLoader.instance.RegionList.regions) {
                    foreach (string containedReef in regionItem.reefs) {
                        if (containedReef.Equals(accessibleReef)) {
                            if (!accessibleRegionsForUserList.Contains(regionItem)) {
                                accessibleRegionsForUserList.Add(regionItem);
                            }

                            isAddedToRegionItem = true;
                            break;
                        }
                    }

                    if (isAddedToRegionItem) {
                        break;
                    }
                }
            }

            // Region ids granted directly add their region too, and the Contains check keeps each
            // region in the list once.
            foreach (RegionList.RegionItem regionItem in ReefLoader.instance.RegionList.regions) {
                if (m_user.accessible_reefs.Contains(regionItem.info.id)) {
                    if (!accessibleRegionsForUserList.Contains(regionItem)) {
                        accessibleRegionsForUserList.Add(regionItem);
                    }
                }
            }

            // The flag is reset before branching, so only the single-region path leaves it true.
            AppInfo.instance.is_specific_region_loaded_instantly = false;

            // Example: granted ["r1", "r2"], both inside regionX, gives one region, so regionX
            // loads directly. A third granted reef in regionY makes two regions and opens the
            // world map instead.
            if (accessibleRegionsForUserList.Count > 1 || m_user.isSuperUser) { // if more than one region or user with all access rights
                Debug.Log("loading world region map");
                AppInfo.instance.LoadScene(AppInfo.AppState.REGION);
            }
            else {
                if (accessibleRegionsForUserList.Count == 1) { // if only one region
                    Debug.Log("Region to load instantly for specific user: " + accessibleRegionsForUserList[0].info.id);
                    AppInfo.instance.is_specific_region_loaded_instantly = true;

                    AppInfo.instance.loadRegionScene(accessibleRegionsForUserList[0].info.id);
                }
                else {
                    // With zero regions found the world map still opens, after an error is logged.
                    Debug.LogError("ERROR! the user has no accessible reefs!");
                    AppInfo.instance.LoadScene(AppInfo.AppState.REGION);
                }
            }
        }
        else {
            Debug.Log("loading simple region map since there is no world region list defined in AppInitializer");
            AppInfo.instance.LoadScene(AppInfo.AppState.REGION);
        }
    }

    /// <summary>
    /// Looks only at accessible reefs whose info file exists locally, so a reef whose info download
    /// failed gets no pictures. When no such file exists, it reports complete and calls back at
    /// once so the chain continues.
    /// </summary>
    void downloadAllPictures(ReefList reefList, Action allTexturesDownloadedCallback) {
        List<string> reefInfoPathsLocal = new List<string>();

        List<string> accessibleReefsForUserListFinal = getAccessibleReefsForUserAndAppsReeflilst(m_user, reefList);

        foreach (string accessibleReef in accessibleReefsForUserListFinal) {

            if (LocalDataManager.isLocalReefInfoAvailable(accessibleReef)) {
                string reefInfoPath_local = LocalDataManager.getLocalReefInfoPath(accessibleReef);
                reefInfoPathsLocal.Add(reefInfoPath_local);
            }
        }

        if (reefInfoPathsLocal.Count > 0) {
            Loader.loadLocalReefInfoFilesOneAfterAnotherAndDownloadAllCorrespondingPictures(m_cancelAllDownloadsHelper, reefInfoPathsLocal, 0, () => {
                allTexturesDownloadedCallback();
            }, onProgressPictures);
        }
        else {
            Debug.LogWarning("No local reef info files available, so no pictures could be downloaded");

            onProgressPictures(0, 0);
            allTexturesDownloadedCallback();
        }
    }

    /// <summary>
    /// Uses the same local info-file selection as downloadAllPictures. Thumbnails are made from
    /// pictures already on the device, which is why this stage runs after the picture stage.
    /// </summary>
    void createAllThumbnails(ReefList reefList, Action allThumbnailsCreatedCallback) {
        List<string> reefInfoPathsLocal = new List<string>();

        List<string> accessibleReefsForUserListFinal = getAccessibleReefsForUserAndAppsReeflilst(m_user, reefList);

        foreach (string accessibleReef in accessibleReefsForUserListFinal) {

            if (LocalDataManager.isLocalReefInfoAvailable(accessibleReef)) {
                string reefInfoPath_local = LocalDataManager.getLocalReefInfoPath(accessibleReef);
                reefInfoPathsLocal.Add(reefInfoPath_local);
            }
        }

        if (reefInfoPathsLocal.Count > 0) {
            Loader.loadLocalReefInfoFilesOneAfterAnotherAndCreateThumbnailsFromPictures(m_cancelAllDownloadsHelper, reefInfoPathsLocal, 0, () => {
                allThumbnailsCreatedCallback();
            }, onProgressThumbnails);
        }
        else {
            Debug.LogWarning("No local reef info files available, so no thumbnails could be created");

            onProgressThumbnails(0, 0);
            allThumbnailsCreatedCallback();
        }
    }

    /// <summary>
    /// Hides every other panel and shows only the expired panel; the internal loading overlay is
    /// left as it is.
    /// </summary>
    void applyLicenseExpiredBehaviour() {
        m_loginState = LoginState.LOGGED_IN_BUT_EXPIRED;
        Debug.Log("LoginState: " + m_loginState);

        LoginSceneReferences.instance.refs.UI_loadingScreen.disableLoadingScreen();

        m_login_panel.SetActive(false);
        m_requestPassword_panel.SetActive(false);
        m_download_all_content_panel.SetActive(false);
        m_license_expired_panel.SetActive(true);
    }

    /// <summary>
    /// Hides the form panels and shows the overlay, then polls once per frame until AppInitializer
    /// is ready, because both the download and the map loading need its data.
    /// </summary>
    IEnumerator applyStartAppBehaviour() {
        m_loginState = LoginState.LOGGED_IN_OK;
        Debug.Log("LoginState: " + m_loginState);

        LoginSceneReferences.instance.refs.UI_loadingScreen.disableLoadingScreen();

        m_login_panel.SetActive(false);
        m_requestPassword_panel.SetActive(false);
        m_license_expired_panel.SetActive(false);
        m_loading_internal_panel.SetActive(true);

        while (!AppInitializer.instance.IsInitialized) {
            yield return null;
        }

        // The static request is consumed here, so only one reload triggers an instant download.
        if (M_DO_DOWNLOAD_ALL_CONTENT_INSTANTLY) {
            M_DO_DOWNLOAD_ALL_CONTENT_INSTANTLY = false;

            m_loading_internal_panel.SetActive(false);
            m_download_all_content_panel.SetActive(true);

            downloadAllContent();
        }
        else {
            loadRegionMapScene();
        }

        yield return null;
    }

    /// <summary>
    /// Shows only the login form, with the other panels hidden.
    /// </summary>
    void applyHasToLoginBehaviour() {
        m_loginState = LoginState.NOT_LOGGED_IN;
        Debug.Log("LoginState: " + m_loginState);

        LoginSceneReferences.instance.refs.UI_loadingScreen.disableLoadingScreen();

        m_login_panel.SetActive(true);
        m_requestPassword_panel.SetActive(false);
        m_download_all_content_panel.SetActive(false);
        m_license_expired_panel.SetActive(false);
    }

    /// <summary>
    /// Opens the device's mail client through a mailto link whose subject and body are URL-escaped.
    /// </summary>
    public void contactSupportByEmail() {
        string email = "support@reefviewer.example";
        string subject = escapeStringForUrlUsage("Support");
        string body = escapeStringForUrlUsage("Contact our support team!");
        string mail = "mailto:" + email + "?subject=" + subject + "&body=" + body;
        Application.OpenURL(mail);
    }

    string escapeStringForUrlUsage(string url) {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    private static string escapeStringForJsonUsage(string value) {
        if (value == null) {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder(value.Length);
        foreach (char c in value) {
            if (c == '"' || c == '\\') {
                sb.Append('\\').Append(c);
            }
            else if (c < 0x20 || c == '\u2028' || c == '\u2029') {
                sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            else {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Swaps the login form for the password-request form; the entered login text stays in its
    /// fields.
    /// </summary>
    public void openRequestPasswordPanel() {
        m_requestPassword_panel.SetActive(true);
        m_login_panel.SetActive(false);
    }

    public void closeRequestPasswordPanel() {
        m_requestPassword_panel.SetActive(false);
        m_login_panel.SetActive(true);
    }

    /// <summary>
    /// The pressed flag and the overlay work as in login. On success the popup names the typed
    /// email and the login form returns; on failure the server's error text is shown and the
    /// request form stays open.
    /// </summary>
    public void requestPassword() {
        if (m_isRequestPasswordPressed == false) {

            m_isRequestPasswordPressed = true;

            m_loading_internal_panel.SetActive(true);

            Debug.Log("Requesting password with [username:" + m_usernameForRequestingPassword.text + "][email:" + m_emailForRequestingPassword.text + "]");

            string payload = @"{
    ""table"": """ + escapeStringForJsonUsage(m_dynamoDB_table) + @""",
    ""user"": """ + escapeStringForJsonUsage(m_usernameForRequestingPassword.text) + @""",
    ""email"": """ + escapeStringForJsonUsage(m_emailForRequestingPassword.text) + @"""
}";

            AWS_Util.instance.LambdaInvoke("RequestUserPassword", payload,
                (InvokeResponse response, string response_payload_as_string) => {
                    RequestUserPasswordResponse request_user_password_response = Serializer.Json.Read<RequestUserPasswordResponse>(response_payload_as_string);

                    if (request_user_password_response.sendPasswordSuccess) {
                        Debug.Log("Password send");

                        LoginSceneReferences.instance.refs.UI_popupsController.showErrorMsgPopup("Your password has been send to " + m_emailForRequestingPassword.text, null);

                        applyHasToLoginBehaviour();
                    }
                    else {
                        Debug.Log("Couldn't send password due to the following issue: " + request_user_password_response.error);

                        LoginSceneReferences.instance.refs.UI_popupsController.showErrorMsgPopup(request_user_password_response.error, null);
                    }

                    m_isRequestPasswordPressed = false;

                    m_loading_internal_panel.SetActive(false);
                },
                (Exception exception) => {
                    Debug.Log("RequestUserPassword throw an exception");

                    LoginSceneReferences.instance.refs.UI_popupsController.showErrorMsgPopup("Couldn't connect to Servers", null);

                    m_isRequestPasswordPressed = false;

                    m_loading_internal_panel.SetActive(false);
                });
        }
    }
}
