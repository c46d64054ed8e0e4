/*
 * Declares a behaviour whose start, update, login, callback and visibility handlers all do
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class fbHandler : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
	}

	public void fbLogin()
	{
	}

	void fbLoginCallback()
	{
	}
	
	void SetInit()
	{
	}
	
	void onHideUnity(bool isGameShown)
	{
	}
}
