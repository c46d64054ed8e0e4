/*
 * Rotates a stone by a handle. This component sits on a child of the stone, and while the handle
 * is held the parent turns to face the pointer. OnMouseDown and OnMouseUp set mouseDown. Update
 * applies the rotation in single mode (1), and in online mode (2) only on the client whose
 * playerState matches the networkRoom type. Other needed objects are looked up by name at start
 * when not assigned.
 */
using System;
using UnityEngine;
public class stoneRotate : MonoBehaviour
{
    public GameObject singleModeScript;
    public GameObject onlineModeScript;
    public GameObject tools;
    public Camera cameraMain;
    public int type;

    internal GameObject unityNetworkHandler;
    internal bool mouseDown;
    float startAngle;
    float startAnglePos;
    Vector3 startPosition;
    Vector2 mouseCurrentPos;
    Vector3 axisZ;
    Vector3 mouseCurrentPosVec3;
    internal GameObject scripts;

    void Start()
    {
        mouseDown = false;
        axisZ = new Vector3(0.0f, 0.0f, 1.0f);

        if (tools == null)
        {
            tools = GameObject.Find("tools");
        }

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

        if (unityNetworkHandler == null)
        {
            unityNetworkHandler = GameObject.Find("unityNetwork");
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

                // While the handle is held, the parent is made dynamic but weightless and still,
                // with its collider on, so it does not fall or drift while being turned.
                if (mouseDown)
                {
                    transform.parent.GetComponent<PolygonCollider2D>().enabled = true;
                    transform.parent.GetComponent<Rigidbody2D>().isKinematic = false;
                    transform.parent.GetComponent<Rigidbody2D>().angularVelocity = 0;
                    transform.parent.GetComponent<Rigidbody2D>().gravityScale = 0;
                    transform.parent.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    mouseCurrentPos = cameraMain.ScreenToWorldPoint(Input.mousePosition);
                    mouseCurrentPosVec3 = mouseCurrentPos;
                    mouseCurrentPosVec3.z = transform.parent.position.z;
                    // The unit direction from the stone's centre to the pointer, taken at the
                    // stone's own z, is turned into degrees by utils.DegreeFromVector.
                    Vector3 ctovRes = mouseCurrentPosVec3 - transform.parent.position;
                    ctovRes.Normalize();
                    float angleRes = tools.GetComponent<utils>().DegreeFromVector(ctovRes);
                    // A type above 0 uses that angle directly; otherwise 180 is subtracted so the
                    // opposite side of the stone faces the pointer. E.g. an angle of 30 gives
                    // rotation 30 or -150.
                    transform.parent.rotation = Quaternion.Euler(0, 0, angleRes - ((type > 0) ? 0 : 180));
                }

                break;

            case 2: //networkScene
                // && binds tighter than ||, so this holds when both sides are Player1 or both are
                // Player2.
                if ((onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player1) && (unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1) ||
                    (onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player2) && (unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2))
                {
                    if (Time.timeScale < 1.0f)
                    {
                        break;
                    }
                    // Rotation is also blocked while currentMenuIndex is 2, the same index that
                    // stops drags in stoneDragTrigger.
                    if (onlineModeScript.GetComponent<onlineMode>().currentMenuIndex == 2)
                    {
                        break;
                    }
                    if (mouseDown)
                    {
                        transform.parent.GetComponent<PolygonCollider2D>().enabled = true;
                        transform.parent.GetComponent<Rigidbody2D>().isKinematic = false;
                        transform.parent.GetComponent<Rigidbody2D>().angularVelocity = 0;
                        transform.parent.GetComponent<Rigidbody2D>().gravityScale = 0;
                        transform.parent.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                        mouseCurrentPos = cameraMain.ScreenToWorldPoint(Input.mousePosition);
                        mouseCurrentPosVec3 = mouseCurrentPos;
                        mouseCurrentPosVec3.z = transform.parent.position.z;
                        Vector3 ctovRes = mouseCurrentPosVec3 - transform.parent.position;
                        ctovRes.Normalize();
                        float angleRes = tools.GetComponent<utils>().DegreeFromVector(ctovRes);
                        transform.parent.rotation = Quaternion.Euler(0, 0, angleRes - ((type > 0) ? 0 : 180));
                    }
                }
                break;
        }
    }

    private void OnMouseDown()
    {
        // Stores the offset from the pointer's world point to the handle at press time.
        startPosition = transform.position;
        startPosition -= cameraMain.ScreenToWorldPoint(Input.mousePosition);
        mouseDown = true;
    }

    private void OnMouseUp()
    {
        // Releasing ends rotation; the stone keeps its last angle and the physics settings from
        // Update.
        mouseDown = false;
        startAngle = 0;
    }
}
