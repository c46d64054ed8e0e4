using UnityEngine;

/// <summary>
/// Keeps playerState and the game-over flag in step between both sides of a Photon room; only the
/// side whose turn it is sends changes.
/// </summary>
public class onlinePlayerState : Photon.MonoBehaviour {

	public GameObject onlineModeScript = null;
	public GameObject tools = null;
	
	internal int currentPlayerState = 0;
	internal int playerState = 0;
	internal bool currentShowGO = false;
	internal GameObject scripts;
	
	private GameObject unityNetworkHandler = null;
	
	private bool prevShowGOMenu = false;
	private int prevPlayerState = 0;

	void Start () 
	{
		currentShowGO = false;
		currentPlayerState = 0;
		
		if (onlineModeScript == null)
		{
			onlineModeScript = GameObject.Find("onlineModeScript");
		}
		
		// Seeding the previous values from the current ones means the first Update sends nothing
		// unless something changed after Start.
		prevPlayerState = onlineModeScript.GetComponent<onlineMode>().playerState;
		prevShowGOMenu = onlineModeScript.GetComponent<onlineMode>().showGOMenu;
		
		if (tools == null)
		{
			tools = GameObject.Find("tools");
		}
		
		scripts = GameObject.Find("scripts");
		
		if (unityNetworkHandler == null)
		{
			unityNetworkHandler = GameObject.Find("unityNetwork");
		}
		
		// Player1 opens the match holding the turn, so it sets playerState to Player1 at start.
		if (unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1)
		{
			onlineModeScript.GetComponent<onlineMode>().playerState = networkRoom.Side.Player1;
		}
	}
	
	void Update ()
	{
		// Only the side that owns the current state, or the one it was handed over from, broadcasts
		// it: state 1 belongs to Player1, state 2 to Player2. The receiver takes the values through
		// Send.
		if (((onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player1 || prevPlayerState == networkRoom.Side.Player1) && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1)
			|| ((onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player2 || prevPlayerState == networkRoom.Side.Player2) && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2))
		{
			if ((prevPlayerState != onlineModeScript.GetComponent<onlineMode>().playerState)
				|| (prevShowGOMenu != onlineModeScript.GetComponent<onlineMode>().showGOMenu))
			{
				prevPlayerState = onlineModeScript.GetComponent<onlineMode>().playerState;
				prevShowGOMenu = onlineModeScript.GetComponent<onlineMode>().showGOMenu;
				// OthersBuffered keeps the call on the server, so a rival who joins later still
				// receives the latest state.
				photonView.RPC("Send", PhotonTargets.OthersBuffered, 
				onlineModeScript.GetComponent<onlineMode>().showGOMenu, onlineModeScript.GetComponent<onlineMode>().playerState);				
			}
			
			// Once the game-over menu shows, this side sends what it queued and leaves Photon; the
			// call repeats every frame while showGOMenu stays true.
			if (onlineModeScript.GetComponent<onlineMode>().showGOMenu == true)
			{
				PhotonNetwork.SendOutgoingCommands();
				PhotonNetwork.Disconnect();
			}
		}
	}
	
	[PunRPC]
	void Send(bool receivedShowGO, int state)
	{
		// currentShowGO keeps a local copy of the received game-over flag.
		onlineModeScript.GetComponent<onlineMode>().showGOMenu = currentShowGO = receivedShowGO;
		onlineModeScript.GetComponent<onlineMode>().playerState = state;
	}
}
