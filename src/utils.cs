/*
 * Helpers for a Unity UI scene: recursive walks over a GameObject's hierarchy that show, hide or
 * fade Image and Text components and start or stop animations, child lookup by name or tag, audio
 * control through scene objects found by name ("sfx", "music"), scene changes, avatar loading,
 * crown badges and a plain HTTP fetch. Most helpers exist twice, as an instance method and as an
 * "s"-prefixed static method, and both behave the same. The audio helpers all share the
 * AudioSource on "sfx", so a clip or loop set by one call stays in place for the next. The second
 * class moves a coin sprite to a target and, once it arrives, plays a sound, updates a counter
 * text and destroys itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Net;
using System.IO;

public class utils : MonoBehaviour {

	/// <summary>
	/// File name of the avatar image, joined to Application.persistentDataPath when it is read.
	/// </summary>
	public const string cUserAvatarName = "useravatar.jpg";

	/// <summary>
	/// Static, so these values survive scene loads; the menu buttons reset them to 0 and
	/// int.MaxValue before loading a tutorial scene.
	/// </summary>
	public static int tutorStartScreenID;
	public static int tutorScreensNum = int.MaxValue;

	/// <summary>
	/// Treats (x, y) as a unit vector, so x must lie in -1..1 (outside it Acos gives NaN). Acos
	/// gives 0..180 degrees; a negative or zero y mirrors it into 180..360. Example: (0, 1) gives
	/// 90, (0, -1) gives 360 - 90 = 270, and (1, 0) has y not above 0 and gives 360 - 0 = 360.
	/// </summary>
	public float DegreeFromVector(float x, float y)
	{
		if ((y) > 0) {
			return Mathf.Acos (x) * 180 / Mathf.PI;
		} else {
			return 360 - Mathf.Acos (x) * 180 / Mathf.PI;
		}
	}

	/// <summary>
	/// Same rule as the (x, y) overload, applied to the vector's components.
	/// </summary>
	public float DegreeFromVector(Vector2 vec)
	{
		if ((vec.y) > 0) {
			return Mathf.Acos (vec.x) * 180 / Mathf.PI;
		} else {
			return 360 - Mathf.Acos (vec.x) * 180 / Mathf.PI;
		}
	}

	//перебирает все дочерние, пока не найдем объект с name. Ищем только 1ый
	public static GameObject FindChildByName (GameObject obj, string name)
	{
		// The root itself is never compared, only its descendants.
		if (obj == null || name == null) {
			return null;
		}
		
		// Depth-first: each child's name is checked before its own subtree is searched, so a match
		// nearer the front of the child order wins over a later sibling even if that sibling is
		// shallower.
		for (int iChild = 0; iChild < obj.transform.childCount; iChild ++) {
			GameObject child = obj.transform.GetChild(iChild).gameObject;
			
			if (child.name == name) {
				return child;
			} else {
				GameObject searchResult = FindChildByName (child, name);
				if (searchResult != null) {
					return searchResult;
				}
			}
		}
		return null;
	}

	//перебирает только первые дочерние на наличие тега tagName
	public static GameObject[] FindChildObjectsWithTag (GameObject obj, string tagName)
	{
		// Only direct children are checked. obj must not be null. Counting first lets the result
		// array be sized exactly.
		int iNumChilds = 0;
		foreach (Transform child in obj.transform) {
			if (child.tag == tagName) {
				iNumChilds++;
			}
		}

		// No match returns null, not an empty array, so callers must check for null.
		if (iNumChilds < 1) {
			return null;
		}

		GameObject[] taggedChilds = new GameObject[iNumChilds];

		int iActChild = 0;

		foreach (Transform child in obj.transform) {
			if (child.tag == tagName) {
				taggedChilds[iActChild] = child.gameObject;

				iActChild ++;
				if (iActChild >= iNumChilds) {
					break;
				}
			}
		}
		
		return taggedChilds;
	}

	//Анимации image/text
	//включаем все видимости image/text у всех дочерних объектов начиная с gObject, запускаем анимации
	public void enableAllAndPlayAnimations(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}

		// Each component is looked up and left alone if absent, so objects without it are skipped
		// but their children are still visited.
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = true;
		}

		if (gObject.GetComponent<Text>() != null) {
			gObject.GetComponent<Text>().enabled = true;
		}

		//playing
		if (gObject.GetComponent<Animator>() != null) {
            // The Animator is enabled before Play so that a component switched off by the disable
            // helpers starts again.
            gObject.GetComponent<Animator>().enabled = true;
			gObject.GetComponent<Animator>().Play(0);
		}

		//playing
        if (gObject.GetComponent<Animation>() != null)
        {
            gObject.GetComponent<Animation>().enabled = true;
            gObject.GetComponent<Animation>().Play();
        }
		
		// Recurses over every child, so the whole subtree is enabled and started, not just the
		// given object.
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild ++)
		{
			enableAllAndPlayAnimations(gObject.transform.GetChild(iChild).gameObject);
		}

	}

	/// <summary>
	/// Static copy of enableAllAndPlayAnimations with the same behaviour.
	/// </summary>
	public static void sEnableAllAndPlayAnimations(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = true;
		}
		
		if (gObject.GetComponent<Text>() != null) {
			gObject.GetComponent<Text>().enabled = true;
		}
		
		//playing
		if (gObject.GetComponent<Animator>() != null) {
            gObject.GetComponent<Animator>().enabled = true;
			gObject.GetComponent<Animator>().Play(0);
		}
		
		//playing
        if (gObject.GetComponent<Animation>() != null)
        {
            gObject.GetComponent<Animation>().enabled = true;
            gObject.GetComponent<Animation>().Play();
        }
		
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild ++)
		{
			sEnableAllAndPlayAnimations(gObject.transform.GetChild(iChild).gameObject);
		}
		
	}


	/// <summary>
	/// Turns off only Image components in the whole subtree; Text and animations keep their state.
	/// </summary>
	public void disableAllImages(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = false;
		}

		for (int iChild = 0; iChild < gObject.transform.childCount; iChild++) {
			disableAllImages(gObject.transform.GetChild(iChild).gameObject);
		}

	}

	//Text 

	public void disableAllText(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		if (gObject.GetComponent<Text>() != null) {
			gObject.GetComponent<Text>().enabled = false;
		}
		
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild++) {
			disableAllText(gObject.transform.GetChild(iChild).gameObject);
		}
	}

	//Image + Text 

	public void disableAllImagesAndText(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = false;
		}
		
		if (gObject.GetComponent<Text>() != null) {
			gObject.GetComponent<Text>().enabled = false;
		}
		
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild++) {
			disableAllImagesAndText(gObject.transform.GetChild(iChild).gameObject);
		}
		
	}

	/// <summary>
	/// Static copy of disableAllImages.
	/// </summary>
	public static void sDisableAllImages(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = false;
		}
		
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild++) {
			sDisableAllImages(gObject.transform.GetChild(iChild).gameObject);
		}
		
	}

	/// <summary>
	/// Static copy of disableAllImagesAndText.
	/// </summary>
	public static void sDisableAllImagesAndText(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = false;
		}
		
		if (gObject.GetComponent<Text>() != null) {
			gObject.GetComponent<Text>().enabled = false;
		}
		
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild++) {
			sDisableAllImagesAndText(gObject.transform.GetChild(iChild).gameObject);
		}		
	}

	/// <summary>
	/// Only the alpha channel changes; the RGB of each Image and Text colour is kept. Color is a
	/// struct, so it is copied out, edited and written back.
	/// </summary>
	public static void sSetAlphaAllImagesAndText(GameObject gObject, float alpha)
	{
		if (gObject == null) {
			return;
		}
		
		if (gObject.GetComponent<Image>() != null) {
			Color c = gObject.GetComponent<Image>().color;
			c.a = alpha;
			gObject.GetComponent<Image>().color = c;
		}
		
		if (gObject.GetComponent<Text>() != null) {
			Color c = gObject.GetComponent<Text>().color;
			c.a = alpha;
			gObject.GetComponent<Text>().color = c;
		}
		
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild++) {
			sSetAlphaAllImagesAndText(gObject.transform.GetChild(iChild).gameObject, alpha);
		}		
	}

	/// <summary>
	/// Like enableAllAndPlayAnimations but leaves Text components as they are.
	/// </summary>
	public void enableImageAndPlayAnimation(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		//включаем image
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = true;
		}
		
		//запускаем анимацию
		if (gObject.GetComponent<Animator>() != null) {
            gObject.GetComponent<Animator>().enabled = true;
			gObject.GetComponent<Animator>().Play(0);
		}

        if (gObject.GetComponent<Animation>() != null)
        {
            gObject.GetComponent<Animation>().enabled = true;
			gObject.GetComponent<Animation>().Play();
		}
		
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild ++)
		{
			enableImageAndPlayAnimation(gObject.transform.GetChild(iChild).gameObject);
		}
	}

	/// <summary>
	/// Disabling the Animator or Animation only stops it; nothing rewinds it, so a later enable
	/// resumes from Unity's own state handling.
	/// </summary>
	public void disableAllAndAnimations(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		//отключаем видимость
		if (gObject.GetComponent<Text>() != null) {
			gObject.GetComponent<Text>().enabled = false;
		}
		
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = false;
		}

		//отключаем анимации
		if (gObject.GetComponent<Animator>() != null) {
            gObject.GetComponent<Animator>().enabled = false;
		}

        if (gObject.GetComponent<Animation>() != null)
        {
            gObject.GetComponent<Animation>().enabled = false;
		}
		
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild ++)
		{
			disableAllAndAnimations(gObject.transform.GetChild(iChild).gameObject);
		}
	}

	/// <summary>
	/// Static copy of disableAllAndAnimations.
	/// </summary>
	public static void sDisableAllAndAnimations(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		//отключаем видимость
		if (gObject.GetComponent<Text>() != null) {
			gObject.GetComponent<Text>().enabled = false;
		}
		
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = false;
		}

        //отключаем анимации
        if (gObject.GetComponent<Animator>() != null)
        {
            gObject.GetComponent<Animator>().enabled = false;
        }

        if (gObject.GetComponent<Animation>() != null)
        {
            gObject.GetComponent<Animation>().enabled = false;
        }

        for (int iChild = 0; iChild < gObject.transform.childCount; iChild++)
        {
            sDisableAllAndAnimations(gObject.transform.GetChild(iChild).gameObject);
        }
	}

	public void enableAllImagesAndText(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = true;
		}
		
		if (gObject.GetComponent<Text>() != null) {
			gObject.GetComponent<Text>().enabled = true;
		}
		
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild ++)
		{
			enableAllImagesAndText(gObject.transform.GetChild(iChild).gameObject);
		}
		
	}

	public static void sEnableAllImagesAndText(GameObject gObject)
	{
		if (gObject == null) {
			return;
		}
		
		if (gObject.GetComponent<Image>() != null) {
			gObject.GetComponent<Image>().enabled = true;
		}
		
		if (gObject.GetComponent<Text>() != null) {
			gObject.GetComponent<Text>().enabled = true;
		}
		
		for (int iChild = 0; iChild < gObject.transform.childCount; iChild ++)
		{
			sEnableAllImagesAndText(gObject.transform.GetChild(iChild).gameObject);
		}
		
	}

	/// <summary>
	/// If "sfx" is missing the method returns at once, so music and the saved setting stay
	/// unchanged; if "music" is missing the saved setting is not updated either. Both objects must
	/// carry an AudioSource.
	/// </summary>
	public static void sSetAudioVolume(float volume)
	{
		GameObject gameObjectSFX = GameObject.Find("sfx");
		
		if (gameObjectSFX == null) {
			return;
		}
		
		gameObjectSFX.GetComponent<AudioSource>().volume = volume;

		// Exactly 0 mutes as well as setting volume; any other value unmutes.
		if (volume == 0) {
			gameObjectSFX.GetComponent<AudioSource>().mute = true;
		} else {
			gameObjectSFX.GetComponent<AudioSource>().mute = false;
		}
		
		
		GameObject gameObjectMusic = GameObject.Find("music");
		
		if (gameObjectMusic == null) {
			return;
		}
		
		gameObjectMusic.GetComponent<AudioSource>().volume = volume;
		
		if (volume == 0) {
			gameObjectMusic.GetComponent<AudioSource>().mute = true;
		} else {
			gameObjectMusic.GetComponent<AudioSource>().mute = false;
		}

		// Saves only on a change, so repeated calls with the same value do not write again.
		if (stats.data.volume != volume) {
			stats.data.volume = volume;
			stats.data.Save();
		}
	}

	/// <summary>
	/// Instance wrapper around sSetAudioVolume.
	/// </summary>
	public void SetAudioVolume(float volume) {
		sSetAudioVolume (volume);
	}
	
	public void loadLevel(string lvlName)
	{
		Application.LoadLevel (lvlName);
	}

	public void initPurchase(string name)
	{
        // The purchase is started with an empty string as the second argument.
        Unibiller.initiatePurchase(name, string.Empty);
	}

	/// <summary>
	/// Returns null when the file does not exist.
	/// </summary>
	public static byte[] LoadUserAvatarFile() {
		string filePath = Application.persistentDataPath + "/" + cUserAvatarName;

		if (System.IO.File.Exists(filePath)) {
			return System.IO.File.ReadAllBytes(filePath);
		}
		return null;
	}

	public static Sprite LoadUserAvatar() {
		byte[] fileData = LoadUserAvatarFile();
		if (fileData != null) {
			// The 2x2 size is only a starting size; LoadImage replaces it with the image's real
			// dimensions. The sprite covers the whole texture with a centred pivot.
			Texture2D tex = new Texture2D(2, 2);
			tex.LoadImage(fileData); //..this will auto-resize the texture dimensions.
			Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			return sprite;
		} else {
			return null;
		}
	}

	void Start()
	{
		// Keeps the device screen from dimming while the app runs; the setting is global, not tied
		// to this object.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public void playSearchPlayerOnline()
	{
		GameObject gameObjectSFX = GameObject.Find("sfx");
		
		if (gameObjectSFX == null) {
			return;
		}
		
		// Uses the first clip of the sounds component's searchPlayerOnline list and loops it on
		// the shared sfx source until sStopSFXPlayClip is called.
		gameObjectSFX.GetComponent<AudioSource>().clip = gameObjectSFX.GetComponent<sounds>().searchPlayerOnline[0];
		gameObjectSFX.GetComponent<AudioSource>().loop = true;
		gameObjectSFX.GetComponent<AudioSource>().Play ();
	}

	public static void sStopSFXPlayClip()
	{
		GameObject gameObjectSFX = GameObject.Find("sfx");
		
		if (gameObjectSFX == null) {
			return;
		}
		
		// Stop leaves the clip and loop flag set, so the next Play on this source repeats them
		// unless they are changed.
		gameObjectSFX.GetComponent<AudioSource>().Stop ();
	}

	public void stopSFXPlayClip()
	{
		sStopSFXPlayClip ();
	}
	
	public void playClickSound()
	{
		GameObject gameObjectSFX = GameObject.Find("sfx");
		
		if (gameObjectSFX == null) {
			return;
		}
		
		// Delegates to the sounds component on the same "sfx" object.
		gameObjectSFX.GetComponent<sounds>().playClickSound ();
	}

    /// <summary>
    /// Runs synchronously and blocks the caller until the response is read. Status codes 200 to 298
    /// count as success; any other status, or an exception while getting or reading the response,
    /// returns an empty string. WebRequest.Create sits outside the try, so a malformed address
    /// throws to the caller.
    /// </summary>
    public string GetHtmlFromUri(string resource)
    {
        string html = String.Empty;
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(resource);
        try
        {
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                bool isSuccess = (int)resp.StatusCode < 299 && (int)resp.StatusCode >= 200;
                if (isSuccess)
                {
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                    {
                        // The body is read 64 characters at a time, and only the characters each
                        // Read fills are appended.
                        char[] cs = new char[64];
                        int count;
                        while ((count = reader.Read(cs, 0, cs.Length)) > 0)
                        {
                            html += new string(cs, 0, count);
                        }
                    }
                }
            }
        }
        catch
        {
            return String.Empty;
        }
        return html;
    }

    public void UpdateRoomPlayerAvatar() {
        GameObject obj = GameObject.Find ("player1Avatar");
        if (obj == null) {
			return;
		}
		// Needs an object named "scripts" with a ClientWork component whose user is set.
		Texture userTexture = GameObject.Find("scripts").GetComponent<ClientWork>().user.GetUserSocialPictureTexture();

        if (userTexture != null) {
            // The existing sprite's pivot is reused so the new picture keeps it; the new sprite
            // spans the full texture.
            Sprite imageSprite = GameObject.Find ("player1Avatar").GetComponent<Image> ().sprite;
            Vector2 imagePivot = imageSprite.pivot;
            GameObject.Find ("player1Avatar").GetComponent<Image> ().sprite = Sprite.Create ((Texture2D)userTexture, new Rect (0f, 0f, userTexture.width, userTexture.height), imagePivot);
        }
    }

	/// <summary>
	/// All six crown children must exist under crownsElement, each with an Image, and crownsElement
	/// needs an Image of its own.
	/// </summary>
	public static void ShowCrownsIfNeed(GameObject crownsElement, uint cupsPlace, uint maxTowerPlace, byte socialNetType)
	{
		if (crownsElement == null) {
			return;
		}

		GameObject goldCrown1 = utils.FindChildByName(crownsElement, "goldCrownImage1");
		GameObject silverCrown1 = utils.FindChildByName(crownsElement, "silverCrownImage1");
		GameObject bronzeCrown1 = utils.FindChildByName(crownsElement, "bronzeCrownImage1");
		GameObject goldCrown2 = utils.FindChildByName(crownsElement, "goldCrownImage2");
		GameObject silverCrown2 = utils.FindChildByName(crownsElement, "silverCrownImage2");
		GameObject bronzeCrown2 = utils.FindChildByName(crownsElement, "bronzeCrownImage2");

		// All crowns are hidden first, so every early return leaves none showing.
		goldCrown1.SetActive(false);
		silverCrown1.SetActive(false);
		bronzeCrown1.SetActive(false);
		goldCrown2.SetActive(false);
		silverCrown2.SetActive(false);
		bronzeCrown2.SetActive(false);

		if (socialNetType == (int)ScoialNetID.SCOIAL_NET_ID_NONE) {
			return;
		}

		// Returns when neither place is in 1..3.
		if ((cupsPlace < 1 || cupsPlace > 3) && (maxTowerPlace < 1 || maxTowerPlace > 3)) {
			return;
		}

		GameObject crownToShow = null;
		
		// A cups place in 1..3 takes slot 1 and the tower place goes to slot 2; otherwise the
		// tower place moves up into slot 1. Example: cupsPlace 1 and maxTowerPlace 3 show
		// goldCrown1 and bronzeCrown2; cupsPlace 5 and maxTowerPlace 2 show only silverCrown1.
		if (cupsPlace == 1) {
			crownToShow = goldCrown1;
		} else if (cupsPlace == 2) {
			crownToShow = silverCrown1;
		} else if (cupsPlace == 3) {
			crownToShow = bronzeCrown1;
		} 
		if (crownToShow != null) {
			crownToShow.SetActive(true);
			// The crown's Image copies the container's enabled flag, so a crown shown inside a
			// hidden element stays invisible.
			crownToShow.GetComponent<Image>().enabled = crownsElement.GetComponent<Image>().enabled;
			
			crownToShow = null;
			
			if (maxTowerPlace == 1) {
				crownToShow = goldCrown2;
			} else if (maxTowerPlace == 2) {
				crownToShow = silverCrown2;
			} else if (maxTowerPlace == 3) {
				crownToShow = bronzeCrown2;
			} 
			
		} else {
			if (maxTowerPlace == 1) {
				crownToShow = goldCrown1;
			} else if (maxTowerPlace == 2) {
				crownToShow = silverCrown1;
			} else if (maxTowerPlace == 3) {
				crownToShow = bronzeCrown1;
			} 
		}

		if (crownToShow != null) {
			crownToShow.SetActive(true);
			crownToShow.GetComponent<Image>().enabled = crownsElement.GetComponent<Image>().enabled;
		}

	}
	
	public void GoToUpdateAppURL () {
        // Hands a fixed store address to the platform to open outside the app.
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.ixnevo.towerstones");
	}
	
	//разделение логики - до tutorStartScreenID и после (переключаем между менюшкой и туториалом в зависимости от того - прошли туториал или нет)
	//в MainMenu
	
	//Button "One vs One"
	public void PlayOneVsOneClick () {
		// A stored value of 0, or no value, means the tutorial has not been seen.
		int isTutorialHasShown = EncryptedPlayerPrefs.GetInt ("onlineTutorial", 0);
		if (isTutorialHasShown != 0) {
			Application.LoadLevel("room");
		} else {
			// The statics are reset so the tutorial starts from screen 0 and is not left with
			// values from an earlier run.
			utils.tutorStartScreenID = 0;
			utils.tutorScreensNum = int.MaxValue;
			Application.LoadLevel("tutorOnline");
		}
	}

	//Button "Single"
	public void PlaySingleClick () {
		// Same flow as PlayOneVsOneClick, keyed on "singleTutorial".
		int isTutorialHasShown = EncryptedPlayerPrefs.GetInt ("singleTutorial", 0);
		if (isTutorialHasShown != 0) {
			Application.LoadLevel("single");
		} else {
			utils.tutorStartScreenID = 0;
			utils.tutorScreensNum = int.MaxValue;
			Application.LoadLevel("tutorSingle");
		}
	}

	#region debug
	public static void DebugOut(string text) {
		UnityEngine.Debug.Log (text);
		GameObject gameObjectDebug = GameObject.Find("debug");
		if (gameObjectDebug != null) {
			// Each message is prefixed with a newline and appended, so the on-screen text keeps
			// growing.
			Text debugText = GameObject.Find("debug").GetComponent<Text>();
			debugText.text += "\n" + text;
		}
	}
	#endregion


	/// <summary>
	/// Screens taller than 800 pixels get a larger drag threshold: 8 plus 1 for each whole 85
	/// pixels above 800, capped at 50. Example: height 1920 gives (1920 - 800) / 85 = 13 by integer
	/// division, so a threshold of 21. At 800 or below the EventSystem is left unchanged.
	/// </summary>
	public static void UpdateEventSystem () {
		GameObject objectEventSystem = GameObject.Find("eventSystem");
		if (objectEventSystem != null && Screen.height > 800) {
			int addingNeeded = (Screen.height - 800) / 85;
			int threshold = 8 + addingNeeded;
			if (threshold > 50) {
				threshold = 50;
			}
			objectEventSystem.GetComponent<EventSystem>().pixelDragThreshold = threshold;
		}
	}
}

public class wheelCoinFly : MonoBehaviour {

	/// <summary>
	/// World position the coin flies to; only x and y matter, because distance and movement are
	/// computed with Vector2.
	/// </summary>
	public Vector3 targetPos;
	/// <summary>
	/// Value written into "wheelCoinsText" when the coin arrives.
	/// </summary>
	public uint coinsAfterFly;

	/// <summary>
	/// World units per second, scaled by Time.deltaTime in Update.
	/// </summary>
	public float moveSpeed = 70;
	
	// Use this for initialization
	void Start () {
	
	}

	/// <summary>
	/// Derives speed so the flight takes timeFly seconds from the current position. Example:
	/// distance 140 and timeFly 2 give moveSpeed 70. A time of 0 or a zero distance returns false
	/// and leaves moveSpeed unchanged.
	/// </summary>
	public bool SetTimeFlyToTarget(float timeFly)
	{
		if (timeFly == 0) {
			return false;
		}

		float distance = Vector2.Distance (gameObject.transform.position, targetPos);

		if (distance == 0) {
			return false;
		}

		moveSpeed = distance / timeFly;

		return true;
	}
	
	// Update is called once per frame
	void Update () {
		float distX = targetPos.x - gameObject.transform.position.x;
		float distY = targetPos.y - gameObject.transform.position.y;
		
		// The coin keeps moving while either remaining offset, target minus position, is above
		// 0.002; once both are at or below it, the arrival branch runs.
		if (distX > 0.002f || distY > 0.002f) {
			targetPos.z = gameObject.transform.position.z;
			gameObject.transform.position = Vector2.MoveTowards (
				gameObject.transform.position, targetPos, Time.deltaTime * moveSpeed);
		} else {

			GameObject gameObjectSFX = GameObject.Find("sfx");
			
			if (gameObjectSFX != null) {
				// Plays the first coinGift clip as a one-shot, so it does not replace whatever
				// clip is set on the sfx source.
				gameObjectSFX.GetComponent<AudioSource>().PlayOneShot(gameObjectSFX.GetComponent<sounds>().coinGift[0]);
			}

			if (coinsAfterFly >= 0) {
				GameObject gameObjectCoins = GameObject.Find ("wheelCoinsText");
				if (gameObjectCoins != null) {
					gameObjectCoins.GetComponent<Text>().text = coinsAfterFly.ToString();
				}
			}

			// Destroying the coin ends Update, so the arrival branch runs once.
			Destroy(gameObject.transform.gameObject);
		}
	}
}
