using UnityEngine;

/// <summary>
/// Empty store listener component with no behavior.
/// </summary>
public class iOSStoreListener : MonoBehaviour
{
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
