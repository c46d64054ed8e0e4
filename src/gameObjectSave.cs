using UnityEngine;

/// <summary>
/// Keeps this object alive across scene loads.
/// </summary>
public class gameObjectSave : MonoBehaviour
{
	private GameObject incredibleGameObject;

	void Start ()
	{
		// The field belongs to each instance and is always null in Start, so every instance is
		// kept and the else branch never runs.
		if (this.incredibleGameObject == null) {
			DontDestroyOnLoad (this.gameObject);
			this.incredibleGameObject = this.gameObject;
		}
		else {
			Destroy(this.gameObject);
		}
	}
}
