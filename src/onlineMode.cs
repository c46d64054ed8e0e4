/*
 * Runs one two-player stone-stacking match in a Unity scene, either against a peer over Photon or
 * against a bot whose moves come from the game server through ClientWork. Start charges the bet,
 * and the state machine in Update then loops PLACE_STONE, WAIT_FOR_USER_SET_STONE,
 * WAITING_FOR_STOP_STONES and END_MOVE until a timeout, a loss of focus or a peer RPC leads to
 * END_GAME. playerState names the side whose turn it is and networkRoom.type names the local side;
 * both peers flip playerState at the end of each move. In bot games LateUpdate polls the server
 * for bot commands and FixedUpdate plays them on the opponent chooser and on the held stone.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Derives from Photon.MonoBehaviour, which supplies the photonView used by RequestNetworkOwner.
/// Every method marked PunRPC in this class is invoked by name on the peer's copy of this component
/// through GetComponent&lt;PhotonView&gt;().RPC, so renaming one of them breaks the call on the
/// other side. The integer fields i and j are shared loop counters: placeStone, setCurrentStone,
/// makeAllStonesDynamic, refreshCameraPos and the stone helpers all loop on the field i, so none of
/// them may call another of them from inside its loop.
/// </summary>
public class onlineMode : Photon.MonoBehaviour
{
    /// <summary>
    /// Non-generic IComparer for ArrayList.Sort that orders GameObjects by the mass of their
    /// Rigidbody2D, lightest first. GetStonesToStayOn uses it to top up its candidate list with the
    /// lightest remaining chooser stones. Every element passed to it must be a GameObject that
    /// carries a Rigidbody2D, because both arguments are cast directly and read without a check.
    /// </summary>
    public class GORBodyMassSort : IComparer
    {
        public GORBodyMassSort()
        {
        }

        public int Compare(System.Object x, System.Object y)
        {
            GameObject xGOR = (GameObject)x;
            GameObject yGOR = (GameObject)y;

            // Comparer.Default compares the two boxed float masses, so for masses 1.5 and 3.0 the
            // result is negative and the 1.5 stone sorts first. Equal masses return 0, and
            // ArrayList.Sort is not stable, so the relative order of equal-mass stones is not
            // fixed.
            return Comparer.Default.Compare(xGOR.GetComponent<Rigidbody2D>().mass, yGOR.GetComponent<Rigidbody2D>().mass);
        }
    }

    /// <summary>
    /// Entry in the chat display queue chatMessagesList. flgMyMessage selects the player1 panel for
    /// local messages and the player2 panel for the peer's or the bot's messages. messageID indexes
    /// chatMessages, and ShowChatMessage drops any ID outside that array.
    /// </summary>
    public class chatMessageClass
    {
        public bool flgMyMessage = false;
        public int messageID = 0;

        public chatMessageClass(bool FlgMyMessage, int MessageID)
        {
            flgMyMessage = FlgMyMessage;
            messageID = MessageID;
        }
    }

    /// <summary>
    /// Phases of the match that Update switches on. INVALID_SUB_BET_ONLINE_MODE and
    /// GAME_ONLINE_MODE have no case of their own, so they fall into the empty default and the
    /// machine stands still. EndAndSomethingWrong relies on this to halt the match after a failure.
    /// </summary>
    enum EOnlineModeState
    {
        WAIT_FOR_SUB_BET_CREDITS_ONLINE_MODE = 0,
        INVALID_SUB_BET_ONLINE_MODE,
        PLACE_STONE,
        WAIT_FOR_USER_SET_STONE,
        WAITING_FOR_STOP_STONES,
        END_MOVE,
        END_GAME,
        GAME_ONLINE_MODE
    };

    /// <summary>
    /// Tracks which server request the bot poller in UpdateBotWorkIfNeed is running. Every state
    /// except BOT_WORK_GET_MOVE sends exactly one request, waits for the answer and then returns to
    /// BOT_WORK_GET_MOVE. The answer type of a GET_MOVE reply decides which request comes next.
    /// </summary>
    enum EBotWorkState
    {
        BOT_WORK_GET_MOVE = 0,
        BOT_WORK_GET_BOT_STONES,
        BOT_WORK_GET_PLACED_STONES,
        BOT_WORK_GET_UP_EDGE,
        BOT_WORK_GET_BOT_BIGGEST_PLACE,
        BOT_WORK_SEND_BOT_CHOOSED_STONE
    };

    /// <summary>
    /// Substates of the bot command executor in FixedUpdate. Each DELAY or PAUSE state counts
    /// pauseMS down in fixed steps and then resumes a fixed parent: ROTATE_STONE_DELAY goes to
    /// ROTATE_STONE, MOVE_DELAY to MOVE_STONE, DO_STONE_ACTION_DELAY to DO_STONE_ACTION, and
    /// CHOOSE_PAUSE to whatever returnBotWorkState holds.
    /// </summary>
    enum EBotWorkDoCommandsState
    {
        BOT_WORK_DO_COMMANDS = 0,
        BOT_WORK_START_CHOOSE_STONE,
        BOT_WORK_LEFT_CHOOSE_STONE_IN_CHOOSER,
        BOT_WORK_RIGHT_CHOOSE_STONE_IN_CHOOSER,
        BOT_WORK_CHOOSE_PAUSE,
        BOT_WORK_GET_FROM_CHOOSER_STONE,
        BOT_WORK_ROTATE_STONE,
        BOT_WORK_ROTATE_LEFT_STONE,
        BOT_WORK_ROTATE_RIGHT_STONE,
        BOT_WORK_ROTATE_STONE_DELAY,
        BOT_WORK_PAUSE,
        BOT_WORK_MOVE_STONE,
        BOT_WORK_MOVE_DELAY,
        BOT_WORK_NOTHING,
        BOT_WORK_DO_STONE_ACTION,
        BOT_WORK_DO_STONE_ACTION_DELAY,
        BOT_WORK_DO_STONE_ACTION_ROTATE,
        BOT_WORK_DO_STONE_ACTION_ROTATE_LEFT,
        BOT_WORK_DO_STONE_ACTION_ROTATE_RIGHT,
        BOT_WORK_DO_STONE_ACTION_ROTATE_DELAY
    };

    /// <summary>
    /// Every transition of the match machine writes through this property. Update, the RPC
    /// handlers, SetMoveNow, ToWaitStayMode and both game-over methods all assign it.
    /// </summary>
    private EOnlineModeState state
    {
        get { return state_; }
        set { state_ = value; }
    }

    /// <summary>
    /// Starts in the bet-waiting phase, so nothing reaches PLACE_STONE until the server has
    /// confirmed that the bet credits were taken.
    /// </summary>
    private EOnlineModeState state_ = EOnlineModeState.WAIT_FOR_SUB_BET_CREDITS_ONLINE_MODE;	//current state machine state

    /// <summary>
    /// Test towers for bot games are laid out along x from this start at the spacing given below.
    /// With four towers their x positions are 500, 800, 1100 and 1400, all at y 0.
    /// </summary>
    const float cStartTestTowersX = 500.0f;
    const float cTestTowersDistanceX = 300.0f;
    const int cStartCheckMoveStonesNum = 2;

    public Camera cameraMain;                   //main camera
    public bool dragOn = false;                 //dragging state
    internal bool showGOMenu = false;           //is game over menu is shown
    internal bool showSaveMenu = false;         //is save menu is shown
    internal bool showGift = false;             //is gift is shown
    internal bool towerReturned = false;        //is tower returned menu is shown
    internal bool stonePlaced = false;          //is stone placed
    internal bool showOnce = false;             //is game over menu shown once
    internal bool playbackRecord = false;       //is playbackRecord playing
    internal GameObject firstStone = null;      //first placed stone
    internal GameObject lastStone = null;       //last placed stone
    internal GameObject currentStone = null;    //current placed stone
    internal GameObject tools;                  //tools gameobject handler
    internal int stoneCount = 0;                //total placed stone count
    internal int prevStoneCount = 0;            //previous placed stone count
    internal int stoneIndex = 0;                //current stone index in prefab array
    internal int recordIndex;                   //current record index
    internal int gift = 0;                      //0 - no gift, 1 - coins gift, 2 - star gift
    public GameObject[] stones = null;          //stones prefab array
    public GameObject worldCanvas;              //canvas object
    public GameObject coinsText;                //coins text
    public GameObject ground;                   //ground object
    public GameObject saveBackground;           //save menu background
    public GameObject music;                    //music object
    public GameObject sfx;                      //sfx object
    public GameObject stoneCountText;			//stone count text object
    public Text player1TimerText;
    public Text player2TimerText;
    /// <summary>
    /// Holds up to three objects named winCup1 to winCup3, collected in Start. Any name that is not
    /// found is skipped, so the list can hold fewer than three entries. showGameOverMenuWin hides
    /// the images at indexes 0, 1 and 2.
    /// </summary>
    ArrayList winCupsArray = new ArrayList();
    public int currentMenuIndex = 0;            //current menu index: 0 - main menu, 1 - game over or gift available menu
    public int playerState;                     //current player state for playing multiplayer

    /// <summary>
    /// The position in this array is the chat message ID that goes to the peer by RPC, to the bot
    /// server as lastMessageID, and back in bot answers. Both sides must therefore keep the same
    /// order. PrepareChat overwrites each entry with its localized text, so after Start the array
    /// holds display strings.
    /// </summary>
    string[] chatMessages = new string[]
    {
      "Hi",
      "Surrender!",
      "Master!",
      "Watch me do it!",
      "Good game",
      "Oops!",
      "ha ha!",
      "Fall!",
      "You're lucky!",
      "It’s over...",
      "Oh nooo!..",
      "To where?"
    };

    /// <summary>
    /// removeCurrentStones reads these two arrays with the same index as stones, so both must be at
    /// least as long as stones before it is called.
    /// </summary>
    internal Vector3[] stonesPosBegin;          //stones beginning positions
    internal Quaternion[] stonesRotationBegin;  //stones beginning rotations
    internal List<Transform> stoneTransforms = null;    //stone transforms list
    internal List<List<float>> transformsRecord = null; //record list

    /// <summary>
    /// The next group of fields drives the stop detection in WAITING_FOR_STOP_STONES. The position
    /// of lastStone is sampled about once a second, and lastDistance keeps how far it moved between
    /// the last two samples.
    /// </summary>
    internal float lastCheckTime = 0.0f;        //time from last check
    internal float currCheckTime = 0.0f;        //current check time
    internal GameObject lastCheckStone = null;  //lastCheckStone
    Vector3 tempVec;                            //some temp Vector3 object
    internal Vector2 lastCheckTimePosition;     //stone position last check time
    internal float lastDistance;                //length from lastposition
    /// <summary>
    /// Seconds spent in the current WAITING_FOR_STOP_STONES phase. ToWaitStayMode resets it, and
    /// only the client with takePhysics set advances it.
    /// </summary>
    internal float waitToStopStonesTime = 0.0f; //time for stopping stones

    bool prevStoneState = false;                //for disabling/enabling stoneDrag script related to stoneState(true or false)
    bool prevDragOn = false;                    //current stone is moving
    bool firstStoneFound = false;               //for playing animation only once
    stats statistics;

    /// <summary>
    /// thinkTime is the per-move time limit in seconds. It is used both to set the deadline and as
    /// the upper bound in the timer sanity check.
    /// </summary>
    public float recordTime;                    //time interval to save stone parameters
    public float playbackTime;                  //time interval to play all record
    public float thinkTime;                     //время, все е данной игроку для установки камня, в секундах

    internal float currentRecordTime = 0.0f;    //current record time
    internal float currentPlaybackTime = 0.0f;  //current playback time
    /// <summary>
    /// After StartTimeMove this field holds an absolute deadline in Time.realtimeSinceStartup
    /// seconds, not the time left. TimeToEndMove subtracts the current time from it. Start only
    /// seeds it with thinkTime before the first move.
    /// </summary>
    internal float currentPlayerThinkTime;      //время, которое осталось у данного игрока для установки камня, в секундах
    internal float currentPlayerTimeout;        //время задержки между установкой камней

    /// <summary>
    /// Seconds since the game-over screen appeared. END_GAME returns to the room scene once this
    /// passes 30.
    /// </summary>
    internal float showGOTime = 0.0f;           //time for showing game over menu

    GameObject[] tempStones = null;             //some temp array for stones
    internal int prevPlayerState = 0;           //previous player state (for playing sound transition)

    GameObject unityNetworkHandler = null;      //unityNetworkHandler from Start

    GameObject scripts = null;                  //scripts from Start
    ClientWork clientWork = null;               //clientWork from Start

    /// <summary>
    /// Shared loop counters for several methods. A method that loops on i must not call another
    /// method that also loops on i while its own loop is running.
    /// </summary>
    int i = 0;
    int j = 0;

    ClientWork.ClientOperation betOperation; //bet operation
    bool prevWaitToStopStones = false;              //when first time get flag AreYouInWaitStonesModeAndNotTakePhysics
    /// <summary>
    /// Taken from networkRoom.player2Params in Start, in bot games as well. Supplies the opponent's
    /// name, picture and ID for the UI and for the win, lose and bet calls to the server.
    /// </summary>
    PlayerParams oponent;                           //oponent object

    /// <summary>
    /// True while this client runs the physics of the current move: it is set for the active player
    /// and for the host of a bot move. WAITING_FOR_STOP_STONES does nothing without it, and
    /// OpponentTakePhysics clears it when the peer takes over.
    /// </summary>
    bool takePhysics = false;                   //take physics
    GameObject chatCloseButton = null;          //close button for chat
    GameObject chatTable = null;                //object, in which we need to prepare all messages
    GameObject chatButton = null;               //button for chat
    int currentCupToshowID = 0;                 //cup show now
    /// <summary>
    /// Set only by showGameOverMenuWin. It lets END_GAME run the animated count of the cups won.
    /// </summary>
    bool flgWinNow = false;                     //need to show win menu
    float timeShowCups = 0.0f;                  //time
    float timeShowCountCups = 0.0f;             //time for show count Cup
    int countCups = 0;                          //count cups to show
    int needCountCups = 0;                      //need count cups
    /// <summary>
    /// Amount added to countCups per tick of the cup counter. It grows as the count rises, so large
    /// rewards finish quickly.
    /// </summary>
    int stepCountCups = 1;                      //step of increase cups

    /// <summary>
    /// The local player's stone chooser. Start wires its setStoneDelegate to setCurrentStone, and
    /// OnPhotonSerializeView streams its scroll position to the peer.
    /// </summary>
    public GameObject stoneChooserPanel = null;        //stones chooser panel
    /// <summary>
    /// A mirror of the other side's chooser. In network games the peer fills it by RPC and scrolls
    /// it through serialization; in bot games FixedUpdate drives it and its delegate also calls
    /// setCurrentStone.
    /// </summary>
    public GameObject stoneChooserPanelOpponent = null;        //stones chooser panel
    GameObject betChallengeText = null;         //bet multitext

    //***************************************************
    // Дополнительные переменные для ускоренного теста с ботом
    //***************************************************

    private uint testTowersNum = 2;
    /// <summary>
    /// Awake sets testTowersNum before this point from the bet level: level 0 gives 2 towers, level
    /// 1 gives 3, and any higher level gives 4.
    /// </summary>
    private GameObject groundPrefab = null;
    private GameObject mountainPrefab = null;
    private GameObject testTowerPrefab = null;
    /// <summary>
    /// Created only in bot games and only when the testTower resource loads. CanUseCurrStone falls
    /// back to the server's own action whenever this is null.
    /// </summary>
    private GameObject[] testTowers = null;
    /// <summary>
    /// Countdown in seconds before the bot poller may send the next GetBotMove request. A failed
    /// request sets it to 2, a SEND_COMMANDS answer to 1, and a successful answer to 0.
    /// </summary>
    private float timeBetweenBotMove = 0.0f;
    /// <summary>
    /// Speed of the held stone in MOVE_STONE, in units per second. A Move command overwrites it
    /// with stoneTransform.emulateMoveStoneMaxStep, and any value at or below zero is raised to 0.1
    /// before use.
    /// </summary>
    private float botMoveStoneSpeed = 25.0f;
    /// <summary>
    /// The one in-flight server request of the bot poller. Null means no request is pending; it is
    /// never replaced while its state is still PROCESSING.
    /// </summary>
    private ClientWork.ClientOperation botOperation = null;  //bot operation
    /// <summary>
    /// FIFO queue of bot work that FixedUpdate takes from index 0. It holds Packet command objects
    /// and TestTower.StoneAction entries, and the PLACE_STONE reset in UpdateBotWorkIfNeed clears
    /// it.
    /// </summary>
    private ArrayList commandsList = new ArrayList();          //commands list
    /// <summary>
    /// The chooser stone ID that the scrolling states of FixedUpdate keep scrolling towards.
    /// </summary>
    private byte needChooseStoneID = 0;
    private Vector2 downTargetPosition = new Vector2();
    private Vector2 moveTargetPosition = new Vector2();
    /// <summary>
    /// Reused as a countdown in seconds by every pause and delay state, despite the name. The Pause
    /// command converts its milliseconds before storing them here.
    /// </summary>
    private float pauseMS = 0.0f;
    /// <summary>
    /// Holds the angle still to turn in the ROTATE_LEFT and ROTATE_RIGHT states, and the overshoot
    /// target just before it is converted to that remaining angle.
    /// </summary>
    private float angleStoneRotate = 0.0f;
    private float needAngle = 0.0f;
    private EBotWorkState botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
    /// <summary>
    /// Tells BOT_WORK_CHOOSE_PAUSE where to go when its pause ends. If it is a scrolling state, the
    /// pause also nudges the chooser one step in that direction before resuming.
    /// </summary>
    private EBotWorkDoCommandsState returnBotWorkState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
    /// <summary>
    /// Counts the hesitation pauses taken in the current MOVE_STONE run. A Move command starts it
    /// at 0 or 1, so a move gets at most one random pause.
    /// </summary>
    private int countDelay = 0;
    private EBotWorkDoCommandsState doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
    /// <summary>
    /// Seconds until the next server reconnect attempt in a bot game. While the connection is up it
    /// stays at or below zero, so the check runs every frame but only acts when the connection is
    /// down.
    /// </summary>
    private float timeCheckConnection = 0.0f;
    /// <summary>
    /// Number of overshoot turns done towards the current rotation target. It is capped at 2 for
    /// stone actions and 5 for plain Rotate commands, and while it is above zero the overshoot side
    /// follows flgRotateLeft.
    /// </summary>
    private int countPreRotates = 0;
    private bool flgRotateLeft = false;
    /// <summary>
    /// Number of placed stones when the current move began. It feeds the start of the test towers
    /// and the odds in CanUseCurrStone, and a Move command refreshes it.
    /// </summary>
    private int setStonesNum = 0;
    /// <summary>
    /// Running total of commands received during this move, reported back to the server in every
    /// GetBotMove request. It is reset to 0 in PLACE_STONE and wraps past 255 because it is a byte.
    /// </summary>
    private byte countReceivedCommands = 0;
    /// <summary>
    /// Once true, FixedUpdate stops asking CanUseCurrStone for an action during this move. It is
    /// reset in PLACE_STONE and by StartTestTower.
    /// </summary>
    private bool canUseThisChoosedStone = false;
    /// <summary>
    /// Shuffled candidate stone IDs waiting to be tried on test towers. currentStonesToSetID points
    /// at the next one still unused.
    /// </summary>
    private byte[] currentStonesToSet;
    private int currentStonesToSetID = 0;
    /// <summary>
    /// The action picked for the bot's stone. It is either built from a SEND_COMMANDS answer or
    /// taken from the results of a test tower, and CanUseCurrStone queues it and flags it for
    /// reporting.
    /// </summary>
    private TestTower.StoneAction currStoneAction = null;
    /// <summary>
    /// Makes BOT_WORK_GET_MOVE report currStoneAction to the server through SendBotChoosedStone. It
    /// is cleared as soon as that request is attempted, whether or not the send succeeds.
    /// </summary>
    private bool flgCanSendCurrentStone = false;
    /// <summary>
    /// Index of the next point of currBotWorkAction.pointsList that DO_STONE_ACTION moves towards.
    /// It is reset to 0 when a stone action takes its stone.
    /// </summary>
    private int currActionPointID = 0;
    private TestTower.StoneAction currBotWorkAction = null;
    private TestTower.PointToMove currPointToMove;
    /// <summary>
    /// showGameOverMenuWin fetches this address before it grants a win, and an empty response turns
    /// the win into a loss.
    /// </summary>
    public string connectivityCheckURL = "http://free.timeanddate.com/clock/i4e0la2g/n166/tt0/tw0/tm3/td2/th1";
    /// <summary>
    /// Index of the prefab used last by the fallback spawn in placeStone. It is kept so the next
    /// random pick differs when more than one prefab exists.
    /// </summary>
    public int lastStoneIndexID = -1;
    //***************************************************
    // Дополнительные переменные для чатика
    //***************************************************

    Vector3 chatPositionY = new Vector3(0.0f, 0.0f, 0.0f);
    /// <summary>
    /// chatPositionY is the offset already applied to every chat bubble and needChatPositionY the
    /// offset wanted. LateUpdate moves the first towards the second and shifts every bubble by the
    /// same delta, so both must be reset together, as PrepareChat does.
    /// </summary>
    Vector3 needChatPositionY = new Vector3(0.0f, 0.0f, 0.0f);
    /// <summary>
    /// Slide speed in UI units per second. ShowChatMessage recomputes it for each new bubble so
    /// that every slide takes 0.15 s.
    /// </summary>
    float messagesMoveSpeed = 0.5f;
    List<chatMessageClass> chatMessagesList = new List<chatMessageClass>();
    /// <summary>
    /// Last chat phrase the local player chose, reported once to the bot server and then set back
    /// to 255, which stands for no message.
    /// </summary>
    byte lastMessageID = 255;

    /// <summary>
    /// Builds the level before any Start runs. It reads the bet level from the unityNetwork object,
    /// loads the ground and mountain art for it, and in bot games creates the test towers. The
    /// level defaults to 0 when unityNetwork is missing.
    /// </summary>
    void Awake()
    {
        uint needSceneLevel = 0;

        GameObject unityNetworkObj = GameObject.Find("unityNetwork");
        if ((unityNetworkObj != null))
        {
            needSceneLevel = unityNetworkObj.GetComponent<networkRoom>().betLevelNum;
        }

        // Bet level 0 gives 2 test towers, level 1 gives 3, and every higher level gives 4.
        if (needSceneLevel < 2)
            testTowersNum = needSceneLevel + 2;
        else
            testTowersNum = 4;

        // Art is chosen modulo 3, so level 4 loads ground1 and mountain1 and level 3 loads ground0
        // and mountain0.
        needSceneLevel = needSceneLevel % 3;

        // Resources.Load returns null when the asset is missing. Each branch below checks for that
        // and skips the object rather than failing.
        groundPrefab = (GameObject)Resources.Load("levels/ground" + needSceneLevel);
        mountainPrefab = (GameObject)Resources.Load("levels/mountain" + needSceneLevel);

        if (groundPrefab != null)
        {
            GameObject newGround = Instantiate(groundPrefab);
            // Both new objects are parented to the camera's parent and renamed. The name "ground"
            // is what the bot path code later finds with GameObject.Find.
            newGround.transform.SetParent(cameraMain.transform.parent);

            newGround.name = "ground";
        }

        if (mountainPrefab != null)
        {
            GameObject newMountain = Instantiate(mountainPrefab);
            newMountain.transform.SetParent(cameraMain.transform.parent);
            newMountain.name = "mountain";
            // Puts the new mountain into slot 0 of the camera script's moveObjAccordingly array,
            // so that array must already have at least one slot.
            cameraMain.GetComponent<SmoothCamera2D>().moveObjAccordingly[0] = newMountain;
        }

        // ClientWork is looked up here as well as in Start because the bot flag is needed before
        // Start to decide whether test towers are built.
        clientWork = GameObject.Find("scripts").GetComponent<ClientWork>();
        if (clientWork.user.flgPlayWithBot)
        {
            testTowerPrefab = (GameObject)Resources.Load("testTower");
            if (testTowerPrefab != null)
            {
                testTowers = new GameObject[testTowersNum];
                // This local i shadows the shared field i, so the loop leaves the field untouched.
                for (int i = 0; i < testTowers.Length; i++)
                {
                    testTowers[i] = Instantiate(testTowerPrefab);
                    testTowers[i].transform.position = new Vector3(cStartTestTowersX + (i * cTestTowersDistanceX), 0.0f, 0.0f);
                }
            }
        }
    }

    /// <summary>
    /// Used by other components to branch between bot and network behaviour. It reads the same flag
    /// that every bot check in this class uses.
    /// </summary>
    public bool DoYouPlayWithBot()
    {
        return clientWork.user.flgPlayWithBot;
    }

    /// <summary>
    /// Prepares the scene and starts the bet. It resets the per-match flags, fills the chat, names
    /// and avatars, starts music, then asks the server to take the bet credits and finally wires
    /// both stone choosers to this component. The match state machine in Update only moves on once
    /// that bet operation succeeds.
    /// </summary>
    void Start()
    {
        if (winCupsArray != null)
            winCupsArray.Clear();
        // Seeds Unity's random generator from the milliseconds since startup, so the random picks
        // for music, stones and first move differ from run to run.
        UnityEngine.Random.seed = (int)(Time.realtimeSinceStartup * 1000);
        // This loop uses its own local i, not the shared field.
        for (int i = 0; i < 3; i++)
        {
            GameObject tempGOR = GameObject.Find("winCup" + (i + 1).ToString());
            if (tempGOR == null)
                continue;
            winCupsArray.Add(tempGOR);
        }
        currentCupToshowID = 0;

        //устанавливаем локализованные строки для отображения 
        localizationScript.LocalizeGameObject(GameObject.Find("canvas"));
        localizationScript.LocalizeGameObject(GameObject.Find("canvasUserProfile"));
        localizationScript.LocalizeGameObject(GameObject.Find("сanvasDialogBox"));

        //подготавливаем чат - все таблицу
        GameObject canvasGOR = GameObject.Find("canvas");
        chatCloseButton = utils.FindChildByName(canvasGOR, "chatCloseButton");
        chatTable = utils.FindChildByName(canvasGOR, "chatTable");
        chatButton = utils.FindChildByName(canvasGOR, "chatButton");
        PrepareChat();

        clientWork = GameObject.Find("scripts").GetComponent<ClientWork>();
        //выбираем онлайн режим
        GameObject.Find("scripts").GetComponent<gameMode>().setOnline();

        // Puts time back to normal speed in case the scene was entered with a changed time scale,
        // so that physics and the turn timer run at real speed.
        if (Time.timeScale != 1)
            Time.timeScale = 1;
        towerReturned = false;
        prevStoneState = false;
        dragOn = false;
        showSaveMenu = false;
        showGift = false;
        showGOMenu = false;
        stonePlaced = false;
        showOnce = false;
        firstStoneFound = false;
        currentMenuIndex = 0;
        gift = 0;
        prevStoneCount = 0;
        stoneCount = 0;
        prevPlayerState = 0;
        recordIndex = -1;
        // Seeded with the plain time limit here. StartTimeMove replaces it with an absolute
        // deadline before the first move, so this value is never read as a deadline.
        currentPlayerThinkTime = thinkTime; //время, которое осталось у данного игрока для установки камня, в секундах
        currentPlayerTimeout = 1.5f;        //время задержки между установкой камней

        prevWaitToStopStones = false;              //when first time get flag AreYouInWaitStonesModeAndNotTakePhysics

        tools = GameObject.Find("tools");
        tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("pauseButton"));
        tools.GetComponent<utils>().enableAllImagesAndText(chatButton);
        tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneCountButton"));
        tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("coinsPanel"));

        unityNetworkHandler = GameObject.Find("unityNetwork");

        // The opponent is read from the networkRoom on the unityNetwork object, so Start requires
        // that object to exist.
        oponent = GameObject.Find("unityNetwork").GetComponent<networkRoom>().player2Params;

        GameObject.Find("player1NickText").GetComponent<Text>().text = clientWork.user.name;
        GameObject.Find("player2NickText").GetComponent<Text>().text = oponent.name;

        //Отключаем анимацию обоих игроков
        Animator anim1 = GameObject.Find("player1Panel").GetComponent<Animator>();
        Animator anim2 = GameObject.Find("player2Panel").GetComponent<Animator>();
        bool flgEnableAnim = false;
        anim1.enabled = flgEnableAnim;
        anim2.enabled = flgEnableAnim;

        // The coin counter shows the sum that can be won, not the player's own coin balance.
        GameObject.Find("coinsText").GetComponent<Text>().text = unityNetworkHandler.GetComponent<networkRoom>().betDcr.winSum.ToString();

        // Обновляем фотки игроков
        Texture userSocialPicture = clientWork.user.GetUserSocialPictureTexture();
        if (userSocialPicture != null)
        {
            // Builds a sprite that covers the whole picture with a centred pivot. The cast
            // requires the picture to be a Texture2D.
            Sprite tempSprite = Sprite.Create((Texture2D)userSocialPicture, new Rect(0, 0, userSocialPicture.width, userSocialPicture.height), new Vector2(0.5f, 0.5f));
            if (tempSprite != null)
            {
                Image winImage = GameObject.Find("player1WinAvatar").GetComponent<Image>();
                // The same sprite is used for both the in-game avatar and the avatar on the win
                // panel.
                Sprite winSprite = tempSprite;
                GameObject.Find("player1Avatar").GetComponent<Image>().sprite = winSprite;
                winImage.sprite = winSprite;
            }
        }

        utils.ShowCrownsIfNeed(GameObject.Find("player1Avatar"), clientWork.user.PlaceCups, clientWork.user.PlaceMaxTower, clientWork.user.socialNetType);
        utils.ShowCrownsIfNeed(GameObject.Find("player1WinAvatar"), clientWork.user.PlaceCups, clientWork.user.PlaceMaxTower, clientWork.user.socialNetType);

        if (oponent.socialNetPictureTexture != null)
        {
            Sprite tempSprite = Sprite.Create((Texture2D)oponent.socialNetPictureTexture, new Rect(0, 0, oponent.socialNetPictureTexture.width, oponent.socialNetPictureTexture.height), new Vector2(0.5f, 0.5f));
            if (tempSprite != null)
            {
                Image winImage = GameObject.Find("player2WinAvatar").GetComponent<Image>();
                Sprite winSprite = tempSprite;
                GameObject.Find("player2Avatar").GetComponent<Image>().sprite = winSprite;
                winImage.sprite = winSprite;
            }
        }

        utils.ShowCrownsIfNeed(GameObject.Find("player2Avatar"), oponent.PlaceCups, oponent.PlaceMaxTower, oponent.socialNetType);
        utils.ShowCrownsIfNeed(GameObject.Find("player2WinAvatar"), oponent.PlaceCups, oponent.PlaceMaxTower, oponent.socialNetType);

        //***************************************************

        sfx = GameObject.Find("sfx");        
        music = GameObject.Find("music");

        // Starts one of the gameLoop clips chosen at random. Range with integer bounds excludes
        // the upper bound, so every valid index can be drawn.
        if (music != null)
            if (music.GetComponent<music>().gameLoop.Length > 0)
            {
                music.GetComponent<AudioSource>().clip = music.GetComponent<music>().gameLoop[UnityEngine.Random.Range(0, music.GetComponent<music>().gameLoop.Length)];
                music.GetComponent<AudioSource>().Play();
            }

        // Any failed precondition throws into the catch, which ends the match through
        // EndAndSomethingWrong. For example a bet of 0 fails the check against 1, and a bet of 100
        // with 50 coins fails the balance check. On success the state stays in the bet-waiting
        // phase while Update polls betOperation.
        try
        {
            betOperation = new ClientWork.ClientOperation();
            if (!clientWork.IsReadyToWorkWithServer()) throw (new Exception());
            if (unityNetworkHandler.GetComponent<networkRoom>().betDcr.betSum < 1) throw (new Exception());
            if (unityNetworkHandler.GetComponent<networkRoom>().betDcr.betSum > clientWork.user.CoinsNum) throw (new Exception());
            // ClientWork fills betOperation by reference. Update later reads its state and
            // serverError to learn whether the credits were taken.
            if (!clientWork.SendSubCreditsGameBet(unityNetworkHandler.GetComponent<networkRoom>().betDcr.betSum, oponent.userID, oponent.socialNetType, ref betOperation))
                throw (new Exception("Can't send sub credits"));
            state = EOnlineModeState.WAIT_FOR_SUB_BET_CREDITS_ONLINE_MODE;
        }
        catch (System.Exception)
        {
            EndAndSomethingWrong();
        }

        GameObject coinsPS = GameObject.Find("coinsParticleSystem");
        if (coinsPS != null)
        {
            coinsPS.GetComponent<ParticleSystem>().enableEmission = false;
            coinsPS.GetComponent<ParticleSystem>().Stop();
            coinsPS.GetComponent<ParticleSystem>().Clear();
        }

        // Both peers start with the turn on Player1. Whether that is the local player depends on
        // networkRoom.type, which in bot games Update sets at random after the bet succeeds.
        playerState = networkRoom.Side.Player1;

        PhotonView pv = GetComponent<PhotonView>();
        if (pv != null)
            pv.enabled = false;

        stoneChooserPanel = GameObject.Find("stoneChooserPanel");
        
        if (stoneChooserPanel != null)
        {
            // The chooser calls setCurrentStone when the local player picks a stone. In bot games
            // the opponent chooser gets the same delegate, so stones the bot takes become local
            // RawStone objects in the same way.
            stoneChooserPanel.GetComponent<stonesChooserScript>().setStoneDelegate = setCurrentStone;
            stoneChooserPanel.GetComponent<stonesChooserScript>().stones = this.stones;
            // Each chooser is given the prefab list, filled and hidden. PLACE_STONE shows the
            // chooser of whichever side moves.
            stoneChooserPanel.GetComponent<stonesChooserScript>().FillStones();
            stoneChooserPanel.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);

            stoneChooserPanelOpponent = utils.FindChildByName(stoneChooserPanel.transform.parent.gameObject, "stoneChooserPanelOpponent");
            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().stones = this.stones;
            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().FillStones();
            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);
            if (clientWork.user.flgPlayWithBot)
            {
                stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().setStoneDelegate = setCurrentStone;
            }
        }
        utils.UpdateEventSystem();
    }

    /// <summary>
    /// Stops both audio sources when this object is destroyed, so the music and effects of the
    /// match do not carry over into the next scene.
    /// </summary>
    void OnDestroy()
    {
        if (sfx != null)
            sfx.GetComponent<AudioSource>().Stop();
        if (music != null)
            music.GetComponent<AudioSource>().Stop();
    }

    /// <summary>
    /// Shows the no-connection overlay with its four animated dots and hides the chat table. It
    /// also stops stone dragging, deactivates the stone held in hand and sets menu index 1, which
    /// locks touches on the local chooser.
    /// </summary>
    public void ShowSomethingWrong()
    {
        Image noConnImage = GameObject.Find("gameOverFogFromHighToLow").GetComponent<Image>();
        bool flgEnable = true;
        GameObject.Find("point4Text").GetComponent<Animator>().enabled = flgEnable;
        GameObject.Find("point3Text").GetComponent<Animator>().enabled = flgEnable;
        GameObject.Find("point2Text").GetComponent<Animator>().enabled = flgEnable;
        GameObject.Find("point1Text").GetComponent<Animator>().enabled = flgEnable;
        GameObject.Find("point4Text").GetComponent<Text>().enabled = flgEnable;
        GameObject.Find("point3Text").GetComponent<Text>().enabled = flgEnable;
        GameObject.Find("point2Text").GetComponent<Text>().enabled = flgEnable;
        GameObject.Find("point1Text").GetComponent<Text>().enabled = flgEnable;
        GameObject.Find("noInternetConnectionText").GetComponent<Text>().enabled = flgEnable;
        noConnImage.enabled = flgEnable;
        GameObject.Find("point1Text").GetComponent<Animator>().Play("point1Scale", -1, 0.0f);
        GameObject.Find("point2Text").GetComponent<Animator>().Play("point2Scale", -1, 0.0f);
        GameObject.Find("point3Text").GetComponent<Animator>().Play("point3Scale", -1, 0.0f);
        GameObject.Find("point4Text").GetComponent<Animator>().Play("point4Scale", -1, 0.0f);
        GameObject.Find("noInternetConnectionBack").GetComponent<Image>().enabled = true;
        utils.sDisableAllImagesAndText(chatTable);
        // Отключаем движение камня
        GetComponent<stoneDrag>().enabled = false;
        GameObject[] go = GameObject.FindGameObjectsWithTag("RawStone");
        // Only the first object tagged RawStone is deactivated, which matches the single held
        // stone that setCurrentStone tags.
        if (go.Length > 0)
        {
            go[0].SetActive(false);
        }
        GetComponent<onlineMode>().setCurrentMenuIndex(1);
    }

    /// <summary>
    /// Ends the match as a loss. It tells the peer it won, reports the loss to the server, lowers
    /// the cup count, shows the lose screen and lets every stone fall freely with networking off.
    /// The guard makes repeat calls do nothing, and the same guard in showGameOverMenuWin means
    /// whichever result comes first stands.
    /// </summary>
    public void showGameOverMenuLose()
    {
        if (showOnce && showGOMenu)
            return;

        //сообщили второму игроку, что он победил
        if (clientWork.user.flgPlayWithBot == false)
        {
            // OthersBuffered makes Photon keep the RPC for players who join later. OpponentWin on
            // the peer receives 0 and shows its win screen.
            GetComponent<PhotonView>().RPC("OpponentWin", PhotonTargets.OthersBuffered, new object[] { 0 });
        }

        utils.sDisableAllAndAnimations(GameObject.Find("waitToStopText"));

        clientWork.SendLose(oponent.userID, oponent.socialNetType);

        clientWork.user.Fails++;
        // Cups drop by loseCups and never go below zero. Cups 10 with loseCups 8 leaves 2, while
        // Cups 5 or Cups 8 with loseCups 8 both end at 0.
        if (clientWork.user.Cups > unityNetworkHandler.GetComponent<networkRoom>().betDcr.loseCups)
            clientWork.user.Cups -= unityNetworkHandler.GetComponent<networkRoom>().betDcr.loseCups;
        else
            clientWork.user.Cups = 0;

        if (sfx != null)
            sfx.GetComponent<AudioSource>().Stop();

        tools.GetComponent<utils>().disableAllAndAnimations(GameObject.Find("pauseBackground"));
        tools.GetComponent<utils>().disableAllImages(GameObject.Find("pauseButton"));
        tools.GetComponent<utils>().disableAllImages(chatButton);
        tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("youWinLosePanel"));
        tools.GetComponent<utils>().disableAllImages(GameObject.Find("coinGift"));
        tools.GetComponent<utils>().disableAllImages(GameObject.Find("youWin"));
        tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("player1Panel"));
        tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("player2Panel"));
        tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("winCupsPanel"));
        tools.GetComponent<utils>().disableAllAndAnimations(GameObject.Find("opponentDisconnected"));
        GameObject.Find("youLose").GetComponent<Animator>().enabled = true;
        GameObject.Find("youLose").GetComponent<Animator>().Play(0);
        tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("gameOverFogFromLowToHigh"));
        GameObject.Find("coinGift").GetComponent<coinsGenerator>().enabled = true;
        GameObject.Find("coinGift").GetComponent<coinsGenerator>().win = false;
        GameObject.Find("player1WinNameText").GetComponent<Text>().text = clientWork.user.name;
        GameObject.Find("player2WinNameText").GetComponent<Text>().text = oponent.name;

        // The local bet label is set to the bet and at once to "0", with its numberModificator
        // flagged reduse. The opponent's label gets reduse false with the same bet amount.
        GameObject.Find("bet1ChallengeText").GetComponent<Text>().text = GameObject.Find("unityNetwork").GetComponent<networkRoom>().betDcr.betSum.ToString();
        GameObject.Find("bet1ChallengeText").GetComponent<numberModificator>().reduse = true;
        GameObject.Find("bet1ChallengeText").GetComponent<numberModificator>().bet = (int)GameObject.Find("unityNetwork").GetComponent<networkRoom>().betDcr.betSum;
        GameObject.Find("bet1ChallengeText").GetComponent<numberModificator>().enabled = true;
        GameObject.Find("bet1ChallengeText").GetComponent<Text>().text = "0";
        GameObject.Find("bet2ChallengeText").GetComponent<numberModificator>().reduse = false;
        GameObject.Find("bet2ChallengeText").GetComponent<numberModificator>().bet = (int)GameObject.Find("unityNetwork").GetComponent<networkRoom>().betDcr.betSum;
        GameObject.Find("bet2ChallengeText").GetComponent<numberModificator>().enabled = true;
        utils.sDisableAllImagesAndText(chatTable);
        tools.GetComponent<utils>().disableAllAndAnimations(GameObject.Find("rightGorns"));
        tools.GetComponent<utils>().disableAllAndAnimations(GameObject.Find("leftGorns"));
        // Setting both flags is what arms the guard at the top of both game-over methods.
        showGOMenu = showOnce = true;
        GetComponent<stoneDrag>().enabled = false;

        // удаляем камень, изображаемый на джойстике
        GameObject[] go = GameObject.FindGameObjectsWithTag("RawStone");
        if (go.Length > 0)
        {
            go[0].SetActive(false);
        }
        GetComponent<onlineMode>().setCurrentMenuIndex(1);
        // Assumes the sfx object exists. Unlike the earlier Stop call, this line does not check it
        // for null.
        sfx.GetComponent<AudioSource>().PlayOneShot(sfx.GetComponent<sounds>().gameOver[UnityEngine.Random.Range(0, sfx.GetComponent<sounds>().gameOver.Length)]);
        GameObject[] p = GameObject.FindGameObjectsWithTag("Stone");
        // Turns every placed stone into a free local physics body: colliders on, not kinematic,
        // PhotonView and stoneNetwork off. After this each client runs the collapse on its own
        // with no further sync.
        for (int i = 0; i < p.Length; i++)
        {
            p[i].GetComponent<PolygonCollider2D>().enabled = true;
            stoneDragTrigger ff = p[i].GetComponent<stoneDragTrigger>();
            p[i].GetComponent<Rigidbody2D>().isKinematic = false;
            p[i].GetComponent<PhotonView>().enabled = false;
            p[i].GetComponent<stoneNetwork>().enabled = false;
            ff.enabled = false;
        }

        betChallengeText = GameObject.Find("betChallengeText");
        if (betChallengeText != null)
        {
            betChallengeText.GetComponent<Text>().text = "-" + unityNetworkHandler.GetComponent<networkRoom>().betDcr.loseCups.ToString();
        }
        if (stoneChooserPanel != null)
        {
            stoneChooserPanel.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);
        }
        if (stoneChooserPanelOpponent != null)
        {
            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);
        }
        // Restarts the 30 s countdown in END_GAME that leads back to the room scene.
        showGOTime = 0.0f;
        //отключаем дальше показ
        flgWinNow = false;
        // Entering END_GAME stops the turn timer, the stop detection and the bot poller, because
        // UpdateBotWorkIfNeed returns early in this state.
        state = EOnlineModeState.END_GAME;
    }

    /// <summary>
    /// Ends the match as a win, with the opponent-disconnected note shown when asked. It first
    /// checks connectivity, and an empty response turns the result into a loss. Otherwise it tells
    /// the peer it lost, claims the winnings and cups from the server, plays the win effects, frees
    /// the stones and arms the cup counter that END_GAME animates.
    /// </summary>
    public void showGameOverMenuWin(bool flgShowOpponentDisconnected)
    {
        if (showOnce && showGOMenu)
            return;
        // GetHtmlFromUri is read only for its length, so any non-empty response counts as a
        // working connection.
        string html = GameObject.Find("tools").GetComponent<utils>().GetHtmlFromUri(connectivityCheckURL);
        if (html.Length < 1)
        {
            showGameOverMenuLose();
            return;
        }

        //сообщили второму игроку, что он проиграл
        if (clientWork.user.flgPlayWithBot == false)
        {
            // Sends 1, which OpponentWin on the peer treats as a loss for the receiver.
            GetComponent<PhotonView>().RPC("OpponentWin", PhotonTargets.OthersBuffered, new object[] { 1 });
        }

        utils.sDisableAllAndAnimations(GameObject.Find("waitToStopText"));

        clientWork.SendAddCreditsGameWin(unityNetworkHandler.GetComponent<networkRoom>().betDcr.winSum, oponent.userID, oponent.socialNetType);

        clientWork.user.Wins++;
        // Unlike the lose path, cups are only added here, with no upper limit.
        clientWork.user.Cups += unityNetworkHandler.GetComponent<networkRoom>().betDcr.winCups;

        if (sfx != null)
            sfx.GetComponent<AudioSource>().Stop();

        tools.GetComponent<utils>().disableAllAndAnimations(GameObject.Find("pauseBackground"));
        tools.GetComponent<utils>().disableAllImages(GameObject.Find("pauseButton"));
        tools.GetComponent<utils>().disableAllImages(chatButton);
        tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("youWinLosePanel"));
        tools.GetComponent<utils>().disableAllImages(GameObject.Find("coinGift"));
        tools.GetComponent<utils>().disableAllImages(GameObject.Find("youLose"));
        tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("player1Panel"));
        tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("player2Panel"));
        if (flgShowOpponentDisconnected)
        {
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("opponentDisconnected"));
        }
        else
        {
            tools.GetComponent<utils>().disableAllAndAnimations(GameObject.Find("opponentDisconnected"));
        }
        // Expects at least three entries in winCupsArray; all three cup images start hidden before
        // the panel animation.
        for (int i = 0; i < 3; i++)
        {
            ((GameObject)winCupsArray[i]).GetComponent<Image>().enabled = false;
        }
        currentCupToshowID = 0;
        
        GameObject.Find("youWin").GetComponent<Animator>().enabled = true;
        GameObject.Find("youWin").GetComponent<Animator>().Play(0);
        GameObject.Find("coinGift").GetComponent<coinsGenerator>().enabled = true;
        GameObject.Find("coinGift").GetComponent<coinsGenerator>().win = true;
        GameObject.Find("betChallengeText").GetComponent<Text>().text = GameObject.Find("unityNetwork").GetComponent<networkRoom>().betDcr.winSum + "";
        GameObject.Find("player1WinNameText").GetComponent<Text>().text = clientWork.user.name;
        GameObject.Find("player2WinNameText").GetComponent<Text>().text = oponent.name;

        GameObject.Find("bet1ChallengeText").GetComponent<Text>().text = "0";
        GameObject.Find("bet1ChallengeText").GetComponent<numberModificator>().reduse = false;
        GameObject.Find("bet1ChallengeText").GetComponent<numberModificator>().bet = (int)GameObject.Find("unityNetwork").GetComponent<networkRoom>().betDcr.winSum;
        GameObject.Find("bet1ChallengeText").GetComponent<numberModificator>().enabled = true;
        // Mirror of the lose screen: the local label counts from "0" with reduse false, and the
        // opponent's label starts at the win sum with reduse true.
        GameObject.Find("bet2ChallengeText").GetComponent<Text>().text = GameObject.Find("unityNetwork").GetComponent<networkRoom>().betDcr.winSum.ToString();
        GameObject.Find("bet2ChallengeText").GetComponent<numberModificator>().reduse = true;
        GameObject.Find("bet2ChallengeText").GetComponent<numberModificator>().bet = (int)GameObject.Find("unityNetwork").GetComponent<networkRoom>().betDcr.winSum;
        GameObject.Find("bet2ChallengeText").GetComponent<numberModificator>().enabled = true;
        utils.sDisableAllImagesAndText(chatTable);

        // Перед этим надо обновить панельку
        GameObject youWinLosePanelGORObj = GameObject.Find("youWinLosePanel");
        if (youWinLosePanelGORObj != null)
        {
            Animator panelAnimator = youWinLosePanelGORObj.GetComponent<Animator>();
            if (panelAnimator != null)
            {
                panelAnimator.enabled = true;
                // Switches the panel animator to its AppearWinCups animation.
                panelAnimator.SetBool("AppearWinCups", true);
            }
        }

        tools.GetComponent<utils>().enableAllAndPlayAnimations(GameObject.Find("rightGorns"));
        tools.GetComponent<utils>().enableAllAndPlayAnimations(GameObject.Find("leftGorns"));
        GameObject coinsQuadGORObj = GameObject.Find("coinsShadowQuad");
        if (coinsQuadGORObj != null)
        {
            coinsQuadGORObj.GetComponent<MeshRenderer>().enabled = true;
        }
        GameObject coinsPartsGORObj = GameObject.Find("coinsParticleSystem");
        if (coinsPartsGORObj != null)
        {
            // The coin particle system that Start stopped and cleared is restarted here at 1.5
            // times its normal playback speed.
            coinsPartsGORObj.GetComponent<ParticleSystem>().playbackSpeed = 1.5f;
            coinsPartsGORObj.GetComponent<ParticleSystem>().enableEmission = true;
            coinsPartsGORObj.GetComponent<ParticleSystem>().Play();
        }

        showGOMenu = showOnce = true;
        GetComponent<stoneDrag>().enabled = false;

        // удаляем камень, изображаемый на джойстике
        GameObject[] go = GameObject.FindGameObjectsWithTag("RawStone");
        if (go.Length > 0)
        {
            go[0].SetActive(false);
        }
        GetComponent<onlineMode>().setCurrentMenuIndex(1);
        sfx.GetComponent<AudioSource>().PlayOneShot(sfx.GetComponent<sounds>().win);
        GameObject[] p = GameObject.FindGameObjectsWithTag("Stone");
        for (int i = 0; i < p.Length; i++)
        {
            p[i].GetComponent<PolygonCollider2D>().enabled = true;
            stoneDragTrigger ff = p[i].GetComponent<stoneDragTrigger>();
            p[i].GetComponent<Rigidbody2D>().isKinematic = false;
            p[i].GetComponent<PhotonView>().enabled = false;
            p[i].GetComponent<stoneNetwork>().enabled = false;
            ff.enabled = false;
        }

        showGOTime = 0.0f;
       
        timeShowCups = 0.0f;
        timeShowCountCups = 0.0f;
        countCups = 0;
        stepCountCups = 1;
        // The animated cup count in END_GAME runs from 0 up to this value, which comes from the
        // bet description.
        needCountCups = unityNetworkHandler.GetComponent<networkRoom>().betDcr.winCups;
        betChallengeText = GameObject.Find("betChallengeText");
        if (betChallengeText != null)
        {
            betChallengeText.GetComponent<Text>().text = "+" + countCups.ToString();
        }
        if (stoneChooserPanel != null)
        {
            stoneChooserPanel.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);
        }
        if (stoneChooserPanelOpponent != null)
        {
            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);
        }
        //отключаем дальше показ
        flgWinNow = true;
        // flgWinNow was set just above, so the first END_GAME frame already counts cups.
        state = EOnlineModeState.END_GAME;
    }

    /// <summary>
    /// Loads the scene named level1 by name, so that scene must be in the build.
    /// </summary>
    public void reloadLevel()
    {
        Application.LoadLevel("level1");
    }

    /// <summary>
    /// RPC sent by a peer when its turn starts. It carries the peer's chooser contents and current
    /// stone so the local mirror can show them while the local chooser is hidden. It is ignored
    /// while this client holds physics.
    /// </summary>
    [PunRPC]
    void OpponentPlaceStone(byte[] stonesIDs, byte currentStoneID)
    {
        //всегда можно разместить камень, если камня не тянем
        if (takePhysics == false)
        {
            if (stoneChooserPanel != null)
            {
                stoneChooserPanel.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);
            }
            if (stoneChooserPanelOpponent != null)
            {
                // CheckBytesWithCurrentStones brings the mirror chooser in line with the peer's
                // list before it is shown at the height of the tallest stone.
                stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().CheckBytesWithCurrentStones(stonesIDs, currentStoneID);
            }
            if (stoneChooserPanelOpponent != null)
            {
                stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ShowStonesScroll(true, GetMaxStonePosition());
            }
        }
    }

    /// <summary>
    /// RPC sent by the peer from setCurrentStone once it takes a stone from its chooser. It hides
    /// the local mirror of that chooser.
    /// </summary>
    [PunRPC]
    void HideStonesChooser()
    {
        if (stoneChooserPanelOpponent != null)
        {
            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);
        }
    }

    /// <summary>
    /// Streams the chooser scroll over Photon. The writer sends the local chooser's virtPositionX
    /// and then its moveSpeed; the reader must read the two floats in the same order and applies
    /// them to the opponent mirror only while its Image is on, though it still reads them so the
    /// stream stays aligned.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // note: obserserved is the chooser of stones
            if (stoneChooserPanel != null)
            {
                // Nothing is written when there is no chooser, so both peers must have the chooser
                // or the reader would misread the stream.
                float tmpX = stoneChooserPanel.GetComponent<stonesChooserScript>().virtPositionX;
                float tmpMoveSpeed = stoneChooserPanel.GetComponent<stonesChooserScript>().moveSpeed;
                stream.Serialize(ref tmpX);
                stream.Serialize(ref tmpMoveSpeed);
            }
        }
        else
        {
            if (stoneChooserPanelOpponent != null)
            {
                float tmpX = 0.0f;
                float tmpMoveSpeed = 0.0f;
                stream.Serialize(ref tmpX);
                stream.Serialize(ref tmpMoveSpeed);
                if (stoneChooserPanelOpponent.GetComponent<Image>().enabled)
                {
                    stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().MoveToPosition(tmpX, tmpMoveSpeed);
                }
            }
        }
    }

    /// <summary>
    /// Returns the greatest y among objects tagged Stone, or float.MinValue when none exist.
    /// Callers use it to place a chooser just above the tower or to clamp a start height.
    /// </summary>
    private float GetMaxStonePosition()
    {
        float maxStoneY = float.MinValue;
        GameObject[] gameObjectsArray = GameObject.FindGameObjectsWithTag("Stone");
        foreach (GameObject goTemp in gameObjectsArray)
        {
            if (maxStoneY < goTemp.transform.position.y)
            {
                maxStoneY = goTemp.transform.position.y;
            }
        }
        return maxStoneY;
    }

    /// <summary>
    /// Starts the local player's turn. It turns on camera following once a height is known, then
    /// either shows the local chooser with a random current stone and mirrors it to the peer, or,
    /// without choosers, spawns a random prefab over the network above stoneBeginner. Both paths
    /// clear dragOn.
    /// </summary>
    public void placeStone()
    {
        SmoothCamera2D cam = cameraMain.GetComponent<SmoothCamera2D>();
        if (cam != null && cam.maxHeight > 0)
        {
            cam.enabled = true;
        }

        if (stoneChooserPanel != null && stoneChooserPanelOpponent != null)
        {
            stoneChooserPanel.GetComponent<stonesChooserScript>().SetRandomCurrentStone();
            stoneChooserPanel.GetComponent<stonesChooserScript>().ShowStonesScroll(true, GetMaxStonePosition());
            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);
            // The RPC carries the chooser's stone list as bytes and the current stone ID, which
            // OpponentPlaceStone on the peer uses to fill its mirror.
            if (clientWork.user.flgPlayWithBot == false)
            {
                //всегда можно разместить камень, если камня не тянем
                GetComponent<PhotonView>().RPC("OpponentPlaceStone", PhotonTargets.OthersBuffered, new object[] { stoneChooserPanel.GetComponent<stonesChooserScript>().GetCurrentStonesBytesArray(), stoneChooserPanel.GetComponent<stonesChooserScript>().GetCurrentStoneID() });
            }
        }
        else
        {
            // Draws up to seven times for a prefab different from the last one, then steps one
            // ahead if still equal. With three prefabs and the last one at index 1, seven draws of
            // 1 end at index 2; with one prefab the repeat is kept.
            for (i = 0; i < 7; i++)
            {
                stoneIndex = UnityEngine.Random.Range(0, stones.Length);
                if (stoneIndex != lastStoneIndexID)
                    break;
            }
            if (stoneIndex == lastStoneIndexID && stones.Length > 1)
                stoneIndex = (stoneIndex + 1) % stones.Length;
            lastStoneIndexID = stoneIndex; 
            tempVec.Set(0.0f, 10.25f, 0.0f);
            // PhotonNetwork.Instantiate creates the object by prefab name for every player, so the
            // prefab must be loadable under that name. It appears 10.25 units above stoneBeginner.
            currentStone = PhotonNetwork.Instantiate(stones[stoneIndex].name, cameraMain.GetComponent<SmoothCamera2D>().stoneBeginner.transform.position + tempVec, stones[stoneIndex].transform.rotation, 0);
            currentStone.name = stones[stoneIndex].name;
            currentStone.GetComponent<stoneTransform>().cameraMain = cameraMain;
            currentStone.GetComponent<stoneTransform>().onlineModeScript = gameObject;
            currentStone.GetComponent<stoneNetwork>().tools = tools;
            currentStone.GetComponent<stoneNetwork>().onlineModeScript = gameObject;
            currentStone.GetComponent<SpriteRenderer>().enabled = true;
            currentStone.GetComponent<stoneTransform>().blockTouches = false;
            currentStone.GetComponent<stoneDragTrigger>().onlineModeScript = gameObject;
            currentStone.GetComponent<stoneDragTrigger>().scripts = GameObject.Find("scripts");
            currentStone.transform.parent = cameraMain.GetComponent<SmoothCamera2D>().stoneBeginner;
            // Every child must carry a stoneRotate component, because each child's component is
            // read without a null check.
            for (i = 0; i < currentStone.transform.childCount; i++)
            {   
                currentStone.transform.GetChild(i).GetComponent<stoneRotate>().enabled = true;
                currentStone.transform.GetChild(i).GetComponent<stoneRotate>().cameraMain = cameraMain;
                currentStone.transform.GetChild(i).GetComponent<stoneRotate>().onlineModeScript = gameObject;
                currentStone.transform.GetChild(i).GetComponent<stoneRotate>().tools = tools;
                currentStone.transform.GetChild(i).GetComponent<stoneRotate>().scripts = GameObject.Find("scripts");
                currentStone.transform.GetChild(i).gameObject.SetActive(true);
            }
            currentStone.GetComponent<Animation>().enabled = true;
            currentStone.GetComponent<Animation>().Play();
        }
        dragOn = false;
    }

    /// <summary>
    /// Chooser delegate that turns a chooser stone into the stone held in hand. In network games it
    /// spawns a networked copy with sync on; in bot games it makes a local copy at full scale and
    /// opacity with physics and sync off. The copy is tagged RawStone, the chooser stone is
    /// destroyed, and the result is false only for a null stone.
    /// </summary>
    public bool setCurrentStone(GameObject stone, bool setFirstTouch)
    {
        if (clientWork.user.flgPlayWithBot == false)
        {
            // The peer's mirror is hidden even when stone is null and the method returns false.
            GetComponent<PhotonView>().RPC("HideStonesChooser", PhotonTargets.OthersBuffered, new object[] { });
        }

        if (stone == null)
            return false;

        tempVec.Set(0.0f, 10.25f, 0.0f);
        if (clientWork.user.flgPlayWithBot == false)
        {
            currentStone = PhotonNetwork.Instantiate(stone.name, stone.transform.position, stone.transform.rotation, 0);
            currentStone.transform.parent = cameraMain.GetComponent<SmoothCamera2D>().stoneBeginner;
            currentStone.GetComponent<stoneNetwork>().enabled = true;
            currentStone.GetComponent<PhotonView>().enabled = true;
        }
        else
        {
            // The local copy is detached and reset to scale 1 and opacity 1, with its collider on
            // and stoneTransform set up, because a bot game has no peer that would sync it.
            currentStone = (GameObject)Instantiate(stone);
            currentStone.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            currentStone.transform.position = stone.transform.position;
            currentStone.transform.rotation = stone.transform.rotation;
            currentStone.transform.parent = null;
            currentStone.GetComponent<stoneNetwork>().enabled = false;
            currentStone.GetComponent<PhotonView>().enabled = false;
            currentStone.GetComponent<PolygonCollider2D>().enabled = true;
            currentStone.GetComponent<stoneTransform>().FirstInit();
            currentStone.GetComponent<stoneTransform>().enabled = true;
            Color c = currentStone.GetComponent<SpriteRenderer>().color;
            c.a = 1.0f;
            currentStone.GetComponent<SpriteRenderer>().color = c;
        }

        currentStone.name = stone.name;
        // The RawStone tag is how the bot executor, the game-over methods and the bot poller find
        // the held stone. At most one object should carry it, because the lookups take the first
        // match.
        currentStone.tag = "RawStone";

        currentStone.GetComponent<stoneTransform>().cameraMain = cameraMain;
        currentStone.GetComponent<stoneTransform>().onlineModeScript = gameObject;
        currentStone.GetComponent<stoneTransform>().enabled = true;
        currentStone.GetComponent<stoneNetwork>().tools = tools;
        currentStone.GetComponent<stoneNetwork>().onlineModeScript = gameObject;
        currentStone.GetComponent<SpriteRenderer>().enabled = true;
        currentStone.GetComponent<stoneTransform>().blockTouches = false;
        currentStone.GetComponent<stoneDragTrigger>().onlineModeScript = gameObject;
        currentStone.GetComponent<stoneDragTrigger>().scripts = GameObject.Find("scripts");
        for (i = 0; i < currentStone.transform.childCount; i++)
        {
            currentStone.transform.GetChild(i).GetComponent<stoneRotate>().enabled = true;
            currentStone.transform.GetChild(i).GetComponent<stoneRotate>().cameraMain = cameraMain;
            currentStone.transform.GetChild(i).GetComponent<stoneRotate>().onlineModeScript = gameObject;
            currentStone.transform.GetChild(i).GetComponent<stoneRotate>().tools = tools;
            currentStone.transform.GetChild(i).GetComponent<stoneRotate>().scripts = GameObject.Find("scripts");
            currentStone.transform.GetChild(i).gameObject.SetActive(true);
        }
        // The original chooser object is destroyed only after the copy is fully set up.
        Destroy(stone);
        if (setFirstTouch == true)
            currentStone.GetComponent<stoneTransform>().SetFirstTouch(false);

        return true;
    }
    
    /// <summary>
    /// Order matters: the room is left first, then the overlay is shown, then the machine enters a
    /// state that Update has no case for, so the match freezes with the overlay on screen.
    /// </summary>
    private void EndAndSomethingWrong()
    {
        DisconnectFromRoom();
        ShowSomethingWrong();
        state = EOnlineModeState.INVALID_SUB_BET_ONLINE_MODE;
    }

    /// <summary>
    /// Handles Escape in order of priority: first an open pause screen, then the profile, then the
    /// game-over panel (which leaves to the room), and finally a leave-confirmation dialog. Only
    /// one of these runs per key press.
    /// </summary>
    void CheckForBackButton()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }

        GameObject pauseBackgroundObj = GameObject.Find("pauseBackground");
        if ((pauseBackgroundObj != null) && (pauseBackgroundObj.GetComponent<Image>().enabled))
        {
            utils.sDisableAllAndAnimations(pauseBackgroundObj);
            utils.sEnableAllImagesAndText(GameObject.Find("pauseButton"));
            utils.sEnableAllImagesAndText(chatButton);
            utils.sEnableAllAndPlayAnimations(GameObject.Find("stoneCountButton"));
            utils.sEnableAllImagesAndText(GameObject.Find("coinsPanel"));
            utils.sDisableAllImagesAndText(GameObject.Find("gameOverFogFromLowToHigh"));
            setCurrentMenuIndex(0);
            return;
        }

        GameObject userProfileCanvasObj = GameObject.Find("canvasUserProfile");
        if ((userProfileCanvasObj != null) && (userProfileCanvasObj.GetComponent<Canvas>().enabled))
        {
            HideUserProfile();
            return;
        }

        GameObject youWinLosePanelGOR = GameObject.Find("youWinLosePanel");
        // The panel object is always present in the scene, so this branch only fires after game
        // over, when showGOMenu is set and menu index 1 was set by the game-over methods.
        if ((youWinLosePanelGOR != null)&&(currentMenuIndex == 1)&&(showGOMenu))
        {
            DisconnectFromRoom();
            Application.LoadLevel("room");
            return;
        }

        GameObject dialogCanvasObj = GameObject.Find("сanvasDialogBox");
        if (dialogCanvasObj != null)
        {
            // A second Escape while the dialog is open does nothing. The player must press Yes or
            // No.
            if (dialogCanvasObj.GetComponent<Canvas>().enabled)
            {
                return;
            }

            dialogCanvasObj.GetComponent<Canvas>().enabled = true;
            // Menu index 2 locks the local chooser and calls clientWork.TestDisconnect through
            // setCurrentMenuIndex.
            setCurrentMenuIndex(2);
            
            GameObject dialogYesButton = utils.FindChildByName(dialogCanvasObj, "DialogBoxYesButton");
            if (dialogYesButton != null)
            {
                // Listeners are cleared before adding, so repeated Escape presses do not pile up
                // handlers that would run ToRoomMenu or ResumeGame more than once.
                dialogYesButton.GetComponent<Button>().onClick.RemoveAllListeners();
                dialogYesButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ToRoomMenu();
                });
            }

            GameObject dialogNoButton = utils.FindChildByName(dialogCanvasObj, "DialogBoxNoButton");
            if (dialogNoButton != null)
            {
                dialogNoButton.GetComponent<Button>().onClick.RemoveAllListeners();
                dialogNoButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ResumeGame();
                });
            }

        }
    }

    /// <summary>
    /// Leaves the room and loads the room scene, used by the dialog's Yes button and by the 30 s
    /// END_GAME timeout.
    /// </summary>
    private void ToRoomMenu()
    {
        DisconnectFromRoom();
        Application.LoadLevel("room");
    }

    /// <summary>
    /// Undoes the dialog: menu index 0 unlocks the local chooser and the dialog canvas is hidden.
    /// </summary>
    private void ResumeGame()
    {
        setCurrentMenuIndex(0);

        GameObject dialogCanvasObj = GameObject.Find("сanvasDialogBox");
        if (dialogCanvasObj != null)
        {
            dialogCanvasObj.GetComponent<Canvas>().enabled = false;
        }
    }

    /// <summary>
    /// Starts the wait for the tower to settle after a stone is let go. Both choosers are hidden,
    /// the timers and lastDistance are reset, and the current position of lastStone becomes the
    /// first sample for the stillness check. It must run before WAITING_FOR_STOP_STONES, whose
    /// checks depend on these values.
    /// </summary>
    public void ToWaitStayMode()
    {
        if (stoneChooserPanel != null)
        {
            stoneChooserPanel.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);
        }
        if (stoneChooserPanelOpponent != null)
        {
            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ShowStonesScroll(false, 0.0f);
        }
        waitToStopStonesTime = 0.0f;
        currCheckTime = lastCheckTime = 0.0f;
        lastDistance = 0.0f;
        if (lastStone != null)
        {
            lastCheckTimePosition = lastStone.transform.position;
            lastCheckStone = lastStone;
        }
        else
        {
            // With no last stone, lastDistance stays 0, so the wait ends at 15 s at the latest
            // even if the stones never all sleep.
            lastCheckStone = null;
        }
        utils.sEnableAllAndPlayAnimations(GameObject.Find("waitToStopText"));
        state = EOnlineModeState.WAITING_FOR_STOP_STONES;
    }

    /// <summary>
    /// RPC from the peer that has claimed the physics of this move. It clears takePhysics so the
    /// local WAITING_FOR_STOP_STONES step does nothing, and makes all local stones kinematic and
    /// asleep so only the peer's simulation moves them.
    /// </summary>
    [PunRPC]
    void OpponentTakePhysics()
    {
        takePhysics = false;
        tempStones = GameObject.FindGameObjectsWithTag("Stone");
        if (tempStones != null)
        {
            for (int i = 0; i < tempStones.Length; i++)
            {
                tempStones[i].GetComponent<Rigidbody2D>().isKinematic = true;
                tempStones[i].GetComponent<stoneTransform>().collisionFuncEnabled = false;
                tempStones[i].GetComponent<Rigidbody2D>().Sleep();
            }
            // If no last stone is known, the last element of the tag search is used as lastStone.
            if (lastStone == null && tempStones.Length > 0)
                lastStone = tempStones[tempStones.Length - 1];
        }
    }

    public bool physicsTaked()
    {
        return takePhysics;
    }

    /// <summary>
    /// True only while stones are settling and the peer, not this client, runs the physics.
    /// </summary>
    public bool AreYouInWaitStonesModeAndNotTakePhysics()
    {
        if ((state == EOnlineModeState.WAITING_FOR_STOP_STONES)
        && (takePhysics == false)
        )
        {
            return true;
        }
        return false;
    }

    public void RequestNetworkOwner()
    {
        if (!photonView.isMine)
        {
            photonView.RequestOwnership();
        }
    }

    /// <summary>
    /// Claims the physics of the current move. In network games it tells the peer to freeze its
    /// stones, asks for network ownership of every stone and then makes all stones dynamic so the
    /// local simulation drives them.
    /// </summary>
    public void TakeWaitPhysics()
    {
        takePhysics = true;
        if (clientWork.user.flgPlayWithBot == false)
        {
            GetComponent<PhotonView>().RPC("OpponentTakePhysics", PhotonTargets.OthersBuffered, new object[] { });
        }

        // Теперь отдаем права на камни
        GameObject[] pp = GameObject.FindGameObjectsWithTag("Stone");
        for (int i = 0; i < pp.Length; i++)
        {
            pp[i].GetComponent<stoneNetwork>().RequestNetworkOwner();
        }

        makeAllStonesDynamic();
    }

    /// <summary>
    /// Stores an absolute deadline. With thinkTime 30 at real time 100 the deadline is 130, and at
    /// real time 112 TimeToEndMove returns 18.
    /// </summary>
    void StartTimeMove()
    {
        currentPlayerThinkTime = Time.realtimeSinceStartup + thinkTime;
    }

    /// <summary>
    /// Returns the seconds left until the deadline, which turn negative once it has passed. The
    /// starting value of 1 is always overwritten.
    /// </summary>
    float TimeToEndMove()
    {
        float fVal = 1.0f;
        fVal = currentPlayerThinkTime - Time.realtimeSinceStartup;

        return fVal;
    }

    /// <summary>
    /// Runs the match state machine once per frame after handling Escape. PLACE_STONE lasts exactly
    /// one frame and always moves on to WAIT_FOR_USER_SET_STONE. Leaving the waiting state happens
    /// in ToWaitStayMode or in a game-over method, and END_MOVE always returns to PLACE_STONE.
    /// </summary>
    void Update()
    {
        CheckForBackButton();

        switch (state)
        {
            case EOnlineModeState.WAIT_FOR_SUB_BET_CREDITS_ONLINE_MODE:
                {
                    // Polls the bet charge started in Start. A missing operation, a FAIL state or
                    // a server error code ends the match through the catch, while PROCESSING
                    // simply waits another frame.
                    try
                    {
                        if (betOperation == null)
                            throw (new Exception("No operation"));
                        if (betOperation.state == ClientWork.EOperationState.SUCCESS)
                        {
                            if (betOperation.serverError == (int)ClientWork.EServerError.NO_ERROR)
                            {
                                // This break leaves the switch case from inside the try, so the
                                // frame ends and the success is checked again next frame until the
                                // server connection is ready.
                                if (!clientWork.IsReadyToWorkWithServer())
                                    break;

                                if (clientWork.user.flgPlayWithBot)
                                {
                                    //рандомизируем, кто первый ставит камень
                                    int iRand = UnityEngine.Random.Range(1, 3);
                                    // Range with integer bounds yields 1 or 2, written as the
                                    // local side. Because playerState starts as Player1, this
                                    // decides at random whether the human or the bot moves first.
                                    unityNetworkHandler.GetComponent<networkRoom>().type = iRand;
                                }

                                state = EOnlineModeState.PLACE_STONE;
                            }
                            else
                                throw (new Exception("Fail with Server Error(" + betOperation.serverError.ToString() + ")"));
                        }
                        else if (betOperation.state == ClientWork.EOperationState.FAIL)
                            throw (new Exception("Fail with Server Error(" + betOperation.serverError.ToString() + ")"));
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Error bet:" + e.Message);
                        EndAndSomethingWrong();
                    }
                }
                break;
            case EOnlineModeState.PLACE_STONE:
                {
                    // Local turn: the network owner is requested, physics are claimed and
                    // placeStone shows the chooser.
                    if ((playerState == networkRoom.Side.Player1 && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1) || (playerState == networkRoom.Side.Player2 && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2))
                    {
                        if (clientWork.user.flgPlayWithBot == false)
                            RequestNetworkOwner();
                        takePhysics = true;
                        placeStone();
                    }
                    else
                    {
                        // Bot turn, handled by this client: the bot's stone is chosen in the
                        // opponent chooser and this client keeps the physics, since it simulates
                        // the bot's move too.
                        if (clientWork.user.flgPlayWithBot == true)
                        {
                            stoneChooserPanel.GetComponent<stonesChooserScript>().ShowStonesScroll(false, GetMaxStonePosition());
                            int iCountStones = GameObject.FindGameObjectsWithTag("Stone").Length;
                            bool flgNeedRandomChoosedStone = true;
                            // With fewer than two stones placed, the bot prefers a stone that fits
                            // the widest landing spot, choosing at random among the IDs from
                            // GetStonesToStayOn. If none can be set as current, a random stone is
                            // used instead.
                            if (iCountStones < 2)
                            {
                                byte iStoneID;
                                float worldCenterOfMassX = 0.0f;
                                float worldCenterOfMassY = 0.0f;
                                float fMass = 0.0f;
                                float fAngle = 0.0f;
                                float lengthX = 0.0f;
                                GetBiggestPlace(out iStoneID, out worldCenterOfMassX, out worldCenterOfMassY, out fMass, out fAngle, out lengthX);
                                byte[] resBytes = GetStonesToStayOn(iStoneID, fMass, fAngle, lengthX);
                                if (resBytes != null && resBytes.Length > 0)
                                {
                                    if (stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().SetCurrentStoneID(resBytes[UnityEngine.Random.Range(0, resBytes.Length)]))
                                        flgNeedRandomChoosedStone = false;
                                }
                            }
                            if (flgNeedRandomChoosedStone)
                                stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().SetRandomCurrentStone();
                            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ShowStonesScroll(true, GetMaxStonePosition());
                            takePhysics = true;
                        }
                        else
                        {
                            // Peer's turn in a network game: this client gives up physics and
                            // waits for the peer's RPCs.
                            takePhysics = false;
                        };
                    };
                    StartTimeMove();

                    if (playerState == unityNetworkHandler.GetComponent<networkRoom>().type)
                    {
                        GameObject sfxGORObj = GameObject.Find("sfx");
                        if (sfxGORObj != null)
                        {
                            sfxGORObj.GetComponent<AudioSource>().PlayOneShot(sfxGORObj.GetComponent<sounds>().transitionRun);
                        }
                        // The limit is shown as minutes and seconds, for example thinkTime 75
                        // shows "01:15". The panel of the side that moves slides in and the other
                        // slides out.
                        player1TimerText.text = string.Format("{0:00}:{1:00}", ((int)(thinkTime / 60)), ((int)thinkTime % 60));
                        player1TimerText.enabled = true;
                        player2TimerText.enabled = false;
                        GameObject.Find("player1Panel").GetComponent<Animator>().Play("player1Inside", -1, 0.0f);
                        GameObject.Find("player2Panel").GetComponent<Animator>().Play("player2Outside", -1, 0.0f);
                    }
                    else
                    {
                        player2TimerText.text = string.Format("{0:00}:{1:00}", ((int)(thinkTime / 60)), ((int)thinkTime % 60));
                        player2TimerText.enabled = true;
                        player1TimerText.enabled = false;
                        GameObject.Find("player1Panel").GetComponent<Animator>().Play("player1Outside", -1, 0.0f);
                        GameObject.Find("player2Panel").GetComponent<Animator>().Play("player2Inside", -1, 0.0f);
                    }
                    // The panel animators were disabled in Start and are switched on here, after
                    // the Play calls, so the first move does not animate before it begins.
                    GameObject.Find("player1Panel").GetComponent<Animator>().enabled = GameObject.Find("player2Panel").GetComponent<Animator>().enabled = true;
                    state = EOnlineModeState.WAIT_FOR_USER_SET_STONE;
                }
                break;
            case EOnlineModeState.WAIT_FOR_USER_SET_STONE:
                {
                    // While the time left is positive and not beyond the limit plus one second,
                    // the moving side's timer counts down. Outside that range the move has timed
                    // out: a local timeout is a loss and the opponent's timeout is a win.
                    float fTimeToWork = TimeToEndMove();
                    if ((fTimeToWork > 0) && (fTimeToWork <= thinkTime + 1.0f))
                    {
                        // In the last 10 s, while no menu is open, the endTime clip is scheduled
                        // unless it is already the clip playing. This prevents a restart on every
                        // frame.
                        if (fTimeToWork < 10.0f)
                        {
                            if ((currentMenuIndex == 0)
                            && ((sfx.GetComponent<AudioSource>().clip != sfx.GetComponent<sounds>().endTime) || (!sfx.GetComponent<AudioSource>().isPlaying))
                            )
                            {
                                sfx.GetComponent<AudioSource>().clip = sfx.GetComponent<sounds>().endTime;
                                sfx.GetComponent<AudioSource>().PlayScheduled(fTimeToWork);
                            };
                        }
                        if (playerState == unityNetworkHandler.GetComponent<networkRoom>().type)
                        {
                            player1TimerText.text = string.Format("{0:00}:{1:00}", ((int)(fTimeToWork / 60)), ((int)fTimeToWork % 60));
                        }
                        else
                        {
                            player2TimerText.text = string.Format("{0:00}:{1:00}", ((int)(fTimeToWork / 60)), ((int)fTimeToWork % 60));
                        }
                    }
                    else
                    {
                        if (playerState == unityNetworkHandler.GetComponent<networkRoom>().type)
                        {
                            player1TimerText.text = "00:00";
                            showGameOverMenuLose();
                        }
                        else
                        {
                            player2TimerText.text = "00:00";
                            showGameOverMenuWin(false);
                        }
                    }
                }
                break;
            case EOnlineModeState.WAITING_FOR_STOP_STONES:
                {
                    // Only the client that runs the physics decides when the move is over. The
                    // other side waits for the EndOpponentTakedPhysicsMove RPC or stays frozen.
                    if (!takePhysics)
                        break;
                    
                    waitToStopStonesTime += Time.deltaTime;
                    bool flgEnd = false;
                    // After the first second the move ends as soon as every stone's Rigidbody2D
                    // reports sleeping.
                    if (waitToStopStonesTime > 1.0f)
                    {
                        //ждем, когда все камни уснут
                        GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
                        bool flgAllStonesSleep = true;
                        foreach (GameObject goTemp in stones)
                        {
                            if (!goTemp.GetComponent<Rigidbody2D>().IsSleeping())
                            {
                                flgAllStonesSleep = false;
                                break;
                            }
                        }
                        if (flgAllStonesSleep)
                        {
                            flgEnd = true;
                        }
                    };
                    //проверка последнего камня
                    currCheckTime += Time.deltaTime;
                    // The position of the last stone is sampled roughly once a second. When a
                    // different stone becomes lastStone, sampling restarts from it without
                    // measuring a distance.
                    if (lastStone != null)
                    {
                        //проверка последнего игрового камня каждые 1 сек
                        float dTime = currCheckTime - lastCheckTime;
                        bool flgChanged = false;
                        if ((dTime >= 1.0f) && (lastStone == lastCheckStone))
                        {
                            //проверка возможности переключения хода хотя-бы раз в секунду
                            Vector2 lastStonePosition = lastStone.transform.position;
                            lastDistance = Vector2.Distance(lastStonePosition, lastCheckTimePosition);
                            flgChanged = true;
                        }
                        //определяем новую позицию для контроля
                        if ((flgChanged) || (lastStone != lastCheckStone))
                        {
                            lastCheckTime = currCheckTime;
                            lastCheckTimePosition = lastStone.transform.position;
                            lastCheckStone = lastStone;
                        }
                    }
                    // A fallback for towers that never fully sleep: after 15 s, a last-stone
                    // movement under 0.025 over the last sample ends the move. For example at 16 s
                    // with 0.01 of movement the move ends even if other stones still jitter.
                    if (waitToStopStonesTime > 15.0f && lastDistance < 0.025f)
                    {
                        //проверку можно заканчивать
                        flgEnd = true;
                    }
                    if (flgEnd)
                    {
                        // The wait text is hidden before END_MOVE freezes the stones.
                        utils.sDisableAllAndAnimations(GameObject.Find("waitToStopText"));
                        state = EOnlineModeState.END_MOVE;
                    }
                }
                break;
            case EOnlineModeState.END_MOVE:
                {
                    // Every stone is made kinematic and asleep, with collision handling off, so
                    // the tower stays exactly as settled while the turn changes hands.
                    stonePlaced = false;
                    tempStones = GameObject.FindGameObjectsWithTag("Stone");
                    if (tempStones != null)
                    {
                        for (int i = 0; i < tempStones.Length; i++)
                        {
                            tempStones[i].GetComponent<Rigidbody2D>().isKinematic = true;
                            tempStones[i].GetComponent<stoneTransform>().collisionFuncEnabled = false;
                            tempStones[i].GetComponent<Rigidbody2D>().Sleep();
                        }
                        // Without a known last stone, the last stone returned by the search is
                        // used from here on.
                        if (lastStone == null && tempStones.Length > 0)
                            lastStone = tempStones[tempStones.Length - 1];
                    }

                    //в соответсвии с очередностью хода
                    if (unityNetworkHandler.GetComponent<networkRoom>().type == playerState)
                    {
                        // переключить состояние
                        if (unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1)
                        {
                            // The move that ended was local: playerState passes to the other side,
                            // and the peer receives SetMove on the last stone.
                            playerState = networkRoom.Side.Player2;
                        }
                        else if (unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2)
                        {
                            playerState = networkRoom.Side.Player1;
                        }

                        // сообщить про последний статус нашего камня
                        if (lastStone != null)
                        {
                            // The first stone ever placed by the local side is remembered only
                            // once.
                            if (firstStone == null)
                                firstStone = lastStone;
                            if (clientWork.user.flgPlayWithBot == false)
                            {
                                lastStone.GetComponent<PhotonView>().RPC("SetMove", PhotonTargets.OthersBuffered, new object[] { });
                            }
                        }
                    }
                    else
                    {
                        // The move that ended belonged to the peer or the bot but ran here. The
                        // peer is told its move was accepted, and SetMoveNow freezes the stones
                        // and hands the turn to the local side.
                        if (takePhysics)
                        {
                            if (clientWork.user.flgPlayWithBot == false)
                            {
                                // надо сказать противнику, что принял ответ от него
                                GetComponent<PhotonView>().RPC("EndOpponentTakedPhysicsMove", PhotonTargets.OthersBuffered, new object[] { });
                            }

                            // мы смотрим ходы другого игрока, и должны его подтвердить
                            SetMoveNow();
                        }
                    }
                    // Always ends in PLACE_STONE. UpdateBotWorkIfNeed sees this state in the same
                    // frame's LateUpdate and resets the bot before Update handles PLACE_STONE in
                    // the next frame.
                    if (state != EOnlineModeState.PLACE_STONE)
                        state = EOnlineModeState.PLACE_STONE;
                }
                break;
            case EOnlineModeState.END_GAME:
                {
                    // After 30 s on the result screen the scene returns to the room by itself.
                    showGOTime += Time.deltaTime;
                    if (showGOTime > 30)
                    {
                        ToRoomMenu();
                    }

                    //показ очков счета
                    if (flgWinNow && countCups < needCountCups)
                    {
                        timeShowCountCups += Time.deltaTime;
                        // Every 0.4 s countCups grows by a step that itself grows by countCups /
                        // 10, and it is clamped to the target. For a target of 30 the shown values
                        // run 1 to 9 one at a time, then 10, 12, 15, 19, 24 and finally 30, which
                        // takes 15 ticks or 6 s.
                        if (timeShowCountCups > 0.4f)
                        {
                            if (stepCountCups < 1)
                                stepCountCups = 1;
                            countCups += stepCountCups;
                            if (countCups > needCountCups)
                                countCups = needCountCups;
                            int newStep = countCups / 10;
                            stepCountCups += newStep;
                            if (betChallengeText != null)
                            {
                                betChallengeText.GetComponent<Text>().text = "+" + countCups.ToString();
                            }
                            timeShowCountCups = 0.0f;
                        }
                    }
                }
                break;
            default:
                {

                }
                break;
        }
    }

    /// <summary>
    /// Surveys the top surface of the tower. It casts rays straight down, stepX apart, across 1.2
    /// times the platform width, starting above the highest stone or 3 units above the local
    /// chooser, whichever is higher. Runs of hits on the same collider become setStonePlace entries
    /// with their start x, width and hit points, and without a platform it returns an empty list.
    /// </summary>
    private ArrayList GetUpStonesArray(float stepX)
    {
        ArrayList existArray = new ArrayList();
        //позиция начала
        float Y = stoneChooserPanel.transform.position.y + 3.0f;
        GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
        foreach (GameObject goTemp in stones)
        {
            if (goTemp.transform.position.y > Y)
                Y = goTemp.transform.position.y;
        }
        //размер и положение платформы
        GameObject PlatformGORObj = GameObject.Find("platform");
        if (PlatformGORObj == null)
            return existArray;
        Vector2 size = PlatformGORObj.GetComponent<BoxCollider2D>().size;
        // For a platform 10 wide centred at x 0 with a step of 0.05, rays start at -5.95 and stop
        // before 6.05, about 240 rays. The UI layer is left out of the ray mask.
        float X = PlatformGORObj.transform.position.x - (size.x / 2.0f) * 1.2f + stepX;
        float lengthX = size.x * 1.2f;
        Vector2 raycastPoint = new Vector2();
        Vector2 raycastDir = new Vector2(0.0f, -1.0f);
        for (float x = X; x < (X + lengthX); x += stepX)
        {
            raycastPoint.x = x;
            raycastPoint.y = Y;
            RaycastHit2D res = Physics2D.Raycast(raycastPoint, raycastDir, float.MaxValue, ~(1 << LayerMask.NameToLayer("UI")));
            if (res.collider != null)
            {
                setStonePlace newSSP = null;
                // A hit only extends the latest entry. Misses add nothing, so two hits on the same
                // collider with only misses between them still join one entry, while a different
                // collider in between starts a new one.
                if (existArray.Count > 0)
                {
                    newSSP = (setStonePlace)existArray[existArray.Count - 1];
                    if (newSSP.gameObject != res.collider.gameObject)
                        newSSP = null;
                }
                if (newSSP == null)
                {
                    newSSP = new setStonePlace();
                    newSSP.gameObject = res.collider.gameObject;
                    newSSP.startX = res.point.x;
                    existArray.Add(newSSP);
                }
                newSSP.lengthX += stepX;
                newSSP.pointsArray.Add(res.point);
            }
        }
        return existArray;
    }

    /// <summary>
    /// Reports the platform's left edge, its centre y and its full width from its BoxCollider2D.
    /// Without a platform it returns x 0, y -20 and length 0.
    /// </summary>
    public void GetPlatformParams(out float startX, out float startY, out float length)
    {
        startX = 0.0f;
        startY = -20.0f;
        length = 0.0f;
        //размер и положение платформы
        GameObject PlatformGORObj = GameObject.Find("platform");
        if (PlatformGORObj == null)
            return;
        Vector2 size = PlatformGORObj.GetComponent<BoxCollider2D>().size;
        startX = PlatformGORObj.transform.position.x - (size.x / 2.0f);
        startY = PlatformGORObj.transform.position.y;
        length = size.x;
    }

    /// <summary>
    /// Finds the widest surface a stone could land on and describes it through the out values. When
    /// nothing is hit or the widest run lies on the platform itself, it returns stone ID 255, mass
    /// float.MaxValue, angle 0, the full platform width and a random x in the middle 60% of the
    /// platform, 2 below its centre.
    /// </summary>
    private void GetBiggestPlace(out byte stoneID, out float worldCenterOfMassX, out float worldCenterOfMassY, out float mass, out float angle, out float lengthX)
    {
        float platformX, platformY, platformLength;
        GetPlatformParams(out platformX, out platformY, out platformLength);
        stoneID = 255;
        worldCenterOfMassX = 0.0f;
        worldCenterOfMassY = 0.0f;
        mass = float.MaxValue;
        angle = 0.0f;
        lengthX = platformLength;
        ArrayList stonesArrayOnPictures = GetUpStonesArray(0.05f);
        if (stonesArrayOnPictures.Count < 1)
        {
            // For a platform starting at x -5 with width 10, the random x falls between -3 and 3.
            worldCenterOfMassX = platformX + UnityEngine.Random.Range(platformLength * 0.2f, platformLength * 0.8f);
            worldCenterOfMassY = platformY - 2.0f;
            return;
        }
        //выбираем наибольшее кол-во камней на позиции
        setStonePlace maxSSP = (setStonePlace)stonesArrayOnPictures[0];
        // Takes the run with the largest lengthX. On equal widths the earlier, further left run
        // wins because the comparison is strict.
        for (int i = 1; i < stonesArrayOnPictures.Count; i++)
        {
            setStonePlace curSSP = (setStonePlace)stonesArrayOnPictures[i];
            if (curSSP.lengthX > maxSSP.lengthX)
                maxSSP = (setStonePlace)stonesArrayOnPictures[i];
        }
        //проверка разборной конструкции
        if (maxSSP.gameObject.name == "platform")
        {
            worldCenterOfMassX = platformX + UnityEngine.Random.Range(platformLength * 0.2f, platformLength * 0.8f);
            worldCenterOfMassY = platformY - 2.0f;
            return;
        }
        // For a stone, the stone's chooser ID, its world centre of mass, its mass, its z angle and
        // the run's width describe the landing spot.
        stoneID = stonesChooserScript.GetStoneID(maxSSP.gameObject);
        worldCenterOfMassX = maxSSP.gameObject.GetComponent<Rigidbody2D>().worldCenterOfMass.x;
        worldCenterOfMassY = maxSSP.gameObject.GetComponent<Rigidbody2D>().worldCenterOfMass.y;
        mass = maxSSP.gameObject.GetComponent<Rigidbody2D>().mass;
        angle = maxSSP.gameObject.transform.rotation.eulerAngles.z;
        lengthX = maxSSP.lengthX;
    }
    
    /// <summary>
    /// Lists candidate bot stones for a landing spot. Chooser stones with mass up to 110% of the
    /// given mass are taken first, and if fewer than seven result, the lightest of the rest are
    /// added until seven or none are left. It returns null when the opponent chooser is missing or
    /// empty; stoneID, angle and lengthX are not read.
    /// </summary>
    private byte[] GetStonesToStayOn(byte stoneID, float mass, float angle, float lengthX)
    {
        ArrayList resArray = new ArrayList();
        if (stoneChooserPanelOpponent != null && stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().currentStonesArray.Count > 0)
        {
            ArrayList tmpArray = new ArrayList();
            tmpArray.InsertRange(0, stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().currentStonesArray);
            // Walks backwards so that RemoveAt does not shift stones that are still to be checked.
            for (int i = tmpArray.Count - 1; i >= 0; i-- )
            {
                GameObject currGameObject = (GameObject)tmpArray[i];
                Rigidbody2D rb = currGameObject.GetComponent<Rigidbody2D>();
                if (rb == null)
                    continue;
                // With mass 2.0 the limit is 2.2. When GetBiggestPlace reports float.MaxValue, the
                // product overflows to infinity and every stone passes.
                if (rb.mass <= mass * 1.10f)
                {
                    resArray.Add(currGameObject);
                    tmpArray.RemoveAt(i);
                }
            }
            if (resArray.Count < 7 && tmpArray.Count > 0)
            {
                // GORBodyMassSort puts the lightest remaining stones first for the top-up.
                tmpArray.Sort(new GORBodyMassSort());
                int addCount = 7 - resArray.Count;
                if (addCount > tmpArray.Count)
                    addCount = tmpArray.Count;
                for (int i = 0; i < addCount; i++)
                {
                    GameObject currGameObject = (GameObject)tmpArray[i];
                    resArray.Add(currGameObject);
                }
            }
            if (resArray.Count > 0)
            {
                byte[] resBytes = new byte[resArray.Count];
                for (int i = 0; i < resArray.Count; i++)
                {
                    // The result is the chooser IDs of the selected stones, in selection order.
                    resBytes[i] = stonesChooserScript.GetStoneID((GameObject)resArray[i]);
                }
                return resBytes;
            }
        }
        return null;
    }

    /// <summary>
    /// Starts trial placements for the bot. Candidate stones for the widest landing spot are
    /// shuffled, and one test tower per candidate, up to the number of towers, is reset and started
    /// with the next ID. It returns true only when both candidates and towers exist.
    /// </summary>
    private bool StartTestTower()
    {
        byte iStoneID;
        float worldCenterOfMassX = 0.0f;
        float worldCenterOfMassY = 0.0f;
        float fMass = 0.0f;
        float fAngle = 0.0f;
        float lengthX = 0.0f;
        GetBiggestPlace(out iStoneID, out worldCenterOfMassX, out worldCenterOfMassY, out fMass, out fAngle, out lengthX);
        currentStonesToSet = GetStonesToStayOn(iStoneID, fMass, fAngle, lengthX);
        //случайным образом пересортируем массив на всякий случай
        System.DateTime dt = System.DateTime.Now;
        // Seeded with the current millisecond, so two runs in the same millisecond give the same
        // shuffle.
        System.Random rand = new System.Random(dt.Millisecond);
        if (currentStonesToSet != null)
            currentStonesToSet = currentStonesToSet.OrderBy(x => rand.Next()).ToArray<byte>();

        if (currentStonesToSet != null && testTowers != null && testTowers.Length > 0)
        {
            canUseThisChoosedStone = false;
            currentStonesToSetID = 0;
            int iCountTowersNeed = currentStonesToSet.Length;
            for (int i = 0; i < iCountTowersNeed; i++)
            {
                if (i >= testTowers.Length)
                    break;
                testTowers[i].GetComponent<TestTower>().InitCurrentTower();
                // currentStonesToSetID is left pointing at the first candidate not yet started.
                // CanUseCurrStone continues from there as towers become free.
                testTowers[i].GetComponent<TestTower>().ReloadAndStartCheckStone(currentStonesToSet[currentStonesToSetID++]);
            }
            return true;
        }
        return false;

    }

    /// <summary>
    /// Bot request loop, called from LateUpdate in bot games only. flgNeedToProcess is true while
    /// it is the bot's turn. It keeps the server connection alive, resets all per-move bot state
    /// when a move starts, then runs one step of the request state machine and handles any answer
    /// that arrived.
    /// </summary>
    private void UpdateBotWorkIfNeed()
    {
        if (clientWork.user.flgPlayWithBot == false)
        {
            return;
        }
        bool flgNeedToProcess = true;
        if (unityNetworkHandler.GetComponent<networkRoom>() != null)
        {
            if ((playerState == networkRoom.Side.Player1 && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1) || (playerState == networkRoom.Side.Player2 && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2))
            {
                flgNeedToProcess = false;
            }
        }

        //проверка связи с сервером (каждые 3 секунды)
        if (timeCheckConnection > 0.0f)
        {
            timeCheckConnection -= Time.deltaTime;
        }
        // While the connection is up, the timer stays at or below zero and nothing happens. A lost
        // connection starts a reconnect and waits 3 s before the next check.
        if (timeCheckConnection <= 0.0f)
        {
            if (!clientWork.IsConnectedToServer())
            {
                clientWork.StartReconnectToServer(ClientWork.ClientWorkState.TRY_CONNECT_TO_SERVER);
                timeCheckConnection = 3.0f;
            }
        }

        // Resets the bot at the start of every move, on either side. Test towers only start on the
        // bot's turn with at least two stones placed.
        if (state == EOnlineModeState.PLACE_STONE)
        {
            setStonesNum = GameObject.FindGameObjectsWithTag("Stone").Length;
            flgCanSendCurrentStone = false;
            commandsList.Clear();
            countReceivedCommands = 0;
            currStoneAction = null;
            TestTower.DeleteAllCopyStones();
            canUseThisChoosedStone = false;
            if (flgNeedToProcess && setStonesNum >= 2)
            {
                StartTestTower();
            }
            doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
            botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
        }
        // Outside the four in-play states the bot poller does nothing, which stops it on game over
        // and during the bet wait.
        if (state != EOnlineModeState.PLACE_STONE
        && state != EOnlineModeState.WAIT_FOR_USER_SET_STONE
        && state != EOnlineModeState.WAITING_FOR_STOP_STONES
        && state != EOnlineModeState.END_MOVE)
        {
            return;
        }

        bool flgSetAnswerFromServerToBot = false;
        switch (botWorkState)
        {
            case EBotWorkState.BOT_WORK_GET_MOVE:
                {
                    // Requests are only sent while a stone is being chosen or the stones are
                    // settling. An action that is ready to report goes to SEND_BOT_CHOOSED_STONE
                    // first.
                    if (state == EOnlineModeState.WAIT_FOR_USER_SET_STONE || state == EOnlineModeState.WAITING_FOR_STOP_STONES)
                    {
                        if (botOperation == null)
                        {
                            timeBetweenBotMove -= Time.deltaTime;
                            if (flgCanSendCurrentStone && currStoneAction != null)
                            {
                                botWorkState = EBotWorkState.BOT_WORK_SEND_BOT_CHOOSED_STONE;
                            }
                            else
                            {
                                if (timeBetweenBotMove <= 0.0f)
                                {
                                    // мы исполняем задержку перед написанием ботом следующей команды
                                    tempStones = GameObject.FindGameObjectsWithTag("Stone");
                                    GameObject rawStone = GameObject.FindGameObjectWithTag("RawStone");
                                    byte rawStoneID = 255; //идентификатор текущего камня, 255 означает - отсутствие текущего камня
                                    float rawStoneRotation = 0.0f; //поворот
                                    float rawStoneWorldCenterOfMassX = 0.0f; //коорд. X-мас
                                    float rawStoneWorldCenterOfMassY = 0.0f; //коорд. Y-мас
                                    // The snapshot state codes are: 1 for a turn with no stone in
                                    // hand, 2 for a stone held, and 3 for stones settling.
                                    byte rawStateID = 0; // 0 - ID неопределено, 1 - лежат только стоны игрока, 2 - лежат стоны игрока и сделан выбор камня, 3 - сделан ход
                                    if (rawStone != null)
                                    {
                                        rawStoneID = stonesChooserScript.GetStoneID(rawStone);
                                        rawStoneRotation = rawStone.transform.rotation.eulerAngles.z;
                                        rawStoneWorldCenterOfMassX = rawStone.GetComponent<Rigidbody2D>().worldCenterOfMass.x;
                                        rawStoneWorldCenterOfMassY = rawStone.GetComponent<Rigidbody2D>().worldCenterOfMass.y;
                                    }
                                    if (state == EOnlineModeState.WAIT_FOR_USER_SET_STONE)
                                    {
                                        if (rawStone == null)
                                        {
                                            rawStateID = 1;
                                        }
                                        else
                                        {
                                            rawStateID = 2;
                                        }
                                    }
                                    else if (state == EOnlineModeState.WAITING_FOR_STOP_STONES)
                                    {
                                        rawStateID = 3;
                                    }
                                    botOperation = new ClientWork.ClientOperation();
                                    // Each request carries whose turn it is, the stone count, the
                                    // snapshot state, the last chat phrase and the count of
                                    // commands received. lastMessageID is reset only when the send
                                    // succeeds, so a chat phrase is reported exactly once.
                                    if (!clientWork.SendGetBotMove(flgNeedToProcess, (byte)tempStones.Length, rawStateID, lastMessageID, countReceivedCommands, ref botOperation))
                                        botOperation = null;
                                    else
                                        lastMessageID = 255;
                                }
                            }
                        }
                        else
                        {
                            // A successful request is answered at once with no delay. A failed one
                            // is dropped and retried after 2 s.
                            if (botOperation.state != ClientWork.EOperationState.PROCESSING)
                            {
                                if (botOperation.state == ClientWork.EOperationState.SUCCESS)
                                {
                                    flgSetAnswerFromServerToBot = true;
                                    botOperation = null;
                                    timeBetweenBotMove = 0.0f;
                                }
                                else
                                {
                                    botOperation = null;
                                    timeBetweenBotMove = 2.0f;
                                }
                            }
                        }
                    }
                }
                break;
            case EBotWorkState.BOT_WORK_GET_BOT_STONES:
                {
                    if (botOperation == null)
                    {
                        //из чужих камней выбираем те, которые наименьший мас камешек кроме платформы
                        botOperation = new ClientWork.ClientOperation();
                        // Sends the bot's chooser stones and the local player's chooser stones as
                        // byte arrays in a single request.
                        byte[] botStonesBytesArray = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().GetCurrentStonesBytesArray();
                        byte[] opponentStonesBytesArray = stoneChooserPanel.GetComponent<stonesChooserScript>().GetCurrentStonesBytesArray();
                        if (!clientWork.SendGetBotAndOpponentStones(botStonesBytesArray, opponentStonesBytesArray, ref botOperation))
                        {
                            botOperation = null;
                            botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
                        };
                    }
                    else
                    {
                        if (botOperation.state != ClientWork.EOperationState.PROCESSING)
                        {
                            if (botOperation.state == ClientWork.EOperationState.SUCCESS)
                            {
                                flgSetAnswerFromServerToBot = true;
                            }
                            botOperation = null;
                            botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
                        }
                    }
                }
                break;
            case EBotWorkState.BOT_WORK_GET_PLACED_STONES:
                {
                    if (botOperation == null)
                    {
                        //нам скидываем все существующие камни, сервер шлет координаты где можно оставить камень на этих
                        botOperation = new ClientWork.ClientOperation();
                        GameObject[] gameObjectsArray = GameObject.FindGameObjectsWithTag("Stone");
                        // Sends every placed stone so the server can answer with spots where a
                        // stone could rest.
                        if (!clientWork.SendGetPlacedStones(gameObjectsArray, ref botOperation))
                        {
                            botOperation = null;
                            botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
                        }
                    }
                    else
                    {
                        if (botOperation.state != ClientWork.EOperationState.PROCESSING)
                        {
                            if (botOperation.state == ClientWork.EOperationState.SUCCESS)
                            {
                                flgSetAnswerFromServerToBot = true;
                            }
                            botOperation = null;
                            botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
                        }
                    }
                }
                break;
            case EBotWorkState.BOT_WORK_GET_BOT_BIGGEST_PLACE:
                {
                    if (botOperation == null)
                    {
                        //нам скидываем все существующие камни, сервер шлет координаты где можно оставить камень на этих
                        botOperation = new ClientWork.ClientOperation();
                        byte iStoneID;
                        float worldCenterOfMassX = 0.0f;
                        float worldCenterOfMassY = 0.0f;
                        float fMass = float.MaxValue;
                        float fAngle = 0.0f;
                        float lengthX = 0.0f;
                        // Reports the widest landing spot as found by GetBiggestPlace, including
                        // the 255 and float.MaxValue values used when that spot is the platform.
                        GetBiggestPlace(out iStoneID, out worldCenterOfMassX, out worldCenterOfMassY, out fMass, out fAngle, out lengthX);
                        if (!clientWork.SendGetBotBiggestPlace(iStoneID, worldCenterOfMassX, worldCenterOfMassY, fMass, fAngle, lengthX,
                            ref botOperation))
                        {
                            botOperation = null;
                            botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
                        }
                    }
                    else
                    {
                        if (botOperation.state != ClientWork.EOperationState.PROCESSING)
                        {
                            if (botOperation.state == ClientWork.EOperationState.SUCCESS)
                            {
                                flgSetAnswerFromServerToBot = true;
                            }
                            botOperation = null;
                            botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
                        }
                    }
                }
                break;
            case EBotWorkState.BOT_WORK_SEND_BOT_CHOOSED_STONE:
                {
                    if (botOperation == null)
                    {
                        if (currStoneAction != null)
                        {
                            botOperation = new ClientWork.ClientOperation();
                            // Reports the chosen stone ID, rotation and target position. The flag
                            // is cleared on both paths, so a given action is offered to the server
                            // only once.
                            if (clientWork.SendBotChoosedStone(currStoneAction.stoneId, currStoneAction.rotationZ, currStoneAction.targetPosition.x, currStoneAction.targetPosition.y, ref botOperation))
                            {
                                flgCanSendCurrentStone = false;
                            }
                            else
                            {
                                flgCanSendCurrentStone = false;
                                botOperation = null;
                                botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
                            }
                        }
                        else
                        {
                            botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
                        }
                    }
                    else
                    {
                        if (botOperation.state != ClientWork.EOperationState.PROCESSING)
                        {
                            if (botOperation.state == ClientWork.EOperationState.SUCCESS)
                            {
                                flgSetAnswerFromServerToBot = true;
                            }
                            botOperation = null;
                            botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
                        }
                    }
                }
                break;
            default: break;
        }

        // Any successful answer first queues a bot chat bubble when its messageID indexes
        // chatMessages. Like all chat pushes, this is dropped once 64 messages are waiting.
        if (flgSetAnswerFromServerToBot)
        {
            flgSetAnswerFromServerToBot = false;
            timeBetweenBotMove = 0.0f;

            if (clientWork.lastServerBotAnswer.header.messageID < chatMessages.Length)
            {
                lock (chatMessagesList)
                {
                    if (chatMessagesList.Count < 64)
                    {
                        chatMessagesList.Add(new chatMessageClass(false, clientWork.lastServerBotAnswer.header.messageID));
                    }
                }
            }
            
            switch (clientWork.lastServerBotAnswer.header.answerType)
            {
                case (byte)Packet.GetBotMoveAnswerHeader.TypeMove.NO_MOVE:
                    {
                        // NO_MOVE makes the bot wait 2 s before asking again.
                        timeBetweenBotMove = 2.0f;
                    }
                    break;
                case (byte)Packet.GetBotMoveAnswerHeader.TypeMove.GET_BOT_STONES:
                    {
                        //мы готовы к результату получения камня
                        botWorkState = EBotWorkState.BOT_WORK_GET_BOT_STONES;
                    }
                    break;
                case (byte)Packet.GetBotMoveAnswerHeader.TypeMove.GET_PLACED_STONES:
                    {
                        //мы готовы к результату получения камня
                        botWorkState = EBotWorkState.BOT_WORK_GET_PLACED_STONES;
                    }
                    break;
                case (byte)Packet.GetBotMoveAnswerHeader.TypeMove.GET_UP_EDGE:
                    {
                        //мы готовы к результату получения камня
                        botWorkState = EBotWorkState.BOT_WORK_GET_BOT_BIGGEST_PLACE;
                    }
                    break;
                // Answer types that report a failed calculation change nothing. The poller stays
                // in its current state and asks again once the delay allows.
                case (byte)Packet.GetBotMoveAnswerHeader.TypeMove.ERR_INVALID_ALL_NULL:
                case (byte)Packet.GetBotMoveAnswerHeader.TypeMove.ERR_INVALID_CALC_ANGLE:
                case (byte)Packet.GetBotMoveAnswerHeader.TypeMove.ERR_INVALID_CALC_SPEED:
                case (byte)Packet.GetBotMoveAnswerHeader.TypeMove.ERR_INVALID_CALC_X:
                case (byte)Packet.GetBotMoveAnswerHeader.TypeMove.ERR_INVALID_CALC_Y:
                    {
                    }
                    break;
                case (byte)Packet.GetBotMoveAnswerHeader.TypeMove.SEND_COMMANDS:
                    {
                        //новые валидные комманды
                        if (clientWork.lastServerBotAnswer.commandsList != null && clientWork.lastServerBotAnswer.commandsList.Count > 0)
                        {
                            // Builds a fresh action from the commands just received: a Choose
                            // command sets the stone ID, a Move command the target and a Rotate
                            // command the angle. MoveChooserTo commands are only queued for direct
                            // execution when at least two stones stand. The action is not queued
                            // here; CanUseCurrStone decides when to use it.
                            countReceivedCommands += (byte)clientWork.lastServerBotAnswer.commandsList.Count;
                            currStoneAction = new TestTower.StoneAction();
                            currStoneAction.rotationZ = 0.0f;
                            currStoneAction.targetPosition.x = 0.0f;
                            currStoneAction.targetPosition.y = 0.0f;
                            GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
                            float maxStoneY = float.MinValue;
                            foreach (GameObject goTemp in stones)
                            {
                                if (maxStoneY < goTemp.transform.position.y)
                                {
                                    maxStoneY = goTemp.transform.position.y;
                                }
                            }
                            //поищем интересующие нас команды
                            for (int i = 0; i < clientWork.lastServerBotAnswer.commandsList.Count; i++)
                            {
                                object currObj = clientWork.lastServerBotAnswer.commandsList[i];
                                System.Type iType = currObj.GetType();
                                if (iType == typeof(Packet.GetBotMoveAnswerCommandMoveChooserTo))
                                {
                                    if (stones.Length >= 2)
                                        commandsList.Add(currObj);
                                }
                                else if (iType == typeof(Packet.GetBotMoveAnswerCommandChoose))
                                {
                                    Packet.GetBotMoveAnswerCommandChoose currCommand = (Packet.GetBotMoveAnswerCommandChoose)currObj;
                                    currStoneAction.stoneId = currCommand.stoneID;
                                }
                                else if (iType == typeof(Packet.GetBotMoveAnswerCommandMove))
                                {
                                    Packet.GetBotMoveAnswerCommandMove currCommand = (Packet.GetBotMoveAnswerCommandMove)currObj;
                                    currStoneAction.targetPosition.x = currCommand.positionX;
                                    currStoneAction.targetPosition.y = currCommand.positionY;
                                }
                                else if (iType == typeof(Packet.GetBotMoveAnswerCommandRotate))
                                {
                                    Packet.GetBotMoveAnswerCommandRotate currCommand = (Packet.GetBotMoveAnswerCommandRotate)currObj;
                                    currStoneAction.rotationZ = currCommand.angle;
                                }
                            }
                            // The path starts at the opponent chooser, raised to the height of the
                            // tallest stone if the chooser sits lower. It ends at the ground
                            // object, or at the target x with y -20 when there is no ground.
                            currStoneAction.startPosition = stoneChooserPanelOpponent.transform.position;
                            if (currStoneAction.startPosition.y < maxStoneY)
                                currStoneAction.startPosition.y = maxStoneY;
                            GameObject groundObj = GameObject.Find("ground");
                            if (groundObj != null)
                            {
                                currStoneAction.endPosition = groundObj.transform.position;
                            }
                            else
                            {
                                currStoneAction.endPosition = currStoneAction.targetPosition;
                                currStoneAction.endPosition.y = -20.0f;
                            }
                            currStoneAction.GeneratePath(GameObject.FindGameObjectsWithTag("Stone").Length, maxStoneY);
                        }
                        botOperation = null;
                        // After new commands the poller pauses for 1 s before the next request.
                        timeBetweenBotMove = 1.0f;
                        botWorkState = EBotWorkState.BOT_WORK_GET_MOVE;
                    }
                    break;
            }
        }
    }
    
    /// <summary>
    /// Losing focus counts as a loss on the opponent's turn or in the PLACE_STONE frame, but not
    /// during the local player's own move. In network games the Photon connection is also dropped.
    /// Regaining focus does nothing.
    /// </summary>
    void OnApplicationFocus(bool focused)
    {
        bool flgNeedEnd = true;
        if (unityNetworkHandler.GetComponent<networkRoom>() != null)
        {
            if ((playerState == networkRoom.Side.Player1 && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1) || (playerState == networkRoom.Side.Player2 && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2))
            {
                flgNeedEnd = false;
            }
        }

        if (!focused)
        {
            if (flgNeedEnd || state == EOnlineModeState.PLACE_STONE)
            {
                showGameOverMenuLose();
                if (clientWork.user.flgPlayWithBot == false)
                {
                    PhotonNetwork.Disconnect();
                }
            }
        }
    }

    /// <summary>
    /// Always allows tower movement.
    /// </summary>
    public bool CanIMoveTower()
    {
        return true;
    }
    
    // проверяет, что можно кинуть текущий камень
    private bool CanUseCurrStone()
    {
        //есть-ли у нас текущее действие на выбранный камень
        int stonesNum = GameObject.FindGameObjectsWithTag("Stone").Length;
        // Decides whether the bot has a usable action and, if so, queues it and flags it for
        // reporting. Early in the game it trusts the server's action; later it prefers a random
        // test tower result once less than 25 s remain, keeps the towers busy with new candidates,
        // and falls back to the server's action when no tower is working or 15 s or less remain.
        // It returns false while it is still waiting.
        if (stonesNum < 2)
        {
            if (currStoneAction != null)
            {
                //не даем камень точно в позицию
                int calcChangePos = 35 + setStonesNum * 5;
                // The chance of keeping the server's stone grows with the placed stones. With one
                // stone it is 40%, so 60% of the time the chooser's current stone is used instead;
                // with none it is 35%, and the chance is capped at 80%.
                if (calcChangePos > 80 || calcChangePos < 0)
                    calcChangePos = 80;
                if (stonesNum < 2 && UnityEngine.Random.Range(0, 100) >= calcChangePos)
                {
                    //все ровно, не верим
                    byte curStone = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().GetCurrentStoneID();
                    currStoneAction.stoneId = curStone;
                }
                commandsList.Add(currStoneAction);
                canUseThisChoosedStone = true;
                flgCanSendCurrentStone = true;
                return true;
            }
            return false;
        }

        // Without test towers or candidates, the server's action is used as soon as one exists.
        if (testTowers == null || currentStonesToSet == null)
        {
            if (currStoneAction != null)
            {
                commandsList.Add(currStoneAction);
                canUseThisChoosedStone = true;
                flgCanSendCurrentStone = true;
                return true;
            }
            return false;
        };

        ArrayList tempActionArray = null;
        // From 25 s left, all finished tower results are pooled and one is taken at random. Each
        // tower's list is cleared once read, so results are used only once.
        if (TimeToEndMove() < 25.0f)
        {
            tempActionArray = new ArrayList();
            for (int i = 0; i < testTowers.Length; i++)
            {
                ArrayList tempArray = testTowers[i].GetComponent<TestTower>().resultActionArray;
                if (tempArray != null && tempArray.Count > 0)
                {
                    tempActionArray.AddRange(tempArray);
                    tempArray.Clear();
                }
            }
        }
        if (tempActionArray != null && tempActionArray.Count > 0)
        {
            int iDel = UnityEngine.Random.Range(0, tempActionArray.Count);
            currStoneAction = (TestTower.StoneAction)tempActionArray[iDel];
            commandsList.Add(currStoneAction);
            canUseThisChoosedStone = true;
            flgCanSendCurrentStone = true;
            return true;
        }

        bool flgNeedStartNewTower = true;
        // Idle towers take the next candidate. The flag stays true only when no tower is working
        // and none could be started, which means the candidates are used up.
        for (int i = 0; i < testTowers.Length; i++)
        {
            if (!testTowers[i].GetComponent<TestTower>().DoYouWorkingNow())
            {
                if (currentStonesToSetID < currentStonesToSet.Length)
                {
                    if (testTowers[i].GetComponent<TestTower>().ReloadAndStartCheckStone(currentStonesToSet[currentStonesToSetID++]))
                        flgNeedStartNewTower = false;
                }
            }
            else
            {
                //какая-либо башня работает
                flgNeedStartNewTower = false;
            }
        }
        float timeToEndMove = TimeToEndMove();
        if (currStoneAction != null)
        {
            // Falls back to the server's action when the towers are finished or 15 s or less
            // remain, removing the towers' stone copies first.
            if (flgNeedStartNewTower || timeToEndMove <= 15.0f)
            {
                TestTower.DeleteAllCopyStones();
                commandsList.Add(currStoneAction);
                canUseThisChoosedStone = true;
                flgCanSendCurrentStone = true;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Bot command executor, run on the physics step so movement and rotation advance by
    /// fixedDeltaTime. It only acts on the bot's turn while a stone is being chosen. Each call
    /// handles one substate; DO_COMMANDS dispatches the front of commandsList and removes it only
    /// when dispatch completes.
    /// </summary>
    void FixedUpdate()
    {
        bool flgNeedToProcess = true;
        if (unityNetworkHandler.GetComponent<networkRoom>() != null)
        {
            if ((playerState == networkRoom.Side.Player1 && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1) || (playerState == networkRoom.Side.Player2 && unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2))
            {
                flgNeedToProcess = false;
            }
        }
        
        if (!flgNeedToProcess)
            return;

        if (state != EOnlineModeState.WAIT_FOR_USER_SET_STONE)
            return;

        if (!canUseThisChoosedStone)
        {
            canUseThisChoosedStone = CanUseCurrStone();
            // Once an action is chosen, normal time speed is put back if it had been changed.
            if (canUseThisChoosedStone && Time.timeScale != 1.0f)
                Time.timeScale = 1.0f;
        }

        // собственно наши команды бота
        switch (doBotCommandsState)
        {
            case EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS:
                if (commandsList == null || commandsList.Count < 1)
                    return;
                // Early returns leave the command at the front, so a missing held stone or chooser
                // stone means the same command is tried again on the next step.
                object currObj = commandsList[0];
                System.Type iType = currObj.GetType();
                if (iType == typeof(Packet.GetBotMoveAnswerCommandMoveChooserTo))
                {
                    Packet.GetBotMoveAnswerCommandMoveChooserTo currCommand = (Packet.GetBotMoveAnswerCommandMoveChooserTo)currObj;
                    // MoveChooserTo only scrolls the opponent chooser to the given stone, without
                    // taking it.
                    needChooseStoneID = currCommand.stoneID;
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_START_CHOOSE_STONE;
                }
                else if (iType == typeof(Packet.GetBotMoveAnswerCommandChoose))
                {
                    //сразу же идем к камню
                    Packet.GetBotMoveAnswerCommandChoose currCommand = (Packet.GetBotMoveAnswerCommandChoose)currObj; 
                    needChooseStoneID = currCommand.stoneID;
                    GameObject currStone = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().TakeCurrentStone();
                    if (currStone == null)
                        return;
                    Vector3 tmpPos = currStone.transform.position;
                    downTargetPosition.x = tmpPos.x;
                    tmpPos = currStone.transform.position;
                    // The stone is taken from the chooser and then pulled to a spot 35 units below
                    // its current position.
                    downTargetPosition.y = tmpPos.y - 35.0f;
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_GET_FROM_CHOOSER_STONE;
                }
                else if (iType == typeof(Packet.GetBotMoveAnswerCommandMove))
                {
                    //сразу же идем к камню
                    Packet.GetBotMoveAnswerCommandMove currCommand = (Packet.GetBotMoveAnswerCommandMove)currObj;
                    GameObject rawStone = GameObject.FindGameObjectWithTag("RawStone");
                    if (rawStone == null)
                        return;
                    this.moveTargetPosition = new Vector2(currCommand.positionX, currCommand.positionY);
                    // A Move command starts a movement towards its target. The held stone must
                    // exist, and the random countDelay of 0 or 1 decides whether one hesitation is
                    // still allowed.
                    botMoveStoneSpeed = stoneTransform.emulateMoveStoneMaxStep;
                    if (UnityEngine.Random.Range(0, 2) == 0)
                        countDelay = 0;
                    else
                        countDelay = 1;
                    setStonesNum = GameObject.FindGameObjectsWithTag("Stone").Length;
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_MOVE_STONE;
                }
                else if (iType == typeof(Packet.GetBotMoveAnswerCommandRotate))
                {
                    //сразу же разворачиваем камень
                    Packet.GetBotMoveAnswerCommandRotate currCommand = (Packet.GetBotMoveAnswerCommandRotate)currObj;
                    GameObject rawStone = GameObject.FindGameObjectWithTag("RawStone");
                    if (rawStone == null)
                        return;
                    // A Rotate target above 360 is wrapped once, so 370 becomes 10.
                    needAngle = currCommand.angle;
                    if (needAngle > 360.0f)
                        needAngle -= 360.0f;
                    countPreRotates = 0;
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_ROTATE_STONE;
                }
                else if (iType == typeof(Packet.GetBotMoveAnswerCommandPause))
                {
                    Packet.GetBotMoveAnswerCommandPause currCommand = (Packet.GetBotMoveAnswerCommandPause)currObj;
                    // Pause commands come in milliseconds, so 750 becomes 0.75 s.
                    pauseMS = currCommand.pauseMS / 1000.0f;
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_PAUSE;
                }
                else if (iType == typeof(TestTower.StoneAction))
                {
                    //комманда сложная
                    currBotWorkAction = (TestTower.StoneAction)currObj;
                    //нужно выбрать камень
                    byte curChooserStoneID = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().GetCurrentStoneID();
                    // When the chooser does not show the action's stone yet, the chooser is
                    // scrolled first. The return skips RemoveAt, so the same action is read again
                    // after the scroll.
                    if (this.currBotWorkAction.stoneId != curChooserStoneID)
                    {
                        //начинаем делать выбор камня в чужом выборнике, выбираем куда именно крутить
                        this.needChooseStoneID = this.currBotWorkAction.stoneId;
                        doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_START_CHOOSE_STONE;
                        return;
                    }
                    //берем 
                    GameObject currStone = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().TakeCurrentStone();
                    if (currStone == null)
                        return;
                    // The stone is taken, pulled out of the chooser to the action's start
                    // position, found again as RawStone and made ready to move. Any failure
                    // returns before the action leaves the queue.
                    currStone = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().GetCurrentStoneFromChooser(currBotWorkAction.startPosition);
                    if (currStone == null)
                        return;
                    currStone = GameObject.FindGameObjectWithTag("RawStone");
                    if (currStone == null)
                        return;
                    currStone.GetComponent<stoneTransform>().SetFirstTouchToMove();
                    //если сработало, - текущий выбранный камень у нас в руках, делаем дальнейшие действия с ним
                    currActionPointID = 0;
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION;
                }
                commandsList.RemoveAt(0);
                break;
            case EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION:
                //проверим, а не все ли мы сделали с текущим камнем
                GameObject currRawStone = GameObject.FindGameObjectWithTag("RawStone");
                // The action is finished, or cannot continue without a held stone or points, and
                // control returns to the queue.
                if (currRawStone == null || currBotWorkAction == null || currBotWorkAction.pointsList == null || currActionPointID >= currBotWorkAction.pointsList.Count)
                {
                    //на всякий случай если мы сделали все, что хотели, - то просто продукт выполнения состояния команды
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
                    break;
                }
                currPointToMove = (TestTower.PointToMove)currBotWorkAction.pointsList[currActionPointID];
                // A point with zero or negative speed is reached at once. Otherwise the stone
                // moves by speed times fixedDeltaTime per step; MoveTowards lands exactly on the
                // target when the remaining distance is smaller than a step, so the equality check
                // below is reached.
                if (currPointToMove.moveSpeed <= 0.0f)
                {
                    //мгновенное перемещение, просто выствим по координатам
                    currRawStone.transform.position = currPointToMove.point;
                }
                else
                {
                    currRawStone.transform.position = Vector3.MoveTowards(currRawStone.transform.position, currPointToMove.point, currPointToMove.moveSpeed * Time.fixedDeltaTime);
                }
                if (currRawStone.transform.position == currPointToMove.point)
                {
                    //наш маршрут выполнен
                    currActionPointID++;
                    //могут быть несовпадения после выполнения оперций с углом, а надо бы всетаки выполнить одинаковость
                    if (currRawStone.transform.rotation.eulerAngles.z != currPointToMove.needAngle)
                    {
                        // On reaching a point, an angle mismatch is fixed at once for instant
                        // points or by the rotation substates for moving points. The point's stay
                        // time is handled only when no rotation is needed.
                        if (currPointToMove.moveSpeed <= 0.0f)
                        {
                            //моментальное встаивания по углу
                            currRawStone.transform.rotation = Quaternion.Euler(0.0f, 0.0f, currPointToMove.needAngle);
                        }
                        else
                        {
                            countPreRotates = 0;
                            doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_ROTATE;
                            break;
                        }
                    }
                    if (currPointToMove.stayTime > 0.0f)
                    {
                        // stayTime is used directly as seconds.
                        pauseMS = currPointToMove.stayTime;
                        doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_DELAY;
                    }
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_DELAY:
                //середи движений врем переждем
                pauseMS -= Time.fixedDeltaTime;
                if (pauseMS <= 0.0f)
                {
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION;
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_ROTATE:
                GameObject rawStone1 = GameObject.FindGameObjectWithTag("RawStone");
                if (rawStone1 == null || (currPointToMove.moveSpeed <= 0.0f))
                {
                    //на всякий случай если мы сделали все, что хотели, - то просто продукт выполнения состояния команды
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION;
                }
                // The target is folded into the range 0 to 360 once, so -30 becomes 330 and 390
                // becomes 30.
                if ((currPointToMove.needAngle < 0.0f))
                {
                    currPointToMove.needAngle += 360.0f;
                }
                else if ((currPointToMove.needAngle > 360.0f))
                {
                    currPointToMove.needAngle -= 360.0f;
                }
                float angle1 = rawStone1.transform.rotation.eulerAngles.z;
                // Within 1 degree the stone snaps to the target and the path resumes.
                if (angle1 != currPointToMove.needAngle)
                {
                    float diff = Math.Abs(angle1 - currPointToMove.needAngle);
                    if (diff <= 1.0f)
                    {
                        rawStone1.transform.rotation = Quaternion.Euler(0.0f, 0.0f, (currPointToMove.needAngle));
                        doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION;
                    }
                    else
                    {
                        //поворачиваем относительно верхней части камня
                        if ((TimeToEndMove() > 15.0f) && (countPreRotates < 2) && (UnityEngine.Random.Range(0, 4) != 0))
                        {
                            float preAngle = (float)UnityEngine.Random.Range(3, 7);
                            if (countPreRotates > 0 && flgRotateLeft == false)
                                preAngle = -preAngle;
                            angleStoneRotate = currPointToMove.needAngle + preAngle;
                            if (angleStoneRotate < 0.0f)
                            {
                                angleStoneRotate += 360.0f;
                            }
                            else if (angleStoneRotate > 360)
                            {
                                angleStoneRotate -= 360.0f;
                            }
                            countPreRotates++;
                        }
                        else
                        {
                            angleStoneRotate = currPointToMove.needAngle ;
                        }
                        float angleRight = 0;
                        float angleLeft = 0;
                        // Chooses the shorter way around. From 350 to 10 the increasing way is 20
                        // degrees and the decreasing way is 340, so ROTATE_RIGHT runs with 20 left
                        // to turn.
                        if (angle1 < angleStoneRotate)
                        {
                            angleRight = angleStoneRotate - angle1;
                            angleLeft = 360.0f - angleStoneRotate + angle1;
                        }
                        else if (angle1 > angleStoneRotate)
                        {
                            angleRight = 360 - angle1 + angleStoneRotate;
                            angleLeft = angle1 - angleStoneRotate;
                        }
                        if (angleRight < angleLeft)
                        {
                            flgRotateLeft = false;
                            angleStoneRotate = angleRight;
                            //пойдем по часовой стрелке
                            doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_ROTATE_RIGHT;
                        }
                        else
                        {
                            flgRotateLeft = true;
                            angleStoneRotate = angleLeft;
                            //пойдем против часовой стрелке
                            doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_ROTATE_LEFT;
                        }
                    }
                }
                if (angle1 == currPointToMove.needAngle)
                {
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION;
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_ROTATE_LEFT:
            case EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_ROTATE_RIGHT:
                //вращение камня
                GameObject rawStone2 = GameObject.FindGameObjectWithTag("RawStone");
                if (rawStone2 == null || (currPointToMove.moveSpeed <= 0.0f))
                {
                    //на всякий случай если мы сделали все, что хотели, - то просто продукт выполнения состояния команды
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION;
                }
                float angle2 = rawStone2.transform.rotation.eulerAngles.z;
                // Each step turns by rotateSpeed times fixedDeltaTime, never more than what is
                // left. At 180 degrees per second and a 0.02 s step, 20 degrees takes six steps:
                // five of 3.6 and one of 2.
                float angleDelta1 = Time.fixedDeltaTime * currPointToMove.rotateSpeed;
                if ((angleDelta1 > angleStoneRotate))
                    angleDelta1 = angleStoneRotate;
                if (doBotCommandsState == EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_ROTATE_LEFT)
                {
                    angle2 -= angleDelta1;
                }
                else
                {
                    angle2 += angleDelta1;
                }
                rawStone2.transform.rotation = Quaternion.Euler(0.0f, 0.0f, (angle2));
                angleStoneRotate -= angleDelta1;
                if (angleStoneRotate <= 0.0f)
                {
                    // After each turn a short random rest of up to 0.25 s passes before ROTATE
                    // checks the angle again.
                    pauseMS = UnityEngine.Random.Range(0.0f, 0.25f);
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_ROTATE_DELAY;
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_ROTATE_DELAY:
                //если мы наоборачивались, то чуток подрыхнем
                pauseMS -= Time.fixedDeltaTime;
                if (pauseMS <= 0.0f)
                {
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_STONE_ACTION_ROTATE;
                }
                break;

            case EBotWorkDoCommandsState.BOT_WORK_START_CHOOSE_STONE:
                // The two counts come from stonesChooserScript. The chooser is scrolled in the
                // direction whose count is smaller, and a tie scrolls right.
                int needMoveRight = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().GetCountMovesLeftFromCurrentStoneToStoneID(needChooseStoneID);
                int needMoveLeft = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().GetCountMovesRightFromCurrentStoneToStoneID(needChooseStoneID);
                if (needMoveRight < needMoveLeft)
                {
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_LEFT_CHOOSE_STONE_IN_CHOOSER;
                }
                else
                {
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_RIGHT_CHOOSE_STONE_IN_CHOOSER;
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_CHOOSE_PAUSE:
                pauseMS -= Time.fixedDeltaTime;
                if (pauseMS <= 0.0f)
                {
                    // When a pause ends with a scrolling state as its return target, the chooser
                    // is nudged one step first. A pause that returns to DO_COMMANDS does not
                    // nudge.
                    if (returnBotWorkState == EBotWorkDoCommandsState.BOT_WORK_LEFT_CHOOSE_STONE_IN_CHOOSER)
                    {
                        stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ToTheLeft();
                    }
                    else if (returnBotWorkState == EBotWorkDoCommandsState.BOT_WORK_RIGHT_CHOOSE_STONE_IN_CHOOSER)
                    {
                        stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ToTheRight();
                    }
                    doBotCommandsState = returnBotWorkState;
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_LEFT_CHOOSE_STONE_IN_CHOOSER:
            case EBotWorkDoCommandsState.BOT_WORK_RIGHT_CHOOSE_STONE_IN_CHOOSER:
                // Each step waits for the chooser to stop moving before it compares the current
                // stone with the wanted ID.
                if (!stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().AreYouMovingNow())
                {
                    GameObject chooserStone = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().GetCurrentStone();
                    byte chooserStoneID = stonesChooserScript.GetStoneID(chooserStone);
                    if (chooserStoneID == needChooseStoneID)
                    {
                        //дебажим - пока валим выбор
                        string s = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().currentStonesArray.Count.ToString() + "):";
                        foreach (GameObject goTemp in stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().currentStonesArray)
                        {
                            s = s + stonesChooserScript.GetStoneID(goTemp).ToString() + " ";
                        }
                        // Once the wanted stone is current, a pause of 1.5 to 1.9 s is added while
                        // more than 15 s remain, then the queue resumes.
                        if (TimeToEndMove() > 15.0f)
                        {
                            pauseMS = 1.4f + UnityEngine.Random.Range(0.1f, 0.5f);
                            returnBotWorkState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
                            doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_CHOOSE_PAUSE;
                        }
                        else
                        {
                            doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
                        }
                        break;
                    }
                    // Otherwise, with more than 15 s left, there is a 3 in 4 chance of a 0.5 to
                    // 1.0 s pause before the next nudge; in the last 15 s the chooser is nudged at
                    // once.
                    if (TimeToEndMove() > 15.0f && (UnityEngine.Random.Range(0, 4) != 0))
                    {
                        pauseMS = 0.5f + UnityEngine.Random.Range(0.0f, 0.5f);
                        returnBotWorkState = doBotCommandsState;
                        doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_CHOOSE_PAUSE;
                    }
                    else
                    {
                        if (doBotCommandsState == EBotWorkDoCommandsState.BOT_WORK_LEFT_CHOOSE_STONE_IN_CHOOSER)
                        {
                            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ToTheLeft();
                        }
                        else
                        {
                            stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().ToTheRight();
                        }
                    }
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_GET_FROM_CHOOSER_STONE:
                //мы должны взять выбранный камень на бору, переместив его к нам
                Vector3 myStonesPos = stoneChooserPanelOpponent.transform.position;
                // The stone is pulled out at the opponent chooser's position, raised to at least 5
                // units above the tallest stone so it starts clear of the tower. The state stays
                // here until the stone is out and found as RawStone.
                float maxStoneY = GetMaxStonePosition();
                if (myStonesPos.y < (maxStoneY + 5.0f))
                    myStonesPos.y = (maxStoneY + 5.0f);
                GameObject tmp = stoneChooserPanelOpponent.GetComponent<stonesChooserScript>().GetCurrentStoneFromChooser(myStonesPos);
                if (tmp != null)
                {
                    tmp = GameObject.FindGameObjectWithTag("RawStone");
                    if (tmp != null)
                    {
                        tmp.GetComponent<stoneTransform>().SetFirstTouchToMove();
                        doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
                    }
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_MOVE_STONE:
                GameObject rawMSStone = GameObject.FindGameObjectWithTag("RawStone");
                if (rawMSStone == null)
                    break;
                // The move ends only when both coordinates exactly equal the target.
                // Vector2.MoveTowards reaches that equality on the last step.
                if (moveTargetPosition.x != rawMSStone.transform.position.x || moveTargetPosition.y != rawMSStone.transform.position.y)
                {
                    Vector2 distCheck = moveTargetPosition - (Vector2)rawMSStone.transform.position;
                    Vector2 spreadCheck = (Vector2)rawMSStone.GetComponent<SpriteRenderer>().sprite.bounds.size;
                    float maxDist = spreadCheck.y;
                    if (maxDist < 2.5f)
                        maxDist = 2.5f;
                    // Near the target, within the sprite height or 2.5 units whichever is larger,
                    // each step has a 1 in 5 chance of a 0.2 to 0.3 s hesitation, at most once per
                    // move.
                    if (countDelay < 1 && UnityEngine.Random.Range(0, 5) == 0 && distCheck.sqrMagnitude < (maxDist * maxDist))
                    {
                        pauseMS = UnityEngine.Random.Range(0.2f, 0.3f);
                        countDelay++;
                        doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_MOVE_DELAY;
                        break;
                    }
                    if (botMoveStoneSpeed <= 0.0f)
                        botMoveStoneSpeed = 0.1f;
                    Vector2 nextStonePosition = Vector2.MoveTowards(rawMSStone.transform.position, moveTargetPosition, botMoveStoneSpeed * Time.fixedDeltaTime);
                    rawMSStone.GetComponent<stoneTransform>().transform.position = nextStonePosition;
                }
                else
                {
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_MOVE_DELAY:
                pauseMS -= Time.fixedDeltaTime;
                if (pauseMS <= 0.0f)
                {
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_MOVE_STONE;
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_ROTATE_STONE:
                GameObject rawStone5 = GameObject.FindGameObjectWithTag("RawStone");
                if (rawStone5 == null)
                    break;
                float angle = rawStone5.transform.rotation.eulerAngles.z;
                if (angle != needAngle)
                {
                    float diff = Math.Abs(angle - needAngle);
                    // As in the stone-action rotation: within 1 degree the angle snaps and the
                    // queue resumes. Otherwise up to five overshoots of 3 to 6 degrees happen
                    // while more than 15 s remain, and then the shorter direction is chosen.
                    if (diff <= 1.0f)
                    {
                        angle = needAngle;
                        rawStone5.transform.rotation = Quaternion.Euler(0.0f, 0.0f, (angle));
                        doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
                    }
                    else
                    {
                        //поворачиваем относительно верхней части камня
                        if ((TimeToEndMove() > 15.0f) && (countPreRotates < 5) && (UnityEngine.Random.Range(0, 4) != 0))
                        {
                            float preAngle = (float)UnityEngine.Random.Range(3, 7);
                            if (countPreRotates > 0 && flgRotateLeft == false)
                                preAngle = -preAngle;
                            angleStoneRotate = needAngle + preAngle;
                            if (angleStoneRotate < 0.0f)
                            {
                                angleStoneRotate += 360.0f;
                            }
                            else if (angleStoneRotate > 360)
                            {
                                angleStoneRotate -= 360.0f;
                            }
                            countPreRotates++;
                        }
                        else
                        {
                            angleStoneRotate = needAngle;
                        }
                        float angleRight = 0;
                        float angleLeft = 0;
                        if (angle < angleStoneRotate)
                        {
                            angleRight = angleStoneRotate - angle;
                            angleLeft = 360.0f - angleStoneRotate + angle;
                        }
                        else if (angle > angleStoneRotate)
                        {
                            angleRight = 360 - angle + angleStoneRotate;
                            angleLeft = angle - angleStoneRotate;
                        }
                        if (angleRight < angleLeft)
                        {
                            flgRotateLeft = false;
                            angleStoneRotate = angleRight;
                            //пойдем по часовой стрелке
                            doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_ROTATE_RIGHT_STONE;
                        }
                        else
                        {
                            flgRotateLeft = true;
                            angleStoneRotate = angleLeft;
                            //пойдем против часовой стрелке
                            doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_ROTATE_LEFT_STONE;
                        }
                    }
                }
                if (angle == needAngle)
                {
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_ROTATE_LEFT_STONE:
            case EBotWorkDoCommandsState.BOT_WORK_ROTATE_RIGHT_STONE:
                //вращение камня
                GameObject rawStone6 = GameObject.FindGameObjectWithTag("RawStone");
                if (rawStone6 == null)
                    break;
                float angle6 = rawStone6.transform.rotation.eulerAngles.z;
                // Plain Rotate commands turn at a fixed 180 degrees per second, clamped to the
                // angle left.
                float angleDelta2 = Time.fixedDeltaTime * 180.0f;
                if ((angleDelta2 > angleStoneRotate))
                    angleDelta2 = angleStoneRotate;
                if (doBotCommandsState == EBotWorkDoCommandsState.BOT_WORK_ROTATE_LEFT_STONE)
                {
                    angle6 -= angleDelta2;
                }
                else
                {
                    angle6 += angleDelta2;
                }
                rawStone6.transform.rotation = Quaternion.Euler(0.0f, 0.0f, (angle6));
                angleStoneRotate -= angleDelta2;
                if (angleStoneRotate <= 0.0f)
                {
                    pauseMS = UnityEngine.Random.Range(0.0f, 0.25f);
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_ROTATE_STONE_DELAY;
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_ROTATE_STONE_DELAY:
                //если мы наоборачивались, то чуток подрыхнем
                pauseMS -= Time.fixedDeltaTime;
                if (pauseMS <= 0.0f)
                {
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_ROTATE_STONE;
                }
                break;
            case EBotWorkDoCommandsState.BOT_WORK_PAUSE:
                pauseMS -= Time.fixedDeltaTime;
                if (pauseMS <= 0.0f)
                {
                    doBotCommandsState = EBotWorkDoCommandsState.BOT_WORK_DO_COMMANDS;
                }
                break;
        }
    }

    /// <summary>
    /// Runs the bot poller after Update has settled the state for this frame, then animates the
    /// chat. While a slide is in progress every chat bubble moves by the same delta; only once the
    /// slide is done is the next queued message shown, so messages appear one at a time.
    /// </summary>
    void LateUpdate()
    {
        UpdateBotWorkIfNeed();

        //сдвигать чат
        GameObject[] chatMessagesGOR = GameObject.FindGameObjectsWithTag("chatMessage");
        if (needChatPositionY != chatPositionY)
        {
            Vector3 oldPosition = chatPositionY;
            // MoveTowards never overshoots, so the slide ends exactly on the target offset and the
            // else branch runs on the next frame.
            chatPositionY = Vector3.MoveTowards(chatPositionY, needChatPositionY, Time.deltaTime * messagesMoveSpeed);
            Vector3 deltaPosition = chatPositionY - oldPosition;
            for (int i = 0; i < chatMessagesGOR.Length; i++)
            {
                RectTransform rt = chatMessagesGOR[i].GetComponent<RectTransform>();
                rt.localPosition = rt.localPosition + deltaPosition;
            }
        }
        else
        {
            //проверяем список и добавляем сообщения, если есть, что добавить
            lock(chatMessagesList)
            {
                // The lock guards the queue shared with the RPC handler and HandleChatButton.
                if (chatMessagesList.Count > 0)
                {
                    ShowChatMessage(chatMessagesList[0].flgMyMessage, chatMessagesList[0].messageID);
                    chatMessagesList.RemoveAt(0);
                }
            }
        }
    }
    
    /// <summary>
    /// RPC from a peer that reached a result. A 0 means the peer lost, so the receiver wins; any
    /// other value means the receiver loses. The game-over guard drops it if a result is already
    /// showing.
    /// </summary>
    [PunRPC]
    void OpponentWin(int value)
    {
        if (value == 0)
        {
            showGameOverMenuWin(false);
        }
        else
        {
            showGameOverMenuLose();
        }
    }
    /// <summary>
    /// RPC from the peer that ran the physics of the local player's move, sent from its END_MOVE.
    /// Only the side whose turn it was acts on it: it freezes the stones, passes the turn to the
    /// other side and returns to PLACE_STONE.
    /// </summary>
    [PunRPC]
    void EndOpponentTakedPhysicsMove()
    {
        if (unityNetworkHandler.GetComponent<networkRoom>().type != playerState)
            return;
        utils.sDisableAllAndAnimations(GameObject.Find("waitToStopText"));
        stonePlaced = false;
        tempStones = GameObject.FindGameObjectsWithTag("Stone");
        if (tempStones != null)
        {
            for (int i = 0; i < tempStones.Length; i++)
            {
                tempStones[i].GetComponent<Rigidbody2D>().isKinematic = true;
                tempStones[i].GetComponent<stoneTransform>().collisionFuncEnabled = false;
                tempStones[i].GetComponent<Rigidbody2D>().Sleep();
            }
            if (lastStone == null && tempStones.Length > 0)
                lastStone = tempStones[tempStones.Length - 1];
        }
        if (unityNetworkHandler.GetComponent<networkRoom>().type == playerState)
        {
            // переключить состояние
            if (unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1)
            {
                playerState = networkRoom.Side.Player2;
            }
            else if (unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2)
            {
                playerState = networkRoom.Side.Player1;
            }
        }
        if (state != EOnlineModeState.PLACE_STONE)
            state = EOnlineModeState.PLACE_STONE;
    }

    /// <summary>
    /// Accepts a move that the peer or the bot made while this client ran its physics. Child
    /// objects of every stone are deactivated; if the turn was not local, each stone is claimed
    /// over the network, frozen, detached and given its collider, sprite and drag trigger. The turn
    /// then passes to the local side and the machine returns to PLACE_STONE.
    /// </summary>
    public void SetMoveNow()
    {
        takePhysics = true;
        utils.sDisableAllAndAnimations(GameObject.Find("waitToStopText"));
        tempStones = GameObject.FindGameObjectsWithTag("Stone");
        for (int i = 0; i < tempStones.Length; i++)
        {
            // Children are walked from last to first, deactivating each.
            for (int j = tempStones[i].transform.childCount - 1; j >= 0; j--)
                tempStones[i].transform.GetChild(j).gameObject.SetActive(false);
        }
        if (unityNetworkHandler.GetComponent<networkRoom>().type != playerState)
        {
            for (int i = 0; i < tempStones.Length; i++)
            {
                //сохранили ход, теперь можно отдать права на исполнение
                tempStones[i].GetComponent<stoneNetwork>().RequestNetworkOwner();
                tempStones[i].GetComponent<Rigidbody2D>().Sleep();
                tempStones[i].GetComponent<stoneTransform>().collisionFuncEnabled = tempStones[i].GetComponent<stoneTransform>().enabled = false;
                tempStones[i].transform.parent = null;
                PolygonCollider2D stoneCollider = tempStones[i].GetComponent<PolygonCollider2D>();
                tempStones[i].GetComponent<stoneTransform>().blockTouches = tempStones[i].GetComponent<SpriteRenderer>().enabled = stoneCollider.enabled = true;
                tempStones[i].GetComponent<stoneDragTrigger>().enabled = true;
                tempStones[i].GetComponent<Rigidbody2D>().isKinematic = true;
                tempStones[i].GetComponent<Rigidbody2D>().Sleep();
            }

            // After this assignment playerState equals the local side, so PLACE_STONE starts the
            // local player's turn.
            playerState = unityNetworkHandler.GetComponent<networkRoom>().type;
        }
        state = EOnlineModeState.PLACE_STONE;
    }

    /// <summary>
    /// Turns every placed stone back into a dynamic body so the local simulation moves it. This
    /// loop uses the shared field i.
    /// </summary>
    public void makeAllStonesDynamic()
    {
        GameObject[] tempStones = GameObject.FindGameObjectsWithTag("Stone");
        for (i = 0; i < tempStones.Length; i++)
        {
            tempStones[i].GetComponent<Rigidbody2D>().isKinematic = false;
        }
    }

    /// <summary>
    /// Sets the camera height to the top of the tallest stone, never below 0, and moves
    /// stoneBeginner to that height at the camera's x. When stoneCount is at least 1 it follows
    /// stone number stoneCount - 1 of the tag search, which requires that many stones to exist.
    /// </summary>
    public void refreshCameraPos()
    {
        SmoothCamera2D smoothCameraComponent = cameraMain.GetComponent<SmoothCamera2D>();
        GameObject[] gameObjectsArray = GameObject.FindGameObjectsWithTag("Stone");
        Vector3 beginnerTempPos = cameraMain.transform.position;
        smoothCameraComponent.maxHeight = 0;
        for (i = gameObjectsArray.Length - 1; i > -1; i--)
        {
            if (smoothCameraComponent.maxHeight < gameObjectsArray[i].transform.position.y)
                smoothCameraComponent.maxHeight = gameObjectsArray[i].transform.position.y;
        }
        if (stoneCount - 1 > -1)
            smoothCameraComponent.objToFollow = lastStone = gameObjectsArray[stoneCount - 1];
        beginnerTempPos.y = smoothCameraComponent.maxHeight;
        smoothCameraComponent.position = Vector3.zero;
        smoothCameraComponent.stoneBeginner.transform.position = beginnerTempPos;
    }

    /// <summary>
    /// Stops the animation on every prefab in stones whose sprite renderer is on.
    /// </summary>
    public void removeParentFromCurrentStone()
    {
        for (i = 0; i < stones.Length; i++)
        {
            if (stones[i].GetComponent<SpriteRenderer>().enabled)
                stones[i].GetComponent<Animation>().Stop(); //remove rotation animation
        }
    }

    /// <summary>
    /// Puts every prefab in stones back under the camera at its saved position and rotation, hides
    /// it, clears its blockTouches flag and stops its animation.
    /// </summary>
    public void removeCurrentStones()
    {
        for (i = 0; i < stones.Length; i++)
        {
            stones[i].transform.parent = cameraMain.transform;
            stones[i].transform.position = stonesPosBegin[i];
            stones[i].transform.rotation = stonesRotationBegin[i];
            stones[i].GetComponent<stoneTransform>().blockTouches = stones[i].GetComponent<SpriteRenderer>().enabled = false;
            stones[i].GetComponent<Animation>().Stop(); //remove rotation animation
        }
    }

    /// <summary>
    /// The next two methods set blockTouches on the visible prefabs in stones, the first to true
    /// and the second to false; hidden prefabs are left alone.
    /// </summary>
    public void blockTouchesOnCurrentStone()
    {
        for (i = 0; i < stones.Length; i++)
        {
            if (stones[i].GetComponent<SpriteRenderer>().enabled)
                stones[i].GetComponent<stoneTransform>().blockTouches = true;
        }
    }

    public void unblockTouchesOnCurrentStone()
    {
        for (i = 0; i < stones.Length; i++)
        {
            if (stones[i].GetComponent<SpriteRenderer>().enabled)
                stones[i].GetComponent<stoneTransform>().blockTouches = false;
        }
    }

    /// <summary>
    /// The Animator is disabled before the anchor is zeroed, so the animation cannot move the
    /// object back on its next update.
    /// </summary>
    public void zeroAnchorPos(GameObject gObject)
    {
        gObject.GetComponent<Animator>().enabled = false;
        Vector2 tempVec2 = gObject.GetComponent<RectTransform>().anchoredPosition;
        tempVec2.x = tempVec2.y = 0;
        gObject.GetComponent<RectTransform>().anchoredPosition = tempVec2;
    }

    public void destroyAllStones()
    {
        GameObject[] gameObjectTemp = GameObject.FindGameObjectsWithTag("Stone");
        for (i = 0; i < gameObjectTemp.Length; i++)
            Destroy(gameObjectTemp[i]);
    }

    /// <summary>
    /// Returns the camera to its start height and clears the drag and menu flags, the first and
    /// last stones and the stone count. Every prefab in stones has touches blocked and firstTouch
    /// cleared, and the count text shows 0.
    /// </summary>
    public void resetAll()
    {
        Vector3 tempV3 = cameraMain.transform.position;
        tempV3.y = cameraMain.GetComponent<SmoothCamera2D>().beginHeight;
        cameraMain.transform.position = tempV3;
        cameraMain.GetComponent<SmoothCamera2D>().position.Set(0, 0, 0);
        cameraMain.GetComponent<SmoothCamera2D>().stoneBeginner.position = cameraMain.GetComponent<SmoothCamera2D>().position;
        cameraMain.GetComponent<SmoothCamera2D>().moveObjects();
        GetComponent<stoneDrag>().enabled = true;
        dragOn = showSaveMenu = showGOMenu = false;
        lastStone = firstStone = null;
        for (i = 0; i < stones.Length; i++)
        {
            stones[i].GetComponent<stoneTransform>().blockTouches = true;
            stones[i].GetComponent<stoneTransform>().firstTouch = false;
        }
        cameraMain.GetComponent<SmoothCamera2D>().maxHeight = stoneCount = 0;
        GameObject.Find("stoneCountText").GetComponent<Text>().text = stoneCount + "";
    }

    /// <summary>
    /// enableGameplay and disableGameplay turn dragging, the prefab at stoneIndex and the
    /// stoneRotate of each of its children on or off. stoneIndex must be a valid index into stones.
    /// </summary>
    public void enableGameplay()
    {
        GetComponent<stoneDrag>().enabled = true;
        dragOn = stones[stoneIndex].GetComponent<stoneTransform>().enabled = true;
        for (i = 0; i < stones[stoneIndex].transform.childCount; i++)
            stones[stoneIndex].transform.GetChild(i).GetComponent<stoneRotate>().enabled = true;
    }

    public void disableGameplay()
    {
        GetComponent<stoneDrag>().enabled = false;
        dragOn = stones[stoneIndex].GetComponent<stoneTransform>().enabled = false;
        for (i = 0; i < stones[stoneIndex].transform.childCount; i++)
            stones[stoneIndex].transform.GetChild(i).GetComponent<stoneRotate>().enabled = false;
    }

    /// <summary>
    /// Restores the screen the store was opened from, chosen by currentMenuIndex. Index 4 restores
    /// nothing, and any other value outside 0 to 3 returns to play, which requires currentStone to
    /// exist.
    /// </summary>
    public void buttonBackStoreClick()
    {
        if (currentMenuIndex == 0)
        { // start
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneTowerLogoImage"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("statsMMButton"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("storeMMButton"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("soundMMButton"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("singleModeButton"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("versusModeButton"));
        }
        else if (currentMenuIndex == 1)
        {
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneCountButton"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("coinsPanel"));
        }
        else if (currentMenuIndex == 2)
        {
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("pauseBackground"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneCountButton"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("coinsPanel"));
        }
        else if (currentMenuIndex == 3)
        {
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("saveBackground"));
            tools.GetComponent<utils>().disableAllImages(GameObject.Find("youDontHaveCoinsImage"));
            tools.GetComponent<utils>().disableAllImages(GameObject.Find("goToStoreButton"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneCountButton"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("coinsPanel"));
        }
        else if (currentMenuIndex != 4)
        { // store to gameplay
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("pauseButton"));
            tools.GetComponent<utils>().enableAllImagesAndText(chatButton);
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneCountButton"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("coinsPanel"));
            enableCurrentStoneTransforms();
        }
    }

    /// <summary>
    /// Menu indexes 1 and 2 lock touches on the local chooser and every other index unlocks them.
    /// Index 2, used for the chat, the profile and the leave dialog, also calls
    /// clientWork.TestDisconnect.
    /// </summary>
    public void setCurrentMenuIndex(int number)
    {
        currentMenuIndex = number;
        if (number == 2 || number == 1)
        {
            if (stoneChooserPanel != null)
            {
                stoneChooserPanel.GetComponent<stonesChooserScript>().flgCanTouch = false;
            }
        }
        else
        {
            if (stoneChooserPanel != null)
            {
                stoneChooserPanel.GetComponent<stonesChooserScript>().flgCanTouch = true;
            }
        }
        if (number == 2)
        {
            clientWork.TestDisconnect();
        }
    }

    /// <summary>
    /// Both methods require currentStone to be set and each of its children to carry stoneRotate.
    /// </summary>
    public void disableCurrentStoneTransforms()
    {
        currentStone.GetComponent<stoneTransform>().enabled = false;
        for (int i = 0; i < currentStone.transform.childCount; i++)
        {
            currentStone.transform.GetChild(i).GetComponent<stoneRotate>().enabled = false;
        }
    }

    public void enableCurrentStoneTransforms()
    {
        currentStone.GetComponent<stoneTransform>().enabled = true;
        for (int i = 0; i < currentStone.transform.childCount; i++)
        {
            currentStone.transform.GetChild(i).GetComponent<stoneRotate>().enabled = true;
        }
    }

    public void fogDuringGameplay()
    {
    }

    public void setPlaybackRecordEnabled()
    {
        playbackRecord = true;
    }

    public void setPlaybackRecordDisabled()
    {
        playbackRecord = false;
    }
    //stop multiplayer game and destroy unityNetworkObject
    public void DisconnectFromRoom()
    {
        // Leaves Photon if connected and destroys the unityNetwork object. Every caller in this
        // class follows it with a scene load or with the halted INVALID_SUB_BET_ONLINE_MODE state.
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }
        GameObject unityNetworkObj = GameObject.Find("unityNetwork");
        if ((unityNetworkObj != null))
        {
            Destroy(unityNetworkObj);
        }
    }

    /// <summary>
    /// Sets the given RectTransform to scale 1 on every axis.
    /// </summary>
    public void SetDefaultScale(RectTransform rectTransform)
    {
        rectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
    }

    void OnApplicationQuit()
    {
        if (showGOMenu == false)
        {
        }
    }

    /// <summary>
    /// Fills the shared profile canvas with the local player's data. Both player panels are hidden,
    /// the back button is wired to HideUserProfile and menu index 2 locks the chooser. The final
    /// false is passed to UpdateUserProfilePanel unchanged.
    /// </summary>
    public void ShowUserProfilePanel()
    {
        GameObject userProfileCanvasObj = GameObject.Find("canvasUserProfile");
        GameObject userBackButtonObj = utils.FindChildByName(userProfileCanvasObj, "userBackButton");
        if ((userProfileCanvasObj != null) && (userBackButtonObj != null))
        {
            tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("player1Panel"));
            tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("player2Panel"));
            // Listeners are cleared first, so switching between the own and the opponent profile
            // leaves only one back handler.
            userBackButtonObj.GetComponent<Button>().onClick.RemoveAllListeners();
            userBackButtonObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                HideUserProfile();
            });
            setCurrentMenuIndex(2);
            userProfileCanvasObj.GetComponent<Canvas>().enabled = true;
            userProfileCanvasObj.GetComponent<userProfileScript>().UpdateUserProfilePanel(clientWork.user.socialNetType, 
                clientWork.user.socialNetURL, 
                clientWork.user.socialNetName, 
                clientWork.user.socialNetPictureTexture,
                clientWork.user.userID,
                clientWork.user.Wins,
                clientWork.user.Fails,
                clientWork.user.Cups,
                clientWork.user.PlaceCups,
                clientWork.user.maxTower,
                clientWork.user.PlaceMaxTower,
                clientWork.user.CoinsNum,
                clientWork.user.showSocialURLToOther,
                false);
        }
    }

    /// <summary>
    /// Same as the own profile, but with the opponent's data. It also requires the unityNetwork
    /// handler found in Start.
    /// </summary>
    public void ShowOponentProfilePanel()
    {
        GameObject userProfileCanvasObj = GameObject.Find("canvasUserProfile");
        GameObject userBackButtonObj = utils.FindChildByName(userProfileCanvasObj, "userBackButton");
        if ((userProfileCanvasObj != null) && (unityNetworkHandler != null) && (userBackButtonObj != null))
        {
            tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("player1Panel"));
            tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("player2Panel"));
            userBackButtonObj.GetComponent<Button>().onClick.RemoveAllListeners();
            userBackButtonObj.GetComponent<Button>().onClick.AddListener(() =>
            {
                HideUserProfile();
            });
            setCurrentMenuIndex(2);
            userProfileCanvasObj.GetComponent<Canvas>().enabled = true;
            userProfileCanvasObj.GetComponent<userProfileScript>().UpdateUserProfilePanel(oponent.socialNetType, 
                oponent.socialNetURL,
                oponent.socialNetName,
                oponent.socialNetPictureTexture,
                oponent.userID,
                oponent.Wins,
                oponent.Fails,
                oponent.Cups,
                oponent.PlaceCups,
                oponent.maxTower,
                oponent.PlaceMaxTower,
                oponent.CoinsNum,
                oponent.showSocialURLToOther,
                false);
        }
    }

    /// <summary>
    /// The player panels come back only before game over, because the result screen hides them for
    /// good. The menu index is reset only when it is still 2, so a game-over index of 1 is kept.
    /// </summary>
    public void HideUserProfile()
    {
        GameObject userProfileCanvasObj = GameObject.Find("canvasUserProfile");
        if (!showGOMenu)
        {
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("player1Panel"));
            tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("player2Panel"));
        }
        if ((userProfileCanvasObj != null))
        {
            if (currentMenuIndex == 2)
            {
                setCurrentMenuIndex(0);
            }
            userProfileCanvasObj.GetComponent<Canvas>().enabled = false;
        }
    }
    // ----- Чат -----
    private void PrepareChat()
    {
        // Builds the chat table from chatMessages. A screen taller than 800 pixels gets a larger
        // drag threshold, every entry except the template button is destroyed, and one button per
        // phrase is laid out below the template. The phrases are localized in place, and both chat
        // offsets are reset.
        if (chatTable == null)
        {
            chatTable = utils.FindChildByName(GameObject.Find("canvas"), "chatTable");
        }
        if (chatTable == null)
        {
            return;
        }
        RectTransform contentRectObj = chatTable.GetComponent<ScrollRect>().content;
        if (contentRectObj == null)
        {
            return;
        }
        GameObject templateGOR = utils.FindChildByName(contentRectObj.gameObject, "messageButton1");
        if (templateGOR == null)
        {
            return;
        }
        GameObject eventSystemGOR = GameObject.Find("eventSystem");
        if ((eventSystemGOR != null)&&(Screen.height > 800))
        {
            // The drag threshold grows by 1 for every 85 pixels above 800, starting from 8, with a
            // maximum of 50. A height of 1400 gives 600 / 85 = 7 and a threshold of 15.
            int minPixelCount = (Screen.height - 800) / (85);
            int calcPixelCount = 8 + minPixelCount;
            if (calcPixelCount > 50)
                calcPixelCount = 50;
            eventSystemGOR.GetComponent<EventSystem>().pixelDragThreshold = calcPixelCount;
        }
        // Clears buttons left from an earlier build so that a repeated call does not duplicate
        // them.
        for (int i = (contentRectObj).childCount - 1; i >= 0; i--)
        {
            if ((contentRectObj).GetChild(i).gameObject != templateGOR)
            {
                Destroy((contentRectObj).GetChild(i).gameObject);
            }
        }

        float lastPosX = 2.0f;
        float lastPosY = -41.0f;
        Rect templateRect = templateGOR.GetComponent<RectTransform>().rect;
        float needDeltaY = templateRect.height;
        for (int i = 0; i < chatMessages.Length;i++)
        {
            chatMessages[i] = localizationScript.LocalizeString(chatMessages[i]);
            GameObject tempGOR = null;
            // The template itself becomes the first button. Each copy is placed below the previous
            // one by the template height plus 10.
            if (i == 0)
            {
                tempGOR = templateGOR;
                lastPosX = templateGOR.GetComponent<RectTransform>().localPosition.x;
                lastPosY = templateGOR.GetComponent<RectTransform>().localPosition.y;
            }
            else
            {
                tempGOR = Instantiate(templateGOR);
                tempGOR.name = "messageButton" + (i + 1).ToString();
                tempGOR.GetComponent<RectTransform>().SetParent(contentRectObj, false);
                tempGOR.GetComponent<RectTransform>().sizeDelta = templateGOR.GetComponent<RectTransform>().sizeDelta;
                tempGOR.GetComponent<RectTransform>().localScale = templateGOR.GetComponent<RectTransform>().localScale;
                tempGOR.GetComponent<RectTransform>().localPosition = new Vector3(lastPosX, lastPosY, 0.0f);
            }
            if (tempGOR == null)
                break;

            // A fresh local is captured in each pass, so every button's listener sends its own
            // index and not the final value of the loop.
            string sendStr = i.ToString();
            tempGOR.GetComponent<Button>().onClick.RemoveAllListeners();
            tempGOR.GetComponent<Button>().onClick.AddListener(() =>
            {
                HandleChatButton(sendStr);
            });
            GameObject textGOR = utils.FindChildByName(tempGOR, "Text");
            textGOR.GetComponent<Text>().text = chatMessages[i];
            lastPosY -= (needDeltaY + 10.0f);
        }
        chatPositionY.y = 0.0f;
        needChatPositionY.y = 0.0f;
    }
    
    /// <summary>
    /// Opens or closes the chat with the close button's image state as the toggle. It does nothing
    /// after game over, and menu index 2 locks the chooser while the chat is open.
    /// </summary>
    public void ShowChatTable()
    {
        if (chatCloseButton == null || showGOMenu || state == EOnlineModeState.END_GAME)
            return;
        if (chatCloseButton.GetComponent<Image>().enabled == false)
        {
            utils.sEnableAllImagesAndText(chatCloseButton);
            setCurrentMenuIndex(2);
        }
        else
        {
            utils.sDisableAllImagesAndText(chatCloseButton);
            setCurrentMenuIndex(0);
        }
    }

    public void HideChatTable()
    {
        utils.sDisableAllImagesAndText(chatCloseButton);
        setCurrentMenuIndex(0);
    }

    /// <summary>
    /// Sends a phrase chosen from the chat. The chat is closed and the chooser unlocked, then the
    /// index string from PrepareChat is parsed, sent to the peer in network games and queued for
    /// the player1 panel. A queue already holding 64 messages drops the local bubble and the bot
    /// report, although the peer still receives the RPC.
    /// </summary>
    private void HandleChatButton(string messageStr)
    {
        utils.sDisableAllImagesAndText(chatCloseButton);
        utils.sEnableAllImagesAndText(GameObject.Find("pauseButton"));
        setCurrentMenuIndex(0);
        int messageID = -1;
        if (!Int32.TryParse(messageStr, out messageID))
        {
            return;
        }

        if (clientWork.user.flgPlayWithBot == false)
        {
            GetComponent<PhotonView>().RPC("OpponentSendChatMessage", PhotonTargets.OthersBuffered, new object[] { messageID });
        }
        lock (chatMessagesList)
        {
            if (chatMessagesList.Count < 64)
            {
                chatMessagesList.Add(new chatMessageClass(true, messageID));
                // Kept for the bot server, which receives it with the next GetBotMove request.
                lastMessageID = (byte)messageID;
            }
        }
    }

    /// <summary>
    /// RPC carrying the peer's chat phrase index. It is queued for the player2 panel under the same
    /// 64-message limit; out-of-range indexes are dropped later by ShowChatMessage.
    /// </summary>
    [PunRPC]
    void OpponentSendChatMessage(int messageID)
    {
        lock (chatMessagesList)
        {
            if (chatMessagesList.Count < 64)
            {
                chatMessagesList.Add(new chatMessageClass(false, messageID));
            }
        }
    }

    /// <summary>
    /// Shows one chat bubble in the sender's panel. When two or more bubbles are up, the one whose
    /// rect.position.y is greatest is destroyed, with the first one kept on ties. The panel's
    /// hidden message button is then cloned as the new bubble, its width is fitted to the text, and
    /// the chat offset is raised so LateUpdate slides all bubbles.
    /// </summary>
    void ShowChatMessage(bool flgMyMessage, int messageID)
    {
        if (messageID < 0 || messageID >= chatMessages.Length)
        {
            return;
        }

        GameObject panelGOR = null;
        GameObject textGOR = null;
        if (flgMyMessage)
        {   
            panelGOR = GameObject.Find("player1Panel");
            textGOR = utils.FindChildByName(panelGOR, "player1MessageButton");
        }
        else
        {
            panelGOR = GameObject.Find("player2Panel");
            textGOR = utils.FindChildByName(panelGOR, "player2MessageButton");
        }

        if (textGOR == null)
        {
            return;
        }

        GameObject[] messageGOR = GameObject.FindGameObjectsWithTag("chatMessage");
        if ((messageGOR != null) && (messageGOR.Length > 1))
        {
            float minScale = float.MinValue;
            GameObject minGOR = null;
            foreach (GameObject goTemp in messageGOR)
            {
                if (minScale < goTemp.GetComponent<RectTransform>().rect.position.y)
                {
                    minScale = goTemp.GetComponent<RectTransform>().rect.position.y;
                    minGOR = goTemp;
                }
            }
            if (minGOR != null)
            {
                Destroy(minGOR);
            }
        }

        Vector3 needPosition = textGOR.GetComponent<RectTransform>().localPosition;

        GameObject templateGOR = Instantiate(textGOR);
        templateGOR.tag = "chatMessage";
        templateGOR.SetActive(true);
        templateGOR.transform.SetParent(panelGOR.transform, false);
        templateGOR.GetComponent<RectTransform>().sizeDelta = textGOR.GetComponent<RectTransform>().sizeDelta;
        templateGOR.GetComponent<RectTransform>().localScale = textGOR.GetComponent<RectTransform>().localScale;
        templateGOR.GetComponent<RectTransform>().localPosition = needPosition;

        GameObject textObjTemplateGOR = utils.FindChildByName(templateGOR, "Text");
        if (textObjTemplateGOR != null)
        {
            textObjTemplateGOR.GetComponent<Text>().text = chatMessages[messageID];
            Vector2 messageSize = templateGOR.GetComponent<RectTransform>().sizeDelta;
            // Width is the text's preferred width plus half of it plus 20. Text 100 wide gives a
            // bubble 170 wide.
            messageSize.x = textObjTemplateGOR.GetComponent<Text>().preferredWidth + (textObjTemplateGOR.GetComponent<Text>().preferredWidth / 2.0f) + 20.0f;
            templateGOR.GetComponent<RectTransform>().sizeDelta = messageSize;
        }

        // The slide covers the bubble height plus 10 in 0.15 s. For a height of 40 that is 50
        // units at about 333 units per second.
        messagesMoveSpeed = (textGOR.GetComponent<RectTransform>().rect.height + 10.0f) / 0.15f;
        needChatPositionY.y += textGOR.GetComponent<RectTransform>().rect.height + 10.0f;
    }
}
