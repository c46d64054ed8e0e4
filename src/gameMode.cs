using UnityEngine;

public class gameMode : MonoBehaviour
{
	/// <summary>
	/// 0 means no mode has been chosen yet, and Start sets it back to 0.
	/// </summary>
	internal int mode;			// игровой режим: 1 - одиночная игра, 2 - онлайн

	void Start ()
	{
		this.mode = 0;			// игра не начата - не выбран режим
	}
	
	public void setSingle() {
		this.mode = 1;
	}

	public void setOnline() {
		this.mode = 2;
	}

	public void setNone() {
		this.mode = 0;
	}
}
