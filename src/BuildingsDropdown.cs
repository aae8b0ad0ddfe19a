/*
 * Switches between two scene objects from a dropdown: index 0 shows the small house and hides the
 * big building, and any other index does the reverse.
 */
using UnityEngine;

public class BuildingsDropdown : MonoBehaviour {
    [SerializeField] private GameObject m_smallHouse;
    [SerializeField] private GameObject m_bigBuilding;


    void Start () {
		
	}

    public void ui_onDropdownValueChanged(int value) {
        if (value == 0) {
            m_smallHouse.SetActive(true);
            m_bigBuilding.SetActive(false);
        } else {
            m_smallHouse.SetActive(false);
            m_bigBuilding.SetActive(true);
        }
    }
}
