/*
 * Drives the main menu as one state machine. Button handlers and social-network callbacks request
 * a state, SetMainMenuState shows and hides the matching panels and canvases, and Update polls the
 * shared ClientWork component each frame to move waiting states forward as the server connection
 * changes. Awake finds or creates the shared scripts, sound and music objects. Start then
 * localizes the canvases, reads ClientWork and MyVKLibrary from that scripts object and picks the
 * first state, so Awake must run before Start. Sign-in goes through guest mode, Google Play Games
 * or VK, and each path fills clientWork.user's social fields before waiting for ClientWork to be
 * ready to connect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames;

public class mainMenuScript : MonoBehaviour
{
	/// <summary>
	/// States of the menu. Update acts only on the checking, connecting, waiting and loading
	/// states, while the SHOW_ states wait until a button or the back key changes them.
	/// </summary>
	private enum MainMenuState
	{
		NOTHING_STATE = 0,
		CHECK_FOR_INTERNET_CONNECTION,
		CONNECTING_TO_SERVER,
		WAIT_TO_READY_TO_CONNECT,
		WAIT_FOR_VK_AUTH,
		WAIT_FOR_GET_VK_PARAMS,
		WAIT_FOR_GOOGLE_PLUS_AUTH,
		GET_WHEEL_WINS_LIST_FROM_SERVER,
		SHOW_WHEEL_OF_FORTUNE,
		SHOW_USER_ENTER_MODE_CHOOSE,
		SHOW_USER_GAME_MODE_CHOOSE,
		CHECK_FOR_INTERNET_DISCONNECTION,
		WAIT_FOR_GET_RATING_TABLE,
		SHOW_RATING_TABLE,
		SHOW_NEED_TO_UPDATE,
	}
	
	/// <summary>
	/// Prefabs instantiated in Awake, each only when no scene object with the matching name exists
	/// yet.
	/// </summary>
	public GameObject scriptsPrefab;
	public GameObject sfxPrefab;
	public GameObject musicPrefab;
	/// <summary>
	/// Object named scripts that holds ClientWork and MyVKLibrary. It is set in Awake and read in
	/// Start.
	/// </summary>
	private GameObject scripts;
	private ClientWork clientWork;
	private MyVKLibrary vkLib;
	/// <summary>
	/// Static, so Google Play Games is activated only on the first Start in the process and not on
	/// later Start calls of any instance.
	/// </summary>
	static bool flgFirstShow = true;
	/// <summary>
	/// Starts at NOTHING_STATE, so the first SetMainMenuState call never returns early on the
	/// equal-state check.
	/// </summary>
	MainMenuState state_ = MainMenuState.NOTHING_STATE;
	
	/// <summary>
	/// When focus is lost, an open connection is dropped and the menu waits until ClientWork can
	/// connect again, after which Update reconnects. While the wheel is shown, nothing happens.
	/// </summary>
	void OnApplicationFocus(bool focused)
	{
        if (!focused)
        {
			if (state_ == MainMenuState.SHOW_WHEEL_OF_FORTUNE)
				return;
		
            if (clientWork.IsConnectedToServer())
            {
                clientWork.StartReconnectToServer(ClientWork.ClientWorkState.READY_TO_CONNECT_WITH_SERVER);
                SetMainMenuState(MainMenuState.WAIT_TO_READY_TO_CONNECT);
            }
        }
	}

	void Awake()
	{
		// Reuses an existing object named scripts and instantiates the prefab only when none
		// exists. The clone is renamed so that later GameObject.Find("scripts") calls match it,
		// since Unity names clones with a "(Clone)" suffix.
		scripts = GameObject.Find("scripts");
		if ((scripts == null) && (scriptsPrefab != null))
		{
			scripts = Instantiate(scriptsPrefab) as GameObject;
			if (scripts != null)
			{
				scripts.name = "scripts";
			}
		}
		// Same find-or-create rule for the sound-effects object. A newly created one takes the
		// saved volume from stats.data.
		if (GameObject.Find("sfx") == null && sfxPrefab != null) {
			GameObject obj = Instantiate (sfxPrefab) as GameObject;
			if (obj != null) {
				obj.name = "sfx";
			}
			AudioSource source = obj.GetComponent<AudioSource> ();
			source.volume = stats.data.volume;
		}
		// Same find-or-create rule for the music object, which Start then uses to pick a clip.
		GameObject musicGameObject = GameObject.Find ("music");
		if (musicGameObject == null && musicPrefab != null) {
			musicGameObject = Instantiate (musicPrefab) as GameObject;
			if (musicGameObject != null) {
				musicGameObject.name = "music";
			}
		}
	}

	void Start ()
	{
		// Each canvas is looked up by name and passed to the localization helper. Most of these
		// names are looked up again elsewhere in this class.
		GameObject canvas = GameObject.Find("canvas");
		localizationScript.LocalizeGameObject(canvas);
		GameObject canvas1 = GameObject.Find("canvasStore");
		localizationScript.LocalizeGameObject(canvas1);
		GameObject canvas2 = GameObject.Find("canvasUserProfile");
		localizationScript.LocalizeGameObject(canvas2);
		GameObject canvas3 = GameObject.Find("canvasRatingTable");
		localizationScript.LocalizeGameObject(canvas3);
		GameObject canvas4 = GameObject.Find("сanvasDialogBox");
		localizationScript.LocalizeGameObject(canvas4);

		GameObject musicGameObject = GameObject.Find ("music");
		// These components come from the scripts object found or created in Awake. Every later
		// method relies on clientWork and vkLib being set here.
		clientWork = scripts.GetComponent<ClientWork>();
		vkLib = scripts.GetComponent<MyVKLibrary>();

		utils.sSetAudioVolume (stats.data.volume);

		if (musicGameObject != null) {
			// Random.Range with int arguments excludes the upper bound, so with three mainMenu
			// clips the index is 0, 1 or 2.
			musicGameObject.GetComponent<AudioSource>().clip = musicGameObject.GetComponent<music>().mainMenu[Random.Range(0, musicGameObject.GetComponent<music>().mainMenu.Length)];
			musicGameObject.GetComponent<AudioSource>().Play ();
		}

		if (flgFirstShow)
		{
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
			GooglePlayGames.PlayGamesPlatform.Activate();
			flgFirstShow = false;
		}

		// An existing connection skips sign-in and shows the game mode choice directly. A required
		// update takes the update screen. Otherwise the menu starts the connection check, which
		// Update then advances.
		if (clientWork.IsConnectedToServer())
			SetMainMenuState(MainMenuState.SHOW_USER_GAME_MODE_CHOOSE);
		else if (clientWork.NeedToUpdateNow())
			SetMainMenuState(MainMenuState.SHOW_NEED_TO_UPDATE);
		else
			SetMainMenuState(MainMenuState.CHECK_FOR_INTERNET_CONNECTION);
	}

	/// <summary>
	/// Guest sign-in, which has no state guard, unlike the Google and VK entry points. Coins are
	/// zeroed, an open connection is dropped and the social fields are cleared to the none type;
	/// Update reconnects once ClientWork reports it is ready.
	/// </summary>
	public void StartGuestMode()
	{
		clientWork.user.CoinsNum = 0;
		if (clientWork.IsConnectedToServer())
		{
            clientWork.StartReconnectToServer(ClientWork.ClientWorkState.READY_TO_CONNECT_WITH_SERVER);
		}
        clientWork.user.socialNetType = (int)ScoialNetID.SCOIAL_NET_ID_NONE;
		clientWork.user.socialNetURL = string.Empty;
		clientWork.user.socialNetPictureURL = string.Empty;
		clientWork.user.socialNetPictureTexture = null;
		SetMainMenuState(MainMenuState.WAIT_TO_READY_TO_CONNECT);
	}

	/// <summary>
	/// Accepted only from the sign-in choice, the game mode choice or the rating table, so a tap
	/// during a sign-in or connection in progress is ignored.
	/// </summary>
	public void StartGooglePlusMode()
	{
		if ((state_ != MainMenuState.SHOW_USER_ENTER_MODE_CHOOSE) &&
			(state_ != MainMenuState.SHOW_USER_GAME_MODE_CHOOSE) &&
			(state_ != MainMenuState.SHOW_RATING_TABLE))
			return;
		
        clientWork.user.CoinsNum = 0;
		if (clientWork.IsConnectedToServer())
		{
            clientWork.StartReconnectToServer(ClientWork.ClientWorkState.READY_TO_CONNECT_WITH_SERVER);
		}
        AuthGooglePlus();
	}

	/// <summary>
	/// Shows the Google connecting message first, then asks Unity's Social API to authenticate. The
	/// callback runs later and chooses between waiting to connect and returning to the sign-in
	/// choice.
	/// </summary>
	void AuthGooglePlus()
	{
		SetMainMenuState(MainMenuState.WAIT_FOR_GOOGLE_PLUS_AUTH);

		Social.localUser.Authenticate((bool success) => {
			if (success) 
		   {

				clientWork.user.socialNetType = (int)ScoialNetID.SCOIAL_NET_ID_GOOGLE_PLUS;
				clientWork.user.socialNetName = Social.localUser.userName;
				clientWork.user.socialNetURL = Social.localUser.id;

				clientWork.user.socialNetPictureTexture = null;
				clientWork.user.socialNetPictureURL = GooglePlayGames.PlayGamesPlatform.Instance.GetUserImageUrl();
				// Image URLs shorter than seven characters count as absent: a five-character value
				// becomes null, and no picture download is started.
				if (clientWork.user.socialNetPictureURL.Length < 7)
					clientWork.user.socialNetPictureURL = null;
				if (clientWork.user.socialNetPictureURL != null)
					StartCoroutine(clientWork.user.StartLoadSocialPictureTexture(clientWork.user.socialNetPictureURL));
				SetMainMenuState(MainMenuState.WAIT_TO_READY_TO_CONNECT);
           }
           else
           {
				SetMainMenuState(MainMenuState.SHOW_USER_ENTER_MODE_CHOOSE);
           }
        });
        
	}

	public void StartVKMode()
	{
		// Same state guard as StartGooglePlusMode.
		if ((state_ != MainMenuState.SHOW_USER_ENTER_MODE_CHOOSE) &&
			(state_ != MainMenuState.SHOW_USER_GAME_MODE_CHOOSE) &&
			(state_ != MainMenuState.SHOW_RATING_TABLE))
			return;

        clientWork.user.CoinsNum = 0;
        if (clientWork.IsConnectedToServer())
		{
            clientWork.StartReconnectToServer(ClientWork.ClientWorkState.READY_TO_CONNECT_WITH_SERVER);
		}
        
		// The first two arguments name the receiver and the method LoginToVKResult, so they must
		// stay in step with those names. A false return means the login did not start, and the
		// sign-in choice is shown again.
		if (vkLib.StartLogin("mainMenuScript", "LoginToVKResult", "nohttps|wall|friends|notify"))
		{
			SetMainMenuState(MainMenuState.WAIT_FOR_VK_AUTH);
		}
		else
			SetMainMenuState(MainMenuState.SHOW_USER_ENTER_MODE_CHOOSE);
	}

	/// <summary>
	/// Callback from StartLogin; results arriving in any other state are dropped. A non-empty user
	/// id is stored and the profile fields are requested next, while a null or empty id sends the
	/// user back to the sign-in choice.
	/// </summary>
	public void LoginToVKResult(string userID)
	{
		if (state_ != MainMenuState.WAIT_FOR_VK_AUTH)
			return;
		
		if ((userID != null) && (userID != string.Empty))
		{
			clientWork.user.socialNetType = (int)ScoialNetID.SCOIAL_NET_ID_VK;
			clientWork.user.socialNetURL = userID;
			SetMainMenuState(MainMenuState.WAIT_FOR_GET_VK_PARAMS);
			SendGetParamsFromVK();
		}
		else
		{
			SetMainMenuState(MainMenuState.SHOW_USER_ENTER_MODE_CHOOSE);
		}
	}

	/// <summary>
	/// Returns false without sending a request when VK reports no login. Otherwise it returns what
	/// StartGetUserParams reports, and the reply goes to GetParamsFromVKResult.
	/// </summary>
	bool SendGetParamsFromVK()
	{
		if (!vkLib.IsLoggedIn())
			return false;
		
		return vkLib.StartGetUserParams("mainMenuScript", "GetParamsFromVKResult", "id, first_name, last_name, photo_100");
	}

	/// <summary>
	/// Parses a reply expected to be an object whose response key holds a list with the user first.
	/// The id cast requires a long; a missing key, an empty list, another value type or unparsable
	/// text throws, and the catch returns to the sign-in choice.
	/// </summary>
	public void GetParamsFromVKResult(string userParams)
	{
		if (state_ != MainMenuState.WAIT_FOR_GET_VK_PARAMS)
			return;
		
		try {

			var vkUserObj = MiniJSON2.Json.Deserialize(userParams) as Dictionary<string, object>;
			var vkUserResp = (List<object>)vkUserObj["response"];
			var vkUser = vkUserResp[0] as Dictionary<string, object>;
			
			long vkUserID = (long)vkUser["id"];
			// Optional fields default to empty, so with neither name present, socialNetName
			// becomes a single space.
			string firstName = string.Empty;
			string lastName = string.Empty;
			string vkPictureURL = string.Empty;

			if (vkUser.ContainsKey("first_name"))
				firstName = ((string)vkUser["first_name"]);

			if (vkUser.ContainsKey("last_name"))
				lastName = ((string)vkUser["last_name"]);
			
			if (vkUser.ContainsKey("photo_100"))
				vkPictureURL = ((string)vkUser["photo_100"]);

			clientWork.user.socialNetType = (int)ScoialNetID.SCOIAL_NET_ID_VK;
			clientWork.user.socialNetURL = vkUserID.ToString();
			clientWork.user.socialNetName = firstName + " " + lastName;
			clientWork.user.socialNetPictureURL = vkPictureURL;
			// The picture loads in a coroutine on this component while the state moves on at once.
			StartCoroutine(clientWork.user.StartLoadSocialPictureTexture(vkPictureURL));
			
			SetMainMenuState(MainMenuState.WAIT_TO_READY_TO_CONNECT);

		} catch(System.Exception ex) {
			
			Debug.Log("Get VK params error:" + ex.Message);
			SetMainMenuState(MainMenuState.SHOW_USER_ENTER_MODE_CHOOSE);
			
		}
	}

	/// <summary>
	/// Clears every social field and the coin count, drops the connection and moves to newState.
	/// With CHECK_FOR_INTERNET_DISCONNECTION, Update then waits for the connection to close before
	/// showing the sign-in choice.
	/// </summary>
	void StartDisconnectFromServer(MainMenuState newState)
	{
		clientWork.user.socialNetType = (int)ScoialNetID.SCOIAL_NET_ID_NONE;
		clientWork.user.socialNetURL = string.Empty;
		clientWork.user.socialNetName = string.Empty;
		clientWork.user.socialNetPictureURL = string.Empty;
		clientWork.user.socialNetPictureTexture = null;

		clientWork.user.CoinsNum = 0;

		clientWork.StartReconnectToServer(ClientWork.ClientWorkState.READY_TO_CONNECT_WITH_SERVER);
		SetMainMenuState(newState);
	}

	/// <summary>
	/// Acts only when the user is signed in through VK. The none type is written to stats.data and
	/// saved before disconnecting.
	/// </summary>
	public void ExitFromVK()
	{
		if (clientWork.user.socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_VK)
		{
			vkLib.LogOut();
			clientWork.user.socialNetType = (int)ScoialNetID.SCOIAL_NET_ID_NONE;
			stats.data.socialNetType = clientWork.user.socialNetType;
			stats.data.Save();
			StartDisconnectFromServer(MainMenuState.CHECK_FOR_INTERNET_DISCONNECTION);
		}
	}

	/// <summary>
	/// Mirrors ExitFromVK for Google. Saving the none type matters here because the connection
	/// check in Update reads stats.data.socialNetType to decide whether to start Google
	/// authentication on its own.
	/// </summary>
	public void ExitFromGooglePlus()
	{
		if (clientWork.user.socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_GOOGLE_PLUS)
		{
			GooglePlayGames.PlayGamesPlatform gpgs = (GooglePlayGames.PlayGamesPlatform)UnityEngine.Social.Active;
			if (gpgs != null) 
			{
				gpgs.SignOut();
			}
			clientWork.user.socialNetType = (int)ScoialNetID.SCOIAL_NET_ID_NONE;
			stats.data.socialNetType = clientWork.user.socialNetType;
			stats.data.Save();
			StartDisconnectFromServer(MainMenuState.CHECK_FOR_INTERNET_DISCONNECTION);
		}
	}

	/// <summary>
	/// Requests the rating table only when ClientWork is ready. The sort order comes from the
	/// rating canvas, and the third argument is 9 for a signed-in user and 12 for a guest. The
	/// state changes only if the request was sent, and Update shows the table once ClientWork is
	/// ready again.
	/// </summary>
	public void RatingButtonClick()
	{
		if (!clientWork.IsReadyToWorkWithServer())
			return;

		GameObject canvasRatingTable = GameObject.Find("canvasRatingTable");
		if (canvasRatingTable == null)
			return;
		
		Packet.eTypeOrder typeOrder = canvasRatingTable.GetComponent<RatingTableScript>().typeOrder_;
		
		byte SortAllByte = 9;
		if (clientWork.user.socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_NONE)
			SortAllByte = 12;

		if (!clientWork.SendGetRatingTable(typeOrder, 0, SortAllByte))
			return;
		
		SetMainMenuState(MainMenuState.WAIT_FOR_GET_RATING_TABLE);

	}

	/// <summary>
	/// Applies a state change. A repeated state is ignored, leaving the wheel hides it first, and
	/// each case sets the visible canvases and panels before state_ is stored at the end.
	/// </summary>
	void SetMainMenuState(MainMenuState state)
	{
		if (state_ == state)
			return;

		if (state_ == MainMenuState.SHOW_WHEEL_OF_FORTUNE)
			ShowWheelOfFortune(false);
		
		switch (state) {
			
		// All waiting states share one screen: the logo and an animated status text, with every
		// menu panel and overlay canvas hidden.
		case MainMenuState.CHECK_FOR_INTERNET_CONNECTION:
		case MainMenuState.CONNECTING_TO_SERVER:
		case MainMenuState.WAIT_TO_READY_TO_CONNECT:
		case MainMenuState.WAIT_FOR_VK_AUTH:
		case MainMenuState.WAIT_FOR_GET_VK_PARAMS:
		case MainMenuState.WAIT_FOR_GOOGLE_PLUS_AUTH:
		case MainMenuState.GET_WHEEL_WINS_LIST_FROM_SERVER:
		case MainMenuState.CHECK_FOR_INTERNET_DISCONNECTION:
		case MainMenuState.WAIT_FOR_GET_RATING_TABLE:
			{
				GameObject checkInternetConnectionText = GameObject.Find("checkInternetConnectionText");
				if (checkInternetConnectionText != null)
				{
					// The status text is picked by state. For example, WAIT_FOR_VK_AUTH shows the
					// localized "Connecting to " followed by VK, and the check and wait states
					// fall through to the connection-check text.
					if (state == MainMenuState.WAIT_FOR_GOOGLE_PLUS_AUTH)
						checkInternetConnectionText.GetComponent<Text>().text = localizationScript.LocalizeString("Connecting to ") + "Google Play";
					else if (state == MainMenuState.WAIT_FOR_VK_AUTH)
						checkInternetConnectionText.GetComponent<Text>().text = localizationScript.LocalizeString("Connecting to ") + "VK";
					else if ((state == MainMenuState.WAIT_FOR_GET_RATING_TABLE) ||
							 (state == MainMenuState.WAIT_FOR_GET_VK_PARAMS) ||
							 (state == MainMenuState.GET_WHEEL_WINS_LIST_FROM_SERVER))
					{
						checkInternetConnectionText.GetComponent<Text>().text = localizationScript.LocalizeString("Loading...");
					}
					else if (state == MainMenuState.CONNECTING_TO_SERVER)
					{
						checkInternetConnectionText.GetComponent<Text>().text = localizationScript.LocalizeString("Connecting to server");
					}
					else
					{
						checkInternetConnectionText.GetComponent<Text>().text = localizationScript.LocalizeString("Checking the Internet connection");
					}
				}
				GameObject canvasUserProfile = GameObject.Find("canvasUserProfile");
				if (canvasUserProfile != null)
				{
					canvasUserProfile.GetComponent<Canvas>().enabled = false;
				}
				GameObject canvasRatingTable = GameObject.Find("canvasRatingTable");
				if (canvasRatingTable != null)
				{
					canvasRatingTable.GetComponent<Canvas>().enabled = false;
				}
				utils.sDisableAllImagesAndText(GameObject.Find("singleOnlinePanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("settingsPanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("enterChoosePanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("mainMenuShadow"));
				utils.sEnableAllImagesAndText(GameObject.Find("stoneTowerLogoImage"));
				utils.sEnableAllAndPlayAnimations(checkInternetConnectionText);
			}
			break;

		// Showing the sign-in choice always drops a live connection and zeroes the coins. Only the
		// logo and the enter-choose panel are then shown.
		case MainMenuState.SHOW_USER_ENTER_MODE_CHOOSE:
			{
		        if (clientWork.IsConnectedToServer())
				{
					clientWork.user.CoinsNum = 0;
		            clientWork.StartReconnectToServer(ClientWork.ClientWorkState.READY_TO_CONNECT_WITH_SERVER);
				}

				GameObject canvasUserProfile = GameObject.Find("canvasUserProfile");
				if (canvasUserProfile != null)
				{
					canvasUserProfile.GetComponent<Canvas>().enabled = false;
				}
				GameObject canvasRatingTable = GameObject.Find("canvasRatingTable");
				if (canvasRatingTable != null)
				{
					canvasRatingTable.GetComponent<Canvas>().enabled = false;
				}
				utils.sDisableAllImagesAndText(GameObject.Find("mainMenuShadow"));
				utils.sDisableAllImagesAndText(GameObject.Find("coinsPanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("prizePanel"));
				utils.sDisableAllAndAnimations(GameObject.Find("checkInternetConnectionText"));
				utils.sDisableAllImagesAndText(GameObject.Find("singleOnlinePanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("settingsPanel"));
				utils.sEnableAllImagesAndText(GameObject.Find("stoneTowerLogoImage"));
				utils.sEnableAllImagesAndText(GameObject.Find("enterChoosePanel"));
			}
			break;
			
		// Main game mode screen. The volume buttons are switched to match stats.data.volume, so a
		// volume of 0 shows only the off button.
		case MainMenuState.SHOW_USER_GAME_MODE_CHOOSE:
			{
				GameObject canvasUserProfile = GameObject.Find("canvasUserProfile");
				if (canvasUserProfile != null)
				{
					canvasUserProfile.GetComponent<Canvas>().enabled = false;
				}
				GameObject canvasRatingTable = GameObject.Find("canvasRatingTable");
				if (canvasRatingTable != null)
				{
					canvasRatingTable.GetComponent<Canvas>().enabled = false;
				}
				utils.sDisableAllImagesAndText(GameObject.Find("mainMenuShadow"));
				utils.sDisableAllImagesAndText(GameObject.Find("enterChoosePanel"));
				utils.sDisableAllAndAnimations(GameObject.Find("checkInternetConnectionText"));
				utils.sEnableAllImagesAndText(GameObject.Find("stoneTowerLogoImage"));
				utils.sEnableAllImagesAndText(GameObject.Find("coinsPanel"));
				utils.sEnableAllImagesAndText(GameObject.Find("prizePanel"));
				utils.sEnableAllImagesAndText(GameObject.Find("singleOnlinePanel"));
				
				utils.sEnableAllImagesAndText(GameObject.Find("settingsPanel"));
				GameObject volumeOnGameObject = GameObject.Find ("volumeOnButton");
				GameObject volumeOffGameObject = GameObject.Find ("volumeOffButton");
				if (stats.data.volume > 0) {
					utils.sEnableAllImagesAndText(volumeOnGameObject);
					utils.sDisableAllImagesAndText(volumeOffGameObject);
				} else {
					utils.sDisableAllImagesAndText(volumeOnGameObject);
					utils.sEnableAllImagesAndText(volumeOffGameObject);
				}
			}
			break;

		// The wheel screen hides the whole menu under the shadow. The ShowWheelOfFortune(false)
		// call above undoes the wheel part when any other state is chosen later.
		case MainMenuState.SHOW_WHEEL_OF_FORTUNE:
			{
				GameObject canvasUserProfile = GameObject.Find("canvasUserProfile");
				if (canvasUserProfile != null)
				{
					canvasUserProfile.GetComponent<Canvas>().enabled = false;
				}
				GameObject canvasRatingTable = GameObject.Find("canvasRatingTable");
				if (canvasRatingTable != null)
				{
					canvasRatingTable.GetComponent<Canvas>().enabled = false;
				}
				utils.sEnableAllImagesAndText(GameObject.Find("mainMenuShadow"));
				utils.sDisableAllImagesAndText(GameObject.Find("enterChoosePanel"));
				utils.sDisableAllAndAnimations(GameObject.Find("checkInternetConnectionText"));
				utils.sDisableAllImagesAndText(GameObject.Find("stoneTowerLogoImage"));
				utils.sDisableAllImagesAndText(GameObject.Find("coinsPanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("prizePanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("singleOnlinePanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("settingsPanel"));
				ShowWheelOfFortune(true);
			}
			break;

		// If the rating canvas or its scroll view is missing, the method returns before state_ is
		// set, so the previous state stays current.
		case MainMenuState.SHOW_RATING_TABLE:
			{
				GameObject canvasRatingTable = GameObject.Find("canvasRatingTable");
				if (canvasRatingTable == null)
					return;
				
				GameObject canvasUserProfile = GameObject.Find("canvasUserProfile");
				if (canvasUserProfile != null)
				{
					canvasUserProfile.GetComponent<Canvas>().enabled = false;
				}
				
				// The coin panel stays visible, but its plus button is hidden.
				GameObject coins = GameObject.Find("coinsPanel");
				if (coins != null) {
					utils.sEnableAllImagesAndText(GameObject.Find("coinsPanel"));
					GameObject plus = utils.FindChildByName(coins, "plusButton");
					if (plus != null)
						utils.sDisableAllImagesAndText(plus);
				}

				utils.sDisableAllImagesAndText(GameObject.Find("mainMenuShadow"));
				utils.sDisableAllImagesAndText(GameObject.Find("enterChoosePanel"));
				utils.sDisableAllAndAnimations(GameObject.Find("checkInternetConnectionText"));
				utils.sDisableAllImagesAndText(GameObject.Find("stoneTowerLogoImage"));
				utils.sDisableAllImagesAndText(GameObject.Find("singleOnlinePanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("settingsPanel"));
				
				GameObject ratingScrollView = utils.FindChildByName(canvasRatingTable, "RatingTableScrolView");
				if (ratingScrollView == null)
					return;
				
				// The table is rebuilt from the list and place count that ClientWork stored on the
				// user.
				canvasRatingTable.GetComponent<RatingTableScript>().ClearTable();
				canvasRatingTable.GetComponent<RatingTableScript>().AddRatingRecordsToTable(clientWork.user.ratingTableList, clientWork.user.allPlacesNum);
				GameObject ratingShadow = utils.FindChildByName(canvasRatingTable, "ratingShadow");
				if (ratingShadow != null)
				{
					// The shadow covers the table for guests and for users without a social id.
					if ((clientWork.user.socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_NONE) ||
				        (clientWork.user.socialNetURL == null))
					{
						ratingShadow.SetActive(true);
					}
					else
					{
						ratingShadow.SetActive(false);
					}
				}

				canvasRatingTable.GetComponent<Canvas>().enabled = true;
			}
			break;
			
		// Update-required screen: only the logo, the coin panel without its plus button and the
		// update panel stay visible. Update has no case for this state.
		case MainMenuState.SHOW_NEED_TO_UPDATE:
			{
				GameObject canvasUserProfile = GameObject.Find("canvasUserProfile");
				if (canvasUserProfile != null)
				{
					canvasUserProfile.GetComponent<Canvas>().enabled = false;
				}
				GameObject canvasRatingTable = GameObject.Find("canvasRatingTable");
				if (canvasRatingTable != null)
				{
					canvasRatingTable.GetComponent<Canvas>().enabled = false;
				}

				GameObject coins = GameObject.Find("coinsPanel");
				if (coins != null) {
					utils.sEnableAllImagesAndText(GameObject.Find("coinsPanel"));
					GameObject plus = utils.FindChildByName(coins, "plusButton");
					if (plus != null)
						utils.sDisableAllImagesAndText(plus);
				}

				utils.sDisableAllImagesAndText(GameObject.Find("singleOnlinePanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("settingsPanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("enterChoosePanel"));
				utils.sDisableAllImagesAndText(GameObject.Find("mainMenuShadow"));
				utils.sDisableAllImagesAndText(GameObject.Find("checkInternetConnectionText"));
				utils.sDisableAllImagesAndText(GameObject.Find("prizePanel"));
				utils.sEnableAllImagesAndText(GameObject.Find("stoneTowerLogoImage"));
				utils.sEnableAllImagesAndText(GameObject.Find("needToUpdatePanel"));
			}
			break;

		}

		state_ = state;
	}

	/// <summary>
	/// Sets state_ to NOTHING_STATE so that the equal-state check in SetMainMenuState does not skip
	/// the call. The current state's panels, some of which showShop hid, are then applied again.
	/// </summary>
	public void CloseShop()
	{
		MainMenuState oldState = state_;
		state_ = MainMenuState.NOTHING_STATE;
		SetMainMenuState(oldState);
	}
	
	/// <summary>
	/// Sends the privacy choice to the server only when the profile toggle differs from the user's
	/// stored flag. It then redraws the current state the same way CloseShop does.
	/// </summary>
	public void CloseUserProfile()
	{
		GameObject canvasUserProfile = GameObject.Find("canvasUserProfile");
		if (canvasUserProfile != null)
		{
			bool showSocialURL = canvasUserProfile.GetComponent<userProfileScript>().showSocialURL;
			if (clientWork.user.showSocialURLToOther != showSocialURL)
			{
				clientWork.user.showSocialURLToOther = showSocialURL;
				clientWork.SendSetParams(clientWork.user.maxTower, clientWork.user.GameFlags);
			}
		}
		MainMenuState oldState = state_;
		state_ = MainMenuState.NOTHING_STATE;
		SetMainMenuState(oldState);
	}

	public void CloseRatingTable()
	{
		SetMainMenuState(MainMenuState.SHOW_USER_GAME_MODE_CHOOSE);
	}

	/// <summary>
	/// Leaves the wheel only if it is showing; from any other state the call does nothing.
	/// </summary>
	public void HideWheelOfFortune()
	{
		if (state_ == MainMenuState.SHOW_WHEEL_OF_FORTUNE)
			SetMainMenuState(MainMenuState.SHOW_USER_GAME_MODE_CHOOSE);
	}

	/// <summary>
	/// Opens the profile canvas filled from clientWork.user. The back button's listeners are
	/// cleared before one is added, so repeated openings still call CloseUserProfile once per tap.
	/// </summary>
	public void UpdateUserProfilePanel()
	{
		GameObject canvasUserProfile = GameObject.Find("canvasUserProfile");
		if (canvasUserProfile != null)
		{
			canvasUserProfile.GetComponent<Canvas>().enabled = true;
			canvasUserProfile.GetComponent<userProfileScript>().UpdateUserProfilePanel(clientWork.user.socialNetType,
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
			                                                                           true);

			GameObject userBackButton = utils.FindChildByName(canvasUserProfile, "userBackButton");
			if (userBackButton != null)
			{
				userBackButton.GetComponent<Button>().onClick.RemoveAllListeners();
				userBackButton.GetComponent<Button>().onClick.AddListener(() => { 
					CloseUserProfile();
				});
			}
		}
	}

	/// <summary>
	/// Handles Escape in order: it is ignored on the wheel, then it closes the store, the rating
	/// table or the profile, whichever is found first. With none of those open, it shows the quit
	/// dialog unless that is already shown.
	/// </summary>
	void CheckForBackButton()
	{
		if (!Input.GetKeyDown(KeyCode.Escape))
			return;

		if (state_ == MainMenuState.SHOW_WHEEL_OF_FORTUNE)
			return;

		GameObject canvasStore = GameObject.Find("canvasStore");
		if ((canvasStore != null) && (canvasStore.GetComponent<Canvas>().enabled))
		{
			canvasStore.GetComponent<Canvas>().enabled = false;
			CloseShop();
			return;
		}
		if (state_ == MainMenuState.SHOW_RATING_TABLE)
		{
			CloseRatingTable();
			return;
		}
		GameObject userProfile = GameObject.Find("canvasUserProfile");
		if ((userProfile != null) && (userProfile.GetComponent<Canvas>().enabled))
		{
			CloseUserProfile();
			return;
		}

		GameObject dialogBox = GameObject.Find("сanvasDialogBox");
		if (dialogBox != null)
		{
			if (dialogBox.GetComponent<Canvas>().enabled)
			{
				return;
			}
			dialogBox.GetComponent<Canvas>().enabled = true;

			// The yes button's listeners are replaced so that it only quits the application.
			GameObject dialogBoxYesButton = utils.FindChildByName(dialogBox, "DialogBoxYesButton");	
			if (dialogBoxYesButton != null)
			{
				dialogBoxYesButton.GetComponent<Button>().onClick.RemoveAllListeners();
				dialogBoxYesButton.GetComponent<Button>().onClick.AddListener(() => { 
					AppExit();
				});
			}

		}
	}

	void AppExit()
	{
		Application.Quit();
	}

	/// <summary>
	/// Opens the store only if ClientWork agrees to prepare it. This local clientWork is looked up
	/// again by name instead of using the field.
	/// </summary>
	public void showShop()
	{
		ClientWork clientWork = GameObject.Find("scripts").GetComponent<ClientWork>();
		if (clientWork == null) {
			return;
		}

		if (!clientWork.prepareToShowShop())
			return;
		
		GameObject canvasStore = GameObject.Find("canvasStore");
		if (canvasStore == null) {
			return;
		}

		// Hides the menu panels behind the store; CloseShop later restores them by redrawing the
		// current state.
		utils.sDisableAllImagesAndText(GameObject.Find("mainMenuShadow"));
		utils.sDisableAllImagesAndText(GameObject.Find("settingsPanel"));
		utils.sDisableAllImagesAndText(GameObject.Find("stoneTowerLogoImage"));
		utils.sDisableAllImagesAndText(GameObject.Find("singleOnlinePanel"));
		canvasStore.GetComponent<Canvas>().enabled = true;
	}

	/// <summary>
	/// Runs each frame: the back key is checked first, then the current waiting state polls
	/// ClientWork and moves on when its condition is met.
	/// </summary>
	void Update ()
	{
		CheckForBackButton();

		switch (state_) {

		case MainMenuState.CHECK_FOR_INTERNET_CONNECTION:
			// When ClientWork can connect, the social fields are reset and a sign-in route is
			// chosen. A stored VK login fetches the profile again, a saved Google type starts
			// Google authentication, and anything else shows the sign-in choice. A connection that
			// is already usable goes straight to CONNECTING_TO_SERVER.
			if (clientWork.AreYouReadToConnectToServer()) 
			{
		        clientWork.user.socialNetType = (int)ScoialNetID.SCOIAL_NET_ID_NONE;
				clientWork.user.socialNetURL = string.Empty;
				clientWork.user.socialNetPictureURL = string.Empty;
				clientWork.user.socialNetPictureTexture = null;

				if (vkLib.IsLoggedIn())
				{
					if ((clientWork.user.socialNetType != (int)ScoialNetID.SCOIAL_NET_ID_VK) || (clientWork.user.socialNetURL == string.Empty))
					{
						SetMainMenuState(MainMenuState.WAIT_FOR_GET_VK_PARAMS);
						SendGetParamsFromVK();
					}
		            else
					{
	              		clientWork.TryToConnectToServerIfReady();
						SetMainMenuState(MainMenuState.CONNECTING_TO_SERVER);
					}
				}
	            else if (stats.data.socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_GOOGLE_PLUS)
	            {
					AuthGooglePlus();
	            }
				else
				{
					SetMainMenuState(MainMenuState.SHOW_USER_ENTER_MODE_CHOOSE);
				}
			}
			else if (clientWork.IsReadyToWorkWithServer())
				SetMainMenuState(MainMenuState.CONNECTING_TO_SERVER);
			else if (clientWork.NeedToUpdateNow())
				SetMainMenuState(MainMenuState.SHOW_NEED_TO_UPDATE);
			break;

		// Once ClientWork is ready, a TimeToSpinWheel of 0 leads to loading the wheel prize list.
		// If that request cannot start, or the value is not 0, the game mode choice is shown
		// instead.
		case MainMenuState.CONNECTING_TO_SERVER:
			if (clientWork.IsReadyToWorkWithServer())
			{
				if (clientWork.user.TimeToSpinWheel == 0)
				{
					if (scripts.GetComponent<ClientWork>().StartLoadWheelWinsListFromServer())
					{
						SetMainMenuState(MainMenuState.GET_WHEEL_WINS_LIST_FROM_SERVER);
					}
					else
					{
						SetMainMenuState(MainMenuState.SHOW_USER_GAME_MODE_CHOOSE);
					}
				}
				else
				{
					SetMainMenuState(MainMenuState.SHOW_USER_GAME_MODE_CHOOSE);
				}
			}
			else if (clientWork.NeedToUpdateNow())
				SetMainMenuState(MainMenuState.SHOW_NEED_TO_UPDATE);
			break;

		// Starts the connection once ClientWork is ready for it. The social type is saved only
		// when the connection goes ahead and the type differs from the saved one; for example,
		// after Google sign-in with none saved, the Google type is written once.
		case MainMenuState.WAIT_TO_READY_TO_CONNECT:

            bool statsWasChanged = false;
            if (clientWork.AreYouReadToConnectToServer()) 
            {
				statsWasChanged = true;
				clientWork.TryToConnectToServerIfReady();
                SetMainMenuState(MainMenuState.CONNECTING_TO_SERVER);
            }
            else if (clientWork.IsReadyToWorkWithServer())
            {
				statsWasChanged = true;
                SetMainMenuState(MainMenuState.CONNECTING_TO_SERVER);
            }
			else if (clientWork.NeedToUpdateNow())
				SetMainMenuState(MainMenuState.SHOW_NEED_TO_UPDATE);

			if (statsWasChanged && (clientWork.user.socialNetType != stats.data.socialNetType))
			{
				stats.data.socialNetType = clientWork.user.socialNetType;
				stats.data.Save();
			}
            break;

		// Waits after sign-out until the connection has actually closed.
		case MainMenuState.CHECK_FOR_INTERNET_DISCONNECTION:
			if (!clientWork.IsConnectedToServer())
			{
				SetMainMenuState(MainMenuState.SHOW_USER_ENTER_MODE_CHOOSE);
			}
			break;

		// After the prize list arrives, the wheel opens only if TimeToSpinWheel is still 0. A
		// dropped connection falls back to the game mode choice.
		case MainMenuState.GET_WHEEL_WINS_LIST_FROM_SERVER:
			if (clientWork.IsReadyToWorkWithServer())
			{
				if (clientWork.user.TimeToSpinWheel == 0)
				{
					SetMainMenuState(MainMenuState.SHOW_WHEEL_OF_FORTUNE);
				}
				else
				{
					SetMainMenuState(MainMenuState.SHOW_USER_GAME_MODE_CHOOSE);
				}
			}
			else if (!clientWork.IsConnectedToServer())
			{
				SetMainMenuState(MainMenuState.SHOW_USER_GAME_MODE_CHOOSE);
			}
			break;

		// A dropped connection while waiting for the table shows the update screen if an update is
		// required, and otherwise the game mode choice.
		case MainMenuState.WAIT_FOR_GET_RATING_TABLE:
			if (clientWork.IsReadyToWorkWithServer())
			{
				SetMainMenuState(MainMenuState.SHOW_RATING_TABLE);
			}
			else if (!clientWork.IsConnectedToServer())
			{
				if (clientWork.NeedToUpdateNow())
					SetMainMenuState(MainMenuState.SHOW_NEED_TO_UPDATE);
				else
					SetMainMenuState(MainMenuState.SHOW_USER_GAME_MODE_CHOOSE);
			}
			break;
		}
	}

	void LateUpdate ()
	{
		if (state_ == MainMenuState.SHOW_WHEEL_OF_FORTUNE)
		{
			return;
		}
	}

	/// <summary>
	/// Switches the volume button images and texts by the current sfx volume: a volume above 0
	/// shows the on pair, and 0 shows the off pair.
	/// </summary>
	public void CheckVolume()
	{
		if (GameObject.Find ("sfx").GetComponent<AudioSource>().volume > 0) {
			GameObject.Find ("volumeOnButton").GetComponent<Image>().enabled = true;
			GameObject.Find ("volumeOnText").GetComponent<Text>().enabled = true;
			
			GameObject.Find ("volumeOffButton").GetComponent<Image>().enabled = false;
			GameObject.Find ("volumeOffText").GetComponent<Text>().enabled = false;
		} else {
			GameObject.Find ("volumeOnButton").GetComponent<Image>().enabled = false;
			GameObject.Find ("volumeOnText").GetComponent<Text>().enabled = false;
			
			GameObject.Find ("volumeOffButton").GetComponent<Image>().enabled = true;
			GameObject.Find ("volumeOffText").GetComponent<Text>().enabled = true;
		}
	}

	public void SetName()
	{

	}

	/// <summary>
	/// Turns the wheel on or off. Its colliders follow flgShow, and its Rigidbody2D is
	/// non-kinematic while the wheel is shown and kinematic while it is hidden.
	/// </summary>
	void ShowWheelOfFortune(bool flgShow)
	{
		CircleCollider2D[] circleCollider2Ds = GameObject.Find("Wheel").GetComponents<CircleCollider2D>();
		if (circleCollider2Ds != null)
		{
			foreach(CircleCollider2D circleCollider2 in circleCollider2Ds)
				circleCollider2.enabled = flgShow;
		}

		if (flgShow)
		{
			// The 16 prize values are copied from the user's WheelWinsBuf only when the wheel has
			// exactly 16 slots; any other length keeps the current values.
			if (wheelOfFortune.sWheelValues.Length == 16)
			{
				for(int i=0; i<16; ++i)
				{
					wheelOfFortune.sWheelValues[i] = clientWork.user.WheelWinsBuf[i];
				}
			}
			utils.sDisableAllImagesAndText(GameObject.Find("singleModeButton"));
			utils.sDisableAllImagesAndText(GameObject.Find("versusModeButton"));
			utils.sDisableAllImagesAndText(GameObject.Find("plusButton"));
			utils.sEnableAllImagesAndText(GameObject.Find("wheelOfFortune"));
			GameObject.Find("Wheel").GetComponent<Rigidbody2D>().isKinematic = false;
			GameObject.Find("Wheel").GetComponent<wheelOfFortune>().PrepareAfterShow();
		}
		else
		{
			utils.sEnableAllImagesAndText(GameObject.Find("singleModeButton"));
			utils.sEnableAllImagesAndText(GameObject.Find("versusModeButton"));
			utils.sEnableAllImagesAndText(GameObject.Find("plusButton"));
			utils.sDisableAllImagesAndText(GameObject.Find("wheelOfFortune"));
			GameObject.Find("Wheel").GetComponent<Rigidbody2D>().isKinematic = true;
		}
	}

	/// <summary>
	/// Opens the wheel on demand, but only when ClientWork is ready and the stored
	/// insideTimeToWheelSpin has been reached on the real-time clock since startup.
	/// </summary>
	public void ShowWheel()
	{
		if (!clientWork.IsReadyToWorkWithServer())
			return;

        if (clientWork.user.insideTimeToWheelSpin <= Time.realtimeSinceStartup)
			SetMainMenuState(MainMenuState.SHOW_WHEEL_OF_FORTUNE);
	}
}
