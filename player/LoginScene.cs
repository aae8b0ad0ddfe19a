/*
 * Builds the login scene in code: a camera, an event system, a popups canvas, a loading-screen
 * canvas, and a main canvas that carries UI_LoginScreen and its panels. Build calls the other
 * methods in order. Loc, Btn and Input wrap Kit factories and add a TextLocalizer to the label, so
 * each text they are given is a localization key. The components' fields are filled through Set
 * and Add with field-name strings, and the button method names are also strings, so renaming any
 * of them means changing these literals too. The popups and loading screen are built first so
 * their components can be handed to LoginSceneReferences at the end.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>The login scene: UI_LoginScreen with its panels, the popups and the loading screen.</summary>
    public static class LoginScene
    {
        public static void Build()
        {
            // The returned Camera is not needed here, so it is dropped.
            Camera();
            Kit.EventSystem();
            // These two canvases are created with sort orders 30 and 20, while the main canvas
            // gets none.
            var popups = Popups();
            var loading = LoadingScreen();

            var canvas = Kit.Canvas("Canvas").transform;
            var login = canvas.gameObject.AddComponent<UI_LoginScreen>();

            // Place takes four fractions of the parent, x then y for one corner and then the
            // other, so this panel spans 0.3–0.7 across and 0.1–0.9 up.
            var loginPanel = Kit.Ui("LoginPanel", canvas).Place(0.3f, 0.1f, 0.7f, 0.9f).transform;
            Loc(loginPanel, "Title", "login_welcome").gameObject.Place(0f, 0.88f, 1f, 1f);
            // Input places each field from y to y + 0.12, so username covers 0.7–0.82 and password
            // 0.55–0.67.
            var user = Input(loginPanel, "Username", "login_username", 0.7f);
            var password = Input(loginPanel, "Password", "login_password", 0.55f);
            // The click handler is named by string on login, so it must match a method of
            // UI_LoginScreen.
            Btn(loginPanel, "LoginButton", login, "login", "login_button").gameObject.Place(0.2f, 0.38f, 0.8f, 0.5f);
            Btn(loginPanel, "ForgotPasswordButton", login, "openRequestPasswordPanel", "login_forgot_password").gameObject.Place(0.2f, 0.21f, 0.8f, 0.31f);
            Btn(loginPanel, "SupportButton", login, "contactSupportByEmail", "login_support").gameObject.Place(0.2f, 0.04f, 0.8f, 0.14f);

            // The false flag here and on the panels below sets them apart from LoginPanel, which
            // is created without it.
            var requestPanel = Kit.Ui("RequestPasswordPanel", canvas, false).Place(0.3f, 0.2f, 0.7f, 0.8f).transform;
            Loc(requestPanel, "Text", "request_password_title").gameObject.Place(0f, 0.9f, 1f, 1f);
            var requestUser = Input(requestPanel, "RequestUsername", "login_username", 0.72f);
            var requestEmail = Input(requestPanel, "RequestEmail", "request_password_email", 0.57f);
            Btn(requestPanel, "RequestPasswordButton", login, "requestPassword", "request_password_button").gameObject.Place(0.2f, 0.32f, 0.8f, 0.47f);
            Btn(requestPanel, "BackButton", login, "closeRequestPasswordPanel", "back").gameObject.Place(0.2f, 0.1f, 0.8f, 0.22f);

            var downloadPanel = Kit.Ui("DownloadAllContentPanel", canvas, false).Place(0.25f, 0.1f, 0.75f, 0.8f).transform;
            Loc(downloadPanel, "Text", "download_all_title").gameObject.Place(0f, 0.88f, 1f, 1f);
            // Start and Downloading fill the same rectangle under the title, one drawn over the
            // other.
            var start = Kit.Ui("Start", downloadPanel).Place(0f, 0f, 1f, 0.85f).transform;
            Btn(start, "DownloadAllButton", login, "downloadAllContent", "download_all_button").gameObject.Place(0.2f, 0.6f, 0.8f, 0.75f);
            Btn(start, "GoToRegionMapButton", login, "loadRegionMapScene", "go_to_region_map").gameObject.Place(0.2f, 0.35f, 0.8f, 0.5f);
            var downloading = Kit.Ui("Downloading", downloadPanel).Place(0f, 0f, 1f, 0.85f).transform;
            string[] bars = { "Bundles", "Infos", "Pictures", "Thumbnails" };
            for (int i = 0; i < 4; i++)
            {
                // Rows step down by 0.17 and are 0.12 tall, so y runs 0.8, 0.63, 0.46, 0.29 with a
                // 0.05 gap between them.
                float y = 0.8f - i * 0.17f;
                // The key is built from the bar name, e.g. "download_bundles" for Bundles.
                Loc(downloading, bars[i] + "Label", "download_" + bars[i].ToLowerInvariant()).gameObject.Place(0f, y, 0.35f, y + 0.12f);
                var slider = Kit.Slider(downloading, bars[i] + "Progress");
                slider.gameObject.Place(0.4f, y, 1f, y + 0.12f);
                // The slider only shows progress and cannot be dragged.
                slider.interactable = false;
                // The percent label's initial text is "0%" and is not localized.
                Kit.Label(slider.transform, "Percent", "0%");
                // The field name is derived the same way, e.g. m_picturesProgressSlider, so the
                // entries in bars must match the field names.
                login.Set("m_" + bars[i].ToLowerInvariant() + "ProgressSlider", slider);
            }
            Btn(downloading, "CancelButton", login, "cancelAllDownloads", "cancel").gameObject.Place(0.3f, 0.02f, 0.7f, 0.12f);

            var expiredPanel = Kit.Ui("LicenseExpiredPanel", canvas, false).Place(0.3f, 0.2f, 0.7f, 0.8f).transform;
            Loc(expiredPanel, "Text", "license_expired").gameObject.Place(0f, 0.7f, 1f, 1f);
            Btn(expiredPanel, "UnregisterButton", login, "ui_unregisterDevice", "unregister_device").gameObject.Place(0.2f, 0.4f, 0.8f, 0.55f);
            // The login, expired and retry panels each have their own support button, and all
            // three call contactSupportByEmail.
            Btn(expiredPanel, "SupportButton", login, "contactSupportByEmail", "login_support").gameObject.Place(0.2f, 0.15f, 0.8f, 0.3f);

            var retryPanel = Kit.Ui("RetryLoadRegionPanel", canvas, false).Place(0.3f, 0.2f, 0.7f, 0.8f).transform;
            Loc(retryPanel, "Text", "retry_load_region").gameObject.Place(0f, 0.7f, 1f, 1f);
            Btn(retryPanel, "RetryButton", login, "retryLoadRegionButtonPressed", "retry").gameObject.Place(0.2f, 0.4f, 0.8f, 0.55f);
            Btn(retryPanel, "SupportButton", login, "contactSupportByEmail", "login_support").gameObject.Place(0.2f, 0.15f, 0.8f, 0.3f);

            // The preview (debug) scene's button: in the scene, switched off as a shipped scene holds it.
            Btn(canvas, "PreviewButton", login, "loadPreviewScene", "login_preview").gameObject.Place(0.82f, 0.03f, 0.98f, 0.11f).SetActive(false);
            // LoadingPanel is an overlay inside the main canvas, separate from the LoadingScreen
            // canvas built in LoadingScreen.
            var loadingPanel = Kit.Image(canvas, "LoadingPanel", false).gameObject;
            Loc(loadingPanel.transform, "Text", "loading");

            // Set returns login, so the calls chain. The panels are passed as Transforms, except
            // loadingPanel, which is passed as a GameObject.
            login.Set("m_login_panel", loginPanel).Set("m_requestPassword_panel", requestPanel).Set("m_download_all_content_panel", downloadPanel)
                .Set("m_license_expired_panel", expiredPanel).Set("m_loading_internal_panel", loadingPanel).Set("m_retryLoadRegionPanel", retryPanel)
                .Set("m_username", user).Set("m_password", password).Set("m_usernameForRequestingPassword", requestUser)
                .Set("m_emailForRequestingPassword", requestEmail).Set("m_download_all_content_start", start)
                .Set("m_download_all_content_downloading", downloading);

            // The field names are dotted paths into m_refs, through which the popups and loading
            // screen are shared.
            Kit.Go("LoginSceneReferences").Add<LoginSceneReferences>(("m_refs.UI_popupsController", popups), ("m_refs.UI_loadingScreen", loading));
        }

        public static Camera Camera()
        {
            var cam = Kit.Go("Main Camera");
            // The MainCamera tag is what Unity's Camera.main looks up.
            cam.tag = "MainCamera";
            var c = cam.Add<Camera>();
            c.backgroundColor = new Color(0.05f, 0.2f, 0.35f, 1f);
            return c;
        }

        /// <summary>A label whose text is a localization key (TextLocalizer), as the scenes' labels are.</summary>
        public static Text Loc(Transform parent, string name, string key, bool active = true)
        {
            // The key is first set as the label's text; the TextLocalizer added next goes on the
            // same GameObject.
            var t = Kit.Label(parent, name, key, active);
            t.gameObject.Add<TextLocalizer>();
            return t;
        }

        /// <summary>A button with a localized label whose click calls target.method (with arg when given).</summary>
        public static Button Btn(Transform parent, string name, Object target, string method, string key, object arg = null)
        {
            // A null arg selects the Kit.Button overload without an argument, so null can never be
            // sent as an actual argument.
            var b = arg == null ? Kit.Button(parent, name, target, method, key) : Kit.Button(parent, name, target, method, arg, key);
            // The localizer goes on the button's child named Text, which holds the key.
            b.transform.Find("Text").gameObject.Add<TextLocalizer>();
            return b;
        }

        static InputField Input(Transform parent, string name, string placeholderKey, float y)
        {
            var f = Kit.Input(parent, name, placeholderKey);
            f.gameObject.Place(0.1f, y, 0.9f, y + 0.12f);
            // Only the placeholder is localized; the typed text is left as entered.
            f.transform.Find("Placeholder").gameObject.Add<TextLocalizer>();
            return f;
        }

        /// <summary>The popups canvas (UI_PopupsController): each popup covers the screen; Escape opens the exit popup.</summary>
        public static UI_PopupsController Popups()
        {
            var canvas = Kit.Canvas("Popups", 30).transform;
            var c = canvas.gameObject.AddComponent<UI_PopupsController>();
            // Each popup is a 60%-black full image. A null key gives an unlocalized label whose
            // text is set at runtime. A null button leaves out the close button. Each popup is
            // stored in the named field of the controller.
            GameObject Popup(string name, string field, string key, string button = "OkButton", string buttonKey = "ok")
            {
                var p = Kit.Image(canvas, name, false).gameObject;
                p.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
                (key == null ? Kit.Label(p.transform, "Text") : Loc(p.transform, "Text", key)).gameObject.Place(0.25f, 0.5f, 0.75f, 0.7f);
                // The popup itself is passed as the argument, so closeThisPopup knows which popup
                // to hide.
                if (button != null) Btn(p.transform, button, c, "closeThisPopup", buttonKey, p).gameObject.Place(0.4f, 0.3f, 0.6f, 0.4f);
                c.Set(field, p);
                return p;
            }
            var exit = Popup("ExitPopup", "m_exitPopup", "popup_exit", "NoButton", "no");
            // Built with no target or method; the quit listener is added next, on a UI_QuitButton
            // attached to this same button.
            var yes = Btn(exit.transform, "YesButton", null, null, "yes");
            yes.onClick.AddPersistentListener(yes.gameObject.AddComponent<UI_QuitButton>(), "onQuitButtonClick");
            // Yes sits at 0.42–0.5, just above the No button at 0.3–0.4.
            yes.gameObject.Place(0.4f, 0.42f, 0.6f, 0.5f);
            Popup("PaymentFailedOfflinePopup", "m_paymentFailedOfflinePopup", "popup_payment_failed_offline");
            Popup("SubscriptionExpiredPopup", "m_paymentSubscriptionExpiredPopup", "popup_subscription_expired");
            // The field names are used exactly as UI_PopupsController spells them.
            Popup("ReefNotAvailablePopup", "m_paymentReefIdNotAvialable", "popup_reef_not_available");
            Popup("ReefCouldNotBeLoadedPopup", "m_reefCouldNotBeLoaded", "popup_reef_could_not_be_loaded");
            var update = Popup("UpdateAppPopup", "m_updateApp", "popup_update_app", "CloseButton", "close");
            Btn(update.transform, "UpdateButton", c, "updateApp", "update").gameObject.Place(0.4f, 0.42f, 0.6f, 0.5f);
            // ErrorPopup uses a null key, so its plain Text is handed over as m_errorText for the
            // message shown at runtime.
            c.Set("m_errorText", Popup("ErrorPopup", "m_errorMsgPopup", null).transform.Find("Text").GetComponent<Text>());
            return c;
        }

        /// <summary>The loading screen: its own canvas over the scene, hidden by disableLoadingScreen.</summary>
        public static UI_LoadingScreen LoadingScreen(UI_ContinueWithLocal continueWithLocal = null)
        {
            var canvas = Kit.Canvas("LoadingScreen", 20).transform;
            var color = Kit.Image(canvas, "BackgroundColor");
            var image = Kit.Image(canvas, "Background");
            // The Background image does not catch raycasts, unlike BackgroundColor.
            image.raycastTarget = false;
            Loc(canvas, "Text", "loading").gameObject.Place(0.3f, 0.45f, 0.7f, 0.55f);
            var bar = Kit.Ui("ProgressBar", canvas).Place(0.3f, 0.35f, 0.7f, 0.38f);
            var mask = Kit.Image(bar.transform, "Mask");
            mask.raycastTarget = false;
            // The mask transform and the 512 width are handed to UI_ProgressBar, which uses them
            // to draw progress.
            bar.Add<UI_ProgressBar>(("m_mask", mask.transform), ("m_maxWidth", 512));
            var downloadingText = Loc(canvas, "DownloadingText", "downloading");
            downloadingText.gameObject.Place(0.3f, 0.25f, 0.7f, 0.32f);
            // continueWithLocal defaults to null, and Build does not pass one.
            return canvas.gameObject.Add<UI_LoadingScreen>(("m_progressBarGO", bar), ("m_downloadingTextGO", downloadingText.gameObject),
                ("m_backgroundColorImage", color), ("m_backgroundImage", image), ("m_continueWithLocal", continueWithLocal));
        }
    }
}
