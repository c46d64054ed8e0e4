/*
 * Runs a horizontally wrapping carousel of stone objects, with one slot of screenWidth world units
 * per stone, all driven by a single scroll offset, virtPositionX. Drags, arrow buttons and the
 * public Move and Set methods change that offset or start an animation. Update advances the
 * animation each frame and ends by calling UpdateStonesPositions, which wraps the offset and lays
 * every stone out from it. A press that turns into a downward drag pulls the pressed stone out of
 * the row; once it sinks half an elementHeight below the chooser it is removed, the row hides and
 * the stone is passed to setStoneDelegate. Stone identity is the number in each object's name,
 * which CheckBytesWithCurrentStones and GetCurrentStonesBytesArray use to restore or export the
 * order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reads the Image, optional BoxCollider2D and the children named stonesRightButton and
/// stonesLeftButton on its own object; Update does nothing while that Image is disabled.
/// </summary>
public class stonesChooserScript : MonoBehaviour {
    private const float cMoveStonesSpeed = 0.7f;
    /// <summary>
    /// Resting alpha of the arrow buttons: during fades the buttons follow the row's alpha only
    /// below this value and are held at it above.
    /// </summary>
    private const float cBtnAlpha = 78f / 255f;

    /// <summary>
    /// Scroll offset in world units; slot k is centred when it equals k * screenWidth, and
    /// UpdateStonesPositions wraps it by one cycle into 0..Count * screenWidth.
    /// </summary>
    public float        virtPositionX;
    /// <summary>
    /// Length of one full cycle, Count * screenWidth, recomputed on every layout.
    /// </summary>
    private float       maxPositionX;
    /// <summary>
    /// Width of one slot in world units; all snaps and jumps are multiples of it.
    /// </summary>
    private float       screenWidth;
    /// <summary>
    /// Used for the drop line, half of it below the chooser, and for the fade line, one and a half
    /// of it below.
    /// </summary>
    public float        elementHeight;

	/// <summary>
	/// Receives the stone and true whenever a stone leaves the row; by then the stone is no longer
	/// in currentStonesArray.
	/// </summary>
	public CallBackSetStone     setStoneDelegate;
    public GameObject[]         stones;
    /// <summary>
    /// Stone instances in cyclic order; list positions are what the move counts and slot offsets
    /// refer to.
    /// </summary>
    public ArrayList            currentStonesArray = new ArrayList();
    private Camera              cameraMain;
    /// <summary>
    /// Set from a press, or from TakeCurrentStone, until release, drop or MoveCurrentStone; while
    /// set, Update tracks the pointer instead of animating.
    /// </summary>
    private bool                mouseDown;

    /// <summary>
    /// Start point of the fling measurement; reset when a horizontal drag reverses, so the release
    /// speed covers only the last stroke.
    /// </summary>
    private Vector3             mouseStartPos;
    private Vector3             mouseCurrentPos;
    private Vector3             moveMouse;

    private Vector3             posToMovePushStone;
    /// <summary>
    /// Offset from the grab point to the stone's centre, so a dragged stone keeps its place under
    /// the pointer instead of jumping.
    /// </summary>
    private Vector3             displFromCenterPushStone;

    private float               mouseStartVirtPosX;

    /// <summary>
    /// Snap animation running: the offset moves at moveSpeed until the distance in pointToMoveX is
    /// used up.
    /// </summary>
    private bool                flgNeedtoMoveX;
    /// <summary>
    /// Previous horizontal step, whose sign reveals a change of drag direction.
    /// </summary>
    private float               lastMouseX;

    /// <summary>
    /// Animation started by MoveToPosition toward NeedVirtualPositionX; Update runs it only when no
    /// drag or snap is active.
    /// </summary>
    private bool                flgNeedtoMoveX2;
    private float               NeedVirtualPositionX;

    /// <summary>
    /// Remaining distance of the snap, counted down by Update; zero ends the snap.
    /// </summary>
    private float               pointToMoveX;
    private int                 moveDirection;

    /// <summary>
    /// Signed speed in world units per second; positive raises virtPositionX, and Update keeps its
    /// size at least one slot per second.
    /// </summary>
    public  float               moveSpeed;
    private float               percentSpeed = 1f;

    /// <summary>
    /// Stone under the pointer at press time; it becomes the dragged stone in MoveStone state.
    /// </summary>
    private GameObject          pushStone;

    private GameObject          stonesRightButton;
    private GameObject          stonesLeftButton;

    /// <summary>
    /// When false, presses and the arrow buttons are ignored, while releases are still processed.
    /// </summary>
    public  bool                flgCanTouch = true;

    /// <summary>
    /// Height handed in through ShowStonesScroll and compared in CanMoveNow to decide fading; the
    /// initial minimum value leaves the row enabled.
    /// </summary>
    private float               maxStonePosition = float.MinValue;
    /// <summary>
    /// Shared tint for every stone and, below cBtnAlpha, for the arrows; its alpha is the fade
    /// state.
    /// </summary>
    private Color               currentColor = new Color(1f, 1f, 1f, 1f);

    /// <summary>
    /// Nothing until Update decides the drag direction, then either horizontal scrolling or pulling
    /// the pressed stone out.
    /// </summary>
    private enum MouseMoveState { Nothing, ScrollX, MoveStone };
    private MouseMoveState      mouseState;

    /// <summary>
    /// Real-time start of the fling measurement, independent of Time.timeScale.
    /// </summary>
    private float               startMoveTime;
    /// <summary>
    /// Set when a press arrives during a snap; once the snap ends, Update replays OnMouseDown.
    /// </summary>
    private bool                flgMouseDownAfter = false;

    /// <summary>
    /// Hooks the arrow buttons and hides their images until UpdateArrows shows them. The camera is
    /// found by the object name cameraMain and turns mouse positions into world points.
    /// </summary>
    void Awake () {
        cameraMain = GameObject.Find("cameraMain").GetComponent<Camera>();

        stonesRightButton = utils.FindChildByName(gameObject, "stonesRightButton");
        stonesLeftButton = utils.FindChildByName(gameObject, "stonesLeftButton");

        if (stonesRightButton != null) {
            stonesRightButton.GetComponent<Button>().onClick.AddListener(() => { ToTheRight(); });
            stonesRightButton.GetComponent<Image>().enabled = false;
        }
        if (stonesLeftButton != null) {
            stonesLeftButton.GetComponent<Button>().onClick.AddListener(() => { ToTheLeft(); });
            stonesLeftButton.GetComponent<Image>().enabled = false;
        }

        mouseDown = false;
        screenWidth = 11.8832855f;
        elementHeight = 2.6550665f; // 1 stones

        mouseState = MouseMoveState.Nothing;
    }

    /// <summary>
    /// Rounds the offset to the nearest slot, and the modulo folds the top of the range back to
    /// slot 0: with 3 stones and an offset of 3 * screenWidth, index is 3 % 3 = 0. Returns 0xFF
    /// when the row is empty.
    /// </summary>
    public byte GetCurrentStoneID() {
        if (currentStonesArray == null || currentStonesArray.Count < 1)
            return 0xFF;

        int index = (int)((virtPositionX / screenWidth) + 0.5f) % currentStonesArray.Count;
        byte stoneID = GetStoneID((GameObject)currentStonesArray[index]);
        return stoneID;
    }

    /// <summary>
    /// Linear search by numeric ID; the first match wins, and -1 means the ID is absent or the row
    /// is empty.
    /// </summary>
    public int GetPositionInArrayOfStoneID(byte stoneID) {
        if (currentStonesArray == null || currentStonesArray.Count < 1)
            return -1;

        for (int a = 0; a < currentStonesArray.Count; a++) {
            if (stoneID == GetStoneID((GameObject)currentStonesArray[a]))
                return a;
        }

        return -1;
    }

    /// <summary>
    /// Slots to step toward lower indexes from the current stone to needStoneID, wrapping past
    /// index 0. With 5 stones, current at 1 and target at 3, the result is 1 + (5 - 3) = 3; -1 if
    /// either ID is missing.
    /// </summary>
    public int GetCountMovesLeftFromCurrentStoneToStoneID(byte needStoneID) {
        if (currentStonesArray == null || currentStonesArray.Count < 1)
            return -1;

        byte currentStone = GetCurrentStoneID();
        if (currentStone == 0xFF)
            return -1;

        int currentStonePos = GetPositionInArrayOfStoneID(currentStone);
        if (currentStonePos < 0 || currentStonePos >= currentStonesArray.Count)
            return -1;

        int needStonePos = GetPositionInArrayOfStoneID(needStoneID);
        if (needStonePos < 0 || needStonePos >= currentStonesArray.Count)
            return -1;

        if (currentStonePos >= needStonePos)
            return currentStonePos - needStonePos;

        return currentStonePos + (currentStonesArray.Count - needStonePos);
    }

    /// <summary>
    /// Mirror of the left count, stepping toward higher indexes. With 5 stones, current at 1 and
    /// target at 3 it gives 2, and for different positions the two counts always add up to Count.
    /// </summary>
    public int GetCountMovesRightFromCurrentStoneToStoneID(byte needStoneID) {
        if (currentStonesArray == null || currentStonesArray.Count < 1)
            return -1;

        byte currentStone = GetCurrentStoneID();
        if (currentStone == 0xFF)
            return -1;

        int currentStonePos = GetPositionInArrayOfStoneID(currentStone);
        if (currentStonePos < 0 || currentStonePos >= currentStonesArray.Count)
            return -1;

        int needStonePos = GetPositionInArrayOfStoneID(needStoneID);
        if (needStonePos < 0 || needStonePos >= currentStonesArray.Count)
            return -1;

        if (currentStonePos <= needStonePos)
            return needStonePos - currentStonePos;

        return currentStonesArray.Count - currentStonePos + needStonePos;
    }

    /// <summary>
    /// True during a drag, a snap or a MoveToPosition animation; the pickup and current-stone
    /// getters return null while it holds.
    /// </summary>
    public bool AreYouMovingNow() {
        if (flgNeedtoMoveX || flgNeedtoMoveX2 || mouseDown == true)
            return true;

        return false;
    }

    /// <summary>
    /// Starts a pickup without a press, using the chooser's own position as the grab point and
    /// arming the same state as OnMouseDown, so MoveCurrentStone or GetCurrentStoneFromChooser
    /// should follow. Returns null and arms nothing while moving or when no stone covers that x.
    /// </summary>
    public GameObject TakeCurrentStone() {
        if (AreYouMovingNow())
            return null;

        mouseStartPos = mouseCurrentPos = transform.position;
        pushStone = GetScrollStone(mouseStartPos);

        if (pushStone != null) {
            displFromCenterPushStone =  pushStone.GetComponent<SpriteRenderer>().bounds.center - mouseStartPos;
            displFromCenterPushStone.z = 0f;

            mouseStartVirtPosX = virtPositionX;
            flgMouseDownAfter = false;
            flgNeedtoMoveX = false;
            mouseDown = true;

            mouseState = MouseMoveState.Nothing;
        }

        return pushStone;
    }

    /// <summary>
    /// Moves the taken stone toward (x, y) plus the grab offset by at most 0.2 world units per
    /// call, so it needs repeated calls to follow a target. It clears mouseDown so Update stops
    /// reading the mouse. Below the drop line the stone is removed, the row hides and
    /// setStoneDelegate gets it; the method then returns null, otherwise the stone.
    /// </summary>
    public GameObject MoveCurrentStone(float x, float y) {
        if(pushStone == null)
            return null;

        mouseState = MouseMoveState.MoveStone;
        mouseDown = false;

        Vector3 point = new Vector3(x, y, 0f);
        posToMovePushStone = point + displFromCenterPushStone;
        posToMovePushStone.z = pushStone.transform.position.z;

        if (pushStone.transform.position != posToMovePushStone) {
            pushStone.transform.position = Vector3.MoveTowards(pushStone.transform.position, posToMovePushStone, 0.2f);
        }
        float minimumYForHeight = transform.position.y - elementHeight / 2f;
        if (pushStone.transform.position.y < minimumYForHeight) {
            mouseState = MouseMoveState.Nothing;
            mouseDown = false;
            RemoveStone(pushStone);
            ShowStonesScroll(false, 0f);

            if (setStoneDelegate != null) {
                setStoneDelegate(pushStone, true);
            }
            pushStone = null;
        }

        return pushStone;
    }

    /// <summary>
    /// Finishes a pickup at once: removes the stone, hides the row, places the stone at position
    /// and hands it to setStoneDelegate. Returns null if nothing was taken.
    /// </summary>
    public GameObject GetCurrentStoneFromChooser(Vector3 position) {
        if(pushStone == null)
            return null;

        mouseState = MouseMoveState.Nothing;
        mouseDown = false;
        RemoveStone(pushStone);
        ShowStonesScroll(false, 0f);
        pushStone.transform.position = position;

        if (setStoneDelegate != null) {
            setStoneDelegate(pushStone, true);
        }
        GameObject retStone = pushStone;
        pushStone = null;
        return retStone;
    }

    /// <summary>
    /// Animates one slot toward lower offsets, and deltaX realigns the move to a slot boundary.
    /// From offset 0 the travel is screenWidth and the offset reaches -screenWidth, which
    /// UpdateStonesPositions wraps to the last slot.
    /// </summary>
    public void ToTheLeft() {
        if (flgCanTouch == false)
            return;
        if (currentStonesArray.Count <= 1)
            return;

        int fixedPosX = (int)((virtPositionX / screenWidth) + 0.5f);
        pointToMoveX = screenWidth;

        moveSpeed = -screenWidth * 3f;

        float deltaX = (fixedPosX * screenWidth) - virtPositionX;

        // moveSpeed was just made negative, so only the else branch runs here.
        if (moveSpeed > 0f) {
            moveDirection = 0;
            pointToMoveX += deltaX;
        } else {
            moveDirection = -1;
            pointToMoveX -= deltaX;
        }

        percentSpeed = 1f;
        flgNeedtoMoveX = true;
    }

    /// <summary>
    /// Same as ToTheLeft with a positive speed: from offset 5 with screenWidth 11.88, fixedPosX is
    /// 0, deltaX -5 and the travel 6.88, ending at 11.88.
    /// </summary>
    public void ToTheRight() {
        if (flgCanTouch == false)
            return;
        if (currentStonesArray.Count <= 1)
            return;

        int fixedPosX = (int)((virtPositionX / screenWidth) + 0.5f);
        pointToMoveX = screenWidth;

        moveSpeed = screenWidth * 3f;

        float deltaX = (fixedPosX * screenWidth) - virtPositionX;

        if (moveSpeed > 0f) {
            moveDirection = 0;
            pointToMoveX += deltaX;
        } else {
            moveDirection = -1;
            pointToMoveX -= deltaX;
        }

        percentSpeed = 1f;
        flgNeedtoMoveX = true;
    }

    /// <summary>
    /// Destroys every instance still in the list and empties it, so callers must remove any
    /// instance they want to keep first.
    /// </summary>
    private void ClearCurrentStones() {
        foreach (GameObject stone in currentStonesArray) {
            Destroy(stone);
        }
        currentStonesArray.Clear();
    }

    /// <summary>
    /// Clones a prefab as a display-only copy: it is tagged chooserStone and parented to the
    /// chooser, and its stoneTransform, stoneNetwork and PhotonView are disabled after FirstInit.
    /// The prefab's name is copied back because Instantiate appends a clone suffix, and GetStoneID
    /// parses the name.
    /// </summary>
    private GameObject CreateStoneFrom(GameObject stone, Vector3 position) {
        GameObject newStone = (GameObject)Instantiate(stone);

        newStone.tag = "chooserStone";
        newStone.transform.position = position;
        newStone.name = stone.name;
        newStone.transform.SetParent(transform, true);

        newStone.GetComponent<stoneTransform>().FirstInit();
        newStone.GetComponent<stoneTransform>().blockTouches = true;
        newStone.GetComponent<stoneTransform>().enabled = false;
        newStone.GetComponent<stoneNetwork>().enabled = false;
        newStone.GetComponent<PhotonView>().enabled = false;

        return newStone;
    }

    /// <summary>
    /// Rebuilds the row from the stones prefabs in order, one slot apart, and resets the offset to
    /// slot 0; RemoveStone also calls it to refill an emptied row.
    /// </summary>
    public void FillStones() {
        ClearCurrentStones();

        Vector3 position = gameObject.GetComponent<Transform>().position;
        position.z = 0f;
        if (stones != null && stones.Length > 0) {
            foreach (GameObject stone in stones) {
                GameObject go = CreateStoneFrom(stone, position);
                currentStonesArray.Add(go);
                position.x += screenWidth;
                maxPositionX += screenWidth;
            }
        }

        flgNeedtoMoveX = false;
        virtPositionX = 0f;

        UpdateStonesPositions();
        UpdateArrows();
    }

    /// <summary>
    /// Advances by 1 to Count - 1 slots, since Random.Range with ints excludes its upper bound, so
    /// an offset that starts on a slot always ends on a different stone; the layout call wraps the
    /// result.
    /// </summary>
    public void SetRandomCurrentStone() {
        if (currentStonesArray.Count > 1) {
            virtPositionX += screenWidth * Random.Range(1, currentStonesArray.Count);
            UpdateStonesPositions();
        }
    }

    /// <summary>
    /// Jumps without animation so the stone with stoneId is centred; returns false if no stone has
    /// that ID.
    /// </summary>
    public bool SetCurrentStoneID(byte stoneId) {
        if (currentStonesArray == null || currentStonesArray.Count < 1)
            return false;

        for (int a = 0; a < currentStonesArray.Count; a++) {
            if (stoneId == GetStoneID((GameObject)currentStonesArray[a])) {
                virtPositionX = a * screenWidth;
                UpdateStonesPositions();
                UpdateArrows();

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes and returns the first instance with that name, so a repeated ID in a requested list
    /// falls through to a fresh clone; returning right after Remove keeps the loop off the changed
    /// list.
    /// </summary>
    private GameObject GetAndRemoveStoneWithID(string name) {
        foreach (GameObject go in currentStonesArray) {
            if (go.name == name) {
                currentStonesArray.Remove(go);
                return go;
            }
        }

        return null;
    }

    /// <summary>
    /// Exact-name lookup among the prefabs; null when none match or there is no prefab array.
    /// </summary>
    private GameObject GetPrefabStoneWithID(string name) {
        if (stones == null)
            return null;

        foreach (GameObject go in stones) {
            if (go.name == name) {
                return go;
            }
        }

        return null;
    }

    /// <summary>
    /// Reorders the row to match stonesIDs: existing instances are reused by name, missing ones are
    /// cloned from prefabs and unknown IDs are skipped. Unrequested instances stay in
    /// currentStonesArray and are destroyed by ClearCurrentStones after the loop, which is why
    /// reused ones are removed first. The offset goes to the last slot holding currentStoneID, or
    /// to slot 0 if that ID is absent.
    /// </summary>
    public void CheckBytesWithCurrentStones(byte[] stonesIDs, byte currentStoneID) {
        ArrayList   newArray = new ArrayList();

        Vector3     position = gameObject.GetComponent<Transform>().position;
        float       newVirtPosition = 0f;

        for (int a = 0; a < stonesIDs.Length; a++) {
            // Names are stone followed by the decimal ID, the form GetStoneID parses back.
            string needStoneName = "stone" + stonesIDs[a];
            GameObject go = GetAndRemoveStoneWithID(needStoneName);

            if (go == null) {
                GameObject searchGo = GetPrefabStoneWithID(needStoneName);
                if (searchGo == null)
                    continue;
                    
                go = CreateStoneFrom(searchGo, position);
            }

            if (go == null)
                continue;

            go.transform.position = position;
            newArray.Add(go);

            if (stonesIDs[a] == currentStoneID) {
                // Uses the stone's slot in newArray, so a skipped ID earlier in the list does not
                // shift this.
                newVirtPosition = (newArray.Count - 1) * screenWidth;
            }
            position.x += screenWidth;
        }

        ClearCurrentStones();
        currentStonesArray = newArray;

        virtPositionX = newVirtPosition;
        UpdateStonesPositions();
        UpdateArrows();
    }

    /// <summary>
    /// Parses the text after the first five characters as a byte, so stone12 gives 12. A null
    /// object, a short name, non-digits or a value above 255 all give 0xFF.
    /// </summary>
    public static byte GetStoneID(GameObject go) {
        byte stoneID = 0xFF;

        if (go != null) {
            const int skipPrefix = 5; // "skip" from full stone name for getting string with ID, like: "stone1"
            if (go.name.Length > skipPrefix) {
                string strID = go.name.Substring(skipPrefix);
                if (byte.TryParse(strID, out stoneID) == false) {
                    stoneID = 0xFF;
                }
            }
        }

        return stoneID;
    }

    /// <summary>
    /// IDs in list order, the same form CheckBytesWithCurrentStones accepts, so the order can be
    /// restored from it.
    /// </summary>
    public byte[] GetCurrentStonesBytesArray() {
        byte[] stonesBytesArray = new byte[currentStonesArray.Count];

        for (int a = 0; a < currentStonesArray.Count; a++) {
            stonesBytesArray[a] = GetStoneID((GameObject)currentStonesArray[a]);
        }

        return stonesBytesArray;
    }

    /// <summary>
    /// Stone whose sprite spans the chooser's x, or null while anything is moving.
    /// </summary>
    public GameObject GetCurrentStone() {
        if (AreYouMovingNow())
            return null;

        return GetScrollStone(gameObject.transform.position);
    }

    /// <summary>
    /// First stone whose sprite bounds contain pos.x; y is ignored, so any height above or below
    /// the row counts.
    /// </summary>
    private GameObject GetScrollStone(Vector3 pos) {
        if (currentStonesArray.Count <= 0)
            return null;

        foreach (GameObject go in currentStonesArray) {
            SpriteRenderer sr = go.GetComponent<SpriteRenderer>();

            if (pos.x >= sr.bounds.min.x && pos.x <= sr.bounds.max.x) {
                return go;
            }
        }
        return null;
    }

    /// <summary>
    /// A press during a snap grabs nothing: it shortens the snap to the nearest boundary in the
    /// direction of travel and marks flgMouseDownAfter so the press is replayed afterwards.
    /// Otherwise it records the grab point, the stone under it and the start time, and leaves the
    /// drag direction for Update to decide.
    /// </summary>
    void OnMouseDown () {
        if (CanMoveNow() == false || flgCanTouch == false)
            return;

        if (flgNeedtoMoveX == true) {
            // Moving up targets the next boundary above: with screenWidth 11.88 and offset 15,
            // fixedPosX is 2 and the remaining distance is 8.76.
            if (moveSpeed > 0f) {
                int fixedPosX = (int)((virtPositionX + screenWidth) / screenWidth);
                float deltaX = (fixedPosX * screenWidth) - virtPositionX;

                moveDirection = 0;
                pointToMoveX = deltaX;
            } else {
                // Moving down targets the boundary at or below, with 0.05 slot of tolerance:
                // offset 15 gives slot 1 and a remaining distance of 3.12.
                int fixedPosX = (int)((virtPositionX / screenWidth) + 0.05f);
                float deltaX = (fixedPosX * screenWidth) - virtPositionX;

                moveDirection = -1;
                pointToMoveX = -deltaX;

                // A zero speed lands in this branch and is given a downward speed that matches the
                // chosen boundary.
                if (moveSpeed == 0f) {
                    moveSpeed = -screenWidth * 4f;
                }
            }
            percentSpeed = 1f;

            flgMouseDownAfter = true;
            flgNeedtoMoveX = true;

            return;
        }

        startMoveTime = Time.realtimeSinceStartup;

        mouseCurrentPos = mouseStartPos = cameraMain.ScreenToWorldPoint(Input.mousePosition);
        pushStone = null;

        pushStone = GetScrollStone(mouseStartPos);
        if (pushStone != null) {
            displFromCenterPushStone = pushStone.GetComponent<SpriteRenderer>().bounds.center - mouseStartPos;
            displFromCenterPushStone.z = 0f;
        } else if (stonesLeftButton != null && stonesRightButton != null) {
            if (mouseStartPos.x >= stonesRightButton.transform.position.x)
                return;
            if (mouseStartPos.x <= stonesLeftButton.transform.position.x)
                return;
        }

        mouseStartVirtPosX = virtPositionX;
        flgMouseDownAfter = false;
        flgNeedtoMoveX = false;
        mouseDown = true;

        mouseState = MouseMoveState.Nothing;
    }

    /// <summary>
    /// Clearing flgMouseDownAfter cancels a replayed press. A horizontal drag becomes a fling,
    /// whose speed is the drag distance over the time since the last direction change, clamped to
    /// one to four slots per second, and whose travel ends on a boundary. If CanMoveNow refuses,
    /// only mouseDown is cleared and mouseState is left as it was.
    /// </summary>
    void OnMouseUp() {
        flgMouseDownAfter = false;
        if(mouseDown == false)
            return;

        mouseDown = false;
        if (CanMoveNow() == false)
            return;

        if (mouseState != MouseMoveState.MoveStone) {
            if (mouseState == MouseMoveState.ScrollX) {
                if (currentStonesArray.Count > 0) {
                    float moveRightDelta = mouseStartPos.x - mouseCurrentPos.x;
                    Vector3 moveDelta = cameraMain.ScreenToWorldPoint(Input.mousePosition) - mouseStartPos;
                    float deltaMoveTime = Time.realtimeSinceStartup - startMoveTime;

                    // Snap reference: the slot at or below the offset, with 0.05 slot of
                    // tolerance.
                    int fixedPosX = (int)((virtPositionX / screenWidth) + 0.05f);
                    float deltaX = (fixedPosX * screenWidth) - virtPositionX;

                    if ((currentStonesArray.Count > 1) && (deltaMoveTime > 0f)) {
                        // Dragging left gives a negative moveDelta.x and so a positive speed,
                        // matching the growth of the offset during the drag.
                        moveSpeed = -moveDelta.x / deltaMoveTime;

                        float moveFast = screenWidth * 4f;
                        float moveSlow = screenWidth * 1f;

                        if (Mathf.Abs(moveSpeed) > moveFast) {
                            if (moveSpeed < 0f)
                                moveSpeed = -moveFast;
                            else
                                moveSpeed = moveFast;
                        } else if (Mathf.Abs(moveSpeed) < moveSlow) {
                            if (moveSpeed < 0f)
                                moveSpeed = -moveSlow;
                            else
                                moveSpeed = moveSlow;
                        }

                        float deltaMoveFast = moveFast - moveSlow;
                        float scrollDlt = deltaMoveFast / (currentStonesArray.Count / 2);

                        int jumpCountX = 1;
                        // Fast flings jump four slots, capped at Count - 1. With screenWidth 11.88
                        // the limit is 11.88 + 0.25 * 35.65, about 20.8 per second: a 5 unit drag
                        // in 0.2 s (25) jumps four, and one in 0.5 s (10) is raised to 11.88 and
                        // jumps one.
                        if (Mathf.Abs(moveSpeed) > (moveSlow + (deltaMoveFast * 0.25f))) {
                            jumpCountX = 4;
                            if (jumpCountX >= currentStonesArray.Count)
                                jumpCountX = currentStonesArray.Count - 1;
                        }

                        // deltaX pulls the jump back onto a boundary: at offset 15 moving up one
                        // slot the travel is 11.88 - 3.12 = 8.76, ending at 23.76.
                        pointToMoveX = screenWidth * jumpCountX;

                        if (moveSpeed > 0f) {
                            moveDirection = 0;
                            pointToMoveX += deltaX;
                        } else {
                            moveDirection = -1;
                            pointToMoveX -= deltaX;
                        }
                    } else {
                        // With one stone or no measurable time the distance is zero, so Update
                        // ends the snap on its next frame and only refreshes the arrows.
                        pointToMoveX = 0;
                        fixedPosX = 0;
                    }

                    percentSpeed = 1f;
                    flgNeedtoMoveX = true;
                }
            } else {
                UpdateArrows();
            }
        } else {
            // A stone released above the drop line goes back to the chooser's height and rejoins
            // its slot on the next layout, once mouseState is reset below.
            if (pushStone != null) {
                Vector3 pos = pushStone.transform.position;
                pos.y = gameObject.transform.position.y;
                pushStone.transform.position = pos;
            }
            UpdateArrows();
        }
        mouseState = MouseMoveState.Nothing;
    }

    /// <summary>
    /// Removes one instance without destroying it; removing the last stone brings the full prefab
    /// set back at once.
    /// </summary>
    private void RemoveStone(GameObject stone) {
        currentStonesArray.Remove(stone);

        if(currentStonesArray.Count <= 0) {
            FillStones();
        }
    }

    /// <summary>
    /// Lowers alpha by two per second, so a full fade takes half a second, tints every stone and
    /// returns true once transparent. Buttons are tinted only below cBtnAlpha, so this never raises
    /// them above their resting alpha.
    /// </summary>
    private bool FadeOut() {
        if (currentColor.a <= 0f) {
            currentColor.a = 0f;
        } else {
            float deltaTime = Time.deltaTime;
            // Dividing by timeScale cancels its effect on deltaTime, so fades ignore slow motion;
            // with timeScale 0, deltaTime is 0 and the fade does not progress.
            if (Time.timeScale != 0f && Time.timeScale != 1f) {
                deltaTime /= Time.timeScale;
            }

            float fadeSpeed = deltaTime * 2f;

            if (currentColor.a > fadeSpeed)
                currentColor.a -= fadeSpeed;
            else {
                currentColor.a = 0f;
            }
        }

        if (currentColor.a < cBtnAlpha) {
            if (stonesRightButton != null) {
                stonesRightButton.GetComponent<Image>().color = currentColor;
            }
            if (stonesLeftButton != null) {
                stonesLeftButton.GetComponent<Image>().color = currentColor;
            }
        }

        foreach (GameObject stone in currentStonesArray) {
            stone.GetComponent<SpriteRenderer>().color = currentColor;
        }

        if (currentColor.a <= 0f)
            return true;

        return false;
    }

    /// <summary>
    /// Raises alpha at the same rate and returns true once opaque. From cBtnAlpha up, the arrows
    /// are pinned to that alpha instead of following the stones to full opacity.
    /// </summary>
    private bool FadeIn() {
        if (currentColor.a >= 1f) {
            currentColor.a = 1f;
        } else {
            float deltaTime = Time.deltaTime;
            if (Time.timeScale != 0f && Time.timeScale != 1f) {
                deltaTime /= Time.timeScale;
            }

			float fadeSpeed = deltaTime * 2f;

            if ((currentColor.a + fadeSpeed) < 1f)
                currentColor.a += fadeSpeed;
            else {
                currentColor.a = 1f;
            }
        }

        if (stonesLeftButton != null && stonesRightButton != null) {
            if (currentColor.a < cBtnAlpha) {
                stonesRightButton.GetComponent<Image>().color = currentColor;
                stonesLeftButton.GetComponent<Image>().color = currentColor;
            } else {
                Color currentBtnColor = stonesRightButton.GetComponent<Image>().color;
                if(currentBtnColor.a != cBtnAlpha) {
                    Color newBtnColor = new Color(1f, 1f, 1f, cBtnAlpha);
                    stonesRightButton.GetComponent<Image>().color = newBtnColor;
                    stonesLeftButton.GetComponent<Image>().color = newBtnColor;
                }
            }
        }

        foreach (GameObject stone in currentStonesArray) {
            stone.GetComponent<SpriteRenderer>().color = currentColor;
        }

        if (currentColor.a >= 1f)
            return true;

        return false;
    }

    /// <summary>
    /// Refuses movement while maxStonePosition is above a line one and a half elementHeight below
    /// the chooser, with each call taking one fade-out step; otherwise each call takes one fade-in
    /// step. Calling it every frame is what animates the fade. With the chooser at y 0 and
    /// elementHeight 2.655 the line is about -3.98, so -2 blocks and -5 allows.
    /// </summary>
    private bool CanMoveNow() {
        float minStonePos = transform.position.y - (elementHeight * 1.5f);
        if (maxStonePosition > minStonePos) {
            if (currentColor.a > 0f) {
                FadeOut();
            }
            return false;
        }
        if (currentColor.a < 1f) { // fade in
            FadeIn();
        }
        return true;
    }

    /// <summary>
    /// Shows or hides the collider, the stone sprites and every UI image and text under the
    /// chooser, and cancels any snap. The arrows are hidden outright on hide and recomputed on
    /// show. Only showing stores setMaxStonePosition and takes one CanMoveNow step.
    /// </summary>
    public void ShowStonesScroll(bool flgShow, float setMaxStonePosition) {
        if (GetComponent<BoxCollider2D>())
            GetComponent<BoxCollider2D>().enabled = flgShow;

        foreach(GameObject stone in currentStonesArray) {
            stone.GetComponent<SpriteRenderer>().enabled = flgShow;
        }

        if(flgShow == true)
            utils.sEnableAllImagesAndText(gameObject);
        else
            utils.sDisableAllImagesAndText(gameObject);

        UpdateStonesPositions();
        if (flgShow == true)
            UpdateArrows();
        else {
            if (stonesLeftButton != null && stonesRightButton != null) {
                stonesRightButton.GetComponent<Image>().enabled = false;
                stonesLeftButton.GetComponent<Image>().enabled = false;
            }
        }

        flgMouseDownAfter = false;
        flgNeedtoMoveX = false;

        if (flgShow == true) {
            maxStonePosition = setMaxStonePosition;
            CanMoveNow();
        }
    }

    /// <summary>
    /// Wraps the offset by one cycle and lays stones left to right, starting with the slot at index
    /// and continuing cyclically, so the row looks endless. x comes from slot and offset alone, not
    /// from the chooser's x, and y from the chooser. With 3 stones, screenWidth 11.88 and offset
    /// 20, index is 1 and stones 1, 2 and 0 land at -8.12, 3.76 and 15.64; stone 2 is nearest x 0,
    /// matching GetCurrentStoneID.
    /// </summary>
    private void UpdateStonesPositions() {
        if (currentStonesArray.Count > 0) {
            maxPositionX = currentStonesArray.Count * screenWidth;
            int index = 0;

            if (maxPositionX == 0f)
                virtPositionX = 0f;
            if (virtPositionX < 0f)
                virtPositionX += maxPositionX;
            if (virtPositionX > maxPositionX)
                virtPositionX -= maxPositionX;

            if (currentStonesArray.Count > 1) {
                float virtPosXWithHalf = virtPositionX - screenWidth / 2f;
                // index becomes k once the offset reaches k + 0.45 slots; the Abs keeps offsets
                // just above 0 at index 0.
                index = (int)(Mathf.Abs((virtPosXWithHalf / screenWidth) + 0.05f) % currentStonesArray.Count);
                if (index < 0)
                    index = 0;
            } else {
                index = 0;
                virtPositionX = 0f;
            }

            Vector3 position = gameObject.GetComponent<Transform>().position;
            position.x = (index * screenWidth) - virtPositionX;
            position.z = 0f;

            for (int a = 0; a < currentStonesArray.Count; a++) {
                int currentStoneID = (index + a) % currentStonesArray.Count;
                GameObject stone = (GameObject)currentStonesArray[currentStoneID];

                // The dragged stone keeps its own position, but its slot is still counted so the
                // others do not close the gap.
                if (mouseState == MouseMoveState.MoveStone && pushStone == stone) {
                    position.x += screenWidth;

                } else {
                    stone.transform.position = position;
                    position.x += screenWidth;
                }
            }
        }
    }

    /// <summary>
    /// Arrows are shown only while the chooser's Image is enabled and there is more than one stone.
    /// </summary>
    private void UpdateArrows() {
        if (stonesLeftButton == null || stonesRightButton == null)
            return;

        if (gameObject.GetComponent<Image>().enabled == false) {
            stonesLeftButton.GetComponent<Image>().enabled = false;
            stonesRightButton.GetComponent<Image>().enabled = false;
            return;
        }

        if (currentStonesArray.Count > 1) {
            stonesLeftButton.GetComponent<Image>().enabled = true;
            stonesRightButton.GetComponent<Image>().enabled = true;
        } else {
            stonesLeftButton.GetComponent<Image>().enabled = false;
            stonesRightButton.GetComponent<Image>().enabled = false;
        }
    }

    /// <summary>
    /// Arithmetic on a loop of length maxPosition, used by MoveToPosition and its animation in
    /// Update.
    /// </summary>
    public class CyclePlusMath {
        /// <summary>
        /// A value within plus or minus maxPosition comes back unchanged, and one outside is
        /// shifted by a single maxPosition toward the range: with a maximum of 30, position 40
        /// gives 10 and -40 gives -10. A non-positive maximum yields 0.
        /// </summary>
        public static float GetPosition(float position, float maxPosition) {
            if (maxPosition <= 0f)
                return 0f;

            float returnPos = position;
            if (position > maxPosition || position < -maxPosition) {
                float maxOffset = (position / maxPosition);
                if (maxOffset > 1f) {
                    returnPos = position - ((int)(maxOffset) * maxPosition);
                }
                if (position > maxPosition) {
                    returnPos = position - maxPosition;
                } else if (position < -maxPosition) {
                    returnPos = position + maxPosition;
                }
            }
            return returnPos;
        }

        /// <summary>
        /// Steps currPosition by addVal around the loop, but returns the target maxVal if the step
        /// reaches or passes it, including across the wrap point, so the caller lands exactly on
        /// the target. With maximum 30, current 10, step -3 and target 8, the step would reach 7,
        /// so 8 is returned; a step as long as the whole loop returns the target at once.
        /// </summary>
        public static float Add(float maxPosition, float currPosition, float addVal, float maxVal) {
            if (maxPosition <= 0f)
                return 0f;

            float maxPosition2 = GetPosition(maxVal, maxPosition);
            if (Mathf.Abs(addVal) >= maxPosition) {
                return maxPosition2;
            }

            float currPos = GetPosition(currPosition, maxPosition);
            float currPos2 = currPos;

            if (currPos2 == maxPosition2) {
                return maxPosition2;
            }

            currPos = GetPosition(currPos + addVal, maxPosition);

            // For negative steps, the first branch covers a step that stayed in range and the else
            // branch one that wrapped past 0 to the top.
            if (addVal < 0f) {
                if (currPos2 >= currPos) {
                    if (currPos2 > maxPosition2 && currPos <= maxPosition2) {
                        return maxPosition2;
                    }
                } else {
                    if (currPos2 >= maxPosition2 && 0f <= maxPosition2) {
                        return maxPosition2;
                    } else if (currPos <= maxPosition2 && maxPosition >= maxPosition2) {
                        return maxPosition2;
                    }
                }
            } else {
                // For positive steps this mirrors the negative case, with the else branch covering
                // a wrap past maxPosition back to the bottom.
                if (currPos2 <= currPos) {
                    if (currPos2 <= maxPosition2 && currPos >= maxPosition2) {
                        return maxPosition2;
                    }
                } else {
                    if (currPos2 <= maxPosition2 && maxPosition >= maxPosition2) {
                        return maxPosition2;
                    } else if (0f <= maxPosition2 && currPos >= maxPosition2) {
                        return maxPosition2;
                    }
                }
            }

            return currPos;
        }

        /// <summary>
        /// Signed shortest travel from start to end on the loop: the direct difference or the way
        /// through the wrap point, whichever is smaller. With maximum 30, start 5 and end 25 the
        /// direct way is 20 and the way round -10, so -10 is returned.
        /// </summary>
        public static float GetMinimalWay(float maxPosition, float startPosition, float endPosition) {
            float currPos = GetPosition(startPosition, maxPosition);
            float currPos2 = GetPosition(endPosition, maxPosition);
            float result = (currPos2 - currPos);
            float result2 = result;

            if (currPos2 > currPos) {
                result2 = -currPos - (maxPosition - currPos2);
            } else {
                result2 = maxPosition - currPos + currPos2;
            }

            if (Mathf.Abs(result2) < Mathf.Abs(result)) {
                return result2;
            }

            return result;
        }
    }

    /// <summary>
    /// Starts an animated move to virtPosX at four slots per second in the direction of the shorter
    /// way round; Update runs it through CyclePlusMath.Add so it stops on the target. While
    /// CanMoveNow refuses, only the layout is refreshed.
    /// </summary>
    public void MoveToPosition(float virtPosX, float setMoveSpeed) {
        if (virtPosX != virtPositionX) {
            if (CanMoveNow() == false) {
                virtPosX = virtPositionX;
                UpdateStonesPositions();
                return;
            }

            float maxPosX = currentStonesArray.Count * screenWidth;
            float virtPosXSafe = CyclePlusMath.GetPosition(virtPosX, maxPosX);

            // The comparison is made after wrapping, so a target exactly one cycle away starts no
            // animation.
            if (virtPosXSafe != virtPositionX) {
                float minWay = CyclePlusMath.GetMinimalWay(maxPosX, virtPositionX, virtPosX);

                moveSpeed = screenWidth * 4f;
                if (minWay < 0f) {
                    moveSpeed = -moveSpeed;
                }

                NeedVirtualPositionX = virtPosXSafe;
                flgNeedtoMoveX2 = true;
            }
        }
    }

	/// <summary>
	/// Each frame runs at most one mode, in priority order: pointer tracking while mouseDown, the
	/// snap, then the MoveToPosition animation; the stones are laid out afterwards. Nothing runs
	/// while the chooser's Image is disabled or the row is empty, and CanMoveNow is called every
	/// frame to advance fades.
	/// </summary>
	void Update () {
        if (GetComponent<Image>().enabled == false)
            return;
        if (currentStonesArray.Count <= 0)
            return;

        bool canAnyMoveNow = CanMoveNow();

        if (mouseDown == true) {
            if (canAnyMoveNow == false)
                return;

            const float minimalMove = 0.03f;
            const float minimalMoveStone = 0.005f;

            Vector3 mPosition = cameraMain.ScreenToWorldPoint(Input.mousePosition);
            // Previous minus current, so positive x means the pointer moved left and positive y
            // means it moved down.
            moveMouse = mouseCurrentPos - mPosition;
            float moveMouse_X = Mathf.Abs(moveMouse.x);
            switch (mouseState) {
                case MouseMoveState.Nothing: {
                        // A horizontal step above 0.03 that also exceeds twice the downward
                        // movement starts scrolling. Otherwise enough downward movement with a
                        // stone under the press starts pulling that stone out. Until one of these
                        // happens mouseCurrentPos stays at the press point, so small movements add
                        // up.
                        if (moveMouse_X > minimalMove && moveMouse_X > moveMouse.y * 2f) {
                            mouseCurrentPos = mPosition;
                            if (stonesRightButton != null) {
                                stonesRightButton.GetComponent<Image>().enabled = false;
                            }
                            if (stonesLeftButton != null) {
                                stonesLeftButton.GetComponent<Image>().enabled = false;
                            }
                            lastMouseX = moveMouse.x;
                            mouseState = MouseMoveState.ScrollX;
                        } else {
                            if (moveMouse.y > minimalMoveStone && pushStone != null) {
                                if (stonesRightButton != null) {
                                    stonesRightButton.GetComponent<Image>().enabled = false;
                                }
                                if (stonesLeftButton != null) {
                                    stonesLeftButton.GetComponent<Image>().enabled = false;
                                }
                                mouseState = MouseMoveState.MoveStone;
                            }
                        }
                    }
                    break;
                case MouseMoveState.ScrollX: {
                        // On a direction change the fling measurement restarts here, so a
                        // back-and-forth drag releases with the speed of its last stroke.
                        if (lastMouseX > 0f && moveMouse.x < 0f || lastMouseX < 0f && moveMouse.x > 0f) {
                            mouseStartPos = mouseCurrentPos;
                            startMoveTime = Time.realtimeSinceStartup;
                            lastMouseX = moveMouse.x;
                        }
                        mouseCurrentPos = mPosition;
                        // The offset follows the pointer one to one in world units.
                        virtPositionX += moveMouse.x;
                    }
                    break;
                case MouseMoveState.MoveStone: {
                        mouseCurrentPos = mPosition;

                        if (pushStone == null) {
                            mouseState = MouseMoveState.Nothing;
                            UpdateStonesPositions();
                            return;
                        }

                        posToMovePushStone = mPosition + displFromCenterPushStone;
                        posToMovePushStone.z = pushStone.transform.position.z;

                        if (pushStone.transform.position != posToMovePushStone) {
                            // The stone trails the pointer by at most 0.2 units per frame.
                            pushStone.transform.position = Vector3.MoveTowards(pushStone.transform.position, posToMovePushStone, 0.2f);
                        }
                        float minimumYForHeight = transform.position.y - elementHeight / 2f;
                        // Same drop rule as MoveCurrentStone: half an elementHeight below the
                        // chooser hands the stone over and hides the row.
                        if (pushStone.transform.position.y < minimumYForHeight) {
                            mouseState = MouseMoveState.Nothing;
                            mouseDown = false;
                            RemoveStone(pushStone);
                            ShowStonesScroll(false, 0f);

                            if (setStoneDelegate != null) {
                                setStoneDelegate(pushStone, true);
                                pushStone = null;
                            }
                            return;
                        }
                    }
                    break;
            }

        } else if (flgNeedtoMoveX == true) {
            float maxPosX = currentStonesArray.Count * screenWidth;

            if (pointToMoveX != 0f && maxPosX > 0f) {
                // Speeds below one slot per second are raised to that, keeping their sign; zero is
                // treated as positive.
                if (Mathf.Abs(moveSpeed) < screenWidth) {
                    if (moveSpeed < 0f)
                        moveSpeed = -screenWidth;
                    if (moveSpeed >= 0f)
                        moveSpeed = screenWidth;
                }

                float deltaTime = Time.deltaTime;
                if (Time.timeScale != 0f && Time.timeScale != 1f) {
                    deltaTime /= Time.timeScale;
                }

                float deltaSpeed = deltaTime * moveSpeed;
                float deltaSpeedAbs = Mathf.Abs(deltaSpeed);

                // The final step uses only the remaining distance, so the offset ends exactly on
                // the boundary.
                if (pointToMoveX > deltaSpeedAbs) {
                    pointToMoveX -= deltaSpeedAbs;
                } else {
                    if (deltaSpeed < 0f) {
                        deltaSpeed = -pointToMoveX;
                    } else {
                        deltaSpeed = pointToMoveX;
                    }
                    pointToMoveX = 0f;
                }

                virtPositionX += deltaSpeed;
            } else {
                UpdateArrows();
                percentSpeed = 1f;
                flgNeedtoMoveX = false;

                // A press made during the snap is replayed now, if a mouse is present.
                if (flgMouseDownAfter == true) {
                    flgMouseDownAfter = false;
                    if (Input.mousePresent == true)
                        OnMouseDown();
                }
            }
        } else if (flgNeedtoMoveX2 == true) {
            if (canAnyMoveNow == false)
                return;

            float maxPosX = currentStonesArray.Count * screenWidth;
            if (virtPositionX != NeedVirtualPositionX && maxPosX > 0f) {
                if (Mathf.Abs(moveSpeed) < screenWidth) {
                    if (moveSpeed < 0f)
                        moveSpeed = -screenWidth;
                    if (moveSpeed >= 0f)
                        moveSpeed = screenWidth;
                }

                float deltaTime = Time.deltaTime;
                if (Time.timeScale != 0f && Time.timeScale != 1f) {
                    deltaTime /= Time.timeScale;
                }

                float deltaSpeed = deltaTime * moveSpeed;

                // The target is wrapped again each frame, and Add stops on it, so the offset
                // eventually equals the target and the else branch ends the move.
                NeedVirtualPositionX = CyclePlusMath.GetPosition(NeedVirtualPositionX, maxPosX);

                virtPositionX = CyclePlusMath.Add(maxPosX, virtPositionX, deltaSpeed, NeedVirtualPositionX);
            } else {
                flgNeedtoMoveX2 = false;
            }
        }
        // Layout runs every frame that gets this far, which also applies the one-cycle wrap to any
        // offset change above.
        UpdateStonesPositions();
	}
}
