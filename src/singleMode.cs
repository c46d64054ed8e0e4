/*
 * Runs one single-player round of stone stacking in a Unity scene. Start resets all state, removes
 * leftover raw stones, picks a music loop, wires the stone chooser and places the first stone.
 * Each Update handles the Escape key, waits for the tower to settle before offering the next
 * stone, and records stone poses while the tower moves; when playbackRecord is set, it rewinds
 * those poses instead. The pause, save, game over, dialog and store overlays are tracked by
 * currentMenuIndex together with showSaveMenu and showGOMenu, and Time.timeScale freezes physics
 * while some of them are open. Paying for a save restores stored transforms, then either replays
 * the recording backwards or fades out the top stone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Expects a stoneDrag component on the same GameObject, because several methods switch
/// GetComponent&lt;stoneDrag&gt;() on and off to allow or block world dragging.
/// </summary>
public class singleMode : MonoBehaviour {
    public Camera cameraMain;
    /// <summary>
    /// True while the save popup is open. Together with showGOMenu it stops recording, stops the
    /// settle wait from placing a stone, and keeps the other menu from opening over it.
    /// </summary>
    public bool showSaveMenu;
    public bool dragOn;
	internal bool showGOMenu;
	internal bool showGift;
	/// <summary>
	/// Set once a stone has been faded out after a restore. playFadeOutAnimation removes a stone
	/// only while this is true.
	/// </summary>
	internal bool towerReturned;
	/// <summary>
	/// While true, Update steps backwards through transformsRecord instead of recording, and the
	/// resume handlers ignore clicks.
	/// </summary>
	internal bool playbackRecord;

	internal GameObject firstStone;
	internal GameObject lastStone;
	internal GameObject currentStone;
	internal GameObject tools;

	/// <summary>
	/// Number of stones in the tower as tracked here. The top stone is stones[stoneCount-1] in the
	/// "Stone"-tag array; this class only decrements it or resets it to zero.
	/// </summary>
	internal int stoneCount;
	internal int prevStoneCount;
	internal int stoneIndex;
	/// <summary>
	/// Index of the newest recorded frame in transformsRecord, or -1 when nothing is recorded;
	/// playback counts it down to -1.
	/// </summary>
	internal int recordIndex;
	internal int gift;
	/// <summary>
	/// The previous random prefab pick. Starting at -1 means the first pick is never rejected as a
	/// repeat.
	/// </summary>
	private int lastStoneIndexID = -1;

    public GameObject[] stones;
    public GameObject worldCanvas;
    public GameObject coinsText;
    public GameObject ground;
    public GameObject saveBackground;
    public GameObject sfx;
    public GameObject music;

    /// <summary>
    /// Values used here: -1 gameplay, 0 main-menu buttons, 1 game over, 2 pause, 3 save popup, 4
    /// back-button dialog. buttonBackStoreClick and CheckForBackButton branch on it.
    /// </summary>
    public int currentMenuIndex;

	/// <summary>
	/// Poses that restoreTower copies onto the tower by array index; this class only creates the
	/// list empty.
	/// </summary>
	internal List<Transform> stoneTransforms;
	/// <summary>
	/// One inner list per stone, holding x, y and z-rotation triples appended at each recording
	/// tick, so frame k of stone s sits at [s][3k], [s][3k+1] and [s][3k+2].
	/// </summary>
	internal List<List<float>> transformsRecord;

	private bool prevStoneState = false;
	private bool prevDragOn = false;

	private stats statistics;

	/// <summary>
	/// Seconds between recording ticks; playbackTime is the number of seconds between rewind steps.
	/// </summary>
	public float recordTime;
	public float playbackTime;
	internal float currentRecordTime;
	internal float currentPlaybackTime;
	private Vector3 tempVec;
	/// <summary>
	/// Shared scratch copy of the "Stone"-tag objects. Update, GetSavePrice(0) and
	/// resumeAfterSaveTowerClick refresh it, and ShowSaveMenu iterates the copy that GetSavePrice
	/// has just taken.
	/// </summary>
	private GameObject[] tempStones;

	/// <summary>
	/// Loop counters stored as fields and reused by many methods, so a loop over i must not call
	/// another method of this class that also loops over i.
	/// </summary>
	private int i, j;

	public bool flgSaveWasShown = false;
	/// <summary>
	/// Chooses between the skip and resume buttons in the save popup, and whether skipping ends the
	/// game.
	/// </summary>
	public bool flgCollisionWithGroundAtSave = false;

	private ClientWork clientWork;

	private GameObject stoneChooserPanel;

	/// <summary>
	/// Public trigger for the settle wait. WaitToStopStonesUpdate notices when it turns on by
	/// comparing it with prevWaitToStopStones.
	/// </summary>
	public bool waitToStopStones = false;
	private bool prevWaitToStopStones = false;
	internal float waitToStopStonesTime = 0;	
	/// <summary>
	/// Sampling clock used to measure how far lastStone moves over windows of at least one second.
	/// </summary>
	internal float lastCheckTime = 0f;
	internal float currCheckTime = 0f;
	internal GameObject lastCheckStone = null;
	internal Vector2 lastCheckTimePosition = Vector2.zero;
	/// <summary>
	/// Distance lastStone moved during the last completed sampling window. It stays 0 until the
	/// first window completes.
	/// </summary>
	internal float lastDistance = 0f;
	internal int checkTimes = 0;
	// Use this for initialization
	void Start ()
	{
		// localize all visible UI
		localizationScript.LocalizeGameObject(GameObject.Find("canvas"));
		localizationScript.LocalizeGameObject(GameObject.Find("canvasStore"));
		localizationScript.LocalizeGameObject(GameObject.Find("сanvasDialogBox"));

		// Seeds Unity's random generator from the milliseconds since startup, so stone picks and
		// music choice vary between runs.
		Random.seed = (int)(Time.realtimeSinceStartup*1000);
		lastStoneIndexID = -1;
		// client server
		clientWork = GameObject.Find ("scripts").GetComponent<ClientWork> ();

		currentPlaybackTime = playbackTime;
		currentRecordTime = recordTime;

		towerReturned = false;
		prevStoneState = false;
		dragOn = false;
		showSaveMenu = false;
		showGift = false;
		showGOMenu = false;
		gift = 0;
		prevStoneCount = 0;
		stoneCount = 0;
		// -1 marks an empty recording.
		recordIndex = -1;
		stoneTransforms = new List<Transform>();
		transformsRecord = new List<List<float>>();
		tools = GameObject.Find ("tools");
		// Turns the in-game HUD back on, since an earlier round or menu may have hidden it.
		tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("pauseButton"));
		tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneCountButton"));
		tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("coinsPanel"));
		// initialize statistics
		statistics = GameObject.Find ("scripts").GetComponent<stats> ();

		// remove last stones
		GameObject[] earlyStones = GameObject.FindGameObjectsWithTag("RawStone");
		// Each old stone is deactivated before Destroy because Destroy only takes effect at the
		// end of the frame. FindGameObjectWithTag skips inactive objects, so placeStone at the end
		// of Start spawns a fresh stone instead of reusing a doomed one.
		foreach (GameObject stoneObj in earlyStones)
		{
			stoneObj.SetActive(false);
			Destroy(stoneObj);
		}

		// set game music
		sfx = GameObject.Find("sfx");
		music = GameObject.Find("music");
		if (music != null)
		{
			music.GetComponent<AudioSource>().Stop();
			// Guards the random pick: with an empty gameLoop array, index 0 would be out of range.
			if(music.GetComponent<music>().gameLoop.Length>0)
			{
				music.GetComponent<AudioSource>().clip = music.GetComponent<music>().gameLoop[Random.Range(0,music.GetComponent<music>().gameLoop.Length)];
				music.GetComponent<AudioSource>().Play();
			}
		}
		GameObject.Find("scripts").GetComponent<gameMode>().setSingle();

		// Clears the settle wait and its edge detector together, so a later trigger starts from a
		// fresh state.
		prevWaitToStopStones = waitToStopStones = false;

		flgSaveWasShown = false;
		flgCollisionWithGroundAtSave = false;
		// stone chooser
		stoneChooserPanel = GameObject.Find("stoneChooserPanel");
		if (stoneChooserPanel != null) {
			// The chooser hands a picked stone back through this delegate, so setCurrentStone is
			// the entry point for chosen stones as well as random ones.
			stoneChooserPanel.GetComponent<stonesChooserScript> ().setStoneDelegate = setCurrentStone;
			stoneChooserPanel.GetComponent<stonesChooserScript> ().stones = stones;	
			stoneChooserPanel.GetComponent<stonesChooserScript> ().FillStones ();
		}
		// first stone
		placeStone ();
		utils.UpdateEventSystem();
    }

	public void showGameOverMenu()
	{
        // Chained assignment, evaluated right to left, hides every HUD widget. Each Find must
        // succeed, or the whole line throws.
        GameObject.Find("coinsPanel").GetComponent<Image>().enabled = GameObject.Find("pauseButton").GetComponent<Image>().enabled = GameObject.Find("pauseImage").GetComponent<Image>().enabled = GameObject.Find("stoneCountButton").GetComponent<Image>().enabled = GameObject.Find("stoneCountText").GetComponent<Text>().enabled = GameObject.Find("coinsText").GetComponent<Text>().enabled = GameObject.Find("coinImage").GetComponent<Image>().enabled = GameObject.Find("plusImage").GetComponent<Image>().enabled = GameObject.Find("plusButton").GetComponent<Image>().enabled = false;
		// Shows the game-over widgets and sets showGOMenu to true in the same chain. Unlike
		// ShowGameOverMenu, this plays no sound and leaves currentMenuIndex unchanged.
		showGOMenu = GameObject.Find("replayGOButton").GetComponent<Image>().enabled = GameObject.Find("backGOButton").GetComponent<Image>().enabled = GameObject.Find("statsGOButton").GetComponent<Image>().enabled = GameObject.Find("fbGOButton").GetComponent<Image>().enabled = GameObject.Find("vkGOButton").GetComponent<Image>().enabled = GameObject.Find("yourBestGOImage").GetComponent<Image>().enabled = GameObject.Find("gameOverImage").GetComponent<Image>().enabled = GameObject.Find("gameOverBackground").GetComponent<Image>().enabled = GameObject.Find("stoneCountGOText").GetComponent<Text>().enabled = GameObject.Find("mGOImage").GetComponent<Image>().enabled = true;
		// Animation.Play returns whether the clip started, and that result becomes the component's
		// enabled flag.
		GameObject.Find ("gameOverBackground").GetComponent<Animation>().enabled = GameObject.Find("gameOverBackground").GetComponent<Animation>().Play();
		utils.sDisableAllAndAnimations(GameObject.Find("waitToStopText"));
	}

	public void reloadLevel()
	{
		// Reloading the "single" scene runs Start again, which resets all state.
		Application.LoadLevel ("single");
	}

	/// <summary>
	/// Returns the highest y among tower stones, or float.MinValue when there are none. The chooser
	/// uses it to place its scroll.
	/// </summary>
	private float GetMaxStonePosition()
	{
		float max = float.MinValue;
		GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
		foreach(GameObject stone in stones)
		{
			if (max < stone.transform.position.y)
			{
				max = stone.transform.position.y;
			}
		}

		return max;
	}

	public void placeStone()
    {
		// No stone is offered while the save popup (index 3) is open.
		if (currentMenuIndex == 3)
			return;

        SmoothCamera2D cam = cameraMain.GetComponent<SmoothCamera2D> ();
        // Camera following is only switched back on once the tower has a positive height.
        if (cam != null && cam.maxHeight > 0) { cam.enabled = true; }

        // An existing raw stone that has not yet been dropped is kept instead of being replaced.
        currentStone = GameObject.FindGameObjectWithTag("RawStone");

        // create stone
        if (currentStone == null)
        {
			// With a chooser, the player picks the stone, and the pick arrives later through
			// setCurrentStone.
			if (stoneChooserPanel != null) { 
				stoneChooserPanel.SetActive (true);
				stoneChooserPanel.GetComponent<stonesChooserScript> ().ShowStonesScroll(true, GetMaxStonePosition());
			}
			else
			{
				// random stone, but no choose stone ui
				for (int try_i = 0; try_i < 7; try_i++)
				{
					stoneIndex = Random.Range(0, stones.Length);
					if (stoneIndex != lastStoneIndexID)
						break;
				}
				// If all seven tries hit the previous pick, step to the next prefab. For example,
				// with 4 prefabs and a previous pick of 2, a repeated 2 becomes 3. With a single
				// prefab, repeats are allowed.
				if ((stoneIndex == lastStoneIndexID) && (stones.Length > 1))
					stoneIndex = (stoneIndex + 1) % stones.Length;
				lastStoneIndexID = stoneIndex;


				currentStone = Instantiate(stones[stoneIndex]);
				if (setCurrentStone (currentStone, false)) {
					// The intro animation only plays when setCurrentStone accepted the stone.
					currentStone.GetComponent<Animation> ().enabled = true;
					currentStone.GetComponent<Animation> ().Play ();
				}
			}
        }

		// Clearing these lets the next fall open the save popup again.
		flgSaveWasShown = false;
		flgCollisionWithGroundAtSave = false;
	}

	/// <summary>
	/// Turns a stone into the one the player is placing. Returns false for a null stone or while
	/// the save popup is open, and true once the stone is set up.
	/// </summary>
	public bool setCurrentStone(GameObject stone, bool setFirstTouch)
	{
		if (stone == null)
			return false;

		if (currentMenuIndex == 3)
			return false;
		
		currentStone = stone;
		// The "RawStone" tag keeps it out of every "Stone"-tag query until it becomes part of the
		// tower.
		currentStone.tag = "RawStone";
		// disable network scripts
		currentStone.GetComponent<stoneNetwork>().enabled = false;
		currentStone.GetComponent<PhotonView>().enabled = false;

		// enable rotation on the child handles of the current stone
		for (i = 0; i < currentStone.transform.childCount; i++)
		{
			currentStone.transform.GetChild(i).GetComponent<stoneRotate> ().cameraMain = cameraMain;
			currentStone.transform.GetChild (i).GetComponent<stoneRotate> ().enabled = true;
			// show one child hint
			currentStone.transform.GetChild(i).gameObject.SetActive(true);
		}
			
		currentStone.GetComponent<SpriteRenderer> ().enabled = true;
		currentStone.GetComponent<stoneTransform>().cameraMain = cameraMain;
		currentStone.GetComponent<stoneTransform>().enabled = true;
		currentStone.GetComponent<stoneTransform>().blockTouches = false;
		// Parenting under the camera's stoneBeginner makes the stone move with the camera until it
		// is dropped.
		currentStone.transform.parent = cameraMain.GetComponent<SmoothCamera2D> ().stoneBeginner;
		flgSaveWasShown = false;
		flgCollisionWithGroundAtSave = false;

		if (setFirstTouch) {
			currentStone.GetComponent<stoneTransform> ().SetFirstTouch (false);
		}
		return true;
	}

	/// <summary>
	/// Called each frame. While waitToStopStones is on, it decides when the tower has settled:
	/// after more than 1 s, if every tower body and lastStone are asleep, or after more than 15 s,
	/// if lastStone moved less than 0.025 units in its last measured window. Once settled, the
	/// tower is frozen and the next stone is placed unless a menu is open; the wait is cleared
	/// either way.
	/// </summary>
	private void WaitToStopStonesUpdate()
	{
		if (waitToStopStones)
		{
			// On the frame the wait turns on, shows the waiting text and restarts all timers and
			// the movement sample.
			if (prevWaitToStopStones != waitToStopStones)
			{
				utils.sEnableAllAndPlayAnimations (GameObject.Find ("waitToStopText"));
				checkTimes = 0;
				waitToStopStonesTime = 0;
				prevWaitToStopStones = waitToStopStones;

				currCheckTime = lastCheckTime = 0f;
				lastDistance = 0f;
				if (lastStone != null) {
					lastCheckTimePosition = lastStone.transform.position;
					lastCheckStone = lastStone;
				} else {
					lastCheckStone = null;
				}
			}

			checkTimes++;
			waitToStopStonesTime += Time.deltaTime;
			bool bEnoughSleeping = false;
			GameObject lastStoneToUse = lastStone;
			if (waitToStopStonesTime > 1f) {
				GameObject[] stones = GameObject.FindGameObjectsWithTag ("Stone");
				if (stones != null) {
					bool bSleep = true;
					foreach (GameObject stone in stones) {
						if ((stone.GetComponent<Rigidbody2D> ().IsSleeping () == false)) {
							bSleep = false;
							break;
						}
					}
					if (bSleep && lastStone != null) {
						if (lastStone.GetComponent<Rigidbody2D> ().IsSleeping () == false) {
							bSleep = false;
						}
					}
					if (bSleep) {
						if (lastStoneToUse == null) {
							if (stones.Length > 0) {
								lastStoneToUse = stones[0];
							}
						}
						bEnoughSleeping = true;
					}
				}
			}

			currCheckTime += Time.deltaTime;

			// Measures movement over windows of at least one second. For example, starting at 0 s,
			// a check at 1.02 s records the distance from the 0 s position and starts a new
			// window. If lastStone changes, the window restarts without a measurement.
			if (lastStone != null) {
				float diffTime = currCheckTime - lastCheckTime;
				bool bMeasured = false;
				if (diffTime >= 1.0f && lastStone == lastCheckStone) {
					Vector2 curr = lastStone.transform.position;
					lastDistance = Vector2.Distance (curr, lastCheckTimePosition);
					bMeasured = true;
				}
				if (bMeasured || lastStone != lastCheckStone) {
					lastCheckTime = currCheckTime;
					lastCheckTimePosition = lastStone.transform.position;
					lastCheckStone = lastStone;
				}
			}

			// Fallback for bodies that never fall asleep: a stone jittering 0.01 units per second
			// counts as settled after 15 s. When lastStone stays null, lastDistance stays 0, so
			// the wait ends at 15 s anyway.
			if (waitToStopStonesTime>15f && lastDistance<0.025f)
			{
				bEnoughSleeping = true;
			}
			if (bEnoughSleeping) {
				// With the game-over or save menu open, the tower is left as it is and only the
				// wait is cleared.
				if (!showGOMenu && !showSaveMenu) {
					makeAllStonesStatic ();
					placeStone ();
				}
				DisableWaitToStop ();
			}
		}
	}


	private void DisableWaitToStop()
	{
		waitToStopStonesTime = 0;
		// Resetting prevWaitToStopStones as well makes the next trigger run the first-frame setup
		// again.
		prevWaitToStopStones = waitToStopStones = false;
		utils.sDisableAllAndAnimations (GameObject.Find ("waitToStopText"));
	}

	public void ShowGameOverMenu()
	{
		// Guarded by both flags, so it runs once and never over the save popup. It blocks world
		// dragging, shows the game-over overlay, sets index 1 and plays one random fall clip and
		// one random game-over clip.
		if (!showGOMenu && !showSaveMenu) {
			showGOMenu = true;
			GameObject[] stones = GameObject.FindGameObjectsWithTag ("Stone");
			GetComponent<stoneDrag> ().enabled = false;
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("gameOverBackground"));
			tools.GetComponent<utils>().disableAllImages(GameObject.Find("pauseButton"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("gameOverFogFromLowToHigh"));
			setCurrentMenuIndex (1);
			sfx.GetComponent<AudioSource> ().PlayOneShot (sfx.GetComponent<sounds> ().stoneFall [Random.Range (0, sfx.GetComponent<sounds> ().stoneFall.Length)]);
			sfx.GetComponent<AudioSource> ().PlayOneShot (sfx.GetComponent<sounds> ().gameOver [Random.Range (0, sfx.GetComponent<sounds> ().gameOver.Length)]);
		}
	}

	/// <summary>
	/// Coin price for a save. A stoneCount of 0 means "count the tower now": stones whose
	/// spriteFadeOut is enabled are skipped, and tempStones is refreshed. Below 30 stones the price
	/// is ((n/10)+1)*100, so 0–9 costs 100 and 20–29 costs 300. From 30 up it is
	/// 300+(((n-30)/5)+1)*100, so 30–34 costs 400 and 42 costs 300+(2+1)*100 = 600.
	/// </summary>
	private int GetSavePrice(int stoneCount=0)
	{
		int numStonesLeft = 0;
		if (stoneCount == 0) {
			tempStones = GameObject.FindGameObjectsWithTag ("Stone");
			numStonesLeft = 0;
			foreach (GameObject stone in tempStones) {
				if (stone.GetComponent<spriteFadeOut> () && stone.GetComponent<spriteFadeOut> ().enabled)
					continue;
				numStonesLeft++;
			}
		} else {
			numStonesLeft = stoneCount;
		}

		if (numStonesLeft < 30)
			return ((numStonesLeft / 10) + 1) * 100;

		int over30 = (numStonesLeft - 30);
		return 300 + ((over30/5) + 1) * 100;
	}
	public void ShowSaveMenu(bool flgCollisionWithGround)
	{
		// Stored before the guard, so the flag updates even when the popup is already open.
		flgCollisionWithGroundAtSave = flgCollisionWithGround;
		// Opens the save popup once: it stops the settle wait, sets index 3, shows skip or resume
		// depending on the ground flag, and shows either the price or the store prompt. It then
		// hides the chooser and pause button and freezes tower and raw stones against touches.
		if (!showSaveMenu && !showGOMenu) {
			DisableWaitToStop ();
			towerReturned = false;
			showSaveMenu = true;
			flgSaveWasShown = true;
			setCurrentMenuIndex (3);
			tools.GetComponent<utils> ().enableAllImagesAndText (saveBackground);
			tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("saveBackground"));

			// show different buttons, skip button or resume game and resume tower
			if (flgCollisionWithGroundAtSave) {
				tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("skipButton")); 
				tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("resumeButton"));
			} else {
				tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("skipButton")); 
				tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("resumeButton"));
			}

			// Besides returning the price, this call refreshes tempStones, which the freeze loop
			// below iterates.
			int savePrice = GetSavePrice ();
			// prices
			if (clientWork.user.CoinsNum >= (uint)savePrice) {
				GameObject priceText = GameObject.Find ("stonesLeftPriceText");
				if (priceText != null) {
					priceText.GetComponent<Text> ().text = savePrice.ToString ();	
				}
				tools.GetComponent<utils> ().disableAllImagesAndText (GameObject.Find ("goToStoreButton"));
				tools.GetComponent<utils> ().disableAllImagesAndText (GameObject.Find ("youDontHaveCoinsImage"));
			} else {
				tools.GetComponent<utils> ().disableAllImagesAndText (GameObject.Find ("savePriceButton"));
				tools.GetComponent<utils> ().disableAllImagesAndText (GameObject.Find ("stonesLeftImage")); 
				tools.GetComponent<utils> ().disableAllImagesAndText (GameObject.Find ("stonesLeft0Text"));
				tools.GetComponent<utils> ().disableAllImagesAndText (GameObject.Find ("stonesLeftPriceText"));
				tools.GetComponent<utils> ().disableAllImagesAndText (GameObject.Find ("savePriceCoinsImage"));

				tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("youDontHaveCoinsImage"));
				tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("goToStoreButton"));
			}

			// hide stones menu
			if (stoneChooserPanel != null) { 
				stoneChooserPanel.GetComponent<stonesChooserScript>().ShowStonesScroll (false, 0);
			}

			tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("pauseButton"));

			removeCurrentStones ();
			// Kinematic bodies stop simulating, so the tower holds still while the popup is open.
			foreach (GameObject tower_stone in tempStones) {
				tower_stone.GetComponent<Rigidbody2D> ().isKinematic = true;
				tower_stone.GetComponent<stoneTransform> ().blockTouches = true;
			}

			GameObject[] rawstones = GameObject.FindGameObjectsWithTag("RawStone");
			foreach (GameObject rawstone in rawstones)
			{
				rawstone.GetComponent<stoneTransform> ().blockTouches = true;
				// disable rotation on the current stone
				for (i = 0; i < rawstone.transform.childCount; i++)
				{
					currentStone.transform.GetChild(i).GetComponent<stoneRotate> ().enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Closing the popup only becomes a game over when it was opened by a ground collision;
	/// otherwise play simply continues.
	/// </summary>
	public void SkipSaveButtonClick()
	{
		showSaveMenu = false;
		if (flgCollisionWithGroundAtSave) {
			flgCollisionWithGroundAtSave = false;
			ShowGameOverMenu ();
		}
	}

	public void resumeAfterSaveTowerClick()
	{
		// Ignored while the recording is being replayed.
		if (playbackRecord) {
			return;
		}
		tempStones = GameObject.FindGameObjectsWithTag ("Stone");
		// Also ignored while any stone is still fading out. This requires every tower stone to
		// carry a spriteFadeOut component.
		foreach(GameObject stone in tempStones){
			if (stone.GetComponent<spriteFadeOut> ().enabled)
				return;
		}

		foreach(GameObject stone in tempStones){
			stone.GetComponent<stoneTransform> ().blockTouches = true;
		}

		GameObject[] rawstones = GameObject.FindGameObjectsWithTag("RawStone");
		foreach (GameObject rawstone in rawstones)
		{
			rawstone.GetComponent<stoneTransform> ().blockTouches = false;
			// enable rotation on the current stone
			for (i = 0; i < rawstone.transform.childCount; i++)
			{
				currentStone.transform.GetChild(i).GetComponent<stoneRotate> ().enabled = true;
			}
		}
		// Returns to gameplay: clears the wait and menu flags, sets index -1, stops playback,
		// restores time, re-centres the camera on the tower, restores the HUD and offers a stone.
		DisableWaitToStop ();

		disableSaveAndGameOverMenuTriggers();
		setCurrentMenuIndex (-1);
		setPlaybackRecordDisabled ();
		unfreezePhysics ();
		refreshCameraPos ();

		utils.sDisableAllImagesAndText(GameObject.Find("saveBackground"));
		utils.sEnableAllImagesAndText(GameObject.Find("pauseButton"));
		utils.sEnableAllImagesAndText(GameObject.Find("coinsPanel"));
		utils.sEnableAllImagesAndText(GameObject.Find("stoneCountButton"));

		// new stone
		placeStone ();

	}

	/// <summary>
	/// Store back button: re-enables dragging and time, hides the store canvas and shows the
	/// chooser. buttonBackStoreClick then restores whichever menu lay under the store.
	/// </summary>
	public void CloseShop() { // press back button in shop
		// enable drag on stone
		GetComponent<stoneDrag>().enabled = true;
		unfreezePhysics();
		// hide shop menu
		GameObject shopMenu = GameObject.Find("canvasStore");
		if (shopMenu != null)
		{
			shopMenu.GetComponent<Canvas>().enabled = false;	
		}
		if (stoneChooserPanel != null) { 
			stoneChooserPanel.SetActive (true);
		}

		buttonBackStoreClick();
	}

	/// <summary>
	/// Escape handling in priority order: an open store closes; pause resumes; the save popup
	/// closes and skips (which may end the game); game over goes to the main menu. Otherwise a
	/// confirmation dialog opens with time frozen.
	/// </summary>
	private void CheckForBackButton()
	{
		if (!Input.GetKeyDown(KeyCode.Escape))
			return;

		GameObject shopMenu = GameObject.Find("canvasStore");
		if (shopMenu != null) {
			if (shopMenu.GetComponent<Canvas> ().enabled) {
				CloseShop(); // press back button in shop
				return;
			}
		}

		GameObject pauseMenu = GameObject.Find ("pauseBackground");
		// A menu counts as open either by its index or because its background image is visible.
		if ( (currentMenuIndex == 2) ||
			((pauseMenu != null) && pauseMenu.GetComponent<Image>().enabled))
		{
			utils.sEnableAllImagesAndText(GameObject.Find("pauseButton"));
			unfreezePhysics ();
			setCurrentMenuIndex (-1);
			utils.sDisableAllAndAnimations (pauseMenu);
			utils.sDisableAllImagesAndText(GameObject.Find("gameOverFogFromLowToHigh"));
			return;
		}

		GameObject saveMenu = GameObject.Find ("saveBackground");
		if ((currentMenuIndex == 3) ||
			((saveMenu != null) && saveMenu.GetComponent<Image>().enabled))
		{
			utils.sDisableAllImagesAndText(saveMenu);
			utils.sEnableAllImagesAndText(GameObject.Find("pauseButton"));
			// The save popup made the tower kinematic, so leaving it this way lets the stones
			// simulate again.
			makeAllStonesDynamic ();
			setPlaybackRecordDisabled ();
			setCurrentMenuIndex (-1);
			unfreezePhysics ();
			utils.sDisableAllImagesAndText(GameObject.Find("gameOverFogFromLowToHigh"));
			SkipSaveButtonClick ();
			return;
		}

		GameObject gameOverMenu = GameObject.Find ("gameOverBackground");
		if ((currentMenuIndex == 1) ||
			((gameOverMenu != null) && gameOverMenu.GetComponent<Image>().enabled))
		{
			Application.LoadLevel ("mainMenu");
			return;
		}

		// dialog box if user press back
		GameObject dialogBox = GameObject.Find("сanvasDialogBox");
		if (dialogBox != null) {
			// An already visible dialog is left alone.
			if (dialogBox.GetComponent<Canvas> ().enabled)
				return;
			dialogBox.GetComponent<Canvas> ().enabled = true;
			setCurrentMenuIndex (4);
			freezePhysics ();
			{
				GameObject dialogButton = utils.FindChildByName (dialogBox, "DialogBoxYesButton");
				if (dialogButton != null) {
					// Old listeners are removed first so reopening the dialog does not stack
					// duplicate handlers.
					dialogButton.GetComponent<Button> ().onClick.RemoveAllListeners ();
					dialogButton.GetComponent<Button> ().onClick.AddListener (delegate { ToMainMenu (); });
				}
				dialogButton = utils.FindChildByName (dialogBox, "DialogBoxNoButton");
				if (dialogButton != null) {
					dialogButton.GetComponent<Button> ().onClick.RemoveAllListeners ();
					dialogButton.GetComponent<Button> ().onClick.AddListener (delegate { ResumeGame ();});
				}
			}
		}
	}

	void ToMainMenu()
	{
		// Time.timeScale is global and survives scene loads, so it is restored before leaving.
		unfreezePhysics ();
		Application.LoadLevel ("mainMenu");
	}

	void ResumeGame()
	{
		setCurrentMenuIndex (-1);
		unfreezePhysics ();
		GameObject dialogBox = GameObject.Find("сanvasDialogBox");
		if (dialogBox != null) {
			dialogBox.GetComponent<Canvas> ().enabled = false;
		}
	}

	// Update is called once per frame
	void Update ()
    {
		// back button
		CheckForBackButton();

		// The order matters: the settle wait may place a stone before tempStones is refreshed for
		// recording and playback this frame.
		WaitToStopStonesUpdate();
		tempStones = GameObject.FindGameObjectsWithTag ("Stone");

		// Recording only runs during plain gameplay, one tick every recordTime seconds.
		if (!showGOMenu && !showSaveMenu && !playbackRecord) {
			// playback record if tower fell
			if (currentRecordTime > 0) {
				currentRecordTime -= Time.deltaTime;
			} else {
				currentRecordTime = recordTime;
				//record the last transforms of stones into our video
				bool bSleeping = true;
				bool bDynamic = true;
				// additional checks
				i = 0;
				while (i < tempStones.Length) {
					if (tempStones [i].GetComponent<Rigidbody2D> ().IsSleeping () == false && !tempStones [i].GetComponent<spriteFadeOut> ().enabled) {
						bSleeping = false;
						break;
					}
					i++;
				}
				i = 0;
				while (i < tempStones.Length) {
					if (!tempStones [i].GetComponent<Rigidbody2D> ().isKinematic && !tempStones [i].GetComponent<spriteFadeOut> ().enabled) {
						bDynamic = false;
						break;
					}
					i++;
				}

				if (bSleeping == false && bDynamic == false) {
					// Inner lists are matched to tempStones by position, so a change in stone
					// count restarts the recording.
					if (transformsRecord.Count != tempStones.Length) {
						transformsRecord.Clear ();
						recordIndex = -1;
						for (i = 0; i < tempStones.Length; i++) {
							transformsRecord.Add (new List<float> ());
						}
					}

					for (i = 0; i < transformsRecord.Count; i++) {
						transformsRecord [i].Add (tempStones [i].transform.position.x);
						transformsRecord [i].Add (tempStones [i].transform.position.y);
						transformsRecord [i].Add (tempStones [i].transform.rotation.eulerAngles.z);
					}
					// Each frame adds three floats. For example, after 4 ticks an inner list holds
					// 12 values, and (12-1)/3 = 3 is the newest frame.
					recordIndex = (transformsRecord [0].Count - 1) / 3;
				} else {
					transformsRecord.Clear ();
					recordIndex = -1;
				}
			}
		}
		// Every playbackTime seconds, each non-fading stone is set to frame recordIndex and put to
		// sleep with zero velocity, and recordIndex then steps back one frame.
		if (playbackRecord && recordIndex > -1) {
			if (currentPlaybackTime > 0) {
				currentPlaybackTime -= Time.deltaTime;
			} else {
				currentPlaybackTime = playbackTime;
				for (i = 0; i < tempStones.Length; i++) {
					// adjust size
					if (i >= transformsRecord.Count)
						break;
					if (tempStones [i].GetComponent<spriteFadeOut> ().enabled == false) {
						tempVec.Set (transformsRecord [i] [recordIndex * 3],
                        transformsRecord [i] [recordIndex * 3 + 1],
						            tempStones [i].transform.position.z);
						tempStones [i].transform.position = tempVec;
						tempStones [i].transform.rotation = Quaternion.Euler(0, 0, transformsRecord [i] [recordIndex * 3 + 2]);
						tempVec = Vector3.zero;
						tempStones [i].GetComponent<Rigidbody2D> ().velocity = tempVec;
						tempStones [i].GetComponent<Rigidbody2D> ().angularVelocity = 0f;
						tempStones [i].GetComponent<Rigidbody2D> ().Sleep ();
					}
				}
				if (transformsRecord.Count > 0) {
					// After frame 0 is applied, playback stops and the top stone starts fading
					// (unless it already is), with stoneCount decremented. The chained assignment
					// also sets towerReturned. recordIndex then drops to -1, which ends further
					// steps.
					if (recordIndex == 0) {
						playbackRecord = false;
						if (!tempStones [stoneCount - 1].GetComponent<spriteFadeOut> ().enabled) {
							stoneCount--;
							towerReturned = tempStones [stoneCount].GetComponent<spriteFadeOut> ().enabled = true;

						}
					}
					recordIndex--;
				}
			}
		}
		// While game over is shown, a new best tower size is stored and sent to the server.
		// Because maxTower is updated, it is sent only once per new record.
		if (showGOMenu) {
			if (tempStones.Length > clientWork.user.maxTower) {
				clientWork.user.maxTower = (ushort)tempStones.Length;
				GameObject.Find ("scripts").GetComponent<ClientWork> ().SendSetParams ((ushort)tempStones.Length, clientWork.user.GameFlags);
			}
		}
	}
		
	public void makeAllStonesDynamic()
	{
		GameObject[] stones = GameObject.FindGameObjectsWithTag ("Stone");
		for (i=0; i<stones.Length;i++)
		{
			stones [i].GetComponent<Rigidbody2D> ().isKinematic = false;
		}
	}

	/// <summary>
	/// Used after settling so placed stones stop simulating.
	/// </summary>
	public void makeAllStonesStatic()
	{
		GameObject[] stones = GameObject.FindGameObjectsWithTag ("Stone");
		for (i=0; i<stones.Length;i++)
		{
			stones [i].GetComponent<Rigidbody2D> ().isKinematic = true;
		}
	}

	/// <summary>
	/// Copies stored poses onto tower stones by index and freezes them; stones beyond
	/// stoneTransforms.Count are left untouched. With a recording available, playback starts and
	/// fades the top stone when it finishes; otherwise the top stone fades at once.
	/// </summary>
	public void restoreTower()
	{
		GameObject[] stones = GameObject.FindGameObjectsWithTag ("Stone");
		for(i=0;i<stones.Length;i++)
		{
			if (i < stoneTransforms.Count) {
				stones [i].transform.position = stoneTransforms [i].position;
				stones [i].transform.rotation = stoneTransforms [i].rotation;
				stones [i].transform.localScale = stoneTransforms [i].localScale;
				stones [i].GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
				stones [i].GetComponent<Rigidbody2D> ().angularVelocity = 0f;
				stones [i].GetComponent<Rigidbody2D> ().Sleep ();
				stones [i].GetComponent<Rigidbody2D> ().isKinematic = true;
			}
		}
		if (stoneCount > 0 && transformsRecord.Count > 0 && recordIndex >= 0) {
			playbackRecord = true;
		} else {
			towerReturned = true;
			playbackRecord = false;
			playFadeOutAnimation ();
		}
	}

	public void disableSaveAndGameOverMenuTriggers()
	{
		showGift = showSaveMenu = showGOMenu = false;
	}

	/// <summary>
	/// Stops every stone and sets the camera's maxHeight to the highest stone y (never below 0,
	/// since it starts at 0). It follows stones[stoneCount-1] and moves stoneBeginner to the
	/// camera's x and z at that height.
	/// </summary>
	public void refreshCameraPos()
	{
		SmoothCamera2D cam = cameraMain.GetComponent<SmoothCamera2D>();
		GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
		Vector3 tempPosition = cameraMain.transform.position;
		cam.maxHeight = 0;
		for (i = 0; i < stones.Length; i++) {
			if(cam.maxHeight < stones[i].transform.position.y) { cam.maxHeight = stones[i].transform.position.y; }
			stones[i].GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			stones[i].GetComponent<Rigidbody2D>().angularVelocity = 0f;
			stones[i].GetComponent<Rigidbody2D>().Sleep();
		}
		// trying to workaround fight with stone at side
		if (stoneCount > 0) {
			cam.objToFollow = lastStone = stones[stoneCount-1];
		}

		tempPosition.y = cam.maxHeight;
		cam.position = Vector3.zero;
		cam.stoneBeginner.transform.position = tempPosition;
	}

	/// <summary>
	/// Example: with towerReturned set and stoneCount 5, stoneCount becomes 4 and stones[4] starts
	/// fading, with its transform script disabled.
	/// </summary>
	public void playFadeOutAnimation()
	{
		if (stoneCount > 0) {
			GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
			// remove one hanging stone
			if (towerReturned) {
				stoneCount--;
				stones [stoneCount].GetComponent<spriteFadeOut> ().enabled = true;
				stones [stoneCount].GetComponent<stoneTransform>().enabled = false;
			}
		}
	}

	/// <summary>
	/// Refreshes the price label for the current stoneCount; a count of 0 falls back to a fresh tag
	/// count. If the save popup is open and no stones remain, it closes the popup and offers a new
	/// stone.
	/// </summary>
	public void EndFadeOutStone()
	{
		GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
		 int savePrice = GetSavePrice (stoneCount);
		GameObject priceText = GameObject.Find ("stonesLeftPriceText");
		if (priceText != null) {
			priceText.GetComponent<Text> ().text = savePrice.ToString ();	
		}
		if (currentMenuIndex == 3)
		{
			if (stoneCount < 1 || stones == null || stones.Length<1) {
				utils.sEnableAllImagesAndText (GameObject.Find ("pauseButton"));
				setCurrentMenuIndex (-1);
				unfreezePhysics ();
				showSaveMenu = false;
				flgCollisionWithGroundAtSave = false;
				placeStone ();
			}
		}
	}
	public void removeParentFromCurrentStone()
	{
	}
    public void removeCurrentStones()
    {
    }
    public void blockTouchesOnCurrentStone()
    {
		GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
		for (i=0; i<stones.Length;i++)
		{
			// Only visible tower stones are changed.
			if(stones[i].GetComponent<SpriteRenderer>().enabled == true)
				stones[i].GetComponent<stoneTransform>().blockTouches = true;
		}
    }
    public void unblockTouchesOnCurrentStone()
    {
		GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
		for (i=0; i<stones.Length;i++)
		{
			if(stones[i].GetComponent<SpriteRenderer>().enabled == true)
				stones[i].GetComponent<stoneTransform>().blockTouches = false;
		}
    }
	public void resumeLevelClick()
	{
		// Ignored during playback. Otherwise it restores the HUD and offers a stone, which may be
		// an existing raw stone.
		if (playbackRecord) {
			return;
		}
        GameObject.Find("coinsPanel").GetComponent<Image>().enabled = GameObject.Find("pauseButton").GetComponent<Image>().enabled = GameObject.Find("pauseImage").GetComponent<Image>().enabled = GameObject.Find("stoneCountButton").GetComponent<Image>().enabled = GameObject.Find("stoneCountText").GetComponent<Text>().enabled = GameObject.Find("coinsText").GetComponent<Text>().enabled = GameObject.Find("coinImage").GetComponent<Image>().enabled = GameObject.Find("plusImage").GetComponent<Image>().enabled = GameObject.Find("plusButton").GetComponent<Image>().enabled = true;
		placeStone();
	}

	public void sendNumberOfStones()
	{
	}

	public void showSinglePlayerUI()
	{
        // Same HUD restore as resumeLevelClick, but uses the coinsText field instead of a lookup.
        GameObject.Find("coinsPanel").GetComponent<Image>().enabled = GameObject.Find("pauseButton").GetComponent<Image>().enabled = GameObject.Find("pauseImage").GetComponent<Image>().enabled = GameObject.Find("stoneCountButton").GetComponent<Image>().enabled = GameObject.Find("stoneCountText").GetComponent<Text>().enabled = coinsText.GetComponent<Text>().enabled = GameObject.Find("coinImage").GetComponent<Image>().enabled = GameObject.Find("plusImage").GetComponent<Image>().enabled = GameObject.Find("plusButton").GetComponent<Image>().enabled = true;
	}

	public void zeroAnchorPos(GameObject gObject)
	{
		// The Animator is disabled first so it does not overwrite the anchored position on the
		// next frame.
		gObject.GetComponent<Animator>().enabled=false;
		Vector2 tempVec = gObject.GetComponent<RectTransform> ().anchoredPosition;
		tempVec.x = tempVec.y = 0;
		gObject.GetComponent<RectTransform>().anchoredPosition = tempVec;
	}

	/// <summary>
	/// Pays for a save. Too few coins shows the store prompt. If the server is not ready or the
	/// tower is empty, nothing happens. When the credit deduction is sent, the resume button
	/// replaces skip, the ground flag is cleared so skipping no longer ends the game, and the tower
	/// is restored.
	/// </summary>
	public void removeLastStoneButtonClick()
	{
		int removePrice = GetSavePrice ();
		ClientWork client = GameObject.Find ("scripts").GetComponent<ClientWork> ();
		if (clientWork.user.CoinsNum < removePrice || removePrice < 100)
		{
			tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("savePriceButton"));
			tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("stonesLeftImage")); 
			tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("stonesLeft0Text"));
			tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("stonesLeftPriceText"));
			tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("savePriceCoinsImage"));

			tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("youDontHaveCoinsImage"));
			tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("goToStoreButton"));
		}
		else if ((!client.IsReadyToWorkWithServer()) || 
			(stoneCount<=0))
		{
			// server not ready or nothing to restore
		}
		else if (client.SendSubCreditsToSaveTower ((uint)removePrice))
		{
			tools.GetComponent<utils>().disableAllImagesAndText(GameObject.Find("skipButton"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("resumeButton"));
			// With one stone or fewer, restoring removes the last one, so the popup background is
			// hidden now.
			if (stoneCount <= 1) {
				utils.sDisableAllImagesAndText (GameObject.Find ("saveBackground"));
			}
			flgCollisionWithGroundAtSave = false;
			restoreTower();
		}
	}

	/// <summary>
	/// Opens the store overlay only if ClientWork exists, prepareToShowShop agrees and the store
	/// canvas is found; otherwise it returns false without changing the UI. On success it hides
	/// overlays, blocks dragging, freezes time and hides the chooser. CloseShop reverses these
	/// steps.
	/// </summary>
	private bool showShop() {
		ClientWork client = GameObject.Find ("scripts").GetComponent<ClientWork> ();
		if (client == null)
			return false;
		if (!client.prepareToShowShop ())
			return false;

		// hide game over menu full of buttons
		GameObject shopMenu = GameObject.Find ("canvasStore");
		if (shopMenu == null)
			return false;
		utils.sDisableAllImagesAndText(GameObject.Find("pauseButton"));
		utils.sDisableAllImagesAndText(GameObject.Find("pauseBackground"));
		utils.sDisableAllImagesAndText(GameObject.Find("gameOverBackground"));
		utils.sDisableAllImagesAndText(GameObject.Find("gameOverFogFromLowToHigh"));

		// disable touch events
		GetComponent<stoneDrag>().enabled = false;
		// freeze physics
		freezePhysics ();
		// show popup store
		shopMenu.GetComponent<Canvas>().enabled = true;
		if (stoneChooserPanel != null) { 
			stoneChooserPanel.SetActive (false);
		}
		return true;
	}

	public void showShopCoinsPanel()
	{
		showShop ();
	}

	public void saveTowerShopButtonClick()
	{
		if (showShop ()) {
			// Keeping index 3 makes buttonBackStoreClick reopen the save popup when the store
			// closes.
			setCurrentMenuIndex (3);
			utils.sDisableAllImagesAndText(GameObject.Find("saveBackground"));
		}
	}
		

	public void coinGift()
	{
		gift = 5;
	}

    public void destroyAllStones()
    {
        GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
        for (i = 0; i < stones.Length; i++)
        {
            // Destroy is deferred to the end of the frame, so the stones still show up in tag
            // queries until then.
            Destroy(stones[i]);
        }
    }

    public void resetAll()
    {
        // reset camera to its initial position
        Vector3 tempPosition = cameraMain.transform.position;
        // Puts the camera back at its starting height and world position, then clears flags and
        // the counters.
        tempPosition.y = cameraMain.GetComponent<SmoothCamera2D>().beginHeight;
        cameraMain.transform.position = tempPosition;
        cameraMain.GetComponent<SmoothCamera2D>().position.Set(0, 0, 0);
        cameraMain.GetComponent<SmoothCamera2D>().stoneBeginner.position = cameraMain.GetComponent<SmoothCamera2D>().position;
        // world position
        cameraMain.GetComponent<SmoothCamera2D>().moveObjects();
        // allow world dragging
        GetComponent<stoneDrag>().enabled = true;
        dragOn = showSaveMenu = showGOMenu = false;
        lastStone = firstStone = null;

        GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
        for (i = 0; i < stones.Length; i++)
        {
            stones[i].GetComponent<stoneTransform>().blockTouches = true;
            stones[i].GetComponent<stoneTransform>().firstTouch = false;
        }
        // Chained assignment zeroes both maxHeight and stoneCount, and the label then shows "0".
        cameraMain.GetComponent<SmoothCamera2D>().maxHeight = stoneCount = 0;
        GameObject.Find("stoneCountText").GetComponent<Text>().text = stoneCount + string.Empty;
    }

	public void unfreezePhysics()
	{
		Time.timeScale = 1;
	}

	public void freezePhysics()
	{
		// Zero time scale stops physics and makes Time.deltaTime zero, which also pauses the
		// record, playback and settle timers.
		Time.timeScale = 0;
	}

    public void enableGameplay()
    {
		dragOn = true;
		GetComponent<stoneDrag>().enabled = true;
        GameObject[] stones = GameObject.FindGameObjectsWithTag("Stone");
        foreach (GameObject stone in stones)
        {
            stone.GetComponent<stoneTransform>().enabled = true;
			for(i=0;i<stone.transform.childCount;i++)
			{
				stone.transform.GetChild(i).GetComponent<stoneRotate>().enabled = true;
			}
        }
    }

    public void disableGameplay()
    {
		dragOn = false;
		GetComponent<stoneDrag> ().enabled = false;
		GameObject[] stones = GameObject.FindGameObjectsWithTag ("Stone");
		foreach (GameObject stone in stones) {
			stone.GetComponent<stoneTransform> ().enabled = false;
			for (i = 0; i < stone.transform.childCount; i++) {
				stone.transform.GetChild (i).GetComponent<stoneRotate> ().enabled = false;
			}
		}
    }

	/// <summary>
	/// Restores the UI that lay under the store, chosen by currentMenuIndex. Index 4 restores
	/// nothing, and any index not listed counts as gameplay.
	/// </summary>
	public void buttonBackStoreClick()
	{
		if (currentMenuIndex == 0) {
			tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("stoneTowerLogoImage"));
			tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("statsMMButton"));
			tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("storeMMButton"));
			tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("soundMMButton"));
			tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("singleModeButton"));
			tools.GetComponent<utils> ().enableAllImagesAndText (GameObject.Find ("versusModeButton"));
		} else if (currentMenuIndex == 1) {
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneCountButton"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("coinsPanel"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("gameOverFogFromLowToHigh"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("gameOverBackground"));
		} else if (currentMenuIndex == 2) {
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("pauseBackground"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneCountButton"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("coinsPanel"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("gameOverFogFromLowToHigh"));
		} else if (currentMenuIndex == 3) {
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneCountButton"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("coinsPanel"));
			// showed as popup
			showSaveMenu = false;
			showGOMenu = false;
			ShowSaveMenu(flgCollisionWithGroundAtSave);
		} else if (currentMenuIndex == 4) { // dialog box
		} else {
			// gameplay
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("pauseButton"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("stoneCountButton"));
			tools.GetComponent<utils>().enableAllImagesAndText(GameObject.Find("coinsPanel"));
			enableCurrentStoneTransforms();
			unfreezePhysics();
		}
	}

	public void setCurrentMenuIndex(int number)
	{
		currentMenuIndex = number;
	}

	public void disableCurrentStoneTransforms()
	{
		// Does nothing when no stone is being placed; the same holds for
		// enableCurrentStoneTransforms.
		if (currentStone == null)
			return;
		currentStone.GetComponent<stoneTransform>().enabled = false;
		for(int child=0;child<currentStone.transform.childCount;child++)
		{
			currentStone.transform.GetChild(child).GetComponent<stoneRotate>().enabled = false;
		}
	}

	public void enableCurrentStoneTransforms()
	{
		if (currentStone == null)
			return;
		currentStone.GetComponent<stoneTransform>().enabled = true;
		for(int child=0;child<currentStone.transform.childCount;child++)
		{
			currentStone.transform.GetChild(child).GetComponent<stoneRotate>().enabled = true;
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

	public void SetDefaultScale(RectTransform rectTransform) {
		rectTransform.localScale = new Vector3(1f, 1f, 1f);
	}

	public void DeleteSfx(){
	}
}
