/*
 * Runs the client's whole network session as a state machine that advances once per frame. It
 * downloads a version string and a comma-separated server list over HTTP, checks the app version,
 * and tries each listed server over TCP on port 8080. After connecting it authenticates, fetches
 * parameters and then serves one request at a time. Each public Send method builds a packet
 * through Packet, starts an asynchronous send and switches state_ through the request's SEND_
 * value to WAIT_FOR_SERVER_ANSWER. Callbacks then chain send, receive, framing and decoding into
 * receivePacketsList, and Update consumes the answer. Credit changes, purchases and game
 * parameters are saved to EncryptedPlayerPrefs first and replayed whenever the ready state is
 * entered.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using System.Security.Cryptography;

/// <summary>
/// One component drives one connection. Unity calls Start once and then Update and LateUpdate every
/// frame; those two are the only places where timers advance. The asynchronous socket and web
/// callbacks run on other threads and assign state_ directly.
/// </summary>
public class ClientWork : MonoBehaviour {
	/// <summary>
	/// SEND_ values also act as request tags. Assigning one to state_ records it in
	/// lastRequestState_, and WAIT_FOR_SERVER_ANSWER and INTERNET_ERROR branch on that tag later.
	/// Update has no case for most SEND_ values, so if one were left as the current state, the
	/// default branch would turn it into INTERNAL_ERROR.
	/// </summary>
	public enum ClientWorkState {
		START_READ_SERVER_ADDRESS_FROM_URL,
		WAIT_TO_SERVER_ADDRESS_FROM_URL,
		CHECK_PROGRAM_VERSION_SERVER,                // получили версию, нужно сравнить на будует ли обновления
		READY_TO_CONNECT_WITH_SERVER,                // готовы подключиться для отправки запросов
		TRY_CONNECT_TO_SERVER,
		WAIT_TO_CONNECT_TO_SERVER,
		NEED_TO_UPDATE_ERROR,						 // нужно обновить игру до последней версии 
		TRY_CONNECT_TO_SERVER_ERROR,
		SEND_AUTH_DATA_TO_SERVER,
		SEND_GET_WHEEL_LIST_WIN_TO_SERVER,
		SEND_GET_PARAMS_TO_SERVER,
		SEND_ROTATE_WHEEL_WIN_TO_SERVER,
		SEND_SUB_CREDITS_BUY_SAVE_TOWER_TO_SERVER,
		SEND_SUB_CREDITS_BET_ON_GAME,
		SEND_ADD_CREDITS_WIN_ON_GAME,
		SEND_LOSE_ON_GAME,
		SEND_USER_LEAVE_REVIEW,
		SEND_GET_RATING_TABLE,
		SEND_SET_PARAMS_TO_SERVER,
		SEND_PURCHASE_TO_SERVER,
		SEND_GET_BETS_TABLE,
		SEND_GET_SERVER_PARAMS,
		SEND_GET_BOT_OPPONENT,
		SEND_GET_BOT_MOVE,
		SEND_GET_BOT_AND_OPPONENT_STONES,
		SEND_GET_PLACED_STONES,
		SEND_GET_BOT_BIGGEST_PLACE,
		SEND_BOT_CHOOSED_STONE,

		WAIT_FOR_SERVER_ANSWER,
		READY_TO_WORK_WITH_SERVER,
		RECCONECTING_TO_SERVER,
		GET_SERVER_ADDRESS_ERROR,
		WAIT_DISCONNECT_FOR_INTERNET_ERROR,
		INTERNET_ERROR,
		INTERNAL_ERROR
	};
	/// <summary>
	/// Only zero is named. The auth answer handling treats any non-zero server error byte as a
	/// failed login and reconnects into INTERNET_ERROR.
	/// </summary>
	public enum EServerError : byte {
		NO_ERROR = 0
	};
	/// <summary>
	/// Result reported to a caller through ClientOperation.state. It starts at PROCESSING and
	/// Update sets SUCCESS or FAIL exactly once.
	/// </summary>
	public enum EOperationState {
		PROCESSING,
		SUCCESS,
		FAIL
	};
	/// <summary>
	/// Status handle owned by the caller for one request. A Send method stores the reference in
	/// currentOperation, and Update later writes SUCCESS plus serverError, or FAIL. It does so only
	/// while the handle's type still equals lastRequestState_. A newer request replaces the stored
	/// reference, after which nothing updates the older handle.
	/// </summary>
	public class ClientOperation {
		public uint id;
		public ClientWorkState type;
		public EOperationState state;
		public byte serverError;

		public ClientOperation() {
		}
	};
	/// <summary>
	/// Version parsed from the first field of the downloaded list. Zero means it was not read or
	/// could not be parsed, and WebRead treats that as a failed download.
	/// </summary>
	private int webProgramVersion;
	/// <summary>
	/// Index into serversList of the address being tried. It may step past the end;
	/// TRY_CONNECT_TO_SERVER reads that as "every address failed in this round".
	/// </summary>
	private int currentServerIDToConnect;
	public const int receiveBufferSize = 5*1024;
	public const int sendBufferSize = 1024;
	/// <summary>
	/// Holds address strings. It is filled from the web list, or with the single saved last
	/// address, or with one test address by SetServerForTest.
	/// </summary>
	private ArrayList serversList = new ArrayList();
	/// <summary>
	/// Decoded answers are added by the receive callback thread and drained by Update on the main
	/// thread, so every access locks this list.
	/// </summary>
	private ArrayList receivePacketsList = new ArrayList();
	private string serverAddress = String.Empty;
	private Socket clientSocket;
	/// <summary>
	/// Raw chunk buffer. The HTTP list download reads into it, and later every TCP receive uses it
	/// too.
	/// </summary>
	private byte[] receiveBuffer = new byte[receiveBufferSize];
	/// <summary>
	/// Collects the bytes found between the begin and end marker bytes.
	/// currEndReceiveBufferReadBytes is its fill level and is capped at receiveBufferSize.
	/// </summary>
	private byte[] endReceiveBuffer = new byte[receiveBufferSize];
	private int currEndReceiveBufferReadBytes;
	/// <summary>
	/// Framing flag kept across receive callbacks, so a packet split over several chunks continues
	/// after its begin marker instead of searching again.
	/// </summary>
	private bool flgFoundBeginPacket;
	/// <summary>
	/// Every Packet.Create* call receives prepareBuffer and sendBuffer; the size it returns says
	/// how many bytes of sendBuffer make up the packet.
	/// </summary>
	private byte[] prepareBuffer = new byte[sendBufferSize];
	private byte[] sendBuffer = new byte[sendBufferSize];
	/// <summary>
	/// Copy of the last packet sent. Resends need it because sendBuffer is overwritten by the next
	/// Create* call.
	/// </summary>
	private byte[] lastSendBuffer = new byte[sendBufferSize];
	private int currLastSendBufferBytes;
	/// <summary>
	/// Builds and parses packets and owns the UserParams exposed as user. All local changes to
	/// coins, flags, tables and bot data are made on packet_.user.
	/// </summary>
	private Packet packet_ = new Packet();
	public string serverListURL = "http://stonetower.example/work/stonetower/getParamsString.php";
	private WebRequest wreq;
	private Stream responseStream;
	/// <summary>
	/// Text of the HTTP response, gathered chunk by chunk. START_READ_SERVER_ADDRESS_FROM_URL
	/// creates a fresh builder for every download.
	/// </summary>
	private StringBuilder RequestData;
	private Decoder StreamDecode = Encoding.UTF8.GetDecoder();
	/// <summary>
	/// Amount of the last credit change sent; PrepareConnectToServer resets it to zero.
	/// </summary>
	private uint addValue;
	/// <summary>
	/// With 2, a request is sent once and resent at most twice. The next failure marks the
	/// operation FAIL and rebuilds the connection.
	/// </summary>
	private const uint MAX_TRIES_TO_RESEND_PACKET = 2;
	/// <summary>
	/// Number of full passes over serversList before the connect loop ends in INTERNET_ERROR.
	/// </summary>
	private const uint MAX_TRIES_TO_CONNECT_TO_SERVER = 3;
	/// <summary>
	/// Seconds to wait for most answers. The params and rating-table answers are given 20 seconds
	/// instead.
	/// </summary>
	private const float WAIT_USUAL_TIME = 10.0f;
	/// <summary>
	/// Error byte from the last decoded answer. Zero means success; it is copied into a pending
	/// ClientOperation on success.
	/// </summary>
	public byte lastServerError;
	private uint tryResendLastPacketCount;
	private int triesToConnectToServer;
	/// <summary>
	/// One timer in seconds, shared by several states. The state_ setter resets it on entering a
	/// waiting, error or ready state. While ready, LateUpdate uses it as the keep-alive interval.
	/// </summary>
	private float waitTime;
	private uint currentPacketNum;
	/// <summary>
	/// Static, so every instance shares it. SendAddCreditsGameWin flips it on each call.
	/// </summary>
	static private bool flgCanSend = true;
	/// <summary>
	/// Time of the last keep-alive byte. prepareToShowShop uses it to limit checks to one every 5
	/// seconds.
	/// </summary>
	private DateTime lastSendCheckByteDateTime = DateTime.MinValue;
	/// <summary>
	/// State that PrepareConnectToServer enters once the old socket has been released.
	/// </summary>
	private ClientWorkState stateAfterReconnect = ClientWorkState.TRY_CONNECT_TO_SERVER;
	/// <summary>
	/// The single byte sent as a keep-alive probe by SendCheckByte.
	/// </summary>
	private byte [] checkBytes = { (byte)'#' };
	/// <summary>
	/// Most recent bot answer. Any of the five bot-related requests fills it.
	/// </summary>
	public Packet.GetBotMoveAnswer lastServerBotAnswer;
	/// <summary>
	/// Most recent request or connection step entered. It survives the move to
	/// WAIT_FOR_SERVER_ANSWER or INTERNET_ERROR, so those states know which step was in progress.
	/// </summary>
	private ClientWorkState lastRequestState_;
	private ClientWorkState currentState_;
	/// <summary>
	/// Handle of the request in flight, or null. Only requests that take a ClientOperation set it.
	/// </summary>
	private ClientOperation currentOperation;

    /// <summary>
    /// Native export that returns a pointer to an ANSI UUID string. If the library or entry point
    /// is absent, the call throws; Start catches that and falls back to a fixed id.
    /// </summary>
    [DllImport("helper_my_javabridge")]
    private static extern IntPtr getDeviceUUID();

	/// <summary>
	/// Live user data held by packet_, so changes made by callers or by answer handling are visible
	/// to both.
	/// </summary>
	public UserParams user {
		get {
			return packet_.user;
		}
	}
	/// <summary>
	/// Exposes the last recorded request or connection step as its integer enum value.
	/// </summary>
	public int lastCommand {
		get {
			return (int)lastRequestState_;
		}
	}
	/// <summary>
	/// Every state change goes through this setter. It runs the entry actions of the new state
	/// before storing it, so assigning the same value twice repeats those actions.
	/// </summary>
	private ClientWorkState state_ {
		get {
			return currentState_;
		}
		set {
			switch (value) {
				case ClientWorkState.START_READ_SERVER_ADDRESS_FROM_URL:
				case ClientWorkState.TRY_CONNECT_TO_SERVER:
				case ClientWorkState.SEND_AUTH_DATA_TO_SERVER:
				case ClientWorkState.SEND_GET_WHEEL_LIST_WIN_TO_SERVER:
				case ClientWorkState.SEND_GET_PARAMS_TO_SERVER:
				case ClientWorkState.SEND_ROTATE_WHEEL_WIN_TO_SERVER:
				case ClientWorkState.SEND_SUB_CREDITS_BUY_SAVE_TOWER_TO_SERVER:
				case ClientWorkState.SEND_SUB_CREDITS_BET_ON_GAME:
				case ClientWorkState.SEND_ADD_CREDITS_WIN_ON_GAME:
				case ClientWorkState.SEND_LOSE_ON_GAME:
				case ClientWorkState.SEND_USER_LEAVE_REVIEW:
				case ClientWorkState.SEND_GET_RATING_TABLE:
				case ClientWorkState.SEND_SET_PARAMS_TO_SERVER:
				case ClientWorkState.SEND_PURCHASE_TO_SERVER:
				case ClientWorkState.SEND_GET_BETS_TABLE:
				case ClientWorkState.SEND_GET_SERVER_PARAMS:
				case ClientWorkState.SEND_GET_BOT_OPPONENT:
				case ClientWorkState.SEND_GET_BOT_MOVE:
				case ClientWorkState.SEND_GET_BOT_AND_OPPONENT_STONES:
				case ClientWorkState.SEND_GET_PLACED_STONES:
				case ClientWorkState.SEND_GET_BOT_BIGGEST_PLACE:
				case ClientWorkState.SEND_BOT_CHOOSED_STONE:
					// Records the request so that later branches can act on it after the state has
					// moved on.
					lastRequestState_ = value;
					break;
				// Start of a fresh connection round: first address, no passes counted, timer at
				// zero.
				case ClientWorkState.READY_TO_CONNECT_WITH_SERVER:
					waitTime = 0;
					triesToConnectToServer = 0;
					currentServerIDToConnect = 0;
					break;
				// Waiting and error states all measure their own timeout from zero.
				case ClientWorkState.WAIT_TO_SERVER_ADDRESS_FROM_URL:
				case ClientWorkState.WAIT_TO_CONNECT_TO_SERVER:
				case ClientWorkState.WAIT_FOR_SERVER_ANSWER:
				case ClientWorkState.INTERNAL_ERROR:
					waitTime = 0;
					break;
				// The teardown finishes asynchronously. Update's INTERNET_ERROR branch does
				// nothing until clientSocket has been set to null.
				case ClientWorkState.INTERNET_ERROR:
					waitTime = 0;
					DisconnectForInternetError();
					break;
				case ClientWorkState.READY_TO_WORK_WITH_SERVER:
					waitTime = 0;
					// Stored before the replays because each replay checks
					// IsReadyToWorkWithServer, which reads state_ and would otherwise still see
					// the previous state.
					currentState_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
					// сначала отправляем сохраненные, но не отправленные на сервер данные
					if (CheckAndSendTypeRequest()) {
						return;
					}
					if (CheckAndSendPurchaseRequest()) {
						return;
					}
					if (CheckAndSendParamsRequest()) {
						return;
					}
					// Reached only when nothing was pending. From here on a saved wheel-only
					// record of type 255 is no longer replayed.
					Packet.programFirstStart = false;
					break;
			}
			currentState_ = value;
		}
	}
	/// <summary>
	/// True when the last recorded request was a bet, even after its answer arrived, until another
	/// request replaces it.
	/// </summary>
	public bool IsLastOperationBet() {
		if (lastRequestState_ == ClientWorkState.SEND_SUB_CREDITS_BET_ON_GAME) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Gate checked by every public Send method. It needs the ready state and a connected socket,
	/// so a request issued while another is in flight returns false at once.
	/// </summary>
	public bool IsReadyToWorkWithServer() {
		if (state_ == ClientWorkState.READY_TO_WORK_WITH_SERVER && clientSocket != null && clientSocket.Connected) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Reports only the socket and ignores the state machine, so it can be true during
	/// authentication or while waiting for an answer.
	/// </summary>
	public bool IsConnectedToServer() {
		if (clientSocket != null && clientSocket.Connected) {
			return true;
		}
		return false;
	}
	public bool IsInternetErrorNow() {
		return state_ == ClientWorkState.INTERNET_ERROR;
	}
    /// <summary>
    /// Converts the native string pointer into a managed string. Any exception from the native call
    /// propagates to Start.
    /// </summary>
    private static string DeviceUUID()
    {
        // -- call c DLL
        IntPtr ptr = getDeviceUUID();

        string smaller = Marshal.PtrToStringAnsi(ptr);
        return smaller;
    }

	/// <summary>
	/// IPAddress.TryParse accepts only literal addresses, so any host name in the downloaded list
	/// is dropped.
	/// </summary>
	private static bool CheckIPAddress(string ipAddressStr) {
		IPAddress ip;
    	bool isValid = IPAddress.TryParse(ipAddressStr, out ip);
		return isValid;
	}
	/// <summary>
	/// Runs on a thread-pool thread once response headers arrive and starts the first body read
	/// into receiveBuffer. Any failure goes straight to GET_SERVER_ADDRESS_ERROR, which falls back
	/// to the saved last address.
	/// </summary>
	private static void WebRespCallback(IAsyncResult ar) {
		ClientWork cl = (ClientWork)ar.AsyncState;
		try {
			WebResponse resp = cl.wreq.EndGetResponse(ar);
			cl.responseStream = resp.GetResponseStream();
			IAsyncResult asyncResult = cl.responseStream.BeginRead(cl.receiveBuffer, 0, cl.receiveBuffer.Length, new AsyncCallback(WebReadCallBack), cl);
		} catch (WebException e) {
			cl.state_ = ClientWorkState.GET_SERVER_ADDRESS_ERROR;
		} catch {
			Debug.Log("WebRespCallback Unknown Exception raised!");
			cl.state_ = ClientWorkState.GET_SERVER_ADDRESS_ERROR;
		}
	}
	/// <summary>
	/// Static trampoline. The instance travels in AsyncState because the callback itself is static.
	/// </summary>
	private static void WebReadCallBack( IAsyncResult asyncResult ) {
		ClientWork cl = (ClientWork)asyncResult.AsyncState;
		cl.WebRead(asyncResult);
	}
	/// <summary>
	/// Replaces the server list with one address and restarts the connection round; the caller
	/// still triggers the attempt.
	/// </summary>
	public void SetServerForTest(string serverAddr) {
		this.currentServerIDToConnect = 0;
		serversList.Clear();
		serversList.Add(serverAddr);
		state_ = ClientWorkState.READY_TO_CONNECT_WITH_SERVER;
	}
	/// <summary>
	/// Blocking connect for tests. It does nothing if a socket already exists, and it leaves state_
	/// unchanged, so authentication does not start by itself.
	/// </summary>
	public void TestOnlyConnect(string serverAddr) {
		if (clientSocket != null) {
			return;
		}
		// устанавливаем удаленную точку для сокета
		IPAddress ipAddr = System.Net.IPAddress.Parse(serverAddr);
		IPEndPoint ipEndPoint = new System.Net.IPEndPoint(ipAddr, 8080);
		// создаем сокет Tcp/Ip
		clientSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		clientSocket.SendTimeout = 10*1000;
		clientSocket.ReceiveTimeout = 15*1000;
		clientSocket.Connect(ipEndPoint);
	}
	/// <summary>
	/// Lets tests drive one state-machine step without Unity's frame loop.
	/// </summary>
	public void TestUpdate() {
		Update();
	}
	/// <summary>
	/// Handles one body chunk. A positive count appends the bytes and chains another BeginRead; a
	/// count of zero means the body ended, and the collected text is parsed.
	/// </summary>
	private void WebRead(IAsyncResult asyncResult) {
		try {
			int bytesRead = responseStream.EndRead(asyncResult);
			if (bytesRead > 0) {
				Char[] chars = new Char[receiveBufferSize];
				int len = StreamDecode.GetChars(receiveBuffer, 0, bytesRead, chars, 0);
				if(len > 0) {
					String outStr = new String(chars, 0, len);
					RequestData.Append(Encoding.ASCII.GetString(receiveBuffer, 0, bytesRead));
					IAsyncResult asynRes = responseStream.BeginRead(receiveBuffer, 0, receiveBuffer.Length, new AsyncCallback(WebReadCallBack), this);
				}
			} else {
				responseStream.Close();
				// The whole response must be 10 to 128 characters long. Anything else, including
				// an empty body, is treated as a failed download.
				if (RequestData.Length < 10 || RequestData.Length > 128) {
					throw new Exception();
				}
				// The first field is a version string and the rest are addresses. For a body split
				// into three fields, field 0 sets webProgramVersion, and fields 1 and 2 are
				// trimmed and kept only if they parse as IP addresses.
				string [] retStrings = RequestData.ToString().Split(new Char[] { ',' } );
				if (retStrings.Length < 2) {
					throw new Exception();
				}
				webProgramVersion = Packet.GetProgramVersionFromString(retStrings[0]);
				for (int i=1; i<retStrings.Length; i++ ) {
					string serverIPStr = retStrings[i].Trim();
					if (CheckIPAddress(serverIPStr)) {
						serversList.Add(serverIPStr);
					}
				}
				// A zero version or an empty address list both fail. The version is cleared so
				// CHECK_PROGRAM_VERSION_SERVER never runs on a partial result.
				if (webProgramVersion == 0 || serversList.Count == 0) {
					webProgramVersion = 0;
					throw new Exception();
				}
				// Set from the callback thread; the next Update performs the version comparison.
				state_ = ClientWorkState.CHECK_PROGRAM_VERSION_SERVER;
			}
		} catch (WebException e) {
			state_ = ClientWorkState.GET_SERVER_ADDRESS_ERROR;
		} catch {
			state_ = ClientWorkState.GET_SERVER_ADDRESS_ERROR;
		}
	}
	// соединились / не соединились с сервером
	private void ConnectWithServer(bool connected) {
		// Ignores late results once the state has left WAIT_TO_CONNECT_TO_SERVER or the socket was
		// dropped. A connect that completes after the 15-second timeout therefore cannot restart
		// authentication.
		if (state_ != ClientWorkState.WAIT_TO_CONNECT_TO_SERVER || clientSocket == null) {
			return;
		}
		if (connected) {
			state_ = ClientWorkState.SEND_AUTH_DATA_TO_SERVER;
		} else {
			state_ = ClientWorkState.TRY_CONNECT_TO_SERVER_ERROR;
		}
	}

	/// <summary>
	/// Builds the 16-byte client id that authentication sends. If the native lookup throws, a fixed
	/// id string is used instead: one in the editor and another elsewhere.
	/// </summary>
	private void Start() {
		string deviceUUID = string.Empty;
		try {
            deviceUUID = DeviceUUID();
		} catch {
            if (Application.isEditor)
            {
                deviceUUID = "5e7bf3ee-403b-4e69-9203-ccf6ad60301d";
            }
            else
            {
                deviceUUID = "ace301fb-ff1b-4e56-91b9-2e2a612a6699";
            }
		}
		// Guid.ToByteArray stores the first three fields, of 4, 2 and 2 bytes, little-endian. The
		// swaps below reverse each field, so the bytes follow the order of the hex digits in the
		// text form.
		System.Guid deviceGUID = new Guid(deviceUUID);
		byte[] deviceGuidBytes = deviceGUID.ToByteArray();
		// первые три поля GUID переводим в порядок байт big-endian
		byte tmpByte = 0;
		tmpByte = deviceGuidBytes[0];
		deviceGuidBytes[0] = deviceGuidBytes[3];
		deviceGuidBytes[3] = tmpByte;
		tmpByte = deviceGuidBytes[1];
		deviceGuidBytes[1] = deviceGuidBytes[2];
		deviceGuidBytes[2] = tmpByte;
		tmpByte = deviceGuidBytes[4];
		deviceGuidBytes[4] = deviceGuidBytes[5];
		deviceGuidBytes[5] = tmpByte;
		tmpByte = deviceGuidBytes[6];
		deviceGuidBytes[6] = deviceGuidBytes[7];
		deviceGuidBytes[7] = tmpByte;

		packet_.user.clientUUID = deviceGuidBytes;
	}
	/// <summary>
	/// Saves one pending credit change under key "Type" as
	/// ticks_type_value_creditsAfter_opponentID_opponentNet_userID. For example, a wheel win of 50
	/// at a balance of 100 is stored with type 0, value 50 and creditsAfter 150. Only one record
	/// exists at a time, so a newer change overwrites one that is still unanswered.
	/// </summary>
	private bool SaveChangeCreditsType(int type, uint value, uint creditsAfter, uint OpponentUserID, byte OpponentSocialNetType) {
		string saveStr = String.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}", DateTime.Now.Ticks, type, value, creditsAfter, OpponentUserID, OpponentSocialNetType, packet_.user.userID);
		EncryptedPlayerPrefs.SetString("Type", saveStr);
		return true;
	}
	/// <summary>
	/// Parses the "Type" record. Any missing or non-numeric field returns false and leaves every
	/// ref argument untouched. The tick field is checked only for being a number and is otherwise
	/// unused.
	/// </summary>
	private bool LoadChangeCreditsType(ref int type, ref uint value, ref uint creditsAfter, ref uint OpponentUserID, ref byte OpponentSocialNetType, ref uint userID) {
		if (!EncryptedPlayerPrefs.HasKey("Type")) {
			return false;
		}
		string fromSaveStr = EncryptedPlayerPrefs.GetString("Type", String.Empty);
		if (fromSaveStr == String.Empty) {
			return false;
		}
		string[] retStrings = fromSaveStr.Split(new Char[] { '_' });
		// Extra fields beyond seven are ignored.
		if(retStrings == null || retStrings.Length < 7) {
			return false;
		}
		long tmpVal = 0;
		if (!long.TryParse(retStrings[0], out tmpVal)) {
			return false;
		}
		int retType = 0;
		if (!int.TryParse(retStrings[1], out retType)) {
			return false;
		}
		uint retVal = 0;
		if (!uint.TryParse(retStrings[2], out retVal)) {
			return false;
		}
		uint retCreds = 0;
		if (!uint.TryParse(retStrings[3], out retCreds)) {
			return false;
		}
		uint retOpponentUserID = 0;
		if (!uint.TryParse(retStrings[4], out retOpponentUserID)) {
			return false;
		}
		byte retOpponentSocialNetType = 0;
		if (!byte.TryParse(retStrings[5], out retOpponentSocialNetType)) {
			return false;
		}
		uint savedUserID = 0;
		if (!uint.TryParse(retStrings[6], out savedUserID)) {
			return false;
		}

		type = retType;
		value = retVal;
		creditsAfter = retCreds;
		OpponentUserID = retOpponentUserID;
		OpponentSocialNetType = retOpponentSocialNetType;
		userID = savedUserID;

		return true;
	}
	/// <summary>
	/// Called when the server acknowledges a credit change, or when a saved record no longer
	/// matches the balance.
	/// </summary>
	private void DeleteChangeCreditsType() {
		if (EncryptedPlayerPrefs.HasKey("Type")) {
			EncryptedPlayerPrefs.DeleteKey("Type");
		}
	}
	/// <summary>
	/// Only switches state. On the next frame, Update's SEND_GET_WHEEL_LIST_WIN_TO_SERVER branch
	/// builds and sends the packet.
	/// </summary>
	public bool StartLoadWheelWinsListFromServer() {
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		state_ = ClientWorkState.SEND_GET_WHEEL_LIST_WIN_TO_SERVER;
		return true;
	}
	/// <summary>
	/// Stores a wheel win as type 255 without sending it and without touching local coins. Replay
	/// happens only while Packet.programFirstStart is set.
	/// </summary>
	public bool SaveWheelRotateAfterStart(uint winVal) {
		uint creditsAfter = packet_.user.CoinsNum + winVal;
		return SaveChangeCreditsType(255, winVal, creditsAfter, 0, 0);
	}
	/// <summary>
	/// Saves the change first, then raises local coins even when offline; the saved record later
	/// reconciles the balance with the server. Example: at 100 coins with winVal 30, creditsAfter
	/// 130 is saved and the local balance becomes 130.
	/// </summary>
	public bool SendRotateWheelWin(uint winVal) {
		uint creditsAfter = packet_.user.CoinsNum + winVal;
		SaveChangeCreditsType(0, winVal, creditsAfter, 0, 0);
		if (!IsReadyToWorkWithServer()) {
            packet_.user.CoinsNum = creditsAfter; // фиктивно прибавили, в случае ошибки не добивили!
			return false;
		}
		// Remembered for the whole request; the pending record, not this field, is what replays
		// it.
		addValue = winVal;
		int nSize = packet_.CreateRotateWheelOfFortuneCommand(addValue, Packet.EChangeCreditsCommandType.WHEEL_OF_FORTUNE_CHANGE_CREDITS_TYPE, 0, 0, prepareBuffer, sendBuffer);
        packet_.user.CoinsNum = creditsAfter;
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		// The SEND_ value is set only to record the request type; the next line moves straight to
		// waiting.
		state_ = ClientWorkState.SEND_ROTATE_WHEEL_WIN_TO_SERVER;
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
		return true;
	}
	/// <summary>
	/// Works like SendRotateWheelWin, but with type 5 and a subtraction.
	/// </summary>
	public bool SendSubCreditsToSaveTower(uint subVal) {
		// Refuses when the balance is below subVal, so creditsAfter cannot wrap below zero.
		if (packet_.user.CoinsNum < subVal) {
			return false;
		}
		uint creditsAfter = packet_.user.CoinsNum - subVal;
		SaveChangeCreditsType(5, subVal, creditsAfter, 0, 0);
		if (!IsReadyToWorkWithServer()) {
            packet_.user.CoinsNum = creditsAfter; // фиктивно прибавили, в случае ошибки не добивили!
			return false;
		}
		state_ = ClientWorkState.SEND_SUB_CREDITS_BUY_SAVE_TOWER_TO_SERVER;
		addValue = subVal;
		int nSize = packet_.CreateRotateWheelOfFortuneCommand(addValue, Packet.EChangeCreditsCommandType.SUB_CREDITS_BUY_SAVE_TOWER, 0, 0, prepareBuffer, sendBuffer);
        packet_.user.CoinsNum = creditsAfter;
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
		return true;
	}
	/// <summary>
	/// Unlike the other credit changes, a bet is not saved for replay and does not change local
	/// coins here. It fails outright when offline, and its outcome is reported only through
	/// operation.
	/// </summary>
	public bool SendSubCreditsGameBet(uint subVal, uint OpponentUserID, byte OpponentSocialNetType, ref ClientOperation operation) {
		if (packet_.user.CoinsNum < subVal) {
			return false;
		}
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		uint creditsAfter = packet_.user.CoinsNum - subVal;
		addValue = subVal;
		int nSize = packet_.CreateRotateWheelOfFortuneCommand(addValue, Packet.EChangeCreditsCommandType.BET_ON_GAME_CHANGE_CREDITS_TYPE, OpponentUserID, OpponentSocialNetType, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_SUB_CREDITS_BET_ON_GAME;
		// Only the reference is stored. The caller keeps its own variable and polls its state
		// field.
		currentOperation = operation;
		if (currentOperation != null) {
			currentOperation.type = ClientWorkState.SEND_SUB_CREDITS_BET_ON_GAME;
			currentOperation.state = EOperationState.PROCESSING;
		}
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;

		return true;
	}
	/// <summary>
	/// The answer's records replace user.betsTableList when they arrive.
	/// </summary>
	public bool SendGetGameBetsTable(ref ClientOperation operation) {
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		int nSize = packet_.CreateGetBetsCommandToSend(prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_GET_BETS_TABLE;
		currentOperation = operation;
		if (currentOperation != null) {
			currentOperation.type = ClientWorkState.SEND_GET_BETS_TABLE;
			currentOperation.state = EOperationState.PROCESSING;
		}
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;

		return true;
	}

	/// <summary>
	/// The answer is stored in user.botAnswer.
	/// </summary>
	public bool SendGetBotOpponent(uint betSum, ref ClientOperation operation) {
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		int nSize = packet_.CreateGetBotOpponentToSend(betSum, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_GET_BOT_OPPONENT;
		currentOperation = operation;
		if (currentOperation != null) {
			currentOperation.type = ClientWorkState.SEND_GET_BOT_OPPONENT;
			currentOperation.state = EOperationState.PROCESSING;
		}
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;

		return true;
	}
	/// <summary>
	/// The five bot-related requests all expect a GetBotMoveAnswer, which ends up in
	/// lastServerBotAnswer.
	/// </summary>
	public bool SendGetBotMove(bool botMoveFlg, byte placedStonesNum, byte stateNum, byte messageID, byte receivedCommands, ref ClientOperation operation) {
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		int nSize = packet_.CreateGetBotMove(botMoveFlg, placedStonesNum, stateNum, messageID, receivedCommands, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_GET_BOT_MOVE;
		currentOperation = operation;
		if (currentOperation != null) {
			currentOperation.type = ClientWorkState.SEND_GET_BOT_MOVE;
			currentOperation.state = EOperationState.PROCESSING;
		}
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;

		return true;
	}
	/// <summary>
	/// Packet encodes both stone arrays; the answer arrives as a bot move.
	/// </summary>
	public bool SendGetBotAndOpponentStones(byte [] botStones, byte [] opponentStones, ref ClientOperation operation) {
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		int nSize = packet_.CreateGetBotAndOpponentStones(botStones, opponentStones, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_GET_BOT_AND_OPPONENT_STONES;
		currentOperation = operation;
		if (currentOperation != null) {
			currentOperation.type = ClientWorkState.SEND_GET_BOT_AND_OPPONENT_STONES;
			currentOperation.state = EOperationState.PROCESSING;
		}
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;

		return true;
	}
	/// <summary>
	/// Packet encodes the placed stones from the game objects.
	/// </summary>
	public bool SendGetPlacedStones(GameObject[] placedStones, ref ClientOperation operation) {
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		int nSize = packet_.CreateGetPlacedStones(placedStones, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_GET_PLACED_STONES;
		currentOperation = operation;
		if (currentOperation != null) {
			currentOperation.type = ClientWorkState.SEND_GET_PLACED_STONES;
			currentOperation.state = EOperationState.PROCESSING;
		}
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;

		return true;
	}
	/// <summary>
	/// The answer arrives as a bot move.
	/// </summary>
	public bool SendGetBotBiggestPlace(byte stoneID, float worldCenterOfMassX, float worldCenterOfMassY, float mass, float angle, float lengthX, ref ClientOperation operation) {
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		int nSize = packet_.CreateGetBotBiggestPlace(stoneID, worldCenterOfMassX, worldCenterOfMassY, mass, angle, lengthX, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_GET_BOT_BIGGEST_PLACE;
		currentOperation = operation;
		if (currentOperation != null) {
			currentOperation.type = ClientWorkState.SEND_GET_BOT_BIGGEST_PLACE;
			currentOperation.state = EOperationState.PROCESSING;
		}
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;

		return true;
	}
	/// <summary>
	/// The answer arrives as a bot move.
	/// </summary>
	public bool SendBotChoosedStone(byte stoneID, float angle, float targetX, float targetY,  ref ClientOperation operation) {
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		int nSize = packet_.CreateBotChoosedStone(stoneID, angle, targetX, targetY, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_BOT_CHOOSED_STONE;
		currentOperation = operation;
		if (currentOperation != null) {
			currentOperation.type = ClientWorkState.SEND_BOT_CHOOSED_STONE;
			currentOperation.state = EOperationState.PROCESSING;
		}
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;

		return true;
	}
	/// <summary>
	/// Saves the win as type 2 before the connectivity check, so an offline win is replayed later.
	/// Local coins change only once the packet has been built.
	/// </summary>
	public bool SendAddCreditsGameWin(uint winVal, uint OpponentUserID, byte OpponentSocialNetType) {
		uint creditsAfter = packet_.user.CoinsNum + winVal;
		SaveChangeCreditsType(2, winVal, creditsAfter, OpponentUserID, OpponentSocialNetType);
        // flgCanSend starts true, so the first call flips it to false and also issues a bets-table
        // request. The second call does not, the third does, and so on alternately.
        flgCanSend = !flgCanSend;
        if (!flgCanSend)
        {
            ClientWork.ClientOperation betsTableOperation = null;
            this.SendGetGameBetsTable(ref betsTableOperation);
        }
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		addValue = winVal;
		int nSize = packet_.CreateRotateWheelOfFortuneCommand(addValue, Packet.EChangeCreditsCommandType.WIN_ON_GAME_CHANGE_CREDITS_TYPE, OpponentUserID, OpponentSocialNetType, prepareBuffer, sendBuffer);
        packet_.user.CoinsNum = creditsAfter;
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_ADD_CREDITS_WIN_ON_GAME;
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
		return true;
	}
	/// <summary>
	/// A loss is stored as type 3 with value 0 and the current balance as creditsAfter, so replay
	/// requires the balance to be unchanged.
	/// </summary>
	public bool SaveLose(uint OpponentUserID, byte OpponentSocialNetType) {
		return SaveChangeCreditsType(3, 0, packet_.user.CoinsNum, OpponentUserID, OpponentSocialNetType);
	}
	/// <summary>
	/// Reuses the credit-change command with an amount of zero.
	/// </summary>
	public bool SendLose(uint OpponentUserID, byte OpponentSocialNetType) {
		SaveLose(OpponentUserID, OpponentSocialNetType);
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		addValue = 0;
		int nSize = packet_.CreateRotateWheelOfFortuneCommand(addValue, Packet.EChangeCreditsCommandType.LOSE_ON_GAME_CHANGE_CREDITS_TYPE, OpponentUserID, OpponentSocialNetType, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_LOSE_ON_GAME;
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
		return true;
	}
	/// <summary>
	/// Sets game flag bit 1 locally, then handles the reward like a wheel win, saved as type 6. The
	/// request is tagged SEND_ADD_CREDITS_WIN_ON_GAME so it shares the credit-change answer
	/// handling.
	/// </summary>
	public bool SendReview(uint winVal) {
        packet_.user.GameFlags |= 2;  //STATE_FLAG_GAVE_REVIEW  = 0x0002		

		uint creditsAfter = packet_.user.CoinsNum + winVal;
		SaveChangeCreditsType(6, winVal, creditsAfter, 0, 0);
		if (!IsReadyToWorkWithServer()) {
            packet_.user.CoinsNum = creditsAfter; // фиктивно прибавили, в случае ошибки не добивили!
			return false;
		}
		addValue = winVal;
		int nSize = packet_.CreateRotateWheelOfFortuneCommand( addValue, Packet.EChangeCreditsCommandType.ADD_CREDITS_FOR_REVIEW, 0, 0, prepareBuffer, sendBuffer);
        packet_.user.CoinsNum = creditsAfter;
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_ADD_CREDITS_WIN_ON_GAME;
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
		return true;
	}
    /// <summary>
    /// Saves pending parameters under key "Params" as ticks_maxTower_gameFlags_userID.
    /// </summary>
    private bool SaveGameParams(ushort maxTower, ushort gameFlags) {
		string saveStr = String.Format("{0}_{1}_{2}_{3}", DateTime.Now.Ticks, maxTower, gameFlags, packet_.user.userID);
		EncryptedPlayerPrefs.SetString("Params", saveStr);
		return true;
	}
	/// <summary>
	/// Parses the "Params" record. Any bad field returns false and leaves the ref arguments
	/// unchanged.
	/// </summary>
	private bool LoadGameParams(ref ushort maxTower, ref ushort gameFlags, ref uint userID) {
		if (!EncryptedPlayerPrefs.HasKey("Params")) {
			return false;
		}
		string fromSaveStr = EncryptedPlayerPrefs.GetString("Params", String.Empty);
		if (fromSaveStr == String.Empty) {
			return false;
		}
		string[] retStrings = fromSaveStr.Split(new Char[] { '_' });
		if(retStrings == null || retStrings.Length < 4) {
			return false;
		}
		long tmpVal = 0;
		if (!long.TryParse(retStrings[0], out tmpVal)) {
			return false;
		}
		ushort retTower = 0;
		if (!ushort.TryParse(retStrings[1], out retTower)) {
			return false;
		}
		ushort retFlags = 0;
		if (!ushort.TryParse(retStrings[2], out retFlags)) {
			return false;
		}
		uint savedUserID = 0;
		if (!uint.TryParse(retStrings[3], out savedUserID)) {
			return false;
		}

        maxTower = retTower;
        gameFlags = retFlags;
		userID = savedUserID;

		return true;
	}
	private void DeleteGameParams() {
		if (EncryptedPlayerPrefs.HasKey("Params")) {
			EncryptedPlayerPrefs.DeleteKey("Params");
		}
	}
    /// <summary>
    /// Saves the parameters and applies them locally first. The saved record is deleted only when
    /// SetUserParamsAnswer arrives.
    /// </summary>
    public bool SendSetParams(ushort maxTower, ushort gameFlags) {
        SaveGameParams(maxTower, gameFlags);
        packet_.user.maxTower = maxTower;
        packet_.user.GameFlags = gameFlags;

        if (!IsReadyToWorkWithServer())
        {
            return false;
        }

        bool usedSMS = false;
        // Only bit 0 of gameFlags reaches the server, as the usedSMS flag next to maxTower.
        if ((gameFlags & 1) == 1) //STATE_FLAG_NON_PAID  = 0x0001
        {
            usedSMS = true;
        }

		int nSize = packet_.CreateSetParamsPacketToSend(maxTower, usedSMS, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}
		state_ = ClientWorkState.SEND_SET_PARAMS_TO_SERVER;
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
		return true;
	}
	/// <summary>
	/// Stores the receipt hash as lowercase hex, two characters per byte, so a 32-byte SHA-256
	/// becomes 64 characters, under key "Param".
	/// </summary>
	private bool SavePurchase(uint coins, Int64 purchaseTime, uint purchaseCRC32, byte [] receiptSHA256Bytes) {
		string savedStr = string.Empty;
		foreach( var hashByte in receiptSHA256Bytes ) {
			savedStr += string.Format("{0:x2}", hashByte);
		}
		string saveStr = String.Format("{0}_{1}_{2}_{3}_{4}_{5}", DateTime.Now.Ticks, coins, purchaseTime, purchaseCRC32, savedStr, packet_.user.userID);
		EncryptedPlayerPrefs.SetString("Param", saveStr);
		return true;
	}
	/// <summary>
	/// Parses the "Param" record. receiptSHA256Bytes is replaced by a new array before the hash is
	/// validated, so the caller's array changes even if a later check fails.
	/// </summary>
	private bool LoadPurchase(ref uint coins, ref Int64 purchaseTime, ref uint purchaseCRC32, ref byte [] receiptSHA256Bytes, ref uint userID) {
		if (!EncryptedPlayerPrefs.HasKey("Param")) {
			return false;
		}
		string fromSaveStr = EncryptedPlayerPrefs.GetString("Param", String.Empty);
		if (fromSaveStr == String.Empty) {
			return false;
		}
		string[] retStrings = fromSaveStr.Split(new Char[] { '_' });
		if(retStrings == null || retStrings.Length < 6) {
			return false;
		}
		long tmpVal = 0;
		if (!long.TryParse(retStrings[0], out tmpVal)) {
			return false;
		}
		uint tmpCoins = 0;
		if (!uint.TryParse(retStrings[1], out tmpCoins)) {
			return false;
		}
		Int64 tmpTime = 0;
		if (!Int64.TryParse(retStrings[2], out tmpTime)) {
			return false;
		}
		uint tmpCrc32 = 0;
		if (!uint.TryParse(retStrings[3], out tmpCrc32)) {
			return false;
		}
		// Decoding stops after 32 bytes. 64 characters fill the array; 10 characters fill only its
		// first 5 bytes.
		receiptSHA256Bytes = new byte[32];
		string hashStr = retStrings[4];
		// An empty or odd-length string cannot be split into byte pairs and is rejected.
		if (hashStr.Length <= 0 || hashStr.Length % 2 != 0) {
			return false;
		}
		int readed = 0;
		for (int pos = 0; pos < hashStr.Length; pos += 2) {
			string nextBytesString = hashStr.Substring(pos, 2);
			try {
				byte nextByte = Convert.ToByte(nextBytesString, 16);
				receiptSHA256Bytes[readed++] = nextByte;
			} catch {
				return false;
			}
			if (readed >= receiptSHA256Bytes.Length) {
				break;
			}
		}

		uint savedUserID = 0;
		if (!uint.TryParse(retStrings[5], out savedUserID)) {
			return false;
		}

		coins = tmpCoins;
		purchaseTime = tmpTime;
		purchaseCRC32 = tmpCrc32;
		userID = savedUserID;

		return true;
	}
	/// <summary>
	/// True while a parsable purchase record is waiting, that is, until a PurchaseAnswer deletes
	/// it.
	/// </summary>
	public bool HaveToSendPurchase() {
		uint coins = 0;
		Int64 purchaseTime = 0;
		uint purchaseCRC32 = 0;
		byte [] receiptSHA256Bytes = null;
		uint userID = 0;
		return LoadPurchase(ref coins, ref purchaseTime, ref purchaseCRC32, ref receiptSHA256Bytes, ref userID);
	}
	private void DeletePurchase() {
		if (EncryptedPlayerPrefs.HasKey("Param")) {
			EncryptedPlayerPrefs.DeleteKey("Param");
		}
	}
	/// <summary>
	/// Derives the purchase checksum from the SHA-256 of the UTF-8 receipt. A CRC32 seeded with
	/// uint.MaxValue is chained over the hash, the purchase id bytes, the decimal text of the user
	/// id and the key bytes, in that order. Changing the order or any input changes the value the
	/// server has to reproduce.
	/// </summary>
	public bool SendPurchase(uint coins, Int64 purchaseTime, string purchaseIDStr, string receipt) {
		var utf8 = new UTF8Encoding();
		byte [] receiptBytes = utf8.GetBytes(receipt);
		System.Security.Cryptography.SHA256Managed sha = new System.Security.Cryptography.SHA256Managed();
		byte [] bytesHash  = sha.ComputeHash(receiptBytes);

		byte [] purchaseIDBytes = utf8.GetBytes(purchaseIDStr);
        string theKey = "PURCHASE_KEY_PLACEHOLDER";
		byte [] keyBytes  = utf8.GetBytes(theKey); // копия на сервере должна совпадать
        byte[] userIDBytes = utf8.GetBytes(user.userID.ToString());

        uint purchaseCRC32 = 0;
		// Each call takes the previous result as its seed, which is what chains the four inputs.
		purchaseCRC32 = Packet.calcMemCRC32(bytesHash, bytesHash.Length, uint.MaxValue);
		purchaseCRC32 = Packet.calcMemCRC32(purchaseIDBytes, purchaseIDBytes.Length, purchaseCRC32);
		purchaseCRC32 = Packet.calcMemCRC32(userIDBytes, userIDBytes.Length, purchaseCRC32);		
		purchaseCRC32 = Packet.calcMemCRC32(keyBytes, keyBytes.Length, purchaseCRC32);

		return SendPurchase(coins, purchaseTime, purchaseCRC32, bytesHash);
	}
	/// <summary>
	/// Saves the record and credits the coins locally before checking the connection. The player
	/// gets the coins offline, and the record is replayed on the next READY_TO_WORK_WITH_SERVER.
	/// </summary>
	public bool SendPurchase(uint coins, Int64 purchaseTime, uint purchaseCRC32, byte [] receiptSHA256Bytes) {
		SavePurchase(coins, purchaseTime, purchaseCRC32, receiptSHA256Bytes);
        // Applied again each time a saved purchase is replayed through this overload.
        packet_.user.CoinsNum += coins;

		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		int nSize = packet_.CreatePurchasingCommandToSend(coins, purchaseTime, purchaseCRC32, receiptSHA256Bytes, prepareBuffer, sendBuffer);

		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}
		state_ = ClientWorkState.SEND_PURCHASE_TO_SERVER;
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
		return true;  
	}
	/// <summary>
	/// The answer updates the user's places, the total count and ratingTableList.
	/// </summary>
	public bool SendGetRatingTable(Packet.eTypeOrder typeOrder, uint startPlaceNum, byte countRecords) {
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		int nSize = packet_.CreateRatingTableCommandToSend(typeOrder, startPlaceNum, countRecords, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}
		state_ = ClientWorkState.SEND_GET_RATING_TABLE;
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
		return true;  
	}
	/// <summary>
	/// The answer is stored in user.lastServerParams.
	/// </summary>
	public bool SendGetServerParams(ushort betID, ref ClientOperation operation) {
		if (!IsReadyToWorkWithServer()) {
			return false;
		}
		int nSize = packet_.CreateGetServerParams(betID, prepareBuffer, sendBuffer);
		if (!SendPacketOnServer(sendBuffer, nSize)) {
			return false;
		}

		state_ = ClientWorkState.SEND_GET_SERVER_PARAMS;
		currentOperation = operation;
		if (currentOperation != null) {
			currentOperation.type = ClientWorkState.SEND_GET_SERVER_PARAMS;
			currentOperation.state = EOperationState.PROCESSING;
		}
		state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;

		return true;
	}
	/// <summary>
	/// Parks the machine in RECCONECTING_TO_SERVER, where Update does nothing, until the socket is
	/// released; PrepareConnectToServer then enters afterState. With a connected socket this
	/// happens later, on the disconnect callback thread; otherwise it happens immediately.
	/// </summary>
	public void StartReconnectToServer(ClientWorkState afterState = ClientWorkState.TRY_CONNECT_TO_SERVER) {
		state_ = ClientWorkState.RECCONECTING_TO_SERVER;
		stateAfterReconnect = afterState;
		try {
			if (clientSocket != null && clientSocket.Connected) {
				// Begin failures land in the catch below, which completes the reconnect
				// synchronously.
				clientSocket.BeginDisconnect(false, new AsyncCallback(DisconnectCallBackForReconnect), this);
			} else {
				clientSocket = null;
				PrepareConnectToServer();
			}
		} catch (Exception e) {
			clientSocket = null;
			PrepareConnectToServer();
		}
	}
	/// <summary>
	/// Blocking disconnect for tests. It leaves state_ unchanged.
	/// </summary>
	public void TestDisconnect() {
		if (clientSocket != null) {
			clientSocket.Disconnect(false);
			clientSocket = null;
		}
	}
	/// <summary>
	/// EndDisconnect errors are ignored; the socket is dropped and the reconnect continues either
	/// way.
	/// </summary>
	static private void DisconnectCallBackForReconnect(IAsyncResult asyncResult) {
		ClientWork cl = (ClientWork)asyncResult.AsyncState;
		try {
			cl.clientSocket.EndDisconnect(asyncResult);
		} catch (Exception e) {  }
		cl.clientSocket = null;
		cl.PrepareConnectToServer();
	}
	/// <summary>
	/// Same teardown with no follow-up state. Update's INTERNET_ERROR branch waits for clientSocket
	/// to become null before retrying.
	/// </summary>
	private void DisconnectForInternetError() {
		try {
			if (clientSocket != null && clientSocket.Connected) {
				clientSocket.BeginDisconnect(false, new AsyncCallback(DisconnectCallBackForInternetError), this);
			} else {
				clientSocket = null;
			}
		} catch (Exception e) {
			clientSocket = null;
		}
	}
	static private void DisconnectCallBackForInternetError(IAsyncResult asyncResult) {
		ClientWork cl = (ClientWork)asyncResult.AsyncState;
		try {
			cl.clientSocket.EndDisconnect(asyncResult);
		} catch (Exception e) {  }
		cl.clientSocket = null;
	}
	/// <summary>
	/// Resets framing, download, error and retry state before entering stateAfterReconnect.
	/// </summary>
	private void PrepareConnectToServer() {
		// The server index is kept while it is still valid, so a reconnect first retries the
		// address last in use. It wraps to 0 only when it points past the list.
		if (currentServerIDToConnect >= serversList.Count) {
			currentServerIDToConnect = 0;
		}
		currEndReceiveBufferReadBytes = 0;
		flgFoundBeginPacket = false;
		wreq = null;
		responseStream = null;
		RequestData = null;
		StreamDecode = Encoding.UTF8.GetDecoder();
		addValue = 0; 
		lastServerError = 0;
		tryResendLastPacketCount = 0;
		triesToConnectToServer = 0;
		state_ = stateAfterReconnect;
	}
	/// <summary>
	/// Replays the saved credit change if it belongs to the current user and still fits the current
	/// balance. A record that does not fit is deleted. Returns true only when a request actually
	/// went out.
	/// </summary>
	private bool CheckAndSendTypeRequest() {
		int type = 0;
	    uint value = 0;
	    uint creditsAfter = 0;
		uint OpponentUserID = 0;
		byte OpponentSocialNetType = 0;
		uint userID = 0;

		if (!LoadChangeCreditsType(ref type, ref value, ref creditsAfter, ref OpponentUserID, ref OpponentSocialNetType, ref userID)) {
			return false;
		}
		// загрузились чужие данные, их обрабатывать бессмысленно!
		if (userID != packet_.user.userID) {
			DeleteChangeCreditsType();
			return false;
		}
		bool retBool = false;
		switch (type) { 
			case 0:		// 0 - типа изменения - щелбан на колезе
				// For a gain, a saved value of 50 with creditsAfter 150 is replayed only while the
				// balance is 100; at 150 the record is dropped.
				if (creditsAfter == packet_.user.CoinsNum + value) {
					retBool = SendRotateWheelWin(value); 
				} else {
					DeleteChangeCreditsType();
				}
				break;
			case 5:		// 5 - типа изменения - вычитание кредитов для сохранения башни 
				// For a subtraction, the balance must exceed value and, minus value, equal
				// creditsAfter. Value 20 with creditsAfter 80 is replayed at a balance of 100.
				if (value < packet_.user.CoinsNum && packet_.user.CoinsNum - value == creditsAfter) {
					retBool = SendSubCreditsToSaveTower(value);
				} else {
					DeleteChangeCreditsType();
				}
				break;
			case 2:		// 2 - типа изменения - выигрыш партии
				if (creditsAfter == packet_.user.CoinsNum + value) {
					retBool = SendAddCreditsGameWin(value, OpponentUserID, OpponentSocialNetType);
				} else {
					DeleteChangeCreditsType();
				}
				break;
			case 3:		// 3 - типа изменения - проигрыш партии
				if (creditsAfter == packet_.user.CoinsNum) {
					retBool = SendLose(OpponentUserID, OpponentSocialNetType);
				} else {
					DeleteChangeCreditsType();
				}
				break;
			case 6:		// 6 - типа изменения - выйдача за отзыв
				if (creditsAfter == packet_.user.CoinsNum + value) {
					retBool = SendReview(value);
				} else {
					DeleteChangeCreditsType();
				}
				break;
			case 255:	// 255 - типа колесо только вертится
				// Outside the first start the record is neither sent nor deleted, so it stays
				// until a newer change overwrites it.
				if (!Packet.programFirstStart) {
					break; // только при старте программы
				}
				if (creditsAfter == packet_.user.CoinsNum + value) {
					retBool = SendRotateWheelWin(value);
				} else {
					DeleteChangeCreditsType();
				}
				break;
			// Unknown type codes are discarded.
			default:
				DeleteChangeCreditsType();
				break;
		}

		return retBool;
	}
	/// <summary>
	/// Parameters carry no balance check. A record for the current user is resent every time the
	/// ready state is entered, until SetUserParamsAnswer removes it.
	/// </summary>
	private bool CheckAndSendParamsRequest() {
        ushort saveMaxTower = 0;
        ushort saveGameFlags = 0;
	    uint userID = 0;
        if (!LoadGameParams(ref saveMaxTower, ref saveGameFlags, ref userID)) {
			return false;
		}
		// загрузились чужие данные, их обрабатывать бессмысленно!
		if (userID != packet_.user.userID) {
			DeleteGameParams();
			return false;
		}
        return SendSetParams(saveMaxTower, saveGameFlags);
	}
	/// <summary>
	/// A purchase is replayed with its stored checksum and hash, so the receipt text itself is not
	/// needed again.
	/// </summary>
	private bool CheckAndSendPurchaseRequest() {
	    uint coins = 0;
	    Int64 purchaseTime = 0;
	    uint purchaseCRC32 = 0;
	    byte [] receiptSHA256Bytes = null;
        uint userID = 0;
        if (!LoadPurchase(ref coins, ref purchaseTime, ref purchaseCRC32, ref receiptSHA256Bytes, ref userID)) {
			return false;
		}
		// загрузились чужие данные, их обрабатывать бессмысленно!
		if (userID != packet_.user.userID) {
			DeletePurchase();
			return false;
		}
		return SendPurchase(coins, purchaseTime, purchaseCRC32, receiptSHA256Bytes);
	}
	/// <summary>
	/// True only in the resting state reached after a successful version check or an address
	/// fallback.
	/// </summary>
	public bool AreYouReadToConnectToServer() {
		if (state_ == ClientWorkState.READY_TO_CONNECT_WITH_SERVER) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Update never leaves READY_TO_CONNECT_WITH_SERVER on its own, so the caller starts the first
	/// TCP attempt through this method.
	/// </summary>
	public bool TryToConnectToServerIfReady() {
		if (!AreYouReadToConnectToServer()) {
			return false;
		}
		state_ = ClientWorkState.TRY_CONNECT_TO_SERVER;
		return true;
	}
	/// <summary>
	/// Lets the UI detect that the server list or a server answer announced a newer program
	/// version.
	/// </summary>
	public bool NeedToUpdateNow() {
		if (state_ == ClientWorkState.NEED_TO_UPDATE_ERROR) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Remembers the address that connected, writing only when it differs from the stored one.
	/// GET_SERVER_ADDRESS_ERROR uses it when the list download fails.
	/// </summary>
	private void SaveConnectAddr(string saveAddr) {
		string lastIP = string.Empty;
		if (EncryptedPlayerPrefs.HasKey("LastAddr")) {
			lastIP = EncryptedPlayerPrefs.GetString("LastAddr");
		}
		if (lastIP == saveAddr) {
			return;
		}
		EncryptedPlayerPrefs.SetString("LastAddr", saveAddr);
	}
	/// <summary>
	/// Returns null when no address has ever connected.
	/// </summary>
	private string LoadLastConnectAddr() {
		if (!EncryptedPlayerPrefs.HasKey("LastAddr")) {
			return null;
		}
		return EncryptedPlayerPrefs.GetString("LastAddr");
	}
	/// <summary>
	/// Main-thread step of the state machine, run once per frame. Callbacks on other threads may
	/// change state_ between two frames.
	/// </summary>
	private void Update() {
		switch (state_) {
			case ClientWorkState.START_READ_SERVER_ADDRESS_FROM_URL:	// первый шаг работы - считываем стартовую страничку ответа с одним адресом сервера
				if (clientSocket != null && clientSocket.Connected) {   // если это повторная попытка, то сначала закрываем подключение
					StartReconnectToServer(ClientWorkState.START_READ_SERVER_ADDRESS_FROM_URL);
				} else {
					if (serversList.Count > 0) {
						serversList.Clear();
					}
					// The version is cleared so a failed download cannot reuse an older value.
					webProgramVersion = 0;
					RequestData = new StringBuilder(String.Empty);
					try {
						wreq = WebRequest.Create(serverListURL);
						wreq.Timeout = 10*1000;
						IAsyncResult ir = wreq.BeginGetResponse(new AsyncCallback(WebRespCallback), this);
						state_ = ClientWorkState.WAIT_TO_SERVER_ADDRESS_FROM_URL;
					} catch (Exception e) {
						state_ = ClientWorkState.GET_SERVER_ADDRESS_ERROR;
					}
				}
				break;
			case ClientWorkState.WAIT_TO_SERVER_ADDRESS_FROM_URL:   // ждем ответ от сервера
				{
					// The download gets 15 seconds on top of the request's own 10-second timeout.
					waitTime += Time.deltaTime;
					if (waitTime > 15) {
						if (wreq != null) {
							wreq.Abort();
							wreq = null;
						}
						state_ = ClientWorkState.GET_SERVER_ADDRESS_ERROR;
					}
				}
				break;
			case ClientWorkState.CHECK_PROGRAM_VERSION_SERVER:      // получили данные с сервера, необходимо сравнить версии - пользователю может потребоваться обновить игру
				int nowProgramVersion = Packet.GetProgramVersionFromString(Application.version);
				// Both sides go through Packet.GetProgramVersionFromString, so they are compared
				// as the same kind of number.
				if (nowProgramVersion < webProgramVersion) {
					state_ = ClientWorkState.NEED_TO_UPDATE_ERROR;
				} else if (serversList.Count < 1) {
					state_ = ClientWorkState.INTERNET_ERROR;
				} else {
					state_ = ClientWorkState.READY_TO_CONNECT_WITH_SERVER;
				}
                break;
			case ClientWorkState.READY_TO_CONNECT_WITH_SERVER:		// готовы пробовать соединиться со всеми адресами игровых серверов
				break;
			case ClientWorkState.TRY_CONNECT_TO_SERVER:				// Пробуем подключиться к одному из адресов сервера
				if (clientSocket != null && clientSocket.Connected) {   // если это повторная попытка, то сначала закрываем подключение
					StartReconnectToServer(ClientWorkState.TRY_CONNECT_TO_SERVER);
				} else {
					// An index past the list means every address failed in this round; with two
					// addresses that is index 2.
					if (currentServerIDToConnect >= serversList.Count) {
						state_ = ClientWorkState.INTERNET_ERROR;
					} else {
						serverAddress = serversList[currentServerIDToConnect].ToString();
						state_ = ClientWorkState.WAIT_TO_CONNECT_TO_SERVER;	// ждем ответа еще до начала подключения: ответ может прийти раньше, чем ConnectToServer вернется
						// ConnectToServer returns false only when the socket could not even be
						// started. The next address is then tried on the next frame, and no pass
						// is counted.
						if (!ConnectToServer(serverAddress, 8080)) { // Если подключение не удалось, повторяем для других IP адресов серверов
							currentServerIDToConnect++;
							state_ = ClientWorkState.TRY_CONNECT_TO_SERVER;
						}
					}
				}
				break;
			case ClientWorkState.WAIT_TO_CONNECT_TO_SERVER:
				// A connect gets 15 seconds before the socket is closed and the next address is
				// tried.
				waitTime += Time.deltaTime;
				if (waitTime > 15) {
					if (clientSocket != null) {
						if (clientSocket.Connected) {
							ConnectWithServer(true);   // если соединение есть, но мы почему-то не знали об этом, говорим что соеденились
							break;
						} else {
							clientSocket.Close();
							clientSocket = null;
						}
					}
					state_ = ClientWorkState.TRY_CONNECT_TO_SERVER_ERROR;
				}
				break;
			// Moves to the next address. After the last one, a pass is counted and the index wraps
			// to 0 while fewer than MAX_TRIES_TO_CONNECT_TO_SERVER passes are done. With two
			// addresses, passes 1 and 2 wrap. After pass 3, triesToConnectToServer is 3 and the
			// index stays at 2, which TRY_CONNECT_TO_SERVER turns into INTERNET_ERROR.
			case ClientWorkState.TRY_CONNECT_TO_SERVER_ERROR: // предыдущая попытка не удалась, пробуем другой адрес
				currentServerIDToConnect++;
				if (currentServerIDToConnect >= serversList.Count) {
					triesToConnectToServer++;
					if (triesToConnectToServer < MAX_TRIES_TO_CONNECT_TO_SERVER) {
						currentServerIDToConnect = 0;
					}
				}
				state_ = ClientWorkState.TRY_CONNECT_TO_SERVER;
				break;
			case ClientWorkState.SEND_AUTH_DATA_TO_SERVER:
				// The address is saved as soon as the socket connects, even if authentication then
				// fails.
				SaveConnectAddr(serverAddress);
				int nSize = packet_.CreateAuthPacketToSend(true, prepareBuffer, sendBuffer);
				// A size of zero or less means Packet could not build the auth packet.
				if (nSize <= 0) {
					state_ = ClientWorkState.INTERNET_ERROR;
				} else if (!SendPacketOnServer(sendBuffer, nSize)) {
					state_ = ClientWorkState.INTERNET_ERROR;
				} else {
					state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
				}
				break;
			case ClientWorkState.SEND_GET_PARAMS_TO_SERVER:
				nSize = packet_.CreateGetParamsPacketToSend(true, prepareBuffer, sendBuffer);
				if (!SendPacketOnServer(sendBuffer, nSize)) {
					state_ = ClientWorkState.INTERNET_ERROR;
				} else {
					state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
				}
				break;
			case ClientWorkState.SEND_GET_WHEEL_LIST_WIN_TO_SERVER:
				nSize = packet_.CreateRotateWheelWinsListToSend(prepareBuffer, sendBuffer);
				if (!SendPacketOnServer(sendBuffer, nSize)) {
					state_ = ClientWorkState.INTERNET_ERROR;
				} else {
					state_ = ClientWorkState.WAIT_FOR_SERVER_ANSWER;
				}
				break;
			case ClientWorkState.WAIT_FOR_SERVER_ANSWER:
				// Each frame looks for the answer type that matches lastRequestState_. If only
				// other answer types are present, that counts as a bad answer and, like a timeout,
				// leads to a resend.
				bool errorPacketReceived = false;
				object recieveObject = null;
				bool resend = false;
				waitTime += Time.deltaTime;
				// waitTime was reset on entering this state, so each branch's timeout is measured
				// from the moment the request was sent.
				switch (lastRequestState_) {
					case ClientWorkState.SEND_AUTH_DATA_TO_SERVER:
						recieveObject = GetReceivedPacket(typeof(Packet.AuthPacketAnswer), out errorPacketReceived );
						if (recieveObject != null) { // ответ пришел, от него нужно воспользоваться данными
							Packet.AuthPacketAnswer authAnswer = (Packet.AuthPacketAnswer)recieveObject;
							lastServerError = authAnswer.ServerError;
							int authProgramVersion = Packet.GetProgramVersionFromString(Application.version);
							if (authProgramVersion < authAnswer.ProgramVersion) {// сервер нам прислал информацию о том что мы можем обновиться - необходимо обновиться
								// The update state is entered through a reconnect so that the
								// socket is closed first.
								StartReconnectToServer(ClientWorkState.NEED_TO_UPDATE_ERROR);
							} else if (lastServerError != 0) {	// если ошибка - переход в обычное состояние ошибки с соединением
								StartReconnectToServer(ClientWorkState.INTERNET_ERROR);
							} else {							// пришла корректная информация - все ок - соединение прошло успешно, нужно запросить свежие данные параметров с сервера
								state_ = ClientWorkState.SEND_GET_PARAMS_TO_SERVER;
							}
						} else if (errorPacketReceived || waitTime > WAIT_USUAL_TIME) {			// мы получили плохой пакет ответа
							resend = true;
						}
						break;
					case ClientWorkState.SEND_GET_PARAMS_TO_SERVER:
						recieveObject = GetReceivedPacket(typeof(Packet.GetParamsAnswer), out errorPacketReceived );
						if (recieveObject != null) { // ответ пришел, от него нужно воспользоваться данными
							Packet.GetParamsAnswer paramsAnswer = (Packet.GetParamsAnswer)recieveObject;
                            // insideTimeToWheelSpin is an absolute time on the
                            // realtimeSinceStartup clock. At 120.5 s with 300 s to wait, it
                            // becomes 420.5.
                            user.insideTimeToWheelSpin = Time.realtimeSinceStartup + paramsAnswer.TimeToSpinWheel;
							lastServerError = paramsAnswer.ServerError;
							int paramsProgramVersion = Packet.GetProgramVersionFromString(Application.version);
							if (paramsProgramVersion < paramsAnswer.ProgramVersion) { // сервер нам прислал информацию о том что мы можем обновиться - необходимо обновиться
								StartReconnectToServer(ClientWorkState.NEED_TO_UPDATE_ERROR);
							} else {							// пришла корректная информация - все ок
								// Entering the ready state here also replays any pending saved
								// records.
								state_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
							}
						} else if (errorPacketReceived || waitTime > 20) {			// мы получили плохой пакет ответа или время на получение вышло!
							resend = true;
						}
						break;
					case ClientWorkState.SEND_GET_WHEEL_LIST_WIN_TO_SERVER:				// ожидаем список выигрышей туда и обратно
						recieveObject = GetReceivedPacket(typeof(Packet.RotateWheelWinsListAnswer), out errorPacketReceived );
						if (recieveObject != null) { // ответ пришел, от него нужно воспользоваться данными
							Packet.RotateWheelWinsListAnswer winsListAnswer = (Packet.RotateWheelWinsListAnswer)recieveObject;
							lastServerError = winsListAnswer.ServerError;
							state_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
						} else if (errorPacketReceived || waitTime > WAIT_USUAL_TIME) {			// мы получили плохой пакет ответа или время на получение вышло!
							resend = true;
						}
						break;
					case ClientWorkState.SEND_ROTATE_WHEEL_WIN_TO_SERVER:
					case ClientWorkState.SEND_SUB_CREDITS_BUY_SAVE_TOWER_TO_SERVER:
					case ClientWorkState.SEND_SUB_CREDITS_BET_ON_GAME:
					case ClientWorkState.SEND_ADD_CREDITS_WIN_ON_GAME:
					case ClientWorkState.SEND_LOSE_ON_GAME:
						recieveObject = GetReceivedPacket(typeof(Packet.RotateWheelOfFortuneAnswer), out errorPacketReceived );
						if (recieveObject != null) { // ответ пришел, от него нужно воспользоваться данными
							Packet.RotateWheelOfFortuneAnswer wheelAnswer = (Packet.RotateWheelOfFortuneAnswer)recieveObject;
                            user.insideTimeToWheelSpin = Time.realtimeSinceStartup + wheelAnswer.TimeToSpinWheel;
							lastServerError = wheelAnswer.ServerError;
							DeleteChangeCreditsType(); // это было изменение количества кредитов - мы его сохранили - стираем, все удачно зарегистрировали всп.к.
							state_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
						} else if (errorPacketReceived || waitTime > WAIT_USUAL_TIME) {			// мы получили плохой пакет ответа или время на получение вышло!
							resend = true;
						}
						break;
					case ClientWorkState.SEND_GET_RATING_TABLE:
						recieveObject = GetReceivedPacket(typeof(Packet.RatingTablePreparedAnswerPacket), out errorPacketReceived);
						if (recieveObject != null) {
							Packet.RatingTablePreparedAnswerPacket ratingAnswer = (Packet.RatingTablePreparedAnswerPacket)recieveObject;
							lastServerError = ratingAnswer.header.serverError;
							// The answer header carries the user's own places, so they are
							// refreshed even when the returned records do not include the user.
							packet_.user.PlaceCups = ratingAnswer.header.userCupsPlace;
							packet_.user.PlaceMaxTower = ratingAnswer.header.userMaxTowerPlace;
							packet_.user.allPlacesNum = ratingAnswer.header.allPlacesNum;
							bool giveFiftyCoins = true;
							if (packet_.user.socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_NONE || packet_.user.socialNetURL == null || ratingAnswer.recordsList.Count == 0) {
                                giveFiftyCoins = false; // не соц. сеть, или глюк какой-то!
                            }
                            for( int i = 0; i < ratingAnswer.recordsList.Count; i++) {
                                Packet.RatingTableRecord next = (Packet.RatingTableRecord)ratingAnswer.recordsList[i];
                                if (next.header.userID == packet_.user.userID) { // нас уже наградили!
                                    giveFiftyCoins = false;
                                }
                            }
							// The whole list is replaced, so a shorter answer discards older
							// records.
							packet_.user.ratingTableList = ratingAnswer.recordsList;
							state_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
						} else if (errorPacketReceived || waitTime > 20) {
							resend = true;
						}
                        break;
                    case ClientWorkState.SEND_SET_PARAMS_TO_SERVER:
                        recieveObject = GetReceivedPacket(typeof(Packet.SetUserParamsAnswer), out errorPacketReceived);
                        if (recieveObject != null)
                        { // ответ пришел, от него нужно воспользоваться данными
                            Packet.SetUserParamsAnswer setParamsAnswer = (Packet.SetUserParamsAnswer)recieveObject;
                            lastServerError = setParamsAnswer.serverError;
							DeleteGameParams(); // это было изменение параметров - мы его сохранили - стираем, все удачно зарегистрировали всп.к.
                            state_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
                        }
                        else if (errorPacketReceived || waitTime > WAIT_USUAL_TIME)
                        {			// мы получили плохой пакет ответа или время на получение вышло!
                            resend = true;
                        }
                        break;
					case ClientWorkState.SEND_PURCHASE_TO_SERVER:
						recieveObject = GetReceivedPacket(typeof(Packet.PurchaseAnswer), out errorPacketReceived);
						if (recieveObject != null) { // ответ пришел, от него нужно воспользоваться данными
							Packet.PurchaseAnswer purchaseAnswer = (Packet.PurchaseAnswer)recieveObject;
							lastServerError = purchaseAnswer.serverError;
							DeletePurchase(); // это было изменение количества кредитов - мы его сохранили - стираем, все удачно зарегистрировали всп.к.
							state_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
						} else if (errorPacketReceived || waitTime > WAIT_USUAL_TIME) {			// мы получили плохой пакет ответа или время на получение вышло!
							resend = true;
						}
						break;
					case ClientWorkState.SEND_GET_BETS_TABLE:
						recieveObject = GetReceivedPacket(typeof(Packet.GetBetsAnswer), out errorPacketReceived);
						if (recieveObject != null) {
							Packet.GetBetsAnswer betsAnswer = (Packet.GetBetsAnswer)recieveObject;
							lastServerError = betsAnswer.header.serverError;
							// Replaces the previous bets list rather than merging into it.
							packet_.user.betsTableList = betsAnswer.recordsList;
							state_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
						} else if (errorPacketReceived || waitTime > WAIT_USUAL_TIME) {
							resend = true;
						}
						break;
					case ClientWorkState.SEND_GET_SERVER_PARAMS:
						recieveObject = GetReceivedPacket(typeof(Packet.GetServerParamsAnswer), out errorPacketReceived );
						if (recieveObject != null) { // ответ пришел, от него нужно воспользоваться данными
							Packet.GetServerParamsAnswer serverParamsAnswer = (Packet.GetServerParamsAnswer)recieveObject;
							lastServerError = serverParamsAnswer.serverError;
							// The whole answer object is kept for callers to read.
							packet_.user.lastServerParams = serverParamsAnswer;
							state_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
						} else if (errorPacketReceived || waitTime > WAIT_USUAL_TIME) {			// мы получили плохой пакет ответа или время на получение вышло!
							resend = true;
						}
						break;
					case ClientWorkState.SEND_GET_BOT_OPPONENT:						
						recieveObject = GetReceivedPacket(typeof(Packet.GetBotOpponentAnswer), out errorPacketReceived );
						if (recieveObject != null) { // ответ пришел, от него нужно воспользоваться данными
							Packet.GetBotOpponentAnswer botOpponentAnswer = (Packet.GetBotOpponentAnswer)recieveObject;
							lastServerError = botOpponentAnswer.serverError;
							packet_.user.botAnswer = botOpponentAnswer;
							state_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
						} else if (errorPacketReceived || waitTime > WAIT_USUAL_TIME) {			// мы получили плохой пакет ответа или время на получение вышло!
							resend = true;
						}
						break;
					case ClientWorkState.SEND_GET_BOT_MOVE:
					case ClientWorkState.SEND_GET_BOT_AND_OPPONENT_STONES:	
					case ClientWorkState.SEND_GET_PLACED_STONES:	
					case ClientWorkState.SEND_GET_BOT_BIGGEST_PLACE:	
					case ClientWorkState.SEND_BOT_CHOOSED_STONE:
						recieveObject = GetReceivedPacket(typeof(Packet.GetBotMoveAnswer), out errorPacketReceived);
						if (recieveObject != null) { // ответ пришел, от него нужно воспользоваться данными
							Packet.GetBotMoveAnswer botMoveAnswer = (Packet.GetBotMoveAnswer)recieveObject;
							lastServerError = botMoveAnswer.header.serverError;
							// Kept until the next bot answer replaces it.
							lastServerBotAnswer = botMoveAnswer;
							state_ = ClientWorkState.READY_TO_WORK_WITH_SERVER;
	                    } else if (errorPacketReceived || waitTime > WAIT_USUAL_TIME) {			// мы получили плохой пакет ответа или время на получение вышло!
		                    resend = true;
	                    }
	                    break;
                }
				// tryResendLastPacketCount counts failures of the current request. With a limit of
				// 2, the first and second failures resend the last buffer. The third failure, or a
				// resend that cannot start, fails the operation and rebuilds the connection from
				// TRY_CONNECT_TO_SERVER.
				if (resend) {
					tryResendLastPacketCount ++;
					if (tryResendLastPacketCount <= MAX_TRIES_TO_RESEND_PACKET) {
						if (ResendLastSendedBuffer()) {
							break;
						}
					}
					// сообщаем что невозможно выполнить операцию по отправке
					if (currentOperation != null && currentOperation.type == lastRequestState_) {
						currentOperation.state = EOperationState.FAIL;
						currentOperation = null;
					}
					StartReconnectToServer(ClientWorkState.TRY_CONNECT_TO_SERVER);
				} else {
					// A frame with no answer and no timeout changes nothing.
					if (recieveObject != null) {
						// сообщаем что операция по отправке была выполнена ждя работы
						if (currentOperation !=  null && currentOperation.type == lastRequestState_) {
							currentOperation.state = EOperationState.SUCCESS;
							currentOperation.serverError = lastServerError;
							currentOperation = null;
						}
						tryResendLastPacketCount = 0;
					}
				}
				break;
			case ClientWorkState.READY_TO_WORK_WITH_SERVER:			// клиент готов к работе - можно отправлять запросы
				break;
			case ClientWorkState.RECCONECTING_TO_SERVER:			// идет переподключение к серверу  - ждем окончания
				break;
			case ClientWorkState.NEED_TO_UPDATE_ERROR:				// игра старая - нужно перейти в магазин приложений и обновиться!
				break;
			case ClientWorkState.GET_SERVER_ADDRESS_ERROR:			// обнаружена одна из ошибок - пробуем просмотреть сохраненную информацию о последнем адресе сервера
				// Falls back to the address that last connected successfully, so the game can
				// still reach a server when the list cannot be downloaded.
				string lastIP = LoadLastConnectAddr();
				if (lastIP != null && CheckIPAddress(lastIP)) {
					currentServerIDToConnect = 0;
					serversList.Clear();
					serversList.Add(lastIP);
					state_ = ClientWorkState.READY_TO_CONNECT_WITH_SERVER;
				} else {
					state_ = ClientWorkState.INTERNET_ERROR;
				}
				break;
			case ClientWorkState.INTERNET_ERROR:                    // ошибка с подключением к серверу
				// The 5-second waits below count from the moment INTERNET_ERROR was entered.
				waitTime += Time.deltaTime;
				if (clientSocket != null) {							// ждем когда отклчимся от сервера и переходим в режим подключения с самого начала - будет работать AUTH серера по обновлению данных
					break;
				}
				// анализируем прошлый шаг - на каком шаге возникла ошибка и в зависимости от это возвращаемся к определенному шагу - для проверки наличия интернета
				if (lastRequestState_ == ClientWorkState.START_READ_SERVER_ADDRESS_FROM_URL) {// были на первом шаге - скорее всего полностью интернет отсутствует - сидим в этом состоянии
					if (waitTime > 5) {
						StartReconnectToServer(ClientWorkState.START_READ_SERVER_ADDRESS_FROM_URL);
					}
				} else if (lastRequestState_ == ClientWorkState.TRY_CONNECT_TO_SERVER) { // скорее всего нет интернета - все сервера отказались подключиться - сидим в этом состоянии!!!
					if (waitTime > 5) {
						StartReconnectToServer(ClientWorkState.TRY_CONNECT_TO_SERVER);
					}
				} else if (lastRequestState_ == ClientWorkState.SEND_AUTH_DATA_TO_SERVER) { // был на шаге подключения - но не подключился - переходим к поиску - может стала доступней сервер / или слишком плохой сигнал?????
					if (waitTime > 5) {
						StartReconnectToServer(ClientWorkState.TRY_CONNECT_TO_SERVER);
					}
				} else { // на остальных шагах возвращаемся в состояния проверки только в том случае если нет соединения с сервером - есть интернет - но терялся сигнал - нет доступа к серверу!
					if (waitTime > 5) {					
						if (clientSocket == null || (!clientSocket.Connected)) { // уже отсоединились, немного ждали - не помогло - переходим к новой попытке
							state_ = ClientWorkState.TRY_CONNECT_TO_SERVER;
						} else { // по другим мы только иногда можем получить состояние ошибки - скорее всего это будет возможно в том случае если клиент был закрыт в неправильный момент или завис
							StartReconnectToServer(ClientWorkState.TRY_CONNECT_TO_SERVER);
						}
					}
				}
				break;
		case ClientWorkState.INTERNAL_ERROR:					// внутренняя ошибка работы на клиенте! - смотрите логи
			waitTime += Time.deltaTime;
			if (waitTime > 5) {
				state_ = ClientWorkState.INTERNET_ERROR;
			}
			break;
		// States with no case of their own, such as a SEND_ value left as the current state, end
		// up here.
		default:
			state_ = ClientWorkState.INTERNAL_ERROR;
			break;
		}
	}
	/// <summary>
	/// Unity calls this on every focus change. Returning to the app forces a keep-alive check on
	/// the next LateUpdate.
	/// </summary>
	private void OnApplicationFocus(bool focused) {
		if (focused) { // вернулись в приложение
			SendCheckByteIfYouCan();
		}
	}
	/// <summary>
	/// Returns false while a purchase is still unconfirmed, so no new purchase can start on top of
	/// it.
	/// </summary>
	public bool prepareToShowShop() {
		if (HaveToSendPurchase()) { // если на сервер не отправилась покупка ждем вовлечения - игра не будет работать в этом случае!!
			return false;
		}
		if ((DateTime.Now - lastSendCheckByteDateTime).TotalSeconds > 5) { // последняя проверка была достаточно давно - можно и связаться для опроса
			lastSendCheckByteDateTime = DateTime.Now;
			SendCheckByteIfYouCan();
		}
		return true;
	}
	/// <summary>
	/// A timer at float.MaxValue is certainly above 30, so LateUpdate checks the connection in the
	/// same frame.
	/// </summary>
	public void SendCheckByteIfYouCan() {
		if (state_ == ClientWorkState.READY_TO_WORK_WITH_SERVER) { // мы готовы - установим время ожидания на максимум - в следующий цикл будет отправлен проверочный байт
			waitTime = float.MaxValue;
		}
	}
	/// <summary>
	/// Keep-alive. After 30 seconds in the ready state without a request, one check byte is sent on
	/// the live socket. A lost socket leads to INTERNET_ERROR, and a failed send to a reconnect.
	/// Because every request resets waitTime through the setter, the interval restarts after each
	/// answer.
	/// </summary>
	private void LateUpdate() {
		if (state_ == ClientWorkState.READY_TO_WORK_WITH_SERVER) { // мы готовы
			waitTime += Time.deltaTime;
			if (waitTime > 30) { // прошло уже 30 секунд от последней проверки, после соединения!
				if (clientSocket == null || (!clientSocket.Connected)) { // нет подключения к серверу
					state_ = ClientWorkState.INTERNET_ERROR;
				} else {
					lastSendCheckByteDateTime = DateTime.Now;
					if (!SendCheckByte()) { // попытались отправить проверочный байт!
						StartReconnectToServer();
					}
				}
				waitTime = 0;
			}
		}
	}
	/// <summary>
	/// Takes the newest matching answer and clears the whole list, matched or not. With
	/// [RotateWheelOfFortuneAnswer, AuthPacketAnswer] and Auth wanted, it returns the auth answer
	/// with haveErrorPackets false. With GetParams wanted, it returns null with haveErrorPackets
	/// true, and both answers are discarded.
	/// </summary>
	private object GetReceivedPacket(Type needPacketType, out bool haveErrorPackets ) {
		object retPacket = null;
		haveErrorPackets = false;
		lock (receivePacketsList) {
			if (receivePacketsList.Count > 0) {
				haveErrorPackets = true;
				// Scanning from the end picks the most recently decoded answer when duplicates are
				// present.
				for(int i = receivePacketsList.Count - 1; i >= 0; i --) {
					if (needPacketType == receivePacketsList[i].GetType()) {
						retPacket = receivePacketsList[i];
						haveErrorPackets = false;
						break;
					}
				}
				// Anything not taken now is lost, so a late answer to an earlier request cannot
				// satisfy a later one.
				receivePacketsList.Clear();
			}
		}
		return retPacket;
	}
	/// <summary>
	/// Runs on the receive callback thread. Any exception, including a failed size check or an
	/// unknown type byte, is swallowed, so a bad packet adds nothing and the waiting request times
	/// out into a resend.
	/// </summary>
	private void ReceivePacketFromServer(byte [] buf, int receivedLength) {
		try {
			if (buf.Length < receivedLength) {
				throw new Exception("Invalid packet length");
			}
			// Packet.checkAndPreparePacket works on the bytes collected so far and returns the
			// payload size; fewer than 1 byte is rejected.
			int nextPacketSize = packet_.checkAndPreparePacket(buf, currEndReceiveBufferReadBytes);
			if (nextPacketSize < 1) {
				throw new Exception("Zero packet length");
			}
			// After preparation, the first byte selects the answer type. Type 4 has no case and
			// reaches the default.
			byte type = buf[0];
			switch (type) {
			case 0:
				Packet.AuthPacketAnswer aPacket;
				aPacket = new Packet.AuthPacketAnswer();
				if (!aPacket.fromBytes(buf, nextPacketSize)) {
					throw new Exception("Invalid AUTH answerPacket");
				}
				lock (receivePacketsList) {
					receivePacketsList.Add(aPacket);
				}
				break;
			case 1:
				Packet.GetParamsAnswer gPacket;
				gPacket = new Packet.GetParamsAnswer();
				if (!gPacket.fromBytes(buf, nextPacketSize)) {
					throw new Exception("Invalid answer On GetParamsCommand");
				}
				lock (receivePacketsList) {
					receivePacketsList.Add(gPacket);
				}
				break;
			case 2:
				Packet.RotateWheelOfFortuneAnswer wPacket;
				wPacket = new Packet.RotateWheelOfFortuneAnswer();
				if (!wPacket.fromBytes(buf, nextPacketSize)) {
					break;
				}
				lock (receivePacketsList) {
					receivePacketsList.Add(wPacket);
				}
				break;                
			case 3:
				Packet.RotateWheelWinsListAnswer wlPacket;
				wlPacket = new Packet.RotateWheelWinsListAnswer();
				if (!wlPacket.fromBytes(buf, nextPacketSize)) {
					break;
				}
				lock (receivePacketsList) {
					receivePacketsList.Add(wlPacket);
				}
				break;                
			case 8:
				Packet.RatingTableAnswerHeader rHeader;
				rHeader = new Packet.RatingTableAnswerHeader();
				// The fixed header must fit before any record is read.
				if ( nextPacketSize < Marshal.SizeOf(rHeader) ) {
					throw new Exception("Invalid length for RatingTableAnswerHeader");
				}
				if (!rHeader.fromBytes(buf, Marshal.SizeOf(rHeader) )) {
					break;
				}

				int readed = Marshal.SizeOf(rHeader);
				int retPlaces = 0;
				Packet.RatingTablePreparedAnswerPacket rPacket;
				rPacket = new Packet.RatingTablePreparedAnswerPacket();
				rPacket.header = rHeader;
				rPacket.recordsList = new ArrayList();

				// Records are variable in length: a fixed RatingTableRecordHeader followed by URL
				// bytes and name bytes whose lengths the header gives. With a header of H bytes, a
				// record header of R bytes and a first record carrying a 20-byte URL and an 8-byte
				// name, the second record starts at H + R + 28.
				for (int i=0; i<rHeader.returnPlaces; i++) {
					if (readed >= nextPacketSize) {
						break;
					}
					Packet.RatingTableRecordHeader rRecordHeader;
					rRecordHeader = new Packet.RatingTableRecordHeader();
					if ( !rRecordHeader.fromBytes(buf, readed, Marshal.SizeOf(rRecordHeader) )) {
						break;
					}
					readed += Marshal.SizeOf(rRecordHeader);
					// A record whose strings would run past the packet ends the loop quietly;
					// records already read are kept.
					int lastTestReaded = readed + rRecordHeader.socialNetURLLength + rRecordHeader.nameLength;
					if (lastTestReaded > nextPacketSize) {
						break;
					}
					Packet.RatingTableRecord rRecord;
					rRecord = new Packet.RatingTableRecord();
					rRecord.header = rRecordHeader;
					rRecord.name = null;
					rRecord.url = null;
					if (rRecordHeader.socialNetURLLength > 0) {
						rRecord.url = Encoding.UTF8.GetString(buf, readed, rRecordHeader.socialNetURLLength);
						readed += rRecordHeader.socialNetURLLength;
					}
					if (rRecordHeader.nameLength > 0) {
						rRecord.name = Encoding.UTF8.GetString(buf, readed, rRecordHeader.nameLength);
						readed += rRecordHeader.nameLength;
					}
					rPacket.recordsList.Add(rRecord);
					retPlaces++;
				}
				lock (receivePacketsList) {
					receivePacketsList.Add(rPacket);
				}
				break;
            case 5:
                Packet.SetUserParamsAnswer sAAnswer;
                sAAnswer = new Packet.SetUserParamsAnswer();
                if (!sAAnswer.fromBytes(buf, nextPacketSize))
                {
                    break;
                }
                lock (receivePacketsList)
                {
                    receivePacketsList.Add(sAAnswer);
                }
                break;
			case 6: // 6 - пришел ответ на покупку - нужно будет сбросить информацию - подтверждение покупки принято!
				Packet.PurchaseAnswer pAnswer;
				pAnswer = new Packet.PurchaseAnswer();
				if (!pAnswer.fromBytes(buf, nextPacketSize)) {
					break;
				}
				lock (receivePacketsList) {
					receivePacketsList.Add(pAnswer);
				}
				break;
			case 7:
				Packet.GetBetsAnswerHeader bHeader;
				bHeader = new Packet.GetBetsAnswerHeader();
				if ( nextPacketSize < Marshal.SizeOf(bHeader) ) {
					throw new Exception("Invalid length for GetBetsAnswerHeader");
				}
				if (!bHeader.fromBytes(buf, Marshal.SizeOf(bHeader) )) {
					break;
				}

				// Bet records have a fixed size, so each one advances the offset by the same
				// amount.
				readed = Marshal.SizeOf(bHeader);
				int retBetsNum = 0;
				Packet.GetBetsAnswer bPacket;
				bPacket = new Packet.GetBetsAnswer();
				bPacket.header = bHeader;
				bPacket.recordsList = new ArrayList();

				// Reading stops at betsNum records or at the end of the packet, whichever comes
				// first.
				for (int i=0; i<bHeader.betsNum; i++) {
					if (readed >= nextPacketSize) {
						break;
					}
					Packet.GetBetsAnswerBetDcr bBet;
					bBet = new Packet.GetBetsAnswerBetDcr();
					if ( !bBet.fromBytes(buf, readed, Marshal.SizeOf(bBet) )) {
						break;
					}
					readed += Marshal.SizeOf(bBet);
					bPacket.recordsList.Add(bBet);
					retBetsNum++;
				}
				lock (receivePacketsList) {
					receivePacketsList.Add(bPacket);
				}
				break;
            case 9:
                Packet.GetServerParamsAnswer spPacket;
                spPacket = new Packet.GetServerParamsAnswer();
                // Unlike the other answers, this one must match the structure size exactly.
                if (nextPacketSize != Marshal.SizeOf(spPacket))
                {
                    throw new Exception("Invalid length for GetServerParamsAnswer");
                }
                if (!spPacket.fromBytes(buf, Marshal.SizeOf(spPacket)))
                {
                    break;
                }
                lock (receivePacketsList)
                {
                    receivePacketsList.Add(spPacket);
                }
                break;
			case 10:
				Packet.GetBotOpponentAnswer boPacket;
				boPacket = new Packet.GetBotOpponentAnswer();
				if ( nextPacketSize < Marshal.SizeOf(boPacket) ) {
					throw new Exception("Invalid length for GetBotOpponentAnswer");
				}
				if (!boPacket.fromBytes(buf, Marshal.SizeOf(boPacket) )) {
					break;
				}
                lock (receivePacketsList) {
                    receivePacketsList.Add(boPacket);
                }
                break;
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
			case 16:
				Packet.GetBotMoveAnswerHeader bmHeader;
				bmHeader = new Packet.GetBotMoveAnswerHeader();
				if ( nextPacketSize < Marshal.SizeOf(bmHeader) ) {
					throw new Exception("Invalid length for GetBotMoveAnswer");
				}
				if (!bmHeader.fromBytes(buf, Marshal.SizeOf(bmHeader) )) {
					break;
				}
				Packet.GetBotMoveAnswer bmPacket;
				bmPacket = new Packet.GetBotMoveAnswer();
				bmPacket.header = bmHeader;
				bmPacket.commandsList = new ArrayList();
				bool haveErrorCommands = false;
				int readedOffset = Marshal.SizeOf(bmHeader);
				// Commands follow the header back to back, each starting with its type byte. The
				// loop runs until the packet ends rather than counting commandsNum. If commandsNum
				// is positive but no bytes follow the header, the answer is accepted with an empty
				// list.
				if (bmHeader.commandsNum > 0 && nextPacketSize > readedOffset) {
					do {
						haveErrorCommands = true;
						// Each command must fit completely inside the packet and parse. An unknown
						// type byte or a partial command rejects the whole answer.
						switch (buf[readedOffset]) {
							case Packet.GetBotMoveAnswerCommandMoveChooserTo.myType_:
								Packet.GetBotMoveAnswerCommandMoveChooserTo ans0;
								ans0 = new Packet.GetBotMoveAnswerCommandMoveChooserTo();
								if (readedOffset + Marshal.SizeOf(ans0) <= nextPacketSize && ans0.fromBytes(buf, readedOffset, Marshal.SizeOf(ans0) )) {
									bmPacket.commandsList.Add(ans0);
									readedOffset += Marshal.SizeOf(ans0);
									haveErrorCommands = false;
								}
								break;
							case Packet.GetBotMoveAnswerCommandChoose.myType_:
								Packet.GetBotMoveAnswerCommandChoose ans1;
								ans1 = new Packet.GetBotMoveAnswerCommandChoose();
								if (readedOffset + Marshal.SizeOf(ans1) <= nextPacketSize && ans1.fromBytes(buf, readedOffset, Marshal.SizeOf(ans1) )) {
									bmPacket.commandsList.Add(ans1);
									readedOffset += Marshal.SizeOf(ans1);
									haveErrorCommands = false;
								}
								break;
							case Packet.GetBotMoveAnswerCommandMove.myType_:
								Packet.GetBotMoveAnswerCommandMove ans2;
								ans2 = new Packet.GetBotMoveAnswerCommandMove();
								if (readedOffset + Marshal.SizeOf(ans2) <= nextPacketSize && ans2.fromBytes(buf, readedOffset, Marshal.SizeOf(ans2) )) {
									bmPacket.commandsList.Add(ans2);
									readedOffset += Marshal.SizeOf(ans2);
									haveErrorCommands = false;
								}
								break;
							case Packet.GetBotMoveAnswerCommandRotate.myType_:
								Packet.GetBotMoveAnswerCommandRotate ans3;
								ans3 = new Packet.GetBotMoveAnswerCommandRotate();
								if (readedOffset + Marshal.SizeOf(ans3) <= nextPacketSize && ans3.fromBytes(buf, readedOffset, Marshal.SizeOf(ans3) )) {
									bmPacket.commandsList.Add(ans3);
									readedOffset += Marshal.SizeOf(ans3);
									haveErrorCommands = false;
								}
								break;
							case Packet.GetBotMoveAnswerCommandPause.myType_:
								Packet.GetBotMoveAnswerCommandPause ans4;
								ans4 = new Packet.GetBotMoveAnswerCommandPause();
								if (readedOffset + Marshal.SizeOf(ans4) <= nextPacketSize && ans4.fromBytes(buf, readedOffset, Marshal.SizeOf(ans4) )) {
									bmPacket.commandsList.Add(ans4);
									readedOffset += Marshal.SizeOf(ans4);
									haveErrorCommands = false;
								}
								break;
						}
						// An offset is never advanced past a bad command, so stopping here also
						// prevents an endless loop.
						if (haveErrorCommands) {
							break;
						}
					} while (readedOffset < nextPacketSize);
				}
				// A rejected answer is not queued, and Update treats the silence as a timeout.
				if (!haveErrorCommands) {
					lock (receivePacketsList) {
						receivePacketsList.Add(bmPacket);
					}
				}
				break;
			default:
				throw new Exception("Unknown packet");                    
			}
		} catch( Exception e ) {
		}
	}
	/// <summary>
	/// Creates a fresh socket for each attempt. Failures raised before the asynchronous connect is
	/// under way return false and drop the socket.
	/// </summary>
	private bool ConnectToServer(string ipString, int port) {
		try {
			// устанавливаем удаленную точку для сокета
			IPAddress ipAddr = System.Net.IPAddress.Parse(ipString);
			IPEndPoint ipEndPoint = new System.Net.IPEndPoint(ipAddr, port);
			// создаем сокет Tcp/Ip
			clientSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			clientSocket.SendTimeout = 10*1000;
			clientSocket.ReceiveTimeout = 15*1000;
			// Completion arrives in ConnectCallback, possibly before this method returns; that is
			// why Update enters WAIT_TO_CONNECT_TO_SERVER first.
			clientSocket.BeginConnect(ipEndPoint, new AsyncCallback(ConnectCallback), this);
		} catch (Exception e) {
			clientSocket = null;
			return false;
		}
		return true;
	}
	/// <summary>
	/// EndConnect throws when the connect failed, so the catch reports failure; success and failure
	/// both go through ConnectWithServer.
	/// </summary>
	private static void ConnectCallback(IAsyncResult ar) {
		ClientWork cl = (ClientWork)ar.AsyncState;  // возвращаем назад опознавательный знак
		try {
			cl.clientSocket.EndConnect(ar);
			cl.ConnectWithServer(true); // получилось соединится - сообщаем об этом
		} catch (Exception e) {
			if (cl != null) {
				cl.ConnectWithServer(false); // соединиться не получилось - сообщаем об этом
			}
		}
	}
	/// <summary>
	/// Starts the asynchronous send. true means only that the send was started; whether it
	/// completed is reported to LastPacketSended.
	/// </summary>
	private bool SendPacketOnServer(byte [] buffer, int lengthSend) {
		if (clientSocket == null || (!clientSocket.Connected) || buffer.Length < 1 || lengthSend < 1) { // нет подключения к серверу!!
			return false;
		}
		if (buffer.Length < lengthSend) {
			return false;
		}
		// Cleared first so that a packet too large for the copy buffer cannot be resent as an
		// older one.
		currLastSendBufferBytes = 0;
		if (lastSendBuffer.Length >= lengthSend) {
			Buffer.BlockCopy(buffer, 0, lastSendBuffer, 0, lengthSend);
			currLastSendBufferBytes = lengthSend;
		}
		try {
			// начинаем асинхронную передачу данных удаленному хосту
			clientSocket.BeginSend(buffer, 0, lengthSend, 0, new AsyncCallback(SendCallback), this);
		} catch (Exception e) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// Sends the stored copy again without rebuilding it, so a resent request carries exactly the
	/// same bytes.
	/// </summary>
	private bool ResendLastSendedBuffer() {
		if (clientSocket == null || (!clientSocket.Connected) || currLastSendBufferBytes <= 0 || lastSendBuffer.Length < currLastSendBufferBytes) {
			return false;
		}
		try {
			// начинаем асинхронную передачу данных удаленному хосту
			clientSocket.BeginSend(lastSendBuffer, 0, currLastSendBufferBytes, 0, new AsyncCallback(SendCallback), this);
		} catch (Exception e) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// One-byte probe sent without blocking, so a stalled connection cannot freeze the frame. Only
	/// an exception that is not a SocketException makes it return false.
	/// </summary>
	public bool SendCheckByte() {
		if (clientSocket == null || (!clientSocket.Connected)) { // нет подключения к серверу!!
			return false;
		}
		// The caller's blocking mode is remembered so the normal path can restore it.
		bool prevBlocking = clientSocket.Blocking;
		try {
			clientSocket.Blocking = false;
			clientSocket.Send(checkBytes);
		} catch (SocketException sockerr) {
			int errorCode = sockerr.NativeErrorCode;
			if (errorCode.Equals(10035)) { // WSAEWOULDBLOCK: операция не завершилась немедленно
				return true;
			}
		} catch (Exception e) {
			return false;
		}
		clientSocket.Blocking = prevBlocking;
		return true;
	}
	/// <summary>
	/// EndSend completes the send. LastPacketSended then starts listening for the answer, so every
	/// request and every resend opens a new receive.
	/// </summary>
	private static void SendCallback(IAsyncResult ar) {
		ClientWork cl = (ClientWork)ar.AsyncState;
		try {
			// заканчиваем отправку данных двухточечного соединения и возвращаем количество отосланных байт
			int finishedBytes = cl.clientSocket.EndSend(ar);
			if (cl != null) {
				cl.LastPacketSended(null);
			}
        } catch (Exception e) {
			if (cl != null) {
				cl.LastPacketSended(e);
			}
		}
	}
	/// <summary>
	/// A failed send or a receive that cannot start leads to a reconnect only while waiting for an
	/// answer and after the socket has already dropped. Otherwise the waiting state's timeout
	/// handles it.
	/// </summary>
	private void LastPacketSended(Exception e) {
		bool errorDetected = false;
		if (e != null) {
			errorDetected = true;
		} else if (!StartReceiveDataFromServer()) {
			errorDetected = true;
		}
		if (errorDetected && state_ == ClientWorkState.WAIT_FOR_SERVER_ANSWER) {
			if (clientSocket == null || (!clientSocket.Connected)) { // нет подключения к серверу!!
				StartReconnectToServer();
			}
		}
	}
	/// <summary>
	/// Resets framing before listening, so bytes left over from an earlier answer cannot join the
	/// new one.
	/// </summary>
	private bool StartReceiveDataFromServer() {
		try {
			flgFoundBeginPacket = false;
			currEndReceiveBufferReadBytes = 0;
			clientSocket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, 0, new AsyncCallback(ReceiveCallback), this);
		} catch (Exception e) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// An exception thrown while handling the data is routed back with e set.
	/// </summary>
	private static void ReceiveCallback(IAsyncResult ar) {
		ClientWork cl = (ClientWork)ar.AsyncState;
		try {
			if (cl != null) {
				cl.ReceiveDataFromServer(null, ar);
			}
		} catch (Exception e) {
			if (cl != null) {
				cl.ReceiveDataFromServer(e, ar);
			}
		}
	}
	/// <summary>
	/// Frames one chunk. Bytes before the begin marker are skipped, and bytes after it are copied
	/// into endReceiveBuffer until an end marker appears or the buffer is full; the packet is then
	/// decoded. Otherwise another receive is chained. Example: in a 10-byte chunk with the begin
	/// marker at index 2 and the end marker at 9, bytes 3 to 8, six in all, are copied.
	/// </summary>
	private void ReceiveDataFromServer(Exception e, IAsyncResult ar) {
		// In this case the receive simply stops, and the pending request later times out into a
		// resend.
		if (e != null) {
			return;
		}
		int bytesRead = clientSocket.EndReceive(ar);
		if (bytesRead > 0) {
			int currI = 0;
			// The increment before the break skips the marker byte itself, so it is never copied.
			if (!flgFoundBeginPacket) {
				for (; currI < bytesRead; currI ++) {
					if (receiveBuffer[currI] == (byte)Packet.eCheckValues.BeginPacket) {
						currI ++;
						flgFoundBeginPacket = true;
						break;
					}
				}
			}
			bool receivedFullPacket = false;
			// Marker bytes are never stored, so the payload handed on excludes both markers.
			if (flgFoundBeginPacket) {
				for (; currI < bytesRead; currI ++) {
					if (receiveBuffer[currI] == (byte)Packet.eCheckValues.EndPacket) {
						receivedFullPacket = true;
					} else {
						if (currEndReceiveBufferReadBytes < endReceiveBuffer.Length) {
							endReceiveBuffer[currEndReceiveBufferReadBytes ++] = receiveBuffer[currI];
						}
						// A full buffer forces decoding even without an end marker, so a runaway
						// packet cannot overflow endReceiveBuffer.
						if (currEndReceiveBufferReadBytes >= endReceiveBuffer.Length) {
							receivedFullPacket = true;
						}
					}
				}
			}
			// After a decoded packet no further receive is started here; listening begins again
			// with the next send.
			if (receivedFullPacket) {
				ReceivePacketFromServer(endReceiveBuffer, currEndReceiveBufferReadBytes);
			} else { // пакет еще не получен полностью - читаем дальше
				clientSocket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, 0, new AsyncCallback(ReceiveCallback), this);
			}
		}
	}
}
