/*
 * Base component whose Init coroutine assembles a scene from a reef and bundle.
 */
using System.Collections;
using UnityEngine;

public abstract class SceneAssembler : MonoBehaviour
{
    public abstract IEnumerator Init(Reef reef, AssetBundle reefBundle);
}
