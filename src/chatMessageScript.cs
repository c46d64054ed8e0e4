/*
 * Destroys the chat message's object once the summed frame times pass five seconds.
 */
using UnityEngine;

public class chatMessageScript : MonoBehaviour
{
	private float appearTime;

	void Start ()
	{
		appearTime = 0;
	}
	
	void Update ()
	{
		appearTime += Time.deltaTime;

		if (appearTime > 5) {
			Destroy (gameObject);		// чат-сообщение исчезает через 5 секунд
		}
	}
}
