// The scenes of the online mode, as the engine would load them: "tutorOnline", the online tutorial's
// screens; "room", the lobby with the stakes from the server, the search for an opponent and the
// network objects; "online", the game against a player or the server's bot. Each holds the objects
// that carry the scene's scripts and the objects those scripts look up without a null check on their
// way, with just the components they use, built as MainMenuScene builds "mainMenu" (its helpers and
// its dialog box are shared). "unityNetwork" belongs to the room, whose keeper (gameObjectSave)
// carries it into "online": the game scene builds none. The stones, the levels' ground and the bot's
// test tower are resources, loaded by the scripts and by PhotonNetwork.Instantiate.
using UnityEngine;
using UnityEngine.UI;
using static MainMenuScene;

public static class OnlineScenes {
	public const string TutorialSceneName = "tutorOnline";
	public const string RoomSceneName = "room";
	public const string GameSceneName = "online";

	/// <summary>The seconds a player has for a move (onlineMode.thinkTime), as the tutorial says.</summary>
	public const float ThinkTime = 30f;

	/// <summary>The top of every level's platform, low on the screen under the choosers, and the stones' height.</summary>
	public const float PlatformTop = -4.5f, StoneHeight = 0.8f;

	// The texts of the tutorial's screens, "tutorial0" to "tutorial5": the room's on the first two, the
	// game's on the others.
	static readonly string[][] TutorialTexts = {
		new string[] { "Here you can choose a bet\nat which you want to play", "The game randomly selects your opponent based on this bet" },
		new string[] { "Players put stones\none by one,\neach player is given\n30 seconds\nto do so" },
		new string[] { "The player making a move is the one whose avatar is active" },
		new string[] { "Move your finger across\nthe screen to move the stone", "Pull one end of the stone\nto rotate it" },
		new string[] { "If your opponent leaves the game\nor if after his move that\nthe tower falls,\nyou will be the winner!" },
		new string[] { "  Our game now has a micro chat! You can now send messages to your opponent in 2 clicks!", "  To send a message to a player, press the button in the upper left corner of your screen, select a phrase and click it!" },
	};

	public static int TutorialScreens {
		get { return TutorialTexts.Length; }
	}

	/// <summary>The connectivity page that onlineMode reads before it gives a win: the server stand-in's.</summary>
	static string ConnectivityCheckURL {
		get { return "http://" + ServerHost + ":" + ServerHttpPort + "/clock"; }
	}

