/*
 * Fades this sprite out over time seconds, then destroys the object and tells singleModeScript, if
 * one exists, that the fade has ended.
 */
using UnityEngine;

public class spriteFadeOut : MonoBehaviour
{

    public float time;
    internal float currentTime;
    private Color color;
    private int i;

    void Start()
    {
        currentTime = time;
        color = GetComponent<SpriteRenderer>().color;
    }

    void Update()
    {
        if (currentTime > 0)
        {
            currentTime -= Time.deltaTime;
            // Alpha is multiplied by the remaining fraction every frame rather than set from it,
            // so the reductions compound and the sprite clears faster than linearly.
            color.a *= currentTime / time;
            GetComponent<SpriteRenderer>().color = color;
        }
        else
        {
            Destroy(gameObject);

            GameObject singleModeScript = GameObject.Find("singleModeScript");
            if (singleModeScript != null)
            {
                singleModeScript.GetComponent<singleMode>().EndFadeOutStone();
            }
        }
    }
}
