/*
 * Holds inspector-set localization and depth settings as one instance that persists across scene
 * loads, and fixes the user language on Awake. On first run it takes the system language if that
 * option is on and the language is supported, otherwise English, then marks the choice as stored.
 * On later runs it restores the stored language, falling back to English if it is no longer
 * supported.
 */
using UnityEngine;

public class AppSettings : MonoBehaviour
{
    //
    // expose localization settings to the Unity editor
    //
    [SerializeField]
    Localization m_localization;
    public Localization Localization { get { return m_localization; } }

    public static AppSettings instance
    {
        get
        {
            return SingletonBehaviour<AppSettings>.instance;
        }
    }

    [SerializeField]
    private bool m_isAbsoluteDepthValues;

    [SerializeField]
    private float m_absoluteZerolineDepth = 492.65f;

    public bool isAbsoluteDepthValues { get { return m_isAbsoluteDepthValues; } }

    public float absoluteZerolineDepth { get { return m_absoluteZerolineDepth; } }

    private void Awake()
    {
        // The return after Destroy keeps a duplicate from touching language settings.
        if (SingletonBehaviour<AppSettings>.instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            SingletonBehaviour<AppSettings>.instance = this;

            DontDestroyOnLoad(gameObject);
        }

        // Example: first run with the system option on and an unsupported system language gives
        // English, and later runs read the stored value instead.
        if (!PlayerPrefsDatabase.instance.isUserLanguageWritten())
        {
            if (m_localization.m_setLanguageFromUserSystem)
            {
                if (Localization.AppSupportsLanguage(Application.systemLanguage))
                {
                    m_localization.UserLanguage = Application.systemLanguage;
                }
                else
                {
                    m_localization.UserLanguage = SystemLanguage.English;
                }
            }
            else
            {
                m_localization.UserLanguage = SystemLanguage.English;
            }

            PlayerPrefsDatabase.instance.setUserLanguageToWritten();
        }
        else
        {
            SystemLanguage userLanguage = PlayerPrefsDatabase.instance.getUserLanguage();
            if (Localization.AppSupportsLanguage(userLanguage))
            {
                m_localization.UserLanguage = userLanguage;
            }
            else
            {
                m_localization.UserLanguage = SystemLanguage.English;
            }
        }
    }

    // Use this for initialization
    void Start()
    {

    }
}
