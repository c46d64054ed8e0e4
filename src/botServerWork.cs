/*
 * Declares a setStonePlace record (object, horizontal start and length, point list) and a
 * behaviour that asks its bot interface for a bot only in offline mode.
 */
using System.Collections;
using UnityEngine;

public class setStonePlace {
	public GameObject gameObject;
	public float startX;
	public float lengthX;
	public System.Collections.ArrayList pointsArray = new System.Collections.ArrayList();
}

public class botServerWork : MonoBehaviour {
	private IBotServerWork botServerWorkInterface;
	
	bool flgOnlineMode;
	
	#region My private method
	
	/// <summary>
	/// With no interface set it returns false and leaves the mode flag unchanged.
	/// </summary>
	private bool StartGetBotToPlay(bool onlineMode) {
		if (this.botServerWorkInterface == null) {
			return false;
		}
		
		this.flgOnlineMode = onlineMode;
		
		if (this.flgOnlineMode) {
			// This is online mode
		}
		else {
			this.botServerWorkInterface.GetBotToPlay(true);
		}
		return true;
	}
	
	#endregion
	
	#region Original Unity method
	
	void Start () {
	}
	
	void Update () {
	}

	#endregion
}
