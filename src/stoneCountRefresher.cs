/*
 * Writes the number of objects tagged Stone into this object's Text each frame while gameMode.mode
 * is 1 or 2; any other mode leaves the text as it was.
 */
using UnityEngine;
using UnityEngine.UI;

public class stoneCountRefresher : MonoBehaviour
{
    GameObject[] stones;
    GameObject scripts;
    int stoneCount;

    void Start()
    {
        stoneCount = 0;
        scripts = GameObject.Find("scripts");
    }

    void Update()
    {
        stones = GameObject.FindGameObjectsWithTag("Stone");

        switch (scripts.GetComponent<gameMode>().mode)
        {
            case 1:
                GetComponent<Text>().text = stones.Length + "";
                break;

            case 2:
                GetComponent<Text>().text = stones.Length + "";
                break;
        }
    }
}
