/*
 * On start, shows the optional logo object only when the application identifier equals one fixed
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Reeflist_ProjectModifier : MonoBehaviour {

    [SerializeField]
    private RectTransform m_regionTitleTransform = null;
    [SerializeField]
    private GameObject m_y40LogoGO = null;
    

    private void Start() {

        if ( Application.identifier == "com.cyralix.ixdania" && m_y40LogoGO != null ) {
            m_y40LogoGO.SetActive( true );
        }

    }
}
