/*
 * Runs the matchmaking screen for a chosen bet as a state machine. Photon callbacks and the public
 * methods ServerAnswered and ClientQuestion change the state, while Update advances timers and
 * polls server operations each frame while the "room" scene is loaded. StartSearch connects to
 * Photon, and the client then joins a random room or, if none is open, creates a two-player room
 * and waits as Side.Player1. With two players in, each sends its profile through
 * SetChallengeValues, both run a random-value presence check and wait for avatars, and then the
 * host loads "online" for both. Timeouts while connecting or waiting for a joiner switch to a bot
 * opponent from the game server, and failures end in ERROR with a retry message.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class networkRoom : Photon.MonoBehaviour {
    /// <summary>
    /// Values stored in type; 0 means no side is chosen yet, as set in Start,
    /// OnPhotonRandomJoinFailed and OnPhotonPlayerDisconnected.
    /// </summary>
    public static class Side {
        public const int Player1 = 1;	// the room's creator
        public const int Player2 = 2;	// the player who joined
    }
    public Text player1NameText;
    public Text player1WinCountText;
    public Text player1FailCountText;
    public Text player1TowerText;

    public Text player2NameText;
    public Text player2WinCountText;
    public Text player2FailCountText;
    public Text player2TowerText;

    public Text betChallengeText;

    public string natFacilitatorIP;
    public int natFacilitatorPort;

    public string masterServerIP;
    public int masterServerPort;

    public float playerSearchTime;
    public float refreshServerListTime;
    public float loadingTime;
    public float noPlayersTime;

    /// <summary>
    /// Must be set before StartSearch: its betID goes into the Photon game version and the room
    /// name, and its betSum is sent with the bot request.
    /// </summary>
    internal Packet.GetBetsAnswerBetDcr betDcr;
    internal uint betLevelNum;

    internal float currentPlayerSearchTime;
    internal float currentRefreshServerListTime;
    internal float currentLoadingTime;
    internal float currentNoPlayersTime;

    internal int type;

    internal GameObject scripts;
    internal GameObject currentRoom;
    internal GameObject loadLvlSynchronizer;

    internal string tempPlayerName;
    internal string roomNameToConnect;
    internal HostData[] rooms;

    internal string player1Name;
    internal uint player1WinCount;
    internal uint player1FailCount;
    internal uint player1TowerHeight;
    internal stats statistics;
    internal utils tools;
    int i, j, k;
    int[] outputValue;

    internal bool searchStarted;
    internal bool masterServerRegistered;
    internal bool requestHostList;
    internal bool hostListReceived;
    internal bool connected;
    internal bool ready;
    internal bool tryToConnect;

    internal int opponentFound;
    internal int connectedToServer;
    internal List<int> opponentIndex;
    internal int currentOpponentIndex;
    ClientWork clientWork;

    //===================================
    public PlayerParams player2Params = new PlayerParams();

    /// <summary>
    /// Seconds spent in the current waiting state, advanced with Time.deltaTime in Update; most
    /// transitions reset it, so each limit counts from entering that state.
    /// </summary>
    float waitTime = 0;
    private ClientWork.ClientOperation getBotOperation = null;
    /// <summary>
    /// True once the master server or lobby is reached. Code that disconnects on purpose clears it
    /// first, so OnDisconnectedFromPhoton does not report that disconnect as an error.
    /// </summary>
    bool flgConnectToPhoton = false;

    /// <summary>
    /// Update does nothing in WAIT_FOR_BET_ROOM, SEARCH_FOR_ROOM, CREATE_ROOM or ERROR; those
    /// states are left only through StartSearch or the Photon callbacks.
    /// </summary>
    enum ENetworkRoomState
    {
        WAIT_FOR_BET_ROOM,
        CONNECT_TO_SERVER,
        SEARCH_FOR_ROOM,
        CREATE_ROOM,
        WAIT_FOR_CONNECT_TO_ROOM,
        CONNECTED_TO_ROOM,
        WAIT_FOR_CLIENT_QUESTION,
        WAIT_FOR_SERVER_ANSWER,
        WAIT_FOR_LOAD_PICTURE,
        SHOW_AVATAR_BEFORE_START,
        START_GET_BOT_OPPONENT,
        WAIT_GET_BOT_OPPONENT,
        START_GAME_WITH_BOT_OPPONENT,
        WAIT_START_GAME,
        WAIT_DISCONNECT,
        ERROR
    }

    ENetworkRoomState state_ = ENetworkRoomState.WAIT_FOR_BET_ROOM;

    ENetworkRoomState state
    {
        get { return state_; }
        set { state_ = value; }
    }

    //===================================

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        // Requires scene objects named "scripts" with ClientWork and "tools" with utils; the local
        // profile is read from clientWork.user.
        clientWork = GameObject.Find("scripts").GetComponent<ClientWork>();
        flgConnectToPhoton = false;
        // The chained assignment sets both autoCleanUpPlayerObjects and tryToConnect to false.
        tryToConnect = PhotonNetwork.autoCleanUpPlayerObjects = false;
        PhotonNetwork.autoJoinLobby = true;
        PhotonNetwork.automaticallySyncScene = true;
        // Both the serialization rate and the general send rate become 8 per second.
        PhotonNetwork.sendRateOnSerialize = PhotonNetwork.sendRate = 8;
        type = 0;
        opponentIndex = new List<int>();

        scripts = GameObject.Find("scripts");
        tools = GameObject.Find("tools").GetComponent<utils>();
        currentPlayerSearchTime = playerSearchTime;
        currentRefreshServerListTime = 0;
        currentLoadingTime = loadingTime;
        currentNoPlayersTime = noPlayersTime;
        // The player 1 panel always shows the local user, whether this client later becomes
        // Side.Player1 or Side.Player2.
        player1Name = player1NameText.text = clientWork.user.name;
		
		//localization from English to current language
		player1WinCount = clientWork.user.Wins;
		player1WinCountText.text = localizationScript.LocalizeString("Wins:")+" "+ clientWork.user.Wins.ToString();
		
		player1FailCount = clientWork.user.Fails;
		player1FailCountText.text = localizationScript.LocalizeString("Defeats:")+" "+ clientWork.user.Fails.ToString();
		
		player1TowerHeight = clientWork.user.maxTower;
		player1TowerText.text = localizationScript.LocalizeString("Tower:")+" "+ clientWork.user.maxTower.ToString();
        outputValue = new int[5];
        searchStarted = false;
        utils.ShowCrownsIfNeed(GameObject.Find("player1Avatar"), clientWork.user.PlaceCups, clientWork.user.PlaceMaxTower, clientWork.user.socialNetType);
        state = ENetworkRoomState.WAIT_FOR_BET_ROOM;
    }

    /// <summary>
    /// Does nothing unless the state is WAIT_FOR_BET_ROOM, so repeated calls while a search runs
    /// are ignored.
    /// </summary>
    public void StartSearch()
    {
        if (state == ENetworkRoomState.WAIT_FOR_BET_ROOM)
        {
            // Photon matches only clients with the same game version, so putting the bet ID into
            // it keeps players of different bets apart.
            PhotonNetwork.ConnectUsingSettings(Application.productName + "_v." + Application.version + " bet:" + betDcr.betID.ToString());
            // The server-params request is made at most once at a time; Update shows the
            // online-player count when it succeeds and then drops the operation.
            if (getServerParamsOperation == null)
            {
                getServerParamsOperation = new ClientWork.ClientOperation();
                clientWork.SendGetServerParams(betDcr.betID, ref getServerParamsOperation);
            }
            // Starts the 14 s limit of CONNECT_TO_SERVER.
            waitTime = 0;
            state = ENetworkRoomState.CONNECT_TO_SERVER;
        }
    }

    void StartJoinToRandomRoom()
    {
        // Clears the picture state so that a picture from an earlier opponent cannot satisfy
        // WAIT_FOR_LOAD_PICTURE.
        player2Params.loadingPicture = EPictureLoadingState.NOTHING_STATE;
        PhotonNetwork.JoinRandomRoom();
        state = ENetworkRoomState.SEARCH_FOR_ROOM;
    }

    /// <summary>
    /// Called automatically on photon Master Server connection.
    /// </summary>
    public void OnConnectedToMaster()
    {
        flgConnectToPhoton = true;
        if (state == ENetworkRoomState.CONNECT_TO_SERVER)
        {
            StartJoinToRandomRoom();
        }
    }

    public void OnJoinedLobby()
    {
        flgConnectToPhoton = true;
        if (state == ENetworkRoomState.CONNECT_TO_SERVER)
        {
            StartJoinToRandomRoom();
        }
    }

    /// <summary>
    /// A failed connection goes straight to ERROR without trying a bot opponent.
    /// </summary>
    public void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        flgConnectToPhoton = false;
        ShowChallengeSomethingWrong();
        state = ENetworkRoomState.ERROR;
    }

    /// <summary>
    /// Called by photon upon Disconnect from photon Master Server.
    /// </summary>
    public virtual void OnDisconnectedFromPhoton()
    {
        if (flgConnectToPhoton)
        {
            flgConnectToPhoton = false;
            ShowChallengeSomethingWrong();
            state = ENetworkRoomState.ERROR;
        }
    }

    public void OnReceivedRoomListUpdate()
    {
        if (PhotonNetwork.insideLobby)
        {
        }
    }

    /// <summary>
    /// In the creator's client type is already Side.Player1 from OnCreatedRoom, so only the joining
    /// client takes this branch.
    /// </summary>
    public void OnJoinedRoom()
    {
        if (type != Side.Player1)
        {
            type = Side.Player2;
            if(PhotonNetwork.room != null)
                PhotonNetwork.room.open = false;
            currentPlayerSearchTime = playerSearchTime;
            currentLoadingTime = loadingTime;
            currentNoPlayersTime = noPlayersTime;
            // Sends the local profile to the host as a buffered RPC. The uint fields are cast to
            // int, so a PlaceCups of 0xFFFFFFFF travels as -1, and a null social name or picture
            // URL is sent as an empty string.
            GameObject.Find("loadLevelSync").GetComponent<PhotonView>().RPC(
                "SetChallengeValues",
                PhotonTargets.OthersBuffered,
                (int)clientWork.user.socialNetType
                , clientWork.user.socialNetURL
                , clientWork.user.socialNetName == null ? string.Empty : clientWork.user.socialNetName
                , clientWork.user.socialNetPictureURL == null ? string.Empty : clientWork.user.socialNetPictureURL
                , (int)clientWork.user.userID
                , (int)clientWork.user.Wins
                , (int)clientWork.user.Fails
                , (int)clientWork.user.Cups
                , (int)clientWork.user.maxTower
                , (int)clientWork.user.GameFlags
                , (int)clientWork.user.PlaceCups
                , (int)clientWork.user.PlaceMaxTower
                , (int)clientWork.user.CoinsNum
            );

            // Leaving is no longer offered once an opponent is in the room.
            GameObject im = GameObject.Find("randomBackButton");
            if(im != null)
                im.GetComponent<Image>().enabled = false;

            searchStarted = true;
            ready = true;
            state = ENetworkRoomState.CONNECTED_TO_ROOM;
        }
    }

    /// <summary>
    /// There is no open room with this game version, so this client creates one and will wait in it
    /// as host.
    /// </summary>
    public void OnPhotonRandomJoinFailed()
    {
        type = 0;
        connected = false;

        // The name joins user name, a new Guid, wins, fails, max tower and bet ID, for example
        // "p1(<guid>,5,2,30,3)". A false return means the request was not sent, which leads to
        // ERROR.
        if (PhotonNetwork.CreateRoom(clientWork.user.name + "(" + System.Guid.NewGuid().ToString() + "," + clientWork.user.Wins + "," + clientWork.user.Fails + "," + clientWork.user.maxTower + "," + betDcr.betID + ")", new RoomOptions() { maxPlayers = 2 }, null))
        {
            state = ENetworkRoomState.CREATE_ROOM;
        }
        else
        {
            ShowChallengeSomethingWrong();
            state = ENetworkRoomState.ERROR;
        }
    }

    public void OnCreatedRoom()
    {
        // The room opens for joiners here; OnPhotonPlayerConnected and the 7 s timeout close it
        // again.
        PhotonNetwork.room.open = true;
        type = Side.Player1;
        connectedToServer = 2;
        requestHostList = false;
        // Resets the flag the host waits on in WAIT_FOR_LOAD_PICTURE, so a value left from an
        // earlier match cannot skip that wait.
        loadLevelSync.oponentLoadedSocialPicture = false;
        // waitTime is not reset on entry, so the 7 s limit includes the time spent in
        // CONNECT_TO_SERVER; for example, 3 s spent connecting leaves about 4 s for a joiner.
        state = ENetworkRoomState.WAIT_FOR_CONNECT_TO_ROOM;
    }

    /// <summary>
    /// Runs in the host's client when the second player arrives: it closes the full room and sends
    /// the host's profile to the joiner.
    /// </summary>
    public void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        if (PhotonNetwork.room != null && PhotonNetwork.room.playerCount > 1)
            PhotonNetwork.room.open = false;

        GameObject im = GameObject.Find("randomBackButton");
        if (im != null)
            im.GetComponent<Image>().enabled = false;

        currentPlayerSearchTime = playerSearchTime;
        GameObject.Find("loadLevelSync").GetComponent<PhotonView>().RPC(
            "SetChallengeValues",
            PhotonTargets.OthersBuffered,
            (int)clientWork.user.socialNetType
            , clientWork.user.socialNetURL
            , clientWork.user.socialNetName == null ? string.Empty : clientWork.user.socialNetName
            , clientWork.user.socialNetPictureURL == null ? string.Empty : clientWork.user.socialNetPictureURL
            , (int)clientWork.user.userID
            , (int)clientWork.user.Wins
            , (int)clientWork.user.Fails
            , (int)clientWork.user.Cups
            , (int)clientWork.user.maxTower
            , (int)clientWork.user.GameFlags
            , (int)clientWork.user.PlaceCups
            , (int)clientWork.user.PlaceMaxTower
            , (int)clientWork.user.CoinsNum
        );

        ready = true;
        state = ENetworkRoomState.CONNECTED_TO_ROOM;
    }

    /// <summary>
    /// An opponent leaving ends the Photon session; if the "online" match scene is loaded, the
    /// local player is shown as the winner.
    /// </summary>
    public void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        PhotonNetwork.Disconnect();
        flgConnectToPhoton = false;
        type = 0;
        connected = false;
        connectedToServer = 0;
        if (Application.loadedLevelName == "online")
        {
            GameObject.Find("onlineModeScript").GetComponent<onlineMode>().showGameOverMenuWin(true);
        }
    }

    /// <summary>
    /// Presence-check value set by Player2 in CONNECTED_TO_ROOM and compared in ServerAnswered.
    /// </summary>
    int clientRandVal;

    /// <summary>
    /// Moves on only for Player2 in WAIT_FOR_SERVER_ANSWER with an echo of its own clientRandVal;
    /// any other call ends in ERROR.
    /// </summary>
    public void ServerAnswered(int randVal)
    {
        if (randVal == clientRandVal && type == Side.Player2 && state == ENetworkRoomState.WAIT_FOR_SERVER_ANSWER)
        {
            waitTime = 0;
            state = ENetworkRoomState.WAIT_FOR_LOAD_PICTURE;
        }
        else
        {
            ShowChallengeSomethingWrong();
            state = ENetworkRoomState.ERROR;
        }
    }

    /// <summary>
    /// The host answers only while waiting for the question, echoing randVal through
    /// ServerToClientIamHere; a question on any other side or in any other state ends in ERROR.
    /// </summary>
    public void ClientQuestion(int randVal)
    {
        if (type == Side.Player1 && state == ENetworkRoomState.WAIT_FOR_CLIENT_QUESTION)
        {
            GameObject.Find("loadLevelSync").GetComponent<PhotonView>().RPC("ServerToClientIamHere", PhotonTargets.Others, randVal);
            waitTime = 0;
            state = ENetworkRoomState.WAIT_FOR_LOAD_PICTURE;
        }
        else
        {
            ShowChallengeSomethingWrong();
            state = ENetworkRoomState.ERROR;
        }
    }

    /// <summary>
    /// Acts only in the room scene while hosting a room that has no joiner yet: pausing disconnects
    /// from Photon, and WAIT_DISCONNECT reports an error after 10 s.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (Application.loadedLevelName != "room")
            return;
        if (pause && state == ENetworkRoomState.WAIT_FOR_CONNECT_TO_ROOM)
        {
            PhotonNetwork.Disconnect();
            waitTime = 0;
            state = ENetworkRoomState.WAIT_DISCONNECT;
        }
    }

    private ClientWork.ClientOperation getServerParamsOperation = null;

    void Update()
    {
        // The state machine runs only in the "room" scene, so the WAIT_START_GAME timeout stops
        // counting once the match scene has replaced it.
        if(Application.loadedLevelName != "room")
            return;

        if (getServerParamsOperation != null && getServerParamsOperation.state == ClientWork.EOperationState.SUCCESS)
        {
            GameObject.Find("playersOnlineText").GetComponent<Text>().text = localizationScript.LocalizeString("Players Online:") + " " + clientWork.user.lastServerParams.usersOnline.ToString();
            GameObject.Find("playersOnlineText").GetComponent<Text>().enabled = true;
            getServerParamsOperation = null;
        }

        switch (state)
        {
            case ENetworkRoomState.WAIT_FOR_BET_ROOM:
                break;
            // If no master or lobby callback arrives within 14 s, the client falls back to a bot.
            // Once connected, SEARCH_FOR_ROOM and CREATE_ROOM have no timeout and wait for Photon
            // callbacks.
            case ENetworkRoomState.CONNECT_TO_SERVER:
                waitTime += Time.deltaTime;
                if (waitTime > 14.0f)
                {
                    waitTime = 0.0f;
                    state = ENetworkRoomState.START_GET_BOT_OPPONENT;
                }
                break;
            case ENetworkRoomState.SEARCH_FOR_ROOM:
                break;
            case ENetworkRoomState.CREATE_ROOM:
                break;
            case ENetworkRoomState.WAIT_FOR_CONNECT_TO_ROOM:
                waitTime += Time.deltaTime;
                // No joiner within the limit: the room is closed and left, and a bot is requested
                // instead.
                if (waitTime > 7.0f)
                {
                    if (PhotonNetwork.room != null)
                    {
                        PhotonNetwork.room.open = false;
                        PhotonNetwork.LeaveRoom();
                    }
                    // The flag is cleared before disconnecting so the disconnect callback does not
                    // report an error.
                    if (flgConnectToPhoton)
                    {
                        flgConnectToPhoton = false;
                        PhotonNetwork.Disconnect();
                    }
                    waitTime = 0.0f;
                    state = ENetworkRoomState.START_GET_BOT_OPPONENT;
                }
                break;
            // Passes through in one frame: Player2 starts the presence check and Player1 starts
            // waiting for it, and each then has 10 s.
            case ENetworkRoomState.CONNECTED_TO_ROOM:
                waitTime = 0;
                if (type == Side.Player2)
                {
                    // Milliseconds since startup serve as the check value; for example, 12.3456 s
                    // gives 12345.
                    clientRandVal = (int)(Time.realtimeSinceStartup * 1000.0f);
                    GameObject.Find("loadLevelSync").GetComponent<PhotonView>().RPC("ClientAreYouHere", PhotonTargets.Others, clientRandVal);
                    state = ENetworkRoomState.WAIT_FOR_SERVER_ANSWER;
                }
                else
                {
                    state = ENetworkRoomState.WAIT_FOR_CLIENT_QUESTION;
                }
                break;
            case ENetworkRoomState.WAIT_FOR_CLIENT_QUESTION:
                waitTime += Time.deltaTime;
                if (waitTime > 10.0f)
                {
                    ShowChallengeSomethingWrong();
                    state = ENetworkRoomState.ERROR;
                }
                break;
            case ENetworkRoomState.WAIT_FOR_SERVER_ANSWER:
                waitTime += Time.deltaTime;
                if (waitTime > 10.0f)
                {
                    ShowChallengeSomethingWrong();
                    state = ENetworkRoomState.ERROR;
                }
                break;
            case ENetworkRoomState.WAIT_FOR_LOAD_PICTURE:
                waitTime += Time.deltaTime;
                if (type == Side.Player2)
                {
                    // Player2 moves on once the opponent's picture has loaded or after 10 s, tells
                    // the host through OponentPhotoWasLevel, and then waits for the host's
                    // LoadLevel.
                    if (player2Params.loadingPicture == EPictureLoadingState.LOADED_STATE || waitTime > 10.0f)
                    {
                        currentPlayerSearchTime = playerSearchTime;
                        StopAnimationAndShowOponentAvatar();
                        ready = false;
                        searchStarted = false;

                        GameObject.Find("loadLevelSync").GetComponent<PhotonView>().RPC("OponentPhotoWasLevel", PhotonTargets.OthersBuffered);
                        waitTime = 0;
                        clientWork.user.flgPlayWithBot = false;
                        state = ENetworkRoomState.WAIT_START_GAME;
                    }
                }
                else // master client wait OponentPhotoWasLevel via photon messages
                {
                    // The host waits for loadLevelSync.oponentLoadedSocialPicture or for 12 s, two
                    // seconds more than Player2's limit.
                    if (loadLevelSync.oponentLoadedSocialPicture || waitTime > 12.0f)
                    {
                        StopAnimationAndShowOponentAvatar();
                        if (player2Params.loadingPicture == EPictureLoadingState.LOADED_STATE)
                        {
                            // Marks the loaded picture as already handled.
                            player2Params.loadingPicture = EPictureLoadingState.LOADED_CHECKED_STATE;
                        }
                        currentPlayerSearchTime = playerSearchTime;
                        currentLoadingTime = loadingTime;
                        currentNoPlayersTime = noPlayersTime;
                        ready = false;
                        waitTime = 0.0f;
                        state = ENetworkRoomState.SHOW_AVATAR_BEFORE_START;
                    }
                }
                break;
            case ENetworkRoomState.SHOW_AVATAR_BEFORE_START:
                waitTime += Time.deltaTime;
                // After the avatar has been shown for 2 s, the host loads "online" through a
                // buffered RPC to all players, itself included.
                if (waitTime >= 2.0f)
                {
                    GameObject.Find("loadLevelSync").GetComponent<PhotonView>().RPC("LoadLevel", PhotonTargets.AllBuffered, "online");
                    clientWork.user.flgPlayWithBot = false;
                    state = ENetworkRoomState.WAIT_START_GAME;
                }
                break;

            case ENetworkRoomState.START_GET_BOT_OPPONENT:
                // Each request gets a new operation; a false return from SendGetBotOpponent means
                // the request was not sent.
                getBotOperation = new ClientWork.ClientOperation();
                if (clientWork.SendGetBotOpponent(betDcr.betSum, ref getBotOperation))
                    state = ENetworkRoomState.WAIT_GET_BOT_OPPONENT;
                else
                {
                    ShowChallengeSomethingWrong();
                    state = ENetworkRoomState.ERROR;
                }
                break;

            case ENetworkRoomState.WAIT_GET_BOT_OPPONENT:
                // This state has no timeout and waits until the operation reports SUCCESS or FAIL.
                if (getBotOperation.state == ClientWork.EOperationState.SUCCESS)
                {
                    if (clientWork.user.botAnswer.serverError == 0)
                    {
                        // Photon is not needed for a bot match; the flag is cleared first so the
                        // disconnect is not reported as an error.
                        if (flgConnectToPhoton)
                        {
                            flgConnectToPhoton = false;
                            PhotonNetwork.Disconnect();
                        }

                        GameObject im = GameObject.Find("randomBackButton");
                        if (im != null)
                            im.GetComponent<Image>().enabled = false;

                        // The bot's null social name makes player2Params.name fall back to its
                        // userID, and LOADED_STATE marks its picture as ready without a download.
                        player2Params.userID = clientWork.user.botAnswer.opponentUserID;
                        player2Params.CoinsNum = clientWork.user.botAnswer.opponentCoinsNum;
                        player2Params.Cups = clientWork.user.botAnswer.opponentCups;
                        player2Params.Fails = clientWork.user.botAnswer.opponentFails;
                        player2Params.maxTower = clientWork.user.botAnswer.opponentMaxTower;
                        player2Params.PlaceCups = clientWork.user.botAnswer.opponentCupsPlace;
                        player2Params.PlaceMaxTower = clientWork.user.botAnswer.opponentTowerPlace;
                        player2Params.Wins = clientWork.user.botAnswer.opponentWins;
                        player2Params.socialNetType = 0;
                        player2Params.socialNetName = null;
                        player2Params.loadingPicture = EPictureLoadingState.LOADED_STATE;
                        updateFromPlayer2Params();

                        currentPlayerSearchTime = playerSearchTime;
                        StopAnimationAndShowOponentAvatar();
                        ready = false;
                        searchStarted = false;
                        waitTime = 0;
                        clientWork.user.flgPlayWithBot = true;

                        waitTime = 0;
                        state = ENetworkRoomState.START_GAME_WITH_BOT_OPPONENT;
                    }
                    else
                    {
                        // A nonzero server error means no bot was given for this bet (not enough
                        // coins, or a bet the server does not offer).
                        ShowChallengeSomethingWrong();
                        state = ENetworkRoomState.ERROR;
                    }
                }
                else if (getBotOperation.state == ClientWork.EOperationState.FAIL)
                {
                    ShowChallengeSomethingWrong();
                    state = ENetworkRoomState.ERROR;
                }
                break;

            // Shows the bot for 2 s, then loads the match scene locally, without Photon.
            case ENetworkRoomState.START_GAME_WITH_BOT_OPPONENT:
                waitTime += Time.deltaTime;
                if (waitTime > 2.0f)
                {
                    waitTime = 0.0f;
                    clientWork.user.flgPlayWithBot = true;
                    Application.LoadLevel("online");
                    state = ENetworkRoomState.WAIT_START_GAME;
                }
                break;

            // If the "online" scene has not replaced this one within 17 s, the search ends in
            // ERROR.
            case ENetworkRoomState.WAIT_START_GAME:
                waitTime += Time.deltaTime;
                if (waitTime > 17.0f)
                {
                    waitTime = 0;
                    ShowChallengeSomethingWrong();
                    state = ENetworkRoomState.ERROR;
                }
                break;
            case ENetworkRoomState.WAIT_DISCONNECT:
                // WAIT_DISCONNECT, entered from OnApplicationPause, reports an error after 10 s
                // unless a callback changes the state first.
                waitTime += Time.deltaTime;
                if (waitTime > 10.0f)
                {
                    waitTime = 0;
                    ShowChallengeSomethingWrong();
                    state = ENetworkRoomState.ERROR;
                }
                break;
        }
    }

    /// <summary>
    /// Stops the search sound and animations, hides the online-player count and shows the opponent
    /// panel.
    /// </summary>
    public void StopAnimationAndShowOponentAvatar()
    {
        tools.stopSFXPlayClip();
        tools.disableAllAndAnimations(GameObject.Find("randomAnim"));
        tools.disableAllAndAnimations(GameObject.Find("searchText"));
        tools.disableAllImagesAndText(GameObject.Find("playersOnlineText"));
        tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("player2BackImage"));
    }

    /// <summary>
    /// Shows the retry text only when the challenge panel exists, but always re-enables the back
    /// button so the player can leave.
    /// </summary>
    private void ShowChallengeSomethingWrong()
    {
        if (GameObject.Find("challengeBackImage") != null)
        {
            tools.stopSFXPlayClip();
            GameObject swText = GameObject.Find("somethingWrongTryAgainText");
            if (swText != null)
                utils.sEnableAllImagesAndText(swText);
            utils.sDisableAllAndAnimations(GameObject.Find("searchText"));
            utils.sDisableAllAndAnimations(GameObject.Find("playersOnlineText"));
        }
        GameObject im = GameObject.Find("randomBackButton");
        if (im != null)
            im.GetComponent<Image>().enabled = true;
    }

    /// <summary>
    /// Transfers ownership of the given view to the requesting player.
    /// </summary>
    /// <param name="viewAndPlayer">The view and the player as an object array</param>
    public void OnOwnershipRequest(object[] viewAndPlayer)
    {
        PhotonView view = viewAndPlayer[0] as PhotonView;
        PhotonPlayer requestingPlayer = viewAndPlayer[1] as PhotonPlayer;
        view.TransferOwnership(requestingPlayer.ID);
    }

    /// <summary>
    /// Only noInternetConnectionText is checked for null, so every other object named here must
    /// exist. Shows the no-connection overlay with the given text, restarts the four dot animations
    /// from their first frame, and hides the bids back button while the overlay shows.
    /// </summary>
    public void ShowSomethingWrong(string text)
    {
        GameObject nicText = GameObject.Find("noInternetConnectionText");
        if (nicText != null)
            nicText.GetComponent<Text>().text = text;

        GameObject.Find("checkInternetConnectionText").GetComponent<Text>().enabled = false;
        Image fogImage = GameObject.Find("gameOverFogFromHighToLow").GetComponent<Image>();

        GameObject.Find("point4Text").GetComponent<Animator>().enabled = true;
        GameObject.Find("point3Text").GetComponent<Animator>().enabled = true;
        GameObject.Find("point2Text").GetComponent<Animator>().enabled = true;
        GameObject.Find("point1Text").GetComponent<Animator>().enabled = true;

        GameObject.Find("point4Text").GetComponent<Text>().enabled = true;
        GameObject.Find("point3Text").GetComponent<Text>().enabled = true;
        GameObject.Find("point2Text").GetComponent<Text>().enabled = true;
        GameObject.Find("point1Text").GetComponent<Text>().enabled = true;
        GameObject.Find("noInternetConnectionText").GetComponent<Text>().enabled = true;

        fogImage.enabled = true;

        GameObject.Find("point1Text").GetComponent<Animator>().Play("point1Scale", -1, 0f);
        GameObject.Find("point2Text").GetComponent<Animator>().Play("point2Scale", -1, 0f);
        GameObject.Find("point3Text").GetComponent<Animator>().Play("point3Scale", -1, 0f);
        GameObject.Find("point4Text").GetComponent<Animator>().Play("point4Scale", -1, 0f);

        GameObject.Find("noInternetConnectionBack").GetComponent<Image>().enabled = true;
        GameObject.Find("bidsBackButton").GetComponent<Image>().enabled = false;
    }

    /// <summary>
    /// Reverses ShowSomethingWrong and rewinds the dot animations to their start.
    /// </summary>
    public void HideSomethingWrong()
    {
        GameObject.Find("checkInternetConnectionText").GetComponent<Text>().enabled = false;
        Image fogImage = GameObject.Find("gameOverFogFromHighToLow").GetComponent<Image>();

        GameObject.Find("point4Text").GetComponent<Animator>().enabled = false;
        GameObject.Find("point3Text").GetComponent<Animator>().enabled = false;
        GameObject.Find("point2Text").GetComponent<Animator>().enabled = false;
        GameObject.Find("point1Text").GetComponent<Animator>().enabled = false;

        GameObject.Find("point4Text").GetComponent<Text>().enabled = false;
        GameObject.Find("point3Text").GetComponent<Text>().enabled = false;
        GameObject.Find("point2Text").GetComponent<Text>().enabled = false;
        GameObject.Find("point1Text").GetComponent<Text>().enabled = false;
        GameObject.Find("noInternetConnectionText").GetComponent<Text>().enabled = false;

        fogImage.enabled = false;

        GameObject.Find("point1Text").GetComponent<Animator>().Play("point1Scale", -1, 0f);
        GameObject.Find("point2Text").GetComponent<Animator>().Play("point2Scale", -1, 0f);
        GameObject.Find("point3Text").GetComponent<Animator>().Play("point3Scale", -1, 0f);
        GameObject.Find("point4Text").GetComponent<Animator>().Play("point4Scale", -1, 0f);

        GameObject.Find("noInternetConnectionBack").GetComponent<Image>().enabled = false;
        GameObject.Find("bidsBackButton").GetComponent<Image>().enabled = true;
    }

    //=======
    public void updateFromPlayer2Params()
    {
        player2NameText.text = player2Params.name;
        player2WinCountText.text = localizationScript.LocalizeString("Wins:") + " " + player2Params.Wins.ToString();
        player2FailCountText.text = localizationScript.LocalizeString("Defeats:") + " " + player2Params.Fails.ToString();
        player2TowerText.text = localizationScript.LocalizeString("Tower:") + " " + player2Params.maxTower.ToString();
        utils.ShowCrownsIfNeed(GameObject.Find("player2Avatar"), player2Params.PlaceCups, player2Params.PlaceMaxTower, player2Params.socialNetType);
    }

    //=======
}
