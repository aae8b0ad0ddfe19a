/*
 * Wraps Unity PlayerPrefs as a singleton that outlives scene loads and stores tutorial and intro
 * progress, the chosen language, per-reef bundle version codes, the user as JSON, a deduplicated
 * list of purchased reef ids and one subscription record per product id. Integer flags rely on
 * PlayerPrefs returning 0 for a missing key, so an unset flag reads as its zero state. Purchases
 * and subscriptions are changed by read, modify, write: load the stored JSON, alter it, save it
 * back. Subscription checks compare the stored expiration with the current UTC time and can turn a
 * record inactive while reading it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerPrefsDatabase : MonoBehaviour {
    private const string m_mobileInputTutorialsPlayerPrefsKey = "MobileInputTutorialState";
    private const string m_userLanguagePlayerPrefsKey = "UserLanguage";
    private const string m_isUserLanguageWrittenPlayerPrefsKey = "IsUserLanguageWritten";
    private const string PURCHASED_REEFS = "PurchasedReefs";

    // Only one login, no matter the player. Do not use userID filter!
    private const string m_introductionStatePlayerPrefsKey = "IntroductionState";

    // Only one login, no matter the player. Do not use userID filter!
    private const string m_divemodeIntroStatePlayerPrefskey = "DivemodeIntroState";

    // Stored per reef, not user dependend
    private const string m_assetBundleMinVersionCodePlayerPrefsKey = "AssetBundleMinVersionCode";
    private const string m_userDataPlayerPrefsKey = "UserData";

    private const string m_appStartedForFirstTimePrefsKey = "AppStartedFirstTime";

    public static PlayerPrefsDatabase instance { get { return SingletonBehaviour<PlayerPrefsDatabase>.instance; } }

    private void Awake() {
        // Destroys any copy that is not the registered singleton; the registered one is kept
        // across scene loads.
        if (SingletonBehaviour<PlayerPrefsDatabase>.instance != this) {
            Destroy(gameObject);
        } else {
            SingletonBehaviour<PlayerPrefsDatabase>.instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    private void Start() {

    }

    // INPUT TUTORIALS
    public int getMobileInputTutorialState() {
        return PlayerPrefs.GetInt(m_mobileInputTutorialsPlayerPrefsKey);
    }

    public void setMobileInputTutorialState(int value) {
        PlayerPrefs.SetInt(m_mobileInputTutorialsPlayerPrefsKey, value);
    }

    // USER LANGUAGE
    public SystemLanguage getUserLanguage() {
        // An unset key yields the SystemLanguage member with value 0, so callers need
        // isUserLanguageWritten to tell a stored choice from no choice.
        return (SystemLanguage)PlayerPrefs.GetInt(PlayerPrefsDatabase.m_userLanguagePlayerPrefsKey);
    }
    public void setUserLanguage(SystemLanguage value) {
        PlayerPrefs.SetInt(PlayerPrefsDatabase.m_userLanguagePlayerPrefsKey, (int)value);
    }

    public bool isUserLanguageWritten() {

        int prefFlag = PlayerPrefs.GetInt(PlayerPrefsDatabase.m_isUserLanguageWrittenPlayerPrefsKey);
        // Any positive stored value counts as written; an unset key reads as 0 and so as false.
        if (prefFlag > 0) {
            return true;
        }

        return false;
    }

    public void setUserLanguageToWritten() {
        PlayerPrefs.SetInt(PlayerPrefsDatabase.m_isUserLanguageWrittenPlayerPrefsKey, 1);
    }

    public static void DeleteKey(string key) {
        PlayerPrefs.DeleteKey(key);
    }

    // INTROS
    public void updateIntroductionState(IntroductionState.Flags newState) {
        int stateValue = (int)newState;
        PlayerPrefs.SetInt(PlayerPrefsDatabase.m_introductionStatePlayerPrefsKey, stateValue);
    }

    public IntroductionState.Flags getCurrentIntroductionState() {
        int state = PlayerPrefs.GetInt(PlayerPrefsDatabase.m_introductionStatePlayerPrefsKey);
        // An unset key reads as 0 and is returned as (Flags)0; only a negative stored value, e.g.
        // -1, maps to START.
        if (state >= 0) {
            return (IntroductionState.Flags)state;
        } else {
            return IntroductionState.Flags.START;
        }
    }

    public static void resetIntroductionState() {
        PlayerPrefsDatabase.DeleteKey(PlayerPrefsDatabase.m_introductionStatePlayerPrefsKey);
    }

    // DIVEMODE INTRO
    public void updateDivemodeIntroState(int currState) {
        PlayerPrefs.SetInt(PlayerPrefsDatabase.m_divemodeIntroStatePlayerPrefskey, currState);
    }

    public int getCurrentDivemodeIntroState() {
        return PlayerPrefs.GetInt(PlayerPrefsDatabase.m_divemodeIntroStatePlayerPrefskey);
    }

    public static void resetDivemodeIntroductionState() {
        PlayerPrefsDatabase.DeleteKey(PlayerPrefsDatabase.m_divemodeIntroStatePlayerPrefskey);
    }

    // REEF VERSION CODE
    public void setAssetBundleMinVersionCode(string reefID, string versionCode) {
        // The reef id is appended to the key, so "FL_ABCD001" is stored under
        // "AssetBundleMinVersionCode_FL_ABCD001"; reading an unset reef returns an empty string.
        PlayerPrefs.SetString(PlayerPrefsDatabase.m_assetBundleMinVersionCodePlayerPrefsKey + "_" + reefID, versionCode);
    }

    public string getAssetBundleMinVersionCode(string reefID) {
        return PlayerPrefs.GetString(PlayerPrefsDatabase.m_assetBundleMinVersionCodePlayerPrefsKey + "_" + reefID);
    }

    public static void resetAssetBundleMinVersionCode(string reefID) {
        PlayerPrefs.DeleteKey(PlayerPrefsDatabase.m_assetBundleMinVersionCodePlayerPrefsKey + "_" + reefID);
    }

    // USER DATA
    public User getUser() {
        string userAsString = PlayerPrefs.GetString(PlayerPrefsDatabase.m_userDataPlayerPrefsKey);
        User user = Serializer.Json.Read<User>(userAsString); // returns null if userAsString is empty or incorrect
        return user;
    }

    public void setUser(User user) {
        // The serialized User is logged in full, so every field of the user shows up in the log.
        string userAsString = Serializer.Json.Get<User>(user, false);
        Debug.Log(userAsString);
        PlayerPrefs.SetString(PlayerPrefsDatabase.m_userDataPlayerPrefsKey, userAsString);
    }

    public void deleteUser() {
        PlayerPrefs.DeleteKey(PlayerPrefsDatabase.m_userDataPlayerPrefsKey);
    }

    public static bool isAppStartedForTheFirstTime() {
        int prefFlag = PlayerPrefs.GetInt(PlayerPrefsDatabase.m_appStartedForFirstTimePrefsKey);
        // True for any value other than 1, including an unset key, so the flag stays set only
        // after setAppStartedForTheFirstTime has actually run.
        if (prefFlag != 1) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Being an iterator, this does nothing when called directly; it has to be run with
    /// StartCoroutine.
    /// </summary>
    public static IEnumerator setAppStartedForTheFirstTime() {
        // prevent the setting of playerPref in the same frame than
        // the check [isAppStartedForTheFirstTime()]
        yield return new WaitForEndOfFrame();
        PlayerPrefs.SetInt(PlayerPrefsDatabase.m_appStartedForFirstTimePrefsKey, 1);
    }

    // In-App purchases (free and subscriptions)

    public class PurchasedReefsList {
        /// <summary>
        /// The list sits inside a class because JsonUtility serializes objects with fields rather
        /// than a bare List.
        /// </summary>
        public List<string> reefIds = new List<string>();
    }

    private void writeReefPurchases(PurchasedReefsList purchasedReefs) {
        string purchasedReefsStr = JsonUtility.ToJson(purchasedReefs);
        PlayerPrefs.SetString(PURCHASED_REEFS, purchasedReefsStr);
    }

    public void addReefPurchase(string reefId) {
        Debug.Log("Unlocking Reef (adding to local cache): " + reefId);
        PurchasedReefsList purchasedReefs = getReefPurchases();
        // Passing through a HashSet drops duplicates, so adding "FL_ABCD001" twice keeps one copy;
        // the resulting list order is not preserved.
        var hashset = new HashSet<string>(purchasedReefs.reefIds);
        hashset.Add(reefId);
        purchasedReefs.reefIds = new List<string>(hashset);
        writeReefPurchases(purchasedReefs);
    }

    public void addReefPurchases(IEnumerable<string> serverReefPurchases) {
        PurchasedReefsList purchasedReefs = getReefPurchases();
        var hashset = new HashSet<string>(purchasedReefs.reefIds);
        // Merges the given ids into the stored ones and never removes any; only clearReefPurchases
        // empties the list.
        hashset.UnionWith(serverReefPurchases);
        purchasedReefs.reefIds = new List<string>(hashset);
        writeReefPurchases(purchasedReefs);
    }

    public PurchasedReefsList getReefPurchases() {
        // The default is the JSON of an empty list, so an unset key deserializes to an empty list
        // instead of null.
        string json = PlayerPrefs.GetString(
            PURCHASED_REEFS,
            JsonUtility.ToJson(new PurchasedReefsList())
        );

        var purchasedReefs = JsonUtility.FromJson<PurchasedReefsList>(json);
        if (purchasedReefs == null) {
            Debug.LogError("Purchased Reefs, key 'PurchasedReefs', could not be deserialized, providing empty");
            purchasedReefs = new PurchasedReefsList();
        }

        return purchasedReefs;
    }

    /// <summary>
    /// Stored under a PlayerPrefs key equal to the product id itself, with the expiration kept as
    /// DateTime ticks.
    /// </summary>
    public class SubscriptionStatus {
        public string productId;
        public long expirationDateTicks;
        public bool active;

        public SubscriptionStatus(string productId) { this.productId = productId; }

        public DateTime ExpirationDate {
            get { return new DateTime(expirationDateTicks); }
            set { expirationDateTicks = value.Ticks; }
        }
    }

    public void setSubscription(Product product, DateTime expirationDate) {
        var sub = new SubscriptionStatus(product.definition.id);
        sub.ExpirationDate = expirationDate;
        // The active flag is computed once, at write time, from the given expiration against the
        // current UTC time.
        sub.active = SubscriptionIsValid(sub);

        var json = JsonUtility.ToJson(sub);
        Debug.Log("Setting Subscription Status (" + sub.active + ") for " + sub.productId + ", expiration: " + sub.ExpirationDate + "\n" + json);

        PlayerPrefs.SetString(product.definition.id, json);
    }

    /// <summary>
    /// The callback receives null when nothing is stored for the id and must handle it; whatever it
    /// returns is written back.
    /// </summary>
    public void updateSubscription(string productId, Func<SubscriptionStatus, SubscriptionStatus> processSubscription) {
        var status = getSubscriptionStatus(productId);
        status = processSubscription(status);
        PlayerPrefs.SetString(productId, JsonUtility.ToJson(status));
    }

    public SubscriptionStatus getSubscriptionStatus(string productId) {
        // Passing null as the default makes an unset key return null, which is how "not found" is
        // detected.
        var json = PlayerPrefs.GetString(productId, null);
        SubscriptionStatus subscription = null;
        if (json != null) subscription = JsonUtility.FromJson<SubscriptionStatus>(json);

        return subscription; // null if not found
    }

    public void expireSubscription(string subscriptionProductId, DateTime expirationDate) {
        // Unlike cancelSubscription, this fires no expiry event.
        updateSubscription(subscriptionProductId, delegate (SubscriptionStatus status) {
            if (status != null) {
                status.ExpirationDate = expirationDate;
                status.active = false;
            }
            return status;
        });
    }

    public void cancelSubscription(string subscriptionProductId) {
        Debug.Log("Cancelling/Not activating Subscription " + subscriptionProductId);
        updateSubscription(subscriptionProductId, delegate (SubscriptionStatus status) {
            if (status != null) {
                status.active = false;
                // The event fires only when a stored record exists; for an unknown id nothing is
                // written or fired.
                EventManager.instance.fire("OnSubscriptionExpired", subscriptionProductId);
            }
            return status;
        });
    }

    public bool HasSubscriptionProduct(string productId, SubscriptionStatus status = null) {
        // Callers may pass an already loaded status to skip the PlayerPrefs read.
        if (status == null) status = getSubscriptionStatus(productId);

        if (status != null) {
            var stillValid = SubscriptionIsValid(status);
            // A record that is still marked active but whose date has passed is cancelled in
            // storage here. For example, expiration yesterday and active true: cancelSubscription
            // re-reads, sets active false and fires the expiry event, and the method returns
            // false. The passed-in status object itself is not changed.
            if (!stillValid && status.active) {
                cancelSubscription(productId);
                Debug.LogWarning("Subscription of '" + productId + "' has expired. Expiration date: " + status.ExpirationDate + " (Now: " + System.DateTime.Now.ToUniversalTime() + ")");
            }

            return stillValid && status.active;
        }

        return false;
    }

    public static bool SubscriptionIsValid(SubscriptionStatus status) {
        // An expiration exactly equal to now still counts as valid.
        return status.ExpirationDate >= System.DateTime.Now.ToUniversalTime();
    }

    public void clearReefPurchases() {
        DeleteKey(PURCHASED_REEFS);
    }

    public void clearSubscriptionPurchase(string productId) {
        DeleteKey(productId);
    }
}
