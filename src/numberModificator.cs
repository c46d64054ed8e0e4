/*
 * Animates a UI Text counting between zero and bet over time seconds, down when reduse is set and
 * up otherwise, then disables coinsGen once the countdown ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class numberModificator : MonoBehaviour {

    public float time;
    public int bet;
    public bool reduse;
    public coinsGenerator coinsGen;

    internal float currentTime;

    private void Start()
    {
        currentTime = time;
    }

    private void Update()
    {
        if(reduse)
        {
            if (currentTime > 0)
            {
                currentTime -= Time.deltaTime;
                // With time 2 and bet 100, after 0.5 s currentTime is 1.5, so the text shows 75;
                // the int cast truncates.
                GetComponent<Text>().text = ((int)((currentTime / time) * bet)) + "";
            }
            else
            {
                GetComponent<Text>().text = "0";
                coinsGen.enabled = false;
            }
        }
        else
        {
            if (currentTime > 0)
            {
                currentTime -= Time.deltaTime;
                GetComponent<Text>().text = ((int)((1 - (currentTime / time)) * bet)) + "";
            }
            else
            {
                GetComponent<Text>().text = bet + "";
                coinsGen.enabled = false;
            }
        }
    }
}
