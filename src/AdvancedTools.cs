using UnityEngine;
using VelreLio;

/// <summary>
/// The advanced tools panel of the overview UI. Its layers and "Ignore Raycast" are left out of the
/// camera's collision raycasts.
/// </summary>
public class AdvancedTools : MonoBehaviour
{
    public int layerMask_ignore_advToolsAndIgnoreRaycast_layers
    {
        get { return ~((1 << LayerMask.NameToLayer("Ignore Raycast")) | (1 << (int)FableLayers.WaterSurfaceEditing)); }
    }
}
