/*
 * Synchronises one stone between players with Photon PUN. The owner streams local position and
 * rotation on each serialization; other clients store them as a target and ease toward it in
 * Update. Two RPCs drive placement. SetMove registers the stone as the current one and starts the
 * move on onlineMode, and CorrectTransform snaps the stone to its final transform, mass and centre
 * of mass, then hands off to onlineMode's wait state. lastSerializeTime counts seconds since the
 * last received data or placement and decides when easing stops.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class stoneNetwork : Photon.MonoBehaviour
{
    internal Vector3 correctPos;
    internal Vector2 correctSpeed;
    internal Quaternion correctRot;
    internal float correctAngularVelocity;
    public GameObject onlineModeScript;
    public GameObject tools;
    public int tagNumber;

    GameObject unityNetworkHandler;
    float lastSerializeTime;

    void Start()
    {
        if (unityNetworkHandler == null)
        {
            unityNetworkHandler = GameObject.Find("unityNetwork");
        }

        if (onlineModeScript == null)
        {
            onlineModeScript = GameObject.Find("onlineModeScript");
        }

        if (tools == null)
        {
            tools = GameObject.Find("tools");
        }

        // Seeds the targets with the current transform so Update's easing does not move the stone
        // before any data arrives.
        correctPos = transform.localPosition;
        correctRot = transform.localRotation;
        correctSpeed = transform.GetComponent<Rigidbody2D>().velocity;
        correctAngularVelocity = transform.GetComponent<Rigidbody2D>().angularVelocity;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // We own this stone: send the others our data
            Vector3 pos = transform.localPosition;
            Quaternion rot = transform.localRotation;

            stream.Serialize(ref pos);
            stream.Serialize(ref rot);

            // The owner keeps its targets equal to what it sent.
            correctPos = pos;
            correctRot = rot;
        }
        else
        {
            // Network stone, receive data
            lastSerializeTime = 0;

            Vector3 pos = Vector3.zero;
            Quaternion rot = Quaternion.identity;
            
            stream.Serialize(ref pos);
            stream.Serialize(ref rot);

            this.correctPos = pos;
            this.correctRot = rot;
        }
    }

    public void RequestNetworkOwner()
    {
        if (!this.photonView.isMine)
        {
            this.photonView.RequestOwnership();
        }
    }

    void Update()
    {
        // A tagNumber of zero or below turns off easing and the physics handoff for this stone, as
        // does showGOMenu being set.
        if (tagNumber <= 0)
        {
            return;
        }

        if (onlineModeScript.GetComponent<onlineMode>().showGOMenu)
        {
            return;
        }

        if (onlineModeScript.GetComponent<onlineMode>().physicsTaked() == false)
		{
            if (lastSerializeTime < 3f)
            {
                // Eases 20% of the remaining distance per frame; e.g. at x 0 with target 10 the
                // stone reaches 2, then 3.6, then 4.88.
                transform.localPosition = Vector3.Lerp(transform.localPosition, correctPos, 0.2f);
                transform.localRotation = Quaternion.Lerp(transform.localRotation, correctRot, 0.2f);
            }
            else
            {
                // After three seconds without data, a client whose playerState differs from the
                // networkRoom type takes over physics. It does so only if onlineMode reports it is
                // in wait-stones mode and has not yet taken physics.
                if (((onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player2) && (unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player1)) ||
                    ((onlineModeScript.GetComponent<onlineMode>().playerState == networkRoom.Side.Player1)&&(unityNetworkHandler.GetComponent<networkRoom>().type == networkRoom.Side.Player2)))
                {
                    if (onlineModeScript.GetComponent<onlineMode>().AreYouInWaitStonesModeAndNotTakePhysics())
                    {
                        onlineModeScript.GetComponent<onlineMode>().TakeWaitPhysics();
                    }
                }
            }
            lastSerializeTime += Time.deltaTime;
		}
    }

    [PunRPC]
    private void SetMove()
    {
        // Retags the stone and records it as lastStone, and as firstStone when none is set, before
        // onlineMode.SetMoveNow runs.
        if (tag != "Stone")
        {
            tag = "Stone";
        }
        onlineModeScript.GetComponent<onlineMode>().lastStone = gameObject;
        if (onlineModeScript.GetComponent<onlineMode>().firstStone == null)
        {
            onlineModeScript.GetComponent<onlineMode>().firstStone = gameObject;
        }
        onlineModeScript.GetComponent<onlineMode>().SetMoveNow();
    }

    [PunRPC]
    public void CorrectTransform(float x, float y, float rotZ, float mass, float centerOfMassX, float centerOfMassY, int lastStoneID)
    {
        // useAutoMass must be off for the assigned mass to take effect, so each client uses the
        // sender's mass and centre of mass.
        GetComponent<Rigidbody2D>().useAutoMass = false;
        GetComponent<Rigidbody2D>().mass = mass;
        GetComponent<Rigidbody2D>().centerOfMass = new Vector2(centerOfMassX, centerOfMassY);
        transform.position = new Vector3(x, y, transform.position.z);
        transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotZ));
        GameObject soundObj = GameObject.Find("sfx");
        if (soundObj != null)
        {
            // Stopping and clearing the clip cuts any sound still playing before the random
            // placement sound.
            soundObj.GetComponent<AudioSource>().Stop();
            soundObj.GetComponent<AudioSource>().clip = null;
            soundObj.GetComponent<AudioSource>().PlayOneShot(soundObj.GetComponent<sounds>().stonePlace[UnityEngine.Random.Range(0, soundObj.GetComponent<sounds>().stonePlace.Length)]);
        }
        tag = "Stone";
        GetComponent<PolygonCollider2D>().enabled = true;
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
        onlineModeScript.GetComponent<onlineMode>().lastStoneIndexID = lastStoneID;
        if (onlineModeScript.GetComponent<onlineMode>().firstStone == null)
        {
            onlineModeScript.GetComponent<onlineMode>().firstStone = gameObject;
        }
        GetComponent<Animation>().enabled = false;
        onlineModeScript.GetComponent<onlineMode>().lastStone = gameObject;
        // Gravity is restored and velocities are zeroed so the stone falls from rest at the
        // corrected pose.
        GetComponent<Rigidbody2D>().gravityScale = 1.0f;
        GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        GetComponent<Rigidbody2D>().angularVelocity = 0;

        onlineModeScript.GetComponent<onlineMode>().stoneCount++;
        GameObject.Find("stoneCountText").GetComponent<Text>().text = onlineModeScript.GetComponent<onlineMode>().stoneCount + "";

        GameObject cameraMain = GameObject.Find("cameraMain");
        if (cameraMain != null)
        {
            SmoothCamera2D smoothCamera2DRef = cameraMain.GetComponent<SmoothCamera2D>();
            smoothCamera2DRef.enabled = false;
            smoothCamera2DRef.objToFollow = this.gameObject;
            // The camera is switched to follow this stone only when the stone sits above the
            // highest recorded height; then maxHeight and stoneBeginner's y rise to the stone's y.
            // Otherwise SmoothCamera2D stays disabled.
            if (gameObject.transform.position.y > smoothCamera2DRef.maxHeight)
            {
                smoothCamera2DRef.enabled = true;
                smoothCamera2DRef.objToFollow = this.gameObject;
                smoothCamera2DRef.maxHeight = gameObject.transform.position.y;
                Vector3 beginHeightPos = smoothCamera2DRef.transform.position;
                beginHeightPos.Set(beginHeightPos.x, smoothCamera2DRef.maxHeight, beginHeightPos.z);
                smoothCamera2DRef.stoneBeginner.transform.position = beginHeightPos;
            }
        }

        // Placement counts as fresh data, restarting the easing window.
        lastSerializeTime = 0f;

        onlineModeScript.GetComponent<onlineMode>().ToWaitStayMode();
    }
}
