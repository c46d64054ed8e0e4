/*
 * Repeatedly emits coins: when the countdown of interval seconds runs out, it plays a coin sound
 * if an sfx object exists, clones its own object into a one-shot coin animation (win or lose clip,
 * chosen by win) under the same parent, position and scale, and restarts the countdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class coinsGenerator : MonoBehaviour
{
	public float interval;// время между генерацией новых монет (картинок на кнопке)
	public bool win;		// если нет, то генерируем монеты проигрыша, иначе - выигрыша
	internal float currentInterval;
	
	void Start ()
	{
		currentInterval = interval;
	}

	void Update ()
	{

		if (currentInterval > 0) {
		
			// With an interval of zero or less, a clone is spawned on every frame.
			currentInterval -= Time.deltaTime;
		
		} else {

			GameObject sfx = GameObject.Find ("sfx");
			if (sfx != null) {
				sfx.GetComponent<AudioSource>().PlayOneShot (sfx.GetComponent<sounds>().coinGift[0]);	// позвякиваем монетами
			}
		
			if (this.win == false) {
				GameObject item = (GameObject)Instantiate (this.gameObject);
				// Disabling the clone's generator keeps the copy from spawning copies of its own.
				item.GetComponent<coinsGenerator> ().enabled = false;
				item.GetComponent<Image> ().enabled = true;
				item.GetComponent<Animator> ().enabled = true;
				item.GetComponent<GameObjectDestroyer> ().enabled = true;
				item.GetComponent<Animator> ().Play ("coinsLose0");
				// Position and scale are copied after reparenting, so the clone lines up with the
				// source in the parent's space.
				item.transform.SetParent (this.transform.parent);
				item.GetComponent<RectTransform> ().anchoredPosition = this.GetComponent<RectTransform> ().anchoredPosition;
				item.GetComponent<RectTransform> ().localScale = this.GetComponent<RectTransform> ().localScale;
				currentInterval = interval;
			} else {
				GameObject item = (GameObject)Instantiate (this.gameObject);
				item.GetComponent<coinsGenerator> ().enabled = false;
				item.GetComponent<Image> ().enabled = true;
				item.GetComponent<Animator> ().enabled = true;
				item.GetComponent<GameObjectDestroyer> ().enabled = true;
				item.GetComponent<Animator> ().Play ("coinsWin0");
				item.transform.SetParent (this.transform.parent);
				item.GetComponent<RectTransform> ().anchoredPosition = this.GetComponent<RectTransform> ().anchoredPosition;
				item.GetComponent<RectTransform> ().localScale = this.GetComponent<RectTransform> ().localScale;
				currentInterval = interval;
			}
		}
	}
}
