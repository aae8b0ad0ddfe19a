/*
 * Declares an empty component with no fields or behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetGpsTime : MonoBehaviour {
}
