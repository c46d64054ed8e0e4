using UnityEngine;
using System.Collections;

using UnityEngine.UI;

public class loadLevelSync : Photon.MonoBehaviour
{
	void Start ()
	{
	}
	
	void Update ()
	{
	}

	/// <summary>
	/// Static, so the flag lives on across scenes and stays true until it is set back elsewhere.
	/// </summary>
	public static bool oponentLoadedSocialPicture = false;		// соперник загрузил фотку из соц сети для себя (бег выполнен)

	[PunRPC]
	void OponentPhotoWasLevel() {
		oponentLoadedSocialPicture = true;	// фотка соперника загружена
	}

	[PunRPC]
	void LoadLevel(string lvlName)
	{
		Application.LoadLevel (lvlName);
	}	
	
	[PunRPC]
	void ClientAreYouHere(int clientRandVal)
	{
		// The random value is passed through unchanged so the reply can be matched to its
		// question.
		GameObject.Find ("unityNetwork").GetComponent<networkRoom> ().ClientQuestion(clientRandVal);
	}
	
	[PunRPC]
	void ServerToClientIamHere(int clientRandVal)
	{
		GameObject.Find ("unityNetwork").GetComponent<networkRoom> ().ServerAnswered (clientRandVal);
	}
	
	// данные об игроке, полученные от сервера/противника
	[PunRPC]
	void SetChallengeValues(int socialNetType, string socialNetURL, string socialNetName, string socialNetPictureURL
	                        , int userID, int Wins, int Fails, int Cups, int maxTower, int gameFlags, int PlaceCups, int PlaceMaxTower
	                        , int CoinsNum
	                        )
	{
		// Throws if no "unityNetwork" object exists.
		networkRoom gameScript = GameObject.Find ("unityNetwork").GetComponent<networkRoom> ();
		
		gameScript.player2Params.socialNetType = (byte)socialNetType;
		gameScript.player2Params.socialNetURL = socialNetURL;
		gameScript.player2Params.socialNetName = socialNetName;
		gameScript.player2Params.socialNetPictureURL = socialNetPictureURL;
		gameScript.player2Params.socialNetPictureTexture = null;		// ещё не грузили аватарку
		
		// Photon sends these values as int, so they are cast back to unsigned. A negative value
		// would wrap into a large number.
		gameScript.player2Params.userID = (uint)userID;
		gameScript.player2Params.Wins = (uint)Wins;
		gameScript.player2Params.Fails = (uint)Fails;
		gameScript.player2Params.Cups = (uint)Cups;
		gameScript.player2Params.maxTower = (ushort)maxTower;
		gameScript.player2Params.PlaceCups = (uint)PlaceCups;
		gameScript.player2Params.PlaceMaxTower = (uint)PlaceMaxTower;
		gameScript.player2Params.CoinsNum = (uint)CoinsNum;
		
		if ((gameFlags & 1) == 1) {		// бит 0 - ставим игре свойство "показывать страницу соц сети другим игрокам"
			gameScript.player2Params.showSocialURLToOther = true;
		}
		else {
			gameScript.player2Params.showSocialURLToOther = false;
		}

		if (socialNetType != (int)ScoialNetID.SCOIAL_NET_ID_NONE && socialNetPictureURL != null && socialNetPictureURL.Length > 0) {
			gameScript.player2Params.loadingPicture = EPictureLoadingState.WAIT_LOADING;
			// On this branch the coroutine sets LOADED_STATE and tells the opponent only if a
			// texture arrives.
			StartCoroutine(StartLoadSocialPictureTexture(socialNetURL, socialNetPictureURL));		// загрузка фотки игрока из соц сетки с отдельной страницы
		}
		else {
			gameScript.player2Params.loadingPicture = EPictureLoadingState.LOADED_STATE;
			// The call is buffered, so a player who joins the room later still receives it.
			GameObject.Find ("loadLevelSync").GetComponent<PhotonView> ().RPC ("OponentPhotoWasLevel", PhotonTargets.OthersBuffered);	// уведомляем противника, что и наша аватарка загружена
		}
		
		// Runs after the loading state is set, so the update already sees it.
		gameScript.updateFromPlayer2Params();
	}
	
	/// <summary>
	/// Loads the opponent's avatar from the cache first and downloads it only if the cache has
	/// none.
	/// </summary>
	public IEnumerator StartLoadSocialPictureTexture(string socialNetURL, string pictureURL) {
		
		if (pictureURL == null || pictureURL.Length < 1) {
			yield break;
		}
		
		// получить текстуру из кэша
		Texture texture = Packet.GetTextureByUserIDAndURL(socialNetURL, pictureURL);
		if (texture == null) {							// не получилось
			WWW www = new WWW (pictureURL);				// загружаем аватарку игрока в системе с соц сетки
			yield return www;							// ждём пока загрузится
			// A failed download gives a placeholder texture, so it is taken only without an error.
			if (string.IsNullOrEmpty(www.error))
				texture = www.texture;					// получили текстуру
		}
		
		networkRoom roomScript = GameObject.Find ("unityNetwork").GetComponent<networkRoom> ();	// скрипт работы с сетью
		
		// If no texture arrives, the state stays WAIT_LOADING.
		if (roomScript != null && texture != null) {	// успешно загрузили текстуру
			roomScript.player2Params.socialNetPictureTexture = texture;					// текстура фотки соц сети конкретно этого игрока
			GameObject avatar = GameObject.Find ("player2Avatar");		// аватарка вражины
			if (avatar != null) {
				Sprite changeSprite = avatar.GetComponent<Image> ().sprite;				// спрайт аватарки 2-го игрока
				// Keeps the pivot of the old sprite so the new avatar sits in the same place.
				Vector2 pivot = changeSprite.pivot;
				// Casting to Texture2D would throw if the cached texture were some other kind.
				GameObject.Find ("player2Avatar").GetComponent<Image> ().sprite = Sprite.Create ((Texture2D)texture, new Rect (0, 0, texture.width, texture.height), pivot);	// устанавливаем на аватарку спрайт из текстуры
			}

			roomScript.player2Params.loadingPicture = EPictureLoadingState.LOADED_STATE;// фотка загружена
			GameObject.Find ("loadLevelSync").GetComponent<PhotonView> ().RPC ("OponentPhotoWasLevel", PhotonTargets.OthersBuffered);	// уведомляем противника, что и наша аватарка загружена
		}

	}
}
