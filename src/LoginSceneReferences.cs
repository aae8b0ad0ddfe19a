/*
 * Registers the login scene's MonoBehaviour as the SingletonBehaviour instance and exposes its
 * inspector-assigned references.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LoginSceneReferences : MonoBehaviour {

    // Singleton
    // ********************

    public static LoginSceneReferences instance { get { return SingletonBehaviour<LoginSceneReferences>.instance; } }

    private void Awake() {
        // Assigns without a duplicate check, so the last object to run Awake wins.
        SingletonBehaviour<LoginSceneReferences>.instance = this;
    }

    private void Start() {
    }

    // References
    // ********************
    [Serializable]
    public class Refs {
        public Sprite mapSprite;
        public UI_PopupsController UI_popupsController;
        public UI_LoadingScreen UI_loadingScreen;
    }

    [SerializeField]
    Refs m_refs = new Refs(); // access via refs property

    public Refs refs { get { return m_refs; } }
}
