/*
 * Offers a randomly chosen stone from a fixed set. Start caches each stone's local position and
 * rotation. placeStone resets every stone to that pose, hides all but a new random pick, shows the
 * pick's sprite in the first child's Image and plays its animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class stonePlacer : MonoBehaviour
{
    public GameObject[] stones;
    int i;
    int stoneIndex;
    internal Vector2[] stonesPosBegin;
    Quaternion[] stonesRotationBegin;

    void Start()
    {
        stonesPosBegin = new Vector2[stones.Length];
        stonesRotationBegin = new Quaternion[stones.Length];
        for (i = 0; i < stonesPosBegin.Length; i++)
        {
            // Positions are stored as Vector2, so when placeStone restores them the local z
            // becomes 0.
            stonesPosBegin[i] = stones[i].transform.localPosition;
        }

        for (i = 0; i < stonesRotationBegin.Length; i++)
        {
            stonesRotationBegin[i] = stones[i].transform.localRotation;
        }
    }

    void Update()
    {
        // With no touches, the current stone's stoneTransform is enabled again; stoneIndex is 0
        // until placeStone first runs.
        if (Input.touchCount < 1)
        {
            stones[stoneIndex].GetComponent<stoneTransform>().enabled = true;
        }
    }

    public void disableTouches()
    {
        stones[stoneIndex].GetComponent<stoneTransform>().blockTouches = true;
    }

    public void placeStone()
    {
        for (i = 0; i < stones.Length; i++)
        {
            stones[i].GetComponent<SpriteRenderer>().enabled = false;
            stones[i].GetComponent<Animation>().Stop();
            stones[i].transform.localPosition = (Vector3)stonesPosBegin[i];
            stones[i].transform.localRotation = stonesRotationBegin[i];
        }
        stoneIndex = UnityEngine.Random.Range(0, stones.Length);
        transform.GetChild(0).GetComponent<Image>().sprite = stones[stoneIndex].GetComponent<SpriteRenderer>().sprite;
        stones[stoneIndex].GetComponent<SpriteRenderer>().enabled = true;
        stones[stoneIndex].GetComponent<stoneTransform>().blockTouches = false;
        stones[stoneIndex].GetComponent<Animation>().Play();
    }

}
