// The single-player scenes as the engine would load them: "tutorSingle", the tutorial's screens before
// a first single game, and "single", the game. Like MainMenuScene: the objects that carry the scripts
// and the objects those scripts look up without a null check on their way, each with just the
// components the scripts use, built inactive and woken together. The "scripts" and "sfx" objects come
// from the main menu, kept across scenes.
//
// World units: cameraMain stands at (0, 0, -10) and shows y -5..5 (x -8.3..8.3 on the 800 x 480
// screen). The tower stands on "floor" at the origin, whose collider is 6 x 1 (a stone lying on it is
// at y 1); "ground" at y -5 is 40 x 1. The stones are 2 x 1 with their two rotate handles at their
// ends, 1 from the centre. The strip hangs from the camera 3.5 above its centre, its arrows 7 to
// either side.
using UnityEngine;
using UnityEngine.UI;
using static MainMenuScene;

public static class SingleScene {
	public const string TutorialSceneName = "tutorSingle";
	public const string SceneName = "single";

	/// <summary>The tutorial's screens, in order: the text of each.</summary>
	static readonly string[] tutorialTexts = {
		"Try to construct\nthe highest\ntower",
		"Pull one\nend of the stone\nto rotate it",
		"Move your finger\nacross the screen\nto move the stone",
		"Press the arrow\nor shift the stone\nto any direction in order\nto select the next",
	};

	/// <summary>
	/// Creates "tutorSingle" and returns the "tutorialSingleScript" object: the tutorial's canvas with
	/// its screens and the stone counter they set. The "next" button calls buttonNextClick (here: call
	/// tutorialSingleScript buttonNextClick); after the last screen the game starts.
	/// </summary>
	public static GameObject BuildTutorial() {
		GameObject canvas = Root("canvasTutorial", true);
		canvas.AddComponent<Canvas>();
		for (int i = 0; i < tutorialTexts.Length; i++) {
			TextObject(canvas, "tutorial" + i, tutorialTexts[i], true);
		}
		TextObject(canvas, "stoneCountText", "0", true);

		GameObject script = Root("tutorialSingleScript");
		script.AddComponent<tutorialSingleScript>();
		canvas.SetActive(true);
		script.SetActive(true);
		return script;
	}

	/// <summary>
	/// Creates "single" and returns the "singleModeScript" object. The scene's buttons call
	/// singleMode's methods (removeLastStoneButtonClick, resumeAfterSaveTowerClick,
	/// saveTowerShopButtonClick, reloadLevel); the pause and Skip buttons are wired here.
	/// </summary>
	public static GameObject Build() {
		GameObject tools = Root("tools");
		tools.AddComponent<utils>();

		Camera camera = BuildCamera();
		GameObject cameraMain = camera.gameObject;
		GameObject beginner = cameraMain.GetComponent<SmoothCamera2D>().stoneBeginner.gameObject;
		BuildStrip(cameraMain);

		GameObject floor = Root("floor");
		floor.AddComponent<BoxCollider2D>().size = new Vector2(6, 1);
		GameObject ground = Root("ground");
		ground.transform.position = new Vector3(0, -5, 0);
		ground.AddComponent<BoxCollider2D>().size = new Vector2(40, 1);

		GameObject script = Root("singleModeScript");
		singleMode single = script.AddComponent<singleMode>();
		single.cameraMain = camera;
		single.stones = new GameObject[] { StonePrefab(1), StonePrefab(2), StonePrefab(3) };
		single.ground = ground;
		single.recordTime = 0.1f;
		single.playbackTime = 0.02f;
		script.AddComponent<stoneDrag>().cameraMain = camera;

		GameObject canvas = BuildCanvas(single);
		GameObject shop = BuildStore(script.name);
		GameObject dialog = BuildDialogBox();

		foreach (GameObject root in new GameObject[] { tools, cameraMain, beginner, floor, ground, canvas, shop, dialog, script }) {
			root.SetActive(true);
		}
		return script;
	}

	// The camera of both games, "cameraMain", with its root "stoneBeginner", under which the stones
	// are handed out and which it raises with the tower.
	internal static Camera BuildCamera() {
		GameObject cameraMain = Root("cameraMain");
		cameraMain.transform.position = new Vector3(0, 0, -10);
		SmoothCamera2D smooth = cameraMain.AddComponent<SmoothCamera2D>();
		smooth.dampTime = 0.2f;
		smooth.stoneBeginner = Root("stoneBeginner").transform;
		smooth.moveObjAccordingly = new GameObject[0];
		smooth.moveObjSpeed = new float[0];
		return cameraMain.AddComponent<Camera>();
	}

