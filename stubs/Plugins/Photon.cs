// Stand-in for Photon PUN (classic), written for this project. One client in this process and no
// server: connecting, joining and creating rooms succeed at once and their callbacks reach every
// script on the next frame. No other player ever joins, so JoinRandomRoom fails and a created room
// stays at one player. An RPC sent to All runs on this client; one sent to Others reaches nobody.
using System;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView {
			get { return GetComponent<PhotonView>(); }
		}
	}
}

public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
	All,
	Others,
	MasterClient,
	AllBuffered,
	OthersBuffered
}

public enum DisconnectCause
{
	ExceptionOnConnect,
	DisconnectByServerTimeout,
	DisconnectByClientTimeout
}

public struct PhotonMessageInfo
{
}

public class PhotonPlayer
{
	public int ID { get; private set; }

	internal PhotonPlayer(int id)
	{
		ID = id;
	}
}

public class PhotonStream
{
	public bool isWriting { get; private set; }

	public void Serialize(ref float value)
	{
	}

	public void Serialize(ref Vector3 obj)
	{
	}

	public void Serialize(ref Quaternion obj)
	{
	}
}

public class RoomInfo
{
	public bool open { get; set; }
	public int playerCount { get; internal set; }
	public string name { get; internal set; }
}

public class Room : RoomInfo
{
}

public class RoomOptions
{
	public byte maxPlayers { get; set; }
}

public class TypedLobby
{
}

public class PhotonView : Photon.MonoBehaviour
{
	internal int ownerId = PhotonNetwork.LocalPlayerId;

	public bool isMine {
		get { return ownerId == PhotonNetwork.LocalPlayerId; }
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered || target == PhotonTargets.MasterClient)
			EngineHost.SendMessage(gameObject, methodName, parameters ?? new object[0]);
	}

	public void RequestOwnership()
	{
		ownerId = PhotonNetwork.LocalPlayerId;
	}

	public void TransferOwnership(int newOwnerId)
	{
		ownerId = newOwnerId;
	}
}

public static class PhotonNetwork
{
	internal const int LocalPlayerId = 1;

	public static bool autoCleanUpPlayerObjects { get; set; }
	public static bool autoJoinLobby { get; set; } = true;
	public static bool automaticallySyncScene { get; set; }
	public static int sendRate { get; set; }
	public static int sendRateOnSerialize { get; set; }
	public static bool connected { get; private set; }
	public static bool insideLobby { get; private set; }
	public static Room room { get; private set; }

	/// <summary>Forgets the connection and the room (for a host or a test starting anew).</summary>
	public static void Reset()
	{
		connected = false;
		insideLobby = false;
		room = null;
		autoJoinLobby = true;
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		connected = true;
		EngineHost.NextFrame(() => {
			EngineHost.Broadcast("OnConnectedToMaster");
			if (autoJoinLobby && connected) {
				insideLobby = true;
				EngineHost.Broadcast("OnJoinedLobby");
			}
		});
		return true;
	}

	public static bool JoinRandomRoom()
	{
		if (!connected)
			return false;
		EngineHost.NextFrame(() => EngineHost.Broadcast("OnPhotonRandomJoinFailed"));
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!connected)
			return false;
		insideLobby = false;
		room = new Room { name = roomName, open = true, playerCount = 1 };
		EngineHost.NextFrame(() => {
			EngineHost.Broadcast("OnCreatedRoom");
			EngineHost.Broadcast("OnJoinedRoom");
		});
		return true;
	}

	public static bool LeaveRoom()
	{
		if (room == null)
			return false;
		room = null;
		EngineHost.NextFrame(() => EngineHost.Broadcast("OnLeftRoom"));
		return true;
	}

	/// <summary>RPCs here run when they are sent, so nothing waits to go out.</summary>
	public static void SendOutgoingCommands()
	{
	}

	public static void Disconnect()
	{
		if (!connected)
			return;
		connected = false;
		insideLobby = false;
		room = null;
		EngineHost.NextFrame(() => EngineHost.Broadcast("OnDisconnectedFromPhoton"));
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
	{
		GameObject prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null)
			throw new ArgumentException("PhotonNetwork.Instantiate: no resource " + prefabName);
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
		PhotonView view = go.GetComponent<PhotonView>();
		if (view != null)
			view.ownerId = LocalPlayerId;
		return go;
	}
}
