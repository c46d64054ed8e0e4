/*
 * Holds a stats reference; its Start, Update and setPlayerName bodies are empty.
 */
using UnityEngine;

public class playerNameBinder : MonoBehaviour {

	public stats statistics;
	
	void Start () 
	{
		
	}
	
	void Update () 
	{
		
	}
	
	public void setPlayerName()
	{
	}
	
}
