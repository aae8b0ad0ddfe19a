/*
 * Serializable set of six inspector-assigned shaders, a perspective and an orthographic variant
 * each of terrain, depth and greyscale, plus a name field.
 */
using UnityEngine;

[System.Serializable]
public class ShaderPackage
{
    [SerializeField]
    private string m_name;

    [SerializeField]
    private Shader m_terrainShader;
    [SerializeField]
    private Shader m_depthShader;
    [SerializeField]
    private Shader m_greyscaleShader;
    [SerializeField]
    private Shader m_terrainOrthoShader;
    [SerializeField]
    private Shader m_depthOrthoShader;
    [SerializeField]
    private Shader m_greyscaleOrthoShader;

    /// <summary>
    /// Read-only, so the shaders can only be assigned through Unity serialization.
    /// </summary>
    public Shader terrainShader { get { return m_terrainShader; } }
    public Shader depthShader { get { return m_depthShader; } }
    public Shader greyscaleShader { get { return m_greyscaleShader; } }

    public Shader terrainOrthoShader { get { return m_terrainOrthoShader; } }
    public Shader depthOrthoShader { get { return m_depthOrthoShader; } }
    public Shader greyscaleOrthoShader { get { return m_greyscaleOrthoShader; } }
}
