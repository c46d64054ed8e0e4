/*
 * Each frame writes the user's cup count from the ClientWork on the "scripts" object into this
 * object's Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class cupsCountRefresher : MonoBehaviour
{
	ClientWork clientWork;

	void Start ()
	{
		clientWork = GameObject.Find ("scripts").GetComponent<ClientWork> ();
	}
	
	void Update ()
	{
		if (clientWork != null) {
			GetComponent<Text> ().text = clientWork.user.Cups.ToString ();
		}
	}
}
