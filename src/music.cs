using UnityEngine;

public class music : MonoBehaviour {

	//максимальное количество мелодий на один экран/уровень
	//1 главное меню
	//2 геймплей
	
	public AudioClip[] mainMenu;
	/// <summary>
	/// Clips are only declared here; nothing in this class plays them.
	/// </summary>
	public AudioClip[] gameLoop;
	
	
	void Start () {
	}
	
	
	void Update () {
	
	}
}
