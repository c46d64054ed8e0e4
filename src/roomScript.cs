/*
 * Runs the online lobby, where the player picks a bet before matchmaking starts. Start sets up the
 * scene and starts the CheckInternet coroutine. That coroutine loads the bets table through
 * ClientWork and, if the load fails, reconnects and tries once more. When the table arrives the
 * coroutine sets state_ to INIT_ROOM_STATE, and the next Update clones betImage once for each bet
 * into the scroll view. Clicking a row calls SetBet, which gives the bet to networkRoom and starts
 * the search. The back key, the shop and the review offer are handled by CheckForBackButton and
 * the remaining public methods.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class roomScript : MonoBehaviour
{
	internal enum Auth
	{
		None,
		Success,
		Fail,
	};

	/// <summary>
	/// Tracks the room's progress in state_. The coroutine moves it from GET_BETS_ROOM_STATE
	/// through CONNECT_TO_SERVER to INIT_ROOM_STATE or WORK_ROOM_STATE, and Update acts only on
	/// INIT_ROOM_STATE.
	/// </summary>
	private enum eRoomState
	{
		GET_BETS_ROOM_STATE,
		CONNECT_TO_SERVER,
		INIT_ROOM_STATE,
		WORK_ROOM_STATE,
	};
	
	public const bool cFlgBotMode = true;
	
	private ClientWork clientWork = null;
	
	private eRoomState state_ = eRoomState.GET_BETS_ROOM_STATE;
	
	public Image	fog;
	public utils	tools = null;
	public Image 	namePanel = null;
	internal networkRoom networkRoomHandler = null;
	
	internal Auth googlePlayAuth = Auth.None;
		
	public Button doneButton = null;
	
    private bool makeOnce = false;
	
	float startContentHeight = 1163;
	
    private bool changeAvatar = false;
	
	GameObject betImage;
	GameObject reviewImage;
	GameObject reviewFaceImage;
	GameObject reviewBackImage;

	ArrayList s = new ArrayList();

	void Start ()
	{
		betImage = utils.FindChildByName(GameObject.Find("bidsBackground"), "betImage");
		localizationScript.LocalizeGameObject(GameObject.Find("canvas"));
		localizationScript.LocalizeGameObject(GameObject.Find("canvasStore"));		
		reviewImage = GameObject.Find("reviewImage");
		
		reviewFaceImage = utils.FindChildByName(reviewImage, "faceImage");
		reviewBackImage = utils.FindChildByName(reviewImage, "backImage");
		
		// The review offer starts face up with its button clickable and its back side hidden.
		reviewImage.GetComponent<Button>().enabled = true;
		utils.sEnableAllImagesAndText(reviewFaceImage);
		utils.sDisableAllImagesAndText(reviewBackImage);
		startContentHeight = GameObject.Find("bidsScrollView").GetComponent<ScrollRect>().content.rect.height;
		
		GameObject faceSumTxt = utils.FindChildByName(reviewFaceImage, "faceSumTxt");
		if (faceSumTxt != null)
		{
			faceSumTxt.GetComponent<Text>().text = 500.ToString();
		}
		
		clientWork = GameObject.Find("scripts").GetComponent<ClientWork>();
		// The review offer is hidden for players with fewer than 10 finished games (wins plus
		// fails) and for players who already reviewed. Hiding it also shifts the bids content up;
		// see HideReviewImage.
		if (clientWork.user.Wins + clientWork.user.Fails < 10 || clientWork.user.userReviewed)
		{
			HideReviewImage();
		}
		
		GameObject.Find("scripts").GetComponent<gameMode>().setOnline();
		
		networkRoomHandler = GameObject.Find("unityNetwork").GetComponent<networkRoom>();	
		
		// The fog and the connection text cover the lobby until CheckInternet succeeds, and only
		// the success branch removes them.
		GameObject.Find("gameOverFogFromHighToLow").GetComponent<Image>().enabled = true;
		GameObject.Find("checkInternetConnectionText").GetComponent<Text>().enabled = true;
		
		if (Time.timeScale != 1)
		{
			Time.timeScale = 1;
		}
		
		utils.UpdateEventSystem();
		
		clientWork.SendCheckByteIfYouCan();
		
		state_ = eRoomState.GET_BETS_ROOM_STATE;
		// state_ is reset before the coroutine starts, so Update builds nothing until the bets
		// table has loaded.
		StartCoroutine(CheckInternet());
	}
	
	/// <summary>
	/// Runs over many frames. It waits one frame, plus 20 more if ClientWork is not yet ready, and
	/// then requests the bets table. Each wait loop ends on SUCCESS, on FAIL, at its time limit or
	/// after 1000 frames, whichever comes first. A timeout leaves allOK false.
	/// </summary>
	IEnumerator CheckInternet()
	{
		ClientWork clientWork = GameObject.Find("scripts").GetComponent<ClientWork>();
		
		yield return null;
		if (!clientWork.IsReadyToWorkWithServer())
		{
			for (int i =0 ; i < 20; i++)
			{
				yield return null;
			}
		}
		
		bool allOK = false;
		ClientWork.ClientOperation betsTableOperation = new ClientWork.ClientOperation();
		float startTime = Time.realtimeSinceStartup;
		// If SendGetGameBetsTable returns false, no waiting happens and allOK stays false, which
		// leads into the reconnect branch below.
		if (clientWork.SendGetGameBetsTable(ref betsTableOperation))
		{
			for (int i = 0; i < 1000; i++)
			{
				if (betsTableOperation.state == ClientWork.EOperationState.SUCCESS)
				{
					allOK = true;
					break;
				}
				else if (betsTableOperation.state == ClientWork.EOperationState.FAIL)
				{
					allOK = false;
					break;
				}
				float diffTime = Time.realtimeSinceStartup - startTime;
				if (diffTime > 15.0f)
				{
					break;
				}
				yield return null;
			}
		}
		
		// The first attempt failed. A message is shown, reconnecting starts, and the loop waits up
		// to 20 s for the server to be ready or for an internet error to be reported.
		if (!allOK)
		{
			networkRoomHandler.ShowSomethingWrong(localizationScript.LocalizeString("Connecting to server"));
			clientWork.StartReconnectToServer(ClientWork.ClientWorkState.TRY_CONNECT_TO_SERVER);
			state_ = eRoomState.CONNECT_TO_SERVER;
			
			startTime = Time.realtimeSinceStartup;
			
			for (int i = 0; i < 1000; i++)
			{
				if (clientWork.IsReadyToWorkWithServer())
				{
					allOK = true;
					break;
				}
				
				if (clientWork.IsInternetErrorNow())
				{
					allOK = false;
					break;
				}
				
				float diffTime = Time.realtimeSinceStartup - startTime;
				if (diffTime > 20.0f)
				{
					break;
				}
				yield return null;
			}
			
			// The reconnect worked. The covering fog and text are restored, allOK is reset, and
			// the bets table is requested a second time with the same 15 s limit.
			if (allOK)
			{
				networkRoomHandler.HideSomethingWrong();
				GameObject.Find("gameOverFogFromHighToLow").GetComponent<Image>().enabled = true;
				GameObject.Find("checkInternetConnectionText").GetComponent<Text>().enabled = true;
				allOK = false;
				
				startTime = Time.realtimeSinceStartup;
				if (clientWork.SendGetGameBetsTable(ref betsTableOperation))
				{
					for (int i = 0; i < 1000; i++)
					{
						if (betsTableOperation.state == ClientWork.EOperationState.SUCCESS)
						{
							allOK = true;
							break;
						}
						else if (betsTableOperation.state == ClientWork.EOperationState.FAIL)
						{
							allOK = false;
							break;
						}
						float diffTime = Time.realtimeSinceStartup - startTime;
						if (diffTime > 15.0f)
						{
							break;
						}
						yield return null;
					}
				}
			}
			
			// The request is still failing. The error message stays, and state_ becomes
			// WORK_ROOM_STATE, so Update never builds the bet rows.
			if (!allOK)
			{
				networkRoomHandler.ShowSomethingWrong(localizationScript.LocalizeString("Something went wrong...\nCheck your Internet connection"));
				state_ = eRoomState.WORK_ROOM_STATE;				
			}
		}
		
		// On success, networkRoom and its gameObjectSave are enabled, the player's name is shown
		// and the fog is lifted. state_ becomes INIT_ROOM_STATE one frame later, and the next
		// Update then builds the rows.
		if (allOK)
		{
			makeOnce = false;
			googlePlayAuth = Auth.None;
	
			networkRoomHandler.GetComponent<gameObjectSave>().enabled = networkRoomHandler.enabled = true;
			
			GameObject.Find("player1NameText").GetComponent<Text>().text = clientWork.user.name;
			GameObject.Find("checkInternetConnectionText").GetComponent<Text>().enabled = false;
			GameObject.Find("gameOverFogFromHighToLow").GetComponent<Image>().enabled = false;
			
			yield return null;
			state_ = eRoomState.INIT_ROOM_STATE;
		}
		
		yield return null;
	}

	/// <summary>
	/// Enables networkRoom and its gameObjectSave, the same pair the coroutine enables on success.
	/// </summary>
	public void doneClick()
	{
		networkRoomHandler.GetComponent<gameObjectSave>().enabled = networkRoomHandler.enabled = true;
	
	}
	
	public void DestroyNetwork()
	{
		Destroy(GameObject.Find("unityNetwork"));
	}
	
	/// <summary>
	/// Disconnects from Photon and replaces the unityNetwork object with a fresh copy. The copy is
	/// renamed because Instantiate adds "(Clone)" to the name, and this class finds the object by
	/// the name "unityNetwork".
	/// </summary>
	public void DisconnectFromRoom()
	{
		PhotonNetwork.Disconnect();		
		GameObject oldNetworkRoom = GameObject.Find("unityNetwork");
		GameObject newNetworkRoom = (GameObject) Instantiate(oldNetworkRoom);
		newNetworkRoom.name = "unityNetwork";
		Destroy(oldNetworkRoom);
	}
	
	/// <summary>
	/// Handles the back key; Update calls it every frame before the state switch.
	/// </summary>
	void CheckForBackButton()
	{
		if (!Input.GetKeyDown(KeyCode.Escape))
		{
			return;
		}
		
		// The back key is ignored while a second player is already in the room.
		if (PhotonNetwork.room != null && PhotonNetwork.room.playerCount > 1)
		{
			return;
		}
		
		// ищем в активных - по логике они должны быть видны
		GameObject challengeBackImage = GameObject.Find("challengeBackImage");
		// While the matchmaking panel is showing, back cancels the search and restores the bids
		// list. It does nothing if randomBackButton exists but its image is hidden. In every other
		// case, back leaves the lobby: the network object is destroyed and the main menu is
		// loaded.
		if (challengeBackImage != null && challengeBackImage.GetComponent<Image>().enabled)
		{
			GameObject randomBackButton = GameObject.Find("randomBackButton");
			if (randomBackButton != null && randomBackButton.GetComponent<Image>().enabled == false)
			{
				return;
			}
			
			DisconnectFromRoom();
	
			utils.sEnableAllImagesAndText(GameObject.Find("bidsBackButton"));
			utils.sDisableAllImagesAndText(GameObject.Find("randomBackButton"));
			utils.sDisableAllImagesAndText(GameObject.Find("challengeBackImage"));
			utils.sEnableAllImagesAndText(GameObject.Find("bidsBackground"));
			utils.sDisableAllImagesAndText(GameObject.Find("gOverFogFromLowToHigh"));
			utils.sEnableAllImagesAndText(GameObject.Find("plusButton"));
			utils.sDisableAllImagesAndText(GameObject.Find("somethingWrongTryAgainText"));
			utils.sStopSFXPlayClip();

			if (GameObject.Find("playersOnlineText") != null)
			{
				GameObject.Find("playersOnlineText").GetComponent<Text>().enabled = false;
			}
		}
		else
		{
			DestroyNetwork();
			utils.sStopSFXPlayClip();
			Application.LoadLevel("mainMenu");
		}
	}
	
	void Update ()
	{
		CheckForBackButton();
		
		switch (state_)
		{
			// Builds one row for each entry of betsTableList by cloning betImage, then moves to
			// WORK_ROOM_STATE so this runs only once. It keeps waiting while betsTableList is
			// null.
			case eRoomState.INIT_ROOM_STATE:		
				if (betImage != null && clientWork.user.betsTableList != null)
				{
					// Rows are spaced 298 units apart, starting at -429, or at -131 when the
					// review offer is hidden. With three bets and the offer shown, the rows sit at
					// -429, -727 and -1025. heightShift ends at -1323, and the content height
					// becomes 1323 - 149 = 1174.
					int heightShift = -429;
					
					if (reviewImage.GetActive() == false)
					{
						heightShift += 298;
					}
					
					for (int i = 0; i < clientWork.user.betsTableList.Count; i++)
					{
						if (betImage == null)
						{
							break;
						}
						
						GameObject newBetImage = (GameObject) Instantiate(betImage);
						
						
						Vector3 iPos = betImage.GetComponent<RectTransform>().localPosition;
						iPos.y = heightShift;
						iPos.x = 0;
						
						newBetImage.GetComponent<RectTransform>().localPosition = iPos;
						
						newBetImage.SetActive(true);
						// Passing false keeps the localPosition set above relative to the new
						// parent, instead of keeping the world position.
						newBetImage.transform.SetParent(betImage.transform.parent, false);
						
						Packet.GetBetsAnswerBetDcr betDcr = (Packet.GetBetsAnswerBetDcr) clientWork.user.betsTableList[i];
						UpdateBet(newBetImage, (i+1), betDcr);
						
						// betDcr and betLevelNum are declared inside the loop body, so each click
						// listener captures its own row's values. betLevelNum is the zero-based
						// row index.
						uint betLevelNum = 0;
						betLevelNum = (uint) i;
						
						newBetImage.GetComponent<Button>().onClick.AddListener(() => { SetBet(betDcr, betLevelNum); } );
						
						
						heightShift -= 298;
					}
					
					Vector2 scrollViewSize = GameObject.Find("bidsScrollView").GetComponent<ScrollRect>().content.sizeDelta;
					scrollViewSize.y = Mathf.Abs(heightShift) - 149;
					GameObject.Find("bidsScrollView").GetComponent<ScrollRect>().content.sizeDelta = scrollViewSize;
				
					state_ = eRoomState.WORK_ROOM_STATE;
				}
				
				break;
		}
	}
	
	/// <summary>
	/// Opens the store canvas once ClientWork.prepareToShowShop agrees. It returns without any
	/// change if ClientWork is missing, the preparation fails or canvasStore is not found.
	/// Otherwise the lobby panels and all three fogs are hidden before the store canvas is enabled.
	/// </summary>
	public void showShop()
	{
		ClientWork clientWork = GameObject.Find("scripts").GetComponent<ClientWork>();
		if (clientWork == null)
		{
			return;
		}
		
		if (clientWork.prepareToShowShop() == false)
		{
			return;
		}
		
		GameObject canvasStore = GameObject.Find("canvasStore");
		if (canvasStore == null)
		{
			return;
		}
		
		utils.sDisableAllImagesAndText(GameObject.Find("bidsBackground"));
		utils.sDisableAllImagesAndText(GameObject.Find("bidsBackButton"));
		utils.sDisableAllImagesAndText(GameObject.Find("noMoneyBackgroundImage"));
		
		utils.sDisableAllImagesAndText(GameObject.Find("gOverFogFromLowToHigh"));
		utils.sDisableAllImagesAndText(GameObject.Find("gameOverFogFromHighToLow"));
		utils.sDisableAllImagesAndText(GameObject.Find("gameOverFogFromLowToHigh"));
		
		canvasStore.GetComponent<Canvas>().enabled = true;
		
		return;
	}
	
	/// <summary>
	/// Fills one bet row from its descriptor. betNumInt is the one-based row number.
	/// </summary>
	void UpdateBet(GameObject betGO, int betNumInt, Packet.GetBetsAnswerBetDcr dcr)
	{
		if (betGO == null)
		{
			return;
		}
		
		GameObject betNumText = utils.FindChildByName(betGO, "betNum");
		GameObject betPrizeSumText = utils.FindChildByName(betGO, "betPrize");
		GameObject betPrizeCoinsImage = utils.FindChildByName(betGO, "betCoinsPrizeImage");
		
		GameObject betFeeText = utils.FindChildByName(betGO, "betFee");
		GameObject betFeeCoinsImage = utils.FindChildByName(betGO, "betCoinsFeeImage");
		
		GameObject winCupsSumText = utils.FindChildByName(betGO, "winCups");
		GameObject winCupsCupsImage = utils.FindChildByName(betGO, "winCupsImage");
		
		GameObject loseCupsSumText = utils.FindChildByName(betGO, "loseCups");
		GameObject loseCupsCupsImage = utils.FindChildByName(betGO, "loseCupsImage");
		
		// A row is greyed out and made unclickable when the bet is inactive, or when it needs cups
		// and the player has fewer cups than loseCups. For example, with loseCups 30 and 20 cups
		// the row is disabled. After the 0.45 alpha pass, the row's own Image is made fully
		// transparent.
		if ((dcr.active == 0) || ((dcr.needCupsForBet != 0) && (clientWork.user.Cups < dcr.loseCups)))
		{
			betGO.GetComponent<Button>().enabled = false;
			
			
			utils.sSetAlphaAllImagesAndText(betGO, 0.45f);
			
			Color newColor = betGO.GetComponent<Image>().color;
			newColor.a = 0;
			betGO.GetComponent<Image>().color = newColor;
		}
		else
		{
			betGO.GetComponent<Button>().enabled = true;
		}
		
		// At most one of betBkgImage1 to betBkgImage3 is shown, chosen by the row number modulo 4.
		// Row 5 gives 1 and row 7 gives 3, while rows 4, 8 and so on show none.
		for (int i = 0; i < 3; i++)
		{
			GameObject iBetMarkImage = utils.FindChildByName(betGO, "betBkgImage" + (i+1).ToString());
			if (iBetMarkImage == null)
			{
				continue;
			}
			int nextBet = Mathf.Abs(betNumInt) % 4;
			if ((i+1) == nextBet)
			{
				iBetMarkImage.SetActive(true);
			}
			else
			{
				iBetMarkImage.SetActive(false);
			}
		}
		
		betPrizeSumText.GetComponent<Text>().text = dcr.winSum.ToString();
		winCupsSumText.GetComponent<Text>().text = dcr.winCups.ToString();
		betFeeText.GetComponent<Text>().text = localizationScript.LocalizeString("Fee:") + " " + dcr.betSum.ToString();
		loseCupsSumText.GetComponent<Text>().text = localizationScript.LocalizeString("Fail:") + " -" + dcr.loseCups.ToString();
		
		// Each icon is placed 5 units past the right edge of its centered text. A label at x 0
		// with a preferredWidth of 40 puts the icon at 25.
		Vector3 moveRightCoins = betPrizeCoinsImage.GetComponent<RectTransform>().localPosition;
		moveRightCoins.x = betPrizeSumText.GetComponent<RectTransform>().localPosition.x + betPrizeSumText.GetComponent<Text>().preferredWidth / 2.0f + 5;
		betPrizeCoinsImage.GetComponent<RectTransform>().localPosition = moveRightCoins;

		Vector3 moveRightCups = winCupsCupsImage.GetComponent<RectTransform>().localPosition;
		moveRightCups.x = winCupsSumText.GetComponent<RectTransform>().localPosition.x + winCupsSumText.GetComponent<Text>().preferredWidth / 2.0f + 5;
		winCupsCupsImage.GetComponent<RectTransform>().localPosition = moveRightCups;
		
		Vector3 moveRightCoins2 = betFeeCoinsImage.GetComponent<RectTransform>().localPosition;
		moveRightCoins2.x = betFeeText.GetComponent<RectTransform>().localPosition.x + betFeeText.GetComponent<Text>().preferredWidth / 2.0f + 5;
		betFeeCoinsImage.GetComponent<RectTransform>().localPosition = moveRightCoins2;
		
		Vector3 moveRightCups2 = loseCupsCupsImage.GetComponent<RectTransform>().localPosition;
		// For the lose-cups label, the width is capped at the label's rect width. Long text that
		// overflows therefore does not push the icon further right.
		float looseCupsValue = loseCupsSumText.GetComponent<Text>().preferredWidth;
		if (looseCupsValue > loseCupsSumText.GetComponent<RectTransform>().rect.width)
		{
			looseCupsValue = loseCupsSumText.GetComponent<RectTransform>().rect.width;
		}
		moveRightCups2.x = loseCupsSumText.GetComponent<RectTransform>().localPosition.x + looseCupsValue / 2.0f + 5;
		loseCupsCupsImage.GetComponent<RectTransform>().localPosition = moveRightCups2;
	}
	
	/// <summary>
	/// Handles clicks on bet rows. Bets with betSum of 0 or less are ignored. If the player lacks
	/// the coins, the no-money panel is shown over the fog. Otherwise the bet and its level are
	/// stored on networkRoom, StartSearch is called, and the lobby switches to the search panel
	/// with its own back button. If unityNetwork is missing, it returns after betChallengeText has
	/// already been set.
	/// </summary>
	public void SetBet(Packet.GetBetsAnswerBetDcr betDcr, uint betLevelNum)
	{
		if (betDcr.betSum <= 0)
		{
			return;
		}
		if (clientWork.user.CoinsNum < betDcr.betSum)
		{
			GameObject.Find("gameOverFogFromHighToLow").GetComponent<Image>().enabled = true;
			tools.enableAllImagesAndText(GameObject.Find("noMoneyBackgroundImage"));
		}
		else
		{
			GameObject.Find ("betChallengeText").GetComponent<Text>().text = betDcr.winSum.ToString();
			
			GameObject netRoom = GameObject.Find("unityNetwork");			
			if (netRoom == null)
			{
				return;
			}
			
			tools.playSearchPlayerOnline();
			// Both values are set before StartSearch, so they are in place when the search begins.
			netRoom.GetComponent<networkRoom>().betDcr = betDcr;
			netRoom.GetComponent<networkRoom>().betLevelNum = betLevelNum;
		
			tools.UpdateRoomPlayerAvatar();
			
			tools.enableAllImagesAndText(GameObject.Find("challengeBackImage"));
			tools.disableAllImagesAndText(GameObject.Find("bidsBackground"));
			
			netRoom.GetComponent<networkRoom>().StartSearch();
			
			tools.enableAllImagesAndText(GameObject.Find("randomBackButton"));
			tools.disableAllImagesAndText(GameObject.Find("bidsBackButton"));
			
			tools.enableImageAndPlayAnimation(GameObject.Find("randomAnim"));
	
			tools.enableAllImagesAndText(GameObject.Find("searchText"));
			tools.enableImageAndPlayAnimation(GameObject.Find("searchText"));
			
			// The second player's panel contents are hidden, but its background image and the fog
			// image are turned back on.
			tools.disableAllImagesAndText(GameObject.Find("player2BackImage"));			
			GameObject.Find("player2BackImage").GetComponent<Image>().enabled = GameObject.Find("gOverFogFromLowToHigh").GetComponent<Image>().enabled = true;
			
			tools.disableAllImages(GameObject.Find("plusButton"));
			
			tools.disableAllImagesAndText(GameObject.Find("playersOnlineText"));
		}
	}
	
	/// <summary>
	/// Shows the bids list again. If the review offer is still active, it is reset to its face side
	/// with the button enabled.
	/// </summary>
	public void ShowBids()
	{
		tools.enableAllImagesAndText(GameObject.Find("bidsBackground"));
		tools.enableAllImagesAndText(GameObject.Find("bidsBackButton"));
		
		if (reviewImage.GetActive())
		{
			reviewImage.GetComponent<Button>().enabled = true;
			utils.sEnableAllImagesAndText(reviewFaceImage);
			utils.sDisableAllImagesAndText(reviewBackImage);
		}
	}
	
	/// <summary>
	/// Deactivates the review offer, moves every child of the bids content up by 298 and shrinks
	/// the content by 298, closing the gap the offer leaves. Rows built later in Update allow for
	/// this with the same 298 in heightShift.
	/// </summary>
	void HideReviewImage()
	{
		reviewImage.SetActive(false);
		
		RectTransform bidsContent = GameObject.Find("bidsScrollView").GetComponent<ScrollRect>().content;
		
		foreach(Transform child in bidsContent)
		{
			Vector3 iPos = child.localPosition;
				iPos.y += 298;
				child.localPosition = iPos;
		}
		
		Vector2 scrollViewSize = GameObject.Find("bidsScrollView").GetComponent<ScrollRect>().content.sizeDelta;
		scrollViewSize.y -= 298;
		GameObject.Find("bidsScrollView").GetComponent<ScrollRect>().content.sizeDelta = scrollViewSize;
	}
	
	/// <summary>
	/// Flips the offer to its back side and disables its button, so the offer stays flipped until
	/// laterReviewClick.
	/// </summary>
	public void reviewImageClick()
	{
		if (reviewImage == null || reviewFaceImage == null || reviewBackImage == null)
		{
			return;
		}
		reviewImage.GetComponent<Button>().enabled = false;
		
		utils.sEnableAllImagesAndText(reviewBackImage);	
		utils.sDisableAllImagesAndText(reviewFaceImage);
	}
	
	/// <summary>
	/// Reverses reviewImageClick: the face side is shown again and the button is clickable.
	/// </summary>
	public void laterReviewClick()
	{
		if (reviewImage == null || reviewFaceImage == null || reviewBackImage == null)
		{
			return;
		}
		reviewImage.GetComponent<Button>().enabled = true;
		
		utils.sEnableAllImagesAndText(reviewFaceImage);
		utils.sDisableAllImagesAndText(reviewBackImage);
	}
	
	
	/// <summary>
	/// Needs a ready server connection and a successful SendCheckByte. If the check byte cannot be
	/// sent, it is queued with SendCheckByteIfYouCan and the tap does nothing else, so the player
	/// has to tap again. On success it opens the store link, reports the review with 500, adds 500
	/// to the coin counter (the amount shown on faceSumTxt in Start) and hides the offer.
	/// </summary>
	public void reviewClick()
	{
		if (reviewImage == null || reviewFaceImage == null || reviewBackImage == null)
		{
			return;
		}
		
		if (!clientWork.IsReadyToWorkWithServer())
		{
			return;
		}
		
		if (!clientWork.SendCheckByte())
		{
			clientWork.SendCheckByteIfYouCan();
			return;
		}
		
		Application.OpenURL("market://details?id=com.ixnevo.towerstones");
		clientWork.SendReview(500);
		coinsCountRefresher.PlusAddValue(500);
		HideReviewImage();
	}
}
