/*
 * Runs a coroutine from code that has no MonoBehaviour of its own. Start creates a temporary
 * GameObject carrying a CoroutineHelper and runs the coroutine on it through Run; once the
 * coroutine finishes, it destroys that object and calls the optional callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class CoroutineHelper : MonoBehaviour
{
    public static void Start(IEnumerator coroutine, System.Action callback = null)
    {
        GameObject helper = new GameObject("Coroutine_Helper");
        CoroutineHelper runner = helper.AddComponent<CoroutineHelper>();
        runner.StartCoroutine(Run(coroutine, () => 
        {
            Destroy(helper);

            if(callback != null)
            {
                callback();
            }
        }));
    }

    private static IEnumerator Run(IEnumerator coroutine, System.Action callback = null)
    {
        yield return coroutine;
        if (callback != null)
        {
            callback();
        }
    }
}