	// The strip the stones are chosen from, with its arrows; the stones in it are copies of the
	// prefabs that the chooser makes.
	static void BuildStrip(GameObject cameraMain) {
		GameObject strip = WorldObject(cameraMain, "stoneChooserPanel", new Vector3(0, 3.5f, 10));
		strip.AddComponent<Image>();
		strip.AddComponent<BoxCollider2D>().size = new Vector2(16.6f, 2.6f);
		foreach (string arrow in new string[] { "stonesLeftButton", "stonesRightButton" }) {
			GameObject button = WorldObject(strip, arrow, new Vector3(arrow == "stonesLeftButton" ? -7 : 7, 0, 0));
			button.AddComponent<Image>();
			button.AddComponent<Button>();
		}
		strip.AddComponent<stonesChooserScript>();
	}

	// The screen: the stone count, the pause button and its menu, game over with the stones placed,
	// and the offer to save the fallen tower with its price, or the way to the store when the coins
	// are short.
	static GameObject BuildCanvas(singleMode single) {
		GameObject canvas = Root("canvas", true);
		canvas.AddComponent<Canvas>();
		TextObject(canvas, "stoneCountText", "0", true);

		GameObject pause = ImageObject(canvas, "pauseButton", true);
		GameObject pauseMenu = ImageObject(canvas, "pauseBackground", false);
		// The scene wires the pause button to open the pause menu and stop the game; Escape closes it.
		pause.AddComponent<Button>().onClick.AddListener(() => {
			utils.sDisableAllImagesAndText(pause);
			utils.sEnableAllImagesAndText(pauseMenu);
			single.setCurrentMenuIndex(2);
			single.freezePhysics();
		});

		GameObject gameOver = ImageObject(canvas, "gameOverBackground", false);
		TextObject(gameOver, "stoneCountGOText", "0", false);

		GameObject save = ImageObject(canvas, "saveBackground", false);
		TextObject(save, "saveTowerText", "Save the tower?", false);
		GameObject price = Labelled(save, "savePriceButton", "Remove\nthe stone", false);
		TextObject(price, "stonesLeftPriceText", "0", false);
		// The scene wires Skip to put the offer away and end the game, as Escape does.
		Labelled(save, "skipButton", "Cancel", false).AddComponent<Button>().onClick.AddListener(() => {
			utils.sDisableAllImagesAndText(save);
			single.SkipSaveButtonClick();
		});
		Labelled(save, "resumeButton", null, false);
		Labelled(save, "youDontHaveCoinsImage", "Not enough\ncoins", false);
		Labelled(save, "goToStoreButton", "To the store", false);
		single.saveBackground = save;
		return canvas;
	}

	// A stone as the scene's stones array holds it: a 2 x 1 sprite, its body and collider, the
	// drop-in animation, the stone scripts, and two rotate handles (hidden until it is handed out).
	static GameObject StonePrefab(int id) {
		GameObject stone = Prefab("stone" + id);
		stone.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(200, 100), new Rect(0, 0, 200, 100), new Vector2(0.5f, 0.5f));
		stone.AddComponent<Rigidbody2D>();
		stone.AddComponent<PolygonCollider2D>();
		stone.AddComponent<Animation>();
		stone.AddComponent<stoneTransform>();
		stone.AddComponent<stoneDragTrigger>();
		spriteFadeOut fade = stone.AddComponent<spriteFadeOut>();
		fade.time = 0.5f;
		fade.enabled = false;
		stone.AddComponent<stoneNetwork>();
		stone.AddComponent<PhotonView>();
		// The right handle turns the stone's right end to the finger, the left one its left end.
		foreach (int type in new int[] { 1, 0 }) {
			GameObject handle = WorldObject(stone, type == 1 ? "stoneRotateRight" : "stoneRotateLeft", new Vector3(type == 1 ? 1 : -1, 0, 0));
			handle.AddComponent<stoneRotate>().type = type;
			handle.SetActive(false);
		}
		return OutOfScene(stone);
	}
}
