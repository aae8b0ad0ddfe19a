using UnityEngine.Events;

/// <summary>
/// Holds the currently selected reef. Every Awake overwrites the singleton, so the most recently
/// loaded instance wins.
/// </summary>
public class ReefInfo : UnityEngine.MonoBehaviour {
    // has no references in the scene
    // init'd by reefselectionscreen

    public Reef m_reef;

    bool m_isInit; // do not change this member directly

    public bool IsInit {
        get { return m_isInit; }
        set {
            // The event fires on every assignment of true, not only on the first one.
            m_isInit = value;
            if (m_isInit)
                EventManager.instance.fire(EventManager.GameEvent.OnReefInfoInitialized, this);
        }
    }

    public void Init(Reef reef) {
        m_reef = reef;
        IsInit = true;
    }

    // basic properties

    public static ReefInfo instance { get { return SingletonBehaviour<ReefInfo>.instance; } }

    private void Awake() {
        SingletonBehaviour<ReefInfo>.instance = this;
    }

    // Use this for initialization
    void Start() {

    }

    // *****

    /// <summary>
    /// Helper method to find the json containing the strings like "divemode_intro_text"
    /// The returned json should always contain content, if the user shouldn't have downloaded it yet, it falls back to the english content instead
    /// </summary>
    /// <returns> json as string</returns>
    public static Reef.LanguageContent GetLanguageContent() {
        // Throws if called before Init, because m_reef is still unset.
        return ReefDataUtil.GetLanguageContent(instance.m_reef.languages, AppSettings.instance.Localization.UserLanguageId);
    }
}