	/// <summary>Builds the named scene when it is one of these three; false when it is not.</summary>
	public static bool Build(string name) {
		switch (name) {
			case TutorialSceneName:
				BuildTutorial();
				return true;
			case RoomSceneName:
				BuildRoom();
				return true;
			case GameSceneName:
				BuildGame();
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// "tutorOnline": the tutorial canvas with its screens (tutorialOnlineScript shows one at a time
	/// and the scene's next button calls buttonNextClick), the players' numbers on the first, and
	/// the room's and the game's panels that the screens switch.
	/// </summary>
	public static void BuildTutorial() {
		GameObject canvas = Root("canvasTutorial", true);
		TextObject(canvas, "instructionsText", "Instructions", true);
		for (int i = 0; i < TutorialTexts.Length; i++) {
			GameObject screen = ImageObject(canvas, "tutorial" + i, true);
			for (int j = 0; j < TutorialTexts[i].Length; j++) {
				TextObject(screen, "tutorial" + i + "Text" + j, TutorialTexts[i][j], true);
			}
		}
		GameObject first = utils.FindChildByName(canvas, "tutorial0");
		foreach (string player in new string[] { "player1", "player2" }) {
			TextObject(first, player + "WinCountText", "Wins:", true);
			TextObject(first, player + "FailCountText", "Defeats:", true);
			TextObject(first, player + "TowerCountText", "Tower:", true);
		}

		ImageObject(canvas, "coinsPanel", true);
		TextObject(ImageObject(canvas, "coinsPanelGame", false), "coinsTextGame", "0", false);
		TextObject(ImageObject(canvas, "stoneCountButton", false), "stoneCountText", "0", false);
		ImageObject(canvas, "chatButton", false);
		ImageObject(canvas, "pauseButton", false);

		GameObject script = Root("tutorialScript");
		script.AddComponent<tutorialOnlineScript>();
		canvas.SetActive(true);
		script.SetActive(true);
	}

	/// <summary>
	/// "room": the stake list (the betImage template and the review offer in the scroll view's
	/// content), the search panel with both players, the no-money panel, "loadLevelSync" and
	/// "unityNetwork" (networkRoom and its keeper off until the stakes arrive, as roomScript expects).
	/// A stake button's listener (roomScript's) chooses it; Escape goes back from the search to the
	/// stakes, and from the stakes to the main menu.
	/// </summary>
	public static void BuildRoom() {
		GameObject tools = Root("tools");
		tools.AddComponent<utils>();

		GameObject canvas = Root("canvas", true);
		SomethingWrong(canvas);
		TextObject(canvas, "checkInternetConnectionText", "Checking the Internet connection", false);
		ImageObject(canvas, "bidsBackButton", true);
		BuildStakes(canvas);
		ImageObject(canvas, "gOverFogFromLowToHigh", false);
		TextObject(canvas, "somethingWrongTryAgainText", "Something went wrong...\nPlease, try again", false);
		GameObject noMoney = ImageObject(canvas, "noMoneyBackgroundImage", false);
		TextObject(noMoney, "noMoneyText", "You don’t have enough coins", false);
		TextObject(noMoney, "noMoneyStoreText", "You can buy them\nfrom the store", false);

		// The search: the prize at stake, the players online, the animation and both players; the
		// opponent's side shows once one is found.
		GameObject search = ImageObject(canvas, "challengeBackImage", false);
		TextObject(search, "betChallengeText", "0", false);
		TextObject(search, "playersOnlineText", "Players Online:", false);
		ImageObject(search, "randomBackButton", false);
		ImageObject(search, "randomAnim", false).AddComponent<Animator>().enabled = false;
		TextObject(search, "searchText", "Search for an opponent", false).AddComponent<Animator>().enabled = false;
		GameObject opponent = ImageObject(search, "player2BackImage", false);

		GameObject loadLevelSync = Root("loadLevelSync");
		loadLevelSync.AddComponent<PhotonView>();
		loadLevelSync.AddComponent<loadLevelSync>();

		GameObject unityNetwork = Root("unityNetwork");
		unityNetwork.AddComponent<PhotonView>();
		unityNetwork.AddComponent<gameObjectSave>().enabled = false;
		networkRoom room = unityNetwork.AddComponent<networkRoom>();
		room.enabled = false;
		Text[] player1 = SearchPlayer(search, "player1");
		Text[] player2 = SearchPlayer(opponent, "player2");
		room.player1NameText = player1[0];
		room.player1WinCountText = player1[1];
		room.player1FailCountText = player1[2];
		room.player1TowerText = player1[3];
		room.player2NameText = player2[0];
		room.player2WinCountText = player2[1];
		room.player2FailCountText = player2[2];
		room.player2TowerText = player2[3];

		GameObject roomScript = Root("roomScript");
		roomScript.AddComponent<roomScript>().tools = tools.GetComponent<utils>();

		foreach (GameObject root in new GameObject[] { tools, canvas, loadLevelSync, unityNetwork, roomScript }) {
			root.SetActive(true);
		}
	}

	// The stakes: the scroll view whose content holds the review offer and the template that
	// roomScript copies into a button per stake of the server's table.
	static void BuildStakes(GameObject canvas) {
		GameObject bids = ImageObject(canvas, "bidsBackground", true);
		GameObject scrollView = UIObject(bids, "bidsScrollView");
		GameObject content = UIObject(scrollView, "content");
		content.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 1163);
		scrollView.AddComponent<ScrollRect>().content = content.GetComponent<RectTransform>();

		GameObject review = ImageObject(content, "reviewImage", true);
		review.transform.localPosition = new Vector3(0, -131, 0);
		review.AddComponent<Button>();
		GameObject face = ImageObject(review, "faceImage", true);
		TextObject(face, "faceText", "Get coins for free!", true);
		TextObject(face, "faceSumTxt", "500", true);
		GameObject back = ImageObject(review, "backImage", false);
		TextObject(back, "backText", "To get coins for free, please leave review.", false);
		Labelled(back, "laterButton", "Later", false);
		Labelled(back, "reviewButton", "Review", false);

		GameObject bet = ImageObject(content, "betImage", true);
		bet.AddComponent<Button>();
		foreach (string text in new string[] { "betPrize", "betFee", "winCups", "loseCups" }) {
			TextObject(bet, text, "", true);
		}
		foreach (string image in new string[] { "betCoinsPrizeImage", "betCoinsFeeImage", "winCupsImage", "loseCupsImage" }) {
			ImageObject(bet, image, true);
		}
		bet.SetActive(false);
	}

	// A player on the search panel: the avatar, and the name and numbers networkRoom fills.
	static Text[] SearchPlayer(GameObject parent, string player) {
		Avatar(parent, player + "Avatar");
		Text[] texts = new Text[4];
		string[] names = { "NameText", "WinCountText", "FailCountText", "TowerText" };
		string[] defaults = { "", "Wins:", "Defeats:", "Tower:" };
		for (int i = 0; i < texts.Length; i++) {
			texts[i] = TextObject(parent, player + names[i], defaults[i], false).GetComponent<Text>();
		}
		return texts;
	}

	/// <summary>
	/// "online": the camera with the two stone choosers (the player's and the opponent's), the canvas
	/// with the players' panels and timers, the chat table and bubbles, the stone counter, the pause,
	/// the win and lose panel with its prize counters and coins, and the dialog; onlineModeScript
	/// (onlineMode, stoneDrag) and playerState (onlinePlayerState, the turns shared over Photon). The
	/// stone prefabs, the levels' ground with its platform and the bot's test tower are resources.
	/// </summary>
	public static void BuildGame() {
		GameObject[] stones = BuildStones();
		BuildLevelResources();

		GameObject tools = Root("tools");
		tools.AddComponent<utils>();

		// The camera looks at the platform from above it; the choosers hang in its view and rise
		// with it as the tower grows.
		Camera camera = SingleScene.BuildCamera();
		GameObject cameraMain = camera.gameObject;
		GameObject stoneBeginner = cameraMain.GetComponent<SmoothCamera2D>().stoneBeginner.gameObject;
		GameObject choosers = WorldObject(cameraMain, "stoneChoosers", new Vector3(0, 0, 10));
		foreach (string name in new string[] { "stoneChooserPanel", "stoneChooserPanelOpponent" }) {
			GameObject chooser = WorldObject(choosers, name, new Vector3(0, 3, 0));
			chooser.AddComponent<Image>().enabled = false;
			chooser.AddComponent<BoxCollider2D>().size = new Vector2(11.88f, 2.66f);
			chooser.AddComponent<stonesChooserScript>();
		}

		GameObject canvas = Root("canvas", true);
		SomethingWrong(canvas);
		Text[] timers = { PlayerPanel(canvas, "player1"), PlayerPanel(canvas, "player2") };
		GameObject chat = ImageObject(canvas, "chatButton", true);
		GameObject chatClose = ImageObject(canvas, "chatCloseButton", false);
		GameObject chatTable = ImageObject(chatClose, "chatTable", false);
		GameObject chatContent = UIObject(chatTable, "content");
		chatTable.AddComponent<ScrollRect>().content = chatContent.GetComponent<RectTransform>();
		GameObject phrase = ImageObject(chatContent, "messageButton1", false);
		phrase.GetComponent<RectTransform>().sizeDelta = new Vector2(500, 60);
		phrase.AddComponent<Button>();
		TextObject(phrase, "Text", "Hi", false);

		GameObject coins = ImageObject(canvas, "coinsPanel", false);
		TextObject(coins, "coinsText", "0", false);
		GameObject stoneCount = ImageObject(canvas, "stoneCountButton", false);
		TextObject(stoneCount, "stoneCountText", "0", false);
		TextObject(canvas, "waitToStopText", "Waiting for it to stop", false).AddComponent<Animator>().enabled = false;
		GameObject pause = ImageObject(canvas, "pauseButton", false);
		GameObject pauseBackground = ImageObject(canvas, "pauseBackground", false);
		GameObject fog = ImageObject(canvas, "gameOverFogFromLowToHigh", false);
		BuildResult(canvas);
		GameObject dialog = BuildDialogBox();

		GameObject script = Root("onlineModeScript");
		onlineMode game = script.AddComponent<onlineMode>();
		game.cameraMain = camera;
		game.stones = stones;
		game.thinkTime = ThinkTime;
		game.player1TimerText = timers[0];
		game.player2TimerText = timers[1];
		game.connectivityCheckURL = ConnectivityCheckURL;
		script.AddComponent<stoneDrag>().cameraMain = camera;
		script.AddComponent<PhotonView>();

		GameObject playerState = Root("playerState");
		playerState.AddComponent<PhotonView>();
		playerState.AddComponent<onlinePlayerState>();

		// The scene wires the pause button to show the pause over the fog and put the game's buttons
		// away (what Escape undoes), the game's menu index 2.
		pause.AddComponent<Button>().onClick.AddListener(() => {
			utils.sEnableAllImagesAndText(pauseBackground);
			utils.sEnableAllImagesAndText(fog);
			foreach (GameObject button in new GameObject[] { pause, chat, stoneCount, coins }) {
				utils.sDisableAllImagesAndText(button);
			}
			game.setCurrentMenuIndex(2);
		});

		foreach (GameObject root in new GameObject[] { tools, cameraMain, stoneBeginner, canvas, dialog, script, playerState }) {
			root.SetActive(true);
		}
	}

	// A player's panel at the top of the screen: the avatar, the name, the move's timer (returned)
	// and the template of the chat bubble, copied for each phrase.
	static Text PlayerPanel(GameObject canvas, string player) {
		GameObject panel = ImageObject(canvas, player + "Panel", true);
		panel.AddComponent<Animator>().enabled = false;
		Avatar(panel, player + "Avatar");
		TextObject(panel, player + "NickText", "", true);
		GameObject bubble = ImageObject(panel, player + "MessageButton", true);
		bubble.AddComponent<chatMessageScript>();
		TextObject(bubble, "Text", "", true);
		bubble.SetActive(false);
		return TextObject(panel, player + "TimerText", "00:30", false).GetComponent<Text>();
	}

	// The result: you win or lose, the opponent's leaving, both players, the cups won, the coins
	// counted between the two players (bet1, bet2) with the coins that fly meanwhile.
	static void BuildResult(GameObject canvas) {
		GameObject panel = ImageObject(canvas, "youWinLosePanel", false);
		panel.AddComponent<Animator>().enabled = false;
		ImageObject(panel, "youWin", false).AddComponent<Animator>().enabled = false;
		ImageObject(panel, "youLose", false).AddComponent<Animator>().enabled = false;
		TextObject(panel, "opponentDisconnected", "Opponent disconnected", false);
		foreach (string player in new string[] { "player1", "player2" }) {
			Avatar(panel, player + "WinAvatar");
			TextObject(panel, player + "WinNameText", "", false);
		}
		GameObject cups = ImageObject(panel, "winCupsPanel", false);
		for (int i = 1; i <= 3; i++) {
			ImageObject(cups, "winCup" + i, false);
		}
		TextObject(panel, "betChallengeText", "0", false);

		GameObject coin = ImageObject(panel, "coinGift", false);
		coin.AddComponent<Animator>().enabled = false;
		coinsGenerator generator = coin.AddComponent<coinsGenerator>();
		generator.interval = 0.5f;
		generator.enabled = false;
		coin.AddComponent<GameObjectDestroyer>().enabled = false;
		foreach (string name in new string[] { "bet1ChallengeText", "bet2ChallengeText" }) {
			numberModificator counter = TextObject(panel, name, "0", false).AddComponent<numberModificator>();
			counter.time = 2f;
			counter.coinsGen = generator;
			counter.enabled = false;
		}
	}

	// The "something went wrong" sign both scenes hold: the fog, the message and its four dots.
	static void SomethingWrong(GameObject canvas) {
		ImageObject(canvas, "gameOverFogFromHighToLow", false);
		ImageObject(canvas, "noInternetConnectionBack", false);
		TextObject(canvas, "noInternetConnectionText", "Something went wrong...\nCheck your Internet connection", false);
		for (int i = 1; i <= 4; i++) {
			TextObject(canvas, "point" + i + "Text", ".", false).AddComponent<Animator>().enabled = false;
		}
	}

	// An avatar with the six crowns utils.ShowCrownsIfNeed shows for the top places, hidden.
	static void Avatar(GameObject parent, string name) {
		GameObject avatar = ImageObject(parent, name, false);
		avatar.GetComponent<Image>().sprite = BlankSprite();
		foreach (string crown in new string[] { "gold", "silver", "bronze" }) {
			ImageObject(avatar, crown + "CrownImage1", false).SetActive(false);
			ImageObject(avatar, crown + "CrownImage2", false).SetActive(false);
		}
	}

	// The stones stone1 to stone4, 2 by 0.8 units, with their handles at the ends (the right one
	// turns the stone towards the pointer, the left one away from it).
	static GameObject[] BuildStones() {
		GameObject[] stones = new GameObject[4];
		for (int i = 0; i < stones.Length; i++) {
			GameObject stone = Prefab("stone" + (i + 1));
			stone.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(200, 80), new Rect(0, 0, 200, 80), new Vector2(0.5f, 0.5f));
			stone.AddComponent<Rigidbody2D>().mass = i + 1;
			stone.AddComponent<PolygonCollider2D>();
			stone.AddComponent<Animation>();
			stone.AddComponent<PhotonView>();
			stone.AddComponent<stoneTransform>();
			stone.AddComponent<stoneNetwork>();
			stone.AddComponent<stoneDragTrigger>();
			WorldObject(stone, "rotateRight", new Vector3(1, 0, 0)).AddComponent<stoneRotate>().type = 1;
			WorldObject(stone, "rotateLeft", new Vector3(-1, 0, 0)).AddComponent<stoneRotate>();
			foreach (Transform handle in stone.transform) {
				handle.gameObject.SetActive(false);   // onlineMode shows them on the stone it hands out
			}
			stones[i] = Resource(stone);
		}
		return stones;
	}

	// The levels' ground ("levels/ground0" to 2, one for every level here): 40 units wide, its
	// platform 6 wide on it with its top at PlatformTop; and the bot's test tower, which copies it.
	static void BuildLevelResources() {
		GameObject ground = Prefab("ground");
		ground.transform.position = new Vector3(0, PlatformTop - 1.5f, 0);
		ground.AddComponent<BoxCollider2D>().size = new Vector2(40, 1);
		GameObject platform = WorldObject(ground, "platform", new Vector3(0, 1, 0));
		platform.AddComponent<BoxCollider2D>().size = new Vector2(6, 1);
		OutOfScene(ground);
		for (int level = 0; level < 3; level++) {
			EngineHost.Resources["levels/ground" + level] = ground;
		}

		GameObject tower = Prefab("testTower");
		tower.tag = "TestTower";
		tower.AddComponent<TestTower>();
		Resource(tower);
	}

	static GameObject Resource(GameObject prefab) {
		EngineHost.Resources[prefab.name] = OutOfScene(prefab);
		return prefab;
	}
}
