using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the coin count, raising it step by step after a coin gift instead of jumping to the new
/// total.
/// </summary>
public class coinsCountRefresher : MonoBehaviour
{
	ClientWork clientWork;
	GameObject sfx;
	uint nowMoney;									// показываемое игроку число монет
	const float cTimeDelayAddMoney = 0.15f;			// задержка во времени при добавлении монет
	
	/// <summary>
	/// These counters are static, so every instance of this script shares one animation.
	/// </summary>
	static float timeBetweenAddMoney;				// время с момента последнего добавления денег
	static uint addMoney;							// количество начисляемых денег на текущем этапе
	/// <summary>
	/// A gift added during a running animation is added to the pending amount, and the step size
	/// starts again from 2.
	/// </summary>
	static public void PlusAddValue(uint AddVal) {
		coinsCountRefresher.allAddValue += AddVal;
		coinsCountRefresher.timeBetweenAddMoney = 0;// начинается процесс добавления денег
		coinsCountRefresher.addMoney = 2;			// начальное значение на каждом этапе
	}
	
	private static uint allAddValue = 0;			// сколько всего монет пока не начислено
	
	void Start ()
	{
		clientWork = GameObject.Find ("scripts").GetComponent<ClientWork> ();
		// Resets the shared pending amount whenever any instance starts.
		coinsCountRefresher.allAddValue = 0;		// начисления монет пока нет
		sfx = GameObject.Find ("sfx");
	}
	
	void Update ()
	{
	
		if (clientWork == null) {					// если скрипт подключается ещё до подключения скрипта clientWork
			return;
		}
	
		if (coinsCountRefresher.allAddValue > 0) {	// если идёт начисление монет
		
			uint fullMoney = clientWork.user.CoinsNum;// реальная сумма монет на данный момент
		
			if (coinsCountRefresher.allAddValue > fullMoney) {
				// If more is pending than the player owns, the subtraction below would wrap the
				// unsigned value, so the animation is dropped and the real total is shown.
				coinsCountRefresher.allAddValue = 0;// чтобы монеты не убавлялись
			}
		
			coinsCountRefresher.timeBetweenAddMoney += Time.deltaTime;
			if (coinsCountRefresher.timeBetweenAddMoney >= coinsCountRefresher.cTimeDelayAddMoney && coinsCountRefresher.allAddValue > 0) {
				if (coinsCountRefresher.allAddValue <= coinsCountRefresher.addMoney) {
					coinsCountRefresher.allAddValue = 0;
				}
				else {
					coinsCountRefresher.allAddValue -= coinsCountRefresher.addMoney;
				}
				// The step grows by half each time in whole numbers: 2, 3, 4, 6, 9, 13.
				coinsCountRefresher.addMoney += coinsCountRefresher.addMoney / 2;// количество начисляемых денег растёт (с коэффициентом 1,5)
				if (sfx != null) {							// если функция проиграет ещё до подключения
					sfx.GetComponent<AudioSource>().PlayOneShot (sfx.GetComponent<sounds>().coinGift[0]);	// позвякиваем монетами
				}
				coinsCountRefresher.timeBetweenAddMoney = 0;// начинается новый этап
			}
			// Example: 100 owned with 20 pending shows 80.
			nowMoney = fullMoney - coinsCountRefresher.allAddValue;// то, что показываем игроку (не успели проиграть)
		
		}
		else {
			nowMoney = clientWork.user.CoinsNum;
		}
	
		GetComponent<Text> ().text = nowMoney.ToString ();
	}
}
