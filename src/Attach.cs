/*
 * Unity component for a GameObject; Unity calls Start once, then Update every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class Attach : MonoBehaviour {

    void Start () {
    }

    void Update () {
    }
}
