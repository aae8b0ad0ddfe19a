/*
 * While enabled, sets the UI_ReefMarker two levels up to the PARENTPARENTPARENT state, and back to
 * PARENT when disabled.
 */
using UnityEngine;

public class UI_ParentUpwardsOnEnable : MonoBehaviour {

    private UI_ReefMarker m_reefMarker;

    private void Awake() {
        m_reefMarker = transform.parent.parent.GetComponent<UI_ReefMarker>();
    }

    private void OnEnable() {
        m_reefMarker.setParentState = UI_ReefMarker.SET_PARENT_STATE.PARENTPARENTPARENT;
    }

    private void OnDisable() {
        m_reefMarker.setParentState = UI_ReefMarker.SET_PARENT_STATE.PARENT;
    }

    private void Start() {
    }
}
