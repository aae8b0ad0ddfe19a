using UnityEngine;

public class SingletonBehaviour<T> where T:MonoBehaviour {
    private static T m_instance;

    public static T instance {
        get {
            // Unity's == treats destroyed objects as null, so a destroyed instance triggers a new
            // scene search.
            if (m_instance == null) {
                // FindObjectsOfType returns only active objects.
                var instances = Object.FindObjectsOfType(typeof(T)) as T[];
                // With duplicates nothing is cached, so every later read searches again and logs
                // again. With no instance the getter also returns null.
                if (instances.Length > 1) {
                    Debug.LogError("More than 1 singleton instance of type [" + typeof(T) + "] in scene!");
                    return null;
                } else if (instances.Length == 1) {
                    m_instance = instances[0];
                }
            }

            return m_instance;
        }

        set {
            m_instance = value;
        }
    }
}

public class SingletonBehaviour_DontDestroy<T> where T:MonoBehaviour {
    private static T m_instance;

    public static T instance {
        get { return m_instance; }
    }

    /// <summary>
    /// Initializes a instance is none was configured previously, or self-destructs the game object if another instance had previously been configured
    /// </summary>
    /// <returns>Flag indicating success</returns>
    public static bool init(T instance) {
        bool success;
        init(instance, out success);

        return success;
    }

    /// <summary>
    /// Initializes a instance is none was configured previously, or self-destructs the game object if another instance had previously been configured
    /// </summary>
    /// <param name="instance">Instance to set</param>
    /// <param name="success">Flag indicating success</param>
    public static void init(T instance, out bool success) {
        // The first instance registered survives scene loads. Any different later instance has its
        // whole GameObject destroyed. Registering the same instance again counts as success.
        if (m_instance == null) {
            m_instance = instance;
            // DontDestroyOnLoad only takes effect on root GameObjects.
            GameObject.DontDestroyOnLoad(instance.gameObject);
            success = true;
        } else if (m_instance != instance) {
            GameObject.Destroy(instance.gameObject);
            success = false;
        } else {
            success = true;
        }
    }
}
