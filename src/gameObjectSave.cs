using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps this object alive across scene loads.
/// </summary>
public class gameObjectSave : MonoBehaviour
{
	// The object kept for each name, shared by all instances, so a copy that a later scene load
	// brings is destroyed while the kept one lives.
	private static Dictionary<string, GameObject> incredibleGameObjects = new Dictionary<string, GameObject>();

	void Start ()
	{
		GameObject incredibleGameObject;
		if (!incredibleGameObjects.TryGetValue(this.gameObject.name, out incredibleGameObject) || incredibleGameObject == null) {
			DontDestroyOnLoad (this.gameObject);
			incredibleGameObjects[this.gameObject.name] = this.gameObject;
		}
		else {
			Destroy(this.gameObject);
		}
	}
}
