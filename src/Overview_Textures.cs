/*
 * Serializable holder of two inspector-assigned textures, exposed read-only through properties.
 */
using UnityEngine;

[System.Serializable]
public class Overview_Textures
{
    [SerializeField]
    private Texture m_depthRamp;
    [SerializeField]
    private Texture m_tourDirectionTex;

    public Texture depthRamp
    { get { return m_depthRamp; } }
    public Texture tourDirectionTex
    { get { return m_tourDirectionTex; } }
}
