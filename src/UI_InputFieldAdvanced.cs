 /*
  * Swaps an input field's placeholder for an alternative object once text has been typed. Awake
  * finds the InputField on the same GameObject, hooks onValueChanged and hides the replacer. Each
  * change then shows the placeholder and hides the replacer when the text is empty, and does the
  * opposite otherwise.
  */
 using UnityEngine;
 using UnityEngine.UI;

 
 public class UI_InputFieldAdvanced : MonoBehaviour
 {
     [SerializeField]
     private GameObject m_placeholderReplacerGO;    // always disable by default ; to be enable when input field is inputed something

     GameObject m_placeholderGO;


     void Awake()
     {
         // Requires an InputField with a placeholder on this GameObject; without one these lines
         // throw.
         InputField thisInputField = GetComponent<InputField>();
         m_placeholderGO = thisInputField.placeholder.gameObject;
         thisInputField.onValueChanged.AddListener(onValueChanged);
         
         if (m_placeholderReplacerGO != null)
         {
             m_placeholderReplacerGO.SetActive(false);
         }
     }

     #region Unity_Methods
     // Use this for initialization
     void Start ()
     {
     }
     #endregion

     #region Listener
     void onValueChanged(string value)
     {
         
         if (m_placeholderGO != null)
         {
             if (value.Length>0)
             {   m_placeholderGO.SetActive(false);  }
             else    
             {   m_placeholderGO.SetActive(true);   } 
         }

         if (m_placeholderReplacerGO != null)
         {
             if (value.Length>0)
             {    m_placeholderReplacerGO.SetActive(true);  }
             else    
             {    m_placeholderReplacerGO.SetActive(false); }
         }
     }
     #endregion
 }
