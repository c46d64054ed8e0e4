/*
 * Runs a countdown on a button until the next wheel spin. Each frame it compares ClientWork's
 * user.insideTimeToWheelSpin with Time.realtimeSinceStartup. While time remains, the button is
 * disabled and shows hh:mm:ss. Once the time passes, the button shows the localized "Get bonus!"
 * text and is enabled. Start disables the button first.
 */
using UnityEngine;
using UnityEngine.UI;

public class prizePanelScript : MonoBehaviour
{
	GameObject prizeTimeText;
	ClientWork clientWork;
	string getBonusStr;
	
	void Start ()
	{
		clientWork = GameObject.Find("scripts").GetComponent<ClientWork>();
		
		prizeTimeText = utils.FindChildByName(gameObject, "prizeTimeText");
		getBonusStr = localizationScript.LocalizeString("Get bonus!");
		GetComponent<Button>().enabled = false;
	}
	
	void Update ()
	{
		if (prizeTimeText == null  || clientWork == null)
		{
			return;
		}
		
		float nowTime = Time.realtimeSinceStartup;
		if (clientWork.user.insideTimeToWheelSpin > nowTime)
		{
			if (GetComponent<Button>().enabled)
			{
				GetComponent<Button>().enabled = false;
			}
			
			float diffTime = clientWork.user.insideTimeToWheelSpin - nowTime;
			// With 3725.5 s left this gives 1 hour, 62 % 60 = 2 minutes and 3725 % 60 = 5 seconds,
			// which shows as "01:02:05".
			prizeTimeText.GetComponent<Text>().text
				= string.Format("{0:00}:{1:00}:{2:00}", (int) (diffTime / 3600), ((int)(diffTime / 60)) % 60, ((int)diffTime) % 60);
		}
		else
		{
			// The text and button are set only when the button first switches on, not again on
			// every frame after that.
			if (!GetComponent<Button>().enabled)
			{
				prizeTimeText.GetComponent<Text>().text = getBonusStr;
				GetComponent<Button>().enabled = true;
			}
		}
	}
}
