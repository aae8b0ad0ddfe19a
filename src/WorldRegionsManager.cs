using UnityEngine;

/// @deprecated Use RegionMapCameraController instead.
public class WorldRegionsManager : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
