/*
 * Starts a stone drag when a Stone-tagged object with this component is clicked. It sets dragOn on
 * the current mode script and detaches the current stone from its parent, and stoneDrag then acts
 * on that flag. Missing references are looked up by name at start.
 */
using UnityEngine;

public class stoneDragTrigger : MonoBehaviour
{
    public GameObject singleModeScript;
    public GameObject onlineModeScript;
    internal GameObject scripts;

    void Start()
    {
        if (singleModeScript == null)
        {
            singleModeScript = GameObject.Find("singleModeScript");
        }

        if (onlineModeScript == null)
        {
            onlineModeScript = GameObject.Find("onlineModeScript");
        }

        if (scripts == null)
        {
            scripts = GameObject.Find("scripts");
        }
    }

    void Update()
    {
    }

    private void OnMouseDown()
    {
        // Clicks are ignored while time scale is below 1, before the scripts object is found, or
        // when gameMode is missing.
        if (Time.timeScale < 1.0f)
        {
            return;
        }

        if (scripts == null)
        {
            return;
        }

        if (this.tag != "Stone")
        {
            return;
        }

        gameMode gm = scripts.GetComponent<gameMode>();
        if (gm == null)
        {
            return;
        }

        switch (gm.mode)
        {

            case 1: //singleScene
                singleModeScript.GetComponent<singleMode>().dragOn = true;
                singleModeScript.GetComponent<singleMode>().removeParentFromCurrentStone();
                break;

            case 2: //networkScene
                // Online, a press does nothing while currentMenuIndex is 2.
                if (onlineModeScript.GetComponent<onlineMode>().currentMenuIndex != 2)
                {
                    onlineModeScript.GetComponent<onlineMode>().dragOn = true;
                    onlineModeScript.GetComponent<onlineMode>().removeParentFromCurrentStone();
                }
                break;
        }
    }
}
