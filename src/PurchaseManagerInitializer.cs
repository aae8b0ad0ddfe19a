/*
 * Sets up purchasing once the app has finished initializing. A single persistent instance
 * registers for the app-initialized event in Awake; the handler unregisters itself, creates the
 * PurchaseManager, publishes it as PurchaseManager.instance and starts purchasing if needed. The
 * inspector list of free reef ids answers ReefIsFree.
 */
using System.Collections.Generic;
using UnityEngine;

public class PurchaseManagerInitializer : MonoBehaviour {
    [SerializeField] List<string> m_freeReefs;

    // Initialization
    public static PurchaseManagerInitializer instance { get { return SingletonBehaviour<PurchaseManagerInitializer>.instance; } }

    private void Awake() {
        // Singleton
        if (SingletonBehaviour<PurchaseManagerInitializer>.instance != this) {
            Destroy(gameObject);
        } else {
            SingletonBehaviour<PurchaseManagerInitializer>.instance = this;
            DontDestroyOnLoad(gameObject);

            // Initialize after the deserialization and login
            EventManager.instance.register(EventManager.GameEvent.OnAppInitialized, OnAppInitialized);
            // Covers the case where initialization finished before this Awake, so the event would
            // not fire again.
            if (AppInitializer.instance.IsInitialized) OnAppInitialized();
        }
    }

    private void OnAppInitialized() {
        // Unregistering first keeps a later event from creating a second PurchaseManager.
        EventManager.instance.unregister(EventManager.GameEvent.OnAppInitialized, OnAppInitialized);

        var purchaseManager = new PurchaseManager();
        PurchaseManager.instance = purchaseManager;

        if (!purchaseManager.IsInitialized()) purchaseManager.InitializePurchasing();
    }

    public List<string> freeReefs { get { return m_freeReefs; } }

    public bool ReefIsFree(string reefId) {
        return m_freeReefs.Contains(reefId);
    }
}
