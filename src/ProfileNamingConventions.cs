using UnityEngine;

/// <summary>
/// Empty MonoBehaviour; it has no effect on profile persistence.
/// </summary>
public class ProfileNamingConventions : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}
}
