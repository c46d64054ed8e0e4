/*
 * Drives the online-mode tutorial, where each screen is a child of canvasTutorial named tutorial0,
 * tutorial1 and so on, and only one screen is active at a time. Start hides them all, opens screen
 * utils.tutorStartScreenID and fills in sample player stats. Each Next click spends one unit of
 * utils.tutorScreensNum and advances one screen. When that budget is spent or the next screen is
 * absent, the tutorial is marked done and the room scene loads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class tutorialOnlineScript : MonoBehaviour {

	public int currTutorialID = 0;

	private GameObject canvasTutorial = null;
	private GameObject currTutorial = null;


	void Start () {
		canvasTutorial = GameObject.Find("canvasTutorial");
		localizationScript.LocalizeGameObject(canvasTutorial);
		// Hides consecutive screens from tutorial0 upward, stopping at the first missing number,
		// with 128 as the cap.
		for (int i = 0; i < 128; i++) {
			GameObject g = utils.FindChildByName(canvasTutorial, "tutorial" + i.ToString());
			if (g == null) break;
			g.SetActive(false);
		}
		// A start id with no matching screen skips the tutorial and goes straight to room.
		if (SetTutorial(utils.tutorStartScreenID) == false) {
			Application.LoadLevel("room");
		}

		GameObject g_player1WinCountText = utils.FindChildByName(canvasTutorial, "player1WinCountText");
		GameObject g_player1FailCountText = utils.FindChildByName(canvasTutorial, "player1FailCountText");
		GameObject g_player1TowerCountText = utils.FindChildByName(canvasTutorial, "player1TowerCountText");
		GameObject g_player2WinCountText = utils.FindChildByName(canvasTutorial, "player2WinCountText");
		GameObject g_player2FailCountText = utils.FindChildByName(canvasTutorial, "player2FailCountText");
		GameObject g_player2TowerCountText = utils.FindChildByName(canvasTutorial, "player2TowerCountText");
		// Fixed sample numbers for the mock match screen; each label is optional and is skipped
		// when absent.
		if (g_player1WinCountText  != null)  g_player1WinCountText.GetComponent<Text>().text = localizationScript.LocalizeString("Wins:") + " 26";        
		if (g_player1FailCountText != null)  g_player1FailCountText.GetComponent<Text>().text = localizationScript.LocalizeString("Defeats:") + " 12";        
		if (g_player1TowerCountText != null) g_player1TowerCountText.GetComponent<Text>().text = localizationScript.LocalizeString("Tower:") + " 25";        
		if (g_player2WinCountText  != null)  g_player2WinCountText.GetComponent<Text>().text = localizationScript.LocalizeString("Wins:") + " 12";        
		if (g_player2FailCountText != null)  g_player2FailCountText.GetComponent<Text>().text = localizationScript.LocalizeString("Defeats:") + " 3";        
		if (g_player2TowerCountText != null) g_player2TowerCountText.GetComponent<Text>().text = localizationScript.LocalizeString("Tower:") + " 0";   
	}


	/// <summary>
	/// Returns false when no screen carries this id; in that case the previous screen is already
	/// hidden and currTutorial is left null.
	/// </summary>
	bool SetTutorial(int id) {
		if (currTutorial != null)
			currTutorial.SetActive(false);
		
		currTutorial = utils.FindChildByName(canvasTutorial, "tutorial" + id);
		if (currTutorial == null)
			return false;
		
		currTutorial.SetActive(true);
		currTutorialID = id;

		// Screens 0 and 1 show coinsPanel and hide the in-game HUD, while later screens do the
		// reverse. Later screens show 400 coins, 10 stones on screen 4 and 0 elsewhere, and screen
		// 5 hides the chat button again.
		if (currTutorialID == 0 || currTutorialID == 1) {
			// Выключить монетки и камни
			utils.sEnableAllImagesAndText(GameObject.Find("coinsPanel"));
			utils.sDisableAllImagesAndText(GameObject.Find("stoneCountButton"));
			utils.sDisableAllImagesAndText(GameObject.Find("coinsPanelGame"));
			utils.sDisableAllImagesAndText(GameObject.Find("chatButton"));
			utils.sDisableAllImagesAndText(GameObject.Find("pauseButton"));
		} else {
			// Включить монетки и камни
			utils.sDisableAllImagesAndText(GameObject.Find("coinsPanel"));
			utils.sEnableAllImagesAndText(GameObject.Find("stoneCountButton"));
			utils.sEnableAllImagesAndText(GameObject.Find("coinsPanelGame"));
			utils.sEnableAllImagesAndText(GameObject.Find("chatButton"));
			utils.sEnableAllImagesAndText(GameObject.Find("pauseButton"));
			GameObject.Find("coinsTextGame").GetComponent<Text>().text = "400";
			if (currTutorialID == 4) {
				GameObject.Find("stoneCountText").GetComponent<Text>().text = "10";
			} else {
				GameObject.Find("stoneCountText").GetComponent<Text>().text = "0";
			}
			if (currTutorialID == 5) {
				utils.sDisableAllImagesAndText(GameObject.Find("chatButton"));
			}
		}
		
		return true;
	}



	public void buttonNextClick() {
		
		utils.tutorScreensNum--;
		// The || short-circuits, so a spent budget ends the tutorial without opening another
		// screen. Example: a budget of 3 starting on screen 2 shows screens 3 and 4, and the third
		// click leaves.
		if (utils.tutorScreensNum <= 0 || SetTutorial (currTutorialID + 1) == false) {
			// Stores 2 under onlineTutorial and the running Application.version under
			// tutorAppVersion before leaving.
			EncryptedPlayerPrefs.SetInt ("onlineTutorial", 2);
			string lastRunVersion = EncryptedPlayerPrefs.GetString ("tutorAppVersion", string.Empty);
			if (lastRunVersion != Application.version) {
				EncryptedPlayerPrefs.SetString ("tutorAppVersion", Application.version);
			}

			Application.LoadLevel ("room");
		}

	}


}
