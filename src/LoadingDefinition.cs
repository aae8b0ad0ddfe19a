/*
 * Carries the id of a reef to load, and whether to load it from a bundle, across scene changes.
 * Awake keeps only the first live instance, and reading ReefId marks the definition as used.
 */
using UnityEngine;

public class LoadingDefinition : MonoBehaviour
{
    [System.Serializable]
    public class Serialized
    {
        public string reefId;
    }

    private static LoadingDefinition m_instance = null;

    [SerializeField] string m_reefId;
    private bool m_hasBeenUsed;

    public bool m_loadFromBundle;

    public bool HasBeenUsed
    {
        get { return m_hasBeenUsed; }
    }

    public string ReefId
    {
        get
        {
            // Any read counts as use, so HasBeenUsed turns true once the id has been handed out.
            m_hasBeenUsed = true;
            return m_reefId;
        }
    }

    public static LoadingDefinition Spawn(string reefId, bool loadFromBundle = true)
    {
        GameObject go = new GameObject("LoadingDefinition", typeof(LoadingDefinition));
        LoadingDefinition ld = go.GetComponent<LoadingDefinition>();
        ld.m_reefId = reefId;
        ld.m_loadFromBundle = loadFromBundle;
        return ld;
    }

    private void Awake()
    {
        if (m_instance != null && m_instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        m_instance = this;
        DontDestroyOnLoad(this.gameObject);
    }
}
