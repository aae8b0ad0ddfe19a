/*
 * Abstract MonoBehaviour base type that declares no members of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

public abstract class MouseTool : MonoBehaviour
{
}
