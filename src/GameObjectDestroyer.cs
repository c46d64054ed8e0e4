using UnityEngine;

/// <summary>
/// Destroys its own object once it has been enabled for lifeTime seconds (set like an inspector
/// value); it sits disabled on the coin image and is enabled on the flying copies only.
/// </summary>
public class GameObjectDestroyer : MonoBehaviour
{
	public float lifeTime = 1.0f;
	private float timeLeft;

	void OnEnable ()
	{
		timeLeft = lifeTime;
	}

	void Update ()
	{
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0) {
			Destroy (this.gameObject);
		}
	}
}
