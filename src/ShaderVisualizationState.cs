/// <summary>
/// Four shader visualization choices: SIM, TEX, DEPTH and GREY.
/// </summary>
public enum ShaderVisualizationState
{
    SIM, TEX, DEPTH, GREY
}
