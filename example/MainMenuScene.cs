// The first scene of the game, "mainMenu", as the engine would load it: the objects that carry the
// game's scripts, and the objects those scripts look up without a null check on their way, each with
// just the components the scripts use. The prefabs that mainMenuScript and RatingTableScript
// instantiate are kept out of the scene, as the engine keeps its prefab assets. Blank placeholders
// stand for clips, sprites and images. Names are copied byte for byte from the scripts: the dialog
// box is "сanvasDialogBox" with a Cyrillic "с".
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class MainMenuScene {
	public const string SceneName = "mainMenu";
	// "сanvasDialogBox" starts with U+0441, the Cyrillic small letter es, as in mainMenuScript.cs.
	public const string DialogBoxName = "\u0441anvasDialogBox";

	static string serverHost = "127.0.0.1";
	static int serverHttpPort = 8081;

	/// <summary>The host the address settings point at.</summary>
	public static string ServerHost {
		get { return serverHost; }
	}

	/// <summary>The HTTP port the address settings point at.</summary>
	public static int ServerHttpPort {
		get { return serverHttpPort; }
	}

	/// <summary>The server list page that ClientWork reads first.</summary>
	public static string ServerListURL {
		get { return "http://" + serverHost + ":" + serverHttpPort + "/work/stonetower/getParamsString.php"; }
	}

	/// <summary>The Google profile look-up of userProfileScript; the Google id is appended.</summary>
	public static string GooglePlusUserURL {
		get { return "http://" + serverHost + ":" + serverHttpPort + "/work/stonetower/getGooglePlusUserURL.php?id="; }
	}

	/// <summary>The start of the VK stand-in's photo_100 addresses.</summary>
	public static string VKPhotoURLPrefix {
		get { return "http://" + serverHost + ":" + serverHttpPort + "/avatar/vk"; }
	}

	/// <summary>
	/// Points the address settings at a server: the values the inspector would give
	/// ClientWork.serverListURL and userProfileScript.googlePlusUserURL in the scenes built from now
	/// on, VKPlugin.PhotoURLPrefix, and the same fields of the objects that already exist (the
	/// "scripts" object kept across scenes and the profile canvas).
	/// </summary>
	public static void PointAtServer(string host, int httpPort) {
		serverHost = host;
		serverHttpPort = httpPort;
		VKPlugin.PhotoURLPrefix = VKPhotoURLPrefix;
		GameObject scripts = GameObject.Find("scripts");
		if (scripts != null && scripts.GetComponent<ClientWork>() != null) {
			scripts.GetComponent<ClientWork>().serverListURL = ServerListURL;
		}
		GameObject canvasUserProfile = GameObject.Find("canvasUserProfile");
		if (canvasUserProfile != null && canvasUserProfile.GetComponent<userProfileScript>() != null) {
			canvasUserProfile.GetComponent<userProfileScript>().googlePlusUserURL = GooglePlusUserURL;
		}
	}

	/// <summary>
	/// Creates the scene's objects and returns the "mainMenuScript" object. Every object is made
	/// inactive and filled first, then the roots are activated together, so each script wakes with its
	/// inspector values set, as when the engine loads a scene.
	/// </summary>
	public static GameObject Build() {
		VKPlugin.PhotoURLPrefix = VKPhotoURLPrefix;

		GameObject mainMenu = Root("mainMenuScript");
		mainMenuScript menu = mainMenu.AddComponent<mainMenuScript>();
		menu.scriptsPrefab = BuildScriptsPrefab();
		menu.sfxPrefab = BuildSfxPrefab();
		menu.musicPrefab = BuildMusicPrefab();

		GameObject tools = Root("tools");
		tools.AddComponent<utils>();

		GameObject eventSystem = Root("eventSystem");
		eventSystem.AddComponent<EventSystem>();

		GameObject canvas = BuildMenuCanvas();
		GameObject wheel = BuildWheel();
		GameObject rating = BuildRatingTable();
		GameObject profile = BuildUserProfile();
		GameObject shop = BuildStore("mainMenuScript");
		GameObject dialog = BuildDialogBox();

		// The objects wake in the order of the scene: the menu first, which makes "scripts", "sfx" and
		// "music" from its prefabs, then the rest.
		foreach (GameObject root in new GameObject[] { mainMenu, tools, eventSystem, canvas, wheel, rating, profile, shop, dialog }) {
			root.SetActive(true);
		}
		return mainMenu;
	}

	// The prefab of the "scripts" object: the server connection, the VK plug-in's bridge, the saved
	// settings, the game mode, the texts' translation, the store, the ads, and the keeper that carries
	// it across scenes.
	static GameObject BuildScriptsPrefab() {
		GameObject scripts = Prefab("scripts");
		ClientWork clientWork = scripts.AddComponent<ClientWork>();
		clientWork.serverListURL = ServerListURL;
		scripts.AddComponent<MyVKLibrary>();
		scripts.AddComponent<stats>();
		scripts.AddComponent<gameMode>();
		scripts.AddComponent<localizationScript>();
		scripts.AddComponent<store>();
		scripts.AddComponent<TapJoyScript>();
		scripts.AddComponent<gameObjectSave>();
		return OutOfScene(scripts);
	}

	static GameObject BuildSfxPrefab() {
		GameObject sfx = Prefab("sfx");
		sfx.AddComponent<AudioSource>();
		sounds s = sfx.AddComponent<sounds>();
		s.stonePlace = Clips("stonePlace", 3);
		s.click = Clips("click", 2);
		s.coinGift = Clips("coinGift", 1);
		s.stoneFall = Clips("stoneFall", 2);
		s.gameOver = Clips("gameOver", 1);
		s.searchPlayerOnline = Clips("searchPlayerOnline", 1);
		s.endTime = Clip("endTime");
		s.win = Clip("win");
		s.transitionRun = Clip("transitionRun");
		s.arrow = Clip("arrow");
		s.wheelWin = Clip("wheelWin");
		s.cashbox = Clip("cashbox");
		// Kept across scenes, as mainMenuScript expects: the other scenes' scripts find it by name.
		sfx.AddComponent<gameObjectSave>();
		return OutOfScene(sfx);
	}

	static GameObject BuildMusicPrefab() {
		GameObject music = Prefab("music");
		music.AddComponent<AudioSource>();
		music m = music.AddComponent<music>();
		m.mainMenu = Clips("mainMenu", 2);
		m.gameLoop = Clips("gameLoop", 2);
		music.AddComponent<gameObjectSave>();
		return OutOfScene(music);
	}

	// The menu's canvas: the logo, the status line, the sign-in choice, the game modes, the settings,
	// the coin counter, the bonus countdown and the forced-update panel.
	static GameObject BuildMenuCanvas() {
		GameObject canvas = Root("canvas", true);
		canvas.AddComponent<Canvas>();

		ImageObject(canvas, "stoneTowerLogoImage", true);
		GameObject status = TextObject(canvas, "checkInternetConnectionText", "Checking the Internet connection", true);
		status.AddComponent<Animator>();

		GameObject enter = ImageObject(canvas, "enterChoosePanel", false);
		TextObject(enter, "logInThroughText", "Log in through:", false);
		Labelled(enter, "guestButton", "Play as a guest", false);
		Labelled(enter, "vkButton", "VK", false);
		Labelled(enter, "googlePlusButton", "Google Play", false);

		GameObject modes = ImageObject(canvas, "singleOnlinePanel", false);
		Labelled(modes, "singleModeButton", "Single-player mode", false);
		Labelled(modes, "versusModeButton", "Play 1 on 1", false);
		Labelled(modes, "ratingButton", "Player rankings", false);
		Labelled(modes, "profileButton", "Profile", false);

		GameObject settings = ImageObject(canvas, "settingsPanel", false);
		GameObject volumeOn = Labelled(settings, "volumeOnButton", null, false);
		TextObject(volumeOn, "volumeOnText", "Sound on", false);
		GameObject volumeOff = Labelled(settings, "volumeOffButton", null, false);
		TextObject(volumeOff, "volumeOffText", "Sound off", false);

		ImageObject(canvas, "mainMenuShadow", false);

		GameObject coins = ImageObject(canvas, "coinsPanel", false);
		ImageObject(coins, "coinsImage", false);
		GameObject coinsCount = TextObject(coins, "coinsCountText", "0", false);
		coinsCount.AddComponent<coinsCountRefresher>();
		Labelled(coins, "plusButton", "+", false);

		GameObject prize = ImageObject(canvas, "prizePanel", false);
		prize.AddComponent<Button>();
		prize.AddComponent<prizePanelScript>();
		TextObject(prize, "prizeTimeText", "Get bonus!", false);

		GameObject update = ImageObject(canvas, "needToUpdatePanel", false);
		TextObject(update, "needToUpdateText", "A new version for the app found", false);
		Labelled(update, "updateButton", "Update", false);
		return canvas;
	}

	// The wheel of fortune: the wheel with its sixteen labels, the arrow, the win, the wheel's coin
	// counter and the coin that flies into it. Hidden until mainMenuScript shows it; the wheel's body
	// is kinematic and its colliders off until then.
	static GameObject BuildWheel() {
		GameObject root = Root("wheelOfFortune", true);
		root.AddComponent<Canvas>();
		TextObject(root, "bonusGameText", "Bonus game", false);

		GameObject wheel = ImageObject(root, "Wheel", false);
		Rigidbody2D wheelBody = wheel.AddComponent<Rigidbody2D>();
		wheelBody.isKinematic = true;
		wheel.AddComponent<HingeJoint2D>();
		wheel.AddComponent<CircleCollider2D>().enabled = false;
		wheel.AddComponent<CircleCollider2D>().enabled = false;
		wheel.AddComponent<wheelOfFortune>();
		for (int i = 0; i < wheelOfFortune.sWheelValues.Length; i++) {
			TextObject(wheel, "wheelText" + i, wheelOfFortune.sWheelValues[i].ToString(), false);
		}

		GameObject arrow = ImageObject(root, "Arrow", false);
		arrow.transform.localPosition = new Vector3(0, 260, 0);
		arrow.AddComponent<Rigidbody2D>().isKinematic = true;

		GameObject win = TextObject(root, "WheelWinText", "0", false);
		win.AddComponent<Animator>().enabled = false;
		TextObject(root, "PushToRotatateWheelText", "Press\nto turn", false);

		GameObject coinsPanel = ImageObject(root, "wheelCoinsPanel", false);
		coinsPanel.transform.localPosition = new Vector3(0, 420, 0);
		GameObject coinImage = ImageObject(coinsPanel, "wheelCoinImage", false);
		coinImage.transform.localPosition = new Vector3(-80, 0, 0);
		TextObject(coinsPanel, "wheelCoinsText", "0", false);

		// The template of the flying coins: found by name, never shown or flown itself.
		GameObject coin = ImageObject(root, "wheelCoin", false);
		coin.GetComponent<RectTransform>().sizeDelta = new Vector2(40, 40);
		coin.AddComponent<wheelCoinFly>().enabled = false;
		return root;
	}

	// The rating table: the tabs, the column title, the scroll view whose content holds the rows, the
	// crowns the top three rows copy, and the shadow that asks guests to sign in. The rows and the
	// show-more buttons are made from prefabs.
	static GameObject BuildRatingTable() {
		GameObject canvasRatingTable = Root("canvasRatingTable", true);
		canvasRatingTable.AddComponent<Canvas>().enabled = false;
		RatingTableScript table = canvasRatingTable.AddComponent<RatingTableScript>();

		GameObject panel = ImageObject(canvasRatingTable, "ratingTablePanel", true);
		GameObject cups = Labelled(panel, "CupsBookmark", "Cups", true);
		cups.transform.localPosition = new Vector3(-150, 330, 0);
		GameObject towers = Labelled(panel, "TowersBookmark", "Towers", true);
		towers.transform.localPosition = new Vector3(150, 335, 0);
		TextObject(panel, "UpPanelName", "Name", true);
		TextObject(panel, "UpPanelHeight", "Height", true);

		GameObject scrollView = ImageObject(panel, "RatingTableScrolView", true);
		scrollView.GetComponent<RectTransform>().sizeDelta = new Vector2(560, 729);
		ScrollRect scroll = scrollView.AddComponent<ScrollRect>();
		GameObject viewport = UIObject(scrollView, "Viewport");
		viewport.GetComponent<RectTransform>().sizeDelta = new Vector2(560, 729);
		GameObject content = UIObject(viewport, "Content");
		content.GetComponent<RectTransform>().sizeDelta = new Vector2(560, 0);
		scroll.content = content.GetComponent<RectTransform>();

		table.goldCrown = ImageObject(panel, "RatingImageGoldCrown", false);
		table.silverCrown = ImageObject(panel, "RatingImageSilverCrown", false);
		table.bronzeCrown = ImageObject(panel, "RatingImageBronzeCrown", false);

		GameObject shadow = ImageObject(panel, "ratingShadow", true);
		TextObject(shadow, "ratingLogInText", "In order to participate in the rating, login through your account:", true);
		Labelled(shadow, "ratingVKButton", "VK", true);
		Labelled(shadow, "ratingGooglePlusButton", "Google Play", true);

		Labelled(panel, "ratingBackButton", null, true);

		table.RatingButtonPrefab = BuildRatingRowPrefab();
		table.ShowMoreButtonPrefab = BuildShowMorePrefab();
		return canvasRatingTable;
	}

	// A row of the rating table; RatingTableItem.Update fills its children by name.
	static GameObject BuildRatingRowPrefab() {
		GameObject row = Prefab("RatingButton", true);
		row.GetComponent<RectTransform>().sizeDelta = new Vector2(560, 81);
		row.AddComponent<Image>();
		row.AddComponent<Button>();
		GameObject place = TextObject(row, "place1", "", true);
		place.transform.localPosition = new Vector3(-240, 0, 0);
		TextObject(row, "name1", "", true);
		TextObject(row, "value", "", true);
		TextObject(row, "fails1", "", true);
		TextObject(row, "maxTower1", "", true);
		ImageObject(row, "ImageCup", true);
		return OutOfScene(row);
	}

	static GameObject BuildShowMorePrefab() {
		GameObject button = Prefab("ShowMoreButton", true);
		button.GetComponent<RectTransform>().sizeDelta = new Vector2(560, 81);
		button.AddComponent<Image>();
		button.AddComponent<Button>();
		TextObject(button, "message", "...", true);
		return OutOfScene(button);
	}

	// The profile: the picture, the network's icon and sign-out button, the numbers, the crowns for
	// the top three places, the sign-in and sign-out groups and the "show page to other users" tick.
	static GameObject BuildUserProfile() {
		GameObject canvasUserProfile = Root("canvasUserProfile", true);
		canvasUserProfile.AddComponent<Canvas>().enabled = false;
		userProfileScript profile = canvasUserProfile.AddComponent<userProfileScript>();
		profile.googlePlusUserURL = GooglePlusUserURL;

		GameObject panel = ImageObject(canvasUserProfile, "userProfilePanel", true);
		panel.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 725);

		GameObject picture = ImageObject(panel, "userProfileImage", true);
		picture.GetComponent<Image>().sprite = BlankSprite();
		picture.AddComponent<Button>();
		ImageObject(panel, "userProfileAvaImage", true).GetComponent<Image>().sprite = BlankSprite();
		ImageObject(panel, "fbUserIcon", false);
		ImageObject(panel, "gplusUserIcon", false);
		ImageObject(panel, "vkUserIcon", false);

		TextObject(panel, "userProfileName", "", true);
		TextObject(panel, "userProfileIdTitle", "ID:", true);
		TextObject(panel, "userProfileId", "", true);
		TextObject(panel, "userProfileCupsTitle", "Cups:", true);
		TextObject(panel, "userProfileCups", "", true);
		TextObject(panel, "userProfileCupsPlaceTitle", "Place:", true);
		TextObject(panel, "userProfileCupsPlace", "", true);
		TextObject(panel, "userProfileWinsTitle", "Wins:", true);
		TextObject(panel, "userProfileWins", "", true);
		TextObject(panel, "userProfileFailsTitle", "Fails:", true);
		TextObject(panel, "userProfileFails", "", true);
		TextObject(panel, "userProfileMaxTowerTitle", "Max tower:", true);
		TextObject(panel, "userProfileMaxTower", "", true);
		TextObject(panel, "userProfileMaxTowerPlaceTitle", "Place:", true);
		TextObject(panel, "userProfileMaxTowerPlace", "", true);
		GameObject coins = TextObject(panel, "userProfileCoins", "", true);
		coins.GetComponent<RectTransform>().sizeDelta = new Vector2(160, 40);
		ImageObject(coins, "userProfileGold", true);

		GameObject crownGold = ImageObject(panel, "crownGoldImage", false);
		crownGold.transform.localPosition = new Vector3(200, 120, 0);
		GameObject crownSilver = ImageObject(panel, "crownSilverImage", false);
		crownSilver.transform.localPosition = new Vector3(200, 40, 0);
		ImageObject(panel, "crownBronzeImage", false);
		ImageObject(panel, "crownGoldImage2", false);
		ImageObject(panel, "crownSilverImage2", false);
		ImageObject(panel, "crownBronzeImage2", false);

		GameObject exitGroup = UIObject(panel, "socialExitGroup");
		Labelled(exitGroup, "fbExitButton", null, false);
		Labelled(exitGroup, "gplusExitButton", null, false);
		Labelled(exitGroup, "vkExitButton", null, false);
		TextObject(exitGroup, "logOutText", "Log out", false);

		GameObject enterGroup = UIObject(panel, "socailEnterGroup");
		TextObject(enterGroup, "logInText", "Log in through", false);
		Labelled(enterGroup, "vkEnterButton", "VK", false);
		Labelled(enterGroup, "gplusEnterButton", "Google Play", false);

		GameObject showURL = Labelled(panel, "showSocialURLButton", "Show page to other users", true);
		ImageObject(showURL, "checkShowSocialURL", true);

		Labelled(panel, "userBackButton", null, true).AddComponent<Button>();
		return canvasUserProfile;
	}

	// The store: one item a product, its Buy button wired in the scene to utils.initPurchase with the
	// product id (here: call tools initPurchase <id>). The back button closes it through the CloseShop
	// of the scene's script, the object named owner.
	internal static GameObject BuildStore(string owner) {
		GameObject canvasStore = Root("canvasStore", true);
		canvasStore.AddComponent<Canvas>().enabled = false;
		GameObject panel = ImageObject(canvasStore, "storePanel", true);
		TextObject(panel, "storeTitle", "Store", true);
		string[] coins = { "5000", "12000", "20000", "40000", "100000", "300000" };
		for (int i = 0; i < coins.Length; i++) {
			GameObject item = Labelled(panel, "storeItem" + coins[i], coins[i], true);
			Labelled(item, "buyButton", "Buy", true);
		}
		// The scene wires the back button to hide the store and rebuild the screen under it.
		GameObject back = Labelled(panel, "storeBackButton", null, true);
		back.AddComponent<Button>().onClick.AddListener(() => {
			canvasStore.GetComponent<Canvas>().enabled = false;
			GameObject script = GameObject.Find(owner);
			if (script != null) {
				EngineHost.SendMessage(script, "CloseShop");
			}
		});
		return canvasStore;
	}

	// The dialog that Escape opens on the menu (Yes quits, No closes it) and in the games (which give
	// both buttons their own listeners).
	internal static GameObject BuildDialogBox() {
		GameObject dialog = Root(DialogBoxName, true);
		dialog.AddComponent<Canvas>().enabled = false;
		GameObject panel = ImageObject(dialog, "DialogBoxPanel", true);
		TextObject(panel, "DialogBoxTitle", "Exit", true);
		TextObject(panel, "DialogBoxText", "Do you really want to exit?", true);
		// Yes gets its listener from mainMenuScript; the scene wires No to hide the dialog.
		Labelled(panel, "DialogBoxYesButton", "Yes", true).AddComponent<Button>();
		GameObject no = Labelled(panel, "DialogBoxNoButton", "No", true);
		no.AddComponent<Button>().onClick.AddListener(() => {
			dialog.GetComponent<Canvas>().enabled = false;
		});
		return dialog;
	}

	// A root object of the scene, inactive until Build has filled the whole scene.
	internal static GameObject Root(string name, bool ui = false) {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		if (ui) {
			go.AddComponent<RectTransform>();
		}
		return go;
	}

	// A prefab under construction: built inactive, so that it gets no messages; OutOfScene then takes
	// it out of the scene.
	internal static GameObject Prefab(string name, bool ui = false) {
		return Root(name, ui);
	}

	// Makes a built prefab an asset, as the engine keeps prefabs: not found, not woken, not updated,
	// not destroyed by LoadLevel, and copied active by Instantiate.
	internal static GameObject OutOfScene(GameObject prefab) {
		return EngineHost.Prefab(prefab);
	}

	internal static GameObject UIObject(GameObject parent, string name) {
		GameObject go = new GameObject(name);
		go.AddComponent<RectTransform>();
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// An object placed in the world under parent, at that local position.
	internal static GameObject WorldObject(GameObject parent, string name, Vector3 localPosition) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	internal static GameObject ImageObject(GameObject parent, string name, bool shown) {
		GameObject go = UIObject(parent, name);
		go.AddComponent<Image>().enabled = shown;
		return go;
	}

	internal static GameObject TextObject(GameObject parent, string name, string text, bool shown) {
		GameObject go = UIObject(parent, name);
		Text t = go.AddComponent<Text>();
		t.text = text;
		t.enabled = shown;
		return go;
	}

	// A button as the scripts see it: its image, and its label as a child named after it when it has
	// one. The Button itself only where a script or the scene's wiring uses it.
	internal static GameObject Labelled(GameObject parent, string name, string label, bool shown) {
		GameObject go = ImageObject(parent, name, shown);
		if (label != null) {
			TextObject(go, name + "Text", label, shown);
		}
		return go;
	}

	internal static Sprite BlankSprite() {
		Texture2D texture = new Texture2D(2, 2);
		return Sprite.Create(texture, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
	}

	internal static AudioClip Clip(string name) {
		AudioClip clip = new AudioClip();
		clip.name = name;
		return clip;
	}

	internal static AudioClip[] Clips(string name, int count) {
		AudioClip[] clips = new AudioClip[count];
		for (int i = 0; i < count; i++) {
			clips[i] = Clip(name + i);
		}
		return clips;
	}
}
