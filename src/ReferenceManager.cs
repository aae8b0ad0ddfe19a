/*
 * Generic base with five inspector-assignable reference slots, each constrained to a reference
 * type.
 */
using UnityEngine;

abstract public class ReferenceManager<R, P, M, S, T> : MonoBehaviour
    where R : class
    where P : class
    where M : class
    where S : class
    where T : class
{
    public R m_refs;
    public P m_prefabs;
    public M m_materials;
    public S m_shaders;
    public T m_textures;
}
