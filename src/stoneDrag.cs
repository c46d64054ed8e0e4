/*
 * Lets the player scroll the main camera vertically by dragging, in the single (mode 1) and online
 * (mode 2) scenes, using the singleMode or onlineMode component on the same object. A drag runs
 * only while time scale is at least 1, no save menu is open and the mode script's dragOn is set,
 * which stoneDragTrigger turns on when a stone is pressed. A press records the start pointer and
 * camera positions and turns SmoothCamera2D off. Each held frame moves the camera from those start
 * values, and release clears dragOn and unblocks touches on the current stone.
 */
using UnityEngine;
using UnityEngine.UI;

public class stoneDrag : MonoBehaviour
{
    public Camera cameraMain;
    Vector2 firstPoint;
    Vector2 secondPoint;
    Vector3 mouseDownBeginPos;
    Vector3 mouseDownCurrentPos;
    Vector3 cameraMainBeginPos;
    Vector3 cameraMainNewPos;
    bool mouseDown;
    bool returnBack;
    public float cameraReturnTime;
    float currentCameraReturnTime;
    GameObject scripts;
    GameObject onlineModeScript;

    void Start()
    {
        returnBack = mouseDown = false;
        scripts = GameObject.Find("scripts");
        currentCameraReturnTime = cameraReturnTime;
        if (onlineModeScript == null)
        {
            onlineModeScript = GameObject.Find("onlineModeScript");
        }
    }

    void Update()
    {
        switch (scripts.GetComponent<gameMode>().mode)
        {

            case 1: //singleScene
                if (Time.timeScale < 1.0f)
                {
                    break;
                }
                if (GetComponent<singleMode>().showSaveMenu)
                {
                    break;
                }
                if (!GetComponent<singleMode>().dragOn)
                {
                    break;
                }

                // The !mouseDown check keeps the start positions fixed if a press is reported
                // again mid-drag.
                if (Input.GetMouseButtonDown(0) && !mouseDown)
                {
                    mouseDown = true;
                    mouseDownBeginPos = Input.mousePosition;
                    cameraMainBeginPos = cameraMain.transform.position;
                    cameraMain.GetComponent<SmoothCamera2D>().enabled = false;
                    returnBack = false;
                }

                if (Input.GetMouseButtonUp(0))
                {
                    returnBack = true;
                    mouseDown = false;
                    // Clearing dragOn makes later frames leave at the dragOn check until a stone
                    // is pressed again.
                    GetComponent<singleMode>().dragOn = false;
                    GetComponent<singleMode>().unblockTouchesOnCurrentStone();
                }

                if (mouseDown)
                {
                    mouseDownCurrentPos = Input.mousePosition;
                    firstPoint = cameraMain.ScreenToWorldPoint(mouseDownBeginPos);
                    secondPoint = cameraMain.ScreenToWorldPoint(mouseDownCurrentPos);
                    // The camera moves against the pointer's vertical world delta while x and z
                    // stay put; e.g. start pointer y 2, current y 5 and camera start y 10 give
                    // camera y 7.
                    cameraMainNewPos.Set(cameraMainBeginPos.x, cameraMainBeginPos.y - (secondPoint.y - firstPoint.y), cameraMainBeginPos.z);
                    // The camera never goes below SmoothCamera2D.beginHeight, so dragging cannot
                    // scroll under the starting view.
                    if (cameraMainNewPos.y < cameraMain.GetComponent<SmoothCamera2D>().beginHeight)
                    {
                        cameraMainNewPos.y = cameraMain.GetComponent<SmoothCamera2D>().beginHeight;
                    }
                    cameraMain.transform.position = cameraMainNewPos;
                    cameraMain.GetComponent<SmoothCamera2D>().moveObjects();
                    currentCameraReturnTime = cameraReturnTime;
                }
                break;

            case 2: //networkScene
                if (Time.timeScale < 1.0f)
                {
                    break;
                }
                if (GetComponent<onlineMode>().showSaveMenu)
                {
                    break;
                }
                if (!GetComponent<onlineMode>().dragOn)
                {
                    break;
                }

                if (Input.GetMouseButtonDown(0))
                {
                    // Online, a press is refused when onlineMode.CanIMoveTower returns false: the
                    // drag is dropped, and the break skips the release and move steps for this
                    // frame.
                    if (onlineModeScript != null && !onlineModeScript.GetComponent<onlineMode>().CanIMoveTower())
                    {
                        mouseDown = false;
                        break;
                    }
                    if (!mouseDown)
                    {
                        mouseDown = true;
                        mouseDownBeginPos = Input.mousePosition;
                        cameraMainBeginPos = cameraMain.transform.position;
                        cameraMain.GetComponent<SmoothCamera2D>().enabled = false;
                        returnBack = false;
                    }
                }

                // Release is checked even without a current drag, so it clears dragOn and unblocks
                // the current stone whenever the button goes up.
                if (Input.GetMouseButtonUp(0))
                {
                    returnBack = true;
                    mouseDown = false;
                    GetComponent<onlineMode>().dragOn = false;
                    GetComponent<onlineMode>().unblockTouchesOnCurrentStone();
                }

                // Same camera arithmetic and clamp as in mode 1.
                if (mouseDown)
                {
                    mouseDownCurrentPos = Input.mousePosition;
                    firstPoint = cameraMain.ScreenToWorldPoint(mouseDownBeginPos);
                    secondPoint = cameraMain.ScreenToWorldPoint(mouseDownCurrentPos);
                    cameraMainNewPos.Set(cameraMainBeginPos.x, cameraMainBeginPos.y - (secondPoint.y - firstPoint.y), cameraMainBeginPos.z);
                    if (cameraMainNewPos.y < cameraMain.GetComponent<SmoothCamera2D>().beginHeight)
                    {
                        cameraMainNewPos.y = cameraMain.GetComponent<SmoothCamera2D>().beginHeight;
                    }
                    cameraMain.transform.position = cameraMainNewPos;
                    cameraMain.GetComponent<SmoothCamera2D>().moveObjects();
                    currentCameraReturnTime = cameraReturnTime;
                }
                break;
        }
    }
}
