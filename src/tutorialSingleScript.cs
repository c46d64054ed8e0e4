/*
 * Runs the single-player tutorial the same way as the online one. Screens named tutorialN under
 * canvasTutorial are stepped through by Next clicks that spend utils.tutorScreensNum. The single
 * scene loads once the budget runs out or a screen is missing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class tutorialSingleScript : MonoBehaviour {

	public int currTutorialID = 0;

	private GameObject canvasTutorial = null;
	private GameObject currTutorial = null;


	void Start () {
		canvasTutorial = GameObject.Find("canvasTutorial");
		localizationScript.LocalizeGameObject(canvasTutorial);
		for (int i = 0; i < 128; i++) {
			GameObject g = utils.FindChildByName(canvasTutorial, "tutorial" + i.ToString());
			if (g == null) break;
			g.SetActive(false);
		}
		if (SetTutorial(utils.tutorStartScreenID) == false) {
			Application.LoadLevel("single");
		}

	}


	bool SetTutorial(int id) {
		if (currTutorial != null)
			currTutorial.SetActive(false);
		
		currTutorial = utils.FindChildByName(canvasTutorial, "tutorial" + id);
		if (currTutorial == null)
			return false;
		
		currTutorial.SetActive(true);
		currTutorialID = id;

		// Screen 1 shows a stone count of 1, and every other screen shows 4.
		if (currTutorialID == 1) {
			// Камни
			GameObject.Find("stoneCountText").GetComponent<Text>().text = "1";
		} else {
			GameObject.Find("stoneCountText").GetComponent<Text>().text = "4";
		}

		return true;
	}



	public void buttonNextClick() {
		
		utils.tutorScreensNum--;
		if (utils.tutorScreensNum <= 0 || SetTutorial (currTutorialID + 1) == false) {
			// Marks completion by storing 2 under singleTutorial.
			EncryptedPlayerPrefs.SetInt ("singleTutorial", 2);
			Application.LoadLevel ("single");
		}

	}


}
