namespace VelreLio
{
    /// <summary>
    /// User layers of the advanced tools, used as layer indices (cast to int).
    /// </summary>
    public enum FableLayers
    {
        WaterSurfaceEditing = 30
    }
}
