using UnityEngine;

/// <summary>
/// Marks the renderer of the dive map image in the overview; Overview_Refs holds it, nothing calls
/// into it.
/// </summary>
public class DiveMapImage_Renderer : MonoBehaviour
{
}
