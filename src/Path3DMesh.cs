using UnityEngine;

/// <summary>
/// No behaviour; Start and Update are empty.
/// </summary>
public class Path3DMesh : MonoBehaviour {

	void Start () {
	}

	// Update is called once per frame
	void Update () {
	
	}
}
