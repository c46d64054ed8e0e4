/*
 * Shows a player's profile card: name, avatar, stats, leaderboard crowns, social sign-in and
 * sign-out buttons, and a toggle for sharing the social profile link. UpdateUserProfilePanel fills
 * the card and remembers the social type and id in socialNetType_ and socialNetURL_.
 * StartLoadPicture then fetches the avatar through the Packet cache, a VK user lookup or a Google+
 * lookup coroutine, and every path ends in UpdateUserProfileImage. Start must run first, since
 * every method uses the child references it caches.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using MiniJSON2;
using System.Collections.Generic;

public class userProfileScript : MonoBehaviour {

	/// <summary>
	/// Base address of the Google+ lookup service; the user id is appended after id=.
	/// </summary>
	public string googlePlusUserURL = "http://ixnevo.com/work/stonetower/getGooglePlusUserURL.php?id=";
	private GameObject userProfilePanel		= null;
	private Image userProfileImage			= null;
	private Image userProfileAvaImage		= null;
	private Image fbUserIcon				= null;
	private Image gplusUserIcon				= null;
	private Image vkUserIcon				= null;
	private Image fbExitButton				= null;
	private Image gplusExitButton			= null;
	private Image vkExitButton				= null;
	private Text  userProfileName			= null;
	private Text  userProfileCups			= null;
	private Text  userProfileCupsPlace		= null;
	private Text  userProfileId				= null;
	private Text  userProfileWins			= null;
	private Text  userProfileFails			= null;
	private Text  userProfileMaxTower		= null;
	private Text  userProfileMaxTowerPlace	= null;
	private Text  userProfileCoins			= null;
	private GameObject userProfileGold		= null;
	private GameObject socialExitGroup		= null;
	private GameObject socialEnterGroup		= null;
	private GameObject checkShowSocialURL	= null;
	private GameObject crownGoldImage		= null;
	private GameObject crownSilverImage		= null;
	private GameObject crownBronzeImage		= null;
	private GameObject crownGoldImage2		= null;
	private GameObject crownSilverImage2	= null;
	private GameObject crownBronzeImage2	= null;
	/// <summary>
	/// Social network type and user id of the card filled last; the download coroutine compares
	/// against socialNetURL_ to drop replies for an earlier profile.
	/// </summary>
	private byte	socialNetType_			= 0;
	private string  socialNetURL_			= null;
	/// <summary>
	/// Two slots for crown icons, copied in Start from where the gold and silver crowns sit in the
	/// layout.
	/// </summary>
	Vector3			crownUpPosition			= new Vector3(0f,0f,0f);
	Vector3			crownDownPosition		= new Vector3(0f,0f,0f);
	/// <summary>
	/// Whether the shown profile lets others open its social link; set by UpdateUserProfilePanel
	/// and flipped by ShowSocialURLClick.
	/// </summary>
	private bool	flgShowSocialURLToOther_= true;
	public bool showSocialURL {
		get { return flgShowSocialURLToOther_; }
	}


	/// <summary>
	/// Caches every child used later, looked up by name under this object; the panel methods assume
	/// these references are set.
	/// </summary>
	void Start () {
		userProfilePanel		= utils.FindChildByName(gameObject, "userProfilePanel");
		userProfileImage		= utils.FindChildByName(gameObject, "userProfileImage").GetComponent<Image>();
		userProfileAvaImage		= utils.FindChildByName(gameObject, "userProfileAvaImage").GetComponent<Image>();
		fbUserIcon				= utils.FindChildByName(gameObject, "fbUserIcon").GetComponent<Image>();
		gplusUserIcon			= utils.FindChildByName(gameObject, "gplusUserIcon").GetComponent<Image>();
		vkUserIcon				= utils.FindChildByName(gameObject, "vkUserIcon").GetComponent<Image>();
		fbExitButton			= utils.FindChildByName(gameObject, "fbExitButton").GetComponent<Image>();
		gplusExitButton			= utils.FindChildByName(gameObject, "gplusExitButton").GetComponent<Image>();
		vkExitButton			= utils.FindChildByName(gameObject, "vkExitButton").GetComponent<Image>();
		userProfileName			= utils.FindChildByName(gameObject, "userProfileName").GetComponent<Text>();
		userProfileCups			= utils.FindChildByName(gameObject, "userProfileCups").GetComponent<Text>();
		userProfileCupsPlace	= utils.FindChildByName(gameObject, "userProfileCupsPlace").GetComponent<Text>();
		userProfileId			= utils.FindChildByName(gameObject, "userProfileId").GetComponent<Text>();
		userProfileWins			= utils.FindChildByName(gameObject, "userProfileWins").GetComponent<Text>();
		userProfileFails		= utils.FindChildByName(gameObject, "userProfileFails").GetComponent<Text>();
		userProfileMaxTower		= utils.FindChildByName(gameObject, "userProfileMaxTower").GetComponent<Text>();
		userProfileMaxTowerPlace= utils.FindChildByName(gameObject, "userProfileMaxTowerPlace").GetComponent<Text>();
		userProfileCoins		= utils.FindChildByName(gameObject, "userProfileCoins").GetComponent<Text>();
		userProfileGold			= utils.FindChildByName(userProfileCoins.gameObject, "userProfileGold");
		socialExitGroup			= utils.FindChildByName(gameObject, "socialExitGroup");
		socialEnterGroup		= utils.FindChildByName(gameObject, "socailEnterGroup");
		checkShowSocialURL		= utils.FindChildByName(gameObject, "checkShowSocialURL");
		crownGoldImage			= utils.FindChildByName(gameObject, "crownGoldImage");
		crownSilverImage		= utils.FindChildByName(gameObject, "crownSilverImage");
		crownBronzeImage		= utils.FindChildByName(gameObject, "crownBronzeImage");
		crownGoldImage2			= utils.FindChildByName(gameObject, "crownGoldImage2");
		crownSilverImage2		= utils.FindChildByName(gameObject, "crownSilverImage2");
		crownBronzeImage2		= utils.FindChildByName(gameObject, "crownBronzeImage2");

		crownUpPosition = crownGoldImage.GetComponent<RectTransform> ().localPosition;
		crownDownPosition = crownSilverImage.GetComponent<RectTransform> ().localPosition;
	}

	void Update () {
	}


	/// <summary>
	/// Tries the Packet texture cache by user id first. On a miss, VK asks MyVKLibrary for the
	/// user's id and photo_100 and replies into GetParamsFromVKResult, while Google+ runs
	/// StartLoadGooglePlusURL. Any other type, or a missing scripts object or library, loads
	/// nothing.
	/// </summary>
	public void StartLoadPicture(byte socialNetType, string socialNetUrl) {
		if (socialNetUrl == null) {
			return;
		}

		Texture userPictureTexture = Packet.GetTextureByUserID (socialNetUrl);
		if (userPictureTexture != null) {
			UpdateUserProfileImage (userPictureTexture);
			return;	
		}

		if (socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_VK) {
			// Вконтактив
			GameObject scriptObject = GameObject.Find("scripts");
			if (scriptObject == null) {
				return;
			}
			MyVKLibrary scriptVKLibrary = scriptObject.GetComponent<MyVKLibrary>();
			if (scriptVKLibrary == null) {
				return;
			}
			scriptVKLibrary.StartGetUsersParams(gameObject.name, "GetParamsFromVKResult", socialNetUrl, "id, photo_100");
		} else if (socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_GOOGLE_PLUS) {
			// Гуглик
			StartCoroutine(StartLoadGooglePlusURL(socialNetUrl));
		}
	}

	/// <summary>
	/// Needs a non-empty id and a reply longer than 7 characters, read as JSON whose image.url
	/// holds the picture address. Any missing key, bad cast or short URL is caught silently, so the
	/// card keeps its current picture.
	/// </summary>
	public System.Collections.IEnumerator  StartLoadGooglePlusURL(string socialNetUrl) {
		if (socialNetUrl != null && socialNetUrl.Length > 0) {
			WWW www = new WWW(googlePlusUserURL + socialNetUrl);
			yield return www;
			if (www.text != null && www.text.Length > 7) {

				try {
					var dict  = Json.Deserialize(www.text) as Dictionary<string, object>;		

					var dict2 = dict["image"] as Dictionary<string, object>;		
					string userPictureURL = (string)dict2["url"];
					if (userPictureURL == null || userPictureURL.Length < 7) {
						throw new System.Exception("No image2");
					}

					// A final query part starting with sz= is replaced to request size 128, and
					// the earlier parts are kept. Example: a?b?sz=50 splits into a, b and sz=50
					// and becomes a?b?sz=128.
					string[] es = userPictureURL.Split (new char[]{ '?' });
					if (es.Length > 1 && es [es.Length - 1].StartsWith ("sz=")) {
						userPictureURL = es [0];
						for (int i = 1; i < es.Length - 1; i++) {
							userPictureURL = userPictureURL + "?" + es[i];
						}
						userPictureURL = userPictureURL + "?sz=128";
					}

					// The cache is keyed by user id and picture URL; only a miss triggers the
					// download.
					Texture  userPictureTexture = Packet.GetTextureByUserIDAndURL(socialNetUrl, userPictureURL);
					if (userPictureTexture != null) {
						UpdateUserProfileImage (userPictureTexture);
					} else {
						StartCoroutine(StartLoadSocialPictureTexture(socialNetUrl, userPictureURL));		
					}
				} catch {
					// Тоже ошибка
				}
			} else {
				// Ошибка
			}
		}
	}



	/// <summary>
	/// Parses a VK reply shaped as {"response":[{"id":…,"photo_100":…}]} and uses only the first
	/// user. The id must come out of the JSON as a boxed long or the cast throws, and every failure
	/// is swallowed. With no photo_100 the URL stays empty, and the download coroutine then does
	/// nothing.
	/// </summary>
	public void GetParamsFromVKResult(string userParams) {
		try {
			var userResponse = Json.Deserialize(userParams) as Dictionary<string, object>;		

			var dictList = (List<object>)userResponse["response"];
			
			var dict = dictList[0] as Dictionary<string, object>;

			long socialNetUrlLongVal = (long)dict["id"];		
			string socialNetUrl = socialNetUrlLongVal.ToString ();
			string userPictureURL = string.Empty;
			if (dict.ContainsKey ("photo_100")) {
				userPictureURL = (string)dict ["photo_100"];
			}

			Texture userPictureTexture = Packet.GetTextureByUserIDAndURL(socialNetUrl, userPictureURL);
			if (userPictureTexture != null) {
				UpdateUserProfileImage (userPictureTexture);
			} else {
				StartCoroutine(StartLoadSocialPictureTexture(socialNetUrl, userPictureURL));		
			}
		} catch (System.Exception) {
			
		}
	}


	/// <summary>
	/// Downloads the picture and stores it in the Packet cache only when the request reports no
	/// error.
	/// </summary>
	public System.Collections.IEnumerator StartLoadSocialPictureTexture(string socialNetUrl, string pictureURL) {
		if (pictureURL != null && pictureURL.Length > 0) {
			Texture picture = null;
			if (picture == null) {
				WWW w = new WWW (pictureURL);
				yield return w;
				if (string.IsNullOrEmpty(w.error)) {
					picture = w.texture;
					Packet.AddTextureAndURLForUserID (socialNetUrl, pictureURL, picture);
				}
			}

			// Applies the result only if the card still shows this user; after a failed download
			// picture is null, so the card falls back to the default avatar.
			if (socialNetUrl == socialNetURL_) {
				UpdateUserProfileImage (picture);
			}
		}
	}


	/// <summary>
	/// A null texture, or one that is not a Texture2D, throws into the catch, which restores the
	/// default avatar sprite.
	/// </summary>
	public void UpdateUserProfileImage(Texture socialNetPictureTexture) {
		
		try {
			if (socialNetPictureTexture == null) {
				throw new System.Exception();
			}
			
			// Skips rebuilding when the same texture is already shown. The new sprite takes its
			// rect origin and pivot from the default avatar sprite but uses the full size of the
			// texture.
			if (socialNetPictureTexture != userProfileImage.sprite.texture) {
				Rect r = userProfileAvaImage.sprite.rect;
				r.width = (float)socialNetPictureTexture.width;
				r.height = (float)socialNetPictureTexture.height;
				
				Vector2 v2 = userProfileAvaImage.sprite.pivot;
				
				Sprite sprite = Sprite.Create((Texture2D)socialNetPictureTexture, r, v2);
				userProfileImage.sprite = sprite;
			}

		} catch {
			userProfileImage.sprite = userProfileAvaImage.sprite;
		}
	}


	/// <summary>
	/// Flips the share flag and shows or hides its check mark to match.
	/// </summary>
	public void ShowSocialURLClick () {
		if (flgShowSocialURLToOther_) {
			flgShowSocialURLToOther_ = false;
		} else {
			flgShowSocialURLToOther_ = true;
		}
		checkShowSocialURL.SetActive (flgShowSocialURLToOther_);
	}

	/// <summary>
	/// Does nothing without a stored id. For VK a numeric id is prefixed with id, so 12345 opens
	/// id12345, while a screen name is appended unchanged; for Google+ the id is appended to the
	/// profile path.
	/// </summary>
	public void ShowProfileURL() {
		if (socialNetURL_ == null || socialNetURL_.Length <= 0)
			return;
		if (socialNetType_ == (int)ScoialNetID.SCOIAL_NET_ID_VK) {
			string url = "http://vk.com/";
			long k;
			if (long.TryParse(socialNetURL_, out k)) {
				url = url + "id";
			}
			url = url + socialNetURL_.ToString();
			
			Application.OpenURL(url);
		} else if (socialNetType_ == (int)ScoialNetID.SCOIAL_NET_ID_GOOGLE_PLUS) {
			string url = "https://plus.google.com/u/0/" + socialNetURL_;
			
			Application.OpenURL(url);
		}
	}


	public void UpdateUserProfilePanel(byte socialNetType, string socialNetURL, string socialNetName, Texture socialNetPictureTexture, uint userID, uint Wins, uint Fails, uint Cups, uint CupsPlace, ushort MaxTower, uint MaxTowerPlace, uint CoinsNum, bool flgShowSocialURLToOther, bool flgShowExitEnter) {
		// Clears all network icons and the six crowns first, so nothing from the previous profile
		// stays visible.
		fbUserIcon.enabled = false;
		gplusUserIcon.enabled = false;
		vkUserIcon.enabled = false;
		socialNetType_ = socialNetType;
		socialNetURL_ = socialNetURL;

		utils.sDisableAllImages (crownGoldImage);
		utils.sDisableAllImages (crownSilverImage);
		utils.sDisableAllImages (crownBronzeImage);

		utils.sDisableAllImages (crownGoldImage2);
		utils.sDisableAllImages (crownSilverImage2);
		utils.sDisableAllImages (crownBronzeImage2);

		// With a social network, the name falls back to the user id when no name is given, and
		// both places are shown. Without one, the else branch shows the id as the name, the
		// default avatar and --- for both places.
		if (socialNetType != (int)ScoialNetID.SCOIAL_NET_ID_NONE) {
			if (socialNetName != null)
				GameObject.Find("userProfileName").GetComponent<Text>().text = socialNetName;
			else 
				GameObject.Find("userProfileName").GetComponent<Text>().text = userID.ToString();
		
			UpdateUserProfileImage (socialNetPictureTexture);
			userProfileCupsPlace.text = CupsPlace.ToString();
			userProfileMaxTowerPlace.text = MaxTowerPlace.ToString();

			// Counts crowns placed in the upper slot, so the tower crown knows whether to drop to
			// the lower one.
			int plusPosCrownCount = 0;
			if (CupsPlace >= 1 && CupsPlace <= 3) {
				GameObject selIcon = null;
				if (CupsPlace == 1) {
					selIcon = crownGoldImage;
				} else if (CupsPlace == 2) {
					selIcon = crownSilverImage;
				} else  if (CupsPlace == 3) {
					selIcon = crownBronzeImage;
				}
				if (selIcon != null) {
					selIcon.GetComponent<RectTransform> ().localPosition = crownUpPosition;
					selIcon.GetComponent<Image> ().enabled = true;
				}
				plusPosCrownCount++;
			}

			// A tower place of 1 to 3 shows the matching second crown, in the lower slot if a cups
			// crown is shown and in the upper slot otherwise. Example: CupsPlace 5 and
			// MaxTowerPlace 2 put crownSilverImage2 in the upper slot.
			if (MaxTowerPlace >= 1 && MaxTowerPlace <= 3) {
				GameObject selIcon = null;
				if (MaxTowerPlace == 1) {
					selIcon = crownGoldImage2;
				} else if (MaxTowerPlace == 2) {
					selIcon = crownSilverImage2;
				} else  if (MaxTowerPlace == 3) {
					selIcon = crownBronzeImage2;
				}
				if (selIcon != null) {
					if (plusPosCrownCount > 0) {
						selIcon.GetComponent<RectTransform> ().localPosition = crownDownPosition;
						selIcon.GetComponent<Image> ().enabled = true;
					} else {
						selIcon.GetComponent<RectTransform> ().localPosition = crownUpPosition;
						selIcon.GetComponent<Image> ().enabled = true;
					}

				}
			}

			// While signed in, the sign-out group replaces the sign-in group, and only the exit
			// button and icon of the current network stay enabled; type 3 uses the fb pair.
			utils.sDisableAllImagesAndText (socialEnterGroup);
			utils.sEnableAllImagesAndText (socialExitGroup);
			fbExitButton.enabled = false;
			gplusExitButton.enabled = false;
			vkExitButton.enabled = false;
			if (socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_VK) {
				vkUserIcon.enabled = true;
				vkExitButton.enabled = true;
			} else if (socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_GOOGLE_PLUS) {
				// Г+
				gplusUserIcon.enabled = true;
				gplusExitButton.enabled = true;
			} else if (socialNetType == 3) {
				// FB
				fbUserIcon.enabled = true;
				fbExitButton.enabled = true;
			}
		} else {
			userProfileName.text = userID.ToString();
			userProfileImage.sprite = userProfileAvaImage.sprite;
			userProfileCupsPlace.text = "---";
			userProfileMaxTowerPlace.text = "---";
			utils.sDisableAllImagesAndText (socialExitGroup);
			utils.sEnableAllImagesAndText (socialEnterGroup);
		}

		// Without the enter and exit controls, both groups are hidden and the panel height shrinks
		// to 562. With them the height is 725, and the share check mark shows the flag passed in.
		if (flgShowExitEnter == false) {
			utils.sDisableAllImagesAndText (socialExitGroup);
			utils.sDisableAllImagesAndText (socialEnterGroup);
			float x = userProfilePanel.GetComponent<RectTransform>().sizeDelta.x;
			float y = 562;
			userProfilePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(x, y);
		} else {
			float x = userProfilePanel.GetComponent<RectTransform>().sizeDelta.x;
			float y = 725;
			userProfilePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(x, y);

			checkShowSocialURL.SetActive (flgShowSocialURLToOther);
		}

		userProfileId.text = userID.ToString();
		userProfileCups.text = Cups.ToString();
		userProfileWins.text = Wins.ToString();
		userProfileFails.text = Fails.ToString();
		userProfileMaxTower.text = MaxTower.ToString();
		userProfileCoins.text = CoinsNum.ToString();

		// Places the gold icon 10 units left of the coin text, measured by the smaller of its rect
		// width and preferred width. Example: a rect width of 120 and a preferred width of 80 put
		// the icon at x = -90.
		float g_width = userProfileCoins.GetComponent<RectTransform> ().rect.width;
		if (g_width > userProfileCoins.preferredWidth) {
			g_width = userProfileCoins.preferredWidth;
		}
		
		Vector3 pos = userProfileGold.GetComponent<RectTransform> ().localPosition;
		pos.x = -g_width - 10f;
		userProfileGold.GetComponent<RectTransform> ().localPosition = pos;
		

		// Listeners are cleared before adding, so repeated calls leave a single ShowProfileURL
		// handler; when sharing is off, the button is disabled and its listeners removed.
		flgShowSocialURLToOther_ = flgShowSocialURLToOther;
		if (flgShowSocialURLToOther_) {
			userProfileImage.GetComponent<Button> ().enabled = true;
			userProfileImage.GetComponent<Button>().onClick.RemoveAllListeners();
			userProfileImage.GetComponent<Button>().onClick.AddListener(()=>{ShowProfileURL();});
		} else {
			if (userProfileImage.GetComponent<Button> ().enabled) {
				userProfileImage.GetComponent<Button>().onClick.RemoveAllListeners();
				userProfileImage.GetComponent<Button> ().enabled = false;
			}
		}
	}
}
